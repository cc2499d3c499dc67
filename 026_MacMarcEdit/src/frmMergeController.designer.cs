using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmMergeController")]
	partial class frmMergeController
	{
		[Outlet]
		NSButton ck_overlayExisting { get; set; }

		[Outlet]
		NSButton ckMergeUnique { get; set; }

		[Outlet]
		NSButton ckUnicode { get; set; }

		[Outlet]
		NSComboBox cmbMergeMethod { get; set; }

		[Outlet]
		NSButton cmdClose { get; set; }

		[Outlet]
		NSButton cmdEditFile { get; set; }

		[Outlet]
		NSButton cmdMerge { get; set; }

		[Outlet]
		NSButton cmdProcess { get; set; }

		[Outlet]
		NSButton cmdSave { get; set; }

		[Outlet]
		NSButton cmdSource { get; set; }

		[Outlet]
		NSTextField lbStatusMessage { get; set; }

		[Outlet]
		NSTextField txt_confidence { get; set; }

		[Outlet]
		NSScrollView txtEditList { get; set; }

		[Outlet]
		NSTextView txtEditView { get; set; }

		[Outlet]
		NSTextField txtMerge { get; set; }

		[Outlet]
		NSTextField txtSave { get; set; }

		[Outlet]
		NSTextField txtSource { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (cmdEditFile != null) {
				cmdEditFile.Dispose ();
				cmdEditFile = null;
			}

			if (ck_overlayExisting != null) {
				ck_overlayExisting.Dispose ();
				ck_overlayExisting = null;
			}

			if (ckMergeUnique != null) {
				ckMergeUnique.Dispose ();
				ckMergeUnique = null;
			}

			if (ckUnicode != null) {
				ckUnicode.Dispose ();
				ckUnicode = null;
			}

			if (cmbMergeMethod != null) {
				cmbMergeMethod.Dispose ();
				cmbMergeMethod = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdMerge != null) {
				cmdMerge.Dispose ();
				cmdMerge = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdSource != null) {
				cmdSource.Dispose ();
				cmdSource = null;
			}

			if (lbStatusMessage != null) {
				lbStatusMessage.Dispose ();
				lbStatusMessage = null;
			}

			if (txt_confidence != null) {
				txt_confidence.Dispose ();
				txt_confidence = null;
			}

			if (txtEditList != null) {
				txtEditList.Dispose ();
				txtEditList = null;
			}

			if (txtEditView != null) {
				txtEditView.Dispose ();
				txtEditView = null;
			}

			if (txtMerge != null) {
				txtMerge.Dispose ();
				txtMerge = null;
			}

			if (txtSave != null) {
				txtSave.Dispose ();
				txtSave = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}
		}
	}
}
