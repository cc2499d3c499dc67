/*
 * Exposes one facade over the record editing, sorting, reporting, normalization and RDA conversion
 * routines. Most public methods follow the same path: build a fresh worker object, give it this
 * instance's FileEncoding and often a reference back to this instance, pass the search, replace or
 * field strings through StringNormalizations.WrapNormalization, and return what the worker
 * returns. The normalization, MARC21 and 880 switches are copied into StringNormalizations and
 * helpers, so those settings are shared beyond this instance. Progress goes out through the
 * UpdateStatus event, either raised directly or through EventPump.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data;
using System.Net.Http;

namespace meedit60
{
    using MarcEdit.Essentials;
    using System.Runtime.CompilerServices;

    public partial class meedit60 : IDisposable
    {
        /// <summary>
        /// Set to true by Dispose(bool) the first time disposal runs, and left true after that.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Registers the code-page provider so that Encoding.GetEncoding can return legacy code
        /// pages such as 1252 on .NET Core and later. Stores the optional status message and sets
        /// FileEncoding to UTF-8 without a byte-order mark. Last, points helpers._parent_object at
        /// this instance. This last step runs for every construction, including the short-lived
        /// instances that SendEvent creates.
        /// </summary>
        public meedit60(string cmessage = "")
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            internal_update_message = cmessage;
            UTF8Encoding utf8 = new UTF8Encoding(false);
            FileEncoding = utf8;
            helpers._parent_object = this;
        }

        public void Dispose()
        {
            // Follows the usual dispose pattern of cleaning up and then suppressing the finalizer.
            // Any exception raised along the way is caught, so this method doesn't throw to its
            // caller.
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch { }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {

            }

            disposed = true;
        }

        ~meedit60()
        {
            // The finalizer passes false because other managed objects may already have been
            // finalized at this point.
            Dispose(false);
        }

        public bool RunPowerShellScript(string sSource, string sDest, string sScript, out string sResult)
        {
            // The automation worker gets this instance and its encoding so it reads and writes
            // files the same way the other operations do.
            clsAutomation ca = new clsAutomation();
            ca.parent_object = this;
            ca.FileEncoding = this.FileEncoding;
            
            try
            {
                string result = "";
                ca.RunPowerShellScript(sSource, sDest, sScript, out result);
                sResult = result;
                return true;
            }
            catch (Exception err)
            {
                // On any exception the caller gets false and the whole exception text (type,
                // message and stack trace) in sResult, in place of the script output.
                sResult = err.ToString();
                return false;
            }
        }

        // *************************************************************
        // -------------------------------------------------------------
        // Properties Block
        // -------------------------------------------------------------
        // *************************************************************
        public StreamWriter LogFileHandle
        {
            // The writer is held on helpers, not on this instance, so getting and setting here
            // read and replace helpers.private_LogFileHandle directly.
            get
            {
                return helpers.private_LogFileHandle;
            }
            set
            {
                helpers.private_LogFileHandle = value;
            }
        }

        /// <summary>
        /// Public integer option codes. Their values are all distinct and DEFAULT is 0, so callers
        /// can test them with plain integer equality.
        /// </summary>
        public const int INSERT_BEFORE = 100;
        public const int INSERT_LAST = 105;
        public const int ADD_IF_NOT_PRESENT = 101;
        public const int NEW_SUBFIELD_ONLY = 102;
        public const int MOVE_SUBFIELD = 103;
        public const int DEDUP_FIELD = 104;
        public const int ADD_IF_PRESENT = 106;
        public const int DELETE_SUBFIELD_DATA = 107;
        public const int ADD_IF_NOT_DUPLICATE = 108;
        public const int DELETE_SUBFIELDS_DATA_INVALID_CHARS = 109;
        public const int DEFAULT = 0;

        public string MARCEDIT_VERSION
        {
            get
            {
                return pMARCEDIT_VERSION;
            }
            set
            {
                pMARCEDIT_VERSION = value;
            }
        }
        /// <summary>
        /// Defaults to "7.0". BuildLinks copies this value into each BibFrameTools worker it
        /// creates.
        /// </summary>
        private string pMARCEDIT_VERSION = "7.0";

        public string LastError
        {
            get
            {
                return pLastError;
            }
            set
            {
                pLastError = value;
            }
        }
        /// <summary>
        /// Starts empty. Callers can store and read an error text here.
        /// </summary>
        private string pLastError = "";

        public string Ignore_4_Insert
        {
            get
            {
                return pIgnore_4_Insert;
            }
            set
            {
                pIgnore_4_Insert = value;
            }
        }
        private string pIgnore_4_Insert = "";

        /// <summary>
        /// Backing field for FileEncoding. Every wrapper copies it into its worker, so changing it
        /// affects all later calls.
        /// </summary>
        private Encoding pEncoding;

        public Encoding FileEncoding
        {
            get
            {
                // A null value falls back to a new code page 1252 encoding on each read. The
                // constructor sets UTF-8, so this path is taken only after a caller assigns null.
                if (pEncoding == null)
                    return Encoding.GetEncoding(1252);

                return pEncoding;
            }
            set
            {
                pEncoding = value;
            }
        }

        public int TempCollectionSize
        {
            get
            {
                // Computed on every read by asking helpers for the size of its temp-file
                // collection. No count is cached here.
                return helpers.TempSize();
            }
        }
        internal const string SWAP_FIELD = "{meswapfields}";
        /// <summary>
        /// Default null. HarvestfURL hands this proxy to each HarvestMARC worker it creates.
        /// </summary>
        public System.Net.IWebProxy PublicProxy
        {
            get
            {
                return pProxy;
            }
            set
            {
                pProxy = value;
            }
        }
        private System.Net.IWebProxy pProxy = null;

        public bool EnforceNormalization
        {
            get
            {
                // Reading the property also writes the stored value back into the static
                // StringNormalizations flag. That way a read resyncs the shared setting to this
                // instance if another instance changed it. The setter additionally updates
                // helpers, which the getter does not.
                StringNormalizations.bForceNormalization = bEnforceNormalization;
                return bEnforceNormalization;
            }
            set
            {
                bEnforceNormalization = value;
                StringNormalizations.bForceNormalization = value;
                helpers.EnforceNormalizataion = value;
            }
        }
        private bool bEnforceNormalization = false;

        public bool MARC21Rules
        {
            get
            {
                // Like EnforceNormalization, a read pushes this instance's value into
                // StringNormalizations.IsMARC21Format. Only the setter updates
                // helpers.MARC21Rules.
                StringNormalizations.IsMARC21Format = bMARC21Rules;
                return bMARC21Rules;
            }
            set
            {
                bMARC21Rules = value;
                StringNormalizations.IsMARC21Format = value;
                helpers.MARC21Rules = value;
            }
        }
        private bool bMARC21Rules = false;

        public bool g880SpecialRules
        {
            get
            {
                // A read copies b880SpecialRules into StringNormalizations. A write sets this
                // field, StringNormalizations and helpers together.
                StringNormalizations.g880SpecialRules = b880SpecialRules;
                return b880SpecialRules;
            }
            set
            {
                b880SpecialRules = value;
                StringNormalizations.g880SpecialRules = value;
                helpers.b880SpecialRules = value;
            }
        }
        private bool b880SpecialRules = false;

        public NormalizationForm UseNormalization
        {
            get
            {
                // Both the getter and the setter mirror the form into
                // StringNormalizations.UseNormalization. Unlike the three switches above, this
                // setting is not copied into helpers.
                StringNormalizations.UseNormalization = pNormalization;
                return pNormalization;
            }
            set
            {
                StringNormalizations.UseNormalization = value;
                pNormalization = value;
            }
        }
        /// <summary>
        /// FormD is canonical decomposition: for example, a precomposed é is stored as e followed
        /// by a combining acute accent.
        /// </summary>
        private NormalizationForm pNormalization = NormalizationForm.FormD;

        public long by_record_task_index
        {
            get
            {
                return pby_record_task_index;
            }
            set
            {
                pby_record_task_index = value;
            }
        }
        private long pby_record_task_index = 0;


        // *************************************************************
        // -------------------------------------------------------------
        // Code Block
        // -------------------------------------------------------------
        // *************************************************************

        #region Normalize

        public string ReplaceNRCNotations(string sfile, out bool bChange, out int iChanges, bool isFile = true)
        {
            // A fresh NormalizeData worker gets only the encoding, not a parent reference. bChange
            // and iChanges come back from the worker, and isFile is passed through unchanged.
            NormalizeData normd = new NormalizeData();
            normd.FileEncoding = this.FileEncoding;
            iChanges = 0;

            bChange = false;
            return normd.ReplaceNRCNotations(sfile, out bChange, out  iChanges, isFile);
        }

        #endregion

        #region Cluster Functions Block

        public string ClusterReplace(string sfile, string[] taglist,
        Dictionary<int, Dictionary<string, string>> field_data,
        bool bReplaceAll, out int lCount)
        {

            // ClusterEdit receives only the encoding. field_data is keyed by an integer and holds
            // a string-to-string map per key, passed through as is. lCount comes back from the
            // worker.
            ClusterEdit ce = new ClusterEdit();
            ce.FileEncoding = this.FileEncoding;
            lCount = 0;
            return ce.ClusterReplace(sfile, taglist, field_data, out lCount);
        }

        public string ClusterExtract(string sfile, string s_dest_file, List<string> extract_list, out int lCount)
        {

            // Extracts through ClusterEdit into s_dest_file. The worker's return value and count
            // go straight back to the caller.
            ClusterEdit ce = new ClusterEdit();
            ce.FileEncoding = this.FileEncoding;
            lCount = 0;
            return ce.ClusterExtract(sfile, s_dest_file, extract_list, out lCount);

        }
        #endregion

        #region Harvester Block

        public String HarvestfURL(String sURL)
        {
            // The harvester carries this instance's PublicProxy, so a proxy set on the facade
            // applies to every harvest.
            HarvestMARC me_hfURL = new HarvestMARC();
            me_hfURL.PublicProxy = this.PublicProxy;
            return me_hfURL.HarvestURL(sURL);
        }

        #endregion

        #region Misc Functions

        public string fixRegEx(string s)
        {
            // Matches a backslash-r escape written as text, either at the very start or after a
            // character that is not a backslash, and replaces each match with Environment.NewLine.
            // The Matches call only decides whether Replace runs.
            Regex rx = new Regex(@"([^\\]\\r)|(^\\r)");
            MatchCollection mc = rx.Matches(s, 0);
            if (mc.Count > 0)
                s = rx.Replace(s, Environment.NewLine);
            // The same treatment for a textual backslash-t, which becomes a real tab character.
            rx = new Regex(@"([^\\]\\t)|(^\\t)");
            mc = rx.Matches(s, 0);
            if (mc.Count > 0)
                s = rx.Replace(s, "\t");
            // helpers.CatchEntities runs after the escapes are expanded and before the doubled
            // escapes are collapsed.
            s = helpers.CatchEntities(s);
            // Collapses escaped escapes: the text \\r becomes \r, and \\t and \\x are handled the
            // same way. For example, a\\rb skips the first regex (a backslash comes before \r) and
            // leaves here as a\rb. That literal backslash-r stays text and is never turned into a
            // line break.
            s = s.Replace("\\\\r", "\\r");
            s = s.Replace("\\\\t", "\\t");
            s = s.Replace("\\\\x", "\\x");
            return s;
        }

        public Preview_Results ProcessPreviewLog(string logpath, int lCount)
        {
            // The percentage is always reported as 100, and the potential-change count is whatever
            // the caller passes in. iPotentialUnChanged keeps its default of 0.
            Preview_Results results = new Preview_Results();
            results.iPercentAnalyzed = 100;
            results.iPotentialChanges = lCount;

            // detectEncodingFromByteOrderMarks is false, so the log is decoded strictly with
            // FileEncoding.
            using (StreamReader reader = new StreamReader(logpath, FileEncoding, false))
            {
                string sLine = "";
                List<Preview_Results_Type> list_results = new List<Preview_Results_Type>();

                while (reader.Peek() > -1)
                {
                    sLine = reader.ReadLine();
                    // A line with exactly four tab-separated columns becomes one result. Column 0
                    // must parse as an integer id, column 1 is not used, and columns 2 and 3 are
                    // joined with a newline. For example, "7\tx\told\tnew" gives id 7 and data
                    // "old" + newline + "new".
                    if (sLine.Split("\t".ToCharArray()).Length == 4)
                    {
                        string[] parts = sLine.Split("\t".ToCharArray());
                        Preview_Results_Type item = new Preview_Results_Type();
                        item.id = Convert.ToInt32(parts[0]);
                        item.data = parts[2] + Environment.NewLine + parts[3];
                        list_results.Add(item);
                    }
                    else
                    {
                        // Any other line makes the reader skip ahead until a blank line or the end
                        // of input. The last line read is then split and parsed as a result in the
                        // same way.
                        do
                        {
                            sLine = reader.ReadLine();
                            if (sLine.Trim().Length == 0)
                                break;
                        } while (reader.Peek() > -1);

                        string[] parts = sLine.Split("\t".ToCharArray());
                        Preview_Results_Type item = new Preview_Results_Type();
                        item.id = Convert.ToInt32(parts[0]);
                        item.data = parts[2] + Environment.NewLine + parts[3];
                        list_results.Add(item);
                    }
                }

                reader.Close();
                results.list_results = list_results;
            }

            return results;
        }

        public bool TryValidateISBN(string isbn)
        {
            ISBN _isbn = new ISBN();
            // Each call creates a new ISBN validator and returns its TryValidate result.
            return _isbn.TryValidate(isbn);
        }

        public bool TryValidateISSN(string issn)
        {
            ISSN _issn = new ISSN();
            // Delegates to ISSN.ValidateISSN on a fresh instance.
            return _issn.ValidateISSN(issn);
        }

        public (bool, string) IsValidRegexPattern(string pattern, string testText = "", int maxSecondTimeOut = 20)
        {
            string sMessage = "";
            // Null or empty patterns are rejected before any Regex is built, with a fixed message.
            if (string.IsNullOrEmpty(pattern))
            {
                return (false, "Pattern is Empty");
            }

            try
            {
                // maxSecondTimeOut is a number of whole seconds (default 20) that bounds each
                // match. Construction throws on invalid syntax, and the outer catch turns that
                // into false plus the exception message.
                Regex rx = new Regex(pattern, RegexOptions.None, new TimeSpan(0, 0, maxSecondTimeOut));
                try
                {
                    // Running one match against testText exercises the timeout. A
                    // RegexMatchTimeoutException here is reported the same way as a syntax error.
                    // With the default empty testText, only the pattern's syntax is really
                    // checked.
                    rx.IsMatch(testText);
                }
                catch (Exception err)
                {
                    sMessage = err.Message;
                    return (false, sMessage);
                }
                return (true, "");
            }
            catch (Exception err)
            {
                sMessage = err.Message;
                return (false, sMessage);
            }
        }
        #endregion

        #region BIBFRAME
        public void ProcessLog(ref string logfile, ref string recordfile, ref string changed_records, ref string field_options)
        {
            Logger l = new Logger();
            l.parent = this;
            // All four strings are passed by reference, so Logger can replace the caller's
            // variables. The logger gets this instance as its parent.
            l.ProcessLog(ref logfile, ref recordfile, ref changed_records, ref field_options);
        }

        public System.Collections.ArrayList Find_Special(ref string sSource, ref string sFind,
        int int_case, out int lCount)
        {
            FindReplace fr = new FindReplace();
            fr.parent_Object = this;
            fr.FileEncoding = this.FileEncoding;
            // sFind is passed by reference, so after the call the caller's variable holds the
            // normalized text that was actually searched for.
            sFind = StringNormalizations.WrapNormalization(sFind,
                                                           this.bEnforceNormalization,
                                                           this.FileEncoding,
                                                           this.UseNormalization);
            lCount = 0;

            return fr.Find_Special(ref sSource, ref sFind, int_case, out lCount);
        }

        public string Edit_Field(ref string sSource, ref string sField, ref string sFind,
         ref string sReplace, int int_case, out int lCount, bool isFile = true)
        {
            EditField ef = new EditField();
            ef.parent_Object = this;
            ef.FileEncoding = this.FileEncoding;
            lCount = 0;

            // Both the find and replace strings are normalized before the call, so they match text
            // that was normalized under the same settings.
            sFind = StringNormalizations.WrapNormalization(sFind,
                                                           this.bEnforceNormalization,
                                                           this.FileEncoding,
                                                           this.UseNormalization);
            sReplace = StringNormalizations.WrapNormalization(sReplace,
                                                              this.bEnforceNormalization,
                                                              this.FileEncoding,
                                                              this.UseNormalization);

            return ef.Edit_Field(ref sSource, ref sField, ref sFind, ref sReplace,
            int_case, out lCount, isFile);
        }

        public string Replace_Special(ref string sSource, ref string sFind, ref string sReplace,
        int int_case, out int lCount)
        {
            string sCon = string.Empty;
            // Convenience overload. It has no conditional string, passes -1 as the conditional
            // case option and assumes file input.
            return Replace_Special(ref sSource, ref sFind, ref sReplace,
            int_case, ref sCon, -1, out lCount, true);
        }

        public string Replace_Special(ref string sSource, ref string sFind, ref string sReplace,
           int int_case, ref string sCon, int int_case_2, out int lCount, bool isFile = true)
        {
            lCount = 0;
            FindReplace fr = new FindReplace();
            fr.parent_Object = this;
            fr.FileEncoding = this.FileEncoding;
            // The find, replace and conditional strings are all normalized, and the caller's
            // variables receive the normalized values through ref. The worker itself takes them by
            // value.
            sFind = StringNormalizations.WrapNormalization(sFind,
                                                           this.bEnforceNormalization,
                                                           this.FileEncoding,
                                                           this.UseNormalization);
            sReplace = StringNormalizations.WrapNormalization(sReplace,
                                                              this.bEnforceNormalization,
                                                              this.FileEncoding,
                                                              this.UseNormalization);
            sCon = StringNormalizations.WrapNormalization(sCon,
                                                          this.bEnforceNormalization,
                                                          this.FileEncoding,
                                                          this.UseNormalization);
            return fr.Replace_Special(sSource, sFind, sReplace, int_case, out lCount,
            sCon, int_case_2, isFile);
        }

        public string Replace_Special_Batch(ref string sSource, ref string sFind, ref string sReplace,
            int int_case, ref string sCon, int int_case_2, out int lCount, bool isFile = true)
        {
            // Works on a copy of the path. Each term's output becomes the next term's input, so
            // replacements chain in list order and sSource itself is left unchanged.
            string sSourceCopy = sSource;

            // sFind, sReplace and sCon are file paths here, read by BuildReplaceList, not literal
            // search terms.
            Tuple<string, string, string>[] arrReplacements =
                                        BuildReplaceList(sFind, sReplace, sCon, int_case, int_case_2);

            int totalReplacements = 0;
            string sTemp = "";

            for (int i = 0; i < arrReplacements.Length; i++)
            {
                EventPump($"Processing term: {arrReplacements[i].Item1}");
                string SearchValue = arrReplacements[i].Item1;
                string ReplaceValue = arrReplacements[i].Item2;
                string ConditionalValue = arrReplacements[i].Item3;

                // Locals are passed by ref so that the per-term normalization changes the tuple
                // copies and not the list. Each call runs in file mode and returns a new output
                // path.
                string sResult = Replace_Special(ref sSourceCopy, ref SearchValue,
                                                 ref ReplaceValue, int_case,
                                                 ref ConditionalValue, int_case_2,
                                                 out lCount);

                totalReplacements += lCount;

                // A term that changed nothing has its output file deleted, and the chain continues
                // from the previous file. Delete errors are ignored.
                if (lCount == 0)
                {
                    try
                    {
                        File.Delete(sResult);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // When the current input is an intermediate file that an earlier term
                    // produced, it is deleted once the newer result exists. The caller's original
                    // source is never deleted, because sTemp only ever holds paths returned by
                    // Replace_Special. For example, term 1 gives r1 (sTemp = r1), term 2 gives r2,
                    // r1 is deleted, and sTemp becomes r2.
                    if (sTemp == sSourceCopy && File.Exists(sTemp))
                    {
                        try
                        {
                            File.Delete(sTemp);
                            sTemp = sResult;
                        }
                        catch
                        {
                        }
                    }
                    else
                        sTemp = sResult;

                    sSourceCopy = sResult;
                }

            }

            // lCount is overwritten with the total over all terms, and the last produced path (or
            // the original path if nothing changed) is returned.
            lCount = totalReplacements;
            return sSourceCopy;
        }

        public Tuple<string, string, string>[] BuildReplaceList(string sFind,
                                              string sReplace,
                                              string sCon,
                                              int int_case,
                                              int int_case_2)
        {
            List<Tuple<string, string, string>> Options = new List<Tuple<string, string, string>>();

            // There are two input layouts. When both sFind and sReplace are set, they are parallel
            // files read line by line, with an optional third file of conditions. Otherwise sFind
            // alone is a tab-delimited file.
            if (!string.IsNullOrEmpty(sFind) && !string.IsNullOrEmpty(sReplace))
            {
                StreamReader swFind = new StreamReader(sFind, FileEncoding, false);
                StreamReader swReplace = new StreamReader(sReplace, FileEncoding, false);
                StreamReader swCon = null;

                if (!string.IsNullOrEmpty(sCon))
                    swCon = new StreamReader(sCon, FileEncoding, false);

                while (swFind.Peek() > -1)
                {
                    string SearchValue = swFind.ReadLine();
                    string ReplaceValue = swReplace.ReadLine();

                    //Removing Unicode invalid chars
                    //  U+FEFF zero-width non-breaking space
                    //  U+200B zero-width breaking space

                    if (!string.IsNullOrEmpty(SearchValue) && ReplaceValue != null)
                    {
                        // Only leading and trailing U+FEFF and U+200B characters are removed.
                        // Interior ones and ordinary whitespace are kept.
                        SearchValue = SearchValue.Trim(new char[] { '\uFEFF', '\u200B' });
                        ReplaceValue = ReplaceValue.Trim(new char[] { '\uFEFF', '\u200B' });

                        // Case option 2 marks the replacement as a regular expression, so its
                        // textual \r and \t escapes are expanded by fixRegEx. The conditional
                        // value gets the same treatment when int_case_2 is 2.
                        if (int_case == 2)
                        {
                            ReplaceValue = this.fixRegEx(ReplaceValue);
                        }

                        string ConditionalValue = "";
                        // Without a conditions file, or with an empty or missing conditions line,
                        // the third tuple item is an empty string, never null.
                        if (swCon != null)
                        {
                            ConditionalValue = swCon.ReadLine();

                            if (!string.IsNullOrEmpty(ConditionalValue))
                            {
                                ConditionalValue = ConditionalValue.Trim(new char[] { '\uFEFF', '\u200B' });
                                if (int_case_2 == 2)
                                {
                                    ConditionalValue = this.fixRegEx(ConditionalValue);
                                }
                            }
                            else
                                ConditionalValue = "";
                        }
                        else
                            ConditionalValue = "";

                        Options.Add(new Tuple<string, string, string>(SearchValue, ReplaceValue, ConditionalValue));
                    }
                }

                swFind.Close();
                swReplace.Close();

                if (swCon != null)
                    swCon.Close();
            }
            else
            {
                // Tab-delimited layout: find, replace and an optional condition on one line. Lines
                // with fewer than two columns are skipped, and columns past the third are ignored.
                StreamReader sw = new StreamReader(sFind, FileEncoding, false);

                while (sw.Peek() > -1)
                {
                    // ReadLine is only called after Peek reports more input, so it returns a line
                    // here.
                    string[] sValue = sw.ReadLine().Split("\t".ToCharArray());

                    if (sValue.Length >= 2)
                    {

                        sValue[0] = sValue[0].Trim(new char[] { '\uFEFF', '\u200B' });
                        sValue[1] = sValue[1].Trim(new char[] { '\uFEFF', '\u200B' });

                        if (int_case == 2)
                        {
                            sValue[1] = this.fixRegEx(sValue[1]);
                        }

                        string ConditionalValue = "";

                        // A two-column line such as "colour\tcolor" is padded with an empty
                        // condition, giving ("colour", "color", ""), so sValue[2] is always there
                        // when the tuple is built.
                        if (sValue.Length >= 3)
                        {
                            ConditionalValue = sValue[2];

                            if (!string.IsNullOrEmpty(ConditionalValue))
                            {
                                ConditionalValue = ConditionalValue.Trim(new char[] { '\uFEFF', '\u200B' });
                                if (int_case_2 == 2)
                                {
                                    ConditionalValue = this.fixRegEx(ConditionalValue);
                                }
                            }
                            else
                                ConditionalValue = "";

                            sValue[2] = ConditionalValue;
                        }
                        else
                            sValue = sValue.Concat(new string[] { ConditionalValue }).ToArray();

                        // Tuples keep file order, which Replace_Special_Batch relies on when it
                        // chains the replacements.
                        Options.Add(new Tuple<string, string, string>(sValue[0], sValue[1], sValue[2]));
                    }
                }

                sw.Close();
            }

            return Options.ToArray();
        }

        public string Add_If_Present(ref string sSource, ref string sField, ref string sAdd,
        bool RegEx, out int lCount)
        {
            lCount = 0;

            AddDeleteField adf = new AddDeleteField();
            adf.parent_object = this;
            adf.FileEncoding = this.FileEncoding;

            // The field text and the text to add are normalized, and the caller's variables
            // receive the normalized versions. The worker's last argument is fixed at true.
            sField = StringNormalizations.WrapNormalization(sField,
                                                            this.bEnforceNormalization,
                                                            this.FileEncoding,
                                                            this.UseNormalization);
            sAdd = StringNormalizations.WrapNormalization(sAdd,
                                                          this.bEnforceNormalization,
                                                          this.FileEncoding,
                                                          this.UseNormalization);
            return adf.Add_If_Present(ref sSource, ref sField, ref sAdd,
            RegEx, out lCount, true);
        }

        public string Add_Fields_If_Not_Present(ref string sSource, ref string sField,
        out int lCount)
        {
            lCount = 0;

            // Only sField is normalized. The worker's two trailing flags are fixed at false and
            // true.
            AddDeleteField adf = new AddDeleteField();
            adf.parent_object = this;
            adf.FileEncoding = this.FileEncoding;
            sField = StringNormalizations.WrapNormalization(sField,
                                                            this.bEnforceNormalization,
                                                            this.FileEncoding,
                                                            this.UseNormalization);
            return adf.Add_Fields_If_Not_Present(ref sSource, ref sField, out lCount, false, true);
        }

        public string ConvertToDecimalDegrees(string input, string values, out int lCount, bool isFile = true)
        {
            lCount = 0;
            // NormalizeData gets both the encoding and this instance. input, values and isFile are
            // passed through unchanged.
            NormalizeData nd = new NormalizeData();
            nd.FileEncoding = this.FileEncoding;
            nd.parent_Object = this;

            return nd.ConvertToDecimalDegrees(input, values, out lCount, isFile);
        }

        public bool FuzzyMatch(string input, string test_string)
        {
            try
            {
                // The similarity threshold is fixed at 0.75. Any exception from the comparison,
                // for example on null input, yields false.
                var results = StringExtensions.FuzzyEquals(input, test_string, 0.75);
                return results;
            }
            catch
            {
                return false;
            }
        }

        public string RemoveBlankLines(ref string sSource, out int lCount, bool isFile = true)
        {
            lCount = 0;

            // Object-initializer form of the same set-up: a new EditSubfield with this instance
            // and its encoding.
            EditSubfield es =
                new EditSubfield()
                {
                    parent_Object = this,
                    FileEncoding = this.FileEncoding
                };

            return es.RemoveBlankLines(ref sSource, out lCount, isFile);
        }

        public string RemoveEmptyField_Subfield(ref string sSource,
        out int lCount)
        {
            lCount = 0;

            EditSubfield es =
                new EditSubfield()
                {
                    parent_Object = this,
                    FileEncoding = this.FileEncoding
                };

            // Always works in the worker's default mode; there is no isFile option.
            return es.RemoveEmptyField_Subfield(ref sSource, out lCount);
        }

        public string LDR_AddField(ref string sSource, ref string sField,
        out int lCount)
        {
            lCount = 0;

            // The worker's final flag is fixed at true.
            AddDeleteField adf =
                new AddDeleteField()
                {
                    parent_object = this,
                    FileEncoding = this.FileEncoding
                };

            return adf.LDR_AddField(ref sSource, ref sField, out lCount, true);
        }

        public string SortCustomFields(ref string sSource, ref string[] fields)
        {
            // SortClass gets only the encoding, and its final flag is passed as false.
            SortClass sc = new SortClass();
            sc.FileEncoding = this.FileEncoding;
            return sc.SortCustomFields(ref sSource, ref fields, false);
        }
        #endregion

        #region De-Dup Functions Block

        /// <summary>
        /// Cutter scheme chosen by GenerateCutter. lc is the default in both overloads.
        /// </summary>
        public enum CutterTypes
        {
            lc, sanborn3
        }
        /// <summary>
        /// Dedup mode passed to DedupMerge.DeDupRecords.
        /// </summary>
        public enum DedupOptions
        {
            removedups, printunique
        }
        public string DedupRecords(string sSource, string sDedupFile,
            string sControlField, string sDedupField, DedupOptions opts,
            out int count, bool fuzzymatch = false, int iConfidence = 0)
        {
            // This worker is given only the parent reference, not FileEncoding. fuzzymatch and
            // iConfidence are forwarded unchanged.
            DedupMerge dedup = new DedupMerge();
            dedup.parent_Object = this;

            return dedup.DeDupRecords(sSource, sDedupFile,
                    sControlField, sDedupField, opts,
                   out count, fuzzymatch, iConfidence);
        }

        /// <summary>
        /// Merge_Options is a struct, so reading or assigning this property copies the whole set of
        /// flags. Changing a field on the returned value does not update this instance.
        /// </summary>
        public Merge_Options MergeOptions
        {
            get
            {
                return pprivate_merge_options;
            }
            set
            {
                pprivate_merge_options = value;
            }
        }
        private Merge_Options pprivate_merge_options;

        public int Merge_MARC21_Records(string sSource, string sSave, string sDest, string identifier,
            int position, string stype, bool boverlay, string User_Defined_Field = null,
            double merge_confidence_score = 0.7, bool boverlayexisting = false)
        {
            // The confidence score (0.7 by default), this instance and a copy of MergeOptions are
            // set on the worker before the merge runs. The integer result comes straight from
            // DedupMerge.
            DedupMerge merge = new DedupMerge();
            merge.merge_confidence_value = merge_confidence_score;
            merge.parent_Object = this;
            merge.private_merge_options = this.MergeOptions;

            return merge.Merge_MARC21_Records(sSource, sSave, sDest, identifier, position,
                    stype, boverlay, User_Defined_Field, boverlayexisting);
        }

        #endregion

        #region Sorting Functions

        public string SortFields(ref string sSource, Boolean b880 = false,
        Boolean b880interfile = false, Boolean bfile = true)
        {
            // The 880 handling flags and bfile go to SortClass unchanged.
            SortClass sc = new SortClass();
            sc.FileEncoding = this.FileEncoding;
            return sc.SortFields(ref sSource, b880, b880interfile, bfile);
        }

        public string NormalizeLC(ref string sSource)
        {
            NormalizeData nd = new NormalizeData();
            nd.FileEncoding = this.FileEncoding;
            // Each call creates a fresh NormalizeData that gets only the encoding.
            string sResult = nd.NormalizeLC(ref sSource);
            return sResult;
        }

        public string NormalizeMicrolif(ref string sSource)
        {
            NormalizeData nd = new NormalizeData();
            nd.FileEncoding = this.FileEncoding;
            var result = nd.NormalizeMicrolif(ref sSource);
            return result;
        }

        public string GenerateCutter(ref string sSource, string call_field, bool bTitleOverride,
        CutterTypes ctype = CutterTypes.lc,
        System.Collections.Hashtable hOptions = null, bool isFile = true)
        {
            // hOptions may be null. It is forwarded together with the cutter type and isFile.
            NormalizeData nd = new NormalizeData();
            nd.FileEncoding = this.FileEncoding;
            return nd.GenerateCutter(ref sSource, call_field, bTitleOverride, ctype, hOptions, isFile);
        }

        public string GenerateCutter(ref string sSource, string call_field)
        {
            // Short form: no title override, the lc cutter scheme, no option table, and file mode.
            return GenerateCutter(ref sSource, call_field, false, CutterTypes.lc, null);
        }

        public string cutter(string userinput)
        {
            // Works on a single string, so no encoding is set on the worker.
            NormalizeData nd = new NormalizeData();
            return nd.cutter(userinput);
        }

        public string cutter(string userinput, int max)
        {
            NormalizeData nd = new NormalizeData();
            // Same as the one-argument form but forwards max to the worker.
            return nd.cutter(userinput, max);
        }

        public string SortByCall(ref string sSource, string call_tag)
        {
            // Sorting by call number uses the same tag-based sort as titles, keyed on call_tag.
            return this.SortByTitle(ref sSource, call_tag);
        }

        public string SortByTitle(ref string sSource, string title_tag)
        {
            // Defaults to no nonfiling handling and ascending order.
            return this.SortByTitle(ref sSource, title_tag, false, false);
        }

        public string SortByTitle(ref string sSource, string title_tag, bool bool_nonfiling, bool reversesort = false)
        {
            SortClass sc = new SortClass();
            sc.FileEncoding = this.FileEncoding;
            // Title, call-number and generic tag sorts all end in SortClass.SortByTag.
            return sc.SortByTag(ref sSource, title_tag, bool_nonfiling, reversesort);
        }

        public string ReverseOrder(ref string sSource, bool reversesort)
        {
            SortClass sc = new SortClass();
            sc.FileEncoding = this.FileEncoding;
            return sc.ReverseOrder(ref sSource, reversesort);
        }

        public string SortByControlNumber(ref string sSource, string title_tag)
        {
            SortClass sc = new SortClass();
            sc.FileEncoding = this.FileEncoding;

            return sc.SortByControlNumber(ref sSource, title_tag);
        }

        public string SortByAuthor(ref string sSource, string author_tag, string title_tag)
        {
            SortClass sc = new SortClass();
            sc.FileEncoding = this.FileEncoding;
            // The author and 0xx sorts also give SortClass this instance, which the other sort
            // wrappers do not.
            sc.parent_Object = this;

            return sc.SortByAuthor(ref sSource, author_tag, title_tag);
        }

        public string Sort0xxFields(ref string sSource, bool bfile = true)
        {
            SortClass sc = new SortClass();
            sc.FileEncoding = this.FileEncoding;
            sc.parent_Object = this;

            return sc.Sort0xxFields(ref sSource, bfile);
        }

        #endregion

        #region Add/Delete

        public string AddFieldBatch(ref string sSource, ref string sField, ref string sBatchField,
        int lCompare, out int lCount)
        {
            lCount = 0;
            // Unlike AddField, the batch add and delete wrappers don't normalize sField or
            // sBatchField before delegating.
            AddDeleteField adf = new AddDeleteField();
            adf.parent_object = this;
            adf.FileEncoding = this.FileEncoding;
            return adf.AddFieldBatch(ref sSource, ref sField, ref sBatchField, lCompare, out lCount);
        }

        public string DeleteFieldBatch(ref string sSource, ref string sField,
        ref string sBatchField, int lCompare, out int lCount)
        {
            lCount = 0;
            AddDeleteField adf = new AddDeleteField();
            adf.parent_object = this;
            adf.FileEncoding = this.FileEncoding;
            return adf.DeleteFieldBatch(ref sSource, ref sField, ref sBatchField, lCompare, out lCount);
        }

        public string DeleteField(ref string sSource, ref string sField, ref string sFind,
        int lCompare, out int lCount)
        {
            // The strings are normalized here and then again in the full overload at the end of
            // the chain. Each shorter overload fills one more trailing option with false.
            sField = StringNormalizations.WrapNormalization(sField,
                                                            this.bEnforceNormalization,
                                                            this.FileEncoding,
                                                            this.UseNormalization);
            sFind = StringNormalizations.WrapNormalization(sFind,
                                                           this.bEnforceNormalization,
                                                           this.FileEncoding,
                                                           this.UseNormalization);
            return DeleteField(ref sSource, ref sField, ref sFind, lCompare, false, out lCount);
        }

        public string DeleteField(ref string sSource, ref string sField, ref string sFind,
        int lCompare, bool bDeDup, out int lCount)
        {
            return DeleteField(ref sSource, ref sField, ref sFind,
              lCompare, bDeDup, false, out lCount, true);
        }

        public string DeleteField(ref string sSource, ref string sField, ref string sFind,
        int lCompare, bool bDeDup, bool bRemove, out int lCount, bool isFile = true)
        {
            return DeleteField(ref sSource, ref sField, ref sFind,
            lCompare, bDeDup, bRemove, false, out lCount, isFile);
        }

        public string DeleteField(ref string sSource, ref string sField, ref string sFind,
        int lCompare, bool bDeDup, bool bRemove, bool byPosition, out int lCount, bool isFile = true)
        {

            // Adds byInvalidChar false before reaching the full overload.
            return DeleteField(ref sSource, ref sField, ref sFind, lCompare, bDeDup,
                                bRemove, byPosition, false, out lCount, isFile);

        }

        public string DeleteField(ref string sSource, ref string sField, ref string sFind,
        int lCompare, bool bDeDup, bool bRemove, bool byPosition, bool byInvalidChar, out int lCount, bool isFile = true)
        {
            // Full DeleteField. It normalizes the field and find text and forwards every flag, and
            // lCount starts at 0 before the worker sets it.
            AddDeleteField adf = new AddDeleteField();
            adf.parent_object = this;
            adf.FileEncoding = this.FileEncoding;
            lCount = 0;

            sField = StringNormalizations.WrapNormalization(sField,
                                                            this.bEnforceNormalization,
                                                            this.FileEncoding,
                                                            this.UseNormalization);
            sFind = StringNormalizations.WrapNormalization(sFind,
                                                           this.bEnforceNormalization,
                                                           this.FileEncoding,
                                                           this.UseNormalization);
            return adf.DeleteField(ref sSource, ref sField, ref sFind,
            lCompare, bDeDup, bRemove, byPosition, byInvalidChar, out lCount, isFile);
        }

        public string AddField(ref string sSource, ref string sField, int lOptions, out int lCount)
        {
            lCount = 0;
            // Short form with an empty add-options string and file mode.
            return this.AddField(ref sSource, ref sField, lOptions, "", out lCount, true);
        }
        // *************************************************************
        // -------------------------------------------------------------
        // Edit Functions Block
        // -------------------------------------------------------------
        // *************************************************************
        public string AddField(ref string sSource, ref string sField, int lOptions,
        string sAddOptions, out int lCount, bool isFile = true)
        {
            lCount = 0;

            AddDeleteField adf = new AddDeleteField();
            adf.parent_object = this;
            adf.FileEncoding = this.FileEncoding;
            // Only sField is normalized. sAddOptions and lOptions pass through as given.
            sField = StringNormalizations.WrapNormalization(sField,
                                                            this.bEnforceNormalization,
                                                            this.FileEncoding,
                                                            this.UseNormalization);
            return adf.AddField(ref sSource, ref sField, lOptions,
            sAddOptions, out lCount, isFile);
        }
        public string Change_Indicators(ref string sSource,
        ref string[] sargs, out int lCount, bool isFile = true)
        {
            lCount = 0;
            EditField ef = new EditField();
            ef.parent_Object = this;
            ef.FileEncoding = this.FileEncoding;

            // The argument strings are normalized only when FileEncoding is the Encoding.UTF8
            // instance. Each element is replaced in place, so the caller's array holds the
            // normalized values afterwards.
            if (this.FileEncoding != null && this.FileEncoding == Encoding.UTF8)
            {
                for (int i = 0; i < sargs.Length; i++)
                {
                    sargs[i] = StringNormalizations.WrapNormalization(sargs[i],
                                                                      this.bEnforceNormalization,
                                                                      this.FileEncoding,
                                                                      this.UseNormalization);
                }
            }

            return ef.Change_Indicators(ref sSource, ref sargs,
            out lCount, isFile);
        }

        public string Copy_Fields(ref string sSource, ref string[] sargs, out int lCount)
        {
            lCount = 0;
            string sTemp = "";
            // Short form: sFind starts as an empty string and file mode is used.
            return Copy_Fields(ref sSource, ref sargs, ref sTemp,
            out lCount, true);
        }

        public string Copy_Fields(ref string sSource, ref string[] sargs, ref string sFind,
        out int lCount, bool isFile = true)
        {
            lCount = 0;
            EditField ef = new EditField();
            ef.parent_Object = this;
            ef.FileEncoding = this.FileEncoding;

            // Under the same Encoding.UTF8 check, both the find string and every argument are
            // normalized in place.
            if (this.FileEncoding != null && this.FileEncoding == Encoding.UTF8)
            {
                sFind = StringNormalizations.WrapNormalization(sFind,
                                                               this.bEnforceNormalization,
                                                               this.FileEncoding,
                                                               this.UseNormalization);

                for (int i = 0; i < sargs.Length; i++)
                {
                    sargs[i] = StringNormalizations.WrapNormalization(sargs[i],
                                                                     this.bEnforceNormalization,
                                                                     this.FileEncoding,
                                                                     this.UseNormalization);
                }
            }

            return ef.Copy_Fields(ref sSource, ref sargs, ref sFind, out lCount, isFile);
        }

        public string DeleteRecords(ref string sSource, ref string recordNumbers,
        out int lCount, bool isFile = true)
        {
            lCount = 0;
            clsRecordActions clsRA = new clsRecordActions();
            clsRA.parent_Object = this;
            clsRA.FileEncoding = this.FileEncoding;
            // recordNumbers is a string handed to clsRecordActions.DeleteRecord unchanged. Its
            // format is defined by that worker.
            return clsRA.DeleteRecord(ref sSource, ref recordNumbers, out lCount, isFile);
        }

        public string DeleteRecordsWithInvalidCharacters(ref string sSource,
                          ref string error_file, ref string sfield,
                          out int lCount, bool isFile = true)
        {
            lCount = 0;
            clsRecordActions clsRA = new clsRecordActions();
            clsRA.parent_Object = this;
            clsRA.FileEncoding = this.FileEncoding;
            // error_file and sfield are passed by reference, so the worker can replace the
            // caller's values.
            return clsRA.DeleteRecordsWithInvalidCharacters(ref sSource,
                                                                   ref error_file,
                                                                   ref sfield,
                                                                   out lCount, isFile);
        }

        public string Advanced_Edit(ref string sSource, ref string[] sargs,
        ref int[] lOptions, out int lCount, bool isFile = true)
        {
            lCount = 0;
            EditSubfield es = new EditSubfield();
            es.parent_Object = this;
            es.FileEncoding = this.FileEncoding;

            // The same in-place normalization of sargs as in the other EditSubfield wrappers.
            // lOptions is passed by reference without changes here.
            if (this.FileEncoding != null && this.FileEncoding == Encoding.UTF8)
            {
                for (int i = 0; i < sargs.Length; i++)
                {
                    sargs[i] = StringNormalizations.WrapNormalization(sargs[i],
                                                                      this.bEnforceNormalization,
                                                                      this.FileEncoding,
                                                                      this.UseNormalization);
                }
            }

            return es.Advanced_Edit(ref sSource, ref sargs, ref lOptions, out lCount, isFile);
        }

        public string Edit_Subfield(ref string sSource,
        ref string[] sargs, ref int[] lOptions, out int lCount, bool isFile = true)
        {
            lCount = 0;
            EditSubfield es = new EditSubfield();
            es.parent_Object = this;
            es.FileEncoding = this.FileEncoding;

            if (this.FileEncoding != null && this.FileEncoding == Encoding.UTF8)
            {
                for (int i = 0; i < sargs.Length; i++)
                {
                    sargs[i] = StringNormalizations.WrapNormalization(sargs[i],
                                                                      this.bEnforceNormalization,
                                                                      this.FileEncoding,
                                                                      this.UseNormalization);
                }
            }

            return es.Edit_Subfield(ref sSource, ref sargs, ref lOptions,
            out lCount, isFile);
        }

        public string Edit_Subfield_Ex(ref string sSource, ref string[] sargs,
        ref int[] lOptions, out int lCount)
        {
            lCount = 0;
            EditSubfield es = new EditSubfield();
            es.parent_Object = this;
            es.FileEncoding = this.FileEncoding;
            // Same set-up as Edit_Subfield, but the worker always gets true for its final flag,
            // since this overload has no isFile parameter.
            if (this.FileEncoding != null && this.FileEncoding == Encoding.UTF8)
            {
                for (int i = 0; i < sargs.Length; i++)
                {
                    sargs[i] = StringNormalizations.WrapNormalization(sargs[i],
                                                                      this.bEnforceNormalization,
                                                                      this.FileEncoding,
                                                                      this.UseNormalization);
                }
            }

            return es.Edit_Subfield_Ex(ref sSource, ref sargs, ref lOptions,
            out lCount, true);
        }

        public string Edit_ControlField(ref string sSource, ref string[] sargs,
        out int lCount, bool isFile = true)
        {
            lCount = 0;
            EditSubfield es = new EditSubfield();
            es.parent_Object = this;
            es.FileEncoding = this.FileEncoding;
            // Control-field edits take no option array, only the normalized arguments.
            if (this.FileEncoding != null && this.FileEncoding == Encoding.UTF8)
            {
                for (int i = 0; i < sargs.Length; i++)
                {
                    sargs[i] = StringNormalizations.WrapNormalization(sargs[i],
                                                                      this.bEnforceNormalization,
                                                                      this.FileEncoding,
                                                                      this.UseNormalization);
                }
            }

            return es.Edit_ControlField(ref sSource, ref sargs, out lCount, isFile);
        }

        public string Remove_Subfield_Text(ref string sSource,
        ref string[] sargs, ref int[] lOptions, out int lCount, bool isFile = true)
        {
            lCount = 0;
            EditSubfield es = new EditSubfield();
            es.parent_Object = this;
            es.FileEncoding = this.FileEncoding;

            if (this.FileEncoding != null && this.FileEncoding == Encoding.UTF8)
            {
                for (int i = 0; i < sargs.Length; i++)
                {
                    sargs[i] = StringNormalizations.WrapNormalization(sargs[i],
                                                                      this.bEnforceNormalization,
                                                                      this.FileEncoding,
                                                                      this.UseNormalization);
                }
            }

            return es.Remove_Subfield_Text(ref sSource, ref sargs, ref lOptions,
            out lCount, isFile);
        }

        public string Remove_Subfield(ref string sSource,
        ref string[] sargs, ref int[] lOptions,
        out int lCount, bool isFile = true)
        {
            lCount = 0;
            EditSubfield es = new EditSubfield();
            es.parent_Object = this;
            es.FileEncoding = this.FileEncoding;

            if (this.FileEncoding != null && this.FileEncoding == Encoding.UTF8)
            {
                for (int i = 0; i < sargs.Length; i++)
                {
                    sargs[i] = StringNormalizations.WrapNormalization(sargs[i],
                                                                      this.bEnforceNormalization,
                                                                      this.FileEncoding,
                                                                      this.UseNormalization);
                }
            }

            return es.Remove_Subfield(ref sSource, ref sargs, ref lOptions,
                                                  out lCount, isFile);
        }

        public string Swap_Fields(ref string sSource,
        ref string[] SourceArgs, ref string[] DestArgs,
        ref int[] lOptions, out int lCount, bool isFile = true)
        {
            lCount = 0;
            // Swap_Fields passes both argument arrays to SwapField without normalization.
            SwapField sf = new SwapField();
            sf.parent_Object = this;
            sf.FileEncoding = this.FileEncoding;

            return sf.Swap_Fields(ref sSource, ref SourceArgs,
                    ref DestArgs, ref lOptions, out lCount, isFile);
        }

        public string ReplaceEx(string original, string pattern, string replacement)
        {
            FindReplace fr = new FindReplace();
            fr.parent_Object = this;
            fr.FileEncoding = this.FileEncoding;

            // A single in-memory replacement through FindReplace.ReplaceEx; no file is involved.
            return fr.ReplaceEx(original, pattern, replacement);
        }
        #endregion

        public string AACR2TwoRDA(string sSource, meedit60.RDAFields Options,
        string sRDA_Abbrev, out int lCount)
        {
            return AACR2TwoRDA(sSource, "", Options, sRDA_Abbrev, out lCount);
        }

        public string AACR2TwoRDA(string sSource, string sDest, meedit60.RDAFields Options,
        string sRDA_Abbrev, out int lCount)
        {
            // No extra RDA field list, and file mode.
            return AACR2TwoRDA(sSource, sDest, Options, sRDA_Abbrev, "", out lCount, true);
        }

        public string AACR2TwoRDA(string sSource, string sDest, meedit60.RDAFields Options,
        string sRDA_Abbrev, string sRDA_Fields, out int lCount, bool isFile = true)
        {
            StringBuilder sbDest = null;
            // In file mode the StringBuilder holds only the output path, which is returned at the
            // end. In string mode it collects the converted text, and that text is returned.
            if (isFile)
            {
                if (sDest == "")
                    sbDest = new StringBuilder(helpers.GenerateTempFile());
                else
                    sbDest = new StringBuilder(sDest);
            }
            else
                sbDest = new StringBuilder();

            string sSearchBuffer = "";
            string sLineData = "";
            lCount = 0;

            TextReader swSourceFile = null;
            TextWriter swDestFile = null;

            if (isFile)
            {
                swSourceFile = new StreamReader(sSource, FileEncoding, false);
                swDestFile = new StreamWriter(sbDest.ToString(), false, FileEncoding);
                // The output file is registered with helpers.PreserveTempFile right after it is
                // created.
                helpers.PreserveTempFile(sbDest.ToString());
            }
            else
            {
                sbDest.Clear();
                swSourceFile = new StringReader(sSource);
                swDestFile = new StringWriter(sbDest);
            }

            // One rda converter serves the whole run, so its regex error state builds up across
            // records.
            rda _rda = new rda(sRDA_Abbrev, sRDA_Fields);
            _rda.parent_Object = this;

            long lPosition = 0;

            bool updateable = true;

            // Records are groups of non-blank lines separated by blank lines. Each group is
            // buffered, then converted and written as a unit.
            while (swSourceFile.Peek() > -1)
            {
                sLineData = swSourceFile.ReadLine();

                // A blank line ends the current record. Extra blank lines with an empty buffer are
                // dropped.
                if (sLineData.Trim().Length == 0)
                {
                    if (sSearchBuffer.Trim().Length > 0 && sSearchBuffer.Trim().Length > 0)
                    {
                        //Record Completed
                        lPosition++;

                        // lPosition numbers records from 1 in input order and is passed to the
                        // converter. The extra line break keeps a blank line between records in
                        // the output.
                        sSearchBuffer += Environment.NewLine;
                        if (updateable == true)
                        {
                            sSearchBuffer = _rda.AACR2TwoRDA(sSearchBuffer, Options, lPosition);
                        }
                        swDestFile.WriteLine(sSearchBuffer);
                        // Progress fires once per written record with this instance as sender,
                        // whether or not the record was converted.
                        UpdateStatus?.Invoke(this, new EventArgs());
                        updateable = true;
                        sSearchBuffer = "";
                    }
                }
                else
                {
                    // The leader line is recognised as =LDR in any case or as =000. With the
                    // six-character "=LDR  " prefix, offset 12 is the seventh leader character.
                    if (sLineData.ToLower().StartsWith("=ldr") || sLineData.StartsWith("=000"))
                    {
                        // Leader lines of 13 characters or fewer leave updateable as it was, which
                        // is true at the start of each record.
                        if (sLineData.Length > 13)
                        {
                            string _leader = sLineData.Substring(12, 1);
                            if (_leader == "u" ||
                                _leader == "v" ||
                                _leader == "x" ||
                                _leader == "y" ||
                                _leader == "z")
                            {
                                // Records with u, v, x, y or z at that leader position are copied
                                // to the output without conversion.
                                updateable = false;
                            }
                            else
                            {
                                updateable = true;
                            }
                        }
                    }
                    // Store the read data.
                    sSearchBuffer += sLineData + Environment.NewLine;
                }

                // Checked after every line, so a last record with no trailing blank line is still
                // converted and written. If the input ended on a blank line, the buffer is already
                // empty and nothing more is written.
                if (swSourceFile.Peek() == -1)
                {
                    if (sSearchBuffer.Trim().Length > 0 && sSearchBuffer.Trim().Length > 0)
                    {
                        //We've hit the end, and the buffer is still filled, we need to process
                        lPosition++;
                        sSearchBuffer += Environment.NewLine;
                        if (updateable == true)
                        {
                            sSearchBuffer = _rda.AACR2TwoRDA(sSearchBuffer, Options, lPosition);
                        }
                        swDestFile.WriteLine(sSearchBuffer);
                        UpdateStatus?.Invoke(this, new EventArgs());
                        sSearchBuffer = "";
                        updateable = true;
                    }
                }
            }

            // Both the reader and the writer are closed here on the normal path; an exception
            // during conversion skips these calls.
            swSourceFile.Close();
            swDestFile.Close();

            // The converter's regex error is added to the message only if that text isn't already
            // in it, so repeated runs don't duplicate it.
            if (_rda.IsRegExError == true)
            {
                RDAFillProcessError = true;
                if (RDAFillProcessMessage.IndexOf(_rda.RegExError) < 0)
                    RDAFillProcessMessage += _rda.RegExError;
            }

            return sbDest.ToString();
        }

        /// <summary>
        /// Collects regex error text from AACR2TwoRDA runs. This method only appends to it.
        /// </summary>
        private string RDAFillProcessMessage = "";

        public string RDAFillProcessErrorMessage
        {
            get
            {
                return RDAFillProcessMessage;
            }
        }

        /// <summary>
        /// Set to true when a run reports a regex error. This method never sets it back to false,
        /// so it stays true for later calls on the same instance.
        /// </summary>
        private bool RDAFillProcessError = false;

        public bool RDAFillProcessErr
        {
            get
            {
                return RDAFillProcessError;
            }
        }


        // *************************************************************
        // -------------------------------------------------------------
        // Define Private and Public structs/enums
        // -------------------------------------------------------------
        // *************************************************************
        #region Variable Defs
        public struct RDAFields
        {
            /// <summary>
            /// Each flag selects one RDA conversion area. In a default-constructed struct all flags
            /// are false and f040b reads as "eng".
            /// </summary>
            private Boolean m_336;
            private Boolean m_337;
            private Boolean m_344;
            private Boolean m_345;
            private Boolean m_346;
            private Boolean m_347;
            private Boolean m_380;
            private Boolean m_381;
            private Boolean m_502;
            private Boolean m_260;
            private Boolean m_gmd;
            private Boolean m_abbrev;
            private Boolean m_dgmd;
            private Boolean m_qualified_info;
            private Boolean m_040;
            private string m_040b;
            private Boolean m_100_e;
            private Boolean m_264_signs;

            public Boolean fQualified_Info
            {
                get
                { return m_qualified_info; }
                set
                { m_qualified_info = value; }
            }

            public Boolean f040
            {
                get
                { return m_040; }
                set
                { m_040 = value; }
            }

            public string f040b
            {
                get
                {
                    // An unset or empty language code reads back as "eng".
                    if (!string.IsNullOrEmpty(m_040b))
                    {
                        return m_040b;
                    }

                    return "eng";
                }
                set
                {
                    // The phrase "language of cataloging" is stored as empty, so it also reads
                    // back as "eng". Any other value, for example "fre", is stored and returned
                    // unchanged.
                    if (value == "language of cataloging")
                    {
                        m_040b = "";
                    }
                    else
                    {
                        m_040b = value;
                    }
                }

            }

            public Boolean f100_e
            {
                get
                { return m_100_e; }
                set
                { m_100_e = value; }
            }

            public Boolean f264_sign
            {
                get
                { return m_264_signs; }
                set
                { m_264_signs = value; }
            }

            public Boolean f336
            {
                get
                { return m_336; }
                set
                { m_336 = value; }
            }
            /// <summary>
            /// This one flag covers both 337 and 338 and is stored in m_337.
            /// </summary>
            public Boolean f337_338
            {
                get
                { return m_337; }
                set
                { m_337 = value; }
            }
            public Boolean f344
            {
                get
                { return m_344; }
                set
                { m_344 = value; }
            }
            public Boolean f345
            {
                get
                { return m_345; }
                set
                { m_345 = value; }
            }
            public Boolean f346
            {
                get
                { return m_346; }
                set
                { m_346 = value; }
            }
            public Boolean f347
            {
                get
                { return m_347; }
                set
                { m_347 = value; }
            }
            public Boolean f380
            {
                get
                { return m_380; }
                set
                { m_380 = value; }
            }
            public Boolean f260
            {
                get
                { return m_260; }
                set
                { m_260 = value; }
            }
            public Boolean f381
            {
                get
                { return m_381; }
                set
                { m_381 = value; }
            }
            public Boolean f502
            {
                get
                { return m_502; }
                set
                { m_502 = value; }
            }
            public Boolean fAbbrev
            {
                get
                { return m_abbrev; }
                set
                { m_abbrev = value; }
            }

            public Boolean fGMD
            {
                get
                { return m_gmd; }
                set
                { m_gmd = value; }
            }
            public Boolean dGMD
            {
                get
                { return m_dgmd; }
                set
                { m_dgmd = value; }
            }

            /// <summary>
            /// The parameters are positional and not in field order: p380, p260 and p381 come in
            /// that sequence, and p264_sign comes before p040b. Arguments must follow this
            /// signature exactly. p040b is stored raw, so the "language of cataloging" mapping in
            /// the setter does not apply here.
            /// </summary>
            public RDAFields(Boolean p336, Boolean p337, Boolean p344, Boolean p345, Boolean p346,
            Boolean p347, Boolean p380, Boolean p260, Boolean p381, Boolean p502, Boolean pabbrev,
            Boolean pgmd, Boolean pdgmd, Boolean pQualified_Info, Boolean p040, Boolean p264_sign, string p040b,
            Boolean p100_e)
            {
                m_336 = p336;
                m_337 = p337;
                m_344 = p344;
                m_345 = p345;
                m_346 = p346;
                m_347 = p347;
                m_380 = p380;
                m_381 = p381;
                m_260 = p260;
                m_502 = p502;
                m_gmd = pgmd;
                m_abbrev = pabbrev;
                m_dgmd = pdgmd;
                m_qualified_info = pQualified_Info;
                m_040 = p040;
                m_264_signs = p264_sign;
                m_040b = p040b;
                m_100_e = p100_e;
            }

        }

        public struct ISBD_Options
        {
            /// <summary>
            /// IsRegEx selects whether spattern is treated as a regular expression or as plain text
            /// when sreplacement is applied.
            /// </summary>
            public bool IsRegEx;
            public string spattern;
            public string sreplacement;
        }

        public enum TextCompare
        {
            /// <summary>
            /// Text comparison modes, in declaration order from binary (0) to regex_minus_subfield
            /// (5).
            /// </summary>
            binary, text, regex, exactword, ordinal, regex_minus_subfield
        }


        public struct Find_Enum
        {
            /// <summary>
            /// One find hit: the matching line text and the number of the record it came from.
            /// </summary>
            public string found_line;
            public long record_number;
        }

        public struct Merge_Options
        {
            /// <summary>
            /// One flag per leader position, 008 element or field and subfield to consider.
            /// Merge_MARC21_Records copies the whole struct into the DedupMerge worker.
            /// </summary>
            public bool b_ldr6;
            public bool b_ldr7;
            public bool f008_dates;
            public bool f008_form;
            public bool f008_lang;
            public bool f001;
            public bool f010_a;
            public bool f019_a;
            public bool f020_a;
            public bool f022_a;
            public bool f035_a;
            public bool f035_z;
            public bool f086_a;
            public bool f1xx;
            public bool f245_a;
            public bool f245_b;
            public bool f245_c;
            public bool f245_h;
            public bool f245_n;
            public bool f245_p;
            public bool f250_a;
            public bool f260_b;
            public bool f300_a;
            public bool f776_w;
            public bool f856_u;
        }

        public struct Merge_Properties
        {
            /// <summary>
            /// Holds one record's extracted values for merging: leader positions, 008 parts,
            /// identifiers, title parts and the raw merge_data, plus pIndex.
            /// </summary>
            public int pIndex;
            public string LDR_6;
            public string LDR_7;
            public string dates_008;
            public string pub_008;
            public string form_008;
            public string lang_008;
            public string field_001;
            public string field_010_a;
            public string field_019_a;
            public string field_020_a;
            public string field_022_a;
            public string field_035_a;
            public string field_086_a;
            public string field_856_u;
            public string field_author;
            public string field_245_a;
            public string field_245_b;
            public string field_245_c;
            public string field_245_h;
            public string field_245_n;
            public string field_245_p;
            public string field_250_a;
            public string field_260_b;
            public string field_300;
            public string field_776_w;
            public string merge_data;
        }

        public struct Merge_Status
        {
            /// <summary>
            /// Records a source value, its modified value and a success flag.
            /// </summary>
            public string source;
            public string mod;
            public bool status;
        }

        public enum ReportType
        {
            /// <summary>
            /// Output formats accepted by GenerateFieldCountReport.
            /// </summary>
            tab, xml, html
        }

        public struct Preview_Results
        {
            /// <summary>
            /// Filled by ProcessPreviewLog. iPotentialChanges takes the caller's count, and
            /// list_results holds one entry per parsed log line.
            /// </summary>
            public int iPercentAnalyzed;
            public Int64 iPotentialChanges;
            public Int64 iPotentialUnChanged;
            public List<Preview_Results_Type> list_results;
        }

        public struct Preview_Results_Type
        {
            public int id;
            public string data;
        }
        #endregion

        #region Reporting Functions

        public void GenerateCustomUserReport(string sSource, string sDest, string sformat, string[] sargs)
        {
            // The reporting wrappers give Reporting only the parent reference, through pParent,
            // and pass every argument through.
            Reporting rp = new Reporting();
            rp.pParent = this;
            rp.GenerateCustomUserReport(sSource, sDest, sformat, sargs);
        }

        public void GenerateCustomRecordReport(string sSource, string sDest, string sControl,
        bool bUseThreshold = false, int iOption = -1, string sNum = "0")
        {
            Reporting rp = new Reporting();
            rp.pParent = this;
            // bUseThreshold, iOption and sNum default to false, -1 and "0" and are forwarded
            // unchanged.
            rp.GenerateCustomRecordReport(sSource, sDest, sControl,
            bUseThreshold, iOption, sNum);
        }

        public void GenerateCustomReport(string sSource, string sDest, string sSearch, string sGroupBy,
        Boolean bRegEx = false, Boolean bGroup = true, Boolean bTotalCount = true,
        Boolean bTotalInRecords = true)
        {
            Reporting rp = new Reporting();
            rp.pParent = this;
            rp.GenerateCustomReport(sSource, sDest, sSearch, sGroupBy,
            bRegEx, bGroup, bTotalCount, bTotalInRecords);
        }

        public void GenerateFieldCountReport(string sSource, string sDest, ReportType rtype)
        {
            Reporting rp = new Reporting();
            rp.pParent = this;
            // Field counts go to sDest in the chosen ReportType format.
            rp.Field_Count(sSource, sDest, rtype);
        }

        #endregion

        #region Processing Handlers
        /// <summary>
        ///     Clear Temporary File Structures
        /// </summary>
        /// <param name="fpreserve"></param>
        public void ClearTempFiles(String fpreserve)
        {
            // fpreserve is passed straight to helpers.DeleteTempFiles, which decides how it
            // affects the deletion.
            helpers.DeleteTempFiles(fpreserve);
        }

        /// <summary>
        ///     Returns List of Temporary Files. Used in conjunction with the
        ///     ClearTempFiles method (has to be use without clearing)
        /// </summary>
        /// <returns>String[]</returns>
        public string[] Retrieve_TempFiles()
        {
            // Returns only the tracked temp paths that still exist on disk, in collection order.
            // Deleted entries are filtered out, but they stay in helpers.tmpColl.
            System.Collections.ArrayList arr_list = new System.Collections.ArrayList();
            foreach (string i in helpers.tmpColl)
            {
                if (System.IO.File.Exists(i) == true)
                {
                    arr_list.Add(i);
                }
            }
            return (string[])arr_list.ToArray(typeof(string));
        }
        #endregion

        /// <summary>
        /// Holds the latest status text. EventPump overwrites it, and SendEvent passes it to the
        /// event through a new instance.
        /// </summary>
        public string internal_update_message = "";

        public void EventPump(string cmessage = "")
        {
            EventArgs e = new EventArgs();
            // The message is stored on this instance first, because SendEvent reads it from this
            // field.
            this.internal_update_message = cmessage;
            SendEvent(e);
        }

        protected virtual void SendEvent(EventArgs e)
        {
            // Handlers receive a new meedit60 built with the message as sender, not this instance.
            // Building it runs the constructor again, which repoints helpers._parent_object at
            // that new instance. Without subscribers, the null-conditional skips both the
            // construction and the call.
            UpdateStatus?.Invoke(new meedit60(internal_update_message), e);
        }
    }
}
