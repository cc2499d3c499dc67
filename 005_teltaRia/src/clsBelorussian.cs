/*
 * Converts Belarusian text between Cyrillic and a Latin transliteration that uses combining
 * ligature half marks to tie letter pairs together. Both methods split the record on line feeds,
 * recompose each line to Unicode Form C, rewrite it with a fixed sequence of String.Replace calls,
 * and join the lines with the platform newline. Each call rewrites the whole line, so the order of
 * the calls carries the rules: in the Latin-to-Cyrillic direction, longer sequences must be
 * replaced before the letters inside them. The two methods share no state and can be called in any
 * order.
 */
using System;
using System.Text;

namespace teltaRia
{
    public class clsBelorussian
    {
        /// <summary>
        /// Turns a transliterated record into Cyrillic. A null record throws when Split is called;
        /// an empty one returns a single newline, since every split piece, the last included, gets
        /// Environment.NewLine appended.
        /// </summary>
        public string Transliterated2Belorussian(string record)
        {
            // Splitting on line feed only leaves a carriage return from CRLF input at the end of
            // its line, where no replacement touches it.
            string[] strarry = record.Split("\n".ToCharArray());
            string strResultLine = "";
            string strResult = "";
            foreach (string strLine in strarry)
            {
                strResultLine = strLine;

                // Recomposition lets single-code-point patterns such as "Ĭ" or "ŭ" match when the
                // input spells them as a base letter plus a combining breve; the IsNormalized
                // check skips the work for lines already in that form.
                if (!strResultLine.IsNormalized(System.Text.NormalizationForm.FormC))
                    strResultLine = strResultLine.Normalize(System.Text.NormalizationForm.FormC);
                // The ligature spellings of zh come before the bare "Z" and "z" rules; if "Z" ran
                // first, "Z︠H︡" would become "З︠H︡" and no longer match.
                strResultLine = strResultLine.Replace("Z︠H︡", "Ж");
                strResultLine = strResultLine.Replace("Z︠h︡", "Ж");
                strResultLine = strResultLine.Replace("Z", "З");
                strResultLine = strResultLine.Replace("z︠h︡", "ж");
                strResultLine = strResultLine.Replace("z", "з");
                strResultLine = strResultLine.Replace("Ĭ", "Й");
                strResultLine = strResultLine.Replace("I︠O︡", "Ё");
                strResultLine = strResultLine.Replace("I︠o︡", "Ё");
                strResultLine = strResultLine.Replace("I︠U︡", "Ю");
                strResultLine = strResultLine.Replace("I︠u︡", "Ю");
                strResultLine = strResultLine.Replace("I︠A︡", "Я");
                strResultLine = strResultLine.Replace("I︠a︡", "Я");
                // Bare "I" is mapped only after every I-with-ligature sequence above, so "I︠U︡"
                // becomes "Ю" rather than "І" followed by a separate U.
                strResultLine = strResultLine.Replace("I", "І");
                strResultLine = strResultLine.Replace("ĭ", "й");
                strResultLine = strResultLine.Replace("i︠o︡", "ё");
                strResultLine = strResultLine.Replace("i︠u︡", "ю");
                strResultLine = strResultLine.Replace("i︠a︡", "я");
                // Shch is written as two Cyrillic letters, and it, like Sh, must be consumed
                // before the single S and h rules further down; for example "Shchuka" becomes
                // "Шчuka" here, then the u, k and a rules give "Шчука".
                strResultLine = strResultLine.Replace("SHCH", "Шч");
                strResultLine = strResultLine.Replace("Shch", "Шч");
                strResultLine = strResultLine.Replace("SH", "Ш");
                strResultLine = strResultLine.Replace("Sh", "Ш");
                strResultLine = strResultLine.Replace("shch", "шч");
                strResultLine = strResultLine.Replace("sh", "ш");
                // Ts and ts are matched only without ligature marks, and here before the single T,
                // S, t and s rules below.
                strResultLine = strResultLine.Replace("TS", "Ц");
                strResultLine = strResultLine.Replace("Ts", "Ц");
                strResultLine = strResultLine.Replace("ts", "ц");
                strResultLine = strResultLine.Replace("Ŭ", "Ў");
                strResultLine = strResultLine.Replace("U", "У");
                strResultLine = strResultLine.Replace("ŭ", "ў");
                strResultLine = strResultLine.Replace("u", "у");
                strResultLine = strResultLine.Replace("F", "Ф");
                strResultLine = strResultLine.Replace("f", "ф");
                strResultLine = strResultLine.Replace("CH", "Ч");
                strResultLine = strResultLine.Replace("Ch", "Ч");
                strResultLine = strResultLine.Replace("ch", "ч");
                strResultLine = strResultLine.Replace("Y", "Ы");
                strResultLine = strResultLine.Replace("y", "ы");
                // The combining half marks are dropped only after every rule that needs them in
                // its pattern, so any marks still left around other letters disappear and those
                // letters fall to the single-letter rules below.
                strResultLine = strResultLine.Replace("︠", "");
                strResultLine = strResultLine.Replace("︡", "");
                // Both the ASCII apostrophe and the modifier prime map to the soft sign.
                strResultLine = strResultLine.Replace("'", "ь");
                strResultLine = strResultLine.Replace("ʹ", "ь");
                // Kh comes before the bare K and h rules; otherwise "Kh" would end as "Кг", since
                // h maps to "Г" below before K is handled.
                strResultLine = strResultLine.Replace("KH", "Х");
                strResultLine = strResultLine.Replace("Kh", "Х");
                strResultLine = strResultLine.Replace("kh", "х");
                strResultLine = strResultLine.Replace("A", "А");
                strResultLine = strResultLine.Replace("a", "а");
                strResultLine = strResultLine.Replace("B", "Б");
                strResultLine = strResultLine.Replace("b", "б");
                strResultLine = strResultLine.Replace("V", "В");
                strResultLine = strResultLine.Replace("v", "в");
                // In this scheme H gives "Г" and G gives "Ґ".
                strResultLine = strResultLine.Replace("H", "Г");
                strResultLine = strResultLine.Replace("h", "г");
                strResultLine = strResultLine.Replace("G", "Ґ");
                strResultLine = strResultLine.Replace("g", "ґ");
                strResultLine = strResultLine.Replace("D", "Д");
                strResultLine = strResultLine.Replace("d", "д");
                // After recomposition E with dot above is a distinct code point, so it maps to "Э"
                // regardless of its place relative to plain E.
                strResultLine = strResultLine.Replace("Ė", "Э");
                strResultLine = strResultLine.Replace("E", "Е");
                strResultLine = strResultLine.Replace("ė", "э");
                strResultLine = strResultLine.Replace("e", "е");
                strResultLine = strResultLine.Replace("S", "С");
                strResultLine = strResultLine.Replace("s", "с");
                strResultLine = strResultLine.Replace("T", "Т");
                strResultLine = strResultLine.Replace("t", "т");
                strResultLine = strResultLine.Replace("K", "К");
                strResultLine = strResultLine.Replace("k", "к");
                strResultLine = strResultLine.Replace("L", "Л");
                strResultLine = strResultLine.Replace("l", "л");
                strResultLine = strResultLine.Replace("M", "М");
                strResultLine = strResultLine.Replace("m", "м");
                strResultLine = strResultLine.Replace("N", "Н");
                strResultLine = strResultLine.Replace("n", "н");
                strResultLine = strResultLine.Replace("O", "О");
                strResultLine = strResultLine.Replace("o", "о");
                strResultLine = strResultLine.Replace("P", "П");
                strResultLine = strResultLine.Replace("p", "п");
                strResultLine = strResultLine.Replace("R", "Р");
                strResultLine = strResultLine.Replace("r", "р");
                strResult = strResult + strResultLine + Environment.NewLine;
            }
            return strResult;
        }

