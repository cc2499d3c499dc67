/*
 * Turns text whose characters stand for single-byte codes into Unicode, using two lookup tables
 * that FillArray fills. ConvertString encodes the input with code page 1252 and walks the bytes.
 * Unmapped bytes pass through as the character of the same value, and mapped bytes become their
 * table character. Bytes flagged as combining marks are written after the character they precede,
 * so the mark follows its base as Unicode expects. FillArray must run first; with empty tables
 * every byte passes through unchanged.
 */
using System;
using System.Text;
using System.Collections;

namespace mengine60
{
    class Cp1252TextConverter
    {
        /// <summary>
        /// Maps a byte value, boxed as an int, to the char that replaces it.
        /// </summary>
        private Hashtable h_chars = new Hashtable();
        /// <summary>
        /// Holds true for the byte values in h_chars that are combining marks written before their
        /// base character.
        /// </summary>
        private Hashtable j_chars = new Hashtable();

        public Cp1252TextConverter()
        {
        }

        public string ConvertString(string s)
        {
            string d = "";
            string n = "";
            int o = 0;
            // Every character becomes one byte, so later casts from byte to char give characters
            // in the range U+0000 to U+00FF.
            byte[] j = Encoding.GetEncoding(1252).GetBytes(s);
            for (int i = 0; i < j.Length; i++)
            {
                // The int key matches the int literals used in FillArray; the indexer yields null
                // for absent keys.
                if (this.h_chars[Convert.ToInt32(j[i])] != null)
                {
                    n = "";
                    // A mark that is the last byte gets no base and is emitted alone.
                    if (this.j_chars[Convert.ToInt32(j[i])] != null && i + 1 < j.Length)
                    {
                        // A mark followed by a second mark and a base: for bytes 200, 194, 'a'
                        // this gives "a" plus U+0301, composed to "á", and then U+0308 is appended
                        // after normalization.
                        if (i + 2 < j.Length && this.j_chars[Convert.ToInt32(j[i + 1])] != null)
                        {
                            n = ((char)j[i + 2]).ToString() + ((char)this.h_chars[Convert.ToInt32(j[i + 1])]).ToString();
                            n = n.Normalize(NormalizationForm.FormC);
                            o = 2;
                        }
                        else
                        {
                            // For bytes 194 and 'e' this gives "e"; U+0301 is appended below
                            // without composing.
                            n = ((char)j[i + 1]).ToString();
                            o = 1;
                        }
                    }
                    // Runs for both plain mapped characters and marks, so the mark from byte i
                    // always comes last.
                    n += ((char)this.h_chars[Convert.ToInt32(j[i])]).ToString();
                    // Skips the bytes already consumed as base or second mark, and resets o for
                    // the next mapped byte.
                    i = i + o; o = 0;
                }
                else
                {
                    // Unmapped bytes keep their numeric value as the character.
                    n = ((char)j[i]).ToString();
                }
                d += n;
            }
            return d;
        }

        /// <summary>
        /// Adds entries to both tables, overwriting any existing key.
        /// </summary>
        public void FillArray()
        {
            //LATIN CHARACTERS (162-172)

            this.h_chars[162] = '„';
            this.h_chars[164] = '$';
            this.h_chars[166] = '†';
            this.h_chars[168] = '′';
            this.h_chars[169] = '‘';
            this.h_chars[170] = '“';
            this.h_chars[172] = '♭';

            this.h_chars[174] = '℗';
            this.h_chars[175] = '®';
            this.h_chars[176] = 'ʻ';
            this.h_chars[177] = 'ʼ';
            this.h_chars[178] = '‚';
            this.h_chars[182] = '‡';
            this.h_chars[184] = '″';
            this.h_chars[185] = '’';
            this.h_chars[186] = '”';
            this.h_chars[188] = '♯';
            this.h_chars[189] = 'ʹ';
            this.h_chars[190] = 'ʺ';

            //COMBINING DIACTRICS (192-223)

            this.h_chars[192] = '\u0309'; this.j_chars[192] = true;
            this.h_chars[193] = '\u0300'; this.j_chars[193] = true;
            this.h_chars[194] = '\u0301'; this.j_chars[194] = true;
            this.h_chars[195] = '\u0302'; this.j_chars[195] = true;
            this.h_chars[196] = '\u0303'; this.j_chars[196] = true;
            this.h_chars[197] = '\u0304'; this.j_chars[197] = true;
            this.h_chars[198] = '\u0306'; this.j_chars[198] = true;
            this.h_chars[199] = '\u0307'; this.j_chars[199] = true;
            this.h_chars[200] = '\u0308'; this.j_chars[200] = true;
            // Both 200 and 201 give the combining diaeresis.
            this.h_chars[201] = '\u0308'; this.j_chars[201] = true;
            this.h_chars[202] = '\u030A'; this.j_chars[202] = true;
            this.h_chars[203] = '\u0315'; this.j_chars[203] = true;
            this.h_chars[204] = '\u0312'; this.j_chars[204] = true;
            this.h_chars[205] = '\u030B'; this.j_chars[205] = true;
            this.h_chars[206] = '\u031B'; this.j_chars[206] = true;
            this.h_chars[207] = '\u030C'; this.j_chars[207] = true;
            this.h_chars[208] = '\u0327'; this.j_chars[208] = true;
            this.h_chars[209] = '\u031C'; this.j_chars[209] = true;
            this.h_chars[210] = '\u0326'; this.j_chars[210] = true;
            this.h_chars[211] = '\u0328'; this.j_chars[211] = true;
            this.h_chars[212] = '\u0325'; this.j_chars[212] = true;
            this.h_chars[213] = '\u032E'; this.j_chars[213] = true;
            this.h_chars[214] = '\u0323'; this.j_chars[214] = true;
            this.h_chars[215] = '\u0324'; this.j_chars[215] = true;
            this.h_chars[216] = '\u0332'; this.j_chars[216] = true;
            this.h_chars[217] = '\u0333'; this.j_chars[217] = true;
            this.h_chars[218] = '\u0329'; this.j_chars[218] = true;
            this.h_chars[219] = '\u032D'; this.j_chars[219] = true;

            // These three produce the half-mark characters that span two letters.
            this.h_chars[221] = '\uFE20'; this.j_chars[221] = true;
            this.h_chars[222] = '\uFE21'; this.j_chars[222] = true;
            this.h_chars[223] = '\uFE23'; this.j_chars[223] = true;

            //LATIN CHARACTERS (224-255)

            this.h_chars[225] = 'Æ';
            this.h_chars[226] = 'Đ';
            this.h_chars[230] = 'Ĳ';
            this.h_chars[232] = 'Ł';
            this.h_chars[233] = 'Ø';
            this.h_chars[234] = 'Œ';
            this.h_chars[236] = 'Þ';
            this.h_chars[241] = 'æ';
            this.h_chars[242] = 'đ';
            this.h_chars[243] = 'ð';
            this.h_chars[245] = 'ı';
            this.h_chars[246] = 'ĳ';
            this.h_chars[248] = 'ł';
            this.h_chars[249] = 'ø';
            this.h_chars[250] = 'œ';
            this.h_chars[251] = 'ß';
            this.h_chars[252] = 'þ';
        }
    }
}
