using PdfSharp.Fonts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace belveVel.Pdf
{
    /// <summary>
    /// Font resolver for PDFsharp: finds the TrueType files of a family in the system font folders
    /// (Windows' Fonts folder, /usr/share/fonts, ~/.fonts) by the family and style names inside the
    /// files. A family that is not installed takes a sans, serif or monospaced family that is;
    /// a missing bold or italic face is simulated.
    /// </summary>
    internal sealed class CFontResolver : IFontResolver
    {
        // key "family|bold|italic" (lower case) -> file
        private readonly Dictionary<string, string> m_Faces = new Dictionary<string, string>();
        private readonly HashSet<string> m_Families = new HashSet<string>();

        public CFontResolver()
        {
            string[] folders = {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts", "/usr/local/share/fonts",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts") };
            foreach (string folder in folders)
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                    continue;
                foreach (string file in Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories))
                {
                    string ext = Path.GetExtension(file).ToLower();
                    if (ext != ".ttf" && ext != ".otf")
                        continue;
                    string family, style;
                    if (!ReadNames(file, out family, out style))
                        continue;
                    style = style.ToLower();
                    // Only the plain faces: "Condensed", "Light" and the like stay out.
                    if (style.Replace("bold", "").Replace("italic", "").Replace("oblique", "")
                        .Replace("regular", "").Replace("book", "").Trim() != "")
                        continue;
                    string key = Key(family, style.Contains("bold"), style.Contains("italic") || style.Contains("oblique"));
                    if (!m_Faces.ContainsKey(key))
                        m_Faces.Add(key, file);
                    m_Families.Add(family.ToLower());
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string family = familyName.ToLower();
            if (!m_Families.Contains(family))
                family = Substitute(family);
            if (family == null)
                return null;
            string key = Key(family, bold, italic);
            if (m_Faces.ContainsKey(key))
                return new FontResolverInfo(key);
            if (bold && m_Faces.ContainsKey(Key(family, true, false)))
                return new FontResolverInfo(Key(family, true, false), false, italic);
            if (m_Faces.ContainsKey(Key(family, false, false)))
                return new FontResolverInfo(Key(family, false, false), bold, italic);
            return null;
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(m_Faces[faceName]);
        }

        private static string Key(string family, bool bold, bool italic)
        {
            return family.ToLower() + "|" + (bold ? "b" : "") + "|" + (italic ? "i" : "");
        }

        /// <summary>Courier and *mono* take a monospaced family, Times and *serif* a serif one, all others a sans.</summary>
        private string Substitute(string family)
        {
            string[] candidates;
            if (family.Contains("courier") || family.Contains("mono") || family.Contains("consol"))
                candidates = new[] { "courier new", "liberation mono", "dejavu sans mono", "freemono" };
            else if (family.Contains("times") || (family.Contains("serif") && !family.Contains("sans")) || family.Contains("georgia"))
                candidates = new[] { "times new roman", "liberation serif", "dejavu serif", "freeserif" };
            else
                candidates = new[] { "arial", "liberation sans", "dejavu sans", "freesans" };
            foreach (string c in candidates)
                if (m_Families.Contains(c))
                    return c;
            foreach (string c in m_Families)
                return c;
            return null;
        }

        /// <summary>Reads family (name id 1) and subfamily (name id 2) from a font file's name table.</summary>
        private static bool ReadNames(string file, out string family, out string style)
        {
            family = style = null;
            try
            {
                byte[] b = File.ReadAllBytes(file);
                int numTables = U16(b, 4);
                for (int t = 0; t < numTables; t++)
                {
                    int rec = 12 + 16 * t;
                    if (Encoding.ASCII.GetString(b, rec, 4) != "name")
                        continue;
                    int table = (int)((uint)U16(b, rec + 8) << 16 | (uint)U16(b, rec + 10));
                    int count = U16(b, table + 2);
                    int strings = table + U16(b, table + 4);
                    for (int i = 0; i < count; i++)
                    {
                        int r = table + 6 + 12 * i;
                        int platform = U16(b, r), nameId = U16(b, r + 6);
                        if (nameId != 1 && nameId != 2)
                            continue;
                        int len = U16(b, r + 8), off = strings + U16(b, r + 10);
                        string value = platform == 3 || platform == 0 ?
                            Encoding.BigEndianUnicode.GetString(b, off, len) :
                            Encoding.ASCII.GetString(b, off, len);
                        // Windows-platform names win over the Macintosh ones.
                        if (nameId == 1 && (family == null || platform == 3))
                            family = value;
                        if (nameId == 2 && (style == null || platform == 3))
                            style = value;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return family != null && style != null;
        }

        private static int U16(byte[] b, int i)
        {
            return (b[i] << 8) | b[i + 1];
        }
    }
}