        /// <summary>
        /// Turns Cyrillic text into the Latin transliteration. Every replacement emits Latin
        /// letters, marks or primes and never Cyrillic, so later rules cannot rewrite earlier
        /// output and the order matters much less than in the other direction.
        /// </summary>
        public string Belorussian2Transliterated(string record)
        {
        string[] strarry = record.Split("\n".ToCharArray());
        string strResultLine = "";
        string strResult = "";
        foreach (string strLine in strarry)
        {
            strResultLine = strLine;
            if (!strResultLine.IsNormalized(System.Text.NormalizationForm.FormC))
                strResultLine = strResultLine.Normalize(System.Text.NormalizationForm.FormC);
            // Each line, not only the first, loses a leading byte-order mark or zero-width space
            // before mapping.
            strResultLine = strResultLine.TrimStart('\uFEFF', '\u200B');
            strResultLine = strResultLine.Replace("Ё", "Ë");
            strResultLine = strResultLine.Replace("ё", "ë");
            // Soft and hard signs map to primes with no case distinction, so Ь and ь give the same
            // output.
            strResultLine = strResultLine.Replace("ь", "ʹ");
            strResultLine = strResultLine.Replace("Ь", "ʹ");
            strResultLine = strResultLine.Replace("ъ", "ʺ");
            strResultLine = strResultLine.Replace("Ъ", "ʺ");
            strResultLine = strResultLine.Replace("А", "A");
            strResultLine = strResultLine.Replace("а", "a");
            strResultLine = strResultLine.Replace("Б", "B");
            strResultLine = strResultLine.Replace("б", "b");
            strResultLine = strResultLine.Replace("В", "V");
            strResultLine = strResultLine.Replace("в", "v");
            strResultLine = strResultLine.Replace("Г", "G");
            strResultLine = strResultLine.Replace("г", "g");
            strResultLine = strResultLine.Replace("Д", "D");
            strResultLine = strResultLine.Replace("д", "d");
            // Э, Ѧ, Ѣ, Ѳ and Ѵ are given dotted, ogonek or ligature Latin forms so they stay apart
            // from the plain E, I, F and Y forms.
            strResultLine = strResultLine.Replace("Э", "Ė");
            strResultLine = strResultLine.Replace("Ѧ", "Ę");
            strResultLine = strResultLine.Replace("Е", "E");
            strResultLine = strResultLine.Replace("э", "ė");
            strResultLine = strResultLine.Replace("ѧ", "ę");
            strResultLine = strResultLine.Replace("е", "e");
            // Ж and Х produce plain digraphs "Zh" and "Kh" with no ligature marks, unlike Ц below.
            strResultLine = strResultLine.Replace("Ж", "Zh");
            strResultLine = strResultLine.Replace("З", "Z");
            strResultLine = strResultLine.Replace("ж", "zh");
            strResultLine = strResultLine.Replace("з", "z");
            // І takes "Ī" with a macron, which keeps it apart from И, which takes plain "I".
            strResultLine = strResultLine.Replace("І", "Ī");
            strResultLine = strResultLine.Replace("Й", "Ĭ");
            // Ѣ, Ю and Я produce I-based ligature sequences; their output is Latin, so the later И
            // rule cannot touch them.
            strResultLine = strResultLine.Replace("Ѣ", "I︠E︡");
            strResultLine = strResultLine.Replace("Ю", "I︠U︡");
            strResultLine = strResultLine.Replace("Я", "I︠A︡");
            strResultLine = strResultLine.Replace("И", "I");
            strResultLine = strResultLine.Replace("і", "ī");
            strResultLine = strResultLine.Replace("й", "ĭ");
            strResultLine = strResultLine.Replace("ѣ", "i︠e︡");
            strResultLine = strResultLine.Replace("ю", "i︠u︡");
            strResultLine = strResultLine.Replace("я", "i︠a︡");
            strResultLine = strResultLine.Replace("и", "i");
            strResultLine = strResultLine.Replace("Х", "Kh");
            strResultLine = strResultLine.Replace("К", "K");
            strResultLine = strResultLine.Replace("х", "kh");
            strResultLine = strResultLine.Replace("к", "k");
            strResultLine = strResultLine.Replace("Л", "L");
            strResultLine = strResultLine.Replace("л", "l");
            strResultLine = strResultLine.Replace("М", "M");
            strResultLine = strResultLine.Replace("м", "m");
            strResultLine = strResultLine.Replace("Н", "N");
            strResultLine = strResultLine.Replace("н", "n");
            strResultLine = strResultLine.Replace("О", "O");
            strResultLine = strResultLine.Replace("о", "o");
            strResultLine = strResultLine.Replace("П", "P");
            strResultLine = strResultLine.Replace("п", "p");
            strResultLine = strResultLine.Replace("Р", "R");
            strResultLine = strResultLine.Replace("р", "r");
            strResultLine = strResultLine.Replace("Щ", "Shch");
            strResultLine = strResultLine.Replace("Ш", "Sh");
            strResultLine = strResultLine.Replace("С", "S");
            strResultLine = strResultLine.Replace("щ", "shch");
            strResultLine = strResultLine.Replace("ш", "sh");
            strResultLine = strResultLine.Replace("с", "s");
            // Ц is the one digraph in this direction written with the ligature half marks.
            strResultLine = strResultLine.Replace("Ц", "T︠S︡");
            strResultLine = strResultLine.Replace("Т", "T");
            strResultLine = strResultLine.Replace("ц", "t︠s︡");
            strResultLine = strResultLine.Replace("т", "t");
            strResultLine = strResultLine.Replace("У", "U");
            strResultLine = strResultLine.Replace("у", "u");
            strResultLine = strResultLine.Replace("Ѳ", "Ḟ");
            strResultLine = strResultLine.Replace("Ф", "F");
            strResultLine = strResultLine.Replace("ѳ", "ḟ");
            strResultLine = strResultLine.Replace("ф", "f");
            strResultLine = strResultLine.Replace("Ч", "Ch");
            strResultLine = strResultLine.Replace("ч", "ch");
            strResultLine = strResultLine.Replace("Ѵ", "Ẏ");
            strResultLine = strResultLine.Replace("Ы", "Y");
            strResultLine = strResultLine.Replace("ѵ", "ẏ");
            strResultLine = strResultLine.Replace("ы", "y");
        // The platform newline is appended to each line, the last one too, so the output always
        // ends with a newline.
        strResult = strResult + strResultLine + Environment.NewLine;
            }
            return strResult;
        }
    }
}
