using System;

using Foundation;
using AppKit;
using ObjCRuntime;


namespace Mac_MarcEdit
{
	// The strongly-typed NSWindow class.
	[Register ("frmJumpList")]
	public class frmJumpList : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmJumpList (IntPtr handle) : base (handle)
		{
			
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmJumpList (NSCoder coder) : base (coder)
		{

		}
        /// <summary>
        /// Adds nothing to the base behaviour. Setup for the jump list is done by
        /// frmJumpListController, which receives the matches.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
		#endregion
	}
}
