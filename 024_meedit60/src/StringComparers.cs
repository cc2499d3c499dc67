using NaturalSort.Extension;

namespace meedit60
{
	/// <summary>
	/// Natural ("file2" before "file10") string order, through the NaturalSort.Extension package.
	/// </summary>
	internal static class StringLogicalComparer
	{
		private static readonly System.Collections.Generic.IComparer<string> natural = System.StringComparison.OrdinalIgnoreCase.WithNaturalSort();

		public static int Compare(string x, string y)
		{
			return natural.Compare(x, y);
		}
	}

	/// <summary>
	/// Fuzzy string equality, through the FuzzySharp package: the similarity ratio (0 to 1) must
	/// reach the threshold.
	/// </summary>
	internal static class StringExtensions
	{
		public static bool FuzzyEquals(string a, string b, double threshold)
		{
			return FuzzySharp.Fuzz.Ratio(a ?? "", b ?? "") / 100.0 >= threshold;
		}
	}
}
