/*
 * Adapts one XmlAttribute to INavXml so that attributes can sit in the same navigation chain as
 * elements. The owning element is stored separately, because Parent, Root, NextSibling and Lost
 * all go through it. Text maps to the attribute value. The child-oriented members do nothing or
 * return an empty string, zero, false or null, and the two add methods throw
 * NotSupportedException.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace galveRa
{
    public class NavXmlItemImplAttribute : INavXml
    {
        //Members
        public XmlAttribute m_a=null;
        /// <summary>
        /// The owning element is passed in by the creator rather than read from the attribute.
        /// Parent, Root, NextSibling and Lost all rely on it being set.
        /// </summary>
        public XmlNode m_Parent;

        #region Constructor
        public NavXmlItemImplAttribute(XmlAttribute a, XmlNode parentNode)
        {
            this.m_a = a;
            m_Parent = parentNode;
        }
        #endregion

        #region INavXMLObject Members
        public XmlNode Node
        {
            get { return m_a; }
        }
        public void RemoveChilds()
        {
            //nothing
        }
        public void RemoveElements()
        {
            //nothing
        }
        public string Name
        {
            get
            {
                return ((m_a.Prefix != null && m_a.Prefix != "") ? (m_a.Prefix + ":") : "") + m_a.LocalName;
            }
        }

        public string Text
        {
            get
            {
                if (m_a.Value == null)
                    return "";
                return m_a.Value;
            }
            set
            {
                m_a.Value = value;
            }
        }

        public INavXml Parent
        {
            get
            {
                // Builds a new element wrapper around the stored owner on every call.
                return new NavXmlItemImpl(m_Parent);
            }
        }
        public INavXml Root
        {
            get
            {
                // Resolves through the owner element, whose Root is the document element.
                return Parent.Root;
            }
        }

        public INavXml FirstChild
        {
            get
            {
                return null;
            }
        }
        public INavXml LastChild
        {
            get
            {
                return null;
            }
        }
        public INavXml PrevSibling
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Continues the order that NavXmlItemImpl.FirstChild starts: first the owner's next
        /// attribute, then, after the last attribute, the owner's first element child. Example: on
        /// &lt;Bank a="1" b="2"&gt;&lt;IBAN/&gt;&lt;/Bank&gt;, NextSibling of a is b, and
        /// NextSibling of b is IBAN.
        /// </summary>
        public INavXml NextSibling
        {
            get
            {
                if (m_Parent == null)
                    MessageBox.Show("m_Parent == null");
                //eigene Attribute
                try
                {
                    // The loop stops one short of the last index so that i + 1 stays in range. The
                    // last attribute falls through to the child search below.
                    int nCount = m_Parent.Attributes.Count - 1;
                    for (int i = 0; i < nCount; i++)
                        if (m_Parent.Attributes[i] == m_a)
                            return new NavXmlItemImplAttribute(m_Parent.Attributes[i + 1], m_Parent);
                }
                catch (Exception)
                { }
                //sonst eigene Kinder
                try
                {
                    XmlNode node = m_Parent.FirstChild;
                    while (node != null && node.NodeType != XmlNodeType.Element)
                        node = node.NextSibling;
                    if (node != null)
                        return new NavXmlItemImpl(node);
                }
                catch (Exception)
                { }
                return null;
            }
        }

        /// <summary>
        /// Get always returns an empty string and Set ignores its arguments. The typed getters
        /// below likewise return zero or false.
        /// </summary>
        public string Get(string bsName)
        {
            return "";
        }

        public void Set(string bsName, string bsValue)
        {
        }



        public double GetDouble(string bsName)
        {
            return 0;
        }
        public int GetLong(string bsName)
        {
            return 0;
        }
        public bool GetBool(string bsName)
        {
            return false;
        }

        /// <summary>
        /// The lookup starts at the attribute itself. A leading slash stays on the attribute, since
        /// an attribute has no ParentNode, and ".." reaches null, which ends the lookup.
        /// </summary>
        public INavXml GetChildByName(string bsPath)
        {
            XmlNode xNode = NavXmlHelper.FindSubItemPath(this.m_a, bsPath);
            if (xNode == null)
                return null;
            if (xNode.NodeType == XmlNodeType.Attribute)
                return new NavXmlItemImplAttribute((XmlAttribute)xNode, ((XmlAttribute)xNode).OwnerElement);
            return new NavXmlItemImpl(xNode);
        }

        /// <summary>
        /// Returns null for both overloads and for AppendAttribute, so the caller can tell that
        /// nothing was added.
        /// </summary>
        public INavXml AppendElement(string bsName)
        {
            return null;
        }
        public INavXml AppendElement(string bsName, string bsPrefix)
        {
            return null;
        }
        public INavXml AppendAttribute(string bsName)
        {
            return null;
        }

        /// <summary>
        /// Removes the attribute from the stored owner's attribute collection.
        /// </summary>
        public void Lost()
        {
            m_Parent.Attributes.Remove(m_a);
        }
        /// <summary>
        /// Unlike the AppendElement overloads, these two throw instead of returning null.
        /// </summary>
        public void addElementValue(string bsName, string bsPrefix, string bsValue)
        {
            throw new NotSupportedException();
        }

        public void addAttributeValue(string bsName, string bsPrefix, string bsValue)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
