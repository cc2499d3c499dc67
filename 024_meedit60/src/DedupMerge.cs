using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using static meedit60.meedit60;

namespace meedit60
{
	/// <summary>
	/// Finds duplicate records by a match field, and merges fields from a second file into the
	/// records that match.
	/// </summary>
	internal class DedupMerge
	{
		internal meedit60 parent_Object = null;
		internal double merge_confidence_value = 0.7;
		internal Merge_Options private_merge_options;

		private Encoding FileEncoding
		{
			get { return parent_Object != null ? parent_Object.FileEncoding : new UTF8Encoding(false); }
		}

		/// <summary>
		/// sControlField names the match field(s) ("020", "245$a", several joined by ","). Records
		/// whose values agree are duplicates. sDedupField ("=005") picks the one kept: the highest
		/// value of that field; without it the first is kept. removedups keeps one of each set and
		/// writes the others to sDedupFile; printunique keeps only records without duplicates and
		/// writes every duplicated one to sDedupFile. count is the number of records moved.
		/// </summary>
		public string DeDupRecords(string sSource, string sDedupFile, string sControlField, string sDedupField,
			DedupOptions opts, out int count, bool fuzzymatch = false, int iConfidence = 0)
		{
			count = 0;
			var records = helpers.ReadRecords(sSource, true, FileEncoding);
			string[] keys = sControlField.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			List<List<int>> groups = new List<List<int>>();
			List<string> groupKeys = new List<string>();
			Dictionary<string, int> exact = new Dictionary<string, int>();
			double confidence = iConfidence > 0 ? iConfidence / 100.0 : 0.75;

			for (int i = 0; i < records.Count; i++)
			{
				string key = MatchKey(records[i], keys);
				int g = -1;
				if (key.Length > 0)
				{
					if (!exact.TryGetValue(key, out g))
						g = -1;
					if (g == -1 && fuzzymatch)
						g = groupKeys.FindIndex(k => k.Length > 0 && StringExtensions.FuzzyEquals(k, key, confidence));
				}
				if (g == -1)
				{
					groups.Add(new List<int>());
					groupKeys.Add(key);
					g = groups.Count - 1;
					if (key.Length > 0)
						exact[key] = g;
				}
				groups[g].Add(i);
				parent_Object?.EventPump("");
			}

			bool[] keep = new bool[records.Count];
			foreach (var g in groups)
			{
				if (opts == DedupOptions.printunique)
				{
					keep[g[0]] = g.Count == 1;
					continue;
				}
				int best = g[0];
				if (!string.IsNullOrEmpty(sDedupField))
					best = g.OrderByDescending(i => FieldValue(records[i], sDedupField.TrimStart('=')), StringComparer.Ordinal).First();
				keep[best] = true;
			}

			var kept = records.Where((r, i) => keep[i]).ToList();
			var moved = records.Where((r, i) => !keep[i]).ToList();
			count = moved.Count;
			if (!string.IsNullOrEmpty(sDedupFile))
				helpers.WriteRecords(moved, true, FileEncoding, sDedupFile);
			return helpers.WriteRecords(kept, true, FileEncoding);
		}

		// The normalized values of the match fields: lower case, punctuation and spacing dropped.
		private static string MatchKey(List<string> record, string[] keys)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string k in keys)
			{
				string v = FieldValue(record, k.Trim().TrimStart('='));
				sb.Append(Regex.Replace(v.ToLower(), @"[\p{P}\s]+", " ").Trim()).Append('|');
			}
			string s = sb.ToString();
			return s.Trim('|').Length == 0 ? "" : s;
		}

		// "020" gives the data of the first 020 without its subfield codes, "020$a" its first $a.
		private static string FieldValue(List<string> record, string spec)
		{
			if (spec.Length < 3)
				return "";
			string tag = spec.Substring(0, 3);
			string line = record.FirstOrDefault(l => helpers.Tag(l).Equals(tag, StringComparison.OrdinalIgnoreCase));
			if (line == null)
				return "";
			if (spec.Length > 4 && spec[3] == '$')
			{
				string[] v = helpers.ExtractSubfield(line, spec.Substring(4, 1));
				return v == null ? "" : v[0];
			}
			string data = helpers.Data(line);
			if (data.Length > 2 && data[2] == '$')
				data = data.Substring(2);
			return Regex.Replace(data, @"\$[a-z0-9]", " ").Trim();
		}

		/// <summary>
		/// Adds fields from the records in sMerge to the matching records of sSource and writes all
		/// source records to sSave. The identifier is a field ("=020") or "=marc21" (LCCN 010,
		/// ISBN 020, ISSN 022, system number 035, 001, then title 245$a, in that order). stype lists
		/// the tags to take (blank or "*" takes all but the leader and 001/003/005/008). With
		/// boverlay, a field the record already holds is not added twice; with boverlayexisting,
		/// the fields of those tags are replaced. Returns the number of records merged, -1 on error.
		/// </summary>
		public int Merge_MARC21_Records(string sSource, string sSave, string sMerge, string identifier, int position,
			string stype, bool boverlay, string User_Defined_Field = null, bool boverlayexisting = false)
		{
			try
			{
				var source = helpers.ReadRecords(sSource, true, FileEncoding);
				var merge = helpers.ReadRecords(sMerge, true, FileEncoding);
				string[] ids = identifier.TrimStart('=').ToLower() == "marc21"
					? new string[] { "010$a", "020$a", "022$a", "035$a", "001", "245$a" }
					: new string[] { identifier.TrimStart('=') };
				HashSet<string> tags = new HashSet<string>((stype ?? "").Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
				bool all = tags.Count == 0 || tags.Contains("*");
				int merged = 0;

				foreach (var rec in source)
				{
					List<string> match = null;
					foreach (string id in ids)
					{
						string key = MatchKey(rec, new string[] { id });
						if (key.Length == 0)
							continue;
						match = merge.FirstOrDefault(m => MatchKey(m, new string[] { id }) == key);
						if (match != null)
							break;
					}
					if (match == null)
						continue;
					var take = match.Where(l =>
					{
						string t = helpers.Tag(l).ToUpper();
						return all ? t != "LDR" && t != "000" && t != "001" && t != "003" && t != "005" && t != "008" : tags.Contains(t);
					}).ToList();
					if (boverlayexisting)
					{
						var replaced = new HashSet<string>(take.Select(l => helpers.Tag(l)));
						rec.RemoveAll(l => replaced.Contains(helpers.Tag(l)));
					}
					foreach (string l in take)
					{
						if (boverlay && rec.Contains(l))
							continue;
						int at = rec.FindIndex(x => string.CompareOrdinal(helpers.Tag(x), helpers.Tag(l)) > 0 && helpers.Tag(x).ToUpper() != "LDR");
						if (at < 0)
							rec.Add(l);
						else
							rec.Insert(at, l);
					}
					merged++;
					parent_Object?.EventPump("");
				}
				helpers.WriteRecords(source, true, FileEncoding, sSave);
				return merged;
			}
			catch (Exception ex)
			{
				if (parent_Object != null)
					parent_Object.LastError = ex.Message;
				return -1;
			}
		}
	}
}
