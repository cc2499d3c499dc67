/*
 * Builds text reports from a line-based record file. In the file, a line begins with "=" and a
 * three-character tag, records are separated by blank lines, and a line starting with "=LDR" (any
 * case) or "=000" opens a record. Each entry method reads the source once, keeps per-record and
 * whole-file tallies in local dictionaries or hashtables, and writes the destination when reading
 * is done. The reports are value counts for a search, tag and subfield counts, per-record tag
 * counts, template output filled from chosen fields, and fixed-width spine labels. The template
 * path hands any format containing "#SP" to the label builder. Template filling depends on
 * character 30 markers that are inserted before substitution and removed after it.
 */
using static meedit60.meedit60;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;

namespace meedit60
{
    /// <summary>
    /// Holds no state apart from pParent. Each report method opens its own reader and writer and
    /// keeps its tallies in locals, so calls do not carry data into one another.
    /// </summary>
    internal class Reporting
    {
        /// <summary>
        /// Must be set before any method other than Field_Count or the private helpers is called.
        /// Those methods read its FileEncoding for input and output. The three scanning methods
        /// other than GenerateLabelTemplate also call its EventPump with an empty string at each
        /// record-start line.
        /// </summary>
        internal meedit60 pParent = null;

        /// <summary>
        /// Counts the values found by a plain substring search or a regex and writes them as a
        /// tab-separated table. hash holds total occurrences across the file. found holds how many
        /// records contained each value at least once, and LocalSearch acts as the set of values
        /// seen in the current record. The three bool flags choose which columns appear, both in
        /// the header and in every row.
        /// </summary>
        internal void GenerateCustomReport(string sSource, string sDest, string sSearch, string sGroupBy, bool bRegEx, bool bGroup, bool bTotalCount, bool bTotalInRecord)
        {
            Dictionary<string, int> hash = new Dictionary<string, int>();
            Dictionary<string, int> found = new Dictionary<string, int>();
            UTF8Encoding encoding = new UTF8Encoding(false);
            Dictionary<string, bool> LocalSearch = new Dictionary<string, bool>();
            StreamReader sr = new StreamReader(sSource, pParent.FileEncoding);
            string sLine = "";
            while (sr.Peek() > -1)
            {
                sLine = sr.ReadLine();
                // A blank line closes the current record, and so does the line just read when
                // nothing remains in the stream. That closing line is not searched.
                if (sLine.Trim().Length == 0 || sr.Peek() == -1)
                {
                    //we load the local search into found.
                    if (LocalSearch != null && LocalSearch.Count > 0)
                    {
                        // found counts records, not occurrences. Each distinct value collected for
                        // the record adds exactly one at each record end.
                        foreach (string s in LocalSearch.Keys)
                        {
                            if (found.ContainsKey(s))
                                found[s] += 1;
                            else
                                found.Add(s, 1);
                        }
                    }
                }
                else
                {
                    // A record-start line empties the per-record set before the line itself is
                    // searched. Values gathered since the last start line are therefore the only
                    // ones credited to this record.
                    if ((sLine.ToLower().StartsWith("=ldr") || sLine.StartsWith("=000")))
                    {
                        LocalSearch.Clear();
                        pParent.EventPump("");
                    }
                    if (!bRegEx)
                    {
                        // Plain mode ignores sGroupBy and uses the entire line as the key. Two
                        // lines count as the same value only when they are identical, and this
                        // IndexOf(string) comparison is culture-sensitive.
                        if (sLine.IndexOf(sSearch) > -1)
                        {
                            
                            if (hash.ContainsKey(sLine))
                                hash[sLine] += 1;
                            else
                                hash.Add(sLine, 1);
                            // LocalSearch is a set kept in dictionary form. Only the presence of a
                            // key matters, and the bool value is never read.
                            if (!LocalSearch.ContainsKey(sLine))
                            {
                                LocalSearch.Add(sLine, true);
                            }

                        }
                    }
                    else
                    {
                        // In regex mode each match on a line counts on its own. A pattern that
                        // matches twice on one line adds two to hash but still only one to found
                        // for that record.
                        MatchCollection matches = Regex.Matches(sLine, sSearch);
                        if (matches != null && matches.Count > 0)
                        {
                            foreach (System.Text.RegularExpressions.Match m in matches)
                            {
                                // sGroupBy names a capture group: "$2" becomes "2" and selects
                                // group 2 of each match, while an empty value selects the whole
                                // match. Non-numeric text makes Convert.ToInt32 throw. A group
                                // number the pattern does not have yields an unsuccessful group
                                // whose empty Value is what gets counted.
                                string key = sGroupBy.Replace("$", "").Trim();
                                string data = "";
                                if (key.Trim().Length == 0)
                                {
                                    data = m.Value;
                                }
                                else
                                {
                                    data = m.Groups[Convert.ToInt32(key)].Value;
                                }
                                if (hash.ContainsKey(data))
                                    hash[data] += 1;
                                else
                                    hash.Add(data, 1);

                                if (!LocalSearch.ContainsKey(data))
                                {
                                    LocalSearch.Add(data, true);
                                }
                            }
                        }
                    }
                }
            }
            sr.Close();

            //Write the file
            StreamWriter sw = new StreamWriter(sDest, false, pParent.FileEncoding);
            string headers = "";
            // Header and rows use the same column order: key, total occurrences, then records
            // containing the key. When a flag is off, that column is left out of both.
            if (bGroup)
                headers = "Key (" + sSearch + ")\t";
            if (bTotalCount)
                headers += "Total\t";
            if (bTotalInRecord)
                headers += "Total Records";

            sw.WriteLine(headers);
            // Keys are sorted with the default culture-aware string comparer, so rows follow
            // alphabetical rather than ordinal order.
            string[] sKey = hash.Keys.ToArray<string>();
           
            System.Array.Sort<string>(sKey);
            foreach (string key in sKey)
            {
                string recordLine = "";
                if (bGroup)
                    recordLine = key + "\t";
                if (bTotalCount)
                    recordLine += hash[key] + "\t";
                if (bTotalInRecord)
                {
                    // A key can be missing from found when its record was followed directly by
                    // another record-start line with no blank line between. The start line clears
                    // LocalSearch before any record end adds it to found, so such a key reports 0
                    // records.
                    if (found.ContainsKey(key))
                    {
                        recordLine += found[key];
                    }
                    else
                        recordLine += "0";
                }

                sw.WriteLine(recordLine);
            }
            sw.Close();
        }

