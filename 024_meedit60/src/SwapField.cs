using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
	/// <summary>
	/// Moves or copies subfields from one field into another.
	/// SourceArgs: tag, indicators ("**" any), subfield codes, text the field must hold.
	/// DestArgs: tag, indicators, subfield codes (the n-th source code goes to the n-th code here,
	/// else keeps its own), text the field must hold, "true" when that text is a regular expression.
	/// lOptions: [0] 1 keeps the source (copy), [1] 1 adds to an existing destination field,
	/// [2] 1 sorts the destination's subfields, [3] 1 makes one new field per swapped subfield.
	/// </summary>
	internal class SwapField
	{
		internal meedit60 parent_Object = null;
		internal Encoding FileEncoding = new UTF8Encoding(false);

		public string Swap_Fields(ref string sSource, ref string[] SourceArgs, ref string[] DestArgs, ref int[] lOptions, out int lCount, bool isFile = true)
		{
			int count = 0;
			string stag = SourceArgs[0].TrimStart('='), sind = SourceArgs.Length > 1 ? SourceArgs[1] : "**";
			string scodes = SourceArgs.Length > 2 ? SourceArgs[2] : "", sfind = SourceArgs.Length > 3 ? SourceArgs[3] : "";
			string dtag = DestArgs[0].TrimStart('='), dind = DestArgs.Length > 1 && DestArgs[1].Length == 2 ? DestArgs[1] : "\\\\";
			string dcodes = DestArgs.Length > 2 ? DestArgs[2] : "", dfind = DestArgs.Length > 3 ? DestArgs[3] : "";
			bool dregex = DestArgs.Length > 4 && DestArgs[4].ToLower() == "true";
			bool copy = lOptions.Length > 0 && lOptions[0] == 1, toExisting = lOptions.Length > 1 && lOptions[1] == 1;
			bool sortDest = lOptions.Length > 2 && lOptions[2] == 1, onePer = lOptions.Length > 3 && lOptions[3] == 1;
			if (string.IsNullOrEmpty(sind))
				sind = "**";

			var records = helpers.ReadRecords(sSource, isFile, FileEncoding);
			for (int rec = 0; rec < records.Count; rec++)
			{
				var r = records[rec];
				List<string> moved = new List<string>();
				for (int i = 0; i < r.Count; i++)
				{
					string line = r[i];
					if (helpers.Tag(line) != stag || line.Length < 9 || !IndMatch(line.Substring(6, 2), sind) || (sfind.Length > 0 && line.IndexOf(sfind) < 0))
						continue;
					string[] parts = line.Substring(8).Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
					List<string> keep = new List<string>();
					foreach (string p in parts)
					{
						int at = scodes.IndexOf(p[0]);
						if (scodes.Length == 0 || at > -1)
							moved.Add((at > -1 && at < dcodes.Length ? dcodes[at] : p[0]) + p.Substring(1));
						else
							keep.Add(p);
					}
					if (!copy && keep.Count < parts.Length)
					{
						if (keep.Count == 0)
						{
							r.RemoveAt(i--);
							continue;
						}
						r[i] = line.Substring(0, 8) + "$" + string.Join("$", keep);
					}
				}
				if (moved.Count == 0)
					continue;
				count += moved.Count;
				int existing = r.FindIndex(l => helpers.Tag(l) == dtag && (dfind.Length == 0 || (dregex ? Regex.IsMatch(l, dfind) : l.IndexOf(dfind) > -1)));
				if (toExisting && existing > -1)
					r[existing] = Build(r[existing].Substring(0, 8), r[existing].Substring(8).Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries).Concat(moved), sortDest);
				else
				{
					var fields = onePer ? moved.Select(m => new[] { m }) : new[] { moved.ToArray() };
					int pos = r.FindIndex(l => string.CompareOrdinal(helpers.Tag(l), dtag) > 0 && helpers.Tag(l).ToUpper() != "LDR");
					foreach (var f in fields)
					{
						r.Insert(pos < 0 ? r.Count : pos++, Build("=" + dtag + "  " + dind, f, sortDest));
					}
				}
				helpers.LogString((rec + 1).ToString(), "", dtag, "Swap Field:");
				parent_Object?.EventPump("");
			}
			lCount = count;
			return helpers.WriteRecords(records, isFile, FileEncoding);
		}

		private static bool IndMatch(string ind, string pattern)
		{
			for (int i = 0; i < 2 && i < pattern.Length; i++)
			{
				if (pattern[i] != '*' && pattern[i] != ind[i] && !(pattern[i] == ' ' && ind[i] == '\\'))
					return false;
			}
			return true;
		}

		private static string Build(string head, IEnumerable<string> subfields, bool sort)
		{
			var list = sort ? subfields.OrderBy(s => s[0]).ToList() : subfields.ToList();
			return head + "$" + string.Join("$", list);
		}
	}
}
