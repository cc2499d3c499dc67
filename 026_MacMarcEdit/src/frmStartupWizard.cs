using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	/// <summary>
	/// The window of frmStartupWizardController.
	/// </summary>
	[Register ("frmStartupWizard")]
	public class frmStartupWizard : AppKit.NSWindow
	{
		public frmStartupWizard (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmStartupWizard (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
