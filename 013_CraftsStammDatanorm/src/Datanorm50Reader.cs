/*
 * Reads Datanorm 5.0 lines through the same interface and handler as the 4.0 reader, but with a
 * different field layout. The A record alone carries article, price and matchcode data and feeds
 * both AddASatz and AddBSatz, while B records only call AddASatz_X or AddASatz_L. CheckLine again
 * collects unknown units from A records, now from field 5. ProcessLine splits on ';' and
 * dispatches on field 0, skipping G, K, V and E records. Scaling differs in places: the precision
 * field is passed as read, and the sales price in P records is not divided.
 */
using craftsMgt;
using craftsMgt.Database;
using System.Collections.Generic;

namespace CraftsStammDatanorm
{
    /// <summary>
    /// Like the 4.0 reader, its only state is LastError and RabattPflegeEnabled; everything else
    /// goes through the handler passed to ProcessLine.
    /// </summary>
    class Datanorm50Reader : IDatanormFileReader
    {
        /// <summary>
        /// Letztes Fehler
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Set false in the constructor; nothing here reads it.
        /// </summary>
        public bool RabattPflegeEnabled
        {
            get;
            set;
        }
        public Datanorm50Reader()
        {
            LastError = "";
            RabattPflegeEnabled = false;
        }

        /// <summary>
        /// Vorprüfung der Datei
        /// </summary>
        /// <param name="bsLine">Die Zeile</param>
        /// <param name="me">Meneneinheiten</param>
        /// <param name="enableInteractive">interaktive Abfrage?</param>
        /// <param name="undefinedUnits">unbekannte Mengeneinheiten</param>
        public void CheckLine( string bsLine, CMengeneinheiten me, bool enableInteractive, Dictionary<string, string> undefinedUnits )
        {
            // The unit sits in field 5, and the field count is tested inside the unit condition,
            // so A lines with six or fewer fields are skipped. Interactive assignment and
            // upper-cased keys work as in the 4.0 check.
            string[] tokens = bsLine.Split( ';' );
            // Satzart A
            if( tokens[ 0 ] == "A" )
            {
                if( (tokens.Length > 5) && (!string.IsNullOrEmpty( tokens[ 5 ] )) 
                    && (me.GetBaseNrFromText( tokens[ 5 ] ) < 0) )
                {
                    // Falls interaktive Abfrage möglich.. dann so..
                    //noch nicht bekannt..
                    if( enableInteractive == false || (me.AssignInteractive( tokens[ 5 ] ) == false) )
                    {
                        string strError = tokens[5].ToUpperInvariant();
                        if (undefinedUnits.ContainsKey(strError) == false)
                        {
                            undefinedUnits.Add(strError, tokens[5]);
                        }
                    }
                }
            }
        }

        public bool ProcessLine( string bsLine, DatanormHandler handler )
        {
            // No trimming is done, so field positions are the raw 5.0 positions with the record
            // letter at index 0.
            string[] tokens = bsLine.Split(';');

            switch (tokens[0])
            {
                case "A":
                    return onSatz_A(ref tokens, handler);

                case "B":
                    return onSatz_B(ref tokens, handler);

                case "C":
                    return onSatz_C(ref tokens, handler);

                case "Z":
                    return onSatz_Z(ref tokens, handler);

                case "P":
                    return onSatz_P(ref tokens, handler);

                case "J":
                    return onSatz_J(ref tokens, handler);

                case "D":
                    return onSatz_D(ref tokens, handler);

                case "T":
                    return onSatz_T(ref tokens, handler);
                case "R":
                    return onSatz_R(ref tokens, handler);

                case "S":
                    return onSatz_S(ref tokens, handler);

                case "G":
                    break;

                case "K":
                    /* cat-nr: wird nicht verwendet! */
                    break;
                case "V":
                    /* nv: wird nicht verwendet */
                    break;
                // E records are read past here, whereas the 4.0 reader handles E as long text.
                case "E":
                    /* Sonderpreise.. -- Ausnahmepreise -- */
                    break;
                default:
                    // Any other first character except 0x1a is reported by its numeric code, and
                    // processing continues with true.
                    if (tokens[0][0] != (char)0x1a)	// CPM Eof
                        LastError = "Satzart " + (int)tokens[0][0] + " ist nicht bekannt" + "\r\n";
                    break;
            } // switch
            return true;
        }

