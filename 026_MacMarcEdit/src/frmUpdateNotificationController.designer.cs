using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    partial class frmUpdateNotificationController
    {
        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdDownload { get; set; }

        [Outlet]
        AppKit.NSTextView txtTextEditor { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (cmdDownload != null) {
                cmdDownload.Dispose ();
                cmdDownload = null;
            }

            if (cmdClose != null) {
                cmdClose.Dispose ();
                cmdClose = null;
            }

            if (txtTextEditor != null) {
                txtTextEditor.Dispose ();
                txtTextEditor = null;
            }
        }
    }
}
