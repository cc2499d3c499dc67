/*
 * Dictionary of name/value tokens read from and written back to "name=value;" strings, with
 * lookups that try the exact, upper-case and lower-case forms of a name. ListTokens parses a
 * string into the dictionary. Get, Set and TestKey share the same three-step key search. GetDouble
 * and GetInt hand the text value to NumericParser. AsTokenString serialises the entries again.
 */
using System.Collections.Generic;
using System.Text;

namespace belveVel
{
    internal class TokenDictionary: Dictionary<string, string>
    {
        internal static TokenDictionary ListTokens(string bsSource)
        {
            // Sequenz << 'name'='value' ';' ... >> wird gewandelt in TokenDictionary ['NAME']='VALUE'
            TokenDictionary TokenDict = new TokenDictionary();

            // Keys are stored as written. Only the text between the first and second '=' becomes
            // the value, so "A=1=2" stores "1" and "B" stores "". A repeated name makes Add throw.
            foreach (string s1 in bsSource.Split(';'))
            {
                if (s1.Length>0)
                {
                    string[] s2 = s1.Split('=');
                    if (s2.Length>1)
                    {
                        TokenDict.Add(s2[0], s2[1]);
                    }
                    else
                    {
                        TokenDict.Add(s2[0], "");
                    }
                }
            }
            return TokenDict;
        }
        public string Get(string bsName) // returns string of bsTokens
        {
            // Missing names return "". A key stored in mixed case, such as "Width", is found only
            // by that exact spelling.
            if (ContainsKey(bsName))
            {
                return this[bsName];
            }
            if (ContainsKey(bsName.ToUpperInvariant()))
            {
                return this[bsName.ToUpperInvariant()];
            }
            if (ContainsKey(bsName.ToLowerInvariant()))
            {
                return this[bsName.ToLowerInvariant()];
            }
            return "";
        }
        public double GetDouble(string bsName) // returns double value of bsTokens
        {
            // Every "//" is turned into "/" before the text is handed to
            // NumericParser.ParseSimple.Evaluate.
            return NumericParser.ParseSimple.Evaluate(Get(bsName).Replace("//","/"));
        }
        public int GetInt(string bsName)
        {
            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
            return (int)GetDouble(bsName);
        }
        public bool Set(string bsName, string bsValue, bool bAutoAppend = false)
        {
            if (ContainsKey(bsName))
            {
                this[bsName] = bsValue;
                return true;
            }
            if (ContainsKey(bsName.ToUpperInvariant()))
            {
                this[bsName.ToUpperInvariant()] = bsValue;
                return true;
            }
            if (ContainsKey(bsName.ToLowerInvariant()))
            {
                this[bsName.ToLowerInvariant()] = bsValue;
                return true;
            }
            // An unknown name is added under its given spelling only when bAutoAppend is set.
            // Otherwise false tells the caller that nothing changed.
            if (bAutoAppend)
            {
                Add(bsName, bsValue);
                return true;
            }
            return false;
        }
        public bool TestKey(string bsName)
        {
            return (ContainsKey(bsName) ||
                ContainsKey(bsName.ToUpperInvariant()) ||
                ContainsKey(bsName.ToLowerInvariant()));
        }

        public string AsTokenString()
        {
            StringBuilder sb = new StringBuilder();
            // Each entry is written as "key=value;". Entries follow the dictionary's enumeration
            // order, and values containing ';' or '=' will not read back the same through
            // ListTokens.
            foreach (string bsKey in Keys)
            {
                sb.Append(bsKey);
                sb.Append("=");
                sb.Append(this[bsKey]);
                sb.Append(";");
            }
            return sb.ToString();
        }
    }
}
