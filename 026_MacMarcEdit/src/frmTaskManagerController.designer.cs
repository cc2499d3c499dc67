#pragma warning disable 1591

using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmTaskManagerController")]
	partial class frmTaskManagerController
	{
		[Outlet]
		AppKit.NSComboBox cmb_Actions { get; set; }

		[Outlet]
		AppKit.NSComboBox cmb_manage_task { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbGroups { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdGroups { get; set; }

		[Outlet]
		AppKit.NSButton cmdManage_Task { get; set; }

		[Outlet]
		AppKit.NSButton cmdRunAction { get; set; }

		[Outlet]
		AppKit.NSTableView TaskListTableView { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmb_Actions != null) {
				cmb_Actions.Dispose ();
				cmb_Actions = null;
			}

			if (cmdRunAction != null) {
				cmdRunAction.Dispose ();
				cmdRunAction = null;
			}

			if (cmb_manage_task != null) {
				cmb_manage_task.Dispose ();
				cmb_manage_task = null;
			}

			if (cmdManage_Task != null) {
				cmdManage_Task.Dispose ();
				cmdManage_Task = null;
			}

			if (cmbGroups != null) {
				cmbGroups.Dispose ();
				cmbGroups = null;
			}

			if (cmdGroups != null) {
				cmdGroups.Dispose ();
				cmdGroups = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (TaskListTableView != null) {
				TaskListTableView.Dispose ();
				TaskListTableView = null;
			}
		}
	}
}
