/*
 * Maps named descriptors, read from a line-based definition text, onto values and element lists in
 * an XML DOM. XmlDomDefinition parses the text into XmlDomDefinitionElement property bags keyed by
 * their '#' header line. Its getters look a descriptor up, then either return its constant "value"
 * or walk from a starting XmlDomHelper along the descriptor's "path" and read its "name".
 * XmlDomHelper wraps one XmlElement and does the actual navigation: slash-separated paths with "."
 * and "..", first-match child selection, and optional filtering of a candidate by a child or
 * attribute value. A definition must be loaded with LoadFile or LoadText before any getter can
 * find a descriptor.
 */
using alvoBex.Intern;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;


namespace alvoBex.Xml
{
    class XmlDomDefinition
    {
        /// <summary>
        /// Keyed by the full header line including the leading '#', so callers pass names such as
        /// "#Total", not "Total".
        /// </summary>
        Dictionary<string, XmlDomDefinitionElement> m_Elements = new Dictionary<string, XmlDomDefinitionElement>();

        /// <summary>
        /// Builds a new array from the dictionary on every call, so a later load does not change an
        /// array already returned.
        /// </summary>
        public XmlDomDefinitionElement[] DefinitionElements
        {
            get { return m_Elements.Values.ToArray(); }
        }

        /// <summary>
        /// With bOnlyFromDefaultLocation false, the name is first tried as given (absolute or
        /// relative to the current directory), and the module path is tried only if that fails.
        /// With true, only the module path is tried. The module path and the name are joined by
        /// plain string concatenation, with no separator added here.
        /// </summary>
        public bool LoadFile(String bsFileName, bool bOnlyFromDefaultLocation)
        {
            if (!bOnlyFromDefaultLocation)
                if (LoadFileDirect(bsFileName))
                    return true;
            string bsFullFileName = Tools.GetModulePath() + bsFileName;
            return LoadFileDirect(bsFullFileName);
        }

