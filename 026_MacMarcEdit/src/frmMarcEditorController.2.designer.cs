namespace Mac_MarcEdit
{
	using Foundation;
	using AppKit;
	using System.CodeDom.Compiler;

	public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
	{

		[Outlet]
		AppKit.NSMenuItem mnuILSUpdate { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuOCLCHoldingsData { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuOCLCLocalBibData { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuOCLCMasterWorldCatData { get; set; }

		[Outlet]
		AppKit.NSPopUpButton mnuOCLCParentButton { get; set; }

		[Outlet]
		AppKit.NSPopUpButtonCell mnuOCLCParentButtonCell { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuOCLCSearch { get; set; }

		[Outlet]
		AppKit.NSPopUpButton mnuPluginButtonHost { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuPluginPluginManager { get; set; }

		[Outlet]
		AppKit.NSMenu mnuPluginsMain { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuRecordOrderAuthor { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuRecordOrderCallNumber { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuRecordOrderControlNumber { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuRecordOrderCustom { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuRecordOrderTitle { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuRecordSortWithin0xxFields { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuRecordSortWithinAllFields { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuRecordSortWithinCustom { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsAdvancedLogManagement { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsCustomReporting { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsDeleteLogs { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsFieldCount { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsLogsViewAll { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsLogViewCurrent { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsMarcValidator { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsMaterialTypeBooks { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsMaterialTypeComputerFiles { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsMaterialTypeContinuingResources { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsMaterialTypesGenerateReport { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsMaterialTypesMaps { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsMaterialTypesMixMaterials { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsMaterialTypesScores { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsMaterialTypesSoundRecordings { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsMaterialTypesVisualMaterials { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsValidateHeadings { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsValidateISBNs { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuReportsValidateISSN { get; set; }

		[Outlet]
		AppKit.NSMenu mnuTaskMenu { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsAddDeleteField { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsBuildLinks { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsBuildNewField { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsCatalogingCalculator { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsClusteringTools { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsCopyField { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsCuttersSanborn3 { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsEditFields { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsEditIndicators { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsEditSubfields { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsExpressionStore { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsGenerateCallNumbers { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsGenerateControlNumbers { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsGenerateCutters { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsGenerateMARCfromURL { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsHarvestOAI { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsManageTasks { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsNormalizeLC { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsNormalizeMicrolif { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsRDAHelper { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsRemoveBlankLines { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsRemoveEmptyFields_Subfields { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsSwapFields { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsTransliterateFromArabic { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsTransliterateToArabic { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsValidateRecords { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsZ3950Client { get; set; }

		[Outlet]
		AppKit.NSToolbar objToolBar { get; set; }

		[Outlet]
		AppKit.NSMenuItem OpenRecentItem1 { get; set; }

		[Outlet]
		AppKit.NSMenuItem OpenRecentItem2 { get; set; }

		[Outlet]
		AppKit.NSMenuItem OpenRecentItem3 { get; set; }

		[Outlet]
		AppKit.NSMenuItem OpenRecentItem4 { get; set; }

		[Outlet]
		AppKit.NSMenuItem OpenRecentItem5 { get; set; }

		[Outlet]
		AppKit.NSTextView rEdit { get; set; }

		[Outlet]
		AppKit.NSScrollView rEditContainer { get; set; }

		[Outlet]
		AppKit.NSMenuItem toBelorussianMenu { get; set; }

		[Outlet]
		AppKit.NSMenuItem toBulgarianMenu { get; set; }

		[Outlet]
		AppKit.NSMenuItem toGreekTransliterate { get; set; }

		[Outlet]
		AppKit.NSMenuItem toRussianMenu { get; set; }

		[Outlet]
		AppKit.NSMenuItem toSerbianMenuItem { get; set; }

		[Outlet]
		AppKit.NSMenuItem toUkrainianMenu { get; set; }

		[Outlet]
		AppKit.NSTextField txtFirstPage { get; set; }

		[Outlet]
		AppKit.NSTextField txtLastPage { get; set; }
	}
}
