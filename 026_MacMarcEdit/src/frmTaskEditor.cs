using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// This window defines only the constructors that load it from unmanaged code or a XIB, and has
	/// no behavior of its own.
	/// </summary>
	[Register ("frmTaskEditor")]
	public class frmTaskEditor : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmTaskEditor (nint handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmTaskEditor (NSCoder coder) : base (coder)
		{
		}

		#endregion

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
