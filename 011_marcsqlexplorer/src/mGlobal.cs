/*
 * Shared helper class for a Windows Forms MARC application. It holds descriptor structs for
 * plugins, XML conversions and database connections, wrappers around the open and save file
 * dialogs, temp-file creation, and resolution of the user data path. It also sniffs file types,
 * adjusts fonts and sizes across control trees, fetches URLs over HTTP and does password-based
 * symmetric encryption. Settings are read through cglobal.cxmlini from the file built by XMLPath,
 * which sits under UserDataPath, so config, language and temp locations all depend on
 * cglobal.IsWindows and the startup directory. The many OpenFile and SaveFile overloads each
 * funnel into a single full overload that fills in the defaults.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security.Principal;
using MySql.Data.MySqlClient;

namespace marc_sql_explorer
{
    /// <summary>
    /// Instance methods keep no per-call state, so any instance can be used; _DB and domains are
    /// static and shared by every instance and caller.
    /// </summary>
    public class mglobal
    {
        /// <summary>
        /// Bundles a plugin's display name, object name, file path and loaded Assembly; the
        /// constructor is internal, so only this assembly can build a fully populated value.
        /// </summary>
        public struct plugin_funct
        {
            public string name;
            public string obj_name;
            public string path;
            public Assembly assembly;

            internal plugin_funct(string pname, string pobj_name, string ppath, Assembly passembly)
            {
                name = pname;
                obj_name = pobj_name;
                path = ppath;
                assembly = passembly;
            }
        }
        /// <summary>
        /// Describes a conversion entry: a name and path, the input and output formats as xml_type,
        /// two string settings and an integer kept in lEngine.
        /// </summary>
        public struct xml_funct
        {
            public string sname;
            public string spath;
            public xml_type start;
            public xml_type end;
            public string toMarc8;
            public string getRemote;
            public int lEngine;

            internal xml_funct(string pname, string ppath, xml_type pstart,
                xml_type pend, string ptoMarc8, string pgetRemote, int pEngine)
            {
                sname = pname;
                spath = ppath;
                start = pstart;
                end = pend;
                toMarc8 = ptoMarc8;
                getRemote = pgetRemote;
                lEngine = pEngine;
            }
        }
        /// <summary>
        /// Connection settings kept mostly as strings, including Port and Timeout, so callers parse
        /// them as needed; an instance lives in the static _DB.
        /// </summary>
        public struct Current_DB
        {
            public string id;
            public string Name;
            public string Host;
            public string Port;
            public string Database;
            public string Syntax;
            public string Username;
            public string Password;
            public string Type;
            public bool Persistant;
            public bool Threaded;
            public bool Pause;
            public bool Show;
            public string Structure;
            public string ElementSet;
            public string Search_Structure;
            public string Timeout;
        }

        public enum xml_type
        {
            marc,
            xmlmarc,
            other
        }
        public enum XMLTYPES
        {
            none,
            mods3,
            dc,
            marc21xml
        }

        /// <summary>
        /// One static slot shared by the whole process; writes from any form are visible to all
        /// others.
        /// </summary>
        public static Current_DB _DB;

        internal const string PASSWORD_CIPHER = "PASSWORD_CIPHER_PLACEHOLDER";

        /// <summary>
        /// Salt fed to PasswordDeriveBytes in every password-based Encrypt and Decrypt overload;
        /// changing it changes the derived key and IV, so text encrypted before the change no
        /// longer decrypts.
        /// </summary>
        internal static readonly byte[] ENCRYPTION_SALT = Encoding.ASCII.GetBytes("ENCRYPTION_SALT_PLACEHOLDER");

        /// <summary>
        /// Default User-Agent that GetUrl sends when the caller supplies none.
        /// </summary>
        public const string HTTPUSERAGENT = "MarcEdit 7.2";

        public const string B_FILTER = ".mrc";
        //Filter variables for open/save dialog boxes.  Easily update where necessary
        public const string D_FILTER = "MARC Files (*.mrc)|*.mrc|MARC Text Files (*.mrk)|*.mrk|All Files (*.*)|*.*";
        /// <summary>
        /// Dialog filters are "description|pattern" pairs, and FilterIndex is 1-based over those
        /// pairs, so index 2 on MARC_FILTER selects the MARC-8 entry even though it shares the
        /// *.mrc pattern with entries 1 and 3.
        /// </summary>
        public const string MARC_FILTER = "MARC Files (*.mrc)|*.mrc|MARC-8 MARC File (*.mrc)|*.mrc|UTF-8 MARC File (*.mrc)|*.mrc|All Files (*.*)|*.*";
        public const string DB_FILTER = "MARC Text Files (*.mrk)|*.mrk|MARC UTF-8 Text File (*.mrk8)|*.mrk8|All Files (*.*)|*.*";
        public const string T_FILTER = "Text File (*.txt)|*.txt|All Files (*.*)|*.*";
        public const string M_FILTER = "MARC Text File (*.mrk)|*.mrk|MARC UTF-8 Text File (*.mrk8)|*.mrk8|MARC Files (*.mrc)|*.mrc|Text Files (*.txt)|*.txt|MARC21XML, MODS (*.xml)|*.xml|All Files (*.*)|*.*";
        public const string M8_FILTER = "MARC UTF-8 Text File (*.mrk8)|*.mrk8|MARC Text File (*.mrk)|*.mrk|Text Files (*.txt)|*.txt|MARC21XML, MODS (*.xml)|*.xml|All Files (*.*)|*.*";
        public const string X_FILTER = "XML File (*.xml)|*.xml|Text File (*.txt)|*.txt|All Files (*.*)|*.*";
        public const string A_FILTER = "MARC Files (*.mrc)|*.mrc|MARC Text Files (*.mrk)|*.mrk|MARC UTF-8 Text File (*.mrk8)|*.mrk8|XML File (*.xml)|*.xml|Text Files (*.txt)|*.txt|All Files (*.*)|*.*";

        public static string ME_BATCH = "";

        public const int BUFFER_SIZE = 8256;
        public const int PREVIEW_BUFFER_SIZE = 1024000;
        /// <summary>
        /// Per-instance TempFileCollection, separate from cglobal.TmpColl, which is where
        /// GenerateTempFile registers its files.
        /// </summary>
        public TempFileCollection fso = new TempFileCollection();
        //Slash character appropriate for the current operating system

        public static string gslash = System.IO.Path.DirectorySeparatorChar.ToString();

        public static Hashtable domains = new Hashtable();

        public mglobal()
        {
        }

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role; any
        /// exception shows its message in a dialog and yields false instead of propagating.
        /// </summary>
        public bool IsUserAdministrator()
        {
            bool isAdmin;
            try
            {
                isAdmin = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException ex)
            {
                isAdmin = false;
                RaiseMessage(ex.Message);
            }
            catch (Exception ex)
            {
                isAdmin = false;
                RaiseMessage(ex.Message);
            }
            return isAdmin;
        }
        

        #region " Base "
        /// <summary>
        /// The result is always Path.GetFullPath of the input; the directory lookup runs first, so
        /// a directory that does not exist makes Directory.GetFiles throw before anything is
        /// returned.
        /// </summary>
        public string ToLongName(string shortName)
        {
            string[] fi = Directory.GetFiles(Path.GetDirectoryName(shortName), Path.GetFileName(shortName));
            if (fi.Length > 0)
            {
                Path.GetFileNameWithoutExtension(fi[0]);
            }
            return Path.GetFullPath(shortName);
        }

        /// <summary>
        /// Fills the list with "LDR" followed by the 999 three-digit tags, 1000 items in all, built
        /// into an array first so AddRange inserts them in one call.
        /// </summary>
        public void LoadList(ListBox l)
        {
            l.Items.Clear();
            l.Items.Add("LDR");
            object i;
            var s = new string[999];
            // The counter is a boxed object, so each use casts it back to int; each tag i is
            // written to slot i - 1.
            for (i = 1; (int)i <= 999; i = (int)i + 1)
            {
                if ((int)i < 10)
                {
                    // Pads to three digits: i = 7 gives "007", i = 42 gives "042" on the next
                    // branch, and i = 245 is used as is.
                    s[(int)i - 1] = "00" + Convert.ToString(i);
                }
                else if ((int)i < 100)
                {
                    s[(int)i - 1] = "0" + Convert.ToString(i);
                }
                else
                {
                    s[(int)i - 1] = Convert.ToString(i);
                }
            }
            l.Items.AddRange(s);

        }

        /// <summary>
        /// Sets process-wide ServicePointManager state, so it affects every later HTTP call in the
        /// process, not just GetUrl.
        /// </summary>
        void SetUp() {
            ServicePointManager.Expect100Continue = true;

            // ORs in every protocol value from Tls12 upward that the runtime's enum defines,
            // keeping protocols already enabled; SystemDefault is skipped.
            foreach (var t in (SecurityProtocolType[])Enum.GetValues(typeof(SecurityProtocolType)))
            {
                if (t != SecurityProtocolType.SystemDefault && t >= SecurityProtocolType.Tls12) {
                    ServicePointManager.SecurityProtocol |= t;
                }
            }
        }

        /// <summary>
        /// Builds a new handler and HttpClient on every call and follows redirects; the User-Agent
        /// goes through TryParseAdd, so an unparsable agent string is silently dropped.
        /// </summary>
        internal async Task<string> GetUrl(string sURL, string str_useragent = HTTPUSERAGENT, Dictionary<string, string> customHeaders = null)
        {
            SetUp();

            var cHandler = new HttpClientHandler()
            {
                AllowAutoRedirect = true,
                CheckCertificateRevocationList = false
            };

            var client = new HttpClient(cHandler);
            client.DefaultRequestHeaders.UserAgent.TryParseAdd(str_useragent);

            if (customHeaders != null)
            {
                foreach (KeyValuePair<string, string> item in customHeaders)
                {
                    // DefaultRequestHeaders.Add validates names and values, so a malformed custom
                    // header throws before the request is sent.
                    client.DefaultRequestHeaders.Add(item.Key, item.Value);
                }
            }

            // GetStringAsync throws HttpRequestException on a non-success status;
            // ConfigureAwait(false) means the continuation may not run on the UI thread, so
            // callers must marshal back before touching controls.
            return await client.GetStringAsync(sURL).ConfigureAwait(false);
        }
        /// <summary>
        /// Same 1000 entries as the ListBox version, but it also clears the typed text and pumps
        /// the message loop so the combo repaints right after the bulk add.
        /// </summary>
        public void LoadList(ComboBox l)
        {
            l.Text = "";
            l.Items.Clear();
            l.Items.Add("LDR");
            object i;
            var s = new string[999];
            for (i = 1; (int)i <= 999; i = (int)i + 1)
            {
                if ((int)i < 10)
                {
                    s[(int)i - 1] = "00" + Convert.ToString(i);
                }
                else if ((int)i < 100)
                {
                    s[(int)i - 1] = "0" + Convert.ToString(i);
                }
                else
                {
                    s[(int)i - 1] = Convert.ToString(i);
                }
            }
            l.Items.AddRange(s);
            Application.DoEvents();

        }
        #endregion

        #region " Message Functions "
        /// <summary>
        /// Loads a localized message template, with an English fallback, from the "messages"
        /// dictionary and substitutes the placeholders for exception message, newline and source;
        /// the caption comes from "general/header".
        /// </summary>
        public void RaiseError(Exception e)
        {
            MessageBox.Show(cglobal.cxmlini.LoadDictionary(cglobal.objDoc,
                "messages", "general/general_exception_error", "Exception Message: " + e.Message + Environment.NewLine + "Exception Source: " + e.Source).Replace("{exception_message}", e.Message).Replace("{newline}", Environment.NewLine).Replace("{exception_source}", e.Source),
                cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), MessageBoxButtons.OK);
        }
        /// <summary>
        /// Uses e.ToString() as the error-number field and e.Line for the line number, filling the
        /// "general/general_error" template.
        /// </summary>
        public void RaiseError(CompilerError e)
        {
            MessageBox.Show(cglobal.cxmlini.LoadDictionary(cglobal.objDoc,
        "messages", "general/general_error", "Error Number: " + e.ToString() + Environment.NewLine + "Error Message: " + e.ErrorText + Environment.NewLine + "Line Number: " + e.Line.ToString()).Replace("{error_number}", e.ToString()).Replace("{newline}", Environment.NewLine).Replace("{error_message}", e.ErrorText).Replace("{line_number}", e.Line.ToString()), cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), MessageBoxButtons.OK);
        }
        /// <summary>
        /// The caller chooses the buttons, but the pressed button is discarded and 1 is always
        /// returned.
        /// </summary>
        public int RaiseError(CompilerError e, MessageBoxButtons s)
        {
            MessageBox.Show(cglobal.cxmlini.LoadDictionary(cglobal.objDoc,
        "messages", "general/general_error", "Error Number: " + e.ToString() + Environment.NewLine + "Error Message: " + e.ErrorText + Environment.NewLine + "Line Number: " + e.Line.ToString()).Replace("{error_number}", e.ToString()).Replace("{newline}", Environment.NewLine).Replace("{error_message}", e.ErrorText).Replace("{line_number}", e.Line.ToString()), cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), s);

            return 1;
        }
        /// <summary>
        /// Shows the caller's text as is, without template lookup; it also discards the button
        /// result and always returns 1.
        /// </summary>
        public int RaiseError(string s, MessageBoxButtons style)
        {
            MessageBox.Show(s, cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), style);
            return 1;
        }
        public void RaiseError(string s)
        {
            MessageBox.Show(s, cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), MessageBoxButtons.OK);
        }
        /// <summary>
        /// Displays exactly like RaiseError(string); IsUserAdministrator uses it to report
        /// exceptions.
        /// </summary>
        public void RaiseMessage(string s)
        {
            MessageBox.Show(s, cglobal.cxmlini.LoadDictionary(cglobal.objDoc, "messages", "general/header", "MarcEdit.NET"), MessageBoxButtons.OK);
        }
        #endregion

        #region " File Handling Routines "
        public string OpenFile(string intDir, string sfilter, string sext, string sTitle)
        {
            // Defaults to the first filter entry and delegates; the chain ends at the
            // seven-argument overload with CheckFileExists true unless the caller says otherwise.
            return OpenFile(intDir, sfilter, sext, 1, sTitle);
        }
        public string OpenFile(string intDir, string sfilter, string sext, int filterindex, string sTitle)
        {
            return OpenFile(intDir, sfilter, sext, filterindex, sTitle, false, true);
        }
        public string OpenFile(string intDir, string sfilter, string sext, string sTitle, bool bMultiSelect)
        {
            return OpenFile(intDir, sfilter, sext, 1, sTitle, bMultiSelect, true);
        }
        public string OpenFile(string intDir, string sfilter, string sext, string sTitle, bool bMultiSelect, bool bCheckFileExists)
        {
            return OpenFile(intDir, sfilter, sext, 1, sTitle, bMultiSelect, bCheckFileExists);
        }
        /// <summary>
        /// Returns the chosen path, or with multiselect all chosen paths joined by "|", for example
        /// "a.mrc|b.mrc"; the dialog result is not inspected, so a cancel shows up as an empty
        /// string.
        /// </summary>
        public string OpenFile(string intDir, string sfilter, string sext, int filterindex, string sTitle, bool bMultiSelect, bool bCheckFileExists)
        {
            string l = "";
            string ret = "";
            var FileFinder = new OpenFileDialog();
            FileFinder.CheckFileExists = bCheckFileExists;
            FileFinder.DefaultExt = sext;
            FileFinder.FilterIndex = filterindex;
            FileFinder.Filter = sfilter;
            // InitialDirectory is only set when the folder exists, so a stale or empty intDir
            // leaves the dialog's own default location.
            if (Directory.Exists(intDir))
            {
                FileFinder.InitialDirectory = intDir;
            }
            FileFinder.Title = sTitle;
            FileFinder.Multiselect = bMultiSelect;
            FileFinder.ShowDialog();

            if (bMultiSelect == false)
            {
                ret = FileFinder.FileName;
            }
            else
            {
                string[] fi = FileFinder.FileNames;
                foreach (var fs in fi)
                {
                    l = l + fs + "|";
                }
                if (l.Length > 0)
                {
                    // Strips the trailing separator added in the loop; the length check keeps an
                    // empty selection from calling Substring with -1.
                    l = l.Substring(0, l.Length - 1);
                }
                ret = l;
            }
            return ret;
        }

        public string SaveFile(string intDir, string sfilter, string sext, string sTitle, out int FileIndex)
        {
            FileIndex = 0;
            // The out value is overwritten by the full overload, which reports the filter the user
            // finally picked.
            return SaveFile(intDir, sfilter, sext, 1, sTitle, "", out FileIndex);
        }
        public string SaveFile(string intDir, string sfilter, string sext, string sTitle)
        {
            int fi = 0;
            return SaveFile(intDir, sfilter, sext, 1, sTitle, "", out fi);
        }
        public string SaveFile(string intDir, string sfilter, string sext, int filterindex, string sTitle)
        {
            int fi = 0;
            return SaveFile(intDir, sfilter, sext, filterindex, sTitle, "", out fi);
        }
        public string SaveFile(string intDir, string sfilter, string sext, string sTitle, string sFilename)
        {
            int fi = 0;
            return SaveFile(intDir, sfilter, sext, 1, sTitle, sFilename, out fi);
        }
        public string SaveFile(string intDir, string sfilter, string sext, int filterindex, string sTitle, string sFilename)
        {
            int fi = 0;
            return SaveFile(intDir, sfilter, sext, filterindex, sTitle, sFilename, out fi);
        }

        /// <summary>
        /// Cancellation is detected by comparing the dialog's FileName with the suggested
        /// sFilename: any result equal to the suggestion, whether cancelled or confirmed unchanged,
        /// comes back as an empty string.
        /// </summary>
        public string SaveFile(string intDir, string sfilter, string sext, int filterindex, string sTitle, string sFilename, out int FilterIndex)
        {
            var FileFinder = new SaveFileDialog();
            FileFinder.DefaultExt = sext;

            // The SaveFileDialog does not seem to work right on Mono - specifically - it 
            // fails to pickup when someone does not want to overwrite - so we are override these
            // behaviors.
            if(cglobal.IsWindows == false)
            {
                FileFinder.OverwritePrompt = false;
            }

            FileFinder.FilterIndex = filterindex;
            FileFinder.Filter = sfilter;
            FileFinder.FileName = sFilename;
            if (Directory.Exists(intDir))
            {
                FileFinder.InitialDirectory = intDir;
            }
            FileFinder.Title = sTitle;
            FileFinder.ShowDialog();
            // Reports the 1-based filter index in effect when the dialog closed, so callers can
            // choose an output format from it.
            FilterIndex = FileFinder.FilterIndex;

            if (FileFinder.FileName == sFilename)
            {
                return "";
            }
            else
            {
                return FileFinder.FileName;
            }
        }

        /// <summary>
        /// Despite the name, it shows an OpenFileDialog with multiselect on and returns the
        /// selected paths as an array, which is empty when nothing is chosen.
        /// </summary>
        public string[] SaveFileEx(string intDir, string sfilter, string sext, string sTitle)
        {
            var FileFinder = new OpenFileDialog();
            FileFinder.DefaultExt = sext;
            FileFinder.FilterIndex = 1;
            FileFinder.Filter = sfilter;
            if (Directory.Exists(intDir))
            {
                FileFinder.InitialDirectory = intDir;
            }
            FileFinder.Title = sTitle;
            FileFinder.Multiselect = true;
            FileFinder.ShowDialog();

            string[] ret = FileFinder.FileNames;

            return ret;
        }

        public bool FindFile(string s)
        {
            return File.Exists(s);
        }
        #endregion

        #region " File I/O "
        /// <summary>
        /// Picks the temp folder: a configured TempPath that differs from the system temp path and
        /// exists gets a custom name; otherwise Path.GetTempFileName is used, which itself creates
        /// a zero-byte file in the system temp folder.
        /// </summary>
        public string GenerateTempFile()
        {
            string temppath = GetTempPath();
            string syspath = Path.GetTempPath();
            
            // Both paths are normalized to end in a separator so that the inequality test below
            // compares folders, not spelling.
            if (!temppath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                temppath = temppath + Path.DirectorySeparatorChar;
            }

            if (!syspath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                syspath = syspath + Path.DirectorySeparatorChar;
            }

            string sFile = "";
            
            
            if (temppath != syspath)
            {
                if (!Directory.Exists(temppath))
                {
                    sFile = Path.GetTempFileName();
                    temppath = "";
                }
                else
                {
                    if (!temppath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        temppath = temppath + Path.DirectorySeparatorChar;
                    }
                    // The name is a random file name, then "marc", then a GUID in "N" form (32 hex
                    // digits), then ".tmp", which keeps collisions in the custom folder unlikely.
                    sFile = temppath + Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") + ".tmp";
                }
            }
            else
            {
                sFile = Path.GetTempFileName();
            }

            //Create the file.

            if (!File.Exists(sFile))
            {
                // Creates the file only when GetTempFileName has not already done so, and closes
                // the handle at once so callers can open it themselves.
                File.Create(sFile).Close();
            }

            // Registered in cglobal.TmpColl so the file is tracked with the application's other
            // temporary files.
            cglobal.TmpColl.Add(sFile);
            return sFile;
        }
        #endregion

        #region " File Path Operations "
        /// <summary>
        /// UserDataPath always ends with a separator, so plain concatenation yields a path under
        /// its "language" subfolder.
        /// </summary>
        public string LangPath(string sfile)
        {

            return UserDataPath() + "language" + gslash + sfile;
        }

        public string XMLPath()
        {
            return UserDataPath() + "configs" + gslash + "config.xml";
        }

        /// <summary>
        /// On Windows the result is a subfolder of ApplicationData, falling back to "shadow" under
        /// the startup folder when that subfolder does not exist; on other platforms it is always
        /// the "shadow" folder.
        /// </summary>
        public string UserDataPath()
        {
            string s = "";
            if (cglobal.IsWindows)
            {
                s = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

                if (!s.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    s = s + Path.DirectorySeparatorChar + "marcedit" + Path.DirectorySeparatorChar;
                }
                if (!Directory.Exists(s))
                {
                    s = AppPath() + "shadow" + Path.DirectorySeparatorChar;
                }
            }
            else
            {
                s = AppPath() + "shadow" + Path.DirectorySeparatorChar;
            }

            return s;
        }
        /// <summary>
        /// Appends gslash when missing so callers can concatenate file names directly.
        /// </summary>
        public string AppPath()
        {
            string s;
            s = Application.StartupPath;
            if (!s.EndsWith(gslash))
            {
                s = s + gslash;
            }

            return s;
        }
        #endregion

        #region "File Type Checking "
        
        /// <summary>
        /// Char.IsNumber accepts any Unicode numeric character, not only 0-9, and signs or decimal
        /// points make it false; an empty string is false.
        /// </summary>
        public bool IsNumeric(string s)
        {
            int i;
            if (s.Length == 0)
            {
                return false;
            }
            else
            {
                for (i = 0; i <= s.Length - 1; i++)
                {
                    if ((Char.IsNumber(s[i])) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Reads up to 1024 characters as code page 1252 and requires the first five to be numeric,
        /// matching a record that opens with its length; a file shorter than five characters leaves
        /// '\0' in the buffer and returns false.
        /// </summary>
        public bool IsMARC(string sSource)
        {
            var asciiChr = new char[1024];
            var fs = new FileStream(sSource, FileMode.Open, FileAccess.Read);
            var sr = new StreamReader(fs, Encoding.GetEncoding(1252));
            sr.Read(asciiChr, 0, 1024);
            sr.Close();
            fs.Close();
            for (int i = 0; i <= 4; i++)
            {
                if ((Char.IsNumber(asciiChr[i])) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the first 4096 characters contain "=LDR", "=000" or "=ldr"; the buffer is
        /// always 4096 characters and unread slots stay '\0', which Trim does not remove, so a
        /// short or empty file without a marker returns false.
        /// </summary>
        public bool IsMnemonicFile(string sSource)
        {
            var asciiChr = new char[4096];
            var fs = new FileStream(sSource, FileMode.Open, FileAccess.Read);
            var sr = new StreamReader(fs, Encoding.GetEncoding(1252));
            sr.Read(asciiChr, 0, 4096);
            sr.Close();
            fs.Close();

            string record = new string(asciiChr);

            if (record.IndexOf("=LDR") > -1 || record.IndexOf("=000") > -1 || record.IndexOf("=ldr") > -1)
            {
                return true;
            }

            if (record.Trim().Length > 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Case-sensitive substring tests: any text containing "marc:" qualifies, as does either
        /// Library of Congress MARC21 slim schema or namespace URI.
        /// </summary>
        public bool IsMARCXML(string s)
        {
            if (s.IndexOf("marc:") > -1)
            {
                return true;
            }
			else if (s.IndexOf("http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd") > -1)
			{
				return true;
			}
			else if (s.IndexOf("http://www.loc.gov/MARC21/slim") > -1)
			{
				return true;
			}
			
            return false;
        }
        /// <summary>
        /// Same five-digit leader test as IsMARC, but on an in-memory string, which must be at
        /// least five characters long or indexing throws.
        /// </summary>
        public bool IsMARCStream(string sSource)
        {
            for (int i = 0; i <= 4; i++)
            {
                if ((Char.IsNumber(sSource[i])) == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// In-memory counterpart of IsMnemonicFile without the padding buffer, so an empty or
        /// whitespace-only string returns true here.
        /// </summary>
        public bool IsMnemonicStream(string sSource)
        {
            string record = sSource;

            if (record.IndexOf("=LDR") > -1 || record.IndexOf("=000") > -1 || record.IndexOf("=ldr") > -1)
            {
                return true;
            }

            if (record.Trim().Length > 0)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region " Font Controls "
        /// <summary>
        /// Applies the configured font to the form's controls without touching any menu.
        /// </summary>
        public void SetFont(Form objForm)
        {
            SetFont(objForm, null);
        }

        /// <summary>
        /// Reads font_name, defaulting to "Arial Unicode MS", and rebuilds the menu's font in that
        /// family while keeping its size, style and unit; a null menu leaves everything unchanged.
        /// </summary>
        public void SetFontContext(ContextMenuStrip objMenu)
        {
            string s = "";
            cglobal.cxmlini.GetSettings(cglobal.mglobal.XMLPath(), "settings", "font_name", "Arial Unicode MS", ref s);
            Font newFont = new Font("Arial", 10F);
          
            if (objMenu != null)
            {
                newFont = new Font(s, (float)objMenu.Font.Size, objMenu.Font.Style, objMenu.Font.Unit);
                objMenu.Font = newFont;
            }
        }
        /// <summary>
        /// Walks only the form's top-level controls, going one level deeper into Panel and GroupBox
        /// children; those two containers keep their own font, and deeper nesting is not reached.
        /// </summary>
        public void SetFont(Form objForm, MenuStrip objMenu)
        {
            try
            {
                string s = "";
                cglobal.cxmlini.GetSettings(cglobal.mglobal.XMLPath(), "settings", "font_name", "Arial Unicode MS", ref s);
                Font newFont = new Font("Arial", 10F);
                for (int i = 0; i < objForm.Controls.Count; i++)
                {
                    // Matches on the exact type name, so subclasses such as FlowLayoutPanel fall
                    // to the last branch and get the font themselves rather than their children.
                    if (objForm.Controls[i].GetType().ToString().ToLower() == "system.windows.forms.panel")
                    {
                        var myPanel = (Panel)objForm.Controls[i];
                        for (int j = 0; j < myPanel.Controls.Count; j++)
                        {
                            newFont = new Font(s, myPanel.Controls[j].Font.Size, myPanel.Controls[j].Font.Style, myPanel.Controls[j].Font.Unit);
                            myPanel.Controls[j].Font = newFont;
                        }
                    }
                    else if (objForm.Controls[i].GetType().ToString().ToLower() == "system.windows.forms.groupbox")
                    {
                        var myGroup = (GroupBox)objForm.Controls[i];
                        for (int k = 0; k < myGroup.Controls.Count; k++)
                        {
                            newFont = new Font(s, myGroup.Controls[k].Font.Size, myGroup.Controls[k].Font.Style, myGroup.Controls[k].Font.Unit);
                            myGroup.Controls[k].Font = newFont;
                        }
                    }
                    else
                    {
                        newFont = new Font(s, objForm.Controls[i].Font.Size, objForm.Controls[i].Font.Style, objForm.Controls[i].Font.Unit);
                        objForm.Controls[i].Font = newFont;
                    }
                }
                // All exceptions are swallowed, so a failure partway leaves the controls already
                // processed in the new font and the rest unchanged.
                if (objMenu != null)
                {
                    newFont = new Font(s, (float)objMenu.Font.Size, objMenu.Font.Style, objMenu.Font.Unit);
                    objMenu.Font = newFont;
                }
            }
            catch
            {
            }
        }
        #endregion

        #region " Misc. "
        /// <summary>
        /// Opens the compiled help file in the startup folder at the given topic, owned by
        /// cglobal.gfrmMain; when the file is absent it launches a web page through Process.Start
        /// instead.
        /// </summary>
        public void OpenHelp(string sfile)
        {
            var al = new Process();

            if (!File.Exists(AppPath() + "MarcEdit.chm"))
            {
                al.StartInfo.FileName = @"http://wiki.example/confluence/pages/listpages-dirview.action?key=ME";
                al.Start();
            }
            else
                Help.ShowHelp(cglobal.gfrmMain, (AppPath() + "MarcEdit.chm"), sfile);
        }

        /// <summary>
        /// simage must be the full manifest resource name; an unknown name gives a null stream and
        /// Image.FromStream throws. The stream is not disposed here, and Image.FromStream needs it
        /// open while the image is used.
        /// </summary>
        public void LoadEmbeddedImage(PictureBox objBox, string simage)
        {
            Stream str2 = Assembly.GetExecutingAssembly().GetManifestResourceStream(simage);
            StreamReader reader2 = new StreamReader(str2);
            Image img = Image.FromStream(str2);
            objBox.Image = img;

            
        }

        /// <summary>
        /// Recursive search that collects only leaf controls; a container with children is never
        /// added itself, even if its type matches. The type test is exact, so subclasses of
        /// ctrlType are excluded, and null collects every leaf.
        /// </summary>
        public static Control[] GetChildControls(Control ctrl, Type ctrlType)
        {

            // initialize the ArrayList with the current controls

            ArrayList ctrlList = new ArrayList();



            // loop through every children control

            foreach (Control child in ctrl.Controls)
            {

                // get the child control children

                if (child.Controls.Count > 0)
                {

                    // if there are children then add them recursively in the main ArrayList

                    ctrlList.AddRange(GetChildControls(child, ctrlType));

                }

                else
                {

                    // if no type was specified (null) or if the types match 

                    if (ctrlType == null || child.GetType() == ctrlType)
                    {

                        // add the control in the ArrayList

                        ctrlList.Add(child);

                    }

                }

            }



            // convert the ArrayList to a Control array

            return (Control[])ctrlList.ToArray(typeof(Control));

        }

        /// <summary>
        /// Reads TempPath, defaulting to the system temp path, and adds a trailing separator; when
        /// the setting is unset the result equals the system path, which makes GenerateTempFile use
        /// GetTempFileName.
        /// </summary>
        public string GetTempPath()
        {
            string s = "";

            cglobal.cxmlini.GetSettings(XMLPath(), "settings", "TempPath", System.IO.Path.GetTempPath(), ref s);
            if(!s.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                s = s + Path.DirectorySeparatorChar;
            }

            return s;
        }

        /// <summary>
        /// Reads the whole embedded resource as text with StreamReader's default UTF-8 decoding and
        /// byte-order-mark detection; an unknown name gives a null stream and the reader
        /// constructor throws.
        /// </summary>
        public string LoadEmbeddedFile(string sFile)
        {
            Stream str2 = Assembly.GetExecutingAssembly().GetManifestResourceStream(sFile);
            StreamReader reader2 = new StreamReader(str2);
            return reader2.ReadToEnd();
        }

        /// <summary>
        /// Reads font_size; the value "9" is treated as the default and changes nothing. Otherwise
        /// ctr gets a regular-style font of that size in its own family, and every child inherits
        /// that exact font, so children lose their own family and style.
        /// </summary>
        public void SizeLabels(Control ctr)
        {
            string s = "";

            cglobal.cxmlini.GetSettings(cglobal.mglobal.XMLPath(), "settings", "font_size", "9", ref s);

            s = s.Trim();
            if (s == "9")
            {
                return;
            }

            float fsize;
            try
            {
                fsize = (float)Convert.ToDouble(s);
            }
            catch
            {
                fsize = 9;
            }

           ctr.Font = new System.Drawing.Font(ctr.Font.FontFamily, fsize);
            foreach (Control ctrl in ctr.Controls)
            {
                ctrl.Font = ctr.Font;
                if (ctrl.Controls.Count > 0)
                {
                    SizeLabels(ctrl);
                }
            }

        }

        //Automatically resize in case there are changes to font size.  This value will be set by the user when MarcEdit opens.  
        public void SizeLabels(Form fm)
        {
            // Same font_size rule as the Control overload, but it switches AutoScaleMode to Font
            // while resizing and to Dpi afterwards, and an unparsable size aborts instead of
            // falling back.
            string s = "";

            try
            {
                cglobal.cxmlini.GetSettings(cglobal.mglobal.XMLPath(), "settings", "font_size", "9", ref s);
                s = s.Trim();
                // This return, like the one in the parse catch below, leaves the method before the
                // ResumeLayout and AutoScaleMode reset at the end; by the parse failure
                // AutoScaleMode has already been set to Font.
                if (s == "9")
                {
                    return;
                }

                //Dynamically size labels without adjusting GUI elements so that everything lines up correctly later..
                fm.AutoScaleMode = AutoScaleMode.Font;

                float fsize;
                try
                {
                    fsize = (float)Convert.ToDouble(s);
                }
                catch
                {
                    fsize = 9;
                    return;
                }
                
                // Keeps the form's font family and replaces only the size, in regular style.
                fm.Font = new System.Drawing.Font(fm.Font.FontFamily, fsize);

                //State Change - let the controls know that we are about to get changed
                fm.SuspendLayout();

                foreach (Control ctrl in fm.Controls)
                {
                    if (ctrl.GetType() == typeof(MenuStrip))
                    {
                        var menu = (MenuStrip)ctrl;
                        // A menu strip is heightened from the measured height of "File" in the new
                        // font plus 25% plus 3 pixels: a 16-pixel text height gives 20, then 23.
                        SizeF sizeNeeded = fm.CreateGraphics().MeasureString("File", fm.Font);
                        float calculatedHeight = sizeNeeded.Height + sizeNeeded.Height * 0.25f;
                        menu.Height = (int)calculatedHeight + 3;
                    }
                    // Every top-level control takes the form's font; containers then recurse
                    // through SizeLabels(Control), which reads the setting again.
                    ctrl.Font = fm.Font;
                    if (ctrl.Controls.Count > 0)
                    {
                        SizeLabels(ctrl);
                    }
                }
            }
            catch
            {

            }

            // Runs after the catch as well, so layout resumes and pending layout is performed even
            // when resizing threw midway.
            fm.ResumeLayout(true);
            fm.AutoScaleMode = AutoScaleMode.Dpi;
        }
        #endregion

        /// <summary>
        /// On Windows the path itself is started; elsewhere cglobal.MonoPath is launched with the
        /// path as its argument, so the path must be something that runtime can execute.
        /// </summary>
        public void ExecuteExternalProgram(string spath)
        {
            if (cglobal.IsWindows)
            {
                Process ap = new Process();
                ap.StartInfo.FileName = spath;
                ap.Start();

            }
            else
            {
                Process ap = new Process();
                ap.StartInfo.Arguments = spath;
                ap.StartInfo.FileName = cglobal.MonoPath;

                ap.Start();
            }
        }

        public bool CopyFolder(string sourcePath, string targetPath)
        {
            return CopyFolder(sourcePath, targetPath, false);
        }
        /// <summary>
        /// Copies only the files directly inside sourcePath, not subfolders, creating targetPath
        /// first; a missing source still returns true with nothing copied.
        /// </summary>
        public bool CopyFolder(string sourcePath, string targetPath, bool overwrite)
        {
            try
            {
                if (!System.IO.Directory.Exists(targetPath))
                {
                    System.IO.Directory.CreateDirectory(targetPath);
                }

                string sFile = "";
                string targetFile = "";



                //Copy all the files
                if (System.IO.Directory.Exists(sourcePath))
                {
                    foreach (string file in System.IO.Directory.GetFiles(sourcePath))
                    {
                        sFile = System.IO.Path.GetFileName(file);
                        targetFile = System.IO.Path.Combine(targetPath, sFile);
                        // With overwrite false an existing target file throws, which turns into a
                        // false result; files copied before the failure stay in place.
                        System.IO.File.Copy(file, targetFile, overwrite);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Decodes only these ten uppercase escapes; lowercase forms such as "%2f" are left as is.
        /// Since "%25" is decoded first, "%252F" becomes "%2F" and then "/".
        /// </summary>
        public string UnEscapeString(string s)
        {
            s = s.Replace("%25", "%");
            s = s.Replace("%2F", "/");
            s = s.Replace("%3F", "?");
            s = s.Replace("%23", "#");
            s = s.Replace("%3D", "=");
            s = s.Replace("%26", "&");
            s = s.Replace("%3A", ":");
            s = s.Replace("%3B", ";");
            s = s.Replace("%20", " ");
            s = s.Replace("%2B", "+");
            return s;
        }


        //Encrypt/Decrypt Routines...
        public byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            // Rijndael with its default 128-bit block and PKCS7 padding: 20 bytes of input give 32
            // bytes of output. Closing the CryptoStream writes the final padded block, so it must
            // happen before ms.ToArray.
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }
        /// <summary>
        /// Encodes the text as UTF-16, derives a 32-byte key and then a 16-byte IV from one
        /// PasswordDeriveBytes sequence, and returns Base64; "abc" gives 6 bytes, one 16-byte block
        /// and 24 Base64 characters.
        /// </summary>
        public string Encrypt(string clearText, string Password)
        {
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, ENCRYPTION_SALT);
            // The key and IV come from successive GetBytes calls on one instance, so the
            // 32-then-16 order must match in Decrypt or the derived values differ.
            return Convert.ToBase64String(Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16)));
        }
        public byte[] Encrypt(byte[] clearData, string Password)
        {
            // Same derivation as the string overload, returning raw cipher bytes without Base64.
            var pdb = new PasswordDeriveBytes(Password, ENCRYPTION_SALT);
            return Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16));
        }
        public byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            // Mirror of the byte Encrypt; the padding check happens on Close, so a wrong key or IV
            // usually surfaces there as a CryptographicException.
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }
        /// <summary>
        /// Expects Base64 produced by Encrypt(string, string); invalid Base64 throws
        /// FormatException, and the plaintext is decoded as UTF-16 to match the encoding side.
        /// </summary>
        public string Decrypt(string cipherText, string Password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, ENCRYPTION_SALT);
            byte[] decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return System.Text.Encoding.Unicode.GetString(decryptedData);
        }
        public byte[] Decrypt(byte[] cipherData, string Password)
        {
            // Derives the key and IV in the same order as Encrypt(byte[], string), so only output
            // from that overload with the same password decrypts correctly.
            var pdb = new PasswordDeriveBytes(Password, ENCRYPTION_SALT);
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }
    }
}
