using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmSQLExplorerController")]
	partial class frmSQLExplorerController
	{
		[Outlet]
		AppKit.NSButton cmdCancel { get; set; }

		[Outlet]
		AppKit.NSButton cmdExecuteQuery { get; set; }

		[Outlet]
		AppKit.NSButton cmdExportData { get; set; }

		[Outlet]
		AppKit.NSButton cmdFormClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdLoadDatabase { get; set; }

		[Outlet]
		AppKit.NSButton cmdLoadDatabaseSource { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenPreProcessMARC { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcessMARC { get; set; }

		[Outlet]
		AppKit.NSButton cmdSavePreProcessMARC { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSTableView tableDatabaseStructure { get; set; }

		[Outlet]
		AppKit.NSTableView tableSQLResults { get; set; }

		[Outlet]
		AppKit.NSTextField txtLimit { get; set; }

		[Outlet]
		AppKit.NSTextField txtLoadDatabaseSource { get; set; }

		[Outlet]
		AppKit.NSTextField txtPreProcessSave { get; set; }

		[Outlet]
		AppKit.NSTextField txtPreProcessSource { get; set; }

		[Outlet]
		AppKit.NSTextField txtQueryResults { get; set; }

		[Outlet]
		AppKit.NSTextView txtSQLExecute { get; set; }

		[Outlet]
		AppKit.NSTextView txtSQLQuery { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdCancel != null) {
				cmdCancel.Dispose ();
				cmdCancel = null;
			}

			if (cmdExecuteQuery != null) {
				cmdExecuteQuery.Dispose ();
				cmdExecuteQuery = null;
			}

			if (cmdExportData != null) {
				cmdExportData.Dispose ();
				cmdExportData = null;
			}

			if (cmdFormClose != null) {
				cmdFormClose.Dispose ();
				cmdFormClose = null;
			}

			if (cmdLoadDatabase != null) {
				cmdLoadDatabase.Dispose ();
				cmdLoadDatabase = null;
			}

			if (cmdLoadDatabaseSource != null) {
				cmdLoadDatabaseSource.Dispose ();
				cmdLoadDatabaseSource = null;
			}

			if (cmdOpenPreProcessMARC != null) {
				cmdOpenPreProcessMARC.Dispose ();
				cmdOpenPreProcessMARC = null;
			}

			if (cmdProcessMARC != null) {
				cmdProcessMARC.Dispose ();
				cmdProcessMARC = null;
			}

			if (cmdSavePreProcessMARC != null) {
				cmdSavePreProcessMARC.Dispose ();
				cmdSavePreProcessMARC = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (tableDatabaseStructure != null) {
				tableDatabaseStructure.Dispose ();
				tableDatabaseStructure = null;
			}

			if (tableSQLResults != null) {
				tableSQLResults.Dispose ();
				tableSQLResults = null;
			}

			if (txtLimit != null) {
				txtLimit.Dispose ();
				txtLimit = null;
			}

			if (txtLoadDatabaseSource != null) {
				txtLoadDatabaseSource.Dispose ();
				txtLoadDatabaseSource = null;
			}

			if (txtPreProcessSave != null) {
				txtPreProcessSave.Dispose ();
				txtPreProcessSave = null;
			}

			if (txtPreProcessSource != null) {
				txtPreProcessSource.Dispose ();
				txtPreProcessSource = null;
			}

			if (txtQueryResults != null) {
				txtQueryResults.Dispose ();
				txtQueryResults = null;
			}

			if (txtSQLExecute != null) {
				txtSQLExecute.Dispose ();
				txtSQLExecute = null;
			}

			if (txtSQLQuery != null) {
				txtSQLQuery.Dispose ();
				txtSQLQuery = null;
			}
		}
	}
}
