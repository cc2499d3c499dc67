/*
 * Describes one font as used in the XPS package: the alias it was requested under, the font file
 * found for it, and its face name. " Bold" and " Italic" are appended to the face name when the
 * font reference reports them. The package URI is set after embedding. The alias-only constructor
 * searches the installed fonts for the nearest match; if none is found, the file name stays null,
 * which callers treat as not found. StyleSimulations is set to "None", and no member here changes
 * it.
 */
using System.Windows.Documents;
using System;
using belveVel.Interfaces;

namespace belveVel.Xps
{
    internal sealed class XpsFontMapEntry
    {
        private static string sBold = " Bold";
        private static string sItalic = " Italic";

        private string m_Alias;
        private Uri m_Uri;
        private string m_FileName;
        private string m_FullName;
        private string m_Simulations;

        public XpsFontMapEntry(string szAlias)
        {
            initAttributesFromFontFileRef(szAlias, EnumFontFileReference.EnumFonts(false).FindNearestFontEntry(szAlias));
        }
        public XpsFontMapEntry(string szAlias, string FileName)
        {
            initAttributesFromFontFileRef(szAlias, new FontFileReference(szAlias, FileName));
        }

        /// <summary>
        /// Resets every field before filling it, so both constructors leave the Uri null until
        /// SetFontUri is called.
        /// </summary>
        private void initAttributesFromFontFileRef(string szAlias, FontFileReference fntRef)
        {
            m_Alias = szAlias;
            m_Uri = null;
            m_Simulations = "None";
            m_FileName = null;
            m_FullName=null;

            if (fntRef != null)
            {
                m_FileName = fntRef.GetFileName();
                m_FullName = fntRef.GetFontName();
                if (fntRef.GetBold())
                    m_FullName += sBold;
                if (fntRef.GetItalic())
                    m_FullName += sItalic;
            }
        }

        public string GetAlias()
        {
            return m_Alias;
        }

        public string GetFullFontName()
        {
            return m_FullName;
        }

        public string GetSimulations()
        {
            return m_Simulations;
        }

        public string GetFontFileName()
        {
            return m_FileName;
        }

        public Uri GetFontUri()
        {
            return m_Uri;
        }

        public void SetFontUri(Uri newUri)
        {
            m_Uri = newUri;
        }
    }
}
