/*
 * Declares a navigation wrapper over an XmlNode: moving to parent, root, child and sibling nodes,
 * reading and writing named values with typed conversions, and appending or removing elements and
 * attributes.
 */
using System;
using System.Xml;


namespace galveRa
{
	public interface INavXml
	{
		string Name { get; }
		string Text { get; set; }

		INavXml Parent { get; }
		INavXml Root { get; }
		INavXml FirstChild { get; }
		INavXml LastChild { get; }
		INavXml PrevSibling { get; }
		INavXml NextSibling { get; }

		INavXml GetChildByName(string bsPath);
		string Get(String bsName);
		void Set(String bsName, String bsValue);
		double GetDouble(String bsName);
		int GetLong(String bsName);
		bool GetBool(String bsName);

		void RemoveChilds();
		void RemoveElements();
		INavXml AppendElement(String bsName);
		INavXml AppendElement(String bsName, String bsPrefix);
		INavXml AppendAttribute(String bsName);
		void Lost();

		/// <summary>
		/// Gives direct access to the wrapped System.Xml node.
		/// </summary>
		XmlNode Node { get; }

		void addElementValue(String bsName, String bsPrefix, String bsValue);
		void addAttributeValue(String bsName, String bsPrefix, String bsValue);
	}
}
