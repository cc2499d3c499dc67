/*
 * NSWindow subclass registered with the Objective-C runtime so a NIB or native handle can create
 * it; it adds nothing beyond its base class.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmExpressionStore")]
    public class frmExpressionStore : NSWindow
    {
        public frmExpressionStore (IntPtr handle) : base (handle)
        {
        }
        
        [Export ("initWithCoder:")]
        public frmExpressionStore (NSCoder coder) : base (coder)
        {
        }
        
        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}
