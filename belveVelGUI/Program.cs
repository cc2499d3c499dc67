using System;
using System.IO;
using System.Windows.Forms;
using belveVel.Interfaces;

namespace belveVelGUI
{
    /// <summary>
    /// belveVelGUI [/l licence-date] [/w working-folder] [/u] [/p alias [/s min:max]] file
    /// Without /p the file (.xps, .spl, .prt) opens in the preview window; with /p it is printed to
    /// the printer of the alias, pages min to max. /u deletes the file when done. The licence date
    /// comes only from the caller (/l), as belveVelEnv passes it; without a valid one it stops (4).
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string bsLicenseDate = null, bsAlias = null, bsFileName = null;
            bool bUnlink = false;
            int nMinPage = -1, nMaxPage = -1;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "/l": bsLicenseDate = i + 1 < args.Length ? args[++i] : null; break;
                    case "/w": if (i + 1 < args.Length) Directory.SetCurrentDirectory(args[++i]); break;
                    case "/u": bUnlink = true; break;
                    case "/p": bsAlias = i + 1 < args.Length ? args[++i] : null; break;
                    case "/s":
                        string[] range = i + 1 < args.Length ? args[++i].Split(':') : new string[0];
                        if (range.Length == 2 && int.TryParse(range[0], out nMinPage)) int.TryParse(range[1], out nMaxPage);
                        break;
                    default: bsFileName = args[i]; break;
                }
            }
            if (string.IsNullOrEmpty(bsFileName))
            {
                Console.Error.WriteLine("usage: belveVelGUI [/l yyyy-MM-dd] [/w folder] [/u] [/p alias [/s min:max]] file");
                return 1;
            }
            try
            {
                Application.EnableVisualStyles();
                var env = new belveVel.belveVelEnv();
                env.SetLicenseDate(bsLicenseDate);
                if (!belveVel.belveVelEnv.CheckLicense())
                {
                    Console.Error.WriteLine("belveVelGUI: the licence date is missing, malformed or past");
                    return 4;
                }
                if (bsAlias == null)
                {
                    // The window deletes the file itself on close when bUnlink is set.
                    env.ShowPreviewDialog(bsFileName, true, bUnlink);
                    return 0;
                }
                IbelveVel_XpsPrint xps = env.CreateXpsPrint();
                bool bResult = xps.Open(bsFileName) && xps.PrintToAlias(bsAlias, nMinPage, nMaxPage, true);
                xps.Close();
                if (bUnlink)
                {
                    File.Delete(bsFileName);
                }
                return bResult ? 0 : 2;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.GetType().Name + ": " + ex.Message);
                return 3;
            }
        }
    }
}
