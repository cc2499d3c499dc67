/*
 * Maps MARC-8 superscript codes to Unicode superscript characters through a 256-entry table,
 * covering digits 0x30–0x39 and the signs at 0x28, 0x29, 0x2B and 0x2D. Lookup turns its
 * one-character argument into a byte with code page 1252 and indexes the table. Wrong lengths and
 * unassigned codes give '\0'.
 */
using System.Text;

namespace marc82utf8
{
    public class SuperscriptsCharSet : _ICharSet
    {
        public SuperscriptsCharSet()
        {
            // Only the low half is filled, so 0xB0 gives '\0'. Codes 0x31–0x33 take the Latin-1
            // superscripts, and the other digits and signs come from the U+2070 block.
            arrMarc2Unicode[0x28] = '⁽';
            arrMarc2Unicode[0x29] = '⁾';
            arrMarc2Unicode[0x2b] = '⁺';
            arrMarc2Unicode[0x2d] = '⁻';
            arrMarc2Unicode[0x30] = '⁰';
            arrMarc2Unicode[0x31] = '¹';
            arrMarc2Unicode[0x32] = '²';
            arrMarc2Unicode[0x33] = '³';
            arrMarc2Unicode[0x34] = '⁴';
            arrMarc2Unicode[0x35] = '⁵';
            arrMarc2Unicode[0x36] = '⁶';
            arrMarc2Unicode[0x37] = '⁷';
            arrMarc2Unicode[0x38] = '⁸';
            arrMarc2Unicode[0x39] = '⁹';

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
                return "Superscripts";
            }
        }

        private char[] arrMarc2Unicode = new char[256];

        #endregion
    }
}
