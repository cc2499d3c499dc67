/*
-- This file is part of the Example Vendor software and is subject to copyright protection.
-- (C) 2022..2026, All rights reserved by Example Vendor
-- Visit also https://www.vendor.example.
--
*/

using craftsMgt;
using craftsMgt.CsvObjects;
using saRecordLib;
using System.Runtime.InteropServices;

namespace craftsMgt.Database
{
	public partial class ClassicDatabase
	{
		public CStammpositionen Stammpositionen()
		{
			IsaRecord rec = CreateRecord(MapAlias("Stammpositionen"));
			return rec != null ? new CStammpositionen(rec) : null;
		}
	}

	[ComVisible(true)]
	[GuidAttribute("7435426D-10C0-4B3A-9CA3-BF7000360800")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IStammpositionen : IsaRecord
	{
		/// <summary>
		/// LKZ,C,2,0 SQL: char(2)
		/// </summary>
		[DispId(1002)] string m_LKZ { get; set; }
		[DispId(1003)] string x_LKZ { get; set; }
		[DispId(2002)] object o_LKZ { set; }
		/// <summary>
		/// ARTNR,C,18,0 SQL: char(18)
		/// </summary>
		[DispId(1004)] string m_ARTNR { get; set; }
		[DispId(1005)] string x_ARTNR { get; set; }
		[DispId(2004)] object o_ARTNR { set; }
		/// <summary>
		/// BEZ1,C,40,0 SQL: char(40)
		/// </summary>
		[DispId(1006)] string m_BEZ1 { get; set; }
		[DispId(1007)] string x_BEZ1 { get; set; }
		[DispId(2006)] object o_BEZ1 { set; }
		/// <summary>
		/// BEZ2,C,40,0 SQL: char(40)
		/// </summary>
		[DispId(1008)] string m_BEZ2 { get; set; }
		[DispId(1009)] string x_BEZ2 { get; set; }
		[DispId(2008)] object o_BEZ2 { set; }
		/// <summary>
		/// SUCHEN,C,20,0 SQL: char(20)
		/// </summary>
		[DispId(1010)] string m_SUCHEN { get; set; }
		[DispId(1011)] string x_SUCHEN { get; set; }
		[DispId(2010)] object o_SUCHEN { set; }
		/// <summary>
		/// BSTNR,C,20,0 SQL: char(20)
		/// </summary>
		[DispId(1012)] string m_BSTNR { get; set; }
		[DispId(1013)] string x_BSTNR { get; set; }
		[DispId(2012)] object o_BSTNR { set; }
		/// <summary>
		/// KATALOGSEI,C,8,0 SQL: char(8)
		/// </summary>
		[DispId(1014)] string m_KATALOGSEI { get; set; }
		[DispId(1015)] string x_KATALOGSEI { get; set; }
		[DispId(2014)] object o_KATALOGSEI { set; }
		/// <summary>
		/// KZDRK1,N,2,0 SQL: integer
		/// </summary>
		[DispId(1016)] int m_KZDRK1 { get; set; }
		[DispId(1017)] int x_KZDRK1 { get; set; }
		[DispId(2016)] object o_KZDRK1 { set; }
		/// <summary>
		/// PREISKZ,C,1,0 SQL: char(1)
		/// </summary>
		[DispId(1018)] string m_PREISKZ { get; set; }
		[DispId(1019)] string x_PREISKZ { get; set; }
		[DispId(2018)] object o_PREISKZ { set; }
		/// <summary>
		/// PE,N,6,0 SQL: integer
		/// </summary>
		[DispId(1020)] int m_PE { get; set; }
		[DispId(1021)] int x_PE { get; set; }
		[DispId(2020)] object o_PE { set; }
		/// <summary>
		/// EINHEIT,N,3,0 SQL: integer
		/// </summary>
		[DispId(1022)] int m_EINHEIT { get; set; }
		[DispId(1023)] int x_EINHEIT { get; set; }
		[DispId(2022)] object o_EINHEIT { set; }
		/// <summary>
		/// BRUTTOEK,N,12,2 SQL: float
		/// </summary>
		[DispId(1024)] double m_BRUTTOEK { get; set; }
		[DispId(1025)] double x_BRUTTOEK { get; set; }
		[DispId(2024)] object o_BRUTTOEK { set; }
		/// <summary>
		/// NETTOEK,N,12,2 SQL: float
		/// </summary>
		[DispId(1026)] double m_NETTOEK { get; set; }
		[DispId(1027)] double x_NETTOEK { get; set; }
		[DispId(2026)] object o_NETTOEK { set; }
		/// <summary>
		/// VK2,N,12,2 SQL: float
		/// </summary>
		[DispId(1028)] double m_VK2 { get; set; }
		[DispId(1029)] double x_VK2 { get; set; }
		[DispId(2028)] object o_VK2 { set; }
		/// <summary>
		/// RABGRU,C,6,0 SQL: char(6)
		/// </summary>
		[DispId(1030)] string m_RABGRU { get; set; }
		[DispId(1031)] string x_RABGRU { get; set; }
		[DispId(2030)] object o_RABGRU { set; }
		/// <summary>
		/// RABATT1,N,8,2 SQL: float
		/// </summary>
		[DispId(1032)] double m_RABATT1 { get; set; }
		[DispId(1033)] double x_RABATT1 { get; set; }
		[DispId(2032)] object o_RABATT1 { set; }
		/// <summary>
		/// RABATT2,N,8,2 SQL: float
		/// </summary>
		[DispId(1034)] double m_RABATT2 { get; set; }
		[DispId(1035)] double x_RABATT2 { get; set; }
		[DispId(2034)] object o_RABATT2 { set; }
		/// <summary>
		/// HWGRU,C,3,0 SQL: char(3)
		/// </summary>
		[DispId(1036)] string m_HWGRU { get; set; }
		[DispId(1037)] string x_HWGRU { get; set; }
		[DispId(2036)] object o_HWGRU { set; }
		/// <summary>
		/// WARGRU,C,10,0 SQL: char(10)
		/// </summary>
		[DispId(1038)] string m_WARGRU { get; set; }
		[DispId(1039)] string x_WARGRU { get; set; }
		[DispId(2038)] object o_WARGRU { set; }
		/// <summary>
		/// TEXTNR,C,8,0 SQL: char(8)
		/// </summary>
		[DispId(1040)] string m_TEXTNR { get; set; }
		[DispId(1041)] string x_TEXTNR { get; set; }
		[DispId(2040)] object o_TEXTNR { set; }
		/// <summary>
		/// MERKMAL,N,2,0 SQL: integer
		/// </summary>
		[DispId(1042)] int m_MERKMAL { get; set; }
		[DispId(1043)] int x_MERKMAL { get; set; }
		[DispId(2042)] object o_MERKMAL { set; }
		/// <summary>
		/// CUBASIS,N,6,0 SQL: integer
		/// </summary>
		[DispId(1044)] int m_CUBASIS { get; set; }
		[DispId(1045)] int x_CUBASIS { get; set; }
		[DispId(2044)] object o_CUBASIS { set; }
		/// <summary>
		/// GEWICHT,N,10,3 SQL: float
		/// </summary>
		[DispId(1046)] double m_GEWICHT { get; set; }
		[DispId(1047)] double x_GEWICHT { get; set; }
		[DispId(2046)] object o_GEWICHT { set; }
		/// <summary>
		/// EANCODE,C,14,0 SQL: char(14)
		/// </summary>
		[DispId(1048)] string m_EANCODE { get; set; }
		[DispId(1049)] string x_EANCODE { get; set; }
		[DispId(2048)] object o_EANCODE { set; }
		/// <summary>
		/// ANBINDENR,C,20,0 SQL: char(20)
		/// </summary>
		[DispId(1050)] string m_ANBINDENR { get; set; }
		[DispId(1051)] string x_ANBINDENR { get; set; }
		[DispId(2050)] object o_ANBINDENR { set; }
		/// <summary>
		/// KOSTENART,C,2,0 SQL: char(2)
		/// </summary>
		[DispId(1052)] string m_KOSTENART { get; set; }
		[DispId(1053)] string x_KOSTENART { get; set; }
		[DispId(2052)] object o_KOSTENART { set; }
		/// <summary>
		/// VPE,N,6,0 SQL: integer
		/// </summary>
		[DispId(1054)] int m_VPE { get; set; }
		[DispId(1055)] int x_VPE { get; set; }
		[DispId(2054)] object o_VPE { set; }
		/// <summary>
		/// ZEIT,N,8,2 SQL: float
		/// </summary>
		[DispId(1056)] double m_ZEIT { get; set; }
		[DispId(1057)] double x_ZEIT { get; set; }
		[DispId(2056)] object o_ZEIT { set; }

		[DispId(10001)] IStammpositionen CreateNewInstance();
		[DispId(10002)] void Init();
	}

	public partial class CStammpositionen : IStammpositionen
	{
		protected IsaRecord m_rec;
		public CStammpositionen(IsaRecord rec) { m_rec = rec; }

		protected object _GetI(int nFieldIndex) { return m_rec.GetI(nFieldIndex); }
		protected object _xGetI(int nFieldIndex) { return m_rec.xGetI(nFieldIndex); }
		protected void _SetI(int nFieldIndex, object pValue) { m_rec.SetI(nFieldIndex, ref pValue); }
		protected void _xSetI(int nFieldIndex, object pValue) { m_rec.xSetI(nFieldIndex, ref pValue); }

		#region IsaRecord
		public int FieldCount { get { return m_rec.FieldCount; } }
		public int KeyCount { get { return m_rec.KeyCount; } }
		public int CurrentKey { get { return m_rec.CurrentKey; } set { m_rec.CurrentKey = value; } }
		public int Recno { get { return m_rec.Recno; } }
		public int BufferAddr { get { return m_rec.BufferAddr; } }
		public int DbHandle { get { return m_rec.DbHandle; } }
		public int FieldIndex(string bsName) { return m_rec.FieldIndex(bsName); }
		public string FieldName(int nIndex) { return m_rec.FieldName(nIndex); }
		public int FieldType(int nIndex) { return m_rec.FieldType(nIndex); }
		public int FieldLen(int nIndex) { return m_rec.FieldLen(nIndex); }
		public int FieldDec(int nIndex) { return m_rec.FieldDec(nIndex); }
		public object Get(string bsName)  { return m_rec.Get(bsName); }
		public void Set(string bsName, ref object pValue) { m_rec.Set(bsName, ref pValue); }
		public object xGet(string bsName) { return m_rec.xGet(bsName); }
		public void xSet(string bsName, ref object pValue) { m_rec.xSet(bsName, ref pValue); }
		public void GoTop() { m_rec.GoTop(); }
		public void GoBottom() { m_rec.GoBottom(); }
		public void GoNext() { m_rec.GoNext(); }
		public void GoPrev() { m_rec.GoPrev(); }
		public void Refresh() { m_rec.Refresh(); }
		public void Update() { m_rec.Update(); }
		public void Insert() { m_rec.Insert(); }
		public void Delete() { m_rec.Delete(); }
		public bool FindFirst(string bsSearch, int nLen) { return m_rec.FindFirst(bsSearch, nLen); }
		public bool FindLast(string bsSearch, int nLen) { return m_rec.FindLast(bsSearch, nLen); }
		public bool SeekTo(int lRecno) { return m_rec.SeekTo(lRecno); }
		public bool FindAndSave(string bsSearch, int nLen) { return m_rec.FindAndSave(bsSearch, nLen); }
		public object GetI(int nFieldIndex) { return m_rec.GetI(nFieldIndex); }
		public void SetI(int nFieldIndex, ref object pValue) { m_rec.SetI(nFieldIndex, ref pValue); }
		public object xGetI(int nFieldIndex) { return m_rec.xGetI(nFieldIndex); }
		public void xSetI(int nFieldIndex, ref object pValue) { m_rec.xSetI(nFieldIndex, ref pValue); }
		public string TableName { get { return m_rec.TableName; } set { /*ignore*/ } }
		public bool CopyBufferFrom(object pSourceRecord) { return m_rec.CopyBufferFrom(pSourceRecord); }
		public IsaRecord CreateRecord() { return CreateNewInstance(); }
		public string GenExportHeader(int lTrenner) { return m_rec.GenExportHeader(lTrenner); }
		public string GenExportLine(int lTrenner, bool bHochkomma) { return m_rec.GenExportLine(lTrenner, bHochkomma); }
		public bool ScanImportLine(string bsLine, string bsFields, int lTrenner, bool bHochkomma) { return m_rec.ScanImportLine(bsLine, bsFields, lTrenner, bHochkomma); }
		public IsaRecord innerRecord { get { return m_rec; } }
		public string GetKeyExpression(int nIndex) { return m_rec.GetKeyExpression(nIndex); }
		#endregion

		#region IStammpositionen Datenfelder

		public string m_LKZ { get { return (string)_GetI(1); } set { _SetI(1, value); } }
		public object o_LKZ { set { _SetI(1, value); } }
		public string x_LKZ { get { return (string)_xGetI(1); } set { _xSetI(1, value); } }

		public string m_ARTNR { get { return (string)_GetI(2); } set { _SetI(2, value); } }
		public object o_ARTNR { set { _SetI(2, value); } }
		public string x_ARTNR { get { return (string)_xGetI(2); } set { _xSetI(2, value); } }

		public string m_BEZ1 { get { return (string)_GetI(3); } set { _SetI(3, value); } }
		public object o_BEZ1 { set { _SetI(3, value); } }
		public string x_BEZ1 { get { return (string)_xGetI(3); } set { _xSetI(3, value); } }

		public string m_BEZ2 { get { return (string)_GetI(4); } set { _SetI(4, value); } }
		public object o_BEZ2 { set { _SetI(4, value); } }
		public string x_BEZ2 { get { return (string)_xGetI(4); } set { _xSetI(4, value); } }

		public string m_SUCHEN { get { return (string)_GetI(5); } set { _SetI(5, value); } }
		public object o_SUCHEN { set { _SetI(5, value); } }
		public string x_SUCHEN { get { return (string)_xGetI(5); } set { _xSetI(5, value); } }

		public string m_BSTNR { get { return (string)_GetI(6); } set { _SetI(6, value); } }
		public object o_BSTNR { set { _SetI(6, value); } }
		public string x_BSTNR { get { return (string)_xGetI(6); } set { _xSetI(6, value); } }

		public string m_KATALOGSEI { get { return (string)_GetI(7); } set { _SetI(7, value); } }
		public object o_KATALOGSEI { set { _SetI(7, value); } }
		public string x_KATALOGSEI { get { return (string)_xGetI(7); } set { _xSetI(7, value); } }

		public int m_KZDRK1 { get { return (int)_GetI(8); } set { _SetI(8, value); } }
		public object o_KZDRK1 { set { _SetI(8, value); } }
		public int x_KZDRK1 { get { return (int)_xGetI(8); } set { _xSetI(8, value); } }

		public string m_PREISKZ { get { return (string)_GetI(9); } set { _SetI(9, value); } }
		public object o_PREISKZ { set { _SetI(9, value); } }
		public string x_PREISKZ { get { return (string)_xGetI(9); } set { _xSetI(9, value); } }

		public int m_PE { get { return (int)_GetI(10); } set { _SetI(10, value); } }
		public object o_PE { set { _SetI(10, value); } }
		public int x_PE { get { return (int)_xGetI(10); } set { _xSetI(10, value); } }

		public int m_EINHEIT { get { return (int)_GetI(11); } set { _SetI(11, value); } }
		public object o_EINHEIT { set { _SetI(11, value); } }
		public int x_EINHEIT { get { return (int)_xGetI(11); } set { _xSetI(11, value); } }

		public double m_BRUTTOEK { get { return (double)_GetI(12); } set { _SetI(12, value); } }
		public object o_BRUTTOEK { set { _SetI(12, value); } }
		public double x_BRUTTOEK { get { return (double)_xGetI(12); } set { _xSetI(12, value); } }

		public double m_NETTOEK { get { return (double)_GetI(13); } set { _SetI(13, value); } }
		public object o_NETTOEK { set { _SetI(13, value); } }
		public double x_NETTOEK { get { return (double)_xGetI(13); } set { _xSetI(13, value); } }

		public double m_VK2 { get { return (double)_GetI(14); } set { _SetI(14, value); } }
		public object o_VK2 { set { _SetI(14, value); } }
		public double x_VK2 { get { return (double)_xGetI(14); } set { _xSetI(14, value); } }

		public string m_RABGRU { get { return (string)_GetI(15); } set { _SetI(15, value); } }
		public object o_RABGRU { set { _SetI(15, value); } }
		public string x_RABGRU { get { return (string)_xGetI(15); } set { _xSetI(15, value); } }

		public double m_RABATT1 { get { return (double)_GetI(16); } set { _SetI(16, value); } }
		public object o_RABATT1 { set { _SetI(16, value); } }
		public double x_RABATT1 { get { return (double)_xGetI(16); } set { _xSetI(16, value); } }

		public double m_RABATT2 { get { return (double)_GetI(17); } set { _SetI(17, value); } }
		public object o_RABATT2 { set { _SetI(17, value); } }
		public double x_RABATT2 { get { return (double)_xGetI(17); } set { _xSetI(17, value); } }

		public string m_HWGRU { get { return (string)_GetI(18); } set { _SetI(18, value); } }
		public object o_HWGRU { set { _SetI(18, value); } }
		public string x_HWGRU { get { return (string)_xGetI(18); } set { _xSetI(18, value); } }

		public string m_WARGRU { get { return (string)_GetI(19); } set { _SetI(19, value); } }
		public object o_WARGRU { set { _SetI(19, value); } }
		public string x_WARGRU { get { return (string)_xGetI(19); } set { _xSetI(19, value); } }

		public string m_TEXTNR { get { return (string)_GetI(20); } set { _SetI(20, value); } }
		public object o_TEXTNR { set { _SetI(20, value); } }
		public string x_TEXTNR { get { return (string)_xGetI(20); } set { _xSetI(20, value); } }

		public int m_MERKMAL { get { return (int)_GetI(21); } set { _SetI(21, value); } }
		public object o_MERKMAL { set { _SetI(21, value); } }
		public int x_MERKMAL { get { return (int)_xGetI(21); } set { _xSetI(21, value); } }

		public int m_CUBASIS { get { return (int)_GetI(22); } set { _SetI(22, value); } }
		public object o_CUBASIS { set { _SetI(22, value); } }
		public int x_CUBASIS { get { return (int)_xGetI(22); } set { _xSetI(22, value); } }

		public double m_GEWICHT { get { return (double)_GetI(23); } set { _SetI(23, value); } }
		public object o_GEWICHT { set { _SetI(23, value); } }
		public double x_GEWICHT { get { return (double)_xGetI(23); } set { _xSetI(23, value); } }

		public string m_EANCODE { get { return (string)_GetI(24); } set { _SetI(24, value); } }
		public object o_EANCODE { set { _SetI(24, value); } }
		public string x_EANCODE { get { return (string)_xGetI(24); } set { _xSetI(24, value); } }

		public string m_ANBINDENR { get { return (string)_GetI(25); } set { _SetI(25, value); } }
		public object o_ANBINDENR { set { _SetI(25, value); } }
		public string x_ANBINDENR { get { return (string)_xGetI(25); } set { _xSetI(25, value); } }

		public string m_KOSTENART { get { return (string)_GetI(26); } set { _SetI(26, value); } }
		public object o_KOSTENART { set { _SetI(26, value); } }
		public string x_KOSTENART { get { return (string)_xGetI(26); } set { _xSetI(26, value); } }

		public int m_VPE { get { return (int)_GetI(27); } set { _SetI(27, value); } }
		public object o_VPE { set { _SetI(27, value); } }
		public int x_VPE { get { return (int)_xGetI(27); } set { _xSetI(27, value); } }

		public double m_ZEIT { get { return (double)_GetI(28); } set { _SetI(28, value); } }
		public object o_ZEIT { set { _SetI(28, value); } }
		public double x_ZEIT { get { return (double)_xGetI(28); } set { _xSetI(28, value); } }
		#endregion

		#region IStammpositionen Funktionen
		public IStammpositionen CreateNewInstance() { return new CStammpositionen(m_rec.CreateRecord()); }
		public void Init() { int nCount = FieldCount;  for (int i = 1; i <= nCount; i++) _SetI(i, ""); }
		#endregion

	}

	public partial class CStammpositionen_Csv : SqlCsvResult
	{
		public CStammpositionen_Csv() : base() { Attach("RecId;LKZ;ARTNR;BEZ1;BEZ2;SUCHEN;BSTNR;KATALOGSEI;KZDRK1;PREISKZ;PE;EINHEIT;BRUTTOEK;NETTOEK;VK2;RABGRU;RABATT1;RABATT2;HWGRU;WARGRU;TEXTNR;MERKMAL;CUBASIS;GEWICHT;EANCODE;ANBINDENR;KOSTENART;VPE;ZEIT"); }
		public int RecId { get { return craftsMgtTools.StringToInt(getFieldValue(0)); } set { setFieldValue(0, value.ToString()); } }
		public string m_LKZ { get { return craftsMgtTools.csvDecode(getFieldValue(1)); } set { setFieldValue(1, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,2))); } }
		public string core_LKZ { get { return getFieldValue(1); } set { setFieldValue(1, value); } }

