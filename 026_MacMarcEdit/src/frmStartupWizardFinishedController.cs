using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window controller for the last step of the startup wizard, loaded from the
	/// frmStartupWizardFinished nib.
	/// </summary>
	[Register("frmStartupWizardFinishedController")]
	public class frmStartupWizardFinishedController : NSWindowController
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmStartupWizardFinishedController(IntPtr handle)
			: base(handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmStartupWizardFinishedController(NSCoder coder)
			: base(coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmStartupWizardFinishedController()
			: base("frmStartupWizardFinished")
		{
		}
		#endregion

		[Outlet]
		private NSButton cmdFinished { get; set; }

		//strongly typed window accessor
		public new frmStartupWizardFinished Window
		{
			get
			{
				return (frmStartupWizardFinished)base.Window;
			}
		}

		public override void AwakeFromNib()
		{
			// Set the window background to white before the base wake-up runs.
			base.Window.BackgroundColor = AppKit.NSColor.White;
			base.AwakeFromNib();

			// The outlet is only connected once the nib has loaded, so the handler is attached
			// here rather than in a constructor.
			this.cmdFinished.Activated += CmdFinished_Activated;
		}

		private void CmdFinished_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();

			// Ends the modal session that runs this window, so the caller's RunModal call returns
			// before the window closes.
			NSApplication.SharedApplication.StopModal();
			this.Close();
		}

		private void ReleaseDesignerOutlets()
		{
			if (cmdFinished != null)
			{
				cmdFinished.Dispose();
				cmdFinished = null;
			}
		}
	}
}
