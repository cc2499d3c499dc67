/*
 * Defines an AppKit window type that the Objective-C runtime can create under the registered name,
 * adding nothing beyond the base window's setup.
 */
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmMARCUtilities")]
    public class frmMARCUtilities : NSWindow
    {
        public frmMARCUtilities(System.IntPtr handle) : base(handle)
        { }

        /// <summary>
        /// Exported so the runtime can build this window when it is decoded from an archived
        /// interface file.
        /// </summary>
        [Export("initWithCoder:")]
        public frmMARCUtilities(NSCoder coder) : base(coder)
        { }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
