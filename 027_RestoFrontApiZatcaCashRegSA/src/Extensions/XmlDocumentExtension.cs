/*
 * Serializes values to tab-indented XML text with LF line ends and no byte-order mark. FixXml then
 * also removes the whitespace directly before the first UBL extensions element.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.Extensions
{
    public static class XmlDocumentExtension
    {
        public static string FixXml(this XmlDocument document)
        {
            var xmlDocument = document.ToXml();
            var symbols = new[] { '\r', '\n', '\t', ' ' };
            // Characters are removed one at a time until the tag is absent or follows a
            // non-whitespace character. For "<Invoice>\n\t<ext:UBLExtensions>", two passes give
            // "<Invoice><ext:UBLExtensions>". Only the first occurrence is handled.
            while (true)
            {
                int index = xmlDocument.IndexOf("<ext:UBLExtensions>");
                if (index == -1 || !symbols.Contains(xmlDocument[index - 1]))
                { 
                    break; 
                }
                xmlDocument = xmlDocument.Remove(index - 1, 1);
            }
            return xmlDocument;
        }

        public static string ToXml<T>(this T value)
        {
            // A null value gives an empty string rather than an empty element.
            if (value == null)
            {
                return string.Empty;
            }

            try
            {
                var settings = new XmlWriterSettings
                {
                    Encoding = new UTF8Encoding(false),
                    Indent = true,
                    IndentChars = "\t",
                    NewLineHandling = NewLineHandling.Replace,
                    NewLineChars = "\n" // Inject LF instead of CRLF (Saudi Zatca requirement)
                };

                var xmlSerializer = new XmlSerializer(typeof(T));
                using (var stringWriter = new Utf8StringWriter { NewLine = "\n" })
                {
                    using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
                    {
                        xmlSerializer.Serialize(xmlWriter, value);
                    }
                    return stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any serialization failure is rethrown wrapped, with the original exception kept
                // as the inner exception.
                throw new Exception("An error occurred", ex);
            }
        }
    }
}
