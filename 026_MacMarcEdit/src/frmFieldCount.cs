/*
 * Defines an AppKit window class that the Objective-C runtime can create from a nib; it adds no
 * behavior beyond the base window.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmFieldCount")]
    public class frmFieldCount : NSWindow
    {
        public frmFieldCount(IntPtr handle) : base(handle)
        {
        }
        
        /// <summary>
        /// The runtime calls this when it unarchives the window from a nib.
        /// </summary>
        [Export("initWithCoder:")]
        public frmFieldCount(NSCoder coder) : base(coder)
        {
        }
        
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
