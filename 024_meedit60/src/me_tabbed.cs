using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
	/// <summary>
	/// Turns delimited text (one row a record) into mnemonic records. Each item of arr_args maps a
	/// column: lng_Tab (column, from 0), str_MARC_Field ("245$a"; a leading "*" joins it to the
	/// field the same key made before), str_Indicators and str_Punc (added after the value), as the
	/// callers' T_Fields structs hold them. dictOptions: "delimiter" (tab), "qualifier" ("),
	/// "ldr", "008" (the fixed data of each record) and "ignore_header" ("true" skips row one).
	/// pfiling_list holds the leading articles that set the 245's nonfiling indicator.
	/// </summary>
	internal class me_tabbed
	{
		internal meedit60 parent_Object = null;
		internal Encoding FileEncoding = new UTF8Encoding(false);

		public bool ProcessFile(string sSource, string sDest, Dictionary<string, string> dictOptions, ArrayList arr_args, ArrayList pfiling_list = null)
		{
			try
			{
				string delim = Opt(dictOptions, "delimiter", "\t"), qual = Opt(dictOptions, "qualifier", "\"");
				string ldr = Opt(dictOptions, "ldr", "00000nam  2200000Ia 4500"), f008 = Opt(dictOptions, "008", "");
				bool skipHeader = Opt(dictOptions, "ignore_header", "false").ToLower() == "true";
				List<List<string>> records = new List<List<string>>();
				int row = 0;
				foreach (string line in File.ReadAllLines(sSource, FileEncoding))
				{
					if (row++ == 0 && skipHeader || line.Trim().Length == 0)
						continue;
					string[] data = Split(line, delim, qual);
					List<string> rec = new List<string> { "=LDR  " + ldr };
					if (f008.Length > 0)
						rec.Add("=008  " + f008);
					foreach (dynamic arg in arr_args)
					{
						int col = arg.lng_Tab;
						string map = arg.str_MARC_Field, ind = arg.str_Indicators ?? "", punc = arg.str_Punc ?? "";
						if (col >= data.Length || string.IsNullOrWhiteSpace(map) || data[col].Trim().Length == 0)
							continue;
						bool join = map.StartsWith("*");
						map = map.TrimStart('*');
						string tag = map.Substring(0, 3), code = map.IndexOf('$') > -1 ? map.Substring(map.IndexOf('$') + 1, 1) : "a";
						string value = data[col].Trim() + punc;
						int at = join ? rec.FindLastIndex(l => helpers.Tag(l) == tag) : -1;
						if (at > -1)
							rec[at] += "$" + code + value;
						else if (string.CompareOrdinal(tag, "010") < 0)
							rec.Add("=" + tag + "  " + value);
						else
							rec.Add("=" + tag + "  " + (ind.Replace(" ", "\\") + "\\\\").Substring(0, 2) + "$" + code + value);
					}
					if (pfiling_list != null)
					{
						int t = rec.FindIndex(l => helpers.Tag(l) == "245");
						string article = t < 0 ? null : pfiling_list.Cast<object>().Select(o => o.ToString() + " ")
							.FirstOrDefault(a => rec[t].Substring(10).StartsWith(a, StringComparison.OrdinalIgnoreCase));
						if (article != null && article.Length < 10)
							rec[t] = rec[t].Substring(0, 7) + article.Length + rec[t].Substring(8);
					}
					records.Add(rec.OrderBy(l => helpers.Tag(l) == "LDR" ? "" : helpers.Tag(l), StringComparer.Ordinal).ToList());
					parent_Object?.EventPump("");
				}
				helpers.WriteRecords(records, true, FileEncoding, sDest);
				return true;
			}
			catch (Exception ex)
			{
				if (parent_Object != null)
					parent_Object.LastError = ex.Message;
				return false;
			}
		}

		private static string Opt(Dictionary<string, string> d, string key, string def)
		{
			string v;
			return d != null && d.TryGetValue(key, out v) && !string.IsNullOrEmpty(v) ? v : def;
		}

		// Splits one row; a delimiter inside qualifiers ("a, b") stays in the value.
		private static string[] Split(string line, string delim, string qual)
		{
			List<string> cols = new List<string>();
			StringBuilder cur = new StringBuilder();
			bool inQ = false;
			for (int i = 0; i < line.Length; i++)
			{
				if (qual.Length > 0 && string.CompareOrdinal(line, i, qual, 0, qual.Length) == 0)
				{
					inQ = !inQ;
					i += qual.Length - 1;
				}
				else if (!inQ && string.CompareOrdinal(line, i, delim, 0, delim.Length) == 0)
				{
					cols.Add(cur.ToString());
					cur.Clear();
					i += delim.Length - 1;
				}
				else
					cur.Append(line[i]);
			}
			cols.Add(cur.ToString());
			return cols.ToArray();
		}
	}
}
