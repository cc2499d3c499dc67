/*
 * Drives a window that turns a MARC or XML file into BibFrame output by running it through XSLT
 * stylesheets with the shared MARC engine. On load it restores the base URI and id field from the
 * XML settings store. It also fills the input-type list from a tab-separated formats file and
 * points the rules field at the bundled marc2bibframe2 stylesheet. The open and save buttons only
 * pick paths and remember their folders. The process button stores the two settings and then runs
 * ProcessBibFrame2, which may first turn the source into MARCXML in a temp file before the final
 * transform writes the destination.
 */
using System;
using System.Collections;
using AppKit;
using Foundation;
using System.IO;

namespace Mac_MarcEdit
{
	[Register ("frmBibFrameController")]
	public class frmBibFrameController : AppKit.NSWindowController
	{
		/// <summary>
		/// Maps each input-type label from the formats file to the stylesheet path that turns that
		/// format into MARCXML; LoadFileTypes fills it and ProcessBibFrame2 reads it.
		/// </summary>
		Hashtable filehash = new Hashtable();
		public frmBibFrameController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmBibFrameController (NSCoder coder) : base (coder)
		{
		}

		public frmBibFrameController () : base ("frmBibFrame")
		{
		}

		public override void AwakeFromNib(){
			helpers h = new helpers();
			base.AwakeFromNib();
			Window.BackgroundColor = NSColor.White;
			string baseuri = "";
			string idfield = "";

			//Load settings;
			cxmlini.GetSettings(h.XMLPath(), "settings", "bibframe_baseuri", "http://www.example.com", ref baseuri);
			// When no id field is stored, 001 is used; both values are written back only when
			// Process is pressed.
			cxmlini.GetSettings(h.XMLPath(), "settings", "bibframe_idfield", "001", ref idfield);
			txtBaseURI.StringValue = baseuri;
			txtIdField.StringValue = idfield;
			
			//Event Calls;
			cmdOpen.Activated += CmdOpen_Activated;
			cmdSave.Activated += CmdSave_Activated;
			cmdClose.Activated += CmdClose_Activated;
			cmdProcess.Activated += CmdProcess_Activated;
			
			//File Types;
			LoadFileTypes(h.ConfigPath() + "bibframeknownformats.txt");
			// Default rules path is marc2bibframe2.xsl in the bibframe2 folder under the XSLT
			// directory, built with the platform separator.
			string xslt = h.XSLTPath() + "bibframe2" + (System.IO.Path.DirectorySeparatorChar).ToString() + "marc2bibframe2.xsl";
			txtRules.StringValue = xslt;
			h.SizeLabels(this.Window, null);
		}

		void CmdSave_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string dir = "";
			// The dialog starts in the last save folder and falls back to the user's Desktop.
			cxmlini.GetSettings(h.XMLPath(), "settings", "save", System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), ref dir);

