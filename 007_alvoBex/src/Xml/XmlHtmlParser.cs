/*
 * Turns an HTML string into an XmlDocument with a small recursive-descent parser built on the
 * character cursor of XmlHtmlTextReader. Assigning SourceText runs Parse at once. Parse skips
 * leading whitespace and '<!…>' or '<?…>' constructs, then parses exactly one root element, and
 * Document and Success report the result. ParseTag creates the element and its attributes, and
 * ParseTagToEnd reads its content either as raw text for script and style or as nested tags and
 * entity-decoded text nodes. Every element not listed as self-closing needs a matching closing tag
 * for Success to become true.
 */
using System;
using System.Text;
using System.Xml;

namespace alvoBex.Xml
{
    public class XmlHtmlParser : XmlHtmlTextReader
    {
        XmlDocument m_Document;
        bool m_Success;

        /// <summary>
        /// Pipe-delimited and pipe-terminated so that IsSelfClosingTag can search for "|name|"; a
        /// replacement list must keep a '|' at both ends.
        /// </summary>
        public string SelfClosingTags { get; set; } =
            "|area|base|br|col|command|embed|frame|hr|img" +
            "|input|keygen|link|menuitem|meta|param|source|track|wbr|";

        public XmlDocument Document {get { return m_Document; }}
        public bool Success {get { return m_Success; }}

        public override string SourceText
        {
            get { return base.SourceText; }
            // Setting the text resets the cursor in the base class and reparses immediately, so
            // Document and Success describe the last text assigned.
            set { base.SourceText = value; Parse(); }
        }

        /// <summary>
        /// Document stays null and Success false unless a root tag is reached; content after the
        /// root element's end is not read.
        /// </summary>
        void Parse()  {
            m_Document = null;
            m_Success = false;

            while (!Success && PeekChar() != 0)
            {
                SkipSpaces();
                // Anything other than '<' after whitespace, such as leading text, ends parsing
                // with no document.
                if (GetChar() != '<')
                    break;

                var cur = PeekChar();
                if (cur == '!' || cur == '?')
                    ParseInstruction();
                else
                {
                    // Only the first element is parsed as the root, and the loop stops whatever
                    // the outcome.
                    m_Success =  ParseTag(null);
                    break;
                }
            }
        }

        string ParseName()  {
            if (IsNameCharAtStart(PeekChar()))  {
                var sb = new StringBuilder();
                while (IsNameChar(PeekChar()))
                    sb.Append(GetChar());
                return sb.ToString();
            }

            return null;
        }

        /// <summary>
        /// Lowercasing lets "&lt;/DIV&gt;" close "&lt;div&gt;" and makes names match the lowercase
        /// SelfClosingTags list; attribute names are not lowercased.
        /// </summary>
        string ParseTagName()  {
            var name = ParseName();
            if (!string.IsNullOrEmpty(name))
                return name.ToLowerInvariant();

            return null;
        }

        /// <summary>
        /// Searching with delimiters on both sides keeps "b" from matching inside "|br|".
        /// </summary>
        bool IsSelfClosingTag(string TagName)  { 
            return SelfClosingTags.IndexOf("|"+TagName+"|") >= 0;
        }

        /// <summary>
        /// Returns true with the cursor still on '/' or '&gt;', leaving those for ParseTag. Returns
        /// false at end of text or at a character that cannot start a name. An attribute without
        /// '=' is added with an empty value.
        /// </summary>
        bool ParseAttributes(XmlElement Parent)  {
            while (PeekChar() != 0)  {
                SkipSpaces();

                var cur = PeekChar();
                if (cur == '/' || cur == '>')
                    return true;

                var attName = ParseName();
                if (string.IsNullOrEmpty(attName))
                    return false;

                var att = Parent.OwnerDocument.CreateAttribute(attName);
                Parent.Attributes.Append(att);

                SkipSpaces();

                if (PeekChar() == '=')  {
                    GetChar();

                    SkipSpaces();
                    // Entity references in the value are resolved by XmlHtmlTextNodeConverter
                    // before it is stored.
                    att.Value = new XmlHtmlTextNodeConverter(ParseAttributeValue()).ToString();
                }
            }

            return false;
        }

        string ParseAttributeValue()  {
            char cur = PeekChar();
            // With '\0' as the escape, quoted attribute values have no escapes, because no
            // character read before the end of text equals '\0'.
            if (cur == '"' || cur == '\'')
                return ParseQuotedString('\0');
            else
                return ParseUnquotedAttributeValue();
        }

        /// <summary>
        /// Consumes the opening quote, returns the text up to the matching quote without either
        /// quote, and consumes the closing one. When a character equals Escape, it and the next
        /// character are both kept, so with a backslash escape an escaped quote does not end the
        /// string.
        /// </summary>
        string ParseQuotedString(char Escape)  
        {
            var value = new StringBuilder();
            char quote = GetChar();

            while (PeekChar() != 0 && PeekChar() != quote)
            {
                char cur = GetChar();
                value.Append(cur);

                if (cur != Escape)
                    continue;

                cur = GetChar();
                if (cur != 0)
                    value.Append(cur);
            }

            // At end of text this reads nothing, since GetChar then returns '\0'.
            GetChar(); //skip closing quote
            return value.ToString();
        }

