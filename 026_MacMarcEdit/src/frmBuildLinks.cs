/*
 * A Cocoa window type bound to the "frmBuildLinks" nib; it only forwards both constructors and
 * AwakeFromNib to NSWindow.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register("frmBuildLinks")]
	public class frmBuildLinks : NSWindow
	{
		public frmBuildLinks (IntPtr handle) : base (handle)
		{
		}
					
		[Export ("initWithCoder:")]
		public frmBuildLinks (NSCoder coder) : base (coder)
		{
		}
		#region "Objects"
		#endregion
		
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
