/*
 * Opens a document for printing, converting .spl or .prt input to a temporary .xps first. It
 * prints through a print dialog, a named printer, a printer alias or a device matrix, and every
 * path ends in PrintToQueue. PrintToQueue builds a page-range copy of the file on disk with
 * CXpsPrintDocExtract and hands it to CXpsPrintHelper. Close is Open(null), which closes the
 * document and deletes a temporary file; Dispose and the finalizer both go through it. The
 * error-display flag is static, so it governs messages from every instance and from the helper
 * classes that report through OnException.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Management; // Need System.Management.dll !
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using belveVel.Interfaces;
using belveVel.Print;
using belveVel.Prt;



namespace belveVel.Print {
  sealed class CXpsPrint : IbelveVel_XpsPrint, IDisposable {

    string           m_bsFileName;
    bool             m_bsFileNameIsTemp;
    XpsDocument      m_xpsDocument;
    FixedDocumentSequence
                     m_DocSequence;

    /// <summary>
    /// Static, so setting DisplayErrorMessages on any instance affects all reporting through
    /// OnException. It starts false, so errors are silent by default.
    /// </summary>
    static bool      m_bDisplayErrorMessages;
    bool             disposed;

    public CXpsPrint() {
      m_bsFileName = null;
      m_xpsDocument = null;
      m_DocSequence = null;
    }
    ~CXpsPrint() {
      Close();
    }



    /// <summary>
    /// Beim Open eines Spool-Files wird dieses erst mal konvertiert.
    /// Ziel ist ein temporaeres *.xps
    /// </summary>
    /// <param name="bsFileName">(string) Eingabe-Filename: *.prt, *.spl, *.xps</param>
    /// <returns>false wenn nicht erfolgreich</returns>
    public bool Open(string bsFileName) {
      if (bsFileName == null) {
        return _Open(null, false);
      }
      // The extension match is case-insensitive. Any other extension returns false and leaves the
      // currently open document untouched.
      var fileExt = Path.GetExtension(bsFileName).ToLower();
      switch (fileExt) {
        case ".spl":
        case ".prt":
          var cv = new CConverter();
          var bsTempFileName = Global.CheckedFolderName(Path.GetTempPath()) + Guid.NewGuid().ToString() + ".xps";
          if ( cv.ConvertPrtFile(bsTempFileName, bsFileName, false) ) {
            return _Open(bsTempFileName, true);
          }
          break;
        case ".xps":
          return _Open(bsFileName, false);
        default:
          break;
      }
      return false;
    }
    bool _Open(string bsFileName, bool bIsTemp) {
      // The previous document is closed before its temporary file is deleted; an .xps opened in
      // place is never deleted.
      if (m_xpsDocument != null) {
        m_DocSequence = null;
        m_xpsDocument.Close();

        if (m_bsFileNameIsTemp) {
          Global.DropFile(m_bsFileName);
        }
      }
      m_DocSequence = null;
      m_xpsDocument = null;
      // The name is stored before opening, so it stays set even when opening fails.
      m_bsFileName = bsFileName;
      m_bsFileNameIsTemp = bIsTemp;
      if (m_bsFileName != null) {
        try {
          m_xpsDocument = new XpsDocument(m_bsFileName, FileAccess.Read);
          m_DocSequence = m_xpsDocument.GetFixedDocumentSequence();
        }
        catch (Exception e) {
          OnException(e);
          return false;
        }
        return true;
      }
      // Passing null only releases the current state and reports false.
      return false;
    }



    public void Close() {
      Open(null);
    }



    public int GetPageCount() {
      var dp = m_DocSequence.DocumentPaginator;

      // -1 signals that the paginator has not yet settled the count. An open document is required,
      // since m_DocSequence is dereferenced.
      if (dp.IsPageCountValid == false) {
        return -1;
      }
      return dp.PageCount;
    }



    public bool PrintWithDialog() {
      var printDialog = new PrintDialog();
      var nPageMin = 1;
      // The default range covers all pages; a user page range chosen in the dialog replaces it.
      var nPageMax = GetPageCount();

      printDialog.MinPage = (uint) nPageMin;
      printDialog.MaxPage = (uint) nPageMax;
      printDialog.UserPageRangeEnabled = true;
      printDialog.PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
      // The dialog starts on the default queue with that queue's user ticket. The ticket the user
      // ends with is passed on for the sequence and document levels.
      printDialog.PrintTicket = printDialog.PrintQueue.UserPrintTicket;

      var showDialogResult = printDialog.ShowDialog();
      if (showDialogResult.GetValueOrDefault() == true) {
        if (printDialog.PageRangeSelection == PageRangeSelection.UserPages) {
          nPageMin = printDialog.PageRange.PageFrom;
          nPageMax = printDialog.PageRange.PageTo;
        }
        return PrintToQueue(printDialog.PrintQueue, printDialog.PrintTicket, nPageMin, nPageMax, true);
      }
      return false;
    }



    public bool PrintToDevice(string PrinterName, int nMinPage, int nMaxPage, bool bAutoOrientation) {
      PrintQueue pq;

      // GetPrintQueue falls back to the default printer for an unknown name, so null here means
      // the lookup itself failed.
      pq = GetPrintQueue(PrinterName);
      if (pq == null)
        return false;
      // Bounds of -1 are widened to the whole document by PrintToQueue.
      return PrintToQueue(pq, null, nMinPage, nMaxPage, bAutoOrientation);
    }



    /// <summary>
    /// Prints to the printer that is assigned to the alias name.
    /// </summary>
    public bool PrintToAlias(string AliasName, int nMinPage, int nMaxPage, bool bAutoOrientation) {
      string PrinterName;

      // An empty or unknown resolved name reaches GetPrintQueue, which then picks the default
      // printer.
      PrinterName = DeviceMap.GetPrinterNameByAlias(AliasName);
      return PrintToDevice(PrinterName, nMinPage, nMaxPage, bAutoOrientation);
    }



    public bool PrintWithMatrix(string bsMatrixFileName, bool bAutoOrientation, bool bShowMatrixErrors) {
      DeviceMap Matrix = new DeviceMap(bsMatrixFileName);

      if ( Matrix.CheckAll(bShowMatrixErrors) == false ) {
        return false;
      }

      var nCount = Matrix.Count;
      // Rows are 1-based. Column 1 gets the first page and column 2 the rest, unless both columns
      // match or the document has one page. For example, a 3-page document with row ("A","B")
      // prints page 1 on A and pages 2 to 3 on B.
      for ( var i=1; i<=nCount; i++ ) {
        var PrinterName = Matrix.GetPrinterName(i, 1);
        var AliasName_MinDevice = Matrix.GetPrinterName(i, 2);
        var The_Result = true;

        if ( (PrinterName == AliasName_MinDevice) || (this.GetPageCount() == 1) ) {
          The_Result = PrintToDevice(PrinterName, -1, -1, bAutoOrientation);
        }
        else {
          The_Result = PrintToDevice(PrinterName, 1, 1, bAutoOrientation);
          if ( The_Result == true ) {
            The_Result = PrintToDevice(AliasName_MinDevice, 2, -1, bAutoOrientation);
          }
        }
        // The first failing row stops the loop, so later rows are not printed.
        if ( The_Result == false ) {
          return false;
        }
      }

      return true;
    }



    public bool DisplayErrorMessages {
      get {
        return m_bDisplayErrorMessages;
      }
      set {
        m_bDisplayErrorMessages = value;
      }
    }



    public void Dispose() {
      if ( disposed == false ) {
        disposed = true;
        Close();
      }
      GC.SuppressFinalize(this);
    }



    public FixedDocumentSequence GetFixedDocumentSequence() {
      return m_DocSequence;
    }



    /// <summary>
    /// Druck auf Queue, wobei die Pagesize nach Landscape/Portrait des Dokuments eingestellt wird.
    /// </summary>
    public bool PrintToQueue(PrintQueue pq, PrintTicket pt, int nMinPage, int nMaxPage, bool bAutoOrientation = true) {
      var nPageCount = GetPageCount();

      // Bounds below 1 mean open-ended; for example, (-1,-1) on a 5-page document becomes 1..5. If
      // the page count is unknown (-1), the upper bound becomes 9999.
      if (nMaxPage < 1) nMaxPage = nPageCount;
      if (nMaxPage < 1) nMaxPage = 9999;
      if (nMinPage < 1) nMinPage = 1;
      // The extract is built from the file on disk, not from the in-memory sequence, and it is
      // deleted right after printing.
      var dx = new CXpsPrintDocExtract(m_bsFileName, nMinPage, nMaxPage);
      var result = dx.PrintToQueue(pq, pt, bAutoOrientation);
      dx.Cleanup();
      return result;
    }



    public PrintQueue GetPrintQueue(string PrinterName, bool AlternateToDefault=true) {
      PrintServer ps = null;
      PrintQueue  pq = null;

      try {
        if ( string.IsNullOrEmpty(PrinterName) == false ) {
          // Printer details come from WMI. Local printers are looked up by DeviceID on the local
          // print server, shared ones by ShareName on their ServerName.
          PropertyDataCollection properties = GetPrinterProperties(PrinterName);
          if (properties != null) {
            if ((bool) properties["Local"].Value) {
              ps = new PrintServer();
              if (ps != null)
                pq = ps.GetPrintQueue(properties["DeviceID"].Value.ToString());
            }
            else {
              ps = new PrintServer(properties["ServerName"].Value.ToString());
              if (ps != null)
                pq = ps.GetPrintQueue(properties["ShareName"].Value.ToString());
            }
          }
        }
        // An exception inside the try skips this fallback, so null can still be returned.
        if (pq == null & AlternateToDefault) {
          // Wenn der PrinterName "ungültig" ist --> default-Drucker liefern
          pq = LocalPrintServer.GetDefaultPrintQueue();
        }
      }
      catch (Exception e) {
        OnException(e);
      }
      return pq;
    }



    /// <summary>
    /// Ermittlung der PrinterProperties für einen PrinterName.
    /// </summary>
    PropertyDataCollection GetPrinterProperties(string PrinterName) {
      var mosPrinters = DeviceMap.GetPrinterCollection();

      if (mosPrinters != null) {
        foreach (ManagementObject printer in mosPrinters) {
          // Names compare case-insensitively, and the first match wins.
          if (PrinterName.ToLower() == printer.Properties["Name"].Value.ToString().ToLower()) {
            return printer.Properties;
          }
        }
      }
      return null;
    }



    public static string GetMessageFromException(Exception e) {
      if (e != null) {
        // Recurses through inner exceptions, each adding its source and message; the chain ends
        // with an empty string.
        return e.Source + ":\r\n" + e.Message + "\r\n\r\n" + GetMessageFromException(e.InnerException);
      }
      else {
        return "";
      }
    }



    public static void OnException(Exception e) {
      if (m_bDisplayErrorMessages) {
        MessageBox.Show(GetMessageFromException(e));
      }
    }
  }
}
