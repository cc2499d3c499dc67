using static meedit60.meedit60;
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
namespace meedit60
{
	class AddDeleteField
	{
		private Encoding pEncoding;

		internal meedit60 parent_object = helpers._parent_object;

		public Encoding FileEncoding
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

		#region "Add if not present functions"
		/// <summary>
		/// This function adds a field if a record doesn't
		/// contain that field
		/// </summary>
		/// <param name="sSource">The source file path</param>
		/// <param name="sField">The field to match</param>
		/// <returns>File path</returns>
		/// <remarks>In the standard add function a tag is added, if and only if, the local tags are the same value or greater in a numeric context. In this function the tag is added provided it doesn't already exist, else the file path is returned. The added field is added directly above the field is similar in value, or above the next highest numeric tag (i.e. between 555 and 650 is a field exists, it gets added before 650</remarks>
		public string Add_If_Not_Present(ref string sSource, ref string sField, ref string sAdd, bool RegEx, out int lCount, bool isFile = true)
		{
			// The match text arrives with its "NOT " prefix still attached, and only the text
			// after it is searched for. For a pattern the leading slash is kept and the prefix
			// after it is dropped: "/NOT abc/" becomes "/abc/". Plain text loses the first four
			// characters: "NOT abc" becomes "abc".
			if (RegEx)
			{
				sAdd = sAdd.Substring(0, 1) + sAdd.Substring("not ".Length + 1);
			}
			else
			{
				sAdd = sAdd.Substring("not ".Length);
			}

			string record = "";
			string sRecord = "";
			// This placeholder marks where the new field goes inside the buffered record. At the
			// end of the record it is either replaced by the field or removed, so it never reaches
			// the output.
			string constSnip = "{ADD_FIELD_IF_NOT_PRESENT}";
			bool bFound = false;
			bool stillNotValidTag = false;

			lCount = 0;

			// A blank field means there is nothing to add, and the empty string tells the caller
			// that no output was produced.
			if (sField.Trim().Length == 0)
			{
				return "";
			}

			// Does the file exist
			if (!File.Exists(sSource))
			{
				// With isFile false, sSource holds record text rather than a path, so a failed
				// existence check must not stop the run.
				if (isFile)
					return "";
			}

			StringBuilder returnText = null;
			TextReader SR = null;
			TextWriter SW = null;
			long record_index = 0;
			if (isFile)
			{
				returnText = new StringBuilder(helpers.GenerateTempFile());
				SR = new StreamReader(sSource, this.FileEncoding, false);
				SW = new StreamWriter(returnText.ToString(), false, this.FileEncoding);
				// The temp path is both the output file and the value returned to the caller.
				helpers.PreserveTempFile(returnText.ToString());
			}
			else
			{
				if (parent_object != null)
					record_index = parent_object.by_record_task_index;
				returnText = new StringBuilder();
				SR = new StringReader(sSource);
				SW = new StringWriter(returnText);
			}

			while (SR.Peek() > -1)
			{
				record = SR.ReadLine();

				// A record ends at a blank line or at the last line of input. The whole record is
				// buffered in sRecord before anything is written, because the add decision depends
				// on every line in it.
				if ((record.Trim().Length == 0) || (SR.Peek() == -1))
				{
					if (sRecord.Trim().Length > 0)
						record_index++;

					// bFound means the match text appeared somewhere in this record, so the field
					// is added only when it never appeared.
					if (!bFound && sRecord.Trim().Length > 0)
					{
						//if the text snip token exist, replace it with the
						//tag, else add tag onto the end
						if (sRecord.IndexOf(constSnip) > -1)
						{
							sRecord = sRecord.Replace(constSnip.ToString(), sField);
						}
						else
						{
							sRecord = sRecord + sField + Environment.NewLine;
						}
						helpers.LogString(record_index.ToString(), "", sField, "Field Added:");
						lCount++;
					}
					else
					{
						// The placeholder is removed together with its line break, so no empty
						// line is left where it stood.
						sRecord = sRecord.Replace(constSnip + Environment.NewLine, "");
					}

					SW.WriteLine(sRecord);
					sRecord = "";
					// All per-record state is reset here so that one record's match cannot affect
					// the next.
					bFound = false;
					stillNotValidTag = false;
				}
				else
				{
					//Read text; try to write text; candidate not valid
					int chk = -1;
					try
					{
						// Match text wrapped in slashes is treated as a regular expression. A
						// pattern that fails to compile is caught below and counts as no match.
						if (sAdd.StartsWith("/") && sAdd.EndsWith("/"))
						{
							// if the string is a valid Regular Expression;
							Regex rx = new Regex(sAdd.Trim("/".ToCharArray()), RegexOptions.None);
							chk = rx.Matches(record).Count;
							// No regex matches is mapped to -1, so that both branches share the ">
							// -1 means found" test.
							if (chk == 0)
							{ chk = -1; }
						}
						else
						{
							chk = record.IndexOf(sAdd);
						}
					}
					catch
					{
						//not a valid RegEx, just set check to -1
						chk = -1;
					}

					if (chk > -1)
					{
						sRecord = sRecord + record + Environment.NewLine;
						bFound = true;
					}
					else
					{
						// Every non-blank line must be at least four characters long, with the tag
						// at positions 1 to 3 after "=", or Substring throws. Leader lines never
						// receive the placeholder.
						if (record.ToLower().Substring(1, 3) != "ldr" && (helpers.IsNumeric(sField.Substring(1, 3)) && helpers.IsNumeric(record.Substring(1, 3))))
						{
							//if carry on is true and we have found the tag in the preceding
							//line, add the tag and mark top process over until the
							//end of the file or a new tag is encountered
							if (Convert.ToInt32(sField.Substring(1, 3)) <= Convert.ToInt32(record.Substring(1, 3)) && stillNotValidTag == false && bFound == false)
							{
								sRecord = sRecord + constSnip + Environment.NewLine + record + Environment.NewLine;
								stillNotValidTag = true;
							}
							else
							{
								//just write out the current value
								sRecord = sRecord + record + Environment.NewLine;
							}
						}
						else if (record.ToLower().Substring(1, 3) != "ldr" && (!helpers.IsNumeric(sField.Substring(1, 3)) || helpers.IsNumeric(record.Substring(1, 3))))
						{
							//if not a tag then write record out
							if (stillNotValidTag == false && bFound == false)
							{
								sRecord = sRecord + constSnip + Environment.NewLine + record + Environment.NewLine;
								stillNotValidTag = true;
							}
							else
							{
								//just write out the current value
								sRecord = sRecord + record + Environment.NewLine;
							}
						}
						else
						{
							//just write out the current value
							sRecord = sRecord + record + Environment.NewLine;
						}
					}
				}
			}

			// This covers a record that ends at end of input without a closing blank line. Its log
			// number is one past the last counted record.
			if (sRecord.Trim().Length > 0)
			{
				//add a new field onto the end
				if (bFound == false)
				{
					if (sRecord.IndexOf(constSnip) > -1)
					{
						sRecord = sRecord.Replace(constSnip.ToString(), sField);
					}
					else
					{
						sRecord = sRecord + sField + Environment.NewLine;
					}
					helpers.LogString((record_index + 1).ToString(), "", sField, "Field Added:");
					lCount++;
				}
				else
				{
					sRecord = sRecord.Replace(constSnip.ToString(), "");
				}
			}
			SW.WriteLine(sRecord);

			SW.Close();
			SR.Close();

			return returnText.ToString();
		}


