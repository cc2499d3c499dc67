using System;
using System.Linq;
using System.Text;
using galveRa;
using saDtaConvert2;

namespace lorriNo
{
    /// <summary>
    /// Converts a GAEB-2000 structure (invoice or award) into a GAEB DA XML 89B document plus a
    /// flat position list; all work happens in the constructor, so an instance is single-use and
    /// its results are read through the properties.
    /// </summary>
    public class X86toXR_X89B
    {
        private IsaGaeb2kStructure m_Gaeb2kRoot;
        private X86toXR_Settings m_Settings;

        // Die generierten 89B-Daten
        private NavXmlDocument m_xmlDoc;

        // Die Liste aller Bausteine in Gaeb-2000
        private NavXmlDocument m_xmlPositionList;

        // Meldungstext
        private StringBuilder m_Messages;

        // Die verschiedenen Mehrwertsteuerkennzeichen
        private CMwstKennzeichenDictionary m_MwstKennzeichen;
        private CMwstKategorieDictionary m_MwstKategorie;

        // Meldung
        private Boolean m_Success;

        // Längen der Strings für die Ordnungszahl
        private int[] m_OZTokenLength;

        // Anzahl der Plannungsebenen (ohne die Position!)
        int m_NumberOfTitlePlanes = 0;

        // Die Position der ersten Nachkomma-Ziffer im OZ-String (unter Berücksichtigung einer möglichen Verkürzung von rechts)
        int m_PosNrStart;

        // Die Länge des Teils nach dem Komma
        int m_PosNrLength = 9;

        // Laufender Zeiger für ID-Attribute
        Int32 m_LastID = 0;

        /// <summary>
        /// Das interne XML-Dokument für Zugriffe von außen
        /// </summary>
        public NavXmlDocument xmlDocument { get { return m_xmlDoc; } }

        /// <summary>
        /// Das interne XML-Dokument für Zugriffe von außen
        /// </summary>
        public NavXmlDocument xmlPositionList { get { return m_xmlPositionList; } }

        /// <summary>
        /// Die Fehlermeldungen
        /// </summary>
        public string Messages { get { return m_Messages.ToString(); } }

        /// <summary>
        /// Gibt zurück, ob die Konvertierung erfolgreich war
        /// </summary>
        public Boolean Success { get { return m_Success; } }

        public CMwstKategorieDictionary VatList { get { return m_MwstKategorie; } }

