// Stand-in for the library servers the macOS edition (026) calls, which can't be reached here. On
// 127.0.0.1 it serves the MARCXML records of records.xml (its data folder) as
//  - an SRU server (/sru, and WorldCat Search at /webservices/catalog/search/sru): CQL queries of
//    index=term clauses joined by and/or/not;
//  - an OAI-PMH repository (/oai): Identify, ListMetadataFormats, ListRecords (marc21, oai_dc; two
//    records a page with resumption tokens), GetRecord (oai:marcservices:<001>);
//  - a SPARQL endpoint (/sparql) over triples.ttl, answered by dotNetRdf;
//  - OCLC Classify (/classify2/Classify: class numbers from 082/050, FAST headings from 6xx $2 fast),
//    FAST (/fast/<id>/marc21.xml), the WorldCat Metadata API (/bib/data, /lbd/data: get and add
//    records; /ih/data: set, delete and list holdings);
//  - the ILS record services: Alma (/almaws/v1: bibs and holdings, any non-empty apikey), Koha
//    (/cgi-bin/koha/svc: authentication, new_bib, bib/<id>) and a local catalogue (/search, /records);
//  - any other path: a file of the data folder (the update notice, the rules files);
//  - and, on a second port, a Z39.50 server (Init, Search with type-1 RPN queries on the Bib-1 use
//    attributes title, author, subject, ISBN, ISSN, LCCN, local number, LC call number and any;
//    Present as MARC21 (UTF-8) or MARCXML).
// Records added or changed are kept in memory. A plain socket, since HttpListener fails under Mono
// once the code page provider is registered.
// Start: mono MarcServices.exe [port (8791)] [data folder (.)] [Z39.50 port (2100)]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using VDS.RDF;
using VDS.RDF.Parsing;
using VDS.RDF.Query;
using VDS.RDF.Query.Datasets;
using VDS.RDF.Writing;
using Zoom.Net;

namespace MarcServices
{
    public class Server
    {
        static readonly XNamespace Marc = "http://www.loc.gov/MARC21/slim";
        static readonly XNamespace Oai = "http://www.openarchives.org/OAI/2.0/";
        const int OaiPage = 2;

        readonly TcpListener m_Listener, m_Z3950;
        readonly string m_Root;
        readonly List<XElement> m_Records;
        readonly Dictionary<string, XElement> m_Holdings = new Dictionary<string, XElement>();
        readonly HashSet<string> m_WorldCatHoldings = new HashSet<string>();
        readonly object m_Lock = new object();
        int m_NextId = 900001;

        public string Address { get; }
        public int Z3950Port { get; }

        public Server(int port, string root, int z3950Port = 0)
        {
            m_Root = Path.GetFullPath(root);
            string recs = Path.Combine(m_Root, "records.xml");
            m_Records = File.Exists(recs) ? XDocument.Load(recs).Descendants(Marc + "record").ToList() : new List<XElement>();
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
            m_Z3950 = new TcpListener(IPAddress.Loopback, z3950Port);
            m_Z3950.Start();
            Z3950Port = ((IPEndPoint)m_Z3950.LocalEndpoint).Port;
            new Thread(ServeZ3950) { IsBackground = true }.Start();
        }

        public void Stop() { m_Listener.Stop(); m_Z3950.Stop(); }

        class Request
        {
            public string Method, Path, Accept = "", Cookie = "", ContentType = "", Body = "";
            public NameValueCollection Query = new NameValueCollection();
        }

