/*
 * Converts a file of MARC records between MARC21 and UNIMARC one record at a time. The controller
 * takes source and destination paths from dialogs and turns the source into a temporary MARCXML
 * file. For each record element it applies an XSLT chosen by the radio buttons, compiles the
 * mnemonic result through temporary files and appends it to the destination. The frmUnimarc window
 * class only adds nib construction to NSWindow. The two radio buttons are kept exclusive by hand
 * rather than by a group.
 */
using System;
using Foundation;
using AppKit;
using System.IO;
using mengine60;
using System.Text;
using System.Xml;

namespace Mac_MarcEdit
{
    [Register("frmUnimarc")]
    public partial class frmUnimarc : NSWindow
    {
        public frmUnimarc(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmUnimarc(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }

    public partial class frmUnimarcController : NSWindowController
    {
        #region Constructors
        // Called when created from unmanaged code
        public frmUnimarcController(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmUnimarcController(NSCoder coder) : base(coder)
        {
        }
        // Call to load from the XIB/NIB file
        public frmUnimarcController() : base("frmUnimarc")
        {
        }
        //strongly typed window accessor
        public new frmUnimarc Window
        {
            get
            {
                // The cast throws InvalidCastException if the frmUnimarc nib's window is of
                // another class.
                return (frmUnimarc)base.Window;
            }
        }
        #endregion

        #region Events
        public override void AwakeFromNib()
        {
            //set colors
            this.Window.BackgroundColor = NSColor.White;
            base.AwakeFromNib();
            this.boxOptions.FillColor = NSColor.FromRgb(255, 250, 205);

            this.cmdClose.Activated += CmdClose_Activated;
            this.cmdProcess.Activated += CmdProcess_Activated;
            this.cmdOpen.Activated += CmdOpen_Activated;
            this.cmdSave.Activated += CmdSave_Activated;
            this.rdMARC21.Activated += RdMARC21_Activated;
            this.rdUnimarc.Activated += RdUnimarc_Activated;

            helpers h = new helpers();
            h.SizeLabels(this.Window, null);
        }

        /// <summary>
        /// Turning this radio on turns the other off; turning it off changes nothing, so both can
        /// end up off, and processing then uses the UNIMARC-to-MARC21 stylesheet.
        /// </summary>
        void RdUnimarc_Activated(object sender, EventArgs e)
        {
            if (rdUnimarc.State == NSCellStateValue.On)
            {
                rdMARC21.State = NSCellStateValue.Off;
            }
        }

        void RdMARC21_Activated(object sender, EventArgs e)
        {
            if (rdMARC21.State == NSCellStateValue.On)
            {
                rdUnimarc.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Only records the chosen path in the destination field; nothing is written until
        /// processing runs. The dialog starts at settings/save, which defaults to the shared
        /// Documents folder.
        /// </summary>
        void CmdSave_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string settings_path = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "save", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref settings_path);
            string s = h.SaveDialog(this.Window, "Save File", settings_path, new string[] { "mrc", "*.*" });
            txtDest.StringValue = s;
        }

        /// <summary>
        /// Only records the chosen path in the source field; the file is read when processing runs.
        /// The dialog starts at settings/open.
        /// </summary>
        void CmdOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string settings_path = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref settings_path);
            string s = h.OpenDialog(this, "Open File", settings_path, new string[] { "mrc", "*.*" }, true);
            txtSource.StringValue = s;
        }

        void CmdProcess_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            mengine60.mengine60 objEngine = h.CreateMARCEngine();
            int iCount = 0;
            int iRecords = 0;
            string sSource = txtSource.StringValue;
            string sDest = txtDest.StringValue;
            string sXMLFile = h.GenerateTempFile();

            lbStatus.Hidden = false;
            if (!File.Exists(sSource))
            {
                h.MessageBox(this, "Source File doesn't exists", "", false, false);
                return;
            }

            // ReadMARCXML writes the source as MARCXML into sXMLFile. A result of 0 or less skips
            // conversion entirely, so the closing message then reports 0 records.
            if (objEngine.ReadMARCXML(ref sSource, ref sXMLFile, true, out iCount) > 0)
            {
                // The destination is overwritten and written as UTF-8 without a byte-order mark.
                StreamWriter writer = new StreamWriter(sDest, false, new UTF8Encoding(false));
                XmlTextReader reader;
                try
                {
                    reader = new XmlTextReader(sXMLFile);
                    // A null resolver keeps the reader from fetching external DTDs or entities.
                    reader.XmlResolver = null;
                }
                catch (Exception ex)
                {
                    h.MessageBox(this, ex.ToString(), "", false, false);
                    return;
                }

                try
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "record")
                        {
                            string sRecord = reader.ReadOuterXml();
                            // Each record is wrapped in its own one-record collection. The marc
                            // namespace declaration that ReadOuterXml copies onto the record is
                            // removed, so it appears only once, on the wrapper.
                            sRecord = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\">" +
                                      sRecord.Replace("xmlns:marc=\"http://www.loc.gov/MARC21/slim\"", "") +
                                      "</marc:collection>";

                            string sConverted = "";
                            // When rdMARC21 is on, marc21xml2unimarc.xsl is used; otherwise,
                            // including when both radios are off, UNIMARC2MARC21.xsl is used.
                            if (rdMARC21.State == NSCellStateValue.On)
                            {
                                sConverted = objEngine.ReadMARCXMLStreamtoMnemonic(sRecord, h.XSLTPath() + "marc21xml2unimarc.xsl", false, out iCount, 2);
                            }
                            else
                            {
                                sConverted = objEngine.ReadMARCXMLStreamtoMnemonic(sRecord, h.XSLTPath() + "UNIMARC2MARC21.xsl", false, out iCount, 2);
                            }

                            string sRecordXML = h.GenerateTempFile();
                            StreamWriter recordWriter = new StreamWriter(sRecordXML, false, Encoding.GetEncoding(1252));
                            recordWriter.Write(sConverted);
                            recordWriter.Close();

                            // The converted record is mnemonic text, so it is compiled as mnemonic.
                            string sRecordMARC = h.GenerateTempFile();
                            // The stylesheet output is mnemonic text, so ReadMnemonic compiles the
                            // temporary file into a second temporary file, which is then read back
                            // as UTF-8.
                            objEngine.ReadMnemonic(ref sRecordXML, ref sRecordMARC, out iCount);

                            StreamReader recordReader = new StreamReader(sRecordMARC, new UTF8Encoding(false), false);
                            string sMARC = recordReader.ReadToEnd();
                            recordReader.Close();

                            // Both per-record temporary files are deleted, and any error from the
                            // delete is ignored.
                            try { File.Delete(sRecordXML); } catch { }
                            try { File.Delete(sRecordMARC); } catch { }

                            writer.Write(sMARC);
                            iRecords++;
                            lbStatus.StringValue = "Processing Record #" + iRecords.ToString();
                            // Pumps UI events so the status label repaints while the loop runs.
                            h.DoEvents();
                        }
                    }
                    writer.Close();
                }
                catch
                {
                    // An exception ends the loop with a general message; records already written
                    // stay counted in iRecords.
                    h.MessageBox(this, "Undefined Error occurred during the process.", "", false, false);
                }
            }

            // Reached after success, after a failed ReadMARCXML and after a loop error, so the
            // count message appears on every path except the early returns.
            lbStatus.StringValue = "Finished";
            h.MessageBox(this, iRecords.ToString() + " records have been processed.", "", false, false);
            lbStatus.Hidden = true;
            lbStatus.StringValue = "";
        }

        void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
