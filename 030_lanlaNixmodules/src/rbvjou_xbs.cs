/*
 * Prints a journal of documents. It builds an SQL query over ut_Belege from optional type,
 * customer, project, date, phase, UZ and open-only filters, ordered by date. For each returned
 * RecId, it positions recMAIN, converts the document's amounts through currency rates, optionally
 * negates them, prints a Detail row and adds the amounts to the journal totals. The host calls
 * OnAfterPageStart and OnBeforePageClose around every page to print the detail header, the
 * carry-over line and the footers. m_IsLastPage switches the final page to the report footer.
 */
using System.Text;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rbvjou_xbs : IReportModule, IReportModuleEvents
    {
        /// <summary>
        /// Set just before the final SeitenFuss, so OnBeforePageClose prints FussBericht instead of
        /// FussSeite on the last page only.
        /// </summary>
        private bool m_IsLastPage = false;

        public rbvjou_xbs()
        {
        }
        
        /// <summary>
        /// The hosting object.
        /// </summary>
        public IReportHost HostObject { get; set; }

        /// <summary>
        /// Prints the document journal.
        /// </summary>
        public bool Execute()
        {
            // ***********************************************************************
            // * Variablen definieren (alle !!)                                        *
            // ***********************************************************************
            #region BelegJournal
            if (!(HostObject.IsVar("mRepTitle")))
                HostObject.DefineVariable2("mRepTitle", "c,250,0");
            // The default title is used only when the caller left mRepTitle empty.
            if (HostObject.IsEmpty("mRepTitle"))
                HostObject.Set("mRepTitle", @"Belegjournal", false);
            // Each filter variable is defined only if the caller has not already defined it; a
            // filter left empty adds no condition.
            if (!(HostObject.IsVar("BelegArt")))
                HostObject.DefineVariable2("BelegArt", "u,2,0");
            if (!(HostObject.IsVar("BisBelArt")))
                HostObject.DefineVariable2("BisBelArt", "u,2,0");
            if (!(HostObject.IsVar("VonDatum")))
                HostObject.DefineVariable2("VonDatum", "u,10,0");
            if (!(HostObject.IsVar("BisDatum")))
                HostObject.DefineVariable2("BisDatum", "u,10,0");
            if (!(HostObject.IsVar("VonKnd")))
                HostObject.DefineVariable2("VonKnd", "u,15,0");
            if (!(HostObject.IsVar("BisKnd")))
                HostObject.DefineVariable2("BisKnd", "u,15,0");
            if (!(HostObject.IsVar("VonPrj")))
                HostObject.DefineVariable2("VonPrj", "u,8,0");
            if (!(HostObject.IsVar("BisPrj")))
                HostObject.DefineVariable2("BisPrj", "u,8,0");
            if (!(HostObject.IsVar("UZ")))
                HostObject.DefineVariable2("UZ", "C,10,0");
            if (!(HostObject.IsVar("phase")))
                HostObject.DefineVariable2("phase", "u,2,0");
            if (!(HostObject.IsVar("offen")))
                HostObject.DefineVariable2("offen", "u,1,0");
            // mFilterText is filled with the caption after the query has succeeded.
            HostObject.DefineVariable2("mFilterText", "c,250,0");
            #endregion

            // ***********************************************************************
            // * BelegJournal                                                         *
            // ***********************************************************************

            #region SQL-Statement zusammensetzen
            var szSQL = new StringBuilder();
            szSQL.Append(@"SELECT RecId FROM ut_Belege");
            // Types 20 and 22 are always excluded, whatever range is requested.
            szSQL.Append(@" WHERE (BELEGART <> '20') AND (BELEGART <> '22')");
            string szFilterCaption = "";
            string szBEG = HostObject.GetVariable("BelegArt").Get().Trim();
            string szEND = HostObject.GetVariable("BisBelArt").Get().Trim();
            // A missing end value makes the range a single value. Types are padded to two
            // characters before comparison, so "5" becomes " 5".
            if (szBEG != "")
            {
                if (szEND == "")
                    szEND = szBEG;
                szSQL.AppendFormat(@" AND (BELEGART >= {0}) AND (BELEGART <= {1})", HostObject.FormatSqlString(szBEG.PadLeft(2), false), HostObject.FormatSqlString(szEND.PadLeft(2), false));
                szFilterCaption += szBEG + ".." + szEND;
            }
            szBEG = HostObject.GetVariable("VonKnd").Get().TrimEnd();
            szEND = HostObject.GetVariable("BisKnd").Get().TrimEnd();
            if (szBEG != "")
            {
                if (szEND == "")
                    szEND = szBEG;
                szBEG = HostObject.FormatSqlString(szBEG, false);
                szEND = HostObject.FormatSqlString(szEND, false);
                szSQL.AppendFormat(@" AND (KDNR >= {0}) AND (KDNR <= {1})", szBEG, szEND);
                // The caption parts are joined with "|", for example "1..3|K1..K2" for a type
                // range and a customer range.
                szFilterCaption += (string.IsNullOrEmpty(szFilterCaption) ? "" : "|") + szBEG + ".." + szEND;
            }
            szBEG = HostObject.GetVariable("VonPrj").Get().TrimEnd();
            szEND = HostObject.GetVariable("BisPrj").Get().TrimEnd();
            if (szBEG != "")
            {
                if (szEND == "")
                    szEND = szBEG;
                szBEG = HostObject.FormatSqlString(szBEG, false);
                szEND = HostObject.FormatSqlString(szEND, false);
                szSQL.AppendFormat(@" AND (PRJNR >= {0}) AND (PRJNR <= {1})", szBEG, szEND);
                szFilterCaption += (string.IsNullOrEmpty(szFilterCaption) ? "" : "|") + szBEG + ".." + szEND;
            }
            szBEG = HostObject.GetVariable("VonDatum").Get().TrimEnd();
            szEND = HostObject.GetVariable("BisDatum").Get().TrimEnd();
            // Dates apply only when VonDatum has at least 10 characters, and a shorter BisDatum
            // falls back to a single day. DD.MM.YYYY is rearranged to YYYYMMDD to compare with the
            // concatenated JAHR+MONAT+TAG.
            if (szBEG.Length >= 10)
            {
                if (szEND.Length < 10)
                    szEND = szBEG;
                szBEG = HostObject.FormatSqlString(szBEG.Substring(6, 4) + szBEG.Substring(3, 2) + szBEG.Substring(0, 2), false);
                szEND = HostObject.FormatSqlString(szEND.Substring(6, 4) + szEND.Substring(3, 2) + szEND.Substring(0, 2), false);
                szSQL.AppendFormat(@" AND ((JAHR+MONAT+TAG) >= {0}) AND ((JAHR+MONAT+TAG) <= {1})", szBEG, szEND);
                szFilterCaption += (string.IsNullOrEmpty(szFilterCaption) ? "" : "|") + szBEG + ".." + szEND;
            }
            szBEG = HostObject.GetVariable("phase").Get().TrimEnd();
            if (szBEG != "")
            {
                // The phase is inserted as a number through CastInt, not as a quoted string.
                szSQL.AppendFormat(" AND (BAUPHAAKT = {0})", HostObject.CastInt(szBEG));
            }
            szBEG = HostObject.GetVariable("UZ").Get().TrimEnd();
            if (szBEG != "")
            {
                szBEG = HostObject.FormatSqlString(szBEG, false);
                szSQL.AppendFormat(" AND (UZ = {0})", szBEG);
            }
            szBEG = HostObject.GetVariable("offen").Get().TrimEnd();
            // Only the value "J" restricts the journal to documents with FERTIGJN = 0.
            if (szBEG == "J")
            {
                szSQL.AppendFormat(" AND (FERTIGJN = 0)");
            }
            szSQL.Append(@" ORDER BY JAHR, MONAT, TAG");
            #endregion

            #region SQL-Datensatz anfordern
            // If the query fails, the statement is shown to the user and Execute returns false
            // before anything is printed.
            var recMain = HostObject.DefineSqlRecord("recSQLMain", szSQL.ToString());
            if (recMain == null)
            {
                HostObject.Confirm("Die SQL-Abfrage ist fehlgeschlagen\r\n\r\n" + szSQL.ToString());
                return false;
            }
            HostObject.Set("mFilterText", szFilterCaption, false);
            #endregion

            #region Drucklayout anfordern
            HostObject.LoadAdditionalResources("/r");
            HostObject.PaperDefinition("PaperDefinition");
            #endregion

            #region Seitenrand
            HostObject.DefineVariable2("mSeiteZuvo", "N,4,0");
            HostObject.DefineVariable2("mWaehr", "u,3,0");
            HostObject.Set("mWaehr", "EUR", true);
            #endregion

            #region Summen
            HostObject.DefineVariable2("mSuN1", "d,14,2");
            HostObject.DefineVariable2("mSuU1", "d,14,2");
            HostObject.DefineVariable2("mSuB1", "d,14,2");
            #endregion

            #region Datensätze
            HostObject.DefineRecord("recMAIN", "BELEGVERZEICHNIS", 0, 0, "");
            HostObject.DefineRecord("recZText", "ZUSATZTEXTE", 0, 0, "");
            HostObject.DefineRecord("recEUR", "WAEHRUNGEN", 1, 3, HostObject.EvalString("EUR"));
            #endregion

            #region Währung
            // Each currency record that cannot be found gets a fallback rate, so the conversion
            // formulas in SUB_loopMAIN always have a value.
            if (HostObject.TestEof("recEUR"))
                HostObject.Set("recEUR.EUROKURS", "1,00000", true);
            HostObject.DefineRecord("recDEM", "WAEHRUNGEN", 1, 3, HostObject.EvalString("DEM"));
            if (HostObject.TestEof("recDEM"))
                HostObject.Set("recDEM.EUROKURS", "1,95883", true);
            // The option text selects the report currency, defaulting to "DEM" when the option is
            // missing or empty. recMWC is then read with that code.
            HostObject.DefineRecord("recOPT", "OPTIONEN", 0, 5, HostObject.EvalString(" 7008"));
            if (HostObject.TestEof("recOPT"))
                HostObject.Set("recOPT.OPTDATAC", "DEM", true);
            if (HostObject.IsEmpty("recOPT.OPTDATAC"))
                HostObject.Set("recOPT.OPTDATAC", "DEM", true);
            HostObject.Set("mWaehr", "$[recOPT.OPTDATAC]", true);
            HostObject.DefineRecord("recMWC", "WAEHRUNGEN", 1, 6, 
                HostObject.EvalString("$[recOPT.OPTDATAC<6]"));
            if (HostObject.TestEof("recMWC"))
                HostObject.Set("recMWC.EUROKURS", "1,00000", true);
            #endregion

            #region Minusrechnen
            HostObject.DefineRecord("recFS6246", "OPTIONEN", 0, 5, HostObject.EvalString(" 6246"));
            #endregion

            #region einmalige Initialisierung
            // The document and first page header are started once before the loop; the page events
            // fire from the host from then on.
            HostObject.DokumentStart();
            HostObject.SeitenKopf();
            #endregion

            while (recMain.Eof == false)
            {
                // GetI(1) reads the RecId column of the query row. It positions the main document
                // record before the row is processed.
                HostObject.SeekRecord("recMain", HostObject.CastInt(recMain.GetI(1)));
                SUB_loopMAIN();
                recMain.GoNext();
            }

            #region SUMMEN
            m_IsLastPage = true;
            HostObject.SeitenFuss();
            #endregion

            #region einmaliges Ende
            HostObject.DokumentEnde();
            #endregion

            return true;
        }

        /// <summary>
        /// Prints the detail header on every page. From page 2 on, it stores the previous page
        /// number in mSeiteZuvo and prints the carry-over block.
        /// </summary>
        public void OnAfterPageStart()
        {
            HostObject.ProcessResource("KopfDetail");
            if (HostObject.EvalInt("$[Seite]") != 1)
            {
                HostObject.Set("mSeiteZuvo", "$[Seite] - 1", true);
                HostObject.ProcessResource("Uebertrag");
            }
        }

        public void OnBeforePageClose()
        {
            if (m_IsLastPage)
            {
                // On the last page, asterisks fill the space only if the current line is still
                // above ZlMax − 1. Either footer is then printed with Zeile set to ZlMax − 1.
                if (HostObject.EvalInt("$[ZlMax] - 1") > HostObject.EvalInt("$[Zeile]"))
                    HostObject.ProcessResource("Sterne");
                HostObject.Set("Zeile", "$[ZlMax] - 1", true);
                HostObject.ProcessResource("FussBericht");
            }
            else
            {
                HostObject.Set("Zeile", "$[ZlMax] - 1", true);
                HostObject.ProcessResource("FussSeite");
            }
        }

        public void OnAfterExecute(string szOutFileName)
        {
        }

        #region Schleife Beleg
        /// <summary>
        /// Net and tax are converted with the recMWC rate, gross with the recEUR rate, each divided
        /// by the document currency's rate. For example, NETTO 100 with recMWC 1 and recWAEHR 2
        /// gives 50.
        /// </summary>
        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();
            if (HostObject.CompareString("recMAIN.PHASE", "=", HostObject.EvalString("3B")) == false)
            {
                HostObject.VariablesPush();
            }

            #region Euroumrechnung
            HostObject.DefineVariable2("mN1", "d,14,2");
            HostObject.DefineVariable2("mU1", "d,14,2");
            HostObject.DefineVariable2("mB1", "d,14,2");
            HostObject.DefineVariable2("mNummer", "C,10,0");
            HostObject.DefineVariable2("mDatum", "C,8,0");
            HostObject.DefineVariable2("mKunde", "C,30,0");
            HostObject.DefineRecord("recWAEHR", "WAEHRUNGEN", 1, 6, HostObject.EvalString("$[recMAIN.WAEHRUNG<6]"));
            if (HostObject.TestEof("recWAEHR"))
                HostObject.Set("recWAEHR.EUROKURS", "1,00000", true);
            HostObject.Set("mN1", "$[recMAIN.NETTO]  * ($[recMWC.EUROKURS] / $[recWAEHR.EUROKURS])", true);
            HostObject.Set("mU1", "$[recMAIN.MWST]   * ($[recMWC.EUROKURS] / $[recWAEHR.EUROKURS])", true);
            HostObject.Set("mB1", "$[recMAIN.BRUTTO] * ($[recEUR.EUROKURS] / $[recWAEHR.EUROKURS])", true);
            // Amounts are negated when option 6246's OptDataI is 0 and the document type ends in
            // 2, such as 12 or 32.
            if (HostObject.EvalBool("$[recFS6246.OptDataI] = 0") && (HostObject.EvalInt("$[recMAIN.BELEGART]") % 10) == 2)
            {
                HostObject.Set("mN1", "0-$[mN1]", true);
                HostObject.Set("mU1", "0-$[mU1]", true);
                HostObject.Set("mB1", "0-$[mB1]", true);
            }
            // BAUPHAAKT 3 gives the key "SYSPRJSTAT_03" for the additional-text record.
            string mQRyId = "SYSPRJSTAT_"
                + HostObject.EvalInt("$[recMAIN.BAUPHAAKT]").ToString().PadLeft(2, '0');
            HostObject.FindRecord("recZText", mQRyId);
            #endregion

            // Requests room for 4 lines before the Detail resource, so the row does not start too
            // close to the page end.
            HostObject.CheckPageSpace(4);
            HostObject.ProcessResource("Detail");

            #region Summe fortschreiben
            // The totals are updated after Detail has been printed.
            HostObject.Set("mSuN1", "$[mSuN1]+$[mN1]", true);
            HostObject.Set("mSuU1", "$[mSuU1]+$[mU1]", true);
            HostObject.Set("mSuB1", "$[mSuB1]+$[mB1]", true);
            #endregion

            // The separator line is printed only while at least one line remains before ZlMax − 1,
            // the footer position.
            if (HostObject.EvalBool("$[Zeile] < ($[ZlMax]-1)"))
                HostObject.ProcessResource("Line");

            return HostObject.VariablesPop();
        }
        #endregion

    }
}
