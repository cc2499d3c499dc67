/*
 * Shows an update notice. The no-argument constructor loads the frmUpdateNotification nib.
 * AwakeFromNib gives the window a white background, wires the Close and Download buttons and sizes
 * its labels. Callers put the notice text in through LoadMessage. Download passes
 * clsGlobal.MacDownloadURI to Process.Start, and Close only closes the window.
 */
using System;
using System.Diagnostics;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmUpdateNotificationController")]
    public partial class frmUpdateNotificationController : NSWindowController
    {
	#region declarations
	#endregion

	#region constructors
	public frmUpdateNotificationController (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public frmUpdateNotificationController (NSCoder coder) : base (coder)
        {
        }

        public frmUpdateNotificationController () : base ("frmUpdateNotification")
        {
        }
	#endregion

	#region overrides
        public override void AwakeFromNib ()
        {
		Window.BackgroundColor = NSColor.White;
		base.AwakeFromNib ();
		cmdClose.Activated += CmdClose_Activated;
		cmdDownload.Activated += CmdDownload_Activated;

		helpers h = new helpers ();
		h.SizeLabels (Window, null);
        }
	#endregion

	#region event handlers
	void CmdDownload_Activated (object sender, EventArgs e)
	{

		// The URI is passed as the file name of the process to start.
		ProcessStartInfo psi = new ProcessStartInfo (clsGlobal.MacDownloadURI);
		Process.Start (psi);
	}

	void CmdClose_Activated (object sender, EventArgs e)
	{
		this.Close ();
	}
	#endregion
	
	#region properties
	new public frmUpdateNotification Window {
	    // Casts the base window, so the nib's window must be a frmUpdateNotification.
	    get { return (frmUpdateNotification)base.Window; }
	}
	#endregion

	#region methods
	public void LoadMessage (string sNotification)
	{
		// Writes into the text view outlet, which is set only once the window has loaded.
		txtTextEditor.Value = sNotification;
	}
	#endregion
    }
}