        class Response
        {
            public string Status = "200 OK", Type = "text/xml; charset=utf-8", Extra = "";
            public byte[] Body = new byte[0];
            public Response Text(string s) { Body = Encoding.UTF8.GetBytes(s); return this; }
        }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_Listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => Handle(client)) { IsBackground = true }.Start();
            }
        }

        static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) > -1 && b != '\n') if (b != '\r') sb.Append((char)b);
            return b == -1 && sb.Length == 0 ? null : sb.ToString();
        }

        static void Parse(string s, NameValueCollection into)
        {
            foreach (string kv in (s ?? "").Split('&'))
            {
                if (kv.Length == 0) continue;
                int i = kv.IndexOf('=');
                string k = i < 0 ? kv : kv.Substring(0, i), v = i < 0 ? "" : kv.Substring(i + 1);
                into.Add(Uri.UnescapeDataString(k.Replace('+', ' ')), Uri.UnescapeDataString(v.Replace('+', ' ')));
            }
        }

        void Handle(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string[] line = (ReadLine(stream) ?? "").Split(' ');
                    if (line.Length < 2) return;
                    var req = new Request { Method = line[0] };
                    int length = 0;
                    string h;
                    while (!string.IsNullOrEmpty(h = ReadLine(stream)))
                    {
                        int c = h.IndexOf(':');
                        if (c < 0) continue;
                        string name = h.Substring(0, c).Trim().ToLowerInvariant(), value = h.Substring(c + 1).Trim();
                        if (name == "content-length") length = int.Parse(value);
                        else if (name == "accept") req.Accept = value;
                        else if (name == "cookie") req.Cookie = value;
                        else if (name == "content-type") req.ContentType = value;
                    }
                    byte[] body = new byte[length];
                    for (int r = 0; r < length;) { int n = stream.Read(body, r, length - r); if (n <= 0) break; r += n; }
                    req.Body = Encoding.UTF8.GetString(body);
                    string target = line[1];
                    int q = target.IndexOf('?');
                    req.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
                    if (q > -1) Parse(target.Substring(q + 1), req.Query);
                    if (req.ContentType.StartsWith("application/x-www-form-urlencoded")) Parse(req.Body, req.Query);
                    Response resp;
                    lock (m_Lock) resp = Route(req);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + resp.Status + "\r\nContent-Type: " + resp.Type + "\r\n" + resp.Extra + "Content-Length: " + resp.Body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    if (req.Method != "HEAD") stream.Write(resp.Body, 0, resp.Body.Length);
                }
                catch (Exception e) { Console.Error.WriteLine(e.Message); }
            }
        }

        Response Route(Request req)
        {
            string p = req.Path;
            if (p == "/sru" || p == "/webservices/catalog/search/sru") return Sru(req, p != "/sru");
            if (p == "/oai") return OaiPmh(req);
            if (p == "/sparql") return Sparql(req);
            if (p == "/classify2/Classify") return Classify(req);
            if (p.StartsWith("/fast/")) return Fast(p.Split('/')[2]);
            if (p.StartsWith("/bib/data") || p.StartsWith("/lbd/data")) return WorldCatRecords(req);
            if (p.StartsWith("/ih/data") || p == "/bib/holdinglibraries") return WorldCatHoldings(req);
            if (p.StartsWith("/almaws/v1/")) return Alma(req, p.Substring("/almaws/v1/".Length).TrimEnd('/').Split('/'));
            if (p.StartsWith("/cgi-bin/koha/svc/")) return Koha(req, p.Substring("/cgi-bin/koha/svc/".Length));
            if (p == "/search") return LocalSearch(req);
            if (p.StartsWith("/records/")) return LocalUpdate(req, p.Substring("/records/".Length));
            string file = Path.GetFullPath(Path.Combine(m_Root, p.TrimStart('/')));
            if (file.StartsWith(m_Root) && File.Exists(file))
                return new Response { Type = "text/plain", Body = File.ReadAllBytes(file) };
            return new Response { Status = "404 Not Found" }.Text("not found");
        }

        #region records
        static IEnumerable<XElement> Fields(XElement rec, string tagPattern)
        {
            return rec.Elements().Where(e => e.Attribute("tag") != null && Regex.IsMatch(e.Attribute("tag").Value, "^(" + tagPattern + ")$"));
        }

        static string Text(XElement rec, string tagPattern, string codes = null)
        {
            return string.Join(" ", Fields(rec, tagPattern).Select(f => f.Name.LocalName == "controlfield" ? f.Value
                : string.Join(" ", f.Elements(Marc + "subfield").Where(s => codes == null || codes.Contains((string)s.Attribute("code"))).Select(s => s.Value))));
        }

        static string Control(XElement rec) { return Text(rec, "001").Trim(); }

        XElement Find(string id) { return m_Records.FirstOrDefault(r => Control(r) == id); }

        static string Norm(string s) { return Regex.Replace((s ?? "").ToLowerInvariant(), @"[^\p{L}\p{N}]+", " ").Trim(); }

        /// <summary>The record text an index searches (CQL, bath, srw and Dublin Core names).</summary>
        static string IndexText(XElement rec, string index)
        {
            switch (index.ToLowerInvariant())
            {
                case "title": case "dc.title": case "bath.title": case "srw.ti": return Text(rec, "130|240|245|246");
                case "author": case "creator": case "dc.creator": case "bath.author": case "bath.name": case "srw.au": return Text(rec, "100|110|111|700|710|711");
                case "subject": case "dc.subject": case "bath.subject": case "srw.su": return Text(rec, "6..");
                case "isbn": case "bath.isbn": case "srw.bn": return Text(rec, "020");
                case "issn": case "bath.issn": case "srw.in": return Text(rec, "022");
                case "lccn": case "bath.lccn": case "srw.dn": return Text(rec, "010");
                case "identifier": case "dc.identifier": case "rec.id": case "srw.no": return Text(rec, "001|010|020|022|035");
                case "srw.lc": case "callnumber": return Text(rec, "050|090");
                default: return Text(rec, "...");
            }
        }

        static bool Clause(XElement rec, string clause)
        {
            var m = Regex.Match(clause.Trim(), @"^([\w.]+)\s*(==|=|\ball\b|\bany\b|\bexact\b|\badj\b)\s*(.*)$", RegexOptions.IgnoreCase);
            string index = m.Success ? m.Groups[1].Value : "", term = Norm(m.Success ? m.Groups[3].Value : clause);
            string text = " " + Norm(IndexText(rec, index)) + " ";
            var words = term.Split(' ').Where(w => w.Length > 0).ToArray();
            if (words.Length == 0) return false;
            if (m.Success && m.Groups[2].Value.ToLowerInvariant() == "any") return words.Any(w => text.Contains(" " + w + " "));
            return words.All(w => text.Contains(" " + w + " "));
        }

        /// <summary>Clauses joined by and/or/not (outside quotes), read from left to right.</summary>
        static bool Matches(XElement rec, string cql)
        {
            var parts = Regex.Split(cql, "\\s+(and|or|not)\\s+(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)", RegexOptions.IgnoreCase);
            bool result = Clause(rec, parts[0]);
            for (int i = 1; i + 1 < parts.Length; i += 2)
            {
                bool next = Clause(rec, parts[i + 1]);
                string op = parts[i].ToLowerInvariant();
                result = op == "and" ? result && next : op == "or" ? result || next : result && !next;
            }
            return result;
        }

        static XElement Copy(XElement rec) { return new XElement(rec); }

        /// <summary>A record as mnemonic (.mrk) text.</summary>
        static string Mnemonic(XElement rec)
        {
            var sb = new StringBuilder("=LDR  " + (string)rec.Element(Marc + "leader") + "\n");
            foreach (var f in rec.Elements().Where(e => e.Attribute("tag") != null))
            {
                string tag = f.Attribute("tag").Value;
                if (f.Name.LocalName == "controlfield") { sb.Append("=" + tag + "  " + f.Value.Replace(' ', '\\') + "\n"); continue; }
                string ind = ((string)f.Attribute("ind1") ?? " ") + ((string)f.Attribute("ind2") ?? " ");
                sb.Append("=" + tag + "  " + ind.Replace(' ', '\\') + string.Concat(f.Elements(Marc + "subfield").Select(s => "$" + (string)s.Attribute("code") + s.Value)) + "\n");
            }
            return sb.ToString();
        }

        /// <summary>A mnemonic record as MARCXML.</summary>
        static XElement FromMnemonic(string mrk)
        {
            var rec = new XElement(Marc + "record");
            foreach (string l in mrk.Replace("\r", "").Split('\n'))
            {
                if (l.Length < 6 || l[0] != '=') continue;
                string tag = l.Substring(1, 3), data = l.Substring(6);
                if (tag == "LDR") rec.Add(new XElement(Marc + "leader", data));
                else if (string.CompareOrdinal(tag, "010") < 0) rec.Add(new XElement(Marc + "controlfield", new XAttribute("tag", tag), data.Replace('\\', ' ')));
                else if (data.Length >= 2)
                    rec.Add(new XElement(Marc + "datafield", new XAttribute("tag", tag), new XAttribute("ind1", data[0] == '\\' ? ' ' : data[0]), new XAttribute("ind2", data[1] == '\\' ? ' ' : data[1]),
                        data.Substring(2).Split('$').Where(s => s.Length > 0).Select(s => new XElement(Marc + "subfield", new XAttribute("code", s.Substring(0, 1)), s.Substring(1)))));
            }
            return rec;
        }

        static XElement ParseRecord(string xml)
        {
            var doc = XElement.Parse(xml);
            return doc.DescendantsAndSelf(Marc + "record").FirstOrDefault() ?? doc.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "record");
        }

        static XElement InMarc(XElement e)
        {
            return new XElement(Marc + e.Name.LocalName, e.Attributes().Where(a => !a.IsNamespaceDeclaration), e.Nodes().Select(n => n is XElement c ? InMarc(c) : (object)n));
        }

        /// <summary>Stores a record under the 001 id, or under a new number when isNew.</summary>
        string Store(XElement rec, string id, bool isNew)
        {
            rec = InMarc(rec);
            if (isNew || string.IsNullOrEmpty(id)) id = (m_NextId++).ToString();
            Fields(rec, "001").Remove();
            var f001 = new XElement(Marc + "controlfield", new XAttribute("tag", "001"), id);
            var leader = rec.Element(Marc + "leader");
            if (leader != null) leader.AddAfterSelf(f001); else rec.AddFirst(f001);
            var old = Find(id);
            if (old != null) m_Records[m_Records.IndexOf(old)] = rec; else m_Records.Add(rec);
            return id;
        }
        #endregion

        #region SRU
        Response Sru(Request req, bool worldcat)
        {
            if (worldcat && string.IsNullOrEmpty(req.Query["wskey"]))
                return new Response { Status = "401 Unauthorized" }.Text(SruDiagnostic("3", "Authentication error: no wskey"));
            string query = req.Query["query"];
            if (string.IsNullOrWhiteSpace(query)) return new Response().Text(SruDiagnostic("7", "Mandatory parameter not supplied: query"));
            int start = Math.Max(1, int.TryParse(req.Query["startRecord"], out int s) ? s : 1);
            int max = int.TryParse(req.Query["maximumRecords"], out int m) ? m : 10;
            var hits = m_Records.Where(r => Matches(r, query)).ToList();
            XNamespace z = "http://www.loc.gov/zing/srw/";
            var records = new XElement(z + "records");
            int pos = start;
            foreach (var r in hits.Skip(start - 1).Take(max))
                records.Add(new XElement(z + "record", new XElement(z + "recordSchema", "info:srw/schema/1/marcxml-v1.1"), new XElement(z + "recordPacking", "xml"),
                    new XElement(z + "recordData", Copy(r)), new XElement(z + "recordPosition", pos++)));
            var doc = new XElement(z + "searchRetrieveResponse", new XElement(z + "version", req.Query["version"] ?? "1.1"), new XElement(z + "numberOfRecords", hits.Count), records);
            return new Response().Text(doc.ToString(SaveOptions.DisableFormatting));
        }

        static string SruDiagnostic(string code, string message)
        {
            return "<searchRetrieveResponse xmlns=\"http://www.loc.gov/zing/srw/\"><version>1.1</version><numberOfRecords>0</numberOfRecords><diagnostics><diagnostic xmlns=\"http://www.loc.gov/zing/srw/diagnostic/\"><uri>info:srw/diagnostic/1/" + code + "</uri><message>" + System.Security.SecurityElement.Escape(message) + "</message></diagnostic></diagnostics></searchRetrieveResponse>";
        }
        #endregion

        #region OAI-PMH
        static string Datestamp(XElement rec)
        {
            string d = Text(rec, "005").Trim();
            return d.Length >= 8 ? d.Substring(0, 4) + "-" + d.Substring(4, 2) + "-" + d.Substring(6, 2) : "2026-01-01";
        }

        XElement OaiRecord(XElement rec, string prefix)
        {
            XElement meta;
            if (prefix == "oai_dc")
            {
                XNamespace od = "http://www.openarchives.org/OAI/2.0/oai_dc/", dc = "http://purl.org/dc/elements/1.1/";
                meta = new XElement(od + "dc", new XAttribute(XNamespace.Xmlns + "oai_dc", od.NamespaceName), new XAttribute(XNamespace.Xmlns + "dc", dc.NamespaceName),
                    new XElement(dc + "title", Text(rec, "245", "ab").Trim()), Fields(rec, "100|110|700|710").Select(f => new XElement(dc + "creator", Text(new XElement("r", f), "...", "a").Trim())),
                    Fields(rec, "6..").Select(f => new XElement(dc + "subject", Text(new XElement("r", f), "...", "a").Trim())), new XElement(dc + "identifier", Control(rec)));
            }
            else meta = Copy(rec);
            return new XElement(Oai + "record", new XElement(Oai + "header", new XElement(Oai + "identifier", "oai:marcservices:" + Control(rec)), new XElement(Oai + "datestamp", Datestamp(rec))),
                new XElement(Oai + "metadata", meta));
        }

        Response OaiPmh(Request req)
        {
            string verb = req.Query["verb"] ?? "";
            var root = new XElement(Oai + "OAI-PMH", new XElement(Oai + "responseDate", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")),
                new XElement(Oai + "request", verb.Length > 0 ? new XAttribute("verb", verb) : null, Address + "/oai"));
            Func<string, string, Response> error = (code, text) => { root.Add(new XElement(Oai + "error", new XAttribute("code", code), text)); return new Response().Text(root.ToString()); };
            string prefix = req.Query["metadataPrefix"];
            switch (verb)
            {
                case "Identify":
                    root.Add(new XElement(Oai + "Identify", new XElement(Oai + "repositoryName", "MarcServices"), new XElement(Oai + "baseURL", Address + "/oai"),
                        new XElement(Oai + "protocolVersion", "2.0"), new XElement(Oai + "earliestDatestamp", "2000-01-01"), new XElement(Oai + "deletedRecord", "no"), new XElement(Oai + "granularity", "YYYY-MM-DD")));
                    break;
                case "ListMetadataFormats":
                    root.Add(new XElement(Oai + "ListMetadataFormats", new[] { "marc21", "oai_dc" }.Select(f => new XElement(Oai + "metadataFormat", new XElement(Oai + "metadataPrefix", f)))));
                    break;
                case "GetRecord":
                    if (prefix != "marc21" && prefix != "oai_dc") return error("cannotDisseminateFormat", "Unknown format " + prefix);
                    var rec = Find((req.Query["identifier"] ?? "").Replace("oai:marcservices:", ""));
                    if (rec == null) return error("idDoesNotExist", "No record " + req.Query["identifier"]);
                    root.Add(new XElement(Oai + "GetRecord", OaiRecord(rec, prefix)));
                    break;
                case "ListRecords":
                    string from = req.Query["from"], until = req.Query["until"], token = req.Query["resumptionToken"];
                    int offset = 0;
                    if (!string.IsNullOrEmpty(token))
                    {
                        string[] t = token.Split('|');
                        if (t.Length != 4 || !int.TryParse(t[3], out offset)) return error("badResumptionToken", "Unknown token");
                        prefix = t[0]; from = t[1]; until = t[2];
                    }
                    else if (!string.IsNullOrEmpty(req.Query["set"])) return error("noSetHierarchy", "This repository has no sets");
                    if (prefix != "marc21" && prefix != "oai_dc") return error("cannotDisseminateFormat", "Unknown format " + prefix);
                    var list = m_Records.Where(r => (string.IsNullOrEmpty(from) || string.CompareOrdinal(Datestamp(r), from) >= 0) && (string.IsNullOrEmpty(until) || string.CompareOrdinal(Datestamp(r), until) <= 0)).ToList();
                    if (list.Count == 0) return error("noRecordsMatch", "No records");
                    var lr = new XElement(Oai + "ListRecords", list.Skip(offset).Take(OaiPage).Select(r => OaiRecord(r, prefix)));
                    if (offset + OaiPage < list.Count || offset > 0)
                        lr.Add(new XElement(Oai + "resumptionToken", new XAttribute("completeListSize", list.Count), new XAttribute("cursor", offset),
                            offset + OaiPage < list.Count ? prefix + "|" + from + "|" + until + "|" + (offset + OaiPage) : ""));
                    root.Add(lr);
                    break;
                default:
                    return error("badVerb", "Illegal verb " + verb);
            }
            return new Response().Text(root.ToString());
        }
        #endregion

        #region SPARQL
        Response Sparql(Request req)
        {
            string query = req.ContentType.StartsWith("application/sparql-query") ? req.Body : req.Query["query"];
            if (string.IsNullOrWhiteSpace(query)) return new Response { Status = "400 Bad Request" }.Text("no query");
            var store = new TripleStore();
            var g = new Graph();
            string ttl = Path.Combine(m_Root, "triples.ttl");
            if (File.Exists(ttl)) FileLoader.Load(g, ttl);
            store.Add(g);
            object result;
            try { result = new LeviathanQueryProcessor(new InMemoryDataset(store, true)).ProcessQuery(new SparqlQueryParser().ParseFromString(query)); }
            catch (Exception e) { return new Response { Status = "400 Bad Request", Type = "text/plain" }.Text(e.Message); }
            var sw = new System.IO.StringWriter();
            var resp = new Response();
            if (result is SparqlResultSet rs)
            {
                if (req.Accept.Contains("json")) { new SparqlJsonWriter().Save(rs, sw); resp.Type = "application/sparql-results+json"; }
                else { new SparqlXmlWriter().Save(rs, sw); resp.Type = "application/sparql-results+xml"; }
            }
            else { new RdfXmlWriter().Save((IGraph)result, sw); resp.Type = "application/rdf+xml"; }
            return resp.Text(sw.ToString());
        }
        #endregion

        #region OCLC
        static string Digits(string s) { return Regex.Replace(s ?? "", "[^0-9Xx]", ""); }

        /// <summary>The record whose number of the kind (oclc, isbn, issn, lccn, stdnbr) is the given one.</summary>
        XElement ByNumber(string kind, string number)
        {
            string n = Digits(number);
            if (n.Length == 0) return null;
            string tags = kind == "oclc" ? "001|035" : kind == "isbn" ? "020" : kind == "issn" ? "022" : kind == "lccn" ? "010" : "020|022|024";
            return m_Records.FirstOrDefault(r => Fields(r, tags).Any(f => (f.Name.LocalName == "controlfield" ? new[] { f.Value } : f.Elements(Marc + "subfield").Select(s => s.Value))
                .Any(v => Digits(v.Split(' ')[0]).TrimStart('0') == n.TrimStart('0'))));
        }

        static IEnumerable<Tuple<string, XElement>> FastHeadings(XElement rec)
        {
            foreach (var f in Fields(rec, "6.."))
            {
                var subs = f.Elements(Marc + "subfield").ToList();
                if (!subs.Any(s => (string)s.Attribute("code") == "2" && s.Value == "fast")) continue;
                string id = subs.Where(s => (string)s.Attribute("code") == "0").Select(s => s.Value.Replace("(OCoLC)", "")).FirstOrDefault();
                if (id != null) yield return Tuple.Create(id, f);
            }
        }

        Response Classify(Request req)
        {
            XNamespace c = "http://classify.oclc.org";
            string kind = new[] { "oclc", "isbn", "issn", "lccn", "stdnbr" }.FirstOrDefault(k => req.Query[k] != null);
            var rec = kind == null ? null : ByNumber(kind, req.Query[kind]);
            if (rec == null) return new Response().Text(new XElement(c + "classify", new XElement(c + "response", new XAttribute("code", "102"))).ToString());
            Func<string, string, XElement> popular = (name, tag) =>
            {
                string v = Text(rec, tag, "a").Trim();
                return v.Length == 0 ? null : new XElement(c + name, new XElement(c + "mostPopular", new XAttribute("holdings", "1"), new XAttribute("nsfa", v), new XAttribute("sfa", v)));
            };
            var doc = new XElement(c + "classify", new XElement(c + "response", new XAttribute("code", "0")),
                new XElement(c + "work", new XAttribute("title", Text(rec, "245", "a").Trim()), new XAttribute("author", Text(rec, "100|110", "a").Trim()), Control(rec)),
                new XElement(c + "recommendations",
                    new XElement(c + "fast", new XElement(c + "headings", FastHeadings(rec).Select(t => new XElement(c + "heading", new XAttribute("ident", t.Item1), new XAttribute("src", "fast"), Text(new XElement("r", t.Item2), "...", "a").Trim())))),
                    popular("ddc", "082"), popular("lcc", "050|090")));
            return new Response().Text(doc.ToString());
        }

        /// <summary>The FAST authority record of a heading the records carry (150 topical, 151 geographic).</summary>
        Response Fast(string id)
        {
            var h = m_Records.SelectMany(FastHeadings).FirstOrDefault(t => t.Item1 == id);
            if (h == null) return new Response { Status = "404 Not Found" }.Text("not found");
            string tag = h.Item2.Attribute("tag").Value == "651" ? "151" : "150";
            var rec = new XElement(Marc + "record", new XElement(Marc + "leader", "00000nz  a2200000n  4500"), new XElement(Marc + "controlfield", new XAttribute("tag", "001"), id),
                new XElement(Marc + "datafield", new XAttribute("tag", tag), new XAttribute("ind1", " "), new XAttribute("ind2", "0"),
                    h.Item2.Elements(Marc + "subfield").Where(s => "avxyz".Contains((string)s.Attribute("code"))).Select(s => new XElement(s))));
            return new Response().Text(rec.ToString());
        }

        Response WorldCatRecords(Request req)
        {
            string[] parts = req.Path.Trim('/').Split('/');
            if (req.Method == "GET" && parts.Length > 2)
            {
                var rec = ByNumber("oclc", parts[2]);
                return rec == null ? new Response { Status = "404 Not Found" }.Text("<error><code>404</code><message>Record not found</message></error>") : new Response().Text(Copy(rec).ToString());
            }
            if (req.Method == "POST")
            {
                XElement rec;
                try { rec = ParseRecord(req.Body); }
                catch (Exception e) { return new Response { Status = "400 Bad Request" }.Text("<error><message>" + System.Security.SecurityElement.Escape(e.Message) + "</message></error>"); }
                string id = Store(rec, null, true);
                return new Response { Status = "201 Created" }.Text(Copy(Find(id)).ToString());
            }
            return new Response { Status = "405 Method Not Allowed" }.Text("");
        }

        Response WorldCatHoldings(Request req)
        {
            string oclc = Digits(req.Query["oclcNumber"]), inst = req.Query["instSymbol"] ?? "";
            if (req.Method == "GET")
            {
                var codes = m_Records.SelectMany(r => Fields(r, "852")).SelectMany(f => f.Elements(Marc + "subfield").Where(s => (string)s.Attribute("code") == "b")).Select(s => s.Value).Distinct();
                return new Response().Text(new XElement("holdingCodes", codes.Select(v => new XElement("holdingCode", v))).ToString());
            }
            if (oclc.Length == 0 || ByNumber("oclc", oclc) == null) return new Response { Status = "404 Not Found" }.Text("<error><message>Record not found</message></error>");
            if (req.Method == "DELETE") m_WorldCatHoldings.Remove(inst + "|" + oclc); else m_WorldCatHoldings.Add(inst + "|" + oclc);
            return new Response().Text("<holdings><oclcNumber>" + oclc + "</oclcNumber><instSymbol>" + System.Security.SecurityElement.Escape(inst) + "</instSymbol><held>" + (req.Method != "DELETE").ToString().ToLower() + "</held></holdings>");
        }
        #endregion

        #region ILS
        Response Alma(Request req, string[] p)
        {
            if (string.IsNullOrEmpty(req.Query["apikey"])) return new Response { Status = "401 Unauthorized" }.Text("<web_service_result><errorsExist>true</errorsExist><errorList><error><errorMessage>API-key not defined</errorMessage></error></errorList></web_service_result>");
            Func<string, Response> notFound = id => new Response { Status = "400 Bad Request" }.Text("<web_service_result><errorsExist>true</errorsExist><errorList><error><errorMessage>Record " + id + " not found</errorMessage></error></errorList></web_service_result>");
            if (p[0] == "conf") return new Response().Text("<test>ok</test>");
            if (p[0] != "bibs") return notFound(string.Join("/", p));
            if (p.Length == 1 && req.Method == "POST")
            {
                string id = Store(ParseRecord(req.Body), null, true);
                return new Response().Text(new XElement("bib", new XElement("mms_id", id), Copy(Find(id))).ToString());
            }
            if (p.Length < 2 || Find(p[1]) == null) return notFound(p.Length > 1 ? p[1] : "");
            if (p.Length == 2)
            {
                if (req.Method == "PUT") Store(ParseRecord(req.Body), p[1], false);
                return new Response().Text(new XElement("bib", new XElement("mms_id", p[1]), Copy(Find(p[1]))).ToString());
            }
            var holdings = m_Holdings.Where(kv => Text(kv.Value, "004").Trim() == p[1]).ToList();
            if (p.Length == 3)
            {
                if (req.Method == "POST")
                {
                    var h = ParseRecord(req.Body);
                    string hid = (m_NextId++).ToString();
                    m_Holdings[hid] = h;
                    return new Response().Text(new XElement("holding", new XElement("holding_id", hid), h).ToString());
                }
                return new Response().Text(new XElement("holdings", new XAttribute("total_record_count", holdings.Count), holdings.Select(kv => new XElement("holding", new XElement("holding_id", kv.Key)))).ToString());
            }
            if (!m_Holdings.ContainsKey(p[3])) return notFound(p[3]);
            if (req.Method == "PUT") m_Holdings[p[3]] = ParseRecord(req.Body);
            return new Response().Text(new XElement("holding", new XElement("holding_id", p[3]), m_Holdings[p[3]]).ToString());
        }

        Response Koha(Request req, string p)
        {
            if (p == "authentication")
            {
                bool ok = !string.IsNullOrEmpty(req.Query["userid"]) && !string.IsNullOrEmpty(req.Query["password"]);
                return new Response { Extra = ok ? "Set-Cookie: CGISESSID=" + Guid.NewGuid().ToString("N") + "; path=/\r\n" : "" }.Text("<response><status>" + (ok ? "ok" : "failed") + "</status></response>");
            }
            if (!req.Cookie.Contains("CGISESSID=")) return new Response { Status = "403 Forbidden" }.Text("<response><status>failed</status><error>not authenticated</error></response>");
            string id = p.StartsWith("bib/") ? p.Substring(4) : null;
            if (p == "new_bib" || (id != null && req.Method == "POST"))
            {
                if (id != null && Find(id) == null) return new Response { Status = "404 Not Found" }.Text("<response><status>failed</status></response>");
                id = Store(ParseRecord(req.Body), id, id == null);
                return new Response().Text("<response><status>ok</status><biblionumber>" + id + "</biblionumber>" + Copy(Find(id)) + "</response>");
            }
            var rec = id == null ? null : Find(id);
            return rec == null ? new Response { Status = "404 Not Found" }.Text("<response><status>failed</status></response>") : new Response().Text(Copy(rec).ToString());
        }

        /// <summary>Records found by title (0), author (1), ISBN/ISSN (2) or keyword (3), as mnemonic text.</summary>
        Response LocalSearch(Request req)
        {
            string[] indexes = { "title", "author", "isbn", "keyword" };
            int.TryParse(req.Query["index"], out int i);
            string index = indexes[Math.Max(0, Math.Min(3, i))];
            var hits = m_Records.Where(r => Clause(r, index + "=" + (req.Query["q"] ?? "")) || (index == "isbn" && Clause(r, "issn=" + req.Query["q"])));
            return new Response { Type = "text/plain; charset=utf-8" }.Text(string.Join("\n", hits.Select(Mnemonic)));
        }

        Response LocalUpdate(Request req, string control)
        {
            var rec = FromMnemonic(req.Body);
            if (control.Length > 0 && Fields(rec, "901").FirstOrDefault() == null)
                rec.Add(new XElement(Marc + "datafield", new XAttribute("tag", "901"), new XAttribute("ind1", " "), new XAttribute("ind2", " "), new XElement(Marc + "subfield", new XAttribute("code", "a"), control)));
            var old = control.Length == 0 ? null : m_Records.FirstOrDefault(r => Text(r, "901", "a").Trim() == control);
            if (old != null) m_Records[m_Records.IndexOf(old)] = rec; else m_Records.Add(rec);
            return new Response { Type = "text/plain" }.Text("ok");
        }
        #endregion

        #region Z39.50
        void ServeZ3950()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_Z3950.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => Z3950Session(client)) { IsBackground = true }.Start();
            }
        }

        void Z3950Session(TcpClient client)
        {
            var sets = new Dictionary<string, List<XElement>>();
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    Ber pdu;
                    while ((pdu = Ber.Read(stream)) != null)
                    {
                        Ber answer;
                        lock (m_Lock) answer = Z3950(pdu, sets);
                        if (answer == null) return;
                        byte[] b = answer.Encode();
                        stream.Write(b, 0, b.Length);
                    }
                }
                catch (Exception e) { Console.Error.WriteLine(e.Message); }
            }
        }

        static Ber Diagnostic(int condition, string addinfo)
        {
            return Ber.Con(Ber.Context, 130, Ber.Oid("1.2.840.10003.4.1"), Ber.Int(2, condition, Ber.Universal), Ber.Prim(Ber.Universal, 26, Encoding.UTF8.GetBytes(addinfo)));
        }

        /// <summary>The answer to one Z39.50 request; null closes the association.</summary>
        Ber Z3950(Ber pdu, Dictionary<string, List<XElement>> sets)
        {
            const string usmarc = "1.2.840.10003.5.10", xml = "1.2.840.10003.5.109.10";
            switch (pdu.Tag)
            {
                case 20:
                    return Ber.Con(Ber.Context, 21, Ber.Bits(3, 3, 0, 1, 2), Ber.Bits(4, 16, 0, 1), Ber.Int(5, 1048576), Ber.Int(6, 1048576), Ber.Bool(12, true),
                        Ber.Str(110, "MarcServices"), Ber.Str(111, "MarcServices Z39.50 stand-in"), Ber.Str(112, "1.0"));
                case 22:
                    List<XElement> hits;
                    try { hits = Rpn(pdu[21].Children[0].Children[1]).ToList(); }
                    catch (FormatException e) { return Ber.Con(Ber.Context, 23, Ber.Int(23, 0), Ber.Int(24, 0), Ber.Int(25, 0), Ber.Bool(22, false), Diagnostic(114, e.Message)); }
                    sets[pdu[17]?.AsString() ?? "default"] = hits;
                    return Ber.Con(Ber.Context, 23, Ber.Int(23, hits.Count), Ber.Int(24, 0), Ber.Int(25, 1), Ber.Bool(22, true));
                case 24:
                    if (!sets.TryGetValue(pdu[31]?.AsString() ?? "", out var set))
                        return Ber.Con(Ber.Context, 25, Ber.Int(24, 0), Ber.Int(25, 0), Ber.Int(27, 5), Diagnostic(30, "no result set " + pdu[31]?.AsString()));
                    int start = (int)(pdu[30]?.AsInt() ?? 1), n = (int)(pdu[29]?.AsInt() ?? 1);
                    string oid = pdu[104]?.AsOid() == xml ? xml : usmarc;
                    var recs = set.Skip(start - 1).Take(n).Select(r => Ber.Con(Ber.Universal, 16, Ber.Str(0, "Default"), Ber.Con(Ber.Context, 1, Ber.Con(Ber.Context, 1,
                        Ber.Con(Ber.Universal, 8, Ber.Oid(oid), Ber.Prim(Ber.Context, 1, oid == xml ? Encoding.UTF8.GetBytes(Copy(r).ToString()) : Iso2709(r))))))).ToArray();
                    return Ber.Con(Ber.Context, 25, Ber.Int(24, recs.Length), Ber.Int(25, start + recs.Length), Ber.Int(27, 0), Ber.Con(Ber.Context, 28, recs));
                default:
                    return null;
            }
        }

        /// <summary>The records a type-1 RPN structure finds (Bib-1 use attributes, and/or/and-not).</summary>
        IEnumerable<XElement> Rpn(Ber s)
        {
            if (s.Tag == 1)
            {
                var a = Rpn(s.Children[0]).ToList();
                var b = Rpn(s.Children[1]).ToList();
                int op = s.Children[2].Children[0].Tag;
                return op == 0 ? a.Intersect(b) : op == 1 ? a.Union(b) : a.Except(b);
            }
            var apt = s.Children[0];
            if (apt.Tag != 102) throw new FormatException("Unsupported operand");
            int use = (int)((apt[44]?.Children ?? new List<Ber>()).Where(x => x[120]?.AsInt() == 1).Select(x => x[121]?.AsInt()).FirstOrDefault() ?? 1016);
            var indexes = new Dictionary<int, string> { { 4, "title" }, { 1003, "author" }, { 1, "author" }, { 21, "subject" }, { 7, "isbn" }, { 8, "issn" }, { 9, "lccn" }, { 12, "identifier" }, { 16, "callnumber" }, { 1016, "keyword" }, { 1017, "keyword" } };
            if (!indexes.TryGetValue(use, out string index)) throw new FormatException("Unsupported use attribute " + use);
            string term = apt[45]?.AsString() ?? "";
            return m_Records.Where(r => Clause(r, index + "=" + term));
        }

        /// <summary>A record as MARC21 (ISO 2709, UTF-8).</summary>
        static byte[] Iso2709(XElement rec)
        {
            var dir = new StringBuilder();
            var data = new List<byte>();
            foreach (var f in rec.Elements().Where(e => e.Attribute("tag") != null))
            {
                string body = f.Name.LocalName == "controlfield" ? f.Value
                    : (string)f.Attribute("ind1") + (string)f.Attribute("ind2") + string.Concat(f.Elements(Marc + "subfield").Select(x => "\x1F" + (string)x.Attribute("code") + x.Value));
                byte[] b = Encoding.UTF8.GetBytes(body + "\x1E");
                dir.Append(f.Attribute("tag").Value + b.Length.ToString("D4") + data.Count.ToString("D5"));
                data.AddRange(b);
            }
            byte[] d = Encoding.ASCII.GetBytes(dir + "\x1E");
            int baseAddress = 24 + d.Length, length = baseAddress + data.Count + 1;
            string leader = ((string)rec.Element(Marc + "leader") ?? "").PadRight(24).Substring(0, 24);
            leader = length.ToString("D5") + leader.Substring(5, 4) + "a22" + baseAddress.ToString("D5") + leader.Substring(17);
            return Encoding.ASCII.GetBytes(leader).Concat(d).Concat(data).Concat(new byte[] { 0x1D }).ToArray();
        }
        #endregion

        /// <summary>The record with this 001 as mnemonic text, or null (for a caller that runs the stand-in in its process).</summary>
        public string Record(string id) { lock (m_Lock) { var r = Find(id); return r == null ? null : Mnemonic(r); } }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8791;
            string root = args.Length > 1 ? args[1] : ".";
            Server s = new Server(port, root, args.Length > 2 ? int.Parse(args[2]) : 2100);
            Console.WriteLine("Serving SRU (/sru), OAI-PMH (/oai), SPARQL (/sparql), OCLC and ILS services from " + Path.GetFullPath(root) + " at " + s.Address + ", Z39.50 on 127.0.0.1:" + s.Z3950Port + " (Enter stops).");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            s.Stop();
        }
    }
}
