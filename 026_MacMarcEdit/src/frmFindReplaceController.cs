/*
 * Drives a find/replace window over the text of a MARC editor window, using a find tab and a
 * replace tab. Find All saves the editor to a temporary file and searches it with the meedit60
 * engine. Matches are handed to a jump list window. Replace All either edits that temporary file
 * and returns the result to the editor through SetSpecialUndo, or encodes the settings as a
 * tab-separated REPLACE task string for the task editor or the task clipboard. PopulateReplaceTask
 * goes the other way: it loads a stored task back into the checkboxes and either runs it hidden or
 * leaves it open for editing. The checkbox handlers keep the comparison options on each tab from
 * being switched on together.
 */
using Foundation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using meedit60;

namespace Mac_MarcEdit
{
	[Register ("frmFindReplaceController")]
	public class frmFindReplaceController : NSWindowController
	{
        /// <summary>
        /// Tab index chosen at construction and selected in AwakeFromNib; 0 is the find tab and 1
        /// the replace tab, matching ReplaceType.
        /// </summary>
        private int p_itab;
        /// <summary>
        /// Editor whose text is searched and edited; Find All and Replace All dereference it, so it
        /// must be set before either runs.
        /// </summary>
        private frmMarcEditorController pCaller;
        private NSTextView prEdit;
        private bool pSuppressMessages = false;
        /// <summary>
        /// When true, Replace All hands the task string to TaskEditor_Window instead of editing
        /// text, and AwakeFromNib disables the file-list checkbox.
        /// </summary>
        private bool pIsTask = false;
        public bool SuppressMessages
        {
            get { return pSuppressMessages; }
            set { pSuppressMessages = value; }
        }
        public frmMarcEditorController MarcEditor_Window
        {
            get
            {
                return pCaller;
            }
            set
            {
                pCaller = value;
            }
        }
        public NSTextView MarcEditor_TextView
        {
            get
            {
                return prEdit;
            }
            set
            {
                prEdit = value;
            }
        }
        private frmTaskEditorController pTEditor;
        public frmTaskEditorController TaskEditor_Window
        {
            get
            {
                return pTEditor;
            }
            set
            {
                pTEditor = value;
            }
        }
        /// <summary>
        /// Slot passed to the task editor's SetTask together with the built task string; -1 until a
        /// caller sets it.
        /// </summary>
        private int pTaskIndex = -1;
        public int TaskIndex
        {
            get { return pTaskIndex; }
            set { pTaskIndex = value; }
        }
        public bool IsTask {
            get {
                return pIsTask;
            }
            set {
                pIsTask = value;
            }
        }


        #region FindReplace MenuController

        public enum ReplaceType { find = 0, replace = 1 }
        /// <summary>
        /// Casts the enum to its int value, so find opens on tab 0 and replace on tab 1.
        /// </summary>
        public frmFindReplaceController (ReplaceType type) : this ((int)type) { }

        public frmFindReplaceController (int itab) : base ("frmFindReplace")
		{
            p_itab = itab;
		}

		// Called when created from unmanaged code
		public frmFindReplaceController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmFindReplaceController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmFindReplaceController(bool IsVisible = true) : base ("frmFindReplace")
		{
            // Reading Window forces the nib to load here, so AwakeFromNib has already run when
            // this constructor returns.
            Window.IsVisible = IsVisible;
		}

        public frmFindReplaceController() : base("frmFindReplace")
        {

        }

