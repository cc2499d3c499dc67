/*
 * Writes an XPS package through the IbelveVel_Document interface. Init opens the file and adds one
 * fixed document sequence holding one fixed document. NewPage appends fixed pages, each wrapped in
 * a CXpsDocumentPage that receives this document. Pages reach the shared font and image maps
 * through the internal properties. CommitAndClose commits the document, then the sequence, and
 * closes the package; calls must follow the order Init, then page creation, then CommitAndClose.
 */
using belveVel.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Xps.Packaging;
using System.IO;

namespace belveVel.Xps
{
    public sealed class CXpsDocument : IbelveVel_Document, IDisposable
    {
        /// <summary>
        /// The initial default font set by Init, also returned by GetNameOfCourier.
        /// </summary>
        private string m_szNameOfCourier = "Courier New";

        private string m_FileName = null;
        private XpsDocument m_xDoc = null; 
        private IXpsFixedDocumentSequenceWriter m_xDocSeqWriter = null;
        private IXpsFixedDocumentWriter m_xDocWriter = null;

        /// <summary>
        /// Created by Init only after the package, sequence and document are set up; null until
        /// then.
        /// </summary>
        private Dictionary<String, XpsFontMapEntry> m_FontDict = null;
        private Dictionary<String, XpsImageMapEntry> m_ImageMap = null;
        private String m_DefaultFont = null;
        private bool m_bUseCmAsMetric = false;
        private belveVel_PageSize m_pageSize = belveVel_PageSize.A4;
        bool m_fLandScape = false;

        public XpsDocument XpsDocument { get { return m_xDoc; } }
        internal Dictionary<string, XpsFontMapEntry> FontMap { get { return m_FontDict; } }
        internal Dictionary<string, XpsImageMapEntry> ImageMap { get { return m_ImageMap; } }

        /// <summary>
        /// Init resets the metric flag and the default font, so SetMetricsToCm and SetDefaultFont
        /// only take effect when called after Init.
        /// </summary>
        public bool Init(String strFileName)
        {
            m_bUseCmAsMetric = false;
            m_FileName = strFileName;
            m_DefaultFont = m_szNameOfCourier;
            try
            {
                // Opening with read-write access on the path; if this fails there is nothing to
                // close, and false is returned.
                m_xDoc = new XpsDocument(strFileName, FileAccess.ReadWrite);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                m_xDocSeqWriter = m_xDoc.AddFixedDocumentSequence();
            }
            catch (Exception)
            {
                // After the package is open, a failure in any later step closes it, and the maps
                // stay null.
                m_xDoc.Close();
                return false;
            }

            try
            {
                m_xDocWriter = m_xDocSeqWriter.AddFixedDocument();
            }
            catch (Exception)
            {
                m_xDoc.Close();
                return false;
            }

            m_FontDict = new Dictionary<string, XpsFontMapEntry>();
            m_ImageMap = new Dictionary<string, XpsImageMapEntry>();
            return true;
        }

        /// <summary>
        /// The fixed document is committed before the sequence that contains it. If either commit
        /// fails, the package is closed and false is returned.
        /// </summary>
        public bool CommitAndClose()
        {
            try
            {
                m_xDocWriter.Commit();
            }
            catch (Exception)
            {
                m_xDoc.Close();
                return false;
            }

            try
            {
                m_xDocSeqWriter.Commit();
            }
            catch (Exception)
            {
                m_xDoc.Close();
                return false;
            }

            m_xDoc.Close();
            return true;
        }

        /// <summary>
        /// Je nach Metrik (mm oder cm) wird die Koordinaencomputation anders gerechnet.
        ///  Für eine interne Berechnung in cm sollte 
        ///  hier true geliefert werden.
        /// </summary>
        /// <param name="bCm"></param>
        public void SetMetricsToCm(bool bCm)
        {
            m_bUseCmAsMetric = bCm;
        }

        public void SetFormat(belveVel_PageSize pageSize, bool fLandScape)
        {
            m_pageSize = pageSize;
            m_fLandScape = fLandScape;
        }

        public IbelveVel_DocumentPage NewPage(bool bMarker)
        {
            // Sizes are in centimeters, with A4 (21 x 29.7) for any page size not listed below.
            double Width = 21;
            double Height = 29.7;
            switch (m_pageSize)
            {
                case belveVel_PageSize.A5:
                    Width = 14.8;
                    Height = 21;
                    break;
                case belveVel_PageSize.Letter:
                    Width = 21.6;
                    Height = 27.9;
                    break;
                case belveVel_PageSize.Legal:
                    Width = 21.6;
                    Height = 33;
                    break;
            }
            return NewPage(Width, Height, bMarker);
        }

        public Boolean AddMetadata(String bsMetadataTemplate, String Params)
        {
            return false;
        }

        public Boolean AddEmbeddedFile(String bsFileName, String bsEmbeddedName, String bsSubType, String bsRelationShip, String bsDescription)
        {
            return false;
        }

        public void SetPdfA(bool bPdfA, bool bEnableUAInformation)
        {

        }

        /// <summary>
        /// Seitenbreite ist hier immer in cm anzugeben!
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <returns></returns>
        private IbelveVel_DocumentPage NewPage(double Width, double Height, bool bMarker)
        {
            // Seitenformat landscape berücksichtigen
            if (m_fLandScape)
            {
                // Landscape swaps the dimensions: A4 becomes 29.7 x 21.
                double d = Width;
                Width = Height;
                Height = d;
            }

            try
            {
                IXpsFixedPageWriter xpsPageWriter;
                xpsPageWriter = m_xDocWriter.AddFixedPage();
                // Sizes are converted to pixels only when the cm flag is set (21 cm gives about
                // 793.7 px). Otherwise the numbers are passed through unchanged.
                double w = (m_bUseCmAsMetric ? Global.Cm2Px(Width) : Width);
                double h = (m_bUseCmAsMetric ? Global.Cm2Px(Height) : Height);
                return new CXpsDocumentPage(this, xpsPageWriter, w, h, bMarker, m_bUseCmAsMetric);
            }
            catch (Exception)
            {
                // Any failure yields null instead of an exception, so callers must check the
                // result.
                return null;
            }
        }

        public string GetDefaultFont()
        {
            return m_DefaultFont;
        }

        public void SetDefaultFont(string sFont)
        {
            m_DefaultFont = sFont;
        }

        public String GetNameOfCourier()
        {
            return m_szNameOfCourier;
        }

        private bool disposed = false;
        /// <summary>
        /// Only drops references; the package itself is closed by CommitAndClose. After Dispose,
        /// the getters return null.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                m_xDocWriter = null;
                m_xDocSeqWriter = null;
                m_xDoc = null;
                m_FontDict = null;
                m_ImageMap = null;
                m_FileName = null;
                m_DefaultFont = null;
                m_bUseCmAsMetric = false;
                m_szNameOfCourier = null;
            }

            GC.SuppressFinalize(this);
        }
    }
}
