/*
 * Adds a new field, built from a template with {name} placeholders, to each record of a text whose
 * records are runs of '='-prefixed field lines separated by blank lines. bNewField reads the input
 * line by line. While a record is being read, each proxy parameter whose tag matches the current
 * line fills its placeholder in the template copies, and a marker line is placed where the new
 * field belongs. At the blank line that ends the record, the option flags decide whether the
 * marker, an existing field of the same tag, or the end of the record receives the filled
 * template. ProcessPosition applies a parameter's .find(...) filter, PreProcessString runs the
 * chained text functions that FindFunction recognizes, and all per-record state is reset after
 * each record is written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    /// <summary>
    /// bNewField keeps all of its working state in locals, so only FileEncoding and parent_Object
    /// carry over between calls.
    /// </summary>
    internal class BuildNewField
    {

        private System.Text.Encoding pEncoding;

        /// <summary>
        /// Supplies by_record_task_index as the starting task id in text mode, and receives
        /// EventPump after each record and LastError on failure; both of those are reached through
        /// it directly, so it must be set whenever a record gets written.
        /// </summary>
        internal meedit60 parent_Object;

        /// <summary>
        /// File mode uses this for both reading the source and writing the temp file, so it must be
        /// set before a file-mode call; byte-order-mark detection is turned off, so this encoding
        /// is always the one used.
        /// </summary>
        internal System.Text.Encoding FileEncoding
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
        /// Returns the temp file path in file mode, where sSource is a path, or the rewritten text
        /// in text mode, where sSource holds the records. hOptions must hold 'pattern' (the
        /// template, whose first four characters are the tag being added, e.g. '=500  01$aSee
        /// {245$a}'), 'proxyParams' (an ArrayList of parameters such as '245$a', '500[x]' or
        /// '245$a.trim(" ")'), and the flags AlwayAdd, ifNotPresent, ReplaceIfFound and isEscaped.
        /// pcount receives the number of template copies inserted, minus the empty-subfield lines
        /// removed.
        /// </summary>
        internal string bNewField(string sSource, Hashtable hOptions, 
                                    out System.Int32 pcount, bool isFile = true)
        {
            // Counts repeats of an indexed parameter's key (tag, or tag plus subfield code) within
            // the current record. The first occurrence maps to 0 and each later one adds 1, and
            // that value picks which template copy in localist gets filled.
            Dictionary<string, int> i2index = new Dictionary<string, int>();
            // Holds one template copy per indexed occurrence. It always has at least copy 0, and
            // at record end all copies are joined with newlines, so each becomes its own field
            // line.
            List<string> localist = new List<string>();

            StringBuilder sTempFile = null;
            // Used only as the record label passed to helpers.LogString; text mode continues
            // numbering from the parent's by_record_task_index.
            Int64 current_task_id = 0;
            TextReader SourceFile = null;
            TextWriter DestinationFile = null;
            // Counts leader lines seen so far, only to report the record position in LastError.
            Int64 lastLead = 0;
            // File mode writes to a fresh temp file whose path is returned, while text mode writes
            // into sTempFile itself. The same variable therefore ends up holding either a path or
            // the output text.
            if (isFile)
            {
                sTempFile = new StringBuilder(helpers.GenerateTempFile());
                SourceFile = new StreamReader(sSource, FileEncoding, false);
                DestinationFile = new StreamWriter(sTempFile.ToString(), false, FileEncoding);
                helpers.PreserveTempFile(sTempFile.ToString());
            }
            else
            {
                if (parent_Object != null)
                {
                    current_task_id = parent_Object.by_record_task_index;
                }
                sTempFile = new StringBuilder();
                SourceFile = new StringReader(sSource);
                DestinationFile = new StringWriter(sTempFile);
            }

            string currentLine = String.Empty;
            string recordBuffer = String.Empty;
            // The tag of the field being added, e.g. '=500'. The placement and presence checks
            // below compare lines and the record against it.
            string s852Tag = ((string)hOptions["pattern"]).Substring(0, 4);

            string localpattern = ((string)hOptions["pattern"]);
            // localpattern starts as the raw template. In MultipleCopyMode it also collects filled
            // values, so copies added later for indexed parameters start with those values.
            localist.Add(localpattern);
            // Set once the marker line has been placed, or under ifNotPresent once the tag was
            // found, so that at most one marker is placed in a record through the normal path.
            bool hasNewFieldAdded = false;
            // When true, a filled value goes into localpattern and every existing copy, not only
            // the current one. Subfield parameters without '[x]' set it and indexed parameters
            // clear it, and it carries from one parameter to the next within a record.
            bool MultipleCopyMode = false;
            pcount = 0;

            try
            {
                while (SourceFile.Peek() > -1)
                {
                    currentLine = SourceFile.ReadLine();
                    if (!String.IsNullOrEmpty(currentLine))
                    {
                        // Leader lines start a record; this count only feeds the error message.
                        if ( (currentLine.ToLower().StartsWith("=ldr")) || (currentLine.StartsWith("=000")))
                        {
                            lastLead = lastLead + 1;
                        }
                    }

                    // A blank line ends a record. The line read when the input runs out also takes
                    // this branch instead of being added to the buffer, so input is expected to
                    // end with a blank line after the last record.
                    if (currentLine.Length == 0 || SourceFile.Peek() == -1)
                    {
                        // Extra blank lines between records find an empty buffer and write
                        // nothing.
                        if (recordBuffer.Length > 0)
                        {
                            // Example: with two indexed occurrences, localist holds two filled
                            // copies and localpattern becomes copy1 + NewLine + copy2. Two fields
                            // are inserted and pcount grows by 2.
                            localpattern = String.Join(System.Environment.NewLine, localist.ToArray());
                            current_task_id = current_task_id + 1;

                            // {me_URI} exists only under ReplaceIfFound and stands in for each
                            // existing field of the tag. Every such field is replaced by the
                            // filled template, and any leftover marker line is dropped.
                            if (recordBuffer.IndexOf("{me_URI}") > -1)
                            {
                                recordBuffer = recordBuffer.Replace("{me_URI}", localpattern);
                                recordBuffer = recordBuffer.Replace("{me_placeholder}" + System.Environment.NewLine, "");
                                helpers.LogString(current_task_id.ToString(), "", localpattern, "Build New Field");
                                pcount = pcount + localist.Count();

                            }
                            else if (recordBuffer.IndexOf("{me_placeholder}") > -1 && 
                                        System.Convert.ToBoolean(hOptions["AlwayAdd"]))
                            {
                                // AlwayAdd: the marker keeps its trailing newline, so the template
                                // lands on its own line where the marker was.
                                recordBuffer = recordBuffer.Replace("{me_placeholder}", localpattern);
                                helpers.LogString(current_task_id.ToString(), "", localpattern, "Build New Field");
                                pcount = pcount + localist.Count();

                            }
                            else if (recordBuffer.IndexOf(s852Tag + "  ") > -1 &&
                                System.Convert.ToBoolean(hOptions["ifNotPresent"]) )
                            {
                                // ifNotPresent and the record already has a field with the tag:
                                // nothing is added, and only the marker line is removed.
                                recordBuffer = recordBuffer.Replace("{me_placeholder}" + System.Environment.NewLine, "");
                            }
                            else if (recordBuffer.IndexOf("{me_placeholder}") > -1 &&
                                        System.Convert.ToBoolean(hOptions["ifNotPresent"]))
                            {
                                // ifNotPresent with a marker and no field of the tag: the template
                                // goes in at the marker.
                                recordBuffer = recordBuffer.Replace("{me_placeholder}", localpattern);
                                helpers.LogString(current_task_id.ToString(), "", localpattern, "Build New Field");
                                pcount = pcount + localist.Count();
                            }
                            else if (recordBuffer.IndexOf("{me_placeholder}") > -1)
                            {
                                // A marker with none of the matching options set is removed, so
                                // the marker text never reaches the output.
                                recordBuffer = recordBuffer.Replace("{me_placeholder}" + System.Environment.NewLine, "");
                            }
                            else if (System.Convert.ToBoolean(hOptions["AlwayAdd"]) ||
                                        System.Convert.ToBoolean(hOptions["ifNotPresent"]) && (
                                        (recordBuffer.IndexOf(s852Tag + "  ") == -1 && 
                                        recordBuffer.IndexOf(s852Tag) == -1 )))
                            {
                                // Reached when no marker or {me_URI} line applies, so the template
                                // is appended at the end of the record. Operator precedence groups
                                // the condition as AlwayAdd OR (ifNotPresent AND tag absent).
                                recordBuffer = recordBuffer + localpattern + System.Environment.NewLine;
                                helpers.LogString(current_task_id.ToString(), "", localpattern, "Build New Field: ");
                                pcount = pcount + localist.Count();
                            }

                            //Remove all proxy parameters that haven't been filled in
                            foreach (var p in (ArrayList)hOptions["proxyParams"])
                            {
                                // Parameters never matched in this record would otherwise leave
                                // literal {name} text in the output.
                                recordBuffer = recordBuffer.Replace("{" + p + "}", "");
                            }

                            //Fields left with an empty subfield are removed and no longer counted.
                            string regex = @"=[0-9]{3}.{4}\$[0-9a-z][\r\n]+";
                            // The pattern matches a line that holds only '=', three digits, four
                            // more characters (the spaces and indicators), '$' and one code
                            // character, followed by its line break, e.g. '=500  01$a'. Every such
                            // line in the record is removed and each one is taken off pcount.
                            int v = Regex.Matches(recordBuffer, regex).Count;

                            if (v > 0)
                            {
                                recordBuffer = Regex.Replace(recordBuffer, regex, "");
                                pcount = pcount - v;
                            }

                            // recordBuffer ends with a newline and WriteLine adds another, which
                            // leaves the blank separator line between records.
                            DestinationFile.WriteLine(recordBuffer);
                            recordBuffer = "";
                            // Resets all per-record state, so the next record starts from the raw
                            // template with a single copy and no counters.
                            localpattern = ((string)hOptions["pattern"]);
                            localist.Clear();
                            i2index.Clear();
                            localist.Add(localpattern);
                            hasNewFieldAdded = false;
                            // EventPump is called once for each record written.
                            parent_Object.EventPump("");
                            MultipleCopyMode = false;
                        }
                    }
                    else
                    {

                        // Fill phase: each proxy parameter is tried against every non-blank line.
                        // A parameter names a tag ('500') or a tag and subfield ('245$a'),
                        // optionally followed by '[x]' and a chain such as '.find("x").trim(" ")'.
                        foreach (var pr in (ArrayList)hOptions["proxyParams"])
                        {
                            string currentField = (string)pr;
                            bool hasSubfield = false;
                            // '$' in the fourth position marks a subfield parameter, e.g. '245$a'.
                            if (currentField.Length >= 5 && currentField.Substring(3, 1) == "$")
                            {
                                hasSubfield = true;
                            }

                            // '245$a' matches lines starting '=245'. A non-blank line shorter than
                            // four characters makes Substring throw, which ends processing in the
                            // catch below.
                            if (currentLine.Substring(0, 4) == "=" + currentField.Substring(0,3)) // Make certain that a valid parameter has been found.
                            {
                                //Set this up for generic situations where we don't need to care about indicators when finding and replacing
                                if (hasSubfield == false)
                                {
                                    // Unindexed parameters always fill copy 0.
                                    Int32 index = 0;
                                    // '[x]' right after the tag, e.g. '500[x]', makes each repeat
                                    // of that tag in the record fill its own copy: the first
                                    // occurrence fills copy 0, the second copy 1, and so on.
                                    if (currentField.Length > 4 && currentField.Substring(3, 1) == "[")
                                    {
                                        MultipleCopyMode = false;

                                        //If the field doesn't have a subfield, default to setting up indicator values to match on
                                        //This also means the user has to have specified subfield with the format [x]
                                        string i1 = currentField.Substring(4, 1);
                                        string i2 = currentField.Substring(currentField.IndexOf("]"), 1);

                                        // Dropping '[x]' leaves the bare tag, which keys the
                                        // occurrence counter.
                                        currentField = currentField.Replace("[x]", "");
                                        if (!i2index.ContainsKey(currentField.Substring(0, 3)))
                                        {
                                            i2index.Add(currentField.Substring(0, 3), 0);
                                        }
                                        else
                                        {
                                            i2index[currentField.Substring(0, 3)] = i2index[currentField.Substring(0, 3)] + 1;
                                            index = i2index[currentField.Substring(0, 3)];
                                            // A new copy is taken from localpattern, so it carries
                                            // values already spread in MultipleCopyMode but not
                                            // the values written only into earlier copies.
                                            if (localist.Count() - 1 < index)
                                            {
                                                localist.Add(localpattern);
                                            }
                                        }
                                    }


                                    string local = "";

                                    // isEscaped passes the value through Uri.EscapeDataString
                                    // after any function chain has run, e.g. a space becomes %20.
                                    if (System.Convert.ToBoolean(hOptions["isEscaped"]))
                                    {
                                        //Preprocess the parameter and then check to see if the cluster field needs to be processed
                                        if (! ProcessPosition(currentLine, (string)pr, ref currentField))
                                        {
                                            // The .find text was not in this line, so this
                                            // parameter skips the line and its placeholder stays
                                            // open for a later line.
                                            continue;
                                        }

                                        // currentField now has any .find clause removed. A
                                        // remaining '.' means a function chain follows.
                                        local = localist[index];
                                        if (currentField.IndexOf(".") == -1)
                                        {
                                            // Substring(6) takes everything after '=', the tag and
                                            // the two spaces, so the indicators are part of the
                                            // value, e.g. '=500  01$aNote' gives '01$aNote'.
                                            // Trailing whitespace is trimmed.
                                            local = local.Replace("{" + (string)pr + "}", Uri.EscapeDataString(currentLine.Substring(6).TrimEnd()));
                                            // In MultipleCopyMode the same value also goes into
                                            // localpattern and every copy, whatever the index.
                                            if (MultipleCopyMode)
                                            {
                                                localpattern = localpattern.Replace("{" + (string)pr + "}", Uri.EscapeDataString(currentLine.Substring(6).TrimEnd()));
                                                for (int i = 0; i < localist.Count(); i++)
                                                {
                                                    localist[i] = localist[i].Replace("{" + (string)pr + "}", Uri.EscapeDataString(currentLine.Substring(6).TrimEnd()));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            bool e = false;
                                            // The error flag is not read here; when the chain
                                            // fails, the placeholder gets an empty string.
                                            local = local.Replace("{" + (string)pr + "}", Uri.EscapeDataString(PreProcessString(currentField, currentLine.Substring(6).TrimEnd(), out e)));
                                            if (MultipleCopyMode)
                                            {
                                                localpattern = localpattern.Replace("{" + (string)pr + "}", Uri.EscapeDataString(PreProcessString(currentField, currentLine.Substring(6).TrimEnd(), out e)));
                                                for (int i = 0; i < localist.Count(); i++)
                                                {
                                                    localist[i] = localist[i].Replace("{" + (string)pr + "}", Uri.EscapeDataString(PreProcessString(currentField, currentLine.Substring(6).TrimEnd(), out e)));
                                                }
                                            }

                                        }
                                    }
                                    else
                                    {
                                        //Preprocess the parameter and then check to see if the cluster field needs to be processed
                                        if (! ProcessPosition(currentLine, (string)pr, ref currentField))
                                        {
                                            continue;
                                        }

                                        local = localist[index];
                                        if (currentField.IndexOf(".") == -1)
                                        {
                                            // Same filling as in the escaped branch, but with the
                                            // raw text.
                                            local = local.Replace("{" + (string)pr + "}", currentLine.Substring(6).TrimEnd());
                                            if (MultipleCopyMode)
                                            {
                                                localpattern = localpattern.Replace("{" + (string)pr + "}", currentLine.Substring(6).TrimEnd());
                                                for (int i = 0; i < localist.Count(); i++)
                                                {
                                                    localist[i] = localist[i].Replace("{" + (string)pr + "}", currentLine.Substring(6).TrimEnd());
                                                }
                                            }
                                        }
                                        else
                                        {
                                            bool e = false;
                                            local = local.Replace("{" + (string)pr + "}", PreProcessString(currentField, currentLine.Substring(6).TrimEnd(), out e));
                                            if (MultipleCopyMode)
                                            {
                                                localpattern = localpattern.Replace("{" + (string)pr + "}", PreProcessString(currentField, currentLine.Substring(6).TrimEnd(), out e));
                                                for (int i = 0; i < localist.Count(); i++)
                                                {
                                                    localist[i] = localist[i].Replace("{" + (string)pr + "}", PreProcessString(currentField, currentLine.Substring(6).TrimEnd(), out e));
                                                }
                                            }

                                        }
                                    }

                                    // Stores the filled copy back at its index.
                                    localist[index] = local;
                                }
                                else
                                {
                                    //Get offset point
                                    var _Subfields = currentLine.Split("$".ToCharArray());
                                    // MultipleCopies stays false in this method, so the subfield
                                    // loop ends at the first subfield whose code matches.
                                    bool MultipleCopies = false;
                                    string backup = currentField;
                                    // Piece 0 is the text before the first '$', so subfields start
                                    // at piece 1, each beginning with its code. For example, '=245
                                    // 10$aTitle$bRest' gives 'aTitle' and 'bRest'.
                                    for (int i = 1; i < _Subfields.Length; i++)
                                    {
                                        if (_Subfields[i].Substring(0, 1) == currentField.Substring(4, 1))  //store the subfield code 
                                        {
                                            Int32 index = 0;
                                            // '[x]' after the code, e.g. '700$a[x]', indexes
                                            // copies per tag plus code, under the key '700$a'.
                                            if (currentField.Length > 5 && currentField.Substring(5, 1) == "[")
                                            {
                                                MultipleCopyMode = false;
                                                currentField = currentField.Replace("[x]", "");
                                                if (!i2index.ContainsKey(currentField.Substring(0, 5)))
                                                {
                                                    i2index.Add(currentField.Substring(0, 5), 0);
                                                }
                                                else
                                                {
                                                    i2index[currentField.Substring(0, 5)] = i2index[currentField.Substring(0, 5)] + 1;
                                                    index = i2index[currentField.Substring(0, 5)];
                                                    if (localist.Count() - 1 < index)
                                                    {
                                                        localist.Add(localpattern);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without an index, the value goes into every copy
                                                // and into localpattern.
                                                MultipleCopyMode = true;
                                            }

                                            //Preprocess the parameter and then check to see if the cluster field needs to be processed
                                            if (!ProcessPosition(_Subfields[i], (string)pr, ref currentField))
                                            {
                                                // The .find text is matched against this subfield
                                                // only; a miss moves on to the next subfield of the
                                                // line.
                                                continue;
                                            }

                                            string local = localist[index];
                                            Int32 offset = 0;
                                            currentField = currentField.Replace("[x]", "");
                                            if (currentField.IndexOf(".") > -1)
                                            {

                                                // offset is the length of the code part from
                                                // position 4 to the first '.', or to the end. For
                                                // '245$a' or '245$a.trim(" ")' it is 1, and a longer
                                                // code part skips one extra character.
                                                offset = currentField.Substring(4, (currentField.IndexOf(".", 4) - 4)).Length;
                                            }
                                            else
                                            {
                                                offset = currentField.Substring(4).Length;
                                            }
                                            if (offset > 1)
                                            {
                                                offset = offset + 1;
                                            }

                                            // With offset 1, the piece 'aTitle' gives 'Title'.
                                            string insertText = _Subfields[i].Substring(offset);
                                            // Only the unescaped path runs the function chain;
                                            // escaped subfield values go through EscapeDataString
                                            // without it.
                                            if (!System.Convert.ToBoolean(hOptions["isEscaped"]))
                                            {
                                                if (currentField.IndexOf(".") == -1)
                                                {
                                                    local = local.Replace("{" + (string)pr + "}", insertText);
                                                    if (MultipleCopyMode)
                                                    {
                                                        localpattern = localpattern.Replace("{" + (string)pr + "}", insertText);
                                                        for (int j = 0; j < localist.Count(); j++)
                                                        {
                                                            localist[j] = localist[j].Replace("{" + (string)pr + "}", insertText);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    bool e = false;
                                                    local = local.Replace("{" + (string)pr + "}", PreProcessString(currentField, insertText, out e));
                                                    if (MultipleCopyMode)
                                                    {
                                                        localpattern = localpattern.Replace("{" + (string)pr + "}", PreProcessString(currentField, insertText, out e));
                                                        for (int j = 0; j < localist.Count(); j++)
                                                        {
                                                            localist[j] = localist[j].Replace("{" + (string)pr + "}", PreProcessString(currentField, insertText, out e));
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                local = local.Replace("{" + (string)pr + "}", Uri.EscapeDataString(insertText));
                                                if (MultipleCopyMode)
                                                {
                                                    localpattern = localpattern.Replace("{" + (string)pr + "}", Uri.EscapeDataString(insertText));
                                                    for (int j = 0; j < localist.Count(); j++)
                                                    {
                                                        localist[j] = localist[j].Replace("{" + (string)pr + "}", Uri.EscapeDataString(insertText));
                                                    }
                                                }
                                            }

                                            if (!MultipleCopies) // Stop at the first match unless multiple copies are wanted
                                            {
                                                localist[index] = local;
                                                break;
                                            }
                                            localist[index] = local;
                                            currentField = backup;
                                            offset = 0;
                                        }
                                    }
                                }
                            }
                        }

                        // Placement phase: marks where the new field goes in the record being
                        // read.
                        if (currentLine.Substring(0, 4) == s852Tag)
                        {
                            if (System.Convert.ToBoolean(hOptions["ReplaceIfFound"]))
                            {
                                // Under ReplaceIfFound, every line with the new field's tag
                                // becomes a {me_URI} line, which is swapped for the template at
                                // record end.
                                currentLine = "{me_URI}";
                            }
                            else if (System.Convert.ToBoolean(hOptions["AlwayAdd"]))
                            {
                                // AlwayAdd: the marker goes just before the first field with the
                                // same tag, unless one was already placed.
                                if (!hasNewFieldAdded)
                                {
                                    currentLine = "{me_placeholder}" + System.Environment.NewLine + currentLine;
                                    hasNewFieldAdded = true;
                                }
                            }
                            else if (System.Convert.ToBoolean(hOptions["ifNotPresent"]))
                            {
                                // ifNotPresent: a marker already placed is removed because the tag
                                // exists, and the flag is cleared. A marker placed again by a
                                // later higher-numbered field is removed at record end, because
                                // the tag is present.
                                if (recordBuffer.IndexOf("{me_placeholder}") > -1)
                                {
                                    recordBuffer = recordBuffer.Replace("{me_placeholder}" + System.Environment.NewLine, "");
                                    hasNewFieldAdded = false;

                                }
                                else
                                {
                                    hasNewFieldAdded = true;
                                }
                            }
                        }
                        else if ((helpers.IsNumeric(currentLine.Substring(1, 3))) && (System.Convert.ToInt32(currentLine.Substring(1, 3)) > System.Convert.ToInt32(s852Tag.Substring(1, 3))) && hasNewFieldAdded == false)
                        {
                            // The first field whose numeric tag exceeds the new tag (when
                            // helpers.IsNumeric accepts its three tag characters) gets the marker
                            // in front of it, which keeps numeric order. With new tag '=500', a
                            // record holding 245, 520 and 650 gets the marker before 520.
                            currentLine = "{me_placeholder}" + System.Environment.NewLine + currentLine;
                            hasNewFieldAdded = true;
                        }

                        // Lines that are only whitespace are dropped. A marker carries its own
                        // newline, so the marker and the original line are added together.
                        if (currentLine.Trim().Length > 0)
                        {
                            recordBuffer = recordBuffer + currentLine + System.Environment.NewLine;
                        }
                    }
                }

                // Closing flushes the writer; in text mode the output is then read from sTempFile.
                SourceFile.Close();
                DestinationFile.Close();

            }
            catch (Exception ex)
            {
                // LastError gets the leader count at the failure point. The method still returns
                // the path or the text written so far, and pcount keeps its count up to the
                // failure.
                parent_Object.LastError = "At record number: " + lastLead.ToString() +"\n" + ex.ToString();
                SourceFile.Close();
                DestinationFile.Close();

            }
            return sTempFile.ToString();
        }


        /// <summary>
        /// Applies a '.find("text")' clause. When tproxyparam has one, the result tells whether
        /// line contains the text, and on a match t receives the parameter with the clause cut out.
        /// On a miss t gets the unchanged parameter and false is returned. Without a clause, t gets
        /// tproxyparam and the result is true. Example: '500.find("Thesis")' against '=500
        /// 01$aThesis note' gives t = '500' and true.
        /// </summary>
        private bool ProcessPosition(string line, string tproxyparam, ref string t)
        {
            string temp = "";
            string backup = tproxyparam;

            if (tproxyparam.IndexOf(".find") > -1)
            {

                //Cut out the find(...) part of the parameter
                if (tproxyparam.IndexOf("\").") > -1)
                {
                    // With more functions after the clause, the cut ends at the quote and
                    // parenthesis before the next '.', e.g. '245$a.find("x").trim(" ")' leaves
                    // '245$a.trim(" ")'.
                    if (tproxyparam.IndexOf("\").", tproxyparam.IndexOf(".find")) > -1)
                    {

                        temp = tproxyparam.Substring(tproxyparam.IndexOf(".find"), tproxyparam.IndexOf("\").") - tproxyparam.IndexOf(".find") + 2);
                    }
                    else
                    {
                        temp = tproxyparam.Substring(tproxyparam.IndexOf(".find"), tproxyparam.IndexOf("\")", tproxyparam.IndexOf(".find")) - tproxyparam.IndexOf(".find") + 2);
                    }
                }
                else
                {
                    // The clause is the last part, so everything from '.find' on is cut.
                    temp = tproxyparam.Substring(tproxyparam.IndexOf(".find"));
                }

                tproxyparam = tproxyparam.Remove(tproxyparam.IndexOf(".find"), temp.Length);
                temp = temp.TrimEnd(".".ToCharArray());

                // The search text lies after 'find("', and dropping the last two characters
                // removes the closing '")'.
                string[] s = new string[] { temp.Substring(temp.IndexOf("find(\"") + "find(\"".Length) };
                s[0] = s[0].Substring(0, s[0].Length - 2);

                if (line.IndexOf(s[0]) > -1)
                {
                    t = tproxyparam;
                    return true;
                }
                else
                {
                    //User pattern not matched, so don't update at all.  Move on.
                    t = backup;
                    return false;
                }
            }
            else
            {
                t = backup;
                return true;
            }
        }

        /// <summary>
        /// Runs the function chain that follows the field part of p on data, left to right, and
        /// returns the result. The functions are replace("a","b"), substring(start,length),
        /// regex("pattern","replacement") followed by helpers.ProcessCase, trim("chars"),
        /// trimstart("chars") and trimend("chars"). Any exception, such as a substring past the
        /// end, sets bError and returns an empty string. Example: p '245$a.trim(" .")' with data '
        /// Title. ' returns 'Title'.
        /// </summary>
        private string PreProcessString(string p, string data, out bool bError)
        {
            bError = false;
            Int32 counter = 0;
            try
            {
                // A subfield parameter skips six characters ('245$a.') and a tag-only parameter
                // skips four ('500.'), leaving the chain at the front.
                if (p.Substring(3, 1) == "$")
                {
                    p = p.Substring(6);
                }
                else
                {
                    p = p.Substring(4);
                }
                while (FindFunction(p))
                {
                    // At most six functions are applied; anything after that is left unapplied.
                    if (counter > 5)
                    {
                        break;
                    }
                    string temp = "";
                    string[] s;

                    if (p.IndexOf("replace") == 0)
                    {
                        // Each step takes p from its start through the first '").' or, when there
                        // is none, all of the rest. That much is removed from p, so the next
                        // function name is at the front.
                        if (p.IndexOf("\").") > -1)
                        {
                            temp = p.Substring(p.IndexOf("replace"), p.IndexOf("\").") + 3);
                        }
                        else
                        {
                            temp = p.Substring(p.IndexOf("replace"));
                        }

                        p = p.Remove(0, temp.Length);
                        temp = temp.TrimEnd(".".ToCharArray());

                        // For 'replace("a","b")' the text splits at '","'. The first part loses
                        // everything through 'e("' and the second loses its closing '")', giving
                        // 'a' and 'b'.
                        s = new string[] { temp.Substring(0, temp.IndexOf("\",\"")) };
                        s = new string[] { s[0], temp.Substring(s[0].Length + "\",\"".Length) };
                        s[0] = s[0].Substring(s[0].IndexOf("e(\"") + "e(\"".Length);
                        s[1] = s[1].Substring(0, s[1].Length - 2);

                        // String.Replace replaces every occurrence and is case-sensitive.
                        data = data.Replace(s[0], s[1]);
                    }
                    else if (p.IndexOf("substring") == 0)
                    {
                        if (p.IndexOf("\").") > -1)
                        {
                            temp = p.Substring(p.IndexOf("substring"), p.IndexOf("\").") + 3);
                        }
                        else
                        {
                            temp = p.Substring(p.IndexOf("substring"));
                        }

                        p = p.Remove(0, temp.Length);
                        temp = temp.TrimEnd(".".ToCharArray());

                        // 'substring(2,3)' splits at the first comma into '2' and '3', with the
                        // closing parenthesis dropped. data.Substring(2, 3) then turns 'abcdefg'
                        // into 'cde'.
                        s = new string[] { temp.Substring(0, temp.IndexOf(",")) };
                        s = new string[] { s[0], temp.Substring(s[0].Length + ",".Length) };
                        s[0] = s[0].Substring(s[0].IndexOf("g(") + "g(".Length);
                        s[1] = s[1].Substring(0, s[1].Length - 1);

                        data = data.Substring(Convert.ToInt32(s[0]), Convert.ToInt32(s[1]));
                    }
                    else if (p.IndexOf("regex") == 0)
                    {

                        if (p.IndexOf("\").") > -1)
                        {
                            temp = p.Substring(p.IndexOf("regex"), p.IndexOf("\").") + 3);
                        }
                        else
                        {
                            temp = p.Substring(p.IndexOf("regex"));
                        }

                        p = p.Remove(0, temp.Length);
                        temp = temp.TrimEnd(".".ToCharArray());

                        s = new string[] { temp.Substring(0, temp.IndexOf("\",\"")) };
                        s = new string[] { s[0], temp.Substring(s[0].Length + "\",\"".Length) };
                        // Parsed like replace, with 'x("' marking the start of the pattern.
                        s[0] = s[0].Substring(s[0].IndexOf("x(\"") + "x(\"".Length);
                        s[1] = s[1].Substring(0, s[1].Length - 2);

                        // The replacement uses .NET regex syntax, so '$1' refers to the first
                        // group; helpers.ProcessCase then processes the result.
                        data = Regex.Replace(data, s[0], s[1] );
                        data = helpers.ProcessCase(data);
                    }
                    else if (p.IndexOf("trimstart") == 0)
                    {
                        // trimstart and trimend are tested before trim because both names start
                        // with 'trim'.
                        if (p.IndexOf("\").") > -1)
                        {
                            temp = p.Substring(p.IndexOf("trimstart"), p.IndexOf("\").") + 3);
                        }
                        else
                        {
                            temp = p.Substring(p.IndexOf("trimstart"));
                        }

                        p = p.Remove(0, temp.Length);
                        temp = temp.TrimEnd(".".ToCharArray());

                        s = new string[] { temp.Substring(temp.IndexOf("trimstart(\"") + "trimstart(\"".Length) };
                        s[0] = s[0].Substring(0, s[0].Length - 2);
                        // The quoted text is a set of characters, not a string: 'trimstart("0 ")'
                        // removes any mix of leading zeros and spaces.
                        data = data.TrimStart(s[0].ToCharArray());
                    }

                    else if (p.IndexOf("trimend") == 0)
                    {
                        if (p.IndexOf("\").") > -1)
                        {
                            temp = p.Substring(p.IndexOf("trimend"), p.IndexOf("\").") + 3);
                        }
                        else
                        {
                            temp = p.Substring(p.IndexOf("trimend"));
                        }

                        p = p.Remove(0, temp.Length);
                        temp = temp.TrimEnd(".".ToCharArray());

                        s = new string[] { temp.Substring(temp.IndexOf("trimend(\"") + "trimend(\"".Length) };
                        s[0] = s[0].Substring(0, s[0].Length - 2);

                        data = data.TrimEnd(s[0].ToCharArray());
                    }

                    else if (p.IndexOf("trim") == 0)
                    {
                        if (p.IndexOf("\").") > -1)
                        {
                            temp = p.Substring(p.IndexOf("trim"), p.IndexOf("\").") + 3);
                        }
                        else
                        {
                            temp = p.Substring(p.IndexOf("trim"));
                        }

                        p = p.Remove(0, temp.Length);
                        temp = temp.TrimEnd(".".ToCharArray());

                        s = new string[] { temp.Substring(temp.IndexOf("trim(\"") + "trim(\"".Length) };
                        s[0] = s[0].Substring(0, s[0].Length - 2);

                        data = data.Trim(s[0].ToCharArray());
                    }
                    counter++;
                }
                return data;
            }
            catch
            {
                // bNewField does not read bError, so this empty string becomes the inserted value.
                bError = true;
                return "";
            }
        }

        /// <summary>
        /// Returns true when p starts with one of the six function names. An empty p, or any other
        /// leading text, ends the chain in PreProcessString.
        /// </summary>
        private bool FindFunction(string p)
        {
            if (p.IndexOf("substring") == 0)
            {
                return true;
            }
            else if (p.IndexOf("trim") == 0)
            {
                return true;
            }
            else if (p.IndexOf("trimend") == 0)
            {
                return true;
            }
            else if (p.IndexOf("trimstart") == 0)
            {
                return true;
            }
            else if (p.IndexOf("replace") == 0)
            {
                return true;
            }
            else if (p.IndexOf("regex") == 0)
            {
                return true;
            }

            return false;
        }


    }
}
