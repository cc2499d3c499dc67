using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using Mono;

using Ude;

using System.Text;
using System.Reflection.Emit;

using System.Net;
using System.Net.Security;
using System.Security.Cryptography;


namespace Mac_MarcEdit
{
	// ***** Begin frmSetCustomReportFormatting

	[Register("frmSetCustomReportFormatting")]
	public class frmSetCustomReportFormatting : AppKit.NSWindow
	{
		public frmSetCustomReportFormatting(IntPtr handle) : base (handle)
		{
		}

		[Export("initWithCoder:")]
		public frmSetCustomReportFormatting(NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}

	}

	[Register("frmSetCustomReportFormattingController")]
	public class frmSetCustomReportFormattingController : AppKit.NSWindowController
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmSetCustomReportFormattingController(IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmSetCustomReportFormattingController(NSCoder coder) : base(coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmSetCustomReportFormattingController() : base("frmSetCustomReportFormatting")
		{
		}

		#endregion

        internal frmCustomReportController pCustomReport;

		public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            this.cmdCancel.Activated += CmdCancel_Activated;
            this.cmdSave.Activated += CmdSave_Activated;
            this.cmdBarcodeExample.Activated += CmdBarcodeExample_Activated;
            this.cmdCallNumberExample.Activated += CmdCallNumberExample_Activated;
            this.cmdDelimitedExample.Activated += CmdDelimitedExample_Activated;
            this.cmdFormattingInformation.Activated += CmdFormattingInformation_Activated;
            this.cmb_Templates.Activated += Cmb_Templates_Activated;
        }

        private void Cmb_Templates_Activated(object sender, EventArgs e)
        {
            string cmb_value = "";
            if (this.cmb_Templates.SelectedIndex > -1)
            {
                cmb_value = this.cmb_Templates.GetItemObject(this.cmb_Templates.SelectedIndex).ToString().ToLower();
                switch (cmb_value)
                {
                    case "spine label template":
                        this.txtFormattedText.Value = "#SP" + Environment.NewLine + "#CALLNUM:099|090|050" + Environment.NewLine;
                        break;
                    case "slb label template":
                        this.txtFormattedText.Value = "#SPLB" + Environment.NewLine + "#CALLNUM:099|090|050" + Environment.NewLine + "#AUTHOR:100|110" + Environment.NewLine + "#TITLE:245|240" + Environment.NewLine;
                        break;
                    case "sl4 label template":
                        this.txtFormattedText.Value = "#SPL4" + Environment.NewLine + "#CALLNUM:099|090|050" + Environment.NewLine + "#AUTHOR:100|110" + Environment.NewLine + "#TITLE:245|240" + Environment.NewLine;
                        break;
                    case "sl6 label template":
                        this.txtFormattedText.Value = "#SPL6" + Environment.NewLine + "#CALLNUM:099|090|050" + Environment.NewLine + "#AUTHOR:100|110" + Environment.NewLine + "#TITLE:245|240" + Environment.NewLine;
                        break;

                }
            }
        }

        private void CmdFormattingInformation_Activated(object sender, EventArgs e)
        {
            Process.Start("https://help.example/custom-report-writer-formatting-options");
        }

        private void CmdDelimitedExample_Activated(object sender, EventArgs e)
        {
            Process.Start("https://help.example/custom-report-writer-delimited-writer");
        }

        private void CmdCallNumberExample_Activated(object sender, EventArgs e)
        {
            Process.Start("https://help.example/custom-report-writer-call-number-example");
        }

        private void CmdBarcodeExample_Activated(object sender, EventArgs e)
        {
            Process.Start("https://help.example/custom-report-writer-barcode-list-example");
        }

        private void CmdSave_Activated(object sender, EventArgs e)
        {
            this.pCustomReport.data_format = this.txtFormattedText.Value;
            this.Close();
        }

        private void CmdCancel_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        //strongly typed window accessor
        public new Mac_MarcEdit.frmSetCustomReportFormatting Window
        {
            get
            {
                return (Mac_MarcEdit.frmSetCustomReportFormatting)base.Window;
            }
        }

        internal void LoadString(string s)
        {
            this.txtFormattedText.Value = s;
        }

        [Outlet]
        private AppKit.NSComboBox cmb_Templates { get; set; }

        [Outlet]
        private AppKit.NSButton cmdBarcodeExample { get; set; }

        [Outlet]
        private AppKit.NSButton cmdCallNumberExample { get; set; }

        [Outlet]
        private AppKit.NSButton cmdCancel { get; set; }

        [Outlet]
        private AppKit.NSButton cmdDelimitedExample { get; set; }

        [Outlet]
        private AppKit.NSButton cmdFormattingInformation { get; set; }

        [Outlet]
        private AppKit.NSButton cmdSave { get; set; }

        [Outlet]
        private AppKit.NSTextView txtFormattedText { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (cmb_Templates != null)
            {
                cmb_Templates.Dispose();
                cmb_Templates = null;
            }

            if (cmdBarcodeExample != null)
            {
                cmdBarcodeExample.Dispose();
                cmdBarcodeExample = null;
            }

            if (cmdCallNumberExample != null)
            {
                cmdCallNumberExample.Dispose();
                cmdCallNumberExample = null;
            }

            if (cmdCancel != null)
            {
                cmdCancel.Dispose();
                cmdCancel = null;
            }

            if (cmdDelimitedExample != null)
            {
                cmdDelimitedExample.Dispose();
                cmdDelimitedExample = null;
            }

            if (cmdFormattingInformation != null)
            {
                cmdFormattingInformation.Dispose();
                cmdFormattingInformation = null;
            }

            if (cmdSave != null)
            {
                cmdSave.Dispose();
                cmdSave = null;
            }

            if (txtFormattedText != null)
            {
                txtFormattedText.Dispose();
                txtFormattedText = null;
            }
        }
    }
	// ***** End frmSetCustomReportFormatting
	
