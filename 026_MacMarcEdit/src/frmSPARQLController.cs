/*
 * Drives a window that sends a SPARQL query either to a remote endpoint or to a local RDF file,
 * and shows the text of the response. AwakeFromNib connects the buttons and combo boxes to their
 * handlers. Choosing an example fills in the endpoint, the query and the output format. The search
 * handler checks the input, maps the output choice to a result format and calls the shared sparql
 * object. Opening a local file loads it into that same object, which whichever handler runs first
 * creates and which then lives as long as the window. The save button writes the results text to
 * disk exactly as shown.
 */
using System;
using System.IO;

using Foundation;
using AppKit;
using melinked_data;
using System.Reflection;

namespace Mac_MarcEdit
{
    [Register("frmSPARQLController")]
    public partial class frmSPARQLController : NSWindowController
    {
        #region Variables
        /// <summary>
        /// Created on first use by the local-file handler or the search handler, then reused by
        /// both, so whatever state LoadLocalTripleStore leaves here is still present when
        /// SqarqlRequest runs later.
        /// </summary>
        sparql objS;
        #endregion

        #region Constructors
        // Called when created from unmanaged code
        public frmSPARQLController(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmSPARQLController(NSCoder coder) : base(coder)
        {
        }
        // Call to load from the XIB/NIB file
        public frmSPARQLController() : base("frmSPARQL")
        {
        }
        //strongly typed window accessor
        public new frmSPARQL Window
        {
            get
            {
                // The base window comes from the frmSPARQL nib, and this cast throws
                // InvalidCastException if that nib's window is of any other class.
                return (frmSPARQL)base.Window;
            }
        }
        #endregion

        #region Events
        public override void AwakeFromNib()
        {
            //set colors
            this.Window.BackgroundColor = NSColor.White;
            this.boxSamples.FillColor = NSColor.FromRgb(255, 250, 205);
            base.AwakeFromNib();

            // Handlers are attached here because the nib has connected the outlets by the time
            // AwakeFromNib runs; before that these properties would be null.
            this.cmdClose.Activated += this.CmdClose_Activated;
            this.cmdSearch.Activated += this.CmdSearch_Activated;
            this.cmdSave.Activated += this.CmdSave_Activated;
            this.cmbExamples.SelectionChanged += CmbExamples_SelectionChanged;
            this.cmbSparqlReferences.SelectionChanged += CmbSparqlReferences_SelectionChanged;
            this.cmdOpenLocalFile.Activated += CmdOpenLocalFile_Activated;
            this.ckUseLocalFile.Activated += CkUseLocalFile_Activated;

            helpers h = new helpers();
            h.SizeLabels(this.Window, null);
        }

        /// <summary>
        /// Lets the user pick an rdf, nt or ttl file, puts its path into the endpoint field and
        /// loads it as a triple store while a status window is shown. On failure the sparql error
        /// text goes to the results view. On success the status label shows the count, for example
        /// "1200 Triples Loaded."
        /// </summary>
        private void CmdOpenLocalFile_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            lbLocalStatus.StringValue = "";
            string[] t = null;
            t = new string[] { "rdf", "nt", "ttl" };
            // The chosen path overwrites the endpoint text, so in local mode the endpoint field
            // holds a file path, which the search handler later checks with File.Exists.
            txtEndpoint.StringValue = h.OpenDialog(sender, "Open File", "", t, true);

            frmStatusController objStatus = new frmStatusController();
            objStatus.Window.Center();
            objStatus.LoadWindow();
            objStatus.ShowWindow(this);
            objStatus.SetStatus("Loading Local File...Please wait.");
            // Pumps pending UI events so the status window is drawn before the load blocks the UI
            // thread.
            h.DoEvents();

            if (objS == null)
            {
                objS = new sparql();
            }

            if (!objS.LoadLocalTripleStore(txtEndpoint.StringValue))
            {
                txtResults.Value = objS.LastError;
            }
            else
            {
                lbLocalStatus.StringValue = objS.TripleCount(txtEndpoint.StringValue) + " Triples Loaded.";
            }

            // The status window is closed after either branch of the load result.
            objStatus.Close();
        }

