/*
 * Window class registered with the Objective-C runtime as frmURLValidate; it is built from a
 * native handle or a nib decoder and adds nothing beyond base nib loading.
 */
using System;
using System.Xml.Xsl;
using System.Xml.XPath;
using AppKit;
using mengine60;
using Foundation;
using check_url;

namespace Mac_MarcEdit
{
	[Register("frmURLValidate")]
	public class frmURLValidate : NSWindow
	{
		public frmURLValidate (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmURLValidate (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
