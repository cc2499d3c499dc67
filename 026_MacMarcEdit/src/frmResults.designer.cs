// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	partial class frmResultsController
	{
		[Outlet]
		AppKit.NSButton ckWordWrap { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopy { get; set; }

		[Outlet]
		AppKit.NSButton cmdLog { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSScrollView txtResultsContainer { get; set; }

		[Outlet]
		AppKit.NSTextView txtResultsView { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ckWordWrap != null) {
				ckWordWrap.Dispose ();
				ckWordWrap = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdCopy != null) {
				cmdCopy.Dispose ();
				cmdCopy = null;
			}

			if (cmdLog != null) {
				cmdLog.Dispose ();
				cmdLog = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (txtResultsContainer != null) {
				txtResultsContainer.Dispose ();
				txtResultsContainer = null;
			}

			if (txtResultsView != null) {
				txtResultsView.Dispose ();
				txtResultsView = null;
			}
		}
	}

	[Register ("frmValidator")]
	partial class frmValidator
	{
	}

	partial class frmValidatorController
	{
		[Outlet]
		AppKit.NSButton ckusererrorgroup { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSBox customBox { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSMatrix matrixOptions { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdIdentifyInvalid { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdRemoveInvalidate { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdValidate { get; set; }

		[Outlet]
		AppKit.NSTextField txtRules { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ckusererrorgroup != null) {
				ckusererrorgroup.Dispose ();
				ckusererrorgroup = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (customBox != null) {
				customBox.Dispose ();
				customBox = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (matrixOptions != null) {
				matrixOptions.Dispose ();
				matrixOptions = null;
			}

			if (rdIdentifyInvalid != null) {
				rdIdentifyInvalid.Dispose ();
				rdIdentifyInvalid = null;
			}

			if (rdRemoveInvalidate != null) {
				rdRemoveInvalidate.Dispose ();
				rdRemoveInvalidate = null;
			}

			if (rdValidate != null) {
				rdValidate.Dispose ();
				rdValidate = null;
			}

			if (txtRules != null) {
				txtRules.Dispose ();
				txtRules = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}
		}
	}

	[Register ("frmAbout")]
	partial class frmAbout
	{
	}
}
