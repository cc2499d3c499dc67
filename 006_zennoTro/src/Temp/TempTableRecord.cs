/*
 * Provides a cursor over one TempTable that keeps a single row image in a byte buffer laid out by
 * the table definition. Field values are read and written in that buffer by name or by 1-based
 * index. Each move or write locks the table, sets Table.Position from the stored record number,
 * acts, and then either reads the row into the buffer or blanks the buffer and sets the record
 * number to 0. Field changes stay in the buffer until Update or Insert writes them to the table.
 */
using saRecordLib;
using zennoTro.Interfaces;
using zennoTro.TableDef;
using zennoTro.EventLog;
using System;
using System.Linq;

namespace zennoTro.Temp
{
    public class TempTableRecord : IsaRecord, IRecordWithAccessibleBuffer
    {
        /// <summary>
        /// Row image for the current record; BufferSpace hands out this same array, so another
        /// record's CopyBufferFrom can copy it raw.
        /// </summary>
        byte[] m_Buffer;
        /// <summary>
        /// Index into Keys that orders navigation and searches; the setter only accepts -1 up to
        /// KeyCount-1, and a new record starts at 0.
        /// </summary>
        int m_CurrentKey;
        /// <summary>
        /// 1-based record number, always Table.Position + 1 when set from a move; 0 means no row is
        /// current.
        /// </summary>
        int m_Recno;

        public TempTable Table { get; private set; }
        private TableDefinition TD { get { return Table.TD; } }
        private TableDefinition_Field_Dict Fields { get { return TD.Fields; } }
        private TableDefinition_Key_Dict Keys { get { return TD.Keys; } }

        public byte[] BufferSpace { get { return m_Buffer; } }

        public TempTableRecord(TempTable t)
        {
            Table = t;
            // The buffer is initialised through the table, so a new record starts blank with Recno
            // 0.
            m_Buffer = TD.CreateDataBuffer();
            Table.InitBuffer(m_Buffer);
        }

        public int FieldCount { get { return Fields.Count; } }

        /// <summary>
        /// Case-insensitive linear search over the field order; with fields ID and NAME,
        /// FieldIndex("name") returns 2, and an unknown name returns 0.
        /// </summary>
        public int FieldIndex(string bsName)
        {
            for (int i=0; i<Fields.Count; i++) {
                if (Fields.ElementAt(i).Key.ToLowerInvariant() == bsName.ToLowerInvariant()) {
                    return i + 1;
                }
            }
            return 0;
        }

        public string FieldName(int nIndex)
        {
            if (nIndex <= 0 || nIndex > Fields.Count) return "";
            return Fields.ElementAt(nIndex - 1).Key;
        }

        public int FieldType(int nIndex)
        {
            // Out of range gives the space character as an int (32); otherwise the first character
            // of the field's type string.
            if (nIndex <= 0 || nIndex > Fields.Count) return ' ';
            return Fields.ElementAt(nIndex - 1).Value.FieldType[0];
        }

        public int FieldLen(int nIndex)
        {
            if (nIndex <= 0 || nIndex > Fields.Count) return 0;
            return Fields.ElementAt(nIndex - 1).Value.FieldLen;
        }

        public int FieldDec(int nIndex)
        {
            if (nIndex <= 0 || nIndex > Fields.Count) return 0;
            return Fields.ElementAt(nIndex - 1).Value.FieldDec;
        }

        public object Get(string bsName)
        {
            return TD.GetFieldByName(bsName, m_Buffer);
        }

        public void Set(string bsName, ref object pValue)
        {
            TD.SetFieldByName(bsName, m_Buffer, pValue);
        }

        public object xGet(string bsName)
        {
            return Get(bsName);
        }
        public void xSet(string bsName, ref object pValue)
        {
            Set(bsName, ref pValue);
        }
        /// <summary>
        /// Field accessors take 1-based indexes like FieldIndex returns, and the definition is
        /// called 0-based, so index 1 is the first field.
        /// </summary>
        public object GetI(int nFieldIndex)
        {
            return TD.GetFieldByIndex(nFieldIndex - 1, m_Buffer);
        }

        public void SetI(int nFieldIndex, ref object pValue)
        {
            TD.SetFieldByIndex(nFieldIndex - 1, m_Buffer, pValue);
        }

