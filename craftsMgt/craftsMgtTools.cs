namespace craftsMgt
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Helpers of the crafts suite (partial: the parts are split by their users). This part: the
    /// CSV cell and key helpers of the database objects, logging and the simple dialogs.
    /// </summary>
    public static partial class craftsMgtTools
    {
        /// <summary>
        /// A CSV cell (separator ';'): text with ';', '"' or a line break is quoted, quotes doubled.
        /// </summary>
        public static string csvEncode(string bsValue)
        {
            if (bsValue == null) return "";
            if (bsValue.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0) return bsValue;
            return "\"" + bsValue.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The text of a CSV cell; with bTrim trailing blanks are removed.
        /// </summary>
        public static string csvDecode(string bsCell, bool bTrim = false)
        {
            if (bsCell == null) return "";
            if (bsCell.Length >= 2 && bsCell[0] == '"' && bsCell[bsCell.Length - 1] == '"')
                bsCell = bsCell.Substring(1, bsCell.Length - 2).Replace("\"\"", "\"");
            return bTrim ? bsCell.TrimEnd() : bsCell;
        }

        /// <summary>
        /// The text cut to nLen characters, without trailing blanks (null gives "").
        /// </summary>
        public static string NormalizeString(string bsValue, int nLen)
        {
            if (bsValue == null) return "";
            if (bsValue.Length > nLen) bsValue = bsValue.Substring(0, nLen);
            return bsValue.TrimEnd();
        }

        /// <summary>
        /// Digits, sign, ',' and '.'; a comma after a point makes the points thousands marks
        /// ("1.234,5" = 1234.5), a lone comma or point is the decimal mark. Unparsable text gives 0.
        /// </summary>
        public static double StringToDouble(string bsParam)
        {
            bsParam = bsParam?.Trim();
            if (string.IsNullOrEmpty(bsParam)) return 0;
            var sb = new StringBuilder(30);
            bool bNumeric = false, bRemovePoints = false;
            int nSepComma = 0, nSepPoint = 0;
            foreach (char c in bsParam)
            {
                if (c >= '0' && c <= '9') { sb.Append(c); bNumeric = true; continue; }
                switch (c)
                {
                    case '-': if (!bNumeric) { sb.Append(c); bNumeric = true; } break;
                    case '+': bNumeric = true; break;
                    case ',': sb.Append(c); nSepComma++; bRemovePoints = nSepPoint > 0; break;
                    case '.': sb.Append(c); nSepPoint++; break;
                }
            }
            string bsValue = sb.ToString();
            if (nSepComma > 0)
            {
                if (bRemovePoints) bsValue = bsValue.Replace(".", "");
                bsValue = bsValue.Replace(",", ".");
            }
            double d;
            return double.TryParse(bsValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        /// <summary>
        /// Truncates toward zero: "2,9" gives 2.
        /// </summary>
        public static int StringToInt(string bsParam)
        {
            return (int)StringToDouble(bsParam);
        }

        public static bool StringToBool(string bsParam) { return StringToInt(bsParam) != 0; }

        public static string IntToString(int nValue) { return nValue.ToString(CultureInfo.InvariantCulture); }

        public static string BoolToString(bool bValue) { return bValue ? "1" : "0"; }

        /// <summary>
        /// A number with a decimal point and no thousands marks, as SQL reads it.
        /// </summary>
        public static string DoubleToCoreString_EN(double dValue)
        {
            return dValue.ToString("0.##########", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text at exactly nLen characters, padded with blanks or cut, as keys compare it.
        /// </summary>
        public static string KeyStr(string bsValue, int nLen)
        {
            return (bsValue ?? "").PadRight(nLen).Substring(0, nLen);
        }

        /// <summary>
        /// Appends the text to the log file (a relative name is in the program's folder), with the
        /// time in front when bWithTime.
        /// </summary>
        public static void WriteToLog(string bsFileName, string bsText, bool bWithTime)
        {
            string bsPath = Path.IsPathRooted(bsFileName) ? bsFileName : Path.Combine(GetMainModulePath(), bsFileName);
            string bsLine = (bWithTime ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ", CultureInfo.InvariantCulture) : "") + bsText + "\r\n";
            lock (typeof(craftsMgtTools))
                File.AppendAllText(bsPath, bsLine, Encoding.UTF8);
        }

        /// <summary>
        /// Shows the text; mode "YesNo" asks Yes/No, any other mode shows OK. Returns "Yes", "No" or "OK".
        /// </summary>
        public static string Confirm2(string bsMode, string bsTitle, string bsText)
        {
            var buttons = bsMode == "YesNo" ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            return MessageBox.Show(bsText, bsTitle, buttons).ToString();
        }

        /// <summary>
        /// Asks for a file to open; bsFilter is the file pattern ("*.*"), bsExt the default
        /// extension. Returns "" when cancelled.
        /// </summary>
        public static string AskOpenFileName(string bsFilter, string bsExt)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = bsFilter + "|" + bsFilter;
                dlg.DefaultExt = bsExt;
                return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : "";
            }
        }
    }
}
