/*
 * Loads a tab-separated key/value table from a resource and maps a string to its first letter (or
 * "A" for a digit) plus the value of its exact or nearest sorted key; the constructor fills alist
 * and masterh before FindNearestValue reads them. Compute returns an edit distance.
 */
using meedit60.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace meedit60
{
	internal class sanborn3table
	{
		public Dictionary<string, int> resultset = new Dictionary<string, int>();

		public Hashtable masterh = new Hashtable();

		public ArrayList alist = new ArrayList();

		public List<string> lstStringsToCheck = new List<string>();

		public sanborn3table()
		{
			// Each non-blank line needs a tab: the first column becomes a key in alist and
			// masterh, the second its value; a repeated key makes Hashtable.Add throw.
			foreach (string item in Resources.sanborn3table.Split(new string[1]
			{
				Environment.NewLine
			}, StringSplitOptions.RemoveEmptyEntries).ToList())
			{
				if (item.Trim().Length > 0)
				{
					string[] array = item.Split("\t".ToCharArray());
					alist.Add(array[0]);
					masterh.Add(array[0], array[1]);
				}
			}
		}

		public string FindNearestValue(string baseString)
		{
			ArrayList arrayList = new ArrayList(alist);
			string text = baseString.Substring(0, 1);
			if (helpers.IsNumeric(text))
			{
				text = "A";
			}
			if (arrayList.IndexOf(baseString) == -1)
			{
				arrayList.Add(baseString);
				arrayList.Sort();
				int num = arrayList.IndexOf(baseString);
				if (num < arrayList.Count - 1)
				{
					// After sorting, a following key that contains baseString (e.g. "Abc" after
					// "Ab") is preferred; otherwise the preceding key is used.
					if (arrayList[num + 1].ToString().IndexOf(baseString) > -1)
					{
						text += masterh[(string)arrayList[num + 1]].ToString();
					}
					else if (num > 0)
					{
						text += masterh[(string)arrayList[num - 1]].ToString();
					}
					else
					{
						try
						{
							text += masterh[(string)arrayList[0]].ToString();
						}
						catch
						{
							text += "10";
						}
					}
				}
				else if (num > 0)
				{
					text += masterh[(string)arrayList[num - 1]].ToString();
				}
				else
				{
					text += masterh[(string)arrayList[0]].ToString();
				}
			}
			else
			{
				text += masterh[(string)arrayList[arrayList.IndexOf(baseString)]].ToString();
			}
			return text;
		}

		/// <summary>
		/// Levenshtein distance: array[i, j] holds the edits between the first i characters of s
		/// and the first j of t, so "cat" and "cut" give 1.
		/// </summary>
		public int Compute(string s, string t)
		{
			int length = s.Length;
			int length2 = t.Length;
			int[,] array = new int[length + 1, length2 + 1];
			if (length == 0)
			{
				return length2;
			}
			if (length2 == 0)
			{
				return length;
			}
			for (int num = 0; num <= length; array[num, 0] = num++)
			{
			}
			for (int num2 = 0; num2 <= length2; array[0, num2] = num2++)
			{
			}
			for (int i = 1; i <= length; i++)
			{
				for (int j = 1; j <= length2; j++)
				{
					int num3 = t[j - 1] == s[i - 1] ? 0 : 1;
					array[i, j] = Math.Min(Math.Min(array[i - 1, j] + 1, array[i, j - 1] + 1), array[i - 1, j - 1] + num3);
				}
			}
			return array[length, length2];
		}
	}
}
