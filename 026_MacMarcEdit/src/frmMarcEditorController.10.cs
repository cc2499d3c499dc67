/*
 * Releases the window controller's designer-connected controls and declares two small nested
 * types. ReleaseDesignerOutlets goes through the outlet fields one after another. For each, it
 * disposes the wrapper the field holds and then clears the field, and it skips any field that is
 * already null. It shares no state beyond those fields, and its steps need no particular order
 * among themselves. Page_Positions is a plain value pair of start and end positions, and
 * file_types is a public int-backed enum that gives four file kinds fixed numeric values.
 */
using AppKit;
using Foundation;
using Interfaces;

namespace Mac_MarcEdit
{
	public partial class frmMarcEditorController : NSWindowController, IHost
	{
		/// <summary>
		/// Takes no arguments and returns nothing; it only changes the outlet fields of this
		/// controller. Each block checks, disposes and then nulls one field. Because of that, a
		/// second run of the method does nothing, and an outlet that was never connected is passed
		/// over instead of throwing a NullReferenceException. Once the method returns, every field
		/// listed here is null, so code that reads one of these fields afterwards has to expect
		/// null.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			// Release member variables that reference UI controls
			if (mnuEditDeleteRecordByRange != null)
			{
				// Dispose releases this managed wrapper's reference to the native control it
				// stands for.
				mnuEditDeleteRecordByRange.Dispose();
				// Setting the field to null right after Dispose is what lets the null check above
				// guard against a second Dispose. It also keeps later code from reaching a
				// disposed wrapper through this field.
				mnuEditDeleteRecordByRange = null;
			}
			
			// Uses the same check, dispose and clear as the block above. Every block in this
			// method touches only its own field, so blocks can be added, dropped or moved without
			// changing what the others do.
			if (mnuEditDeleteRecordByBadUTF8 != null)
			{
				mnuEditDeleteRecordByBadUTF8.Dispose();
				mnuEditDeleteRecordByBadUTF8 = null;
			}
			
			// cmdFirst, cmdLast, cmdNext and cmdPrevious are released one after another, but none
			// of these blocks depends on that grouping or on the state of the others.
			if (cmdFirst != null)
			{
				cmdFirst.Dispose();
				cmdFirst = null;
			}
			
			if (cmdLast != null)
			{
				cmdLast.Dispose();
				cmdLast = null;
			}
			
			if (cmdNext != null)
			{
				cmdNext.Dispose();
				cmdNext = null;
			}
			
			if (cmdPrevious != null)
			{
				cmdPrevious.Dispose();
				cmdPrevious = null;
			}
			
			if (cmdShowAutoSave != null)
			{
				cmdShowAutoSave.Dispose();
				cmdShowAutoSave = null;
			}
			
			// The from-prefixed outlets here have to-prefixed counterparts that are released near
			// the end of the method. The two halves of each pair are cleared in separate blocks,
			// so neither one's release depends on the other. The Serbian pair is named
			// frmSerbianMenuItem and toSerbianMenuItem.
			if (frmSerbianMenuItem != null)
			{
				frmSerbianMenuItem.Dispose();
				frmSerbianMenuItem = null;
			}
			
			if (fromBelorussianMenu != null)
			{
				fromBelorussianMenu.Dispose();
				fromBelorussianMenu = null;
			}
			
			if (fromBulgarianMenu != null)
			{
				fromBulgarianMenu.Dispose();
				fromBulgarianMenu = null;
			}
			
			if (fromGreekTransliterate != null)
			{
				fromGreekTransliterate.Dispose();
				fromGreekTransliterate = null;
			}
			
			if (fromRussianMenu != null)
			{
				fromRussianMenu.Dispose();
				fromRussianMenu = null;
			}
			
			if (fromUkrainianMenu != null)
			{
				fromUkrainianMenu.Dispose();
				fromUkrainianMenu = null;
			}
			
			// The two lb fields are cleared the same way as the menu items, even though they are
			// labels rather than menu entries; the pattern does not depend on the control's kind.
			if (lbStatus != null)
			{
				lbStatus.Dispose();
				lbStatus = null;
			}
			
			if (lbTotalPages != null)
			{
				lbTotalPages.Dispose();
				lbTotalPages = null;
			}
			
