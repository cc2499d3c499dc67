using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace oclc_api
{
	/// <summary>HTTP calls the OCLC clients share; the last answer's status or error is kept.</summary>
	public abstract class oclc_api_base
	{
		public IWebProxy SetProxy { get; set; }
		public string LastError { get; set; } = "";
		public string LastResponseCode { get; set; } = "";

		/// <summary>The address on the oclc_host setting (integrations.xml, services) when one is set.</summary>
		protected static string OnHost(string url) { return new Mac_MarcEdit.helpers().ServiceHost("oclc_host", url); }

		protected string Get(string url, string authorization = null, string accept = null)
		{
			LastError = "";
			try
			{
				var req = (HttpWebRequest)WebRequest.Create(OnHost(url));
				if (SetProxy != null) req.Proxy = SetProxy;
				if (authorization != null) req.Headers[HttpRequestHeader.Authorization] = authorization;
				if (accept != null) req.Accept = accept;
				using (var resp = (HttpWebResponse)req.GetResponse())
				using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
				{
					LastResponseCode = ((int)resp.StatusCode).ToString();
					return sr.ReadToEnd();
				}
			}
			catch (WebException e)
			{
				LastError = e.Message;
				LastResponseCode = e.Message;
				if (e.Response != null)
					using (var sr = new StreamReader(e.Response.GetResponseStream())) LastResponseCode = sr.ReadToEnd();
				return null;
			}
			catch (Exception e) { LastError = e.Message; return null; }
		}
	}

	/// <summary>The Classify service: the most popular class number of a work, and its FAST headings.</summary>
	public class oclc_api_classify : oclc_api_base
	{
		public enum Class_Type { DDC, LCC }

		/// <summary>The class number for the query address; fast holds the work's FAST heading ids.</summary>
		public string DoSearch(string url, Class_Type type, bool summary, out string[] fast)
		{
			fast = new string[0];
			string xml = Get(url);
			if (xml == null) return "";
			var doc = new XmlDocument { XmlResolver = null };
			try { doc.LoadXml(xml); } catch (Exception e) { LastError = e.Message; return ""; }
			fast = doc.GetElementsByTagName("heading").OfType<XmlElement>().Select(h => h.GetAttribute("ident")).Where(s => s.Length > 0).ToArray();
			string kind = type == Class_Type.DDC ? "ddc" : "lcc";
			foreach (XmlElement e in doc.GetElementsByTagName(kind))
				foreach (XmlElement mp in e.GetElementsByTagName("mostPopular"))
				{
					string v = mp.GetAttribute("nsfa");
					if (v.Length == 0) v = mp.GetAttribute("sfa");
					if (v.Length > 0) return v;
				}
			return "";
		}
	}

	/// <summary>FAST authority records by address.</summary>
	public class oclc_api_fast : oclc_api_base
	{
		public string GetFastRecord(string url) { return Get(url) ?? ""; }
	}

	/// <summary>The WorldCat Metadata API, authorised by the key and secret.</summary>
	public class oclc_api_metadata : oclc_api_base
	{
		readonly string key, secret, principalId, principalIdns;
		public string WorldCat_Service_URI { get; set; } = "";
		public string InstSymbol { get; set; } = "";

		public oclc_api_metadata(string key, string secret, string principalId, string principalIdns)
		{
			this.key = key; this.secret = secret; this.principalId = principalId; this.principalIdns = principalIdns;
		}

		string Auth()
		{
			return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(key + ":" + secret));
		}

		/// <summary>Fetches record number oclcNumber; the answer (or the error page) is in result.</summary>
		public bool WorldCatGetRecord(string instSymbol, string instCode, string holdingCode, string oclcNumber, out string result)
		{
			result = Get(WorldCat_Service_URI.TrimEnd('/') + "/" + Uri.EscapeDataString(oclcNumber) + "?inst=" + Uri.EscapeDataString(instCode ?? "") + "&classificationScheme=LibraryOfCongress&holdingLibraryCode=" + Uri.EscapeDataString(holdingCode ?? ""), Auth(), "application/atom+xml");
			if (result == null) { result = LastResponseCode ?? ""; return false; }
			return true;
		}

		protected string Send(string method, string url, string body, string authorization, string contentType)
		{
			LastError = "";
			try
			{
				var req = (HttpWebRequest)WebRequest.Create(OnHost(url));
				req.Method = method;
				if (SetProxy != null) req.Proxy = SetProxy;
				req.Headers[HttpRequestHeader.Authorization] = authorization;
				if (body != null)
				{
					req.ContentType = contentType;
					byte[] b = Encoding.UTF8.GetBytes(body);
					using (var st = req.GetRequestStream()) st.Write(b, 0, b.Length);
				}
				using (var resp = (HttpWebResponse)req.GetResponse())
				using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
				{
					LastResponseCode = ((int)resp.StatusCode).ToString();
					return sr.ReadToEnd();
				}
			}
			catch (Exception e) { LastError = e.Message; return null; }
		}

		/// <summary>Sets (or with bSet false, removes) the institution's holding on a record.</summary>
		public bool WorldCatUpdateHoldings(string oclcNumber, bool bSet)
		{
			string url = WorldCat_Service_URI.TrimEnd('/') + "?oclcNumber=" + Uri.EscapeDataString(oclcNumber ?? "") + "&instSymbol=" + Uri.EscapeDataString(InstSymbol ?? "");
			return Send(bSet ? "POST" : "DELETE", url, null, Auth(), null) != null;
		}

		/// <summary>Adds a MARCXML record; the answer (the stored record or the error) is in result.</summary>
		public bool WorldCatAddRecord(string marcxml, out string result)
		{
			result = Send("POST", WorldCat_Service_URI.TrimEnd('/') + "?instSymbol=" + Uri.EscapeDataString(InstSymbol ?? ""), marcxml, Auth(), "application/vnd.oclc.marc21+xml");
			if (result == null) { result = LastError; return false; }
			return true;
		}

		/// <summary>The holding codes of the institution; null when the request fails.</summary>
		public string[] WorldCatRetrieveHoldingCodes(int start, string instSymbol)
		{
			string xml = Get(WorldCat_Service_URI.TrimEnd('/') + "?instSymbol=" + Uri.EscapeDataString(instSymbol ?? "") + "&startIndex=" + start, Auth(), "application/xml");
			if (xml == null) return null;
			var doc = new XmlDocument { XmlResolver = null };
			try { doc.LoadXml(xml); } catch (Exception e) { LastError = e.Message; return null; }
			return doc.GetElementsByTagName("*").OfType<XmlElement>().Where(x => x.LocalName == "holdingCode" || x.LocalName == "code").Select(x => x.InnerText).Distinct().ToArray();
		}
	}

	/// <summary>WorldCat Search (SRU), authorised by the search key.</summary>
	public class oclc_api_search : oclc_api_base
	{
		public enum Query_Type { keyword, title, author, isbn, issn, lccn, oclc, local_callnumber, subject }
		static readonly Dictionary<Query_Type, string> Index = new Dictionary<Query_Type, string>
		{
			{ Query_Type.keyword, "srw.kw" }, { Query_Type.title, "srw.ti" }, { Query_Type.author, "srw.au" }, { Query_Type.isbn, "srw.bn" },
			{ Query_Type.issn, "srw.in" }, { Query_Type.lccn, "srw.dn" }, { Query_Type.oclc, "srw.no" }, { Query_Type.local_callnumber, "srw.lc" }, { Query_Type.subject, "srw.su" }
		};
		readonly string wskey;
		public string Service_URI { get; set; } = "http://www.worldcat.org/webservices/catalog/search/sru";
		public oclc_api_search(string wskey) { this.wskey = wskey; }

		/// <summary>The SRU answer (MARCXML records) of the terms ANDed, each in its index.</summary>
		public string SearchWorldCatMulti(string[] terms, Query_Type[] types, string boolean, string options)
		{
			var q = string.Join(string.IsNullOrEmpty(boolean) ? " and " : " " + boolean + " ", terms.Select((t, i) => Index[types[i]] + " all \"" + t.Replace("\"", "\\\"") + "\""));
			return Get(Service_URI + "?query=" + Uri.EscapeDataString(q) + "&recordSchema=info%3Asrw%2Fschema%2F1%2Fmarcxml&wskey=" + Uri.EscapeDataString(wskey ?? "") + (options ?? "")) ?? "";
		}
	}
}
