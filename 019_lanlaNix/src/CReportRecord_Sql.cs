/*
 * Wraps an SQL result set as a read-only IReportRecord that walks the rows forward from the first;
 * writes, searches and seeks throw. m_RecordPos is the 0-based row and m_Line caches the row read
 * at that position. Field indexes handed to callers are 1-based and shifted down by one when a
 * value is read.
 */
using System;

using lanlaNix.Interfaces;

using craftsMgt;

namespace lanlaNix
{
    /// <summary>
    /// Beschreibt eine craftsdata Datenbankdatei.
    /// </summary>
    internal class CReportRecord_Sql : IReportRecord
    {
        #region Lokal 
        private IcraftsMgtSQLResult m_sqlResult;
        private IcraftsMgtSQLResultLine m_Line;
        private int m_RecordCount;
        private int m_RecordPos;
        #endregion


        internal CReportRecord_Sql(IcraftsMgtSQLResult sqlResult)
        {
            m_sqlResult = sqlResult;
            GoTop();
        }

        #region IReportRecord Members
        public Boolean Eof
        {
            get
            {
                // Past the last row once the position reaches the row count; an empty result is at
                // Eof right after GoTop.
                return m_RecordPos >= m_RecordCount;
            }
        }

        public void Delete()
        {
            throw new NotImplementedException();
        }

        public int FieldDec(int nIndex)
        {
            return 0;
        }

        public int FieldIndex(String bsName)
        {
            // Names are looked up in the cached line and compared case-sensitively; returns the
            // 1-based index, or 0 if no column matches.
            for(int i = 0; i < m_Line.GetFieldCount(); i++)
            {
                if (m_Line.GetFieldName(i) == bsName) { return i + 1; }
            }
            return 0;
        }

        public int FieldLen(int nIndex)
        {
            // Every column reports the same length and type codes, whatever the query returned.
            return 255;
        }

        public int FieldType(int nIndex)
        {
            return 99;
        }

        public void Find(string bsSearch)
        {
            throw new NotImplementedException();
        }

        public object Get(string bsFieldName)
        {
            return GetI(FieldIndex(bsFieldName));
        }

        public object GetI(int nFieldIndex)
        {
            return m_Line.GetI(nFieldIndex - 1);
        }

        public void GoNext()
        {
            // At the end m_Line keeps the last row read, so reads after Eof still return its
            // values.
            if (!Eof) { m_RecordPos++; }
            if (!Eof) { m_Line = m_sqlResult.getRecord(m_RecordPos); };
        }

        public void GoTop()
        {
            // The row count is taken from the result on each GoTop.
            m_RecordCount = m_sqlResult.getRecordCount();
            m_RecordPos = 0;
            if (!Eof) { m_Line = m_sqlResult.getRecord(m_RecordPos); };
        }

        public void Insert()
        {
            throw new NotImplementedException();
        }

        public void Seek(int Recno)
        {
            throw new NotImplementedException();
        }

        public void SetEof()
        {
            m_RecordPos = m_RecordCount;
        }

        public void Set(string bsFieldName, object pValue)
        {
            SetI(FieldIndex(bsFieldName), pValue);
        }

        public void SetI(int nFieldIndex, object pValue)
        {
            throw new NotImplementedException();
        }

       

        public void Update()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
