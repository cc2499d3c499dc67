/**
 * @file   CsaXmlItem.cs
 * @brief  Class to build a tree of XML elements as well as loading and 
 *         saving *.xml and GAEB2000-files.
 */

using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Globalization;
using saDtaConvert2;
using alvoBex.Json;

namespace alvoBex.Xml
{
/// @brief A single node of an XML-structure. Forms a binary tree.
public class CsaXmlItem : IsaXmlItem
  { /** @name static properties
      *  @{  */
      /// @brief Property for a message box to show in case of an error
      public static bool ShowErrorMessages { get; set; } = false;
      /// @brief Property for specification of output indent (0 = no indent)
      public static int Indent { get; set; } = 2; 
   /**  @}  */
   
   /** @name private fields
    *  @{  */
      private string    m_Name = "NewItem";       ///<  name of this node (without namespace)
      private bool      m_IsRecord = false;       ///<  flags that the item has child elements
      private bool      m_Expanded = false;       ///<  flags that the item is expanded showing its childs
      private bool      m_IsAttribute = false;    ///<  item is an attribute of its parent

      private CsaXmlItem m_FirstChild = null;   ///<  pointer to the first child node
      private CsaXmlItem m_PrevSibling = null;  ///<  pointer to previous node at the same hirachical level
      private CsaXmlItem m_NextSibling = null;  ///<  pointer to next node at the same hirachical level
      private CsaXmlItem m_Parent = null;       ///<  pointer to parent node
   /**  @}  */
   
   /** @name interface IsaXmlItem: public properties
     *  @{  */
      /// @brief Property to access fqName of the xml element (getter & setter)
      public string       Name { get { return(m_Name); }
                               set { m_Name = value; } }
      /// @brief Property to access local (in namespace) name
      public string       LocalName { get { int x = m_Name.LastIndexOf(':');
                                            // Only the text after the last colon is the local
                                            // name, e.g. "a:b:Name" gives "Name" and prefix "a:b".
                                            if (x >= 0) {return(m_Name.Substring(x+1));}
                                            else        {return(m_Name);}
                                           } }
      
      /// @brief Property to access prefix of fqName of element or attribute
      public string       Prefix { get { int x = m_Name.LastIndexOf(':');
                                         if (x >= 0) {return(m_Name.Substring(0, x));}
                                         else        {return("");}
                                        } }
      
      public object       Data { get; set; }
      
      public string       DataAsString { get { if (Data == null) {return("");} 
                                               else         {return(Data.ToString());}
                                             } }
      
      public bool         IsRecord { get {return(m_IsRecord);} 
                                     // Setting the record flag clears the attribute flag, and
                                     // clearing it also collapses the node, so an attribute is
                                     // never a record and a non-record is never expanded.
                                     set {m_IsRecord = value; if (m_IsRecord) {m_IsAttribute=false;} else {m_Expanded = false;} } }
                                     
      /** @brief Property if expanded (getter & setter)
       *
       *  @details If true the record is shown expanded in an UI-tree
       */
      public bool         Expanded { get { return(m_Expanded);} 
                                     set {m_Expanded = value; if (m_Expanded) {m_IsAttribute=false;} } }
      
      public bool         IsAttribute { get { return(m_IsAttribute);} 
                                        // Making a node an attribute resets both record and
                                        // expanded flags to keep the three flags consistent.
                                        set {m_IsAttribute = value; if (m_IsAttribute) {m_IsRecord=m_Expanded=false;} } }
      
      /// <summary>
      /// True for "xmlns" itself and for any "xmlns:x" declaration; such items are skipped on
      /// tender export and, with short names, in JSON.
      /// </summary>
      public bool         IsNameSpaceAttribute { get { if (IsAttribute) {return(Prefix=="xmlns" || Name=="xmlns");} return (false); } }
      
