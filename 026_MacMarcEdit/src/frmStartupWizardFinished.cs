/*
 * NSWindow subclass registered with the Objective-C runtime, creatable from a native handle or a
 * NIB; its only addition is one button outlet.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmStartupWizardFinished")]
    public class frmStartupWizardFinished : NSWindow
    {
        public frmStartupWizardFinished (IntPtr handle) : base (handle)
        {
        }
        
        [Export ("initWithCoder:")]
        public frmStartupWizardFinished (NSCoder coder) : base (coder)
        {
        }
        
        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }

        [Outlet]
        AppKit.NSButton cmdHappyEditing { get; set; }

        /// <summary>
        /// Disposes the button outlet if set and clears the reference, so a second call does
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (cmdHappyEditing != null) {
                cmdHappyEditing.Dispose ();
                cmdHappyEditing = null;
            }
        }
    }
}
