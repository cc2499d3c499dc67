/*
 * Moves records between MARC files and OpenRefine data in either direction. The user picks a
 * source and a save path, and the radio buttons choose Import or Export. Process first turns a
 * MARC source into a temporary file through the MARC engine. It then calls OpenRefine.ImportData
 * or ExportData, and afterwards converts an imported .mrc output through ReadMnemonic. During
 * either job, OpenRefine raises UpdateStatus once per step, which increments export_count and
 * shows it in lbStatus. SetRadioValue lets another window open this one already set to import or
 * export.
 */
using System;
using System.Diagnostics;
using System.IO;
using AppKit;
using Foundation;
using FormatHandler;
using mengine60;

namespace Mac_MarcEdit
{
    [Register("frmOpenRefineController")]
    public class frmOpenRefineController : NSWindowController
    {
        public frmOpenRefineController (IntPtr handle) : base (handle)
        {
        }

        [Export("initWithCoder:")]
        public frmOpenRefineController (NSCoder coder) : base(coder) {

        }

        /// <summary>
        /// Loads the window from the nib named frmOpenRefine.
        /// </summary>
        public frmOpenRefineController() : base ("frmOpenRefine") {}

        /// <summary>
        /// Progress counter shared by the Process handler, which resets it to zero, and
        /// ObjF_UpdateStatus, which increments it on each OpenRefine status event.
        /// </summary>
        private int export_count;

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            this.Window.BackgroundColor = NSColor.White;

            cmdClose.Activated += CmdClose_Activated;
            cmdOpen.Activated += CmdOpen_Activated;
            cmdSave.Activated += CmdSave_Activated;
            cmdProcess.Activated += CmdProcess_Activated;

            helpers objh = new helpers();
            objh.SizeLabels(this.Window);
        }

        /// <summary>
        /// Runs the whole import or export on the calling thread; the status label is refreshed
        /// only through the DoEvents calls.
        /// </summary>
        private void CmdProcess_Activated(object sender, EventArgs e)
        {
            helpers m_Helpers = new helpers();
            string strSource = txtSource.StringValue;
            string strSave = txtSave.StringValue;
            if (string.IsNullOrEmpty(strSource) || string.IsNullOrEmpty(strSave)) {
                m_Helpers.MessageBox(this, "Source and Save files must be defined.", "User Input Error", false, false);
                return;
            }

            // When the engine's ReadMarc returns a positive value, the rest of the job reads the
            // temporary file it wrote instead of the chosen source.
            if (m_Helpers.IsMARC(strSource)) {
                string temp_fname = m_Helpers.GenerateTempFile();
                mengine60.mengine60 oEngine = m_Helpers.CreateMARCEngine();

                int err_code = 0;

                if (oEngine.ReadMarc(ref strSource, ref temp_fname, out err_code) > 0) {
                    strSource = temp_fname;
                }
            }

            if (rdImport.State == NSCellStateValue.On) {
                // This test uses the path in the text field, not a converted temporary path, so
                // only sources ending in .tsv or .txt are accepted for import.
                if (!txtSource.StringValue.EndsWith(".tsv") && !txtSource.StringValue.EndsWith(".txt")) {
                    m_Helpers.MessageBox(this, "MarcEdit's Import tool only supports OpenRefine's Tab Delimited format.", "OpenRefine Import Options", false, false);
                    return;
                }

                export_count = 0;

                //Process the Import.
                try {
                    OpenRefine objO = new OpenRefine();
                    objO.UpdateStatus += ObjF_UpdateStatus;
                    Exception outE = null;
                    this.lbStatus.Hidden = false;
                    this.lbStatus.StringValue = "Prepping for Import";
                    m_Helpers.DoEvents();

                    objO.ImportData(strSource, strSave, ref outE);

                    //if the output is a MARC, we should check to see if it needs to be updated...
                    if (strSave.EndsWith(".mrc")) {
                        string temp_fname = m_Helpers.GenerateTempFile();
                        mengine60.mengine60 oEngine = m_Helpers.CreateMARCEngine();

                        int err_code = 0;

                        if (oEngine.ReadMnemonic(ref strSave, ref temp_fname, out err_code) > 0) {
                            //move the file to the save location.
                            try {
                                File.Copy(temp_fname, strSave, true);
                                File.Delete(temp_fname);
                            } catch {
                            }
                        }
                    }

                    this.lbStatus.Hidden = true;
                    this.lbStatus.StringValue = "";
                    m_Helpers.MessageBox(this, "Records have been Imported.", "Record Import Complete", false, false);
                } catch {
                    this.lbStatus.StringValue = "";
                    this.lbStatus.Hidden = true;
                    m_Helpers.MessageBox(this, "An error occurred while processing the data...stopping", "OpenRefine Data Import Error", false, false);
                }
            } else {
                export_count = 0;
                //Process the Export.
                try {
                    OpenRefine objO = new OpenRefine();
                    objO.UpdateStatus += ObjF_UpdateStatus;
                    Exception outE = null;
                    this.lbStatus.Hidden = false;
                    this.lbStatus.StringValue = "Prepping for Export";
                    m_Helpers.DoEvents();

                    // JSON is the default, so any save path not ending in .tsv, such as out.mrk or
                    // out.json, is exported as JSON.
                    OpenRefine.ExportFormats objF = OpenRefine.ExportFormats.JSON;
                    if (strSave.EndsWith(".tsv"))
                        objF = OpenRefine.ExportFormats.TSV;

                    objO.ExportData(strSource, strSave, ref outE, objF);
                    this.lbStatus.StringValue = "";
                    this.lbStatus.Hidden = true;
                    m_Helpers.MessageBox(this, "Export has completed.", "OpenRefine Export Complete", false, false);
                } catch {
                    this.lbStatus.Hidden = true;
                    this.lbStatus.StringValue = "";
                    m_Helpers.MessageBox(this, "An error occurred while processing the data...stopping", "OpenRefine Export Error", false, false);
                }
            }
        }

