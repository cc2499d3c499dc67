// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;

namespace Mac_MarcEdit
{
	partial class frmIntegratedSettingsController
	{
        [Outlet]
        AppKit.NSButton ckILSExport { get; set; }

        [Outlet]
        AppKit.NSButton ckOCLCExport { get; set; }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdExport { get; set; }

        [Outlet]
        AppKit.NSBox ilscustombox { get; set; }

        [Outlet]
        AppKit.NSBox oclccustomBox { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (ckILSExport != null)
            {
                ckILSExport.Dispose();
                ckILSExport = null;
            }

            if (ckOCLCExport != null)
            {
                ckOCLCExport.Dispose();
                ckOCLCExport = null;
            }

            if (ilscustombox != null)
            {
                ilscustombox.Dispose();
                ilscustombox = null;
            }

            if (oclccustomBox != null)
            {
                oclccustomBox.Dispose();
                oclccustomBox = null;
            }

            if (cmdExport != null)
            {
                cmdExport.Dispose();
                cmdExport = null;
            }

            if (cmdClose != null)
            {
                cmdClose.Dispose();
                cmdClose = null;
            }
        }
    }
}
