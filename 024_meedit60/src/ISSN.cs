/*
 * Validates an ISSN: once dashes and outer spaces are removed it must have eight characters, and
 * the mod-11 complement of the first seven digits, weighted 8 down to 2, must match the last.
 */
using System;

namespace meedit60
{
	public class ISSN
	{
		public bool ValidateISSN(string a)
		{
			a = a.Replace("-", "").Trim();
			int c = 0;
			int e = 0;
			int m = 8;
			int n = 0;
			int p = 0;
			int s = 0;
			c = a.Length;
			if (c != 8)
			{
				return false;
			}
			try
			{
				if (a.Substring(a.Length - 1, 1).ToLower() == "x")
				{
					s = -1;
				}
				else
				{
					s = Convert.ToInt32(a.Substring(a.Length - 1, 1));
				}
				n = 0;
				m = 8;
				while (n < c - 1)
				{
					p += Convert.ToInt32(a.Substring(n, 1)) * m;
					n++;
					m--;
				}
				e = p % 11;
				if (e != 0)
				{
					e = 11 - e;
				}
				// A computed 10 and a final X both become -1, so they compare equal.
				if (e == 10)
				{
					e = -1;
				}
				if (e == s)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
		}
	}
}
