using System;
using System.Collections;
using System.IO;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Build Links: adds the linked-data URIs ($0) that the rules file names to the headings of a MARC
	/// file, of the editor's records, or as a task step (LINKEDDATA line).
	/// </summary>
	[Register ("frmBuildLinksController")]
	public partial class frmBuildLinksController : NSWindowController
	{
		public frmMarcEditorController MarcEditor_Window { get; set; }
		public frmTaskEditorController TaskEditor_Window { get; set; }
		public int TaskIndex { get; set; } = -1;
		public bool SuppressMessages { get; set; }
		bool IsTask;

		public frmBuildLinksController (IntPtr handle) : base (handle) { }

		[Export ("initWithCoder:")]
		public frmBuildLinksController (NSCoder coder) : base (coder) { }

		public frmBuildLinksController () : base ("frmBuildLinks") { }

		public new frmBuildLinks Window { get { return (frmBuildLinks)base.Window; } }

		[Outlet] NSTextField txtSource { get; set; }
		[Outlet] NSTextField txtSave { get; set; }
		[Outlet] NSButton cmdSource { get; set; }
		[Outlet] NSButton cmdSave { get; set; }
		[Outlet] NSButton ckLCID { get; set; }
		[Outlet] NSButton ckAutoSubject { get; set; }
		[Outlet] NSButton ckVIAF { get; set; }
		[Outlet] NSComboBox cmbVIAFIndex { get; set; }
		[Outlet] NSButton ckOCLCWorkID { get; set; }
		[Outlet] NSTextField txtOCLCField { get; set; }
		[Outlet] NSButton ck3xx { get; set; }
		[Outlet] NSTextField txtRulesFile { get; set; }
		[Outlet] NSButton cmdProcess { get; set; }
		[Outlet] NSButton cmdClose { get; set; }
		[Outlet] NSTextField lbStatus { get; set; }

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmbVIAFIndex.Add (NSObject.FromObject ("LC (NACO)"));
			cmbVIAFIndex.SelectItem (0);
			txtOCLCField.StringValue = "001";
			ckLCID.State = NSCellStateValue.On;
			bool fromEditor = MarcEditor_Window != null;
			txtSource.Enabled = txtSave.Enabled = cmdSource.Enabled = cmdSave.Enabled = !fromEditor;
			cmdSource.Activated += (s, e) => txtSource.StringValue = new helpers ().OpenDialog (this, "Select File", "", new string[] { "mrc", "mrk" }, true);
			cmdSave.Activated += (s, e) => txtSave.StringValue = new helpers ().SaveDialog (this.Window, "Save File", "", new string[] { "mrc", "mrk" });
			cmdProcess.Activated += CmdProcess_Activated;
			cmdClose.Activated += (s, e) => Close ();
			new helpers ().SizeLabels (this.Window, null);
		}

		static string Flag (NSButton b) { return b.State == NSCellStateValue.On ? "1" : "0"; }

		Hashtable Options ()
		{
			var h = new Hashtable ();
			h ["LCID"] = ckLCID.State == NSCellStateValue.On;
			h ["AUTOSUBJECT"] = ckAutoSubject.State == NSCellStateValue.On;
			h ["VIAF"] = ckVIAF.State == NSCellStateValue.On;
			h ["VIAFINDEX"] = cmbVIAFIndex.StringValue;
			h ["OCLCWORKID"] = ckOCLCWorkID.State == NSCellStateValue.On;
			h ["OCLCFIELD"] = txtOCLCField.StringValue;
			h ["F3xx"] = ck3xx.State == NSCellStateValue.On;
			h ["RULESFILE"] = txtRulesFile.StringValue;
			h ["LIMITCOLLECTION"] = "";
			return h;
		}

		/// <summary>Loads a task step's options (strings "0"/"1", as the task line holds them).</summary>
		internal void PopulateLinkedTask (Hashtable args, bool brun)
		{
			Action<NSButton, string> set = (b, k) => { if (args.ContainsKey (k)) b.State = Convert.ToString (args [k]) == "1" ? NSCellStateValue.On : NSCellStateValue.Off; };
			set (ckLCID, "LCID"); set (ckAutoSubject, "AUTOSUBJECT"); set (ckVIAF, "VIAF"); set (ckOCLCWorkID, "OCLCWORKID"); set (ck3xx, "F3xx");
			if (args.ContainsKey ("OCLCFIELD")) txtOCLCField.StringValue = Convert.ToString (args ["OCLCFIELD"]);
			if (args.ContainsKey ("RULESFILE")) txtRulesFile.StringValue = Convert.ToString (args ["RULESFILE"]);
			IsTask = !brun;
			if (brun) { CmdProcess_Activated (this, EventArgs.Empty); Close (); return; }
			Window.Title = "Task Edit: Build Links";
		}

		void CmdProcess_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers ();
			if (IsTask && TaskEditor_Window != null)
			{
				TaskEditor_Window.SetTask ("LINKEDDATA\t" + Flag (ckLCID) + "\t" + Flag (ckAutoSubject) + "\t" + Flag (ckVIAF) + "\t" + Flag (ckOCLCWorkID) + "\t" + txtOCLCField.StringValue + "\t" + Flag (ck3xx) + "\t" + txtRulesFile.StringValue, TaskIndex);
				Close ();
				return;
			}
			meedit60.meedit60 med = h.CreateMEditObject (null);
			lbStatus.StringValue = "Building links...please wait.";
			h.DoEvents ();
			if (MarcEditor_Window != null)
			{
				string source = h.GenerateTempFile (), dest = h.GenerateTempFile ();
				MarcEditor_Window.SaveFile (source, false, false);
				string result = med.BuildLinks (source, dest, Options (), true);
				if (!string.IsNullOrEmpty (result))
					h.SetSpecialUndo (MarcEditor_Window, 1, source, dest);
			}
			else
			{
				string source = txtSource.StringValue, dest = txtSave.StringValue;
				if (!File.Exists (source) || dest.Length == 0)
				{
					if (!SuppressMessages) h.MessageBox (this, "A source file and a save file must be selected.", "", false, false);
					return;
				}
				bool marc = h.IsMARC (source);
				string mrk = source, outMrk = marc || dest.EndsWith (".mrc") ? h.GenerateTempFile () : dest;
				int err;
				if (marc) { mrk = h.GenerateTempFile (); h.CreateMARCEngine ().ReadMarc (ref source, ref mrk, out err); }
				string result = med.BuildLinks (mrk, outMrk, Options (), true);
				if (outMrk != dest && !string.IsNullOrEmpty (result)) h.CreateMARCEngine ().ReadMnemonic (ref outMrk, ref dest, out err);
			}
			lbStatus.StringValue = "Finished.";
			if (!SuppressMessages) h.MessageBox (this, "Links have been built.", "Build Links", false, false);
		}
	}
}
