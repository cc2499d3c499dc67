using System.Text;

namespace marc82utf8
{
    /// <summary>
    /// Decodes MARC-8 bytes to Unicode. Bytes 0x21 to 0x7E are read through the G0 set and 0xA1 to
    /// 0xFE through the G1 set (Basic Latin and ANSEL by default); ISO 2022 escapes change them.
    /// MARC-8 puts combining marks before their base letter, Unicode after it.
    /// A code that no set maps gives U+FFFD. East Asian (EACC, final byte 0x31) has no table here.
    /// </summary>
    public class CharacterFactory
    {
        private static readonly Encoding cp1252 = Encoding.GetEncoding(1252);

        public string MARC8toUTF8(byte[] b)
        {
            _ICharSet g0 = new BasicLatinCharSet();
            _ICharSet g1 = new ANSELCharSet();
            StringBuilder output = new StringBuilder(b.Length);
            StringBuilder marks = new StringBuilder();
            int i = 0;
            while (i < b.Length)
            {
                byte c = b[i];
                if (c == 0x1B)
                {
                    i = ReadEscape(b, i, ref g0, ref g1);
                    continue;
                }
                if (c <= 0x20 || c == 0x7F || (c >= 0x80 && c <= 0xA0))
                {
                    // Space, controls and the C1 codes ANSEL uses; a mark stays before a control.
                    char ctl = ControlChar(c);
                    if (c == 0x20)
                    {
                        output.Append(ctl).Append(marks);
                        marks.Length = 0;
                    }
                    else
                    {
                        output.Append(marks).Append(ctl);
                        marks.Length = 0;
                    }
                    i++;
                    continue;
                }
                _ICharSet set = c < 0x80 ? g0 : g1;
                int size = set.CharSize;
                if (i + size > b.Length)
                {
                    size = b.Length - i;
                }
                string code = cp1252.GetString(b, i, size);
                char u = set.Lookup(code);
                if (u == '\0' && size == 1)
                {
                    // A set designated to the other half: try its code in the half it is written for.
                    code = cp1252.GetString(new byte[] { (byte)(c ^ 0x80) });
                    u = set.Lookup(code);
                }
                if (u == '\0')
                {
                    output.Append('\uFFFD').Append(marks);
                    marks.Length = 0;
                }
                else if (set.Combining(code))
                {
                    marks.Append(u);
                }
                else
                {
                    output.Append(u).Append(marks);
                    marks.Length = 0;
                }
                i += size;
            }
            output.Append(marks);
            return output.ToString();
        }

        private static char ControlChar(byte c)
        {
            switch (c)
            {
                case 0x88: return '\u0098';   // non-sort begin
                case 0x89: return '\u009C';   // non-sort end
                case 0x8D: return '\u200D';   // zero width joiner
                case 0x8E: return '\u200C';   // zero width non-joiner
                case 0xA0: return '\uFFFD';
                default: return c < 0x80 ? (char)c : '\uFFFD';
            }
        }

        /// <summary>
        /// Reads one escape sequence at b[i] and returns the index after it. ESC g, b, p and s
        /// set G0 alone; ESC ( , F and ESC ) - F designate G0 and G1; ESC $ marks a multibyte set.
        /// </summary>
        private static int ReadEscape(byte[] b, int i, ref _ICharSet g0, ref _ICharSet g1)
        {
            if (i + 1 >= b.Length)
            {
                return b.Length;
            }
            byte n = b[i + 1];
            if (n == 'g' || n == 'b' || n == 'p' || n == 's')
            {
                g0 = ForFinal(n == 's' ? (byte)'B' : n, false);
                return i + 2;
            }
            int j = i + 1;
            bool multibyte = false;
            if (n == '$')
            {
                multibyte = true;
                j++;
            }
            if (j >= b.Length)
            {
                return b.Length;
            }
            byte inter = b[j];
            bool toG1 = inter == ')' || inter == '-';
            if (inter == '(' || inter == ',' || toG1)
            {
                j++;
            }
            else if (!multibyte)
            {
                // Not an escape MARC-8 knows: the ESC byte is dropped.
                return i + 1;
            }
            if (j >= b.Length)
            {
                return b.Length;
            }
            _ICharSet set = ForFinal(b[j], multibyte);
            if (toG1)
            {
                g1 = set;
            }
            else
            {
                g0 = set;
            }
            return j + 1;
        }

        private static _ICharSet ForFinal(byte f, bool multibyte)
        {
            if (multibyte)
            {
                return new UnmappedCharSet(3);
            }
            switch ((char)f)
            {
                case 'B': return new BasicLatinCharSet();
                case 'E': return new ANSELCharSet();
                case '3': return new ArabicBasicCharSet();
                case '4': return new ArabicExtendedCharSet();
                case 'N': return new CyrillicBasicCharSet();
                case 'Q': return new CyrillicExtendedCharSet();
                case 'S': return new GreekCharSet();
                case '2': return new HebrewCharSet();
                case 'b': return new SubscriptsCharSet();
                case 'p': return new SuperscriptsCharSet();
                case 'g': return new GreekSymbolsCharSet();
                default: return new UnmappedCharSet(1);
            }
        }

        /// <summary>
        /// A set with no table here (EACC, or an unknown final byte): its codes give U+FFFD.
        /// </summary>
        private class UnmappedCharSet : _ICharSet
        {
            private readonly int size;
            public UnmappedCharSet(int size) { this.size = size; }
            public int CharSize { get { return size; } }
            public bool Combining(string c) { return false; }
            public char Lookup(string c) { return '\0'; }
            public string Name { get { return "Unmapped"; } }
        }
    }
}
