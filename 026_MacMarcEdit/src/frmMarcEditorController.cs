/*
 * Controller for a MARC record editor window, built on an AppKit NSWindowController. When the nib
 * loads, AwakeFromNib wires every menu item and navigation button to its handler. It then reads
 * settings through cxmlini to set the editor encoding, font, logging, the auto-save timer, the ILS
 * and OCLC menus and the plugin menu. The record-deletion handlers all follow one path: they save
 * the editor contents to a temporary file, pass it with pEncoding to an edit object, and then
 * either register a special undo or delete the temporary files. The transliteration handlers pull
 * text from the editor and open a transliteration window, preloading that text when there is any.
 */
using System;
using System.Text;
using AppKit;
using Foundation;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Web;



namespace Mac_MarcEdit {
	[Register ("frmMarcEditorController")]
	public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
	{
		const int CHUNK_SIZE = 8256;
		/// <summary>
		/// Windows code page number for UTF-8. SetEncoding compares against it so that this code
		/// page maps to a UTF8Encoding without a byte order mark rather than to
		/// Encoding.GetEncoding.
		/// </summary>
		const int CP_UTF8 = 65001;

		bool ptxt_change = false;
		bool pmanual_change = false;
		internal frmTaskEditorController pTEditor;
		internal bool bRunLogging = false;

		System.Collections.Hashtable records_keys;
		string pLoaded_File = "";
		string select_source_file = "";
		System.Collections.Hashtable tasks_in_process = new System.Collections.Hashtable();
		System.Collections.Hashtable objRecentList = new System.Collections.Hashtable ();
		long pcurrentpage = 0;
		long pMaxPage = 0;
		long ptotalrecords = 0;
		long pback_currentpage = 0;
		long pback_maxpage = 0;
		long pback_totalrecords =0;
		string tmp_task_special_file = "";
		/// <summary>
		/// Indexes into the class's keyed collections below are plain Hashtable and ArrayList
		/// instances, so values read from them must be cast by the caller.
		/// </summary>
		file_types pedit_stream;

		internal string gTempSpecial = "";
		internal string gModFile = "";
		internal helpers.XMLTYPES g_enumXML;
		/// <summary>
		/// Text encoding for the editor. It is set by SetEncoding and by AwakeFromNib, and passed
		/// to CreateMEditObject by the record-deletion handlers, so both setters must agree on how
		/// a setting string maps to an encoding.
		/// </summary>
		internal System.Text.Encoding pEncoding;
		internal System.Collections.ArrayList File_Positions = new System.Collections.ArrayList();
		internal System.Collections.Hashtable Page_Table = new System.Collections.Hashtable();
		internal bool IsPreview = false;
		internal bool LoadOverride =false;
		internal bool gboolIsXML = false;
		internal string array_DestFile = "";
		internal long start_position = (long)0;
		internal long old_start_position = (long)0;
		internal System.Collections.ArrayList array_Extract;
		int export_count = 0;
	
		string pTaskMessage = "";
		/// <summary>
		/// Assigned in AwakeFromNib to the auto-save folder path followed by a new GUID, so each
		/// window instance gets its own auto-save file name.
		/// </summary>
		internal string pAutoSaveFile = "";

		int _pTaskCount;
		int _pTaskSteps;
		int _pTaskSteps_Finished;

		me_taskbroker.TaskManager _pTaskObject;
	

		frmStatusController _pStatus;



		/// <summary>
		/// Static, so every editor window shares one timer field. Each AwakeFromNib with auto-save
		/// enabled assigns a new timer to it, and the last window to load wins.
		/// </summary>
		internal static System.Timers.Timer timer;

		string previewed_mrc_file_name = "";

		internal int pTaskIndex = -1;
		internal bool bTask = false;
		internal bool bool_manual_edit = true;


		internal System.IO.StreamWriter logfilehandler = null;

		bool pbHasRight2Left = false;
        internal bool loadSilent = false;
        bool bdecision = false;

		/// <summary>
		/// Plain read/write wrapper over pTaskMessage with no checks.
		/// </summary>
		public string TaskStatusMessage
		{
			get { return pTaskMessage; }
			set { pTaskMessage = value; }
		}
        

		#region Constructors

		// Called when created from unmanaged code
		public frmMarcEditorController (nint handle) : base(handle)
		{

		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmMarcEditorController (NSCoder coder) : base(coder)
		{
		}
		
		
		#endregion

		/// <summary>
		/// Loads the window from the nib named frmMarcEditor. AwakeFromNib runs once that nib is
		/// loaded.
		/// </summary>
		public frmMarcEditorController () : base("frmMarcEditor")
		{
		}

		/// <summary>
		/// Overrides Close with an empty body, so calling Close on this controller does not run the
		/// base implementation.
		/// </summary>
		public override void Close() {

		}

		/// <summary>
		/// Exposes the shared static timer. It stays null until some window's AwakeFromNib has
		/// found the autosave setting equal to 1.
		/// </summary>
		internal System.Timers.Timer MyTimer {
			get {
				return timer;
			}
		}

		/// <summary>
		/// Auto-save button and status label share the same spot. This pair of methods keeps
		/// exactly one of them visible.
		/// </summary>
		internal void HideAutoSave()
		{
			cmdShowAutoSave.Hidden = true;
			lbStatus.Hidden = false;
		}

		internal void ShowAutoSave()
		{
			cmdShowAutoSave.Hidden = false;
			lbStatus.Hidden = true;
		}

		/// <summary>
		/// Maps a setting string to a System.Text.Encoding and stores it in pEncoding. Empty or
		/// "ansel" (any case) gives code page 1252. "utf8" gives UTF-8 without a BOM. Anything else
		/// is parsed as a code page number, and any failure falls back to UTF-8. With the default
		/// "marc8", Convert.ToInt32 throws, so the result is UTF-8 without a BOM.
		/// </summary>
		public void SetEncoding(string val = "marc8", bool showToolbar = true)
		{
			System.Text.Encoding enc = null;
			// ToLower makes the "ansel" and "utf8" checks case-insensitive, so "UTF8" and "Ansel"
			// match as well.
			if (val != "" && val.ToLower() != "ansel" && val.ToLower() != "utf8") {
				try {
					if (val.IndexOf("(") > -1) {
						// Drops a trailing label in parentheses together with the character before
						// the parenthesis. For "1252 (Western)", '(' is at index 5 and
						// Substring(0, 4) yields "1252". A string starting with '(' gives a length
						// of -1, which throws and lands in the catch.
						val = val.Substring(0, val.IndexOf('(') - 1).Trim();
					} else {
						val = val.Trim();
					}
					Int32 cp = 0;
					cp = Convert.ToInt32(val);
					// 65001 is handled separately so UTF-8 is always built without a BOM instead
					// of taken from GetEncoding.
					if (cp == CP_UTF8) {
						enc = new System.Text.UTF8Encoding(false);
					} else {
						enc = System.Text.Encoding.GetEncoding(cp);
					}
				} catch {
					enc = new System.Text.UTF8Encoding(false);
				}
			} else if (val.ToLower() == "utf8") {
				enc = new System.Text.UTF8Encoding(false);
			} else {
				enc = System.Text.Encoding.GetEncoding(1252);
			}

			pEncoding = enc;

		}

		/// <summary>
		/// Runs after the nib has loaded and the outlets are connected. It sets the auto-save file
		/// name first, then attaches handlers, and then applies the stored settings to the menus,
		/// editor, logging, auto-save and plugins in turn.
		/// </summary>
		public override void AwakeFromNib ()
		{
			helpers h = new helpers();
			// A fresh GUID per window keeps two open editors from writing the same auto-save file.
			string blah = h.AutoSavePath() + String.Format("{0}", System.Guid.NewGuid());
			this.pAutoSaveFile = blah;

            string setting = "";
        
			base.AwakeFromNib ();
			//File
			mnuFileExit.Activated += new EventHandler (MnuFileExit_Activated);
			mnuFileNew.Activated += new EventHandler (MnuFileNew_Activated);
			mnuFileOpen.Activated += new EventHandler (MnuFileOpen_Activated);
			mnuFileSave.Activated += new EventHandler (MnuFileSave_Activated);
			mnuFileSaveAs.Activated += new EventHandler (MnuFileSaveAs_Activated);
			mnuFileReturn2Main.Activated += new EventHandler (MnuFileReturn2Main_Activated);
			mnuFileCompile.Activated += new EventHandler (MnuFileCompile_Activated);
			mnuFileCompileToMARC8.Activated += new EventHandler (MnuFileCompileToMARC8_Activated);
			mnuFileCompileToUTF8.Activated += new EventHandler (MnuFileCompileToUTF8_Activated);
			mnuFileClose.Activated += new EventHandler (MnuFileClose_Activated);
			mnuFileExportOpenRefine.Activated += new EventHandler(MnuFileExportOpenRefine_Activated);
            mnuFileImportOpenRefine.Activated += new EventHandler(MnuFileImportOpenRefine_Activated);
			mnuFilePackage4Debugging.Activated += new EventHandler(MnuFilePackage4Debugging_Activated);
			mnuFileExtractSelected.Activated += new EventHandler(MnuFileExtractSelected_Activated);


			//Edit
			mnuEditJump2Page.Activated += new EventHandler (MnuEditJump2Page_Activated);
			mnuEditJump2Record.Activated += new EventHandler (MnuEditJump2Record_Activated);
			mnuEditFind.Activated += new EventHandler (MnuEditFind_Activated);
			mnuEditReplace.Activated += new EventHandler (MnuEditReplace_Activated);
			mnuEditSpecialUndo.Activated += new EventHandler (MnuEditSpecialUndo_Activated);
			mnuEditConvertClipboard2Marc8.Activated += new EventHandler (MnuEditConvertClipboard2Marc8_Activated);
			mnuEditConvertClipboard2UTF8.Activated += new EventHandler (MnuEditConvertClipboard2UTF8_Activated);
			mnuEdit006Book.Activated += new EventHandler (MnuEdit006Book_Activated);
			mnuEdit006CartoR.Activated += new EventHandler (MnuEdit006CartoR_Activated);
			mnuEdit006CR.Activated += new EventHandler (MnuEdit006CR_Activated);
			mnuEdit006ER.Activated += new EventHandler (MnuEdit006ER_Activated);
			mnuEdit006MM.Activated += new EventHandler (MnuEdit006MM_Activated);
			mnuEdit006Score.Activated += new EventHandler (MnuEdit006Score_Activated);
			mnuEdit006SR.Activated += new EventHandler (MnuEdit006SR_Activated);
			mnuEdit006VM.Activated += new EventHandler (MnuEdit006VM_Activated);
			mnuEdit006Edit.Activated += new EventHandler (MnuEdit006Edit_Activated);
			mnuEditVirtualKeyboard.Activated += new EventHandler(MnuEditVirtualKeyboard_Activated);
			mnuEditDeleteRecordByRange.Activated += new EventHandler(MnuEditDeletRecordByRange_Activated);
			mnuEditDeleteRecordByBadUTF8.Activated += new EventHandler(MnuEditDeleteRecordByBadUTF8_Activated);
			mnuEditChangeCasetoLower.Activated += new EventHandler(MnuEditChangeCasetoLower_Activated);
            mnuEditChangeCaseInitial.Activated += new EventHandler(MnuEditChangeCaseInitial_Activated);
            mnuEditChangeCasetoUpper.Activated += new EventHandler(MnuEditChangeCasetoUpper_Activated);
            mnuEditChangeCaseTitle.Activated += new EventHandler(MnuEditChangeCaseTitle_Activated);
            mnuEditChangeCaseCapitalizeInitial.Activated += new EventHandler(MnuEditChangeCaseCapitalizeInitial_Activated);
			mnuEditFieldEditsFindRecords.Activated += new EventHandler(MnuEditFieldEditsFindRecords_Activated);
			mnuEditFieldEditsLimitFieldNumber.Activated += new EventHandler(MnuEditFieldEditsLimitFieldNumber_Activated);
			mnuEditShortcutsMarkRecords.Activated += new EventHandler(MnuEditShortcutsMarkRecords_Activated);
			mnuEditEditShortcutsFindDuplicateTags.Activated += new EventHandler(MnuEditEditShortcutsFindDuplicateTags_Activated);
			mnuEditEditShortCutsMathToDecimalDegrees.Activated += new EventHandler(MnuEditEditShortCutsMathToDecimalDegrees_Activated);
			mnuEditShortCutsClearSmartCharacters.Activated += new EventHandler(MnuEditShortCutsClearSmartCharacters_Activated);
			mnuEditShortCutMnemonicErrors.Activated += new EventHandler(MnuEditShortCutMnemonicErrors_Activated);
			mnuEditShortCutISBN13.Activated += new EventHandler(MnuEditShortCutISBN13_Activated);
			mnuEditShortcutCleanISBD.Activated += new EventHandler(MnuEditShortcutCleanISBD_Activated);
			mnuEditShortCutsReplaceHTMLEntities.Activated += new EventHandler(MnuEditShortCutsReplaceHTMLEntities_Activated);
			mnuEditShortcutsFieldInsertGenericLDR.Activated += new EventHandler(MnuEditShortcutsFieldInsertGenericLDR_Activated);

			//Tools
			mnuToolsCatalogingCalculator.Activated += new EventHandler(MnuToolsCatalogingCalculator_Activated);
			mnuToolsGenerateCutters.Activated += new EventHandler(MnuToolsGenerateCutters_Activated);
			mnuToolsCuttersSanborn3.Activated += new EventHandler(MnuToolsCuttersSanborn3_Activated);
			mnuToolsValidateRecords.Activated += new EventHandler(MnuToolsValidateRecords_Activated);
			mnuToolsAddDeleteField.Activated += new EventHandler(MnuToolsAddDeleteField_Activated);
			mnuToolsCopyField.Activated += new EventHandler(MnuToolsCopyField_Activated);
			mnuToolsEditFields.Activated += new EventHandler(MnuToolsEditFields_Activated);
			mnuToolsEditIndicators.Activated += new EventHandler(MnuToolsEditIndicators_Activated);
			mnuToolsEditSubfields.Activated += new EventHandler(MnuToolsEditSubfields_Activated);
			mnuToolsSwapFields.Activated += new EventHandler(MnuToolsSwapFields_Activated);
			mnuToolsManageTasks.Activated += new EventHandler(MnuToolsManageTasks_Activated);
			mnuToolsRDAHelper.Activated += new EventHandler(MnuToolsRDAHelper_Activated);
			mnuToolsGenerateMARCfromURL.Activated += new EventHandler(MnuToolsGenerateMARCfromURL_Activated);
			mnuToolsBuildLinks.Activated += new EventHandler(MnuToolsBuildLinks_Activated);
			mnuToolsGenerateCallNumbers.Activated += new EventHandler(MnuToolsGenerateCallNumbers_Activated);
			mnuToolsGenerateControlNumbers.Activated += new EventHandler(MnuToolsGenerateControlNumbers_Activated);
			mnuToolsBuildNewField.Activated += new EventHandler(MnuToolsBuildNewField_Activated);
			mnuToolsRemoveEmptyFields_Subfields.Activated += new EventHandler(MnuToolsRemoveEmptyFields_Subfields_Activated);
			mnuToolsNormalizeLC.Activated += new EventHandler(MnuToolsNormalizeLC_Activated);
			mnuToolsNormalizeMicrolif.Activated += new EventHandler(MnuToolsNormalizeMicrolif_Activated);
			mnuToolsHarvestOAI.Activated += new EventHandler(MnuToolsHarvestOAI_Activated);
		    mnuToolsRemoveBlankLines.Activated += new EventHandler(MnuToolsRemoveBlankLines_Activated);
			mnuToolsZ3950Client.Activated += new EventHandler(MnuToolsZ3950Client_Activated);
			mnuToolsClusteringTools.Activated += new EventHandler(MnuToolsClusteringTools_Activated);
			mnuToolsExpressionStore.Activated += new EventHandler(MnuToolsExpressionStore_Activated);
			mnuToolsTransliterateToArabic.Activated += new EventHandler(MnuToolsTransliterateToArabic_Activated);
			mnuToolsTransliterateFromArabic.Activated += new EventHandler(MnuToolsTransliterateFromArabic_Activated);
			fromBelorussianMenu.Activated += new EventHandler(FromBelorussianMenu_Activated);
			toBelorussianMenu.Activated += new EventHandler(ToBelorussianMenu_Activated);
			fromBulgarianMenu.Activated += new EventHandler(FromBulgarianMenu_Activated);
			toBulgarianMenu.Activated += new EventHandler(ToBulgarianMenu_Activated);
			fromRussianMenu.Activated += new EventHandler(FromRussianMenu_Activated);
			toRussianMenu.Activated += new EventHandler(ToRussianMenu_Activated);
			fromUkrainianMenu.Activated += new EventHandler(FromUkrainianMenu_Activated);
			toUkrainianMenu.Activated += new EventHandler(ToUkrainianMenu_Activated);
			fromGreekTransliterate.Activated += new EventHandler(FromGreekTransliterate_Activated);
			toGreekTransliterate.Activated += new EventHandler(ToGreekTransliterate_Activated);
			frmSerbianMenuItem.Activated += new EventHandler(FrmSerbianMenuItem_Activated);
			toSerbianMenuItem.Activated += new EventHandler(ToSerbianMenuItem_Activated);

			//Record Order
			mnuRecordOrderAuthor.Activated += new EventHandler(MnuRecordOrderAuthor_Activated);
			mnuRecordOrderCallNumber.Activated += new EventHandler(MnuRecordOrderCallNumber_Activated);
			mnuRecordOrderControlNumber.Activated += new EventHandler(MnuRecordOrderControlNumber_Activated);
			mnuRecordOrderTitle.Activated += new EventHandler(MnuRecordOrderTitle_Activated);
			mnuRecordOrderCustom.Activated += new EventHandler(MnuRecordOrderCustom_Activated);
			mnuRecordSortWithin0xxFields.Activated += new EventHandler(MnuRecordSortWithin0xxFields_Activated);
			mnuRecordSortWithinAllFields.Activated += new EventHandler(MnuRecordSortWithinAllFields_Activated);
			mnuRecordSortWithinCustom.Activated += new EventHandler(MnuRecordSortWithinCustom_Activated);

            //Reports
			mnuReportsFieldCount.Activated += new EventHandler(MnuReportsFieldCount_Activated);
			mnuReportsMarcValidator.Activated += new EventHandler(MnuReportsMarcValidator_Activated);
			mnuReportsValidateHeadings.Activated += new EventHandler(MnuReportsValidateHeadings_Activated);
			mnuReportsValidateISBNs.Activated += new EventHandler(MnuReportsValidateISBNs_Activated);
			mnuReportsValidateISSN.Activated += new EventHandler(MnuReportsValidateISSN_Activated);
			mnuReportsMaterialTypesGenerateReport.Activated += new EventHandler(MnuReportsMaterialTypesGenerateReport_Activated);
			mnuReportsMaterialTypeBooks.Activated += new EventHandler(MnuReportsMaterialTypeBooks_Activated);
			mnuReportsMaterialTypeComputerFiles.Activated += new EventHandler(MnuReportsMaterialTypeComputerFiles_Activated);
			mnuReportsMaterialTypeContinuingResources.Activated += new EventHandler(MnuReportsMaterialTypeContinuingResources_Activated);
			mnuReportsMaterialTypesMaps.Activated += new EventHandler(MnuReportsMaterialTypesMaps_Activated);
			mnuReportsMaterialTypesMixMaterials.Activated += new EventHandler(MnuReportsMaterialTypesMixMaterials_Activated);
			mnuReportsMaterialTypesScores.Activated += new EventHandler(MnuReportsMaterialTypesScores_Activated);
			mnuReportsMaterialTypesSoundRecordings.Activated += new EventHandler(MnuReportsMaterialTypesSoundRecordings_Activated);
			mnuReportsMaterialTypesVisualMaterials.Activated += new EventHandler(MnuReportsMaterialTypesVisualMaterials_Activated);
			mnuReportsDeleteLogs.Activated += new EventHandler(MnuReportsDeleteLogs_Activated);
			mnuReportsLogsViewAll.Activated += new EventHandler(MnuReportsLogsViewAll_Activated);
			mnuReportsLogViewCurrent.Activated += new EventHandler(MnuReportsLogViewCurrent_Activated);
			mnuReportsAdvancedLogManagement.Activated += new EventHandler(MnuReportsAdvancedLogManagement_Activated);
			mnuReportsCustomReporting.Activated += new EventHandler(MnuReportsCustomReporting_Activated);

            //Plugin Manager
			mnuPluginPluginManager.Activated += new EventHandler(MnuPluginPluginManager_Activated); 

			//ILS
			mnuILSSearch.Activated += new EventHandler(MnuILSSearch_Activated);
			mnuILSUpdate.Activated += new EventHandler(MnuILSUpdate_Activated);

		
            // The ILS menu button stays hidden unless ils_enabled is exactly "1". The same
            // variable is then reused to hold the ILS name, which becomes the menu title.
            cxmlini.GetSettings(h.IntegrationConfigPath(), "integrations", "ils_enabled", "0", ref setting);
			if (setting == "1") {
				cxmlini.GetSettings(h.IntegrationConfigPath(), "integrations", "ils_name", "", ref setting);
				mnuILSParent.Title = setting;
				mnuILSParentButton.Hidden = false;
			}

			string oclc_validated = "0";
			cxmlini.GetSettings(h.IntegrationConfigPath(), "oclcapi", "IsValidate", "0", ref oclc_validated);
			// The OCLC button is shown for any IsValidate value other than "0".
			if (oclc_validated == "0")
			{
				mnuOCLCParentButton.Hidden = true;
			}
			else {
				mnuOCLCParentButton.Hidden = false;
			}
			


			mnuOCLCSearch.Activated += new EventHandler(MnuOCLCSearch_Activated);
			mnuOCLCLocalBibData.Activated += new EventHandler(MnuOCLCLocalBibData_Activated);
			mnuOCLCMasterWorldCatData.Activated += new EventHandler(MnuOCLCMasterWorldCatData_Activated);
			mnuOCLCHoldingsData.Activated += new EventHandler(MnuOCLCHoldingsData_Activated);


			ProcessOpenRecent();

            // AppKit's automatic substitutions and detections are switched off so the text view
            // does not rewrite typed record data, for example by turning straight quotes into
            // curly ones or double hyphens into dashes.
            rEdit.Delegate = new TextViewDelegate(this);
			rEdit.AutomaticDashSubstitutionEnabled = false;
			rEdit.AutomaticLinkDetectionEnabled = false;
			rEdit.AutomaticDataDetectionEnabled = false;
			rEdit.AutomaticQuoteSubstitutionEnabled = false;
			rEdit.AutomaticSpellingCorrectionEnabled = false;
			rEdit.AutomaticTextReplacementEnabled = false;

			cmdFirst.Activated += new EventHandler(CmdFirst_Activated);
            cmdLast.Activated += new EventHandler(CmdLast_Activated);
            cmdNext.Activated += new EventHandler(CmdNext_Activated);
            cmdPrevious.Activated += new EventHandler(CmdPrevious_Activated);

			System.Text.Encoding enc = new System.Text.UTF8Encoding(false);
			// encstr starts from whatever the ILS lookup left in setting. The lookup below passes
			// "UTF8" as its default.
			string encstr = setting;
			cxmlini.GetSettings(h.XMLPath(), "settings", "editor_encoding", "UTF8", ref encstr);

			// Same mapping as SetEncoding. Empty or "ansel" gives 1252, "utf8" gives UTF-8 without
			// a BOM, and a number, optionally followed by a label in parentheses, gives that code
			// page. Any failure gives UTF-8. Changing one copy without the other makes the two
			// paths disagree.
			if (encstr != "" && encstr.ToLower() != "ansel" && encstr.ToLower() != "utf8")
			{
				try
				{
					if (encstr.IndexOf("(") > -1) {
						encstr = encstr.Substring(0, encstr.IndexOf('(') - 1).Trim();
                	} else {
                    	encstr = encstr.Trim();
					}
					Int32 cp = 0;
					cp = Convert.ToInt32(encstr);
					if (cp == 65001) {
                    	enc = new UTF8Encoding(false);
					} else {
                     	enc = System.Text.Encoding.GetEncoding(cp);
					}
				}
				catch
				{ 
					enc = new System.Text.UTF8Encoding(false);
				}
			}
			else if (encstr.ToLower() == "utf8")
			{
				enc = new System.Text.UTF8Encoding(false);
			}
			else
			{
				enc = System.Text.Encoding.GetEncoding(1252);
			}
			pEncoding = enc;

            AppKit.NSFont font = rEdit.Font;
            string font_name ="";
           string font_size = "";
			// Defaults are "Arial Unicode MS" at size 13. If the size is not a valid integer,
			// Convert.ToInt32 throws and the font the text view already had is restored.
			cxmlini.GetSettings(h.XMLPath(), "font", "name", "Arial Unicode MS", ref font_name);
			cxmlini.GetSettings(h.XMLPath(), "font", "size", "13", ref font_size);
			
			try {
				rEdit.Font =  AppKit.NSFont.FromFontName(font_name, Convert.ToInt32(font_size));
			} catch {
				rEdit.Font = font;
			}
				
			rEdit.SmartInsertDeleteEnabled = false;

			string logging = "";
			cxmlini.GetSettings(h.XMLPath(), "settings", "logging_editor", "false", ref logging);
			// Only the value "false" (any case) turns logging off. Any other value, including an
			// empty string, turns it on.
			if (logging.ToLower() == "false")
			{
				bRunLogging = false;
			}
			else
			{
				bRunLogging = true;
			}

            if (bRunLogging) {
                // Failures while starting a log session are swallowed so the window still opens,
                // and bRunLogging remains true afterwards.
                try {
                    CreateNewLogSession();
                } 
                catch { }
            }
            Window.Delegate = new MarcEditorDelegate(this);

			string buffer = "-1";
			cxmlini.GetSettings (h.XMLPath(), "settings", "autosave","-1", ref buffer);
			// Auto-save runs only when the setting is exactly "1". The interval of 300000 ms is 5
			// minutes, and AutoReset makes Timer_Elapsed fire repeatedly rather than once.
			if (buffer == "1") {

				timer = new System.Timers.Timer();
				timer.Interval = 300000;
				timer.AutoReset = true;
				timer.Elapsed += Timer_Elapsed;
				timer.Start();

				//Check to see if there are any files available to auto-save...
				if (Directory.Exists(h.AutoSavePath()) == true) {

					// Files left in the auto-save folder are offered for recovery. The loop stops
					// at the first entry whose path is non-empty and whose name does not start
					// with '.', so hidden files such as .DS_Store alone do not show the button.
					string[] files = Directory.GetFiles(h.AutoSavePath());

					if (files.Length != 0)
					{
						foreach (string file in files)
						{
							FileInfo t = new FileInfo(file);
							if (file.Length > 0 && !Path.GetFileName(file).StartsWith("."))
							{

								// The handler is attached only when a candidate file is found, and
								// the break makes sure it is attached at most once per load.
								cmdShowAutoSave.Activated += new EventHandler(CmdShowAutoSave_Activated);
								ShowAutoSave();
								break;
							}
						}
						

					}


				}
			}

			// Keys are copied into an array before the loop so the menu is built from a fixed
			// snapshot of helpers.domains.
			if (helpers.domains.Count > 0) {
                String[] keys = new String[helpers.domains.Count];
                helpers.domains.Keys.CopyTo(keys, 0);
                try {
                    foreach (string key in keys) {
                        // Each plugin gets a menu item titled with p.name and carrying p.obj_name
                        // as its tooltip. Every such item shares the single Item_Activated
                        // handler.
                        helpers.plugin_funct p = (helpers.plugin_funct) helpers.domains[key];
						AppKit.NSMenuItem menu = new NSMenuItem();
						menu.Title = p.name;
						menu.ToolTip = p.obj_name;
						menu.Activated += new EventHandler(Item_Activated);
						mnuPluginsMain.AddItem(menu);
	                }
                } catch (Exception ex) {
					h.MessageBox(this, ex.ToString());
                }
            }
            

			LoadTaskMenu();

			//Size the Frame
			h.SizeLabels(Window);

			string height = ""; string width = ""; string state = "";
			string xpos = ""; string ypos = "";

			cxmlini.GetSettings(h.XMLPath(), "windowmetrics", "height", "", ref height);
			cxmlini.GetSettings(h.XMLPath(), "windowmetrics", "width", "", ref width);
			cxmlini.GetSettings(h.XMLPath(), "windowmetrics", "windowsstate", "", ref state);
			cxmlini.GetSettings(h.XMLPath(), "windowmetrics", "x", "", ref xpos);
			cxmlini.GetSettings(h.XMLPath(), "windowmetrics", "y", "", ref ypos);

        }

		/// <summary>
		/// Deletes records chosen by a range string such as "1,3-5". The editor contents are saved
		/// to a temp file and DeleteRecords edits that file, returning a special-undo file path and
		/// a change count. If there are changes, SetSpecialUndo takes over both files. Otherwise
		/// the temp files are deleted.
		/// </summary>
		void MnuEditDeletRecordByRange_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string range = h.InputBox(Window, "Delete Record(s)", "Which Records would you like to delete? (example: 1,3-5)");

			// A cancelled or empty prompt returns before any temp file is created.
			if (String.IsNullOrEmpty(range)) return;
			string tempFile = h.GenerateTempFile();
			SaveFile(tempFile, false, false);

			int intChanges = 0;

			// tempFile is passed by ref, so the checks below use whatever path DeleteRecords
			// leaves in it.
			string specialUndoFile = h.CreateMEditObject(pEncoding).DeleteRecords(ref tempFile, ref range, out intChanges);

			// Changes with a non-empty result path hand both files to the special-undo mechanism,
			// which then owns them. With no changes, both files are deleted when an undo file was
			// produced, and only the temp file otherwise.
			if (intChanges > 0 && tempFile.Length > 0)
			{
				h.SetSpecialUndo(this, intChanges, tempFile, specialUndoFile);
			}
			else if (specialUndoFile.Length > 0)
			{
				File.Delete(tempFile);
				File.Delete(specialUndoFile);
			}
			else 
            {
				File.Delete(tempFile);
			}

			// Shown in every case that reaches this point, including when nothing was deleted.
			h.MessageBox(this, "Process has completed.");
		}

		/// <summary>
		/// Removes records whose given field or field range, for example 245 or 24x for 240–249,
		/// contains invalid Unicode. It follows the same save-to-temp, edit, then undo-or-cleanup
		/// path as deleting by range, and reports the change count.
		/// </summary>
		void MnuEditDeleteRecordByBadUTF8_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string stringQuestion = "MarcEdit can evaluate specific fields and remove records that contain invalid Unicode characters in that field.\nFields can be defined as a particular field, or a field range as in the following examples: Single: 245; Multiple: 24x (will process 240-249)\nInvalid records will be saved in a file with the same name as the source but with a _bad{date}.mrk extension.  Enter a field number...";
			string range = h.InputBox(Window, "Delete Record(s", stringQuestion);

			if (string.IsNullOrEmpty(range))
				return;

			string tempFile = h.GenerateTempFile();
			this.SaveFile(tempFile, false, false);
			string badFile = "";

			// The rejected-records file is named after the loaded file. For "/x/recs.mrk" it
			// becomes "/x/recs.mrk_bad" followed by a 14-digit timestamp and ".mrk". With no file
			// loaded, badFile stays empty.
			if (!String.IsNullOrEmpty(Loaded_File))
			{
				badFile = Loaded_File + "_bad" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".mrk";
			}

			int intChanges = 0;
			string specialUndoFile = h.CreateMEditObject(pEncoding).DeleteRecordsWithInvalidCharacters(ref tempFile, ref badFile, ref range, out intChanges);

			// Same ownership rule as the range deletion. On success the temp and undo files go to
			// SetSpecialUndo, otherwise they are deleted here.
			if (intChanges > 0 && tempFile.Length > 0)
			{
				h.SetSpecialUndo(this, 1, tempFile, specialUndoFile);
			}
			else if (specialUndoFile.Length > 0)
			{
				File.Delete(tempFile);
				File.Delete(specialUndoFile);
			}
			else 
            {
				File.Delete(tempFile);
			}

			h.MessageBox(this, "Process has completed with " + intChanges.ToString() + " changes.");
		}

