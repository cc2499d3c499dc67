using System.Text;

namespace marc82utf8
{
    /// <summary>
    /// Basic Latin, ASCII (MARC-8 final byte 0x42), the default G0 set: codes 0x21 to 0x7E.
    /// </summary>
    public class BasicLatinCharSet : _ICharSet
    {
        public BasicLatinCharSet()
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
            arrMarc2Unicode[0x40] = '\u0040';
            arrMarc2Unicode[0x41] = '\u0041';
            arrMarc2Unicode[0x42] = '\u0042';
            arrMarc2Unicode[0x43] = '\u0043';
            arrMarc2Unicode[0x44] = '\u0044';
            arrMarc2Unicode[0x45] = '\u0045';
            arrMarc2Unicode[0x46] = '\u0046';
            arrMarc2Unicode[0x47] = '\u0047';
            arrMarc2Unicode[0x48] = '\u0048';
            arrMarc2Unicode[0x49] = '\u0049';
            arrMarc2Unicode[0x4a] = '\u004a';
            arrMarc2Unicode[0x4b] = '\u004b';
            arrMarc2Unicode[0x4c] = '\u004c';
            arrMarc2Unicode[0x4d] = '\u004d';
            arrMarc2Unicode[0x4e] = '\u004e';
            arrMarc2Unicode[0x4f] = '\u004f';
            arrMarc2Unicode[0x50] = '\u0050';
            arrMarc2Unicode[0x51] = '\u0051';
            arrMarc2Unicode[0x52] = '\u0052';
            arrMarc2Unicode[0x53] = '\u0053';
            arrMarc2Unicode[0x54] = '\u0054';
            arrMarc2Unicode[0x55] = '\u0055';
            arrMarc2Unicode[0x56] = '\u0056';
            arrMarc2Unicode[0x57] = '\u0057';
            arrMarc2Unicode[0x58] = '\u0058';
            arrMarc2Unicode[0x59] = '\u0059';
            arrMarc2Unicode[0x5a] = '\u005a';
            arrMarc2Unicode[0x5b] = '\u005b';
            arrMarc2Unicode[0x5c] = '\u005c';
            arrMarc2Unicode[0x5d] = '\u005d';
            arrMarc2Unicode[0x5e] = '\u005e';
            arrMarc2Unicode[0x5f] = '\u005f';
            arrMarc2Unicode[0x60] = '\u0060';
            arrMarc2Unicode[0x61] = '\u0061';
            arrMarc2Unicode[0x62] = '\u0062';
            arrMarc2Unicode[0x63] = '\u0063';
            arrMarc2Unicode[0x64] = '\u0064';
            arrMarc2Unicode[0x65] = '\u0065';
            arrMarc2Unicode[0x66] = '\u0066';
            arrMarc2Unicode[0x67] = '\u0067';
            arrMarc2Unicode[0x68] = '\u0068';
            arrMarc2Unicode[0x69] = '\u0069';
            arrMarc2Unicode[0x6a] = '\u006a';
            arrMarc2Unicode[0x6b] = '\u006b';
            arrMarc2Unicode[0x6c] = '\u006c';
            arrMarc2Unicode[0x6d] = '\u006d';
            arrMarc2Unicode[0x6e] = '\u006e';
            arrMarc2Unicode[0x6f] = '\u006f';
            arrMarc2Unicode[0x70] = '\u0070';
            arrMarc2Unicode[0x71] = '\u0071';
            arrMarc2Unicode[0x72] = '\u0072';
            arrMarc2Unicode[0x73] = '\u0073';
            arrMarc2Unicode[0x74] = '\u0074';
            arrMarc2Unicode[0x75] = '\u0075';
            arrMarc2Unicode[0x76] = '\u0076';
            arrMarc2Unicode[0x77] = '\u0077';
            arrMarc2Unicode[0x78] = '\u0078';
            arrMarc2Unicode[0x79] = '\u0079';
            arrMarc2Unicode[0x7a] = '\u007a';
            arrMarc2Unicode[0x7b] = '\u007b';
            arrMarc2Unicode[0x7c] = '\u007c';
            arrMarc2Unicode[0x7d] = '\u007d';
            arrMarc2Unicode[0x7e] = '\u007e';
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
                return "Basic Latin";
            }
        }

        private char[] arrMarc2Unicode = new char[256];
        private bool[] arrCombining = new bool[256];

        #endregion
    }
}
