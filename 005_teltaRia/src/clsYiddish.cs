/*
 * Turns a Latin transliteration of Yiddish into Hebrew script, one line at a time. The single
 * method splits on '\n' and brings each line to NFC. It then runs an ordered chain of plain
 * replacements and regular expressions: the alef and ayin marks and punctuation first, then vowels
 * and diphthongs, then consonants. Each converted line is followed by Environment.NewLine, and the
 * class holds no state.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace teltaRia
{
    /// <summary>
    /// Stateless, so one instance can convert any number of strings in any order.
    /// </summary>
    public class clsYiddish
    {
        // To use with Hebrew and Yiddish.
        // Converts a transliteration
        // to Hebrew characters.
        public string Transliterated2Yiddish(string record)
        {
            // Only '\n' separates lines, so a '\r' from CRLF input stays at the end of each line.
            string[] records = record.Split('\n');
            string thisrecord = ""; string outrecord = "";
            foreach (string thisrecord0 in records)
            {
                thisrecord = thisrecord0;
                if (!thisrecord.IsNormalized(NormalizationForm.FormC))
                {
                    // NFC composes letters with a dot below, such as Ḥ, Ṭ, Ḳ and Ṿ, into the
                    // single precomposed code points that the later patterns use.
                    thisrecord = thisrecord.Normalize(NormalizationForm.FormC);
                }
                // Character replacements
                thisrecord = thisrecord.Replace("ʼ", "א");
                thisrecord = thisrecord.Replace("ʻ", "ע");
                // The pattern takes a hyphen plus the word characters after it, up to a word
                // boundary, and writes one maqaf in place of the whole match; e.g. x-y becomes x־.
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"\-\w*\b", "־");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"\w*-\b", "־");
                // The ASCII apostrophe and double quote become the Hebrew geresh and gershayim.
                thisrecord = thisrecord.Replace("'", "׳");
                thisrecord = thisrecord.Replace("\"", "״");
                // For the Yiddish, preprocess to reflect the various ways that Alef and Ayen are written in different environments.
                // Doing this does not simply transfer diacritics:
                thisrecord = thisrecord.Replace("ay", "ײ");
                // Because \w* is greedy and has to end on a word boundary, each match runs from
                // the letter to the end of its word. Regex.Replace then swaps the whole match for
                // a single א; several letters below use this same form.
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"A\w*\b", "א");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"a\w*\b", "א");
                thisrecord = thisrecord.Replace("A", "");
                thisrecord = thisrecord.Replace("a", "");
                // ey becomes ײ before the E and e rules, for the same reason as ay.
                thisrecord = thisrecord.Replace("ey", "ײ");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"E\w*\b", "ע");
                // Every remaining lowercase e becomes ע one for one.
                thisrecord = thisrecord.Replace("e", "ע");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"I\w*\b", "י");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"i\w*\b", "י");
                thisrecord = thisrecord.Replace("I", "");
                thisrecord = thisrecord.Replace("i", "");
                // oy must come before the o rule. Otherwise oy would become וy and then וי once y
                // is converted.
                thisrecord = thisrecord.Replace("oy", "ױ");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"O\w*\b", "ו");
                thisrecord = thisrecord.Replace("o", "ו");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"U\w*\b", "ו");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"u\w*\b", "ו");
                thisrecord = thisrecord.Replace("U", "");
                thisrecord = thisrecord.Replace("u", "");
                thisrecord = thisrecord.Replace("B", "ב");
                thisrecord = thisrecord.Replace("b", "ב");
                // Ṿ with a dot below gives vav, while plain V gives bet. The NFC step is what lets
                // the precomposed Ṿ match.
                thisrecord = thisrecord.Replace("Ṿ", "ו");
                thisrecord = thisrecord.Replace("ṿ", "ו");
                thisrecord = thisrecord.Replace("V", "ב");
                thisrecord = thisrecord.Replace("v", "ב");
                thisrecord = thisrecord.Replace("G", "ג");
                thisrecord = thisrecord.Replace("g", "ג");
                thisrecord = thisrecord.Replace("D", "ד");
                thisrecord = thisrecord.Replace("d", "ד");
                thisrecord = thisrecord.Replace("Z", "ז");
                thisrecord = thisrecord.Replace("z", "ז");
                thisrecord = thisrecord.Replace("Ḥ", "ח");
                thisrecord = thisrecord.Replace("ḥ", "ח");
                thisrecord = thisrecord.Replace("Ṭ", "ט");
                thisrecord = thisrecord.Replace("ṭ", "ט");
                // Ts and ts are handled before the lone T and S rules, which would otherwise give
                // ת and ס for the two letters.
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"Ts\w*\b", "צ");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"ts\w*\b", "צ");
                thisrecord = thisrecord.Replace("Ts", "ץ");
                thisrecord = thisrecord.Replace("ts", "ץ");
                thisrecord = thisrecord.Replace("T", "ת");
                thisrecord = thisrecord.Replace("t", "ת");
                thisrecord = thisrecord.Replace("Y", "י");
                thisrecord = thisrecord.Replace("y", "י");
                // Kh and kh run before the K and H rules, so the pair is not converted letter by
                // letter.
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"Kh\w*\b", "ט");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"kh\w*\b", "ט");
                thisrecord = thisrecord.Replace("Kh", "ך");
                thisrecord = thisrecord.Replace("kh", "ך");
                thisrecord = thisrecord.Replace("Ḳ", "ק");
                thisrecord = thisrecord.Replace("ḳ", "ק");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"K\w*\b", "ט");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"k\w*\b", "ט");
                thisrecord = thisrecord.Replace("K", "ּ");
                thisrecord = thisrecord.Replace("k", "ּ");
                thisrecord = thisrecord.Replace("H", "ה");
                thisrecord = thisrecord.Replace("h", "ה");
                thisrecord = thisrecord.Replace("L", "ל");
                thisrecord = thisrecord.Replace("l", "ל");
                // M and N use the same letter-to-end-of-word pattern as the vowels, giving מ and
                // נ.
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"M\w*\b", "מ");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"m\w*\b", "מ");
                thisrecord = thisrecord.Replace("M", "ם");
                thisrecord = thisrecord.Replace("m", "ם");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"N\w*\b", "נ");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"n\w*\b", "נ");
                thisrecord = thisrecord.Replace("N", "ן");
                thisrecord = thisrecord.Replace("n", "ן");
                // Ś with an acute is its own precomposed code point after NFC, so it never
                // collides with plain S and becomes ש.
                thisrecord = thisrecord.Replace("Ś", "ש");
                thisrecord = thisrecord.Replace("ś", "ש");
                thisrecord = thisrecord.Replace("S̀", "ת");
                thisrecord = thisrecord.Replace("s̀", "ת");
                thisrecord = thisrecord.Replace("Sh", "שׁ");
                thisrecord = thisrecord.Replace("sh", "שׁ");
                thisrecord = thisrecord.Replace("S", "ס");
                thisrecord = thisrecord.Replace("s", "ס");
                // F and P both reach פ through the same letter-to-end-of-word pattern.
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"F\w*\b", "פ");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"f\w*\b", "פ");
                thisrecord = thisrecord.Replace("F", "ף");
                thisrecord = thisrecord.Replace("f", "ף");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"P\w*\b", "פ");
                thisrecord = System.Text.RegularExpressions.Regex.Replace(thisrecord, @"p\w*\b", "פ");
                thisrecord = thisrecord.Replace("P", "ף");
                thisrecord = thisrecord.Replace("p", "ף");
                thisrecord = thisrecord.Replace("R", "ר");
                thisrecord = thisrecord.Replace("r", "ר");
                // Each line is followed by Environment.NewLine, so the output always ends with a
                // newline.
                outrecord = outrecord + thisrecord + Environment.NewLine;
            }
            return outrecord;
        }
    }
}