        /// <summary>
        /// Writes the results text unchanged to a file the user picks; the xml, json and csv
        /// extensions only filter the dialog and do not convert anything. The dialog starts in the
        /// folder stored under settings/save, with an empty default.
        /// </summary>
        void CmdSave_Activated(object sender, System.EventArgs e)
        {
            helpers h = new helpers();
            string s = "";
            string settings_path = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "save", "", ref settings_path);
            s = h.SaveDialog(this.Window, "Save File", settings_path, new string[] { "xml", "json", "csv" });

            // A blank or whitespace path means nothing is written. Any exception during the write
            // is caught and ignored, so a failed save shows no message.
            if (s.Trim().Length > 0)
            {
                try
                {
                    // The false argument overwrites an existing file instead of appending to it.
                    StreamWriter sw = new StreamWriter(s, false);
                    sw.Write(txtResults.Value);
                    sw.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// The open-file button is visible only while the checkbox is on, so a local file can be
        /// chosen only in local mode.
        /// </summary>
        void CkUseLocalFile_Activated(object sender, EventArgs e)
        {
            if (this.ckUseLocalFile.State == NSCellStateValue.On)
            {
                cmdOpenLocalFile.Hidden = false;
            }
            else
            {
                cmdOpenLocalFile.Hidden = true;
            }
        }

        /// <summary>
        /// Opens one of four reference pages with the system's default handler. Any index outside 0
        /// to 3, such as -1 when nothing is selected, does nothing.
        /// </summary>
        void CmbSparqlReferences_SelectionChanged(object sender, System.EventArgs e)
        {
            long iValue = cmbSparqlReferences.SelectedIndex;
            switch (iValue)
            {
                case 0:
                    System.Diagnostics.Process.Start("http://www.w3.org/TR/rdf-sparql-query");
                    break;
                case 1:
                    System.Diagnostics.Process.Start("http://www.w3.org/wiki/SparqlEndpoints");
                    break;
                case 2:
                    System.Diagnostics.Process.Start("http://www.w3.org/wiki/SPARQL");
                    break;
                case 3:
                    System.Diagnostics.Process.Start("https://www.cambridgesemantics.com/blog/semantic-university/");
                    break;
            }
        }

        /// <summary>
        /// Fills endpoint, query, output format (first item) and summary for one of three sample
        /// queries. Any other index leaves all fields as they are.
        /// </summary>
        void CmbExamples_SelectionChanged(object sender, System.EventArgs e)
        {
            long iValue = cmbExamples.SelectedIndex;
            switch (iValue)
            {
                case 0:
                    txtEndpoint.StringValue = "http://id.nlm.nih.gov/mesh/sparql?inference=true";
                    // The query is stored percent-encoded. Each '+' is turned into a space before
                    // unescaping, so form-style spaces decode to spaces, while an escaped %2B
                    // would still come out as '+'.
                    this.txtQuery.Value = Uri.UnescapeDataString(@"PREFIX+rdf%3A+%3Chttp%3A%2F%2Fwww.w3.org%2F1999%2F02%2F22-rdf-syntax-ns%23%3E%0D%0APREFIX+rdfs%3A+%3Chttp%3A%2F%2Fwww.w3.org%2F2000%2F01%2Frdf-schema%23%3E%0D%0APREFIX+meshv%3A+%3Chttp%3A%2F%2Fid.nlm.nih.gov%2Fmesh%2Fvocab%23%3E%0D%0APREFIX+mesh%3A+%3Chttp%3A%2F%2Fid.nlm.nih.gov%2Fmesh%2F%3E%0D%0A%0D%0ASELECT+*%0D%0AFROM+%3Chttp%3A%2F%2Fid.nlm.nih.gov%2Fmesh%3E%0D%0AWHERE+%7B%0D%0A++%3Fd+a+meshv%3ADescriptor+.%0D%0A++%3Fd+rdfs%3Alabel+%22Influenza,+Human%22%40en%0D%0A+++++%0D%0A%7D+%0D%0A".Replace("+", " "));
                    cmbOutput.SelectItem(0);
                    lbSummary.StringValue = "MESH query for Influenza, Human";
                    break;
                case 1:
                    txtEndpoint.StringValue = "http://vocab.getty.edu/sparql";
                    this.txtQuery.Value = Uri.UnescapeDataString(@"select%20%3FSubject%20%3FTerm%20%3FParents%20%3FScopeNote%20%7B%0A%20%20%3FSubject%20a%20skos%3AConcept%3B%20luc%3Aterm%20%27%20%22copper%20sulfate%22%20%27%3B%0A%20%20%20%20%20gvp%3AprefLabelGVP%20%5Bxl%3AliteralForm%20%3FTerm%5D.%0A%20%20optional%20%7B%3FSubject%20gvp%3AparentStringAbbrev%20%3FParents%7D%0A%20%20optional%20%7B%3FSubject%20skos%3AscopeNote%20%5Bdct%3Alanguage%20gvp_lang%3Aen%3B%20rdf%3Avalue%20%3FScopeNote%5D%7D%7D".Replace("+", " "));
                    cmbOutput.SelectItem(0);
                    lbSummary.StringValue = "Getty query for copper sulfate";
                    break;
                case 2:
                    txtEndpoint.StringValue = "http://id.ndl.go.jp/auth/ndla";
                    this.txtQuery.Value = Uri.UnescapeDataString("PREFIX%20rdfs%3A%20%3Chttp%3A%2F%2Fwww.w3.org%2F2000%2F01%2Frdf-schema%23%3E%20%0APREFIX%20xl%3A%20%3Chttp%3A%2F%2Fwww.w3.org%2F2008%2F05%2Fskos-xl%23%3E%0ASELECT%20%3Fsubj%20WHERE%20%7B%20%0A%20%7B%3Fsubj%20rdfs%3Alabel%20%3Fheading%7D%20UNION%0A%20%7B%3Fsubj%20xl%3AaltLabel%20%5B%20xl%3AliteralForm%20%3Fheading%5D%7D%0A%20filter%20(%3Fheading%20%3D%20%22%E8%BB%8D%E4%BA%8B%E5%9F%BA%E5%9C%B0%22)%0A%20%7D".Replace("+", " "));
                    cmbOutput.SelectItem(0);
                    lbSummary.StringValue = "Query for: 軍事基地";
                    break;
            }
        }

        /// <summary>
        /// Checks run in order: blank endpoint, blank query, then, in local mode only, a missing
        /// file. Each failure shows a message and returns before the results view is cleared.
        /// </summary>
        void CmdSearch_Activated(object sender, System.EventArgs e)
        {
            lbLocalStatus.StringValue = "";
            helpers h = new helpers();
            if (this.txtEndpoint.StringValue.Trim().Length == 0)
            {
                h.MessageBox(this, "You must define a valid SPARQL Endpoint.  Quitting.", "", false, false);
                return;
            }

            if (string.IsNullOrWhiteSpace(this.txtQuery.Value))
            {
                h.MessageBox(this, "You must define a valid SPARQL Query. Quitting.", "", false, false);
                return;
            }

            if (ckUseLocalFile.State == NSCellStateValue.On)
            {
                if (!File.Exists(txtEndpoint.StringValue))
                {
                    h.MessageBox(this, "The specified local file does not appear to exist.", "", false, false);
                    return;
                }
            }

            Uri u = new Uri(txtEndpoint.StringValue);

            string query = this.txtQuery.Value;
            this.txtResults.Value = "";

            sparql.RESULT_FORMATS f = new sparql.RESULT_FORMATS();
            // Matches the combo text without regard to case: "CSV" maps to csv, "rdf" maps to
            // rdfxml, and any other text, including an empty selection, falls back to json.
            switch (this.cmbOutput.StringValue.ToLower())
            {
                case "csv":
                    f = sparql.RESULT_FORMATS.csv;
                    break;
                case "xml":
                    f = sparql.RESULT_FORMATS.xml;
                    break;
                case "json":
                    f = sparql.RESULT_FORMATS.json;
                    break;
                case "rdf":
                    f = sparql.RESULT_FORMATS.rdfxml;
                    break;
                default:
                    f = sparql.RESULT_FORMATS.json;
                    break;
            }

            if (objS == null)
            {
                objS = new sparql();
            }

            // The returned tuple is read in priority order. A non-empty Item1 is shown first.
            // Otherwise Item3 is shown when Item2 is true, and otherwise the sparql object's
            // LastError. For example, Item1 "" with Item2 true shows Item3.
            System.Tuple<string, bool, string, sparql.RESULT_FORMATS> objResult = objS.SqarqlRequest(new Uri(txtEndpoint.StringValue), this.txtQuery.Value, f);
            if (!string.IsNullOrEmpty(objResult.Item1))
            {
                txtResults.Value = objResult.Item1;
            }
            else if (objResult.Item2)
            {
                txtResults.Value = objResult.Item3;
            }
            else
            {
                txtResults.Value = objS.LastError;
            }
        }

        /// <summary>
        /// Uses reflection on private UriParser members. It clears bit 0x1000000 in the m_Flags
        /// field of the http and https parsers, then calls SetUpdatableFlags with 0 on the http
        /// parser. If GetSyntax is not found it returns without changes; if m_Flags is not found,
        /// only the second step runs.
        /// </summary>
        void LeaveDotsAndSlashesEscaped()
        {
            MethodInfo getSyntaxMethod =
                typeof(UriParser).GetMethod("GetSyntax", BindingFlags.Static | BindingFlags.NonPublic);
            if (getSyntaxMethod == null)
            {
                return;
            }

            MethodInfo getSyntaxMethod2 =
                typeof(UriParser).GetMethod("GetSyntax", BindingFlags.Static | BindingFlags.NonPublic);
            FieldInfo fieldInfo = typeof(UriParser).GetField("m_Flags", BindingFlags.NonPublic | BindingFlags.Instance);
            if (getSyntaxMethod2 != null && fieldInfo != null)
            {
                foreach (string schemeName in new string[] { "http", "https" })
                {
                    UriParser parser = (UriParser)getSyntaxMethod2.Invoke(null, new object[] { schemeName });
                    if (parser != null)
                    {
                        var flagValue = (int)fieldInfo.GetValue(parser);
                        // The bit is cleared only when it is set, by ANDing with its complement,
                        // so all other flag bits are kept.
                        if ((flagValue & 0x1000000) != 0)
                        {
                            fieldInfo.SetValue(parser, flagValue & ~0x1000000);
                        }
                    }
                }
            }


            object uriParser2 = getSyntaxMethod.Invoke(null, new object[] { "http" });
            var setUpdatableFlagsMethod = uriParser2.GetType().GetMethod("SetUpdatableFlags",
                BindingFlags.Instance | BindingFlags.NonPublic);
            // On a runtime without SetUpdatableFlags the method ends here, after any flag clearing
            // already done.
            if (setUpdatableFlagsMethod == null)
            {
                return;
            }

            setUpdatableFlagsMethod.Invoke(uriParser2, new object[] { 0 });
        }

        /// <summary>
        /// Fetches the body at a URI as text, after the UriParser change, with no proxy, any Accept
        /// type and a timeout of 30000 ms (30 s). The body is decoded as Windows-1252 and trimmed.
        /// Any exception, including a timeout or an HTTP error status, returns an empty string.
        /// </summary>
        string ReadUri(string uri)
        {
            try
            {
                LeaveDotsAndSlashesEscaped();
                // Clearing both the default proxy and the request's proxy makes the request skip
                // any system proxy.
                System.Net.WebRequest.DefaultWebProxy = null;
                System.Net.HttpWebRequest wRemote = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
                wRemote.Proxy = null;
                wRemote.UserAgent = "MarcEdit 6.2 Headings Retrieval (caching)";
                wRemote.Proxy = null;
                wRemote.Accept = "*/*";
                wRemote.Timeout = 30000;
                System.Net.WebResponse response = wRemote.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding(1252));
                string data = sr.ReadToEnd().Trim();
                sr.Close();
                response.Close();
                return data;
            }
            catch
            {
                return "";
            }
        }

        void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
