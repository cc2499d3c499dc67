using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace saDtaConvert2
{
    /// <summary>
    /// What every format reader shares: messages, data phase, the conversion into a fresh GAEB 2000
    /// tree (with the prices taken over from another LV), and the offer.
    /// </summary>
    internal abstract class saLVReader : IsaLVReader
    {
        internal string m_FileName = "";
        protected LVType m_Type;
        protected int m_DP;
        protected StringBuilder m_LoadMessages = new StringBuilder();
        protected string m_LastMessages = "";
        /// <summary>Unit prices from AddPricesFromGaeb2k, keyed by the normalised OZ.</summary>
        protected Dictionary<string, double> m_Prices = new Dictionary<string, double>();

        /// <summary>Reads the file's text; false with messages when it is not a usable LV.</summary>
        internal abstract bool Load(string bsText);

        /// <summary>Fills the tree of a new document from the source, after the saved settings.</summary>
        protected abstract void Build(saGaeb2kStructure gaeb, StringBuilder messages);

        public LVType GetOrgType() { return m_Type; }
        public int GetOrgDP() { return m_DP; }

        public string GetMessages()
        {
            return m_LoadMessages.ToString() + m_LastMessages;
        }

        /// <summary>The data phase a GAEB 2000 file of this LV gets: priced LVs are offers (84).</summary>
        public virtual int GetRecommendedDP()
        {
            if (m_Prices.Count > 0 && (m_DP == 81 || m_DP == 83))
                return 84;
            return (m_DP >= 81 && m_DP <= 89) ? m_DP : 83;
        }

        public string GetTitle()
        {
            int dp = GetRecommendedDP();
            return "P" + dp + " (" + PhaseName(dp) + ")";
        }

        internal static string PhaseName(int dp)
        {
            switch (dp)
            {
                case 81: return "Leistungsbeschreibung";
                case 82: return "Kostenanschlag";
                case 83: return "Angebotsaufforderung";
                case 84: return "Angebotsabgabe";
                case 85: return "Nebenangebot";
                case 86: return "Auftragserteilung";
                case 89: return "Rechnung";
                default: return "Datenphase " + dp;
            }
        }

        public IsaGaeb2kHandler KonvertToGaeb2k()
        {
            StringBuilder messages = new StringBuilder();
            try
            {
                saGaeb2kHandler handler = new saGaeb2kHandler();
                Build(handler.m_Root, messages);
                if (m_Prices.Count > 0)
                    ApplyPrices(handler.m_Root);
                m_LastMessages = messages.ToString();
                return handler;
            }
            catch (Exception e)
            {
                messages.AppendLine("Fehler bei der Konvertierung: " + e.Message);
                m_LastMessages = messages.ToString();
                return null;
            }
        }

        internal static string NormOZ(string bsOZ)
        {
            return bsOZ.Replace(" ", "").Replace(".", "").TrimStart('0').ToUpperInvariant();
        }

        /// <summary>Takes the unit prices of the other LV's positions by OZ.</summary>
        public bool AddPricesFromGaeb2k(IsaGaeb2kStructure gaebPrices)
        {
            saGaeb2kStructure src = gaebPrices as saGaeb2kStructure;
            if (src == null)
            {
                m_LastMessages = "Es wurde kein LV für die Preise übergeben.\r\n";
                return false;
            }
            Dictionary<string, double> prices = new Dictionary<string, double>();
            foreach (saGaeb2kStructure pos in src.FindAll("Position"))
                if (pos.GetValue("EP") != "")
                    prices[NormOZ(pos.GetValue("OZ"))] = pos.GetValueD("EP");

            IsaGaeb2kHandler own = KonvertToGaeb2k();
            if (own == null)
                return false;
            StringBuilder messages = new StringBuilder();
            int found = 0, missing = 0;
            foreach (saGaeb2kStructure pos in ((saGaeb2kStructure)own.GetGAEB()).FindAll("Position"))
            {
                string oz = NormOZ(pos.GetValue("OZ"));
                double ep;
                if (prices.TryGetValue(oz, out ep))
                {
                    m_Prices[oz] = ep;
                    found++;
                }
                else
                {
                    missing++;
                    messages.AppendLine("Position " + pos.GetValue("OZ").Trim() + ": kein Preis gefunden");
                }
            }
            messages.Insert(0, found + " Positionen verpreist, " + missing + " ohne Preis.\r\n");
            m_LastMessages = messages.ToString();
            return found > 0;
        }

        void ApplyPrices(saGaeb2kStructure root)
        {
            foreach (saGaeb2kStructure pos in root.FindAll("Position"))
            {
                double ep;
                if (m_Prices.TryGetValue(NormOZ(pos.GetValue("OZ")), out ep))
                {
                    pos.SetValue("EP", saGaeb2kStructure.FromDouble(ep, 2));
                    pos.SetValue("GB", saGaeb2kStructure.FromDouble(ep * pos.GetValueD("Menge"), 2));
                }
            }
            saGaeb2kStructure award = (saGaeb2kStructure)root.GetElementByName("Vergabe", false);
            if (award != null && (m_DP == 81 || m_DP == 83))
                award.SetValue("DP", "84");
        }

        /// <summary>Writes the priced ÖNORM LV as an ONLV offer (ÖNORM A 2063 XML).</summary>
        public bool SaveDocumentAsOffer(string bsFileName)
        {
            if (m_Type != LVType.OENORM && m_Type != LVType.ONLV)
            {
                m_LastMessages = "Ein Angebot wird nur für ÖNORM-LVs geschrieben.\r\n";
                return false;
            }
            IsaGaeb2kHandler gaeb = KonvertToGaeb2k();
            if (gaeb == null)
                return false;
            try
            {
                saOnlvReader.WriteOffer((saGaeb2kStructure)gaeb.GetGAEB(), bsFileName);
                return true;
            }
            catch (Exception e)
            {
                m_LastMessages = "Fehler beim Schreiben von " + bsFileName + ": " + e.Message + "\r\n";
                return false;
            }
        }

        /// <summary>The GAEB 2000 frame: GAEBInfo, PrjInfo, Vergabe or Rechnung with DP, LV and LVInfo.</summary>
        internal static saGaeb2kStructure NewFrame(saGaeb2kStructure gaeb, int dp, string bsTitle, string bsCurrency,
                                                  out saGaeb2kStructure lvInfo)
        {
            saGaeb2kStructure info = gaeb.Child("GAEBInfo");
            info.SetValue("Version", "1.2");
            info.SetValue("Datum", DateTime.Now.ToString("dd.MM.yyyy"));
            info.SetValue("ProgSystem", "saDtaConvert2");
            saGaeb2kStructure prj = gaeb.Child("PrjInfo");
            prj.SetValue("Bez", bsTitle);
            prj.SetValue("Wae", bsCurrency);
            saGaeb2kStructure award = gaeb.Child(dp == 89 ? "Rechnung" : "Vergabe");
            award.SetValue("DP", dp.ToString());
            saGaeb2kStructure lv = award.Child("LV");
            lvInfo = lv.Child("LVInfo");
            lvInfo.SetValue("Bez", bsTitle);
            return lv;
        }

        internal static void AddLVGlied(saGaeb2kStructure lvInfo, string bsTyp, int length)
        {
            saGaeb2kStructure g = (saGaeb2kStructure)lvInfo.AddNewStructure("LVGlied");
            g.SetValue("Typ", bsTyp);
            g.SetValue("Laenge", length.ToString());
        }

        internal static saGaeb2kStructure AddPosition(saGaeb2kStructure parent, string bsOZ, string bsMenge, string bsME,
                                                     string bsEP, string bsKurztext, string bsLangtext)
        {
            saGaeb2kStructure pos = (saGaeb2kStructure)parent.AddNewStructure("Position");
            pos.SetValue("OZ", bsOZ);
            pos.SetValue("Menge", bsMenge);
            pos.SetValue("ME", bsME);
            if (!string.IsNullOrEmpty(bsEP))
            {
                double ep = saGaeb2kStructure.ToDouble(bsEP);
                pos.SetValue("EP", saGaeb2kStructure.FromDouble(ep, 2));
                pos.SetValue("GB", saGaeb2kStructure.FromDouble(ep * saGaeb2kStructure.ToDouble(bsMenge), 2));
            }
            AddText(pos, bsKurztext, bsLangtext);
            return pos;
        }

        internal static void AddText(saGaeb2kStructure parent, string bsKurztext, string bsLangtext)
        {
            if (string.IsNullOrEmpty(bsKurztext) && string.IsNullOrEmpty(bsLangtext))
                return;
            saGaeb2kStructure text = (saGaeb2kStructure)parent.AddNewStructure("Beschreibung");
            text.SetValue("Kurztext", bsKurztext);
            text.SetValue("Langtext", bsLangtext);
        }
    }

    /// <summary>GAEB 2000 (.p81-.p89): the file already is the tree.</summary>
    internal class saGaeb2000Reader : saLVReader
    {
        saGaeb2kHandler m_Source;

        internal override bool Load(string bsText)
        {
            string error;
            m_Source = saGaeb2kHandler.Parse(bsText, out error);
            if (m_Source == null)
            {
                m_LoadMessages.AppendLine(error);
                return false;
            }
            saGaeb2kStructure root = m_Source.m_Root;
            IsaGaeb2kStructure award = root.GetElementByName("Vergabe", false) ?? root.GetElementByName("Rechnung", false);
            m_DP = (award == null) ? 0 : award.GetValueI("DP");
            if (m_DP == 0)
            {
                m_Type = LVType.LVGaebO81;
                m_DP = 81;
                m_LoadMessages.AppendLine("Die Datei nennt keine Datenphase, sie wird als 81 gelesen.");
            }
            else if (m_DP <= 82)
                m_Type = LVType.LVGaeb81;
            else if (m_DP <= 84)
                m_Type = LVType.LVGaeb83;
            else if (m_DP == 85)
                m_Type = LVType.LVGaeb85;
            else
                m_Type = LVType.LVGaeb86;
            if (award == null || award.GetElementByName("LV", false) == null)
                m_LoadMessages.AppendLine("Die Datei enthält kein LV.");
            return true;
        }

        protected override void Build(saGaeb2kStructure gaeb, StringBuilder messages)
        {
            gaeb.m_Name = m_Source.m_Root.m_Name;
            Copy(m_Source.m_Root, gaeb);
        }

        static void Copy(saGaeb2kStructure src, saGaeb2kStructure dst)
        {
            foreach (IsaGaeb2kElement item in src.m_Items)
            {
                saGaeb2kAttribute attr = item as saGaeb2kAttribute;
                if (attr != null)
                    dst.AddNewAttribute(attr.m_Name, attr.m_Value);
                else
                    Copy((saGaeb2kStructure)item, (saGaeb2kStructure)dst.AddNewStructure(item.GetName()));
            }
        }
    }
}
