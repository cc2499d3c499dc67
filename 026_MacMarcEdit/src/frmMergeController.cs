/*
 * Merges records from a merge file into a source file and writes the combined result. Process
 * builds the match options from the merge-method combo and converts any non-mnemonic input into a
 * temporary mnemonic file with ReadMarc. It then calls Merge_MARC21_Records on the shared objEdit
 * and, if the save name does not end in "mrk", compiles the result back to MARC. The objEdit and
 * private_merge_options fields persist across clicks. SetInitialValues runs once in AwakeFromNib,
 * and each Process call changes the option flags in place. The UpdateStatus event drives a
 * per-record counter on the status label.
 */
using System;
using System.IO;
using System.Text;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    public partial class frmMergeController : NSWindowController
    {
        /// <summary>
        /// Created once in AwakeFromNib and reused by every Process call. Its FileEncoding and
        /// MergeOptions are reassigned on each run.
        /// </summary>
        private meedit60.meedit60 objEdit;
        meedit60.meedit60.Merge_Options private_merge_options;
        
        #region Constructors
    
        // Called when created from unmanaged code
        public frmMergeController (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public frmMergeController (NSCoder coder) : base (coder)
        {
        }
    
        // Call to load from the XIB/NIB file
        public frmMergeController () : base ("frmMerge")
        {
        }
        #endregion
    
        //strongly typed window accessor
        public new frmMerge Window {
            get {
                return (frmMerge)base.Window;
            }
        }
    
        /// <summary>
        /// objEdit must exist before the UpdateStatus subscription below, which is why it is
        /// created first.
        /// </summary>
        public override void AwakeFromNib () 
        {
            helpers objHelpers = new helpers();
            objEdit = objHelpers.CreateMEditObject();

            base.AwakeFromNib ();
            SetInitialValues();

            cmdProcess.Activated += new EventHandler (this.CmdProcess_Activated);
            cmdSource.Activated += new EventHandler(this.CmdSource_Activated);
            cmdMerge.Activated += new EventHandler(this.CmdMerge_Activated);
            cmdSave.Activated += new EventHandler(this.CmdSave_Activated);
            cmdClose.Activated += new EventHandler(this.CmdClose_Activated);
            objEdit.UpdateStatus += new meedit60.ProcessedRecord(ObjEdit_UpdateStatus);
            cmdEditFile.Activated += new EventHandler(this.CmdEditFile_Activated);

            objHelpers.SizeLabels(base.Window, null);
        }

        //Global Variables
        private int rec_count;
        /// <summary>
        /// Nothing in this class assigns this after initialization, so -1 is always the position
        /// argument passed to Merge_MARC21_Records.
        /// </summary>
        private int g_merge_positon = -1;

        /// <summary>
        /// Opens the editor only if the saved output exists on disk, which means after a successful
        /// merge or when a path to an existing file was chosen.
        /// </summary>
        private void CmdEditFile_Activated(object sender, EventArgs e)
        {
            if (File.Exists(txtSave.StringValue) == true)
            {
                frmMarcEditorController frmMarcEditorController = new frmMarcEditorController();
                frmMarcEditorController.Window.Center();
                frmMarcEditorController.ShowWindow(this);
                frmMarcEditorController.LoadFile(txtSave.StringValue,true, true, false);
            }
         }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CmdSave_Activated(object sender, EventArgs e)
        {
            helpers objHelpers = new helpers();
            // The dialog offers only .mrk, but Process also handles other save names by writing a
            // .tmp file and converting it.
            string strFile = objHelpers.SaveDialog(Window, "Save File", "", new string[1] { "mrk" });
            txtSave.StringValue = strFile;
        }

        private void CmdMerge_Activated(object sender, EventArgs e)
        {
            helpers objHelpers = new helpers();
            // Although the filter is .mrk, Process still checks IsMnemonicFile and converts the
            // file if needed.
            string strFile = objHelpers.OpenDialog(sender, "Select File", "", new string[1] {"mrk" }, true);
            txtMerge.StringValue = strFile;
        }

        private void CmdSource_Activated(object sender, EventArgs e)
        {
            helpers objHelpers = new helpers();
            string strFile = objHelpers.OpenDialog(sender, "Select File", "", new string[1] { "mrk" }, true);
            txtSource.StringValue = strFile;
        }

        private void CmdProcess_Activated(object sender, EventArgs e)
        {
            helpers objHelpers = new helpers();            
            lbStatusMessage.StringValue = "Preprocessing Records...Please wait.";
            string p005 = null;
            // For any method other than "marc21", every flag is cleared, so only the flags the
            // switch below sets stay on. For example, "020$a" leaves f020_a as the only true flag.
            if(cmbMergeMethod.SelectedValue.ToString().ToLower() != "marc21")
            {
                private_merge_options.b_ldr6 = false;
                private_merge_options.b_ldr7 = false;
                private_merge_options.f008_dates = false;
                private_merge_options.f008_lang = false;
                private_merge_options.f008_form = false;
                private_merge_options.f1xx = false;
                private_merge_options.f245_a = false;
                private_merge_options.f245_b = false;
                private_merge_options.f245_c = false;
                private_merge_options.f245_h = false;
                private_merge_options.f245_n = false;
                private_merge_options.f245_p = false;
                private_merge_options.f250_a = false;
                private_merge_options.f260_b = false;
                private_merge_options.f300_a = false;
                private_merge_options.f776_w = false;
                private_merge_options.f001 = false;
                private_merge_options.f010_a = false;
                private_merge_options.f019_a = false;
                private_merge_options.f020_a = false;
                private_merge_options.f022_a = false;
                private_merge_options.f035_a = false;
                private_merge_options.f035_z = false;
                private_merge_options.f856_u = false;
                private_merge_options.f086_a = false;
            }

            // "001" also enables f019_a. The default case covers "marc21" and any other text; it
            // passes the combo's displayed text, in its original case, as p005.
            switch (cmbMergeMethod.SelectedValue.ToString().ToLower())
            {
                case "001":
                    private_merge_options.f001 = true;
                    private_merge_options.f019_a = true;
                    break;
                case "020$a":
                    private_merge_options.f020_a = true;
                    break;
                case "022$a":
                    private_merge_options.f022_a = true;
                    break;
                case "035$a":
                    private_merge_options.f035_a = true;
                    break;
                default:
                    p005 = cmbMergeMethod.StringValue;
                    break;
            }

            rec_count = 0;
            string s_merge_files = String.Empty;
            // Each line of the list view becomes a comma-separated entry. For example, "a" and "b"
            // on two lines give "a,b".
            s_merge_files = txtEditView.Value.Replace(Environment.NewLine, ",");
            bool unique_only = false;

            // Get the processing options ---------------
            if(ckMergeUnique.State == NSCellStateValue.On)
            {
					unique_only = true;
			}
            //Handle Unicode
            if (ckUnicode.State == NSCellStateValue.On)
                objEdit.FileEncoding = new UTF8Encoding(false);
            else
                objEdit.FileEncoding = Encoding.GetEncoding(1252);

            //Set Confidence
            double pct = 0.7;
            // The confidence defaults to 0.7 and is replaced only by numeric text, so "0.85" gives
            // 0.85 while "high" keeps 0.7.
            if (objHelpers.IsNumeric (txt_confidence.StringValue, ".") )
            {
                pct = Convert.ToDouble(txt_confidence.StringValue);
            }

            //Output Existing
            bool bOverlaySource = false;
            if (ck_overlayExisting.State == NSCellStateValue.On)
                bOverlaySource = true;

            //Get Files-------------------            
            string strSource = txtSource.StringValue;
            string saveFile = txtSave.StringValue;
            string strMerge = txtMerge.StringValue;
            string tempOutput = "";

            //Convert All to Mnemonic Files
            string sourcetemp = "";
            string mergetemp = "";

            string outputFile = saveFile;
            // A non-mnemonic input is converted to a temp mnemonic file. A ReadMarc result of 0 or
            // less counts as an invalid format and stops processing.
            if(objHelpers.IsMnemonicFile(strSource) == false)
            {
                sourcetemp = objHelpers.GenerateTempFile();
                mengine60.mengine60 mEngine = objHelpers.CreateMARCEngine();
                int iOut = 0;
                if (mEngine.ReadMarc(ref strSource, ref sourcetemp, out iOut) <= 0)
                {
                    objHelpers.MessageBox (this, strSource + " appears to be in an invalid format.", "");
                    return;
                }
                strSource = sourcetemp;
            }
            if(objHelpers.IsMnemonicFile(strMerge) == false)
            {
                mergetemp = objHelpers.GenerateTempFile();
                mengine60.mengine60 mEngine = objHelpers.CreateMARCEngine();
                int iOut = 0;
                if (mEngine.ReadMarc(ref strMerge, ref mergetemp, out iOut) <= 0)
                {
                    objHelpers.MessageBox (this, strMerge + " appears to be in an invalid format.", "");
                    return;
                }
                strMerge = mergetemp;
            }
            // A save name not ending in "mrk" (case-insensitive) makes the merge write to a ".tmp"
            // sibling. For example, "out.mrc" gives "out.mrc.tmp", which is compiled into
            // "out.mrc" further down.
            if (!saveFile.ToLower().EndsWith("mrk"))
            {
                tempOutput = saveFile + ".tmp";
                outputFile = tempOutput;
            }


            objEdit.MergeOptions = private_merge_options;
            // A negative return means failure. The temp inputs are removed, and the function
            // returns without creating the final output.
            if (objEdit.Merge_MARC21_Records(strSource, outputFile, strMerge, "=marc21", g_merge_positon, s_merge_files, unique_only, p005, pct, bOverlaySource) < 0)
            {
                lbStatusMessage.StringValue = "There was an undefined error while attempting to merge data.";
                try
                {
                    if (!String.IsNullOrEmpty(sourcetemp) && System.IO.File.Exists(sourcetemp))
                        System.IO.File.Delete(sourcetemp);
                }
                catch
                {
                }
                try
                {
                    if (!String.IsNullOrEmpty(mergetemp) && System.IO.File.Exists(mergetemp))
                        System.IO.File.Delete(mergetemp);
                }
                catch
                {
                }
                return;
            }
            else
            {
                lbStatusMessage.StringValue = "Merge has completed!.  Completing data processing....";
            }
            // The temp mnemonic copies are deleted after a successful merge. Deletion errors are
            // ignored, and paths that were never created are skipped.
            try
            {
                if (!String.IsNullOrEmpty(sourcetemp) && System.IO.File.Exists(sourcetemp))
                    System.IO.File.Delete(sourcetemp);
            }
            catch
            {
            }
            try
            {
                if (!String.IsNullOrEmpty(mergetemp) && System.IO.File.Exists(mergetemp))
                    System.IO.File.Delete(mergetemp);
            }
            catch
            {
            }
            // The output paths differ only when a .tmp file was used. ReadMnemonic turns it into
            // MARC at the real save path, and then the .tmp file is deleted.
            if (saveFile != outputFile)
            {
                int iout = 0;
                mengine60.mengine60 mE = objHelpers.CreateMARCEngine();
                mE.ReadMnemonic(ref outputFile, ref saveFile, out iout);
                try
                {
                    if (!String.IsNullOrEmpty(outputFile) && System.IO.File.Exists(outputFile))
                        System.IO.File.Delete(outputFile);
                }
                catch
                {
                }
            }
            // The Edit button is shown only after the merge finishes, so it opens the file just
            // written.
            lbStatusMessage.StringValue = "Merge has completed!.  You can find your merged data at: " + txtSave.StringValue;
            cmdEditFile.Hidden = false;
        }

        /// <summary>
        /// Called for each record the editor processes. The counter is reset to 0 at the start of
        /// each Process call.
        /// </summary>
        private void ObjEdit_UpdateStatus(object sender, EventArgs e)
        {
            rec_count += 1;
            lbStatusMessage.StringValue = "Processing Record " + rec_count.ToString() + ".  Please wait.";
        }

        /// <summary>
        /// Every flag starts enabled except f035_z.
        /// </summary>
        private void SetInitialValues()
        {
            private_merge_options.b_ldr6 = true;
            private_merge_options.b_ldr7 = true;
            private_merge_options.f008_dates = true;
            private_merge_options.f008_lang = true;
            private_merge_options.f008_form = true;
            private_merge_options.f1xx = true;
            private_merge_options.f245_a = true;
            private_merge_options.f245_b = true;
            private_merge_options.f245_c = true;
            private_merge_options.f245_h = true;
            private_merge_options.f245_n = true;
            private_merge_options.f245_p = true;
            private_merge_options.f250_a = true;
            private_merge_options.f260_b = true;
            private_merge_options.f300_a = true;
            private_merge_options.f776_w = true;
            private_merge_options.f001 = true;
            private_merge_options.f010_a = true;
            private_merge_options.f019_a = true;
            private_merge_options.f020_a = true;
            private_merge_options.f022_a = true;
            private_merge_options.f035_a = true;
            private_merge_options.f035_z = false;
            private_merge_options.f856_u = true;
            private_merge_options.f086_a = true;
        }
    }
}
