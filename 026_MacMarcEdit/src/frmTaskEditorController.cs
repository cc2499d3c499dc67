/*
 * Edits one task file, which is a description plus an ordered list of tab-separated action lines
 * kept in TaskTable through tableController. TaskPath, TaskName and objClip are set by the caller
 * before the nib loads. AwakeFromNib then wires the buttons, loads the file with LoadTask and
 * fills the task-list picker from "_tasks.txt". Add and Edit both go through BuildTask. BuildTask
 * splits an existing line on tabs and opens the matching editor controller, handing it this
 * controller and a TaskIndex so the result can come back into the table; SetTask places comment
 * and TASK_LIST lines directly. SaveMacro writes the rows back in table order. Rows starting with
 * "#" are comments or loop markers; the debugger skips them.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Collections.Generic;

using Foundation;
using AppKit;
using CoreGraphics;

namespace Mac_MarcEdit
{
	[Register("frmTaskEditorController")]
	public class frmTaskEditorController : AppKit.NSWindowController
	{
		#region Variables
		#region Constants
		/// <summary>
		/// The enum values are row offsets. MoveListViewItems casts the direction to int and adds
		/// it to each selected index, so Up means index minus one and Down means index plus one.
		/// </summary>
		internal enum MoveDirection {
			Up = -1,
			Down = 1
		}
		#endregion
		#region Protected Variables
		#endregion
		#region Private Variables
		/// <summary>
		/// Only SetTask sets this to true. CmdClose asks whether to save only when it is true.
		/// </summary>
		private bool pIsChanged = false;
		/// <summary>
		/// Created in AwakeFromNib around TaskTable. Every row read, insert, replace and delete in
		/// this class goes through it, so none of them can run before the nib has woken.
		/// </summary>
		private TableController tableController;
        /// <summary>
        /// Full path of the task file. AwakeFromNib reads it through LoadTask, and SaveMacro
        /// overwrites it, so it must be assigned before the window loads.
        /// </summary>
        private string pTaskPath = string.Empty;
        /// <summary>
        /// Shown in lbTaskName, and only by LoadTask, so it has no effect when TaskPath is empty.
        /// </summary>
        private string pTaskName = string.Empty;
		#endregion
		#region Public Variables
		/// <summary>
		/// Clipboard for task lines, supplied by the caller. AwakeFromNib checks it for null.
		/// CopySelectedTask and PasteTaskItems call it directly.
		/// </summary>
		internal clsTaskClipboard objClip;
		#endregion
		#endregion

		#region Event Handlers
		#region Temp Event Handlers
		#endregion
		#endregion
		#region Variable Accessors
		public string TaskPath
		{
			get { return pTaskPath; }
			set { pTaskPath = value; }
		}

        public string TaskName
        {
            get { return pTaskName; }
            set { pTaskName = value; }
        }

		private bool IsChanged
		{
			get { return pIsChanged; }
			set { pIsChanged = value; }
		}
		#endregion 
		#region Methods
		#region Helpers
        /// <summary>
        /// The order matters here: tableController must exist before LoadTask adds rows, and the
        /// outlets it uses exist only once the nib has loaded.
        /// </summary>
        public override void AwakeFromNib()
		{
			var helper = new helpers();
			base.AwakeFromNib();

			tableController = new TableController(TaskTable);

            // Each button is hooked up once here. The menu actions further down are bound through
            // their Action selectors instead.
            cmdClose.Activated += CmdClose_Activated; 
            cmdMoveUP.Activated += CmdMoveUP_Activated;
            cmdMoveDown.Activated += CmdMoveDown_Activated;
            cmdTaskAdd.Activated += CmdTaskAdd_Activated;
            cmdEdit.Activated += CmdEdit_Activated;
            cmdSave.Activated += CmdSave_Activated;
            cmdSelectTask.Activated += CmdSelectTask_Activated;
            cmdDelete.Activated += CmdDelete_Activated;
            cmdCopy.Activated += CmdCopy_Activated;
            cmdDebug.Activated += CmdDebug_Activated;
            
            // Lets AppKit enable or disable the context-menu items by itself. The paste item is
            // also set explicitly below and in CopySelectedTask.
            TaskTable.Menu.AutoEnablesItems = true;

            helper.SizeLabels(Window);

			// The paste item is turned on only when the clipboard already holds data. Otherwise it
			// keeps the state it has in the nib.
			if (objClip != null && objClip.IsSet())
			{
				contentPasteTaskAction.Enabled = true;
			}

            

			// Any exception from LoadTask is swallowed. A malformed file therefore leaves the rows
			// that were added before the failure, and the window still opens.
			try 
            {
				// An empty TaskPath means a new task, so no rows or description are loaded.
				if (!String.IsNullOrEmpty(TaskPath))
				{
					LoadTask(TaskPath);
				}
			} 
            catch(Exception) 
            {}

			try
			{
				// "_tasks.txt" is appended straight onto TaskDataPath(false) with no separator.
				// LoadTask builds TASK_LIST paths the same way.
				if (File.Exists(helper.TaskDataPath(false) + "_tasks.txt"))
				{
                    StreamReader sIn = new StreamReader(helper.TaskDataPath(false) + "_tasks.txt", 
                                                        Encoding.UTF8);

                    string filetxt = "";
                    // The picker is cleared before it is refilled, so loading again does not
                    // duplicate its entries.
                    cmbSelectTaskList.RemoveAll();

                    // Peek returns -1 at end of stream, so this reads every line. Blank or
                    // whitespace-only lines are not offered as tasks.
                    while (sIn.Peek() > -1) 
                    {
						filetxt = sIn.ReadLine();
                        if (filetxt.Trim().Length > 0)
						    this.cmbSelectTaskList.Add((NSString)filetxt);
                    }
                    sIn.Close();
				}
			} 
            catch(Exception) 
            {}
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Collects the first column of every row, skipping lines that start with "#", and hands
        /// them to the debugger. The skipped lines include comments and the "#STARTLOOP" and
        /// "#ENDLOOP" markers. Rows ["a", "#note", "b"] give taskargs ["a", "b"].
        /// </summary>
        private void CmdDebug_Activated(
            object sender, 
            EventArgs e)
        {
            var obj = new frmDebuggerController();
            obj.Window.Center();

            var taskargs = new ArrayList();
            for (var i = 0; i < this.TaskTable.RowCount; i++)
            {
                string item = tableController.GetItem(i, 0);
                if (!item.StartsWith("#"))
                {
                    taskargs.Add(item);
                }    
            }

            // taskargs must be assigned before frmDebugger_LoadAsync runs, because it is only
            // passed in here.
            obj.taskargs = taskargs;

            obj.ShowWindow(this);
            // The load routine is called directly after ShowWindow rather than through a window
            // event.
            obj.frmDebugger_LoadAsync(this, new EventArgs());
        }

        /// <summary>
        /// Duplicates the selected rows and places the copies, in their original order, straight
        /// after the last selected row. With rows 0 to 4 and rows 1 and 3 selected, copies of 1 and
        /// 3 go in at 4 and 5, giving 0,1,2,3,1,3,4. Any exception is swallowed.
        /// </summary>
        private void CmdCopy_Activated(
            object sender, 
            EventArgs e)
        {
            var items = new List<string>();
            try
            {
                if (this.TaskTable.SelectedRow > -1)
                {
                    // NSIndexSet keeps its indices in ascending order, so the last element is the
                    // lowest row that still sits after every selected row.
                    var index = this.TaskTable.SelectedRows.ToArray();
                    for (var i = 0; i < index.Length; i++)
                        items.Add(tableController.GetItem((int)index[i], 0));
                    var idx = (int)index[index.Length - 1] + 1;
                    foreach (var item in items)
                    {
                        var tobj = new TObject(item, "", "", "", "", "", "",
                            "", "", "");
                        tableController.Insert(tobj, idx);
                        idx++;
                    }
                }

            }
            catch
            {}
        }

        /// <summary>
        /// Deletes the selected rows from the highest index down. Going upward would shift later
        /// rows. For example, deleting rows 1 and 3 upward removes 1, and old row 3 moves to index
        /// 2, so index 3 would then remove the wrong row.
        /// </summary>
        private void CmdDelete_Activated(
            object sender, 
            EventArgs e)
        {
            if (this.TaskTable.SelectedRow > -1)
            {
                var ix = this.TaskTable.SelectedRows;
                var indices = (int)ix.Count - 1;
                var idx = ix.ToArray();
                 
                for (var i = indices; i > -1; i--)
                {
                    tableController.DeleteItem((int)idx[i]);
                }
            }
        }

        /// <summary>
        /// Writes a "TASK_LIST\t&lt;name&gt;" line for the picked saved task. It then hides the
        /// picker and button that case 9 of CmdTaskAdd revealed.
        /// </summary>
        private void CmdSelectTask_Activated(
            object sender, 
            EventArgs e)
        {
            if (cmbSelectTaskList.SelectedIndex > -1)
            {
                // SetTask replaces the selected row. When nothing is selected, SelectedRow is -1
                // and SetTask appends the line at the end.
                SetTask("TASK_LIST\t" + cmbSelectTaskList.SelectedValue?.ToString(), (int)this.TaskTable.SelectedRow);
                cmbSelectTaskList.Hidden = true;
                cmdSelectTask.Hidden = true;
            }
        }

        /// <summary>
        /// Saves without asking, then closes.
        /// </summary>
        private void CmdSave_Activated(
            object sender, 
            EventArgs e)
        {
            this.SaveMacro();
            this.Close();
        }

        /// <summary>
        /// Edits only a single selected row. The line's first tab field, lowercased, picks the
        /// BuildTask branch, and the whole line is passed as args. For example,
        /// "Replace\tfoo\tbar\t0" reaches the "replace" branch with every field. A line starting
        /// with "#" or "TASK_LIST" matches no branch, so nothing opens.
        /// </summary>
        private void CmdEdit_Activated(
            object sender, 
            EventArgs e)
        {
            var helper = new helpers();
            if (TaskTable.SelectedRow > -1)
            {
                if (TaskTable.SelectedRows.Count > 1)
                {
                    helper.MessageBox(this, "Only one item can be selected for edit.", "", false);
                    return;
                }

                var strItem = tableController.GetItem((int)TaskTable.SelectedRow, 0);

                BuildTask(strItem.Split("\t".ToCharArray())[0].ToLower(), strItem);
            }
        }

        /// <summary>
        /// Maps the command picker's position to a task type, so this switch must follow the order
        /// of the picker's items. The args are empty, so BuildTask uses TaskIndex -1, which means a
        /// new row. Position 9 only reveals the saved-task picker. Any position without a case,
        /// including -1, does nothing.
        /// </summary>
        private void CmdTaskAdd_Activated(
            object sender, 
            EventArgs e)
        {
            int iSelectedIndex = (int)cmbTaskCommand.SelectedIndex;
            switch (iSelectedIndex)
            {
                case 0:
                    BuildTask("Replace", "");
                    break;
                case 1:
                    BuildTask("add", "");
                    break;
                case 2:
                    BuildTask("delete", "");
                    break;
                case 3:
                    BuildTask("editfield", "");
                    break;
                case 4:
                    BuildTask("indicator", "");
                    break;
                case 5:
                    BuildTask("swap", "");
                    break;
                case 6:
                    BuildTask("copy", "");
                    break;
                case 7:
                    BuildTask("subfield_remove", "");
                    break;
                case 8:
                    BuildTask("subfield_edit", "");
                    break;
                case 9:
                    if (cmbTaskCommand.SelectedIndex == 9)
                    {

                        // Shows the saved-task picker and its button. CmdSelectTask writes the
                        // line and hides them again.
                        cmbSelectTaskList.Hidden = false;
                        cmdSelectTask.Hidden = false;
                    }
                    break;
                case 10:
                    BuildTask("rdahelper", "");
                    break;
                case 11:
                    BuildTask("linkeddata", "");
                    break;
                case 12:
                    BuildTask("buildnewfield", "");
                    break;
                case 13:
                    BuildTask("lowercase", "");
                    break;
                case 14:
                    BuildTask("uppercase", "");
                    break;
                case 15:
                    BuildTask("titlecase", "");
                    break;
                case 16:
                    BuildTask("initialcase", "");
                    break;
                case 17:
                    BuildTask("initialcharactercase", "");
                    break;
                case 18:
                    BuildTask("cleansmartcharacters", "");
                    break;
                case 19:
                    BuildTask("converttodecimal", "");
                    break;
                case 20:
                    BuildTask("removeblanklines", "");
                    break;
                case 21:
                    BuildTask("comment", "");
                    break;
                case 22:
                    BuildTask("replacehtmlentities", "");
                    break;
            }
        }

        /// <summary>
        /// The button is shown as pressed while the selection moves down one row, then released.
        /// Nothing moves unless a row is selected.
        /// </summary>
        private void CmdMoveDown_Activated(
            object sender, 
            EventArgs e)
        {
            this.cmdMoveDown.State = NSCellStateValue.On;
            var helper = new helpers();
            if (TaskTable.SelectedRow > -1)
            {
                MoveListViewItems(MoveDirection.Down);
            }
            this.cmdMoveDown.State = NSCellStateValue.Off;
        }

        /// <summary>
        /// Marks the button as pressed, then moves the selection up one row if something is
        /// selected.
        /// </summary>
        private void CmdMoveUP_Activated(
            object sender,
            EventArgs e)
        {
            this.cmdMoveUP.State = NSCellStateValue.On;
            var helper = new helpers();
            if (TaskTable.SelectedRow > -1)
            {
                MoveListViewItems(MoveDirection.Up);
            }
        }

        /// <summary>
        /// Prompts only when IsChanged is set. A true answer saves before closing. The window
        /// closes whatever the answer.
        /// </summary>
        private void CmdClose_Activated(
            object sender, 
            EventArgs e)
        {

            var helper = new helpers();
            if (IsChanged && helper.MessageBox(this, "Task has changed...would you like to save?", 
                                               "Save Task?", true, true))
            {
                SaveMacro();
            }
            Close();
        }
        #endregion
        #region Form Methods

        /// <summary>
        /// Reads the task file line by line into the description field and the table. The label is
        /// set before the existence check, so it still shows TaskName when the file is missing.
        /// </summary>
        private void LoadTask(string filename)
        {
            var helper = new helpers();

            lbTaskName.StringValue = TaskName;

            if (!File.Exists(filename))
            {
                helper.MessageBox(this, "Task file cannot be found/loaded.", 
                                  "Task Loading Error", false);
                return;
            }

            var iSwitch = 0;
            string strLine = string.Empty;

            var sIn = new StreamReader(filename);

            while (sIn.Peek() > -1)
            {
                iSwitch++;
                strLine = sIn.ReadLine();
                if (strLine.StartsWith("#DESCRIPTION#"))
                    txtDescription.StringValue = strLine.Substring("#DESCRIPTION#".Length);
                else if (iSwitch == 1 && strLine.StartsWith("#"))
                    txtDescription.StringValue = strLine.Substring("#".Length);
                else if (strLine.Trim().Length > 0)
                {
                    var strL = strLine.Split("\t".ToCharArray());
                    // TASK_LIST rows have their third field moved into the task data folder. Only
                    // the file name is kept from a rooted path. For example, "/a/b/x.txt" becomes
                    // TaskDataPath(false)+"x.txt". A relative name gets the folder prefixed
                    // unchanged.
                    if (strL[0].ToLower() == "task_list")
                    {
                        if (Path.IsPathRooted(strL[2]))
                        {
                            strL[2] = Path.GetFileName(strL[2]);
                        }

                        strL[2] = helper.TaskDataPath(false) + strL[2];

                        // The row is rebuilt with tabs so that only the path field differs from
                        // the file.
                        strLine = String.Join("\t", strL);
                    }
                    tableController.Add(new TObject(strLine, "", "", "", "", "", "", "", "", ""));
                }
            }
            sIn.Close();
        }

		/// <summary>
		/// Overwrites TaskPath completely. The description goes first with the "#DESCRIPTION#"
		/// marker that LoadTask looks for, then every row follows in table order. Rooted TASK_LIST
		/// paths are cut back to the file name, which undoes LoadTask's prefixing. A relative path
		/// is written as it stands.
		/// </summary>
		private void SaveMacro()
		{
			var sOut = new System.IO.StreamWriter(TaskPath, false);
			sOut.WriteLine("#DESCRIPTION#" + txtDescription.StringValue);

			for (int i = 0; i < (int)tableController.GetRowCount(TaskTable); i++)
			{
				var ln = tableController.GetItem(i, 0);
				var strL = ln.Split("\t".ToCharArray());

				// The first field is compared case-insensitively, as in LoadTask.
				if (strL[0].ToLower() == "task_list")
				{
					if (Path.IsPathRooted(strL[2]))
					{
						strL[2] = Path.GetFileName(strL[2]);
						ln = String.Join("\t", strL);
					}
				}
				sOut.WriteLine(ln);
			}
			sOut.Close();
		}

		/// <summary>
		/// Places one task line. With a non-empty stask and an index of 0 or more, it replaces that
		/// row. Otherwise, if a row is selected, it inserts after it; with row 2 selected and index
		/// -1, the line lands at 3. With no selection it appends. Every path marks the task as
		/// changed.
		/// </summary>
		internal void SetTask(string stask, int index)
		{
			if ((!String.IsNullOrEmpty(stask)) && index > -1)
			{
				var tobj = new TObject(stask, "", "", "", "", "", "", "", "", "");
				tableController.SetItem(tobj, index);
			}
			else if (TaskTable.SelectedRow > -1)
			{
				int pindex = (int)TaskTable.SelectedRow;
				var tobj = new TObject(stask, "", "", "", "", "", "", "", "", "");
				tableController.Insert(tobj, pindex+1);
			}
			else 
			{
				var tobj = new TObject(stask, "", "", "", "", "", "", "", "", "");
				tableController.Add(tobj);
			}
            IsChanged = true;
		}

        /// <summary>
        /// Opens the editor for one task type. A non-empty args means an edit, so taskindex becomes
        /// the selected row; a new task uses -1. Each editor gets this controller and taskindex.
        /// The tab fields of args are unpacked into its Populate call. Type names are compared
        /// lowercased, so "Replace" from CmdTaskAdd matches "replace".
        /// </summary>
        private void BuildTask(string stype, string args)
        {
            var helper = new helpers();
            var taskindex = -1;
            if (!String.IsNullOrEmpty(args))
            {
                taskindex = (int)TaskTable.SelectedRow;
            }
            string strCTLFIELD = "";

            if (stype.ToLower() == "comment")
            {
                if (args != "")
                    strCTLFIELD = args;

                // The input box starts with the old text when args is given. An empty or
                // whitespace-only answer adds nothing. Otherwise the text is stored behind "#", so
                // the row counts as a comment.
                strCTLFIELD = helper.InputBox(Window, "User Comment", "Enter User Comment", strCTLFIELD);

                if (strCTLFIELD.Trim().Length > 0)
                {
                    SetTask("#" + strCTLFIELD, taskindex);
                }
            }
            else if (stype.ToLower() == "replacehtmlentities")
            {
                // Runs the editor's menu handler in task mode, with pTEditor, bTask and pTaskIndex
                // set, and closes the controller as soon as the handler returns.
                var obj = new frmMarcEditorController()
                    { pTEditor = this, bTask = true, pTaskIndex = taskindex };
                obj.MnuEditShortCutsReplaceHTMLEntities_Activated(this, new EventArgs());
                obj.Close();
            }
            else if (stype.ToLower() == "replace")
            {
                // Replace line fields: [1] find, [2] replace, [3] an integer option, optional [4]
                // field-to-action with [5] an integer em, and optional [6] a boolean. New tasks
                // use "", "", 0, "", -1 and false.
                var fh = new frmFindReplaceController();
                fh.TaskEditor_Window = this;
                fh.TaskIndex = taskindex;
                fh.LoadWindow();

                string strFind = "", strReplace = "", strFieldtoAction = "";
                int iSelectedModifyField = 0;
                int em = -1;
                var replaceAll = false;
                if (args != "")
                {
                    string[] args2 = args.Split("\t".ToCharArray());
                    strFind = args2[1];
                    strReplace = args2[2];
                    strFieldtoAction = string.Empty;
                    em = -1;
                    iSelectedModifyField = Convert.ToInt32(args2[3]);
                    if (args2.Length > 4)
                    {
                        // When the line has exactly five fields, reading [5] throws and the
                        // exception is caught. strFieldtoAction keeps [4] and em stays -1.
                        try{
                            strFieldtoAction = args2[4];
                            em = Convert.ToInt32(args2[5]);
                        }
                        catch{}
                    }

                    if (args2.Length > 6)
                    {
                        // Convert.ToBoolean accepts only "True" or "False" text, in any case.
                        replaceAll = Convert.ToBoolean(args2[6]);
                    }
                }
                
                fh.PopulateReplaceTask(strFind, strReplace, iSelectedModifyField, strFieldtoAction, em, replaceAll, false);
            }
            else if (stype.ToLower() == "delete" || stype.ToLower() == "add")
            {
                // Add and delete share one form, and stype tells it which one. Fields [1] to [3]
                // are required; up to five modifiers in [4] to [8] are optional, and any missing
                // one stays "".
                var fh = new frmMarcEditorBatchEditsController();
                fh.TaskEditor_Window = this;
                fh.TaskIndex = taskindex;
                fh.LoadWindow();

                string strField = "", strFTA = "";
                int iSelectedModifyField = -1;
                string strMod1 = "";
                string strMod2 = "";
                string strMod3 = ""; 
                string strMod4 = "";
                string strMod5 = "";

                if (args != "")
                {
                    string[] args2 = args.Split("\t".ToCharArray());
                    strField = args2[1];
                    strFTA = args2[2];
                    iSelectedModifyField = Convert.ToInt32(args2[3]);
                    if (args2.Length >= 5)
                        strMod1 = args2[4];
                    if (args2.Length >= 6)
                        strMod2 = args2[5];
                    if (args2.Length >= 7)
                        strMod3 = args2[6];
                    if (args2.Length >= 8)
                        strMod4 = args2[7];
                    if (args2.Length >= 9)
                        strMod5 = args2[8];
                }

                fh.PopulateAddDelete(strField, strFTA,
                                    iSelectedModifyField, stype,
                                    strMod1, strMod2, strMod3,
                                    strMod4, strMod5, false);
            }
            else if (stype.ToLower() == "editfield")
            {
                // Field [4] (find) and field [5] (replace) are read only when both are present. A
                // line ending at [4] leaves both empty.
                var fh = new frmMarcEditorBatchEditsController();
                fh.TaskEditor_Window = this;
                fh.TaskIndex = taskindex;
                fh.LoadWindow();

                string strField = "", strFTA = "";
                string strFind = "", strReplace = "";
                int iSelectedModifyField = 0;

                if (args != "")
                {
                    string[] args2 = args.Split("\t".ToCharArray());
                    strField = args2[1];
                    strFTA = args2[2];
                    iSelectedModifyField = Convert.ToInt32(args2[3]);
                    if (args2.Length > 5)
                    {
                        strFind = args2[4];
                        strReplace = args2[5];
                    }
                }

                fh.PopulateEditField(strField, strFTA, strFind, strReplace,
                    iSelectedModifyField, false);

            }
            else if (stype.ToLower() == "subfield_remove" || stype.ToLower() == "subfield_edit")
            {
                // Fields are [1] field, [2] subfield and [3] location data. For subfield_edit, [4]
                // is the find text and [5] a "start|end" pair. For subfield_remove, [4] is the
                // pair and find is cleared. Empty halves become "0", so "|3" gives 0 and 3. New
                // tasks start from 0 and 0.
                var fh = new frmMarcEditorBatchEditsController();
                fh.TaskEditor_Window = this;
                fh.TaskIndex = taskindex;
                fh.LoadWindow();

                var strField = "";
                var strSF = "";
                var strLocationData = "";
                var strFind = "";
                var strlocation = new string[] { "0", "0" };


                if (args != "" )
                {
                    string[] args2 = args.Split("\t".ToCharArray());
                    strField = args2[1];
                    strSF = args2[2];
                    strLocationData = args2[3];

                    strFind = args2[4];
                    if (stype.ToLower() == "subfield_remove")
                    {
                        strFind = "";
                        strlocation = args2[4].Split("|".ToCharArray());
                    }
                    else
                    {
                        strlocation = args2[5].Split("|".ToCharArray());
                    }

                    if (strlocation[0] == "")
                    {
                        strlocation[0] = "0";
                    }

                    if (strlocation[1] == "")
                    {
                        strlocation[1] = "0";
                    }
                }

                // Both location halves are converted to integers here.
                if (stype.ToLower() == "subfield_edit")
                {
                    fh.PopulateSubfieldReplace(
                            strField, strSF, strLocationData,
                            strFind,
                            Convert.ToInt32(strlocation[0]), 
                            Convert.ToInt32(strlocation[1]),
                            false);
                }
                else
                {
                    fh.PopulateSubfieldRemove(
                            strField, strSF, strLocationData,
                            Convert.ToInt32(strlocation[0]), 
                            Convert.ToInt32(strlocation[1]), 
                            false);
                }

            }
            else if (stype.ToLower() == "indicator")
            {
                // The file order is [1] field-to-action, [2] field, [3] first indicator, [4]
                // second indicator. They are assigned in that order regardless of the statement
                // order.
                var fh = new frmMarcEditorBatchEditsController();
                fh.TaskEditor_Window = this;
                fh.TaskIndex = taskindex;
                fh.LoadWindow();

                var FieldtoAction = "";
                var Field = "";
                var Indicator1 = "";
                var Indicator2 = "";

                if (args != "")
                {
                    string[] args2 = args.Split("\t".ToCharArray());
                    FieldtoAction = args2[1];
                    Indicator1 = args2[3];
                    Field = args2[2];
                    Indicator2 = args2[4];
                }

                fh.PopulateIndicator(FieldtoAction, Field, Indicator1, Indicator2, false);
            }
            else if (stype.ToLower() == "swap")
            {
                // Messages from the form are suppressed after LoadWindow. Fields [1] to [9] are
                // required. [10] to [14] are optional, with defaults source 1, forced data "",
                // target 0, portion 0 and subfield order false.
                var fh = new frmMarcEditorBatchEditsController();
                fh.TaskEditor_Window = this;
                fh.TaskIndex = taskindex;
                fh.LoadWindow();
                fh.SuppressMessages = true;

                var strSource = "";
                var strChange = "";
                var strTarget = "";
                var strField = "";
                var strFind = "";
                var strReplace = "";
                var strFTA = "";
                var iWhereType = 0;
                var iModifyField = 0;
                var iSource = 1;
                var iTarget = 0;
                var itaskPortion = 0;
                var sForcedData = "";
                var blnNewSubfieldOrder = false;

                if (args != "")
                {
                    string[] args2 = args.Split("\t".ToCharArray());
                    strSource = args2[1];
                    strChange = args2[2];
                    strTarget = args2[3];
                    strField = args2[4];
                    strFind = args2[5];
                    strReplace = args2[6];
                    strFTA = args2[7];
                    iWhereType = Convert.ToInt32(args2[8]);
                    iModifyField = Convert.ToInt32(args2[9]);
                    iSource = 1;
                    iTarget = 0;
                    itaskPortion = 0;

                    if (args2.Length >= 11)
                        iSource = Convert.ToInt32(args2[10]);

                    if (args2.Length >= 12)
                        sForcedData = args2[11];

                    if (args2.Length >= 13)
                        iTarget = Convert.ToInt32(args2[12]);
                    if (args2.Length >= 14)
                        itaskPortion = Convert.ToInt32(args2[13]);
                    if (args2.Length >= 15)
                        blnNewSubfieldOrder = Convert.ToBoolean(Convert.ToInt32(args2[14]));
                }

                fh.PopulateSwapField(strSource, strChange, strTarget, strField,
                        strFind, strReplace, strFTA, sForcedData, iWhereType, 
                        iModifyField, iSource, iTarget, itaskPortion, false, blnNewSubfieldOrder);
                
            }
            else if (stype.ToLower() == "copy")
            {
                // Fields [1] to [3] are required. Target field, field-to-action, overwrite and
                // append come from [4] to [7] when present. Overwrite and append stay as text,
                // defaulting to "false", and are passed to PopulateCopy unconverted.
                var fh = new frmMarcEditorBatchEditsController();
                fh.TaskEditor_Window = this;
                fh.TaskIndex = taskindex;
                fh.LoadWindow();
                fh.SuppressMessages = true;

                var strSource = "";
                var strTarget = "";
                var strSourceSF = "";
                

                var targetField = "";
                var strfta = "";
                var strForcedData = "";
                var blnOverwrite = "false";
                var blnAppend = "false";

                if (args != "")
                {
                    string[] args2 = args.Split("\t".ToCharArray());
                    strSource = args2[1];
                    strTarget = args2[2];
                    strSourceSF = args2[3];

                    targetField = "";
                    strfta = "";
                    strForcedData = "";
                    blnOverwrite = "false";
                    blnAppend = "false";

                    if (args2.Length >= 5 && (args2[4] != null))
                        targetField = args2[4];

                    if (args2.Length >= 6 && (args2[5] != null))
                        strfta = args2[5];

                    if (args2.Length >= 7 && (args2[6] != null))
                        blnOverwrite = args2[6];

                    if (args2.Length >= 8 && (args2[7] != null))
                        blnAppend = args2[7];
                }

                fh.PopulateCopy(strSource, strTarget, strSourceSF, 
                    targetField, strfta, blnOverwrite, blnAppend, false);
            }
            else if (stype.ToLower() == "task")
            {
                // Adds or replaces a TASK_LIST line just like CmdSelectTask, but leaves the picker
                // visible.
                if (cmbSelectTaskList.SelectedIndex >= 0)
                {
                    SetTask("TASK_LIST\t" + cmbSelectTaskList.SelectedValue?.ToString(),
                        (int)TaskTable.SelectedRow);
                }
            }
            else if (stype.ToLower() == "rdahelper")
            {
                // Only field [1] of the line is passed on, as one argument string. New tasks pass
                // "".
                var obj = new frmRDAHelperController()
                    {TaskEditor_Window = this, TaskIndex = taskindex};
                obj.LoadWindow();
                obj.SuppressMessages = true;
                string strArgs = "";

                if (args != "")
                    strArgs = args.Split("\t".ToCharArray())[1];

                obj.PopulateRDAHelper(strArgs, false);
            }
            else if (stype.ToLower() == "linkeddata")
            {
                // For an edit, fields [1] to [3] fill LCID, AUTOSUBJECT and VIAF. VIAFINDEX is
                // always "LC (NACO)". OCLCWORKID, OCLCFIELD, F3xx and RULESFILE come from [4] to
                // [7] when present, otherwise "0", "001", "0" and "". A new task passes an empty
                // table.
                var obj = new frmBuildLinksController() { 
                    TaskEditor_Window = this, 
                    TaskIndex = taskindex 
                };
                obj.LoadWindow();
                obj.SuppressMessages = true;
                var Args = new Hashtable();

                if (args != "")
                {
                    string[] args2 = args.Split("\t".ToCharArray());
                    Args["VIAF"] = args2[3];
                    Args["VIAFINDEX"] = "LC (NACO)";
                    Args["LCID"] = args2[1];
                    Args["AUTOSUBJECT"] = args2[2];
                    Args["OCLCWORKID"] = "0";
                    Args["OCLCFIELD"] = "001";
                    Args["RULESFILE"] = "";
                    Args["F3xx"] = "0";


                    if (args2.Length > 4)
                        Args["OCLCWORKID"] = args2[4];

                    if (args2.Length > 5)
                        Args["OCLCFIELD"] = args2[5];

                    if (args2.Length > 6)
                        Args["F3xx"] = args2[6];

                    if (args2.Length > 7)
                        Args["RULESFILE"] = args2[7];
                }

                obj.PopulateLinkedTask(Args, false);
            }
            else if (stype.ToLower() == "buildnewfield")
            {
                // PATTERN, ESCAPEDATA and REPLACEDATA come from [1] to [3]. ADDIFNOTPRESENT and
                // ALWAYSADD are added only when the line has them; otherwise the keys are absent
                // rather than empty.
                var obj = new frmBuildNewFieldController() { 
                    TaskEditor_Window = this, 
                    TaskIndex = taskindex };
                obj.LoadWindow();
                obj.SuppressMessages = true;
                Hashtable Args = new Hashtable();

                if (args != "")
                {
                    string[] args2 = args.Split("\t".ToCharArray());
                    Args["PATTERN"] = args2[1];
                    Args["ESCAPEDATA"] = args2[2];
                    Args["REPLACEDATA"] = args2[3];
                    if (args2.Length > 4)
                        Args["ADDIFNOTPRESENT"] = args2[4];

                    if (args2.Length > 5)
                        Args["ALWAYSADD"] = args2[5];
                }
                obj.PopulateBuildNewFieldTask(Args, false);
            }else if (stype.ToLower() == "lowercase" || stype.ToLower() == "uppercase" || 
                      stype.ToLower() == "initialcase" || stype.ToLower() == "titlecase" ||
                      stype.ToLower() == "initialcharactercase")
            {
                // The case-change types share one editor run in task mode. The inner switch is
                // case-sensitive, but in this class every caller passes these names lowercased,
                // either as CmdTaskAdd literals or through CmdEdit's ToLower.
                var fh = new frmMarcEditorController();
                fh.pTEditor = this;
                fh.bTask = true;
                fh.pTaskIndex = taskindex;
                
                switch (stype)
                {
                    case "lowercase":
                        fh.MnuEditChangeCasetoLower_Activated(this, new EventArgs());
                        break;
                    case "uppercase":
                        fh.MnuEditChangeCasetoUpper_Activated(this, new EventArgs());
                        break;
                    case "initialcase":
                        fh.MnuEditChangeCaseInitial_Activated(this, new EventArgs());
                        break;
                    case "titlecase":
                        fh.MnuEditChangeCaseTitle_Activated(this, new EventArgs());
                        break;
                    case "initialcharactercase":
                        fh.MnuEditChangeCaseCapitalizeInitial_Activated(this, new EventArgs());
                        break;
                }
                fh.Close();
            }
            else if (stype.ToLower() == "converttodecimal")
            {
                // Same pattern as the case-change branch: the editor's menu handler runs in task
                // mode with this controller and taskindex, then the editor is closed. The
                // clean-characters and blank-line branches below follow the same shape.
                var obj = new frmMarcEditorController() { 
                    pTEditor = this, bTask = true, pTaskIndex = taskindex };
                obj.MnuEditEditShortCutsMathToDecimalDegrees_Activated(this, new EventArgs());
                obj.Close();
            }
            else if (stype.ToLower() == "cleansmartcharacters")
            {
                var obj = new frmMarcEditorController() { 
                    pTEditor = this, bTask = true, pTaskIndex = taskindex };
                obj.MnuEditShortCutsClearSmartCharacters_Activated(this, new EventArgs());
                obj.Close();
            }
            else if (stype.ToLower() == "removeblanklines")
            {
                var obj = new frmMarcEditorController() { 
                    pTEditor = this, bTask = true, pTaskIndex = taskindex };
                obj.MnuToolsRemoveBlankLines_Activated(this, new EventArgs());
                obj.Close();
            }
        }
		#region List Helpers
		/// <summary>
		/// Shifts the selected rows by one position. Nothing moves if the selection already touches
		/// the edge in that direction.
		/// </summary>
		internal void MoveListViewItems(MoveDirection direction)
		{
			var helper = new helpers();
			int iSwitch = (int)direction;

			// With no selection it shows a message and leaves the table as it is.
			if (TaskTable.SelectedRows.Count <= 0)
			{
                helper.MessageBox(this, "No items selected to move.", "", false);
				return;
			}

			var indices = TaskTable.SelectedRows;
			var lstIndices = indices.ToArray();

			// Down needs the last selected row to sit above the final row, and Up needs the first
			// selected row to sit below row 0. For example, with 5 rows, moving row 4 down is
			// refused.
			if ((lstIndices.Length > 0) && ((direction == MoveDirection.Down && (int)lstIndices[(lstIndices.Length - 1)] 
					< ((int)tableController.GetRowCount() - 1)) || 
				((direction == MoveDirection.Up) && (int)lstIndices[0] > 0)))
			{

				// Rows are processed from the highest index down. Each row is removed and
				// re-inserted at its old index plus the offset. Moving rows 1 and 2 of 0,1,2,3,4
				// down gives 0,1,3,2,4 and then 0,3,1,2,4.
				for (int i = (lstIndices.Length - 1); i > -1; i--)
				{
					var ln = tableController.GetItem((int)lstIndices[i], 0);
					int index = (int)lstIndices[i] + iSwitch;
					tableController.DeleteItem((int)lstIndices[i]);

                    var tobj = new TObject(ln, "", "", "", "", "", "", "", "", "");
					tableController.Insert(tobj, index);
				}
			}
		}
		#endregion
		#endregion
		#endregion

		#region Outlets
		/// <summary>
		/// Outlets are filled from the frmTaskEditor nib and stay null until it loads, so
		/// AwakeFromNib and the handlers depend on that load.
		/// </summary>
		[Outlet]
		private AppKit.NSComboBox cmbSelectTaskList { get; set; }

		[Outlet]
		private AppKit.NSComboBox cmbTaskCommand { get; set; }

		[Outlet]
		private AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		private AppKit.NSButton cmdCopy { get; set; }

		[Outlet]
		private AppKit.NSButton cmdDebug { get; set; }

		[Outlet]
		private AppKit.NSButton cmdDelete { get; set; }

		[Outlet]
		private AppKit.NSButton cmdEdit { get; set; }

		[Outlet]
		private AppKit.NSButton cmdMoveDown { get; set; }

		[Outlet]
		private AppKit.NSButton cmdMoveUP { get; set; }

		[Outlet]
		private AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		private AppKit.NSButton cmdSelectTask { get; set; }

		[Outlet]
		private AppKit.NSButton cmdTaskAdd { get; set; }

		/// <summary>
		/// The paste menu item. AwakeFromNib enables it when the clipboard is set, and
		/// CopySelectedTask enables it after copying.
		/// </summary>
		[Outlet]
		private AppKit.NSMenuItem contentPasteTaskAction { get; set; }

		[Outlet]
		private AppKit.NSMenu ContextMenuParent { get; set; }

		[Outlet]
		private AppKit.NSTextField lbTaskName { get; set; }

		[Outlet]
		private AppKit.NSScrollView TableContainer { get; set; }

		/// <summary>
		/// Holds all the task rows. Column 0 of each row is the full task line that LoadTask reads
		/// and SaveMacro writes.
		/// </summary>
		[Outlet]
		private AppKit.NSTableView TaskTable { get; set; }

		[Outlet]
		private AppKit.NSTextField txtDescription { get; set; }
		#endregion
		
		/// <summary>
		/// Disposes each designer outlet and sets it to null. The null checks let this run more
		/// than once without disposing anything twice.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (this.cmdDebug != null)
			{
				this.cmdDebug.Dispose ();
				this.cmdDebug = null;
			}

			if (this.cmbSelectTaskList != null)
			{
				this.cmbSelectTaskList.Dispose ();
				this.cmbSelectTaskList = null;
			}

			if (this.cmbTaskCommand != null)
			{
				this.cmbTaskCommand.Dispose ();
				this.cmbTaskCommand = null;
			}

			if (this.cmdClose != null)
			{
				this.cmdClose.Dispose ();
				this.cmdClose = null;
			}

			if (this.cmdCopy != null)
			{
				this.cmdCopy.Dispose ();
				this.cmdCopy = null;
			}


			if (this.cmdDelete != null)
			{
				this.cmdDelete.Dispose ();
				this.cmdDelete = null;
			}

			if (this.cmdEdit != null)
			{
				this.cmdEdit.Dispose ();
				this.cmdEdit = null;
			}

			if (this.cmdMoveDown != null)
			{
				this.cmdMoveDown.Dispose ();
				this.cmdMoveDown = null;
			}

			if (this.cmdMoveUP != null)
			{
				this.cmdMoveUP.Dispose ();
				this.cmdMoveUP = null;
			}

			if (this.cmdSave != null)
			{
				this.cmdSave.Dispose ();
				this.cmdSave = null;
			}

			if (this.cmdSelectTask != null)
			{
				this.cmdSelectTask.Dispose ();
				this.cmdSelectTask = null;
			}

			if (this.cmdTaskAdd != null)
			{
				this.cmdTaskAdd.Dispose ();
				this.cmdTaskAdd = null;
			}

			if (this.contentPasteTaskAction != null)
			{
				this.contentPasteTaskAction.Dispose ();
				this.contentPasteTaskAction = null;
			}

			if (this.ContextMenuParent != null)
			{
				this.ContextMenuParent.Dispose ();
				this.ContextMenuParent = null;
			}

			if (this.lbTaskName != null)
			{
				this.lbTaskName.Dispose ();
				this.lbTaskName = null;
			}

			if (this.TableContainer != null)
			{
				this.TableContainer.Dispose ();
				this.TableContainer = null;
			}

			if (this.TaskTable != null)
			{
				this.TaskTable.Dispose ();
				this.TaskTable = null;
			}

			if (this.txtDescription != null)
			{
				this.txtDescription.Dispose ();
				this.txtDescription = null;
			}
		}

        #region Custom frmTaskEditorController constructors

        // Called when created from unmanaged code
        public frmTaskEditorController(nint handle) : base (handle)
        {
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public frmTaskEditorController(NSCoder coder) : base (coder)
        {
        }

        // Call to load from the XIB/NIB file
        public frmTaskEditorController() : base("frmTaskEditor")
        {
        }
        #endregion

        #region Temp Event Overrides
        /// <summary>
        /// Puts "#" in front of every selected row, so the debugger skips it. Running it twice
        /// gives "##x", and each UncommentSelected call removes one "#".
        /// </summary>
        [Action("CommentSelected:")]
        void CommentSelected(Foundation.NSObject sender)
        {
            if (this.TaskTable.SelectedRowCount > 0)
            {
                var selRows = this.TaskTable.SelectedRows;
                var indices = selRows.ToArray();
                for (var i = indices.Length - 1; i > -1; i--)
                {
                    tableController.SetItem(new TObject("#" + tableController.GetItem((int)indices[i], 0), "", "", "", "", "", "", "", "", ""), (int)indices[i]);
                }
            }
        }

        /// <summary>
        /// Joins the selected rows in ascending order, each followed by "\n". For example, "a" and
        /// "b" give "a\nb\n". The text is stored in objClip and paste is enabled.
        /// </summary>
        [Action("CopySelectedTask:")]
        void CopySelectedTask(Foundation.NSObject sender)
        {
            var helper = new helpers();
            var buffer = "";
            if (this.TaskTable.SelectedRowCount > 0)
            {
                var selRows = this.TaskTable.SelectedRows;
                var indices = selRows.ToArray();
                for (var i = 0; i < indices.Length; i++)
                {
                    buffer += tableController.GetItem((int)indices[i], 0) + "\n"; 
                }
                this.contentPasteTaskAction.Enabled = true;
                objClip.CopyData(buffer);
                helper.MessageBox(this, "Task Actions have been copied to the clipboard.", "", false);
            }
        }

        /// <summary>
        /// Wraps the selection in a counted loop. "#STARTLOOP:x=N" goes before the first selected
        /// row and "#ENDLOOP" after the last. An empty or cancelled answer adds nothing, and
        /// non-numeric text is rejected. Unselected rows between the first and last selected ones
        /// also end up inside the loop.
        /// </summary>
        [Action("mnuActionCounterLoop:")]
        void mnuActionCounterLoop(Foundation.NSObject sender)
        {
            var helper = new helpers();
            if (this.TaskTable.SelectedRowCount == 0)
            {
                helper.MessageBox(this, "You must select the task actions you want to loop", "", false);
                return;
            }
            
            var txt = "";
            txt = helper.InputBox(this.Window, "Counter Loop", 
                "Perform task a specific number of times", "1");
            if (!string.IsNullOrEmpty(txt))
            {
                if (!helper.IsNumeric(txt))
                {
                    helper.MessageBox(this, "Counter must be a numeric", "", false);
                    return;
                }

                // The end marker is inserted first so that inserting the start marker at s does
                // not shift e. For example, with rows 2 to 4 and count 3, "#ENDLOOP" goes in at 5
                // and "#STARTLOOP:x=3" at 2, leaving the block at 3 to 5.
                if (this.TaskTable.SelectedRowCount == 1)
                {
                    var s = (int)this.TaskTable.SelectedRow;
                    tableController.Insert(new TObject("#ENDLOOP", "", "", "", "", "", "", "", "", ""), s + 1);
                    tableController.Insert(new TObject("#STARTLOOP:x=" + txt, "", "", "", "", "", "", "", "", ""), s);
                }
                else
                {
                    var selRows = this.TaskTable.SelectedRows;
                    var selectedIdx = selRows.ToArray();
                    var s = (int)selectedIdx[0];
                    var e = (int)selectedIdx[selectedIdx.Length - 1];

                    tableController.Insert(new TObject("#ENDLOOP", "", "", "", "", "", "", "", "", ""), e + 1);
                    tableController.Insert(new TObject("#STARTLOOP:x=" + txt, "", "", "", "", "", "", "", "", ""), s);
                }
            }
        }

        /// <summary>
        /// Same wrapping as the counter loop, but the marker is "#STARTLOOP:r" followed by the raw
        /// input, such as "=0" or "&gt;5".
        /// </summary>
        [Action("mnuActionResultsLoop:")]
        void mnuActionResultsLoop(Foundation.NSObject sender)
        {
            var helper = new helpers();
            if (this.TaskTable.SelectedRowCount == 0)
            {
                helper.MessageBox(this, "You must select the task actions you want to loop", "", false);
                return;
            }

            var txt = "";
            txt = helper.InputBox(this.Window, "Results Loop", "Perform task based on results (expected values where x is a number: =x, >x, <x" , "=0");
            if (!string.IsNullOrEmpty(txt))
            {
                // Spaces and the =, > and < characters are trimmed from the ends only for the
                // numeric check. The untrimmed text is what gets stored, so "> 5" becomes
                // "#STARTLOOP:r> 5".
                var t = txt.Trim("=>< ".ToCharArray());
                if (!helper.IsNumeric(t))
                {
                    helper.MessageBox(this, "Counter must be a numeric", "", false);
                    return;
                }

                if (this.TaskTable.SelectedRowCount == 1)
                {
                    var s = (int)this.TaskTable.SelectedRow;
                    tableController.Insert(new TObject("#ENDLOOP", "", "", "", "", "", "", "", "", ""), s + 1);
                    tableController.Insert(new TObject("#STARTLOOP:r" + txt, "", "", "", "", "", "", "", "", ""), s);
                }
                else
                {
                    var selRows = this.TaskTable.SelectedRows;
                    var selectedIdx = selRows.ToArray();
                    var s = (int)selectedIdx[0];
                    var e = (int)selectedIdx[selectedIdx.Length - 1];

                    tableController.Insert(new TObject("#ENDLOOP", "", "", "", "", "", "", "", "", ""), e + 1);
                    tableController.Insert(new TObject("#STARTLOOP:r" + txt, "", "", "", "", "", "", "", "", ""), s);
                }
            }
        }

        /// <summary>
        /// Inserts the clipboard lines, in order, starting at the selected row's index, which
        /// pushes that row down. With no selection they go in at row 0. Blank pieces are skipped.
        /// For example, "a\nb\n" with row 3 selected puts a at 3 and b at 4.
        /// </summary>
        [Action("PasteTaskItems:")]
        void PasteTaskItems(Foundation.NSObject sender)
        {
            var helpers = new helpers(); 
            var rInt = 0;
            if (this.TaskTable.SelectedRow > -1)
            {
                rInt = (int)this.TaskTable.SelectedRow;
            }
            var tasks = objClip.GetData().Split("\n".ToCharArray());
            foreach(var task in tasks)
            {
                if (task.Trim().Length > 0)
                {
                    tableController.Insert(new TObject(task, "", "", "", "", "", "", "", "", ""), rInt);
                    rInt++;
                }
            }
        }

        /// <summary>
        /// Removes exactly one leading "#" from each selected row that has one, and leaves other
        /// rows unchanged. A "#ENDLOOP" row becomes "ENDLOOP", which the debugger no longer skips.
        /// </summary>
        [Action("UncommentSelected:")]
        void UncommentSelected(Foundation.NSObject sender)
        {
            if (this.TaskTable.SelectedRowCount > 0)
            {
                var selRows = this.TaskTable.SelectedRows;
                var indices = selRows.ToArray();
                for (var i = indices.Length - 1; i > -1; i--)
                {
                    if (tableController.GetItem((int)indices[i], 0).StartsWith("#"))
                    {
                        tableController.SetItem(new TObject(tableController.GetItem((int)indices[i], 0).Substring(1), "", "", "", "", "", "", "", "", ""), (int)indices[i]);
                    }
                }
            }
        }

        #endregion

        //strongly typed window accessor
        public new frmTaskEditor Window
		{
			// Casts the base window to frmTaskEditor. helper.SizeLabels in AwakeFromNib and the
			// InputBox calls receive this typed window.
			get { return (frmTaskEditor)base.Window; }
		}
	}
}
