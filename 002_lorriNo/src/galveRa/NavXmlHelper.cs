/*
 * Static lookups over raw XmlNode trees that the navigation wrappers use to resolve names and
 * slash-separated paths. FindSubItemPath splits a path at its first slash and resolves that step
 * to the document top, the node itself, its parent, or a named sub-item. It then recurses on the
 * rest, and the last segment goes to FindSubItem.
 */
using System.Xml;
using System.Windows.Forms;

namespace galveRa
{
    public class NavXmlHelper
    {
        /// <summary>
        /// Attributes are searched before child nodes, so an attribute and a child element with the
        /// same name resolve to the attribute. A match on either the local name or the qualified
        /// name counts, and the first hit wins. Children of every node type are compared, not only
        /// elements.
        /// </summary>
        public static XmlNode FindSubItem(XmlNode xFrom, string bsName)
        {
            if (xFrom.Attributes != null
                && xFrom.Attributes.Count > 0)
            {
                for (int i = 0; i < xFrom.Attributes.Count; i++)
                {
                    XmlNode node = xFrom.Attributes[i];
                    if (node.LocalName == bsName || node.Name == bsName)
                        return node;
                }
            }

            XmlNode xSub = xFrom.FirstChild;
            while (xSub != null)
            {
                if (xSub.LocalName == bsName || xSub.Name == bsName)
                    return xSub;
                xSub = xSub.NextSibling;
            }
            return null;
        }
        /// <summary>
        /// Example: "../Bank/IBAN" from an Address node steps to its parent, then to the parent's
        /// first Bank item, then to IBAN inside it. A path without a slash is a single FindSubItem
        /// call, and any missing step returns null.
        /// </summary>
        public static XmlNode FindSubItemPath(XmlNode xFrom, string bsPath)
        {
            int c = bsPath.Length;
            for (int i = 0; i < c; i++)
                if (bsPath[i] == '/')
                {
                    XmlNode xSub = null;
                    // The post-increment makes bs the text before the slash and moves i past it,
                    // so the remainder starts right after the slash.
                    string bs = bsPath.Substring(0, i++);
                    string bsBlaMustNow = bsPath.Substring(i, c - i);

                    switch (bs)
                    {
                        case ""://wenn Pfad mit / anfängt
                            xSub = GetRootItem(xFrom);
                            break;
                        case ".":
                            xSub = xFrom;
                            break;
                        case "..":
                            xSub = xFrom.ParentNode;
                            break;
                        default:
                            xSub = FindSubItem(xFrom, bs);
                            break;
                    }

                    if (xSub == null)
                        return null;
                    else
                        return FindSubItemPath(xSub, bsBlaMustNow);
                }

            return FindSubItem(xFrom, bsPath);
        }

        /// <summary>
        /// Climbs ParentNode until it is null. For an element in a document this ends at the
        /// XmlDocument node, so "/Root/Name1" finds Root among the document's children. An
        /// attribute has no ParentNode and comes back as itself.
        /// </summary>
        public static XmlNode GetRootItem(XmlNode xFrom)
        {
            XmlNode xFROM = xFrom.ParentNode;

            if (xFROM == null)
                return xFrom;
            if (xFROM == xFrom)
                return xFrom;
            return GetRootItem(xFROM);
        }
    }
}
