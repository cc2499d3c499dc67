using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace oai2
{
	/// <summary>An OAI-PMH error answer.</summary>
	public class OAIError
	{
		public string errorName;
		public string errorDescription;
	}

	/// <summary>The resumption token of a partial list; IsEscaped when it is sent as given.</summary>
	public class ResumptionToken
	{
		public string resumptionToken;
		public bool IsEscaped;
		public string completeListSize;
		public string cursor;
	}

	public class Record
	{
		public string identifier;
		public string datestamp;
		public string metadata;
	}

	public class ListRecord
	{
		public System.Collections.Generic.List<Record> records = new System.Collections.Generic.List<Record>();
		public ResumptionToken token = new ResumptionToken();
		public int count() { return records.Count; }
	}

	public class ListMetadataFormats
	{
		public System.Collections.Generic.List<string> prefixes = new System.Collections.Generic.List<string>();
	}

	/// <summary>
	/// An OAI-PMH client: each request's raw answer is kept in RawXML, its address in RequestURL and an
	/// OAI error in <see cref="error"/>.
	/// </summary>
	public class OAI
	{
		readonly string baseUrl;
		readonly bool useProxy;
		public int Timeout = 150000;
		public string UserAgent = "MarcEdit OAI Harvester";
		public string RawXML;
		public string RequestURL;
		public OAIError error = new OAIError();

		public OAI(string url, bool useProxy = false)
		{
			baseUrl = url;
			this.useProxy = useProxy;
		}

		XmlDocument Request(string query)
		{
			RequestURL = baseUrl + (baseUrl.Contains("?") ? "&" : "?") + query;
			RawXML = null;
			error = new OAIError();
			try
			{
				var req = (HttpWebRequest)WebRequest.Create(RequestURL);
				req.Timeout = Timeout;
				req.UserAgent = UserAgent;
				if (!useProxy) req.Proxy = null;
				using (var resp = req.GetResponse())
				using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
					RawXML = sr.ReadToEnd();
			}
			catch (Exception e)
			{
				error.errorName = "httpError";
				error.errorDescription = e.Message;
				return null;
			}
			var doc = new XmlDocument();
			try { doc.LoadXml(RawXML); }
			catch (Exception e)
			{
				error.errorName = "badXML";
				error.errorDescription = e.Message;
				return null;
			}
			var err = doc.GetElementsByTagName("error");
			if (err.Count > 0)
			{
				error.errorName = ((XmlElement)err[0]).GetAttribute("code");
				error.errorDescription = err[0].InnerText;
			}
			return doc;
		}

		static string Esc(string s) { return Uri.EscapeDataString(s ?? ""); }

		static Record ReadRecord(XmlNode n)
		{
			var r = new Record();
			foreach (XmlNode c in n.ChildNodes)
			{
				if (c.LocalName == "header")
				{
					foreach (XmlNode h in c.ChildNodes)
					{
						if (h.LocalName == "identifier") r.identifier = h.InnerText;
						if (h.LocalName == "datestamp") r.datestamp = h.InnerText;
					}
				}
				else if (c.LocalName == "metadata") r.metadata = c.InnerXml;
			}
			return r;
		}

		ListRecord ReadList(XmlDocument doc)
		{
			if (doc == null) return null;
			var list = new ListRecord();
			foreach (XmlNode n in doc.GetElementsByTagName("record")) list.records.Add(ReadRecord(n));
			var t = doc.GetElementsByTagName("resumptionToken");
			if (t.Count > 0)
			{
				var e = (XmlElement)t[0];
				list.token.resumptionToken = e.InnerText;
				list.token.completeListSize = e.GetAttribute("completeListSize");
				list.token.cursor = e.GetAttribute("cursor");
			}
			return list;
		}

		/// <summary>ListRecords in a format, optionally of a set and between two dates.</summary>
		public ListRecord ListRecords(string metadataPrefix, string set, string from, string until)
		{
			var q = new StringBuilder("verb=ListRecords&metadataPrefix=" + Esc(metadataPrefix));
			if (!string.IsNullOrEmpty(set)) q.Append("&set=" + Esc(set));
			if (!string.IsNullOrEmpty(from)) q.Append("&from=" + Esc(from));
			if (!string.IsNullOrEmpty(until)) q.Append("&until=" + Esc(until));
			return ReadList(Request(q.ToString()));
		}

		/// <summary>The next part of a list.</summary>
		public ListRecord ListRecords(ResumptionToken token)
		{
			string t = token.IsEscaped ? token.resumptionToken : Esc(token.resumptionToken);
			return ReadList(Request("verb=ListRecords&resumptionToken=" + t));
		}

		public Record GetRecord(string identifier, string metadataPrefix)
		{
			var doc = Request("verb=GetRecord&identifier=" + Esc(identifier) + "&metadataPrefix=" + Esc(metadataPrefix));
			if (doc == null) return null;
			var recs = doc.GetElementsByTagName("record");
			return recs.Count > 0 ? ReadRecord(recs[0]) : null;
		}
	}
}
