/*
 * Native window class for the XML profiler wizard, offering the handle and coder constructors used
 * to rebuild it from its nib.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmXMLProfilerWizard")]
	public partial class frmXMLProfilerWizard : NSWindow
	{
		public frmXMLProfilerWizard (IntPtr handle) : base (handle)
		{
		}
	
		[Export ("initWithCoder:")]
		public frmXMLProfilerWizard (NSCoder coder) : base (coder)
		{
		}
	
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
