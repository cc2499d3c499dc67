using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	/// <summary>
	/// The window of frmLogManagerController.
	/// </summary>
	[Register ("frmLogManager")]
	public class frmLogManager : AppKit.NSWindow
	{
		public frmLogManager (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmLogManager (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
