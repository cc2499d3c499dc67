/*
 * Defines an AppKit window class that nib files can create; its constructors and AwakeFromNib only
 * pass through to NSWindow.
 */
using System;
using AppKit;
using Foundation;


namespace Mac_MarcEdit
{
    [Register ("frmOCLCClassify")]
    public class frmOCLCClassify : AppKit.NSWindow
	{
		public frmOCLCClassify (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Exporting initWithCoder: lets the Objective-C runtime build this window from archived
		/// nib data.
		/// </summary>
		[Export ("initWithCoder:")]
		public frmOCLCClassify (NSCoder coder) : base (coder)
		{
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
	}
}
