/*
 * Path, settings and file-probe helpers built around a per-user config.xml, plus a factory that
 * builds a configured MARC engine. UserDataPath anchors most locations: XMLPath, ConfigDataPath
 * and TaskDataPath are built from it, and GetSettings reads config.xml under the appsettings root
 * each time it is called. File and directory probes run on a task with a timeout, so a slow
 * network share does not block the caller. CreateMARCEngine combines the static fields with
 * several settings read from config.xml.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace cmarcedit
{
    static class helpers
    {
        /// <summary>
        /// Copied into each engine by CreateMARCEngine, so a change affects only engines created
        /// afterwards.
        /// </summary>
        internal static bool IsMARC21Format = false;
        internal static bool g880SpecialRules = false;
        /// <summary>
        /// Starts as FormD (decomposed) and is passed to every engine CreateMARCEngine builds.
        /// </summary>
        internal static System.Text.NormalizationForm UTFNormalization = System.Text.NormalizationForm.FormD;

        internal static bool IsReady(string sPath)
        {
            try
            {
                string timeout = "";
                // The timeout setting is read with "300" as its default; non-numeric values are
                // reset to "300".
                GetSettings(XMLPath(), "settings", "network_folder_timeout", "300", ref timeout);
                if (IsNumeric(timeout, "") == false)
                {
                    timeout = "300";
                }

                // The wait limit passed here is in milliseconds, because Task.Wait(int) counts
                // milliseconds.
                return VerifyDirectoryExists(new Uri(sPath), 300);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false for null or empty input. Each character must pass char.IsNumber or appear
        /// in allowed. For example, IsNumeric("1.5", ".") is true and IsNumeric("1.5") is false. An
        /// allowed string of only spaces counts as empty.
        /// </summary>
        internal static bool IsNumeric(string s, string allowed = "")
        {
            if (string.IsNullOrEmpty(s))
                return false;

            for (int i = 0; i < s.Length; i++)
            {
                // char.IsNumber accepts any Unicode numeric character, not only ASCII 0-9.
                if (!char.IsNumber(s[i]))
                {

                    if (allowed.Trim().Length > 0)
                    {
                        if (allowed.IndexOf(s[i]) == -1)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal static bool IsNetworkDrive(string sPath)
        {
            try
            {
                // Any path whose root DriveInfo rejects throws here, and the method then reports
                // it as not a network drive.
                DriveInfo di = new DriveInfo(Path.GetPathRoot(sPath));
                if (di.DriveType == DriveType.Network)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        internal static bool VerifyFileExists(Uri uri, int timeout)
        {
            var task = new Task<bool>(() => new FileInfo(uri.LocalPath).Exists);
            task.Start();
            // The && short-circuits, so Result is read only after the task has finished. On
            // timeout the method returns false, and the probe keeps running in the background.
            return task.Wait(timeout) && task.Result;
        }

        internal static bool VerifyDirectoryExists(Uri uri, int timeout)
        {
            var task = new Task<bool>(() => new DirectoryInfo(uri.LocalPath).Exists);
            task.Start();
            return task.Wait(timeout) && task.Result;
        }

        internal static string XMLPath()
        {
            return UserDataPath() + "configs" + Path.DirectorySeparatorChar.ToString() + "config.xml";
        }

        /// <summary>
        /// Resolves the macros folder in order: the configured task_folder, then the local
        /// ".network" fallback, then the local macros folder. Passing bforce_local skips the
        /// configured folder.
        /// </summary>
        internal static string TaskDataPath(bool bforce_local = false)
        {
            string sPath = "";

            if (bforce_local == true)
            {
                return UserDataPath() + "macros" + Path.DirectorySeparatorChar.ToString();
            }

            GetSettings(XMLPath(), "network", "task_folder",
                UserDataPath() + "macros" + Path.DirectorySeparatorChar.ToString(), ref sPath);

            if (IsNetworkDrive(sPath) == true)
            {
                string fault_path = UserDataPath() + "macros" + Path.DirectorySeparatorChar.ToString()
                    + ".network" + Path.DirectorySeparatorChar.ToString();

                // An unreachable share returns the .network fallback without checking that this
                // folder exists.
                if (IsReady(sPath) == false)
                {
                    return fault_path;
                }
                else
                {
                    if (Directory.Exists(sPath) == true)
                    {
                        return sPath;
                    }
                    else
                    {
                        // The share answered but the folder is missing, so the .network fallback
                        // is used if present, or else the plain local macros folder.
                        if (Directory.Exists(fault_path) == true)
                        {
                            return fault_path;
                        }
                        else
                        {
                            return UserDataPath() + "macros" + Path.DirectorySeparatorChar.ToString();
                        }
                    }
                }
            }
            else
            {
                if (Directory.Exists(sPath) == true)
                {
                    return sPath;
                }
                else
                {
                    return UserDataPath() + "macros" + Path.DirectorySeparatorChar.ToString();
                }
            }
        }

        internal static string AppPath()
        {
            string sPath = AppDomain.CurrentDomain.BaseDirectory;

            // Ensures a trailing separator, so callers can append folder names directly.
            if (sPath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
            {
                sPath = sPath + System.IO.Path.DirectorySeparatorChar.ToString();
            }

            return sPath;

        }

        internal static string XSLTPath()
        {
            return AppPath() + "xslt" + Path.DirectorySeparatorChar.ToString();
        }

        internal static string ConfigDataPath()
        {
            return UserDataPath() + "configs" + Path.DirectorySeparatorChar.ToString();
        }
        internal static string ShadowPath()
        {
            return AppPath() + "shadow" + Path.DirectorySeparatorChar.ToString();
        }

        internal static string UserDataPath()
        {
            string sPath = "";

            sPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            
            if (sPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
            {
                // The marcedit7 subfolder is appended only inside this branch, that is, when the
                // path lacks a trailing separator.
                sPath = sPath + System.IO.Path.DirectorySeparatorChar.ToString() + "marcedit7" + System.IO.Path.DirectorySeparatorChar.ToString();
            }
            if (System.IO.Directory.Exists(sPath) == false)
            {
                //Default to the shadow path...and hope for the best...
                sPath = AppPath() + "shadow" + System.IO.Path.DirectorySeparatorChar.ToString();
            }
            return sPath;

        }

        /// <summary>
        /// Reads up to 1024 characters as Windows-1252 and checks that the first five are digits,
        /// matching the record-length field that opens a MARC leader. A file shorter than five
        /// characters leaves '\0' in the buffer, which fails the check.
        /// </summary>
        internal static bool IsMARC(string sSource)
        {
            char[] b = new char[1024];


            FileStream fs;
            fs = new FileStream(sSource, FileMode.Open);
            var sr = new StreamReader(fs, System.Text.Encoding.GetEncoding(1252));

            sr.Read(b, 0, 1024);

            sr.Close();
            fs.Close();

            for (int i = 0; i < 5; i++)
            {
                if (!Char.IsNumber(b[i]))
                {
                    return false;

                }
            }
            return true;

        }

        /// <summary>
        /// Always sets sReturn, using sdefault when the file is missing, the node is absent, the
        /// XML fails to load, or the node text is empty. Returns true only when the node exists,
        /// even if it was empty. For example,
        /// &lt;appsettings&gt;&lt;settings&gt;&lt;diacritics&gt;0&lt;/diacritics&gt;&lt;/settings&gt;&lt;/appsettings&gt;
        /// with parent "settings" and node "diacritics" yields "0" and true.
        /// </summary>
        internal static bool GetSettings(string sPath, string sParent, string sNode, string sdefault, ref string sReturn)
        {
            XmlDocument x;

            x = new XmlDocument();

            sReturn = sdefault;

            if (sPath.Length == 0 || System.IO.File.Exists(sPath) == false)
            {
                sReturn = sdefault;
                return false;
            }
            try
            {
                x.Load(sPath);
                
                var res = default(XmlNode);

                // Parent and node names are pasted into the XPath unescaped, so they must be plain
                // element names.
                res = x.SelectSingleNode("/appsettings/" + sParent + "/" + sNode);

                if (res != null)
                {
                    sReturn = res.InnerText;

                    if (sReturn.Length == 0)
                    {
                        sReturn = sdefault;
                    }

                    return true;
                }
                else
                {
                    sReturn = sdefault;
                }

                return false;

            }
            catch (SystemException)
            {
                sReturn = sdefault;
                return false;
            }
        }

        /// <summary>
        /// Walks depth-first, listing a directory's own files before those in its subdirectories.
        /// Returns the matching paths joined by "|", with a trailing "|".
        /// </summary>
        internal static string ProcessDirectory(string targetDirectory, string[] extensions)
        {
            string val = "";
            string[] fileEntries = null;
            fileEntries = Directory.GetFiles(targetDirectory);
            // Process the list of files found in the directory.
            foreach (string fileName in fileEntries)
            {
                val = val + ProcessFile(fileName, extensions);
            }
            // Recurse into subdirectories of this directory.
            string[] subdirectoryEntries = null;
            subdirectoryEntries = Directory.GetDirectories(targetDirectory);
            foreach (string subdirectory in subdirectoryEntries)
            {
                val = val + ProcessDirectory(subdirectory, extensions);
            }
            return val;
        }

        internal static string ProcessFile(string path, string[] extensions)
        {
            string sReturn = "";
            foreach (string extension in extensions)
            {
                // EndsWith here is case-sensitive. A file matching several entries, such as ".mrc"
                // and "c", is listed once for each match.
                if (path.EndsWith(extension))
                {
                    sReturn = sReturn + path + "|";
                }
            }                
            return sReturn;
        }

        ///Temp Path needs settings - so we're doing this nonsense
        private static string GetTempPath()
        {
            string sPath = "";

            // Falls back to the system temp folder when TempPath is not set.
            GetSettings(XMLPath(), "settings", "TempPath", System.IO.Path.GetTempPath(), ref sPath);

            if (sPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
            {
                sPath = sPath + System.IO.Path.DirectorySeparatorChar.ToString();
            }

            return sPath;
        }

        /// <summary>
        /// Points the linked-data label services at the linked_data_host setting (scheme, host
        /// and port, e.g. http://127.0.0.1:8790) when config.xml holds one.
        /// </summary>
        internal static void SetLinkedDataHost()
        {
            string host = "";
            GetSettings(XMLPath(), "settings", "linked_data_host", "", ref host);
            if (host.Length == 0)
                return;
            var services = melinked_data.resolve_element.LabelServices;
            // Iterates over a snapshot of the keys because values are reassigned inside the loop.
            // Only each URL's path is kept, so its original scheme, host, port and query are
            // dropped. A trailing "/" on the host is trimmed so the path's leading slash is not
            // doubled.
            foreach (var k in new System.Collections.Generic.List<melinked_data.resolve_element.LinkResolverService>(services.Keys))
                services[k] = host.TrimEnd('/') + new Uri(services[k]).AbsolutePath;
        }

        /// <summary>
        /// Every call rereads config.xml for each setting, so engines reflect the current file.
        /// </summary>
        internal static mengine60.mengine60 CreateMARCEngine()
        {
            mengine60.mengine60 m = new mengine60.mengine60();
            m.UTFNormalization = UTFNormalization;
            m.IsMARC21 = IsMARC21Format;
            m.local_TempPath = GetTempPath();
            string val = "";
            GetSettings(XMLPath(),
                           "settings", "xslt_engine", "msxml", ref val);


            // Only "saxon", in any case, selects Saxon. Any other value, including an empty one,
            // selects MSXML6.
            if (val.ToLower() == "saxon")
            {
                m.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.SAXON3;
            }
            else
            {
                m.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML6;
            }

            string diacritics_flag = "";
            string defaultencoding = "";
            GetSettings(XMLPath(),
                           "settings", "diacritics", "1", ref diacritics_flag);

            GetSettings(XMLPath(),
                           "settings", "defaultencoding", "MARC8", ref defaultencoding);

            if (defaultencoding.ToLower() == "marc8/utf8")
            {
                defaultencoding = "marc8";
            }

            // Any other value is treated as a code page. A number such as "65001" is used
            // directly.
            if (defaultencoding.ToLower() != "marc8" & defaultencoding.ToLower() != "utf8")
            {
                //can we apply?
                try
                {
                    if ((IsNumeric(defaultencoding) == false))
                    {
                        // Takes the text before " (", for example "1251 (Cyrillic)" gives "1251".
                        // Without "(", the length becomes -2 and Substring throws; the empty catch
                        // then leaves UserDefined_Encoding unset.
                        defaultencoding = defaultencoding.Substring(0, defaultencoding.IndexOf("(") - 1).Trim();
                    }
                    m.UserDefined_Encoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(defaultencoding));
                }
                catch
                {
                }
            }

            string defaultag880ruleset = "1";
            GetSettings(XMLPath(),
                           "settings", "engine_fix_smart_quotes", "1", ref defaultag880ruleset);
            // Only the exact value "1" turns the option on.
            if (defaultag880ruleset == "1")
            {
                m.ReplaceSmartCharacters = true;
            }
            else
            {
                m.ReplaceSmartCharacters = false;
            }

            defaultag880ruleset = "1";
            GetSettings(XMLPath(),
                           "settings", "engine_fix_lcub_rcub", "1", ref defaultag880ruleset);
            if (defaultag880ruleset == "1")
            {
                m.CorrectIncorrectMnemonics = true;
            }
            else
            {
                m.CorrectIncorrectMnemonics = false;
            }

            return m;
        }
    }
}
