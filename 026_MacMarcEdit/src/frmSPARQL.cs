/*
 * Window class registered with the Objective-C runtime as frmSPARQL; it is built from a native
 * handle or a nib decoder and adds nothing else.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register ("frmSPARQL")]
    public class frmSPARQL : NSWindow
    {
		public frmSPARQL (IntPtr handle) : base (handle)
        {
        }

        [Export("initWithCoder:")]
        public frmSPARQL (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
