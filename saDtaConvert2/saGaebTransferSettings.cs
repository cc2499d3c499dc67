using System;
using System.IO;
using System.Xml.Linq;

namespace saDtaConvert2
{
    /// <summary>
    /// The GAEB transfer settings. Callers never hand them to the loader: every instance reads and
    /// writes the one saved store (saGaebTransferSettings.xml in the user's application data
    /// folder, sub folder saDtaConvert2), and the loader reads that store when it converts.
    /// </summary>
    public class saGaebTransferSettings : IsaGaebSettings
    {
        internal static string FileName
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                 "saDtaConvert2"), "saGaebTransferSettings.xml");
            }
        }

        /// <summary>Reads one setting from the store; a missing entry gives the default.</summary>
        internal static bool Read(string bsName, bool bDefault)
        {
            try
            {
                if (File.Exists(FileName))
                {
                    XElement e = XDocument.Load(FileName).Root.Element(bsName);
                    if (e != null)
                        return e.Value == "Yes";
                }
            }
            catch (Exception)
            {
                // An unreadable store counts as empty, so the defaults apply.
            }
            return bDefault;
        }

        internal static void Write(string bsName, bool bValue)
        {
            XDocument doc = null;
            try
            {
                if (File.Exists(FileName))
                    doc = XDocument.Load(FileName);
            }
            catch (Exception)
            {
                doc = null;
            }
            if (doc == null || doc.Root == null)
                doc = new XDocument(new XElement("saGaebTransferSettings"));
            doc.Root.SetElementValue(bsName, bValue ? "Yes" : "No");
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            doc.Save(FileName);
        }

        internal static bool TransferImages { get { return Read("TransferImages2Gaeb2k", false); } }
        internal static bool OenormRemarksWithOZ { get { return Read("EnableOenormRemarksWithOZ", false); } }
        internal static bool IgnoreStlbBauInfos { get { return Read("IgnoreStlbBauInfos", false); } }
        internal static bool IgnoreCtlgInfos { get { return Read("IgnoreCtlgInfos", false); } }
        internal static bool IgnoreQtySplit { get { return Read("IgnoreQtySplit", false); } }
        internal static bool Gaeb90ZA86ReplaceLangtext { get { return Read("Gaeb90ZA86ReplaceLangtext", false); } }

        public bool GetTransferImages2Gaeb2k() { return TransferImages; }
        public void SetTransferImages2Gaeb2k(bool bValue) { Write("TransferImages2Gaeb2k", bValue); }
        public bool GetEnableOenormRemarksWithOZ() { return OenormRemarksWithOZ; }
        public void SetEnableOenormRemarksWithOZ(bool bValue) { Write("EnableOenormRemarksWithOZ", bValue); }
        public void SetIgnoreStlbBauInfos(bool bValue) { Write("IgnoreStlbBauInfos", bValue); }
        public void SetIgnoreCtlgInfos(bool bValue) { Write("IgnoreCtlgInfos", bValue); }
        public void SetIgnoreQtySplit(bool bValue) { Write("IgnoreQtySplit", bValue); }
        public void SetGaeb2000PlainTextAllways(bool bValue) { Write("Gaeb2000PlainTextAllways", bValue); }
        public void SetGaeb90ZA86ReplaceLangtext(bool bValue) { Write("Gaeb90ZA86ReplaceLangtext", bValue); }
    }
}
