/*
 * Manages a tab-separated list of named XSLT functions stored in a config file, shown in a combo
 * box and edited through a form. BuildList reads the file into xmllist and cmbDefinedFunctions at
 * matching indices. The Actions popup clears the form for a new entry, loads the selected entry
 * for editing, or deletes it. mod_int carries the selected index from Modify to CmdSave, which
 * either appends a line or replaces that line, while Delete rewrites the whole file from xmllist
 * through SaveLists. Each write first copies the file to a .bak sibling, which is copied back on
 * failure and which the Recover button restores.
 */
using System;
using System.IO;

using Foundation;
using AppKit;
using System.Collections;
namespace Mac_MarcEdit
{
    [Register("frmEditXMLFunctionsController")]
    public class frmEditXMLFunctionsController : NSWindowController
    {
        #region Class Variables
        /// <summary>
        /// Index of the entry being edited: -1 means CmdSave appends a new line, and 0 or more
        /// means CmdSave replaces the line at that index among the file's non-blank lines.
        /// </summary>
        public int mod_int = -1;
        /// <summary>
        /// Parsed entries, kept index-aligned with the items of cmbDefinedFunctions so one
        /// SelectedIndex addresses both; BuildList refills both together.
        /// </summary>
        ArrayList xmllist = new ArrayList();
		internal MarcToolsController objParent;
        private object pxml_function;

        #endregion

        #region Object Accessors
        /// <summary>
        /// Typed view of the controller's window, cast from the base Window property.
        /// </summary>
        public frmEditXMLFunctions Window
        {
            get { return (frmEditXMLFunctions)base.Window; }
        }
        #endregion

        #region Constructors
        public frmEditXMLFunctionsController(IntPtr handle) : base(handle)
        {
        }
        
        [Export("initWithCoder:")]
        public frmEditXMLFunctionsController(NSCoder coder) : base(coder)
        {
        }
        
        /// <summary>
        /// Loads the window from the nib named frmEditXMLFunctions.
        /// </summary>
        public frmEditXMLFunctionsController() : base("frmEditXMLFunctions")
        {
        }

        #endregion
        /// <summary>
        /// Stores an entry for LoadForm to show; a null value makes LoadForm show a blank form.
        /// </summary>
        public frmEditXMLFunctionsController(object xslt_funct) : base("frmEditXMLFunctions")
		{
			xslt_function = xslt_funct;
		}

		public frmXMLFunctionsController objEditXMLFunctions;

		private object xslt_function {
			get {
				return pxml_function;
			} set {
				pxml_function = value;
			}
		}

		/// <summary>
		/// Dispatches on the Identifier of the chosen popup item; an identifier matching no case
		/// does nothing.
		/// </summary>
		private void CmdActions_Activated(object sender, System.EventArgs e)
		{
			helpers h = new helpers();
		
			switch (cmdActions.SelectedItem.Identifier) {
				case "Add_Item":
					// Resetting to -1 makes the next save append instead of overwriting an entry
					// picked earlier.
					this.mod_int = -1;
					LoadItem(null);
					break;
				case "Delete_Item":
					int delete_int = Convert.ToInt32(cmbDefinedFunctions.SelectedIndex);
					if ((delete_int == -1)) {
						h.MessageBox(this, "You must select an item from the functions list to delete", "", false, false);
						return;
					}
					
					if ((delete_int > -1)) {
						// Removing from the combo box and xmllist at the same index keeps them
						// aligned before SaveLists rewrites the file from xmllist and BuildList
						// reloads it.
						cmbDefinedFunctions.RemoveAt(delete_int);
						xmllist.RemoveAt(delete_int);
						SaveLists();
						BuildList();
					}
					break;
				case "Modify_Item":
					// This local shadows the field; it is copied into this.mod_int below so
					// CmdSave knows which line to replace.
					int mod_int = Convert.ToInt32(cmbDefinedFunctions.SelectedIndex);
					if ((mod_int == -1)) {
						h.MessageBox(this, "You must select an item from the function list to modify", "", false, false);
						return;
					}

					helpers.xml_funct s = (helpers.xml_funct)xmllist[mod_int];

                    this.mod_int = mod_int;

                    this.LoadItem(s);
					
					break;
				case "Download_Item":
					// Hands a fixed web address to the system to open outside the app.
					System.Diagnostics.Process.Start("https://xslt-files.example/marcedit_xslt_files");
					break;
			}
		}