        /// <summary>
        /// Returns false on any exception, whether the file cannot be read or LoadText throws. A
        /// read failure leaves the previously loaded descriptors untouched because LoadText is
        /// never reached.
        /// </summary>
        private bool LoadFileDirect(String bsFileName)
        {
            try
            {
                string bsText = File.ReadAllText(bsFileName, System.Text.Encoding.UTF8);
                LoadText(bsText);
                return true;
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// After trimming, empty lines and lines starting with ';' are skipped, a line starting
        /// with '#' opens a new descriptor, and a "key=value" line adds a property to the most
        /// recent descriptor. Example: the lines "#Price", "path=Order/Items" and "name=Price" give
        /// descriptor "#Price" with two properties.
        /// </summary>
        public void LoadText(String bsText)
        {
            // Dropping '\r' first lets CRLF and LF text split the same way on '\n'.
            string[] bsLines = (bsText.Replace("\r", "")).Split('\n');
            XmlDomDefinitionElement currElement = null;
            // Clearing happens before parsing, so if a later line throws, the set stays partly
            // filled.
            m_Elements.Clear();
            foreach (string bsLine in bsLines)
            {
                string bsLine2 = bsLine.Trim();
                if (bsLine2.Length < 1)
                    continue;
                if (bsLine2[0] == ';')
                    continue;
                if (bsLine2[0] == '#')
                {
                    currElement = new XmlDomDefinitionElement(bsLine2);
                    // Dictionary.Add throws ArgumentException on a repeated header line; through
                    // LoadFileDirect this becomes a false return.
                    m_Elements.Add(bsLine2, currElement);
                    currElement = m_Elements[bsLine2];
                    continue;
                }
                // Key/value lines before the first header have no descriptor to belong to and are
                // dropped.
                if (currElement == null)
                    continue;
                // Splits at the first '=', so the value may itself contain '='. A line with no '='
                // or one starting with '=' (empty key) is ignored.
                int nPos = bsLine2.IndexOf('=');
                if (nPos <= 0)
                    continue;
                string bsName = bsLine2.Substring(0, nPos);
                string bsValue = bsLine2.Substring(nPos + 1);
                // A key repeated within one descriptor throws from XmlDomDefinitionElement.Add.
                currElement.Add(bsName, bsValue);
            }
        }

        /// <summary>
        /// False both for an unknown descriptor and for one whose value cannot be found from
        /// xmlFrom. A descriptor with a constant "value" counts as present whenever xmlFrom is not
        /// null.
        /// </summary>
        public bool HasValue(XmlDomHelper xmlFrom, String bsDescriptorName)
        {
            XmlDomDefinitionElement d = m_Elements.ContainsKey(bsDescriptorName) ? m_Elements[bsDescriptorName] : null;
            if (d == null)
                return false;
            return this._GetStringRaw(xmlFrom, d) != null;
        }
        /// <summary>
        /// Returns null when the descriptor is unknown, xmlFrom is null, the path cannot be
        /// followed, or the target is missing.
        /// </summary>
        public string GetString(XmlDomHelper xmlFrom, String bsDescriptorName)
        {
            XmlDomDefinitionElement d = m_Elements.ContainsKey(bsDescriptorName) ? m_Elements[bsDescriptorName] : null;
            if (d == null)
                return null;
            return this._GetStringRaw(xmlFrom, d);
        }
        public double GetDouble(XmlDomHelper xmlFrom, String bsDescriptorName)
        {
            return Tools.StringToDouble(GetString(xmlFrom, bsDescriptorName));
        }
        /// <summary>
        /// Empty or missing text gives false. "true"/"yes" and "false"/"no" are matched
        /// case-insensitively, and any other text is read as an integer where nonzero means true,
        /// e.g. "2" gives true and "0" gives false.
        /// </summary>
        public bool GetBool(XmlDomHelper xmlFrom, String bsDescriptorName)
        {
            string s = GetString(xmlFrom, bsDescriptorName);
            if (string.IsNullOrEmpty(s))
                return false;
            switch (s.ToLowerInvariant())
            {
                case "true" :
                case "yes" :
                    return true;
                case "false" :
                case "no" :
                    return false;
            }
            return Tools.StringToInt(s) != 0;
        }
        /// <summary>
        /// nFormat 102 selects Tools.DateFromString102; every other value, not just 120, falls
        /// through to Tools.DateFromString120.
        /// </summary>
        public DateTime GetDate(XmlDomHelper xmlFrom, String bsDescriptorName, int nFormat)
        {
            return (nFormat == 102)
                ? Tools.DateFromString102(GetString(xmlFrom, bsDescriptorName))
                : Tools.DateFromString120(GetString(xmlFrom, bsDescriptorName));
        }

        /// <summary>
        /// An unknown descriptor gives null, while a known one whose start is null or whose path
        /// cannot be followed gives an empty array, so callers can tell the two cases apart.
        /// </summary>
        public XmlDomHelper[] ListElements(XmlDomHelper xmlFrom, String bsDescriptorName)
        {
            XmlDomDefinitionElement d = m_Elements.ContainsKey(bsDescriptorName) ? m_Elements[bsDescriptorName] : null;
            if (d == null)
                return null;
            return this._ListElementsRaw(xmlFrom, d);
        }


        /// <summary>
        /// A "value" property wins over everything else and is returned without reading XML, though
        /// a null xmlFrom still yields null because that check runs first. Otherwise the path is
        /// resolved first, and "name", "filterName" and "filterValue" are passed to
        /// XmlDomHelper.GetString on the element it reaches.
        /// </summary>
        string _GetStringRaw(XmlDomHelper xmlFrom, XmlDomDefinitionElement d)
        {
            if (xmlFrom == null)
                return null;

            string bsValue = d._GetPropRaw("value");
            if (bsValue != null)
                return bsValue;

            xmlFrom = GetPath(xmlFrom, d);
            String name = d._GetPropRaw("name");
            String bsFilterName = d._GetPropRaw("filterName");
            String bsFilterValue = d._GetPropRaw("filterValue");

            if (xmlFrom == null)
                return null;

            return xmlFrom.GetString(name, bsFilterName, bsFilterValue);
        }
        /// <summary>
        /// Resolves the descriptor's path and lists the elements named by "name" there; the filter
        /// properties play no part in lists.
        /// </summary>
        XmlDomHelper[] _ListElementsRaw(XmlDomHelper xmlFrom, XmlDomDefinitionElement d)
        {
            if (xmlFrom != null)
            {
                xmlFrom = GetPath(xmlFrom, d);
                String name = d._GetPropRaw("name");

                if (xmlFrom != null)
                    return xmlFrom.ListElements(name);
            }
            return new XmlDomHelper[0];
        }
        /// <summary>
        /// Called from GetPath for '?' paths. It follows the referenced descriptor's own "path" and
        /// then its "name" to an element, applying the caller's child check at each of those two
        /// steps. A null descriptor yields null.
        /// </summary>
        XmlDomHelper _GetElementRaw(XmlDomHelper xmlFrom, XmlDomDefinitionElement d, string bsChildNameCheck, string bsChildValueToCheck)
        {
            if((xmlFrom == null) || (d == null))
                return null;

            String path = d._GetPropRaw("path");
            String name = d._GetPropRaw("name");

            String bsFilterName = d._GetPropRaw("filterName");
            String bsFilterValue = d._GetPropRaw("filterValue");

            if (!string.IsNullOrEmpty(path))
            {
                xmlFrom = xmlFrom.GetElement(path, bsChildNameCheck, bsChildValueToCheck);
                if (xmlFrom == null)
                    return null;
            }
            return xmlFrom.GetElement(name, bsChildNameCheck, bsChildValueToCheck);
        }
        /// <summary>
        /// A path starting with '?' names another descriptor. For example, path "?#Order" with
        /// pathFilterName "id" and pathFilterValue "7" locates the element that "#Order" describes,
        /// keeping only a candidate whose id is "7". Any other non-empty path is walked directly
        /// from xmlFrom, with the same filter on its last step, and no path keeps xmlFrom.
        /// </summary>
        XmlDomHelper GetPath(XmlDomHelper xmlFrom, XmlDomDefinitionElement d)
        {
            String bsPath = d._GetPropRaw("path");
            String bsFilterName = d._GetPropRaw("pathFilterName");
            String bsFilterValue = d._GetPropRaw("pathFilterValue");

            if (string.IsNullOrEmpty(bsPath))
                return xmlFrom;
            if (bsPath[0] != '?')
                return xmlFrom.GetElement(bsPath, bsFilterName, bsFilterValue);

            bsPath = bsPath.Substring(1);
            // The key after '?' must include the '#' of the referenced header; an unknown key
            // gives a null descriptor and so a null result.
            d = m_Elements.ContainsKey(bsPath) ? m_Elements[bsPath] : null;
            return _GetElementRaw(xmlFrom, d, bsFilterName, bsFilterValue);
        }
    }
    /// <summary>
    /// Property bag for one descriptor: the header line as its name plus the key/value lines under
    /// it.
    /// </summary>
    class XmlDomDefinitionElement
    {
        string m_Name;
        Dictionary<string, string> m_values;
        public XmlDomDefinitionElement(string bsName)
        { m_Name = bsName; m_values = new Dictionary<string, string>(); }
        /// <summary>
        /// Throws on a key already added, as Dictionary.Add does.
        /// </summary>
        public void Add(string bsName, string bsValue)
        { m_values.Add(bsName, bsValue); }
        public string Name { get { return m_Name; } }
        /// <summary>
        /// Null for a missing key, which every caller treats as "property not set".
        /// </summary>
        public string _GetPropRaw(string bsName)
        { return !m_values.ContainsKey(bsName) ? null : m_values[bsName]; }
    }
    /// <summary>
    /// Thin navigator over one XmlElement. Every step returns a new wrapper, and names are compared
    /// by LocalName, so namespace prefixes are ignored.
    /// </summary>
    class XmlDomHelper
    {
        XmlElement m_Element;

        public XmlDomHelper(XmlElement e)
        { m_Element = e; }

        public string Name { get { return m_Element.LocalName; } }
        /// <summary>
        /// Skips text, comment and other non-element nodes; returns null after the last element
        /// sibling.
        /// </summary>
        public XmlDomHelper NextSibling
        {
            get
            {
                XmlNode n = this.m_Element.NextSibling;
                while (n != null)
                {
                    if (n.NodeType == XmlNodeType.Element)
                        return new XmlDomHelper((XmlElement)n);
                    n = n.NextSibling;
                }
                return null;
            }
        }
        public XmlDomHelper Parent
        {
            get
            {
                return new XmlDomHelper((XmlElement)m_Element.ParentNode);
            }
        }
        /// <summary>
        /// Each '/' segment moves one level: "." stays, ".." goes to the parent, and a name moves
        /// to the first child element with that local name, with no retry on later same-named
        /// children. The child check applies only to the last segment. Example: "Items/Item" with
        /// "id" and "7" enters the first Items child and returns the first Item whose id attribute
        /// or id child text is "7". An empty name, including what remains after a trailing '/',
        /// returns this element.
        /// </summary>
        public XmlDomHelper GetElement(String bsName, String bsChildNameCheck, string bsChildValueToCheck)
        {
            if (string.IsNullOrEmpty(bsName))
                return this;

            int nPos = bsName.IndexOf("/");
            if (nPos >= 0)
            {
                String bsPart = bsName.Substring(0, nPos);
                switch (bsPart)
                {
                    case ".":
                        return GetElement(bsName.Substring(nPos + 1), bsChildNameCheck, bsChildValueToCheck);
                    case "..":
                        return Parent.GetElement(bsName.Substring(nPos + 1), bsChildNameCheck, bsChildValueToCheck);
                    default:
                        foreach (XmlNode n in m_Element.ChildNodes)
                            if (n.NodeType == XmlNodeType.Element)
                                if (n.LocalName == bsPart)
                                {
                                    XmlDomHelper e = new XmlDomHelper((XmlElement)n);
                                    return e.GetElement(bsName.Substring(nPos + 1), bsChildNameCheck, bsChildValueToCheck);
                                }
                        break;
                }
                return null;
            }

            if (m_Element.HasChildNodes)
                foreach (XmlNode n in m_Element.ChildNodes)
                    if (n.NodeType == XmlNodeType.Element)
                        if (n.LocalName == bsName)
                        {
                            XmlDomHelper e = new XmlDomHelper((XmlElement)n);
                            // A null check name accepts the first same-named child. Otherwise
                            // non-matching candidates are passed over and the loop tries the next
                            // same-named child.
                            if (bsChildNameCheck == null)
                                return e;
                            String s = e.GetString(bsChildNameCheck, null, null);// prueft halt entweder Attribute oder Childs
                            if (s == bsChildValueToCheck)
                                return e;
                        }
            return null;
        }
        /// <summary>
        /// Path handling is the same as in GetElement. At the last segment, a child element with
        /// that name supplies its InnerText; with bsAttributeToCheck set, the child must carry that
        /// attribute, and with exactly bsValueToCheck unless that is empty. An attribute of this
        /// element with that name is returned only when no child matched and no attribute filter is
        /// given, so a child element wins over an attribute of the same name.
        /// </summary>
        public String GetString(String bsName, string bsAttributeToCheck, string bsValueToCheck)
        {
            if (string.IsNullOrEmpty(bsName))
                return GetString();

            int nPos = bsName.IndexOf("/");
            if (nPos >= 0)
            {
                String bsPart = bsName.Substring(0, nPos);
                switch (bsPart)
                {
                    case ".":
                        return GetString(bsName.Substring(nPos + 1), bsAttributeToCheck, bsValueToCheck);
                    case "..":
                        return Parent.GetString(bsName.Substring(nPos + 1), bsAttributeToCheck, bsValueToCheck);
                    default:
                        foreach (XmlNode n in m_Element.ChildNodes)
                            if (n.NodeType == XmlNodeType.Element)
                                if (n.LocalName == bsPart)
                                {
                                    XmlDomHelper e = new XmlDomHelper((XmlElement)n); // e = Child
                                    return e.GetString(bsName.Substring(nPos + 1), bsAttributeToCheck, bsValueToCheck);
                                }
                        break;
                }
                return null;
            }

            if (m_Element.HasChildNodes)
                foreach (XmlNode n in m_Element.ChildNodes)
                    if (n.NodeType == XmlNodeType.Element)
                        if (n.LocalName == bsName)
                        {
                            XmlElement e = (XmlElement)n;
                            if (string.IsNullOrEmpty(bsAttributeToCheck))
                                return (new XmlDomHelper(e)).GetString();
                            if (e.HasAttribute(bsAttributeToCheck))
                                if (string.IsNullOrEmpty(bsValueToCheck) || (e.GetAttribute(bsAttributeToCheck) == bsValueToCheck))
                                    return (new XmlDomHelper(e)).GetString();
                        }

            if (m_Element.HasAttributes && string.IsNullOrEmpty(bsAttributeToCheck))
                foreach (XmlAttribute a in m_Element.Attributes)
                    if (a.LocalName == bsName)
                        return a.Value;
            return null;
        }
        /// <summary>
        /// InnerText concatenates all descendant text, not just the direct text nodes.
        /// </summary>
        public String GetString()
        {
            return m_Element.InnerText;
        }
        public double GetDouble(String bsName, string bsAttributeToCheck = null, string bsValueToCheck = null)
        {
            return Tools.StringToDouble(GetString(bsName, bsAttributeToCheck, bsValueToCheck));
        }
        public bool GetBool(String bsName, string bsAttributeToCheck = null, string bsValueToCheck = null)
        {
            string s = GetString(bsName, bsAttributeToCheck, bsValueToCheck);
            if (string.IsNullOrEmpty(s))
                return false;
            switch (s.ToLowerInvariant())
            {
                case "true":
                case "yes":
                    return true;
                case "false":
                case "no":
                    return false;
            }
            return Tools.StringToInt(s) != 0;
        }
        public DateTime GetDate102(String bsName)
        {
            return Tools.DateFromString102(GetString(bsName, null, null));
        }
        /// <summary>
        /// The first match comes from GetElement, then the walk continues through the following
        /// siblings, keeping those with the same local name and skipping others in between. bsName
        /// is replaced by the found element's name because the argument may be a path such as
        /// "Items/Item", whose last segment is what siblings must match. Siblings before the first
        /// match are never reached.
        /// </summary>
        public XmlDomHelper[] ListElements(String bsName)
        {
            List<XmlDomHelper> ret = new List<XmlDomHelper>();
            XmlDomHelper n = GetElement(bsName, null, null);
            if (n != null)
            {
                bsName = n.Name;
                while (n != null)
                {
                    if (n.Name == bsName)
                        ret.Add(n);
                    n = n.NextSibling;
                }
            }
            return ret.ToArray();
        }
    }
}
