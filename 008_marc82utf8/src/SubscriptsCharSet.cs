/*
 * Maps MARC-8 subscript codes to Unicode subscript characters through a 256-entry table, covering
 * digits 0x30–0x39 and the signs at 0x28, 0x29, 0x2B and 0x2D. Lookup turns its one-character
 * argument into a byte with code page 1252 and indexes the table. Wrong lengths and unassigned
 * codes give '\0'.
 */
using System.Text;

namespace marc82utf8
{
    public class SubscriptsCharSet : _ICharSet
    {
        public SubscriptsCharSet()
        {
            // Only low-half codes are filled, so unlike the Greek and Hebrew tables, 0xB0 returns
            // '\0' rather than subscript zero.
            arrMarc2Unicode[0x28] = '₍';
            arrMarc2Unicode[0x29] = '₎';
            arrMarc2Unicode[0x2b] = '₊';
            arrMarc2Unicode[0x2d] = '₋';
            arrMarc2Unicode[0x30] = '₀';
            arrMarc2Unicode[0x31] = '₁';
            arrMarc2Unicode[0x32] = '₂';
            arrMarc2Unicode[0x33] = '₃';
            arrMarc2Unicode[0x34] = '₄';
            arrMarc2Unicode[0x35] = '₅';
            arrMarc2Unicode[0x36] = '₆';
            arrMarc2Unicode[0x37] = '₇';
            arrMarc2Unicode[0x38] = '₈';
            arrMarc2Unicode[0x39] = '₉';

        }
        #region _ICharSet Members

        public int CharSize
        {
            get
            {
                return 1;
            }
        }

        public bool Combining(string c)
        {
            return false;
        }

        public char Lookup(string c)
        {
            byte[] b = Encoding.GetEncoding(1252).GetBytes(c);
            if (c.Length != this.CharSize)
            {
                return '\x0';
            }

            return arrMarc2Unicode[b[0]];

        }

        public string Name
        {
            get
            {
                return "Subscripts";
            }
        }

        private char[] arrMarc2Unicode = new char[256];

        #endregion
    }
}
