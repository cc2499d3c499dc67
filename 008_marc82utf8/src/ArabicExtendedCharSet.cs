using System.Text;

namespace marc82utf8
{
    /// <summary>
    /// Extended Arabic (MARC-8 final byte 0x34), the inverse of meUTF2MARC.ArabicExtended.
    /// </summary>
    public class ArabicExtendedCharSet : _ICharSet
    {
        public ArabicExtendedCharSet()
        {
            arrMarc2Unicode[0x21] = '\u06fd';
            arrMarc2Unicode[0x22] = '\u0672';
            arrMarc2Unicode[0x23] = '\u0673';
            arrMarc2Unicode[0x24] = '\u0679';
            arrMarc2Unicode[0x25] = '\u067a';
            arrMarc2Unicode[0x26] = '\u067b';
            arrMarc2Unicode[0x27] = '\u067c';
            arrMarc2Unicode[0x28] = '\u067d';
            arrMarc2Unicode[0x29] = '\u067e';
            arrMarc2Unicode[0x2a] = '\u067f';
            arrMarc2Unicode[0x2b] = '\u0680';
            arrMarc2Unicode[0x2c] = '\u0681';
            arrMarc2Unicode[0x2d] = '\u0682';
            arrMarc2Unicode[0x2e] = '\u0683';
            arrMarc2Unicode[0x2f] = '\u0684';
            arrMarc2Unicode[0x30] = '\u0685';
            arrMarc2Unicode[0x31] = '\u0686';
            arrMarc2Unicode[0x32] = '\u06bf';
            arrMarc2Unicode[0x33] = '\u0687';
            arrMarc2Unicode[0x34] = '\u0688';
            arrMarc2Unicode[0x35] = '\u0689';
            arrMarc2Unicode[0x36] = '\u068a';
            arrMarc2Unicode[0x37] = '\u068b';
            arrMarc2Unicode[0x38] = '\u068c';
            arrMarc2Unicode[0x39] = '\u068d';
            arrMarc2Unicode[0x3a] = '\u068e';
            arrMarc2Unicode[0x3b] = '\u068f';
            arrMarc2Unicode[0x3c] = '\u0690';
            arrMarc2Unicode[0x3d] = '\u0691';
            arrMarc2Unicode[0x3e] = '\u0692';
            arrMarc2Unicode[0x3f] = '\u0693';
            arrMarc2Unicode[0x40] = '\u0694';
            arrMarc2Unicode[0x41] = '\u0695';
            arrMarc2Unicode[0x42] = '\u0696';
            arrMarc2Unicode[0x43] = '\u0697';
            arrMarc2Unicode[0x44] = '\u0698';
            arrMarc2Unicode[0x45] = '\u0699';
            arrMarc2Unicode[0x46] = '\u069a';
            arrMarc2Unicode[0x47] = '\u069b';
            arrMarc2Unicode[0x48] = '\u069c';
            arrMarc2Unicode[0x49] = '\u06fa';
            arrMarc2Unicode[0x4a] = '\u069d';
            arrMarc2Unicode[0x4b] = '\u069e';
            arrMarc2Unicode[0x4c] = '\u06fb';
            arrMarc2Unicode[0x4d] = '\u069f';
            arrMarc2Unicode[0x4e] = '\u06a0';
            arrMarc2Unicode[0x4f] = '\u06fc';
            arrMarc2Unicode[0x50] = '\u06a1';
            arrMarc2Unicode[0x51] = '\u06a2';
            arrMarc2Unicode[0x52] = '\u06a3';
            arrMarc2Unicode[0x53] = '\u06a4';
            arrMarc2Unicode[0x54] = '\u06a5';
            arrMarc2Unicode[0x55] = '\u06a6';
            arrMarc2Unicode[0x56] = '\u06a7';
            arrMarc2Unicode[0x57] = '\u06a8';
            arrMarc2Unicode[0x58] = '\u06a9';
            arrMarc2Unicode[0x59] = '\u06aa';
            arrMarc2Unicode[0x5a] = '\u06ab';
            arrMarc2Unicode[0x5b] = '\u06ac';
            arrMarc2Unicode[0x5c] = '\u06ad';
            arrMarc2Unicode[0x5d] = '\u06ae';
            arrMarc2Unicode[0x5e] = '\u06af';
            arrMarc2Unicode[0x5f] = '\u06b0';
            arrMarc2Unicode[0x60] = '\u06b1';
            arrMarc2Unicode[0x61] = '\u06b2';
            arrMarc2Unicode[0x62] = '\u06b3';
            arrMarc2Unicode[0x63] = '\u06b4';
            arrMarc2Unicode[0x64] = '\u06b5';
            arrMarc2Unicode[0x65] = '\u06b6';
            arrMarc2Unicode[0x66] = '\u06b7';
            arrMarc2Unicode[0x67] = '\u06b8';
            arrMarc2Unicode[0x68] = '\u06ba';
            arrMarc2Unicode[0x69] = '\u06bb';
            arrMarc2Unicode[0x6a] = '\u06bc';
            arrMarc2Unicode[0x6b] = '\u06bd';
            arrMarc2Unicode[0x6c] = '\u06b9';
            arrMarc2Unicode[0x6d] = '\u06be';
            arrMarc2Unicode[0x6e] = '\u06c0';
            arrMarc2Unicode[0x6f] = '\u06c4';
            arrMarc2Unicode[0x70] = '\u06c5';
            arrMarc2Unicode[0x71] = '\u06c6';
            arrMarc2Unicode[0x72] = '\u06ca';
            arrMarc2Unicode[0x73] = '\u06cb';
            arrMarc2Unicode[0x74] = '\u06cd';
            arrMarc2Unicode[0x75] = '\u06ce';
            arrMarc2Unicode[0x76] = '\u06d0';
            arrMarc2Unicode[0x77] = '\u06d2';
            arrMarc2Unicode[0x78] = '\u06d3';
            arrMarc2Unicode[0x7d] = '\u0306';
            arrMarc2Unicode[0x7e] = '\u030c';
            // Marks stored before their base letter.
            arrCombining[0x7d] = true;
            arrCombining[0x7e] = true;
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
                return "Extended Arabic";
            }
        }

        private char[] arrMarc2Unicode = new char[256];
        private bool[] arrCombining = new bool[256];

        #endregion
    }
}