		//strongly typed window accessor
		public new frmFindReplace Window {
			get {
				// Exposes the nib's window as its frmFindReplace subclass; the cast throws if the
				// nib's window class differs.
				return (frmFindReplace)base.Window;
			}
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            Window.BackgroundColor = NSColor.White;
            boxFind.FillColor = NSColor.FromRgb(255, 250, 205);
            boxReplace.FillColor = NSColor.FromRgb(255, 250, 205);

            // Shows the tab requested by the constructor; constructors that take no tab index
            // leave p_itab at 0, the find tab.
            tabContainer.SelectAt(p_itab);
            cmdReplaceClose.Activated += this.CmdReplaceClose_Activated;
            cmdReplaceAll.Activated += this.CmdReplaceAll_Activated;
            cmdFindClose.Activated += this.CmdFindClose_Activated;
            cmdFindAll.Activated += this.CmdFindAll_Activated;
            ckPerformConditional.Activated += this.CkPerformConditional_Activated;
            ckReplaceMatchCase.Activated += this.CkReplaceMatchCase_Activated;
            ckReplaceUseRegularExpressions.Activated += this.CkReplaceUseRegularExpressions_Activated;
            ckExactWordMatch.Activated += this.CkExactWordMatch_Activated;
            ckFindMatchCase.Activated += this.CkFindMatchCase_Activated;
            ckFindUseRegularExpressions.Activated += this.CkFindUseRegularExpressions_Activated;
            ckFile.Activated += this.CkFile_Activated;
            cmdROpen.Activated += this.CmdROpen_Activated;
            cmdRReplaceOpen.Activated += this.CmdRReplaceOpen_Activated;
            cmdRConditionalOpen.Activated += this.CmdRConditionalOpen_Activated;
            ck_find_ordinal.Activated += this.Ck_Find_Ordinal_Activated;
            cmdAddToTask.Activated += this.CmdAddToTask_Activated;

            // Only takes effect if IsTask was set before the window was first loaded, because this
            // runs once at nib load.
            if (IsTask)
            {
                ckFile.Enabled = false;
            }

            // Resizes the window's labels through the helpers class after all outlets are wired.
            helpers h = new helpers();
            h.SizeLabels(this.Window, null);
        }

        /// <summary>
        /// Set by the Add To Task button so ReplaceAll builds a task string for the clipboard even
        /// when IsTask is false; ReplaceAll clears it once the copy is made.
        /// </summary>
        private bool bCopyTask = false; 

        /// <summary>
        /// Reuses ReplaceAll's option and task-string logic with bTask false; bCopyTask alone
        /// routes it into the clipboard branch.
        /// </summary>
        private void CmdAddToTask_Activated(object sender, EventArgs e)
        {
            bCopyTask = true;
            ReplaceAll(false);
        }

        /// <summary>
        /// Ordinal, match case and regex on the find tab exclude each other, so turning one on
        /// clears the other two; turning one off changes nothing else.
        /// </summary>
        private void Ck_Find_Ordinal_Activated(object sender, EventArgs e)
        {
            if (ck_find_ordinal.State == NSCellStateValue.On)
            {
                ckFindMatchCase.State = NSCellStateValue.Off;
                ckFindUseRegularExpressions.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Reads the saved "open" folder from the settings XML, falling back to the shared
        /// documents folder, and puts the chosen file's path into the conditional text field.
        /// </summary>
        private void CmdRConditionalOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string strPath = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref strPath);
            string strFile = h.OpenDialog(this, "Open File", strPath, new string[] { "Text File", "txt", "*.*"}, true);
            this.txtConditionalText.StringValue = strFile;
        }