      public IsaXmlItem   FirstChild { get { return(m_FirstChild); } }
      public IsaXmlItem   LastChild { get { return(GetLastChild()); } }
      private CsaXmlItem GetLastChild() {
         for (CsaXmlItem c = m_FirstChild; c != null; c = c.m_NextSibling) {
            if (c.m_NextSibling == null) {
               return(c);
            }
         }
         return(null);
      }
      public IsaXmlItem   PrevSibling { get { return(m_PrevSibling); } }
      public IsaXmlItem   NextSibling { get { return(m_NextSibling); } }
      public IsaXmlItem   Parent { get { return(m_Parent);} }
      public IsaXmlItem   Root { get { return(_GetRoot());} }
      private CsaXmlItem _GetRoot() {
         if (m_Parent == null) {
            return(this);
         }
         // Walks up recursively, so a very deep tree costs one stack frame per level.
         return(m_Parent._GetRoot());
      }
   /**  @} */
   
   /** @name IsaXmlItem: adding and searching child items
    *  @{  */
      public void Set(string bsName, object oData) {
         // Set updates the first child whose name matches case-insensitively, or resolves a path;
         // only when nothing is found is a new element appended, so a path that does not exist is
         // passed to SetAppend and yields no node.
         CsaXmlItem child = _FindItemName(bsName);
         if (child != null) {
            child.Data = oData;
         }
         else {
            SetAppend(bsName, oData);
         }
      }
      
      /// <summary>
      /// SetAppend always adds, so repeated calls with the same name create duplicate children.
      /// </summary>
      public void SetAppend(string bsName, object oData) {
         CsaXmlItem newChild = _AddChild(bsName, false, false);
         if (newChild != null) {
            newChild.Data = oData;
         }
      }
      
      public void AddAttribute(string bsName, object oData) {
         CsaXmlItem newChild = _AddChild(bsName, false, true);
         if (newChild != null) {
            newChild.Data = oData;
         }
      }
      
      public void SetAttribute(string bsName, object oData) {
         // An existing element with this name is turned into an attribute, which also clears its
         // record and expanded flags.
         CsaXmlItem child = _FindItemName(bsName);
         if (child != null) {
            child.IsAttribute = true;
            child.Data = oData;
         }
         else {
            AddAttribute(bsName, oData);
         }
      }
      
      public IsaXmlItem AddStructure(string bsName) {
         return ( _AddChild(bsName, true, false) );
      }
      
      /** @brief Add a child node to the tree.
       *
       *  @details A new item is created and added as the last item at the same
       *           hierachical level. The new item will be either an attribute or
       *           an element node.
       *
       *  @param[in]   bsName       name of the new attribute / element
       *  @param[in]   bIsRecord    flag new item shall contain child nodes
       *  @param[in]   bAttribute   flag new item shall be an attribute
       */
      private CsaXmlItem _AddChild(string bsName, bool bIsRecord, bool bAttribute=false) {
         CsaXmlItem newChild = null;
         if (bsName.IndexOf('/') < 0) {
            // A name containing '/' yields no child and null is returned, because such names are
            // read as search paths by _FindItemName; callers of AddStructure and the parse methods
            // get null in that case.
            newChild = new CsaXmlItem { m_Name=bsName, m_IsRecord=(bIsRecord & !bAttribute), m_Expanded=(bIsRecord & !bAttribute), 
                                      m_IsAttribute=bAttribute, m_Parent=this, m_PrevSibling=GetLastChild()};
            if (newChild.m_PrevSibling != null ) {
               newChild.m_PrevSibling.m_NextSibling = newChild;
            }
            else {
               m_FirstChild = newChild;
            }
         }
         return(newChild);
      }
   /**  @}  */
   
