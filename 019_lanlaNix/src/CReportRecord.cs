/*
 * Presents a table opened through an IsaRecord as an IReportRecord cursor over one index key. The
 * walk can be limited to records whose key starts with a fixed prefix and can run in reverse
 * order. The constructor decodes the key number, builds a field-name lookup and the list of key
 * fields, then moves to the first matching record. Every positioning method sets Eof from the
 * record number, with 0 meaning no record, and blanks all fields on Eof so that reads return empty
 * values rather than stale ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using lanlaNix.Interfaces;

using saRecordLib;

namespace lanlaNix
{
    /// <summary>
    /// Beschreibt eine craftsdata Datenbankdatei.
    /// </summary>
    internal class CReportRecord : IReportRecord
    {
        #region Lokal 
        private IsaRecord m_rec;
        private int          m_Key;
        private Boolean      m_bInvertOrder;          // Die Reihenfolge ist umgekehrt.
        /// <summary>
        /// Number of leading key characters the filter covers; 0 means the whole index is walked.
        /// </summary>
        private int          m_FilterLen;
        private String       m_bsFilter;
        private Boolean      m_Eof;
        /// <summary>
        /// Field indexes that make up the key, used by EvalKey to rebuild the current key string;
        /// null when the key definition could not be parsed.
        /// </summary>
        private int[]        m_KeyFields;
        private Dictionary<String, int> m_FieldNameIndex; // Satzfeldnamen für IReportHost-Recordsatz.
        #endregion

        internal CReportRecord(IsaRecord rec, int nKey, int nKeyFilterLen, String bsFilter)
        {
            m_rec = rec;
            // Example: nKey 102 gives key 2 with m_bInvertOrder true. A negative nKey stays
            // negative here and is rejected by the range check below.
            m_Key = nKey % 100;
            m_bInvertOrder = nKey >= 100;   // Umgekehrte Reihenfolge.
            m_FilterLen = nKeyFilterLen;
            // The filter is padded with spaces or cut to exactly m_FilterLen characters; "12" with
            // length 5 becomes "12   ".
            m_bsFilter = bsFilter.PadRight(m_FilterLen).Substring(0, nKeyFilterLen);
            if (m_Key < 0 || m_Key >= rec.KeyCount)
            {
                throw new NotSupportedException("CurrentKey = " + nKey + " not supported on table " + rec.TableName);
            }

            m_FieldNameIndex = ParseFieldNames();
            // A failed parse is not fatal here; it only makes EvalKey throw once a filtered GoNext
            // needs the key.
            Dictionary<int, string> keyFieldIndex = ParseKeyFields(null); // Key-Definition parsen.
            m_KeyFields = keyFieldIndex == null ? null : keyFieldIndex.Keys.ToArray();

            GoTop();
        }

        private Dictionary<int, string> ParseKeyFields(string bsKeyExpressionParam = null)
        {
            if (m_Key < 0 || m_Key >= m_rec.KeyCount) { return null; }
            return craftsMgt.Database.ClassicDatabase.ParseKeyFields(m_rec, m_Key, bsKeyExpressionParam);
        }

        private String TranslateKeyExpression(String bsKeyExpression)
        {
            String bsReported = craftsMgt.Database.ClassicDatabase.TranslateKeyExpression(bsKeyExpression);
            if (!String.IsNullOrEmpty(bsReported)) { return bsReported; }

            throw new NotSupportedException("CReportRecord\r\nTranslateKeyExpression\r\n" + m_rec.TableName + " CurrentKey == " + m_Key + "\r\n" + bsKeyExpression);
        }

        private Dictionary<string, int> ParseFieldNames()
        {
            Dictionary<String, int> fieldNameIndex = new Dictionary<string, int>();
            int fieldCount = m_rec.FieldCount;
            // Field indexes are 1-based. Names are cut to 10 characters, trimmed and upper-cased,
            // so two fields that agree in their first 10 characters collide and only the lower
            // index is stored.
            for (int i = 1; i <= fieldCount; i++)
            {
                // Felder nur bis 10 unterscheiden.
                String bsFieldName = m_rec.FieldName(i).PadRight(10).Substring(0, 10).TrimEnd().ToUpperInvariant();
                if (!fieldNameIndex.ContainsKey(bsFieldName)) // Immer nur das erste Field mit dieserm Namen nehmen
                {
                    fieldNameIndex.Add(bsFieldName, i);
                }
            }
            return fieldNameIndex;
        }

        /// <summary>
        /// Rebuilds the current record's key string from the parsed key fields; GoNext compares its
        /// prefix with the filter.
        /// </summary>
        private String EvalKey()
        {
            if (m_KeyFields == null)
            {
                String bsKeyExpression = (m_Key < 0 || m_Key >= m_rec.KeyCount) ? "" : m_rec.GetKeyExpression(m_Key);
                throw new NotSupportedException("CReportRecord\r\nExpression not parsed.\r\n" + m_rec.TableName + " CurrentKey == " + m_Key + "\r\n" + bsKeyExpression);
            }
            return craftsMgt.Database.ClassicDatabase.EvalFields(m_rec, m_KeyFields);
        }

        // Leeren der Felder im Eof.
        private void InitFields()
        {
            int fieldCount = m_rec.FieldCount;
            for (int i = 1; i <= fieldCount; i++)
            {
                object emptyValue = "";
                m_rec.SetI(i, ref emptyValue);
            }
        }

        #region IReportRecord Members

        public Boolean Eof
        {
            get { return m_Eof; }
        }

        public int FieldIndex(String bsName)
        {
            // Applies the same 10-character cut and upper-casing as ParseFieldNames, so callers
            // may pass full or mixed-case names; returns 0 for an unknown name.
            if (bsName.Length > 10) { bsName = bsName.Substring(0, 10); }
            bsName = bsName.ToUpperInvariant();
            if (m_FieldNameIndex.ContainsKey(bsName)) { return m_FieldNameIndex[bsName]; }
            return 0;
        }

        public int FieldType(int nIndex)
        {
            return m_rec.FieldType(nIndex);
        }

        public int FieldLen(int nIndex)
        {
            return m_rec.FieldLen(nIndex);
        }

        public int FieldDec(int nIndex)
        {
            return m_rec.FieldDec(nIndex);
        }

        public void GoTop()
        {
            // The key index is set again before each move so that the finds and moves below run on
            // this cursor's index.
            m_rec.CurrentKey = m_Key;
            // With a filter, FindFirst or FindLast jumps to the first or last record whose key
            // starts with the prefix; without one the cursor goes to either end of the index.
            if (m_FilterLen > 0)
            {
                if (m_bInvertOrder)
                {
                    m_rec.FindLast(m_bsFilter, m_FilterLen);
                }
                else
                {
                    m_rec.FindFirst(m_bsFilter, m_FilterLen);
                }
            }
            else
            {
                if (m_bInvertOrder)
                {
                    m_rec.GoBottom();
                }
                else
                {
                    m_rec.GoTop();
                }
            }
            m_Eof = (m_rec.Recno == 0);
            if (m_Eof) { InitFields(); }
        }

        public void GoNext()
        {
            // Once Eof is set the cursor no longer moves; GoTop, Find, Seek or Insert must
            // reposition it.
            if (!Eof)
            {
                m_rec.CurrentKey = m_Key;
                if (m_bInvertOrder)
                {
                    m_rec.GoPrev();
                }
                else
                {
                    m_rec.GoNext();
                }
                if (m_rec.Recno == 0)
                {
                    m_Eof = true;
                }
                else if (m_FilterLen > 0)
                {
                    // Leaving the prefix range ends the walk: with filter "00012", walking forward
                    // stops at the first key that begins with anything other than "00012".
                    String bsKey = EvalKey();
                    m_Eof = bsKey.PadRight(m_FilterLen).Substring(0, m_FilterLen) != m_bsFilter;
                }
                if (m_Eof) { InitFields(); }
            }
        }

        public void Find(String bsSearch)
        {
            // The search text is appended to the filter prefix and both lengths add up: filter
            // "00012" (length 5) plus "AB" searches "00012AB" with length 7. With no filter and an
            // empty search the cursor just goes to the top or bottom.
            String bsFind = (m_FilterLen > 0 ? m_bsFilter.PadRight(m_FilterLen).Substring(0, m_FilterLen) : "") + bsSearch;
            int nFindLen = m_FilterLen + bsSearch.Length;
            m_rec.CurrentKey = m_Key;
            if (nFindLen > 0)
            {
                if (m_bInvertOrder)
                {
                    m_rec.FindLast(bsFind, nFindLen);
                }
                else
                {
                    m_rec.FindFirst(bsFind, nFindLen);
                }
            }
            else
            {
                if (m_bInvertOrder)
                {
                    m_rec.GoBottom();
                }
                else
                {
                    m_rec.GoTop();
                }
            }
            m_Eof = (m_rec.Recno == 0);
            if (m_Eof) { InitFields(); }
        }

        public void Seek(int Recno)
        {
            // Positions by record number directly, regardless of key, filter and order.
            m_rec.SeekTo(Recno);
            m_Eof = (m_rec.Recno == 0);
            if (m_Eof) { InitFields(); }
        }

        public void Update()
        {
            if (!Eof)
            {
                m_rec.Update();
            }
        }

        public void Insert()
        {
            m_rec.Insert();
            m_Eof = (m_rec.Recno == 0);
            if (m_Eof) { InitFields(); }
        }

        public void Delete()
        {
            if (!Eof)
            {
                // A second record object marks the row to delete so this cursor can first advance
                // with GoNext. Deleting only afterwards leaves the cursor on the following record,
                // or at Eof, instead of on a removed one.
                IsaRecord recDel = m_rec.CreateRecord();
                recDel.SeekTo(m_rec.Recno);
                GoNext();
                recDel.Delete();
            }
        }


        public object Get(String bsFieldName)
        {
            return GetI(FieldIndex(bsFieldName));
        }

        public object GetI(int nFieldIndex)
        {
            return m_rec.GetI(nFieldIndex);
        }

        public void Set(String bsFieldName, Object pValue)
        {
            SetI(FieldIndex(bsFieldName), pValue);
        }

        public void SetI(int nFieldIndex, Object pValue)
        {
            m_rec.SetI(nFieldIndex, ref pValue);
        }

        /// <summary>
        /// Forces the end state without moving or blanking fields; GoNext then does nothing until
        /// the cursor is repositioned.
        /// </summary>
        public void SetEof()
        {
            m_Eof = true;
        }
        #endregion
    }
}
