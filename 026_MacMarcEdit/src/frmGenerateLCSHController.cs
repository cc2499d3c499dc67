/*
 * Adds subject headings to MARC records by looking up each record's call number.
 * CmdProcess_Activated walks a mnemonic copy of the source file record by record and takes the $a
 * value of the last 050, 090 or 099 line. GetSubjects then queries either WorldCat through SRU or
 * the LC database through Z39.50. Both lookups feed the retrieved records into ExtractSubjects,
 * which collects distinct 650/651 lines and tallies them in subject_count. AddSubjects reads that
 * tally, so GetSubjects must run before AddSubjects for each record. The finished text goes to a
 * temp file that is compiled to binary MARC or copied to the destination.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using AppKit;
using Foundation;
using System.IO;
using System.Threading;

namespace Mac_MarcEdit
{
	public partial class frmGenerateLCSHController : NSWindowController
	{
		private Thread pThread;
		/// <summary>
		/// Records counted by their leader line (=000 or =LDR) during the current run; reset when
		/// processing starts.
		/// </summary>
		private int processed;
		/// <summary>
		/// Running total of subject lines returned by GetSubjects, reported in the final status
		/// message.
		/// </summary>
		private int inserted;
		private bool pbringtofront;
		private bool bendthread;

		/// <summary>
		/// Per-record tally of each 650/651 line found by ExtractSubjects; cleared at the start of
		/// every GetSubjects call and reordered by AddSubjects.
		/// </summary>
		private Dictionary<string, int> subject_count = new Dictionary<string, int>();
		/// <summary>
		/// When set and the override box is unchecked, GetSubjects queries WorldCat instead of the
		/// LC Z39.50 server.
		/// </summary>
		private bool bUseOCLC;

		public frmGenerateLCSHController (IntPtr handle) : base (handle)
		{
		}
	
		[Export ("initWithCoder:")]
		public frmGenerateLCSHController (NSCoder coder) : base (coder)
		{
		}
		
		public frmGenerateLCSHController () : base ("frmGenerateLCSH")
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			this.Window.BackgroundColor = NSColor.White;

			// Button handlers are attached here because the outlets exist only once the nib has
			// loaded.
			cmdClose.Activated += CmdClose_Activated;
			cmdProcess.Activated += CmdProcess_Activated;
			cmdOpen.Activated += CmdOpen_Activated;
			cmdSave.Activated += CmdSave_Activated;
				
		}

		/// <summary>
		/// Lets the user pick the output path. When the source ends in mrk or mrk8, the mnemonic
		/// extensions are offered first.
		/// </summary>
		private void CmdSave_Activated (object sender, EventArgs e)
		{
			helpers objH = new helpers ();
			string[] sExt = new string[] { "mrc", "mrk", "mrk8", "*.*" };

			if (!string.IsNullOrEmpty (txtSource.StringValue))
				if (txtSource.StringValue.ToLower ().EndsWith ("mrk") || (txtSource.StringValue.ToLower ().EndsWith ("mrk8")))
					sExt = new string[] { "mrk", "mrk8", "mrc", "*.*" };

			string sfile = objH.SaveDialog (this.Window, "Save File", "", sExt);
			txtSave.StringValue = sfile;
		}

		private void CmdOpen_Activated (object sender, EventArgs e)
		{
			helpers objH = new helpers ();
			string sDataPath = "";
			// The starting folder is read from the settings store, with the shared documents
			// folder passed as the default value.
			cxmlini.GetSettings (objH.XMLPath (), "settings", "open", Environment.GetFolderPath (Environment.SpecialFolder.CommonDocuments), ref sDataPath);

			string sSource = objH.OpenDialog (this,"Open File", sDataPath, new string [] { "mrc", "mrk", "mrk8", "*.*" }, true);

			txtSource.StringValue = sSource;
		}

		/// <summary>
		/// Runs the whole conversion inside the button handler, calling DoEvents on each new record
		/// so the status label can repaint.
		/// </summary>
		private void CmdProcess_Activated (object sender, EventArgs e)
		{
			inserted = 0;
			processed = 0;
			helpers objH = new helpers ();


			string sSourceFile = txtSource.StringValue;
			string sDestFile = txtSave.StringValue;
			
			// Both paths are checked before anything is read or created.
			if (string.IsNullOrEmpty (sSourceFile) || !File.Exists (sSourceFile))
			{
				objH.MessageBox (this, "Source File cannot be left blank.", "", false, false);
				return;
			}
			
			if (string.IsNullOrEmpty (sDestFile))
			{
				objH.MessageBox (this, "Destination file cannot be left blank.", "", false, false);
				return;
			}

			mengine60.mengine60 objMData = objH.CreateMARCEngine ();
			string sTempFileA = "";
			string sTempFileB = objH.GenerateTempFile ();

			// Binary MARC input is first broken into mnemonic text in temp file A, and the rest of
			// the method reads that file instead. A return of -1 aborts the run.
			if (objH.IsMARC (sSourceFile))
			{
				sTempFileA = objH.GenerateTempFile ();
				int ret = 0;
				if (objMData.ReadMarc (ref sSourceFile, ref sTempFileA, out ret) == -1)
				{
					objH.MessageBox (this, "Error processing MARC file...stopping", "", false, false);
					return;
				}
				sSourceFile = sTempFileA;
			}

			// Reading and writing both use code page 1252, so the text is written back with the
			// same encoding it was read with.
			StreamReader objSR = new StreamReader (sSourceFile, Encoding.GetEncoding (1252), false);
			StreamWriter objSW = new StreamWriter (sTempFileB, false, Encoding.GetEncoding (1252));

			mengine60.mengine60 objMX = objH.CreateMARCEngine ();
			string sRecord = "";
			string stmpTxt = "";
			string sCallNumber = "";
			while (objSR.Peek () > -1)
			{
				// Process records
				stmpTxt = objSR.ReadLine ();
				// A blank line ends a record, and so does reaching the end of the stream, so the
				// final record is flushed even without a trailing blank line.
				if (stmpTxt.Trim ().Length == 0 || objSR.Peek () == -1)
				{
					// Data Entry...Process new subjects
					if (!string.IsNullOrEmpty (sRecord) && !string.IsNullOrEmpty (sCallNumber))
					{
						// Subjects are looked up only when the record had a call number. A record
						// without one is written back unchanged.
						string[] sSubjects = GetSubjects (sCallNumber);
						if (sSubjects != null && sSubjects.Length > 0)
						{
							byte[] bData = Encoding.GetEncoding (1252).GetBytes (sRecord);
							// When the engine does not report the record bytes as UTF-8 (any
							// result other than 1), each new subject line is passed through
							// ConvertUTF8String before insertion.
							if (objMX.RecognizeUTF8 (bData) != 1)
								for (int i = 0; i < sSubjects.Length; i++)
									sSubjects [i] = objMX.ConvertUTF8String (sSubjects [i]);

							sRecord = AddSubjects (sRecord, sSubjects);
						}
					}

					// The extra newline keeps a blank line between records in the output. Both
					// buffers are then reset for the next record.
					objSW.WriteLine (sRecord + Environment.NewLine);
					sCallNumber = "";
					sRecord = "";
					continue;
				}
				// Only leader lines advance the counter, so processed counts records rather than
				// lines.
				if (stmpTxt.StartsWith ("=000") || stmpTxt.ToLower().StartsWith("=ldr"))
				{
					processed++;
					lbStatus.StringValue = "Processing Record...." + processed.ToString ();
					objH.DoEvents ();
				}

				// Example: "=050  00$aQA76.73$bC154" splits on $ into three parts, and the second
				// starts with a, so sCallNumber becomes "QA76.73|". A later matching line in the
				// same record overwrites it. The trailing bar is the separator that the lookup
				// methods split on.
				if (stmpTxt.StartsWith ("=050") || stmpTxt.StartsWith ("=090") || stmpTxt.StartsWith ("=099"))
				{
					string[] sValues = stmpTxt.Split ("$".ToCharArray ());
					if (sValues.Length > 1)
					{
						if (sValues[1].StartsWith ("a"))
							sCallNumber = sValues [1].Substring (1) + "|";
					}
				}

				sRecord += stmpTxt + Environment.NewLine;
			}

			objSR.Close ();
			objSW.Close ();

			// A .mrc destination is compiled from the mnemonic temp file by ReadMnemonic. Any
			// other extension gets the mnemonic text copied as is, overwriting an existing file.
			if (sDestFile.ToLower ().EndsWith (".mrc"))
			{
				int ret = 0;
				objMX.ReadMnemonic (ref sTempFileB, ref sDestFile, out ret);
			}
			else
				File.Copy (sTempFileB, sDestFile,true);


			// Temp files are removed one at a time, and errors are ignored so that cleanup never
			// stops the status update.
			try
			{
				if (!string.IsNullOrEmpty (sTempFileB) && File.Exists (sTempFileB))
					File.Delete (sTempFileB);
			}
			catch
			{
			}

			try
			{
				if (!string.IsNullOrEmpty (sTempFileA)  && File.Exists (sTempFileA))
					File.Delete (sTempFileA);
			}
			catch
			{
			}

			try
			{
				if (!string.IsNullOrEmpty ((sTempFileB))  && File.Exists (sTempFileB))
					File.Delete (sTempFileB);
			}
			catch
			{
			}

			lbStatus.StringValue = "Processed Completed...A total of " + inserted.ToString () + " subject have been inserted.";
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}

		// Shared view controller
		public new frmGenerateLCSH Window {
			get { return (frmGenerateLCSH)base.Window; }
		}


		/// <summary>
		/// Chooses the lookup source, then adds the number of lines found to inserted. Returns null
		/// rather than an empty array when nothing was found, and the caller then leaves the record
		/// unchanged.
		/// </summary>
		string[] GetSubjects (string sCallNumber)
		{
			List<string> sSubjects = new List<string> ();
			subject_count.Clear ();
			if (bUseOCLC && ckOverride.State == NSCellStateValue.Off)
				sSubjects = GetSubjectsFromWorldCat (sCallNumber);
			else
				sSubjects = GetSubjectsFromLC (sCallNumber);

			if (sSubjects.Count == 0)
				return null;
			else
				inserted += sSubjects.Count;

			return sSubjects.ToArray ();
		}

		#region OCLC

		/// <summary>
		/// Looks up each bar-separated call number in WorldCat and merges the 650/651 lines into
		/// one list. Any exception ends the loop and returns what was gathered so far.
		/// </summary>
		List<string> GetSubjectsFromWorldCat (string sCallNumber)
		{
			helpers objH = new helpers ();
			List<string> sSubjects = new List<string> ();
			string[] sCallNumbers = sCallNumber.Split ('|');

			mengine60.mengine60 objMX = objH.CreateMARCEngine ();
            
			try
			{
				foreach (string s in sCallNumbers)
				{
					if (!string.IsNullOrEmpty (s))
					{
						string sContent = GetOCLCRecords (s);

						ExtractSubjects (sContent, ref sSubjects);
					}
				}
			}
			catch (Exception ex)
			{
                
			}

			return sSubjects;
		}

		/// <summary>
		/// Searches WorldCat by local call number for a single term with the current profile's
		/// metadata key. It asks for at most five records ordered by score and returns up to three
		/// of them as mnemonic text through ParseSRU.
		/// </summary>
		private string GetOCLCRecords (string cs)
		{
			helpers objH = new helpers ();
			oclc_api.oclc_api_search objQ = new oclc_api.oclc_api_search (objH.LoadCurrentOCLCProfile ().metadata_key);

			ArrayList objSearch = new ArrayList ();
			ArrayList objTypes = new ArrayList ();

			objSearch.Add (cs);
			objTypes.Add (oclc_api.oclc_api_search.Query_Type.local_callnumber);

			string[] sSearch = new string[objSearch.Count];
			oclc_api.oclc_api_search.Query_Type[] sTypes = new oclc_api.oclc_api_search.Query_Type[objTypes.Count];

			objSearch.CopyTo (sSearch);
			objTypes.CopyTo (sTypes);

			string sOptions = "&maximumRecords=5&sortKeys=Score,,0";
			string sResult = objQ.SearchWorldCatMulti (sSearch, sTypes, "", sOptions);
			return ParseSRU (sResult);
		}
		#endregion

		/// <summary>
		/// Queries the LCDB database over Z39.50 for each call number, requesting MARC21 in UTF-8.
		/// Host and port come from the service settings, with defaults passed in. An exception
		/// returns the partial list, as on the WorldCat path.
		/// </summary>
		private List<string> GetSubjectsFromLC (string sCallNumber)
		{
			helpers objH = new helpers ();
			List<string> sSubjects = new List<string> ();
			string[] sCallNumbers = sCallNumber.Split ('|');

			mengine60.mengine60 objMX = objH.CreateMARCEngine ();

			try
			{
				Zoom.Net.YazSharp.Connection connection = new Zoom.Net.YazSharp.Connection (objH.ServiceURL ("lc_z3950_host", "lx2.loc.gov"), Convert.ToInt32 (objH.ServiceURL ("lc_z3950_port", "210")));
				connection.DatabaseName = "LCDB";
				connection.Options ["charset"] = "UTF-8";
				connection.Options ["preferredRecordSyntax"] = "marc21";

				foreach (string s in sCallNumbers)
				{
					if (!string.IsNullOrEmpty (s))
					{
						StringBuilder sb = new StringBuilder ();
						// Builds a prefix query with use attribute 16. Backslashes are escaped
						// before quotes so that the backslashes added for quotes are not doubled;
						// a term such as 5"x becomes the quoted string "5\"x".
						sb.Append ("@attr 1=16 \"" + s.Replace ("\\", "\\\\").Replace ("\"", "\\\"") + "\"");
						Zoom.Net.IPrefixQuery query = new Zoom.Net.YazSharp.PrefixQuery (sb.ToString ());
						Zoom.Net.IResultSet resultSet = null;
						try
						{
							resultSet = connection.Search (query);
						}
						catch
						{
						}

						// At most the first three hits are used. With three, BuildRandom returns
						// indexes 0 to 2 in shuffled order; with two hits it returns only 0 and 1.
						uint iCount = (uint)resultSet.Count;
						if (iCount > 3)
							iCount = 3;

						List<int> choices = BuildRandom (0, System.Convert.ToInt32 (iCount), 3);
						foreach (int k in choices)
						{
							Zoom.Net.IRecord record = null;
							try
							{
								record = resultSet[k];
							}
							catch
							{
							}

							byte[] bytes = record.Content;
							string strRecord = "";

							// The record bytes are decoded as code page 1252, and MarcBreak turns
							// them into mnemonic lines that ExtractSubjects can scan.
							strRecord = System.Text.Encoding.GetEncoding (1252).GetString (bytes);

							string sMARC = "";
							int ret = 0;
							sMARC = objMX.MarcBreak (strRecord, 2, out ret);
							ExtractSubjects (sMARC, ref sSubjects);
						}
					}
				}
			}
			catch (Exception ex)
			{
			}



			return sSubjects;
		}

		/// <summary>
		/// Scans mnemonic text for lines beginning =650 or =651 and keeps each distinct line once.
		/// When the FAST box is unchecked, lines containing "fast" in any case are dropped. Each
		/// newly added line is also entered in subject_count.
		/// </summary>
		void ExtractSubjects (string sMARC, ref List<string> returned_subjects)
		{
			// Turning the platform newline into \n lets a single-character split break the text
			// into lines.
			sMARC = sMARC.Replace (System.Environment.NewLine, "\n");
			string[] RecordsArray = sMARC.Split ("\n".ToCharArray ());
			foreach (string s in RecordsArray)
			{
				if (s.Trim ().Length > 0)
				{
					if (s.StartsWith ("=650") || s.StartsWith ("=651"))
					{
						if (ckAddFast.State != NSCellStateValue.Off || s.ToLower ().IndexOf ("fast") <= -1)
						{

							if (!returned_subjects.Contains (s))
							{
								if (subject_count.ContainsKey (s))
									subject_count [s] += 1;
								else
									subject_count.Add (s, 1);

								returned_subjects.Add (s);
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Picks which gathered subjects to insert and splices them into the mnemonic record. If
		/// the highest tally is 1, every sorted subject is a candidate; otherwise only those seen
		/// more than once are. Each counter is tested with &lt;= before it is incremented, so up to
		/// 7 lines containing "fast" and 4 each of other 650 and 651 lines are kept. Once the FAST
		/// limit is reached, further FAST lines count against the 650 or 651 limit.
		/// </summary>
		string AddSubjects (string sMARC, string[] sSubjects)
		{
			int ct_lcsh = 0;
			int ct_lcgft = 0;
			int ct_fast = 0;
			List<string> subjects = new List<string> ();

			// Re-sort the subjects
			Array.Sort (sSubjects);
            
			//Sort subjects by most common
			subject_count = (from pair in subject_count
			                 orderby pair.Value descending
			                 select pair).ToDictionary (pair => pair.Key, pair => pair.Value);

			// subject_count has just been reordered by descending tally, so its first key holds
			// the highest count.
			var firstPair = subject_count.Keys.First ();

			if (subject_count [firstPair] == 1)
			{
				foreach (string s in sSubjects)
				{
					if (s.StartsWith ("=650"))
					{
						if (s.IndexOf ("fast") > -1 && ct_fast <= 6)
						{
							subjects.Add (s);
							ct_fast++;
						}
						else if (ct_lcsh <= 3)
						{
							subjects.Add (s);
							ct_lcsh++;
						}
					}
					else if (s.StartsWith ("=651"))
					{
						if (s.IndexOf ("fast") > -1 && ct_fast <= 6)
						{
							subjects.Add (s);
							ct_fast++;
						}
						else if (ct_lcgft <= 3)
						{
							subjects.Add (s);
							ct_lcgft++;
						}
					}
				}
			}
			else
			{
				foreach (string s in sSubjects)
				{
					if (subject_count [s] > 1)
					{
						if (s.StartsWith ("=650"))
						{
							if (s.IndexOf ("fast") > -1 && ct_fast <= 6)
							{
								subjects.Add (s);
								ct_fast++;
							}
							else if (ct_lcsh <= 3)
							{
								subjects.Add (s);
								ct_lcsh++;
							}
						}
						else if (s.StartsWith ("=651"))
						{
							if (s.IndexOf ("fast") > -1 && ct_fast <= 6)
							{
								subjects.Add (s);
								ct_fast++;
							}
							else if (ct_lcgft <= 3)
							{
								subjects.Add (s);
								ct_lcgft++;
							}
						}
					}
				}
			}


			string sSubjectAdd = string.Join (Environment.NewLine, subjects.ToArray ()) + Environment.NewLine;

			// The new lines go before the first "=7" in the text. Without one, they go after the
			// end of the line holding the last "=5"; without that, at the end. Example: with =500
			// and =700 present, they land just before =700.
			int iField7 = sMARC.IndexOf ("=7");

			int iField50 = sMARC.LastIndexOf ("=5");

			if (iField7 > -1)
				sMARC = sMARC.Insert (iField7, sSubjectAdd);
			else if (iField50 > -1)
				sMARC = sMARC.Insert (sMARC.IndexOf (Environment.NewLine, iField50) + Environment.NewLine.Length, sSubjectAdd);
			else
				sMARC += sSubjectAdd;


			return sMARC;
		}

		/// <summary>
		/// Reads numberOfRecords and the inner XML of each recordData element from an SRU response.
		/// It then converts up to three randomly chosen records to mnemonic text and joins them. A
		/// numeric count of zero or less returns an empty string.
		/// </summary>
		string ParseSRU (string xml)
		{
			helpers objH = new helpers ();
			XmlTextReader reader;

			string nRecordCt = "0";
			ArrayList records = new ArrayList ();

			reader = new XmlTextReader (xml, XmlNodeType.Document, null);
			// With no resolver, the reader fetches no external DTDs or entities.
			reader.XmlResolver = null;
			while (reader.Read ())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name.IndexOf ("numberOfRecords") > -1)
						nRecordCt = reader.ReadString ();
					if (reader.Name.IndexOf ("recordData") > -1)
						records.Add (reader.ReadInnerXml ());
					// The recordPosition content is read and discarded, which moves the reader
					// past it.
					if (reader.Name.IndexOf ("recordPosition") > -1)
						reader.ReadString ();
				}
			}

			reader.Close ();

			if (objH.IsNumeric (nRecordCt, "") && System.Convert.ToInt32 (nRecordCt) <= 0)
				return "";

			string results = "";
			List<int> choices = BuildRandom (0, records.Count, 3);
			foreach (int k in choices)
			{
				string sRec = (string)records [k];
				string mObj = ProcessSRUText (sRec);
				results += mObj;
			}

			return results;
		}

		/// <summary>
		/// Wraps one MARCXML record in a collection element, writes it to a temp file as UTF-8
		/// without a byte-order mark, and converts it to binary MARC. Unless IsMARC is set, the
		/// binary is broken back into mnemonic text, reusing the first temp file as output. Both
		/// temp files are removed before returning, and an empty string means a conversion step
		/// failed.
		/// </summary>
		private string ProcessSRUText (string v, bool IsMARC = false)
		{
			//Create the xml file
			helpers objhelper = new helpers ();
			string sDataFile = objhelper.GenerateTempFile ();
			string sOutputFile = objhelper.GenerateTempFile ();
			string collection = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n" +
			                    "<marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\" " +
			                    "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
			                    "xsi:schemaLocation=\"http://www.loc.gov/MARC21/slim http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd\">";

			string closeCollection = "</marc:collection>";

			string sRecord = String.Empty;
			StreamWriter swFile = new StreamWriter (sDataFile, false, new UTF8Encoding (false));
			swFile.Write (collection + v + closeCollection);
			swFile.Flush ();
			swFile.Close ();

			mengine60.mengine60 m = objhelper.CreateMARCEngine ();
			int nret = 0;

			if (m.ReadMARCXMLtoMARC (ref sDataFile, ref sOutputFile, out nret) > -1)
			{
				if (!IsMARC)
				{
					if (m.ReadMarc (ref sOutputFile, ref sDataFile, out nret) > 0)
						sRecord = File.ReadAllText (sDataFile, Encoding.GetEncoding (1252));
				}
				else
					sRecord = File.ReadAllText (sOutputFile, Encoding.GetEncoding (1252));
			}

			if (File.Exists (sDataFile))
			{
				try
				{
					File.Delete (sDataFile);
				}
				catch
				{
				}
			}

			if (File.Exists (sOutputFile))
			{
				try
				{
					File.Delete (sOutputFile);
				}
				catch
				{
				}
			}

			return sRecord;
		}


		/// <summary>
		/// Returns up to size distinct integers in random order. Enumerable.Range takes a start and
		/// a count, so with start 0 the candidates are 0 to end - 1, and each gets a random sort
		/// key. Example: end 5 and size 3 give three different indexes from 0 to 4; end 0 gives an
		/// empty list.
		/// </summary>
		public static List<int> BuildRandom (int start, int end, int size)
		{
			Random rnd = new Random ();

			// Build enumerable list of items we want
			// Randomize the order the items
			// Take only the number you need
			return Enumerable.Range (start, end).OrderBy (x => rnd.Next ()).Take (size).ToList ();
		}
	}
}