        string ParseUnquotedAttributeValue()  
        {
            var value = new StringBuilder();
            while (PeekChar() != 0)  {
                char cur = PeekChar();
                if (IsSpace(cur) || cur == '/' || cur == '>')
                    break;
                value.Append(GetChar());
            }
            return value.ToString();
        }

        /// <summary>
        /// Skips to and including the next '&gt;' for doctype, comment and processing-instruction
        /// constructs; returns true only if a '&gt;' was found.
        /// </summary>
        bool ParseInstruction() {
            while (PeekChar() != 0 && GetChar() != '>') {  }
            return PrevChar() == '>';
        }




        /// <summary>
        /// A null Parent starts a new XmlDocument with whitespace preserved and an XML declaration,
        /// and makes this element its root. Otherwise the element is appended to Parent in the same
        /// document. The element stays attached even when parsing it fails later.
        /// </summary>
        bool ParseTag(XmlElement Parent) {
            string Name = ParseTagName();
            if (string.IsNullOrEmpty(Name))
                return false;

            XmlElement el;
            if (Parent == null)
            {
                m_Document = new XmlDocument();
                m_Document.PreserveWhitespace = true;
                m_Document.AppendChild(m_Document.CreateXmlDeclaration("1.0", null, null));
                el = m_Document.CreateElement(Name);
                m_Document.AppendChild(el);
            }
            else
            {
                el = Parent.OwnerDocument.CreateElement(Name);
                Parent.AppendChild(el);
            }

            if (!ParseAttributes(el))
                return false;

            bool closeTagPresent = false;
            // A '/' before '>' marks "<br/>"-style self-closing syntax, which ends the element
            // just like a name in SelfClosingTags.
            if (PeekChar() == '/')
            {
                closeTagPresent = true;
                GetChar();
            }

            SkipSpaces();

            // Only whitespace may sit between the optional '/' and the '>'.
            if (GetChar() != '>')
                return false;


            if (closeTagPresent || IsSelfClosingTag(Name))
                return true;

            return ParseTagToEnd(el);
        }

        /// <summary>
        /// script and style contents are not parsed as markup; all other elements can hold text and
        /// nested tags.
        /// </summary>
        bool ParseTagToEnd(XmlElement Self)  
        {
            switch (Self.LocalName)
            {
                case "script": return ParseTagWithScriptContent(Self);
                case "style":  return ParseTagWithStyleContent(Self);
                default: return ParseTagWithHmlContent(Self);
            }
        }

        bool ParseTagWithStyleContent(XmlElement Self)  {
            return ParseTagWithScriptContent(Self);
        }

        /// <summary>
        /// Collects raw text until "&lt;/" followed by this element's name and '&gt;', then stores
        /// it as a single InnerText. Quoted strings are copied whole, with backslash escapes, so a
        /// "&lt;/" inside a string literal cannot end the element. The quote is appended, the
        /// cursor steps back onto it, ParseQuotedString rereads it as the delimiter, and the
        /// closing quote is appended after the content.
        /// </summary>
        bool ParseTagWithScriptContent(XmlElement Self) 
        {
            var content = new StringBuilder();

            while (PeekChar() != 0)
            {
                char cur = GetChar();
                if (cur == '<')
                {
                    if (PeekChar() == '/')
                    {
                        GetChar();
                        if (ParseTagName() == Self.Name && GetChar() == '>')
                        {
                            Self.InnerText = content.ToString();
                            return true;
                        }

                        // Any other closing tag at this point fails the parse.
                        return false;
                    }
                    continue;
                }

                content.Append(cur);

                if (cur == '"' || cur == '\'')
                {
                    UngetChar();
                    content.Append(ParseQuotedString('\\'));
                    content.Append(cur);
                }

            }

            return false;
        }

        /// <summary>
        /// Text is buffered and flushed as an entity-decoded text node just before each '&lt;', so
        /// text right before the closing tag is kept too. Nested opening tags recurse through
        /// ParseTag. Returns true only at this element's closing tag; reaching the end of text
        /// first returns false.
        /// </summary>
        bool ParseTagWithHmlContent(XmlElement Self)  
        {
            var content = new StringBuilder();

            while (PeekChar() != 0)
            {
                char cur = GetChar();
                if (cur == '<')
                {
                    string s = content.ToString();
                    if (!string.IsNullOrEmpty(s))
                    {
                        content.Clear();
                        Self.AppendChild(Self.OwnerDocument.CreateTextNode(new XmlHtmlTextNodeConverter(s).ToString()));
                    }
                    switch (PeekChar())
                    {
                        case '/':
                            {
                                GetChar();
                                string tag = ParseTagName();
                                if (tag == Self.Name && GetChar() == '>')
                                    return true;
                                // A different closing name, such as "</div>" reached while a "<p>"
                                // is still open, shows a message box naming the tag and fails the
                                // whole parse.
                                System.Windows.Forms.MessageBox.Show("Close: "+tag, Self.Name);
                                return false;
                            }
                        case '!':
                        case '?':
                            if (!ParseInstruction())
                                return false;
                            break;
                        default:
                            if (!ParseTag(Self))
                                return false;
                            break;
                    }
                    continue;
                }

                content.Append(cur);
            }
             

            return false;
        }

    }
}
