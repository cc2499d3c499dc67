/*
 * Runs a first-start setup window that offers default settings, a custom setup or migration of
 * exported settings. AwakeFromNib fills the font list, builds current_settings with default values
 * and writes them at once through SetDefaultConfigs. The setup button overwrites entries in that
 * same dictionary from the form controls, writes it again and shows the finished dialog. Migration
 * has the export dialog save an archive to a temp file, unpacks it and copies known folders into
 * the local data paths. It then rewrites stored paths in the settings file and macro lists to
 * point at the copies.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;

namespace Mac_MarcEdit
{
    [Register("frmStartupWizardController")]
    public class frmStartupWizardController : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public frmStartupWizardController(IntPtr handle) : base(handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmStartupWizardController(NSCoder coder) : base(coder)
        {
        }
        
        // Call to load from the XIB/NIB file
        public frmStartupWizardController() : base("frmStartupWizard")
        {
        }
		#endregion

		// Shared initialization code
		internal Dictionary<string, object> current_settings;
		/// <summary>
		/// current_settings is created here, so CmdSetupProgram_Activated relies on this having run
		/// first; the button handlers are attached before base.AwakeFromNib.
		/// </summary>
		public override void AwakeFromNib()
		{
			helpers h = new helpers();
			Window.BackgroundColor = NSColor.White;
			

			cmdUseDefault.Activated += CmdUseDefault_Activated;
			cmdSetupProgram.Activated += CmdSetupProgram_Activated;
			cmdMigrateData.Activated += CmdMigrateData_Activated;
			cmdClose.Activated += CmdClose_Activated;

			base.AwakeFromNib();
			var fm = new NSFontManager();


			// Lists every font name the font manager reports except names beginning with a period;
			// the default text set below need not be one of them.
			foreach (string sFont in fm.AvailableFonts)
			{
				if (!sFont.StartsWith("."))
				{
					cmbFont.Add(NSObject.FromObject(sFont));
				}
			}

			cmbFont.StringValue = "ArialUnicodeMS";

			// Migration is offered only when a "marcedit" folder exists directly under
			// h.InstallPath().
			if (!Directory.Exists(h.InstallPath() + "marcedit" + Path.DirectorySeparatorChar))
			{
				cmdMigrateData.Enabled = false;
			}
			else
			{
				cmdMigrateData.Enabled = true;
			}
			h.DoEvents();

			// Dictionary.Add throws ArgumentException on a repeated key, so each key here must
			// appear once; later indexer writes replace values or add keys.
			current_settings = new Dictionary<string, object>();

			current_settings.Add("visual_theme", "0");
			current_settings.Add("autosave", "1");
			current_settings.Add("logging_editor_path", h.LogDataPath());
			current_settings.Add("logging_editor", "true");
			current_settings.Add("marc21_format", "1");
			current_settings.Add("marcxml_sax", "1");
			current_settings.Add("utfnotation", "kd");
			current_settings.Add("forcNormalization", "true");
			current_settings.Add("xslt_engine", "msxml");
			current_settings.Add("defaultencoding", "MARC8");
			current_settings.Add("font_size", "11");
			current_settings.Add("font_name", "ArialUnicodeMS");
			current_settings.Add("isbn_tag", "020$a");
			current_settings.Add("control_tag", "001");
			current_settings.Add("call_tag", "090$a");
			current_settings.Add("title_tag", "245$a");
			current_settings.Add("author_tag", "1xx$a");
			current_settings.Add("font|name","ArialUnicodeMS");
			current_settings.Add("font|size", "13");
			current_settings.Add("language_pack6", "english.xml");
			current_settings.Add("usePreview", "no");
			current_settings.Add("windowmetrics|height", "");
			current_settings.Add("windowmetrics|width", "");
			current_settings.Add("windowmetrics|windowstate", "");
			current_settings.Add("windowmetrics|x", "");
			current_settings.Add("windowmetrics|y", "");
			current_settings.Add("startwindowmetrics|toolheight", "");
			current_settings.Add("startwindowmetrics|toolwidth", "");
			current_settings.Add("startwindowmetrics|x", "");
			current_settings.Add("startwindowmetrics|y", "");
			current_settings.Add("toolwindowmetrics|toolheight", "");
			current_settings.Add("toolwindowmetrics|toolwidth", "");
			current_settings.Add("toolwindowmetrics|x", "");
			current_settings.Add("toolwindowmetrics|y", "");
			current_settings.Add("network|task_folder", "");
			// Writing the defaults now means the Use Default and Close buttons only have to end
			// the modal session.
			h.SetDefaultConfigs(current_settings);

		}
		void CmdSetupProgram_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
            string sEncoding = cmbMARCFormat.StringValue;
            string recordEncoding = cmdRecordEncoding.StringValue;
            string sXMLEngine = cmbXMLEngine.StringValue;
            string fntSize = cmbFontSize.StringValue;
            string fntName = cmbFont.StringValue;

            // "saxon" in any letter case selects marcxml_sax "2"; every other engine name gives
            // "1".
            if (sXMLEngine.ToLower() == "saxon")
            {
                current_settings["marcxml_sax"] = "2";
            }
            else
            {
                current_settings["marcxml_sax"] = "1";
            }

            if (ckUnicodeNormalization.State == NSCellStateValue.On)
            {
                current_settings["forceNormalization"] = "true";
            }
            else
            {
                current_settings["forceNormalization"] = "false";
            }

            // "other" and "unimarc" in any case set marc21_format to "0"; every other format name,
            // including an empty one, sets "1".
            switch (sEncoding.ToLower())
            {
                case "other":
                case "unimarc":
                    {
                        current_settings["marc21_format"] = "0";
                        break;
                    }
                default:
                    {
                        current_settings["marc21_format"] = "1";
                        break;
                    }
            }

            // For UNIMARC the tag entries switch to UNIMARC fields; for other formats they keep
            // the values already in current_settings.
            if (sEncoding.ToLower() == "unimarc")
            {
                current_settings["isbn_tag"] = "010$a";
                current_settings["control_tag"] = "001";
                current_settings["call_tag"] = "680$a";
                current_settings["title_tag"] = "200$a";
                current_settings["author_tag"] = "7xx$a";
            }
			// An empty entry or "marc8/utf8" is stored lowercased, and a numeric entry is stored
			// as typed. Any other entry keeps the text before "(" minus one more character,
			// trimmed. For example, "Name (123)" has "(" at index 5, so Substring(0, 4) gives
			// "Name".
			if (recordEncoding != "" && recordEncoding.ToLower() != "marc8/utf8")
			{
				if (h.IsNumeric(recordEncoding, ""))
				{
					current_settings["defaultencoding"] = recordEncoding;
				}
				else
				{
					recordEncoding = recordEncoding.Substring(0, recordEncoding.IndexOf("(") - 1).Trim();
					current_settings["defaultencoding"] = recordEncoding;
				}
			}
			else
			{
				current_settings["defaultencoding"] = recordEncoding.ToLower();
			}

			// Only an entry h.IsNumeric accepts with "." changes the sizes: font_size takes the
			// entry and font|size becomes "11". Otherwise both keep their earlier values.
			if (h.IsNumeric(fntSize, "."))
			{
				current_settings["font_size"] = fntSize;
				current_settings["font|size"] = "11";
			}

            // The chosen font name goes to both font keys without checking that the font exists.
            current_settings["font_name"] = fntName;
            current_settings["font|name"] = fntName;

            h.SetDefaultConfigs(current_settings);

            // RunModalForWindow blocks until the finished dialog's session is stopped; StopModal
            // then ends whatever modal session is still running before this window closes.
            frmStartupWizardFinishedController fwiz = new frmStartupWizardFinishedController();
            fwiz.Window.Center();
            fwiz.LoadWindow();
            NSApplication.SharedApplication.RunModalForWindow(fwiz.Window);
            NSApplication.SharedApplication.StopModal();
            this.Close();
            cmdClose.Hidden = false;
            cmdSetupProgram.Hidden = true;
			h.DoEvents();

		}

		/// <summary>
		/// Settings were already written by AwakeFromNib or the setup button, so closing only ends
		/// the modal session.
		/// </summary>
		void CmdClose_Activated(object sender, EventArgs e)
		{
			NSApplication.SharedApplication.StopModal();
			this.Close();
		}


		/// <summary>
		/// Keeps the defaults AwakeFromNib already wrote; it only ends the modal session and
		/// closes.
		/// </summary>
		void CmdUseDefault_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			NSApplication.SharedApplication.StopModal();
			this.Close();
		}
        void CmdMigrateData_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            // The export dialog is told to save into this new temp file, which is later read as a
            // zip archive.
            string sFile = h.GenerateTempFile();


            // If creating or showing the export dialog throws, the handler returns before anything
            // is extracted or copied.
            try
            {
                frmExportSettingsController fExport = new frmExportSettingsController();
                fExport.LoadWindow();
                fExport.pSaveFile = sFile;
                fExport.isModal = true;
                fExport.MigrateData = true;
                fExport.Window.Center();
                NSApplication.SharedApplication.RunModalForWindow(fExport.Window);
            }
            catch
            {
                return;
            }
            try
			{
                string sURL = sFile;
                if (sURL != "")
                {
                    FastZip z = new FastZip();
                    string sTempPath = Path.GetTempPath();
                    // Ensures a trailing separator before the working folder name is appended.
                    if (!sTempPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        sTempPath = sTempPath + Path.DirectorySeparatorChar.ToString();
                    }
                    try
                    {
                        // An existing working folder is deleted and recreated, so files from an
                        // earlier run cannot be copied again. Failures here are ignored.
                        sTempPath = sTempPath + "meconfig_export_temp" + Path.DirectorySeparatorChar;
                        if (!Directory.Exists(sTempPath))
                        {
                            Directory.CreateDirectory(sTempPath);
                        }
                        else
                        {
                            Directory.Delete(sTempPath, true);
                            Directory.CreateDirectory(sTempPath);
                        }
                    }
                    catch
                    {
                    }


                    try
                    {
                        // Extraction errors are swallowed. The walk below then sees only what was
                        // unpacked, possibly nothing, and the path fixes still run.
                        z.ExtractZip(sURL, sTempPath, "");
                    }
                    catch
                    {
                    }

                    //Walk through directories...
                    foreach (string sDir in Directory.GetDirectories(sTempPath))
                    {
                        // Only top-level folders named exactly "configs", "xslt", "Template" or
                        // "macros" are copied, and names are compared case-sensitively. Only the
                        // xslt copy has its own catch. A failure in the others reaches the outer
                        // catch and skips the remaining folders and both path fixes.
                        DirectoryInfo dirInfo = new DirectoryInfo(sDir);
                        if (dirInfo.Name == "configs")
                        {
                            h.CopyFolder(sDir, h.ConfigPath(), true);
                        }
                        else if (dirInfo.Name == "xslt")
                        {
                            try
                            {
                                h.CopyFolder(sDir, h.XSLTPath(), true);
                            }
                            catch
                            {
                            }
                        }
                        else if (dirInfo.Name == "Template")
                        {
                            h.CopyFolder(sDir, h.UserDataPath() + dirInfo.Name , true);
                        }
                        else if (dirInfo.Name == "macros")
                        {
                            h.CopyFolder(sDir, h.TaskDataPath(false), true);
                        }
                    }

                    try
                    {
                        // A failure to remove the working folder is shown to the user but does not
                        // stop the path fixes.
                        Directory.Delete(sTempPath, true);
                    }
                    catch (Exception ex)
                    {
                        h.MessageBox(clsGlobal.global_main_window_object, ex.ToString(), "", false, false);
                    }
                    // The fixes run after the copies because they point settings at the copied
                    // files.
                    FixConfigPaths();
                    FixMacrosPaths();
                }

            }
            catch
            { }
        }


		/// <summary>
		/// Re-roots paths stored in the XML settings file at h.XMLPath(). Each value is cut to the
		/// text after its last separator and joined to a local folder. The open, save and recent
		/// list entries and the window metrics are cleared.
		/// </summary>
		void FixConfigPaths()
		{
			helpers h = new helpers();
			string sPath = "";
            string sFileName = "";
            // The separator defaults to the platform one but switches to "/" or "\" when the
            // mebrowser/local value holds only that one. For example, "C:\cfg\c.dat" on macOS
            // gives "\". That choice is then reused for every later setting.
            string s = System.IO.Path.DirectorySeparatorChar.ToString();
			cxmlini.GetSettings(h.XMLPath(), "mebrowser", "local", "", ref sPath);
			if (sPath.IndexOf(s) == -1)
			{
				if (sPath.IndexOf("/") > -1)
				{
					s = "/";
				}
				else if (sPath.IndexOf(@"\") > -1)
				{
					s = @"\";
				}
			}
			try
			{
				sFileName = sPath.Substring(sPath.LastIndexOf(s) + 1);
				// mebrowser/local is set to the fixed file c_tut.dat in the user configs folder,
				// whatever name was stored.
				cxmlini.SaveSettings(h.XMLPath(), "mebrowser", "local", h.UserDataPath() + "configs" + System.IO.Path.DirectorySeparatorChar + "c_tut.dat");
				cxmlini.SaveSettings(h.XMLPath(), "settings", "open", "");
				cxmlini.SaveSettings(h.XMLPath(), "settings", "save", "");

				cxmlini.GetSettings(h.XMLPath(), "settings", "template", "", ref sPath);
				// For an empty value LastIndexOf gives -1, so the file name is "" and the new
				// setting is just the folder path.
				sFileName = sPath.Substring(sPath.LastIndexOf(s) + 1);
                cxmlini.SaveSettings(h.XMLPath(), "settings", "template", h.UserDataPath() + "template" + System.IO.Path.DirectorySeparatorChar + sFileName);
				cxmlini.SaveSettings(h.XMLPath(), "settings", "recentlist", "");

				cxmlini.GetSettings(h.XMLPath(), "xslt", "marcxml", "", ref sPath);
				sFileName = sPath.Substring(sPath.LastIndexOf(s) + 1);
				cxmlini.SaveSettings(h.XMLPath(), "xslt", "marcxml", h.XSLTPath() + sFileName);

				cxmlini.GetSettings(h.XMLPath(), "xslt", "translations/mods/tomarc", "", ref sPath);
				sFileName = sPath.Substring(sPath.LastIndexOf(s) + 1);
				cxmlini.SaveSettings(h.XMLPath(), "xslt", "translations/mods/tomarc", h.XSLTPath() + sFileName);


				cxmlini.GetSettings(h.XMLPath(), "xslt", "translations/mods/toxml", "", ref sPath);
				sFileName = sPath.Substring(sPath.LastIndexOf(s) + 1);
				cxmlini.SaveSettings(h.XMLPath(), "xslt", "translations/mods/toxml", h.XSLTPath() + sFileName);

				cxmlini.GetSettings(h.XMLPath(), "MARCValidator", "Rules", "", ref sPath);
				sFileName = sPath.Substring(sPath.LastIndexOf(s) + 1);
				cxmlini.SaveSettings(h.XMLPath(), "MARCValidator", "Rules", h.ConfigPath() + sFileName);

				cxmlini.SaveSettings(h.XMLPath(), "windowmetrics", "height", "");
				cxmlini.SaveSettings(h.XMLPath(), "windowmetrics", "width", "");
				cxmlini.SaveSettings(h.XMLPath(), "windowmetrics", "x", "");
				cxmlini.SaveSettings(h.XMLPath(), "windowmetrics", "y", "");

				cxmlini.SaveSettings(h.XMLPath(), "toolwindowmetrics", "toolheight", "");
				cxmlini.SaveSettings(h.XMLPath(), "toolwindowmetrics", "toolwidth", "");
				cxmlini.SaveSettings(h.XMLPath(), "toolwindowmetrics", "x", "");
				cxmlini.SaveSettings(h.XMLPath(), "toolwindowmetrics", "y", "");
			}
			catch (Exception ex)
			{
				h.MessageBox(clsGlobal.global_main_window_object, ex.ToString(), "", false, false);
			}
		}

        /// <summary>
        /// Rewrites function_list.dat in the config folder. In each non-blank tab-separated line,
        /// the second field becomes the XSLT folder plus its file name, but only if that file
        /// exists there. Blank lines are dropped, lines end with CRLF, and the file is rewritten
        /// only after all of it has been read.
        /// </summary>
        void FixXSLTPaths()
        {
            StreamReader sr;
            helpers h = new helpers();

            try
            { 
                string record;
                string[] Fields;
                string sNewFile = "";
                string sNewLine = "";
                string sFileName = "";
                string s = System.IO.Path.DirectorySeparatorChar.ToString();
                sr = new StreamReader(h.ConfigPath() + "function_list.dat");
                while (sr.Peek() > -1)
                {
                    record = sr.ReadLine();
                    if (record.Trim().Length > 0)
                    {
                        // A line without a tab has no Fields[1], so it throws; the catch reports
                        // this before anything is written.
                        Fields = record.Split('\t');
                        // The separator chosen for one line is never reset and carries over to the
                        // following lines.
                        if (Fields[1].IndexOf(s) == -1)
                        {
                            if (Fields[1].IndexOf("/") > -1)
                            {
                                s = "/";
                            }
                            else if (Fields[1].IndexOf(@"\") > -1)
                            {
                                s = @"\";
                            }
                        }
                        sFileName = Fields[1].Substring(Fields[1].LastIndexOf(s) + 1);
                        if (File.Exists(h.XSLTPath() + sFileName))
                        {
                            Fields[1] = h.XSLTPath() + sFileName;
                        }
                        sNewLine = string.Join("\t", Fields) + "\r\n";
                        sNewFile = sNewFile + sNewLine;
                    }
                }
                sr.Close();
                StreamWriter sw = new StreamWriter(h.ConfigPath() + "function_list.dat", false);
                sw.Write(sNewFile);
                sw.Close();

            }
            catch (Exception ex)
            {
                h.MessageBox(clsGlobal.global_main_window_object, ex.ToString(), "", false, false);
            }
        }



        /// <summary>
        /// Same rewrite as FixXSLTPaths, applied to the third field of each line in harvester.txt.
        /// </summary>
        void FixHarvesterPaths()
        {
            StreamReader sr;
            helpers h = new helpers();

            try
            {
                string record;
                string[] Fields;
                string sNewFile = "";
                string sNewLine = "";
                string sFileName = "";
                string s = System.IO.Path.DirectorySeparatorChar.ToString();
                sr = new StreamReader(h.ConfigPath() + "harvester.txt");
                while (sr.Peek() > -1)
                {
                    record = sr.ReadLine();
                    if (record.Trim().Length > 0)
                    {
                        Fields = record.Split('\t');
                        if (Fields[2].IndexOf(s) == -1)
                        {
                            if (Fields[2].IndexOf("/") > -1)
                            {
                                s = "/";
                            }
                            else if (Fields[2].IndexOf(@"\") > -1)
                            {
                                s = @"\";
                            }
                        }
                        sFileName = Fields[2].Substring(Fields[2].LastIndexOf(s) + 1);
                        if (File.Exists(h.XSLTPath() + sFileName))
                        {
                            Fields[2] = h.XSLTPath() + sFileName;
                        }
                        sNewLine = string.Join("\t", Fields) + "\r\n";
                        sNewFile = sNewFile + sNewLine;
                    }
                }
                sr.Close();
                StreamWriter sw = new StreamWriter(h.ConfigPath() + "harvester.txt", false);
                sw.Write(sNewFile);
                sw.Close();

            }
            catch (Exception ex)
            {
                h.MessageBox(clsGlobal.global_main_window_object, ex.ToString(), "", false, false);
            }
        }

        /// <summary>
        /// Rewrites _macros.txt and then _tasks.txt in the task data folder. The second field of
        /// each non-blank line becomes the task folder plus its file name, with no existence check,
        /// and each line ends with Environment.NewLine.
        /// </summary>
        void FixMacrosPaths()
        {
            StreamReader sr;
            helpers h = new helpers();

            try
            {
                string record;
                string[] Fields;
                string sNewFile = "";
                string sNewLine = "";
                string sFileName = "";
                // sep is detected as in FixConfigPaths and is not reset between the two files, so
                // a separator found in _macros.txt carries into _tasks.txt.
                string sep = System.IO.Path.DirectorySeparatorChar.ToString();
                sr = new StreamReader(h.TaskDataPath(false) + "_macros.txt");
                while (sr.Peek() > -1)
                {
                    record = sr.ReadLine();
                    if (record.Trim().Length > 0)
                    {
                        Fields = record.Split('\t');
                        if (Fields[1].IndexOf(sep) == -1)
                        {
                            if (Fields[1].IndexOf("/") > -1)
                            {
                                sep = "/";
                            }
                            else if (Fields[1].IndexOf(@"\") > -1)
                            {
                                sep = @"\";
                            }
                        }

                        sFileName = Fields[1].Substring(Fields[1].LastIndexOf(sep) + 1);
                        Fields[1] = h.TaskDataPath(false) + sFileName;
                        sNewLine = string.Join("\t", Fields);
                        sNewFile = sNewFile + sNewLine + Environment.NewLine;
                    }
                }
                sr.Close();
                StreamWriter sw = new StreamWriter(h.TaskDataPath(false) + "_macros.txt", false);
                sw.Write(sNewFile);
                sw.Close();

                // An error while handling _macros.txt lands in the catch, leaving _tasks.txt
                // unchanged.
                sNewFile = "";
                sr = new StreamReader(h.TaskDataPath(false) + "_tasks.txt");
                while(sr.Peek() > -1)
                {
                    record = sr.ReadLine();
                    if (record.Trim().Length > 0)
                    {
                        Fields = record.Split('\t');

                        if (Fields[1].IndexOf(sep) == -1)
                        {
                            if (Fields[1].IndexOf("/") > -1)
                            {
                                sep = "/";
                            }
                            else if (Fields[1].IndexOf(@"\") > -1)
                            {
                                sep = @"\";
                            }
                        }

                        sFileName = Fields[1].Substring(Fields[1].LastIndexOf(sep) + 1);

                        Fields[1] = h.TaskDataPath(false) + sFileName;
                        sNewLine = string.Join("\t", Fields);
                        sNewFile = sNewFile + sNewLine + Environment.NewLine;
                    }
                }
                sr.Close();

                StreamWriter sw1 = new StreamWriter(h.TaskDataPath(false) + "_tasks.txt", false);
                sw1.Write(sNewFile);
                sw1.Close();
                    
            }
            catch (Exception ex)
            {
                h.MessageBox(clsGlobal.global_main_window_object, ex.ToString(), "", false, false);
            }
        }
        //Strongly typed window accessor
		public new frmStartupWizard Window
		{
			// The cast throws InvalidCastException if the loaded window is not a frmStartupWizard.
			get
			{
				return (frmStartupWizard)base.Window;
			}
		}

		[Outlet]
		AppKit.NSButton ckUnicodeNormalization { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbFont { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbFontSize { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbMARCFormat { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbXMLEngine { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdMigrateData { get; set; }

		[Outlet]
		AppKit.NSComboBox cmdRecordEncoding { get; set; }

		[Outlet]
		AppKit.NSButton cmdSetupProgram { get; set; }

		[Outlet]
		AppKit.NSButton cmdUseDefault { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and clears its reference, so repeated calls do nothing
		/// further.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (ckUnicodeNormalization != null)
			{
				ckUnicodeNormalization.Dispose();
				ckUnicodeNormalization = null;
			}

			if (cmbFont != null)
			{
				cmbFont.Dispose();
				cmbFont = null;
			}

			if (cmbFontSize != null)
			{
				cmbFontSize.Dispose();
				cmbFontSize = null;
			}

			if (cmbMARCFormat != null)
			{
				cmbMARCFormat.Dispose();
				cmbMARCFormat = null;
			}

			if (cmbXMLEngine != null)
			{
				cmbXMLEngine.Dispose();
				cmbXMLEngine = null;
			}

			if (cmdClose != null)
			{
				cmdClose.Dispose();
				cmdClose = null;
			}

			if (cmdMigrateData != null)
			{
				cmdMigrateData.Dispose();
				cmdMigrateData = null;
			}

			if (cmdRecordEncoding != null)
			{
				cmdRecordEncoding.Dispose();
				cmdRecordEncoding = null;
			}

			if (cmdSetupProgram != null)
			{
				cmdSetupProgram.Dispose();
				cmdSetupProgram = null;
			}

			if (cmdUseDefault != null)
			{
				cmdUseDefault.Dispose();
				cmdUseDefault = null;
			}
		}
	}
}
