using System;
using System.Linq;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// This registered name must match the class name used by the XIB so the window can be loaded
	/// from it.
	/// </summary>
	[Register ("frmXMLFunctions")]
	public class frmXMLFunctions : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmXMLFunctions (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmXMLFunctions (NSCoder coder) : base (coder)
		{
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
		#endregion
	}
}
