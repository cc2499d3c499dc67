/*
 * Adds linked-data, cleanup and delimited-text entry points to the same facade. Each method builds
 * a fresh worker (BibFrameTools, NormalizeData, BuildNewField or me_tabbed), gives it this
 * instance and the file encoding where that worker takes them, and returns its result. Several
 * cleanup wrappers catch any exception and return an empty string instead of throwing.
 */
using System;

#nullable disable

namespace meedit60
{
    using static melinked_data.resolve_element;
    using MarcEdit.Essentials;

    public partial class meedit60 : IDisposable
    {
        /// <summary>
        /// Raised once per record by AACR2TwoRDA, with this instance as sender, and by SendEvent,
        /// with a new instance carrying the status text.
        /// </summary>
        public event ProcessedRecord UpdateStatus;

        public string ReturnInternalRulesFile()
        {
            BibFrameTools _bft = new BibFrameTools();
            // These rule loaders use a BibFrameTools worker with no parent reference. The tables
            // passed by reference are filled by the worker.
            return _bft.ReturnInternalRulesFile();
        }

        public void LoadRules(string rules_xml, ref System.Collections.Hashtable rules_table)
        {
            BibFrameTools _bft = new BibFrameTools();
            _bft.LoadRules(rules_xml, ref rules_table, "");
        }

        public void LoadCollectionsRules(string rules_xml, ref System.Collections.Hashtable collections_table)
        {
            BibFrameTools _bft = new BibFrameTools();
            // Both collection loaders make the same call except for the final flag: false here and
            // true in FastLoadCollectionsRules.
            _bft.LoadCollections(rules_xml, ref collections_table, "", false);
        }

        public void FastLoadCollectionsRules(string rules_xml, ref System.Collections.Hashtable collections_table)
        {
            BibFrameTools _bft = new BibFrameTools();
            _bft.LoadCollections(rules_xml, ref collections_table, "", true);
        }

        public LinkResolverService GetVocabService(string p)
        {
            BibFrameTools _bft = new BibFrameTools();
            _bft.parent_Object = this;
            return _bft.GetVocabService(p);
        }

        public string BuildLinks(string sSource, string sDest, System.Collections.Hashtable hOptions, bool isFile = true)
        {
            BibFrameTools _bft = new BibFrameTools();
            // The version string is copied in before the worker runs, along with this instance as
            // parent.
            _bft.MARCEDIT_VERSION = this.MARCEDIT_VERSION;
            _bft.parent_Object = this;
            return _bft.BuildLinks(sSource, sDest, hOptions, isFile);
        }

        public string FixLeftRightParen(string sSource, out bool bChanged, bool isFile = true)
        {
            // bChanged is set first so it has a value even when the worker throws.
            bChanged = false;

            try
            {
                NormalizeData norm = new NormalizeData();
                norm.FileEncoding = this.FileEncoding;
                norm.parent_Object = this;
                string test = norm.FixLeftRightParen(sSource, out bChanged, isFile);
                return test;

            }
            catch
            {
                // Any exception is swallowed: the caller gets an empty string and bChanged false,
                // not an error.
                bChanged = false;
                return "";
            }

        }

        public string CleanISBDCharaters(string sSource, System.Collections.Hashtable key_value, out bool bChanged, out int iChanges, bool isFile = true)
        {
            bChanged = false;
            iChanges = 0;
            try
            {
                NormalizeData norm = new NormalizeData();
                norm.FileEncoding = this.FileEncoding;
                norm.parent_Object = this;
                // key_value is passed to the worker unchanged. On failure, iChanges keeps the 0
                // set above.
                return norm.CleanISBDPunctuation(sSource, key_value, out bChanged, out iChanges, isFile);

            }
            catch
            {
                bChanged = false;
                return "";
            }

        }

        public string CleanSmartCharaters(string sSource, System.Collections.Hashtable key_value, out bool bChanged, out int iChanges, bool isFile = true)
        {
            bChanged = false;
            iChanges = 0;
            try
            {
                NormalizeData norm = new NormalizeData();
                norm.FileEncoding = this.FileEncoding;
                norm.parent_Object = this;
                // Same contract as CleanISBDCharaters: an empty string, false and 0 on any
                // exception.
                return norm.CleanSmartCharaters(sSource, key_value, out bChanged, out iChanges, isFile);

            }
            catch
            {
                bChanged = false;
                return "";
            }

        }

        // Allows the Build New Field function to build fields based on values.
        public string BuildNewField(string sSource, System.Collections.Hashtable hOptions, out int lCount, bool isFile = true)
        {
            try
            {
                BuildNewField _bf = new BuildNewField();
                _bf.parent_Object = this;
                _bf.FileEncoding = FileEncoding;

                return _bf.bNewField(sSource, hOptions, out lCount, isFile);
            }
            catch
            {
                // On any exception lCount is -1 and the result is an empty string.
                lCount = -1;
                return "";
            }
        }

        public bool TranslateDelimited(string sSource, string sDest,
               System.Collections.Generic.Dictionary<string, string> dictOptions,
               System.Collections.ArrayList arr_args, System.Collections.ArrayList pfiling_list = null)
        {
            me_tabbed _mtfile = new me_tabbed();
            _mtfile.FileEncoding = FileEncoding;
            _mtfile.parent_Object = this;
            // pfiling_list may be null. It goes to me_tabbed.ProcessFile together with the options
            // and arguments, and the worker's boolean result is returned.
            return _mtfile.ProcessFile(sSource, sDest, dictOptions, arr_args, pfiling_list);
        }
    }

}
