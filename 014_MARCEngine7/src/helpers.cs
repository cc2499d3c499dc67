using System;
using System.Collections.Generic;
using System.IO;

namespace MARCEngine7
{
    /// <summary>
    /// The temp files MARC21 makes: named in pTempPath (or the system temp folder) and deleted
    /// together by DeleteTempFiles.
    /// </summary>
    internal static class helpers
    {
        internal static string pTempPath = "";
        private static readonly List<string> tempFiles = new List<string>();

        internal static string GenerateTempFile(string ext)
        {
            string dir = !string.IsNullOrEmpty(pTempPath) && Directory.Exists(pTempPath) ? pTempPath : Path.GetTempPath();
            string file = Path.Combine(dir, Guid.NewGuid().ToString("N") + ext);
            lock (tempFiles)
            {
                tempFiles.Add(file);
            }
            return file;
        }

        internal static void DeleteTempFiles()
        {
            lock (tempFiles)
            {
                foreach (string file in tempFiles)
                {
                    try { File.Delete(file); } catch { }
                }
                tempFiles.Clear();
            }
        }
    }
}
