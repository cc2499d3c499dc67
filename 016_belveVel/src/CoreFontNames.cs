/*
 * Maps PDF core font names and some older Windows font names to Windows font family names. A
 * dictionary is built on the first call and then reused. Each lookup first normalizes the name
 * with Global.MakeFontKey and strips style words, then puts the bold and italic suffixes back onto
 * the mapped family.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Media;

namespace belveVel
{
    /// <summary>
    /// Die zu embeddenden Fonts in Windows und Pdf
    /// </summary>
    sealed class CoreFontNames
    {
        /// <summary>
        /// The fourteen standard PDF core font names, with style given in hyphenated form.
        /// </summary>
        public static string[] CorePdfFontList = {
                    "Courier","Courier-Bold","Courier-Oblique","Courier-BoldOblique",
                    "Helvetica","Helvetica-Bold","Helvetica-Oblique","Helvetica-BoldOblique",
                    "Times-Roman","Times-Bold","Times-Italic","Times-BoldItalic",
                    "Symbol","ZapfDingbats"
                };

        /// <summary>
        /// Keys are lowercased names without a space-separated style; values are Windows family
        /// names, some with a style already included. The dictionary is null until the first
        /// GetWindowsFontName call fills it.
        /// </summary>
        private static Dictionary<string, string> XpsFontSubst = null;

        public static string GetWindowsFontName(string orgName)
        {
            // The dictionary is filled once only. Later calls reuse it.
            if (XpsFontSubst == null)
            {
                XpsFontSubst = new Dictionary<string, string>();
                XpsFontSubst.Add("times-roman", "Times New Roman");
                // Hyphenated styles stay inside the key, because MakeFontKey only detects " bold"
                // with a space. For example, "Times-Bold" normalizes to "times-bold" and maps
                // directly to "Times New Roman Bold".
                XpsFontSubst.Add("times-bold", "Times New Roman Bold");
                XpsFontSubst.Add("times-oblique", "Times New Roman Italic");
                XpsFontSubst.Add("times-boldoblique", "Times New Roman Bold Italic");
                XpsFontSubst.Add("courier", "Courier New");
                XpsFontSubst.Add("courier-bold", "Courier New Bold");
                XpsFontSubst.Add("courier-oblique", "Courier New Italic");
                XpsFontSubst.Add("courier-boldoblique", "Courier New Bold Italic");
                XpsFontSubst.Add("helvetica", "Arial");
                XpsFontSubst.Add("helvetica-bold", "Arial Bold");
                XpsFontSubst.Add("helvetica-oblique", "Arial Italic");
                XpsFontSubst.Add("helvetica-boldoblique", "Arial Bold Italic");
                XpsFontSubst.Add("helv", "Arial");
                XpsFontSubst.Add("small fonts", "Arial");
                XpsFontSubst.Add("ms sans serif", "Arial");
                XpsFontSubst.Add("ms serif", "Times New Roman");
                XpsFontSubst.Add("tms rmn", "Times New Roman");
                XpsFontSubst.Add("grad_regular", "Times New Roman");
                XpsFontSubst.Add("grad", "Times New Roman");
            }

            // The result is lowercased, with German style words translated, and " bold"/" italic"
            // are appended again if found anywhere. For example, "Arial Fett" becomes "arial bold
            // bold".
            System.String FontKey = Global.MakeFontKey(orgName, false, false, true, false);
            bool bBold = FontKey.Replace(" bold", "") != FontKey;
            bool bItalic = FontKey.Replace(" italic", "") != FontKey;
            // Replace removes every occurrence, so the duplicated style suffixes vanish together.
            // "arial bold bold" becomes "arial".
            if (bBold) FontKey = FontKey.Replace(" bold", "");
            if (bItalic) FontKey = FontKey.Replace(" italic", "");

            if (XpsFontSubst.ContainsKey(FontKey))
            {
                string winFont = XpsFontSubst[FontKey];
                // Example: "Helvetica Bold" gives key "helvetica" with bBold set, which yields
                // "Arial" + " Bold" = "Arial Bold".
                if (bBold) winFont = winFont + " Bold";
                if (bItalic) winFont = winFont + " Italic";
                return winFont;
            }
            // Unmapped names come back unchanged, with their original casing and style words.
            return orgName;
        }
    }
}
