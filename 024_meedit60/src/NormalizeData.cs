using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using static meedit60.meedit60;

namespace meedit60
{
	/// <summary>
	/// Clean-ups over mnemonic records: parentheses, ISBD punctuation, smart characters, character
	/// references, coordinates, the mnemonic structure of LC and MicroLIF text, and cutters.
	/// </summary>
	internal class NormalizeData
	{
		internal meedit60 parent_Object = null;
		internal Encoding FileEncoding = new UTF8Encoding(false);

		// Runs fix over the variable fields of every record; changes counts the lines it altered.
		private string EachField(string sSource, bool isFile, Func<string, string> fix, out int changes)
		{
			int n = 0;
			var records = helpers.ReadRecords(sSource, isFile, FileEncoding);
			for (int rec = 0; rec < records.Count; rec++)
			{
				var r = records[rec];
				for (int i = 0; i < r.Count; i++)
				{
					string tag = helpers.Tag(r[i]);
					if (tag.ToLower() == "ldr" || string.CompareOrdinal(tag, "010") < 0)
						continue;
					string fixd = fix(r[i]);
					if (fixd != r[i])
					{
						helpers.LogString((rec + 1).ToString(), r[i], fixd, "Normalize");
						r[i] = fixd;
						n++;
					}
				}
				parent_Object?.EventPump("");
			}
			changes = n;
			return helpers.WriteRecords(records, isFile, FileEncoding);
		}

		// Mnemonic errors: a "{" or "}" that is not part of a mnemonic ("{dollar}", "{U+00E9}") is
		// written as "{lcub}" or "{rcub}", as the mnemonic text needs it.
		public string FixLeftRightParen(string sSource, out bool bChanged, bool isFile = true)
		{
			int n;
			string result = EachField(sSource, isFile, line => Regex.Replace(line, @"\{[^{}\s]+\}|[{}]",
				m => m.Length > 1 ? m.Value : (m.Value == "{" ? "{lcub}" : "{rcub}")), out n);
			bChanged = n > 0;
			return result;
		}

		// key_value: ISBD character, then the list of ISBD_Options (pattern, replacement) applied
		// to the fields that hold it.
		public string CleanISBDPunctuation(string sSource, Hashtable key_value, out bool bChanged, out int iChanges, bool isFile = true)
		{
			string result = EachField(sSource, isFile, line =>
			{
				foreach (DictionaryEntry de in key_value)
				{
					if (line.IndexOf(de.Key.ToString()) < 0)
						continue;
					foreach (ISBD_Options o in (IEnumerable)de.Value)
						line = o.IsRegEx ? Regex.Replace(line, o.spattern, o.sreplacement) : line.Replace(o.spattern, o.sreplacement);
				}
				return line;
			}, out iChanges);
			bChanged = iChanges > 0;
			return result;
		}

		// key_value: character, then its replacement; a key starting "#regex_" is a pattern.
		public string CleanSmartCharaters(string sSource, Hashtable key_value, out bool bChanged, out int iChanges, bool isFile = true)
		{
			string result = EachField(sSource, isFile, line =>
			{
				foreach (DictionaryEntry de in key_value)
				{
					string k = de.Key.ToString();
					line = k.StartsWith("#regex_") ? Regex.Replace(line, k.Substring(7), de.Value.ToString()) : line.Replace(k, de.Value.ToString());
				}
				return line;
			}, out iChanges);
			bChanged = iChanges > 0;
			return result;
		}

		// HTML character references (&#233;, &#xE9;, &eacute;) become the characters.
		public string ReplaceNRCNotations(string sfile, out bool bChange, out int iChanges, bool isFile = true)
		{
			string result = EachField(sfile, isFile, line =>
				Regex.Replace(line, @"&(#[0-9]+|#x[0-9A-Fa-f]+|[A-Za-z][A-Za-z0-9]*);", m => System.Net.WebUtility.HtmlDecode(m.Value)), out iChanges);
			bChange = iChanges > 0;
			return result;
		}