	// ***** Begin frmRestoreFromBackup

	[Register("frmRestoreFromBackup")]
	public class frmRestoreFromBackup : AppKit.NSWindow
	{
		public frmRestoreFromBackup(IntPtr handle) : base (handle)
		{
		}

		[Export("initWithCoder:")]
		public frmRestoreFromBackup(NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}

	}

	[Register("frmRestoreFromBackupController")]
	public class frmRestoreFromBackupController : AppKit.NSWindowController
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmRestoreFromBackupController(IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmRestoreFromBackupController(NSCoder coder) : base(coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmRestoreFromBackupController() : base("frmRestoreFromBackup")
		{
		}

		#endregion
		private TableController tableController;

        public override void AwakeFromNib()
        {
            this.Window.BackgroundColor = NSColor.White;
            base.AwakeFromNib();
            this.cmdClose.Activated += CmdClose_Activated;
            this.cmdRestore.Activated += CmdRestore_Activated;
            this.tableController = new TableController(this.lstBackups);
            BuildList();
        }

        private void BuildList()
        {
            helpers clsHelp = new helpers();
            foreach(string s in Directory.GetFiles(clsHelp.BackUpDataPath()))
            {
                if (new FileInfo(s).Name.ToLower().EndsWith(".zip"))
                {
                    tableController.Add(new TObject(new FileInfo(s).Name,"","","","","","","","",""));
                }
            }
        }

        private void CmdRestore_Activated(object sender, EventArgs e)
        {
            int selIndex = -1;
            helpers help = new helpers();
            if (lstBackups.SelectedRowCount > 0)
            {
                selIndex = (int)lstBackups.SelectedRow;
            }
            else
            {
                return;
            }

            string strPath = help.BackUpDataPath() + tableController.GetItem(selIndex, 0);
            if (File.Exists(strPath))
            {
                string dataPath = strPath;
                ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();

                string restore = Path.GetTempPath();
                if (!restore.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    restore += Path.DirectorySeparatorChar.ToString();
                }
                restore += "batchrecovery_me" + Path.DirectorySeparatorChar.ToString();
                if (!Directory.Exists(restore))
                {
                    Directory.CreateDirectory(restore);
                }
                else
                {
                    Directory.Delete(restore, true); //delete everything
                    Directory.CreateDirectory(restore);
                }
                fz.ExtractZip(dataPath, restore, "");
                foreach(string s in Directory.GetDirectories(restore))
                {
                    try
                    {
                        string foldername = new DirectoryInfo(s).Name;
                        help.CopyFolder(s, help.UserDataPath() + foldername, true);
                    }
                    catch
                    {

                    }
                }

                help.MessageBox(this, "Data has been restored from the selected backup.  Restart MarcEdit to reload config data.", "", false, false);
            }
            else
            {
                help.MessageBox(this, "You must select a back file to restore.", "", false, false);
            }
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }
        //strongly typed window accessor
        public new Mac_MarcEdit.frmRestoreFromBackup Window
        {
            get
            {
                return (Mac_MarcEdit.frmRestoreFromBackup)base.Window;
            }
        }

        [Outlet]
        private AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        private AppKit.NSButton cmdRestore { get; set; }

        [Outlet]
        private AppKit.NSTableView lstBackups { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (lstBackups != null)
            {
                lstBackups.Dispose();
                lstBackups = null;
            }

            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (cmdRestore != null)
            {
                cmdRestore.Dispose();
                cmdRestore = null;
            }
        }
    }
	// ***** End frmRestoreFromBackup
	
	// ***** Begin taskClipboard
	public class clsTaskClipboard
    {
        private string _pInternalString = "";

        public bool CopyData(string sTask)
        {
            _pInternalString = sTask;
            return true;
        }

        public string GetData()
        {
            return _pInternalString;
        }

        public bool IsSet()
        {
            if (!String.IsNullOrEmpty(_pInternalString))
                return true;
            else
                return false;
        }
    }
	// ***** End taskClipboard

    //This was a class to help me when I was migrating files from 6.x to 7.x
    internal class clsMigrations
    {
        internal bool MigrateIntegrations()
        {
            helpers clsHelp = new helpers();
            bool blnReturn = false;

            string xmlString = "";
            string data = "";
            try
            {
                xmlString = System.IO.File.ReadAllText(clsHelp.XMLPath(), new System.Text.UTF8Encoding(false));
            }
            catch
            {
                return false;
            }

            if (xmlString.IndexOf("searchkey>") > -1 && xmlString.IndexOf("metadatakey>") > -1)
            {
                if (System.IO.File.Exists(clsHelp.IntegrationConfigPath()))
                {
                    try
                    {
                        System.IO.File.Copy(clsHelp.IntegrationConfigPath(), clsHelp.IntegrationConfigPath() + ".bak", true);
                        System.IO.File.Delete(clsHelp.IntegrationConfigPath());
                    }
                    catch
                    {
                        return false;
                    }
                }
                string migrationSettings = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<appsettings>\n</appsettings>";
                System.IO.File.WriteAllText(clsHelp.IntegrationConfigPath(), migrationSettings, new System.Text.UTF8Encoding(false));

                cxmlini.ReturnNode(clsHelp.XMLPath(), "oclcapi", "", out data);
                if (!String.IsNullOrEmpty(data))
                {
                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings", data);
                    cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "oclcapi", "IsValidate", "-1");
                }

                cxmlini.DeleteConfigNode(clsHelp.XMLPath(), "oclcapi");
            }

            if (xmlString.IndexOf("<ils_") > -1)
            {
                if (!System.IO.File.Exists(clsHelp.IntegrationConfigPath()))
                {
                    try
                    {
                        string migrationSettings = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<appsettings>\n</appsettings>";
                        System.IO.File.WriteAllText(clsHelp.IntegrationConfigPath(), migrationSettings, new System.Text.UTF8Encoding(false));
                    }
                    catch
                    {
                        return false;
                    }
                }

                //Order of the values would be:
                //Hostname
                //Username
                //Password
                //Name
                //ignore_ssl
                //z3950
                //z3950_id
                //control_field
                //control_field_subfield
                //use_proxy

                string enabled = "";
                string profileList = "";
                string default_profile = "";
                string hostname = "";
                string username = "";
                string password = "";
                string name = "";
                string ignore_ssl = "";
                string z3950 = "";
                string z3950_id = "";
                string control_field = "";
                string control_field_subfield = "";
                string use_proxy = "";

                cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings", "<integrations></integrations>");

                cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", "ils_enabled", out enabled);
                cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", "ils_profiles", out profileList);
                cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", "ils_default_profile", out default_profile);
                cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", enabled);
                cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", profileList);
                cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", default_profile);


                List<string> profileTitle = new List<string>();

                string prntList = "";
                cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "ils_profiles", "", ref prntList);

                //clean-up nodes
                cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/ils_enabled");
                cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/ils_profiles");
                cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/ils_default_profile");

                if (String.IsNullOrEmpty(prntList) || prntList.ToLower().Trim() == "default")
                {
                    profileTitle.Add("ils_");
                }
                else
                {
                    foreach (string s in prntList.Split(";".ToCharArray()))
                    {
                        if (s.ToLower().Trim() == "default")
                        {
                            profileTitle.Add("ils_");
                        }
                        else
                        {
                            profileTitle.Add("ils_" + s);
                        }
                    }
                }

                foreach (string ss in profileTitle)
                {
                    cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", ss + "hostname", out hostname);
                    cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", ss + "username", out username);
                    cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", ss + "password", out password);
                    cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", ss + "name", out name);
                    cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", ss + "ignore_ssl", out ignore_ssl);
                    cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", ss + "z3950", out z3950);
                    cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", ss + "z3950_id", out z3950_id);
                    cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", ss + "control_field", out control_field);
                    cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", ss + "control_field_subfield", out control_field_subfield);
                    cxmlini.ReturnNode(clsHelp.XMLPath(), "settings", ss + "use_proxy", out use_proxy);

                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", hostname);
                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", username);
                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", password);
                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", name);
                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", ignore_ssl);
                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", z3950);
                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", z3950_id);
                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", control_field);
                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", control_field_subfield);
                    cxmlini.AppendNode(clsHelp.IntegrationConfigPath(), "appsettings/integrations", use_proxy);

                    //clean-up nodes
                    cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/" + ss + "hostname");
                    cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/" + ss + "username");
                    cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/" + ss + "password");
                    cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/" + ss + "name");
                    cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/" + ss + "ignore_ssl");
                    cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/" + ss + "z3950");
                    cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/" + ss + "z3950_id");
                    cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/" + ss + "control_field");
                    cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/" + ss + "control_field_subfield");
                    cxmlini.DeleteConfigNodeAdvanced(clsHelp.XMLPath(), "settings", "settings/" + ss + "use_proxy");

                    cxmlini.GetSettings(clsHelp.IntegrationConfigPath(), "integrations", ss + "password", "", ref password);

                    //encode the password
                    if (!String.IsNullOrEmpty(password))
                    {
                        cxmlini.SaveSettings(clsHelp.IntegrationConfigPath(), "integrations", ss + "password", clsHelp.Encrypt(password, clsGlobal.Encryption_Key));
                    }
                }
            }


            return blnReturn;
        }

