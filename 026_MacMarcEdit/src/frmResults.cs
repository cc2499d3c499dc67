using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmResults")]
	public class frmResults : NSWindow
	{
		#region Constructors
	
		// Called when created from unmanaged code
		public frmResults (IntPtr handle) : base (handle)
		{
		}
	
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmResults (NSCoder coder) : base (coder)
		{
		}		
	
		#endregion

		/// <summary>
		/// No setup beyond the base call.
		/// </summary>
		public override void AwakeFromNib () 
		{
			base.AwakeFromNib ();
		}
	}
}
