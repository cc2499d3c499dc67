/*
 * Prints one page per matching ADRESSSTAMM record as a paginated print job. Execute defines the
 * layout and filter variables and lets SUB_subPaperDefs derive the page metrics. It then opens
 * recMAIN, writes the job and page control lines, and calls SUB_loopMAIN for each record.
 * SUB_loopMAIN filters the record, builds the address text, and asks SUB_CheckPage whether a page
 * break is due. It then emits the record resources and pads the rest of the page. Zeile and ZlMax
 * are the shared state that ties SUB_CheckPage, SUB_Kopf and SUB_Fuss together.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rkd110_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

        public rkd110_xbs()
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
            // The IsVar guards keep any KeyVon, KeyBis, mSel1, mSel2 or mKond value the caller
            // already set; a variable is only created when absent, and an empty one switches its
            // filter off in SUB_loopMAIN.
            if (!HostObject.IsVar("KeyVon")) { HostObject.DefineVariable2("KeyVon", "u,15,0"); };
            if (!HostObject.IsVar("KeyBis")) { HostObject.DefineVariable2("KeyBis", "u,15,0"); };
            if (!HostObject.IsVar("mSel1")) { HostObject.DefineVariable2("mSel1", "u,15,0"); };
            if (!HostObject.IsVar("mSel2")) { HostObject.DefineVariable2("mSel2", "u,15,0"); };
            if (!HostObject.IsVar("mKond")) { HostObject.DefineVariable2("mKond", "l,4,0"); };
            SUB_subPaperDefs();

            // When KeyVon and KeyBis are both set and equal, recMAIN is opened on that single key
            // (0, 15, $[KeyVon<15]); every other case opens it with 2, 0 and an empty key, and the
            // range is enforced record by record in SUB_loopMAIN.
            if (!HostObject.IsEmpty("KeyVon") && !HostObject.IsEmpty("KeyBis") && HostObject.CompareString("KeyVon", "=", HostObject.EvalString("$[KeyBis]")))
            {
                HostObject.DefineRecord("recMAIN", "ADRESSSTAMM", 0, 15, HostObject.EvalString("$[KeyVon<15]"));
            }
            else
            {
                HostObject.DefineRecord("recMAIN", "ADRESSSTAMM", 2, 0, HostObject.EvalString(""));
            };
            // The STARTPAGE opened here is closed either by the ENDPAGE in SUB_Fuss or by the
            // final ENDPAGE after the loop, so page control lines stay paired.
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));

            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");
            while (!HostObject.TestEof("recMAIN"))
            {
                SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            };
            // FussBericht gets the same Zeile = ZlMax setting that SUB_Fuss uses before FussSeite.
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussBericht");

            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));

            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }


        /// <summary>
        /// Resets Zeile to 0, then emits the page header followed by the column header for the new
        /// page.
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
        /// Closes the current page and opens the next: footer at Zeile = ZlMax, ENDPAGE, Seite plus
        /// one, Zeile back to 0, STARTPAGE. Zeile must end at 0 because SUB_CheckPage tests for 0
        /// right after this call to decide on a header.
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
            // The break threshold is three lines above ZlMax; with ZlMax about 60 a page closes
            // once Zeile reaches 57. Both tests run in this order, so a page break leads straight
            // into a new header within the same call.
            if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-3)"))
            {
                SUB_Fuss();
            };
            if (HostObject.EvalBool("$[Zeile] = 0"))
            {
                SUB_Kopf();
            };
            return HostObject.VariablesPop();
        }

        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();
            // Records above KeyBis or below KeyVon are skipped rather than ending the scan, so
            // Execute's loop still visits every record.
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
            // An mKond of 0 accepts any KONDITION; for example, mKond 3 skips a record whose
            // KONDITION is 5.
            if (!HostObject.EvalBool("$[mKond] = 0") && HostObject.EvalBool("$[mKond] <> $[recMAIN.KONDITION]"))
            {
                return HostObject.VariablesPop();
            };

            HostObject.DefineVariable2("mAdr", "C,254,0");
            HostObject.DefineVariable2("mFullName", "C,128,0");
            // mAdr becomes VORNAME NAME1 NAME2 * STRASSE * PLZ ORT, with VORNAME only when present
            // and the postcode as $[recMAIN.PLZ<8]; each step leaves a trailing space.
            HostObject.Set("mAdr", "$[recMAIN.NAME1]", true);
            if (!HostObject.IsEmpty("recMAIN.VORNAME"))
            {
                HostObject.Set("mAdr", "$[recMAIN.VORNAME] $[mAdr]", true);
            };
            HostObject.Set("mAdr", "$[mAdr] $[recMAIN.NAME2] ", true);
            HostObject.Set("mAdr", "$[mAdr] * $[recMAIN.STRASSE] ", true);
            HostObject.Set("mAdr", "$[mAdr] * $[recMAIN.PLZ<8] ", true);
            HostObject.Set("mAdr", "$[mAdr] $[recMAIN.ORT] ", true);
            // Unlike mAdr, mFullName joins VorName and NAME1 without an emptiness check, so an
            // empty first name leaves a leading space.
            HostObject.Set("mFullName", "$[recMAIN.VorName] $[recMAIN.NAME1]", true);
            SUB_CheckPage();
            HostObject.ProcessResource("outMAIN");
            HostObject.ProcessResource("outPlzOrt");
            // Pads with outSpaceLine until Zeile reaches ZlMax-3, so the next printed record finds
            // Zeile at the threshold in SUB_CheckPage and starts a new page. outSpaceLine must
            // advance Zeile, or this loop never ends.
            while (HostObject.EvalBool("$[Zeile] < ($[ZlMax]-3)"))
            {
                HostObject.ProcessResource("outSpaceLine");
            };
            return HostObject.VariablesPop();
        }

        private bool SUB_subPaperDefs()
        {
            HostObject.VariablesPush();
            HostObject.Set("mLPI", "6", true);
            HostObject.Set("RepTitel", "Besuchsbericht", true);
            HostObject.Set("Heute", "H", true);
            HostObject.Set("RandX", "      1,80", true);
            HostObject.Set("RandY", "      0,80", true);
            HostObject.Set("SizeX", "      17,5", true);
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            // With mLPI 6, cyZeile = 2.54/6 ≈ 0.423 and ZlMax = 25.7/0.423 ≈ 60 lines; changing
            // mLPI or 25.7 changes the number of lines per page.
            HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
            HostObject.Set("ZlMax", "     25.7/$[cyZeile]", true);
            return HostObject.VariablesPop();
        }
    }

}
