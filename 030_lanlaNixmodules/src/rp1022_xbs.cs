using System.Text;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp1022_xbs : IReportModule, IReportModuleEvents
    {
        // Trigger
        bool m_IsLastPage = false;

        // Zeilen-Maximum
        int m_ZeileMax = 0;

        // Kontierung im Bericht sichtbar?
        bool m_HideKontierung = false;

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
            if (!HostObject.IsVar("mRepTitle")) { HostObject.DefineVariable2("mRepTitle", "c,250,0"); }
            if (HostObject.IsEmpty("mRepTitle")) { HostObject.Set("mRepTitle", "Rechnungseingang", false); }

            // Filter definieren
            if (!HostObject.IsVar("FltJahr")) { HostObject.DefineVariable2("FltJahr", "C,4,0"); }
            if (!HostObject.IsVar("FltMonat")) { HostObject.DefineVariable2("FltMonat", "C,2,0"); }
            if (!HostObject.IsVar("SortExtBnr")) { HostObject.DefineVariable2("SortExtBnr", "L,1,0"); }
            // Only an existing mKontieren can hide the account assignments; without it they are
            // always shown.
            if (HostObject.IsVar("mKontieren")) { m_HideKontierung = !HostObject.EvalBool("$[mKontieren]"); }
            HostObject.DefineVariable2("mFilterText", "c,250,0");


            // Eine SQL-Abfrage für den Durchlauf aufbauen:
            //   In "RecId" Primärschlüssel der Haupttabelle übergeben.
            //   Weitere Spalten (1,2,3,...) können vom Report genutzt werden
            StringBuilder sql = new StringBuilder
            ("SELECT RecId"
            + " FROM LagerEinKopf"
            + " WHERE Typ = 'Z'");

            // Jahr/Monat
            int iJahr = HostObject.EvalInt("$[FltJahr]");
            int iMonat = HostObject.EvalInt("$[FltMonat]");
            if (iJahr > 1900 && iMonat > 0 && iMonat < 13)
            {
                // Jahr + Monat-Filter
                int iMoEnd = (iMonat < 12 ? iMonat + 1 : 1);
                int iJaEnd = (iMonat < 12 ? iJahr : iJahr + 1);
                sql.AppendFormat("\r\n AND Datum >= convert(datetime, '{0}-{1}-01', 120)", iJahr, iMonat.ToString().PadLeft(2, '0'));
                sql.AppendFormat("\r\n AND Datum < convert(datetime, '{0}-{1}-01', 120)", iJaEnd, iMoEnd.ToString().PadLeft(2, '0'));

                HostObject.Set("mFilterText", iMonat.ToString().PadLeft(2, '0') + "/" + iJahr.ToString(), false);
            }
            else if (iJahr > 1900)
            {
                // nur Jahres-Filter
                sql.AppendFormat(" AND Datum >= convert(datetime, '{0}-01-01', 120)", iJahr);
                sql.AppendFormat(" AND Datum < convert(datetime, '{0}-01-01', 120)", iJahr + 1);

                HostObject.Set("mFilterText", iJahr.ToString(), false);
            }

            // Externe Belegnummer oder interne Belegnummer
            if (HostObject.EvalBool("$[SortExtBnr]"))
                sql.Append("\r\n ORDER BY ExtBelnr");
            else
                sql.Append("\r\n ORDER BY BelNr");

            // SQL-Record
            IReportRecord recMainSql = HostObject.DefineSqlRecord("recSQLMain", sql.ToString());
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

            // Max. Zeilenanzahl (benötigt für den Bericht)
            m_ZeileMax = HostObject.EvalInt("$[ZlMax]");

            // Laufzeit-Variablen
            HostObject.DefineVariable2("mBrutto", "N,14,2");
            HostObject.DefineVariable2("mAusgleich", "N,14,2");

            // Haupt-Record
            HostObject.DefineRecord("recMAIN", "LAGEREINKOPF", 0, 0, ""); // keine Suchkriterien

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
            // Kopf immer
            HostObject.ProcessResource("KopfDetail");

            // Uebertrag ab zweiter Seite
            int iPage = HostObject.EvalInt("$[Seite]");
            // The carry-over line appears from page two onwards, since the first page has no
            // earlier total.
            if (iPage != 1)
            {
                HostObject.ProcessResource("Uebertrag");
            }
        }

        /// <summary>
        /// Seite fertig bestückt, wird geschlossen
        /// </summary>
        public void OnBeforePageClose()
        {
            // m_IsLastPage is set only after the loop, so the report footer is printed only by the
            // closing SeitenFuss call.
            if (m_IsLastPage)
            {
                // !!! nur bei der letzten Seite !!!

                // Seitensaldo Zeile Sternchen ausgeben
                if (m_ZeileMax - 2 > HostObject.EvalInt("$[Zeile]"))
                    HostObject.ProcessResource("Sterne");

                // Fuss bei der letzten Seite
                HostObject.ProcessResource("FussBericht");
            }
            else
            {
                // Fuss für alle anderen Seiten
                HostObject.ProcessResource("FussSeite");
            }
        }

        /// <summary>
        /// Report fertig gestellt
        /// </summary>
        public void OnAfterExecute(string szOutFileName)
        {
        }
        #endregion Interface


        #region Code
        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();

            HostObject.DefineVariable2("mJahr", "C,4,0");
            HostObject.DefineVariable2("mHelp", "C,5,0");
            HostObject.DefineVariable2("mMonat", "C,2,0");
            HostObject.DefineVariable2("mcAusgleich", "C,14,0");

            // Year and month are cut from the formatted date: the last four characters give the
            // year, and the first five then their last two give the month.
            HostObject.Set("mJahr", "$[recMAIN.Datum>4]", true);
            HostObject.Set("mHelp", "$[recMAIN.Datum<5]", true);
            HostObject.Set("mMonat", "$[mHelp>2]", true);

            // Sonderregel: TransNo für externe Belege nachsuchen
            if (string.IsNullOrEmpty(HostObject.EvalString("$[recMAIN.TransNo]"))
                && HostObject.EvalInt("$[recMAIN.KladLfdNr]") != 0)
            {
                HostObject.DefineRecord("recKladde2", "KladdenZeile", 0, 28,
                    HostObject.EvalString("$[recMAIN.KladCode<20]$[recMAIN.KladLfdNr>8]"));
                HostObject.Set("recMAIN.TransNo", "$[recKladde2.TransNo]", true);
            }

            // Ausgleiche der verbuchten Kreditoren-Belege
            IReportRecord recTrnK = HostObject.DefineRecord("recTrnK", "BUCHUNGSZEILEN", 5, 17,
                HostObject.EvalString("$[recMAIN.TransNo<8]P$[recMAIN.KredKto<8]"));
            if (HostObject.EvalBool("($[recTrnK.AusglBtr]) <> (0)"))
                HostObject.Set("mcAusgleich", "$[recTrnK.AusglBtr]", true);

            // Anzahl der Kontierungzeilen auf der ersten Seite reservieren
            int iCheckPageSpace = 3; // immer in Kopf, Ausgleiche, letzte Zeile
            IReportRecord recTrnG = HostObject.DefineRecord("recTrnG", "BUCHUNGSZEILEN", 1, 8,
                HostObject.EvalString("$[recMAIN.TransNo<8]"));

            if (!m_HideKontierung)
            {
                while (!recTrnG.Eof)
                {
                    if (Test_RecTrnG()) { ++iCheckPageSpace; }
                    recTrnG.GoNext();
                }
            }
            HostObject.CheckPageSpace(iCheckPageSpace);

            // Beleg
            HostObject.ProcessResource("outMAIN");

            // Summen
            HostObject.Set("mBrutto", "$[mBrutto] + $[recMAIN.SummeBrutt]", true);
            HostObject.Set("mAusgleich", "$[mAusgleich] + $[recTrnK.AusglBtr]", true);

            // keine Kontierung, falls nicht verbucht
            if (HostObject.IsEmpty("recMAIN.TransNo"))
            {
                if (!m_HideKontierung)
                {
                    HostObject.LineFeed(1);
                }
                return HostObject.VariablesPop();
            }

            if (!m_HideKontierung)
            {
                // Kontierung
                recTrnG.GoTop();
                while (!recTrnG.Eof)
                {
                    if (Test_RecTrnG())
                    { Out_RecTrnG(); }
                    recTrnG.GoNext();
                }

                // Leerzeile, falls noch Platz vorhanden
                if (m_ZeileMax - 2 > HostObject.EvalInt("$[Zeile]"))
                    HostObject.LineFeed(1);
            }

            return HostObject.VariablesPop();
        }

        private bool Test_RecTrnG()
        {
            // Gegenkonto unterdrücken
            if (HostObject.CompareString("recTrnK.Typ", "=", HostObject.EvalString("$[recTrnG.Typ]")) &&
                HostObject.CompareString("recTrnK.Konto", "=", HostObject.EvalString("$[recTrnG.Konto]")))
                return false;

            // Aufwand durch Soll-Betrag
            if (HostObject.EvalBool("($[recTrnG.Soll]) <> (0)"))
                return true;

            // Korrekturen mit Haben==0
            if (HostObject.EvalBool("($[recTrnG.Haben]) = (0)"))
                return true;

            return false;
        }

        private bool Out_RecTrnG()
        {
            HostObject.VariablesPush();

            HostObject.DefineVariable2("mcHaben", "C,14,0");
            HostObject.DefineVariable2("mcSoll", "C,14,0");

            // Kontenstamm
            HostObject.DefineRecord("recSKto", "KONTENPLAN", 0, 9,
                HostObject.EvalString("$[recTrnG.Typ<1]$[recTrnG.Konto<8]"));

            // Soll/Haben nur ausgeben, falls nicht 0
            if (HostObject.EvalBool("($[recTrnG.Soll]) <> (0)"))
                HostObject.Set("mcSoll", "$[recTrnG.Soll]S", true);
            if (HostObject.EvalBool("($[recTrnG.Haben]) <> (0)"))
                HostObject.Set("mcHaben", "$[recTrnG.Haben]H", true);

            // Three free lines are checked before each assignment line.
            HostObject.CheckPageSpace(3);
            HostObject.ProcessResource("outloopTrnG");

            return HostObject.VariablesPop();
        }
        #endregion Code
    }
}
