/*
 * Builds one fixed page of an XPS document by collecting FixedPage markup in a string buffer and
 * writing it through the page writer when CommitAndClose is called. Public drawing and text calls
 * take coordinates in pixels or centimetres, convert them to 96-DPI pixels, and append Path or
 * Glyphs elements. Fonts and images are looked up in this page's map first, then in the document's
 * shared map, and are copied into the package only when neither has them. Later pages then add
 * just a resource link to a file that is already embedded. A text cursor, margins, font, pitch,
 * line space and colour form the state that TypeText and DrawText read and advance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Windows.Xps.Packaging;
using System.IO;              // file access, memory streams
using System.Drawing;         // image analysis
using System.Drawing.Imaging; // image analysis
using System.Text;            // for Stringbuilder
using belveVel.Interfaces;





namespace belveVel.Xps
{

    internal sealed class CXpsDocumentPage : IbelveVel_DocumentPage
    {
        /// <summary>
        /// Owner document; its FontMap, ImageMap and default font are shared by every page built
        /// for it.
        /// </summary>
        private CXpsDocument m_Document;
        private IXpsFixedPageWriter m_PageWriter;
        /// <summary>
        /// FixedPage markup appended by every drawing call; only CommitAndClose writes it to the
        /// package, so anything appended after that call is not written.
        /// </summary>
        private StringBuilder m_Contents;
        /// <summary>
        /// Fonts already registered as resources of this page, keyed by Global.MakeFontKey(alias,
        /// false, false); the entries are the same objects held in the document's FontMap.
        /// </summary>
        private Dictionary<string, XpsFontMapEntry> m_Fontlist2;
        /// <summary>
        /// Images referenced by this page, keyed by the file name exactly as passed in; the entries
        /// are shared with the document's ImageMap.
        /// </summary>
        private Dictionary<string, XpsImageMapEntry> m_ImageMap;

        /// <summary>
        /// Page size in pixels at 96 per inch, as written into the FixedPage Width and Height
        /// attributes.
        /// </summary>
        private double m_pxWidth;
        private double m_pxHeight;
        /// <summary>
        /// When true, public coordinates, margins and line space are centimetres and pass through
        /// Px and PublicValue; otherwise callers work in pixels directly.
        /// </summary>
        private bool m_bUseCmAsMetric;

        /// <summary>
        /// Text colour as an integer in 0xRRGGBB form, turned into a colour string by GetColor at
        /// output time.
        /// </summary>
        private int m_SelectedColor;
        private string m_SelectedFont;
        private double m_SelectedPitch;  // auch in pt
        /// <summary>
        /// Full style flags of the selected font; bold and italic are already part of the
        /// m_SelectedFont alias, while underline and strikeout are drawn as separate lines by
        /// _OutText.
        /// </summary>
        private belveVel_FontStyle m_FontStyle;
        /// <summary>
        /// Line advance in pixels, added to m_CurrentY on every line feed.
        /// </summary>
        private double m_SelectedLineSpace;
        /// <summary>
        /// Text cursor in pixels; Y is the text baseline, because it is passed as the Glyphs
        /// OriginY.
        /// </summary>
        private double m_CurrentX;
        private double m_CurrentY;
        /// <summary>
        /// Both margins are absolute x positions in page pixels; the right margin is not a distance
        /// from the right edge.
        /// </summary>
        private double m_LeftMargin;
        private double m_RightMargin;

        /// <summary>
        /// If true, CommitAndClose adds the grey marker lines just before the page is closed.
        /// </summary>
        private bool m_bDrawMarker;
        /// <summary>
        /// Passed to FormattedText whenever CalcTextWidth or CalcTextHeight measure text.
        /// </summary>
        private double m_PixelsPerDip;

        public CXpsDocumentPage(CXpsDocument oDoc, IXpsFixedPageWriter oPageWriter,
                                double pxWidth, double pxHeight, bool bMarker,bool bUseCmAsMetric)
        {
            m_bUseCmAsMetric = bUseCmAsMetric;
            m_Document = oDoc;
            m_PageWriter = oPageWriter;
            m_Contents = new StringBuilder();
            m_Fontlist2 = new Dictionary<string, XpsFontMapEntry>();
            m_ImageMap = new Dictionary<string, XpsImageMapEntry>();
            m_pxHeight = pxHeight;
            m_pxWidth = pxWidth;
            m_bDrawMarker = bMarker;
            m_PixelsPerDip = 96;


            // von Anfang an Farbe schwarz
            // Feststellen, welche voreingestellten Schriften grundsätzlich zur Verfuegung stehen
            // und auswaehlen eines Standardschriftnamens
            // in m_SelectedFont wird zunaechst der Schriftname uebergeben,
            // falls nicht vorhanden wird versucht 'Courier New' zu waehlen
            // falls nicht vorhanden wird versucht 'Arial' zu waehlen
            // falls nicht vorhanden wird 1. True Type Font uebernommen
            // falls nicht vorhanden wird Unknown Font aversucht
            // falls nicht vorhanden wird die ansonsten die vorhandene Schrift an sich resuliert

            m_Contents.AppendFormat("<FixedPage Width=\"{0}\" Height=\"{1}\" ", Global.DoubleToString(pxWidth), Global.DoubleToString(pxHeight));
            // The FixedPage start tag is opened here and closed only in CommitAndClose, so every
            // element appended in between becomes page content.
            m_Contents.AppendLine("xmlns=\"http://schemas.microsoft.com/xps/2005/06\" xml:lang=\"und\">");

            // Font fallback chain: the document default, then the name from GetNameOfCourier, then
            // Arial, then the first TrueType font found, registered under the alias "Unknown
            // Font". If no TrueType font is found, m_SelectedFont remains "Arial".
            m_SelectedFont = m_Document.GetDefaultFont();
            if (!RegisterFontRessource(m_SelectedFont)) // auch AddFont wenn noch nicht im Doc vorhanden
            {
                m_SelectedFont = m_Document.GetNameOfCourier();
                if (!RegisterFontRessource(m_SelectedFont))
                {
                    m_SelectedFont = "Arial";    // Notanker: zumindest unter Windows vorhanden   
                    if (!RegisterFontRessource(m_SelectedFont))
                    {
                        EnumFontFileReference oFonts = EnumFontFileReference.EnumFonts(false);
                        for (int i = 0; i < oFonts.GetCount(); i++)
                        {
                            if (oFonts.GetFontEntry(i).IsTrueType())
                            {
                                m_SelectedFont = "Unknown Font";
                                RegisterFontRessource(m_SelectedFont, oFonts.GetFontEntry(i).GetFileName());
                                break;
                            }
                        }
                    }
                }
                // Reached only when the first choice failed; the final choice becomes the document
                // default, so later pages and lookups of unknown aliases start from it.
                m_Document.SetDefaultFont(m_SelectedFont);
            }


            // Initialisierung der Textwerte
            m_LeftMargin = Global.Cm2Px(2.0);
            // The right margin sits 1 cm in from the page width; the left margin is 2 cm from the
            // left edge.
            m_RightMargin = m_pxWidth - Global.Cm2Px(1.0);
            m_SelectedPitch = 12;  // Pitch 12pt
            m_FontStyle = belveVel_FontStyle.belveVel_FontStyle__Regular;
            // Stored as a pixel value, the same unit that SelectLineSpace produces through Px.
            m_SelectedLineSpace = 16;   //16pt (mind. aber 12pt)
            m_SelectedColor = 0; // Schwarz

            m_CurrentX = m_LeftMargin;
            // Must follow the line space assignment, because the first baseline is computed from
            // m_SelectedLineSpace.
            SetCurrentYByLineNo(1);

        }

        /// <summary>
        /// Converts a public value to pixels: centimetres go through Global.Cm2Px when
        /// m_bUseCmAsMetric is set; pixel values pass through unchanged.
        /// </summary>
        private double Px(double dPublicValue)
        {
            if (m_bUseCmAsMetric)
                return Global.Cm2Px(dPublicValue);
            return dPublicValue;
        }

        /// <summary>
        /// Converts pixels back for values returned to callers, at 96 px per 2.54 cm: 96 px become
        /// 2.54, and 378 px become about 10.0.
        /// </summary>
        private double PublicValue(double dPx)
        {
            if (m_bUseCmAsMetric)
                return 2.54 * dPx / 96;
            return dPx;
        }



        // Px = Pt * 1/72inch * (3px/4) = Pt*96/72
        private static double Pt2Px(double Pt)
        {
            // Example: 12 pt gives 16 px and 9 pt gives 12 px.
            return Pt * 96 / 72;
        }


        private Dictionary<string, XpsFontMapEntry> GetFontList()
        {
            return m_Fontlist2;
        }


        // _xxx Raw Funktionen - keine Cm<->Px  Umrechnung

        private void _DrawSolidLine_(double xStart, double yStart, double xEnd, double yEnd, string sColor)
        {
            // Emits an open, stroked two-point path; the coordinates are already pixels and sColor
            // is an XPS colour string.
            m_Contents.AppendFormat("<Path><Path.Stroke><SolidColorBrush Color=\"{0}\" />",sColor);
            m_Contents.Append("</Path.Stroke><Path.Data><PathGeometry>");
            m_Contents.AppendFormat("<PathFigure StartPoint=\"{0},{1}\" IsClosed=\"false\">", Global.DoubleToString(xStart), Global.DoubleToString(yStart));
            m_Contents.AppendFormat("<PolyLineSegment Points=\"{0},{1}\" />", Global.DoubleToString(xEnd), Global.DoubleToString(yEnd));
            m_Contents.AppendLine("</PathFigure></PathGeometry></Path.Data></Path>");
        }      
        private void _DrawSolidRect_(double xStart, double yStart, double xEnd, double yEnd, string sColor)
        {
            m_Contents.AppendFormat("<Path><Path.Stroke><SolidColorBrush Color=\"{0}\" />", sColor);
            m_Contents.Append("</Path.Stroke><Path.Data><PathGeometry>");
            m_Contents.AppendFormat("<PathFigure StartPoint=\"{0},{1}\" IsClosed=\"true\">", Global.DoubleToString(xStart), Global.DoubleToString(yStart));
            // The points run to (xEnd,yStart), (xEnd,yEnd) and (xStart,yEnd), and IsClosed returns
            // to the start, so any two opposite corners give an axis-aligned rectangle.
            m_Contents.AppendFormat("<PolyLineSegment Points=\"{2},{1} {2},{3} {0},{3}\" />",
                          Global.DoubleToString(xStart), Global.DoubleToString(yStart), Global.DoubleToString(xEnd), Global.DoubleToString(yEnd));
            m_Contents.AppendLine("</PathFigure></PathGeometry></Path.Data></Path>");
        }

        private void _FillSolidRect_(double xStart, double yStart, double xEnd, double yEnd, string sColor)
        {
            // Same geometry as _DrawSolidRect_, but the brush goes into Path.Fill, so the
            // rectangle is filled and has no outline.
            m_Contents.AppendFormat("<Path><Path.Fill><SolidColorBrush Color=\"{0}\" />", sColor);
            m_Contents.Append("</Path.Fill><Path.Data><PathGeometry>");
            m_Contents.AppendFormat("<PathFigure StartPoint=\"{0},{1}\" IsClosed=\"true\">", Global.DoubleToString(xStart), Global.DoubleToString(yStart));
            m_Contents.AppendFormat("<PolyLineSegment Points=\"{2},{1} {2},{3} {0},{3}\" />",
                          Global.DoubleToString(xStart), Global.DoubleToString(yStart), Global.DoubleToString(xEnd), Global.DoubleToString(yEnd));
            m_Contents.AppendLine("</PathFigure></PathGeometry></Path.Data></Path>");
        }

        private void _OutText(string strText, string strFontAlias, double x, double y, double emSize, string sColor, belveVel_FontStyle orgStyle)
        {

            // Text that is empty or made only of spaces produces neither a Glyphs element nor
            // underline or strike lines.
            if (strText.Replace(" ", "") != "")
            {
                XpsFontMapEntry oFontMapEntry = GetFontMapEntryByAlias(strFontAlias);
                // If no font entry is found, the glyphs are skipped, but underline and strike
                // lines below are still drawn.
                if (oFontMapEntry != null)
                {
                    // In XPS markup a leading "{}" is the escape sequence of UnicodeString and is
                    // not rendered, so the text appears unchanged.
                    string strUniCodeString = "{}" + strText;               // wichtig, ansonsten erfolgt bei Punkt und Komma keine Ausgabe
                    m_Contents.AppendFormat("<Glyphs Fill=\"{0}\" ", sColor);
                    m_Contents.AppendFormat("FontRenderingEmSize=\"{0}\" ", Global.DoubleToString(emSize));
                    m_Contents.AppendFormat("StyleSimulations=\"{0}\" ", oFontMapEntry.GetSimulations());
                    m_Contents.AppendFormat("OriginX=\"{0}\" ", Global.DoubleToString(x));
                    m_Contents.AppendFormat("OriginY=\"{0}\" ", Global.DoubleToString(y));
                    m_Contents.AppendFormat("FontUri=\"{0}\" ", oFontMapEntry.GetFontUri().ToString());
                    m_Contents.AppendFormat("{0}/>", Global.MakeXmlAttribute("UnicodeString", strUniCodeString));
                    m_Contents.AppendLine();
                }
                if ((orgStyle & (belveVel_FontStyle.belveVel_FontStyle__Underline | belveVel_FontStyle.belveVel_FontStyle__Strikeout)) != 0)  // Unterstreichung oder durchgestrichen
                {
                    double dTextHeight = CalcTextHeight(strText, strFontAlias, emSize);
                    double dTextWidth = CalcTextWidth(strText, strFontAlias, emSize);
                    // Strike line offset from the baseline: for a measured height of 20 px it is
                    // 0.5 - 6 = -5.5, i.e. 5.5 px above the baseline. The underline is later set
                    // 1.5 px below the baseline.
                    double yLine = 0.5 - dTextHeight * 0.30;
                    if ((orgStyle & belveVel_FontStyle.belveVel_FontStyle__Strikeout) == belveVel_FontStyle.belveVel_FontStyle__Strikeout)
                        _DrawSolidLine_(x, y + yLine, x + dTextWidth, y + yLine, sColor);
                    yLine = 1.5;
                    if ((orgStyle & belveVel_FontStyle.belveVel_FontStyle__Underline) == belveVel_FontStyle.belveVel_FontStyle__Underline)
                        _DrawSolidLine_(x, y + yLine, x + dTextWidth, y + yLine, sColor);
                }
                //Das Einbetten des Strings erfolgt in den Punkten x,y  (nix Px oder Cm Umrechnung)
            }
            
        }

        /// <summary>
        /// Measures rendered width with WPF FormattedText, using the entry's full face name, or the
        /// document default font name when there is no entry. Trailing spaces are counted, so the
        /// cursor advance in TypeText includes them.
        /// </summary>
        private double CalcTextWidth(string strText, string strFontAlias, double emSize)
        {
            XpsFontMapEntry oFontMapEntry = GetFontMapEntryByAlias(strFontAlias);
            Typeface myFont = new Typeface(oFontMapEntry!=null ? oFontMapEntry.GetFullFontName() : m_Document.GetDefaultFont());
            System.Windows.Media.Brush mybrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            // Berechnung der Schreibbreite des Textes
            FormattedText ft = new FormattedText(strText, CultureInfo.InvariantCulture,
                                                 FlowDirection.LeftToRight, myFont,
                                                 emSize, mybrush, m_PixelsPerDip);

            return ft.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// Line height from FormattedText with the same font choice as CalcTextWidth; it is used
        /// only to place the strike line.
        /// </summary>
        private double CalcTextHeight(string strText, string strFontAlias, double emSize)
        {
            XpsFontMapEntry oFontMapEntry = GetFontMapEntryByAlias(strFontAlias);
            Typeface myFont = new Typeface(oFontMapEntry != null ? oFontMapEntry.GetFullFontName() : m_Document.GetDefaultFont());
            System.Windows.Media.Brush mybrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
            FormattedText ft = new FormattedText(strText, CultureInfo.InvariantCulture,
                                                 FlowDirection.LeftToRight, myFont,
                                                 emSize, mybrush, m_PixelsPerDip);
            return ft.Height;
        }

        /// <summary>
        /// Checks the page map first, then tries to register the alias, which may take it from the
        /// document or embed a new file. If both fail, the lookup is repeated recursively with the
        /// document default font alias.
        /// </summary>
        private XpsFontMapEntry GetFontMapEntryByAlias(string strAlias)
        {
            string sKey = Global.MakeFontKey(strAlias, false, false);
            if (GetFontList().ContainsKey(sKey))
                return GetFontList()[sKey];
            if (RegisterFontRessource(strAlias))
            {
                if (GetFontList().ContainsKey(sKey))
                    return GetFontList()[sKey];
            }
            return GetFontMapEntryByAlias(m_Document.GetDefaultFont());
        }


        /// <summary>
        /// Makes an alias usable on this page and reports success. If the page has it, nothing is
        /// done; if the document has it, only a resource link is added. Otherwise a font file is
        /// found, by nearest installed font or from strSourceFileName, copied into the package and
        /// recorded in both maps.
        /// </summary>
        private bool RegisterFontRessource(string strAlias, string strSourceFileName = null)
        {
            string sKey = Global.MakeFontKey(strAlias, false, false);
            if (GetFontList().ContainsKey(sKey))
                return true;
            if (m_Document.FontMap.ContainsKey(sKey))
            {
                XpsFontMapEntry oFontMapEntry = m_Document.FontMap[sKey];
                GetFontList().Add(sKey, oFontMapEntry);
                // Es müssen nur die Ressourcen in der page registriert werden. 
                // Die Font Datei kommt schon aus _rels/.rels
                m_PageWriter.AddResource(typeof(XpsFont), oFontMapEntry.GetFontUri());
                return true;
            }

            XpsFontMapEntry oNewEntry = (strSourceFileName != null) ?
                                            new XpsFontMapEntry(strAlias, strSourceFileName) :
                                            new XpsFontMapEntry(strAlias);
            if (oNewEntry.GetFontFileName() == null)
                return false;       // do not find this font file
            try
            {
                // The font file bytes are copied unchanged into a new font part; both streams are
                // closed before Commit, and the part Uri is stored only after Commit.
                Stream source = File.OpenRead(oNewEntry.GetFontFileName());
                XpsFont myFont = m_PageWriter.AddFont(false);
                Stream destination = myFont.GetStream();
                Global.CopyStream(destination, source);
                source.Close();
                destination.Close();
                myFont.Commit();
                oNewEntry.SetFontUri(myFont.Uri);
                GetFontList().Add(sKey, oNewEntry);
                m_Document.FontMap.Add(sKey, oNewEntry);
                // The first font embedded in the document becomes its default, which gives
                // GetFontMapEntryByAlias a fallback target.
                if (m_Document.FontMap.Count == 1)
                    m_Document.SetDefaultFont(oNewEntry.GetAlias());
                return true;
            }
            catch (Exception)      // Zeichenkonvertierung nicht gelungen
            {
                // A failure before the maps are updated leaves the alias unregistered, so a later
                // call tries the embedding again.
                return false;
            }
        }

        private XpsImageMapEntry GetImageLink(string OrgFileName)
        {
            if (m_ImageMap.ContainsKey(OrgFileName))
                return m_ImageMap[OrgFileName];
            if (m_Document.ImageMap.ContainsKey(OrgFileName))
            {
                m_PageWriter.AddResource(typeof(XpsImage), m_Document.ImageMap[OrgFileName].m_Uri);
                m_ImageMap.Add(OrgFileName, m_Document.ImageMap[OrgFileName]);
                return m_ImageMap[OrgFileName];
            }

            string sMime = Global.GetMimeType(OrgFileName);
            if (sMime.Substring(0, 6) != "image/")       // no image
                return null;

            Stream stream = null;
            
            try
            {
                stream = File.OpenRead(OrgFileName);
            }
            catch (Exception)
            {                               // cast to Exception OK,  because any error causes an exit
                return null;
            }

            Bitmap oBitmap = null;

            // Decoding with System.Drawing checks that the content really is an image, whatever
            // its extension, and supplies the pixel size and resolution used below.
            try
            {
                // Die Dateneinbindung verursacht den größten Aufwand
                oBitmap = new Bitmap(stream);
            }
            catch (Exception)
            {                               // cast to Exception OK,  because any error causes an exit
                stream.Close();
                return null;
            }
            // Entspricht die Dateiart den WindowsPresentation unterstützten Typen ?
            // Sicherheitsabfrage eines umbenanten DLL,EXE,DOC oder PDF in Bilddatei
            int iWidth = (int)(oBitmap.Width * 96 / oBitmap.HorizontalResolution);
            int iHeight = (int)(oBitmap.Height * 96 / oBitmap.VerticalResolution);
            try
            {
                // First attempt: the original bytes are embedded under the detected MIME type; any
                // exception here falls through to PNG re-encoding.
                XpsImage image = m_PageWriter.AddImage(sMime);
                Stream dest = image.GetStream();
                Global.CopyStream(dest, stream);
                stream.Close();
                dest.Close();
                image.Commit();
                m_Document.ImageMap.Add(OrgFileName, new XpsImageMapEntry(image.Uri, iWidth, iHeight, sMime));
                m_ImageMap.Add(OrgFileName, m_Document.ImageMap[OrgFileName]);
                return m_ImageMap[OrgFileName];
            }
            catch (Exception)
            {                                // default enconding not an Image
            }
            // nicht im Standard, deswegen Umwandlung in Png
            sMime = "image/png";
            // Second attempt: the already decoded bitmap is re-encoded as PNG, so a format the
            // first attempt could not store still ends up as an image part.
            try
            {
                XpsImage image = m_PageWriter.AddImage(sMime);
                Stream dest = image.GetStream();
                oBitmap.Save(dest, ImageFormat.Png);
                stream.Close();
                dest.Close();
                image.Commit();
                m_Document.ImageMap.Add(OrgFileName, new XpsImageMapEntry(image.Uri, iWidth, iHeight, sMime));
                m_ImageMap.Add(OrgFileName, m_Document.ImageMap[OrgFileName]);
                return m_ImageMap[OrgFileName];
            }
            catch (Exception)                  // no any standard enconding
            {                                  // cast to Exception OK,  because any error causes an exit
                stream.Close();
            }
            return null;                     // not convertable
        }

        /// <summary>
        /// Splits 0xRRGGBB into bytes: 0x336699 gives red 0x33 (51), green 0x66 (102) and blue 0x99
        /// (153), which Global.RgbToString then formats.
        /// </summary>
        private string GetColor(int nColor)
        {
            int iBlue = (nColor & 255);
            int iGreen = (nColor & 65280) >> 8;
            int iRed = (nColor & 16711680) >> 16;
            return Global.RgbToString(iRed, iGreen, iBlue);
        }

        /// <summary>
        /// Page size in public units; in centimetre mode a page 794 px wide reports about 21.0.
        /// </summary>
        public double GetWidth()
        {
            return PublicValue(m_pxWidth);
        }

        public double GetHeight()
        {
            return PublicValue(m_pxHeight);
        }

        /// <summary>
        /// Like the other Select methods, this stores the new value and returns the previous one,
        /// so callers can restore it afterwards.
        /// </summary>
        public int SelectTextColor(int newColor)
        {
            int previous = m_SelectedColor;
            m_SelectedColor = newColor;
            return previous;
        }

        /// <summary>
        /// Bold and italic are encoded into the alias: Arial with Bold and Italic becomes "Arial
        /// bold italic", which RegisterFontRessource resolves to the nearest installed face. On
        /// failure, font, pitch and style stay unchanged. A pitch of zero or less keeps the current
        /// pitch.
        /// </summary>
        public bool SelectFont(string newFont, double pt_newPitch,belveVel_FontStyle fontStyle)
        {
            if ((fontStyle & belveVel_FontStyle.belveVel_FontStyle__Bold) == belveVel_FontStyle.belveVel_FontStyle__Bold)
                newFont += " bold";
            if ((fontStyle & belveVel_FontStyle.belveVel_FontStyle__Italic) == belveVel_FontStyle.belveVel_FontStyle__Italic)
                newFont += " italic";
            if (RegisterFontRessource(newFont))
            {
                m_SelectedFont = newFont;
                if (pt_newPitch > 0)
                    m_SelectedPitch = pt_newPitch;
                m_FontStyle = fontStyle;
                return true;
            }
            return false;
        }

        public double SelectLineSpace(double newLineSpace)
        {
            double previous = m_SelectedLineSpace;
            // A value of zero or less leaves the line space unchanged but still returns the
            // current one.
            if (newLineSpace > 0)
                m_SelectedLineSpace = Px(newLineSpace);
            return PublicValue(previous);
        }

        public double GetLineSpace()
        {
            return PublicValue(m_SelectedLineSpace);
        }

        public double SelectCurrentY(double newY)
        {
            double previous = m_CurrentY;
            m_CurrentY = Px(newY);
            return PublicValue(previous);
        }
        public double GetCurrentX()
        {
            return PublicValue(m_CurrentX);
        }

        public double SelectCurrentX(double newX)
        {
            double previous = m_CurrentX;
            m_CurrentX = Px(newX);
            return PublicValue(previous);
        }

        public double GetCurrentY()
        {
            return PublicValue(m_CurrentY);
        }


        public double GetLeftMargin()
        {
            return PublicValue(m_LeftMargin);
        }

        public void SetLeftMargin(double dMargin)
        {
            m_LeftMargin = Px(dMargin);
        }

        public double GetRightMargin()
        {
            return PublicValue(m_RightMargin);
        }

        public void SetRightMargin(double dMargin)
        {
            m_RightMargin = Px(dMargin);
        }

        public void SetCurrentYByLineNo(int nLine)
        {
            m_CurrentY = m_SelectedLineSpace * nLine - ((m_SelectedLineSpace - Pt2Px(12.0)) / 2.0);
        }

        /// <summary>
        /// Finishes the page: optional markers, the closing tag, one raw write of the whole buffer,
        /// then the page commit. It returns false and clears m_Document if either step throws. Call
        /// it once after all drawing, since the buffer is not written again.
        /// </summary>
        public bool CommitAndClose()
        {
            if (m_bDrawMarker)
                _DrawMarker();
            m_Contents.AppendLine("</FixedPage>");
            XmlWriter xmlSeqWriter = m_PageWriter.XmlWriter;
            try
            {
                // XmlWriter.WriteRaw does not escape or check its input, so the buffer must
                // already be well-formed FixedPage markup.
                xmlSeqWriter.WriteRaw(m_Contents.ToString());
            }
            catch (Exception)
            {
                // Exit wenn Fehler beim Schreiben
                xmlSeqWriter.Close();
                m_Document = null;
                return false;
            }
            try
            {
                m_PageWriter.Commit();
            }
            catch (Exception)
            {
                // Exit wenn Fehler beim freigeben
                m_Document = null;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Flows text from the cursor and wraps character by character at the right margin.
        /// Characters collect into a run until a CR, LF, wrap or the end of the text; the run is
        /// then drawn at the cursor, which advances by its width. CR returns to the left margin, LF
        /// moves down one line space, and a wrap does both, so "ab\r\ncd" prints cd at the left
        /// margin of the next line.
        /// </summary>
        public void TypeText(string strText)
        {
            string sSource = (strText != null) ? strText.Replace("\t", "        ") : "";   // Ersetzung der Tabulator durch 8 Leerzeichen   
            int nLen = sSource.Length;
            int nPos = 0;
            StringBuilder oSubText = new StringBuilder("");
            while (nPos < nLen)
            {
                string scC = sSource.Substring(nPos, 1);
                bool bLineFeed = false;
                bool bReturn = false;
                bool bDo = false;
                switch (scC)
                {
                    case "\r":                             // Newline CR 
                        bDo = bReturn = true;
                        nPos++;
                        break;
                    case "\n":                             // Newline LF
                        bDo = bLineFeed = true;
                        nPos++;
                        break;
                    default:
                        if (scC[0] < ' ')               //sonstige nichtdruckbare Zeichen werden einfach ueberlesen
                            nPos++;
                        else
                        {
                            // Width of the run plus the next character, measured from the current
                            // cursor. If that would pass the right margin, the character is not
                            // consumed and a wrap is forced, so it starts the next line.
                            double nWidth = CalcTextWidth(oSubText.ToString() + scC, m_SelectedFont,Pt2Px(m_SelectedPitch));
                            if (m_CurrentX + nWidth > m_RightMargin)
                                bReturn = bLineFeed = bDo = true;
                            else
                            {
                                oSubText.Append(scC);
                                nPos++;
                            }
                        }
                        break;
                }
                if (bDo || (nPos >= nLen))
                {
                    // Drops the consumed prefix, so nPos restarts at 0 on the rest of the text.
                    if (nPos < nLen) // nicht ausgegebener Text bleibt noch uerbrig  
                    {
                        sSource = sSource.Substring(nPos, nLen - nPos);
                        nLen = sSource.Length;
                        nPos = 0;
                    }
                    double nWidth = CalcTextWidth(oSubText.ToString(), m_SelectedFont, Pt2Px(m_SelectedPitch));
                    _OutText(oSubText.ToString(), m_SelectedFont, m_CurrentX, m_CurrentY, Pt2Px(m_SelectedPitch), GetColor(m_SelectedColor), m_FontStyle);
                    // Advances by the width measured before output, so the next run continues
                    // directly after this one.
                    m_CurrentX += nWidth;
                    oSubText.Clear();
                }
                // CR and LF take effect only after the pending run is flushed, so text before them
                // is drawn on the old line.
                if (bReturn)
                    m_CurrentX = m_LeftMargin;
                if (bLineFeed)
                    m_CurrentY+=m_SelectedLineSpace;
            }
        }


        /// <summary>
        /// Public entry point: converts the target box to pixels and draws through _DrawImage2.
        /// </summary>
        public bool DrawImage(string sImageName, double xStart, double yStart, double xEnd, double yEnd,  belveVel_DrawPictureMode nMode)
        {
            return _DrawImage2(sImageName,Px(xStart), Px(yStart), Px(xEnd), Px(yEnd), nMode);
        }

        /// <summary>
        /// Alternative placement: it scales by the smaller of the width and height ratios and
        /// shifts xStart/yStart according to nMode. The Viewport keeps the full box width and
        /// height, starting at the shifted origin.
        /// </summary>
        public bool _DrawImage(string sImageName, double xStart, double yStart, double xEnd, double yEnd, belveVel_DrawPictureMode nMode)
        {
            XpsImageMapEntry oLink = GetImageLink(sImageName);
            if (oLink == null)
                return false;
            double iWidth = oLink.m_Width;
            double iHeight = oLink.m_Height;
            double nWidth = xEnd - xStart;   // verfuegbare Breite
            double nHeight = yEnd - yStart;  // verfuegbare Höhe
            // Berechne, welche Ausdehnung das Bild bekommt. Die groessere Aufloesung gibt dann den Ausschlag
            double ZoomWidth = (nWidth / iWidth);
            double ZoomHeight = (nHeight / iHeight);
            // The smaller ratio keeps the whole image inside the box: a 100x50 image in a 300x300
            // box gives ratios 3 and 6, so 3 is used and the image becomes 300x150.
            double ZoomFactor = (ZoomWidth < ZoomHeight) ? ZoomWidth : ZoomHeight;
            // Bildausdehnung im gezoomten Ziel ...
            iWidth = iWidth * ZoomFactor;
            iHeight = iHeight * ZoomFactor;
            switch (nMode)
            {
                case belveVel_DrawPictureMode.belveVel_DrawPictureMode__stretch_right_bottom:
                    xStart += (nWidth - iWidth);
                    break;
                case belveVel_DrawPictureMode.belveVel_DrawPictureMode__stretch_center_top:
                    xStart += (nWidth - iWidth) / 2;
                    break;
                case belveVel_DrawPictureMode.belveVel_DrawPictureMode__stretch_center_center:
                    xStart += (nWidth - iWidth) / 2;
                    yStart += (nHeight - iHeight) / 2;
                    break;
                default:                                                    // default case only for safing
                    break;
            }
            double viewboxOriginX = 0;
            double viewboxOriginY = 0;

            double viewboxWidth = oLink.m_Width;
            double viewboxHeight = oLink.m_Height;

            double viewportOriginX = xStart;
            double viewportOriginY = yStart;

            double viewportWidth = nWidth;
            double viewportHeight = nHeight;


            m_Contents.Append("<Path><Path.Fill>");
            m_Contents.AppendFormat("<ImageBrush ImageSource=\"{0}\" TileMode=\"None\" ",oLink.m_Uri);
            m_Contents.AppendFormat("Viewbox=\"{0},{1},{2},{3}\" ",viewboxOriginX, viewboxOriginY, viewboxWidth, viewboxHeight);
            m_Contents.Append("ViewboxUnits=\"Absolute\" ");
            m_Contents.AppendFormat("Viewport=\"{0},{1},{2},{3}\" ", Global.DoubleToString(viewportOriginX), Global.DoubleToString(viewportOriginY), 
                                                                    Global.DoubleToString(viewportWidth), Global.DoubleToString(viewportHeight));
            m_Contents.Append("ViewportUnits=\"Absolute\" />");
            m_Contents.Append("</Path.Fill><Path.Data><PathGeometry>");
                m_Contents.AppendFormat("<PathFigure StartPoint=\"{0},{1}\" IsClosed=\"true\">", Global.DoubleToString(xStart), Global.DoubleToString(yStart));
                m_Contents.AppendFormat("<PolyLineSegment Points=\"{2},{1} {2},{3} {0},{3}\" />",
                              Global.DoubleToString(xStart), Global.DoubleToString(yStart), Global.DoubleToString(xEnd), Global.DoubleToString(yEnd));
                m_Contents.AppendLine("</PathFigure></PathGeometry></Path.Data></Path>");
            return true;
        }
        /// <summary>
        /// Draws an image into the pixel box (xStart,yStart)-(xEnd,yEnd) and keeps its aspect
        /// ratio. Returns false if the image cannot be resolved, or if the box or the image has no
        /// positive size.
        /// </summary>
        public bool _DrawImage2(string sImageName, double xStart, double yStart, double xEnd, double yEnd, belveVel_DrawPictureMode nMode)
        {

            XpsImageMapEntry oLink = GetImageLink(sImageName);
            if (oLink == null)
                return false;

            double xCalcStart = xStart;
            double yCalcStart = yStart;

            double xCalcWidth = xEnd - xStart;
            double yCalcHeight = yEnd - yStart;

            double viewportOriginX = 0;
            double viewportOriginY = 0;

            // Image size in 96-DPI pixels from GetImageLink; it is used as the absolute Viewbox,
            // i.e. the whole image.
            double viewportWidth = oLink.m_Width;
            double viewportHeight = oLink.m_Height;

            if ((xCalcWidth <= 0) || (yCalcHeight <= 0) || (viewportWidth <= 0) || (viewportHeight <= 0))
                return false;

            // The smaller scale decides: the other dimension of the target is shrunk to image size
            // times that scale, and nMode decides where the shrunk dimension sits.
            double scaleX = xCalcWidth / viewportWidth;
            double scaleY = yCalcHeight / viewportHeight;

            switch (nMode)
            {
                case belveVel_DrawPictureMode.belveVel_DrawPictureMode__stretch_center_center:
                    // Example: a 200x100 box and a 100x100 image give scaleX 2 and scaleY 1. The
                    // width becomes 100 and the start moves to xStart + 50, centring it; a taller
                    // box is centred vertically instead.
                    if (scaleY > scaleX)
                    {
                        double t = yCalcStart + yCalcHeight / 2;
                        yCalcHeight = viewportHeight * scaleX;
                        yCalcStart = t - yCalcHeight / 2;
                    }
                    else
                    {
                        double t = xCalcStart + xCalcWidth / 2;
                        xCalcWidth = viewportWidth * scaleY;
                        xCalcStart = t - xCalcWidth / 2;
                    }
                    break;
                // Horizontally centred when the width is shrunk; when the height is shrunk, the
                // image keeps the top edge of the box.
                case belveVel_DrawPictureMode.belveVel_DrawPictureMode__stretch_center_top:
                    if (scaleY > scaleX)
                    {
                        yCalcHeight = viewportHeight * scaleX;
                    }
                    else
                    {
                        double t = xCalcStart + xCalcWidth / 2;
                        xCalcWidth = viewportWidth * scaleY;
                        xCalcStart = t - xCalcWidth / 2;
                    }
                    break;
                // When the width is shrunk, the image is anchored at the right edge: a 100x100
                // image in a 200x100 box starts at xStart + 100. When the height is shrunk, the
                // top edge is kept.
                case belveVel_DrawPictureMode.belveVel_DrawPictureMode__stretch_right_bottom:
                    if (scaleY > scaleX)
                    {
                        yCalcHeight = viewportHeight * scaleX;
                    }
                    else
                    {
                        double t = xCalcStart + xCalcWidth;
                        xCalcWidth = viewportWidth * scaleY;
                        xCalcStart = t - xCalcWidth;
                    }
                    break;
                // Any other mode keeps the top-left corner and shrinks only the width or only the
                // height.
                default:
                    if (scaleY > scaleX)
                    {
                        yCalcHeight = viewportHeight * scaleX;
                    }
                    else
                    {
                        xCalcWidth = viewportWidth * scaleY;
                    }
                    break;
            }

            m_Contents.Append("<Path><Path.Fill>");
            m_Contents.AppendFormat("<ImageBrush ImageSource=\"{0}\" TileMode=\"None\" ", oLink.m_Uri);
            m_Contents.AppendFormat("Viewbox=\"{0},{1},{2},{3}\" ", viewportOriginX, viewportOriginY, viewportWidth, viewportHeight);
            m_Contents.Append("ViewboxUnits=\"Absolute\" ");
            m_Contents.AppendFormat("Viewport=\"{0},{1},{2},{3}\" ", Global.DoubleToString(xCalcStart), Global.DoubleToString(yCalcStart), Global.DoubleToString(xCalcWidth), Global.DoubleToString(yCalcHeight));
            m_Contents.Append("ViewportUnits=\"Absolute\" />");
            m_Contents.Append("</Path.Fill><Path.Data><PathGeometry>");
            // The path still covers the whole requested box; with TileMode None the brush paints
            // only the Viewport area, so the rest of the box stays transparent.
            m_Contents.AppendFormat("<PathFigure StartPoint=\"{0},{1}\" IsClosed=\"true\">", Global.DoubleToString(xStart), Global.DoubleToString(yStart));
            m_Contents.AppendFormat("<PolyLineSegment Points=\"{2},{1} {2},{3} {0},{3}\" />",
                          Global.DoubleToString(xStart), Global.DoubleToString(yStart), Global.DoubleToString(xEnd), Global.DoubleToString(yEnd));
            m_Contents.AppendLine("</PathFigure></PathGeometry></Path.Data></Path>");
            return true;
        }

        /// <summary>
        /// The public line, rectangle and fill calls convert coordinates with Px and the 0xRRGGBB
        /// colour with GetColor before emitting raw geometry.
        /// </summary>
        public void DrawSolidLine(double xStart, double yStart, double xEnd, double yEnd, int rgbColor)
        {
            _DrawSolidLine_(Px(xStart), Px(yStart), Px(xEnd), Px(yEnd), GetColor(rgbColor));
        }

        public void DrawRect(double xStart, double yStart, double xEnd, double yEnd, int rgbColor)
        {
            _DrawSolidRect_(Px(xStart), Px(yStart), Px(xEnd), Px(yEnd), GetColor(rgbColor));
        }

        public void FillRect(double xStart, double yStart, double xEnd, double yEnd, int rgbColor)
        {
            _FillSolidRect_(Px(xStart), Px(yStart), Px(xEnd), Px(yEnd), GetColor(rgbColor));
        }



        /// <summary>
        /// Draws one line of text into a box of width xWidth starting at (x,y), with y as the
        /// baseline; control characters are removed first. If the text is too wide and clipping
        /// applies, characters are removed one at a time and ".." is added until it fits. Empty
        /// input, or text clipped away entirely, returns false.
        /// </summary>
        public bool DrawText(string sText, double x, double y, double xWidth, belveVel_TextAlign uAlign, belveVel_TextClip uClip)
        {
            StringBuilder textArray = new StringBuilder();
            {
                int nUsed = sText.Length;
                for (int i = 0; i < nUsed; i++)
                {
                    //Abkopieren eines Textes bis zum Zeilenende aus Roh-Text in reinen String ohne Zeilenendzeichen
                    if (sText[i] > 31)
                        textArray.Append(sText[i]);
                }
            }
            double xAbsolut = Px(x);
            double yAbsolut = Px(y);
            double dWidth = Px(xWidth);
            double fontWidth = Pt2Px(m_SelectedPitch);
            int nUsed2 = textArray.Length;
            bool bClipped = false;
            while (nUsed2 > 0)
            {
                /*      Berechnung einer Zeile mit min / max
                        min = maximale Anzahl rechts vor dem Einrevieren bei Clipping = auf jedenfall Clipping
                                          und li und zentriert = links des letzten Zeichens bleibt stehen
                        max = maximale Anzahl rechts vor dem Einrevieren bei Clipping = Kein Clipping
                 */
                string sText2 = textArray.ToString();
                // From the second pass on, in normal clipping mode, ".." marks the cut side:
                // before the text for right alignment, after it otherwise.
                if ((uClip == belveVel_TextClip.belveVel_TextClip__NormalClipping) && bClipped)
                {
                    if (uAlign == belveVel_TextAlign.belveVel_TextAlign__right)
                        sText2 = ".." + sText2;
                    else
                        sText2 += "..";
                }
                double nTextWidth = CalcTextWidth(sText2, m_SelectedFont, fontWidth);
                // NoClipping draws the full text even when it is wider than the box, so offsets
                // can turn negative: right-aligned text 120 px wide in a 100 px box starts 20 px
                // left of x.
                if ((nTextWidth <= dWidth) || (uClip == belveVel_TextClip.belveVel_TextClip__NoClipping))
                {
                    switch (uAlign)
                    {
                        case belveVel_TextAlign.belveVel_TextAlign__right:
                            {
                                xAbsolut += dWidth - nTextWidth;
                                break;
                            }
                        case belveVel_TextAlign.belveVel_TextAlign__center:
                            {
                                xAbsolut += (dWidth - nTextWidth) / 2;
                                break;
                            }
                        default:                                        // default case only for safing
                            {
                                break;
                            }
                    }
                    _OutText(sText2, m_SelectedFont, xAbsolut, yAbsolut, fontWidth, GetColor(m_SelectedColor), m_FontStyle);
                    // The cursor moves to the end of the drawn text; if that reaches the right
                    // margin, it wraps to the left margin one line lower.
                    m_CurrentX = xAbsolut + nTextWidth;
                    m_CurrentY = yAbsolut;
                    if (m_CurrentX >= m_RightMargin)
                    {
                        m_CurrentX = m_LeftMargin;
                        m_CurrentY += m_SelectedLineSpace;
                    }
                    return true;
                }
                else
                {
                    // Anpassung
                    if (uClip == belveVel_TextClip.belveVel_TextClip__ReviewText)
                    {
                        // ReviewText switches to normal clipping on the first overflow and flips
                        // the alignment: right becomes left and anything else becomes right. The
                        // cut is therefore made on the side opposite the requested alignment.
                        uClip = belveVel_TextClip.belveVel_TextClip__NormalClipping;
                        uAlign = (uAlign == belveVel_TextAlign.belveVel_TextAlign__right) ? belveVel_TextAlign.belveVel_TextAlign__left : belveVel_TextAlign.belveVel_TextAlign__right;
                    }
                    // Decrement = alles ab links oder rechts ab dem Ende wird decrementiert
                    textArray.Remove((uAlign == belveVel_TextAlign.belveVel_TextAlign__right) ? 0 : nUsed2 - 1, 1);
                    nUsed2 = textArray.Length;                            // Fortsetzung der Berechnung
                    bClipped = true;                                        // wiederholter Versuch erst beim 2. mal
                }
            }
            return false;
        }

        private void _DrawMarker()
        {
            double TPos = m_pxHeight / 3;
            double rlen = Global.Cm2Px(0.78);
            string sMarkerColor = "#FFA0A0A0";
            _DrawSolidLine_(0, TPos,
                            rlen, TPos,
                            sMarkerColor);
            TPos = m_pxHeight / 2 - 2;
            _DrawSolidLine_(0, TPos,
                            rlen, TPos,
                            sMarkerColor);
            TPos = m_pxHeight / 2 + 2;
            _DrawSolidLine_(0, TPos,
                            rlen, TPos,
                            sMarkerColor);
            TPos = 2 * (m_pxHeight / 3);
            _DrawSolidLine_(0, TPos,
                            rlen, TPos,
                            sMarkerColor);

        }

    }
}
