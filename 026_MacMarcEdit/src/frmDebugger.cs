/*
 * Native window class for the debugger, offering the handle and coder constructors used to rebuild
 * it from its nib.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmDebugger")]
	public class frmDebugger : NSWindow
	{
		public frmDebugger (IntPtr handle) : base (handle)
		{
		}
	
		[Export ("initWithCoder:")]
		public frmDebugger (NSCoder coder) : base (coder)
		{
		}
	
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
