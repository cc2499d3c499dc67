/*
 * Declares the window class that a nib creates under the Objective-C name frmFindReplace; it adds
 * no behavior to NSWindow.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmFindReplace")]
    public class frmFindReplace : NSWindow
    {
	/// <summary>
	/// Both constructors only forward to the base class.
	/// </summary>
	public frmFindReplace (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public frmFindReplace (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}