		public override void AwakeFromNib()
		{
			helpers h = new helpers();
			base.AwakeFromNib();
			string function_path = "";

			this.Window.BackgroundColor = NSColor.White;
            customBox.FillColor = NSColor.FromRgb(255, 250, 205);

            this.cmdOpen.Activated += CmdOpen_Activated;
			this.cmdClose.Activated += CmdClose_Activated;
			this.cmdSave.Activated += CmdSave_Activated;
			this.cmdActions.Activated += CmdActions_Activated;
            this.cmdXMLWizard.Enabled = true;
            this.cmdXMLWizard.Activated += CmdXMLWizard_Activated;
            this.cmdRecoverBackup.Activated += CmdRecoverBackup_Activated;

            this.rdFinalMARC.Activated += RdFinalMARC_Activated;
            this.rdFinalMARCXML.Activated += RdFinalMARCXML_Activated;
            this.rdFinalOther.Activated += RdFinalOther_Activated;

            // Reads the list file name from the XML settings, defaulting to function_list.dat, and
            // places it under the config folder.
            cxmlini.GetSettings(h.XMLPath(), "configs", "xml_function_list", "function_list.dat", ref function_path);
			function_path = h.ConfigPath() + function_path;

            // Recovery is offered only when a backup from an earlier save already exists when the
            // window loads.
            if(System.IO.File.Exists(function_path + ".bak")){
                this.cmdRecoverBackup.Enabled = true;
            }else{
                this.cmdRecoverBackup.Enabled = false;
            }
			BuildList();
			h.SizeLabels(this.Window, null);

		}

        /// <summary>
        /// Opens the profiler wizard in its own window, centred on screen, without blocking this
        /// one.
        /// </summary>
        private void CmdXMLWizard_Activated(object sender, EventArgs e)
        {
            Mac_MarcEdit.frmXMLProfilerWizardController frmWizard = new frmXMLProfilerWizardController();
            frmWizard.Window.Center();
            frmWizard.ShowWindow(this);
        }

