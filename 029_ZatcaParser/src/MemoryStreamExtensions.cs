/*
 * Extension helpers: two append the given bytes to a MemoryStream at its current position, and
 * ToXml turns any object into indented XML text through XmlSerializer. It writes through
 * Utf8StringWriter, so the declaration names UTF-8 and no byte-order mark appears.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ZatcaParser
{
    public static class MemoryStreamExtensions
    {
        public static void Append(this MemoryStream stream, byte value)
        {
            Append(stream, new[] { value });
        }

        public static void Append(this MemoryStream stream, byte[] values)
        {
            stream.Write(values, 0, values.Length);
        }

        /// <summary>
        /// Returns an empty string for null. Any serializer failure is rethrown as a general
        /// Exception, with the original kept as InnerException.
        /// </summary>
        public static string ToXml<T>(this T value)
        {

            if (value == null)
            {
                return string.Empty;
            }
            try
            {
                var xmlWriterSettings = new XmlWriterSettings()
                {
                    Encoding = new UTF8Encoding(false), //signaturedocument must be without BOM otherwise validating digest is wrong!!!!!
                    Indent = true,
                    IndentChars = "\t",
                    NewLineHandling = NewLineHandling.Replace,
                    NewLineChars = "\n"
                };
                var xmlserializer = new XmlSerializer(typeof(T));

                var stringWriter = new Utf8StringWriter();
                stringWriter.NewLine = "\n";
                using (stringWriter)
                {
                    // The XmlWriter is disposed before ToString is read, so everything it buffered
                    // reaches the string writer.
                    using (var xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
                    {
                        xmlserializer.Serialize(xmlWriter, value);
                    }
                    return stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred", ex);
            }
        }
    }
}
