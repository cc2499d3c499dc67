/*
 * Window class registered with the Objective-C runtime as frmMARCNext; it is built from a native
 * handle or a nib decoder and adds nothing else.
 */
using System;
using AppKit;
using Foundation;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register ("frmMARCNext")]
    public class frmMARCNext : NSWindow
    {
		public frmMARCNext (IntPtr handle) : base (handle) {}

        [Export("initWithCoder:")]
        public frmMARCNext(NSCoder coder) : base(coder) {}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
