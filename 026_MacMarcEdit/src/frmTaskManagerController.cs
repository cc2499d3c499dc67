/*
 * Shows the user's saved tasks in a table grouped by group name, and lets the user create, clone,
 * edit, delete, rename, group, back up, export, import and relink them. The list is read from a
 * tab-separated index file, `_tasks.txt`, in the task data folder. Each line holds an optional
 * `group|` prefix with the task name, then the task file's name, then a short field. LoadMacros
 * rebuilds the table and group combo box from that file. The usual change is to edit
 * `DataSource.objList`, then call SaveMacros, which rewrites the index from the table, and then
 * LoadMacros again. A `_tasks.lock` file and a `_tasks.bak` copy guard the index while it is
 * rewritten.
 */
using System;

using Foundation;
using AppKit;
using ObjCRuntime;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq;

namespace Mac_MarcEdit
{
	public partial class frmTaskManagerController : NSWindowController
	{
		/// <summary>
		/// Editor window that opened this manager; CmdClose_Activated calls its ReloadTasks, so it
		/// must be set before the user closes this window.
		/// </summary>
		private frmMarcEditorController pCaller;
		#region globals
		/// <summary>
		/// Rows shown in TaskListTableView. Task rows and group header rows are kept in one flat
		/// `objList`, and row indexes in the table are used directly as indexes into that list.
		/// </summary>
		TableControllerDataSource DataSource = new TableControllerDataSource(null);
		/// <summary>
		/// Action that cmdGroups runs next. Cmb_Manage_Task_Activated sets it, and it stays `none`
		/// until one of the group actions is chosen.
		/// </summary>
		GroupOperations pOperation = GroupOperations.none;
		/// <summary>
		/// Group actions that can be bound to cmdGroups; `unassign` is handled through
		/// RemoveGroupAssociation rather than through the button.
		/// </summary>
		enum GroupOperations
		{
			none = -1,
			assign = 0,
			unassign = 1,
			deletegroup = 2,
			rename = 3
		}
		/// <summary>
		/// Clipboard held in `clsGlobal` and handed to every task editor opened from here, so
		/// copied steps can move between editors.
		/// </summary>
		private clsTaskClipboard _TaskClipboard = clsGlobal._TaskClipboard;
		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public frmTaskManagerController (IntPtr handle) : base (handle)
		{
			
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmTaskManagerController (NSCoder coder) : base (coder)
		{
			
		}

		/// <summary>
		/// Set by the caller after construction; the getter simply returns whatever was assigned,
		/// which may be null.
		/// </summary>
		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}
		// Call to load from the XIB/NIB file
		public frmTaskManagerController () : base ("frmTaskManager")
		{
		}
		#endregion
		//strongly typed window accessor
		public new frmTaskManager Window {
			get {
				return (frmTaskManager)base.Window;
			}
		}

		/// <summary>
		/// Wires the buttons and combo boxes to their handlers, binds the table to DataSource and
		/// its delegate, then fills the table from disk.
		/// </summary>
		public override void AwakeFromNib () 
		{
			this.Window.BackgroundColor = NSColor.White;
			base.AwakeFromNib ();
			this.cmdClose.Activated += CmdClose_Activated;
			this.cmdRunAction.Activated += this.CmdRunAction_Activated;
			cmb_manage_task.Activated += Cmb_Manage_Task_Activated;
			cmdGroups.Activated += CmdGroups_Activated;
			helpers a = new helpers();
			a.SizeLabels(this.Window, null);
			// The data source and delegate must be attached before LoadMacros, which adds rows and
			// calls ReloadData on this table.
			this.TaskListTableView.DataSource = this.DataSource;
			this.TaskListTableView.Delegate = new TableViewDelegate(this, this.DataSource);
			LoadMacros();
		}