		/// <summary>
		/// This mirrors Add_If_Not_Present, with the test reversed: the field is added only to
		/// records in which the match text was found. Insertion uses the same tag-order
		/// placeholder.
		/// </summary>
		public string Add_If_Present(ref string sSource, ref string sField, ref string sAdd, bool RegEx, out int lCount, bool isFile = true)
		{
			string record = "";
			string sRecord = "";
			string constSnip = "{ADD_FIELD_IF_NOT_PRESENT}";
			bool bFound = false;
			bool stillNotValidTag = false;

			lCount = 0;

			if (sField.Trim().Length == 0)
				return "";

			// Does the file exist
			if (!File.Exists(sSource))
			{
				if (isFile)
					return "";
			}

			StringBuilder returnText = null;
			TextReader SR = null;
			TextWriter SW = null;
			long record_index = 0;
			if (isFile)
			{
				returnText = new StringBuilder(helpers.GenerateTempFile());
				SR = new StreamReader(sSource, this.FileEncoding, false);
				SW = new StreamWriter(returnText.ToString(), false, this.FileEncoding);
				helpers.PreserveTempFile(returnText.ToString());
			}
			else
			{
				if (parent_object != null)
					record_index = parent_object.by_record_task_index;

				returnText = new StringBuilder();
				SR = new StringReader(sSource);
				SW = new StringWriter(returnText);
			}

			while (SR.Peek() > -1)
			{
				record = SR.ReadLine();

				if ((record.Trim().Length == 0) || (SR.Peek() == -1))
				{
					if (sRecord.Trim().Length > 0)
						record_index++;

					// The field is added only when the match was found in this record. Otherwise
					// the placeholder and its line break are dropped.
					if (bFound && sRecord.Trim().Length > 0)
					{
						//if the text snip token exist, replace it with the
						//tag, else add tag onto the end
						if (sRecord.IndexOf(constSnip) > -1)
						{
							sRecord = sRecord.Replace(constSnip.ToString(), sField);
						}
						else
						{
							sRecord = sRecord + sField + Environment.NewLine;
						}
						helpers.LogString(record_index.ToString(), "", sField, "Field Added:");
						lCount = lCount + 1;
					}
					else
					{
						sRecord = sRecord.Replace(constSnip + Environment.NewLine, "");
					}

					SW.WriteLine(sRecord);
					sRecord = "";
					bFound = false;
					stillNotValidTag = false;
				}
				else
				{
					//Read text; try to write text; candidate not valid
					int chk = -1;
					try
					{
						if (sAdd.StartsWith("/") && sAdd.EndsWith("/"))
						{
							// if the string is a valid Regular Expression;
							Regex rx = new Regex(sAdd.Trim("/".ToCharArray()), RegexOptions.None);
							chk = rx.Matches(record).Count;
							if (chk == 0)
							{ chk = -1; }
						}
						else
						{
							chk = record.IndexOf(sAdd);
						}
					}
					catch
					{
						//not a valid RegEx, just set check to -1
						chk = -1;
					}

					if (chk > -1)
					{
						sRecord = sRecord + record + Environment.NewLine;
						bFound = true;
					}
					else
					{
						if ((record.ToLower().Substring(1, 3) != "ldr") && (helpers.IsNumeric(sField.Substring(1, 3)) && helpers.IsNumeric(record.Substring(1, 3))))
						{
							//if carry on is true and we have found the tag in the preceding
							//line, add the tag and mark top process over until the
							//end of the file or a new tag is encountered
							if ((Convert.ToInt32(sField.Substring(1, 3)) <= Convert.ToInt32(record.Substring(1, 3))) && stillNotValidTag == false && !(bFound == false))
							{
								sRecord = sRecord + constSnip + Environment.NewLine + record + Environment.NewLine;
								stillNotValidTag = true;
							}
							else
							{
								//just write out the current value
								sRecord = sRecord + record + Environment.NewLine;
							}
						}
						else if (record.ToLower().Substring(1, 3) != "ldr" && (!helpers.IsNumeric(sField.Substring(1, 3)) || helpers.IsNumeric(record.Substring(1, 3))))
						{
							//if not a tag then write record out
							if (stillNotValidTag == false && bFound)
							{
								sRecord = sRecord + constSnip + Environment.NewLine + record + Environment.NewLine;
								stillNotValidTag = true;
							}
							else
							{
								//just write out the current value
								sRecord = sRecord + record + Environment.NewLine;
							}
						}
						else
						{
							//just write out the current value
							sRecord = sRecord + record + Environment.NewLine;
						}
					}
				}

			}


			// The final record is handled the same way: add it if matched, or else strip the
			// placeholder.
			if ((sRecord.Trim().Length > 0) && !(bFound == false))
			{
				//add a new field onto the end
				if (sRecord.IndexOf(constSnip) > -1)
				{
					sRecord = sRecord.Replace(constSnip.ToString(), sField);
				}
				else
				{
					sRecord = sRecord + sField + Environment.NewLine;
				}
				helpers.LogString((record_index + 1).ToString(), "", sField, "Field Added:");
				lCount = lCount + 1;
			}
			else
			{
				sRecord = sRecord.Replace(constSnip, "");
			}

			SW.WriteLine(sRecord);

			SW.Close();
			SR.Close();

			return returnText.ToString();
		}


		#endregion

