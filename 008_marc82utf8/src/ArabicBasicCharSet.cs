using System.Text;

namespace marc82utf8
{
    /// <summary>
    /// Basic Arabic (MARC-8 final byte 0x33), the inverse of meUTF2MARC.ArabicBasic.
    /// </summary>
    public class ArabicBasicCharSet : _ICharSet
    {
        public ArabicBasicCharSet()
        {
            arrMarc2Unicode[0x21] = '\u0021';
            arrMarc2Unicode[0x22] = '\u0022';
            arrMarc2Unicode[0x23] = '\u0023';
            arrMarc2Unicode[0x24] = '\u0024';
            arrMarc2Unicode[0x25] = '\u066a';
            arrMarc2Unicode[0x26] = '\u0026';
            arrMarc2Unicode[0x27] = '\u0027';
            arrMarc2Unicode[0x28] = '\u0028';
            arrMarc2Unicode[0x29] = '\u0029';
            arrMarc2Unicode[0x2a] = '\u066d';
            arrMarc2Unicode[0x2b] = '\u002b';
            arrMarc2Unicode[0x2c] = '\u060c';
            arrMarc2Unicode[0x2d] = '\u002d';
            arrMarc2Unicode[0x2e] = '\u002e';
            arrMarc2Unicode[0x2f] = '\u002f';
            arrMarc2Unicode[0x30] = '\u0660';
            arrMarc2Unicode[0x31] = '\u0661';
            arrMarc2Unicode[0x32] = '\u0662';
            arrMarc2Unicode[0x33] = '\u0663';
            arrMarc2Unicode[0x34] = '\u0664';
            arrMarc2Unicode[0x35] = '\u0665';
            arrMarc2Unicode[0x36] = '\u0666';
            arrMarc2Unicode[0x37] = '\u0667';
            arrMarc2Unicode[0x38] = '\u0668';
            arrMarc2Unicode[0x39] = '\u0669';
            arrMarc2Unicode[0x3a] = '\u003a';
            arrMarc2Unicode[0x3b] = '\u061b';
            arrMarc2Unicode[0x3c] = '\u003c';
            arrMarc2Unicode[0x3d] = '\u003d';
            arrMarc2Unicode[0x3e] = '\u003e';
            arrMarc2Unicode[0x3f] = '\u061f';
            arrMarc2Unicode[0x41] = '\u0621';
            arrMarc2Unicode[0x42] = '\u0622';
            arrMarc2Unicode[0x43] = '\u0623';
            arrMarc2Unicode[0x44] = '\u0624';
            arrMarc2Unicode[0x45] = '\u0625';
            arrMarc2Unicode[0x46] = '\u0626';
            arrMarc2Unicode[0x47] = '\u0627';
            arrMarc2Unicode[0x48] = '\u0628';
            arrMarc2Unicode[0x49] = '\u0629';
            arrMarc2Unicode[0x4a] = '\u062a';
            arrMarc2Unicode[0x4b] = '\u062b';
            arrMarc2Unicode[0x4c] = '\u062c';
            arrMarc2Unicode[0x4d] = '\u062d';
            arrMarc2Unicode[0x4e] = '\u062e';
            arrMarc2Unicode[0x4f] = '\u062f';
            arrMarc2Unicode[0x50] = '\u0630';
            arrMarc2Unicode[0x51] = '\u0631';
            arrMarc2Unicode[0x52] = '\u0632';
            arrMarc2Unicode[0x53] = '\u0633';
            arrMarc2Unicode[0x54] = '\u0634';
            arrMarc2Unicode[0x55] = '\u0635';
            arrMarc2Unicode[0x56] = '\u0636';
            arrMarc2Unicode[0x57] = '\u0637';
            arrMarc2Unicode[0x58] = '\u0638';
            arrMarc2Unicode[0x59] = '\u0639';
            arrMarc2Unicode[0x5a] = '\u063a';
            arrMarc2Unicode[0x5b] = '\u005b';
            arrMarc2Unicode[0x5d] = '\u005d';
            arrMarc2Unicode[0x60] = '\u0640';
            arrMarc2Unicode[0x61] = '\u0641';
            arrMarc2Unicode[0x62] = '\u0642';
            arrMarc2Unicode[0x63] = '\u0643';
            arrMarc2Unicode[0x64] = '\u0644';
            arrMarc2Unicode[0x65] = '\u0645';
            arrMarc2Unicode[0x66] = '\u0646';
            arrMarc2Unicode[0x67] = '\u0647';
            arrMarc2Unicode[0x68] = '\u0648';
            arrMarc2Unicode[0x69] = '\u0649';
            arrMarc2Unicode[0x6a] = '\u064a';
            arrMarc2Unicode[0x6b] = '\u064b';
            arrMarc2Unicode[0x6c] = '\u064c';
            arrMarc2Unicode[0x6d] = '\u064d';
            arrMarc2Unicode[0x6e] = '\u064e';
            arrMarc2Unicode[0x6f] = '\u064f';
            arrMarc2Unicode[0x70] = '\u0650';
            arrMarc2Unicode[0x71] = '\u0651';
            arrMarc2Unicode[0x72] = '\u0652';
            arrMarc2Unicode[0x73] = '\u0671';
            arrMarc2Unicode[0x74] = '\u0670';
            arrMarc2Unicode[0x78] = '\u066c';
            arrMarc2Unicode[0x79] = '\u201d';
            arrMarc2Unicode[0x7a] = '\u201c';
            // Marks stored before their base letter.
            arrCombining[0x6b] = true;
            arrCombining[0x6c] = true;
            arrCombining[0x6d] = true;
            arrCombining[0x6e] = true;
            arrCombining[0x6f] = true;
            arrCombining[0x70] = true;
            arrCombining[0x71] = true;
            arrCombining[0x72] = true;
            arrCombining[0x74] = true;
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
                return "Basic Arabic";
            }
        }

        private char[] arrMarc2Unicode = new char[256];
        private bool[] arrCombining = new bool[256];

        #endregion
    }
}