        /// <summary>
        /// Startet die Konvertierung; das Ergebnis steht in <see cref="Success"/>
        /// </summary>
        public X86toXR_X89B(IsaGaeb2kStructure Gaeb2kRoot, X86toXR_Settings Settings)
        {
            m_Gaeb2kRoot = Gaeb2kRoot;
            m_Settings = Settings;
            m_Messages = new StringBuilder();

            if (m_Settings == null)
            {
                m_Settings = new X86toXR_Settings();
            }

            // Both output documents are created before any input check, so xmlDocument and
            // xmlPositionList are never null, even when the input was missing and Success is
            // false.
            m_xmlDoc = new NavXmlDocument("GAEB");
            m_xmlPositionList = new NavXmlDocument();
            // The position list root carries the configured prefix and namespace; every
            // Group/Position element appended later lives under this single root.
            m_xmlPositionList.LoadXml(@"<?xml version=""1.0"" encoding=""UTF-8""?><" + m_Settings.BRIDETIA_prefix + ":PositionList xmlns:" + m_Settings.BRIDETIA_prefix + @"=""" + m_Settings.BRIDETIA_namespace + @"""/>");
            // Den Token-Cache für OZ zurücksetzen
            m_OZTokenLength = new int[20];
            m_NumberOfTitlePlanes = 0;
            m_PosNrStart = 0;
            m_PosNrLength = 9;
            m_LastID = 0;
            // Both VAT dictionaries stay null unless the input carries a VAT list;
            // GetMwstKategorie then returns null for every key.
            m_MwstKennzeichen = null;
            m_MwstKategorie = null;

            if (m_Gaeb2kRoot == null)
            {
                m_Messages.AppendLine("Es sind keine Eingabedaten vorhanden.");
            }

            // Die eigentliche Konvertierung
            m_Success = (m_Gaeb2kRoot != null) && Konvert();
        }

        /// <summary>
        /// Gibt den ausgegeben MwSt-Kategorie anhand des Buchungsgruppenschlüssel und dem MwSt-Schlüssel zurück
        /// </summary>
        public CMwstKennzeichen GetMwstKategorie(string bsBuchGrp, string bsKzMwst)
        {
            // Both dictionaries are created together in Konvert, so checking one is enough before
            // looking up the category.
            if (m_MwstKennzeichen != null)
            {
                String bsKey = CMwstKennzeichen.BuildKey(bsBuchGrp, bsKzMwst);
                if (m_MwstKennzeichen.ContainsKey(bsKey))
                {
                    CMwstKennzeichen mwstKz = m_MwstKennzeichen[bsKey];
                    // A code whose category is not registered also gives null, just like an
                    // unknown code.
                    if (m_MwstKategorie.ContainsKey(mwstKz.Kategorie))
                    {
                        return m_MwstKategorie[mwstKz.Kategorie];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Die eigentliche Konvertierung
        /// </summary>
        private Boolean Konvert()
        {
            DateTime now = System.DateTime.Now;

            // Relevante GAEB-Elemente
            IsaGaeb2kStructure gaebPrjInfo = m_Gaeb2kRoot.GetElementByName("PrjInfo", false);

            // Die obere Ebene kann eine X96-Rechnung oder ein X82-Vergabe sein
            IsaGaeb2kStructure gaebInvOrVgb = m_Gaeb2kRoot.GetElementByName("Rechnung", false);
            // X96 invoice data sits under "Rechnung" and X82 award data under "Vergabe"; if
            // neither exists, the following LV lookup dereferences null.
            if (gaebInvOrVgb == null)
            {
                gaebInvOrVgb = m_Gaeb2kRoot.GetElementByName("Vergabe", false);
            }

            // Die LV-Beschreibung wollen wir auch mal haben
            IsaGaeb2kStructure gaebLV = gaebInvOrVgb.GetElementByName("LV", false);
            IsaGaeb2kStructure gaebLVInfo = gaebLV.GetElementByName("LVInfo", false);

            // 1. Xlmnamensraum-Deklarationen
            m_xmlDoc.AppendAttribute("xmlns").Text = "http://www.gaeb.de/GAEB_DA_XML/DA89B/3.3";
            m_xmlDoc.AppendAttribute("xmlns:" + m_Settings.BRIDETIA_prefix).Text = m_Settings.BRIDETIA_namespace;

            // 2. GAEB-Rumpfelemente anlegen
            INavXml xGAEBInfo = m_xmlDoc.AppendElement("GAEBInfo");
            INavXml xPrjInfo = m_xmlDoc.AppendElement("PrjInfo");
            INavXml xInvoice = m_xmlDoc.AppendElement("Invoice");

            // 3. Das GAEBInfo-Element wird soweit es geht gefüllt
            xGAEBInfo.Set("Version", "3.3");
            xGAEBInfo.Set("VersDate", "2020-06");
            xGAEBInfo.Set("Date", NavSystemTools.DateToString(now, true));
            xGAEBInfo.Set("Time", NavSystemTools.TimeToString(now, true, false));
            xGAEBInfo.Set("ProgSystem", "telvovia saX86toXRechnung");
            xGAEBInfo.Set("ProgName", "telvovia saX86toXRechnung");

            // 4. Das Projekt-Element wird soweit es geht gefüllt
            xPrjInfo.Set("NamePrj", NavSystemTools.StrMaxNotBlank(gaebPrjInfo.GetValue("Bez"), 60));
            // The second Set overwrites the first, so the project name ends up limited to 100
            // characters.
            xPrjInfo.Set("NamePrj", NavSystemTools.StrMaxNotBlank(gaebPrjInfo.GetValue("Bez"), 100));
            // GetValue returns an empty string for a missing field, which is why the code compares
            // with "" instead of checking for null.
            if (gaebPrjInfo.GetValue("Wae") != "")
            {
                xPrjInfo.Set("Cur", gaebPrjInfo.GetValue("Wae").ToUpper());
            }
            else
            {
                // Without a currency code in the source, EUR is written as the fallback.
                xPrjInfo.Set("Cur", "EUR");
            }
            if (gaebPrjInfo.GetValue("WaeBez") != "")
            {
                xPrjInfo.Set("CurLbl", gaebPrjInfo.GetValue("WaeBez"));
            }

            // 5. Das Rechnungs-Element wird angelegt
            xInvoice.Set("DP", "89B");

            // 6. Den Empfänger- und den Rechnungssender-Knoten anlegen und befuellen
            INavXml xOWN = xInvoice.AppendElement("OWN");
            m_Settings.Recipient.ToGaebXml(xOWN, m_Settings);
            INavXml xCTR = xInvoice.AppendElement("CTR");
            m_Settings.Issuer.ToGaebXml(xCTR, m_Settings);


            // Zusatztext?
            if (m_Settings.X89B_MitVortexten)
            {
                // Only ZusText children become AddText; every other child of the invoice or award
                // node is skipped here.
                for (IsaGaeb2kStructure child = gaebInvOrVgb.GetFirstChild(); child != null; child = child.GetNextSibling())
                {
                    switch (child.GetName())
                    {
                        case "ZusText":
                            {
                                // 1. Versuchen wir erst mal den RTF-Text
                                String bsText = child.GetValue("TextRTF");
                                if (bsText == "")
                                {
                                    // 2. Wenn nichts kommt, dann den einfahc Text
                                    bsText = child.GetValue("Text");
                                }
                                if (bsText != "")
                                {
                                    INavXml xAddText = xInvoice.AppendElement("AddText");
                                    AddTextContent(xAddText, "DetailAddText", bsText);
                                }
                                break;
                            }
                    }

                }
            }


            // 7. Das Element für die Leistungen/Lieferung in Rechnung einfügen.
            INavXml xBoQ = xInvoice.AppendElement("BoQ");
            // IDs come from one running counter shared with categories, items and generated
            // position-list IDs, so every ID within one conversion is unique.
            xBoQ.AppendAttribute("ID").Text = "ID" + (++m_LastID).ToString();

            // 7.1. Den allgemeinen Leistungsverzeichnis-Section (BoQInfo) befüllen
            INavXml xBoQInfo = xBoQ.AppendElement("BoQInfo");
            xBoQInfo.Set("Name", NavSystemTools.StrMaxNotBlank(gaebPrjInfo.GetValue("Bez"), 20));
            xBoQInfo.Set("LblBoQ", NavSystemTools.StrMaxNotBlank(gaebPrjInfo.GetValue("Bez"), 60));
            xBoQInfo.Set("Date", NavSystemTools.DateToString(NavSystemTools.DateFromString(gaebLVInfo.GetValue("Datum")), true));
            xBoQInfo.Set("OutlCompl", "AllTxt");

            // 7.2. Die Plannungsebene lt. der GAEB-LV-Defintion wird in BoQBkdn beschrieben
            for (IsaGaeb2kStructure child = gaebLVInfo.GetFirstChild(); child != null; child = child.GetNextSibling())
            {
                INavXml xBoQBkdn = xBoQInfo.AppendElement("BoQBkdn");
                xBoQBkdn.Set("Type", "BoQLevel");
                xBoQBkdn.Set("Length", child.GetValue("Laenge"));
                xBoQBkdn.Set("Num", "Yes");

                switch (child.GetName())
                {
                    case "LVGlied":
                        switch (child.GetValue("Typ"))
                        {
                            case "LVStufe":
                                // Title levels fill slots 0..n-1 in order, and the count n becomes
                                // the number of title planes.
                                m_OZTokenLength[m_NumberOfTitlePlanes++] = child.GetValueI("Laenge");
                                m_PosNrStart += child.GetValueI("Laenge");                                
                                break;
                            case "Position":
                                // The item length goes into slot n without advancing the count, so
                                // it must follow all LVStufe entries; an LVStufe after it would
                                // overwrite this slot.
                                m_OZTokenLength[m_NumberOfTitlePlanes] = child.GetValueI("Laenge");
                                m_PosNrLength = child.GetValueI("Laenge");
                                xBoQBkdn.Set("Type", "Item");
                                break;
                            case "Index":
                                // The index length sits one slot after the item, matching
                                // GetRNoPart called with plane n+2.
                                m_OZTokenLength[m_NumberOfTitlePlanes + 1] = child.GetValueI("Laenge");
                                xBoQBkdn.Set("Type", "Index");
                                xBoQBkdn.Set("Num", "No");
                                break;
                        }
                        break;
                }
            }

            // 7.3. Wir lassen den Mehrwertsteuerschlüssel vorladen - sofern vorhanden

            String bsParentBuchGrp = "";
            // "001" is the VAT key used whenever no level up the hierarchy supplies its own.
            String bsParentKzMwst = "001";

            IsaGaeb2kStructure gaebMwStListe = gaebInvOrVgb.GetElementByName("_telvovia_MWStKennzeichenListe", false);
            if (gaebMwStListe != null)
            {
                // This default booking group is inherited by every title and position that has no
                // own _GaebXml_BuchGrp.
                bsParentBuchGrp = gaebMwStListe.GetValue("_telvovia_StandardBuchGrp");

                m_MwstKennzeichen = new CMwstKennzeichenDictionary();
                m_MwstKategorie = new CMwstKategorieDictionary();

                for (IsaGaeb2kStructure gaebMwStListeChild = gaebMwStListe.GetFirstChild(); gaebMwStListeChild != null; gaebMwStListeChild = gaebMwStListeChild.GetNextSibling())
                {
                    if (gaebMwStListeChild.GetName() == "_telvovia_MWStKennzeichen")
                    {
                        CMwstKennzeichen mwst = new CMwstKennzeichen();
                        mwst.BuchGrp = gaebMwStListeChild.GetValue("_telvovia_BuchGrp");
                        mwst.KzMwst = gaebMwStListeChild.GetValue("_telvovia_KzMwst");
                        mwst.Kategorie = gaebMwStListeChild.GetValue("_telvovia_Kateg");
                        mwst.Satz = gaebMwStListeChild.GetValueD("_telvovia_Satz");
                        mwst.Text = gaebMwStListeChild.GetValue("_telvovia_Text");

                        // The checks run in order P13b, Free, Zero; the first flag set to "Yes"
                        // wins and later flags are ignored.
                        if (gaebMwStListeChild.GetValue("_telvovia_P13b") == "Yes")
                        {
                            mwst.Reason = CMwstReason.GermanP13b;
                        }
                        else if (gaebMwStListeChild.GetValue("_telvovia_Free") == "Yes")
                        {
                            mwst.Reason = CMwstReason.Free;
                        }
                        else if (gaebMwStListeChild.GetValue("_telvovia_Zero") == "Yes")
                        {
                            mwst.Reason = CMwstReason.Zero;
                        }
                        else
                        {
                            mwst.Reason = CMwstReason.Default;
                        }

                        // Both dictionaries receive every entry: one keyed by booking group plus
                        // VAT key, the other by category, which GetMwstKategorie chains together.
                        m_MwstKennzeichen.Add(mwst);
                        m_MwstKategorie.Add(mwst);
                    }

                }

            }

            // 7.4. Hier geht es an den Aufbau der Section für die Positionen 

            // Wir legen den Header-Wert mit Total 0 an - da wir erst einen ordentlichen Totals-Element mit Total brauchen, an den wir dann kumulieren.
            INavXml xBoQTotals = xBoQInfo.AppendElement("Totals");
            // Total starts at "0" because each title and position adds to it by reading it back,
            // and GetDouble needs a value present.
            xBoQTotals.Set("Total", FormatDouble(0));

            // Jetzt legen wir den Body on
            INavXml xBoQBody = xBoQ.AppendElement("BoQBody");

            // The LV group entry is written first with an empty LineTotal, so it stays ahead of
            // its children in the list; its total is set after the recursion.
            INavXml xPosRoot = AddToPositionList(xBoQ, 0, true, "LV", "Leistungsverzeichnis", "", "LineTotal=;", bsParentBuchGrp, bsParentKzMwst);

            // Wir legen jetzt den obersten Element-Ebene
            if (!KonvertPlane(gaebLV, xBoQBody, xBoQTotals, 1, "", bsParentBuchGrp, bsParentKzMwst))
            {
                return false;
            }

            // Pauschale oder Rabatt auslesen
            TransferSumDiscount(gaebLVInfo, xBoQTotals);

            // Jetzt übernehmen wir den Diskont als DiscountAmount auf der Root-Ebene. 
            // Titel gehen in die Hochrechnung ein, sollten sie aber eigene Summen und Diskonte haben, so muss das stimmen.
            double dbDiscount = xBoQTotals.GetDouble("TotalNet") - xBoQTotals.GetDouble("Total");
            if (dbDiscount != 0)
            {
                xBoQTotals.AppendElement("DiscountAmount", m_Settings.BRIDETIA_prefix).Text = FormatDouble(dbDiscount);
                AddToPositionList(xBoQTotals, 1, false, "LV", "Pauschalierung oder Rabatt auf das gesamte LV", "", "LineTotal=DiscountAmount;", bsParentBuchGrp, bsParentKzMwst);

            }

            // Die Total-Werte in das Ergebnis-XML übernehmen
            xPosRoot.Set("LineTotal", xBoQTotals.Get("TotalNet"));         

            // 9. Den ganzenschmuh muss man noch mal für die Rechung wiederholen.
            INavXml xInvoiceHeader = xInvoice.AppendElement("InvoiceHeader");
            xInvoiceHeader.Set("RefInvoiceNo", m_Settings.InvoiceNo);
            // If either end of the service period is missing, both dates fall back to the invoice
            // date, so the header always carries a matched pair.
            if (m_Settings.StartingDate <= NavSystemTools.noDate || m_Settings.EndingDate <= NavSystemTools.noDate)
            {
                xInvoiceHeader.Set("ServiceProvisionStartDate", NavSystemTools.DateToString(m_Settings.InvoiceDate, true));
                xInvoiceHeader.Set("ServiceProvisionEndDate", NavSystemTools.DateToString(m_Settings.InvoiceDate, true));
            }
            else
            {
                xInvoiceHeader.Set("ServiceProvisionStartDate", NavSystemTools.DateToString(m_Settings.StartingDate, true));
                xInvoiceHeader.Set("ServiceProvisionEndDate", NavSystemTools.DateToString(m_Settings.EndingDate, true));
            }
            INavXml xInvoiceCreator = xInvoice.AppendElement("InvoiceCreator");
            m_Settings.Issuer.ToGaebXml(xInvoiceCreator, m_Settings);
            
            return true;
        }

        /// <summary>
        /// Erzeugt eine Plannungsebene des Leistungsverzeichnises.
        /// Enthält die Ebene Positionen, wird eine Itemlist erzeugt, sonst werden die Titel als BoQCtgy rekursiv übertragen.
        /// </summary>
        private Boolean KonvertPlane(IsaGaeb2kStructure src, galveRa.INavXml BoQBody, galveRa.INavXml Totals, int Plane, string parentOZ, String bsParentBuchGrp, String bsParentKzMwst)
        {

            // A level that holds any position or markup position is treated as an item list as a
            // whole; titles found there are only reported, not converted.
            if (src.GetItemByName("Position") != null || src.GetItemByName("ZuschlPosition") != null)
            {
                return KonvertPlaneWithItems(src, BoQBody, Totals, parentOZ, Plane, bsParentBuchGrp, bsParentKzMwst);
            }

            else
            {
                // Children other than LVBereich and Hinweis are skipped at title levels.
                for (IsaGaeb2kStructure child = src.GetFirstChild(); child != null; child = child.GetNextSibling())
                {
                    switch (child.GetName())
                    {
                        case "LVBereich":
                            OnTitle(child, BoQBody, Totals, Plane, parentOZ, bsParentBuchGrp, bsParentKzMwst);
                            break;
                        case "Hinweis":
                            OnHinweis(child, BoQBody);
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Erzeugt eine Plannung auf Ebene einer Itemslist mit Positionen und/oder Zuschlagspositionen.
        /// </summary>
        private Boolean KonvertPlaneWithItems(IsaGaeb2kStructure src, galveRa.INavXml BoQBody, galveRa.INavXml Totals, string parentOZ, int Plane, String bsParentBuchGrp, String bsParentKzMwst)
        {
            INavXml xItemList = BoQBody.AppendElement("Itemlist");
            for (IsaGaeb2kStructure child = src.GetFirstChild(); child != null; child = child.GetNextSibling())
            {
                switch (child.GetName())
                {
                    case "LVBereich":
                        // Mixed titles are reported in Messages, but the method still returns
                        // true, so Success is not affected.
                        m_Messages.AppendLine("Titel und Positionen dürfen nicht gemischt vorkommen.");
                        m_Messages.AppendFormat("{0}: {1}\r\n", src.GetValue("OZ"), src.GetValue("Bez"));
                        break;

                    case "Position":
                        OnPosition(child, xItemList, Totals, parentOZ, Plane, bsParentBuchGrp, bsParentKzMwst);
                        break;

                    case "ZuschlPosition":
                        OnZuschlPosition(child, xItemList, Totals, parentOZ, Plane, bsParentBuchGrp, bsParentKzMwst);
                        break;

                    case "Hinweis":
                        OnHinweis(child, xItemList);
                        break;
                }
            }

            return true;
        }

        private Boolean OnHinweis(IsaGaeb2kStructure src, galveRa.INavXml parent)
        {
            if (m_Settings.X89B_MitHinweisen)
            {
                INavXml xRemark = parent.AppendElement("Remark");
                TransferDescription(src, xRemark);
            }
            return true;
        }

        private Boolean OnTitle(IsaGaeb2kStructure src, galveRa.INavXml parent, galveRa.INavXml parentTotals, int Plane, string parentOZ, String bsParentBuchGrp, String bsParentKzMwst)
        {
            // Titles with both ZZV numbers set are skipped completely and contribute nothing to
            // the totals.
            if (src.GetValueI("ZZVGruppeNr") != 0 && src.GetValueI("ZZVLfdNr") != 0)
            {
                // Eigene Vortexter in Leistungsverzeichnis werden nicht exportiert. Das ist auf jeden Fall ein feiner Unterschied zu den GAEB-Spezifikationen.
                return true;
            }
            if (src.GetValue("Entf") == "J")
            {
                return true;
            }

            string bsBuchGrp = this.GetBuchGrp(src, bsParentBuchGrp);
            string bsKzMwst = this.GetKzMwst(src, bsParentKzMwst);

            string RNoPart = GetRNoPart(src.GetValue("OZ"), Plane);
            // Example: parent "01" with RNoPart "02" gives "01.02"; at the top level the parent is
            // empty and no dot is added.
            string myOZ = (parentOZ == "") ? RNoPart : parentOZ + "." + RNoPart;

            // 1. Das BoQCtgy-Element reinkloppen und ausfüllen.      
            INavXml xBoQCtgy = parent.AppendElement("BoQCtgy");
            // The group entry is added before the recursion, so a title always precedes its
            // positions in the position list.
            INavXml xPosRoot = AddToPositionList(xBoQCtgy, Plane, true, myOZ, src.GetValue("Bez"), "", "LineTotal=;", bsBuchGrp, bsKzMwst);
            xBoQCtgy.AppendAttribute("ID").Text = "ID" + (++m_LastID).ToString();
            xBoQCtgy.AppendAttribute("RNoPart").Text = RNoPart;

            // LblTx
            if (m_Settings.X89B_MitTitelText)
            {
                AddTextContent(xBoQCtgy, "LblTx", src.GetValue("Bez"));
            }

            // 2. Der Body im Titel
            INavXml xBoQBody = xBoQCtgy.AppendElement("BoQBody");

            // Wir legen die leakeren Totals an - (siehe oben)
            INavXml xBoQTotals = xBoQCtgy.AppendElement("Totals");
            xBoQTotals.Set("Total", FormatDouble(0));

            // 4. Den KZ auswerten und an den BoQBody anfügen - generisch!
            KonvertPlane(src, xBoQBody, xBoQTotals, Plane + 1, myOZ, bsBuchGrp, bsKzMwst);

            // Jetzt die bridetia:Elemente auf die Ebene
            xBoQCtgy.AppendElement("PosNo", m_Settings.BRIDETIA_prefix).Text = myOZ;
            xBoQCtgy.AppendElement("Plane", m_Settings.BRIDETIA_prefix).Text = Plane.ToString();

            // Pauschale oder Rabatt auslesen
            TransferSumDiscount(src, xBoQTotals);

            // Wichtig: Die Summe (Total) des Titels in den Parent übernehmen
            parentTotals.Set("Total", FormatDouble(parentTotals.GetDouble("Total") + xBoQTotals.GetDouble("TotalNet")));

            // Gegebenenfalls einen DiscountAmount generieren und ans Element anfügen, sonst wird er ignoriert
            double dbDiscount = xBoQTotals.GetDouble("TotalNet") - xBoQTotals.GetDouble("Total");
            if (dbDiscount != 0)
            {
                xBoQTotals.AppendElement("DiscountAmount", m_Settings.BRIDETIA_prefix).Text = FormatDouble(dbDiscount);
                // The discount entry is listed one plane below the title, alongside the title's
                // positions.
                AddToPositionList(xBoQTotals, Plane + 1, false, myOZ, "Pauschalierung oder Rabatt auf den Titel", "", "LineTotal=DiscountAmount;", bsBuchGrp, bsKzMwst);
            }

            // Die Total-Werte in das Ergebnis-XML übernehmen
            xPosRoot.Set("LineTotal", xBoQTotals.Get("TotalNet"));

            return true;
        }

        private string GetBuchGrp(IsaGaeb2kStructure src, String bsParentBuchGrp)
        {
            string bsBuchGrp = src.GetValue("_GaebXml_BuchGrp");
            if (bsBuchGrp != "")
            {
                return bsBuchGrp;
            }
            else
            {
                return bsParentBuchGrp;
            }
        }

        private string GetKzMwst(IsaGaeb2kStructure src, String bsParentKzMwst)
        {
            string bsKzMwst = src.GetValue("_GaebXml_KzMwst");
            if (bsKzMwst != "")
            {
                return bsKzMwst;
            }
            else
            {
                return bsParentKzMwst;
            }

        }

        /// <summary>
        /// Überträgt Pauschale- und Rabattinformationen vom GAEB in das Totals-Element
        /// </summary>
        private void TransferSumDiscount(IsaGaeb2kStructure src, INavXml Totals)
        {
            // A flat sum (SummePsch) takes precedence over SummeNachNL; without either, TotalNet
            // equals Total and no discount arises.
            if (src.GetValue("SummePsch") != "")
            {
                // Wichtig: Wir geben hier immer einen TotalSUM und einen TotalNet aus, damit wir nachher immer die beiden Eigenschaften auf identität testen können und dann auch gleich das amouthnt.Die Entscheidung zur Anzeige, ob eine Pausche vorliegt oder nicht, liegit ausschließlich in der if-Abfrage von TotalSUM != TotalNet.
                Totals.Set("TotalSUM", FormatDouble(src.GetValueD("SummePsch")));
                Totals.Set("TotalNet", FormatDouble(src.GetValueD("SummePsch")));
            }
            else if (src.GetValue("SummeNachNL") != "")
            {
                double dbTotal = Totals.GetDouble("Total");
                double dbDiscount = dbTotal - src.GetValueD("SummeNachNL");
                // Guards the division: with Total 0 no percentage is written, but DiscountAmt is
                // still set.
                if (dbTotal != 0)
                {
                    // Example: Total 1000 and SummeNachNL 950 give a discount of 50 and
                    // DiscountPcnt 5.
                    double dbDiscountPcnt = dbDiscount * 100 / dbTotal;
                    Totals.Set("DiscountPcnt", FormatDouble(dbDiscountPcnt));
                }
                Totals.Set("DiscountAmt", FormatDouble(dbDiscount));
                Totals.Set("TotAfterDisc", FormatDouble(src.GetValueD("SummeNachNL")));
                Totals.Set("TotalNet", FormatDouble(src.GetValueD("SummeNachNL")));
            }
            else
            {
                Totals.Set("TotalNet", FormatDouble(Totals.GetDouble("Total")));
            }
        }

        /// <summary>
        /// Überträgt eine Position in eine Itemlist mit Objekten vom Typ Item aus <paramref name="src"/>.
        /// </summary>
        private Boolean OnPosition(IsaGaeb2kStructure src, galveRa.INavXml Itemlist, galveRa.INavXml parentTotals, string parentOZ, int Plane, String bsParentBuchGrp, String bsParentKzMwst)
        {
            // Template positions, optional positions (Bedarf "E") and deleted positions return
            // before any output, so they add nothing to the totals or the position list.
            if (src.GetValueI("ZZGruppeNr") != 0 && src.GetValueI("ZZLfdNr") != 0)
            {
                // Eigene Vortexter in Leistungsverzeichnis werden nicht exportiert. Das ist auf jeden Fall ein feiner Unterschied zu den GAEB-Spezifikationen.
                return true;
            }
            if (src.GetValue("Entf") == "J")
            {
                return true;
            }
            if (src.GetValue("Bedarf") == "E")
            {
                // E...Eventualpositionen
                return true;
            }

            String bsBuchGrp = this.GetBuchGrp(src, bsParentBuchGrp);
            String bsKzMwst = this.GetKzMwst(src, bsParentKzMwst);

            // Das komplette OZ - gekürzt durch den Import des X83 ist die sicherere Variante, als src.GetValue("OZ").TrimEnd(new char[] { '_' });
            string RNoPart = GetRNoPart(src.GetValue("OZ"), m_NumberOfTitlePlanes + 1);
            string RNoIndex = GetRNoPart(src.GetValue("OZ"), m_NumberOfTitlePlanes + 2);

            string myOZ = (parentOZ == "") ? RNoPart : parentOZ + "." + RNoPart;
            if (RNoIndex != "")
            {
                myOZ = myOZ + "." + RNoIndex;
            }

            // 1. Das Item-Element reinkloppen und ausfüllen.      
            INavXml xItem = Itemlist.AppendElement("Item");
            xItem.AppendAttribute("ID").Text = "ID" + (++m_LastID).ToString();
            xItem.AppendAttribute("RNoPart").Text = RNoPart;
            if (RNoIndex != "")
            {
                xItem.AppendAttribute("RNoIndex").Text = RNoIndex;
            }

            // Die gegebene Menge, wie sie aus der Abrechnung kommt
            double billQty = (src.GetValue("ReMenge") != "") ? src.GetValueD("ReMenge") : src.GetValueD("Menge");
            String billUnit = src.GetValue("ME").Trim();
            String bstrUnitPrice = src.GetValue("EP").Trim();

            // Fix für Gaeb-Pauschalen: EP in GB und Menge0 -> Einzelpreis := Pauschale, Menge := 1, ME := PSCH
            if (src.GetValueD("GB") != 0 && billQty == 0)
            {
                bstrUnitPrice = src.GetValue("GB");
                billQty = 1;
                if (billUnit == "")
                {
                    billUnit = "PSCH";
                }
            }

            xItem.Set("BillQty", FormatDouble(billQty));
            xItem.Set("QU", billUnit);
            if (bstrUnitPrice != "")
            {
                xItem.Set("UP", FormatDouble(NavSystemTools.StringToDouble(bstrUnitPrice, false)));
            }

            if (src.GetValue("NachlassProz") != "")
            {
                xItem.Set("DiscountPcnt", FormatDouble(src.GetValueD("NachlassProz")));
            }
            // IT is taken directly from GB and not computed as quantity times price, so it is what
            // drives the totals.
            xItem.Set("IT", FormatDouble(src.GetValueD("GB")));

            // Den Positionstext
            if (m_Settings.X89B_MitPosText)
            {
                TransferDescription(src, xItem);
            }

            // Einen Positions-Verweis auf das Element
            xItem.AppendElement("PosNo", m_Settings.BRIDETIA_prefix).Text = myOZ;

            // Iteration der Totals
            parentTotals.Set("Total", FormatDouble(parentTotals.GetDouble("Total") + xItem.GetDouble("IT")));

            // Das Element zur bridetia:PositionList hinzufügen
            string bsAdditionalFields = "Quantity=BillQty;Unit=QU;UnitPrice=UP;DiscountPcnt=DiscountPcnt;LineTotal=IT;";
            AddToPositionList(xItem, Plane, false, myOZ, GetKurztext(src), GetLangtext(src), bsAdditionalFields, bsBuchGrp, bsKzMwst);

            return true;
        }


        /// <summary>
        /// Überträgt eine Zuschlagsposition in eine Itemlist mit Objekten vom Typ MarkupItem aus <paramref name="src"/>.
        /// </summary>
        private Boolean OnZuschlPosition(IsaGaeb2kStructure src, galveRa.INavXml Itemlist, galveRa.INavXml parentTotals, string parentOZ, int Plane, String bsParentBuchGrp, String bsParentKzMwst)
        {
            if (src.GetValueI("ZZGruppeNr") != 0 && src.GetValueI("ZZLfdNr") != 0)
            {
                // Eigene Vortexter in Leistungsverzeichnis werden nicht exportiert. Das ist auf jeden Fall ein feiner Unterschied zu den GAEB-Spezifikationen.
                return true;
            }
            if (src.GetValue("Entf") == "J")
            {
                return true;
            }
            if (src.GetValue("Bedarf") == "E")
            {
                // E...Eventualpositionen
                return true;
            }

            String bsBuchGrp = this.GetBuchGrp(src, bsParentBuchGrp);
            String bsKzMwst = this.GetKzMwst(src, bsParentKzMwst);

            // Das komplette OZ - gekürzt durch den Import des X83 ist die sicherere Variante, als src.GetValue("OZ").TrimEnd(new char[] { '_' });
            string RNoPart = GetRNoPart(src.GetValue("OZ"), m_NumberOfTitlePlanes + 1);
            string RNoIndex = GetRNoPart(src.GetValue("OZ"), m_NumberOfTitlePlanes + 2);

            string myOZ = (parentOZ == "") ? RNoPart : parentOZ + "." + RNoPart;
            if (RNoIndex != "")
            {
                myOZ = myOZ + "." + RNoIndex;
            }

            // 1. Das Item-Element reinkloppen und ausfüllen.      
            INavXml xItem = Itemlist.AppendElement("MarkupItem");
            xItem.AppendAttribute("ID").Text = "ID" + (++m_LastID).ToString();
            xItem.AppendAttribute("RNoPart").Text = RNoPart;
            if (RNoIndex != "")
            {
                xItem.AppendAttribute("RNoIndex").Text = RNoIndex;
            }

            // Markup items contribute their GB value through IT to the totals, the same way
            // ordinary items do.
            xItem.Set("MarkupType", "ListInSubQty");
            xItem.Set("ITMarkup", FormatDouble(src.GetValueD("GBZuschl")));
            xItem.Set("Markup", FormatDouble(src.GetValueD("Zuschlag")));

            if (src.GetValue("NachlassProz") != "")
            {
                xItem.Set("DiscountPcnt", FormatDouble(src.GetValueD("NachlassProz")));
            }
            xItem.Set("IT", FormatDouble(src.GetValueD("GB")));

            // Den Positionstext
            if (m_Settings.X89B_MitPosText)
            {
                TransferDescription(src, xItem);
            }

            // Einen Positions-Verweis auf das Element
            xItem.AppendElement("PosNo", m_Settings.BRIDETIA_prefix).Text = myOZ;

            // Iteration der Totals
            parentTotals.Set("Total", FormatDouble(parentTotals.GetDouble("Total") + xItem.GetDouble("IT")));

            // Das Element zur bridetia:PositionList hinzufügen
            string bsAdditionalFields = "LineTotal=IT;";
            AddToPositionList(xItem, Plane, false, myOZ, GetKurztext(src), GetLangtext(src), bsAdditionalFields, bsBuchGrp, bsKzMwst);

            return true;
        }


        /// <summary>
        /// Die Beschreibung wird von XLanguageText -> XDescription umgesetzt.
        /// </summary>
        private bool TransferDescription(IsaGaeb2kStructure src, INavXml dst)
        {
            INavXml xDescription = dst.AppendElement("Description");

            INavXml xCompleteText = xDescription.AppendElement("CompleteText");

            string bsKurztext = GetKurztext(src);
            string bsLangtext = GetLangtext(src);
            // If only one of the two texts exists, it becomes the detail text and no OutlineText
            // is written; if both are empty, an empty DetailTxt remains.
            if (bsLangtext == "" || bsKurztext == "")
            {
                // Ist nur einer der beiden Texte vorhanden, wird er als Langtext ausgegeben
                bsLangtext = bsKurztext + bsLangtext;
                bsKurztext = "";
            }

            INavXml xDetailTxt = xCompleteText.AppendElement("DetailTxt");
            AddTextContent(xDetailTxt, "Text", bsLangtext);

            if (bsKurztext != "")
            {
                INavXml xOutlineText = xCompleteText.AppendElement("OutlineText");
                INavXml xOutlTxt = xOutlineText.AppendElement("OutlTxt");
                AddTextContent(xOutlTxt, "TextOutlTxt", bsKurztext);
            }

            return true;
        }

        /// <summary>
        /// Holt den Langtext aus dem Beschreibung-Unterlement. Sollt es nicht existieren, gibt es einen leeren String zurück.
        /// </summary>
        private string GetLangtext(IsaGaeb2kStructure src)
        {
            IsaGaeb2kStructure gaebBeschreibung = (IsaGaeb2kStructure)src.GetItemByName("Beschreibung");
            if (gaebBeschreibung == null)
            {
                return "";
            }

            return gaebBeschreibung.GetValue("Langtext");
        }

        /// <summary>
        /// Holt den Kurztext aus dem Beschreibung-Unterlement. Sollt es nicht existieren, gibt es einen leeren String zurück.
        /// </summary>
        private string GetKurztext(IsaGaeb2kStructure src)
        {
            IsaGaeb2kStructure gaebBeschreibung = (IsaGaeb2kStructure)src.GetItemByName("Beschreibung");
            if (gaebBeschreibung == null)
            {
                return "";
            }

            return gaebBeschreibung.GetValue("Kurztext");
        }

        private string FormatDouble(double d)
        {
            return NavSystemTools.DoubleToCoreString(d, ".");
        }

        private string GetRNoPart(string OZ, int Plane)
        {

            int iStart = 0;
            // The start offset is the sum of the lengths of all earlier planes. Example: lengths
            // {2,2,4} with Plane 3 start at 4 and take 4 characters.
            for (int i = 0; i < Plane - 1; i++)
            {
                iStart = iStart + m_OZTokenLength[i];
            }

            // Padding to 50 keeps Substring in range for short OZ values; planes whose lengths add
            // up past 50 still throw. The empty trim sets remove whitespace.
            return OZ.PadRight(50).Substring(iStart, m_OZTokenLength[Plane - 1]).TrimEnd(new char[] { }).TrimStart(new char[] { });
        }

        /// <summary>
        /// Fügt Text aus GAEB-Files als Formatierten Text (einfach umgebrochen)
        /// </summary>
        /// <param name="Parent"></param>
        private void AddTextContent(INavXml Parent, string bsName, String bsText)
        {

            INavXml child = Parent.AppendElement(bsName);

            StringBuilder sb = new StringBuilder();
            // CR is dropped and each LF becomes a br; text between breaks becomes a span, so blank
            // lines give consecutive br elements without an empty span.
            foreach (char c in bsText)
            {
                switch (c)
                {
                    case '\r':
                        // Ignorieren
                        break;
                    case '\n':
                        if (sb.Length > 0)
                        {
                            child.AppendElement("span").Text = sb.ToString();
                        }
                        sb.Clear();
                        child.AppendElement("br");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            if (sb.Length > 0)
            {
                child.AppendElement("span").Text = sb.ToString();
            }
        }


        /// <summary>
        /// Fügt das Element einer Positionsliste an.
        /// </summary>
        /// <param name="bIsGroup">true Gruppenelement, false Positionselement.</param>
        /// <param name="posNo">Die Positionsnummer; ist sie leer, wird eine neue ID vergeben.</param>
        private INavXml AddToPositionList(INavXml xSrc, int Depth, bool bIsGroup, string posNo, string shortText, string longText, string bsAdditionalFields, string bsBuchGrp, string bsKzMwSt)
        {
            INavXml xElement = this.m_xmlPositionList.AppendElement(bIsGroup ? "Group" : "Position");

            xElement.AppendAttribute("Plane").Text = Depth.ToString();
            // An empty posNo is replaced by a newly generated ID from the shared counter.
            xElement.Set("ID", String.IsNullOrEmpty(posNo) ? "ID" + (++m_LastID).ToString() : posNo);
            xElement.Set("BuchGrp", bsBuchGrp);
            xElement.Set("KzMwst", bsKzMwSt);

            // With no short text, the long text becomes Description and Description2 is left out.
            if (shortText == "")
            {
                xElement.Set("Description", longText);
            }
            else
            {
                xElement.Set("Description", shortText);
                if (longText != "")
                {
                    xElement.Set("Description2", longText);
                }
            }

            // Die Zusatzinformationen

            NavTokenDictinary tokens = NavSystemTools.ListTokens(bsAdditionalFields);
            for (int index = 0; index < tokens.Count; index++)
            {
                string value = xSrc.Get(tokens.ElementAt(index).Value);
                if (value != "")
                {
                    xElement.Set(tokens.ElementAt(index).Key, value);
                }
            }


            return xElement;
        }
    }
}
