/*
 * Reads and writes the editor's MARC mnemonic text. It counts records and splits large files into
 * pages, detects line endings and XML flavours, marks right-to-left runs, and drives Save and Save
 * As. RecordCount fills File_Positions with page boundaries, and CheckChanges stores each edited
 * page in a temp file keyed by page number in Page_Table. Consolidate_TempFiles then stitches
 * those temp files and the untouched line ranges of the source back into one file. The shared
 * flags txt_change, manual_change, gTempSpecial, gModFile and array_Extract decide which save path
 * runs, and every save path resets them afterwards.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace Mac_MarcEdit {
	public partial class frmMarcEditorController : AppKit.NSWindowController, Interfaces.IHost {
		/// <summary>
		/// Returns the number of records for a file path, or the number of lines for in-memory
		/// text. A null source returns 0. A record is counted when a line starts with "=LDR" or
		/// "=000" and the previous line is blank. While counting, the method records page ranges in
		/// File_Positions, each holding up to lpages records. With lpages = 100, the first blank
		/// line after record 100 starts closes page one. An lpages of 0 makes the modulo throw
		/// DivideByZeroException as soon as a blank line follows a record start.
		/// </summary>
		internal long RecordCount(string source, bool isFileName, long lpages, Encoding read_encoding) {
			helpers cf = new helpers();
			if (source != null) {
				string newLine = "";

				string s = "";
				long i = 0;
				long J = 0;
				long j = 0;
				string strLine = source;
				// Both tables are emptied before any counting, so earlier page ranges and page
				// temp-file entries no longer apply once a recount starts.
				File_Positions.Clear();
				Page_Table.Clear();

				if (isFileName == true) {
					string sEnhance = "";
					cxmlini.GetSettings(cf.XMLPath(),"settings","marceditor_enhanced_loading","1",ref(sEnhance));
					DetermineNewLine(source, out newLine);
                    int recordcount = 0;

					Page_Positions p = new Page_Positions(-1, -1);
					sEnhance = "1";
					if (sEnhance == "1") {
                        int counter = -1;
						// Lines are decoded as code page 1252, and counter is a zero-based line
						// index. The positions stored in this branch are therefore line numbers,
						// which is what GetLines expects when Consolidate_TempFiles reads them
						// back.
						foreach (string line in File.ReadLines(source, System.Text.Encoding.GetEncoding(1252))) {
                            counter++;
                            strLine = line;
                            // A blank line closes the open page only when the record count is an
                            // exact multiple of lpages. Blank lines between records inside a page
                            // are otherwise ignored.
                            if (strLine.Trim().Length == 0 && p.start_position > -1)
                            {
                                if (i % lpages == 0)
                                {
                                    p.end_position = counter;
                                    File_Positions.Add(p);
                                    p = new Page_Positions(-1, -1);
                                }
                            }
                            else if (strLine.Trim().Length != 0 || p.start_position != -1)
                            {
                                // The length guard keeps Substring from throwing on lines shorter
                                // than four characters.
                                if (strLine.Length >= 4 && ((strLine.Substring(0, 4) == "=LDR") || (strLine.Substring(0, 4) == "=000")))
                                {

                                    // s holds the previous line and starts empty, so a header on
                                    // the very first line of the file still counts as a record. A
                                    // header-like line inside a record, which has a non-blank
                                    // predecessor, does not count.
                                    if (s.Trim().Length == 0)
                                    {
                                        recordcount++;
                                        if (p.start_position == -1) { p.start_position = counter; }
                                        i++;
                                    }
                                }
                            }
                            s = strLine;

						}

                        // Closes the last, partially filled page at the final line index. For an
                        // empty file counter stays -1, no page was started, and nothing is added.
                        if (p.start_position > -1)
                        {
                            p.end_position = counter;
                            File_Positions.Add(p);
                            p = new Page_Positions(-1, -1);
                        }
					} else {
						// Memory-mapped variant that stores character offsets instead of line
						// numbers. J is taken before each ReadLine and marks where the line
						// starts, and j is taken after and marks where the next line starts.
						MemoryMappedFile mappedFile = MemoryMappedFile.CreateFromFile(source, FileMode.Open, Path.GetFileNameWithoutExtension(source));
						Stream fsa = mappedFile.CreateViewStream(0, 0, MemoryMappedFileAccess.Read);
						StreamReader f = new StreamReader(fsa, System.Text.Encoding.GetEncoding(1252));

						while (f.Peek() > -1) {
							J = GetCharpos(f);
							strLine = f.ReadLine();

							j = GetCharpos(f);

							if (strLine.Trim().Length == 0 && p.start_position > -1) {
								if (i % lpages == 0) {
									p.end_position = j;
									File_Positions.Add(p);
									p = new Page_Positions(-1,-1);
								} else if (f.Peek() == -1 && p.start_position > -1) {
									p.end_position = j;
									File_Positions.Add(p);
									p = new Page_Positions(-1,-1);
								}
							} else if (strLine.Trim().Length > 0 && f.Peek() == -1 && p.start_position > -1) {
								p.end_position = j;
								File_Positions.Add(p);
								p = new Page_Positions(-1,-1);
							} else if (strLine.Trim().Length != 0 || p.start_position != -1) {
								if (strLine.Length >= 4) {
									if (strLine.Substring(0, 4) == "=LDR" || strLine.Substring(0, 4) == "=000") {
										if (s.Trim().Length == 0) {
											recordcount++;

											if (p.start_position == -1) {
												p.start_position = J;
											}

											i++; //increment the counter by one.
										}
									}
								}
							}
							s = strLine;
						}
						f.Close();
						fsa.Close();
						mappedFile.Dispose();
					}
					return i;
				} else {
					// For text, the result is the count of "\n" plus one, so "a\nb" gives 2 and an
					// empty string gives 1.
					return new Regex("\n", RegexOptions.Multiline).Matches(strLine).Count + 1;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Computes the reader's logical position by reading StreamReader's non-public charPos and
		/// charLen fields through reflection. The result is the base stream position minus the
		/// buffered characters plus the characters already consumed. For example, stream position
		/// 8192, charLen 4096 and charPos 100 give 4196. The offset equals a byte offset only for
		/// one-byte encodings such as code page 1252. If the runtime's StreamReader has no such
		/// fields, InvokeMember throws.
		/// </summary>
		private long GetCharpos(StreamReader s) {
			//use reflection and MS classes
			int charPos = (int)s.GetType().InvokeMember("charPos", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.Instance, null, s, null);
			int charLen = (int)s.GetType().InvokeMember("charLen", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.Instance, null, s, null);
			// Set current readpos
			return s.BaseStream.Position - charLen + charPos;
		}
		/// <summary>
		/// Inspects up to the first 8192 bytes and reports the line ending through offset. It
		/// returns that ending's length: 2 for CRLF, 1 for LF or CR, 0 when no line break is found.
		/// CRLF is tested first so that a CRLF file is not reported as LF-only. Bytes past the end
		/// of a short file stay zero and match neither pattern.
		/// </summary>
		private int DetermineNewLine(string source, out string offset)
		{
            FileStream fsSource = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);
			byte[] buffer = new byte[8192];
			fsSource.Read(buffer, 0, buffer.Length);
			fsSource.Close();

			if (IndexOf(buffer, new byte[] { 13, 10 }) > -1)
			{
				// A char added to a string concatenates, so this yields the two-character string
				// CR LF.
				offset = '\r' + '\n'.ToString();
				return 2;
			}
			else if (IndexOf(buffer, new byte[] { 10 }) > -1)
			{
				offset = '\n'.ToString();
				return 1;
			}
			else if (IndexOf(buffer, new byte[] { 13 }) > -1)
			{
				offset = '\r'.ToString();
				return 1;
			}
			else
			{
				offset = "";
				return 0;
			}
		}

		/// <summary>
		/// Naive byte-pattern search that returns the index of the first match, or -1. A pattern
		/// longer than the array returns -1 immediately.
		/// </summary>
		public static int IndexOf(byte[] arrayToSearchThrough, byte[] patternToFind)
		{
			if (patternToFind.Length > arrayToSearchThrough.Length)
				return -1;
			for (int i = 0; i < arrayToSearchThrough.Length - patternToFind.Length; i++)
			{
				bool found = true;
				for (int j = 0; j < patternToFind.Length; j++)
				{
					if (arrayToSearchThrough[i + j] != patternToFind[j])
					{
						found = false;
						break;
					}
				}
				if (found)
					return i;
			}
			return -1;
		}
		/// <summary>
		/// Classifies an XML file by the namespace URIs found in its first 2048 characters. The
		/// tests run in order MODS, MARC21 slim, Dublin Core, so a header mentioning both MODS and
		/// MARC21 is reported as mods3. For files shorter than the buffer, the unfilled '\0'
		/// characters are appended too, but they cannot match any URI.
		/// </summary>
		private helpers.XMLTYPES GetXMLTypes(string sfilename) {
			string sMARCXML = "";
			StringBuilder sb = new StringBuilder();
			char[] cBuffer = new char[2048];
			FileStream fs = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
			StreamReader SR = new StreamReader(fs, System.Text.Encoding.GetEncoding(1252));

			//I only need to read the first 2k of data...
			SR.ReadBlock(cBuffer, 0, cBuffer.Length);
			sMARCXML = sb.Append(cBuffer).ToString();
			SR.Close();
			fs.Close();

			if (sMARCXML.ToLower().IndexOf("http://www.loc.gov/mods/v3") > -1) {
				return helpers.XMLTYPES.mods3;
			} else if (sMARCXML.ToLower().IndexOf("http://www.loc.gov/marc21/slim") > -1) {
				return helpers.XMLTYPES.marc21xml;
			} else if (sMARCXML.ToLower().IndexOf("http://purl.org/dc") > -1) {
				return helpers.XMLTYPES.dc;
			} else {
				return helpers.XMLTYPES.none;
			}
		}

		/// <summary>
		/// Starts MyTimer when it exists. If Start throws, the timer is disposed and any further
		/// exception is swallowed, so this method never throws.
		/// </summary>
		internal void StartTimer() {
			try {
				if (MyTimer != null) {
					MyTimer.Start();
				}
			} catch {
				try {
					if (MyTimer != null) {
						MyTimer.Dispose();
					}
				} catch {}
			}
		}

		/// <summary>
		/// Mirror of StartTimer for stopping. The save handlers call it on entry so the timer does
		/// not fire while files are being rewritten.
		/// </summary>
		internal void StopTimer() {
			try {
				if (MyTimer != null) {
					MyTimer.Stop();
				}
			} catch {
				try {
					if (MyTimer != null) {
						MyTimer.Dispose();
					}
				} catch {}
			}
		}

		/// <summary>
		/// Walks the text by code point and raises right2left when a code point falls in one of the
		/// listed ranges. At the next '$', CR or LF, it inserts the mark character just before that
		/// delimiter, sets pbHasRight2Left and clears the flag. In "$a&lt;rtl&gt;$b", the mark
		/// lands between the RTL text and "$b", which closes that run. A lone surrogate makes
		/// ConvertToUtf32 throw ArgumentException.
		/// </summary>
		private string Right2Left(string toLoad) {
			//Looks for RTL characters - if an RTL is found, it adds an 
			//invisible directional mark to the record that ensures that
			//the character stream remains properly interpreted.
			char RLM = '\u200E';
			bool right2left = false;
			StringBuilder sb = new StringBuilder();
			int i = 0;

			while (i < (toLoad.Length)) {
				int cr = Char.ConvertToUtf32(toLoad, i);
				int detected = 0;

				// The outer bounds reject most code points with one comparison. The rest split
				// into a low block up to 2142, the single value 8207, and a high block from 64285.
				if (cr >= 1470 && cr <= 68479)
				{
					if (cr <= 2142)
					{
						if (cr == 1470)
						{
							detected = 1;
						}
						else if (cr == 1472)
						{
							detected = 1;
						}
						else if (cr == 1475)
						{
							detected = 1;
						}
						else if (cr == 1478)
						{
							detected = 1;
						}
						else if (1488 <= cr && cr <= 1514)
						{
							detected = 1;
						}
						else if (1520 <= cr && cr <= 1524)
						{
							detected = 1;
						}
						else if (cr == 1544)
						{
							detected = 1;
						}
						else if (cr == 1547)
						{
							detected = 1;
						}
						else if (cr == 1549)
						{
							detected = 1;
						}
						else if (cr == 1563)
						{
							detected = 1;
						}
						else if (1566 <= cr && cr <= 1610)
						{
							detected = 1;
						}
						else if (1645 <= cr && cr <= 1647)
						{
							detected = 1;
						}
						else if (1649 <= cr && cr <= 1749)
						{
							detected = 1;
						}
						else if (1765 <= cr && cr <= 1766)
						{
							detected = 1;
						}
						else if (1774 <= cr && cr <= 1775)
						{
							detected = 1;
						}
						else if (1786 <= cr && cr <= 1805)
						{
							detected = 1;
						}
						else if (cr == 1808)
						{
							detected = 1;
						}
						else if (1810 <= cr && cr <= 1839)
						{
							detected = 1;
						}
						else if (1869 <= cr && cr <= 1957)
						{
							detected = 1;
						}
						else if (cr == 1969)
						{
							detected = 1;
						}
						else if (1984 <= cr && cr <= 2026)
						{
							detected = 1;
						}
						else if (2036 <= cr && cr <= 2037)
						{
							detected = 1;
						}
						else if (cr == 2042)
						{
							detected = 1;
						}
						else if (2048 <= cr && cr <= 2069)
						{
							detected = 1;
						}
						else if (cr == 2074)
						{
							detected = 1;
						}
						else if (cr == 2084)
						{
							detected = 1;
						}
						else if (cr == 2088)
						{
							detected = 1;
						}
						else if (2096 <= cr && cr <= 2110)
						{
							detected = 1;
						}
						else if (2112 <= cr && cr <= 2136)
						{
							detected = 1;
						}
						else if (cr == 2142)
						{
							detected = 1;
						}
					}
					else if (cr == 8207)
					{
						detected = 1;
					}
					else if (cr >= 64285)
					{
						if (cr == 64285)
						{
							detected = 1;
						}
						else if (64287 <= cr && cr <= 64296)
						{
							detected = 1;
						}
						else if (64298 <= cr && cr <= 64310)
						{
							detected = 1;
						}
						else if (64312 <= cr && cr <= 64316)
						{
							detected = 1;
						}
						else if (cr == 64318)
						{
							detected = 1;
						}
						else if (64320 <= cr && cr <= 64321)
						{
							detected = 1;
						}
						else if (64323 <= cr && cr <= 64324)
						{
							detected = 1;
						}
						else if (64326 <= cr && cr <= 64449)
						{
							detected = 1;
						}
						else if (64467 <= cr && cr <= 64829)
						{
							detected = 1;
						}
						else if (64848 <= cr && cr <= 64911)
						{
							detected = 1;
						}
						else if (64914 <= cr && cr <= 64967)
						{
							detected = 1;
						}
						else if (65008 <= cr && cr <= 65020)
						{
							detected = 1;
						}
						else if (65136 <= cr && cr <= 65140)
						{
							detected = 1;
						}
						else if (65142 <= cr && cr <= 65276)
						{
							detected = 1;
						}
						else if (67584 <= cr && cr <= 67589)
						{
							detected = 1;
						}
						else if (cr == 67592)
						{
							detected = 1;
						}
						else if (67594 <= cr && cr <= 67637)
						{
							detected = 1;
						}
						else if (67639 <= cr && cr <= 67640)
						{
							detected = 1;
						}
						else if (cr == 67644)
						{
							detected = 1;
						}
						else if (67647 <= cr && cr <= 67669)
						{
							detected = 1;
						}
						else if (67671 <= cr && cr <= 67679)
						{
							detected = 1;
						}
						else if (67840 <= cr && cr <= 67867)
						{
							detected = 1;
						}
						else if (67872 <= cr && cr <= 67897)
						{
							detected = 1;
						}
						else if (cr == 67903)
						{
							detected = 1;
						}
						else if (cr == 68096)
						{
							detected = 1;
						}
						else if (68112 <= cr && cr <= 68115)
						{
							detected = 1;
						}
						else if (68117 <= cr && cr <= 68119)
						{
							detected = 1;
						}
						else if (68121 <= cr && cr <= 68147)
						{
							detected = 1;
						}
						else if (68160 <= cr && cr <= 68167)
						{
							detected = 1;
						}
						else if (68176 <= cr && cr <= 68184)
						{
							detected = 1;
						}
						else if (68192 <= cr && cr <= 68223)
						{
							detected = 1;
						}
						else if (68352 <= cr && cr <= 68405)
						{
							detected = 1;
						}
						else if (68416 <= cr && cr <= 68437)
						{
							detected = 1;
						}
						else if (68440 <= cr && cr <= 68466)
						{
							detected = 1;
						}
						else if (68472 <= cr && cr <= 68479)
						{
							detected = 1;
						}
					}
				}

				if (detected == 1) {
					right2left = true;
				}

				// The mark is emitted at most once per run, because right2left is reset after it
				// is inserted.
				if (toLoad[i] == '$' || toLoad[i] == '\r' || toLoad[i] == '\n') {
					if (right2left) {
						sb.Append(RLM);
						pbHasRight2Left = true;
						right2left = false;
					}
				}
				sb.Append(toLoad[i]);
				// Advances by two chars for a surrogate pair, so the next ConvertToUtf32 starts on
				// a code-point boundary.
				i += (Char.IsSurrogatePair(toLoad, i) ? 2 : 1);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Save command with three paths. The first covers a file that was never saved, meaning no
		/// name, or a ".tmp" name with no extraction pending; because &amp;&amp; binds tighter than
		/// ||, an empty Loaded_File enters this path whatever array_Extract holds. The second
		/// rebuilds the file when there are edits or paging state. The third re-saves an unchanged
		/// named file through SaveAsLogic. Early returns skip DeleteAutoBackup and StartTimer.
		/// </summary>
		public void MnuFileSave_Activated(object sender, EventArgs e)
		{
			helpers cf = new helpers();
			StopTimer();
			//If the file is loaded from the temp, then we know it hasn't been saved yet.
			if (Loaded_File.Length == 0 || Loaded_File.ToLower().EndsWith("tmp") && array_Extract == null)
			{
				if (!string.IsNullOrEmpty(previewed_mrc_file_name) && File.Exists(previewed_mrc_file_name))
				{
					// Offers to overwrite the previewed binary file. Declining falls through to
					// the Save As dialog instead.
					bool result = cf.MessageBox(this, "Are you sure you want to overwrite " + Path.GetFileName(previewed_mrc_file_name), "Save MARC File", true, true);
					if (result == true)
					{
						//Call MarcEngine
						string sMARC = cf.GenerateTempFile();
						// Writes the editor text to a temp mnemonic file, which the engine
						// compiles into previewed_mrc_file_name.
						SaveFile(sMARC, false, false);
                        
                        int outpt = 0;
                        string other_type = "";
                        // The UTF-8 setting takes precedence: outpt becomes 3 if it is "1",
                        // otherwise 2 if the MARC-8 setting is "1", else it stays 0. Note the
                        // switch passes 3 as the extra argument for outpt 2 and 2 for outpt 3;
                        // cases 0, 1 and default make the same call.
                        cxmlini.GetSettings(cf.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref other_type);
                        if (other_type == "1")
                        {
                            outpt = 3;
                        }
                        else
                        {
                            cxmlini.GetSettings(cf.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref other_type);
                            if (other_type == "1") outpt = 2;
                        }

                        mengine60.mengine60 mEngine = cf.CreateMARCEngine();
                        int i = 0;
						int error2 = 0;

                        DateTime start;
                        DateTime end;
                        TimeSpan span;
                        start = DateTime.Now;
                        switch (outpt)
                        {
                            case 0:
                                i = mEngine.ReadMnemonic(ref sMARC, ref previewed_mrc_file_name, out error2);
                                break;
                            case 1:
                                i = mEngine.ReadMnemonic(ref sMARC, ref previewed_mrc_file_name, out error2);
                                break;
                            case 2:
                                i = mEngine.ReadMnemonic(ref sMARC, ref previewed_mrc_file_name, out error2, 3);
                                break;
                            case 3:
                                i = mEngine.ReadMnemonic(ref sMARC, ref previewed_mrc_file_name, out error2, 2);
                                break;

                            default:
                                i = mEngine.ReadMnemonic(ref sMARC, ref previewed_mrc_file_name, out error2);
                                break;
                        }
						

						// On an engine error the temp mnemonic file is kept and the method returns
						// before the timer restarts.
						if (error2 > 0)
						{
							cf.MessageBox(this, "Error Number: " + error2.ToString(), "", false, false);
							return;
						}
						else
						{
                            try
                            {
                                if (File.Exists(sMARC))
                                {
                                    File.Delete(sMARC);
                                }

                            }
                            catch { }
                            end = DateTime.Now;
                            span = end.Subtract(start);
                            // Reports the record count the engine returned and the elapsed time to
                            // six decimal places.
                            lbStatus.StringValue = i.ToString() + " records processed in " + span.TotalSeconds.ToString("0.000000") + " seconds.";
						}
					}
					else
					{
						SaveAsLogic();
					}
				}
				else
				{
					SaveAsLogic();
				}
			}
			else if (txt_change == true || manual_change == true || gTempSpecial != "" || Page_Table.Count > 0)
			{
				if (Loaded_File.Length == 0)
				{
					SaveAsLogic();
				}
				else if (File_Positions.Count > 0)
				{
					if (txt_change == true || manual_change == true)
					{
						// Flushes the current page into its temp file first, so that
						// Consolidate_TempFiles picks up the latest edits.
						CheckChanges();
					}

					// RECORDS_PER_PAGE is a string, and a non-numeric value makes Convert.ToInt32
					// throw FormatException.
					string sl2p = clsGlobal.RECORDS_PER_PAGE;
					string source = this.Loaded_File;
					// When gModFile exists, it serves as the source text instead of Loaded_File
					// and is deleted once the consolidated file has been written.
					if (gModFile != "" && File.Exists(gModFile) == true)
					{
						source = gModFile;
					}
					Consolidate_TempFiles(source, Loaded_File, System.Convert.ToInt32(sl2p), false);
					if (gModFile != "" && File.Exists(gModFile) == true)
					{
						File.Delete(gModFile);
						gModFile = "";
					}
					// Resets all page counters and their pback_ copies, because the page temp
					// files have now been merged.
					Page_Table.Clear();
					gTempSpecial = "";
					this.MaxPage = 0;
					this.TotalRecords = 0;
					this.CurrentPage = 0;
					pback_totalrecords = 0;
					pback_maxpage = 0;
					pback_currentpage = 0;
					this.txt_change = false;
					this.manual_change = false;
					if (array_Extract != null)
					{
						// After an extracted subset is saved, its records are written back into
						// array_DestFile and the editor window closes.
						SaveExtracted(Loaded_File, array_DestFile);
						this.txt_change = false;
						this.manual_change = false;
						this.gTempSpecial = "";
						Page_Table.Clear();
						cf.MessageBox(this, "Extracted data saved back to: " + array_DestFile, "File Saved", false, false);
						this.Close();
						return;
					}
					else
					{
						// Reloads the saved file so that paging and positions are rebuilt from the
						// new contents.
						LoadFile(Loaded_File, true, true, false);
						this.txt_change = false;
					}
				}
				else
				{
					if (array_Extract != null)
					{
						// With no paging, the editor text is written straight to Loaded_File, then
						// merged back into the extraction source.
						SaveFile(Loaded_File);
						SaveExtracted(Loaded_File, array_DestFile);
						this.txt_change = false;
						this.manual_change = false;
						this.gTempSpecial = "";
						Page_Table.Clear();
						pback_totalrecords = 0;
						pback_maxpage = 0;
						pback_currentpage = 0;
						cf.MessageBox(this, "Extracted data saved back to: " + array_DestFile, "File Saved", false, false);
						this.txt_change = false;
						this.Close();
						return;
					}
					else
					{
						SaveFile(Loaded_File);
						this.gTempSpecial = "";
					}
				}
			}
			else if (Loaded_File != "")
			{
				this.SaveAsLogic(Loaded_File);
			}

			this.txt_change = false;
			this.manual_change = false;
			this.DeleteAutoBackup();
			this.StartTimer();
		}

		/// <summary>
		/// Persists the visible editor text to the temp file for CurrentPage, creating and
		/// registering a temp file when the page has none. In a paged file either edit flag
		/// triggers the save. For an unpaged file it first registers one page starting at 0 plus a
		/// "0" entry, and then only txt_change triggers the save.
		/// </summary>
		private void CheckChanges()
		{
			helpers cf = new helpers();
			cf.LogString(logfilehandler, "-99", "", "", "CheckChanges Run");
			if (this.File_Positions.Count > 0)
			{
				//In this case, process the change to a page
				if (this.txt_change == true || this.manual_change == true)
				{
					//Check if the page already exists
					if (Page_Table[CurrentPage.ToString()] != null)
					{
						this.SavePageFile(((string)Page_Table[this.CurrentPage.ToString()]));
					}
					else
					{
						//Add an entry for the page
						string sTemp = cf.GenerateTempFile();
						SavePageFile(sTemp);
						Page_Table[CurrentPage.ToString()] = sTemp;
					}
				}
			}
			else
			{
				//The page hasn't been set, perhaps...
				File_Positions.Add(new Page_Positions(0,-1));
				if (Page_Table.ContainsKey("0") == false)
				{
					Page_Table.Add("0", null);
				}

				if (this.txt_change == true)
				{
					//In this case, process the change to a page
                    if (Page_Table[this.CurrentPage.ToString()] != null)
                    {
                        this.SavePageFile(((string)Page_Table[this.CurrentPage.ToString()]));
                    }
                    else
                    {
                        //Add an entry for the page
                        string sTemp = cf.GenerateTempFile();
                        SavePageFile(sTemp);
                        Page_Table[CurrentPage.ToString()] = sTemp;
                    }
				}
			}
		}

		/// <summary>
		/// Produces sfilename from ssource plus the edited page temp files. When the legacy paging
		/// setting is "1", the work goes to Consolidate_TempFiles_Legacy instead. With no edited
		/// pages, it only normalizes ssource into sfilename, and only when the two names differ.
		/// AutoSave keeps the page temp files and Page_Table so editing can continue.
		/// </summary>
		private void Consolidate_TempFiles(string ssource, string sfilename, int recs_per_page, bool AutoSave = false) {
			helpers cf = new helpers();
			string resp = "";

			cxmlini.GetSettings(cf.XMLPath(), "settings", "enable_legacy_paging", "0", ref resp);

			if (resp == "1") {
				Consolidate_TempFiles_Legacy(ssource, sfilename, recs_per_page);
				return;
			}

			byte[] sNewLine = Encoding.GetEncoding(1252).GetBytes(Environment.NewLine);
			byte[] bFileData;

			if (Page_Table.Count > 0) {
				string temp_file = cf.GenerateTempFile();
				int l = 0;
				int lineend = 0;
				int linestart = -1;
				bool write_data = false;

				// Output is built in a temp file and moved over sfilename only after the source
				// reader is closed, so ssource and sfilename may name the same file.
				FileStream FS = new FileStream(ssource, FileMode.Open, FileAccess.Read);
				FileStream FSO = new FileStream(temp_file, FileMode.Create, FileAccess.ReadWrite);
				int max_filepos = File_Positions.Count - 1;
				int count = -1;
				// count is the index of the last line read from SR, shared across GetLines calls.
				// Starting at -1 makes the first line read index 0, which matches RecordCount's
				// zero-based positions.
				StreamReader SR = new StreamReader(FS, pEncoding, false);

				for (int j = 0; j < File_Positions.Count; j++) {
					Page_Positions p = (Page_Positions)File_Positions[j]; 
					//Get the start and endpoints
					if (linestart == -1) {
						linestart = (int)p.start_position;
					} 

					if (Page_Table[(j + 1).ToString()] == null && j != max_filepos)
					{
						lineend = (int)p.end_position;
						if ((lineend - linestart) >= 50000000)
						{
							write_data = true;
						}
					}
					else if (j == max_filepos) {
						lineend = (int)p.end_position;
						write_data = true;
					}
                    lineend = (int)p.end_position;
                    write_data = true;
					// An edited page is taken whole from its temp file, and its source lines are
					// left unread here. The next GetLines call reads past and discards them,
					// because it keeps only lines from its own start onward.
					if (Page_Table[j.ToString()] != null) {
						// Clearing linestart lets the next unedited page set a fresh range start.
						linestart = -1;
						lineend = -1;
						FileStream fstemp = new FileStream((string)Page_Table[j.ToString()], FileMode.Open, FileAccess.Read);
						bFileData = new byte[fstemp.Length];
						l = fstemp.Read(bFileData, 0, (int)fstemp.Length);
						fstemp.Close();

						if (!AutoSave)
						{
							try {
								// Outside autosave the page's temp file is removed once its bytes
								// are in memory. Failures are ignored.
								File.Delete((string)Page_Table[j.ToString()]);
							}
							catch{}
						}
						//Write the data
						byte[] bFinalData = bFileData.WrapNormalization(pEncoding, l);
						FSO.Write(bFinalData, 0, bFinalData.Length);
						try {
							// Appends a newline when the chunk does not already end in one, so the
							// next page does not join the last record. Any exception during the
							// check is swallowed.
							if (bFinalData.Length > (sNewLine.Length + 1)) {
								if (Encoding.GetEncoding(1252).GetString(bFinalData, bFinalData.Length - (sNewLine.Length + 1), sNewLine.Length + 1) != Environment.NewLine) {
									FSO.Write(sNewLine, 0, sNewLine.Length);
								}
							}
						} catch {
						}


						FSO.Flush();
					} else if (write_data) {
						// Copies the unedited lines linestart..lineend from the source and
						// advances count to lineend.
						Tuple<string,int> sTemp = GetLines(SR, linestart, lineend, count);
						count = sTemp.Item2;

						bFileData = pEncoding.GetBytes(sTemp.Item1);

						//Write the data...
						byte[] finalFileData = bFileData.WrapNormalization(pEncoding, bFileData.Length);
						FSO.Write(finalFileData, 0, finalFileData.Length);
						// Same trailing-newline guard as for temp-file pages, comparing the last
						// newline-length characters.
						try {
							if (finalFileData.Length > (sNewLine.Length + 1)) {
								if (Encoding.GetEncoding(1252).GetString(finalFileData, finalFileData.Length - (sNewLine.Length), sNewLine.Length) != Environment.NewLine) {
									FSO.Write(sNewLine, 0, sNewLine.Length);
								}
							}
						} catch {
						}
						FSO.Flush();

						linestart = -1;
						lineend = -1;
					}
					
					write_data = false;
				}
				FSO.Close();
				SR.Close();
				FS.Close();

				// Replaces the target by delete-then-move. If that fails, it copies over the
				// target and makes a best-effort attempt to delete the temp file.
				if (File.Exists(sfilename))
				{
					try {
						File.Delete(sfilename);
						File.Move(temp_file, sfilename);
					}
					catch {
						File.Copy(temp_file, sfilename, true);
						try {
							File.Delete(temp_file);
						}
						catch {}
					}
				} else {
					try {
						File.Move(temp_file, sfilename);
					}
					catch {
						File.Copy(temp_file, sfilename, true);
						try {
							File.Delete(temp_file);
						}
						catch {}
					}
				}
				// Autosave leaves Page_Table intact because the page temp files still exist.
				if (!AutoSave)
				{
					Page_Table.Clear();
				}
			} else if (ssource != sfilename) {
				//Normalize the data
				ssource.NormalizeFile(sfilename, pEncoding);
			}
		}

		private System.Tuple<string,int> GetLines(StreamReader SR, int start_line, int end_line, int current_line) {
			
			int cl = current_line;
			StringBuilder sb = new StringBuilder();
			
			string sTemp = "";
			
			do {
				sTemp = SR.ReadLine();
				cl = cl + 1;

				//Write the string to the TEMP
				if (cl >= start_line && cl <= end_line) {
					sb.Append(sTemp + Environment.NewLine);
				}
			} while (cl < end_line);
			return new Tuple<string, int>(sb.ToString(), cl);
		}

		/// <summary>
		/// Writes the editor contents to sfilename and marks the edit stream as mnemonic text.
		/// </summary>
		private void SavePageFile(string sfilename) {
			//Save the file
			WriteRichTextStream(rEdit, sfilename, false);
			edit_stream = file_types.mrk;
		}

		/// <summary>
		/// Writes edited extracted records back into dest_file. Records in dest_file are numbered
		/// from 0 by their "=LDR"/"=000" lines. When a record's number, as a string, is in
		/// array_Extract, it is replaced by the next record read sequentially from load_file. The
		/// merged text goes to a temp file and is then copied over dest_file.
		/// </summary>
		private void SaveExtracted(string load_file, string dest_file) {
			helpers cf = new helpers();
			string array_filename = cf.GenerateTempFile();
			StreamReader SR = new StreamReader(dest_file, System.Text.Encoding.GetEncoding(1252));
			StreamReader SRL = new StreamReader(load_file, System.Text.Encoding.GetEncoding(1252));
			StreamWriter SW = new StreamWriter(array_filename, false, System.Text.Encoding.GetEncoding(1252));
			//Sort this prior to proceeding
			array_Extract.Sort();

			int counter = -1;
			string s = "";
			string t = "";

			while (SR.Peek() > -1) {
				t = SR.ReadLine();
				// A blank line or the last line ends the current record, which is then written,
				// either unchanged or replaced.
				if (t.Trim().Length == 0 || SR.Peek() == -1) { //If its space or EOF
					if (s != "") {
						if (array_Extract.IndexOf((counter.ToString())) > -1) {
							string e = "";
							string r = "";
							while (SRL.Peek() > -1) {
								r = SRL.ReadLine();
								// Consumes load_file up to the next blank line, or its end, as one
								// replacement record. Leading blank lines are skipped.
								if (r.Trim().Length == 0 || SRL.Peek() == -1) {
									if (e != "") {
										s = e + Environment.NewLine;
										break;
									} else {
										if (SRL.Peek() != -1) {
											continue;
										} else {
											s = "";
										}

									}
								}
								e = e + r + Environment.NewLine;
							}
						}
						SW.WriteLine(s);
						s = "";
					}
				} else {
					if (t.ToLower().StartsWith("=ldr") || t.ToLower().StartsWith("=000")) { counter += 1; }
					s = s + t + Environment.NewLine;
				}
			}
			SR.Close();
			SRL.Close();
			SW.Close();

			try {
				File.Copy(array_filename, dest_file, true);
				// array_Extract is cleared only when the copy succeeds. On failure dest_file has
				// not been overwritten.
				array_Extract = null;
			} catch (Exception) {
				cf.MessageBox(this, "An error occurred while saving data back to the original file. Process has been terminated and no data has been modified.", "Save File Error", false, false);
			}
		}

		/// <summary>
		/// Save As command; the timer is stopped for the duration and the auto-backup is removed
		/// afterwards.
		/// </summary>
		private void MnuFileSaveAs_Activated(object sender, EventArgs e)
		{
			StopTimer();
			SaveAsLogic();
			DeleteAutoBackup();
			StartTimer();
		}

		/// <summary>
		/// Saves to user_filename, or to a name picked in the dialog, and returns false only on an
		/// XML conversion error. Any pending extraction is dropped, so this path never writes back
		/// into an extraction source. For .xml and .mrc targets, the mnemonic text is written to a
		/// temp file first and then compiled, while source_filename keeps the chosen name.
		/// Cancelling the dialog returns true with nothing saved.
		/// </summary>
		private bool SaveAsLogic(string user_filename = null) {
			helpers cf = new helpers();
			string sPath = "";
			string save_filename = "";
			string source_filename = "";
			string[] defExtensions = { "mrk", "mrk8", "mrc", "xml" };
			if (user_filename == null) { user_filename = ""; }
			this.array_Extract = null;
			if (user_filename != "") {
				save_filename = user_filename;
			} else {
				// The last-used save folder, defaulting to the user data path, seeds the dialog.
				cxmlini.GetSettings(cf.XMLPath(), "settings", "save", cf.UserDataPath(), ref (sPath));
				save_filename = cf.SaveDialog(this.Window, "Save File", sPath, defExtensions);
			}
			source_filename = save_filename;

			if (save_filename.Length != 0) {
				if (save_filename.ToLower().EndsWith("xml") || save_filename.ToLower().EndsWith("mrc")) {
					save_filename = cf.GenerateTempFile();
				}

				if (File_Positions.Count > 0) {
					//In this case, process the change to a page
					if (txt_change == true || manual_change == true) {
						CheckChanges();
					}
					string sl2p = clsGlobal.RECORDS_PER_PAGE;
					string source_file = this.Loaded_File;
					if (gModFile != "" && File.Exists(gModFile) == true) {
						source_file = this.gModFile;
					}

					// When the chosen file is the paging source itself, the consolidated output is
					// built under a temp name, copied onto the chosen file, and save_filename is
					// restored to that name.
					if (source_file == save_filename) {
						save_filename = cf.GenerateTempFile();
						Consolidate_TempFiles(source_file, save_filename, System.Convert.ToInt32(sl2p), false);

						File.Copy(save_filename, source_filename, true);
						save_filename = source_filename;
					} else {
						Consolidate_TempFiles(source_file, save_filename, System.Convert.ToInt32(sl2p), false);
					}
					
					if (gModFile != "" && File.Exists(gModFile) == true) {
						File.Delete(gModFile);
						gModFile = "";
					}

					this.txt_change = false;
					this.manual_change = false;
					Page_Table.Clear();
					this.MaxPage = 0;
					this.TotalRecords = 0;
					this.CurrentPage = 0;
					gTempSpecial = "";
					pback_totalrecords = 0;
					pback_maxpage = 0;
					pback_currentpage = 0;
				} else {
					this.SaveFile(save_filename, false, true);
					Page_Table.Clear();
					gTempSpecial = "";
					this.txt_change = false;
					this.manual_change = false;
					pback_totalrecords = 0;
					pback_maxpage = 0;
					pback_currentpage = 0;
				}

				if (source_filename.ToLower().EndsWith("mrc")) {
					//Convert the file
					mengine60.mengine60 mEngine = cf.CreateMARCEngine();
					int error = 0;
					// Compiles the mnemonic temp file into the chosen .mrc file.
					int i = mEngine.ReadMnemonic(ref save_filename, ref source_filename, out error);
				} else if (source_filename.ToLower().EndsWith("xml")) {
					string serror = "";
					//Copy the file to the temp directory
					string MARCOutput = cf.GenerateTempFile();
					File.Copy(save_filename, MARCOutput, true);
					string sMarcComp = cf.GenerateTempFile();
					string sErrorLog = cf.GenerateTempFile();
					int i = 0;
					int error = 0;
					mengine60.mengine60 mEngine = cf.CreateMARCEngine();
					// XML needs two passes: mnemonic text to a binary temp file, then that temp
					// file to MARCXML at the chosen name. Either error stops the save with a
					// message.
					i = mEngine.ReadMnemonic(ref MARCOutput, ref sMarcComp, out error);
					if (error != 0) {
						serror = "Error Number: " + error.ToString();
						cf.MessageBox(this, serror, "Processing Error", false, false);
						return false;
					}
					error = 0;
					string sMarcXMLLocation = clsGlobal.MARCXMLPath;

					i = mEngine.ReadMARCXML(ref sMarcComp, ref source_filename, true, out error);
					if (error != 0) {
						serror = "Error Number: " + error.ToString();
						cf.MessageBox(this, serror, "Processing Error", false, false);
						return false;
					} 
				} else {
					// Mnemonic targets are reloaded so the editor shows and pages the saved file.
					LoadFile(save_filename, false, false, false);
				}

                if (!source_filename.ToLower().EndsWith("xml") || !source_filename.ToLower().EndsWith("mrc")) {
                    this.Window.Title = "MarcEditor: " + Path.GetFileName(source_filename);
                    lbStatus.StringValue = Path.GetFileName(source_filename) + " has been saved.";
                }

				this.txt_change = false;
				this.manual_change = false;
				// Remembers the target's folder as the next default save location.
				cxmlini.SaveSettings(cf.XMLPath(), "settings", "save", Path.GetDirectoryName(source_filename));
			}

			return true;
		}

		/// <summary>
		/// Autosave path: no status or file-name change, and the final flag is true.
		/// </summary>
		public void AutoSaveFile(string sfilename) {
			this.SaveFile(sfilename, false, false, false, true);
		}

		// Callers pass a temp copy to work on: the editor keeps its own file.
		public void SaveFile(string sfilename) {
			// Shows status and leaves the editor's current file name unchanged.
			this.SaveFile(sfilename, true, false);
		}

		/// <summary>
		/// These overloads forward to the five-parameter SaveFile and set every omitted flag to
		/// false.
		/// </summary>
		public void SaveFile(string sfilename, bool showstatus, bool setFileName) {
			this.SaveFile(sfilename, showstatus, setFileName, false, false);
		}

		public void SaveFile(string sfilename, bool showstatus, bool setFileName, bool bSetPages) {
			this.SaveFile(sfilename, showstatus, setFileName, bSetPages, false);
		}
	}
}
