/*
 * Native window class registered with Objective-C as frmBibFrame so a nib can create it; it adds
 * nothing beyond the base NSWindow constructors and nib wake-up.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register("frmBibFrame")]
    public class frmBibFrame : NSWindow
    {
        public frmBibFrame(IntPtr handle) : base(handle)
        {
            
        }
        [Export("initWithCoder:")]
        public frmBibFrame(NSCoder coder) : base(coder)
        {
            
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
