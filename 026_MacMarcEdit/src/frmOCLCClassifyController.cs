/*
 * Adds classification call numbers to MARC mnemonic records by querying the OCLC Classify service,
 * working either on the text of an open editor window or on a file the user picks.
 * CmdClassify_Activated reads the input one blank-line-separated record at a time and hands each
 * record to GetClassification. GetClassification gathers identifiers, a date and a title with
 * GetNumber and GetString, then queries the service in a fixed order of identifier types. The
 * caller then appends a cutter and date when asked, splices in FAST subject fields through
 * AddFASTSubjects, and inserts the new call-number field before the first tag at or above the
 * chosen one. The inserted and processed counters feed the status label and the closing message.
 */
using AppKit;
using Foundation;
using System;

namespace Mac_MarcEdit
{
	public partial class frmOCLCClassifyController : AppKit.NSWindowController
	{
		/// <summary>
		/// Count of records that received a call number during the current run; reset at the start
		/// of each run and used to decide whether the output is kept.
		/// </summary>
		int inserted = 0;
		/// <summary>
		/// Count of non-empty records handled in the current run, shown in the status label.
		/// </summary>
		int processed = 0;
		/// <summary>
		/// When set, the run works on the contents of this editor window through temp files instead
		/// of asking the user for input and output files.
		/// </summary>
		private frmMarcEditorController pCaller;
		private NSTextView prEdit;
		
		public frmMarcEditorController MarcEditor_Window
		{
			get {
				return pCaller;
			}
			set
			{
				pCaller = value;
			}
		}

		public NSTextView MarcEditor_TextView
		{
			get
			{
				return prEdit;
			}
			set
			{
				prEdit = value;
			}
		}

		/// <summary>
		/// Query template whose {type}, {number} and {summary} placeholders are filled by string
		/// Replace before each search; {summary} is filled inside GetClassification.
		/// </summary>
		private string CONST_URL = "http://classify.oclc.org/classify2/Classify?{type}={number}&summary={summary}";
		#region Constructors

