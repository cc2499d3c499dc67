/*
 * Runs SRU searchRetrieve requests over HTTP and turns the XML reply into lists that callers read
 * back through properties. sruQuery builds the request URL from baseURL, Version, the query,
 * schema, paging values and addedHTMLParams, fetches it through clsHTTPConnection, then
 * stream-scans the reply for the record count and each recordData block. Each stored record is
 * checked for MODS, Dublin Core or MARCXML namespace text and parsed to fill title and MainEntry.
 * sruQuery_Ex instead appends to RecordSet and rawXML and calls itself for later pages until the
 * requested total or the server's count is reached. All results, errors and status live in
 * instance state, so each call overwrites or extends what the previous one left.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace sru
{
    public class sru
    {
        /// <summary>
        /// Returns the status code of the last check 
        /// </summary>
        /// <value>Status Code</value>
        /// <returns></returns>
        /// <remarks></remarks>
        public object ReturnedStatusCode { get; set; }

        /// <summary>
        /// Returns the status Text from the statuscode
        /// </summary>
        /// <value>Status text</value>
        /// <returns></returns>
        /// <remarks></remarks>
        public object ReturnedStatusDescription { get; set; }

        /// <summary>
        /// Struct held directly in this field, so IsMarc21's setter changes its field and subfield
        /// pairs in place.
        /// </summary>
        internal MARCObject _MARCObject;

        const string cUserAgent = "MarcEdit 7.0 SRU Client";

        #region " Private Variables"

        /// <summary>
        /// Backs RecordString; neither query method writes it.
        /// </summary>
        private string pResultSet = "";

        private string pErrorMessage = "";
        private string pbaseurl = "";

        private string prawXML = "";
        private string pProxy; //the proxy string if utilizing
        /// <summary>
        /// Sent as the version parameter by sruQuery; sruQuery_Ex sends 1.1 whatever this holds.
        /// </summary>
        private string pVersion = "1.1";  //the SRU version to search
        /// <summary>
        /// Kept as the server's text, so it stays "0" until a numberOfRecords element is read;
        /// sruQuery_Ex converts it to an int for paging.
        /// </summary>
        private string pRetrievedRecords = "0";           //this is the number of records retrieved
        /// <summary>
        /// Appended verbatim after maximumRecords in the request URL, so extra parameters here must
        /// begin with "&amp;".
        /// </summary>
        private string paddedHTMLParams = "";//this is the html parameters used to pass username/password/et. to a SRU site...

        private ArrayList ptitle = new ArrayList();
        private ArrayList pRecordSet = new ArrayList();

        private string pUser_Defined_Record_Schema = "";
        private string pLastQuery = "";

        private bool pIsMarc21 = true;
        private ArrayList pMainEntry = new ArrayList();
        #endregion

        public string rawXML { 
            get { return prawXML; }
            set { prawXML = value; }
        }

        /// <summary>
        /// The URL of the last queried URL
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string LastQuery {
            get { return pLastQuery; }
            set { pLastQuery = value; }
        }


        /// <summary>
        /// The raw Record from the SRU Query (RECORD)
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
		public string RecordString {
			get { return pResultSet; }
			set { pResultSet = value; }
		}

        public ArrayList RecordSet {
            get {
                return pRecordSet;
            }
            // Assigning to RecordSet does not replace the list; the assigned value is appended to
            // it as one element.
            set { pRecordSet.Add(value); }
        }

        /// <summary>
        /// The URL used for the search
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string baseURL {
            get { return pbaseurl; }
            set { pbaseurl = value; }
        }

        /// <summary>
        /// If an error is encountered, this value
        /// will be filled with the Error message.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string ErrorMessage {
            get { return pErrorMessage; }
            set { pErrorMessage = value; }
        }

        /// <summary>
        /// This property sets if the Mainentry and Title MARC fields of the SRU Schema 
        /// returned.  This is dependent on the record returned from the SRU Server.
        /// </summary>
        /// <value>Boolean property.  True = MARC21, False = OTHER (if this is true, 
        /// You'll need to set the FieldObject properties of the MARCObject set.  This
        /// will allow you to set specific details on the SRU Server (RTHT Settings)</value>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool IsMarc21 {
            get { return pIsMarc21; }
            set {
                if (value) {
                    _MARCObject.title.field = "245";
                    _MARCObject.title.subfield = "a";
                    _MARCObject.personal_name.field = "100";
                    _MARCObject.personal_name.subfield = "a";
                    _MARCObject.corporate_name.field = "110";
                    _MARCObject.corporate_name.subfield = "a";
                    _MARCObject.subject.field = "150";
                    _MARCObject.subject.subfield = "a";
                    _MARCObject.location_subject.field = "151";
                    _MARCObject.location_subject.subfield = "a";
                } else {
                    _MARCObject.title.field = "245";
                    _MARCObject.title.subfield = "a";
                    _MARCObject.personal_name.field = "100";
                    _MARCObject.personal_name.subfield = "a";
                    _MARCObject.corporate_name.field = "110";
                    _MARCObject.corporate_name.subfield = "a";
                    _MARCObject.subject.field = "150";
                    _MARCObject.subject.subfield = "a";
                    _MARCObject.location_subject.field = "151";
                    _MARCObject.location_subject.subfield = "a";
                }
                pIsMarc21 = value;
            }
        }

        /// <summary>
        /// An array of metadata details that stores the main entry name value
        /// of a returned record
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public ArrayList MainEntry {
            get { return pMainEntry; }
            // As with RecordSet, assignment appends the value to the existing list.
            set { pMainEntry.Add(value); }
        }

        /// <summary>
        /// An array of metadata details that stores the title of the returned record
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public ArrayList title {
            get { return ptitle; }
            set {
                // Assignment appends one element rather than replacing the list.
                ptitle.Add(value);
            }
        }

        /// <summary>
        /// Holds the lowercased schema of the last sruQuery call; used as the record type when a
        /// record shows none of the known namespaces.
        /// </summary>
        private string User_Defined_Record_Schema {
            get { return pUser_Defined_Record_Schema; }
            set { pUser_Defined_Record_Schema = value; }
        }

        /// <summary>
        /// Sets the URL for a proxy attempting to be used with an SRU Query.
        /// </summary>
        /// <value>String, is either nothing or the proxy is set in the form http://proxy:port/</value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string Set_Proxy {
            get { return pProxy; }
            set { pProxy = value; }
        }

        /// <summary>
        /// Returns the total number of records returned from the result set.
        /// </summary>
        /// <value>A string holding the number of records reported by the server</value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string RetrievedRecords {
            get { return pRetrievedRecords; }
            set { pRetrievedRecords = value; }
        }

        public string addedHTMLParams {
            get { return paddedHTMLParams; }
            set { paddedHTMLParams = value; }
        }

        public string Version {
            get { return pVersion; }
            set { pVersion = value; }
        }

        public enum SCHEMA {
            MARCXML,
            DC,
            MODS
        }



        /// <summary>
        /// The public search method for the sru object
        /// </summary>
        /// <param name="sURL">The Query being sent to the sru Server</param>
        /// <param name="intstart">What index should we start on?</param>
        /// <param name="intMax">The number of records to be returned</param>
        /// <returns>Nothing.  Properties are set based on the returned results.</returns>
        /// <remarks></remarks>
        public bool sruQuery(string sURL, int intstart, int intMax)
        {
            // Defaults the schema to "MARC21XML". Lowercased, this matches none of the parse
            // cases, so records that lack a recognizable namespace get no title.
            return sruQuery(sURL, intstart, intMax, "MARC21XML", true);
        }

        public bool sruQuery(string sURL, int intstart, int intMax, string sSchema)
        {
            return sruQuery(sURL, intstart, intMax, sSchema, true);
        }

        /// <summary>
        /// The public search method for the sru object
        /// </summary>
        /// <param name="sQuery">The Query being sent to the sru Server</param>
        /// <param name="intstart">What index should we start on?</param>
        /// <param name="intMax">The number of records to be returned</param>
        /// <returns>Nothing.  Properties are set based on the returned results.</returns>
        /// <remarks></remarks>
        public bool sruQuery(string sQuery, int intstart, int intMax, string sSchema, bool toMARC)
        {
            // Stored lowercased for the type fallback below, while the URL sends sSchema exactly
            // as passed.
            User_Defined_Record_Schema = sSchema.ToLower();

            IWebProxy pp = null;

            // A null or empty Set_Proxy means no proxy is set. A proxy string that Uri cannot
            // parse throws inside the try and is swallowed, so the request also goes out without
            // one.
            if (Set_Proxy != null) {
                try {
                    if (Set_Proxy != "") {
                        Uri pu = new Uri(Set_Proxy);
                        IWebProxy iwp = WebRequest.GetSystemWebProxy();
                        if (iwp != null) {
                            iwp.Credentials = CredentialCache.DefaultNetworkCredentials;
                            pp = iwp;
                            // The proxy finally handed to the connection is a WebProxy built from
                            // the Set_Proxy URI; it is only created when the system proxy lookup
                            // returns non-null.
                            pp = new WebProxy(pu);
                        }
                    }
                } catch {
                }
            }

            clsHTTPConnection objConnection;
            var request_url = "";
            XmlTextReader reader;

            XmlDocument doc;
            XmlNamespaceManager nsmgr;
            XmlNodeList results;
            string type;

            objConnection = new clsHTTPConnection();

            doc = new XmlDocument();
            // With a null resolver, LoadXml does not fetch external resources such as DTDs that a
            // record might reference.
            doc.XmlResolver = null;
            nsmgr = new XmlNamespaceManager(doc.NameTable);

            // State is reset before the request, so a failed request leaves empty results here
            // rather than those of the previous query.
            RecordSet.Clear();
            title.Clear();
            rawXML = "";
            RetrievedRecords = "0";


            try
            {
                // Values are concatenated as given, with no URL encoding, so sQuery must already
                // be encoded; e.g. query "dc.title=x", schema "dc", start 1, max 10 appends
                // "?operation=searchRetrieve&version=1.1&query=dc.title=x&recordSchema=dc&startRecord=1&maximumRecords=10"
                // to baseURL.
                request_url = baseURL + "?operation=searchRetrieve&version=" + Version + "&query=" + sQuery + "&recordSchema=" + sSchema + "&startRecord=" + intstart.ToString() + "&maximumRecords=" + intMax.ToString() + addedHTMLParams; ;
                LastQuery = request_url;  

                if (pp != null) {
                    objConnection.PublicProxy = pp;
                }

                // Blocks on the async request through .Result; failures then surface wrapped in an
                // AggregateException, which the general catch below records.
                var sTempXML = objConnection.GetUrlString(request_url, cUserAgent).Result;
                ReturnedStatusCode = sTempXML.StatusCode;
                // Receives the HttpRequestMessage that produced the response, not a reason phrase.
                ReturnedStatusDescription = sTempXML.RequestMessage;
                prawXML = sTempXML.Content.ReadAsStringAsync().Result;
                // The whole body is kept in rawXML and then read forward-only; no status check
                // comes first, so an error page is scanned like any other reply.
                reader = new XmlTextReader(prawXML, XmlNodeType.Document, null);
                reader.XmlResolver = null;
            }
            catch (WebException Webe)
            {
                ErrorMessage = Webe.Message + "\n\nUnable to connect to " + baseURL;
                ReturnedStatusDescription = ((HttpWebResponse)Webe.Response).StatusDescription;
                ReturnedStatusCode = ((HttpWebResponse)Webe.Response).StatusCode;
                return false;
            }
            catch (Exception e)
            {
                // Any failure returns false with the message plus baseURL, leaving the lists
                // cleared above empty.
                ErrorMessage = e.Message + "\n\nUnable to connect to " + baseURL;
                return false;
            }
            // Element names are matched by substring, so prefixed forms such as
            // "zs:numberOfRecords" or "srw:recordData" are found whatever prefix the server uses.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.IndexOf("numberOfRecords") > - 1)
                    {
                        RetrievedRecords = reader.ReadString();
                    }
                    if (reader.Name.IndexOf("recordData") > - 1)
                    {
                        // ReadInnerXml returns the record's inner markup as a string and moves the
                        // reader past the element, so the record's own elements are not scanned by
                        // this loop.
                        RecordSet.Add(reader.ReadInnerXml());
                    }
                    if (reader.Name.IndexOf("recordPosition") > - 1)
                    {
                        // The position is read and discarded here; only sruQuery_Ex keeps it for
                        // paging.
                        reader.ReadString();
                    }
                }
            }
            reader.Close();

            // The type is chosen per record from namespace text inside it, checked in the order
            // MODS, Dublin Core, MARCXML; the requested schema is used only when none of these
            // appears.
            for (int x = 0; x < RecordSet.Count; x++)
            {
                if (((string)RecordSet[x]).IndexOf("www.loc.gov/mods") > -1)
                {
                        type = "mods";
                }
                else if (((string)RecordSet[x]).IndexOf("purl.org/dc/elements/1.1/") > -1)
                {
                        type = "dc";
                }
                else if (((string)RecordSet[x]).IndexOf("www.loc.gov/MARC21/slim") > -1)
                {
                    type = "marcxml";
                }
                else
                {
                    type = User_Defined_Record_Schema;
                }

                // A type that matches no case adds nothing to title or MainEntry for that record.
                switch (type.ToLower())
                {
                    case "mods":
                        nsmgr = new XmlNamespaceManager(doc.NameTable);
                        nsmgr.AddNamespace("mods", "http://www.loc.gov/mods/v3");
                        try
                        {
                            reader = new XmlTextReader((string)RecordSet[x], XmlNodeType.Document, null);
                            reader.XmlResolver = null;
                            // Reading stops at the first title element. A namePart counts only if
                            // it comes before any title, and it is added to MainEntry only when
                            // the record has no title at all.
                            bool foundTitle = false;
                            string firstCreator = "";

                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    if (reader.Name == "title" || reader.Name == "mods:title")
                                    {
                                        title.Add(reader.ReadString());
                                        foundTitle = true;
                                        break;
                                    }
                                    else if (string.IsNullOrEmpty(firstCreator))
                                    {
                                        if (reader.Name == "namePart" || reader.Name == "mods:namePart")
                                        {
                                            firstCreator = reader.ReadString();
                                        }
                                    }
                                }
                            }

                            if (!foundTitle)
                            {
                                if (!string.IsNullOrEmpty(firstCreator))
                                {
                                    MainEntry.Add(firstCreator);
                                }
                                // A record without a title still adds exactly one title entry,
                                // "Undefined".
                                title.Add("Undefined");
                            }
                        }
                        catch
                        {
                            // A parse failure returns false at once, keeping entries already added
                            // for earlier records and skipping all later ones.
                            return false;
                        }
                        break;
                    case "dc":
                        nsmgr = new XmlNamespaceManager(doc.NameTable);
                        nsmgr.AddNamespace("srw_dc", "info:srw/schema/1/dc-schema");
                        nsmgr.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
                        try
                        {
                            reader = new XmlTextReader((string)RecordSet[x], XmlNodeType.Document, null);
                            reader.XmlResolver = null;
                            bool foundTitle = false;
                            string firstCreator = "";

                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    // Substring match, so any element name containing "title",
                                    // e.g. "dc:title", ends the scan and supplies the title text.
                                    if (reader.Name.IndexOf("title") > -1)
                                    {
                                        title.Add(reader.ReadString());
                                        foundTitle = true;
                                        break;
                                    }
                                    else if (string.IsNullOrEmpty(firstCreator) && reader.Name.IndexOf("creator") > -1)
                                    {
                                        firstCreator = reader.ReadString();
                                    }
                                }
                            }

                            if (!foundTitle)
                            {
                                if (!string.IsNullOrEmpty(firstCreator))
                                {
                                    MainEntry.Add(firstCreator);
                                }
                                // As with MODS, a record without a title adds "Undefined" so it
                                // still has a title entry.
                                title.Add("Undefined");
                            }
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                        break;
                    case "marcxml":
                        XmlNodeList otherResults = null;
                        try
                        {
                            nsmgr = new XmlNamespaceManager(doc.NameTable);
                            // The shared doc is reloaded for each MARCXML record, replacing the
                            // previous record's content.
                            doc.LoadXml((string)RecordSet[x]);

                            // A "marc:" prefix anywhere in the record text selects the prefixed
                            // XPath. Here every 245 subfield a goes to title, and every subfield a
                            // of a tag beginning with "1" goes to MainEntry.
                            if (((string)RecordSet[x]).IndexOf("marc:") > - 1)
                            {
                                nsmgr.AddNamespace("marc", "http://www.loc.gov/MARC21/slim");

                                results = doc.SelectNodes("marc:record/marc:datafield[@tag='245']/marc:subfield[@code='a']", nsmgr);

                                if (results == null)
                                {
                                    nsmgr = new XmlNamespaceManager(doc.NameTable);
                                    nsmgr.AddNamespace("", "http://www.loc.gov/MARC21/slim");
                                    results = doc.SelectNodes("record/datafield[@tag='245']/subfield[@code='a']", nsmgr);
                                }

                                foreach (XmlNode strResItem in results)
                                {
                                    title.Add(strResItem.InnerText);
                                }

                                results = doc.SelectNodes("marc:record/marc:datafield[starts-with(@tag,'1')]/marc:subfield[@code='a']", nsmgr);

                                if (results == null)
                                {
                                    nsmgr = new XmlNamespaceManager(doc.NameTable);
                                    nsmgr.AddNamespace("", "http://www.loc.gov/MARC21/slim");
                                    results = doc.SelectNodes("record/datafield[starts-with(@tag,'1')]/subfield[@code='a']", nsmgr);
                                }

                                foreach (XmlNode strResItem in results)
                                {
                                    MainEntry.Add(strResItem.InnerText);
                                }
                            }
                            else
                            {
                                // For unprefixed records, the MARC namespace (compared lowercased)
                                // is bound to n1 for the XPath when it appears; otherwise the
                                // unprefixed paths match only elements with no namespace.
                                if (((string)RecordSet[x]).ToLower().IndexOf("www.loc.gov/marc21/slim") > - 1)
                                {

                                    nsmgr.AddNamespace("n1", "http://www.loc.gov/MARC21/slim");

                                    results = doc.SelectNodes("n1:record/n1:datafield[@tag='245']/n1:subfield[@code='a']", nsmgr);
                                    otherResults = doc.SelectNodes("n1:record/n1:datafield[starts-with(@tag,'1')]/n1:subfield[@code='a']", nsmgr);

                                }
                                else
                                {
                                    nsmgr.AddNamespace("", "http://www.loc.gov/MARC21/slim");
                                    results = doc.SelectNodes("record/datafield[@tag='245']/subfield[@code='a']", nsmgr);
                                    otherResults = doc.SelectNodes("record/datafield[starts-with(@tag,'1')]/subfield[@code='a']", nsmgr);
                                }
                                // Unlike the prefixed branch, only the first 245 subfield a and
                                // the first 1XX subfield a are kept, because of the break.
                                foreach (XmlNode strResItem in results)
                                {
                                    title.Add(strResItem.InnerText);
                                    break;
                                }
                                if (otherResults != null)
                                {
                                    foreach (XmlNode strResItem in otherResults)
                                    {
                                        MainEntry.Add(strResItem.InnerText);
                                        break;
                                    }
                                }
                            }
                            // When the last query stored in results matched nothing, "Undefined"
                            // is added as the title.
                            if (results.Count <= 0)
                                title.Add("Undefined");
                        }
                        catch
                        {
                            // As in the other cases, a failure returns false and abandons the
                            // remaining records.
                            return false;
                        }
                        break;
                }
            }
            // Returns true once every record has gone through the switch, even when the server
            // returned no records.
            return true;
        }

        /// <summary>
        /// Field and subfield tag pairs for five headings, written by IsMarc21's setter.
        /// </summary>
        internal struct MARCObject {
            internal FieldObject title;
            internal FieldObject personal_name;
            internal FieldObject corporate_name;
            internal FieldObject subject;
            internal FieldObject location_subject;
        }

        internal struct FieldObject {
            internal string field;
            internal string subfield;
        }

        public sru()
        {
            // Registers the code-pages encoding provider, which makes legacy code-page encodings
            // available through Encoding.GetEncoding on .NET Core and later.
            System.Text.Encoding.RegisterProvider(
            System.Text.CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Accept all certifications for - potential - https requests
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Has the RemoteCertificateValidationCallback signature and returns true for every
            // certificate, whatever sslPolicyErrors reports.
            return true;
        }

        //Version of the query that keeps requesting further pages until total records are collected
        public bool sruQuery_Ex(string sQuery, int intstart, int intMax, string sSchema, int total)
        {
            // Fetches one page and appends its records to RecordSet and its body to rawXML without
            // clearing either, so callers clear them first for a fresh search; it also sets no
            // proxy on the connection.
            var request_url = "";
            clsHTTPConnection objConnection = new clsHTTPConnection();

            XmlTextReader reader;
            // Stays "1" if the page holds no recordPosition element, and that value then drives
            // the paging check below.
            string position = "1";

            try
            {
                string stempxml = "";

                request_url = baseURL + "?operation=searchRetrieve&version=1.1&query=" + sQuery + "&recordSchema=" + sSchema + "&startRecord=" + intstart.ToString() + "&maximumRecords=" + intMax.ToString() + addedHTMLParams; ;

                //This version doesn't currently support proxies.  As a result, we won't bother testing against Set_Proxy
                var sTempXML = objConnection.GetUrlString(request_url, cUserAgent).Result;
                ReturnedStatusCode = sTempXML.StatusCode;
                ReturnedStatusDescription = sTempXML.RequestMessage;

                stempxml = sTempXML.Content.ReadAsStringAsync().Result;
                // rawXML grows with each page, so after several pages it holds several XML
                // documents joined end to end.
                prawXML += stempxml;
                reader = new XmlTextReader(stempxml, XmlNodeType.Document, null);
                reader.XmlResolver = null;

            }
            catch (WebException Webe)
            {
                ErrorMessage = Webe.Message + "\n\nUnable to connect to " + baseURL;
                ReturnedStatusDescription = ((HttpWebResponse)Webe.Response).StatusDescription;
                ReturnedStatusCode = ((HttpWebResponse)Webe.Response).StatusCode;
                return false;
            }
            catch (Exception e)
            {
                // Any failure returns false, but pages fetched by earlier calls in the chain stay
                // in RecordSet and rawXML.
                ErrorMessage = e.Message + "\n<br>Unable to connect to " + baseURL;
                return false;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.IndexOf("numberOfRecords") > - 1)
                    {
                        RetrievedRecords = reader.ReadString();
                    }
                    if (reader.Name.IndexOf("recordData") > - 1)
                    {
                        RecordSet.Add(reader.ReadInnerXml());
                    }
                    if (reader.Name.IndexOf("recordPosition") > - 1)
                    {
                        // Overwritten for each record, so after the loop it holds the position of
                        // the last record on this page.
                        position = reader.ReadString();
                    }
                }
            }

            // Example: total 50, server count 120, page ending at position 10. Both checks pass,
            // so the next call starts at 11 asking for 40; if that page ends at 50, 50 < 50 fails
            // and paging stops. Convert.ToInt32 throws on non-numeric text, and that exception
            // leaves the method because it is outside the try.
            if (System.Convert.ToInt32(position) < System.Convert.ToInt32(RetrievedRecords))
            {
                if (System.Convert.ToInt32(position) < total)
                {
                    // This call returns true after its own page whatever the recursive call
                    // returns; records from pages already read stay in RecordSet.
                    sruQuery_Ex(sQuery, System.Convert.ToInt32(position) + 1, total - System.Convert.ToInt32(position), sSchema, total);
                }
            }

            return true;
        }
    }
}
