/*
 * Checks the URLs in a record file through HTTPClass and writes a report. Process builds a new
 * HTTPClass, copies the form's settings into it and calls ExecuteProcess directly on the UI
 * thread. For the standard report, ExecuteProcess has HTTPClass write XML to a temporary file,
 * then renders that file to the output through the chosen XSLT. The threaded report is written
 * straight to the output by HTTPClass. Each UpdateStatus event raised during the run increments
 * rec_count and updates lbStatus.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;
using System.Diagnostics;
using AppKit;
using mengine60;
using Foundation;
using check_url;

namespace Mac_MarcEdit
{
	[Register ("frmURLValidateController")]
	public class frmURLValidateController : NSWindowController
	{
		private bool pCancel;
		/// <summary>
		/// Recreated on every Process click; ExecuteProcess and the status handler both read this
		/// instance, so reportType must be set before ExecuteProcess runs.
		/// </summary>
		private HTTPClass objHTTP;
		/// <summary>
		/// Reset to zero at the start of each ExecuteProcess run and incremented once per status
		/// event.
		/// </summary>
		private int rec_count;
		private Thread pThread;

		public frmURLValidateController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmURLValidateController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Loads the window from the nib named frmURLValidate.
		/// </summary>
		public frmURLValidateController () : base ("frmURLValidate")
		{
		}

		public override void AwakeFromNib ()
		{
			helpers m_Helpers = new helpers ();
			base.AwakeFromNib ();

            //Init the Events..
            cmdOpen.Activated += CmdOpen_Activated;
            cmdClose.Activated += CmdClose_Activated;

            //Init the events
            cmdProcess.Activated += CmdProcess_Activated;
            cmdSave.Activated += CmdSave_Activated;
            cmdXSLT.Activated += CmdXSLT_Activated;

            //Initial Value Setup
            txtXSLT.StringValue = m_Helpers.XSLTPath() + "url_verify.xsl";
			txtFields.Value = "all";
			cmbReportType.SelectItem (0);

			//Size the form to fit any dynamic labels
			m_Helpers.SizeLabels (this.Window);
		}

		public new frmURLValidate Window
		{
			get { return (frmURLValidate)base.Window; }
		}


		private void CmdXSLT_Activated (object sender, EventArgs e)
		{
			helpers m_Helpers = new helpers ();
			// Opens the dialog in the XSLT folder and accepts only .xsl files.
			string strNewFile = m_Helpers.OpenDialog (this.Window, "Open XSLT File", m_Helpers.XSLTPath (), new string[] { "xsl" }, true);
			txtXSLT.StringValue = strNewFile;
		}

		private void CmdSave_Activated (object sender, EventArgs e)
		{
			helpers m_Helpers = new helpers ();
			// The report can be saved as .html or .xml; ExecuteProcess writes to this path.
			string strSave = m_Helpers.SaveDialog (this.Window, "Save File", "", new string[] { "html", "xml" });
			txtOutput.StringValue = strSave;
		}

		private void CmdProcess_Activated (object sender, EventArgs e)
		{
			helpers m_Helpers = new helpers ();
			// One field per line, with CR stripped so CRLF input splits cleanly; for example,
			// "856\r\n500" becomes ["856", "500"], and the default gives ["all"].
			string[] fields = txtFields.Value.Replace ("\r", "").Split ("\n".ToCharArray ());

			objHTTP = new HTTPClass ();
			objHTTP.UpdateStatus += ObjHTTP_UpdateStatus;
			objHTTP.XSLT_PATH = txtXSLT.StringValue;
			objHTTP.MARC_Title = txtTitle.StringValue;
			// Whether the source counts as MARC is decided from the source path by the helper.
			objHTTP.IsMARC = m_Helpers.IsMARC (txtSource.StringValue);

			// Index 1 selects the threaded report; 0 and any other index, including -1 when
			// nothing is selected, fall back to the standard report.
			switch ((int)cmbReportType.SelectedIndex) {
				case 0:
					objHTTP.reportType = HTTPClass.REPORT_TYPE.STANDARD_REPORT;
					break;
				
				case 1:
					objHTTP.reportType = HTTPClass.REPORT_TYPE.THREADED_REPORT;
					break;
				
				default:
					objHTTP.reportType = HTTPClass.REPORT_TYPE.STANDARD_REPORT;
					break;
			}

			// Inputs are packed into a Hashtable because ExecuteProcess takes a single Object
			// argument.
			Hashtable settings = new Hashtable ();
			settings.Add ("txt_Source", txtSource.StringValue);
			settings.Add ("txt_Dest", txtOutput.StringValue);
			settings.Add ("fields", fields);

			// Runs synchronously, so the lines below execute only after validation and the
			// transform have finished.
			ExecuteProcess (settings);

			//Load the results in a web browser
			if (objHTTP.reportType == HTTPClass.REPORT_TYPE.STANDARD_REPORT) {
				if (File.Exists (txtOutput.StringValue)) {
					Process.Start (txtOutput.StringValue);
				}
			}

			lbStatus.StringValue = "Process Status: Completed.";
			m_Helpers.DoEvents ();
		}

		/// <summary>
		/// Unpacks the Hashtable built by the Process handler; its keys must match txt_Source,
		/// txt_Dest and fields exactly, or the casts yield null.
		/// </summary>
		private void ExecuteProcess (Object args)
		{
			helpers m_Helpers = new helpers ();
			rec_count = 0;
			Hashtable hash = (Hashtable)args;
			string txt_Source = (string)hash ["txt_Source"];
			string txt_Dest = (string)hash["txt_Dest"];
			string[] fields = (string[])hash["fields"];  
			int n = 0;

			string temp_storage = "";

			if (objHTTP.reportType == HTTPClass.REPORT_TYPE.STANDARD_REPORT) {
				temp_storage = m_Helpers.GenerateTempFile ();

				objHTTP.PublicProxy = null;
				// Converts seconds to milliseconds; for example, "30" becomes 30000.
				// Convert.ToInt32 throws on a non-numeric entry.
				objHTTP.Timeout = System.Convert.ToInt32 (txtTimeout.StringValue) * 1000; //Timeout value in seconds.

				// When validation reports success, the temporary XML is transformed to the
				// destination; otherwise the raw XML is copied there.
				if (objHTTP.Validate_URLs (txt_Source, temp_storage, fields, out n) == true) {
					XmlDocument objDoc = new XmlDocument ();
					// With no resolver, external resources referenced by the XML are not fetched
					// while it loads.
					objDoc.XmlResolver = null;
					objDoc.Load (temp_storage);
					XPathNavigator objNav = objDoc.CreateNavigator ();
					XslCompiledTransform objtransform = new XslCompiledTransform ();
					objtransform.Load (txtXSLT.StringValue);

					// UTF-8 without a byte order mark, so the report begins directly with its
					// content.
					UTF8Encoding nocoder = new UTF8Encoding (false);
					StreamWriter writer = new StreamWriter (txt_Dest, false, nocoder);
					objtransform.Transform (new XPathDocument (temp_storage), null, writer);
					writer.Close ();
				} else {
					try {
						// Copy failures are ignored, which can leave the output missing or
						// unchanged.
						File.Copy (temp_storage, txtOutput.StringValue, true);
					} catch { }
				}

				// The temporary XML is removed on both paths; a failed delete is ignored.
				try {
					if (File.Exists (temp_storage)) {
						File.Delete (temp_storage);
					}
				} catch { }
			} else {
				// The threaded report is written straight to the destination, with no XSLT step
				// and no temporary file.
				objHTTP.Validate_URLs (txt_Source, txt_Dest, fields, out n);
			}
		}

		/// <summary>
		/// Called once per HTTPClass status event; for example, the fifth event shows "Process
		/// Status: Processing record #: 5".
		/// </summary>
		private void ObjHTTP_UpdateStatus (object sender, EventArgs e)
		{
			helpers m_Helpers = new helpers ();
			rec_count++;
			lbStatus.StringValue = "Process Status: Processing record #: " + rec_count.ToString ();
			m_Helpers.DoEvents ();
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			Close ();
		}

		private void CmdOpen_Activated (object sender, EventArgs e)
		{
			helpers m_Helpers = new helpers ();
			// The source may be a .mrc, .mrk or .txt file.
			string strSource = m_Helpers.OpenDialog (this.Window, "Open File", "", new string[] { "mrc", "mrk", "txt" }, true);
			txtSource.StringValue = strSource;
		}

		[Outlet]
		AppKit.NSComboBox cmbReportType { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSButton cmdXSLT { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSTextView txtFields { get; set; }

		[Outlet]
		AppKit.NSTextField txtOutput { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }

		[Outlet]
		AppKit.NSTextField txtTimeout { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitle { get; set; }

		[Outlet]
		AppKit.NSTextField txtXSLT { get; set; }

		/// <summary>
		/// Disposes and clears each non-null outlet.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (cmbReportType != null) {
				cmbReportType.Dispose ();
				cmbReportType = null;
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

			if (cmdXSLT != null) {
				cmdXSLT.Dispose ();
				cmdXSLT = null;
			}

			if (txtFields != null) {
				txtFields.Dispose ();
				txtFields = null;
			}

			if (txtOutput != null) {
				txtOutput.Dispose ();
				txtOutput = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}

			if (txtTimeout != null) {
				txtTimeout.Dispose ();
				txtTimeout = null;
			}

			if (txtTitle != null) {
				txtTitle.Dispose ();
				txtTitle = null;
			}

			if (txtXSLT != null) {
				txtXSLT.Dispose ();
				txtXSLT = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}
		}
	}
}
