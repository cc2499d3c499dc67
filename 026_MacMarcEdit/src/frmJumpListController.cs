/*
 * Lists search hits in a table and moves the attached MARC editor to the record of the selected
 * row. The caller assigns enums (a list of Find_Enum items) and MarcEditor_Window before the nib
 * loads. AwakeFromNib then builds a TableController with one row per hit, storing the found line
 * as its first value and the record number as text as its second. Jump To reads column 1 of the
 * selected row back, converts it with Convert.ToInt32 and passes it to JumpToRecord.
 */
using System;
using System.Collections;
using AppKit;
using Foundation;
using meedit60;

namespace Mac_MarcEdit
{
	[Register("frmJumpListController")]
	public class frmJumpListController : NSWindowController
	{
		private frmMarcEditorController pMarcEditor_Window;
		/// <summary>
		/// Every element is cast to meedit60.Find_Enum when the table is filled, so any other item
		/// type throws during AwakeFromNib.
		/// </summary>
		private ArrayList penums;

        private TableController tableController;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pMarcEditor_Window; }
			set { pMarcEditor_Window = value; }
		}

		public ArrayList enums
		{
			get { return penums; }
			set { penums = value; }
		}
        
        // Called when created from unmanaged code
		public frmJumpListController(IntPtr handle) : base(handle)
		{
		}

        
        // Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmJumpListController(NSCoder coder) : base(coder)
		{
		}

        
        // Call to load from the XIB/NIB file
		public frmJumpListController() : base("frmJumpList")
		{
		}

        // Shared initialization code
		public override void AwakeFromNib()
		{
			helpers e = new helpers();
			base.AwakeFromNib();
			cmdClose.Activated += CmdClose_Activated;
            cmdJumpTo.Activated += CmdJumpTo_Activated;

            // With a null or empty list no TableController is created and the table shows no rows.
            if (enums != null && enums.Count > 0) {
				tableController = new TableController(tableViewContainer);
				tableController.ClearItems();

                foreach (Object en in enums) {
                    meedit60.meedit60.Find_Enum found = (meedit60.meedit60.Find_Enum)en;
                    // Only the first two TObject values carry data; the remaining eight are empty
                    // strings.
                    tableController.Add(new TObject(found.found_line, found.record_number.ToString(), "", "", "", "", "", "", "", ""));
				}
			}

			e.SizeLabels(Window, null);
		}

        private void CmdJumpTo_Activated(object sender, System.EventArgs e) {
            helpers a = new helpers();

            // A SelectedRow of -1 means nothing is selected, so the click is ignored. The window
            // stays open after a jump, so several rows can be visited in turn.
            if (tableViewContainer.SelectedRow > -1) {
                MarcEditor_Window.JumpToRecord(Convert.ToInt32(tableController.GetItem((int)tableViewContainer.SelectedRow, 1)));
			}

		}


		void CmdClose_Activated(object sender, EventArgs e)
		{
            this.Close();
		}


        public new frmJumpList Window
		{
			get { return (frmJumpList)base.Window; }
		}

		[Outlet]
		private NSButton cmdClose { get; set; }

		[Outlet]
		private NSButton cmdJumpTo { get; set; }

		[Outlet]
		private NSTableView tableViewContainer { get; set; }

		[Outlet]
		private NSTableCellView tblCell1 { get; set; }

		[Outlet]
		private NSTableCellView tblCell2 { get; set; }

		private void ReleaseDesignerOutlets()
		{
			if (tableViewContainer != null) {
				tableViewContainer.Dispose();
				tableViewContainer = null;
			}

			if (tblCell1 != null) {
				tblCell1.Dispose();
				tblCell1 = null;
			}

			if (tblCell2 != null) {
				tblCell2.Dispose();
				tblCell2 = null;
			}

			if (cmdJumpTo != null) {
				cmdJumpTo.Dispose();
				cmdJumpTo = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose();
				cmdClose = null;
			}
		}
	}
}
