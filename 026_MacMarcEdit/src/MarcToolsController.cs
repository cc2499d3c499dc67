/*
 * Drives a MARC conversion tool window. The user picks a source file, a save file and an
 * operation, and Execute runs that operation on a MARC engine object made by helpers, then writes
 * a timed result or an error into the results field. BuildList fills the operation combo box with
 * seven built-in entries, followed by user-defined XML functions read from a tab-delimited config
 * file. Those functions are kept in sortedList under the displayed name, which ExecuteProcess
 * looks up for any selection it does not handle as a built-in. The encoding combo and the
 * MARC8/UTF8 checkboxes choose the numeric mode passed to each engine call. After a MarcBreaker
 * run, Edit Records opens the output file in the editor; other buttons and menu items open sibling
 * tool windows.
 */
using System;
using System.IO;
using Foundation;
using AppKit;
using Mac_MarcEdit;
using System.Data;
using System.Collections;
using System.Collections.Generic;


namespace Mac_MarcEdit
{
	/// <summary>
	/// Registers the class with the Objective-C runtime under this name, so the nib can create and
	/// connect it.
	/// </summary>
	[Register("MarcToolsController")]
	public class MarcToolsController : NSWindowController
	{
		internal MainWindowController gMain = null;
		/// <summary>
		/// Gets every function entry parsed by BuildList, in file order; it is cleared on each
		/// rebuild.
		/// </summary>
		ArrayList xmllist = new ArrayList();
		/// <summary>
		/// Maps each function's display name (made unique by BuildList) to its helpers.xml_funct
		/// entry. Its keys are what the combo box shows after the built-ins, and the default branch
		/// of ExecuteProcess indexes it with the selected text.
		/// </summary>
		SortedList sortedList = new SortedList();
		/// <summary>
		/// Keeps the results field's nib background so ExecuteProcess can undo the red warning
		/// background from an earlier run.
		/// </summary>
		internal NSColor pStartResultColor = null;
		/// <summary>
		/// Used by the runtime when it wraps an already existing native controller.
		/// </summary>
		public MarcToolsController(nint handle) : base (handle)
		{
		}
		/// <summary>
		/// Used when the controller is unarchived from a nib.
		/// </summary>
		[Export("initWithCoder:")]
		public MarcToolsController(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Loads the window from the nib named "MarcTools".
		/// </summary>
		public MarcToolsController() : base("MarcTools")
		{
		}
		public override void AwakeFromNib()
		{
			// Captured before anything can recolor the field, so it holds the original background.
			pStartResultColor = txtResults.BackgroundColor;
			Window.BackgroundColor = NSColor.White;
			boxQuickLinks.FillColor = NSColor.FromRgb(255, 250, 205);
			base.AwakeFromNib();
			// Must run before SelectItem(0) below, because BuildList empties and refills the combo
			// box.
			BuildList();
			this.cmdClose.Activated += CmdClose_Activated;
			this.cmdExecute.Activated += CmdExecute_Activated;
			this.cmdOpen.Activated += CmdOpen_Activated;
			this.cmdSave.Activated += CmdSave_Activated;
			this.ToolBarHelpButton.Activated += ToolBarHelpButton_Activated;
			this.cmdEditRecords.Activated += CmdEditRecords_Activated;
			this.cmbFunctionList.Activated += CmbFunctionList_Activated;
			this.cmdEnableEncodings.Activated += CmdEnableEncodings_Activated;
			this.cmdValidateFile.Activated += CmdValidateFile_Activated;
			this.lnkQuickValidateFile.Activated += LnkQuickValidateFile_Activated;
			this.lnkQuickCharacterEncodings.Activated += LnkQuickCharacterEncodings_Activated;
			this.lnkQuickXMLTransformations.Activated += LnkQuickXMLTransformations_Activated;
			this.mnuToolsBatch.Activated += MnuToolsBatch_Activated;
			this.mnuToolsMARCJoin.Activated += MnuToolsMARCJoin_Activated;
			this.mnuToolsMARCSplit.Activated += MnuToolsMARCSplit_Activated;
			this.mnuToolsCharacterConversions.Activated += MnuToolsCharacterConversions_Activated;
			this.mnuToolsEditXMLFunctions.Activated += MnuToolsEditXMLFunctions_Activated;
			this.mnuToolsMerge.Activated += MnuToolsMerge_Activated;
			this.mnuToolsUnimarc.Activated += MnuToolsUnimarc_Activated;
			// Index 0 is "MarcBreaker", the first built-in entry BuildList adds.
			this.cmbFunctionList.SelectItem(0);
			helpers help = new helpers();
			help.SizeLabels(this.Window);

		}
		/// <summary>
		/// The quick link reuses the menu handler, so both open the same XML function editor.
		/// </summary>
		void LnkQuickXMLTransformations_Activated(object sender, EventArgs e)
		{
			MnuToolsEditXMLFunctions_Activated(this, new EventArgs());

		}
		/// <summary>
		/// The quick link reuses the menu handler, so both open the utilities window on the
		/// character conversion tab.
		/// </summary>
		void LnkQuickCharacterEncodings_Activated(object sender, EventArgs e)
		{
			MnuToolsCharacterConversions_Activated(this, new EventArgs());
		}

		void LnkQuickValidateFile_Activated(object sender, EventArgs e)
		{
			frmValidatorController fvc = new frmValidatorController();
			fvc.Window.Center();
			fvc.ShowWindow(this);
		}

		void CmdValidateFile_Activated(object sender, EventArgs e)
		{
			helpers help = new helpers();
			help.MessageBox(this, "Not implemented");
		}

		/// <summary>
		/// Turns the encoding controls back on after CmbFunctionList_Activated has turned them off
		/// for a JSON operation.
		/// </summary>
		void CmdEnableEncodings_Activated(object sender, EventArgs e)
		{
			this.cmb_file_encoding.Enabled = true;
			this.ckUTF8.Enabled = true;
			this.ckMARC8.Enabled = true;
		}


		/// <summary>
		/// Prefills both paths from one file name and swaps the extension to .mrk in the same
		/// folder, e.g. "/data/books.mrc" gives the save path "/data/books.mrk".
		/// </summary>
		internal void SetDocument(string filename)
		{
			this.txtSource.StringValue = filename;
			this.txtSave.StringValue = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + ".mrk");
		}


