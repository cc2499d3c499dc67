/*
 * Runs SPARQL queries against graphs loaded from local files or against remote endpoints, and
 * returns a tuple of serialized results, success flag, raw HTTP body and format.
 * LoadLocalTripleStore parses a file into a dotNetRDF Graph cached by file name, and SqarqlRequest
 * sends file URIs to ResolveLocalFile, which looks that cache up by the URI's local path, so a
 * file must be loaded first under the same path string. Remote URIs go to ResolveEndpoint, which
 * serializes results through a temp file and, when that yields nothing or throws, refetches the
 * query over HTTP with clsHttpConnect. Most failures are recorded in LastError instead of being
 * thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using VDS.RDF.Parsing;
using VDS.RDF;
using VDS.RDF.Query;
using VDS.RDF.Writing;

namespace melinked_data
{
    public class sparql
    {
        /// <summary>
        /// The numeric values start at -1 for none; SqarqlRequest keeps only json and xml for
        /// remote endpoints and turns any other format into xml there.
        /// </summary>
        public enum RESULT_FORMATS : int
        {
            none = -1, json = 0, turtle = 1, rdfxml = 2, ntriple = 3, csv = 4, xml = 5
        }

        /// <summary>
        /// Holds text of caught exceptions; some paths replace it and ResolveEndpoint's fallback
        /// appends a trace to it, so callers wanting one request's errors should clear it first.
        /// </summary>
        public string LastError
        {
            get { return _pError; }
            set { _pError = value; }
        }

        private string _pError = "";
        /// <summary>
        /// Keys are file name strings exactly as passed to LoadLocalTripleStore and values are
        /// IGraph. ResolveLocalFile looks up by Uri.LocalPath, so both strings must match exactly
        /// for a query to find its graph.
        /// </summary>
        private Hashtable _pLoadedTripleStores = new Hashtable();

        public sparql()
        {
            // Registers the code-page encodings with .NET; registration is process-wide, so
            // repeating it for each instance changes nothing further.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Returns 0 both for a file that was never loaded and for a loaded graph with no triples.
        /// </summary>
        public int TripleCount(string sfilename)
        {
            if (_pLoadedTripleStores.ContainsKey(sfilename))
            {
                IGraph g = (IGraph)_pLoadedTripleStores[sfilename];
                return g.Triples.Count;
            }
            return 0;
        }

        /// <summary>
        /// The file is parsed before the cache is touched, so a parse failure leaves any graph
        /// cached earlier under this name in place and returns false with LastError set; a
        /// successful reload replaces it.
        /// </summary>
        public bool LoadLocalTripleStore(string sfilename)
        {
            try
            {
                IGraph g = new Graph();
                g.LoadFromFile(sfilename);
                if (!_pLoadedTripleStores.ContainsKey(sfilename))
                {
                    _pLoadedTripleStores.Add(sfilename, g);
                } else
                {
                    _pLoadedTripleStores[sfilename] = g;
                }
                
                return true;
            } catch (Exception ex)
            {
                LastError = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Returns the default tuple (empty text, false, empty raw, none) when the local branch
        /// throws. Item1 holds serialized results and Item3 a raw HTTP body, and only one of them
        /// is normally filled.
        /// </summary>
        public Tuple<string, bool, string, RESULT_FORMATS> SqarqlRequest(Uri uri, string query, RESULT_FORMATS f)
        {
            // GetTempFileName creates an empty file that the result writers save into; its text is
            // read back and each branch deletes it once the query is done.
            string _localtmp = Path.GetTempFileName();

            Tuple<string, bool, string, RESULT_FORMATS> response = new Tuple<string, bool, string, RESULT_FORMATS>("", false, "", RESULT_FORMATS.none);
            if (!uri.IsFile)
            {
                SparqlRemoteEndpoint endpoint = null;
                try
                {
                    endpoint = new SparqlRemoteEndpoint(uri);
                    // Only the two SPARQL results types are requested. Example: f = csv on an http
                    // URI is rewritten to xml, so Item1 comes back as SPARQL XML, not CSV.
                    if (f == RESULT_FORMATS.xml)
                    {
                        endpoint.ResultsAcceptHeader = "application/sparql-results+xml";
                    }
                    else if (f == RESULT_FORMATS.json)
                    {
                        endpoint.ResultsAcceptHeader = "application/sparql-results+json";
                    }
                    else
                    {
                        f = RESULT_FORMATS.xml;
                        endpoint.ResultsAcceptHeader = "application/sparql-results+xml";
                    }
                    response = ResolveEndpoint(endpoint, query, f, _localtmp);
                    DeleteFile(_localtmp);
                }
                catch (Exception ex)
                {
                    // The catch repeats the header choice and calls ResolveEndpoint once more with
                    // the same endpoint; if that retry throws too, the first exception's text goes
                    // to LastError and the default tuple is returned.
                    if (f == RESULT_FORMATS.xml)
                    {
                        endpoint.ResultsAcceptHeader = "application/sparql-results+xml";
                    }
                    else if (f == RESULT_FORMATS.json)
                    {
                        endpoint.ResultsAcceptHeader = "application/sparql-results+json";
                    }
                    else
                    {
                        f = RESULT_FORMATS.xml;
                        endpoint.ResultsAcceptHeader = "application/sparql-results+xml";
                    }
                    try
                    {
                        response = ResolveEndpoint(endpoint, query, f, _localtmp);
                    }
                    catch
                    {
                        LastError = ex.ToString();
                        DeleteFile(_localtmp);
                        return response;
                    }
                    DeleteFile(_localtmp);
                    return response;
                }
            }
            else
            {
                //Resolve as local file
                try
                {
                    // Passes the URI's LocalPath as the cache key, and f unchanged, unlike the
                    // remote branch.
                    response = ResolveLocalFile(uri.LocalPath, query, f, _localtmp);
                    DeleteFile(_localtmp);
                }catch 
                {
                    DeleteFile(_localtmp);
                    return response;
                }
            }
            return response;
        }


        /// <summary>
        /// Runs the query on the cached graph, saves the result set with the writer matching f into
        /// the temp file and reads it back as Item1. Formats with no case here (turtle, ntriple,
        /// none) leave Item1 empty, and a missing cache entry leaves every field at its default.
        /// </summary>
        private Tuple<string, bool, string, RESULT_FORMATS> ResolveLocalFile(string uri, string query, RESULT_FORMATS f, string _localtmp)
        {
            string resp = "";
            string raw = "";
            bool success = false;
            RESULT_FORMATS RESULT_FORMAT = RESULT_FORMATS.none;
            if (_pLoadedTripleStores.ContainsKey(uri))
            {
                try
                {
                    // ExecuteQuery returns a graph, not a result set, for CONSTRUCT or DESCRIBE
                    // queries, so this cast throws for them; the catch below only records
                    // LastError.
                    SparqlResultSet results = (SparqlResultSet)((IGraph)_pLoadedTripleStores[uri]).ExecuteQuery(query);
                    switch (f)
                    {
                        case RESULT_FORMATS.json:
                            SparqlJsonWriter jwriter = new SparqlJsonWriter();
                            jwriter.Save(results, _localtmp);
                            resp = File.ReadAllText(_localtmp);
                            break;
                        case RESULT_FORMATS.csv:
                            SparqlCsvWriter cwriter = new SparqlCsvWriter();
                            cwriter.Save(results, _localtmp);
                            resp = File.ReadAllText(_localtmp);
                            break;
                        case RESULT_FORMATS.rdfxml:
                            SparqlRdfWriter rwriter = new SparqlRdfWriter();
                            rwriter.Save(results, _localtmp);
                            resp = File.ReadAllText(_localtmp);
                            break;
                        case RESULT_FORMATS.xml:
                            SparqlXmlWriter xwriter = new SparqlXmlWriter();
                            xwriter.Save(results, _localtmp);
                            resp = File.ReadAllText(_localtmp);
                            break;
                    }
                } catch (Exception ex)
                {
                    LastError = ex.ToString();
                }
            }
              
            return new Tuple<string, bool, string, RESULT_FORMATS>(resp, success, raw, RESULT_FORMAT);
        }

        /// <summary>
        /// First asks dotNetRDF for a result set and serializes it as ResolveLocalFile does. If
        /// that gives empty text, or the query throws, it sends a plain GET with the query in the
        /// query string and puts the body in Item3, setting Item2 to true and Item4 to the format
        /// asked for; callers should read Item1 first, then Item3.
        /// </summary>
        private Tuple<string, bool, string, RESULT_FORMATS> ResolveEndpoint(SparqlRemoteEndpoint endpoint, string query, RESULT_FORMATS f, string _localtmp)
        {
            string resp = "";
            string raw = "";
            bool success = false;
            RESULT_FORMATS RESULT_FORMAT = RESULT_FORMATS.none;
            try
            {
                // Make a SPARQL Query against the endpoint
                SparqlResultSet results = endpoint.QueryWithResultSet(query);

                switch (f)
                {
                    case RESULT_FORMATS.json:
                        SparqlJsonWriter jwriter = new SparqlJsonWriter();
                        jwriter.Save(results, _localtmp);
                        resp = File.ReadAllText(_localtmp);
                        break;
                    case RESULT_FORMATS.csv:
                        SparqlCsvWriter cwriter = new SparqlCsvWriter();
                        cwriter.Save(results, _localtmp);
                        resp = File.ReadAllText(_localtmp);
                        break;
                    case RESULT_FORMATS.rdfxml:
                        SparqlRdfWriter rwriter = new SparqlRdfWriter();
                        rwriter.Save(results, _localtmp);
                        resp = File.ReadAllText(_localtmp);
                        break;
                    case RESULT_FORMATS.xml:
                        SparqlXmlWriter xwriter = new SparqlXmlWriter();
                        xwriter.Save(results, _localtmp);
                        resp = File.ReadAllText(_localtmp);
                        break;
                }
                // Empty text means the writer produced nothing or f had no case above; a failure
                // of the HTTP request that follows resets all four fields to their defaults.
                if (string.IsNullOrEmpty(resp))
                {
                    try
                    {
                        clsHttpConnect clsHttpConnect = new clsHttpConnect();
                        System.Collections.Generic.Dictionary<string, string> httpHeaders = new System.Collections.Generic.Dictionary<string, string>();
                        // Maps f to an Accept header and records it as Item4; json and any format
                        // not listed both request JSON.
                        switch (f)
                        {
                            case RESULT_FORMATS.xml:
                                httpHeaders.Add("Accept", "application/sparql-result+xml");
                                RESULT_FORMAT = RESULT_FORMATS.xml;
                                break;
                            case RESULT_FORMATS.csv:
                                httpHeaders.Add("Accept", "text/csv");
                                RESULT_FORMAT = RESULT_FORMATS.csv;
                                break;
                            case RESULT_FORMATS.turtle:
                                httpHeaders.Add("Accept", "text/turtle");
                                RESULT_FORMAT = RESULT_FORMATS.turtle;
                                break;
                            case RESULT_FORMATS.json:
                            default:
                                RESULT_FORMAT = RESULT_FORMATS.json;
                                httpHeaders.Add("Accept", "application/sparql-result+json");
                                break;
                        }
                        // The query is percent-escaped with Uri.EscapeDataString and appended
                        // after "?query="; .Result blocks until the request finishes.
                        raw = clsHttpConnect.GetUrlString(endpoint.Uri.OriginalString + "?query=" + Uri.EscapeDataString(query), "MarcEdit 7.5", httpHeaders).Result;
                        success = true;
                    }
                    catch
                    {
                        resp = "";
                        raw = "";
                        success = false;
                        RESULT_FORMAT = RESULT_FORMATS.none;
                    }

                }
            }
            catch (Exception ex)
            {
                // Replaces any earlier LastError; the steps below append to it, so after this path
                // it holds the whole fallback trace.
                LastError = "capture error\n" + ex.ToString();
                //There was a problem reading the data...returning as plain text
                try
                {
                    clsHttpConnect clsHttpConnect = new clsHttpConnect();
                    System.Collections.Generic.Dictionary<string, string> httpHeaders = new System.Collections.Generic.Dictionary<string, string>();
                    switch (f)
                    {
                        case RESULT_FORMATS.xml:
                            httpHeaders.Add("Accept", "application/sparql-result+xml");
                            RESULT_FORMAT = RESULT_FORMATS.xml;
                            break;
                        case RESULT_FORMATS.csv:
                            httpHeaders.Add("Accept", "text/csv");
                            RESULT_FORMAT = RESULT_FORMATS.csv;
                            break;
                        case RESULT_FORMATS.turtle:
                            httpHeaders.Add("Accept", "text/turtle");
                            RESULT_FORMAT = RESULT_FORMATS.turtle;
                            break;
                        case RESULT_FORMATS.json:
                        default:
                            RESULT_FORMAT = RESULT_FORMATS.json;
                            httpHeaders.Add("Accept", "application/sparql-result+json");
                            break;
                    }
                    // Picks the separator so an endpoint URI that already carries a query string
                    // gets "&query=" instead of a second "?". Example: a path ending in
                    // sparql?graph=g becomes sparql?graph=g&query=...
                    string normalizeEncoding = "?";
                    if (endpoint.Uri.OriginalString.IndexOf("?") > -1)
                    {
                        normalizeEncoding = "&";
                    }

                    raw = clsHttpConnect.GetUrlString(endpoint.Uri.OriginalString + normalizeEncoding + "query=" + Uri.EscapeDataString(query), "MarcEdit 7.5", httpHeaders).Result;
                    LastError = LastError + "done fallback: " + raw.Length.ToString() + "URL: " + endpoint.Uri.OriginalString + "?query=" + Uri.EscapeDataString(query) + "\n" + clsHttpConnect.connection_error + "\n";

                    // An empty body leads to one more request with the generic application/xml or
                    // application/json Accept types; csv and turtle reach the default branch here,
                    // so this retry asks for JSON and sets Item4 to json.
                    if (raw.Length == 0)
                    {
                        //try again using a plain XML or JSON Accept Header
                        clsHttpConnect = new clsHttpConnect();
                        httpHeaders = new System.Collections.Generic.Dictionary<string, string>();
                        switch (f)
                        {
                            case RESULT_FORMATS.xml:
                                httpHeaders.Add("Accept", "application/xml");
                                RESULT_FORMAT = RESULT_FORMATS.xml;
                                break;
                            case RESULT_FORMATS.json:
                            default:
                                RESULT_FORMAT = RESULT_FORMATS.json;
                                httpHeaders.Add("Accept", "application/json");
                                break;
                        }

                        raw = clsHttpConnect.GetUrlString(endpoint.Uri.OriginalString + normalizeEncoding + "query=" + Uri.EscapeDataString(query), "MarcEdit 7.5", httpHeaders).Result;
                        LastError = LastError + "done fallback2: " + raw.Length.ToString() + "\nURL: " + endpoint.Uri.OriginalString + "?query=" + Uri.EscapeDataString(query) + "\n" + clsHttpConnect.connection_error + "\n";

                    }
                    // Set whenever no exception escaped, even if both requests returned an empty
                    // body, so callers should also check the length of Item3.
                    success = true;
                }
                catch (Exception eexc)
                {
                    LastError = LastError + "lasterror2\n" + eexc?.ToString();
                    resp = "";
                    raw = "";
                    success = false;
                    RESULT_FORMAT = RESULT_FORMATS.none;
                }
            }
            return new Tuple<string, bool, string, RESULT_FORMATS>(resp, success, raw, RESULT_FORMAT);
        }

        /// <summary>
        /// Swallows delete errors, such as a file still held open, so cleanup never turns a
        /// finished query into a failure.
        /// </summary>
        private void DeleteFile(string s)
        {
            if (File.Exists(s))
            {
                try
                {
                    File.Delete(s);
                }
                catch { }
            }
        }

    }
}