			string s = h.SaveDialog(this.Window, "Save File", dir, new string[4] { "xml", "json", "rdf", "txt" });
			if (!String.IsNullOrEmpty(s)){
				txtSave.StringValue = s;
				// Stores the chosen file's folder with a trailing separator so the next dialog
				// opens there.
				cxmlini.SaveSettings(h.XMLPath(), "settings", "save", Path.GetDirectoryName(s) + Path.DirectorySeparatorChar);
			}
		}

		void CmdOpen_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string dir = "";
			
			cxmlini.GetSettings(h.XMLPath(), "settings", "open", System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), ref dir);

			string s = h.OpenDialog(this, "Select file to process", dir, new string[] {"mrc", "xml"}, true);

			if(!String.IsNullOrEmpty(s)){
				// The extension preselects the first (.mrc) or second (.xml) entry of the type
				// list; any other extension leaves the selection as it was.
				if(s.ToLower().EndsWith("mrc")) {
					cmbType.SelectItem(0);
				}
				else if(s.ToLower().EndsWith("xml")){
					cmbType.SelectItem(1);
				}
				txtSource.StringValue = s;
				cxmlini.SaveSettings(h.XMLPath(), "settings", "open", Path.GetDirectoryName(s) + Path.DirectorySeparatorChar);
			}
		}

		void CmdProcess_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			// Settings are saved before processing, so they are kept even when validation in
			// ProcessBibFrame2 stops the run.
			cxmlini.SaveSettings(h.XMLPath(), "settings", "bibframe_baseuri", this.txtBaseURI.StringValue);
			cxmlini.SaveSettings(h.XMLPath(), "settings", "bibframe_idfield", this.txtIdField.StringValue);
			ProcessBibFrame2();
		}

		void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		private void ProcessBibFrame2(){
			helpers h = new helpers();
			mengine60.mengine60 meng = h.CreateMARCEngine();
			Hashtable transformation_parameters = new Hashtable();
			string source = txtSource.StringValue;
			string destination = txtSave.StringValue;
			string xslt = txtRules.StringValue;

			// Validation stops at the first problem with a message: the source must exist, the
			// destination must be non-empty, and the rules stylesheet must exist.
			if(String.IsNullOrEmpty(source) || !System.IO.File.Exists(source)){
				h.MessageBox(this, "Source file must be a valid file.", "", false, false);
				return;
			}

			if(String.IsNullOrEmpty(destination)){
				h.MessageBox(this, "Destination file cannot be left blank.", "", false, false);
				return;
			}

			if (String.IsNullOrEmpty(xslt) || !System.IO.File.Exists(xslt)){
				h.MessageBox(this, "Rules file must be present.", "", false, false);
				return;
			}

			//We're okay, so it gets a little complicated after this;
			//If the source is marc, we need to convert it into XML;
			if (cmbType.StringValue.ToLower() == "marc"){
				// A type of "marc" converts the records into a temp MARCXML file; the temp path
				// replaces the source only when the engine reports a count above zero, otherwise
				// the original file goes on to the final transform.
				string temp = h.GenerateTempFile();
				int icnt = 0;
				
				if(meng.ReadMARCXML(ref source, ref temp, true, out icnt) > 0){
					source = temp;
				}
			} //If it's MarcXML, we're good to go;
			else if (cmbType.StringValue.ToLower() != "marcxml") { //If it's not marcxml, we need to do this first
				// Any type other than marc or marcxml is looked up in filehash; a stylesheet path
				// that doesn't exist as given is treated as relative to the XSLT directory.
				string xsltpath = (string)filehash[cmbType.StringValue];
				if(!File.Exists(xsltpath)){
					xsltpath = h.XSLTPath() + xsltpath;
				}
				string temp = h.GenerateTempFile();
				int icnt = 0;
				if(meng.ReadXMLtoXML(ref source, ref temp, ref xsltpath, out icnt, null) > -1){
					source = temp;
				} //If something doesn't work, we'll just let it fail further down;
			}



			// These three values are passed to the stylesheet as parameters, with serialization
			// lowercased first.
			transformation_parameters["baseuri"] = txtBaseURI.StringValue;
			transformation_parameters["serialization"] = cmbSerialization.StringValue.ToLower();
			transformation_parameters["idfield"] = txtIdField.StringValue;
			lbStatus.StringValue = "Processing file...please wait.";
			// Lets the window repaint the status text before the blocking transform starts.
			h.DoEvents();

			int icnt2 = 0;
			// A result above -1 counts as success; otherwise the engine's XSLTError text is shown
			// in the status label.
			if(meng.ReadXMLtoXML(ref source, ref destination, ref xslt, false, out icnt2, transformation_parameters, null) > -1){
				lbStatus.StringValue = "File has been processed.";
			} else {
				lbStatus.StringValue = "Transformation Error: " + meng.XSLTError;
			}
		}
	
		/// <summary>
		/// Each non-blank line is label, tab, stylesheet path; the label is added to the type list
		/// every time, but filehash keeps only its first mapping.
		/// </summary>
		private void LoadFileTypes(string p){
			//Setting this to ANSI so accent characters aren't a concern.
			StreamReader inStream = new StreamReader(p, System.Text.Encoding.GetEncoding(1252), false);
			string s = "";

				while(inStream.Peek() > -1){
					s = inStream.ReadLine();
					if (s.Trim().Length > 0){
						string[] rec = s.Split("\t".ToCharArray());
						cmbType.Add(NSObject.FromObject(rec[0]));
						if (!filehash.ContainsKey(rec[0])){
							filehash.Add(rec[0], rec[1]);
						}
					}
				}

			inStream.Close();
		}

		//strongly typed window accessor
		public new frmBibFrame Window
		{
			get
			{
				return (frmBibFrame)base.Window;
			}
		}

		[Outlet]
		AppKit.NSComboBox cmbSerialization { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbType { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSTextField txtBaseURI { get; set; }

		[Outlet]
		AppKit.NSTextField txtIdField { get; set; }

		[Outlet]
		AppKit.NSTextField txtRules { get; set; }

		[Outlet]
		AppKit.NSTextField txtSave { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }

		/// <summary>
		/// Disposes each designer outlet that is set and clears its reference.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}

			if (txtSave != null) {
				txtSave.Dispose ();
				txtSave = null;
			}

			if (cmbType != null) {
				cmbType.Dispose ();
				cmbType = null;
			}

			if (txtBaseURI != null) {
				txtBaseURI.Dispose ();
				txtBaseURI = null;
			}

			if (txtRules != null) {
				txtRules.Dispose ();
				txtRules = null;
			}

			if (cmbSerialization != null) {
				cmbSerialization.Dispose ();
				cmbSerialization = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (txtIdField != null) {
				txtIdField.Dispose ();
				txtIdField = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}
		}
	}
}
