/*
 * Declares the window class for the input prompt, registered as frmInputbox so its nib can create
 * it, adding nothing to NSWindow.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmInputbox")]
    public class frmInputbox : NSWindow
    {
	public frmInputbox (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public frmInputbox (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}
