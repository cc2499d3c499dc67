using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace meedit60
{
	/// <summary>
	/// Sorts fields inside each record, or the records of a file by a field's value.
	/// </summary>
	internal class SortClass
	{
		internal meedit60 parent_Object = null;
		internal Encoding FileEncoding = new UTF8Encoding(false);

		// LDR first, then the tags in number order. With b880, an 880 sorts by the tag its $6 links
		// to; b880interfile puts it right after that field.
		public string SortFields(ref string sSource, bool b880 = false, bool b880interfile = false, bool bfile = true)
		{
			var records = helpers.ReadRecords(sSource, bfile, FileEncoding);
			foreach (var r in records)
			{
				var sorted = r.Select((l, i) => new { l, i })
					.OrderBy(x => FieldKey(x.l, b880 || b880interfile, b880interfile)).ThenBy(x => x.i)
					.Select(x => x.l).ToList();
				r.Clear();
				r.AddRange(sorted);
			}
			return helpers.WriteRecords(records, bfile, FileEncoding);
		}

		private static double FieldKey(string line, bool b880, bool interfile)
		{
			string tag = helpers.Tag(line);
			if (tag.ToLower() == "ldr")
				return -1;
			int t;
			if (!int.TryParse(tag, out t))
				return 1000;
			if (t == 880 && b880)
			{
				int p = line.IndexOf("$6");
				int linked;
				if (p > -1 && line.Length >= p + 5 && int.TryParse(line.Substring(p + 2, 3), out linked))
					return interfile ? linked + 0.5 : 880 + linked / 1000.0;
			}
			return t;
		}

		// The listed tags keep their place in the record; all other fields are sorted by tag
		// around them.
		public string SortCustomFields(ref string sSource, ref string[] fields, bool bText = false)
		{
			HashSet<string> excluded = new HashSet<string>(fields.Select(f => f.ToUpper()));
			var records = helpers.ReadRecords(sSource, !bText, FileEncoding);
			foreach (var r in records)
			{
				List<int> slots = new List<int>();
				for (int i = 0; i < r.Count; i++)
				{
					if (!excluded.Contains(helpers.Tag(r[i]).ToUpper()))
						slots.Add(i);
				}
				var sorted = slots.Select(i => r[i]).Select((l, i) => new { l, i })
					.OrderBy(x => FieldKey(x.l, false, false)).ThenBy(x => x.i).Select(x => x.l).ToList();
				for (int i = 0; i < slots.Count; i++)
					r[slots[i]] = sorted[i];
			}
			return helpers.WriteRecords(records, !bText, FileEncoding);
		}

		// Records in order of the first field of the tag ("245" or "245$a"); with nonfiling, the
		// number of characters in the field's second indicator is skipped.
		public string SortByTag(ref string sSource, string tag, bool bNonfiling, bool reversesort = false)
		{
			var records = helpers.ReadRecords(sSource, true, FileEncoding);
			var keyed = records.Select(r => SortValue(r, tag, bNonfiling));
			var sorted = records.Zip(keyed, (r, k) => new { r, k }).OrderBy(x => x.k, StringComparer.OrdinalIgnoreCase).Select(x => x.r).ToList();
			if (reversesort)
				sorted.Reverse();
			return helpers.WriteRecords(sorted, true, FileEncoding);
		}

		public string ReverseOrder(ref string sSource, bool reversesort)
		{
			var records = helpers.ReadRecords(sSource, true, FileEncoding);
			if (reversesort)
				records.Reverse();
			return helpers.WriteRecords(records, true, FileEncoding);
		}

		// Records in natural (number-aware) order of the tag's value.
		public string SortByControlNumber(ref string sSource, string tag)
		{
			var records = helpers.ReadRecords(sSource, true, FileEncoding);
			NumericComparer nc = new NumericComparer();
			var sorted = records.Select((r, i) => new { r, k = SortValue(r, tag, false), i })
				.OrderBy(x => x.k, Comparer<string>.Create((a, b) => a == b ? 0 : nc.Compare(a, b))).ThenBy(x => x.i)
				.Select(x => x.r).ToList();
			return helpers.WriteRecords(sorted, true, FileEncoding);
		}

		public string SortByAuthor(ref string sSource, string author_tag, string title_tag)
		{
			var records = helpers.ReadRecords(sSource, true, FileEncoding);
			var sorted = records.OrderBy(r => SortValue(r, author_tag, false), StringComparer.OrdinalIgnoreCase)
				.ThenBy(r => SortValue(r, title_tag, true), StringComparer.OrdinalIgnoreCase).ToList();
			return helpers.WriteRecords(sorted, true, FileEncoding);
		}

		// Sorts only the 0XX fields of each record; the other fields stay where they are.
		public string Sort0xxFields(ref string sSource, bool bfile = true)
		{
			var records = helpers.ReadRecords(sSource, bfile, FileEncoding);
			foreach (var r in records)
			{
				List<int> slots = new List<int>();
				for (int i = 0; i < r.Count; i++)
				{
					if (helpers.Tag(r[i]).StartsWith("0"))
						slots.Add(i);
				}
				var sorted = slots.Select(i => r[i]).Select((l, i) => new { l, i })
					.OrderBy(x => FieldKey(x.l, false, false)).ThenBy(x => x.i).Select(x => x.l).ToList();
				for (int i = 0; i < slots.Count; i++)
					r[slots[i]] = sorted[i];
			}
			return helpers.WriteRecords(records, bfile, FileEncoding);
		}

		private static string SortValue(List<string> record, string tag, bool bNonfiling)
		{
			tag = tag.TrimStart('=');
			string code = tag.Length > 4 && tag[3] == '$' ? tag.Substring(4, 1) : null;
			// an x in the tag ("1xx") stands for any digit
			string pattern = "^" + tag.Substring(0, Math.Min(3, tag.Length)).ToLower().Replace("x", "[0-9]") + "$";
			string line = record.FirstOrDefault(l => System.Text.RegularExpressions.Regex.IsMatch(helpers.Tag(l).ToLower(), pattern));
			if (line == null)
				return "";
			string data = helpers.Data(line);
			int skip = 0;
			if (bNonfiling && data.Length > 2 && char.IsDigit(data[1]))
				skip = data[1] - '0';
			string text;
			if (code != null)
			{
				string[] v = helpers.ExtractSubfield(line, code);
				text = v == null ? "" : v[0];
			}
			else
			{
				if (data.Length > 2 && data[2] == '$')
					data = data.Substring(2);
				text = System.Text.RegularExpressions.Regex.Replace(data, @"\$[a-z0-9]", " ").Trim();
			}
			if (skip > 0 && text.Length > skip)
				text = text.Substring(skip);
			return text;
		}
	}
}
