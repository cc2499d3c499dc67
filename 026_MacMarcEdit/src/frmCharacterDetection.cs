/*
 * Window class registered with the Objective-C runtime as frmCharacterDetection; it is built from
 * a native handle or a nib decoder and adds nothing to base nib loading.
 */
using System;
using AppKit;
using Foundation;
using mengine60;

namespace Mac_MarcEdit
{
    [Register ("frmCharacterDetection")]
    public class frmCharacterDetection : NSWindow
    {
		public frmCharacterDetection(IntPtr handle) : base(handle) {}
        
        [Export("initWithCoder:")]
        public frmCharacterDetection(NSCoder coder) : base (coder) {}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
