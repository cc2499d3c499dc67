using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace saDtaConvert2
{
    /// <summary>A named value of a GAEB 2000 structure ([Name]text[end]).</summary>
    public class saGaeb2kAttribute : IsaGaeb2kAttribute
    {
        internal string m_Name;
        internal string m_Value;

        internal saGaeb2kAttribute(string bsName, string bsValue)
        {
            m_Name = bsName;
            m_Value = bsValue ?? "";
        }

        public string GetName() { return m_Name; }
        public bool IsAttribute() { return true; }
        public bool IsStructure() { return false; }

        /// <summary>The text without RTF markup, lines joined with CR LF.</summary>
        public string GetPlainText()
        {
            if (!m_Value.StartsWith("{\\rtf"))
                return m_Value;
            string s = Regex.Replace(m_Value, @"\\par[d]?\s?", "\r\n");
            s = Regex.Replace(s, @"\{\\\*[^{}]*\}|\\[a-z]+-?\d*\s?|[{}]", "");
            return s.Trim();
        }
    }

    /// <summary>A GAEB 2000 structure (#begin[Name] ... #end[Name]).</summary>
    public class saGaeb2kStructure : IsaGaeb2kStructure
    {
        internal string m_Name;
        internal saGaeb2kStructure m_Parent;
        internal List<IsaGaeb2kElement> m_Items = new List<IsaGaeb2kElement>();

        internal saGaeb2kStructure(string bsName, saGaeb2kStructure parent)
        {
            m_Name = bsName;
            m_Parent = parent;
        }

        public string GetName() { return m_Name; }
        public bool IsAttribute() { return false; }
        public bool IsStructure() { return true; }
        public int GetCount() { return m_Items.Count; }

        public IsaGaeb2kElement GetItem(int index)
        {
            return (index >= 0 && index < m_Items.Count) ? m_Items[index] : null;
        }

        public IsaGaeb2kElement GetItemByName(string bsName)
        {
            foreach (IsaGaeb2kElement item in m_Items)
                if (item.GetName() == bsName)
                    return item;
            return null;
        }

        public IsaGaeb2kStructure GetElementByName(string bsName, bool bRecursive)
        {
            foreach (IsaGaeb2kElement item in m_Items)
            {
                saGaeb2kStructure child = item as saGaeb2kStructure;
                if (child == null)
                    continue;
                if (child.m_Name == bsName)
                    return child;
                if (bRecursive)
                {
                    IsaGaeb2kStructure found = child.GetElementByName(bsName, true);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>The value's text, "" when there is none.</summary>
        public string GetValue(string bsName)
        {
            saGaeb2kAttribute attr = GetItemByName(bsName) as saGaeb2kAttribute;
            return (attr == null) ? "" : attr.m_Value;
        }

        public double GetValueD(string bsName)
        {
            return ToDouble(GetValue(bsName));
        }

        public int GetValueI(string bsName)
        {
            return (int)Math.Round(GetValueD(bsName));
        }

        public IsaGaeb2kStructure GetFirstChild()
        {
            foreach (IsaGaeb2kElement item in m_Items)
                if (item is saGaeb2kStructure)
                    return (IsaGaeb2kStructure)item;
            return null;
        }

        public IsaGaeb2kStructure GetNextSibling()
        {
            if (m_Parent == null)
                return null;
            List<IsaGaeb2kElement> items = m_Parent.m_Items;
            for (int i = items.IndexOf(this) + 1; i < items.Count; i++)
                if (items[i] is saGaeb2kStructure)
                    return (IsaGaeb2kStructure)items[i];
            return null;
        }

        public IsaGaeb2kStructure AddNewStructure(string bsName)
        {
            saGaeb2kStructure child = new saGaeb2kStructure(bsName, this);
            m_Items.Add(child);
            return child;
        }

        public IsaGaeb2kAttribute AddNewAttribute(string bsName, string bsValue)
        {
            saGaeb2kAttribute attr = new saGaeb2kAttribute(bsName, bsValue);
            m_Items.Add(attr);
            return attr;
        }

        /// <summary>Sets a value, replacing the first one of that name; empty values are left out.</summary>
        internal void SetValue(string bsName, string bsValue)
        {
            saGaeb2kAttribute attr = GetItemByName(bsName) as saGaeb2kAttribute;
            if (attr != null)
                attr.m_Value = bsValue ?? "";
            else if (!string.IsNullOrEmpty(bsValue))
                AddNewAttribute(bsName, bsValue);
        }

        internal saGaeb2kStructure Child(string bsName)
        {
            return (saGaeb2kStructure)(GetElementByName(bsName, false) ?? AddNewStructure(bsName));
        }

        /// <summary>Every structure below this one with the given name, depth first.</summary>
        internal IEnumerable<saGaeb2kStructure> FindAll(string bsName)
        {
            foreach (IsaGaeb2kElement item in m_Items)
            {
                saGaeb2kStructure child = item as saGaeb2kStructure;
                if (child == null)
                    continue;
                if (child.m_Name == bsName)
                    yield return child;
                foreach (saGaeb2kStructure sub in child.FindAll(bsName))
                    yield return sub;
            }
        }

        internal static double ToDouble(string bsValue)
        {
            double d;
            if (string.IsNullOrEmpty(bsValue))
                return 0;
            string s = bsValue.Trim();
            // German decimal comma: "1.234,50" or "12,5"
            if (s.IndexOf(',') >= 0)
                s = s.Replace(".", "").Replace(',', '.');
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        internal static string FromDouble(double d, int decimals)
        {
            return Math.Round(d, decimals).ToString("0." + new string('0', decimals), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A GAEB 2000 document with its reader and writer.</summary>
    public class saGaeb2kHandler : IsaGaeb2kHandler
    {
        internal saGaeb2kStructure m_Root;
        internal string m_Error = "";

        internal saGaeb2kHandler()
        {
            m_Root = new saGaeb2kStructure("GAEB", null);
        }

        public IsaGaeb2kStructure GetGAEB() { return m_Root; }

        /// <summary>Writes the document as GAEB 2000 (Windows-1252).</summary>
        public bool SaveToFile(string bsFileName)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                Write(sb, m_Root, 0);
                File.WriteAllText(bsFileName, sb.ToString(), Encoding.GetEncoding(1252));
                return true;
            }
            catch (Exception e)
            {
                m_Error = e.Message;
                return false;
            }
        }

        static void Write(StringBuilder sb, saGaeb2kStructure s, int level)
        {
            string indent = new string(' ', level);
            sb.Append(indent).Append("#begin[").Append(s.m_Name).Append("]\r\n");
            foreach (IsaGaeb2kElement item in s.m_Items)
            {
                saGaeb2kAttribute attr = item as saGaeb2kAttribute;
                if (attr != null)
                    sb.Append(indent).Append(' ').Append('[').Append(attr.m_Name).Append(']')
                      .Append(attr.m_Value.Replace("\r\n", "\n").Replace("\n", "\r\n")).Append("[end]\r\n");
                else
                    Write(sb, (saGaeb2kStructure)item, level + 1);
            }
            sb.Append(indent).Append("#end[").Append(s.m_Name).Append("]\r\n");
        }

        static readonly Regex s_Token = new Regex(@"#begin\[([^\]]+)\]|#end\[([^\]]+)\]|\[([^\]\[]+)\](.*?)\[end\]",
                                                    RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>Parses GAEB 2000 text; null with a message when the nesting is broken.</summary>
        internal static saGaeb2kHandler Parse(string bsText, out string bsError)
        {
            bsError = "";
            saGaeb2kHandler handler = null;
            saGaeb2kStructure current = null;
            foreach (Match m in s_Token.Matches(bsText))
            {
                if (m.Groups[1].Success)
                {
                    if (current == null)
                    {
                        if (handler != null)
                            break;
                        handler = new saGaeb2kHandler();
                        handler.m_Root.m_Name = m.Groups[1].Value;
                        current = handler.m_Root;
                    }
                    else
                        current = (saGaeb2kStructure)current.AddNewStructure(m.Groups[1].Value);
                }
                else if (m.Groups[2].Success)
                {
                    if (current == null || current.m_Name != m.Groups[2].Value)
                    {
                        bsError = "GAEB-2000: #end[" + m.Groups[2].Value + "] passt nicht zu #begin[" +
                                  (current == null ? "" : current.m_Name) + "]";
                        return null;
                    }
                    current = current.m_Parent;
                }
                else if (current != null)
                {
                    current.AddNewAttribute(m.Groups[3].Value, m.Groups[4].Value.Replace("\r\n", "\n").Replace("\n", "\r\n"));
                }
            }
            if (handler == null)
                bsError = "GAEB-2000: kein #begin[GAEB] gefunden";
            else if (current != null)
                bsError = "GAEB-2000: #end[" + current.m_Name + "] fehlt";
            return (bsError == "") ? handler : null;
        }
    }
}
