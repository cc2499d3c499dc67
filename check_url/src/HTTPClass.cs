using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml;

namespace check_url
{
	public delegate void ProcessedRecord(object sender, EventArgs e);

	/// <summary>
	/// Checks the URLs of a MARC file (binary or mnemonic) and writes the results as XML:
	/// &lt;url_report type="html|xml"&gt;&lt;record id title&gt;&lt;url field status message
	/// valid&gt;address&lt;/url&gt;... The report names XSLT_PATH as its stylesheet, which renders
	/// it by its type.
	/// </summary>
	public class HTTPClass
	{
		public enum REPORT_TYPE { html, xml, STANDARD_REPORT = html, THREADED_REPORT = xml }
		public System.Net.IWebProxy PublicProxy;

		public event ProcessedRecord UpdateStatus;

		public string XSLT_PATH = "";
		/// <summary>The field whose text names a record in the report (default 245).</summary>
		public string MARC_Title = "245";
		public bool IsMARC = false;
		public REPORT_TYPE reportType = REPORT_TYPE.html;
		public int Timeout = 30000;

		/// <summary>
		/// actions: "all" checks $u of every 856; otherwise each entry names a field ("856") or a
		/// field and subfield ("856$u"). count gets the number of records. False when the source
		/// can't be read.
		/// </summary>
		public bool Validate_URLs(string sSource, string sDest, string[] actions, out int count)
		{
			count = 0;
			string mrk = sSource;
			try
			{
				if (IsMARC)
				{
					mrk = Path.GetTempFileName();
					int err;
					mengine60.mengine60 engine = new mengine60.mengine60();
					engine.ReadMarc(ref sSource, ref mrk, out err);
					if (err > 0)
						return false;
				}
				Dictionary<string, string> checks = new Dictionary<string, string>();
				foreach (string a in actions)
				{
					string t = a.Trim();
					if (t.ToLower() == "all" || t.Length == 0)
						t = "856";
					checks[t.Substring(0, 3)] = t.IndexOf('$') > -1 ? t.Substring(t.IndexOf('$') + 1, 1) : "u";
				}
				using (HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }))
				using (XmlWriter w = XmlWriter.Create(sDest, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
				{
					client.Timeout = TimeSpan.FromMilliseconds(Timeout);
					w.WriteStartDocument();
					if (XSLT_PATH.Length > 0)
						w.WriteProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + XSLT_PATH + "\"");
					w.WriteStartElement("url_report");
					w.WriteAttributeString("type", reportType.ToString());
					foreach (List<string> rec in marcvalidator.Validator.ReadRecords(mrk, false))
					{
						count++;
						w.WriteStartElement("record");
						w.WriteAttributeString("id", count.ToString());
						w.WriteAttributeString("title", FieldText(rec.FirstOrDefault(l => l.StartsWith("=" + MARC_Title)) ?? ""));
						foreach (string l in rec)
						{
							string code;
							if (l.Length < 10 || !checks.TryGetValue(l.Substring(1, 3), out code))
								continue;
							foreach (string s in l.Substring(8).Split('$').Where(s => s.Length > 1 && s[0].ToString() == code))
							{
								string url = s.Substring(1).Trim();
								int status;
								string message = Check(client, url, out status);
								w.WriteStartElement("url");
								w.WriteAttributeString("field", l.Substring(1, 3));
								w.WriteAttributeString("status", status.ToString());
								w.WriteAttributeString("message", message);
								w.WriteAttributeString("valid", (status >= 200 && status < 400).ToString().ToLower());
								w.WriteString(url);
								w.WriteEndElement();
							}
						}
						w.WriteEndElement();
						UpdateStatus?.Invoke(this, EventArgs.Empty);
					}
					w.WriteEndElement();
				}
				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				if (mrk != sSource)
					File.Delete(mrk);
			}
		}

		/// <summary>HEAD, then GET where the server refuses HEAD; status 0 when there is no answer.</summary>
		private static string Check(HttpClient client, string url, out int status)
		{
			status = 0;
			try
			{
				HttpResponseMessage r = client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url)).Result;
				if ((int)r.StatusCode == 405 || (int)r.StatusCode == 501)
					r = client.GetAsync(url).Result;
				status = (int)r.StatusCode;
				return r.ReasonPhrase ?? "";
			}
			catch (Exception ex)
			{
				return (ex.InnerException ?? ex).Message;
			}
		}

		// "=245  10$aTitle :$bpart." gives "Title : part."
		private static string FieldText(string line)
		{
			if (line.Length < 7)
				return "";
			string d = line.Substring(6);
			if (d.Length > 2 && d[2] == '$')
				d = d.Substring(2);
			return string.Join(" ", d.Split('$').Where(s => s.Length > 1).Select(s => s.Substring(1).Trim()));
		}
	}
}
