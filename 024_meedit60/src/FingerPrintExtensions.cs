using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace meedit60
{
	/// <summary>
	/// Key-collision fingerprints of headings: two headings that differ only in case, accents,
	/// punctuation or word order get the same key.
	/// </summary>
	public static class FingerPrintExtensions
	{
		public static string fingerprint(string s)
		{
			if (string.IsNullOrEmpty(s)) return "";
			var sb = new StringBuilder();
			foreach (char c in s.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD))
			{
				var cat = CharUnicodeInfo.GetUnicodeCategory(c);
				if (cat == UnicodeCategory.NonSpacingMark) continue;
				sb.Append(char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) ? c : ' ');
			}
			var tokens = sb.ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Distinct().OrderBy(t => t, StringComparer.Ordinal);
			return string.Join(" ", tokens);
		}
	}
}
