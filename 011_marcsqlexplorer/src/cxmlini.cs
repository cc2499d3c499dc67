/*
 * Reads and writes small XML files: language entries under /language/<dialog>/<path>, settings
 * under /appsettings/<parent>/<node>, and batch data under /mebatch_db/<parent>/<node>. Each
 * path-based call loads the file afresh, runs an XPath built by string concatenation and, for
 * writes, saves the whole document back to the same path. Nothing is cached between calls.
 * Failures are mostly swallowed and become a default value or false; DeleteSettings and
 * BatchSaveSettings also pass the exception to mglobal.RaiseError.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace marc_sql_explorer
{
	public class cxmlini
	{
		//mglobal class - to avoid overload we'll use one global variable in the class
		private mglobal ObjG = new mglobal();



		/// <summary>
		/// Returns null when the path is empty, the file is missing or it fails to parse. A loaded
		/// result can be handed to the XmlDocument overloads so many lookups share one parse.
		/// </summary>
		public XmlDocument LoadDictionary(string sPath)
		{
			XmlDocument objDoc = new XmlDocument();
			
			//error check, need to check if the file exists
			if (sPath.Length == 0 | !File.Exists(sPath)) {
				return null;
			}
			try
			{
				objDoc.Load(sPath);
				return objDoc;
			}
			catch {
				return null;
			}
		}

		/// <summary>
		/// A missing node makes SelectSingleNode return null and the InnerText read throw, so the
		/// catch turns a missing entry or a bad XPath into sDefault; an empty node also yields
		/// sDefault. Example: sDialog "frmMain", sxPath "caption" queries
		/// "/language/frmMain/caption".
		/// </summary>
		public string LoadDictionary(XmlDocument objXML, string sDialog, string sxPath, string sDefault)
		{
			try
			{
				XmlNode xNode = objXML.SelectSingleNode("/language/" + sDialog + "/" + sxPath);
				if (xNode.InnerText.Length > 0) {
					return xNode.InnerText;
				} else {
					return sDefault;
				}
			}
			catch {
				return sDefault;
			}
		}

		/// <summary>
		/// With bEncoding true, a failed lookup returns sDefault + ": " + the exception message, so
		/// the failure shows in the displayed text.
		/// </summary>
		public string LoadDictionary(XmlDocument objXML, string sDialog, string sxPath, string sDefault, bool bEncoding)
		{
			try
			{
				XmlNode xNode = objXML.SelectSingleNode("/language/" + sDialog + "/" + sxPath);
				if (xNode.InnerText.Length > 0){
					return xNode.InnerText;
				} else {
					return sDefault;
				}
			}
			catch (Exception e){
				//only in case of non-working encoding
				if (bEncoding) {
					return sDefault + ": " + e.Message;
				} else {
					return sDefault;
				}
			}
		}

		/// <summary>
		/// sPath must not be null, because Length is read outside the try. The file is reparsed on
		/// every call.
		/// </summary>
		public string LoadDictionary(string sPath, string sDialog, string sxPath, string sDefault)
		{
			XmlDocument objDoc = new XmlDocument();
			//error check, need to check if the file exists
			if (sPath.Length == 0 | !File.Exists(sPath)) {
				return sDefault;
			}
			
			try
			{
				objDoc.Load(sPath);
				XmlNode xNode = objDoc.SelectSingleNode("/language/" + sDialog + "/" + sxPath);
				if (xNode.InnerText.Length > 0) {
					return xNode.InnerText;
				} else {
					return sDefault;
				}
			}
			catch {
				return sDefault;
			}
		}

		/// <summary>
		/// With bEncoding true, a missing file yields sDefault + ": Language file not found".
		/// </summary>
		public string LoadDictionary(string sPath, string sDialog, string sxPath, string sDefault, bool bEncoding)
		{
			XmlDocument objDoc = new XmlDocument();
			//error check, need to check if the file exists
			if (sPath.Length == 0 | !File.Exists(sPath)) {
				if (bEncoding) {
					return sDefault + ": Language file not found";
				} else {
					return sDefault;
				}
			}
			
			try
			{
				objDoc.Load(sPath);
				XmlNode xNode = objDoc.SelectSingleNode("/language/" + sDialog + "/" + sxPath);
				if (xNode.InnerText.Length > 0) {
					return xNode.InnerText;
				} else {
					return sDefault;
				}
			}
			catch (Exception e) {
				//only in case of non-working encoding
				if (bEncoding) {
					return sDefault + ": " + e.Message;
				} else {
					return sDefault;
				}
			}
		}

		/// <summary>
		/// Returns true whenever the node is found, even if it is empty (sReturn then gets
		/// sdefault). A missing file, missing node or parse error sets sdefault and returns false.
		/// </summary>
		public bool GetSettings(string sPath, string sParent, string sNode, string sdefault, ref string sReturn)
		{
			XmlDocument objDoc = new XmlDocument();
			//error check, need to check if the file exists
			if (sPath.Length == 0 | !File.Exists(sPath)) {
				sReturn = sdefault;
				return false;
			}
			
			try
			{
				objDoc.Load(sPath);
				XmlNode xNode = objDoc.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);
				sReturn = xNode.InnerText;
				if (sReturn.Length == 0)
					sReturn = sdefault;
				return true;
			}
			catch {
				sReturn = sdefault;
				return false;
			}
		}

		/// <summary>
		/// Handles three cases: the node exists and its text is overwritten; only the parent exists
		/// and a child is appended; or neither exists and the parent is created first, then the
		/// child. The file must already exist, and any exception returns false.
		/// </summary>
		public bool SaveSettings(string sPath, string sParent, string sNode, string sValue)
		{
			XmlDocument objDoc = new XmlDocument();
			//error check, need to check if the file exists
			if (sPath.Length == 0 | !File.Exists(sPath)) {
				return false;
			}
			
			try
			{
				objDoc.Load(sPath);
				XmlNode xNode = objDoc.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);
				if (xNode == null) {
					xNode = objDoc.SelectSingleNode("/appsettings/" + sParent);
					if (xNode == null) { //create parent and child nodes
						XmlElement xElemParent = objDoc.CreateElement(sParent);
						XmlElement xElemChild = objDoc.CreateElement(sNode);
						XmlText xText = objDoc.CreateTextNode(sValue);
						objDoc.DocumentElement.SelectSingleNode("/appsettings").AppendChild(xElemParent);
						objDoc.DocumentElement.SelectSingleNode("/appsettings/" + sParent).AppendChild(xElemChild);
						// LastChild is the element appended just above, so the text lands in the
						// new child, not in an older sibling.
						objDoc.DocumentElement.SelectSingleNode("/appsettings/" + sParent).LastChild.AppendChild(xText);
						objDoc.Save(sPath);
					} else { //create child nodes
						XmlElement xElemChild = objDoc.CreateElement(sNode);
						XmlText xText = objDoc.CreateTextNode(sValue);
						objDoc.DocumentElement.SelectSingleNode("/appsettings/" + sParent).AppendChild(xElemChild);
						objDoc.DocumentElement.SelectSingleNode("/appsettings/" + sParent).LastChild.AppendChild(xText);
						objDoc.Save(sPath);
					}
				} else {
					xNode.InnerText = sValue;
					objDoc.Save(sPath);
				}
				return true;
			}
			catch {
				return false;
			}
		}

		/// <summary>
		/// A missing parent or node throws inside the try. The error is reported through
		/// RaiseError, and false is returned with the file left unsaved.
		/// </summary>
		public bool DeleteSettings(string sPath, string sParent, string sNode)
		{
			XmlDocument objDoc = new XmlDocument();
			//error check, need to check if the file exists
			if (sPath.Length == 0 | !File.Exists(sPath)) {
				return false;
			}
			
			try
			{
				objDoc.Load(sPath);
				XmlNode xNode = objDoc.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);
				objDoc.DocumentElement.SelectSingleNode("/appsettings/" + sParent).RemoveChild(xNode);
				objDoc.Save(sPath);
				return true;
			}
			catch (Exception ex){
				ObjG.RaiseError(ex);
				return false;
			}
		}

		/// <summary>
		/// Unlike GetSettings, a missing file leaves sReturn untouched, and an exception sets it to
		/// "" rather than sdefault.
		/// </summary>
		public bool BatchGetSettings(string sPath, string sParent, string sNode, string sdefault, ref string sReturn)
		{
			XmlDocument objDoc = new XmlDocument();
			//error check, need to check if the file exists
			if (sPath.Length == 0 | !File.Exists(sPath)) {
				return false;
			}
			
			try
			{
				objDoc.Load(sPath);
				XmlNode xNode = objDoc.SelectSingleNode("/mebatch_db/" + sParent + "/" + sNode);
				sReturn = xNode.InnerText;
				if (sReturn.Length == 0)
					sReturn = sdefault;
				return true;
			}
			catch {
				sReturn = "";
				return false;
			}
		}

		public bool BatchSaveSettings(string sPath, string sParent, string sNode, string sValue)
		{
			XmlDocument objDoc = new XmlDocument();
			
			XmlNode xNode;
			XmlElement xChild;
			XmlText xText;
			
			string sNewParent = "";
			string sAttName = "";
			string sAttValue = "";
			
			//if we have an attribute to worry about, break-up the info
			if (sParent.IndexOf("@") > -1) {
				sNewParent = sParent.Substring(0, sParent.IndexOf("["));
				sAttName = sParent.Substring(sParent.IndexOf("@") + 1, sParent.IndexOf("=") - sParent.IndexOf("@") - 1);
				sAttValue = sParent.Substring(sParent.IndexOf("=") + 1, sParent.IndexOf("]") - sParent.IndexOf("=") - 1);
				sAttValue = sAttValue.Replace("'", "");
			}
			
			
			//error check, need to check if the file exists
			if (sPath.Length == 0 | !File.Exists(sPath)) {
				return false;
			}
			
			try
			{
				objDoc.Load(sPath);
				
				//check for a parent node (including attribute)
				xNode = objDoc.SelectSingleNode("/mebatch_db/" + sParent);
				// The new parent carries the parsed attribute, so the predicate in sParent matches
				// it on the lookup that follows.
				if (xNode == null) {
					xChild = objDoc.CreateElement(sNewParent);
					if (sAttName.Length != 0)
						xChild.SetAttribute(sAttName, sAttValue);
					objDoc.DocumentElement.SelectSingleNode("/mebatch_db").AppendChild(xChild);
				}
				
				//check for a available child node
				xNode = objDoc.SelectSingleNode("/mebatch_db/" + sParent + "/" + sNode);
				if (xNode == null) {
					xChild = objDoc.CreateElement(sNode);
					xText = objDoc.CreateTextNode(sValue);
					// Looks up the parent again with the full sParent, predicate included, so the
					// child goes under the matching element.
					objDoc.DocumentElement.SelectSingleNode("/mebatch_db/" + sParent).AppendChild(xChild);
					objDoc.DocumentElement.SelectSingleNode("/mebatch_db/" + sParent).LastChild.AppendChild(xText);
					objDoc.Save(sPath);
				} else {
					xNode.InnerText = sValue;
					objDoc.Save(sPath);
				}
				return true;
			}
			catch (Exception ex){
				ObjG.RaiseError(ex);
				return false;
			}
		}
	}
}
