/*
 * Holds the fields that describe one installed program, plus two flags, and compares its Version
 * with another version string. CompareVersion compares character by character, so "1.2" against
 * "1.10" returns -1 because '2' is greater than '1'.
 */
using System;
using Microsoft.Win32;

namespace privoNix
{
    internal class InstalledProduct
    {
        public string ProductName;
        public string DisplayName;
        public string DisplayVersion;
        public string Version;
        public string Publisher;
        public string UninstallString;
        public string InstallLocation;
        public string InstallDate;
        public bool RemoveIt;
        public bool IsNewer;

        /// <summary>
        /// Returns 1 when this Version is smaller at the first differing character, -1 when it is
        /// larger, and 0 when the shorter string is a prefix of the other.
        /// </summary>
        public int CompareVersion(string bsVersion)
        {
            for (int i = 0; i < this.Version.Length && i < bsVersion.Length; i++)
            {
                if (this.Version[i] < bsVersion[i])
                {
                    return 1;
                }
                if (this.Version[i] > bsVersion[i])
                {
                    return -1;
                }
            }
            return 0;
        }
    }
}