        /// <summary>
        /// Tallies three counts for each three-character tag: how many lines carry it, how many
        /// records contain it, and how often each subfield code appears under it. It then writes a
        /// single report as tab-separated text, XML or HTML, chosen by reportType. It reads the
        /// source as UTF-8 whatever pParent says. A record ends only at a blank line or the last
        /// line of the file.
        /// </summary>
        internal void Field_Count(string sSource, string sDest, ReportType reportType)
        {
            string field = "Field";
            string label = "Subfield";
            string total = "Total";
            string totalInRecord = "In Records";
            // TotalRecordHash maps a tag to the number of records containing it. WorkingHash holds
            // the current record's tag counts and is emptied at each record end. Both are untyped
            // Hashtables, so reading a missing key returns null rather than throwing, and the null
            // checks below rely on that.
            Hashtable TotalRecordHash = new Hashtable();
            Hashtable WorkingHash = new Hashtable();

            UTF8Encoding encoding = new UTF8Encoding(false);
            // FileMode.Create truncates an existing destination right away, before any input is
            // read. The stream is written only once, at the end, through sw.
            FileStream fs = new FileStream(sDest, FileMode.Create, FileAccess.Write);
            IDictionaryEnumerator en;  //Hashtable enumerator
            Hashtable hash = new Hashtable();
            int i = 0;
            string localField = "";
            string[] localArray;
            // superHash maps each tag to its own Hashtable of subfield code to count. The inner
            // table is created the first time a tag is seen and afterwards updated in place, so
            // storing it back under the same key changes nothing.
            Hashtable superHash = new Hashtable();

            //Setup the process
            string sLine = "";
            StreamReader sr = new StreamReader(sSource, Encoding.UTF8);
            while (sr.Peek() > -1)
            {
                sLine = sr.ReadLine();
                if (sLine.Trim().Length == 0) { }
                else
                {
                    // Leader lines are counted under the tag "000", so "=LDR" and "=000" lines
                    // fall into the same row. Substring(0, 4) throws on any non-blank line shorter
                    // than four characters.
                    if (sLine.Substring(0, 4).ToLower() == "=ldr")
                        sLine = "=000" + sLine.Substring(4);


                    // The tag is the three characters after the first character, which is not
                    // checked to be "=".
                    localField = sLine.Substring(1, 3);
                    // Splitting on "$" leaves the tag and indicators in element 0. The loop
                    // therefore starts at 1 and takes the first character of each later element as
                    // the subfield code: "=245  10$aTitle$cName" gives 245 → a:1, c:1. An empty
                    // element, from a trailing "$" or two "$" in a row, makes Substring(0, 1)
                    // throw.
                    localArray = sLine.Split("$".ToCharArray());
                    if (!(superHash.ContainsKey(localField)))
                    {
                        superHash.Add(localField, new Hashtable());
                    }

                    for (i = 1; i < localArray.Length; i++)
                    {
                        Hashtable tmpHash = (Hashtable)superHash[localField];
                        if (tmpHash.ContainsKey(localArray[i].Substring(0, 1)))
                        {
                            tmpHash[localArray[i].Substring(0, 1)] = System.Convert.ToInt32(tmpHash[localArray[i].Substring(0, 1)].ToString()) + 1;
                            superHash[localField] = tmpHash;
                        }
                        else
                        {
                            tmpHash.Add(localArray[i].Substring(0, 1), 1);
                            superHash[localField] = tmpHash;
                        }
                    }

                    // hash counts every line bearing the tag, repeats included. WorkingHash keeps
                    // the same count for the current record only, and its keys later mark the
                    // record as containing the tag. Values pass through ToString and
                    // Convert.ToInt32 because Hashtable stores them as object.
                    if (hash.ContainsKey(sLine.Substring(1, 3)))
                    {

                        hash[sLine.Substring(1, 3)] = System.Convert.ToInt32(hash[(sLine.Substring(1, 3))].ToString()) + 1;
                        if (WorkingHash[sLine.Substring(1, 3)] == null)
                        {
                            WorkingHash.Add(sLine.Substring(1, 3), 1);
                        }
                        else
                            WorkingHash[sLine.Substring(1, 3)] = (int)(WorkingHash[sLine.Substring(1, 3)]) + 1;

                    }
                    else
                    {
                        hash.Add(sLine.Substring(1, 3), 1);
                        WorkingHash.Add(sLine.Substring(1, 3), 1);
                    }
                }

                // Runs after the line's own counting, so the file's final line is counted before
                // its record is closed. Each tag present in WorkingHash adds one to
                // TotalRecordHash, however often it repeated in the record. For example, a record
                // with three 650 lines adds 3 to hash["650"] but 1 to TotalRecordHash["650"].
                if ((sLine.Trim().Length == 0) && WorkingHash.Count > 0 || sr.Peek() == -1 && WorkingHash.Count > 0)
                {
                    foreach (DictionaryEntry de in WorkingHash)
                    {
                        if (de.Value != null && (int)de.Value > 0)
                        {
                            if (TotalRecordHash[de.Key.ToString()] == null)
                                TotalRecordHash.Add(de.Key.ToString(), 1);
                            else
                                TotalRecordHash[de.Key.ToString()] = System.Convert.ToInt32(TotalRecordHash[de.Key.ToString()]) + 1;
                        }
                    }

                    // Clearing here is what makes TotalRecordHash count records rather than lines.
                    // Without it, a tag would be credited again at every later blank line.
                    WorkingHash.Clear();
                }
            }
            sr.Close();
            // Tag rows are ordered by the default culture-aware string sort. The subfield rows
            // under a tag follow Hashtable enumeration order, which is not sorted.
            string[] sArray = new string[hash.Keys.Count];
            hash.Keys.CopyTo(sArray, 0);
            System.Array.Sort(sArray);
            int count = 0;
            if (reportType == ReportType.tab)
            {
                sLine = field + "\t" + label + "\t" + totalInRecord + "\t" + total  + Environment.NewLine;
                foreach (string s in sArray)
                {
                    if ((System.Convert.ToInt32(hash[s].ToString())) > 0)
                    {
                        // Every tag in hash was also put in WorkingHash, and WorkingHash is
                        // flushed at the latest when the last line is read. TotalRecordHash
                        // therefore has an entry for each tag reaching this point, and the
                        // ToString call does not meet a null.
                        en = ((Hashtable)superHash[s]).GetEnumerator();
                        string TotalRecords = TotalRecordHash[s].ToString();
                        TotalRecords = TotalRecords.Trim();
                        count++;
                        // The tag row holds the tag, an empty subfield column, the records
                        // containing the tag, and the total lines. Each subfield row below it
                        // leaves the first and third columns empty, and puts "$code" second and
                        // its count last.
                        sLine = sLine + s.PadRight(3, '0') + "\t\t" + TotalRecords + "\t" + hash[s].ToString() + Environment.NewLine;
                        while (en.MoveNext())
                        {
                            sLine = sLine + "\t$" + en.Key?.ToString() + "\t\t" + en.Value?.ToString() + Environment.NewLine;
                        }

                    }
                }
            }
            else if (reportType == ReportType.xml)
            {
                // The XML output nests one subfield element per code inside each field element.
                // Subfield codes appear without the "$" prefix used in the tab format.
                sLine = "<?xml version=\"1.0\" ?>" + Environment.NewLine;
                sLine += "<report>" + Environment.NewLine;

                foreach (string s in sArray)
                {
                    if (Convert.ToInt32(hash[s].ToString()) > 0)
                    {
                        en = ((Hashtable)superHash[s]).GetEnumerator();
                        string TotalRecords = TotalRecordHash[s].ToString();
                        TotalRecords = TotalRecords.Trim();
                        count++;
                        // total is the number of lines carrying the tag and total_in_records the
                        // number of records containing it, the same figures as the tab format.
                        sLine = sLine + "<field tag=\"" + s.PadRight(3, '0') + "\" total=\"" + hash[s].ToString() + "\" total_in_records=\"" + TotalRecords + "\">" + Environment.NewLine;
                        while (en.MoveNext())
                        {
                            sLine = sLine + "<subfield code=\"" + en.Key?.ToString() + "\">" + en.Value?.ToString() + "</subfield>" + Environment.NewLine;
                        }
                        sLine = sLine + "</field>" + Environment.NewLine;
                    }
                }
                sLine = sLine + "</report>" + Environment.NewLine;
            }
            else if (reportType == ReportType.html)
            {
                // The HTML output is one bordered table with the same four columns as the tab
                // format, using &nbsp; for the empty cells.
                sLine = "<html>" + Environment.NewLine;
                sLine += "<head><title>Field Count Report</title></head>" + Environment.NewLine;
                sLine += "<body>" + Environment.NewLine;
                sLine += "<b><i>Field Count Report</i></b><br />" + Environment.NewLine;
                sLine += "<table width=\"100%\" border=\"1\" cellpadding=\"1\" cellspacing=\"0\">" + Environment.NewLine;
                sLine += "<tr><td valign=\"top\"><b>" + field + "</b></td><td valign=\"top\"><b>" + label + "</b></td><td valign=\"top\"><b>" + totalInRecord + "</b></td><td valign=\"top\"><b>" + total + "</b></td></tr>";
                foreach (string s in sArray)
                {
                    if (Convert.ToInt32(hash[s]) > 0)
                    {
                        en = ((Hashtable)superHash[s]).GetEnumerator();
                        string TotalRecords = TotalRecordHash[s].ToString();
                        TotalRecords = TotalRecords.Trim();
                        count++;
                        sLine = sLine + "<tr><td valign=\"top\">" + s.PadRight(3, '0') + "</td><td valign=\"top\">&nbsp;</td><td valign=\"top\">" + TotalRecords + "</td><td valign=\"top\">" + hash[s].ToString() + "</td></tr>" + Environment.NewLine;
                        while (en.MoveNext())
                        {
                            sLine = sLine + "<tr><td valign=\"top\">&nbsp;</td><td valign=\"top\">" + en.Key?.ToString() + "</td><td valign=\"top\">" + en.Value?.ToString() + "</td></tr>" + Environment.NewLine;
                        }
                    }
                }
                sLine += "</table></body></html>";
            }

            // The whole report is built as one string and written in a single call. The writer is
            // UTF-8 without a byte-order mark, regardless of the parent's FileEncoding. Closing
            // the writer also closes fs.
            StreamWriter sw = new StreamWriter(fs, encoding);
            sw.Write(sLine);
            sw.Close();

        }

