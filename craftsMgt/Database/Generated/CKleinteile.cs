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
		public CKleinteile Kleinteile()
		{
			IsaRecord rec = CreateRecord(MapAlias("Kleinteile"));
			return rec != null ? new CKleinteile(rec) : null;
		}
	}

	[ComVisible(true)]
	[GuidAttribute("7435426D-10C0-4B3A-9CA3-BF7000154810")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IKleinteile : IsaRecord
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
		/// LFDNR,C,2,0 SQL: char(2)
		/// </summary>
		[DispId(1006)] string m_LFDNR { get; set; }
		[DispId(1007)] string x_LFDNR { get; set; }
		[DispId(2006)] object o_LFDNR { set; }
		/// <summary>
		/// REFLKZ,C,2,0 SQL: char(2)
		/// </summary>
		[DispId(1008)] string m_REFLKZ { get; set; }
		[DispId(1009)] string x_REFLKZ { get; set; }
		[DispId(2008)] object o_REFLKZ { set; }
		/// <summary>
		/// REFARTNR,C,18,0 SQL: char(18)
		/// </summary>
		[DispId(1010)] string m_REFARTNR { get; set; }
		[DispId(1011)] string x_REFARTNR { get; set; }
		[DispId(2010)] object o_REFARTNR { set; }
		/// <summary>
		/// REFMENGE,N,10,3 SQL: float
		/// </summary>
		[DispId(1012)] double m_REFMENGE { get; set; }
		[DispId(1013)] double x_REFMENGE { get; set; }
		[DispId(2012)] object o_REFMENGE { set; }

		[DispId(10001)] IKleinteile CreateNewInstance();
		[DispId(10002)] void Init();
	}

	public partial class CKleinteile : IKleinteile
	{
		protected IsaRecord m_rec;
		public CKleinteile(IsaRecord rec) { m_rec = rec; }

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

		#region IKleinteile Datenfelder

		public string m_LKZ { get { return (string)_GetI(1); } set { _SetI(1, value); } }
		public object o_LKZ { set { _SetI(1, value); } }
		public string x_LKZ { get { return (string)_xGetI(1); } set { _xSetI(1, value); } }

		public string m_ARTNR { get { return (string)_GetI(2); } set { _SetI(2, value); } }
		public object o_ARTNR { set { _SetI(2, value); } }
		public string x_ARTNR { get { return (string)_xGetI(2); } set { _xSetI(2, value); } }

		public string m_LFDNR { get { return (string)_GetI(3); } set { _SetI(3, value); } }
		public object o_LFDNR { set { _SetI(3, value); } }
		public string x_LFDNR { get { return (string)_xGetI(3); } set { _xSetI(3, value); } }

		public string m_REFLKZ { get { return (string)_GetI(4); } set { _SetI(4, value); } }
		public object o_REFLKZ { set { _SetI(4, value); } }
		public string x_REFLKZ { get { return (string)_xGetI(4); } set { _xSetI(4, value); } }

		public string m_REFARTNR { get { return (string)_GetI(5); } set { _SetI(5, value); } }
		public object o_REFARTNR { set { _SetI(5, value); } }
		public string x_REFARTNR { get { return (string)_xGetI(5); } set { _xSetI(5, value); } }

		public double m_REFMENGE { get { return (double)_GetI(6); } set { _SetI(6, value); } }
		public object o_REFMENGE { set { _SetI(6, value); } }
		public double x_REFMENGE { get { return (double)_xGetI(6); } set { _xSetI(6, value); } }
		#endregion

		#region IKleinteile Funktionen
		public IKleinteile CreateNewInstance() { return new CKleinteile(m_rec.CreateRecord()); }
		public void Init() { int nCount = FieldCount;  for (int i = 1; i <= nCount; i++) _SetI(i, ""); }
		#endregion

	}

	public partial class CKleinteile_Csv : SqlCsvResult
	{
		public CKleinteile_Csv() : base() { Attach("RecId;LKZ;ARTNR;LFDNR;REFLKZ;REFARTNR;REFMENGE"); }
		public int RecId { get { return craftsMgtTools.StringToInt(getFieldValue(0)); } set { setFieldValue(0, value.ToString()); } }
		public string m_LKZ { get { return craftsMgtTools.csvDecode(getFieldValue(1)); } set { setFieldValue(1, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,2))); } }
		public string core_LKZ { get { return getFieldValue(1); } set { setFieldValue(1, value); } }

		public string m_ARTNR { get { return craftsMgtTools.csvDecode(getFieldValue(2)); } set { setFieldValue(2, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,18))); } }
		public string core_ARTNR { get { return getFieldValue(2); } set { setFieldValue(2, value); } }

		public string m_LFDNR { get { return craftsMgtTools.csvDecode(getFieldValue(3)); } set { setFieldValue(3, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,2))); } }
		public string core_LFDNR { get { return getFieldValue(3); } set { setFieldValue(3, value); } }

		public string m_REFLKZ { get { return craftsMgtTools.csvDecode(getFieldValue(4)); } set { setFieldValue(4, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,2))); } }
		public string core_REFLKZ { get { return getFieldValue(4); } set { setFieldValue(4, value); } }

		public string m_REFARTNR { get { return craftsMgtTools.csvDecode(getFieldValue(5)); } set { setFieldValue(5, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,18))); } }
		public string core_REFARTNR { get { return getFieldValue(5); } set { setFieldValue(5, value); } }

		public double m_REFMENGE { get { return craftsMgtTools.StringToDouble(getFieldValue(6)); } set { setFieldValue(6, craftsMgtTools.DoubleToCoreString_EN(value)); } }
		public string core_REFMENGE { get { return getFieldValue(6); } set { setFieldValue(6, value); } }

	}
}
