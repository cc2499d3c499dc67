using System;
using System.Linq;
using Xunit;

namespace LanlaNix.Tests
{
    /// <summary>
    /// List reports run from CReportExec.execute into the print-command stream.
    /// </summary>
    [Collection("reports")]
    public class ListReportTests
    {
        readonly ReportDatabase m_Data;
        public ListReportTests(ReportDatabase data) { m_Data = data; }

        [Fact]
        public void Rkdtel_ListsEachAddressWithPhoneInOnePage()
        {
            string[] lines = m_Data.Run("rkdtel");
            Assert.NotNull(lines);
            Assert.Equal(new[] { "INITPAGESIZE", "STARTJOB Telefonliste", "TRANSPARENT", "STARTPAGE" }, lines.Take(4));
            Assert.Equal(new[] { "ENDPAGE", "ENDJOB" }, lines.Skip(lines.Length - 2));
            string[] texts = Lines.Texts(lines);
            // Key 2 reads by name: Albers before Becker.
            int albers = Array.IndexOf(texts, "Albers Bau KG * Ring 5 * 54321 Beispielhausen");
            int becker = Array.IndexOf(texts, "Anna Becker * Hauptstr. 1 * 12345 Musterstadt");
            Assert.True(albers >= 0 && becker > albers);
            Assert.Equal("0123-4567", texts[becker + 1]);
        }

        [Fact]
        public void Rkdtel_KeepsOnlyTheNumberRange()
        {
            string[] texts = Lines.Texts(m_Data.Run("rkdtel", "KeyVon(u,15,0)=10002\nKeyBis(u,15,0)=10002"));
            Assert.Contains("10002", texts);
            Assert.DoesNotContain("10001", texts);
            Assert.DoesNotContain("70001", texts);
        }

        [Fact]
        public void Rp0411_ListsInvoicesOfThePeriodWithTheirTaxRows()
        {
            string[] lines = m_Data.Run("rp0411", "VonDatum=01.03.2026\nBisDatum=31.03.2026");
            Assert.NotNull(lines);
            string[] texts = Lines.Texts(lines);
            Assert.Contains("Rechnungsausgang vom 01.03.2026 bis 31.03.2026", texts);
            Assert.Contains("P0001/RA/R1001", texts);
            Assert.Contains("P0002/RA/R1002", texts);
            Assert.DoesNotContain("P0003/RA/R1003", texts);
            // P0002 has two rates: its totals add the G rows only (100 + 100, 19 + 7).
            int p2 = Array.IndexOf(texts, "P0002/RA/R1002");
            Assert.Equal(new[] { "200,00", "26,00", "226,00" }, texts.Skip(p2 + 3).Take(3));
            Assert.Contains("ausgeglichene Abschlagsforderungen S", texts);
            // Grand total of both invoices, after the summary blocks.
            Assert.Equal(new[] { "Gesamt", "1200,00", "216,00", "1416,00" }, texts.Skip(texts.Length - 4));
        }

        [Fact]
        public void Rkalmo_PrintsTheWorkingDaysOfTheMonth()
        {
            string[] lines = m_Data.Run("rkalmo", "Heute=15.02.2026");
            Assert.Contains("STARTJOB Kalender 02/2026", lines);
            string[] texts = Lines.Texts(lines);
            // February 2026: 20 working days; Saturday and Sunday have no day line.
            Assert.Equal(20, texts.Count(t => t.EndsWith(".02.2026")));
            Assert.Contains("02.02.2026", texts);
            Assert.DoesNotContain("07.02.2026", texts);
            Assert.DoesNotContain("02.03.2026", texts);
            Assert.Equal("Montag", texts[Array.IndexOf(texts, "02.02.2026") - 1]);
            Assert.Equal("6", texts[Array.IndexOf(texts, "02.02.2026") + 1]);
        }

