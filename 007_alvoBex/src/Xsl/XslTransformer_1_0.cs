/*
 * Runs an XSLT 1.0 transformation from one file to another with XslCompiledTransform and reports
 * failures through GetErrorMessage.
 */
using System;
using System.Xml;
using System.Xml.Xsl;

using braveNoHtml.Interfaces.Xsl;
using alvoBex.Intern;

namespace alvoBex.Xsl
{
    class XslTransformer_1_0 : IXslTransformer
    {
        string m_LastErrorMessage = "";
        public string GetErrorMessage()
        {
            return m_LastErrorMessage;
        }
        public bool Transform(string bsSourceFileName, string bsStylesheetFileName, string bsOutputFileName)
        {
            // The message is reset to the type name and the three file names before each run, so
            // after a failure it names the files involved; after a success it still holds this
            // header.
            this.m_LastErrorMessage = GetType().ToString() + "\r\n"
                + bsSourceFileName + "\r\n" + bsStylesheetFileName + "\r\n" + bsOutputFileName + "\r\n";
            try
            {
                XsltSettings settings = new XsltSettings();
                // Embedded script blocks and the document() function are allowed in stylesheets.
                settings.EnableScript = true;
                settings.EnableDocumentFunction = true;

                XslCompiledTransform xsltTransform = new XslCompiledTransform();
                xsltTransform.Load(bsStylesheetFileName, settings, null);

                XmlReader reader = XmlReader.Create(bsSourceFileName);
                XmlWriter writer = XmlWriter.Create(bsOutputFileName);
                xsltTransform.Transform(reader, writer);
                reader.Close();
                writer.Flush();
                writer.Close();
                return true;
            }
            catch (Exception e)
            {
                // The exception text from Tools is appended to the header, and the method returns
                // false instead of throwing.
                this.m_LastErrorMessage += Tools.GetMessageFromException(e);
            }
            return false;
        }
    }
}
