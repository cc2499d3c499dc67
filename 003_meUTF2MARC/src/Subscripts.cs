/*
 * Maps Unicode subscript digits, parentheses, plus and minus to their ordinary ASCII forms, e.g.
 * '₂' yields '2'.
 */
using System.Collections;

namespace meUTF2MARC {
    public class Subscripts : ICharSet {

        internal const int GValue = 98;
        private Hashtable hashChars = new Hashtable(128);

        public Subscripts() {

			hashChars.Add('₍', '(');	//left parenthesis
			hashChars.Add('₎', ')');	//right parenthesis
			hashChars.Add('₊', '+');	//plus
			hashChars.Add('₋', '-');	//minus
			hashChars.Add('₀', '0');	//0-9
			hashChars.Add('₁', '1');
			hashChars.Add('₂', '2');
			hashChars.Add('₃', '3');
			hashChars.Add('₄', '4');
			hashChars.Add('₅', '5');
			hashChars.Add('₆', '6');
			hashChars.Add('₇', '7');
			hashChars.Add('₈', '8');
			hashChars.Add('₉', '9');
        }

        /// <summary>
        /// Any character not in the table, including a plain '2', looks up as false with f set to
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
