/*
 * Lets a user pick records out of a MARC or mnemonic file and then export or delete them. Import
 * reads the source, converting binary MARC to a temporary mnemonic file kept in gTempFile. It
 * splits the text into records on blank lines and adds one table row per record, holding the
 * record's ordinal and the chosen display field. The search handlers, random sampler and inverter
 * only change which rows are selected. Export and delete then reread the same file, number each
 * record by counting leader lines, and map that number back to a row through column 0. Import has
 * to run first, because the later steps depend on the rows, gTempFile and record list it fills.
 */
using System;
using Foundation;
using AppKit;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Mac_MarcEdit
{
    [Register("frmSelectRecordsController")]
    public class frmSelectRecordsController : AppKit.NSWindowController
    {

		/// <summary>
		/// Wraps tableRecordList. Column 0 holds each record's ordinal as a string and column 1 the
		/// display field text; later steps find a record's row by looking up its ordinal in column
		/// 0.
		/// </summary>
		private TableController tableController;

		/// <summary>
		/// Filled with one RecordOffsets entry per record during import and cleared after a delete;
		/// export only checks that it is not empty.
		/// </summary>
		private ArrayList myRecords = new System.Collections.ArrayList();
		/// <summary>
		/// Set to true just before export hands off to the delete handler.
		/// </summary>
		public bool bool_Delete;
		/// <summary>
		/// Path of the mnemonic file made when the imported source is binary MARC. When non-empty,
		/// search, export and delete read it instead of the path in txtSource, and delete
		/// overwrites it with the remaining records.
		/// </summary>
		private string gTempFile = "";
		/// <summary>
		/// When true, export skips the delete prompt and save dialog, writes to a temporary file
		/// and loads that file into objEditor.
		/// </summary>
		public bool bool_Editor;
		public frmMarcEditorController objEditor;
		/// <summary>
		/// Filled only in editor mode during export, keyed by record ordinal with the matching
		/// table row as value.
		/// </summary>
		public Hashtable record_pointers = new Hashtable();
		              
        #region Constructors

        // Called when created from unmanaged code
        public frmSelectRecordsController (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public frmSelectRecordsController (NSCoder coder) : base (coder)
        {
        }
        
        // Call to load from the XIB/NIB file
        public frmSelectRecordsController () : base ("frmSelectRecords")
        {

        }
        #endregion

        //strongly typed window accessor
        public new frmSelectRecords Window {
			get {
				return (frmSelectRecords)base.Window;
			}
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			this.Window.BackgroundColor = NSColor.White;

			// Created before the handlers are wired, since every handler reaches the table through
			// it.
			tableController = new TableController(this.tableRecordList);

			this.cmdClose.Activated += CmdClose_Activated;
			this.cmdOpen.Activated += CmdOpen_Activated;
			this.cmdImport.Activated += CmdImport_Activated;
			this.rdDoesNotMatch.Activated += RdDoesNotMatch_Activated;
			this.rdInvertSelections.Activated += RdInvertSelections_Activated;
			this.cmdSearch.Activated += CmdSearch_Activated;
			this.cmdExportRandom.Activated += CmdExportRandom_Activated;
			this.cmdExportSelected.Activated += CmdExportSelected_Activated;
			this.cmdDelete.Activated += CmdDelete_Activated;
			this.cmbSpecials.Activated += CmbSpecials_Activated;
			this.cmdOpenBatchFile.Activated += CmdOpenBatchFile_Activated;

			this.ckUseRegularExpressions.Activated += CkUseRegularExpressions_Activated;
			this.ckMatchCase.Activated += CkMatchCase_Activated;
			this.ckExactWordMatch.Activated += CkExactWordMatch_Activated;

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		#region Button Variable Clean up
		/// <summary>
		/// The three match-mode boxes exclude one another: switching one on turns the other two
		/// off, while switching one off leaves the rest alone.
		/// </summary>
		private void CkExactWordMatch_Activated(object sender, EventArgs e)
		{
			if (this.ckExactWordMatch.State == NSCellStateValue.On)
			{
				this.ckMatchCase.State = NSCellStateValue.Off;
				this.ckUseRegularExpressions.State = NSCellStateValue.Off;
			}
		}

		private void CkUseRegularExpressions_Activated(object sender, EventArgs e)
		{
			if (this.ckUseRegularExpressions.State == NSCellStateValue.On)
			{
				this.ckMatchCase.State = NSCellStateValue.Off;
				this.ckExactWordMatch.State = NSCellStateValue.Off;
			}
		}

		private void CkMatchCase_Activated(object sender, EventArgs e)
		{
			if (this.ckMatchCase.State == NSCellStateValue.On)
			{
				this.ckUseRegularExpressions.State = NSCellStateValue.Off;
				this.ckExactWordMatch.State = NSCellStateValue.Off;
			}
		}
		#endregion

		/// <summary>
		/// The chosen path gets the FILE#: prefix, which the search handler recognises and strips
		/// before reading the file as a list of search terms.
		/// </summary>
		private void CmdOpenBatchFile_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string file_result = h.OpenDialog(this.Window, "Open Batch Search File",
				"", new string[] { "txt" }, true);

			this.txtSearch.StringValue = "FILE#:" + file_result;
		}

		/// <summary>
		/// Replaces the search text with the prefix for the chosen special search. The batch-file
		/// button is hidden only for the file choice and shown again for any other entry;
		/// unrecognised entries leave the search text unchanged.
		/// </summary>
		private void CmbSpecials_Activated(object sender, EventArgs e)
		{
			/*
			 Current options:
			size
			file
			range			 
			 */

			bool hideButton = false;

			switch (this.cmbSpecials.StringValue.ToLower())
			{
				case "size":
					this.txtSearch.StringValue = "SIZE#:";
					break;
				case "file":
					this.txtSearch.StringValue = "FILE#:";
					hideButton = true;
					break;
				case "range":
					this.txtSearch.StringValue = "R#:";
					break;
			}

			this.cmdOpenBatchFile.Hidden = hideButton;
		}

		#region Delete Code
		/// <summary>
		/// Writes every record whose row is not selected to a new file, so the selected ones are
		/// dropped. Records are separated by blank lines, and each =LDR line advances the ordinal
		/// that is looked up in column 0 to find the record's row. Example: with rows 0, 1 and 2
		/// and only row 1 selected, records 0 and 2 are written.
		/// </summary>
		private void CmdDelete_Activated(object sender, EventArgs e)
		{
            helpers h = new helpers();
			if (this.tableRecordList.SelectedRowCount <= 0)
			{
				h.MessageBox(this, "No records have been selected for deletion.", 
					"User Input Error", false, false);
				return;
			}
		
			// Snapshot of column 0, so that a row index can be found from a record ordinal with
			// IndexOf.
			ArrayList rows = new System.Collections.ArrayList((Int32)tableController.GetRowCount(tableRecordList));

			for (Int32 i = 0; i < tableController.GetRowCount(this.tableRecordList); i++)
			{
				rows.Add(tableController.GetItem(i, 0));
				h.DoEvents();
			}

            string d = "";
            string savFileName = "";
			string nside_data = this.txtSource.StringValue;
			int offset;
			string read_line = "", return_val = "";
			FileStream nside, outfile;

			// Starts the save dialog in the last used folder, then stores the folder of the chosen
			// file for next time; an empty result from the dialog cancels the delete.
			cxmlini.GetSettings(h.XMLPath(), "settings", "save", h.UserDataPath(), ref d);
			savFileName = h.SaveDialog(this.Window,
				"Remaining Records", d, new string[] { "mrk", "mrk8" });

			if (savFileName.Trim().Length != 0)
			{
				cxmlini.SaveSettings(h.XMLPath(), "settings", "save", savFileName.Substring(0, savFileName.LastIndexOf(Path.DirectorySeparatorChar.ToString())));
				h.DoEvents();
			}
			else
			{
				return;
			}

            StreamReader sr;
            StreamWriter sw;

            // The working mnemonic copy is read when a binary MARC file was imported; otherwise
            // the path in txtSource is read directly. Output is UTF-8 without a byte-order mark.
            if (gTempFile.Trim().Length > 0)
            {
                UTF8Encoding encoding = new UTF8Encoding(false);
                nside = new FileStream(gTempFile, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(nside, encoding);

                outfile = new FileStream(savFileName, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(outfile, encoding);
            }
            else
            {
                UTF8Encoding encoding = new UTF8Encoding(false);
                nside = new FileStream(nside_data, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(nside, encoding);

                outfile = new FileStream(savFileName, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(outfile, encoding);
            }

			lbStatus.StringValue = "Processing File...Please wait.";
			h.DoEvents();

			// Starts at -1 so the first =LDR line makes it 0, matching the first row's ordinal.
			offset = -1;
			while (sr.Peek() > -1)
			{
				read_line = sr.ReadLine();

				// A blank line closes the buffered record, which is written only if its row exists
				// and is not selected; in both of those cases the buffer is emptied.
				if (read_line.Trim().Length == 0)
				{
					if (return_val.Length != 0)
					{
						if (offset < (Int32)tableController.GetRowCount(tableRecordList))
						{
							Int32 x = rows.IndexOf(offset.ToString());
							if (x > -1)
							{
								if (!tableRecordList.IsRowSelected(x))
								{
									sw.WriteLine(return_val);
                                    return_val = "";
								}
								else
								{
									return_val = "";
								}
							}
						}
					}
				}
				else
				{
					// Leader lines are matched case-insensitively, and each one starts the next
					// record number.
					if (read_line.ToLower().Substring(0, 4) == "=ldr")
					{
						offset++;
					}

                    return_val += read_line + Environment.NewLine;
				}

				// Status text refreshes while the current ordinal is a multiple of 100. The
				// ordinal changes only at leader lines, so this runs for every line of such a
				// record.
				if (offset % 100 == 0)
				{
					lbStatus.StringValue = "Processing record number " + offset.ToString();
					h.DoEvents();
				}

			}

			sw.Close();
			sr.Close();
			nside.Close();
			outfile.Close();

			// Replaces the working copy with the remaining records so later searches and exports
			// see the shortened data.
			if (gTempFile.Trim().Length > 0)
			{
				File.Copy(savFileName, gTempFile, true);
			}

			// A name ending in mrc is converted from mnemonic to binary MARC using the shared
			// normalization and MARC21 settings. With a working copy, that copy (now holding the
			// remaining records) is the input and the saved file is the output. Without one, the
			// saved file is converted to a temporary file that is copied back over it, and any
			// copy or delete failure there is ignored.
			if (savFileName.EndsWith("mrc"))
			{
				Int32 return_value = 0;
                mengine60.mengine60 mConvert = new mengine60.mengine60();
                mConvert.UTFNormalization = clsGlobal.UTF8Normalization;
                mConvert.IsMARC21 = clsGlobal.IsMARC21;
				if (gTempFile.Trim().Length > 0)
				{
					mConvert.ReadMnemonic(ref gTempFile, ref savFileName, out return_value);
				}
				else
				{
					string tempFile = h.GenerateTempFile();
					mConvert.ReadMnemonic(ref savFileName, ref tempFile, out return_value);

					if (File.Exists(tempFile))
					{
						try
						{
							File.Copy(tempFile, savFileName, true);
							File.Delete(tempFile);
						}
						catch { }
					}
				}
			}
			h.MessageBox(this, "Selected records have been deleted.", "Deletion Completed", false, false);
			// Clearing the table and record list means the file has to be imported again before
			// another export.
			this.tableController.ClearItems();
			this.myRecords.Clear();
		}
		#endregion
		/// <summary>
		/// Lets other code set the source path before import runs.
		/// </summary>
		internal void SetText(string s)
		{
			this.txtSource.StringValue = s;
		}

		#region Export Selected Code
		/// <summary>
		/// Writes the records whose rows are selected either to a file the user picks or, in editor
		/// mode, to a temporary file that is loaded into the editor. The file is read as for
		/// delete: blank lines end a record and each =LDR line advances the ordinal that column 0
		/// maps to a row. When the user agrees, the delete handler then runs to write out the
		/// remaining records.
		/// </summary>
		private void CmdExportSelected_Activated(object sender, EventArgs e)
		{
			helpers help = new helpers();
			Int32 y;
			ArrayList rows = new System.Collections.ArrayList((Int32)this.tableRecordList.RowCount);
			ArrayList extracted_records = new System.Collections.ArrayList();

			string dest_data = "", destFile = "", source_data = "", return_val = "";
			bool deleteRecords = false;

			Int32 rows_loaded = (Int32)this.tableRecordList.RowCount;

			lbStatus.StringValue = "Prepping for export...";

			// Column 0 values are copied so a record ordinal can be turned back into a row index.
			for (y = 0; y < rows_loaded; y++)
			{
				rows.Add(this.tableController.GetItem(y, 0));
			}
			lbStatus.StringValue = "Starting Export.";

			if (!this.bool_Editor)
			{

                if (help.MessageBox(this, "Would you like to delete the extracted records from the source file?",
                    "Delete Extracted Records?", true, true))
                {
                    deleteRecords = true;
                }
            }

			// Import fills myRecords, so an empty list means nothing has been loaded; the delete
			// question has already been asked by the time this check runs.
			if (myRecords.Count == 0)
			{
				help.MessageBox(this, "Source/Input file cannot be left undefined.", 
					"Processing Error", false, false);
				return;
			}

			if (!this.bool_Editor)
			{
				cxmlini.GetSettings(help.XMLPath(), "settings", "save", help.UserDataPath(), ref destFile);
				dest_data = help.SaveDialog(this.Window,
					"Save File", destFile, new string[] { "mrk", "mrk8" });

				if (dest_data.Trim().Length != 0)
				{
					cxmlini.SaveSettings(help.XMLPath(), "settings", "save", dest_data.Substring(0, dest_data.LastIndexOf(Path.DirectorySeparatorChar.ToString())));
					help.DoEvents();
				}
				else
				{
					return;
				}
            }
            else
			{
				dest_data = help.GenerateTempFile();
			}

			lbStatus.StringValue = "Processing Record " + "... Please wait.";
			help.DoEvents();

            StreamReader sr;
            StreamWriter sw;
            FileStream nside, outfile;

            if (gTempFile.Trim().Length > 0)
            {
                UTF8Encoding encoding = new UTF8Encoding(false);
                nside = new FileStream(gTempFile, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(nside, encoding);

                outfile = new FileStream(dest_data, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(outfile, encoding);
            }
            else
            {
                UTF8Encoding encoding = new UTF8Encoding(false);
                nside = new FileStream(this.txtSource.StringValue, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(nside, encoding);

                outfile = new FileStream(dest_data, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(outfile, encoding);
            }

            // Selected row indexes from the table, kept as dictionary keys for quick lookups while
            // the file is read.
            Dictionary<Int32, Int32> rows_selected_keyedToID = new Dictionary<Int32, Int32>();
            foreach(var selectedRow in this.tableRecordList.SelectedRows.ToArray())
            {
                rows_selected_keyedToID.Add((Int32)selectedRow, (Int32)selectedRow);
            }

			// Both start at -1: the first =LDR line makes offset 0, and rowNumber stays -1 until a
			// leader line finds its ordinal in column 0.
			Int32 offset = -1, rowNumber = -1;
            source_data = "";

            bool found = false;

			while (sr.Peek() > -1)
			{
				source_data = sr.ReadLine();

				// At a blank line a selected record is written and, in editor mode, its ordinal
				// and row are recorded. The buffer and flag are reset whenever anything was
				// buffered.
				if (source_data.Trim().Length == 0)
				{
                    if (return_val.Length != 0)
					{
                        if (rowNumber > -1)
						{
							if (found)
							{
                                if (bool_Editor)
								{
									record_pointers.Add(offset, rowNumber);
								}

                                sw.WriteLine(return_val);
							}
                            return_val = "";
                            found = false;
						}
                        else
						{
                            return_val = "";
                            found = false;
						}
					}
				}
				else
				{			
					// The leader line decides whether the whole record is kept. found is true only
					// when the ordinal has a row and that row is selected, and the leader line
					// itself is then buffered too. Example: with rows 0 to 4 and rows 1 and 3
					// selected, records 1 and 3 are written and their ordinals go into
					// extracted_records.
					if (source_data.ToLower().Substring(0, 4) == "=ldr")
					{
                        offset++;

                        rowNumber = rows.IndexOf(offset.ToString());
                        if(rowNumber > -1)
                        {
                            if(rows_selected_keyedToID.ContainsKey(rowNumber))
                            {
                                found = true;
                            }
                            else
                            {
                                found = false;
                            }

                            if(found)
                            {
                                extracted_records.Add(offset.ToString());
							}
                        }
                    }
					if(rowNumber > -1)
					{
						if (found)
						{
                            return_val = return_val + source_data + Environment.NewLine;
						}
                    }
                }

				if (offset % 100 == 0)
				{
					lbStatus.StringValue = "Processing Record " + offset.ToString();
					help.DoEvents();
				}

			}

			sw.Close();
			sr.Close();
			nside.Close();
			outfile.Close();

            string msg = "Selected Records have been extracted.";

			if (deleteRecords)
			{
				msg += " Starting record deletion process.";
			}
			// Deletion can run only outside editor mode, since only then is the question asked;
			// the delete handler opens its own save dialog for the remaining records.
			if (deleteRecords)
			{
				this.bool_Delete = true;
				CmdDelete_Activated(sender, new System.EventArgs());
			}

			//code to load the new file...
			if (this.bool_Editor)
			{
				// Hands the editor the extracted ordinals and the source path, resets its paging
				// state, loads the temporary file and closes this window.
				this.objEditor.array_Extract = extracted_records;
                this.objEditor.array_DestFile = this.txtSource.StringValue;
				this.objEditor.MaxPage = 0;
				this.objEditor.File_Positions.Clear();
                this.objEditor.Window.Title = "MarcEditor -- Select from file results";
                this.objEditor.LoadFile(dest_data, true, true, false);
				this.Close();
			}
			else
			{
				// A name ending in .mrc is converted to binary MARC through a temporary file,
				// which replaces it only when the conversion returns a positive value. An
				// exception reports the error code returned so far.
				if (dest_data.EndsWith(".mrc"))
				{
					int Err = 0;
					try
					{
						string tempDestFile = help.GenerateTempFile();
                        mengine60.mengine60 mConvert = new mengine60.mengine60();
                        string dataSource = dest_data;
						if (mConvert.ReadMnemonic(ref dataSource, ref tempDestFile, out Err) > 0)
						{
							File.Copy(tempDestFile, dataSource, true);

							try
							{
								File.Delete(tempDestFile);
							}
							catch { }
						}
						;
					}
					catch
					{
						help.MessageBox(this, "Unable to convert data from mnemonic file to MARC.  Error code returned: " + Err.ToString(), "Error Processing Request", false, false); 
					}
				}
			}

		}
		#endregion

		#region Export Random
		/// <summary>
		/// Selects every Nth row, where N comes from the percentage entered, and deselects all
		/// others, so earlier selections are replaced. The counter starts at 1 and a row is
		/// selected when the counter reaches N, so for 10 percent rows 9, 19, 29 and so on are
		/// picked.
		/// </summary>
		private void CmdExportRandom_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			Int32 intEveryNum, i, intEveryNumCounter, num_items;
			string result = "";

			result = h.InputBox(this.Window,"Random Export", 
				"What percentage of the file would you like extracted.\nPlease enter a number. (Example: 10)", "");

			// Input that is not numeric does nothing.
			if (h.IsNumeric(result, ""))
			{
				intEveryNum = System.Convert.ToInt32(result);

				num_items = (Int32)tableController.GetRowCount(this.tableRecordList);
				// Example: 30 percent gives 100 / 30 truncated to 3, so every third row is picked,
				// about 33 percent. Above 100 percent the interval truncates to 0, and since the
				// counter never equals 0, no row is selected.
				intEveryNum = Calculate_Percent(num_items, intEveryNum);
				intEveryNumCounter = 1;

				for (i = 0; i < num_items; i++)
				{
					if (intEveryNumCounter == intEveryNum)
					{
						tableRecordList.SelectRow(i, true);
						intEveryNumCounter = 0;
					}
					else
					{
						tableRecordList.DeselectRow(i);
					}
					intEveryNumCounter++;
				}
			}
		}
		#endregion

        #region Search Code
        /// <summary>
        /// Chooses one search mode and reports how many matches it counted. The order of checks
        /// matters: a FILE#: term wins over every box, the regular-expression and exact-word boxes
        /// win over the R#: and SIZE#: prefixes, and anything left is a plain text search.
        /// </summary>
        private void CmdSearch_Activated(object sender, EventArgs e)
		{
            helpers h = new helpers();
            int return_value = 0;

			string searchTerm = txtSearch.StringValue;
			// Unless the retain box is on, earlier selections are cleared, since every search only
			// adds rows to the selection.
			if (ckRetainItems.State == NSCellStateValue.Off)
			{
				this.tableRecordList.DeselectAll((NSObject)sender);
			}

			if (searchTerm.Length == 0)
			{
				return;
			}

			// A term of exactly FILE#: fails the length test and falls through to the later
			// branches.
			if (searchTerm.Length > 6 && searchTerm.Substring(0, 6) == "FILE#:")
			{
                return_value = Record_Field_Search(searchTerm.Substring(6), true);
			} else if(ckUseRegularExpressions.State == NSCellStateValue.On)
			{
				return_value = Regular_Expression_Search(searchTerm, ckSearchAll.State);
			}
            else if (ckExactWordMatch.State == NSCellStateValue.On)
            {

                // Exact-word search escapes the term, wraps it in word boundaries and reuses the
                // regular-expression search; for example cat becomes \bcat\b, which matches cat
                // but not catalog.
                return_value = Regular_Expression_Search(
                    @"\b" + Regex.Escape(searchTerm) + @"\b",
                    ckSearchAll.State);
            }
            else if (searchTerm.Length >= 3 && searchTerm.Substring(0, 3) == "R#:")
			{
				// Strips R#: and leaves the list of row numbers and ranges.
				searchTerm = searchTerm.Substring(3);
                return_value = Record_Number_Search(searchTerm);
			} else if (searchTerm.StartsWith("SIZE#:"))
            {                
                // A size search always scans the file. A > anywhere in the term selects records
                // larger than the number, and anything else selects smaller ones. Spaces and angle
                // brackets are trimmed from the ends, so SIZE#: >5000 compares against 5000.
                return_value = (searchTerm.IndexOf(">") > - 1) ? 
                    Generic_Search(searchTerm.Substring("SIZE#:".Length).Trim(" <>".ToCharArray()), NSCellStateValue.On, 1) :
                    Generic_Search(searchTerm.Substring("SIZE#:".Length).Trim(" <>".ToCharArray()), NSCellStateValue.On, -1);
            }
            else
			{
                return_value = Generic_Search(searchTerm, ckSearchAll.State);
			}
			
			var resultValue = return_value.ToString() + " records have been selected.";
			h.MessageBox(this, resultValue, "Records Selected", false, false);
        }
		#endregion
		#region Common Search code
		private
		int Generic_Search(string str_Find)
		{
			// Searches only the display column, with no size test.
			return Generic_Search(str_Find, NSCellStateValue.Off);
		}

		/// <summary>
		/// With bState off, matches str_Find against column 1 of each row: case-insensitively when
		/// both the match-case and regular-expression boxes are off, and case-sensitively when
		/// match case is on. No row matches when only the regular-expression box is on. With bState
		/// on, the source file is scanned instead and rows are picked by record position. Matching
		/// rows are added to the selection and the number added is returned.
		/// </summary>
		private
		int Generic_Search(string str_Find, NSCellStateValue bState, Int32 bySize = 0)
		{
			helpers h = new helpers();
			Int32 lngReturnValue, counter;

			if (bState == NSCellStateValue.Off)
			{
				lngReturnValue = 0;
				for (counter = 0; counter < tableController.GetRowCount(this.tableRecordList); counter++)
				{
					if (ckMatchCase.State == NSCellStateValue.Off && ckUseRegularExpressions.State == NSCellStateValue.Off)
					{
						if (tableController.GetItem(counter, 1).ToLower().IndexOf(str_Find.ToLower()) > -1)
						{
							tableRecordList.SelectRow(counter, true);
							lngReturnValue++;
						}
					}
					else if (ckMatchCase.State == NSCellStateValue.On 
                        && tableController.GetItem(counter, 1).IndexOf(str_Find) > -1)
					{
						tableRecordList.SelectRow(counter, true);
						lngReturnValue++;
					}
				}
				return lngReturnValue;
			}

			string read_full_line = "";
			int i = -1;
			int lngFoundCounter = 0;

			string outputFile = h.GenerateTempFile();

            FileStream nside;
            // Reads the working mnemonic copy if it exists, otherwise the source path.
            if (gTempFile.Length > 0 && File.Exists(gTempFile))
            {
                nside = new FileStream(gTempFile, FileMode.Open, FileAccess.Read);
            }
            else
            {
                nside = new FileStream(this.txtSource.StringValue, FileMode.Open, FileAccess.Read);
            }

            StreamReader sr = new System.IO.StreamReader(nside, System.Text.Encoding.UTF8);
			UTF8Encoding encoding = new UTF8Encoding(false);
			FileStream outfile = new FileStream(outputFile, FileMode.OpenOrCreate, FileAccess.Write);
			StreamWriter sw = new System.IO.StreamWriter(outfile, encoding);

			bool found = false;
			while (sr.Peek() > -1)
			{
				read_full_line = sr.ReadLine();

				if (read_full_line.Trim().Length > 0)
				{
                    // Each =LDR or =000 line starts the next record, advancing the row index i and
                    // clearing found; rows are taken to be in the same order as the records in the
                    // file.
                    if (read_full_line.Substring(0, 4).ToLower() == "=ldr" ||
                        read_full_line.Substring(0, 4) == "=000")
                    {
                        i++;
                        found = false;

                        if(bySize != 0)
                        {
                            // Characters 6 to 10 of a mnemonic leader line are the first five
                            // leader positions, which MARC uses for the record length; for =LDR
                            // 01234nam this is 01234, or 1234. A non-numeric length or search
                            // value skips the comparison.
                            string nodeSize = read_full_line.Substring(6, 5);
                            if(h.IsNumeric(nodeSize, "") && h.IsNumeric(str_Find, ""))
                            {
                                // -1 selects records shorter than the value and 1 selects longer
                                // ones; a record of exactly that length matches neither.
                                if(bySize == -1)
                                {
                                    if (Convert.ToInt32(nodeSize) < Convert.ToInt32(str_Find))
                                    {
                                        tableRecordList.SelectRow(i, true);
                                        lngFoundCounter++;
                                        found = true;
                                    }
                                }
                                else if (bySize == 1)
                                {
                                    if (Convert.ToInt32(nodeSize) > Convert.ToInt32(str_Find))
                                    {
                                        tableRecordList.SelectRow(i, true);
                                        lngFoundCounter++;
                                        found = true;
                                    }
                                }
                            }
                        }
					}

                    // Plain text search looks at each line after its first four characters,
                    // ignoring case and the match-case box. It stops testing a record once one
                    // line has matched, so each record counts at most once.
                    if (!found && bySize == 0 && read_full_line.Substring(4).ToLower().IndexOf(str_Find.ToLower()) > -1)
                    {
                        tableRecordList.SelectRow(i, true);
                        lngFoundCounter++;
                        found = true;
                    }
				}
			}

			sr.Close();
			sw.Close();
			nside.Close();
			outfile.Close();
			return lngFoundCounter;
		}

		private
		int Record_Field_Search(string str_Find)
		{
			return Record_Field_Search(str_Find, false);
		}

		/// <summary>
		/// With file true, str_Find is the path of a text file with one search term per line, and
		/// every non-blank term is tested against column 2 of every row. The mode boxes pick the
		/// test: a regular expression; a substring match that ignores case unless match case is on;
		/// or, with exact word on, the term used as a regular expression that ignores case unless
		/// match case is on. The count rises for each term-and-row match, so a row hit by two terms
		/// counts twice. With file false nothing is searched and -1 is returned.
		/// </summary>
		private
		int Record_Field_Search(string str_Find, bool file)
		{
			helpers h = new helpers();
			string read_line = "";
			Int32 read_id = -1;
			
			if(file)
			{
				read_id = 0;
				StreamReader sr = new System.IO.StreamReader(str_Find, System.Text.Encoding.UTF8);
				while(sr.Peek() > -1)
				{
					read_line = sr.ReadLine();

					if(read_line.Trim().Length > 0)
					{
						for(Int32 i = 0; i < (Int32)tableController.GetRowCount(this.tableRecordList); i++)
						{
							if(ckUseRegularExpressions.State == NSCellStateValue.On)
							{
								if (Regex.IsMatch(tableController.GetItem(i, 2), read_line, RegexOptions.CultureInvariant | RegexOptions.Singleline))
								{
									tableRecordList.SelectRow(i, true);
									read_id++;
								}
							}
                            else if (ckExactWordMatch.State == NSCellStateValue.Off)
                            {
                                if (ckMatchCase.State == NSCellStateValue.Off && ckUseRegularExpressions.State == NSCellStateValue.Off)
                                {
                                    // The term is lowered in place, so it stays lowered for the
                                    // rows that follow.
                                    read_line = read_line.ToLower();
                                    if (tableController.GetItem(i, 2).ToLower().IndexOf(read_line) > -1)
                                    {
                                        tableRecordList.SelectRow(i, true);
                                        read_id++;
                                    }
                                }
                                else
                                {
                                    if (ckMatchCase.State == NSCellStateValue.On
                                        && tableController.GetItem(i, 2).IndexOf(read_line) > -1)
                                    {
                                        tableRecordList.SelectRow(i, true);
                                        read_id++;
                                    }
                                }
                            }
                            else
                            {
                                RegexOptions ops = RegexOptions.CultureInvariant | RegexOptions.Singleline;
                                if (ckMatchCase.State == NSCellStateValue.Off)
                                {
                                    ops = RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.IgnoreCase;
                                }

                                if (Regex.IsMatch(tableController.GetItem(i, 2), read_line, ops))
                                {
                                    tableRecordList.SelectRow(i, true);
                                    read_id++;
                                }
                            }
                        }
					}
				}
				sr.Close();
				return read_id;
			}
			return read_id;
		}
		
		/// <summary>
		/// With bState off, the pattern is tested case-sensitively against column 1 of each row.
		/// With it on, the source file is scanned and each record is selected at most once, when
		/// any line after its tag matches. An invalid pattern or a read error shows the message and
		/// returns the count reached so far.
		/// </summary>
		private
		int Regular_Expression_Search(string str_Find, NSCellStateValue bState)
		{
			var h = new helpers();
			if (bState == NSCellStateValue.Off)
			{
				var returnValue = 0;
				try
				{
                    var re = new Regex(str_Find, RegexOptions.Singleline);
					for (var i = 0; i < tableController.GetRowCount(this.tableRecordList); i++)
					{
						if (re.Matches(tableController.GetItem(i, 1)).Count > 0)
						{
							tableRecordList.SelectRow(i, true);
							returnValue++;
						}
					}
				}
				catch (Exception ex)
				{
					h.MessageBox(this, ex.Message, "Search Error", false, false);
				}
				return returnValue;
			}

			var foundCounter = 0;
			
			try
			{
				string read_full_line = "";
				int i = -1;

				string outputFile = h.GenerateTempFile();

                FileStream nside;
                if (gTempFile.Length > 0 && File.Exists(gTempFile))
                {
                    nside = new FileStream(gTempFile, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    nside = new FileStream(this.txtSource.StringValue, FileMode.Open, FileAccess.Read);
                }

                StreamReader sr = new StreamReader(nside, System.Text.Encoding.UTF8);
				UTF8Encoding encoding = new UTF8Encoding(false);
				FileStream outfile = new FileStream(outputFile, FileMode.OpenOrCreate, FileAccess.Write);
				StreamWriter sw = new StreamWriter(outfile, encoding);

				var found = false;

				while (sr.Peek() > -1)
				{
					read_full_line = sr.ReadLine();

					if (read_full_line.Trim().Length > 0)
					{
						if (read_full_line.Substring(0, 4).ToLower() == "=ldr" || read_full_line.Substring(0, 4) == "=000")
						{
							i++;
							found = false;
						}

						if (!found)
						{
							// Matching starts at character 4, after the = and tag, so the tag
							// itself is not searched; the pattern is compiled again for each line.
							if (new Regex(str_Find, RegexOptions.Singleline).Matches(read_full_line, 4).Count > 0)
							{
								tableRecordList.SelectRow(i, true);
								foundCounter++;
								found = true;
							}
						}	
					}
				}

				sr.Close();
				sw.Close();
				nside.Close();
				outfile.Close();
				return foundCounter;
			}
			catch (Exception ex)
			{
				h.MessageBox(this, ex.Message, "Search Error", false, false);
			}
			return foundCounter;
		}
		
		/// <summary>
		/// Takes a comma-separated list of row numbers and inclusive ranges: 1,4-6 selects rows 1,
		/// 4, 5 and 6 and returns 4. The numbers are table row indexes, which start at 0 just as
		/// the ordinals in column 0 do. Convert.ToInt32 throws on a part that is not a number, and
		/// a range whose start is greater than its end selects nothing.
		/// </summary>
		private
		int Record_Number_Search(string str_Find)
		{
			string[] x;
			Int32 lngIndex = 0, counter = 0;

			if (str_Find.IndexOf(",") > -1)
			{
				x = str_Find.Split(",".ToCharArray());
				for (Int32 i = 0; i < x.Length; i++)
				{
					lngIndex = x[i].IndexOf("-");
					if (lngIndex < 0)
					{
						tableRecordList.SelectRow(Convert.ToInt32(x[i]), true);
						counter++;
					}
					else
					{
						for (Int32 i2 = Convert.ToInt32(x[i].Substring(0, lngIndex)); i2 <= Convert.ToInt32(x[i].Substring(lngIndex + 1)); i2++)
						{
							tableRecordList.SelectRow(i2, true);
							counter++;
						}
					}
				}
			}
			else
			{
				lngIndex = str_Find.IndexOf("-");
				if (lngIndex < 0)
				{
					tableRecordList.SelectRow(Convert.ToInt32(str_Find), true);
					counter++;
				}
				else
				{
					for (Int32 i = Convert.ToInt32(str_Find.Substring(0, lngIndex)); i <= Convert.ToInt32(str_Find.Substring(lngIndex + 1)); i++)
					{
						tableRecordList.SelectRow(i, true);
						counter++;
					}
				}
			}
			return counter;
		}

		#endregion

		/// <summary>
		/// Flips the selection of every row, then switches the radio button back off so it acts as
		/// a one-shot command.
		/// </summary>
		private void RdInvertSelections_Activated(object sender, EventArgs e)
		{
			for (Int32 i = 0; i < tableController.GetRowCount(tableRecordList); i++)
			{
				if (tableRecordList.IsRowSelected(i))
				{
					this.tableRecordList.DeselectRow(i);
				}
				else
				{
					this.tableRecordList.SelectRow(i, true);
				}
			}
			this.rdInvertSelections.State = NSCellStateValue.Off;
		}

		/// <summary>
		/// Selects rows whose display column holds the placeholder that import writes when a record
		/// lacks the display field. Match case is cleared first. The table-only search then matches
		/// case-insensitively, and finds nothing while the regular-expression box is on.
		/// </summary>
		private void RdDoesNotMatch_Activated(object sender, EventArgs e)
		{
			if (this.rdDoesNotMatch.State == NSCellStateValue.On)
			{
				this.ckMatchCase.State = NSCellStateValue.Off;
				int x = Generic_Search("Display field not found");
                helpers h = new helpers();
                h.MessageBox(this, x.ToString() + " records have been selected", "Missing Field Selection", false, false);
				this.rdDoesNotMatch.State = NSCellStateValue.Off;
			}
		}

		/// <summary>
		/// Loads the source into the table, one row per record. If the source path is empty or
		/// missing, the open dialog is shown first. Binary MARC is converted to a temporary
		/// mnemonic file, which also becomes gTempFile for the later steps.
		/// </summary>
		private void CmdImport_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			this.tableController.ClearItems();
            
            if(String.IsNullOrEmpty(this.txtSource.StringValue) 
                || (!File.Exists(this.txtSource.StringValue)))
            {
				CmdOpen_Activated(sender, new System.EventArgs());

				if (String.IsNullOrEmpty(this.txtSource.StringValue) 
                    || !File.Exists(this.txtSource.StringValue))
				{
					h.MessageBox(this, "Unable to process the defined input file.",
						"User Input Error", false, false);
					return;
				}
			}

			string dataSource = this.txtSource.StringValue;
			string lookupField = this.txtDisplayField.StringValue;
			string str_Lookup = "";
			string[] d;
			string mnemonicFile = "", statusMsg = "", foundData = "";
			string titleField = "";
            bool locatedStuff = false;
            bool nodeContained = false;

            // titleField is the configured title tag, 245$a by default, and decides whether
            // nonfiling characters are skipped.
            cxmlini.GetSettings(h.XMLPath(), "settings", "title_tag", "245$a", ref titleField);
		
			FileStream nside;
            StreamReader sr;
			myRecords.Clear();
			RecordOffsets myOffsets = new RecordOffsets();
			Int32 count = 0;

			// An empty display field falls back to 245$a.
			if (lookupField.Trim().Length == 0)
			{
				lookupField = "245$a";
			}

			//Parse out the * key as a .
			if (lookupField.Substring(0, 3).IndexOf("*") > -1 || 
                lookupField.Substring(0, 3).ToLower().IndexOf("x") > -1)
			{
				// Example: 6x0$a becomes 6.0$a, which matches tags such as 600 and 650 through
				// Regex.IsMatch below.
				lookupField = lookupField.Substring(0, 3).ToLower().Replace("*", ".").Replace("x", ".") + lookupField.Substring(3);
			}

			statusMsg = "Display Field (" + lookupField + ")";

			// Column 1's header shows which field is displayed.
			tableRecordList.TableColumns()[1].HeaderCell = new NSCell(statusMsg);

			lbStatus.StringValue = "Processing file...please wait.";
			h.DoEvents();

			if (h.IsMARC(dataSource))
			{
				{
					Int32 return_value = 0;
                    mengine60.mengine60 mConvert = new mengine60.mengine60();
                    mConvert.UTFNormalization = clsGlobal.UTF8Normalization;
                    mConvert.IsMARC21 = clsGlobal.IsMARC21;

					mnemonicFile = h.GenerateTempFile();
					gTempFile = mnemonicFile;

					// A return value of zero or less from the converter aborts the import.
					if (mConvert.ReadMarc(ref dataSource, ref mnemonicFile, out return_value) <= 0)
					{
						h.MessageBox(this, "Undefined processing error.  Please make certain that this file is structurally valid MARC.", 
							"Processing Error", false, false);
						return;
					}

					dataSource = mnemonicFile;
				}
			}

			nside = new FileStream(dataSource, FileMode.Open, FileAccess.Read);
			sr = new System.IO.StreamReader(nside, System.Text.Encoding.UTF8);


			while (sr.Peek() > -1)
			{
				foundData = sr.ReadLine();

				// A blank line, or reaching the last line of the file, closes the current record;
				// that last line closes the record instead of being parsed.
				if (foundData.Trim().Length == 0 || sr.Peek() == -1)
				{
					myOffsets.eOffset = nside.Position - myOffsets.sOffset;
					myRecords.Add(myOffsets);

					// A record with a leader line but no display field gets the placeholder text
					// that the does-not-match handler searches for. A record without a leader line
					// gets no row. count, used as the ordinal in column 0, advances only when a
					// row is added.
					if (!locatedStuff && nodeContained != false)
					{
						tableController.Add(new TObject(count.ToString(), "Display field not found",
												"", "", "", "", "", "", "", ""));

						count++;
                    }
                    else if (locatedStuff)
                    {
                        if (nodeContained)
                        {
                            // Each value was closed with |end|, so the last marker is cut and
                            // trailing semicolons trimmed; for two 650 fields A and B the cell
                            // reads A|end|B.
                            if (str_Lookup.EndsWith("|end|"))
                            {
                                str_Lookup = str_Lookup.Substring(0, str_Lookup.Length - 5);
                            }
                            str_Lookup = str_Lookup.TrimEnd(";".ToCharArray());

                            tableController.Add(new TObject(count.ToString(), str_Lookup, "", "", "", "", "", "", "", ""));
       
							count++;
                        }
                    }

					// Status updates every 10 records up to 1000 and every 25 records after that.
					if (count < 1000)
					{
						if (count % 10 == 0)
						{
							statusMsg = "Processing Record " + count.ToString();
							lbStatus.StringValue = statusMsg;
							h.DoEvents();
						}
					}
					else
					{
						if (count % 25 == 0)
						{
							statusMsg = "Processing Record " + count.ToString();
							lbStatus.StringValue = statusMsg;
							h.DoEvents();
						}
                    }

                    // Reset per record so values do not carry into the next one.
                    str_Lookup = "";
                    locatedStuff = false;
                    nodeContained = false;
				}
				else
				{
                    // Characters 1 to 3 are the tag in a mnemonic line such as =LDR or =245.
                    if (foundData.Substring(1, 3).ToLower() == "ldr" || foundData.Substring(1, 3).ToLower() == "000")
                    {
                        // Start offset is taken as the base stream position minus the line length.
                        myOffsets.sOffset = (sr.BaseStream.Position - foundData.Length);
						nodeContained = true;
					}

					// The tag pattern is matched against the line's three tag characters.
					if (Regex.IsMatch(foundData.Substring(1, 3), lookupField.Substring(0, 3)))
					{
						Int32 lastChrIndex = 1;
						// For the title field, the second indicator (character 7 of the mnemonic
						// line) is the count of nonfiling characters, and it is added to the skip
						// past the subfield code. For =245  14$aThe cat the skip is 5, so the
						// value is cat.
						if (lookupField == titleField)
						{
                            if (h.IsNumeric(foundData.Substring(7, 1), ""))
                            {
                                lastChrIndex += Convert.ToInt32(foundData.Substring(7, 1));
                            }
						}

						// A five-character field such as 245$a names a subfield. The line is split
						// on $, the first piece starting with that code is used, and later pieces
						// are ignored. A piece no longer than the skip falls back to dropping only
						// the code.
						if (lookupField.Length == 5)
						{
							d = foundData.Split("$".ToCharArray());
							for (Int32 counter = 1; counter < d.Length; counter++)
							{
								if (d[counter].Substring(0, 1) == lookupField.Substring(4, 1))
								{
									if (d[counter].Length > lastChrIndex)
									{
										str_Lookup += d[counter].Substring(lastChrIndex) + "|end|";
									}
									else
									{
										str_Lookup += d[counter].Substring(1) + "|end|";
									}
									locatedStuff = true;
									break;
								}
							}
						}
						else
						{
							// Any other field length keeps the whole line from character 6, after
							// the =, tag and two spaces; every branch below takes the same text.
							locatedStuff = true;
							if (h.IsNumeric(foundData.Substring(1, 3), ""))
							{
								if (Convert.ToInt32(foundData.Substring(1, 3)) < 10)
								{
									str_Lookup += foundData.Substring(6) + "|end|";
								}
								else
								{
									str_Lookup += foundData.Substring(6) + "|end|";
								}
							}
							else
							{
								str_Lookup += foundData.Substring(6) + "|end|";
							}
						}
					}
				}
			}

			sr.Close();
			nside.Close();
			lbStatus.StringValue = "";
            h.DoEvents();
			// Search is enabled only after a file has been loaded.
			this.txtSearch.Enabled = true;
		}

		/// <summary>
		/// Only sets the path; import is what reads it.
		/// </summary>
		private void CmdOpen_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string file_result = h.OpenDialog(this.Window, "Open File",
				"", new string[] { "mrc", "mrk", "txt" }, true);

			this.txtSource.StringValue = file_result;
		}

		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Returns the sampling interval for random export: the record count divided by the given
		/// percentage of records, which reduces to 100 divided by the percentage, truncated.
		/// Example: 200 records at 10 percent gives 200 / 20 = 10.
		/// </summary>
		private
		int Calculate_Percent(Int32 lng_records, Int32 lng_percent)
		{
			double vrPercent, result;

			try
			{
				vrPercent = Convert.ToDouble(lng_percent) / 100;
				result = lng_records * vrPercent;

				return (Int32)((double)lng_records / result);
			}
			catch
			{
				return 0;
			}
		}

		#region Outlets
		[Outlet]
		AppKit.NSButton ckExactWordMatch { get; set; }

		[Outlet]
		AppKit.NSButton ckMatchCase { get; set; }

		/// <summary>
		/// When on, a new search adds to the current selection instead of replacing it.
		/// </summary>
		[Outlet]
		AppKit.NSButton ckRetainItems { get; set; }

		/// <summary>
		/// When on, searches scan the whole source file instead of only the display column.
		/// </summary>
		[Outlet]
		AppKit.NSButton ckSearchAll { get; set; }

		[Outlet]
		AppKit.NSButton ckUseRegularExpressions { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbSpecials { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdDelete { get; set; }

		[Outlet]
		AppKit.NSButton cmdExportRandom { get; set; }

		[Outlet]
		AppKit.NSButton cmdExportSelected { get; set; }

		[Outlet]
		AppKit.NSButton cmdImport { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenBatchFile { get; set; }

		[Outlet]
		AppKit.NSButton cmdSearch { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSButton rdDoesNotMatch { get; set; }

		[Outlet]
		AppKit.NSButton rdInvertSelections { get; set; }

		[Outlet]
		AppKit.NSTableView tableRecordList { get; set; }

		[Outlet]
		AppKit.NSTextField txtDisplayField { get; set; }

		[Outlet]
		AppKit.NSTextField txtSearch { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }

		/// <summary>
		/// Disposes each outlet and sets it to null; the null checks skip outlets that are already
		/// released or were never connected.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (ckMatchCase != null)
			{
				ckMatchCase.Dispose();
				ckMatchCase = null;
			}

			if (ckExactWordMatch != null)
			{
				ckExactWordMatch.Dispose();
				ckExactWordMatch = null;
			}

			if (ckRetainItems != null)
			{
				ckRetainItems.Dispose();
				ckRetainItems = null;
			}

			if (ckSearchAll != null)
			{
				ckSearchAll.Dispose();
				ckSearchAll = null;
			}

			if (ckUseRegularExpressions != null)
			{
				ckUseRegularExpressions.Dispose();
				ckUseRegularExpressions = null;
			}

			if (cmbSpecials != null)
			{
				cmbSpecials.Dispose();
				cmbSpecials = null;
			}

			if (cmdClose != null)
			{
				cmdClose.Dispose();
				cmdClose = null;
			}

			if (cmdDelete != null)
			{
				cmdDelete.Dispose();
				cmdDelete = null;
			}

			if (cmdExportRandom != null)
			{
				cmdExportRandom.Dispose();
				cmdExportRandom = null;
			}

			if (cmdExportSelected != null)
			{
				cmdExportSelected.Dispose();
				cmdExportSelected = null;
			}

			if (cmdImport != null)
			{
				cmdImport.Dispose();
				cmdImport = null;
			}

			if (cmdOpen != null)
			{
				cmdOpen.Dispose();
				cmdOpen = null;
			}

			if (cmdOpenBatchFile != null)
			{
				cmdOpenBatchFile.Dispose();
				cmdOpenBatchFile = null;
			}

			if (cmdSearch != null)
			{
				cmdSearch.Dispose();
				cmdSearch = null;
			}

			if (lbStatus != null)
			{
				lbStatus.Dispose();
				lbStatus = null;
			}

			if (rdDoesNotMatch != null)
			{
				rdDoesNotMatch.Dispose();
				rdDoesNotMatch = null;
			}

			if (rdInvertSelections != null)
			{
				rdInvertSelections.Dispose();
				rdInvertSelections = null;
			}

			if (tableRecordList != null)
			{
				tableRecordList.Dispose();
				tableRecordList = null;
			}

			if (txtDisplayField != null)
			{
				txtDisplayField.Dispose();
				txtDisplayField = null;
			}

			if (txtSearch != null)
			{
				txtSearch.Dispose();
				txtSearch = null;
			}

			if (txtSource != null)
			{
				txtSource.Dispose();
				txtSource = null;
			}
		}
		#endregion
	}
}
