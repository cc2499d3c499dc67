/*
 * Launcher window with one button per tool: SPARQL, OpenRefine, Build Links and BibFrame. When the
 * nib has loaded, each button's Activated event is bound to a handler. Each handler builds a new
 * controller for its tool, centers that controller's window and shows it with this controller as
 * the sender. Nothing is shared between the windows it opens, so repeated clicks open separate
 * instances.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmMARCNextController")]
    public class frmMARCNextController : NSWindowController
    {
        public frmMARCNextController(IntPtr handle) : base(handle) {}

        [Export("initWithCoder:")]
        public frmMARCNextController(NSCoder coder) : base(coder) {}

        /// <summary>
        /// Loads the window from the nib named frmMARCNext.
        /// </summary>
        public frmMARCNextController() : base("frmMARCNext") {}

        public override void AwakeFromNib()
        {
            // Sets the background before calling the base method; the outlets used below are
            // already connected by the time AwakeFromNib runs.
            this.Window.BackgroundColor = NSColor.White;
            base.AwakeFromNib();
            this.cmdOpenRefine.Activated += CmdOpenRefine_Activated;
            this.cmdBuildLinks.Activated += CmdBuildLinks_Activated;
            this.cmdSparql.Activated += CmdSparql_Activated;
            this.cmdBibFrame.Activated += CmdBibFrame_Activated;
            // Resizes the labels after the handlers are bound, so label text from the nib is
            // measured.
            helpers objh = new helpers();
            objh.SizeLabels(this.Window);
        }

        /// <summary>
        /// Each click creates a fresh frmSPARQLController; touching its Window loads that nib
        /// before Center and ShowWindow are called.
        /// </summary>
        private void CmdSparql_Activated(object sender, EventArgs e)
        {
            frmSPARQLController objSPARQLController = new frmSPARQLController();
            objSPARQLController.Window.Center();
            objSPARQLController.ShowWindow(this);
        }

        /// <summary>
        /// Same pattern as the SPARQL handler, opening a new OpenRefine window with its nib
        /// defaults.
        /// </summary>
        private void CmdOpenRefine_Activated(object sender, EventArgs e)
        {
            frmOpenRefineController objOpenRefineController = new frmOpenRefineController();
            objOpenRefineController.Window.Center();
            objOpenRefineController.ShowWindow(this);
        }

        /// <summary>
        /// Same pattern, opening a new Build Links window.
        /// </summary>
        private void CmdBuildLinks_Activated(object sender, EventArgs e)
        {
            frmBuildLinksController objBuildLinksController = new frmBuildLinksController();
            objBuildLinksController.Window.Center();
            objBuildLinksController.ShowWindow(this);
        }

        /// <summary>
        /// Same pattern, opening a new BibFrame window.
        /// </summary>
        private void CmdBibFrame_Activated(object sender, EventArgs e)
        {
            frmBibFrameController objBibFrameController = new frmBibFrameController();
            objBibFrameController.Window.Center();
            objBibFrameController.ShowWindow(this);
        }

        /// <summary>
        /// Typed view of the base window through a cast.
        /// </summary>
        public new frmMARCNext Window
        {
            get { return (frmMARCNext)base.Window; }
        }

        [Outlet]
        AppKit.NSButton cmdBibFrame { get; set; }

        [Outlet]
        AppKit.NSButton cmdBuildLinks { get; set; }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdOpenRefine { get; set; }

        [Outlet]
        AppKit.NSButton cmdSparql { get; set; }

        /// <summary>
        /// Disposes and clears each non-null outlet.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (cmdOpenRefine != null) {
                cmdOpenRefine.Dispose();
                cmdOpenRefine = null;
            }

            if (cmdBibFrame != null) {
                cmdBibFrame.Dispose();
                cmdBibFrame = null;
            }

            if (cmdBuildLinks != null) {
                cmdBuildLinks.Dispose();
                cmdBuildLinks = null;
            }

            if (cmdClose != null) {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (cmdSparql != null) {
                cmdSparql.Dispose();
                cmdSparql = null;
            }
        }
    }
}
