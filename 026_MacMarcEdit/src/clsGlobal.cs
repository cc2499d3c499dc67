/*
 * Holds application-wide state as static members of one class: constants, mutable settings and a
 * shared clipboard object, usable anywhere without an instance. Only bForceNormalization reads the
 * stored XML settings, and it does so on every get, so its value follows the settings file rather
 * than a cached field. UseNormalization returns the current UTF8Normalization value, so assigning
 * that field changes what its callers see.
 */
using AppKit;
using System;
using System.Text;

namespace Mac_MarcEdit
{
    public static class clsGlobal
    {
        public const string MARCEDIT_WEBSITE = "https://marcedit.example/";
        public const string DEFAULT_GROUP = "[DEFAULT]";
        internal static clsTaskClipboard _TaskClipboard = new clsTaskClipboard();
        public static bool IsMARC21 = true;
        public static bool bForceNormalization
        {
            get
            {
                string xmlstring = "";
                helpers h = new helpers();
                // Reads the forceNormalization key in the settings section, falling back to
                // "false" when the key is absent.
                cxmlini.GetSettings(h.XMLPath(), "settings", "forceNormalization", "false", ref xmlstring);
                // Only the exact lowercase string "true" enables it, so "True" or "1" give false.
                if (xmlstring == "true")
                    return true;
                else
                    return false;
            }
        }
        public static NormalizationForm UTF8Normalization = NormalizationForm.FormD;
        internal static NormalizationForm UseNormalization
        {
            get { return UTF8Normalization; }            
        }
        public static bool UseDiacritics = true;
        public static bool UseNativeMARCXML = true;
        public static string MARCXMLPath = String.Empty;
        public static bool UseNamespace = true;
        public static bool AutoUpdate = true;
        public static string Ignore_4_InsertSort = "";
        public static string XSLTENGINE = "msxml";
        /// <summary>
        /// Returns true when s contains "=880" anywhere, so "=880  \\$6245-01" gives true and "=245
        /// 10$aTitle" gives false; a null s throws.
        /// </summary>
        public static bool DoStupid880(string s)
        {
            if (s.IndexOf("=880") > -1)
                return true;
            return false;
        }
        public static string MacDownloadURI = "https://marcedit.example/software/marcedit7/MarcEdit3.pkg.zip";
        public static string MacDownloadURI3_5 = "https://marcedit.example/software/marcedit75/MarcEdit3_5.pkg.zip";
        public static string MacNotificationURI = "https://marcedit.example/software/mac3.txt";
        public static string RDA_REMOTE_PATH = "https://marcedit.example/rda_abbrev.txt";
        public static int PREVIEW_BUFFER_SIZE = 500000;
        public static int BUFFER_SIZE = 8192;
        public static MainWindowController global_main_window_object = null;
        public static string RECORDS_PER_PAGE = "100";
        public static string VERSION_NUMBER = "3.2.130";
        // Pass phrase of the stored credentials (helpers.Encrypt/Decrypt): this machine's and user's names.
        internal static string Encryption_Key = Environment.MachineName + "|" + Environment.UserName;
        public static string Z3950_DEDUP_DEFAULT_CONTROL_FIELDS = "001,010$a,035$a,245$ab,856$u";
        public static bool b880SpecialRules = false;
    }
}
