/*
 * Turns semicolon-separated Datanorm 4.0 lines into calls on a DatanormHandler. CheckLine is a
 * pre-pass over article (A) records that collects quantity-unit texts the CMengeneinheiten table
 * cannot resolve. ProcessLine splits a line and dispatches on the record letter in field 0 to one
 * private onSatz_ method per record kind. Each of those methods reads fixed field positions,
 * scales numeric fields by fixed divisors, and passes the values to the handler, which also holds
 * the shared current text block and discount group. Problems are reported only through LastError,
 * and every shown path returns true, so a bad line never stops the caller.
 */
using craftsMgt;
using craftsMgt.Database;
using System.Collections.Generic;

namespace CraftsStammDatanorm
{
    /// <summary>
    /// Its only state is LastError and RabattPflegeEnabled; each record handler writes through the
    /// DatanormHandler passed to ProcessLine.
    /// </summary>
    class Datanorm40Reader : IDatanormFileReader
    {
        /// <summary>
        /// Letztes Fehler
        /// </summary>
        public string LastError { get; set; }

        public bool RabattPflegeEnabled
        {
            get;
            set;
        }
        /// <summary>
        /// Starts with an empty error text and with RabattPflegeEnabled switched off.
        /// </summary>
        public Datanorm40Reader()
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
            // Only fields 0 and 8 are read here, and the length test means A lines with fewer than
            // nine fields are not checked; lines of every other kind pass without effect.
            string[] tokens = bsLine.Split( ';' );

