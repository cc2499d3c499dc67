/*
 * Passes text through line by line, recomposing each line to Unicode Normalization Form C and
 * rejoining the lines with the platform newline; no letters are mapped in either direction. The
 * reverse method also strips a leading byte-order mark or zero-width space from each line.
 */
using System;

namespace teltaRia
{
    class clsArmenian
    {

        public string Transliterated2Armenian(string record)
        {
            // Every split piece, the last included, gets a newline appended, so "a\nb" returns
            // "a", newline, "b", newline, and an empty record returns one newline.
            string[] strarry = record.Split("\n".ToCharArray());
            string strResultLine = "";
            string strResult = "";
            foreach (string strLine in strarry)
            {
                strResultLine = strLine;
           
                if (!strResultLine.IsNormalized(System.Text.NormalizationForm.FormC))
                    strResultLine = strResultLine.Normalize(System.Text.NormalizationForm.FormC);
                strResult = strResult + strResultLine + Environment.NewLine;
            }
            return strResult;
        }

        public string Armenian2Transliterated(string record)
        {
            string[] strarry = record.Split("\n".ToCharArray());
            string strResultLine = "";
            string strResult = "";
            foreach (string strLine in strarry)
            {
                strResultLine = strLine;
                if (!strResultLine.IsNormalized(System.Text.NormalizationForm.FormC))
                    strResultLine = strResultLine.Normalize(System.Text.NormalizationForm.FormC);
                strResultLine = strResultLine.TrimStart('\uFEFF', '\u200B');
                strResult = strResult + strResultLine + Environment.NewLine;
            }
            return strResult;
        }
    }
}
