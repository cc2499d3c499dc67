/*
 * Declares the window class that the nib creates as frmMarcEditor; it only forwards construction
 * to NSWindow and adds nothing else.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmMarcEditor")]
    public class frmMarcEditor : NSWindow
    {
	public frmMarcEditor (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public frmMarcEditor (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}
