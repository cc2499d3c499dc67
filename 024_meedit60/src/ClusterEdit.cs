/*
 * Works on record files by record position, counting records by leader lines ('=ldr' in any case,
 * or '=000'). ClusterExtract copies selected records to a destination file, and ClusterReplace
 * rewrites text in chosen fields of chosen records into a new temp file. Both read and write with
 * FileEncoding, buffer one record at a time, and act when a blank line ends the record.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace meedit60
{
    class ClusterEdit
    {

        private System.Text.Encoding pEncoding;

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
        /// Each extract_list entry may hold comma-separated numbers, e.g. {'1,3', '3,7'} selects
        /// records 1, 3 and 7. Duplicates are kept once and non-numeric parts are skipped. lCount
        /// receives how many records were written, and the destination path is returned.
        /// </summary>
        internal string ClusterExtract(string sfilename, string sDest_File, List<string> extract_list, out int lCount)
        {
            int counter = 0;
            List<int> times = new List<int>();
            //Convert the integer string to the integer.  

            foreach (var vv in extract_list)
            {
                foreach (var v in vv.Split(",".ToCharArray()))
                {
                    if (v.Trim().Length != 0 && helpers.IsNumeric(v))
                    {
                        if (!times.Contains(System.Convert.ToInt32(v)))
                        {
                            times.Add(System.Convert.ToInt32(v));
                        }
                    }
                }
            }


            lCount = 0;
            //Set the Source File Stream
            StreamReader SourceFile = new StreamReader(sfilename, FileEncoding, false);

            //Create the destination file. 
            StreamWriter fs1 = new StreamWriter(sDest_File, false, FileEncoding);

            //Setup the string vars.
            string currentLine = "";
            string buffer = "";
            while (SourceFile.Peek() > -1)
            {
                currentLine = SourceFile.ReadLine();
                if (currentLine.Trim().Length > 0)
                {
                    // A leader line discards anything buffered and advances the record number, so
                    // numbering is 1-based.
                    if (currentLine.ToLower().StartsWith("=ldr") || currentLine.ToLower().StartsWith("=000"))
                    {
                        buffer = "";
                        counter++;
                    }
                    buffer = buffer + currentLine + "\n";
                }
                else if (currentLine.Trim().Length == 0 || SourceFile.Peek() == -1)
                {
                    // A record is written only at a blank line after it. The buffer, built with
                    // '\n', is converted to the platform newline, and WriteLine adds the blank
                    // separator.
                    if (buffer.Trim().Length > 0)
                    {
                        if (times.Contains(counter))
                        {
                            fs1.WriteLine(buffer.Replace("\n", System.Environment.NewLine));
                            buffer = "";
                            lCount = lCount + 1;
                        }
                    }
                    else
                    {
                        buffer = "";
                    }
                }
            }
            fs1.Close();
            SourceFile.Close();
            return sDest_File;

        }

        /// <summary>
        /// field_values maps a record number to find/replace pairs, and taglist holds
        /// three-character tags. In each chosen record, every line whose tag is listed gets the
        /// first pair whose find text it contains. Other records are copied unchanged, and the path
        /// of the new temp file is returned.
        /// </summary>
        internal string ClusterReplace(string sfilename, string[] taglist, Dictionary<int, Dictionary<string, string>> field_values, out int lCount)
        {
            int counter = 0;
            string new_file = helpers.GenerateTempFile();
            helpers.PreserveTempFile(new_file);

            lCount = 0;
            //Set the Source File Stream
            StreamReader SourceFile = new StreamReader(sfilename, FileEncoding, false);

            //Create the destination file. 
            StreamWriter fs1 = new StreamWriter(new_file, false, FileEncoding);

            //Setup the string vars.
            string currentLine = "";
            string buffer = "";
            while (SourceFile.Peek() > -1)
            {
                currentLine = SourceFile.ReadLine();
                if (currentLine.Trim().Length > 0)
                {
                    if (currentLine.ToLower().StartsWith("=ldr") || currentLine.ToLower().StartsWith("=000"))
                    {
                        buffer = "";
                        counter++;
                    }
                    buffer = buffer + currentLine + "\n";
                }
                else if (currentLine.Trim().Length == 0 || SourceFile.Peek() == -1)
                {

                    // Records are numbered 1-based by leader lines; lines before the first leader
                    // belong to number 0.
                    if (field_values.ContainsKey((int)counter))
                    {
                        string[] lines = buffer.Split("\n".ToCharArray());
                        int leng = lines.Length;
                        var temp_field_values = field_values[(int)counter];
                        var keys = new string[temp_field_values.Keys.Count];
                        temp_field_values.Keys.CopyTo(keys, 0);


                        for (int x = 0; x < leng; x++)
                        {
                            // Substring(1, 3) is the tag after '='; blank entries from the split
                            // skip the check.
                            if (lines[x].Trim().Length > 0 && Array.IndexOf(taglist, lines[x].Substring(1, 3)) > -1)
                            {
                                foreach (var k in keys)
                                {
                                    // Dictionary key order decides which pair applies when a line
                                    // contains more than one find text.
                                    if (lines[x].IndexOf(k) > -1)
                                    {
                                        // All occurrences of the find text in that line are
                                        // replaced, but the line counts once in lCount.
                                        lines[x] = lines[x].Replace(k, temp_field_values[k]);
                                        lCount = lCount + 1;
                                        break;
                                    }
                                }
                            }
                        }

                        string output = string.Join(System.Environment.NewLine, lines);

                        buffer = "";
                        fs1.WriteLine(output + System.Environment.NewLine);
                    }
                    else
                    {
                        // Every blank line writes the buffer, so blank lines around unchosen
                        // records are kept.
                        fs1.WriteLine(buffer.Replace("\n", System.Environment.NewLine));
                        buffer = "";
                    }
                }
            }
            fs1.Close();
            SourceFile.Close();

            return new_file;

        }

    }
}
