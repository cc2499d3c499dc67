/*
 * Shows a print preview of an XPS document in a WPF DocumentViewer hosted inside the form, and
 * offers printing and PDF export. SetSourceFile converts .spl or .prt input to a temporary .xps
 * with CConverter and keeps that converter; its DeviceMap, Device, TargetName and TargetFolders
 * later fill the print and save menus. SetFilesToHandle is the single place where the current
 * files are swapped: it deletes temporary files, closes the old XPS document and rebuilds the
 * viewer. Closing the form calls it with nulls to release everything. Printing opens the current
 * .xps through a fresh print object per command, while PDF export always converts again from the
 * source spool file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using belveVel.Interfaces;
using belveVel.Print;
using belveVel.Prt;
using WinForms = System.Windows.Forms;
using WPF_Controls = System.Windows.Controls;
using WPF_Documents = System.Windows.Documents;


namespace belveVel.Preview.Forms {
  partial class MainForm : WinForms.Form {

   #region member variables
    /// <summary>
    /// Converter that produced the current preview. It is null when a plain .xps was opened, which
    /// leaves only the dialog entry for printing and blocks saving.
    /// </summary>
    CConverter                     m_engine;
    string                         m_xpsFileName;
    /// <summary>
    /// When true, the .xps is deleted once it is replaced or the form closes.
    /// </summary>
    bool                           m_xpsIsTemp;
    System.Windows.Xps.Packaging.XpsDocument
                                   m_XpsDocument;
    /// <summary>
    /// Source spool file that PDF export converts from. It is deleted on replace or close only when
    /// m_splIsTemp is set, which comes from bDeleteOnClose.
    /// </summary>
    string                         m_splFileName;
    bool                           m_splIsTemp;

    /// <summary>
    /// Replaced with a new instance on every load in SetFilesToHandle, so it is always reached
    /// through this field.
    /// </summary>
    WPF_Controls.DocumentViewer    m_XpsViewer  = new WPF_Controls.DocumentViewer();
    WinForms.Timer                 m_TimerOnShown;

    #endregion member variables

   #region construction

    public MainForm() {
      InitializeComponent();
      elementHostXps.Child = m_XpsViewer;

      // The registry setting can only suppress maximizing; without it the window opens maximized.
      if (GetMaximizeOnOpen()) {
        WindowState = FormWindowState.Maximized;
      }
    }



    /// <summary>
    /// Hier wird das übergebene Document geladen.
    /// Wenn es sich um eine .spl handelt, dann wird diese zuvor
    /// in eine .xps-Datei konvertiert (im TEMP-Verzeichnis).
    /// </summary>
    public bool SetSourceFile(string bsFileName, bool bDeleteOnClose) {
      // The extension match is case-insensitive, so "A.SPL" takes the spool path.
      var ext = Path.GetExtension(bsFileName).ToLower();

      switch (ext) {
        case ".spl":
          // no break (continue)
        case ".prt":
          var cnv = new CConverter();
          // Each conversion gets a GUID-named .xps in the temp folder. SetFilesToHandle deletes it
          // later because true is passed as its temp flag.
          var tmpFileName = Global.CheckedFolderName(Path.GetTempPath()) + Guid.NewGuid().ToString() + ".xps";
          // If conversion fails, nothing is swapped and the previously loaded files stay shown.
          if ( cnv.ConvertPrtFile(tmpFileName, bsFileName, false) ) {
            SetFilesToHandle(bsFileName, bDeleteOnClose, tmpFileName, true, cnv);
          }
          break;

        case ".xps":
          // An .xps is shown in place and never deleted; bDeleteOnClose is ignored for it.
          SetFilesToHandle(null, false, bsFileName, false, null);
          break;

        default:
          MessageBox.Show(@"Der Dateityp '" + ext + @"' wird nicht unterstützt.");
          return false;
      }
      return true;
    }

   #endregion construction

    public bool Printed { get; set; }
   #region event_handling

    /// <summary>
    /// Starts a one-shot delay: 600 ms after the form first appears, the tick handler focuses the
    /// print button.
    /// </summary>
    void MainForm_Shown(object sender, EventArgs e) {
      m_TimerOnShown = new WinForms.Timer();
      m_TimerOnShown.Tick += m_TimerOnShown_Tick;
      m_TimerOnShown.Interval = 600;
      m_TimerOnShown.Start();
    }
    void m_TimerOnShown_Tick(object sender, EventArgs e) {
      // Stopping on the first tick makes the timer fire only once.
      m_TimerOnShown.Stop();
      m_TimerOnShown = null;
      buttonPrint.Focus();
    }



    void MainForm_FormClosed(object sender, FormClosedEventArgs e) {
      // Passing nulls deletes temporary files and closes the XPS document before the form goes
      // away.
      SetFilesToHandle(null, false, null, false, null);
    }
    #endregion event_handling
    #region button_events...



    void buttonPrint_Click(object sender, EventArgs e) {
      string bsPrinterName = null;
      string bsMatrixFileName = null;
      var popupMenu = "";

      // Menu strings are "id label;" entries, with a lone "-" between groups, and GetChoice
      // returns the chosen id. Entries 101 and 102 appear only when the converter names a device
      // map or a device.
      if (m_engine != null) {
        if (string.IsNullOrEmpty(m_engine.DeviceMap) == false) {
          bsMatrixFileName = Global.CheckedFolderName(m_engine.SourceFolder) + 
                             "DevMap" + m_engine.DeviceMap + ".ini";
          var map = new DeviceMap(bsMatrixFileName);
          // A "-" is put before the label when the matrix file does not exist.
          var disable = (map.Exists()) ? "" : "-";
          popupMenu += "101 " + disable + "Matrix " + m_engine.DeviceMap + @";";
        }
        if (string.IsNullOrEmpty(m_engine.Device) == false) {
          bsPrinterName = DeviceMap.GetPrinterNameByAlias(m_engine.Device);
          // A "-" is likewise put before the label when the device alias resolves to no printer
          // name.
          var disable = (string.IsNullOrEmpty(bsPrinterName)) ? "-" : "";
          popupMenu += "102 " + disable + @"Drucker " + m_engine.Device + @";";
        }
        popupMenu += @"103 Drucker auswählen...;-;100 Abbrechen;";
      }
      // With no converter (plain .xps), the menu is skipped and the print dialog opens directly.
      // Choosing 100, or any other id, does nothing.
      switch ((string.IsNullOrEmpty(popupMenu)) ? 103 : belveVelPopupMenu.GetChoice(buttonPrint, popupMenu, 0)) {
        case 101:
          OnCmdPrintWithMatrix(bsMatrixFileName);
          break;
        case 102:
          OnCmdPrintToDevice(bsPrinterName);
          break;
        case 103:
          OnCmdPrintWithDialog();
          break;
      }
    }



    void buttonSave_Click(object sender, EventArgs e) {
      // Export needs both the spool file and the converter, because SaveTo converts from the spool
      // file and the file name comes from TargetName.
      if ((string.IsNullOrEmpty(m_splFileName)) || (m_engine == null)) {
        return;
      }
      var bsTargetName = m_engine.TargetName + ".pdf";
      var bsFolder = "";

      // The "PDF Ordner" label gets a "-" prefix when no export folder is configured in the
      // registry.
      var popupMenu = (GetDefaultPdfFolder() != "") ? 
        @"200 PDF Ordner;-;" :
        @"200 -PDF Ordner;-;";

      var Locations = new Dictionary<int, string>();

      // Ids count up from 101 for each target folder that has a Location. For example, three such
      // folders yield ids 101, 102 and 103, each mapped to its path in Locations. Folders without
      // a Location get no id.
      var index = 100;
      foreach (var target in m_engine.TargetFolders) {
        var td = TokenDictionary.ListTokens(target);
        // Destination /Folder "Name" "C:\\XXX"
        var location = td.Get("Location");
        if (string.IsNullOrEmpty(location) == false) {
          ++index;
          popupMenu += index + " " + td.Get("Name") + @";";
          Locations.Add(index, location);
        }
      }
      // An index above 100 means at least one folder entry was added, so a separator follows.
      if (index > 100) {
        popupMenu += "-;";
      }

      popupMenu += @"201 anderer Speicherort...;-;100 Abbrechen;";

      var choice = belveVelPopupMenu.GetChoice(buttonSave, popupMenu, 0);
      switch (choice) {
        case 200:
          bsFolder = Global.CheckedFolderName(GetDefaultPdfFolder());
          SaveToInteractive(bsFolder + bsTargetName, true, true);
          break;

        case 201:
          SaveToInteractive(bsTargetName);
          break;

        default:
          // Ids 101 to 199 are folder entries; 100 (cancel) and unknown ids fall through with no
          // action.
          if (101 <= choice && choice < 200) {
            bsFolder = Global.CheckedFolderName(Locations[choice]);
            SaveToInteractive(bsFolder + bsTargetName, true, true);
          }
          break;
      }
    }



    void buttonMenu_Click(object sender, EventArgs e) {
      var popupMenu = @"101 spl-Datei öffnen;102 xps-Datei öffnen;-;100 Abbrechen";
      switch (belveVelPopupMenu.GetChoice(buttonMenu, popupMenu, 0)) {
        case 101:
          OnCmdOpenSpl();
          break;
        case 102:
          OnCmdOpenXps();
          break;
      }
    }

    #endregion button_events...
   #region local_methods



    void SetFilesToHandle(string bsSplFileName, bool bSplIsTemp, string bsXpsFileName, bool bXpsIsTemp, CConverter converterEngine) {
      buttonPrint.Enabled = false;
      buttonSave.Enabled = false;
      m_engine = converterEngine;

      // The old spool file is deleted, only if it was marked temporary, before its name is
      // overwritten.
      if ((m_splIsTemp) && (string.IsNullOrEmpty(m_splFileName) == false)) {
        Global.DropFile(m_splFileName);
      }
      m_splFileName = bsSplFileName;
      m_splIsTemp = bSplIsTemp;

      // Save is enabled only with a spool source. Print is enabled here and again below when an
      // .xps loads.
      if (!string.IsNullOrEmpty(bsSplFileName)) {
        buttonPrint.Enabled = true;
        buttonSave.Enabled = true;
      }

      // At the time, the WpfViewer gets Disposed the ElementHost.Child is not deleted.
      // It would then give a warning after the 1st FixedDocument has been disposed.
      // (XPS Document For Handling unexpectedly disposed)
      elementHostXps.Child = null;
      m_XpsViewer.Document = null;
      // workaround:  create a new WpfViewer (the old one will be disposed)
      // and instantiate the ElementHost.Child again to that new WpfViewer.
      m_XpsViewer = new WPF_Controls.DocumentViewer();
      elementHostXps.Child = m_XpsViewer;

      // The document is closed before its temporary file is deleted, so the file is no longer held
      // open.
      if (m_XpsDocument != null) {
        m_XpsDocument.Close();
        m_XpsDocument = null;
      }

      if ((m_xpsIsTemp) && (string.IsNullOrEmpty(m_xpsFileName) == false)) {
        Global.DropFile(m_xpsFileName);
      }
      m_xpsFileName = bsXpsFileName;
      m_xpsIsTemp = bXpsIsTemp;

      // For an .xps without a spool source only the print button is enabled, so it can be printed
      // but not exported.
      if (string.IsNullOrEmpty(m_xpsFileName) == false) {
        m_XpsDocument =
          new System.Windows.Xps.Packaging.XpsDocument(bsXpsFileName, FileAccess.Read);
        m_XpsViewer.Document = m_XpsDocument.GetFixedDocumentSequence();

        buttonPrint.Enabled = true;
      }
    }



    bool GetMaximizeOnOpen() {
      try {
        var key = Registry.CurrentUser.OpenSubKey(@".DEFAULT\TALBETO\PRINT\HANDLER", false);
        if (key != null) {
          var oValue = key.GetValue("DontMaximize");
          key.Close();
          if (oValue != null) {
            // The value is parsed as a number and truncated, so any non-zero value such as 2 also
            // prevents maximizing. A missing key or value, or any exception, leads to the true
            // below.
            return (((int) Global.StringToDouble(oValue.ToString())) == 0);
            // Return NOT Key->Value :
            //  REG_DWORD 0 (False): --> Maximize
            //  REG_DWORD 1 (True):  --> No Maximize
          }
        }
      }
      catch (Exception) {
      }
      return true; // Defaults to TRUE
    }



    string GetDefaultPdfFolder() {
      try {
        var key = Registry.CurrentUser.OpenSubKey(@".DEFAULT\TALBETO\PRINT\HANDLER", false);
        if (key != null) {
          var oValue = key.GetValue("ExportFolder");
          key.Close();
          if (oValue != null) {
            // Returned exactly as stored. An empty string means no default folder, which the save
            // menu marks with "-".
            return (oValue.ToString());
          }
        }
      }
      catch (Exception) {
      }
      return ""; // Defaults to ""
    }

    #endregion local_methods
   #region ButtonOperations



    void OnCmdOpenXps() {
      var bsFileName = Global.AskOpenFileName("*.xps", "xps");
      if (string.IsNullOrEmpty(bsFileName) == false) {
        // Files chosen here are never deleted on close because false is passed.
        SetSourceFile(bsFileName, false);
      }
    }



    void OnCmdOpenSpl() {
      var bsFileName = Global.AskOpenFileName("*.spl", "spl");
      if (string.IsNullOrEmpty(bsFileName) == false) {
        SetSourceFile(bsFileName, false);
      }
    }



    bool SaveToInteractive(string bsTargetName) {
      // Shows the save dialog prefilled with the suggested name. Cancelling yields an empty name
      // and false.
      bsTargetName = Global.AskSaveFileName(bsTargetName, "pdf");
      return ((string.IsNullOrEmpty(bsTargetName) == false) && (SaveTo(bsTargetName)));
    }



    /// <summary>
    /// Dies ist mehr eine private UserFunction als ein eventHandler.
    /// </summary>
    bool SaveToInteractive(string bsTargetName, bool bCreatePathIfNotExits, bool bInteractive) {
      //  When "bInteractive==false" and the target path doesn't exist,
      //  the missing directory is created before the SaveTo procedure.
      var bsFullPath = Path.GetFullPath(bsTargetName);
      var bsName= Path.GetFileName(bsFullPath);
      // Splits off the folder, including its trailing separator; for example "C:\Out\a.pdf" gives
      // "C:\Out\".
      var bsPath = bsFullPath.Substring(0, bsFullPath.Length - bsName.Length);

      // An existing file in interactive mode goes straight to the save dialog and skips the
      // directory step.
      if ((File.Exists(bsFullPath)) && (bInteractive)) {
        // Der KeyWord Interactive garantiert, dass man nicht direkt überschreibt.
        // "SaveToInteractive" fragt daher vor dem Speichern.
        // Im "non-interactive" Modus wird die Datei direkt ÜBERSCHRIEBEN.
        return SaveToInteractive(bsFullPath);
      }
      if (Directory.Exists(bsPath) == false) {
        if (bCreatePathIfNotExits == false) {
          return false;
        }
        if (Global.CreateDirEx(bsPath, bInteractive) == false) {
          return false;
        }
      }
      // Both callers pass true for both flags, so once the folder exists the save dialog always
      // follows.
      if (bInteractive) {
        return SaveToInteractive(bsFullPath);
      }
      else {
        return SaveTo(bsFullPath);
      }
    }



    /// <summary>
    /// Konvertiert ein *.spl/*.prt direkt in *.pdf.
    /// </summary>
    bool SaveTo(string bsTargetName) {
      var bsFullPath = Path.GetFullPath(bsTargetName);
      var bsName = Path.GetFileName(bsFullPath);
      // The folder is checked again because this method is also reached from the save dialog path
      // without the creation step.
      if ( Directory.Exists(bsFullPath.Substring(0, bsFullPath.Length - bsName.Length)) == false ) {
        return false;
      }
      // Immer direkt von der SplDatei aus kompilieren.
      var cv = new CConverter();
      // Converts from the spool file rather than the preview .xps. A failure shows both source and
      // target in a message.
      if ( cv.ConvertPrtFile(bsFullPath, m_splFileName, false) == false ) {
        MessageBox.Show("Es ist ein Fehler aufgetreten.\r\n\r\nQuelle: " + m_splFileName + "\r\nZiel: " + bsFullPath + "\r\n");
        return false;
      }
      if (MessageBox.Show("Das Dokument " + bsFullPath + " wurde gespeichert.\r\n\r\nWollen Sie es jetzt öffnen?", @"Datei öffnen", MessageBoxButtons.YesNo) ==
          DialogResult.Yes) {
        // Opens the new PDF with the application the shell associates with it.
        System.Diagnostics.Process.Start(bsFullPath);
      }
      return true;
    }



    /// <summary>
    /// Each print command creates and closes its own print object on the current .xps. Printed
    /// keeps the result of the last command.
    /// </summary>
    void OnCmdPrintWithDialog() {
      var xps = new belveVelEnv().CreateXpsPrint();
      if (xps.Open(m_xpsFileName)) {
        Printed = xps.PrintWithDialog();
        xps.Close();
      }
    }



    void OnCmdPrintToDevice(string bsPrinterName) {
      // Stops when the alias resolved to a name that is not among the installed printers.
      if (DeviceMap.GetPrinterNames().Contains(bsPrinterName) == false) {
        MessageBox.Show("Der Drucker '" + bsPrinterName + "' ist nicht vorhanden.");
        return;
      }
      if (MessageBox.Show("Auf '" + bsPrinterName + "' drucken?", "Drucken", MessageBoxButtons.YesNo) == DialogResult.Yes) {
        var xps = new belveVelEnv().CreateXpsPrint();
        if (xps.Open(m_xpsFileName)) {
          Printed = xps.PrintToDevice(bsPrinterName, -1, -1, true);
          xps.Close();
        }
      }
    }



    void OnCmdPrintWithMatrix(string bsMatrixFileName) {
      var map = new DeviceMap(bsMatrixFileName);
      // Matrix entries are validated, with errors shown, before confirmation is asked;
      // PrintWithMatrix validates them again.
      if (map.CheckAll(true) == false) {
        return;
      }
      if (MessageBox.Show("Mit der Matrix '" + bsMatrixFileName + "' drucken?", "Drucken", MessageBoxButtons.YesNo) == DialogResult.Yes) {
        var xps = new belveVelEnv().CreateXpsPrint();
        if (xps.Open(m_xpsFileName)) {
          Printed = xps.PrintWithMatrix(bsMatrixFileName, true,  true);
          xps.Close();
        }
      }
    }

    #endregion ButtonOperations

  }
}
