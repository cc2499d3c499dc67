using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    partial class frmInputboxController
    {
        [Outlet]
        AppKit.NSButton cmdCancel { get; set; }

        [Outlet]
        AppKit.NSButton cmdOK { get; set; }

        [Outlet]
        AppKit.NSTextField lbMessage { get; set; }

        [Outlet]
        AppKit.NSTextField txtInput { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (lbMessage != null) {
                lbMessage.Dispose ();
                lbMessage = null;
            }

            if (txtInput != null) {
                txtInput.Dispose ();
                txtInput = null;
            }

            if (cmdOK != null) {
                cmdOK.Dispose ();
                cmdOK = null;
            }

            if (cmdCancel != null) {
                cmdCancel.Dispose ();
                cmdCancel = null;
            }
        }
    }
}
