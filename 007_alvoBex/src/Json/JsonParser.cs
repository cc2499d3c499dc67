/*
 * Reads JSON text by recursive descent into a JsonStructure tree of JsonElement, JsonArray and
 * JsonValue objects. All private methods share one cursor into the source: each reads through
 * GetChar, and when it meets the first character of something another method handles, it steps
 * back with UngetChar so that method reads the character again. Parse resets the cursor and log
 * and accepts only an object at top level. Every step appends its name and the next unread text to
 * the log, and any failure writes an "Error" line and returns null up the whole chain.
 * GetStringFromCursor and GetLogText report on the last Parse.
 */
namespace alvoBex.Json
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    ///     JSON parser
    /// </summary>
    public class JsonParser
    {
        private string m_Source;
        private int m_Len = 0;
        /// <summary>
        /// Index of the next unread character; GetChar advances it and UngetChar steps it back by
        /// one.
        /// </summary>
        private int m_Cursor = 0;

        /// <summary>
        /// Trace of parse steps, replaced on each Parse and read through GetLogText.
        /// </summary>
        private StringBuilder m_sbLog;

        /// <summary>
        ///     Parse
        /// </summary>
        /// <param name="bsJson">Json source code</param>
        /// <returns>If successfull a JsonStructure else null</returns>
        public JsonStructure? Parse(string bsJson)
        {
            m_Source = bsJson;
            m_Len = m_Source.Length;
            m_Cursor = 0;
            m_sbLog = new StringBuilder();

            // first opening paren
            for (char c = GetChar(); c != '\x0'; c = GetChar())
            {
                // ignore whitespace
                if (JsonHelper.IsDelimiter(c))
                    continue;

                // The first non-whitespace character must be '{'; it is put back because
                // ParseStructure reads and checks it itself. Any other start, such as '[' in
                // "[1]", and empty or blank text both give null.
                if (c == '{')
                {
                    UngetChar();
                    return ParseStructure();
                }

                return null;
            }

            return null;
        }

        /// <summary>
        ///     Get the source code rest, which had not been parsed yet
        /// </summary>
        public string GetStringFromCursor()
        {
            // After a successful Parse this is the text following the closing '}', so trailing
            // content can be inspected.
            return m_Source.Substring(m_Cursor);
        }

        /// <summary>
        ///     Get last buildup log
        /// </summary>
        public string GetLogText()
        {
            return m_sbLog.ToString();
        }

        /// <summary>
        ///     Parse a structure
        /// </summary>
        private JsonStructure? ParseStructure()
        {
            WriteLog("ParseStructure");
            char c = GetChar(); //{

            if (c != '{')
            {
                WriteError();
                return null;
            }

            var result = new JsonStructure();
            c = GetChar();

            // GetChar returns '\0' at the end of input, so an object without a closing '}' leaves
            // the loop and fails; a NUL character inside the text is treated the same way.
            while (c != 0)
            {
                // ignore delimiters like ' ', '\r', '\n' (and space chars)
                if (JsonHelper.IsDelimiter(c))
                {
                    c = GetChar();
                    continue;
                }

                // trailing comma is permitted
                if (c == ',')
                {
                    c = GetChar();
                    continue;
                }

                if (c == '"')
                {
                    // The quote is put back because ParseString expects to read the opening quote
                    // itself.
                    UngetChar();

                    var element = ParseElement();
                    if (element == null)
                    {
                        WriteError();
                        return null;
                    }

                    result.Add(element);

                    // ParseElement leaves the cursor just after its value, so this reads the
                    // separator or the closing brace.
                    c = GetChar();
                    continue;
                }
                else if (c == '}')
                {
                    return result; // OK
                }

                // unknown char

                WriteError();
                // Any other character, such as the start of an unquoted key, aborts the whole
                // parse.
                return null;
            }

            WriteError();
            return null;
        }

        /// <summary>
        ///     Parse a array
        ///     including elements within the array... (which are maybe not allowed here...)
        /// </summary>
        private JsonArray? ParseArray()
        {
            WriteLog("ParseArray");
            char c = GetChar();

            if (c != '[')
            {
                WriteError();
                return null;
            }

            var result = new JsonArray();
            c = GetChar();

            // Same scanning as in ParseStructure, with commas skipped freely here too.
            while (c != 0)
            {
                // ignore delimiters like ' ', '\r', '\n' (and space chars)
                if (JsonHelper.IsDelimiter(c))
                {
                    c = GetChar();
                    continue;
                }

                // ignore any comma
                if (c == ',')
                {
                    c = GetChar();
                    continue;
                }

                if (c == ']')
                {
                    return result; // OK
                }

                // Puts back the value's first character for ParseValue to dispatch on.
                UngetChar();

                IJsonObject? value = ParseValue();

                if (value == null)
                {
                    WriteError();
                    return null;
                }

                result.Add(value);

                c = GetChar();
            }

            WriteError();
            return null;
        }

        /// <summary>
        ///     Parse a element within a structure
        /// </summary>
        private JsonElement? ParseElement()
        {
            WriteLog("ParseElement");
            // The name must start with the quote; leading whitespace was already skipped by
            // ParseStructure.
            string? bsName = ParseString(); // -> "abc"
            if (bsName == null)
                return null;

            // Whitespace may come before the ':', and the colon itself is consumed.
            if (!ParseDelimiter(':'))
                return null;

            IJsonObject? vValue = ParseValue();

            if (vValue != null)
                return new JsonElement(bsName, vValue);

            return null;
        }

        /// <summary>
        ///     Parse value within a element
        /// </summary>
        private IJsonObject? ParseValue()
        {
            WriteLog("ParseValue");
            for (char c = GetChar(); c != 0; c = GetChar())
            {
                // Whitespace before a value is skipped; the first other character selects an
                // array, an object, a string or a constant.
                if (JsonHelper.IsDelimiter(c))
                    continue;

                // '[' an array as value
                if (c == '[')
                {
                    UngetChar();
                    return ParseArray();
                }

                if (c == '{')
                {
                    UngetChar();
                    return ParseStructure();
                }

                if (c == '"')
                {
                    UngetChar();
                    string? bsValue = ParseString();
                    if (bsValue != null)
                        return new JsonValue(bsValue);

                    return null;
                }

                // numeric or true/false/null value
                UngetChar();
                // ParseConst gives a decimal, a bool, or an empty string for null, so a JSON null
                // becomes the same value as "".
                object? vValue = ParseConst();
                if (vValue != null)
                {
                    if (vValue is decimal)
                        return new JsonValue((decimal)vValue);

                    if (vValue is bool)
                        return new JsonValue((bool)vValue);

                    if (vValue is string)
                        return new JsonValue((string)vValue);
                }

                // Unknown text fails here; for example, {"a":} yields an empty token, which is
                // neither a number nor a keyword.
                return null;
            }

            return null;
        }

        /// <summary>
        ///     Parse string
        /// </summary>
        private string? ParseString()
        {
            WriteLog("ParseString");
            char c = GetChar(); // open paren

            if (c != '"')
                return null;

            var sb = new StringBuilder();
            c = GetChar();

            // A string without a closing quote reaches the end of input and returns null.
            while (c != 0)
            {
                if (c == '"')
                    return sb.ToString();

                if (c == '\\')
                {
                    c = GetChar();

                    switch (c)
                    {
                    case 'r' : sb.Append("\r"); break;
                    case 'n' : sb.Append("\n"); break;
                    case 't' : sb.Append("\t"); break;

                    case 'u' : sb.Append(ParseUniCode()); break;

                    default:   sb.Append(c); break;
                    }
                }
                else
                {
                    sb.Append(c);
                }

                c = GetChar();
            }

            return null;
        }

        /// <summary>
        ///     Convert '0123ABCDefgh' to a UTF16 char
        /// </summary>
        private char ParseUniCode()
        {
            int code = 0;

            for (int i = 0; i < 4; i++)
            {
                char c = GetChar();

                switch (c)
                {
                case '0': case '1': case '2': case '3': case '4':
                case '5': case '6': case '7': case '8': case '9':
                    // Each hex digit shifts four bits in: "00e9" gives 0, 0, 14, then 14*16+9 =
                    // 233.
                    code = (code << 4) + c - '0';
                    break;

                case 'A': case 'B': case 'C': case 'D': case 'E': case 'F':
                    code = (code << 4) + c - 'A' + 10;
                    break;

                case 'a': case 'b': case 'c': case 'd': case 'e': case 'f':
                    code = (code << 4) + c - 'a' + 10;
                    break;

                default:
                    // A non-hex character, including the end of input, gives '?'; that character
                    // is consumed, and any remaining digits stay in the string as text.
                    return '?';
                }
            }

            // Four hex digits give at most 0xFFFF, so the value fits in a UTF-16 char.
            return (char)code;
        }

        /// <summary>
        /// Parse constants like 1.23e-10, true, false and null
        /// </summary>
        private object? ParseConst()
        {
            WriteLog("ParseConst");
            var sb = new StringBuilder();

            char c = GetChar();

            // Collects letters, digits, '_', '.', '-' and '+'; whitespace, ',', '}' or ']' ends
            // the token.
            while (JsonHelper.IsContValueChar(c))
            {
                sb.Append(c);
                c = GetChar();
            }

            // The terminator is put back so the calling loop sees the comma or the closing
            // bracket.
            UngetChar();

            // NumberStyles.Any with the invariant culture accepts forms such as "-12.5" and
            // "1.23e-10"; a number is tried before the keywords.
            string bsValue = sb.ToString();

            // decimal point
            if (decimal.TryParse(bsValue, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal dValue))
                return dValue;

            if (bsValue == "true")
                return true;

            // Keywords match only in lowercase, so "True" is unknown; the "null" keyword yields an
            // empty string.
            if (bsValue == "false")
                return false;

            // Invalid value -> treated as ''
            if (bsValue == "null")
                return "";

            // unknown constant 
            // -> null
            return null;
        }

        /// <summary>
        ///     One (or more) spaces until ':'...
        /// </summary>
        private bool ParseDelimiter(char cToSearch)
        {
            for (char c = GetChar(); c != 0; c = GetChar())
            {
                // ignore delimiters like ' ', '\r', '\n' (and space chars)
                if (JsonHelper.IsDelimiter(c))
                    continue;

                // The first non-whitespace character is consumed and compared, whether it matches
                // or not.
                return (c == cToSearch);
            }

            return false;
        }

        /// <summary>
        ///     Write current parser position to log
        /// </summary>
        private void WriteLog(string bsName)
        {
            // Each step calls this before consuming anything, so the entry shows the text that
            // step is about to read: at most 50 characters, cut at the first line break.
            string bs = GetStringFromCursor();

            int i = 0;
            for (; i < bs.Length && i < 50; i++)
            {
                if (bs[i] == '\r' || bs[i] == '\n')
                    break;
            }

            bs = bs.Substring(0, i);

            m_sbLog.AppendLine($"{bsName}: {bs}");
        }

        /// <summary>
        ///     Entspricht 'WriteLog("Error");'
        /// </summary>
        private void WriteError()
        {
            // Logs the text where parsing stopped.
            WriteLog("Error");
        }

        /// <summary>
        ///     Get next char from m_Source
        /// </summary>
        private char GetChar()
        {
            // '\0' marks the end, and the cursor is never moved past the length.
            if (m_Cursor >= m_Len)
                return '\x0';

            return m_Source[m_Cursor++];
        }

        /// <summary>
        ///     Unget non spaces char
        /// </summary>
        private void UngetChar()
        {
            // Steps back one character; at the start the cursor stays at 0.
            if (m_Cursor > 0)
                m_Cursor--;
        }
    }
}
