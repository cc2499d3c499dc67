using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ils_api_common
{
	/// <summary>HTTP calls and MARCXML look-ups the ILS clients share.</summary>
	internal static class Web
	{
		internal static string Call(string method, string url, string body, string contentType, bool ignoreSsl, CookieContainer cookies, out string error)
		{
			error = "";
			try
			{
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Method = method;
				req.CookieContainer = cookies;
				if (ignoreSsl) req.ServerCertificateValidationCallback = (a, b, c, d) => true;
				if (body != null)
				{
					req.ContentType = contentType;
					byte[] b = Encoding.UTF8.GetBytes(body);
					using (var s = req.GetRequestStream()) s.Write(b, 0, b.Length);
				}
				using (var resp = req.GetResponse())
				using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
					return sr.ReadToEnd();
			}
			catch (WebException e)
			{
				error = e.Message;
				if (e.Response != null)
					using (var sr = new StreamReader(e.Response.GetResponseStream())) error += "\n" + sr.ReadToEnd();
				return null;
			}
			catch (Exception e) { error = e.Message; return null; }
		}

		/// <summary>The first value of field$subfield (or of a control field) in a MARCXML record.</summary>
		internal static string FieldValue(string marcxml, string field, string subfield)
		{
			var doc = new XmlDocument();
			try { doc.LoadXml(marcxml); } catch { return ""; }
			foreach (XmlElement e in doc.GetElementsByTagName("*"))
			{
				if (e.GetAttribute("tag") != field) continue;
				if (e.LocalName == "controlfield") return e.InnerText;
				foreach (XmlElement sf in e.ChildNodes)
					if (sf.GetAttribute("code") == subfield) return sf.InnerText;
			}
			return "";
		}
	}
}

namespace alma_api
{
	/// <summary>Client of the Alma bibliographic REST API (almaws/v1) on Host, authorised by an API key.</summary>
	public class Bib_Actions
	{
		string apiKey = "";
		public string Host { get; set; } = "";
		public bool Ignore_SSL_Errors { get; set; }
		public string Error_Message { get; set; } = "";
		public string Alma_Response { get; set; } = "";

		string Url(string path)
		{
			return Host.TrimEnd('/') + "/almaws/v1/" + path + (path.Contains("?") ? "&" : "?") + "apikey=" + Uri.EscapeDataString(apiKey);
		}
		bool Do(string method, string path, string body)
		{
			string err;
			Alma_Response = ils_api_common.Web.Call(method, Url(path), body, "application/xml", Ignore_SSL_Errors, null, out err) ?? "";
			Error_Message = err;
			return err.Length == 0;
		}

		public bool Authorize(string host, string key)
		{
			Host = host;
			apiKey = key ?? "";
			return Do("GET", "conf/test", null);
		}
		public bool CreateRecord(string marcxml) { return Do("POST", "bibs", "<bib>" + StripDecl(marcxml) + "</bib>"); }
		public bool UpdateRecord(string marcxml, string mmsId, bool holdingsOnly)
		{
			if (holdingsOnly) return UpdateHoldingsRecord(marcxml);
			return Do("PUT", "bibs/" + Uri.EscapeDataString(mmsId), "<bib>" + StripDecl(marcxml) + "</bib>");
		}
		/// <summary>Updates the holdings record whose 004 names the bib and 001 the holding.</summary>
		public bool UpdateHoldingsRecord(string marcxml)
		{
			string bib = ils_api_common.Web.FieldValue(marcxml, "004", "");
			string hol = ils_api_common.Web.FieldValue(marcxml, "001", "");
			return Do("PUT", "bibs/" + Uri.EscapeDataString(bib) + "/holdings/" + Uri.EscapeDataString(hol), "<holding>" + StripDecl(marcxml) + "</holding>");
		}
		public string GetRecordId(string marcxml, string field, string subfield) { return ils_api_common.Web.FieldValue(marcxml, field, subfield); }
		public string GetHoldingsListFromBib(string mmsId) { return Do("GET", "bibs/" + Uri.EscapeDataString(mmsId) + "/holdings", null) ? Alma_Response : ""; }
		/// <summary>Each holdings record of the list, as MARCXML, one after another.</summary>
		public string GetHoldingsRecords(string holdingsList, string mmsId)
		{
			var sb = new StringBuilder();
			var doc = new XmlDocument();
			try { doc.LoadXml(holdingsList); } catch { return ""; }
			foreach (XmlNode id in doc.GetElementsByTagName("holding_id"))
				if (Do("GET", "bibs/" + Uri.EscapeDataString(mmsId) + "/holdings/" + Uri.EscapeDataString(id.InnerText), null))
					sb.Append(Alma_Response);
			return sb.ToString();
		}
		public string Extract001Mnemonic(string data)
		{
			var m = Regex.Match(data ?? "", @"^=001  (.+?)\s*$", RegexOptions.Multiline);
			return m.Success ? m.Groups[1].Value : "";
		}
		public string CreateNewHoldingsRecordTemplate(string mmsId)
		{
			return "=LDR  00000nx  a22000001n 4500" + Environment.NewLine + "=004  " + mmsId + Environment.NewLine + "=852  0\\$b$c$h$i" + Environment.NewLine;
		}
		static string StripDecl(string xml) { return Regex.Replace(xml ?? "", @"^\s*<\?xml[^>]*\?>", ""); }
	}
}