			// Each mnuEdit006 item has its own block. Disposing one does not clear any other
			// field, so if an item were left out of this method, its field would keep holding its
			// wrapper.
			if (mnuEdit006Book != null)
			{
				mnuEdit006Book.Dispose();
				mnuEdit006Book = null;
			}
			
			if (mnuEdit006CartoR != null)
			{
				mnuEdit006CartoR.Dispose();
				mnuEdit006CartoR = null;
			}
			
			if (mnuEdit006CR != null)
			{
				mnuEdit006CR.Dispose();
				mnuEdit006CR = null;
			}
			
			if (mnuEdit006Edit != null)
			{
				mnuEdit006Edit.Dispose();
				mnuEdit006Edit = null;
			}
			
			if (mnuEdit006ER != null)
			{
				mnuEdit006ER.Dispose();
				mnuEdit006ER = null;
			}
			
			if (mnuEdit006MM != null)
			{
				mnuEdit006MM.Dispose();
				mnuEdit006MM = null;
			}
			
			if (mnuEdit006Score != null)
			{
				mnuEdit006Score.Dispose();
				mnuEdit006Score = null;
			}
			
			if (mnuEdit006SR != null)
			{
				mnuEdit006SR.Dispose();
				mnuEdit006SR = null;
			}
			
			if (mnuEdit006VM != null)
			{
				mnuEdit006VM.Dispose();
				mnuEdit006VM = null;
			}
			
			if (mnuEditChangeCaseCapitalizeInitial != null)
			{
				mnuEditChangeCaseCapitalizeInitial.Dispose();
				mnuEditChangeCaseCapitalizeInitial = null;
			}
			
			if (mnuEditChangeCaseInitial != null)
			{
				mnuEditChangeCaseInitial.Dispose();
				mnuEditChangeCaseInitial = null;
			}
			
			if (mnuEditChangeCaseTitle != null)
			{
				mnuEditChangeCaseTitle.Dispose();
				mnuEditChangeCaseTitle = null;
			}
			
			if (mnuEditChangeCasetoLower != null)
			{
				mnuEditChangeCasetoLower.Dispose();
				mnuEditChangeCasetoLower = null;
			}
			
			if (mnuEditChangeCasetoUpper != null)
			{
				mnuEditChangeCasetoUpper.Dispose();
				mnuEditChangeCasetoUpper = null;
			}
			
			// The clipboard-named items are ordinary outlet fields. Only the field and its wrapper
			// are affected here.
			if (mnuEditConvertClipboard2Marc8 != null)
			{
				mnuEditConvertClipboard2Marc8.Dispose();
				mnuEditConvertClipboard2Marc8 = null;
			}
			
			if (mnuEditConvertClipboard2UTF8 != null)
			{
				mnuEditConvertClipboard2UTF8.Dispose();
				mnuEditConvertClipboard2UTF8 = null;
			}
			
			if (mnuEditEditShortcutsFindDuplicateTags != null)
			{
				mnuEditEditShortcutsFindDuplicateTags.Dispose();
				mnuEditEditShortcutsFindDuplicateTags = null;
			}
			
			if (mnuEditEditShortCutsMathToDecimalDegrees != null)
			{
				mnuEditEditShortCutsMathToDecimalDegrees.Dispose();
				mnuEditEditShortCutsMathToDecimalDegrees = null;
			}
			
			if (mnuEditFieldEditsFindRecords != null)
			{
				mnuEditFieldEditsFindRecords.Dispose();
				mnuEditFieldEditsFindRecords = null;
			}
			
			if (mnuEditFieldEditsLimitFieldNumber != null)
			{
				mnuEditFieldEditsLimitFieldNumber.Dispose();
				mnuEditFieldEditsLimitFieldNumber = null;
			}
			
			// Find, jump and replace items follow the same three-step pattern. A field's name has
			// no effect on how it is released.
			if (mnuEditFind != null)
			{
				mnuEditFind.Dispose();
				mnuEditFind = null;
			}
			
			if (mnuEditJump2Page != null)
			{
				mnuEditJump2Page.Dispose();
				mnuEditJump2Page = null;
			}
			
