/*
 * Window class that the nib loads under the Objective-C name frmOAIHarvester; its constructors and
 * AwakeFromNib only pass through to NSWindow.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register("frmOAIHarvester")]
	public class frmOAIHarvester : NSWindow
	{
		#region Initialization

		public frmOAIHarvester(IntPtr handle) : base(handle)
        {

        }

		[Export("initWithCoder:")]

		public frmOAIHarvester(NSCoder coder) : base(coder)
        {

        }

		public override void AwakeFromNib()
        {
			base.AwakeFromNib();
		}

		#endregion
	}
}
