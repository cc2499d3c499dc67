/*
 * Converts text in both directions between Ukrainian Cyrillic and a Latin romanization. The
 * romanization writes some sounds as digraphs such as sh or kh, and others as letter pairs
 * bracketed by the combining double-ligature halves U+FE20 and U+FE21. Both public methods split
 * the input on '\n' and bring each line to NFC. They then run a fixed chain of String.Replace
 * calls on the line and append Environment.NewLine after it. The methods share no state, so calls
 * need no particular order.
 */
using System;
using System.Text;

namespace teltaRia
{
     /// <summary>
     /// Stateless, since both methods work only on their argument and locals, so one instance can
     /// serve any number of calls.
     /// </summary>
     public class clsUkrainian
     {
        /// <summary>
        /// Turns romanized text into Cyrillic. Each Replace rewrites the whole line before the next
        /// one runs, so a longer sequence must be replaced before any shorter sequence it contains.
        /// The chain therefore goes from ligature pairs to sh and shch, then ts, ch and kh, and
        /// single letters last. A null argument throws at Split.
        /// </summary>
        public string Transliterated2Ukrainian(string record)
        {
            // Splitting on '\n' alone keeps any '\r' from CRLF input at the end of each line, and
            // an empty string yields one empty line, so empty input returns just
            // Environment.NewLine.
            string[] records = record.Split('\n');
            string thisrecord = ""; string outrecord = "";
            foreach (string thisrecord0 in records)
            {
                // The foreach variable cannot be assigned, so the line is copied into a local that
                // the replacements can rewrite.
                thisrecord = thisrecord0;
                if (! thisrecord.IsNormalized(NormalizationForm.FormC))
                {
                    thisrecord = thisrecord.Normalize(NormalizationForm.FormC);
                }
                // Character replacements
                // UPPERCASE
                thisrecord = thisrecord.Replace("Z︠H︡", "Ж");
                // The mixed-case spelling, with a capital first and the rest lower as in title
                // case, also gives the capital Cyrillic letter.
                thisrecord = thisrecord.Replace("Z︠h︡", "Ж");
                thisrecord = thisrecord.Replace("z︠h︡", "ж");
                thisrecord = thisrecord.Replace("Y", "И");
                thisrecord = thisrecord.Replace("y", "и");
                thisrecord = thisrecord.Replace("Ĭ", "Й");
                thisrecord = thisrecord.Replace("Ï", "Ї");
                thisrecord = thisrecord.Replace("I︠E︡", "Є");
                thisrecord = thisrecord.Replace("I︠e︡", "Є");
                thisrecord = thisrecord.Replace("I︠O︡", "Ё");
                thisrecord = thisrecord.Replace("I︠o︡", "Ё");
                thisrecord = thisrecord.Replace("I︠U︡", "Ю");
                thisrecord = thisrecord.Replace("I︠u︡", "Ю");
                thisrecord = thisrecord.Replace("I︠A︡", "Я");
                thisrecord = thisrecord.Replace("I︠a︡", "Я");
                thisrecord = thisrecord.Replace("I", "І");
                // lowercase
                thisrecord = thisrecord.Replace("ĭ", "й");
                thisrecord = thisrecord.Replace("ï", "ї");
                thisrecord = thisrecord.Replace("i︠e︡", "є");
                thisrecord = thisrecord.Replace("i︠o︡", "ё");
                thisrecord = thisrecord.Replace("i︠u︡", "ю");
                thisrecord = thisrecord.Replace("i︠a︡", "я");
                // Same rule as for the capital: the lowercase pairs are consumed first, so only a
                // lone i becomes і.
                thisrecord = thisrecord.Replace("i", "і");
                // "sound to letter" switch
                // UPPERCASE
                thisrecord = thisrecord.Replace("SHCH", "Щ");
                thisrecord = thisrecord.Replace("Shch", "Щ");
                thisrecord = thisrecord.Replace("SH", "Ш");
                thisrecord = thisrecord.Replace("Sh", "Ш");
                // lowercase
                thisrecord = thisrecord.Replace("shch", "щ");
                thisrecord = thisrecord.Replace("sh", "ш");
                // UPPERCASE
                thisrecord = thisrecord.Replace("T︠S︡", "Ц");
                thisrecord = thisrecord.Replace("T︠s︡", "Ц");
                // lowercase
                thisrecord = thisrecord.Replace("t︠s︡", "ц");
                // UPPERCASE
                thisrecord = thisrecord.Replace("U", "У");
                // CH and Ch are replaced before the lone H, which would otherwise turn the h into
                // Г and leave C unconverted.
                thisrecord = thisrecord.Replace("CH", "Ч");
                thisrecord = thisrecord.Replace("Ch", "Ч");
                // lowercase
                thisrecord = thisrecord.Replace("u", "у");
                thisrecord = thisrecord.Replace("ch", "ч");
                thisrecord = thisrecord.Replace("T", "Т");
                thisrecord = thisrecord.Replace("t", "т");
                // UPPERCASE
                thisrecord = thisrecord.Replace("A", "А");
                thisrecord = thisrecord.Replace("B", "Б");
                thisrecord = thisrecord.Replace("V", "В");
                // KH and Kh go before both H and K. If H went first, Kh would become KГ and then
                // КГ.
                thisrecord = thisrecord.Replace("KH", "Х");
                thisrecord = thisrecord.Replace("Kh", "Х");
                // H maps to Г and G to Ґ. By this point every digraph containing h has been
                // consumed, so any remaining H is a plain letter.
                thisrecord = thisrecord.Replace("H", "Г");
                thisrecord = thisrecord.Replace("G", "Ґ");
                thisrecord = thisrecord.Replace("D", "Д");
                thisrecord = thisrecord.Replace("E", "Е");
                thisrecord = thisrecord.Replace("Z", "З");
                thisrecord = thisrecord.Replace("S", "С");
                thisrecord = thisrecord.Replace("K", "К");
                thisrecord = thisrecord.Replace("L", "Л");
                thisrecord = thisrecord.Replace("M", "М");
                thisrecord = thisrecord.Replace("N", "Н");
                thisrecord = thisrecord.Replace("O", "О");
                thisrecord = thisrecord.Replace("P", "П");
                thisrecord = thisrecord.Replace("R", "Р");
                thisrecord = thisrecord.Replace("F", "Ф");
                // lowercase
                thisrecord = thisrecord.Replace("a", "а");
                thisrecord = thisrecord.Replace("b", "б");
                thisrecord = thisrecord.Replace("v", "в");
                thisrecord = thisrecord.Replace("kh", "х");
                thisrecord = thisrecord.Replace("h", "г");
                thisrecord = thisrecord.Replace("g", "ґ");
                thisrecord = thisrecord.Replace("d", "д");
                thisrecord = thisrecord.Replace("e", "е");
                thisrecord = thisrecord.Replace("z", "з");
                thisrecord = thisrecord.Replace("s", "с");
                thisrecord = thisrecord.Replace("k", "к");
                thisrecord = thisrecord.Replace("l", "л");
                thisrecord = thisrecord.Replace("m", "м");
                thisrecord = thisrecord.Replace("n", "н");
                thisrecord = thisrecord.Replace("o", "о");
                thisrecord = thisrecord.Replace("p", "п");
                thisrecord = thisrecord.Replace("r", "р");
                thisrecord = thisrecord.Replace("f", "ф");
                // Strips ligature halves that no pattern consumed. For example, i︠E︡ matches
                // neither the lowercase nor the capital pair, so its letters convert separately
                // and it ends as іЕ.
                thisrecord = thisrecord.Replace("︠", "");
                thisrecord = thisrecord.Replace("︡", "");
                // The modifier prime always becomes lowercase ь, because the reverse method writes
                // both ь and Ь as the same prime.
                thisrecord = thisrecord.Replace("ʹ", "ь");
                // Environment.NewLine is added after every line, including the last, so the result
                // always ends with a newline even when the input did not.
                outrecord = outrecord + thisrecord + Environment.NewLine;
            }
            return outrecord;
        }
        /// <summary>
        /// Turns Cyrillic into romanized text. Every pattern is a single Cyrillic code point and
        /// every replacement is Latin, so no replacement creates text that a later pattern could
        /// match, and the order of these lines does not change the result. Characters with no
        /// entry, such as digits, punctuation or ы, pass through unchanged. A null argument throws
        /// at Split.
        /// </summary>
        public string Ukrainian2Transliterated(string record)
        {
            string[] records = record.Split('\n');
            string thisrecord = ""; string outrecord = "";
            foreach (string thisrecord0 in records)
            {
                thisrecord = thisrecord0;
                if (!thisrecord.IsNormalized(NormalizationForm.FormC))
                {
                    thisrecord = thisrecord.Normalize(NormalizationForm.FormC);
                }
                // Delete the BOM and zero-width space:
                thisrecord = thisrecord.TrimStart(new char[] { '\uFEFF', '\u200B' });
                // Normalization
                thisrecord = thisrecord.Replace("ь", "ʹ");
                thisrecord = thisrecord.Replace("Ь", "ʹ");
                // CAPITALIZED
                thisrecord = thisrecord.Replace("А", "A");
                thisrecord = thisrecord.Replace("Б", "B");
                thisrecord = thisrecord.Replace("В", "V");
                thisrecord = thisrecord.Replace("Г", "H");
                thisrecord = thisrecord.Replace("Ґ", "G");
                thisrecord = thisrecord.Replace("Д", "D");
                thisrecord = thisrecord.Replace("Е", "E");
                // Є, Ж, Ё, Ю and Я expand to two capitals joined by ligature halves. The reverse
                // method matches those exact forms, so all five come back on a round trip.
                thisrecord = thisrecord.Replace("Є", "I︠E︡");
                thisrecord = thisrecord.Replace("Ж", "Z︠H︡");
                thisrecord = thisrecord.Replace("З", "Z");
                thisrecord = thisrecord.Replace("И", "Y");
                thisrecord = thisrecord.Replace("І", "I");
                thisrecord = thisrecord.Replace("Й", "Ĭ");
                thisrecord = thisrecord.Replace("Ї", "Ï");
                thisrecord = thisrecord.Replace("Ё", "I︠O︡");
                thisrecord = thisrecord.Replace("Ю", "I︠U︡");
                thisrecord = thisrecord.Replace("Я", "I︠A︡");
                // lowercase
                thisrecord = thisrecord.Replace("а", "a");
                thisrecord = thisrecord.Replace("б", "b");
                thisrecord = thisrecord.Replace("в", "v");
                thisrecord = thisrecord.Replace("г", "h");
                thisrecord = thisrecord.Replace("ґ", "g");
                thisrecord = thisrecord.Replace("д", "d");
                thisrecord = thisrecord.Replace("е", "e");
                thisrecord = thisrecord.Replace("є", "i︠e︡");
                thisrecord = thisrecord.Replace("ж", "z︠h︡");
                thisrecord = thisrecord.Replace("з", "z");
                thisrecord = thisrecord.Replace("и", "y");
                thisrecord = thisrecord.Replace("і", "i");
                thisrecord = thisrecord.Replace("й", "ĭ");
                thisrecord = thisrecord.Replace("ї", "ï");
                thisrecord = thisrecord.Replace("ё", "i︠o︡");
                thisrecord = thisrecord.Replace("ю", "i︠u︡");
                thisrecord = thisrecord.Replace("я", "i︠a︡");
                // "letter to sound" switch
                // Uppercase
                thisrecord = thisrecord.Replace("Х", "Kh");
                thisrecord = thisrecord.Replace("К", "K");
                thisrecord = thisrecord.Replace("Л", "L");
                thisrecord = thisrecord.Replace("М", "M");
                thisrecord = thisrecord.Replace("Н", "N");
                thisrecord = thisrecord.Replace("О", "O");
                thisrecord = thisrecord.Replace("П", "P");
                thisrecord = thisrecord.Replace("Р", "R");
                thisrecord = thisrecord.Replace("Щ", "Shch");
                thisrecord = thisrecord.Replace("Ш", "Sh");
                thisrecord = thisrecord.Replace("С", "S");
                thisrecord = thisrecord.Replace("Ц", "T︠S︡");
                thisrecord = thisrecord.Replace("Т", "T");
                thisrecord = thisrecord.Replace("У", "U");
                thisrecord = thisrecord.Replace("Ф", "F");
                thisrecord = thisrecord.Replace("Ч", "Ch");
                // lowercase
                thisrecord = thisrecord.Replace("х", "kh");
                thisrecord = thisrecord.Replace("к", "k");
                thisrecord = thisrecord.Replace("л", "l");
                thisrecord = thisrecord.Replace("м", "m");
                thisrecord = thisrecord.Replace("н", "n");
                thisrecord = thisrecord.Replace("о", "o");
                thisrecord = thisrecord.Replace("п", "p");
                thisrecord = thisrecord.Replace("р", "r");
                thisrecord = thisrecord.Replace("щ", "shch");
                thisrecord = thisrecord.Replace("ш", "sh");
                thisrecord = thisrecord.Replace("с", "s");
                thisrecord = thisrecord.Replace("ц", "t︠s︡");
                thisrecord = thisrecord.Replace("т", "t");
                thisrecord = thisrecord.Replace("у", "u");
                thisrecord = thisrecord.Replace("ф", "f");
                thisrecord = thisrecord.Replace("ч", "ch");
                // Each line is followed by Environment.NewLine, so the output ends with a newline
                // even when the input did not.
                outrecord = outrecord + thisrecord + Environment.NewLine;
            }
            return outrecord;
        }
    }
}