		#region "Add if not present functions - BATCH"
		/// <summary>
		/// This function adds fields into get a path if the that field doesn't
		/// exist
		/// </summary>
		/// <param name="sSource">Active temp file</param>
		/// <param name="sField">Field we're trying to add</param>
		/// <param name="lCount">Count of records</param>
		/// <param name="AddIfNotDup">This is a follow behavior so it allows the add.ini to produce a control field (i.e. a boolean attribute)</param>
		/// <returns>File path</returns>
		/// <remarks></remarks>
		public string Add_Fields_If_Not_Present(ref string sSource, ref string sField, out int lCount, bool AddIfNotDup = false, bool isFile = true)
		{
			string record = "";
			string sRecord = "";
			string constSnip = "{ADD_FIELD_IF_NOT_PRESENT}";
			bool bFound = false;
			bool stillNotValidTag = false;
			long record_index = 0;

			// sTempCmp holds the tag used for the ordering comparison. It starts at "000" so that
			// a filtered first line still has a numeric value to compare against.
			string sTempCmp = "000";
			string sTempCmp_old = "";

			lCount = 0;

			if (sField.Trim().Length == 0)
			{
				return "";
			}

			// Does the file exist
			if (!File.Exists(sSource))
			{
				if (isFile)
					return "";
			}

			StringBuilder returnText = null;
			TextReader SR = null;
			TextWriter SW = null;
			if (isFile)
			{
				returnText = new StringBuilder(helpers.GenerateTempFile());
				SR = new StreamReader(sSource, this.FileEncoding, false);
				SW = new StreamWriter(returnText.ToString(), false, this.FileEncoding);
				helpers.PreserveTempFile(returnText.ToString());
			}
			else
			{
				if (parent_object != null)
					record_index = parent_object.by_record_task_index;
				returnText = new StringBuilder();
				SR = new StringReader(sSource);
				SW = new StringWriter(returnText);
			}

			while (SR.Peek() > -1)
			{
				record = SR.ReadLine();

				if ((record.Trim().Length == 0) || (SR.Peek() == -1))
				{
					if (sRecord.Trim().Length > 0)
						record_index++;

					if (!(bFound) && !(sRecord.Trim().Length == 0))
					{
						//if the text snip token exist, replace it with the
						//tag, else add tag onto the end
						if (sRecord.IndexOf(constSnip) > -1)
						{
							sRecord = sRecord.Replace(constSnip.ToString(), sField);
						}
						else
						{
							sRecord = sRecord + sField + Environment.NewLine;
						}
						helpers.LogString(record_index.ToString(), "", sField, "Field Added:");
						lCount = lCount + 1;
					}
					else
					{
						sRecord = sRecord.Replace(constSnip + Environment.NewLine, "");
					}

					SW.WriteLine(sRecord);
					sRecord = "";
					bFound = false;
					stillNotValidTag = false;
					// After a record boundary the two comparison values are swapped back: sTempCmp
					// is empty and sTempCmp_old is "000". A later fallback through sTempCmp_old
					// therefore restarts at "000".
					sTempCmp = "";
					sTempCmp_old = "000";
				}
				else
				{
					// The tag check runs before the ordering checks, so a line with the same tag
					// is never used as the insertion point.
					if (record.Substring(1, 3) == sField.Substring(1, 3))
					{
						if (AddIfNotDup == true)
						{
							if (string.Compare(record, sField, true) == 0)
							{
								bFound = true;
							}

							sRecord = sRecord + record + Environment.NewLine;
						}
						else
						{
							sRecord = sRecord + record + Environment.NewLine;
							bFound = true;
						}
					}
					else if ((record.ToLower().Substring(1, 3) != "ldr") && (helpers.IsNumeric(sField.Substring(1, 3)) && helpers.IsNumeric(record.Substring(1, 3))))
					{
						//if filtering is turned on, then we want to
						//check if the filtered value is in the current
						//matchset.
						if (parent_object.Ignore_4_Insert.Length > 0)
						{
							sTempCmp_old = sTempCmp;
							sTempCmp = helpers._FilteredField(record.Substring(1, 3), Convert.ToInt32(sField.Substring(1, 3))).ToString();
							if (sTempCmp == "-1")
							{
								sTempCmp = sTempCmp_old;
								if (sTempCmp.Trim().Length == 0)
								{
									sTempCmp = "000";
								}
							}
							else
							{
								sTempCmp = sTempCmp.PadLeft(3, '0');
							}
						}
						else
						{
							sTempCmp = record.Substring(1, 3);
						}

						//if carry on is true and we have found the tag in the preceding
						//line, add the tag and mark top process over until the
						//end of the file or a new tag is encountered
						if ((Convert.ToInt32(sField.Substring(1, 3)) <= Convert.ToInt32(sTempCmp)) && stillNotValidTag == false && bFound == false)
						{
							sRecord = sRecord + constSnip + Environment.NewLine + record + Environment.NewLine;
							stillNotValidTag = true;
						}
						else
						{
							//just write out the current value
							sRecord = sRecord + record + Environment.NewLine;
						}
					}
					else if (record.ToLower().Substring(1, 3) != "ldr" && (!helpers.IsNumeric(sField.Substring(1, 3)) || helpers.IsNumeric(record.Substring(1, 3))))
					{
						//if not a tag then write record out
						if (stillNotValidTag == false && bFound == false)
						{
							sRecord = sRecord + constSnip + Environment.NewLine + record + Environment.NewLine;
							stillNotValidTag = true;
						}
						else
						{
							//just write out the current value
							sRecord = sRecord + record + Environment.NewLine;
						}
					}
					else
					{
						//just write out the current value
						sRecord = sRecord + record + Environment.NewLine;
					}
				}

			}
			if (sRecord.Trim().Length > 0)
			{
				//add a new field onto the end
				if (bFound == false)
				{
					if (sRecord.IndexOf(constSnip) > -1)
					{
						sRecord = sRecord.Replace(constSnip.ToString(), sField);
					}
					else
					{
						sRecord = sRecord + sField + Environment.NewLine;
					}
					helpers.LogString((record_index + 1).ToString(), "", sField, "Field Added:");
					lCount = lCount + 1;
				}
				else
				{
					sRecord = sRecord.Replace(constSnip.ToString(), "");
				}
			}

			SW.WriteLine(sRecord);

			SW.Close();
			SR.Close();

			return returnText.ToString();
		}

		#endregion

		#region "LDR Field Functions"
		public string LDR_AddField(ref string sSource, ref string sField, out int lCount, bool isFile = true)
		{
			// bFlag records that the leader field has already been placed in the current record.
			// It is cleared at each blank line.
			string record = "";
			bool bFlag = false;

			lCount = 0;
			if (!File.Exists(sSource))
			{
				if (isFile)
					return "";
			}

			if (sField.Length == 0)
			{
				return "";
			}

			StringBuilder returnText = null;
			TextReader SR = null;
			TextWriter SW = null;
			long record_index = 0;
			if (isFile)
			{
				returnText = new StringBuilder(helpers.GenerateTempFile());
				SR = new StreamReader(sSource, this.FileEncoding, false);
				SW = new StreamWriter(returnText.ToString(), false, this.FileEncoding);
				helpers.PreserveTempFile(returnText.ToString());
			}
			else
			{
				if (parent_object != null)
					record_index = parent_object.by_record_task_index;
				returnText = new StringBuilder();
				SR = new StringReader(sSource);
				SW = new StringWriter(returnText);
			}

			while (SR.Peek() > -1)
			{
				record = SR.ReadLine();
				if (record.Trim().Length == 0)
				{
					record = "";
					SW.WriteLine(record);
					bFlag = false;
				}
				else if (record.Substring(0, 4) != "=LDR" && record.Substring(0, 4) != "=000" && !bFlag)
				{
					record = sField + Environment.NewLine + record;
					SW.WriteLine(record);
					bFlag = true;
					helpers.LogString((record_index + 1).ToString(), "", sField, "LDR Field Added:");
					lCount++;
				}
				else
				{
					// Leader lines advance the record number that is used in the log.
					if (record.Substring(0, 4).ToUpper() == "=LDR" || record.Substring(0, 4) == "=000")
					{
						record_index++;
						bFlag = true;
					}
					SW.WriteLine(record);
				}
			}

			SW.Close();
			SR.Close();

			return returnText.ToString();
		}
		#endregion

		#region "Add Field Batch Functions"
		///<summary>
		///This function adds a field via a batch file
		///</summary>
		///<param name='sSource'>The source file path</param>
		///<param name='sField'>The field to match</param>
		///<param name='sBatchField'>The batch file to read from</param>
		///<returns>File path</returns>
		public string AddFieldBatch(ref string sSource, ref string sField, ref string sBatchField, int lCompare, out int lCount)
		{
			//check if the file already exists, if not, return the base file back.
			if (!File.Exists(sBatchField))
			{
				lCount = 0;
				return "";
			}

			//create a file reader
			StreamReader sr = new StreamReader(sBatchField, this.FileEncoding);
			string line = "";
			string newSource = sSource;
			string returnSource = "";
			string sFind = "";
			bool FullFlag = false;
			int lTotal = 0;
			lCount = 0;

			while (sr.Peek() > -1)
			{
				line = sr.ReadLine();
				if (line.Trim().Length > 0)
				{
					// A batch line that already starts with "=" is used as a whole field.
					// Otherwise it is made into a field from the given tag, two spaces and the
					// line: tag "500" with line "Note" gives "=500  Note".
					if (line.StartsWith("="))
					{
						sFind = line;
					}
					else
					{
						sFind = "=" + sField + "  " + line;
					}

					// lCount is overwritten by each pass, so the running total is kept separately
					// in lTotal.
					returnSource = AddField(ref newSource, ref sFind, lCompare, out lCount);
					lTotal = lTotal + lCount;

					if (returnSource.Trim().Length > 0)
					{
						//When we add fields, we want to clear the temp
						//file path so we clean up the useless temp files we've left
						if (newSource != sSource)
						{
							try
							{
								if (File.Exists(newSource))
								{
									File.Delete(newSource);
								}
							}
							catch { }
						}
						newSource = returnSource;
						FullFlag = true;
					}
				}
			}
			sr.Close();
			// An empty return with zero count means no pass produced output. The same applies when
			// the batch file is missing.
			if (FullFlag == true)
			{
				lCount = lTotal;
				helpers.PreserveTempFile(newSource);
				return newSource;
			}
			else
			{
				lCount = 0;
				return "";
			}
		}