        /// <summary>
        /// Each list module runs on the test database and prints its rows (texts in the given order).
        /// </summary>
        [Theory]
        [InlineData("rkalja", "Heute=15.02.2026", "Kalender 2026|KW 1|1. Do|5. Mo")]
        [InlineData("rkd110", "", "Besuchsbericht|10002|Ring 5|54321 Beispielhausen|10001|Anna Becker")]
        [InlineData("rkd111", "", "10002|Pos.|10001|Anna Becker")]
        [InlineData("rp0112", "", "Monteur: M01 Max Monteur")]
        [InlineData("rp0270", "", "Maschinen und Werkzeuge|MA01|Rohrreinigungsmaschine")]
        [InlineData("rpusia", "VonDatum=01.03.2026\nBisDatum=31.03.2026", "0001 Monteur|8,00|7,50|-0,50|8,00|9,00|1,00")]
        [InlineData("rsp210", "", "DE 4711|ROHR15|11,25|DE 4712")]
        [InlineData("rsp221", "VonArtNr=DE4711\nBisArtNr=DE4711", "Artikelstammblatt|Kupferrohr 15 mm|Lager|4,000")]
        [InlineData("rsp222", "VonArtNr=DE4711\nBisArtNr=DE4711", "Zugänge|10.02.2026|10,000|Abgänge|01.03.2026|6,000")]
        [InlineData("rsp223", "VonArtNr=DE4711\nBisArtNr=DE4711", "DE 4711|Kupferrohr 15 mm|11,25")]
        [InlineData("rsp251", "", "Bestellvorschlag|DE 4711|4,000|10,000|6,00")]
        [InlineData("rsp252", "", "Lagerwert|DE 4711|45,00|DE 4712|145,00")]
        [InlineData("rp0224", "mLkz=DE", "DE Warengruppen|100|Rohre|35,000")]
        [InlineData("rp0225", "mLkz=DE", "DE Rabattgruppen|R1|Rabattgruppe Rohre")]
        [InlineData("rp0310", "", "Kalkulationsgruppen|1|Standard|1,500|1,250")]
        [InlineData("rp2741", "", "10001 Becker|V100|Wartung Heizung|01.04.2026|240,00")]
        [InlineData("rp2742", "", "Wartung Heizung|240,00|Brennerwartung|180,00|180,00")]
        [InlineData("rp0762", "", "Baustellenspiegel|P0001|1000,00|720,00|750,00|1000,00")]
        [InlineData("rbvjou", "", "Belegjournal|05.03.2026|P0001/RA/R1001|1190,00|02.05.2026|P0003/RA/R1003|Summe|1250,00|225,50|1475,50")]
        [InlineData("rp0650", "", "Zeitkladde Arbeitnehmer|0001 Max Monteur|Gesamt")]
        [InlineData("rp1101", "Jahr=2026", "Buchungen|P 10001|S 8400|1000,00|190,00|1190,00|Personenkonten|P 10001 Becker|1190,00|Sachkonten|S 8400 Erlöse 19 %")]
        [InlineData("rp2706", "SortFall=\\nSortKnd=\\nSortMont=\\nSortRech=\\npFilter=\\npKdNr=\\npMark=0", "Anlagenliste|OBJ1|ANL1|Gasheizung|Becker|Monteur")]
        [InlineData("rp1020", "bFilter=0\\ncFilter=", "Projektbuchungen|S 4000|Löhne|T0000001|2026/03|337,50|Summe|337,50")]
        [InlineData("rp1102", "pLstNr=0001\\nmFontBold=Arial,B\\nmFontDefault=Arial\\npAlle=0\\npSummen=0", "A Umlaufvermögen|1 Forderungen|500,00|1190,00|1690,00|A|500,00|1190,00|1690,00")]
        [InlineData("rp1022", "mKontieren=0\\nFltJahr=2026\\nFltMonat=3", "Rechnungseingang|T0000002|06.03.2026|70001|267,75|Summe|267,75")]
        public void ListModule_PrintsItsRows(string report, string preCode, string expected)
        {
            string[] lines = m_Data.Run(report, preCode.Replace("\\n", "\n"));
            Assert.NotNull(lines);
            Assert.Equal("ENDJOB", lines[lines.Length - 1]);
            string[] texts = Lines.Texts(lines);
            int i = 0;
            foreach (string part in expected.Split('|'))
            {
                int n = Array.IndexOf(texts, part, i);
                Assert.True(n >= 0, report + ": \"" + part + "\" not found after text " + i + " in " + string.Join("|", texts));
                i = n + 1;
            }
        }

        [Fact]
        public void UnknownReport_FailsWithoutOutput()
        {
            Assert.Null(m_Data.Run("rp9999"));
        }
    }
}
