using System;
using System.Linq;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using uint32_t = System.UInt32;

namespace Mac_MarcEdit
{
    /// <summary>
    /// The registered name must match the class name in the interface file, or the window cannot be
    /// bound to this managed type.
    /// </summary>
    [Register ("frmZ3950")]
    public class frmZ3950 : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public frmZ3950 (nint handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public frmZ3950 (NSCoder coder) : base (coder)
        {
        }
        #endregion

        /// <summary>
        /// Calls the base so standard setup still runs after loading.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
