using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// This window defines only the constructors that load it from unmanaged code or a XIB, and has
	/// no behavior of its own.
	/// </summary>
	[Register ("frmTaskManager")]
	public class frmTaskManager : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmTaskManager (nint handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmTaskManager (NSCoder coder) : base (coder)
		{
		}

		#endregion

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