        internal void CheckOnlineSettingsFile()
        {

            helpers clsHelp = new helpers();
            string AutoUpdate = "";
            cxmlini.GetSettings(clsHelp.XMLPath(), "settings", "autoupdate", "1", ref AutoUpdate);
            if (AutoUpdate == "0")
            {
                return;
            }

            try
            {
                var webRequest = System.Net.WebRequest.Create(clsHelp.ServiceURL("rules_url", @"https://help.example/software/marcedit7/rules/") + "rules_version.txt") as HttpWebRequest;
                var response = webRequest.GetResponse();
                var responseStream = response.GetResponseStream();
                System.IO.StreamReader sr = new System.IO.StreamReader(responseStream, Encoding.GetEncoding(1252));
                string validationPath = sr.ReadToEnd().Trim();
                sr.Close();

                //Now - download the file unless it already exists
                string workingPath = clsHelp.ConfigPath() + "tmprule" + Path.DirectorySeparatorChar;

                if (String.IsNullOrEmpty(validationPath) ||
                    !Path.GetFullPath(workingPath + validationPath + ".zip").StartsWith(Path.GetFullPath(workingPath), StringComparison.Ordinal))
                {
                    return;
                }

                if (System.IO.File.Exists(workingPath + validationPath + ".zip"))
                {
                    //donothing
                }
                else
                {
                    if (!Directory.Exists(workingPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(workingPath);
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        try
                        {
                            Directory.Delete(workingPath, true);
                            Directory.CreateDirectory(workingPath);
                        }
                        catch
                        {

                        }
                    }
                    string data = clsHelp.GetURL(clsHelp.ServiceURL("rules_url", @"https://help.example/software/marcedit7/rules/") + validationPath + ".zip");
                    System.IO.File.WriteAllText(workingPath + validationPath + ".zip", data, Encoding.GetEncoding(1252));
                    

                    //Verify file exists
                    try
                    {
                        if (System.IO.File.Exists(workingPath + validationPath + ".zip"))
                        {
                            //Create a working directory
                            string TempPath = clsHelp.GetTempPath() + "rulefolder" + Path.DirectorySeparatorChar;
                            if (Directory.Exists(TempPath))
                            {
                                Directory.Delete(TempPath, true);
                                Directory.CreateDirectory(TempPath);
                            }

                            //Decompress
                            ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
                            string fileName = workingPath + validationPath + ".zip";
                            fz.ExtractZip(fileName, TempPath, "");


                            //Copy the requisite files over
                            string[] coreFiles = { "delimited_filing_chars.txt", "linked_data_profile.xml", "marcrules.txt", "mebatchlist_db.xml", "remove_isbd_punc.txt" };
                            foreach (string s in coreFiles)
                            {
                                if (System.IO.File.Exists(TempPath + s))
                                {
                                    try
                                    {
                                        System.IO.File.Copy(TempPath + s, clsHelp.ConfigPath() + s, true);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {
            }

        }
    }
    // ***** End Migrate class
	
	// ***** Begin frmGenerateLCSH
	[Register("frmGenerateLCSH")]
	public class frmGenerateLCSH : AppKit.NSWindow
	{
		public frmGenerateLCSH(IntPtr handle) : base (handle)
		{
		}
        [Export("initWithCoder:")]
        public frmGenerateLCSH(NSCoder coder) : base(coder)
        {
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
	}
	// ***** End frmGenerateLCSH
}
