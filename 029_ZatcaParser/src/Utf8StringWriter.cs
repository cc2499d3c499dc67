using System.IO;
using System.Text;

namespace ZatcaParser
{
    /// <summary>
    /// XmlWriter puts this encoding's name into the XML declaration.
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        // Use UTF8 encoding but write no BOM to the wire
        public override Encoding Encoding
        {
            get { return new UTF8Encoding(false); }
        }
    }
}
