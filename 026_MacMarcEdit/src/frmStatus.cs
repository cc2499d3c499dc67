/*
 * Registers frmStatus with the Objective-C runtime as a window class, built either from a native
 * handle or decoded from a nib.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register("frmStatus")]
	public class frmStatus : NSWindow
	{
		public frmStatus(IntPtr handle) : base(handle) { }

		[Export("initWithCoder:")]
		public frmStatus(NSCoder coder) : base(coder) { }

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}

		private void ReleaseDesignerOutlets()
		{
		}
	}
}
