/*
 * Window class for a nib; it adds nothing beyond the two nib-loading constructors and a
 * pass-through AwakeFromNib.
 */
using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmSQLExplorer")]
    public partial class frmSQLExplorer : NSWindow
    {
        public frmSQLExplorer (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public frmSQLExplorer (NSCoder coder) : base (coder)
        {
        }

		public override void AwakeFromNib()
		{
            base.AwakeFromNib();

		}
    }
}