        /// <summary>
        /// Raised once per OpenRefine status update; for example, the third event shows "Processing
        /// Record #: 3".
        /// </summary>
        private void ObjF_UpdateStatus(object sender, EventArgs e)
        {
            helpers m_Helpers = new helpers();
            export_count++;
            lbStatus.StringValue = "Processing Record #: " + export_count.ToString();
            m_Helpers.DoEvents();
        }

        /// <summary>
        /// The save dialog opens with no starting folder and offers mrc, mrk, json and tsv.
        /// </summary>
        private void CmdSave_Activated(object sender, EventArgs e)
        {
            helpers m_Helpers = new helpers();
            string[] extensions = null;
            extensions = new string[] { "mrc", "mrk", "json", "tsv"};
                           
            string strSave = m_Helpers.SaveDialog(this.Window, "Save File", "", extensions);
            this.txtSave.StringValue = strSave;
        }

        /// <summary>
        /// Passes the clicked button as the dialog owner, unlike the save handler, which passes the
        /// window.
        /// </summary>
        private void CmdOpen_Activated(object sender, EventArgs e)
        {
            helpers m_Helpers = new helpers();
            string[] extensions = null;
            extensions = new string[] { "mrc", "mrk", "txt", "json", "tsv" };
            txtSource.StringValue = m_Helpers.OpenDialog(sender, "Open File", "", extensions, true);
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets the export radio first and then import; with no arguments the window is set to
        /// export. Because both controls are outlets, call this after the window's nib has loaded.
        /// </summary>
        internal void SetRadioValue(NSCellStateValue bImport = NSCellStateValue.Off, NSCellStateValue bExport = NSCellStateValue.On)
        {
            rdExport.State = bExport;
            rdImport.State = bImport;
        }

        /// <summary>
        /// Typed view of the base window through a cast.
        /// </summary>
        public new frmOpenRefine Window
        {
            get { return (frmOpenRefine)base.Window; }
        }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdOpen { get; set; }

        [Outlet]
        AppKit.NSButton cmdProcess { get; set; }

        [Outlet]
        AppKit.NSButton cmdSave { get; set; }

        [Outlet]
        AppKit.NSTextField lbStatus { get; set; }

        [Outlet]
        AppKit.NSButton rdExport { get; set; }

        [Outlet]
        AppKit.NSButton rdImport { get; set; }

        [Outlet]
        AppKit.NSTextField txtSave { get; set; }

        [Outlet]
        AppKit.NSTextField txtSource { get; set; }

        /// <summary>
        /// Disposes and clears each non-null outlet.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (txtSource != null) {
                txtSource.Dispose();
                txtSource = null;
            }

            if (txtSave != null) {
                txtSave.Dispose();
                txtSave = null;
            }

            if (rdExport != null) {
                rdExport.Dispose();
                rdExport = null;
            }

            if (rdImport != null) {
                rdImport.Dispose();
                rdImport = null;
            }

            if (lbStatus != null) {
                lbStatus.Dispose();
                lbStatus = null;
            }

            if (cmdOpen != null) {
                cmdOpen.Dispose();
                cmdOpen = null;
            }

            if (cmdSave != null) {
                cmdSave.Dispose();
                cmdSave = null;
            }

            if (cmdProcess != null) {
                cmdProcess.Dispose();
                cmdProcess = null;
            }

            if (cmdClose != null) {
                cmdClose.Dispose();
                cmdClose = null;
            }
        }
    }
}
