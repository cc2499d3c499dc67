/*
 * Controller for the generic ILS search window. HostName, TypeOfObject and pCaller must be set
 * before the buttons are used. Search runs only when TypeOfObject is "local" (case-insensitive):
 * it searches the host through local_api.Bib_Actions, keeps each raw record in found_recs and adds
 * one table row per record, in the same order. Download writes the selected rows' records to a
 * temp file in the caller's encoding, hands that file to pCaller.LoadFile, and then closes the
 * window.
 */
using System;
using System.Collections;
using System.IO;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	[Register("frmSearchILSGenericController")]
	public class frmSearchILSGenericController : NSWindowController
    {
		#region Variables

		public object SearchObject;
		/// <summary>
		/// Editor that receives downloaded records; its pEncoding sets the temp file's encoding.
		/// </summary>
		public frmMarcEditorController pCaller;

		public string HostName
        {
			set { phostname = value; }

			get { return phostname; }

		}

		public string TypeOfObject
        {
			set { ptypeofobject = value; }

			get { return ptypeofobject; }
		}
		private string ptypeofobject="";

		/// <summary>
		/// Raw records from the last search. Row i of the table shows found_recs[i], so download
		/// can look up records by row index.
		/// </summary>
		private ArrayList found_recs = new ArrayList();

		private TableController tbResults;
		private string phostname = "";
		#endregion

		#region Initialization

		public frmSearchILSGenericController(IntPtr handle) : base(handle)
        {

        }

		[Export("initWithCoder:")]
		public frmSearchILSGenericController(NSCoder coder) : base(coder)
        {

        }

		/// <summary>
		/// Loads the window from the nib named frmSearchILSGeneric.
		/// </summary>
		public frmSearchILSGenericController() : base("frmSearchILSGeneric")
        {

        }

		public override void AwakeFromNib()
        {
			base.AwakeFromNib();
			// Events
			this.cmdClose.Activated += CmdClose_Activated;
			this.cmdSearch.Activated += CmdSearch_Activated;
			// Wraps the table view so rows can be added, cleared and counted.
			this.tbResults = new TableController(this.tableResults);
			this.cmdSelectAll.Activated += CmdSelectAll_Activated;
			this.cmdSelectNone.Activated += CmdSelectNone_Activated;
			this.cmdDownloadSelected.Activated += CmdDownloadSelected_Activated;
			helpers o_helper = new helpers();
			o_helper.SizeLabels(this.Window, null);
		}

		private void CmdDownloadSelected_Activated(object sender, EventArgs e)
        {
			helpers o_helper = new helpers();
			// With nothing selected, nothing is written or loaded, but the window still closes.
			if ((int)(this.tableResults.SelectedRowCount) > 0)
			{
				int selected_rec_count = 0;
				var tmp_file = o_helper.GenerateTempFile();
				// Passing false overwrites the temp file instead of appending to it.
				StreamWriter recordwriter = new System.IO.StreamWriter(tmp_file, false, this.pCaller.pEncoding);
				for (int index = 0; index < tbResults.GetRowCount(this.tableResults); index++)
				{
					if (this.tableResults.IsRowSelected(index))
					{
						selected_rec_count++;
						// The extra NewLine plus WriteLine leaves a blank line after each record
						// in the file.
						string oString = found_recs[index].ToString() + Environment.NewLine;
						recordwriter.WriteLine(oString);
					}
				}
				recordwriter.Close();
				this.pCaller.LoadFile(tmp_file, true, true, false);
			}
			this.Close();
        }

        private void CmdSelectNone_Activated(object sender, EventArgs e)
        {
			this.tableResults.DeselectAll(this);
        }

        private void CmdSelectAll_Activated(object sender, EventArgs e)
        {
			this.tableResults.SelectAll(this);
        }

        private void CmdSearch_Activated(object sender, EventArgs e)
        {
			helpers helper = new helpers();
			found_recs.Clear();
			// Any other TypeOfObject makes Search do nothing beyond clearing found_recs.
			if (this.TypeOfObject.ToLower() == "local")
            {
				int iindex = 0;
				
				try
				{


					bool flag = false;
					local_api.Bib_Actions local1 = new local_api.Bib_Actions();
					local1.Database_Host =  this.HostName;
					// Exact, case-sensitive match on the combo text. For example, "isbn" and
					// "issn" both map to 2, and any unlisted text falls back to 0, the same as
					// title.
					switch(this.txtIndex.StringValue)
                    {
						case "author":
							iindex = 1;
							break;
						case "title":
							iindex = 0;
							break;
						case "keyword":
							iindex = 3;
							break;
						case "isbn":
						case "issn":
							iindex = 2;
							break;
						default:
							iindex = 0;
							break;

					}

					string title_field = "";
					string isbn_field = "";
					string author_field = "";
					// Field tags come from the XML settings, with 020$a, 245$a and 1xx$a passed as
					// the defaults.
					cxmlini.GetSettings(helper.XMLPath(), "settings", "isbn_tag", "020$a", ref isbn_field);
					local1.Isbn_Field = isbn_field;
					cxmlini.GetSettings(helper.XMLPath(), "settings", "title_tag", "245$a", ref title_field);
					local1.Title_Field =title_field ;
					cxmlini.GetSettings(helper.XMLPath(), "settings", "author_tag", "1xx$a", ref author_field);
					local1.Author_Field = author_field;
					ArrayList results = local1.Search(this.txtSearch.StringValue, iindex);
					flag = true;
					string errMsg = local1.Error_Message;
					string apiKey = local1.API_KEY;
					// A non-empty error message is shown together with the API key, and no results
					// are loaded.
					if (errMsg.Length > 0)
					{
						helper.MessageBox(this, apiKey + "\nError Message: \n" + errMsg, "", false, false);
					}
					else
					{
						// CopyTo into string[] throws if any result is not a string, and that
						// lands in the catch below.
						string[] items = new string[results.Count];
						results.CopyTo(items);
						found_recs.AddRange(items);
						if (items.Length > 0)
						{
							this.lbFound.StringValue = items.Length + " records were found....loading";
							helper.DoEvents();
							this.tbResults.ClearItems();
							foreach (string o in items)
							{
								string[] breaker = o.Split("\n".ToCharArray());
								string info = "";
								string tmpID = "";
								foreach (string rec_line in breaker)
								{
									// Matches the title tag's first three characters. For example,
									// with 245$a the line "=245  10$aSome title" matches, and
									// Substring(10) skips "=245", two spaces, two indicators and
									// "$a" to leave "Some title". Lines shorter than 10 characters
									// would throw.
									if (rec_line.StartsWith("=" + title_field.Substring(0, 3)))
									{
										info = rec_line.Substring(10);
									}


									else if (rec_line.StartsWith("=901") && rec_line.IndexOf("$ame") > -1)
									{
										// Takes the text after the first "$" and drops three
										// characters. For example, "=901  \\$ame123" splits into
										// "ame123", which becomes "123".
										tmpID = rec_line.Split("$".ToCharArray())[1].Substring(3);
									}
								}
								// Each row carries the parsed ID and title; the other eight
								// columns are empty.
								TObject o_tobj = new TObject(tmpID, info, "", "", "", "", "", "", "", "");

								this.tbResults.Add(o_tobj);
								helper.DoEvents();
							}
							helper.DoEvents();
						}
						else
						{
							helper.MessageBox(this, "This search returned no results", "", false, false);
						}
						if (!flag)
						{
							helper.MessageBox(this, "Unabled to load dependency files...stopping.", "", false, false);
						}
					}
				}
				catch
				{
					// Any exception in the search path, including building Bib_Actions, ends here
					// with the same message.
					helper.MessageBox(this, "Unabled to load dependency files...stopping.", "", false, false);
				}
			}
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
			this.Close();
        }

		#endregion

		/// <summary>
		/// Typed access to the controller's window as frmSearchILSGeneric.
		/// </summary>
		new public frmSearchILSGeneric Window
        {
			get { return (frmSearchILSGeneric)base.Window; }
        }

		#region Outlets

		[Outlet]
		private NSButton cmdClose { get; set; }

		[Outlet]
		private NSButton cmdDownloadSelected { get; set; }

		[Outlet]
		private NSButton cmdSearch { get; set; }

		[Outlet]
		private NSButton cmdSelectAll { get; set; }

		[Outlet]
		private NSButton cmdSelectNone { get; set; }

		[Outlet]
		private NSTextField lbFound { get; set; }

		[Outlet]
		private NSTableView tableResults { get; set; }

		[Outlet]
		private NSComboBox txtIndex { get; set; }

		[Outlet]
		private NSTextField txtSearch { get; set; }

		/// <summary>
		/// Disposes each of the nine outlets and sets it to null; outlets that are already null are
		/// skipped.
		/// </summary>
		private void ReleaseDesignerOutlets()
        {
			if (cmdClose != null)
			{
				cmdClose.Dispose();
				cmdClose = null;
			}

			if (cmdDownloadSelected != null)
			{
				cmdDownloadSelected.Dispose();
				cmdDownloadSelected = null;
			}

			if (cmdSearch != null)
			{
				cmdSearch.Dispose();
				cmdSearch = null;
			}

			if (cmdSelectAll != null)
			{
				cmdSelectAll.Dispose();
				cmdSelectAll = null;
			}

			if (cmdSelectNone != null)
			{
				cmdSelectNone.Dispose();
				cmdSelectNone = null;
			}

			if (tableResults != null)
			{
				tableResults.Dispose();
				tableResults = null;
			}

			if (txtIndex != null)
			{
				txtIndex.Dispose();
				txtIndex = null;
			}

			if (txtSearch != null)
			{
				txtSearch.Dispose();
				txtSearch = null;
			}

			if (lbFound != null)
			{
				lbFound.Dispose();
				lbFound = null;
			}
        }

		#endregion
    }
}