        /// <summary>
        /// Writes one tab-separated row per tag per record: record number, an optional control
        /// value, the tag, and how many lines of that record carry it. iOption filters rows against
        /// the number in sNum: 0 keeps counts at or above it, and 1 keeps counts at or below it. A
        /// negative value keeps every row, and any other value writes nothing.
        /// </summary>
        internal void GenerateCustomRecordReport(string sSource, string sDest, string sControl, bool bUseThreshold, int iOption, string sNum)
        {
            Dictionary<string, int> hash = new Dictionary<string, int>();
            Dictionary<string, int> found = new Dictionary<string, int>();
            UTF8Encoding encoding = new UTF8Encoding(false);

            //Write the file
            StreamWriter sw = new StreamWriter(sDest, false, pParent.FileEncoding);
            // The header is written before any input is read. It gains a Control Value column only
            // when sControl is not blank, which matches the l1 prefix built for each row.
            string headers = "";
            headers = "Record Number\t";
            if (sControl.Trim().Length > 0)
                headers += "Control Value\t";
            headers += "Field Number\t";
            headers += "Field Count\t";
            sw.WriteLine(headers);

            //Setup the process
            string sLine = "";
            StreamReader sr;
            // Starts at 0 and is incremented at each record-start line, so rows of the first
            // record carry 1. Lines before the first start line are tallied under record 0.
            long RecordNumber = 0L;
            // Not reset between records. It changes only when a matching control line is read, so
            // a record without one reports the value from the latest record that had it.
            string Control_Value = "";
            sr = new StreamReader(sSource, pParent.FileEncoding);
            while (sr.Peek() > -1)
            {
                sLine = sr.ReadLine();
                // A blank line flushes the current record's tally, and so does the line read at
                // the end of the stream. That final line is not tallied itself.
                if (sLine.Trim().Length == 0 || sr.Peek() == -1)
                {
                    if (hash.Count > 0)
                    {
                        string l1 = RecordNumber.ToString() + "\t";
                        if (sControl.Trim().Length > 0)
                            l1 += Control_Value + "\t";

                        //Check options
                        if (iOption > -1)
                        {
                            // Options 0 and 1 write rows only when sNum is non-empty and not "0".
                            // Example with sNum "2" and tally {245:1, 650:3}: option 0 writes just
                            // the 650 row, and option 1 writes just the 245 row.
                            if (iOption == 0 || iOption == 1)
                            {
                                if (!string.IsNullOrEmpty(sNum))
                                {
                                    // Only the exact text "0" is excluded here. sNum is parsed by
                                    // Convert.ToInt64 at each comparison, which throws on text
                                    // that is not a whole number.
                                    if (sNum!="0")
                                    {
                                        string[] sKey = hash.Keys.ToArray<string>();
                                        System.Array.Sort<string>(sKey);
                                        foreach (string key in sKey)
                                        {
                                            if (iOption == 0)
                                            {
                                                if (hash[key] >= System.Convert.ToInt64(sNum))
                                                {
                                                    sw.WriteLine(l1 + key + "\t" + hash[key].ToString());
                                                }
                                            }
                                            else if (iOption == 1)
                                            {
                                                if (hash[key] <= System.Convert.ToInt64(sNum))
                                                {
                                                    sw.WriteLine(l1 + key + "\t" + hash[key].ToString());
                                                }
                                            }
                                        }
                                    }
                              
                                }
                            }
                        }
                        else
                        {
                            // With a negative iOption, every tag of the record is written, sorted
                            // with the default culture-aware comparer.
                            string[] sKey = hash.Keys.ToArray<string>();
                            System.Array.Sort<string>(sKey);
                            foreach (string key in sKey)
                            {
                              sw.WriteLine(l1 + key + "\t" + hash[key].ToString());
                            }
                        }
                        l1 = "";
                        // Clearing after output makes the Count check above fail at a later blank
                        // line, so the same record is not written twice.
                        hash.Clear();
                    }
                }
                else
                {
                    // A record-start line increments the record number and drops any tally left
                    // over from lines not followed by a blank line. The start line itself is then
                    // counted under its own tag, "LDR" or "000".
                    if ((sLine.ToLower().StartsWith("=ldr") || sLine.StartsWith("=000")))
                    {
                        RecordNumber += 1;
                        hash.Clear();
                        pParent.EventPump("");
                    }

                    if (sControl.Trim().Length > 0)
                    {
                        // sControl is compared against the text right after "=", so "001" matches
                        // "=001  value". Only lines of eight or more characters qualify, and
                        // Substring(6) drops "=", the tag and the next two characters.
                        if (sLine.StartsWith("=" + sControl) && sLine.Length > 7)
                        {
                            //We found the correct control tag...
                            Control_Value = sLine.Substring(6);
                            // Removes each "$" together with the single character after it,
                            // running the subfield texts together: "$aAB$bCD" becomes "ABCD".
                            Control_Value = Regex.Replace(Control_Value, @"\$.", "");
                        }
                    }

                    // Lines of five or more characters are counted under their three-character
                    // tag. Shorter lines are skipped.
                    if (sLine.Length > 4)
                    {
                        if (hash.ContainsKey(sLine.Substring(1, 3)))
                            hash[sLine.Substring(1, 3)] += 1;
                        else
                            hash.Add(sLine.Substring(1, 3), 1);
                    }
                }
            }
            sr.Close();

            sw.Close();
        }

