using System.Runtime.InteropServices;

namespace MARCEngine7
{
    /// <summary>
    /// The COM interface of MARC21 (its class interface is None, so COM callers see these members).
    /// </summary>
    [ComVisible(true), Guid("6C1D52A4-3E0B-4F63-9C57-2D7A0E1B9F41"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface MARC21_Interface
    {
        void CleanTempFiles();
        bool IsDisposed();
        string MarcEngine_Version { get; }
        void ConvertFile(string Source, string Dest, int codepage);
        bool CorrectSmartQuotes { get; set; }
        bool CorrectMaskedMnemonics { get; set; }
        int Set_XSLT_Engine { get; set; }
        bool IsMARC21 { get; set; }
        string SetTempPath { get; set; }
        string XSLTError { get; set; }
        int GetError { get; set; }
        int MarcFile(string sSource, string sDest);
        int MarcFileEx(string sSource, string sDest, int lFlag);
        int MMaker(string sSource, string sDest);
        int MMakerEx(string sSource, string sDest, int lFlag);
        int XMLFile(string sSource, string sDest);
        string MARC2MARC21XML_Stream(string sMARC, bool bNamespace, int lFlag = 1);
        int MARC2MARC21XML(string sSource, string sDest, bool bNamespace);
        int XMLtoXML(string sSource, string sDest, string sXSLTPath);
        int XML2XML(string sSource, string sDest, string sXSLTPath);
        string ReadMARC21XMLStream(string sXML, string sXSLT, bool bRemote, int lFlag);
        int MARCXMLtoMARC(string sSource, string sDest, string XSLT);
        int ReadMARC21XML(string sSource, string sDest, string sXSLT, int lFlag);
        int XMLtoMARC(string sSource, string sDest, string sXSLT, string sMARCXSLT);
        int XML2MARC(string sSource, string sDest, string sXSLT, string sMARCXSLT, int lFlag);
        string MARC2XML_Stream(string sMARC, string sXSLT);
        int MARC2XML(string sSource, string sDest, string sXSLT);
        int MARCSplit(string sSource, string sDest, int records);
        void MARCJoin(string sSource, string sDest);
        string Export_Tabbed_MARC_Stream(string str, string sArgs, int IsMARC = 1);
        int Export_Tabbed_MARC(string sSource, string sArgs, string sDest, int IsMARC = 1);
        string Delimited_Output_Stream(string str, string sArgs, bool IsMarc, bool bHeader = true);
        string Delete_Field_Stream(string sMARC, string sFields);
        int Delete_Field(string sSource, string sFields);
        string Add_Field_Stream(string sMARC, string sFields);
        int Add_Field(string sSource, string sFields);
        string UnEscapeEntities(string sString);
        string ChangeStringEncoding(string sString, int dCodePage, int fCodePage);
        string MARC2Stream(string sMARC, int lFlag = 1);
        bool ContainsUnicodeCharacter(string input);
        string Mnemonic2Stream(string sMnemonic, int lFlag = 1);
        object OpenReadStream(string sPath, int codepage = 65001);
        string ReadAll(object StreamObject);
        string ReadLine(object StreamObject);
        bool CloseReadStream(object StreamObject);
        bool CloseWriteStream(object StreamObject);
        bool Write(object StreamObject, string data);
        object OpenStreamWriter(string path, bool append = false, int codepage = 65001);
        int Peek(object StreamObject);
        string ReadNextMnemonicRecord(object StreamObject);
        string ReadNextMARCRecord(object StreamObject);
        string DeleteField(string smarc, string[] arr_options, out int lCount);
        string AddField(string smarc, string[] arr_options, out int lCount);
        string ReplaceAll(string smarc, string[] arr_options, out int lCount);
    }

    /// <summary>
    /// The COM event source of MARC21. MARC21 raises no events.
    /// </summary>
    [ComVisible(true), Guid("0E7F3B96-5A21-4C8D-B3E4-71F2A9D6C058"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface MARC21_Events
    {
    }
}
