/*
 * Searches and rewrites line-based MARC text, in which a line starting with =LDR or =000 opens a
 * record and a blank line closes it. Find_Special scans a file and returns each matching line with
 * its record number, plus a total hit count. Replace_Special streams either a file or an in-memory
 * string line by line and applies a plain, case-insensitive, whole-word or regex replace. Per-line
 * results are written at once unless a record-wide regex (/m) or a condition string is in use; in
 * that case the record is buffered, judged and written at the blank line that ends it.
 * FileEncoding must be set before any file-based call, because the file readers and writers are
 * built with it.
 */
using static meedit60.meedit60;
using MarcEdit.Essentials;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
	internal class FindReplace
	{
		
		// program fields
		private System.Text.Encoding pEncoding;
		/// <summary>
		/// Read only by Replace_Special, to continue record numbering for in-memory text; it may be
		/// null.
		/// </summary>
		internal meedit60 parent_Object;
		
		/// <summary>
		/// Passed to every file reader and writer, so input and output files share one encoding.
		/// </summary>
		public System.Text.Encoding FileEncoding
		{
			get
			{
				return pEncoding;
			}
			set
			{
				pEncoding = value;
			}
		}

		/// <summary>
		/// Case-insensitive substring test that ignores bCurrent, so in a condition chain an AND
		/// term's result replaces whatever the earlier terms produced.
		/// </summary>
		private bool AndSearch(string haystack, string needle, bool bCurrent)
		{
			if (haystack.ToLower().IndexOf(needle.ToLower()) > - 1)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Returns true when the needle occurs, ignoring case, and otherwise passes bCurrent
		/// through, so an OR term can only raise the running result.
		/// </summary>
		private bool OrSearch(string haystack, string needle, bool bCurrent)
		{
			if (haystack.ToLower().IndexOf(needle.ToLower()) > -1)
				return true;
			else
				return bCurrent;
		}

		/// <summary>
		/// Regex version of OrSearch: a match forces true, and no match keeps bCurrent.
		/// </summary>
		private bool OrRegEx(string haystack, string needle, bool bCurrent)
		{
			if (Regex.IsMatch(haystack, needle))
				return true;
			else
				return bCurrent;
		}

		/// <summary>
		/// Regex version of AndSearch: bCurrent is ignored and the match result alone is returned.
		/// </summary>
		private bool AndRegEx(string haystack, string needle, bool bCurrent)
		{
			if (Regex.IsMatch(haystack, needle))
				return true;
			return false;
		}

		/// <summary>
		/// int_case selects the match rule: 1 ignores case, 0 uses the culture-sensitive
		/// String.IndexOf, 4 goes through StringNormalizations.IndexOfOrdinal, and 2 treats sFind
		/// as a regular expression; any other value finds nothing. Each matching line yields one
		/// Find_Enum, while lCount adds every occurrence, so a line with three hits adds one entry
		/// and 3 to lCount.
		/// </summary>
		public ArrayList Find_Special(ref string sSource, ref string sFind, int int_case, out int lCount)
		{
			ArrayList foundIndex = new ArrayList();
			FileStream oInf_In = new FileStream(sSource, FileMode.Open, FileAccess.Read);
			StreamReader oWriter = new StreamReader(oInf_In, FileEncoding);

			lCount = 0;
			string strLine = "";
			// Lines that come before the first record header are reported as record 0.
			long longRecord = 0;

			while (oWriter.Peek() > -1)
			{
				strLine = oWriter.ReadLine();

				if (strLine.StartsWith("=LDR") || strLine.StartsWith("=000") || strLine.StartsWith("=ldr"))
					longRecord++;

				if (int_case == 1)
				{
					if (strLine.ToLower().IndexOf(sFind.ToLower()) > -1)
					{
						Find_Enum t = new Find_Enum {found_line = strLine, record_number = longRecord};
						foundIndex.Add(t);
						// Both sides are lowercased, so FindInstances counts occurrences
						// case-insensitively, matching the test above.
						lCount += FindInstances(strLine.ToLower(), sFind.ToLower());
					}
				}
				else if (int_case == 0)
				{
					if (strLine.IndexOf(sFind) > -1)
					{
						Find_Enum t = new Find_Enum {found_line = strLine, record_number = longRecord};
						foundIndex.Add(t);
						lCount += FindInstances(strLine, sFind);
					}
				}
				else if (int_case == 4)
				{
					if (StringNormalizations.IndexOfOrdinal(strLine, sFind) > -1)
					{
						Find_Enum t = new Find_Enum {found_line = strLine, record_number = longRecord};
						foundIndex.Add(t);
						lCount += FindInstances(strLine, sFind, true);
					}
				}
				else if (int_case == 2)
				{
					// The pattern is rebuilt for every line, and an invalid pattern throws
					// ArgumentException on the first line read.
					Regex oRegEx = new Regex(sFind, RegexOptions.None);
					MatchCollection m = oRegEx.Matches(strLine);
					if (m.Count > 0)
					{
						// For regex, the match collection supplies the count directly instead of
						// FindInstances.
						lCount += m.Count;
						Find_Enum t = new Find_Enum {found_line = strLine, record_number = longRecord};
						foundIndex.Add(t);
					}
				}
			}

			oWriter.Close();
			oInf_In.Close();

			return foundIndex;
		}

		/// <summary>
		/// With isFile true, sSource is a path and the return value is the path of a temp file
		/// holding the output, or an empty string if the source file does not exist. With isFile
		/// false, sSource is the text itself and the rewritten text is returned. When sConString is
		/// set, the output depends on a per-record condition evaluated in the int_case_2 mode, and
		/// lCount then reports only hits in records that passed.
		/// </summary>
		public string Replace_Special(string sSource, string sFind, string sReplace, int int_case, out int lCount, string sConString = "", int int_case_2 = -1, bool isFile = true)
		{
            StringBuilder oOut_Fin = null;
            string strLine = "";
            string strLineOut = "";
			int index;
			int startIndex = 0;
			bool bAll = true;

			sReplace = helpers.Expand_Functions(sReplace);

			// A trailing /s or /m is a mode flag and is not part of the pattern. With /m, a regex
			// runs once over the whole buffered record instead of per line. The two flags are
			// checked in turn, so a find of abc/m gives the pattern abc with bAll false.
			if (sFind.EndsWith("/s"))
			{
				bAll = true;
				sFind = sFind.Substring(0, sFind.Length - 2);
			}
			if (sFind.EndsWith("/m"))
			{
				bAll = false;
				sFind = sFind.Substring(0, sFind.Length - 2);
			}

			// A backslash-n in the replacement becomes a line break. A doubled backslash before n
			// is parked in a placeholder so the middle step cannot touch it, and is then restored
			// as a literal backslash-n. For example, a\nb yields two lines, while a\\nb yields the
			// text a\nb.
			if (sReplace.IndexOf("\\n") > -1)
			{
				if (sReplace.IndexOf("\\\\n") == -1)
					sReplace = sReplace.Replace("\\n", Environment.NewLine);
				else
				{
					sReplace = sReplace.Replace("\\\\n", "{me__n}");
					sReplace = sReplace.Replace("\\n", Environment.NewLine);
					sReplace = sReplace.Replace("{me__n}", "\\n");
				}
			}

			lCount = 0;
			// For in-memory text the existence check is irrelevant, and execution falls through.
			if (!System.IO.File.Exists(sSource))
			{
				if (isFile)
					return "";
			}

			TextReader oWriter = null;
			TextWriter oWriter2 = null;
			long longIndexNumber = 0;

            if (isFile)
            {
                // Output goes to a fresh temp file, and oOut_Fin holds that file's path rather
                // than the text, which is why the path is what gets returned.
                oWriter = new StreamReader(sSource, FileEncoding, false);
                oOut_Fin = new StringBuilder(helpers.GenerateTempFile());
                oWriter2 = new StreamWriter(oOut_Fin.ToString(), false, FileEncoding);
                helpers.PreserveTempFile(oOut_Fin.ToString());
            }
            else
            {
                // In-memory runs start counting from the caller's record index, so log entries
                // line up with the record being processed.
                if (parent_Object != null)
                    longIndexNumber = parent_Object.by_record_task_index;

                oOut_Fin = new StringBuilder();
                oWriter = new StringReader(sSource);
                oWriter2 = new StringWriter(oOut_Fin);
            }


			// int_case_3_counter counts hits in the current record and resets at each boundary.
			// int_conditional_counter sums those counts only for records whose condition passed.
			int int_case_3_counter = 0;
			int int_conditional_counter = 0;
			// miniRecord holds the record's original lines and miniRecord_out the same lines after
			// per-line replacement, each followed by a newline; both fill only while buffering.
			string miniRecord = "";
			string miniRecord_out = "";

			// Whole-word mode is run as a regex: the term is escaped and wrapped in \b, so cat
			// matches in a cat sat but not in concat.
			if (int_case == 3)
			{
				int_case = Convert.ToInt32(TextCompare.regex);
				sFind = "\\b" + Regex.Escape(sFind) + "\\b";
			}

			while (oWriter.Peek() > -1)
			{
				strLine = oWriter.ReadLine();

				// Record headers are counted case-insensitively here, unlike the fixed spellings
				// checked in Find_Special.
				if (strLine.ToLower().StartsWith("=ldr") || strLine.ToLower().StartsWith("=000"))
					longIndexNumber++;

				// A blank line, or the last line of input, is treated as the record boundary;
				// buffered work for the record finishes here and the buffers are cleared.
				if (strLine.Trim().Length == 0 || oWriter.Peek() == -1)
				{
					//we're the end of the record, so fix everything.
					if (int_case == 2 && bAll == false && string.IsNullOrEmpty(sConString))
					{
						// Singleline lets . match the newlines that join the buffered lines, so
						// one pattern can span several fields of a record.
						Regex oRegEx = new Regex(sFind, RegexOptions.Singleline);
						MatchCollection m = oRegEx.Matches(miniRecord);

						lCount += m.Count;

						if (m.Count > 0)
						{
                            // Replacements that use ucase(, lcase( or titlecase( go through
                            // helpers.specialRegExtensions; its own count is dropped because the
                            // matches were already counted above.
                            if (sReplace.IndexOf("ucase(") == -1 && sReplace.IndexOf("lcase(") == -1 && sReplace.IndexOf("titlecase(") == -1)
                            {
                                strLineOut = oRegEx.Replace(miniRecord, sReplace);
                                helpers.LogString(longIndexNumber.ToString(), miniRecord, strLineOut, "Replace All");
                            }
                            else
                            {
                                int count = 0;
                                strLineOut = helpers.specialRegExtensions(miniRecord, sFind, sReplace, out count);
                                helpers.LogString(longIndexNumber.ToString(), miniRecord, strLineOut, "Replace All");
                            }
						}
						else
						{
							strLineOut = miniRecord;
						}

						// miniRecord already ends with a newline, so WriteLine adds the blank line
						// that separates records.
						oWriter2.WriteLine(strLineOut);
						strLineOut = "";
						miniRecord = "";
						miniRecord_out = "";
						int_case_3_counter = 0;

					}
					else if (int_case == 2 && bAll == false && !string.IsNullOrEmpty(sConString))
					{
						//We've got some good stuff here...
						Regex oRegEx = new Regex(sFind, RegexOptions.Singleline);
						// In /m mode the lines passed through unchanged while buffering, so
						// miniRecord_out equals the original record and the condition below is
						// tested on pre-replacement text.
						MatchCollection m = oRegEx.Matches(miniRecord);

						lCount += m.Count;
						int_case_3_counter += m.Count;

						if (m.Count > 0)
						{
                            if (sReplace.IndexOf("ucase(") == -1 && sReplace.IndexOf("lcase(") == -1 && sReplace.IndexOf("titlecase(") == -1)
                            {   
                                strLineOut = oRegEx.Replace(miniRecord, sReplace);
                                helpers.LogString(longIndexNumber.ToString(), miniRecord, strLineOut, "Replace All");
                            }
                            else
                            {
                                int count = 0;
                                strLineOut = helpers.specialRegExtensions(miniRecord, sFind, sReplace, out count);
                                helpers.LogString(longIndexNumber.ToString(), miniRecord, strLineOut, "Replace All");
                            }
						}
						else
						{
							strLineOut = miniRecord;
						}

						// int_case_2 decides whether condition terms are case-insensitive
						// substrings or regular expressions; a value that matches neither case
						// writes nothing for this record.
						switch ((TextCompare)int_case_2)
						{
							case TextCompare.text:
								//Let's send this through the conditional replace execution
								bool bNegative = false;
								string sCon = sConString;
								// A leading NOT negates only the first term. The rest is split on
								// AND and OR, so NOT a AND b gives the terms a and b.
								if (sCon.StartsWith("NOT "))
								{
									bNegative = true;
									sCon = sCon.Substring("NOT ".Length);
								}

								string[] aCon = sCon.Split(new string[] {" AND ", " OR "}, StringSplitOptions.None);

								// The first term must occur. With more terms, bCon starts false
								// and each later term updates it in order; its operator is found
								// by searching sCon for OR or AND written before it. Trace of x
								// AND y OR z on a record holding x and z: y gives false, then z
								// gives true, so the record passes.
								if (!bNegative && miniRecord_out.ToLower().IndexOf(aCon[0].ToLower()) > -1)
								{
									bool bCon = true;
									if (aCon.Length > 1)
										bCon = false;

									for (int i = 1; i < aCon.Length; i++)
									{
										if (sCon.IndexOf(" OR " + aCon[i]) > -1)
											bCon = OrSearch(miniRecord_out, aCon[i], bCon);
										else if (sCon.IndexOf(" AND " + aCon[i]) > -1)
											bCon = AndSearch(miniRecord_out, aCon[i], bCon);
										else
											bCon = false;
									}

									// On success the replaced record is written and its hits are
									// credited; otherwise the record is written unchanged.
									if (bCon)
									{
										oWriter2.WriteLine(strLineOut);
										helpers.LogString(longIndexNumber.ToString(), miniRecord_out, strLineOut, "Replace All: Conditional Replace");
										int_conditional_counter += int_case_3_counter;
									}
									else
										oWriter2.WriteLine(miniRecord_out);
								}
								else
								{
									// Negated form: it passes when the first term is absent, and
									// the remaining terms are then combined as above.
									if (bNegative && miniRecord_out.ToLower().IndexOf(aCon[0].ToLower()) == -1)
									{
										//Negative Test was successful
										bool bCon = true;
										if (aCon.Length > 1)
											bCon = false;

										for (int i = 1; i < aCon.Length; i++)
										{
											if (sCon.IndexOf(" OR " + aCon[i]) > -1)
												bCon = OrSearch(miniRecord_out, aCon[i], bCon);
											else if (sCon.IndexOf(" AND " + aCon[i]) > -1)
												bCon = AndSearch(miniRecord_out, aCon[i], bCon);
											else
												bCon = false;
										}

										if (bCon)
										{
											oWriter2.WriteLine(strLineOut);
											helpers.LogString(longIndexNumber.ToString(), miniRecord_out, strLineOut, "Replace All: Conditional Replace");
											int_conditional_counter += int_case_3_counter;
										}
										else
											oWriter2.WriteLine(miniRecord_out);

									}
									else if (bNegative && miniRecord_out.ToLower().IndexOf(aCon[0].ToLower()) > -1 && aCon.Length > 1)
									{
										//Negative Test and the default string - NEGATIVE TEST FAILED
										if ((sCon.IndexOf(" OR " + aCon[1]) > -1) && OrSearch(miniRecord_out, aCon[1], false))
										{
											//Conditional test had failed - must be or | or
											bool bCon = true;

											// This point is reached when the negated first term is
											// present but the second term is joined by OR and is
											// found. Evaluation then restarts from true over the
											// third term onward, so NOT a OR b on a record holding
											// both a and b passes.
											for (int i = 2; i < aCon.Length; i++)
											{
												if (sCon.IndexOf(" OR " + aCon[i]) > -1)
													bCon = OrSearch(miniRecord_out, aCon[i], bCon);
												else if (sCon.IndexOf(" AND " + aCon[i]) > -1)
													bCon = AndSearch(miniRecord_out, aCon[i], bCon);
												else
													bCon = false;

											}

											if (bCon)
											{
												oWriter2.WriteLine(strLineOut);
												helpers.LogString(longIndexNumber.ToString(), miniRecord_out, strLineOut, "Replace All: Conditional Replace");
												int_conditional_counter += int_case_3_counter;
											}
											else
												oWriter2.WriteLine(miniRecord_out);
										}

									}
									else
										oWriter2.WriteLine(miniRecord_out);
								}
								break;
							// Same flow as the text case, but each term is a pattern tested with
							// Regex.IsMatch, so terms are case-sensitive unless the pattern says
							// otherwise.
							case TextCompare.regex:
								//Let's send this through the conditional replace execution
								bool bNegative_1 = false;
								string sCon_1 = sConString;
								if (sCon_1.StartsWith("NOT "))
								{
									bNegative_1 = true;
									sCon_1 = sCon_1.Substring("NOT ".Length);
								}

								string[] aCon_1 = sCon_1.Split(new string[] {" AND ", " OR "}, StringSplitOptions.None);

								if (!bNegative_1 && Regex.IsMatch(miniRecord_out, aCon_1[0]))
								{
									bool bCon = true;
									if (aCon_1.Length > 1)
										bCon = false;

									for (int i = 1; i < aCon_1.Length; i++)
									{
										if (sCon_1.IndexOf(" OR " + aCon_1[i]) > -1)
											bCon = OrRegEx(miniRecord_out, aCon_1[i], bCon);
										else if (sCon_1.IndexOf(" AND " + aCon_1[i]) > -1)
											bCon = AndRegEx(miniRecord_out, aCon_1[i], bCon);
										else
											bCon = false;
									}

									if (bCon)
									{
										oWriter2.WriteLine(strLineOut);
										helpers.LogString(longIndexNumber.ToString(), miniRecord_out, strLineOut, "Replace All: Conditional Replace");
										int_conditional_counter += int_case_3_counter;
									}
									else
										oWriter2.WriteLine(miniRecord_out);
								}
								else
								{
									if (bNegative_1 && !Regex.IsMatch(miniRecord_out, aCon_1[0]))
									{
										//Negative Test was successful
										bool bCon = true;
										if (aCon_1.Length > 1)
											bCon = false;

										for (int i = 1; i < aCon_1.Length; i++)
										{
											if (sCon_1.IndexOf(" OR " + aCon_1[i]) > -1)
												bCon = OrRegEx(miniRecord_out, aCon_1[i], bCon);
											else if (sCon_1.IndexOf(" AND " + aCon_1[i]) > -1)
												bCon = AndRegEx(miniRecord_out, aCon_1[i], bCon);
											else
												bCon = false;
										}

										if (bCon)
										{
											oWriter2.WriteLine(strLineOut);
											helpers.LogString(longIndexNumber.ToString(), miniRecord_out, strLineOut, "Replace All: Conditional Replace");
											int_conditional_counter += int_case_3_counter;
										}
										else
											oWriter2.WriteLine(miniRecord_out);

									}
									else if (bNegative_1 && Regex.IsMatch(miniRecord_out, aCon_1[0]) && aCon_1.Length > 1)
									{
										//Negative Test and the default string - NEGATIVE TEST FAILED
										if (sCon_1.IndexOf(" OR " + aCon_1[1]) > -1)
										{
											// As in the text branch, the OR-joined second term
											// rescues a failed negated test only when it matches.
											if (OrRegEx(miniRecord_out, aCon_1[1], false))
											{
												//Conditional test had failed - must be or | or
												bool bCon = true;

												for (int i = 2; i < aCon_1.Length; i++)
												{
													if (sCon_1.IndexOf(" OR " + aCon_1[i]) > -1)
														bCon = OrRegEx(miniRecord_out, aCon_1[i], bCon);
													else if (sCon_1.IndexOf(" AND " + aCon_1[i]) > -1)
														bCon = AndRegEx(miniRecord_out, aCon_1[i], bCon);
													else
														bCon = false;

												}

												if (bCon)
												{
													oWriter2.WriteLine(strLineOut);
													helpers.LogString(longIndexNumber.ToString(), miniRecord_out, strLineOut, "Replace All: Conditional Replace");
													int_conditional_counter += int_case_3_counter;
												}
												else
													oWriter2.WriteLine(miniRecord_out);
											}
										}

									}
									else
										oWriter2.WriteLine(miniRecord_out);
								}
								break;
						}
						// Buffers and the per-record counter are cleared, so the next record
						// starts empty.
						strLineOut = "";
						miniRecord = "";
						miniRecord_out = "";
						int_case_3_counter = 0;
					}
					else
					{
						// Buffered without /m: per-line replacement has already produced
						// miniRecord_out, and the condition, tested against that replaced text,
						// decides which version is written.
						if (!string.IsNullOrEmpty(sConString))
						{
							switch ((TextCompare)int_case_2)
							{
								case TextCompare.text:
									//Let's send this through the conditional replace execution
									bool bNegative = false;
									string sCon = sConString;
									if (sCon.StartsWith("NOT "))
									{
										bNegative = true;
										sCon = sCon.Substring("NOT ".Length);
									}

									string[] aCon = sCon.Split(new string[] {" AND ", " OR "}, StringSplitOptions.None);

									// When the condition holds, the original lines in miniRecord
									// are written and logged; when it fails, the replaced lines in
									// miniRecord_out are written.
									if (!bNegative && miniRecord_out.ToLower().IndexOf(aCon[0].ToLower()) > -1)
									{
										bool bCon = true;
										if (aCon.Length > 1)
											bCon = false;

										for (int i = 1; i < aCon.Length; i++)
										{
											if (sCon.IndexOf(" OR " + aCon[i]) > -1)
												bCon = OrSearch(miniRecord_out, aCon[i], bCon);
											else if (sCon.IndexOf(" AND " + aCon[i]) > -1)
												bCon = AndSearch(miniRecord_out, aCon[i], bCon);
											else
												bCon = false;
										}

										if (bCon)
										{
											oWriter2.WriteLine(miniRecord);
											helpers.LogString(longIndexNumber.ToString(), miniRecord_out, miniRecord, "Replace All: Conditional Replace");
											int_conditional_counter += int_case_3_counter;
										}
										else
											oWriter2.WriteLine(miniRecord_out);
									}
									else
									{
										if (bNegative && miniRecord_out.ToLower().IndexOf(aCon[0].ToLower()) == -1)
										{
											//Negative Test was successful
											bool bCon = true;
											if (aCon.Length > 1)
												bCon = false;

											for (int i = 1; i < aCon.Length; i++)
											{
												if (sCon.IndexOf(" OR " + aCon[i]) > -1)
													bCon = OrSearch(miniRecord_out, aCon[i], bCon);
												else if (sCon.IndexOf(" AND " + aCon[i]) > -1)
													bCon = AndSearch(miniRecord_out, aCon[i], bCon);
												else
													bCon = false;
											}

											if (bCon)
											{
												oWriter2.WriteLine(miniRecord);
												helpers.LogString(longIndexNumber.ToString(), miniRecord_out, miniRecord, "Replace All: Conditional Replace");
												int_conditional_counter += int_case_3_counter;
											}
											else
												oWriter2.WriteLine(miniRecord_out);

										}
										else if (bNegative && miniRecord_out.ToLower().IndexOf(aCon[0].ToLower()) > -1 && aCon.Length > 1)
										{
											//Negative Test and the default string - NEGATIVE TEST FAILED
											if ((sCon.IndexOf(" OR " + aCon[1]) > -1))
											{
												// Only an OR-joined second term that is present lets
												// a record whose negated first term matched be
												// judged further; terms from the third onward then
												// start from true.
												if (OrSearch(miniRecord_out, aCon[1], false))
												{
													//Conditional test had failed - must be or | or
													bool bCon = true;

													for (int i = 2; i < aCon.Length; i++)
													{
														if (sCon.IndexOf(" OR " + aCon[i]) > -1)
															bCon = OrSearch(miniRecord_out, aCon[i], bCon);
														else if (sCon.IndexOf(" AND " + aCon[i]) > -1)
															bCon = AndSearch(miniRecord_out, aCon[i], bCon);
														else
															bCon = false;

													}

													if (bCon)
													{
														oWriter2.WriteLine(miniRecord);
														helpers.LogString(longIndexNumber.ToString(), miniRecord_out, miniRecord, "Replace All: Conditional Replace");
														int_conditional_counter += int_case_3_counter;
													}
													else
														oWriter2.WriteLine(miniRecord_out);
												}
											}
											else
												oWriter2.WriteLine(miniRecord_out);

										}
										else
											oWriter2.WriteLine(miniRecord_out);
									}
									break;
								// Regex mirror of the text case above, with the same write choice
								// between miniRecord and miniRecord_out.
								case TextCompare.regex:
									//Let's send this through the conditional replace execution
									bool bNegative_1 = false;
									string sCon_1 = sConString;
									if (sCon_1.StartsWith("NOT "))
									{
										bNegative_1 = true;
										sCon_1 = sCon_1.Substring("NOT ".Length);
									}

									string[] aCon_1 = sCon_1.Split(new string[] {" AND ", " OR "}, StringSplitOptions.None);

									if (!bNegative_1 && Regex.IsMatch(miniRecord_out, aCon_1[0]))
									{
										bool bCon = true;
										if (aCon_1.Length > 1)
											bCon = false;

										for (int i = 1; i < aCon_1.Length; i++)
										{
											if (sCon_1.IndexOf(" OR " + aCon_1[i]) > -1)
												bCon = OrRegEx(miniRecord_out, aCon_1[i], bCon);
											else if (sCon_1.IndexOf(" AND " + aCon_1[i]) > -1)
												bCon = AndRegEx(miniRecord_out, aCon_1[i], bCon);
											else
												bCon = false;
										}

										if (bCon)
										{
											oWriter2.WriteLine(miniRecord);
											helpers.LogString(longIndexNumber.ToString(), miniRecord_out, miniRecord, "Replace All: Conditional Replace");
											int_conditional_counter += int_case_3_counter;
										}
										else
											oWriter2.WriteLine(miniRecord_out);
									}
									else
									{
										if (bNegative_1 && !Regex.IsMatch(miniRecord_out, aCon_1[0]))
										{
											//Negative Test was successful
											bool bCon = true;
											if (aCon_1.Length > 1)
												bCon = false;

											for (int i = 1; i < aCon_1.Length; i++)
											{
												if (sCon_1.IndexOf(" OR " + aCon_1[i]) > -1)
													bCon = OrRegEx(miniRecord_out, aCon_1[i], bCon);
												else if (sCon_1.IndexOf(" AND " + aCon_1[i]) > -1)
													bCon = AndRegEx(miniRecord_out, aCon_1[i], bCon);
												else
													bCon = false;
											}

											if (bCon)
											{
												oWriter2.WriteLine(miniRecord);
												helpers.LogString(longIndexNumber.ToString(), miniRecord_out, miniRecord, "Replace All: Conditional Replace");
												int_conditional_counter += int_case_3_counter;
											}
											else
												oWriter2.WriteLine(miniRecord_out);

										}
										else if (bNegative_1 && Regex.IsMatch(miniRecord_out, aCon_1[0]) && aCon_1.Length > 1)
										{
											//Negative Test and the default string - NEGATIVE TEST FAILED
											if (sCon_1.IndexOf(" OR " + aCon_1[1]) > -1)
											{
												if (OrRegEx(miniRecord_out, aCon_1[1], false))
												{
													//Conditional test had failed - must be or | or
													bool bCon = true;

													for (int i = 2; i < aCon_1.Length; i++)
													{
														if (sCon_1.IndexOf(" OR " + aCon_1[i]) > -1)
															bCon = OrRegEx(miniRecord_out, aCon_1[i], bCon);
														else if (sCon_1.IndexOf(" AND " + aCon_1[i]) > -1)
															bCon = AndRegEx(miniRecord_out, aCon_1[i], bCon);
														else
															bCon = false;

													}

													if (bCon)
													{
														oWriter2.WriteLine(miniRecord);
														helpers.LogString(longIndexNumber.ToString(), miniRecord_out, miniRecord, "Replace All: Conditional Replace");
														int_conditional_counter += int_case_3_counter;
													}
													else
														oWriter2.WriteLine(miniRecord_out);
												}
											}
											else
												oWriter2.WriteLine(miniRecord_out);

										}
										else
											oWriter2.WriteLine(miniRecord_out);
									}
									break;
							}
						}
						else
						{
							// With bAll set and no condition, the lines were written as they were
							// read, so only the separator line is written here.
							oWriter2.WriteLine("");
						}
					}

					strLineOut = "";
					miniRecord = "";
					miniRecord_out = "";
					int_case_3_counter = 0;
				}
				else
				{
					// sFind_back is the unchanged input line, kept for logging and buffering;
					// lCount_back lets the code tell afterwards whether this line had any hit.
					string sFind_back = strLine;
					int lCount_back = lCount;

					switch ((TextCompare)int_case)
					{
						// Ordinal test, then String.Replace swaps every occurrence ordinally, but
						// lCount rises by only one per line, so a line with two hits counts 1.
						case TextCompare.binary:
							if (strLine.IndexOf(sFind, StringComparison.Ordinal) > -1)
							{
								strLineOut = strLine.Replace(sFind, sReplace);
								lCount += 1;
								int_case_3_counter += 1;
							}
							else
								strLineOut = strLine;
							break;
						case TextCompare.text:
							// startIndex stays 0, so each pass copies the text before the hit,
							// appends the replacement and cuts the line past the hit. For example,
							// Cat cat with cat to dog gives dog, then dog dog, with lCount up by
							// 2. Text outside the matches keeps its case.
							startIndex = 0;
							strLineOut = "";

							do
							{
								index = strLine.ToLower().IndexOf(sFind.ToLower(), startIndex);

								if (index > -1)
								{
									strLineOut += strLine.Substring(startIndex, index) + sReplace;
									strLine = strLine.Remove(0, index + sFind.Length);
									lCount += 1;
									int_case_3_counter += 1;
								}
								else if (strLine.Length > 0)
								{
									strLineOut += strLine;
									strLine = "";
									break;
								}
							} while (strLine.ToLower().IndexOf(sFind.ToLower()) > -1);

							if (strLine.Length > 0)
								strLineOut += strLine;

							break;
						case TextCompare.regex:
							// In /m mode the line passes through unchanged; the pattern is applied
							// to the whole record at the boundary.
							if (bAll)
							{
								int c_count = Regex.Matches(strLine, sFind, RegexOptions.None).Count;
								lCount += c_count;
								int_case_3_counter += c_count;

								if (c_count > 0)
								{
                                    if (sReplace.IndexOf("ucase(") == -1 && sReplace.IndexOf("lcase(") == -1 && sReplace.IndexOf("titlecase(") == -1)
                                    {
											strLineOut = Regex.Replace(strLine, sFind, sReplace, RegexOptions.None);
                                    }
                                    else
                                    {
											int count = 0;
											// The special extension's own count is added on top of
											// the match count already taken above.
											strLineOut = helpers.specialRegExtensions(strLine, sFind, sReplace, out count);
											int_case_3_counter += count;
									}
								}
								else
									strLineOut = strLine;
							}
							else
								strLineOut = strLine;
							break;
					}

					// Without a condition or /m, each line is written at once and logged only if
					// it had a hit; otherwise it is buffered in both forms until the record ends.
					if (string.IsNullOrEmpty(sConString) && bAll != false)
					{
						if (lCount > lCount_back)
							helpers.LogString(longIndexNumber.ToString(), sFind_back, strLineOut, "Replace All");
						oWriter2.WriteLine(strLineOut);
						strLineOut = "";
					}
					else
					{
						miniRecord += sFind_back + Environment.NewLine;
						miniRecord_out += strLineOut + Environment.NewLine;
						strLineOut = "";
					}
				}
			}

			oWriter.Close();
			oWriter2.Close();

			// With a condition, the reported count covers only records whose condition passed.
			if (!string.IsNullOrEmpty(sConString))
				lCount = int_conditional_counter;
			// This is either the temp-file path or the rewritten text, depending on isFile.
			return oOut_Fin.ToString();
		}

		/// <summary>
		/// Case-insensitive replace of every occurrence. Matching is done on uppercased copies, but
		/// characters are copied from the original, so untouched text keeps its case. The buffer is
		/// sized for the worst case: original length divided by pattern length, times the growth
		/// per replacement. For aXa with x to yy, that is 3 times 1, giving 3 spare characters, a
		/// buffer of 6 and the result ayya. With no match, the original string is returned.
		/// </summary>
		public string ReplaceEx(string original, string pattern, string replacement)
		{
			int count, position0, position1;
			count = position0 = position1 = 0;

            var upperString = original.ToUpper();
			var upperPattern = pattern.ToUpper();
			var inc = (original.Length / pattern.Length) * (replacement.Length - pattern.Length);
			var chars = new char[original.Length + Math.Max(0, inc)];

			while ((position1 = upperString.IndexOf(upperPattern, count)) != -1)
			{
				for (var i = count; i < position1; ++i)
					chars[position0++] = original[i];
				for (var i = 0; i < replacement.Length; ++i)
					chars[position0++] = replacement[i];
				// The search resumes after the match, so matches never overlap.
				count = position1 + pattern.Length;
			}

			if (count == 0)
				return original;

			for (var i = count; i < original.Length; ++i)
				chars[position0++] = original[i];

			return new string(chars, 0, position0);
		}

		
		/// <summary>
		/// Counts non-overlapping occurrences by jumping past each hit, so aaaa with aa gives 2.
		/// bordinal routes the search through StringNormalizations.IndexOfOrdinal with a start
		/// index.
		/// </summary>
		private int FindInstances(string text, string pattern, bool bordinal = false)
		{
			int count = 0;

			if (!bordinal)
			{
				int i = 0;
				// String.IndexOf(string, int) here is culture-sensitive.
				while ((i = text.IndexOf(pattern, i)) != -1)
				{
					i += pattern.Length;
					count += 1;
                    if (i >= text.Length)
                        break;
				}
			}
			else
			{
				int i = 0;
				while ((i = StringNormalizations.IndexOfOrdinal(text, pattern, i)) != -1)
				{
					i += pattern.Length;
					count += 1;
                    if (i >= text.Length)
                        break;
				}
			}

			return count;
		}
	}
}
