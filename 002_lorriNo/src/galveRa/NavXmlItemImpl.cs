/*
 * Implements INavXml over one XmlNode, giving element navigation, value access by name or path,
 * and tree editing. Every navigation getter returns a new wrapper and skips non-element nodes.
 * Attributes are surfaced as NavXmlItemImplAttribute items, which continue into the element
 * children. Get and GetChildByName resolve paths through NavXmlHelper. Set looks only at direct
 * attributes and children, and appends an element when nothing matches. The typed getters convert
 * the text returned by Get through NavSystemTools.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace galveRa
{
    public class NavXmlItemImpl : INavXml
    {
        #region Members
        /// <summary>
        /// The wrapped node. NavXmlDocument replaces it after construction when it creates or loads
        /// a document.
        /// </summary>
        protected XmlNode m_Node;
        #endregion

        #region Constructor

        public NavXmlItemImpl(XmlNode n)
        {
            this.m_Node = n;
        }

        #endregion

        #region INavXMLObject Members
        public XmlNode Node {
            get { return this.m_Node; }
        }

        /// <summary>
        /// RemoveAll drops attributes and children together. The text is read first and written
        /// back, so the node keeps its combined inner text as a single text child. Example: &lt;a
        /// x="1"&gt;hi&lt;b&gt;there&lt;/b&gt;&lt;/a&gt; becomes &lt;a&gt;hithere&lt;/a&gt;.
        /// </summary>
        public void RemoveChilds()
        {
            string bsValue = Text;
            m_Node.RemoveAll();
            Text = bsValue;
        }
        /// <summary>
        /// Removes every child node, including text and comments, but leaves attributes in place.
        /// Counting down from the end keeps the remaining indices valid while the list shrinks.
        /// </summary>
        public void RemoveElements()
        {
            int i = m_Node.ChildNodes.Count;
            while (i > 0)
                m_Node.RemoveChild(m_Node.ChildNodes.Item(--i));
        }
        public string Name
        {
            get
            {
                // Example: an element with prefix b and local name Item yields "b:Item". Without a
                // prefix, only the local name is returned.
                return ((m_Node.Prefix != null && m_Node.Prefix != "") ? (m_Node.Prefix + ":") : "") + m_Node.LocalName;
            }
        }

        public string Text
        {
            get
            {
                if (m_Node.InnerText == null)
                    return "";
                return m_Node.InnerText;
            }
            set
            {
                m_Node.InnerText = value;
            }
        }

        public INavXml Parent
        {
            get
            {
                // For a document element the parent wrapper holds the XmlDocument node, and for a
                // parentless node it holds null.
                return new NavXmlItemImpl(m_Node.ParentNode);
            }
        }

        public INavXml Root
        {
            get
            {
                return new NavXmlItemImpl(m_Node.OwnerDocument.DocumentElement);
            }
        }

        public INavXml FirstChild
        {
            get
            {
                try
                {
                    // Attributes come first: if the node has any, FirstChild is its first
                    // attribute. NextSibling on the last attribute then leads to the first element
                    // child. Text, comments and other non-element children are skipped.
                    if (this.m_Node.Attributes != null
                        && this.m_Node.Attributes.Count > 0)
                        return new NavXmlItemImplAttribute(m_Node.Attributes[0], m_Node);

                    XmlNode node = this.m_Node.FirstChild;
                    while (node != null && node.NodeType != XmlNodeType.Element)
                        node = node.NextSibling;
                    if (node != null)
                        return new NavXmlItemImpl(node);
                }
                catch (Exception)
                { }
                // Null means there is no attribute and no element child, or that an exception was
                // swallowed above.
                return null;
            }
        }
        /// <summary>
        /// Unlike FirstChild, this never returns an attribute, so LastChild and PrevSibling walk
        /// elements only.
        /// </summary>
        public INavXml LastChild
        {
            get
            {
                try
                {
                    XmlNode node = this.m_Node.LastChild;
                    while (node != null && node.NodeType != XmlNodeType.Element)
                        node = node.PreviousSibling;
                    if (node != null)
                        return new NavXmlItemImpl(node);
                }
                catch (Exception)
                { }
                return null;
            }
        }
        public INavXml PrevSibling
        {
            get
            {
                try
                {
                    XmlNode node = this.m_Node.PreviousSibling;
                    while (node != null && node.NodeType != XmlNodeType.Element)
                        node = node.PreviousSibling;
                    if (node != null)
                        return new NavXmlItemImpl(node);
                }
                catch (Exception)
                { }
                return null;
            }
        }
        public INavXml NextSibling
        {
            get
            {
                try
                {
                    XmlNode node = this.m_Node.NextSibling;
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
        /// Accepts a path, as GetChildByName does. A missing item yields an empty string, so an
        /// absent value cannot be told apart from an empty one. For an element, the text includes
        /// the text of all its descendants.
        /// </summary>
        public string Get(string bsName)
        {
            INavXml xXml = this.GetChildByName(bsName);
            return (xXml == null) ? "" : xXml.Text;
        }

        /// <summary>
        /// The name is not treated as a path here: only direct attributes and children are
        /// searched. A matching attribute gets the value. Otherwise the first matching child has
        /// its content replaced by the text, or a new element is appended.
        /// </summary>
        public void Set(string bsName, string bsValue)
        {
            INavXml xXml = this.FindItemNameShort(bsName);
            if (xXml == null)
                xXml = this.AppendElement(bsName);
            xXml.Text = bsValue;
        }

        /// <summary>
        /// An empty prefix inherits this node's prefix. A prefixed element takes the namespace URI
        /// bound to that prefix in scope at this node, so children of a prefixed node share its
        /// prefix unless another one is given.
        /// </summary>
        public INavXml AppendElement(string bsName, string bsPrefix)
        {
            XmlNode child = null;
            if (String.IsNullOrEmpty(bsPrefix))
                bsPrefix = this.m_Node.Prefix;
            if (String.IsNullOrEmpty(bsPrefix))
                child = this.m_Node.OwnerDocument.CreateElement(bsName);
            else
                child = this.m_Node.OwnerDocument.CreateElement(bsPrefix, bsName, this.m_Node.GetNamespaceOfPrefix(bsPrefix));
            this.m_Node.AppendChild(child);
            return new NavXmlItemImpl(child);
        }
        public INavXml AppendElement(string bsName)
        {
            return AppendElement(bsName, null);
        }

        /// <summary>
        /// Creates the attribute with no value; callers set the value through the returned wrapper.
        /// XmlAttributeCollection.Append replaces an existing attribute of the same name.
        /// </summary>
        public INavXml AppendAttribute(string bsName)
        {
            XmlAttribute a = m_Node.OwnerDocument.CreateAttribute(bsName);
            m_Node.Attributes.Append(a);
            return new NavXmlItemImplAttribute(a, m_Node);
        }

        /// <summary>
        /// Detaches this node from its parent. The wrapper keeps pointing at the detached node.
        /// </summary>
        public void Lost()
        {
            m_Node.ParentNode.RemoveChild(m_Node);
        }
        /// <summary>
        /// An absent item reaches the converter as an empty string, because Get returns "" for it.
        /// </summary>
        public double GetDouble(string bsName)
        {
            return NavSystemTools.StringToDouble(Get(bsName), false);
        }
        public int GetLong(string bsName)
        {
            return NavSystemTools.StringToInt(Get(bsName), false);
        }
        public bool GetBool(string bsName)
        {
            return NavSystemTools.StringToBool(Get(bsName), false);
        }

        public INavXml GetChildByName(string bsPath)
        {
            XmlNode xNode = NavXmlHelper.FindSubItemPath(this.m_Node, bsPath);
            if (xNode == null)
                return null;
            // An attribute found along the path is wrapped together with its owning element,
            // because NextSibling and Lost on the wrapper work through that element.
            if (xNode.NodeType == XmlNodeType.Attribute)
                return new NavXmlItemImplAttribute((XmlAttribute)xNode, ((XmlAttribute)xNode).OwnerElement);
            return new NavXmlItemImpl(xNode);
        }
        /// <summary>
        /// Single-step lookup used by Set. m_Node is the right owner for an attribute here, because
        /// FindSubItem only checks this node's own attributes.
        /// </summary>
        private INavXml FindItemNameShort(string bsPath)
        {
            XmlNode xNode = NavXmlHelper.FindSubItem(this.m_Node, bsPath);
            if (xNode == null)
                return null;
            if (xNode.NodeType == XmlNodeType.Attribute)
                return new NavXmlItemImplAttribute((XmlAttribute)xNode, this.m_Node);
            return new NavXmlItemImpl(xNode);
        }

            
        /// <summary>
        /// Always appends, even when an element of that name already exists, unlike Set, which
        /// reuses the first match.
        /// </summary>
        public void addElementValue(string bsName, string bsPrefix, string bsValue)
        {
            AppendElement(bsName, bsPrefix).Text = bsValue;
        }
        
        /// <summary>
        /// Prefix handling matches AppendElement, except that an empty prefix is not inherited from
        /// the element.
        /// </summary>
        public void addAttributeValue(string bsName, string bsPrefix, string bsValue)
        {
            XmlAttribute attr;
            if (String.IsNullOrEmpty(bsPrefix))
                attr = m_Node.OwnerDocument.CreateAttribute(bsName);
            else
                attr = m_Node.OwnerDocument.CreateAttribute(bsPrefix, bsName, this.m_Node.GetNamespaceOfPrefix(bsPrefix));
            attr.Value = bsValue;
            m_Node.Attributes.Append(attr);
        }
        #endregion
    }
}
