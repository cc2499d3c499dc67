// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmUnimarcController")]
	partial class frmUnimarcController
	{
		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSBox boxOptions { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton rdMARC21 { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton rdUnimarc { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField txtDest { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField txtSource { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (boxOptions != null) {
				boxOptions.Dispose ();
				boxOptions = null;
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

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (rdMARC21 != null) {
				rdMARC21.Dispose ();
				rdMARC21 = null;
			}

			if (rdUnimarc != null) {
				rdUnimarc.Dispose ();
				rdUnimarc = null;
			}

			if (txtDest != null) {
				txtDest.Dispose ();
				txtDest = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}
		}
	}
}