   /** @name IsaXmlItem: save and load from a Disk-File
    *  @{  */
      public bool Load(string bsName, XmlStorageType Mode) {
         switch (Mode) {
           case XmlStorageType.XmlFile:         return(LoadXmlFile(bsName));
           case XmlStorageType.Gaeb2000File:    return(LoadGAEB2000File(bsName));
           case XmlStorageType.TextDirect:      return(LoadXmlText(bsName));
           case XmlStorageType.HtmlFile:        return(LoadHtmlFile(bsName));
           default:
              // With error messages enabled the unsupported format shows a box and returns false;
              // otherwise it throws instead of returning.
              string bsDummy = "CsaXmlItem.LoadFile: Format "+Mode.ToString()+" is not supported.";
              if (ShowErrorMessages) { ShowMessage(bsDummy, "CsaXMLItem.LoadFile"); }
              else                   { throw new NotSupportedException(bsDummy); }
              break;
         }
         return(false);
      }
      public bool Save(string bsName, XmlStorageType Mode) {
         switch (Mode) {
           case XmlStorageType.XmlFile:         return(SaveXmlFile(bsName));
           case XmlStorageType.Gaeb2000File:    return(SaveGAEB2000File(bsName));
           default:
              string bsDummy = "CsaXmlItem.SaveFile: Format "+Mode.ToString()+" is not supported.";
              if (ShowErrorMessages) { ShowMessage(bsDummy, "CsaXMLItem.SaveFile"); }
              else                   { throw new NotSupportedException(bsDummy); }
              break;
         }
         return(false);
      }

      /** @brief Load XML from specified file into the item tree.
       *
       *  @param[in]    bsName    path / name of file
       *  @return       true if successfully loaded
       */
      private bool LoadXmlFile(string bsName) {
         try {
            XmlDocument doc = new XmlDocument();
            // No resolver is set so external entities and DTD references are not fetched while
            // loading.
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            doc.Load(bsName);
            // Existing children are removed only after the document parsed, so a failed load
            // leaves the tree unchanged; the name and data are then overwritten from the root
            // element.
            RemoveChilds();
            ParseXmlElement(doc.DocumentElement);
            return(true);
         }
         catch (Exception ex) {
            if (ShowErrorMessages) {
               ShowMessage(ex.Message, "CsaXMLItem.LoadXmlFile");
            }
            return(false);
         }
      }
      /** @brief Load XML from string.
       *
       *  @param[in]    bsXml     xml text
       *  @return       true if successfully loaded
       */
      private bool LoadXmlText(string bsXml) {
         try {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            doc.LoadXml(bsXml);
            RemoveChilds();
            ParseXmlElement(doc.DocumentElement);
            return(true);
         }
         catch (Exception ex) {
            if (ShowErrorMessages) {
               ShowMessage(ex.Message, "CsaXMLItem.LoadXmlText");
            }
            return(false);
         }
      }

      /** @brief Parse an XmlElement structure.
       *
       *  @param[in]    elem      the element to parse
       */
      private void ParseXmlElement(XmlElement elem) {
         m_IsAttribute = false;
         Name = elem.Name;
         Data = null;
         if (elem.HasAttributes) {
            foreach (XmlAttribute attrib in elem.Attributes) {
               AddAttribute(attrib.Name, attrib.Value);
            }
         }
         if (elem.HasChildNodes) {
            bool bChilds = false;
            foreach (XmlNode node in elem.ChildNodes) {
               if (node.NodeType == XmlNodeType.Element) {
                  // The child is created with the parent's name and renamed by ParseXmlElement;
                  // the name must not contain '/', or the cast result is null.
                  CsaXmlItem child = (CsaXmlItem)_AddChild(elem.Name, false);
                  child.ParseXmlElement((XmlElement)node);
                  bChilds = true;
               }
            }
            // Text is kept only for elements without child elements, so mixed content loses its
            // text parts here, unlike in the HTML parser.
            if (!bChilds) {
               Data = elem.InnerText;
            }
         }
      }
      
