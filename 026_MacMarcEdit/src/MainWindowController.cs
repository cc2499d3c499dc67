/*
 * Drives the application's main window. Once the nib is loaded, AwakeFromNib styles and centres
 * the window, shows a first-run wizard when a stored flag asks for it and fills the help combo
 * box. It then attaches handlers to the menu items and buttons, enables the mnuOCLC menu from an
 * integration setting and adds a menu item for each loaded plugin. RunThreads then starts
 * background tasks that check for application and plugin updates, prune old log files and may
 * create an automatic backup; the update checks show their prompts on the main thread. Most
 * handlers create a window controller, centre it and show it owned by this controller, while
 * others open fixed documentation pages or reuse another handler. Two handlers build reports
 * directly from a chosen record file, first converting it to line-based text in a temp file when
 * it is not already in that form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;
using ObjCRuntime;
using System.Text;
using System.Reflection;
using System.Threading.Tasks;
using System.Text.RegularExpressions;


namespace Mac_MarcEdit
{
	/// <summary>
	/// Registered under this name so the Objective-C runtime, and the MainWindow nib that the
	/// parameterless constructor loads, can bind to this managed class and fill its outlets.
	/// </summary>
	[Register("MainWindowController")]
	public class MainWindowController : NSWindowController
{
		/// <summary>
		/// Outlets are filled in when the nib loads. AwakeFromNib uses most of them, such as
		/// boxQuestions and the mnuTools items, without a null check, so each one it touches must
		/// be connected in the nib.
		/// </summary>
		[Outlet] NSBox boxQuestions { get; set; }
		[Outlet] NSComboBox cmbOmniHelp { get; set; }
		[Outlet] NSButton cmdClustering { get; set; }
		[Outlet] NSButton cmdConvertCharacters { get; set; }
		[Outlet] NSButton cmdDelimitedText { get; set; }
		[Outlet] NSButton cmdDownloadNew { get; set; }
		[Outlet] NSButton cmdEditMarcFile { get; set; }
		[Outlet] NSButton cmdHarvestOAIData { get; set; }
		[Outlet] NSButton cmdMergeMARCdata { get; set; }
		[Outlet] NSButton cmdPreferences { get; set; }
		[Outlet] NSButton cmdWorkWithLinkedData { get; set; }
		[Outlet] NSButton cmdZ3950 { get; set; }
		[Outlet] NSButton GoHome { get; set; }
		[Outlet] NSToolbar mainToolbar { get; set; }
		[Outlet] NSButton MarcEditorButton { get; set; }
		[Outlet] NSButton MARCJoinButton { get; set; }
		[Outlet] NSButton MARCNextButton { get; set; }
		[Outlet] NSButton MARCSplitButton { get; set; }
		[Outlet] NSButton MarcToolsButton { get; set; }
		[Outlet] NSMenuItem mnuAdvancedLogManagement { get; set; }
		[Outlet] NSMenuItem mnuCharacterSetConvert { get; set; }
		[Outlet] NSMenuItem mnuDeleteLogFiles { get; set; }
		[Outlet] NSButtonCell mnuHelpButton { get; set; }
		[Outlet] NSMenuItem mnuOCLC { get; set; }
		[Outlet] NSMenuItem mnuOCLCBibUpload { get; set; }
		[Outlet] NSMenuItem mnuOCLCDownloader { get; set; }
		[Outlet] NSMenuItem mnuOCLCRecordsHoldings { get; set; }
		[Outlet] NSPopUpButton mnuPluginButtonHost { get; set; }
		[Outlet] NSMenuItem mnuPluginOpenPluginManager { get; set; }
		[Outlet] NSMenuItem mnuPlugins { get; set; }
		[Outlet] NSMenuItem mnuToolGenerateCallNumbers { get; set; }
		[Outlet] NSMenuItem mnuToolsBatchProcess { get; set; }
		[Outlet] NSMenuItem mnuToolsBuildLinks { get; set; }
		[Outlet] NSMenuItem mnuToolsCharacterset { get; set; }
		[Outlet] NSMenuItem mnuToolsDelimitedTextTranslator { get; set; }
		[Outlet] NSMenuItem mnuToolsDuplicationRecords { get; set; }
		[Outlet] NSMenuItem mnuToolsExportDelimited { get; set; }
		[Outlet] NSMenuItem mnuToolsExtractDeleteSelected { get; set; }
		[Outlet] NSMenuItem mnuToolsGenerateLC { get; set; }
		[Outlet] NSMenuItem mnuToolsGenerateReportsFieldCount { get; set; }
		[Outlet] NSMenuItem mnuToolsGenerateReportsFileCharacterizations { get; set; }
		[Outlet] NSMenuItem mnuToolsGenerateReportsMaterialTypes { get; set; }
		[Outlet] NSMenuItem mnuToolsHarvestOAI { get; set; }
		[Outlet] NSMenuItem mnuToolsJoin { get; set; }
		[Outlet] NSMenuItem mnuToolsMARCSQLExplorer { get; set; }
		[Outlet] NSMenuItem mnuToolsMARCValidator { get; set; }
		[Outlet] NSMenuItem mnuToolsMerge { get; set; }
		[Outlet] NSMenuItem mnuToolsOpenRefineExport { get; set; }
		[Outlet] NSMenuItem mnuToolsOpenRefineImport { get; set; }
		[Outlet] NSMenuItem mnuToolsSplit { get; set; }
		[Outlet] NSMenuItem mnuToolsUnimarcTools { get; set; }
		[Outlet] NSMenuItem mnuToolsValidateHeadings { get; set; }
		[Outlet] NSMenuItem mnuToolsVerifyURLs { get; set; }
		[Outlet] NSMenuItem mnuToolsVirtualKeyboard { get; set; }
		[Outlet] NSMenuItem mnuToolsZ3950Client { get; set; }
		[Outlet] NSMenuItem mnuViewAllLogFiles { get; set; }
		[Outlet] NSButton RDAButton { get; set; }
		[Outlet] NSButton ValidatorButton { get; set; }

		/// <summary>
		/// Disposes each outlet that is still set and then nulls the property. The native object is
		/// released once, and a second call finds nothing left to dispose.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (cmdDownloadNew != null) { cmdDownloadNew.Dispose(); cmdDownloadNew = null; }
			if (boxQuestions != null) { boxQuestions.Dispose(); boxQuestions = null; }
			if (cmbOmniHelp != null) { cmbOmniHelp.Dispose(); cmbOmniHelp = null; }
			if (cmdClustering != null) { cmdClustering.Dispose(); cmdClustering = null; }
			if (cmdConvertCharacters != null) { cmdConvertCharacters.Dispose(); cmdConvertCharacters = null; }
			if (cmdDelimitedText != null) { cmdDelimitedText.Dispose(); cmdDelimitedText = null; }
			if (cmdEditMarcFile != null) { cmdEditMarcFile.Dispose(); cmdEditMarcFile = null; }
			if (cmdHarvestOAIData != null) { cmdHarvestOAIData.Dispose(); cmdHarvestOAIData = null; }
			if (cmdMergeMARCdata != null) { cmdMergeMARCdata.Dispose(); cmdMergeMARCdata = null; }
			if (cmdPreferences != null) { cmdPreferences.Dispose(); cmdPreferences = null; }
			if (cmdWorkWithLinkedData != null) { cmdWorkWithLinkedData.Dispose(); cmdWorkWithLinkedData = null; }
			if (cmdZ3950 != null) { cmdZ3950.Dispose(); cmdZ3950 = null; }
			if (GoHome != null) { GoHome.Dispose(); GoHome = null; }
			if (mainToolbar != null) { mainToolbar.Dispose(); mainToolbar = null; }
			if (MarcEditorButton != null) { MarcEditorButton.Dispose(); MarcEditorButton = null; }
			if (MARCJoinButton != null) { MARCJoinButton.Dispose(); MARCJoinButton = null; }
			if (MARCNextButton != null) { MARCNextButton.Dispose(); MARCNextButton = null; }
			if (MARCSplitButton != null) { MARCSplitButton.Dispose(); MARCSplitButton = null; }
			if (MarcToolsButton != null) { MarcToolsButton.Dispose(); MarcToolsButton = null; }
			if (mnuAdvancedLogManagement != null) { mnuAdvancedLogManagement.Dispose(); mnuAdvancedLogManagement = null; }
			if (mnuCharacterSetConvert != null) { mnuCharacterSetConvert.Dispose(); mnuCharacterSetConvert = null; }
			if (mnuDeleteLogFiles != null) { mnuDeleteLogFiles.Dispose(); mnuDeleteLogFiles = null; }
			if (mnuHelpButton != null) { mnuHelpButton.Dispose(); mnuHelpButton = null; }
			if (mnuOCLC != null) { mnuOCLC.Dispose(); mnuOCLC = null; }
			if (mnuOCLCBibUpload != null) { mnuOCLCBibUpload.Dispose(); mnuOCLCBibUpload = null; }
			if (mnuOCLCDownloader != null) { mnuOCLCDownloader.Dispose(); mnuOCLCDownloader = null; }
			if (mnuOCLCRecordsHoldings != null) { mnuOCLCRecordsHoldings.Dispose(); mnuOCLCRecordsHoldings = null; }
			if (mnuPluginButtonHost != null) { mnuPluginButtonHost.Dispose(); mnuPluginButtonHost = null; }
			if (mnuPluginOpenPluginManager != null) { mnuPluginOpenPluginManager.Dispose(); mnuPluginOpenPluginManager = null; }
			if (mnuPlugins != null) { mnuPlugins.Dispose(); mnuPlugins = null; }
			if (mnuToolGenerateCallNumbers != null) { mnuToolGenerateCallNumbers.Dispose(); mnuToolGenerateCallNumbers = null; }
			if (mnuToolsBatchProcess != null) { mnuToolsBatchProcess.Dispose(); mnuToolsBatchProcess = null; }
			if (mnuToolsBuildLinks != null) { mnuToolsBuildLinks.Dispose(); mnuToolsBuildLinks = null; }
			if (mnuToolsCharacterset != null) { mnuToolsCharacterset.Dispose(); mnuToolsCharacterset = null; }
			if (mnuToolsDelimitedTextTranslator != null) { mnuToolsDelimitedTextTranslator.Dispose(); mnuToolsDelimitedTextTranslator = null; }
			if (mnuToolsDuplicationRecords != null) { mnuToolsDuplicationRecords.Dispose(); mnuToolsDuplicationRecords = null; }
			if (mnuToolsExportDelimited != null) { mnuToolsExportDelimited.Dispose(); mnuToolsExportDelimited = null; }
			if (mnuToolsExtractDeleteSelected != null) { mnuToolsExtractDeleteSelected.Dispose(); mnuToolsExtractDeleteSelected = null; }
			if (mnuToolsGenerateLC != null) { mnuToolsGenerateLC.Dispose(); mnuToolsGenerateLC = null; }
			if (mnuToolsGenerateReportsFieldCount != null) { mnuToolsGenerateReportsFieldCount.Dispose(); mnuToolsGenerateReportsFieldCount = null; }
			if (mnuToolsGenerateReportsFileCharacterizations != null) { mnuToolsGenerateReportsFileCharacterizations.Dispose(); mnuToolsGenerateReportsFileCharacterizations = null; }
			if (mnuToolsGenerateReportsMaterialTypes != null) { mnuToolsGenerateReportsMaterialTypes.Dispose(); mnuToolsGenerateReportsMaterialTypes = null; }
			if (mnuToolsHarvestOAI != null) { mnuToolsHarvestOAI.Dispose(); mnuToolsHarvestOAI = null; }
			if (mnuToolsJoin != null) { mnuToolsJoin.Dispose(); mnuToolsJoin = null; }
			if (mnuToolsMARCSQLExplorer != null) { mnuToolsMARCSQLExplorer.Dispose(); mnuToolsMARCSQLExplorer = null; }
			if (mnuToolsMARCValidator != null) { mnuToolsMARCValidator.Dispose(); mnuToolsMARCValidator = null; }
			if (mnuToolsMerge != null) { mnuToolsMerge.Dispose(); mnuToolsMerge = null; }
			if (mnuToolsOpenRefineExport != null) { mnuToolsOpenRefineExport.Dispose(); mnuToolsOpenRefineExport = null; }
			if (mnuToolsOpenRefineImport != null) { mnuToolsOpenRefineImport.Dispose(); mnuToolsOpenRefineImport = null; }
			if (mnuToolsSplit != null) { mnuToolsSplit.Dispose(); mnuToolsSplit = null; }
			if (mnuToolsUnimarcTools != null) { mnuToolsUnimarcTools.Dispose(); mnuToolsUnimarcTools = null; }
			if (mnuToolsValidateHeadings != null) { mnuToolsValidateHeadings.Dispose(); mnuToolsValidateHeadings = null; }
			if (mnuToolsVerifyURLs != null) { mnuToolsVerifyURLs.Dispose(); mnuToolsVerifyURLs = null; }
			if (mnuToolsVirtualKeyboard != null) { mnuToolsVirtualKeyboard.Dispose(); mnuToolsVirtualKeyboard = null; }
			if (mnuToolsZ3950Client != null) { mnuToolsZ3950Client.Dispose(); mnuToolsZ3950Client = null; }
			if (mnuViewAllLogFiles != null) { mnuViewAllLogFiles.Dispose(); mnuViewAllLogFiles = null; }
			if (RDAButton != null) { RDAButton.Dispose(); RDAButton = null; }
			if (ValidatorButton != null) { ValidatorButton.Dispose(); ValidatorButton = null; }
		}

		/// <summary>
		/// Help topic labels produced by clsOmniHelp.Initialize_Help in LoadOmniHelp. They become
		/// the entries of cmbOmniHelp and are passed by reference to Help_TextChanged whenever the
		/// combo text changes.
		/// </summary>
		private List<string> pContext_Collection = new List<string>();
		/// <summary>
		/// Lookup table filled by the same Initialize_Help call and handed to OpenOmniHelpTopic
		/// together with the chosen combo text. It stays empty until LoadOmniHelp has run inside
		/// AwakeFromNib.
		/// </summary>
		private Dictionary<string, object> pContext_Hash = new Dictionary<string, object>();
		
		#region  Constructors 
		
		// Called when created from unmanaged code
		public MainWindowController(IntPtr handle) : base(handle)
		{
            
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public MainWindowController(NSCoder coder) : base(coder)
		{

		}
		
		// Call to load from the XIB/NIB file
		public MainWindowController() : base("MainWindow")
		{

		}
		#endregion

		/// <summary>
		/// Runs after the nib has connected the outlets, so it is the first point where they can be
		/// used. The order matters. The first-run wizard may block in a modal loop before anything
		/// else is wired, and help entries are loaded before the combo handlers are attached.
		/// Plugins are loaded before their menu items are built. RunThreads comes last because it
		/// only starts CheckPlugins when helpers.domains, read after objH.LoadPlugins, has entries.
		/// </summary>
		public override void AwakeFromNib()
		{
			//Provides the look of MarcEdit.
			helpers objH = new helpers();

            Window.BackgroundColor = NSColor.White;
            boxQuestions.FillColor = NSColor.FromRgb(255, 250, 205);
			Window.Center();
			base.AwakeFromNib();

			//Load the form.
            
			string data;
			// Anything thrown while reading the first-run flag or running the wizard is swallowed,
			// so startup goes on with the normal window even when that step fails.
			try
			{
				string sRes = "";

				
				// Passes "false" as the fallback, so the wizard appears only when the stored
				// firstrun value is exactly the string "true". Any other value, including "True",
				// skips it.
				cxmlini.GetSettings(objH.XMLPath(), "default", "firstrun", "false", ref sRes);

                if (sRes == "true")
                {
                    frmStartupWizardController controller = new frmStartupWizardController();
                    controller.Window.Center();
                    // RunModalForWindow does not return until the wizard ends the modal session,
                    // so the two settings below are written only after the user has finished with
                    // it.
                    NSApplication.SharedApplication.RunModalForWindow(controller.Window);
				    // Resetting firstrun to "false" stops the wizard from appearing at the next
				    // launch. The current clsGlobal.VERSION_NUMBER is recorded under
				    // settings/mac_version at the same time.
				    cxmlini.SaveSettings(objH.XMLPath(), "default", "firstrun", "false");
                    cxmlini.SaveSettings(objH.XMLPath(), "settings", "mac_version", clsGlobal.VERSION_NUMBER);
                }
			}
			catch {}			
			// The title is built from a fixed prefix, clsGlobal.VERSION_NUMBER and a fixed suffix,
			// so it changes with that constant alone.
			Window.Title = "MarcEdit " + clsGlobal.VERSION_NUMBER + " by Jordan Blake";
			//In the meantime -- let's initialize context

            LoadOmniHelp();

            // Handlers are attached in code here, not in the nib. If this method ran a second time
            // on the same controller, each handler would be attached twice and open two windows
            // per click.
            mnuToolsBatchProcess.Activated += MnuToolsBatchProcess_Activated;
            mnuToolsJoin.Activated += MnuToolsJoin_Activated;
            mnuToolsSplit.Activated += MnuToolsSplit_Activated;
            mnuToolsDuplicationRecords.Activated += MnuToolsDuplicationRecords_Activated;
            mnuToolsMerge.Activated += MnuToolsMerge_Activated;
            mnuToolsMARCValidator.Activated += MnuToolsMARCValidator_Activated;
            mnuToolsBuildLinks.Activated += MnuToolsBuildLinks_Activated;
            mnuToolsDelimitedTextTranslator.Activated += MnuToolsDelimitedTextTranslator_Activated;
            mnuToolsExportDelimited.Activated += MnuToolsExportDelimited_Activated;
            mnuToolsValidateHeadings.Activated += MnuToolsValidateHeadings_Activated;
            mnuToolsZ3950Client.Activated += MnuToolsZ3950Client_Activated;
            mnuToolsExtractDeleteSelected.Activated += MnuToolsExtractDeleteSelected_Activated;
            mnuToolsVerifyURLs.Activated += MnuToolsVerifyURLs_Activated;
            mnuToolsOpenRefineExport.Activated += MnuToolsOpenRefineExport_Activated;
            mnuToolsOpenRefineImport.Activated += MnuToolsOpenRefineImport_Activated;
            mnuToolsCharacterset.Activated += MnuToolsCharacterset_Activated;
            mnuCharacterSetConvert.Activated += MnuCharacterSetConvert_Activated;
            mnuToolsUnimarcTools.Activated += MnuToolsUnimarcTools_Activated;
            mnuToolsMARCSQLExplorer.Activated += MnuToolsMARCSQLExplorer_Activated;
            mnuToolsHarvestOAI.Activated += MnuToolsHarvestOAI_Activated;
            mnuDeleteLogFiles.Activated += MnuDeleteLogFiles_Activated;
            mnuViewAllLogFiles.Activated += MnuViewAllLogFiles_Activated;
            mnuAdvancedLogManagement.Activated += MnuAdvancedLogManagement_Activated;
            mnuToolGenerateCallNumbers.Activated += MnuToolGenerateCallNumbers_Activated;
            mnuToolsGenerateLC.Activated += MnuToolsGenerateLC_Activated;
            mnuToolsVirtualKeyboard.Activated += MnuToolsVirtualKeyboard_Activated;
            mnuToolsGenerateReportsFieldCount.Activated += MnuToolsGenerateReportsFieldCount_Activated;
            mnuToolsGenerateReportsMaterialTypes.Activated += MnuToolsGenerateReportsMaterialTypes_Activated;
            mnuToolsGenerateReportsFileCharacterizations.Activated += MnuToolsGenerateReportsFileCharacterizations_Activated;
            MarcToolsButton.Activated += MarcToolsButton_Activated;
            MarcEditorButton.Activated += MarcEditorButton_Activated;
            cmdClustering.Activated += CmdClustering_Activated;
            cmdDelimitedText.Activated += CmdDelimitedText_Activated;
            cmdEditMarcFile.Activated += CmdEditMarcFile_Activated;
            cmdHarvestOAIData.Activated += CmdHarvestOAIData_Activated;
            cmdMergeMARCdata.Activated += CmdMergeMARCdata_Activated;
            cmdConvertCharacters.Activated += CmdConvertCharacters_Activated;
            cmdWorkWithLinkedData.Activated += CmdWorkWithLinkedData_Activated;
            cmdDownloadNew.Activated += CmdDownloadNew_Activated;
            RDAButton.Activated += RDAButton_Activated;
            GoHome.Activated += GoHome_Activated;
            cmdPreferences.Activated += CmdPreferences_Activated;
            cmdZ3950.Activated += CmdZ3950_Activated;
            MARCNextButton.Activated += MARCNextButton_Activated;
            mnuOCLCDownloader.Activated += MnuOCLCDownloader_Activated;
            mnuOCLCRecordsHoldings.Activated += MnuOCLCRecordsHoldings_Activated;
            mnuOCLCBibUpload.Activated += MnuOCLCBibUpload_Activated;
            mnuPluginOpenPluginManager.Activated += MnuPluginOpenPluginManager_Activated;
            cmbOmniHelp.Activated += CmbOmniHelp_Activated;
            cmbOmniHelp.Changed += CmbOmniHelp_Changed;

            //To check if OCLC is valid or not.
            data = "0";
            // The fallback is "0", so mnuOCLC is enabled only when the integration settings store
            // IsValidate under oclcapi as exactly "1". Any other value leaves the menu disabled.
            cxmlini.GetSettings(objH.IntegrationConfigPath(), "oclcapi", "IsValidate", "0", ref data);
            if (data == "1")
            {
                mnuOCLC.Enabled = true;
            }
            else
            {
                mnuOCLC.Enabled = false;
            }

            // After LoadPlugins, one menu item is added per entry in helpers.domains. The keys are
            // first copied to an array, so the loop walks a fixed snapshot rather than the live
            // collection.
            objH.LoadPlugins();
            if (helpers.domains.Count > 0)
            {
                string[] sKeys = new string[helpers.domains.Count];
                helpers.domains.Keys.CopyTo(sKeys, 0);
                try
                {
                    foreach (string s in sKeys)
                    {
                        helpers.plugin_funct plugin = new helpers.plugin_funct();
                        plugin = (helpers.plugin_funct)helpers.domains[s];
                        NSMenuItem obj = new NSMenuItem();
                        obj.Title = plugin.name;
                        // Item_Activated reads the tooltip back and uses it as the key into
                        // helpers.domains. A plugin's obj_name must therefore equal the key it is
                        // stored under, or clicking its item ends in the load-error message.
                        obj.ToolTip = plugin.obj_name;

                        obj.Activated += Item_Activated;

                        mnuPlugins.Menu.AddItem(obj);
                    }
                }
                catch (Exception er)
                {
                    // An exception while building items is shown with its full text and stops the
                    // loop, so plugins after the failing one get no menu item.
                    objH.MessageBox(this, er.ToString(),"",false,false);
                }
            }
			objH.SizeLabels(this.Window);

			//Run threads -- updates and helps
			RunThreads();
		}

		/// <summary>
		/// Hands the download address held in clsGlobal.MacDownloadURI3_5 to Process.Start; no
		/// window of this application is opened.
		/// </summary>
		private void CmdDownloadNew_Activated(object sender, EventArgs e)
		{
            System.Diagnostics.Process.Start(clsGlobal.MacDownloadURI3_5);
		}

		/// <summary>
		/// Like most handlers here, it creates a new controller on each activation, so repeated
		/// clicks open separate windows rather than bringing an existing one forward.
		/// </summary>
		private void MnuToolsGenerateLC_Activated(object sender, EventArgs e)
		{
			frmGenerateLCSHController f = new frmGenerateLCSHController();
			f.Window.Center();
			f.ShowWindow(this);
		}

		/// <summary>
		/// Starts up to four fire-and-forget tasks on the thread pool and returns at once; none of
		/// them is awaited. The try/catch blocks guard only the Task.Run calls themselves, because
		/// an exception inside a task stays on that task. CheckUpdate, CleanLogs and CheckPlugins
		/// therefore catch their own errors.
		/// </summary>
		private void RunThreads()
		{
			helpers objH = new helpers();
			var autoUpdateSetting = "";
			// Auto-update falls back to "1", so the version check runs unless the settings store
			// some other value for autoupdate.
			cxmlini.GetSettings(objH.XMLPath(), "settings", "autoupdate", "1", ref autoUpdateSetting);
			if (autoUpdateSetting == "1")
			{
				//Launch an update thread.
                try
                {
                    Task.Run(() =>
                    {
                        CheckUpdate();
                    });
                }
                catch{}
			}

            try
            { 
                Task.Run(() =>
                {
                    CleanLogs();
                });
            }
            catch {}

			// With helpers.domains empty there are no installed plugins to compare, so
			// CheckPlugins is not started.
			if (helpers.domains.Count > 0)
			{
                try
                {
                    Task.Run(() =>
                    {
                        CheckPlugins();
                    });
                }
                catch {}
			}

			// The backup runs only when autobackup_settings is "1" (also the fallback) and the
			// second item of the tuple from GetLastBackup is false. A failure inside
			// CreateAutoBackup is ignored.
			Task.Run(()=>
				{
					var autoBackupSetting = "";
					cxmlini.GetSettings(objH.XMLPath(), "settings", "autobackup_settings", "1", ref autoBackupSetting);
					if (autoBackupSetting == "1" && !objH.GetLastBackup().Item2)
					{
						try
						{
							objH.CreateAutoBackup();
						}
						catch 
						{}
					}
				});
		}

		/// <summary>
		/// Compares the installed plugins in helpers.domains with the list returned by
		/// objH.GetAvailablePlugins. When newer versions exist, it asks the user on the main thread
		/// whether to fetch them. It runs on a pool thread started by RunThreads, and any error
		/// reaching the outer block ends the check without a message.
		/// </summary>
		private void CheckPlugins()
		{
			try
			{
				helpers objH = new helpers();
				Hashtable update_urls = new Hashtable();
				Hashtable availablePluginAssemblies = new Hashtable();
				// Each non-blank line is tab-separated: column 0 is the plugin name, column 1 its
				// path or URL, and column 3, when present and non-blank, its version. For example,
				// "Sample\tpath\tx\t1.4.2" yields name Sample and version 1.4.2, while a line with
				// fewer than four columns keeps 0.0.0. A line with no tab at all makes
				// pluginInfo[1] throw, which ends the whole check through the outer catch.
				foreach (string plugin_path in objH.GetAvailablePlugins().Split("\n".ToCharArray()))
				{
					if (plugin_path.Trim().Length > 0)
                    {
                        var pluginInfo = plugin_path.Split("\t".ToCharArray());
						helpers.plugin_funct pluginObject = new helpers.plugin_funct();
						pluginObject.name = pluginInfo[0];
                        var pluginName = pluginObject.name;
                        // Only the first line seen for a given name is kept; later lines with the
                        // same name are ignored.
                        if (!availablePluginAssemblies.ContainsKey(pluginName))
                        {
                            pluginObject.version = "0.0.0";
                            pluginObject.path = pluginInfo[1];
                            if (pluginInfo.Length > 3 && pluginInfo[3].Trim().Length > 0)
                            {
                                pluginObject.version = pluginInfo[3].Trim();
                            }
                            availablePluginAssemblies.Add(pluginName, pluginObject);
                        }
                    }
				}

				string[] sKeys = new string[helpers.domains.Count];
				helpers.domains.Keys.CopyTo(sKeys, 0);

                string updateList = "";
                try
                {
                    foreach (string s in sKeys)
                    {
                        helpers.plugin_funct plugin = new helpers.plugin_funct();
                        plugin = (helpers.plugin_funct)helpers.domains[s];
                        if (availablePluginAssemblies.ContainsKey(plugin.name))
                        {
                            // System.Version compares component by component as numbers, so an
                            // installed 1.9 counts as older than an available 1.10, where a string
                            // comparison would say otherwise. A version string Version.Parse
                            // cannot read throws, and the inner catch then stops the scan while
                            // keeping the updates already collected.
                            if (!string.IsNullOrEmpty(((helpers.plugin_funct)availablePluginAssemblies[plugin.name]).version)
                                && System.Version.Parse(plugin.version) < System.Version.Parse(((helpers.plugin_funct)availablePluginAssemblies[plugin.name]).version))
                            {
                                // update_urls is keyed by plugin name, so each name contributes at
                                // most one URL and appears at most once in updateList.
                                if (!update_urls.ContainsKey(plugin.name))
                                {
                                    update_urls.Add(plugin.name, ((helpers.plugin_funct)availablePluginAssemblies[plugin.name]).path);
                                    updateList += plugin.name + ";";
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
                // updateList has a ';' after every name, so the trailing one is trimmed before the
                // prompt: "A;B;" becomes "A;B".
                if (update_urls.Count > 0)
                {
                    updateList = updateList.TrimEnd(";".ToCharArray());
                    // The prompt and the downloads go through InvokeOnMainThread because this
                    // method runs on a pool thread, and AppKit windows must be used from the main
                    // thread.
                    InvokeOnMainThread(()=>
                    {
                        if (objH.MessageBox(this, "The following plugins have been updated: " + updateList + ".\nWould you like to update these plugins?", "Plugin Updates Available", true, true))
                        {
                            foreach (string url in update_urls.Values)
                            {
                                // Paths that contain a fixed host string are fetched with
                                // objH.DownloadPluginFile. Any other value is handed to
                                // Process.Start for the system to open.
                                if (url.IndexOf("marcedit.docs.example") > -1)
                                {
                                    objH.DownloadPluginFile(url);
                                }
                                else
                                {
                                    System.Diagnostics.Process.Start(url);
                                }
                            }

                            // The closing notice says the updates apply on restart; nothing here
                            // reloads the plugins already held in helpers.domains.
                            objH.MessageBox(this, "These plugins will be updated when MarcEdit restarts.", "", false, false);
                        }
                    });
                }
            }
            catch
            { }
		}


		#region menu code
		/// <summary>
		/// Shows a new frmFileCharacterizationsController window, centred and owned by this
		/// controller.
		/// </summary>
		private void MnuToolsGenerateReportsFileCharacterizations_Activated(object sender, EventArgs e)
		{
			frmFileCharacterizationsController controller = new frmFileCharacterizationsController();
			controller.Window.Center();
			controller.ShowWindow(this);
		}

		/// <summary>
		/// Builds a material-type report. It asks for a record file, converts it to line-based text
		/// if needed and tallies each record's type from its leader line. It adds a format detail
		/// from the 008 or, failing that, from 245 $h, then shows the totals in a results window.
		/// Every exception, including one from a line too short for the Substring calls, lands in
		/// the empty catch at the end, so the report simply stops without a message.
		/// </summary>
		private void MnuToolsGenerateReportsMaterialTypes_Activated(object sender, EventArgs e)
		{
			helpers objH = new helpers();
			Hashtable hashTotals = new Hashtable();
			Hashtable hashCounts = new Hashtable();

			// The eight categories start at zero. Only categories with a total above zero are
			// printed, so empty ones never appear in the report.
			hashTotals.Add("Books",0);
			hashTotals.Add("Continuing Resources", 0);
			hashTotals.Add("Visual Materials", 0);
			hashTotals.Add("Mixed Materials", 0);
			hashTotals.Add("Maps", 0);
			hashTotals.Add("Scores", 0);
			hashTotals.Add("Sound Recordings", 0);
			hashTotals.Add("Computer Files", 0);

			string sTemp = "";
			string sData = "";

			string sLDR = "";
			string sField = "";
			// blExtended and sType carry state from a record's leader line to its later 008 and
			// 245 lines, which relies on the leader coming first in each record. A leader whose
			// type byte matches no case leaves sType as the previous record's value (empty for the
			// first record), and that record's details are filed under it.
			bool blExtended = false;
			string sType = "";
			try
			{
				string inPath = "";
				string tempPath = "";

				// The last-used open folder, with UserDataPath as fallback, seeds the dialog; an
				// empty result means the dialog was cancelled.
				cxmlini.GetSettings(objH.XMLPath(), "settings", "open", objH.UserDataPath(), ref inPath);
				inPath = objH.OpenDialog(this, "Select File for Report", inPath, new string[] { "*.mrc" },true);
				if (inPath == "")
				{
					//User said Cancel
					return;
				}
				if (!File.Exists(inPath))
				{
					objH.MessageBox(this, "Defined file does not appear to exist.", "", false, false);
					return;
				}

				frmStatusController statusController = new frmStatusController();
				statusController.Window.Center();
				statusController.ShowWindow(this);
				statusController.Window.Title = "Generating Report";
				statusController.SetStatus("MarcEdit: Generating Report");
				objH.DoEvents();

				// Files not already in the line-based form are run through the engine's ReadMarc
				// into a fresh temp file. tempPath differing from inPath later tells the cleanup
				// step that there is a temp file to delete.
				if (!objH.IsMnemonicFile(inPath))
				{
					int iTemp = 0;
					tempPath = objH.GenerateTempFile();
					var engine = objH.CreateMARCEngine();
					engine.ReadMarc(ref inPath, ref tempPath, out iTemp);
				} else tempPath = inPath;

				// Reads as UTF-8 with byte-order-mark detection turned off, so a mark at the start
				// of the file would stay in the first line as a character.
				StreamReader sr = new StreamReader(tempPath, new UTF8Encoding(false),false);
				while (sr.Peek() > -1)
				{
					sData = sr.ReadLine();
					// Blank lines are skipped before any Substring call is made on them.
					if (sData.Trim().Length != 0)
					{

						// Leader lines are recognised case-insensitively as =LDR or =000, and the
						// type bytes are read at indexes 12 and 13. For "=LDR  00000nam a2200000 a
						// 4500", the six-character "=LDR  " prefix puts 'a' at index 12 and 'm' at
						// 13, so the record counts as Books.
						if (sData.Substring(0, 4).ToLower() == "=ldr" || sData.Substring(0,4).ToLower() == "=000")
						{
							//check materials
							string sByte = sData.Substring(12, 1);
							string sByte2 = sData.Substring(13,1);
							blExtended = false;
							switch (sByte.ToLower())
							{
								case "a":
								case "t":
									// For types a and t, the second byte decides: a, c, d or m
									// count as Books, and any other byte as Continuing Resources.
									// Only the first byte is lowercased, so this regex test is
									// case-sensitive.
									if (new Regex("[acdm]").IsMatch(sByte2))
									{
										hashTotals["Books"] = (int)hashTotals["Books"] + 1;
										sType = "Books";
									}
									else 
									{
										hashTotals["Continuing Resources"] = (int)hashTotals["Continuing Resources"]+1;
										sType = "Continuing Resources";
									}
									break;
								case "g":
								case "k":
								case "r":
								case "o":
									hashTotals["Visual Materials"] = (int)hashTotals["Visual Materials"] + 1;
									sType = "Visual Materials";
									break;
								case "p":
									hashTotals["Mixed Materials"] = (int)hashTotals["Mixed Materials"] + 1;
									sType = "Mixed Materials";
									break;
								case "e":
								case "f":
									hashTotals["Maps"] = (int)hashTotals["Maps"] + 1;
									sType = "Maps";
									break;
								case "c":
								case "d":
									hashTotals["Scores"] = (int)hashTotals["Scores"] + 1;
									sType = "Scores";
									break;
								case "i":
								case "j":
									hashTotals["Sound Recordings"] = (int)hashTotals["Sound Recordings"] + 1;
									sType = "Sound Recordings";
									break;
								case "m":
									hashTotals["Computer Files"] = (int)hashTotals["Computer Files"] + 1;
									sType = "Computer Files";
									break;
								// Types matching no case add to no total and leave sType
								// unchanged.
								default:
									break;
							}
						}
						else if (sData.Substring(0, 4) == "=008")
						{
							//Check 008
							sTemp = "";
							// With the same six-character "=008  " prefix, index 29 is character
							// 23 of the field data and index 35 is character 29. Maps and Visual
							// Materials read the later position, every other type the earlier one.
							if (sType == "Maps" || sType == "Visual Materials")
							{
								sTemp = sData.Substring(35, 1);
							}
							else
							{
								sTemp = sData.Substring(29, 1);
							}
							// A recognised code becomes a label. An unrecognised code becomes
							// empty, which skips counting and leaves blExtended false, so the 245
							// $h fallback can still apply to this record.
							switch (sTemp.ToLower())
							{
								case "a":
									sTemp = "Microfilm";
									break;
								case "b":
									sTemp = "Microform";
									break;
								case "c":
									sTemp = "Microopaque";
									break;
								case "d":
									sTemp = "Large Print";
									break;
								case "f":
									sTemp = "Brailie";
									break;
								case "o":
									sTemp = "Online";
									break;
								case "q":
									sTemp = "Direct Electronic";
									break;
								case "r":
									sTemp = "Regular Print Reproduction";
									break;
								case "s":
									sTemp = "Electronic";
									break;
								default:
									sTemp = "";
									break;
							}
							if (sTemp != "")
							{
								blExtended = true;
								// Details are keyed as type_label, for example "Books_Online", and
								// each key counts up from 1.
								if (!hashCounts.ContainsKey(sType + "_" + sTemp))
								{
									hashCounts.Add((sType + "_" + sTemp), 1);
								}
								else
								{
									hashCounts[sType + "_" + sTemp] = (int)hashCounts[sType + "_" + sTemp] + 1;
								}
							}
						}
						else if (sData.Substring(0, 4) == "=245")
						{
							sTemp = "";
							// The 245 $h text is used only when no 008 label was counted for the
							// current record. The check on "$h" also guarantees that one split
							// piece starts with 'h'.
							if (!blExtended && sData.IndexOf("$h") > -1)
							{
								//Proceed with extended info...we don't have anything else to rely on...
								string[] sFields = sData.Split("$".ToCharArray());
								foreach (String s in sFields)
								{
									if (s.StartsWith("h"))
									{
										// Splitting "=245  10$aTitle$h[electronic resource]
										// /$cAuthor" on '$' gives the piece "h[electronic
										// resource] /". Dropping the code, the brackets and the
										// trailing " /.:;" leaves "electronic resource", and the
										// next line raises its first letter to give "Electronic
										// resource".
										sTemp = s.Substring(1).Replace("[", "").Replace("]", "").TrimEnd(" /.:;".ToCharArray());
										sTemp = sTemp.Substring(0, 1).ToUpper() + sTemp.Substring(1);
										break;
									}
								}
								if (!hashCounts.ContainsKey(sType + "_" + sTemp))
								{
									hashCounts.Add((sType + "_" + sTemp), 1);
								}
								else
								{
									hashCounts[sType + "_" + sTemp] = (int)hashCounts[sType + "_" + sTemp] + 1;
								}
							}

						}
					}
				}
				sr.Close();
				frmResultsController control = new frmResultsController();
								
				// Category names and detail keys are sorted, so categories print alphabetically,
				// each followed by its own details. A Books total of 2 with one "Books_Online" key
				// prints "Books: 2" and then a tab-indented "Online: 1", because
				// Substring(s.Length + 1) drops the category and the underscore.
				string[] sKeys = new string[hashTotals.Count];
				string[] sKeys2 = new string[hashCounts.Count];

				string sResult = "Material Type Report Results" + Environment.NewLine + Environment.NewLine;
                

                hashTotals.Keys.CopyTo(sKeys, 0);
				hashCounts.Keys.CopyTo(sKeys2, 0);
				Array.Sort(sKeys2);
                Array.Sort(sKeys);
				foreach (string s in sKeys)
				{ 
				if ((int)hashTotals[s] > 0)
					{ 
						sResult += s + ": " + Convert.ToString((int)hashTotals[s]) + Environment.NewLine;
						foreach (String s2 in sKeys2)
						{
							if (s2.StartsWith(s))
							{
								sResult += "\t" + s2.Substring(s.Length + 1) + ": " + Convert.ToString((int)hashCounts[s2]) + Environment.NewLine;
							}
						}
					}
				}

				// Only the converted temp file is deleted; the user's own file is left untouched
				// when it was read directly.
				if (tempPath != inPath)
				{
					//delete the temp file...
					try
					{
						File.Delete(tempPath);
					}
					catch {}
				}
				statusController.Close();
				control.Window.Center();
				control.ShowWindow(this);
				// The report text is loaded as a message into a new results window, after the
				// status window has been closed.
				control.LoadResultsScreen(sResult,frmResultsController.LOAD_TYPE.message_type);
				objH.DoEvents();
			}
			catch {}

		}

		/// <summary>
		/// Writes a tab-separated field report. After an input file and an output .txt are chosen,
		/// it converts the input to line-based text if needed and counts how many lines carry each
		/// tag. It also counts how often each subfield code appears under that tag, then writes the
		/// sorted result and confirms with a message. Cancelling either dialog returns before
		/// anything is written, and any later exception ends the report silently through the empty
		/// catch.
		/// </summary>
		private void MnuToolsGenerateReportsFieldCount_Activated(object sender, EventArgs e)
		{
			helpers objH = new helpers();

			string sPath = "";
			string sSetting = "";
			string tPath = "";
			string sTitle_Field = "Field";
			string sTitle_Subfield = "Subfield";
			string sTitle_Total = "Total";
			string inPath = "";
			try
			{
				cxmlini.GetSettings(objH.XMLPath(), "settings", "open", objH.UserDataPath(), ref sPath);
				inPath = objH.OpenDialog(this, "Select File for Report", sPath, new string[] { "*.mrc" },true);
				if (inPath == "")
				{
					//User said Cancel
					return;
				}
				if (!File.Exists(inPath))
				{
					objH.MessageBox(this, "Defined file does not appear to exist.", "", false, false);
					return;
				}
				cxmlini.GetSettings(objH.XMLPath(), "settings", "save", objH.UserDataPath(), ref sPath);
				
				sSetting = objH.SaveDialog(this.Window, "Save File", sPath, new string[] { "txt" });

				if (sSetting.Length != 0)
				{
					// The save folder is remembered as everything before the last path separator,
					// so "/tmp/out/report.txt" is stored as "/tmp/out".
					cxmlini.SaveSettings(objH.XMLPath(), "settings", "save", sSetting.Substring(0, sSetting.LastIndexOf(Path.DirectorySeparatorChar.ToString())));
				}
				else
				{
					return;
				}
				UTF8Encoding outFile = new UTF8Encoding(false);
				// The output file is created or truncated here, before any record is read, and
				// stays open until the writer is closed at the end.
				FileStream fs = new FileStream(sSetting, FileMode.Create, FileAccess.Write);
				IDictionaryEnumerator idEnum;

				Hashtable hashCount = new Hashtable();
				int iCount = 0;
				string[] sTemp;
				Hashtable hashFields = new Hashtable();
				string sTempLeader = "";
				string sData = "";

				frmStatusController control = new frmStatusController();
				control.Window.Center();
				control.ShowWindow(this);
				control.Window.Title = "Generating Report";
				control.SetStatus("MarcEdit: Generating Report");
				objH.DoEvents();

				// As in the material-type report, a converted temp file is used only when the
				// input is not already line-based, and tPath differing from inPath marks it for
				// deletion.
				if (!objH.IsMnemonicFile(inPath))
				{
					int error = 0;
					tPath = objH.GenerateTempFile();
					var engine = objH.CreateMARCEngine();
					engine.ReadMarc(ref inPath, ref tPath, out error);
				}
				else
				{
					tPath = inPath;
				}
				StreamReader sr = new StreamReader(tPath, Encoding.UTF8);

				while (sr.Peek() > -1)
				{
					sData = sr.ReadLine();
					if (sData.Trim().Length != 0)
					{
						// Leader lines are renamed to tag 000 so they are counted and sorted like
						// any other tag: "=LDR  00000nam" becomes "=000  00000nam".
						if (sData.Substring(0, 4).ToLower() == "=ldr")
						{
							sData = "=000" + sData.Substring(4, sData.Length - 4);
						}
						// Lines of four characters or fewer carry nothing after the tag and are
						// skipped. The tag is read as characters 1 to 3, just after the leading
						// '='.
						if (sData.Length > 4)
						{
							sTempLeader = sData.Substring(1, 3);
							sTemp = sData.Split("$".ToCharArray());
							if (!hashFields.ContainsKey(sTempLeader))
							{
								hashFields.Add(sTempLeader, new Hashtable());
							}

							// Piece 0 is everything before the first '$', so counting starts at
							// piece 1, whose first character is the subfield code. "=245
							// 10$aTitle$bRest$aMore" adds 2 to $a and 1 to $b under 245. Empty
							// pieces, as produced by "$$", are skipped.
							for (iCount = 1; iCount < sTemp.Length; iCount++)
							{
								Hashtable hashTemp;
								hashTemp = (Hashtable)hashFields[sTempLeader];
								if (sTemp[iCount].Length >= 1)
								{
									if (hashTemp.ContainsKey(sTemp[iCount].Substring(0, 1)))
									{
										hashTemp[sTemp[iCount].Substring(0, 1)] = Convert.ToInt32(hashTemp[sTemp[iCount].Substring(0, 1)].ToString()) + 1;
										hashFields[sTempLeader] = hashTemp;
									}
									else
									{
										hashTemp.Add(sTemp[iCount].Substring(0, 1), 1);
										hashFields[sTempLeader] = hashTemp;
									}
								}
							}

							// hashCount counts lines per tag, so a file with three 650 lines adds
							// 3 to 650 regardless of how many subfields they hold.
							if (hashCount.ContainsKey(sData.Substring(1, 3)))
							{
								hashCount[sData.Substring(1, 3)] = Convert.ToInt32(hashCount[sData.Substring(1, 3)].ToString()) + 1;
							}
							else
							{
								hashCount.Add(sData.Substring(1, 3), 1);
							}

						}
					}
				}
				sr.Close();

				// Tags are sorted, but subfields come out in the Hashtable's own enumeration
				// order, which is not sorted. Each tag row holds the tag, an empty subfield column
				// and the line count, followed by one tab-indented "$code" row per subfield.
				string[] sKeys = new string[hashCount.Keys.Count];
				hashCount.Keys.CopyTo(sKeys, 0);
				Array.Sort(sKeys);
				int icounter2 = 0;
				sData = sTitle_Field + "\t" + sTitle_Subfield + "\t" + sTitle_Total + Environment.NewLine;

				//Try to get the total counts into a hash table to be able to iterate them.
				//this way we can apppend the total rather easily.
				foreach (string s in sKeys)
				{
					if (Convert.ToInt32(hashCount[s].ToString()) > 0)
					{
						idEnum = ((Hashtable)hashFields[s]).GetEnumerator();
						icounter2++;
						sData += s.PadRight(3, '0') + "\t\t" + hashCount[s] + Environment.NewLine;

						while (idEnum.MoveNext())
						{
							sData += "\t" + "$" + idEnum.Key + "\t" + idEnum.Value + Environment.NewLine;
						}
					}
				}

				// The conversion temp file is removed before the report is written; a failed
				// delete is ignored and leaves the file behind.
				if (tPath != inPath)
				{
					//delete the temp file...
					try
					{
						File.Delete(tPath);
					}
					catch
					{}
				}

				control.Close();

				// The writer takes over the FileStream opened earlier and writes UTF-8 without a
				// byte-order mark; closing the writer also closes that stream.
				StreamWriter sw = new StreamWriter(fs, outFile);
				sw.Write(sData);
				sw.Close();
				objH.MessageBox(this, "Your report has been generated", "", false, false);

			}
			catch
			{}

		}

		/// <summary>
		/// Opens a fixed documentation page through Process.Start instead of a window of this
		/// application; the next three handlers do the same with other pages.
		/// </summary>
		private void CmdWorkWithLinkedData_Activated(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start("http://marcedit.docs.example/working-with-linked-data-in-marcedit");
		}

		private void CmdConvertCharacters_Activated(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start("http://marcedit.docs.example/learning_marcedit/9-2/dealing-with-character-encodings-in-marcedit/");
		}

		private void CmdMergeMARCdata_Activated(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start("http://marcedit.docs.example/learning_marcedit/9-2/chapter-4-merging-marc-data-sets/");
		}

		private void CmdHarvestOAIData_Activated(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start("http://marcedit.docs.example/harvest-oai-data-in-marcedit");
		}

		/// <summary>
		/// Shows a new frmClusteringController window, centred and owned by this controller.
		/// </summary>
		private void CmdClustering_Activated(object sender, EventArgs e)
		{
			helpers objH = new helpers();

			frmClusteringController clusterController = new frmClusteringController();
			clusterController.Window.Center();
			clusterController.ShowWindow(this);
		}

		private void MnuToolsVirtualKeyboard_Activated(object sender, EventArgs e)
		{
			//virtual keyboard
			virtualkeyboardController vkController = new virtualkeyboardController();

			vkController.Window.Center();
			vkController.ShowWindow(this);
		}

        //OmniHelp
        private void CmbOmniHelp_Activated(object sender, EventArgs e)
        {
            // Fires when the user commits an entry in the help combo. The current combo text and
            // pContext_Hash go to OpenOmniHelpTopic, with this window as the parent.
            helpers objH = new helpers();            

            string chosenStr = cmbOmniHelp.StringValue;
            clsOmniHelp objOmniHelp = new clsOmniHelp();
            //call OpenHelp Method
            objOmniHelp.OpenOmniHelpTopic(this.Window, pContext_Hash, cmbOmniHelp.StringValue);
        }

        /// <summary>
        /// Shows a new frmOCLCClassifyController window, centred and owned by this controller.
        /// </summary>
        private void MnuToolGenerateCallNumbers_Activated(object sender, EventArgs e)
        {
            frmOCLCClassifyController classifyController = new frmOCLCClassifyController();

            classifyController.Window.Center();
            classifyController.ShowWindow(this);
        }

        /// <summary>
        /// Runs on every text change in the help combo. Help_TextChanged receives the combo and the
        /// topic list by reference, and the field is then reassigned from the possibly replaced
        /// combo reference. Finally, the popUp: selector is sent to the combo's cell to open its
        /// list.
        /// </summary>
        private void CmbOmniHelp_Changed(object sender, EventArgs e)
        {
            NSComboBox combo = cmbOmniHelp;
            clsOmniHelp objOmniHelp = new clsOmniHelp();
            objOmniHelp.Help_TextChanged(ref combo, ref pContext_Collection);
            this.cmbOmniHelp = combo;
            cmbOmniHelp.Cell.PerformSelector(new Selector("popUp:"));
        }

        /// <summary>
        /// Initialize_Help is given the main toolbar and fills both help collections by reference,
        /// and each topic string is then wrapped as an NSObject and added to cmbOmniHelp. Called
        /// once from AwakeFromNib, before the combo handlers are attached.
        /// </summary>
        private void LoadOmniHelp()
        {
            clsOmniHelp objOmniHelp = new clsOmniHelp();
            objOmniHelp.Initialize_Help(this.mainToolbar, ref pContext_Hash, ref pContext_Collection);
                        
            foreach (string strCb in pContext_Collection)
            {
                cmbOmniHelp.Add(NSObject.FromObject(strCb));
            }
        }

        /// <summary>
        /// The delimited-text button reuses the menu handler, passing this controller as the
        /// sender.
        /// </summary>
        private void CmdDelimitedText_Activated(object sender, EventArgs e)
        {
            MnuToolsDelimitedTextTranslator_Activated(this, new EventArgs());
        }

        private void CmdEditMarcFile_Activated(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://marcedit.docs.example/learning_marcedit/welcome-to-marcedit/chapter-3-editing-my-first-record/");
        }

        /// <summary>
        /// Shows a new frmPluginManagerController window, centred and owned by this controller.
        /// </summary>
        private void MnuPluginOpenPluginManager_Activated(object sender, EventArgs e)
        {
            frmPluginManagerController controller = new frmPluginManagerController();
            controller.Window.Center();
            controller.ShowWindow(this);
        }

        /// <summary>
        /// Removes files in the log folder that were last written more than 14 days ago. It runs on
        /// a pool thread from RunThreads. A file that cannot be inspected or deleted is skipped,
        /// and a failure to list the folder ends the pass quietly.
        /// </summary>
        private void CleanLogs()
        {
            try
            {
                helpers objH = new helpers();

                foreach (string file in Directory.GetFiles(objH.LogDataPath()))
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            FileInfo fi = new FileInfo(file);
                            // The test is strictly greater than 14 days: a file last written 14.5
                            // days ago is deleted, and one written exactly 14 days ago is kept.
                            if ((DateTime.Now - fi.LastWriteTime).TotalDays > 14)
                            {
                                File.Delete(file);
                            }
                        }
                        catch
                        {
                            //Swallow
                        }

                    }
                }
            }
            catch
            {
                //swallow error
            }
        }


        /// <summary>
        /// LoadWindow loads the nib explicitly before LoadValues receives two empty strings, and
        /// only then is the window shown.
        /// </summary>
        private void MnuAdvancedLogManagement_Activated(object sender, EventArgs e)
        {
            frmLogManagerController controller = new frmLogManagerController();
            helpers objH = new helpers();
            controller.Window.Center();
            controller.LoadWindow();
            controller.LoadValues("","");
            controller.ShowWindow(this);
        }

        /// <summary>
        /// Hands the log folder path to Process.Start, so the system opens the folder itself.
        /// </summary>
        private void MnuViewAllLogFiles_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            System.Diagnostics.Process.Start(objH.LogDataPath());
        }
        /// <summary>
        /// Tries to delete every file in the log folder. A file that refuses deletion, such as one
        /// still held open, is skipped silently, which is why the closing message speaks of files
        /// not in use.
        /// </summary>
        private void MnuDeleteLogFiles_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            foreach (String file in Directory.GetFiles(objH.LogDataPath()))
            {
                if (File.Exists(file))
                {
                	try
                	{
                    	File.Delete(file);
                	} catch {}    
                }
            }
            objH.MessageBox(this, "Log files not in use at: " + objH.LogDataPath() + " have been deleted.", "", false, false);
        }

        /// <summary>
        /// Opens an empty record editor and a harvester whose pCaller is that editor. The editor is
        /// shown first so the harvester can then be shown with the editor's window as its owner.
        /// </summary>
        private void MnuToolsHarvestOAI_Activated(object sender, EventArgs e)
        {
            frmMarcEditorController editorController = new frmMarcEditorController();
            frmOAIHarvesterController oaiHarvester = new frmOAIHarvesterController();
            editorController.Window.Center();
            oaiHarvester.pCaller = editorController;
            oaiHarvester.Window.Center();
            editorController.ShowWindow(this);
            oaiHarvester.ShowWindow(editorController.Window);
        }

        private void MnuToolsMARCSQLExplorer_Activated(object sender, EventArgs e)
        {
            // Shows a new frmSQLExplorerController window, centred and owned by this controller.
            frmSQLExplorerController sqlExplorerController = new frmSQLExplorerController();

            sqlExplorerController.Window.Center();
            sqlExplorerController.ShowWindow(this);

        }

        private void MnuToolsUnimarcTools_Activated(object sender, EventArgs e)
        {
            frmUnimarcController unimarcController = new frmUnimarcController();

            unimarcController.Window.Center();
            unimarcController.ShowWindow(this);
        }

        private void MARCNextButton_Activated(object sender, EventArgs e)
        {
            // Shows a new frmMARCNextController window, centred and owned by this controller.
            frmMARCNextController controller = new frmMARCNextController();
            controller.Window.Center();
            controller.ShowWindow(this);
        }

        /// <summary>
        /// frmMARCUtilitiesController hosts several tool pages, and the tabpages value passed to
        /// its constructor selects the page shown, here character_conversion. The split, join,
        /// batch and tabbed handlers open the same window on their own pages.
        /// </summary>
        private void MnuCharacterSetConvert_Activated(object sender, EventArgs e)
        {
            frmMARCUtilitiesController utilitiesController = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.character_conversion);

            utilitiesController.Window.Center();
            utilitiesController.ShowWindow(this);
        }

        private void MnuToolsCharacterset_Activated(object sender, EventArgs e)
        {
            // Shows a new frmCharacterDetectionController window, centred and owned by this
            // controller.
            frmCharacterDetectionController charController = new frmCharacterDetectionController();

            charController.Window.Center();
            charController.ShowWindow(this);
        }

        /// <summary>
        /// Import and export share frmOpenRefineController. The two handlers differ only in which
        /// of the two radio states SetRadioValue turns On, and this is set after the window is
        /// shown.
        /// </summary>
        private void MnuToolsOpenRefineImport_Activated(object sender, EventArgs e)
        {
            frmOpenRefineController openrefineController = new frmOpenRefineController();
            openrefineController.Window.Center();
            openrefineController.ShowWindow(this);
            openrefineController.SetRadioValue(NSCellStateValue.On, NSCellStateValue.Off);
        }

        private void MnuToolsOpenRefineExport_Activated(object sender, EventArgs e)
        {
            frmOpenRefineController openrefineController = new frmOpenRefineController();
            openrefineController.Window.Center();
            openrefineController.ShowWindow(this);
            openrefineController.SetRadioValue(NSCellStateValue.Off, NSCellStateValue.On);
        }

        private void MnuToolsVerifyURLs_Activated(object sender, EventArgs e)
        {
            frmURLValidateController urlValidateController = new frmURLValidateController();

            urlValidateController.Window.Center();
            urlValidateController.ShowWindow(this);
        }

        private void MnuToolsExtractDeleteSelected_Activated(object sender, EventArgs e)
        {
            frmSelectRecordsController selectRecordsController = new frmSelectRecordsController();

            selectRecordsController.Window.Center();
            selectRecordsController.ShowWindow(this);
        }

        /// <summary>
        /// Checks the Z39.50 dependency before opening the client, unless dependency_check in the
        /// config file holds a value other than "yes" (compared case-insensitively; "yes" is also
        /// the fallback). A missing dependency shows install instructions and then asks whether it
        /// was installed some other way. Yes stores "no", so later clicks skip the check, and opens
        /// the client. No returns without opening the client.
        /// </summary>
        private void CmdZ3950_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            string setting = "";
            cxmlini.GetSettings(objH.ConfigPath(), "z3950", "dependency_check", "yes", ref setting);
            if (setting.ToLower() == "yes")
            {
                helpers.YAZ_STATUS status = objH.Check4Z3950();
                if (status == helpers.YAZ_STATUS.missing)
                {
                    objH.MessageBox(this,
                                @"Potential Z39.50 Dependency Error!!!!

It appears that yaz has not been installed.  Z39.50 is only officially supported when installing via HomeBrew using the following commands: 
brew update 
brew install yaz --without-icu4c

", "Z39.50 Dependency Error", false, false);
                    if (objH.MessageBox(this,
                        "Have you installed Yaz via another method (manual compile or MacPorts)? \nIf yes, MarcEdit will disable this dependency check.  Please be aware however, the preference is for the library to be compiled as the universal (preferred) or 64-bit binary and must be able to be found as: libyaz.dylib",
                        "Z39.50 Dependency Error", true, true))
                    {
                        cxmlini.SaveSettings(objH.ConfigPath(), "z3950", "dependency_check", "no");
                    }
                    else
                    {
                        objH.MessageBox(this, "You must install yaz -- preferably using homebrew, in order to use the Z39.50 functionality.  Existing.", "", false, false);
                        return;
                    }
                }
                else if (status == helpers.YAZ_STATUS.not_universal)
                {
                    // A not_universal result only shows a warning; the method still goes on to
                    // open the client.
                    objH.MessageBox(this, 
                                    @"Potential Z39.50 Dependency Error!!!!

It appears that yaz has been installed but not as a universal install.  Z39.50 is only officially supported when installing via HomeBrew as a universal image.  Reinstall yaz using the following commands: 
brew uninstall yaz 
brew update 
brew install --universal yaz --without-icu4c", "Z39.50 Dependency Error", false, false);
                }
            }

            // Every path that has not returned reaches this call, which opens the same client
            // window as the menu item.
            MnuToolsZ3950Client_Activated(sender, new EventArgs());
        }

        private void MnuToolsZ3950Client_Activated(object sender, EventArgs e)
        {
            frmZ3950Controller frmZ3950 = new frmZ3950Controller();
            frmZ3950.Window.Center();
            // The client window is owned by clsGlobal.global_main_window_object, not by this
            // controller.
            frmZ3950.ShowWindow(clsGlobal.global_main_window_object);
        }

        private void MnuToolsValidateHeadings_Activated(object sender, EventArgs e)
        {
            // Shows a new frmValidateHeadingsController window, centred and owned by this
            // controller.
            frmValidateHeadingsController headingController = new frmValidateHeadingsController();

            headingController.Window.Center();
            headingController.ShowWindow(this);
        }

        private void MnuToolsExportDelimited_Activated(object sender, EventArgs e)
        {
            frmMARCUtilitiesController utilitiesController = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.tabbed);

            utilitiesController.Window.Center();
            utilitiesController.ShowWindow(this);
        }

        private void MnuToolsDelimitedTextTranslator_Activated(object sender, EventArgs e)
        {
            // Also reached from the delimited-text button, which calls this handler directly.
            frmDelimitedTextController delimitedTextController = new frmDelimitedTextController();
            delimitedTextController.Window.Center();
            delimitedTextController.ShowWindow(this);
        }

        private void MnuHelpButton_Activated(object sender, EventArgs e)
        {
            // Opens the fixed help page through Process.Start.
            System.Diagnostics.Process.Start("http://marcedit.docs.example/help");
        }

        private void MnuToolsBuildLinks_Activated(object sender, EventArgs e)
        {


            // Shows a new frmBuildLinksController window, centred and owned by this controller.
            frmBuildLinksController linksForm = new frmBuildLinksController();
            linksForm.Window.Center();
            linksForm.ShowWindow(this);
        }

        /// <summary>
        /// Shows a new update-notification window and then loads the given message into it;
        /// LoadMessage is called after ShowWindow.
        /// </summary>
        private void MainWindowController_OnUpdateStatus(object sender, string sMessage, EventArgs e)
        {
            //Open the notification preferences
            frmUpdateNotificationController frmUpdate = new frmUpdateNotificationController();
            frmUpdate.Window.Center();
            frmUpdate.ShowWindow(this);
            frmUpdate.LoadMessage(sMessage);
        }


        /// <summary>
        /// Fetches the notification text from clsGlobal.MacNotificationURI on a pool thread and
        /// takes its first line as the newest version. When that version is higher than the
        /// installed one, the whole text is shown in an update window on the main thread. Any
        /// failure, such as an unreachable address or a line System.Version cannot parse, ends the
        /// check silently.
        /// </summary>
        private void CheckUpdate()
        {
            string sVersion;
            string data;

            try
            {
               helpers objH = new helpers();

                data = objH.GetWebContent(clsGlobal.MacNotificationURI);
                // Splitting on the newline characters and taking piece 0 gives the first line, so
                // "7.0.20\r\nNotes" yields "7.0.20".
                sVersion = data.Split(Environment.NewLine.ToCharArray())[0].Trim();
                
                if (!string.IsNullOrEmpty(data))
                {
                    NSObject build = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"];
                    NSObject version = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];                    
                    Version currentVersion = new Version (sVersion);
                    // The installed version joins the bundle's short version and its build number:
                    // short version "7.0" with build "15" gives 7.0.15. A remote 7.0.20 compares
                    // higher and the window appears; an equal or lower remote version shows
                    // nothing.
                    Version installedVersion = new Version (version.ToString() + "." + build.ToString());
                    if (currentVersion > installedVersion)
                    {
                            // Window work is sent to the main thread because this method runs
                            // inside the task started by RunThreads.
                            InvokeOnMainThread(() => {
                                frmUpdateNotificationController controller = new frmUpdateNotificationController();
                                controller.Window.Center();
                                controller.ShowWindow(this);
                                controller.LoadMessage("Build #" + sVersion + Environment.NewLine + Environment.NewLine + data);
                            });
                    }
                }
                
            }
            catch {}
        }
        #endregion

        #region button code 
        private void CmdPreferences_Activated(object sender, EventArgs e)
        {
            // Shows a new frmPreferencesController window, centred and owned by this controller.
            frmPreferencesController userSettings = new frmPreferencesController();
            userSettings.Window.Center();
            userSettings.ShowWindow(this);

        }

        private void GoHome_Activated(object sender, EventArgs e)
        {
            // Opens the fixed home page through Process.Start.
            System.Diagnostics.Process.Start("http://marcedit.docs.example");
        }

        private void RDAButton_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            // Shows a new frmRDAHelperController window, centred and owned by this controller.
            frmRDAHelperController rdaController = new frmRDAHelperController();
            rdaController.Window.Center();
            rdaController.ShowWindow(this);
        }

        private void ValidatorButton_Activated(object sender, EventArgs e)
        {
            // Reuses the validator menu handler with this controller as the sender.
            MnuToolsMARCValidator_Activated(this,new EventArgs());
        }

        private void MARCJoinButton_Activated(object sender, EventArgs e)
        {
            // Reuses the join menu handler, which opens the utilities window on its join page.
            MnuToolsJoin_Activated(this, new EventArgs());
        }

        private void MARCSplitButton_Activated(object sender, EventArgs e)
        {
            // Reuses the split menu handler, which opens the utilities window on its split page.
            MnuToolsSplit_Activated(this, new EventArgs());
        }

        private void MarcEditorButton_Activated(object sender, EventArgs e)
        {
            // Opens a new, empty frmMarcEditorController window each time, centred and owned by
            // this controller.
            frmMarcEditorController marcController = new frmMarcEditorController();
            marcController.Window.Center();
            marcController.ShowWindow(this);
        }

        private void MnuToolsMARCValidator_Activated(object sender, EventArgs e)
        {
            frmValidatorController controller = new frmValidatorController();
            controller.Window.Center();
            controller.ShowWindow(this);
        }

        private void MnuToolsMerge_Activated(object sender, EventArgs e)
        {
            // Shows a new frmMergeController window, centred and owned by this controller.
            frmMergeController mergeController = new frmMergeController();
            mergeController.Window.Center();
            mergeController.ShowWindow(this);
        }

        private void MnuToolsDuplicationRecords_Activated(object sender, EventArgs e)
        {
            // Shows a new frmDuplicateController window, centred and owned by this controller.
            frmDuplicateController controller = new frmDuplicateController();
            controller.Window.Center();
            controller.ShowWindow(this);
        }

        private void MarcToolsButton_Activated(object sender, EventArgs e)
        {
            //Action happens in window. 
            MarcToolsController mtc = new MarcToolsController();
            mtc.Window.Center();
            // gMain is set before ShowWindow, so the tools window already holds a reference to
            // this controller when it appears.
            mtc.gMain = this; //get our instance
            mtc.ShowWindow(this);
        }

        private void MnuToolsSplit_Activated(object sender, EventArgs e)
        {
            // Same utilities window as the character conversion handler, opened on the split page.
            frmMARCUtilitiesController mtc = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.split);
            mtc.Window.Center();
            mtc.ShowWindow(this);
        }

        private void MnuToolsJoin_Activated(object sender, EventArgs e)
        {
            frmMARCUtilitiesController mtc = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.join);
            mtc.Window.Center();
            mtc.ShowWindow(this);
        }

        private void MnuToolsBatchProcess_Activated(object sender, EventArgs e)
        {
            // Same utilities window, opened on the batch page.
            frmMARCUtilitiesController mtc = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.batch);
            mtc.Window.Center();
            mtc.ShowWindow(this);
        }

        private void MnuOCLCBibUpload_Activated(object sender, EventArgs e)
        {
            // Shows a new frmOCLCUploadBib2WorldCatController window, centred and owned by this
            // controller.
            frmOCLCUploadBib2WorldCatController bibUpload = new frmOCLCUploadBib2WorldCatController();
            bibUpload.Window.Center();
            bibUpload.ShowWindow(this);
        }

        private void MnuOCLCDownloader_Activated(object sender, EventArgs e)
        {
            // Shows a new frmOCLCDownloaderController window, centred and owned by this
            // controller.
            frmOCLCDownloaderController downloader = new frmOCLCDownloaderController();
            downloader.Window.Center();
            downloader.ShowWindow(this);
        }

        private void MnuOCLCRecordsHoldings_Activated(object sender, EventArgs e)
        {
            // Shows a new frmOCLCUpdateHoldingsController window, centred and owned by this
            // controller.
            frmOCLCUpdateHoldingsController controller = new frmOCLCUpdateHoldingsController();
            controller.Window.Center();
            controller.ShowWindow(this);
        }
        #endregion


        #region Plug-in handling

        /// <summary>
        /// Runs a plugin from its menu item. It looks up the plugin_funct in helpers.domains by the
        /// item's tooltip, which AwakeFromNib set to the plugin's obj_name, and passes its assembly
        /// with this controller to objH.RunPlugin.
        /// </summary>
        private void Item_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            Assembly assembly = null;
            try
            {
                var plugin_name = ((NSMenuItem)sender).ToolTip;
                
                // A sender that is not an NSMenuItem, or a tooltip with no matching entry, throws
                // inside this try and shows the load-error message instead. RunPlugin itself sits
                // outside the try.
                assembly = ((helpers.plugin_funct)helpers.domains[plugin_name]).assembly;
            }catch (Exception er) 
            {
                objH.MessageBox(this, "Unable to load the plug-in.  Error message to follow:\n" + er.Message, "", false, false);
                return;
            }
            objH.RunPlugin(assembly, this);
        }
        #endregion

    }

}
