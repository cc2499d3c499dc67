using System;

namespace lanlaNix.Interfaces
{
    /// <summary>
    /// A report module: the host sets HostObject, then calls Execute.
    /// </summary>
    public interface IReportModule
    {
        IReportHost HostObject { get; set; }
        bool Execute();
    }

    /// <summary>
    /// Optional hooks of a report module, called by the host on page start/close and after the run.
    /// </summary>
    public interface IReportModuleEvents
    {
        void OnAfterPageStart();
        void OnBeforePageClose();
        void OnAfterExecute(string szOutFileName);
    }

    /// <summary>
    /// A report variable; FieldType holds the type letter (C c u N d L l s D) as int.
    /// </summary>
    public interface IReportVariable
    {
        int FieldType { get; set; }
        bool IsEmpty { get; }
        bool Set(string bsValue);
        string Get();
        double GetDouble();
        int GetInt();
    }

    /// <summary>
    /// A cursor over a table, a virtual table or a SQL result; field indexes start at 1.
    /// </summary>
    public interface IReportRecord
    {
        bool Eof { get; }
        int FieldIndex(string bsName);
        int FieldType(int nIndex);
        int FieldLen(int nIndex);
        int FieldDec(int nIndex);
        void GoTop();
        void GoNext();
        void Find(string bsSearch);
        void Seek(int Recno);
        void Update();
        void Insert();
        void Delete();
        object Get(string bsFieldName);
        object GetI(int nFieldIndex);
        void Set(string bsFieldName, object pValue);
        void SetI(int nFieldIndex, object pValue);
        void SetEof();
    }

    /// <summary>
    /// What a report module calls on the engine: variables, expressions, records, resources,
    /// page handling and output.
    /// </summary>
    public interface IReportHost
    {
        IReportVariable DefineVariable2(string bsName, string bsDefinition);
        bool Set(string bsName, string bsExpression, bool bEvaluate = true);
        IReportVariable GetVariable(string bsName);
        bool IsVar(string bsName);
        bool IsEmpty(string bsName);
        string EvalString(string bsExpression);
        bool EvalBool(string bsExpression);
        int EvalInt(string bsExpression);
        double EvalDouble(string bsExpression);
        bool CompareString(string bsName, string bsOperator, string bsValue);
        int CastInt(object o);
        string FormatSqlString(string bsExpression, bool bEvaluate);
        bool VariablesPush();
        bool VariablesPop();

        IReportRecord DefineRecord(string bsName, string bsTable, int nKey, int nFilterLen, string bsFilter);
        IReportRecord DefineSqlRecord(string bsName, string bsSql);
        bool TestEof(string bsRecord);
        void SkipRecord(string bsRecord);
        void BreakRecord(string bsRecord);
        void FindRecord(string bsRecord, string bsSearch);
        void SeekRecord(string bsRecord, int nRecno);
        void UpdateRecord(string bsRecord);
        void AppendRecord(string bsRecord);
        void DeleteRecord(string bsRecord);
        string ReadMasterDataTextBlob(int nArt, string bsTyp, string bsKey);

        void WriteLine(string bsLine);
        void LineFeed(int nLines);
        void FormFeed();
        void CheckPageSpace(int nLines);
        void ProcessResource(string bsName);
        void LoadAdditionalResources(string bsName);
        void PaperDefinition(string bsName);
        void DokumentStart();
        void DokumentEnde();
        void SeitenKopf();
        void SeitenFuss();
        void ProcessDestAddress(string bsRecord);
        void ProcessLTextLine(string bsText, bool bBold = false);
        void ProcessRTextLine(string bsText, bool bBold = false);
        void LText(double x, double w, double size, double angle, string font, string text);
        void RText(double x, double w, double size, double angle, string font, string text);
        void CText(double x, double w, double size, double angle, string font, string text);
        void ProzessImage(double x, double y, int n, bool b, string bsFile);
        bool YesNo(string bsText);
        void Confirm(string bsText);
        bool GetYieldResult(string bsText);
        void ConvertToPdf(string bsSource, string bsDestination);
        string RegisterFileReference(string bsFile);
        string ExportFileReference(string bsStamp);
    }
}
