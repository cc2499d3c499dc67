/*
 * Lists the fonts registered under the Windows Fonts registry key and chooses the best TrueType
 * match for a requested font name. EnumFonts hands out one cached instance, which can optionally
 * be rebuilt. The constructor wraps each registry value in a FontFileReference.
 * FindNearestFontEntry maps the request through CoreFontNames and Global.MakeFontKey, then tries
 * six passes from strict to loose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Media;
using System.Resources;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Security.Policy;

namespace belveVel
{
    /// <summary>
    /// Abfragen des Systems nach vorhandenen Fonts
    /// </summary>
    sealed class EnumFontFileReference
    {
        /// <summary>
        /// The cached instance shared by every EnumFonts caller. It is replaced only when a rescan
        /// is requested.
        /// </summary>
        private static EnumFontFileReference m_FontEnum = null;
        private List<FontFileReference> m_FontList;
        public static EnumFontFileReference EnumFonts(bool bScanAllwaysNew)
        {
            // The first call always scans the registry. Later calls return the same list unless
            // bScanAllwaysNew forces a new scan.
            if ((m_FontEnum == null) | bScanAllwaysNew) m_FontEnum = new EnumFontFileReference();
            return m_FontEnum;
        }

        public EnumFontFileReference()
        {
            m_FontList = new List<FontFileReference>();

            // If the key cannot be opened, the list stays empty, and every search then returns
            // null.
            RegistryKey FontKey = Global.OpenFontKey();
            if (FontKey != null)
            {
                foreach (string sKey in FontKey.GetValueNames())
                {
                    // The value name (display name plus type) and the value data (font file)
                    // become one entry, kept in registry order.
                    m_FontList.Add(new FontFileReference(sKey, FontKey.GetValue(sKey).ToString()));
                }
            }
        }

        public int GetCount()
        {
            return m_FontList.Count();
        }

        public FontFileReference GetFontEntry(int nIndex)
        {
            // An out-of-range index gives null instead of throwing.
            if ((nIndex < 0) || (nIndex >= GetCount())) return null;
            return m_FontList[nIndex];
        }

        /// <summary>
        /// Compare FontNames to  "Font-Name" of items
        /// </summary>
        /// <param name="strFontName"></param>
        public FontFileReference FindNearestFontEntry(string strFontName)
        {
            // PDF core names are first turned into Windows families, then normalized. For example,
            // "Courier-BoldOblique" becomes "Courier New Bold Italic", then "courier new bold
            // italic bold italic"; after the style words are stripped below, strTemp is "courier
            // new" with bBold and bItalic set.
            string strTemp = Global.MakeFontKey(CoreFontNames.GetWindowsFontName(strFontName), false, false, true, false);

            bool bBold = false;
            bool bItalic = false;

            if (strTemp.Replace(" italic","") != strTemp)
            {
                bItalic = true;
                strTemp = strTemp.Replace(" italic", "");
            }

            if (strTemp.Replace(" bold","") != strTemp)
            {
                bBold = true;
                strTemp = strTemp.Replace(" bold", "");
            }

            // Suche 1 nach Name, Bold, Italic
            for (int i=0;i<GetCount();i++)
            {
                FontFileReference FFR = GetFontEntry(i);
                // Every pass considers only entries whose type token is "(TrueType)". Within a
                // pass, the first match in registry order wins.
                if (FFR.IsTrueType())
                { 
                    // Entry font names have their style words already removed by
                    // FontFileReference, so they compare directly with the stripped request.
                    if (FFR.GetFontName().ToLower() == strTemp
                        && FFR.GetBold() == bBold
                        && FFR.GetItalic() == bItalic)
                    {
                        return FFR;
                    }
                }
            }

            //2. Suche nach Name, Regular
            for (int i = 0; i < GetCount(); i++)
            {
                // Falls back to the regular face of the family, for example when "arial bold" has
                // no bold entry.
                FontFileReference FFR = GetFontEntry(i);
                if (FFR.IsTrueType())
                {
                    if (FFR.GetFontName().ToLower() == strTemp
                        && FFR.GetBold() == false
                        && FFR.GetItalic() == false)
                    {
                        return FFR;
                    }
                }
            }

            //3. Suche nach Name (Unscharf)
            for (int i = 0; i < GetCount(); i++)
            {
                FontFileReference FFR = GetFontEntry(i);
                if (FFR.IsTrueType())
                {
                    // Accepts any style of the exact family.
                    if (FFR.GetFontName().ToLower() == strTemp)
                    {
                        return FFR;
                    }
                }
            }

            //4. Suche nach Name von Bereich vor dem ersten Leerzeichen, Bold, Italic
            strTemp = (strTemp + " ").Split(' ')[0];
            // From here the request is cut to its first word. For example, "times new roman"
            // becomes "times", so any family starting with that word can match.
            for (int i = 0; i < GetCount(); i++)
            {
                FontFileReference FFR = GetFontEntry(i);
                if (FFR.IsTrueType())
                {
                    // Entry names are cut to their first word the same way before comparing.
                    if ((FFR.GetFontName().ToLower()+" ").Split(' ')[0] == strTemp
                        && FFR.GetBold() == bBold
                        && FFR.GetItalic() == bItalic)
                    {
                        return FFR;
                    }
                }
            }

            //5. Suche nach Name, Regular
            for (int i = 0; i < GetCount(); i++)
            {
                FontFileReference FFR = GetFontEntry(i);
                if (FFR.IsTrueType())
                {
                    if ((FFR.GetFontName().ToLower()+ " ").Split(' ')[0] == strTemp
                        && FFR.GetBold() == false
                        && FFR.GetItalic() == false)
                    {
                        return FFR;
                    }
                }
            }

            //6. Suche nach Name (Unscharf)
            for (int i = 0; i < GetCount(); i++)
            {
                FontFileReference FFR = GetFontEntry(i);
                if (FFR.IsTrueType())
                {
                    if ((FFR.GetFontName().ToLower() + " ").Split(' ')[0] == strTemp)
                    {
                        return FFR;
                    }
                }
            }

            // Null when no TrueType entry shares even the first word of the name.
            return null;
        }
    }
}
