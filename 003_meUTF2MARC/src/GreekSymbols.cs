/*
 * Maps three lowercase Greek letters to bracketed names through a string-valued table. On a miss,
 * Character_Lookup returns false with a one-character NUL string.
 */
using System.Collections;

namespace meUTF2MARC {
    public class GreekSymbols {

        internal const int GValue = 103;
        private Hashtable hashChars = new Hashtable(128);

        public GreekSymbols() {

            hashChars.Add('α', "[alpha]");
            hashChars.Add('β', "[beta]");
            hashChars.Add('γ', "[gamma]");
        }

        public bool Character_Lookup(char c, out string f) {

            if (hashChars.ContainsKey(c)) {
                f = (string)hashChars[c];
                return true;
            }

            f = "\x0";
            return false;
        }
    }
}
