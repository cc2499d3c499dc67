using System.Text;

namespace marc82utf8
{
    /// <summary>
    /// Basic Cyrillic (MARC-8 final byte 0x4E): ASCII digits and signs, lower case at 0x40 to 0x5F, upper case at 0x60 to 0x7E.
    /// </summary>
    public class CyrillicBasicCharSet : _ICharSet
    {
        public CyrillicBasicCharSet()
        {
            arrMarc2Unicode[0x21] = '\u0021';
            arrMarc2Unicode[0x22] = '\u0022';
            arrMarc2Unicode[0x23] = '\u0023';
            arrMarc2Unicode[0x24] = '\u0024';
            arrMarc2Unicode[0x25] = '\u0025';
            arrMarc2Unicode[0x26] = '\u0026';
            arrMarc2Unicode[0x27] = '\u0027';
            arrMarc2Unicode[0x28] = '\u0028';
            arrMarc2Unicode[0x29] = '\u0029';
            arrMarc2Unicode[0x2a] = '\u002a';
            arrMarc2Unicode[0x2b] = '\u002b';
            arrMarc2Unicode[0x2c] = '\u002c';
            arrMarc2Unicode[0x2d] = '\u002d';
            arrMarc2Unicode[0x2e] = '\u002e';
            arrMarc2Unicode[0x2f] = '\u002f';
            arrMarc2Unicode[0x30] = '\u0030';
            arrMarc2Unicode[0x31] = '\u0031';
            arrMarc2Unicode[0x32] = '\u0032';
            arrMarc2Unicode[0x33] = '\u0033';
            arrMarc2Unicode[0x34] = '\u0034';
            arrMarc2Unicode[0x35] = '\u0035';
            arrMarc2Unicode[0x36] = '\u0036';
            arrMarc2Unicode[0x37] = '\u0037';
            arrMarc2Unicode[0x38] = '\u0038';
            arrMarc2Unicode[0x39] = '\u0039';
            arrMarc2Unicode[0x3a] = '\u003a';
            arrMarc2Unicode[0x3b] = '\u003b';
            arrMarc2Unicode[0x3c] = '\u003c';
            arrMarc2Unicode[0x3d] = '\u003d';
            arrMarc2Unicode[0x3e] = '\u003e';
            arrMarc2Unicode[0x3f] = '\u003f';
            arrMarc2Unicode[0x40] = '\u044e';
            arrMarc2Unicode[0x41] = '\u0430';
            arrMarc2Unicode[0x42] = '\u0431';
            arrMarc2Unicode[0x43] = '\u0446';
            arrMarc2Unicode[0x44] = '\u0434';
            arrMarc2Unicode[0x45] = '\u0435';
            arrMarc2Unicode[0x46] = '\u0444';
            arrMarc2Unicode[0x47] = '\u0433';
            arrMarc2Unicode[0x48] = '\u0445';
            arrMarc2Unicode[0x49] = '\u0438';
            arrMarc2Unicode[0x4a] = '\u0439';
            arrMarc2Unicode[0x4b] = '\u043a';
            arrMarc2Unicode[0x4c] = '\u043b';
            arrMarc2Unicode[0x4d] = '\u043c';
            arrMarc2Unicode[0x4e] = '\u043d';
            arrMarc2Unicode[0x4f] = '\u043e';
            arrMarc2Unicode[0x50] = '\u043f';
            arrMarc2Unicode[0x51] = '\u044f';
            arrMarc2Unicode[0x52] = '\u0440';
            arrMarc2Unicode[0x53] = '\u0441';
            arrMarc2Unicode[0x54] = '\u0442';
            arrMarc2Unicode[0x55] = '\u0443';
            arrMarc2Unicode[0x56] = '\u0436';
            arrMarc2Unicode[0x57] = '\u0432';
            arrMarc2Unicode[0x58] = '\u044c';
            arrMarc2Unicode[0x59] = '\u044b';
            arrMarc2Unicode[0x5a] = '\u0437';
            arrMarc2Unicode[0x5b] = '\u0448';
            arrMarc2Unicode[0x5c] = '\u044d';
            arrMarc2Unicode[0x5d] = '\u0449';
            arrMarc2Unicode[0x5e] = '\u0447';
            arrMarc2Unicode[0x5f] = '\u044a';
            arrMarc2Unicode[0x60] = '\u042e';
            arrMarc2Unicode[0x61] = '\u0410';
            arrMarc2Unicode[0x62] = '\u0411';
            arrMarc2Unicode[0x63] = '\u0426';
            arrMarc2Unicode[0x64] = '\u0414';
            arrMarc2Unicode[0x65] = '\u0415';
            arrMarc2Unicode[0x66] = '\u0424';
            arrMarc2Unicode[0x67] = '\u0413';
            arrMarc2Unicode[0x68] = '\u0425';
            arrMarc2Unicode[0x69] = '\u0418';
            arrMarc2Unicode[0x6a] = '\u0419';
            arrMarc2Unicode[0x6b] = '\u041a';
            arrMarc2Unicode[0x6c] = '\u041b';
            arrMarc2Unicode[0x6d] = '\u041c';
            arrMarc2Unicode[0x6e] = '\u041d';
            arrMarc2Unicode[0x6f] = '\u041e';
            arrMarc2Unicode[0x70] = '\u041f';
            arrMarc2Unicode[0x71] = '\u042f';
            arrMarc2Unicode[0x72] = '\u0420';
            arrMarc2Unicode[0x73] = '\u0421';
            arrMarc2Unicode[0x74] = '\u0422';
            arrMarc2Unicode[0x75] = '\u0423';
            arrMarc2Unicode[0x76] = '\u0416';
            arrMarc2Unicode[0x77] = '\u0412';
            arrMarc2Unicode[0x78] = '\u042c';
            arrMarc2Unicode[0x79] = '\u042b';
            arrMarc2Unicode[0x7a] = '\u0417';
            arrMarc2Unicode[0x7b] = '\u0428';
            arrMarc2Unicode[0x7c] = '\u042d';
            arrMarc2Unicode[0x7d] = '\u0429';
            arrMarc2Unicode[0x7e] = '\u0427';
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
                return "Basic Cyrillic";
            }
        }

        private char[] arrMarc2Unicode = new char[256];
        private bool[] arrCombining = new bool[256];

        #endregion
    }
}
