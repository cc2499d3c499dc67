/*
 * Draws one PDF page through XGraphics for CPdfDocument. Callers pass pixel (96 per inch) or
 * centimetre values according to the document's bUseCmAsMetric. _pt converts them to points for
 * storage and drawing, and PublicValue converts stored points back on output. The page keeps a
 * text cursor, margins, line spacing, font and colour: the Select methods set them, and TypeText
 * and DrawText read and advance them. Pens, brushes, fonts and images come from the document's
 * caches. CommitAndClose draws optional edge markers, ends the UA artifact opened by the
 * constructor and drops all references, after which the page cannot be used.
 */
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.UniversalAccessibility;
using belveVel.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace belveVel.Pdf
{
    /// <summary>
    /// Eine Seite im PDF
    /// </summary>
    internal sealed class CPdfDocumentPage : IbelveVel_DocumentPage
    {
        private CPdfDocument m_Document;
        private PdfPage m_Page;
        private XGraphics m_gfx;
        /// <summary>
        /// Text colour as 0xRRGGBB; 0 (the default) draws with the shared black brush.
        /// </summary>
        private int m_TextColor;
        private string m_FontName;
        private double m_FontPitch;
        private belveVel_FontStyle m_FontStyle;
        /// <summary>
        /// Line spacing in points; TypeText, DrawText wrapping and SetCurrentYByLineNo use it.
        /// </summary>
        private double m_SelectedLineSpace;
        /// <summary>
        /// Cursor in points; Y marks the bottom of the next text box, as _OutText places text above
        /// it.
        /// </summary>
        private double m_CurrentX;
        private double m_CurrentY;
        private double m_LeftMargin;
        /// <summary>
        /// Absolute x coordinate in points measured from the left page edge, not a distance from
        /// the right edge.
        /// </summary>
        private double m_RightMargin;
        private bool m_bDrawMarker;

        // ---------------------------------------------------------------------------

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="Document">Mutterdokument</param>
        public CPdfDocumentPage(CPdfDocument Document, bool bMarker)
        {
            // Default font is Courier New at 12 pt with no style flags until SelectFont is called.
            m_FontName = "Courier New";
            m_FontPitch = 12;

            m_Document = Document;
            // The document must still be open: pdfDocument is null after the document's
            // CommitAndClose.
            m_Page = m_Document.pdfDocument.AddPage();

            // The cast relies on belveVel_PageSize using the same numeric values as the PDFsharp
            // PageSize.
            m_Page.Size = (PageSize)m_Document.pageSize;
            m_Page.Orientation = m_Document.fLandScape ?
                PageOrientation.Landscape : PageOrientation.Portrait;
            m_gfx = XGraphics.FromPdfPage(m_Page);
            // 56.6 pt is about 2 cm (2 / 2.54 * 72 = 56.69).
            m_LeftMargin = 56.6;
            // Right margin sits 10 mm inside the right edge, 10 / 25.4 * 72 = 28.35 pt, e.g. about
            // 566.9 pt on a portrait A4 page 595.3 pt wide.
            m_RightMargin = m_Page.Width.Point - (10.0 / 25.4 * 72.0);
            m_SelectedLineSpace = 12;

            m_CurrentX = m_LeftMargin;
            SetCurrentYByLineNo(1);

            m_bDrawMarker = bMarker;

            if (m_Document.uAManager != null)
            {
                // Everything drawn on the page until CommitAndClose is marked as an artifact in
                // the structure tree.
                m_Document.uAManager.StructureBuilder.BeginArtifact();
            }

        }

        /// <summary>
        /// Seite wird committed
        /// </summary>
        /// <returns></returns>
        public bool CommitAndClose()
        {
            // Markers are drawn before the artifact is ended, so they fall inside it.
            if (m_bDrawMarker)
            {
                if (m_gfx != null)
                {
                    _DrawMarker();
                }
            }

            if (m_Document.uAManager != null)
            {
                m_Document.uAManager.StructureBuilder.End();
            }

            // Dropping the references makes any later call on this page fail with a null
            // reference.
            m_gfx = null;
            m_Page = null;
            m_Document = null;

            return true;
        }

        /// <summary>
        /// - Breite abfragen -
        /// </summary>
        /// <returns></returns>
        public double GetWidth()
        {
            // Page width in centimetres, returned as pixels at 96 per inch unless cm mode is on,
            // e.g. 21.0 cm gives about 793.7 px.
            double Cm = m_Page.Width.Centimeter;
            if (!m_Document.bUseCmAsMetric)
            {
                return Cm2Px(Cm);
            }
            else
            {
                return Cm;
            }
        }

        /// <summary>
        /// - Hoehe abfragen -
        /// </summary>
        /// <returns></returns>
        public double GetHeight()
        {
            double Cm = m_Page.Height.Centimeter;
            if (!m_Document.bUseCmAsMetric)
            {
                return Cm2Px(Cm);
            }
            else
            {
                return Cm;
            }
        }

        /// <summary>
        /// - Textfarbe einstellen -
        /// </summary>
        /// <param name="newColor">neue Textfarbe (rgb24)</param>
        /// <returns>alte Textfarbe(rgb24)</returns>
        public int SelectTextColor(int newColor)
        {
            int oldColor = m_TextColor;
            m_TextColor = newColor;
            return oldColor;
        }

        /// <summary>
        /// - Neuen Font waehlen -
        /// </summary>
        /// <param name="newFont">neuer Font</param>
        /// <param name="pt_newPitch">neue Schriftgroesse in pt</param>
        /// <param name="fontStyle">Style des Fonts</param>
        /// <returns>true</returns>
        public bool SelectFont(string newFont, double pt_newPitch, belveVel_FontStyle fontStyle)
        {
            // Only stored; the matching cached XFont is fetched each time text is drawn.
            m_FontName = newFont;
            m_FontPitch = pt_newPitch;
            m_FontStyle = fontStyle;

            return true;
        }

        /// <summary>
        /// - Zeilenabstand waelen -
        /// </summary>
        /// <param name="newLineSpace">Neuer Zeilenabstand in Pixel(oder cm)</param>
        /// <returns>alter Zeilenabstand</returns>
        public double SelectLineSpace(double newLineSpace)
        {
            double orgLineSpace = m_SelectedLineSpace;
            // Zero or negative leaves the spacing unchanged, so SelectLineSpace(0) returns the
            // current value; e.g. 16 px becomes 12 pt.
            if (newLineSpace > 0)
            {
                m_SelectedLineSpace = _pt(newLineSpace);
            }
            return PublicValue(orgLineSpace);
        }

        /// <summary>
        /// - aktuellen Zeilenabstand holen-
        /// </summary>
        /// <returns>Zeilenabstand</returns>
        public double GetLineSpace()
        {
            return PublicValue(m_SelectedLineSpace);
        }

        /// <summary>
        /// - aktuelle X-Position einstellen -
        /// </summary>
        /// <param name="newX">neue X-Position in Pixel</param>
        /// <returns>alte X-Position in Pixel</returns>
        public double SelectCurrentX(double newX)
        {
            double oldX = m_CurrentX;
            // Stored in points, while the previous value is returned in the caller's units.
            m_CurrentX = _pt(newX);

            return PublicValue(oldX);
        }

        /// <summary>
        /// - aktuelle X-Position holen -
        /// </summary>
        /// <returns>X-Position(in cm oder Pixel)</returns>
        public double GetCurrentX()
        {
            return PublicValue(m_CurrentX);
        }

        /// <summary>
        /// - aktuelle Y-Position einstellen -
        /// </summary>
        /// <param name="newY">neue Y-Position in Pixel</param>
        /// <returns>alte Y-Position in Pixel</returns>
        public double SelectCurrentY(double newY)
        {
            double oldY = m_CurrentY;
            m_CurrentY = _pt(newY);

            return PublicValue(oldY);
        }

        /// <summary>
        /// - aktuelle Y-Position holen -
        /// </summary>
        /// <returns>Y-Position</returns>
        public double GetCurrentY()
        {
            return PublicValue(m_CurrentY);
        }

        /// <summary>
        /// - Linken Rand abfragen -
        /// </summary>
        /// <returns>Rand in Pixel/cm</returns>
        public double GetLeftMargin()
        {
            return PublicValue(m_LeftMargin);
        }

        /// <summary>
        /// - Linken Rand setzen-
        /// </summary>
        /// <param name="dMargin">Breite in Pixeln</param>
        public void SetLeftMargin(double dMargin)
        {
            m_LeftMargin = _pt(dMargin);
        }

        /// <summary>
        /// - Rechten Rand abfragen -
        /// </summary>
        /// <returns>Rand in Pixel/cm</returns>
        public double GetRightMargin()
        {
            return PublicValue(m_RightMargin);
        }

        /// <summary>
        /// - Rechten Rand setzen-
        /// </summary>
        /// <param name="dMargin">Breite in Pixeln</param>
        public void SetRightMargin(double dMargin)
        {
            // Takes an x position from the left page edge, because TypeText and DrawText compare
            // the cursor against it.
            m_RightMargin = _pt(dMargin);
        }

        /// <summary>
        /// - CurrentLines anhand der aktuellen Zeilenhoehe links ausrichten-
        /// </summary>
        public void SetCurrentYByLineNo(int nLine)
        {
            m_CurrentY = m_SelectedLineSpace * nLine + 4;
        }

        /// <summary>
        /// - Text positionieren
        /// </summary>
        /// <param name="strText"></param>
        public void TypeText(string strText)
        {
            XFont font = m_Document.getFont(m_FontName, m_FontPitch, m_FontStyle);

            // Tabs become eight spaces, and null is treated as empty text.
            string _strText = strText == null ? "" : strText.Replace("\t", "        ");
            int _strLen = _strText.Length;
            int i = 0;
            // One line height is measured on a sample word and used for every piece this call
            // writes.
            double lineH = _CalcTextHeight("Muster", font);
            StringBuilder item = new StringBuilder("");
            double itemW;

            while (i < _strLen)
            {
                string c = _strText.Substring(i, 1);
                bool PutText = false;
                bool isNewLine = false;
                bool Outtext = false;

                switch (c)
                {
                    // "\r" flushes pending text and returns X to the left margin without moving
                    // down; "\n" flushes and moves down one line without resetting X, so "\r\n"
                    // does both.
                    case "\r":
                        Outtext = isNewLine = true;
                        i += 1;
                        break;

                    case "\n":
                        PutText = Outtext = true;
                        i += 1;
                        break;

                    default:
                        // Other control characters are dropped without output.
                        if (c[0] < ' ')
                        {
                            i += 1;
                            break;
                        }
                        itemW = _CalcTextWidth(item.ToString() + c, font);
                        // If the pending text plus this character would pass the right margin, the
                        // pending text is flushed and the cursor wraps; i is not advanced, so the
                        // character is tried again on the new line, e.g. "AB" with only room for
                        // "A" prints "A", then "B" one line lower at the left margin.
                        if (m_CurrentX + itemW > m_RightMargin)
                        {
                            Outtext = PutText = isNewLine = true;
                        }
                        else
                        {
                            item.Append(c);
                            i += 1;
                        }
                        break;
                }
                if (Outtext || (i == _strLen))
                {
                    // Cuts the consumed part from the string and restarts the index at 0, so i
                    // keeps pointing at the next unread character.
                    if (i < _strLen)
                    {
                        _strText = _strText.Substring(i, _strLen - i);
                        _strLen = _strText.Length;
                        i = 0;
                    }
                    itemW = _CalcTextWidth(item.ToString(), font);
                    _OutText(item.ToString(), font, m_CurrentX, m_CurrentY, itemW, lineH, m_FontStyle);
                    // X advances by the measured width even when _OutText skipped drawing blank
                    // text.
                    m_CurrentX = m_CurrentX + itemW;

                    item.Remove(0, item.Length);
                }
                if (isNewLine)
                {
                    m_CurrentX = m_LeftMargin;
                }
                if (PutText)
                {
                    m_CurrentY += m_SelectedLineSpace;
                }
            }
        }

        /// <summary>
        /// - Bild ausgeben -
        /// (Faellt die Hoehe um 1Pixel kommt es zu Format Verschiebungen)
        /// </summary>
        /// <param name="sImageName">Bild</param>
        /// <param name="xStart">START-X</param>
        /// <param name="yStart">START-Y</param>
        /// <param name="xEnd">END-X</param>
        /// <param name="yEnd">END-Y</param>
        /// <param name="nMode">Ausgabemodus</param>
        /// <returns></returns>
        public bool DrawImage(string sImageName, double xStart, double yStart, double xEnd, double yEnd, belveVel_DrawPictureMode nMode)
        {
            // Converts caller units to points and delegates; the underscore variants take points
            // directly.
            return _DrawImage(sImageName, _pt(xStart), _pt(yStart), _pt(xEnd), _pt(yEnd), nMode);
        }

        /// <summary>
        /// - 1Pixelbreite Solidline ausgeben -
        /// </summary>
        /// <param name="xStart">xStart</param>
        /// <param name="yStart">yStart</param>
        /// <param name="xEnd">xEnd</param>
        /// <param name="yEnd">yEnd</param>
        /// <param name="rgbColor">Farbe</param>
        public void DrawSolidLine(double xStart, double yStart, double xEnd, double yEnd, int rgbColor)
        {
            _DrawSolidLine(_pt(xStart), _pt(yStart), _pt(xEnd), _pt(yEnd), rgbColor);
        }

        /// <summary>
        /// - 1Pixelbreite Rechteck ausgeben -
        /// </summary>
        /// <param name="xStart">xStart</param>
        /// <param name="yStart">yStart</param>
        /// <param name="xEnd">xEnd</param>
        /// <param name="yEnd">yEnd</param>
        /// <param name="rgbColor">Farbe</param>
        public void DrawRect(double xStart, double yStart, double xEnd, double yEnd, int rgbColor)
        {
            _DrawRect(_pt(xStart), _pt(yStart), _pt(xEnd), _pt(yEnd), rgbColor);
        }

        /// <summary>
        /// - gefuelltes Rechteck ausgeben -
        /// </summary>
        /// <param name="xStart">xStart</param>
        /// <param name="yStart">yStart(gradestell)</param>
        /// <param name="xEnd">xEnd</param>
        /// <param name="yEnd">yEnd(ungradestell)</param>
        /// <param name="rgbColor">Farbe</param>
        public void FillRect(double xStart, double yStart, double xEnd, double yEnd, int rgbColor)
        {
            _FillRect(_pt(xStart), _pt(yStart), _pt(xEnd), _pt(yEnd), rgbColor);
        }

        /// <summary>
        /// - Freistehender Text-
        /// </summary>
        /// <param name="sText">Text</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="xWidth">Platz in X</param>
        /// <param name="uAlign">Ausrichtung</param>
        /// <param name="uClip">Clipping</param>
        public bool DrawText(string sText, double x, double y, double xWidth, belveVel_TextAlign uAlign, belveVel_TextClip uClip)
        {
            return _DrawText(sText, _pt(x), _pt(y), _pt(xWidth), uAlign, uClip);
        }

        // ------------------------------------------------------------------------

        /// <summary>
        /// Bild einbinden
        /// </summary>
        /// <param name="sImageName">Dateiname</param>
        /// <param name="xStart">Pixel</param>
        /// <param name="yStart">Pixel</param>
        /// <param name="xEnd">Pixel</param>
        /// <param name="yEnd">Pixel</param>
        /// <param name="nMode">Modus</param>
        /// <returns>false wenn Datei nicht gelesen werden kann</returns>
        public bool _DrawImage(string sImageName, double xStart, double yStart, double xEnd, double yEnd, belveVel_DrawPictureMode nMode)
        {
            XImage x = m_Document.getImage(sImageName);
            if (x == null)
            {
                return false;
            }

            double imgW = x.PointWidth;
            double imgH = x.PointHeight;
            double areaW = xEnd - xStart;
            double areaH = yEnd - yStart;

            // A single scale, the smaller of the width and height ratios, keeps the aspect ratio
            // while fitting the area, e.g. a 200x100 pt image in a 100x100 area scales by 0.5 to
            // 100x50.
            double wLate = areaW / imgW;
            double hLate = areaH / imgH;
            double minLate = wLate < hLate ? wLate : hLate;
            imgW = imgW * minLate;
            imgH = imgH * minLate;

            // Right and Center move the image only horizontally and Box centres on both axes (the
            // example above gets 25 pt down); any other mode keeps the top-left corner.
            switch (nMode)
            {
                case belveVel_DrawPictureMode.Right:
                    xStart = xStart + (areaW - imgW);
                    break;

                case belveVel_DrawPictureMode.Center:
                    xStart = xStart + (areaW - imgW) / 2;
                    break;

                case belveVel_DrawPictureMode.Box:
                    xStart = xStart + (areaW - imgW) / 2;
                    yStart = yStart + (areaH - imgH) / 2;
                    break;

                default:
                    break;
            }

            m_gfx.DrawImage(x, xStart, yStart, imgW, imgH);

            return true;
        }

        /// <summary>
        /// 1Pixelbreite Solidline ausgeben
        /// </summary>
        /// <param name="xStart">xStart</param>
        /// <param name="yStart">yStart</param>
        /// <param name="xEnd">xEnd</param>
        /// <param name="yEnd">yEnd</param>
        /// <param name="rgbColor">Farbe</param>
        public void _DrawSolidLine(double xStart, double yStart, double xEnd, double yEnd, int rgbColor)
        {
            // The pen width is 1 pixel, which the document turns into 0.75 pt.
            XPen pen = m_Document.getSolidPen(rgbColor, 1);

            m_gfx.DrawLine(pen, new XPoint(xStart, yStart), new XPoint(xEnd, yEnd));
        }

        /// <summary>
        /// 1Pixelbreite Rechteck ausgeben
        /// </summary>
        /// <param name="xStart">xStart</param>
        /// <param name="yStart">yStart</param>
        /// <param name="xEnd">xEnd</param>
        /// <param name="yEnd">yEnd</param>
        /// <param name="rgbColor">Farbe</param>
        public void _DrawRect(double xStart, double yStart, double xEnd, double yEnd, int rgbColor)
        {
            XRect rect = new XRect(xStart, yStart, xEnd - xStart, yEnd - yStart);
            m_gfx.DrawRectangle(m_Document.getSolidPen(rgbColor, 1), rect);
        }

        /// <summary>
        /// gefuelltes Rechteck ausgeben
        /// </summary>
        /// <param name="xStart">xStart</param>
        /// <param name="yStart">yStart(gradestell)</param>
        /// <param name="xEnd">xEnd</param>
        /// <param name="yEnd">yEnd(ungradestell)</param>
        /// <param name="rgbColor">Farbe</param>
        public void _FillRect(double xStart, double yStart, double xEnd, double yEnd, int rgbColor)
        {
            XRect rect = new XRect(xStart, yStart, xEnd - xStart, yEnd - yStart);
            // The transparent pen leaves only the fill visible.
            m_gfx.DrawRectangle(XPens.Transparent, m_Document.getSolidBrush(rgbColor), rect);
        }

        /// <summary>
        /// Freistehender Text
        /// </summary>
        /// <param name="sText">Text</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="xWidth">Platz in X</param>
        /// <param name="uAlign">Ausrichtung</param>
        /// <param name="uClip">Clipping</param>
        /// <returns>Alles ok</returns>
        private bool _DrawText(string sText, double pxX, double pxY, double pxW, belveVel_TextAlign uAlign, belveVel_TextClip uClip)
        {
            XFont font = m_Document.getFont(m_FontName, m_FontPitch, m_FontStyle);

            // The height of the whole unstripped text sets the box height for every attempt below.
            XSize txtS = m_gfx.MeasureString(sText, font);
            double pxH = txtS.Height;

            StringBuilder sb = new StringBuilder();
            {
                int nLen = sText.Length;
                for (int i = 0; i < nLen; i++)
                {
                    // Characters up to U+001F are stripped before measuring.
                    if (sText[i] > '\u001f')
                    {
                        sb.Append(sText[i]);
                    }
                }
            }
            int nWLen = sb.Length;

            bool hasClipping = false;
            while (nWLen > 0)
            {
                string sText2 = sb.ToString();
                // With Removing, every attempt after the first shortening adds ".." on the side
                // where characters were cut.
                if ((uClip == belveVel_TextClip.Removing) && hasClipping)
                {
                    if (uAlign == belveVel_TextAlign.Right)
                    {
                        sText2 = ".." + sText2;
                    }
                    else
                    {
                        sText2 = sText2 + "..";
                    }
                }
                double pxTextWidth = _CalcTextWidth(sText2, font);

                // Overflow always prints the full text; if it is wider than pxW, Right and Center
                // give a negative offset, so the text starts left of pxX.
                if ((pxTextWidth <= pxW) || (uClip == belveVel_TextClip.Overflow))
                {
                    // Text passt komplett rein/muss komplett ausgegeben werden
                    switch (uAlign)
                    {
                        case belveVel_TextAlign.Right:
                            pxX = pxX + (pxW - pxTextWidth);
                            break;

                        case belveVel_TextAlign.Center:
                            pxX = pxX + (pxW - pxTextWidth) / 2.0;
                            break;

                        default:
                            break;
                    }
                    _OutText(sText2, font, pxX, pxY, pxTextWidth, pxH, m_FontStyle);

                    // CurrentPosition anpassen
                    m_CurrentX = pxX + pxTextWidth;
                    m_CurrentY = pxY;
                    if (m_CurrentX >= m_RightMargin)
                    {
                        m_CurrentX = m_LeftMargin;
                        m_CurrentY += m_SelectedLineSpace;
                    }

                    return true;
                }

                // Nicht ok(Clipping=Endless)
                if (uClip == belveVel_TextClip.Endless)
                {
                    // Endless turns into Removing with the alignment flipped: left or centred text
                    // becomes right-aligned and loses characters at its start, so its end stays
                    // visible; right-aligned text becomes left-aligned and loses characters at its
                    // end.
                    uClip = belveVel_TextClip.Removing;

                    if (uAlign == belveVel_TextAlign.Right)
                    {
                        uAlign = belveVel_TextAlign.Left;
                    }
                    else
                    {
                        uAlign = belveVel_TextAlign.Right;
                    }
                }

                // ein Zeichen raus (Clipping=Removing)
                sb.Remove((uAlign == belveVel_TextAlign.Right) ? 0 : (nWLen - 1), 1);
                nWLen = sb.Length;
                hasClipping = true;
            }
            // Reached only when every character has been removed, or none was left after
            // stripping; nothing is drawn and the cursor stays put.
            return false;
        }

        private double _pt(double dPixelOrCm)
        {
            if (!m_Document.bUseCmAsMetric)
            {
                // Pixels at 96 per inch to points: times 0.75, e.g. 16 px gives 12 pt; in cm mode,
                // 2.54 cm gives 72 pt.
                return dPixelOrCm * 72 / 96;
            }
            else
            {
                return (dPixelOrCm / 2.54) * 72;
            }
        }

        private double PublicValue(double dPt)
        {
            if (!m_Document.bUseCmAsMetric)
            {
                // Inverse of _pt, so values read back come out in the units they were set in.
                return dPt * (double)96 / 72;
            }
            else
            {
                return 2.54 * dPt / 72;
            }
        }

        private double _CalcTextWidth(string sText, XFont font)
        {
            return m_gfx.MeasureString(sText, font).Width;
        }

        private double _CalcTextHeight(string sText, XFont font)
        {
            return m_gfx.MeasureString(sText, font).Height;
        }

        private void _OutText(string strText, XFont font, double x, double y, double xWidth, double yHeight, belveVel_FontStyle orgStyle)
        {
            // Empty or space-only text is not drawn and gets no over- or underline.
            if (strText.Replace(" ", "") != "")
            {
                XBrush brush = m_Document.getSolidBrush(m_TextColor);

                // y is the bottom of the text; the box top is y minus its height plus 1, and
                // BottomLeft alignment puts the text at the box bottom.
                y = y - yHeight + 1;

                m_gfx.DrawString(strText + " ", font, brush, new XRect(x, y, xWidth, yHeight), XStringFormats.BottomLeft);

                double fix = 0.5;
                if ((orgStyle & belveVel_FontStyle.OverLine) == belveVel_FontStyle.OverLine)
                {
                    // OverLine draws a 1-pixel line through the vertical middle of the box, moved
                    // 0.5 pt down.
                    _DrawSolidLine(x, y + (yHeight / 2.0) + fix, x + xWidth, y + (yHeight / 2.0) + fix, m_TextColor);
                }

                fix = -0.5;
                if ((orgStyle & belveVel_FontStyle.UnderLine) == belveVel_FontStyle.UnderLine)
                {
                    _DrawSolidLine(x, y + yHeight + fix, x + xWidth, y + yHeight + fix, m_TextColor);
                }
            }
        }

        private void _DrawMarker()
        {
            // Draws four grey 22 pt lines at the left edge: at one third of the height, a pair 4
            // pt apart around the middle, and at two thirds; these values are in points because
            // the underscore method is called directly.
            double y = m_Page.Height.Point / 3;
            double w = 22;
            int color = 0xa0a0a0; ;

            _DrawSolidLine(0, y, w, y, color);

            y = m_Page.Height.Point / 2 - 2;
            _DrawSolidLine(0, y, w, y, color);
            y = m_Page.Height.Point / 2 + 2;
            _DrawSolidLine(0, y, w, y, color);

            y = 2 * (m_Page.Height.Point / 3);
            _DrawSolidLine(0, y, w, y, color);
        }

        internal static double Cm2Px(double cm)
        {
            // 96 pixels per inch, e.g. 21 cm gives 793.7 px.
            return 96.0 * (cm / 2.54);
        }
    }
}
