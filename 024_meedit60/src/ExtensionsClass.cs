/*
 * String extensions: one tests whether a string ends with any of the given characters, the other
 * splits on a whole-string separator and keeps empty entries.
 */
using System;

namespace meedit60
{
	internal static class ExtensionsClass
	{
		// Extension Method For Array
		public static bool EndsWithArray(this string s, char[] vals)
		{
			foreach (char c in vals)
			{
				if (s.EndsWith(c.ToString()))
					return true;
			}
			return false;
		}

		public static string[] Split(this string str, string splitter)
		{
			return str.Split(new string[] {splitter}, StringSplitOptions.None);
		}
	}
}