namespace koha_api
{
	/// <summary>Client of Koha's record service (cgi-bin/koha/svc) on Host, with a session cookie.</summary>
	public class Bib_Actions
	{
		readonly CookieContainer cookies = new CookieContainer();
		public string Host { get; set; } = "";
		public bool Ignore_SSL_Errors { get; set; }
		public string Error_Message { get; set; } = "";
		public string Response { get; set; } = "";

		bool Do(string path, string body, string type)
		{
			string err;
			Response = ils_api_common.Web.Call("POST", Host.TrimEnd('/') + "/cgi-bin/koha/svc/" + path, body, type, Ignore_SSL_Errors, cookies, out err) ?? "";
			Error_Message = err;
			return err.Length == 0;
		}
		public bool Authorize(string user, string password)
		{
			if (!Do("authentication", "userid=" + Uri.EscapeDataString(user ?? "") + "&password=" + Uri.EscapeDataString(password ?? ""), "application/x-www-form-urlencoded")) return false;
			if (Response.IndexOf("<status>ok</status>", StringComparison.OrdinalIgnoreCase) > -1) return true;
			Error_Message = Response;
			return false;
		}
		public bool CreateRecord(string marcxml) { return Do("new_bib", marcxml, "text/xml"); }
		public bool UpdateRecord(string marcxml, string id, bool items) { return Do("bib/" + Uri.EscapeDataString(id) + (items ? "?items=1" : ""), marcxml, "text/xml"); }
		public string GetRecordId(string marcxml, string field, string subfield) { return ils_api_common.Web.FieldValue(marcxml, field, subfield); }
	}
}

namespace local_api
{
	/// <summary>
	/// Client of a local catalogue's record service at Database_Host: GET search?q=&amp;index= answers
	/// mnemonic records, one a line group; POST records/{control} stores a record.
	/// </summary>
	public class Bib_Actions
	{
		public string Database_Host { get; set; } = "";
		public string API_KEY { get; set; } = "";
		public string Title_Field { get; set; } = "245$a";
		public string Isbn_Field { get; set; } = "020$a";
		public string Author_Field { get; set; } = "1xx$a";
		public string Error_Message { get; set; } = "";

		/// <summary>Records found; index 0 title, 1 author, 2 ISBN/ISSN, 3 keyword.</summary>
		public ArrayList Search(string term, int index)
		{
			string[] fields = { Title_Field, Author_Field, Isbn_Field, "" };
			string url = Database_Host.TrimEnd('/') + "/search?q=" + Uri.EscapeDataString(term ?? "") + "&index=" + index + "&field=" + Uri.EscapeDataString(fields[Math.Max(0, Math.Min(3, index))]);
			string err;
			string data = ils_api_common.Web.Call("GET", url, null, null, false, null, out err);
			Error_Message = err;
			var list = new ArrayList();
			if (data == null) return list;
			foreach (string rec in Regex.Split(data.Replace("\r\n", "\n"), @"\n\s*\n"))
				if (rec.Trim().Length > 0) list.Add(rec.Trim());
			return list;
		}

		public bool UpdateRecord(string record, string control)
		{
			string err;
			ils_api_common.Web.Call("POST", Database_Host.TrimEnd('/') + "/records/" + Uri.EscapeDataString(control ?? ""), record, "text/plain", false, null, out err);
			Error_Message = err;
			return err.Length == 0;
		}
	}
}
