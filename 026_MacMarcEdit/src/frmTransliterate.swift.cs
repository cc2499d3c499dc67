/*
 * Nib-backed window class, registered with the runtime under its own name; it only forwards
 * construction and AwakeFromNib to NSWindow.
 */
using AppKit;
using System;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmTransliterate")]
    public class frmTransliterate : NSWindow
    {
        public frmTransliterate(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmTransliterate(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