      /** @brief Save the item tree into an xml-file.
       *
       *  @param[in]    bsName    path / name of file
       *  @return       true if successfully saved
       */
      private bool SaveXmlFile(string bsName) {
         try {
            XmlTextWriter w = new XmlTextWriter(bsName, null);
            if (Indent > 0) {
               w.Formatting = Formatting.Indented;
               w.IndentChar = ' ';
               w.Indentation = Indent;
            }
            else {
               w.Formatting = Formatting.None;
            }
            // The declaration always claims UTF-8, and a null encoding passed to the writer also
            // writes UTF-8.
            w.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
            
            WriteXmlText(w);
            
            w.Flush();
            w.Close();
            return(true);
         }
         catch (Exception ex) {
            if (ShowErrorMessages) {
               ShowMessage(ex.Message, "CsaXMLItem.SaveXmlFile");
            }
            return(false);
         }
      }

      private void WriteXmlText(XmlTextWriter writer) {
         // Items whose name starts with '#', such as "#TEXT" nodes from HTML, are written as plain
         // text; an empty name throws here.
         if (Name[0] == '#') {
            writer.WriteString(DataAsString);
         }
         else {
            writer.WriteStartElement(Name);
            // All attributes are written before any child element, because the writer accepts
            // attributes only directly after the start tag.
            for (CsaXmlItem child = m_FirstChild; child != null; child = child.m_NextSibling) {
               if (child.IsAttribute) {
                  writer.WriteAttributeString(child.Name, child.DataAsString);
               }
            }
            for (CsaXmlItem child = m_FirstChild; child != null; child = child.m_NextSibling) {
               if (!child.IsAttribute) {
                  child.WriteXmlText(writer);
               }
            }
            if (Data != null)
               writer.WriteString(DataAsString);
            writer.WriteEndElement();
         }
      }

      /** @brief Load Html from specified file into the item tree.
       *
       *  @param[in]    bsName    path / name of file
       *  @return       true if successfully loaded
       */
      private bool LoadHtmlFile(string bsName) {
         try {
            XmlHtmlParser parser = new XmlHtmlParser();
            parser.SourceText = File.ReadAllText(bsName, Encoding.UTF8);
            if (parser.Success) {
               RemoveChilds();
               ParseHtmlElement(parser.Document.DocumentElement);
               return(true);
            }
         }
         catch (Exception ex) {
            if (ShowErrorMessages) {
               ShowMessage(ex.Message, "CsaXMLItem.LoadXmlFile");
            }
         }
         return(false);
      }

      /** @brief Parse an XmlElement structure (from Html text).
       *
       *  @param[in]    elem      the element to parse
       */
      private void ParseHtmlElement(XmlElement elem) {
         m_IsAttribute = false;
         Name = elem.Name;
         Data = null; 
         if (elem.HasAttributes) {
            foreach (XmlAttribute attrib in elem.Attributes) {
               AddAttribute(attrib.Name, attrib.Value);
            }
         }
         if (elem.HasChildNodes) {
            foreach (XmlNode node in elem.ChildNodes) {
               switch(node.NodeType) {
                  case XmlNodeType.Element:
                     CsaXmlItem child = (CsaXmlItem)_AddChild(elem.Name, false);
                     child.ParseHtmlElement((XmlElement)node);
                     break;
                  case XmlNodeType.Text:
                     // Text runs become "#TEXT" children so their position between elements is
                     // kept, which WriteXmlText restores.
                     CsaXmlItem text = (CsaXmlItem)_AddChild("#TEXT", false);
                     text.Data = node.InnerText;
                     break;
               }
            }
         }
      }
      
