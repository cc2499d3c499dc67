/*
 * Extension methods that apply Unicode normalization to strings, byte buffers and files under
 * global settings, plus small conversion and display helpers. WrapNormalization (both overloads)
 * and the normalizing path of NormalizeFile act only when the encoding is UTF-8 and
 * clsGlobal.bForceNormalization is true. In that case they pass the text to SmartNormalize with
 * clsGlobal.UseNormalization. SmartNormalize either normalizes the whole text at once or works
 * line by line, leaving certain field lines untouched. NormalizeFile hands SmartNormalize whole
 * lines in batches, so the line-by-line rules always see complete lines.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Mac_MarcEdit
{
    public static class StringExtensions
    {
        /// <summary>
        /// Splits on the whole separator string, not its characters, and keeps empty entries:
        /// "a,,b" split on "," gives "a", "", "b".
        /// </summary>
        public static string[] Split(this string str, string splitter)
        {
            return str.Split(new string[] { splitter }, System.StringSplitOptions.None);
        }

        /// <summary>
        /// -1 means "not given": with no start the whole string is searched, with a start but no
        /// length it searches to the end, otherwise only the given range.
        /// </summary>
        public static int IndexOfOrdinal(this string s, string needle, int start = -1, int length = -1, System.StringComparison c = System.StringComparison.Ordinal)
        {
            if (start == -1)
                return s.IndexOf(needle, c);
            if (length == -1)
                return s.IndexOf(needle, start, c);
            return s.IndexOf(needle, start, length, c);
        }

        public static string SmartNormalize(this string s, System.Text.NormalizationForm normalizationForm)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(15000);

            // Line-by-line mode is used only when the format is MARC21, the 880 rules are on and
            // clsGlobal.DoStupid880 accepts the text; otherwise the whole string is normalized
            // below, and any exception there returns the input unchanged.
            if (clsGlobal.IsMARC21 && clsGlobal.b880SpecialRules && clsGlobal.DoStupid880(s))
            {
                string lineEnding = "";
                if (s.IndexOf(System.Environment.NewLine) > -1)
                {
                    lineEnding = System.Environment.NewLine;
                }

                string[] Records = s.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.None);
                int outerIndex = Records.Length;
                // A trailing newline makes Split produce a final empty part, which is skipped
                // because each kept line gets lineEnding appended anyway. For "a", newline, "b",
                // newline the parts are "a", "b", "" and the output matches the input. Without the
                // final newline, "a", newline, "b" also comes out with one.
                if (s.EndsWith(System.Environment.NewLine))
                {
                    outerIndex--;
                }
                for (int i = 0; i < outerIndex; i++)
                {
                    string data = Records[i];
                    // Lines starting "=880", or holding "$6" plus three digits, a hyphen and two
                    // digits, are copied as they are; the IndexOf test avoids running the regex on
                    // lines without "$6".
                    if (data.StartsWith("=880") || (data.IndexOf("$6") > -1 && System.Text.RegularExpressions.Regex.IsMatch(data, @"\$6[\d]{3}-[\d]{2}")))
                    {
                        sb.Append(data + lineEnding);
                    }
                    else
                    {
                        if (data.ToString(System.Globalization.CultureInfo.InvariantCulture).IsNormalized(normalizationForm))
                        {
                            sb.Append(data + lineEnding);
                        }
                        else
                        {
                            // If Normalize throws, the original line is kept so the remaining
                            // lines are still processed.
                            try
                            {
                                sb.Append(data.ToString(System.Globalization.CultureInfo.InvariantCulture).Normalize(normalizationForm) + lineEnding);
                            }
                            catch
                            {
                                sb.Append(data + lineEnding);
                            }
                        }
                    }
                }
                return sb.ToString();
            }

            try
            {
                return s.ToString(System.Globalization.CultureInfo.InvariantCulture).Normalize(normalizationForm);
            }
            catch
            {
                return s;
            }
        }

        /// <summary>
        /// Returns the same string unless pEncoding is non-null, its code page equals UTF-8's and
        /// clsGlobal.bForceNormalization is true.
        /// </summary>
        public static string WrapNormalization(this string s, System.Text.Encoding pEncoding)
        {
            if (pEncoding != null)
            {
                if (pEncoding.CodePage == System.Text.Encoding.UTF8.CodePage)
                {
                    if (clsGlobal.bForceNormalization == true)
                    {
                        return SmartNormalize(s, clsGlobal.UseNormalization);
                    }
                    else
                    {
                        return s;
                    }
                }
                else
                {
                    return s;
                }
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Only the first lret bytes are decoded and normalized, and the result is a new array
        /// sized to the re-encoded text, which can differ from lret. Otherwise the original array
        /// comes back, including any bytes past lret.
        /// </summary>
        public static byte[] WrapNormalization(this byte[] b, System.Text.Encoding pEncoding, int lret)
        {
            if (pEncoding != null)
            {
                if (pEncoding.CodePage == System.Text.Encoding.UTF8.CodePage)
                {
                    if (clsGlobal.bForceNormalization == true)
                    {
                        //Decode the incoming string
                        string s = System.Text.Encoding.UTF8.GetString(b, 0, lret);
                        //Normalize it
                        return System.Text.Encoding.UTF8.GetBytes(s.SmartNormalize(clsGlobal.UseNormalization));
                    }
                    else
                    {
                        return b;
                    }
                }
                else
                {
                    return b;
                }
            }
            else
            {
                return b;
            }
        }

        /// <summary>
        /// Copies a file to a destination, normalizing its data when the
        /// encoding is UTF-8 and normalization is forced.
        /// </summary>
        public static void NormalizeFile(this string spath, string sdest, System.Text.Encoding pEncoding)
        {
            if (pEncoding != null && pEncoding.CodePage == System.Text.Encoding.UTF8.CodePage)
            {
                if (clsGlobal.bForceNormalization == true)
                {
                    // Reads in batches of 5000 lines without byte order mark detection; AppendLine
                    // ends every line with Environment.NewLine, so line endings are rewritten and
                    // the output ends with a newline.
                    StreamReader sr = new StreamReader(spath, pEncoding, false);
                    StreamWriter sw = new StreamWriter(sdest, false, pEncoding);
                    int size = 5000;
                    int count = 0;
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(15000);
                    while (sr.Peek() > -1)
                    {
                        sb.AppendLine(sr.ReadLine());
                        count = count + 1;
                        if (count >= size)
                        {
                            sw.Write(sb.ToString().WrapNormalization(pEncoding));
                            count = 0;
                            sb.Clear();
                        }
                    }
                    // Writes the last partial batch; an empty source gives an empty destination.
                    if (sb.Length > 0)
                    {
                        sw.Write(sb.ToString().WrapNormalization(pEncoding));
                    }
                    sr.Close();
                    sw.Close();
                }
                else
                {
                    // Without forced normalization, or for other encodings, the file is copied
                    // unchanged, overwriting sdest.
                    System.IO.File.Copy(spath, sdest, true);
                }
            }
            else
            {
                System.IO.File.Copy(spath, sdest, true);
            }
        }

        /// <summary>
        /// Returns the text "null" for null or empty input. A call with no arguments binds here,
        /// since C# prefers the overload that needs no default argument.
        /// </summary>
        public static string ToSafeString(this string s)
        {
            if (string.IsNullOrEmpty(s) == true)
            {
                return "null";
            }
            else
            {
                return s.ToString();
            }

        }

        /// <summary>
        /// Runs ConvertUTF8String, then getMnemonics on its result, then turns each "{dollar}"
        /// token into "$".
        /// </summary>
        public static string Convert2MARC8(this string s)
        {
            helpers h = new helpers();
            mengine60.mengine60 m = h.CreateMARCEngine();
            string data = m.ConvertUTF8String(s);
            data = m.getMnemonics(data);
            data = data.Replace("{dollar}", "$");
            return data;
        }

        /// <summary>
        /// Feeds the string's code page 1252 bytes to the Ude detector and returns true only when
        /// it names "utf-8" in any letter case. Errors inside the try give false; the encoding call
        /// precedes the try.
        /// </summary>
        public static bool IsUTF8(this string s)
        {
            bool ret = false;
            byte[] d = System.Text.Encoding.GetEncoding(1252).GetBytes(s);
            try
            {
                MemoryStream ms = new MemoryStream(d);
                Ude.CharsetDetector cs = new Ude.CharsetDetector();
                cs.Feed(ms);
                
                cs.DataEnd();
                if (cs.Charset != null)
                {
                    if (cs.Charset.ToLower() == "utf-8")
                    {
                        ret = true;
                    }
                }
                else
                {
                    ret = false;
                }
            }
            catch
            { }
            return ret;
        }
        /// <summary>
        /// With bNullIsBlank true, null or empty input gives "" instead of "null".
        /// </summary>
        public static string ToSafeString(this string s, bool bNullIsBlank = false)
        {
            if (string.IsNullOrEmpty(s) == true)
            {
                if (bNullIsBlank == false)
                {
                    return "null";
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return s;
            }

        }

        public static bool Invert(this bool b)
        {
            if (b == true)
                return false;
            else
                return true;
        }


    }
}
