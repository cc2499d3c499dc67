/*
 * Lists the database services stored in an XML file and lets the user add, edit, delete or pick
 * them. AwakeFromNib wires the controls, fills the database table from pPath through ReadDbs, and
 * uses HideButtons to switch between an editing mode and a selection mode. Edits open a Z39.50 or
 * SRU properties window, and that window calls Reload when it saves. New entries first take the
 * next number from the file's config id counter. In selection mode the user copies rows into a
 * second, orderable table, and CmdSelectDatabase saves their ids to the batch settings before
 * asking the host window to reload.
 */
using System;
using Foundation;
using AppKit;
using System.CodeDom.Compiler;
using System.Xml;
namespace Mac_MarcEdit
{
	[Register("frmZ3950ManageDatabases")]
	public class frmZ3950ManageDatabases : NSWindow
	{
		public frmZ3950ManageDatabases(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public frmZ3950ManageDatabases(NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}

	[Register("frmZ3950ManageDatabasesController")]
	public class frmZ3950ManageDatabasesController : NSWindowController
	{
		/// <summary>
		/// Backs tableDatabaseList, whose columns ReadDbs fills as 0 = service id, 1 = name, 2 =
		/// type.
		/// </summary>
		TableController tableController;
		/// <summary>
		/// Backs TableOrder, which holds the user's ordered picks in selection mode, each as one
		/// text column of the form "id: 5: Name".
		/// </summary>
		TableController orderController;
		bool pbModify;
		/// <summary>
		/// True puts the window in selection mode; set it before the window loads, because
		/// AwakeFromNib reads it only once, through SetButtons.
		/// </summary>
		public bool HideButtons 
		{
			get { return this.pbModify; }
			set { this.pbModify = value;}
			}

		/// <summary>
		/// Window to refresh after a selection is saved; when it is null, CmdSelectDatabase saves
		/// but leaves this window open.
		/// </summary>
		internal frmZ3950Controller pHost;
		/// <summary>
		/// Path of the XML database file; it must be set before the window loads, because
		/// AwakeFromNib passes it to XmlDocument.Load through ReadDbs.
		/// </summary>
		internal string pPath = "";
		public frmZ3950ManageDatabasesController(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public frmZ3950ManageDatabasesController(NSCoder coder) : base(coder)
		{
		}

		public frmZ3950ManageDatabasesController() : base("frmZ3950ManageDatabases")
		{
		}

		/// <summary>
		/// The controllers are created before ReadDbs runs, because ReadDbs fills tableController.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			cmdClose.Activated += CmdClose_Activated;
            this.tableController = new TableController(tableDatabaseList);
            this.orderController = new TableController(TableOrder);

            mnuZ3950.Activated += MnuZ3950_Activated;
            mnuSRU.Activated += MnuSRU_Activated;


            cmdDelete.Activated += CmdDelete_Activated;
            cmdModify.Activated += CmdModify_Activated;
            tableDatabaseList.Activated += TableDatabaseList_Activated;
            cmdUp.Activated += CmdUp_Activated;
            cmdDown.Activated += CmdDown_Activated;

            cmdSelectDatabase.Activated += CmdSelectDatabase_Activated;
            ReadDbs(pPath);
			SetButtons(HideButtons);
			helpers guihelper = new helpers();
			guihelper.SizeLabels(this.Window, null);
		}

        /// <summary>
        /// Rebuilds the order table from the current selection on each activation, so earlier picks
        /// are replaced, not appended; in editing mode the order table is only cleared.
        /// </summary>
        private void TableDatabaseList_Activated(object sender, EventArgs e)
        {
   
            orderController.ClearItems();
            if (HideButtons == true && tableDatabaseList.SelectedRowCount > 0)
            {
                for (int i = 0; i < tableController.GetRowCount(tableDatabaseList); i++)
                {
                    if (tableDatabaseList.IsRowSelected(i))
                    {
                        // The row text keeps both id and name, and CmdSelectDatabase later parses
                        // the id back out of exactly this layout.
                        orderController.Add(new TObject("id: " + tableController.GetItem(i, 0) + ": " + tableController.GetItem(i, 1), "", "", "", "", "", "", "", "", ""));
                    }
                }
            }
        }

        /// <summary>
        /// Turns the ordered picks into a semicolon-separated list of ids and saves it as
        /// config/current_id in the batch settings file, which is a separate path from pPath.
        /// </summary>
        void CmdSelectDatabase_Activated(object sender, EventArgs e)
        {
            helpers guihelper = new helpers();
            string dbIds = "";
            for (int i = 0; i < orderController.GetRowCount(); i++)
            {
                // Drops the "id:" prefix and the leading spaces, so "id: 12: LOC" becomes "12:
                // LOC".
                string fullentry = orderController.GetItem(i, 0).Substring("id:".Length).TrimStart();
                // Keeps the text before the first colon, so "12: LOC" adds "12;"; colons inside
                // the name don't matter because only the first one counts.
                dbIds = dbIds + fullentry.Substring(0, fullentry.IndexOf(":")).Trim(": ".ToCharArray()) + ";";

            }
            // Removes the final separator, so picks 12 then 5 give "12;5"; with no picks the saved
            // value is empty.
            dbIds = dbIds.TrimEnd(";".ToCharArray());
            cxmlini.BatchSaveSettings(guihelper.MEBatchPath(), "config", "current_id", dbIds);
            if (pHost != null)
            {
                this.pHost.LoadDefault();
                this.Close();
            }

        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();

        }

        private void CmdDown_Activated(object sender, EventArgs e)
        {
            // The selected row must exist and must not be the last one, so index + 1 is always a
            // valid position.
            if (TableOrder.SelectedRowCount > 0 && TableOrder.SelectedRow < (TableOrder.RowCount - 1))
            {
                int intTest = (int)TableOrder.SelectedRow;
                TObject tobjTest = orderController.GetRow((int)TableOrder.SelectedRow);
                // Removes the row and reinserts the saved copy one place lower; the row at index 2
                // of 4 moves to index 3.
                orderController.DeleteItem(intTest);
                orderController.Insert(tobjTest, intTest + 1);
            }

        }

        /// <summary>
        /// Mirrors CmdDown_Activated: the row at index 0 can't move, and any other row is
        /// reinserted one place higher.
        /// </summary>
        private void CmdUp_Activated(object sender, EventArgs e)
        {
            if (TableOrder.SelectedRowCount > 0 && TableOrder.SelectedRow > 0)
            {
                int intTest = (int)TableOrder.SelectedRow;
                TObject tobjTest = orderController.GetRow((int)TableOrder.SelectedRow);
                orderController.DeleteItem(intTest);
                orderController.Insert(tobjTest, intTest - 1);
            }

        }

        /// <summary>
        /// Opens one properties window for each selected row and passes it the id from column 0.
        /// </summary>
        private void CmdModify_Activated(object sender, EventArgs e)
        {
            helpers guihelper = new helpers();
			if (tableDatabaseList.SelectedRowCount > 0)
			{
			
                for (int i = 0; i < tableController.GetRowCount(tableDatabaseList); i++)
				{
					if (tableDatabaseList.IsRowSelected(i) == true)
					{
                        string sID = tableController.GetItem(i, 0);
                        // The type column chooses the editor: anything other than "sru", in any
                        // case, opens the Z39.50 editor with a numeric id, so that id has to parse
                        // as an integer.
                        if (tableController.GetItem(i,2).ToLower() != "sru")
                        {
                            var frmProp = new frmZ3950DatabasePropertiesController();
                            frmProp.LoadWindow();
                            frmProp.pManageHost = this;
                            frmProp.ppath = pPath;
                            frmProp.LoadDatabaseProperites(pPath, Convert.ToInt32(sID));
                            frmProp.Window.Center();
                            frmProp.ShowWindow(this);
                        }
                        else
                        {
                            var frmProp = new frmSRUPropertiesController();
                            frmProp.LoadWindow();
                            frmProp.pManageHost = this;
                            frmProp.LoadRecord(sID);
                            frmProp.Window.Center();
                            frmProp.ShowWindow(this);
                        }
                    }
				}
			}

		}

		/// <summary>
		/// Removes the service element whose id attribute matches each selected row's id, using an
		/// XPath match on pPath.
		/// </summary>
		private void CmdDelete_Activated(object sender, EventArgs e)
		{
			helpers guihelper = new helpers();
			if (tableDatabaseList.SelectedRowCount > 0)
			{
                for (int i = 0; i < tableController.GetRowCount(tableDatabaseList); i++)
				{
					if (tableDatabaseList.IsRowSelected(i) == true)
					{
                        string sID = tableController.GetItem(i, 0);
                        cxmlini.BatchDeleteSettings(pPath, "service[@id='" + sID + "']", null);
                        // Refills the table from the file after each deletion.
                        Reload();
                    }
				}
			}
		}

        /// <summary>
        /// Reserves a new id and opens the SRU editor for it.
        /// </summary>
        void MnuSRU_Activated(object sender, EventArgs e)
        {
            helpers guihelper = new helpers();
            string sid = "";

            // Reads the running id counter from config/id, passing -100 as the default, so getting
            // -100 back means no counter was read.
            cxmlini.BatchGetSettings(pPath, "config", "id", "-100", ref sid);

            if (Convert.ToInt32(sid) == -100)
            {
                guihelper.MessageBox(this, "Unable to create new databases.", "Database Creation Error", false, false);
                return;
            }
            // The counter is advanced and written back before the editor opens: a stored 7 becomes
            // 8, and the new record uses id 8 even if the editor is then closed without saving.
            int pid = Convert.ToInt32(sid) + 1;
            cxmlini.BatchSaveSettings(pPath, "config", "id", pid.ToString());
            var frmProp = new frmSRUPropertiesController();
            frmProp.Window.Center();
            frmProp.pManageHost = this;
            frmProp.LoadRecord(pid.ToString());
            frmProp.ShowWindow(this);
        }

        /// <summary>
        /// Reserves an id the same way as MnuSRU_Activated, but passes the new id and pPath to the
        /// Z39.50 editor.
        /// </summary>
        void MnuZ3950_Activated(object sender, EventArgs e)
        {
            helpers guihelper = new helpers();
            string sid = "";

            cxmlini.BatchGetSettings(pPath, "config", "id", "-100", ref sid);
           
            if (Convert.ToInt32(sid) == -100)
            {
                guihelper.MessageBox(this, "Unable to create new databases.", "Database Creation Error", false, false);
                return;
            }
            int pid = Convert.ToInt32(sid) + 1;
            cxmlini.BatchSaveSettings(pPath, "config", "id", pid.ToString());
            var frmProp = new frmZ3950DatabasePropertiesController();
            frmProp.Window.Center();
            frmProp.pManageHost = this;
            frmProp.LoadDatabaseProperites(pPath, pid);
            frmProp.ShowWindow(this);

        }


		/// <summary>
		/// True hides the add, delete and modify buttons and shows the select button; false does
		/// the reverse.
		/// </summary>
		private void SetButtons(bool bset)
		{
			cmdAdd.Hidden = bset;
			cmdDelete.Hidden = bset;
			cmdModify.Hidden = bset;
			cmdSelectDatabase.Hidden = !bset;
		}

		/// <summary>
		/// The properties windows call this after they save.
		/// </summary>
		internal void Reload()
		{
			ReadDbs(pPath);
		}

		/// <summary>
		/// Clears the table and rebuilds it from every mebatch_db/service element in the file.
		/// </summary>
		private void ReadDbs(string sPath)
		{
			tableController.ClearItems();
			
			XmlDocument xRead = new XmlDocument();
			xRead.Load(sPath);

			XmlNodeList nList = xRead.SelectNodes("mebatch_db/service");
			if (nList != null)
			{
				var count = 0;
				foreach (XmlNode nNode in nList)
				{
					try
					{

                        // If a service lacks its id attribute, name or type, SelectSingleNode
                        // returns null and the exception that follows is swallowed, so that
                        // service is not listed.
                        tableController.Add(new TObject(nNode.SelectSingleNode("@id").InnerText,
                        nNode.SelectSingleNode("name").InnerText,
                        nNode.SelectSingleNode("type").InnerText,
                        "", "", "", "", "", "", ""));
                           

                    
						count = count + 1;
					}
					catch { }
				}
			}
		}



        #region NSWindow Properties

        /// <summary>
        /// Gives a typed view of the base window, cast to the registered window class.
        /// </summary>
        public new frmZ3950ManageDatabases Window
        {
            get { return (frmZ3950ManageDatabases)base.Window; }
        }
        #endregion

		[Outlet]
		private NSPopUpButton cmdAdd { get; set; }

		[Outlet]
		private NSButton cmdClose { get; set; }

		[Outlet]
		private NSButton cmdDelete { get; set; }

		[Outlet]
		private NSButton cmdDown { get; set; }

		[Outlet]
		private NSButton cmdModify { get; set; }

		[Outlet]
		private NSButton cmdSelectDatabase { get; set; }

		[Outlet]
		private NSButton cmdUp { get; set; }

		[Outlet]
		private NSMenuItem mnuSRU { get; set; }

		[Outlet]
		private NSMenuItem mnuZ3950 { get; set; }

		[Outlet]
		private NSTableView tableDatabaseList { get; set; }

		[Outlet]
		private NSTableView TableOrder { get; set; }

		/// <summary>
		/// Disposes each designer outlet that is set and clears its reference.
		/// </summary>
		private void ReleaseDesignerOutlets ()
		{
			if (cmdSelectDatabase != null) {
				cmdSelectDatabase.Dispose ();
				cmdSelectDatabase = null;
			}

			if (TableOrder != null) {
				TableOrder.Dispose ();
				TableOrder = null;
			}

			if (cmdUp != null) {
				cmdUp.Dispose ();
				cmdUp = null;
			}

			if (cmdDown != null) {
				cmdDown.Dispose ();
				cmdDown = null;
			}

			if (cmdAdd != null) {
				cmdAdd.Dispose ();
				cmdAdd = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdDelete != null) {
				cmdDelete.Dispose ();
				cmdDelete = null;
			}

			if (cmdModify != null) {
				cmdModify.Dispose ();
				cmdModify = null;
			}

			if (mnuSRU != null) {
				mnuSRU.Dispose ();
				mnuSRU = null;
			}

			if (mnuZ3950 != null) {
				mnuZ3950.Dispose ();
				mnuZ3950 = null;
			}

			if (tableDatabaseList != null) {
				tableDatabaseList.Dispose ();
				tableDatabaseList = null;
			}
		}
    }
}
