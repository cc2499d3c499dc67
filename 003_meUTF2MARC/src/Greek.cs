/*
 * Translates single Unicode Greek letters, a few punctuation marks and seven combining diacritics
 * into one-character ASCII codes. It does this through a table filled once in the constructor.
 * Callers then pass each input character to Character_Lookup, which only reads the table.
 */
using System.Collections;

namespace meUTF2MARC {
    public class Greek : ICharSet {

        internal const int GValue = 83;
        private Hashtable hashChars = new Hashtable(128);

        /// <summary>
        /// Hashtable.Add throws on a repeated key, so listing a character twice makes construction
        /// fail. Values must stay chars, because Character_Lookup casts them back to char.
        /// </summary>
        public Greek() {

            // Accents are keyed as separate combining marks, so a precomposed letter such as
            // U+03AC is not a key and looks up as false unless it is decomposed first.
            hashChars.Add('\u0300', '!');   // a combining accent
            hashChars.Add('\u0301', '\"');
            hashChars.Add('\u0308', '#');
            hashChars.Add('\u0342', '$');
            hashChars.Add('\u0313', '%');
            hashChars.Add('\u0314', '&');
            hashChars.Add('\u0345', '\'');

            hashChars.Add('«', '0');       //double quote open
            hashChars.Add('»', '1');       //double quote close
            hashChars.Add('“', '2');
            hashChars.Add('”', '3');
            hashChars.Add('\u02b9', '4');
            hashChars.Add('\u0375', '5');
            hashChars.Add('·', ';');       //center dot - used as middle dot
            // An ASCII ';' comes out as '?', while the middle dot above takes ';'.
            hashChars.Add(';', '?');

            // main uppercase Greek alphabet
            hashChars.Add('\u0391', 'A');
            hashChars.Add('\u0392', 'B');
            hashChars.Add('\u0393', 'D');
            hashChars.Add('\u0394', 'E');
            hashChars.Add('\u0395', 'F');
            hashChars.Add('\u03da', 'G');
            hashChars.Add('\u03dc', 'H');
            hashChars.Add('\u0396', 'I');
            hashChars.Add('\u0397', 'J');
            hashChars.Add('\u0398', 'K');
            hashChars.Add('\u0399', 'L');
            hashChars.Add('\u039a', 'M');
            hashChars.Add('\u039b', 'N');
            hashChars.Add('\u039c', 'O');
            hashChars.Add('\u039d', 'P');
            hashChars.Add('\u039e', 'Q');
            hashChars.Add('\u039f', 'R');
            hashChars.Add('\u03a0', 'S');
            hashChars.Add('\u03de', 'T');
            hashChars.Add('\u03a1', 'U');
            hashChars.Add('\u03a3', 'V');
            hashChars.Add('\u03a4', 'X');
            hashChars.Add('\u03a5', 'Y');
            hashChars.Add('\u03a6', 'Z');
            hashChars.Add('\u03a7', '[');
            hashChars.Add('\u03a8', '\\');
            hashChars.Add('\u03a9', ']');
            hashChars.Add('\u03e0', '^');

            // main lowercase Greek alphabet
            hashChars.Add('\u03b1', 'a');
            hashChars.Add('\u03b2', 'b');
            hashChars.Add('\u03d0', 'c');
            hashChars.Add('\u03b3', 'd');
            hashChars.Add('\u03b4', 'e');
            hashChars.Add('\u03b5', 'f');
            hashChars.Add('\u03db', 'g');
            hashChars.Add('\u03dd', 'h');
            hashChars.Add('\u03b6', 'i');
            hashChars.Add('\u03b7', 'j');
            hashChars.Add('\u03b8', 'k');
            hashChars.Add('\u03b9', 'l');
            hashChars.Add('\u03ba', 'm');
            hashChars.Add('\u03bb', 'n');
            hashChars.Add('\u03bc', 'o');
            hashChars.Add('\u03bd', 'p');
            hashChars.Add('\u03be', 'q');
            hashChars.Add('\u03bf', 'r');
            hashChars.Add('\u03c0', 's');
            hashChars.Add('\u03df', 't');
            hashChars.Add('\u03c1', 'u');
            hashChars.Add('\u03c3', 'v');
            hashChars.Add('\u03c2', 'w');
            hashChars.Add('\u03c4', 'x');
            hashChars.Add('\u03c5', 'y');
            hashChars.Add('\u03c6', 'z');
            hashChars.Add('\u03c7', '{');
            hashChars.Add('\u03c8', '|');
            hashChars.Add('\u03c9', '}');
            hashChars.Add('\u03e1', '~');
        }

        /// <summary>
        /// On a miss, f is set to NUL and false is returned, so callers must test the result;
        /// unlike Latin, ASCII input gets no pass-through here.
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