        /// <summary>
        /// Artikelsatz
        /// </summary>
        private bool onSatz_A(ref string[] tokens, DatanormHandler handler )
        {
            //
            // split fields
            //
            string action = tokens[1];   // Aenderungskennzeichen
            string artikel_nr = tokens[2];   // Artikelnummer
            string kurzBez1 = tokens[3];
            string kurzBez2 = tokens[4];
            string einheit = tokens[5];   // Verpackungseinheit

            //
            // Ausweitung auf Keine-Standard Einheiten von Datanorm
            //
            int mgNr = -1;
            // An empty unit gives -1, and an unknown unit falls back to
            // handler.DefaultMengeneinheit.
            if( string.IsNullOrEmpty( einheit ) == false )
            {
                mgNr = handler.Mengeneinheit.GetBaseNrFromText( einheit );
                if( mgNr < 0 ) 
                    mgNr = handler.DefaultMengeneinheit;
            }

            // A "9" in field 6 is stored as "2"; any other value passes unchanged.
            string tmpBlank = (tokens[6] == "9") ? "2" : tokens[6];

            // Unlike the 4.0 reader, the precision is the integer in field 7 itself, so "2" gives
            // 2 rather than 100; an empty field gives -1.
            int precision = string.IsNullOrEmpty(tokens[7])
                ? -1
                : craftsMgtTools.StringToInt(tokens[7]);

            // Field 8 is in hundredths, "12345" giving 123.45; fields 13 and 15 to 17 are not
            // read.
            double ek = craftsMgtTools.StringToDouble(tokens[8]) / 100;
            string vkKennzeichen = tokens[9];
            string vk1Preis = tokens[10];
            string warenGr = tokens[11];
            string matchcode = tokens[12];

            string mc_lieferant = tokens[14];
            string mc_bestellnummer = tokens[18];
            string mc_herstellerNr = tokens[19];

            int venr = craftsMgtTools.StringToInt(tokens[20]);

            string zusatzBez = tokens[21];

            //
            // Umrechnung MwSt-Kz
            //
            int MWST = -1;   // undefiniert

            // The first character of field 22 is mapped as in the 4.0 reader; an empty field or
            // another character leaves -1.
            if (!string.IsNullOrEmpty(tokens[22]))    // MwSt in Satz?
            {
                switch (tokens[22].Substring(0, 1))
                {   // switch deutscher/österreich MwSt-Kz )
                    case "0": MWST = 7;   // Deutschland 7%
                        break;

                    case "1": MWST = 9;    // Deutschland 9%
                        break;

                    case "2": MWST = 2;    // Österreich 20%
                        break;

                    case "3": MWST = 3;    //Deutschland 3%
                        break;

                    case "4": MWST = 4;    // Deutschland 4%
                        break;

                    case "5": MWST = 5;    // keine MwSt
                        break;

                    case "6": MWST = 6;    // normal
                        break;
                }
            }

            string hersteller = tokens[23];
            string zusatzNr = tokens[24];

            // These three values are always 0 because nothing is read for them from the line.
            int mc_Staffel = 0;  // bisher kein Feld ?
            int umrFak = 0;
            double mc_bestPE = 0; // bisher kein Feld ?

            //
            // insert into DB
            //
            handler.AddASatz(artikel_nr, action, MWST, kurzBez1, kurzBez2, tmpBlank, precision, mgNr,
                                ek, vkKennzeichen, vk1Preis, hersteller);


            // The same line then feeds AddBSatz with matchcode, supplier and additional
            // description first, the three zero values, then order number, manufacturer number,
            // goods group, additional number and the integer from field 20; this order differs
            // from the 4.0 B record call.
            handler.AddBSatz( artikel_nr, matchcode, mc_lieferant, zusatzBez, 
                                mc_Staffel, umrFak, mc_bestPE, mc_bestellnummer, mc_herstellerNr, warenGr, 
                                zusatzNr, venr );
            return true;
        }


        //
        // Matchcodesatz, Datanorm 5.0
        //
        private bool onSatz_B(ref string[] tokens, DatanormHandler handler )
        {
            string action = tokens[1];   // Aenderungskennzeichen
            string artikel_nr = tokens[2];   // Artikelnummer

            // Action A passes field 3 to AddASatz_X and action L removes the article through
            // AddASatz_L; any other action does nothing.
            if (action == "A")
            {
                handler.AddASatz_X(artikel_nr, tokens[3]);
            }
            else if (action == "L")
            {
                handler.AddASatz_L(artikel_nr);
            }
            return true;
        }