        /// <summary>
        /// Same dialog as the other open buttons, but the chosen path goes into the replace field
        /// for a file-driven batch.
        /// </summary>
        private void CmdRReplaceOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string strPath = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref strPath);
            string strFile = h.OpenDialog(this, "Open File", strPath, new string[] { "Text File", "txt", "*.*"}, true);
            this.txtReplaceReplace.StringValue = strFile;
        }

        /// <summary>
        /// Same dialog, with the path going into the find field, which holds the list of search
        /// terms when ckFile is on.
        /// </summary>
        private void CmdROpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string strPath = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref strPath);
            string strFile = h.OpenDialog(this, "Open File", strPath, new string[] { "Text File", "txt", "*.*"}, true);
            this.txtReplaceFind.StringValue = strFile;
        }

        /// <summary>
        /// In file mode the find field holds a list path, so its open button is shown while the
        /// replace and conditional text fields are disabled; unchecking restores them.
        /// </summary>
        private void CkFile_Activated(object sender, EventArgs e)
        {
            if (ckFile.State == NSCellStateValue.On)
            {
                cmdROpen.Hidden = false;
                txtReplaceReplace.Enabled = false;
                txtConditionalText.Enabled = false;
            }
            else
            {
                cmdROpen.Hidden = true;
                txtReplaceReplace.Enabled = true;
                txtConditionalText.Enabled = true;
            }
        }

        /// <summary>
        /// Regex on the find tab clears match case and ordinal.
        /// </summary>
        private void CkFindUseRegularExpressions_Activated(object sender, EventArgs e)
        {
            if (ckFindUseRegularExpressions.State == NSCellStateValue.On)
            {
                ckFindMatchCase.State = NSCellStateValue.Off;
                ck_find_ordinal.State = NSCellStateValue.Off;
            }

        }

        /// <summary>
        /// Match case on the find tab clears regex and ordinal.
        /// </summary>
        private void CkFindMatchCase_Activated(object sender, EventArgs e)
        {
            if (ckFindMatchCase.State == NSCellStateValue.On)
            {
                ckFindUseRegularExpressions.State = NSCellStateValue.Off;
                ck_find_ordinal.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Regex on the replace tab clears match case and exact word; multiline is only enabled
        /// while regex is on, and ReplaceAll checks Enabled before honoring it.
        /// </summary>
        private void CkReplaceUseRegularExpressions_Activated(object sender, EventArgs e)
        {
            if (ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
            {
                ckReplaceMatchCase.State = NSCellStateValue.Off;
                ckExactWordMatch.State = NSCellStateValue.Off;
            }

            if (ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
                ckReplaceMultiline.Enabled = true;
            else
                ckReplaceMultiline.Enabled = false;
        }

        /// <summary>
        /// Searches a temporary copy of the editor text and shows all hits in a jump list, closing
        /// this window when anything is found.
        /// </summary>
        private void CmdFindAll_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            // Set directly on pCaller, so a null editor throws here before any input check.
            pCaller.LoadOverride = true;
            meedit60.meedit60 editObj = h.CreateMEditObject(null);
            string strHandle = this.txtFindFindText.StringValue;
            string strFile = h.GenerateTempFile();
            int iOption = 0;
            int iCount = 0;
            // An empty search string stops with a message; the temp file name was already
            // generated but nothing has been written to it yet.
            if (strHandle.Length == 0)
            {
                h.MessageBox(this, "Field data cannot be left undefined.", "User Input Error", false, false);
                return;
            }
            try
            {
                // The search runs on a file, so the editor's current text is saved to the temp
                // file first.
                this.MarcEditor_Window.SaveFile(strFile, false, false);
                // When the editor reports changes, the temp file goes through UpdateModFile and is
                // reloaded into the editor, with loadSilent set only around that load.
                if (this.MarcEditor_Window.txt_change == true)
                {
                    h.UpdateModFile(this.MarcEditor_Window, strFile, null);
                    this.pCaller.loadSilent = true;
                    this.MarcEditor_Window.LoadFile(strFile, false, false, false);
                    this.pCaller.loadSilent = false;
                }

                // Options are checked in order match case, ordinal, plain text (both match case
                // and regex off), then regex; the first match wins, so ordinal is picked before
                // the plain text test can run.
                if (ckFindMatchCase.State == NSCellStateValue.On)
                {
                    iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.binary);
                }
                else if (ck_find_ordinal.State == NSCellStateValue.On)
                {
                    iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.ordinal);
                }
                else if (ckFindMatchCase.State == NSCellStateValue.Off && ckFindUseRegularExpressions.State == NSCellStateValue.Off)
                {
                    iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.text);
                }
                else if (ckFindUseRegularExpressions.State == NSCellStateValue.On)
                {
                    iOption = Convert.ToInt32(meedit60.meedit60.TextCompare.regex);
                }
                // The engine reads the temp file with the editor's encoding so the saved text
                // decodes the same way.
                editObj.FileEncoding = this.pCaller.pEncoding;
                ArrayList l = editObj.Find_Special(ref strFile, ref strHandle, iOption, out iCount);
                // Any hit opens a jump list bound to the same editor with the list returned by
                // Find_Special; with no hits the dialog stays open.
                if (iCount > 0)
                {
                    frmJumpListController r = new frmJumpListController();
                    r.MarcEditor_Window = MarcEditor_Window;
                    r.enums = l;
                    r.Window.Center();
                    r.ShowWindow(this.MarcEditor_Window);
                    this.Close();
                }
                else
                {
                    h.MessageBox(this, "Text not found.", "Search Results", false, false);
                }
                // The temp file is deleted whether or not anything was found, and a failed delete
                // is ignored.
                try
                {
                    File.Delete(strFile);
                }
                catch
                {

                }
            }
            catch (System.Exception eX)
            {
                // Any failure in saving, reloading or searching is shown as the full exception
                // text instead of being raised.
                h.MessageBox(this, eX.ToString(), "Processing Error", false, false);
            }
        }

        private void CmdFindClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CkReplaceMatchCase_Activated(object sender, EventArgs e)
        {
            if (ckReplaceMatchCase.State == NSCellStateValue.On)
            {
                ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
                ckExactWordMatch.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Clears match case and regex on every click, including when exact word is being switched
        /// off.
        /// </summary>
        private void CkExactWordMatch_Activated(object sender, EventArgs e)
        {
            ckReplaceMatchCase.State = NSCellStateValue.Off;
            ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
        }

        private void CmdReplaceAll_Activated(object sender, EventArgs e)
        {
            // IsTask decides whether the button edits the text or saves a task string.
            ReplaceAll(IsTask);
        }

        private void CkPerformConditional_Activated(object sender, EventArgs e)
        {
            // The "if" label, conditional text and condition-type combo are visible only while the
            // conditional box is checked.
            bool hideit = false;
            if (ckPerformConditional.State == NSCellStateValue.Off)
            {
                hideit = true;
            }
            lbIf.Hidden = hideit;
            txtConditionalText.Hidden = hideit;
            cmbConditionalType.Hidden = hideit;
        }

        private void CmdReplaceClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds the find, replace and condition arguments from the replace tab and then takes one
        /// of three paths: copy a task string to the clipboard, pass it to the task editor, or run
        /// the replacement on the editor text.
        /// </summary>
        public void ReplaceAll(bool bTask = false)
        {
            helpers h = new helpers();
            meedit60.meedit60 editObj = h.CreateMEditObject(null);
            string strFile = h.GenerateTempFile();
            string strResults = "";
            
            string findString = txtReplaceFind.StringValue; 
            string replaceString = txtReplaceReplace.StringValue;
            string conString = String.Empty;

            // The condition compares as plain text unless a regex condition is chosen below.
            int finalOption = Convert.ToInt32(meedit60.meedit60.TextCompare.text);
            int replaceoption = 0;
            int iCount = 0;

            // Match case gives binary, neither match case nor regex gives text, and otherwise
            // regex; exact word, checked later, overrides all three.
            if (ckReplaceMatchCase.State == NSCellStateValue.On)
            {
                replaceoption = Convert.ToInt32(meedit60.meedit60.TextCompare.binary);
            }
            else if (ckReplaceMatchCase.State == NSCellStateValue.Off && ckReplaceUseRegularExpressions.State == NSCellStateValue.Off)
            {
                replaceoption = Convert.ToInt32(meedit60.meedit60.TextCompare.text);
            }
            else if (ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
            {
                // The "/m" suffix carries the multiline choice inside the find string;
                // PopulateReplaceTask strips a trailing "/m" and turns multiline back on, so the
                // choice survives a stored task.
                if (ckReplaceMultiline.Enabled && ckReplaceMultiline.State == NSCellStateValue.On)
                {
                    if (!findString.StartsWith("/m"))
                        findString += "/m";
                }

                replaceoption = Convert.ToInt32(meedit60.meedit60.TextCompare.regex);
                // In file mode the field holds a file path, not a pattern, so fixRegEx is skipped
                // here and applied to each line read inside the batch loop.
                if (ckFile.State == NSCellStateValue.Off)
                    replaceString = editObj.fixRegEx(replaceString);
            }

            if (ckPerformConditional.State == NSCellStateValue.On)
            {
                conString = txtConditionalText.StringValue;
                // The combo text is compared lower-cased, so "REGEX" as set by PopulateReplaceTask
                // selects regex; any other value means plain text.
                if (cmbConditionalType.StringValue.ToLower() == "regex")
                {
                    finalOption = Convert.ToInt32(meedit60.meedit60.TextCompare.regex);
                    // As with the replace string, a path in file mode is not passed through
                    // fixRegEx.
                    if (ckFile.State == NSCellStateValue.Off)
                        conString = editObj.fixRegEx(conString);
                }
                else
                {
                    finalOption = Convert.ToInt32(meedit60.meedit60.TextCompare.text);
                }
            }

            if (ckExactWordMatch.State == NSCellStateValue.On)
            {
                replaceoption = Convert.ToInt32(meedit60.meedit60.TextCompare.exactword);
            }

            // Task mode returns before any text is touched, so no undo state or results message is
            // produced.
            if (bTask || bCopyTask)
            {
                string strTask;

               
                // A task keeps only the path of a find list, so the list is copied into the task
                // list folder and the task refers to that copy.
                if (ckFile.State == NSCellStateValue.On)
                {
                    //make a copy of the request to make sure it doesn't go away

                    if (!Directory.Exists(h.TaskListPath()))
                    {
                        // When the task list folder does not exist yet, the find list must exist
                        // before the folder is created; failure to create it ends with a message.
                        try
                        {
                            
                            if (!File.Exists(findString))
                            {
                                h.MessageBox(this, "The specified fiel cannot be located.  Unable to save the task.", "", false, false);
                                return;
                            }
                            else
                                Directory.CreateDirectory(h.TaskListPath());
                        }
                        catch
                        {
                            h.MessageBox(this, "Unable to process this task.  Unable to move the specified list to the task list location: " + h.TaskListPath(), "", false, false);
                            return;
                        }
                    }

                    //copy the file to the task folder - we don't want it to go missing

                    string strDir = h.TaskListPath() + new FileInfo(findString).Name;
                    // The copy target is the task folder plus the list's file name, as returned by
                    // NextAvailableFilename.
                    strDir = h.NextAvailableFilename(strDir);
                    // Copies from the field's original path, then the task uses the new path.
                    File.Copy(txtReplaceFind.StringValue, strDir);
                    findString = strDir;
                    h.MessageBox(this, "List at: " + txtReplaceFind.StringValue + " has been moved to: \n" + findString + "\nin order to be used with the task.  If you want to edit the list, pelase make sure you edit the file found in this location.", "", false, false);
                }

                // Six tab-separated fields: REPLACE, find, replace, replace option, condition and
                // condition option. With find "=245", replace "=246", no regex and no condition,
                // the fourth and sixth fields both hold the text compare value and the fifth is
                // empty.
                strTask = "REPLACE\t" + findString + "\t" + replaceString + "\t" + replaceoption + "\t" + conString + "\t" + finalOption;
                // Clipboard copies clear bCopyTask so the next Replace All click behaves normally
                // again.
                if (bCopyTask)
                {
                    clsGlobal._TaskClipboard.CopyData(strTask);
                    bCopyTask = false;
                    h.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.", "", false, false);
                    return;
                }
                // TaskEditor_Window must be set when IsTask is true; the string is stored at
                // TaskIndex and this window closes.
                frmTaskEditorController tEditor = this.TaskEditor_Window;
                tEditor.SetTask(strTask, this.TaskIndex);
                this.Close();
                return;
            }



            if (this.pCaller != null)
            {
                editObj.LogFileHandle = this.pCaller.logfilehandler;
            }
            // Checked only after the task branch, so an empty find string is rejected only when
            // the replacement actually runs.
            if (findString.Length == 0)
            {
                h.MessageBox(this, "Field data cannot be left undefined.", "User Input Required", false, false);
                return;
            }
            try
            {
                // Replacement works on a saved copy of the editor text; strFile keeps pointing at
                // that original copy for SetSpecialUndo.
                this.MarcEditor_Window.SaveFile(strFile, false, false);
                editObj.FileEncoding = this.MarcEditor_Window.EditorEncoding;
                if (ckFile.State == NSCellStateValue.On)
                {
                    // In file mode the find, replace and (optionally) condition files are read
                    // line by line together; each line triple is one Replace_Special pass.
                    string editFile = strFile;
                    int totalcount = 0;
                    lb_R_Status.Hidden = false;
                    lb_R_Status.StringValue = "Prepping for batch processing";
                    // DoEvents lets the status label repaint during a long batch.
                    h.DoEvents();
                    StreamReader srFind = new StreamReader(findString, MarcEditor_Window.EditorEncoding, false);
                    StreamReader srReplace = new StreamReader(replaceString, MarcEditor_Window.EditorEncoding, false);
                    StreamReader srConditional = null;
                    // A conditional file is opened only when the checkbox is on and the field is
                    // not empty; otherwise each pass runs with an empty condition.
                    if (ckPerformConditional.State == NSCellStateValue.On && !string.IsNullOrEmpty(this.txtConditionalText.StringValue))
                    {
                        srConditional = new StreamReader(conString, MarcEditor_Window.EditorEncoding, false);
                    }
                    while (srFind.Peek() > -1)
                    {
                        lb_R_Status.StringValue = "Processing argument: " + findString;
                        h.DoEvents();

                        // Reuses findString, which held the list path, for the current term; the
                        // status line above therefore shows the path on the first pass and the
                        // previous term on later ones.
                        findString = srFind.ReadLine();
                        replaceString = srReplace.ReadLine();
                        if (ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
                            replaceString = editObj.fixRegEx(replaceString);
                        if (srConditional != null)
                        {
                            conString = srConditional.ReadLine();
                            // finalOption only changes to regex here; otherwise it keeps the value
                            // chosen before the loop.
                            if (cmbConditionalType.StringValue.ToLower() == "regex")
                            {
                                finalOption = Convert.ToInt32(meedit60.meedit60.TextCompare.regex);
                                conString = editObj.fixRegEx(conString);
                            }
                        }
                        else
                        {
                            conString = "";
                        }
                        // Each pass's count is added to totalcount. For a two-line list where the
                        // first pass makes 3 changes and the second 2, iCount becomes 5 and
                        // strResults holds the second pass's output.
                        strResults = editObj.Replace_Special(ref editFile, ref findString, ref replaceString, replaceoption, ref conString, finalOption, out iCount);
                        totalcount += iCount;
                        // While lines remain, this pass's result becomes the next pass's input, so
                        // the replacements chain; after the last line editFile is left alone and
                        // strResults holds the final output.
                        if (srFind.Peek() > -1)
                        {
                            editFile = strResults;
                        }

                    }
                    srFind.Close();
                    srReplace.Close();
                    if (srConditional != null)
                    {
                        srConditional.Close();
                    }
                    // The batch total replaces the last pass's count so undo and the message
                    // report all changes.
                    iCount = totalcount;
                    lb_R_Status.Hidden = true;
                    lb_R_Status.StringValue = "";
                }
                else
                {
                    strResults = editObj.Replace_Special(ref strFile, ref findString, ref replaceString, replaceoption, ref conString, finalOption, out iCount);
                }
                // Hands the original temp file, the result and the count to SetSpecialUndo, which
                // takes the result back into the editor.
                h.SetSpecialUndo(this.MarcEditor_Window, iCount, strFile, strResults);
                // Tasks run with SuppressMessages set, so their results are added to the editor's
                // TaskStatusMessage instead of shown in a dialog.
                if (this.SuppressMessages == false)
                {
                    string strOut = iCount.ToString() + " modifications were made.";
                    h.MessageBox(this, strOut, "Operation Completed", false, false);
                }
                else
                {
                    frmMarcEditorController editWindow = this.MarcEditor_Window;
                    editWindow.TaskStatusMessage = editWindow.TaskStatusMessage + "Replace Results:" + "\n"
                        + "Find: " + findString + "\n"
                        + "Replace: " + replaceString + "\n"
                        + "Results: " + iCount.ToString() + " modifications were made." + "\n"
                        + "\n";
                }
            }
            catch (System.Exception eX)
            {
                // Errors are rethrown to the caller rather than shown, unlike Find All.
                throw eX;
            }
        }


        /// <summary>
        /// Loads a stored replace task into the replace tab's controls, mirroring the option
        /// encoding used by ReplaceAll's task string, then either runs it or opens it for editing.
        /// </summary>
        internal void PopulateReplaceTask(string sFind, string sReplace, int lOption, string sCon = "", int loption2 = -1, bool UseFile = false, bool brun = false)
        {
            this.txtReplaceFind.StringValue = sFind;
            this.txtReplaceReplace.StringValue = sReplace;
            // Results go to the editor's task status text instead of a message box.
            this.SuppressMessages = true;
            if (lOption == Convert.ToInt32(meedit60.meedit60.TextCompare.binary))
            {
                this.ckReplaceMatchCase.State = NSCellStateValue.On;
                this.ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
                this.ckExactWordMatch.State = NSCellStateValue.Off;
            }
            else if (lOption == Convert.ToInt32(meedit60.meedit60.TextCompare.text))
            {
                this.ckReplaceMatchCase.State = NSCellStateValue.Off;
                this.ckExactWordMatch.State = NSCellStateValue.Off;
                this.ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
            }
            else if (lOption == Convert.ToInt32(meedit60.meedit60.TextCompare.regex))
            {
                this.ckReplaceMatchCase.State = NSCellStateValue.Off;
                this.ckExactWordMatch.State = NSCellStateValue.Off;

                // A trailing "/m" marks multiline; for example "=650  \$a/m" becomes "=650  \$a"
                // with the multiline box enabled and checked.
                if (sFind.EndsWith("/m"))
                {
                    this.ckReplaceMultiline.Enabled = true;
                    this.ckReplaceMultiline.State = NSCellStateValue.On;

                    sFind = sFind.Substring(0, sFind.Length - 2);
                    this.txtReplaceFind.StringValue = sFind;    
                }

                this.ckReplaceUseRegularExpressions.State = NSCellStateValue.On;       
                
            }
            else if (lOption == Convert.ToInt32(meedit60.meedit60.TextCompare.exactword))
            {
                this.ckExactWordMatch.State = NSCellStateValue.On;
                this.ckReplaceMatchCase.State = NSCellStateValue.Off;
                this.ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
            }
            else
            {
                // An option value that matches none of the known compare types falls back to match
                // case.
                this.ckReplaceMatchCase.State = NSCellStateValue.On;
            }
            // An empty condition leaves the conditional controls in their current state.
            if (!string.IsNullOrEmpty(sCon))
            {
                this.ckPerformConditional.State = NSCellStateValue.On;
                this.lbIf.Hidden = false;
                this.txtConditionalText.Hidden = false;
                this.cmbConditionalType.Hidden = false;
                this.txtConditionalText.StringValue = sCon;
                // Only a regex condition option maps to "REGEX"; every other value, including the
                // default -1, shows "HAS".
                if (loption2 == Convert.ToInt32(meedit60.meedit60.TextCompare.regex))
                {
                    this.cmbConditionalType.StringValue = "REGEX";
                }
                else
                {
                    this.cmbConditionalType.StringValue = "HAS";
                }
            }
            if (UseFile)
            {
                ckFile.State = NSCellStateValue.On;
            }

            // Both paths select the replace tab before removing the find tab, leaving only the
            // replace tab.
            if (brun)
            {
                this.tabContainer.SelectAt(1);
                this.tabContainer.Remove(this.tabContainer.Item(0));
                Window.IsVisible = false;

                // Runs hidden through the Replace All handler, which runs the replacement unless
                // IsTask was already set, and then closes the window.
                this.CmdReplaceAll_Activated(this, new EventArgs());
                this.Close();
            }
            else
            {
                // IsTask is set so the Replace All button saves the edited task back through
                // TaskEditor_Window instead of running it.
                IsTask = true;
                this.tabContainer.SelectAt(1);
                this.tabContainer.Remove(this.tabContainer.Item(0));
                this.Window.Title = "Task Edit: Replace All Task";

                this.Window.Center();
                Window.IsVisible = true;
            }
        }

        #endregion

        [Outlet]
        AppKit.NSBox boxFind { get; set; }

        [Outlet]
        AppKit.NSBox boxReplace { get; set; }

        [Outlet]
        AppKit.NSButton ck_find_ordinal { get; set; }

        [Outlet]
        AppKit.NSButton ckExactWordMatch { get; set; }

        [Outlet]
        AppKit.NSButton ckFile { get; set; }

        [Outlet]
        AppKit.NSButton ckFindMatchCase { get; set; }

        [Outlet]
        AppKit.NSButton ckFindUseRegularExpressions { get; set; }

        [Outlet]
        AppKit.NSButton ckPerformConditional { get; set; }

        [Outlet]
        AppKit.NSButton ckReplaceMatchCase { get; set; }

        [Outlet]
        AppKit.NSButton ckReplaceMultiline { get; set; }

        [Outlet]
        AppKit.NSButton ckReplaceUseRegularExpressions { get; set; }

        [Outlet]
        AppKit.NSComboBox cmbConditionalType { get; set; }

        [Outlet]
        AppKit.NSButton cmdAddToTask { get; set; }

        [Outlet]
        AppKit.NSButton cmdFindAll { get; set; }

        [Outlet]
        AppKit.NSButton cmdFindClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdRConditionalOpen { get; set; }

        [Outlet]
        AppKit.NSButton cmdReplaceAll { get; set; }

        [Outlet]
        AppKit.NSButton cmdReplaceClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdROpen { get; set; }

        [Outlet]
        AppKit.NSButton cmdRReplaceOpen { get; set; }

        /// <summary>
        /// Status line kept hidden except while a file-driven batch replace is running.
        /// </summary>
        [Outlet]
        AppKit.NSTextField lb_R_Status { get; set; }

        [Outlet]
        AppKit.NSTextField lbIf { get; set; }

        /// <summary>
        /// Tab 0 is the find tab and tab 1 the replace tab; PopulateReplaceTask removes tab 0 for
        /// task use.
        /// </summary>
        [Outlet]
        AppKit.NSTabView tabContainer { get; set; }

        [Outlet]
        AppKit.NSTextField txtConditionalText { get; set; }

        [Outlet]
        AppKit.NSTextField txtFindFindText { get; set; }

        [Outlet]
        AppKit.NSTextField txtReplaceFind { get; set; }

        [Outlet]
        AppKit.NSTextField txtReplaceReplace { get; set; }

        /// <summary>
        /// Disposes every designer outlet and sets it to null; the null checks make a second call
        /// do nothing for outlets already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (cmdAddToTask != null)
            {
                cmdAddToTask.Dispose();
                cmdAddToTask = null;
            }

            if (boxFind != null)
            {
                boxFind.Dispose();
                boxFind = null;
            }

            if (boxReplace != null)
            {
                boxReplace.Dispose();
                boxReplace = null;
            }

            if (ck_find_ordinal != null)
            {
                ck_find_ordinal.Dispose();
                ck_find_ordinal = null;
            }

            if (ckExactWordMatch != null)
            {
                ckExactWordMatch.Dispose();
                ckExactWordMatch = null;
            }

            if (ckFile != null)
            {
                ckFile.Dispose();
                ckFile = null;
            }

            if (ckFindMatchCase != null)
            {
                ckFindMatchCase.Dispose();
                ckFindMatchCase = null;
            }

            if (ckFindUseRegularExpressions != null)
            {
                ckFindUseRegularExpressions.Dispose();
                ckFindUseRegularExpressions = null;
            }

            if (ckPerformConditional != null)
            {
                ckPerformConditional.Dispose();
                ckPerformConditional = null;
            }

            if (ckReplaceMatchCase != null)
            {
                ckReplaceMatchCase.Dispose();
                ckReplaceMatchCase = null;
            }

            if (ckReplaceMultiline != null)
            {
                ckReplaceMultiline.Dispose();
                ckReplaceMultiline = null;
            }

            if (ckReplaceUseRegularExpressions != null)
            {
                ckReplaceUseRegularExpressions.Dispose();
                ckReplaceUseRegularExpressions = null;
            }

            if (cmbConditionalType != null)
            {
                cmbConditionalType.Dispose();
                cmbConditionalType = null;
            }

            if (cmdFindAll != null)
            {
                cmdFindAll.Dispose();
                cmdFindAll = null;
            }

            if (cmdFindClose != null)
            {
                cmdFindClose.Dispose();
                cmdFindClose = null;
            }

            if (cmdRConditionalOpen != null)
            {
                cmdRConditionalOpen.Dispose();
                cmdRConditionalOpen = null;
            }

            if (cmdReplaceAll != null)
            {
                cmdReplaceAll.Dispose();
                cmdReplaceAll = null;
            }

            if (cmdReplaceClose != null)
            {
                cmdReplaceClose.Dispose();
                cmdReplaceClose = null;
            }

            if (cmdROpen != null)
            {
                cmdROpen.Dispose();
                cmdROpen = null;
            }

            if (cmdRReplaceOpen != null)
            {
                cmdRReplaceOpen.Dispose();
                cmdRReplaceOpen = null;
            }

            if (lb_R_Status != null)
            {
                lb_R_Status.Dispose();
                lb_R_Status = null;
            }

            if (lbIf != null)
            {
                lbIf.Dispose();
                lbIf = null;
            }

            if (tabContainer != null)
            {
                tabContainer.Dispose();
                tabContainer = null;
            }

            if (txtConditionalText != null)
            {
                txtConditionalText.Dispose();
                txtConditionalText = null;
            }

            if (txtFindFindText != null)
            {
                txtFindFindText.Dispose();
                txtFindFindText = null;
            }

            if (txtReplaceFind != null)
            {
                txtReplaceFind.Dispose();
                txtReplaceFind = null;
            }

            if (txtReplaceReplace != null)
            {
                txtReplaceReplace.Dispose();
                txtReplaceReplace = null;
            }
        }
    }
}
