/*
 * Runs batch edits from a tabbed window against the record text open in a frmMarcEditorController.
 * The six operations are add or delete fields, copy fields, edit field text, change indicators,
 * edit or remove subfields, and swap fields. Each Process handler reads the controls and then
 * takes one of three exits. It puts a tab-separated task line on clsGlobal._TaskClipboard when
 * bCopyTask is set, or hands that line to TaskEditor_Window.SetTask when IsTask is set. Otherwise
 * it saves the editor to a temp file, runs the matching meedit60 method and registers the output
 * with SetSpecialUndo. The Populate methods reverse this, loading a task line's parts back into
 * the controls and then either running hidden or showing a one-tab task editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    public partial class frmMarcEditorBatchEditsController : AppKit.NSWindowController
    {
        #region properties
        /// <summary>
        /// Backing field for MarcEditor_Window. Several live-path handlers read
        /// pCaller.logfilehandler and pCaller.pEncoding directly instead of going through the
        /// property, so both names always refer to the same editor object.
        /// </summary>
        private frmMarcEditorController pCaller;
        /// <summary>
        /// When false, a finished live run shows its count in a message box and returns. When true,
        /// the count is appended to MarcEditor_Window.TaskStatusMessage instead. Input-validation
        /// messages are shown either way. Most Populate methods set it to true; PopulateEditField
        /// sets it only when it is about to run the task.
        /// </summary>
        public Boolean SuppressMessages{get; set; } = false;

        /// <summary>
        /// One-shot flag set by the cmdCopy...Task buttons just before they call the matching
        /// Process handler. The handler checks it ahead of IsTask, puts the task line on the task
        /// clipboard, and clears the flag again.
        /// </summary>
        private bool bCopyTask = false;

        /// <summary>
        /// The editor whose text is edited. Every live path calls SaveFile on it and reads its
        /// encoding and log handle, and suppressed runs append to its TaskStatusMessage. It must be
        /// assigned before any Process handler runs without IsTask or bCopyTask set.
        /// </summary>
        public frmMarcEditorController MarcEditor_Window
        {
            get { return pCaller; }
            set { pCaller = value; }
        }
        /// <summary>
        /// Receives the finished task line through SetTask(sValue, TaskIndex) when IsTask is true.
        /// It is read only on that path, so it can stay unset for direct edits and clipboard
        /// copies.
        /// </summary>
        public frmTaskEditorController TaskEditor_Window { get; set; }

        /// <summary>
        /// Tab index chosen by the tabpages constructor. It is held as nint because
        /// NSTabView.SelectAt takes an nint, and AwakeFromNib applies it once the tab view outlet
        /// is connected.
        /// </summary>
        private nint ptab = 0;

        /// <summary>
        /// Passed through unchanged as the second argument of TaskEditor_Window.SetTask. Nothing
        /// else in this class reads it, and it defaults to -1.
        /// </summary>
        private int pTaskIndex = -1;

        public int TaskIndex
        {
            get { return pTaskIndex; }
            set { pTaskIndex = value; }
        }

        /// <summary>
        /// Set by the Populate methods when they open the window for editing a stored task. It
        /// makes every Process handler build the task line and send it to TaskEditor_Window instead
        /// of touching the editor.
        /// </summary>
        public Boolean IsTask {get; set;} = false;

        /// <summary>
        /// Positions of the tabs in tbEditTools, used with SelectAt and as the index that
        /// RemoveTabs keeps. The numbers must follow the tab order in the window layout, because
        /// they are used as plain indexes.
        /// </summary>
        public enum tabpages
        {
            add_delete = 0,
            copy_field = 1,
            edit_field = 2,
            edit_indicators = 3,
            edit_subfields = 4,
            swap_fields = 5
        }

        #endregion
        #region " class constructors"
        /// <summary>
        /// Only stores the requested tab. The outlets are not connected yet at this point, so the
        /// selection itself happens in AwakeFromNib.
        /// </summary>
        public frmMarcEditorBatchEditsController(tabpages lPanel) : base("frmMarcEditorBatchEdits")
        {
            TabPage = (int)lPanel;
        }


        /// <summary>
        /// Wraps ptab so the constructor and AwakeFromNib share the requested tab index.
        /// </summary>
        nint TabPage{
            get { return ptab; }
            set { ptab = value; }
        }

        #region " constructors "
        // Called when created from unmanaged code
        public frmMarcEditorBatchEditsController(IntPtr handle) : base(handle)
		{
		}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmMarcEditorBatchEditsController(NSCoder coder) : base(coder)
		{
		}
		// Call to load from the XIB/NIB file
		public frmMarcEditorBatchEditsController() : base("frmMarcEditorBatchEdits")
		{
		}

        /// <summary>
        /// Reading this.Window loads the window, so the window exists before the visibility is
        /// applied. TabPage is still 0 here, so this overload opens on the add/delete tab.
        /// </summary>
        public frmMarcEditorBatchEditsController(Boolean IsVisible = true) : base("frmMarcEditorBatchEdits")
        {
            this.Window.IsVisible = IsVisible;
        }
        #endregion
        #endregion
        #region " loader "
        /// <summary>
        /// Runs once the window's controls are connected. It colours the option boxes, selects the
        /// tab passed to the constructor, and wires each button and checkbox Activated event to its
        /// handler. Handlers are attached only here, so a new control has no effect until it is
        /// added to this list.
        /// </summary>
        public override void AwakeFromNib()
        {
            // The window background is set to white and the six group boxes below to one pale
            // fill, RGB 255, 250, 205, so the option groups stand out from the page.
            this.Window.BackgroundColor = NSColor.White;
            base.AwakeFromNib();
            boxAdd.FillColor = NSColor.FromRgb(255, 250, 205);
            boxCopy.FillColor = NSColor.FromRgb(255, 250, 205);
            boxDelete.FillColor = NSColor.FromRgb(255, 250, 205);
            boxOptions.FillColor = NSColor.FromRgb(255, 250, 205);
            boxEditField.FillColor = NSColor.FromRgb(255, 250, 205);
            boxEditSubfields.FillColor = NSColor.FromRgb(255, 250, 205);

            // TabPage defaults to 0, so constructors that do not take a tabpages value open on the
            // add/delete tab.
            tbEditTools.SelectAt(TabPage);
            // The Process buttons and the cmdCopy...Task buttons reach the same Process handlers.
            // The copy buttons only add the bCopyTask flag before the call.
            cmdAddDelete_DeleteField.Activated += CmdAddDelete_DeleteField_Activated;
            cmdAddDelete_AddField.Activated += CmdAddDelete_AddField_Activated;
            cmdAddDelete_Close.Activated += CmdAddDelete_Close_Activated;
            cmdOpenbatch.Activated += CmdOpenbatch_Activated;
            // The add/delete checkboxes get handlers that clear conflicting boxes whenever one is
            // switched on. Turning a box off clears nothing.
            ckAddDeleteInsertBefore.Activated += CkAddDeleteInsertBefore_Activated;
            ckAddDeleteInsertLast.Activated += CkAddDeleteInsertLast_Activated;
            ckAddDeleteAddIfNotPresent.Activated += CkAddDeleteAddIfNotPresent_Activated;
            ckAddFieldIfPresent.Activated += CkAddFieldIfPresent_Activated;
            ckAddDeleteUseRegularExpressions.Activated += CkAddDeleteUseRegularExpressions_Activated;
            ckAddDeleteRemoveDuplicateData.Activated += CkAddDeleteRemoveDuplicateData_Activated;
            ckAddDeleteRemoveIfDataDoesNotMatch.Activated += CkAddDeleteRemoveIfDataDoesNotMatch_Activated;
            ck_DeleteField_delete_invalid_chars.Activated += Ck_Deletefield_Delete_Invalid_Chars_Activated;
            ck_A_addifnotduplicate.Activated += Ck_A_addifnotduplicate_Activated;
            ckbatchdelete.Activated += Ckbatchdelete_Activated;
            cmdCopyAddTask.Activated += CmdCopyAddTask_Activated;
            cmdCopyDeleteTask.Activated += CmdCopyDeleteTask_Activated;
            cmdCopyClose.Activated += CmdCopyClose_Activated;
            cmdCopyProcess.Activated += CmdCopyProcess_Activated;
            ckCopyUseRegularExpressions.Activated += CkCopyUseRegularExpressions_Activated;
            ckCopyMoveField.Activated += CkCopyMoveField_Activated;
            cmdCopyCopyFieldTask.Activated += CmdCopyCopyFieldTask_Activated;
            cmdEditFieldClose.Activated += CmdEditFieldClose_Activated;
            cmdEditFieldProcess.Activated += CmdEditFieldProcess_Activated;
            ckEditFieldUseRegularExpression.Activated += CkEditFieldUseRegularExpression_Activated;
            ckEditFieldMatchCase.Activated += CkEditFieldMatchCase_Activated;
            cmdCopyEditFieldTask.Activated += CmdCopyEditFieldTask_Activated;
            cmdEditIndicatorsClose.Activated += CmdEditIndicatorsClose_Activated;
            cmdEditIndicatorsProcess.Activated += CmdEditIndicatorsProcess_Activated;
            cmdCopyIndicatorsTask.Activated += CmdCopyIndicatorsTask_Activated;
            cmdEditSubfieldsClose.Activated += CmdEditSubfieldsClose_Activated;
            // Activated on a text field fires when the user commits the entry, for example by
            // pressing Return. It is used to relabel the subfield box as Position or Subfield.
            txtEditSubfieldSubfield.Activated += TxtEditSubfieldSubfield_Activated;
            cmdEditSubfieldsReplaceText.Activated += CmdEditSubfieldsReplaceText_Activated;
            cmdEditSubfieldsRemoveText.Activated += CmdEditSubfieldsRemoveText_Activated;
            cmdCopyReplaceTextTask.Activated += CmdCopyReplaceTextTask_Activated;
            cmdCopyRemoveTextTask.Activated += CmdCopyRemoveTextTask_Activated;
            cmdSwapFieldsClose.Activated += CmdSwapFieldsClose_Activated;
            cmdSwapFieldsProcess.Activated += CmdSwapFieldsProcess_Activated;
            cmdCopySwapTask.Activated += CmdCopySwapTask_Activated;

            helpers l_helpers = new helpers();
            l_helpers.SizeLabels(this.Window, null);

        }
        #endregion

        #region " CheckBox events"
        #region "Remove Invalid Characters"

        /// <summary>
        /// Switching invalid-character deletion on clears the add options and the two delete-data
        /// options, so those settings are not sent along with it. Switching it off leaves the other
        /// boxes as they are.
        /// </summary>
        private void Ck_Deletefield_Delete_Invalid_Chars_Activated(object sender, EventArgs e)
        {
            if (ck_DeleteField_delete_invalid_chars.State == NSCellStateValue.On)
            {
                ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                ckAddFieldIfPresent.State = NSCellStateValue.Off;
                ckAddDeleteRemoveIfDataDoesNotMatch.State = NSCellStateValue.Off;
                ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
            }
        }

        #endregion
        #endregion

        #region "copy task to clipboard"
        /// <summary>
        /// Each copy-task button sets bCopyTask first and then calls its Process handler. The
        /// handler builds the same task line it would give the task editor, puts it on the
        /// clipboard, and clears the flag. The flag must be set before the call, because the
        /// handler reads it.
        /// </summary>
        private void CmdCopySwapTask_Activated(object sender, EventArgs e)
        {
            bCopyTask = true;
            CmdSwapFieldsProcess_Activated(this, new EventArgs());
        }

        /// <summary>
        /// Sends the remove-subfield settings through CmdEditSubfieldsRemoveText_Activated, which
        /// writes a SUBFIELD_REMOVE line.
        /// </summary>
        private void CmdCopyRemoveTextTask_Activated(object sender, EventArgs e)
        {
            bCopyTask = true;
            CmdEditSubfieldsRemoveText_Activated(this, new EventArgs());
        }

        /// <summary>
        /// Sends the replace-subfield settings through CmdEditSubfieldsReplaceText_Activated, which
        /// writes a SUBFIELD_EDIT line.
        /// </summary>
        private void CmdCopyReplaceTextTask_Activated(object sender, EventArgs e)
        {
            bCopyTask = true;
            CmdEditSubfieldsReplaceText_Activated(this, new EventArgs());
        }

        /// <summary>
        /// Sends the indicator settings through CmdEditIndicatorsProcess_Activated, which writes an
        /// INDICATOR line.
        /// </summary>
        private void CmdCopyIndicatorsTask_Activated(object sender, EventArgs e)
        {
            bCopyTask = true;
            CmdEditIndicatorsProcess_Activated(this, new EventArgs());
        }

        /// <summary>
        /// Sends the edit-field settings through CmdEditFieldProcess_Activated, which writes an
        /// EDITFIELD line.
        /// </summary>
        private void CmdCopyEditFieldTask_Activated(object sender, EventArgs e)
        {
            bCopyTask = true;
            CmdEditFieldProcess_Activated(this, new EventArgs());
        }

        /// <summary>
        /// Sends the copy-field settings through CmdCopyProcess_Activated, which writes a COPY
        /// line.
        /// </summary>
        private void CmdCopyCopyFieldTask_Activated(object sender, EventArgs e)
        {
            bCopyTask = true;
            CmdCopyProcess_Activated(this, new EventArgs());
        }

        /// <summary>
        /// Sends the delete settings through CmdAddDelete_DeleteField_Activated, which writes a
        /// DELETE line.
        /// </summary>
        private void CmdCopyDeleteTask_Activated(object sender, EventArgs e)
        {
            bCopyTask = true;
            CmdAddDelete_DeleteField_Activated(this, new EventArgs());
        }

        /// <summary>
        /// Sends the add settings through CmdAddDelete_AddField_Activated, which writes an ADD
        /// line.
        /// </summary>
        private void CmdCopyAddTask_Activated(object sender, EventArgs e)
        {
            bCopyTask = true;
            CmdAddDelete_AddField_Activated(this, new EventArgs());
        }
        #endregion

        #region "copy field events"
        /// <summary>
        /// The position label and box are visible only while the move option is on. Turning it off
        /// also empties the box, so switching it on again starts blank. CmdCopyProcess reads the
        /// box only while the option is on.
        /// </summary>
        private void CkCopyMoveField_Activated(object sender, EventArgs e)
        {
            if (ckCopyMoveField.State == NSCellStateValue.Off)
            {
                lbCopyPreservePosition.Hidden = true;
                txtCopyPreservePositionLocation.Hidden = true;
                txtCopyPreservePositionLocation.StringValue = "";
            }
            else
            {
                lbCopyPreservePosition.Hidden = false;
                txtCopyPreservePositionLocation.Hidden = false;
            }
        }
        #endregion

        #region " add/delete tools"
        /// <summary>
        /// The browse button shows only while batch delete is on. The path it picks lands in
        /// txtAddDeleteFieldData, and DeleteFieldBatch then receives it as the found-data argument.
        /// </summary>
        private void Ckbatchdelete_Activated(object sender, EventArgs e)
        {
            if (ckbatchdelete.State == NSCellStateValue.On)
            {
                cmdOpenbatch.Hidden = false;
            }
            else{
                cmdOpenbatch.Hidden = true;
            }
        }
        /// <summary>
        /// Builds the two five-slot field descriptions and the four-slot option array from the swap
        /// tab. It then exits to the task clipboard, exits to the task editor, or runs
        /// meedit60.Swap_Fields on a temp copy of the editor text.
        /// </summary>
        private void CmdSwapFieldsProcess_Activated(object sender, EventArgs e)
        {
            helpers l_helpers = new helpers();
            meedit60.meedit60 l_MEdit = l_helpers.CreateMEditObject();
            string sTempFile = l_helpers.GenerateTempFile();
            string sOutputfile = "";
            string[] field1 = new string[5];
            string[] field2 = new string[5];
            int[] lOption = new int[4];
            int lCount = 0;

            // Only the two field tags are required. Indicators, subfields and both find texts may
            // be empty.
            if (txtSwapFieldsOrigField.StringValue.Length == 0 || txtSwapFieldsModField.StringValue.Length == 0)
            {
                l_helpers.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            // field1 slots: [0] tag, [1] indicators, [2] subfields, [3] find text, [4] match flag.
            // The match flag is "0" when match-all is ticked and "1" otherwise.
            field1[0] = txtSwapFieldsOrigField.StringValue;
            field1[1] = txtSwapFieldsOrigIndicators.StringValue;
            field1[2] = txtSwapFieldsOrigSubfields.StringValue;
            field1[3] = txtSwapFieldOrigFind.StringValue;
            if (ckSwapMatchAll.State == NSCellStateValue.On)
            {
                field1[4] = "0";
            }
            else{
                field1[4] = "1";
            }

            // Empty source indicators become "**" only in field1. The task line below uses the raw
            // text box, so a stored task keeps the empty value and gets "**" again each time it
            // runs.
            if (string.IsNullOrEmpty(field1[1]))
            {
                field1[1] = "**";
            }

            // field2 has the same slot layout for the modified field. Its [4] holds the regex box
            // as the strings "true" or "false".
            field2[0] = txtSwapFieldsModField.StringValue;
            field2[1] = txtSwapFieldsModIndicators.StringValue;
            field2[2] = txtSwapFieldsModSubfields.StringValue;
            field2[3] = txtSwapFieldsModFind.StringValue;
            if (ckSwapFieldsModTreatAsRegEx.State == NSCellStateValue.On)
            {
                field2[4] = "true";
            }
            else{
                field2[4] = "false";
            }

            // lOption slots: [0] copy source, [1] add target, [2] sort, [3] one per swap. Each
            // slot is 0 or 1, except [1], which is 0, 1 or 2.
            lOption[0] = 0;
            lOption[1] = 0;
            lOption[2] = 0;
            lOption[3] = 0;

            if (ckSwapFieldsCopySource.State == NSCellStateValue.On)
            {
                lOption[0] = 1;
            }
            else{
                lOption[0] = 0;
            }

            // When both add boxes are ticked, the existing-field box is tested first, so [1]
            // becomes 1. The second box gives 2 only on its own.
            if (ckSwapFieldsAdd2ExistingField.State == NSCellStateValue.On)
            {
                lOption[1] = 1;
            }
            else if (ckSwapFieldsAdd2ECNew.State == NSCellStateValue.On)
            {
                lOption[1] = 2;
            }
            else{
                lOption[1] = 0;
            }

            if (ckSwapFieldsSortModField.State == NSCellStateValue.On)
            {
                lOption[2] = 1;
            }
            else{
                lOption[2] = 0;
            }

            if (ckSwapFieldsPOnePerSwap.State == NSCellStateValue.On)
            {
                lOption[3] = 1;
            }
            else{
                lOption[3] = 0;
            }

            // The regex and match-all boxes are encoded again as integers, 1/0 and 0/1, for the
            // task line. The live call receives them through field2[4] and field1[4] instead.
            int lRegEx;
            if (ckSwapFieldsModTreatAsRegEx.State == NSCellStateValue.On)
            {
                lRegEx = 1;
            }
            else{
                lRegEx = 0;
            }

            int swapMatch;
            if (ckSwapMatchAll.State == NSCellStateValue.On)
            {
                swapMatch = 0;
            }
            else{
                swapMatch = 1;
            }

            // The task line has 15 tab-separated columns. For source 100 and target 700 with
            // everything else empty and all boxes off, it is
            // "SWAP\t100\t\t\t\t700\t\t\t0\t0\t0\t\t0\t0\t1". The last column is 1 because
            // match-all is off.
            if (IsTask || bCopyTask)
            {
                string sValue = "SWAP" + "\t" +
                    txtSwapFieldsOrigField.StringValue + "\t" +
                    txtSwapFieldsOrigIndicators.StringValue + "\t" +
                    txtSwapFieldsOrigSubfields.StringValue + "\t" +
                    txtSwapFieldOrigFind.StringValue + "\t" +
                    txtSwapFieldsModField.StringValue + "\t" +
                    txtSwapFieldsModIndicators.StringValue + "\t" +
                    txtSwapFieldsModSubfields.StringValue + "\t" +
                    lOption[0].ToString() + "\t" +
                    lOption[1].ToString() + "\t" +
                    lOption[2].ToString() + "\t" +
                    txtSwapFieldsModFind.StringValue + "\t" +
                    lOption[3].ToString() + "\t" +
                    lRegEx.ToString() + "\t" + swapMatch.ToString();
                // bCopyTask is checked before IsTask, so a copy click made in task-edit mode still
                // goes to the clipboard and leaves the window open.
                if (bCopyTask)
                {
                    clsGlobal._TaskClipboard.CopyData(sValue);
                    bCopyTask = false;
                    l_helpers.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                }
                else
                {
                    // Saving back to the task editor closes this window, so each task-edit session
                    // saves one task.
                    TaskEditor_Window.SetTask(sValue, TaskIndex);
                    this.Close();
                }
                return; 
            }

            // The editor's encoding and log handle are copied onto the meedit60 object before the
            // run. SaveFile then writes the current editor text to the temp file that Swap_Fields
            // reads. Swap_Fields returns an output path and reports the change count through
            // lCount.
            l_MEdit.FileEncoding = MarcEditor_Window.EditorEncoding;
            l_MEdit.LogFileHandle = MarcEditor_Window.logfilehandler;
            MarcEditor_Window.SaveFile(sTempFile);
            sOutputfile = l_MEdit.Swap_Fields(ref sTempFile, ref field1, ref field2, ref lOption, out lCount);
            // Undo and the new text are registered only when something changed and an output path
            // came back. Otherwise the editor keeps its text.
            if (lCount > 0 && sOutputfile.Length > 0)
            {
                l_helpers.SetSpecialUndo(MarcEditor_Window, lCount, sTempFile, sOutputfile);    
            }
   
            // When messages are shown, the method returns here. During a hidden task run, the
            // count is appended instead. TaskStatusMessage uses +=, so results from several tasks
            // pile up in order.
            if (!SuppressMessages)
            {
                string sMessage = lCount.ToString() + " modifications were made.";
                l_helpers.MessageBox(this, sMessage, "Global Batch Process Complete");
                return;
            }

            // The appended block ends with a blank line, so each task's result reads as its own
            // paragraph.
            this.MarcEditor_Window.TaskStatusMessage += "Swap Field Results: " + lCount.ToString() + " modifications were made.\n\n";



        }

        /// <summary>
        /// Switching add-if-not-duplicate on clears the other add modes, match case, regular
        /// expressions and remove-duplicate data. That way none of them is sent with option 108.
        /// </summary>
        private void Ck_A_addifnotduplicate_Activated(object sender, EventArgs e)
        {
            if (ck_A_addifnotduplicate.State == NSCellStateValue.On)
            {
                ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                ckAddFieldIfPresent.State = NSCellStateValue.Off;
                ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Opens a .txt picker starting in the folder saved under the settings key "open", or on
        /// the Desktop when no folder is saved. A picked file fills the field-data box, and its
        /// folder plus a trailing separator is saved back. A null or empty result changes nothing.
        /// </summary>
        private void CmdOpenbatch_Activated(object sender, EventArgs e)
        {
            helpers l_helpers = new helpers();
            string sPath = "";
            cxmlini.GetSettings(l_helpers.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ref sPath);

            string sFilename = l_helpers.OpenDialog(this, "Select file to process", sPath, new string[]{"txt"}, true);
            if (!string.IsNullOrEmpty(sFilename))
            {
                txtAddDeleteFieldData.StringValue = sFilename;
                cxmlini.SaveSettings(l_helpers.XMLPath(), "settings", "open", System.IO.Path.GetDirectoryName(sFilename) + System.IO.Path.DirectorySeparatorChar);
            }
        }

        /// <summary>
        /// Each tab has its own Close button, and all of them just close this window.
        /// </summary>
        private void CmdAddDelete_Close_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CmdSwapFieldsClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region " Edit Subfields "

        /// <summary>
        /// Validates the field and subfield and works out the option codes. It then emits a
        /// SUBFIELD_REMOVE task line or runs Remove_Subfield or Remove_Subfield_Text on a temp copy
        /// of the editor text.
        /// </summary>
        private void CmdEditSubfieldsRemoveText_Activated(object sender, EventArgs e)
        {

            helpers l_helpers = new helpers();
            // This handler creates meedit60 directly with an empty string instead of using
            // helpers.CreateMEditObject. The log handle and encoding are assigned on the live path
            // below.
            meedit60.meedit60 l_MEdit = new meedit60.meedit60("");
            string sOutputfile = "";
            string sTempFile = "";
            string[] sData = new string[4];
            int[] lOption = new int[3];
            int lCount = 0;

            // Both the tag and the subfield are required, and a whitespace-only value passes
            // because nothing is trimmed here.
            if(txtEditSubfieldField.StringValue.Length == 0)
            {
				l_helpers.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            if (txtEditSubfieldSubfield.StringValue.Length == 0)
            {
                l_helpers.MessageBox(this, "Subfield cannot be left undefined.", "User Input Error");
				return;
            }

            // The trimmed copy is used only for the format check below. sData and the task line
            // take the raw text. For example, "$a " trims to "a".
            string sSubfield = txtEditSubfieldSubfield.StringValue;
            sSubfield = sSubfield.Trim(new char[] { '$', ' ' });

            string sField = txtEditSubfieldField.StringValue;

            // The single-code rule applies to every tag except LDR and numeric tags below 10;
            // Convert.ToInt32 runs only after IsNumeric succeeds. For 245, "ab" is rejected while
            // "a", "a[1]" and "a:b" pass. For 008, any text passes.
            if (!sField.ToLower().Equals("ldr") && (!l_helpers.IsNumeric(sField) || Convert.ToInt32(sField) >= 10))
            {
                if (sSubfield.Length > 1 && sSubfield.IndexOf("[") == -1 && sSubfield.IndexOf(":") == -1)
                {
                    l_helpers.MessageBox(this, "Subfield format is invalid. Field expects a single subfield code.", "User Input Error");
                    return;
                }
            }

            sData[1] = "".PadRight(2);
            sData[3] = "".PadRight(2);

            // The "=" prefix on the tag is the form every handler here passes to meedit60. The
            // same prefix is used in Add, Delete, Copy, Indicator and Subfield calls.
            sData[0] = "=" + txtEditSubfieldField.StringValue;
            sData[1] = txtEditSubfieldSubfield.StringValue;
            sData[2] = txtEditSubfieldFieldData.StringValue;

            // lOption[0] is 107 for delete subfield or 109 for invalid characters. Delete subfield
            // is tested first when both are ticked, and 0 means neither.
            if (ckEditSubfieldsDeleteSubfield.State == NSCellStateValue.On)
            {
                lOption[0] = 107;
            }
            else if (ck_SubfieldEdit_Delete_invalid_chars.State == NSCellStateValue.On)
            {
                lOption[0] = 109;
            }
            else{
                lOption[0] = 0;
            }

            // subfieldOpts is the code written into the task line. The duplicates box overrides
            // both: the live call gets 107 with lOption[2] = 1, and the task line gets 9, which
            // PopulateSubfieldRemove maps back to the duplicates box.
            int subfieldOpts = lOption[0];
            if (ckDeleteDuplicateSubfields.State == NSCellStateValue.On)
            {
                lOption[2] = 1;
                lOption[0] = 107;
                subfieldOpts = 9;
            }
            else{
                lOption[2] = 0;
            }

            // lOption[1] carries the text-compare mode. Match case is tested before regex here, so
            // with both ticked the comparison is binary.
            if (ckEditSubfieldsMatchCase.State == NSCellStateValue.On) {
                lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.binary);
            }
            else if (ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On)
            {
                lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.regex);
            }
            else{
                lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.text);
            }

            // The SUBFIELD_REMOVE line holds the tag, subfield and find text in their own columns.
            // The removal code and compare mode share the last column, joined by "|". An example
            // is "SUBFIELD_REMOVE\t245\ta\t\t107|" followed by the binary compare value.
            if (IsTask || bCopyTask)
            {
                string sValue = "SUBFIELD_REMOVE" + "\t" +
                                txtEditSubfieldField.StringValue + "\t" +
                                txtEditSubfieldSubfield.StringValue + "\t" +
                                txtEditSubfieldFieldData.StringValue + "\t" + 
                                subfieldOpts.ToString() + "|" + lOption[1].ToString();
                if (bCopyTask)
                {
                    clsGlobal._TaskClipboard.CopyData(sValue);
                    bCopyTask = false;
                    l_helpers.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                }
                else
                {
                    TaskEditor_Window.SetTask(sValue, TaskIndex);
                    this.Close();
                }
                return;
            }

            // The temp file is created only on the live path, after the task exits, so copying or
            // saving a task writes no files.
            sTempFile = l_helpers.GenerateTempFile();
            MarcEditor_Window.SaveFile(sTempFile);
            l_MEdit.LogFileHandle = pCaller.logfilehandler;
            l_MEdit.FileEncoding = MarcEditor_Window.EditorEncoding;

            // Code 107, which includes the duplicates mode, calls Remove_Subfield. Every other
            // code, 0 or 109, calls Remove_Subfield_Text. Both receive the full lOption array, so
            // the compare mode and duplicate flag travel with either call.
            if (lOption[0] == 107)
            {
                sOutputfile = l_MEdit.Remove_Subfield(ref sTempFile, ref sData, ref lOption, out lCount);   
            }
            else{
                sOutputfile = l_MEdit.Remove_Subfield_Text(ref sTempFile, ref sData, ref lOption, out lCount);
            }

            if (lCount > 0 && sOutputfile.Length > 0)
            {
                l_helpers.SetSpecialUndo(MarcEditor_Window, lCount, sTempFile, sOutputfile);
            }

			// The same message-or-status choice as the other handlers. The status text uses the
			// heading "Subfield Deletion Results".
			if (!SuppressMessages)
			{
				string sMessage = lCount.ToString() + " modifications were made.";
				l_helpers.MessageBox(this, sMessage, "Global Batch Process Complete");
				return;
			}

			this.MarcEditor_Window.TaskStatusMessage += "Subfield Deletion Results: " + lCount.ToString() + " modifications were made.\n\n";
		}

        /// <summary>
        /// Handles the replace button for subfield text. It picks the compare mode, exits to the
        /// task clipboard or task editor, then routes control fields and data fields to different
        /// meedit60 calls. The field and subfield checks come after the task branch, so they apply
        /// only to a live run.
        /// </summary>
        private void CmdEditSubfieldsReplaceText_Activated(object sender, EventArgs e)
        {

            helpers l_helpers = new helpers();
            meedit60.meedit60 l_MEdit = new meedit60.meedit60("");
            int lCount = 0;
            int[] lOption = new int[2];

            string sReplaceWith;
            // Regex is tested before match case here, the opposite order to the remove handler.
            // With both boxes ticked, this handler compares with regex.
            if (ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On)
            {
                l_MEdit.fixRegEx(txtEditSubfieldReplaceWith.StringValue);
                sReplaceWith = txtEditSubfieldReplaceWith.StringValue;
                lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.regex);
            }
            else if (ckEditSubfieldsMatchCase.State == NSCellStateValue.On)
            {
                sReplaceWith = txtEditSubfieldReplaceWith.StringValue;
                lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.binary);
            }
            else
            {
                sReplaceWith = txtEditSubfieldReplaceWith.StringValue;
                lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.text);
            }

			if (IsTask || bCopyTask)
			{
                // The task option takes the first ticked box in this order: new subfield only 102,
                // add if not present 101, move data 103. It stays 0 when none is ticked. The live
                // path below works out its own lOption[0], which also depends on the find text.
                int option = 0;
                if (ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On)
                {
                    option = 102;
                }
                else if (ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On)
                {
                    option = 101;
                }
                else if (ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On)
                {
                    option = 103;
                }

				// The SUBFIELD_EDIT line holds the tag, subfield, find and replace text in their
				// own columns. The option and compare mode share the last column, joined by "|".
				// PopulateSubfieldReplace receives them as iSpecial and lOption.
				string sValue = "SUBFIELD_EDIT" + "\t" +
								txtEditSubfieldField.StringValue + "\t" +
								txtEditSubfieldSubfield.StringValue + "\t" +
								txtEditSubfieldFieldData.StringValue + "\t" +
								txtEditSubfieldReplaceWith.StringValue + "\t" +
				                option.ToString() + "|" +
								lOption[1].ToString();
				if (bCopyTask)
				{
					clsGlobal._TaskClipboard.CopyData(sValue);
					bCopyTask = false;
					l_helpers.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
				}
				else
				{
					TaskEditor_Window.SetTask(sValue, TaskIndex);
					this.Close();
				}
					return;
			}

            l_MEdit.FileEncoding = MarcEditor_Window.EditorEncoding;
            l_MEdit.LogFileHandle = MarcEditor_Window.logfilehandler;

            // These checks trim the text, so whitespace alone counts as empty here. The remove
            // handler does not trim.
            if (txtEditSubfieldField.StringValue.Trim().Length == 0)
            {
                l_helpers.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            if (txtEditSubfieldSubfield.StringValue.Trim().Length == 0)
            {
                l_helpers.MessageBox(this, "Subfield cannot be left blank.", "User Input Error");
                return;
            }


            // LDR in any case, or a numeric tag below 10, takes the control-field route. For those
            // tags, the subfield box holds a position. So "008" goes through Edit_ControlField or
            // Advanced_Edit, while "245" falls through to the subfield route.
            if (l_helpers.IsNumeric(txtEditSubfieldField.StringValue) || txtEditSubfieldField.StringValue.ToLower() == "ldr")
            {
                if (txtEditSubfieldField.StringValue.ToLower() == "ldr" || Convert.ToInt32(txtEditSubfieldField.StringValue) < 10)
                {
                    string sTempFile = l_helpers.GenerateTempFile();
                    string sOutputFile = "";
                    string[] sControlData = new string[4];

                    MarcEditor_Window.SaveFile(sTempFile);
                    sControlData[0] = "=" + txtEditSubfieldField.StringValue;
                    sControlData[1] = txtEditSubfieldSubfield.StringValue;
                    sControlData[2] = txtEditSubfieldFieldData.StringValue;
                    sControlData[3] = txtEditSubfieldReplaceWith.StringValue;
                    // Only the replacement passes through fixRegEx, and only when regex is ticked.
                    // The find text goes to meedit60 as typed.
                    if (ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On)
                    {
                        sControlData[3] = l_MEdit.fixRegEx(sControlData[3]);
                    }

                    // Move data sends lOption with [0] = 103 to Advanced_Edit. Otherwise
                    // Edit_ControlField is called without the option array, so the compare mode is
                    // not passed on this route.
                    if (ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On)
                    {
                        lOption[0] = 103;
                        sOutputFile = l_MEdit.Advanced_Edit(ref sTempFile, ref sControlData, ref lOption, out lCount);
                    }
                    else
                    {
                        sOutputFile = l_MEdit.Edit_ControlField(ref sTempFile, ref sControlData, out lCount);
                    }
                    if (lCount > 0 && sOutputFile.Length > 0)
                    {
                        l_helpers.SetSpecialUndo(MarcEditor_Window, lCount, sTempFile, sOutputFile);
                    }

					// The control-field route always returns here, whether it showed a message or
					// appended status, so the subfield route below never runs for control fields.
					if (!SuppressMessages)
					{
						string sMessage = lCount.ToString() + " modifications were made.";
						l_helpers.MessageBox(this, sMessage, "Global Batch Process Complete");
						return;
					}

					this.MarcEditor_Window.TaskStatusMessage += "Subfield Edit Results: " + lCount.ToString() + " modifications were made.\n\n";
                    return;
                }
            }

            // With find text present, new-only becomes 102 and add-if-missing becomes 101, unless
            // the text starts with "^c" in either case, which gives 0. For example, "^cabc" with
            // new-only ticked gives 0 and "abc" gives 102. With no find text, the boxes map
            // straight to 102 and 101.
            if (txtEditSubfieldFieldData.StringValue.Length > 0)
            {
                if (ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On)
                {
                    if (txtEditSubfieldFieldData.StringValue.Substring(0, 2).ToLower() != "^c")
                    {
                        lOption[0] = 102;
                    }
                    else
                    {
                        lOption[0] = 0;
                    }
                }
                else if (ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On)
                {
                    if (txtEditSubfieldFieldData.StringValue.Substring(0, 2).ToLower() != "^c")
                    {
                        lOption[0] = 101;
                    }
                    else
                    {
                        lOption[0] = 0;
                    }
                }
                else
                {
                    lOption[0] = 0;
                }
            }
            else if (ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On)
            {
                lOption[0] = 102;
            }
            else if (ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On)
            {
                lOption[0] = 101;
            }
            else
            {
                lOption[0] = 0;
            }

            // "$" is removed from the text box itself, not a copy, so the user sees the cleaned
            // value. Every "$" goes, so "$a" becomes "a".
            if (txtEditSubfieldSubfield.StringValue.IndexOf("$") != -1)
            {
                txtEditSubfieldSubfield.StringValue = txtEditSubfieldSubfield.StringValue.Replace("$", "");
            }

            // sData slots: [0] "=" plus the tag, [1] subfield code, [2] find text, [3]
            // replacement. This matches sControlData on the control-field route.
            string[] sData = new string[4];
            sData[0] = "=" + txtEditSubfieldField.StringValue;
            sData[1] = txtEditSubfieldSubfield.StringValue;
            sData[2] = txtEditSubfieldFieldData.StringValue;
            sData[3] = txtEditSubfieldReplaceWith.StringValue;
            if (ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On)
            {
                sData[3] = l_MEdit.fixRegEx(sData[3]);
            }

            string sTempFile1 = "";
            string sOutput1 = "";

            sTempFile1 = l_helpers.GenerateTempFile();
            MarcEditor_Window.SaveFile(sTempFile1);

            // Move data overrides whatever code was chosen above with 103 and switches the call to
            // Advanced_Edit. Edit_Subfield gets the 0, 101 or 102 worked out earlier.
            if (ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On)
            {
                lOption[0] = 103;
                sOutput1 = l_MEdit.Advanced_Edit(ref sTempFile1, ref sData, ref lOption, out lCount);
            }
            else
            {
                sOutput1 = l_MEdit.Edit_Subfield(ref sTempFile1, ref sData, ref lOption, out lCount);
            }


            if (sOutput1.Length > 0 && lCount > 0)
            {
                l_helpers.SetSpecialUndo(MarcEditor_Window, lCount, sTempFile1, sOutput1);
            }

			if (!SuppressMessages)
			{
				string sMessage = lCount.ToString() + " modifications were made.";
				l_helpers.MessageBox(this, sMessage, "Global Batch Process Complete");
				return;
			}

			this.MarcEditor_Window.TaskStatusMessage += "Subfield Edit Results: " + lCount.ToString() + " modifications were made.\n\n";
        }

        /// <summary>
        /// Relabels the subfield box when the subfield entry is committed. LDR in any case or a
        /// numeric tag below 10 shows "Position:", and any other tag shows "Subfield:". For
        /// example, "008" gives Position and "650" gives Subfield.
        /// </summary>
        private void TxtEditSubfieldSubfield_Activated(object sender, EventArgs e)
        {
            helpers l_helpers = new helpers();
            if (l_helpers.IsNumeric(this.txtEditSubfieldField.StringValue))
            {
                if (Convert.ToInt32(this.txtEditSubfieldField.StringValue) < 10)
                {
                    this.lbEditSubfieldSubfield.StringValue = "Position:";
                }
                else
                {
                    this.lbEditSubfieldSubfield.StringValue = "Subfield:";
                }
            }
            else
            {
                if (this.txtEditSubfieldField.StringValue.ToLower() == "ldr")
                {
                    this.lbEditSubfieldSubfield.StringValue = "Position:";
                }
                else
                {
                    this.lbEditSubfieldSubfield.StringValue = "Subfield:";
                }
            }
        }

        private void CmdEditSubfieldsClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region " Edit_Indicators "

        /// <summary>
        /// Emits an INDICATOR task line or runs Change_Indicators on a temp copy of the editor
        /// text. Unlike the other handlers, it reports a zero count with its own message.
        /// </summary>
        private void CmdEditIndicatorsProcess_Activated(object sender, EventArgs e)
        {

            helpers l_helpers = new helpers();
            meedit60.meedit60 l_MEdit = l_helpers.CreateMEditObject();
            string sOutputfile = "";
            string sTempFile = "";
            string[] sData = new string[4];
            int lCount = 0;

            // Only the tag is required, and whitespace-only tags are rejected. Empty indicator,
            // find and replacement values are passed on as they are.
            if (txtEditIndicatorsField.StringValue.Trim().Length == 0)
            {
                l_helpers.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            sData[1] = "".PadRight(2);
            sData[3] = "".PadRight(2);

            // sData slots: [0] "=" plus the tag, [1] indicator text to match, [2] find text, [3]
            // replacement indicators.
            sData[0] = "=" + txtEditIndicatorsField.StringValue;
            sData[1] = txtEditIndicatorsIndicator.StringValue;
            sData[2] = txtEditIndicatorsFieldData.StringValue;
            sData[3] = txtEditIndicatorsReplaceIndicators.StringValue;

            if (IsTask || bCopyTask)
            {
                // The INDICATOR line has five columns: tag, indicators, find text and replacement.
                // PopulateIndicator takes them back in that order as sField, Ind1, sFind and Ind2.
                string sValue = "INDICATOR" + "\t" +
                    txtEditIndicatorsField.StringValue + "\t" +
                    txtEditIndicatorsIndicator.StringValue + "\t" +
                    txtEditIndicatorsFieldData.StringValue + "\t" +
                    txtEditIndicatorsReplaceIndicators.StringValue;
                if (bCopyTask)
                {
                    clsGlobal._TaskClipboard.CopyData(sValue);
                    bCopyTask = false;
                    l_helpers.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                }
                else
                {
                    TaskEditor_Window.SetTask(sValue, TaskIndex);
                    this.Close();
                }
                return;
            }

            sTempFile = l_helpers.GenerateTempFile();
            MarcEditor_Window.SaveFile(sTempFile);
            l_MEdit.LogFileHandle = pCaller.logfilehandler;
            l_MEdit.FileEncoding = this.MarcEditor_Window.EditorEncoding;


            // Change_Indicators takes no option array, so there is no compare mode or regex choice
            // on this tab.
            sOutputfile = l_MEdit.Change_Indicators(ref sTempFile, ref sData, out lCount);
            if (lCount > 0 && sOutputfile.Length > 0)
            {
                l_helpers.SetSpecialUndo(MarcEditor_Window, lCount, sTempFile, sOutputfile);
            }

            // Both branches show a message and return when messages are allowed. When suppressed,
            // they append a status line and fall through to the end of the method.
            if (lCount > 0)
            {
                if (!this.SuppressMessages)
                {
                    string sMessage = lCount.ToString() + " modifications were made.";
                    l_helpers.MessageBox(this, sMessage, "Global Edit Process Complete");
                    return;
                }
                else
                {
                    this.MarcEditor_Window.TaskStatusMessage += "Edit Indicator Results: " + lCount.ToString() + " modifications were made.\n\n";
                }
            }
            else
            {
                if (!this.SuppressMessages)
                {
                    l_helpers.MessageBox(this, "No modifications were made.", "Global Edit Process Complete");
                    return;
                }
                else
                {
                    this.MarcEditor_Window.TaskStatusMessage += "Edit Indicator Results: No modifications were made.\n\n";
                }
            }
           

        }

        private void CmdEditIndicatorsClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region " Edit Field "
        /// <summary>
        /// Match case and regex are kept exclusive on the Edit Field tab.
        /// CkEditFieldUseRegularExpression_Activated does the reverse, and each handler acts only
        /// when its own box is turned on.
        /// </summary>
        private void CkEditFieldMatchCase_Activated(object sender, EventArgs e)
        {
            if (ckEditFieldMatchCase.State == NSCellStateValue.On)
            {
                ckEditFieldUseRegularExpression.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Validates the tag and the optional position and reduces the two checkboxes to one option
        /// value. It then exits to the task clipboard or task editor, or runs Edit_Field and cleans
        /// up the temp files.
        /// </summary>
        private void CmdEditFieldProcess_Activated(object sender, EventArgs e)
        {
            helpers l_helpers = new helpers();
            string sTempFile = "";
            string sOutputfile = "";
            string sField = "";
            int lCount = 0;
            int lOption = 0;
            meedit60.meedit60 l_MEdit = l_helpers.CreateMEditObject();

            if (txtEditFieldField.StringValue.Length == 0)
            {
                l_helpers.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            // A non-blank position must contain ":", and only the colon's presence is checked.
            // "1:4" passes, "14" is rejected, and an empty box skips the check.
            if (txtEditFieldPosition.StringValue.Trim().Length > 0)
            {
                if (txtEditFieldPosition.StringValue.IndexOf(":") == -1)
                {
                    l_helpers.MessageBox(this, "Position Format is incorrect.  Must be: startPosition:#ofBytes.  \nExample: 1:4", "User Input Error");
                    return;
                }
            }

            // lOption is 0 for match case, 1 for case-insensitive and 2 for regex, and regex
            // overrides the case setting. PopulateEditField maps the same three values back to the
            // boxes.
            if (ckEditFieldMatchCase.State == NSCellStateValue.On)
            {
                lOption = 0;
            }
            else
            {
                lOption = 1;
            }

            if (ckEditFieldUseRegularExpression.State == NSCellStateValue.On)
            {
                lOption = 2;
            }

            sField = txtEditFieldField.StringValue;

            if (IsTask || bCopyTask)
            {
                // In the EDITFIELD line the option comes between find and replace, with the
                // position last. This differs from the parameter order of PopulateEditField, which
                // is field, find, replace, position, option.
                string sValue = "EDITFIELD" + "\t" + 
                   txtEditFieldField.StringValue + "\t" +
                   txtEditFieldFind.StringValue + "\t" +
                   lOption.ToString() + "\t" +
                   txtEditFieldReplace.StringValue + "\t" +
                   txtEditFieldPosition.StringValue;
                if (bCopyTask)
                {
                    clsGlobal._TaskClipboard.CopyData(sValue);
                    bCopyTask = false;
                    l_helpers.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                }
                else
                {
                    TaskEditor_Window.SetTask(sValue, TaskIndex);
                    this.Close();
                }
                return;
            }

            string sFind = txtEditFieldFind.StringValue;
            string sReplace = txtEditFieldReplace.StringValue;

            sTempFile = l_helpers.GenerateTempFile();
            MarcEditor_Window.SaveFile(sTempFile);
            // This handler reads the encoding from MarcEditor_Window.pEncoding.
            l_MEdit.FileEncoding = MarcEditor_Window.pEncoding;
            l_MEdit.LogFileHandle = MarcEditor_Window.logfilehandler;

            // A position is attached with "|" only for numeric tags below 10 or LDR in any case.
            // For example, 008 with "1:4" becomes "008|1:4", while 245 stays "245". An empty
            // position still adds the bar, as in "008|".
            if (l_helpers.IsNumeric(sField))
            {
                if (Convert.ToInt32(sField) < 10)
                {
                    sField = sField + "|" + txtEditFieldPosition.StringValue;
                }
            }
            else if (sField.ToLower() == "ldr")
            {
                sField = sField + "|" + txtEditFieldPosition.StringValue;
            }
            sOutputfile = l_MEdit.Edit_Field(ref sTempFile, ref sField, ref sFind, ref sReplace, lOption, out lCount);

            // When something changed, both files go to SetSpecialUndo. When an output file exists
            // but nothing changed, both temp files are deleted. When no output path came back,
            // only the input temp file is deleted.
            if (lCount > 0 && sOutputfile.Length > 0)
            {
                l_helpers.SetSpecialUndo(MarcEditor_Window, lCount, sTempFile, sOutputfile);
            }
            else if (sOutputfile.Length > 0)
            {
                System.IO.File.Delete(sOutputfile);
                System.IO.File.Delete(sTempFile);
            }
            else
            {
                System.IO.File.Delete(sTempFile);
            }

			if (!SuppressMessages)
			{
				string sMessage = lCount.ToString() + " modifications where made.";
				l_helpers.MessageBox(this, sMessage, "Global Batch Process Complete");
				return;
			}

			// The status block repeats the field, find and replace values, so a run of several
			// tasks can be told apart in TaskStatusMessage.
			this.MarcEditor_Window.TaskStatusMessage += "Edit Field Results:" + Environment.NewLine +
													   "Field: " + txtEditFieldField.StringValue + Environment.NewLine +
													   "Find: " + txtEditFieldFind.StringValue + Environment.NewLine +
													   "Replace: " + txtEditFieldReplace.StringValue + Environment.NewLine +
													   "Results: " + lCount.ToString() + " modifications where made.\n\n";
		}

        private void CmdEditFieldClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Turning regex on clears match case, and turning it off changes nothing, so both boxes
        /// can end up off together.
        /// </summary>
        private void CkEditFieldUseRegularExpression_Activated(object sender, EventArgs e)
        {
            if (ckEditFieldUseRegularExpression.State == NSCellStateValue.On)
            {
                ckEditFieldMatchCase.State = NSCellStateValue.Off;
            }
        }

        #endregion

        #region " CopyField "

        /// <summary>
        /// The field-data box is shown only while regex is ticked. Unticking empties it, so
        /// sData[4] and the task line carry "".
        /// </summary>
        private void CkCopyUseRegularExpressions_Activated(object sender, EventArgs e)
        {
            if (ckCopyUseRegularExpressions.State == NSCellStateValue.On)
            {
                lbCopyFieldFieldData.Hidden = false;
                txtCopyFieldData.Hidden = false;
            }
            else
            {
                lbCopyFieldFieldData.Hidden = true;
                txtCopyFieldData.Hidden = true;
                txtCopyFieldData.StringValue = "";
            }
        }

        /// <summary>
        /// Packs source, destination and flags into a six-slot string array and passes the find
        /// text separately. It then emits a COPY task line or runs Copy_Fields on a temp copy of
        /// the editor text.
        /// </summary>
        private void CmdCopyProcess_Activated(object sender, EventArgs e)
        {
            helpers l_helpers = new helpers();
            meedit60.meedit60 l_MEdit = l_helpers.CreateMEditObject();
            string sTempFile = "";
            string sOutputfile = "";
            string sFind = "";
            string[] sData = new string[6];
            int lCount = 0;


            // Both tags must be non-empty, but no trimming is done, so a single space passes.
            if (txtCopySource.StringValue == "" || txtCopyDestination.StringValue == "")
            {
                l_helpers.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            // sData slots: [0] "=" plus the source, [1] "=" plus the destination, [2]
            // delete-source flag, [3] regex flag, [4] regex data, [5] move setting. Slot [5] is
            // "true:" plus the position, so a position of 2 gives "true:2", or "" when move is
            // off.
            sData[0] = "=" + txtCopySource.StringValue;
            sData[1] = "=" + txtCopyDestination.StringValue;
            if (ckCopyDeleteSource.State == NSCellStateValue.On)
            {
                sData[2] = "true";
            }
            else
            {
                sData[2] = "false";
            }
            if (ckCopyUseRegularExpressions.State == NSCellStateValue.On)
            {
                sData[3] = "true";
                sData[4] = txtCopyFieldData.StringValue;
            }
            else
            {
                sData[3] = "false";
                sData[4] = "";
            }
            if (ckCopyMoveField.State == NSCellStateValue.On)
            {
                sData[5] = "true" + ":" + txtCopyPreservePositionLocation.StringValue;
            }
            else
            {
                sData[5] = "";
            }
            sFind = txtCopyFindInField.StringValue;

            if (IsTask || bCopyTask)
            {
                // The COPY line has eight columns: source, destination, delete flag, find,
                // field-data box, regex flag and the move setting. PopulateCopy's parameters
                // follow the same order. The field-data box is written raw, while sData[4] would
                // be empty when regex is off.
                string sValue = "COPY" + "\t" +
                    txtCopySource.StringValue + "\t" +
                    txtCopyDestination.StringValue + "\t" +
                    sData[2] + "\t" +
                    txtCopyFindInField.StringValue + "\t" +
                    txtCopyFieldData.StringValue + "\t" +
                    sData[3] + "\t" + sData[5];
                if (bCopyTask)
                {
                    clsGlobal._TaskClipboard.CopyData(sValue);
                    bCopyTask = false;
                    l_helpers.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                }
                else
                {
                    TaskEditor_Window.SetTask(sValue, TaskIndex);
                    this.Close();
                }
                return;
            }

            sTempFile = l_helpers.GenerateTempFile();

            MarcEditor_Window.SaveFile(sTempFile);
            l_MEdit.LogFileHandle = pCaller.logfilehandler;
            l_MEdit.FileEncoding = MarcEditor_Window.EditorEncoding;

            // Copy_Fields receives sFind separately from sData. It returns the output path and
            // reports the count through lCount.
            sOutputfile = l_MEdit.Copy_Fields(ref sTempFile, ref sData, ref sFind, out lCount);
            if (lCount > 0 && sOutputfile.Length > 0)
            {
                l_helpers.SetSpecialUndo(this.MarcEditor_Window, lCount, sTempFile, sOutputfile);
            }

			if (!SuppressMessages)
			{
                string sMessage = lCount.ToString() + " fields were copied.";
				l_helpers.MessageBox(this, sMessage, "Batch Process Completed");
				return;
			}

			this.MarcEditor_Window.TaskStatusMessage += "Copy Field Results:" + Environment.NewLine +
													   "Results: " + lCount.ToString() + " fields were modified.\n\n";
        }

        private void CmdCopyClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        #region " Add_Delete "
        /// <summary>
        /// Turning remove-if-not-matching on clears every add mode, remove-duplicates and
        /// invalid-character deletion, so that only this delete filter is sent.
        /// </summary>
        private void CkAddDeleteRemoveIfDataDoesNotMatch_Activated(object sender, EventArgs e)
        {
            if (ckAddDeleteRemoveIfDataDoesNotMatch.State == NSCellStateValue.On)
            {
                ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                ckAddFieldIfPresent.State = NSCellStateValue.Off;
                ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
                ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Turning remove-duplicates on clears the conflicting options and shows the extra box
        /// labelled "Keep What". Text typed there is joined to the delete data after
        /// "{me_dedup_option}". Turning it off leaves the box visible.
        /// </summary>
        private void CkAddDeleteRemoveDuplicateData_Activated(object sender, EventArgs e)
        {
            if (ckAddDeleteRemoveDuplicateData.State == NSCellStateValue.On)
            {
                ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                ckAddFieldIfPresent.State = NSCellStateValue.Off;
                ckAddDeleteRemoveIfDataDoesNotMatch.State = NSCellStateValue.Off;
                ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
                lbAddDeleteFindWhat.Hidden = false;
                lbAddDeleteFindWhat.StringValue = "Keep What";
                lbAddDeleteFindWhat.Enabled = true;
                txtAddDeleteIfPresent.Enabled = true;
                txtAddDeleteIfPresent.Hidden = false;
            }
        }

        /// <summary>
        /// Turning regex on clears the insert and add-if-missing modes, match case and
        /// invalid-character deletion. It leaves add-if-present alone, so that option can use a
        /// regex.
        /// </summary>
        private void CkAddDeleteUseRegularExpressions_Activated(object sender, EventArgs e)
        {
            if (ckAddDeleteUseRegularExpressions.State == NSCellStateValue.On)
            {
                ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Add-if-present shows the same extra box under "Find What:". Its text goes to AddField as
        /// sPresent and to the last column of the ADD task line. Turning the option off hides and
        /// empties the box.
        /// </summary>
        private void CkAddFieldIfPresent_Activated(object sender, EventArgs e)
        {
            if (ckAddFieldIfPresent.State == NSCellStateValue.On)
            {
                ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
                ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
                lbAddDeleteFindWhat.Hidden = false;
                lbAddDeleteFindWhat.StringValue = "Find What:";
                lbAddDeleteFindWhat.Enabled = true;
                txtAddDeleteIfPresent.Enabled = true;
                txtAddDeleteIfPresent.Hidden = false;
            }
            else
            {
                lbAddDeleteFindWhat.Hidden = true;
                txtAddDeleteIfPresent.Hidden = true;
                txtAddDeleteIfPresent.StringValue = "";
            }
        }

        /// <summary>
        /// Turning add-if-not-present on clears the other add modes, both compare options,
        /// remove-duplicates and invalid-character deletion.
        /// </summary>
        private void CkAddDeleteAddIfNotPresent_Activated(object sender, EventArgs e){
        
            if (ckAddDeleteAddIfNotPresent.State == NSCellStateValue.On){
                ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                ckAddFieldIfPresent.State = NSCellStateValue.Off;
                ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
                ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Insert-last and insert-before clear each other and the other exclusive add options.
        /// Match case and add-if-present are left as they are.
        /// </summary>
        private void CkAddDeleteInsertLast_Activated(object sender, EventArgs e)
        {
            if (ckAddDeleteInsertLast.State == NSCellStateValue.On)
            {
                ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
                ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
            }

        }

        private void CkAddDeleteInsertBefore_Activated(object sender, EventArgs e)
        {
            if (ckAddDeleteInsertBefore.State == NSCellStateValue.On)
            {
                ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
                ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
            }

        }

        /// <summary>
        /// Picks one add-mode code and builds the "=tag  data" line. It then emits an ADD task line
        /// or runs AddField with or without the if-present text, deleting unneeded temp files
        /// afterwards.
        /// </summary>
        private void CmdAddDelete_AddField_Activated(object sender, EventArgs e)
        {
            helpers l_helpers = new helpers();
            string sTempFile = "";
            string sOutputfile = "";
            int lCount = 0;
            int lOption = 0;
			meedit60.meedit60 l_MEdit = new meedit60.meedit60("");

			// Both the tag and the field data must contain something other than whitespace.
			if (cmdAddDeleteField.StringValue.Trim().Length == 0)
            {
                l_helpers.MessageBox(this, "Field cannot be left undefined", "User Input Error");
                return;
            }

            if (txtAddDeleteFieldData.StringValue.Trim().Length == 0)
            {
                l_helpers.MessageBox(this, "Field data cannot be left undefined..", "User Input Error");
                return;
            }

            string sField;
            // The first ticked mode wins, tested in this order: insert before 100, add if not
            // present 101, add if not duplicate 108, insert last 105, add if present 106. With
            // none ticked, the code is 0.
            if (ckAddDeleteInsertBefore.State == NSCellStateValue.On)
            {
                lOption = 100;
            }
            else if (ckAddDeleteAddIfNotPresent.State == NSCellStateValue.On)
            {
                lOption = 101;
            }
            else if (ck_A_addifnotduplicate.State == NSCellStateValue.On)
            {
                lOption = 108;
            }
            else if (ckAddDeleteInsertLast.State == NSCellStateValue.On)
            {
                lOption = 105;
            }
            else if (ckAddFieldIfPresent.State == NSCellStateValue.On)
            {
                lOption = 106;
                // With regex ticked, the if-present text is wrapped in slashes in the text box
                // itself, so "abc" becomes "/abc/". PopulateAddDelete recognises that
                // slash-wrapped form and re-ticks regex when it loads the task.
                if (ckAddDeleteUseRegularExpressions.State == NSCellStateValue.On)
                {
                    txtAddDeleteIfPresent.StringValue = "/" + txtAddDeleteIfPresent.StringValue + "/";
                }
            }
            // Tag and data are joined with two spaces after the "=" prefix. For example, tag 500
            // and data "$aNote" give "=500  $aNote".
            sField = "=" + cmdAddDeleteField.StringValue + "  " + txtAddDeleteFieldData.StringValue;

            if (IsTask || bCopyTask)
            {
                // The ADD line has five columns: tag, data, option code and if-present text.
                // PopulateAddDelete reads the if-present text back through its bDup parameter when
                // the code is 106.
                string sValue = "ADD" + "\t" +
                    cmdAddDeleteField.StringValue + "\t" +
                    txtAddDeleteFieldData.StringValue + "\t" +
                    lOption.ToString() + "\t" +
                    txtAddDeleteIfPresent.StringValue;
                if (bCopyTask)
                {
                    clsGlobal._TaskClipboard.CopyData(sValue);
                    bCopyTask = false;
                    l_helpers.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                }
                else
                {
                    TaskEditor_Window.SetTask(sValue, TaskIndex);
                    this.Close();
                }
                return;
            }

            sTempFile = l_helpers.GenerateTempFile();
            MarcEditor_Window.SaveFile(sTempFile);
            l_MEdit.LogFileHandle = pCaller.logfilehandler; 
            l_MEdit.FileEncoding = pCaller.pEncoding;

            string sPresent;
            // Whitespace-only if-present text counts as absent and selects the AddField overload
            // without sPresent.
            if (txtAddDeleteIfPresent.StringValue.Trim().Length > 0)
            {
                sPresent = txtAddDeleteIfPresent.StringValue;
                sOutputfile = l_MEdit.AddField(ref sTempFile, ref sField, lOption, sPresent, out lCount);
            }
            else
            {
                sOutputfile = l_MEdit.AddField(ref sTempFile, ref sField, lOption, out lCount);
            }

            if (lCount > 0 && sOutputfile.Length > 0)
            {
                l_helpers.SetSpecialUndo(MarcEditor_Window, lCount, sTempFile, sOutputfile);
            }
            else if (sOutputfile.Length > 0)
            {
                System.IO.File.Delete(sOutputfile);
                System.IO.File.Delete(sTempFile);
            }
            else
            {
                System.IO.File.Delete(sTempFile);
            }

			if (!SuppressMessages)
			{
				string sMessage = lCount.ToString() + " fields were added.";
				l_helpers.MessageBox(this, sMessage, "Batch Process Completed");
				return;
			}

			this.MarcEditor_Window.TaskStatusMessage += "Add Field Results:" + Environment.NewLine +
													   "Field: " + cmdAddDeleteField.StringValue + Environment.NewLine +
													   "Field Data: " + txtAddDeleteFieldData.StringValue + Environment.NewLine +
													   "Results: " + lCount.ToString() + " fields were added.\n\n";
        }

        /// <summary>
        /// Reduces the delete tab to a compare mode, the found data and five "true"/"false" flags.
        /// It then emits a DELETE task line or calls DeleteField or DeleteFieldBatch. All exits go
        /// through the if/else instead of early returns.
        /// </summary>
        private void CmdAddDelete_DeleteField_Activated(object sender, EventArgs e)
        {

            helpers l_helpers = new helpers();
            string sTempfile = "";
            string sOutputfile = "";
            string sField = "";
            int lCount = 0;
            int lTextOption = 0;
            meedit60.meedit60 l_MEdit = l_helpers.CreateMEditObject();

            // Only the tag is checked. Empty found data is passed through, and what meedit60 does
            // with it is decided there.
            if (this.cmdAddDeleteField.StringValue.Length == 0)
            {
                l_helpers.MessageBox(this, "Field cannot be left undefined", "User Input Error");
                return;
            }
            // Match case is tested before regex, so with both boxes ticked the comparison is
            // binary.
            if (ckAddDeleteMatchCase.State == NSCellStateValue.On)
            {
                lTextOption = Convert.ToInt32(meedit60.meedit60.TextCompare.binary);
            }
            else if (ckAddDeleteUseRegularExpressions.State == NSCellStateValue.On)
            {
                lTextOption = Convert.ToInt32(meedit60.meedit60.TextCompare.regex);
            }
            else
            {
                lTextOption = Convert.ToInt32(meedit60.meedit60.TextCompare.text);
            }
            string  sFoundData = this.txtAddDeleteFieldData.StringValue;
            sField = "=" + this.cmdAddDeleteField.StringValue;
            // Flags 1 to 5 hold remove-duplicates, remove-if-not-matching, batch, invalid
            // characters and by-position as strings. All five go into the task line. The live
            // DeleteField call receives only the first two, as the booleans set below.
            string lOption1 = "false";
            string lOption2 = "false";
            string lOption3 = "false";
            string lOption4 = "false";

            if(ckAddDeleteRemoveDuplicateData.State == NSCellStateValue.On)
            {
                lOption1 = "true";
            }
            if(ckAddDeleteRemoveIfDataDoesNotMatch.State == NSCellStateValue.On)
            {
                lOption2 = "true";              
            }                

            string lOption5 = "false";
            if(ckDeleteByFieldPosition.State == NSCellStateValue.On)
            {       
                lOption5 = "true";
            }
                
            if(ckbatchdelete.State == NSCellStateValue.On)
            {
                lOption3 = "true";          
            }
                
            if(ck_DeleteField_delete_invalid_chars.State == NSCellStateValue.On)
            {
                lOption4 = "true";            
            }
                
            
            // A non-empty Keep/Find box is joined to the found data with the marker, so "abc" and
            // "x" give "abc{me_dedup_option}x". PopulateAddDelete splits on the same marker. The
            // joined value is also what the live call receives.
            if(!(this.txtAddDeleteIfPresent.StringValue.Length == 0))
            {
                sFoundData = sFoundData + "{me_dedup_option}" + this.txtAddDeleteIfPresent.StringValue;
            }
            if(IsTask || bCopyTask)
            {
                // The DELETE line's flag columns are ordered remove-duplicates,
                // remove-if-not-matching, batch, by-position, invalid characters. This matches the
                // bDup, bRemove, bBatch, byPosition and byInvalidChar parameters of
                // PopulateAddDelete.
                string sValue = "DELETE" + "\t" +
                    this.cmdAddDeleteField.StringValue + "\t" +
                    sFoundData + "\t" +
                    lTextOption.ToString() + "\t" +
                    lOption1 + "\t" + 
                    lOption2 + "\t" +
                    lOption3 + "\t" +
                    lOption5 + "\t" + lOption4;
                if (bCopyTask)
                {
                    clsGlobal._TaskClipboard.CopyData(sValue);
                    bCopyTask = false;
                    l_helpers.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                }
                else
                {
                    TaskEditor_Window.SetTask(sValue, TaskIndex);
                    this.Close();
                }
            }
            else
            {
                sTempfile = l_helpers.GenerateTempFile();

                this.MarcEditor_Window.SaveFile(sTempfile);
                l_MEdit.LogFileHandle = pCaller.logfilehandler;
                l_MEdit.FileEncoding = pCaller.pEncoding;               

                bool bRemoveDuplicates = false;
                bool bRemove = false;
                
                if(ckAddDeleteRemoveDuplicateData.State == NSCellStateValue.On){
                    bRemoveDuplicates = true;
                }

                if(ckAddDeleteRemoveIfDataDoesNotMatch.State == NSCellStateValue.On){
                    bRemove = true;
                }

                // With batch delete off, DeleteField gets the duplicate and mismatch booleans.
                // With it on, DeleteFieldBatch gets only the found data, which holds the file path
                // picked through cmdOpenbatch, and the compare mode.
                if (ckbatchdelete.State == NSCellStateValue.Off)
                {
                    sOutputfile = l_MEdit.DeleteField(ref sTempfile, ref sField, ref sFoundData, lTextOption, bRemoveDuplicates, bRemove, out lCount);
                }
                else{
                    sOutputfile = l_MEdit.DeleteFieldBatch(ref sTempfile, ref sField, ref sFoundData, lTextOption, out lCount);


                }
                    

                // Cleanup follows the same three cases as Add and Edit Field. Undo is kept when
                // something changed, both files are deleted when output exists but nothing
                // changed, and the input file is deleted when there is no output.
                if (lCount > 0 && sOutputfile.Length > 0){
                    l_helpers.SetSpecialUndo(MarcEditor_Window, lCount, sTempfile, sOutputfile);
                }
                else if (sOutputfile.Length > 0){
                    System.IO.File.Delete(sOutputfile);
                    System.IO.File.Delete(sTempfile);
                }
                else{
                    System.IO.File.Delete(sTempfile);
                }
                if (!SuppressMessages)
                {
                    string sMessage = lCount.ToString() + " fields were deleted.";
                    l_helpers.MessageBox(this, sMessage, "Batch Process Complete");
                    return;
                }

                this.MarcEditor_Window.TaskStatusMessage += "Delete Field Results:" + Environment.NewLine +
                                                           "Field: " + cmdAddDeleteField.StringValue + Environment.NewLine +
                                                           "Field Data: " + txtAddDeleteFieldData.StringValue + Environment.NewLine +
                                                           "Results: " + lCount.ToString() + " fields were deleted.\n\n";
            }       
        }
        #endregion

        #region " Run task "
        /// <summary>
        /// Loads an ADD or DELETE task into the add/delete tab. With brun it runs the handler
        /// hidden and closes; otherwise it opens a one-tab editor with the opposite button
        /// disabled. The whole body is inside a try whose empty catch drops any exception, which
        /// can leave the controls partly filled.
        /// </summary>
        internal void PopulateAddDelete(string sField, string sField_Data, int lOption, string type, string bDup = "", string bRemove = "", string bBatch = "", string byPosition = "", string byInvalidChar = "", bool brun = false)
        {
            helpers l_helpers = new helpers();
            try
            {
                // Setting this first means both the hidden run and a later Process click in
                // task-edit mode append to TaskStatusMessage instead of showing a box.
                this.SuppressMessages = true;
                // "add" is matched after lowercasing, while "delete" must already be lowercase.
                // Any other type leaves every control untouched and does nothing more.
                if (type.ToLower() == "add")
                {
                    cmdAddDeleteField.StringValue = sField;
                    txtAddDeleteFieldData.StringValue = sField_Data;

                    // The codes map back to the boxes that CmdAddDelete_AddField_Activated reads.
                    // Any unknown code, including 0, falls to the last branch, which ticks insert
                    // before.
                    if (Convert.ToInt32(100) == lOption)
                    {
                        ckAddDeleteInsertBefore.State = NSCellStateValue.On;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                    }
                   
                    else if (Convert.ToInt32(101) == lOption) {
                        ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.On;
                        ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                    }
                    else if (Convert.ToInt32(105) == lOption) {
                        ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.On;
                    }
                    else if (Convert.ToInt32(106) == lOption) {
                        ckAddFieldIfPresent.State = NSCellStateValue.On;
                        ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                        ck_A_addifnotduplicate.State = NSCellStateValue.Off;

                        // For code 106, bDup carries the if-present text rather than a flag. A
                        // value wrapped in slashes, such as "/abc/", re-ticks regex, matching the
                        // wrapping done when the task was built.
                        if (bDup.StartsWith("/") && bDup.EndsWith("/"))
                        {
                            ckAddDeleteUseRegularExpressions.State = NSCellStateValue.On;
                        }

                        txtAddDeleteIfPresent.StringValue = bDup;
                    }
                    else if (Convert.ToInt32(108) == lOption)
                    {
                        ckAddFieldIfPresent.State = NSCellStateValue.Off;
                        ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                        ck_A_addifnotduplicate.State = NSCellStateValue.On;

                    }
                    else{
                        ckAddDeleteInsertBefore.State = NSCellStateValue.On;
                        ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                        ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                    }

                    // The hidden run takes the live path, because IsTask is not set.
                    // SuppressMessages is already true, so the count goes to TaskStatusMessage,
                    // and the window closes afterwards.
                    if (brun)
                    {
                        this.Window.IsVisible = false;
                        this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.add_delete));
                        this.CmdAddDelete_AddField_Activated(this, new EventArgs());
                        this.Close();
                    }
                    else
                    {
                        // Task-edit mode keeps only the add/delete tab and disables Delete. The
                        // only way out, apart from Close, is AddField, which sends an ADD line to
                        // TaskEditor_Window.
                        this.IsTask = true;
                        this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.add_delete));
                        this.RemoveTabs(Convert.ToInt32(tabpages.add_delete));
                        this.cmdAddDelete_DeleteField.Enabled = false;
                        Window.Title = "Task Edit: Add Field Task";
                        this.Window.Center();
                        this.Window.IsVisible = true;
                    }

                }
                else if (type == "delete")
                {

                    string sOption = "";

                    // Only the first two pieces of the split are used. For example,
                    // "abc{me_dedup_option}x" gives find data "abc" and keep text "x". The keep
                    // text is shown only when bDup is "true".
                    if (sField_Data.IndexOf("{me_dedup_option}") > -1)
                    {
                        string[] subData = sField_Data.Split(new string[]{"{me_dedup_option}"}, StringSplitOptions.None);
                        sField_Data = subData[0];
                        sOption = subData[1];
                    }

                    cmdAddDeleteField.StringValue = sField;
                    txtAddDeleteFieldData.StringValue = sField_Data;
                    // The stored compare code selects match case, regex or neither, using the same
                    // TextCompare values that the delete handler writes.
                    if (Convert.ToInt32(meedit60.meedit60.TextCompare.binary) == Convert.ToInt32(lOption))
                    {
                        ckAddDeleteMatchCase.State = NSCellStateValue.On;
                        ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                    }
                    else if (Convert.ToInt32(meedit60.meedit60.TextCompare.regex) == Convert.ToInt32(lOption)){
                        ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                        ckAddDeleteUseRegularExpressions.State = NSCellStateValue.On;
                    }
                    else
                    {
                        ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                        ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                    }

                    // The string flags count as on only when they equal "true" in any case.
                    // Anything else, including "", leaves the box in its current state.
                    if (bDup.ToLower() == "true")
                    {
                        ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.On;
                        txtAddDeleteIfPresent.Enabled = true;

                        txtAddDeleteIfPresent.Hidden = false;
                        lbAddDeleteFindWhat.Enabled = true;
                        lbAddDeleteFindWhat.StringValue = "Keep What:";
                        lbAddDeleteFindWhat.Hidden = false;
                        txtAddDeleteIfPresent.StringValue = sOption;

                    }

                    if (bRemove.ToLower() == "true")
                    {
                        ckAddDeleteRemoveIfDataDoesNotMatch.State = NSCellStateValue.On;
                    }
                    if (byPosition.ToLower() == "true")
                    {
                        ckDeleteByFieldPosition.State = NSCellStateValue.On;
                    }
                    if (bBatch.ToLower() == "true")
                    {
                        ckbatchdelete.State = NSCellStateValue.On;
                    }

                    if (byInvalidChar.ToLower() == "true")
                    {
                        ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.On;
                    }

                    // As with add, the hidden run uses the live delete path. Task-edit mode
                    // disables the Add button so that Delete writes the task back.
                    if(brun)
                    {
                        this.Window.IsVisible = false;
                        this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.add_delete));
                        CmdAddDelete_DeleteField_Activated(this, new EventArgs());
                        this.Close();
                    }
                    else
                    {
                        this.IsTask = true;
                        this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.add_delete));
                        this.RemoveTabs(Convert.ToInt32(tabpages.add_delete));
                        this.cmdAddDelete_AddField.Enabled = false;
                        Window.Title = "Task Edit: Delete Field Task";
                        this.Window.Center();
                        this.Window.IsVisible = true;
                    }

                }

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Loads an EDITFIELD task into the Edit Field tab. Option 0 ticks match case, 1 clears
        /// both boxes and 2 ticks regex; any other value leaves the boxes as they were.
        /// SuppressMessages is set only on the hidden-run branch.
        /// </summary>
        internal void PopulateEditField(string sField, string sFind, string sReplace, string sPosition, int lOption, bool brun)
        {
            helpers l_helpers = new helpers();
            txtEditFieldField.StringValue = sField;
            txtEditFieldFind.StringValue = sFind;
            txtEditFieldPosition.StringValue = sPosition;
            txtEditFieldReplace.StringValue = sReplace;
            if (lOption == 0)
            {
                ckEditFieldMatchCase.State = NSCellStateValue.On;
                ckEditFieldUseRegularExpression.State = NSCellStateValue.Off;
            }
            else if (lOption == 1)
            {
                ckEditFieldMatchCase.State = NSCellStateValue.Off;
                ckEditFieldUseRegularExpression.State = NSCellStateValue.Off;
            }
            else if (lOption == 2)
            {
                ckEditFieldMatchCase.State = NSCellStateValue.Off;
                ckEditFieldUseRegularExpression.State = NSCellStateValue.On;
            }

            // The hidden run does not select the Edit Field tab first. The handler reads the
            // controls directly, so the selected tab does not affect the result.
            if (brun)
            {
                this.Window.IsVisible = false;
                this.SuppressMessages = true;
                this.CmdEditFieldProcess_Activated(this, new EventArgs());
                this.Close();
            }
            else
            {
                this.IsTask = true;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_field));
                this.RemoveTabs(Convert.ToInt32(tabpages.edit_field));
                Window.Title = "Task Edit: Edit Field Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }

        }

        /// <summary>
        /// Loads a SUBFIELD_REMOVE task. iSpecial 107 ticks delete subfield, 9 ticks delete
        /// duplicates and 109 ticks invalid characters, matching the codes the remove handler
        /// writes. Any other value, including 0, leaves those boxes as they are.
        /// </summary>
        internal void PopulateSubfieldRemove(string sField, string sSubfield, string sFind, int iSpecial, int lOption, bool brun)
        {
            txtEditSubfieldField.StringValue = sField;
            txtEditSubfieldSubfield.StringValue = sSubfield;
            txtEditSubfieldFieldData.StringValue = sFind;
            this.SuppressMessages = true;
            if (107 == iSpecial)
            {
                ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
                ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
                ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
                ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.On;
                ckDeleteDuplicateSubfields.State = NSCellStateValue.Off;
                ck_SubfieldEdit_Delete_invalid_chars.State = NSCellStateValue.Off;
            }
            else if (9 == iSpecial){
                    ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
                ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
                ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
                ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
                ckDeleteDuplicateSubfields.State = NSCellStateValue.On;
                ck_SubfieldEdit_Delete_invalid_chars.State = NSCellStateValue.Off;

            }
            else if (109 == iSpecial){
                ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
                ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
                ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
                ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
                ckDeleteDuplicateSubfields.State = NSCellStateValue.Off;
                ck_SubfieldEdit_Delete_invalid_chars.State = NSCellStateValue.On;
            }

            // Regex is tested before binary, and any other compare value clears both boxes, which
            // the handlers read as text comparison.
            if (Convert.ToInt32(meedit60.meedit60.TextCompare.regex) == lOption)
            {
                ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
                ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.On;
            }
            else if (Convert.ToInt32(meedit60.meedit60.TextCompare.binary) == lOption)
            {
                ckEditSubfieldsMatchCase.State = NSCellStateValue.On;
                ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
            }
            else
            {
                ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
                ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
            }

            if (brun)
            {
                this.Window.IsVisible = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_subfields));
                this.CmdEditSubfieldsRemoveText_Activated(this, new EventArgs());
                this.Close();
            }
            else
            {
                this.IsTask = true;
                // In task-edit mode Replace is disabled, so only Remove can write the task back
                // and the line keeps its SUBFIELD_REMOVE type.
                this.cmdEditSubfieldsReplaceText.Enabled = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_subfields));
                this.RemoveTabs(Convert.ToInt32(tabpages.edit_subfields));
                Window.Title = "Task Edit: Edit Subfields Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }
        }

        /// <summary>
        /// Loads a SUBFIELD_EDIT task. iSpecial 102, 101 and 103 tick new-only, add-if-missing and
        /// move data respectively. Any other value leaves those boxes as they were.
        /// </summary>
        internal void PopulateSubfieldReplace(string sField, string sSubfield, string sFind, string sReplace, int iSpecial, int lOption, bool brun)
        {
            txtEditSubfieldField.StringValue = sField;
            txtEditSubfieldSubfield.StringValue = sSubfield;
            txtEditSubfieldFieldData.StringValue = sFind;
            txtEditSubfieldReplaceWith.StringValue = sReplace;
            this.SuppressMessages = true;
            if (Convert.ToInt32(meedit60.meedit60.TextCompare.regex) == lOption)
            {
                ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
                ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.On;
            }
            else if (Convert.ToInt32(meedit60.meedit60.TextCompare.binary) == lOption)
            {
                ckEditSubfieldsMatchCase.State = NSCellStateValue.On;
                ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
            }
            else
            {
                ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
                ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
            }

            if (102 == iSpecial)
            {
                ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.On;
                ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
                ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
                ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
            }
            else if (101 == iSpecial)
            {
                ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
                ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.On;
                ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
                ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
            }
            else if (103 == iSpecial)
            {
                ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
                ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
                ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.On;
                ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
            }

            if (brun)
            {
                this.Window.IsVisible = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_subfields));
                this.CmdEditSubfieldsReplaceText_Activated(this, new EventArgs());
                this.Close();
            }
            else
            {
                this.IsTask = true;
                // In task-edit mode Remove is disabled, so the saved line stays SUBFIELD_EDIT.
                this.cmdEditSubfieldsRemoveText.Enabled = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_subfields));
                this.RemoveTabs(Convert.ToInt32(tabpages.edit_subfields));
                Window.Title = "Task Edit: Edit Subfields Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }
        }

        /// <summary>
        /// Loads an INDICATOR task into the indicator tab. It then runs it hidden or opens it as a
        /// one-tab task editor.
        /// </summary>
        internal void PopulateIndicator(string sField, string Ind1, string sFind, string Ind2, bool brun)
        {
            this.SuppressMessages = true;
            txtEditIndicatorsField.StringValue = sField;
            txtEditIndicatorsIndicator.StringValue = Ind1;
            txtEditIndicatorsFieldData.StringValue = sFind;
            txtEditIndicatorsReplaceIndicators.StringValue = Ind2;

            if (brun)
            {
                this.Window.IsVisible = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_indicators));
                this.CmdEditIndicatorsProcess_Activated(this, new EventArgs());
                this.Close();
            }
            else
            {
                this.IsTask = true;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_indicators));
                this.RemoveTabs(Convert.ToInt32(tabpages.edit_indicators));
                Window.Title = "Task Edit: Edit Indicators Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }

        }

        /// <summary>
        /// Loads a SWAP task. Opt1 to Opt4 map back to lOption[0..3], and Opt2 values 0, 1 and 2
        /// pick no add box, the existing-field box or the second box. ck_m_expression sets the
        /// regex box, and any non-zero value counts as on. bMatchAll sets the match-all box.
        /// </summary>
        internal void PopulateSwapField(string sOField, string sOInd, string sOSubfield, string sOFind,
                                        string sMField, string sMInd, string sMSubfield, string sMFind,
                                        int Opt1, int Opt2, int Opt3, int Opt4, int ck_m_expression,
                                        bool brun, bool bMatchAll = false)
        {
            this.SuppressMessages = true;
            txtSwapFieldsOrigField.StringValue = sOField;
            txtSwapFieldsOrigIndicators.StringValue = sOInd;
            txtSwapFieldsOrigSubfields.StringValue = sOSubfield;
            txtSwapFieldOrigFind.StringValue = sOFind;

            if (bMatchAll == false)
            {
                ckSwapMatchAll.State = NSCellStateValue.Off;
            }
            else
            {
                ckSwapMatchAll.State = NSCellStateValue.On;
            }
            txtSwapFieldsModField.StringValue = sMField;
            txtSwapFieldsModIndicators.StringValue = sMInd;
            txtSwapFieldsModSubfields.StringValue = sMSubfield;
            txtSwapFieldsModFind.StringValue = sMFind;

            if (Opt1 == 0)
            {
                ckSwapFieldsCopySource.State = NSCellStateValue.Off;
            }
            else
            {
                ckSwapFieldsCopySource.State = NSCellStateValue.On;
            }

            // An Opt2 value outside 0 to 2 leaves both add boxes in their current state.
            if (Opt2 == 0)
            {
                ckSwapFieldsAdd2ExistingField.State = NSCellStateValue.Off;
                ckSwapFieldsAdd2ECNew.State = NSCellStateValue.Off;
            }
            else if (Opt2 == 1)
            {
                ckSwapFieldsAdd2ExistingField.State = NSCellStateValue.On;
                ckSwapFieldsAdd2ECNew.State = NSCellStateValue.Off;
            }
            else if (Opt2 == 2)
            {
                ckSwapFieldsAdd2ExistingField.State = NSCellStateValue.Off;
                ckSwapFieldsAdd2ECNew.State = NSCellStateValue.On;
            }

            if (Opt3 == 0)
            {
                ckSwapFieldsSortModField.State = NSCellStateValue.Off;
            }
            else
            {
                ckSwapFieldsSortModField.State = NSCellStateValue.On;
            }

            if (Opt4 == 0)
            {
                ckSwapFieldsPOnePerSwap.State = NSCellStateValue.Off;
            }
            else
            {
                ckSwapFieldsPOnePerSwap.State = NSCellStateValue.On;
            }

            if (ck_m_expression == 0)
            {
                ckSwapFieldsModTreatAsRegEx.State = NSCellStateValue.Off;
            }
            else
            {
                ckSwapFieldsModTreatAsRegEx.State = NSCellStateValue.On;
            }

            if (brun)
            {
                this.Window.IsVisible = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.swap_fields));
                this.CmdSwapFieldsProcess_Activated(this, new EventArgs());
                this.Close();
            }
            else
            {
                this.IsTask = true;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.swap_fields));
                this.RemoveTabs(Convert.ToInt32(tabpages.swap_fields));
                Window.Title = "Task Edit: Swap Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }

        }

        /// <summary>
        /// Loads a COPY task. A "$" in sDest splits it into tag and field data at the first "$", so
        /// "650$a" gives destination "650" and field data "a". With "650$a$b", only "a" is taken.
        /// </summary>
        internal void PopulateCopy(string sField, string sDest, string ck_delete, string sFind, string reg_match = "", string ck_regex = "", string ck_movestring = "", bool brun = false)
        {
            this.SuppressMessages = true;
            txtCopySource.StringValue = sField;
            if (sDest.IndexOf("$") > -1)
            {
                txtCopyFieldData.StringValue = sDest.Split("$".ToCharArray())[1];
                sDest = sDest.Split("$".ToCharArray())[0];
                lbCopyFieldFieldData.Hidden = false;
                txtCopyFieldData.Hidden = false;
            }
            txtCopyDestination.StringValue = sDest;
            // Each string flag counts as on only when it equals "true" in any case, and anything
            // else turns the box off.
            if (ck_delete.ToLower() == "true")
            {
                ckCopyDeleteSource.State = NSCellStateValue.On;
            }
            else
            {
                ckCopyDeleteSource.State = NSCellStateValue.Off;
            }
            if (ck_regex.ToLower() == "true")
            {
                ckCopyUseRegularExpressions.State = NSCellStateValue.On;
            }
            else
            {
                ckCopyUseRegularExpressions.State = NSCellStateValue.Off;
            }
            if (ck_movestring.ToLower() == "true")
            {
                ckCopyMoveField.State = NSCellStateValue.On;
            }
            else
            {
                ckCopyMoveField.State = NSCellStateValue.Off;
            }

            txtCopyFieldData.StringValue = reg_match;
            txtCopyFindInField.StringValue = sFind;

            if (brun)
            {
                this.Window.IsVisible = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.copy_field));
                this.CmdCopyProcess_Activated(this, new EventArgs());
                this.Close();
            }
            else
            {
                this.IsTask = true;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.copy_field));
                this.RemoveTabs(Convert.ToInt32(tabpages.copy_field));
                Window.Title = "Task Edit: Copy Field Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }
        }

        /// <summary>
        /// Items is read into an array once, so removing tabs during the loop does not shift the
        /// indexes being tested. For toKeep 2, tabs 0, 1, 3, 4 and 5 are removed and only the
        /// edit-field tab remains.
        /// </summary>
        private void RemoveTabs(int toKeep)
        {
            var items = this.tbEditTools.Items;
            for (int i = 0; i < items.Length; i++)
            {
                if (i != toKeep)
                {
                    this.tbEditTools.Remove(items[i]);
                }
            }
        }
        #endregion

        //strongly typed window accessor
		public new frmMarcEditorBatchEdits Window
		{
			// Casts the controller's window to the window class from the layout. Reading it loads
			// the window if it is not loaded yet.
			get
			{
				return (frmMarcEditorBatchEdits)base.Window;
			}
		}
	}
}
