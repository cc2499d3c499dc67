/*
 * Translates single-byte codes of the MARC-8 Greek set into Unicode characters through a 256-entry
 * table. A parallel table flags which codes are combining diacritics. Both tables are filled once
 * in the constructor. Lookup and Combining take a one-character string, turn it back into a byte
 * with code page 1252, reject any length other than CharSize, and index the tables by that byte.
 * Each mapping is entered at the code and again at the code plus 0x80, so a byte decodes the same
 * whether or not its high bit is set; codes with no entry give '\0' and false.
 */
using System.Text;

namespace marc82utf8
{
    public class GreekCharSet : _ICharSet
    {
        public GreekCharSet()
        {
            // Codes 0x21–0x27 map into the Unicode combining diacritical range U+0300–U+0345;
            // these are exactly the low-half codes flagged in arrCombining below.
            arrMarc2Unicode[0x21] = '\u0300';
            arrMarc2Unicode[0x22] = '\u0301';
            arrMarc2Unicode[0x23] = '\u0308';
            arrMarc2Unicode[0x24] = '\u0342';
            arrMarc2Unicode[0x25] = '\u0313';  // chosen to mirror iso6937
            arrMarc2Unicode[0x26] = '\u0314';
            arrMarc2Unicode[0x27] = '\u0345';
            // Only six codes between 0x30 and 0x3F are assigned, so for example 0x36 looks up as
            // '\0'.
            arrMarc2Unicode[0x30] = '\u00ab';
            arrMarc2Unicode[0x31] = '\u00bb';
            arrMarc2Unicode[0x32] = '\u201C';
            arrMarc2Unicode[0x33] = '\u201D';
            arrMarc2Unicode[0x34] = '\u02b9';
            arrMarc2Unicode[0x35] = '\u0375';
            arrMarc2Unicode[0x3b] = '\u00b7';
            arrMarc2Unicode[0x3f] = '\u003b';
            // Capitals start at 0x41, but 0x43 and 0x57 are left empty, so codes are not a fixed
            // offset from the Unicode capitals: 0x41 gives U+0391 while 0x44 gives U+0393.
            arrMarc2Unicode[0x41] = '\u0391';
            arrMarc2Unicode[0x42] = '\u0392';
            arrMarc2Unicode[0x44] = '\u0393';
            arrMarc2Unicode[0x45] = '\u0394';
            arrMarc2Unicode[0x46] = '\u0395';
            arrMarc2Unicode[0x47] = '\u03da';
            arrMarc2Unicode[0x48] = '\u03dc';
            arrMarc2Unicode[0x49] = '\u0396';
            arrMarc2Unicode[0x4a] = '\u0397';
            arrMarc2Unicode[0x4b] = '\u0398';
            arrMarc2Unicode[0x4c] = '\u0399';
            arrMarc2Unicode[0x4d] = '\u039a';
            arrMarc2Unicode[0x4e] = '\u039b';
            arrMarc2Unicode[0x4f] = '\u039c';
            arrMarc2Unicode[0x50] = '\u039d';
            arrMarc2Unicode[0x51] = '\u039e';
            arrMarc2Unicode[0x52] = '\u039f';
            arrMarc2Unicode[0x53] = '\u03a0';
            arrMarc2Unicode[0x54] = '\u03de';
            arrMarc2Unicode[0x55] = '\u03a1';
            arrMarc2Unicode[0x56] = '\u03A3';
            arrMarc2Unicode[0x58] = '\u03a4';
            arrMarc2Unicode[0x59] = '\u03a5';
            arrMarc2Unicode[0x5a] = '\u03a6';
            arrMarc2Unicode[0x5b] = '\u03a7';
            arrMarc2Unicode[0x5c] = '\u03a8';
            arrMarc2Unicode[0x5d] = '\u03a9';
            arrMarc2Unicode[0x5e] = '\u03e0';
            // Small letters follow the capital layout, except that 0x63 is assigned (U+03D0) where
            // 0x43 is empty; 0x76 and 0x77 give U+03C3 and U+03C2 in that order.
            arrMarc2Unicode[0x61] = '\u03b1';
            arrMarc2Unicode[0x62] = '\u03b2';
            arrMarc2Unicode[0x63] = '\u03d0';
            arrMarc2Unicode[0x64] = '\u03b3';
            arrMarc2Unicode[0x65] = '\u03b4';
            arrMarc2Unicode[0x66] = '\u03b5';
            arrMarc2Unicode[0x67] = '\u03db';
            arrMarc2Unicode[0x68] = '\u03dd';
            arrMarc2Unicode[0x69] = '\u03b6';
            arrMarc2Unicode[0x6a] = '\u03b7';
            arrMarc2Unicode[0x6b] = '\u03b8';
            arrMarc2Unicode[0x6c] = '\u03b9';
            arrMarc2Unicode[0x6d] = '\u03ba';
            arrMarc2Unicode[0x6e] = '\u03bb';
            arrMarc2Unicode[0x6f] = '\u03bc';
            arrMarc2Unicode[0x70] = '\u03bd';
            arrMarc2Unicode[0x71] = '\u03be';
            arrMarc2Unicode[0x72] = '\u03bf';
            arrMarc2Unicode[0x73] = '\u03c0';
            arrMarc2Unicode[0x74] = '\u03df';
            arrMarc2Unicode[0x75] = '\u03c1';
            arrMarc2Unicode[0x76] = '\u03c3';
            arrMarc2Unicode[0x77] = '\u03c2';
            arrMarc2Unicode[0x78] = '\u03c4';
            arrMarc2Unicode[0x79] = '\u03c5';
            arrMarc2Unicode[0x7a] = '\u03c6';
            arrMarc2Unicode[0x7b] = '\u03c7';
            arrMarc2Unicode[0x7c] = '\u03c8';
            arrMarc2Unicode[0x7d] = '\u03c9';
            arrMarc2Unicode[0x7e] = '\u03e1';

            // Only these seven codes and their 0xA1–0xA7 twins return true from Combining; every
            // other code, assigned or not, returns false.
            arrCombining[0x21] = true;
            arrCombining[0x22] = true;
            arrCombining[0x23] = true;
            arrCombining[0x24] = true;
            arrCombining[0x25] = true;
            arrCombining[0x26] = true;
            arrCombining[0x27] = true;

            // The high half repeats each low-half entry at code plus 0x80, e.g. 0xE1 and 0x61 both
            // give U+03B1, so a change to one row needs the same change to its twin.
            arrMarc2Unicode[0xa1] = '\u0300';
            arrMarc2Unicode[0xa2] = '\u0301';
            arrMarc2Unicode[0xa3] = '\u0308';
            arrMarc2Unicode[0xa4] = '\u0342';
            arrMarc2Unicode[0xa5] = '\u0313';
            arrMarc2Unicode[0xa6] = '\u0314';
            arrMarc2Unicode[0xa7] = '\u0345';
            arrMarc2Unicode[0xb0] = '\u00ab';
            arrMarc2Unicode[0xb1] = '\u00bb';
            arrMarc2Unicode[0xb2] = '\u201C';
            arrMarc2Unicode[0xb3] = '\u201D';
            arrMarc2Unicode[0xb4] = '\u02b9';
            arrMarc2Unicode[0xb5] = '\u0375';
            arrMarc2Unicode[0xbb] = '\u00b7';
            arrMarc2Unicode[0xbf] = '\u003b';
            arrMarc2Unicode[0xc1] = '\u0391';
            arrMarc2Unicode[0xc2] = '\u0392';
            arrMarc2Unicode[0xc4] = '\u0393';
            arrMarc2Unicode[0xc5] = '\u0394';
            arrMarc2Unicode[0xc6] = '\u0395';
            arrMarc2Unicode[0xc7] = '\u03da';
            arrMarc2Unicode[0xc8] = '\u03dc';
            arrMarc2Unicode[0xc9] = '\u0396';
            arrMarc2Unicode[0xca] = '\u0397';
            arrMarc2Unicode[0xcb] = '\u0398';
            arrMarc2Unicode[0xcc] = '\u0399';
            arrMarc2Unicode[0xcd] = '\u039A';
            arrMarc2Unicode[0xce] = '\u039B';
            arrMarc2Unicode[0xcf] = '\u039c';
            arrMarc2Unicode[0xd0] = '\u039d';
            arrMarc2Unicode[0xd1] = '\u039e';
            arrMarc2Unicode[0xd2] = '\u039F';
            arrMarc2Unicode[0xd3] = '\u03a0';
            arrMarc2Unicode[0xd4] = '\u03de';
            arrMarc2Unicode[0xd5] = '\u03a1';
            arrMarc2Unicode[0xd6] = '\u03a3';
            arrMarc2Unicode[0xd8] = '\u03a4';
            arrMarc2Unicode[0xd9] = '\u03a5';
            arrMarc2Unicode[0xda] = '\u03a6';
            arrMarc2Unicode[0xdb] = '\u03a7';
            arrMarc2Unicode[0xdc] = '\u03a8';
            arrMarc2Unicode[0xdd] = '\u03a9';
            arrMarc2Unicode[0xde] = '\u03e0';
            arrMarc2Unicode[0xe1] = '\u03b1';
            arrMarc2Unicode[0xe2] = '\u03b2';
            arrMarc2Unicode[0xe3] = '\u03d0';
            arrMarc2Unicode[0xe4] = '\u03b3';
            arrMarc2Unicode[0xe5] = '\u03b4';
            arrMarc2Unicode[0xe6] = '\u03b5';
            arrMarc2Unicode[0xe7] = '\u03db';
            arrMarc2Unicode[0xe8] = '\u03dd';
            arrMarc2Unicode[0xe9] = '\u03b6';
            arrMarc2Unicode[0xea] = '\u03b7';
            arrMarc2Unicode[0xeb] = '\u03b8';
            arrMarc2Unicode[0xec] = '\u03b9';
            arrMarc2Unicode[0xed] = '\u03ba';
            arrMarc2Unicode[0xee] = '\u03bb';
            arrMarc2Unicode[0xef] = '\u03bc';
            arrMarc2Unicode[0xf0] = '\u03bd';
            arrMarc2Unicode[0xf1] = '\u03be';
            arrMarc2Unicode[0xf2] = '\u03bf';
            arrMarc2Unicode[0xf3] = '\u03c0';
            arrMarc2Unicode[0xf4] = '\u03df';
            arrMarc2Unicode[0xf5] = '\u03c1';
            arrMarc2Unicode[0xf6] = '\u03c3';
            arrMarc2Unicode[0xf7] = '\u03c2';
            arrMarc2Unicode[0xf8] = '\u03c4';
            arrMarc2Unicode[0xf9] = '\u03c5';
            arrMarc2Unicode[0xfa] = '\u03c6';
            arrMarc2Unicode[0xfb] = '\u03c7';
            arrMarc2Unicode[0xfc] = '\u03c8';
            arrMarc2Unicode[0xfd] = '\u03c9';
            arrMarc2Unicode[0xfe] = '\u03e1';

            arrCombining[0xa1] = true;
            arrCombining[0xa2] = true;
            arrCombining[0xa3] = true;
            arrCombining[0xa4] = true;
            arrCombining[0xa5] = true;
            arrCombining[0xa6] = true;
            arrCombining[0xa7] = true;
        }