      /** @brief Load GAEB X81 from specified file into the item tree.
       *
       *  @param[in]    bsName    path / name of file
       *  @return       true if successfully loaded
       */
      private bool LoadGAEB2000File(string bsName) {
         saLVLoader loader = new saLVLoader();
         bool bResult = loader.LoadFile(bsName);
         if (!bResult) {
            if (ShowErrorMessages) {
               ShowMessage("Fehler bei saDtaConvert2.saLVLoader.LoadFile()\r\n"+loader.GetMessages(),
                           "CsaXMLItem.LoadGAEB200File");
            }
            return(false);
         }
         IsaLVReader lvReader = loader.GetLVReader();
         // Only the listed tender exchange types are accepted; any other type fails without
         // changing the tree.
         switch (lvReader.GetOrgType()) {
            case LVType.LVGaebO81: 
            case LVType.LVGaeb81:
            case LVType.LVGaeb83:
            case LVType.LVGaeb85:
            case LVType.LVGaeb86:
            case LVType.LVGaeb90: break;
            default: 
               if (ShowErrorMessages) {
                  ShowMessage("Der LV-Typ "+lvReader.GetOrgType().ToString()+" wird nicht unterstützt.",
                              "CsaXMLItem.LoadGAEB200File");
               }
               return(false);
         }
         IsaGaeb2kStructure Gaeb = lvReader.KonvertToGaeb2k().GetGAEB();
         if (Gaeb == null) {
            if (ShowErrorMessages) {
               ShowMessage("Es wurde keine GAEB-Struktur gefunden.", "CsaXMLItem.LoadGAEB200File");
            }
            return(false);
         }
         // The tree is cleared only after the conversion succeeded, so a failed load keeps the
         // previous content.
         RemoveChilds();
         Name = Gaeb.GetName();
         ParseGaebElement(Gaeb);
         return(true);
      }

      /** @brief Parse a GAEB-X81 structure.
       *
       *  It is no strict requirement that only attribute and structure items are child^
       * 
       *  @param[in]    Gaeb   Structure to parse.
       */
      private void ParseGaebElement(IsaGaeb2kStructure Gaeb) {
         int maxItems = Gaeb.GetCount();
         for (int item = 0; item < maxItems; item++) {
            IsaGaeb2kElement element = Gaeb.GetItem(item);
            if (element.IsAttribute()) {
               AddAttribute(element.GetName(), ((IsaGaeb2kAttribute)element).GetPlainText());
            }
            else if (element.IsStructure()) {
               CsaXmlItem child = _AddChild(element.GetName(), true);
               child.ParseGaebElement((IsaGaeb2kStructure)element);
            }
         }
      }

      /** @brief Save the item tree into an Gaeb-X81-file.
       *
       *  It is no strict requirement that only attribute and structure items are childs^
       *
       *  @param[in]    bsName    path / name of file
       *  @return       true if successfully saved
       */
      private bool SaveGAEB2000File(string bsName) {
         saLVLoader loader = new saLVLoader();
         IsaGaeb2kHandler Handler = loader.CreateNewGaeb2k();
         IsaGaeb2kStructure Gaeb = Handler.GetGAEB();
         if (Gaeb == null) {
            // This message is shown regardless of ShowErrorMessages.
            ShowMessage("Es wurde keine GAEB-Struktur erstellt.", "CsaXMLItem.SaveGAEB200File");
            return(false);
         }
         TransferToGaeb2000(Gaeb);
         
         return(Handler.SaveToFile(bsName));
      }

      /** @brief Tranfers the contents of the xml-item tree to the supplied
       *         GAEB-X81 structure.
       *
       *  @param[in]    Gaeb     Structure to which the xml-tree is to be transfered
       */
      private void TransferToGaeb2000(IsaGaeb2kStructure Gaeb) {
         for (CsaXmlItem child = m_FirstChild; child != null; child = child.m_NextSibling) {
            // A leaf element with data and no children is exported as a tender attribute, not as a
            // structure.
            if (child.IsAttribute || (child.m_FirstChild==null && child.Data!=null) ) {
               if (!child.IsNameSpaceAttribute) {
                  Gaeb.AddNewAttribute(child.GetGaeb200Name(), child.DataAsString);
               }
            }
            else {
               IsaGaeb2kStructure GaebChild = Gaeb.AddNewStructure(child.GetGaeb200Name());
               child.TransferToGaeb2000(GaebChild);
               // A structure that also carries data keeps it as an extra attribute named "value".
               if (child.Data!=null) {
                  GaebChild.AddNewAttribute("value", child.DataAsString);
               }
            }
         }
      }
      
