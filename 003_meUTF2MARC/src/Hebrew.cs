/*
 * Converts Hebrew letters, vowel points and punctuation, plus a set of ASCII digits and symbols,
 * into single ASCII code characters. It does this through a fixed table built in the constructor.
 * Character_Lookup returns the mapped character or false, and callers use it once per input
 * character after construction.
 */
using System.Collections;

namespace meUTF2MARC {
    public class Hebrew : ICharSet {

        internal const int GValue = 50;
        private Hashtable hashChars = new Hashtable(128);

        public Hebrew() {

            // ASCII punctuation and digits map to themselves, but the ASCII quote, apostrophe and
            // hyphen are not keys. They look up as false, and their codes come only from the
            // Hebrew marks ״, ׳ and ־.
            hashChars.Add('!', '!');
            hashChars.Add('״', '"');
            hashChars.Add('#', '#');
            hashChars.Add('$', '$');
            hashChars.Add('%', '%');
            hashChars.Add('&', '&');
            hashChars.Add('׳', '\'');
            hashChars.Add('(', '(');
            hashChars.Add(')', ')');
            hashChars.Add('*', '*');
            hashChars.Add('+', '+');
            hashChars.Add(',', ',');
            hashChars.Add('־', '-');
            hashChars.Add('.', '.');
            hashChars.Add('/', '/');
            hashChars.Add('0', '0');
            hashChars.Add('1', '1');
            hashChars.Add('2', '2');
            hashChars.Add('3', '3');
            hashChars.Add('4', '4');
            hashChars.Add('5', '5');
            hashChars.Add('6', '6');
            hashChars.Add('7', '7');
            hashChars.Add('8', '8');
            hashChars.Add('9', '9');
            hashChars.Add(':', ':');
            hashChars.Add(';', ';');
            hashChars.Add('<', '<');
            hashChars.Add('=', '=');
            hashChars.Add('>', '>');
            hashChars.Add('?', '?');
            
            // Vowel points and the other marks are keyed as combining code points and take the
            // consecutive codes '@' to 'N' in the order listed.
            hashChars.Add('ַ', '@');  //fathah
            hashChars.Add('ָ', 'A');  //kamats (qamets)
            hashChars.Add('ֶ', 'B');  //segol
            hashChars.Add('ֵ', 'C');  //tsere
            hashChars.Add('ִ', 'D');  //hirik
            hashChars.Add('ֹ', 'E');  //holam
            hashChars.Add('ֻ', 'F');  //kobots (qubuts)
            hashChars.Add('ְ', 'G');  //sheva
            hashChars.Add('ֲ', 'H');  //hataf patah
            hashChars.Add('ֳ', 'I');  //hataf kamats (qamets)
            hashChars.Add('ֱ', 'J');  //hataf segol
            hashChars.Add('ּ', 'K');  //dagesh
            hashChars.Add('ֿ', 'L');  //rafah
            hashChars.Add('ׁ', 'M');  //shin dot
            hashChars.Add('ﬞ', 'N');  //varika

            hashChars.Add('[', '[');
            hashChars.Add(']', ']');
            // Letters take the consecutive codes '`' to 'z' in alphabetical order, with each final
            // form placed just before its regular form, e.g. ך gives 'j' and כ gives 'k'.
            hashChars.Add('א', '`');
            hashChars.Add('ב', 'a');
            hashChars.Add('ג', 'b');
            hashChars.Add('ד', 'c');
            hashChars.Add('ה', 'd');
            hashChars.Add('ו', 'e');
            hashChars.Add('ז', 'f');
            hashChars.Add('ח', 'g');
            hashChars.Add('ט', 'h');
            hashChars.Add('י', 'i');
            hashChars.Add('ך', 'j');
            hashChars.Add('כ', 'k');
            hashChars.Add('ל', 'l');
            hashChars.Add('ם', 'm');
            hashChars.Add('מ', 'n');
            hashChars.Add('ן', 'o');
            hashChars.Add('נ', 'p');
            hashChars.Add('ס', 'q');
            hashChars.Add('ע', 'r');
            hashChars.Add('ף', 's');
            hashChars.Add('פ', 't');
            hashChars.Add('ץ', 'u');
            hashChars.Add('צ', 'v');
            hashChars.Add('ק', 'w');
            hashChars.Add('ר', 'x');
            hashChars.Add('ש', 'y');
            hashChars.Add('ת', 'z');
            hashChars.Add('װ', '{');
            hashChars.Add('ױ', '|');
            hashChars.Add('ײ', '}');
        }

        /// <summary>
        /// A miss sets f to NUL and returns false. Hashtable.Add in the constructor throws on a
        /// repeated key, so each key may appear only once.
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
