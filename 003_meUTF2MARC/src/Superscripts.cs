/*
 * Maps Unicode superscript digits, parentheses, plus and minus to their ordinary ASCII forms, e.g.
 * '⁴' yields '4'.
 */
using System.Collections;

namespace meUTF2MARC {
    public class Superscripts : ICharSet {

        internal const int GValue = 112;
        private Hashtable hashChars = new Hashtable(128);

        public Superscripts() {

			hashChars.Add('⁽', '(');	//left parenthesis
			hashChars.Add('⁾', ')');	//right parenthesis
			hashChars.Add('⁺', '+');	//plus
			hashChars.Add('⁻', '-');	//minus
			hashChars.Add('⁰', '0');	//0-9
			// ¹, ² and ³ are keyed at their Latin-1 code points, unlike the other superscript
			// digits, so both ranges are needed.
			hashChars.Add('¹', '1');
			hashChars.Add('²', '2');
			hashChars.Add('³', '3');
			hashChars.Add('⁴', '4');
			hashChars.Add('⁵', '5');
			hashChars.Add('⁶', '6');
			hashChars.Add('⁷', '7');
			hashChars.Add('⁸', '8');
			hashChars.Add('⁹', '9');
      }

        /// <summary>
        /// Any character not in the table, including a plain '4', looks up as false with f set to
        /// NUL.
        /// </summary>
        public bool Character_Lookup(char c, out char f) {

            if (hashChars.ContainsKey(c)) {
                f = (char)hashChars[c];
                return true;
            }

            f = '\x0';
            return false;
        }
    }
}
