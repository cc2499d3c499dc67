/*
 * Edits one Z39.50 database service in the XML database file. LoadDatabaseProperites has to run
 * first: it fixes the id and path and copies each stored value into the form. CmdSave writes the
 * form back under the same service id, adds fixed type and threading values, then refreshes one
 * host window and closes.
 */
using System;
using Foundation;
using AppKit;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmZ3950DatabaseProperties")]
    public class frmZ3950DatabaseProperties : NSWindow
	{
		public frmZ3950DatabaseProperties (IntPtr handle) : base (handle)
		{
		}
	    
		[Export ("initWithCoder:")]
		public frmZ3950DatabaseProperties (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}

	[Register ("frmZ3950DatabasePropertiesController")]
	public class frmZ3950DatabasePropertiesController : NSWindowController
	{
		/// <summary>
		/// These are the host windows; CmdSave refreshes only the first non-null one, checked in
		/// declaration order.
		/// </summary>
		internal frmZ3950Controller pHostController;
		internal frmZ3950ManageDatabasesController pManageHost;
		internal frmPreferencesController pPreferences; 
		/// <summary>
		/// Id of the service being edited; it stays -99 until LoadDatabaseProperites sets it.
		/// </summary>
		internal int pid = -99;
		/// <summary>
		/// Path of the database file; LoadDatabaseProperites also sets it.
		/// </summary>
		internal string ppath = "";
		public frmZ3950DatabasePropertiesController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmZ3950DatabasePropertiesController (NSCoder coder) : base (coder)
		{
		}

		public frmZ3950DatabasePropertiesController () : base ("frmZ3950DatabaseProperties")
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmdClose.Activated += CmdClose_Activated;
			cmdSave.Activated += CmdSave_Activated;
			helpers guihelper = new helpers();
			guihelper.SizeLabels(this.Window, null);
			
		}

		private void CmdSave_Activated(object sender, EventArgs e)
		{
			helpers guihelper = new helpers();
			cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "name", txtDatabaseName.StringValue);
			cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "host", txtDatabaseHost.StringValue);
			cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "port", txtDatabasePort.StringValue);
			cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "database", txtDatabase.StringValue);

			cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "syntax", list_syntax.StringValue);

			cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "username", txtDatabaseUsername.StringValue);
			cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "password", txtDatabasePassword.StringValue);

			// The type is always written as z39.50, so the manage window's type check sends this
			// entry to the Z39.50 editor and not to the SRU one.
			cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "type", "z39.50");
			// threaded is always written as yes, because the form has no control for it.
			cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "threaded", "yes");

			// The checkbox sets search_pause to yes or no.
			if (ckOverride.State == NSCellStateValue.On)
			{
				cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "search_pause", "yes");
			}
			else
			{
				cxmlini.BatchSaveSettings(ppath, "service[@id='" + pid.ToString() + "']", "search_pause", "no");
			}

            // Switching on true with guarded cases picks the first host that is not null, so only
            // that one host is refreshed even when several are set.
            switch (true)
            {
                case var ret when ret == (pHostController != null):
                    pHostController.LoadDefault("current_id");
                    break;
                case var ret when ret == (pManageHost != null):
                    pManageHost.Reload();
                    break;
                case var ret when ret == (pPreferences != null):
                    pPreferences.LoadILSProfile();
                    break;
                default:
                    break;
            }

			// The window closes whether or not any host was notified.
			this.Close();


		}


		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Loads the service with the given id from path into the form, and keeps both values for
		/// CmdSave.
		/// </summary>
		internal void LoadDatabaseProperites(string path, int id)
		{
			pid = id;
			ppath = path;
			helpers guihelper = new helpers();
			string sID = Convert.ToString(id);
			// sValue is reused for every read, and each read passes "" as its default value.
			string sValue = "";

			cxmlini.BatchGetSettings(path, "service[@id='" + sID + "']", "name", "", ref sValue);
			txtDatabaseName.StringValue = sValue;
			cxmlini.BatchGetSettings(path, "service[@id='" + sID + "']", "host", "", ref sValue);
			txtDatabaseHost.StringValue = sValue;
			cxmlini.BatchGetSettings(path, "service[@id='" + sID + "']", "port", "", ref sValue);
			txtDatabasePort.StringValue = sValue;
			cxmlini.BatchGetSettings(path, "service[@id='" + sID + "']", "database", "", ref sValue);
			txtDatabase.StringValue = sValue;
			cxmlini.BatchGetSettings(path, "service[@id='" + sID + "']", "syntax", "", ref sValue);
			list_syntax.StringValue = sValue;
			cxmlini.BatchGetSettings(path, "service[@id='" + sID + "']", "username", "", ref sValue);
			txtDatabaseUsername.StringValue = sValue;
			cxmlini.BatchGetSettings(path, "service[@id='" + sID + "']", "password", "", ref sValue);
			txtDatabasePassword.StringValue = sValue;
			// Reads through ppath, which is equal to path because it was assigned above.
			cxmlini.BatchGetSettings(ppath, "service[@id='" + sID + "']", "search_pause", "", ref sValue);
			// Only "yes", in any case, turns the checkbox on; any other value, including an empty
			// one, leaves it off.
			if (sValue.ToLower() == "yes")
			{
				ckOverride.State = NSCellStateValue.On;
			}
			else
			{
				ckOverride.State = NSCellStateValue.Off;
			}


		}


        #region NSWindow Properties

        /// <summary>
        /// Gives a typed view of the base window.
        /// </summary>
        public new frmZ3950DatabaseProperties Window
        {
            get { return (frmZ3950DatabaseProperties)base.Window; }
        }
        #endregion

		[Outlet]
		private NSButton ckOverride { get; set; }

		[Outlet]
		private NSButton cmdClose { get; set; }

		[Outlet]
		private NSButton cmdSave { get; set; }

		[Outlet]
		private NSComboBox list_syntax { get; set; }

		[Outlet]
		private NSTextField txtDatabase { get; set; }

		[Outlet]
		private NSTextField txtDatabaseHost { get; set; }

		[Outlet]
		private NSTextField txtDatabaseName { get; set; }

		[Outlet]
		private NSSecureTextField txtDatabasePassword { get; set; }

		[Outlet]
		private NSTextField txtDatabasePort { get; set; }

		[Outlet]
		private NSTextField txtDatabaseUsername { get; set; }

		/// <summary>
		/// Disposes each designer outlet that is set and clears its reference.
		/// </summary>
		private void ReleaseDesignerOutlets ()
		{
			if (txtDatabasePort != null) {
				txtDatabasePort.Dispose ();
				txtDatabasePort = null;
			}

			if (txtDatabaseName != null) {
				txtDatabaseName.Dispose ();
				txtDatabaseName = null;
			}

			if (txtDatabaseHost != null) {
				txtDatabaseHost.Dispose ();
				txtDatabaseHost = null;
			}

			if (txtDatabase != null) {
				txtDatabase.Dispose ();
				txtDatabase = null;
			}

			if (list_syntax != null) {
				list_syntax.Dispose ();
				list_syntax = null;
			}

			if (txtDatabaseUsername != null) {
				txtDatabaseUsername.Dispose ();
				txtDatabaseUsername = null;
			}

			if (txtDatabasePassword != null) {
				txtDatabasePassword.Dispose ();
				txtDatabasePassword = null;
			}

			if (ckOverride != null) {
				ckOverride.Dispose ();
				ckOverride = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}
		}
    }

}
