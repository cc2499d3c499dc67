using System;
using System.Collections.Generic;
using System.Text;

namespace saDtaConvert2
{
    /// <summary>
    /// ÖNORM record file: one record a line, fields split by ';', the record type first.
    /// 00;OENORM;... head, 01;LV-Bezeichnung;Datum;Währung, 02;AG-Name;Straße;PLZ;Ort,
    /// 10;LG-Nr;Überschrift, 11;ULG-Nr;Überschrift, 12;Vorbemerkung (a line of the current group),
    /// 20;Pos-Nr;Menge;Einheit;EP;Stichwort, 21;Langtext (a line of the current position), 99 end.
    /// The OZ is LG (2) + ULG (2) + position (3).
    /// </summary>
    internal class saOenormReader : saLVReader
    {
        List<string[]> m_Records = new List<string[]>();

        internal override bool Load(string bsText)
        {
            m_Type = LVType.OENORM;
            m_DP = 83;
            int line = 0;
            foreach (string l in bsText.Replace("\r\n", "\n").Split('\n'))
            {
                line++;
                if (l.Trim() == "")
                    continue;
                string[] f = l.Split(';');
                switch (f[0])
                {
                    case "00": case "01": case "02": case "10": case "11": case "12": case "20": case "21": case "99":
                        m_Records.Add(f);
                        break;
                    default:
                        m_LoadMessages.AppendLine("Zeile " + line + ": unbekannte Satzart " + f[0] + " wird übergangen.");
                        break;
                }
            }
            if (!m_Records.Exists(r => r[0] == "20"))
                m_LoadMessages.AppendLine("Das LV enthält keine Positionen.");
            return true;
        }

        static string F(string[] f, int i)
        {
            return (i < f.Length) ? f[i].Trim() : "";
        }