		#region action operations
		/// <summary>
		/// Runs whichever group action was last picked in cmb_manage_task; with `none` nothing
		/// happens.
		/// </summary>
		private void CmdGroups_Activated(object sender, System.EventArgs e)
		{
			switch (pOperation)
			{
				case GroupOperations.assign:
					AssignGroup();
					break;
				case GroupOperations.deletegroup:
					DeleteGroup();
					break;
				case GroupOperations.rename:
					RenameGroup();
					break;
				case GroupOperations.unassign:
					//do nothing..this should be covered elsewhere
					break;
			}
		}
		/// <summary>
		/// Removes a group by clearing the group name of every row that carries it, header row
		/// included. After the save and reload the group has no members, so no header is rebuilt
		/// for it.
		/// </summary>
		private void DeleteGroup()
		{
			// GetGroup returns null when the combo text is not an existing group name, and nothing
			// is changed in that case.
			string selGroup = GetGroup(cmbGroups.SelectedValue.ToString());
			if (selGroup != null)
			{
				// Walks the rows from the last one down to index 0.
				for (int i = (int)this.TaskListTableView.RowCount - 1; i > -1; i--)
				{
					if (DataSource.objList[i].GroupName == selGroup)
					{
						DataSource.objList[i].GroupName = null;
					}
					else if (DataSource.objList[i].isGroup && DataSource.objList[i].GroupName == selGroup)
					{
						this.DataSource.DeleteRow(i, false);
					}
				}
				// The save writes the rows without the cleared prefix, and the reload then
				// rebuilds the table and the group list from the file.
				SaveMacros();
				LoadMacros();
			}
		}
		/// <summary>
		/// Prompts for a new name and renames the selected group through the data source. An empty
		/// or cancelled answer leaves the names unchanged, but the list is still saved and
		/// reloaded.
		/// </summary>
		private void RenameGroup()
		{
			helpers h = new helpers();
			if (cmbGroups.SelectedIndex > -1)
			{
				string selGroup = cmbGroups.SelectedValue.ToString();
				string newName = h.InputBox(this.Window, "Enter New Group Name", "Enter new group name", "");
				if (!string.IsNullOrEmpty(newName))
				{
					DataSource.UpdateGroupName(selGroup, newName);
				}
				SaveMacros();
				LoadMacros();
			}
		}
		/// <summary>
		/// Puts every selected row into the group shown in cmbGroups, then saves and reloads so the
		/// rows move under that group's header.
		/// </summary>
		private void AssignGroup()
		{
			helpers h = new helpers();
			// Trailing spaces are trimmed so that the `group|` prefix written by SaveMacros
			// matches the name the user picked.
			string group_name = cmbGroups.SelectedValue.ToString().TrimEnd();
			if (group_name != null)
			{
				if (TaskListTableView.SelectedRowCount > 0)
				{
					for (int i = 0; i < this.TaskListTableView.RowCount; i++)
					{
						if (this.TaskListTableView.IsRowSelected(i))
						{
							// If a header row is selected, its name is changed too, but SaveMacros
							// skips header rows, so this has no lasting effect.
							this.DataSource.objList[i].GroupName = group_name;
						}
					}
					SaveMacros();
					LoadMacros();
				}
			}
		}
		/// <summary>
		/// Takes the selected tasks out of their groups; after the reload they appear among the
		/// ungrouped rows at the top.
		/// </summary>
		private void RemoveGroupAssociation()
		{
			helpers h = new helpers();
			if (TaskListTableView.SelectedRows.Count > 0)
			{
				for (int i = 0; i < this.TaskListTableView.RowCount; i++)
				{
					if (this.TaskListTableView.IsRowSelected(i))
					{
						// An empty string works the same as null here, because SaveMacros writes
						// no `|` prefix when the group name is null or empty.
						this.DataSource.objList[i].GroupName = "";
					}
				}
			}
			SaveMacros();
			LoadMacros();
		}
		/// <summary>
		/// Adds a new group name to cmbGroups only. Nothing is written to the index, so the group
		/// lasts only until a task is assigned to it; otherwise the next LoadMacros, which refills
		/// the combo from the file, drops it.
		/// </summary>
		private void CreateNewTaskGroup()
		{
			helpers h = new helpers();
			string g_name = "";
			g_name = h.InputBox(this.Window, "Enter Group Name", "New Group", "");
			if (!string.IsNullOrEmpty(g_name))
			{
				// Rejects a name that exactly matches an existing group name; the comparison is
				// case-sensitive.
				if (GetGroup(g_name) == null)
				{
					this.cmbGroups.Add(NSObject.FromObject(g_name));
				}
				else
				{
					h.MessageBox(this, "Duplicate Group Name.  Group names must be unique.", "", false, false);
				}
			}
			h.DoEvents();
		}
		/// <summary>
		/// Looks the name up among the groups returned by the data source. It returns the matching
		/// entry, or null when there is no match or the list is null.
		/// </summary>
		private string GetGroup(string name)
		{
			string[] names = DataSource.GetGroups("");
			string return_val = null;
			if (names != null)
			{
				foreach (string n in names)
				{
					if (n == name)
					{
						return_val = n;
						break;
					}
				}
			}
			return return_val;
		}
		#endregion action operations
		#region actions

		/// <summary>
		/// Dispatches on the position of the chosen item in cmb_manage_task, so the cases must stay
		/// in step with the order of the items in the window's layout file.
		/// </summary>
		private void Cmb_Manage_Task_Activated(object sender, EventArgs e)
		{
			if (cmb_manage_task.SelectedIndex > -1)
			{
				switch ((int)this.cmb_manage_task.SelectedIndex)
				{
					// Items 0, 2 and 8 only reveal the group combo and button and bind pOperation;
					// the work happens when cmdGroups is pressed. The other items run at once.
					case 0:
						this.cmdGroups.StringValue = "Assign Group";
						this.cmbGroups.Hidden = false;
						this.cmdGroups.Hidden = false;
						this.pOperation = GroupOperations.assign;
						break;
					case 1:
						BackupTasks();
						break;
					case 2:
						this.cmdGroups.StringValue = "Delete Group";
						this.cmbGroups.Hidden = false;
						this.cmdGroups.Hidden = false;
						this.pOperation = GroupOperations.deletegroup;
						break;
					case 3:
						ExportSelectedTasks();
						break;
					case 4:
						ImportTasks();
						break;
					case 5:
						CreateNewTaskGroup();
						break;
					case 6:
						RelinkTasks();
						break;
					case 7:
						RemoveGroupAssociation();
						break;
					case 8:
						this.cmdGroups.StringValue = "Rename Seleted Group";
						this.cmbGroups.Hidden = false;
						this.cmdGroups.Hidden = false;
						this.pOperation = GroupOperations.rename;
						break;
					default:
						helpers h = new helpers();
						h.MessageBox(this, "Action not defined.", "Task Management Error", false, false);
						break;
				}
			}
			else
			{
				helpers h = new helpers();
				h.MessageBox(this, "Action not selected.", "Task Managment Error", false, false);
			}
		}
		/// <summary>
		/// Dispatches on the position of the item chosen in cmb_Actions: 0 clones, 1 deletes, 2
		/// edits and 3 creates a task.
		/// </summary>
		private void CmdRunAction_Activated(object sender, EventArgs e)
		{
			if (cmb_Actions.SelectedIndex > -1)
			{
				switch ((int)this.cmb_Actions.SelectedIndex)
				{
					case 0:
						CloneTask();
						break;
					case 1:
						DeleteTasks();
						break;
					case 2:
						EditSelectedTask();
						break;
					case 3:
						CreateNewTask();
						break;
					default:
						helpers h = new helpers();
						h.MessageBox(this, "Action not defined.", "Task Action Error", false, false);
						break;
				}
			}
			else
			{
				helpers h = new helpers();
				h.MessageBox(this, "Action not defined.", "Task Action Error", false, false);
			}
		}
		#endregion actions