		///<summary>
		///This function deletes a field via a batch file
		///</summary>
		///<param name='sSource'>The source file path</param>
		///<param name='sField'>The field to match</param>
		///<param name='sBatchField'>The batch file to read from</param>
		///<returns>File path</returns>
		public string DeleteFieldBatch(ref string sSource, ref string sField, ref string sBatchField, int lCompare, out int lCount)
		{
			//check if the file already exists, if not, return the base file back.
			if (!File.Exists(sBatchField))
			{
				lCount = 0;
				return "";
			}

			//create a file reader
			StreamReader sr = new StreamReader(sBatchField, this.FileEncoding);
			string line = "";
			string newSource = sSource;
			string returnSource = "";
			bool FullFlag = false;
			int lTotal = 0;
			lCount = 0;

			// Each non-blank batch line is used as the match text for a separate deletion pass,
			// chained through temp files as in AddFieldBatch.
			while (sr.Peek() > -1)
			{
				line = sr.ReadLine();
				if (line.Trim().Length > 0)
				{
					returnSource = DeleteField(ref newSource, ref sField, ref line, lCompare, out lCount);
					lTotal = lTotal + lCount;

					if (returnSource.Trim().Length > 0)
					{
						//clean up the temp file left by the previous pass
						if (newSource != sSource)
						{
							try
							{
								if (File.Exists(newSource))
								{
									File.Delete(newSource);
								}
							}
							catch { }
						}
						newSource = returnSource;
						FullFlag = true;
					}
				}
			}
			sr.Close();
			if (FullFlag == true)
			{
				lCount = lTotal;
				helpers.PreserveTempFile(newSource);
				return newSource;
			}
			else
			{
				lCount = 0;
				return "";
			}
		}
		#endregion

		#region "Delete Field Functions - General Action"
		///<summary>
		///This function deletes a field from a record
		///</summary>
		///<param name='sSource'>The source file path</param>
		///<param name='sField'>The field to match</param>
		///<param name='sFind'>Processing:: if is =* (should itterate that so that any length of *)
		///(processing0 = ignore {}, is it a $ command, is it a range command 
		///(processing1=$commandController;</param>
		///<returns>File path</returns>
		internal string DeleteField(ref string sSource, ref string sField, ref string sFind, int lCompare, out int lCount)
		{
			//returns a new file with the fields that match the criteria
			//removed
			return DeleteField(ref sSource, ref sField, ref sFind, lCompare, false, out lCount);
		}

		///<summary>
		///This function deletes a field from a record
		///</summary>
		///<param name='sSource'>The source file path</param>
		///<param name='sField'>The field to match</param>
		///<param name='sFind'>Processing:: if is =* (should itterate that so that any length of *)
		///(processing0 = ignore {}, is it a $ command, is it a range command 
		///(processing1=$commandController;</param>
		///<param name='bDedup'>If set to true, field becomes $a
		///<returns>File path</returns>
		internal string DeleteField(ref string sSource, ref string sField, ref string sFind, int lCompare, bool bDeDup, out int lCount)
		{
			return DeleteField(ref sSource, ref sField, ref sFind, lCompare, bDeDup, false, out lCount, true);
		}

		///<summary>
		///This function deletes a field from a record
		///</summary>
		///<param name='sSource'>The source file path</param>
		///<param name='sField'>The field to match</param>
		///<param name='sFind'>Processing:: if is =* (should itterate that so that any length of *)
		///(processing0 = ignore {}, is it a $ command, is it a range command 
		///(processing1=$commandController;</param>
		///<param name='bDedup'>If set to true, field becomes $a
		///<returns>File path</returns>
		public string DeleteField(ref string sSource, ref string sField, ref string sFind, int lCompare, bool bDeDup, bool bRemove, out int lCount, bool isFile = true)
		{
			return DeleteField(ref sSource, ref sField, ref sFind, lCompare, bDeDup, bRemove, false, out lCount, isFile);
		}

		///<summary>
		///This function deletes a field from a record
		///</summary>
		///<param name='sSource'>The source file path</param>
		///<param name='sField'>The field to match</param>
		///<param name='sFind'>Processing:: if is =* (should itterate that so that any length of *)
		///(processing0 = ignore {}, is it a $ command, is it a range command 
		///(processing1=$commandController;</param>
		///<param name='bDedup'>If set to true, field becomes $a
		///<returns>File path</returns>
		public string DeleteField(ref string sSource, ref string sField, ref string sFind, int lCompare, bool bDeDup, bool bRemove, bool byPosition, out int lCount, bool isFile = true)
		{
			return DeleteField(ref sSource, ref sField, ref sFind, lCompare, bDeDup, bRemove, byPosition, false, out lCount, isFile);
		}

