/*
 * Declares the frmSelectRecords window class, which adds nothing to the base window, and
 * RecordOffsets, a value type that pairs two long offsets.
 */
using System;
using Foundation;
using AppKit;
using System.CodeDom.Compiler;
namespace Mac_MarcEdit
{
	[Register ("frmSelectRecords")]
	public class frmSelectRecords : NSWindow
	{
		public frmSelectRecords (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmSelectRecords (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
    /// <summary>
    /// Both fields are public and can be changed; the constructor only copies its two arguments.
    /// </summary>
    public struct RecordOffsets
    {
        public long sOffset;
        public long eOffset;

        public RecordOffsets(long sOffset, long eOffset)
        {
            this.sOffset = sOffset;
            this.eOffset = eOffset;
        }
    }

}
