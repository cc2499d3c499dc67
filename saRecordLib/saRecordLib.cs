// The record API of the crafts suite: a database environment (IsaDb22Env) that opens tables by alias
// and hands out record cursors (IsaRecord). Implemented by zennoTro.Temp.TempDbEnv (in memory),
// zennoTro.Hybrid.HybridDbEnv and saDb22EnvSQLClass (stubs/saDb22EnvSQL); used by craftsMgt, lanlaNix.
namespace saRecordLib
{
    /// <summary>
    /// The host application's site, handed to an environment with SetAppSite.
    /// </summary>
    public interface IsaDb22AppSite
    {
    }

    /// <summary>
    /// A cursor on one table. Field indexes are 1-based, key indexes 0-based; Recno 0 means no
    /// current row.
    /// </summary>
    public interface IsaRecord
    {
        int FieldCount { get; }
        int KeyCount { get; }
        int CurrentKey { get; set; }
        int Recno { get; }
        int BufferAddr { get; }
        int DbHandle { get; }
        string TableName { get; set; }
        IsaRecord innerRecord { get; }

        int FieldIndex(string bsName);
        string FieldName(int nIndex);
        int FieldType(int nIndex);
        int FieldLen(int nIndex);
        int FieldDec(int nIndex);

        object Get(string bsName);
        void Set(string bsName, ref object pValue);
        object xGet(string bsName);
        void xSet(string bsName, ref object pValue);
        object GetI(int nFieldIndex);
        void SetI(int nFieldIndex, ref object pValue);
        object xGetI(int nFieldIndex);
        void xSetI(int nFieldIndex, ref object pValue);

        string GetKeyExpression(int nIndex);
        void GoTop();
        void GoBottom();
        void GoNext();
        void GoPrev();
        void Refresh();
        void Update();
        void Insert();
        void Delete();
        bool FindFirst(string bsSearch, int nLen);
        bool FindLast(string bsSearch, int nLen);
        bool SeekTo(int lRecno);
        bool FindAndSave(string bsSearch, int nLen);
        bool CopyBufferFrom(object pSourceRecord);
        IsaRecord CreateRecord();

        string GenExportHeader(int lTrenner);
        string GenExportLine(int lTrenner, bool bHochkomma);
        bool ScanImportLine(string bsLine, string bsFields, int lTrenner, bool bHochkomma);
    }

    /// <summary>
    /// A database environment: tables are opened under an alias, records are created per alias.
    /// </summary>
    public interface IsaDb22Env
    {
        void Connect(string bsConnect);
        void Close();
        void SetAppSite(IsaDb22AppSite pAppSite);
        IsaDb22AppSite GetAppSite();
        bool OpenVTable(string bsAlias, object pVtObject);
        bool OpenTable(string bsAlias, string bsFileName);
        string OpenTempTable(string bsFileName);
        bool CreateTable(string bsAlias, string bsFileName);
        void CloseTable(string bsAlias);
        bool TestTable(string bsAlias);
        IsaRecord CreateRecord(string bsTable);
        void ChangeTableAlias(string bsOld, string bsNew);
        int Blob_InsertFromFile(string bsFileName);
        bool Blob_UpdateFromFile(string bsFileName, int lRecId);
        bool Blob_SelectToFile(string bsFileName, int lRecId);
        bool Blob_Delete(int lRecId);
    }
}
