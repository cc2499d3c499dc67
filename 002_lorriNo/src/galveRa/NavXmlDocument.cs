/*
 * Wraps an XmlDocument as the root navigation item. The constructors either build a new document
 * holding one empty root element, or take the root element of another item's document. Load and
 * LoadXml swap in the root element of a freshly parsed document. The Save overloads and toBase64
 * write the owner document as indented UTF-8. Whitespace is kept on every load. A failed load or
 * save returns false instead of throwing, and a failed load leaves the current node unchanged.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace galveRa
{
    public class NavXmlDocument : NavXmlItemImpl
    {
        public NavXmlDocument() : base(null)
        {
            InitNew(null);
        }
        public NavXmlDocument(string bsRootName) : base(null)
        {
            InitNew(bsRootName);
        }

        /// <summary>
        /// Builds no document of its own: the node becomes the root element that the given item's
        /// Root reports, so both wrappers work on that same element.
        /// </summary>
        public NavXmlDocument(INavXml xml):base(xml.Root.Node)
        {
        }
        /// <summary>
        /// A null or empty name falls back to "Root". The name is joined straight into the markup,
        /// so it has to be a valid element name for LoadXml to succeed.
        /// </summary>
        private void InitNew(string bsRootName)
        {
            if (String.IsNullOrEmpty(bsRootName))
                bsRootName = "Root";
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><" + bsRootName + "/>");
            base.m_Node = doc.DocumentElement;
        }
        public bool Load(string bsFileName)
        {
            XmlDocument doc = null;
            try
            {
                doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(bsFileName);
            }
            catch (Exception)
            {
                // Any failure, whether the file is missing or the XML is malformed, ends here and
                // produces the false return below with m_Node untouched.
                doc = null;
            }
            if (doc != null)
            {
                base.m_Node = doc.DocumentElement;
                return true;
            }
            return false;
        }

        public bool LoadXml(string bsXml)
        {
            XmlDocument doc = null;
            try
            {
                doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.LoadXml(bsXml);
            }
            catch (Exception)
            {
                doc = null;
            }
            if (doc != null)
            {
                base.m_Node = doc.DocumentElement;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes the whole owner document from the declaration down, not just the subtree of
        /// m_Node.
        /// </summary>
        public bool Save(string bsFileName)
        {
            try
            {
                XmlTextWriter xTxtW = new System.Xml.XmlTextWriter(bsFileName, Encoding.UTF8);
                xTxtW.Formatting = Formatting.Indented;
                base.m_Node.OwnerDocument.WriteTo(xTxtW);
                xTxtW.Flush();
                xTxtW.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closing the XmlTextWriter also closes the passed stream. toBase64 relies on
        /// MemoryStream.ToArray, which still works after the stream is closed.
        /// </summary>
        public bool Save(Stream s)
        {
            try
            {
                XmlTextWriter xTxtW = new System.Xml.XmlTextWriter(s, Encoding.UTF8);
                xTxtW.Formatting = Formatting.Indented;
                m_Node.OwnerDocument.WriteTo(xTxtW);
                xTxtW.Flush();
                xTxtW.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Serializes through Save(Stream) into memory and returns those bytes as Base64. If saving
        /// fails, the result is an empty string.
        /// </summary>
        public string toBase64()
        {
            byte[] _Data = null;
            using (MemoryStream m = new MemoryStream())
            {
                if (Save(m))
                {
                    _Data = m.ToArray();
                }
            }
            if (_Data != null)
            {
                string bsBase64 = System.Convert.ToBase64String(_Data);

                // Four Base64 characters encode exactly three bytes, so cutting four characters
                // drops the first three bytes and keeps the rest of the encoding aligned.
                if (bsBase64.Substring(0, 4) == "77u/") //remove UTF-8 byte order mark
                    bsBase64 = bsBase64.Substring(4);

                return bsBase64;
            }
            return "";
        }
    }
}
