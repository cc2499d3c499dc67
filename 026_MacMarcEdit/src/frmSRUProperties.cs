/*
 * Window class registered under its own name so a nib can create it; its constructors and
 * AwakeFromNib only defer to NSWindow.
 */
using System;
using Foundation;

namespace Mac_MarcEdit
{
    [Register ("frmSRUProperties")]
    public class frmSRUProperties : AppKit.NSWindow
    {

        #region Constructors

        public frmSRUProperties (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public frmSRUProperties(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion;
    }
}
