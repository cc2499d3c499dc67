/*
 * Opens a PDF with PdfSharp in import mode, indexes every object of the file by its object number,
 * and builds a table of embedded files from the /Filespec dictionaries it finds. Open must succeed
 * before the object, info and export methods have data to work on, and Close clears that state
 * again. Position-based accessors all read the same object table, so an index from countObjects
 * stays valid until the next Open or Close. The embedded-file table maps each file name to its
 * stream dictionary, which saveContainedStream writes to disk. Several methods build plain-text
 * reports of objects for display.
 */
namespace belveVel.Pdf
{
	using PdfSharp.Pdf.IO;
	using PdfSharp.Pdf;
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using System.Text;
	using PdfSharp.Pdf.Advanced;
	using PdfSharp.Pdf.Content;
	using PdfSharp.Pdf.Content.Objects;
	using PdfSharp.Pdf.Annotations;
	using PdfSharp.Pdf.AcroForms;
	using belveVel.Interfaces;
	using PdfSharp.Pdf.Filters;
	using Filter = PdfSharp.Pdf.Filters.Filter;

	public sealed class CPdfDocumentReader : IbelveVel_Reader, IbelveVel_Reader_Internals
	{
		/// <summary>
		/// Returns false for an empty name or when PdfSharp throws while parsing; the exception
		/// itself is discarded.
		/// </summary>
		public bool Open(string bsFileName)
		{
			if (string.IsNullOrEmpty(bsFileName))
				return false;
			PdfDocument pdfDocument = null;
			try
			{
				pdfDocument = PdfReader.Open(bsFileName, PdfDocumentOpenMode.Import);
			}
			catch (Exception)
			{
				pdfDocument = null;
			}
			if (pdfDocument == null)
				return false;
			// Close runs only after the new file parsed, so a failed Open leaves the previously
			// loaded document and tables in place.
			Close();
			m_pdfDocument = pdfDocument;
			sourceFileName = bsFileName;
			// Objects must be indexed first, because the embedded-file scan finds /Filespec
			// dictionaries through the object table.
			scanForObjects();
			scanForEmbeddedFiles();
			return true;
		}

		public void Close()
		{
			sourceFileName = "*.pdf";
			embeddedFiles = null;
			m_Objects = null;
			m_pdfDocument = null;
		}

		public int GetEmbeddedFilesCount()
		{
			if (embeddedFiles == null)
				return 0;
			return embeddedFiles.Count;
		}

		/// <summary>
		/// The index follows the dictionary's key enumeration, and ElementAt walks from the start,
		/// so each call is linear in the index.
		/// </summary>
		public string GetEmbeddedFileName(int nIndex)
		{
			if (embeddedFiles == null || nIndex < 0 || nIndex >= embeddedFiles.Count)
				return null;
			return embeddedFiles.Keys.ElementAt(nIndex);
		}

		/// <summary>
		/// The name must match a key exactly; unknown names return false without touching the
		/// target file.
		/// </summary>
		public bool ExportEmbeddedFile(string bsEmbeddedName, string bsFileName)
		{
			if (embeddedFiles == null || !embeddedFiles.ContainsKey(bsEmbeddedName))
				return false;
			return saveContainedStream(embeddedFiles[bsEmbeddedName], bsFileName);
		}

		public int countObjects
		{
			get
			{
				if (m_Objects == null)
					return 0;
				return m_Objects.Count;
			}
		}

		public Dictionary<string, object> embeddedFiles { get; private set; }

		/// <summary>
		/// Out-of-range indexes return 0 rather than throwing.
		/// </summary>
		public int getObjectNumber(int nObjectIndex)
		{
			if (nObjectIndex >= 0 && nObjectIndex < countObjects)
				return m_Objects.Keys.ElementAt(nObjectIndex);
			return 0;
		}

		public object getPdfObjectByNumber(int nObjectNumber)
		{
			if (m_Objects.ContainsKey(nObjectNumber))
				return m_Objects[nObjectNumber];
			return null;
		}

		/// <summary>
		/// Throws InvalidCastException if the argument is not a PdfObject.
		/// </summary>
		public int getObjectNumberFromObject(object obj)
		{
			return ((PdfObject)obj).Internals.ObjectNumber;
		}