			if (mnuEditJump2Record != null)
			{
				mnuEditJump2Record.Dispose();
				mnuEditJump2Record = null;
			}
			
			if (mnuEditReplace != null)
			{
				mnuEditReplace.Dispose();
				mnuEditReplace = null;
			}
			
			if (mnuEditShortcutCleanISBD != null)
			{
				mnuEditShortcutCleanISBD.Dispose();
				mnuEditShortcutCleanISBD = null;
			}
			
			if (mnuEditShortCutISBN13 != null)
			{
				mnuEditShortCutISBN13.Dispose();
				mnuEditShortCutISBN13 = null;
			}
			
			if (mnuEditShortCutMnemonicErrors != null)
			{
				mnuEditShortCutMnemonicErrors.Dispose();
				mnuEditShortCutMnemonicErrors = null;
			}
			
			if (mnuEditShortCutsClearSmartCharacters != null)
			{
				mnuEditShortCutsClearSmartCharacters.Dispose();
				mnuEditShortCutsClearSmartCharacters = null;
			}
			
			if (mnuEditShortCutsDuplicateFieldData != null)
			{
				mnuEditShortCutsDuplicateFieldData.Dispose();
				mnuEditShortCutsDuplicateFieldData = null;
			}
			
			if (mnuEditShortcutsFieldInsertGenericLDR != null)
			{
				mnuEditShortcutsFieldInsertGenericLDR.Dispose();
				mnuEditShortcutsFieldInsertGenericLDR = null;
			}
			
			if (mnuEditShortcutsMarkRecords != null)
			{
				mnuEditShortcutsMarkRecords.Dispose();
				mnuEditShortcutsMarkRecords = null;
			}
			
			if (mnuEditShortCutsReplaceHTMLEntities != null)
			{
				mnuEditShortCutsReplaceHTMLEntities.Dispose();
				mnuEditShortCutsReplaceHTMLEntities = null;
			}
			
			if (mnuEditSpecialUndo != null)
			{
				mnuEditSpecialUndo.Dispose();
				mnuEditSpecialUndo = null;
			}
			
			if (mnuEditVirtualKeyboard != null)
			{
				mnuEditVirtualKeyboard.Dispose();
				mnuEditVirtualKeyboard = null;
			}
			
			// The File menu outlets start here. Like every block before them, each one is guarded
			// by its own null check, so the method does not assume any of them was connected.
			if (mnuFileClose != null)
			{
				mnuFileClose.Dispose();
				mnuFileClose = null;
			}
			
			if (mnuFileCompile != null)
			{
				mnuFileCompile.Dispose();
				mnuFileCompile = null;
			}
			
			if (mnuFileCompileToMARC8 != null)
			{
				mnuFileCompileToMARC8.Dispose();
				mnuFileCompileToMARC8 = null;
			}
			
			if (mnuFileCompileToUTF8 != null)
			{
				mnuFileCompileToUTF8.Dispose();
				mnuFileCompileToUTF8 = null;
			}
			
			if (mnuFileExit != null)
			{
				mnuFileExit.Dispose();
				mnuFileExit = null;
			}
			
			if (mnuFileExportOpenRefine != null)
			{
				mnuFileExportOpenRefine.Dispose();
				mnuFileExportOpenRefine = null;
			}
			
			if (mnuFileExtractSelected != null)
			{
				mnuFileExtractSelected.Dispose();
				mnuFileExtractSelected = null;
			}
			
			if (mnuFileImportOpenRefine != null)
			{
				mnuFileImportOpenRefine.Dispose();
				mnuFileImportOpenRefine = null;
			}
			
			if (mnuFileNew != null)
			{
				mnuFileNew.Dispose();
				mnuFileNew = null;
			}
			
			if (mnuFileOpen != null)
			{
				mnuFileOpen.Dispose();
				mnuFileOpen = null;
			}
			
			if (mnuFilePackage4Debugging != null)
			{
				mnuFilePackage4Debugging.Dispose();
				mnuFilePackage4Debugging = null;
			}
			
			if (mnuFileReturn2Main != null)
			{
				mnuFileReturn2Main.Dispose();
				mnuFileReturn2Main = null;
			}
			
