/*
 * Orders the record numbers of one table by a key string from TableDefinition.GetKeyValueAsString,
 * holding only rows that pass the key's filter. Two sorted lists mirror each other: key string to
 * record number, ordered by TempTableIndexComparer, and record number to key string, so a row's
 * place in key order can be found from its record number. TempTable calls Append, Update and
 * Delete as rows change, and the Get and Find methods to turn key order into record numbers; -1
 * means no row.
 */
using zennoTro.TableDef;
using System.Collections.Generic;
using System.Linq;

namespace zennoTro.Temp
{
    internal class TempTableIndex
    {
        private TableDefinition m_TD = null;
        private TableDefinition_Key m_KeyDef = null;

        /// <summary>
        /// A SortedList keeps one value per key, so each key string maps to only one record number.
        /// </summary>
        private SortedList<string, int> m_KeyValues = new SortedList<string, int>(new TempTableIndexComparer());
        private SortedList<int, string> m_Recnos = new SortedList<int, string>();
        /// <summary>
        /// Chosen once at construction from the key's filter text. For unknown_filter, CalcFilter
        /// returns false for every row, so such an index stays empty.
        /// </summary>
        private TempTableIndexFilterType m_FilterType = TempTableIndexFilterType.unknown_filter;

        /// <summary>
        /// Equals the number of entries in each of the two lists.
        /// </summary>
        public int Count { get; private set; }

        public TempTableIndex(TableDefinition TD, TableDefinition_Key KeyDef)
        {
            m_TD = TD;
            m_KeyDef = KeyDef;

            m_FilterType = TempTableIndexFilter.GetTempTableIndexFilterType(
                m_TD.Alias
                , m_KeyDef.KeyName
                , m_KeyDef.KeyFilter);
        }

        public void Append(TempTableData data)
        {
            if (CalcFilter(data))
            {
                var k = m_TD.GetKeyValueAsString(m_KeyDef, data.Data, data.Recno);

                // SortedList.Add throws ArgumentException when the key, or in the second list the
                // record number, is already present.
                m_KeyValues.Add(k, data.Recno);
                m_Recnos.Add(data.Recno, k);
                Count++;
            }
        }

        public void Update(TempTableData data)
        {
            // If the row passes and is indexed, it is re-keyed; if it is indexed but now fails, it
            // is removed; if it is new and passes, it is added. Otherwise nothing happens.
            var bNewFilterOk = CalcFilter(data);
            var bIndexedKey = m_Recnos.ContainsKey(data.Recno);

            if (bNewFilterOk && bIndexedKey)
            {
                // update
                var oldK = m_Recnos[data.Recno];
                var newK = m_TD.GetKeyValueAsString(m_KeyDef, data.Data, data.Recno);

                // When the key is unchanged, the order is already right and nothing moves.
                if (oldK != newK)
                {
                    m_Recnos[data.Recno] = newK;
                    m_KeyValues.Remove(oldK);
                    m_KeyValues.Add(newK, data.Recno);
                }
                return;
            }
            if (bIndexedKey)
            {
                //delete
                Delete(data);
                return;
            }
            if (bNewFilterOk)
            {
                //append
                Append(data);
                return;
            }
        }

        public void Delete(TempTableData data)
        {
            if (m_Recnos.ContainsKey(data.Recno))
            {
                string k = m_Recnos[data.Recno];
                m_KeyValues.Remove(k);
                m_Recnos.Remove(data.Recno);
                Count--;
            }
        }

        public int GetTop()
        {
            if (Count <= 0) return -1;
            // Position 0 holds the lowest key under the comparer.
            return m_KeyValues.ElementAt(0).Value;
        }

        public int GetBottom()
        {
            if (Count <= 0) return -1;
            var i = Count - 1;
            return m_KeyValues.ElementAt(i).Value;
        }

        public int GetNext(int RecnoFrom)
        {
            if (m_Recnos.ContainsKey(RecnoFrom))
            {
                var ss = m_Recnos[RecnoFrom];
                // IndexOfKey finds the current key's slot, and the next slot holds the next key.
                // With keys A, B and C on records 7, 2 and 5, GetNext(2) gives 5 and GetNext(5)
                // gives -1.
                var i = m_KeyValues.IndexOfKey(ss);
                if (i < Count - 1)
                {
                    return m_KeyValues.ElementAt(i + 1).Value;
                }
            }
            return -1;
        }

        public int GetPrev(int RecnoFrom)
        {
            if (m_Recnos.ContainsKey(RecnoFrom))
            {
                var ss = m_Recnos[RecnoFrom];
                var i = m_KeyValues.IndexOfKey(ss);
                if (i > 0)
                {
                    return m_KeyValues.ElementAt(i - 1).Value;
                }
            }
            return -1;
        }
        public int FindFirst(string bsToSearch)
        {
            var searcher = new TempTableIndexSearcher();
            // The searcher matches keys that begin with bsToSearch and returns the lowest matching
            // position. With keys AB1, AB2 and AC, searching AB finds the record of AB1, and
            // FindLast finds the record of AB2.
            var i = searcher.FindFirst(m_KeyValues.Keys, bsToSearch);
            if (i < 0) return -1;
            return m_KeyValues.ElementAt(i).Value;
        }

        public int FindLast(string bsToSearch)
        {
            var searcher = new TempTableIndexSearcher();
            var i = searcher.FindLast(m_KeyValues.Keys, bsToSearch);
            if (i < 0) return -1;
            return m_KeyValues.ElementAt(i).Value;
        }

        private bool CalcFilter(TempTableData data)
        {
            return TempTableIndexFilter.CalcFilter(m_TD, m_KeyDef, data.Data, m_FilterType);
        }
    }
}
