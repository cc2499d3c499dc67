using System;
using System.IO;

namespace privoNix
{
    internal enum KnownFolder
    {
        Contacts,
        Downloads,
        Favorites,
        Links,
        SavedGames,
        SavedSearches
    }

    internal enum Settings_SourceType
    {
        download,
        file,
        unsetup
    }

    // The wizard's state: where the setup comes from, the main window and the step it shows.
    internal static class Settings
    {
        public static MainForm mainForm;
        public static SetupStep CurrentStep;
        public static Settings_SourceType SourceType;
        public static string Command;
        public static string Url;

        public static bool Initialize(bool bUninstall, string bsCmd, string bsUrl)
        {
            string bsConfigured = Properties.Settings.Default.DownloadUrl;
            Url = String.IsNullOrEmpty(bsConfigured) ? bsUrl : bsConfigured;
            Command = bsCmd;
            if (bUninstall)
            {
                SourceType = Settings_SourceType.unsetup;
            }
            else
            {
                SourceType = !String.IsNullOrEmpty(bsCmd) && File.Exists(bsCmd) ? Settings_SourceType.file : Settings_SourceType.download;
            }
            return true;
        }

        // The folder the setup files are downloaded to: the user's Downloads folder, where the shell has one.
        public static string DownloadFolder()
        {
            string bsDir;
            try
            {
                bsDir = KnownFolders.GetPath(KnownFolder.Downloads);
            }
            catch (Exception)
            {
                bsDir = Path.GetTempPath();
            }
            bsDir = Path.Combine(bsDir, "privoNix");
            Directory.CreateDirectory(bsDir);
            return bsDir;
        }
    }
}
