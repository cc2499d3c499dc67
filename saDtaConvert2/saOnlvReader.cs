using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace saDtaConvert2
{
    /// <summary>
    /// ONLV (ÖNORM A 2063 XML, .onlv): kenndaten (lv-bezeichnung, datum, waehrung), auftraggeber,
    /// leistungsteil with lg / ulg groups (nr, ueberschrift, vorbemerkung) and positions (nr, menge,
    /// einheit, stichwort, langtext, ep). The OZ is lg nr + ulg nr + position nr.
    /// </summary>
    internal class saOnlvReader : saXmlLVReader
    {
        protected override bool LoadDocument()
        {
            m_Type = LVType.ONLV;
            m_DP = 83;
            if (Child(m_Doc.DocumentElement, "leistungsteil") == null)
            {
                m_LoadMessages.AppendLine("Die ONLV-Datei enthält keinen Leistungsteil.");
                return false;
            }
            if (m_Doc.DocumentElement.SelectSingleNode("//position") == null)
                m_LoadMessages.AppendLine("Das LV enthält keine Positionen.");
            return true;
        }

        protected override void Build(saGaeb2kStructure gaeb, StringBuilder messages)
        {
            XmlElement root = m_Doc.DocumentElement;
            XmlElement kd = Child(root, "kenndaten");
            saGaeb2kStructure lvInfo;
            saGaeb2kStructure lv = NewFrame(gaeb, m_DP, Text(kd, "lv-bezeichnung"), Text(kd, "waehrung"), out lvInfo);
            lvInfo.SetValue("Datum", Text(kd, "datum"));
            AddLVGlied(lvInfo, "LVStufe", 2);
            AddLVGlied(lvInfo, "LVStufe", 2);
            AddLVGlied(lvInfo, "Position", 3);
            XmlElement ag = Child(root, "auftraggeber");
            if (ag != null)
            {
                saGaeb2kStructure adr = ((saGaeb2kStructure)lv.m_Parent.AddNewStructure("AG")).Child("Adresse");
                adr.SetValue("Name1", Text(ag, "name"));
                adr.SetValue("Strasse", Text(ag, "strasse"));
                adr.SetValue("PLZ", Text(ag, "plz"));
                adr.SetValue("Ort", Text(ag, "ort"));
            }
            bool remarksWithOZ = saGaebTransferSettings.OenormRemarksWithOZ;
            foreach (XmlNode lg in Child(root, "leistungsteil").ChildNodes)
            {
                if (lg.LocalName != "lg")
                    continue;
                string lgNr = ((XmlElement)lg).GetAttribute("nr").PadLeft(2, '0');
                saGaeb2kStructure lgS = Group(lv, (XmlElement)lg, lgNr, remarksWithOZ);
                foreach (XmlNode ulg in lg.ChildNodes)
                {
                    if (ulg.LocalName != "ulg")
                        continue;
                    string ulgOZ = lgNr + ((XmlElement)ulg).GetAttribute("nr").PadLeft(2, '0');
                    saGaeb2kStructure ulgS = Group(lgS, (XmlElement)ulg, ulgOZ, remarksWithOZ);
                    foreach (XmlNode pos in ulg.ChildNodes)
                    {
                        if (pos.LocalName != "position")
                            continue;
                        XmlElement p = (XmlElement)pos;
                        AddPosition(ulgS, ulgOZ + p.GetAttribute("nr").PadLeft(3, '0'), Text(p, "menge"), Text(p, "einheit"),
                                    Text(p, "ep"), Text(p, "stichwort"), Text(p, "langtext"));
                    }
                }
            }
        }

        /// <summary>A group and its preliminary remark (vorbemerkung, a Hinweis; with OZ when the setting asks).</summary>
        static saGaeb2kStructure Group(saGaeb2kStructure parent, XmlElement e, string bsOZ, bool bRemarksWithOZ)
        {
            saGaeb2kStructure s = (saGaeb2kStructure)parent.AddNewStructure("LVBereich");
            s.SetValue("OZ", bsOZ);
            s.SetValue("Bez", Text(e, "ueberschrift"));
            string remark = Text(e, "vorbemerkung");
            if (remark != "")
            {
                saGaeb2kStructure h = (saGaeb2kStructure)s.AddNewStructure("Hinweis");
                if (bRemarksWithOZ)
                    h.SetValue("OZ", bsOZ);
                AddText(h, "", remark);
            }
            return s;
        }

        /// <summary>Writes a GAEB 2000 tree (with its prices) as an ONLV offer.</summary>
        internal static void WriteOffer(saGaeb2kStructure gaeb, string bsFileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement("onlv");
            doc.AppendChild(root);
            IsaGaeb2kStructure award = gaeb.GetElementByName("Vergabe", false) ?? gaeb.GetElementByName("Rechnung", false);
            IsaGaeb2kStructure lv = award.GetElementByName("LV", false);
            IsaGaeb2kStructure lvInfo = lv.GetElementByName("LVInfo", false);
            XmlElement kd = Add(root, "kenndaten", null);
            Add(kd, "lv-bezeichnung", lvInfo.GetValue("Bez"));
            Add(kd, "datum", lvInfo.GetValue("Datum"));
            Add(kd, "waehrung", gaeb.GetElementByName("PrjInfo", false).GetValue("Wae"));
            Add(kd, "lv-art", "angebot");
            XmlElement teil = Add(root, "leistungsteil", null);
            double total = 0;
            for (IsaGaeb2kStructure lg = lv.GetFirstChild(); lg != null; lg = lg.GetNextSibling())
            {
                if (lg.GetName() != "LVBereich")
                    continue;
                XmlElement lgX = AddGroup(teil, "lg", lg, 0);
                for (IsaGaeb2kStructure ulg = lg.GetFirstChild(); ulg != null; ulg = ulg.GetNextSibling())
                {
                    if (ulg.GetName() != "LVBereich")
                        continue;
                    XmlElement ulgX = AddGroup(lgX, "ulg", ulg, 2);
                    for (IsaGaeb2kStructure p = ulg.GetFirstChild(); p != null; p = p.GetNextSibling())
                    {
                        if (p.GetName() != "Position")
                            continue;
                        XmlElement pX = Add(ulgX, "position", null);
                        string oz = p.GetValue("OZ").Trim();
                        pX.SetAttribute("nr", oz.Length > 4 ? oz.Substring(4) : oz);
                        IsaGaeb2kStructure text = p.GetElementByName("Beschreibung", false);
                        Add(pX, "stichwort", text == null ? "" : text.GetValue("Kurztext"));
                        Add(pX, "langtext", text == null ? "" : text.GetValue("Langtext"));
                        Add(pX, "menge", p.GetValue("Menge"));
                        Add(pX, "einheit", p.GetValue("ME"));
                        Add(pX, "ep", p.GetValue("EP"));
                        Add(pX, "pp", p.GetValue("GB"));
                        total += p.GetValueD("GB");
                    }
                }
            }
            Add(kd, "angebotssumme", saGaeb2kStructure.FromDouble(total, 2));
            doc.Save(bsFileName);
        }

        static XmlElement AddGroup(XmlElement parent, string bsName, IsaGaeb2kStructure s, int ozStart)
        {
            XmlElement e = Add(parent, bsName, null);
            string oz = s.GetValue("OZ").Trim();
            e.SetAttribute("nr", oz.Length > ozStart ? oz.Substring(ozStart) : oz);
            Add(e, "ueberschrift", s.GetValue("Bez"));
            IsaGaeb2kStructure h = s.GetElementByName("Hinweis", false);
            IsaGaeb2kStructure text = (h == null) ? null : h.GetElementByName("Beschreibung", false);
            if (text != null)
                Add(e, "vorbemerkung", text.GetValue("Langtext"));
            return e;
        }

        static XmlElement Add(XmlElement parent, string bsName, string bsText)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(bsName);
            if (bsText != null)
                e.InnerText = bsText;
            parent.AppendChild(e);
            return e;
        }
    }
}