        /// <summary>
        /// Resets mydict so it holds each distinct argument as a key with an empty value; duplicate
        /// arguments keep one entry. The parameter is passed by ref so that a null dictionary can
        /// be replaced by a new one.
        /// </summary>
        private void LoadDictionary(ref Dictionary<string, string> mydict, string[] args)
        {
            if (mydict != null)
            {
                mydict.Clear();
            }
            else
                mydict = new Dictionary<string, string>();

            foreach (string s in args)
            {
                if (!mydict.ContainsKey(s))
                {
                    mydict.Add(s, "");
                }
            }
        }

        /// <summary>
        /// Groups argument specs by tag. When "$" is present, the first three characters are the
        /// tag and everything from index 4 on is the subfield, so "245$a" gives 245 → "a" and
        /// "008$7:2" gives 008 → "7:2". An argument without "$" becomes a tag on its own with
        /// subfield "". Repeated specs for a tag are appended to the same list, duplicates
        /// included.
        /// </summary>
        private void LoadArgDictionary(ref Dictionary<string, List<string>> mydict, string[] args)
        {
            if (mydict != null)
            {
                mydict.Clear();
            }
            else
                mydict = new Dictionary<string, List<string>>();

            foreach (string s in args)
            {
                string tag;
                string subfield;
                if (s.IndexOf("$") > -1)
                {
                    tag = s.Substring(0, 3);
                    subfield = s.Substring(4);
                }
                else
                {
                    tag = s;
                    subfield = "";
                }

                if (!mydict.ContainsKey(tag))
                {
                    var list = new List<string>();
                    list.Add(subfield);
                    mydict.Add(tag, list);
                }
                else
                {
                    var list = mydict[tag];
                    list.Add(subfield);
                    mydict[tag] = list;
                }
            }
        }

        /// <summary>
        /// Removes the character 30 markers that GenerateCustomUserReport inserts into the format.
        /// It is called only after all substitution is done.
        /// </summary>
        private string CleanUp(string record)
        {
            record = record.Replace(Convert.ToChar(30).ToString(), "");
            return record;
        }

        /// <summary>
        /// Applies a {lines} directive. Lines beginning with "{lines}" are read as "{lines}.pad(N)"
        /// and dropped, and each remaining line is ended with Environment.NewLine. If there are
        /// fewer kept lines than N, blank lines are added up to N. Example: three text lines plus
        /// "{lines}.pad(5)" return the three lines followed by two empty ones. Without a numeric N,
        /// nothing is added.
        /// </summary>
        private string UpdateLines(string record)
        {
            // Markers are removed first so that "{lines}" sits at the start of its line. Newlines
            // are reduced to "\n" before splitting so that CRLF text does not leave carriage
            // returns inside the pieces.
            record = record.Replace(Convert.ToChar(30).ToString(), "");
            record = record.Replace(Environment.NewLine, "\n");
            string[] records = record.Split("\n".ToCharArray());
            string d = "";
            int i = 0;
            int max_lines = 0;
            string number = "";
            foreach (string sLine in records)
            {
                if (sLine.StartsWith("{lines}"))
                {
                    // Removes the literal "{lines}.pad(" and trims parentheses and spaces, so
                    // "{lines}.pad(5)" leaves "5". If several such lines appear, the last one that
                    // helpers.IsNumeric accepts sets the target.
                    number = sLine.Replace("{lines}.pad(", "").Trim("() ".ToCharArray());
                    if (helpers.IsNumeric(number))
                        max_lines = Convert.ToInt32(number);
                }
                else
                {
                    d += sLine.TrimEnd(Convert.ToChar("\n"), Convert.ToChar("\r")) + Environment.NewLine;
                    i += 1;
                }
            }

            if (i < max_lines)
            {
                for (int b = 0; b < (max_lines - i); b++)
                {
                    d += Environment.NewLine;
                }
            }
            return d;
        }

        private string UpdateRecord(string key, string value, string record)
        {
            //This is a much more complicated function, because this function is where we have to load a block of data into a string and analyze it...
            //This function operates in the following way right now - it searches to see if there is a regex withing the {field}, if there is...
            if (record.IndexOf("{" + key + "}") > -1 && record.IndexOf("{" + key + "}.regex") > -1)
            {
                // The "$" in the key is escaped so it matches literally. [^\x1E]* runs up to the
                // last ")" before the next character 30 marker. That is why the caller puts such a
                // marker in front of every token: it limits each directive to its own stretch of
                // the template.
                string regexRule = @"\{" + key.Replace("$", @"\$") + @"\$?.?\}\.regex\([^\x1E]*\)";
                MatchCollection matches = Regex.Matches(record, regexRule);
                if (matches.Count > 0)
                {
                    // temp ends just after .regex(" and temp2 is the rest, with trailing spaces,
                    // quotes and the closing parenthesis stripped. That leaves
                    // pattern","replacement.
                    string temp = matches[0].Value.Substring(0, matches[0].Value.IndexOf(".regex(\"") + ".regex(\"".Length);
                    string temp2 = matches[0].Value.Substring(temp.Length).TrimEnd(" )\"".ToCharArray());
                    temp = temp.TrimEnd(" (\"".ToCharArray());
                    // The "," separator, with optional spaces around the comma, becomes character
                    // 29 and is split on, so patterns[0] is the regex and patterns[1] the
                    // replacement. A directive without that separator gives one element, and
                    // patterns[1] then throws.
                    string[] patterns = Regex.Replace(temp2, "\"\\s?,\\s?\"", Convert.ToChar(29).ToString()).Split(Convert.ToChar(29));
                    string data = Regex.Replace(value, patterns[0], patterns[1]).Replace("\\n", Environment.NewLine);
                    // Only the first matching directive's pattern is applied in a call. Replace
                    // then swaps every copy of that directive's exact text.
                    return record.Replace(matches[0].Value, data);
                }
            }
            else
            {
                // Without the regex form, every plain "{key}" token takes the value unchanged. A
                // template without the token comes back as it was.
                return record.Replace("{" + key + "}", value);
            }
            return record;
        }

