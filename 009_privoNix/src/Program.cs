/*
 * Parses the command-line switches, then either runs an uninstall without showing a window or
 * initializes Settings and shows the wizard form. Switches are processed in order, so "/u /i" ends
 * up installing.
 */
using System;
using System.Windows.Forms;

namespace privoNix
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string bsUrl = "https://www.vendor.example/download/setup/";
            string bsCmd = null;
            bool bUninstall = false;
            bool bUninstallExit = false;

            for (int i=0;i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "/u":
                        bUninstall = true;
                        break;
                    case "/ux":
                        bUninstall = true;
                        bUninstallExit = true;
                        break;
                    case "/i":
                        bUninstall = false;
                        break;
                    case "/d2":
                        bsUrl = "http://build-server.example/download/setup/";
                        break;
                    default:
                        // Any argument that is not a switch becomes the command; if there are
                        // several, the last one is used.
                        bsCmd = args[i];
                        break;
                }
            }
            if (bsCmd != null)
            {
                // Removes one pair of surrounding quotes that may still be present in the
                // argument.
                if (bsCmd.Length >= 2 && bsCmd[0] == '"' && bsCmd[bsCmd.Length - 1] == '"')
                {
                    bsCmd = bsCmd.Substring(1, bsCmd.Length - 2);
                }
            }
            // /ux runs TempUninstaller on the file, if that file exists, and exits without showing
            // a window.
            if (bUninstall && bUninstallExit)
            {
                if (!String.IsNullOrEmpty(bsCmd) && System.IO.File.Exists(bsCmd))
                {
                    TempUninstaller.Execute(bsCmd);
                }
                return;
            }

            // Settings.Initialize decides whether the wizard is shown at all.
            if (Settings.Initialize(bUninstall, bsCmd, bsUrl))
            {
                Application.Run(new MainForm());
            }
        }
    }
}
