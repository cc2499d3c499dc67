/*
 * Applies line-by-line edits to records held as text. In that text each field line begins with a
 * tag such as "=245", and lines starting "=ldr" or "=000" (any case) open a record. Data fields
 * carry subfields after '$' marks, each led by a one-character code. Most public methods take
 * either a file path (isFile true) or the text itself in sSource, write each kept line to a temp
 * file or a StringBuilder, and return that path or the built text. The editing methods count
 * changes in lCount, keep a record index that rises at each leader line, and report changes to
 * helpers.LogString. FileEncoding must be set before any file-mode call, because it is used both
 * to read and to write.
 */
using static meedit60.meedit60;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace meedit60
{

	/// <summary>
	/// Between calls it keeps only the encoding and the parent reference; every method builds its
	/// own reader and writer, so calls share no line state.
	/// </summary>
	internal class EditSubfield 
	{

        /// <summary>
        /// Encoding handed to every StreamReader and StreamWriter in file mode; those constructors
        /// reject null, so it has to be set through FileEncoding before the first file-mode call.
        /// </summary>
        private System.Text.Encoding pEncoding;
        /// <summary>
        /// Read only in text mode, to start the record index at by_record_task_index so logged
        /// record numbers continue from that value; when null the index starts at 0.
        /// </summary>
        internal meedit60 parent_Object;

        public EditSubfield()
        {
        }

		public System.Text.Encoding FileEncoding 
		{
			get	{	return pEncoding;	}
			set	{	pEncoding = value;	}
		}
		/// <summary>
		/// File-only cleanup: copies sSource to a new temp file, dropping subfields that have no
		/// data and fields left with no content, and returns the temp path, or "" when sSource does
		/// not exist. lCount is not a tally: it becomes 1 once any non-blank line is written and
		/// stays 0 otherwise.
		/// </summary>
		public string RemoveEmptyField_Subfield(ref string sSource, out int lCount)
		{
			string sTemp = "" ;
			string returnValue = "" ;
            lCount = 0;

            if (File.Exists(sSource) == false)
			{
				return "";
			}
			// The output path is chosen before any reading, so a path is returned even when no
			// line survives.
			returnValue = helpers.GenerateTempFile();
			helpers.PreserveTempFile(returnValue);

            System.IO.Stream oFile = new System.IO.FileStream(sSource,System.IO.FileMode.Open,System.IO.FileAccess.Read);
			System.IO.StreamReader oSR = new System.IO.StreamReader(oFile,FileEncoding);
			System.Text.UTF8Encoding oEncoding = new UTF8Encoding(false);


            System.IO.StreamWriter oSW = new System.IO.StreamWriter(returnValue,false, FileEncoding);
			while (oSR.Peek() > -1)
			{
				sTemp = oSR.ReadLine();
				// Whitespace-only lines are written as true empty lines rather than dropped.
				if (sTemp.Trim().Length == 0)	{
					sTemp = "";
					oSW.WriteLine(sTemp);
				}
				else
                {
					// Non-blank lines of four characters or fewer fall through every branch and
					// are not written at all.
					if (sTemp.Length > 4)
					{
						// Characters 1 to 3 are the tag after '='; a numeric tag above 9 takes
						// this branch, while tags 000 to 009 and non-numeric tags such as LDR take
						// the branch below with a shorter length limit.
						if (helpers.IsNumeric(sTemp.Substring(1, 3)) && Convert.ToInt32(sTemp.Substring(1, 3)) > 9)
						{
							if (sTemp.IndexOf("$") > -1)
							{
								// Piece 0, the text before the first '$', is always kept; each
								// later piece is kept only when it holds a code plus at least one
								// data character. Example: "=245  10$a$bTitle" splits into "=245
								// 10", "a" and "bTitle", and is rebuilt as "=245  10$bTitle".
								string[] fData = sTemp.Split("$".ToCharArray());
								sTemp = fData[0];
                            for (int i = 1, loopTo = fData.Length - 1; i <= loopTo; i++)
                            {
                                if (fData[i].Length >= 2)
                                {
                                    sTemp = sTemp + "$" + fData[i];
                                }
                            }

                            // If no subfield survived the filter, the whole field is dropped.
                            if (sTemp.IndexOf("$") == -1)
                            {
                                sTemp = "";
                            }
                        }
                        else if (sTemp.Length <= 8)
							{
								// A field of this kind with no '$' is dropped at eight characters
								// or fewer, so "=245  10" with exactly eight characters goes.
								sTemp = "";
							}
						}
						else
                        {
							// Same subfield filtering as above, for tags 000 to 009 and
							// non-numeric tags.
							if (sTemp.IndexOf("$") > -1)
							{
								string[] fData = sTemp.Split("$".ToCharArray());
								sTemp = fData[0];
                            for (int i = 1, loopTo1 = fData.Length - 1; i <= loopTo1; i++)
                            {
                                if (fData[i].Length >= 2)
                                {
                                    sTemp = sTemp + "$" + fData[i];
                                }
                            }

                            if (sTemp.IndexOf("$") == -1)
                            {
                                sTemp = "";
                            }
                        }
                        else if (sTemp.Length <= 6)
							{
								// Without '$' these lines are dropped at six characters or fewer,
								// e.g. "=008  " with nothing after the two spaces.
								sTemp = "";
							}
						}
						// Every surviving line sets lCount to 1 rather than adding to it.
						if (sTemp != "")
						{
							oSW.WriteLine(sTemp);
							lCount = 1;
						}
					}
				}
			}
			oSW.Close();
			oSR.Close();
			oFile.Close();
			return returnValue;
		}

		/// <summary>
		/// Returns "" when the input file is missing or fewer than four arguments are given, passes
		/// bracketed subfield lists to Edit_Subfield_Ex, and otherwise rewrites each line whose tag
		/// matches. lOptions[0] is the mode flag and lOptions[1] the TextCompare value. Lines
		/// without '$' receive a separate, line-wide edit.
		/// </summary>
		public string Edit_Subfield(ref string sSource, ref string[] sargs, ref int[] lOptions, out int lCount, bool isFile=true)
		{
            /* sargs[0] is the field to edit
             * sargs[1] is the subfield
             * sargs[2] is the text to be editted
             * sargs[3] is the new text to be inserted in to the edittext position */
             string sEncoding = "";
             string sTemp = "";
             string sField = "";
             string sData = "";
             string sFind = "";
             string sOut = "";

             string[] sTempArray;
             bool blnInsertData = false;
             // Flag 101 adds the subfield only when it is missing, 102 always adds it, and other
             // values below 101 edit in place; values of 102 or more skip every in-place edit.
             int lFlag = lOptions[0];
             int lCompareType = lOptions[1];
             int lIndex = 0;
             // Number of leading characters compared against the tag; 4 covers '=' plus a
             // three-character tag.
             int lSearchCount = 4;
             lCount = 0;

             // Only file mode checks that sSource exists; in text mode sSource is the record text
             // itself.
             if (isFile) {
                if (File.Exists(sSource) == false) {
                    return "";
                }
            }

            if (sargs.Length < 4) {
                return "";
            }

			sOut = helpers.Expand_Functions(sOut);
            sField = sargs[0];
			sData = sargs[1];
			sFind = sargs[2]; /* Data to be removed */
			sOut =  sargs[3]; /* Data to be added */

			if (sData.IndexOf("[") > -1) {
                return Edit_Subfield_Ex(ref sSource, ref sargs, ref lOptions, out lCount, isFile);
			}

			// A '*' or 'x' (either case) in the tag is a wildcard, and only the characters before
			// it are compared. Example: "=6xx" gives lSearchCount 2 and compareData "=6", so every
			// tag starting with 6 matches. Every non-blank line must be at least lSearchCount
			// characters long, or the Substring test below throws.
			string compareData = sField;
			if ((sField.ToLower().IndexOf("*") > -1)) {
				lSearchCount = sField.ToLower().IndexOf("*");
				compareData = sField.Substring(0, lSearchCount);
			} else if (sField.ToLower().IndexOf("x") > -1) {
				lSearchCount = sField.ToLower().IndexOf("x");
				compareData = sField.Substring(0, lSearchCount);
			}

			// In file mode oSB holds only the temp file path, which is what gets returned; in text
			// mode it collects the output text itself.
			StringBuilder oSB = null;
           
			TextReader oReader = null;
            TextWriter oWriter = null;
			long i_task_index = 0;

			if (isFile)
			{
					oSB = new System.Text.StringBuilder(helpers.GenerateTempFile());
					helpers.PreserveTempFile(oSB.ToString());
					oReader = new StreamReader(sSource, FileEncoding, false);
					oWriter = new StreamWriter(oSB.ToString(), false, FileEncoding);
			}
			else
			{
                if (parent_Object != null)
                {
                    i_task_index = parent_Object.by_record_task_index;
                }

				oSB = new StringBuilder();
				oReader= new StringReader(sSource);
				oWriter = new StringWriter(oSB);
			}


            int initCount = 0;

			while (oReader.Peek() > -1)
			{
				sTemp = oReader.ReadLine();
				
				// The record index rises on a leader line before any edit, so each log entry
				// carries the number of the record it belongs to.
				if (sTemp.ToLower().StartsWith("=ldr") || sTemp.ToLower().StartsWith("=000")) { i_task_index++; }

				if (sTemp.Trim().Length == 0) 
				{
					sTemp = "";
                    oWriter.WriteLine(sTemp);
				} 
				else if (sTemp.Substring(0, lSearchCount) == compareData) 
				{
                    // initCount lets the log call below fire only when this line raised lCount.
                    initCount = lCount;
					if (sTemp.IndexOf("$") > -1)
					{
						// Splitting on '$' gives piece 0 (text before the first '$') and one piece
						// per subfield, whose first character is the code; the pieces are joined
						// with '$' again below.
						sTempArray = sTemp.Split("$".ToCharArray());
                        for (int i = 0, loopTo = sTempArray.Length - 1; i <= loopTo; i++)
                        {
                            // An empty piece, from "$$" or a trailing '$', ends the scan of this
                            // line; later pieces are written unchanged.
                            if (sTempArray[i].Length < 1)
                            {
                                break;
                            }

                            // char.Parse throws unless sData is exactly one character. Piece 0 is
                            // tested too but normally starts with '='.
                            if (sTempArray[i][0].Equals(char.Parse(sData)) && lFlag < 102)
                            {
                                // A blank search text replaces the whole subfield content and
                                // keeps the code: "aOld" with sOut "New" becomes "aNew". Flag 101
                                // changes nothing here and only records that the subfield exists.
                                if (sFind.Trim().Length == 0)
                                {
                                    if (lFlag != 101)
                                    {
                                        sTempArray[i] = sTempArray[i][0].ToString() + sOut;
                                        lCount++;
                                    }

                                    blnInsertData = true;
                                }
                                else
                                {
                                    if (lFlag != 101)
                                    {
                                        string sBiasSetting = "";
                                        // The first two characters of sFind select a position mode
                                        // ("^b", "^e" or "^c"); anything else is a plain search.
                                        // Regex comparison clears the selector so such text is
                                        // used as a pattern.
                                        if ((sFind.Length >= 2))
                                            sBiasSetting = sFind.Substring(0, 2);
                                        else
                                            sBiasSetting = sFind;
                                        
                                        if (lCompareType == Convert.ToInt32(TextCompare.regex))
                                        {
                                            sBiasSetting = "";
                                        }

                                        switch (sBiasSetting)
                                        {
                                            // Puts sOut right after the code. With text after
                                            // "^b", that text must occur somewhere in the content
                                            // (case-sensitive for binary; other types lowercase
                                            // only the content, not the search text), and the
                                            // piece then keeps only what follows its first
                                            // sFind.Length characters.
                                            case "^b":
                                                {
                                                    if (sFind.Trim().Length > 2)
                                                    {
                                                        if (lCompareType == Convert.ToInt32(TextCompare.binary))
                                                        {
                                                            if (sTempArray[i].Substring(1).IndexOf(sFind.Substring(2)) > -1)
                                                            {
                                                                sTempArray[i] = sTempArray[i][0].ToString() + sOut + sTempArray[i].Substring(sFind.Length);
                                                                lCount++;
                                                            }
                                                        }
                                                        else if (sTempArray[i].Substring(1).ToLower().IndexOf(sFind.Substring(2)) > -1)
                                                        {
                                                            sTempArray[i] = sTempArray[i][0].ToString() + sOut + sTempArray[i].Substring(sFind.Length);
                                                            lCount++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Bare "^b": "aCat" with sOut "The " becomes "aThe
                                                        // Cat".
                                                        sTempArray[i] = sTempArray[i][0].ToString() + sOut + sTempArray[i].Substring(1);
                                                        lCount++;
                                                    }

                                                    break;
                                                }

                                            // Appends sOut. With text after "^e", that text must
                                            // occur in the content, and as many characters as it
                                            // has are cut from the end before sOut is added.
                                            case "^e":
                                                {
                                                    if ((sFind.Trim().Length > 2))
                                                    {
                                                        if ((lCompareType == Convert.ToInt32(TextCompare.binary)))
                                                        {
                                                            if ((sTempArray[i].Substring(1).LastIndexOf(sFind.Substring(2)) > -1))
                                                            {
                                                                sTempArray[i] = sTempArray[i].Substring(0, sTempArray[i].Length - sFind.Substring(2).Length) + sOut;
                                                                lCount = lCount + 1;
                                                            }

                                                        }
                                                        else if ((sTempArray[i].Substring(1).ToLower().LastIndexOf(sFind.Substring(2)) > -1))
                                                        {
                                                            sTempArray[i] = sTempArray[i].Substring(0, sTempArray[i].Length - sFind.Substring(2).Length) + sOut;
                                                            lCount = lCount + 1;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // Bare "^e": "aCat" with sOut "s" gives "aCats".
                                                        sTempArray[i] = sTempArray[i] + sOut;
                                                        lCount = lCount + 1;
                                                    }

                                                    break;
                                                }

                                            // Replaces the one-character code with sOut and keeps
                                            // the content: "aCat" with sOut "b" gives "bCat". Text
                                            // after "^c" is only a condition that must occur in
                                            // the content.
                                            case "^c":
                                                {
                                                    if ((sFind.Trim().Length > 2))
                                                    {
                                                        if ((lCompareType == Convert.ToInt32(TextCompare.binary)))
                                                        {
                                                            if ((sTempArray[i].Substring(1).IndexOf(sFind.Substring(2)) > -1))
                                                            {
                                                                sTempArray[i] = sOut + sTempArray[i].Substring(1);
                                                                lCount = lCount + 1;
                                                            }

                                                        }
                                                        else if ((sTempArray[i].Substring(1).ToLower().IndexOf(sFind.Substring(2)) > -1))
                                                        {
                                                            sTempArray[i] = sOut + sTempArray[i].Substring(1);
                                                            lCount = lCount + 1;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        sTempArray[i] = sOut + sTempArray[i].Substring(1);
                                                        lCount = lCount + 1;
                                                    }

                                                    break;
                                                }

                                            // Plain search inside the content only; the code
                                            // character is split off first and put back
                                            // afterwards.
                                            default:
                                                {
                                                    string localIdentifier = sTempArray[i][0].ToString();
                                                    string controlData = sTempArray[i].Substring(1);

                                                    if (lCompareType == Convert.ToInt32(TextCompare.binary))
                                                    {
                                                        // Binary replaces every case-sensitive occurrence in
                                                        // the content.
                                                        if ((controlData.IndexOf(sFind) > -1))
                                                        {
                                                            sTempArray[i] = localIdentifier + controlData.Replace(sFind, sOut);
                                                            lCount = lCount + 1;
                                                        }

                                                    }
                                                    else if (lCompareType == Convert.ToInt32(TextCompare.text))
                                                    {
                                                        // Text mode finds the first occurrence ignoring case
                                                        // and swaps only that one: "aThe cat the" with sFind
                                                        // "THE" and sOut "A" gives "aA cat the".
                                                        if ((controlData.ToLower().IndexOf(sFind.ToLower()) > -1))
                                                        {
                                                            lIndex = controlData.ToLower().IndexOf(sFind.ToLower());
                                                            sTempArray[i] = controlData.Remove(lIndex, sFind.Length);

                                                            sTempArray[i] = sTempArray[i].Insert(lIndex, sOut);
                                                            sTempArray[i] = localIdentifier + sTempArray[i];
                                                            lCount = lCount + 1;
                                                        }

                                                    }
                                                    else if ((lCompareType == Convert.ToInt32(TextCompare.regex)) || (lCompareType == Convert.ToInt32(TextCompare.regex_minus_subfield)))
                                                    {
                                                        // regex matches against the whole piece, code
                                                        // included; regex_minus_subfield matches only the
                                                        // content and puts the code back in front. Any other
                                                        // compare type leaves the subfield as it is.
                                                        string oData = sTempArray[i];
                                                        string localPrefix = "";

                                                        if (lCompareType == Convert.ToInt32(TextCompare.regex_minus_subfield))
                                                        {
                                                            oData = controlData;
                                                            localPrefix = localIdentifier;
                                                        }

                                                        // A replacement naming ucase, lcase or titlecase
                                                        // goes to helpers.specialRegExtensions, which also
                                                        // reports how much to add to lCount; otherwise one
                                                        // matching subfield adds 1 however many occurrences
                                                        // Regex.Replace changes.
                                                        if (sOut.IndexOf("ucase") == -1 && sOut.IndexOf("lcase") == -1 && sOut.IndexOf("titlecase") == -1)
                                                        {
                                                            if (Regex.IsMatch(oData, sFind))
                                                            {
                                                                sTempArray[i] = localPrefix + Regex.Replace(oData, sFind, sOut);
                                                                lCount = lCount + 1;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            int localData = 0;
                                                            sTempArray[i] = localPrefix + helpers.specialRegExtensions(oData, sFind, sOut, out localData);
                                                            lCount = lCount + localData;
                                                        }

                                                    }


                                                    break;
                                                }

                                        }

                                    }

                                    // Marks that the subfield exists in this field; flag 101
                                    // relies on this to skip its append.
                                    blnInsertData = true;
                                }
                            }
                        }
						
						// Append modes add '$', the code and sOut after the last piece: 101 only
						// when no piece had the code, 102 every time. Example: "=500  $aNote" with
						// code "b" and sOut "More" becomes "=500  $aNote$bMore".
						if (!blnInsertData & lFlag == 101) {
							sTempArray[sTempArray.GetUpperBound(0)] = sTempArray[sTempArray.GetUpperBound(0)] + "$" + sData + sOut;
							lCount++;
						} else if (lFlag == 102) {
							sTempArray[sTempArray.GetUpperBound(0)] = sTempArray[sTempArray.GetUpperBound(0)] + "$" + sData + sOut;
							lCount++;
						}
						// Reset for each line, since it is declared outside the line loop.
						blnInsertData = false;
                        // Rejoining restores the '$' marks removed by Split, so untouched pieces
                        // come out exactly as read.
                        sEncoding = string.Join("$", sTempArray);
						
						if (lCount > initCount) {
							helpers.LogString(i_task_index.ToString(), sTemp, sEncoding, "Edit Subfield");
						}
						oWriter.WriteLine(sEncoding);
					} 
					else
                    {
						// Lines without '$' receive a line-wide edit. sBias is sFind minus its
						// first two characters when sFind has three or more, else sFind itself, so
						// a two-character "^b" or "^e" selects the position modes.
						string sBias = "";
						string sSubtemp = sTemp;
						if (sFind.Length >= 3) {
							sBias = sFind.Substring(2);
						} else {
							sBias = sFind;
						}
						if (lCompareType == Convert.ToInt32(TextCompare.regex)) {
							sBias = "";
						}
						switch (sBias) {
							case "^b":
								// Inserts sOut at character 10 of the line, which must therefore
								// be at least ten characters long.
								sTemp = sTemp.Substring(0, 10) + sOut + sTemp.Substring(10);
								helpers.LogString(i_task_index.ToString(), sSubtemp, sTemp, "Edit Subfield");
								lCount++;
                                break;
							// Appends sOut; this case logs the change but does not add to lCount.
							case "^e":
								sTemp = sTemp + sOut;
								helpers.LogString(i_task_index.ToString(), sSubtemp, sTemp, "Edit Subfield");
                                break;
							default:
								// A blank search keeps the first ten characters and replaces the
								// rest with sOut, without logging or counting.
								if (sFind.Trim().Length == 0)
								{
									sTemp = sTemp.Substring(0, 10) + sOut;
                                }
                                else
                                {
									// Replaces every case-sensitive occurrence anywhere in the
									// line, tag included.
									sTemp = sTemp.Replace(sFind, sOut);
									helpers.LogString(i_task_index.ToString(), sSubtemp, sTemp, "Edit Subfield");
                                    lCount++; 
                                }
								break;
						}
						
						oWriter.WriteLine(sTemp);
					}
				} 
				else 
				{
					oWriter.WriteLine(sTemp);
				}
			}

			oReader.Close();
			oWriter.Close();
			return oSB.ToString();
		}

		/// <summary>
		/// Inserts sNewData into each matching field next to a chosen subfield. sargs[1] is a comma
		/// list in brackets such as "[a,b,^c]". Entries before the first caret are subfields to
		/// insert after; the caret entry and all entries after it are subfields the insertion must
		/// stay in front of. sargs[2] lists punctuation to step back over, and sargs[3] is the text
		/// to insert.
		/// </summary>
		public string Edit_Subfield_Ex(ref string sSource, ref string[] sargs, ref int[] lOptions, out int lCount, bool isFile=true)
		{
			string sFieldToAdd = sargs[0];
			string sSubfields = sargs[1];
            string sPunctuation = sargs[2]; 
            string sNewData = sargs[3];
			int lFlag = lOptions[0];
			string sTemp = "";
			string[] sSubfieldList;
			string[] sBeforeSubfields;
			string[] sAfterSubfields;
			int lIndex = 0;
			int lSearchCount = 4;
			bool blnPunctuation = false;
            bool blnAfterSubfields = false;
            bool blnAfterFound = false;
            string sSubfieldData = "";
			string sSearchData = sFieldToAdd;
            List<string> oList = new List<string>();
            int lCaretIndex = -1;
			long i_task_index = 0;

			if ((sFieldToAdd.ToLower().IndexOf("*") > -1))
			{
				lSearchCount = sFieldToAdd.ToLower().IndexOf("*");
				sSearchData = sFieldToAdd.Substring(0, lSearchCount);
			}
			else if (sFieldToAdd.ToLower().IndexOf("x") > -1)
			{
				lSearchCount = sFieldToAdd.ToLower().IndexOf("x");
				sSearchData = sFieldToAdd.Substring(0, lSearchCount);
			}
			lCount = 0;

            // Any punctuation characters switch on trimming of trailing punctuation from the found
            // subfield text.
            blnPunctuation = sPunctuation.Length > 0;

            // Example: "$[a,b,^c,d]" becomes "a,b,^c,d" and splits into a, b, ^c and d. An empty
            // entry, as in "[a,,b]", makes Substring(0, 1) throw.
            if (sSubfields.StartsWith("$"))
            {
                sSubfields = sSubfields.Substring(1);
            }
            sSubfields = sSubfields.Replace("[", "");
            sSubfields = sSubfields.Replace("]", "");
            sSubfieldList = sSubfields.Split(",".ToCharArray());

            // From the first caret onward every entry goes to the after list, with a caret
            // stripped where present; with "a,b,^c,d" lCaretIndex is 2 and the after list holds c
            // and d.
            for (lIndex = 0; lIndex < sSubfieldList.Length; lIndex++)
            {
                if (sSubfieldList[lIndex].Substring(0, 1) == "^")
                {
                    if (lCaretIndex == -1)
                    {
                        lCaretIndex = lIndex;
                    }
                    oList.Add(sSubfieldList[lIndex].Substring(1));
                    blnAfterSubfields = true;
                }
                else if (lCaretIndex > -1)
                {
                    oList.Add(sSubfieldList[lIndex]);
                    blnAfterSubfields = true;
                }
            }

            // With no after list this holds one empty string, which is never searched because
            // blnAfterSubfields stays false.
            if (blnAfterSubfields)
            {
                sAfterSubfields = oList.ToArray();
                oList.Clear();
            }
            else
            {
                sAfterSubfields = new string[] { "" };
            }

            // Only a caret past the first entry yields a before list (a and b in the example).
            // With no caret, or a caret first, the before list is one empty string, so the search
            // below looks for "$" and matches the first subfield of the line.
            if (lCaretIndex > 0)
            {
                sBeforeSubfields = new string[lCaretIndex];
                for (lIndex = 0; lIndex < sBeforeSubfields.Length; lIndex++)
                {
                    sBeforeSubfields[lIndex] = sSubfieldList[lIndex];
                }
            }
            else
            {
                sBeforeSubfields = new string[] { "" };
            }

            StringBuilder oSB = null;
          
            TextReader oReader = null;
            TextWriter oWriter = null;

			if (isFile)
			{
				oSB = new System.Text.StringBuilder(helpers.GenerateTempFile());
				oReader = new StreamReader(sSource, FileEncoding, false);
				oWriter = new StreamWriter(oSB.ToString(), false, FileEncoding);
                helpers.PreserveTempFile(oSB.ToString());
			}
			else
			{
                if (parent_Object != null)
                {
                    i_task_index = parent_Object.by_record_task_index;
                }

                oSB = new StringBuilder();
				oReader= new StringReader(sSource);
				oWriter = new StringWriter(oSB);
			}


			int initCount = 0;
            string sOriginal = "";
			while (oReader.Peek() > -1)
			{
				sTemp = oReader.ReadLine();
                sOriginal = sTemp;

				if (sTemp.ToLower().StartsWith("=ldr") || sTemp.ToLower().StartsWith("=000")) { i_task_index++; }

                if (sTemp.Trim().Length == 0)
                {
                    oWriter.WriteLine("");
                }
                else if (sTemp.Substring(0, lSearchCount) == sSearchData)
                {
                    initCount = lCount;
                    // Before subfields are tried from last to first, and only the first one found
                    // in the line is used, so with "[a,b,^c]" a '$b' wins over a '$a'.
                    for (lIndex = sBeforeSubfields.Length - 1; lIndex > -1; lIndex--)
                    {
                        if (sTemp.IndexOf("$" + sBeforeSubfields[lIndex]) > -1)
                        {
                            // Takes the text from that subfield's '$' to the end of the line.
                            sSubfieldData = sTemp.Substring(sTemp.IndexOf("$" + sBeforeSubfields[lIndex]));
                            if (blnAfterSubfields)
                            {
                                blnAfterFound = false;
                                // Cuts the text at an after subfield so the insertion lands in
                                // front of it. The after list is tried from last to first and the
                                // first one present is used, which need not be the nearest one.
                                for (int j = sAfterSubfields.Length - 1; j > -1; j--)
                                {
                                    int lAfterPos = sSubfieldData.IndexOf("$" + sAfterSubfields[j]);
                                    if (lAfterPos > -1)
                                    {
                                        // A position of 0 means the after subfield starts the
                                        // text, so nothing is left to attach to.
                                        if (lAfterPos - 1 >= 0)
                                        {
                                            sSubfieldData = sSubfieldData.Substring(0, lAfterPos);
                                        }
                                        else
                                        {
                                            sSubfieldData = "";
                                        }
                                        blnAfterFound = true;
                                        break;
                                    }
                                }
                            }

                            // Steps back over trailing punctuation so the new data goes before it:
                            // "$aTitle /" with punctuation " /" is cut to "$aTitle". The text must
                            // not become empty here, or Substring throws.
                            if (blnPunctuation)
                            {
                                while (sPunctuation.LastIndexOf(sSubfieldData.Substring(sSubfieldData.Length - 1, 1)) > -1)
                                {
                                    sSubfieldData = sSubfieldData.Substring(0, sSubfieldData.Length - 1);
                                }
                            }

                            // Flag 101 with a subfield in the new data skips fields that already
                            // contain that '$' and code, e.g. "$c" taken from "$cAuthor".
                            if (lFlag == 101 && sNewData.IndexOf("$") > -1)
                            {
                                string sNewSubfield = sNewData.Substring(sNewData.IndexOf("$"), 2);
                                if (sTemp.IndexOf(sNewSubfield) != -1)
                                {
                                    // continue moves to the next before subfield, but the same
                                    // test fails again there because sTemp is unchanged, so the
                                    // line is written as read.
                                    continue;
                                }
                            }

                            // With nothing left to attach to, the data goes in front of the before
                            // subfield when an after subfield was found, or else at the end of the
                            // line.
                            if (sSubfieldData.Trim().Length == 0)
                            {
                                if (blnAfterFound)
                                {
                                    sTemp = sTemp.Substring(0, sTemp.IndexOf("$" + sBeforeSubfields[lIndex])) + sNewData + sTemp.Substring(sTemp.IndexOf("$" + sBeforeSubfields[lIndex]));
                                }
                                else
                                {
                                    sTemp = sTemp + sNewData;
                                }
                            }
                            else
                            {
                                // Attaches sNewData after the found text; Replace changes every
                                // occurrence of that text in the line. Traced: "=245  10$aTitle
                                // /$cAuthor." with "[a,^c]", punctuation " /" and "$bSub" cuts
                                // "$aTitle /" at "$c", trims it to "$aTitle", and gives "=245
                                // 10$aTitle$bSub /$cAuthor.".
                                sTemp = sTemp.Replace(sSubfieldData, sSubfieldData + sNewData);
                            }
                            // At most one insertion per line: break leaves the before loop.
                            lCount++;
                            break;
                        }
                    }

                    if (lCount > initCount)
                    {
                        helpers.LogString(i_task_index.ToString(), sOriginal, sTemp, "Edit Subfield");
                    }
                    oWriter.WriteLine(sTemp);
                }
                else
                {
                    oWriter.WriteLine(sTemp);
                }
			}

			oReader.Close();
			oWriter.Close();
			return oSB.ToString();
		}

		/// <summary>
		/// Edits character positions in the data of fields that have no subfields. Positions are
		/// counted from character 6 of the line. A blank sargs[2] matches anything, and the
		/// replacement may differ in length, so the line can grow or shrink. With an empty
		/// position, sargs[2] becomes a search, and "^b" or "^e" prepend or append.
		/// </summary>
		public string Edit_ControlField(ref string sSource, ref string[] sargs, out int lCount, bool isFile=true)
		{
			/* sargs[0] is the field
			 * sargs[1] is the position (start:length or a single position)
			 * sargs[2] is the text to be replaced
			 * sargs[3] is the new text */
			string sField = sargs[0];
			string sPosition = sargs[1];
			string sFind = sargs[2];
			string sReplace = sargs[3];
			StringBuilder oSB = null;
			string sTemp = "";
			string sData = "";
			string compareData = sField;
			string sCurrent = "";
			int lStart = 0;
			int lLength = 0;
			int lSearchCount = 4;
			lCount = 0;

			// Only 'x' works as a wildcard here; '*' is compared literally.
			if ((sField.ToLower().IndexOf("x") > -1)) {
				lSearchCount = sField.ToLower().IndexOf("x");
				compareData = sField.Substring(0, lSearchCount);
			}

			TextReader oReader = null;
            TextWriter oWriter = null;
			long i_task_index = 0;

			if (isFile)
			{
				oSB = new System.Text.StringBuilder(helpers.GenerateTempFile());
				oReader = new StreamReader(sSource, FileEncoding, false);
				oWriter = new StreamWriter(oSB.ToString(), false, FileEncoding);
				helpers.PreserveTempFile(oSB.ToString());
			}
			else
			{
                if (parent_Object != null)
                {
                    i_task_index = parent_Object.by_record_task_index;
                }

				oSB = new StringBuilder();
				oReader= new StringReader(sSource);
				oWriter = new StringWriter(oSB);
			}

			int initCount = 0;
			string sOriginal = "";
			while (oReader.Peek() > -1)
			{
				sTemp = oReader.ReadLine();
				sOriginal = sTemp;

				if (sTemp.ToLower().StartsWith("=ldr") || sTemp.ToLower().StartsWith("=000")) { i_task_index++; }

				if (sTemp.Trim().Length == 0)
				{
					oWriter.WriteLine("");
				}
				else if (sTemp.Substring(0, lSearchCount) == compareData)
				{
					initCount = lCount;
					// The data starts after the six-character prefix, a tag such as "=008" plus
					// two spaces.
					sData = sTemp.Substring(6);
					if (sPosition.IndexOf(":") > -1)
					{
						string[] sParts = sPosition.Split(":".ToCharArray());
						lStart = Convert.ToInt32(sParts[0]);
						lLength = Convert.ToInt32(sParts[1]);
						// Positions that run past the data leave the line unchanged. Example: data
						// "abcdef", position "2:3", find "CDE" matches "cde" ignoring case, and
						// replace "XY" gives "abXYf". A non-numeric position makes Convert.ToInt32
						// throw.
						if (sData.Length >= lStart + lLength)
						{
							sCurrent = sData.Substring(lStart, lLength);
							if (sFind.Trim().Length == 0 || sCurrent.ToLower() == sFind.ToLower())
							{
								sData = sData.Remove(lStart, sCurrent.Length);
								sData = sData.Insert(lStart, sReplace);
								sTemp = sField + "  " + sData;
								lCount++;
							}
						}
					}
					else if (sPosition.Trim() != "")
					{
						// A single position is a one-character slice; sFind is not trimmed here,
						// so a space must match a space.
						lStart = Convert.ToInt32(sPosition);
						lLength = 1;
						if (sData.Length >= lStart + lLength)
						{
							sCurrent = sData.Substring(lStart, lLength);
							if (sFind.Length == 0 || sCurrent.ToLower() == sFind.ToLower())
							{
								sData = sData.Remove(lStart, 1);
								sData = sData.Insert(lStart, sReplace);
								sTemp = sField + "  " + sData;
								lCount++;
							}
						}
					}
					else
					{
						// With no position, an empty search ends the whole run at the first
						// matching line: the method returns at once with lCount 0, and no later
						// line is written.
						if (sFind.Length == 0)
						{
							lCount = 0;
							return oSB.ToString();
						}

						if (sFind == "^b")
						{
							sData = sReplace + sData;
							sTemp = sField + "  " + sData;
							lCount++;
						}
						else if (sFind == "^e")
						{
							sData = sData + sReplace;
							sTemp = sField + "  " + sData;
							lCount++;
						}
						else if (sData.IndexOf(sFind) > -1)
						{
							// Any other search text replaces every case-sensitive occurrence in
							// the data.
							sData = sData.Replace(sFind, sReplace);
							sTemp = sField + "  " + sData;
							lCount++;
						}
					}

					if (lCount > initCount)
					{
						helpers.LogString(i_task_index.ToString(), sOriginal, sTemp, "Edit Subfield");
					}
					oWriter.WriteLine(sTemp);
				}
				else
				{
					oWriter.WriteLine(sTemp);
				}
			}
			oWriter.Close();
			oReader.Close();
			return oSB.ToString();
		}
    
		/// <summary>
		/// Deletes text from one subfield code in each matching field; lOptions[1] is the
		/// TextCompare value. A subfield that is emptied, or matched while sargs[2] is blank,
		/// becomes the marker "|" and is later cut out together with its '$'.
		/// </summary>
		public string Remove_Subfield_Text(ref string sSource, ref string[] sargs, ref int[] lOptions, out int lCount, bool isFile=true)
		{
			/* sargs[0] is the field
			 * sargs[1] is the subfield
			 * sargs[2] is the text being edited */
            string sTemp = sargs[0];
			string sData = sargs[1];
			string sRemove = sargs[2];
			int lCompareType = lOptions[1];

			string sOut = "";
            string[] sTempArray;
			int localCount = 0;
			int lSearchCount = 4;
			string compareData = sTemp;
			// 'x' is checked before '*' here, the reverse of Edit_Subfield.
			if ((sTemp.ToLower().IndexOf("x") > -1)){
				lSearchCount = sTemp.ToLower().IndexOf("x");
				compareData = sTemp.Substring(0, lSearchCount);
			} else if ((sTemp.ToLower().IndexOf("*") > -1)) {
				lSearchCount = sTemp.ToLower().IndexOf("*");
				compareData = sTemp.Substring(0, lSearchCount);
			}
			lCount = 0;

			StringBuilder oSB = null;
            
			TextReader oReader = null;
            TextWriter oWriter = null;
			long i_task_index = 0;

			if (isFile)
			{
				oSB = new System.Text.StringBuilder(helpers.GenerateTempFile());
				oReader = new StreamReader(sSource, FileEncoding, false);
				oWriter = new StreamWriter(oSB.ToString(), false, FileEncoding);
				helpers.PreserveTempFile(oSB.ToString());
			}
			else
			{
                if (parent_Object != null)
                {
                    i_task_index = parent_Object.by_record_task_index;
                }

				oSB = new StringBuilder();
				oReader= new StringReader(sSource);
				oWriter = new StringWriter(oSB);
			}


			int initCount = 0;
			string localSource = "";

			while (oReader.Peek() > -1)
			{
				sOut = oReader.ReadLine();
				localSource = sOut;
				
				if (sOut.ToLower().StartsWith("=ldr") || sOut.ToLower().StartsWith("=000")) { i_task_index++; }

				if (sOut.Trim().Length == 0)
                {
					oWriter.WriteLine("");

				} else 
				{
					if (sOut.Substring(0, lSearchCount) == compareData) {
						initCount = lCount;
						// A matching line without '$' skips this block and, as there is no else,
						// is not written.
						if (sOut.IndexOf("$") > -1) {
							localCount = 0;
							sTempArray = sOut.Split("$".ToCharArray());
							int loopTo = sTempArray.Length - 1;
							for (int i = 0; i <= loopTo; i++)
                            {
								// An empty piece from "$$" or a trailing '$' makes [0] throw, and
								// char.Parse needs a one-character code.
								if (sTempArray[i][0] == char.Parse(sData)) 
								{
									if (sRemove.Trim().Length > 0) 
                                    {
										if (lCompareType == Convert.ToInt32(TextCompare.binary)) 
										{
											// Binary search covers the whole piece, code included,
											// and removes every case-sensitive occurrence.
											if (sTempArray[i].IndexOf(sRemove) > -1) 
											{
												sTempArray[i] = sTempArray[i].Replace(sRemove, "");
												if (sTempArray[i].Length == 0)
                                                {
													// An emptied piece becomes "|" so the "$|" removal
													// below drops it along with its '$'.
													sTempArray[i] = "|";
												}
												localCount++;
												lCount++;
											}
										} else if ((lCompareType == Convert.ToInt32(TextCompare.regex)) | (lCompareType == Convert.ToInt32(TextCompare.regex_minus_subfield)))
                                        {
										    // regex matches the whole piece; regex_minus_subfield
										    // matches only the content and restores the code.
										    string oData = sTempArray[i];
                                            string localPrefix = "";
                                            if (lCompareType == Convert.ToInt32(TextCompare.regex_minus_subfield))
                                            {
                                                oData = sTempArray[i].Substring(1);
                                                localPrefix = sTempArray[i][0].ToString();
                                            }
                                            
                                            if (System.Text.RegularExpressions.Regex.Matches(oData, sRemove, System.Text.RegularExpressions.RegexOptions.None).Count > 0)
                                            {
                                                sTempArray[i] = localPrefix + System.Text.RegularExpressions.Regex.Replace(oData, sRemove, "");
                                                if (sTempArray[i].Length == 0)
                                                {
                                                    sTempArray[i] = "|";
                                                }
                                                localCount++;
                                                lCount = lCount + 1;
                                            }
                                        } else {
                                          
                                            // Other compare types test for the text ignoring case
                                            // and leave the removal to FindReplace.ReplaceEx with
                                            // an empty replacement.
                                            if (sTempArray[i].ToLower().IndexOf(sRemove.ToLower()) > -1) 
                                            {
											    FindReplace globalInstance = new FindReplace();
                                                sTempArray[i] = globalInstance.ReplaceEx(sTempArray[i], sRemove, "");
                                                if (sTempArray[i].Length == 0) {
												sTempArray[i] = "|";
											    }
											    localCount++;
											    lCount = lCount + 1;
										    }
										}
									} else 
                                    {
										// A blank removal text deletes the whole subfield.
										sTempArray[i] = "|";
										localCount++;
										lCount = lCount + 1;
									}
								}
							}
							// Example: "=500  $aOne$bTwo" with the b piece marked joins to "=500
							// $aOne$|" and becomes "=500  $aOne".
							if (localCount > 0) 
							{
								sOut = 
                                string.Join("$", sTempArray);
								sOut = sOut.Replace("$|", "");
							}
							// A field with no '$' left has lost all its subfields and is not
							// written.
							if (sOut.IndexOf("$") > -1) 
							{
								oWriter.WriteLine(sOut);
							}
						}
						if (lCount > initCount) 
						{
							helpers.LogString(i_task_index.ToString(), localSource, sOut, "Edit Subfield (Remove Text)");
						}
					}
                    else 
					{
						oWriter.WriteLine(sOut);
					}
				}
			}
			oReader.Close();
			oWriter.Close();
			return oSB.ToString();
		}
		
        /* INPUT: 
         * 
         * sargs[0] is the field
         * sargs[1] is the subfield
         * sargs[2] is the text being edited
         * 
         * */
		public string Remove_Subfield(ref string sSource, ref string[] sargs, ref int[] lOptions, out int lCount, bool isFile=true)
		{
			// Removes whole subfields with code sargs[1] from each matching field: all of them
			// when sargs[2] is blank, otherwise those that contain or match it. lOptions[0] of 109
			// instead removes subfields that helpers.IsLegalUnicode rejects. Removed pieces become
			// "|" and are cut out with their '$'. Fields left without '$', and matching lines with
			// no '$', are not written.
			string sTemp = sargs[0];
			string sData = sargs[1];
			string sRemove = sargs[2];
			int lCompareType = lOptions[1];
            bool blnOutputSubfield = false;
			string sOut = "";
            string[] sTempArray;
			int lDeleteCount = 0;
			int lSearchCount = 4;
			// lOptions[2] is optional; Convert.ToBoolean turns any nonzero value into true, which
			// switches on keep-first mode.
			if (lOptions.Length >= 3)
            {
                blnOutputSubfield = Convert.ToBoolean(lOptions[2]);
            }

			string sBuild = sTemp;
			if ((sTemp.ToLower().IndexOf("x") > -1)){
				lSearchCount = sTemp.ToLower().IndexOf("x");
				sBuild = sTemp.Substring(0, lSearchCount);
			} else if ((sTemp.ToLower().IndexOf("*") > -1)) {
				lSearchCount = sTemp.ToLower().IndexOf("*");
				sBuild = sTemp.Substring(0, lSearchCount);
			}
			lCount = 0;

			StringBuilder oSB = null;
          
			TextReader oReader = null;
            TextWriter oWriter = null;
			long i_task_index = 0;

			if (isFile)
			{
                oSB = new System.Text.StringBuilder(helpers.GenerateTempFile());
				oReader = new StreamReader(sSource, FileEncoding, false);
				oWriter = new StreamWriter(oSB.ToString(), false, FileEncoding);
				helpers.PreserveTempFile(oSB.ToString());
			}
            else
            {
                if (parent_Object != null)
                {
                    i_task_index = parent_Object.by_record_task_index;
                }

                oSB = new StringBuilder();
                oReader = new StringReader(sSource);
				oWriter = new StringWriter(oSB);
			}


			int initCount = 0;
            string localSource = "";
			while (oReader.Peek() > -1)
			{
				sOut = oReader.ReadLine();
                localSource = sOut;

                if (sOut.ToLower().StartsWith("=ldr") || sOut.ToLower().StartsWith("=000")) { i_task_index++; }
                
                if (sOut.Trim().Length == 0) {

                    oWriter.WriteLine("");

				} 
                else if ((sOut.Substring(0,lSearchCount).Equals(sBuild)))
                {
					initCount = lCount;
					if (sOut.IndexOf("$") > -1) {
						lDeleteCount = 0;
						sTempArray = sOut.Split("$".ToCharArray());
						int loopTo = sTempArray.Length - 1;
						for (int i = 0; i <= loopTo; i++) 
						{
                            // An empty piece stops the whole run with an exception instead of
                            // being skipped; this runs on every piece, piece 0 included.
                            if (string.IsNullOrEmpty(sTempArray[i]))
                            {
                                throw new Exception("A dangling subfield has been found in field: " + Environment.NewLine + sOut + Environment.NewLine + "This must be removed/corrected before this operation can be run.  Try using the Mnemonic formatting " + Environment.NewLine + "Functions in the MarcEditor.");
                            }

                            if (sTempArray[i][0].Equals(char.Parse(sData))) {
                                // Mode 109 ignores sargs[2] and the compare type.
                                if (lOptions[0] == 109)
                                {
                                    if (!helpers.IsLegalUnicode(sTempArray[i]))
                                    {
                                        sTempArray[i] = "|";
                                        lDeleteCount++;
                                        lCount++;
                                    }
                                }
								else if (sRemove.Trim().Length > 0) 
                                {
									if (lCompareType == Convert.ToInt32(TextCompare.binary)) 
									{
										if (sTempArray[i].IndexOf(sRemove) > -1) 
										{
                                            // Default mode deletes every subfield of this code
                                            // that contains the text, case-sensitive, with the
                                            // code included in the search.
                                            if (blnOutputSubfield == false)
                                            {
                                                sTempArray[i] = "|";
                                                lDeleteCount++;
                                                lCount++;
                                            }
                                            else if (blnOutputSubfield == true)
                                            {
                                                // Keep-first mode: this subfield stays, and every
                                                // later piece of at least two characters that
                                                // contains the text is marked, whatever its code.
                                                // Marked pieces no longer start with the code, so
                                                // the first matching subfield is the one kept.
                                                // lCount rises once for each kept subfield that
                                                // caused removals.
                                                int localCountHold = lDeleteCount;
                                             
                                                if (sTempArray[i] != "|")
                                                {
                                                    for (int j = i + 1; j < sTempArray.Length; j++)
                                                    {
                                                        if (!string.IsNullOrEmpty(sTempArray[j]))
                                                        {
                                                            if (sTempArray[j].Length >= 2)
                                                            {
                                                                if (sTempArray[j].IndexOf(sRemove) > -1){
                                                                    sTempArray[j] = "|";
                                                                    lDeleteCount++;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (localCountHold < lDeleteCount)
                                                    {
                                                        lCount++;
                                                    }

                                                    
                                                }
                                                
                                            }
                                            
										}
									} else if ((lCompareType == Convert.ToInt32(TextCompare.regex)) | (lCompareType == Convert.ToInt32(TextCompare.regex_minus_subfield)))
                                    {
										// Regex deletion; regex_minus_subfield hides the code from
										// the pattern.
										string oData = sTempArray[i];
										if (lCompareType == Convert.ToInt32(TextCompare.regex_minus_subfield))
										{
											oData = sTempArray[i].Substring(1);
										}
										if (System.Text.RegularExpressions.Regex.Matches(oData, sRemove, System.Text.RegularExpressions.RegexOptions.None).Count > 0)
										{
											if (blnOutputSubfield == false)
                                            {
                                                sTempArray[i] = "|";
                                                lDeleteCount++;
                                                lCount++;
                                            }
                                            else if (blnOutputSubfield == true)
                                            {
                                                int localCountHold = lDeleteCount;

                                                if (sTempArray[i] != "|")
                                                {

                                                    for (int j = i + 1; j < sTempArray.Length; j++)
                                                    {
                                                        if (!string.IsNullOrEmpty(sTempArray[j]))
                                                        {
                                                            if (sTempArray[j].Length >= 2)
                                                            {
                                                                // In keep-first mode later pieces are matched whole,
                                                                // code included, in either regex mode.
                                                                if (System.Text.RegularExpressions.Regex.Matches(sTempArray[j], sRemove, System.Text.RegularExpressions.RegexOptions.None).Count > 0)
                                                                {
                                                                    sTempArray[j] = "|";
                                                                    lDeleteCount++;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (localCountHold < lDeleteCount)
                                                    {
                                                        lCount++;
                                                    }
                                                }
                                            }

                                        }

                                    } else if (sTempArray[i].ToLower().IndexOf(sRemove.ToLower()) > -1)
                                    {
                                        // Other compare types test for the text ignoring case.
                                        if (blnOutputSubfield == false)
                                        {
                                            sTempArray[i] = "|";
                                            lDeleteCount++;
                                            lCount++;
                                        }
                                        else if (blnOutputSubfield == true)
                                        {
                                            int localCountHold = lDeleteCount;

                                            if (sTempArray[i] != "|")
                                            {
                                                for (int j = i + 1; j < sTempArray.Length; j++)
                                                {
                                                    if (!string.IsNullOrEmpty(sTempArray[j]))
                                                    {
                                                        if (sTempArray[j].Length >= 2)
                                                        {
                                                            if (sTempArray[j].ToLower().IndexOf(sRemove.ToLower()) > -1)
                                                            {
                                                                sTempArray[j] = "|";
                                                                lDeleteCount++;
                                                            }
                                                        }
                                                    }

                                                }

                                                if (localCountHold < lDeleteCount)
                                                {
                                                    lCount++;
                                                }

                                                
                                            }

                                        }
                                       
                                    }
                                }
                                else if (blnOutputSubfield == false)
                                {
                                    // Blank search text removes every subfield with this code.
                                    sTempArray[i] = "|";
									lDeleteCount++;
									lCount++;
								} 
                                else if (blnOutputSubfield == true)
                                {
                                    // Blank search text with keep-first removes later pieces
                                    // identical to this one in code and content. Example: "=650
                                    // 0$aCats$aCats$aDogs" with code a keeps the first "aCats",
                                    // removes the second, and keeps "aDogs", giving "=650
                                    // 0$aCats$aDogs".
                                    int localCountHold = lDeleteCount;

                                    if (sTempArray[i] != "|")
                                    {
                                        for (int j = i + 1; j < sTempArray.Length; j++)
                                        {
                                            if (!string.IsNullOrEmpty(sTempArray[j]))
                                            {
                                                if (sTempArray[j].Length >= 2)
                                                {
                                                    if (sTempArray[i] == sTempArray[j])
                                                    {
                                                        sTempArray[j] = "|";
                                                        lDeleteCount++;
                                                    }
                                                }
                                            }
                                        }

                                        if (localCountHold < lDeleteCount)
                                        {
                                            lCount++;
                                        }

                                       
                                    }
                                }
                            }
						}
						// The line is rejoined only when something was marked, and "$|" is then
						// removed from the joined text.
						if (lDeleteCount > 0)
                        {
							sOut = 
                            string.Join("$", sTempArray);
							sOut = sOut.Replace("$|", "");
						}

						if (sOut.IndexOf("$") > -1) {
							oWriter.WriteLine(sOut);
						}
					}
					if (lCount > initCount) {
						helpers.LogString(i_task_index.ToString(), localSource, sOut, "Edit Subfield (Remove Subfield)");
					}

				} else {
					oWriter.WriteLine(sOut);
				}
			}
			oReader.Close();
			oWriter.Close();

			return oSB.ToString();
		}

        /// <summary>
        /// Inserts '$', sSubfield and snewField before the first subfield whose code has a higher
        /// character code than sSubfield[0], or appends them when none has. Example: "=245
        /// 10$aTitle$cAuthor" with "b" and "Sub" gives "=245  10$aTitle$bSub$cAuthor". Digits sort
        /// before letters, so a "$6" goes ahead of "$a".
        /// </summary>
        private string Insert_Subfield_In_Order(string sField, string sSubfield, string snewField)
        {
            int lSubfield = Convert.ToInt32(sSubfield[0]);
            int lOrder = 0;
            string[] sTempArray;
            bool completedSuccessfully = false;
            {
                sTempArray = sField.Split("$".ToCharArray());
                // Piece 0 is skipped because it is the text before the first '$'; an empty later
                // piece makes [0] throw.
                for (int i = sTempArray.Length, plcIndex = 1; plcIndex < i; plcIndex++)
                {
                    lOrder = Convert.ToInt32(sTempArray[plcIndex][0]);
                    if ((lSubfield < lOrder))
                    {
                        sTempArray[plcIndex] = sSubfield + snewField + "$" + sTempArray[plcIndex];
                        completedSuccessfully = true;
                        break; 
                    }

                }

                if (!(completedSuccessfully))
                {
                    sField = sField + "$" + sSubfield + snewField;
                    return sField;
                }

                return string.Join("$", sTempArray);
            }

        }

        /// <summary>
		/// Move whole subfields to other subfields
		/// </summary>
		public string Advanced_Edit(ref string sSource, ref string[] sargs, ref int[] lOptions, out int lCount, bool isFile=true)
		{
			// Buffers each record and gathers the content of the subfields listed in sargs[1] from
			// fields matching sargs[0], optionally only those containing sargs[2]. That content is
			// written into the destination described by sargs[3] in the same record. The source
			// field keeps its data, and a destination field that is not already in the record is
			// not created. lCount counts records in which data was gathered.
			string sLineOut = "";
    		string sTemp = "" ;
    		string sOut = "" ;
    		string sData = "" ;
    		string sMoveField = "" ;
    		string sConditional = "" ;
    		string sDestination = "" ;
            string[] sTempArray;
            string[] sSubTempArray;
            string[] sMoveFields;
			int i = 0;
			int j = 0;
			int lDataPos = 0;
			int lDataLen = 0;
			int lSearchCount = 4;
			lCount = 0;

            if (isFile) {
                if (File.Exists(sSource) == false) {
                    return "";
                }
            }

			if (sargs.Length < 4)
			{
                return "";
			}
			

			sMoveField = sargs[0]; /* Source Field */
            sData = sargs[1];      /* Subfield Evaluated */
			sConditional = sargs[2]; /* Conditional */
			// sDestination is '|'-separated: [0] is the three-character destination tag without
			// '=', [1] is the subfield code (or the character position for tags below 10), [2]
			// lists characters to strip, [3] is a template holding {data}, and [4] is text in the
			// destination to be replaced by the new subfield.
			sDestination = sargs[3]; /* Destination settings */
			string compareSource = sMoveField;
			string sExcludePattern = "";
			// 'x' is checked before '*' here as well.
			if ((sMoveField.ToLower().IndexOf("x") > -1))
			{
				lSearchCount = sMoveField.ToLower().IndexOf("x");
				compareSource = sMoveField.Substring(0, lSearchCount);
			}
			else if ((sMoveField.ToLower().IndexOf("*") > -1))
			{
				lSearchCount = sMoveField.ToLower().IndexOf("*");
				compareSource = sMoveField.Substring(0, lSearchCount);
			}

			StringBuilder oSB = null;
            
			TextReader oReader = null;
            TextWriter oWriter = null;
			long i_task_index = 0;

			if (isFile)
			{
                oSB = new System.Text.StringBuilder(helpers.GenerateTempFile());
				oReader = new StreamReader(sSource, FileEncoding, false);
				oWriter = new StreamWriter(oSB.ToString(), false, FileEncoding);
				helpers.PreserveTempFile(oSB.ToString());
			}
			else
			{
                if (parent_Object != null)
                {
                    i_task_index = parent_Object.by_record_task_index;
                }

                oSB = new StringBuilder();
				oReader= new StringReader(sSource);
				oWriter = new StringWriter(oSB);
			}

			// Lines are buffered in sOut, each followed by "\n", until the record closes; sTemp
			// holds the data gathered for the current record.
			while (oReader.Peek() > -1)
			{
				sLineOut = oReader.ReadLine();
				
				if (sLineOut.ToLower().StartsWith("=ldr") || sLineOut.ToLower().StartsWith("=000")) { i_task_index++; }

                // A blank line, or reaching the last line of the input, closes the buffered record
                // and adds a newline to it.
                if (sLineOut.Trim().Length == 0 || oReader.Peek() == -1)
                {
                    sLineOut = Environment.NewLine;
                    sOut += sLineOut;
                    if (sTemp.Trim().Length > 0)
                    {
                        // Gathering puts a space before each value; only the leading one is
                        // trimmed, so values stay space-separated: " Cats Dogs" becomes "Cats
                        // Dogs".
                        sTemp = sTemp.TrimStart(" ".ToCharArray());
                        lCount++;
                        // lCount counts records with gathered data, whether or not a destination
                        // field is found.
                        sMoveFields = sOut.Split("\n".ToCharArray());
                        sSubTempArray = sDestination.Split("|".ToCharArray());
                        if (sSubTempArray.Length >= 5)
                        {
                            sExcludePattern = sSubTempArray[4];
                        }
                        // The template wraps the data: "See {data}." with "Cats" gives "See
                        // Cats.".
                        if ((sSubTempArray.Length >= 4) && sSubTempArray[3].IndexOf("{data}") > -1){

						    sTemp = sSubTempArray[3].Replace("{data}", sTemp);
                        }
						// Every character listed in [2] is removed from the data through a
						// character class, ignoring case, after backslash, brackets, '&' and '+'
						// are escaped. This runs after the template, so template characters in the
						// set go too: with [2] = "." the example above becomes "See Cats".
						if ((sSubTempArray.Length >= 3))
                        {
							if (sSubTempArray[2].Trim().Length > 0) {
                            sSubTempArray[2] = sSubTempArray[2].Replace("\\","\\\\").Replace("[","\\[").Replace("]","\\]").Replace("&","\\&").Replace("+","\\+");
                            Regex objNotWholePattern = new Regex("[" + sSubTempArray[2] + "]",RegexOptions.IgnoreCase);
							 sTemp = objNotWholePattern.Replace(sTemp,"");
                        }
                        }

                        for (int m = 0, loopTo = sMoveFields.Length - 1; m <= loopTo; m++)
                        {
                            if (sMoveFields[m].Trim().Length > 0)
                            {
                                // Substring(1, 3) is the tag after '=', so [0] must be the bare
                                // three characters, and every non-blank buffered line must be at
                                // least four characters long.
                                if (sMoveFields[m].Substring(1, 3).Equals(sSubTempArray[0]))
                                {
                                    // Control fields are overwritten in place, not inserted, and
                                    // [1] is the data position counted from character 6. Example:
                                    // "=008  abcdef" with position 1 and data "XY" gives "=008
                                    // aXYdef". The line must extend past the overwritten span.
                                    if (Convert.ToInt32(sSubTempArray[0]) < 10)
                                    {
                                        lDataPos = Convert.ToInt32(sSubTempArray[1]);
                                        sMoveFields[m] = sMoveFields[m].Substring(0, lDataPos + 6) + sTemp + sMoveFields[m].Substring(lDataPos + 6 + sTemp.Length);
                                    }
                                    else if ((sExcludePattern != ""))
                                    {
                                        // With an exclude text, every occurrence of it in the
                                        // destination line is replaced by '$', the code and the
                                        // data.
                                        sMoveFields[m] = sMoveFields[m].Replace(sExcludePattern, "$" + sSubTempArray[1] + sTemp);
                                    }
                                    else
                                    {
                                        // Otherwise the new subfield is placed by code order.
                                        sMoveFields[m] = Insert_Subfield_In_Order(sMoveFields[m], sSubTempArray[1], sTemp);
                                    }
                                }
                            }
                        }

                        sOut = 
                        string.Join(Environment.NewLine, sMoveFields);
                        // The log call carries only the record index, with empty before and after
                        // text.
                        helpers.LogString(i_task_index.ToString(), "", "", "Edit Subfield (Move Field Data)");
                    }
                    else
                    {
                        // Records with nothing gathered are written back with each "\n" turned
                        // into Environment.NewLine.
                        sOut = sOut.Replace("\n", Environment.NewLine);
                    }

                    oWriter.WriteLine(sOut);
                    sTemp="";
					sOut = "";
					lDataPos = 0;
				}
				else if (sLineOut.Substring(0, lSearchCount) == compareSource)
				{
					if (sLineOut.IndexOf("$") > -1)
					{
						// Only the last matching source field of a record supplies data, since
						// sTemp is cleared at each one.
						sTemp="";
						sTempArray = sLineOut.Split("$".ToCharArray());
						for (i = 0; i < sTempArray.Length; i++)
						{
							// sData is a set of codes; each piece is checked against every
							// character of it, so "ab" gathers $a and $b in field order.
							if ((sConditional.Trim() != ""))
							{
								for (j = 0; j < sData.Length; j++)
								{
                                    // With a condition, a piece counts only when its text, code
                                    // included, contains sConditional. An empty piece makes
                                    // Substring(0, 1) throw.
                                    if (sTempArray[i].Substring(0, 1) == sData[j].ToString() & sTempArray[i].IndexOf(sConditional) > -1)
									{
										sTemp = sTemp + " " + sTempArray[i].Substring(1);
									}
								}
                            } else
							{
								for (j = 0; j < sData.Length; j++)
								{
									if (sTempArray[i].Substring(0, 1) == sData[j].ToString())
									{
										sTemp = sTemp + " " + sTempArray[i].Substring(1);
									}
								}
							}
						}
					}
					else
					{
						/* We have a controlfield value */
						try
						{
							// For a control-field source sData is "pos:len", counted from
							// character 6; unparsable numbers fall back to position 0 and length
							// 1. Without ':' both keep their current values.
							if ((sData.IndexOf(":") > -1))
							{
								lDataPos = Convert.ToInt32(sData.Substring(0, sData.IndexOf(":")));
								lDataLen = Convert.ToInt32(sData.Substring(sData.IndexOf(":") + 1));
							}
						}
						catch
						{
							lDataPos = 0;
							lDataLen = 1;
						}
						if (sLineOut.Length > lDataPos)
						{
							// Example: "=008  abcdef" with "2:3" takes "cde". The guard checks
							// only the position, so the slice must fit within the line or
							// Substring throws.
							sTemp = sLineOut.Substring(lDataPos + 6, lDataLen);
						}
					}
					sOut = sOut + sLineOut + "\n";
				}
				else
				{
					sOut = sOut + sLineOut + "\n";
				}
			}
			oReader.Close();
			oWriter.Close();
			return oSB.ToString();
		}


		/* ================================================
		 *     Helper Function - removes empty lines
		 * ================================================ */
		public string RemoveBlankLines(ref string sSource, out int lCount, bool isFile=true)
		{
			// Removes blank lines, except that a run of them followed by a line starting "=ldr" or
			// "=000" becomes exactly one blank line before it. lCount counts runs, not lines, and
			// nothing is logged. Example: lines "a", "", "", "=LDR x" come out as "a", "", "=LDR
			// x" with lCount 1.
			string sTemp = "" ;

            lCount = 0;

            if (isFile) {
                if (System.IO.File.Exists(sSource) == false) {
                    return "";
                }
            }
			StringBuilder oSB = null ;
            
			TextReader oReader = null;
            TextWriter oWriter = null;
			

			if (isFile)
			{
				oSB = new System.Text.StringBuilder(helpers.GenerateTempFile());
				oReader = new StreamReader(sSource, FileEncoding, false);
				oWriter = new StreamWriter(oSB.ToString(), false, FileEncoding);
				helpers.PreserveTempFile(oSB.ToString());
			}
			else
			{
				oSB = new StringBuilder();
				oReader= new StringReader(sSource);
				oWriter = new StringWriter(oSB);
			}

			bool blnFlag = false;
			while (oReader.Peek() > -1)
			{
				blnFlag  = false;
				sTemp = oReader.ReadLine();
				if (sTemp.Trim().Length == 0 || oReader.Peek() == -1 )
				{
					sTemp = "";
					// Reads ahead past the run of blank lines to the next non-blank line, which is
					// written in place of the run.
					if (oReader.Peek() > -1){
						do {
							if (oReader.Peek() > -1) 
							{
								sTemp = oReader.ReadLine();
								if (sTemp.Trim().Length > 0) {
									// Substring(0, 4) needs at least four characters on the first
									// non-blank line after a gap. A leader line gets
									// Environment.NewLine in front, so WriteLine produces exactly
									// one blank line before it.
									if (sTemp.ToLower().Substring(0, 4) == "=ldr" || sTemp.ToLower().Substring(0, 4) == "=000") {
										sTemp = Environment.NewLine + sTemp;
										blnFlag = true;
										lCount++;
										break;
									} else {
										lCount++;
										blnFlag = true;
										break; 
									}
								} else {
									blnFlag = false;
								}
							} else {
								// The input ended inside the run, so nothing is written for it.
								blnFlag = true;
								break;
							}
						} while(!blnFlag);
					}
					if (sTemp.Trim().Length > 0)
                    {
                        oWriter.WriteLine(sTemp);
                    } else
                    {
                        // A run that reaches the end of input adds one to lCount without writing
                        // anything.
                        lCount++;
                    }
                    
                } else
                {
					oWriter.WriteLine(sTemp);
				}
			}
			oWriter.Close();
			oReader.Close();
			return oSB.ToString();
		}
	}
}