        public object xGetI(int nFieldIndex)
        {
            return GetI(nFieldIndex);
        }

        public void xSetI(int nFieldIndex, ref object pValue)
        {
            SetI(nFieldIndex, ref pValue);
        }

        public int KeyCount { get { return Keys.Count; } }

        /// <summary>
        /// Unlike field indexes, key indexes here are 0-based, matching CurrentKey.
        /// </summary>
        public string GetKeyExpression(int nIndex)
        {
            if (nIndex < 0 || nIndex >= Keys.Count) return "";
            return Keys.ElementAt(nIndex).Value.GetKeyExpression();
        }

        public int CurrentKey
        {
            get { return m_CurrentKey; }
            set 
            {
                // An out-of-range value is silently ignored and the previous key stays in force.
                if (value >= -1 && value < KeyCount) m_CurrentKey = value;
            }
        }
        
        public int Recno { get { return m_Recno; } }

        public void GoTop()
        {
            Table.Lock();
            if (Table.GoTop(m_CurrentKey))
            {
                // Position is 0-based, so a table position of 4 becomes Recno 5.
                m_Recno = Table.Position + 1;
                Table.Read(m_Buffer);
            }
            else
            {
                // An empty table, or no row under the key, leaves the cursor unpositioned with a
                // blank buffer.
                m_Recno = 0;
                Table.InitBuffer( m_Buffer );
            }
            Table.Unlock();
        }

        public void GoBottom()
        {
            Table.Lock();
            if (Table.GoBottom(m_CurrentKey))
            {
                m_Recno = Table.Position + 1;
                Table.Read(m_Buffer);
            }
            else
            {
                m_Recno = 0;
                Table.InitBuffer( m_Buffer );
            }
            Table.Unlock();
        }

        public void GoNext()
        {
            // Without a current row there is nothing to step from, so GoTop, GoBottom or a search
            // must run first.
            if (m_Recno > 0)
            {
                Table.Lock();
                // Position is restored from this cursor's Recno before moving, since the table
                // position is shared with other records on the same table.
                Table.Position = m_Recno - 1;
                if (Table.GoNext(m_CurrentKey))
                {
                    m_Recno = Table.Position + 1;
                    Table.Read(m_Buffer);
                }
                else
                {
                    // Stepping past the last row clears the cursor rather than staying on the last
                    // row.
                    m_Recno = 0;
                    Table.InitBuffer(m_Buffer);
                }
                Table.Unlock();
            }
        }

        public void GoPrev()
        {
            if (m_Recno > 0)
            {
                Table.Lock();
                Table.Position = m_Recno - 1;
                if (Table.GoPrev(m_CurrentKey))
                {
                    m_Recno = Table.Position + 1;
                    Table.Read(m_Buffer);
                }
                else
                {
                    m_Recno = 0;
                    Table.InitBuffer(m_Buffer);
                }
                Table.Unlock();
            }
        }

        public void Refresh()
        {
            // Re-reads the row at Recno and discards unsaved field changes in the buffer.
            if (m_Recno > 0)
            {
                Table.Lock();
                Table.Position = m_Recno - 1;
                Table.Read(m_Buffer);
                Table.Unlock();
            }
        }

        public void Update()
        {
            if (m_Recno > 0)
            {
                Table.Lock();
                Table.Position = m_Recno - 1;
                // Writes the buffer back over the row at Recno; with Recno 0 the changes are not
                // saved.
                Table.Update(m_Buffer);
                Table.Unlock();
            }
        }

        public void Insert()
        {
            Table.Lock();
            // Recno is taken from the position left by Append while the lock is still held, so it
            // names the appended row.
            Table.Append(m_Buffer);
            m_Recno = Table.Position + 1;
            Table.Unlock();
        }

        public void Delete()
        {
            if (m_Recno > 0)
            {
                Table.Lock();
                Table.Position = m_Recno - 1;
                // Recno and the buffer are left as they were after the delete.
                Table.Delete();
                Table.Unlock();
            }
        }

