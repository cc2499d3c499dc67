/*
 * Finds report files on a semicolon-separated search path and turns them into IReportModule
 * instances. LoadReportFromFile chooses a route by file extension. .cs and .xbs sources are first
 * compiled by CXblComplier into a DLL in the temp folder, and every route ends in
 * LoadReportFromDll. That method creates a loader, calls Attach to index the public types
 * implementing IReportModule, and creates one by name through LoadReportModule. Attach must run
 * before LoadReportModule, because it sets both ModuleFileName and the Reports table that the
 * lookup reads.
 */
using craftsMgt;
using lanlaNix.Interfaces;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace lanlaNix
{
  public class CReportLoader
  {
        /// <summary>
        /// Path from the last Attach call, kept even when loading failed; LoadReportModule creates
        /// types from this file.
        /// </summary>
        public string ModuleFileName { get; private set; }
        /// <summary>
        /// Maps lower-cased simple type names to full type names; null until Attach loads an
        /// assembly, and null again after a failed load.
        /// </summary>
        public Dictionary<string, string> Reports { get; private set; }


        public CReportLoader()
        {
            ModuleFileName = null;
            Reports = null;
        }

        /// <summary>
        /// Loads the assembly and fills Reports with each public non-interface type that implements
        /// IReportModule; returns true only if the load worked and at least one such type was
        /// found. Two types whose simple names differ only in case map to the same key, and
        /// Dictionary.Add throws for the second.
        /// </summary>
        public bool Attach(string bsModulePath)
        {
            ModuleFileName = bsModulePath;
            Assembly assembly = null;

            try
            {
                assembly = Assembly.LoadFrom(bsModulePath);
            }
            catch
            {
                // Clearing the table on a failed load makes LoadReportModule return null instead
                // of using types from an earlier Attach.
                Reports = null;
                assembly = null;
                return false;
            }

            Reports = new Dictionary<string, string>();
            TypeFilter myfilter = new TypeFilter(MyInterfaceFilter);

            foreach (Type type in assembly.GetTypes())
            {
                if (!type.IsPublic || type.IsInterface)
                { // Nur für public Typen 
                    continue; // (ignore the other types).   
                }

                // The filter compares each implemented interface's full name with this string, so
                // the match is by name, not by type identity.
                var myinterfaces = type.FindInterfaces(myfilter, "lanlaNix.Interfaces.IReportModule");

                foreach (Type itype in myinterfaces)
                {
                    Reports.Add(type.Name.ToLowerInvariant(), type.FullName);
                }
            }
            return Reports.Count > 0;
        }

        /// <summary>
        /// Looks the name up case-insensitively, first as given and then with the suffix _xbs:
        /// "Invoice" becomes "invoice", and if that key is missing, "invoice_xbs". Any exception
        /// while creating the instance yields null.
        /// </summary>
        public IReportModule LoadReportModule(string bsName)
        {
            if (Reports != null)
            {
                bsName = bsName.ToLowerInvariant();
                if (!Reports.ContainsKey(bsName)) { bsName += "_xbs"; }
                if (Reports.ContainsKey(bsName))
                {
                    try
                    {
                        // Unwrap turns the returned handle into the object; the as-cast gives null
                        // if the object does not implement IReportModule as seen from this
                        // assembly.
                        return Activator.CreateInstanceFrom(ModuleFileName, Reports[bsName]).Unwrap() as IReportModule;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return null;
        }

        private static Boolean MyInterfaceFilter(Type typeObj, Object criteriaObj)
        {
            if (typeObj.ToString() == criteriaObj.ToString())
                return true;
            else
                return false;
        }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/0wskszed.aspx#Y1544
        /// </summary>
        public static IReportModule LoadReportFromFile(string bsReportName, string bsFileName, bool bEnableMessages)
        {
            // The extension match ignores case; any other extension, including .rpt, returns null.
            switch (Path.GetExtension(bsFileName).ToLowerInvariant())
            {
                case ".dll":
                    return LoadReportFromDll(bsReportName, bsFileName, bEnableMessages);
                case ".cs":
                    return LoadReportFromCs(bsReportName, bsFileName, bEnableMessages);
                case ".xbs":
                    return LoadReportFromXbs(bsReportName, bsFileName, bEnableMessages);
            }
            return null;
        }

        private static IReportModule LoadReportFromDll(string bsReportName, string bsFileName, bool bEnableMessages)
        {
            if (File.Exists(bsFileName))
            {
                CReportLoader rl = new CReportLoader();
                // The result of Attach is not needed here: after a failed load Reports is null and
                // LoadReportModule returns null.
                rl.Attach(bsFileName);
                IReportModule prt = rl.LoadReportModule(bsReportName);
                if (prt != null)
                {
                    return prt;
                }
            }
            return null;
        }

        private static IReportModule LoadReportFromCs(string bsReportName, string bsFileName, bool bEnableMessages)
        {
            if (File.Exists(bsFileName))
            {
                // The cached DLL name combines the version of the interface assembly with the MD5
                // of the source. A change in either gives a new name and a recompile, while an
                // unchanged source reuses the DLL already in the temp folder.
                string bsInterfaceVersion = typeof(IReportModule).Assembly.GetName().Version.ToString();
                string bsDll = Path.Combine(Path.GetTempPath(), "xbs_" + bsInterfaceVersion + "_" + getMD5FromFile(bsFileName) + ".dll");
                if (!File.Exists(bsDll))
                {
                    CXblComplier xbl = new CXblComplier();
                    xbl.FileName_cs = bsFileName;
                    xbl.FileName_dll = bsDll;
                    xbl.UseTempPath = true;

                    // On a compile error nothing is loaded; the compiler's messages are shown only
                    // when bEnableMessages is set.
                    if (!xbl.Compile_CsToDll())
                    {
                        if (bEnableMessages) MessageBox.Show(xbl.ErrorMessages, "LoadReportFromCs");
                        return null;
                    }
                }
                return LoadReportFromDll(bsReportName, bsDll, bEnableMessages);
            }
            return null;
        }

        private static IReportModule LoadReportFromXbs(string bsReportName, string bsFileName, bool bEnableMessages)
        {
            if (File.Exists(bsFileName))
            {
                string bsInterfaceVersion = typeof(IReportModule).Assembly.GetName().Version.ToString();
                // Uses the same cache naming as LoadReportFromCs, so a .cs and an .xbs file with
                // identical bytes map to the same DLL name.
                string bsDll = Path.Combine(Path.GetTempPath(), "xbs_" + bsInterfaceVersion + "_" + getMD5FromFile(bsFileName) + ".dll");
                if (!File.Exists(bsDll))
                {
                    CXblComplier xbl = new CXblComplier();
                    xbl.FileName_xbs = bsFileName;
                    xbl.FileName_dll = bsDll;
                    xbl.UseTempPath = true;
                    xbl.UseResources = false;

                    if (!xbl.Compile_XbsToDll())
                    {
                        if (bEnableMessages) MessageBox.Show(xbl.ErrorMessages, "LoadReportFromXbs");
                        return null;
                    }
                }
                return LoadReportFromDll(bsReportName, bsDll, bEnableMessages);
            }
            return null;
        }

        /// <returns>Der MD5 für ein File oder leerer String im Fehlerfall.</returns>
        public static string getMD5FromFile(string bsFileName)
        {
            try
            {
                string strHashDataReturn = "";
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(bsFileName))
                    {
                        var hash = md5.ComputeHash(stream);
                        strHashDataReturn = BitConverter.ToString(hash).Replace("-", "");
                    }
                }
                return strHashDataReturn;
            }
            catch (Exception)
            {
            }
            return "";
        }


        /// <summary>
        /// Builds the search path for FindReportFile and FindResourceFile: the crystal and report
        /// folders beside the working directory, then the main module's report folder, joined with
        /// ';'. A null config gives an empty path, which FindFile replaces with the report folder
        /// beside this assembly.
        /// </summary>
        public static string CalcPathFromConfig(IcraftsMgtConfigData cfg)
        {
            if (cfg != null)
            {
                string vvdir = cfg.workDir;
                string crystal = Path.GetFullPath(Path.Combine(vvdir, "..", "crystal"));
                string report = Path.GetFullPath(Path.Combine(vvdir, "..", "report"));
                string reportGlobal = Path.Combine(craftsMgtTools.GetMainModulePath(), "report");
                return crystal + ";" + report + ";" + reportGlobal;
            }
            return "";
        }

        /// <summary>
        /// Vorgesehen für crystal, rdl, xbs, dll.
        /// </summary>
        public static string FindReportFile(string bsName, string bsPath, bool bCrystalEnabled, bool bXbsEnabled)
        {
            string extensions = ".dll;.cs";
            if (bCrystalEnabled) extensions = ".rpt;" + extensions;
            if (bXbsEnabled) extensions = extensions + ";.xbs";

            string bsReportFile = FindFile(bsName, extensions, bsPath);
            if (string.IsNullOrEmpty(bsReportFile))
            {
                string bsDefault = Path.Combine(craftsMgtTools.GetMainModulePath(), "report", "ReportLibrary.dll");
                if (File.Exists(bsDefault)) bsReportFile = bsDefault;
            }
            return bsReportFile;
        }

        /// <summary>
        /// Searches for bsName.res on the path, then under report/resources in the main module's
        /// folder; returns null if neither exists.
        /// </summary>
        public static string FindResourceFile(string bsName, string bsPath)
        {
            string bsSearchFile = FindFile(bsName, ".res", bsPath);
            if (string.IsNullOrEmpty(bsSearchFile))
            {
                string default_res = Path.Combine(craftsMgtTools.GetMainModulePath(), "report", "resources", bsName + ".res");
                if (File.Exists(default_res)) bsSearchFile = default_res;
            }
            return bsSearchFile;
        }

        /// <summary>
        /// Die erste Datei suchen.
        /// </summary>
        private static string FindFile(string bsName, string bsExtensions, string bsPath)
        {
            if (string.IsNullOrEmpty(bsPath))
            {
                bsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "report");
            }

            
            string[] paths = bsPath.Split(new char[] { ';' });
            foreach(string specificPath in paths)
            {
                string[] extensions = bsExtensions.Split(new char[] { ';' });
                foreach(string specificExtension in extensions)
                { 
                    if (specificPath.Length > 0)
                    {
                        string bsSearchFile = Path.Combine(specificPath, bsName + specificExtension);
                        if (File.Exists(bsSearchFile))
                        {
                            return bsSearchFile;
                        }
                    }
                }
            }
            return null;
        }

   }
}