		#region task functions

		/// <summary>
		/// Packs the selected tasks into a zip archive whose layout ImportTasks can read back. Each
		/// task file is copied into a temporary folder under a name that encodes the task name, and
		/// that folder is then zipped to the chosen path.
		/// </summary>
		private void ExportSelectedTasks()
		{
			helpers h = new helpers();
			if (TaskListTableView.SelectedRow < 0)
			{
				h.MessageBox(this, "You must select a task(s) to export", "User Input Error", false, false);
			}
			else
			{
				string FileLocation = h.SaveDialog(this.Window, "Save File", Environment.GetFolderPath(Environment.SpecialFolder.Desktop), new string[] { "task" });
				// An empty path from the save dialog means the user cancelled, so nothing is
				// exported.
				if (FileLocation.Trim().Length == 0)
				{
					return;
				}
				FastZip fz = new FastZip();
				string sourceDirectory;
				sourceDirectory = Path.GetTempPath();
				if (!sourceDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					sourceDirectory += Path.DirectorySeparatorChar.ToString();
				}
				try
				{
					// The `task_temp` folder is shared with ImportTasks and is emptied first, so
					// files left from an earlier run do not end up in the archive.
					sourceDirectory += "task_temp" + Path.DirectorySeparatorChar.ToString();
					if (!Directory.Exists(sourceDirectory))
					{
						// Try to create the directory.
						Directory.CreateDirectory(sourceDirectory);
					}
					else
					{
						Directory.Delete(sourceDirectory, true);
						Directory.CreateDirectory(sourceDirectory);
					}
					char[] invalidChars = Path.GetInvalidFileNameChars();
					for (int item = 0; item < TaskListTableView.RowCount; item++)
					{
						if (TaskListTableView.IsRowSelected(item))
						{
							// Characters that are not allowed in file names are dropped from the
							// task name, and `.-` separates it from the original file name. For
							// example, task `Fix 245` stored as `tasksfile-a.txt` is written as
							// `Fix 245.-tasksfile-a.txt`.
							String file_name = new String(DataSource.GetItem(item, 0).Where(y => !invalidChars.Contains(y)).ToArray());
							File.Copy(DataSource.GetItem(item, 1), sourceDirectory + file_name + ".-" + Path.GetFileName(DataSource.GetItem(item, 1)), true);
						}
					}
					// The zip is built in a temporary file and only then moved over the chosen
					// path, so an existing file at that path is replaced only after the archive
					// has been created.
					String temp_file = h.GenerateTempFile();
					fz.CreateZip(temp_file, sourceDirectory, true, "");
					try
					{
						if (File.Exists(FileLocation))
						{
							File.Delete(FileLocation);
						}
						File.Move(temp_file, FileLocation);
						h.MessageBox(this, "Files have been generated", "Export Tasks", false, false);
					}
					catch (Exception ex)
					{
						h.MessageBox(this, ex.ToString(), "Export Error", false, false);
					}
				}
				catch (Exception ex)
				{
					h.MessageBox(this, ex.ToString(), "Export Error", false, false);
				}
			}
		}
		/// <summary>
		/// Opens the task editor on the selected task, using a `.lock` file next to the task file
		/// to mark it as being edited.
		/// </summary>
		private void EditSelectedTask()
		{
			helpers h = new helpers();
			string path = string.Empty;
			if (TaskListTableView.SelectedRow > -1)
			{
				path = DataSource.GetItem((int)TaskListTableView.SelectedRow, 1);
				// A lock left from another session stops the edit unless the user agrees to remove
				// it; if the delete fails, that error is ignored.
				if (System.IO.File.Exists(path + ".lock"))
				{
					if (!h.MessageBox(this, "File is currently locked for edit.  Should the lock be removed?", "Task Locked", true, true))
					{
						return;
					}
					else
					{
						try
						{
							System.IO.File.Delete(path + ".lock");
						}
						catch { }
					}
				}
				frmTaskEditorController Editor = new frmTaskEditorController();
				Editor.TaskName = DataSource.GetItem((int)TaskListTableView.SelectedRow, 1);
				Editor.objClip = _TaskClipboard;
				Editor.TaskPath = path; 
				// The lock is created just before the editor is shown and deleted once ShowWindow
				// returns.
				CreateLockFile(path + ".lock");
				Editor.Window.Center();
				Editor.ShowWindow(this);
				RemoveLockFile(path + ".lock");

			}
		}
		/// <summary>
		/// Adds tasks from a `.task` or `.zip` archive, or from a single task file. Each extracted
		/// file gets a new GUID-based name in the task data folder and a row in the index.
		/// TASK_LIST references between the imported files are then rewritten to point at the new
		/// names.
		/// </summary>
		private void ImportTasks()
		{
			helpers h = new helpers();
			Hashtable pathTable = new Hashtable();
			// The dialog returns an empty string on cancel, which skips the whole import.
			string FileLocation = h.OpenDialog(this, "Import Task Export File", Environment.GetFolderPath(Environment.SpecialFolder.Desktop), new string[] { "task", "zip", "txt" }, true);
			if (FileLocation != "")
			{
				FastZip fz = new FastZip();
				string sourceDirectory;
				sourceDirectory = Path.GetTempPath();
				if (!sourceDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					sourceDirectory += Path.DirectorySeparatorChar.ToString();
				}
				try
				{
					sourceDirectory += "task_temp" + Path.DirectorySeparatorChar.ToString();
					if (!Directory.Exists(sourceDirectory))
						// Try to create the directory.
						Directory.CreateDirectory(sourceDirectory);
					else
					{
						Directory.Delete(sourceDirectory, true);
						Directory.CreateDirectory(sourceDirectory);
					}
				}

				catch { }
				// Archives are unpacked into `task_temp`; any other file is copied there as-is, so
				// the loop below handles both cases the same way.
				if (FileLocation.ToLower().EndsWith(".task") || FileLocation.ToLower().EndsWith(".zip"))
				{
					try
					{
						fz.ExtractZip(FileLocation, sourceDirectory, "");
					}
					catch
					{
						h.MessageBox(this, "Unable to import export file.  Please ensure that this file is in the correct format.", "Import Task Error", false, false);
						return;
					}
				}
				else
				{
					try
					{
						System.IO.File.Copy(FileLocation, Path.Combine(sourceDirectory, Path.GetFileName(FileLocation)), true);
					}
					catch
					{
						h.MessageBox(this, "Unable to import task file.", "", false, false);
						return;
					}
				}
				// Every file found in the temporary folder is imported, whatever its name.
				String[] Files = Directory.GetFiles(sourceDirectory);
				String overrideFilePath = h.TaskDataPath(false);
				foreach (String file in Files)
				{
					String BaseName = Path.GetFileName(file);
					String TaskName = "";
					// Splits the export name at `.-`. For `Fix 245.-tasksfile-a.txt`, BaseName
					// becomes `Fix 245` and TaskName becomes `tasksfile-a.txt`, taking the text
					// after 7 + 2 characters. Without the separator, BaseName is the whole file
					// name and TaskName stays empty.
					if (BaseName.IndexOf(".-") > -1)
					{
						BaseName = BaseName.Substring(0, BaseName.IndexOf(".-"));
						TaskName = Path.GetFileName(file) as string;
						TaskName = TaskName.Substring(BaseName.Length + 2);
					}
					// A fresh GUID (format `N`, 32 hex digits) gives each imported task a new
					// storage file, so existing task files are not reused.
					String StorageName = h.TaskDataPath(false) + "tasksfile-" + Guid.NewGuid().ToString("N") + ".txt";
					// pathTable maps each task's old file name to its new path for FixPaths. A
					// repeated key, such as two files without the `.-` separator, is not added
					// again, and the user is warned instead.
					if (!pathTable.ContainsKey(TaskName))
					{
						pathTable.Add(TaskName, StorageName);
					}
					else
					{
						h.MessageBox(this, "All paths to your task lists may not have imported correctly...the tool has run into a problem.  Sorry.  Please check your task list and edit appropriately", "Import Task Error", false, false);
					}
					if (File.Exists(StorageName))
					{
						if (!h.MessageBox(this, "Importing these files will overwrite existing data.  Would you like to continue?", "Import Task: Overwrite File", true, true))
						{
							h.MessageBox(this, "Process has been terminated.", "Import Process Complete", false, false);
							return;
						}
					}
					System.DateTime curr = DateTime.Now;
					// The contents are copied as UTF-8 without a byte-order mark.
					File.Create(StorageName).Close();
					StreamReader sr = new StreamReader(file, new UTF8Encoding(false));
					String data = sr.ReadToEnd();
					sr.Close();
					StreamWriter sw = new StreamWriter(StorageName, false, new UTF8Encoding(false));
					sw.Write(data);
					sw.Close();
					// Appends the imported task to the index under its recovered name. The reload
					// after each file keeps the table, which SaveMacros writes from, up to date
					// with the rows already added.
					SaveMacros(BaseName, StorageName);
					LoadMacros();
				}
				// Second pass, run once every file has its new name: only files that contain
				// TASK_LIST lines are rewritten, but every file in the table is rewritten with its
				// current text.
				foreach (String key in pathTable.Keys)
				{
					StreamReader sr = new StreamReader(pathTable[key].ToString(), new UTF8Encoding(false));
					String data = sr.ReadToEnd();
					sr.Close();
					if (data.IndexOf("TASK_LIST") > -1)
					{
						data = FixPaths(data, pathTable);
					}
					StreamWriter sw = new StreamWriter(pathTable[key].ToString(), false, new UTF8Encoding(false));
					sw.Write(data);
					sw.Close();
				}
				try
				{
					Directory.Delete(sourceDirectory, true);
				}
				catch (Exception e)
				{
					h.MessageBox(this, e.ToString(), "Import Task Error", false, false);
				}
			}
		}
		/// <summary>
		/// Rewrites the third tab-separated field of every line that starts with TASK_LIST. The
		/// field gets the new path of the first pathTable key found inside it; other lines pass
		/// through unchanged.
		/// </summary>
		private String FixPaths(String tmp_contents, Hashtable htable)
		{
			// Line endings are normalised to `\n` first, so that the split below gives one entry
			// per line for CRLF, CR-only and LF files.
			if (tmp_contents.IndexOf("\r\n") > -1)
			{
				tmp_contents = tmp_contents.Replace("\r\n", "\n");
			}
			else if (tmp_contents.IndexOf("\r") > -1)
			{
				tmp_contents = tmp_contents.Replace("\r", "\n");
			}
			String[] records = tmp_contents.Split("\n".ToCharArray());
			for (int i = 0; i < records.Length; i++)
			{
				if (records[i].StartsWith("TASK_LIST"))
				{
					String[] data = records[i].Split("\t".ToCharArray());
					foreach (String key in htable.Keys)
					{
						// Substring match: a field holding `C:\old\tasksfile-a.txt` matches the
						// key `tasksfile-a.txt` and becomes that task's new storage path. Each
						// TASK_LIST line must have at least three tab-separated fields.
						if (data[2].IndexOf(key) > -1)
						{
							data[2] = htable[key].ToString();
							break;
						}
					}
					records[i] = String.Join("\t", data);
				}
			}
			// Lines are joined again with the platform newline, so an imported file's original
			// line endings are not kept.
			tmp_contents = String.Join(Environment.NewLine, records);
			return tmp_contents;
		}
		/// <summary>
		/// Turns the action buttons on or off and marks the read-only state in the title and with a
		/// red table background.
		/// </summary>
		private void EditTasks(bool bEnabled)
		{
			cmdRunAction.Enabled = bEnabled;
			cmdManage_Task.Enabled = bEnabled;

			if (bEnabled == false)
			{
				this.Window.Title = "Task Manager: EDITING LOCKED...USING LOCAL NETWORKED TASKS";
				TaskListTableView.BackgroundColor = NSColor.Red;
			}

			else
			{
				this.Window.Title = "Task Manager";
				TaskListTableView.BackgroundColor = NSColor.White;
			}
		}
		/// <summary>
		/// Resets each row view's background before the table is refilled.
		/// </summary>
		private void ClearTableBackground()
		{
			for (int i = 0; i < this.TaskListTableView.RowCount; i++)
			{
				this.TaskListTableView.GetRowView(i, false).BackgroundColor = NSColor.Clear;
			}
		}
		/// <summary>
		/// Rebuilds the table and the group combo box from `_tasks.txt`. Ungrouped tasks come
		/// first, then each group in sorted-key order as a header row followed by its tasks. Index
		/// lines whose task file no longer exists are skipped.
		/// </summary>
		private void LoadMacros()
		{
			// Task lists keyed by group name. `[DEFAULT]` is created up front so ungrouped tasks
			// always have a list, and it is left out of the group loop below.
			SortedDictionary<string, List<TObject>> Macros = new SortedDictionary<string, List<TObject>>();
            Macros.Add("[DEFAULT]", new List<TObject>());
            helpers h = new helpers();
			StreamReader sr = null;
			//clear out the data
			this.DataSource.ClearAllItems();
			cmbGroups.RemoveAll();
			ClearTableBackground();
            // A task data path containing `.network` is treated as shared, and editing is turned
            // off.
            if (h.TaskDataPath(false).IndexOf(".network") > -1)
            {
                EditTasks(false);
            }
			else
			{
				EditTasks(true);
			}
            // Recovery from the backup: the index is restored from `_tasks.bak` when it is
            // missing, or when it exists but is zero bytes long.
            if (File.Exists(h.TaskDataPath(false) + "_tasks.txt") == false && File.Exists(h.TaskDataPath(false) + "_tasks.bak") == true)
            {
				try
				{
					File.Copy(h.TaskDataPath(false) + "_tasks.bak", h.TaskDataPath(false) + "_tasks.txt", false);
				}
				catch { }
			}
			else if (File.Exists(h.TaskDataPath(false) + "_tasks.txt") == true && File.Exists(h.TaskDataPath(false) + "_tasks.bak") == true)
			{
				FileInfo preferences = new FileInfo(h.TaskDataPath(false) + "_tasks.txt");
				if (preferences.Length == 0)
				{
					try
					{
						File.Copy(h.TaskDataPath(false) + "_tasks.bak", h.TaskDataPath(false) + "_tasks.txt", true);
					}
					catch { }
				}
			}
			try
            {
                if (File.Exists(h.TaskDataPath(false) + "_tasks.txt"))
                {
                    sr = new StreamReader(h.TaskDataPath(false) + "_tasks.txt", Encoding.UTF8);
                    string macro_path = "";
                    string[] macrodata;
                    int row = 1;
                    while (sr.Peek() > -1)
                    {
                        macro_path = sr.ReadLine();
						if (macro_path.Trim().Length > 0)
						{
							// Each line must contain at least one tab, because field 1 is read
							// without a check. An exception from a malformed line ends the load
							// and is reported by the catch below.
							macrodata = macro_path.Split("\t".ToCharArray());
							string tempPath = macrodata[1];
							// Only the file name of an absolute path is kept, so tasks always
							// resolve inside the current task data folder. For example,
							// `/old/place/tasksfile-a.txt` becomes TaskDataPath +
							// `tasksfile-a.txt`.
							if (Path.IsPathRooted(tempPath))
							{
								tempPath = h.TaskDataPath(false) + Path.GetFileName(tempPath);
							}
							else
							{
								tempPath = h.TaskDataPath(false) + tempPath;
							}
							if (System.IO.File.Exists(tempPath))
							{
								//the file exists here....so anything converted should work.
								string Group = "";
								// A `Cleanup|Fix 245` name field yields Group `Cleanup` and task
								// name `Fix 245`; only the first two pieces around a `|` are used.
								if (macrodata[0].IndexOf("|") > -1)
								{
									Group = macrodata[0].Split("|".ToCharArray())[0];
									macrodata[0] = macrodata[0].Split("|".ToCharArray())[1];
								}
								TObject pKeyMacro = new TObject(
									macrodata[0],
									tempPath, 
									GetDescription(tempPath),
									"", "","","","","",
									"");
								// Tasks with a group are also tagged with it, so a later
								// SaveMacros writes the prefix back.
								if (!string.IsNullOrEmpty(Group))
								{
									pKeyMacro.GroupName = Group;
									if (!Macros.ContainsKey(Group))
									{
										List<TObject> objs = new List<TObject>();
										objs.Add(pKeyMacro);
										Macros.Add(Group, objs);
									}
									else
									{
										List<TObject> objs = Macros[Group];
										objs.Add(pKeyMacro);
										Macros[Group] = objs;
									}
								}
								else
								{
									List<TObject> objs = Macros["[DEFAULT]"];
									objs.Add(pKeyMacro);
									Macros["[DEFAULT]"] = objs;
								}
								row++;
							}
						}
                    }
                    sr.Close();
                    int macrocount = Macros.Keys.Count;
                    // Ungrouped tasks go in first so they appear at the top, above any header row.
                    List<TObject> Objs = Macros["[DEFAULT]"];
                    foreach (TObject key in Objs)
                    {
                        this.DataSource.AddRow(key, false);
                    }
                    // Each group header row is a TObject with isGroup set and both its name and
                    // GroupName set to the key; the group's tasks follow it.
                    foreach (string key in Macros.Keys)
                    {
						if (key != "[DEFAULT]")
						{
							TObject obj = new TObject(key, "","","","","","","","","");
							obj.isGroup = true;
							obj.GroupName = key;
							this.DataSource.AddRow(obj, false);
							this.cmbGroups.Add(NSObject.FromObject(key));
							foreach (TObject Enum in Macros[key])
							{
								this.DataSource.AddRow(Enum, false);
							}
						}
                    }
                    TaskListTableView.ReloadData();
                }
                else
                {
					// With no index file, an empty one is created, and the task data folder too
					// when that is missing.
					if (!Directory.Exists(h.TaskDataPath(false)))
					{

						DirectoryInfo di = Directory.CreateDirectory(h.TaskDataPath(false));
						File.Create(h.TaskDataPath(false) + "_tasks.txt").Close();
					}
					else
					{
						File.Create(h.TaskDataPath(false) + "_tasks.txt").Close();
					}
                }
            }
            catch (Exception e)
            {
                h.MessageBox(this, "The following Exception occurred while trying to load your task list: \n" + e.ToString(), "", false, false);
				if (sr != null)
					sr.Close();
			}
			if (sr != null)
				sr.Close();

		}
		/// <summary>
		/// Asks for a new name for the selected task and stores it in that row's column1. The save
		/// writes it to the index, and the reload shows it.
		/// </summary>
		private void RenameTask()
		{
			helpers h = new helpers();
			if (TaskListTableView.SelectedRow > -1)
			{
				string newName = h.InputBox(this.Window, "Rename Selected Task", "Rename task: " + this.DataSource.GetItem((int)TaskListTableView.SelectedRow, 0), "");
				if (string.IsNullOrEmpty(newName) == false)
				{
					this.DataSource.objList[(int)TaskListTableView.SelectedRow].column1 = newName;
					SaveMacros();
					LoadMacros();
				}
			}
		}
		/// <summary>
		/// Writes a zip of the whole task data folder, including subfolders, to the path chosen by
		/// the user.
		/// </summary>
		private void BackupTasks()
		{
			helpers h = new helpers();
			string fileLocation = h.SaveDialog(this.Window, "Archive File", h.ConfigPath(), new string[] { "zip", "*.*" });
			try
			{
				if (System.IO.Directory.Exists(h.TaskDataPath(false)))
				{
					FastZip FZ = new FastZip();
					// FastZip walks the folder recursively because of the `true` argument, and the
					// null filter includes every file.
					FZ.CreateZip(fileLocation, h.TaskDataPath(false), true, null);
				}
			}
			catch (Exception ex)
			{
				h.MessageBox(this, "Back up wasn't able to save.\nException Message: \n" + ex.Message, "", false, false);
				return;
			}
			h.MessageBox(this, "Back has been saved successfully.", "", false, false);
		}
		/// <summary>
		/// Deletes the files of the selected tasks after one confirmation; delete errors are
		/// ignored file by file.
		/// </summary>
		private void DeleteTasks()
		{
			helpers h = new helpers();
			bool? bStatus = null;
			List<string> files = new List<string>();
			if (TaskListTableView.SelectedRowCount > 0)
			{
				if (bStatus == null)
					bStatus = h.MessageBox(this, "Are you sure you want to delete this task?", "Delete Task", true, true);
				if (bStatus == false)
					return;
				// The paths are collected first, from the last row down, and deleted afterwards.
				for (int i = (int)TaskListTableView.RowCount - 1; i > -1; i--)
				{
					if (this.TaskListTableView.IsRowSelected(i))
					{
						files.Add(this.DataSource.GetItem(i, 1));
					}
				}
				if (files.Count > 0)
				{
					foreach (string file in files)
					{
						try
						{
							if (System.IO.File.Exists(file))
							{
								System.IO.File.Delete(file);
							}
						}
						catch { }
					}
				}
				// The deleted rows are still in the table, so the save still lists them in the
				// index; the reload drops them because their files no longer exist.
				SaveMacros();
				LoadMacros();
			}
			else
			{
				h.MessageBox(this, "You must select an item to delete.", "Task Management Error", false, false);
			}
		}
		/// <summary>
		/// Adds existing task files from the data folder to the index without copying them, naming
		/// each task after its file.
		/// </summary>
		private void RelinkTasks()
		{
			helpers h = new helpers();
			string files = h.OpenDialogMultipleFiles(this, "Link Files", h.TaskDataPath(false), new string[] { "txt" }, true);
			if (files.Length > 0)
			{
				string data = System.IO.File.ReadAllText(h.TaskDataPath(false) + "_tasks.txt", Encoding.UTF8);
				if (!data.EndsWith(Environment.NewLine))
				{
					data += Environment.NewLine;
				}
				// The dialog returns several paths joined by `|`, so the string is split on that
				// character here.
				foreach (string file in files.Split("|".ToCharArray()))
				{
					// Each new line has the form `name<TAB>name<TAB>`, and the task name is the
					// file name, such as `a.txt<TAB>a.txt<TAB>`. The table is not reloaded here.
					data += Path.GetFileName(file) + "\t" + Path.GetFileName(file) + "\t" + Environment.NewLine;
				}
				System.IO.File.WriteAllText(h.TaskDataPath(false) + "_tasks.txt", data, Encoding.UTF8);
				h.MessageBox(this, "Selected files have been added to the current task index at: \nFile: " + h.TaskDataPath(false) + "_tasks.txt", "", false, false);
			}
		}
		/// <summary>
		/// Copies the selected task's file to a new timestamped file and adds it to the index under
		/// the entered name.
		/// </summary>
		private void CloneTask()
		{
			helpers h = new helpers();
			string NewTaskName = "";
			if (TaskListTableView.SelectedRowCount == 0)
			{
				h.MessageBox(this, "You must select the task you wish to clone.", "User Input Error", false, false);
				return;
			}
			else
			{
				DateTime curr = DateTime.Now;
				NewTaskName = h.InputBox(this.Window, "Clone a Task", "Enter a Task Name", "");
				if (string.IsNullOrEmpty(NewTaskName) == false)
				{
					// The name is made of a four-digit year, then month and day separated by
					// underscores, then hour, minute and second run together and the unpadded
					// milliseconds, so two clones in the same millisecond would get the same name.
					string fileName = h.TaskDataPath(false) + "tasksfile-" + curr.Year.ToString("0000") + "_" + curr.Month.ToString("00") + "_" + curr.Day.ToString("00") + "_" + curr.Hour.ToString("00") + curr.Minute.ToString("00") + curr.Second.ToString("00") + curr.Millisecond.ToString() + ".txt";
					System.IO.File.Copy(this.DataSource.GetItem((int)TaskListTableView.SelectedRow, 1), fileName, true);
					SaveMacros(NewTaskName, fileName);
					LoadMacros();
				}
			}
		}
		/// <summary>
		/// Creates an empty task file with a timestamped name, built the same way as in CloneTask,
		/// and adds it to the index under the entered name.
		/// </summary>
		private void CreateNewTask()
		{
			helpers h = new helpers();
			string NewTaskName = "";
			DateTime curr = DateTime.Now;
			NewTaskName = h.InputBox(this.Window, "Enter Task Name", "Enter Task Name", "");
			if (string.IsNullOrEmpty(NewTaskName) == false)
			{
				string fileName = h.TaskDataPath(false) + "tasksfile-" + curr.Year.ToString("0000") + "_" + curr.Month.ToString("00") + "_" + curr.Day.ToString("00") + "_" + curr.Hour.ToString("00") + curr.Minute.ToString("00") + curr.Second.ToString("00") + curr.Millisecond.ToString() + ".txt";

				FileStream fs = System.IO.File.Create(fileName);
				fs.Flush();
				fs.Close();
				SaveMacros(NewTaskName, fileName);
				LoadMacros();
			}
		}
		#endregion task functions
		#region main window functions

