/*
 * Prints one LagerEinKopf document chosen by mBelegNr or BelNr, with its LagerEinPos lines and,
 * depending on the price mode, Vk or Ek totals. Execute resolves the mode, the title and the
 * customer and account records. It then calls the host's PaperDefinition, DokumentStart,
 * SeitenKopf, SeitenFuss and DokumentEnde, while Zeilen and Summen write the content in between.
 * OnAfterPageStart and OnBeforePageClose are the IReportModuleEvents handlers. m_IsLastPage is set
 * just before the final SeitenFuss, which lets the close handler leave out the continuation line
 * on the last page.
 */
using lanlaNix.Interfaces;


namespace lanlaNix.modules

{
    public class rp0283_xbs : IReportModule, IReportModuleEvents
    {
        /// <summary>
        /// Execute always replaces Auto with Vk or Ohne. Ohne prints lines as Zeile1_Text and
        /// prints no totals.
        /// </summary>
        private enum Preisdruck : int
        {
            Auto = 0,
            Ohne = 1,
            Ek = 2,
            Vk = 3
        }

        /// <summary>
        /// Stays false until all lines and totals are printed, so every page closed before that
        /// gets the continuation text.
        /// </summary>
        bool m_IsLastPage;

        bool m_IsVerkauf;
        /// <summary>
        /// Stays Auto (0) when no PreisDruck variable exists.
        /// </summary>
        Preisdruck m_Preisdruck;

        public IReportHost HostObject { get; set; }

        public rp0283_xbs()
        {
        }

        public bool Execute ()
        {
            if ( !HostObject.IsVar ( "mBelegNr" ) ) {
                HostObject.DefineVariable2 ( "mBelegNr", "u,20,0" );
            }
            // An empty mBelegNr falls back to BelNr, but only if that variable exists.
            if ( HostObject.IsEmpty ( "mBelegNr" ) && HostObject.IsVar ( "BelNr" ) ) {
                HostObject.Set ( "mBelegNr", "$[BelNr]", true );
            }
            HostObject.DefineRecord ( "recKopf", "LagerEinKopf", 0, 9, HostObject.EvalString ( "A$[mBelegNr<20]" ) );
            // A non-empty KredKto sets m_IsVerkauf, which decides how Auto is resolved and which
            // default title is used.
            m_IsVerkauf = !HostObject.IsEmpty ( "recKopf.KredKto" );
            if ( HostObject.IsVar ( "PreisDruck" ) ) {
                // The integer is cast with no range check. A value outside 0–3 takes the default
                // branch in Zeilen and produces no totals in Summen.
                m_Preisdruck = (Preisdruck)HostObject.EvalInt ( "$[PreisDruck]" );
            }
            if ( m_Preisdruck == Preisdruck.Auto ) {
                m_Preisdruck = m_IsVerkauf ? Preisdruck.Vk : Preisdruck.Ohne;
            }
            if ( !HostObject.IsVar ( "mRepTitle" ) ) {
                HostObject.DefineVariable2 ( "mRepTitle", "c,250,0" );
            }
            if ( HostObject.IsEmpty ( "mRepTitle" ) ) {
                // The default title is Lagerverkauf only when m_IsVerkauf is true and the mode is
                // Vk. A document with m_IsVerkauf set but Ek chosen still gets Lagerschein.
                HostObject.Set ( "mRepTitle", m_IsVerkauf && m_Preisdruck == Preisdruck.Vk ? "Lagerverkauf" : "Lagerschein", false );
            }
            HostObject.DefineRecord ( "recKunde", "ADRESSSTAMM", 0, 15, HostObject.EvalString ( "$[recKopf.AdrNr<15]" ) );
            // The account key is P or S followed by eight characters of KredKto (1 + 8 = 9, the
            // key length). The letter depends on whether recKopf.AdrNr is filled.
            if ( !HostObject.IsEmpty ( "recKopf.AdrNr" ) ) {
                HostObject.DefineRecord ( "recKonto", "Kontenplan", 0, 9, HostObject.EvalString ( "P$[recKopf.KredKto<8]" ) );
            }
            else {
                HostObject.DefineRecord ( "recKonto", "Kontenplan", 0, 9, HostObject.EvalString ( "S$[recKopf.KredKto<8]" ) );
            }
            HostObject.LoadAdditionalResources ( "/d" );
            HostObject.PaperDefinition ( "PaperDefinition" );
            HostObject.DokumentStart ();
            HostObject.SeitenKopf ();
            Zeilen ();
            Summen ();
            // This has to be set before SeitenFuss so OnBeforePageClose leaves out the
            // continuation line on the final page.
            m_IsLastPage = true;
            HostObject.SeitenFuss ();
            HostObject.DokumentEnde ();
            return true;
        }

