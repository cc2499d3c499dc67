/*
 * Turns a fetched web page into one record in the line-based =TAG text form, or passes MARCXML
 * through. HarvestURL fetches through PublicProxy. If the response carries the MARC21 slim
 * namespace, it is returned as is. Otherwise the title and selected meta tags are extracted with
 * regular expressions and written as =LDR, =008 and =245 lines, optional 520, 521, 540, 653 and
 * 720 fields, and an =856 holding the source URL.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace meedit60
{
	internal class HarvestMARC
	{
		
		/// <summary>
		/// Handed to helpers.GetUrlString on every fetch.
		/// </summary>
		private IWebProxy pProxy;
		public IWebProxy PublicProxy
		{
			get
			{
				return pProxy;
			}
			set
			{
				pProxy = value;
			}
		}

		/// <summary>
		/// Any failure during the fetch, or while checking and flattening its result, yields an
		/// empty string.
		/// </summary>
		public string HarvestURL(string sURL)
		{
			string html_result = "";

			try
			{
				// Addresses containing loc.gov get /marcxml appended unless it is already there; a
				// response that contains the MARC21 slim namespace is then returned unchanged.
				if (sURL.IndexOf("loc.gov") > -1 && !sURL.EndsWith("/marcxml"))
					sURL = sURL + "/marcxml";

				html_result = helpers.GetUrlString(sURL, "MarcEdit 7.2", null, PublicProxy).Result;

				if (html_result.IndexOf("http://www.loc.gov/MARC21/slim") > -1)
					return html_result;

				// Line breaks become spaces so each tag sits on one line for the title and meta
				// patterns, whose . does not match newlines.
				html_result = html_result.Replace("\n", " ");
				html_result = html_result.Replace("\r", " ");
			}
			catch
			{
				return "";
			}

			DateTime currentTime = System.DateTime.Now;
			string keywords = "";
			string author = "";
			string rating = "";
			string sourceA = "=856  40$qtext/html$u" + sURL;

			// The 008 starts with the current date as a two-digit year, then month and day
			// zero-padded to two digits; each \\ in the literal is one backslash, used for blank
			// positions.
			string marc_header = "=LDR  00000nam  2200000Ka 45e0" + Environment.NewLine + "=008  " + currentTime.Year.ToString().Substring(2) + currentTime.Month.ToString("00") + currentTime.Day.ToString("00") + "suuuu\\\\\\\\xx\\\\\\\\\\\\\\\\\\\\\\\\000\\0\\eng\\d" + Environment.NewLine;

			string sTitle = "";
			string sDescription = "";

			//Let's get the title first
			sTitle = Regex.Match(html_result, "<title>([^<]*)</title>", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups[1].Value;

			//let's get the metadata first.
			string name = string.Empty;
			string content = string.Empty;

			foreach (Match m in Regex.Matches(html_result, @"<meta\s*(?:(?:\b(\w|-)+\b\s*(?:=\s*(?:""[^""]*""|'[^']*'|[^""'<> ]+)\s*)?)*)/?\s*>", RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Multiline))
			{
				string v = m.Value;
				name = string.Empty;
				content = string.Empty;
				// A meta tag's name comes from http-equiv first and falls back to the name
				// attribute; content is read after quotes are turned into spaces.
				if (m.Value.ToLower().IndexOf("http-equiv") > -1)
					name = System.Text.RegularExpressions.Regex.Match(v, "(http-equiv.*=)(.*\"?.*\"?)(.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups[2].ToString();
				if (m.Value.ToLower().IndexOf("name") > -1 && name == string.Empty)
					name = System.Text.RegularExpressions.Regex.Match(v, "(name.*=)(.*\"?.*\"?)(.*content.*=.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups[2].ToString().Replace("\"", "");
				if (m.Value.ToLower().IndexOf("content") > -1)
					content = System.Text.RegularExpressions.Regex.Match(v.Replace("\"", " "), "(.*content?.*=)(.*\\s)(\\s*/?>)", RegexOptions.IgnoreCase).Groups[2].Value.Replace("\"", "").Trim();

				switch (name.ToLower().Trim())
				{
					case "description":
						sDescription = content;
						break;
					case "keyword":
						// Commas become $a, so each keyword becomes its own subfield in the 653.
						keywords = content.Replace(",", "$a");
						break;
					case "keywords":
						keywords = content.Replace(",", "$a");
						break;
					case "author":
						author = content;
						break;
					case "rating":
						rating = content;
						break;
				}

				//This just clears the values to ensure that no garbage is getting through
				name = string.Empty;
				content = string.Empty;
			}

			html_result = helpers.stripHtml(html_result);

			string sRecursiveStrip = helpers.stripHtml(html_result);

			// Without a description meta tag, the first 500 characters of the tag-stripped page
			// are used instead.
			if (sDescription == null || string.Empty == sDescription)
			{
				if (sRecursiveStrip.Length > 500)
					sDescription = sRecursiveStrip.Substring(0, 500);
				else
					sDescription = sRecursiveStrip;
			}

			sDescription = sDescription.Replace("&nbsp;", " ");

			string sOutput = "";

			sOutput = marc_header + "=245  00$a" + helpers.stripWhiteSpace(sTitle) + "$h[electronic resource]" + Environment.NewLine;

			if (rating.Length > 0)
				sOutput = sOutput + "=521  \\\\$a" + helpers.stripWhiteSpace(rating) + Environment.NewLine;
			// The author text is written twice, to 540 here and to 720 below.
			if (author.Length > 0)
				sOutput = sOutput + "=540  \\\\$a" + helpers.stripWhiteSpace(author) + Environment.NewLine;
			if (sDescription.Length > 0)
				sOutput = sOutput + "=520  \\\\$a" + helpers.stripWhiteSpace(sDescription) + Environment.NewLine;
			if (keywords.Length > 0)
				sOutput = sOutput + "=653  \\\\$a" + helpers.stripWhiteSpace(keywords) + Environment.NewLine;
			if (author.Length > 0)
				sOutput = sOutput + "=720  \\\\$a" + helpers.stripWhiteSpace(author) + Environment.NewLine;

			// The 856 line and an empty line end the record.
			sOutput = sOutput + sourceA + Environment.NewLine + Environment.NewLine;

			return sOutput;
		}
	}
}