		// values is "tag:sub:sub..." ("034:d:e:f:g"): each coordinate given as hdddmmss becomes
		// hddd.dddddd.
		public string ConvertToDecimalDegrees(string input, string values, out int lCount, bool isFile = true)
		{
			string[] spec = values.Split(':');
			string tag = spec[0].TrimStart('=');
			HashSet<string> codes = new HashSet<string>(spec.Skip(1));
			int count = 0;
			string result = EachField(input, isFile, line =>
			{
				if (helpers.Tag(line) != tag)
					return line;
				string[] parts = line.Split('$');
				for (int p = 1; p < parts.Length; p++)
				{
					if (parts[p].Length < 2 || !codes.Contains(parts[p].Substring(0, 1)))
						continue;
					Match m = Regex.Match(parts[p].Substring(1).Trim(), @"^([NSEWnsew+-]?)(\d{3})(\d{2})(\d{2}(?:\.\d+)?)$");
					if (!m.Success)
						continue;
					double dd = int.Parse(m.Groups[2].Value) + int.Parse(m.Groups[3].Value) / 60.0 +
						double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture) / 3600.0;
					parts[p] = parts[p].Substring(0, 1) + m.Groups[1].Value + dd.ToString("000.000000", CultureInfo.InvariantCulture);
					count++;
				}
				return string.Join("$", parts);
			}, out lCount);
			lCount = count;
			return result;
		}

		// Both rewrite the file in place into mnemonic structure ("=TAG  ii$a...") and return a
		// backup copy of the original. LC text uses "‡" as the subfield mark, MicroLIF "|", with
		// "^" ending a field and "`" a record.
		public string NormalizeLC(ref string sSource)
		{
			return NormalizeStructure(sSource, "‡");
		}

		public string NormalizeMicrolif(ref string sSource)
		{
			return NormalizeStructure(sSource, "|");
		}

		private string NormalizeStructure(string sSource, string mark)
		{
			string backup = helpers.GenerateTempFile();
			File.Copy(sSource, backup, true);
			StringBuilder sb = new StringBuilder();
			foreach (string raw in File.ReadAllText(sSource, FileEncoding).Replace("\r\n", "\n").Split('\n'))
			{
				string line = raw.TrimEnd();
				bool endRecord = line.EndsWith("`");
				line = line.TrimEnd('`', '^').Trim();
				Match m = Regex.Match(line, @"^=?(LDR|[0-9]{3})\s?(.*)$", RegexOptions.IgnoreCase);
				if (m.Success)
				{
					string tag = m.Groups[1].Value.ToUpper(), data = m.Groups[2].Value.Replace(mark, "$");
					if (tag != "LDR" && string.CompareOrdinal(tag, "010") >= 0)
					{
						data = Regex.Replace(data, @"\s*\$\s*([a-z0-9])\s*", "$$$1").TrimStart();
						string ind = data.IndexOf('$') > -1 ? data.Substring(0, data.IndexOf('$')).Replace(" ", "\\") : "";
						data = ind.PadRight(2, '\\').Substring(0, 2) + (data.IndexOf('$') > -1 ? data.Substring(data.IndexOf('$')) : "$a" + data);
					}
					sb.Append("=" + tag + "  " + data.TrimStart()).Append(Environment.NewLine);
				}
				else if (line.Length > 0)
					sb.Append(line).Append(Environment.NewLine);
				if (line.Length == 0 || endRecord)
					sb.Append(Environment.NewLine);
			}
			File.WriteAllText(sSource, Regex.Replace(sb.ToString(), "(" + Environment.NewLine + "){3,}", Environment.NewLine + Environment.NewLine), FileEncoding);
			return backup;
		}