        /// <summary>
        /// On page 1 this fills four label/value pairs and prints the recipient address and
        /// Vorlauf. Every page, including the first, gets ZeilenKopf.
        /// </summary>
        public void OnAfterPageStart ()
        {
            if ( HostObject.EvalInt ( "$[Seite]" ) == 1 ) {
                HostObject.Set ( "VorlaufLabel1", "Kundennummer", true );
                HostObject.Set ( "VorlaufValue1", "$[recKopf.KredKto]", true );
                HostObject.Set ( "VorlaufLabel2", "Datum", true );
                HostObject.Set ( "VorlaufValue2", "$[recKopf.Datum]", true );
                HostObject.Set ( "VorlaufLabel3", "Projekt", true );
                HostObject.Set ( "VorlaufValue3", "$[recKopf.PrjNr]", true );
                HostObject.Set ( "VorlaufLabel4", "Konto", true );
                HostObject.Set ( "VorlaufValue4", "$[recKonto.Konto]", true );
                HostObject.ProcessDestAddress ( "recKunde" );
                HostObject.ProcessResource ( "Adresse" );
                HostObject.ProcessResource ( "Vorlauf" );
            }
            HostObject.ProcessResource ( "ZeilenKopf" );
        }

        /// <summary>
        /// On every page except the last, writes the continuation text with Zeile at ZlMax - 1; for
        /// example, on page 2 it writes Fortsetzung auf Seite 3.
        /// </summary>
        public void OnBeforePageClose ()
        {
            if ( !m_IsLastPage ) {
                int page = HostObject.EvalInt ( "$[Seite]" ) + 1;
                string szText = "Fortsetzung auf Seite " + page.ToString ();
                HostObject.Set ( "Zeile", "$[ZlMax] - 1", true );
                HostObject.ProcessRTextLine ( szText, false );
            }
        }

        public void OnAfterExecute (string szOutFileName)
        {
        }

