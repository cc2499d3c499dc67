/*
 * Maps three single-byte codes, 0x61–0x63, to Greek alpha, beta and gamma through a 256-entry
 * table. Every other code looks up as '\0', and that includes the high-half twins 0xE1–0xE3.
 */
using System.Text;

namespace marc82utf8
{
    public class GreekSymbolsCharSet : _ICharSet
    {
        public GreekSymbolsCharSet()
        {
            arrMarc2Unicode[0x61] = 'α';
            arrMarc2Unicode[0x62] = 'β';
            arrMarc2Unicode[0x63] = 'γ';
        }
        #region _ICharSet Members

        public int CharSize
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns false for every input, so no code in this set is treated as combining.
        /// </summary>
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
                return "Greek Symbols";
            }
        }

        private char[] arrMarc2Unicode = new char[256];

        #endregion
    }
}
