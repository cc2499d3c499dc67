/*
 * Builds a work order document for the order in mBelegNr. Execute loads the order first, then the
 * object, installation, customer, tenant and site records that its fields point to. It then
 * prints, in fixed order, the site block, order text, installation parts with their dimension
 * values, checked items and a padded signature area. The host calls OnAfterPageStart and
 * OnBeforePageClose around the pages, and they share m_IsLastPage with Execute to decide on the
 * continuation line. After output, OnAfterExecute can attach the written file to the order once,
 * guarded by a stamp comparison.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp2750_xbs : IReportModule, IReportModuleEvents
    {
        public IReportHost HostObject { get; set; }

        /// <summary>
        /// Set just before the closing SeitenFuss in Execute, so only the final page skips the
        /// continuation line in OnBeforePageClose.
        /// </summary>
        private bool m_IsLastPage = false;
        /// <summary>
        /// Stays false unless the caller defined RegisterIt; OnAfterExecute attaches the output
        /// only when it is true.
        /// </summary>
        private bool m_RegisterOutput = false;
        /// <summary>
        /// True when the order's Art is below 2; it only chooses the default title.
        /// </summary>
        private bool m_IsWartung = false;

        /// <summary>
        /// Kept as a field because OnAfterExecute reads Ident, ObjektId and AnlagenId from it after
        /// the document is finished.
        /// </summary>
        private IReportRecord m_recAuftrag;
        private IReportRecord m_recObject; 
        private IReportRecord m_recAnlage;
        private IReportRecord m_recKunde;
        private IReportRecord m_recStandort;
        private IReportRecord m_recMieter;

        public bool Execute()
        {
            if (HostObject.IsVar("RegisterIt"))
            {
                m_RegisterOutput = HostObject.EvalBool("$[RegisterIt]");
            }

            HostObject.DefineVariable2("mKastenSymbol","c,10,0");
            HostObject.Set("mKastenSymbol","¨",false);

            // Every later record key is evaluated from fields of this order record, so it must be
            // defined first.
            m_recAuftrag = HostObject.DefineRecord("recAuftrag","WARTUNGSAUFTRAEGE",11,20,HostObject.EvalString("$[mBelegNr<20]"));

            m_IsWartung = HostObject.EvalInt("$[recAuftrag.Art]") < 2;

            if (!HostObject.IsVar("mRepTitle"))
            {
                HostObject.DefineVariable2("mRepTitle","c,250,0");
            }
            if (HostObject.IsEmpty("mRepTitle"))
            {
                // Only an empty title is filled, so a title preset by the caller wins over the
                // Art-based default.
                HostObject.Set("mRepTitle", m_IsWartung ? "Wartungsauftrag" : "Monteurauftrag", false);
            }

            HostObject.DefineVariable2("mTerminText","c,30,0");
            // Starts as the date alone and is replaced by date and time when a time is stored;
            // OnAfterPageStart prints this text as Termin.
            HostObject.Set("mTerminText","$[recAuftrag.Termin]");
            if (!HostObject.IsEmpty("recAuftrag.Uhrzeit"))
            {
                HostObject.Set("mTerminText","$[recAuftrag.Termin] $[recAuftrag.Uhrzeit]");
            }

            m_recObject = HostObject.DefineRecord("recObject","WARTUNGSOBJEKTE",0,8,HostObject.EvalString("$[recAuftrag.ObjektId>8]"));
            m_recAnlage = HostObject.DefineRecord("recAnlage","WARTUNGSANLAGEN",0,8,HostObject.EvalString("$[recAuftrag.AnlagenId>8]"));
            m_recKunde = HostObject.DefineRecord("recKunde","ADRESSSTAMM",0,15,HostObject.EvalString("$[recAuftrag.KdNr<15]"));
            // Defined with an empty key so CheckList can position it per item with FindRecord.
            HostObject.DefineRecord("recEinheit","Mengeneinheiten",0,0,"");

            // The tenant comes from the installation when it names one, otherwise from the object.
            if (!HostObject.IsEmpty("recAnlage.Mieter"))
            {
                m_recMieter = HostObject.DefineRecord("recMieter","ADRESSSTAMM",0,15,HostObject.EvalString("$[recAnlage.Mieter<15]"));
            }
            else
            {
                m_recMieter = HostObject.DefineRecord("recMieter","ADRESSSTAMM",0,15,HostObject.EvalString("$[recObject.Mieter<15]"));
            }

            // The site falls back to the ordering customer when the object has no Standort.
            if (!HostObject.IsEmpty("recObject.Standort"))
            {
                m_recStandort = HostObject.DefineRecord("recStandort","ADRESSSTAMM",0,15,HostObject.EvalString("$[recObject.Standort<15]"));
            }
            else
            {
                m_recStandort = HostObject.DefineRecord("recStandort","ADRESSSTAMM",0,15,HostObject.EvalString("$[recAuftrag.KdNr<15]"));
            }

            // Holds the five dimension names of the installation; AnlagenDaten matches each part's
            // dimension rows against these names.
            HostObject.DefineVariable2("cDimName1","u,40,0");
            HostObject.DefineVariable2("cDimName2","u,40,0");
            HostObject.DefineVariable2("cDimName3","u,40,0");
            HostObject.DefineVariable2("cDimName4","u,40,0");
            HostObject.DefineVariable2("cDimName5","u,40,0");
            HostObject.Set("cDimName1","$[recAnlage.Dimension1]");
            HostObject.Set("cDimName2","$[recAnlage.Dimension2]");
            HostObject.Set("cDimName3","$[recAnlage.Dimension3]");
            HostObject.Set("cDimName4","$[recAnlage.Dimension4]");
            HostObject.Set("cDimName5","$[recAnlage.Dimension5]");

            // Resources and paper are prepared before DokumentStart and the first SeitenKopf,
            // since every following section prints resources.
            HostObject.LoadAdditionalResources("/d");
            HostObject.PaperDefinition("PaperDefinition");
            HostObject.DokumentStart();

            HostObject.SeitenKopf();
            StandOrt();
            AuftragsText();
            AnlagenDaten();
            CheckList();
            FreeLines();

            // Must be set before SeitenFuss so that OnBeforePageClose for the closing page omits
            // the continuation line.
            m_IsLastPage = true;
            HostObject.SeitenFuss();

            HostObject.DokumentEnde();

            return true;
        }

        /// <summary>
        /// Prints the address block and the five label/value header pairs only on page 1; later
        /// pages get nothing extra here.
        /// </summary>
        public void OnAfterPageStart()
        {
            if (HostObject.EvalInt("$[Seite]") == 1)
            {
                HostObject.Set("VorlaufLabel1","Kundennummer");
                HostObject.Set("VorlaufValue1","$[recAuftrag.KdNr]");
                HostObject.Set("VorlaufLabel2","Datum");
                HostObject.Set("VorlaufValue2","$[recAuftrag.Datum]");
                HostObject.Set("VorlaufLabel3","Projekt");
                HostObject.Set("VorlaufValue3","$[recAuftrag.PrjNr]");
                HostObject.Set("VorlaufLabel4","Termin");
                HostObject.Set("VorlaufValue4","$[mTerminText]");
                HostObject.Set("VorlaufLabel5","Monteur");
                HostObject.Set("VorlaufValue5","$[recAuftrag.Monteur]");
                HostObject.ProcessDestAddress("recKunde");
                HostObject.ProcessResource("Adresse");
                HostObject.ProcessResource("Vorlauf");
            }
        }

        /// <summary>
        /// On every page but the last, writes a line one above ZlMax naming the next page, e.g.
        /// closing page 2 prints Fortsetzung auf Seite 3.
        /// </summary>
        public void OnBeforePageClose()
        {
            if (!m_IsLastPage)
            {
                int Seite = HostObject.EvalInt("$[Seite]") + 1;
                string expr = "Fortsetzung auf Seite " + Seite;
                HostObject.Set("Zeile","$[ZlMax] - 1");
                HostObject.ProcessRTextLine(expr,false);
            }
        }

        public void OnAfterExecute(string szOutFileName)
        {
            if (m_RegisterOutput)
            {
                // The stamp returned for the file is what identifies it among the order's
                // attachment rows.
                string stamp = HostObject.RegisterFileReference(szOutFileName);
                string custom = ((int)m_recAuftrag.Get("Ident")).ToString().PadLeft(8);
                IReportRecord RecAnhang = HostObject.DefineRecord("recAnhang9999","WartungsAnhang",0,8,custom);

                // Walks all attachments of the order. A row with the same stamp means the file is
                // already attached, and nothing is inserted. Otherwise LfdNr ends as the last
                // row's number: rows 1 and 2 give a new LfdNr of 3, and no rows give 1.
                int LfdNr = 0;
                while (!RecAnhang.Eof)
                {
                    if ((string)RecAnhang.Get("Stamp") == stamp) return;
                    LfdNr = (int)RecAnhang.Get("LfdNr");
                    RecAnhang.GoNext();
                }

                string fname = System.IO.Path.GetFileName(szOutFileName);
                // Takes the text after the last dot; a name without a dot yields -1 + 1 = 0, so
                // the whole name becomes the extension.
                string ext = fname.Substring(fname.LastIndexOf('.') + 1);

                ++LfdNr;
                RecAnhang.Set("AuftragId",m_recAuftrag.Get("Ident"));
                RecAnhang.Set("PosNr",0);
                RecAnhang.Set("LfdNr",LfdNr);
                RecAnhang.Set("ObjektId",m_recAuftrag.Get("ObjektId"));
                RecAnhang.Set("AnlagenId",m_recAuftrag.Get("AnlagenId"));
                RecAnhang.Set("Stamp",stamp);
                RecAnhang.Set("OrgName",fname);
                RecAnhang.Set("Extension",ext);
                RecAnhang.Insert();
            }
        }

        private void StandOrt()
        {
            HostObject.ProcessResource("Standort");
        }

        /// <summary>
        /// Prints the installation header and one detail block per part; the whole section is
        /// skipped when the order has no installation number.
        /// </summary>
        private void AnlagenDaten()
        {
            if (HostObject.IsEmpty("recAnlage.Nr")) return;

            HostObject.VariablesPush();

            HostObject.ProcessResource("AnlagenKopf");

            // AnzBT caps the parts printed, and 0 means no cap. With AnzBT 3, the check passes for
            // Count 0, 1 and 2 and breaks on the fourth part.
            int AnzBT = HostObject.EvalInt("$[recAnlage.AnzBT]");
            int Count = 0;

            IReportRecord RecTeil = HostObject.DefineRecord("recTeil","WARTUNGSPOSITIONEN",0,8,HostObject.EvalString("$[recAnlage.Ident>8]"));
            while (!RecTeil.Eof)
            {
                if (AnzBT != 0 && Count++ >= AnzBT) break;

                // Each part gets its own pushed variable scope, closed by the VariablesPop after
                // AnlagenDetail, so its cDimWert and cBez definitions are made per part.
                HostObject.VariablesPush();

                HostObject.DefineVariable2("cDimWert1","C,40,0");
                HostObject.DefineVariable2("cDimWert2","C,40,0");
                HostObject.DefineVariable2("cDimWert3","C,40,0");
                HostObject.DefineVariable2("cDimWert4","C,40,0");
                HostObject.DefineVariable2("cDimWert5","C,40,0");
                HostObject.DefineVariable2("cBez","u,40,0");

                // A dimension row whose Bez equals one of the five names fills that slot. A name
                // with no row leaves its slot as defined, and a later row with the same Bez
                // overwrites an earlier value.
                IReportRecord RecDim = HostObject.DefineRecord("recDim","WARTUNGSDIMENSIONEN",0,12,HostObject.EvalString("$[recTeil.AnlagenId>8]$[recTeil.PosNr>4]"));
                while (!RecDim.Eof)
                {
                    HostObject.Set("cBez","$[recDim.Bez]");
                    if (HostObject.CompareString("cBez","=",HostObject.EvalString("$[cDimName1]")))
                    {
                        HostObject.Set("cDimWert1","$[recDim.Wert]");
                    }
                    if (HostObject.CompareString("cBez","=",HostObject.EvalString("$[cDimName2]")))
                    {
                        HostObject.Set("cDimWert2","$[recDim.Wert]");
                    }
                    if (HostObject.CompareString("cBez","=",HostObject.EvalString("$[cDimName3]")))
                    {
                        HostObject.Set("cDimWert3","$[recDim.Wert]");
                    }
                    if (HostObject.CompareString("cBez","=",HostObject.EvalString("$[cDimName4]")))
                    {
                        HostObject.Set("cDimWert4","$[recDim.Wert]");
                    }
                    if (HostObject.CompareString("cBez","=",HostObject.EvalString("$[cDimName5]")))
                    {
                        HostObject.Set("cDimWert5","$[recDim.Wert]");
                    }
                    RecDim.GoNext();
                }

                HostObject.ProcessResource("AnlagenDetail");

                HostObject.VariablesPop();
                RecTeil.GoNext();
            }

            HostObject.VariablesPop();
        }

        /// <summary>
        /// Prints the subject block when Betreff is set, then the order's free text line by line.
        /// </summary>
        private void AuftragsText()
        {
            if (!HostObject.IsEmpty("recAuftrag.Betreff"))
            {
                HostObject.ProcessResource("Betreff");
            }

            // The text key is AUF followed by the Ident right-aligned in 15 characters, e.g. Ident
            // 42 gives AUF, 13 spaces and 42.
            string Custid = "AUF" + m_recAuftrag.Get("Ident").ToString().PadLeft(15);
            string Te1Text = HostObject.ReadMasterDataTextBlob(25,"AU",Custid);
            // Dropping carriage returns and trailing newlines keeps CR LF line ends and a final
            // newline from producing empty trailing lines.
            Te1Text = Te1Text.Replace("\r","").TrimEnd('\n');

            if (!string.IsNullOrEmpty(Te1Text))
            {
                string[] lines = Te1Text.Split('\n');
                foreach (string Text in lines)
                {
                    // Two lines of space are requested before every text line, so a page change
                    // can fall between lines.
                    HostObject.CheckPageSpace(2);
                    HostObject.ProcessLTextLine(Text);
                }
            }
        }

        /// <summary>
        /// Prints only items whose Check flag is set; the heading appears whenever the order has
        /// any items, even if none is checked.
        /// </summary>
        private void CheckList()
        {
            IReportRecord RecPosten = HostObject.DefineRecord("recPosten","WartungsPosten",0,8,HostObject.EvalString("$[recAuftrag.Ident>8]"));
            if (!RecPosten.Eof)
            {
                HostObject.ProcessResource("PostenKopf");
            }
            while (!RecPosten.Eof)
            {
                if (HostObject.EvalBool("$[recPosten.Check]"))
                {
                    HostObject.VariablesPush();

                    int offZeile2 = !HostObject.IsEmpty("recPosten.Bez2") ? 1 : 0;
                    int offZeile3 = !HostObject.IsEmpty("recPosten.Merkmal") ? 1 : 0;
                    // Each item needs 2 lines plus one for Bez2 and one for Merkmal, so 2 to 4;
                    // requesting them up front keeps an item's lines together.
                    int posHight = 2 + offZeile2 + offZeile3;

                    HostObject.CheckPageSpace(posHight);

                    // Positions the unit record on this item's Einheit before PostenZeile is
                    // printed.
                    HostObject.FindRecord("recEinheit",HostObject.EvalString("$[recPosten.Einheit>4]"));

                    HostObject.DefineVariable2("PostenStatus","c,10,0");
                    // MfrDone wins over MfrFail: done gives x, failed gives -, and neither leaves
                    // PostenStatus as just defined.
                    if ((bool)RecPosten.Get("MfrDone"))
                    {
                        HostObject.Set("PostenStatus","x",false);
                    }
                    else if ((bool)RecPosten.Get("MfrFail"))
                    {
                        HostObject.Set("PostenStatus","-",false);
                    }

                    HostObject.ProcessResource("PostenZeile");
                    if (offZeile2 > 0)
                    {
                        HostObject.ProcessResource("PostenZeile2");
                    }

                    if (offZeile3 > 0)
                    {
                        HostObject.ProcessResource("PostenZeile3");
                    }

                    HostObject.VariablesPop();
                }
                RecPosten.GoNext();
            }
        }

        private void FreeLines()
        {
            while (HostObject.EvalBool("$[Zeile] < ($[ZlMax] - 6)"))
            {
                HostObject.ProcessResource("Freizeile");
            }
            while (HostObject.EvalBool("$[Zeile] < ($[ZlMax] - 4)"))
            {
                HostObject.ProcessResource("Monteureinsatz");
            }
            // Forcing Zeile puts the signatures at a fixed distance from the page end;
            // CheckPageSpace(3) then asks for their three lines.
            HostObject.Set("Zeile","$[ZlMax] - 3");
            HostObject.CheckPageSpace(3);
            HostObject.ProcessResource("Unterschriften");
        }
    }
}
