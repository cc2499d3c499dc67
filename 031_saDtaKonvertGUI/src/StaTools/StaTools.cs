using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace StaTools
{
    /// <summary>Version text of the running program.</summary>
    public static class StaVersionInfo
    {
        public static string GetVersionString()
        {
            Assembly asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return "Version " + asm.GetName().Version.ToString();
        }
    }

    public static class StaFileHelper
    {
        /// <summary>
        /// The MD5 of a file as hex digits, "" when it can't be read (as lanlaNix's
        /// CReportLoader.getMD5FromFile computes it).
        /// </summary>
        public static string File2MD5(string bsFileName)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                using (FileStream stream = File.OpenRead(bsFileName))
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