        /// <summary>
        /// Arbeitsgang
        /// </summary>
        private bool onSatz_C(ref string[] tokens, DatanormHandler handler )
        {
            // ARBA and ARBS share one handler; TERMIN-1 is skipped, and an unknown subtype only
            // sets LastError.
            switch( tokens[ 2 ] )
            {
                case "ARBA":      // Arbeitsgänge
                case "ARBS":
                    return onSatz_C_Arba( ref tokens, handler );

                case "TERMIN-1":
                    break;

                default: LastError = "Satzart " + tokens[0] + "/" + tokens[2] + " ist nicht bekannt" + "\r\n";
                break;
            }
            return true;
        }

        private bool onSatz_C_Arba( ref string[] tokens, DatanormHandler handler )
        {
            if( tokens[ 1 ] != "N" && tokens[ 1 ] != "A" )
                return true; // löschen...ignorieren..

            string artikel_nr = tokens[3];   // Artikelnummer
            string lohnart = tokens[4];   // Version Lohnart
            string arbeitschemaChar = tokens[5];   // Zutreffendes Arbeitsschema
            double arbeitMinuten = 0;   // arbeit in minuten

            // Other wage types record nothing. Field 6 is converted by the schema in field 5: "1"
            // takes tenths times 0.6, so "150" gives 9; "3" takes thousandths times 60, so "2500"
            // gives 150; any other value keeps tenths, so "150" gives 15.
            if (lohnart == "2")
            {	// wird nur bei Lohnart 2 benutzt
                switch (arbeitschemaChar)
                {
                    case "1":       // 1 = stunden/100
                        arbeitMinuten = 0.6 * (craftsMgtTools.StringToDouble(tokens[6]) / 10);
                        break;
                    case "3":       // min/1000
                        arbeitMinuten = 60 * (craftsMgtTools.StringToDouble(tokens[6]) / 1000);
                        break;
                    default:        // default: wie stunden/100
                        arbeitMinuten = (craftsMgtTools.StringToDouble(tokens[6]) / 10);
                        break;
                }

                handler.AddCSatz_Montage( artikel_nr, arbeitMinuten );
            }
            return true;
        }

        /// <summary>
        /// Preissätze
        /// </summary>
        private bool onSatz_P(ref string[] tokens, DatanormHandler handler )
        {
            string art = tokens[1];   // Aenderungskennzeichen
            int staffel = craftsMgtTools.StringToInt(tokens[2]);
            // The sales price in field 3 is passed unscaled, while the purchase price in field 4
            // is in hundredths.
            double preis_vk = craftsMgtTools.StringToDouble(tokens[3]);
            double preis_ek = craftsMgtTools.StringToDouble(tokens[4]) / 100;
            string super_art = string.Empty;
            // Only staffel 1 reads field 5. A non-empty value there makes the line a super-price
            // entry: the handler gets the field 5 text in the raw-text position and zeros for both
            // discounts.
            if (staffel == 1)
            {
                super_art = tokens[5];
            }

            if( !string.IsNullOrEmpty(super_art) )
            {
                // --> Datanorm Super-Preis! 
                handler.AddPSatz(
                        art,
                        staffel,
                        preis_ek,
                        0,
                        super_art,
                        0,
                        0,
                        0,
                        preis_vk);
            }
            else
            {
                string ez_besttext = "-1";  // = Keine Angaben
                double ez_bestDbl = 0;
                // Each discount pair is read only when the line is long enough, 8 fields for the
                // first and 10 for the second; otherwise its type stays -1 with value 0.
                // Normalisation matches the 4.0 reader, except that "0" has no case here and
                // becomes -1.
                if (tokens.Length >= 8)
                {
                    ez_besttext = tokens[6];
                    string ez_bestStr = tokens[7];
                    switch (ez_besttext)
                    {
						case "1": ez_bestDbl = craftsMgtTools.StringToDouble(ez_bestStr) / 100; break;
						case "2": ez_bestDbl = ((1 - craftsMgtTools.StringToDouble(ez_bestStr) / 1000) * 100); ez_besttext = "1"; break;
						case "3": ez_bestDbl = (-craftsMgtTools.StringToDouble(ez_bestStr) / 100); ez_besttext = "1"; break;
						default: ez_besttext = "-1"; break;
					}
                }

                string mn_besttext = "-1";      // = Keine Angaben
                double mn_bestDbl = 0;
                if (tokens.Length >= 10)
                {
                    mn_besttext = tokens[8];
                    string mn_bestStr = tokens[9];
                    switch (mn_besttext)
                    {
						case "1": mn_bestDbl = craftsMgtTools.StringToDouble(mn_bestStr) / 100; break;
						case "2": mn_bestDbl = ((1 - craftsMgtTools.StringToDouble(mn_bestStr) / 1000) * 100); mn_besttext = "1"; break;
						case "3": mn_bestDbl = ( -craftsMgtTools.StringToDouble(mn_bestStr) / 100); mn_besttext = "1"; break;
						default: mn_besttext = "-1"; break;
					}
                }

                // The raw discount text is passed as empty here, and the unscaled sales price goes
                // last.
                handler.AddPSatz(
                        art,
                        staffel,
                        preis_ek,
                        craftsMgtTools.StringToInt(ez_besttext),
						"",
                        ez_bestDbl,
                        craftsMgtTools.StringToInt(mn_besttext),
                        mn_bestDbl,
                        preis_vk);

            }
            return true;
        }