			if (mnuFileSave != null)
			{
				mnuFileSave.Dispose();
				mnuFileSave = null;
			}
			
			if (mnuFileSaveAs != null)
			{
				mnuFileSaveAs.Dispose();
				mnuFileSaveAs = null;
			}
			
			// Several ILS-named fields are released in sequence. The code treats each one as a
			// separate object and disposes it through its own field.
			if (mnuILSMenu != null)
			{
				mnuILSMenu.Dispose();
				mnuILSMenu = null;
			}
			
			if (mnuILSParent != null)
			{
				mnuILSParent.Dispose();
				mnuILSParent = null;
			}
			
			if (mnuILSParentButton != null)
			{
				mnuILSParentButton.Dispose();
				mnuILSParentButton = null;
			}
			
			if (mnuILSSearch != null)
			{
				mnuILSSearch.Dispose();
				mnuILSSearch = null;
			}
			
			if (mnuILSUpdate != null)
			{
				mnuILSUpdate.Dispose();
				mnuILSUpdate = null;
			}
			
			if (mnuOCLCHoldingsData != null)
			{
				mnuOCLCHoldingsData.Dispose();
				mnuOCLCHoldingsData = null;
			}
			
			if (mnuOCLCLocalBibData != null)
			{
				mnuOCLCLocalBibData.Dispose();
				mnuOCLCLocalBibData = null;
			}
			
			if (mnuOCLCMasterWorldCatData != null)
			{
				mnuOCLCMasterWorldCatData.Dispose();
				mnuOCLCMasterWorldCatData = null;
			}
			
			if (mnuOCLCParentButton != null)
			{
				mnuOCLCParentButton.Dispose();
				mnuOCLCParentButton = null;
			}
			
			// The Cell field is checked and disposed on its own, not through the button released
			// just before it, so both fields end up null.
			if (mnuOCLCParentButtonCell != null)
			{
				mnuOCLCParentButtonCell.Dispose();
				mnuOCLCParentButtonCell = null;
			}
			
			if (mnuOCLCSearch != null)
			{
				mnuOCLCSearch.Dispose();
				mnuOCLCSearch = null;
			}
			
			if (mnuPluginButtonHost != null)
			{
				mnuPluginButtonHost.Dispose();
				mnuPluginButtonHost = null;
			}
			
			if (mnuPluginPluginManager != null)
			{
				mnuPluginPluginManager.Dispose();
				mnuPluginPluginManager = null;
			}
			
			if (mnuPluginsMain != null)
			{
				mnuPluginsMain.Dispose();
				mnuPluginsMain = null;
			}
			
			if (mnuRecordOrderAuthor != null)
			{
				mnuRecordOrderAuthor.Dispose();
				mnuRecordOrderAuthor = null;
			}
			
			if (mnuRecordOrderCallNumber != null)
			{
				mnuRecordOrderCallNumber.Dispose();
				mnuRecordOrderCallNumber = null;
			}
			
			if (mnuRecordOrderControlNumber != null)
			{
				mnuRecordOrderControlNumber.Dispose();
				mnuRecordOrderControlNumber = null;
			}
			
			if (mnuRecordOrderCustom != null)
			{
				mnuRecordOrderCustom.Dispose();
				mnuRecordOrderCustom = null;
			}
			
			if (mnuRecordOrderTitle != null)
			{
				mnuRecordOrderTitle.Dispose();
				mnuRecordOrderTitle = null;
			}
			
			if (mnuRecordSortWithin0xxFields != null)
			{
				mnuRecordSortWithin0xxFields.Dispose();
				mnuRecordSortWithin0xxFields = null;
			}
			
			if (mnuRecordSortWithinAllFields != null)
			{
				mnuRecordSortWithinAllFields.Dispose();
				mnuRecordSortWithinAllFields = null;
			}
			
			if (mnuRecordSortWithinCustom != null)
			{
				mnuRecordSortWithinCustom.Dispose();
				mnuRecordSortWithinCustom = null;
			}
			
			// The report items from here through mnuReportsValidateISSN are cleared one at a time.
			// If any of them had no block, that field would still point at its wrapper after the
			// method returns.
			if (mnuReportsAdvancedLogManagement != null)
			{
				mnuReportsAdvancedLogManagement.Dispose();
				mnuReportsAdvancedLogManagement = null;
			}
			
