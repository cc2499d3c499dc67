using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace craftsMgt
{
    /// <summary>
    /// The number, date and path helpers the report engine (lanlaNix) calls. Numbers use the decimal
    /// comma; a day number (Tagzahl) counts from 1 = 01.01.1900.
    /// </summary>
    public static partial class craftsMgtTools
    {
        static readonly DateTime s_dTagzahlStart = new DateTime(1900, 1, 1);

        /// <summary>
        /// Decimal comma, nDec decimals, optional thousands points, right-aligned in nLen (0 = no
        /// padding); a value wider than nLen is shown as nLen stars.
        /// </summary>
        public static string DoubleToString(double dValParam, int nLen, int nDec, bool bTausender)
        {
            double dAbs = Math.Abs(Math.Round(dValParam, Math.Max(nDec, 0), MidpointRounding.AwayFromZero));
            string bsValue = dAbs.ToString((bTausender ? "#,##0" : "0") + (nDec > 0 ? "." + "".PadRight(nDec, '0') : ""), CultureInfo.InvariantCulture);
            bsValue = bsValue.Replace(",", "x").Replace(".", ",").Replace("x", ".");
            if (dValParam < 0 && dAbs != 0) bsValue = "-" + bsValue;
            if (nLen > 0)
                bsValue = bsValue.Length > nLen ? "".PadRight(nLen, '*') : bsValue.PadLeft(nLen);
            return bsValue;
        }

        /// <summary>
        /// Reads "dd.mm.yyyy", "dd.mm.yy", "yyyy-mm-dd", "yyyymmdd" or a date in the current culture;
        /// anything else is the empty date 01.01.1900.
        /// </summary>
        public static DateTime DateFromString(string bs)
        {
            bs = (bs ?? "").Trim();
            DateTime d;
            if (DateTime.TryParseExact(bs, new[] { "dd.MM.yyyy", "d.M.yyyy", "dd.MM.yy", "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-dd HH:mm:ss" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d;
            if (bs.Length > 0 && DateTime.TryParse(bs, CultureInfo.CurrentCulture, DateTimeStyles.None, out d))
                return d.Date;
            return s_dTagzahlStart;
        }

        /// <summary>
        /// "dd.MM.yyyy", or with bOdbc "yyyy-MM-dd".
        /// </summary>
        public static string DateToString(DateTime d, bool bOdbc)
        {
            return d.ToString(bOdbc ? "yyyy-MM-dd" : "dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        public static int DateToTagzahl(DateTime d)
        {
            if (d < s_dTagzahlStart) return 0;
            return (int)(d.Date - s_dTagzahlStart).TotalDays + 1;
        }

        public static DateTime TagzahlToDate(int nTagzahl)
        {
            return nTagzahl < 1 ? s_dTagzahlStart : s_dTagzahlStart.AddDays(nTagzahl - 1);
        }

        /// <summary>
        /// ISO 8601 week of the year.
        /// </summary>
        public static int TagzahlToKalenderwoche(int nTagzahl)
        {
            DateTime d = TagzahlToDate(nTagzahl);
            // The Thursday of the same week decides the week's year.
            d = d.AddDays(3 - TagzahlToWochentag(nTagzahl));
            return (d.DayOfYear - 1) / 7 + 1;
        }

        /// <summary>
        /// 0 = Monday ... 6 = Sunday.
        /// </summary>
        public static int TagzahlToWochentag(int nTagzahl)
        {
            return ((int)TagzahlToDate(nTagzahl).DayOfWeek + 6) % 7;
        }

        /// <summary>
        /// The folder of the running program, with a trailing separator (AppDomain base, which is the
        /// program's folder under Mono too, where the process module is mono itself).
        /// </summary>
        public static string GetMainModulePath()
        {
            string bsDir = AppDomain.CurrentDomain.BaseDirectory;
            if (!bsDir.EndsWith(Path.DirectorySeparatorChar.ToString())) bsDir += Path.DirectorySeparatorChar;
            return bsDir;
        }
    }
}
