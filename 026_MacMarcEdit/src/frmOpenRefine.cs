/*
 * Window class registered with the Objective-C runtime as frmOpenRefine; it is built from a native
 * handle or a nib decoder and adds nothing else.
 */
using System;
using AppKit;
using FormatHandler;
using Foundation;

namespace Mac_MarcEdit
{
    [Register ("frmOpenRefine")]
    public class frmOpenRefine : NSWindow
    {
		public frmOpenRefine(IntPtr handle) : base(handle) {}

        [Export("initWithCoder:")]
        public frmOpenRefine(NSCoder coder) : base (coder) {}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
