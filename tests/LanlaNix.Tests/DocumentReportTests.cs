using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LanlaNix.Tests
{
    /// <summary>
    /// Documents and forms: letter layout from the resource set /d, filed as PDF by rp2751.
    /// </summary>
    [Collection("reports")]
    public class DocumentReportTests
    {
        readonly ReportDatabase m_Data;
        public DocumentReportTests(ReportDatabase data) { m_Data = data; }

        static void AssertInOrder(string report, string[] texts, string expected)
        {
            int i = 0;
            foreach (string part in expected.Split('|'))
            {
                int n = Array.IndexOf(texts, part, i);
                Assert.True(n >= 0, report + ": \"" + part + "\" not found after text " + i + " in " + string.Join("|", texts));
                i = n + 1;
            }
        }

        [Theory]
        [InlineData("rp2750", "mBelegNr=WA-2026-005", "Anna Becker|Hauptstr. 1|Kundennummer|10001|12.03.2026 08:00|Wartungsauftrag WA-2026-005|Bitte Zugang über den Hof.|Anlage 11|Gasheizung|Unterschrift Monteur")]
        [InlineData("rp2751", "mBelegNr=WA-2026-005", "Anna Becker|10001|Serviceprotokoll WA-2026-005|Bitte Zugang über den Hof.|x|Brenner reinigen|Stk|-|Abgaswerte messen|Grenzwert beachten|* * * * *")]
        [InlineData("rp0507", "mNRHW=B-1001\nmAbruf=\nmDrkNT=0\nmDrkVT=0\nmLVPOSNR=0\nmNoPrs=0", "Rohr und Co AG|Kundennummer|K-4711|Martin Huber|Bestellung P0001/B-1001|0010|20 Stk|12,50|250,00|Kupferrohr 15 mm|in Stangen zu 5 m|0020|Summe|282,00")]
        [InlineData("rp0283", "mBelegNr=L0000001", "Anna Becker|Kundennummer|10001|4711|Kupferrohr 15 mm|2,000|35,70|MwSt 19,00 %|5,70|35,70|Zahlbar sofort ohne Abzug.")]
        [InlineData("rp0450", "FltKey=P0001   RAR1001", "P0001/RA/R1001|Becker|Heizungserneuerung|01|Heizung|01.0010|Kupferrohr 15 mm|40,000|12,50|Summe Heizung|500,00")]
        [InlineData("rp0451", "FltKey=P0001   RAR1001\nmDevice1=\nmDevice2=", "P0001/RA/R1001|01.0010|Kupferrohr 15 mm|40,000|0,20")]
        [InlineData("rp0452", "FltKey=P0001   RAR1001\nmDevice1=\nmDevice2=\nbUnterpos=0\nbZubehoer=0\nmBauleiter=0", "P0001/RA/R1001|01|Heizung|01.0010|Kupferrohr 15 mm|40,000")]
        [InlineData("rp0453", "FltKey=P0001   RAR1001\nmDevice1=\nmDevice2=\nmDrkLogo1=0\nmDrkLogo2=0\nmREBAddr=", "P0001/RA/R1001|Muster Haustechnik GmbH|01|Heizung")]
        [InlineData("rp0454", "FltKey=P0001   RAR1001\nmDevice1=\nmDevice2=", "P0001/RA/R1001|Becker|Heizungserneuerung|Artikel|4711|Kupferrohr 15 mm")]
        [InlineData("rp0455", "FltKey=P0001   RAR1001", "P0001/RA/R1001|01.0010|Kupferrohr 15 mm|40,000|11,25|12,50|Summe Heizung|500,00")]
        [InlineData("rp0456", "FltKey=P0001   RAR1001\nmDevice1=\nmDevice2=\nmDrkLogo1=0\nmDrkLogo2=0", "Seite 1")]
        [InlineData("rbvb01", "FltKey=P0001   RAR1001", "Zusammenstellung für Rechnung P0001/RA/R1001|Kunde: Becker|Bauleitung: Bauleitung Schulz|Offen")]
        [InlineData("rp0120", "mNo=10002\nbAnlagen=1\nbBelege=1\nbHideOld=0\nbLogo1=0\nbLogo2=0\nbMTBs=1\nbPartner=1\nbWartung=1\nmDevice1=\nmDevice2=\nmDocName=Kundenakte", "Albers Bau KG|Ring 5|Kundenakte 10002 Albers Bau KG|Ansprechpartner|Karl Albers|0987-656|Monteurberichte|MB000001|Heizung entlüftet")]
        [InlineData("rp0262", "bLogo1=0\nbLogo2=0\nmDevice1=\nmDevice2=\nmDocName=Inventur\nmInvDatum=31.03.2026", "Inventur|31.03.2026|4711|4,000|3,000|33,75")]
        [InlineData("rp0263", "bLogo1=0\nbLogo2=0\nmDevice1=\nmDevice2=\nmDocName=Inventur\nmInvDatum=31.03.2026\nmLagerort=HALLE1", "Inventur|4711|4,000|3,000|33,75")]
        [InlineData("rp2703", "pIdent=5\nmaxListe=10\nmaxMessW=5\nmaxTeile=10\npDimName1=\npDimName2=\npDimName3=\npDimName4=", "WA-2026-005|Termin 12.03.2026|Anlage Gasheizung|Prüfpunkt|Messwert|12.03.2026")]
        [InlineData("rp2708", "pIdent=5\ncDimName1=\ncDimName2=\ncDimName3=\ncDimName4=\ncDimWert1=\ncDimWert2=\ncDimWert3=\ncDimWert4=", "WA-2026-005|Kunde 10001|Brenner reinigen|Abgaswerte messen|Abnahme nach VOB")]
        [InlineData("rp0457", "FltKey=P0001   RAR1001\nmAllePos=1", "Rohr und Co AG|Großhandel Nord|01.0010 Kupferrohr 15 mm|12,90|516,00|12,10|484,00|Summe|516,00|484,00")]
        public void DocumentModule_PrintsItsRows(string report, string preCode, string expected)
        {
            string[] lines = m_Data.Run(report, preCode.Replace("\\n", "\n"));
            Assert.NotNull(lines);
            Assert.Equal("ENDJOB", lines[lines.Length - 1]);
            AssertInOrder(report, Lines.Texts(lines), expected);
        }

        [Fact]
        public void Rp2751_FilesItsOutputAsPdfAttachment()
        {
            string pdf = Path.Combine(m_Data.Folder, "rp2751.pdf");
            Assert.NotNull(m_Data.Run("rp2751", "mBelegNr=WA-2026-005\nRegisterIt(L,1,0)=1"));
            Assert.True(File.Exists(pdf));
            Assert.Equal("%PDF", new string(File.ReadAllText(pdf).Take(4).ToArray()));
            var anhang = m_Data.Db.CreateRecord("WARTUNGSANHANG");
            Assert.True(anhang.FindFirst("       5", 8));
            Assert.Equal("rp2751.pdf", anhang.Get("OrgName"));
            // The stamp names the stored file: exported again it is the same PDF.
            string copy = Path.Combine(m_Data.Folder, "copy.pdf");
            Assert.True(m_Data.Db.Blob_SelectToFile(copy, int.Parse((string)anhang.Get("Stamp"))));
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(copy));
        }
    }
}
