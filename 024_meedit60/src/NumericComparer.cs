/*
 * Orders two strings with StringLogicalComparer; any other pair of values compares as less.
 */
using System.Collections;

namespace meedit60
{
	public class NumericComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			if (x is string && y is string)
			{
				return StringLogicalComparer.Compare((string)x, (string)y);
			}
			return -1;
		}
	}
}
