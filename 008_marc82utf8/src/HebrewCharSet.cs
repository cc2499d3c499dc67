/*
 * Translates single-byte codes of the MARC-8 Hebrew set into Unicode through a 256-entry table
 * that the constructor fills. Lookup re-encodes its one-character argument with code page 1252,
 * gives '\0' for any length other than CharSize, and indexes the table with the resulting byte.
 * Each entry appears at a code and again at the code plus 0x80, so both halves decode alike.
 * Unassigned codes give '\0', and Combining reports false for every code.
 */
using System.Text;

namespace marc82utf8
{
    public class HebrewCharSet : _ICharSet
    {
        public HebrewCharSet()
        {
            // Codes 0x21–0x3F mostly copy ASCII unchanged, so '5' comes back as '5'. The
            // exceptions are 0x22, 0x27 and 0x2D, which become the Hebrew gershayim, geresh and
            // maqaf.
            arrMarc2Unicode[0x21] = '!';
            arrMarc2Unicode[0x22] = '״';
            arrMarc2Unicode[0x23] = '#';
            arrMarc2Unicode[0x24] = '$';
            arrMarc2Unicode[0x25] = '%';
            arrMarc2Unicode[0x26] = '&';
            arrMarc2Unicode[0x27] = '׳';
            arrMarc2Unicode[0x28] = '(';
            arrMarc2Unicode[0x29] = ')';
            arrMarc2Unicode[0x2A] = '*';
            arrMarc2Unicode[0x2B] = '+';
            arrMarc2Unicode[0x2C] = ',';
            arrMarc2Unicode[0x2D] = '־';
            arrMarc2Unicode[0x2E] = '.';
            arrMarc2Unicode[0x2F] = '/';
            arrMarc2Unicode[0x30] = '0';
            arrMarc2Unicode[0x31] = '1';
            arrMarc2Unicode[0x32] = '2';
            arrMarc2Unicode[0x33] = '3';
            arrMarc2Unicode[0x34] = '4';
            arrMarc2Unicode[0x35] = '5';
            arrMarc2Unicode[0x36] = '6';
            arrMarc2Unicode[0x37] = '7';
            arrMarc2Unicode[0x38] = '8';
            arrMarc2Unicode[0x39] = '9';
            arrMarc2Unicode[0x3a] = ':';
            arrMarc2Unicode[0x3b] = ';';
            arrMarc2Unicode[0x3c] = '<';
            arrMarc2Unicode[0x3d] = '=';
            arrMarc2Unicode[0x3e] = '>';
            arrMarc2Unicode[0x3f] = '?';

            // Codes 0x40–0x4E hold the Hebrew vowel and point marks. Lookup returns them like any
            // other entry, and Combining gives false for them as well.
            arrMarc2Unicode[0x40] = 'ַ';
            arrMarc2Unicode[0x41] = 'ָ';
            arrMarc2Unicode[0x42] = 'ֶ';
            arrMarc2Unicode[0x43] = 'ֵ';
            arrMarc2Unicode[0x44] = 'ִ';
            arrMarc2Unicode[0x45] = 'ֹ';
            arrMarc2Unicode[0x46] = 'ֻ';
            arrMarc2Unicode[0x47] = 'ְ';
            arrMarc2Unicode[0x48] = 'ֲ';
            arrMarc2Unicode[0x49] = 'ֳ';
            arrMarc2Unicode[0x4a] = 'ֱ';
            arrMarc2Unicode[0x4b] = 'ּ';
            arrMarc2Unicode[0x4c] = 'ֿ';
            arrMarc2Unicode[0x4d] = 'ׁ';
            arrMarc2Unicode[0x4e] = 'ﬞ';

            // Only the two brackets are assigned between 0x4F and 0x5F; 0x5C, for example, looks
            // up as '\0'.
            arrMarc2Unicode[0x5b] = '[';
            arrMarc2Unicode[0x5d] = ']';

            // The letters run alef to tav in code order from 0x60 to 0x7A. Each final form sits
            // directly before its base letter, e.g. 0x6A gives final kaf and 0x6B gives kaf.
            arrMarc2Unicode[0x60] = 'א';
            arrMarc2Unicode[0x61] = 'ב';
            arrMarc2Unicode[0x62] = 'ג';
            arrMarc2Unicode[0x63] = 'ד';
            arrMarc2Unicode[0x64] = 'ה';
            arrMarc2Unicode[0x65] = 'ו';
            arrMarc2Unicode[0x66] = 'ז';
            arrMarc2Unicode[0x67] = 'ח';
            arrMarc2Unicode[0x68] = 'ט';
            arrMarc2Unicode[0x69] = 'י';
            arrMarc2Unicode[0x6a] = 'ך';
            arrMarc2Unicode[0x6b] = 'כ';
            arrMarc2Unicode[0x6c] = 'ל';
            arrMarc2Unicode[0x6d] = 'ם';
            arrMarc2Unicode[0x6e] = 'מ';
            arrMarc2Unicode[0x6f] = 'ן';
            arrMarc2Unicode[0x70] = 'נ';
            arrMarc2Unicode[0x71] = 'ס';
            arrMarc2Unicode[0x72] = 'ע';
            arrMarc2Unicode[0x73] = 'ף';
            arrMarc2Unicode[0x74] = 'פ';
            arrMarc2Unicode[0x75] = 'ץ';
            arrMarc2Unicode[0x76] = 'צ';
            arrMarc2Unicode[0x77] = 'ק';
            arrMarc2Unicode[0x78] = 'ר';
            arrMarc2Unicode[0x79] = 'ש';
            arrMarc2Unicode[0x7a] = 'ת';
            // Codes 0x7B–0x7D give the three Yiddish ligature characters; 0x7E and 0x20 stay
            // empty.
            arrMarc2Unicode[0x7b] = 'װ';
            arrMarc2Unicode[0x7c] = 'ױ';
            arrMarc2Unicode[0x7d] = 'ײ';


            // The high half repeats the low half at code plus 0x80, e.g. 0xE0 and 0x60 both give
            // alef, so any edit has to be made in both places.
            arrMarc2Unicode[0xa1] = '!';
            arrMarc2Unicode[0xa2] = '״';
            arrMarc2Unicode[0xa3] = '#';
            arrMarc2Unicode[0xa4] = '$';
            arrMarc2Unicode[0xa5] = '%';
            arrMarc2Unicode[0xa6] = '&';
            arrMarc2Unicode[0xa7] = '׳';
            arrMarc2Unicode[0xa8] = '(';
            arrMarc2Unicode[0xa9] = ')';
            arrMarc2Unicode[0xaa] = '*';
            arrMarc2Unicode[0xab] = '+';
            arrMarc2Unicode[0xac] = ',';
            arrMarc2Unicode[0xad] = '־';
            arrMarc2Unicode[0xae] = '.';
            arrMarc2Unicode[0xaf] = '/';
            arrMarc2Unicode[0xb0] = '0';
            arrMarc2Unicode[0xb1] = '1';
            arrMarc2Unicode[0xb2] = '2';
            arrMarc2Unicode[0xb3] = '3';
            arrMarc2Unicode[0xb4] = '4';
            arrMarc2Unicode[0xb5] = '5';
            arrMarc2Unicode[0xb6] = '6';
            arrMarc2Unicode[0xb7] = '7';
            arrMarc2Unicode[0xb8] = '8';
            arrMarc2Unicode[0xb9] = '9';
            arrMarc2Unicode[0xba] = ':';
            arrMarc2Unicode[0xbb] = ';';
            arrMarc2Unicode[0xbc] = '<';
            arrMarc2Unicode[0xbd] = '=';
            arrMarc2Unicode[0xbe] = '>';
            arrMarc2Unicode[0xbf] = '?';

            arrMarc2Unicode[0xc0] = 'ַ';
            arrMarc2Unicode[0xc1] = 'ָ';
            arrMarc2Unicode[0xc2] = 'ֶ';
            arrMarc2Unicode[0xc3] = 'ֵ';
            arrMarc2Unicode[0xc4] = 'ִ';
            arrMarc2Unicode[0xc5] = 'ֹ';
            arrMarc2Unicode[0xc6] = 'ֻ';
            arrMarc2Unicode[0xc7] = 'ְ';
            arrMarc2Unicode[0xc8] = 'ֲ';
            arrMarc2Unicode[0xc9] = 'ֳ';
            arrMarc2Unicode[0xca] = 'ֱ';
            arrMarc2Unicode[0xcb] = 'ּ';
            arrMarc2Unicode[0xcc] = 'ֿ';
            arrMarc2Unicode[0xcd] = 'ׁ';
            arrMarc2Unicode[0xce] = 'ﬞ';

            arrMarc2Unicode[0xdb] = '[';
            arrMarc2Unicode[0xdd] = ']';

            arrMarc2Unicode[0xe0] = 'א';
            arrMarc2Unicode[0xe1] = 'ב';
            arrMarc2Unicode[0xe2] = 'ג';
            arrMarc2Unicode[0xe3] = 'ד';
            arrMarc2Unicode[0xe4] = 'ה';
            arrMarc2Unicode[0xe5] = 'ו';
            arrMarc2Unicode[0xe6] = 'ז';
            arrMarc2Unicode[0xe7] = 'ח';
            arrMarc2Unicode[0xe8] = 'ט';
            arrMarc2Unicode[0xe9] = 'י';
            arrMarc2Unicode[0xea] = 'ך';
            arrMarc2Unicode[0xeb] = 'כ';
            arrMarc2Unicode[0xec] = 'ל';
            arrMarc2Unicode[0xed] = 'ם';
            arrMarc2Unicode[0xee] = 'מ';
            arrMarc2Unicode[0xef] = 'ן';
            arrMarc2Unicode[0xf0] = 'נ';
            arrMarc2Unicode[0xf1] = 'ס';
            arrMarc2Unicode[0xf2] = 'ע';
            arrMarc2Unicode[0xf3] = 'ף';
            arrMarc2Unicode[0xf4] = 'פ';
            arrMarc2Unicode[0xf5] = 'ץ';
            arrMarc2Unicode[0xf6] = 'צ';
            arrMarc2Unicode[0xf7] = 'ק';
            arrMarc2Unicode[0xf8] = 'ר';
            arrMarc2Unicode[0xf9] = 'ש';
            arrMarc2Unicode[0xfa] = 'ת';
            arrMarc2Unicode[0xfb] = 'װ';
            arrMarc2Unicode[0xfc] = 'ױ';
            arrMarc2Unicode[0xfd] = 'ײ';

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
        /// Always false, both for the point marks at 0x40–0x4E and 0xC0–0xCE and for every other
        /// code.
        /// </summary>
        public bool Combining(string c)
        {
            return false;
        }

        /// <summary>
        /// Returns '\0' both for a string whose length is not 1 and for a code with no entry.
        /// </summary>
        public char Lookup(string c)
        {
            // Code page 1252 turns U+0000–U+007F and U+00A0–U+00FF into the byte of equal value,
            // so a string holding U+00E0 yields 0xE0 and returns alef.
            byte[] b = Encoding.GetEncoding(1252).GetBytes(c);
            // The length is checked on the string, so an empty or two-character string gives '\0'.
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
                return "Hebrew";
            }
        }

        /// <summary>
        /// Indexed by code byte; slots never assigned hold '\0'.
        /// </summary>
        private char[] arrMarc2Unicode = new char[256];

        #endregion
    }
}
