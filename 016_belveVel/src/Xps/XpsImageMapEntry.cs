/*
 * Record of an embedded image: package URI, size in 96-DPI pixels and MIME type, shared by the
 * document and page image maps.
 */
using System;
using System.IO.Packaging;



namespace belveVel.Xps
{
    internal sealed class XpsImageMapEntry
    {
        public Uri m_Uri;
        public int m_Width;
        public int m_Height;
        public string m_MimeType;

        public XpsImageMapEntry(Uri Uri, int w, int h, string strMimeType)
        {
            m_Uri = Uri;
            m_Width = w;
            m_Height = h;
            m_MimeType = strMimeType;
        }
    }
}
