using System.Text;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp0650_xbs : IReportModule, IReportModuleEvents
    {
        // Trigger
        bool m_IsLastPage = false;

        // Nummer des aktuellen Auftrags
        string m_CurrentAnnr = null;

        // Lohnart des aktuellen Auftrags
        string m_CurrentLoa = null;

        // Ist aktuelle Lohnart ein Soll-Lohn
        bool m_CurrLoaSoll = false;

        // Ist aktuelle Lohnart nach Stunden
        bool m_CurrLoaStunden = false;

        // Nur Stundenlohnarten oder alle?
        bool m_WithDetails = false;

        // Haupt-Datensatz
        IReportRecord m_recMain = null;

        // Auftragsstamm
        IReportRecord m_recAnnr = null;

        // Lohnarten
        IReportRecord m_recLoa = null;


        #region Interface
        /// <summary>
        /// Schnittstelle für das Berichte-System
        /// </summary>
        public IReportHost HostObject { get; set; }

        /// <summary>
        /// Haupt-Programm
        /// </summary>
        public bool Execute()
        {
            // Optional: Titel definieren
            if (!HostObject.IsVar("mRepTitle"))
            { HostObject.DefineVariable2("mRepTitle", "c,250,0"); }
            if (HostObject.IsEmpty("mRepTitle"))
            { HostObject.Set("mRepTitle", "Zeitkladde Arbeitnehmer", false); }

            // Filter definieren
            if (!HostObject.IsVar("mFltJahr")) { HostObject.DefineVariable2("mFltJahr", "C,4,0"); }
            if (!HostObject.IsVar("mFltMonat")) { HostObject.DefineVariable2("mFltMonat", "C,2,0"); }
            if (!HostObject.IsVar("mFltCode")) { HostObject.DefineVariable2("mFltCode", "u,20,0"); }
            if (!HostObject.IsVar("mFltAnnr")) { HostObject.DefineVariable2("mFltAnnr", "u,4,0"); }
            if (!HostObject.IsVar("mFltPrjNr")) { HostObject.DefineVariable2("mFltPrjNr", "u,4,0"); }
            if (!HostObject.IsVar("mDetails")) { HostObject.DefineVariable2("mDetails", "L,1,0"); }
            if (!HostObject.IsVar("mFltLoa")) { HostObject.DefineVariable2("mFltLoa", "u,3,0"); }
            HostObject.DefineVariable2("mFilterText", "c,250,0");


            // Eine SQL-Abfrage für den Durchlauf aufbauen:
            //   In "RecId" Primärschlüssel der Haupttabelle übergeben.
            //   Weitere Spalten (1,2,3,...) können vom Report genutzt werden
            StringBuilder sql = new StringBuilder
            ("select z.RecId, ROUND(z.Betrag + (z.Stunden * ROUND(z.Brutto * l.ekfaktor, 2)), 2) AS LineTotal" +
             " from ut_ZeitKladdenZeile z" +
             " inner join ut_Lohnarten l on l.lohnart = z.Loa" +
             " where (z.Stunden <> 0 or z.Betrag <> 0)");

            // Jahr/Monat
            int iJahr = HostObject.EvalInt("$[mFltJahr]");
            int iMonat = HostObject.EvalInt("$[mFltMonat]");
            // The month filter applies only with a year above 1900 and a month of 1 to 12; any
            // other month with a valid year falls back to the whole year, and without a valid year
            // no date filter is added.
            if (iJahr > 1900 && iMonat > 0 && iMonat < 13)
            {
                // Jahr + Monat-Filter
                int iMoEnd = (iMonat < 12 ? iMonat + 1 : 1);
                // December rolls the exclusive end bound into January of the next year, e.g.
                // 12/2023 gives 2023-12-01 up to but not including 2024-01-01.
                int iJaEnd = (iMonat < 12 ? iJahr : iJahr + 1);
                // Style 120 expects yyyy-mm-dd, so the month is padded to two digits, e.g. 3
                // becomes "03".
                sql.AppendFormat("\r\n AND z.BuchDatum >= convert(datetime, '{0}-{1}-01', 120)", iJahr, iMonat.ToString().PadLeft(2, '0'));
                sql.AppendFormat("\r\n AND z.BuchDatum < convert(datetime, '{0}-{1}-01', 120)", iJaEnd, iMoEnd.ToString().PadLeft(2, '0'));

                HostObject.Set("mFilterText", iMonat.ToString().PadLeft(2, '0') + "/" + iJahr.ToString(), false);
            }
            else if (iJahr > 1900)
            {
                // nur Jahres-Filter
                sql.AppendFormat(" AND z.BuchDatum >= convert(datetime, '{0}-01-01', 120)", iJahr);
                sql.AppendFormat(" AND z.BuchDatum < convert(datetime, '{0}-01-01', 120)", iJahr + 1);

                HostObject.Set("mFilterText", iJahr.ToString(), false);
            }

            // Filter - Code
            if (!HostObject.IsEmpty("mFltCode"))
            {
                // The filter value goes through FormatSqlString instead of plain concatenation;
                // the same holds for the other text filters.
                sql.Append("\r\n AND z.Code = " + HostObject.FormatSqlString("$[mFltCode]", true));
                // The filter text accumulates: each active filter appends its value to whatever
                // the date filter already set.
                HostObject.Set("mFilterText", "$[mFilterText] $[mFltCode]", true);
            }

            // Filter - PrjNr/Vorgang
            if (!HostObject.IsEmpty("mFltPrjNr"))
            {
                sql.Append("\r\n AND z.PrjNr = " + HostObject.FormatSqlString("$[mFltPrjNr]", true));
                HostObject.Set("mFilterText", "$[mFilterText] $[mFltPrjNr]", true);
            }

            // Filter - Annr/Kundenauftrag
            if (!HostObject.IsEmpty("mFltAnnr"))
            {
                sql.Append("\r\n AND z.Annr = " + HostObject.FormatSqlString("$[mFltAnnr]", true));
                HostObject.Set("mFilterText", "$[mFilterText] $[mFltAnnr]", true);
            }

            // Filter - Loa/Lohnart
            if (!HostObject.IsEmpty("mFltLoa"))
            {
                sql.Append("\r\n AND z.Loa = " + HostObject.FormatSqlString("$[mFltLoa]", true));
                HostObject.Set("mFilterText", "$[mFilterText] $[mFltLoa]", true);
            }

            // Ausgabe mit/ohne Details VKZ
            m_WithDetails = HostObject.EvalBool("$[mDetails]");

            // Sortierung
            if (m_WithDetails)
                sql.Append("\r\n ORDER BY z.Annr, z.BuchDatum, z.Loa, z.PrjNr, z.Code, z.LfdNr");
            else
                sql.Append("\r\n ORDER BY z.Annr, z.Loa, z.BuchDatum, z.PrjNr, z.Code, z.LfdNr");

            // SQL-Record
            IReportRecord recMainSql = HostObject.DefineSqlRecord("recSQLMain", sql.ToString());
            // A null record means the query failed; the SQL is shown so the message carries the
            // failing statement, and the report stops before any page is started.
            if (recMainSql == null)
            {
                HostObject.Confirm($"Die SQL-Abfrage ist fehlgeschlagen\r\n\r\n{sql.ToString()}");
                return false;
            }

            // ******** Es geht los ********
            // Zusätzliche Addr-Definitionen, DuDiSpExport, DB-Spalten
            HostObject.LoadAdditionalResources("/r");

            // Papier-Format: ReportPaper anpassen
            HostObject.PaperDefinition("PaperDefinition");       // Benötigt [/r/PaperDefinition.xml]

            // Haupt-Record
            m_recMain = HostObject.DefineRecord("recMAIN", "ZeitKladdenZeile", 0, 0, "");
            // The order number is padded to four characters for this lookup, matching the
            // PadRight(4) in the order-change step.
            m_recAnnr = HostObject.DefineRecord("recAnnr", "Adressstamm", 6, 2, " 4");
            m_recLoa = HostObject.DefineRecord("recLoa", "Lohnarten", 0, 0, "");

            // Laufzeit-Variablen
            HostObject.DefineVariable2("mLineTotal", "N,12,2");

            HostObject.DefineVariable2("mVkzLohnart", "C,4,0");          // VKZ-Zeichen von aktueller Lohnart

            HostObject.DefineVariable2("mSummeLohnart", "N,12,2");       // Summe Betrag von aktueller Lohnart
            HostObject.DefineVariable2("mSummeAnnr", "N,12,2");          // Summe Betrag von aktuellem Auftrag
            HostObject.DefineVariable2("mSummeGesamt", "N,12,2");        // Summe Betrag aller Zeilen

            HostObject.DefineVariable2("mStundenLohnart", "N,12,2");     // Summe Stunden von aktueller Lohnart
            HostObject.DefineVariable2("mStundenAnnr", "N,12,2");        // Summe Stunden von aktuellem Auftrag
            HostObject.DefineVariable2("mStundenGesamt", "N,12,2");      // Summe Stunden aller Zeilen

            HostObject.DefineVariable2("mAnzahlLohnart", "N,8,0");       // Anzahl von aktueller Lohnart

            HostObject.DefineVariable2("mCurrLoaBetrag", "N,12,2");      // Betrag der ersten Zeile in aktueller Lohnart
            HostObject.DefineVariable2("mCurrLoaBrutto", "N,12,2");      // Brutto der ersten Zeile in aktueller Lohnart
            HostObject.DefineVariable2("mCurrLoaFaktor", "N,12,2");      // Faktor der aktuellen Lohnart

            // Beleg-Start einleiten (Druck-Befehl Anfangen/neu)
            // Erste Seite bauen (mit Seitenkopf, falls vorhanden)
            HostObject.DokumentStart();
            HostObject.SeitenKopf();

            // Satz-Schlaufe "MAIN", bis 'Datei-Ende'
            while (!recMainSql.Eof)
            {
                // Record positionieren (Satz aus der Abfrage wählen)
                int id = HostObject.CastInt(recMainSql.GetI(1));
                HostObject.SeekRecord("recMain", id);

                // Auto [loopMAIN] At Record [recMAIN]
                SUB_loopMAIN();

                // nächste
                recMainSql.GoNext();
            }

            // [SummeLohnart] für andere Loa als 'At recMAIN'
            if (!m_WithDetails && m_CurrentLoa != null)
            {
                SUB_SummeLohnart();
            }

            // [SummeAnnr] für andere Auftrag als 'At recMAIN'
            if (m_CurrentAnnr != null)
            {
                SUB_SummeAnnr();
            }

            // [SummeGesamt] für andere Loa als 'At recMAIN'
            if (!m_WithDetails)
            {
                SUB_SummeGesamt();
            }

            // markiere den Report am Schluss, um am Autoseitenumbruch
            // eine doppelte Ausgabe von Seitenzahl-Saldos zu vermeiden
            m_IsLastPage = true;

            // Beleg abschliessen (Druck-Befehl Ausgabe/endgültig)
            // Letzte Seite schliessen (mit Seitenfuss, falls vorhanden)
            HostObject.SeitenFuss();
            HostObject.DokumentEnde();

            return true;
        }

        /// <summary>
        /// Neue Seite begonnen
        /// </summary>
        public void OnAfterPageStart()
        {
            HostObject.ProcessResource("KopfDetail");
            int iPage = HostObject.EvalInt("$[Seite]");
        }

        /// <summary>
        /// Seite fertig bestückt, wird geschlossen
        /// </summary>
        public void OnBeforePageClose() { }

        /// <summary>
        /// Report fertig gestellt
        /// </summary>
        public void OnAfterExecute(string szOutFileName) { }
        #endregion Interface


        #region Code
        // [loopMAIN] At Record [recMAIN]
        private void SUB_loopMAIN()
        {
            HostObject.Set("mLineTotal", "$[recSQLMain.LineTotal]", true);

            // [SummeAnnr] sobald andere Auftragsnummer (Annr)
            if (m_CurrentAnnr == null || m_CurrentAnnr != HostObject.EvalString("$[recMAIN.Annr]"))
            {
                if (m_CurrentAnnr != null)
                {
                    // With details each order ends with its sum and a page break; in summary mode
                    // the open wage-type line is printed first, then the order sum.
                    if (m_WithDetails)
                    {
                        SUB_SummeAnnr();
                        HostObject.FormFeed();
                    }
                    else
                    {
                        SUB_SummeLohnart();
                        SUB_SummeAnnr();
                        HostObject.LineFeed(1);
                        // Clearing the wage type forces the following block to start a new
                        // wage-type group for the new order even when the wage type matches.
                        m_CurrentLoa = null;
                    }
                }

                // Neuer Auftrag
                m_CurrentAnnr = HostObject.EvalString("$[recMAIN.Annr]");

                // Auftragsstamm als neuen lesen
                m_recAnnr.Find(m_CurrentAnnr.PadRight(4));

                // Akkumulatoren auf 0.00
                HostObject.Set("mSummeAnnr", "0", true);
                HostObject.Set("mSummeLohnart", "0", true);
                HostObject.Set("mStundenAnnr", "0", true);
                HostObject.Set("mStundenLohnart", "0", true);
                HostObject.Set("mAnzahlLohnart", "0", true);

                // [KopfAnnr]
                HostObject.ProcessResource("KopfAnnr");
            }

            // [SummeLohnart] sobald andere [Lohnart] oder anderer Einzelbetrag (ausser Detail)
            if (m_CurrentLoa == null || m_CurrentLoa != HostObject.EvalString("$[recMAIN.Loa]") || HostObject.EvalString("$[mCurrLoaBetrag]") != HostObject.EvalString("$[recMAIN.Betrag]") || HostObject.EvalString("$[mCurrLoaBrutto]") != HostObject.EvalString("$[recMAIN.Brutto]"))
            {
                // In detail mode the group change only refreshes the stored rate values; no
                // subtotal line is printed.
                if (!m_WithDetails && m_CurrentLoa != null)
                {
                    SUB_SummeLohnart();
                }

                HostObject.Set("mSummeLohnart", "0", true);
                HostObject.Set("mStundenLohnart", "0", true);
                HostObject.Set("mAnzahlLohnart", "0", true);

                m_CurrentLoa = HostObject.EvalString("$[recMAIN.Loa]");

                // Lohnart als neue lesen
                m_recLoa.Find(m_CurrentLoa.PadRight(3));

                m_CurrLoaStunden = HostObject.EvalBool("$[recLoa.stdloa]");
                m_CurrLoaSoll = HostObject.EvalBool("$[recLoa.bsoll]");

                // Hourly plus target gives "Soll", hourly only "Zeit", anything else "Fix".
                if (m_CurrLoaStunden && m_CurrLoaSoll)
                    HostObject.Set("mVkzLohnart", "Soll", false);
                else if (m_CurrLoaStunden)
                    HostObject.Set("mVkzLohnart", "Zeit", false);
                else
                    HostObject.Set("mVkzLohnart", "Fix", false);

                // These hold the first row of the group; the summary line prints them as the unit
                // rate, not as a sum.
                HostObject.Set("mCurrLoaBetrag", "$[recMAIN.Betrag]", true);
                HostObject.Set("mCurrLoaBrutto", "$[recMAIN.Brutto]", true);
                HostObject.Set("mCurrLoaFaktor", "$[recLoa.ekfaktor]", true);
            }

            if (m_WithDetails)
            {
                SUB_Detail();
            }

            // Summen zusammenzählen
            HostObject.Set("mSummeLohnart", "$[mSummeLohnart] + $[recSQLMain.LineTotal]", true);
            HostObject.Set("mSummeAnnr", "$[mSummeAnnr] + $[recSQLMain.LineTotal]", true);
            HostObject.Set("mSummeGesamt", "$[mSummeGesamt] + $[recSQLMain.LineTotal]", true);

            // Hours are always summed per wage type but count towards order and grand totals only
            // for target-hour types; non-hourly types are counted as pieces instead.
            if (m_CurrLoaStunden)
            {
                HostObject.Set("mStundenLohnart", "$[mStundenLohnart] + $[recMAIN.Stunden]", true);

                if (m_CurrLoaStunden && m_CurrLoaSoll)
                {
                    HostObject.Set("mStundenAnnr", "$[mStundenAnnr] + $[recMAIN.Stunden]", true);
                    HostObject.Set("mStundenGesamt", "$[mStundenGesamt] + $[recMAIN.Stunden]", true);
                }
            }
            else
            {
                HostObject.Set("mAnzahlLohnart", "$[mAnzahlLohnart] + 1", true);
            }
        }

        /// <summary>
        /// Detailzeile
        /// </summary>
        private void SUB_Detail()
        {
            // The push keeps mBetrag, mStunden and mFaktor local to this line; the pop removes
            // them, so a factor set here cannot leak into the next line.
            HostObject.VariablesPush();

            HostObject.DefineVariable2("mBetrag", "C,12,0");
            HostObject.DefineVariable2("mStunden", "C,12,0");
            HostObject.DefineVariable2("mFaktor", "C,10,0");

            if (m_CurrLoaStunden)
            {
                HostObject.Set("mStunden", "$[recMAIN.Stunden]", true);
                HostObject.Set("mBetrag", "$[recMAIN.Brutto]", true);

                // Faktor nur bei anderem als 1.00
                if (HostObject.EvalString("$[recLoa.ekfaktor]") != "1,00")
                {
                    HostObject.Set("mFaktor", "$[recLoa.ekfaktor]", true);
                }
            }
            else
            {
                HostObject.Set("mBetrag", "$[recMAIN.Betrag]", true);
            }

            HostObject.CheckPageSpace(1);
            HostObject.ProcessResource("Detail");

            HostObject.VariablesPop();
        }

        /// <summary>
        /// Zeile: Summe Lohnart
        /// </summary>
        private void SUB_SummeLohnart()
        {
            HostObject.VariablesPush();

            HostObject.DefineVariable2("mBetrag", "C,12,0");
            HostObject.DefineVariable2("mStunden", "C,12,0");
            HostObject.DefineVariable2("mFaktor", "C,10,0");

            // bei Stunden-Lohn oder Anzahl-Lohn Menge ausgeben
            if (m_CurrLoaStunden)
            {
                // The "!0" suffix is used in the expression for the hour total of the group.
                HostObject.Set("mStunden", "$[mStundenLohnart!0]", true);
                HostObject.Set("mBetrag", "$[mCurrLoaBrutto]", true);

                // Faktor nur bei anderem als 1.00
                if (HostObject.EvalString("$[mCurrLoaFaktor]") != "1,00")
                {
                    HostObject.Set("mFaktor", "$[mCurrLoaFaktor]", true);
                }
            }
            else
            {
                HostObject.Set("mBetrag", "$[mCurrLoaBetrag]", true);
                // For non-hourly types the factor column shows the piece count of the group
                // instead.
                HostObject.Set("mFaktor", "$[mAnzahlLohnart]", true);
            }

            HostObject.CheckPageSpace(1);
            HostObject.ProcessResource("SummeLohnart");

            HostObject.VariablesPop();
        }

        /// <summary>
        /// Zeile: Summe Auftragsnummer
        /// </summary>
        private void SUB_SummeAnnr()
        {
            // One free line is required so the sum line is not split from the page.
            HostObject.CheckPageSpace(1);
            HostObject.ProcessResource("SummeAnnr");
        }

        /// <summary>
        /// Zeile: Summe gesamt
        /// </summary>
        private void SUB_SummeGesamt()
        {
            HostObject.CheckPageSpace(2);
            HostObject.ProcessResource("SummeGesamt");
        }
        #endregion
    }
}
