/*
 * Serves as the Cocoa application delegate for the app. At launch it creates the main window
 * controller, publishes it through clsGlobal and the static MarcEdit_Global property, and
 * subscribes every shared menu item to a handler. Most handlers create a fresh helpers instance
 * and do one of three things: open a controller's window over the main window, launch a path or
 * web page with Process.Start, or edit configuration files through cxmlini and plain file I/O.
 * Settings import extracts an archive, copies known folders into place, and then calls
 * FixConfigPaths and FixMacrosPaths to rebase the stored paths. The handlers rely on
 * DidFinishLaunching having set the shared main window references first.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using Foundation;
using AppKit;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml;

using koha_api;

namespace Mac_MarcEdit
{
	/// <summary>
	/// The Register attribute exposes the class to the Objective-C runtime under the name
	/// AppDelegate, which is how the main interface file binds this type as delegate and connects
	/// its outlets.
	/// </summary>
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		/// <summary>
		/// Assigned once in DidFinishLaunching and kept for the life of the delegate; the
		/// Preferences and About windows use it directly as their parent.
		/// </summary>
		MainWindowController mainWindowController;

		/// <summary>
		/// Static handle to the main window, set in DidFinishLaunching;
		/// ApplicationShouldHandleReopen and the Start menu handler read it and assume it is
		/// already set.
		/// </summary>
		public static MainWindow MarcEdit_Global { get; set; }

		public AppDelegate()
		{
		}

        /// <summary>
        /// Downloads the rules file and replaces the local copy only when two conditions hold: the
        /// downloaded text does not start with "error" in any case, and its character count differs
        /// from the local file's byte length. Equal lengths count as no change, and nothing is
        /// shown in that case.
        /// </summary>
        private void MnuSharedUpdateLinkedDataRulesFile_Activated(object sender, EventArgs e)
        {
            Mac_MarcEdit.helpers h = new Mac_MarcEdit.helpers();
            // The second argument to ServiceURL is passed as the default address, and GetURL's
            // result is treated as text: either the file content or an error message.
            string link_data = h.GetURL(h.ServiceURL("linked_data_rules_url", "http://marcedit.example/software/linked_data_profile.xml"));
            FileInfo fi = new FileInfo(h.ConfigPath() + "linked_data_profile.xml");

            if (!link_data.ToLower().StartsWith("error") && fi.Length != link_data.Length)
            {
                try { 
                    // The current rules are copied to .bak first, overwriting any earlier backup,
                    // so the previous version still exists on disk if the write below fails.
                    File.Copy(h.ConfigPath() + "linked_data_profile.xml", h.ConfigPath() + "linked_data_profile.bak", true);
                    // Written as UTF-8 without a byte order mark; passing false for append
                    // truncates the existing file before writing.
                    StreamWriter sw = new StreamWriter(h.ConfigPath() + "linked_data_profile.xml", false, new System.Text.UTF8Encoding(false));
                    sw.Write(link_data);
                    sw.Close();
                    h.MessageBox(clsGlobal.global_main_window_object, "Linked Data Rules file has been updated.", "", false, false);
                }
                catch
                {
                    // Any exception from the backup copy, the open or the write lands here, so
                    // this message replaces the success message on failure.
                    h.MessageBox(clsGlobal.global_main_window_object, "Linked Data Rules file appears to be up to date.", "", false, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Opens the plugin manager window centered, owned by the shared main window controller.
        /// </summary>
        private void MnuSharedPluginManager_Activated(object sender, EventArgs e)
        {
            Mac_MarcEdit.helpers h = new Mac_MarcEdit.helpers();
            frmPluginManagerController pm = new frmPluginManagerController();
            pm.Window.Center();
            pm.ShowWindow(Mac_MarcEdit.clsGlobal.global_main_window_object);
        }

        /// <summary>
        /// Opens a fixed help page through the operating system's default handler for web
        /// addresses.
        /// </summary>
        private void MnuSharedAddNewEndpoints_Activated(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://marcedit.example/editing-marcedits-linked-data-rules-file");
        }

        /// <summary>
        /// Hands the rules file path to Process.Start so the system opens it with whatever
        /// application is associated with XML. If launching throws, only an explanatory message is
        /// shown.
        /// </summary>
        private void MnuSharedEditLinkedDataRules_Activated(object sender, EventArgs e)
        {
            Mac_MarcEdit.helpers h = new Mac_MarcEdit.helpers();
            try
            {
                System.Diagnostics.Process.Start(h.ConfigPath() + "linked_data_profile.xml");
            }
            catch
            {
                h.MessageBox(clsGlobal.global_main_window_object,
                   "The Operating System is unable to determine the default program for working with XML data.  The path to the linked data rules file has been copied to the clipboard.  Please find your default application for editing XML data files, and navigate to the path.",
                   "", false, false);
            }
        }

        /// <summary>
        /// Runs before any window is created, so an appearance set here applies to every window
        /// made afterwards. Only a dark interface style in the global user defaults, compared
        /// case-insensitively, triggers the switch to the light Aqua appearance. Any exception is
        /// swallowed so that launching continues with the system appearance.
        /// </summary>
        public override void WillFinishLaunching(NSNotification notification)
        {
            /*
             * Note:  Because MarcEdit has some any built in color assumptions (color profiles and icons), we need to check
             * for macOS Mojave and greater to determine whether or not MarcEdit should over-ride the user prefences, and just
             * always set the appearance to aqua (light), otherwise we have to design for dark mode, which is not currently 
             * something we can do.
             * 
             * This is the fastest way to do this and ensure that things look correct.
             */

            try { 
                if (System.Environment.OSVersion.Version.Major >= 18)
                {
                    helpers h = new helpers();
                    // StringForKey returns null when the key is absent, so the IsNullOrEmpty check
                    // guards the ToLower call below.
                    var interfaceStyle = Foundation.NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle");
                    if (!String.IsNullOrEmpty(interfaceStyle) && interfaceStyle.ToLower() == "dark")
                    {
                        NSApplication.SharedApplication.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameAqua));
                    }
                }
            }
            catch
            {
            }

            
        }

		/// <summary>
		/// Creates the main window controller, registers it in clsGlobal, brings its window to the
		/// front, and then attaches the menu handlers. The controller must be stored globally
		/// before any handler runs, because nearly all of them parent their dialogs on that object.
		/// The cast requires the controller's window to be a MainWindow; otherwise it throws
		/// InvalidCastException.
		/// </summary>
		public override void DidFinishLaunching (NSNotification notification)
		{
			mainWindowController = new MainWindowController ();
			clsGlobal.global_main_window_object = mainWindowController;
			mainWindowController.Window.MakeKeyAndOrderFront (this);
			AppDelegate.MarcEdit_Global = (MainWindow) mainWindowController.Window;
			// Outlets are already connected by the time this runs, so each menu item can be
			// subscribed directly; each one is subscribed exactly once, here.
			mnuSharedStartMarcEdit.Activated += MnuSharedStartMarcEdit_Activated;
			mnuSharedAboutMarcEdit.Activated += MnuSharedAboutMarcEdit_Activated;
			mnuSharedStartPreferences.Activated += MnuSharedStartPreferences_Activated;
			mnuSharedAboutPrivolin.Activated += MnuSharedAboutPrivolin_Activated;
			mnuSharedHelpReportError.Activated += MnuSharedHelpReportError_Activated;
			mnuSharedHelpMarcEditHelp.Activated += MnuSharedHelpMarcEditHelp_Activated;
			mnuSharedHelpApplicationData.Activated += MnuSharedHelpApplicationData_Activated;
			mnuSharedXSLTData.Activated += MnuSharedXSLTData_Activated;
			mnuSharedEditLinkedDataRules.Activated += MnuSharedEditLinkedDataRules_Activated;
			mnuSharedAddNewEndpoints.Activated += MnuSharedAddNewEndpoints_Activated;
			mnuSharedUpdateLinkedDataRulesFile.Activated += MnuSharedUpdateLinkedDataRulesFile_Activated;
			mnuSharedLinkedDataService.Activated += MnuSharedLinkedDataService_Activated;
			mnuSharedPluginManager.Activated += MnuSharedPluginManager_Activated;

			// These handlers cover settings export and import, integration export and import, temp
			// cleanup, config reset and backup restore.
			mnuShareMainExport.Activated += MnuShareMainExport_Activated;
			mnuSharedMainImportSettings.Activated += MnuSharedMainImportSettings_Activated;
			mnuSharedExportIntegration.Activated += MnuSharedExportIntegration_Activated;
			mnuSharedImportIntegrated.Activated += MnuSharedImportIntegrated_Activated;
			mnuSharedClearTemp.Activated += MnuSharedClearTemp_Activated;
			mnuShareResetConfigData.Activated += MnuShareResetConfigData_Activated;
            mnuHelpRestoreConfigFromBackup.Activated += MnuHelpRestoreConfigFromBackup_Activated;
		}

        /// <summary>
        /// Only opens the restore window; choosing and applying a backup is left to that
        /// controller.
        /// </summary>
        private void MnuHelpRestoreConfigFromBackup_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            frmRestoreFromBackupController rs = new frmRestoreFromBackupController();
            rs.Window.Center();
            rs.ShowWindow(clsGlobal.global_main_window_object);
        }

        /// <summary>
        /// Calls ExtractProgramSettings with true directly, with no confirmation prompt at this
        /// level.
        /// </summary>
        private void MnuShareResetConfigData_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            h.ExtractProgramSettings(true);
        }

        /// <summary>
        /// Imports an integration package in several steps. It backs up the integration and batch
        /// files, replaces the integrations and oclcapi nodes with the package's versions, and
        /// appends each service element to the batch file. A z3950 id that already names a batch
        /// service is swapped for the next free id. The same mapping is applied only to service
        /// elements read after it, so the package must list integrations before its services for
        /// the renumbering to reach them.
        /// </summary>
        private void MnuSharedImportIntegrated_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string local_path = "";
            // Documents is passed as the default value for the stored "open" folder used to seed
            // the dialog.
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ref local_path);
            string filename = h.OpenDialog(clsGlobal.global_main_window_object, "Integration Profile Package", local_path, new string[] { "xml", "*.*" }, true);
            if (String.IsNullOrEmpty(filename))
                return;

            if (!File.Exists(filename))
            {
                h.MessageBox(clsGlobal.global_main_window_object, "Import package does not appear to exist.", "", false, false);
                return;                
            }

            // The whole package is read into memory as UTF-8, and that string is then handed to
            // the reader as XML text rather than as a path.
            var data = File.ReadAllText(filename, new System.Text.UTF8Encoding(false));
            XmlTextReader xt;
            // Maps each clashing incoming z3950 id to the id assigned in its place. For example,
            // if id 5 is taken and 12 is the next free id, the entry is "5" -> "12".
            Dictionary<string, string> idmap = new Dictionary<string, string>();

            //Simple copy
            string oclc_config = "";
            string z_service = "";

            try
            {
                // Backups are attempted before any change is made. A failed copy is ignored, so
                // the import goes ahead even without a backup.
                File.Copy(h.IntegrationConfigPath(), h.NextAvailableFilename(h.IntegrationConfigPath() + ".bak"), true);
                File.Copy(h.MEBatchPath(), h.NextAvailableFilename(h.MEBatchPath() + ".bak"), true);
            }
            catch { }
            
            //Not a valid config file
            try 
            { 
                // With XmlNodeType.Document the constructor treats data as XML content, not as a
                // URL. Clearing XmlResolver stops external DTDs and entities from being fetched.
                xt = new XmlTextReader(data, XmlNodeType.Document, null);
                xt.XmlResolver = null;
            }
            catch (Exception ex)
            {
                h.MessageBox(clsGlobal.global_main_window_object, "Error Processing Config file.  If this continues, please review the xml file for errors.", "", false, false);
                return;
            }

            try
            {
                // ReadOuterXml consumes a whole element and leaves the reader after it, so
                // children of integrations, oclcapi and service are never visited by this outer
                // loop.
                while (xt.Read())
                {
                    if (xt.NodeType == XmlNodeType.Element)
                    {
                        var local_name = xt.LocalName;
                        if (xt.LocalName == "integrations")
                        {
                            string integrations_data = xt.ReadOuterXml();
                            // Deleting and then appending replaces the whole integrations node.
                            // The loop below then saves each ils key again, which is where
                            // remapped ids get written.
                            cxmlini.DeleteConfigNode(h.IntegrationConfigPath(), "integrations");
                            cxmlini.AppendNode(h.IntegrationConfigPath(), "/appsettings", integrations_data);

                            // A second reader walks the copied fragment; XmlNodeType.Element makes
                            // it parse the string as element content.
                            XmlTextReader xti = new XmlTextReader(integrations_data, XmlNodeType.Element, null);
                            xti.XmlResolver = null;
                            while (xti.Read())
                            {
                                var node_name = xti.LocalName;
                                // Only keys starting with "ils" are re-saved, and ils_service is
                                // skipped. ReadInnerXml returns the element's text and moves past
                                // its end tag, so end tags are not revisited.
                                if (node_name.StartsWith("ils") && node_name != "ils_service")
                                {
                                    var node_value = xti.ReadInnerXml();
                                    // The lookup asks whether the batch file already has
                                    // service[@id='value']. If it does, the next available id is
                                    // taken and recorded. A repeated clashing value makes
                                    // idmap.Add throw, and the empty outer catch then ends the
                                    // whole loop.
                                    if (node_name.EndsWith("z3950_id") && cxmlini.BatchIdExists(h.MEBatchPath(), "service[@id='" + node_value + "']"))
                                    {
                                        int id = cxmlini.BatchGetNextAvailableId(h.MEBatchPath(), false);
                                        idmap.Add(node_value, id.ToString());
                                        node_value = id.ToString();
                                    }

                                    cxmlini.SaveSettings(h.IntegrationConfigPath(), "integrations", node_name, node_value);
                                }
                            }
                        }
                        else if (xt.LocalName == "oclcapi")
                        {
                            // oclcapi is replaced wholesale with the same delete-then-append
                            // pattern, with no per-key processing.
                            oclc_config = xt.ReadOuterXml();
                            cxmlini.DeleteConfigNode(h.IntegrationConfigPath(), "oclcapi");
                            cxmlini.AppendNode(h.IntegrationConfigPath(), "/appsettings", oclc_config);
                        }
                        else if (xt.LocalName == "service")
                        {
                            //Check and see if a service profile already exists with this name...
                            var z_name = xt.GetAttribute("id");
                            
                            //These just need to dump into the current config file...
                            z_service = xt.ReadOuterXml();
                            // Every double-quoted occurrence of the old id in the element text is
                            // swapped. For example, with the mapping "5" -> "12", id="5" becomes
                            // id="12".
                            if (idmap.ContainsKey(z_name))
                            {
                                z_service = z_service.Replace("\"" + z_name + "\"", "\"" + idmap[z_name] + "\"");
                            }

                            // Services are appended rather than merged, and a service whose id did
                            // not clash keeps its original id.
                            cxmlini.AppendNode(h.MEBatchPath(), "/mebatch_db", z_service);                            
                        }
                    }
                }
                xt.Close();
            }
            catch {}

            // Reached whether or not the loop above threw, because that catch is empty.
            h.MessageBox(clsGlobal.global_main_window_object, "Import has completed.", "", false, false);
        }

        /// <summary>
        /// Opens the integration settings window centered over the main window.
        /// </summary>
        private void MnuSharedExportIntegration_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            frmIntegratedSettingsController iset = new frmIntegratedSettingsController();
            iset.Window.Center();
            iset.ShowWindow(clsGlobal.global_main_window_object);
        }

        /// <summary>
        /// Lists the temp folder before asking for confirmation. After confirmation it deletes each
        /// file whose full path contains "marc" or ends in .tmp, and shows progress in a status
        /// window. Subfolders are left alone because only GetFiles is used.
        /// </summary>
        private void MnuSharedClearTemp_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string folder = h.GetTempPath();
            string[] files = Directory.GetFiles(folder);
            if (h.MessageBox(clsGlobal.global_main_window_object,
                 "Are you sure you want to remove MarcEdit's temporary files from \n" + folder + "?  \n" + "This cannot be undone.",
                 "Temporary File Cleanup",
                  true,
                  true))
            {
                frmStatusController fds = new frmStatusController();
                fds.Window.Center();
                fds.ShowWindow(clsGlobal.global_main_window_object);
                fds.SetStatus("Cleaning files...please wait.");
                // DoEvents lets the status window repaint while the deletion loop runs on the
                // calling thread.
                h.DoEvents();
                int i = 0;
                foreach (string s in files)
                {
                    try
                    {
                        // The test is case-sensitive, so "MARC" does not match. A file that fails
                        // to delete is skipped and not counted in the status message.
                        if (s.IndexOf("marc") > -1 || s.EndsWith(".tmp"))
                        {
                            File.Delete(s);
                            i++;
                            fds.SetStatus("Clean files..." + i.ToString() + " deleted.");
                            h.DoEvents();
                        }
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }
                }
                
                fds.Close();
            }
            
        }

        /// <summary>
        /// Passes the static main window to PingLinkedDataServers.
        /// </summary>
        private void MnuSharedLinkedDataService_Activated(object sender, EventArgs e)
        {
            Mac_MarcEdit.helpers h = new Mac_MarcEdit.helpers();
            h.PingLinkedDataServers(AppDelegate.MarcEdit_Global);
        }

        /// <summary>
        /// Process.Start on a folder path opens it in the system file browser.
        /// </summary>
        private void MnuSharedXSLTData_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            System.Diagnostics.Process.Start(h.XSLTPath());
        }

        /// <summary>
        /// Opens the user data folder in the system file browser.
        /// </summary>
        private void MnuSharedHelpApplicationData_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            System.Diagnostics.Process.Start(h.UserDataPath());
        }

        /// <summary>
        /// Opens a fixed help page through the system's default web handler.
        /// </summary>
        private void MnuSharedHelpMarcEditHelp_Activated(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://marcedit.example/help");
        }

        /// <summary>
        /// Opens a fixed error report page through the system's default web handler.
        /// </summary>
        private void MnuSharedHelpReportError_Activated(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://marcedit.example/bug-report");
        }

        /// <summary>
        /// Opens a fixed informational page through the system's default web handler.
        /// </summary>
        private void MnuSharedAboutPrivolin_Activated(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://marcedit.example/about-the-author");
        }

        /// <summary>
        /// Opens the export settings window centered over the main window.
        /// </summary>
        private void MnuShareMainExport_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            Mac_MarcEdit.frmExportSettingsController export_settings = new frmExportSettingsController();
            export_settings.Window.Center();
            export_settings.ShowWindow(Mac_MarcEdit.clsGlobal.global_main_window_object);
        }

        /// <summary>
        /// Imports a settings archive. It extracts the archive into a fixed temp folder, copies the
        /// configs, xslt, template and macros folders into their live locations, deletes the temp
        /// folder, and then rewrites the stored paths. Any other top-level folder in the archive is
        /// ignored.
        /// </summary>
        private void MnuSharedMainImportSettings_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string filename;
            filename = h.OpenDialog(clsGlobal.global_main_window_object, "Open Export File", "", new string[] { "export", "*.*" }, true);
            // An empty filename skips the whole import.
            if (filename != "")
            {
                FastZip fz = new FastZip();
                
                string tmppath = Path.GetTempPath();
                if (!tmppath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    tmppath += Path.DirectorySeparatorChar.ToString();
                try
                {
                    // The folder is wiped and recreated so files from an earlier import cannot be
                    // copied again. Failures here are ignored, and extraction is still attempted.
                    tmppath = tmppath + "meconfig_export_temp" + Path.DirectorySeparatorChar.ToString();
                    if (!Directory.Exists(tmppath))
                    {
                        Directory.CreateDirectory(tmppath);
                    }
                    else
                    {
                        Directory.Delete(tmppath, true);
                        Directory.CreateDirectory(tmppath);
                    }
                }
                catch
                {
                }

                try
                {

                    // An empty file filter is passed. A corrupt or non-zip file throws here and
                    // aborts before anything is copied.
                    fz.ExtractZip(filename, tmppath, "");
                }
                catch
                {
                    h.MessageBox(clsGlobal.global_main_window_object, "Unable to import export file.  Please ensure that this file is in the correct format.", "", false, false);
                    return;
                }
               
                string[] folders = Directory.GetDirectories(tmppath);

                foreach(string s in folders)
                {
                    DirectoryInfo di = new DirectoryInfo(s);
                    // Folder names are compared exactly, so a differently cased folder is skipped.
                    if (di.Name == "configs")
                    {
                        //copy files to the configs folder
                        h.CopyFolder(s, h.ConfigPath(), true);
                    }
                    else if (di.Name == "xslt")
                    {
                        //copy files to the xslt folder
                        try { 
                            // Only the xslt copy is guarded; an exception from the other copies
                            // propagates out of this handler.
                            h.CopyFolder(s, h.XSLTPath(), true);
                        }
                        catch { }
                    }
                    else if (di.Name == "template")
                    {
                        // The template folder is recreated under UserDataPath with the same name.
                        h.CopyFolder(s, h.UserDataPath() + di.Name, true);
                    }
                    else if (di.Name == "macros")
                    {
                        // Macros go to the task data folder, whose list files FixMacrosPaths
                        // rewrites next.
                        h.CopyFolder(s, h.TaskDataPath(false), true);
                    }
                }

                try
                {
                    // A cleanup failure shows the exception text, but the import still goes on to
                    // path fixing.
                    Directory.Delete(tmppath, true);
                }
                catch (Exception ex)
                {
                    h.MessageBox(clsGlobal.global_main_window_object, ex.ToString(), "", false, false);
                }

                // Path fixing must come after the copies, since it rewrites the settings and list
                // files that were just put in place.
                FixConfigPaths();
                FixMacrosPaths();
                h.MessageBox(clsGlobal.global_main_window_object, "Your settings have been imported.", "", false, false);
            }
        }

        /// <summary>
        /// Rebases paths in the main XML settings onto this machine's folders. Each stored path is
        /// cut to its file name and joined to UserDataPath, XSLTPath or ConfigPath, while open,
        /// save and recent entries and all window size and position values are cleared. The
        /// separator used for cutting is chosen once, from the mebrowser local value, and reused
        /// for every later key.
        /// </summary>
        private void FixConfigPaths()
        {
            //Update the config file
            helpers h = new helpers();
            string val = "";
            string new_val = "";
            string directory_char = System.IO.Path.DirectorySeparatorChar.ToString();

            cxmlini.GetSettings(h.XMLPath(), "mebrowser", "local", "", ref val);
            // A value without the native separator may come from another platform, so "/" or "\\"
            // is picked from its content. For example, "C:\\data\\c_tut.dat" on macOS selects
            // "\\".
            if (val.IndexOf(directory_char) == -1)
            {
                if (val.IndexOf("/") > -1)
                    directory_char = "/";
                else if (val.IndexOf("\\") > -1)
                    directory_char = "\\";
            }

            try
            {
                // LastIndexOf returns -1 when there is no separator, so adding 1 gives 0 and the
                // whole value is kept. For example, "/old/template/base.mrk" gives "base.mrk".
                new_val = val.Substring(val.LastIndexOf(directory_char) + 1);
                // mebrowser local is set to the fixed c_tut.dat file under the configs folder,
                // independent of the name cut above.
                cxmlini.SaveSettings(h.XMLPath(), "mebrowser", "local", h.UserDataPath() + "configs" + Path.DirectorySeparatorChar.ToString() + "c_tut.dat");
                cxmlini.SaveSettings(h.XMLPath(), "settings", "open", "");
                cxmlini.SaveSettings(h.XMLPath(), "settings", "save", "");

                cxmlini.GetSettings(h.XMLPath(), "settings", "template", "", ref val);
                new_val = val.Substring(val.LastIndexOf(directory_char) + 1);
                // An empty template setting yields an empty name, so the saved value becomes the
                // template folder path itself.
                cxmlini.SaveSettings(h.XMLPath(), "settings", "template", h.UserDataPath() + "template" + Path.DirectorySeparatorChar.ToString() + new_val);

                cxmlini.SaveSettings(h.XMLPath(), "settings", "recentlist", "");
                cxmlini.GetSettings(h.XMLPath(), "xslt", "marcxml", "", ref val);

                new_val = val.Substring(val.LastIndexOf(directory_char) + 1);
                cxmlini.SaveSettings(h.XMLPath(), "xslt", "marcxml", h.XSLTPath() + new_val);

                cxmlini.GetSettings(h.XMLPath(), "xslt", "translations/mods/tomarc", "", ref val);
                new_val = val.Substring(val.LastIndexOf(directory_char) + 1);
                cxmlini.SaveSettings(h.XMLPath(), "xslt", "translations/mods/tomarc", h.XSLTPath() + new_val);

                cxmlini.GetSettings(h.XMLPath(), "xslt", "translations/mods/toxml", "", ref val);
                new_val = val.Substring(val.LastIndexOf(directory_char) + 1);
                cxmlini.SaveSettings(h.XMLPath(), "xslt", "translations/mods/toxml", h.XSLTPath() + new_val);

                cxmlini.GetSettings(h.XMLPath(), "MARCValidator", "Rules", "", ref val);
                new_val = val.Substring(val.LastIndexOf(directory_char) + 1);
                cxmlini.SaveSettings(h.XMLPath(), "MARCValidator", "Rules", h.ConfigPath() + new_val);

                //Reset windowMetrics...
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
                // An exception stops the remaining updates, and keys already saved keep their new
                // values.
                h.MessageBox(clsGlobal.global_main_window_object, ex.ToString(), "", false, false);
            }
        }

        /// <summary>
        /// Rewrites function_list.dat so the second tab-separated column points into XSLTPath, but
        /// only when a file with that name exists there; otherwise the line is kept unchanged. The
        /// file is rebuilt in memory and written only after every line is read. An exception
        /// therefore leaves the file untouched and shows the exception text.
        /// </summary>
        private void FixXSLTPaths()
        {
            //Update the XSLT function list...
            helpers h = new helpers();
            try
            {
                string str = "";
                string[] rslt;
                string xline = "";

                string output = "";

                string directory_char = System.IO.Path.DirectorySeparatorChar.ToString();

                System.IO.StreamReader sr = new System.IO.StreamReader(h.ConfigPath() + "function_list.dat");
                while (sr.Peek() > -1)
                {
                    str = sr.ReadLine();
                    if (str.Trim().Length > 0)
                    {
                        rslt = str.Split('\t');
                        // Once changed, the separator guess carries over to later lines.
                        if (rslt[1].IndexOf(directory_char) == -1)
                        {
                            if (rslt[1].IndexOf("/") > -1)
                                directory_char = "/";
                            else if (rslt[1].IndexOf("\\") > -1)
                                directory_char = "\\";
                        }

                        // For example, "/old/xslt/a.xsl" gives "a.xsl", which is then checked
                        // under XSLTPath.
                        xline = rslt[1].Substring(rslt[1].LastIndexOf(directory_char) + 1);
                        if (File.Exists(h.XSLTPath() + xline))
                            rslt[1] = h.XSLTPath() + xline;

                        output += (string.Join("\t", rslt) + Environment.NewLine);
                    }
                }
                sr.Close();

                System.IO.StreamWriter sw = new System.IO.StreamWriter(h.ConfigPath() + "function_list.dat", false);
                sw.Write(output);
                sw.Close();
            }
            catch (Exception ex)
            {
                h.MessageBox(clsGlobal.global_main_window_object, ex.ToString(), "", false, false);
            }

        }

        /// <summary>
        /// Same rewrite as FixXSLTPaths, applied to the third tab-separated column of
        /// harvester.txt. A line with fewer than three fields throws, and the file is left
        /// unwritten.
        /// </summary>
        private void FixHarvesterPaths()
        {
            helpers h = new helpers();
            try
            {
                string str = "";
                string[] rslt;
                string xline = "";

                string output = "";

                string directory_char = System.IO.Path.DirectorySeparatorChar.ToString();

                System.IO.StreamReader sr = new System.IO.StreamReader(h.ConfigPath() + "harvester.txt");
                while (sr.Peek() > -1)
                {
                    str = sr.ReadLine();
                    if (str.Trim().Length > 0)
                    {
                        rslt = str.Split('\t');
                        if (rslt[2].IndexOf(directory_char) == -1)
                        {
                            if (rslt[2].IndexOf("/") > -1)
                                directory_char = "/";
                            else if (rslt[2].IndexOf("\\") > -1)
                                directory_char = "\\";
                        }
                        // The name is rebased only if that file exists under XSLTPath; otherwise
                        // the original path stays.
                        xline = rslt[2].Substring(rslt[2].LastIndexOf(directory_char) + 1);
                        if (File.Exists(h.XSLTPath() + xline))
                            rslt[2] = h.XSLTPath() + xline;
                        output += (string.Join("\t", rslt) + Environment.NewLine);
                    }
                }
                sr.Close();

                StreamWriter sw = new StreamWriter(h.ConfigPath() + "harvester.txt", false);
                sw.Write(output);
                sw.Close();
            }
            catch (Exception ex)
            {
                h.MessageBox(clsGlobal.global_main_window_object, ex.ToString(), "", false, false);
            }
        }

        /// <summary>
        /// Rewrites the macro and task lists so column two points into the task data folder,
        /// keeping only the file name from the stored path. Unlike the XSLT fix, there is no
        /// existence check, so every non-blank line is rebased. The macros file is written before
        /// the tasks file is read, so a failure in the tasks file leaves macros already updated.
        /// </summary>
        private void FixMacrosPaths()
        {
            helpers h = new helpers();
            try
            {

                //Macros File
                string str = "";
                string[] rslt;
                string output = "";
                string xline;
                string full_output;

                string directory_char = System.IO.Path.DirectorySeparatorChar.ToString();

                System.IO.StreamReader sr = new System.IO.StreamReader(h.TaskDataPath(false) + "_macros.txt");
                while (sr.Peek() > -1)
                {
                    str = sr.ReadLine();
                    if (str.Trim().Length > 0)
                    {
                        // A line with fewer than two tab fields throws at rslt[1], which the outer
                        // catch reports before either file is written if it occurs in macros.
                        rslt = str.Split('\t');
                        if (rslt[1].IndexOf(directory_char) == -1)
                        {
                            if (rslt[1].IndexOf("/") > -1)
                                directory_char = "/";
                            else if (rslt[1].IndexOf("\\") > -1)
                                directory_char = "\\";
                        }
                        xline = rslt[1].Substring(rslt[1].LastIndexOf(directory_char) + 1);

                        // For example, a stored "C:\\tasks\\cleanup.txt" becomes
                        // TaskDataPath(false) followed by "cleanup.txt".
                        rslt[1] = h.TaskDataPath(false) + xline;

                        full_output = (string.Join("\t", rslt));
                        output += full_output + Environment.NewLine;
                    }
                }
                sr.Close();

                System.IO.StreamWriter sw = new System.IO.StreamWriter(h.TaskDataPath(false) + "_macros.txt", false);
                sw.Write(output);
                sw.Close();

                // output is cleared so the macros lines are not written into the tasks file.
                // directory_char is not reset, so a separator chosen while reading macros also
                // applies to tasks.
                output = "";

                //Tasks File
                sr = new System.IO.StreamReader(h.TaskDataPath(false) + "_tasks.txt");
                while (sr.Peek() > -1)
                {
                    str = sr.ReadLine();
                    if (str.Trim().Length > 0)
                    {
                        rslt = str.Split('\t');
                        if (rslt[1].IndexOf(directory_char) == -1)
                        {
                            if (rslt[1].IndexOf("/") > -1)
                                directory_char = "/";
                            else if (rslt[1].IndexOf("\\") > -1)
                                directory_char = "\\";
                        }
                        xline = rslt[1].Substring(rslt[1].LastIndexOf(directory_char) + 1);
                        rslt[1] = h.TaskDataPath(false) + xline;
                        full_output = (string.Join("\t", rslt));
                        output += full_output + Environment.NewLine;
                    }
                }
                sr.Close();

                sw = new System.IO.StreamWriter(h.TaskDataPath(false) + "_tasks.txt", false);
                sw.Write(output);
                sw.Close();
            }
            catch (Exception ex)
            {
                h.MessageBox(clsGlobal.global_main_window_object, ex.ToString(), "", false, false);
            }
        }

        /// <summary>
        /// Called when the system asks the app to open a document. Names ending in mrc open in
        /// MarcToolsController, and names ending in mrk or mrk8 open in the editor. Every path
        /// returns true, including unrecognised extensions.
        /// </summary>
        public override bool OpenFile(NSApplication sender, string filename)
        {
            helpers h = new helpers();
            MarcToolsController mt;
            frmMarcEditorController fme;
            // EndsWith here is case-sensitive, so "FILE.MRC" falls through to the final return
            // without opening anything.
            if (filename.EndsWith("mrc"))
            {
                mt = new MarcToolsController();
                mt.Window.Center();
                // LoadWindow is called before SetDocument so the window and its outlets exist when
                // the document is applied.
                mt.LoadWindow();
                mt.SetDocument(filename);
                mt.ShowWindow(Mac_MarcEdit.clsGlobal.global_main_window_object);
                return true;
            }
            else if (filename.EndsWith("mrk") || filename.EndsWith("mrk8"))
            {
                fme = new frmMarcEditorController();
                fme.LoadWindow();
                // The editor receives the file before its window is shown, so the content is
                // already loaded when it appears.
                fme.LoadFile(filename, true, true, false);
                fme.Window.Center();
                fme.ShowWindow(Mac_MarcEdit.clsGlobal.global_main_window_object);
                return true;
            }
            return true;
        }

		/// <summary>
		/// Opens Preferences centered, owned by the delegate's main window controller.
		/// </summary>
		void MnuSharedStartPreferences_Activated (object sender, EventArgs e)
		{
			frmPreferencesController p = new frmPreferencesController ();
			p.Window.Center ();
			p.ShowWindow ((NSObject) mainWindowController);
		}

		/// <summary>
		/// Opens the About window centered, owned by the delegate's main window controller.
		/// </summary>
		void MnuSharedAboutMarcEdit_Activated (object sender, EventArgs e)
		{
			frmAboutController ab = new frmAboutController ();
			ab.Window.Center ();
			ab.ShowWindow ((NSObject) mainWindowController);

		}

		/// <summary>
		/// Makes the main window visible again if it was hidden; does nothing when it is already
		/// visible.
		/// </summary>
		void MnuSharedStartMarcEdit_Activated (object sender, EventArgs e)
		{
			if (AppDelegate.MarcEdit_Global.IsVisible == false)
				AppDelegate.MarcEdit_Global.IsVisible = true;
		}

		/// <summary>
		/// Handles a click on the app's Dock icon. If the main window is hidden it is shown and
		/// true is returned; if it is already visible, false is returned.
		/// </summary>
		public override bool ApplicationShouldHandleReopen (NSApplication sender, bool hasVisibleWindows)
		{
			if (MarcEdit_Global.IsVisible == false)
			{
				MarcEdit_Global.IsVisible = true;
				return true;
			}
			return false;

		}

		/// <summary>
		/// Menu item outlets are connected from the interface file at load time, and
		/// DidFinishLaunching subscribes to each one's Activated event.
		/// </summary>
		[Outlet]
		NSMenuItem mnuHelpRestoreConfigFromBackup { get; set; }

		[Outlet]
		NSMenuItem mnuSharedAboutMarcEdit { get; set; }

		[Outlet]
		NSMenuItem mnuSharedAboutPrivolin { get; set; }

		[Outlet]
		NSMenuItem mnuSharedAddNewEndpoints { get; set; }

		[Outlet]
		NSMenuItem mnuSharedClearTemp { get; set; }

		[Outlet]
		NSMenuItem mnuSharedEditLinkedDataRules { get; set; }

		[Outlet]
		NSMenuItem mnuSharedExportIntegration { get; set; }

		[Outlet]
		NSMenuItem mnuSharedHelpApplicationData { get; set; }

		[Outlet]
		NSMenuItem mnuSharedHelpMarcEditHelp { get; set; }

		[Outlet]
		NSMenuItem mnuSharedHelpReportError { get; set; }

		[Outlet]
		NSMenuItem mnuSharedImportIntegrated { get; set; }

		[Outlet]
		NSMenuItem mnuSharedLinkedDataService { get; set; }

		[Outlet]
		NSMenuItem mnuSharedMainImportSettings { get; set; }

		[Outlet]
		NSMenuItem mnuSharedPluginManager { get; set; }

		[Outlet]
		NSMenuItem mnuSharedStartMarcEdit { get; set; }

		[Outlet]
		NSMenuItem mnuSharedStartPreferences { get; set; }

		[Outlet]
		NSMenuItem mnuSharedUpdateLinkedDataRulesFile { get; set; }

		[Outlet]
		NSMenuItem mnuSharedXSLTData { get; set; }

		[Outlet]
		NSMenuItem mnuShareMainExport { get; set; }

		[Outlet]
		NSMenuItem mnuShareResetConfigData { get; set; }

		/// <summary>
		/// Disposes each outlet's native wrapper and nulls its property; the null checks make a
		/// repeated call harmless.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (mnuHelpRestoreConfigFromBackup != null) {
				mnuHelpRestoreConfigFromBackup.Dispose ();
				mnuHelpRestoreConfigFromBackup = null;
			}

			if (mnuSharedAboutMarcEdit != null) {
				mnuSharedAboutMarcEdit.Dispose ();
				mnuSharedAboutMarcEdit = null;
			}

			if (mnuSharedAboutPrivolin != null) {
				mnuSharedAboutPrivolin.Dispose ();
				mnuSharedAboutPrivolin = null;
			}

			if (mnuSharedAddNewEndpoints != null) {
				mnuSharedAddNewEndpoints.Dispose ();
				mnuSharedAddNewEndpoints = null;
			}

			if (mnuSharedClearTemp != null) {
				mnuSharedClearTemp.Dispose ();
				mnuSharedClearTemp = null;
			}

			if (mnuSharedEditLinkedDataRules != null) {
				mnuSharedEditLinkedDataRules.Dispose ();
				mnuSharedEditLinkedDataRules = null;
			}

			if (mnuSharedExportIntegration != null) {
				mnuSharedExportIntegration.Dispose ();
				mnuSharedExportIntegration = null;
			}

			if (mnuSharedHelpApplicationData != null) {
				mnuSharedHelpApplicationData.Dispose ();
				mnuSharedHelpApplicationData = null;
			}

			if (mnuSharedHelpMarcEditHelp != null) {
				mnuSharedHelpMarcEditHelp.Dispose ();
				mnuSharedHelpMarcEditHelp = null;
			}

			if (mnuSharedHelpReportError != null) {
				mnuSharedHelpReportError.Dispose ();
				mnuSharedHelpReportError = null;
			}

			if (mnuSharedImportIntegrated != null) {
				mnuSharedImportIntegrated.Dispose ();
				mnuSharedImportIntegrated = null;
			}

			if (mnuSharedLinkedDataService != null) {
				mnuSharedLinkedDataService.Dispose ();
				mnuSharedLinkedDataService = null;
			}

			if (mnuSharedMainImportSettings != null) {
				mnuSharedMainImportSettings.Dispose ();
				mnuSharedMainImportSettings = null;
			}

			if (mnuSharedPluginManager != null) {
				mnuSharedPluginManager.Dispose ();
				mnuSharedPluginManager = null;
			}

			if (mnuSharedStartMarcEdit != null) {
				mnuSharedStartMarcEdit.Dispose ();
				mnuSharedStartMarcEdit = null;
			}

			if (mnuSharedStartPreferences != null) {
				mnuSharedStartPreferences.Dispose ();
				mnuSharedStartPreferences = null;
			}

			if (mnuSharedUpdateLinkedDataRulesFile != null) {
				mnuSharedUpdateLinkedDataRulesFile.Dispose ();
				mnuSharedUpdateLinkedDataRulesFile = null;
			}

			if (mnuSharedXSLTData != null) {
				mnuSharedXSLTData.Dispose ();
				mnuSharedXSLTData = null;
			}

			if (mnuShareMainExport != null) {
				mnuShareMainExport.Dispose ();
				mnuShareMainExport = null;
			}

			if (mnuShareResetConfigData != null) {
				mnuShareResetConfigData.Dispose ();
				mnuShareResetConfigData = null;
			}
		}
	}
}