		/// <summary>
		/// This deletes fields whose tag starts with sField, by match text, by pattern, by position
		/// in the record, or by invalid characters. It also removes duplicates (bDeDup), and can
		/// keep only the matching fields instead (bRemove).
		/// </summary>
		public string DeleteField(ref string sSource, ref string sField, ref string sFind, int lCompare, bool bDeDup, bool bRemove, bool byPosition, bool byInvalidChar, out int lCount, bool isFile = true)
		{
			string record = "";
			string[] findDesignation = null;
			string sDupOption = "";
			ArrayList sMatchValues = new ArrayList();
			ArrayList sDupValueHolder = new ArrayList();
			bool FirstMatch = false;
			bool allFlag = false;
			int lRecordIndex = 0;
			MatchCollection mc;
			long record_index = 0;
			string sSpecificDupe = "";

			// check if the find statement is specifically for dealing with
			// duplicates {me_dedup_option}
			if (bDeDup)
			{
				// The text after "{me_dedup_option}" names the value that decides which duplicate
				// survives a tie. Only the part before the marker is used as the match text.
				if (sFind.IndexOf("{me_dedup_option}") > -1)
				{
					string[] DupeSplit = sFind.Split("{me_dedup_option}");
					sFind = DupeSplit[0];
					sSpecificDupe = DupeSplit[1];
				}
			}

			// "*" means every field with the tag. With dedup it marks every later occurrence as a
			// duplicate of the first.
			if (sFind == "*")
			{
				sFind = "";
				allFlag = true;
			}

			if (sFind.Length > 0)
			{
				if (byPosition)
				{
					// Position lists such as "{1.3}" become "1,3". They are sorted as strings so
					// that BinarySearch, which uses the same ordering, can find a field's
					// position. Positions count from 1 within each record.
					sFind = sFind.Trim("{}".ToCharArray()).Replace(".", ",");
					findDesignation = sFind.Split(",".ToCharArray());
					Array.Sort(findDesignation, 0, findDesignation.Length);
					sFind = "";
				}
			}

			if (sFind.Length > 0)
			{
				// With dedup, a two-character "$x" match text names a subfield whose value is
				// compared, instead of the whole field.
				if (sFind.Length == 2)
				{
					if (sFind.StartsWith("$"))
					{
						//we should do a dedup on the postion
						//example: =650  $9$   65000$9ln or 650$9sn for $a
						if (bDeDup)
						{
							sDupOption = sFind.Substring(1);
							sFind = "";
						}
					}
				}
			}

			if (sField.Substring(0, 1) == "=")
			{
				sField = sField.Substring(1);
			}

			// "x" and "*" act as wildcards by being removed, leaving a prefix: "=6XX" becomes "6",
			// which matches every tag starting with 6.
			if (sField.ToLower().IndexOf("x") > -1)
			{
				sField = sField.ToLower().Replace("x", "");
			}

			if (sField.ToLower().IndexOf("*") > -1)
			{
				sField = sField.ToLower().Replace("*", "");
			}

			//create an array so that we are not processing the string each time
			List<string> sFieldMatches = new List<string>();
			// A "|" list of tags is matched in order. The first alternative is marked "a" and
			// later ones by their position number, and this mark is stored inside the dedup
			// markers.
			if (sField.IndexOf("|") > -1)
			{
				sFieldMatches.AddRange(sField.Split("|".ToCharArray()));
			}

			StringBuilder returnText = null;
			lCount = 0;

			if (!File.Exists(sSource))
			{
				if (isFile)
					return "";
			}

			TextReader SR = null;
			TextWriter SW = null;
			string sUpdatedRecord = "";

			if (isFile)
			{
				returnText = new StringBuilder(helpers.GenerateTempFile());
				SR = new StreamReader(sSource, this.FileEncoding, false);
				SW = new StreamWriter(returnText.ToString(), false, this.FileEncoding);
				helpers.PreserveTempFile(returnText.ToString());
			}
			else
			{
				if (parent_object != null)
					record_index = parent_object.by_record_task_index;
				returnText = new StringBuilder();
				SR = new StringReader(sSource);
				SW = new StringWriter(returnText);
			}

			//need a new flag to handle the delete
			bool isTargetField = false;
			// dCollector groups dedup markers by the position of the distinct value in
			// sMatchValues. Each entry is a tab-separated list holding one "{dup...}" first
			// occurrence and any "{dupmatch...}" repeats.
			Dictionary<int, string> dCollector = new Dictionary<int, string>(1);

			while (SR.Peek() > -1)
			{
				int iTagIndex = -1;
				string sTagIndex = "-1";
				isTargetField = false;
				record = SR.ReadLine();
				if (record.Trim().Length > 0)
				{
					if (record.ToLower().StartsWith("=ldr") || record.ToLower().StartsWith("=000"))
					{
						record_index++;
					}

					//check if the tag we're processing is a value that is valid
					if (record.Length >= 4)
					{
						//one is the field value the rest are also field values
						//what we're doing is trying to ignore the cases where
						//50000 would also pick out the 500 field
						if (sFieldMatches.Count == 0)
						{
							if (record.StartsWith("=" + sField))
							{
								iTagIndex = 0;
								sTagIndex = "a";
								isTargetField = true;
							}
						}
						else
						{
							foreach (string tagMatch in sFieldMatches)
							{
								iTagIndex++;
								if (record.StartsWith("=" + tagMatch))
								{
									if (iTagIndex == 0)
									{
										sTagIndex = "a";
									}
									else
									{
										sTagIndex = iTagIndex.ToString();
									}
									isTargetField = true;
									break;
								}
							}
							// A line that matches none of the listed tags gets "100". This mark is
							// only used when the line is a target, so it only appears in markers
							// written below.
							if (sTagIndex == "-1")
							{
								sTagIndex = "100";
							}
						}


						if (isTargetField)
						{
							// lRecordIndex counts target fields within the current record and is
							// what position deletion compares against.
							lRecordIndex++;
							if (sFind.Trim().Length == 0)
							{
								//check if the tag carries control instructions
								if (findDesignation != null && findDesignation.Length > 0)
								{
									//check if the lRecordIndex is within the
									//control instructions
									if ((Array.BinarySearch(findDesignation, 0, findDesignation.Length, lRecordIndex.ToString())) > -1)
									{
										helpers.LogString(record_index.ToString(),
														 "",
														 record,
														 "Deleted Field:");
										lCount++;
									}
									else
									{
										sUpdatedRecord = sUpdatedRecord + record + Environment.NewLine;
									}
								}
								else
								{
									if (bDeDup)
									{
										// Dedup never deletes directly. The first occurrence of a
										// value is wrapped as "{dup<mark>=...}" and repeats as
										// "{dupmatch<mark>=...}", and these are resolved when the
										// record ends.
										if (FirstMatch)
										{
											if (allFlag)
											{
												sUpdatedRecord = sUpdatedRecord + "{dupmatch" + sTagIndex + record + "}" + Environment.NewLine;
												// Under "*" every repeat is grouped under key 0
												// together with the first occurrence.
												if (dCollector.Count == 0 || dCollector[0] == null)
												{
													dCollector.Add(0, "");
												}
												dCollector[0] += "\t{dupmatch" + sTagIndex + record + "}";
											}
											else
											{
												string RecordExtracted = "";
												if (sFieldMatches.Count == 0)
												{
													//the ind value could be anything - we're going to add
													//the value exactly as is
													RecordExtracted = record.Trim();
												}
												else
												{
													// With a tag list, the compared value starts after
													// the first space, which removes the tag, so equal
													// values under different listed tags count as
													// duplicates.
													if (record.IndexOf(" ") > -1)
													{
														RecordExtracted = record.Substring(record.IndexOf(" ")).Trim();
													}
													else
													{
														RecordExtracted = record.Trim();
													}
												}

												if (sDupOption.Length != 0)
												{
													string[] fieldInstance = helpers.ExtractSubfield(record, sDupOption);
													if (fieldInstance != null)
													{
														RecordExtracted = fieldInstance[0];
													}
												}

												// A compare mode of 1 ignores case, so values are
												// lower-cased before they are looked up.
												if (lCompare == 1)
												{
													RecordExtracted = RecordExtracted.ToLower();
												}

												int lMatchPosition = sMatchValues.IndexOf(RecordExtracted);
												if (lMatchPosition > -1)
												{
													sDupValueHolder.Add(sMatchValues[lMatchPosition]);
													sUpdatedRecord = sUpdatedRecord + "{dupmatch" + sTagIndex + record + "}" + Environment.NewLine;
													dCollector[lMatchPosition] += "\t{dupmatch" + sTagIndex + record + "}";
												}
												else
												{
													sMatchValues.Add(RecordExtracted);
													sUpdatedRecord = sUpdatedRecord + "{dup" + sTagIndex + record + "}" + Environment.NewLine;
													if (!dCollector.ContainsKey(sMatchValues.Count - 1))
													{
														dCollector.Add(sMatchValues.Count - 1, "{dup" + sTagIndex + record + "}");
													}
												}
											}
										}
										else if (!FirstMatch)
										{
											if (!allFlag)
											{
												string RecordExtracted = "";
												if (sFieldMatches.Count == 0)
												{
													RecordExtracted = record.Trim();
												}
												else
												{
													if (record.IndexOf(" ") > -1)
													{
														RecordExtracted = record.Substring(record.IndexOf(" ")).Trim();
													}
													else
													{
														RecordExtracted = record.Trim();
													}
												}

												if (sDupOption.Length > 0)
												{
													string[] fieldInstance = helpers.ExtractSubfield(record, sDupOption);
													if (fieldInstance != null)
													{
														RecordExtracted = fieldInstance[0];
													}
												}

												if (lCompare == 1)
												{
													RecordExtracted = RecordExtracted.ToLower();
												}

												sMatchValues.Add(RecordExtracted);
											}
											sUpdatedRecord = sUpdatedRecord + "{dup" + sTagIndex + record + "}" + Environment.NewLine;
											if (!dCollector.ContainsKey(sMatchValues.Count - 1))
											{
												dCollector.Add(sMatchValues.Count - 1, "{dup" + sTagIndex + record + "}");
											}
											FirstMatch = true;
										}
									}
									else
									{
										// In invalid-character mode, only fields that fail the
										// Unicode check are deleted. The others are kept.
										if (byInvalidChar)
										{
											//if this != has a valid value - don't remove
											if (!helpers.IsLegalUnicode(record))
											{
												helpers.LogString(record_index.ToString(),
																	"",
																	record,
																	"Deleted Field:");
												lCount++;
											}
											else
											{
												sUpdatedRecord = sUpdatedRecord + record + Environment.NewLine;
											}
										}
										else
										{
											//else we should remove the value.
											helpers.LogString(record_index.ToString(),
																"",
																record,
																"Deleted Field:");
											lCount++;
										}
									}
								}
							}
							else
							{
								// With match text, the compare mode picks binary (exact), text
								// (ignore case) or regex matching. bRemove reverses the result, so
								// only matching fields are kept.
								switch (lCompare)
								{
									case (int)TextCompare.binary:
										if (record.IndexOf(sFind) > -1)
										{
											if (bDeDup == true && FirstMatch)
											{
												sUpdatedRecord = sUpdatedRecord + "{dupmatch" + sTagIndex + record + "}" + Environment.NewLine;
												dCollector[0] += "\t{dupmatch" + sTagIndex + record + "}";
											}
											else if(bDeDup == true && FirstMatch == false)
											{
												sDupValueHolder.Add(record);
												sUpdatedRecord = sUpdatedRecord + "{dup" + sTagIndex + record + "}" + Environment.NewLine;
												dCollector[0] = "{dup" + sTagIndex + record + "}";
												FirstMatch = true;
											}
											else
											{
												//Just remove it.
												if (bRemove == false)
												{
													helpers.LogString(record_index.ToString(),
																	 "",
																     record,
																	 "Deleted Field:");
													lCount++;
												}
												else
												{
													sUpdatedRecord = sUpdatedRecord + record + Environment.NewLine;
												}
											}
										}
										else
										{
											//flag for removal - do nothing; 
											if (bRemove == false)
											{
												sUpdatedRecord = sUpdatedRecord + record + Environment.NewLine;
											}
											else
											{
												helpers.LogString(record_index.ToString(),
																	"",
																	record,
																	"Deleted Field:");
												lCount++;
											}
										}
										break;
									case (int)TextCompare.text:
										if (record.ToLower().IndexOf(sFind.ToLower()) > -1)
										{
											if (bDeDup == true && FirstMatch)
											{
												sUpdatedRecord = sUpdatedRecord + "{dupmatch" + sTagIndex + record + "}" + Environment.NewLine;
												dCollector[0] += "\t{dupmatch" + sTagIndex + record + "}";
											}
											else if((bDeDup == true) && (FirstMatch == false))
											{
												sDupValueHolder.Add(record);
												sUpdatedRecord = sUpdatedRecord + "{dup" + sTagIndex + record + "}" + Environment.NewLine;
												dCollector[0] = "{dup" + sTagIndex + record + "}";
												FirstMatch = true;
											}
											else
											{
												//Just remove it.
												if(!bRemove)
												{
													helpers.LogString(record_index.ToString(),
																	 "",
																     record,
																	 "Deleted Field:");
													lCount++;
												}
												else
												{
													sUpdatedRecord = sUpdatedRecord + record + Environment.NewLine;
												}
											}
										}
										else
										{
											//flag for removal - do nothing; 
											if (bRemove == false)
											{
												sUpdatedRecord = sUpdatedRecord + record + Environment.NewLine;
											}
											else
											{
												helpers.LogString(record_index.ToString(),
																 "",
																 record,
																 "Deleted Field:");
												lCount++;
											}
										}
										break;
									case (int)TextCompare.regex:
										// The first regex match value is what gets stored and
										// compared for dedup. RegExSearch sorts the stored values
										// and checks them against the pattern.
										Regex rx = new Regex(sFind, RegexOptions.Singleline);
										mc = rx.Matches(record);
										if(mc.Count > 0)
										{
											string sholder = mc[0].Value;
											if(bDeDup == true)
											{
												if(FirstMatch == true)
												{
													sMatchValues.Sort();
													if (RegExSearch(ref sMatchValues, sFind, ref sDupValueHolder) == true)
													{
														sUpdatedRecord = sUpdatedRecord + "{dupmatch" + sTagIndex + record + "}" + Environment.NewLine;
														dCollector[0] += "\t{dupmatch" + sTagIndex + record + "}";
													}
													else
													{
														sUpdatedRecord = sUpdatedRecord + "{dup" + sTagIndex + record + "}" + Environment.NewLine;
														dCollector[0] = "{dup" + sTagIndex + record + "}";
														sMatchValues.Add(sholder);
													}
												}
												else
												{
													sMatchValues.Sort();
													if (RegExSearch(ref sMatchValues, sFind, ref sDupValueHolder) == true)
													{
														sUpdatedRecord = sUpdatedRecord + "{dupmatch" + sTagIndex + record + "}" + Environment.NewLine;
														dCollector[0] += "{dupmatch" + sTagIndex + record + "}";
													}
													else
													{
														sMatchValues.Add(sholder);
														sUpdatedRecord = sUpdatedRecord + "{dup" + sTagIndex + record + "}" + Environment.NewLine;
														dCollector[0] = "{dup" + sTagIndex + record + "}";
														FirstMatch = true;
													}
												}
											}
											else
											{
												//Just remove it.
												if(!bRemove)
												{
													helpers.LogString(record_index.ToString(),
																	 "",
																     record,
																	 "Deleted Field:");
													lCount++;
												}
												else
												{
													sUpdatedRecord = sUpdatedRecord + record + Environment.NewLine;
												}
											}
										}
										else
										{
											//flag for removal - do nothing; 
											if (bRemove == false)
											{
												sUpdatedRecord = sUpdatedRecord + record + Environment.NewLine;
											}
											else
											{
												helpers.LogString(record_index.ToString(),
																 "",
																 record,
																 "Deleted Field:");
												lCount++;
											}
										}
										break;
								}
							}
						}
						else
						{
							sUpdatedRecord = sUpdatedRecord + record + Environment.NewLine;
						}
					}
					else
					{
						sUpdatedRecord = sUpdatedRecord + record + Environment.NewLine;
					}
				}


				// The record ends at a blank line or the last line of input. That is where markers
				// are resolved and the record is written.
				if (record.Trim().Length == 0 || SR.Peek() == -1)
				{
					if (!string.IsNullOrEmpty(sUpdatedRecord))
					{
						if (bDeDup)
						{
							// First pass over each value group. A first occurrence whose value is
							// not held as a duplicate is unwrapped back to the plain field. Ties
							// involving the "a" tag decide whether the repeats are forced out, or
							// when sSpecificDupe is given, which one is kept.
							for (int lDC = 0; lDC < dCollector.Count; lDC++)
							{
								// check if deletions are going to be forced
								// flag if dupmatch0 has a tie in the record
								bool forceDeletion = false;

								// if there's a dup0 value with multiple values we need
								// to determine if any are "matches", see matches and if 
								// we have no winners then start over

								// but if we've specified a value with dedup option,
								// we're not going to deal with ties in the same way.

								string regex = "\\{dup[a0-9]*=.*\\}$";

								if (Regex.Matches(dCollector[lDC], regex).Count > 0)
								{
									foreach (string s in dCollector[lDC].TrimStart("\t".ToCharArray()).Split("\t".ToCharArray()))
									{
										if (s.IndexOf("{dupmatch") == -1)
										{
											string compareValue = s;
											// This removes the "{dup<mark>" prefix and the
											// trailing "}" to recover the original line.
											// "{dupa=650  x}" gives "=650  x".
											compareValue = compareValue.Substring(compareValue.IndexOf("="));
											compareValue = compareValue.Substring(0, compareValue.LastIndexOf("}"));
											if (IsInMatchValue(ref sDupValueHolder, compareValue) == false)
											{
												sUpdatedRecord = sUpdatedRecord.Replace(s, compareValue);
											}
											else
											{
												//the dup value is also part of a dupmatch vector; when
												//the values are this close, the duplicate designations
												//have to match for the dedup to process.

												if (s.IndexOf("{dupa") > -1)
												{
													if (sSpecificDupe.Length > 0)
													{
														//But only if that Dedup Value exists
														if (lCompare == 1)//ignore case
														{
															// With a specific dedup value, a tied first
															// occurrence that lacks that value is deleted so a
															// repeat can survive. The comparison follows the
															// same case, binary or regex mode.
															if (compareValue.ToLower().IndexOf(sSpecificDupe.ToLower()) == -1)
															{
																sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
																lCount++;
																helpers.LogString(record_index.ToString(),
																	 "",
																	 s,
																	 "Deleted Duplicate Field (Debug Info: Step 0):");
																continue;
															}
														}
														else if (lCompare == 0)
														{
															if (compareValue.IndexOf(sSpecificDupe) == -1)
															{
																sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
																lCount++;
																helpers.LogString(record_index.ToString(),
																	 "",
																	 s,
																	 "Deleted Duplicate Field (Debug Info: Step 0):");
															}
														}
														else if (lCompare == 2)
														{
															if (Regex.IsMatch(compareValue, sSpecificDupe) == false)
															{
																sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
																lCount++;
																helpers.LogString(record_index.ToString(),
																	 "",
																	 s,
																	 "Deleted Duplicate Field (Debug Info: Step 0):");
															}
														}
														forceDeletion = false;
														helpers.LogString(record_index.ToString(),
																	 "",
																	 s,
																	 "dedup tie found...prepping: Step 0.1a");
													}
													else
													{
														//these are really not going to get counted....
														sUpdatedRecord = sUpdatedRecord.Replace(s, compareValue);
														forceDeletion = true;
													}
												}
												else
												{
													//leave match; we don't care. However if the dedup
													//value matches duplicatecases; we should dedup value for those values
													if (sSpecificDupe.Length > 0)
													{
														//Only if the dedupValue exists
														if (lCompare == 1)
														{
															if (compareValue.ToLower().IndexOf(sSpecificDupe.ToLower()) > -1)
															{
																sUpdatedRecord = sUpdatedRecord.Replace(s, compareValue);
															}
															else
															{
																sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
																lCount++;
																helpers.LogString(record_index.ToString(),
																	 "",
																	 s,
																	 "Deleted Duplicate Field (Debug Info: Step 0):");
															}
														}
														else if (lCompare == 0)
														{
															if (compareValue.IndexOf(sSpecificDupe) > -1)
															{
																sUpdatedRecord = sUpdatedRecord.Replace(s, compareValue);
															}
															else
															{
																sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
																lCount++;
																helpers.LogString(record_index.ToString(),
																	 "",
																	 s,
																	 "Deleted Duplicate Field (Debug Info: Step 0):");
															}
														}
														else if (lCompare == 2 && Regex.IsMatch(compareValue, sSpecificDupe) == true)
														{
															sUpdatedRecord = sUpdatedRecord.Replace(s, compareValue);
														}
														else
														{
															sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
															lCount++;
															helpers.LogString(record_index.ToString(),
																 "",
																 s,
																 "Deleted Duplicate Field (Debug Info: Step 0):");
														}
													}
													else
													{
														sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
														lCount++;
														helpers.LogString(record_index.ToString(),
																	 "",
																	 s,
																	 "Deleted Duplicate Field (Debug Info: Step 0):");
													}
												}
											}
										}
										else
										{
											//Fields with opening dupa force the deletion of the
											//dupmatcha values, unless a dedup value was given
											if (s.IndexOf("{dupa") > -1)
											{
												if (sSpecificDupe.Length > 0)
												{
													forceDeletion = false;
													helpers.LogString(record_index.ToString(),
																	 "",
																	 s,
																	 "dedup tie found...prepping: Step 0.1b");
												}
												else
												{
													forceDeletion = true;
												}
											}
										}
									}
								}

								//Marking dupmatch will result in a remove (except in the tie for zero cases)
								//dupmatch0 => force remove if the dupvalue doesn't exist
								string sNewData;
								int nDupMatchProcessed = 0;
								regex = "\\{dupmatch[a0-9]*.*\\}$";
								if (Regex.Matches(dCollector[lDC], regex, RegexOptions.None).Count > 0)
								{
									foreach (string s in dCollector[lDC].TrimStart("\t".ToCharArray()).Split("\t".ToCharArray()))
									{
										if (s.IndexOf("{dupmatch") > -1)
										{
											if (s.IndexOf("{dupmatcha=") > -1 && (forceDeletion != false))
											{
												sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
												lCount++;
												helpers.LogString(record_index.ToString(),
																 "",
																 s,
																 "Deleted Duplicate Field (Debug Info: Step 1): ");
											}
											else if (s.IndexOf("{dupmatcha=") > -1 && forceDeletion == false && nDupMatchProcessed > 0)
											{
												//delete values
												sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
												lCount++;
												helpers.LogString(record_index.ToString(),
																  "",
																  s,
																  "Deleted Duplicate Field (Debug Info: Step 2):");
											}
											else if (s.IndexOf("{dupmatcha=") > -1 && forceDeletion == false && nDupMatchProcessed == 0)
											{
												string replaceValue = s;
												replaceValue = replaceValue.Substring(replaceValue.IndexOf("="));
												replaceValue = replaceValue.Substring(0, replaceValue.LastIndexOf("}"));
												if (sSpecificDupe.Length > 0)
												{
													helpers.LogString(record_index.ToString(),
																  "",
																  s,
																  "dedup tie found...prepping: Step 0.1c");
													//if the specific dupe value doesn't exist for this record, remove it
													if (lCompare == 1)//ignore case
													{
														if (replaceValue.ToLower().IndexOf(sSpecificDupe.ToLower()) == -1)
														{
															sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
															lCount++;
															helpers.LogString(record_index.ToString(),
																 "",
																 s,
																 "Deleted Duplicate Field (Debug Info: Step 1.a):");
															continue;
														}
													}
													else if (lCompare == 0)
													{
														if (replaceValue.IndexOf(sSpecificDupe) == -1)
														{
															//the specific dupe is not found
															sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
															lCount++;
															helpers.LogString(record_index.ToString(),
																 "",
																 s,
																 "Deleted Duplicate Field (Debug Info: Step 1.a):");
															continue;
														}
													}
													else if (lCompare == 2)
													{
														if (Regex.IsMatch(replaceValue, sSpecificDupe) == false)
														{
															sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
															lCount++;
															helpers.LogString(record_index.ToString(),
																	 "",
																	 s,
																	 "Deleted Duplicate Field (Debug Info: Step 1.a):");
															continue;
														}
													}
												}

												//strip other instances
												sUpdatedRecord = sUpdatedRecord.Replace(s, replaceValue);
												nDupMatchProcessed++;
											}
											else
											{
												//delete values
												sUpdatedRecord = sUpdatedRecord.Replace(s + Environment.NewLine, "");
												lCount++;
												helpers.LogString(record_index.ToString(),
																  "",
																  s,
																  "Deleted Duplicate Field (Debug Info: Step 3):");
											}
										}
									}
								}

							}

							// Any marker still present is unwrapped, so no "{dup" text reaches the
							// output.
							for (int lDC = 0; lDC < dCollector.Count; lDC++)
							{
								//Cleanup leftovers
								string dupCheck = "\\{dup[a0-9]*=.*\\}$";
								if (Regex.Matches(dCollector[lDC], dupCheck).Count > 0)
								{
									foreach (string s in dCollector[lDC].TrimStart("\t".ToCharArray()).Split("\t".ToCharArray()))
									{
										string sreplaceValue = s;
										sreplaceValue = sreplaceValue.Substring(sreplaceValue.IndexOf("="));
										sreplaceValue = sreplaceValue.Substring(0, sreplaceValue.LastIndexOf("}"));
										sUpdatedRecord = sUpdatedRecord.Replace(s, sreplaceValue);
									}
								}
							}
						}

						SW.WriteLine(sUpdatedRecord);

						//reset the internal parameters for the next instance
						sUpdatedRecord = "";
						// All dedup and position state is per record and is cleared here, whether
						// or not the record produced output.
						FirstMatch = false;
						lRecordIndex = 0;
						sMatchValues.Clear();
						sDupValueHolder.Clear();
						dCollector.Clear();
					}
					else
					{
						sUpdatedRecord = "";
						FirstMatch = false;
						lRecordIndex = 0;
						sMatchValues.Clear();
						sDupValueHolder.Clear();
						dCollector.Clear();
					}
				}
			}
			SR.Close();
			SW.Close();

			return returnText.ToString();
		}