		void MnuToolsUnimarc_Activated(object sender, EventArgs e)
		{
			frmUnimarcController fuc = new frmUnimarcController();
			fuc.Window.Center();
			fuc.ShowWindow(this);
		}

		void MnuToolsMerge_Activated(object sender, EventArgs e)
		{
			frmMergeController fuc = new frmMergeController();
			fuc.Window.Center();
			fuc.ShowWindow(this);
		}

		/// <summary>
		/// Opens the last save file in the record editor, then closes this window. An encoding is
		/// passed only when the combo text is neither "marc8" nor "utf8" (any case). In that case
		/// the UTF8 checkbox forces "utf8"; otherwise the combo text goes through as shown, without
		/// the parenthesis trimming that ExecuteProcess applies.
		/// </summary>
		void CmdEditRecords_Activated(object sender, EventArgs e)
		{
			frmMarcEditorController fmec = new frmMarcEditorController();
			fmec.LoadWindow();
			
			string encoding = this.cmb_file_encoding.StringValue;
			if (encoding.ToLower() != "marc8" && encoding.ToLower() != "utf8")
			{
				if (ckUTF8.State == NSCellStateValue.On)
				{
					fmec.SetEncoding("utf8", true);
				}
				else {
					fmec.SetEncoding(encoding, true);
				}
			}
			fmec.LoadFile(txtSave.StringValue, true, true);

			fmec.Window.Center();

			// The editor is shown with the global main window as its owner rather than this
			// window, which is closed right after.
			fmec.ShowWindow(clsGlobal.global_main_window_object);

			this.Close();
				
		}

		/// <summary>
		/// This handler and the three below it differ only in the tab of the utilities window that
		/// they open.
		/// </summary>
		void MnuToolsCharacterConversions_Activated(object sender, EventArgs e)
		{
			frmMARCUtilitiesController fmuc = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.character_conversion);

			fmuc.Window.Center();
			fmuc.ShowWindow(this);
		}

		void MnuToolsMARCSplit_Activated(object sender, EventArgs e)
		{
			frmMARCUtilitiesController fmuc = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.split);