		public string getPdfDocumentInfo()
		{
			var szInformations = new StringBuilder();
			szInformations.AppendFormat("Title   : {0}\r\n", m_pdfDocument.Info.Title);
			szInformations.AppendFormat("Subject : {0}\r\n", m_pdfDocument.Info.Subject);
			szInformations.AppendFormat("Created : {0}\r\n", m_pdfDocument.Info.CreationDate);
			szInformations.AppendFormat("Modified: {0}\r\n", m_pdfDocument.Info.ModificationDate);
			szInformations.AppendFormat("Producer: {0}\r\n", m_pdfDocument.Info.Producer);
			szInformations.AppendFormat("Creator : {0}\r\n", m_pdfDocument.Info.Creator);
			szInformations.AppendFormat("Author  : {0}\r\n", m_pdfDocument.Info.Author);
			return szInformations.ToString();
		}

		public string getSpecifiedTypeName(int nObjectIndex)
		{
			if (nObjectIndex >= 0 && nObjectIndex < countObjects)
				return getSpecifiedTypeName(m_Objects.Values.ElementAt(nObjectIndex));
			return null;
		}

		/// <summary>
		/// Adds to the basic object report for /Filespec dictionaries: their /F, /UF and /EF
		/// entries with references resolved. If /EF is an untyped dictionary, it also reports the
		/// stream that /EF's own /F entry points to. Any exception is swallowed, so the caller gets
		/// whatever text was built before the failure.
		/// </summary>
		public string getExtendedPdfObjectInfo(object obj)
		{
			var szSpecInfo = new StringBuilder(getPdfObjectInfo(obj));
			try
			{
				if (getSpecifiedTypeName((PdfObject)obj) == "/Filespec")
				{
					szSpecInfo.AppendLine();
					var pdfObj = (PdfDictionary)obj;
					var it_fileName = findElementByName(pdfObj, "/F", true);
					var it_fileNameUnix = findElementByName(pdfObj, "/UF", true);
					var it_embeddedFile = findElementByName(pdfObj, "/EF", true);
					if (it_fileName != null)
						szSpecInfo.AppendFormat("{0} F: {1}\r\n", it_fileName.GetType(), it_fileName.ToString());
					if (it_fileNameUnix != null)
						szSpecInfo.AppendFormat("{0} UF: {1}\r\n", it_fileNameUnix.GetType(), it_fileNameUnix.ToString());
					if (it_embeddedFile != null)
					{
						szSpecInfo.AppendFormat("{0} EF: {1}\r\n", it_embeddedFile.GetType(), it_embeddedFile.ToString());
						// getSpecifiedTypeName returns "PdfDictionary" only for a dictionary
						// without a /Type entry, so an /EF dictionary that has a /Type skips this
						// detail.
						if (getSpecifiedTypeName((PdfObject)(object)it_embeddedFile) == "PdfDictionary")
						{
							var it_streamObject = findElementByName((PdfDictionary)(object)it_embeddedFile, "/F", true);
							if (it_streamObject != null)
							{
								szSpecInfo.AppendLine("\r\nDateispezifikation");
								szSpecInfo.Append(getPdfObjectInfo(it_streamObject));
								szSpecInfo.AppendLine("\r\nZusammenfassung");
								// The cast throws if /F is missing or is not a PdfString; the
								// catch then returns the partial report.
								szSpecInfo.AppendFormat("Name        : {0}\r\n",((PdfString)(object)it_fileName).Value);
								szSpecInfo.AppendFormat("Streamobject: {0}\r\n", ((PdfObject)(object)it_streamObject).Internals.ObjectNumber);
							}
							   
						}
					}
				}
			}
			catch (Exception)
			{ }
			return szSpecInfo.ToString();
		}

		public bool getObjectContainsStream(object obj)
		{
			return ((PdfDictionary)obj).Stream != null;
		}

