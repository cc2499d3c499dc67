/*
 * Converts between dates, numbers and their text forms, finds the program and assembly folders,
 * and flattens exception messages; all members are static and keep no state. Date text goes
 * through parseDateEx, which accepts several layouts and shortcuts and returns a zero-padded date
 * string, or 1 January 1900 for invalid input; DateFromString then slices that string. Date parts
 * are read with StringToInt, which truncates StringToDouble. Day numbers count 1 January 1900 as
 * day 1 and are built on whole-day tick counts.
 */
namespace alvoBex.Intern
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;

    /// <summary>
    ///     Internal tools
    /// </summary>
    internal static class Tools
    {
        /// <summary>  
        /// Return a date as string
        /// </summary>
        public static string DateToString(DateTime d, bool bOdbc = false)
        {
            return (bOdbc) ? d.ToString("yyyy-MM-dd") : d.ToString("dd.MM.yyyy");
        }

        /// <summary>  
        /// Convert a string to a date
        /// </summary>
        public static DateTime DateFromString(string bs)
        {
            // With odbc true the result has the form "yyyy-MM-dd" with a four-digit year clamped
            // to 1900..2200, so the fixed substrings below line up; invalid text arrives here as
            // "1900-01-01".
            bs = parseDateEx(bs, true);
            int nTag = Tools.StringToInt(bs.Substring(8, 2)),
                nMon = Tools.StringToInt(bs.Substring(5, 2)),
                nJah = Tools.StringToInt(bs.Substring(0, 4));

            return new DateTime(nJah, nMon, nTag);
        }

        /// <summary>  
        /// Convert a date (format='CCYYMMDD') to a date
        /// </summary>
        public static DateTime DateFromString102(string bs)
        {
            // Only exactly eight characters are rebuilt, e.g. "20240131" becomes "2024-01-31"; any
            // other length, and empty text, goes through the empty string and returns 1 January
            // 1900.
            if (!string.IsNullOrEmpty(bs) && bs.Length == 8)
                return DateFromString(bs.Substring(0, 4) + "-" + bs.Substring(4, 2) + "-" + bs.Substring(6, 2));

            // If error: (empty...)
            return DateFromString("");
        }

        /// <summary>  
        /// Convert a date YYYY-MM-DD with time hh:mm:ss (format='CCCC-MM-DD hh-mm.ss') to a date
        /// </summary>
        public static DateTime DateFromString120(string bs)
        {
            // The time part needs no handling: for "2024-03-05 10:20:30" the dashes at positions 4
            // and 7 select the fixed layout in parseDateEx, which reads only the first ten
            // characters.
            return DateFromString(bs);
        }

        /// <summary>
        ///  internal 
        /// </summary>
        private static string parseDateEx(string bs, bool odbc)
        {
            int d = 0, m = 0, y = 0;

            // "h" in any letter case stands for today.
            if (bs.ToLowerInvariant() == "h")
                return makeDateStr(DateTime.Today, odbc);

            // A leading sign makes the text a day offset from today: "+3" is three days ahead,
            // "-2" two days back.
            if (bs.Length > 0)
                if (bs[0] == '+' || bs[0] == '-')
                    return makeDateStr(DateTime.Today.AddDays(StringToInt(bs)), odbc);

            bool bConverted = false;

            // Two fixed layouts are recognized by their separator positions: "yyyy-MM-dd" or
            // "yyyy/MM/dd", and "dd.MM.yyyy"; both need at least ten characters.
            if (bs.Length >= 10)
                if (bs[4] == '-' && bs[7] == '-' || bs[4] == '/' && bs[7] == '/')
                {
                    d = StringToInt(bs.Substring(8, 2));
                    m = StringToInt(bs.Substring(5, 2));
                    y = StringToInt(bs.Substring(0, 4));
                    bConverted = true;
                }
                else
                    if (bs[2] == '.' && bs[5] == '.')
                {
                    d = StringToInt(bs.Substring(0, 2));
                    m = StringToInt(bs.Substring(3, 2));
                    y = StringToInt(bs.Substring(6, 4));
                    bConverted = true;
                }

            // Free form: parts separated by '.' or ',' are read as day, month and year, so "5.3"
            // gives day 5, month 3 and no year.
            if (!bConverted)
            {
                char[] cSep = { '.', ',' };
                string[] aData = bs.Split(cSep);

                if (aData.Length > 0) d = StringToInt(aData[0]);
                if (aData.Length > 1) m = StringToInt(aData[1]);
                if (aData.Length > 2) y = StringToInt(aData[2]);
            }

            // Missing parts come from today only if at least one part was found; "15" becomes the
            // 15th of the current month, while all zeros stay invalid and reach the fallback.
            if (d != 0 || m != 0 || y != 0)
            {
                DateTime tToday = DateTime.Today;
                if (d == 0) d = tToday.Day;
                if (m == 0) m = tToday.Month;
                if (y == 0) y = tToday.Year;
            }

            if (d > 0 && m > 0 && y > 0)
            {                // korr Jahr
                // Two-digit years are widened, 0..39 to 2000..2039 and 40..99 to 1940..1999, so 24
                // gives 2024 and 85 gives 1985; then the year is clamped to 1900..2200, so 1850
                // becomes 1900.
                if (y >= 0 && y < 100)
                    y += (y < 40) ? 2000 : 1900;
                if (y < 1900) y = 1900;
                if (y > 2200) y = 2200;

                // Days are checked against the month length; 29 February passes only in Gregorian
                // leap years (2024 and 2000 yes, 1900 no), and a month above 12 matches no case.
                switch (m)
                {
                case 1: case 3: case 5: case 7: case 8: case 10: case 12:
                    if (d >= 1 && d <= 31) return makeDateStr(y, m, d, odbc);
                    break;

                case 4: case 6: case 9: case 11:
                    if (d >= 1 && d <= 30) return makeDateStr(y, m, d, odbc);
                    break;

                case 2:
                    if (d >= 1 && d <= 28) return makeDateStr(y, m, d, odbc);
                    if (d == 29 && y % 4 == 0 && (y % 100 != 0 || y % 400 == 0)) return makeDateStr(y, m, d, odbc);
                    break;
                }
            }

            // Every rejected input ends as 1 January 1900, which DateToTagzahl maps to day 1.
            return makeDateStr(1900, 1, 1, odbc);
        }

        /// <summary> 
        /// internal 
        /// </summary>
        private static string makeDateStr(DateTime dt, bool bODBC)
        {
            return makeDateStr(dt.Year, dt.Month, dt.Day, bODBC);
        }

        /// <summary> 
        /// internal 
        /// </summary>
        private static string makeDateStr(int y, int m, int d, bool bODBC)
        {
            if (bODBC)
                return
                    y.ToString().PadLeft(4, '0') + '-' +
                    m.ToString().PadLeft(2, '0') + '-' +
                    d.ToString().PadLeft(2, '0');

            return
                d.ToString().PadLeft(2, '0') + '.' +
                m.ToString().PadLeft(2, '0') + '.' +
                y.ToString().PadLeft(4, '0');
        }

        /// <summary>
        ///  Ticks per day
        /// </summary>
        public static long TicksPerDay()
        {
            // One day measured in ticks: 10,000,000 per second times 86,400 seconds gives
            // 864,000,000,000.
            DateTime dImperialStart = new DateTime(1900, 1, 1);

            return dImperialStart.AddDays(1).Ticks - dImperialStart.Ticks;
        }

        /// <summary>
        /// AbsolutDay
        /// </summary>
        public static int DateToAbsolutDayNumber(DateTime d)
        {
            // Whole days since 1 January of year 1; integer division drops the time of day.
            return (int)(d.Ticks / TicksPerDay());
        }

        /// <summary>
        ///     Convert a day to a number
        /// </summary>
        public static int DateToTagzahl(DateTime d)
        {
            DateTime dImperialStart = new DateTime(1900, 1, 1);
            // Dates before 1900 give 0; 1 January 1900 is day 1 and 2 January 1900 is day 2, at
            // any time of day.
            if (d < dImperialStart) return 0;

            return DateToAbsolutDayNumber(d) - DateToAbsolutDayNumber(dImperialStart) + 1;
        }

        /// <summary>
        /// Convert a number back to it's day
        /// </summary>
        public static DateTime TagzahlToDate(int Tagzahl)
        {
            DateTime dImperialStart = new DateTime(1900, 1, 1);
            // Reverses DateToTagzahl at midnight: 1 gives 1 January 1900 and 2 gives 2 January;
            // zero or negative also gives 1 January 1900.
            if (Tagzahl < 1) return dImperialStart;

            return new DateTime(TicksPerDay() * (Tagzahl - 1) + dImperialStart.Ticks);
        }

        /// <summary>
        /// Convert a string to a double value
        /// </summary>
        public static double StringToDouble(string bsParam)
        {
            bsParam = bsParam?.Trim();
            if (string.IsNullOrEmpty(bsParam))
                return 0;

            var sb = new System.Text.StringBuilder(30);

            bool bNumeric = false;
            int nSepComma = 0;
            bool bRemovePoints = false;
            int nSepPoint = 0;

            // Only digits, '.', ',' and one leading sign are kept and other characters are
            // dropped, so "EUR 1.234,50" becomes "1.234,50" and "12-3" becomes "123".
            foreach (char c in bsParam)
            {
                if (c >= '0' && c <= '9')
                {
                    sb.Append(c);
                    bNumeric = true;
                    continue;
                }

                switch (c)
                {
                // A sign counts only before the first digit or sign; a minus is kept, a plus is
                // only consumed.
                case '-':
                    if (bNumeric)
                        break;
                    sb.Append(c);
                    bNumeric = true;
                    break;

                case '+':
                    if (bNumeric)
                        break;
                    bNumeric = true;
                    break;

                case ',':
                    sb.Append(c);
                    nSepComma++;
                    // Points seen before a comma are thousands separators; once any point precedes
                    // a comma this stays true.
                    bRemovePoints = (nSepPoint > 0);
                    break;

                case '.':
                    sb.Append(c);
                    nSepPoint++;
                    break;
                }
            }

            string bsValue = sb.ToString();


            // With a comma present it is the decimal mark: "1.234,50" loses its point and becomes
            // "1234.50". Without a comma, points are decimal marks, so "1.5" stays 1.5.
            if (nSepComma > 0)
            {
                if (bRemovePoints)
                    bsValue = bsValue.Replace(".", "");

                bsValue = bsValue.Replace(",", ".");
            }

            if (string.IsNullOrEmpty(bsValue))
                return 0;

            // The invariant culture makes '.' the decimal mark; text that still does not parse,
            // such as a lone "-" or "1.2.3", gives 0.
            try { return double.Parse(bsValue, CultureInfo.InvariantCulture); }
            catch (Exception) { return 0; }
        }

        /// <summary>
        ///     Convert a string to an integer value
        /// </summary>
        public static int StringToInt(string bsParam)
        {
            // The cast truncates toward zero: "3,9" gives 3 and "-3,9" gives -3.
            return (int)Tools.StringToDouble(bsParam);
        }

        /// <summary>
        /// Convert a double to a string representation
        /// </summary>
        public static string DoubleToString(double dValParam, int nLen, int nDec, bool bTausender = false)
        {
            double dAbs = (dValParam < 0) ? (-dValParam) : (dValParam);

            // The 'x' characters are literal markers between digit groups, and nDec zeros after
            // the point fix the number of decimals; the absolute value is formatted and the sign
            // is prefixed afterwards.
            string bsPicture = "###x###x###x###x##0." + "".PadRight(nDec, '0');

            string bsSep_Comma = NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator;

            // The decimal mark becomes ',' before the markers become '.', because otherwise the
            // thousands points would also turn into commas; leading points from empty groups are
            // trimmed. For 1234.5 with nDec 2 this gives "1.234,50" with grouping and "1234,50"
            // without.
            string bsValue = dAbs.ToString(bsPicture).Replace(bsSep_Comma, ",").Replace("x", bTausender ? "." : "").TrimStart('.');

            if (dValParam < 0)
                bsValue = "-" + bsValue;

            if (nLen > 0)
            {
                // A positive nLen sets a fixed width: the text is right-aligned, or replaced by
                // nLen '*' characters when it does not fit, e.g. "***" for "1.234,50" with nLen 3.
                if (bsValue.Length > nLen)
                {
                    bsValue = "".PadRight(nLen, '*');
                }
                else
                {
                    bsValue = bsValue.PadLeft(nLen, ' ');
                }
            }

            return bsValue;
        }

        /// <summary>
        /// Convert a double to a string representation
        /// </summary>
        public static string DoubleToCoreString(double dValParam, string bsDecimalSep = ",")
        {
            // At most six decimals and no grouping: 1.5 gives "1,5" and 2 gives "2".
            return dValParam.ToString("0.######").Replace(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator, bsDecimalSep);
        }

        /// <summary>
        /// Convert a double to a string representation
        /// </summary>
        public static string DoubleToCoreString_EN(double dValParam)
        {
            return DoubleToCoreString(dValParam, ".");
        }

        /// <summary>
        /// Compare to doubles (with precision control)
        /// </summary>
        public static int DoubleCompare(double d1, double d2, int nDec = 4)
        {
            // Both values are rounded to nDec decimals and right-aligned in 14 columns before
            // comparing, so with nDec 4 the values 1.00001 and 1.00004 both read "1,0000" and
            // compare equal; a longer integer part puts a digit where the other string has a
            // space, and digits sort above spaces.
            return Tools.StringCompare(DoubleToString(d1, 14, nDec, false), DoubleToString(d2, 14, nDec, false));
        }

        /// <summary>
        ///     Compare two strings
        /// </summary>
        public static int StringCompare(string s1, string s2)
        {
            // Ordinal comparison by character code that returns only -1, 0 or 1; when one string
            // is a prefix of the other, the shorter sorts first.
            int i, j;
            i = s1.Length;
            j = s2.Length;

            for (int k = 0; k < i && k < j; k++)
            {
                if (s1[k] > s2[k]) return 1;
                if (s1[k] < s2[k]) return -1;
            }

            if (i > j) return 1;
            if (i < j) return -1;
            return 0;
        }

        /// <summary>
        ///     Your MainModule
        /// </summary>
        public static string GetMainModulePath()
        {
            string bsDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            // Appends a backslash when it is missing so a file name can be concatenated directly.
            if (bsDir.Substring(bsDir.Length - 1) != @"\")
                bsDir += @"\";

            return bsDir;
        }

        /// <summary>
        ///     Directory of this assembly
        /// </summary>
        public static string GetModulePath()
        {
            // Directory of the assembly holding this code, which can differ from the main module's
            // directory.
            string bsDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (bsDir.Substring(bsDir.Length - 1) != Path.DirectorySeparatorChar.ToString())
                bsDir += Path.DirectorySeparatorChar;

            return bsDir;
        }

        /// <summary>
        ///     GeExceptionMessage
        /// </summary>
        public static string GetMessageFromException(Exception e)
        {
            if (e == null)
                return "";

            // Recursion walks the inner-exception chain and ends at null with an empty string;
            // each message is followed by CRLF, so outer "A" with inner "B" gives "A\r\nB\r\n".
            string bs = e.Message + "\r\n" + GetMessageFromException(e.InnerException);
            return bs;
        }
    }
}
