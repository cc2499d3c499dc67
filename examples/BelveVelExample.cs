using System;
using System.Drawing;
using System.IO;
using belveVel.Interfaces;

namespace Examples
{
    // Does what a COM caller of the belveVel print services does: writes a two-page PDF with text, a
    // rectangle, an image, metadata and an attached file, lists and exports the attachment through the
    // PDF reader, and converts a print spool file into a PDF.
    public static class BelveVelExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: belvevel <output folder>");
                return 1;
            }
            string dir = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(dir);
            var env = new belveVel.belveVelEnv();
            Console.WriteLine(env.GetInfo() + " " + env.GetVersion());

            // an image and an attachment, as the caller would have them
            string logo = Path.Combine(dir, "logo.png");
            using (var bmp = new Bitmap(120, 60))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.SteelBlue);
                g.FillEllipse(Brushes.Gold, 30, 5, 60, 50);
                bmp.Save(logo, System.Drawing.Imaging.ImageFormat.Png);
            }
            string xml = Path.Combine(dir, "invoice.xml");
            File.WriteAllText(xml, "<Invoice><ID>R1001</ID><Total>119.00</Total></Invoice>");
            string template = Path.Combine(dir, "metadata.xmp");
            File.WriteAllText(template, "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><!-- $$producer$$, $$now$$, $$title$$ --></x:xmpmeta>");

            // 1. write a PDF
            string pdf = Path.Combine(dir, "x.pdf");
            IbelveVel_Document doc = env.CreateDocument(pdf);
            if (doc == null)
            {
                Console.WriteLine("CreateDocument failed");
                return 2;
            }
            doc.SetFormat(belveVel_PageSize.A4, false);
            doc.SetMetricsToCm(true);
            for (int n = 1; n <= 2; n++)
            {
                IbelveVel_DocumentPage page = doc.NewPage(true);
                page.SelectFont("Arial", 16, belveVel_FontStyle.Bold);
                page.DrawText("Rechnung R1001 - Seite " + n, 2, 3, 17, belveVel_TextAlign.Center, belveVel_TextClip.Removing);
                page.SelectFont("Times New Roman", 11, belveVel_FontStyle.Regular);
                page.DrawText("rechtsbündig", 2, 4, 17, belveVel_TextAlign.Right, belveVel_TextClip.Removing);
                page.DrawText("ein zu langer Text für das schmale Feld", 2, 5, 3, belveVel_TextAlign.Left, belveVel_TextClip.Removing);
                page.SelectCurrentY(7);
                page.SelectCurrentX(page.GetLeftMargin());
                page.TypeText("Fließtext, der am rechten Rand umbricht. " + new string('x', 120) + "\r\nzweite Zeile");
                page.DrawRect(2, 10, 19, 14, 0x000000);
                page.FillRect(2.5, 10.5, 8, 13.5, 0xE8E8E8);
                page.DrawImage(logo, 12, 10.5, 18.5, 13.5, belveVel_DrawPictureMode.Box);
                page.CommitAndClose();
            }
            doc.AddMetadata(template, "title=Rechnung R1001");
            doc.AddEmbeddedFile(xml, "factur-x.xml", "/text#2Fxml", "/Alternative", "Rechnungsdaten");
            doc.CommitAndClose();
            Console.WriteLine("written: " + pdf);

            // 2. read its attachments
            IbelveVel_Reader reader = env.CreatePdfReader();
            if (reader == null || !reader.Open(pdf))
            {
                Console.WriteLine("CreatePdfReader/Open failed");
                return 3;
            }
            for (int i = 0; i < reader.GetEmbeddedFilesCount(); i++)
            {
                string name = reader.GetEmbeddedFileName(i);
                string target = Path.Combine(dir, "exported-" + name);
                Console.WriteLine("attachment: " + name + " -> " + (reader.ExportEmbeddedFile(name, target) ? target : "export failed"));
            }
            reader.Close();

            // 3. convert a print spool file, as the report modules write it
            string spool = Path.Combine(dir, "x.prt");
            File.WriteAllLines(spool, new[] {
                "INITPAGESIZE", "STARTJOB Kundenliste", "TRANSPARENT", "STARTPAGE", "DEVICE Service", "CALCBORDER",
                "LTEXT 2,0;2,5;10,0;14;0;Arial,B;Kundenliste",
                "RGBFILL 2,0;3,0;17,0;0,5;15263976",
                "LTEXT 2,0;3,4;4,0;10;0;Arial;10001", "LTEXT 6,0;3,4;9,0;10;0;Arial;Muster GmbH; Berlin",
                "RTEXT 15,0;3,4;4,0;10;0;Arial;1.234,50",
                "BITMAP 15,0;1,0;19,0;3,0;" + logo,
                "ENDPAGE", "STARTPAGE", "CTEXT 2,0;2,5;17,0;10;0;Arial;Seite 2", "ENDPAGE", "ENDJOB" });
            IbelveVel_Converter converter = env.CreateConverter();
            string converted = Path.Combine(dir, "x-spool.pdf");
            if (!converter.ConvertPrtFile(converted, spool, false))
            {
                Console.WriteLine("ConvertPrtFile failed");
                return 4;
            }
            Console.WriteLine("converted: " + spool + " -> " + converted);
            return 0;
        }
    }
}