      /** @brief Returns the local name to be used as Gaeb-X81 name.
       */
      private string GetGaeb200Name() {
         return(LocalName);
      }
   /**  @}  */
   
   /** @name IsaXmlItem: get xml- and json-string
    *  @{  */
      /** @brief Builds a JSON-string from the tree model 
       */
      public string GetJson(bool UseFullNames) {
         JsonStructure jsRoot = new JsonStructure();
         TransferToJson(jsRoot, UseFullNames);
         return (jsRoot.AsJson(0));
      }
      
      /** @brief Transfers data items to JsonElements
       *
       *  @param[in]    JsonParent     JSON structure to which the item tree is to be transfered
       */
      private bool TransferToJson(JsonStructure JsonParent, bool UseFulleNames=true) {
         string bsName = GetJsonName(UseFulleNames);
         if (IsAttribute) {
            // With short names namespace declarations are dropped and false is returned, so they
            // do not count as exported content.
            if (UseFulleNames || !IsNameSpaceAttribute) {
               JsonParent.Add(bsName, DataAsString);
               return (true);
            }
            return (false);
         }
         
         JsonStructure json = new JsonStructure();
         bool bTransfered = false;
         for (CsaXmlItem child = m_FirstChild; child != null; child = child.m_NextSibling) {
            if (child.IsAttribute) {
               bTransfered |= child.TransferToJson(json, UseFulleNames);
            }
         }
         for (CsaXmlItem child = m_FirstChild; child != null; child = child.m_NextSibling) {
            if (!child.IsAttribute) {
               bTransfered |= child.TransferToJson(json, UseFulleNames);
            }
         }
         // A node without exported children becomes a plain name/value pair; otherwise its own
         // data goes under the "$" key next to its children.
         if (bTransfered) {
            if (Data != null) {
               json.Add("$", DataAsString);
            }
            JsonParent.Add(new JsonElement(bsName, json));
         }
         else {
            JsonParent.Add(bsName, DataAsString);
         }
         return (true);
      }
      
      private string GetJsonName(bool UseFulleNames) {
         // Full names replace ':' by '_', e.g. "ns:Item" becomes "ns_Item"; attributes are
         // prefixed with '$'.
         string bsResult = (UseFulleNames) ? Name.Replace(':', '_') : LocalName;
         if (IsAttribute) {
            return("$"+bsResult);
         }
         return(bsResult);
      }
   /**  @}  */
   
   /** @name IsaXmlItem: remove and search operations
    *  @{  */
      /** @brief Remove all child items of the item tree.
       */
      public void RemoveChilds() {
         CsaXmlItem child = m_FirstChild;
         while (child != null) {
            // The next sibling is read before the links are cut, since cutting them first would
            // end the loop after one child.
            CsaXmlItem next = child;
            child = child.m_NextSibling;
            next.m_NextSibling = null;
            next.m_PrevSibling = null;
            next.m_Parent      = null;
            next.RemoveChilds();
         }
         m_FirstChild = null;
      }
      
      /** @brief Remove the current tree element from model and all
       *         of its eventual childs.
       */
      public void Remove() {
         CsaXmlItem prev = m_PrevSibling;
         CsaXmlItem next = m_NextSibling;
         // If this node heads its parent's list, the parent's first child moves to the next
         // sibling before the links are cleared.
         if (m_Parent != null && m_Parent.m_FirstChild==this) {
            m_Parent.m_FirstChild = next;
         }
         if (prev != null) {
            prev.m_NextSibling = next;
         }
         if (next != null) {
            next.m_PrevSibling = prev;
         }
         m_Parent = null;
         m_PrevSibling = null;
         m_NextSibling = null;
         RemoveChilds();
      }