		// Called when created from unmanaged code
		public frmOCLCClassifyController (IntPtr handle) : base (handle)
		{
				
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmOCLCClassifyController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmOCLCClassifyController () : base ("frmOCLCClassify")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmOCLCClassify Window {
			get {
				// Casts the base window to the concrete window class loaded from the
				// frmOCLCClassify nib.
				return (frmOCLCClassify)base.Window;
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			// Event wiring happens here because the outlets are only connected once the nib has
			// been loaded.
			ckDateExceptions.Activated += CkDateExceptions_Activated;
			cmdClose.Activated += CmdClose_Activated;
			cmdClassify.Activated += CmdClassify_Activated;
			cmdAboutOCLCService.Activated += CmdAboutOCLCService_Activated;

			helpers h = new helpers ();
			h.SizeLabels (this.Window);
		}

		void CmdAboutOCLCService_Activated (object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start ("http://classify.oclc.org/classify2/");
		}

		void CmdClassify_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers ();
			oclc_api.oclc_api_classify objClassify = new oclc_api.oclc_api_classify ();
			// LCC is the default classification unless the Dewey radio cell is on.
			oclc_api.oclc_api_classify.Class_Type ctype = oclc_api.oclc_api_classify.Class_Type.LCC;
			objClassify.SetProxy = null;

			string data = "";
			string oclc = "";
			string isbn = "";
			string issn = "";
			string lccn = "";
			string upc = "";
			string stdnbr = "";
			string class_number = "";
			string FAST = "";
			int nstart = 0;
			bool useZ = false;

			int nclassStart = 0;
			string input_file = string.Empty;
			string output_file = string.Empty;

			

			// Subfield code placed before the cutter; an empty box falls back to "b".
			string cSubfield = txtCutterSubfield.StringValue;

			if (ckUseSubfieldZforMatching.State == NSCellStateValue.On)
				useZ = true;
			
			if (string.IsNullOrEmpty(cSubfield))
				cSubfield = "b";

			

			try
			{
				// The call-number tag must parse as an integer, e.g. "050" gives 50. Any
				// non-numeric entry aborts the run with a message.
				nclassStart = Convert.ToInt32(txtCallNumberField.StringValue);
				nstart = nclassStart;
			}
			catch
			{
				h.MessageBox (this, "Program assumes that the classification should be in a numeric field.  If this assumption isn't correct, please contact the author for an enhancement request.", "Classify Input Error");
				return;
			}

			// Pads the indicators to two characters with backslashes, the mnemonic blank. For
			// example, an empty box becomes two backslashes.
			txtCallNumberIndicators.StringValue = txtCallNumberIndicators.StringValue.PadRight(2, '\\');
			
			string[] wincn = null;
			
			inserted = 0;
			processed = 0;
			if (txtFilterCallNumbers.StringValue.Trim().Length > 0)
			{
				// Semicolon-separated list of tags. A record holding any of these tags is skipped
				// by GetClassification, for example "050;090".
				wincn = txtFilterCallNumbers.StringValue.Split (";".ToCharArray ());
			}

			if (rdDewey.State == NSCellStateValue.On)
			{
				ctype = oclc_api.oclc_api_classify.Class_Type.DDC;
				// With Dewey chosen, 82 becomes the tag value that nclassStart is restored to
				// after each record.
				nstart = 82;
			}

			lbStatus.StringValue = "Starting Process...Initializing Services and Preparing to Start....Please Wait.";
			string outFile = "";
			string filenames = "";
			bool bconvert2MARC = false;

			

			if (MarcEditor_Window == null)
			{
				//Get the input and output files...
				string[] filter = null;

				filter = new string[] { "mrk", "mrk8", "txt" };
				// File mode: the save dialog is shown only when an input file was chosen. A
				// cancelled dialog leaves an empty name, which the checks below turn into a cancel
				// message.
				input_file = h.OpenDialog (sender, "Open File for processing", "", filter, true);
				if (input_file.Trim().Length > 0)
				{
					string source_dir = System.IO.Path.GetDirectoryName (input_file);
					filter = new string[] { "mrc", "mrk" };
					output_file = h.SaveDialog (this.Window, "Save File", "", filter);
				}
			}

			outFile = "";
			filenames = "";
			bconvert2MARC = false;

			if (MarcEditor_Window != null)
			{
				// Editor mode: the editor's text is saved to one temp file as input, and a second
				// temp file receives the output so it can be handed back through SetSpecialUndo.
				outFile = h.GenerateTempFile(); 
				filenames = "";
				
				data = "";

				filenames = h.GenerateTempFile();
				MarcEditor_Window.SaveFile(filenames, false, false);
			}
			else
			{
				filenames = input_file;

				if (filenames == "")
				{
					lbStatus.StringValue = "Cancelled...no file was identified for processing";
					return;
				}

				outFile = output_file;
				if (outFile == "")
				{
					lbStatus.StringValue = "Cancelled...no save file defined";
					return;
				}

				// An .mrc target means the mnemonic output is compiled back to binary MARC after
				// processing.
				if (outFile.EndsWith("mrc"))
				{
					bconvert2MARC = true;
				}

				//Get a temp file
				string tempfile = h.GenerateTempFile();
				//Now get the marc file checked..
				int nType = 0;

				// Binary MARC input is first converted to mnemonic text in a temp file, because
				// the loop below parses mnemonic lines.
				if (h.IsMARC(filenames))
				{
					mengine60.mengine60 objM = h.CreateMARCEngine();
					if (objM.ReadMarc(ref filenames, ref tempfile, out nType) > 0)
					{
						filenames = tempfile;
					}
				}

				data = "";
			}

			// Input and output both use code page 1252.
			System.IO.StreamReader sr = new System.IO.StreamReader(filenames, System.Text.Encoding.GetEncoding(1252));
			System.IO.StreamWriter sw = new System.IO.StreamWriter(outFile, false, System.Text.Encoding.GetEncoding(1252));

			string line = "";

			while (sr.Peek() > -1)
			{
				line = sr.ReadLine();

				// A record ends at a blank line or at the last line of the file. The last line is
				// added to data here and line is cleared, so the append at the bottom of the loop
				// does not add it twice.
				if (line.Trim().Length == 0 || sr.Peek() == -1)
				{
					if (sr.Peek() == -1 && line.Trim().Length > 0)
					{
						data = data + line + "\n";
						line = "";
					}

					if (data.Trim().Length > 0)
					{
						// Splitting on "\n" leaves an empty final element, because every line was
						// stored with a trailing "\n".
						string[] rec = data.Split ("\n".ToCharArray());
						string mattype = GetMatType(rec);

						// mattype keeps "i" or "s" only when the matching omit box is checked;
						// otherwise it is blanked so the record is cuttered with a date like any
						// other.
						if (ckOmitforIntegResources.State == NSCellStateValue.Off && mattype == "i")
						{
							mattype = "";
						}

						if (ckOmitforSerials.State == NSCellStateValue.Off && mattype == "s")
						{
							mattype = "";
						}

						if (ckOmitforSerials.State == NSCellStateValue.Off && ckOmitforIntegResources.State == NSCellStateValue.Off)
						{
							mattype = "";
						}

						//Determine if FAST subjects should be pulled
						bool bFAST = false;
						bool bFastAlways = false;

						// FAST lookup runs when either FAST box is checked. Only "always" sets
						// bFastAlways; otherwise FAST fields are added only where the record lacks
						// 650 or 651 fields.
						if (ckAlwaysFast.State == NSCellStateValue.On || ckFastWhenNoSubject.State == NSCellStateValue.On)
						{
							bFAST = true;
							if (ckAlwaysFast.State == NSCellStateValue.On)
								bFastAlways = true;
							else
								bFastAlways = false;
						}
						
						string date = "";
						string datacutter = "";

						// The identifier strings passed in are empty here, so each record builds
						// its own identifier lists inside GetClassification.
						class_number = GetClassification(rec, wincn, oclc, isbn, issn, lccn, upc, stdnbr, objClassify, ctype, useZ, bFAST, bFastAlways, out date, out datacutter, out FAST);

						// Any error reported by the Classify object stops the whole run and shows
						// the message.
						if (objClassify.LastError != "")
						{

							lbStatus.StringValue = "The following Error occurred: " + objClassify.LastError + "Stopping...";
							h.MessageBox (this, "The following Error occurred: \n" + objClassify.LastError + "\nStopping...", "Processing Error");
							return;
						}
						
						data = "";

						if (class_number != "")
						{
							//calculate cutter if requested
							
							//first determine if the date is a number
							//then determine if the record is a serial or integrating resource.  If it is...ignore.  This functionality is mostly a GPO issue...GPO doesn't
							//use cutters for SuDocs, and Dates in those records are actually indexing dates...not publisher dates.

							
							if (ckCalcCutters.State == NSCellStateValue.On && datacutter != "")
							{
								if (h.IsNumeric(date) && mattype != "i" && mattype != "s")
								{

									if (ckAppendDate.State == NSCellStateValue.On)
										date = date + txtDateAppend.StringValue;

									// When the class number already has a period, the cutter is
									// appended as returned. Otherwise a leading period is forced.
									// For example, "QA76" with cutter "B45" and date "2001" gives
									// "QA76$b.B45 2001", while "QA76.73" gives "QA76.73$bB45
									// 2001".
									if (class_number.IndexOf(".") > -1)
										class_number = class_number + "$" + cSubfield + datacutter + " " + date;
									else
										class_number = class_number + "$" + cSubfield + "." + datacutter.TrimStart(".".ToCharArray()) + " " + date;
								}
								else
								{
									if (class_number.IndexOf(".") > -1)
										class_number = class_number + "$" + cSubfield + datacutter;
									else
										class_number = class_number + "$" + cSubfield + "." + datacutter.TrimStart(".".ToCharArray());
								}
								class_number = class_number.Trim();
							}

							//Insert FAST if needed...
							if (FAST.Trim().Length > 0)
							{
								// FAST fields are merged before the record is rewritten, so the
								// call-number insertion below sees them in tag order.
								rec = AddFASTSubjects(rec, FAST);
							}

							foreach (string n in rec)
							{
								// Lines of three characters or fewer, and lines such as =LDR whose
								// tag is not numeric, pass through unchanged.
								if (n.Length > 3)
								{
									if (h.IsNumeric(n.Substring(1,3)))
									{
										// The call number goes before the first line whose tag is
										// at or above nclassStart. Setting nclassStart to 99999
										// afterwards stops a second insertion within the same
										// record. For example, with tag 50 and lines =020, =035,
										// =100, the line "=050  \\$aQA76..." lands before =100.
										if (Convert.ToInt32(n.Substring(1,3)) >= nclassStart)
										{
											string nclass = nclassStart.ToString().PadLeft(3,'0');
											data = data + "=" + nclass + "  " + txtCallNumberIndicators.StringValue + "$" + txtCallNumberSubfield.StringValue + class_number + Environment.NewLine;
											data = data + n + Environment.NewLine;
											nclassStart = 99999;
											inserted++;
										}
										else
										{
											data = data + n + Environment.NewLine;
										}

									}
									else
									{
										data = data + n + Environment.NewLine;
									}
								}
								else
								{
									data = data + n + Environment.NewLine;
								}
							}

							sw.WriteLine(data);

							data = "";
							// Restores the starting tag so the next record can receive its own
							// insertion.
							nclassStart = nstart;
						}
						else
						{
							// Because rec's last element is empty, the joined text ends with a
							// line break, and WriteLine leaves a blank line after the unchanged
							// record.
							data = String.Join(Environment.NewLine, rec);
							sw.WriteLine(data);
							
							data = "";
							nclassStart = nstart;
						}
						processed++;
						lbStatus.StringValue = "Records Processed: " + processed.ToString();
						// Lets the UI repaint the status label during this long loop on the main
						// thread.
						h.DoEvents ();
					}
				}

				
				
				// Non-blank lines build up the current record; blank lines only trigger processing
				// above.
				if (line.Trim().Length > 0)
				{
					data = data + line + "\n";
				}
			}

			sr.Close();
			sw.Close();

			lbStatus.StringValue = "Finished Processing...wrapping up services.";
			
			//do some cleanup
			if (inserted > 0 && outFile.Length > 0)
			{
				// Editor mode hands the original and the new temp file back to the editor with the
				// insert count, so the change can be undone there.
				if ((object)MarcEditor_Window != null)
				{
					h.SetSpecialUndo(MarcEditor_Window, inserted, filenames, outFile);
				}
				else if (bconvert2MARC == true)
				{
					mengine60.mengine60 objM = h.CreateMARCEngine();
					int nType = 0;
					string tempfile = h.GenerateTempFile();
					// ReadMnemonic compiles the mnemonic output into a temp file, which then
					// replaces outFile.
					if (objM.ReadMnemonic(ref outFile, ref tempfile, out nType) > 0)
					{

						try
						{
							System.IO.File.Delete(outFile);
							System.IO.File.Move(tempfile, outFile);
						}
						catch
						{
							h.MessageBox(this, "Unable to recompile data back to MARC.  Examine the source files to determine if there are problems.", "MARC Processing Error");
							return;
						}
					}
				}
			}
			else
			{
				//we need to delete the output file if there are no call numbers generated.
				if (System.IO.File.Exists(outFile))
				{
					try
					{
						System.IO.File.Delete(outFile);
					}
					catch{}
				}
			}

			h.MessageBox (this, "Call numbers found and inserted: " + inserted.ToString(), "Classify Process: Complete");
			Close ();
		}
		
		/// <summary>
		/// Merges tab-separated FAST field lines into the record in tag order. Pending FAST lines
		/// are emitted just before the first record line whose tag is greater than that of the next
		/// pending FAST line. For example, with FAST 650 and 651 pending, an existing =650 stays
		/// first, and both FAST lines go before =700.
		/// </summary>
		private string[] AddFASTSubjects(string[] lines, string fast_subjects)
		{
			helpers h = new helpers ();

			// The trailing tab that GetClassification leaves after each FAST line is trimmed so
			// the split yields no empty entry.
			string[] s = fast_subjects.TrimEnd("\t".ToCharArray()).Split ("\t".ToCharArray());

			System.Collections.ArrayList fasts = new System.Collections.ArrayList ();
			fasts.AddRange (s);;
			System.Collections.ArrayList b = new System.Collections.ArrayList ();

			foreach (string l in lines)
			{
				if (l.Trim().Length > 0)
				{
					if (h.IsNumeric (l.Substring (1, 3)))
					{
						if (fasts.Count > 0)
						{
							if (Convert.ToInt32 (l.Substring (1, 3)) > Convert.ToInt32 (fasts[0].ToString().Substring(1,3)))
							{
								int n = Convert.ToInt32 (fasts[0].ToString().Substring(1,3));
								int test = Convert.ToInt32 (l.Substring(1,3));
								
								while (fasts.Count > 0 && n < test)
								{
								
									b.Add (fasts[0].ToString());
									fasts.RemoveAt (0);
									
									if (fasts.Count > 0)
									{
										n = Convert.ToInt32(fasts[0].ToString().Substring(1,3));
									}
									else
									{
										// 9999 exceeds every three-digit tag, so the loop ends
										// once the pending FAST lines run out.
										n = 9999;
									}
								}

								b.Add (l);
							}
							else
							{
								b.Add (l);
							}
						}
						else
						{
							b.Add (l);
						}
					}
					else
					{
						b.Add (l);
					}
				}
				else
				{
					// Blank lines are kept as empty strings so the record's block separator
					// survives.
					b.Add ("");
				}	
			}

			string[] arrNewlines = new string[b.Count];
			b.CopyTo (arrNewlines);
			return arrNewlines;

		}

		/// <summary>
		/// Returns the character at leader position 07 (bibliographic level, such as "s" for serial
		/// or "i" for integrating resource). The mnemonic prefix "=LDR  " is six characters, so
		/// this is line position 13. Records with no leader line or a short one give "".
		/// </summary>
		private string GetMatType(string[] rec)
		{
			try
			{
				foreach(string line in rec )
				{
					if (line.ToLower().StartsWith("=ldr") || line.ToLower().StartsWith("=000"))
						return line.Substring(6).Substring(7,1);
				}
			}
			catch {}
			return "";
		}

		/// <summary>
		/// Returns the first non-empty classification found for one record, or "" if the record
		/// contains a filtered tag. It also returns the record's date, a cutter computed from the
		/// title, and tab-separated FAST field lines.
		/// </summary>
		private string GetClassification(string[] lines, string[] cnums, string oclc, string isbn, string issn, string lccn, string upc, string s776w, oclc_api.oclc_api_classify objClassify, oclc_api.oclc_api_classify.Class_Type ctype, bool useZ, bool bFAST, bool bFastAlways, out string date, out string cuttering, out string fast_subjects)
		{
			helpers h = new helpers ();
			date = "";
			cuttering = "";

			//build local variables...
			string class_number = "";
			string title = "";
			
			string isbn_z = "";
			string issn_z = "";
			string oclc_z = "";
			string lccn_z = "";
			string other_s776 = "";
		
			bool with650 = false;
			bool with651 = false;
			fast_subjects = "";

			bool bSummary = true;
			if (bFAST)
			{
				// FAST lookups request summary=false; otherwise summary=true, and bSummary is
				// passed along to DoSearch.
				CONST_URL = CONST_URL.Replace("{summary}", "false");
				bSummary = false;
			}
			else
			{
				CONST_URL = CONST_URL.Replace("{summary}", "true");
				bSummary = true;
			}
				

			foreach(string line in lines)
			{
				if (cnums != null)
				{
					//strings to ignore.
					foreach(string cnum in cnums)
					{
						// A record already holding a filtered tag, e.g. "=050", is skipped
						// entirely.
						if (line.StartsWith("=" + cnum))
							return "";
					}
				}
				//Build the metadata that we need here...

				if (line.StartsWith("=001"))
				{
					//Need to determine if there are multiple OCLC
					if (line.IndexOf("ocn") > -1 || line.IndexOf ("ocm") > -1 || line.IndexOf("oca") > -1 || line.IndexOf("oc") > -1)
						oclc = oclc + line.Substring(6).Replace("ocm","").Replace("oca","").Replace("\\","").Replace("oc", "") + ";";

				}
				else if (line.StartsWith("=008"))
				{
					// "=008  " is six characters, so positions 13–16 are 008/07–10, Date1.
					date = line.Substring(13, 4);
				}
				else if (line.StartsWith("=260"))
				{
					if (date == "")
					{
						// 260 or 264 $c is used only when no 008 date was found. The last four
						// characters are kept, so "$c2001." becomes "c2001" after trimming and
						// then "2001".
						date = GetNumber(line, "c");
						if (date.Length > 4)
						{
							date = date.Substring(date.Length-4, 4);
						}
					}
				}
				else if (line.StartsWith("=264"))
				{
					if (date == "")
					{
						date = GetNumber(line, "c");
						if (date.Length > 4)
						{
							date = date.Substring(date.Length-4, 4);
						}
					}
				}
				else if (line.StartsWith("=035  \\\\$a(OCoLC)"))
					oclc = oclc + line.Substring(17) + ";";
				else if (line.StartsWith("=020"))
				{
					isbn = isbn + GetNumber(line, "a") + ";";
					isbn_z = isbn_z + GetNumber(line, "z") + ";";
				}
				else if (line.StartsWith ("=022"))
				{
					issn = issn + GetNumber(line, "a") + ";";
					issn_z = issn_z + GetNumber(line, "z") + ";";
				}
				else if (line.StartsWith ("=010"))
				{
					lccn = lccn + GetNumber(line, "a");
					lccn_z = lccn_z + GetNumber(line, "z");
				}
				else if (line.StartsWith ("=024"))
				{
					upc = upc + GetNumber(line, "a");
				}
				else if (line.StartsWith ("=100"))
				{
					// 1XX $a replaces any title found so far, while 245, 240 and 243 are used only
					// when no title has been set yet. The title feeds the cutter calculation.
					title = GetString(line, "a");
				}
				else if (line.StartsWith ("=110"))
				{
					title = GetString(line, "a");
				}
				else if (line.StartsWith ("=130"))
				{
					title = GetString(line, "a");
				}
				else if (title == "" && line.StartsWith ("=245"))
				{
					title = GetString(line, "a");
				}
				else if (title == "" && line.StartsWith("=240"))
				{
					title = GetString(line, "a");
				}
				else if (title == "" && line.StartsWith("=243"))
				{
					title = GetString(line, "a");
				}
				else if (line.StartsWith ("=650"))
				{
					// These flags let the "no subject" FAST mode skip adding 650 or 651 fields to
					// a record that already has them.
					with650 = true;
				}
				else if (line.StartsWith("=651"))
				{
					with651 = true;
				}
				else if (line.StartsWith ("=776"))
				{
					// Need to extract OCLC or LCCN or ISSN or ISBN numbers.
					string[] sz = line.Split ("$".ToCharArray());

					foreach (string m in sz)
					{
						// In 776 fields, $w and $x numbers are sorted by source markers such as
						// "(OCoLC)", "DLC", "ISBN" or "ISSN" into the main lists. For example,
						// "w(OCoLC)12345" adds "12345" to oclc. $z numbers go only to the _z lists
						// searched when useZ is on.
						if (m.StartsWith("w"))
						{
							if (m.ToLower().IndexOf("oclc") > -1)
								oclc = oclc + GetNumber(m, "w") + ";";
							else if (m.ToLower().IndexOf("ocolc") > -1)
								oclc = oclc + GetNumber(m, "w") + ";";
							else if (m.ToLower().IndexOf("dlc") > -1)
								lccn = lccn + GetNumber(m, "w") + ";";
							else if (m.ToLower().IndexOf("isbn") > -1)
								isbn = isbn + GetNumber(m, "w") + ";";
							else if (m.ToLower().IndexOf("issn") > -1)
								issn = issn + GetNumber(m, "w") + ";";
							else
								other_s776 = other_s776 + GetNumber(m, "w") + ";";
						}
						else if (m.StartsWith ("x"))
						{
							if (m.ToLower().IndexOf("oclc") > -1)
								oclc = oclc + GetNumber(m, "x") + ";";
							else if (m.ToLower().IndexOf("ocolc") > -1)
								oclc = oclc + GetNumber(m, "x") + ";";
							else if (m.ToLower().IndexOf("dlc") > -1)
								lccn = lccn + GetNumber(m, "x") + ";";
							else if (m.ToLower().IndexOf("isbn") > -1)
								isbn = isbn + GetNumber(m, "x") + ";";
							else if (m.ToLower().IndexOf("issn") > -1)
								issn = issn + GetNumber(m, "x") + ";";
							else
								other_s776 = other_s776 + GetNumber(m, "x") + ";";
						}
						else if (m.StartsWith("z"))
						{
							if (m.ToLower().IndexOf("oclc") > -1)
								oclc_z = oclc_z + GetNumber(m, "z") + ";";
							else if (m.ToLower().IndexOf("ocolc") > -1)
								oclc_z = oclc_z + GetNumber(m, "z") + ";";
							else if (m.ToLower().IndexOf("dlc") > -1)
								lccn_z = lccn_z + GetNumber(m, "z") + ";";
							else if (m.ToLower().IndexOf("isbn") > -1)
								isbn_z = isbn_z + GetNumber(m, "z") + ";";
							else if (m.ToLower().IndexOf("issn") > -1)
								issn_z = issn_z + GetNumber(m, "z") + ";";
							else
								other_s776 = other_s776 + GetNumber(m, "z") + ";";
						}
					}
				}
			}

			//clean out any double ;; and spaces
			oclc = oclc.Trim("; ".ToCharArray());
			upc = upc.Trim("; ".ToCharArray());
			lccn = lccn.Trim("; ".ToCharArray());
			isbn = isbn.Trim ("; ".ToCharArray ());
			issn = issn.Trim ("; ".ToCharArray ());
			isbn_z = isbn_z.Trim("; ".ToCharArray());
			issn_z = issn_z.Trim ("; ".ToCharArray ());
			lccn_z = lccn_z.Trim("; ".ToCharArray());
			oclc_z = oclc_z.Trim ("; ".ToCharArray ());
			// The leftover 776 numbers are combined with the OCLC, ISBN and ISSN strings, so those
			// identifiers get another try as standard numbers.
			other_s776 = other_s776 + oclc + isbn + issn;
			other_s776 = other_s776.Trim("; ".ToCharArray());

			string[] limiter = null;

			// Searches run in this order: OCLC, UPC, LCCN, ISBN, ISSN, other 776 numbers, then the
			// $z lists. Each list stops at its first non-empty result, and later lists run only
			// while class_number is still empty.
			if (oclc != "")
			{
				foreach(string o in oclc.Split (";".ToCharArray ()))
				{
					if (o.Trim ().Length > 0)
					{
						class_number = objClassify.DoSearch (CONST_URL.Replace ("{type}", "oclc").Replace ("{number}", o), ctype, bSummary, out limiter);

						if (class_number.Trim ().Length > 0)
							break;
					}
				}
			}

			if (class_number == "" && upc != "")
			{
				// The 024 $a values are concatenated without separators and sent as a single
				// stdnbr query.
				class_number = objClassify.DoSearch (CONST_URL.Replace ("{type}", "stdnbr").Replace ("{number}", upc), ctype, bSummary, out limiter);
			}

			if (class_number == "" && lccn != "")
			{
				foreach(string l in lccn.Split (";".ToCharArray()))
				{
					if (l.Trim().Length > 0)
					{
						class_number = objClassify.DoSearch (CONST_URL.Replace ("{type}", "lccn").Replace ("{number}", l), ctype, bSummary, out limiter);
						if (class_number.Trim().Length > 0)
							break;
					}
				}
			}

			if (class_number == "" && isbn != "")
			{
				foreach(string i in isbn.Split (";".ToCharArray()))
				{
					if (i.Trim().Length > 0)
					{
						class_number = objClassify.DoSearch (CONST_URL.Replace ("{type}", "isbn").Replace ("{number}", i), ctype, bSummary, out limiter);
						if (class_number.Trim().Length > 0)
							break;
					}
				}
			}

			if (class_number == "" && issn != "")
			{
				foreach(string i in issn.Split (";".ToCharArray()))
				{
					if (i.Trim().Length > 0)
					{
						class_number = objClassify.DoSearch (CONST_URL.Replace ("{type}", "issn").Replace ("{number}", i), ctype, bSummary, out limiter);
						if (class_number.Trim().Length > 0)
							break;
					}
				}
			}

			if (class_number == "" && other_s776 != "")
			{
				foreach (string s in other_s776.Split (";".ToCharArray()))
				{
					if (s.Trim().Length > 0)
					{
						class_number = objClassify.DoSearch (CONST_URL.Replace ("{type}", "stdnbr").Replace ("{number}", s), ctype, bSummary, out limiter);
						if (class_number.Trim().Length > 0)
							break;
					}
				}
			}

			if (useZ)
			{

				if (class_number == "" && oclc_z != "")
				{
					foreach (string o in oclc_z.Split (";".ToCharArray ()))
					{
						if (o.Trim().Length > 0)
						{
							class_number = objClassify.DoSearch (CONST_URL.Replace ("{type}", "oclc").Replace ("{number}", o), ctype, bSummary, out limiter);
							if (class_number.Trim().Length > 0)
								break;
						}
					}
				}

				if (class_number == "" && lccn_z != "")
				{
					foreach (string l in lccn_z.Split (";".ToCharArray()))
					{
						if (l.Trim().Length > 0)
						{
							class_number = objClassify.DoSearch (CONST_URL.Replace ("{type}", "lccn").Replace ("{number}", l), ctype, bSummary, out limiter);
							if (class_number.Trim().Length > 0)
								break;
						}
					}

				}

				if (class_number == "" && isbn_z != "")
				{
					foreach (string i in isbn_z.Split (";".ToCharArray()))
					{
						if (i.Trim().Length > 0)
						{
							class_number = objClassify.DoSearch (CONST_URL.Replace ("{type}", "isbn").Replace ("{number}", i), ctype, bSummary, out limiter);
							if (class_number.Trim().Length > 0)
								break;
						}
					}
				}

				if (class_number == "" && issn_z != "")
				{
					foreach (string i in issn_z.Split (";".ToCharArray()))
					{
						if (i.Trim().Length > 0)
						{
							class_number = objClassify.DoSearch (CONST_URL.Replace ("{type}", "issn").Replace ("{number}", i), ctype, bSummary, out limiter);
							if (class_number.Trim().Length > 0)
								break;
						}
					}
				}
			}

			if (title !="")
			{
				meedit60.meedit60 objMEdit = h.CreateMEditObject (null);
				cuttering = objMEdit.cutter (title);
			}

			// limiter stays null when no search ran; otherwise it holds the FAST identifiers
			// returned by the last search that was made.
			if ((object)limiter == null)
			{
				fast_subjects = "";
			}
			else
			{
				string qdest = "";
				string postURL = "http://id.worldcat.org/fast/{id}/marc21.xml";
				oclc_api.oclc_api_fast f = new oclc_api.oclc_api_fast ();
				f.SetProxy = null;

				foreach (string s in limiter)
				{
					string fastdata = f.GetFastRecord (postURL.Replace ("{id}", s));

					if (fastdata.Trim ().Length > 0)
					{
						System.Xml.XmlDocument d = new System.Xml.XmlDocument ();
						// With no resolver, LoadXml fetches no external DTDs or entities.
						d.XmlResolver = null;
						d.LoadXml (fastdata);

						System.Xml.XmlNamespaceManager nm = new System.Xml.XmlNamespaceManager (d.NameTable);
						nm.AddNamespace ("mx", "http://www.loc.gov/MARC21/slim");

						// Each FAST 150 heading becomes a 650 second-indicator-7 field. For
						// example, subfield a "Cats" with id 12345 gives "=650
						// \7$aCats$0(OCoLC)12345$2fast" followed by a tab.
						if (bFastAlways || (!(bFastAlways) && !(with650)))
						{

							System.Xml.XmlNodeList n = d.SelectNodes ("/mx:record/mx:datafield[@tag='150']/mx:subfield", nm);
							try
							{
								string source = "";
								if (n != null && n.Count > 0)
								{
									foreach(System.Xml.XmlNode g in n)
									{
										source = source + '$' + g.Attributes["code"].InnerText + g.InnerText;
									}

									qdest = qdest + "=650  \\7" + source + "$0(OCoLC)" + s + "$2fast" + '\t';
								}
							}
							catch {}
						}

						// The same rule applies to 151 geographic headings, which become 651
						// fields; they are added when bFastAlways is set or the record has no 651.
						if (bFastAlways || (!(bFastAlways) && !(with651)))
						{
								
							System.Xml.XmlNodeList f150 = d.SelectNodes ("/mx:record/mx:datafield[@tag='151']/mx:subfield", nm);
							try
							{
								string source = "";
								if (f150 != null && f150.Count > 0)
								{
									foreach (System.Xml.XmlNode g in f150)
									{
										source = source + '$' + g.Attributes["code"].InnerText + g.InnerText;
									}

									qdest = qdest + "=651  \\7" + source + "$0(OCoLC)" + s + "$2fast" + '\t';
								}
							}
							catch {}
						}
					}
				}
				fast_subjects = qdest;
			}
			return class_number;
		}

		/// <summary>
		/// Returns the first $-delimited piece that starts with the subfield code, without that
		/// code. Everything from the first "(" to the last ")" is removed, and edge punctuation is
		/// trimmed. For example, "$a0123456789 (pbk.) :" gives "0123456789". The result is "" when
		/// the subfield is absent.
		/// </summary>
		private string GetNumber(string n, string sub)
		{
			string[] sz = n.Split ("$".ToCharArray());
			string sNumber = "";

			foreach (string m in sz)
			{
				if (m.StartsWith (sub))
				{
					sNumber = m.Substring (1);
					sNumber = System.Text.RegularExpressions.Regex.Replace (sNumber, "\\(.*\\)", "");
					sNumber = sNumber.Trim ("[].:_;,\t\n\r ".ToCharArray ());
					break;
				}
			}

			return sNumber;
		}

		/// <summary>
		/// Like GetNumber, but only whitespace is trimmed, so parentheses and punctuation in titles
		/// are kept.
		/// </summary>
		private string GetString(string n, string sub)
		{
			string[] sz = n.Split ("$".ToCharArray());
			string sNumber = "";

			foreach (string m in sz)
			{
				if (m.StartsWith (sub))
				{
					sNumber = m.Substring (1);
					sNumber = sNumber.Trim ();
					break;
				}
			}

			return sNumber;
		}
		void CmdClose_Activated (object sender, EventArgs e)
		{
			Close ();
		}

		/// <summary>
		/// The serial and integrating-resource omit boxes are usable only while the date-exceptions
		/// box is checked.
		/// </summary>
		void CkDateExceptions_Activated (object sender, EventArgs e)
		{
			bool check = false;

			if (ckDateExceptions.State == NSCellStateValue.On)
				check = true;

			ckOmitforSerials.Enabled = check;
			ckOmitforIntegResources.Enabled = check;
		}	
	}
}
