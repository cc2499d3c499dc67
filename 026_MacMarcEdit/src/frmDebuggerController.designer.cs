using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmDebuggerController")]
	partial class frmDebuggerController
	{
		[Outlet]
		AppKit.NSTextView txtPreview { get; set; }

		[Outlet]
		AppKit.NSTextView txtResults { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (txtPreview != null) {
				txtPreview.Dispose ();
				txtPreview = null;
			}

			if (txtResults != null) {
				txtResults.Dispose ();
				txtResults = null;
			}
		}
	}
}
