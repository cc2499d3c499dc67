using System;

namespace Mac_MarcEdit
{
	public partial class frmExpressionStoreController
	{
		/// <summary>Lists the stored expressions whose name, description or expression holds the term (all with showAll).</summary>
		void SearchKeyword(string term, bool showAll)
		{
			SearchResults.ClearItems();
			for (int i = 0; i < keyword_expressions.Count; i++)
				if (showAll || keyword_expressions[i].IndexOf(term ?? "", StringComparison.OrdinalIgnoreCase) > -1)
					SearchResults.Add(new TObject(i + ": " + name_expressions[i]));
			SearchResults.ReloadData();
		}

		/// <summary>Lists the stored expressions whose name holds the term.</summary>
		void SearchName(string term)
		{
			SearchResults.ClearItems();
			for (int i = 0; i < name_expressions.Count; i++)
				if (name_expressions[i].IndexOf(term ?? "", StringComparison.OrdinalIgnoreCase) > -1)
					SearchResults.Add(new TObject(i + ": " + name_expressions[i]));
			SearchResults.ReloadData();
		}
	}

	/// <summary>Column numbers of a TableController row (TObject.column1 is Column0).</summary>
	public enum TObjectColumns { Column0, Column1, Column2, Column3, Column4, Column5, Column6, Column7, Column8, Column9 }

	/// <summary>Fuzzy comparisons of headings (clustering, help search), through the FuzzySharp package.</summary>
	public static class FuzzyStringExtensions
	{
		/// <summary>The number of single-character edits that turn one string into the other.</summary>
		public static int LevenshteinDistance(this string a, string b, bool caseSensitive)
		{
			a = a ?? ""; b = b ?? "";
			if (!caseSensitive) { a = a.ToLowerInvariant(); b = b.ToLowerInvariant(); }
			var d = new int[b.Length + 1];
			for (int j = 0; j <= b.Length; j++) d[j] = j;
			for (int i = 1; i <= a.Length; i++)
			{
				int prev = d[0]; d[0] = i;
				for (int j = 1; j <= b.Length; j++)
				{
					int t = d[j];
					d[j] = Math.Min(Math.Min(d[j] + 1, d[j - 1] + 1), prev + (a[i - 1] == b[j - 1] ? 0 : 1));
					prev = t;
				}
			}
			return d[b.Length];
		}

		/// <summary>A similarity from 0 to 1 that weighs whole, partial and token-order matches.</summary>
		public static double FuzzyMatch(this string a, string b)
		{
			return FuzzySharp.Fuzz.WeightedRatio(a ?? "", b ?? "") / 100.0;
		}

		/// <summary>True when the best partial match scores at least the threshold (0 to 100).</summary>
		public static bool FuzzyEquals_Optimized(this string a, string b, int threshold)
		{
			if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;
			return FuzzySharp.Fuzz.PartialRatio(a.ToLowerInvariant(), b.ToLowerInvariant()) >= threshold;
		}
	}
}