        void Zeilen ()
        {
            HostObject.VariablesPush ();
            HostObject.DefineVariable2 ( "DispPreis", "N,14,2" );
            // The key is A, eight characters of BelNr and " 0", which makes 1 + 8 + 2 = 11
            // characters, matching the key length 11.
            IReportRecord recZeile = HostObject.DefineRecord ( "recZeile", "LagerEinPos", 1, 11, HostObject.EvalString ( "A$[recKopf.BelNr<8] 0" ) );
            while ( !recZeile.Eof ) {
                int cntTxtZeilen = HostObject.IsEmpty ( "recZeile.Bez2" ) ? 0 : 1;
                int cntMhdZeilen = HostObject.IsEmpty ( "recZeile.Merkmal" ) ? 0 : 1;
                // Each position reserves 3 lines, plus one more each for a filled Bez2 and a
                // filled Merkmal, so 5 when both are filled. CheckPageSpace receives this count
                // before any of the position is printed.
                int cntZeilen = 3 + cntTxtZeilen + cntMhdZeilen;
                HostObject.CheckPageSpace ( cntZeilen );
                switch ( m_Preisdruck ) {
                    case Preisdruck.Ek:
                        // Ek and Vk handle the sign in opposite ways. In Ek, a ZuAb of Z keeps
                        // NettoGes as it is and any other value negates it; in Vk, Z negates
                        // VkGesamt.
                        if ( HostObject.EvalString ( "$[recZeile.ZuAb]" ) == "Z" ) {
                            HostObject.Set ( "DispPreis", "$[recZeile.NettoGes]", true );
                        }
                        else {
                            HostObject.Set ( "DispPreis", "0 - $[recZeile.NettoGes]", true );
                        }
                        HostObject.ProcessResource ( "Zeile1_EK" );
                        break;
                    case Preisdruck.Vk:
                        if ( HostObject.EvalString ( "$[recZeile.ZuAb]" ) == "Z" ) {
                            HostObject.Set ( "DispPreis", "0 - $[recZeile.VkGesamt]", true );
                        }
                        else {
                            HostObject.Set ( "DispPreis", "$[recZeile.VkGesamt]", true );
                        }
                        HostObject.ProcessResource ( "Zeile1_VK" );
                        break;
                    default:
                        HostObject.ProcessResource ( "Zeile1_Text" );
                        break;
                }
                if ( cntTxtZeilen > 0 ) {
                    HostObject.ProcessResource ( "Zeile2" );
                }
                if ( cntMhdZeilen > 0 ) {
                    HostObject.ProcessResource ( "Zeile3" );
                }
                recZeile.GoNext ();
            }
            // Sterne follows the last line and is printed before Summen runs.
            HostObject.ProcessResource ( "Sterne" );
            HostObject.VariablesPop ();
        }

        void Summen ()
        {
            HostObject.VariablesPush ();
            // Vk totals are printed only if a LagerEinUst record exists for the document (key A
            // plus eight characters of BelNr). Its amounts are negated for printing, but the rate
            // MwstVH is copied unchanged.
            if ( m_Preisdruck == Preisdruck.Vk ) {
                IReportRecord recUst = HostObject.DefineRecord ( "recUst", "LagerEinUst", 0, 9, HostObject.EvalString ( "A$[recKopf.BelNr<8]" ) );
                if ( !recUst.Eof ) {
                    HostObject.DefineVariable2 ( "Netto", "N,12,2" );
                    HostObject.DefineVariable2 ( "MwstVH", "N,12,2" );
                    HostObject.DefineVariable2 ( "Mwst", "N,12,2" );
                    HostObject.DefineVariable2 ( "Brutto", "N,12,2" );
                    HostObject.Set ( "Netto", "0-$[recUst.Netto]", true );
                    HostObject.Set ( "MwstVH", "$[recUst.UstVH]", true );
                    HostObject.Set ( "Mwst", "0-$[recUst.Ust]", true );
                    HostObject.Set ( "Brutto", "0-$[recUst.Brutto]", true );
                    // Seven lines are reserved before Summen_VK and the payment text that follows
                    // it.
                    HostObject.CheckPageSpace ( 7 );
                    HostObject.ProcessResource ( "Summen_VK" );
                    // If FaelligTage evaluates true, ZahlungNetto is printed; otherwise
                    // ZahlungSofort.
                    if ( HostObject.EvalBool ( "$[recKopf.FaelligTage]" ) ) {
                        HostObject.ProcessResource ( "ZahlungNetto" );
                    }
                    else {
                        HostObject.ProcessResource ( "ZahlungSofort" );
                    }
                }
            }
            else if ( m_Preisdruck == Preisdruck.Ek ) {
                // Ek reserves three lines for Summen_EK. Ohne and any out-of-range mode print no
                // totals.
                HostObject.CheckPageSpace ( 3 );
                HostObject.ProcessResource ( "Summen_EK" );
            }
            HostObject.VariablesPop ();
        }
    }
}