			if (mnuReportsCustomReporting != null)
			{
				mnuReportsCustomReporting.Dispose();
				mnuReportsCustomReporting = null;
			}
			
			if (mnuReportsDeleteLogs != null)
			{
				mnuReportsDeleteLogs.Dispose();
				mnuReportsDeleteLogs = null;
			}
			
			if (mnuReportsFieldCount != null)
			{
				mnuReportsFieldCount.Dispose();
				mnuReportsFieldCount = null;
			}
			
			if (mnuReportsLogsViewAll != null)
			{
				mnuReportsLogsViewAll.Dispose();
				mnuReportsLogsViewAll = null;
			}
			
			if (mnuReportsLogViewCurrent != null)
			{
				mnuReportsLogViewCurrent.Dispose();
				mnuReportsLogViewCurrent = null;
			}
			
			if (mnuReportsMarcValidator != null)
			{
				mnuReportsMarcValidator.Dispose();
				mnuReportsMarcValidator = null;
			}
			
			if (mnuReportsMaterialTypeBooks != null)
			{
				mnuReportsMaterialTypeBooks.Dispose();
				mnuReportsMaterialTypeBooks = null;
			}
			
			if (mnuReportsMaterialTypeComputerFiles != null)
			{
				mnuReportsMaterialTypeComputerFiles.Dispose();
				mnuReportsMaterialTypeComputerFiles = null;
			}
			
			if (mnuReportsMaterialTypeContinuingResources != null)
			{
				mnuReportsMaterialTypeContinuingResources.Dispose();
				mnuReportsMaterialTypeContinuingResources = null;
			}
			
			if (mnuReportsMaterialTypesGenerateReport != null)
			{
				mnuReportsMaterialTypesGenerateReport.Dispose();
				mnuReportsMaterialTypesGenerateReport = null;
			}
			
			if (mnuReportsMaterialTypesMaps != null)
			{
				mnuReportsMaterialTypesMaps.Dispose();
				mnuReportsMaterialTypesMaps = null;
			}
			
			if (mnuReportsMaterialTypesMixMaterials != null)
			{
				mnuReportsMaterialTypesMixMaterials.Dispose();
				mnuReportsMaterialTypesMixMaterials = null;
			}
			
			if (mnuReportsMaterialTypesScores != null)
			{
				mnuReportsMaterialTypesScores.Dispose();
				mnuReportsMaterialTypesScores = null;
			}
			
			if (mnuReportsMaterialTypesSoundRecordings != null)
			{
				mnuReportsMaterialTypesSoundRecordings.Dispose();
				mnuReportsMaterialTypesSoundRecordings = null;
			}
			
			if (mnuReportsMaterialTypesVisualMaterials != null)
			{
				mnuReportsMaterialTypesVisualMaterials.Dispose();
				mnuReportsMaterialTypesVisualMaterials = null;
			}
			
			if (mnuReportsValidateHeadings != null)
			{
				mnuReportsValidateHeadings.Dispose();
				mnuReportsValidateHeadings = null;
			}
			
			if (mnuReportsValidateISBNs != null)
			{
				mnuReportsValidateISBNs.Dispose();
				mnuReportsValidateISBNs = null;
			}
			
			if (mnuReportsValidateISSN != null)
			{
				mnuReportsValidateISSN.Dispose();
				mnuReportsValidateISSN = null;
			}
			
			// mnuTaskMenu is released among the tool items, but its placement has no effect, since
			// no block reads another block's field.
			if (mnuTaskMenu != null)
			{
				mnuTaskMenu.Dispose();
				mnuTaskMenu = null;
			}
			
			if (mnuToolsAddDeleteField != null)
			{
				mnuToolsAddDeleteField.Dispose();
				mnuToolsAddDeleteField = null;
			}
			
			if (mnuToolsBuildLinks != null)
			{
				mnuToolsBuildLinks.Dispose();
				mnuToolsBuildLinks = null;
			}
			
			if (mnuToolsBuildNewField != null)
			{
				mnuToolsBuildNewField.Dispose();
				mnuToolsBuildNewField = null;
			}
			
