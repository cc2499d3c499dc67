using System;
using System.Collections.Generic;
using System.IO;

namespace craftsMgt
{
    public partial interface IcraftsMgtConfigData
    {
        /// <summary>
        /// The configuration's data folder; the report engine looks for reports in ..\report beside it.
        /// </summary>
        string workDir { get; }
    }

    /// <summary>
    /// A named configuration, read from the settings file "&lt;name&gt;.cfg" in the program's "config"
    /// folder (or from the file itself when the name is a path): lines "key=value" with the keys
    /// workDir and sqlConnectString. A relative workDir counts from the file's folder.
    /// </summary>
    public class craftsMgtConfigData : IcraftsMgtConfigData
    {
        public string configName { get; private set; }
        public string workDir { get; set; }
        public string sqlConnectString { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        /// <summary>
        /// True when no settings file of that name exists yet.
        /// </summary>
        public bool isNew { get; private set; }

        public void Init(string bsConfigName)
        {
            configName = bsConfigName;
            string bsFile = File.Exists(bsConfigName) ? Path.GetFullPath(bsConfigName)
                : Path.Combine(craftsMgtTools.GetMainModulePath(), "config", bsConfigName + ".cfg");
            string bsDir = Path.GetDirectoryName(bsFile);
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            isNew = !File.Exists(bsFile);
            if (!isNew)
            {
                foreach (string bsLine in File.ReadAllLines(bsFile))
                {
                    int n = bsLine.IndexOf('=');
                    if (n > 0 && !bsLine.StartsWith(";")) values[bsLine.Substring(0, n).Trim()] = bsLine.Substring(n + 1).Trim();
                }
            }
            string bsValue;
            workDir = Path.Combine(bsDir, values.TryGetValue("workDir", out bsValue) ? bsValue : "data");
            sqlConnectString = values.TryGetValue("sqlConnectString", out bsValue) ? bsValue : "";
        }
    }
}
