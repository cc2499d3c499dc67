/*
 * Forward-only character cursor over a string, shared by the HTML parser and the entity decoder.
 * Reads return '\0' once the end is reached, which callers use as their end-of-text test, so a
 * '\0' inside the text reads the same as the end.
 */
using System;

namespace alvoBex.Xml
{
    public class XmlHtmlTextReader
    {
        string m_SourceText;
        int m_CurrPos;
        int m_Len;

        /// <summary>
        /// Null becomes an empty string, and every assignment rewinds the cursor to the start.
        /// </summary>
        public virtual string SourceText
        {
            get { return m_SourceText; }
            set
            {
                m_SourceText = string.IsNullOrEmpty(value) ? "" : value;
                m_CurrPos = 0;
                m_Len = m_SourceText.Length;
            }
        }
        public string RemainingSourceText { get { return m_SourceText.Substring(m_CurrPos); } }

        public char GetChar()  { return m_CurrPos >= m_Len ? '\0' : m_SourceText[m_CurrPos++]; }
        public char PeekChar() { return m_CurrPos >= m_Len ? '\0' : m_SourceText[m_CurrPos]; }
        /// <summary>
        /// Steps back one character, never before the start.
        /// </summary>
        public void UngetChar() { if (m_CurrPos > 0) m_CurrPos--; }
        public char PrevChar() { return m_CurrPos <= 0 ? '\0' : m_SourceText[m_CurrPos-1]; }

        public void SkipSpaces()  { while (IsSpace(PeekChar()))	GetChar(); }
        public bool IsSpace(char c) 
        {
            switch (c)
            {
                case '\t': case '\n': case '\r': case ' ': return true;
            }
            return false;
        }
        /// <summary>
        /// Accepts only ASCII letters, digits, '_' and '$'; IsNameCharAtStart additionally excludes
        /// digits.
        /// </summary>
        public bool IsNameChar(char c) 
        {
            if (IsAlpha(c))
                return true;
            if (IsDigit(c))
                return true;
            return "_$".IndexOf(c) >= 0;
        }
        public bool IsNameCharAtStart(char c)
        {
            if (IsAlpha(c))
                return true;
            return "_$".IndexOf(c) >= 0;
        }

        public bool IsDigit(char c)  { return (c >= '0' && c <= '9'); }
        public bool IsAlpha(char c)  { return ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')); }
    }
}
