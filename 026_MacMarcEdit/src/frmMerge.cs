using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmMerge")]
	public class frmMerge : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmMerge (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmMerge (NSCoder coder) : base (coder)
		{
		}

		#endregion

		/// <summary>
		/// No setup beyond the base call; the controller wires all the behaviour.
		/// </summary>
		public override void AwakeFromNib () 
		{
			base.AwakeFromNib ();

		}
	}
}