      public IsaXmlItem FindItemName(string bsName) {
         return(_FindItemName(bsName));
      }

      /** @brief Find an xml-item in the tree by a search string.
       *
       *  @param[in] bsName   search path
       *                      - "." selects the current element
       *                      - ".." selects the parent element
       *                      - path may be absolute, eg. "/Award/BoQ/BoQBody"
       *                      - or relative, eg. "../../../BoQ/BoQInfo/Name"
       *
       *  @return the found item (or null if not found)
       */
      private CsaXmlItem _FindItemName(string bsName) {
         if (string.IsNullOrEmpty(bsName) || bsName==".") {
            return(this);
         }
         else if (bsName=="..") {
            return(m_Parent);
         }
         int x = bsName.IndexOf('/');
         if (x==0) {
            // A leading '/' climbs to the root and resolves the rest of the path from there.
            for (CsaXmlItem p = this; p!=null; p=p.m_Parent ) {
               if (p.m_Parent == null) {
                  return(p._FindItemName(bsName.Substring(1)));
               }
            }
            return(null);
         }
         else if (x>0) {
            // Paths are resolved one segment at a time; an empty segment from "a//b" resolves to
            // the current item.
            CsaXmlItem child = _FindItemName(bsName.Substring(0, x));
            if (child == null) {
               return(null);
            }
            else {
               return(child._FindItemName(bsName.Substring(x+1)));
            }
         }
         else {
            for (CsaXmlItem child = m_FirstChild; child != null; child = child.m_NextSibling) {
               // Names are compared case-insensitively and the first match wins when names repeat.
               if ( child.Name.ToLowerInvariant() == bsName.ToLowerInvariant()) {
                  return(child);
               }
            }
         }
         return(null);
      }
      /** @brief Finds the supplied child element by name and returns its data.
       *
       *  @param[in] bsName     search path
       *  @return The data content of the child element with the supplied name
       *          or an empty string if not found.
       */
      public object GetValueOf(string bsName) {
         IsaXmlItem item = FindItemName(bsName);
         object oResult = (item != null) ? item.Data : null;
         // A missing item or null data both yield an empty string, so callers never see null from
         // here.
         return (oResult==null) ? "" : oResult;
      }

      /** @brief Finds the supplied child element by name and returns its data
       *         as string.
       *
       *  @param[in] bsName     search path
       *  @return The data content as a string representation of the child element 
       *          with the supplied name or an empty string if not found.
       */
      public string Get(string bsName) {
         IsaXmlItem found = FindItemName(bsName);
         if (found == null)   return("");
         return(found.DataAsString);
      }
      
      /** @brief Finds the supplied childelement by name and returns its data
       *         as double value.
       *
       *  @param[in] bsName     search path
       *  @return The double value of the child element with the supplied name
       *          or zero if not found.
       */
      public double GetDouble(string bsName) {
         object obj = GetValueOf(bsName);
         if (obj == null)        {return (0.0);}
         if (obj is bool)        {return ((bool)obj ? 1 : 0);}
         if (obj is int)         {return ((int)obj);}
         if (obj is double)      {return ((double)obj);}
         
         // Any other type, including float or long, goes through its text form.
         return(StringToDouble(obj.ToString()));
      }
      
      /** @brief Finds the supplied child element by name and returns its data 
       *         as integer value.
       *
       *  @param[in] bsName     search path
       *  @return The integer value of the child element with the supplied name
       *          or zero if not found.
       */
      public int GetInt(string bsName) {
         object obj = GetValueOf(bsName);
         if (obj == null) {return (0);}
         if (obj is bool) {return ((bool)obj ? 1 : 0);}
         if (obj is int)  {return ((int)obj);}
         return(StringToInt(obj.ToString()));
      }
      
