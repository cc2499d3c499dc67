/*
 * Rewrites MARC-style text records, where each line is a field such as "=245  10$aTitle", a record
 * starts at an =LDR or =000 line, and blank lines separate records. Edit_Field replaces text
 * inside chosen fields, Change_Indicators rewrites the two characters after the tag, and
 * Copy_Fields copies or renames fields and regroups each record through helpers.CustomSort. Each
 * method either reads the file named by sSource and writes a temp file, returning that file's
 * path, or, with isFile false, treats sSource as the text itself and returns the edited text. All
 * three keep a record counter that starts at zero, or at parent_Object.by_record_task_index in
 * string mode, and rises at each record start. The counter goes to helpers.LogString with every
 * change, while lCount returns how many changes were made.
 */
using static meedit60.meedit60;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    /// <summary>
    /// Holds only the encoding and the parent link that the three edit methods share; nothing else
    /// carries over between calls.
    /// </summary>
    internal class EditField
    {

        private Encoding pEncoding;

        /// <summary>
        /// Read only in string mode, where its by_record_task_index seeds the record number passed
        /// to helpers.LogString, so log entries line up with the caller's position; when it is
        /// null, numbering starts at zero.
        /// </summary>
        internal meedit60 parent_Object = null;

        /// <summary>
        /// Used both to read the source file and to write the temp file in file mode. Byte order
        /// marks are not used to detect the encoding, so this value alone decides how the input is
        /// decoded. It must be non-null before any call with isFile true, because the stream
        /// constructors reject a null encoding.
        /// </summary>
        public Encoding FileEncoding
        {
            get
            {
                return this.pEncoding;
            }
            set
            {
                this.pEncoding = value;
            }
        }

        /// <summary>
        /// Rewrites every line that starts with the field prefix, then returns a temp path in file
        /// mode or the edited text otherwise. sField may carry a span as "tag|offset:length", which
        /// limits the work to that slice of the field data; without one, the span is the whole
        /// data. Because sField and sReplace are ref, the caller sees the bare tag and the expanded
        /// replacement. lCount counts one per changed line for empty and exact finds, one per
        /// occurrence for case-insensitive finds, and matches plus helper counts for regex.
        /// </summary>
        public string Edit_Field(ref string sSource, ref string sField, ref string sFind, ref string sReplace, int int_case, out int lCount, bool isFile = true)
        {
            string sRec = "";
            string sLine = "";
            string sField_Newdata = "";
            int lBeginOffset = 0;
            int lLength = 0;
            int pos;
            int lLocalCount = 0;
            long CurrentRecord = 0;

            // Splits "tag|offset:length"; for example, "008|2:3" gives tag "008", offset 2 and
            // length 3. Text after "|" that has no colon leaves both at zero, but it still counts
            // as a span spec in the sField_Newdata checks below.
            if (sField.IndexOf("|") > -1)
            {

                string[] sField_Parts = sField.Split("|".ToCharArray());
                sField = sField_Parts[0];

                sField_Newdata = sField_Parts[1];
                if (sField_Newdata.IndexOf(":") > -1)
                {
                    sField_Parts = sField_Newdata.Split(":".ToCharArray());
                    try
                    {
                        lBeginOffset = Convert.ToInt32(sField_Parts[0]);
                        lLength = Convert.ToInt32(sField_Parts[1]);
                    }
                    catch
                    {
                        // A non-numeric offset or length resets both to zero, which gives an empty
                        // span at the start of the data.
                        lBeginOffset = 0;
                        lLength = 0;
                    }
                }
            }

            // sFieldCheck is the prefix each line must start with. A "=" is added if absent, and
            // any x or * is dropped, so "24x" becomes "=24" and matches every tag from 240 to 249.
            // The text is lowercased only when an x or * was present.
            string sFieldCheck = sField;

            if (sFieldCheck.StartsWith("=") == false)
            {
                sFieldCheck = "=" + sFieldCheck;
            }

            if (sFieldCheck.ToLower().IndexOf("x") > -1)
            {
                sFieldCheck = sFieldCheck.ToLower().Replace("x", "");
            }

            if (sFieldCheck.ToLower().IndexOf("*") > -1)
            {
                sFieldCheck = sFieldCheck.ToLower().Replace("*", "");
            }

            // Functions are expanded before the newline handling, so expanded text is also subject
            // to the \n conversion below.
            sReplace = helpers.Expand_Functions(sReplace);

            // A backslash-n in the replacement becomes a real line break, so one field can be
            // replaced by several lines. A doubled backslash before n is protected by a
            // placeholder and comes out as a literal backslash-n. For example, "a\nb" gives two
            // lines, while "a\\nb" gives the text "a\nb".
            if (sReplace.IndexOf("\\n") > -1)
            {
                if (sReplace.IndexOf("\\\\n") == -1)
                {
                    sReplace = sReplace.Replace("\\n", Environment.NewLine);
                }
                else
                {
                    sReplace = sReplace.Replace("\\\\n", "{me__n}");
                    sReplace = sReplace.Replace("\\n", Environment.NewLine);
                    sReplace = sReplace.Replace("{me__n}", "\\n");
                }
            }

            // lCount is set here so the early return below still leaves it assigned.
            lCount = 0;

            // In file mode a missing source yields an empty string. In string mode sSource is the
            // text itself, so the existence check has no effect.
            if (File.Exists(sSource) == false)
            {
                if (isFile == true)
                {
                    return "";
                }
            }

            StringBuilder sfileoutput = null;
            TextReader reader = null;
            TextWriter writer = null;

            // In file mode, sfileoutput holds the temp file path that is returned at the end. In
            // string mode, the output builds up inside sfileoutput and its text is returned. The
            // same reader and writer loop serves both modes.
            if (isFile == true)
            {
                sfileoutput = new StringBuilder(helpers.GenerateTempFile());
                reader = new StreamReader(sSource, this.FileEncoding, false);
                writer = new StreamWriter(sfileoutput.ToString(), false, this.FileEncoding);
                helpers.PreserveTempFile(sfileoutput.ToString());
            }
            else
            {
                if (parent_Object != null)
                {
                    // Numbering starts from the caller's record index, so log entries carry
                    // absolute record numbers.
                    CurrentRecord = parent_Object.by_record_task_index;
                }

                sfileoutput = new StringBuilder();
                reader = new StringReader(sSource);
                writer = new StringWriter(sfileoutput);
            }

            // Each input line produces one WriteLine, although sRec may itself hold line breaks
            // when the replacement adds them or the /r regex mode splits a field.
            while (reader.Peek() > -1)
            {
                sLine = reader.ReadLine();

                // Whitespace-only lines, which separate records, are written as empty lines and
                // are never edited.
                if (sLine.Trim().Length==0)
                {
                    writer.WriteLine("");
                    continue;
                }

                string s_controlfield = "";
                string s_fielddata = "";
                string s_indicator = "";

                // An =LDR or =000 line starts a new record. The counter is used only in log
                // entries.
                if (sLine.ToLower().StartsWith("=ldr") || sLine.ToLower().StartsWith("=000"))
                {
                    CurrentRecord = CurrentRecord + 1;
                }

                // Prefix test against sFieldCheck; for example, "=245" matches "=245  10$aTitle".
                // Lines that fail the test are written unchanged.
                if (sLine.Substring(0, sFieldCheck.Length) == sFieldCheck)
                {

                    // A data field is split at its first "$": s_controlfield keeps the tag and
                    // indicators ("=245  10"), s_fielddata keeps "$aTitle", and s_indicator keeps
                    // that data's first two characters ("$a"). A line without "$" is treated as a
                    // control field with a fixed six-character head such as "=008  ".
                    if (sLine.IndexOf("$") > -1)
                    {
                        s_controlfield = sLine.Substring(0, sLine.IndexOf("$"));
                        s_fielddata = sLine.Substring(sLine.IndexOf("$"));
                        s_indicator = s_fielddata.Substring(0, 2);
                    }
                    else
                    {
                        s_controlfield = sLine.Substring(0, 6);
                        s_fielddata = sLine.Substring(6);
                    }

                    // Without a span spec, the span covers all the field data from offset 0.
                    if (sField_Newdata.Trim().Length == 0)
                    {
                        lLength = s_fielddata.Length;
                    }
                    try
                    {

                        // With an empty find, the span is overwritten by sReplace. For example,
                        // data "abcdef" with "|2:3" and replacement "XYZ" gives "ab"+"XYZ"+"f";
                        // with no span, the whole data is replaced.
                        if (sFind.Length == 0)
                        {
                            // Tags LDR, 000 or numeric below 10 are treated as control fields
                            // here, but both branches build the same result.
                            if (sFieldCheck.ToLower().StartsWith("=ldr") || sFieldCheck.StartsWith("=000") ||
                                (helpers.IsNumeric(sFieldCheck.Substring(1, 3)) &&
                                (Convert.ToInt32(sFieldCheck.Substring(1, 3)) < 10)))
                            {
                                //controlfield

                                sRec = s_controlfield + s_fielddata.Substring(0, lBeginOffset) + sReplace + s_fielddata.Substring(lBeginOffset + lLength);
                                lCount = lCount + 1;
                            }
                            else
                            {
                                sRec = s_controlfield + s_fielddata.Substring(0, lBeginOffset) + sReplace + s_fielddata.Substring(lBeginOffset + lLength);
                                lCount = lCount + 1;

                            }
                        }
                        else
                        {
                            // int_case picks the matching mode by comparison with the TextCompare
                            // values.
                            switch (int_case)
                            {
                                // Exact, case-sensitive matching: the span is tested for sFind.
                                // With no span spec, every occurrence in the whole data is
                                // replaced; with a span, only occurrences inside it are replaced,
                                // and the text before and after is kept. Each changed line gets
                                // one count and one log entry.
                                case ((int)TextCompare.binary):
                                    // Data no longer than the offset leaves the line unchanged.
                                    if (s_fielddata.Length > lBeginOffset)
                                    {
                                        if (s_fielddata.Substring(lBeginOffset, lLength).IndexOf(sFind) > -1)
                                        {
                                            if (sField_Newdata.Trim().Length == 0)
                                            {
                                                sRec = s_controlfield + s_fielddata.Replace(sFind, sReplace);
                                            }
                                            else
                                            {
                                                sRec = s_controlfield + s_fielddata.Substring(0, lBeginOffset) + s_fielddata.Substring(lBeginOffset, lLength).Replace(sFind, sReplace) + s_fielddata.Substring(lBeginOffset + lLength);
                                            }

                                            helpers.LogString(CurrentRecord.ToString(), sLine, sRec, "Edit Field");
                                            lCount = lCount + 1;
                                        }
                                        else
                                        {
                                            sRec = sLine;
                                        }
                                    }
                                    else
                                    {
                                        sRec = sLine;
                                    }
                                    break;
                                // Case-insensitive matching. Matches are found on lowercased
                                // copies, but the text between matches is copied from the
                                // original, so without a span only the matched pieces change.
                                case ((int)TextCompare.text):
                                    pos = 0;
                                    sRec = "";

                                    if (sField_Newdata.Trim().Length == 0)
                                    {


                                        // Without a span, each pass consumes the data up to and
                                        // including the next match, so pos stays 0. For example,
                                        // with data "$aCat cat", find "cat" and replacement "dog",
                                        // the first pass gives sRec "$adog" and data " cat". The
                                        // second pass gives "$adog dog" and empty data, and lCount
                                        // rises by 2.
                                        do
                                        {
                                            lLocalCount = s_fielddata.ToLower().IndexOf(sFind.ToLower(), pos);

                                            if (lLocalCount > -1)
                                            {
                                                sRec = sRec + s_fielddata.Substring(pos, lLocalCount) + sReplace;
                                                s_fielddata = s_fielddata.Remove(0, lLocalCount + sFind.Length);

                                                helpers.LogString(CurrentRecord.ToString(), sLine, sRec, "Edit Field");
                                                lCount = lCount + 1;
                                            }
                                            else if (sLine.Length > 0)
                                            {
                                                if (string.IsNullOrEmpty(sRec))
                                                {
                                                    sRec = s_fielddata;
                                                }
                                                else
                                                {
                                                    sRec = sRec + s_fielddata;
                                                }
                                                pos = 0;
                                                s_fielddata = "";
                                                break;
                                            }
                                        } while (s_fielddata.ToLower().IndexOf(sFind.ToLower()) > -1);

                                    }
                                    else
                                    {
                                        // With a span, matches are sought only inside it, and the
                                        // whole span is lowercased before replacing, so its
                                        // unmatched text also comes out in lower case. For
                                        // example, span "ABC Def" with find "def" and replacement
                                        // "X" gives "abc X". Each changed line counts once.
                                        lLocalCount = s_fielddata.Substring(lBeginOffset, lLength).ToLower().IndexOf(sFind.ToLower());

                                        if (lLocalCount > -1)
                                        {
                                            sRec = s_fielddata.Substring(0, lBeginOffset) + s_fielddata.Substring(lBeginOffset, lLength).ToLower().Replace(sFind.ToLower(), sReplace) + s_fielddata.Substring(lBeginOffset + lLength);
                                            // Clearing the data marks it as used, so the tail step
                                            // below adds nothing more.
                                            s_fielddata = "";
                                            helpers.LogString(CurrentRecord.ToString(), sLine, sRec, "Edit Field");
                                            lCount = lCount + 1;
                                        }
                                    }


                                    // Whatever data remains, either the text after the last match
                                    // or the whole field when a span search failed, is appended
                                    // after the rebuilt part.
                                    if (s_fielddata.Length > 0)
                                    {
                                        if (string.IsNullOrEmpty(sRec))
                                        {
                                            sRec = s_fielddata;
                                        }
                                        else
                                        {
                                            sRec = sRec + s_fielddata;
                                        }
                                    }

                                    // The head, meaning the tag and indicators, is put back in
                                    // front in every outcome of this mode.
                                    sRec = s_controlfield + sRec;

                                    break;
                                // Regex mode. lCount first gains the number of matches in the
                                // span, and the helper calls below can add more.
                                case ((int)TextCompare.regex):
                                    {
                                        // The "@" only marks a verbatim identifier, so the pattern
                                        // is simply sFind. Singleline makes "." match line breaks
                                        // as well.
                                        Regex oRegex = new Regex(@sFind, RegexOptions.Singleline);
                                        MatchCollection oMatches = oRegex.Matches(s_fielddata.Substring(lBeginOffset, lLength));

                                        lCount = lCount + oMatches.Count;

                                        if (oMatches.Count > 0)
                                        {
                                            if (sField_Newdata.Trim().Length == 0)
                                            {

                                                // A replacement ending in "/r" switches to split
                                                // mode. Otherwise the span, which here is the whole
                                                // data, is rewritten in place. Replacements
                                                // containing ucase(, lcase( or titlecase( go through
                                                // helpers.specialRegExtensions, which reports its
                                                // own count.
                                                if (!sReplace.EndsWith("/r"))
                                                {
                                                    if (sReplace.IndexOf("ucase(") == -1 && sReplace.IndexOf("lcase(") == -1 && sReplace.IndexOf("titlecase(") == -1)
                                                    {

                                                        sRec = Regex.Replace(s_fielddata.Substring(lBeginOffset, lLength), sFind, sReplace);

                                                    }
                                                    else
                                                    {
                                                        int lSCount = 0;
                                                        // The helper returns the rewritten span and gives
                                                        // back its count through lSCount, which is added to
                                                        // the match count.
                                                        sRec = helpers.specialRegExtensions(s_fielddata.Substring(lBeginOffset, lLength), sFind, sReplace, out lSCount);
                                                        lCount = lCount + lSCount;
                                                    }
                                                    sRec = s_controlfield + sRec;

                                                }
                                                else
                                                {
                                                    // Split mode removes the "/r" and rewrites each
                                                    // match on its own, writing one output line per
                                                    // non-blank result under the same head; text outside
                                                    // the matches is dropped. A result not starting with
                                                    // "$" gets the field's first subfield code in front.
                                                    // For example, head "=650  10", s_indicator "$a" and
                                                    // result "Dogs" give "=650  10$aDogs".
                                                    string sTempReplace = sReplace.Substring(0, sReplace.Length - 2);

                                                    string sResult = "";

                                                    foreach (Match m in oMatches)
                                                    {
                                                        if (sTempReplace.IndexOf("ucase(") == -1 && sTempReplace.IndexOf("lcase(") == -1 &&
                                                            sTempReplace.IndexOf("titlecase(") == -1)
                                                        {
                                                            sResult = oRegex.Replace(m.Value, sTempReplace);
                                                        }
                                                        else
                                                        {
                                                            int lo = 0;
                                                            sResult = helpers.specialRegExtensions(m.Value, sFind, sTempReplace, out lo);
                                                            lCount = lCount + lo;
                                                        }

                                                        if (sResult.Trim().Length > 0)
                                                        {
                                                            if (sResult.StartsWith("$") == false)
                                                            {
                                                                sRec = sRec + s_controlfield +
                                                                    s_indicator + sResult + Environment.NewLine;
                                                            }
                                                            else
                                                            {
                                                                sRec = sRec + s_controlfield + sResult + Environment.NewLine;
                                                            }
                                                        }
                                                    }
                                                    // The trailing line break after the last piece is
                                                    // removed because WriteLine adds one. If no result
                                                    // was non-blank, sRec stays empty and an empty line
                                                    // is written.
                                                    sRec = sRec.TrimEnd(Environment.NewLine.ToCharArray());
                                                }

                                            }
                                            else
                                            {
                                                // With a span, the plain path replaces only inside
                                                // the span and keeps the text on both sides. The
                                                // helper path runs on the whole field data.
                                                if (sReplace.IndexOf("ucase(") == -1 && sReplace.IndexOf("lcase(") == -1 && sReplace.IndexOf("titlecase") == -1)
                                                {

                                                    sRec = s_fielddata.Substring(0, lBeginOffset) + oRegex.Replace(s_fielddata.Substring(lBeginOffset, lLength), sReplace) + s_fielddata.Substring(lBeginOffset + lLength);
                                                }
                                                else
                                                {
                                                    int lCount2 = 0;
                                                    sRec = helpers.specialRegExtensions(s_fielddata, sFind, sReplace, out lCount2);
                                                    lCount = lCount + lCount2;
                                                }

                                                sRec = s_controlfield + sRec;
                                            }

                                            // The field data, not the full line, is logged as the
                                            // before value.
                                            helpers.LogString(CurrentRecord.ToString(), s_fielddata, sRec, "Edit Field");

                                        }
                                        else
                                        {
                                            // When nothing matches, the line is unchanged.
                                            sRec = sLine;
                                        }

                                        break;
                                    }
                            }

                        }
                    }
                    catch (System.Exception e)
                    {
                        // Any failure on a line, such as a span past the end of the data, an
                        // invalid pattern or a helper error, is logged with record -1, and the
                        // line is written unchanged so the run continues.
                        helpers.LogString("-1", sLine, e.Message, "Edit Field: Error attempting to process this operation");
                        sRec = sLine;
                    }



                }
                else
                {
                    //write the line as normal
                    sRec = sLine;
                }

                // sRec is reset after each write, because split mode appends to it and must start
                // each line empty.
                writer.WriteLine(sRec);
                sRec = "";
            }

            // Closing the writer flushes the temp file in file mode; the return value is the temp
            // path there and the edited text otherwise.
            reader.Close();
            writer.Close();

            return sfileoutput.ToString();
        }

        /// <summary>
        /// Rewrites the indicator characters at positions 6 and 7, right after "=tag  ", in
        /// matching fields. sargs holds the field, the indicators to match, an optional condition
        /// text and the new indicators; with fewer than four entries it returns an empty string
        /// with lCount 0. In the match pattern "*" accepts any character, and in the new indicators
        /// it keeps the old one. lCount counts changed indicator positions, not lines.
        /// </summary>
        public string Change_Indicators(ref string sSource, ref string[] sargs, out int lCount, bool isFile = true)
        {
            long CurrentRecord = 0;
            lCount = 0;

            if (sargs.Length < 4)
            {
                return "";
            }

            if (File.Exists(sSource) == false)
            {
                if (isFile == true)
                {
                    return "";
                }
            }

            string workingfield = "";
            string workingindicator = "";
            string combinedindicators = "";
            string MYfield = sargs[0];
            string currentindicators = sargs[1];
            string condition = sargs[2];
            string newindicators = sargs[3];

            // The field prefix is normalized as in Edit_Field: "=" is added and x or * is removed,
            // so "6xx" becomes "=6" and matches every tag starting with 6.
            string MYfield2 = MYfield;

            if (MYfield2.StartsWith("=") == false)
            {
                MYfield2 = "=" + MYfield2;
            }

            if (MYfield2.ToLower().IndexOf("x") > -1)
            {
                MYfield2 = MYfield2.ToLower().Replace("x", "");
            }

            if (MYfield2.ToLower().IndexOf("*") > -1)
            {
                MYfield2 = MYfield2.ToLower().Replace("*", "");
            }

            // Short patterns are padded with wildcards; for example, "1" becomes "1*", so a
            // one-character argument constrains or changes only the first indicator.
            if (currentindicators.Length < 2)
            {
                currentindicators = currentindicators.PadRight(2, '*');
            }

            if (newindicators.Length < 2)
            {
                newindicators = newindicators.PadRight(2, '*');
            }


            TextReader reader = null;
            TextWriter writer = null;
            StringBuilder filePath = null;


            // Same setup as Edit_Field: a temp file path is returned in file mode and the text in
            // string mode.
            if (isFile == true)
            {
                filePath = new StringBuilder(helpers.GenerateTempFile());
                reader = new StreamReader(sSource, this.FileEncoding, false);
                writer = new StreamWriter(filePath.ToString(), false, this.FileEncoding);
                helpers.PreserveTempFile(filePath.ToString());
            }
            else
            {
                if (parent_Object != null)
                {
                    CurrentRecord = parent_Object.by_record_task_index;
                }

                filePath = new StringBuilder();
                reader = new StringReader(sSource);
                writer = new StringWriter(filePath);
            }



            while (reader.Peek() > -1)
            {

                workingfield = reader.ReadLine();

                if (workingfield.Trim().Length > 0)
                {
                    // The last non-blank input line gets an extra line break, so the output ends
                    // with an empty line after it.
                    if (reader.Peek() == -1)
                    {
                        workingfield = workingfield + Environment.NewLine;
                    }

                    if (workingfield.ToLower().StartsWith("=ldr") || workingfield.ToLower().StartsWith("=000"))
                    {
                        CurrentRecord = CurrentRecord + 1;
                    }

                    if (workingfield.Substring(0, MYfield2.Length) == MYfield2)
                    {
                        bool found = false;

                        // With a condition, the line must also contain that text somewhere, in the
                        // tag, indicators or data, before its indicators are examined; otherwise
                        // it is written unchanged.
                        if (condition.Length > 0)
                        {
                            // workingindicator takes as many characters from position 6 as the
                            // match pattern has, which is two after padding.
                            workingindicator = workingfield.Substring(6, currentindicators.Length);

                            if (workingfield.IndexOf(condition) > -1)
                            {
                                if (currentindicators.IndexOf("*") < 0)
                                {
                                    if (workingindicator == currentindicators)
                                    {
                                        found = true;
                                    }
                                }
                                else
                                {
                                    // Backslashes and dots are escaped so they match literally,
                                    // then each "*" becomes "."; for example, "1*" becomes "1."
                                    // and "\*" becomes "\\.". The pattern is not anchored, but it
                                    // is as long as the indicator text, so it can only match from
                                    // the start.
                                    if (Regex.IsMatch(workingindicator, currentindicators.Replace("\\", "\\\\").Replace(".", "\\.").Replace("*", ".")) == true)
                                    {
                                        found = true;
                                    }
                                }

                                if (found == true)
                                {
                                    workingindicator = workingfield.Substring(6, currentindicators.Length);

                                    // At each position, the new character replaces the old one
                                    // unless the new one is "*", which keeps the old. For example,
                                    // line "=245  10$aTitle" with match "1*" and new "*4" keeps
                                    // "1", sets the second character to "4", and gives "=245
                                    // 14$aTitle" with lCount raised by 1. Each replaced position
                                    // is counted and logged.
                                    for (int i = 0; i < currentindicators.Length; i++)
                                    {
                                        if ((workingindicator.Substring(i, 1) == currentindicators.Substring(i, 1)) || currentindicators.Substring(i, 1) == "*")
                                        {
                                            if (newindicators.Length >= i)
                                            {
                                                if ((newindicators.Substring(i, 1) != "*"))
                                                {
                                                    combinedindicators = combinedindicators + newindicators.Substring(i, 1);
                                                    lCount = lCount + 1;
                                                    helpers.LogString(CurrentRecord.ToString(), "", workingfield, "Change Indicators");
                                                }
                                                else
                                                {
                                                    combinedindicators = combinedindicators + workingindicator.Substring(i, 1);
                                                }
                                            }
                                            else
                                            {
                                                combinedindicators = combinedindicators + workingindicator.Substring(i, 1);
                                            }
                                        }
                                        else
                                        {
                                            combinedindicators = combinedindicators + workingindicator.Substring(i, 1);
                                        }
                                    }
                                }
                                else
                                {
                                    // When the indicators do not match, they are reused as they
                                    // are.
                                    combinedindicators = workingindicator;
                                }

                                // The line is rebuilt from the six-character head, the new
                                // indicators and everything after the old ones. combinedindicators
                                // is cleared so the next line starts fresh.
                                workingfield = workingfield.Substring(0, 6) + combinedindicators + workingfield.Substring(6 + workingindicator.Length);
                                combinedindicators = "";
                                writer.WriteLine(workingfield);

                            }
                            else
                            {
                                combinedindicators = "";
                                writer.WriteLine(workingfield);
                            }
                        }
                        else
                        {
                            // Without a condition, the same match and merge as above applies to
                            // every line of the field.
                            workingindicator = workingfield.Substring(6, currentindicators.Length);
                            if (currentindicators.IndexOf("*") < 0)
                            {
                                if (workingindicator == currentindicators)
                                {
                                    found = true;
                                }
                            }
                            else if (Regex.IsMatch(workingindicator, currentindicators.Replace("\\", "\\\\").Replace(".", "\\.").Replace("*", ".")) == true)
                            {
                                found = true;
                            }

                            if (found == true)
                            {
                                for (int i = 0; i < currentindicators.Length; i++)
                                {
                                    if ((workingindicator.Substring(i, 1) == currentindicators.Substring(i, 1)) || currentindicators.Substring(i, 1) == "*")
                                    {
                                        if (newindicators.Length >= i)
                                        {
                                            if ((newindicators.Substring(i, 1) != "*"))
                                            {
                                                combinedindicators = combinedindicators + newindicators.Substring(i, 1);
                                                helpers.LogString(CurrentRecord.ToString(), "", workingfield, "Change Indicators");
                                                lCount = lCount + 1;
                                            }
                                            else
                                            {
                                                combinedindicators = combinedindicators + workingindicator.Substring(i, 1);
                                            }
                                        }
                                        else
                                        {
                                            combinedindicators = combinedindicators + workingindicator.Substring(i, 1);
                                        }
                                    }
                                    else
                                    {
                                        combinedindicators = combinedindicators + workingindicator.Substring(i, 1);
                                    }
                                }
                            }
                            else
                            {
                                combinedindicators = workingindicator;
                            }

                            workingfield = workingfield.Substring(0, 6) + combinedindicators + workingfield.Substring(6 + workingindicator.Length);
                            combinedindicators = "";
                            writer.WriteLine(workingfield);

                        }
                    }
                    else
                    {
                        combinedindicators = "";
                        writer.WriteLine(workingfield); //write the line as normal
                    }
                }
                else
                {
                    // Blank lines are kept as empty lines.
                    writer.WriteLine("");
                }
            }

            // Returns the temp file path in file mode and the rewritten text in string mode.
            reader.Close();
            writer.Close();

            return filePath.ToString();
        }

        /// <summary>
        /// Copies or moves fields of one tag to another tag, optionally only those containing sFind
        /// as plain text or regex, then regroups each record with helpers.CustomSort. The sargs
        /// entries are: [0] the source tag, [1] the new tag with an optional subfield such as
        /// "500$a", [2] "true" to replace the source line instead of adding a copy, [3] "false" for
        /// plain-text finding and anything else for regex, [4] the regex replacement, and [5] an
        /// optional nth spec. Records are buffered until a blank line so the new lines can be
        /// sorted into place.
        /// </summary>
        public string Copy_Fields(ref string sSource, ref string[] sargs, ref string sFind, out int lCount, bool isFile = true)
        {
            lCount = 0;

            if (sargs.Length < 3)
            {
                return "";
            }

            if (File.Exists(sSource) == false)
            {
                if (isFile == true)
                {
                    return "";
                }
            }

            string sRec = "";
            string sRuleBuffer = "";
            string pers_MYfield = sargs[0];
            string pers_newindicatorfield = sargs[1];
            string pers_alter = sargs[2];
            string pers_regex = sargs[3];
            string pers_regexRep = sargs[4];

            string CopyGrpField = pers_newindicatorfield;
            bool copyNth = false;
            int copyNthValue = 1;

            // A sixth argument that is neither blank nor "false" keeps one occurrence untouched.
            // The number after ":" picks which one, with 1 used when it is missing or not numeric;
            // for example, "n:2" keeps the second. It also forces move mode, so other occurrences
            // are renamed rather than copied.
            if (sargs.Length > 5)
            {
                if (sargs[5].Trim() == "false" || sargs[5].Trim().Length == 0)
                {
                    copyNth = false;
                }
                else
                {
                    copyNth = true;

                    try
                    {
                        string woof = sargs[5].Split(":".ToCharArray())[1];
                        if (helpers.IsNumeric(woof))
                        {
                            copyNthValue = Convert.ToInt32(woof);
                        }
                    }
                    catch
                    {
                        copyNthValue = 1;
                    }

                    pers_alter = "true";
                }
            }

            // Both tags get a leading "=" so the fixed offsets below hold: characters 1 to 3 are
            // the tag, and for the new field anything from character 4 on is the subfield prefix.
            if (pers_MYfield.StartsWith("=") == false)
            {
                pers_MYfield = "=" + pers_MYfield;
            }

            if (pers_newindicatorfield.StartsWith("=") == false)
            {
                pers_newindicatorfield = "=" + pers_newindicatorfield;
            }

            long CurrentRecord = 0;

            // CopyGrpField is the raw second argument, taken before "=" is added, cut to four
            // characters when it names a subfield; for example, "500$a" becomes "500$". It is the
            // key handed to helpers.CustomSort.
            if (CopyGrpField.IndexOf("$") > -1)
            {
                CopyGrpField = CopyGrpField.Substring(0, 4);
            }

            TextReader reader = null;
            TextWriter writer = null;
            StringBuilder filePath = null;


            // Same file and string setup as the other methods.
            if (isFile == true)
            {
                filePath = new StringBuilder(helpers.GenerateTempFile());
                reader = new StreamReader(sSource, this.FileEncoding, false);
                writer = new StreamWriter(filePath.ToString(), false, this.FileEncoding);
                helpers.PreserveTempFile(filePath.ToString());
            }
            else
            {
                if (parent_Object != null)
                {
                    CurrentRecord = parent_Object.by_record_task_index;
                }

                filePath = new StringBuilder();
                reader = new StringReader(sSource);
                writer = new StringWriter(filePath);
            }

            // ithValue counts occurrences of the source tag within the current record and resets
            // at each record start.
            int ithValue = 0;


            while (reader.Peek() > -1)
            {
                sRec = reader.ReadLine();

                // A blank line ends a record: the buffered lines are sorted by helpers.CustomSort,
                // trailing CR and LF characters are trimmed, and the record is written followed by
                // one empty line. Further blank lines write nothing, because the buffer is then
                // empty.
                if (sRec.Trim().Length == 0)
                {
                    if (!String.IsNullOrEmpty(sRuleBuffer))
                    {
                        sRuleBuffer = helpers.CustomSort(CopyGrpField, sRuleBuffer);
                        sRuleBuffer = sRuleBuffer.TrimEnd("\r\n".ToCharArray());
                        writer.WriteLine(sRuleBuffer + Environment.NewLine);
                    }
                    sRuleBuffer = "";
                }
                else
                {
                    if (sRec.ToLower().StartsWith("=ldr") || sRec.ToLower().StartsWith("=000"))
                    {
                        ithValue = 0;
                        CurrentRecord = CurrentRecord + 1;
                    }

                    // Compares the exact three-character tag, so unlike the other methods there is
                    // no x wildcard here.
                    if (sRec.Substring(1, 3) == pers_MYfield.Substring(1, 3))
                    {
                        ithValue++;
                        // The chosen occurrence is buffered unchanged. Raising ithValue past
                        // copyNthValue means no later occurrence of the tag is taken for it.
                        if (copyNth && ithValue == copyNthValue)
                        {
                            ithValue++;
                            sRuleBuffer = sRuleBuffer + sRec + Environment.NewLine;
                            continue;
                        }

                        // With a find string, only lines containing it are converted; the others
                        // fall through and are buffered unchanged.
                        if (sFind.Trim().Length > 0)
                        {
                            if (pers_regex == "false")
                            {
                                if (sRec.IndexOf(sFind) > -1)
                                {
                                    // Move: the line is replaced. A source tag below 10 is a
                                    // control field whose data starts at position 6, and it
                                    // becomes a data field with two backslash indicators plus the
                                    // named subfield or "$a"; for example, "=001  12345" with new
                                    // field "500$a" gives "=500  \\$a12345". A data field changes
                                    // only its tag: "=245  10$aTitle" moved to 246 gives "=246
                                    // 10$aTitle".
                                    if (pers_alter == "true")
                                    {
                                        if (helpers.IsNumeric(pers_MYfield.Substring(1, 3)) && (Convert.ToInt32(pers_MYfield.Substring(1, 3)) < 10))
                                        {
                                            if (pers_newindicatorfield.IndexOf("$") > -1)
                                            {
                                                //sourcefield is a controlfield, new field is a datafield
                                                sRec = "=" + pers_newindicatorfield.Substring(1, 3) + "  \\\\" +
                                                pers_newindicatorfield.Substring(4) + sRec.Substring(6);
                                            }
                                            else
                                            {
                                                //source field is a controlfield, new field is a controlfield
                                                sRec = "=" + pers_newindicatorfield.Substring(1, 3) + "  \\\\$a" +
                                                sRec.Substring(6);
                                            }
                                        }
                                        else
                                        {
                                            sRec = "=" + pers_newindicatorfield.Substring(1, 3) + sRec.Substring(4);
                                        }
                                    }
                                    else
                                    {
                                        // Copy: the original line stays and the converted line
                                        // follows after a line break, so both enter the buffer as
                                        // one entry for CustomSort.
                                        if (helpers.IsNumeric(pers_MYfield.Substring(1, 3)) && (Convert.ToInt32(pers_MYfield.Substring(1, 3)) < 10))
                                        {
                                            if (pers_newindicatorfield.IndexOf("$") > -1)
                                            {
                                                //sourcefield is a controlfield, new field is a datafield
                                                sRec = sRec + Environment.NewLine + "=" + pers_newindicatorfield.Substring(1, 3) + "  \\\\" +
                                                pers_newindicatorfield.Substring(4) + sRec.Substring(6);
                                            }
                                            else
                                            {
                                                //source field is a controlfield, new field is a controlfield
                                                sRec = sRec + Environment.NewLine + "=" + pers_newindicatorfield.Substring(1, 3) + "  \\\\$a" +
                                                sRec.Substring(6);
                                            }
                                        }
                                        else
                                        {
                                            sRec = sRec + Environment.NewLine + "=" + pers_newindicatorfield.Substring(1, 3) + sRec.Substring(4);
                                        }
                                    }

                                    // Each converted line gets one log entry and one count.
                                    helpers.LogString(CurrentRecord.ToString(), "", sRec, "Copy Field");
                                    lCount = lCount + 1;
                                }
                            }
                            else
                            {
                                //regular expression
                                if (Regex.IsMatch(sRec, sFind) == true)
                                {
                                    // Regex mode: the whole line is tested against sFind, and the
                                    // new text is Regex.Replace applied to the data from position
                                    // 6 with sargs[4]. Most forms put only two spaces after the
                                    // new tag, so a data field's old indicators are part of the
                                    // replaced text. For example, "=245  10$aOld" with find "Old",
                                    // replacement "New" and new tag 246 gives "=246  10$aNew".
                                    if (pers_alter == "true")
                                    {
                                        if (helpers.IsNumeric(pers_MYfield.Substring(1, 3)) && (Convert.ToInt32(pers_MYfield.Substring(1, 3)) < 10))
                                        {
                                            if (pers_newindicatorfield.IndexOf("$") > -1)
                                            {
                                                //sourcefield is a controlfield, new field is a datafield
                                                sRec = "=" + pers_newindicatorfield.Substring(1, 3) + "  \\\\" + pers_newindicatorfield.Substring(4) + Regex.Replace(sRec.Substring(6), sFind, pers_regexRep);
                                            }
                                            else
                                            {
                                                //source field is a controlfield, new field is a controlfield
                                                sRec = "=" + pers_newindicatorfield.Substring(1, 3) + "  " + Regex.Replace(sRec.Substring(6), sFind, pers_regexRep);
                                            }
                                        }
                                        else
                                        {
                                            sRec = "=" + pers_newindicatorfield.Substring(1, 3) + "  " + Regex.Replace(sRec.Substring(6), sFind, pers_regexRep);
                                        }
                                    }
                                    else
                                    {
                                        // Copy form of the regex conversion: the original line
                                        // comes first and the converted line follows it.
                                        if (helpers.IsNumeric(pers_MYfield.Substring(1, 3)) && (Convert.ToInt32(pers_MYfield.Substring(1, 3)) < 10))
                                        {
                                            if (pers_newindicatorfield.IndexOf("$") > -1)
                                            {
                                                //sourcefield is a controlfield, new field is a datafield
                                                sRec = sRec + Environment.NewLine + "=" + pers_newindicatorfield.Substring(1, 3) + "  \\\\" + pers_newindicatorfield.Substring(4) + Regex.Replace(sRec.Substring(6), sFind, pers_regexRep);
                                            }
                                            else
                                            {
                                                //source field is a controlfield, new field is a controlfield
                                                sRec = sRec + Environment.NewLine + "=" + pers_newindicatorfield.Substring(1, 3) + "  " + Regex.Replace(sRec.Substring(6), sFind, pers_regexRep);
                                            }
                                        }
                                        else
                                        {
                                            sRec = sRec + Environment.NewLine + "=" + pers_newindicatorfield.Substring(1, 3) + "  " + 
                                                Regex.Replace(sRec.Substring(6), sFind, pers_regexRep);
                                        }
                                    }

                                    helpers.LogString(CurrentRecord.ToString(), "", sRec, "Copy Field");
                                    lCount = lCount + 1;

                                }
                            }
                        }
                        else
                        {
                            if (copyNth && ithValue == copyNthValue)
                            {
                                ithValue++;
                                sRuleBuffer = sRuleBuffer + sRec + Environment.NewLine;
                                continue;
                            }

                            // With an empty find, every occurrence of the source tag is converted
                            // under the same move and copy rules as the plain-text path.
                            if (pers_alter == "true")
                            {
                                if (helpers.IsNumeric(pers_MYfield.Substring(1, 3)) && (Convert.ToInt32(pers_MYfield.Substring(1, 3)) < 10))
                                {
                                    if (pers_newindicatorfield.IndexOf("$") > -1)
                                    {
                                        //sourcefield is a controlfield, new field is a datafield
                                        sRec = "=" + pers_newindicatorfield.Substring(1, 3) + "  \\\\" +
                                        pers_newindicatorfield.Substring(4) + sRec.Substring(6);
                                    }
                                    else
                                    {
                                        //source field is a controlfield, new field is a controlfield
                                        sRec = "=" + pers_newindicatorfield.Substring(1, 3) + "  \\\\$a" +
                                        sRec.Substring(6);
                                    }
                                }
                                else
                                {
                                    sRec = "=" + pers_newindicatorfield.Substring(1, 3) + sRec.Substring(4);
                                }
                            }
                            else
                            {
                                if (helpers.IsNumeric(pers_MYfield.Substring(1, 3)) && (Convert.ToInt32(pers_MYfield.Substring(1, 3)) < 10))
                                {
                                    if (pers_newindicatorfield.IndexOf("$") > -1)
                                    {
                                        //sourcefield is a controlfield, new field is a datafield
                                        sRec = sRec + Environment.NewLine + "=" + pers_newindicatorfield.Substring(1, 3) + "  \\\\" +
                                        pers_newindicatorfield.Substring(4) + sRec.Substring(6);
                                    }
                                    else
                                    {
                                        //source field is a controlfield, new field is a controlfield
                                        sRec = sRec + Environment.NewLine + "=" + pers_newindicatorfield.Substring(1, 3) + "  \\\\$a" +
                                        sRec.Substring(6);
                                    }
                                }
                                else
                                {
                                    sRec = sRec + Environment.NewLine + "=" + pers_newindicatorfield.Substring(1, 3) + sRec.Substring(4);
                                }
                            }
                            helpers.LogString(CurrentRecord.ToString(), "", sRec, "Copy Field");
                            lCount = lCount + 1;
                        }

                        // Whether converted or not, the line joins the record buffer, and
                        // CustomSort places it when the record is flushed.
                        sRuleBuffer = sRuleBuffer + sRec + Environment.NewLine;
                    }
                    else
                    {
                        // Lines of other tags, including the leader, are buffered unchanged.
                        sRuleBuffer = sRuleBuffer + sRec + Environment.NewLine;
                    }
                }
            }

            // Flushes the last record, in the same sorted form, when the input does not end with a
            // blank line.
            if (!String.IsNullOrEmpty(sRuleBuffer))
            {
                sRuleBuffer = helpers.CustomSort(CopyGrpField, sRuleBuffer);
                sRuleBuffer = sRuleBuffer.TrimEnd("\r\n".ToCharArray());
                writer.WriteLine(sRuleBuffer + Environment.NewLine);
                sRuleBuffer = "";
            }

            // Returns the temp file path in file mode and the regrouped text in string mode.
            reader.Close();
            writer.Close();

            return filePath.ToString();
        }
    }
}
