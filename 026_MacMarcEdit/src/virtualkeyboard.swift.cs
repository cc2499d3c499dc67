/*
 * Hosts a web page in a WebKit view and, on request, copies the text of the page's element with id
 * "bar" to the clipboard. The same file holds a table delegate that turns rows of a
 * TableControllerDataSource into text cells, reusing cells and shading rows marked as groups.
 */
using AppKit;
using System;
using WebKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Registered under this name so the nib named "virtualkeyboard" can bind to this controller.
    /// </summary>
    [Register("virtualkeyboardController")]
    public class virtualkeyboardController : NSWindowController
    {
        /// <summary>
        /// Page loaded into the web view once, in AwakeFromNib; changing it afterwards does not
        /// reload the view.
        /// </summary>
        internal string pURL = "https://www.lexilogos.com/keyboard/latin_alphabet.htm";
        internal bool bShowButton = true;

        public virtualkeyboardController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public virtualkeyboardController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Loads the nib named "virtualkeyboard".
        /// </summary>
        public virtualkeyboardController() : base("virtualkeyboard")
        {
        }

        /// <summary>
        /// Navigates only after the base call, once the webBrowser outlet is connected.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            cmdCopy.Activated += CmdCopy_Activated;
            webBrowser.MainFrameUrl = pURL;
        }

        /// <summary>
        /// Reads the value of the page element with id "bar" through JavaScript and puts it on the
        /// clipboard. A null or empty result, including a blank field, shows the failure message
        /// and leaves the clipboard unchanged.
        /// </summary>
        private void CmdCopy_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string result = webBrowser.StringByEvaluatingJavaScriptFromString("document.getElementById('bar').value;");
            if (!string.IsNullOrEmpty(result))
            {
                h.SetClipboardText(result);
                h.MessageBox(this, "Data has been copied to the clipboard.", "", false, false);
            }
            else
            {
                h.MessageBox(this, "Unable to copy data to the clipboard.", "", false, false);
            }
        }

        /// <summary>
        /// Typed view of the window, cast to the nib's window class.
        /// </summary>
        new public virtualkeyboard Window
        {
            get { return (virtualkeyboard)base.Window; }
        }
        [Outlet]
        private AppKit.NSButton cmdCopy { get; set; }

        [Outlet]
        private AppKit.NSBox customBox { get; set; }

        [Outlet]
        private WebKit.WebView webBrowser { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its reference; the null checks make a repeat
        /// call do nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (cmdCopy != null)
            {
                cmdCopy.Dispose();
                cmdCopy = null;
            }
            if (customBox != null)
            {
                customBox.Dispose();
                customBox = null;
            }
            if (webBrowser != null)
            {
                webBrowser.Dispose();
                webBrowser = null;
            }
        }
    }

    /// <summary>
    /// Supplies the cell views for an NSTableView from the rows held in a
    /// TableControllerDataSource.
    /// </summary>
    public class TableViewDelegate : NSTableViewDelegate
    {
        /// <summary>
        /// Reuse identifier shared by every cell this delegate creates, so MakeView can hand back
        /// any earlier cell.
        /// </summary>
        const string CellIdentifier = "ProdCell";
        /// <summary>
        /// Row source read on every cell request; the table's row number is used directly as an
        /// index into its objList.
        /// </summary>
        TableControllerDataSource DataSource;
        object Controller;
        public TableViewDelegate(object sender, TableControllerDataSource datasource)
        {
            DataSource = datasource;
        }
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // This pattern allows you reuse existing views when they are no-longer in use.
            // If the returned view is null you instance up a new view
            // If a non-null view is returned, you modify it enough to reflect the new data
            NSTextField view = (NSTextField)tableView.MakeView(CellIdentifier, this);
            // A new cell is a plain label: borderless, not selectable or editable, with a clear
            // background.
            if (view == null)
            {
                view = new NSTextField();
                view.Identifier = CellIdentifier;
                view.BackgroundColor = NSColor.Clear;
                view.Bordered = false;
                view.Selectable = false;
                view.Editable = false;
            }

            // Setup view based on the column selected
            switch (tableColumn.Identifier)
            {
                // Each known column identifier maps to the matching columnN property of the row;
                // an identifier outside column1 to column10 leaves the cell with whatever text it
                // had, empty for a new cell and the previous value for a reused one.
                case "column1":
                    view.StringValue = DataSource.objList[(int)row].column1;
                    // The background is set in both branches because a reused cell may still carry
                    // the group shading from the row it last showed.
                    if (DataSource.objList[(int)row].isGroup)
                        view.BackgroundColor = NSColor.FromRgb(169, 204, 227);
                    else
                        view.BackgroundColor = NSColor.Clear;
                    break;
                case "column2":
                    view.StringValue = DataSource.objList[(int)row].column2;
                    if (DataSource.objList[(int)row].isGroup)
                        view.BackgroundColor = NSColor.FromRgb(169, 204, 227);
                    else
                        view.BackgroundColor = NSColor.Clear;
                    break;
                case "column3":
                    view.StringValue = DataSource.objList[(int)row].column3;
                    if (DataSource.objList[(int)row].isGroup)
                        view.BackgroundColor = NSColor.FromRgb(169, 204, 227);
                    else
                        view.BackgroundColor = NSColor.Clear;
                    break;
                case "column4":
                    view.StringValue = DataSource.objList[(int)row].column4;
                    if (DataSource.objList[(int)row].isGroup)
                        view.BackgroundColor = NSColor.FromRgb(169, 204, 227);
                    else
                        view.BackgroundColor = NSColor.Clear;
                    break;
                case "column5":
                    view.StringValue = DataSource.objList[(int)row].column5;
                    if (DataSource.objList[(int)row].isGroup)
                        view.BackgroundColor = NSColor.FromRgb(169, 204, 227);
                    else
                        view.BackgroundColor = NSColor.Clear;
                    break;
                case "column6":
                    view.StringValue = DataSource.objList[(int)row].column6;
                    if (DataSource.objList[(int)row].isGroup)
                        view.BackgroundColor = NSColor.FromRgb(169, 204, 227);
                    else
                        view.BackgroundColor = NSColor.Clear;
                    break;
                case "column7":
                    view.StringValue = DataSource.objList[(int)row].column7;
                    if (DataSource.objList[(int)row].isGroup)
                        view.BackgroundColor = NSColor.FromRgb(169, 204, 227);
                    else
                        view.BackgroundColor = NSColor.Clear;
                    break;
                case "column8":
                    view.StringValue = DataSource.objList[(int)row].column8;
                    if (DataSource.objList[(int)row].isGroup)
                        view.BackgroundColor = NSColor.FromRgb(169, 204, 227);
                    else
                        view.BackgroundColor = NSColor.Clear;
                    break;
                case "column9":
                    view.StringValue = DataSource.objList[(int)row].column9;
                    if (DataSource.objList[(int)row].isGroup)
                        view.BackgroundColor = NSColor.FromRgb(169, 204, 227);
                    else
                        view.BackgroundColor = NSColor.Clear;
                    break;
                case "column10":
                    view.StringValue = DataSource.objList[(int)row].column10;
                    if (DataSource.objList[(int)row].isGroup)
                        view.BackgroundColor = NSColor.FromRgb(169, 204, 227);
                    else
                        view.BackgroundColor = NSColor.Clear;
                    break;
            }
            return view;
        }
    }
}
