/*
 * Manages the list of XML conversion functions kept as tab-separated lines in function_list.dat in
 * the configuration folder. When the window's nib wakes, the controller builds a TableController
 * over the table view, wires the buttons and loads the file into xmllist, adding one single-cell
 * row per entry so that table row i and xmllist[i] describe the same function. Add and Modify open
 * an edit window that holds a reference back to this controller, while Delete removes the entry
 * from both lists, rewrites the file and reloads it. On close, the parent tools controller is
 * asked to rebuild its own list. TableController, TableControllerDataSource and TObject are
 * general table helpers: row objects with ten string cells, kept in a list that a table view reads
 * through data-source callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Foundation;
using AppKit;
using System.IO;

namespace Mac_MarcEdit
{
	public partial class frmXMLFunctionsController : NSWindowController
	{
        /// <summary>
        /// Created in AwakeFromNib and used by BuildList, so BuildList must not run before the nib
        /// has woken.
        /// </summary>
        private TableController tableController;
        /// <summary>
        /// When set, the owning tools controller whose list is rebuilt as this window closes.
        /// </summary>
        internal MarcToolsController objParent;
        /// <summary>
        /// Holds helpers.xml_funct entries in file order, parallel to the table rows, so a selected
        /// row index is also an index into this list.
        /// </summary>
        ArrayList xmllist = new ArrayList();		

		public frmXMLFunctionsController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmXMLFunctionsController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Loads the window from the nib named "frmXMLFunctions".
		/// </summary>
		public frmXMLFunctionsController () : base ("frmXMLFunctions")
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

            // The TableController makes itself the table's data source, so it has to exist before
            // BuildList adds rows.
            tableController = new TableController(lstTable);           

            cmdClose.Activated += CmdClose_Activated;
            cmdADd.Activated += CmdADd_Activated;
            cmdDelete.Activated += CmdDelete_Activated;
            cmdModify.Activated += CmdModify_Activated;           

            helpers h = new helpers();
            h.SizeLabels(this.Window);
			
            BuildList();
		}

        /// <summary>
        /// Rebuilding the parent's list first lets it show any functions added, changed or deleted
        /// here.
        /// </summary>
        public override void Close()
        {
            if (objParent != null)
            {
                objParent.BuildList();
            }

            base.Close();
        }

        /// <summary>
        /// Reloads everything from disk: both xmllist and the table rows are cleared first, so
        /// calling this again never duplicates entries. A missing file leaves both lists empty.
        /// </summary>
        internal void BuildList()
        {
            helpers h = new helpers();
            string[] a = new string[7];
            string file = h.ConfigPath() + "function_list.dat";
            StreamReader objSR;
            string sHold = string.Empty;
            int i = 0;
            helpers.xml_funct xmlFunct = new helpers.xml_funct();

            xmllist.Clear();

            tableController.ClearItems();

            if (File.Exists(file))
            {
                // The file is read as Windows-1252 (code page 1252), the same encoding CmdDelete
                // uses when it writes the file.
                objSR = new StreamReader(file, System.Text.Encoding.GetEncoding(1252));

                while (objSR.Peek() > -1)
                {
                    sHold = objSR.ReadLine();

                    // Blank or whitespace-only lines are skipped, so they add no row.
                    if (sHold.Trim().Length > 0)
                    {
                        // Fields are name, path, start type, end type, two flag strings and an
                        // engine number. A line with more than seven tab-separated fields makes
                        // CopyTo throw, because the array holds only seven.
                        sHold.Split('\t').CopyTo(a, 0);

                        xmlFunct.sname = a[0];
                        // Expands the {XSLT} placeholder to the XSLT folder without its trailing
                        // separator, e.g. "{XSLT}/x.xsl" with folder "/a/b/" becomes "/a/b/x.xsl"
                        // rather than "/a/b//x.xsl".
                        xmlFunct.spath = a[1].Replace("{XSLT}", h.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));
                        // The third and fourth fields must be integers; they are cast to
                        // helpers.xml_type for the start and end formats.
                        xmlFunct.start = (helpers.xml_type)Convert.ToInt32(a[2]);
                        xmlFunct.end = (helpers.xml_type)Convert.ToInt32(a[3]);
                        // Trailing fields that were never filled are still null; these checks turn
                        // them into empty flag strings and an engine number of 0.
                        if (a[4] == null) { a[4] = string.Empty; }
                        if (a[5] == null) { a[5] = string.Empty; }
                        if (a[6] == null) { a[6] = "0"; }
                        xmlFunct.toMarc8 = a[4];
                        xmlFunct.getRemote = a[5];
                        xmlFunct.lEngine = Convert.ToInt32(a[6]);


                        xmllist.Add(xmlFunct);

                        // Only the function name is shown, in the first cell of the row.
                        tableController.Add(new TObject(xmlFunct.sname));										
                        i++;
                    }
                }

                objSR.Close();
            }
        }

        void CmdModify_Activated(object sender, EventArgs e)
        {
            // SelectedRow is -1 when nothing is selected, which falls through to the error
            // message.
            if (lstTable.SelectedRow > -1)
            {
                // The entry is taken from xmllist at the selected row index, which works because
                // rows and xmllist entries were added in the same order.
                frmEditXMLFunctionsController edit = new frmEditXMLFunctionsController(xmllist[(int)lstTable.SelectedRow]);
                // The row index is passed on so the editor knows which entry it is changing,
                // unlike the -1 that Add uses.
                edit.mod_int = (int)lstTable.SelectedRow;
                edit.objEditXMLFunctions = this;
                edit.Window.Center();
                edit.ShowWindow(this);
            }
            else
            {
                helpers h = new helpers();
                h.MessageBox(this, "No item has been selected for edit.", "Modify Error");
            }
        } 
	   
	    /// <summary>
	    /// Removes the selected entry from the table and from xmllist at the same index to keep
	    /// them aligned, then saves and reloads.
	    /// </summary>
	    void CmdDelete_Activated(object sender, EventArgs e)
        {            
            helpers h = new helpers();
            StreamWriter objSW;
            if (lstTable.SelectedRow > -1)
            {
                int i = (int)(lstTable.SelectedRow);
                tableController.DeleteItem(i);
                xmllist.RemoveAt(i);
            }

            // The whole file is overwritten from xmllist, even when no row was selected.
            objSW = new StreamWriter(h.ConfigPath() + "function_list.dat", false, Encoding.GetEncoding(1252));

            foreach (object o in xmllist)
            {
                helpers.xml_funct o_xf = (helpers.xml_funct)o;
                // Writes the same seven-field tab layout that BuildList reads, with the start and
                // end types stored as their integer values.
                objSW.WriteLine(o_xf.sname + "\t" + o_xf.spath + "\t" + Convert.ToInt32(o_xf.start).ToString() + "\t" + Convert.ToInt32(o_xf.end).ToString() + "\t" +
                    o_xf.toMarc8 + "\t" + o_xf.getRemote + "\t" + o_xf.lEngine.ToString());
            }

            objSW.Close();
            // Rereading the file keeps the table and xmllist matching what is now on disk.
            BuildList();
        }
		
        void CmdADd_Activated(object sender, EventArgs e)
        {			
			frmEditXMLFunctionsController edit = new frmEditXMLFunctionsController();
            edit.objEditXMLFunctions = this;
            // An index of -1 marks the editor as creating a new entry rather than changing an
            // existing one.
            edit.mod_int = -1;
            edit.Window.Center();
            edit.ShowWindow(this);
            helpers h = new helpers();
		}	  

        void CmdClose_Activated(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Hides the base Window property so callers get the window typed as frmXMLFunctions.
        /// </summary>
        new public frmXMLFunctions Window
		{
			get { return (frmXMLFunctions)base.Window; }
		}
	}

    /// <summary>
    /// A table data source whose rows may carry a group name; the table view is optional, and
    /// without one, changes only update the list.
    /// </summary>
    public class TableControllerDataSource : NSTableViewDataSource
    {
        public NSTableView TableOwner;
        public List<TObject> objList = new List<TObject>();
        public TableControllerDataSource(NSTableView view = null)
        {
            if (view != null)
            {
                TableOwner = view;
            }
        }
        
        /// <summary>
        /// Every row whose GroupName equals original_name is renamed, whether or not it is a group
        /// row, and the table is then reloaded once.
        /// </summary>
        public void UpdateGroupName(string original_name, string new_name)
        {
            for (int i = 0; i < this.objList.Count; i++)
            {
                if (this.objList[i].isGroup && this.objList[i].GroupName == original_name)
                {
                    this.objList[i].GroupName = new_name;
                }
                else if (!objList[i].isGroup && this.objList[i].GroupName == original_name)
                {
                    objList[i].GroupName = new_name;
                }
            }
            this.Reload();
        }

        /// <summary>
        /// Reloading is optional, so several rows can be added and the table refreshed once
        /// afterwards.
        /// </summary>
        public void AddRow(TObject t, bool bReload = false)
        {
            this.objList.Add(t);
            if (bReload == true)
            {
                this.Reload();
            }
        }

        /// <summary>
        /// Returns the distinct group names of group rows in first-seen order, or null rather than
        /// an empty array when there are none. The name parameter is not used.
        /// </summary>
        public string[] GetGroups(string name = "")
        {
            List<string> g = new List<string>();
            foreach (TObject obj in this.objList)
            {
                if (obj.isGroup && !g.Contains(obj.GroupName))
                {
                    g.Add(obj.GroupName);
                }
            }

            if (g.Count > 0)
            {
                return g.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Does nothing when no table view was given.
        /// </summary>
        private void Reload()
        {
            if (TableOwner != null)
            {
                TableOwner.ReloadData();
            }
        }

        public void ClearAllItems()
        {
            this.objList.Clear();
            this.Reload();
        }

        /// <summary>
        /// Returns false for a row past the end, e.g. Count 3 and row 3 gives 2 &gt;= 3, which is
        /// false. Only the upper bound is checked, so row must not be negative.
        /// </summary>
        public bool DeleteRow(int row, bool reLoadData = true)
        {
            if (this.objList.Count - 1  >= row)
            {
                this.objList.RemoveAt(row);
                if (reLoadData)
                {
                    this.Reload();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Column numbers here are 1-based (1 sets column1, 10 sets column10), unlike GetItem. Any
        /// other number changes nothing and returns false.
        /// </summary>
        public bool SetItem(int row, int column, string val)
        {
            switch (column)
            {
                case 1:
                    this.objList[row].column1 = val;
                    this.Reload();
                    return true;
                case 2:
                    this.objList[row].column2 = val;
                    this.Reload();
                    return true;
                case 3:
                    this.objList[row].column3 = val;
                    this.Reload();
                    return true;
                case 4:
                    this.objList[row].column4 = val;
                    this.Reload();
                    return true;
                case 5:
                    this.objList[row].column5 = val;
                    this.Reload();
                    return true;
                case 6:
                    this.objList[row].column6 = val;
                    this.Reload();
                    return true;
                case 7:
                    this.objList[row].column7 = val;
                    this.Reload();
                    return true;
                case 8:
                    this.objList[row].column8 = val;
                    this.Reload();
                    return true;
                case 9:
                    this.objList[row].column9 = val;
                    this.Reload();
                    return true;
                case 10:
                    this.objList[row].column10 = val;
                    this.Reload();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Column numbers here are 0-based, so GetItem(r, 0) reads what SetItem(r, 1, v) wrote. Any
        /// other number returns null.
        /// </summary>
        public string GetItem(int row, int column)
        {
            switch (column)
            {
                case 0:
                    return this.objList[row].column1;
                case 1:
                    return this.objList[row].column2;
                case 2:
                    return this.objList[row].column3;
                case 3:
                    return this.objList[row].column4;
                case 4:
                    return this.objList[row].column5;
                case 5:
                    return this.objList[row].column6;
                case 6:
                    return this.objList[row].column7;
                case 7:
                    return this.objList[row].column8;
                case 8:
                    return this.objList[row].column9;
                case 9:
                    return this.objList[row].column10;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Treats a null list as empty so the table shows no rows.
        /// </summary>
        public override nint GetRowCount(NSTableView tableView)
        {
            if (this.objList == null)
            {
                return 0;
            }

            return this.objList.Count;
        }
    }



    //Reference: https://developer.xamarin.com/recipes/cocoa/data_controls/nstabelview/display_custom_data/#Example
    public class TableController : NSTableViewDataSource
    {
        /// <summary>
        /// The table view this controller serves as data source; every change to objList reloads
        /// it.
        /// </summary>
        NSTableView tableView;
        public IList<TObject> objList;

        /// <summary>
        /// Registering itself as the data source makes the table pull its row count and cell values
        /// from objList.
        /// </summary>
        public TableController(NSTableView tableView)
        {
            this.tableView = tableView;
            this.objList = new List<TObject>();
            this.tableView.DataSource = this;
        }

        public void Add(TObject data)
        {
            this.objList.Add(data);
            ReloadData();
        }

        public void Insert(TObject data, int index)
        {
            this.objList.Insert(index, data);
            ReloadData();
        }

        public void ReloadData()
        {
            tableView.ReloadData();
        }

        public void DeleteItem(int i)
        {
            this.objList.RemoveAt(i);
            ReloadData();
        }

        public void ClearItems()
        {
            this.objList.Clear();
            ReloadData();
        }

        /// <summary>
        /// Clears the rows and tries to remove columns whose identifiers are "column" plus a
        /// 0-based index. An exception from any lookup or removal is ignored, so the loop goes on
        /// with the next index.
        /// </summary>
        public void ClearAllData(NSTableView tableview)
        {
            this.objList.Clear();
            for (int i = 0; i < tableview.ColumnCount; i++)
			{
                try
                {
                    tableview.RemoveColumn(tableview.FindTableColumn(new NSString("column" + i.ToString())));
                }
                catch { }

			}
            ReloadData();
        }

        /// <summary>
        /// A convenience overload that asks for the row count of this controller's own table.
        /// </summary>
        public nint GetRowCount()
        {
            return GetRowCount(tableView);
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return this.objList.Count;
        }

        /// <summary>
        /// Returns false when there is no table view.
        /// </summary>
        public bool IsSelected(nint irow)
        {
            if (tableView != null)
            {
                return tableView.IsRowSelected(irow);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses 0-based column numbers; any number outside 0 to 9 falls back to the first cell
        /// instead of failing.
        /// </summary>
        public string GetItem(int i, int col)
        {
            switch (col)
            {
                case 0:
                    return this.objList[i].column1;
                case 1:
                    return this.objList[i].column2;
                case 2:
                    return this.objList[i].column3;
                case 3:
                    return this.objList[i].column4;
                case 4:
                    return this.objList[i].column5;
                case 5:
                    return this.objList[i].column6;
                case 6:
                    return this.objList[i].column7;
                case 7:
                    return this.objList[i].column8;
                case 8:
                    return this.objList[i].column9;
                case 9:
                    return this.objList[i].column10;
                default:
                    return this.objList[i].column1;
            }
        }

        public TObject GetRow(int row)
        {
            return this.objList[row];
        }

        /// <summary>
        /// Uses 0-based column numbers. An out-of-range column leaves the row unchanged, but the
        /// table is still reloaded.
        /// </summary>
        public void SetItem(string s, int i, int col)
        {
            switch (col)
            {
                case 0:
                    this.objList[i].column1 = s;
                    break;
                case 1:
                    this.objList[i].column2 = s;
                    break;
                case 2:
                    this.objList[i].column3 = s;
                    break;
                case 3:
                    this.objList[i].column4 = s;
                    break;
                case 4:
                    this.objList[i].column5 = s;
                    break;
                case 5:
                    this.objList[i].column6 = s;
                    break;
                case 6:
                    this.objList[i].column7 = s;
                    break;
                case 7:
                    this.objList[i].column8 = s;
                    break;
                case 8:
                    this.objList[i].column9 = s;
                    break;
                case 9:
                    this.objList[i].column10 = s;
                    break;
            }
            ReloadData();
        }

        /// <summary>
        /// Replaces the whole row object at the index and reloads the table.
        /// </summary>
        public void SetItem(TObject objt, int i)
        {
            this.objList[i] = objt;
            this.ReloadData();
        }
		
		/// <summary>
		/// Called by the table for each visible cell. The column identifier picks the cell, so
		/// "column1" maps to column1 (index 0 in GetItem), and an unknown identifier shows an empty
		/// string.
		/// </summary>
		public override NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (tableColumn.Identifier == "column1")
            {
                return new NSString(this.objList[(int)row].column1);
            }
            else if (tableColumn.Identifier == "column2")
            {
                return new NSString(this.objList[(int)row].column2);
            }
            else if (tableColumn.Identifier == "column3")
            {
                return new NSString(this.objList[(int)row].column3);
            }
            else if (tableColumn.Identifier == "column4")
            {
                return new NSString(this.objList[(int)row].column4);
            }
            else if (tableColumn.Identifier == "column5")
            {
                return new NSString(this.objList[(int)row].column5);
            }
            else if (tableColumn.Identifier == "column6")
            {
                return new NSString(this.objList[(int)row].column6);
            }
            else if (tableColumn.Identifier == "column7")
            {
                return new NSString(this.objList[(int)row].column7);
            }
            else if (tableColumn.Identifier == "column8")
            {
                return new NSString(this.objList[(int)row].column8);
            }
            else if (tableColumn.Identifier == "column9")
            {
                return new NSString(this.objList[(int)row].column9);
            }
            else if (tableColumn.Identifier == "column10")
            {
                return new NSString(this.objList[(int)row].column10);
            }
            else
            {
                return new NSString("");
            }
        }
    }

    /// <summary>
    /// One table row: ten string cells plus an optional group flag and name, which only
    /// TableControllerDataSource reads.
    /// </summary>
    public class TObject
    {
        public string column1 { get; set; }
        public string column2 { get; set; }
        public string column3 { get; set; }
        public string column4 { get; set; }
        public string column5 { get; set; }
        public string column6 { get; set; }
        public string column7 { get; set; }
        public string column8 { get; set; }
        public string column9 { get; set; }
        public string column10 { get; set; }
        public bool isGroup { get; set; }
        public string GroupName { get; set; }

        /// <summary>
        /// Every cell defaults to an empty string, so a row built from a name alone shows blanks,
        /// not nulls, in the other columns. New rows are never groups.
        /// </summary>
        public TObject(string pcolumn1="", string pcolumn2="", string pcolumn3="", string pcolumn4="", 
            string pcolumn5="", string pcolumn6="", string pcolumn7="", string pcolumn8="", string pcolumn9="", string pcolumn10="")
        {
            this.column1 = pcolumn1;
            this.column2 = pcolumn2;
            this.column3 = pcolumn3;
            this.column4 = pcolumn4;
            this.column5 = pcolumn5;
            this.column6 = pcolumn6;
            this.column7 = pcolumn7;
            this.column8 = pcolumn8;
            this.column9 = pcolumn9;
            this.column10 = pcolumn10;
            this.isGroup = false;
            this.GroupName = null;
        }
    }
}
