/*
 * Parses one registry font entry, such as "Arial Bold (TrueType)", into family name, style flags
 * and a type token, and keeps the raw value name and file value. The constructor splits the value
 * name into tokens at spaces and before "(". It then sorts each token as a style word (English or
 * German), a type token, or part of the family name. GetFileName resolves the stored value to an
 * existing file, trying the current directory and then the system Fonts folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Media;
using System.IO;

namespace belveVel
{
    /// <summary>
    /// Einzelner Font-Eintrag aus der Registry
    /// </summary>
    sealed class FontFileReference
    {
        /// <summary>
        /// The raw registry value name, kept unparsed.
        /// </summary>
        private string m_RegEntry;
        /// <summary>
        /// The registry value data, a font file name or path.
        /// </summary>
        private string m_RegValue;
        private string m_FontName;
        private string m_FontType;
        private bool m_bBold;
        private bool m_bItalic;

        // Constructor
        public FontFileReference(string bsEntry, string bsValue)
        {
            List<string> SrcTokens = new List<string>();
            // Only b is inspected, but characters are copied from bsEntry. Both strings have the
            // same length, so the indices line up. The underscore only stops the space in "(All
            // res)" from splitting, and the token keeps its original space.
            string b = (bsEntry.Replace("(All res)", "(All_res)"));
            string Token = "";
            
            m_RegEntry = bsEntry;
            m_RegValue = bsValue;
            m_FontName = "";
            m_FontType = "";
            m_bBold = false;
            m_bItalic = false;

            // Each space ends a token, even an empty one, so double spaces yield "" tokens.
            for (int i = 0; i < bsEntry.Length; i++)
            {
                switch (b.Substring(i, 1))
                {
                    case " ":
                        SrcTokens.Add(Token);
                        Token = "";
                        break;
                    // "(" starts a new token. For example, "Arial(TrueType)" splits into "Arial"
                    // and "(TrueType)". After a space, Token is already empty and the "(" is
                    // simply appended.
                    case "(":
                        if (Token != "")
                        {
                            SrcTokens.Add(Token);
                            Token = "(";
                        }
                        else Token = Token + bsEntry.Substring(i, 1);
                        break;
                    default:
                        Token = Token + bsEntry.Substring(i, 1);
                        break;
                }
            }
            if (Token != "") SrcTokens.Add(Token);

            for (int i = 0; i < SrcTokens.Count(); i++)
            {
                Token = SrcTokens[i];
                // Style words are matched case-insensitively and are not added to the name.
                switch (Token.ToLower())
                {
                    case "fett":
                    case "bold":
                        m_bBold = true;
                        break;
                    case "italic":
                    case "kursiv":
                        m_bItalic = true;
                        break;
                    // An empty token from consecutive spaces adds one space to the name. "A  B"
                    // yields tokens "A", "", "B" and the name "A  B".
                    case "":
                        m_FontName = m_FontName + " ";
                        break;
                    default:
                        // Type tokens are kept whole; if there are several, the last one wins.
                        if (IsFontType(Token))
                        {
                            m_FontType = Token;
                        }
                        else
                        {
                            m_FontName = m_FontName + (m_FontName != "" ? " " : "") + Token;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The token must be non-empty. The constructor meets this by handling "" tokens before
        /// calling here.
        /// </summary>
        private bool IsFontType(String cSrcToken)
        {
            int nLen = cSrcToken.Length;
            // Any token wrapped in parentheses counts as a type, for example "(TrueType)" or "(All
            // res)".
            if (cSrcToken.Substring(0, 1) == "(" && cSrcToken.Substring(nLen-1, 1) == ")") return true;

            bool bDigitFound = false;
            bool bKommaFound = false;
            for (int i = 0; i < nLen; i++)
            {
                string x = cSrcToken.Substring(i, 1);
                if ((x.CompareTo("0") >= 0) && (x.CompareTo("9") <= 0))
                {
                    bDigitFound = true;
                    continue;
                }
                if (x == ",")
                {
                    bKommaFound = true;
                    continue;
                }
                return false;
            }
            // A token counts only if it has digits and commas and nothing else: "8,10,12" is true,
            // while "12" and "," alone are false.
            return (bDigitFound && bKommaFound);
        }

        public string GetRegEntry()
        {
            return m_RegEntry;
        }
        public string GetRegValue()
        {
            return m_RegValue;
        }
        public string GetInternalKey()
        {
            // The family name with " bold"/" italic" appended from the parsed flags.
            return Global.MakeFontKey(m_FontName, m_bBold, m_bItalic, true, false);
        }
        public string GetFontName()
        {
            return m_FontName;
        }
        public string GetFileName()
        {
            // GetFullPath resolves a bare file name against the current directory. Only if no file
            // exists there is the system Fonts folder tried. If neither exists, the result is "".
            string fn = System.IO.Path.GetFullPath(m_RegValue);
            FileInfo oSrcFile = new FileInfo(fn);
            if (!oSrcFile.Exists)
            {
                fn = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts) + System.IO.Path.DirectorySeparatorChar + m_RegValue;
                oSrcFile = new FileInfo(fn);
                if (!oSrcFile.Exists) 
                    fn = "";
            }
            return fn;
        }
        public string GetFontType()
        {
            return m_FontType;
        }
        public bool GetBold()
        {
            return m_bBold;
        }
        public bool GetItalic()
        {
            return m_bItalic;
        }
        public bool IsTrueType()
        {
            // Case-sensitive exact match, so a type token such as "(OpenType)" does not count.
            return (GetFontType()=="(TrueType)");
        }
    }
}
