using System;
using System.Diagnostics;
using System.IO;

namespace privoNix
{
    // Runs an uninstaller from a copy in the temp folder, so that the installed folder it removes holds no running file.
    internal static class TempUninstaller
    {
        public static void Execute(string bsFileName)
        {
            string bsDir = Path.Combine(Path.GetTempPath(), "privoNix_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bsDir);
            string bsCopy = Path.Combine(bsDir, Path.GetFileName(bsFileName));
            File.Copy(bsFileName, bsCopy, true);
            ProcessStartInfo startInfo = new ProcessStartInfo(bsCopy, "/u");
            startInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(bsFileName));
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }
    }
}
