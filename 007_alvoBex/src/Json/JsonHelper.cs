namespace alvoBex.Json
{
    using System.Text;

    /// <summary>
    ///     Helper
    /// </summary>
    internal static class JsonHelper
    {
        /// <summary>
        ///     Format a value with delimiters
        /// </summary>
        public static string FormatName(string bsName)
        {
            // An empty or null name is written as "" rather than left out, so the name:value
            // syntax stays valid.
            if(!string.IsNullOrEmpty(bsName))
                return FormatString(bsName, true);

            return "\"\"";
        }

        /// <summary>
        ///     Mask all characters within a string
        /// </summary>
        public static string FormatString(string bsValue, bool bMask)
        {
            // Null and empty are both written as "", even when bMask is false.
            if (string.IsNullOrEmpty(bsValue))
                return "\"\"";

            // Unmasked text is written without quotes; numbers and booleans go this way.
            if (!bMask)
                return bsValue;

            var sb = new StringBuilder("\"");

            foreach (char c in bsValue)
            {
                switch (c)
                {
                // Only quote, backslash, CR, LF and tab are escaped; other control characters pass
                // through unchanged.
                case '\"': sb.Append("\\\""); break;

                case '\r': sb.Append("\\r"); break;
                case '\n': sb.Append("\\n"); break;
                case '\t': sb.Append("\\t"); break;

                case '\\': sb.Append("\\\\"); break;

                default: sb.Append(c); break;
                }
            }

            sb.Append("\"");
            return sb.ToString();
        }

        /// <summary>
        ///     Is valid character
        /// </summary>
        public static bool IsStrictAlphaChar(char c)
        {
            if (c >= 'A' && c <= 'Z') return true;
            if (c >= 'a' && c <= 'z') return true;
            if (c == '_') return true;
            return false;
        }

        /// <summary>
        ///     Is valid character
        /// </summary>
        public static bool IsStrictDigitChar(char c)
        {
            if (c >= '0' && c <= '9') return true;
            return false;
        }

        /// <summary>
        ///     Is valid character
        /// </summary>
        public static bool IsStrictNameChar(char c)
        {
            //  Return true, if a other namechar would be OK (like '-', ...)
            // :What characters are OK is not clear by JSON rules

            if (IsStrictAlphaChar(c)) return true;
            if (IsStrictDigitChar(c)) return true;
            return false;
        }

        /// <summary>
        ///     Is valid character
        /// </summary>
        public static bool IsDelimiter(char c)
        {
            if (c == '\r') return true;
            if (c == '\n') return true;
            if (c == '\t') return true;
            if (c == ' ') return true;
            return false;
        }

        /// <summary>
        ///     A continuative char within a value
        /// </summary>
        public static bool IsContValueChar(char c)
        {
            // Letters are allowed so that true, false and null are read by the same scan as
            // numbers; the result is checked later.
            if (IsStrictNameChar(c))
                return true;

            if (c == '.')
                return true;

            if (c == '-')
                return true;

            if (c == '+')
                return true;

            // other numeric notations like 0b100... not supported

            return false;
        }

    }
}