        private bool onSatz_Z(ref string[] tokens, DatanormHandler handler)
        {
            if (tokens[1] != "N" && tokens[1] != "A")
                return true;

            // Only conversion type "3" in field 4 is supported here; N and A lines of other types
            // set LastError.
            if (tokens[4] == "3")
                return onSatz_Z_Ne(ref tokens, handler);

            //-- sollte nicht vorkommen
            LastError = "Satzart " + tokens[0] + "/" + tokens[4] + " ist nicht bekannt" + "\r\n";
            return true;
        }

        /// <summary>
        /// Umrechnungssatz
        /// </summary>
        private bool onSatz_Z_Ne(ref string[] tokens, DatanormHandler handler )
        {
            string artikelnr = tokens[2];

            double originalMe = craftsMgtTools.StringToDouble(tokens[7]);
            double kalkFak = (craftsMgtTools.StringToDouble(tokens[8]) / 100);
            // Field 7 is the original quantity, field 8 a factor in hundredths and field 9 a
            // conversion factor in thousandths, which is inverted with a zero guard: "4000" gives
            // 4 and then 0.25, while 0 gives 1.
            double umrechnungsFak = (craftsMgtTools.StringToDouble(tokens[9]) / 1000);
            double ek = craftsMgtTools.StringToDouble(tokens[10]) / 100;
            double preiseinheit = craftsMgtTools.StringToDouble(tokens[11]) / 1000;

            // The argument order differs from the 4.0 call: the original quantity comes third and
            // the inverted factor fifth; the price is purchase price times price unit as before.
            handler.AddASatz_Z_Ne( artikelnr, tokens[5], originalMe, 
                                    kalkFak,
                                    1 / (umrechnungsFak == 0 ? 1 : umrechnungsFak),
                                    ek*preiseinheit );
            return true;
        }


        //
        // Interpretierung von Bestelltexten..
        //
        private bool onSatz_D( ref string[] tokens, DatanormHandler handler )
        {
            // Action N passes true; a false result drops the line, and action L deletes the
            // selected text.
            if( handler.SetDimensionsText( tokens[2], tokens[1] == "N") == false )
            {
                // Satz kann nicht vorhanden sein..
                return true;
            }

            if( tokens[1] == "L" )
            {
                handler.DimText.delete();
                handler.DimText_OK = false;
                return true;
            }

            // Only one text line per D record; fields 4, 6 and 5 go to setNewValues in that order.
            handler.DimText.setNewValues(tokens[4], tokens[6], tokens[5]);
            return true;
        }


        //
        // Interpretierung von Langtext
        //
        private bool onSatz_T(ref string[] tokens, DatanormHandler handler )
        {
            string cmd = tokens[ 1 ];
            string artikel_nr = tokens[ 2 ];
            string swArt = "11";
            // The text type comes from field 3: "0" gives "21", "2" gives "14", and anything else
            // keeps "11".
            switch( tokens[ 3 ] )
            {
                case "0": swArt = "21"; break;
                case "2": swArt = "14"; break;

            }
            if( handler.SetLangText( swArt, artikel_nr, cmd == "N") == false )
                return true;    // ASsatz kann nicht vorhanden sein..

            if( cmd == "L" )
            {
                handler.LangText.delete();
                handler.LangText_OK = false;
                return true;
            }

            // Text longer than 55 characters is split: the first 55 go with 0, the article's text
            // is selected again with false, and the rest goes with 1, e.g. 70 characters become 55
            // + 15. The second SetLangText result is not checked.
            var txt = tokens[ 5 ];

            // Datanorm 5.0: Text.. auf 75 Zeichen verlängert, Aufteilen in 2 ZEilen..
            if( txt.Length <= 55 )
            {
                handler.LangText.setNewValues( txt, 1, false );
            }
            else
            {
                handler.LangText.setNewValues( txt.Substring( 0, 55 ), 0, false );
                handler.SetLangText( swArt, artikel_nr, false );
                handler.LangText.setNewValues( txt.Substring( 55 ), 1, false );
            }
            return true;
        }