		/// <summary>
		/// Writes the stream's raw bytes and inflates only /FlateDecode. For example, /Filter
		/// [/FlateDecode] is inflated, but /Filter [/ASCII85Decode /FlateDecode] is written
		/// unchanged because only element 0 is compared. Other filters are also written still
		/// encoded. Errors are shown in a message box and return false.
		/// </summary>
		public bool saveContainedStream(object obj, string bsFileName)
		{
			var pdfDictionary = (PdfDictionary)obj;
			if (pdfDictionary.Stream == null)
				return false;
			try
			{
				var bytes = pdfDictionary.Stream.Value;
				if (pdfDictionary.Elements.ContainsKey("/Filter"))
				{
					if (getShortTypeName(pdfDictionary.Elements.GetValue("/Filter")) ==  "PdfArray")
					{
						if (pdfDictionary.Elements.GetArray("/Filter").Elements[0].ToString() == "/FlateDecode")
						{
							bytes = ((Filter)new FlateDecode()).Decode(bytes, (FilterParms)null);
						}
					}
					else
					{
						// A non-array filter is compared through its string form, which for a name
						// includes the leading slash.
						if (((object)pdfDictionary.Elements["/Filter"]).ToString() == "/FlateDecode")
						{
							bytes = ((Filter)new FlateDecode()).Decode(bytes, (FilterParms)null);
						}
					}
				}
				File.WriteAllBytes(bsFileName, bytes);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
				return false;
			}
			return true;
		}

		public string documentProducer
		{
			get
			{
				if (m_pdfDocument == null)
					return null;
				return m_pdfDocument.Info.Producer;
			}
		}

		public string documentCreator
		{
			get
			{
				if (m_pdfDocument == null)
					return null;
				return m_pdfDocument.Info.Creator;
			}
		}

		public object getPdfObject(int nObjectIndex)
		{
			if (nObjectIndex >= 0 && nObjectIndex < countObjects)
				return m_Objects.Values.ElementAt(nObjectIndex);
			return null;
		}

		/// <summary>
		/// Non-dictionaries return their short class name. Dictionaries with /Type return that
		/// name, for example "/Filespec"; without /Type they return "PdfDictionary". Subclasses of
		/// PdfDictionary have other short names, so they return their class name even when a /Type
		/// entry is present.
		/// </summary>
		public string getSpecifiedTypeName(object obj)
		{
			string szType = getShortTypeName(obj);
			if (szType != "PdfDictionary")
				return szType;
			var pdfDictionary = (PdfDictionary)obj;
			if (!pdfDictionary.Elements.ContainsKey("/Type"))
				return szType;
			return ((object)pdfDictionary.Elements["/Type"]).ToString();
		}

		/// <summary>
		/// Keeps the text after the last dot, so "PdfSharp.Pdf.PdfName" gives "PdfName". A name
		/// with no dot gives the whole string, because LastIndexOf returns -1 and adding 1 gives 0.
		/// </summary>
		public string getShortTypeName(object obj)
		{
			var longName = obj.GetType().ToString();
			return longName.Substring(longName.LastIndexOf('.') + 1);
		}

		/// <summary>
		/// The switch compares exact short names, so subclasses of the listed types get only the
		/// five common lines. Exceptions are written into the report as a line instead of being
		/// thrown.
		/// </summary>
		public string getPdfObjectInfo(object obj)
		{
			var szSpecInfo = new StringBuilder();
			try
			{
				var pdfObj = (PdfObject)obj;
				szSpecInfo.AppendFormat("Number     :\t{0}\r\n", pdfObj.Internals.ObjectNumber);
				szSpecInfo.AppendFormat("Reference  :\t{0}\r\n", pdfObj.Reference);
				szSpecInfo.AppendFormat("GetType()  :\t{0}\r\n", ((object)pdfObj).GetType());
				szSpecInfo.AppendFormat("IsIndirect :\t{0}\r\n", pdfObj.IsIndirect);
				szSpecInfo.AppendFormat("TypeID     :\t{0}\r\n", pdfObj.Internals.TypeID);
				var szShortTypeName = getShortTypeName(pdfObj);
				switch (szShortTypeName)
				{
					case "PdfDocumentInformation":
						{
							var docInfo = (PdfDocumentInformation)(object)pdfObj;
							szSpecInfo.AppendFormat("C-Date     :\t{0}\r\n", docInfo.CreationDate);
							szSpecInfo.AppendFormat("M-Date     :\t{0}\r\n", docInfo.ModificationDate);
							szSpecInfo.AppendFormat("Author     :\t{0}\r\n", docInfo.Author);
							szSpecInfo.AppendFormat("Creator    :\t{0}\r\n", docInfo.Creator);
							szSpecInfo.AppendFormat("Producer   :\t{0}\r\n", docInfo.Producer);
							szSpecInfo.AppendFormat("Title      :\t{0}\r\n", docInfo.Title);
						}
						break;
					case "PdfDictionary":
						{
							var dict = (PdfDictionary)(object)pdfObj;
							foreach (var itElement in dict.Elements)
							{
								var szShortItemName = getShortTypeName(itElement.Value);
								switch (szShortItemName)
								{
									case "PdfString":
										szSpecInfo.AppendFormat("{0}:\t{1}\r\n", itElement.Key.PadRight(11), ((object)itElement.Value).ToString());
										break;
									case "PdfName":
									case "PdfInteger":
									case "PdfReference":
									case "PdfDictionary":
										szSpecInfo.AppendFormat("{0}:\t{1}\r\n", itElement.Key.PadRight(11), ((object)itElement.Value).ToString());
										break;
									// Unlisted element types get two lines, first the runtime type
									// and then the value.
									default:
										szSpecInfo.AppendFormat("{0}:\t{1}\r\n", itElement.Key.PadRight(11), ((object)itElement.Value).GetType());
										szSpecInfo.AppendFormat("{0}:\t{1}\r\n", itElement.Key.PadRight(11), ((object)itElement.Value).ToString());
										break;
								}
							}
						}
						break;
				}
			}
			catch (Exception e)
			{ 
				szSpecInfo.AppendFormat("Exception: {0}\r\n", e.Message);
			}
			return szSpecInfo.ToString();
		}

