using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using saDtaConvert2;
using saDtaKonvertGUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SaDtaKonvertGUI.Tests
{
    /// <summary>The jobs of the LV conversion program, through MDIFrame and its children.</summary>
    public class FrameTests : IDisposable
    {
        readonly string m_Temp = Path.Combine(Path.GetTempPath(), "sadtagui_" + Guid.NewGuid().ToString("N"));
        readonly MDIFrame m_Frame = new MDIFrame();

        public FrameTests()
        {
            Directory.CreateDirectory(m_Temp);
            // Mono's file dialog remembers its last folder here and stalls when that folder is gone.
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "mwf_config"));
            new saGaebTransferSettings().SetTransferImages2Gaeb2k(false);
            m_Frame.Show();
        }

        public void Dispose()
        {
            m_Frame.Close();
            m_Frame.Dispose();
            new saGaebTransferSettings().SetTransferImages2Gaeb2k(false);
            Directory.Delete(m_Temp, true);
        }

        static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        static ToolStripMenuItem Menu(MenuStrip menu, string top, string item)
        {
            ToolStripMenuItem t = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == top);
            return t.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == item);
        }

        [Fact]
        public void OpenShowsTypeMD5AndWarnings()
        {
            using (Dialogs dialogs = new Dialogs(Data("lv.d83")))
                Menu(m_Frame.MainMenuStrip, "Datei", "Öffnen...").PerformClick();
            MDIChild child = m_Frame.CurrentMDIChild;
            Assert.IsType<MDIChildLVOther>(child);
            string text = Find<TextBox>(child, "textBox_Messages").Text;
            Assert.Contains("Ursprungsformat ist LVGaeb90", text);
            Assert.Contains("konvertierbar in GAEB-2000 P83", text);
            Assert.Contains("Prüfsumme ist " + StaTools.StaFileHelper.File2MD5(Data("lv.d83")), text);
            Assert.Matches("Prüfsumme ist [0-9A-F]{32}", text);
            Assert.Equal(1, m_Frame.TabCtrl.TabCount);

            // A second LV: the ÖNORM window, and the tab row shows from two children on.
            MDIChild onlv = m_Frame.OpenLV(Data("lv.oen"));
            Assert.IsType<MDIChildOnlv>(onlv);
            Assert.Equal(2, m_Frame.TabCtrl.TabCount);
            Assert.True(m_Frame.GetTopPanel().Visible);
        }

        [Fact]
        public void UnknownFormatOpensTheLoadersMessage()
        {
            MDIChild child = m_Frame.OpenLV(Data("unknown.txt"));
            Assert.IsType<MDIChildMessages>(child);
            string text = Find<TextBox>(child, "textMessages").Text;
            Assert.Contains("Kein LV geladen.", text);
            Assert.Contains("ist unbekannt", text);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ConvertToGaeb2000WithAndWithoutImages(bool images)
        {
            MDIChild child = m_Frame.OpenLV(Data("lv.x86"));
            Find<CheckBox>(child, "checkBox_Images").Checked = images;
            string target = Path.Combine(m_Temp, "lv.p86");
            using (Dialogs dialogs = new Dialogs(target))
            {
                Menu(m_Frame.MainMenuStrip, "Datei", "Speichern unter...").PerformClick();
                Assert.Contains("Die GAEB Datei wurde erstellt.", dialogs.Messages);
            }
            string gaeb = File.ReadAllText(target, System.Text.Encoding.GetEncoding(1252));
            Assert.Contains("[OZ]010010[end]", gaeb);
            Assert.Equal(images, gaeb.Contains("#begin[Bild]"));
            Assert.Equal(target, child.Text);
        }

        [Fact]
        public void PriceOnlvThenSaveAsOfferAndAsGaeb()
        {
            MDIChild child = m_Frame.OpenLV(Data("lv.onlv"));
            Assert.True(child.VerpreisenEnabled);
            using (Dialogs dialogs = new Dialogs(Data("prices.p84")))
                Menu(m_Frame.MainMenuStrip, "Funktionen", "Verpreisen").PerformClick();
            Assert.Contains("1 Positionen verpreist, 1 ohne Preis", Find<TextBox>(child, "textBox_Messages").Text);
            Assert.False(child.VerpreisenEnabled);

            string offer = Path.Combine(m_Temp, "lv-verpreist.onlv");
            using (Dialogs dialogs = new Dialogs(offer))
            {
                Assert.True(child.OnCmdSaveAs());
                Assert.Contains("Die verpreisete Önorm-Datei wurde erstellt.", dialogs.Messages);
            }
            Assert.Contains("<ep>12.50</ep>", File.ReadAllText(offer));

            string gaeb = Path.Combine(m_Temp, "lv-verpreist.p84");
            using (Dialogs dialogs = new Dialogs(gaeb))
                Assert.True(child.OnCmdSaveAs());
            string text = File.ReadAllText(gaeb, System.Text.Encoding.GetEncoding(1252));
            Assert.Contains("[DP]84[end]", text);
            Assert.Contains("[GB]1500.00[end]", text);
        }

        [Fact]
        public void PricingFromAnUnknownFileOpensAMessageWindow()
        {
            MDIChild child = m_Frame.OpenLV(Data("lv.oen"));
            using (Dialogs dialogs = new Dialogs(Data("unknown.txt")))
                Assert.False(child.OnCmdVerpreisen());
            Assert.True(child.VerpreisenEnabled);
            Assert.IsType<MDIChildMessages>(m_Frame.CurrentMDIChild);
        }

        [Fact]
        public void EinfangenDocksAFloatingChildAgain()
        {
            MDIChild child = m_Frame.OpenLV(Data("lv.p83"));
            Menu(m_Frame.MainMenuStrip, "Fenster", "Lösen").PerformClick();
            Assert.True(child.IsFreeForm);
            Assert.Equal(0, m_Frame.TabCtrl.TabCount);
            Assert.NotNull(child.MainMenuStrip);

            Menu(child.MainMenuStrip, "Fenster", "Einfangen").PerformClick();
            Assert.False(child.IsFreeForm);
            Assert.Same(m_Frame, child.MdiParent);
            Assert.Equal(1, m_Frame.TabCtrl.TabCount);
            Assert.Null(child.MainMenuStrip);
        }
    }
}
