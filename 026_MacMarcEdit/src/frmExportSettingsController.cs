/*
 * Exports the user's settings folders as one zip archive. On Export the destination is either the
 * preset pSaveFile or a path picked in a save dialog. Helpers resolve four data folders, which are
 * read from a "marcedit" folder instead of "marcedit3" when MigrateData is set. Each checked
 * folder is copied into a freshly emptied temp staging folder, which is zipped to a temp file and
 * moved onto the destination. Callers set pSaveFile, MigrateData and isModal before showing the
 * window; isModal decides whether closing also ends the modal session.
 */
using System;
using AppKit;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmExportSettingsController")]
	public class frmExportSettingsController : NSWindowController
	{
        /// <summary>
        /// When non-empty, export writes to this path without showing the save dialog.
        /// </summary>
        internal string pSaveFile;
        internal bool pMigrate;
        /// <summary>
        /// Set true when the window is run modally, so both the Close and the successful Export
        /// paths call StopModal before Close.
        /// </summary>
        internal bool isModal = false;

        /// <summary>
        /// When true, the folder paths have "marcedit3" replaced by "marcedit" and the success
        /// message is not shown.
        /// </summary>
        public bool MigrateData
        {
            get { return pMigrate; }
            set { pMigrate = value; }
        }

        public frmExportSettingsController(IntPtr handle) : base(handle)
		{
		}
		
		[Export("initWithCoder:")]
		public frmExportSettingsController(NSCoder coder) : base(coder)
		{
		}
		
		/// <summary>
		/// Loads the window from the nib named "frmExportSettings".
		/// </summary>
		public frmExportSettingsController() : base("frmExportSettings")
		{
		}
		
		public override void AwakeFromNib()
		{
            helpers h = new helpers();
            base.AwakeFromNib();
            Window.BackgroundColor = NSColor.White;
            cmdClose.Activated += CmdClose_Activated;
            cmdExport.Activated += CmdExport_Activated;
            // Runs after the outlets are wired and the handlers attached.
            h.SizeLabels(this.Window, null);

            
		}

        void CmdClose_Activated(object sender, EventArgs e)
        {
            if (isModal == true)
            {
                NSApplication.SharedApplication.StopModal();
                Close();
            }
            else
            {
                Close();
            }
        }

        void CmdExport_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string sfile = "";
            if (String.IsNullOrEmpty(pSaveFile))
            {
                // The dialog offers the "export" and "zip" extensions.
                sfile = h.SaveDialog(Window, "Select Save File", "", new string[2] { "export", "zip" });
            } 
            else
            {
                sfile = pSaveFile;
            }

            // A blank or whitespace-only path ends the export before any folder or file is
            // touched.
            if (sfile.Trim().Length == 0) { return; }

            FastZip fz = new FastZip();
            string TempPath = Path.GetTempPath();
            // Guarantees a trailing separator so the folder name appended below forms a child
            // path.
            if (!(TempPath.EndsWith(Path.DirectorySeparatorChar.ToString())))
            {
                TempPath += Path.DirectorySeparatorChar.ToString();
            }

            try
            {
                string ConfigPath = h.ConfigPath();
                string XSLPath = h.XSLTPath();
                string TaskPath = h.TaskDataPath(false);
                string TemplatePath = h.UserDataPath() + "Template" + Path.DirectorySeparatorChar;

                if (this.MigrateData)
                {
                    // Replace changes every occurrence, e.g. a path ending "marcedit3/configs"
                    // becomes "marcedit/configs".
                    ConfigPath = ConfigPath.Replace("marcedit3", "marcedit");
                    XSLPath = XSLPath.Replace("marcedit3", "marcedit");
                    TaskPath = TaskPath.Replace("marcedit3", "marcedit");
                    TemplatePath = TemplatePath.Replace("marcedit3", "marcedit");
                }

                TempPath += "meconfig_export_temp" + Path.DirectorySeparatorChar;

                // An existing staging folder is deleted and recreated, so files from an earlier
                // export never end up in this archive.
                if (!(Directory.Exists(TempPath)))
                {
                    Directory.CreateDirectory(TempPath);
                }
                else 
                {
                    Directory.Delete(TempPath, true);
                    Directory.CreateDirectory(TempPath);
                }

                // Each checked box adds one subfolder to the staging area; with none checked the
                // archive holds only the empty staging folder.
                if (ckConfig.State == NSCellStateValue.On)
                {
                   h.CopyFolder(ConfigPath, TempPath + "configs", true);              
                }

                if (ckXSLT.State == NSCellStateValue.On)
                {
                   h.CopyFolder(XSLPath, TempPath + "xslt", true);
                }

                if (ckTasks.State == NSCellStateValue.On)
                {
                    h.CopyFolder(TaskPath, TempPath + "macros", true);
                }

                if (ckTemplates.State == NSCellStateValue.On)
                {
                   h.CopyFolder(TemplatePath, TempPath + "Template", true);
                }

                string tempfile = h.GenerateTempFile();
                // Zips the whole staging folder recursively with an empty file filter into a
                // separate temp file.
                fz.CreateZip(tempfile, TempPath, true, "");

				try
				{
                    // File.Move throws if the destination exists, so an existing file is removed
                    // first.
                    if (File.Exists(sfile))
                    {
                        File.Delete(sfile);
                    }

					File.Move(tempfile, sfile);
                    if (!(this.MigrateData))
                    {
                        h.MessageBox(this, "Files have been generated", "", false, false);
                    }

                    if (isModal == true)
                    {
                        NSApplication.SharedApplication.StopModal();
                        Close();
                    }
                    else
                    {
                        Close();
                    }
				}
				catch (Exception errx)
				{
                    // A failed delete or move is reported with the full exception text and the
                    // window stays open.
                    h.MessageBox(this, errx.ToString(), "", false, false);
				}
            }
            catch (Exception er)
            {
                // Failures while copying or zipping are reported the same way; the staging folder
                // is left in place.
                h.MessageBox(this, er.ToString(), "", false, false);
            }
        }
		
		new public frmExportSettings Window
		{
			// Casts the base window to the typed frmExportSettings so callers get its specific
			// members.
			get { return (frmExportSettings)base.Window; }
		}

        #region Outlets

        [Outlet]
        AppKit.NSButton ckConfig { get; set; }

        [Outlet]
        AppKit.NSButton ckTasks { get; set; }

        [Outlet]
        AppKit.NSButton ckTemplates { get; set; }

        [Outlet]
        AppKit.NSButton ckXSLT { get; set; }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdExport { get; set; }

        #endregion

        /// <summary>
        /// Disposes each outlet that is still set and clears the reference, so a repeated call
        /// skips released ones.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (this.cmdClose != null)
            {
                this.cmdClose.Dispose();
                this.cmdClose = null;
            }

            if (this.ckConfig != null)
            {
                this.ckConfig.Dispose();
                this.ckConfig = null;
            }

            if (this.ckXSLT != null)
            {
                this.ckXSLT.Dispose();
                this.ckXSLT = null;
            }

            if (this.ckTasks != null)
            {
                this.ckTasks.Dispose();
                this.ckTasks = null;
            }

            if (this.ckTemplates != null)
            {
                this.ckTemplates.Dispose();
                this.ckTemplates = null;
            }

            if (this.cmdExport != null)
            {
                this.cmdExport.Dispose();
                this.cmdExport = null;
            }
        }
	}
}
