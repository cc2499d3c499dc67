/*
 * Prints one line per record of the bucket table named in mAlias (PrjBucket_TAGLOHN when empty),
 * grouped by account number, with the matching booking lines printed before each bucket line.
 * Execute defines the host variables and runs the loop, and SUB_loopBucket looks up the account
 * and the booking lines for each bucket record. SUB_loopBucket then prints those lines through
 * SUB_loopZeile, the bucket line itself and, after the last element of a group, a sum line. An
 * optional year/month filter from cFilter drops bucket lines and booking lines from other periods.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp1020_xbs : IReportModule, IReportModuleEvents
    {
        // Trigger
        private bool m_bFilter = false;
        /// <summary>
        /// Filter code padded right with '0' to six characters: the first four are the year and the
        /// last two the month, where "00" means the year only. For example, "2023" becomes "202300"
        /// (whole year) and "202305" selects May.
        /// </summary>
        private string m_cFilter = "";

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
            // Optionaler Import/Filter
            m_bFilter = (HostObject.IsVar("bFilter") && HostObject.EvalBool("$[bFilter]"));
            // cFilter is read only when bFilter exists and is true; otherwise m_cFilter keeps its
            // initial value and is never examined, because every use is guarded by m_bFilter.
            if (m_bFilter && HostObject.IsVar("cFilter"))
            { m_cFilter = HostObject.EvalString("$[cFilter]").PadRight(6, '0'); }

            // Optional: Alias/Share-Table
            if (!HostObject.IsVar("mAlias"))
            { HostObject.DefineVariable2("mAlias", "C,30,0"); }
            // A caller-supplied alias selects another bucket table; the default applies only when
            // the variable is missing or empty.
            if (HostObject.IsEmpty("mAlias"))
            { HostObject.Set("mAlias", "PrjBucket_TAGLOHN", false); }

            // Haupt-Record
            HostObject.DefineRecord("recBucket",
                HostObject.EvalString("$[mAlias]"), 0, 0, "");


            // Sekundärer Record: Projekt zum Haupt-Record
            HostObject.DefineRecord("recProjekt", "BELEGVERZEICHNIS", 0, 10,
                HostObject.EvalString("$[recBucket.PrjNr<8] 0"));

            // Titel der Auswertung
            if (!HostObject.IsVar("mRepTitle")) { HostObject.DefineVariable2("mRepTitle", "c,250,0"); }
            // The title is evaluated with the project record that was found when recProjekt was
            // defined, so it reflects the project of the bucket record current at that moment.
            if (HostObject.IsEmpty("mRepTitle")) { HostObject.Set("mRepTitle", "Projektbuchungen $[recProjekt.PRJNR]", true); }

            // ******** Es geht los ********
            // Zusätzliche Addr-Definitionen, DuDiSpExport, DB-Spalten
            HostObject.LoadAdditionalResources("/r");

            // Papier-Format: ReportPaper anpassen
            HostObject.PaperDefinition("PaperDefinition"); // Benötigt [/r/PaperDefinition.xml]

            // Beleg-Start einleiten (Druck-Befehl Anfangen/neu)
            HostObject.DokumentStart();

            // Erste Seite bauen (mit Seitenkopf, falls vorhanden)
            HostObject.SeitenKopf();

            // Laufzeit-Variablen
            HostObject.DefineVariable2("mTmpCnt", "l,4,0");         // counter
            // Account of the group being printed; when a bucket record carries a different
            // account, a new group header starts.
            HostObject.DefineVariable2("mDistKto", "u,8,0");        // which konto are we on now?
            // Running Soll total of the printed bucket lines in the current group, reset at each
            // new account.
            HostObject.DefineVariable2("sumSoll", "N,14,2");
            // Running Haben total of the current group, reset together with sumSoll.
            HostObject.DefineVariable2("sumHaben", "N,14,2");

            // Satz-Schlaufe "Bucket", bis 'Datei-Ende'
            while (!HostObject.TestEof("recBucket"))
            {
                // Auto [loopBucket] At Record [recBucket]
                SUB_loopBucket();

                // nächste
                HostObject.SkipRecord("recBucket");
            }

            // Beleg abschliessen (Druck-Befehl Ausgabe/endgültig)
            // Letzte Seite schliessen (mit Seitenfuss, falls vorhanden)
            HostObject.SeitenFuss();
            // Closes the output after the last page footer has been printed.
            HostObject.DokumentEnde();

            return true;
        }

        /// <summary>
        /// Neue Seite begonnen
        /// </summary>
        public void OnAfterPageStart()
        {
            // The column header resource is repeated at the top of every page.
            HostObject.ProcessResource("KopfDetail");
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

        /// <summary>
        /// Handles one bucket record. Returns the result of VariablesPop, so the variables defined
        /// here exist only for this record.
        /// </summary>
        private bool SUB_loopBucket()
        {
            // Saves the variable state; the matching pop is the return statement.
            HostObject.VariablesPush();

            // Kontenstamm
            HostObject.DefineRecord("recKonto", "KONTENPLAN", 0, 9,
                HostObject.EvalString("$[recBucket.Typ<1]$[recBucket.Konto<8]"));

            // Buchungszeilen zum Element
            HostObject.DefineRecord("recZeile", "BUCHUNGSZEILEN", 13, 23,
                HostObject.EvalString("$[recBucket.PrjNr<8]$[recBucket.Typ<1]$[recBucket.Konto<8]$[recBucket.Jahr<4]$[recBucket.Monat<2]"));

            // Output-Variable
            HostObject.DefineVariable2("mcSoll", "C,12,0");
            // Text fields stay empty for zero amounts, so the output shows no "0,00".
            HostObject.DefineVariable2("mcHaben", "C,12,0");
            HostObject.DefineVariable2("mcSumme", "C,20,0");
            // Numeric balance that is turned into the text with an S or H suffix.
            HostObject.DefineVariable2("mnSumme", "N,14,2");

            // Kopf pro KontoNr, Zähler und Summen zurücksetzen
            if (!HostObject.CompareString("mDistKto", "=", HostObject.EvalString("$[recBucket.Konto]")))
            {
                // Reserves two lines so the group header is not left alone at the bottom of a
                // page.
                HostObject.CheckPageSpace(2);
                HostObject.ProcessResource("outBuckHead");
                HostObject.Set("mDistKto", "$[recBucket.Konto]", true);
                // mTmpCnt counts the elements of the group and is later compared with
                // recBucket.Anzahl to detect the group's last element.
                HostObject.Set("mTmpCnt", "0", true);
                HostObject.Set("sumSoll", "0", true);
                HostObject.Set("sumHaben", "0", true);
            }
            // Counts every bucket record, including those the filter later hides, so end-of-group
            // detection still matches Anzahl.
            HostObject.Set("mTmpCnt", "$[mTmpCnt] + 1", true);

            // Buchungszeilen innerhalb des Elements
            while (!HostObject.TestEof("recZeile"))
            {
                // Auto [loopZeile] At Record [recZeile]
                SUB_loopZeile();

                // nächste
                HostObject.SkipRecord("recZeile");
            }

            // Write MainRecord Data
            bool bTransfer = true;

            // The filter decides only whether the bucket line is printed and summed; booking lines
            // are filtered separately in SUB_loopZeile.
            if (m_bFilter)
            {
                if (HostObject.EvalBool("$[recBucket.Jahr] <> $[cFilter<4]"))
                    bTransfer = false;

                // The month is compared only when the code's month part is not "00". With
                // "202305", a bucket from 2023 with month 04 is skipped.
                if (m_cFilter.Substring(4, 2) != "00" &&
                HostObject.EvalBool("$[recBucket.Monat] <> $[cFilter> 2]"))
                    bTransfer = false;
            }

            if (bTransfer)
            {
                // Auto-format für Ausgabe-Variable
                HostObject.Set("mcSoll", "", true);
                HostObject.Set("mcHaben", "", true);
                // A zero amount leaves its column blank.
                if (HostObject.EvalBool("($[recBucket.Soll]) <> (0)"))
                    HostObject.Set("mcSoll", "$[recBucket.Soll]", true);
                if (HostObject.EvalBool("($[recBucket.Haben]) <> (0)"))
                    HostObject.Set("mcHaben", "$[recBucket.Haben]", true);

                // Guthaben/Saldo
                HostObject.Set("mnSumme", "$[recBucket.Haben] - $[recBucket.Soll]", true);
                // Balance is Haben minus Soll and gets the suffix H when it is positive; otherwise
                // it is recomputed as Soll minus Haben with S. Example: Soll 100, Haben 30 gives
                // -70, not > 0, so it becomes 70 S. A zero balance also ends in S.
                HostObject.Set("mcSumme", "$[mnSumme] H", true);
                if (!HostObject.EvalBool("$[mnSumme] > 0"))
                {
                    HostObject.Set("mnSumme", "$[recBucket.Soll] - $[recBucket.Haben]", true);
                    HostObject.Set("mcSumme", "$[mnSumme] S", true);
                }

                // Write PageBreak
                HostObject.CheckPageSpace(1);

                // Auto [outBuckData] Ress: ibid
                HostObject.ProcessResource("outBuckData");

                // Summe
                HostObject.Set("sumSoll", "$[sumSoll] + $[recBucket.Soll]", true);
                // Group totals include only bucket lines that passed the filter.
                HostObject.Set("sumHaben", "$[sumHaben] + $[recBucket.Haben]", true);
            }

            // Summe am Ende einer Gruppe (letztes Element)
            if (!HostObject.EvalBool("($[mTmpCnt]) < ($[recBucket.Anzahl])"))
            {
                // Runs once mTmpCnt has reached or passed Anzahl, meaning this record is the
                // group's last element.
                HostObject.Set("mcSoll", "", true);
                HostObject.Set("mcHaben", "", true);
                if (HostObject.EvalBool("($[sumSoll]) <> (0)"))
                    HostObject.Set("mcSoll", "$[sumSoll]", true);
                if (HostObject.EvalBool("($[sumHaben]) <> (0)"))
                    HostObject.Set("mcHaben", "$[sumHaben]", true);

                // Guthaben/Saldo
                HostObject.Set("mnSumme", "$[sumHaben] - $[sumSoll]", true);
                HostObject.Set("mcSumme", "$[mnSumme] H", true);
                if (!HostObject.EvalBool("$[mnSumme] > 0"))
                {
                    // Negating the non-positive balance yields the same magnitude as Soll minus
                    // Haben for the S display.
                    HostObject.Set("mnSumme", "0 - $[mnSumme]", true);
                    HostObject.Set("mcSumme", "$[mnSumme] S", true);
                }

                // Reserves two lines. A sum line is printed only when the group balance is
                // non-zero; otherwise a blank line separates the groups.
                HostObject.CheckPageSpace(2);

                // Summenzeile nur bei bewegung weg von 0
                if (HostObject.EvalBool("$[mnSumme]"))
                    HostObject.ProcessResource("outBuckSumm");
                else
                    HostObject.LineFeed(1);
            }

            // Variablen am Ende einer Schlaufe wiederherstellen
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Prints one booking line. Returns true without output for lines where both Soll and Haben
        /// are zero, and for lines outside the filter period.
        /// </summary>
        private bool SUB_loopZeile()
        {
            // LeerZeile
            if (HostObject.EvalBool(
                "($[recZeile.Soll] = 0) & ($[recZeile.Haben] = 0)"
                ))
                return true;

            // Applies the same year and optional month test as the bucket line, using the booking
            // line's own Jahr and Monat.
            if (m_bFilter)
            {
                if (HostObject.EvalBool("$[recZeile.Jahr] <> $[cFilter<4]"))
                    return true;

                if (m_cFilter.Substring(4, 2) != "00" && HostObject.EvalBool("$[recZeile.Monat] <> $[cFilter> 2]"))
                    return true;
            }

            // Variablen sichern
            HostObject.VariablesPush();

            // Auto-format für Ausgabe-Variable
            HostObject.Set("mcSoll", "", true);
            HostObject.Set("mcHaben", "", true);
            // Blank columns instead of zero values, as for bucket lines.
            if (HostObject.EvalBool("($[recZeile.Soll]) <> (0)"))
                HostObject.Set("mcSoll", "$[recZeile.Soll]", true);
            if (HostObject.EvalBool("($[recZeile.Haben]) <> (0)"))
                HostObject.Set("mcHaben", "$[recZeile.Haben]", true);

            // Guthaben/Saldo
            HostObject.Set("mnSumme", "$[recZeile.Haben] - $[recZeile.Soll]", true);
            // Same balance rule as the bucket line: H when Haben exceeds Soll, otherwise S with
            // Soll minus Haben.
            HostObject.Set("mcSumme", "$[mnSumme] H", true);
            if (!HostObject.EvalBool("$[mnSumme] > 0"))
            {
                HostObject.Set("mnSumme", "$[recZeile.Soll] - $[recZeile.Haben]", true);
                // The output is printed with the suffixed balance; pop then discards these
                // settings so the enclosing bucket's values are restored.
                HostObject.Set("mcSumme", "$[mnSumme] S", true);
            }

            // Write PageBreak
            HostObject.CheckPageSpace(1);

            // Ress. [outZeile]
            HostObject.ProcessResource("outZeile");


            // Variablen wiederherstellen
            return HostObject.VariablesPop();
        }
        #endregion Code
    }
}
