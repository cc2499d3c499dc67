using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace saDtaConvert2
{
    /// <summary>The XML formats' shared loading.</summary>
    internal abstract class saXmlLVReader : saLVReader
    {
        protected XmlDocument m_Doc;

        internal static string RootName(string bsText)
        {
            try
            {
                using (XmlReader r = XmlReader.Create(new StringReader(bsText), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    r.MoveToContent();
                    return r.LocalName;
                }
            }
            catch (XmlException)
            {
                return "";
            }
        }

        internal override bool Load(string bsText)
        {
            m_Doc = new XmlDocument();
            try
            {
                m_Doc.LoadXml(bsText);
            }
            catch (XmlException e)
            {
                m_LoadMessages.AppendLine("Die XML-Datei ist fehlerhaft: " + e.Message);
                return false;
            }
            return LoadDocument();
        }

        protected abstract bool LoadDocument();

        protected static XmlElement Child(XmlNode parent, string bsName)
        {
            if (parent == null)
                return null;
            foreach (XmlNode n in parent.ChildNodes)
                if (n is XmlElement && n.LocalName == bsName)
                    return (XmlElement)n;
            return null;
        }

        protected static string Text(XmlNode parent, string bsName)
        {
            XmlElement e = Child(parent, bsName);
            return (e == null) ? "" : e.InnerText.Trim();
        }

        /// <summary>The text of GAEB text markup (p, span, br): one line per paragraph.</summary>
        protected static string PlainText(XmlNode node)
        {
            StringBuilder sb = new StringBuilder();
            AppendText(node, sb);
            return sb.ToString().Trim();
        }

        static void AppendText(XmlNode node, StringBuilder sb)
        {
            foreach (XmlNode n in node.ChildNodes)
            {
                if (n is XmlText || n is XmlCDataSection)
                    sb.Append(n.Value.Trim('\r', '\n'));
                else if (n is XmlElement)
                {
                    if (n.LocalName == "image" || n.LocalName == "Image")
                        continue;
                    if (n.LocalName == "br")
                        sb.Append("\r\n");
                    AppendText(n, sb);
                    if (n.LocalName == "p" && sb.Length > 0)
                        sb.Append("\r\n");
                }
            }
        }
    }

    /// <summary>GAEB DA XML (.x81-.x89) into the GAEB 2000 names; other elements keep their name as _GaebXml_Name.</summary>
    internal class saGaebXmlReader : saXmlLVReader
    {
        static readonly Dictionary<string, string> s_Names = new Dictionary<string, string>
        {
            {"GAEBInfo","GAEBInfo"}, {"Version","Version"}, {"VersDate","VersDatum"}, {"Date","Datum"}, {"Time","Zeit"},
            {"ProgSystem","ProgSystem"}, {"PrjInfo","PrjInfo"}, {"NamePrj","Bez"}, {"Cur","Wae"}, {"CurLbl","WaeBez"},
            {"Award","Vergabe"}, {"Invoice","Rechnung"}, {"DP","DP"}, {"OWN","AG"}, {"CTR","AN"}, {"CnstSite","AusfOrt"},
            {"Address","Adresse"}, {"Name1","Name1"}, {"Name2","Name2"}, {"Name3","Name3"}, {"Name4","Name4"},
            {"Street","Strasse"}, {"PCode","PLZ"}, {"PCod","PLZ"}, {"City","Ort"}, {"Country","LandBez"}, {"ILN","ILN"},
            {"Contact","AnsprPartner"}, {"Phone","Telefon"}, {"Fax","Fax"}, {"Email","Email"}, {"VATID","UStIdent"},
            {"Bank","Bank"}, {"LblBank","Bez"}, {"AcctsPayNo","KreditorNr"}, {"AcctRecNo","DebitorNr"},
            {"CnstSiteIDNo","AusfOrtIdNr"}, {"InvoiceRecipient","_GebXml_InvoiceRecipient"},
            {"InvoiceCreator","_GebXml_InvoiceCreator"}, {"BoQ","LV"}, {"BoQInfo","LVInfo"}, {"LblBoQ","Bez"},
            {"VAT","USt"}, {"Qty","Menge"}, {"QU","ME"}, {"UP","EP"}, {"IT","GB"}, {"ITMarkup","GBZuschl"},
            {"Markup","Zuschlag"}, {"DiscountPcnt","NachlassProz"}, {"AddText","ZusText"}
        };

        List<int> m_Levels = new List<int>();
        int m_ItemLength = 4;
        int m_IndexLength = 0;

        protected override bool LoadDocument()
        {
            m_Type = LVType.GAEB;
            XmlElement root = m_Doc.DocumentElement;
            XmlElement award = Child(root, "Award") ?? Child(root, "Invoice");
            if (award == null)
            {
                m_LoadMessages.AppendLine("Die GAEB-XML-Datei enthält weder Award noch Invoice.");
                return false;
            }
            int.TryParse(Text(award, "DP"), out m_DP);
            if (m_DP == 0)
            {
                // The data phase then comes from the extension (.x86 -> 86).
                string ext = Path.GetExtension(m_FileName);
                if (ext.Length == 4)
                    int.TryParse(ext.Substring(2, 2), out m_DP);
                if (m_DP == 0)
                    m_DP = (award.LocalName == "Invoice") ? 89 : 83;
                m_LoadMessages.AppendLine("Die Datenphase fehlt in der Datei, angenommen wird " + m_DP + ".");
            }
            XmlElement info = Child(Child(award, "BoQ"), "BoQInfo");
            if (info != null)
            {
                foreach (XmlNode n in info.ChildNodes)
                {
                    if (n.LocalName != "BoQBkdn")
                        continue;
                    int len;
                    int.TryParse(Text(n, "Length"), out len);
                    switch (Text(n, "Type"))
                    {
                        case "BoQLevel": case "Lot": m_Levels.Add(len); break;
                        case "Item": m_ItemLength = len; break;
                        case "Index": m_IndexLength = len; break;
                    }
                }
            }
            if (Child(award, "BoQ") == null)
                m_LoadMessages.AppendLine("Die Datei enthält kein LV (BoQ).");
            return true;
        }

        protected override void Build(saGaeb2kStructure gaeb, StringBuilder messages)
        {
            Map(m_Doc.DocumentElement, gaeb, "", 0, messages);
        }

        static string MapName(XmlElement e)
        {
            string name;
            if (e.Prefix == "telvovia" || e.NamespaceURI.IndexOf("telvovia", StringComparison.OrdinalIgnoreCase) >= 0)
                return "_telvovia_" + e.LocalName;
            return s_Names.TryGetValue(e.LocalName, out name) ? name : "_GaebXml_" + e.LocalName;
        }

        static bool HasElements(XmlElement e)
        {
            foreach (XmlNode n in e.ChildNodes)
                if (n is XmlElement)
                    return true;
            return false;
        }

        void Map(XmlElement src, saGaeb2kStructure dst, string bsOZ, int level, StringBuilder messages)
        {
            foreach (XmlNode node in src.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e == null)
                    continue;
                string local = e.LocalName;
                if ((local.StartsWith("STLB") && saGaebTransferSettings.IgnoreStlbBauInfos) ||
                    (local.StartsWith("Ctlg") && saGaebTransferSettings.IgnoreCtlgInfos) ||
                    (local == "QtySplit" && saGaebTransferSettings.IgnoreQtySplit))
                    continue;
                switch (local)
                {
                    case "BoQBody":
                    case "Itemlist":
                    case "Totals":
                        Map(e, dst, bsOZ, level, messages);
                        break;
                    case "BoQBkdn":
                        {
                            string typ = Text(e, "Type");
                            saLVReader.AddLVGlied(dst, typ == "Item" ? "Position" : typ == "Index" ? "Index" : "LVStufe",
                                                  (int)saGaeb2kStructure.ToDouble(Text(e, "Length")));
                            break;
                        }
                    case "BoQCtgy":
                        {
                            saGaeb2kStructure ctgy = (saGaeb2kStructure)dst.AddNewStructure("LVBereich");
                            int len = (level < m_Levels.Count) ? m_Levels[level] : 2;
                            string oz = bsOZ + e.GetAttribute("RNoPart").PadLeft(len);
                            ctgy.SetValue("OZ", oz);
                            ctgy.SetValue("Bez", PlainText(Child(e, "LblTx") ?? e.OwnerDocument.CreateElement("x")));
                            Map(e, ctgy, oz, level + 1, messages);
                            break;
                        }
                    case "Item":
                    case "MarkupItem":
                        {
                            saGaeb2kStructure item = (saGaeb2kStructure)dst.AddNewStructure(local == "Item" ? "Position" : "ZuschlPosition");
                            string oz = bsOZ + e.GetAttribute("RNoPart").PadLeft(m_ItemLength);
                            if (m_IndexLength > 0)
                                oz += e.GetAttribute("RNoIndex").PadLeft(m_IndexLength);
                            item.SetValue("OZ", oz);
                            Map(e, item, oz, level, messages);
                            break;
                        }
                    case "Remark":
                        {
                            saGaeb2kStructure remark = (saGaeb2kStructure)dst.AddNewStructure("Hinweis");
                            Map(e, remark, bsOZ, level, messages);
                            break;
                        }
                    case "Description":
                        {
                            XmlElement complete = Child(e, "CompleteText") ?? e;
                            XmlElement outline = Child(Child(Child(complete, "OutlineText"), "OutlTxt"), "TextOutlTxt");
                            XmlElement detail = Child(Child(complete, "DetailTxt"), "Text");
                            saLVReader.AddText(dst, outline == null ? "" : PlainText(outline), detail == null ? "" : PlainText(detail));
                            if (saGaebTransferSettings.TransferImages)
                                AddImages(e, dst);
                            break;
                        }
                    case "AddText":
                        {
                            saGaeb2kStructure zus = (saGaeb2kStructure)dst.AddNewStructure("ZusText");
                            zus.SetValue("Text", PlainText(e));
                            break;
                        }
                    case "LblTx":
                        break;
                    default:
                        if (HasElements(e))
                            Map(e, (saGaeb2kStructure)dst.AddNewStructure(MapName(e)), bsOZ, level, messages);
                        else
                            dst.AddNewAttribute(MapName(e), e.InnerText.Trim());
                        break;
                }
            }
        }

        /// <summary>Images inside the texts (image elements with base64 content) become Bild structures.</summary>
        static void AddImages(XmlElement description, saGaeb2kStructure dst)
        {
            foreach (XmlNode n in description.SelectNodes(".//*[local-name()='image' or local-name()='Image']"))
            {
                XmlElement img = (XmlElement)n;
                saGaeb2kStructure bild = (saGaeb2kStructure)dst.AddNewStructure("Bild");
                bild.SetValue("Name", img.GetAttribute("Name") != "" ? img.GetAttribute("Name") : img.GetAttribute("name"));
                bild.SetValue("Daten", img.InnerText.Trim());
            }
        }
    }
}
