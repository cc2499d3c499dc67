/*
 * A bare NSWindow subclass registered under its class name so a nib can create it; its
 * constructors and AwakeFromNib only pass through to NSWindow.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register("frmDuplicate")]
    public class frmDuplicate : NSWindow
    {
        #region Constructors
        public frmDuplicate(IntPtr handle) : base(handle)
        {
        }
        
        [Export("initWithCoder:")]
        public frmDuplicate(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        #endregion
    }
}
