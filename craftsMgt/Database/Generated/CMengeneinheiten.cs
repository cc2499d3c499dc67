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
		public CMengeneinheiten Mengeneinheiten()
		{
			IsaRecord rec = CreateRecord(MapAlias("Mengeneinheiten"));
			return rec != null ? new CMengeneinheiten(rec) : null;
		}
	}

	[ComVisible(true)]
	[GuidAttribute("7435426D-10C0-4B3A-9CA3-BF7000351820")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
	public interface IMengeneinheiten : IsaRecord
	{
		/// <summary>
		/// NR,N,3,0 SQL: integer
		/// </summary>
		[DispId(1002)] int m_NR { get; set; }
		[DispId(1003)] int x_NR { get; set; }
		[DispId(2002)] object o_NR { set; }
		/// <summary>
		/// NAME,C,10,0 SQL: char(10)
		/// </summary>
		[DispId(1004)] string m_NAME { get; set; }
		[DispId(1005)] string x_NAME { get; set; }
		[DispId(2004)] object o_NAME { set; }
		/// <summary>
		/// BASISNR,N,3,0 SQL: integer
		/// </summary>
		[DispId(1006)] int m_BASISNR { get; set; }
		[DispId(1007)] int x_BASISNR { get; set; }
		[DispId(2006)] object o_BASISNR { set; }

		[DispId(10001)] IMengeneinheiten CreateNewInstance();
		[DispId(10002)] void Init();
	}

	public partial class CMengeneinheiten : IMengeneinheiten
	{
		protected IsaRecord m_rec;
		public CMengeneinheiten(IsaRecord rec) { m_rec = rec; }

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

		#region IMengeneinheiten Datenfelder

		public int m_NR { get { return (int)_GetI(1); } set { _SetI(1, value); } }
		public object o_NR { set { _SetI(1, value); } }
		public int x_NR { get { return (int)_xGetI(1); } set { _xSetI(1, value); } }

		public string m_NAME { get { return (string)_GetI(2); } set { _SetI(2, value); } }
		public object o_NAME { set { _SetI(2, value); } }
		public string x_NAME { get { return (string)_xGetI(2); } set { _xSetI(2, value); } }

		public int m_BASISNR { get { return (int)_GetI(3); } set { _SetI(3, value); } }
		public object o_BASISNR { set { _SetI(3, value); } }
		public int x_BASISNR { get { return (int)_xGetI(3); } set { _xSetI(3, value); } }
		#endregion

		#region IMengeneinheiten Funktionen
		public IMengeneinheiten CreateNewInstance() { return new CMengeneinheiten(m_rec.CreateRecord()); }
		public void Init() { int nCount = FieldCount;  for (int i = 1; i <= nCount; i++) _SetI(i, ""); }
		#endregion

	}

	public partial class CMengeneinheiten_Csv : SqlCsvResult
	{
		public CMengeneinheiten_Csv() : base() { Attach("RecId;NR;NAME;BASISNR"); }
		public int RecId { get { return craftsMgtTools.StringToInt(getFieldValue(0)); } set { setFieldValue(0, value.ToString()); } }
		public int m_NR { get { return craftsMgtTools.StringToInt(getFieldValue(1)); } set { setFieldValue(1, craftsMgtTools.IntToString(value)); } }
		public string core_NR { get { return getFieldValue(1); } set { setFieldValue(1, value); } }

		public string m_NAME { get { return craftsMgtTools.csvDecode(getFieldValue(2)); } set { setFieldValue(2, craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString(value,10))); } }
		public string core_NAME { get { return getFieldValue(2); } set { setFieldValue(2, value); } }

		public int m_BASISNR { get { return craftsMgtTools.StringToInt(getFieldValue(3)); } set { setFieldValue(3, craftsMgtTools.IntToString(value)); } }
		public string core_BASISNR { get { return getFieldValue(3); } set { setFieldValue(3, value); } }

	}
}
