using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace meedit60
{
	/// <summary>
	/// Shared state and small tools of the edit workers: temp files, the change log, the rule
	/// flags and text helpers.
	/// </summary>
	internal static class helpers
	{
		internal static meedit60 _parent_object = null;
		internal static StreamWriter private_LogFileHandle = null;
		internal static bool MARC21Rules = false;
		internal static bool b880SpecialRules = false;
		internal static bool EnforceNormalizataion = false;
		internal static ArrayList tmpColl = new ArrayList();

		private static readonly Regex case_functions = new Regex(@"(ucase|lcase|titlecase)\((.*?)\)", RegexOptions.Singleline);

		internal static string GenerateTempFile()
		{
			return Path.GetTempFileName();
		}

		// Tracks a temp file that holds a result, so Retrieve_TempFiles and ClearTempFiles see it.
		internal static void PreserveTempFile(string path)
		{
			if (!tmpColl.Contains(path))
				tmpColl.Add(path);
		}

		internal static int TempSize()
		{
			return tmpColl.Count;
		}

		internal static void DeleteTempFiles(string keep)
		{
			foreach (string f in tmpColl.ToArray())
			{
				if (f == keep)
					continue;
				try
				{
					if (File.Exists(f))
						File.Delete(f);
					tmpColl.Remove(f);
				}
				catch
				{
				}
			}
		}

		// One tab-separated line a change: record number, action, text before, text after (the
		// layout that Logger and ProcessPreviewLog read).
		internal static void LogString(string record, string before, string after, string action)
		{
			if (private_LogFileHandle == null)
				return;
			private_LogFileHandle.WriteLine(record + "\t" + action + "\t" + OneLine(before) + "\t" + OneLine(after));
		}

		private static string OneLine(string s)
		{
			return (s ?? "").Replace("\r", "").Replace("\n", " ").Replace("\t", " ");
		}

		internal static bool IsNumeric(string s)
		{
			double d;
			return !string.IsNullOrEmpty(s) && double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
		}

		internal static bool IsLegalUnicode(string s)
		{
			return marcvalidator.helpers.IsLegalUnicode(s, null);
		}

		internal static string stripWhiteSpace(string s)
		{
			if (s == null)
				return "";
			return Regex.Replace(s, @"\s+", " ").Trim();
		}

		internal static string stripHtml(string s)
		{
			if (s == null)
				return "";
			s = Regex.Replace(s, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			s = Regex.Replace(s, @"<[^>]*>", "");
			return System.Net.WebUtility.HtmlDecode(s);
		}

		// A regular expression replace whose replacement may hold ucase(), lcase() and titlecase():
		// groups are filled in first, then the case functions run on what they enclose.
		internal static string specialRegExtensions(string text, string find, string replacement, out int count)
		{
			int n = 0;
			string result = Regex.Replace(text, find, m =>
			{
				n++;
				return ProcessCase(m.Result(replacement));
			});
			count = n;
			return result;
		}

		internal static string ProcessCase(string s)
		{
			return case_functions.Replace(s, m =>
			{
				string v = m.Groups[2].Value;
				switch (m.Groups[1].Value)
				{
					case "ucase":
						return v.ToUpper();
					case "lcase":
						return v.ToLower();
					default:
						return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(v.ToLower());
				}
			});
		}

		// No caller names a function syntax of its own, so the text passes through unchanged.
		internal static string Expand_Functions(string s)
		{
			return s;
		}

		private static readonly Regex hex_entity = new Regex("(?<start>\\&#x)(?<chars>[a-fA-F0-9]*)(?<end>;)", RegexOptions.Singleline);

		// Turns &#xHHHH; entities into their characters.
		internal static string CatchEntities(string s)
		{
			return hex_entity.Replace(s, m =>
			{
				try
				{
					return char.ConvertFromUtf32(Convert.ToInt32(m.Groups["chars"].Value, 16));
				}
				catch
				{
					return m.Value;
				}
			});
		}

		// Puts a record's buffered lines into tag order (LDR first); lines of one tag keep their order.
		internal static string CustomSort(string group, string buffer)
		{
			string[] lines = buffer.Replace("\r\n", "\n").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			var sorted = lines.Select((l, i) => new { l, i }).OrderBy(x => TagOrder(x.l)).ThenBy(x => x.i).Select(x => x.l);
			return string.Join(Environment.NewLine, sorted) + Environment.NewLine;
		}

		private static int TagOrder(string line)
		{
			if (line.Length < 4)
				return 1000;
			string tag = line.Substring(1, 3);
			if (tag.ToLower() == "ldr")
				return -1;
			int t;
			return int.TryParse(tag, out t) ? t : 1000;
		}

		// The Ignore_4_Insert setting lists tags (x as a wildcard digit) that do not count when the
		// insert position is found: they give -1, every other tag its number.
		internal static int _FilteredField(string tag, int field)
		{
			string ignore = _parent_object != null ? _parent_object.Ignore_4_Insert : "";
			foreach (string p in ignore.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (p.Length == 3 && Regex.IsMatch(tag, "^" + p.ToLower().Replace("x", "[0-9]") + "$", RegexOptions.IgnoreCase))
					return -1;
			}
			int t;
			return int.TryParse(tag, out t) ? t : -1;
		}

		// The values of one subfield code in a mnemonic field line, or null when it has none.
		internal static string[] ExtractSubfield(string field, string code)
		{
			List<string> values = new List<string>();
			string[] parts = field.Split('$');
			for (int i = 1; i < parts.Length; i++)
			{
				if (parts[i].Length > 0 && parts[i].Substring(0, 1) == code.Substring(0, 1))
					values.Add(parts[i].Substring(1));
			}
			return values.Count > 0 ? values.ToArray() : null;
		}

		internal static Task<string> GetUrlString(string url, string useragent, Dictionary<string, string> headers, System.Net.IWebProxy proxy)
		{
			melinked_data.clsHttpConnect http = new melinked_data.clsHttpConnect();
			http.PublicProxy = proxy;
			return http.GetUrlString(url, useragent, headers);
		}

		// Splits mnemonic text (a file, or the text itself) into records: lines up to a blank line
		// or the next leader.
		internal static List<List<string>> ReadRecords(string source, bool isFile, System.Text.Encoding enc)
		{
			List<List<string>> records = new List<List<string>>();
			List<string> current = new List<string>();
			string text = isFile ? File.ReadAllText(source, enc) : source;
			foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
			{
				bool ldr = line.ToLower().StartsWith("=ldr") || line.StartsWith("=000");
				if ((line.Trim().Length == 0 || ldr) && current.Count > 0)
				{
					records.Add(current);
					current = new List<string>();
				}
				if (line.Trim().Length > 0)
					current.Add(line);
			}
			if (current.Count > 0)
				records.Add(current);
			return records;
		}

		// Writes records back as mnemonic text: a new kept temp file (its path is returned), or the
		// text itself.
		internal static string WriteRecords(IEnumerable<List<string>> records, bool isFile, System.Text.Encoding enc, string dest = "")
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (List<string> r in records)
			{
				foreach (string l in r)
					sb.Append(l).Append(Environment.NewLine);
				sb.Append(Environment.NewLine);
			}
			if (!isFile)
				return sb.ToString();
			if (string.IsNullOrEmpty(dest))
			{
				dest = GenerateTempFile();
				PreserveTempFile(dest);
			}
			File.WriteAllText(dest, sb.ToString(), enc);
			return dest;
		}

		// The tag of a mnemonic line ("=245  10$a..." gives "245").
		internal static string Tag(string line)
		{
			return line.Length >= 4 ? line.Substring(1, 3) : "";
		}

		// The data of a mnemonic line after "=TAG  ".
		internal static string Data(string line)
		{
			return line.Length > 6 ? line.Substring(6) : "";
		}
	}
}
