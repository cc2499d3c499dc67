/*
 * Prints a summary sheet for a single document selected by the filter key FltKey. Execute defines
 * the variables and records, writes the job and page commands, prints the report header, and then
 * walks every position record. It sends each position to one of four handlers, chosen by its
 * SATZART value. The handlers add up net, tax and gross totals in shared report variables and call
 * SUB_CheckPage so that page footers and headers are inserted when Zeile reaches ZlMax. After the
 * loop, Execute derives the open and remaining amounts from these totals and prints the footer,
 * the claim block and the closing commands.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rbvb01_xbs : IReportModule
    {
        /// <summary>
        /// The hosting object.
        /// </summary>
        public IReportHost HostObject { get; set; }

        public rbvb01_xbs()
        {
        }

        /// <summary>
        /// Prints the summary sheet of a document.
        /// </summary>
        public bool Execute()
        {
            // ***********************************************************************
            // * Variablen definieren (alle !!)                                        *
            // ***********************************************************************

            #region Kopf
            if (!(HostObject.IsVar("RepTitel")))
                HostObject.DefineVariable2("RepTitel", "C,80,0"); // Drucktitel fix !!!

            #endregion

            #region Seitenrand
            // Zeile is the line counter compared against ZlMax by SUB_CheckPage; Seite is
            // increased by SUB_Fuss on every page break. These and the other page values are
            // filled in by SUB_subPaperDefs.
            HostObject.DefineVariable2("Zeile", "s,2,0");
            HostObject.DefineVariable2("ZlMax", "s,2,0");
            HostObject.DefineVariable2("Seite", "s,2,0");
            HostObject.DefineVariable2("RandX", "d,8,2");
            HostObject.DefineVariable2("RandY", "d,8,2");
            HostObject.DefineVariable2("SizeX", "d,8,2");
            HostObject.DefineVariable2("Heute", "D,10,0");
            HostObject.DefineVariable2("cyZeile", "d,8,3");
            HostObject.DefineVariable2("mLPI", "s,2,0");
            #endregion

            #region FLTKEY - Belegfilter
            // FltKey is defined only if the caller did not supply it, so a preset filter survives.
            // Every record definition below builds its key from it.
            if (!(HostObject.IsVar("FltKey")))
                HostObject.DefineVariable2("FltKey", "u,18,0");
            // With an empty filter the user is asked whether to go on; answering no ends the
            // report before anything is written, yet it still returns true.
            if (HostObject.IsEmpty("FltKey") && !HostObject.YesNo(HostObject.EvalString("\"Sie haben kein Belegfilter angegeben. Wollen Sie trotzdem fortsetzen ?")))
            {
                return true;
            }
            #endregion

            #region Summen
            // The running totals come in N, U and B variants and start from their defined state.
            // The position handlers accumulate into them and the "Summen errechnen" block derives
            // the open and remaining amounts.
            HostObject.DefineVariable2("HEUTE_N", "d,8,2");
            HostObject.DefineVariable2("HEUTE_U", "d,8,2");
            HostObject.DefineVariable2("HEUTE_B", "d,8,2");
            HostObject.DefineVariable2("BISHER_N", "d,8,2");
            HostObject.DefineVariable2("BISHER_U", "d,8,2");
            HostObject.DefineVariable2("BISHER_B", "d,8,2");
            HostObject.DefineVariable2("BEZAHLT_N", "d,8,2");
            HostObject.DefineVariable2("BEZAHLT_U", "d,8,2");
            HostObject.DefineVariable2("BEZAHLT_B", "d,8,2");
            HostObject.DefineVariable2("ZUAB_B", "d,8,2");
            HostObject.DefineVariable2("ZUAB_U", "d,8,2");
            HostObject.DefineVariable2("OFFEN_N", "d,8,2");
            HostObject.DefineVariable2("OFFEN_U", "d,8,2");
            HostObject.DefineVariable2("OFFEN_B", "d,8,2");
            HostObject.DefineVariable2("REST_N", "d,8,2");
            HostObject.DefineVariable2("REST_U", "d,8,2");
            HostObject.DefineVariable2("REST_B", "d,8,2");
            HostObject.DefineVariable2("ZUZAHLEN", "d,8,2");
            HostObject.DefineVariable2("ANM1", "C,10,0");
            #endregion

            #region Kontrollvariable für Kopf/Fuss MASTER-HDR
            // bBrutto switches SUB_subBETRAG from adding to HEUTE_N to adding to ZUAB_B once a
            // SATZART 12 row has been printed. bHdrBetr and bHdrTeil decide whether a column
            // header is printed before the next amount or partial-invoice row.
            HostObject.DefineVariable2("bBrutto", "L,1,0");
            HostObject.DefineVariable2("bHdrBetr", "L,1,0");
            HostObject.DefineVariable2("bHdrTeil", "L,1,0");
            #endregion

            #region Datensätze
            // All these records are opened on the same filter key, so they read the header,
            // extension, measurement and reference data of the one selected document.
            HostObject.DefineRecord("recKOPF1", "BELEGVERZEICHNIS", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recKOPF2", "BELEGKOPF_ERWEITERUNG", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            // The customer and site-manager addresses append 0 and 1 to the filter key and pass
            // key length 19 instead of 18, so they pick different address entries of the same
            // document.
            HostObject.DefineRecord("recKUNDE", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]0"));
            HostObject.DefineRecord("recBAULEI", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]1"));
            HostObject.DefineRecord("recAMrefM", "AUFMASSREFERENZ", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recAMrefP", "AUFMASSREFERENZ", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recAMmass", "BELEGMASSKETTENREFERENZ", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            #endregion

            #region §13b
            HostObject.DefineVariable2("m13Btmp", "u,4,0");
            HostObject.DefineVariable2("m13B", "u,3,0");
            HostObject.DefineVariable2("U13B", "N,6,2");
            HostObject.DefineVariable2("B13B", "N,12,2");

            // Spezielle §13b Anmerkung Netto/Brutto
            HostObject.DefineVariable2("mAnm1", "C,30,0");
            // m13B takes part of RES4NG2 from the document header. Comparing it with "13B" decides
            // the note text here, and in SUB_subMWST it decides the extra fields and the tax
            // layout.
            HostObject.Set("m13Btmp", "$[recKOPF1.RES4NG2]",true);
            HostObject.Set("m13B", "$[m13Btmp>3]",true);
            if (HostObject.CompareString("m13B", "=", HostObject.EvalString("13B")))
            {
                HostObject.Set("mAnm1", "Netto", true);
            }
            else
            {
                HostObject.Set("mAnm1", "Brutto", true);
            }

            #endregion

            #region Datensätze Positionen
            HostObject.DefineRecord("recPOS", "BELEGPOSITIONEN",  0, 18, HostObject.EvalString("$[FltKey<18]"));

            #region Anschrift Eigene
            HostObject.DefineVariable2("mADRNR", "u,2,0");
            // The own-address number is left-padded with a 0 when below 10, so 7 becomes "07" and
            // matches the two-character key passed to recADR.
            HostObject.Set("mADRNR", "$[recKOPF1.EIGANSCH]",true);
            if (HostObject.EvalBool("$[mADRNR] < 10"))
            {
                HostObject.Set("mADRNR", "0$[mADRNR>1]",true);
            }
            HostObject.DefineRecord("recADR", "EIGENE_ANSCHRIFTEN",0, 2, HostObject.EvalString("$[mADRNR>2]"));
            #endregion

            #region DATUM
            // Heute is assembled from the header's day, month and year fields as DD.MM.YYYY.
            HostObject.Set("Heute", "$[recKOPF1.TAG<2].$[recKOPF1.MONAT<2].$[recKOPF1.JAHR<4]",true);
            #endregion

            #endregion

            #region Papierdefs
            // Must run before the start commands: it sets RepTitel, which STARTJOB uses, and
            // ZlMax, which the page checks need. It overwrites any RepTitel the caller supplied.
            SUB_subPaperDefs();

            #endregion

            #region Start
            // The job and page commands are written to the output in this order; ENDPAGE and
            // ENDJOB at the end of Execute close them.
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));

            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            HostObject.Set("Zeile", "0",true);
            #endregion

            #region Kopf Bericht
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");
            HostObject.ProcessResource("outAdressen");
            
            #endregion

            #region Detail (Schleife)
            // Each position is handled by SUB_loopMAIN, and the record is advanced afterwards, so
            // the handlers always read the current recPOS row.
            while (!HostObject.TestEof("recPOS"))
            {
                SUB_loopMAIN();
                HostObject.SkipRecord("recPOS");
            }
            #endregion

            #region Summen errechnen
            // Open means today's amount minus the amount paid, and rest means today's amount minus
            // the amount billed so far. For example, HEUTE_B 1000 and BEZAHLT_B 400 give OFFEN_B
            // 600, and ZUZAHLEN adds the extra gross items to that.
            HostObject.Set("OFFEN_N", " $[HEUTE_N] - $[BEZAHLT_N]",true);
            HostObject.Set("OFFEN_U", " $[HEUTE_U] - $[BEZAHLT_U]",true);
            HostObject.Set("OFFEN_B", " $[HEUTE_B] - $[BEZAHLT_B]",true);
            HostObject.Set("REST_N", "  $[HEUTE_N] - $[BISHER_N]",true);
            HostObject.Set("REST_U", "  $[HEUTE_U] - $[BISHER_U]",true);
            HostObject.Set("REST_B", "  $[HEUTE_B] - $[BISHER_B]",true);
            HostObject.Set("ZUZAHLEN", "$[OFFEN_B] + $[ZUAB_B]",true);

            // MWSt auf die Zusatzpositionen errechnen/anzeigen
            HostObject.Set("ZUAB_U", "  $[ZUAB_B] * ($[recKOPF1.MWSTSATZ] / (100 + $[recKOPF1.MWSTSATZ]))",true);
            #endregion

            #region Fuss Bericht
            // Moves the line counter to ZlMax before the report footer, the same value SUB_Fuss
            // uses before a page footer.
            HostObject.Set("Zeile", "$[ZlMax]",true);
            HostObject.ProcessResource("outLine");
            HostObject.ProcessResource("FussBericht");
            #endregion

            #region Signatur
            HostObject.ProcessResource("outLine");
            HostObject.ProcessResource("outForderung");
            HostObject.ProcessResource("outLine");
            #endregion

            #region Ende
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            #endregion

            return true;
        }

        #region Kopf
        /// <summary>
        /// Starts a page body: resets Zeile, prints the page and detail headers, and raises both
        /// header flags so the next amount or partial-invoice row repeats its column header on the
        /// new page.
        /// </summary>
        private bool SUB_Kopf()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0",true);
            HostObject.ProcessResource("KopfSeite");
            HostObject.ProcessResource("KopfDetail");
            HostObject.Set("bHdrBetr", "1", true);
            HostObject.Set("bHdrTeil", "1", true);

            return HostObject.VariablesPop();
        }
        #endregion

        #region Fuss
        /// <summary>
        /// Closes the current page with the advertising and page footer, writes ENDPAGE, increases
        /// Seite and opens the next page with Zeile at 0. A header is not printed here;
        /// SUB_CheckPage and SUB_NeueSeite follow it with SUB_Kopf.
        /// </summary>
        private bool SUB_Fuss()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("outWerbung");
            
            HostObject.ProcessResource("FussSeite");
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            HostObject.Set("Seite", "$[Seite]+1", true);
            HostObject.Set("Zeile", "0", true);
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));

            return HostObject.VariablesPop();
        }
        #endregion

        #region Seitenweise Ausgabe
        /// <summary>
        /// Called by each handler before it prints. A full page gets a footer, and because SUB_Fuss
        /// leaves Zeile at 0, the second test then prints the new header; any call made while Zeile
        /// is still 0 prints the header as well.
        /// </summary>
        private bool SUB_CheckPage()
        {
            HostObject.VariablesPush();
            if (HostObject.EvalBool("$[Zeile] >= $[ZlMax]"))
            {
                SUB_Fuss();
            }
            if (HostObject.EvalBool("$[Zeile] = 0"))
            {
                SUB_Kopf();
            }
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Forces a page break whatever the value of Zeile.
        /// </summary>
        private bool SUB_NeueSeite()
        {
            HostObject.VariablesPush();
            SUB_Fuss();
            SUB_Kopf();
            return HostObject.VariablesPop();
        }
        #endregion

        #region Sub NETTO
        /// <summary>
        /// Handles SATZART 1. Labour and material amounts count only when their flags equal 1, and
        /// HEUTE_N is replaced rather than accumulated: labour 100, material 50 and discount 10
        /// give 140.
        /// </summary>
        private bool SUB_subNETTO()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("netLOHN", "d,8,2");
            if (HostObject.EvalBool("$[recPOS.LOHNJN] = 1"))
            {
                HostObject.Set("netLOHN", "$[recPOS.VKLOHN]",true);
            }

            HostObject.DefineVariable2("netMAT", "d,8,2");
            if (HostObject.EvalBool("$[recPOS.MATJN] = 1"))
            {
                HostObject.Set("netMAT", "$[recPOS.VKMAT]",true);
            }

            HostObject.DefineVariable2("netFREMD", "d,8,2");
            HostObject.Set("netFREMD", "$[recKOPF1.SUMMEFREMD]",true);

            HostObject.DefineVariable2("netRAB", "d,8,2");
            HostObject.Set("netRAB", "$[recPOS.RABATTDM]",true);

            HostObject.Set("HEUTE_N", "$[netLOHN] + $[netMAT] - $[netRAB]",true);
            HostObject.Set("bHdrBetr", "1", true);
            HostObject.Set("bHdrTeil", "1", true);
            SUB_CheckPage();

            HostObject.ProcessResource("outNETTO");
            return HostObject.VariablesPop();
        }
        #endregion

        #region Sub MWST
        /// <summary>
        /// Handles SATZART 12. For 13B documents, B13b is taken as a percentage of the net amount,
        /// so U13b 19 on HEUTE_N 1000 gives 190.
        /// </summary>
        private bool SUB_subMWST()
        {
            HostObject.VariablesPush();

            if (HostObject.CompareString("m13B", "=", HostObject.EvalString("13B")))
            {
                HostObject.Set("U13b", "$[recPOS.AufLohn]",true);
            }

            if (HostObject.CompareString("m13B", "=", HostObject.EvalString("13B")))
            {
                HostObject.Set("B13b", "($[U13b] * $[HEUTE_N]) / 100.00",true);
            }

            HostObject.Set("bHdrBetr", "1", true);
            HostObject.Set("bHdrTeil", "1", true);
            // HEUTE_U accumulates the row's GPPOS, and HEUTE_B is recomputed as tax plus net:
            // HEUTE_U 190 with HEUTE_N 1000 gives 1190.
            HostObject.Set("HEUTE_U", " $[HEUTE_U] + $[recPOS.GPPOS]",true);
            HostObject.Set("HEUTE_B", " $[HEUTE_U] + $[HEUTE_N]",true);
            HostObject.Set("ANM1", "*)[1]",true);
            SUB_CheckPage();

            if (HostObject.CompareString("m13B", "=", HostObject.EvalString("13B")))
            {
                HostObject.ProcessResource("outMWST13b");
            }
            else
            {
                HostObject.ProcessResource("outMWST");
            }
            // From here on, SUB_subBETRAG adds amounts to the extra gross items instead of the net
            // total.
            HostObject.Set("bBrutto", "1", true);
            return HostObject.VariablesPop();
        }
        #endregion

        #region Sub BETRAG
        /// <summary>
        /// Handles SATZART 13. Rows with GPPOS 0 are skipped entirely, without a page check or any
        /// output.
        /// </summary>
        private bool SUB_subBETRAG()
        {
            HostObject.VariablesPush();
            if (HostObject.EvalBool(" $[recPOS.GPPOS] = 0 "))
            {
                return HostObject.VariablesPop();
            }

            if (HostObject.EvalBool("$[bBrutto]"))
            {
                HostObject.Set("ZUAB_B", "  $[ZUAB_B] + $[recPOS.GPPOS]   ",true);
            }
            else
            {
                HostObject.Set("HEUTE_N", " $[HEUTE_N] + $[recPOS.GPPOS] ",true);
            }
            SUB_CheckPage();

            // The column header is printed only for the first row of a run, because SUB_loopMAIN
            // sets bHdrBetr back to 1 for any row that is not SATZART 13.
            if (HostObject.EvalBool("$[bHdrBetr]"))
            {
                HostObject.ProcessResource("outBETRAGhdr");
            }
            HostObject.Set("bHdrBetr", "0", true);

            // A zero ABSMENGE selects the plain amount layout; any other value selects the
            // outBETRAGVH layout.
            if (HostObject.EvalBool(" $[recPOS.ABSMENGE] = 0 "))
            {
                HostObject.ProcessResource("outBETRAG");
            }
            else
            {
                HostObject.ProcessResource("outBETRAGVH");
            }
            return HostObject.VariablesPop();
        }
        #endregion

        #region Sub TEILR
        /// <summary>
        /// Handles SATZART 15. Its header flag works like the one in SUB_subBETRAG, reset by any
        /// other SATZART.
        /// </summary>
        private bool SUB_subTEILR()
        {
            HostObject.VariablesPush();
            SUB_CheckPage();

            if (HostObject.EvalBool("$[bHdrTeil]"))
            {
                HostObject.ProcessResource("outTEILRhdr");
            }
            HostObject.Set("bHdrTeil", "0", true);

            HostObject.DefineVariable2("DIVLOHN", "d,8,2");
            HostObject.DefineVariable2("DRKMAT", "d,8,2");

            // DIVLOHN and DRKMAT are computed only for the outTEILR output; DRKMAT shows VKMAT as
            // a negative amount.
            HostObject.Set("DIVLOHN", " $[recPOS.VKLOHN] - $[recPOS.EKLOHN]",true);
            HostObject.Set("DRKMAT", "  0 - $[recPOS.VKMAT]",true);

            HostObject.ProcessResource("outTEILR");

            // The totals are updated after outTEILR, so that output sees totals without the
            // current row. U is derived as B minus N: BEZAHLT_B 119 and BEZAHLT_N 100 give
            // BEZAHLT_U 19.
            HostObject.Set("BEZAHLT_N", " $[BEZAHLT_N] + $[recPOS.EKMAT]",true);
            HostObject.Set("BEZAHLT_B", " $[BEZAHLT_B] + $[recPOS.VKMAT]",true);
            HostObject.Set("BEZAHLT_U", " $[BEZAHLT_B] - $[BEZAHLT_N]",true);

            HostObject.Set("BISHER_N", " $[BISHER_N] + $[recPOS.EKLOHN]",true);
            HostObject.Set("BISHER_B", " $[BISHER_B] + $[recPOS.VKLOHN]",true);
            HostObject.Set("BISHER_U", " $[BISHER_B] - $[BISHER_N]",true);

            return HostObject.VariablesPop();
        }
        #endregion

        #region Schleife Detail
        /// <summary>
        /// Dispatches one position by SATZART. Values 1 and 12 only run their handler; for 13 and
        /// 15, every other value also resets that handler's header flag.
        /// </summary>
        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();
            if (HostObject.EvalBool("$[recPOS.SATZART] = 1"))
            {
                SUB_subNETTO();
            }

            if (HostObject.EvalBool("$[recPOS.SATZART] = 12"))
            {
                SUB_subMWST();
            }
            if (HostObject.EvalBool("$[recPOS.SATZART] = 13"))
            {
                SUB_subBETRAG();
            }
            else
            {
                HostObject.Set("bHdrBetr", "1", true);
            }

            if (HostObject.EvalBool("$[recPOS.SATZART] = 15"))
            {
                SUB_subTEILR();
            }
            else
            {
                HostObject.Set("bHdrTeil", "1", true);
            }

            return HostObject.VariablesPop();
        }
        #endregion

        #region Papierdefinition
        /// <summary>
        /// Sets the page geometry. RandX, RandY and SizeX are given with a decimal comma, while
        /// cyZeile and ZlMax are formulas evaluated by Set.
        /// </summary>
        private bool SUB_subPaperDefs()
        {
            HostObject.VariablesPush();
            HostObject.Set("mLPI", "8", true);
            HostObject.Set("RepTitel", "Zusammenstellung für $[recKOPF1.BELARTTEXT] $[recKOPF1.PRJNR]/$[recKOPF1.BELEGART]/$[recKOPF1.BELEGNR]", true);
            HostObject.Set("RandX", "      1,80", true);
            HostObject.Set("RandY", "      0,80", true);
            HostObject.Set("SizeX", "      17,5", true);
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
            // With mLPI 8, cyZeile is 2.54 / 8 = 0.3175, and 29.7 / 0.3175 − 14 is about 79.5.
            // That value is stored in the two-digit ZlMax.
            HostObject.Set("ZlMax", "     (29.7/$[cyZeile])  - 14", true);
            return HostObject.VariablesPop();
        }
        #endregion
    }
}
