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
		public CAdressen Adressen()
		{
			IsaRecord rec = CreateRecord(MapAlias("Adressen"));
			return rec != null ? new CAdressen(rec) : null;
		}
	}

	[ComVisible(true)]
	[GuidAttribute("7435426D-10C0-4B3A-9CA3-BF7000101210")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IAdressen : IsaRecord
	{
		/// <summary>
		/// NUMMER,C,10,0 SQL: char(10)
		/// </summary>
		[DispId(1002)] string m_NUMMER { get; set; }
		[DispId(1003)] string x_NUMMER { get; set; }
		[DispId(2002)] object o_NUMMER { set; }
		/// <summary>
		/// NAME,C,40,0 SQL: char(40)
		/// </summary>
		[DispId(1004)] string m_NAME { get; set; }
		[DispId(1005)] string x_NAME { get; set; }
		[DispId(2004)] object o_NAME { set; }
		/// <summary>
		/// ORT,C,30,0 SQL: char(30)
		/// </summary>
		[DispId(1006)] string m_ORT { get; set; }
		[DispId(1007)] string x_ORT { get; set; }
		[DispId(2006)] object o_ORT { set; }
		/// <summary>
		/// PLZ,C,8,0 SQL: char(8)
		/// </summary>
		[DispId(1008)] string m_PLZ { get; set; }
		[DispId(1009)] string x_PLZ { get; set; }
		[DispId(2008)] object o_PLZ { set; }
		/// <summary>
		/// VKZ,N,2,0 SQL: integer
		/// </summary>
		[DispId(1010)] int m_VKZ { get; set; }
		[DispId(1011)] int x_VKZ { get; set; }
		[DispId(2010)] object o_VKZ { set; }
		/// <summary>
		/// LKZ,C,2,0 SQL: char(2)
		/// </summary>
		[DispId(1012)] string m_LKZ { get; set; }
		[DispId(1013)] string x_LKZ { get; set; }
		[DispId(2012)] object o_LKZ { set; }
		/// <summary>
		/// Vk2AusBrut,L,1,0 SQL: tinyint
		/// </summary>
		[DispId(1014)] bool m_Vk2AusBrut { get; set; }
		[DispId(1015)] bool x_Vk2AusBrut { get; set; }
		[DispId(2014)] object o_Vk2AusBrut { set; }
		/// <summary>
		/// ProtSuchen,L,1,0 SQL: tinyint
		/// </summary>
		[DispId(1016)] bool m_ProtSuchen { get; set; }
		[DispId(1017)] bool x_ProtSuchen { get; set; }
		[DispId(2016)] object o_ProtSuchen { set; }
		/// <summary>
		/// ProtEANcod,L,1,0 SQL: tinyint
		/// </summary>
		[DispId(1018)] bool m_ProtEANcod { get; set; }
		[DispId(1019)] bool x_ProtEANcod { get; set; }
		[DispId(2018)] object o_ProtEANcod { set; }
		/// <summary>
		/// LkzZubeh,C,2,0 SQL: char(2)
		/// </summary>
		[DispId(1020)] string m_LkzZubeh { get; set; }
		[DispId(1021)] string x_LkzZubeh { get; set; }
		[DispId(2020)] object o_LkzZubeh { set; }

		[DispId(10001)] IAdressen CreateNewInstance();
		[DispId(10002)] void Init();
	}

	public partial class CAdressen : IAdressen
	{
		protected IsaRecord m_rec;
		public CAdressen(IsaRecord rec) { m_rec = rec; }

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

		#region IAdressen Datenfelder

		public string m_NUMMER { get { return (string)_GetI(1); } set { _SetI(1, value); } }
		public object o_NUMMER { set { _SetI(1, value); } }
		public string x_NUMMER { get { return (string)_xGetI(1); } set { _xSetI(1, value); } }

		public string m_NAME { get { return (string)_GetI(2); } set { _SetI(2, value); } }
		public object o_NAME { set { _SetI(2, value); } }
		public string x_NAME { get { return (string)_xGetI(2); } set { _xSetI(2, value); } }

		public string m_ORT { get { return (string)_GetI(3); } set { _SetI(3, value); } }
		public object o_ORT { set { _SetI(3, value); } }
		public string x_ORT { get { return (string)_xGetI(3); } set { _xSetI(3, value); } }

		public string m_PLZ { get { return (string)_GetI(4); } set { _SetI(4, value); } }
		public object o_PLZ { set { _SetI(4, value); } }
		public string x_PLZ { get { return (string)_xGetI(4); } set { _xSetI(4, value); } }

		public int m_VKZ { get { return (int)_GetI(5); } set { _SetI(5, value); } }
		public object o_VKZ { set { _SetI(5, value); } }
		public int x_VKZ { get { return (int)_xGetI(5); } set { _xSetI(5, value); } }

		public string m_LKZ { get { return (string)_GetI(6); } set { _SetI(6, value); } }
		public object o_LKZ { set { _SetI(6, value); } }
		public string x_LKZ { get { return (string)_xGetI(6); } set { _xSetI(6, value); } }

		public bool m_Vk2AusBrut { get { return (bool)_GetI(7); } set { _SetI(7, value); } }
		public object o_Vk2AusBrut { set { _SetI(7, value); } }
		public bool x_Vk2AusBrut { get { return (bool)_xGetI(7); } set { _xSetI(7, value); } }

		public bool m_ProtSuchen { get { return (bool)_GetI(8); } set { _SetI(8, value); } }
		public object o_ProtSuchen { set { _SetI(8, value); } }
		public bool x_ProtSuchen { get { return (bool)_xGetI(8); } set { _xSetI(8, value); } }

		public bool m_ProtEANcod { get { return (bool)_GetI(9); } set { _SetI(9, value); } }
		public object o_ProtEANcod { set { _SetI(9, value); } }
		public bool x_ProtEANcod { get { return (bool)_xGetI(9); } set { _xSetI(9, value); } }

		public string m_LkzZubeh { get { return (string)_GetI(10); } set { _SetI(10, value); } }
		public object o_LkzZubeh { set { _SetI(10, value); } }
		public string x_LkzZubeh { get { return (string)_xGetI(10); } set { _xSetI(10, value); } }
		#endregion

		#region IAdressen Funktionen
		public IAdressen CreateNewInstance() { return new CAdressen(m_rec.CreateRecord()); }
		public void Init() { int nCount = FieldCount;  for (int i = 1; i <= nCount; i++) _SetI(i, ""); }
		#endregion

	}

	public partial class CAdressen_Csv : SqlCsvResult
	{
		public CAdressen_Csv() : base() { Attach("RecId;NUMMER;NAME;ORT;PLZ;VKZ;LKZ;Vk2AusBrut;ProtSuchen;ProtEANcod;LkzZubeh"); }
		public int RecId { get { return craftsMgtTools.StringToInt(getFieldValue(0)); } set { setFieldValue(0, value.ToString()); } }
		public string m_NUMMER { get { return craftsMgtTools.csvDecode(getFieldValue(1)); } set { setFieldValue(1, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,10))); } }
		public string core_NUMMER { get { return getFieldValue(1); } set { setFieldValue(1, value); } }

		public string m_NAME { get { return craftsMgtTools.csvDecode(getFieldValue(2)); } set { setFieldValue(2, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,40))); } }
		public string core_NAME { get { return getFieldValue(2); } set { setFieldValue(2, value); } }

		public string m_ORT { get { return craftsMgtTools.csvDecode(getFieldValue(3)); } set { setFieldValue(3, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,30))); } }
		public string core_ORT { get { return getFieldValue(3); } set { setFieldValue(3, value); } }

		public string m_PLZ { get { return craftsMgtTools.csvDecode(getFieldValue(4)); } set { setFieldValue(4, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,8))); } }
		public string core_PLZ { get { return getFieldValue(4); } set { setFieldValue(4, value); } }

		public int m_VKZ { get { return craftsMgtTools.StringToInt(getFieldValue(5)); } set { setFieldValue(5, craftsMgtTools.IntToString(value)); } }
		public string core_VKZ { get { return getFieldValue(5); } set { setFieldValue(5, value); } }

		public string m_LKZ { get { return craftsMgtTools.csvDecode(getFieldValue(6)); } set { setFieldValue(6, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,2))); } }
		public string core_LKZ { get { return getFieldValue(6); } set { setFieldValue(6, value); } }

		public bool m_Vk2AusBrut { get { return craftsMgtTools.StringToBool(getFieldValue(7)); } set { setFieldValue(7, craftsMgtTools.BoolToString(value)); } }
		public string core_Vk2AusBrut { get { return getFieldValue(7); } set { setFieldValue(7, value); } }

		public bool m_ProtSuchen { get { return craftsMgtTools.StringToBool(getFieldValue(8)); } set { setFieldValue(8, craftsMgtTools.BoolToString(value)); } }
		public string core_ProtSuchen { get { return getFieldValue(8); } set { setFieldValue(8, value); } }

		public bool m_ProtEANcod { get { return craftsMgtTools.StringToBool(getFieldValue(9)); } set { setFieldValue(9, craftsMgtTools.BoolToString(value)); } }
		public string core_ProtEANcod { get { return getFieldValue(9); } set { setFieldValue(9, value); } }

		public string m_LkzZubeh { get { return craftsMgtTools.csvDecode(getFieldValue(10)); } set { setFieldValue(10, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,2))); } }
		public string core_LkzZubeh { get { return getFieldValue(10); } set { setFieldValue(10, value); } }

	}
}