		/// <summary>
		/// Opens the Latin-to-Serbian transliteration window. If the editor has text,
		/// GetTextFromEditor fills text. Any exception it throws is swallowed, which leaves text
		/// empty. With empty text the window opens centered and without data. Otherwise it opens
		/// and LoadData receives the text after ShowWindow.
		/// </summary>
		void ToSerbianMenuItem_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string text = "";
			string newValue = "";

			if (rEdit.Value.Length != 0)
			{
				try
				{
					GetTextFromEditor(ref text, ref newValue, rEdit);
				}
				catch
				{ 
				}
			}

			// Empty text, whether from an empty editor or a failed read, takes this branch, so the
			// user still gets a blank window.
			if (string.IsNullOrEmpty(text))
			{
				var aController = new frmTransliterateController();
				aController.gTranType = frmTransliterateController.Transliterate_Type.latin2serbian;
				aController.gEditor = this;
				aController.Window.Center();
				aController.ShowWindow(this);
				return;
			}

			var bController = new frmTransliterateController();
			bController.gTranType = frmTransliterateController.Transliterate_Type.latin2serbian;
			bController.gEditor = this;
			bController.ShowWindow(this);
			// LoadData is called after ShowWindow, so the window is already loaded when the text
			// arrives.
			bController.LoadData(text);
		}

		/// <summary>
		/// Same flow as the Serbian handler above, using the serbian2latin direction.
		/// </summary>
		void FrmSerbianMenuItem_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string text = "";
			string newValue = "";

			if (rEdit.Value.Length != 0)
			{
				try
				{
					GetTextFromEditor(ref text, ref newValue, rEdit);
				}
				catch
				{ }
			}

			if (string.IsNullOrEmpty(text))
			{
				var aController = new frmTransliterateController();
				aController.gTranType = frmTransliterateController.Transliterate_Type.serbian2latin;
				aController.gEditor = this;
				aController.Window.Center();
				aController.ShowWindow(this);
				return;
			}

			var bController = new frmTransliterateController();
			bController.gTranType = frmTransliterateController.Transliterate_Type.serbian2latin;
			bController.gEditor = this;
			bController.ShowWindow(this);
			bController.LoadData(text);
		}

		/// <summary>
		/// Same flow as the Serbian handlers, transliterating from Latin to classical Greek.
		/// </summary>
		void ToGreekTransliterate_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string text = "";
			string newValue = "";

			if (rEdit.Value.Length != 0)
			{
				try
				{
					GetTextFromEditor(ref text, ref newValue, rEdit);
				}
				catch 
				{ }
			}

			if (string.IsNullOrEmpty(text))
			{
				var aController = new frmTransliterateController();
				aController.gTranType = frmTransliterateController.Transliterate_Type.latin2classicalgreek;
				aController.gEditor = this;
				aController.Window.Center();
				aController.ShowWindow(this);
				return;
			}

			var bController = new frmTransliterateController();
			bController.gTranType = frmTransliterateController.Transliterate_Type.latin2classicalgreek;
			bController.gEditor = this;
			bController.ShowWindow(this);
			bController.LoadData(text);
		}

		/// <summary>
		/// Same flow as the Serbian handlers, transliterating from classical Greek to Latin.
		/// </summary>
		void FromGreekTransliterate_Activated(object sender, EventArgs e)
		{

			helpers h = new helpers();
			string text = "";
			string newValue = "";

			if (rEdit.Value.Length != 0)
			{
				try
				{
					GetTextFromEditor(ref text, ref newValue, rEdit);
				}
				catch
				{ }
			}

			if (string.IsNullOrEmpty(text))
			{
				var aController = new frmTransliterateController();
				aController.gTranType = frmTransliterateController.Transliterate_Type.classicalgreek2latin;
				aController.gEditor = this;
				aController.Window.Center();
				aController.ShowWindow(this);
				return;
			}

			var bController = new frmTransliterateController();
			bController.gTranType = frmTransliterateController.Transliterate_Type.classicalgreek2latin;
			bController.gEditor = this;
			bController.ShowWindow(this);
			bController.LoadData(text);
		}

		/// <summary>
		/// Same flow as the Serbian handlers, transliterating from Latin to Ukrainian.
		/// </summary>
		void ToUkrainianMenu_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string text = "";
			string newValue = "";

			if (rEdit.Value.Length != 0)
			{
				try
				{
					GetTextFromEditor(ref text, ref newValue, rEdit);
				}
				catch
				{ 
				}
			}

			if (string.IsNullOrEmpty(text))
			{
				var aController = new frmTransliterateController();
				aController.gTranType = frmTransliterateController.Transliterate_Type.latin2ukrainian;
				aController.gEditor = this;
				aController.Window.Center();
				aController.ShowWindow(this);
				return;
			}

			var bController = new frmTransliterateController();
			bController.gTranType = frmTransliterateController.Transliterate_Type.latin2ukrainian;
			bController.gEditor = this;
			bController.ShowWindow(this);
			bController.LoadData(text);
		}

		/// <summary>
		/// Same flow as the Serbian handlers, transliterating from Ukrainian to Latin.
		/// </summary>
		void FromUkrainianMenu_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string text = "";
			string newValue = "";

			if (rEdit.Value.Length != 0)
			{
				try
				{
					GetTextFromEditor(ref text, ref newValue, rEdit);
				}
				catch
				{ }
			}

			// Only the empty-text branch centers the window. The branch that preloads text shows
			// it at its default position.
			if (string.IsNullOrEmpty(text))
			{
				var aController = new frmTransliterateController();
				aController.gTranType = frmTransliterateController.Transliterate_Type.ukrainian2latin;
				aController.gEditor = this;
				aController.Window.Center();
				aController.ShowWindow(this);
				return;
			}

			var bController = new frmTransliterateController();
			bController.gTranType = frmTransliterateController.Transliterate_Type.ukrainian2latin;
			bController.gEditor = this;
			bController.ShowWindow(this);
			bController.LoadData(text);
		}

	}
}