        protected override void Build(saGaeb2kStructure gaeb, StringBuilder messages)
        {
            string[] head = m_Records.Find(r => r[0] == "01") ?? new string[] { "01" };
            saGaeb2kStructure lvInfo;
            saGaeb2kStructure lv = NewFrame(gaeb, m_DP, F(head, 1), F(head, 3), out lvInfo);
            lvInfo.SetValue("Datum", F(head, 2));
            AddLVGlied(lvInfo, "LVStufe", 2);
            AddLVGlied(lvInfo, "LVStufe", 2);
            AddLVGlied(lvInfo, "Position", 3);
            bool remarksWithOZ = saGaebTransferSettings.OenormRemarksWithOZ;
            saGaeb2kStructure lg = null, ulg = null, group = null, pos = null;
            string lgNr = "00", ulgNr = "00";
            foreach (string[] r in m_Records)
            {
                switch (r[0])
                {
                    case "02":
                        {
                            saGaeb2kStructure adr = ((saGaeb2kStructure)lv.m_Parent.AddNewStructure("AG")).Child("Adresse");
                            adr.SetValue("Name1", F(r, 1));
                            adr.SetValue("Strasse", F(r, 2));
                            adr.SetValue("PLZ", F(r, 3));
                            adr.SetValue("Ort", F(r, 4));
                            break;
                        }
                    case "10":
                        lgNr = F(r, 1).PadLeft(2, '0');
                        group = lg = (saGaeb2kStructure)lv.AddNewStructure("LVBereich");
                        lg.SetValue("OZ", lgNr);
                        lg.SetValue("Bez", F(r, 2));
                        ulg = null;
                        pos = null;
                        break;
                    case "11":
                        if (lg == null)
                        {
                            messages.AppendLine("Unterleistungsgruppe " + F(r, 1) + " ohne Leistungsgruppe wird übergangen.");
                            break;
                        }
                        ulgNr = F(r, 1).PadLeft(2, '0');
                        group = ulg = (saGaeb2kStructure)lg.AddNewStructure("LVBereich");
                        ulg.SetValue("OZ", lgNr + ulgNr);
                        ulg.SetValue("Bez", F(r, 2));
                        pos = null;
                        break;
                    case "12":
                        if (group != null)
                        {
                            saGaeb2kStructure h = (saGaeb2kStructure)group.GetElementByName("Hinweis", false);
                            if (h == null)
                            {
                                h = (saGaeb2kStructure)group.AddNewStructure("Hinweis");
                                if (remarksWithOZ)
                                    h.SetValue("OZ", group.GetValue("OZ"));
                                AddText(h, "", F(r, 1));
                            }
                            else
                            {
                                saGaeb2kStructure t = h.Child("Beschreibung");
                                t.SetValue("Langtext", t.GetValue("Langtext") + "\r\n" + F(r, 1));
                            }
                        }
                        break;
                    case "20":
                        if (ulg == null)
                        {
                            messages.AppendLine("Position " + F(r, 1) + " ohne Unterleistungsgruppe wird übergangen.");
                            pos = null;
                            break;
                        }
                        pos = AddPosition(ulg, lgNr + ulgNr + F(r, 1).PadLeft(3, '0'), F(r, 2), F(r, 3), F(r, 4), F(r, 5), "");
                        break;
                    case "21":
                        if (pos != null)
                        {
                            saGaeb2kStructure t = pos.Child("Beschreibung");
                            string lang = t.GetValue("Langtext");
                            t.SetValue("Langtext", lang == "" ? F(r, 1) : lang + "\r\n" + F(r, 1));
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// GAEB 90 (.d81-.d90): lines of 80 characters, record type in columns 1-2, data in 3-74,
    /// a line number in 75-80. 00 DP (cols 3-4); 01 LV-Bezeichnung (3-62), Datum (63-72);
    /// 02 Projekt (3-62), Währung (63-65); 03 AG-Name (3-42); 05 OZ mask, one digit a level
    /// (the last two: position and index length); 11 LV-Bereich OZ (3-11), Bezeichnung (12-74);
    /// 21 position OZ (3-11), Menge (12-22), Einheit (23-26), EP (27-37); 25 Kurztext;
    /// 26 Langtext line; 27 bidder's text line (replaces the Langtext when set so); 31 end of
    /// LV-Bereich; 99 end.
    /// </summary>
    internal class saGaeb90Reader : saLVReader
    {
        List<string> m_Lines = new List<string>();

        internal override bool Load(string bsText)
        {
            m_Type = LVType.LVGaeb90;
            foreach (string l in bsText.Replace("\r\n", "\n").Split('\n'))
                if (l.Trim() != "")
                    m_Lines.Add(l.PadRight(80));
            string dp = Col(m_Lines[0], 3, 2);
            if (!int.TryParse(dp, out m_DP) || m_DP < 81 || m_DP > 90)
            {
                m_LoadMessages.AppendLine("GAEB 90: Satz 00 nennt keine gültige Datenphase (" + dp + ").");
                return false;
            }
            if (!m_Lines.Exists(l => l.StartsWith("21")))
                m_LoadMessages.AppendLine("Das LV enthält keine Positionen.");
            return true;
        }

        /// <summary>Columns from..from+length-1 (1-based), trimmed.</summary>
        static string Col(string bsLine, int from, int length)
        {
            return bsLine.Substring(from - 1, length).Trim();
        }

        protected override void Build(saGaeb2kStructure gaeb, StringBuilder messages)
        {
            string head = m_Lines.Find(l => l.StartsWith("01")) ?? "01".PadRight(80);
            string prj = m_Lines.Find(l => l.StartsWith("02")) ?? "02".PadRight(80);
            saGaeb2kStructure lvInfo;
            saGaeb2kStructure lv = NewFrame(gaeb, m_DP, Col(head, 3, 60), Col(prj, 63, 3), out lvInfo);
            ((saGaeb2kStructure)gaeb.GetElementByName("PrjInfo", false)).SetValue("Bez", Col(prj, 3, 60));
            lvInfo.SetValue("Datum", Col(head, 63, 10));
            bool replace = saGaebTransferSettings.Gaeb90ZA86ReplaceLangtext;
            Stack<saGaeb2kStructure> groups = new Stack<saGaeb2kStructure>();
            groups.Push(lv);
            saGaeb2kStructure current = null;
            bool bidderText = false;
            int lineNo = 0;
            foreach (string l in m_Lines)
            {
                lineNo++;
                switch (l.Substring(0, 2))
                {
                    case "03":
                        ((saGaeb2kStructure)lv.m_Parent.AddNewStructure("AG")).Child("Adresse").SetValue("Name1", Col(l, 3, 40));
                        break;
                    case "05":
                        {
                            string mask = Col(l, 3, 9);
                            for (int i = 0; i < mask.Length; i++)
                            {
                                int len = mask[i] - '0';
                                if (i < mask.Length - 2)
                                    AddLVGlied(lvInfo, "LVStufe", len);
                                else if (i == mask.Length - 2)
                                    AddLVGlied(lvInfo, "Position", len);
                                else if (len > 0)
                                    AddLVGlied(lvInfo, "Index", len);
                            }
                            break;
                        }
                    case "11":
                        current = (saGaeb2kStructure)groups.Peek().AddNewStructure("LVBereich");
                        current.SetValue("OZ", Col(l, 3, 9));
                        current.SetValue("Bez", Col(l, 12, 63));
                        groups.Push(current);
                        break;
                    case "31":
                        if (groups.Count > 1)
                            groups.Pop();
                        else
                            messages.AppendLine("Zeile " + lineNo + ": Satz 31 ohne offenen LV-Bereich.");
                        current = null;
                        break;
                    case "21":
                        current = AddPosition(groups.Peek(), Col(l, 3, 9), Col(l, 12, 11), Col(l, 23, 4), Col(l, 27, 11), "", "");
                        bidderText = false;
                        break;
                    case "25":
                    case "26":
                    case "27":
                        if (current == null)
                        {
                            messages.AppendLine("Zeile " + lineNo + ": Text ohne Position wird übergangen.");
                            break;
                        }
                        {
                            saGaeb2kStructure t = current.Child("Beschreibung");
                            string name = (l[1] == '5') ? "Kurztext" : "Langtext";
                            string old = t.GetValue(name);
                            if (l[1] == '7' && replace && !bidderText)
                                old = "";
                            bidderText |= (l[1] == '7');
                            t.SetValue(name, old == "" ? Col(l, 3, 72) : old + (name == "Kurztext" ? " " : "\r\n") + Col(l, 3, 72));
                        }
                        break;
                }
            }
            if (groups.Count > 1)
                messages.AppendLine("GAEB 90: " + (groups.Count - 1) + " LV-Bereich(e) ohne Satz 31.");
        }
    }
}