		/// <summary>
		/// A needle counts as held when it equals a stored value or contains one as a substring:
		/// "=650  abc" is held if "abc" is stored. The list is sorted in place so that BinarySearch
		/// works.
		/// </summary>
		private bool IsInMatchValue(ref ArrayList match_holder, string needle)
		{
			match_holder.Sort();
			if (match_holder.BinarySearch(needle) > -1)
				return true;

			foreach (string sItem in match_holder)
			{
				if (needle.IndexOf(sItem) > -1)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Only the first stored value matching the pattern is added to match_holder, and true is
		/// returned at once.
		/// </summary>
		private bool RegExSearch(ref ArrayList tmp_holder, string sFind, ref ArrayList match_holder)
		{
			int n = tmp_holder.Count;
			for (int i = 0; i < n; i++)
			{
				if (Regex.IsMatch((string)tmp_holder[i], sFind, RegexOptions.None))
				{
					match_holder.Add((string)tmp_holder[i]);
					return true;
				}
			}
			return false;
		}
		#endregion

		#region "Add Field Functions - General Action"
		internal string AddField(ref string sSource, ref string sField, int lOptions, out int lCount)
		{
			lCount = 0;
			return AddField(ref sSource, ref sField, lOptions, "", out lCount);
		}

		public string AddField(ref string sSource, ref string sField, int lOptions, string sAddOptions, out int lCount, bool isFile = true)
		{
			string record = "";
			int inField = 0;
			int exField = 0;
			bool hasBeenAdded = false;
			bool isLdrThere = false;

			// Functions inside the field text are expanded before the empty check, so a field that
			// expands to nothing adds nothing.
			sField = helpers.Expand_Functions(sField);
			lCount = 0;

			if (!File.Exists(sSource))
			{
				if (isFile)
					return "";
			}

			if (sField.Trim().Length == 0)
				return "";

			//New !Dup / Dup Rules
			if (lOptions == 101)
			{
				return Add_Fields_If_Not_Present(ref sSource, ref sField, out lCount, false, isFile);
			}
			else if (lOptions == 108)
			{
				return Add_Fields_If_Not_Present(ref sSource, ref sField, out lCount, true, isFile);
			}
			else if (lOptions == 106)
			{
				//Add if present / add if not present: a match value starting
				//with NOT adds the field when there is no match
				bool isRx = false;
				bool boolNot = false;

				//if the match value is a regular expression
				if (sAddOptions.StartsWith("/") && sAddOptions.EndsWith("/"))
				{
					isRx = true;
				}

				//if it starts with NOT
				if (isRx && sAddOptions.StartsWith("/NOT "))
				{
					boolNot = true;
				}
				else if (isRx == false && sAddOptions.StartsWith("NOT "))
				{
					boolNot = true;
				}

				if (boolNot)
				{
					return Add_If_Not_Present(ref sSource, ref sField, ref sAddOptions, isRx, out lCount, isFile);
				}
				else
				{
					return Add_If_Present(ref sSource, ref sField, ref sAddOptions, isRx, out lCount, isFile);
				}
			}


			// Leader or "000" fields follow their own rule: once per record, before the first
			// non-leader line.
			if (sField.Substring(0, 4) == "=000" || sField.ToUpper().Substring(0, 4) == "=LDR")
			{
				return LDR_AddField(ref sSource, ref sField, out lCount, isFile);
			}
			else if (helpers.IsNumeric(sField.Substring(1, 3)))
			{
				inField = Convert.ToInt32(sField.Substring(1, 3));
			}
			else
			{
				// Non-numeric tags sort as 1000, after every numeric tag, so they are only placed
				// by lines whose tag is also non-numeric.
				inField = 1000;
			}

			StringBuilder returnText = new StringBuilder();
			TextReader SR = null;
			TextWriter SW = null;
			long record_index = 0;
			if (isFile)
			{
				returnText.Append(helpers.GenerateTempFile());
				SR = new StreamReader(sSource, this.FileEncoding, false);
				SW = new StreamWriter(returnText.ToString(), false, this.FileEncoding);
				helpers.PreserveTempFile(returnText.ToString());
			}
			else
			{
				if (parent_object != null)
					record_index = parent_object.by_record_task_index;
				returnText.Clear();
				SR = new StringReader(sSource);
				SW = new StringWriter(returnText);
			}

			while (SR.Peek() > -1)
			{
				record = SR.ReadLine();
				if (record.Trim().Length == 0 || SR.Peek() == -1)
				{
					// A record whose field was not placed gets it at its end, but only if a leader
					// line was seen. Records without a leader are passed through unchanged.
					if (!hasBeenAdded && isLdrThere != false)
					{
						isLdrThere = false;
						record = sField + Environment.NewLine;
						SW.WriteLine(record);
						helpers.LogString(record_index.ToString(),
																 "",
																 sField,
																 "Added Field:");
						lCount++;
					}
					else if (isLdrThere)
					{
						isLdrThere = false;
						record = "";
						SW.WriteLine(record);
					}
				}
				else if (record.ToUpper().Substring(0, 4) == "=LDR" || record.Substring(0, 4) == "=000")
				{
					record_index++;
					hasBeenAdded = false;

					//a new record starts at the leader
					isLdrThere = true;
					SW.WriteLine(record);
				}
				else
				{
					// If the insert filter returns -1, the previous line's comparison value is
					// reused. The first line of a record falls back to 0.
					int spareValue = exField;
					exField = 0;

					//look two values; spin one down if ignore4insert is flagged
					if (helpers.IsNumeric(record.Substring(1, 3)))
					{
						if (parent_object.Ignore_4_Insert.Length > 0)
						{
							exField = helpers._FilteredField(record.Substring(1, 3), inField);
							if (exField == -1)
							{
								exField = spareValue;
							}
						}
						else
						{
							exField = Convert.ToInt32(record.Substring(1, 3));
						}
					}
					else
					{
						exField = 1000;
					}

					//the 105 flag makes sure the field is added
					//pre, in and post fields are determined by the last viable value.

					if (inField <= exField && lOptions == 100)
					{
						if (!hasBeenAdded)
						{
							record = sField + Environment.NewLine + record;
							SW.WriteLine(record);
							helpers.LogString(record_index.ToString(),
																 "",
																 sField,
																 "Added Field:");
							hasBeenAdded = true;
							lCount++;
						}
						else
						{
							SW.WriteLine(record);
						}

					}
					else if ((exField != 1000) && inField < exField && lOptions == 105)
					{
						if (!hasBeenAdded)
						{
							record = sField + Environment.NewLine + record;
							SW.WriteLine(record);
							helpers.LogString(record_index.ToString(),
																 "",
																 sField,
																 "Added Field:");
							hasBeenAdded = true;
							lCount++;
						}
						else
						{
							SW.WriteLine(record);
						}
					}
					else if (inField <= exField && lOptions != 105)
					{
						if (!hasBeenAdded)
						{
							// Options other than 100 and 105 place the field after the first line
							// whose tag is equal or higher, not before it.
							record = record + Environment.NewLine + sField;
							SW.WriteLine(record);
							helpers.LogString(record_index.ToString(),
																 "",
																 sField,
																 "Added Field:");
							hasBeenAdded = true;
							lCount++;
						}
						else
						{
							SW.WriteLine(record);
						}
					}
					else
					{
						SW.WriteLine(record);
					}
				}

			}
			// When input ends with no trailing blank line, the final record still gets its field,
			// provided it began with a leader.
			if (!(hasBeenAdded))
			{
				if (isLdrThere != false)
				{
					SW.WriteLine(sField);
					helpers.LogString(record_index.ToString(),
															 "",
															 sField,
															 "Added Field:");
					lCount++;
				}
			}
			SW.Close();
			SR.Close();

			return returnText.ToString();
		}
        #endregion
    }
}