		public string m_ARTNR { get { return craftsMgtTools.csvDecode(getFieldValue(2)); } set { setFieldValue(2, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,18))); } }
		public string core_ARTNR { get { return getFieldValue(2); } set { setFieldValue(2, value); } }

		public string m_BEZ1 { get { return craftsMgtTools.csvDecode(getFieldValue(3)); } set { setFieldValue(3, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,40))); } }
		public string core_BEZ1 { get { return getFieldValue(3); } set { setFieldValue(3, value); } }

		public string m_BEZ2 { get { return craftsMgtTools.csvDecode(getFieldValue(4)); } set { setFieldValue(4, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,40))); } }
		public string core_BEZ2 { get { return getFieldValue(4); } set { setFieldValue(4, value); } }

		public string m_SUCHEN { get { return craftsMgtTools.csvDecode(getFieldValue(5)); } set { setFieldValue(5, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,20))); } }
		public string core_SUCHEN { get { return getFieldValue(5); } set { setFieldValue(5, value); } }

		public string m_BSTNR { get { return craftsMgtTools.csvDecode(getFieldValue(6)); } set { setFieldValue(6, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,20))); } }
		public string core_BSTNR { get { return getFieldValue(6); } set { setFieldValue(6, value); } }

		public string m_KATALOGSEI { get { return craftsMgtTools.csvDecode(getFieldValue(7)); } set { setFieldValue(7, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,8))); } }
		public string core_KATALOGSEI { get { return getFieldValue(7); } set { setFieldValue(7, value); } }

		public int m_KZDRK1 { get { return craftsMgtTools.StringToInt(getFieldValue(8)); } set { setFieldValue(8, craftsMgtTools.IntToString(value)); } }
		public string core_KZDRK1 { get { return getFieldValue(8); } set { setFieldValue(8, value); } }

		public string m_PREISKZ { get { return craftsMgtTools.csvDecode(getFieldValue(9)); } set { setFieldValue(9, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,1))); } }
		public string core_PREISKZ { get { return getFieldValue(9); } set { setFieldValue(9, value); } }

		public int m_PE { get { return craftsMgtTools.StringToInt(getFieldValue(10)); } set { setFieldValue(10, craftsMgtTools.IntToString(value)); } }
		public string core_PE { get { return getFieldValue(10); } set { setFieldValue(10, value); } }

		public int m_EINHEIT { get { return craftsMgtTools.StringToInt(getFieldValue(11)); } set { setFieldValue(11, craftsMgtTools.IntToString(value)); } }
		public string core_EINHEIT { get { return getFieldValue(11); } set { setFieldValue(11, value); } }

		public double m_BRUTTOEK { get { return craftsMgtTools.StringToDouble(getFieldValue(12)); } set { setFieldValue(12, craftsMgtTools.DoubleToCoreString_EN(value)); } }
		public string core_BRUTTOEK { get { return getFieldValue(12); } set { setFieldValue(12, value); } }

		public double m_NETTOEK { get { return craftsMgtTools.StringToDouble(getFieldValue(13)); } set { setFieldValue(13, craftsMgtTools.DoubleToCoreString_EN(value)); } }
		public string core_NETTOEK { get { return getFieldValue(13); } set { setFieldValue(13, value); } }

		public double m_VK2 { get { return craftsMgtTools.StringToDouble(getFieldValue(14)); } set { setFieldValue(14, craftsMgtTools.DoubleToCoreString_EN(value)); } }
		public string core_VK2 { get { return getFieldValue(14); } set { setFieldValue(14, value); } }

		public string m_RABGRU { get { return craftsMgtTools.csvDecode(getFieldValue(15)); } set { setFieldValue(15, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,6))); } }
		public string core_RABGRU { get { return getFieldValue(15); } set { setFieldValue(15, value); } }

		public double m_RABATT1 { get { return craftsMgtTools.StringToDouble(getFieldValue(16)); } set { setFieldValue(16, craftsMgtTools.DoubleToCoreString_EN(value)); } }
		public string core_RABATT1 { get { return getFieldValue(16); } set { setFieldValue(16, value); } }

		public double m_RABATT2 { get { return craftsMgtTools.StringToDouble(getFieldValue(17)); } set { setFieldValue(17, craftsMgtTools.DoubleToCoreString_EN(value)); } }
		public string core_RABATT2 { get { return getFieldValue(17); } set { setFieldValue(17, value); } }

		public string m_HWGRU { get { return craftsMgtTools.csvDecode(getFieldValue(18)); } set { setFieldValue(18, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,3))); } }
		public string core_HWGRU { get { return getFieldValue(18); } set { setFieldValue(18, value); } }

		public string m_WARGRU { get { return craftsMgtTools.csvDecode(getFieldValue(19)); } set { setFieldValue(19, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,10))); } }
		public string core_WARGRU { get { return getFieldValue(19); } set { setFieldValue(19, value); } }

		public string m_TEXTNR { get { return craftsMgtTools.csvDecode(getFieldValue(20)); } set { setFieldValue(20, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,8))); } }
		public string core_TEXTNR { get { return getFieldValue(20); } set { setFieldValue(20, value); } }

		public int m_MERKMAL { get { return craftsMgtTools.StringToInt(getFieldValue(21)); } set { setFieldValue(21, craftsMgtTools.IntToString(value)); } }
		public string core_MERKMAL { get { return getFieldValue(21); } set { setFieldValue(21, value); } }

		public int m_CUBASIS { get { return craftsMgtTools.StringToInt(getFieldValue(22)); } set { setFieldValue(22, craftsMgtTools.IntToString(value)); } }
		public string core_CUBASIS { get { return getFieldValue(22); } set { setFieldValue(22, value); } }

		public double m_GEWICHT { get { return craftsMgtTools.StringToDouble(getFieldValue(23)); } set { setFieldValue(23, craftsMgtTools.DoubleToCoreString_EN(value)); } }
		public string core_GEWICHT { get { return getFieldValue(23); } set { setFieldValue(23, value); } }

		public string m_EANCODE { get { return craftsMgtTools.csvDecode(getFieldValue(24)); } set { setFieldValue(24, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,14))); } }
		public string core_EANCODE { get { return getFieldValue(24); } set { setFieldValue(24, value); } }

		public string m_ANBINDENR { get { return craftsMgtTools.csvDecode(getFieldValue(25)); } set { setFieldValue(25, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,20))); } }
		public string core_ANBINDENR { get { return getFieldValue(25); } set { setFieldValue(25, value); } }

		public string m_KOSTENART { get { return craftsMgtTools.csvDecode(getFieldValue(26)); } set { setFieldValue(26, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,2))); } }
		public string core_KOSTENART { get { return getFieldValue(26); } set { setFieldValue(26, value); } }

		public int m_VPE { get { return craftsMgtTools.StringToInt(getFieldValue(27)); } set { setFieldValue(27, craftsMgtTools.IntToString(value)); } }
		public string core_VPE { get { return getFieldValue(27); } set { setFieldValue(27, value); } }

		public double m_ZEIT { get { return craftsMgtTools.StringToDouble(getFieldValue(28)); } set { setFieldValue(28, craftsMgtTools.DoubleToCoreString_EN(value)); } }
		public string core_ZEIT { get { return getFieldValue(28); } set { setFieldValue(28, value); } }

	}
}
