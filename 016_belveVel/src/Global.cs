/*
 * A collection of static helpers used across the program. They handle number and color formatting,
 * centimeter-to-pixel and centimeter-to-point conversion, stream copying, fixed-width strings, and
 * MIME and font lookups in the Windows registry. They also normalize font names into comparison
 * keys and wrap file dialogs and directory creation. The methods keep no shared state.
 */
using System;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml.Linq;

namespace belveVel
{
    sealed class Global
    {
        /// <summary>
        /// Returns the attribute as name="value" text, with the value XML-escaped by XAttribute.
        /// </summary>
        static internal string MakeXmlAttribute(String sName, String sValue)
        {
            XAttribute oAttribute = new XAttribute(sName, sValue);
            string s = oAttribute.ToString();
            return s;
        }

        /// <summary>
        /// A lenient parser that accepts both comma and point decimals. bsParam must not be null,
        /// because Trim is called on it.
        /// </summary>
        public static double StringToDouble(String bsParam)
        {
            bsParam = bsParam.Trim();
            if (String.IsNullOrEmpty(bsParam)) return 0.0;

            StringBuilder numberBuilder = new StringBuilder(30);
            bool bFoundSign = false;
            int nDelimiter = 0;
            bool bThousand = false;

            int posDecimal = 0;

            // Only digits, signs and separators are kept; all other characters are dropped. A sign
            // counts only before the first digit, so "5-3" reads as "53", and "+" is consumed
            // without being appended.
            foreach (char ch in bsParam)
            {
                if (ch >= '0' && ch <= '9')
                {
                    numberBuilder.Append(ch);
                    bFoundSign = true;
                }
                else
                {
                    switch (ch)
                    {
                        case '-':
                            if (bFoundSign) continue;
                            numberBuilder.Append(ch);
                            bFoundSign = true;
                            break;

                        case '+':
                            if (bFoundSign) continue;
                            bFoundSign = true;
                            break;

                        case ',':
                            numberBuilder.Append(ch);
                            nDelimiter++;
                            // A comma after a point means the point was a thousands separator. For
                            // example, "1.234,5" becomes "1234,5" and then "1234.5".
                            bThousand = (posDecimal > 0); // Tausendertrennzeichen ist dann "."
                            break;
                        case '.':
                            numberBuilder.Append(ch);
                            posDecimal++;
                            break;

                        default:
                            continue;
                    }
                }
            }
            String sNumber = numberBuilder.ToString();

            if (nDelimiter > 0)
            {
                if (bThousand) sNumber = sNumber.Replace(".", "");
                // With any comma present, commas become the decimal point: "12,5" becomes 12.5.
                sNumber = sNumber.Replace(",", ".");
            }

            if (String.IsNullOrEmpty(sNumber))
            {
                return 0.0;
            }
            try
            {
                // Any string Double.Parse rejects, such as one with two points, yields 0.0.
                return Double.Parse(sNumber, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        internal static String DoubleToString(Double dValue)
        {
            // Two decimals with an invariant point: 3.14159 becomes "3.14".
            return dValue.ToString("F", CultureInfo.InvariantCulture);
        }

        internal static String RgbToString(int r, int g, int b)
        {
            // Opaque ARGB hex with components expected in 0..255. For example, (255,128,0) gives
            // 0xFF8000, which becomes "#FFFF8000".
            return "#FF" + ((r << 16) + (g << 8) + b).ToString("X6");
        }

        internal static double Cm2Px(double cm)
        {
            // Uses 96 pixels per inch and 2.54 cm per inch, so 21 cm gives about 793.7 px.
            return 96.0 * (cm / 2.54);
        }

        internal static double Cm2Pnt(double cm)
        {
            // Uses 72 points per inch, so 21 cm gives about 595.3 pt.
            return 72.0 * (cm / 2.54);
        }

        /// <summary>
        /// Both streams must be seekable. Both are rewound, so the copy always takes all of the
        /// source and writes from the start of the destination. Returns the number of bytes copied.
        /// </summary>
        internal static Int32 CopyStream(System.IO.Stream dstStream, System.IO.Stream srcStream)
        {
            byte[] buffer = new byte[65536];
            int read;
            Int32 summe = 0;
            srcStream.Seek(0, System.IO.SeekOrigin.Begin);
            dstStream.Seek(0, System.IO.SeekOrigin.Begin);
            while ((read = srcStream.Read(buffer, 0, 65536)) > 0)
            {
                dstStream.Write(buffer, 0, read);
                summe += read;
            }
            return summe;
        }

        internal static String Left(String s, Int32 n)
        {
            // The result always has exactly n characters: Left("ab",4) gives "ab  ".
            if (s.Length < n) return s.PadRight(n, ' ');
            return s.Substring(0, n);
        }

        internal static String Right(String s, Int32 n)
        {
            Int32 l = s.Length;
            // Right("abc",2) gives "bc", and short strings are padded on the left.
            if (l < n) return s.PadLeft(n, ' ');
            return s.Substring(l - n, n);
        }

        internal static string GetMimeType(string Filename)
        {
            string mime = "application/unknown";
            string ext = System.IO.Path.GetExtension(Filename).ToLower();
            // Looks up HKEY_CLASSES_ROOT\.ext and its "Content Type" value. If the key or value is
            // missing, the result stays "application/unknown".
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext, false);
            if (rk != null)
            {
                object objContentType = rk.GetValue("Content Type");
                if (objContentType != null)
                    mime = objContentType.ToString();
            }
            return mime;
        }

        /// <summary>
        /// Lowercases the name, drops " (truetype)", and translates " fett"/" kursiv" into "
        /// bold"/" italic". With bWithAttributes, a style found anywhere or requested by flag is
        /// appended at the end even if already present: "Arial Fett" becomes "arial bold bold",
        /// while ("Arial", true, false) gives "arial bold". With bShortKey, only the first word
        /// precedes the suffixes.
        /// </summary>
        internal static String MakeFontKey(String FontName, bool bBold, bool bItalic, bool bWithAttributes = true, bool bShortKey = false)
        {
           String CheckFont;
            String sKeyBold = " bold";
            String sKeyItalic = " italic";

            CheckFont = 
                FontName.ToLower().Replace(" (truetype)", "")
                .Replace(" fett", sKeyBold)
                .Replace(" kursiv",sKeyItalic);

            String sTestBold = CheckFont.Replace(sKeyBold, "");
            String sTestItalic = sTestBold.Replace(sKeyItalic, "");
            StringBuilder ret = new StringBuilder(bShortKey ? (CheckFont + " ").Split(' ')[0] : CheckFont);

            if (bWithAttributes)
            {
                if (CheckFont != sTestBold | bBold ) ret.Append(sKeyBold);
                if (sTestBold != sTestItalic| bItalic ) ret.Append(sKeyItalic);
            }
            return ret.ToString();
        }

        // Liefert den SubKey HKLM\...\CurrentVersion\Fonts
        // Liste aller installierten fonts (Reihenfolge beachten nach der Installationsreihenfolge)
        internal static RegistryKey OpenFontKey()
        {
            // Opens the key read-only; the result is null if the key is absent.
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", false);
        }

        public static String AskOpenFileName(String bsFileName, String bsExtension)
        {
            System.Windows.Forms.OpenFileDialog xDialog = new System.Windows.Forms.OpenFileDialog();
            // For "pdf", the filter reads "pdf-Dateien (*.pdf)|*.pdf|alle Dateien (*.*)|*.*".
            // Cancelling returns "".
            xDialog.Filter = bsExtension + "-Dateien (*." + bsExtension + ")|*." + bsExtension + "|alle Dateien (*.*)|*.*";
            xDialog.FileName = bsFileName;
            xDialog.CheckFileExists = true;
            xDialog.DereferenceLinks = true;
            xDialog.Multiselect = false;
            xDialog.Title = "Datei öffnen...";
            if (xDialog.ShowDialog() != DialogResult.OK) return "";
            return xDialog.FileName;
        }

        public static String AskSaveFileName(String bsFileName, String bsExtension)
        {
            System.Windows.Forms.SaveFileDialog xDialog = new System.Windows.Forms.SaveFileDialog();
            xDialog.Filter = bsExtension + "-Dateien (*." + bsExtension + ")|*." + bsExtension + "|alle Dateien (*.*)|*.*";
            xDialog.FileName = bsFileName;
            xDialog.OverwritePrompt = true;
            xDialog.Title = "Datei speichern...";
            // The dialog starts in the directory of the proposed file name.
            String sPath = Path.GetDirectoryName(bsFileName);
            if (!String.IsNullOrEmpty(bsFileName)) xDialog.InitialDirectory= sPath;
            if (xDialog.ShowDialog() != DialogResult.OK) return "";
            return xDialog.FileName;
        }

        internal static String CheckedFolderName(String bsName)
        {
            if (!String.IsNullOrEmpty(bsName))
            {
                // Appends a backslash only when missing. Null and "" are returned unchanged.
                if (bsName[bsName.Length - 1] != '\\') bsName += "\\";
            }
            return bsName;
        }

        internal static void DropFile(String bsName)
        {
            try
            {
                // Any deletion error is ignored.
                System.IO.File.Delete(bsName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates a directory and all missing parents, recursively, asking the user first if bAsk
        /// is set. A trailing backslash is removed, and a bare drive such as "C:" or "\\\\" counts
        /// as existing.
        /// </summary>
        internal static bool CreateDirEx(String lpName, bool bAsk)
        {
            if (lpName.Length > 2) if (lpName[lpName.Length - 1] == '\\') lpName = lpName.Substring(0, lpName.Length - 1);
            if (lpName.Length == 2) if (lpName == "\\\\" || lpName.Substring(1) == ":") return true;
            if (System.IO.Directory.Exists(lpName)) return true;

            if (bAsk)
            {
                if (System.Windows.Forms.MessageBox.Show("Das Verzeichnis " + lpName +
                                                      " existiert nicht. Soll es jetzt angelegt werden?",
                                                      "Verzeichins anlegen", System.Windows.Forms.MessageBoxButtons.YesNo)
                                                      != System.Windows.Forms.DialogResult.Yes)
                    return false;
            }

            int i = lpName.Length;
            while ((i > 2) && ((lpName[i - 1] != '\\') || (lpName[i - 1] != '\\'))) i--;
            // Parents are created without asking, even when bAsk was set for the target.
            if (!CreateDirEx(lpName.Substring(0, i), false)) return false;

            try
            {
                System.IO.Directory.CreateDirectory(lpName);
            }
            catch (Exception)
            {
                // A failure to create the directory is reported as false instead of an exception.
                return false;
            }
            return true;
        }


        /// <summary>
        /// Vergleicht zwei Strings zeichenweise (ordinal)
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        internal static int StringCompare(String s1, String s2)
        {
            // Compares UTF-16 code units. When one string is a prefix of the other, the shorter
            // sorts first: ("ab","abc") gives -1.
            int x;
            int x1 = s1.Length;
            int x2 = s2.Length;
            for (x = 0; x < x1 && x < x2; x++)
            {
                if (s1[x] > s2[x]) return 1;
                if (s1[x] < s2[x]) return -1;
            }
            if (x1 > x2) return 1;
            if (x1 < x2) return -1;
            return 0;
        }
    }
}
