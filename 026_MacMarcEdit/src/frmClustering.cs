using System;
using System.Linq;
using AppKit;

using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmClustering")]
	public class frmClustering : NSWindow
	{
		#region Constructors
		
		// Called when created from unmanaged code
		public frmClustering(IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmClustering(NSCoder coder) : base (coder)
		{
		}
		#endregion

        /// <summary>
        /// No setup beyond the base call; the form has no behaviour of its own yet.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
