using System;

using Foundation;
using AppKit;
using System.Linq;
namespace Mac_MarcEdit
{
    [Register ("virtualkeyboard")]
    public partial class virtualkeyboard : NSWindow
    {
		#region Constructors
		// Called when created from unmanaged code
		public virtualkeyboard (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public virtualkeyboard (NSCoder coder) : base (coder)
		{
		}
		#endregion
        /// <summary>
        /// Defined in code so setup can be added after the XIB has loaded.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
