/*
 * Window class registered as frmSearchILSGeneric for the nib; its controller reaches it through a
 * typed Window property, and it adds nothing to NSWindow.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register("frmSearchILSGeneric")]
	public class frmSearchILSGeneric : NSWindow
	{
		#region Initialization

		public frmSearchILSGeneric(IntPtr handle) : base(handle)
        {

        }

		[Export("initWithCoder:")]
		public frmSearchILSGeneric(NSCoder coder) : base(coder)
        {

        }

		public override void AwakeFromNib()
        {
			base.AwakeFromNib();
		}

		#endregion
	}
}
