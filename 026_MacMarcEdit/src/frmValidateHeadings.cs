namespace Mac_MarcEdit
{
	using Foundation;
	using System;
	using System.CodeDom.Compiler;
	using System.Linq;
	using AppKit;

	[Register("frmValidateHeadings")]
	public class frmValidateHeadings : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmValidateHeadings(IntPtr handle) : base(handle) { }
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmValidateHeadings(NSCoder coder) : base(coder) { }

		// Shared initialization code
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
		#endregion
	}
}
