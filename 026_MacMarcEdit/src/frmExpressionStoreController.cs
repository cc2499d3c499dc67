/*
 * Manages a local store of named regular expressions in reg_expression_store.txt under the config
 * path, with a results table and a form for viewing, editing, copying and deleting one entry.
 * LoadExpressions reads the file into three parallel lists that share one index per entry. The
 * double-click handler, delete and save all reach entries through that index, held in
 * current_expression. Saving first copies the old file to a backup folder, then rewrites the whole
 * file or appends one line for a public entry, and posts shared entries to a remote store. After
 * each save or delete the lists are reloaded from disk and the search is run again.
 */
using System;
using AppKit;
using Foundation;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Mac_MarcEdit
{
	[Register ("frmExpressionStoreController")]
	public partial class frmExpressionStoreController : AppKit.NSWindowController
	{
		/// <summary>
		/// One stored entry; iposition records its index in the parallel lists at load or add time,
		/// while share and id tie it to the remote store.
		/// </summary>
		internal struct Expression_Structure
		{
			internal int iposition;
			internal string id;
			internal string name;
			internal string description;
			internal string expression;
			internal bool share;
		}

		const string REGEX_URL = "http://regex-store.example/software/regex_store.php";
		
		/// <summary>
		/// list_expressions, name_expressions and keyword_expressions must stay the same length and
		/// order: index i in each refers to the same entry, so a delete removes the same index from
		/// all three.
		/// </summary>
		internal List<Expression_Structure> list_expressions = new List<Expression_Structure>();
		internal List<String> name_expressions = new List<string>();
		/// <summary>
		/// Searchable text for each entry: name, description and expression joined by tabs.
		/// </summary>
		internal List<String> keyword_expressions = new List<string>();
		
		/// <summary>
		/// Index of the entry shown in the form, or -1 when the form holds a new entry or none.
		/// </summary>
		internal int current_expression = -1;
		/// <summary>
		/// Set from the public checkbox when a search ends. It makes a save append the entry
		/// instead of rewriting the file, and makes a new entry get posted remotely.
		/// </summary>
		internal bool isPublic = false;

		TableController SearchResults;

		public frmExpressionStoreController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmExpressionStoreController (NSCoder coder) : base (coder)
		{
		}

		public frmExpressionStoreController () : base ("frmExpressionStore")
		{
		}

		public override void AwakeFromNib()
		{
			this.Window.BackgroundColor = NSColor.White;
			this.customBox.FillColor = NSColor.FromRgb(255, 250, 205);
			base.AwakeFromNib();
			
			helpers h = new helpers();
			
			SearchResults = new TableController(ResultsTable);

			// Reads the store before the first search, so the opening empty-keyword search runs
			// over the loaded lists.
			LoadExpressions();
			SearchKeyword("", true);
			
			h.SizeLabels(this.Window, null);
			
			cmdClose.Activated += CmdClose_Activated;
			cmdCloseRecord.Activated += CmdCloseRecord_Activated;
			cmdCopy.Activated += CmdCopy_Activated;
			cmdDelete.Activated += CmdDelete_Activated;
			cmdActions.Activated += CmdActions_Activated;
			txtSearch.EditingEnded += TxtSearch_EditingEnded;
			txtSearch.Activated += TxtSearch_Activated;

			ResultsTable.DoubleClick += ResultsTable_DoubleClick;
		}

		void ResultsTable_DoubleClick(object sender, EventArgs e)
		{
			if (ResultsTable.SelectedRowCount > -1 && ResultsTable.SelectedRow > -1)
			{
				int row = (int)ResultsTable.SelectedRow;
				string rowdata = SearchResults.GetItem(row, 0);
				
				// The first column is read as index, colon, label; the number before the first
				// colon is the list index, e.g. "3: Dates" loads list_expressions[3]. Rows without
				// a colon are ignored.
				if (rowdata.IndexOf(":") > -1)
				{
					
					int pos = Convert.ToInt32(rowdata.Split(":".ToCharArray())[0].Trim());
					current_expression = pos;
					LoadItem(current_expression);
				}
				
			}
		}

		void LoadItem(int position)
		{
			Expression_Structure es = list_expressions[position];
			
			txtid.StringValue = es.id;
			txtExpressionName.StringValue = es.name;
			txtExpressionDescription.Value = es.description;
			txtExpression.StringValue = es.expression;

			if (es.share)
			{
				ck_share.State = NSCellStateValue.On;
			}
			else
			{
				ck_share.State = NSCellStateValue.Off;
			}
			 
			cmdDelete.Enabled = true;
			cmdCopy.Enabled = true;
		}

		void TxtSearch_Activated(object sender, EventArgs e)
		{
		}

		void TxtSearch_EditingEnded(object sender, EventArgs e)
		{
			SearchResults.ClearItems();
			
			if (isPublic)
			{
				// When leaving a public search while the local lists are empty, the local store is
				// reloaded before searching.
				if (ck_Public.State == NSCellStateValue.Off)
				{
					if (name_expressions.Count == 0)
					{
						LoadExpressions();
					}
				}
			}
			
			// The metadata checkbox selects keyword search over name, description and expression;
			// otherwise only names are searched.
			if (ckSearchMetadata.State == NSCellStateValue.On)
				SearchKeyword(txtSearch.StringValue, false);
			else
				SearchName(txtSearch.StringValue);
			
			// Delete is disabled while public results are shown.
			if (ck_Public.State == NSCellStateValue.On)
			{
				isPublic = true;
				cmdDelete.Enabled = false;
			}
			else
			{
				isPublic = false;
				cmdDelete.Enabled = true;
			}
		}

		void CmdDelete_Activated(object sender, EventArgs e)
		{
			// With no entry loaded, the selected table row number is used as the list index.
			if (current_expression == -1 && ResultsTable.SelectedRow > -1)
			{
				current_expression = (int)ResultsTable.SelectedRow;
			}

			if (current_expression == -1)
			{
				return;
			}
			
			list_expressions.RemoveAt(current_expression);
			name_expressions.RemoveAt(current_expression);
			keyword_expressions.RemoveAt(current_expression);

			current_expression = -1;
			// The file is rewritten from the trimmed lists, then everything is reloaded and the
			// form cleared so indexes match the file again.
			SaveExpressions();
			
			// Clear search results;
			SearchResults.ClearItems();
			LoadExpressions();
			this.ClearValues();
			SearchKeyword("", true);
		}

		/// <summary>
		/// Keeps a field on one line and free of field separators: tabs become spaces, and CR/LF
		/// become the literal markers [\r] and [\n], which LoadExpressions turns back into line
		/// breaks in the description.
		/// </summary>
		string Normalize(string s)
		{
			s = s.Replace("\t", " ").Replace("\n", "[\\n]").Replace("\r", "[\\r]");
			return s;
		}

		void SaveExpressionEvent()
		{
			helpers h = new helpers();
			Expression_Structure es = new Expression_Structure();
			es.name = txtExpressionName.StringValue;
			es.description = txtExpressionDescription.Value;
			es.expression = txtExpression.StringValue;
			es.share = false;
			es.id = txtid.StringValue;
			
			if (current_expression > -1)
			{
				if (name_expressions != null)
				{
					if (name_expressions.Count > 0)
						name_expressions[current_expression] = es.name;
				}
				if (keyword_expressions != null)
				{
					if (keyword_expressions.Count > 0)
						keyword_expressions[current_expression] = es.name + "\t" + es.description + "\t" + es.expression;
				}
				
				// A shared entry with an id is posted as an update. A shared entry without one
				// gets a fresh 32-digit hex id from a new GUID and is posted with create=true, and
				// that id is stored with the entry.
				if (ck_share.State == NSCellStateValue.On && txtid.StringValue.Length > 0)
				{
					// Push it to the server
					Dictionary<string, string> d = new Dictionary<string, string>();
					d.Add("id", txtid.StringValue);
					d.Add("name", txtExpressionName.StringValue);
					d.Add("description", txtExpressionDescription.Value);
					d.Add("expression", txtExpression.StringValue);
					h.PostURL(frmExpressionStoreController.REGEX_URL, d);
				}
				else if (ck_share.State == NSCellStateValue.On)
				{
					Dictionary<string, string> d = new Dictionary<string, string>();
					d.Add("name", txtExpressionName.StringValue);
					d.Add("description", txtExpressionDescription.Value);
					d.Add("expression", txtExpression.StringValue);
					es.id = System.Guid.NewGuid().ToString("N");
					d.Add("id", es.id);
					d.Add("create", "true");
					h.PostURL(frmExpressionStoreController.REGEX_URL, d);
				}
				
				// Expression_Structure is a value type, so the edited copy must be written back
				// into the list.
				list_expressions[current_expression] = es;
			} 
			else 
			{
				name_expressions.Add(es.name);
				keyword_expressions.Add(es.name + "\t" + es.description + "\t" + es.expression);
				// For example, with 4 entries already stored the new one gets iposition 4.
				es.iposition = name_expressions.Count - 1;

				// A new entry is posted as a created remote entry when the public view was active
				// or sharing is checked.
				if (isPublic || ck_share.State == NSCellStateValue.On)
				{
					Dictionary<string, string> d = new Dictionary<string, string>();
					d.Add("name", txtExpressionName.StringValue);
					d.Add("description", txtExpressionDescription.Value);
					d.Add("expression", txtExpression.StringValue);
					es.id = System.Guid.NewGuid().ToString("N");
					d.Add("id", es.id);
					d.Add("create", "true");
					h.PostURL(frmExpressionStoreController.REGEX_URL, d);
				}
				
				list_expressions.Add(es);
			}

			// Public saves append only this entry to the file; otherwise the whole list is written
			// out.
			if (isPublic)
			{
				SaveExpressions(true, es);
			}
			else
				SaveExpressions();
				
			// Resets the form and the public and share state, reloads the lists from disk and runs
			// the empty search again so the table shows the stored entries.
			this.ClearValues();
			LoadExpressions();
			SearchResults.ClearItems();
			ck_Public.State = NSCellStateValue.Off;
			ck_share.State = NSCellStateValue.Off;
			isPublic = false;
			SearchKeyword("", true);
		}

		void SaveExpressions(bool remote = false, Expression_Structure? remote_expression = null)
		{
			helpers h = new helpers();
			// The current file is copied to the backup folder before it is overwritten or appended
			// to.
			BackUpLocalStore();
			
			if (!remote)
			{
				System.IO.StreamWriter outStream = new System.IO.StreamWriter(h.ConfigPath() + "reg_expression_store.txt",false, new System.Text.UTF8Encoding(false));
				for (int i = 0; i < list_expressions.Count; i++)
				{
					bool share = false;
					if (ck_share.State == NSCellStateValue.On)
					{
						share = true;
					}
					
					string s = "";
					Expression_Structure es = list_expressions[i];
					// Line layout is expression, name, description, share flag as 0 or 1, and id,
					// separated by tabs.
					s = es.expression + "\t" + Normalize(es.name) + "\t" + Normalize(es.description) + "\t" + Convert.ToInt32(share).ToString() + "\t" + es.id;
					outStream.WriteLine(s);
				}
				outStream.Close();
			} else if (remote_expression.HasValue) {
				bool share = false;
				if (ck_share.State == NSCellStateValue.On)
				{
					share = true;
				}
				
				// Opens in append mode and adds one line in the same layout as the full rewrite.
				System.IO.StreamWriter outStream = new System.IO.StreamWriter(h.ConfigPath() + "reg_expression_store.txt",true, new System.Text.UTF8Encoding(false));
				Expression_Structure es = (Expression_Structure)remote_expression;
				string s = es.expression + "\t" + Normalize(es.name) + "\t" + Normalize(es.description) + "\t" + Convert.ToInt32(share).ToString() + "\t" + es.id;
				outStream.WriteLine(s);
				outStream.Close();
			}
		}

		void BackUpLocalStore()
		{
			helpers h = new helpers();
			string local_store = h.ConfigPath() + "reg_expression_store.txt";
			// Backups go in a reg_expression_store_backup folder beside the store.
			string backup = h.ConfigPath() + "reg_expression_store_backup" + (System.IO.Path.DirectorySeparatorChar).ToString();

			// Old backups are pruned before the new copy is made.
			CleanBackups(backup);
			
			if (!System.IO.Directory.Exists(backup))
			{
				System.IO.Directory.CreateDirectory(backup);
			}
			
			try
			{
			string backup_file = backup + System.IO.Path.GetFileNameWithoutExtension(local_store);
			// The name is the store's base name plus the current time down to seconds and .bak; a
			// copy with the same stamp overwrites the earlier one.
			backup_file = backup_file + System.DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".bak";
			if (System.IO.File.Exists(local_store))
			{
				System.IO.File.Copy(local_store, backup_file, true);
			}
			
			}
			catch (Exception e)
			{
				// Copy failures are shown in a message box and the save goes on.
				h.MessageBox(this, e.ToString(), "", false, false);
			}
			
		}

		void CleanBackups(string dir)
		{
			try
			{
				if (System.IO.Directory.Exists(dir))
				{
					string[] files = System.IO.Directory.GetFiles(dir);
					
					foreach (string s in files)
					{
						
						System.IO.FileInfo fi = new System.IO.FileInfo(s);
						// Removes backups last accessed more than three days ago; any file-system
						// error ends the pruning silently.
						if (fi.LastAccessTime < System.DateTime.Now.AddDays(-3))
						{
							fi.Delete();
						}
					}
				}
			}
			catch
			{
			}
		}

		void CmdActions_Activated(object sender, EventArgs e)
		{
			if (cmdActions.IndexOfSelectedItem > -1)
			{
				// Item 1 clears the form and item 2 saves it; index 0 and any other items do
				// nothing.
				switch (cmdActions.IndexOfSelectedItem)
				{
					case 1:
						this.ClearValues();
						break;
					case 2:
						SaveExpressionEvent();
						break;
						
				}
			}
		}

		void ClearValues()
		{
			txtExpression.StringValue = "";
			txtExpressionName.StringValue = "";
			txtExpressionDescription.Value = "";
			txtid.StringValue = "";
			ck_share.State = NSCellStateValue.Off;
			cmdCopy.Enabled = false;
			cmdDelete.Enabled = false;
			current_expression = -1;
		}

		void LoadExpressions()
		{
			helpers h = new helpers();
			list_expressions.Clear();
			name_expressions.Clear();
			keyword_expressions.Clear();
			
			try
			{
				// A missing store leaves all three lists empty; a read or parse error ends loading
				// and keeps the entries read so far.
				if (File.Exists(h.ConfigPath() + "reg_expression_store.txt"))
				{
					StreamReader inStream = new StreamReader(h.ConfigPath() + "reg_expression_store.txt", new System.Text.UTF8Encoding(false), false);
					
					while (inStream.Peek() > -1)
					{
						string s = inStream.ReadLine();
						if (s.Length > 0)
						{
							string[] elements = s.Split("\t".ToCharArray());
							
							Expression_Structure es = new Expression_Structure();
							// Lines with four or more fields are full entries, e.g. a+, tab, Name,
							// tab, Desc, tab, 1 gives name Name, share true and an empty id;
							// shorter lines keep only the first field as the expression.
							if (elements.Length >= 4)
							{
								es.name = elements[1];
								es.description = elements[2].Replace("[\\n]", "\n").Replace("[\\r]", "\r");
								es.expression = elements[0];
								// The flag field is parsed as an integer, so 0 is false and any
								// other number is true.
								es.share = Convert.ToBoolean(Convert.ToInt32(elements[3]));
								if (elements.Length >= 5)
								{
									es.id = elements[4];
								}
								else
								{
									es.id = "";
								}
							}
							else
							{
								es.expression = elements[0];
								es.name = "";
								es.description = "";
								es.share = false;
								es.id = "";
							}
							
							name_expressions.Add(es.name);
							keyword_expressions.Add(es.name + "\t" + es.description + "\t" + es.expression);
							es.iposition = name_expressions.Count - 1;
							
							list_expressions.Add(es);
						}
					}
					inStream.Close();
				}
			}
			catch
			{
			}
		}

		void CmdCopy_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			h.SetClipboardText(txtExpression.StringValue);
		}

		void CmdCloseRecord_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			// A loaded entry or a non-empty name counts as unsaved work and brings up a save
			// prompt before the form is cleared.
			if (current_expression > -1 || txtExpressionName.StringValue.Length > 0)
			{
				if (h.MessageBox(this, "It appears you have an unsaved expression.  Would you like to save it before closing?", "Save Expression", true, true))
				{
					SaveExpressionEvent();
				}
			}
			
			this.ClearValues();
		}

		void CmdClose_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			// Same unsaved-work check as closing a record, done before the window closes.
			if (current_expression > -1 || txtExpressionName.StringValue.Length > 0)
			{
				if (h.MessageBox(this, "It appears you have an unsaved expression.  Would you like to save it before closing?", "Save Expression", true, true))
				{
					SaveExpressionEvent();
				}
			}		
			
			this.Close();
		}

		//strongly typed window accessor
		public new frmExpressionStore Window
		{
			get
			{
				return (frmExpressionStore)base.Window;
			}
		}

		[Outlet]
		AppKit.NSButton ck_Public { get; set; }

		[Outlet]
		AppKit.NSButton ck_share { get; set; }

		[Outlet]
		AppKit.NSButton ckSearchMetadata { get; set; }

		[Outlet]
		AppKit.NSPopUpButton cmdActions { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdCloseRecord { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopy { get; set; }

		[Outlet]
		AppKit.NSButton cmdDelete { get; set; }

		[Outlet]
		AppKit.NSBox customBox { get; set; }

		[Outlet]
		AppKit.NSImageView image_network { get; set; }

		[Outlet]
		AppKit.NSTableView ResultsTable { get; set; }

		[Outlet]
		AppKit.NSTextField txtExpression { get; set; }

		[Outlet]
		AppKit.NSTextView txtExpressionDescription { get; set; }

		[Outlet]
		AppKit.NSTextField txtExpressionName { get; set; }

		[Outlet]
		AppKit.NSTextField txtid { get; set; }

		[Outlet]
		AppKit.NSSearchField txtSearch { get; set; }

		/// <summary>
		/// Disposes each designer outlet that is set and clears its reference.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (image_network != null) {
				image_network.Dispose ();
				image_network = null;
			}

			if (cmdCloseRecord != null) {
				cmdCloseRecord.Dispose ();
				cmdCloseRecord = null;
			}

			if (txtid != null) {
				txtid.Dispose ();
				txtid = null;
			}

			if (ck_Public != null) {
				ck_Public.Dispose ();
				ck_Public = null;
			}

			if (ck_share != null) {
				ck_share.Dispose ();
				ck_share = null;
			}

			if (ckSearchMetadata != null) {
				ckSearchMetadata.Dispose ();
				ckSearchMetadata = null;
			}

			if (cmdActions != null) {
				cmdActions.Dispose ();
				cmdActions = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdCopy != null) {
				cmdCopy.Dispose ();
				cmdCopy = null;
			}

			if (cmdDelete != null) {
				cmdDelete.Dispose ();
				cmdDelete = null;
			}

			if (customBox != null) {
				customBox.Dispose ();
				customBox = null;
			}

			if (ResultsTable != null) {
				ResultsTable.Dispose ();
				ResultsTable = null;
			}

			if (txtExpression != null) {
				txtExpression.Dispose ();
				txtExpression = null;
			}

			if (txtExpressionDescription != null) {
				txtExpressionDescription.Dispose ();
				txtExpressionDescription = null;
			}

			if (txtExpressionName != null) {
				txtExpressionName.Dispose ();
				txtExpressionName = null;
			}

			if (txtSearch != null) {
				txtSearch.Dispose ();
				txtSearch = null;
			}
		}
	}
}
