/*
 * Runs one of three reports over the records open in the calling MARC editor: a search report, a
 * per-record report with an optional threshold, or a user-formatted report built from field
 * arguments listed in a table. Generate has the editor save its data to a temporary file, then
 * passes that file and the chosen save path to an engine object from helpers, whose UpdateStatus
 * event drives a progress label. The custom report needs a format string in data_format; when that
 * is blank, the formatting window is pre-filled from the argument table instead. pCaller must be
 * set before Generate runs, or the dialog closes itself.
 */
using AppKit;
using System;
using System.Linq;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Registered under this name so the nib can create this window class; the constructors only
    /// forward to NSWindow.
    /// </summary>
    [Register("frmCustomReport")]
    public class frmCustomReport : NSWindow
    {
        /// <summary>
        /// Used by the runtime when wrapping a native window that already exists.
        /// </summary>
        public frmCustomReport(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Used when the window is decoded from the nib.
        /// </summary>
        [Export("initWithCoder:")]
        public frmCustomReport(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }

    /// <summary>
    /// Registered under this name so the nib's owner can be bound to this controller and its
    /// outlets connected.
    /// </summary>
    [Register("frmCustomReportController")]
    public class frmCustomReportController : NSWindowController
    {
        /// <summary>
        /// Editor whose data the reports run over; Generate calls its SaveFile to write the records
        /// to a temporary file, and if this is null Generate shows a message and closes the dialog.
        /// </summary>
        internal frmMarcEditorController pCaller;
        /// <summary>
        /// Formatting window most recently opened from this dialog; set in
        /// CmdCustomFormattedSetFormatting_Activated, which also gives that window a back-reference
        /// to this controller.
        /// </summary>
        internal frmSetCustomReportFormattingController pReport;
        /// <summary>
        /// Output format for the custom-formatted report; Generate stops with a message while it is
        /// null or empty, and the formatting window is pre-filled from it whenever it is not blank.
        /// </summary>
        internal string data_format = "";

        public frmCustomReportController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmCustomReportController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Loads the nib named "frmCustomReport"; its outlets are connected before AwakeFromNib
        /// runs.
        /// </summary>
        public frmCustomReportController() : base("frmCustomReport")
        {
        }

        /// <summary>
        /// Runs after the nib's outlets are connected, so this is the earliest point where the
        /// table wrapper can be built and the button handlers attached.
        /// </summary>
        public override void AwakeFromNib()
        {
            new helpers();
            base.AwakeFromNib();

            // Must exist before any handler runs, since the add, formatting and generate paths all
            // read rows through it.
            tableController = new TableController(tableCustomFormattedArguments);
            Window.BackgroundColor = NSColor.White;
            ckUseRegEx.Activated += CkUseRegEx_Activated;
            cmdSearchForSave.Activated += CmdSearchForSave_Activated;
            cmdByRecordSave.Activated += CmdByRecordSave_Activated;
            cmdCustomFormattedSave.Activated += CmdCustomFormattedSave_Activated;
            cmdCustomFormattedAddFieldArg.Activated += CmdCustomFormattedAddFieldArg_Activated;
            cmdCustomFormattedSetFormatting.Activated += CmdCustomFormattedSetFormatting_Activated;
            cmdClose.Activated += CmdClose_Activated;
            cmdGenerate.Activated += CmdGenerate_Activated;
        }

        /// <summary>
        /// Opens the formatting window and pre-fills it. When data_format is blank, each argument
        /// in the first table column becomes "{arg}" followed by a literal backslash-t pair (the
        /// source escapes the backslash, so it is not a tab character), and the trailing pair is
        /// cut off: rows 245a and 100a give {245a}\t{100a}. Otherwise the existing data_format is
        /// loaded, so earlier edits are kept.
        /// </summary>
        private void CmdCustomFormattedSetFormatting_Activated(object sender, EventArgs e)
        {
            frmSetCustomReportFormattingController f = new frmSetCustomReportFormattingController();
            pReport = f;
            f.pCustomReport = this;
            string argBuilder = "";
            for (int i = 0; i < tableController.GetRowCount(); i++)
            {
                argBuilder += "{" + tableController.GetItem(i, 0) + "}\\t";
            }
            f.Window.Center();
            f.ShowWindow(this);
            // With no rows argBuilder is empty, so the length check skips the trim, which would
            // otherwise get a negative length, and the blank format is loaded instead.
            if (data_format.Trim().Length == 0 && argBuilder.Length > 2)
            {
                argBuilder = argBuilder.Substring(0, argBuilder.Length - 2);
                f.LoadString(argBuilder);
            }
            else
                f.LoadString(data_format);
        }

        /// <summary>
        /// Appends the typed argument as a new row with only the first of its ten columns filled;
        /// the text is not checked, so an empty field adds an empty row. The box is then cleared
        /// for the next entry.
        /// </summary>
        private void CmdCustomFormattedAddFieldArg_Activated(object sender, EventArgs e)
        {
            tableController.Add(new TObject(txtCustomFormattedFieldArg.StringValue, "", "", "", "", "", "", "", "", ""));
            txtCustomFormattedFieldArg.StringValue = "";
        }

        /// <summary>
        /// Lets the user pick the custom report's output path; the chosen name is copied into the
        /// text field, which Generate later reads to select this report kind.
        /// </summary>
        private void CmdCustomFormattedSave_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string filename = "";

            filename = h.SaveDialog(this.Window, "Report Save File", "", new string[1] { "txt" });
            txtCustomFormattedSaveFile.StringValue = filename;
        }

        /// <summary>
        /// Wrapper over tableCustomFormattedArguments, created in AwakeFromNib; its first column
        /// holds the field arguments.
        /// </summary>
        TableController tableController;
        /// <summary>
        /// Validates input, exports the editor's records to a temporary file, then runs exactly one
        /// report. The kind is chosen by which save path is filled, in a fixed order: the search
        /// path wins, then the custom-formatted path, then the per-record path; with both the
        /// search and per-record paths filled, only the search report runs.
        /// </summary>
        private void CmdGenerate_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            if (pCaller == null)
            {
                h.MessageBox(this, "unable to determine the file to process.  Close the window and try and generate this report again from within the MarcEditor", "", false, false);
                Close();
                return;
            }
            // At least one of the three save paths must be non-blank; a path of only whitespace
            // counts as blank.
            if (txtSearchForSave.StringValue.Trim().Length == 0 && txtByRecordSave.StringValue.Trim().Length == 0 && txtCustomFormattedSaveFile.StringValue.Trim().Length == 0)
            {
                h.MessageBox(this, "Save File cannot be left blank", "", false, false);
                return;
            }

            string temp_file = h.GenerateTempFile();
            string save_file = "";
            // The reports read this temporary copy written by the editor, not the editor's own
            // file.
            pCaller.SaveFile(temp_file, false, false, false);
            lbStatus.StringValue = "Starting process...please wait.";
            // Lets the status text paint before the long engine calls below.
            h.DoEvents();

            meedit60.meedit60 cObjE = h.CreateMEditObject(null);
            // Each run creates a new engine and subscribes once; the counter is reset so progress
            // numbering starts again from 1.
            cObjE.UpdateStatus += new meedit60.ProcessedRecord(ObjE_UpdateStatus);
            processed_record = 0;

            if (txtSearchForSave.StringValue.Trim().Length > 0)
            {
                save_file = txtSearchForSave.StringValue;
                bool bUseRegEx = false;
                bool bGroup = false;
                bool bUseRecordCount = false;
                bool bTotalRecordCount = false;

                if (ckUseRegEx.State == NSCellStateValue.On) { bUseRegEx = true; }
                if (ckGroupBy.State == NSCellStateValue.On) { bGroup = true; }
                if (ckTotalCount.State == NSCellStateValue.On) { bTotalRecordCount = true; }
                if (ckRecordCount.State == NSCellStateValue.On) { bUseRecordCount = true; }

                // The group-by text is passed whether or not its field is currently visible.
                cObjE.GenerateCustomReport(temp_file, save_file, txtSearchFor.StringValue, txtGroupBy.StringValue, bUseRegEx, bGroup, bTotalRecordCount, bUseRecordCount);
                lbStatus.StringValue = "Report generated to save file in tab delimited format.";
            }
            else if (txtCustomFormattedSaveFile.StringValue.Trim().Length > 0)
            {
                // Collects the first column of every argument row, in table order; this array is
                // passed alongside data_format.
                int row_count = (int)tableController.GetRowCount();
                string[] thestrings = new string[row_count];
                for (int i = 0; i < row_count; i++)
                { thestrings[i] = tableController.GetItem(i, 0); }

                if (String.IsNullOrEmpty(this.data_format))
                {
                    h.MessageBox(this, "You must set the formatting output...stopping.", "", false, false);
                    return;
                }
                save_file = txtCustomFormattedSaveFile.StringValue;
                cObjE.GenerateCustomUserReport(temp_file, save_file, data_format, thestrings);
                // When checked, the written file is opened in a results window once the report is
                // done.
                if (ckCustomFormattedLoadResults.State == NSCellStateValue.On)
                {
                    frmResultsController f = new frmResultsController();
                    f.Window.Center();
                    f.ShowWindow(this);
                    f.LoadResultsScreen(save_file, frmResultsController.LOAD_TYPE.file_type);
                }
                lbStatus.StringValue = "User Report has been generated.";
            }
            else
            {
                save_file = txtByRecordSave.StringValue;
                // NSComboBox reports -1 when nothing is selected; that value is passed on
                // unchanged.
                int index = (int)cmbThreshold.SelectedIndex;
                bool bThreshold = false;
                if (ckUseTheshold.State == NSCellStateValue.On) { bThreshold = true; }
                cObjE.GenerateCustomRecordReport(temp_file, save_file, txtControlField.StringValue, bThreshold, index, txtThreshold.StringValue);
                lbStatus.StringValue = "Report generated to save file in tab delimited format.";
            }
            // Flushes pending interface updates so the final status text shows.
            h.DoEvents();
        }

        /// <summary>
        /// Records reported by the engine in the current run; reset in Generate.
        /// </summary>
        long processed_record = 0;
        /// <summary>
        /// Counts each record the engine reports but rewrites the label only on every tenth one, so
        /// a 25-record run shows updates at 10 and 20, keeping redraws few on long runs.
        /// </summary>
        private void ObjE_UpdateStatus(object sender, EventArgs e)
        {
            helpers h = new helpers();
            processed_record += 1;
            if (processed_record % 10 == 0)
            {
                lbStatus.StringValue = "Status: Record " + processed_record.ToString() + " has been processed.";
                h.DoEvents();
            }
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CmdByRecordSave_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string filename = "";
            
            filename = h.SaveDialog(this.Window, "Report Save File", "", new string[1] { "txt" });
            txtByRecordSave.StringValue = filename;
        }

        private void CmdSearchForSave_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string filename = "";
            filename = h.SaveDialog(this.Window, "Report Save File", "", new string[1] { "txt" });
            txtSearchForSave.StringValue = filename;
        }

        /// <summary>
        /// Shows the group-by field only while the regex box is checked.
        /// </summary>
        private void CkUseRegEx_Activated(object sender, EventArgs e)
        {
            if (ckUseRegEx.State == NSCellStateValue.On)
                txtGroupBy.Hidden = false;
            else
                txtGroupBy.Hidden = true;
        }

        /// <summary>
        /// Typed view of the controller's window, cast to the nib's window class.
        /// </summary>
        new public frmCustomReport Window
        {
            get { return (frmCustomReport)base.Window; }
        }
        [Outlet]
        private AppKit.NSButton ckCustomFormattedLoadResults { get; set; }

        [Outlet]
        private AppKit.NSButton ckGroupBy { get; set; }

        [Outlet]
        private AppKit.NSButton ckRecordCount { get; set; }

        [Outlet]
        private AppKit.NSButton ckTotalCount { get; set; }

        [Outlet]
        private AppKit.NSButton ckUseRegEx { get; set; }

        [Outlet]
        private AppKit.NSButton ckUseTheshold { get; set; }

        [Outlet]
        private AppKit.NSComboBox cmbThreshold { get; set; }

        [Outlet]
        private AppKit.NSButton cmdByRecordSave { get; set; }

        [Outlet]
        private AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        private AppKit.NSButton cmdCustomFormattedAddFieldArg { get; set; }

        [Outlet]
        private AppKit.NSButton cmdCustomFormattedSave { get; set; }

        [Outlet]
        private AppKit.NSButton cmdCustomFormattedSetFormatting { get; set; }

        [Outlet]
        private AppKit.NSButton cmdGenerate { get; set; }

        [Outlet]
        private AppKit.NSButton cmdSearchForSave { get; set; }

        /// <summary>
        /// Status line written by Generate and by the progress handler.
        /// </summary>
        [Outlet]
        private AppKit.NSTextField lbStatus { get; set; }

        [Outlet]
        private AppKit.NSTabView tabContainer { get; set; }

        [Outlet]
        private AppKit.NSTableView tableCustomFormattedArguments { get; set; }

        [Outlet]
        private AppKit.NSTextField txtByRecordSave { get; set; }

        [Outlet]
        private AppKit.NSTextField txtControlField { get; set; }

        [Outlet]
        private AppKit.NSTextField txtCustomFormattedFieldArg { get; set; }

        [Outlet]
        private AppKit.NSTextField txtCustomFormattedSaveFile { get; set; }

        [Outlet]
        private AppKit.NSTextField txtGroupBy { get; set; }

        [Outlet]
        private AppKit.NSTextField txtSearchFor { get; set; }

        [Outlet]
        private AppKit.NSTextField txtSearchForSave { get; set; }

        [Outlet]
        private AppKit.NSTextField txtThreshold { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its reference; the null checks make a second
        /// call do nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (txtCustomFormattedSaveFile != null)
            {
                txtCustomFormattedSaveFile.Dispose();
                txtCustomFormattedSaveFile = null;
            }
            if (cmdCustomFormattedSave != null)
            {
                cmdCustomFormattedSave.Dispose();
                cmdCustomFormattedSave = null;
            }
            if (ckCustomFormattedLoadResults != null)
            {
                ckCustomFormattedLoadResults.Dispose();
                ckCustomFormattedLoadResults = null;
            }
            if (txtCustomFormattedFieldArg != null)
            {
                txtCustomFormattedFieldArg.Dispose();
                txtCustomFormattedFieldArg = null;
            }
            if (cmdCustomFormattedAddFieldArg != null)
            {
                cmdCustomFormattedAddFieldArg.Dispose();
                cmdCustomFormattedAddFieldArg = null;
            }
            if (tableCustomFormattedArguments != null)
            {
                tableCustomFormattedArguments.Dispose();
                tableCustomFormattedArguments = null;
            }
            if (cmdCustomFormattedSetFormatting != null)
            {
                cmdCustomFormattedSetFormatting.Dispose();
                cmdCustomFormattedSetFormatting = null;
            }
            if (ckGroupBy != null)
            {
                ckGroupBy.Dispose();
                ckGroupBy = null;
            }
            if (ckRecordCount != null)
            {
                ckRecordCount.Dispose();
                ckRecordCount = null;
            }
            if (ckTotalCount != null)
            {
                ckTotalCount.Dispose();
                ckTotalCount = null;
            }
            if (ckUseRegEx != null)
            {
                ckUseRegEx.Dispose();
                ckUseRegEx = null;
            }
            if (ckUseTheshold != null)
            {
                ckUseTheshold.Dispose();
                ckUseTheshold = null;
            }
            if (cmbThreshold != null)
            {
                cmbThreshold.Dispose();
                cmbThreshold = null;
            }
            if (cmdByRecordSave != null)
            {
                cmdByRecordSave.Dispose();
                cmdByRecordSave = null;
            }
            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }
            if (cmdGenerate != null)
            {
                cmdGenerate.Dispose();
                cmdGenerate = null;
            }
            if (cmdSearchForSave != null)
            {
                cmdSearchForSave.Dispose();
                cmdSearchForSave = null;
            }
            if (lbStatus != null)
            {
                lbStatus.Dispose();
                lbStatus = null;
            }
            if (tabContainer != null)
            {
                tabContainer.Dispose();
                tabContainer = null;
            }
            if (txtByRecordSave != null)
            {
                txtByRecordSave.Dispose();
                txtByRecordSave = null;
            }
            if (txtControlField != null)
            {
                txtControlField.Dispose();
                txtControlField = null;
            }
            if (txtGroupBy != null)
            {
                txtGroupBy.Dispose();
                txtGroupBy = null;
            }
            if (txtSearchFor != null)
            {
                txtSearchFor.Dispose();
                txtSearchFor = null;
            }
            if (txtSearchForSave != null)
            {
                txtSearchForSave.Dispose();
                txtSearchForSave = null;
            }
            if (txtThreshold != null)
            {
                txtThreshold.Dispose();
                txtThreshold = null;
            }
        }
    }
}
