/*
 * Turns plain text into HTML-escaped markup and builds HTML pages from template files in an "html"
 * folder under the module folder. GetHtmlComponentText loads a template through
 * GetComponentFileName and GetComponentFileText, removes DROP blocks, then inlines style and
 * script files that INSERT markers name. If the main template cannot be read, it returns a
 * generated error page showing the escaped path. All methods are static and share no state.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;

namespace galveRa
{
    public class NavHtmlTools
    {
        // *********************************************************
        // Baut in Plaintext Zeilenumbrüche, <, >, " und & um.
        // *********************************************************
        static public string PlainTextToHtml(string bsPlain)
        {
            StringBuilder sb = new StringBuilder("");
            // Starting from '\0' means a leading space is written as a plain space. Null input
            // gives an empty string.
            char charBefore = '\0';
            if (bsPlain != null)
            {
                for (int i = 0; i < bsPlain.Length; i++)
                {
                    sb.Append(GetHtmlFromChar(bsPlain[i], charBefore));
                    charBefore = bsPlain[i];
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The result depends on the previous character as well. Dropping '\r' turns "\r\n" into a
        /// single &lt;br/&gt;, and a space right after a line break becomes &amp;nbsp;. For
        /// example, "a\r\n b" gives "a&lt;br/&gt;&amp;nbsp;b".
        /// </summary>
        static public string GetHtmlFromChar(char c, char charBefore_c = '\0')
        {
            switch (c)
            {
                case '\0':
                case '\r':
                    return "";
                case '\n':
                case '\f':
                    return "<br/>";
                case '<':
                    return "&lt;";
                case '>':
                    return "&gt;";
                case '"':
                    return "&quot;";
                case '&':
                    return "&amp;";
                case '\t':
                case ' ':
                    // Only a space or tab after another whitespace character becomes &nbsp;, so
                    // runs survive HTML whitespace collapsing while the first one can still wrap:
                    // "a  b" gives "a &nbsp;b". A tab counts as one space.
                    if (charBefore_c == '\t' || charBefore_c == '\n' || charBefore_c == '\f' || charBefore_c == '\r' || charBefore_c == ' ')
                    {
                        return "&nbsp;";
                    }
                    return " ";

                default:
                    // Characters 32 to 127 pass through unchanged. Everything else becomes a
                    // numeric reference, including control characters not handled above and all
                    // non-ASCII text: 'é' gives "&#233;".
                    if (c >= ' ' && c <= 127)
                    {
                        return c.ToString();
                    }
                    return "&#" + (int)(c) + ";";
            }
        }

        static public string GetComponentFileName(string bsFileName, string prefix = "")
        {
            // The prefix is placed directly before the name, so it must bring its own trailing
            // separator. For example, prefix "html\" and name "X86toXR_main.html" give "<module
            // folder>\html\X86toXR_main.html".
            return NavSystemTools.GetModuleFolder() + @"\" + prefix + bsFileName;
        }

        static public string GetComponentFileText(string bsFileName)
        {
            // Any exception, such as a missing file or denied access, becomes a null return rather
            // than propagating, so callers must test for null.
            try
            {
                System.IO.StreamReader srHtml = new System.IO.StreamReader(bsFileName, Encoding.UTF8);
                string bsHtml = srHtml.ReadToEnd();
                srHtml.Close();
                return bsHtml;
            }
            catch
            {
                return null;
            }
        }

        // -----------------------------
        // methode liefert - falls sie rückkehrt -
        // immer html-string zurück
        // -----------------------------
        static public string GetHtmlComponentText(string bsFileName)
        {
            string folder = @"html\";

            // Only the main template gets the "X86toXR_" prefix. Files named by INSERT markers are
            // looked up in the same folder without it.
            string filepath = GetComponentFileName("X86toXR_" + bsFileName, folder);

            string compText = GetComponentFileText(filepath);
            if (compText == null)
            {
                StringBuilder sbs = new StringBuilder();
                sbs.AppendLine(@"<!DOCTYPE html>");
                sbs.AppendLine(@"<html><head></head><body>");
                sbs.AppendLine(@"<h1 align=""center"">Fehler</h1>");
                sbs.AppendLine(@"<div align=""center"">");
                sbs.AppendLine(@"<b>Eine notwendige Komponente wurde nicht gefunden.</b><br/><br/>");
                sbs.AppendLine(@"<pre>");
                // The path is escaped so that backslashes and any markup characters in it show
                // literally in the error page.
                sbs.AppendLine(PlainTextToHtml(filepath));
                sbs.AppendLine(@"</div></pre></body></html>");
                return sbs.ToString();
            }

            // This removes everything from "<!--DROP" through the next "END-->". idx stays at the
            // cut point because the following text shifts into place there. If no terminator
            // follows, the loop stops and the rest of the text is left as it is.
            int idx = 0;
            while ((idx = compText.IndexOf("<!--DROP", idx)) >= 0)
            {
                int end, start = idx;
                end = compText.IndexOf("END-->", idx);
                if (end > start)
                {
                    compText = compText.Substring(0, start) + compText.Substring(end + "END-->".Length);
                }
                else
                {
                    break;
                }
            }

            // Text between the marker and "END-->", with surrounding whitespace trimmed, is taken
            // as a file name. That file is wrapped in a style element. If it cannot be read, the
            // null result concatenates as empty, leaving an empty style block.
            idx = 0;
            while ((idx = compText.IndexOf("<!--INSERT-style", idx)) >= 0)
            {
                int end, start = idx;
                end = compText.IndexOf("END-->", idx);
                if (end > start)
                {
                    // For example, "<!--INSERT-style main.css END-->" yields the name "main.css".
                    string str = compText.Substring(start + "<!--INSERT-style".Length, end - (start + "<!--INSERT-style".Length)).TrimEnd().TrimStart();
                    string insertFilepath = NavHtmlTools.GetComponentFileName(str, folder);
                    string inserted = "<style>\r\n" + NavHtmlTools.GetComponentFileText(insertFilepath) + "\r\n</style>";
                    compText = compText.Substring(0, start) + inserted + compText.Substring(end + "END-->".Length);
                    // Moving past the inserted text keeps markers inside the inlined file from
                    // being expanded by this pass.
                    idx = idx + inserted.Length;
                }
                else
                {
                    break;
                }
            }
            idx = 0;
            // This works like the style pass but wraps the file in a script element. Because it
            // rescans from the start, it also sees any script markers inside text the style pass
            // inlined.
            while ((idx = compText.IndexOf("<!--INSERT-script", idx)) >= 0)
            {
                int end, start = idx;
                end = compText.IndexOf("END-->", idx);
                if (end > start)
                {
                    string str = compText.Substring(start + "<!--INSERT-script".Length, end - (start + "<!--INSERT-script".Length)).TrimEnd().TrimStart();
                    string insertFilepath = NavHtmlTools.GetComponentFileName(str, folder);
                    string inserted = "<script>\r\n" + NavHtmlTools.GetComponentFileText(insertFilepath) + "\r\n</script>";
                    compText = compText.Substring(0, start) + inserted + compText.Substring(end + "END-->".Length);
                    idx = idx + inserted.Length;
                }
                else
                {
                    break;
                }
            }

            return compText;
        }

    }
}
