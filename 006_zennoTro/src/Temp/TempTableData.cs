/*
 * Stores one row as its own copy of the record bytes, with its record number and a deleted mark.
 * The copy methods act only when the target can hold the data and report success as a bool.
 */
using System;

namespace zennoTro.Temp
{
    internal class TempTableData
    {
        public bool Deleted { get; set; }

        public int Recno { get; private set; }

        public byte[] Data { get; private set; }

        public TempTableData(byte[] src, int NewRecno)
        {
            Recno = NewRecno;
            // Copying the source means later changes to the caller's buffer do not reach the
            // stored row.
            Data = new byte[src.Length];
            Array.Copy(src, Data, src.Length);
        }

        public bool CopyTo(byte[] dst)
        {
            if (Data.Length <= dst.Length)
            {
                Array.Copy(Data, dst, Data.Length);
                return true;
            }
            return false;
        }
        public bool CopyFrom(byte[] src)
        {
            // A shorter source overwrites only the leading bytes. For a 100-byte row and a 60-byte
            // source, bytes 0 to 59 change and the rest stay.
            if (Data.Length >= src.Length)
            {
                Array.Copy(src, Data, src.Length);
                return true;
            }
            return false;
        }

    }
}
