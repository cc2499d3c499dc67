/*
 * Declares the window class for the update notice, registered as frmUpdateNotification so the nib
 * can create it, and adds nothing to NSWindow.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmUpdateNotification")]
    public class frmUpdateNotification : NSWindow
    {
	public frmUpdateNotification (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public frmUpdateNotification (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}
