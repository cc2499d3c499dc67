/*
 * Binds the registered preferences NSWindow to managed code; the constructors and AwakeFromNib
 * only forward to the base class.
 */
using Foundation;
using System;
using AppKit;
using Mac_MarcEdit;

namespace Mac_MarcEdit
{
	[Register ("frmPreferences")]
	public class frmPreferences : NSWindow
	{
		public frmPreferences (IntPtr handle) : base (handle)
		{
		}
		
		[Export ("initWithCoder:")]
		public frmPreferences (NSCoder coder) : base (coder)
		{
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
