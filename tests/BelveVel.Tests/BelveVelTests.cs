using System;
using System.Drawing;
using System.IO;
using System.Linq;
using belveVel;
using belveVel.Interfaces;
using UglyToad.PdfPig;
using Xunit;

namespace BelveVel.Tests
{
    // The jobs of the belveVel print services as a COM caller runs them through belveVelEnv: write a
    // PDF, read its attachments, convert a print spool file. One class, as the licence date is static.
    public class BelveVelTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "belveVel.Tests." + Guid.NewGuid().ToString("N"));
        readonly belveVelEnv m_Env = new belveVelEnv();

        public BelveVelTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        string TestFile(string name) => Path.Combine(m_Dir, name);

        string Image()
        {
            string file = TestFile("logo.png");
            using (var bmp = new Bitmap(40, 20))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
                bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return file;
        }

        string Attachment()
        {
            string file = TestFile("invoice.xml");
            File.WriteAllText(file, "<Invoice><ID>R1001</ID></Invoice>");
            return file;
        }

        [Fact]
        public void WritesPdfWithPagesTextImageMetadataAndAttachment()
        {
            string pdf = TestFile("doc.pdf");
            string template = TestFile("meta.xmp");
            File.WriteAllText(template, "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><t>$$title$$</t><p>$$producer$$</p></x:xmpmeta>");
            IbelveVel_Document doc = m_Env.CreateDocument(pdf);
            doc.SetMetricsToCm(true);
            for (int n = 1; n <= 2; n++)
            {
                IbelveVel_DocumentPage page = doc.NewPage(false);
                page.SelectFont("Arial", 12, belveVel_FontStyle.Bold);
                page.DrawText("Seite " + n, 2, 3, 10, belveVel_TextAlign.Left, belveVel_TextClip.Removing);
                page.SelectCurrentY(5);
                page.TypeText("erste\r\nzweite");
                page.DrawRect(2, 6, 10, 8, 0);
                if (n == 2) page.DrawImage(Image(), 2, 10, 6, 12, belveVel_DrawPictureMode.Box);
                page.CommitAndClose();
            }
            Assert.True(doc.AddMetadata(template, "title=Rechnung R1001"));
            Assert.True(doc.AddEmbeddedFile(Attachment(), "factur-x.xml", "/text#2Fxml", "/Alternative", "data"));
            Assert.True(doc.CommitAndClose());

            using (var read = PdfDocument.Open(pdf))
            {
                Assert.Equal(2, read.NumberOfPages);
                Assert.Contains("Seite 1", read.GetPage(1).Text);
                Assert.Contains("Seite 2", read.GetPage(2).Text);
                // TypeText: "\r\n" starts the next line at the left margin (56.6 pt)
                var words = read.GetPage(1).GetWords().ToList();
                var first = words.Single(w => w.Text == "erste").BoundingBox;
                var second = words.Single(w => w.Text == "zweite").BoundingBox;
                Assert.True(second.Bottom < first.Bottom - 10);
                Assert.InRange(second.Left, 55, 59);
                Assert.Empty(read.GetPage(1).GetImages());
                Assert.Single(read.GetPage(2).GetImages());
                Assert.True(read.Advanced.TryGetEmbeddedFiles(out var files));
                Assert.Equal("factur-x.xml", files.Single().Name);
                Assert.True(read.TryGetXmpMetadata(out var xmp));
                Assert.Contains("Rechnung R1001", System.Text.Encoding.UTF8.GetString(xmp.GetXmlBytes().ToArray()));
            }
        }

        [Fact]
        public void DrawTextAlignsAndClipsInItsField()
        {
            string pdf = TestFile("align.pdf");
            IbelveVel_Document doc = m_Env.CreateDocument(pdf);
            doc.SetMetricsToCm(true);
            IbelveVel_DocumentPage page = doc.NewPage(false);
            page.SelectFont("Arial", 10, 0);
            // field 2..12 cm = 56.7..340.2 pt
            page.DrawText("Links", 2, 2, 10, belveVel_TextAlign.Left, belveVel_TextClip.Removing);
            page.DrawText("Rechts", 2, 3, 10, belveVel_TextAlign.Right, belveVel_TextClip.Removing);
            page.DrawText("Mitte", 2, 4, 10, belveVel_TextAlign.Center, belveVel_TextClip.Removing);
            page.DrawText("ABCDEFGHIJKLMNOP", 2, 5, 1.5, belveVel_TextAlign.Left, belveVel_TextClip.Removing);
            page.DrawText("ABCDEFGHIJKLMNOP", 2, 6, 1.5, belveVel_TextAlign.Left, belveVel_TextClip.Endless);
            page.DrawText("ABCDEFGHIJKLMNOP", 2, 7, 1.5, belveVel_TextAlign.Left, belveVel_TextClip.Overflow);
            page.CommitAndClose();
            doc.CommitAndClose();

            using (var read = PdfDocument.Open(pdf))
            {
                var words = read.GetPage(1).GetWords().ToList();
                var left = words.Single(w => w.Text == "Links").BoundingBox;
                var right = words.Single(w => w.Text == "Rechts").BoundingBox;
                var centre = words.Single(w => w.Text == "Mitte").BoundingBox;
                Assert.InRange(left.Left, 55, 59);
                Assert.InRange(right.Right, 330, 341);
                Assert.InRange((centre.Left + centre.Right) / 2, 190, 206);
                var clipped = words.Where(w => w.Text.Contains("ABC") || w.Text.Contains("NOP")).Select(w => w.Text).ToList();
                Assert.Contains(clipped, t => t.StartsWith("ABC") && t.EndsWith("..") && t.Length < 16);
                Assert.Contains(clipped, t => t.StartsWith("..") && t.EndsWith("NOP"));
                Assert.Contains("ABCDEFGHIJKLMNOP", clipped);
            }
        }

        [Fact]
        public void ReaderListsAndExportsAttachment()
        {
            string pdf = TestFile("att.pdf");
            IbelveVel_Document doc = m_Env.CreateDocument(pdf);
            doc.NewPage(false).CommitAndClose();
            doc.AddEmbeddedFile(Attachment(), "factur-x.xml", "/text#2Fxml", "/Alternative", "data");
            doc.CommitAndClose();

            IbelveVel_Reader reader = m_Env.CreatePdfReader();
            Assert.True(reader.Open(pdf));
            Assert.Equal(1, reader.GetEmbeddedFilesCount());
            Assert.Equal("factur-x.xml", reader.GetEmbeddedFileName(0));
            Assert.True(reader.ExportEmbeddedFile("factur-x.xml", TestFile("out.xml")));
            Assert.Equal(File.ReadAllText(Attachment()), File.ReadAllText(TestFile("out.xml")));
            Assert.False(reader.ExportEmbeddedFile("other.xml", TestFile("other.xml")));
        }

        [Fact]
        public void ReaderOfPdfWithoutAttachmentsOrNoPdf()
        {
            string pdf = TestFile("plain.pdf");
            IbelveVel_Document doc = m_Env.CreateDocument(pdf);
            doc.NewPage(false).CommitAndClose();
            doc.CommitAndClose();

            IbelveVel_Reader reader = m_Env.CreatePdfReader();
            Assert.True(reader.Open(pdf));
            Assert.Equal(0, reader.GetEmbeddedFilesCount());
            Assert.Null(reader.GetEmbeddedFileName(0));
            Assert.False(reader.ExportEmbeddedFile("factur-x.xml", TestFile("out.xml")));
            Assert.False(reader.Open(Attachment()));
        }

        string Spool(params string[] lines)
        {
            string file = TestFile("job.prt");
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void ConvertsSpoolFileToPdf()
        {
            string spool = Spool("INITPAGESIZE", "STARTJOB @saPS2PDF-dListe 7/AB@ @saPS2PDF-c1@", "TRANSPARENT",
                "STARTPAGE", "DEVICE Service", "CALCBORDER",
                "LTEXT 2,0;2,5;10,0;12;0;Arial,B;Kundenliste",
                "RGBFILL 2,0;3,0;17,0;0,5;255",
                "RTEXT 2,0;3,4;10,0;10;0;Arial;1.234,50",
                "BITMAP 15;1;19;3;" + Path.GetFileName(Image()),
                "ENDPAGE", "STARTPAGE", "DEVICE Other", "CTEXT 2;2,5;17;10;0;Arial;Seite 2; Ende", "ENDPAGE", "ENDJOB");
            var converter = (belveVel.Prt.CConverter)m_Env.CreateConverter();
            string pdf = TestFile("job.pdf");
            Assert.True(converter.ConvertPrtFile(pdf, spool, false));
            Assert.Equal("Service", converter.Device);
            Assert.Equal("Liste 7_AB", converter.TargetName);

            using (var read = PdfDocument.Open(pdf))
            {
                Assert.Equal(2, read.NumberOfPages);
                var page1 = read.GetPage(1);
                Assert.Contains("Kundenliste", page1.Text);
                var amount = page1.GetWords().Single(w => w.Text == "1.234,50").BoundingBox;
                Assert.InRange(amount.Right, 330, 341);          // right aligned at 12 cm
                Assert.Single(page1.GetImages());                // BITMAP, found beside the spool file
                // RGBFILL takes a Windows COLORREF: 255 is red
                var fill = page1.ExperimentalAccess.Paths.Single(p => p.IsFilled).FillColor.ToRGBValues();
                Assert.Equal((1.0, 0.0, 0.0), (fill.r, fill.g, fill.b));
                Assert.Contains("Seite 2; Ende", read.GetPage(2).Text);
            }
        }

        [Fact]
        public void SpoolWithUnknownCommandSkipsTheLine()
        {
            string spool = Spool("STARTJOB Test", "STARTPAGE", "FOOBAR 1;2;3;4;5;6;geheim", "raw data line",
                "LTEXT 2;2;10;10;0;Arial;sichtbar", "ENDPAGE", "ENDJOB");
            string pdf = TestFile("unknown.pdf");
            Assert.True(m_Env.CreateConverter().ConvertPrtFile(pdf, spool, false));
            using (var read = PdfDocument.Open(pdf))
            {
                Assert.Equal(1, read.NumberOfPages);
                Assert.Contains("sichtbar", read.GetPage(1).Text);
                Assert.DoesNotContain("geheim", read.GetPage(1).Text);
            }
        }

        [Fact]
        public void TheProgramRefusesWithoutAValidLicenceDate()
        {
            string spool = Spool("STARTJOB Test", "STARTPAGE", "LTEXT 2;2;10;10;0;Arial;x", "ENDPAGE", "ENDJOB");
            string gui = Path.Combine(Path.GetDirectoryName(typeof(belveVelEnv).Assembly.Location), "belveVelGUI.exe");
            foreach (string date in new[] { "", "/l " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), "/l 31.12.2099" })
            {
                var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + gui + "\" " + date + " /p alias \"" + spool + "\"") { UseShellExecute = false };
                using (var process = System.Diagnostics.Process.Start(start))
                {
                    process.WaitForExit();
                    Assert.Equal(4, process.ExitCode);
                }
            }
        }
    }
}
