/*
 * Orders key strings character by character by code unit value; when one is a prefix of the other,
 * the shorter sorts first. For example AB sorts before ABC, and B sorts after AZ because B exceeds
 * A at position 0.
 */
using System.Collections.Generic;

namespace zennoTro.Temp
{
    internal class TempTableIndexComparer : IComparer<string>
    {
        public int Compare(string s1, string s2)
        {
            int len1 = s1.Length;
            int len2 = s2.Length;
            for (int i = 0; i < len1 && i < len2; i++)
            {
                if (s1[i] > s2[i]) return 1;
                if (s1[i] < s2[i]) return -1;
            }
            if (len1 > len2)
            {
                return 1;
            }
            if (len1 < len2)
            {
                return -1;
            }
            return 0;
        }
    }
}