        //
        // Rabattsätze
        //
        private bool onSatz_R( ref string[] tokens, DatanormHandler handler )
        {
            // Compared with the 4.0 layout each field sits one position earlier: key in field 1,
            // type in field 2, value in field 3, text in field 4.
            handler.SetRabWaGruppe( "R", tokens[ 1 ] );

            switch (tokens[2])
            {
                case "1":   // prozentualer Rabatt
                    handler.RabWaGruppe.m_OPTION1 = 1;
                    handler.RabWaGruppe.m_WERT1 = craftsMgtTools.StringToDouble(tokens[3]) / 100;
                    handler.RabWaGruppe.m_WERT2 = handler.RabWaGruppe.m_WERT1;
                    break;

                case "2":   // Umrechnungsfaktor
                    handler.RabWaGruppe.m_OPTION1 = 2;
                    handler.RabWaGruppe.m_WERT1 = craftsMgtTools.StringToDouble(tokens[3]) / 1000;
                    handler.RabWaGruppe.m_WERT2 = (1 - handler.RabWaGruppe.m_WERT1) * 100;
                    break;

                // Option 3 stores a negated percentage under option 1, so "500" gives -5 in both
                // values.
                case "3":   // prozentualer Aufschlag
                    handler.RabWaGruppe.m_OPTION1 = 1;
                    handler.RabWaGruppe.m_WERT1 = -craftsMgtTools.StringToDouble(tokens[3]) / 100;
                    handler.RabWaGruppe.m_WERT2 = handler.RabWaGruppe.m_WERT1;
                    break;
            }

            handler.RabWaGruppe.m_TEXT = tokens[4];

            handler.FlushRabWaGruppe();
            return true;
        }

        //
        // Warengruppen
        //
        private bool onSatz_S(ref string[] tokens, DatanormHandler handler )
        {
            // An empty field 2 gives a short key from field 1; otherwise field 1 is padded to
            // three characters and field 2 appended. The text is field 3 in both cases.
            if( string.IsNullOrEmpty( tokens[2] ) )
            {	
                // Warengruppen 4-Steller
                handler.SetRabWaGruppe("W", tokens[1]);
                handler.RabWaGruppe.m_TEXT = tokens[3];
                handler.FlushRabWaGruppe();
            }
            else
            {
                // Warengruppen 7-Steller
                handler.SetRabWaGruppe("W", tokens[1].PadRight(3) + tokens[2]);
                handler.RabWaGruppe.m_TEXT = tokens[3];
                handler.FlushRabWaGruppe();
            }
            return true;
        }

        //
        // Preissätze (Zubehör)
        //
        private bool onSatz_J(ref string[] tokens, DatanormHandler handler)
        {
            // Field 4 numbers an article's J lines and field 3 selects the kind, the reverse of
            // the 4.0 layout; only the first deletion line acts.
            int whichJ = craftsMgtTools.StringToInt(tokens[4]);

            if (tokens[1] == "L" && whichJ > 1)		// whichJ 2 .. 9: muss nur ein einziges Mal gelöscht werden
                return true;

            switch (tokens[3])
            {
                case "L":
                    return onSatz_J_L(ref tokens, handler);
                case "1":
                case "2":
                case "3":
                    return onSatz_J_123(ref tokens, handler);
                default: return true;
            }
        }
        private bool onSatz_J_L(ref string[] tokens, DatanormHandler handler)
        {
            int whichJ = craftsMgtTools.StringToInt(tokens[4]);

            if (tokens[1] == "L" && whichJ > 1)		// whichJ 2 .. 9: muss nur ein einziges Mal gelöscht werden
                return true;
            // The amount in field 9 is in thousandths, so "2500" gives 2.5.
            double amount = craftsMgtTools.StringToDouble(tokens[9]) / 1000;
            handler.AddJSatz(tokens[1], tokens[2], whichJ, tokens[5], tokens[6], tokens[8], amount);
            return true;
        }
        private bool onSatz_J_123(ref string[] tokens, DatanormHandler handler)
        {
            if (tokens[1] != "L")	// Action L: macht gar nichts
            {
                int whichJ = craftsMgtTools.StringToInt(tokens[4]);

                // Unlike the 4.0 reader, the text comes from field 6 and the amount from field 7,
                // again in thousandths.
                double amount = craftsMgtTools.StringToDouble(tokens[7]) / 1000;
                handler.AddJSatz_Zubehoer(tokens[2], whichJ, tokens[6], amount);
            }
            return true;
        }
    }
}
