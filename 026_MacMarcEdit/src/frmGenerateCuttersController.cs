/*
 * Offers a choice of LC or Sanborn cutter generation for the record text in an attached MARC
 * editor window. AwakeFromNib wires the two buttons and shows only the option box for the chosen
 * type. The Process handler gathers the radio-button and text-field choices into a hashtable and
 * an order flag, then saves the editor to a temp file. It passes that file to GenerateCutter and,
 * if the result is non-empty, hands both back to the editor through SetSpecialUndo. myCutter is
 * read in AwakeFromNib, so it has to be assigned before the nib loads, and MarcEditor_Window is
 * dereferenced when Process is clicked.
 */
using System;
using System.Collections;
using AppKit;
using Foundation;
using meedit60;

namespace Mac_MarcEdit
{
    [Register("frmGenerateCutters")]
    public class frmGenerateCutters : NSWindow
    {
        public frmGenerateCutters(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmGenerateCutters(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

        }

    }

    
	[Register("frmGenerateCuttersController")]
	public class frmGenerateCuttersController : NSWindowController
	{
        public enum Cutter_Type { 
            lc, 
            sanborn
        }

		private frmMarcEditorController pMarcEditor_Window;

        /// <summary>
        /// Defaults to lc, the enum's zero member, when the caller never assigns it.
        /// </summary>
        internal Cutter_Type myCutter;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pMarcEditor_Window; }
			set { pMarcEditor_Window = value; }
		}

      
        public frmGenerateCuttersController(IntPtr handle) : base(handle)
        {
        }

        
        [Export("initWithCoder:")]
        public frmGenerateCuttersController(NSCoder coder) : base(coder)
        {
        }

       
        public frmGenerateCuttersController() : base("frmGenerateCutters")
        {
        }



		// Shared initialization code
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			cmdClose.Activated += CmdClose_Activated;
			cmdProcess.Activated += CmdProcess_Activated;

			// Exactly one of the two option boxes is visible: lc shows the LC box and any other
			// value shows the Sanborn box.
			if (myCutter == Cutter_Type.lc) {
				boxsanborn.Hidden = true;
				boxLcCutter.Hidden = false;
			}
			else {
				boxsanborn.Hidden = false;
				boxLcCutter.Hidden = true;
			}

			helpers e = new helpers();
			e.SizeLabels(Window, null);
		}

		void CmdProcess_Activated(object sender, EventArgs e)
		{
			helpers help = new helpers();
			string data = string.Empty;
			bool order = false;
			Hashtable mHash = new Hashtable();
            
			// The custom field and qualifier pair is read only in Sanborn mode, while the
			// main-entry choice below applies to both types. If neither applies, mHash goes to
			// GenerateCutter empty.
			if (myCutter == Cutter_Type.sanborn && rdCustomField.State == NSCellStateValue.On) {
				mHash.Add("FIELD", txtCustomField.StringValue);
                mHash.Add("INSTRING", txtCustomQualifier.StringValue);
			}
            
			if (rdMainEntry.State == NSCellStateValue.On) {
                mHash.Add("FIELD", "main");
                mHash.Add("INSTRING", "");
			}

            // Maps the window's own enum to the library's: lc stays lc and sanborn becomes
            // sanborn3.
            meedit60.meedit60.CutterTypes cuttertype = meedit60.meedit60.CutterTypes.lc;
            
			if (myCutter == Cutter_Type.sanborn) {
                cuttertype = meedit60.meedit60.CutterTypes.sanborn3;
            }

            
			// order is true only when the 2xx-then-1xx cell is on, so any other selection passes
			// false.
			if (rdOrder2xx1xx.State == NSCellStateValue.On) {
				order = true;
			}

			data = txtCutterField.StringValue;
            
			// A blank or whitespace-only call number shows the error and returns before anything
			// is saved, leaving the window open.
			if (data.Trim().Length == 0) {
				help.MessageBox(this, "Call number cannot be left blank.", "User Input Error", false, false);
				return;
			}

			meedit60.meedit60 GC = new meedit60.meedit60("");
			GC.FileEncoding = MarcEditor_Window.EditorEncoding;
			string tempfile = help.GenerateTempFile();
            string holding = "";

            // The editor's current text is written to the temp file first, because GenerateCutter
            // reads its input from that path, not from the editor.
            MarcEditor_Window.SaveFile(tempfile, false, false, false);
            // tempfile is passed by ref, so the path handed to SetSpecialUndo below is whatever
            // GenerateCutter leaves in the variable.
            holding = GC.GenerateCutter(ref tempfile, data, order, cuttertype, mHash, true);

            // A null or empty result skips the editor update, but the window still closes.
            if (!string.IsNullOrEmpty(holding))
            {
                help.SetSpecialUndo(MarcEditor_Window, 1, tempfile, holding);
            }
            
			Close();
		}

        

		void CmdClose_Activated(object sender, EventArgs e)
		{
			Close();
		}


        /// <summary>
        /// Hides the base Window property, casting it to the nib's frmGenerateCutters type.
        /// </summary>
        public new frmGenerateCutters Window
		{
			get { return (frmGenerateCutters)base.Window; }
		}

		[Outlet]
		private NSBox boxLcCutter { get; set; }

		[Outlet]
		private NSBox boxsanborn { get; set; }

		[Outlet]
		private NSButton cmdClose { get; set; }

		[Outlet]
		private NSButton cmdProcess { get; set; }

		[Outlet]
		private NSMatrix matrixOptions { get; set; }

		[Outlet]
		private NSButton rdCustomField { get; set; }

		[Outlet]
		private NSButton rdMainEntry { get; set; }

		[Outlet]
		private NSButtonCell rdOrder1xx2xx { get; set; }

		[Outlet]
		private NSButtonCell rdOrder2xx1xx { get; set; }

		[Outlet]
		private NSTextField txtCustomField { get; set; }

		[Outlet]
		private NSTextField txtCustomQualifier { get; set; }

		[Outlet]
		private NSTextField txtCutterField { get; set; }

		/// <summary>
		/// Disposes each outlet that is still set and nulls it, so a second call does nothing.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (cmdClose != null) {
				cmdClose.Dispose();
				cmdClose = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose();
				cmdProcess = null;
			}

			if (matrixOptions != null) {
				matrixOptions.Dispose();
				matrixOptions = null;
			}

			if (rdOrder1xx2xx != null) {
				rdOrder1xx2xx.Dispose();
				rdOrder1xx2xx = null;
			}

			if (rdOrder2xx1xx != null) {
				rdOrder2xx1xx.Dispose();
				rdOrder2xx1xx = null;
			}

			if (txtCutterField != null) {
				txtCutterField.Dispose();
				txtCutterField = null;
			}

			if (rdMainEntry != null) {
				rdMainEntry.Dispose();
				rdMainEntry = null;
			}

			if (rdCustomField != null) {
				rdCustomField.Dispose();
				rdCustomField = null;
			}

			if (txtCustomField != null) {
				txtCustomField.Dispose();
				txtCustomField = null;
			}

			if (txtCustomQualifier != null) {
				txtCustomQualifier.Dispose();
				txtCustomQualifier = null;
			}

			if (boxsanborn != null) {
				boxsanborn.Dispose();
				boxsanborn = null;
			}

			if (boxLcCutter != null) {
				boxLcCutter.Dispose();
				boxLcCutter = null;
			}
		}
	}
}