		/// <summary>
		/// Returns the first element with exactly this key, or null if there is none. When asked,
		/// it resolves a single level of PdfReference to its target object.
		/// </summary>
		PdfItem findElementByName(PdfDictionary dict, string bsName, bool bResolveReference)
		{
			foreach (var item in dict.Elements)
			{
				if (item.Key == bsName)
				{
					if (bResolveReference && getShortTypeName(item.Value) == "PdfReference")
						return ((PdfReference)(object)item.Value).Value;
					return item.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Each getSpecifiedTypeName(i) call uses ElementAt, so the scan is quadratic in the number
		/// of objects.
		/// </summary>
		public object[] listObjectsBySpecifiedTypeName(string bsTypeName)
		{
			var lObjs = new List<object>();
			for (int i = 0; i < countObjects; i++)
			{
				if (getSpecifiedTypeName(i) == bsTypeName)
					lObjs.Add(getPdfObject(i));
			}
			return lObjs.ToArray();
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated object number, and Open does not catch that
		/// exception.
		/// </summary>
		private void scanForObjects()
		{
			var objects = m_pdfDocument.Internals.GetAllObjects();
			m_Objects = new Dictionary<int, object>(objects.Count());
			foreach (var item in objects)
			{
				m_Objects.Add(item.Internals.ObjectNumber, item);
			}
		}

		/// <summary>
		/// Only /Filespec dictionaries with a /F name and an untyped /EF dictionary that holds an
		/// /F stream are registered; /UF is ignored. When two specs share a file name, only the
		/// first one found is kept.
		/// </summary>
		private void scanForEmbeddedFiles()
		{
			embeddedFiles = new Dictionary<string, object>();
			var fileSpecs = listObjectsBySpecifiedTypeName("/Filespec");
			// The foreach cast holds because only PdfDictionary objects can report a /Type such as
			// "/Filespec".
			foreach (PdfDictionary item in fileSpecs)
			{
				var it_fileName = findElementByName(item, "/F", true);
				var it_embeddedFile = findElementByName(item, "/EF", true);
				if (it_fileName != null && it_embeddedFile != null && getSpecifiedTypeName((PdfObject)(object)it_embeddedFile) == "PdfDictionary")
				{
					var szFileName = ((PdfString)(object)it_fileName).Value;
					var efDict = (PdfDictionary)(object)it_embeddedFile;
					var it_streamObject = findElementByName(efDict, "/F", true);
					if (it_streamObject != null && !embeddedFiles.ContainsKey(szFileName))
						embeddedFiles.Add(szFileName, it_streamObject);
				}
			}
		}

		/// <summary>
		/// Maps object number to PdfObject; it is null while no document is open, and countObjects
		/// then reports 0.
		/// </summary>
		Dictionary<int, object> m_Objects;

		/// <summary>
		/// "*.pdf" is the value used while no document is open, restored by Close.
		/// </summary>
		public string sourceFileName { get; private set; } = "*.pdf";

		PdfDocument m_pdfDocument;
	}
}