		/// <summary>
		/// Adds a cutter for the main entry (1XX $a, else the title 245 $a without its nonfiling
		/// characters; bTitleOverride always uses the title) to call_field ("090" or "050$b"): as
		/// its $b when the field has none, else in a new field.
		/// </summary>
		public string GenerateCutter(ref string sSource, string call_field, bool bTitleOverride, CutterTypes ctype = CutterTypes.lc,
			Hashtable hOptions = null, bool isFile = true)
		{
			string tag = call_field.TrimStart('=').Substring(0, 3);
			string code = call_field.IndexOf('$') > -1 ? call_field.Substring(call_field.IndexOf('$') + 1, 1) : "b";
			sanborn3table table = ctype == CutterTypes.sanborn3 ? new sanborn3table() : null;
			var records = helpers.ReadRecords(sSource, isFile, FileEncoding);
			foreach (var r in records)
			{
				string entry = null;
				if (!bTitleOverride)
					entry = r.Where(l => Regex.IsMatch(helpers.Tag(l), "^1[01]1$|^100$")).Select(l => helpers.ExtractSubfield(l, "a")).FirstOrDefault(v => v != null)?[0];
				if (entry == null)
				{
					string t = r.FirstOrDefault(l => helpers.Tag(l) == "245");
					string[] a = t == null ? null : helpers.ExtractSubfield(t, "a");
					if (a == null)
						continue;
					int skip = t.Length > 7 && char.IsDigit(t[7]) ? t[7] - '0' : 0;
					entry = a[0].Length > skip ? a[0].Substring(skip) : a[0];
				}
				entry = Regex.Replace(entry, @"[^\p{L}\p{N} ]", "").Trim();
				if (entry.Length == 0)
					continue;
				string c = table != null ? table.FindNearestValue(Capitalize(entry.Split(' ')[0])) : cutter(entry);
				int at = r.FindIndex(l => helpers.Tag(l) == tag);
				if (at > -1 && helpers.ExtractSubfield(r[at], code) == null)
					r[at] = r[at] + "$" + code + "." + c;
				else
				{
					int pos = r.FindIndex(l => string.CompareOrdinal(helpers.Tag(l), tag) > 0 && helpers.Tag(l) != "LDR");
					r.Insert(pos < 0 ? r.Count : pos, "=" + tag + "  \\\\$" + code + "." + c);
				}
				parent_Object?.EventPump("");
			}
			return helpers.WriteRecords(records, isFile, FileEncoding);
		}

		private static string Capitalize(string s)
		{
			return s.Length == 0 ? s : s.Substring(0, 1).ToUpper() + s.Substring(1).ToLower();
		}

		public string cutter(string userinput)
		{
			return cutter(userinput, 2);
		}

		/// <summary>
		/// The Library of Congress cutter table: the initial letter, then up to max digits for the
		/// following letters.
		/// </summary>
		public string cutter(string userinput, int max)
		{
			string s = Regex.Replace(userinput.ToLower(), "[^a-z]", "");
			if (s.Length == 0)
				return "";
			StringBuilder sb = new StringBuilder(s.Substring(0, 1).ToUpper());
			int i = 1;
			if (s.Length > 1)
			{
				char first = s[0], second = s[1];
				string d;
				if ("aeiou".IndexOf(first) > -1)
					d = Pick(second, "b2d3l4m4n5p6r7s8t8u9v9w9x9y9");
				else if (first == 's')
					d = second == 'c' && s.Length > 2 && s[2] == 'h' ? "3" : Pick(second, "a2e4h5i5m6n6o6p6t7u8w9x9y9z9");
				else if (first == 'q' && second == 'u')
				{
					i = 2;
					d = s.Length > 2 ? Pick(s[2], "a3e4i5o6r7t8y9") : "";
				}
				else if (first == 'q')
					d = "2";
				else
					d = Pick(second, "a3e4i5o6r7u8y9");
				if (d == "")
					d = "2";
				sb.Append(d);
				i += first == 's' && d == "3" ? 2 : 1;
			}
			// Further letters use the expansion table.
			for (; i < s.Length && sb.Length - 1 < max; i++)
				sb.Append(s[i] <= 'd' ? '3' : s[i] <= 'h' ? '4' : s[i] <= 'l' ? '5' : s[i] <= 'o' ? '6' : s[i] <= 's' ? '7' : s[i] <= 'v' ? '8' : '9');
			return sb.ToString();
		}

		// The digit for letter c in a "letter digit" table; a letter between two entries takes
		// the lower one.
		private static string Pick(char c, string table)
		{
			string d = "";
			for (int i = 0; i < table.Length; i += 2)
			{
				if (table[i] <= c)
					d = table[i + 1].ToString();
			}
			return d;
		}
	}
}