      /** @brief Finds the supplied child element by name and returns its data 
       *         as long value.
       *
       *  @param[in] bsName     search path
       *  @return The long value of the child element with the supplied name
       *          or zero if not found.
       *
       *  Implementation as int, because expected scope is limited.
       */
      public int GetLong(string bsName) {
         return(GetInt(bsName));
      }
      
      /** @brief Finds the supplied child element by name and returns its data 
       *         as bool value.
       *
       *  @param[in] bsName     search path
       *  @return The bool value of the child element with the supplied name
       *          or false if not found.
       */
      public bool GetBool(string bsName) {
         object obj = GetValueOf(bsName);
         if (obj == null)   {return (false);}
         if (obj is bool)   {return ((bool)obj);}
         if (obj is int)    {return ((int)obj != 0);}
         if (obj is string) {
            switch (obj.ToString().ToLowerInvariant()) {
               case "true"  : 
               case "yes"   : 
               case "wahr"  : return (true);
               
               case "false" : 
               case "no"    : 
               case "falsch": 
               case ""      : return (false);
            }
         }
         // Other strings are read as numbers, so "2" or "1,5" count as true.
         return(StringToInt(obj.ToString())!=0);
      }
      
      /** @brief Converts a string to an integer value.
       *
       *  @param[in] bsParam  numeric value as a string
       *  @return The numeric value as integer
       */
      private int StringToInt(string bsParam) {
         var value = StringToDouble(bsParam);
         // The cast truncates toward zero, e.g. "2,9" gives 2 and "-2,9" gives -2.
         return ((int)value);
      }

      /** @brief Convert a string to double value.
       *
       *  @param[in] bsParam   any parameter as string
       *  @return The numeric value as double.
       *
       *  Certainly not suitable for all cases, eg. thousand separators.
       */
      private double StringToDouble(string bsParam) {
         bsParam = bsParam.Trim();
         if (string.IsNullOrEmpty(bsParam)) return (0);
         
         StringBuilder sb = new StringBuilder(30);
         char[] many = bsParam.ToCharArray();
         bool bNumFound = false;
         int  CommaCount = 0;
         bool bDotAfterComma = false;
         int  DotCount = 0;
         foreach(char c in many) {
            if ((c>='0' && c<='9')) {
               sb.Append(c);
               bNumFound = true;
            }
            else if (c == '-') {
               // A sign after the first digit or sign is ignored, so "1-2" reads as 12.
               if (bNumFound) continue;
               sb.Append(c);
               bNumFound = true;
            }
            else if (c == '+') {
               if (bNumFound) continue;
               bNumFound = true;
            }
            else if (c == ',') {
               sb.Append(c);
               CommaCount++;
               // Records whether a dot appeared before the latest comma, which marks dots as
               // thousand separators.
               bDotAfterComma = (DotCount > 0);
            }
            else if (c == '.') {
               sb.Append(c);
               DotCount++;
            }
         }
         string result = sb.ToString();
         // With a comma it is the decimal mark: "1.234,5" becomes 1234.5, and "1,5" becomes 1.5;
         // without a comma dots stay decimal marks, so "1.234" is 1.234.
         if (CommaCount > 0) {
            if (bDotAfterComma) {
               result = result.Replace(".", ""); // Tausendertrennzeichen entfernen
            }
            result = result.Replace(",", ".");   // Komma-Anteil als Punkt darstellen
         }
         if (string.IsNullOrEmpty(result)) return (0);
         
         try {
            // Several remaining dots or commas, as in "1,2,3", fail to parse and give zero.
            return (Double.Parse(result, System.Globalization.CultureInfo.InvariantCulture));
         }
         catch (Exception) {
            return (0.0);
         }
      }
      /** @brief Show message box with the supplied text.
       *
       *  @param[in] s1   printable message text
       *  @param[in] s2   caption of the message box
       */
      private void ShowMessage(string s1, string s2) {
         MessageBox.Show(s1, s2);
      }
   /**  @}  */
}
}
