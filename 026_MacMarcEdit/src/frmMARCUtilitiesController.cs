/*
 * Runs a tabbed utilities window whose tabs batch-convert a folder, convert the character encoding
 * of one file, join several MARC files, split one file, and export fields to delimited text.
 * AwakeFromNib selects the starting tab passed to the constructor, hides the result panes, fills
 * the batch function list and attaches a handler to every control. The processing handlers read
 * paths and options from outlets, check them, create a fresh engine through
 * helpers.CreateMARCEngine and write a status text into the tab's result view. Only a few things
 * persist between calls: the delimited field table, the batch function lists built by BuildList,
 * and the counter bumped by the progress callback.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;

using AppKit;
using Foundation;
using CoreGraphics;


namespace Mac_MarcEdit
{
	/// <summary>
	/// The Register attribute exposes this class to the Objective-C runtime under this name, so the
	/// nib can instantiate it and connect its outlets.
	/// </summary>
	[Register ("frmMARCUtilitiesController")]
	public class frmMARCUtilitiesController : NSWindowController
	{
		/// <summary>
		/// These values are used directly as tab indexes: the constructor stores one, and
		/// AwakeFromNib passes it to SelectAt. Their order has to follow the order of the tabs in
		/// the window.
		/// </summary>
		public enum tabpages:int
		{
			batch=0,
			character_conversion=1,
			join=2,
			split=3,
			tabbed=4
		}
		
		internal MarcToolsController pMARCTools;
		/// <summary>
		/// Backs tableDelimitedArgs with the list of field specifications to export. It is created
		/// in AwakeFromNib, so it is null until the nib has loaded.
		/// </summary>
		TableController tableController;
	
		/// <summary>
		/// Progress counter. DoBatch resets it, and objMARC_UpdateStatus increments it once for
		/// each file reported.
		/// </summary>
		int rec_count;
		/// <summary>
		/// Holds every function entry parsed from function_list.dat, in file order.
		/// </summary>
		ArrayList xmllist = new ArrayList();
		/// <summary>
		/// The same entries keyed by display name. DoBatch looks up the chosen combo text here, and
		/// BuildList takes the combo's list of extra functions from these keys.
		/// </summary>
		SortedList sortedList = new SortedList();
		
		//Construction Helpers
		nint ptab = (nint)0;
		/// <summary>
		/// Index of the tab to show on load. It stays 0 (the batch tab) unless the tabpages
		/// constructor sets it.
		/// </summary>
		private nint TabPage
		{
			get { return ptab; }
			set { ptab = value;}
		}
		
		#region Constructors

        // Called when created from unmanaged code
        public frmMARCUtilitiesController (nint handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmMARCUtilitiesController (NSCoder coder)	: base (coder)
		{
		}
			
		// Call to load from the XIB/NIB file
		public frmMARCUtilitiesController () : base ("frmMARCUtilities")
		{
		}
		
		public frmMARCUtilitiesController(tabpages lPanel) : base("frmMARCUtilities")
		{
			// Only stored here, because the outlets do not exist yet. AwakeFromNib applies it once
			// the nib is loaded.
			TabPage = (nint)(int)lPanel;
		}
		#endregion
	
		//strongly typed window accessor
		public new frmMARCUtilities Window
		{
			get
			{
				// Casts the base window to the nib's concrete window type so callers get typed
				// access.
				return (frmMARCUtilities)base.Window;
			}
		}
		
		/// <summary>
		/// The base call comes first so the outlets are live. Every control's Activated handler is
		/// attached here, and tableController is created before any handler that can touch the
		/// table can run.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			
			Window.BackgroundColor = NSColor.White;
			
			// Opens the tab chosen by the caller; with the parameterless constructors this is tab
			// 0.
			tbMARCUtilities.SelectAt(TabPage);
			// The batch and join result panes stay hidden until their process handler shows them.
			txtBatchTextEditorFrame.Hidden = true;
			txtJoinResultsContainer.Hidden = true;
			
			BuildList();
			
			// All four Close buttons share one handler, which just closes the window.
			cmdBatchClose.Activated += CmdBatchClose_Activated;
			cmdJoinClose.Activated += CmdBatchClose_Activated;
			cmdSplitClose.Activated += CmdBatchClose_Activated;
			cmdCharConversionClose.Activated += CmdBatchClose_Activated;
			
			cmdBatchOpen.Activated += CmdBatchOpen_Activated;
			cmdBatchProcess.Activated += CmdBatchProcess_Activated;
			
			ckJoinIndividualFiles.Activated += CkJoinIndividualFiles_Activated;
			ckJoinIncludeSubfolders.Activated += CkJoinIncludeSubfolders_Activated;
			
			cmdJoinOpen.Activated += CmdJoinOpen_Activated;
			cmdJoinSave.Activated += CmdJoinSave_Activated;
			cmdJoinProcess.Activated += CmdJoinProcess_Activated;
			cmdEditFile.Activated += CmdEditFile_Activated;
			
			cmdSplitProcess.Activated += CmdSplitProcess_Activated;
			cmdSplitOpen.Activated += CmdSplitOpen_Activated;
			cmdSplitSave.Activated += CmdSplitSave_Activated;
			
			ckSplitNumFiles.Activated += CkSplitNumFiles_Activated;
			
			cmdCharConversionProcess.Activated += CmdCharConversionProcess_Activated;
			cmdCharConversionOpen.Activated += CmdCharConversionOpen_Activated;
			cmdCharConversionSave.Activated += CmdCharConversionSave_Activated;
			
			// Every later add, delete, read and clear of field rows goes through this controller
			// rather than the table view.
			tableController = new TableController(tableDelimitedArgs);
			cmdDelimitedCancel.Activated += CmdDelimitedCancel_Activated;
			cmdDelimitedOpen.Activated += CmdDelimitedOpen_Activated;
			cmdDelimitedSave.Activated += CmdDelimitedSave_Activated;
			cmdAddFieldDelimited.Activated += CmdAddFieldDelimited_Activated;
			cmdDeleteFieldDelimited.Activated += CmdDeleteFieldDelimited_Activated;
			cmdDelimitedProcess.Activated +=CmdDelimitedProcess_Activated;
			ckExportBatch.Activated += CkExportBatch_Activated;
			
			
			cmdExportSettings.Activated += CmdExportSettings_Activated;
			
			helpers oHelper = new helpers();
			oHelper.SizeLabels(Window, null);
		}

		/// <summary>
		/// Reads a settings file written by SaveExportSettings. A line containing the normalize
		/// marker sets the checkbox, lines containing the MARC marker are skipped, and every other
		/// non-blank line becomes one field row. For example, the lines "#NORMAL:#true", "245$a"
		/// and "" give a checked box and a single 245$a row. The table is cleared before the dialog
		/// opens, so cancelling the dialog still leaves the list empty.
		/// </summary>
		void LoadExportSettings()
		{
			helpers oHelper = new helpers();
			tableController.ClearItems();
			string sFileName = oHelper.OpenDialog(this, "Load Export Settings", "", new string[] {"txt"}, true);
			if (!string.IsNullOrEmpty(sFileName))
			{
				StreamReader fLoad = new StreamReader(sFileName, Encoding.UTF8);
				string readLine = "";
				// Peek returns -1 at end of stream, so the loop reads every line.
				while (fLoad.Peek() > -1)
				{
					readLine = fLoad.ReadLine();
					// The marker is found anywhere in the line, not only at its start.
					if (readLine.IndexOf("#NORMAL:#") > -1)
					{
						readLine = readLine.Replace("#NORMAL:#", "").Trim();
						// After the marker is removed and the rest trimmed, only the exact
						// lowercase text "true" checks the box; "True" or any other text unchecks
						// it.
						if (readLine == "true")
						{
							this.ckDelimitedNormalize.State = NSCellStateValue.On;
						}
						else
						{
							this.ckDelimitedNormalize.State=NSCellStateValue.Off;
						}
					}
					else if (readLine.IndexOf("#MARC:#") > -1)
					{
						;
					}
					else
					{
						if (readLine.Trim().Length > 0)
						{
							// The field specification goes in the first column, the only one the
							// export reads; the other nine columns stay empty.
							tableController.Add(new TObject(readLine, "","","","","","","","",""));
						}
					}
				}
				fLoad.Close();
			}
		}

		/// <summary>
		/// Writes the format LoadExportSettings reads: one normalize line first, then column 0 of
		/// each table row, one per line, so a save followed by a load gives back the same list.
		/// </summary>
		void SaveExportSettings()
		{
			helpers oHelper = new helpers();
			string sFileName = oHelper.SaveDialog(this.Window, "Save Settings", "", new string[] {"txt"});
			if (!string.IsNullOrEmpty(sFileName)) {
				StreamWriter writeFile = new StreamWriter(sFileName, false, System.Text.Encoding.UTF8);
				if (this.ckDelimitedNormalize.State == NSCellStateValue.On)
				{
					writeFile.WriteLine("#NORMAL:#true");
				}
				else
				{
					writeFile.WriteLine("#NORMAL:#false");
				}
				
				// The number of rows comes from the table view, and the text comes from the
				// controller.
				for (int i = 0; i < tableDelimitedArgs.RowCount; i++)
				{
					writeFile.WriteLine(tableController.GetItem(i, 0));
				}
				writeFile.Close();
			}
		}

		/// <summary>
		/// The action is chosen by the selected menu item's title, compared in lowercase. Any other
		/// title does nothing.
		/// </summary>
		void CmdExportSettings_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			if (cmdExportSettings.SelectedItem.Title.ToLower() == "load settings")
			{
				LoadExportSettings();
			}
			else if (cmdExportSettings.SelectedItem.Title.ToLower() == "save settings")
			{
				SaveExportSettings();
			}
		}

		/// <summary>
		/// Batch mode turns both paths into folders and shows the extension filter; single mode
		/// expects a MARC file and a save file. Both path fields and the extension are cleared
		/// either way, because a path picked for one mode does not fit the other.
		/// </summary>
		void CkExportBatch_Activated (object sender, EventArgs e)
		{
			bool hidden = true;
			if (ckExportBatch.State == NSCellStateValue.On)
			{
				hidden = false;
				lbExportSource.StringValue = "Input Dir.";
				lbExportDest.StringValue = "Ouput Dir.";
			}
			else
			{
				lbExportDest.StringValue = "Save File:";
				lbExportSource.StringValue = "MARC File:";
			}
			//Hide the extension box
			lbExportExtension.Hidden = hidden;
			txtExportExtension.Hidden = hidden;
			txtDelimitedSource.StringValue = "";
			txtDelimitedSave.StringValue = "";
			this.txtExportExtension.StringValue = "";
		}

		/// <summary>
		/// Turns the field rows into a comma-separated argument and builds a four-item option
		/// array. It then calls Delimited_Output once for a single file, or once for each matching
		/// file in batch mode.
		/// </summary>
		void CmdDelimitedProcess_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			mengine60.mengine60 oMarc = oHelper.CreateMARCEngine();
			//Requires setting the following:
			//1. Normalize option
			//2. Output File name
			//3. Fields to Export
			//4. Between Fields Delimiter
			//5. Between Subfields Delimiter
			//6. MARC file or mnemonic file
			
			string sSource = this.txtDelimitedSource.StringValue;
			string sDest = this.txtDelimitedSave.StringValue;
			string Args = "";
			
			bool isMARC = false;
			
			// Both paths have to be filled before any work starts; each empty one shows its own
			// message and returns.
			if (sSource.Length == 0)
			{
				oHelper.MessageBox(this, "Source/Input file cannot be left undefined.", "User Input Error", false, false);
				return;
			}
			
			if (sDest.Length == 0)
			{
				oHelper.MessageBox(this, "Destination/Output file cannot be left undefined.", "User Input Error", false, false);
				return;
			}

			// With no field rows the method ends here, without running anything and without a
			// message.
			if (tableDelimitedArgs.RowCount > 0)
			{
				string lbField = "";
				for (int i = 0; i < tableDelimitedArgs.RowCount; i++)
				{
					lbField = tableController.GetItem(i, 0);
					
					// A leader row is sent as tag 000, whatever its case. For example, rows "LDR"
					// and "245$a" become "000,245$a" once the trailing comma is removed below.
					if (lbField.ToLower().StartsWith("ldr"))
					{
						lbField = "000" + lbField.Substring(3);
					}
					Args = Args + lbField + ",";
				}
				
				// Removes the trailing comma. The loop has run at least once, so the string is
				// never empty here.
				Args = Args.Substring(0, Args.Length -1);
				
				// Item 0 is the field delimiter, item 1 the normalize flag as "True" or "False",
				// item 2 the in-field text and item 3 the third delimiter text.
				string[] sargs = new string [4];
				// Named choices map to their characters. Any other combo text, such as a typed
				// ";", is used as the delimiter unchanged.
				switch (this.cmbDelimitedDelimiter.StringValue.ToLower())
				{
					case "comma":
					case "comma (,)":
						sargs[0] = ",";
						break;
					case "tab":
					case "tab (\\t)":
						sargs[0] = "\t";
						break;
					case "pipe":
					case "pipe (|)":
						sargs[0] = "|";
						break;
					default:
						sargs[0] = this.cmbDelimitedDelimiter.StringValue;
						break;
				}
				
				string bnormalize = "False";
				if (ckDelimitedNormalize.State == NSCellStateValue.On)
				{
					bnormalize = "True";
				}
				
				sargs[1] = bnormalize;
				sargs[2] = this.txtDelimitedInField.StringValue;
				sargs[3] = this.txt_third_delimiter.StringValue;
				
				string sMessage = "";
				if (ckExportBatch.State == NSCellStateValue.Off)
				{
					// In single-file mode IsMARC decides whether the source is read as binary MARC
					// or as mnemonic text.
					if (oHelper.IsMARC(sSource))
					{
						isMARC = true;
					}
					oMarc.Delimited_Output(ref sSource, ref sDest, ref Args, isMARC, ref sargs, true);
					sMessage = "Items have been exported to " + sDest;
				}
				else 
				{
					string sfilename  ="";
					string sfinalfilename = "";
					// Only the top level of the source folder is scanned. The extension is matched
					// with a case-sensitive EndsWith, and an empty extension matches every file.
					foreach (string f in Directory.GetFiles(sSource))
					{
						sfilename = f;
						if (f.EndsWith(this.txtExportExtension.StringValue))
						{
							// isMARC is reset for each file so one binary file does not mark the
							// files after it.
							isMARC = false;
							if (oHelper.IsMARC(f))
							{
								isMARC = true;
							}
							// Each output goes into the save folder as the source name plus
							// "_export.txt"; for example, records.mrc becomes records_export.txt.
							sfinalfilename = Path.Combine(this.txtDelimitedSave.StringValue, Path.GetFileNameWithoutExtension(f) + "_export.txt");
							oMarc.Delimited_Output(ref sfilename, ref sfinalfilename, ref Args, isMARC, ref sargs, true);
						}
					}
					
					sMessage = "Files with the extension of " + this.txtExportExtension.StringValue + 
							" in folder \n" + sSource + "\nHave been processed.";
				}
				oHelper.MessageBox(this, sMessage, "Export Tab Delimited Process Results", false, false);
			}
		}

		/// <summary>
		/// Removes only the row the table reports as SelectedRow, even when several rows are
		/// selected.
		/// </summary>
		void CmdDeleteFieldDelimited_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			//Delete the selected item
			if (tableDelimitedArgs.SelectedRowCount > 0)
			{
				tableController.DeleteItem((int)tableDelimitedArgs.SelectedRow);
			}
			else
			{
				oHelper.MessageBox(this, "Operation cannot be completed.  No item was selected.", "User Input Error", false, false);
			}
		}

		/// <summary>
		/// Builds one field specification from the tag and subfield boxes and adds it as a new row.
		/// An 880 tag first asks for a linking field: with tag 880, linking field 245 and subfield
		/// a, the row becomes "880$6245$a". An empty tag adds nothing, but both boxes are cleared
		/// in every case.
		/// </summary>
		void CmdAddFieldDelimited_Activated (object sender, EventArgs e)
		{
			string sValue = txtFieldDelimited.StringValue;
			if (sValue == "880") 
			{
				string output = "";
				frmInputboxController objInputbox = new frmInputboxController();
				objInputbox.Window.Center();
				objInputbox.WindowMessage = "What is the Linking field";
				objInputbox.WindowTitle = "880 Linking Field";
				objInputbox.ShowWindow(this);
				// UserInput is read once ShowWindow returns; an empty answer leaves the tag as
				// plain 880.
				output = objInputbox.UserInput;
				if (!string.IsNullOrEmpty(output)) {
					sValue = sValue + "$6" + output;
				}
			}
			if (sValue.Length > 0)
			{
				//check for applicable subfield
				if (txtSubfieldDelimited.StringValue.Trim().Length > 0) {
					sValue = sValue + "$" + txtSubfieldDelimited.StringValue;
				}
				tableController.Add(new TObject(sValue, "","","","","","","","",""));
			}
			txtFieldDelimited.StringValue = "";
			txtSubfieldDelimited.StringValue = "";
		}

		/// <summary>
		/// The target depends on the batch checkbox: a txt or csv file name in single mode, or a
		/// folder in batch mode. Cancelling leaves the current value unchanged.
		/// </summary>
		void CmdDelimitedSave_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			if (this.ckExportBatch.State == NSCellStateValue.Off) {
				string sFileName = oHelper.SaveDialog(this.Window, "Save File", "", new string[] {"txt", "csv"});
				if (!string.IsNullOrEmpty(sFileName)){
					txtDelimitedSave.StringValue = sFileName;
				}
			} else
			{
				string sdir = oHelper.SelectFolder(this, "Select Save folder", "");
				if (!string.IsNullOrEmpty(sdir))
				{
					this.txtDelimitedSave.StringValue = sdir;
				}
			}
		}

		/// <summary>
		/// Same choice as the save button: an mrc or mrk file in single mode, or a folder in batch
		/// mode.
		/// </summary>
		void CmdDelimitedOpen_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			if (this.ckExportBatch.State == NSCellStateValue.Off)
			{
				string sReturn = oHelper.OpenDialog(sender, "Select File", "", new string[] {"mrc", "mrk"}, true);
				if (!string.IsNullOrEmpty(sReturn))
				{
					this.txtDelimitedSource.StringValue = sReturn;
				}
			}
			else
			{
				string sdir = oHelper.SelectFolder(this, "Select folder", "");
				if (!string.IsNullOrEmpty(sdir))
				{
					this.txtDelimitedSource.StringValue = sdir;
				}
			}
		}

		void CmdDelimitedCancel_Activated (object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Including subfolders only makes sense in folder mode, so this turns off individual-file
		/// mode. Setting State in code does not fire Activated, so that handler is called directly
		/// to update the labels. Unchecking subfolders changes nothing.
		/// </summary>
		void CkJoinIncludeSubfolders_Activated (object sender, EventArgs e)
		{
			if (ckJoinIncludeSubfolders.State == NSCellStateValue.On)
			{
				ckJoinIndividualFiles.State = NSCellStateValue.Off;
				CkJoinIndividualFiles_Activated(sender, new EventArgs());
			}
		}

		/// <summary>
		/// Off means folder mode: the file-type filter is shown and the label asks for a directory.
		/// On means individual files: the filter is hidden and subfolders is unchecked, since
		/// recursion applies only to folders.
		/// </summary>
		void CkJoinIndividualFiles_Activated (object sender, EventArgs e)
		{
			if (ckJoinIndividualFiles.State == NSCellStateValue.Off)
			{
				txtJoinFileTypes.Hidden = false;
				lbJoinFileTypes.Hidden = false;
				lbJoinObjects.StringValue = "Join Directory:";
			}
			else if (ckJoinIndividualFiles.State == NSCellStateValue.On)
			{
				txtJoinFileTypes.Hidden = true;
				lbJoinFileTypes.Hidden = true;
				ckJoinIncludeSubfolders.State = NSCellStateValue.Off;
				lbJoinObjects.StringValue = "File(s) to Join:";
				
			}
		}

		/// <summary>
		/// Opens whatever path the join save box holds in a new editor window, centred on the main
		/// window, and then closes this utilities window.
		/// </summary>
		void CmdEditFile_Activated (object sender, EventArgs e)
		{
			//Activates and loads a File into the editor.
			//[this should make it easier for a person to look at
			//the file that was just joined]
			frmMarcEditorController oEditController = new frmMarcEditorController();
			oEditController.LoadWindow();
			oEditController.LoadFile(txtJoinSave.StringValue, true, true, false);
			oEditController.Window.Center();
			oEditController.ShowWindow(clsGlobal.global_main_window_object);
			this.Close();
		}

		/// <summary>
		/// The count field is usable only while the box is checked. CmdSplitProcess also checks the
		/// box, so text left in a disabled field is ignored.
		/// </summary>
		void CkSplitNumFiles_Activated (object sender, EventArgs e)
		{
			if (ckSplitNumFiles.State == NSCellStateValue.On)
			{
				txtSplitNumFiles.Enabled = true;
			}
			else
			{
				txtSplitNumFiles.Enabled = false;
			}
		}

		void CmdCharConversionSave_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			// Only the mrc type is offered; cancelling leaves the field unchanged.
			string sFileName = oHelper.SaveDialog(this.Window, "Save File", "", new string[] {"mrc"});
			if (!string.IsNullOrEmpty(sFileName))
			{
				this.txtCharConversionSave.StringValue = sFileName;
			}
		}

		void CmdCharConversionOpen_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			// Only the mrc type is offered; cancelling leaves the source field unchanged.
			string sFileName = oHelper.OpenDialog(sender, "Select File to Convert", "", new string[] {"mrc"}, true);
			if (!string.IsNullOrEmpty(sFileName))
			{
				this.txtCharConversionSource.StringValue = sFileName;
			}
		}

		/// <summary>
		/// Maps each encoding choice to an integer (0 for MARC8, 1 for UTF8, any other value a
		/// custom table number). A binary MARC source is first turned into a mnemonic temp file.
		/// The pair of codes then picks one engine sequence that writes to SavePath. Temp files are
		/// removed and a summary shown only when err ends at 0.
		/// </summary>
		void CmdCharConversionProcess_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			mengine60.mengine60 oMarc = oHelper.CreateMARCEngine();
			
			string OriginalTableID = this.cmbCharConversionOrigEncoding.SelectedValue.ToString();
			string FinalTableID = this.cmbCharConversionFinalEncoding.SelectedValue.ToString();
			string SourcePath = txtCharConversionSource.StringValue;
			string SavePath = txtCharConversionSave.StringValue;
			int originalEncoding = 0;
			int finalEncoding = 0;

			// Both combos need a selection, and both path boxes are checked next, before any
			// conversion starts.
			if ((this.cmbCharConversionOrigEncoding.SelectedIndex < 0) || (this.cmbCharConversionFinalEncoding.SelectedIndex < 0))
			{
				oHelper.MessageBox(sender, "You must select the original and desired final file encodings before you can continue.", "Encoding Error", false, false);
				return;
			}
			
			if (string.IsNullOrEmpty(SourcePath) || string.IsNullOrEmpty(SavePath))
			{
				oHelper.MessageBox(sender, "The Source and Destination values must be set before you can continue.", "Path Error", false, false);
				return;
			}
			
			//Table ID needs cleanup...
			if (OriginalTableID.ToLower() != "marc8" && OriginalTableID.ToLower() != "utf8")
			{
				if (oHelper.IsNumeric(OriginalTableID, "")) {
					originalEncoding = Convert.ToInt32(OriginalTableID);
				} else {
					OriginalTableID = OriginalTableID.Substring(0, OriginalTableID.IndexOf(" ")).Replace("(", "").Replace(")", "").Trim();
					originalEncoding =  Convert.ToInt32(OriginalTableID);
				}
			}
			else
			{
				switch (OriginalTableID.ToLower())
				{
					case "utf8":
						originalEncoding = 1;
						break;
					case "marc8":
						originalEncoding = 0;
						break;
				}
			}
			
			// The final encoding is parsed the same way as the original one.
			if (FinalTableID.ToLower() != "marc8" && FinalTableID.ToLower() != "utf8")
			{
				if (oHelper.IsNumeric(FinalTableID, "")) {
					finalEncoding = Convert.ToInt32(FinalTableID);
				} else {
					FinalTableID = FinalTableID.Substring(0, FinalTableID.IndexOf(" ")).Replace("(", "").Replace(")", "").Trim();
					finalEncoding =  Convert.ToInt32(FinalTableID);
				} 
			}
			else
			{
				switch (FinalTableID.ToLower())
				{
					case "utf8":
						finalEncoding = 1;
						break;
					case "marc8":
						finalEncoding = 0;
						break;
				}
			}
			// sTempFileName receives intermediate file names returned by the engine. outputFile
			// and Mnemonic are generated temp paths, all deleted after a successful run.
			string sTempFileName = "";
			string outputFile = oHelper.GenerateTempFile();
			string Mnemonic = oHelper.GenerateTempFile();
			
			int err = 0; 
			
			//Control for the original file being marc
			//No encoding is set. That isn't a problem I just need to ensure the MARC is Readable
			if (oHelper.IsMARC(SourcePath))
			{
				if (originalEncoding == 0)
				{
					oMarc.ReadMarc(ref SourcePath, ref outputFile, out err);
				}
				else if (originalEncoding == 1)
				{
					oMarc.ReadMarc(ref SourcePath, ref outputFile, out err);
				}
				else
				{
					oMarc.ReadMarc(ref SourcePath, ref outputFile, out err, 2);
				}
				// From here on SourcePath points at the temp mnemonic file, and a fresh outputFile
				// is generated for the branches below.
				SourcePath = outputFile;
				outputFile = oHelper.GenerateTempFile();
			}
			
			//Final encoding needs to be unicode
			//original encoding can be MARC8
			if (originalEncoding == 0 && finalEncoding == 1)
			{
				oMarc.ReadMnemonic(ref SourcePath, ref SavePath, out err, 2);
				
			}
			else if (originalEncoding == 0 && finalEncoding != 1)
			{
				//Read in the Mnemonic file (perform no other conversions)
				oMarc.ReadMnemonic(ref sTempFileName, ref outputFile, out err, 2);
				//read in the MNemonic and convert any value to the unicode value
				oMarc.ReadMarc(ref outputFile, ref Mnemonic, out err);
				sTempFileName = oMarc.ConvertCustomEncoding(ref outputFile, finalEncoding);
				//Read in the MNemonic file to the unicode file
				oMarc.ReadMnemonic(ref outputFile, ref SavePath, out err);
			}
			else if (originalEncoding != 0 && originalEncoding != 1 && finalEncoding == 0)
			{
				// A custom table to MARC8 goes through UTF8 first (target 1), then ReadMnemonic
				// mode 3. Any exception is swallowed, so err keeps whatever value it had before.
				try
				{
				//Foreign to MARC conversion
				//Convert code page to utf8
				//Mnemonic and do an output using Mnemonic settings
				sTempFileName = oMarc.ConvertCustomEncodingEx(ref SourcePath, originalEncoding, 1);
				oMarc.ReadMnemonic(ref sTempFileName, ref SavePath, out err, 3);
				} catch{}
			}
			
			else if (originalEncoding != 0 && originalEncoding != 1 && finalEncoding == 1)
			{
				// A custom table to UTF8 is converted in one ConvertCustomEncodingEx call and then
				// read into SavePath. Exceptions are swallowed here as well.
				try
				{
				//Foreign to UTF8 conversion
				//Convert code page to utf8
				//Mnemonic and do an output using UMARC setting
				sTempFileName = oMarc.ConvertCustomEncodingEx(ref SourcePath, originalEncoding, finalEncoding);
				//read in the MNemonic file
				oMarc.ReadMnemonic(ref sTempFileName, ref SavePath, out err);
				} catch (Exception){}
			}
			
			else if (originalEncoding == 1 && finalEncoding == 0)
			{
				//UTF8 to MARC
				oMarc.ReadMnemonic(ref SourcePath, ref SavePath, out err, 3);
			}
			
			else if (originalEncoding == 1 && finalEncoding != 0)
			{
				// UTF8 to a custom table: the conversion returns a temp file name, which is then
				// read into SavePath.
				sTempFileName = oMarc.ConvertCustomEncodingEx(ref SourcePath, originalEncoding, finalEncoding);
				oMarc.ReadMnemonic(ref sTempFileName, ref SavePath, out err);
			}
			
			else if (originalEncoding != 0 && originalEncoding != 1 && finalEncoding != 0 && finalEncoding != 1)
			{
				// Custom table to custom table is converted directly, with no UTF8 step in
				// between.
				sTempFileName = oMarc.ConvertCustomEncodingEx(ref SourcePath, originalEncoding, finalEncoding);
				oMarc.ReadMnemonic(ref sTempFileName, ref SavePath, out err);
			}
			
			// Only a zero err removes the temp files and reports success. On failure the temp
			// files are kept and the error code is shown in the results pane.
			if (err == 0)
			{
				try
				{
					// All three deletions share one try, so a failure on one skips the rest; any
					// error here is ignored.
					if (System.IO.File.Exists(outputFile)) System.IO.File.Delete(outputFile);
					if (System.IO.File.Exists(Mnemonic)) System.IO.File.Delete(Mnemonic);
					if (System.IO.File.Exists(sTempFileName)) System.IO.File.Delete(sTempFileName);
				}
				catch{}
				
				this.txtCharConversionResultsText.Value = SourcePath + " has been converted from " + OriginalTableID + " to " + FinalTableID + 
											" and output to file " + SavePath;
				this.txtCharConversionResultsContainer.Hidden = false;
			}
			else
			{
				
				this.txtCharConversionResultsContainer.Hidden = false;
				this.txtCharConversionResultsText.Value = err.ToString() + " Error? -- Validate File Structure using the MarcValidator.";
			}
		}

		void CmdSplitSave_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			string sDirectory = oHelper.SelectFolder(sender, "Select Directory to Process", "");
			if (!string.IsNullOrEmpty(sDirectory))
			{
				this.txtSplitSaveFolder.StringValue = sDirectory;
			}
		}

		void CmdSplitOpen_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			string sReturn = oHelper.OpenDialog(sender, "Select file to Split", "", new string[] {"mrc", "txt"}, true);
			if (!string.IsNullOrEmpty(sReturn))
			{
				this.txtSplitSource.StringValue = sReturn;
			}
		}

		/// <summary>
		/// Passes the source file, the save folder and two numbers to Split_MARCFile. The value
		/// from the records-per-file box defaults to 1000 when it is not numeric. The file-count
		/// limit stays -1 unless its checkbox is on and its text is numeric.
		/// </summary>
		void CmdSplitProcess_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			string sSource = this.txtSplitSource.StringValue;
			string sDest = this.txtSplitSaveFolder.StringValue;
			int splitrecs = 0;
			int iFileNameStart = 1000;
			int lMissing = 0;
			mengine60.mengine60 oMarc = oHelper.CreateMARCEngine();
			
			// Earlier output is cleared before the new run is checked.
			txtSplitResultsText.Value = "";
			if (string.IsNullOrEmpty(sSource) || string.IsNullOrEmpty(sDest))
			{
				oHelper.MessageBox(this, "The Source File and Save Folder must be defined before you can continue.", "File Path Error", false, false);
				return;
			}
			
			if (oHelper.IsNumeric(txtSplitRecsPerFile.StringValue, "")) {
				iFileNameStart = Convert.ToInt32(txtSplitRecsPerFile.StringValue);
			}
			
			int lFiles2Save = -1;
			if (ckSplitNumFiles.State == NSCellStateValue.On && oHelper.IsNumeric(txtSplitNumFiles.StringValue, "")) {
				lFiles2Save = Convert.ToInt32(txtSplitNumFiles.StringValue);
			}
			
			txtSplitResultsContainer.Hidden = false;
			txtSplitResultsText.Value = "Beginning to Process Records...Please Wait.";
			// Wakes the current run loop so the wait message has a chance to appear before the
			// blocking split call.
			NSRunLoop.Current.WakeUp();
			try
			{
			// An exception replaces the wait text with the full exception text and ends the
			// handler.
			splitrecs = oMarc.Split_MARCFile(ref sSource, ref sDest, iFileNameStart, lFiles2Save, "",  lMissing);
			}
			catch (Exception objException)
			{
				txtSplitResultsText.Value = "Unable to complete operation.  See Error Below:" + Environment.NewLine + objException.ToString();
				return;
			}
			// The engine's return value plus one is reported as the file count, so a return of 4
			// shows "5 files". A negative return leaves the wait message in place.
			if (splitrecs >= 0)
			{
				splitrecs += 1;
				txtSplitResultsText.Value = "Process has completed." + Environment.NewLine + splitrecs.ToString() + " files have been generated.";
			}
		}	

		/// <summary>
		/// Builds a "|"-separated list of input files, either from the chosen files or by scanning
		/// a folder. Join_MARCFile merges them into the save file, and the list is then shown one
		/// path per line. The edit button is enabled afterwards.
		/// </summary>
		void CmdJoinProcess_Activated (object sender, EventArgs e)
		{
			//Process the join of items
			string sourcefile = string.Empty;
			string joinfiles  = string.Empty;
			helpers oHelper = new helpers();
			mengine60.mengine60 oMarc = oHelper.CreateMARCEngine();
			
			txtJoinResults.Value = "";
			string sSaveFile = txtJoinSave.StringValue;
			string sJoinFiles = txtJoinFiles2Join.StringValue;
			
			if (string.IsNullOrEmpty(sSaveFile) || string.IsNullOrEmpty(sJoinFiles))
			{
				oHelper.MessageBox(sender, "The Save File and Join(ed) files must be set to proceed.", "Error: Invalid Value", false, false);
				return;
			}
			
			// In folder mode the semicolon-separated type list is required, because it is the only
			// filter on which files are joined.
			if ((ckJoinIndividualFiles.State == NSCellStateValue.Off) && (txtJoinFileTypes.StringValue.Trim().Length ==0))
			{
				oHelper.MessageBox(sender, "When Joining files in a folder, you must define the file types to join.", "Error: Invalid Value", false, false);
				return;
			}
			
			//Checking to see if the file exists already
			if (File.Exists(sSaveFile))
			{
				// Only a yes answer deletes the existing file. A no answer, or a failed delete,
				// does not stop the join below.
				if (oHelper.MessageBox(this, "The save file exists.  Would you like to overwrite it?", "Existing File", true, true))
				{
					try
					{
						File.Delete(sSaveFile);
					}
					catch
					{
						;
					}
				}
			}
			txtJoinResultsContainer.Hidden = false;
			txtJoinResults.Value = "Please wait...beginning to process data";
			
			if (ckJoinIndividualFiles.State == NSCellStateValue.On)
			{
				oMarc.Join_MARCFile(ref sJoinFiles, ref sSaveFile);
				// In individual mode the box text is passed to the engine as it is, and its "|"
				// separators become line breaks for display.
				sourcefile = sJoinFiles.Replace("|", Environment.NewLine);
			}
			else
			{
				//Make sure it is set to blank...
				sJoinFiles = "";
				if (ckJoinIncludeSubfolders.State == NSCellStateValue.Off)
				{
					string [] files = Directory.GetFiles(txtJoinFiles2Join.StringValue);
					// The outer loop runs over extensions, so the list is grouped by extension:
					// "mrc;dat" puts every .mrc file before any .dat file. Matching is
					// case-sensitive, and a file that matches two extensions is listed twice.
					foreach (string fext in txtJoinFileTypes.StringValue.Split(";".ToCharArray()))
					{
						foreach (string s in files)
						{
							if (s.EndsWith(fext))
							{
								sJoinFiles = sJoinFiles + s + "|";
							}
						}
					}
				}
				else
				{
					string [] extensions = txtJoinFileTypes.StringValue.Split(";".ToCharArray());
					// Recursive mode visits each folder's files before its subfolders, using the
					// same extension matching.
					sJoinFiles = ProcessDirectory(txtJoinFiles2Join.StringValue, extensions);
				}
				// Removes the trailing separator; if nothing matched, the list stays empty.
				sJoinFiles = sJoinFiles.TrimEnd("|".ToCharArray());
				oMarc.Join_MARCFile(ref sJoinFiles, ref sSaveFile);
				sourcefile = sJoinFiles.Replace("|", Environment.NewLine);
			}

			string results = "Files have been joined to: " + sSaveFile + Environment.NewLine 
								+ "Joined Files: " + Environment.NewLine + sourcefile;		  
			txtJoinResults.Value = results;
			// Enables the button that opens the joined file in the editor.
			cmdEditFile.Enabled = true;
		}
		
		/// <summary>
		/// Returns this folder and all of its descendants, parents first, each followed by "|". A
		/// root with child A holding B gives "root|root/A|root/A/B|"; DoBatch trims the last pipe
		/// and splits the rest.
		/// </summary>
		private string ProcessBatchDirectory(string sSourceDir)
		{
			string sDirs = "";
			sDirs = sSourceDir + "|";
			
			foreach (string d in Directory.GetDirectories(sSourceDir))
			{
				sDirs += ProcessBatchDirectory(d);
			}
			return sDirs;
		}

		//Recursively process a directory
		//Used to process any subfolders in the directory
		private string ProcessDirectory(string targetDirectory, string[] extensions)
		{
			//Process directory...
			string files = "";
			
			// Files in this folder are added first, then each subfolder's results in the order
			// GetDirectories returns them.
			foreach (string fileName in Directory.GetFiles(targetDirectory))
			{
				files += ProcessFile(fileName, extensions);
			}
			
			foreach (string subdirectory in Directory.GetDirectories(targetDirectory))
			{
				files += ProcessDirectory(subdirectory, extensions);
			}
			return files;
		}

		/// <summary>
		/// Returns the path followed by "|" once for every extension it ends with, so it gives ""
		/// for no match and can repeat the path when two extensions match.
		/// </summary>
		private string ProcessFile (string path, string[] extensions) {
			string file = "";
			foreach (string ext in extensions) {
				if (path.EndsWith(ext))
				{
					file = file + path + "|";
				}
			}
			return file;
		}

		void CmdJoinSave_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			string sFileName = string.Empty;
		
				// The dialog offers only the mrc type.
				sFileName = oHelper.SaveDialog(Window, "Save File", "", new string[] {"mrc"});
			
			// Whatever SaveDialog returns is stored, including an empty string, unlike the pickers
			// that check the result first.
			this.txtJoinSave.StringValue = sFileName;
		}	

		void CmdJoinOpen_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			string sIndex = string.Empty;
			
			// Folder mode picks one directory. Individual mode takes the multiple-file dialog's
			// result, which the join reads as "|"-separated paths.
			if (ckJoinIndividualFiles.State == NSCellStateValue.Off)
			{
				sIndex = oHelper.SelectFolder(sender, "Select Folder", "");
			}
			else
			{
				sIndex = oHelper.OpenDialogMultipleFiles(sender, "Select Individual Files To Join", "", new string[] {"mrc", "*.*"}, true);
			}
			txtJoinFiles2Join.StringValue = sIndex;
		}
		
		/// <summary>
		/// Called by the engine's UpdateStatus event, and directly once per file in DoBatch's
		/// per-file loop. Each call bumps the shared counter and rewrites the batch results text.
		/// </summary>
		void objMARC_UpdateStatus(object sender, System.EventArgs e)
		{
			rec_count++;
			txtBatchResults.Value = "Processing file number " + rec_count.ToString() + "...Please wait.";
		}

		void CmdBatchProcess_Activated (object sender, EventArgs e)
		{
			txtBatchResults.Value = "";
			DoBatch();
		}

		void CmdBatchOpen_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			string sDirectory = oHelper.SelectFolder(sender, "Select Directory to Process", "");
			if (!string.IsNullOrEmpty(sDirectory))
			{
				this.txtBatchSourceDir.StringValue = sDirectory;
			}
		}	

		/// <summary>
		/// Rebuilds the batch function list: four built-in entries at indexes 0–3, matching
		/// DoBatch's switch cases, then the entries read from function_list.dat. Each non-blank
		/// line holds up to seven tab-separated columns: name, stylesheet path with an {XSLT}
		/// placeholder, start type, end type, MARC8 flag, remote flag and engine number.
		/// </summary>
		void BuildList()
		{
			helpers oHelper = new helpers();
			// Sized for the seven columns. A line with more than seven tab-separated parts makes
			// CopyTo throw.
			string [] dontuse = new string[7];
			string filename = oHelper.ConfigPath() + "function_list.dat";
			string line = String.Empty;
			int count = 0;
			helpers.xml_funct XML;
			XML = new helpers.xml_funct();
			
			xmllist.Clear();
			sortedList.Clear();
			cmbBatchFunction.RemoveAll();
			cmbBatchFunction.Add(NSObject.FromObject("MarcBreaker"));
			cmbBatchFunction.Add(NSObject.FromObject("MarcMaker"));
			cmbBatchFunction.Add(NSObject.FromObject("MARC=>MARCXML"));
			cmbBatchFunction.Add(NSObject.FromObject("MARCXML=>MARC"));
			
			if (File.Exists(filename))
			{
				// The list file is read with code page 1252.
				StreamReader readFile = new StreamReader(filename, System.Text.Encoding.GetEncoding(1252));
				while (readFile.Peek() > -1)
				{
					line = readFile.ReadLine();
					if (line.Trim().Length > 0)
					{
						// Cleared for each line, so columns missing from a short line read as null
						// and are defaulted below.
						Array.Clear(dontuse, 0, dontuse.Length);
						line.Split('\t').CopyTo(dontuse, 0);
						
						XML.sname = dontuse[0];
						// The {XSLT} placeholder becomes the XSLT folder without its trailing
						// separator, so "{XSLT}/a.xsl" keeps exactly one separator.
						XML.spath = dontuse[1].Replace("{XSLT}", oHelper.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));
						// A missing start or end column gives 0, since Convert.ToInt32 of a null
						// string returns 0.
						XML.start = (helpers.xml_type)Convert.ToInt32(dontuse[2]);
						XML.end = (helpers.xml_type)Convert.ToInt32(dontuse[3]);
						
						if (dontuse[4] == null)
						{
							dontuse[4] = string.Empty;
						}
						if (dontuse[5] == null)
						{
							dontuse[5] = string.Empty;
						}
						if (dontuse[6] == null)
						{
							// A missing engine column defaults to "0", which DoBatch treats as
							// "use the engine from the settings file".
							dontuse[6] = "0";
						}
						
						XML.toMarc8 = dontuse[4];
						XML.getRemote = dontuse[5];
						XML.lEngine = Convert.ToInt32(dontuse[6]);
						// A repeated name gets the current line count as a suffix: a second "Foo"
						// read when count is 4 becomes "Foo_4", so SortedList.Add does not reject
						// it.
						if (sortedList.IndexOfKey(XML.sname) > -1)
						{
							XML.sname = XML.sname + "_" + count.ToString();
						}
						sortedList.Add(XML.sname, XML);
						xmllist.Add(XML);
						count++;
					}
				}
				
				// Extra entries are added after the four built-ins, in the SortedList's key order
				// rather than file order.
				if (sortedList.Count > 0)
				{
					string [] keyarray = new string [sortedList.Count];
					sortedList.Keys.CopyTo(keyarray, 0);
					
					foreach (string X in keyarray)
					{
						cmbBatchFunction.Add(NSObject.FromObject(X));
					}
				}
				readFile.Close();
			}
		}

		void CmdBatchClose_Activated (object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Runs the selected batch function over the source folder. Built-ins 0–3 go straight to
		/// BatchProcess. Other entries are looked up by name: marc-to-MARCXML and MARCXML-to-marc
		/// pairs also use BatchProcess, while every other pair is handled file by file here, with
		/// output written to a processed_files subfolder.
		/// </summary>
		void DoBatch()
		{
			helpers oHelper = new helpers();
			mengine60.mengine60 oMarc = oHelper.CreateMARCEngine();
			
			string DataType = "";
			// An output extension such as "xml" becomes ".xml". Empty or "[use default]" leaves it
			// empty, and the per-file branches then fill in ".xml" or ".mrc".
			if (txtOutputType.StringValue.Length > 0 && txtOutputType.StringValue.ToLower() != "[use default]")
			{
				DataType = txtOutputType.StringValue;
				
				if (!DataType.StartsWith("."))
				{
					DataType = "." + DataType;
				}
			}
			
			// Each run creates a new engine, so the progress handler is attached once per engine.
			oMarc.UpdateStatus += new mengine60.ProcessedRecord(objMARC_UpdateStatus);

			//sFileTypes has to be broken apart into a string array before it can be processed...
			
			string sDirectory = this.txtBatchSourceDir.StringValue + Path.DirectorySeparatorChar.ToString();
			string sFileTypes = this.txtBatchFileTypes.StringValue; 
			string sXSLT = string.Empty;
			int result = 0;
			int errors = 0;
			string destination = "";
			bool isRemote = false;
			rec_count = 0;
			oMarc.local_TempPath = oHelper.GetTempPath();
			oMarc.b_CancelEvent = false;
			string engine = "";
			
			// The XSLT engine comes from the settings file, with msxml as the fallback. Custom
			// entries may override it below.
			cxmlini.GetSettings(oHelper.XMLPath(), "settings", "xslt_engine", "msxml", ref engine);
			if (engine.ToLower() == "saxon")
			{
				oMarc.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.SAXON;
			}
			else
			{
				oMarc.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;
			}


			txtBatchTextEditorFrame.Hidden = false;
			txtBatchResults.Value = "Processing files...Please Wait.";
			
			bool subfolders = false;
			
			if (ckBatchProcessIncludeSubfolders.State == NSCellStateValue.On)
			{
				subfolders = true;
			}

			
			try
			{
				// Indexes 0–3 are the built-ins added first by BuildList; any other index is a
				// function loaded from the list file.
				switch((long)cmbBatchFunction.SelectedIndex)
				{
					case 0:
						result = oMarc.BatchProcess(ref sDirectory, ref sFileTypes,
						                            mengine60.mengine60.BATCH_FUNCTIONS.MARCBREAKER, out errors, subfolders, DataType);
						break;
					case 1:
						result = oMarc.BatchProcess(ref sDirectory, ref sFileTypes,
						                            mengine60.mengine60.BATCH_FUNCTIONS.MARCMAKER, out errors, subfolders, DataType);
						break;
					case 2:
						result = oMarc.BatchProcess(ref sDirectory, ref sFileTypes, mengine60.mengine60.BATCH_FUNCTIONS.MARC2MARCXML, out errors, subfolders, DataType);
						break;
					case 3:
						// The built-in MARCXML=>MARC passes a null stylesheet, while a list entry
						// with the same direction passes clsGlobal.MARCXMLPath.
						sXSLT = null;
						result = oMarc.BatchProcess(ref sDirectory, ref sFileTypes, ref sXSLT, mengine60.mengine60.BATCH_FUNCTIONS.MARCXML2MARC, out errors, subfolders, DataType);
						break;
					default:
						string sfilename = "";
						errors = 0;
	
						if (sDirectory.Length == 0)
						{
							result = -1;
						}
						else if (!Directory.Exists(sDirectory))
						{
							result = -1;
						}
						else
						{
							string pathChar = Path.DirectorySeparatorChar.ToString();
							try 
							{
								// The trailing separator is added again if missing before
								// processed_files is created inside the source folder. If creation
								// fails, result is set to -1 and break leaves the switch.
								if (!sDirectory.EndsWith(pathChar))
								{
									sDirectory = sDirectory + pathChar;
								}
							
								Directory.CreateDirectory(sDirectory + "processed_files");
							}
							catch 
							{
								result = -1;
								break;
							}

							// Semicolon-separated file types. An empty box splits into one empty
							// item, which the loop treats as "every file".
							string [] sExt = sFileTypes.Split(";".ToCharArray());
							
							helpers.xml_funct ar;
							ar = (helpers.xml_funct)sortedList[cmbBatchFunction.SelectedValue.ToString()];
							
							// Engine 0 follows the settings file, 1 forces MSXML, and any other
							// value forces SAXON.
							if (ar.lEngine == 0)
							{
								cxmlini.GetSettings(oHelper.XMLPath(), "settings", "xslt_engine", "msxml", ref engine);
								if (engine.ToLower() == "saxon")
								{
									oMarc.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.SAXON;
								}
								else
								{
									oMarc.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;
								}
							}
							else if (ar.lEngine == 1)
							{
								oMarc.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;
							}
							else
							{
								oMarc.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.SAXON;
							}
							
							// Only "yes", in any case, turns on remote fetching for the per-file
							// calls.
							if (ar.getRemote.ToLower() == "yes")
							{
								isRemote = true;
							}
							
							// These two pairs use BatchProcess directly and reach the common
							// completion message.
							if (ar.start == helpers.xml_type.marc && ar.end == helpers.xml_type.xmlmarc)
							{
								result = oMarc.BatchProcess(ref sDirectory, ref sFileTypes, mengine60.mengine60.BATCH_FUNCTIONS.MARC2MARCXML, out errors, subfolders, DataType);
							}
							else if (ar.start == helpers.xml_type.xmlmarc && ar.end == helpers.xml_type.marc)
							{
								sXSLT = clsGlobal.MARCXMLPath;
								result = oMarc.BatchProcess(ref sDirectory, ref sFileTypes, ref sXSLT, mengine60.mengine60.BATCH_FUNCTIONS.MARCXML2MARC, out errors, subfolders, DataType);
							}
							else
							{
								// Every other start and end pair is handled file by file; this
								// path returns on its own and skips the completion message.
								result = 0;
								
								string sErrorFiles = "";
								
								string [] directories;
								if (!subfolders)
								{
									directories = new string[] {sDirectory};
								}
								else
								{
									// Recursive mode expands to the folder and all descendants;
									// otherwise only the top folder is scanned.
									directories = ProcessBatchDirectory(sDirectory).TrimEnd("|".ToCharArray()).Split("|".ToCharArray());
								}
								
								foreach (string s in directories)
								{
									foreach (string fileName in Directory.GetFiles(s))
									{
										// The counter is bumped before the extension filter, so
										// skipped files are counted too.
										objMARC_UpdateStatus(this, new EventArgs());
										sfilename = "";
										// The cancel flag only breaks out of the current folder's
										// file loop; later folders are still visited.
										if (oMarc.b_CancelEvent == true)
										{
											break;
										}
										
										if (sExt.Length == 1 && sExt[0] == "")
										{
											sfilename = fileName;
										}
										
										if (sfilename.Length == 0)
										{
											foreach (string ext in sExt)
											{
												// Matching here ignores case, unlike the join and
												// delimited export filters.
												if (fileName.ToLower().EndsWith(ext.ToLower()))
												{
													sfilename = fileName;
													break;
												}
											}
										}

										if (sfilename != "")
										{
											// MARC to another format: the file is transformed with
											// the entry's stylesheet into processed_files, for
											// example "<source>/processed_files/rec.xml". The
											// extension filled in here stays for the rest of the
											// run.
											if (ar.start == helpers.xml_type.marc && ar.end == helpers.xml_type.other)
											{
												if (string.IsNullOrEmpty(DataType))
												{
													DataType = ".xml";
												}
												destination = sDirectory + "processed_files" + pathChar 
															+ Path.GetFileNameWithoutExtension(fileName) + DataType;
												sXSLT = ar.spath;
												result = oMarc.ReadMARCtoXML(ref sfilename, ref destination, 
												                             ref sXSLT, isRemote, out errors); 
											}
											else if (ar.start == helpers.xml_type.xmlmarc || ar.start == helpers.xml_type.other)
											{
												// XML to XML (either MARCXML or another format)
												// applies the entry's stylesheet through
												// ReadXMLtoXML.
												if (ar.end == helpers.xml_type.other || ar.end == helpers.xml_type.xmlmarc)
												{
													if (string.IsNullOrEmpty(DataType))
													{
														DataType = ".xml";
													}
													destination = sDirectory + "processed_files" + pathChar 
																+ Path.GetFileNameWithoutExtension(fileName) + DataType;
													sXSLT = ar.spath;
													result = oMarc.ReadXMLtoXML(ref sfilename, ref destination, 
													                            ref sXSLT, isRemote, out errors, null, null); 
												}
												else if (ar.start == helpers.xml_type.other && ar.end == helpers.xml_type.marc)
												{
													if (string.IsNullOrEmpty(DataType))
													{
														DataType = ".mrc";
													}
													
													destination = "";
													string xslt1 = ar.spath;
													sXSLT = clsGlobal.MARCXMLPath;
													destination = sDirectory + "processed_files" + pathChar 
																+ Path.GetFileNameWithoutExtension(fileName) + DataType;
													if (ar.toMarc8.ToLower() == "yes")
													{
														result = oMarc.ReadXMLtoMARC(ref sfilename, ref destination, 
														                             ref xslt1, ref sXSLT, isRemote, out errors, 5);
													}
													else
													{
														result = oMarc.ReadXMLtoMARC(ref sfilename, ref destination, 
														                             ref xslt1, ref sXSLT, isRemote, out errors, 1);
													}
												}
											}
											// Any negative result adds the input file name to the
											// error list shown at the end.
											if (result < 0)
											{
												sErrorFiles = sErrorFiles + sfilename + Environment.NewLine;
											}
										}
									}
								}
								
								// Only failures are written out. With no errors, the results view
								// keeps the last progress message.
								if (sErrorFiles.Trim().Length > 0)
								{
									this.txtBatchResults.Value = sErrorFiles;
								}	
								return;
							}
						}
						break;
				}

				// Reached by the built-ins, the two BatchProcess pairs and the folder checks. The
				// path is appended right after "at".
				string sMessage = "Process has completed." + Environment.NewLine + "Completed records will be found at" + 
									sDirectory + "processed_files";
				txtBatchResults.Value = sMessage;
			}
			catch (Exception oException)
			{
				helpers objHelper = new helpers();
				objHelper.MessageBox(this, oException.ToString(), "Error Message", false, false);
			}
		}

		#region Outlets

		/// <summary>
		/// Outlets are connected from the nib by name when the window loads. They are null before
		/// that, which is why all the wiring happens in AwakeFromNib.
		/// </summary>
		[Outlet]
		NSButton ckBatchProcessIncludeSubfolders { get; set; }

		[Outlet]
		NSButton ckDelimitedNormalize { get; set; }

		[Outlet]
		NSButton ckExportBatch { get; set; }

		[Outlet]
		NSButton ckJoinIncludeSubfolders { get; set; }

		[Outlet]
		NSButton ckJoinIndividualFiles { get; set; }

		[Outlet]
		NSButton ckSplitNumFiles { get; set; }

		[Outlet]
		NSComboBox cmbBatchFunction { get; set; }

		[Outlet]
		NSComboBox cmbCharConversionFinalEncoding { get; set; }

		[Outlet]
		NSComboBox cmbCharConversionOrigEncoding { get; set; }

		[Outlet]
		NSComboBox cmbDelimitedDelimiter { get; set; }

		[Outlet]
		NSButton cmdAddFieldDelimited { get; set; }

		[Outlet]
		NSButton cmdBatchClose { get; set; }

		[Outlet]
		NSButton cmdBatchOpen { get; set; }

		[Outlet]
		NSButton cmdBatchProcess { get; set; }

		[Outlet]
		NSButton cmdCharConversionClose { get; set; }

		[Outlet]
		NSButton cmdCharConversionOpen { get; set; }

		[Outlet]
		NSButton cmdCharConversionProcess { get; set; }

		[Outlet]
		NSButton cmdCharConversionSave { get; set; }

		[Outlet]
		NSButton cmdDeleteFieldDelimited { get; set; }

		[Outlet]
		NSButton cmdDelimitedCancel { get; set; }

		[Outlet]
		NSButton cmdDelimitedOpen { get; set; }

		[Outlet]
		NSButton cmdDelimitedProcess { get; set; }

		[Outlet]
		NSButton cmdDelimitedSave { get; set; }

		[Outlet]
		NSButton cmdEditFile { get; set; }

		[Outlet]
		NSPopUpButton cmdExportSettings { get; set; }

		[Outlet]
		NSButton cmdJoinClose { get; set; }

		[Outlet]
		NSButton cmdJoinOpen { get; set; }

		[Outlet]
		NSButton cmdJoinProcess { get; set; }

		[Outlet]
		NSButton cmdJoinSave { get; set; }

		[Outlet]
		NSButton cmdSplitClose { get; set; }

		[Outlet]
		NSButton cmdSplitOpen { get; set; }

		[Outlet]
		NSButton cmdSplitProcess { get; set; }

		[Outlet]
		NSButton cmdSplitSave { get; set; }

		[Outlet]
		NSTextField lbExportDest { get; set; }

		[Outlet]
		NSTextField lbExportExtension { get; set; }

		[Outlet]
		NSTextField lbExportSource { get; set; }

		[Outlet]
		NSTextField lbJoinFileTypes { get; set; }

		[Outlet]
		NSTextField lbJoinObjects { get; set; }

		[Outlet]
		NSTableView tableDelimitedArgs { get; set; }

		[Outlet]
		NSTabView tbMARCUtilities { get; set; }

		[Outlet]
		NSTextField txt_third_delimiter { get; set; }

		[Outlet]
		NSTextField txtBatchFileTypes { get; set; }

		[Outlet]
		NSTextView txtBatchResults { get; set; }

		[Outlet]
		NSTextField txtBatchSourceDir { get; set; }

		[Outlet]
		NSScrollView txtBatchTextEditorFrame { get; set; }

		[Outlet]
		NSScrollView txtCharConversionResultsContainer { get; set; }

		[Outlet]
		NSTextView txtCharConversionResultsText { get; set; }

		[Outlet]
		NSTextField txtCharConversionSave { get; set; }

		[Outlet]
		NSTextField txtCharConversionSource { get; set; }

		[Outlet]
		NSTextField txtDelimitedInField { get; set; }

		[Outlet]
		NSTextField txtDelimitedSave { get; set; }

		[Outlet]
		NSTextField txtDelimitedSource { get; set; }

		[Outlet]
		NSTextField txtExportExtension { get; set; }

		[Outlet]
		NSTextField txtFieldDelimited { get; set; }

		[Outlet]
		NSTextField txtJoinFiles2Join { get; set; }

		[Outlet]
		NSTextField txtJoinFileTypes { get; set; }

		[Outlet]
		NSTextView txtJoinResults { get; set; }

		[Outlet]
		NSScrollView txtJoinResultsContainer { get; set; }

		[Outlet]
		NSTextField txtJoinSave { get; set; }

		[Outlet]
		NSTextField txtOutputType { get; set; }

		[Outlet]
		NSTextField txtSplitNumFiles { get; set; }

		[Outlet]
		NSTextField txtSplitRecsPerFile { get; set; }

		[Outlet]
		NSScrollView txtSplitResultsContainer { get; set; }

		[Outlet]
		NSTextView txtSplitResultsText { get; set; }

		[Outlet]
		NSTextField txtSplitSaveFolder { get; set; }

		[Outlet]
		NSTextField txtSplitSource { get; set; }

		[Outlet]
		NSTextField txtSubfieldDelimited { get; set; }

		/// <summary>
		/// Disposes each outlet's native wrapper and sets it to null. The null checks let a
		/// repeated call skip outlets that are already released.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (txtOutputType != null) {
				txtOutputType.Dispose ();
				txtOutputType = null;
			}

			if (ckBatchProcessIncludeSubfolders != null) {
				ckBatchProcessIncludeSubfolders.Dispose ();
				ckBatchProcessIncludeSubfolders = null;
			}

			if (ckDelimitedNormalize != null) {
				ckDelimitedNormalize.Dispose ();
				ckDelimitedNormalize = null;
			}

			if (ckExportBatch != null) {
				ckExportBatch.Dispose ();
				ckExportBatch = null;
			}

			if (ckJoinIncludeSubfolders != null) {
				ckJoinIncludeSubfolders.Dispose ();
				ckJoinIncludeSubfolders = null;
			}

			if (ckJoinIndividualFiles != null) {
				ckJoinIndividualFiles.Dispose ();
				ckJoinIndividualFiles = null;
			}

			if (ckSplitNumFiles != null) {
				ckSplitNumFiles.Dispose ();
				ckSplitNumFiles = null;
			}

			if (cmbBatchFunction != null) {
				cmbBatchFunction.Dispose ();
				cmbBatchFunction = null;
			}

			if (cmbCharConversionFinalEncoding != null) {
				cmbCharConversionFinalEncoding.Dispose ();
				cmbCharConversionFinalEncoding = null;
			}

			if (cmbCharConversionOrigEncoding != null) {
				cmbCharConversionOrigEncoding.Dispose ();
				cmbCharConversionOrigEncoding = null;
			}

			if (cmbDelimitedDelimiter != null) {
				cmbDelimitedDelimiter.Dispose ();
				cmbDelimitedDelimiter = null;
			}

			if (cmdAddFieldDelimited != null) {
				cmdAddFieldDelimited.Dispose ();
				cmdAddFieldDelimited = null;
			}

			if (cmdBatchClose != null) {
				cmdBatchClose.Dispose ();
				cmdBatchClose = null;
			}

			if (cmdBatchOpen != null) {
				cmdBatchOpen.Dispose ();
				cmdBatchOpen = null;
			}

			if (cmdBatchProcess != null) {
				cmdBatchProcess.Dispose ();
				cmdBatchProcess = null;
			}

			if (cmdCharConversionClose != null) {
				cmdCharConversionClose.Dispose ();
				cmdCharConversionClose = null;
			}

			if (cmdCharConversionOpen != null) {
				cmdCharConversionOpen.Dispose ();
				cmdCharConversionOpen = null;
			}

			if (cmdCharConversionProcess != null) {
				cmdCharConversionProcess.Dispose ();
				cmdCharConversionProcess = null;
			}

			if (cmdCharConversionSave != null) {
				cmdCharConversionSave.Dispose ();
				cmdCharConversionSave = null;
			}

			if (cmdDeleteFieldDelimited != null) {
				cmdDeleteFieldDelimited.Dispose ();
				cmdDeleteFieldDelimited = null;
			}

			if (cmdDelimitedCancel != null) {
				cmdDelimitedCancel.Dispose ();
				cmdDelimitedCancel = null;
			}

			if (cmdDelimitedOpen != null) {
				cmdDelimitedOpen.Dispose ();
				cmdDelimitedOpen = null;
			}

			if (cmdDelimitedProcess != null) {
				cmdDelimitedProcess.Dispose ();
				cmdDelimitedProcess = null;
			}

			if (cmdDelimitedSave != null) {
				cmdDelimitedSave.Dispose ();
				cmdDelimitedSave = null;
			}

			if (cmdEditFile != null) {
				cmdEditFile.Dispose ();
				cmdEditFile = null;
			}

			if (cmdExportSettings != null) {
				cmdExportSettings.Dispose ();
				cmdExportSettings = null;
			}

			if (cmdJoinClose != null) {
				cmdJoinClose.Dispose ();
				cmdJoinClose = null;
			}

			if (cmdJoinOpen != null) {
				cmdJoinOpen.Dispose ();
				cmdJoinOpen = null;
			}

			if (cmdJoinProcess != null) {
				cmdJoinProcess.Dispose ();
				cmdJoinProcess = null;
			}

			if (cmdJoinSave != null) {
				cmdJoinSave.Dispose ();
				cmdJoinSave = null;
			}

			if (cmdSplitClose != null) {
				cmdSplitClose.Dispose ();
				cmdSplitClose = null;
			}

			if (cmdSplitOpen != null) {
				cmdSplitOpen.Dispose ();
				cmdSplitOpen = null;
			}

			if (cmdSplitProcess != null) {
				cmdSplitProcess.Dispose ();
				cmdSplitProcess = null;
			}

			if (cmdSplitSave != null) {
				cmdSplitSave.Dispose ();
				cmdSplitSave = null;
			}

			if (lbExportDest != null) {
				lbExportDest.Dispose ();
				lbExportDest = null;
			}

			if (lbExportExtension != null) {
				lbExportExtension.Dispose ();
				lbExportExtension = null;
			}

			if (lbExportSource != null) {
				lbExportSource.Dispose ();
				lbExportSource = null;
			}

			if (lbJoinFileTypes != null) {
				lbJoinFileTypes.Dispose ();
				lbJoinFileTypes = null;
			}

			if (lbJoinObjects != null) {
				lbJoinObjects.Dispose ();
				lbJoinObjects = null;
			}

			if (tableDelimitedArgs != null) {
				tableDelimitedArgs.Dispose ();
				tableDelimitedArgs = null;
			}

			if (tbMARCUtilities != null) {
				tbMARCUtilities.Dispose ();
				tbMARCUtilities = null;
			}

			if (txt_third_delimiter != null) {
				txt_third_delimiter.Dispose ();
				txt_third_delimiter = null;
			}

			if (txtBatchFileTypes != null) {
				txtBatchFileTypes.Dispose ();
				txtBatchFileTypes = null;
			}

			if (txtBatchResults != null) {
				txtBatchResults.Dispose ();
				txtBatchResults = null;
			}

			if (txtBatchSourceDir != null) {
				txtBatchSourceDir.Dispose ();
				txtBatchSourceDir = null;
			}

			if (txtBatchTextEditorFrame != null) {
				txtBatchTextEditorFrame.Dispose ();
				txtBatchTextEditorFrame = null;
			}

			if (txtCharConversionResultsContainer != null) {
				txtCharConversionResultsContainer.Dispose ();
				txtCharConversionResultsContainer = null;
			}

			if (txtCharConversionResultsText != null) {
				txtCharConversionResultsText.Dispose ();
				txtCharConversionResultsText = null;
			}

			if (txtCharConversionSave != null) {
				txtCharConversionSave.Dispose ();
				txtCharConversionSave = null;
			}

			if (txtCharConversionSource != null) {
				txtCharConversionSource.Dispose ();
				txtCharConversionSource = null;
			}

			if (txtDelimitedInField != null) {
				txtDelimitedInField.Dispose ();
				txtDelimitedInField = null;
			}

			if (txtDelimitedSave != null) {
				txtDelimitedSave.Dispose ();
				txtDelimitedSave = null;
			}

			if (txtDelimitedSource != null) {
				txtDelimitedSource.Dispose ();
				txtDelimitedSource = null;
			}

			if (txtExportExtension != null) {
				txtExportExtension.Dispose ();
				txtExportExtension = null;
			}

			if (txtFieldDelimited != null) {
				txtFieldDelimited.Dispose ();
				txtFieldDelimited = null;
			}

			if (txtJoinFiles2Join != null) {
				txtJoinFiles2Join.Dispose ();
				txtJoinFiles2Join = null;
			}

			if (txtJoinFileTypes != null) {
				txtJoinFileTypes.Dispose ();
				txtJoinFileTypes = null;
			}

			if (txtJoinResults != null) {
				txtJoinResults.Dispose ();
				txtJoinResults = null;
			}

			if (txtJoinResultsContainer != null) {
				txtJoinResultsContainer.Dispose ();
				txtJoinResultsContainer = null;
			}

			if (txtJoinSave != null) {
				txtJoinSave.Dispose ();
				txtJoinSave = null;
			}

			if (txtSplitNumFiles != null) {
				txtSplitNumFiles.Dispose ();
				txtSplitNumFiles = null;
			}

			if (txtSplitRecsPerFile != null) {
				txtSplitRecsPerFile.Dispose ();
				txtSplitRecsPerFile = null;
			}

			if (txtSplitResultsContainer != null) {
				txtSplitResultsContainer.Dispose ();
				txtSplitResultsContainer = null;
			}

			if (txtSplitResultsText != null) {
				txtSplitResultsText.Dispose ();
				txtSplitResultsText = null;
			}

			if (txtSplitSaveFolder != null) {
				txtSplitSaveFolder.Dispose ();
				txtSplitSaveFolder = null;
			}

			if (txtSplitSource != null) {
				txtSplitSource.Dispose ();
				txtSplitSource = null;
			}

			if (txtSubfieldDelimited != null) {
				txtSubfieldDelimited.Dispose ();
				txtSubfieldDelimited = null;
			}
		}
		#endregion
	}
}
