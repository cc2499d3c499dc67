/*
 * Declares the native window class registered as frmMarcEditorBatchEdits, which adds no behaviour
 * beyond its base NSWindow.
 */
using System;
using AppKit;
using Foundation;
namespace Mac_MarcEdit
{
  

    [Register("frmMarcEditorBatchEdits")]
    public class frmMarcEditorBatchEdits : NSWindow
    {
        public frmMarcEditorBatchEdits(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmMarcEditorBatchEdits(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
           base.AwakeFromNib();
        }
    }
}
