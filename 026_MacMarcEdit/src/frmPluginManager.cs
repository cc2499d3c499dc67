/*
 * Window class registered under its own name so the plugin manager nib can create it;
 * frmPluginManagerController casts its Window to this type.
 */
using System;
using Foundation;

namespace Mac_MarcEdit
{
    [Register ("frmPluginManager")]
    public class frmPluginManager : AppKit.NSWindow
    {

        #region Constructors

        public frmPluginManager (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public frmPluginManager(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion;
    }
}