		/// <summary>
		/// Tells the calling editor to reload its tasks before this window closes.
		/// </summary>
		private void CmdClose_Activated(object sender, EventArgs e)
		{
			MarcEditor_Window.ReloadTasks();
			this.Close();
		}
		/// <summary>
		/// Returns the description taken from the first line of a task file, or an empty string.
		/// </summary>
		private string GetDescription(string p)
		{
			try
			{
				StreamReader sr = new StreamReader(p);
				string read_data = sr.ReadLine();
				sr.Close();
				// `#DESCRIPTION#Trim fields` gives `Trim fields`, and `#Trim fields` also gives
				// `Trim fields`. A first line with no leading `#` gives an empty string.
				if (read_data.StartsWith("#DESCRIPTION#"))
				{
					return read_data.Substring("#DESCRIPTION#".Length);
				}
				else if (read_data.StartsWith("#"))
				{
					return read_data.Substring("#".Length);
				}
				else
				{
					return "";
				}
			}
			catch
			{
				// An unreadable file, or an empty one whose first line comes back null, also gives
				// an empty string.
				return "";
			}
		}

		/// <summary>
		/// Rewrites `_tasks.txt` from the current table rows. When newMacroName is not blank, it
		/// then appends one more row for that task.
		/// </summary>
		private void SaveMacros(String newMacroName="", String newMacroPath="", 
			String newMacroShort = "")
		{
			helpers h = new helpers();
			// Polls for another writer's lock file at most three times, 500 ms apart, and tells
			// the user on the third check if it is still there.
			for (int x = 0; x < 3; x++)
			{
				if (!File.Exists(h.TaskDataPath(false) + "_tasks.lock"))
				{
					break;
				}
				else
				{
					System.Threading.Thread.Sleep(500);
				}
				if (x == 2)
				{
					h.MessageBox(this, "Task file is in use...Unable to perform save operation at this time.", "", false, false);
				}
			}

			StreamWriter sw = null;
			try 
			{
				// Takes the lock and copies the current index to `_tasks.bak` before the writer
				// below truncates it.
				CreateLockFile(h.TaskDataPath(false) + "_tasks.lock");
				if (System.IO.File.Exists(h.TaskDataPath(false) + "_tasks.txt"))
				{
					try
					{
						File.Copy(h.TaskDataPath(false) + "_tasks.txt", h.TaskDataPath(false) + "_tasks.bak", true);
					}
					catch { }
				}
                sw = new StreamWriter(h.TaskDataPath(false) + "_tasks.txt", false, Encoding.UTF8);
                String newRow = "";
				for (int row = 0; row < this.TaskListTableView.RowCount; row++)
				{
					string groupName = "";
					// Header rows are skipped, because LoadMacros rebuilds them from each task's
					// `group|` prefix.
					if (this.DataSource.objList[row].isGroup == false)
					{
						groupName = this.DataSource.objList[row].GroupName;
						if (string.IsNullOrEmpty(this.DataSource.objList[row].GroupName))
						{
							groupName = "";
						}
						else
						{
							groupName += "|";
						}
						// Each row is written as `[group|]name<TAB>file name<TAB>column 2`, with
						// only the file name kept, as LoadMacros expects.
						newRow = groupName + this.DataSource.GetItem(row, 0) + "\t" +
						Path.GetFileName(this.DataSource.GetItem(row, 1)) + "\t" + this.DataSource.GetItem(row, 2);
						if (newRow.Trim().Length > 0)
							sw.WriteLine(newRow);
					}
				}
				// Absolute paths are reduced to the file name to keep the same format; a relative
				// path is written as given.
				if (newMacroName.Trim().Length > 0)
				{
					if (Path.IsPathRooted(newMacroPath))
					{
						newRow = newMacroName + "\t" + Path.GetFileName(newMacroPath) + "\t" + newMacroShort;
					}
					else
					{
						newRow = newMacroName + "\t" + newMacroPath + "\t" + newMacroShort;
					}
					sw.WriteLine(newRow);
				}
			} 
			catch (Exception ex)
			{
                h.MessageBox(this, "An error occurred while writing your task list:\n" + ex.ToString(), "", false, false);
				if (sw != null)
					sw.Close();	
			}
			if (sw != null)
				sw.Close();
			// Once the writer is closed, the lock is removed and the new index is copied to the
			// backup.
			RemoveLockFile(h.TaskDataPath(false) + "_tasks.lock");
			if (File.Exists(h.TaskDataPath(false) + "_tasks.txt"))
			{
				try
				{
					File.Copy(h.TaskDataPath(false) + "_tasks.txt", h.TaskDataPath(false) + "_tasks.bak", true);
				}
				catch { }
			}
		}

		/// <summary>
		/// Creates an empty marker file, or truncates an existing one. It returns false on any
		/// error instead of throwing.
		/// </summary>
		private bool CreateLockFile(String path) 
		{
			try
			{
				System.IO.File.Create(path).Close();
				return true;
			}
			catch { }
			return false;
		}
		
		/// <summary>
		/// Deletes the marker file and returns false if the delete throws; callers ignore the
		/// result.
		/// </summary>
		private bool RemoveLockFile(String path)
		{
			try
			{
				File.Delete(path);
				return true; 
			}
			catch { }
			return false;
		}
		#endregion
	}
}
