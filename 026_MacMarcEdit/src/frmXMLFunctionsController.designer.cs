// WARNING
//
// This file has been generated automatically by Xamarin Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmXMLFunctionsController")]
	partial class frmXMLFunctionsController
	{
		[Outlet]
		AppKit.NSButton cmdADd { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdDelete { get; set; }

		[Outlet]
		AppKit.NSButton cmdModify { get; set; }

		[Outlet]
		AppKit.NSScrollView listContainer { get; set; }

		[Outlet]
		AppKit.NSTableView lstTable { get; set; }

		[Outlet]
		AppKit.NSTableCellView lstTableCell { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdADd != null) {
				cmdADd.Dispose ();
				cmdADd = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdDelete != null) {
				cmdDelete.Dispose ();
				cmdDelete = null;
			}

			if (cmdModify != null) {
				cmdModify.Dispose ();
				cmdModify = null;
			}

			if (listContainer != null) {
				listContainer.Dispose ();
				listContainer = null;
			}

			if (lstTable != null) {
				lstTable.Dispose ();
				lstTable = null;
			}

			if (lstTableCell != null) {
				lstTableCell.Dispose ();
				lstTableCell = null;
			}
		}
	}
}
