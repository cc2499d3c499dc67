using System;
using System.Runtime.InteropServices;

namespace belveVel.Interfaces
{
    // The contracts of the belveVel print services, as belveVel.dll (015), belveVel.Xps.dll (016)
    // and belveVel.Pdf.dll (010) implement and call them. 016 spells the enum members with the old
    // "__" names, 010 with the short ones; both stand here with equal values.

    /// <summary>Page sizes; the values equal PdfSharp.PageSize, which 010 casts them to.</summary>
    public enum belveVel_PageSize
    {
        Default = 0,
        A4 = 5,
        A5 = 6,
        Letter = 104,
        Legal = 105
    }

    [Flags]
    public enum belveVel_FontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        UnderLine = 4,
        OverLine = 8,
        belveVel_FontStyle__Regular = Regular,
        belveVel_FontStyle__Bold = Bold,
        belveVel_FontStyle__Italic = Italic,
        belveVel_FontStyle__Underline = UnderLine,
        belveVel_FontStyle__Strikeout = OverLine
    }

    /// <summary>Where a scaled image sits in its box; 0 keeps it left/top.</summary>
    public enum belveVel_DrawPictureMode
    {
        Right = 1,
        Center = 2,
        Box = 3,
        belveVel_DrawPictureMode__stretch_right_bottom = Right,
        belveVel_DrawPictureMode__stretch_center_top = Center,
        belveVel_DrawPictureMode__stretch_center_center = Box
    }

    public enum belveVel_TextAlign
    {
        Left = 0,
        Right = 1,
        Center = 2,
        belveVel_TextAlign__left = Left,
        belveVel_TextAlign__right = Right,
        belveVel_TextAlign__center = Center
    }

    public enum belveVel_TextClip
    {
        Removing = 0,
        Overflow = 1,
        Endless = 2,
        belveVel_TextClip__NormalClipping = Removing,
        belveVel_TextClip__NoClipping = Overflow,
        belveVel_TextClip__ReviewText = Endless
    }

    [ComVisible(true)]
    public interface IbelveVel_DocumentPage
    {
        bool CommitAndClose();
        double GetWidth();
        double GetHeight();
        int SelectTextColor(int newColor);
        bool SelectFont(string newFont, double pt_newPitch, belveVel_FontStyle fontStyle);
        double SelectLineSpace(double newLineSpace);
        double GetLineSpace();
        double SelectCurrentX(double newX);
        double GetCurrentX();
        double SelectCurrentY(double newY);
        double GetCurrentY();
        double GetLeftMargin();
        void SetLeftMargin(double dMargin);
        double GetRightMargin();
        void SetRightMargin(double dMargin);
        void SetCurrentYByLineNo(int nLine);
        void TypeText(string strText);
        bool DrawImage(string sImageName, double xStart, double yStart, double xEnd, double yEnd, belveVel_DrawPictureMode nMode);
        void DrawSolidLine(double xStart, double yStart, double xEnd, double yEnd, int rgbColor);
        void DrawRect(double xStart, double yStart, double xEnd, double yEnd, int rgbColor);
        void FillRect(double xStart, double yStart, double xEnd, double yEnd, int rgbColor);
        bool DrawText(string sText, double x, double y, double xWidth, belveVel_TextAlign uAlign, belveVel_TextClip uClip);
    }

    [ComVisible(true)]
    public interface IbelveVel_Document
    {
        bool Init(string strFileName);
        void SetPdfA(bool bPdfA, bool bEnableUAInformation);
        bool CommitAndClose();
        void SetMetricsToCm(bool bCm);
        void SetFormat(belveVel_PageSize pageSize, bool fLandScape);
        IbelveVel_DocumentPage NewPage(bool bMarker);
        bool AddMetadata(string bsMetadataTemplateFileName, string Params);
        bool AddEmbeddedFile(string bsFileName, string bsEmbeddedName, string bsSubType, string bsRelationShip, string bsDescription);
    }

    [ComVisible(true)]
    public interface IbelveVel_Reader
    {
        bool Open(string bsFileName);
        void Close();
        int GetEmbeddedFilesCount();
        string GetEmbeddedFileName(int nIndex);
        bool ExportEmbeddedFile(string bsEmbeddedName, string bsFileName);
    }

    [ComVisible(true)]
    public interface IbelveVel_Reader_Internals
    {
        int countObjects { get; }
        string sourceFileName { get; }
        string documentProducer { get; }
        string documentCreator { get; }
        int getObjectNumber(int nObjectIndex);
        object getPdfObject(int nObjectIndex);
        object getPdfObjectByNumber(int nObjectNumber);
        int getObjectNumberFromObject(object obj);
        string getPdfDocumentInfo();
        string getSpecifiedTypeName(int nObjectIndex);
        string getSpecifiedTypeName(object obj);
        string getShortTypeName(object obj);
        string getPdfObjectInfo(object obj);
        string getExtendedPdfObjectInfo(object obj);
        bool getObjectContainsStream(object obj);
        bool saveContainedStream(object obj, string bsFileName);
        object[] listObjectsBySpecifiedTypeName(string bsTypeName);
    }

    [ComVisible(true)]
    public interface IbelveVel_Converter
    {
        bool ConvertPrtFile(string bsTargetFileName, string bsSourceFileName, bool bMarker);
    }

    [ComVisible(true)]
    public interface IbelveVel_XpsPrint
    {
        bool Open(string bsFileName);
        void Close();
        int GetPageCount();
        bool PrintWithDialog();
        bool PrintToDevice(string PrinterName, int nMinPage, int nMaxPage, bool bAutoOrientation);
        bool PrintToAlias(string AliasName, int nMinPage, int nMaxPage, bool bAutoOrientation);
        bool PrintWithMatrix(string bsMatrixFileName, bool bAutoOrientation, bool bShowMatrixErrors);
        bool DisplayErrorMessages { get; set; }
    }

    [ComVisible(true)]
    public interface IbelveVel_Env
    {
        string GetVersion();
        string GetInfo();
        IbelveVel_Document CreateDocument(string bsFileName);
        IbelveVel_Converter CreateConverter();
        IbelveVel_XpsPrint CreateXpsPrint();
        IbelveVel_Reader CreatePdfReader();
        bool ShowPreviewDialog(string bsFileName, bool bModal, bool bUnlinkFile);
        bool PrintToAlias(string bsFileName, string bsAlias, int nMinPage, int nMaxPage);
        void SetLicenseDate(string bsOdbcDate);
        object CreateObjectFromLibrary(string bsModuleName, string bsClassName);
    }
}
