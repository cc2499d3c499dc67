/*
 * Runs an RDA conversion of MARC records using options chosen in a window of checkboxes and a
 * language combo box, or saves those options as a task. CmdProcess_Activated is the hub: it copies
 * each control's state into a meedit60 RDAFields object. In task or copy mode it writes the
 * options out as a pipe-delimited string for the task editor or the task clipboard. Otherwise it
 * converts a chosen source file to a chosen destination, or the open MARC editor's contents
 * through temp files. PopulateRDAHelper reads that string back into the controls, then either
 * shows the window for editing or runs the process hidden. The caller must set MarcEditor_Window,
 * TaskEditor_Window, IsTask and SuppressMessages beforehand, because they decide which path runs.
 */
using System;
using System.Linq;
using System.Text;
using Foundation;
using AppKit;
using System.IO;
using System.Diagnostics;
using Ude;

namespace Mac_MarcEdit
{
	[Register("frmRDAHelper")]
	public class frmRDAHelper : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmRDAHelper (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmRDAHelper (NSCoder coder) : base (coder)
		{
		}
		#region Properties
		#endregion

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
						
			
		}
		#endregion
	}
	
	/// <summary>
	/// Owns the RDA helper window and its outlets, and moves option state between the controls, the
	/// RDAFields rules object and the task string.
	/// </summary>
	[Register("frmRDAHelperController")]
	public class frmRDAHelperController : NSWindowController
	{
		#region "Interface Controll Objects"
		/// <summary>
		/// Editor window the helper works on; when it is non-null, the file pickers are hidden and
		/// processing runs on the editor's contents instead of on files.
		/// </summary>
		private frmMarcEditorController pCaller;
		#endregion

		#region "General Declarations"
		#endregion

		#region "Properties Objects"
		/// <summary>
		/// When true, processing ends by appending to MarcEditor_Window.TaskStatusMessage instead
		/// of showing message boxes, so a MarcEditor_Window is needed in that mode.
		/// </summary>
		private bool pSuppressMessages;
		/// <summary>
		/// When true, Process sends the serialized options to TaskEditor_Window instead of
		/// converting records.
		/// </summary>
		private bool pIsTask;
		
		
		public bool SuppressMessages 
		{
			get {return pSuppressMessages;}
			set {pSuppressMessages = value;}
		}
		
		public frmMarcEditorController MarcEditor_Window
		{
			get {return pCaller;}
			set {pCaller = value;}
		}
		
		private frmTaskEditorController pTEditor;
		public frmTaskEditorController TaskEditor_Window
		{
			get {return pTEditor;}
			set {pTEditor = value;}
		}
		
		/// <summary>
		/// Slot passed to TaskEditor_Window.SetTask; it stays -1 unless the caller sets it.
		/// </summary>
		private int pTaskIndex = -1;
		public int TaskIndex
		{
			get {return pTaskIndex;}
			set {pTaskIndex = value;}
		}
		
		public Boolean IsTask
		{
			get {return pIsTask;}
			set {pIsTask = value;}
		}
		#endregion
		
		#region "Constructors"
		// Called when created from unmanaged code
		public frmRDAHelperController (IntPtr handle) : base (handle)
		{

		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmRDAHelperController (NSCoder coder) : base (coder)
		{
		}
		
		/// <summary>
		/// Reading Window here makes the controller load the frmRDAHelper nib, so the window exists
		/// before its visibility is set.
		/// </summary>
		public frmRDAHelperController (bool IsVisible = true) : base ("frmRDAHelper")
		{
			Window.IsVisible = IsVisible;
		}
		
		// Call to load from the XIB/NIB file
		public frmRDAHelperController () : base ("frmRDAHelper")
		{
		}
		#endregion
		
		#region "Initialization Routines"
		/// <summary>
		/// Wires up the control handlers and fills the language list once the nib's outlets are
		/// connected.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			
			
			Window.BackgroundColor = AppKit.NSColor.White;
			
			LoadLanguageCodes();
			
			cmdClose.Activated += new EventHandler(CmdClose_Activated);
			cmdOpen.Activated += new EventHandler(CmdOpen_Activated);
			cmdSave.Activated += new EventHandler(CmdSave_Activated);
			cmdProcess.Activated += new EventHandler(CmdProcess_Activated);
			ckDeleteGMD.Activated += new EventHandler(CkDeleteGMD_Activated);
			ckCreateGMD.Activated += new EventHandler(CkCreateGMD_Activated);
			cmdCopyTaskRDA.Activated += new EventHandler(CmdCopyTaskRDA_Activated);
			rdEditList.Activated += new EventHandler(RdEditList_Activated);
			rdEditFields.Activated += new EventHandler(RdEditFields_Activated);
			
			// MarcEditor_Window must already be set when this runs for the source and destination
			// pickers to be hidden; in editor mode the records come from the editor, not from
			// files.
			if (MarcEditor_Window != null)
			{
				lbSource.Hidden = true;
				lbSave.Hidden = true;
				txtSource.Hidden = true;
				txtSave.Hidden = true;
				cmdOpen.Hidden =true;
				cmdSave.Hidden = true;
			}
			
			// The helpers object adjusts the label sizes across the whole window.
			helpers h = new helpers();
			h.SizeLabels((AppKit.NSWindow)this.Window);
		}
		
		/// <summary>
		/// Raises bCopyTask before running Process, so Process takes its serialize branch and sends
		/// the string to the task clipboard; Process clears the flag afterwards.
		/// </summary>
		void CmdCopyTaskRDA_Activated (object sender, EventArgs e)
		{
			bCopyTask = true;
			CmdProcess_Activated(this, new EventArgs());
		}
		
		/// <summary>
		/// Fills the language combo box from language_codes.txt in the config folder. The first
		/// tab-separated column of each non-blank line becomes an entry, and entries starting with
		/// "-" are skipped.
		/// </summary>
		private void LoadLanguageCodes()
		{
			helpers h = new helpers();
			
			// Seeds the config copy from the shadow folder only when the config file is missing,
			// so a user-edited file is never overwritten. The copy sits outside the try block.
			if (!File.Exists(h.ConfigPath() + "language_codes.txt") && File.Exists(h.ShadowPath() + "language_codes.txt"))
			{
				File.Copy(h.ShadowPath() + "language_codes.txt", h.ConfigPath() + "language_codes.txt", true);
			}
			
			try 
			{
				
				// Reads every line as UTF-8; a missing or unreadable file falls through to the
				// catch.
				foreach (string str in File.ReadAllLines(h.ConfigPath() + "language_codes.txt",Encoding.UTF8))
				{
					if (str.Trim().Length > 0)
					{
						// A line holding "abc\tText" adds "abc". A line without a tab adds the
						// whole line.
						string[] arr = str.Split("\t".ToCharArray());
						if (!arr[0].StartsWith("-"))
						{
							cmbLanguageCode.Add(NSObject.FromObject(arr[0]));
						}
					}
				}
			}
			catch
			{
				// On any read or parse failure the combo box text is cleared; entries added before
				// the failure stay in the list.
				cmbLanguageCode.StringValue = "";
			}
		}
		
		#endregion
		#region "Properties"
		/// <summary>
		/// Casts the base window to the concrete frmRDAHelper type.
		/// </summary>
		public Mac_MarcEdit.frmRDAHelper Window
		{
			get {return(frmRDAHelper)base.Window;}	
		}
		#endregion
		
		#region "Control Objects"
		[Outlet]
		private AppKit.NSButton ck_process502 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck040 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck100RelatorCode {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck260264 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck336 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck337338 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck344 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck345 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck346 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck347 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck380 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ck381 {get;set;}
		
		[Outlet]
		private AppKit.NSButton ckAbbrev {get;set;}
		
		[Outlet]
		private AppKit.NSButton ckalwaysUTF {get;set;}
		
		[Outlet]
		private AppKit.NSButton ckCreateGMD {get;set;}
		
		[Outlet]
		private AppKit.NSButton ckDeleteGMD {get;set;}
		
		[Outlet]
		private AppKit.NSButton ckQualifyingData {get;set;}
		
		[Outlet]
		private AppKit.NSComboBox cmbLanguageCode {get;set;}
		
		[Outlet]
		private AppKit.NSButton cmdClose {get;set;}
		
		[Outlet]
		private AppKit.NSButton cmdCopyTaskRDA {get;set;}
		
		[Outlet]
		private AppKit.NSButton cmdOpen {get;set;}
		
		[Outlet]
		private AppKit.NSButton cmdProcess {get;set;}
		
		[Outlet]
		private AppKit.NSButton cmdSave {get;set;}
		
		[Outlet]
		private AppKit.NSTextField lbSave {get;set;}
		
		[Outlet]
		private AppKit.NSTextField lbSource {get;set;}
		
		[Outlet]
		private AppKit.NSTextField lbStatus {get;set;}
		
		[Outlet]
		private AppKit.NSMatrix matrixAbbrev {get;set;}
		
		[Outlet]
		private AppKit.NSButtonCell rdEditFields {get;set;}
		
		[Outlet]
		private AppKit.NSButtonCell rdEditList {get;set;}
		
		[Outlet]
		private AppKit.NSTextField txtSave {get;set;}
		
		[Outlet]
		private AppKit.NSTextField txtSource {get;set;}
		
		/// <summary>
		/// Disposes each connected outlet and sets it to null, skipping any outlet that is already
		/// null.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (cmdCopyTaskRDA != null) {
				cmdCopyTaskRDA.Dispose ();
				cmdCopyTaskRDA = null;
			}

			if (ck100RelatorCode != null) {
				ck100RelatorCode.Dispose ();
				ck100RelatorCode = null;
			}

			if (ck_process502 != null) {
				ck_process502.Dispose ();
				ck_process502 = null;
			}

			if (ck040 != null) {
				ck040.Dispose ();
				ck040 = null;
			}

			if (ck260264 != null) {
				ck260264.Dispose ();
				ck260264 = null;
			}

			if (ck336 != null) {
				ck336.Dispose ();
				ck336 = null;
			}

			if (ck337338 != null) {
				ck337338.Dispose ();
				ck337338 = null;
			}

			if (ck344 != null) {
				ck344.Dispose ();
				ck344 = null;
			}

			if (ck345 != null) {
				ck345.Dispose ();
				ck345 = null;
			}

			if (ck346 != null) {
				ck346.Dispose ();
				ck346 = null;
			}

			if (ck347 != null) {
				ck347.Dispose ();
				ck347 = null;
			}

			if (ck380 != null) {
				ck380.Dispose ();
				ck380 = null;
			}

			if (ck381 != null) {
				ck381.Dispose ();
				ck381 = null;
			}

			if (ckAbbrev != null) {
				ckAbbrev.Dispose ();
				ckAbbrev = null;
			}

			if (ckalwaysUTF != null) {
				ckalwaysUTF.Dispose ();
				ckalwaysUTF = null;
			}

			if (ckCreateGMD != null) {
				ckCreateGMD.Dispose ();
				ckCreateGMD = null;
			}

			if (ckDeleteGMD != null) {
				ckDeleteGMD.Dispose ();
				ckDeleteGMD = null;
			}

			if (ckQualifyingData != null) {
				ckQualifyingData.Dispose ();
				ckQualifyingData = null;
			}

			if (cmbLanguageCode != null) {
				cmbLanguageCode.Dispose ();
				cmbLanguageCode = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (lbSave != null) {
				lbSave.Dispose ();
				lbSave = null;
			}

			if (lbSource != null) {
				lbSource.Dispose ();
				lbSource = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (matrixAbbrev != null) {
				matrixAbbrev.Dispose ();
				matrixAbbrev = null;
			}

			if (rdEditFields != null) {
				rdEditFields.Dispose ();
				rdEditFields = null;
			}

			if (rdEditList != null) {
				rdEditList.Dispose ();
				rdEditList = null;
			}

			if (txtSave != null) {
				txtSave.Dispose ();
				txtSave = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}
		}
		
		#endregion
		#region "Control Events"
		/// <summary>
		/// Turning Delete GMD off also turns Create GMD off. Turning it on leaves Create GMD
		/// unchanged.
		/// </summary>
		private void CkDeleteGMD_Activated(object sender, EventArgs e)
		{
			if (ckDeleteGMD.State == NSCellStateValue.Off)
				ckCreateGMD.State =  NSCellStateValue.Off;
		}
		
		/// <summary>
		/// The reverse link: turning Create GMD off also turns Delete GMD off.
		/// </summary>
		private void CkCreateGMD_Activated(object sender, EventArgs e)
		{
			if (ckCreateGMD.State == NSCellStateValue.Off)
				ckDeleteGMD.State = NSCellStateValue.Off;
		}

		/// <summary>
		/// Opens rda_fields.txt from the config folder with Process.Start, first creating an empty
		/// file when none exists so there is something to open.
		/// </summary>
		private void RdEditFields_Activated(object sender, EventArgs e)
		{
			helpers m = new helpers();
			string path = m.ConfigPath() + "rda_fields.txt";
			if (File.Exists(path) == false)
			{
				//Guess we'll create it!
				File.Create(path).Close();
			}
			Process.Start(path);
		}
		
		/// <summary>
		/// Opens rda_abbrev.txt from the config folder; unlike the fields list, the file is not
		/// created when missing.
		/// </summary>
		private void RdEditList_Activated(object sender, EventArgs e)
		{
			helpers m = new helpers();
			Process.Start(m.ConfigPath() + "rda_abbrev.txt");
		}
		
		/// <summary>
		/// Count of UpdateStatus events received over this controller's life.
		/// </summary>
		int rec_count = 0;
		/// <summary>
		/// Progress callback raised by the meedit60 object during AACR2TwoRDA.
		/// </summary>
		private void ObjE_UpdateStatus(object sender, EventArgs e)
		{
			helpers m = new helpers();
			rec_count ++;
			// Every record from 1 to 99 is shown, then only every tenth. For example 100 and 110
			// update the label, but 105 does not.
			if (rec_count < 100)
				lbStatus.StringValue = "Processing record: " + rec_count.ToString();
			else if (rec_count % 10 == 0)
				lbStatus.StringValue = "Processing record: " + rec_count.ToString();
			// m.DoEvents runs on every event, not only when the label changes.
			m.DoEvents();
		}

		/// <summary>
		/// Set only by CmdCopyTaskRDA_Activated for one pass of Process, which clears it after
		/// copying.
		/// </summary>
		private bool bCopyTask;
		/// <summary>
		/// Serves the Process button, the copy-task button and hidden task runs from
		/// PopulateRDAHelper. It builds RDAFields from the controls, then either serializes them or
		/// converts records.
		/// </summary>
		private void CmdProcess_Activated(object sender, EventArgs e)
		{
			helpers m = new helpers();
			
			lbStatus.StringValue = "";
			
			// One conversion object per run; its UpdateStatus event feeds ObjE_UpdateStatus.
			meedit60.meedit60 objE = m.CreateMEditObject(null);
			
			objE.UpdateStatus += new meedit60.ProcessedRecord(ObjE_UpdateStatus);
			
			// Each flag is only ever set to true here, so a checkbox that is off keeps the rules
			// object's initial value for that flag.
			meedit60.meedit60.RDAFields RDARules;
			RDARules = new meedit60.meedit60.RDAFields();
			
			
			if (ck040.State == NSCellStateValue.On)
				RDARules.f040 = true;
			
			if (ckQualifyingData.State == NSCellStateValue.On)
				RDARules.fQualified_Info = true;
			
			if (ckDeleteGMD.State == NSCellStateValue.On)
				RDARules.dGMD = true;
			
			if (ckCreateGMD.State == NSCellStateValue.On)
				RDARules.fGMD = true;
			
			if (ckAbbrev.State == NSCellStateValue.On)
				RDARules.fAbbrev = true;
			
			if (ck260264.State == NSCellStateValue.On)
				RDARules.f260 = true;
			
			if (ck336.State == NSCellStateValue.On)
				RDARules.f336 = true;
			
			if (ck337338.State == NSCellStateValue.On)
				RDARules.f337_338 = true;
			
			if (ck344.State == NSCellStateValue.On)
				RDARules.f344 = true;
			
			if (ck345.State == NSCellStateValue.On)
				RDARules.f345 = true;
			
			if (ck346.State == NSCellStateValue.On)
				RDARules.f346 = true;
			
			if (ck347.State == NSCellStateValue.On)
				RDARules.f347 = true;
			
			if (ck380.State == NSCellStateValue.On)
				RDARules.f380 = true;
			
			if (ck381.State == NSCellStateValue.On)
				RDARules.f381 = true;
			
			if (ck_process502.State == NSCellStateValue.On)
				RDARules.f502 = true;
						
			if (ckalwaysUTF.State == NSCellStateValue.On)
				RDARules.f264_sign = true;
			
			// The language code is copied as raw combo box text, even when empty, and is not
			// checked against the loaded list.
			RDARules.f040b = cmbLanguageCode.StringValue;
			if (ck100RelatorCode.State == NSCellStateValue.On)
				RDARules.f100_e = true;
			
			// Task mode and copy mode both stop before any records are touched.
			if (IsTask == true || bCopyTask == true)
			{
				// Eighteen fields after "RDAHELPER\t", booleans as 1 or 0, in the order
				// PopulateRDAHelper reads by index. With only ck336 and ck040 on and an empty
				// language box the string is "RDAHELPER\t1|0|0|0|0|0|0|0|0|1|0|0|0|0|0|0||0".
				// Adding, removing or reordering a field here means changing the switch in
				// PopulateRDAHelper to match.
				string rda_task = "RDAHELPER\t" + Convert.ToInt32(RDARules.f336).ToString() + "|" +
					Convert.ToInt32(RDARules.f337_338).ToString() + "|" +
					Convert.ToInt32(RDARules.f344).ToString() + "|" +
					Convert.ToInt32(RDARules.f345).ToString() + "|" +
					Convert.ToInt32(RDARules.f346).ToString() + "|" +
					Convert.ToInt32(RDARules.f347).ToString() + "|" +
					Convert.ToInt32(RDARules.f380).ToString() + "|" +
					Convert.ToInt32(RDARules.f381).ToString() + "|" +
					Convert.ToInt32(RDARules.fQualified_Info).ToString() + "|" +
					Convert.ToInt32(RDARules.f040).ToString() + "|" +
					Convert.ToInt32(RDARules.f260).ToString() + "|" +
					Convert.ToInt32(RDARules.dGMD).ToString() + "|" +
					Convert.ToInt32(RDARules.fGMD).ToString() + "|" +
					Convert.ToInt32(RDARules.fAbbrev).ToString() + "|" +
					Convert.ToInt32(RDARules.f264_sign).ToString() + "|" +
					Convert.ToInt32(RDARules.f502).ToString() + "|" +
					RDARules.f040b + "|" +
					Convert.ToInt32(RDARules.f100_e).ToString();
				
				// Copy mode takes precedence over IsTask; the flag is cleared so the next Process
				// click runs normally.
				if (bCopyTask == true)
				{
					clsGlobal._TaskClipboard.CopyData(rda_task);
					bCopyTask = false;
					m.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
				}
				else
				{
					// Hands the string to the task editor at TaskIndex and closes; nothing is
					// processed.
					TaskEditor_Window.SetTask(rda_task, TaskIndex);
					this.Close();
				}
				return;
			}
			
			// Both rule lists are read from the config folder by path; the files are not checked
			// here.
			lbStatus.StringValue = "Processing Records...Please wait.";
			string abbrev_path = m.ConfigPath() + "rda_abbrev.txt";
            string fields_path = m.ConfigPath() + "rda_fields.txt";

            // File mode: needs a source path that exists and a non-blank destination path.
            if ((MarcEditor_Window == null))
            {
				
                // Trim removes every leading and trailing quote, so "\"a.mrk\"" becomes a.mrk, and
                // the cleaned path is written back to the field.
                if ((txtSource.StringValue.StartsWith("\"") && txtSource.StringValue.EndsWith("\"")))
                {
                    txtSource.StringValue = txtSource.StringValue.Trim(Convert.ToChar("\""));
                }

                // On any validation failure the status is cleared, the message is shown and the
                // method returns before converting.
                if ((File.Exists(txtSource.StringValue) == false))
                {
					lbStatus.StringValue = "";
					m.MessageBox(this, "Source file does not appear to exist.", "RDA Processing Error");
					return;
                }

                if ((txtSave.StringValue.StartsWith("\"") && txtSave.StringValue.EndsWith("\"")))
                {
                    txtSave.StringValue = txtSave.StringValue.Trim(Convert.ToChar("\""));
                }

                if ((txtSave.StringValue.Trim().Length == 0))
                {
					lbStatus.StringValue = "";
					m.MessageBox(this, "Destination file cannot be left blank.", "RDA Processing Error");
					return;
                }

                int rda_err = 0;
                // Any source that m.IsMnemonicFile rejects is first converted with the MARC engine
                // into a temp mnemonic file, because AACR2TwoRDA is given mnemonic input.
                if (m.IsMnemonicFile(txtSource.StringValue) == false)
                {
                    //*******************************************
                    //If the file does not appear to be a file that would be accepted by the internal DLL
                    //we're going to use mengine60.dll to convert this to an acceptable format.
                    string temp_file = m.GenerateTempFile();
                    string temp_filed = m.GenerateTempFile();
                    string dFile = txtSource.StringValue;
                    string lFile = txtSave.StringValue;

                    // temp_file receives the converted source; temp_filed holds RDA output that
                    // still has to be turned back into binary.
                    mengine60.mengine60 m_engine = m.CreateMARCEngine();
                    int rCount = 0;
                    // A positive return from ReadMarc counts as success; zero or less reports an
                    // error and stops.
                    if (m_engine.ReadMarc(ref dFile, ref temp_file, out rCount) > 0)
                    {
						// The check is a case-sensitive suffix match, so "out.mrc" goes through
						// the mnemonic temp file and back to binary via ReadMnemonic. Any other
						// name, "out.MRC" included, receives mnemonic output directly.
						if (lFile.EndsWith("mrc"))
						{
							//Since the destination is binary, we'll save as mnemonic and then convert to binary once the rda processing is complete.
							objE.AACR2TwoRDA(temp_file, temp_filed, RDARules, abbrev_path, fields_path, out rda_err);
							m_engine.ReadMnemonic(ref temp_filed, ref lFile, out rCount);
						} else {
							//Process the mnemonic file directly to the destination.
							objE.AACR2TwoRDA(temp_file, txtSave.StringValue, RDARules, abbrev_path, fields_path, out rda_err);
						}

                        // Temp cleanup failures are ignored so they cannot block the completion
                        // message.
                        try
                        {
                            //Remove the temp files;
                            if ((File.Exists(temp_file)))
                            {
								File.Delete(temp_file);
                            }
							
                            if ((File.Exists(temp_filed)))
                            {
                                File.Delete(temp_filed);
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
						lbStatus.StringValue = "";
						m.MessageBox(this, "Error occurred while processing MARC file.", "RDA Processing Error");
						return;
                    }

                }
                else
                {
                    //Otherwise, just process the file as-is.
                    objE.AACR2TwoRDA(txtSource.StringValue, txtSave.StringValue, RDARules, abbrev_path, fields_path, out rda_err);
                }
            }
            else
            {
                // Editor mode: saves the editor's records to a temp file, converts them into
                // another temp file, and returns the result path.
                int rda_err = 0;
                string temp_file = m.GenerateTempFile();
                MarcEditor_Window.SaveFile(temp_file, false, false);
                string temp_res = m.GenerateTempFile();
                string res = objE.AACR2TwoRDA(temp_file, temp_res, RDARules, abbrev_path, fields_path, out rda_err);
                // Gives the editor both the pre-conversion file and the result, so the change is
                // applied through the editor's special-undo mechanism.
                m.SetSpecialUndo(MarcEditor_Window, 1, temp_file, res);
            }

            // The window closes on both paths. Any error text from the conversion is reported
            // before the completion notice.
            if ((SuppressMessages == false))
            {
                if ((objE.RDAFillProcessErr))
                {
                    m.MessageBox(this, objE.RDAFillProcessErrorMessage, "RDA Processing Error");
                }
                lbStatus.StringValue = "Process has completed.";
                m.MessageBox(this, "Process has completed.", "RDA Process");
                this.Close();
            }
            else
            {
                // In silent task runs, messages build up in the editor's TaskStatusMessage, each
                // followed by a blank line.
                if ((objE.RDAFillProcessErr))
                {
                    MarcEditor_Window.TaskStatusMessage += objE.RDAFillProcessErrorMessage + Environment.NewLine + Environment.NewLine;
                }
                MarcEditor_Window.TaskStatusMessage += "RDA Process has completed." + Environment.NewLine + Environment.NewLine;
                this.Close();
            }

        }
		
		/// <summary>
		/// Fills the destination field from a save dialog that starts in the stored "save" setting,
		/// with the common documents folder passed as the default.
		/// </summary>
		private void CmdSave_Activated(object sender, EventArgs e)
		{	
			helpers m = new helpers();
			string savepath = "";
			cxmlini.GetSettings(m.XMLPath(), "settings", "save", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref savepath);
			
			string path = m.SaveDialog(this.Window, "Save File", savepath,new string[]{"mrk", "mrc", "*.*"});
			txtSave.StringValue = path;
		}
		
		/// <summary>
		/// Fills the source field from an open dialog that starts in the stored "open" setting,
		/// with the common documents folder passed as the default.
		/// </summary>
		private void CmdOpen_Activated(object sender, EventArgs e)
		{
			helpers m = new helpers();
			
			string openpath = "";
			cxmlini.GetSettings(m.XMLPath(), "settings", "open", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref openpath);
			
			string path = m.OpenDialog(this, "Open File", openpath, new string[]{"mrk", "mrc", "*.*"});
			txtSource.StringValue = path;
		}
		
		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}
		#endregion

		#region "Methods"
        /// <summary>
        /// Restores control states from a pipe-delimited option string, then either opens the
        /// window as a task editor (brun false) or runs Process silently (brun true). Any
        /// exception, including those thrown by Process, is shown in a message box.
        /// </summary>
        internal void PopulateRDAHelper(string str, Boolean brun)
        {

            helpers m = new helpers();

            try
            {
                // A string without "|" sets no controls, but the window is still shown or the
                // process still run with the nib defaults.
                if ((str.IndexOf("|") > -1))
                {
                    string[] arr = str.Split("|".ToCharArray());

                    // Fields are matched by position. Indexes past 17 are ignored, and with fewer
                    // fields the remaining controls keep their current state.
                    for (int i = 0; i <= arr.Length - 1; i++)
                    {
                        bool bResult = false;
						
                        // Any non-zero number counts as on, so "2" turns a box on. Text that
                        // m.IsNumeric rejects counts as off.
                        if (m.IsNumeric(arr[i]))
                        {
                            bResult = Convert.ToBoolean(Convert.ToInt32(arr[i]));
                        }

                        // Index order matches the serialization in CmdProcess_Activated: 0 to 7
                        // are the 336 to 381 boxes, then qualifying data, 040, 260/264, delete
                        // GMD, create GMD, abbreviations, the 264 sign box, 502, language and 100
                        // relator.
                        switch (i)
                        {
                            case 0:
                                if (bResult == true)
                                {
                                    ck336.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck336.State = NSCellStateValue.Off;
                                }

                                break;
                            case 1:
                                if (bResult == true)
                                {
                                    ck337338.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck337338.State = NSCellStateValue.Off;
                                }

                                break;
                            case 2:
                                if (bResult == true)
                                {
                                    ck344.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck344.State = NSCellStateValue.Off;
                                }

                                break;
                            case 3:
                                if (bResult)
                                {
                                    ck345.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck345.State = NSCellStateValue.Off;
                                }

                                break;
                            case 4:
                                if (bResult == true)
                                {
                                    ck346.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck346.State = NSCellStateValue.Off;
                                }

                                break;
                            case 5:
                                if (bResult == true)
                                {
                                    ck347.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck347.State = NSCellStateValue.Off;
                                }

                                break;
                            case 6:
                                if (bResult == true)
                                {
                                    ck380.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck380.State = NSCellStateValue.Off;
                                }

                                break;
                            case 7:
                                if (bResult == true)
                                {
                                    ck381.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck381.State = NSCellStateValue.Off;
                                }

                                break;
                            case 8:
                                if (bResult == true)
                                {
                                    ckQualifyingData.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ckQualifyingData.State = NSCellStateValue.Off;
                                }

                                break;
                            case 9:
                                if (bResult == true)
                                {
                                    ck040.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck040.State = NSCellStateValue.Off;
                                }

                                break;
                            case 10:
                                if (bResult == true)
                                {
                                    ck260264.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck260264.State = NSCellStateValue.Off;
                                }

                                break;
                            case 11:
                                if (bResult == true)
                                {
                                    ckDeleteGMD.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ckDeleteGMD.State = NSCellStateValue.Off;
                                }

                                break;
                            case 12:
                                if (bResult == true)
                                {
                                    ckCreateGMD.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ckCreateGMD.State = NSCellStateValue.Off;
                                }

                                break;
                            case 13:
                                if (bResult == true)
                                {
                                    ckAbbrev.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ckAbbrev.State = NSCellStateValue.Off;
                                }

                                break;
                            case 14:
                                if (bResult == true)
                                {
                                    ckalwaysUTF.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ckalwaysUTF.State = NSCellStateValue.Off;
                                }

                                break;
                            case 15:
                                if (bResult == true)
                                {
                                    ck_process502.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck_process502.State = NSCellStateValue.Off;
                                }

                                break;
                            // The language field is restored as text, so an empty field clears the
                            // combo box.
                            case 16:
                                cmbLanguageCode.StringValue = arr[i];
                                break;
                            case 17:
                                if (bResult == true)
                                {
                                    ck100RelatorCode.State = NSCellStateValue.On;
                                }
                                else
                                {
                                    ck100RelatorCode.State = NSCellStateValue.Off;
                                }

                                break;
                        }
                    }
                }
				
				// Editing an existing task: IsTask makes a later Process click send the string
				// back to the task editor instead of converting.
				if (brun == false)
				{
					IsTask = true;
					Window.Title = "Task Edit: RDA Helper";
					Window.Center();	
					Window.IsVisible = true;
				}
				else
				{
					// Runs hidden with messages suppressed, so output goes to
					// MarcEditor_Window.TaskStatusMessage.
					Window.IsVisible = false;
					SuppressMessages = true;
					CmdProcess_Activated(this, new EventArgs());
					Close();
				}			
            }
            catch (Exception ex)
            {
                m.MessageBox(this, ex.ToString(), "RDA Task Process Error");
            }
        }
		#endregion
	}
}
