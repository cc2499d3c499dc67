using System;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmListAutoSave")]
	public class frmListAutoSave : NSWindow
	{
		public frmListAutoSave (IntPtr handle) : base (handle) { }

		[Export ("initWithCoder:")]
		public frmListAutoSave (NSCoder coder) : base (coder) { }
	}

	/// <summary>Lists the editor's auto-saved files, newest first, and opens the chosen one in the editor.</summary>
	[Register ("frmListAutoSaveController")]
	public partial class frmListAutoSaveController : NSWindowController
	{
		public frmMarcEditorController Editor_Window { get; set; }
		TableController files;

		public frmListAutoSaveController (IntPtr handle) : base (handle) { }

		[Export ("initWithCoder:")]
		public frmListAutoSaveController (NSCoder coder) : base (coder) { }

		public frmListAutoSaveController () : base ("frmListAutoSave") { }

		public new frmListAutoSave Window { get { return (frmListAutoSave)base.Window; } }

		[Outlet] NSTableView tableAutoSave { get; set; }
		[Outlet] NSButton cmdOpen { get; set; }
		[Outlet] NSButton cmdDelete { get; set; }
		[Outlet] NSButton cmdClose { get; set; }

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			files = new TableController (tableAutoSave);
			LoadList ();
			tableAutoSave.DoubleClick += CmdOpen_Activated;
			cmdOpen.Activated += CmdOpen_Activated;
			cmdDelete.Activated += CmdDelete_Activated;
			cmdClose.Activated += (s, e) => Close ();
		}

		void LoadList ()
		{
			helpers h = new helpers ();
			files.ClearItems ();
			if (Directory.Exists (h.AutoSavePath ()))
				foreach (var f in new DirectoryInfo (h.AutoSavePath ()).GetFiles ().OrderByDescending (x => x.LastWriteTime))
					files.Add (new TObject (f.Name, f.LastWriteTime.ToString ("g")));
			files.ReloadData ();
		}

		string Selected ()
		{
			if (tableAutoSave.SelectedRow < 0) return null;
			return new helpers ().AutoSavePath () + files.GetItem ((int)tableAutoSave.SelectedRow, 0);
		}

		void CmdOpen_Activated (object sender, EventArgs e)
		{
			string f = Selected ();
			if (f == null || Editor_Window == null) return;
			Editor_Window.LoadFile (f, false, false, true);
			Close ();
		}

		void CmdDelete_Activated (object sender, EventArgs e)
		{
			string f = Selected ();
			if (f == null) return;
			new helpers ().DeleteFile (f, true);
			LoadList ();
		}
	}
}
