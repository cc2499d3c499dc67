/*
 * Exports integration settings to an XML profile file the user picks. The export handler reads the
 * integration configuration file. It keeps each element whose name starts with ils when the ILS
 * box is ticked, and the oclcapi element when the OCLC box is ticked, and collects z3950_id values
 * as it goes. GetZServices then pulls the matching service entries from the batch file. The three
 * pieces fill placeholders in a fixed template, which is written as UTF-8 without a byte-order
 * mark.
 */
using System;
using AppKit;
using Foundation;
using Mac_MarcEdit;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml;
namespace Mac_MarcEdit
{
    [Register ("frmIntegratedSettingsController")]
    public partial class frmIntegratedSettingsController : NSWindowController
    {
        #region Constructors
        // Called when created from unmanaged code
        public frmIntegratedSettingsController(IntPtr handle) : base(handle)
        {
        }
        
        [Export("initWithCoder:")]
        public frmIntegratedSettingsController(NSCoder coder) : base(coder)
        {
        }
        public frmIntegratedSettingsController() : base("frmIntegratedSettings")
        {
        }

        #endregion

        /// <summary>
        /// Handlers are attached here because outlets are connected only once the nib has loaded.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            Window.BackgroundColor = NSColor.White;
            ilscustombox.FillColor = NSColor.FromRgb(255, 250, 205);
            oclccustomBox.FillColor = NSColor.FromRgb(255, 250, 205);
            cmdClose.Activated += CmdClose_Activated;

            // integration
            cmdExport.Activated += CmdExport_Activated;

        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CmdExport_Activated(object sender, EventArgs e)
        {
            helpers objHelpers = new helpers();
            // The ILS data placeholder sits inside integrations, followed by the OCLC data and the
            // ils_service element. Each placeholder becomes an empty string when nothing is
            // collected for it.
            string outputxml = @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine
                    + @"<appsettings>" + Environment.NewLine
                    + @"<integrations>" + Environment.NewLine
                    + @"{replace_ils_data}" + Environment.NewLine
                    + @"</integrations>" + Environment.NewLine
                    + @"{replace_oclc_data}" + Environment.NewLine
                    + @"<ils_service>{replace_ils_service}</ils_service>" + Environment.NewLine
                    + @"</appsettings>";

            string ils_data = "";
            string oclc_data = "";

            string ids = "";
            string outdir = "";
            // The remembered save folder is the dialog's starting location, with the Documents
            // folder passed as the default.
            cxmlini.GetSettings(objHelpers.XMLPath(), "settings", "save", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ref outdir);

            string outputfile = objHelpers.SaveDialog(this.Window, "Export Profile", outdir, new string[] { "xml", "*.*" });
            // An empty path means the dialog was cancelled, so nothing is read or written.
            if (outputfile.Trim().Length == 0) return;

            XmlTextReader xmlstream;
            string settingsxml = "";

            if (!File.Exists(objHelpers.IntegrationConfigPath())) { objHelpers.MessageBox(this, "Unable to locate your primary configuration file at: " + Environment.NewLine + objHelpers.IntegrationConfigPath()); return; }
            settingsxml = File.ReadAllText(objHelpers.IntegrationConfigPath(), new UTF8Encoding(false));

            try
            {
                xmlstream = new XmlTextReader(settingsxml, XmlNodeType.Document, null);
                // Clearing XmlResolver keeps the reader from fetching external resources, such as
                // DTDs, referenced by the config.
                xmlstream.XmlResolver = null;
            }
            catch (Exception err)
            {
                objHelpers.MessageBox(this, "Error Processing Config file.  If this continues, please review the xml file for errors.");
                return;
            }

            try
            {
                while (xmlstream.Read())
                {
                    if (xmlstream.NodeType == XmlNodeType.Element)
                    {
                        if (xmlstream.LocalName.StartsWith("ils"))
                        {
                            // ReadOuterXml returns the whole element with its children and moves
                            // the reader past it, so nested elements are not visited separately by
                            // this loop.
                            string s = xmlstream.ReadOuterXml();

                            if (ckILSExport.State == NSCellStateValue.On)
                                ils_data += s + Environment.NewLine;

                            // The captured element is parsed again on its own, and its value is
                            // recorded with a trailing tab when its name ends with z3950_id. This
                            // happens whether or not the ILS box is ticked, so two ids build a
                            // string like "12\t7\t".
                            XmlReader zxml = new XmlTextReader(s, XmlNodeType.Element, null);
                            zxml.Read();
                            if ((zxml.LocalName.EndsWith("z3950_id")))
                            {
                                ids += zxml.ReadInnerXml()  + "\t";
                            }
                        }
                        else if ((xmlstream.LocalName == "oclcapi" && ckOCLCExport.State == NSCellStateValue.On))
                            oclc_data += (xmlstream.ReadOuterXml());
                    }
                }

                xmlstream.Close();
                outputxml = outputxml.Replace("{replace_ils_data}", ils_data);
                outputxml = outputxml.Replace("{replace_oclc_data}", oclc_data);

                // GetZServices returns an empty string on any failure, which leaves ils_service
                // empty rather than stopping the export.
                string output = GetZServices(ids, objHelpers.MEBatchPath());
                outputxml = outputxml.Replace("{replace_ils_service}", output);

                File.WriteAllText(outputfile, outputxml, new UTF8Encoding(false));
                objHelpers.MessageBox(this, "Profile data exported to: " + outputfile);
            }
            catch (Exception err)
            {
                objHelpers.MessageBox(this, "Error Processing Config file.  If this continues, please review the xml file for errors.");
                return;
            }
        }

        /// <summary>
        /// Returns the outer XML of each element in file whose name starts with service and whose
        /// id attribute is one of the collected ids, one per line. For example, "12\t7\t" is
        /// trimmed and split into 12 and 7. With no ids the split yields one empty string, and the
        /// empty-attribute check stops services lacking an id from matching it.
        /// </summary>
        private string GetZServices(string ids, string file)
        {
            helpers objHelpers = new helpers();
            string s = "";
            string xml = "";

            string[] id = ids.TrimEnd("\t".ToCharArray()).Split("\t".ToCharArray());
            // A missing batch file, a parse failure or a read error all return an empty string
            // rather than throwing.
            if (!File.Exists(file)) { return ""; }
            s = File.ReadAllText(file, new UTF8Encoding(false));
            XmlTextReader xmlstream;
            try
            {
                xmlstream = new XmlTextReader(s, XmlNodeType.Document, null);
                xmlstream.XmlResolver = null;
            }
            catch (Exception err)
            {
                return "";
            }

            try
            {
                while (xmlstream.Read())
                {
                    if (xmlstream.NodeType == XmlNodeType.Element)
                    {
                        if (xmlstream.LocalName.StartsWith("service"))
                        {
                            string temp = xmlstream.GetAttribute("id");
                            if (!string.IsNullOrEmpty(temp) && id.Contains(temp))
                                xml += xmlstream.ReadOuterXml() + Environment.NewLine;
                        }
                    }
                }
                xmlstream.Close();
                return xml;
            }
            catch (Exception err)
            {
                return "";
            }
        }

        //strongly typed window accessor
        public new frmIntegratedSettings Window => (frmIntegratedSettings)base.Window;
    }
}
