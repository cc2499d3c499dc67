/*
 * Controls the window loaded from the frmStatus nib and lets callers replace the text of its
 * lbStatus label while their work runs.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register("frmStatusController")]
	public class frmStatusController : NSWindowController
	{
		[Outlet]
		private NSTextFieldCell lbStatus { get; set; }

		//strongly typed window accessor
		public new frmStatus Window
		{
			get
			{
				// The nib's window must be a frmStatus, or this cast throws InvalidCastException.
				return (frmStatus)base.Window;
			}
		}

		public frmStatusController(IntPtr handle) : base(handle) { }

		[Export("initWithCoder:")]
		public frmStatusController(NSCoder coder) : base(coder) { }

		public frmStatusController() : base("frmStatus")
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			helpers h = new helpers();
			// This runs after the nib's outlets are connected, so the window's labels already
			// exist when they are sized.
			h.SizeLabels(this.Window, null);
		}

		public void SetStatus(string s)
		{
			helpers h = new helpers();
			this.lbStatus.StringValue = s;
			h.DoEvents();
		}

		private void ReleaseDesignerOutlets()
		{
			if (lbStatus != null)
			{
				lbStatus.Dispose();
				lbStatus = null;
			}
		}
	}
}
