using System.Text;

namespace marc82utf8
{
    /// <summary>
    /// Extended Latin, ANSEL (MARC-8 final byte 0x45), the default G1 set: codes 0xA1 to 0xFE.
    /// </summary>
    public class ANSELCharSet : _ICharSet
    {
        public ANSELCharSet()
        {
            arrMarc2Unicode[0xa1] = '\u0141';
            arrMarc2Unicode[0xa2] = '\u00d8';
            arrMarc2Unicode[0xa3] = '\u0110';
            arrMarc2Unicode[0xa4] = '\u00de';
            arrMarc2Unicode[0xa5] = '\u00c6';
            arrMarc2Unicode[0xa6] = '\u0152';
            arrMarc2Unicode[0xa7] = '\u02b9';
            arrMarc2Unicode[0xa8] = '\u00b7';
            arrMarc2Unicode[0xa9] = '\u266d';
            arrMarc2Unicode[0xaa] = '\u00ae';
            arrMarc2Unicode[0xab] = '\u00b1';
            arrMarc2Unicode[0xac] = '\u01a0';
            arrMarc2Unicode[0xad] = '\u01af';
            arrMarc2Unicode[0xae] = '\u02bc';
            arrMarc2Unicode[0xb0] = '\u02bb';
            arrMarc2Unicode[0xb1] = '\u0142';
            arrMarc2Unicode[0xb2] = '\u00f8';
            arrMarc2Unicode[0xb3] = '\u0111';
            arrMarc2Unicode[0xb4] = '\u00fe';
            arrMarc2Unicode[0xb5] = '\u00e6';
            arrMarc2Unicode[0xb6] = '\u0153';
            arrMarc2Unicode[0xb7] = '\u02ba';
            arrMarc2Unicode[0xb8] = '\u0131';
            arrMarc2Unicode[0xb9] = '\u00a3';
            arrMarc2Unicode[0xba] = '\u00f0';
            arrMarc2Unicode[0xbc] = '\u01a1';
            arrMarc2Unicode[0xbd] = '\u01b0';
            arrMarc2Unicode[0xc0] = '\u00b0';
            arrMarc2Unicode[0xc1] = '\u2113';
            arrMarc2Unicode[0xc2] = '\u2117';
            arrMarc2Unicode[0xc3] = '\u00a9';
            arrMarc2Unicode[0xc4] = '\u266f';
            arrMarc2Unicode[0xc5] = '\u00bf';
            arrMarc2Unicode[0xc6] = '\u00a1';
            arrMarc2Unicode[0xc7] = '\u00df';
            arrMarc2Unicode[0xc8] = '\u20ac';
            arrMarc2Unicode[0xe0] = '\u0309';
            arrMarc2Unicode[0xe1] = '\u0300';
            arrMarc2Unicode[0xe2] = '\u0301';
            arrMarc2Unicode[0xe3] = '\u0302';
            arrMarc2Unicode[0xe4] = '\u0303';
            arrMarc2Unicode[0xe5] = '\u0304';
            arrMarc2Unicode[0xe6] = '\u0306';
            arrMarc2Unicode[0xe7] = '\u0307';
            arrMarc2Unicode[0xe8] = '\u0308';
            arrMarc2Unicode[0xe9] = '\u030c';
            arrMarc2Unicode[0xea] = '\u030a';
            arrMarc2Unicode[0xeb] = '\ufe20';
            arrMarc2Unicode[0xec] = '\ufe21';
            arrMarc2Unicode[0xed] = '\u0315';
            arrMarc2Unicode[0xee] = '\u030b';
            arrMarc2Unicode[0xef] = '\u0310';
            arrMarc2Unicode[0xf0] = '\u0327';
            arrMarc2Unicode[0xf1] = '\u0328';
            arrMarc2Unicode[0xf2] = '\u0323';
            arrMarc2Unicode[0xf3] = '\u0324';
            arrMarc2Unicode[0xf4] = '\u0325';
            arrMarc2Unicode[0xf5] = '\u0333';
            arrMarc2Unicode[0xf6] = '\u0332';
            arrMarc2Unicode[0xf7] = '\u0326';
            arrMarc2Unicode[0xf8] = '\u031c';
            arrMarc2Unicode[0xf9] = '\u032e';
            arrMarc2Unicode[0xfa] = '\ufe22';
            arrMarc2Unicode[0xfb] = '\ufe23';
            arrMarc2Unicode[0xfe] = '\u0313';
            // Marks stored before their base letter.
            arrCombining[0xe0] = true;
            arrCombining[0xe1] = true;
            arrCombining[0xe2] = true;
            arrCombining[0xe3] = true;
            arrCombining[0xe4] = true;
            arrCombining[0xe5] = true;
            arrCombining[0xe6] = true;
            arrCombining[0xe7] = true;
            arrCombining[0xe8] = true;
            arrCombining[0xe9] = true;
            arrCombining[0xea] = true;
            arrCombining[0xeb] = true;
            arrCombining[0xec] = true;
            arrCombining[0xed] = true;
            arrCombining[0xee] = true;
            arrCombining[0xef] = true;
            arrCombining[0xf0] = true;
            arrCombining[0xf1] = true;
            arrCombining[0xf2] = true;
            arrCombining[0xf3] = true;
            arrCombining[0xf4] = true;
            arrCombining[0xf5] = true;
            arrCombining[0xf6] = true;
            arrCombining[0xf7] = true;
            arrCombining[0xf8] = true;
            arrCombining[0xf9] = true;
            arrCombining[0xfa] = true;
            arrCombining[0xfb] = true;
            arrCombining[0xfe] = true;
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
                return "ANSEL";
            }
        }

        private char[] arrMarc2Unicode = new char[256];
        private bool[] arrCombining = new bool[256];

        #endregion
    }
}