        /// <summary>
        /// Rewrites the whole list file from xmllist in Windows-1252, one tab-separated line of
        /// seven fields per entry: name, path, start type, end type, MARC-8 flag, remote flag and
        /// engine number.
        /// </summary>
        private void SaveLists()
        {
            helpers h = new helpers();
            helpers.xml_funct s;
            System.IO.FileStream fs;


            string txtpath = "";
            cxmlini.GetSettings(h.XMLPath(), "configs", "xml_function_list", "function_list.dat", ref txtpath);
            txtpath = h.ConfigPath() + txtpath;


			string backup = $"{txtpath}.bak";
			string output_string = string.Empty;

			// The backup is taken before FileMode.Create truncates the file, so the catch below
			// can copy the previous contents back.
			System.IO.File.Copy(txtpath, backup, true);
			try
			{
				fs = new System.IO.FileStream(txtpath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				System.IO.StreamWriter output = new System.IO.StreamWriter(fs, System.Text.Encoding.GetEncoding(1252));

				// loop through the arraylist and rewrite everything back out.
				foreach (helpers.xml_funct s_loopVariable in xmllist)
				{
					s = s_loopVariable;
					// Enum values are stored as their integers, so an entry with start 1, end 0,
					// flags yes and no, and engine 2 becomes name, path, 1, 0, yes, no, 2 joined
					// by tabs; spath is written as loaded, with any {XSLT} token already expanded.
					output_string = s.sname + '\t' + s.spath + '\t' + Convert.ToInt32(s.start).ToString() + '\t' + Convert.ToInt32(s.end) + '\t' + s.toMarc8 + '\t' + s.getRemote + '\t' + Convert.ToInt32(s.lEngine) + Environment.NewLine;
					output.Write(output_string);
				}
				output.Close();
				fs.Close();
			}
			catch
			{
				System.IO.File.Copy(backup, txtpath, true);
				h.MessageBox(this, "An error occurred while resaving the list.  Last change was not made.", "", false, false);
			}
            
		}


		/// <summary>
		/// Clears xmllist and the combo box and refills both from the list file, skipping blank
		/// lines, so each entry's index matches its position among the file's non-blank lines.
		/// </summary>
		internal void BuildList()
		{
			helpers h = new helpers();

			string[] sline = new string[7];
			// Uses the fixed file name function_list.dat in the config folder.
			string txtpath = h.ConfigPath() + "function_list.dat";
			string sinput = string.Empty;
			int x = 0;

			helpers.xml_funct xslt_funct = new helpers.xml_funct();

			xmllist.Clear();
			this.cmbDefinedFunctions.RemoveAll();

			if (File.Exists(txtpath)) {
				System.IO.StreamReader sr = new System.IO.StreamReader(txtpath, System.Text.Encoding.GetEncoding(1252));

				while (sr.Peek() > -1) {
					sinput = sr.ReadLine();
					if (sinput.Trim().Length > 0) {
						// The seven-slot array is reused for every line: a line with fewer fields
						// leaves the later slots holding values from an earlier line, and a line
						// with more than seven fields makes CopyTo throw.
						sinput.Split('\t').CopyTo(sline, 0);
						xslt_funct.sname = sline[0];
						// The {XSLT} token is replaced by the XSLT folder without its trailing
						// separator, so a stored {XSLT}/x.xsl becomes that folder's path followed
						// by /x.xsl.
						xslt_funct.spath = sline[1].Replace("{XSLT}", h.XSLTPath().TrimEnd(System.IO.Path.DirectorySeparatorChar));
						xslt_funct.start = (helpers.xml_type)Convert.ToInt32(sline[2]);
						xslt_funct.end = (helpers.xml_type)Convert.ToInt32(sline[3]);
						// These defaults apply only while a slot is still null, that is, before
						// any line with all seven fields has been read.
						if (sline[4] == null)
						{
							sline[4] = string.Empty;
						}
						if (sline[5] == null)
						{
							sline[5] = string.Empty;
						}
						if (sline[6] == null)
						{
							sline[6] = "0";
						}
						xslt_funct.toMarc8 = sline[4];
						xslt_funct.getRemote = sline[5];
						xslt_funct.lEngine = Convert.ToInt32(sline[6]);

						this.xmllist.Add(xslt_funct);
						this.cmbDefinedFunctions.Add(NSObject.FromObject(xslt_funct.sname));
						x += 1;
					}

				}

				sr.Close();

            }
        }

        /// <summary>
        /// After the user confirms, copies the .bak file over the list, reloads it and then deletes
        /// the backup; nothing happens when no backup exists.
        /// </summary>
        private void CmdRecoverBackup_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string txtpath = "";
            cxmlini.GetSettings(h.XMLPath(), "configs", "xml_function_list", "function_list.dat", ref txtpath);
            txtpath = h.ConfigPath() + txtpath;
            string backupPath = txtpath + ".bak";
            if (File.Exists(backupPath))
            {
                bool retVal = h.MessageBox(this, "Are you sure you want to restore your XML functions list from backup?", "Restore XML Function List?", true, true);
                if (retVal)
                {
                    try
                    {
                        File.Copy(backupPath, txtpath, true);
                        BuildList();
                        // Deleting the backup afterwards means it can be restored only once; a
                        // failure at any step in the try shows the same error message.
                        File.Delete(backupPath);
                        h.MessageBox(this, "XML list restored.", "", false, false);
                    }
                    catch (Exception er)
                    {
                        h.MessageBox(this, "Unable to restore file.  Make sure no other process is accessing these files.", "", false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Only a MARC final format enables the MARC-8 option; the other two final formats disable
        /// it, and CmdSave ignores a checked box that is disabled.
        /// </summary>
        private void RdFinalMARC_Activated(object sender, EventArgs e)
        {
            this.ckMARC8.Enabled = true;
        }
	
		private void RdFinalOther_Activated(object sender, System.EventArgs e)
		{
			this.ckMARC8.Enabled = false ;
		}
		
		private void RdFinalMARCXML_Activated(object sender, System.EventArgs e)
		{
			this.ckMARC8.Enabled = false ;
		}

		/// <summary>
		/// Shows the entry passed to the constructor, or a blank form when none was given.
		/// </summary>
		private void LoadForm()
		{
            if (xslt_function == null) {
				
				LoadItem(null);
				
}			else {
                LoadItem(((helpers.xml_funct)xslt_function));
			}

		}

		/// <summary>
		/// Fills the form from an xml_funct, or resets every control to defaults when given null;
		/// each radio group is an NSMatrix of three cells, ordered marc, xmlmarc, other for the
		/// formats and 0, 1, 2 for the engine.
		/// </summary>
		private void LoadItem(object xslt_function_object)
		{
			helpers h = new helpers();
			helpers.xml_funct funct = new helpers.xml_funct();
			if ((xslt_function_object != null)) {
				// An object of another type leaves funct as a freshly created xml_funct, so its
				// default fields are shown.
				if (xslt_function_object.GetType() == typeof(helpers.xml_funct)) {

					funct = ((helpers.xml_funct)xslt_function_object);

				}

				helpers.xml_funct lxslt_function = funct;

				this.txtAlias.StringValue = lxslt_function.sname;
				this.txtXSLT.StringValue = lxslt_function.spath.Replace("{XSLT}", h.XSLTPath().TrimEnd(System.IO.Path.DirectorySeparatorChar));

				// A value outside the three cases leaves that matrix as it was.
				switch (lxslt_function.start) {
					case helpers.xml_type.marc:
						this.rdOrigin.Cells[0].State = NSCellStateValue.On;
						this.rdOrigin.Cells[1].State = NSCellStateValue.Off;
						this.rdOrigin.Cells[2].State = NSCellStateValue.Off;
						break;
					case helpers.xml_type.xmlmarc:
						this.rdOrigin.Cells[1].State = NSCellStateValue.On;
						this.rdOrigin.Cells[0].State = NSCellStateValue.Off;
						this.rdOrigin.Cells[2].State = NSCellStateValue.Off;
						break;
					case helpers.xml_type.other:
						this.rdOrigin.Cells[2].State = NSCellStateValue.On ;
						this.rdOrigin.Cells[0].State = NSCellStateValue.Off;
						this.rdOrigin.Cells[1].State = NSCellStateValue.Off;
						break;
				}

				//end of start
				switch (lxslt_function.end) {
					case helpers.xml_type.marc:
						this.rdFinal.Cells[0].State = NSCellStateValue.On;
						this.rdFinal.Cells[1].State = NSCellStateValue.Off;
						this.rdFinal.Cells[2].State = NSCellStateValue.Off;
						// Only a MARC final format enables the MARC-8 option here; the other cases
						// leave its enabled state unchanged.
						this.ckMARC8.Enabled = true ;
						break;
					case helpers.xml_type.xmlmarc:
						this.rdFinal.Cells[1].State = NSCellStateValue.On;
						this.rdFinal.Cells[0].State = NSCellStateValue.Off;
						this.rdFinal.Cells[2].State = NSCellStateValue.Off;
						break;
					case helpers.xml_type.other:
						this.rdFinal.Cells[2].State = NSCellStateValue.On;
						this.rdFinal.Cells[0].State = NSCellStateValue.Off;
						this.rdFinal.Cells[1].State = NSCellStateValue.Off;
						break;
				}
					//selectedEngine
				switch (lxslt_function.lEngine) {
					case 0:
						this.rdEngine.Cells[0].State = NSCellStateValue.On;
						this.rdEngine.Cells[1].State = NSCellStateValue.Off;
						this.rdEngine.Cells[2].State = NSCellStateValue.Off;
						break;
					case 1:
						this.rdEngine.Cells[1].State = NSCellStateValue.On;
						this.rdEngine.Cells[0].State = NSCellStateValue.Off;
						this.rdEngine.Cells[2].State = NSCellStateValue.Off;
						break;
					case 2:
						this.rdEngine.Cells[2].State = NSCellStateValue.On;
						this.rdEngine.Cells[0].State = NSCellStateValue.Off;
						this.rdEngine.Cells[1].State = NSCellStateValue.Off;
						break;
				}

					//getRemote


				if (lxslt_function.getRemote.ToLower() == "yes") {
					this.ckRemote.State = NSCellStateValue.On ;
				} else {
					this.ckRemote.State = NSCellStateValue.Off;
				}
					//translateNCR
				if (lxslt_function.toMarc8.ToLower() == "yes") {
					this.ckMARC8.State = NSCellStateValue.On;
				} else {
					this.ckMARC8.State = NSCellStateValue.Off;
				}

			} else {
				// Defaults are MARC to MARC, engine 0, both options off, and MARC-8 enabled to
				// match the MARC final format.
				this.txtAlias.StringValue = "";
				this.txtXSLT.StringValue = "";
				this.rdOrigin.Cells[0].State = NSCellStateValue.On;
				this.rdOrigin.Cells[1].State = NSCellStateValue.Off;
				this.rdOrigin.Cells[2].State = NSCellStateValue.Off;
				this.rdFinal.Cells[0].State = NSCellStateValue.On;
				// reset check - default back to on
				this.rdFinal.Cells[1].State = NSCellStateValue.Off;
				this.rdFinal.Cells[2].State = NSCellStateValue.Off;
				this.ckMARC8.Enabled = true ;
				//selectedEngine
				this.rdEngine.Cells[0].State = NSCellStateValue.On;
				this.rdEngine.Cells[1].State = NSCellStateValue.Off;
				this.rdEngine.Cells[2].State = NSCellStateValue.Off;
				this.ckRemote.State = NSCellStateValue.Off;
				//translateNCR
				this.ckMARC8.State = NSCellStateValue.Off;
			}

		}

		/// <summary>
		/// Validates alias and path, encodes the form as one tab-separated line, and appends it
		/// when mod_int is negative or replaces line mod_int otherwise, then reloads the list and
		/// clears the form.
		/// </summary>
		private void CmdSave_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string txtPath = "";
			string InputString = "";
			int x = 0;
			int y = 0;
			string marc8 = "no";
			string launch = "no";
			string currengine = "0";

			if ((this.txtAlias.StringValue.Length == 0)) {
				h.MessageBox(this, "Alias must be defined.", "User Input Error", false, false);
				return;
			}

			if ((this.txtXSLT.StringValue.Length == 0)) {
				h.MessageBox(this, "XSLT Path cannot be left blank.", "User Input Error", false, false);
				return;
			}

			if ((this.ckMARC8.State == NSCellStateValue.On) && this.ckMARC8.Enabled) {
				marc8 = "yes";
			} else {
				marc8 = "no";
			}

			if ((this.ckRemote.State == NSCellStateValue.On)) {
				launch = "yes";
			} else {
				launch = "no";
			}

			// Each group starts at index 0 and later checks override earlier ones, so the
			// highest-indexed selected cell wins.
			if ((this.rdEngine.Cells[1].State == NSCellStateValue.On)) {
				currengine = "1";
			}
			if ((this.rdEngine.Cells[2].State == NSCellStateValue.On)) {
				currengine = "2";
			}

			// These indices are read back by BuildList through a cast to helpers.xml_type, so the
			// cell order is tied to that enum's numbers.
			if ((this.rdOrigin.Cells[0].State == NSCellStateValue.On)) {
				x = 0;
			}
			if ((this.rdOrigin.Cells[1].State == NSCellStateValue.On)) {
				x = 1;
			}
			if ((this.rdOrigin.Cells[2].State == NSCellStateValue.On)) {
				x = 2;
			}

			if ((this.rdFinal.Cells[0].State == NSCellStateValue.On)) {
				y = 0;
			}
			if ((this.rdFinal.Cells[1].State == NSCellStateValue.On)) {
				y = 1;
			}
			if ((this.rdFinal.Cells[2].State == NSCellStateValue.On)) {
				y = 2;
			}


			cxmlini.GetSettings(h.XMLPath(), "configs", "xml_function_list", "function_list.dat", ref txtPath);
			txtPath = h.ConfigPath() + txtPath;
			string backupPath = txtPath + ".bak";
			// The backup is copied before writing so the catch can put the previous file back.
			System.IO.File.Copy(txtPath, backupPath, true);
			System.IO.StreamReader input;
			input = new System.IO.StreamReader(txtPath, System.Text.Encoding.GetEncoding(1252));
			string sinput = "";
			string sFileData = "";

			// Collecting only non-blank lines keeps the line index in step with BuildList, which
			// also skips blank lines.
			while (input.Peek() > -1) {
				sinput = input.ReadLine();
				if (sinput.Trim().Length > 0) {
					sFileData += sinput + "\n";
				}
			}

			input.Close();

			System.IO.StreamWriter output = null;
			try {
				InputString = this.txtAlias.StringValue + '\t' + this.txtXSLT.StringValue + '\t' + Convert.ToString(x) + '\t' + Convert.ToString(y) + '\t' + marc8 + '\t' + launch + '\t' + currengine;
				if ((this.mod_int < 0)) {
					output = new System.IO.StreamWriter(txtPath, true, System.Text.Encoding.GetEncoding(1252));
					output.WriteLine(InputString);
					output.Close();
				} else {
					output = new System.IO.StreamWriter(txtPath, false, System.Text.Encoding.GetEncoding(1252));
					
					// The text ends in a newline, so the split yields one extra empty element:
					// lines a, b, c give a, b, c and an empty string, mod_int 1 replaces b, and
					// the trailing empty line written out is skipped on the next read.
					string[] sText = sFileData.Split("\n".ToCharArray());
					sText[mod_int] = InputString;
					foreach (string s_loopVariable in sText) {
						output.WriteLine(s_loopVariable);
					}
					output.Close();
				}
				this.BuildList();
				h.MessageBox(this, "Translation has been saved.", "", false, false);
				this.LoadItem(null);
			} catch (Exception e0) {
				// The backup is copied back only when the writer had been created; an exception
				// before that leaves the file untouched, and no message is shown either way.
				if (output != null) {
					try {
						output.Close();
					} catch {
					}
					System.IO.File.Copy(backupPath, txtPath, true);
				}
			}

		}

		private void CmdClose_Activated(object sender, System.EventArgs e)
		{
			// Ends the shared application's current modal session, then closes the window.
			AppKit.NSApplication.SharedApplication.StopModal();
			this.Close();
		}

		private void CmdOpen_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string[] filt = null;
			// Passes the xsl extension and a catch-all entry as filters to helpers.OpenDialog,
			// whose result becomes the XSLT path.
			filt = new string[] {
				"xsl",
                "*.*"
            };
			this.txtXSLT.StringValue = h.OpenDialog(sender, "Open File", "", filt, true);
		}

        /// <summary>
        /// Outlets are bound by name to controls in the nib when it loads.
        /// </summary>
        [Outlet]
        AppKit.NSButton ckMARC8 { get; set; }

        [Outlet]
        AppKit.NSButton ckRemote { get; set; }

        [Outlet]
        AppKit.NSComboBox cmbDefinedFunctions { get; set; }

        [Outlet]
        AppKit.NSPopUpButton cmdActions { get; set; }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdOpen { get; set; }

        [Outlet]
        AppKit.NSButton cmdRecoverBackup { get; set; }

        [Outlet]
        AppKit.NSButton cmdSave { get; set; }

        [Outlet]
        AppKit.NSButton cmdXMLWizard { get; set; }

        [Outlet]
        AppKit.NSBox customBox { get; set; }

        [Outlet]
        AppKit.NSMatrix rdEngine { get; set; }

        [Outlet]
        AppKit.NSMatrix rdFinal { get; set; }

        /// <summary>
        /// These three cells get the handlers wired in AwakeFromNib that enable or disable ckMARC8.
        /// </summary>
        [Outlet]
        AppKit.NSButtonCell rdFinalMARC { get; set; }

        [Outlet]
        AppKit.NSButtonCell rdFinalMARCXML { get; set; }

        [Outlet]
        AppKit.NSButtonCell rdFinalOther { get; set; }

        [Outlet]
        AppKit.NSMatrix rdOrigin { get; set; }

        [Outlet]
        AppKit.NSTextField txtAlias { get; set; }

        [Outlet]
        AppKit.NSTextField txtXSLT { get; set; }

        /// <summary>
        /// Disposes each outlet's native wrapper and clears the property, skipping any that is
        /// already null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (cmdRecoverBackup != null) {
                cmdRecoverBackup.Dispose();
                cmdRecoverBackup = null;
            }

            if (ckMARC8 != null) {
                ckMARC8.Dispose();
                ckMARC8 = null;
            }

            if (ckRemote != null) {
                ckRemote.Dispose();
                ckRemote = null;
            }

            if (cmbDefinedFunctions != null) {
                cmbDefinedFunctions.Dispose();
                cmbDefinedFunctions = null;
            }

            if (cmdActions != null) {
                cmdActions.Dispose();
                cmdActions = null;
            }

            if (cmdClose != null) {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (cmdOpen != null) {
                cmdOpen.Dispose();
                cmdOpen = null;
            }

            if (cmdSave != null) {
                cmdSave.Dispose();
                cmdSave = null;
            }

            if (cmdXMLWizard != null) {
                cmdXMLWizard.Dispose();
                cmdXMLWizard = null;
            }

            if (customBox != null) {
                customBox.Dispose();
                customBox = null;
            }

            if (rdEngine != null) {
                rdEngine.Dispose();
                rdEngine = null;
            }

            if (rdFinal != null) {
                rdFinal.Dispose();
                rdFinal = null;
            }

            if (rdFinalMARC != null) {
                rdFinalMARC.Dispose();
                rdFinalMARC = null;
            }

            if (rdFinalMARCXML != null) {
                rdFinalMARCXML.Dispose();
                rdFinalMARCXML = null;
            }

            if (rdFinalOther != null) {
                rdFinalOther.Dispose();
                rdFinalOther = null;
            }

            if (rdOrigin != null) {
                rdOrigin.Dispose();
                rdOrigin = null;
            }

            if (txtAlias != null) {
                txtAlias.Dispose();
                txtAlias = null;
            }

            if (txtXSLT != null) {
                txtXSLT.Dispose();
                txtXSLT = null;
            }
        }
    }
}
