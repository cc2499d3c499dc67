/*
 * Lets the user pick a file and lists the character encodings found in its records. Opening a file
 * fills the source field and saves that file's folder in settings. Detect reads the file in
 * fixed-size chunks and cuts the text into records that end in 0x1D. Each record goes to the MARC
 * engine's DetectCharacterEncoding. Results are either listed per record (verbose) or reduced to
 * one entry per distinct encoding, and are written under a fixed note in the results view.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Text;
using AppKit;
using Foundation;
using mengine60;

namespace Mac_MarcEdit
{
    [Register("frmCharacterDetectionController")]
    public class frmCharacterDetectionController : NSWindowController
    {
        /// <summary>
        /// Number of chars read per pass; a record may span several chunks, because unfinished text
        /// stays in the builder until its 0x1D arrives.
        /// </summary>
        private const int CHUNK_SIZE = 8256;

        public frmCharacterDetectionController(IntPtr handle) : base (handle) {}

        [Export("initWithCoder:")]
        public frmCharacterDetectionController (NSCoder coder) : base (coder) {}

        /// <summary>
        /// Loads the window from the nib named frmCharacterDetection.
        /// </summary>
        public frmCharacterDetectionController() : base ("frmCharacterDetection") {}

        /// <summary>
        /// Handlers are attached here because the outlets are only connected once the nib has
        /// loaded.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            this.Window.BackgroundColor = NSColor.White;
            cmdOpen.Activated += CmdOpen_Activated;
            cmdClose.Activated += CmdClose_Activated;
            cmdDetect.Activated += CmdDetect_Activated;

            helpers objh = new helpers();
            objh.SizeLabels(this.Window);
        }

        private void CmdDetect_Activated(object sender, System.EventArgs e)
        {
            helpers m_Helpers = new helpers ();
            string strSource = txtSource.StringValue;
            Hashtable objResults = new Hashtable();
            string detailed_results = "";

            if (string.IsNullOrEmpty (strSource))
            {
                m_Helpers.MessageBox(this, "Source file cannot be left blank.", "User Input Error", false, false);
                return;
            }

            if (!File.Exists(strSource))
            {
                m_Helpers.MessageBox(this, "Source file cannot be found.", "User Input Error", false, false);
                return;
            }

            bool IsVerbose = false;
            if (ckVerbose.State == NSCellStateValue.On)
                IsVerbose = true;

            mengine60.mengine60 objMARC = m_Helpers.CreateMARCEngine();
            // A record is one 0x1D-terminated slice of the accumulated text, not one chunk: a
            // chunk may hold several records or only part of one.
            char[] buffer = new char[CHUNK_SIZE];
            int loc = 0;
            // Initial capacity 3500 and maximum 150000; Append throws once the pending text plus a
            // new chunk would pass 150000 chars.
            StringBuilder objSB = new StringBuilder(3500, 150000);
            string temp = "";
            // Code page 1252 is single-byte, so each byte reaches the detector as one char and no
            // multi-byte decoding happens first.
            StreamReader objReader = new StreamReader(strSource, System.Text.Encoding.GetEncoding(1252));

            int intControl;
            int recordCount = 0;

            // Peek returns -1 at end of stream, so the loop stops once every char has been read.
            while (objReader.Peek() > -1)
            {
                intControl = objReader.Read(buffer, 0, CHUNK_SIZE);
                objSB.Append(buffer, 0, intControl);
                loc = objSB.ToString().IndexOf((char)0x1D);

                // Drains every complete record now in the builder; text after the last 0x1D waits
                // for the next chunk, and any left at end of file is never inspected.
                while (loc > -1)
                {
                    // Takes the record including its 0x1D; for example, a terminator at index 999
                    // gives a 1000-char record.
                    temp = objSB.ToString().Substring(0, loc + 1);
                    // Replacing each CRLF with two spaces keeps temp the same length as the
                    // matched span, so the Remove below consumes exactly that record.
                    temp = temp.Replace("\r\n", "  ");
                    temp = temp.TrimEnd('\0', ' ', '\r', '\n');


                    txtResults.Value = "Processing Record #" + (recordCount + 1);
                    m_Helpers.DoEvents();
                    Hashtable results = objMARC.DetectCharacterEncoding(temp);



                    if (IsVerbose)
                    {
                        // Verbose mode appends one line per record, with the counter starting at
                        // 0, such as "Record # 0: <encoding>, Confidence: <value>".
                        detailed_results = detailed_results + "Record # " + Convert.ToString(recordCount++) + ": " + (string)results["encoding"] + ", Confidence: " + Convert.ToString(results["confidence"]) + Environment.NewLine;
                    } 
                    else 
                    {
                        // Summary mode keeps only the first confidence seen for each encoding;
                        // later records with the same encoding are skipped.
                        if (!objResults.ContainsKey((string)results["encoding"]))
                        {
                            objResults.Add((string)results["encoding"], Convert.ToString(results["confidence"]));

                        }
                    }

                    objSB.Remove(0, temp.Length);
                    loc = objSB.ToString().IndexOf((char)0x1D);
                }
            }
            objReader.Close();
            //Data has been inspected now format and release...

            txtResults.Value = "Detected Encodings:" + Environment.NewLine + "* Please note, MARC-8 is often identified as Windows-1252 because some values overlap.  Likewise, a file identified as USASCII means that the file has no values beyond the lower latin characters (charcter  value 127).  A file identified as USASCII could be encoded as UTF8 or MARC8 in the record and be valid. " + Environment.NewLine +
                "*****************************************************" + Environment.NewLine + Environment.NewLine;
            if (IsVerbose) {
                txtResults.Value += detailed_results;
            } 
            else 
            {
                // Only the keys are shown, in Hashtable order, which is not the order the
                // encodings were found.
                ArrayList objAL = new ArrayList(objResults.Keys);
                foreach (string key in objAL) {
                    txtResults.Value += key + Environment.NewLine;
                }
            }
        }

        private void CmdClose_Activated(object sender, System.EventArgs e)
        {
            Close();
        }

        private void CmdOpen_Activated(object sender, System.EventArgs e)
        {
            helpers m_Helpers = new helpers();
            string path = "";
            // Starts the dialog in the folder last saved under settings/open.
            cxmlini.GetSettings(m_Helpers.XMLPath(), "settings", "open", m_Helpers.UserDataPath(), ref path);
            string[] extensions = new string[] { "mrc", "mrk", "txt"};
            string strSource = m_Helpers.OpenDialog(this, "Select File", path, extensions, true);
            txtSource.StringValue = strSource; 
            if (txtSource.StringValue.Length > 0) {
                // Stores the folder part of the chosen path without its trailing separator; for
                // example, /data/in/a.mrc saves /data/in. This runs only when a file was selected.
                cxmlini.SaveSettings(m_Helpers.XMLPath(), "settings", "open", txtSource.StringValue.Substring(0, txtSource.StringValue.LastIndexOf(Path.DirectorySeparatorChar)));
            }
        }

		/// <summary>
		/// Hides the base Window property with a typed cast, so callers get frmCharacterDetection
		/// directly.
		/// </summary>
		public new frmCharacterDetection Window
		{
			get { return (frmCharacterDetection)base.Window; }
		}

        [Outlet]
        AppKit.NSButton ckVerbose { get; set; }

        [Outlet]
        AppKit.NSButton cmdClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdDetect { get; set; }

        [Outlet]
        AppKit.NSButton cmdOpen { get; set; }

        [Outlet]
        AppKit.NSTextView txtResults { get; set; }

        [Outlet]
        AppKit.NSTextField txtSource { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its reference, skipping any that are already
        /// null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ckVerbose != null) {
                ckVerbose.Dispose();
                ckVerbose = null;
            }

            if (cmdClose != null) {
                cmdClose.Dispose();
                cmdClose = null;
            }

            if (cmdDetect != null) {
                cmdDetect.Dispose();
                cmdDetect = null;
            }

            if (txtResults != null) {
                txtResults.Dispose();
                txtResults = null;
            }

            if (txtSource != null) {
                txtSource.Dispose();
                txtSource = null;
            }

            if (cmdOpen != null) {
                cmdOpen.Dispose();
                cmdOpen = null;
            }
        }
    }
}
