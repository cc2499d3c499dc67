using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace teltaRia
{
	/// <summary>
	/// A romanization table read both ways, longest match first. Lower-case pairs are given; the
	/// capitalized and all-capital forms are made from them.
	/// </summary>
	internal class TranslitTable
	{
		readonly List<KeyValuePair<string, string>> toLatin = new List<KeyValuePair<string, string>>();
		readonly List<KeyValuePair<string, string>> fromLatin = new List<KeyValuePair<string, string>>();

		internal TranslitTable(string pairs, bool hasCase = true)
		{
			foreach (string p in pairs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = p.Split('=');
				Add(kv[0], kv[1]);
				if (!hasCase) continue;
				string up = kv[0].ToUpperInvariant();
				if (up == kv[0]) continue;
				string cap = Cap(kv[1]);
				Add(up, cap);
				if (kv[1].Length > 1 && kv[1].ToUpperInvariant() != cap) fromLatin.Add(new KeyValuePair<string, string>(kv[1].ToUpperInvariant().Normalize(NormalizationForm.FormC), up));
			}
			toLatin.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
			fromLatin.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
		}

		static string Cap(string s)
		{
			int i = 0;
			while (i < s.Length && !char.IsLetter(s[i])) i++;
			return i < s.Length ? s.Substring(0, i) + char.ToUpperInvariant(s[i]) + s.Substring(i + 1) : s;
		}

		void Add(string script, string latin)
		{
			toLatin.Add(new KeyValuePair<string, string>(script, latin));
			if (!fromLatin.Any(x => x.Key == latin)) fromLatin.Add(new KeyValuePair<string, string>(latin.Normalize(NormalizationForm.FormC), script));
		}

		static string Run(string s, List<KeyValuePair<string, string>> table)
		{
			if (string.IsNullOrEmpty(s)) return s ?? "";
			s = s.Normalize(NormalizationForm.FormC);
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length;)
			{
				var hit = table.FirstOrDefault(kv => kv.Key.Length > 0 && string.CompareOrdinal(s, i, kv.Key, 0, kv.Key.Length) == 0);
				if (hit.Key == null) { sb.Append(s[i]); i++; }
				else { sb.Append(hit.Value); i += hit.Key.Length; }
			}
			return sb.ToString();
		}

		internal string ToLatin(string s) { return Run(s, toLatin); }
		internal string FromLatin(string s) { return Run(s, fromLatin); }
	}
}
