using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmGenerateLCSHController")]
	partial class frmGenerateLCSHController
	{
		[Outlet]
		AppKit.NSButton ckAddFast { get; set; }

		[Outlet]
		AppKit.NSButton ckAddSubjects { get; set; }

		[Outlet]
		AppKit.NSButton ckOverride { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSTextField txtSave { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}

			if (txtSave != null) {
				txtSave.Dispose ();
				txtSave = null;
			}

			if (ckAddSubjects != null) {
				ckAddSubjects.Dispose ();
				ckAddSubjects = null;
			}

			if (ckAddFast != null) {
				ckAddFast.Dispose ();
				ckAddFast = null;
			}

			if (ckOverride != null) {
				ckOverride.Dispose ();
				ckOverride = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}
		}
	}
}
