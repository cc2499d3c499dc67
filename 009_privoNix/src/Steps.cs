using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace privoNix
{
    // One page of the wizard: what MainForm.UpdateControls shows and what its buttons do.
    internal abstract class SetupStep
    {
        public string Title = "";
        public string Messages = "";
        public bool buttonNextEnabled = true;
        public bool buttonPrevEnabled = false;
        public bool buttonChangeEnabled = false;
        public string buttonChangeText = "Ändern";
        public string buttonNextText = "Weiter";

        public virtual void handleButtonNext() { }
        public virtual void handleButtonPrev() { }
        public virtual void handleButtonChange() { }
        protected virtual void Enter() { }

        protected static void GoTo(SetupStep step)
        {
            Settings.CurrentStep = step;
            step.Enter();
            Settings.mainForm.UpdateControls();
        }
    }

    internal class Step001_Welcome : SetupStep
    {
        public Step001_Welcome()
        {
            Title = "Willkommen";
            Messages = Settings.SourceType == Settings_SourceType.file
                ? "Das Setup " + Settings.Command + " wird installiert."
                : "Das Setup wird von " + Settings.Url + " geladen und installiert.";
        }

        public override void handleButtonNext()
        {
            if (Settings.SourceType == Settings_SourceType.file)
            {
                GoTo(new Step003_Install(Settings.Command, "", null));
            }
            else
            {
                GoTo(new Step002_Download());
            }
        }
    }

    // Loads the option file setup.ini ([Setup] File, Args, Reg) and the files it names from the download server.
    internal class Step002_Download : SetupStep
    {
        private string m_File;
        private string m_Args;
        private string m_Reg;

        public Step002_Download()
        {
            Title = "Download";
            buttonPrevEnabled = true;
            buttonChangeText = "Wiederholen";
        }

        protected override void Enter()
        {
            string bsDir = Settings.DownloadFolder();
            Messages = "";
            string bsIni = Path.Combine(bsDir, "setup.ini");
            bool bOk = Download("setup.ini", bsIni);
            if (bOk)
            {
                string[] section = OptionFileReader.ReadSectionFromText(File.ReadAllText(bsIni), "Setup");
                m_File = OptionFileReader.ReadValueFromSection(section, "File");
                m_Args = OptionFileReader.ReadValueFromSection(section, "Args");
                m_Reg = OptionFileReader.ReadValueFromSection(section, "Reg");
                bOk = m_File.Length > 0 && Download(m_File, Path.Combine(bsDir, m_File));
                if (bOk && m_Reg.Length > 0)
                {
                    bOk = Download(m_Reg, Path.Combine(bsDir, m_Reg));
                }
            }
            buttonNextEnabled = bOk;
            buttonChangeEnabled = !bOk;
            if (bOk)
            {
                m_File = Path.Combine(bsDir, m_File);
                m_Reg = m_Reg.Length > 0 ? Path.Combine(bsDir, m_Reg) : null;
                Messages += "Der Download ist abgeschlossen.";
            }
        }

        private bool Download(string bsName, string bsDstFileName)
        {
            DownloadHelper helper = new DownloadHelper();
            helper.callAsyncRequest(Settings.Url + bsName, "GET", null, null, bsDstFileName);
            while (helper.getAsyncRunning())
            {
                Settings.mainForm.MsgYield(true, 20);
            }
            if (!helper.getSuccess())
            {
                Messages += "Der Download von " + bsName + " ist fehlgeschlagen: " + helper.getErrorMessage() + "\r\n";
                return false;
            }
            Messages += bsName + " geladen.\r\n";
            return true;
        }

        public override void handleButtonNext()
        {
            GoTo(new Step003_Install(m_File, m_Args, m_Reg));
        }

        public override void handleButtonPrev()
        {
            GoTo(new Step001_Welcome());
        }

        public override void handleButtonChange()
        {
            GoTo(this);
        }
    }

    internal class Step003_Install : SetupStep
    {
        private readonly string m_File;
        private readonly string m_Args;
        private readonly string m_Reg;

        public Step003_Install(string bsFile, string bsArgs, string bsReg)
        {
            m_File = bsFile;
            m_Args = bsArgs;
            m_Reg = bsReg;
            Title = "Installation";
            Messages = "Das Setup " + Path.GetFileName(bsFile) + " wird gestartet.";
            buttonPrevEnabled = true;
            buttonNextText = "Installieren";
        }

        public override void handleButtonNext()
        {
            if (Settings.mainForm.Execute(m_File, m_Args, Path.GetDirectoryName(m_File), true, false))
            {
                GoTo(new Step004_Register(m_Reg));
            }
        }

        public override void handleButtonPrev()
        {
            GoTo(new Step001_Welcome());
        }
    }

    internal class Step004_Register : SetupStep
    {
        private readonly string m_Reg;

        public Step004_Register(string bsReg)
        {
            m_Reg = bsReg;
            Title = "Registrierung";
            buttonNextText = "Fertig";
        }

        protected override void Enter()
        {
            if (m_Reg != null)
            {
                new RegImporter().Import(m_Reg);
                Messages = "Die Installation ist abgeschlossen und registriert.";
            }
            else
            {
                Messages = "Die Installation ist abgeschlossen.";
            }
        }

        public override void handleButtonNext()
        {
            Settings.mainForm.Close();
        }
    }

    // Lists the products in the uninstall entries (or the command given) and runs their UninstallString.
    internal class Step011_Unsetup : SetupStep
    {
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        private readonly List<InstalledProduct> m_Products = new List<InstalledProduct>();

        public Step011_Unsetup()
        {
            Title = "Deinstallation";
            buttonNextText = "Deinstallieren";
            if (!String.IsNullOrEmpty(Settings.Command))
            {
                m_Products.Add(new InstalledProduct { DisplayName = Settings.Command, UninstallString = Settings.Command, RemoveIt = true });
            }
            else
            {
                ReadProducts(Registry.CurrentUser);
                ReadProducts(Registry.LocalMachine);
            }
            foreach (var product in m_Products)
            {
                Messages += product.DisplayName + " " + product.DisplayVersion + "\r\n";
            }
            buttonNextEnabled = m_Products.Count > 0;
            if (m_Products.Count == 0)
            {
                Messages = "Es ist kein Produkt installiert.";
            }
        }

        private void ReadProducts(RegistryKey root)
        {
            using (RegistryKey key = root.OpenSubKey(UninstallKey))
            {
                if (key == null)
                {
                    return;
                }
                foreach (string bsName in key.GetSubKeyNames())
                {
                    using (RegistryKey sub = key.OpenSubKey(bsName))
                    {
                        var product = new InstalledProduct
                        {
                            ProductName = bsName,
                            DisplayName = (string)sub.GetValue("DisplayName", bsName),
                            DisplayVersion = (string)sub.GetValue("DisplayVersion", ""),
                            Publisher = (string)sub.GetValue("Publisher", ""),
                            UninstallString = (string)sub.GetValue("UninstallString", ""),
                            InstallLocation = (string)sub.GetValue("InstallLocation", ""),
                            RemoveIt = true
                        };
                        if (product.UninstallString.Length > 0)
                        {
                            m_Products.Add(product);
                        }
                    }
                }
            }
        }

        public override void handleButtonNext()
        {
            MainForm form = Settings.mainForm;
            string bsDone = "";
            foreach (var product in m_Products)
            {
                if (product.RemoveIt && form.Execute(form.GetProgFromCommandLine(product.UninstallString),
                    form.GetArgsFromCommandLine(product.UninstallString), product.InstallLocation, true, false))
                {
                    bsDone += product.DisplayName + " wurde entfernt.\r\n";
                }
            }
            GoTo(new Step012_Finished(bsDone));
        }
    }

    internal class Step012_Finished : SetupStep
    {
        public Step012_Finished(string bsMessages)
        {
            Title = "Deinstallation abgeschlossen";
            Messages = bsMessages;
            buttonNextText = "Fertig";
        }

        public override void handleButtonNext()
        {
            Settings.mainForm.Close();
        }
    }
}
