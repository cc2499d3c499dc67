/*
 * Holds the rows of one table as byte buffers in insertion order, with a cursor (Position) that
 * Read, Update and Delete act on. Each key of the TableDefinition that is not SqlOnly gets a
 * TempTableIndex, which Append, Update and Delete keep in step with the rows; a SqlOnly key leaves
 * a null slot. Navigation and find calls take a key number: a number with an index moves in that
 * key's order, and the moves fall back to plain record order for any other number. Rows are only
 * marked on delete, never removed, so a record number stays equal to its list position.
 */
using zennoTro.TableDef;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace zennoTro.Temp
{
    public class TempTable
    {
        private List<TempTableData> m_Data;
        private TempTableIndex[] m_Indexes;
        private TableDefinition m_TD;
        private string m_TableName = null;

        /// <summary>
        /// Record number of the current row; a value equal to Count means end of file.
        /// </summary>
        private int m_Position;

        public TableDefinition TD
        {
            get { return m_TD; }
        }

        public string TableName
        {
            // Falls back to the definition's alias when no name, or an empty name, was set.
            get { return string.IsNullOrEmpty(m_TableName) ? TD.Alias : m_TableName; }
            set { m_TableName = value; }
        }

        /// <summary>
        /// Counts every appended row, including rows marked deleted.
        /// </summary>
        public int Count { get; private set; }

        public int Position
        {
            get
            {
                return m_Position;
            }
            set
            {
                // Values outside 0..Count are ignored. With 3 rows, Position = 3 gives EOF, while
                // Position = 4 leaves the cursor where it was.
                if (value >= 0 && value <= Count)
                {
                    m_Position = value;
                }
            }
        }

        public bool EOF { get { return m_Position >= Count; } }

        /// <summary>
        /// At EOF there is no row, so this reports false.
        /// </summary>
        public bool Deleted { get { return !EOF ? m_Data[m_Position].Deleted : false; } }

        public TempTable(TableDefinition td)
        {
            m_TD = td;

            m_Data = new List<TempTableData>();

            // Slot i belongs to the i-th key in td.Keys order, and i is the key number the
            // navigation and find methods take.
            m_Indexes = new TempTableIndex[td.Keys.Count];
            for (int i = 0; i < td.Keys.Count; i++)
            {
                var KeyDef = td.Keys.ElementAt(i).Value;
                m_Indexes[i] = KeyDef.SqlOnly ? null : new TempTableIndex(m_TD, KeyDef);
            }
        }

        public void Close()
        {
        }

        //=====================================================([Multithreading]

        private int m_Locks = 0;
        /// <summary>
        /// Increments the counter; if someone already held it, the increment is undone and the
        /// thread yields with Sleep(0) before retrying. A second Lock before Unlock spins until
        /// Unlock runs, so calls must be paired.
        /// </summary>
        public void Lock()
        {
            while (++m_Locks > 1)
            {
                m_Locks--;
                Thread.Sleep(0);
            }
        }
        public void Unlock()
        {
            m_Locks--;
        }

        //=====================================================([Data Manipulation]

        public void InitBuffer(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                // Every byte becomes 32, the ASCII space.
                buffer[i] = 32;
            }
        }

        public void Read(byte[] buffer)
        {
            // At EOF the caller's buffer is blanked instead of receiving row data.
            if (this.EOF)
            {
                InitBuffer(buffer);
                return;
            }

            // CopyTo copies only into a buffer at least as long as the row; otherwise the buffer
            // is left untouched.
            m_Data[m_Position].CopyTo(buffer);
        }

        //=====================================================([Move]
        public int Append(byte[] buffer)
        {
            // The cursor moves to the new row, whose record number is its list index. With 5 rows
            // the new row gets 5 and Count becomes 6.
            m_Position = Count;
            var ret = m_Position;

            var td = new TempTableData(buffer, ret);
            m_Data.Add(td);
            Count++;

            // Each index receives the row and uses its own filter to decide whether to store it.
            foreach (var item in m_Indexes)
            {
                if (item != null)
                {
                    item.Append(td);
                }
            }

            return ret;
        }
        //=====================================================([Data Changes]

        public bool Update(byte[] buffer)
        {
            if (!EOF)
            {
                m_Data[m_Position].CopyFrom(buffer);
                // A row marked deleted still takes the new bytes, but the indexes are not told, so
                // it stays out of every key order.
                if (!m_Data[m_Position].Deleted)
                {
                    foreach (var item in m_Indexes)
                    {
                        if (item != null)
                        {
                            item.Update(m_Data[m_Position]);
                        }
                    }
                }
            }
            return false;
        }
        public void Delete()
        {
            if (!EOF)
            {
                // The row stays in the list, and plain record-order moves still visit it, so
                // callers check Deleted; the indexes drop it.
                m_Data[m_Position].Deleted = true;
                foreach (var item in m_Indexes)
                {
                    if (item != null)
                    {
                        item.Delete(m_Data[m_Position]);
                    }
                }
            }
        }

        //=====================================================([Indexed Moves]

        public bool GoTop(int nKey)
        {
            // With an index, the cursor goes to the row with the lowest key, or stays put with
            // false when the index is empty. Otherwise it goes to row 0 and reports whether any
            // row exists.
            if (nKey >= 0 && nKey < m_Indexes.Length && m_Indexes[nKey] != null)
            {
                var l = m_Indexes[nKey].GetTop();
                if (l >= 0)
                {
                    m_Position = l;
                    return true;
                }
                return false;
            }
            m_Position = 0;
            return !EOF;
        }

        public bool GoBottom(int nKey)
        {
            if (nKey >= 0 && nKey < m_Indexes.Length && m_Indexes[nKey] != null)
            {
                var l = m_Indexes[nKey].GetBottom();
                if (l >= 0)
                {
                    m_Position = l;
                    return true;
                }
                return false;
            }

            // On an empty table the cursor is set to 0, which equals Count, so the result is
            // false.
            m_Position = Count - 1;
            if (m_Position < 0)
            { 
                m_Position = 0; 
            }
            return !EOF;
        }

        public bool GoNext(int nKey)
        {
            // At EOF nothing moves and false is returned. Through an index, false means the
            // current row has the last key or is not in that index, and the cursor stays. In plain
            // order, stepping past the last row reaches EOF and returns false.
            if (!EOF)
            {
                if (nKey >= 0 && nKey < m_Indexes.Length && m_Indexes[nKey] != null)
                {
                    var l = m_Indexes[nKey].GetNext(m_Position);
                    if (l >= 0)
                    {
                        m_Position = l;
                        return true;
                    }
                    return false;
                }
                if (m_Position < Count)
                {
                    m_Position++;
                }
            }
            return !EOF;
        }

        public bool GoPrev(int nKey)
        {
            if (!EOF)
            {
                if (nKey >= 0 && nKey < m_Indexes.Length && m_Indexes[nKey] != null)
                {
                    var l = m_Indexes[nKey].GetPrev(m_Position);
                    if (l >= 0)
                    {
                        m_Position = l;
                        return true;
                    }
                    return false;
                }
                // At row 0 the cursor stays put and the call still returns true.
                if (m_Position > 0)
                {
                    m_Position--;
                }
            }
            return !EOF;
        }

        //=====================================================([Indexed Finds]

        public bool FindFirst(int nKey, string bsToSearch)
        {
            // An invalid key number or no match returns false and leaves the cursor; there is no
            // fallback to record order.
            if (nKey >= 0 && nKey < m_Indexes.Length && m_Indexes[nKey] != null)
            {
                var l = m_Indexes[nKey].FindFirst(bsToSearch);
                if (l >= 0)
                {
                    m_Position = l;
                    return true;
                }
            }
            return false;
        }

        public bool FindLast(int nKey, string bsToSearch)
        {
            if (nKey >= 0 && nKey < m_Indexes.Length && m_Indexes[nKey] != null)
            {
                var l = m_Indexes[nKey].FindLast(bsToSearch);
                if (l >= 0)
                {
                    m_Position = l;
                    return true;
                }
            }
            return false;
        }

    }
}
