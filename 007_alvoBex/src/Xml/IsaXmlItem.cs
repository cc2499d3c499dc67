using System;
using System.Xml;

namespace alvoBex.Xml
{
    /// <summary>
    ///     Xml item of a xml file
    /// </summary>
    public interface IsaXmlItem
    {
        /// <summary>
        ///     Tag-name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        ///     Tag-local-name
        /// </summary>
        string LocalName { get; }

        /// <summary>
        ///     Attribute-prefix
        /// </summary>
        string Prefix { get; }

        /// <summary>
        ///     Data attribute
        /// </summary>
        object? Data { get; set; }

        /// <summary>
        ///     Data component (as string!)
        ///     - Recommended to use 'Data' attribute
        /// </summary>
        string DataAsString { get; }

        /// <summary>
        ///     Is this item recognized 'by-it's-tag-name' as a record?
        /// </summary>
        /// <remarks>
        ///     For the 'xml-file-dialog'.
        ///     It's a flag to show root-items as expandable items like
        ///     a list of records with sub-items per record.
        ///     But we are looking for items as list with sub-lists
        ///     So there must be a few items, e.g. at the fron-end, for this handling.
        /// </remarks>
        bool IsRecord { get; set; }

        /// <summary>
        ///     Is this item expanded for dialog-tree-controls
        /// </summary>
        bool Expanded { get; set; }

        /// <summary>
        ///     Flag to send this item as a attribute
        /// </summary>
        bool IsAttribute { get; set; }

        /// <summary>
        ///     Flag if 'this.Name' == "xmlns"
        /// </summary>
        bool IsNameSpaceAttribute { get; }

        /// <summary>
        ///     First item within this item
        /// </summary>
        IsaXmlItem? FirstChild { get; }

        /// <summary>
        ///     Last item within this item
        /// </summary>
        IsaXmlItem? LastChild { get; }

        /// <summary>
        ///     This item's previous item
        /// </summary>
        IsaXmlItem? PrevSibling { get; }

        /// <summary>
        ///     This item's following item
        /// </summary>
        IsaXmlItem? NextSibling { get; }

        /// <summary>
        ///     This item's parent
        /// </summary>
        IsaXmlItem? Parent { get; }

        /// <summary>
        ///     The document this item belongs to
        /// </summary>
        IsaXmlItem Root { get; }

        /// <summary>
        ///     Set this item's name and data at once
        /// </summary>
        void Set(string bsName, object? oData);

        /// <summary>
        ///     Find or create a new item with the specified name.
        ///     With 'xmlns'-attribute handling
        /// </summary>
        void SetAppend(string bsName, object? oData);

        /// <summary>
        ///     Add an attribute to this item
        /// </summary>
        void AddAttribute(string bsName, object? oData);

        /// <summary>
        ///     Add an attribute to this item
        /// </summary>
        void SetAttribute(string bsName, object? oData);

        /// <summary>
        ///     Add a structure (with possible name-space-prefix)
        /// </summary>
        IsaXmlItem AddStructure(string bsName);

        /// <summary>
        ///     Load this item from a file.
        ///     This item is modified so that it is the new root item. 
        /// </summary>
        /// <param name="bsName">File name to load a XML document from</param>
        /// <param name="Mode">Mode to load the XML document from</param>
        /// <returns>Status of loading the document</returns>
        bool Load
        (
            string bsName,
            XmlStorageType Mode = XmlStorageType.XmlFile
        );

        /// <summary>
        ///     Save this item as a file.
        ///     If this item is not the root it makes a clone of this item to get a new root item.
        ///     And this clone is saved.
        /// </summary>
        /// <param name="bsName">File name to save the XML document to</param>
        /// <param name="Mode">Mode to save the XML document to</param>
        /// <returns>Status of saving the document</returns>
        bool Save
        (
            string bsName,
            XmlStorageType Mode = XmlStorageType.XmlFile
        );

        /// <summary>
        ///     Get a json-string for the item and it's sub-items
        /// </summary>
        string GetJson(bool UseFullNames);

        /// <summary>
        ///     Remove this item's children
        /// </summary>
        void RemoveChilds();

        /// <summary>
        ///     Find an item within the child-tree-list by name.
        ///     If the tag is not found, the parent tag items are listed also.
        ///     First found will be returned
        /// </summary>
        IsaXmlItem? FindItemName(string bsName);

        /// <summary>
        ///     Find an item within the child-tree-list by name
        ///     and return it's 'GetValue'-Data
        /// </summary>
        object? GetValueOf(string bsName);

        /// <summary>
        ///     Find an item within the child-tree-list by name
        ///     and return it's 'String'-Data
        /// </summary>
        string Get(string bsName);

        /// <summary>
        ///     Find an item within the child-tree-list by name
        ///     and return it's '.ToString()'-Data (double OK)
        /// </summary>
        double GetDouble(string bsName);

        /// <summary>
        ///     Find an item within the child-tree-list by name
        ///     and return it's 'IntValue(String)'-Data (double OK)
        /// </summary>
        int GetInt(string bsName);

        /// <summary>
        ///     Find an item within the child-tree-list by name
        ///     and return it's '(int)GetDouble()'-Data
        ///     the result can be (INT_MIN+1) .. (INT_MAX)!
        /// </summary>
        int GetLong(string bsName);

        /// <summary>
        ///     Find an item within the child-tree-list by name
        ///     and return it's '.ToLower() == "true"'-Data
        /// </summary>
        bool GetBool(string bsName);

        /// <summary>
        ///     Remove this item and all it's sub-items
        /// </summary>
        void Remove();
    }

    /// <summary>
    ///     XML storage type (in/out)
    /// </summary>
    public enum XmlStorageType
    {
        /// <summary>
        ///     UTF8-File
        /// </summary>
        XmlFile,

        /// <summary>
        ///     UTF8-File
        /// </summary>
        [Obsolete("Use 'XmlFile'")]
        XmlFile_Obsolete,

        /// <summary>
        ///     GAEB2000-File
        /// </summary>
        Gaeb2000File,

        /// <summary>
        ///     XML string within a file
        /// </summary>
        TextDirect,

        /// <summary>
        ///     HTML-File
        /// </summary>
        HtmlFile,
    }

}