            // Satzart A
            if( tokens[ 0 ] == "A" && (tokens.Length > 8) )
            {
                // An empty unit is accepted silently, and a negative result from GetBaseNrFromText
                // marks an unknown unit. When enableInteractive is false, AssignInteractive is not
                // called at all; when it is called and returns false, the unit also counts as
                // undefined.
                if( (!string.IsNullOrEmpty( tokens[ 8 ] )) 
                    && (me.GetBaseNrFromText( tokens[ 8 ] ) < 0) )
                {
                    // Falls interaktive Abfrage möglich.. dann so..
                    //noch nicht bekannt..
                    if( enableInteractive == false || (me.AssignInteractive( tokens[ 8 ] ) == false) )
                    {
                        // The key is upper-cased so "m" and "M" count as one unknown unit, and the
                        // stored value keeps the spelling seen first.
                        string strSearch = tokens[ 8 ].ToUpperInvariant();
                        if( undefinedUnits.ContainsKey( strSearch ) == false )
                        {
                            undefinedUnits.Add( strSearch, tokens[ 8 ] );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The line is split on ';' with no trimming, so index 0 is the record letter and later
        /// indexes are the raw Datanorm positions. The result is whatever the record handler
        /// returns.
        /// </summary>
        public bool ProcessLine( string bsLine, DatanormHandler handler )
        {
            string[] tokens = bsLine.Split(';');
            // Split Bestellsatz in die Felder.
            // Mapping Satzableitung/Satzart zu den Funktionen:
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

                case "E":
                    return onSatz_E(ref tokens, handler);

                case "T":
                    return onSatz_T(ref tokens, handler);
                case "R":
                    return onSatz_R(ref tokens, handler);

                case "S":
                    return onSatz_S(ref tokens, handler);

                // K and V records are read past without any handler call.
                case "K":
                    /* cat-nr: wird nicht verwendet! */
                    break;
                case "V":
                    /* nv: wird nicht verwendet */
                    break;
                default:
                    // Any other unknown first character is reported by its numeric character code,
                    // e.g. a line starting with "Q" gives "Satzart 81 ist nicht bekannt", and
                    // processing continues with true.
                    if (tokens[0][0] != (char)0x1a)	// CPM Eof
                        LastError = "Satzart " + (int)tokens[0][0] + " ist nicht bekannt" + "\r\n";
                    break;
            }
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

            // Actions X and L are handled before any other field is read, so such lines need only
            // the fields they use: X passes field 4 to AddASatz_X, and L passes only the article
            // number to AddASatz_L.
            if (action == "X")
            {
                handler.AddASatz_X(artikel_nr, tokens[4]);
                return true;
            }
            if (action == "L")
            {
                handler.AddASatz_L(artikel_nr);
                return true;
            }

            //
            // Umrechnung MwSt-Kz
            //
            int MWST = -1;   // undefiniert

            // Only the first character of field 3 counts. "0" and "1" become 7 and 9, "2" to "6"
            // keep their digit as the code, and any other character or an empty field leaves -1
            // for the handler.
            if (!string.IsNullOrEmpty(tokens[3]))
            {
                switch (tokens[3].Substring(0, 1))
                {   // switch deutscher/österreich MwSt-Kz )
                    case "0":
                        MWST = 7;   // 7%
                        break;

                    case "1":
                        MWST = 9;    // 9%
                        break;

                    case "2":
                        MWST = 2;    // 20%
                        break;

                    case "3":
                        MWST = 3;    // 3%
                        break;

                    case "4":
                        MWST = 4;
                        break;

                    case "5":
                        MWST = 5;
                        break;

                    case "6":
                        MWST = 6;    // normal
                        break;
                }
            }

            string kurzBez1 = tokens[4];
            string kurzBez2 = tokens[5];
            string tmpBlank = tokens[6];

            //
            // umrechnung
            //
            int precision = -1;
            // The first digit n of field 7 becomes 10 to the power n, so "2" gives 100 and "0"
            // gives 1; digits above 5 or an empty field leave -1.
            if (!string.IsNullOrEmpty(tokens[7]))
            {
                switch (tokens[7].Substring(0, 1))
                {
                    case "0":
                        precision = 1;
                        break;

                    case "1":
                        precision = 10;
                        break;

                    case "2":
                        precision = 100;
                        break;

                    case "3":
                        precision = 1000;
                        break;

                    case "4":
                        precision = 10000;
                        break;

                    case "5":
                        precision = 100000;
                        break;
                }
            }
            
            //
            // Ausweitung auf Keine-Standard Einheiten von Datanorm
            //
            string einheit = tokens[8];
            int mgNr = -1;
            // An empty unit gives -1. A unit text the table does not know falls back to
            // handler.DefaultMengeneinheit instead of failing; CheckLine reports the same texts
            // during the pre-pass.
            if( !string.IsNullOrEmpty( einheit ) )
            {
                mgNr = handler.Mengeneinheit.GetBaseNrFromText( einheit );
                if( mgNr < 0 ) 
                    mgNr = handler.DefaultMengeneinheit;
            }

            // The purchase price arrives in hundredths, so field 9 "12345" becomes 123.45. Both
            // sales prices and their flag stay raw strings for the handler.
            double ek = craftsMgtTools.StringToDouble(tokens[9]) / 100;
            string vkKennzeichen = tokens[10];
            string vk1Preis = tokens[11];
            string vk2Preis = tokens[12];

            //
            // insert into DB
            //
            handler.AddASatz( artikel_nr, action, MWST, kurzBez1, kurzBez2, tmpBlank, precision, mgNr, ek, vkKennzeichen, vk1Preis, vk2Preis );
            return true;
        }


        /// <summary>
        /// Matchcodesatz
        /// </summary>
        private bool onSatz_B(ref string[] tokens, DatanormHandler handler )
        {
            // Matchcode records whose action is neither N nor A are skipped without error.
            if (tokens[1] != "N" && tokens[1] != "A")
                return true;

            string artikel_nr = tokens[2];

            string mc_lieferant = tokens[3];
            string mc_hersteller = tokens[4];

            string mc_bestellnummer = tokens[5];

            // Fields 6, 7 and 13 are read as integers and field 8 as hundredths, e.g. "990"
            // becomes 9.90; the other fields go through as text.
            int umrPeriod = craftsMgtTools.StringToInt(tokens[6]);
            int umrFak = craftsMgtTools.StringToInt(tokens[7]);
            double ek = craftsMgtTools.StringToDouble(tokens[8]) / 100;

            string vkKennzeich = tokens[9];

            string vk1Preis = tokens[10];
            string vk2Preis = tokens[11];
            string mc_herstellerNr = tokens[12];
            int venr = craftsMgtTools.StringToInt(tokens[13]);

            handler.AddBSatz(artikel_nr, mc_lieferant, mc_hersteller, mc_bestellnummer,
                                umrPeriod, umrFak, ek, vkKennzeich, vk1Preis, vk2Preis,
                                mc_herstellerNr, venr);
            return true;
        }


        /// <summary>
        /// Arbeitsgangsatz
        /// </summary>
        private bool onSatz_C(ref string[] tokens, DatanormHandler handler )
        {
            // The subtype sits in field 2. TERMIN-1 records are skipped, and an unknown subtype
            // sets LastError but still returns true, so the file goes on.
            switch( tokens[ 2 ] )
            {
                case "ARBEIT-1": return onSatz_C_Arbeit_1( ref tokens, handler );
                case "99-PREISPFLEGE": return onSatz_C_Preispflege( ref tokens, handler );
                case "99-TEXTPFLEGE": return onSatz_C_Textpflege( ref tokens, handler );
                case "TERMIN-1": break;
                default: LastError = "Satzart " + tokens[0] + "/" + tokens[2] + " ist nicht bekannt" + "\r\n";
                        break;
            }
            return true;
        }
        private bool onSatz_C_Arbeit_1(ref string[] tokens, DatanormHandler handler )
        {
            // Only new and changed entries add labour time; all other actions are ignored.
            if( tokens[1] != "N" && tokens[1] != "A" )
                return true;

            string artikel_nr = tokens[3];   // Artikelnummer
            string lohnart = tokens[4];   // Version Lohnart
            double arbeitMinuten = 0;   // arbeit in minuten

            // Other wage types record nothing. Field 6 is in tenths; when field 5 is "1" the value
            // is treated as hundredths of an hour and turned into minutes, e.g. "150" gives 15,
            // then 15 * 60 / 100 = 9 minutes. Any other field 5 keeps the tenths value as minutes.
            if (lohnart == "2")
            {	// wird nur bei Lohnart 2 benutzt
                arbeitMinuten = craftsMgtTools.StringToDouble(tokens[6]) / 10;

                if (tokens[5] == "1") {
                    // std/100 ==> min
                    arbeitMinuten = (arbeitMinuten * 60.0) / 100.0;
                }

                handler.AddCSatz_Montage(artikel_nr, arbeitMinuten);
            }
            return true;
        }


        private bool onSatz_C_Preispflege(ref string[] tokens, DatanormHandler handler )
        {
            // LastError carries a progress message only while the handler call runs, and the
            // earlier error text is put back afterwards so it is not lost; the restore happens
            // only on a normal return.
            string strLastError = LastError;
            LastError = "Preispflege läuft, bitte warten..";
            handler.AddCSatz_Preispflege();
            LastError = strLastError;
            return true;
        }
        private bool onSatz_C_Textpflege(ref string[] tokens, DatanormHandler handler )
        {
            string strLastError = LastError;
            LastError = "Textpflege läuft, bitte warten..";
            // Field 3 is read as an integer and passed on; the status message is swapped in and
            // out as in the price maintenance method.
            handler.AddCSatz_Textpflege( craftsMgtTools.StringToInt( tokens[ 3 ] ) );
            LastError = strLastError;
            return true;
        }

        /// <summary>
        /// Umrechnungssatz
        /// </summary>
        private bool onSatz_Z(ref string[] tokens, DatanormHandler handler )
        {
            // Only N and A conversion records are processed, and only conversion type "4" in field
            // 4 is supported; any other type sets LastError.
            if (tokens[1] != "N" && tokens[1] != "A")
                return true;

            if (tokens[4] == "4")
                return onSatz_Z_Ne(ref tokens, handler);

            //-- sollte nicht vorkommen
            LastError = "Satzart " + tokens[0] + "/" + tokens[4] + " ist nicht bekannt" + "\r\n";
            return true;
        }
        private bool onSatz_Z_Ne(ref string[] tokens, DatanormHandler handler )
        {
            string artikelnr = tokens[2];

            double originalMe = craftsMgtTools.StringToDouble(tokens[6]);
            int umrechnungsFak = craftsMgtTools.StringToInt(tokens[7]);
            // A factor of 0 is replaced by 1 so the division is never by zero; otherwise 1000 is
            // divided by it, e.g. 250 gives 4.0.
            double kalkFak = 1000.0 / (umrechnungsFak == 0 ? 1 : umrechnungsFak);
            double ek = craftsMgtTools.StringToDouble(tokens[8]) / 100;
            double preiseinheit = craftsMgtTools.StringToDouble(tokens[9]) / 1000;

            // The price passed is purchase price times price unit, with field 8 in hundredths and
            // field 9 in thousandths, so "5000" and "2000" give 50 * 2 = 100. The unit text goes
            // raw from field 5 and the third argument is fixed at -1.
            handler.AddASatz_Z_Ne( artikelnr, tokens[ 5 ], -1, originalMe, kalkFak, ek * preiseinheit );
            return true;
        }


        //
        // Interpretierung von Bestelltext
        //
        private bool onSatz_D(ref string[] tokens, DatanormHandler handler )
        {
            // SetDimensionsText selects the article's text on the handler, with true only for
            // action N; a false result drops the line. For action L the selected text is then
            // deleted and DimText_OK cleared.
            if( handler.SetDimensionsText( tokens[ 2 ], tokens[ 1 ] == "N" ) == false )
                return true;    // ASsatz kann nicht vorhanden sein..

            if( tokens[ 1 ] == "L" )
            {
                handler.DimText.delete();
                handler.DimText_OK = false;
                return true;
            }

            // A D line can carry two text lines: fields 4 to 6, and, when field 7 is not empty,
            // fields 8 to 10 after the article's text is selected again with false.
            handler.DimText.setNewValues( tokens[ 4 ], tokens[ 5 ], tokens[ 6 ] );
            if (!string.IsNullOrEmpty(tokens[7]))
            { // weiter geht's...
                if( handler.SetDimensionsText( tokens[ 2 ], false ) == false )
                    return true;
                handler.DimText.setNewValues( tokens[ 8 ], tokens[ 9 ], tokens[ 10 ] );
            }
            return true;
        }


        //
        // Interpretierung von Langtext
        //
        private bool onSatz_E( ref string[] tokens, DatanormHandler handler )
        {
            // Follows the same steps as the D handler but on LangText with text type "14"; only
            // fields 6 and 9 carry text, the second used only when field 7 is not empty.
            if( handler.SetLangText( "14", tokens[ 2 ], tokens[ 1 ] == "N" ) == false )
                return true;    // ASsatz kann nicht vorhanden sein..

            if( tokens[ 1 ] == "L" )
            {
                handler.LangText.delete();
                handler.LangText_OK = false;
                return true;
            }

            handler.LangText.setNewValues( tokens[ 6 ], 1, false );
            if (!string.IsNullOrEmpty(tokens[7]))
            { // weiter geht's...
                if( handler.SetLangText( "14", tokens[ 2 ], false ) == false )
                    return true;
                    
                handler.LangText.setNewValues( tokens[ 9 ], 1, false );
            }
            return true;
        }

        //
        // Interpretierung von Texte..
        //
        private bool onSatz_T( ref string[] tokens, DatanormHandler handler )
        {  
            // Same sequence as the E handler, differing only in the text type "11" passed to
            // SetLangText.
            if (handler.SetLangText("11", tokens[2], tokens[1] == "N") == false)
                return true;    // ASsatz kann nicht vorhanden sein..

            if (tokens[1] == "L")
            {
                handler.LangText.delete();
                handler.LangText_OK = false;
                return true;
            }

            handler.LangText.setNewValues(tokens[6], 1, false);

            if (!string.IsNullOrEmpty(tokens[7]))
            { // weiter geht's..
                if (handler.SetLangText("11", tokens[2], false) == false)
                    return true;

                handler.LangText.setNewValues(tokens[9], 1, false);
            }
            return true;
        }

        //
        // Rabattsätze
        //
        private bool onSatz_R( ref string[] tokens, DatanormHandler handler )
        {
            // SetRabWaGruppe picks the discount group keyed by field 2; the handler's RabWaGruppe
            // is then edited in place and FlushRabWaGruppe is called last, after every field is
            // set.
            handler.SetRabWaGruppe( "R", tokens[ 2 ] );

            switch (tokens[3])
            {
                // Option 1 keeps a percentage in hundredths, so "1250" gives 12.5 in both values.
                // Option 2 reads a factor in thousandths and derives the percentage, so "750"
                // gives 0.75 and (1 - 0.75) * 100 = 25. Other codes leave the option and values as
                // SetRabWaGruppe left them.
                case "1":   // prozentualer Rabatt
                    handler.RabWaGruppe.m_OPTION1 = 1;
                    handler.RabWaGruppe.m_WERT1 = craftsMgtTools.StringToDouble(tokens[4]) / 100;
                    handler.RabWaGruppe.m_WERT2 = handler.RabWaGruppe.m_WERT1;
                    break;

                case "2":   // Umrechnungsfaktor
                    handler.RabWaGruppe.m_OPTION1 = 2;
                    handler.RabWaGruppe.m_WERT1 = craftsMgtTools.StringToDouble(tokens[4]) / 1000;
                    handler.RabWaGruppe.m_WERT2 = (1 - handler.RabWaGruppe.m_WERT1) * 100;
                    break;
            }

            handler.RabWaGruppe.m_TEXT = tokens[5];

            handler.FlushRabWaGruppe();
            return true;
        }

        //
        // Warengruppen
        //
        private bool onSatz_S( ref string[] tokens, DatanormHandler handler )
        {
            // An empty field 4 means a short group key from field 2 with its text in field 3.
            // Otherwise field 2 is padded to three characters and field 4 appended, so "12" and
            // "3456" give "12 3456", and the text comes from field 5.
            if( string.IsNullOrEmpty(tokens[4]) )
            {
                handler.SetRabWaGruppe( "W", tokens[ 2 ] ); // Warengruppen 4-Steller
                handler.RabWaGruppe.m_TEXT = tokens[ 3 ];
                handler.FlushRabWaGruppe();         
            }
            else
            {
                handler.SetRabWaGruppe( "W", tokens[ 2 ].PadRight( 3 ) + tokens[ 4 ] ); // Warengruppen 7-Steller
                handler.RabWaGruppe.m_TEXT = tokens[ 5 ]; 
                handler.FlushRabWaGruppe(); 
            }
            return true;
        }

        //
        // Preissätze
        //
        private bool onSatz_P(ref string[] tokens, DatanormHandler handler )
        {
            // Only action A price lines are used. One line holds three price blocks starting at
            // fields 2, 11 and 20, each read by the same method, so a line needs at least 27
            // fields; the blocks' return values are not checked.
            if (tokens[1] != "A")
                return true;

            onSatz_P_part( ref tokens, handler, 2 );
            onSatz_P_part( ref tokens, handler, 11 );
            onSatz_P_part( ref tokens, handler, 20 );
            return true;
        }
        private bool onSatz_P_part(ref string[] tokens, DatanormHandler handler, int nStartToken )
        {
            // holen der Felder
            string art = tokens[nStartToken];
            // Within a block, offset 0 is the price type, offset 1 an integer, offset 2 the price
            // in hundredths, and offsets 3/4 and 5/6 two pairs of discount type and value.
            int staffel = craftsMgtTools.StringToInt(tokens[nStartToken + 1]);
            double preis_vk = craftsMgtTools.StringToDouble(tokens[nStartToken + 2]) / 100;
            string ez_besttext = tokens[nStartToken + 3];
            string ez_bestStr = tokens[nStartToken + 4];

            double ez_bestDbl = 0;
            // Discount types are normalised: "1" stays a percent in hundredths; "2" is a factor in
            // thousandths turned into a percent and relabelled "1", e.g. "850" gives (1 - 0.85) *
            // 100 = 15; "3" gives the negated hundredths value, also relabelled "1"; "0" stays 0
            // with value 0; anything else becomes -1.
            switch (ez_besttext)
            {
                case "1":
                    ez_bestDbl = craftsMgtTools.StringToDouble(ez_bestStr) / 100;
                    break;

                case "2":
                    ez_bestDbl = ((1 - craftsMgtTools.StringToDouble(ez_bestStr) / 1000) * 100);
                    ez_besttext = "1";
                    break;

                case "3":
                    ez_bestDbl = (-craftsMgtTools.StringToDouble(ez_bestStr) / 100);
                    ez_besttext = "1";
                    break;

                case "0":
                    break;

                default:
                    ez_besttext = "-1";
                    break;
            }

            string mn_besttext = tokens[nStartToken + 5];
            string mn_bestStr = tokens[nStartToken + 6];

            double mn_bestDbl = 0;
            // The second discount follows the same rules, except that there is no case for "0", so
            // "0" also turns into -1.
            switch (mn_besttext)
            {
                case "1":
                    mn_bestDbl = craftsMgtTools.StringToDouble(mn_bestStr) / 100;
                    break;

                case "2":
                    mn_bestDbl = ((1 - craftsMgtTools.StringToDouble(mn_bestStr) / 1000) * 100);
                    mn_besttext = "1";
                    break;

                case "3":
                    mn_bestDbl = (-craftsMgtTools.StringToDouble(mn_bestStr) / 100);
                    mn_besttext = "1";
                    break;

                default:
                    mn_besttext = "-1";
                    break;
            }

            // The type strings become integers here; the raw first discount text is passed
            // alongside, and the last argument is fixed at -1.
            handler.AddPSatz(
                    art,
                    staffel,
                    preis_vk,
                    craftsMgtTools.StringToInt(ez_besttext),
                    ez_bestStr,
                    ez_bestDbl,
                    craftsMgtTools.StringToInt(mn_besttext),
                    mn_bestDbl,
                    -1);

            return true;
        }

        //
        // Preissätze (Zubehör)
        //
        private bool onSatz_J(ref string[] tokens, DatanormHandler handler)
        {
            // Field 3 numbers an article's J lines; deletion is acted on only for the first one,
            // and later deletion lines return early. Field 4 then selects the kind, and any other
            // value does nothing.
            int whichJ = craftsMgtTools.StringToInt(tokens[3]);

            if (tokens[1] == "L" && whichJ > 1)		// whichJ 2 .. 9: muss nur ein einziges Mal gelöscht werden
                return true;

            switch (tokens[4])
            {
                case "L":
                    return onSatz_J_L(ref tokens, handler);
                case "1":
                case "2":
                case "3":
                    return onSatz_J_123(ref tokens, handler);
            }
            return true;
        }
        private bool onSatz_J_L(ref string[] tokens, DatanormHandler handler)
        {
            int whichJ = craftsMgtTools.StringToInt(tokens[3]);

            if (tokens[1] == "L" && whichJ > 1)		// whichJ 2 .. 9: muss nur ein einziges Mal gelöscht werden
                return true;

            // The amount is in thousandths, so "2500" gives 2.5; action, article, number and
            // fields 5, 6 and 8 go to AddJSatz.
            double amount = craftsMgtTools.StringToDouble(tokens[9]) / 1000;
            handler.AddJSatz(tokens[1], tokens[2], whichJ, tokens[5], tokens[6], tokens[8], amount);
            return true;
        }
        private bool onSatz_J_123(ref string[] tokens, DatanormHandler handler)
        {
            // For kinds 1 to 3, field 8 and the amount from field 9 in thousandths go to
            // AddJSatz_Zubehoer together with the article and the number.
            if (tokens[1] != "L")	// Action L: macht gar nichts
            {
                int whichJ = craftsMgtTools.StringToInt(tokens[3]);

                double amount = craftsMgtTools.StringToDouble(tokens[9]) / 1000;
                handler.AddJSatz_Zubehoer(tokens[2], whichJ, tokens[8], amount);
            }
            return true;
        }
    }
}
