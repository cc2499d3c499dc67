/*
 * Validator window class whose constructors let AppKit wrap an existing native window or rebuild
 * it from storyboard data.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    public partial class frmValidator : NSWindow
    {
        public frmValidator (IntPtr handle) : base (handle)
        {
        }

        /// <summary>
        /// Exported as initWithCoder so unarchiving the storyboard can call it.
        /// </summary>
        [Export ("initWithCoder:")]
        public frmValidator (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
