/*
 * Prints a paginated list titled Telefonliste from ADRESSSTAMM, with several records per page.
 * Execute defines the layout and filter variables and lets SUB_subPaperDefs derive the page
 * metrics. It then opens recMAIN for a full scan, writes the job and page controls, and calls
 * SUB_loopMAIN for each record. SUB_loopMAIN filters by DESTTYP, key range, selections and mKond,
 * and builds mAdr. It then lets SUB_CheckPage break the page at ZlMax and emits outMAIN. Zeile and
 * ZlMax are the state shared by SUB_CheckPage, SUB_Kopf and SUB_Fuss.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rkdtel_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

        public rkdtel_xbs()
        {
        }

        public bool Execute()
        {

            HostObject.DefineVariable2("RepTitel", "C,50,0");
            HostObject.DefineVariable2("Zeile", "s,2,0");
            HostObject.DefineVariable2("ZlMax", "s,2,0");
            HostObject.DefineVariable2("Seite", "s,2,0");
            HostObject.DefineVariable2("RandX", "d,8,2");
            HostObject.DefineVariable2("RandY", "d,8,2");
            HostObject.DefineVariable2("SizeX", "d,8,2");
            HostObject.DefineVariable2("Heute", "D,10,0");
            HostObject.DefineVariable2("cyZeile", "d,8,3");
            HostObject.DefineVariable2("mLPI", "s,2,0");

            HostObject.DefineRecord("recADR", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("01"));
            // Existing caller values for the keys, selections and mKond are kept; the variables
            // are only created when missing, and an empty one turns its filter off.
            if (!HostObject.IsVar("KeyVon")) { HostObject.DefineVariable2("KeyVon", "u,15,0"); };
            if (!HostObject.IsVar("KeyBis")) { HostObject.DefineVariable2("KeyBis", "u,15,0"); };
            if (!HostObject.IsVar("mSel1")) { HostObject.DefineVariable2("mSel1", "u,15,0"); };
            if (!HostObject.IsVar("mSel2")) { HostObject.DefineVariable2("mSel2", "u,15,0"); };
            if (!HostObject.IsVar("mKond")) { HostObject.DefineVariable2("mKond", "l,4,0"); };
            SUB_subPaperDefs();

            // recMAIN is always opened with 2, 0 and an empty key, even when KeyVon equals KeyBis,
            // so the range is applied only by the per-record checks.
            HostObject.DefineRecord("recMAIN", "ADRESSSTAMM", 2, 0, HostObject.EvalString(""));
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));

            // Zeile restarts at 0 before the report header and column header.
            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");
            while (!HostObject.TestEof("recMAIN"))
            {
                SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            };
            // The report footer gets Zeile = ZlMax, matching SUB_Fuss; the closing ENDPAGE pairs
            // with the last STARTPAGE.
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussBericht");

            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));

            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }

        /// <summary>
        /// Zeroes Zeile and prints the page header and column header for a new page.
        /// </summary>
        private bool SUB_Kopf()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("KopfSeite");
            HostObject.ProcessResource("KopfDetail");
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Prints the footer at Zeile = ZlMax, ends the page, increments Seite, resets Zeile to 0
        /// and starts the next page; the reset is what makes SUB_CheckPage call SUB_Kopf next.
        /// </summary>
        private bool SUB_Fuss()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussSeite");
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            HostObject.Set("Seite", "$[Seite]+1", true);
            HostObject.Set("Zeile", "0", true);
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            return HostObject.VariablesPop();
        }

        private bool SUB_CheckPage()
        {
            HostObject.VariablesPush();
            // Breaks only when Zeile reaches ZlMax itself, with no three-line reserve; with ZlMax
            // about 86 the page closes at Zeile 86, and the zero test then prints the new header.
            if (HostObject.EvalBool("$[Zeile] >= $[ZlMax]"))
            {
                SUB_Fuss();
            };
            if (HostObject.EvalBool("$[Zeile] = 0"))
            {
                SUB_Kopf();
            };
            return HostObject.VariablesPop();
        }

        private bool SUB_NeueSeite()
        {
            HostObject.VariablesPush();
            SUB_Fuss();
            SUB_Kopf();
            return HostObject.VariablesPop();
        }

        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();
            // Records whose DESTTYP compares greater than the string " 9" are left out before any
            // other filter runs.
            if (HostObject.CompareString("recMAIN.DESTTYP", ">", HostObject.EvalString(" 9")))
            {
                return HostObject.VariablesPop();
            };
            // Out-of-range numbers are skipped without stopping the scan.
            if (!HostObject.IsEmpty("KeyBis") && HostObject.CompareString("recMAIN.DESTDEBNR", ">", HostObject.EvalString("$[KeyBis]")))
            {
                return HostObject.VariablesPop();
            };
            if (!HostObject.IsEmpty("KeyVon") && HostObject.CompareString("recMAIN.DESTDEBNR", "<", HostObject.EvalString("$[KeyVon]")))
            {
                return HostObject.VariablesPop();
            };
            if (!HostObject.IsEmpty("mSel1") && !HostObject.CompareString("recMAIN.SELECTION1", "=", HostObject.EvalString("$[mSel1]")))
            {
                return HostObject.VariablesPop();
            };
            if (!HostObject.IsEmpty("mSel2") && !HostObject.CompareString("recMAIN.SELECTION2", "=", HostObject.EvalString("$[mSel2]")))
            {
                return HostObject.VariablesPop();
            };
            // A zero mKond accepts every KONDITION; otherwise only an exact match passes.
            if (!HostObject.EvalBool("$[mKond] = 0") && HostObject.EvalBool("$[mKond] <> $[recMAIN.KONDITION]"))
            {
                return HostObject.VariablesPop();
            };

            // mAdr holds optional VORNAME, NAME1, NAME2, " * " STRASSE, " * " $[recMAIN.PLZ<8] and
            // ORT.
            HostObject.DefineVariable2("mAdr", "C,254,0");
            HostObject.Set("mAdr", "$[recMAIN.NAME1]", true);
            if (!HostObject.IsEmpty("recMAIN.VORNAME"))
            {
                HostObject.Set("mAdr", "$[recMAIN.VORNAME] $[mAdr]", true);
            };
            HostObject.Set("mAdr", "$[mAdr] $[recMAIN.NAME2] ", true);
            HostObject.Set("mAdr", "$[mAdr] * $[recMAIN.STRASSE] ", true);
            HostObject.Set("mAdr", "$[mAdr] * $[recMAIN.PLZ<8] ", true);
            HostObject.Set("mAdr", "$[mAdr] $[recMAIN.ORT] ", true);
            // No padding follows outMAIN, so consecutive records share a page until SUB_CheckPage
            // sees Zeile reach ZlMax.
            SUB_CheckPage();
            HostObject.ProcessResource("outMAIN");

            return HostObject.VariablesPop();
        }

        private bool SUB_subPaperDefs()
        {
            HostObject.VariablesPush();
            HostObject.Set("mLPI", "8", true);
            HostObject.Set("RepTitel", "Telefonliste", true);
            HostObject.Set("Heute", "H", true);
            HostObject.Set("RandX", "      1,80", true);
            HostObject.Set("RandY", "      0,80", true);
            HostObject.Set("SizeX", "      18,0", true);
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            // With mLPI 8, cyZeile = 2.54/8 = 0.3175 and ZlMax = 27.4/0.3175 ≈ 86 lines per page,
            // more than the 6-per-unit layouts.
            HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
            HostObject.Set("ZlMax", "     27.4/$[cyZeile]", true);
            return HostObject.VariablesPop();
        }
    }

}
