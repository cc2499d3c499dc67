using System;
using System.Xml;
using System.IO;
using Mac_MarcEdit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Static helpers that open, edit and save an XML file on every call; no document is cached
	/// between calls, so each change is written to disk before returning.
	/// </summary>
	public static class cxmlini
	{
		/// <summary>
		/// Holds the text of the last load failure seen by isXMLValid; shared by all callers.
		/// </summary>
		private static string pxmlexception = string.Empty;

		// returns true on success, false if there is error or the sparent doesn't exist.
		public static bool GetSettings(string sPath, string sParent, string sNode, string sdefault, ref string sReturn)
		{
			XmlDocument xmlDOM = new XmlDocument();
			//doesn't exist then return the default value
			if (sPath.Length == 0 | File.Exists(sPath) == false)
			{
				sReturn = sdefault;
				return false;
			}
			
			try
			{
				xmlDOM.Load(sPath);
				
				// A missing node makes SelectSingleNode return null, so reading InnerText throws
				// and the catch hands back the default.
				sReturn = xmlDOM.SelectSingleNode("/appsettings/" + sParent + "/" + sNode).InnerText;
				
				// An element that exists but is empty also yields the default, so a blank value
				// cannot be stored and read back as blank.
				if (sReturn.Length == 0)
				{
					sReturn = sdefault;
				}
				
				return true;
			}
			catch
			{
				sReturn = sdefault;
				return false;
			}
			
		}

		//adds a new setting to the config file or saves the changes to an existing setting
		public static bool SaveSettings(string sPath, string sParent, string sNode, string sValue)
		{
			XmlDocument xmlDOM = new XmlDocument();
			//file doesn't exist
			if (sPath.Length == 0 | File.Exists(sPath) == false)
			{
				
				return false;
			}
			
			try
			{
				xmlDOM.Load(sPath);
				
				XmlNode eAdd;
				
				eAdd = xmlDOM.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);
				
				if (eAdd == null)
				{
					//if match isn't found, look for the parent node
					
					eAdd = xmlDOM.SelectSingleNode("/appsettings/" + sParent);
					
					if (eAdd == null)
					{
						//Parent node doesn't exist, we're inserting a new node!
						XmlElement pAdd = xmlDOM.CreateElement(sParent);
						XmlElement cAdd = xmlDOM.CreateElement(sNode);
						XmlText tAdd = xmlDOM.CreateTextNode(sValue);
						
						// The parent must be appended before the child lookups, since they select
						// it by path from the document.
						xmlDOM.DocumentElement.SelectSingleNode("/appsettings").AppendChild(pAdd);
						xmlDOM.DocumentElement.SelectSingleNode("/appsettings/" + sParent).AppendChild(cAdd);
						// LastChild is the element just appended, so the text lands in the new
						// setting even if the parent already had children.
						xmlDOM.DocumentElement.SelectSingleNode("/appsettings/" + sParent).LastChild.AppendChild(tAdd);
						
						xmlDOM.Save(sPath);
					}
					else
					{
						//parent node exists.  Insert new setting
						XmlElement cAdd = xmlDOM.CreateElement(sNode);
						XmlText tAdd = xmlDOM.CreateTextNode(sValue);
						
						xmlDOM.DocumentElement.SelectSingleNode("/appsettings/" + sParent).AppendChild(cAdd);
						xmlDOM.DocumentElement.SelectSingleNode("/appsettings/" + sParent).LastChild.AppendChild(tAdd);
						
						xmlDOM.Save(sPath);
					}
					
				}
				else
				{
					//match found, overwriting existing value
					eAdd.InnerText = sValue;
					
					xmlDOM.Save(sPath);
				}
				return true;
			}
			catch
			{
				return false;
			}
			
		}

		public static bool DeleteSettings(string sPath, string sParent, string sNode)
		{
			XmlDocument xmlDOM = new XmlDocument();
			XmlNode eRemove;
			//file doesn't exist
			if (sPath.Length == 0 | File.Exists(sPath) == false)
			{
				
				return false;
			}
			
			try
			{
				xmlDOM.Load(sPath);
				
				// When the setting is absent, eRemove is null, the removal throws and the method
				// returns false with the file untouched.
				eRemove = xmlDOM.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);
				xmlDOM.DocumentElement.SelectSingleNode("/appsettings/" + sParent).RemoveChild(eRemove);
				
				xmlDOM.Save(sPath);
				
				return true;
			}
			catch
			{
				return false;
			}
			
		}

		public static bool ReturnNode(string sPath, string sParent, string sNode, out string sReturn)
		{
			//returns the entire node as an XML Element
			string sDefault = string.Empty;
			
			XmlDocument xmlDOM = new XmlDocument();
			//file doesn't exist then return the default value
			if (sPath.Length == 0 | File.Exists(sPath) == false)
			{
				sReturn = sDefault;
				return false;
			}
			
			try
			{
				xmlDOM.Load(sPath);
				
				XmlNode xmlNode;
				
				if (!string.IsNullOrEmpty(sNode))
				{
					//fully qualified node
					xmlNode = xmlDOM.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);
				}
				else
				{
					//just returning the parent node
					xmlNode = xmlDOM.SelectSingleNode("/appsettings/" + sParent);
				}
				
				// An empty sNode returns the whole parent section; a missing node throws and falls
				// to the catch.
				sReturn = xmlNode.OuterXml;
				
				if (sReturn.Length == 0)
				{
					sReturn = sDefault;
				}
				
				return true;
			}
			catch
			{
				sReturn = sDefault;
				return false;
			}

		}

		/// <summary>
		/// Records the failure text in XMLException but never clears it on success, so it may
		/// describe an earlier file.
		/// </summary>
		public static bool isXMLValid(string sPath)
		{
            XmlDocument xmlDOM = new XmlDocument();
			
			try
			{
                xmlDOM.Load(sPath);
			}
			catch (XmlException XmlEx)
			{
				pxmlexception = XmlEx.ToString();
				return false;
			}
			catch (Exception Ex)
			{
				pxmlexception = Ex.ToString();
				return false;
			}
			
			//File is good!
			return true;
		}
		//XML Exception Message is returned by the property
		public static string XMLException
		{
			get
			{
				return pxmlexception;
			}

			set
			{
				pxmlexception = value;
			}

		}

		//Append Node
		public static bool AppendNode(string sPath, string sParent, string xmlFragment)
		{
			
			XmlDocument xmlDOM = new XmlDocument();
			
			// The fragment is parsed before the file checks, so malformed XML throws to the caller
			// here rather than returning false.
			XmlDocumentFragment xFrag = xmlDOM.CreateDocumentFragment();
			xFrag.InnerXml = xmlFragment;
			
			//check to make sure file exists
			if (sPath.Length == 0 | File.Exists(sPath) == false)
			{
				return false;
			}
			
			try
			{
				xmlDOM.Load(sPath);
				
				// sParent is used as a full XPath here, not a name under /appsettings.
				xmlDOM.SelectSingleNode(sParent).AppendChild(xFrag);
				
				xmlDOM.Save(sPath);
				return true;
			}
			catch
			{
				return false;
			}
			
		}


		//Delete Node
		public static bool DeleteConfigNode(string sPath, string snode)
		{
			XmlDocument xmlDOM = new XmlDocument();
			XmlNode eRemove;
			
			try
			{
				// No existence check: a missing file or node throws inside the try and returns
				// false.
				xmlDOM.Load(sPath);
				
				eRemove = xmlDOM.SelectSingleNode("/appsettings/" + snode);
				xmlDOM.DocumentElement.SelectSingleNode("/appsettings").RemoveChild(eRemove);
				
				xmlDOM.Save(sPath);
				
				return true;
			}
			catch
			{
				return false;
			}

		}

		//Delete Config Node
		public static bool DeleteConfigNodeAdvanced(string sPath, string sParent, string sChild)
		{
			try
			{
				XmlDocument xmlDOM = new XmlDocument();
				
				xmlDOM.Load(sPath);
				
				// sChild is a path from /appsettings, so it must include the parent, for example
				// "group/item" with sParent "group".
				XmlNode eRemove = xmlDOM.SelectSingleNode("/appsettings/" + sChild);
				xmlDOM.DocumentElement.SelectSingleNode("/appsettings/" + sParent).RemoveChild(eRemove);
				
				xmlDOM.Save(sPath);
				
				return true;
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		public static bool BatchDeleteSettings(string sPath, string sParent, string sNode = null)
		{
			/*
			 * Same as Delete settings but this will only delete items within the batch
			 * file
			 */
			
			XmlDocument xmlDOM = new XmlDocument();
			
			//file doesn't exist
			if (sPath.Length == 0 | File.Exists(sPath) == false)
			{
				return false;
			}
			
			try
			{
				xmlDOM.Load(sPath);
				XmlNode eRemove;

				// A null or empty sNode removes the whole sParent section from the batch file.
				if (!string.IsNullOrEmpty(sNode))
				{
					eRemove = xmlDOM.SelectSingleNode("/mebatch_db/" + sParent + "/" + sNode);
					xmlDOM.DocumentElement.SelectSingleNode("/mebatch_db/" + sParent).RemoveChild(eRemove);
				}
				else
				{
					eRemove = xmlDOM.SelectSingleNode("/mebatch_db/" + sParent);
					xmlDOM.DocumentElement.SelectSingleNode("/mebatch_db").RemoveChild(eRemove);
				}
				
				xmlDOM.Save(sPath);
				
				return true;
			}
			catch (Exception ex)
			{
				return false;
			}

		}

		public static bool BatchGetSettings(string sPath, string sParent, string sNode, string sdefault, ref string sReturn)
		{
			XmlDocument xmlDOM = new XmlDocument();
			//file doesn't exist then return an empty value
			if (sPath.Length == 0 | File.Exists(sPath) == false)
			{
				// A missing file returns an empty string rather than sdefault, unlike every other
				// failure path.
				sReturn = "";
				return false;
			}
			
			try
			{
				xmlDOM.Load(sPath);
				
				sReturn = xmlDOM.SelectSingleNode("/mebatch_db/" + sParent + "/" + sNode).InnerText;
				
				if (sReturn.Length == 0)
				{
					sReturn = sdefault;
				}
				
				return true;
			}
			catch
			{
				sReturn = sdefault;
				return false;
			}
			
		}

		//adds a new setting to the config file or saves the changes to an existing setting
		public static bool BatchSaveSettings(string sPath, string sParent, string sNode, string sValue)
		{
			XmlDocument xmlDOM = new XmlDocument();
			string attributename = "";
			string attributevalue = "";
			string nodename = sParent;
			
			// sParent may carry an attribute predicate such as "service[@id='3']"; it is split
			// into the element name "service", attribute "id" and value "3" so the parent can be
			// created with that attribute when missing.
			if (sParent.IndexOf("@") > -1)
			{
				nodename = sParent.Substring(0, sParent.IndexOf("["));
				attributename = sParent.Substring(sParent.IndexOf("@") + 1, sParent.IndexOf("=") - sParent.IndexOf("@") - 1);
				attributevalue = sParent.Substring(sParent.IndexOf("=") + 1, sParent.IndexOf("]") - sParent.IndexOf("=") - 1);
				// Only single quotes are stripped; a predicate using double quotes keeps them in
				// the stored value.
				attributevalue = attributevalue.Replace("'", "");
			}
			
			//file doesn't exist
			if (sPath.Length == 0 | File.Exists(sPath) == false)
			{
				return false;
			}
			
			try
			{
				xmlDOM.Load(sPath);

				//check to see if parent exists
				XmlNode parent = xmlDOM.SelectSingleNode("/mebatch_db/" + sParent);

				// Creating the parent first lets the child lookup below always find a place to
				// append.
				if (parent == null)
				{
					XmlElement parentelem = xmlDOM.CreateElement(nodename);
					if (attributename.Length > 0)
					{
						parentelem.SetAttribute(attributename, attributevalue);
					}
					xmlDOM.DocumentElement.SelectSingleNode("/mebatch_db").AppendChild(parentelem);					
				}
				
				XmlNode eAdd = xmlDOM.SelectSingleNode("/mebatch_db/" + sParent + "/" + sNode);
				if (eAdd == null)
				{
					XmlElement cAdd = xmlDOM.CreateElement(sNode);
					XmlText tAdd = xmlDOM.CreateTextNode(sValue);
					
					xmlDOM.DocumentElement.SelectSingleNode("/mebatch_db/" + sParent).AppendChild(cAdd);
					xmlDOM.DocumentElement.SelectSingleNode("/mebatch_db/" + sParent).LastChild.AppendChild(tAdd);
					
					xmlDOM.Save(sPath);
				}
				else
				{
					//match found, overwriting existing value
					eAdd.InnerText = sValue;
					
					xmlDOM.Save(sPath);
				}
				return true;
			}
			catch
			{
				return false;
			}
			
		}

		public static bool BatchIdExists(string sPath, string sParent)
		{
			/*
			 * Checks to see if a specific node exists in the Batch Config file
			 */
			
			XmlDocument xmlDOM = new XmlDocument();
			
			//file doesn't exist
			if (sPath.Length == 0 | File.Exists(sPath) == false)
			{
				return false;
			}
			
			try
			{
				xmlDOM.Load(sPath);
				
				if (xmlDOM.SelectSingleNode("/mebatch_db/" + sParent) == null)
				{
					return false;
				}
				
				return true;
			}
			catch
			{
				return false;
			}
			
			
		}

		public static int BatchGetNextAvailableId(string sPath, bool createid = false)
		{
			/*
			 * Gets the next available ID #.  Optionally, can create when the value is returned.
			 */
			
			string sReturn = "";
			
			// The stored counter defaults to "1" when absent or empty; a non-numeric value makes
			// Convert.ToInt32 throw below.
			BatchGetSettings(sPath, "config", "id", "1", ref sReturn);
			
			// If no service uses the stored id it is handed out as is, so the counter points at
			// the next free id only after a service claims it.
			if (!(BatchIdExists(sPath, "service[@id='" + sReturn + "']")))
			{
				//No existing service ids with the given ID number.
				if (createid)
				{
					BatchSaveSettings(sPath, "config", "id", sReturn);
				}
				return Convert.ToInt32(sReturn);
			}
			
			int return_id = Convert.ToInt32(sReturn) + 1;
			
			// Probes upward one id at a time, reloading the file on each test, until an unused id
			// is found; with stored id 4 and services 4 and 5 present, this returns 6.
			for(;BatchIdExists(sPath, "service[@id='" + return_id.ToString() + "']"); return_id++) {}
			
			// Without createid nothing is saved, so two callers can receive the same id.
			if (createid)
			{
				BatchSaveSettings(sPath, "config", "id", return_id.ToString());
			}
			
			return return_id;
		}
	}
}