        public bool FindFirst(string bsSearch, int nLen)
        {
            // The search text is padded or cut to exactly nLen characters: "AB" with nLen 4
            // becomes "AB  ", and "ABCDEF" becomes "ABCD".
            bsSearch = bsSearch.PadRight(nLen).Substring(0, nLen);
            bool r = false;
            Table.Lock();
            if (Table.FindFirst(m_CurrentKey, bsSearch))
            {
                m_Recno = Table.Position + 1;
                Table.Read(m_Buffer);
                r = true;
            }
            Table.Unlock();
            // A failed search clears the cursor after the lock is released.
            if (!r)
            {
                m_Recno = 0;
                Table.InitBuffer(m_Buffer);
            }
            return r;
        }

        public bool FindLast(string bsSearch, int nLen)
        {
            bsSearch = bsSearch.PadRight(nLen).Substring(0, nLen);
            bool r = false;
            Table.Lock();
            if (Table.FindLast(m_CurrentKey, bsSearch))
            {
                m_Recno = Table.Position + 1;
                Table.Read(m_Buffer);
                r = true;
            }
            Table.Unlock();
            if (!r)
            {
                m_Recno = 0;
                Table.InitBuffer(m_Buffer);
            }
            return r;
        }

        public bool SeekTo(int lRecno)
        {
            // Zero or negative clears the cursor and still reports success.
            if (lRecno <= 0)
            {
                m_Recno = 0;
                Table.InitBuffer(m_Buffer);
                return true;
            }
            Table.Lock();
            // A number beyond Count leaves Recno and the buffer unchanged, yet the method returns
            // true.
            if (lRecno <= Table.Count)
            {
                Table.Position = lRecno - 1;
                m_Recno = Table.Position + 1;
                Table.Read(m_Buffer);
            }
            Table.Unlock();
            return true;
        }

        /// <summary>
        /// Copies field values only; Recno is not changed. A source exposing a buffer of the same
        /// length is copied byte for byte; otherwise values go field by field through SetI, which
        /// needs equal field counts.
        /// </summary>
        public bool CopyBufferFrom(object pSourceRecord)
        {
            if (pSourceRecord is IRecordWithAccessibleBuffer)
            {
                byte[] buf = ((IRecordWithAccessibleBuffer)pSourceRecord).BufferSpace;
                if (buf.Length == m_Buffer.Length)
                {
                    Array.Copy(buf, m_Buffer, m_Buffer.Length);
                    return true;
                }
            }

            if (!(pSourceRecord is IsaRecord))
            {
                EventLogWriter.WriteMessage(TableName + ".CopyBufferFrom, pSourceRecord is not IsaRecord", "TempTableRecord", true);
                return false;
            }
            // The wrapped record is used so that its field count and GetI refer to the real
            // fields.
            IsaRecord srcRec = ((IsaRecord)pSourceRecord).innerRecord;
            if (srcRec.FieldCount != FieldCount)
            {
                EventLogWriter.WriteMessage(TableName + ".CopyBufferFrom, srcRec.FieldCount != FieldCount", "TempTableRecord", true);
                return false;
            }

            for (int i = 1; i <= FieldCount; i++)
            {
                object val = srcRec.GetI(i);
                SetI(i, ref val);
            }
            
            return true;
        }

        public IsaRecord CreateRecord()
        {
            // The new record shares the table but has its own buffer, Recno 0 and key 0, so moving
            // it does not move this one.
            return new TempTableRecord(Table);
        }

        #region IsaRecord Members

        public string TableName
        {
            get { return Table.TableName; }
            // The table name comes from the table and cannot be changed through a record.
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// This record wraps nothing, so it is its own inner record.
        /// </summary>
        public IsaRecord innerRecord { get { return this; } }

        public string GenExportHeader(int lTrenner)
        {
            throw new NotSupportedException();
        }

        public string GenExportLine(int lTrenner, bool bHochkomma)
        {
            throw new NotSupportedException();
        }
        public bool ScanImportLine(string bsLine, string bsFields, int lTrenner, bool bHochkomma)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IRecordWithAccessibleBuffer Members

        /// <summary>
        /// Neither a buffer address nor a database handle exists for a table held in memory, so
        /// both throw.
        /// </summary>
        public int BufferAddr { get { throw new NotSupportedException(); } }
        public int DbHandle { get { throw new NotSupportedException(); } }

        #endregion

        #region IRecordWithAccessibleBuffer Members


        /// <summary>
        /// Not available on this record type, so it always throws.
        /// </summary>
        public bool FindAndSave(string bsSearch, int nLen)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
