using System;

using Foundation;
using AppKit;
using System.Linq;
namespace Mac_MarcEdit
{
    [Register ("frmIntegratedSettings")]
    public partial class frmIntegratedSettings : NSWindow
    {
        #region Constructors
        // Called when created from unmanaged code
        public frmIntegratedSettings(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmIntegratedSettings(NSCoder coder) : base(coder)
        {
        }

#endregion

        /// <summary>
        /// Defined in code so window setup can be added after the XIB has loaded.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
