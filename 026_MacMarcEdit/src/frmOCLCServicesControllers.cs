using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	/// <summary>What the OCLC windows share: the current profile's client, and records as MARCXML.</summary>
	internal static class OCLCRecords
	{
		internal static oclc_api.oclc_api_metadata Client (string serviceUri)
		{
			var p = new helpers ().LoadCurrentOCLCProfile ();
			return new oclc_api.oclc_api_metadata (p.metadata_key, p.secret_key, "", "") { WorldCat_Service_URI = serviceUri, InstSymbol = p.inst_code };
		}

		/// <summary>The records of a MARC or mnemonic file, each as a MARCXML record element.</summary>
		internal static List<string> AsMarcXml (string file)
		{
			helpers h = new helpers ();
			var m = h.CreateMARCEngine ();
			int err;
			string mrc = file, xml = h.GenerateTempFile ();
			if (!h.IsMARC (file)) { mrc = h.GenerateTempFile (); m.ReadMnemonic (ref file, ref mrc, out err); }
			m.ReadMARCXML (ref mrc, ref xml, true, out err);
			var doc = new XmlDocument ();
			doc.Load (xml);
			return doc.GetElementsByTagName ("record", "http://www.loc.gov/MARC21/slim").OfType<XmlElement> ().Select (e => e.OuterXml).ToList ();
		}

		/// <summary>The OCLC number of a MARCXML record: 035$a "(OCoLC)...", else 001.</summary>
		internal static string Number (string marcxml)
		{
			var m = Regex.Match (marcxml, @"\(OCoLC\)(?:ocm|ocn|on)?0*(\d+)");
			if (m.Success) return m.Groups [1].Value;
			m = Regex.Match (marcxml, "tag=\"001\"[^>]*>\\D*(\\d+)<");
			return m.Success ? m.Groups [1].Value : "";
		}

		/// <summary>The source file: the editor's records when the source is "[MarcEditor]".</summary>
		internal static string Source (frmMarcEditorController editor, string source)
		{
			if (source != "[MarcEditor]" || editor == null) return source;
			string tmp = new helpers ().GenerateTempFile ();
			editor.SaveFile (tmp, false, false);
			return tmp;
		}
	}

	#region windows
	[Register ("frmOCLCDownloader")]
	public class frmOCLCDownloader : NSWindow
	{
		public frmOCLCDownloader (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public frmOCLCDownloader (NSCoder coder) : base (coder) { }
	}
	[Register ("frmOCLCUpdateHoldings")]
	public class frmOCLCUpdateHoldings : NSWindow
	{
		public frmOCLCUpdateHoldings (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public frmOCLCUpdateHoldings (NSCoder coder) : base (coder) { }
	}
	[Register ("frmOCLCUploadBib2WorldCat")]
	public class frmOCLCUploadBib2WorldCat : NSWindow
	{
		public frmOCLCUploadBib2WorldCat (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public frmOCLCUploadBib2WorldCat (NSCoder coder) : base (coder) { }
	}
	[Register ("frmSearchOCLC")]
	public class frmSearchOCLC : NSWindow
	{
		public frmSearchOCLC (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public frmSearchOCLC (NSCoder coder) : base (coder) { }
	}
	#endregion

	/// <summary>Downloads WorldCat records by OCLC number (typed, or one a line in a file) into a MARC file.</summary>
	[Register ("frmOCLCDownloaderController")]
	public partial class frmOCLCDownloaderController : NSWindowController
	{
		public frmOCLCDownloaderController (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public frmOCLCDownloaderController (NSCoder coder) : base (coder) { }
		public frmOCLCDownloaderController () : base ("frmOCLCDownloader") { }
		public new frmOCLCDownloader Window { get { return (frmOCLCDownloader)base.Window; } }

		[Outlet] NSTextField txtNumbers { get; set; }
		[Outlet] NSTextField txtSave { get; set; }
		[Outlet] NSButton cmdSave { get; set; }
		[Outlet] NSButton cmdDownload { get; set; }
		[Outlet] NSButton cmdClose { get; set; }
		[Outlet] NSTextField lbStatus { get; set; }

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmdSave.Activated += (s, e) => txtSave.StringValue = new helpers ().SaveDialog (this.Window, "Save File", "", new string[] { "mrc", "mrk" });
			cmdDownload.Activated += CmdDownload_Activated;
			cmdClose.Activated += (s, e) => Close ();
		}

		void CmdDownload_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers ();
			string input = File.Exists (txtNumbers.StringValue) ? File.ReadAllText (txtNumbers.StringValue) : txtNumbers.StringValue;
			var numbers = Regex.Matches (input, @"\d+").Cast<Match> ().Select (m => m.Value).ToList ();
			if (numbers.Count == 0 || txtSave.StringValue.Length == 0) { h.MessageBox (this, "Enter OCLC numbers and a save file.", "", false, false); return; }
			var client = OCLCRecords.Client ("https://worldcat.org/bib/data");
			var sb = new StringBuilder ("<collection xmlns=\"http://www.loc.gov/MARC21/slim\">");
			int found = 0;
			foreach (string n in numbers)
			{
				string result;
				if (!client.WorldCatGetRecord (client.InstSymbol, "", "", n, out result)) continue;
				var m = Regex.Match (result, @"<(\w+:)?record[\s>][\s\S]*?</(\w+:)?record>");
				if (m.Success) { sb.Append (m.Value); found++; }
				lbStatus.StringValue = found + " records downloaded";
				h.DoEvents ();
			}
			sb.Append ("</collection>");
			string xml = h.GenerateTempFile (), dest = txtSave.StringValue, mrc = dest.EndsWith (".mrk") ? h.GenerateTempFile () : dest;
			File.WriteAllText (xml, sb.ToString ());
			int err;
			var engine = h.CreateMARCEngine ();
			engine.ReadMARCXMLtoMARC (ref xml, ref mrc, out err);
			if (mrc != dest) engine.ReadMarc (ref mrc, ref dest, out err);
			h.MessageBox (this, found + " of " + numbers.Count + " records were downloaded." + (found < numbers.Count ? "\n" + client.LastError : ""), "OCLC Downloader", false, false);
		}
	}

	/// <summary>Sets or removes the institution's WorldCat holdings on the records of a file or of the editor.</summary>
	[Register ("frmOCLCUpdateHoldingsController")]
	public partial class frmOCLCUpdateHoldingsController : NSWindowController
	{
		public frmMarcEditorController FrmG { get; set; }
		public frmOCLCUpdateHoldingsController (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public frmOCLCUpdateHoldingsController (NSCoder coder) : base (coder) { }
		public frmOCLCUpdateHoldingsController () : base ("frmOCLCUpdateHoldings") { }
		public new frmOCLCUpdateHoldings Window { get { return (frmOCLCUpdateHoldings)base.Window; } }

		[Outlet] NSTextField txtSource { get; set; }
		[Outlet] NSButton cmdSource { get; set; }
		[Outlet] NSButton rdSetHoldings { get; set; }
		[Outlet] NSButton rdDeleteHoldings { get; set; }
		[Outlet] NSButton cmdProcess { get; set; }
		[Outlet] NSButton cmdClose { get; set; }
		[Outlet] NSTextField lbStatus { get; set; }

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			rdSetHoldings.State = NSCellStateValue.On;
			rdSetHoldings.Activated += (s, e) => rdDeleteHoldings.State = rdSetHoldings.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			rdDeleteHoldings.Activated += (s, e) => rdSetHoldings.State = rdDeleteHoldings.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			cmdSource.Activated += (s, e) => txtSource.StringValue = new helpers ().OpenDialog (this, "Select File", "", new string[] { "mrc", "mrk" }, true);
			cmdProcess.Activated += CmdProcess_Activated;
			cmdClose.Activated += (s, e) => Close ();
		}

		/// <summary>"[MarcEditor]" works on the editor's records.</summary>
		internal void SetWindowOptions (string source)
		{
			txtSource.StringValue = source;
			txtSource.Enabled = cmdSource.Enabled = source != "[MarcEditor]";
		}

		void CmdProcess_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers ();
			var client = OCLCRecords.Client ("https://worldcat.org/ih/data");
			bool set = rdSetHoldings.State == NSCellStateValue.On;
			int done = 0, total = 0;
			foreach (string rec in OCLCRecords.AsMarcXml (OCLCRecords.Source (FrmG, txtSource.StringValue)))
			{
				string n = OCLCRecords.Number (rec);
				if (n.Length == 0) continue;
				total++;
				if (client.WorldCatUpdateHoldings (n, set)) done++;
				lbStatus.StringValue = done + " of " + total + " holdings updated";
				h.DoEvents ();
			}
			h.MessageBox (this, done + " of " + total + " holdings were " + (set ? "set." : "removed.") + (done < total ? "\n" + client.LastError : ""), "OCLC Holdings", false, false);
		}
	}

	/// <summary>Adds the records of a file or of the editor to WorldCat (as master records, or as local bibliographic data).</summary>
	[Register ("frmOCLCUploadBib2WorldCatController")]
	public partial class frmOCLCUploadBib2WorldCatController : NSWindowController
	{
		bool asLocal;
		public frmMarcEditorController FrmG { get; set; }
		public frmOCLCUploadBib2WorldCatController (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public frmOCLCUploadBib2WorldCatController (NSCoder coder) : base (coder) { }
		public frmOCLCUploadBib2WorldCatController () : base ("frmOCLCUploadBib2WorldCat") { }
		public new frmOCLCUploadBib2WorldCat Window { get { return (frmOCLCUploadBib2WorldCat)base.Window; } }

		[Outlet] NSTextField txtSource { get; set; }
		[Outlet] NSButton cmdSource { get; set; }
		[Outlet] NSButton cmdUpload { get; set; }
		[Outlet] NSButton cmdClose { get; set; }
		[Outlet] NSTextField lbStatus { get; set; }

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmdSource.Activated += (s, e) => txtSource.StringValue = new helpers ().OpenDialog (this, "Select File", "", new string[] { "mrc", "mrk" }, true);
			cmdUpload.Activated += CmdUpload_Activated;
			cmdClose.Activated += (s, e) => Close ();
		}

		/// <summary>"[MarcEditor]" works on the editor's records; local sends them as local bibliographic data.</summary>
		internal void SetWindowOptions (string source, bool local = false)
		{
			asLocal = local;
			txtSource.StringValue = source;
			txtSource.Enabled = cmdSource.Enabled = source != "[MarcEditor]";
		}

		void CmdUpload_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers ();
			var client = OCLCRecords.Client (asLocal ? "https://worldcat.org/lbd/data" : "https://worldcat.org/bib/data");
			int done = 0, total = 0;
			var log = new StringBuilder ();
			foreach (string rec in OCLCRecords.AsMarcXml (OCLCRecords.Source (FrmG, txtSource.StringValue)))
			{
				total++;
				string result;
				if (client.WorldCatAddRecord (rec, out result)) done++;
				else log.AppendLine ("Record " + total + ": " + result);
				lbStatus.StringValue = done + " of " + total + " records uploaded";
				h.DoEvents ();
			}
			h.MessageBox (this, done + " of " + total + " records were uploaded.\n" + log, "OCLC Upload", false, false);
		}
	}

	/// <summary>Searches WorldCat and adds the chosen records to the editor.</summary>
	[Register ("frmSearchOCLCController")]
	public partial class frmSearchOCLCController : NSWindowController
	{
		readonly List<string> found = new List<string> ();
		TableController results;
		public frmMarcEditorController FrmG { get; set; }
		public frmSearchOCLCController (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public frmSearchOCLCController (NSCoder coder) : base (coder) { }
		public frmSearchOCLCController () : base ("frmSearchOCLC") { }
		public new frmSearchOCLC Window { get { return (frmSearchOCLC)base.Window; } }

		[Outlet] NSTextField txtSearch { get; set; }
		[Outlet] NSComboBox cmbIndex { get; set; }
		[Outlet] NSButton cmdSearch { get; set; }
		[Outlet] NSTableView tableResults { get; set; }
		[Outlet] NSButton cmdDownload { get; set; }
		[Outlet] NSButton cmdClose { get; set; }

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			results = new TableController (tableResults);
			foreach (var n in Enum.GetNames (typeof (oclc_api.oclc_api_search.Query_Type))) cmbIndex.Add (NSObject.FromObject (n));
			cmbIndex.SelectItem (0);
			cmdSearch.Activated += CmdSearch_Activated;
			cmdDownload.Activated += CmdDownload_Activated;
			cmdClose.Activated += (s, e) => Close ();
		}

		void CmdSearch_Activated (object sender, EventArgs e)
		{
			var type = (oclc_api.oclc_api_search.Query_Type)Enum.Parse (typeof (oclc_api.oclc_api_search.Query_Type), cmbIndex.StringValue.Length > 0 ? cmbIndex.StringValue : "keyword");
			var q = new oclc_api.oclc_api_search (new helpers ().LoadCurrentOCLCProfile ().search_key);
			string xml = q.SearchWorldCatMulti (new[] { txtSearch.StringValue }, new[] { type }, "", "&maximumRecords=25");
			found.Clear ();
			results.ClearItems ();
			var doc = new XmlDocument { XmlResolver = null };
			try { doc.LoadXml (xml ?? ""); } catch { }
			// the MARCXML records inside the SRU answer's record elements
			foreach (XmlElement r in doc.GetElementsByTagName ("record", "http://www.loc.gov/MARC21/slim"))
			{
				found.Add (r.OuterXml);
				var title = Regex.Match (r.OuterXml, "tag=\"245\"[\\s\\S]*?code=\"a\">([^<]*)<");
				results.Add (new TObject (OCLCRecords.Number (r.OuterXml), title.Groups [1].Value));
			}
			results.ReloadData ();
			if (found.Count == 0) new helpers ().MessageBox (this, "No records were found.\n" + q.LastError, "", false, false);
		}

		void CmdDownload_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers ();
			if (FrmG == null || tableResults.SelectedRowCount == 0) return;
			var engine = h.CreateMARCEngine ();
			var sb = new StringBuilder ();
			foreach (var row in tableResults.SelectedRows.ToArray ())
			{
				int err;
				string rec = found [(int)row];
				if (rec.IndexOf ("xmlns") < 0) rec = rec.Replace ("<record", "<record xmlns=\"http://www.loc.gov/MARC21/slim\"");
				sb.Append (engine.ReadMARCXMLStreamtoMnemonic (rec, null, false, out err));
			}
			FrmG.EditForm.Value = FrmG.EditForm.Value + sb.ToString ();
			Close ();
		}
	}
}
