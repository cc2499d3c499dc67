/*
 * Holds process-wide static settings: a normalization switch and form, plus MARC21 and 880 flags
 * exposed through properties over private fields.
 */
using System;

namespace melinked_data
{
    public class StaticClass
    {
        public static bool bForceNormalization = false;
        public static System.Text.NormalizationForm UseNormalization = System.Text.NormalizationForm.FormKD;

        private static bool pIsMARC21 = false;
        private static bool p880SpecialRules = false;

        /// <summary>
        /// Matches "=880" anywhere in s, so any occurrence returns true; a null s throws.
        /// </summary>
        public static bool DoStupid880(string s)
        {
            if (s.IndexOf("=880") > -1)
            {
                return true;
            }

            return false;
        }

        public static bool IsMARC21Format
        {
            get { return pIsMARC21; }
            set { pIsMARC21 = value; }
        }

        public static bool g880SpecialRules
        {
            get { return p880SpecialRules; }
            set { p880SpecialRules = value; }
        }
    }
}