        #region _ICharSet Members

        /// <summary>
        /// Always 1, because each code is one byte; Lookup and Combining compare the argument's
        /// length against this value.
        /// </summary>
        public int CharSize
        {
            get
            {
                return 1;
            }
        }

        public bool Combining(string c)
        {
            // Code page 1252 maps U+0000–U+007F and U+00A0–U+00FF to the byte of equal value, so a
            // string holding U+00A3 becomes byte 0xA3.
            byte[] b = Encoding.GetEncoding(1252).GetBytes(c);
            // Empty and multi-character strings return false; the check is on the string's length,
            // not on the byte array's.
            if (c.Length != this.CharSize)
            {
                return false;
            }

            // A single byte lies in 0–255, so the index stays inside the 256-entry table; byte
            // 0xA3 from the example above returns true.
            return arrCombining[b[0]];
        }

        /// <summary>
        /// Returns '\0' both for a string whose length is not 1 and for a code with no entry, so
        /// the result alone does not tell the two cases apart.
        /// </summary>
        public char Lookup(string c)
        {
            // On runtimes where code page 1252 is supplied by CodePagesEncodingProvider, the
            // registration in the MARCDictionary constructor has to run before this call.
            byte[] b = Encoding.GetEncoding(1252).GetBytes(c);
            if (c.Length != this.CharSize)
            {
                return '\x0';
            }

            // Example: 'a' gives byte 0x61 and U+03B1, while '+' gives 0x2B, which has no entry,
            // so '\0'.
            return arrMarc2Unicode[b[0]];
        }

        public string Name
        {
            get
            {
                return "Greek";
            }
        }

        private char[] arrMarc2Unicode = new char[256];
        /// <summary>
        /// Parallel to arrMarc2Unicode and indexed the same way; true only for the fourteen
        /// diacritic codes set in the constructor.
        /// </summary>
        private bool[] arrCombining = new bool[256];

        #endregion
    }


}
