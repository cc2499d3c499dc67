/*
 * Deletes records by position, or moves records with illegal characters in a given field to an
 * error file, working on a file or on a string of records. Both methods count records by leader
 * lines, buffer the current record and write it out when a blank line or the last line arrives. In
 * file mode the output goes to a new temp file whose path is returned; in text mode the output
 * text itself is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.IO.MemoryMappedFiles;

namespace meedit60
{
    class clsRecordActions
    {

        private System.Text.Encoding pEncoding;

        /// <summary>
        /// In text mode its by_record_task_index seeds the task counter; a null value is allowed.
        /// </summary>
        internal meedit60 parent_Object;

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
        /// recordnumbers is a single number or a comma list whose items may be ranges 'a-b' that
        /// include a and exclude b, e.g. '2,5-8' deletes records 2, 5, 6 and 7. Unparsable single
        /// numbers are ignored. lCount receives how many records were deleted.
        /// </summary>
        public string DeleteRecord(ref string sSource, ref string recordnumbers, out int lCount, 
                                    bool isFile = true)
        {
            List<int> times = new List<int>();
            if (recordnumbers.IndexOf(",") > -1)
            {
                foreach (var v in recordnumbers.Split(",".ToCharArray()))
                {
                    if (v.IndexOf("-") > -1)
                    {
                        // Run through the loop            
                        var ranges = v.Split("-".ToCharArray());
                        int start = System.Convert.ToInt32(ranges[0]);
                        int end = System.Convert.ToInt32(ranges[1]);

                        for (int x = start; x < end; x++)
                        {
                            try
                            {
                                times.Add(x);
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        try
                        {
                            times.Add(System.Convert.ToInt32(v));
                        }
                        catch { }
                    }
                }
            }
            else
            {
                try
                {
                    times.Add(System.Convert.ToInt32(recordnumbers));
                }
                catch { }
            }

            lCount = 0;
            // In text mode sSource holds record text rather than a path, so this check does not
            // stop it.
            if (!File.Exists(sSource))
            {
                if (isFile)
                {
                    return String.Empty;
                }
            }

            string currentLine = string.Empty;
            string buffer = string.Empty;
           
            StringBuilder sTempFile = null;
            long current_task_id = 0;
            TextReader SourceFile = null;
            TextWriter DestinationFile = null;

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

            int recordcount = 0;
            bool isLastField = false;
            while (SourceFile.Peek() > -1)
            {
                currentLine = SourceFile.ReadLine();
                // Each blank line writes the buffer even when it is empty, so a deleted record
                // still leaves its separator lines behind.
                if (currentLine.Trim().Length == 0 || SourceFile.Peek() == -1)
                {
                    DestinationFile.WriteLine(buffer + System.Environment.NewLine);
                    buffer = "";
                }
                else
                {
                    if (currentLine.ToLower().StartsWith("=ldr") || currentLine.ToLower().StartsWith("=000"))
                    {
                        recordcount++;
                        current_task_id++;

                        // Marks the current record for deletion; its lines are not buffered until
                        // the next leader line clears the flag.
                        if (times.Contains(recordcount))
                        {
                            isLastField = true;
                            lCount = lCount + 1;
                        }
                        else
                        {
                            isLastField = false;
                        }
                    }
                    //If the record isn't found in the input array, then its okay to write the buffer.  
                    if (!isLastField)
                    {
                        buffer = buffer + currentLine + System.Environment.NewLine;
                    }

                }
            }
            SourceFile.Close();
            DestinationFile.Close();
            return sTempFile.ToString();

        }

        /// <summary>
        /// Records in which a field starting with sField2Check fails helpers.IsLegalUnicode go to
        /// error_file and are counted in lCount; all other records go to the output. The error file
        /// is deleted when no record was moved.
        /// </summary>
        public string DeleteRecordsWithInvalidCharacters(ref string sSource, ref string error_file, ref string sField2Check, out int lCount, bool isFile = true)
        {
            lCount = 0;

            // '=' is prefixed and every 'x' removed, so '5xx' becomes '=5' and matches each field
            // whose tag starts with 5.
            if (!sField2Check.StartsWith("="))
            {
                sField2Check = "=" + sField2Check;
            }

            if (sField2Check.IndexOf("x") > -1)
            {
                sField2Check = sField2Check.Replace("x", "");
            }

            if (!File.Exists(sSource))
            {
                if (isFile)
                {
                    return String.Empty;
                }
            }

            string currentLine = string.Empty;
            string buffer = string.Empty;

            StringBuilder sTempFile = null;
            long current_task_id = 0;
            TextReader SourceFile = null;
            TextWriter DestinationFile = null;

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

            // The error file is opened in both modes and overwritten on each call.
            StreamWriter ErrorWriter = new StreamWriter(error_file, false, FileEncoding);

            int recordcount = 0;
            bool isLastField = false;
            while (SourceFile.Peek() > -1)
            {
                currentLine = SourceFile.ReadLine();
                if (currentLine.Trim().Length == 0 || SourceFile.Peek() == -1)
                {
                    if (!isLastField)
                    {
                        DestinationFile.WriteLine(buffer + System.Environment.NewLine);
                    }
                    else
                    {
                        ErrorWriter.WriteLine(buffer + System.Environment.NewLine);
                        lCount = lCount + 1;
                    }
                    buffer = "";
                }
                else
                {
                    if (currentLine.ToLower().StartsWith("=ldr") || currentLine.ToLower().StartsWith("=000"))
                    {
                        recordcount++;
                        current_task_id++;
                        // Each leader line resets the flag, so a bad field marks only its own
                        // record.
                        isLastField = false;
                    }

                    //Check Field for invalid characters
                    if (currentLine.StartsWith(sField2Check))
                    {
                        if (!helpers.IsLegalUnicode(currentLine))
                        {
                            isLastField = true;
                        }
                    }

                    buffer = buffer + currentLine + System.Environment.NewLine;
                }
            }
            SourceFile.Close();
            DestinationFile.Close();
            ErrorWriter.Close();

            // Deletion failures are ignored, which leaves an empty error file in place.
            if (lCount == 0)
            {
                try
                {
                    File.Delete(error_file);
                }
                catch { }
            }

            return sTempFile.ToString();
        }
    }
}
