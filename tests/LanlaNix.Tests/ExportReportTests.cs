using System;
using System.Linq;
using Xunit;

namespace LanlaNix.Tests
{
    /// <summary>
    /// Export reports: their data lines go to the output as they are.
    /// </summary>
    [Collection("reports")]
    public class ExportReportTests
    {
        readonly ReportDatabase m_Data;
        public ExportReportTests(ReportDatabase data) { m_Data = data; }

        const string Rdn150 = "mp_Titel=Artikel\nKeyLkz=DE\nKeyVonWrg=\nKeyBisWrg=\n";

        [Fact]
        public void Rdn150_WritesDatanormArticleLines()
        {
            string[] lines = m_Data.Run("rdn150", Rdn150 + "DoCase=101");
            Assert.NotNull(lines);
            Assert.StartsWith("V ", lines[0]);
            Assert.Contains("(C) Muster Haustechnik GmbH", lines[0]);
            Assert.EndsWith("04EUR", lines[0]);
            // Price 12,50 in cents per 100 (price unit 2), unit from MENGENEINHEITEN.
            Assert.Equal("A;N;4711;00;Kupferrohr 15 mm;0;1;2;Stk;1250;R1;100;;", lines[1]);
            Assert.Equal("B;N;4711;ROHR15;KR15;;;;;4001234567890;;;;;;;", lines[2]);
            Assert.StartsWith("A;N;4712;", lines[3]);
            Assert.DoesNotContain(lines, l => l.Contains("9001"));
        }

        [Fact]
        public void Rdn150_WritesPriceLines()
        {
            string[] lines = m_Data.Run("rdn150", Rdn150 + "DoCase=102");
            Assert.Equal("P;A;4711;1;1250;1;1000;1;1000;;;;;;;;;;;;", lines[1]);
        }
    
        [Fact]
        public void Rkddat_WritesTheCustomerAccountsAsCsv()
        {
            string[] lines = m_Data.Run("rkddat");
            Assert.StartsWith("Konto;Name1;Name2;", lines[0]);
            Assert.StartsWith("10001;Becker;;;;Hauptstr. 1;;12345;Musterstadt;", lines[1]);
            Assert.StartsWith("10002;Albers Bau KG;", lines[2]);
            // Account 70001 is outside 10000 to 59999.
            Assert.Equal(3, lines.Length);
        }

        [Fact]
        public void Rkdhtm_WritesAnHtmlPhoneList()
        {
            string[] lines = m_Data.Run("rkdhtm", "KeyVon=\nKeyBis=");
            Assert.Equal("<HTML><TITLE>Kundentelefonliste</TITLE><BODY>", lines[0]);
            Assert.Contains("<TD>Albers Bau KG</TD>", lines);
            Assert.Contains("<TD>Ring 5 54321 Beispielhausen</TD>", lines);
            Assert.Equal("</BODY></HTML>", lines[lines.Length - 1]);
        }

        [Fact]
        public void Rkdser_WritesMailMergeLines()
        {
            string[] lines = m_Data.Run("rkdser", "KeyVon=10002\nKeyBis=10002");
            Assert.Contains(lines, l => l.StartsWith("1;10002;") && l.Contains("Albers Bau KG") && l.Contains("54321"));
            Assert.DoesNotContain(lines, l => l.Contains("Becker"));
        }
    }
}
