/*
 * Builds a PDF file with PDFsharp behind the IbelveVel_Document interface. Init creates the
 * PdfDocument, and SetPdfA can follow directly. NewPage then creates pages, which read page size,
 * orientation, unit mode and the UA manager through the internal properties and draw with this
 * object's cached pens, brushes, fonts and images. AddMetadata and AddEmbeddedFile add indirect
 * objects and keep their references in fields. CommitAndClose wires those references into the
 * catalog, saves, appends an incremental update that puts the template XMP stream back, and nulls
 * the document, so a new Init is needed before further use.
 */
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Filters;
using PdfSharp.Pdf.Advanced;
using PdfSharp.UniversalAccessibility;
using belveVel.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace belveVel.Pdf
{
    /// <summary>
    /// PDF Dokument
    /// </summary>
    public sealed class CPdfDocument : IbelveVel_Document
    {
        /// <summary>
        /// Created by Init and set back to null by CommitAndClose; most members dereference it
        /// without a check.
        /// </summary>
        private PdfDocument m_pdfDocument;
        /// <summary>
        /// Reference to the XMP stream built by AddMetadata; while null, CommitAndClose neither
        /// sets /Metadata nor appends the update.
        /// </summary>
        private PdfReference m_MetadataReference;
        /// <summary>
        /// Maps the name a file has inside the PDF to its filespec reference. It is created by the
        /// first AddEmbeddedFile, and Dictionary.Add throws on a repeated name.
        /// </summary>
        private Dictionary<string, PdfItem> m_EmbeddedFileReferences;
        private bool m_fLandScape;
        private bool m_bUseCmAsMetric;
        private string m_FileName;
        /// <summary>
        /// Incremented by NewPage; CommitAndClose saves only when it is above zero.
        /// </summary>
        private int m_PageCount;
        /// <summary>
        /// Non-null only after SetPdfA(true, true); pages test it for null before opening or
        /// closing structure elements.
        /// </summary>
        private UAManager m_uaManager;

        private belveVel_PageSize m_pageSize = belveVel_PageSize.A4;

        /// <summary>
        /// Pens, brushes, fonts and images are cached under string keys built from their
        /// parameters, so pages drawing with the same values share one object.
        /// </summary>
        private Dictionary<string, XPen> m_SolidPens;
        private Dictionary<string, XBrush> m_SolidBrushs;
        private Dictionary<string, XFont> m_Fonts;
        private Dictionary<string, XImage> m_Images;

        internal PdfDocument pdfDocument
        {
            get
            {
                return m_pdfDocument;
            }
        }

        internal belveVel_PageSize pageSize
        {
            get
            {
                return m_pageSize;
            }
        }

        internal bool fLandScape
        {
            get
            {
                return m_fLandScape;
            }
        }

        internal bool bUseCmAsMetric
        {
            get
            {
                return m_bUseCmAsMetric;
            }
        }

        internal UAManager uAManager
        {
            get
            {
                return m_uaManager;
            }
        }

        // ---------------------------------------------------------------------------
        // +++ IbelveVel_Document +++

        /// <summary>
        /// Dokument erzeugen
        /// </summary>
        /// <param name="strFileName">Dateiname</param>
        /// <returns></returns>
        public bool Init(string strFileName)
        {
            m_FileName = strFileName;
            // The font resolver is process-wide, so an already installed resolver is kept and
            // CFontResolver is installed only when none is set.
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new CFontResolver();
            }
            m_pdfDocument = new PdfDocument();
            // PDFsharp encodes the version as major*10+minor, so 17 requests PDF 1.7.
            m_pdfDocument.Version = 17;
            m_pdfDocument.Options.CompressContentStreams = true;

            // Makes modification and creation date equal for a freshly created file.
            m_pdfDocument.Info.ModificationDate = m_pdfDocument.Info.CreationDate;
            m_MetadataReference = null;
            m_EmbeddedFileReferences = null;

            m_pdfDocument.Info.Creator = "northwind-software";
            // The title is the bare file name, e.g. "out\Report.pdf" gives "Report".
            m_pdfDocument.Info.Title = Path.GetFileNameWithoutExtension(strFileName);

            return true;
        }

        /// <summary>
        /// Direkt nach Init() aufzurufen, wenn als PDF/A
        /// </summary>
        /// <param name="bPdfA">Fuer PDF/A</param>
        /// <param name="bEnableUAInformation">Barierefreiheit (UA) aktiv?</param>
        public void SetPdfA(bool bPdfA, bool bEnableUAInformation)
        {
            // With bPdfA false nothing changes, and bEnableUAInformation is ignored.
            if (bPdfA)
            {
                m_pdfDocument.SetPdfA();
                // The structure tree is only built when UA information is wanted.
                if (bEnableUAInformation)
                {
                    m_uaManager = UAManager.ForDocument(m_pdfDocument);
                    // The document language is fixed to German whenever UA information is enabled.
                    m_uaManager.SetDocumentLanguage("de-DE");
                }
            }
        }

        /// <summary>
        /// Datei schreiben und Dokument schliessen
        /// </summary>
        /// <returns></returns>
        public bool CommitAndClose()
        {
            // Es muessen Seiten im Dokument enthalten sein, sonst kann CommitAndClose zu Rucklern in Word fuehren
            if (m_PageCount > 0)
            {
                // Builds the catalog /Names entry holding an /EmbeddedFiles name tree whose /Names
                // array alternates name string and filespec reference, e.g. files "a.xml" and
                // "b.txt" give [(a.xml) ref1 (b.txt) ref2].
                if (m_EmbeddedFileReferences != null)
                {
                    PdfItem[] embeddedFilesArray = new PdfItem[m_EmbeddedFileReferences.Count * 2];
                    // Keys.ElementAt(i) and Values.ElementAt(i) walk the same dictionary, so each
                    // name stays next to its own reference.
                    for (int i = 0; i < m_EmbeddedFileReferences.Count; i++)
                    {
                        embeddedFilesArray[i * 2] = new PdfString(m_EmbeddedFileReferences.Keys.ElementAt(i));
                        embeddedFilesArray[i * 2 + 1] = m_EmbeddedFileReferences.Values.ElementAt(i);
                    }
                    PdfDictionary embeddedFilesDictionary = new PdfDictionary();
                    embeddedFilesDictionary.Elements["/Names"] = new PdfArray(m_pdfDocument, embeddedFilesArray);
                    PdfDictionary embeddedNameDictionary = new PdfDictionary();
                    embeddedNameDictionary.Elements["/EmbeddedFiles"] = embeddedFilesDictionary;
                    ((PdfDictionary)pdfDocument.Internals.Catalog).Elements["/Names"] = embeddedNameDictionary;

                    // The same filespec references go into /AF as a separate indirect array, which
                    // associates the files with the document as a whole.
                    PdfArray embeddedFileList = new PdfArray(m_pdfDocument, m_EmbeddedFileReferences.Values.ToArray());
                    m_pdfDocument.Internals.AddObject(embeddedFileList);
                    ((PdfDictionary)pdfDocument.Internals.Catalog).Elements["/AF"] = embeddedFileList.Reference;
                }
                if (m_MetadataReference != null)
                {
                    ((PdfDictionary)pdfDocument.Internals.Catalog).Elements["/Metadata"] = m_MetadataReference;
                }
                // Save must come first: the incremental update below reads the finished file back
                // and appends to it.
                m_pdfDocument.Save(m_FileName);
                if (m_MetadataReference != null)
                {
                    // PDFsharp links its own XMP as /Metadata on every save; an incremental update
                    // puts the template's stream in place of that object.
                    PdfReference xmpReference = ((PdfDictionary)pdfDocument.Internals.Catalog).Elements.GetReference("/Metadata");
                    // The template stream bytes are written under the object number that /Metadata
                    // now points to, so that object's newer version replaces the one PDFsharp
                    // wrote.
                    AppendStreamUpdate(xmpReference.ObjectNumber, ((PdfDictionary)m_MetadataReference.Value).Stream.Value);
                }
                m_pdfDocument.Close();
            }

            // PdfSharp ueberschreibt manchmal Einstellungen. Daher wird m_uaManager und m_EmbeddedFileReferences geleert
            m_uaManager = null;
            // Cleanup also runs when no page was created and nothing was saved, so that document
            // and its pending metadata and attachments are discarded.
            if (m_EmbeddedFileReferences != null)
            {
                m_EmbeddedFileReferences.Clear();
            }
            m_EmbeddedFileReferences = null;
            m_MetadataReference = null;
            m_pdfDocument = null;
            return true;
        }

        /// <summary>
        /// Angaben in Zentimeter anstatt Pixel
        /// </summary>
        public void SetMetricsToCm(bool bCm)
        {
            // Only stored; each page converts its coordinates through this flag on every call, so
            // changing it mid-page changes how later values are read.
            m_bUseCmAsMetric = bCm;
        }

        /// <summary>
        /// Dokumentformat
        /// </summary>
        /// <param name="pageSize">Seitenformat(belveVel_PageSize.Default uebergehen)</param>
        /// <param name="fLandScape">Querformat</param>
        /// <returns></returns>
        public void SetFormat(belveVel_PageSize pageSize, bool fLandScape)
        {
            // Passing Default keeps the previous page size (A4 at first) while the orientation is
            // still updated.
            if (pageSize != belveVel_PageSize.Default)
            {
                m_pageSize = pageSize;
            }
            m_fLandScape = fLandScape;
        }

        /// <summary>
        /// Neue Seite anlegen
        /// </summary>
        /// <returns>null, wenn Fehler</returns>
        public IbelveVel_DocumentPage NewPage(bool bMarker)
        {
            IbelveVel_DocumentPage pstNewPage
            = new CPdfDocumentPage(this, bMarker);
            // A constructor returns an instance or throws, so the count grows by one for each page
            // actually created.
            if (pstNewPage != null)
            {
                m_PageCount++;
            }

            return pstNewPage;
        }

        /// <summary>
        /// Metadatei einbetten
        /// </summary>
        /// <param name="bsMetadataTemplateFileName">Template-Datei</param>
        /// <param name="Params">erweiterte Parameter</param>
        /// <returns></returns>
        public bool AddMetadata(string bsMetadataTemplateFileName, string Params)
        {
            // Returns false before Init or after CommitAndClose, without reading the template.
            if (m_pdfDocument == null)
            {
                return false;
            }
            string producer = "PDFsharp 6.1.8 / modified by northwind-software";
            m_pdfDocument.Info.Elements["/Producer"] = new PdfString(producer);

            // Zeitzone beachten
            DateTime d = System.DateTime.Now;
            // Whole-hour offset of local time from UTC, e.g. 2 at UTC+2, which turns into the
            // suffix "+02:00" of the now value.
            int TimeZoneOffset = (int)(d - d.ToUniversalTime()).Hours;
            string now = d.Year.ToString().PadLeft(4, '0') +
                "-" + d.Month.ToString().PadLeft(2, '0') +
                "-" + d.Day.ToString().PadLeft(2, '0') +
                "T" + d.Hour.ToString().PadLeft(2, '0') +
                ":" + d.Minute.ToString().PadLeft(2, '0') +
                ":" + d.Second.ToString().PadLeft(2, '0') +
                (TimeZoneOffset >= 0 ? "+" : "-") +
                Math.Abs(TimeZoneOffset).ToString().PadLeft(2, '0') + ":00";
            // The built-in producer and now pairs come first and caller pairs follow, so both
            // $$producer$$ and $$now$$ are always available to the template.
            Params = "producer=" + producer + ";now=" + now
                + (!string.IsNullOrEmpty(Params) ? ";" + Params : "");

            // The template is read and the result turned back into bytes with code page 850; on
            // .NET Core this code page needs a registered encoding provider.
            Encoding encoding = Encoding.GetEncoding(850);
            string metadata = File.ReadAllText(bsMetadataTemplateFileName, encoding);

            // Each "key=value" item replaces every "$$key$$" in the template; items without "=" or
            // with more than one "=", e.g. "a=b=c", are skipped, and unknown placeholders stay as
            // written.
            string[] ParamList = Params.Split(';');
            foreach (string ParamItem in ParamList)
            {
                string[] KV = ParamItem.Split('=');
                if (KV.Length == 2)
                {
                    string key = "$$" + KV[0] + "$$";
                    string value = KV[1];
                    metadata = metadata.Replace(key, value);
                }
            }

            // Drops a trailing line break, e.g. "...</x:xmpmeta>\r\n" ends at ">".
            byte[] metaDataByteArray = encoding.GetBytes(metadata.TrimEnd('\n').TrimEnd('\r'));

            PdfDictionary metaDataDictionary = new PdfDictionary();
            metaDataDictionary.Elements["/Type"] = new PdfName("/Metadata");
            metaDataDictionary.CreateStream(metaDataByteArray);
            metaDataDictionary.Elements["/Subtype"] = new PdfName("/XML");

            // Adding the dictionary as an indirect object gives it the reference kept in
            // m_MetadataReference.
            m_pdfDocument.Internals.AddObject(metaDataDictionary);
            m_MetadataReference = metaDataDictionary.Reference;
            return true;
        }

        /// <summary>
        /// Datei im PDF einbetten
        /// </summary>
        /// <param name="bsFileName">Datei zum einbinden</param>
        /// <param name="bsEmbeddedName">Name der Datei im PDF</param>
        /// <param name="bsSubType">PDF subType</param>
        /// <param name="bsRelationShip">AFRelationship</param>
        /// <param name="bsDescription">Beschreibung der Datei</param>
        /// <returns></returns>
        public bool AddEmbeddedFile(string bsFileName, string bsEmbeddedName, string bsSubType, string bsRelationShip, string bsDescription)
        {
            // Exceptions from reading the file propagate to the caller; nothing has been added at
            // that point.
            byte[] fileContent = File.ReadAllBytes(bsFileName);
            DateTime d = File.GetLastWriteTime(bsFileName);
            // Builds a PDF date string "D:YYYYMMDDHHmmSS+HH'00'" from the file's last write time;
            // minutes of the offset are always written as 00.
            int TimeZoneOffset = (int)(d - d.ToUniversalTime()).Hours;
            string datecreated = "D:" + d.Year.ToString().PadLeft(4, '0') +
                d.Month.ToString().PadLeft(2, '0') +
                d.Day.ToString().PadLeft(2, '0') +
                d.Hour.ToString().PadLeft(2, '0') +
                d.Minute.ToString().PadLeft(2, '0') +
                d.Second.ToString().PadLeft(2, '0') +
                (TimeZoneOffset >= 0 ? "+" : "-") + Math.Abs(TimeZoneOffset).ToString().PadLeft(2, '0') + "'00'";

            PdfDictionary embeddedMetaDataDictionary = new PdfDictionary();
            embeddedMetaDataDictionary.Elements["/ModDate"] = new PdfString(datecreated);
            // /Size is the uncompressed length, while the stream holds the deflated bytes.
            embeddedMetaDataDictionary.Elements["/Size"] = new PdfInteger(fileContent.Length);

            PdfDictionary embeddedFileDictionary = new PdfDictionary();
            embeddedFileDictionary.Elements["/Type"] = new PdfName("/EmbeddedFile");
            // /Filter /FlateDecode declares the compression applied on the next line, so readers
            // inflate the stream.
            embeddedFileDictionary.Elements["/Filter"] = new PdfName("/FlateDecode");
            embeddedFileDictionary.CreateStream(new FlateDecode().Encode(fileContent));
            embeddedFileDictionary.Elements["/Params"] = embeddedMetaDataDictionary;

            if (!string.IsNullOrEmpty(bsSubType))
            {
                embeddedFileDictionary.Elements["/Subtype"] = new PdfName(bsSubType);
            }
            m_pdfDocument.Internals.AddObject(embeddedFileDictionary);

            PdfDictionary fileDictionary = new PdfDictionary();
            fileDictionary.Elements["/F"] = embeddedFileDictionary.Reference;
            // /EF points both the plain and the Unicode file name entry at the one embedded
            // stream.
            fileDictionary.Elements["/UF"] = embeddedFileDictionary.Reference;

            PdfDictionary filespecDictionary = new PdfDictionary();
            filespecDictionary.Elements["/Type"] = new PdfName("/Filespec");
            // The name is stored twice, as Unicode /UF and raw-encoded /F.
            filespecDictionary.Elements["/UF"] = new PdfString(bsEmbeddedName, PdfStringEncoding.Unicode);
            filespecDictionary.Elements["/F"] = new PdfString(bsEmbeddedName, PdfStringEncoding.RawEncoding);
            filespecDictionary.Elements["/EF"] = fileDictionary;
            if (!string.IsNullOrEmpty(bsDescription))
            {
                filespecDictionary.Elements["/Desc"] = new PdfString(bsDescription);
            }
            if (!string.IsNullOrEmpty(bsRelationShip))
            {
                filespecDictionary.Elements["/AFRelationship"] = new PdfName(bsRelationShip);
            }
            m_pdfDocument.Internals.AddObject(filespecDictionary);
            if (m_EmbeddedFileReferences == null)
            {
                m_EmbeddedFileReferences = new Dictionary<string, PdfItem>();
            }
            // Only the filespec reference is kept; CommitAndClose later places it in the name tree
            // and the /AF array.
            m_EmbeddedFileReferences.Add(bsEmbeddedName, filespecDictionary.Reference);
            return true;
        }

        /// <summary>
        /// Appends a new version of object nObject, a /Metadata stream, with its xref section and a
        /// trailer that points back at the file's last one (PDF incremental update).
        /// </summary>
        private void AppendStreamUpdate(int nObject, byte[] content)
        {
            // Works on the saved file; only its last 1024 bytes are searched for the final
            // "trailer" and "startxref" keywords.
            byte[] file = File.ReadAllBytes(m_FileName);
            int nTail = Math.Min(1024, file.Length);
            string tail = Encoding.ASCII.GetString(file, file.Length - nTail, nTail);
            int nTrailer = tail.LastIndexOf("trailer");
            int nStartXref = tail.LastIndexOf("startxref");
            // Takes the text between "trailer" (7 characters) and "startxref", then cuts before
            // its last ">>" so the dictionary is still open for the /Prev entry added below.
            string trailer = tail.Substring(nTrailer + 7, nStartXref - nTrailer - 7);
            trailer = trailer.Substring(0, trailer.LastIndexOf(">>")).Trim();
            // The text after "startxref" (9 characters) without "%%EOF" is the previous xref
            // offset, which becomes /Prev.
            string prev = tail.Substring(nStartXref + 9).Replace("%%EOF", "").Trim();
            using (FileStream fs = new FileStream(m_FileName, FileMode.Append))
            {
                // The object header begins one byte after the current end because a newline is
                // written first, and the xref entry must point at "N 0 obj".
                long nObjectPos = fs.Length + 1;
                byte[] head = Encoding.ASCII.GetBytes("\n" + nObject + " 0 obj\n<</Type/Metadata/Subtype/XML/Length " + content.Length + ">>\nstream\n");
                fs.Write(head, 0, head.Length);
                fs.Write(content, 0, content.Length);
                byte[] end = Encoding.ASCII.GetBytes("\nendstream\nendobj\n");
                fs.Write(end, 0, end.Length);
                // Position where the new xref section starts; startxref in the new trailer points
                // here.
                long nXref = fs.Position;
                // The xref holds the free-list head and one subsection for nObject, e.g. object 12
                // at offset 48211 gives "12 1" then "0000048211 00000 n ", each entry 20 bytes
                // with its newline.
                byte[] xref = Encoding.ASCII.GetBytes("xref\n0 1\n0000000000 65535 f \n" + nObject + " 1\n" + nObjectPos.ToString("D10") +
                    " 00000 n \ntrailer\n" + trailer + "/Prev " + prev + ">>\nstartxref\n" + nXref + "\n%%EOF\n");
                fs.Write(xref, 0, xref.Length);
            }
        }

        public XPen getSolidPen(int rgbColor, double sizePixel)
        {
            // Key joins colour and pixel width, e.g. 0xA0A0A0 at 1 gives "C10526880_S1".
            string sKey = "C" + rgbColor.ToString() + "_S" + sizePixel.ToString();
            if(m_SolidPens == null)
            {
                m_SolidPens = new Dictionary<string, XPen>();
            }
            if (!m_SolidPens.ContainsKey(sKey))
            {
                // Converts pixels at 96 per inch to points, e.g. 1 px gives 0.75 pt.
                double sizePoint = sizePixel / 96 * 72;
                // Colour is packed 0xRRGGBB; any bits above 24 are masked off.
                byte r = (byte)((rgbColor & 0xff0000) >> 16);
                byte g = (byte)((rgbColor & 0x00ff00) >> 8);
                byte b = (byte)((rgbColor & 0x0000ff) >> 0);
                XColor col = XColor.FromArgb(r, g, b);
                m_SolidPens.Add(sKey, new XPen(col, sizePoint));
            }
            return m_SolidPens[sKey];
        }
        public XBrush getSolidBrush(int rgbColor)
        {
            // Colour 0 returns the shared black brush and creates no cache entry.
            if (rgbColor == 0)
            {
                return XBrushes.Black;
            }
            string sKey = "C" + rgbColor.ToString();
            if(m_SolidBrushs == null)
            {
                m_SolidBrushs = new Dictionary<string, XBrush>();
            }
            if (!m_SolidBrushs.ContainsKey(sKey))
            {
                byte r = (byte)((rgbColor & 0xff0000) >> 16);
                byte g = (byte)((rgbColor & 0x00ff00) >> 8);
                byte b = (byte)((rgbColor & 0x0000ff) >> 0);
                XBrush x = new XSolidBrush(XColor.FromArgb(r, g, b));
                m_SolidBrushs.Add(sKey, x);
            }
            return m_SolidBrushs[sKey];
        }
        public XFont getFont(string bsName, double emSize, belveVel_FontStyle fontStyle)
        {
            // Key is name plus " bold"/" italic" plus size, e.g. "Arial bold,10"; only the Bold
            // and Italic flags select the font, and other style flags are drawn by the page.
            string sKey = bsName;
            if((fontStyle & belveVel_FontStyle.Bold) == belveVel_FontStyle.Bold)
            {
                sKey += " bold";
            }
            if((fontStyle & belveVel_FontStyle.Italic) == belveVel_FontStyle.Italic)
            {
                sKey += " italic";
            }
            sKey += "," + emSize.ToString();
            if(m_Fonts == null)
            {
                m_Fonts = new Dictionary<string, XFont>();
            }
            if (!m_Fonts.ContainsKey(sKey))
            {
                XFontStyleEx f = XFontStyleEx.Regular;
                if((fontStyle & belveVel_FontStyle.Bold) == belveVel_FontStyle.Bold)
                {
                    f |= XFontStyleEx.Bold;
                }
                if ((fontStyle & belveVel_FontStyle.Italic) == belveVel_FontStyle.Italic)
                {
                    f |= XFontStyleEx.Italic;
                }
                XPdfFontOptions fo = XPdfFontOptions.UnicodeDefault;
                m_Fonts.Add(sKey, new XFont(bsName, emSize, f, fo));
            }
            return m_Fonts[sKey];
        }
        public XImage getImage(string bsFileName)
        {
            // The lower-cased path is the key, so paths differing only in case share one image.
            string sKey = bsFileName.ToLower();
            if(m_Images == null)
            {
                m_Images = new Dictionary<string, XImage>();
            }
            if (!m_Images.ContainsKey(sKey))
            {
                try
                {
                    XImage img = XImage.FromFile(bsFileName);
                    img.Interpolate = false;
                    m_Images.Add(sKey, img);
                }
                catch (Exception)
                {
                    // A file that cannot be loaded is cached as null, so it is not retried and
                    // callers must test for null.
                    m_Images.Add(sKey, null);
                }
            }
            return m_Images[sKey];
        }
    }
}
