using System.Text;

namespace marc82utf8
{
    /// <summary>
    /// Extended Cyrillic (MARC-8 final byte 0x51): the letters of the other Cyrillic alphabets, codes 0xC0 to 0xF3.
    /// </summary>
    public class CyrillicExtendedCharSet : _ICharSet
    {
        public CyrillicExtendedCharSet()
        {
            arrMarc2Unicode[0xc0] = '\u0491';
            arrMarc2Unicode[0xc1] = '\u0452';
            arrMarc2Unicode[0xc2] = '\u0453';
            arrMarc2Unicode[0xc3] = '\u0454';
            arrMarc2Unicode[0xc4] = '\u0451';
            arrMarc2Unicode[0xc5] = '\u0455';
            arrMarc2Unicode[0xc6] = '\u0456';
            arrMarc2Unicode[0xc7] = '\u0457';
            arrMarc2Unicode[0xc8] = '\u0458';
            arrMarc2Unicode[0xc9] = '\u0459';
            arrMarc2Unicode[0xca] = '\u045a';
            arrMarc2Unicode[0xcb] = '\u045b';
            arrMarc2Unicode[0xcc] = '\u045c';
            arrMarc2Unicode[0xcd] = '\u045e';
            arrMarc2Unicode[0xce] = '\u045f';
            arrMarc2Unicode[0xd0] = '\u0463';
            arrMarc2Unicode[0xd1] = '\u0473';
            arrMarc2Unicode[0xd2] = '\u0475';
            arrMarc2Unicode[0xd3] = '\u046b';
            arrMarc2Unicode[0xdb] = '\u005b';
            arrMarc2Unicode[0xdd] = '\u005d';
            arrMarc2Unicode[0xdf] = '\u005f';
            arrMarc2Unicode[0xe0] = '\u0490';
            arrMarc2Unicode[0xe1] = '\u0402';
            arrMarc2Unicode[0xe2] = '\u0403';
            arrMarc2Unicode[0xe3] = '\u0404';
            arrMarc2Unicode[0xe4] = '\u0401';
            arrMarc2Unicode[0xe5] = '\u0405';
            arrMarc2Unicode[0xe6] = '\u0406';
            arrMarc2Unicode[0xe7] = '\u0407';
            arrMarc2Unicode[0xe8] = '\u0408';
            arrMarc2Unicode[0xe9] = '\u0409';
            arrMarc2Unicode[0xea] = '\u040a';
            arrMarc2Unicode[0xeb] = '\u040b';
            arrMarc2Unicode[0xec] = '\u040c';
            arrMarc2Unicode[0xed] = '\u040e';
            arrMarc2Unicode[0xee] = '\u040f';
            arrMarc2Unicode[0xef] = '\u042a';
            arrMarc2Unicode[0xf0] = '\u0462';
            arrMarc2Unicode[0xf1] = '\u0472';
            arrMarc2Unicode[0xf2] = '\u0474';
            arrMarc2Unicode[0xf3] = '\u046a';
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
            if (c.Length != this.CharSize)
            {
                return false;
            }
            return arrCombining[Encoding.GetEncoding(1252).GetBytes(c)[0]];
        }

        public char Lookup(string c)
        {
            if (c.Length != this.CharSize)
            {
                return '\x0';
            }
            return arrMarc2Unicode[Encoding.GetEncoding(1252).GetBytes(c)[0]];
        }

        public string Name
        {
            get
            {
                return "Extended Cyrillic";
            }
        }

        private char[] arrMarc2Unicode = new char[256];
        private bool[] arrCombining = new bool[256];

        #endregion
    }
}
