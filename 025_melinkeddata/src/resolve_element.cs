using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace melinked_data
{
    /// <summary>
    /// Resolves a heading to the URI of its authority record through a vocabulary's known-label
    /// service: a HEAD request on base + label is redirected to the record, and the address it
    /// ends at is the URI. The base address of each service is a setting (LabelServices).
    /// </summary>
    public class resolve_element
    {
        public enum LinkResolverService
        {
            None, HeadingsFromWeb, WorldCatPersonalNames, LCNames, LCSubjects, LCGenreForms, LCChildrens, LCMedium
        }

        public string MARCEDIT_VERSION = "7.5";
        public IWebProxy PublicProxy = null;

        public static Dictionary<LinkResolverService, string> LabelServices = new Dictionary<LinkResolverService, string>
        {
            { LinkResolverService.HeadingsFromWeb, "https://id.loc.gov/authorities/subjects/label/" },
            { LinkResolverService.LCSubjects, "https://id.loc.gov/authorities/subjects/label/" },
            { LinkResolverService.WorldCatPersonalNames, "https://id.loc.gov/authorities/names/label/" },
            { LinkResolverService.LCNames, "https://id.loc.gov/authorities/names/label/" },
            { LinkResolverService.LCGenreForms, "https://id.loc.gov/authorities/genreForms/label/" },
            { LinkResolverService.LCChildrens, "https://id.loc.gov/authorities/childrensSubjects/label/" },
            { LinkResolverService.LCMedium, "https://id.loc.gov/authorities/performanceMediums/label/" },
        };

        /// <summary>
        /// Returns the URI, or "" when the service does not know the heading. metadata gets "X-URI"
        /// and "X-PrefLabel" (the names of the label service's answer headers).
        /// </summary>
        public string ResolveTerm(string term, LinkResolverService service, string index, ref Hashtable metadata,
            string user, string password, IWebProxy proxy)
        {
            string baseUri;
            if (string.IsNullOrWhiteSpace(term) || !LabelServices.TryGetValue(service, out baseUri))
                return "";
            try
            {
                clsHttpConnect http = new clsHttpConnect();
                http.PublicProxy = proxy ?? PublicProxy;
                Uri start = new Uri(baseUri + Uri.EscapeDataString(term.Trim()));
                var response = http.GetHeaders(start, clsHttpConnect.HTTPUSERAGENT).Result;
                Uri end = response.RequestMessage.RequestUri;
                if (!response.IsSuccessStatusCode || end == start)
                    return "";
                string uri = Regex.Replace(end.ToString(), @"\.(html|json|xml)$", "");
                if (metadata == null)
                    metadata = new Hashtable();
                metadata["X-URI"] = uri;
                metadata["X-PrefLabel"] = term.Trim();
                return uri;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The heading of a mnemonic field (from its indicators on: "10$aSmith, John,$d1900-")
        /// built from the listed subfields: names keep their inner punctuation, the end is trimmed.
        /// </summary>
        public string NormalizeNameEx(string field, string subfields, bool isName)
        {
            return Heading(field, subfields);
        }

        public string NormalizeSubjectEx(string field, string subfields, bool onlyFirst)
        {
            return Heading(field, onlyFirst ? "a" : subfields);
        }

        private static string Heading(string field, string subfields)
        {
            List<string> parts = new List<string>();
            foreach (string p in field.Split('$').Skip(1))
            {
                if (p.Length < 2 || subfields.IndexOf(p[0]) < 0)
                    continue;
                string v = p.Substring(1).Trim();
                // Subdivisions (v, x, y, z) join with "--", the rest with a space.
                if (parts.Count > 0 && "vxyz".IndexOf(p[0]) > -1)
                    parts.Add("--" + v.TrimEnd('.', ',', ' '));
                else
                    parts.Add((parts.Count > 0 ? " " : "") + v);
            }
            return string.Concat(parts).TrimEnd('.', ',', ' ', ':', ';', '/');
        }

        /// <summary>
        /// The text at a URI ("" on failure); accept, when given, is sent as the Accept header.
        /// </summary>
        public string ReadUri(string uri, string accept)
        {
            clsHttpConnect http = new clsHttpConnect();
            http.PublicProxy = PublicProxy;
            Dictionary<string, string> headers = string.IsNullOrEmpty(accept) ? null : new Dictionary<string, string> { { "Accept", accept } };
            return http.GetUrlString(uri, clsHttpConnect.HTTPUSERAGENT, headers).Result;
        }
    }
}
