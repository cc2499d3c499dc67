/*
 * Builds a tab-delimited report describing either one chosen file or every file in a chosen
 * folder: file name, record count, size in bytes and last write time. The open and save buttons
 * fill the source and output fields and remember their directories in the user settings file.
 * Process reads both fields, counts records by running each MARC or mnemonic file through the MARC
 * engine into a temporary file, and writes one line per recognised file.
 */
using AppKit;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.IO;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Registered under this name so the nib can create this window class; it adds nothing to
    /// NSWindow.
    /// </summary>
    [Register("frmFileCharacterizations")]
    public class frmFileCharacterizations : NSWindow
    {
        public frmFileCharacterizations(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmFileCharacterizations(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }

    /// <summary>
    /// Registered under this name so the nib's owner is bound to this controller and its outlets
    /// connected.
    /// </summary>
    [Register("frmFileCharacterizationsController")]
    public class frmFileCharacterizationsController : NSWindowController
    {
        public frmFileCharacterizationsController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmFileCharacterizationsController(NSCoder coder) : base(coder)
        {
        }

        public frmFileCharacterizationsController() : base("frmFileCharacterizations")
        {
        }

        /// <summary>
        /// Runs after the outlets are connected; it wires the four buttons and lets helpers size
        /// the window's labels.
        /// </summary>
        public override void AwakeFromNib()
        {
            helpers h = new helpers();
            Window.BackgroundColor = NSColor.White;

            base.AwakeFromNib();
            cmdOpen.Activated += CmdOpen_Activated;
            cmdSave.Activated += CmdSave_Activated;
            cmdClose.Activated += CmdClose_Activated;
            cmdProcess.Activated += CmdProcess_Activated;
            h.SizeLabels(Window, null);
        }

        /// <summary>
        /// Fills the source field from a file dialog or, when Process Folder is checked, a folder
        /// dialog; both start in the directory stored under the "open" setting.
        /// </summary>
        private void CmdOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string data = "";

            if (ckProcessFolder.State == NSCellStateValue.Off)
            {
                string holding = "";
                cxmlini.GetSettings(h.XMLPath(), "settings", "open", h.UserDataPath(), ref holding);
                data = h.OpenDialog(this, "Select File for Report", holding, new string[2] { ".mrc", ".mrk" }, true);
                txtSource.StringValue = data;
            }
            else
            {
                string holding = "";
                cxmlini.GetSettings(h.XMLPath(), "settings", "open", h.UserDataPath(), ref holding);
                data = h.OpenFolderDialog(this, "Select Folder to Process", holding);
                if (!string.IsNullOrEmpty(data))
                {
                    // Makes a folder path end with the separator, so "/data/marc" becomes
                    // "/data/marc/"; an empty result is left as it is.
                    if (!data.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        data += Path.DirectorySeparatorChar.ToString();
                }
                txtSource.StringValue = data;
            }
        }

        /// <summary>
        /// Asks for the report path and stores its directory under the "save" setting for the next
        /// dialog; for "/reports/out.txt" the stored value is "/reports". An empty name returns
        /// without touching the output field.
        /// </summary>
        private void CmdSave_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string holding = "";
            string filename = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "save", h.UserDataPath(), ref holding);
            filename = h.SaveDialog(Window, "Save File", holding, new string[1] { "txt" });
            
            if (filename.Length > 0)
                cxmlini.SaveSettings(h.XMLPath(), "settings", "save", filename.Substring(0, filename.LastIndexOf(Path.DirectorySeparatorChar.ToString())));
            else
                return;

            txtOutput.StringValue = filename;
        }

        /// <summary>
        /// Writes the report. The output path is checked before the source; in folder mode the
        /// source is expanded to the folder's files, top level only, in the order
        /// Directory.GetFiles returns them.
        /// </summary>
        private void CmdProcess_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string[] bWatcher = { txtSource.StringValue };
            string reportName = txtOutput.StringValue;

            if (string.IsNullOrEmpty(reportName))
            {
                h.MessageBox(this, "Output file cannot be left blank.", "", false, false);
                return;
            }

            if (string.IsNullOrEmpty(txtSource.StringValue))
            {
                h.MessageBox(this, "Source data cannot be left blank.", "", false, false);
                return;
            }

            lbStatus.StringValue = "Starting Report Generation....";
            h.DoEvents();

            // UTF-8 without a byte order mark, so the file starts directly with the header text.
            UTF8Encoding noBom = new UTF8Encoding(false);
            if (ckProcessFolder.State == NSCellStateValue.On)
                bWatcher = Directory.GetFiles(txtSource.StringValue);

            // Opened with append set to false, so an existing report at that path is overwritten.
            StreamWriter sw = new StreamWriter(reportName, false, noBom);
            string strHeading = "Filename\tTotal Records\tFile Size (bytes)\tLast Update Date";
            sw.WriteLine(strHeading);
            string file = "";
            string record_count = "";
            string file_size = "";
            string last_modified_date = "";

            foreach (string s in bWatcher)
            {
                FileInfo f = new FileInfo(s);
                lbStatus.StringValue = "Generating Report for file: " + f.Name;
                h.DoEvents();
                file = f.Name;
                file_size = f.Length.ToString();
                // The "f" format gives the full date with a short time in the current culture.
                last_modified_date = f.LastWriteTime.ToString("f");
                string tempFile = h.GenerateTempFile();
                string input = s;
                int status = 0;
                // The engine converts the file into tempFile and returns its record count; a
                // negative count is written as an error note in place of the number.
                if (h.IsMARC(s))
                {
                    int tr = h.CreateMARCEngine().ReadMarc(ref input, ref tempFile, out status);

                    if (tr < 0)
                        record_count = "File format is in error";
                    else
                        record_count = tr.ToString();
                }
                else if (h.IsMnemonicFile(s))
                {
                    int tr = h.CreateMARCEngine().ReadMnemonic(ref input, ref tempFile, out status);
                    if (tr < 0)
                        record_count = "File format is in error";
                    else
                        record_count = tr.ToString();
                }
                else
                    continue;

                // Files that are neither MARC nor mnemonic take the continue above and get no row.
                sw.WriteLine(file + "\t" + record_count + "\t" + file_size + "\t" + last_modified_date);
                
                // The temporary conversion is removed after each file; a failed delete is ignored
                // so one locked file does not stop the report.
                if (File.Exists(tempFile))
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch
                    {
                    }
                }
            }

            // Closing flushes the report to disk before the user is told it is ready.
            sw.Close();
            lbStatus.StringValue = "Finished Processing";
            h.DoEvents();
            h.MessageBox(this, "Your report has been generated", "", false, false);
            lbStatus.StringValue = "Status:";
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        new public frmFileCharacterizations Window
        {
            get { return (frmFileCharacterizations)base.Window; }
        }
        [Outlet]
        private AppKit.NSButton ckProcessFolder { get; set; }

        [Outlet]
        private AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        private AppKit.NSButton cmdOpen { get; set; }

        [Outlet]
        private AppKit.NSButton cmdProcess { get; set; }

        [Outlet]
        private AppKit.NSButton cmdSave { get; set; }

        [Outlet]
        private AppKit.NSTextField lbStatus { get; set; }

        [Outlet]
        private AppKit.NSTextField txtOutput { get; set; }

        [Outlet]
        private AppKit.NSTextField txtSource { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (txtSource != null)
            {
                txtSource.Dispose();
                txtSource = null;
            }
            if (txtOutput != null)
            {
                txtOutput.Dispose();
                txtOutput = null;
            }
            if (ckProcessFolder != null)
            {
                ckProcessFolder.Dispose();
                ckProcessFolder = null;
            }
            if (cmdOpen != null)
            {
                cmdOpen.Dispose();
                cmdOpen = null;
            }
            if (cmdSave != null)
            {
                cmdSave.Dispose();
                cmdSave = null;
            }
            if (lbStatus != null)
            {
                lbStatus.Dispose();
                lbStatus = null;
            }
            if (cmdProcess != null)
            {
                cmdProcess.Dispose();
                cmdProcess = null;
            }
            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }
        }
    }
}