			fmuc.Window.Center();
			fmuc.ShowWindow(this);
		}

		void MnuToolsMARCJoin_Activated(object sender, EventArgs e)
		{
			frmMARCUtilitiesController fmuc = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.join);

			fmuc.Window.Center();
			fmuc.ShowWindow(this);
		}

		void MnuToolsBatch_Activated(object sender, EventArgs e)
		{
			frmMARCUtilitiesController fmuc = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.batch);

			fmuc.Window.Center();
			fmuc.ShowWindow(this);
		}

		void ToolBarHelpButton_Activated(object sender, EventArgs e)
		{
			helpers help = new helpers();
			help.OpenHelp();
		}

		/// <summary>
		/// Indexes 4 and 5 are "MARC=&gt;JSON" and "JSON=&gt;MARC" in BuildList's order, and for
		/// them the encoding controls are disabled. Every other index, including "XML=&gt;JSON"
		/// (6), user functions and no selection (-1), enables them. If BuildList's order changes,
		/// these numbers must change with it.
		/// </summary>
		void CmbFunctionList_Activated(object sender, EventArgs e)
		{
			bool MARC = true;

			if (cmbFunctionList.SelectedIndex > -1)
			{
				if (cmbFunctionList.SelectedIndex == 4 || cmbFunctionList.SelectedIndex == 5)
				{
					MARC = false;
				}
				else {
					MARC = true;
				}
			}
			cmb_file_encoding.Enabled = MARC;
			ckMARC8.Enabled = MARC;
			ckUTF8.Enabled = MARC;
		}

		void MnuToolsEditXMLFunctions_Activated(object sender, EventArgs e)
		{
			frmEditXMLFunctionsController fxml = new frmEditXMLFunctionsController();
			// Gives the function editor a reference back to this controller.
			fxml.objParent = this;
			fxml.Window.Center();
			fxml.ShowWindow(this);
		}

		/// <summary>
		/// Sets the save-dialog filter from the lowercased display text of the selection, e.g.
		/// "MARC=&gt;MARCXML" gives xml/txt. Entries without a case, such as "MARC=&gt;JSON",
		/// "JSON=&gt;MARC" and user functions, and an empty selection all get the full list. The
		/// dialog's result is written into txtSave as it is returned.
		/// </summary>
		void CmdSave_Activated(object sender, EventArgs e)
		{
			helpers help = new helpers();
			string ext = string.Empty;
			if (this.cmbFunctionList.SelectedIndex >= 0) { ext = this.cmbFunctionList.SelectedValue.ToString(); }
			string[] extensions = null;

			switch (ext.ToLower())
			{
				case ("marcbreaker"):
					extensions = new string[] { "mrk", "mrk8", "txt" };
					break;
				case ("marcmaker"):
					extensions = new string[] { "mrc", "txt" };
					break;
				case ("marc=>marcxml"):
					extensions = new string[] { "xml", "txt" };
					break;
				case ("marcxml=>marc"):
					extensions = new string[] { "mrc", "txt" };
					break;
				case "xml=>json":
					extensions = new string[] {"json", "txt"};
					break;
				default:
					extensions = new string[] { "mrc", "mrk", "mrk8", "txt", "xml", "json" };
					break;					
			}
			string SaveFileName = help.SaveDialog(this.Window, "Save File", "", extensions);
			txtSave.StringValue = SaveFileName;

		}

		/// <summary>
		/// Filters here describe the input side, so they mirror CmdSave (MarcBreaker opens .mrc and
		/// saves .mrk).
		/// </summary>
		void CmdOpen_Activated(object sender, EventArgs e)
		{
			helpers help = new helpers();
			string ext = string.Empty;
			if (this.cmbFunctionList.SelectedIndex >= 0) { ext = this.cmbFunctionList.SelectedValue.ToString(); }
			string[] extensions = null;

			switch (ext.ToLower())
			{
				case ("marcbreaker"):
					extensions = new string[] { "mrc", "txt" };
					break;
				case ("marcmaker"):
					extensions = new string[] { "mrk", "mrk8", "txt" };
					break;
				case ("marc=>marcxml"):
					extensions = new string[] { "mrc", "txt" };
					break;
				case ("marcxml=>marc"):
					extensions = new string[] { "xml", "txt" };
					break;
				default:
					extensions = new string[] { "mrc", "mrk", "mrk8", "txt", "xml" };
					break;
			}

			txtSource.StringValue = help.OpenDialog(sender, "Open File", "", extensions, true);
			// Swaps .mrk and .mrc for the suggested save name. The check is case-sensitive, and
			// any other ending leaves ext2 empty: with MarcBreaker, "/x/a.mrc" suggests
			// "/x/a.mrk", but "/x/a.txt" suggests "/x/a".
			string ext2 = "";
			if (txtSource.StringValue.EndsWith(".mrk")) { ext2 = ".mrc"; }
			else if (txtSource.StringValue.EndsWith(".mrc")) { ext2 = ".mrk"; }
            // Only Breaker and Maker get a suggested save path, and only when the dialog returned
            // a non-blank path; other operations keep whatever txtSave held.
            if (txtSource.StringValue.Trim().Length > 0)
            {
                if (ext.ToLower() == "marcbreaker" || ext.ToLower() == "marcmaker")
                {
                    this.txtSave.StringValue = Path.Combine(Path.GetDirectoryName(txtSource.StringValue), Path.GetFileNameWithoutExtension(txtSource.StringValue) + ext2);
                }
            }


		}

		/// <summary>
		/// Checks run in order, and the first failure shows a message and stops before any engine
		/// is created. The same-file check compares the two path strings exactly.
		/// </summary>
		void CmdExecute_Activated(object sender, EventArgs e)
		{
			helpers Help = new helpers();
			if (string.IsNullOrEmpty(txtSource.StringValue))
			{
				Help.MessageBox(sender, "Source file cannot be left blank.");
				return;
			}

			if (File.Exists(this.txtSource.StringValue) == false)
			{
				Help.MessageBox(sender, "Source file cannot be found.");
				return;
			}

			if (string.IsNullOrEmpty(this.txtSave.StringValue))
			{
				Help.MessageBox(sender, "Save file cannot be left blank.");
				return;
			}

			if (txtSource.StringValue == txtSave.StringValue)
			{

				Help.MessageBox(sender, "Source file and save file cannot point to the same file.");
				return;
			}


			if (this.cmbFunctionList.SelectedIndex < 0)
			{
				Help.MessageBox(sender, "A Processing operation must be selected.", "Action not Selected");
				return;
			}

			

			ExecuteProcess();

		}

		/// <summary>
		/// Runs the selected operation and builds the result message. lError below zero marks
		/// failure. lResult carries a record count, or the value -1000, which means the run
		/// finished but there is no count to report.
		/// </summary>
		private void ExecuteProcess()
		{

			helpers Help = new helpers();
			//1. Execute function has to reset the result background color.

			this.txtResults.BackgroundColor = this.pStartResultColor;
			string ext = string.Empty;
			if (this.cmbFunctionList.SelectedIndex >= 0) { ext = this.cmbFunctionList.SelectedValue.ToString(); }
			int lError = 0;
			int lResult = 0;
			int lRecordsProcessed = 0;
			string strError = string.Empty;
			string strSource = this.txtSource.StringValue;
			string strDest = this.txtSave.StringValue;
			bool blUseRemote = false;
			string strEncoding = "";
			// UsedErrorHander is read from this instance after the switch, so only calls made on
			// "me" affect the red warning. ProcessMARCXML and ProcessXMLMARC create engines of
			// their own.
			mengine60.mengine60 me = Help.CreateMARCEngine();
			string msg = string.Empty;
			DateTime sTimer = new DateTime();
			DateTime eTimer = new DateTime();
			TimeSpan tTimer = new TimeSpan();
			
			// Accepts "marc8", "utf8", a bare code page number, or text with the number before a
			// parenthesis. For example, "1252 (Western European)" has "(" at index 5, so
			// Substring(0, 4) gives "1252". Such non-numeric text is expected to contain a "(".
			strEncoding = this.cmb_file_encoding.StringValue.ToLower();
			if (strEncoding != "marc8" && strEncoding != "utf8" && !Help.IsNumeric(strEncoding, ""))
			{
				strEncoding = strEncoding.Substring(0, strEncoding.IndexOf("(") - 1).Trim();
			}

			switch (ext.ToLower())
			{
				case ("marcbreaker"):
					//2a. If it's a marc break operation, perform a marc break operation...
					sTimer = DateTime.Now;
					string breaked = "";
					// The diacritics setting defaults to "1". Any custom encoding forces "0", so
					// the plain-text mode 2 branch is used when neither checkbox is on.
					cxmlini.GetSettings(Help.XMLPath(), "settings", "diacritics", "1", ref breaked);
					if (strEncoding != "marc8" && strEncoding != "utf8")
					{
						breaked = "0";	
					}
					// Modes by priority: the MARC8 checkbox gives 5; otherwise the UTF8 checkbox
					// gives 4 (after applying any numeric code page); otherwise diacritics "0"
					// gives 2; otherwise the engine default.
					if (ckMARC8.State == NSCellStateValue.On) { lRecordsProcessed = me.ReadMarc(ref strSource, ref strDest, out lError, 5); }
					else if (ckUTF8.State == NSCellStateValue.On) {
						if (strEncoding != "marc8" && strEncoding != "utf8")
						{
							try
							{
								me.UserDefined_Encoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(strEncoding));
							}
							catch { }
						}
						lRecordsProcessed = me.ReadMarc(ref strSource, ref strDest, out lError, 4); 
					}
					else if (breaked == "0") { lRecordsProcessed = me.ReadMarc(ref strSource, ref strDest, out lError, 2); }
					else { lRecordsProcessed = me.ReadMarc(ref strSource, ref strDest, out lError); }
					lResult = lRecordsProcessed;
					eTimer = DateTime.Now;
					break;
				case ("marcmaker"):
					//2b. If it's a make operation...perform a marc make operation
					sTimer = DateTime.Now;
					// MARC8 checked gives mode 3, UTF8 checked gives mode 2, and neither uses the
					// engine default.
					if (ckMARC8.State == NSCellStateValue.On) { lRecordsProcessed = me.ReadMnemonic(ref strSource, ref strDest, out lError, 3); }
					else if (ckUTF8.State == NSCellStateValue.On) { lRecordsProcessed = me.ReadMnemonic(ref strSource, ref strDest, out lError, 2); }
					else { lRecordsProcessed = me.ReadMnemonic(ref strSource, ref strDest, out lError); }
					lResult = lRecordsProcessed;
					eTimer = DateTime.Now;
					break;
				case ("marc=>marcxml"):
					sTimer = DateTime.Now;
					lRecordsProcessed =
					this.ProcessMARCXML(strSource, strDest, out lError, strEncoding);
					eTimer = DateTime.Now;
					lResult = lRecordsProcessed;
					break;
				case ("marcxml=>marc"):
					sTimer = DateTime.Now;
					lRecordsProcessed = this.ProcessXMLMARC(strSource, strDest, out lError);
					eTimer = DateTime.Now;
					// The count returned by ProcessXMLMARC is kept in lRecordsProcessed, but the
					// message uses the no-count form.
					lResult = -1000;
					break;
				case "marc=>json":
					sTimer = DateTime.Now;
					lRecordsProcessed = me.ReadMARCtoJSON(ref strSource, ref strDest, out lError);
					eTimer = DateTime.Now;
					lResult = lRecordsProcessed;
					break;
				case "json=>marc":
					sTimer = DateTime.Now;
					lRecordsProcessed =  me.ReadJSONtoMARC(ref strSource, ref strDest, out lError);
					eTimer = DateTime.Now;
					lResult = lRecordsProcessed;
					break;
				case "xml=>json":
					sTimer = DateTime.Now;
					// The return value of this call is not used; the message always uses the
					// no-count form.
					me.ReadXMLtoJSON(ref strSource, ref strDest, out lError);
					eTimer = DateTime.Now;
					lResult = -1000;
					break;
				default:
					//2c.  This is a transformation of some form 
					//I need to check what type of transformation it is.
					
					helpers.xml_funct xf = (helpers.xml_funct)this.sortedList[this.cmbFunctionList.SelectedValue.ToString()]; 
					
                    // Any casing of "yes" in the function's remote field sets the flag passed to
                    // both XSLT transforms below.
                    if (xf.getRemote.ToLower() == "yes")                        
                    { 
                        blUseRemote = true; 
                    }

					// Profile functions bypass the start/end checks. ProcessProfileWizard reads
					// the paths from the text fields and writes its own error text, and lError
					// stays 0.
					if (xf.spath.ToLower().EndsWith(".xprofile"))
					{
						sTimer = DateTime.Now;
						lRecordsProcessed = this.ProcessProfileWizard(xf);
						eTimer = DateTime.Now;
						lResult = lRecordsProcessed;
						break;
					}

					// A user function whose start value is 0 and whose end is xmlmarc runs exactly
					// like the built-in MARC=>MARCXML.
					if ((int)xf.start == 0 && xf.end == helpers.xml_type.xmlmarc)
					{
						//2c1. MARC=>MARCXML
						sTimer = DateTime.Now;
						lRecordsProcessed = this.ProcessMARCXML(strSource, strDest, out lError, strEncoding);
						eTimer = DateTime.Now;
						lResult = lRecordsProcessed;
					}
					else if (xf.start == helpers.xml_type.xmlmarc && (int)xf.end == 0)
					{
						//2c2. MARCXML=>MARC
						sTimer = DateTime.Now;
						lRecordsProcessed = this.ProcessXMLMARC(strSource, strDest, out lError);
						eTimer = DateTime.Now;
						lResult = -1000;
					}
					else
					{

						//Before I complete this phase, I need to check and see what type of XSLT engine the user wants to run this process
						string xslt_engine = "";
						// lEngine 0 defers to the global "xslt_engine" setting (default "msxml"):
						// "saxon" selects XALAN, and any other value selects MSXML6. A
						// per-function value of 1 selects MSXML6, and any other non-zero value
						// selects XALAN.
						if (xf.lEngine == 0)
						{
							cxmlini.GetSettings(Help.XMLPath(), "settings", "xslt_engine", "msxml", ref xslt_engine);
							if (xslt_engine.ToLower() == "saxon")
							{
								me.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.XALAN;
							}
							else
							{
								me.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML6;
							}
						}
						else
						{
							if (xf.lEngine == 1) { me.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML6; }
							else { me.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.XALAN; }
						}


						if ((int)xf.start == 0 && xf.end == helpers.xml_type.other)
						{
							//2c3 =>This is a MARC->XML transform.
							//check to see if a file exists
							string spath = xf.spath;
							// A stale stylesheet path falls back to the same file name in the XSLT
							// folder. If that is missing too, a message is shown and the method
							// returns without touching the results text or the Edit button.
							if (File.Exists(spath) == false)
							{
								string filename = Path.GetFileName(spath);
								filename = Help.XSLTPath() + filename;
								if (File.Exists(filename)) { spath = filename; }
								else
								{
									Help.MessageBox(this, "Unable to locate the XSLT function path set to: " + spath + "\nYou can reset the XSLT path by modifying the xml function list", "XSLT Processing Error");
									return;
								}

							}
							this.txtResults.StringValue = "Processing file...please wait.";
							sTimer = DateTime.Now;
							if (strEncoding != "marc8" && strEncoding != "utf8")
							{
								try
								{
									me.UserDefined_Encoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(strEncoding));
								}
								catch { }
							}
							lRecordsProcessed = me.ReadMARCtoXML(ref strSource, ref strDest, ref spath, blUseRemote, out lError);
							eTimer = DateTime.Now;

							//3. Check for error messages...
							if (lError < 0)
								strError = me.XSLTError;
							else
								lResult = -1000;
						}
						else if (xf.start == helpers.xml_type.other && (int)xf.end == 0)
						{
							//2c4 =>This is a XML->MARC transform
							string temp = string.Empty;
							// Reads the MARCXML stylesheet setting and replaces "{XSLT}" with the
							// XSLT folder, trimmed of its trailing separator. For example,
							// "{XSLT}/x.xsl" with the folder "/lib/xslt/" becomes
							// "/lib/xslt/x.xsl".
							cxmlini.GetSettings(Help.XMLPath(), "xslt", "marcxml", "", ref temp);
							temp = temp.Replace("{XSLT}", Help.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));
							string spath = xf.spath;
							if (File.Exists(spath) == false)
							{
								string filename = Path.GetFileName(spath);
								filename = Help.XSLTPath() + filename;
								if (File.Exists(filename)) { spath = filename; }
								else
								{
									Help.MessageBox(this, "Unable to locate the XSLT function path set to: " + spath + "\nYou can reset the XSLT path by modifying the xsml function list", "XSLT Processing Error");
									return;
								}

							}
							this.txtResults.StringValue = "Processing file...please wait.";
							sTimer = DateTime.Now;
							// A toMarc8 value of "yes" (any case) selects mode 3; otherwise mode 1
							// is used.
							if (xf.toMarc8.ToLower() == "yes")
							{
								lRecordsProcessed = me.ReadXMLtoMARC(ref strSource, ref strDest, ref spath, ref temp, blUseRemote, out lError, 3);
							}
							else
							{
								lRecordsProcessed = me.ReadXMLtoMARC(ref strSource, ref strDest, ref spath, ref temp, blUseRemote, out lError, 1);
							}
							eTimer = DateTime.Now;

							//3. Check for error messages...
							if (lError < 0)
								strError = me.XSLTError;
							else
								lResult = -1000;
						}
					}

					// A start/end pair that matches none of the cases runs nothing: lError and
					// lResult stay 0, and unless the engine's flag is set, the message below ends
					// up empty.
					break;
			}

			//4. Set the result message
			if (lError < 0)
			{
				//There was an error
				if (string.IsNullOrEmpty(strError))
				{
					//print out the error message number
					msg = "Error Number: " + lError.ToString() + "  " + TranslateError(lError);
				}
				else
				{
					msg = strError;
				}
			}
			else
			{
				//let's format the processing time
				tTimer = eTimer.Subtract(sTimer);

				if (me.UsedErrorHander)
				{
					msg = lResult.ToString() + " processed in " + tTimer.TotalSeconds.ToString("0.000000") + " seconds.  Some records appear to be invalid and were processed using MarcEdit's loose breaking algorithm.  It's recommended that you use the MarcValidator to identify the invalid records.";
					this.txtResults.BackgroundColor = NSColor.Red;
				}
				else if (lResult > 0)
				{
					msg = lResult.ToString() + " processed in " + tTimer.TotalSeconds.ToString("0.000000") + " seconds.";
				}
				else if (lResult == -1000)
				{
					msg = "Records have been processed in " + tTimer.TotalSeconds.ToString("0.000000") + " seconds.";
				}
				
			}

			//5. Edit record button
			if (lResult > 0 && ext.ToLower() == "marcbreaker")
			{
				cmdEditRecords.Enabled = true;
			}
			else
			{
				cmdEditRecords.Enabled = false;
			}
			this.txtResults.StringValue = msg;
		}


		/// <summary>
		/// Converts the source through a delimited-text profile into a temporary mnemonic file,
		/// then into the final format. The filing-character file is looked for in the config
		/// folder, then in the shadow folder, and null is passed when neither has it. On failure it
		/// writes red error text and returns 0. An end value of 0 writes MARC, xmlmarc goes through
		/// a second temporary file to MARCXML, and any other end returns 0.
		/// </summary>
		private int ProcessProfileWizard(helpers.xml_funct myfunct)
		{
			string lError = string.Empty;
			helpers Help = new helpers();

			//file exists check...
			string filter_file = Help.ConfigPath() + "delimited_filing_chars.txt";

			string originalfile = this.txtSource.StringValue;
			int errornum = 0;

			if (File.Exists(filter_file) == false)
			{
				filter_file = Help.ShadowPath() + "delimited_filing_chars.txt";
				if (File.Exists(filter_file) == false)
				{
					filter_file = null;
				}
			}

			meparsemarkup.delimitedText pt = new meparsemarkup.delimitedText();

			pt.UpdateStatus += new meparsemarkup.ProcessedRecord(ObjParse_UpdateStatus);


			DateTime sDate = DateTime.Now;
			DateTime eDate = DateTime.Now;

			int RecordCount = 0;

			string OutFile = this.txtSave.StringValue;
			string tempfilename2 = Help.GenerateTempFile();
			if (!pt.ProcessProfile(originalfile, tempfilename2, myfunct.spath, filter_file))
			{
				lError = pt.LastError;

				this.txtResults.TextColor = NSColor.Red;
				// Newlines are flattened so the whole error fits the single-line results field.
				this.txtResults.StringValue = "Error: " + lError.Replace("\n", " ");
				return RecordCount;
			}

			//at this point, we need to do something with the file...

			mengine60.mengine60 me = Help.CreateMARCEngine();

			if ((int)myfunct.end == 0)
			{
				RecordCount = me.ReadMnemonic(ref tempfilename2, ref OutFile, out errornum);
			}
			if (myfunct.end == helpers.xml_type.xmlmarc)
			{
				string tempfilename3 = Help.GenerateTempFile();
				RecordCount = me.ReadMnemonic(ref tempfilename2, ref tempfilename3, out errornum);
				RecordCount = me.ReadMARCXML(ref tempfilename3, ref OutFile, clsGlobal.UseNamespace, out errornum);
			}

			eDate = DateTime.Now;
			TimeSpan e = eDate.Subtract(sDate);

			return RecordCount;
		}

		/// <summary>
		/// Attached so the parser has a status listener; it takes no action.
		/// </summary>
		void ObjParse_UpdateStatus(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Maps the engine's negative codes to text and returns "" for unlisted codes. Code -7 also
		/// unhides the truncate checkbox, so calling this method can change the UI.
		/// </summary>
		private string TranslateError(int err)
		{
			switch (err)
			{
				case -99:
					return "Undefined error reported.";
				case -1:
					return "Dependency or object could not be initialized.";
				case -2:
					return "File permissions error related to the source or dest. file.";
				case -3:
					return "Undefined Filetype.";
				case -4:
					return "File cannot be located.";
				case -5:
					return "Source or Dest. file is marked as readonly.";
				case -6:
					return "XSLT processing error.";
				case -7:
					this.ckTruncateRecords.Hidden = false;
					return "Record too large error (larger than 99,999 bytes).";
				case -8:
					return "Directory is not valid.";
				case -9:
					return "Cannot create a directory.";
				case -10:
					return "XSLT file/variable not defined.";
				case -11:
					return "Invalid File format.";
				case -500:
					return "Generic Error (unknown)";
				case -100:
					return "Malformed process.  Format or object undefined.";
			}
			return "";
		}



		/// <summary>
		/// Uses an engine of its own. Unlike ExecuteProcess, the code-page conversion here is not
		/// in a try block, so a non-numeric encoding raises an exception to the caller. The third
		/// ReadMARCXML argument is always true here.
		/// </summary>
		private int ProcessMARCXML(string sSource,
			string sDest,
			out int lError,
			string sEncoding = "marc8")
		{
			helpers Help = new helpers();
			mengine60.mengine60 me = Help.CreateMARCEngine();
			if (sEncoding != "marc8" && sEncoding != "utf8")
			{
				me.UserDefined_Encoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(sEncoding));
			}
            return me.ReadMARCXML(ref sSource, ref sDest, true, out lError);
		}


		/// <summary>
		/// MARC8 checked selects mode 3; otherwise the engine default is used.
		/// </summary>
		private int ProcessXMLMARC(string sSource, string sDest, out int lError)
		{
			helpers Help = new helpers();
			int lResult = 0;
			mengine60.mengine60 me = Help.CreateMARCEngine();

			if (this.ckMARC8.State == NSCellStateValue.On)
			{
				lResult = me.ReadMARCXMLtoMARC(ref sSource, ref sDest, out lError, 3);
			}
			else
			{
				lResult = me.ReadMARCXMLtoMARC(ref sSource, ref sDest, out lError);
			}
			return lResult;
		}

        void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

		/// <summary>
		/// Rebuilds the operation list. Seven fixed entries come first, then user functions from
		/// function_list.dat, read as Windows-1252. Each non-blank line has tab-separated fields:
		/// name, path ({XSLT} placeholder allowed), start type, end type, toMarc8, remote flag and
		/// engine number. Missing trailing fields default to "", "" and "0".
		/// </summary>
		internal void BuildList()
		{
			helpers Help = new helpers();
			string[] values = new string[7];

			string strFilename = Help.ConfigPath() + "function_list.dat";
			string strLine = string.Empty;
			int iCounter = 0;
			helpers.xml_funct xf = new helpers.xml_funct();
			this.xmllist.Clear();
			this.sortedList.Clear();

			this.cmbFunctionList.RemoveAll();
			this.cmbFunctionList.Add(NSObject.FromObject("MarcBreaker"));
			this.cmbFunctionList.Add(NSObject.FromObject("MarcMaker"));
			this.cmbFunctionList.Add(NSObject.FromObject("MARC=>MARCXML"));
			this.cmbFunctionList.Add(NSObject.FromObject("MARCXML=>MARC"));
            this.cmbFunctionList.Add(NSObject.FromObject("MARC=>JSON"));
            this.cmbFunctionList.Add(NSObject.FromObject("JSON=>MARC"));
			this.cmbFunctionList.Add(NSObject.FromObject("XML=>JSON"));


			if (File.Exists(strFilename))
			{
				StreamReader sr = new StreamReader(strFilename, System.Text.Encoding.GetEncoding(1252));

				while (sr.Peek() > -1)
				{
					strLine = sr.ReadLine();
					if (strLine.Trim().Length > 0)
					{

						// The array is reused for every line, so without clearing it a shorter
						// line would inherit the trailing fields of the previous line.
						Array.Clear(values, 0, values.Length);
						strLine.Split('\t').CopyTo(values, 0);
						xf.sname = values[0];
						xf.spath = values[1].Replace("{XSLT}", Help.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));
						xf.start = (helpers.xml_type)Convert.ToInt32(values[2]);
						xf.end = (helpers.xml_type)Convert.ToInt32(values[3]);
						if (values[4] == null) values[4] = string.Empty;
						if (values[5] == null) values[5] = string.Empty;
						if (values[6] == null) { values[6] = "0"; }
						xf.toMarc8 = values[4];
						xf.getRemote = values[5];
						xf.lEngine = Convert.ToInt32(values[6]);

						// A repeated name gets "_" and the number of entries already read. For
						// example, if the first and third lines are both named "Foo", the third is
						// stored as "Foo_2".
						if (this.sortedList.IndexOfKey(xf.sname) > -1)
						{
							xf.sname = xf.sname + "_" + iCounter.ToString();
						}
						this.sortedList.Add(xf.sname, xf);
						this.xmllist.Add(xf);
						iCounter++;
					}
				}
				//Should be able to read this list
				if (this.sortedList.Count > 0)
				{
					string []values2 = new string[this.sortedList.Count];
					this.sortedList.Keys.CopyTo(values2, 0);

					foreach (string item in values2)
					{
						this.cmbFunctionList.Add(NSObject.FromObject(item));
					}
				}
				sr.Close();
			}

		}


		//strongly typed window accessor
		public new MarcTools Window
		{
			get { return (MarcTools)base.Window; }
		}

		/// <summary>
		/// The outlets below are connected by nib loading, and their names must match the
		/// connections in the nib.
		/// </summary>
		[Outlet]
		NSBox boxQuickLinks { get; set; }

		[Outlet]
		NSButton ckMARC8 { get; set; }

		[Outlet]
		NSButton ckTruncateRecords { get; set; }

		[Outlet]
		NSButton ckUTF8 { get; set; }

		[Outlet]
		NSComboBox cmb_file_encoding { get; set; }

		[Outlet]
		NSComboBox cmbFunctionList { get; set; }

		[Outlet]
		NSButton cmdClose { get; set; }

		[Outlet]
		NSButton cmdEditRecords { get; set; }

		[Outlet]
		NSButton cmdEnableEncodings { get; set; }

		[Outlet]
		NSButton cmdExecute { get; set; }

		[Outlet]
		NSButton cmdOpen { get; set; }

		[Outlet]
		NSButton cmdSave { get; set; }

		[Outlet]
		NSButton cmdValidateFile { get; set; }

		[Outlet]
		NSButton lnkQuickCharacterEncodings { get; set; }

		[Outlet]
		NSButton lnkQuickValidateFile { get; set; }

		[Outlet]
		NSButton lnkQuickXMLTransformations { get; set; }

		[Outlet]
		NSMenuItem mnuToolsBatch { get; set; }

		[Outlet]
		NSMenuItem mnuToolsCharacterConversions { get; set; }

		[Outlet]
		NSMenuItem mnuToolsEditXMLFunctions { get; set; }

		[Outlet]
		NSMenuItem mnuToolsMARCJoin { get; set; }

		[Outlet]
		NSMenuItem mnuToolsMARCSplit { get; set; }

		[Outlet]
		NSMenuItem mnuToolsMerge { get; set; }

		[Outlet]
		NSMenuItem mnuToolsUnimarc { get; set; }

		[Outlet]
		NSButtonCell ToolBarHelpButton { get; set; }

		[Outlet]
		NSTextField txtResults { get; set; }

		[Outlet]
		NSTextField txtSave { get; set; }

		[Outlet]
		NSTextField txtSource { get; set; }

		/// <summary>
		/// Disposes the native wrapper of every outlet and sets it to null; after this, any handler
		/// that touches an outlet finds null.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{

			if (ckMARC8 != null)
			{
				this.ckMARC8.Dispose();
				this.ckMARC8 = null;

			}

			if (ckTruncateRecords != null)
			{
				this.ckTruncateRecords.Dispose();
				this.ckTruncateRecords = null;

			}

			if (ckUTF8 != null)
			{
				this.ckUTF8.Dispose();
				this.ckUTF8 = null;

			}

			if (cmb_file_encoding != null)
			{
				this.cmb_file_encoding.Dispose();
				this.cmb_file_encoding = null;

			}

			if (cmbFunctionList != null)
			{
				this.cmbFunctionList.Dispose();
				this.cmbFunctionList = null;

			}

			if (cmdClose != null)
			{
				this.cmdClose.Dispose();
				this.cmdClose = null;

			}

			if (cmdEditRecords != null)
			{
				this.cmdEditRecords.Dispose();
				this.cmdEditRecords = null;

			}

			if (cmdExecute != null)
			{
				this.cmdExecute.Dispose();
				this.cmdExecute = null;

			}

			if (cmdOpen != null)
			{
				this.cmdOpen.Dispose();
				this.cmdOpen = null;

			}

			if (lnkQuickXMLTransformations != null)
			{
				this.lnkQuickXMLTransformations.Dispose();
				this.lnkQuickXMLTransformations = null;

			}

			if (lnkQuickCharacterEncodings != null)
			{
				this.lnkQuickCharacterEncodings.Dispose();
				this.lnkQuickCharacterEncodings = null;

			}

			if (lnkQuickValidateFile != null)
			{
				this.lnkQuickValidateFile.Dispose();
				this.lnkQuickValidateFile = null;

			}

			if (cmdSave != null)
			{
				this.cmdSave.Dispose();
				this.cmdSave = null;

			}

			if (cmdValidateFile != null)
			{
				this.cmdValidateFile.Dispose();
				this.cmdValidateFile = null;

			}

			if (cmdEnableEncodings != null)
			{
				this.cmdEnableEncodings.Dispose();
				this.cmdEnableEncodings = null;

			}

			if (boxQuickLinks != null)
			{
				this.boxQuickLinks.Dispose();
				this.boxQuickLinks = null;

			}

			if (mnuToolsBatch != null)
			{
				this.mnuToolsBatch.Dispose();
				this.mnuToolsBatch = null;

			}

			if (mnuToolsCharacterConversions != null)
			{
				this.mnuToolsCharacterConversions.Dispose();
				this.mnuToolsCharacterConversions = null;

			}

			if (mnuToolsEditXMLFunctions != null)
			{
				this.mnuToolsEditXMLFunctions.Dispose();
				this.mnuToolsEditXMLFunctions = null;

			}

			if (mnuToolsMARCJoin != null)
			{
				this.mnuToolsMARCJoin.Dispose();
				this.mnuToolsMARCJoin = null;

			}

			if (mnuToolsMARCSplit != null)
			{
				this.mnuToolsMARCSplit.Dispose();
				this.mnuToolsMARCSplit = null;

			}

			if (mnuToolsMerge != null)
			{
				this.mnuToolsMerge.Dispose();
				this.mnuToolsMerge = null;

			}

			if (mnuToolsUnimarc != null)
			{
				this.mnuToolsUnimarc.Dispose();
				this.mnuToolsUnimarc = null;

			}

			if (ToolBarHelpButton != null)
			{
				this.ToolBarHelpButton.Dispose();
				this.ToolBarHelpButton = null;

			}

			if (txtResults != null)
			{
				this.txtResults.Dispose();
				this.txtResults = null;

			}

			if (txtSave != null)
			{
				this.txtSave.Dispose();
				this.txtSave = null;

			}

			if (txtSource != null)
			{
				this.txtSource.Dispose();
				this.txtSource = null;

			}
		}

	}
}
