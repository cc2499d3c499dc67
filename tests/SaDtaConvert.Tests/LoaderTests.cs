using System;
using System.IO;
using saDtaConvert2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SaDtaConvert.Tests
{
    /// <summary>The LV loader, as 002, 007 and 031 use it: load, convert to GAEB 2000, read back.</summary>
    public class LoaderTests : IDisposable
    {
        readonly string m_Temp = Path.Combine(Path.GetTempPath(), "sadta_" + Guid.NewGuid().ToString("N"));

        public LoaderTests()
        {
            Directory.CreateDirectory(m_Temp);
            ResetSettings();
        }

        public void Dispose()
        {
            ResetSettings();
            Directory.Delete(m_Temp, true);
        }

        static void ResetSettings()
        {
            IsaGaebSettings settings = new saGaebTransferSettings();
            settings.SetTransferImages2Gaeb2k(false);
            settings.SetEnableOenormRemarksWithOZ(false);
            settings.SetIgnoreCtlgInfos(false);
        }

        internal static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        static IsaLVReader Load(string name)
        {
            saLVLoader loader = new saLVLoader();
            Assert.True(loader.LoadFile(Data(name)), loader.GetMessages());
            return loader.GetLVReader();
        }

        static IsaGaeb2kStructure FirstPosition(IsaGaeb2kStructure gaeb)
        {
            return gaeb.GetElementByName("Position", true);
        }

        [Theory]
        [InlineData("lv.x86", LVType.GAEB, 86, "010010", 12.5)]
        [InlineData("lv.p83", LVType.LVGaeb83, 83, "010010", 0)]
        [InlineData("lv.d83", LVType.LVGaeb90, 83, "010010", 0)]
        [InlineData("lv.oen", LVType.OENORM, 83, "0101001", 0)]
        [InlineData("lv.onlv", LVType.ONLV, 83, "0101001", 0)]
        public void EachFormatLoadsIntoGaeb2000(string file, LVType type, int dp, string oz, double ep)
        {
            IsaLVReader reader = Load(file);
            Assert.Equal(type, reader.GetOrgType());
            Assert.Equal(dp, reader.GetOrgDP());
            IsaGaeb2kStructure gaeb = reader.KonvertToGaeb2k().GetGAEB();
            IsaGaeb2kStructure lv = gaeb.GetElementByName("Vergabe", false).GetElementByName("LV", false);
            Assert.NotNull(lv.GetElementByName("LVInfo", false).GetElementByName("LVGlied", false));
            IsaGaeb2kStructure pos = FirstPosition(gaeb);
            Assert.Equal(oz, pos.GetValue("OZ").Replace(" ", ""));
            Assert.Equal(120.0, pos.GetValueD("Menge"));
            Assert.Equal("m3", pos.GetValue("ME"));
            Assert.Equal(ep, pos.GetValueD("EP"));
            IsaGaeb2kStructure text = (IsaGaeb2kStructure)pos.GetItemByName("Beschreibung");
            Assert.Equal("Aushub Baugrube", text.GetValue("Kurztext"));
            Assert.StartsWith("Boden lösen, laden und abfahren.", text.GetValue("Langtext"));
        }

        [Fact]
        public void GaebXmlGivesTheNames002Reads()
        {
            IsaGaeb2kStructure award = Load("lv.x86").KonvertToGaeb2k().GetGAEB().GetElementByName("Vergabe", false);
            IsaGaeb2kStructure an = award.GetElementByName("AN", false);
            IsaGaeb2kStructure bank = an.GetElementByName("Adresse", false).GetElementByName("Bank", false);
            Assert.Equal("Sparkasse", bank.GetValue("Bez"));
            Assert.Equal("DE02120300000000202051", bank.GetValue("_GaebXml_IBAN"));
            Assert.Equal("12/345/67890", an.GetValue("_GaebXml_TaxNo"));
            Assert.Equal("Weg 2", an.GetElementByName("Adresse", false).GetValue("Strasse"));
            Assert.Equal("991-12345-67", award.GetElementByName("AG", false).GetValue("_GaebXml_LeitwegID"));
            IsaGaeb2kStructure mwst = award.GetElementByName("_telvovia_MWStKennzeichenListe", false);
            Assert.Equal("01", mwst.GetValue("_telvovia_StandardBuchGrp"));
            Assert.Equal(19.0, mwst.GetFirstChild().GetValueD("_telvovia_Satz"));
            IsaGaeb2kStructure bereich = award.GetElementByName("LVBereich", true);
            Assert.Equal("Erdarbeiten", bereich.GetValue("Bez"));
        }

        [Fact]
        public void TransferSettingsDecideImagesAndCatalogues()
        {
            IsaGaebSettings settings = new saGaebTransferSettings();
            IsaLVReader reader = Load("lv.x86");
            IsaGaeb2kStructure pos = FirstPosition(reader.KonvertToGaeb2k().GetGAEB());
            Assert.Null(pos.GetElementByName("Bild", false));
            Assert.NotNull(pos.GetElementByName("_GaebXml_CtlgAssign", false));

            settings.SetTransferImages2Gaeb2k(true);
            settings.SetIgnoreCtlgInfos(true);
            pos = FirstPosition(reader.KonvertToGaeb2k().GetGAEB());
            Assert.Equal("skizze.png", pos.GetElementByName("Bild", false).GetValue("Name"));
            Assert.Null(pos.GetElementByName("_GaebXml_CtlgAssign", false));
        }

        [Fact]
        public void OenormRemarksGetTheirOZWhenSetSo()
        {
            IsaLVReader reader = Load("lv.oen");
            Assert.Equal("", reader.KonvertToGaeb2k().GetGAEB().GetElementByName("Hinweis", true).GetValue("OZ"));
            new saGaebTransferSettings().SetEnableOenormRemarksWithOZ(true);
            Assert.Equal("0101", reader.KonvertToGaeb2k().GetGAEB().GetElementByName("Hinweis", true).GetValue("OZ"));
        }

        [Fact]
        public void Gaeb2000SaveReadsBack()
        {
            string file = Path.Combine(m_Temp, "out.p86");
            Assert.True(Load("lv.x86").KonvertToGaeb2k().SaveToFile(file));
            IsaLVReader back = Load2(file);
            Assert.Equal(LVType.LVGaeb86, back.GetOrgType());
            IsaGaeb2kStructure pos = FirstPosition(back.KonvertToGaeb2k().GetGAEB());
            Assert.Equal(12.5, pos.GetValueD("EP"));
            Assert.Equal("Boden lösen, laden und abfahren.\r\nBodenklasse 3-5.",
                         ((IsaGaeb2kStructure)pos.GetItemByName("Beschreibung")).GetValue("Langtext"));
        }

        static IsaLVReader Load2(string path)
        {
            saLVLoader loader = new saLVLoader();
            Assert.True(loader.LoadFile(path), loader.GetMessages());
            return loader.GetLVReader();
        }

        [Fact]
        public void NewTreeBuiltByHandSavesAndLoads()
        {
            string file = Path.Combine(m_Temp, "hand.p81");
            IsaGaeb2kHandler handler = new saLVLoader().CreateNewGaeb2k();
            IsaGaeb2kStructure award = handler.GetGAEB().AddNewStructure("Vergabe");
            award.AddNewAttribute("DP", "81");
            award.AddNewStructure("LV").AddNewStructure("LVBereich").AddNewAttribute("Bez", "Titel");
            Assert.True(handler.SaveToFile(file));
            IsaLVReader back = Load2(file);
            Assert.Equal(LVType.LVGaeb81, back.GetOrgType());
            IsaGaeb2kStructure root = back.KonvertToGaeb2k().GetGAEB();
            Assert.Equal("GAEB", root.GetName());
            Assert.Equal("Titel", root.GetElementByName("LVBereich", true).GetValue("Bez"));
        }

        [Fact]
        public void PricesFromSecondLVAndOffer()
        {
            IsaLVReader reader = Load("lv.onlv");
            IsaGaeb2kStructure prices = Load("prices.p84").KonvertToGaeb2k().GetGAEB();
            Assert.True(reader.AddPricesFromGaeb2k(prices));
            Assert.Contains("1 Positionen verpreist, 1 ohne Preis", reader.GetMessages());
            Assert.Equal(84, reader.GetRecommendedDP());
            IsaGaeb2kStructure pos = FirstPosition(reader.KonvertToGaeb2k().GetGAEB());
            Assert.Equal(1500.0, pos.GetValueD("GB"));

            string offer = Path.Combine(m_Temp, "offer.onlv");
            Assert.True(reader.SaveDocumentAsOffer(offer));
            IsaLVReader back = Load2(offer);
            Assert.Equal(LVType.ONLV, back.GetOrgType());
            Assert.Equal(12.5, FirstPosition(back.KonvertToGaeb2k().GetGAEB()).GetValueD("EP"));
        }

        [Fact]
        public void PricesWithNoMatchingOZFail()
        {
            IsaLVReader reader = Load("lv.oen");
            Assert.False(reader.AddPricesFromGaeb2k(Load("lv.x86").KonvertToGaeb2k().GetGAEB()));
            Assert.Contains("0 Positionen verpreist", reader.GetMessages());
        }

        [Fact]
        public void OfferOnlyForOenorm()
        {
            Assert.False(Load("lv.x86").SaveDocumentAsOffer(Path.Combine(m_Temp, "x.onlv")));
            Assert.False(File.Exists(Path.Combine(m_Temp, "x.onlv")));
        }

        [Fact]
        public void UnknownFormatGivesMessageAndFalse()
        {
            saLVLoader loader = new saLVLoader();
            Assert.False(loader.LoadFile(Data("unknown.txt")));
            Assert.Contains("unbekannt", loader.GetMessages());
            Assert.Null(loader.GetLVReader());
            Assert.False(loader.LoadFile(Data("missing.x83")));
            Assert.Contains("nicht gefunden", loader.GetMessages());
        }

        [Fact]
        public void BrokenGaeb2000NestingIsRefused()
        {
            string file = Path.Combine(m_Temp, "broken.p83");
            File.WriteAllText(file, "#begin[GAEB]\r\n#begin[Vergabe]\r\n#end[GAEB]\r\n");
            saLVLoader loader = new saLVLoader();
            Assert.False(loader.LoadFile(file));
            Assert.Contains("#end[GAEB]", loader.GetMessages());
        }
    }
}
