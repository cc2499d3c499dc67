/*
 * Runs log processing over a MARC record file. The user picks a log file and a record file and
 * ticks at least one of two options, and Process hands the paths, an optional output file and an
 * optional field list to a meedit60 object's ProcessLog. Progress arrives as UpdateStatus events,
 * which the handler counts in event_count (reset before each run) to choose the status text. A
 * caller can prefill the paths with LoadValues or SetString; with the "[Current File]"
 * placeholder, the record path is swapped for masked_file at run time. On close, a non-empty
 * current_log_file is passed back to the owning editor window.
 */
using AppKit;
using System;
using Foundation;
using System.IO;
using System.Runtime.CompilerServices;

namespace Mac_MarcEdit
{
    [Register("frmLogManagerController")]
    public class frmLogManagerController : NSWindowController
    {
        #region constructors

        /// <summary>
        /// The editor window that opened this one; it is only used when this window closes.
        /// </summary>
        private frmMarcEditorController pCaller;
        public frmMarcEditorController MarcEditor_Window
        {
            get {  return pCaller; }
            set {  pCaller = value; }
        }

        /// <summary>
        /// Wired to WillClose in AwakeFromNib. It does nothing unless both an editor window and a
        /// log path are set, and then calls ReSetHandle on the editor with that path.
        /// </summary>
        private void Window_WillClose(object sender, System.EventArgs e)
        {
            helpers h = new helpers();
            if (MarcEditor_Window != null)
            {
                if (!String.IsNullOrEmpty(current_log_file))
                {
                    MarcEditor_Window.ReSetHandle(current_log_file);
                }
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Counts UpdateStatus events within one Process run; CmdProcess zeroes it before starting
        /// so the first event of each run maps to case 1.
        /// </summary>
        int event_count;
        /// <summary>
        /// Path used in place of the "[Current File]" placeholder in CmdProcess. It must be
        /// assigned before Process is clicked with that placeholder, or ProcessLog gets whatever it
        /// holds (null by default).
        /// </summary>
        internal string masked_file;
        internal string current_log_file;

        public frmLogManagerController(IntPtr handle) : base(handle)
		{
		}
		
		[Export("initWithCoder:")]
		public frmLogManagerController(NSCoder coder) : base(coder)
		{
		}
		
		/// <summary>
		/// Loads the frmLogManager nib; the other two constructors serve the runtime when it builds
		/// the object from a native handle or an archive.
		/// </summary>
		public frmLogManagerController() : base("frmLogManager")
		{
		}

        /// <summary>
        /// Outlets are only connected once the nib has loaded, so the button and window-close
        /// handlers are attached here rather than in a constructor.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            cmdOpenLogFile.Activated += CmdOpenLogFile_Activated;
            cmdOpenRecordFile.Activated += CmdOpenRecordFile_Activated;
            cmdProcess.Activated += CmdProcess_Activated;
            cmdClose.Activated += CmdClose_Activated;
            this.Window.WillClose += Window_WillClose;
            helpers h = new helpers();
            h.SizeLabels(Window, null);
        }

        void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        void CmdOpenLogFile_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string readfrom = "";
            // Reads the saved "open" folder setting into readfrom so the dialog starts there.
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", h.UserDataPath(), ref readfrom);
            string sFile = h.OpenDialog(this, "Open Log File", readfrom, new string[] { "log", "txt", "*.*"});
            txtSelectLogFile.StringValue = sFile;
            // Only a non-empty choice updates the stored folder; cancelling leaves the setting as
            // it was, though the text field is still overwritten with the empty result.
            if (!String.IsNullOrEmpty(sFile))
                cxmlini.SaveSettings(h.XMLPath(), "settings", "open", Path.GetDirectoryName(readfrom) + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Prefills both path fields. Passing the "[current file]" placeholder in any letter case
        /// disables the record field and both browse buttons; nothing in this window enables them
        /// again.
        /// </summary>
        internal void LoadValues(string logfile = "", string recordfile = "")
        {
            txtRecordFile.StringValue = recordfile;
            txtSelectLogFile.StringValue = logfile;
            if (!String.IsNullOrEmpty(recordfile) && recordfile.ToLower() == "[current file]")
            {
                txtRecordFile.Enabled = false;
                cmdOpenRecordFile.Enabled = false;
                cmdOpenLogFile.Enabled = false;
            }
        }

        void CmdProcess_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string selectedlogfile = txtSelectLogFile.StringValue;
            string recordfile = txtRecordFile.StringValue;
            string enhancedlogsfields = "";
            string filename = "";
            // Reset so the status handler's case numbering starts over for this run.
            event_count = 0;

            
            // NSCellStateValue.Off is 0, so the run stops here when neither checkbox is ticked.
            if (ckEnhanceLogs.State == 0 && ckExtractRecordsFromLogs.State == 0)
            {
                h.MessageBox(this, "You must select a processing option.");
                return;
            }

            // Exact, case-sensitive match on the placeholder; the field shows it, but the engine
            // is given the real path kept in masked_file.
            if (recordfile == "[Current File]")
            {
                recordfile = masked_file;
            }

            meedit60.meedit60 meObj = h.CreateMEditObject(null);


            // Extraction needs an output file, so the user is asked for one and its folder is
            // saved as the next "save" location; e.g. a chosen path of /data/out.mrk stores /data.
            if (ckExtractRecordsFromLogs.State == NSCellStateValue.On)
            {
                string writeto = "";
                cxmlini.GetSettings(h.XMLPath(), "settings", "save", h.UserDataPath(), ref writeto);
                string FileName = h.SaveDialog(this.Window, "Save File: Changed Records", writeto, new string[]{"mrk","txt", "*.*"});
                filename = FileName;
                cxmlini.SaveSettings(h.XMLPath(), "settings",
                                     "save", FileName.Substring(0, FileName.LastIndexOf(Path.DirectorySeparatorChar)));
            }

            // The field list is only passed when enhancement is on; otherwise enhancedlogsfields
            // stays empty, as filename does when extraction is off.
            if (ckEnhanceLogs.State == NSCellStateValue.On)
            {
                enhancedlogsfields = txtEnhancedLogsFields.StringValue;
            }
            // The handler is attached before ProcessLog so the status label follows each stage of
            // the run.
            meObj.UpdateStatus += meObj_UpdateStatus1;
            meObj.ProcessLog(ref selectedlogfile, ref recordfile, ref filename, ref enhancedlogsfields);
            h.MessageBox(this, "Log Management Process has completed.");
            // The label is cleared once the completion message has been shown, and DoEvents lets
            // the window redraw.
            lbStatus.StringValue = "";
            h.DoEvents();
        }

        /// <summary>
        /// Maps the Nth status event of a run to a label: 1 means pre-processing is done, 2 means
        /// the log is processed (its text depends on whether enhancement is ticked), 3 means
        /// enhancements are done, and 4 or more clears the label. DoEvents lets the label repaint
        /// while ProcessLog is still running.
        /// </summary>
        private void meObj_UpdateStatus1(object sender, System.EventArgs e)
        {
            helpers h = new helpers();
            event_count++;
            switch (event_count)
            {
                case 1:
                    lbStatus.StringValue = "Pre-Processing Completed...Processing Log.";
                    break;
                case 2:
                    if (ckEnhanceLogs.State == NSCellStateValue.On)
                    {
                        lbStatus.StringValue = "Log Processing Completed...Wrapping up Log Enhancement.";
                    }
                    else
                    {
                        lbStatus.StringValue = "Changed Records Extracted.";
                    }
                    break;
                case 3:
                    lbStatus.StringValue = "Log Enhancements Completed.";
                    break;
                default:
                    lbStatus.StringValue = "";
                    break;
            }

            h.DoEvents();
        }

        /// <summary>
        /// Same flow as CmdOpenLogFile, but it fills the record file field and offers mrk and txt
        /// first.
        /// </summary>
        void CmdOpenRecordFile_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string readfrom = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", h.UserDataPath(), ref readfrom);
            string sFile = h.OpenDialog(this, "Open Log File", readfrom, new string[] { "mrk", "txt", "*.*" });
            txtRecordFile.StringValue = sFile;
            if (!String.IsNullOrEmpty(sFile))
                cxmlini.SaveSettings(h.XMLPath(), "settings", "open", Path.GetDirectoryName(readfrom) + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Sets both path fields without changing which controls are enabled, unlike LoadValues.
        /// </summary>
        public void SetString(string logfile = "", string recordfile = "")
        {
            txtSelectLogFile.StringValue = logfile;
            txtRecordFile.StringValue = recordfile;
        }
        #endregion;

        //strongly typed window accessor
        public new frmLogManager Window
        {
            get
            {
                // A direct cast, so it throws InvalidCastException if the nib's window is of
                // another class.
                return (frmLogManager)base.Window;
            }
        }

        [Outlet]
        NSButton ckEnhanceLogs { get; set; }

        [Outlet]
        NSButton ckExtractRecordsFromLogs { get; set; }

        [Outlet]
        NSButton cmdClose { get; set; }

        [Outlet]
        NSButton cmdOpenLogFile { get; set; }

        [Outlet]
        NSButton cmdOpenRecordFile { get; set; }

        [Outlet]
        NSButton cmdProcess { get; set; }

        [Outlet]
        NSTextField lbStatus { get; set; }

        [Outlet]
        NSTextField txtEnhancedLogsFields { get; set; }

        [Outlet]
        NSTextField txtRecordFile { get; set; }

        [Outlet]
        NSTextField txtSelectLogFile { get; set; }

        /// <summary>
        /// Disposes each outlet's wrapper and nulls the property, so a second call skips it.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ckEnhanceLogs != null)
            {
                ckEnhanceLogs.Dispose();
                ckEnhanceLogs = null;
            }

            if (ckExtractRecordsFromLogs != null)
            {
                ckExtractRecordsFromLogs.Dispose();
                ckExtractRecordsFromLogs = null;
            }

            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (cmdOpenLogFile != null)
            {
                cmdOpenLogFile.Dispose();
                cmdOpenLogFile = null;
            }

            if (cmdOpenRecordFile != null)
            {
                cmdOpenRecordFile.Dispose();
                cmdOpenRecordFile = null;
            }

            if (cmdProcess != null)
            {
                cmdProcess.Dispose();
                cmdProcess = null;
            }

            if (txtEnhancedLogsFields != null)
            {
                txtEnhancedLogsFields.Dispose();
                txtEnhancedLogsFields = null;
            }

            if (txtRecordFile != null)
            {
                txtRecordFile.Dispose();
                txtRecordFile = null;
            }

            if (txtSelectLogFile != null)
            {
                txtSelectLogFile.Dispose();
                txtSelectLogFile = null;
            }

            if (lbStatus != null)
            {
                lbStatus.Dispose();
                lbStatus = null;
            }
        }

    }
}