			if (mnuToolsCatalogingCalculator != null)
			{
				mnuToolsCatalogingCalculator.Dispose();
				mnuToolsCatalogingCalculator = null;
			}
			
			if (mnuToolsClusteringTools != null)
			{
				mnuToolsClusteringTools.Dispose();
				mnuToolsClusteringTools = null;
			}
			
			if (mnuToolsCopyField != null)
			{
				mnuToolsCopyField.Dispose();
				mnuToolsCopyField = null;
			}
			
			if (mnuToolsCuttersSanborn3 != null)
			{
				mnuToolsCuttersSanborn3.Dispose();
				mnuToolsCuttersSanborn3 = null;
			}
			
			if (mnuToolsEditFields != null)
			{
				mnuToolsEditFields.Dispose();
				mnuToolsEditFields = null;
			}
			
			if (mnuToolsEditIndicators != null)
			{
				mnuToolsEditIndicators.Dispose();
				mnuToolsEditIndicators = null;
			}
			
			if (mnuToolsEditSubfields != null)
			{
				mnuToolsEditSubfields.Dispose();
				mnuToolsEditSubfields = null;
			}
			
			if (mnuToolsExpressionStore != null)
			{
				mnuToolsExpressionStore.Dispose();
				mnuToolsExpressionStore = null;
			}
			
			if (mnuToolsGenerateCallNumbers != null)
			{
				mnuToolsGenerateCallNumbers.Dispose();
				mnuToolsGenerateCallNumbers = null;
			}
			
			if (mnuToolsGenerateControlNumbers != null)
			{
				mnuToolsGenerateControlNumbers.Dispose();
				mnuToolsGenerateControlNumbers = null;
			}
			
			if (mnuToolsGenerateCutters != null)
			{
				mnuToolsGenerateCutters.Dispose();
				mnuToolsGenerateCutters = null;
			}
			
			if (mnuToolsGenerateMARCfromURL != null)
			{
				mnuToolsGenerateMARCfromURL.Dispose();
				mnuToolsGenerateMARCfromURL = null;
			}
			
			if (mnuToolsHarvestOAI != null)
			{
				mnuToolsHarvestOAI.Dispose();
				mnuToolsHarvestOAI = null;
			}
			
			if (mnuToolsManageTasks != null)
			{
				mnuToolsManageTasks.Dispose();
				mnuToolsManageTasks = null;
			}
			
			if (mnuToolsNormalizeLC != null)
			{
				mnuToolsNormalizeLC.Dispose();
				mnuToolsNormalizeLC = null;
			}
			
			if (mnuToolsNormalizeMicrolif != null)
			{
				mnuToolsNormalizeMicrolif.Dispose();
				mnuToolsNormalizeMicrolif = null;
			}
			
			if (mnuToolsRDAHelper != null)
			{
				mnuToolsRDAHelper.Dispose();
				mnuToolsRDAHelper = null;
			}
			
			if (mnuToolsRemoveBlankLines != null)
			{
				mnuToolsRemoveBlankLines.Dispose();
				mnuToolsRemoveBlankLines = null;
			}
			
			if (mnuToolsRemoveEmptyFields_Subfields != null)
			{
				mnuToolsRemoveEmptyFields_Subfields.Dispose();
				mnuToolsRemoveEmptyFields_Subfields = null;
			}
			
			if (mnuToolsSwapFields != null)
			{
				mnuToolsSwapFields.Dispose();
				mnuToolsSwapFields = null;
			}
			
			if (mnuToolsTransliterateFromArabic != null)
			{
				mnuToolsTransliterateFromArabic.Dispose();
				mnuToolsTransliterateFromArabic = null;
			}
			
			if (mnuToolsTransliterateToArabic != null)
			{
				mnuToolsTransliterateToArabic.Dispose();
				mnuToolsTransliterateToArabic = null;
			}
			
			if (mnuToolsValidateRecords != null)
			{
				mnuToolsValidateRecords.Dispose();
				mnuToolsValidateRecords = null;
			}
			
			if (mnuToolsZ3950Client != null)
			{
				mnuToolsZ3950Client.Dispose();
				mnuToolsZ3950Client = null;
			}
			
