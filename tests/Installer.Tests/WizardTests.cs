using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using privoNix;
using Xunit;

namespace Installer.Tests
{
    // The wizard as Program starts it: Settings.Initialize, then MainForm, whose buttons drive the steps.
    public class WizardTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string m_Url = "http://127.0.0.1:" + new Random().Next(20000, 40000) + "/download/setup/";
        private readonly DownloadServer.FileServer m_Server;
        private MainForm m_Form;

        public WizardTests()
        {
            Directory.CreateDirectory(m_Dir);
            // A setup program that notes its arguments in ran.txt of its working folder.
            var results = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(m_Dir, "setup.exe") },
                "class P { static void Main(string[] a) { System.IO.File.AppendAllText(\"ran.txt\", string.Join(\" \", a) + \"\\n\"); } }");
            Assert.Empty(results.Errors);
            File.WriteAllText(Path.Combine(m_Dir, "setup.ini"), "[Setup]\nFile=setup.exe\nArgs=/S\nReg=example.reg\n");
            File.WriteAllText(Path.Combine(m_Dir, "example.reg"),
                "[HKEY_CURRENT_USER\\Software\\privoNixTest]\n\"Version\"=\"2.0\"\n\"Count\"=dword:0000001f\n");
            m_Server = new DownloadServer.FileServer(m_Dir, m_Url);
            m_Server.Start();
        }

        public void Dispose()
        {
            m_Server.Stop();
            m_Form?.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\privoNixTest", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\privoNixTest", false);
        }

        private void Start(bool bUninstall, string bsCmd)
        {
            Assert.True(Settings.Initialize(bUninstall, bsCmd, m_Url));
            m_Form = new MainForm();
            m_Form.Show();
        }

        private Control Find(string name) => m_Form.Controls.Find(name, true).Single();

        private void Click(string name) => ((Button)Find(name)).PerformClick();

        [Fact]
        public void InstallDownloadsRunsAndRegistersTheSetup()
        {
            Start(false, null);
            Assert.Equal("Willkommen", Find("textBoxStep").Text);
            Click("buttonNext");
            Assert.Equal("Download", Find("textBoxStep").Text);
            Assert.Contains("Der Download ist abgeschlossen.", Find("textBoxInfo").Text);
            Click("buttonPrev");
            Assert.Equal("Willkommen", Find("textBoxStep").Text);
            Click("buttonNext");
            Click("buttonNext");
            Assert.Equal("Installation", Find("textBoxStep").Text);
            Click("buttonNext");
            Assert.Equal("Registrierung", Find("textBoxStep").Text);
            string ran = Path.Combine(Settings.DownloadFolder(), "ran.txt");
            Assert.Equal("/S", File.ReadAllLines(ran).Last());
            File.Delete(ran);
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\privoNixTest"))
            {
                Assert.Equal("2.0", key.GetValue("Version"));
                Assert.Equal(31, key.GetValue("Count"));
            }
        }

        [Fact]
        public void AFailedDownloadSaysSoAndOffersARetry()
        {
            m_Server.Stop();
            Start(false, null);
            Click("buttonNext");
            Assert.Contains("Der Download von setup.ini ist fehlgeschlagen", Find("textBoxInfo").Text);
            Assert.False(Find("buttonNext").Enabled);
            Assert.True(Find("buttonChange").Enabled);
        }

        [Fact]
        public void UninstallRunsTheProductsUninstallString()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\privoNixTest"))
            {
                key.SetValue("DisplayName", "privoNix Test");
                key.SetValue("UninstallString", "\"" + Path.Combine(m_Dir, "setup.exe") + "\" /remove");
                key.SetValue("InstallLocation", m_Dir);
            }
            Start(true, null);
            Assert.Contains("privoNix Test", Find("textBoxInfo").Text);
            Click("buttonNext");
            Assert.Equal("Deinstallation abgeschlossen", Find("textBoxStep").Text);
            Assert.Equal("/remove", File.ReadAllLines(Path.Combine(m_Dir, "ran.txt")).Last());
        }

        [Fact]
        public void TempUninstallerRunsACopyInUninstallMode()
        {
            TempUninstaller.Execute(Path.Combine(m_Dir, "setup.exe"));
            string ran = Path.Combine(m_Dir, "ran.txt");
            for (int i = 0; i < 100 && !File.Exists(ran); i++) Thread.Sleep(100);
            Assert.Equal("/u", File.ReadAllLines(ran).Last());
        }
    }
}