        /// <summary>
        /// Fills a user format once per record and writes the result. Arguments such as "245$a" or
        /// "008$7:4" name what to collect. argHash tells which tags and subfields to read, and
        /// finalHash holds the current record's value for each argument. A format containing "#SP"
        /// goes to GenerateLabelTemplate instead.
        /// </summary>
        internal void GenerateCustomUserReport(string sSource, string sDest, string sformat, string[] sargs)
        {

            if (sformat.IndexOf("#SP") > -1)
            {
                GenerateLabelTemplate(sSource, sDest, sformat);
                return;
            }

            UTF8Encoding encoding = new UTF8Encoding(false);

            //Write the file
            StreamWriter sw = new StreamWriter(sDest, false, pParent.FileEncoding);
            string template = "";
            //Setup the process
            string sLine = "";
            StreamReader sr;
            long RecordNumber = 0L;
            bool tabRecord = false;
            // A literal backslash-t in the format becomes a line break here, so the format can be
            // handled as lines.
            if (sformat.IndexOf("\\t") > -1)
            {
                sformat = sformat.Replace("\\t", "\n");
                tabRecord = true;
            }
            // Puts character 30 before each three-digit tag token, which may carry "$" and one
            // more character, and before each {lines} token. UpdateRecord's regex directive then
            // stops at the next token, and CleanUp removes the markers after substitution.
            sformat = System.Text.RegularExpressions.Regex.Replace(sformat, @"(\{[0-9]{3}\$?.?\})", Convert.ToChar(30) + "$1");
            sformat = System.Text.RegularExpressions.Regex.Replace(sformat, @"(\{lines\})", Convert.ToChar(30) + "$1");
            Dictionary<string, string> finalHash = new Dictionary<string, string>();
            Dictionary<string, List<string>> argHash = new Dictionary<string, List<string>>();
            // argHash decides which lines and subfields are read. finalHash starts with every
            // argument as a key and an empty value, so a field the record lacks fills its token
            // with nothing.
            LoadArgDictionary(ref argHash, sargs);
            LoadDictionary(ref finalHash, sargs);

            sr = new StreamReader(sSource, pParent.FileEncoding);
            while (sr.Peek() > -1)
            {
                sLine = sr.ReadLine();
                if (sLine.Trim().Length == 0 || sr.Peek() == -1)
                {
                    // Each record-end line renders the format from what finalHash holds; this
                    // covers a blank line and the line read when the stream ends, which is not
                    // itself read for values. Values are substituted key by key, then tab
                    // conversion, {lines} padding and marker removal follow in that order.
                    template = sformat;
                    foreach (string key in finalHash.Keys)
                    {
                        template = UpdateRecord(key, finalHash[key], template);
                    }

                    // Turns every "\n" in the rendered template into a tab, whether it came from
                    // "\t" or was already in the format, so each record comes out as one
                    // tab-separated line.
                    if (tabRecord)
                        template = template.Replace("\n", "\t");

                    if (template.IndexOf("{lines}") > -1)
                        template = UpdateLines(template);

                    template = CleanUp(template);
                    sw.WriteLine(template);
                }
                else
                {
                    if ((sLine.ToLower().StartsWith("=ldr") || sLine.StartsWith("=000")))
                    {
                        // At each record start, every collected value is reset to empty, so fields
                        // missing from this record do not carry the previous record's text.
                        LoadDictionary(ref finalHash, sargs);
                        template = sformat;
                        RecordNumber += 1;
                        pParent.EventPump("");
                    }
                    // Substring(1, 3) needs every non-blank line to have at least four characters.
                    // Lines whose tag is not named in any argument are ignored.
                    if (argHash.ContainsKey(sLine.Substring(1, 3)))
                    {
                        if (sLine.IndexOf("$") > -1)
                        {

                            // In a data field, each "$" piece after the first starts with its
                            // subfield code. A wanted code stores the rest of the piece under
                            // "tag$code". A repeated field or subfield overwrites the earlier
                            // value, so the last occurrence in the record is the one used.
                            string[] subfields = sLine.Split("$".ToCharArray());
                            string tag = sLine.Substring(1, 3);
                            List<string> subTags = argHash[sLine.Substring(1, 3)];

                            for (int i = 1; i < subfields.Length; i++)
                            {
                                if (subTags.IndexOf(subfields[i].Substring(0, 1)) > -1)
                                {
                                    if (finalHash.ContainsKey(tag + "$" + subfields[i].Substring(0, 1)))
                                    {
                                        finalHash[tag + "$" + subfields[i].Substring(0, 1)] = subfields[i].Substring(1);
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Lines without "$" are treated as fixed-position data. Only the first
                            // spec listed for the tag is used, and the data starts at index 6,
                            // after "=", the tag and two more characters.
                            string inTag = sLine.Substring(1, 3);
                            string ex = argHash[sLine.Substring(1, 3)][0];
                            if (!string.IsNullOrEmpty(ex))
                            {
                                if (finalHash.ContainsKey(inTag + "$" + ex))
                                {
                                    sLine = sLine.Substring(6);
                                    // The spec is "start" or "start:length", counted from zero in
                                    // the data after index 6. Example: spec "008$7:4" with data
                                    // "830101s1983..." stores "1983", and spec "7" would store
                                    // everything from index 7 on. Positions beyond the data make
                                    // Substring throw.
                                    string[] boundry = ex.Split(":".ToCharArray());
                                    if (boundry.Length > 1)
                                    {
                                        finalHash[inTag + "$" + ex] = sLine.Substring(Convert.ToInt32(boundry[0]), Convert.ToInt32(boundry[1]));
                                    }
                                    else
                                        finalHash[inTag + "$" + ex] = sLine.Substring(Convert.ToInt32(boundry[0]));
                                }
                                else
                                {
                                    sLine = sLine.Substring(6);
                                    finalHash[inTag] = sLine;
                                }
                            }
                            else
                            {
                                // With an empty spec, the whole data is stored under the bare tag,
                                // which is what a "{008}"-style token is replaced with.
                                sLine = sLine.Substring(6);
                                finalHash[inTag] = sLine;
                            }
                        }
                    }
                }
            }
            sr.Close();

            sw.Close();
        }

        /// <summary>
        /// Builds spine labels. Format lines choose the layout (#SP1, #SPLB, #SPL4 or #SPL6, with
        /// SP1 when none is given). Lines starting #CALLNUM:, #AUTHOR: and #TITLE: list, separated
        /// by "|", the tags each part is taken from, in order of preference. The first line of each
        /// listed tag in a record is captured. At record end, the first listed tag that was
        /// captured supplies the text, and the label is written as fixed-width lines.
        /// </summary>
        private void GenerateLabelTemplate(string sSource, string sDest, string sformat)
        {
            UTF8Encoding encoding = new UTF8Encoding(false);

            StreamWriter sw = new StreamWriter(sDest, false, pParent.FileEncoding);
            string template = "";
            StreamReader sr;

            //Define a label type (in this case, its always SP1)
            LABEL_TYPE lt = LABEL_TYPE.SP1;

            //Get the instructions for the labels:
            List<string> llines = new List<string>();
            List<string> lauthor = new List<string>();
            List<string> ltitle = new List<string>();
            // The format is split on "\n" only, and a layout line must match exactly, so a line
            // ending in a carriage return is not recognized. If several layout lines appear, the
            // last one wins.
            foreach (string instruction in sformat.Split("\n".ToCharArray()))
            {
                string[] tag_array = { };
                switch (instruction)
                {
                    case "#SP1":
                        lt = LABEL_TYPE.SP1;

                        break;

                    case "#SPLB":
                        lt = LABEL_TYPE.SPLB;

                        break;
                    case "#SPL4":
                        lt = LABEL_TYPE.SPL4;

                        break;
                    case "#SPL6":
                        lt = LABEL_TYPE.SPL6;

                        break;
                    default:
                        {
                            // A #CALLNUM: line adds its tags, and continue skips the author and
                            // title checks below it.
                            if (instruction.IndexOf("#CALLNUM:") > -1)
                            {
                                tag_array = instruction.Replace("#CALLNUM:", "").Split("|".ToCharArray());
                                llines.AddRange(tag_array);
                                continue;
                            }
                            break;
                        }
                }

                //Separate this out for performance reasons.
                if (instruction.IndexOf("#AUTHOR:") > -1)
                {
                    tag_array = instruction.Replace("#AUTHOR:", "").Split("|".ToCharArray());
                    lauthor.AddRange(tag_array);
                }
                else if (instruction.IndexOf("#TITLE:") > -1)
                {
                    tag_array = instruction.Replace("#TITLE:", "").Split("|".ToCharArray());
                    ltitle.AddRange(tag_array);
                }
            }

            ///Setup the process
            sr = new StreamReader(sSource, pParent.FileEncoding);
            string sLine = "";
            // dhash, ahash and thash map each tag to the captured call-number, author and title
            // text of the current record.
            var dhash = new Dictionary<string, string>();
            var ahash = new Dictionary<string, string>();
            var thash = new Dictionary<string, string>();
            string hash_key = "";
            while (sr.Peek() > -1)
            {
                sLine = sr.ReadLine();
                // A label is produced at each blank line and at the line read when the stream
                // ends. That final line is not captured.
                if (sLine.Trim().Length == 0 || sr.Peek() == -1)
                {

                    //Generate the label...
                    if (lt == LABEL_TYPE.SP1)
                    {
                        // SP1 writes only the call number as laid out by GenerateSpineCallNumber.
                        // If no listed call-number tag was captured, nothing is written for the
                        // record.
                        string s = "";
                        foreach (string m in llines)
                        {
                            if (dhash.ContainsKey(m))
                            {
                                s = GenerateSpineCallNumber(dhash[m]);
                                sw.Write(s);
                                dhash.Clear();
                                ahash.Clear();
                                thash.Clear();
                                break;
                            }
                        }
                    }
                    else if (lt == LABEL_TYPE.SPLB)
                    {
                        //Overview
                        //The idea here is that for a 12 line spine label, you pad the left of the call number with 12 positions to write it out.  On the right, you have 28 positions.
                        //So, we have to craft a string 28 positions wide, wrapping at 28 positions.  
                        //Once we build the string, we can then pad the right of the call number by 12 spaces and write it out appropriately.
                        string wst = "";
                        bool found = false;
                        string d = "";
                        string spineLabel = "";
                        foreach (string m in llines)
                        {
                            if (dhash.ContainsKey(m))
                            {
                                // d keeps the multi-line call number for the left column, while
                                // wst joins its pieces into one line for the right column.
                                d = GenerateSpineCallNumber(dhash[m]);
                                wst = d.Replace(Environment.NewLine, "").Trim();
                                spineLabel = TruncateWithPreservation(wst, 28, 1) + Environment.NewLine;
                                break;
                            }

                        }

                        //Also, because we don't want to have an issue with the spine label, we'll pad the spine label out appropriately.
                        if (d.Length == 0)
                        {
                            // Without a call number, twelve line breaks stand in for it, giving 13
                            // empty left-column rows so that the right-hand text is still laid
                            // out.
                            d = Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine;
                        }

                        foreach (string m in lauthor)
                        {
                            // An empty ahash means no author was captured, and a blank line holds
                            // the author slot. The test runs on the first pass, so it applies
                            // whenever lauthor lists any tag.
                            if (ahash.Count == 0)
                            {
                                spineLabel += Environment.NewLine;
                                found = true;
                                break;
                            }
                            if (ahash.ContainsKey(m))
                            {
                                wst = ahash[m].Trim();
                                // An author over 28 characters is wrapped to at most two lines by
                                // TruncateWithPreservation, which drops the words that do not fit.
                                // A shorter one is used whole.
                                if (wst.Length > 28)
                                {
                                    spineLabel += TruncateWithPreservation(wst, 28, 2) + Environment.NewLine;
                                }
                                else
                                {
                                    spineLabel += wst + Environment.NewLine;
                                }

                                found = true;
                                break;
                            }
                        }

                        //Fill in the above two lines
                        if (!found)
                        {
                            // Reached only when lauthor lists no tags, since a non-empty ahash
                            // always holds one of them. The blank line keeps the title on its
                            // usual row.
                            spineLabel += Environment.NewLine;
                        }

                        found = false;

                        // The title follows the author's rules, with two differences. When no
                        // title was captured, one blank line is added. When ltitle lists no tags,
                        // nothing is added.
                        foreach (string m in ltitle)
                        {
                            if (thash.Count == 0)
                            {
                                spineLabel = spineLabel + Environment.NewLine;
                                break;
                            }
                            if (thash.ContainsKey(m))
                            {
                                wst = thash[m].Trim();
                                if (wst.Length > 28)
                                {

                                    spineLabel += TruncateWithPreservation(wst, 28, 2) + Environment.NewLine;
                                }
                                else
                                    spineLabel += wst + Environment.NewLine;
                                found = true;
                                break;
                            }
                        }

                        found = false;

                        //Generate all the lines...
                        //We will start by splitting up d into a new line array
                        string[] array_callno = d.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        // Both texts are split on Environment.NewLine with empty pieces kept, so
                        // that row i can pair call-number piece i with label line i.
                        string[] array_spine = spineLabel.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        string spine_label = "";
                        // The loop runs over the call-number pieces. Each row pads its piece to 12
                        // columns and then adds the label line of the same index, if one exists;
                        // label lines beyond the call number's row count are dropped.
                        for (int i = 0; i < array_callno.Length; i++)
                        {
                            spine_label += array_callno[i].PadRight(12, ' ');
                            if ((array_spine.Length - 1) >= i)
                            {
                                spine_label += array_spine[i];
                            }

                            spine_label += Environment.NewLine;
                        }

                        d = spine_label;

                        sw.Write(d);
                        dhash.Clear();
                        ahash.Clear();
                        thash.Clear();
                    }
                    else if (lt == LABEL_TYPE.SPL4)
                    {
                        //Overview
                        //This function is similar to the above, but because the label design in this function is a little different, we need to display the call number in the spine and on the left of the label
                        string wst = "";
                        // Assembled the same way as SPLB, with a second copy of the right-hand
                        // text starting five rows lower.
                        bool found = false;
                        string d = "";
                        string spineLabel = "";
                        foreach (string m in llines)
                        {
                            if (dhash.ContainsKey(m))
                            {
                                d = GenerateSpineCallNumber(dhash[m]);
                                wst = d.Replace(Environment.NewLine, "").Trim();
                                spineLabel = TruncateWithPreservation(wst, 28, 1) + Environment.NewLine;
                                break;
                            }

                        }

                        //Also, because we don't want to have an issue with the spine label, we'll pad the spine label out appropriately.
                        if (d.Length == 0)
                        {
                            d = Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine;
                        }

                        foreach (string m in lauthor)
                        {
                            if (ahash.Count == 0)
                            {
                                spineLabel += Environment.NewLine;
                                found = true;
                                break;
                            }
                            if (ahash.ContainsKey(m))
                            {
                                wst = ahash[m].Trim();
                                if (wst.Length > 28)
                                {
                                    spineLabel += TruncateWithPreservation(wst, 28, 2) + Environment.NewLine;
                                }
                                else
                                {
                                    spineLabel += wst + Environment.NewLine;
                                }

                                found = true;
                                break;
                            }
                        }

                        //Fill in the above two lines
                        if (!found)
                        {
                            spineLabel += Environment.NewLine;
                        }

                        found = false;

                        foreach (string m in ltitle)
                        {
                            if (thash.Count == 0)
                            {
                                spineLabel = spineLabel + Environment.NewLine;
                                break;
                            }
                            if (thash.ContainsKey(m))
                            {
                                wst = thash[m].Trim();
                                if (wst.Length > 28)
                                {

                                    spineLabel += TruncateWithPreservation(wst, 28, 2) + Environment.NewLine;
                                }
                                else
                                    spineLabel += wst + Environment.NewLine;
                                found = true;
                                break;
                            }
                        }

                        found = false;

                        //Generate all the lines...
                        //We will start by splitting up d into a new line array
                        string[] array_callno = d.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        string[] array_spine = spineLabel.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        string spine_label = "";
                        for (int i = 0; i < array_callno.Length; i++)
                        {
                            spine_label += array_callno[i].PadRight(12, ' ');
                            if ((array_spine.Length - 1) >= i)
                            {
                                spine_label += array_spine[i];
                            }
                            if (i >= 5)
                            {
                                if ((array_spine.Length - 1) >= (i - 5))
                                {
                                    spine_label += array_spine[i - 5];
                                }
                            }

                            spine_label += Environment.NewLine;
                        }

                        d = spine_label;

                        sw.Write(d);
                        dhash.Clear();
                        ahash.Clear();
                        thash.Clear();
                    }
                    else if (lt == LABEL_TYPE.SPL6)
                    {
                        //Overview
                        //Here we have to extend the call number to 18 lines - instead of the normal 12.  We will enable the same forced padding subroutine so the end labels look right
                        string wst = "";
                        // Taller variant with fixed-height slots. The call number column is padded
                        // to 18 line breaks, and the right-hand call number takes two lines. The
                        // author slot is two lines and the title up to three, with wrapped parts
                        // forced to their full line count.
                        bool found = false;
                        string d = "";
                        string spineLabel = "";
                        foreach (string m in llines)
                        {
                            if (dhash.ContainsKey(m))
                            {
                                // GenerateSpineCallNumber pads to at least 18 line breaks here, so
                                // a short call number gives 19 left-column pieces.
                                d = GenerateSpineCallNumber(dhash[m], 18);
                                wst = d.Replace(Environment.NewLine, "").Trim();
                                // force_lines pads the wrapped call number to two lines, so even a
                                // one-line call number takes two label lines and the author starts
                                // on the same row.
                                spineLabel = TruncateWithPreservation(wst, 28, 2, true) + Environment.NewLine;
                                break;
                            }

                        }

                        //Also, because we don't want to have an issue with the spine label, we'll pad the spine label out appropriately.
                        if (d.Length == 0)
                        {
                            d = Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine
                                        + Environment.NewLine;
                        }

                        foreach (string m in lauthor)
                        {
                            if (ahash.Count == 0)
                            {
                                // With no captured author, two blank lines hold the two-line
                                // author slot.
                                spineLabel += Environment.NewLine + Environment.NewLine;
                                found = true;
                                break;
                            }
                            if (ahash.ContainsKey(m))
                            {
                                wst = ahash[m].Trim();
                                if (wst.Length > 28)
                                {
                                    spineLabel += TruncateWithPreservation(wst, 28, 2, true) + Environment.NewLine;
                                }
                                else
                                {
                                    // A short author gets an extra blank line so that it fills the
                                    // same two lines as a forced two-line wrap.
                                    spineLabel += wst + Environment.NewLine + Environment.NewLine;
                                }

                                found = true;
                                break;
                            }
                        }

                        //Fill in the above two lines
                        if (!found)
                        {
                            spineLabel += Environment.NewLine + Environment.NewLine;
                        }

                        found = false;

                        foreach (string m in ltitle)
                        {
                            if (thash.Count == 0)
                            {
                                spineLabel += Environment.NewLine;
                                break;
                            }
                            if (thash.ContainsKey(m))
                            {
                                wst = thash[m].Trim();
                                if (wst.Length > 28)
                                {
                                    // A title over 28 characters wraps to three forced lines. A
                                    // shorter title takes one line.
                                    spineLabel += TruncateWithPreservation(wst, 28, 3, true) + Environment.NewLine;
                                }
                                else
                                    spineLabel += wst + Environment.NewLine;
                                found = true;
                                break;
                            }
                        }

                        found = false;

                        //Generate all the lines...
                        //We will start by splitting up d into a new line array
                        string[] array_callno = d.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        string[] array_spine = spineLabel.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        string spine_label = "";
                        for (int i = 0; i < array_callno.Length; i++)
                        {
                            spine_label += array_callno[i].PadRight(12, ' ');
                            if ((array_spine.Length - 1) >= i)
                            {
                                spine_label += array_spine[i];
                            }
                            if (i >= 8)
                            {
                                if ((array_spine.Length - 1) >= (i - 8))
                                {
                                    spine_label += array_spine[i - 8];
                                }
                            }

                            spine_label += Environment.NewLine;
                        }

                        d = spine_label;

                        sw.Write(d);
                        dhash.Clear();
                        ahash.Clear();
                        thash.Clear();
                    }

                }
                else if (sLine.Length > 4)
                {
                    // Data lines of five or more characters are checked against all three tag
                    // lists. copyLine restores the raw line between checks because each branch
                    // overwrites sLine. Substring(8) throws on a listed line shorter than eight
                    // characters.
                    string copyLine = sLine;
                    if (llines.IndexOf(sLine.Substring(1, 3)) > -1)
                    {
                        if (!dhash.ContainsKey(sLine.Substring(1, 3)))
                        {
                            hash_key = sLine.Substring(1, 3);
                            // Index 8 skips "=", the tag, and the next four characters. In "=245
                            // 10$aText" that leaves "$aText".
                            sLine = sLine.Substring(8);
                            // Each "$" followed by one lowercase letter or digit becomes a space,
                            // and the ends are trimmed, so "$aAB12$bC3" becomes "AB12 C3". Call
                            // numbers also lose every comma.
                            sLine = System.Text.RegularExpressions.Regex.Replace(sLine, @"\$[a-z0-9]", " ").Trim();
                            sLine = sLine.Replace(",", "");
                            dhash.Add(hash_key, sLine);
                        }
                    }

                    sLine = copyLine;
                    // Author text is cleaned the same way as the call number, but keeps its
                    // commas.
                    if (lauthor.IndexOf(sLine.Substring(1, 3)) > -1)
                    {
                        if (!ahash.ContainsKey(sLine.Substring(1, 3)))
                        {
                            hash_key = sLine.Substring(1, 3);
                            sLine = sLine.Substring(8);
                            sLine = System.Text.RegularExpressions.Regex.Replace(sLine, @"\$[a-z0-9]", " ").Trim();

                            ahash.Add(hash_key, sLine);
                        }
                    }

                    sLine = copyLine;
                    // Title text is cleaned like the author, with commas kept.
                    if (ltitle.IndexOf(sLine.Substring(1, 3)) > -1)
                    {
                        if (!thash.ContainsKey(sLine.Substring(1, 3)))
                        {
                            hash_key = sLine.Substring(1, 3);
                            sLine = sLine.Substring(8);
                            sLine = System.Text.RegularExpressions.Regex.Replace(sLine, @"\$[a-z0-9]", " ").Trim();
                            thash.Add(hash_key, sLine);
                        }
                    }
                }
            }
            sr.Close();
            sw.Close();

        }

        // <summary>
        // This if function splits a text into lines with a particular char length.  If the line length is 28 and the function finds the word ending at the 28 character, it will then split on that word
        // If the 28 position ends on a letter it will look for the spaced left and split on that point.  The current table is good for 28.
        // </summary>
        private string TruncateWithPreservation(string s, int len, int num_lines, bool force_lines = false)
        {
            //Things I don't want to see:  Spaces at the end of the line, slashes, ;, :, .
            string[] sArray = s.Split(' ');
            // Word-wraps s into at most num_lines lines of roughly len characters; whatever does
            // not fit on the last line is dropped. sb holds the line being built and sbwc the
            // finished text. The overflow test adds the word's length to the current line but not
            // the space before it. Lines after the first are held to len - 1, and their leading
            // Environment.NewLine counts toward that length. Example: "aaaa bbbb" with len 6 and
            // one line gives "aaaa".
            int original = len - 1;
            int num_line = 1;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Text.StringBuilder sbwc = new System.Text.StringBuilder();
            foreach (string sw in sArray)
            {
                if ((sb.Length + sw.Length) > len)
                {
                    // On the last allowed line, the text built so far is kept, and the overflowing
                    // word and all words after it are dropped.
                    if (num_line == num_lines)
                    {
                        sbwc.Append(sb.ToString());
                        sb.Clear();
                        break;
                    }
                    else
                    {
                        sbwc.Append(sb.ToString());
                        sb.Clear();
                        // The next line starts in sb with the line break, so the break reaches
                        // sbwc only when that line is flushed.
                        sb.Append(Environment.NewLine);
                        len = original;
                        num_line++;
                    }

                }
                // Every word, the first included, is preceded by a space. The final Trim removes
                // the first line's leading space, but later lines keep theirs after the line
                // break.
                sb.Append(' ');
                sb.Append(sw);

            }

            if (sb.Length > 0)
            {
                sbwc.Append(sb.ToString());
            }

            // Pads with line breaks until the text splits into num_lines pieces. For example, one
            // line with num_lines 3 gains two line breaks.
            if (force_lines)
            {
                string[] sArray1 = sbwc.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                if (sArray1.Length < num_lines)
                {
                    for (int i = 0; i < (num_lines - sArray1.Length); i++)
                        sbwc.Append(Environment.NewLine);
                }
            }
            // Trims spaces and the characters : . , ; \ / ! ? from both ends of the whole text,
            // not from each line.
            return sbwc.ToString().Trim(" :.,;\\/!?".ToCharArray());

        }

        //GenerateSpineCallNumber
        // <summary>
        // Take a call number and try to break it to two lines.  If there is an alpha set all lines within the letter set, else break short lines. 
        // </summary>
        private string GenerateSpineCallNumber(string v, int num_of_lines = 12)
        {
            // Lays out a call number as a column for the left side of a label. The first line
            // holds its leading run of capital letters, and each space-separated part of the rest
            // gets its own line. Every line is indented by one space. Line breaks are then added
            // until there are at least num_of_lines + 1 pieces. Example: "AB12 C3 2001" gives "
            // AB", " 12", " C3", " 2001" followed by nine line breaks, for 12 in all.
            string nv = "";

            // When the input has no leading capitals, group 1 is empty and the first line holds
            // only the indent space.
            MatchCollection matches = Regex.Matches(v, @"^([A-Z]*)(.*)");
            if (matches.Count > 0)
            {
                nv = " " + matches[0].Groups[1].Value + Environment.NewLine;
                nv = nv + " " + matches[0].Groups[2].Value.Replace(" ", Environment.NewLine + " ");
                // The piece count is taken once, and one line break is appended for each missing
                // piece. Input that already has more than num_of_lines pieces is returned without
                // padding.
                for (int i = nv.Split(new string[] { Environment.NewLine }, StringSplitOptions.None).Length; i < (num_of_lines + 1); i++)
                    nv = nv + Environment.NewLine;
            }
            else
            {
                nv = " " + v.Replace(" ", Environment.NewLine + " ");
                for (int i = nv.Split(new string[] { Environment.NewLine }, StringSplitOptions.None).Length; i < (num_of_lines + 1); i++)
                    nv = nv + Environment.NewLine;
            }

            return nv;
        }

        /// <summary>
        /// The label layouts that GenerateLabelTemplate selects from the #SP1, #SPLB, #SPL4 and
        /// #SPL6 format lines.
        /// </summary>
        private enum LABEL_TYPE
        {
            SP1 = 0,
            SPLB = 1,
            SPL4 = 2,
            SPL6 = 3
        }

    }
}