			// objToolBar is disposed like any other outlet here; nothing in this method first
			// clears the toolbar's items or contents.
			if (objToolBar != null)
			{
				objToolBar.Dispose();
				objToolBar = null;
			}
			
			// The five OpenRecentItem fields are released in numeric order. Each is handled alone,
			// so the method does not assume all five were connected.
			if (OpenRecentItem1 != null)
			{
				OpenRecentItem1.Dispose();
				OpenRecentItem1 = null;
			}
			
			if (OpenRecentItem2 != null)
			{
				OpenRecentItem2.Dispose();
				OpenRecentItem2 = null;
			}
			
			if (OpenRecentItem3 != null)
			{
				OpenRecentItem3.Dispose();
				OpenRecentItem3 = null;
			}
			
			if (OpenRecentItem4 != null)
			{
				OpenRecentItem4.Dispose();
				OpenRecentItem4 = null;
			}
			
			if (OpenRecentItem5 != null)
			{
				OpenRecentItem5.Dispose();
				OpenRecentItem5 = null;
			}
			
			// rEdit is released before rEditContainer, each through its own field, and both are
			// null once the method returns.
			if (rEdit != null)
			{
				rEdit.Dispose();
				rEdit = null;
			}
			
			if (rEditContainer != null)
			{
				rEditContainer.Dispose();
				rEditContainer = null;
			}
			
			if (toBelorussianMenu != null)
			{
				toBelorussianMenu.Dispose();
				toBelorussianMenu = null;
			}
			
			if (toBulgarianMenu != null)
			{
				toBulgarianMenu.Dispose();
				toBulgarianMenu = null;
			}
			
			if (toGreekTransliterate != null)
			{
				toGreekTransliterate.Dispose();
				toGreekTransliterate = null;
			}
			
			if (toRussianMenu != null)
			{
				toRussianMenu.Dispose();
				toRussianMenu = null;
			}
			
			if (toSerbianMenuItem != null)
			{
				toSerbianMenuItem.Dispose();
				toSerbianMenuItem = null;
			}
			
			if (toUkrainianMenu != null)
			{
				toUkrainianMenu.Dispose();
				toUkrainianMenu = null;
			}
			
			// txtFirstPage and txtLastPage are the last two blocks. Once the final one runs, none
			// of the fields listed in this method still refers to a wrapper.
			if (txtFirstPage != null)
			{
				txtFirstPage.Dispose();
				txtFirstPage = null;
			}
			
			if (txtLastPage != null)
			{
				txtLastPage.Dispose();
				txtLastPage = null;
			}
		}

		/// <summary>
		/// A value type that holds a start and an end position. Because it is a struct, assigning
		/// it or passing it copies both fields, so changing a copy never alters the original. Its
		/// default value, as in default(Page_Positions) or a fresh array slot, has both positions
		/// at 0.
		/// </summary>
		private struct Page_Positions
		{
			/// <summary>
			/// A public field with no setter logic. Code holding a copy can change it directly, but
			/// only that copy changes.
			/// </summary>
			public long start_position;
			public long end_position;

			/// <summary>
			/// Stores both arguments unchanged. It does not check that start is no greater than end
			/// or that either value is non-negative, so new Page_Positions(4096, 1024) keeps
			/// start_position 4096 and end_position 1024 as given.
			/// </summary>
			public Page_Positions(long start, long end)
			{
				start_position = start;
				end_position = end;
			}
		}

		/// <summary>
		/// A public nested enum, referred to from outside as frmMarcEditorController.file_types.
		/// Its int base and explicit numbers tie each name to a fixed integer, so a value stored as
		/// an int maps back to the same name. Casting an int outside 0 to 3, such as (file_types)4,
		/// compiles and runs without error and gives an unnamed value, so code that switches on
		/// this enum must handle that case.
		/// </summary>
		public enum file_types : int
		{
			/// <summary>
			/// mrk is 0, which is also the value that default(file_types) and an unset field of
			/// this type hold.
			/// </summary>
			mrk = 0,
			mrk8 = 1,
			rtf = 2,
			/// <summary>
			/// txt is the highest value, 3. Adding a new member after it with the next number
			/// leaves the existing four values unchanged.
			/// </summary>
			txt = 3,
		}
	}
}
