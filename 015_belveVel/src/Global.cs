/*
 * Static helpers used across the program: culture-independent number parsing and formatting, unit
 * and colour conversion, fixed-width string slicing, stream copying, registry lookups for MIME
 * types and font keys, Windows Forms file dialogs and recursive directory creation. The methods
 * keep no shared state and can be called in any order. The only internal call is CreateDirEx
 * calling itself on the parent path. StringCompare gives a plain character-by-character ordering
 * that other code can rely on regardless of the current culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

using Microsoft.Win32;

using System.Windows.Forms;
using System.Xml.Linq;

#pragma warning disable CS1591

namespace belveVel
{
    public sealed class Global
    {
        // Den XML-Escape für Attributwerte berücksichtigen
        internal static string MakeXmlAttribute(string sName, string sValue)
        {
            // XAttribute.ToString returns the name, an equals sign and the value in quotes with
            // XML escaping applied. For example, ("a", "x<y") gives a="x&lt;y".
            XAttribute at = new XAttribute(sName, sValue);
            return at.ToString();
        }

        public static double StringToDouble(string bsParam)
        {
            // The argument must not be null, because Trim is called on it first. Whitespace-only
            // input ends up empty and returns 0.
            bsParam = bsParam.Trim();
            if (string.IsNullOrEmpty(bsParam))
            {
                return 0;
            }

            // Nummernsequenz in bsNumbers extrahieren
            // Zahl hat maximal irgendwo ein + oder -, ein . und ein ,
            StringBuilder bsNumbers = new StringBuilder(30);
            // b_IsNumber becomes true at the first sign or digit. After that, any further '-' is
            // dropped and '+' is never copied, so "12-3" is reduced to "123".
            bool b_IsNumber = false;
            int n_Commas = 0;
            // b_DecimalSeparatorDot is reassigned at every comma and records whether any dot came
            // before it. Dots before a comma are then read as thousands separators.
            bool b_DecimalSeparatorDot = false;
            int n_Dots = 0;

            // Only digits, the first sign, dots and commas are kept, and all other characters are
            // skipped. For example, "EUR 12,50" collects "12,50", and with no dot before the comma
            // it becomes "12.50", which parses as 12.5.
            foreach (char c in bsParam)
            {
                switch (c)
                {
                    case '-':
                        if (!b_IsNumber)
                        {
                            bsNumbers.Append(c);
                            b_IsNumber = true;
                        }
                        continue;

                    case '+':
                        if (!b_IsNumber)
                        {
                            b_IsNumber = true;
                        }
                        continue;

                    case ',':
                        bsNumbers.Append(c);
                        n_Commas++;
                        b_DecimalSeparatorDot = n_Dots > 0;
                        continue;

                    case '.':
                        bsNumbers.Append(c);
                        n_Dots++;
                        break;

                    default:
                        if (c >= '0' && c <= '9')
                        {
                            bsNumbers.Append(c);
                            b_IsNumber = true;
                        }
                        continue;
                }
            }

            string strParam = bsNumbers.ToString();

            // Trace for "1.234,5": a dot was seen before the comma, so the dots are removed,
            // giving "1234,5". The comma then becomes the decimal point, giving "1234.5" and the
            // result 1234.5.
            if (n_Commas > 0)
            {
                if (b_DecimalSeparatorDot)
                {
                    strParam = strParam.Replace(".", "");
                }
                strParam = strParam.Replace(",", ".");
            }

            if (string.IsNullOrEmpty(strParam))
            {
                // Es gibt keine Zahl
                return 0;
            }

            try
            {
                // Parsing with the invariant culture makes '.' the decimal point. Any collected
                // text that still does not parse, such as "1.2.3", falls into the catch and
                // returns 0.
                return double.Parse(strParam, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        internal static string DoubleToString(double dValue)
        {
            // "F" with the invariant culture uses two decimals and a dot, so 3.14159 gives "3.14".
            return dValue.ToString("F", CultureInfo.InvariantCulture);
        }

        // RGB stellt HTML-Farbwert aus den RGB-Bestandteilen zusammen (0 <= .. <= 255 )
        internal static string RgbToString(int r, int g, int b) => "#FF" + ((r << 16) + (g << 8) + b).ToString("X6");
        
        // Umrechnung Zentimeter in Pixeln
        internal static double Cm2Px(double cm) => 96 * (cm / 2.54);

        // Umrechnung Zentimeter in Points: 1/72 Zoll
        internal static double Cm2Pnt(double cm) => 72 * (cm / 2.54);

        /// <summary>
        /// Both streams are rewound to position 0 first, so both must support Seek. Data is copied
        /// in 64 KiB chunks until Read returns 0, and the total number of bytes written is
        /// returned.
        /// </summary>
        internal static int CopyStream(Stream dstStream, Stream srcStream)
        {
            byte[] pBuffer = new byte[65536];
            int nBufferSize = 65536;
            int nRead;
            int nWritten = 0;

            srcStream.Seek(0, SeekOrigin.Begin);
            dstStream.Seek(0, SeekOrigin.Begin);
            while ((nRead = srcStream.Read(pBuffer, 0, nBufferSize)) > 0)
            {
                dstStream.Write(pBuffer, 0, nRead);
                nWritten += nRead;
            }
            return nWritten;
        }

        internal static string Left(string s, int n)
        {
            // The result always has n characters: Left("ab", 4) gives "ab  " and Left("abcdef", 3)
            // gives "abc".
            if (s.Length < n)
            {
                return s.PadRight(n);
            }
            return s.Substring(0, n);
        }

        internal static string Right(string s, int n)
        {
            // Right mirrors Left: Right("ab", 4) gives "  ab" and Right("abcdef", 3) gives "def".
            int length = s.Length;
            if (length < n)
            {
                return s.PadLeft(n);
            }
            return s.Substring(length-n, n);
        }

        //------------------------------------
        // Execute operating specific functions

        internal static string GetMimeType(string Filename)
        {
            string ext;
            RegistryKey reg;
            object contentType;

            // The extension is lowercased, so "x.PDF" looks up ".pdf" under HKEY_CLASSES_ROOT and
            // reads its "Content Type" value. If the key or the value is missing,
            // "application/unknown" is returned.
            ext = Path.GetExtension(Filename).ToLower();
            reg = Registry.ClassesRoot.OpenSubKey(ext, false);
            if (reg != null)
            {
                contentType = reg.GetValue("Content Type");
                if (contentType != null)
                  return contentType.ToString();
            }
            return "application/unknown";
        }

        // Bildet den Schlüssel eines Fonts für die Registry
        internal static string MakeFontKey(string FontName, bool bBold, bool bItalic, bool bWithAttributes = true, bool bShortKey = false)
        {
            var font_registry_tag_adjust_bold = " bold";
            var font_registry_tag_adjust_italic = " italic";

            // The name is lowercased, " (truetype)" is removed and the German style words are
            // mapped to " bold" and " italic". s2 and s3 then strip those tags again, so comparing
            // s1, s2 and s3 shows which styles the name itself carried.
            var s1 = FontName.ToLower().
                Replace(" (truetype)", "").
                Replace(" fett", font_registry_tag_adjust_bold).
                Replace(" kursiv", font_registry_tag_adjust_italic);
            var s2 = s1.
                Replace(font_registry_tag_adjust_bold, "");
            var s3 = s2.
                Replace(font_registry_tag_adjust_italic, "");

            // With bShortKey only the first word is kept. For example, "Times New Roman" with
            // bBold becomes "times bold", and without bShortKey it becomes "times new roman bold".
            var result = new StringBuilder((bShortKey ? (s1 + " ").Split(' ')[0] : s1));
            if (bWithAttributes)
            {
                // The bold and italic tags are appended when they were requested by flag or found
                // in the name. When bWithAttributes is false, no tag is appended at all.
                if (s1 != s2 || bBold)
                {
                    result.Append(font_registry_tag_adjust_bold);
                }
                if (s2 != s3 || bItalic)
                {
                    result.Append(font_registry_tag_adjust_italic);
                }
            }
            return result.ToString();
        }

        internal static RegistryKey OpenFontKey()
        {
            const string os_registry_path = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts"; // in HKEY_LOCAL_MACHINE
            // The fonts key under HKEY_LOCAL_MACHINE is opened read-only. The result is null if
            // the key does not exist; otherwise the caller receives the open key and must close
            // it.
            return Registry.LocalMachine.OpenSubKey(os_registry_path, false);
        }

        // invoke CommonDialog:OpenFile
        public static string AskOpenFileName(string bsFileName, string bsExtension)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            // For bsExtension "pdf" the filter reads "pdf-Dateien (*.pdf)|*.pdf|alle Dateien
            // (*.*)|*.*", so the given extension is listed first.
            dlg.Filter = bsExtension + "-Dateien (*." + bsExtension + ")|*." + bsExtension +
                "|alle Dateien (*.*)|*.*";
            dlg.FileName = bsFileName;
            dlg.CheckFileExists = true;
            dlg.DereferenceLinks = true;
            dlg.Multiselect = false;
            dlg.Title = "Datei öffnen...";

            // If the user cancels, an empty string is returned, so callers test for "" rather than
            // null.
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return "";
            }
            return dlg.FileName;
        }

        // Speicherdialog für Datei
        public static string AskSaveFileName(string bsFileName, string bsExtension)
        {
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Filter = bsExtension + "-Dateien (*." + bsExtension + ")|*." + bsExtension +
                "|alle Dateien (*.*)|*.*";
            dlg.FileName = bsFileName;
            dlg.OverwritePrompt = true;
            dlg.Title = "Datei speichern...";

            // The dialog opens in the directory part of the proposed file name.
            string path = Path.GetDirectoryName(bsFileName);
            if (!string.IsNullOrEmpty(bsFileName))
            {
                dlg.InitialDirectory = path;
            }

            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return "";
            }
            return dlg.FileName;
        }

        // Verzeichnisname mit abschließendem Backslash
        internal static string CheckedFolderName(string bsName)
        {
            // "C:\tmp" becomes "C:\tmp\". Null, empty and already terminated names are returned
            // unchanged.
            if (!string.IsNullOrEmpty(bsName) && bsName[bsName.Length - 1] != '\\')
            {
                bsName = bsName + "\\";
            }
            return bsName;
        }

        // Datei löschen
        internal static void DropFile(string bsName)
        {
            // Every exception from File.Delete is swallowed, so the caller cannot tell whether the
            // file is gone.
            try
            {
                File.Delete(bsName);
            }
            catch (Exception)
            {
            }
        }

        internal static bool CreateDirEx(string lpName, bool bAsk)
        {
            // Trace for "C:\a\b\": the trailing backslash is cut off, and the loop below finds
            // "C:\a\" as the parent. The recursion then reduces that parent to "C:\" and then to
            // "C:", which counts as existing. "C:\a" and "C:\a\b" are then created in that order.
            if (lpName.Length > 2 && lpName[lpName.Length - 1] == '\\')
            {
                lpName = lpName.Substring(0, lpName.Length - 1);
            }

            // A bare drive such as "C:" or the UNC prefix "\\" counts as existing and ends the
            // recursion.
            if (lpName.Length == 2)
            {
                if (lpName == "\\\\" || lpName.Substring(1) == ":")
                {
                    return true;
                }
            }

            if (Directory.Exists(lpName))
            {
                return true;
            }

            // Only the outermost call can ask the user, because the recursive calls pass false.
            // The user therefore sees at most one question per request.
            if (bAsk)
            {
                if (MessageBox.Show("Das Verzeichnis " + lpName + " existiert nicht. " + "" +
                    "Soll es jetzt angelegt werden?", "Verzeichins anlegen", MessageBoxButtons.YesNo) !=
                    DialogResult.Yes)
                {
                    return false;
                }
            }

            int n;
            // The loop stops above index 2, so the leading characters of "C:\" or "\\" are never
            // taken as a parent separator.
            for (n = lpName.Length; n > 2; n--)
            {
                if (lpName[n - 1] == '\\' || lpName[n - 1] == '\\')
                {
                    break;
                }
            }
            if (n > 2 && !CreateDirEx(lpName.Substring(0, n), false))
            {
                return false;
            }

            try
            {
                Directory.CreateDirectory(lpName);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        // Ersatz für string.compare, weil die nicht das regionale Culture-Flag berücksichtigt
        internal static int StringCompare(string s1, string s2)
        {
            // Characters are compared by their UTF-16 code values. If one string is a prefix of
            // the other, the shorter one sorts first, so "abc" against "abcd" gives -1.
            int l1 = s1.Length;
            int l2 = s2.Length;
            for (int n = 0; n < l1 && n < l2; n++)
            {
                if (s1[n] > s2[n])
                {
                    return 1;
                }
                else if (s1[n] < s2[n])
                {
                    return -1;
                }
            }
            if (l1 > l2)
            {
                return 1;
            }
            else if (l1 < l2)
            {
                return -1;
            }
            return 0;
        }
    }
} // namespace belveVel
