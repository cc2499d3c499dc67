using System.Collections.Generic;

namespace zennoTro.Temp
{
    /// <summary>
    /// Binary search by prefix over keys sorted by TempTableIndexComparer.
    /// </summary>
    internal class TempTableIndexSearcher
    {
        // Returns index of x if it is present in arr.
        public int FindFirst(IList<string> SortedList, string toSearch)
        {
            return FindFirst(SortedList, toSearch, 0, SortedList.Count - 1);
        }

        // Returns index of x if it is present in arr.
        private int FindFirst(IList<string> SortedList, string toSearch, int nMin, int nMax)
        {
            if (nMax < nMin) return -1;
            // If found at mid, then return it
            // Else If x greater, ignore left half 
            // Else ignore right half

            int mid = (nMin + nMax) / 2;
            // A key that starts with the search text counts as equal, so the matches form one
            // contiguous run.
            switch (Compare(toSearch, SortedList[mid]))
            {
                case CompareResult.lesser:
                    return FindFirst(SortedList, toSearch, nMin, mid - 1);

                case CompareResult.greater:
                    return FindFirst(SortedList, toSearch, mid + 1, nMax);
            }

            // On a match the search continues to the left to find the earliest match in the run;
            // mid is used if nothing earlier matches.
            var i = FindFirst(SortedList, toSearch, nMin, mid - 1);

            return (i < 0) ? mid : i;
        }

        // Returns index of x if it is present in arr.
        public int FindLast(IList<string> SortedList, string toSearch)
        {
            return FindLast(SortedList, toSearch, 0, SortedList.Count - 1);
        }

        // Returns index of x if it is present in arr.
        private int FindLast(IList<string> SortedList, string toSearch, int nMin, int nMax)
        {
            if (nMax < nMin) return -1;
            // If found at mid, then return it
            // Else If x greater, ignore left half 
            // Else ignore right half

            int mid = (nMin + nMax) / 2;
            switch (Compare(toSearch, SortedList[mid]))
            {
                case CompareResult.lesser:
                    return FindLast(SortedList, toSearch, nMin, mid - 1);

                case CompareResult.greater:
                    return FindLast(SortedList, toSearch, mid + 1, nMax);
            }

            // On a match the search continues to the right to find the latest match.
            var i = FindLast(SortedList, toSearch, mid + 1, nMax);

            return (i < 0) ? mid : i;
        }
        enum CompareResult
        {
            lesser = -1,
            equal = 0,
            greater = 1,
        }
        private CompareResult Compare(string toSearch, string toCompare)
        {
            int len1 = toSearch.Length;
            int len2 = toCompare.Length;
            for (int i = 0; i < len1 && i < len2; i++)
            {
                if (toSearch[i] > toCompare[i]) return CompareResult.greater;
                if (toSearch[i] < toCompare[i]) return CompareResult.lesser;
            }
            // A search text longer than the key cannot be its prefix; one that is shorter or of
            // equal length with all characters matching counts as equal, so an empty search
            // matches every key.
            if (len1 > len2) return CompareResult.greater;

            return CompareResult.equal;
        }
    }
}
