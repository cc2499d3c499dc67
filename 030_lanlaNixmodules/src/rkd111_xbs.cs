/*
 * Prints one page per matching ADRESSSTAMM record as a paginated job titled Aufmass.
 * SUB_subPaperDefs fixes the page size first, and recMAIN is opened either on a single key or for
 * a full scan. Each record is then handed to SUB_loopMAIN, which applies the key-range, selection
 * and mKond filters and builds mAdr. SUB_loopMAIN then calls SUB_CheckPage, emits outMAIN and
 * outKopfMass, and fills the page with blank lines. The line counter Zeile and the limit ZlMax are
 * shared by SUB_CheckPage, SUB_Kopf and SUB_Fuss, which together open and close pages.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rkd111_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

        public rkd111_xbs()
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
            // These variables are created only when the caller has not already defined them, so
            // preset filter values survive; an empty value disables the matching test in
            // SUB_loopMAIN.
            if (!HostObject.IsVar("KeyVon")) { HostObject.DefineVariable2("KeyVon", "u,15,0"); };
            if (!HostObject.IsVar("KeyBis")) { HostObject.DefineVariable2("KeyBis", "u,15,0"); };
            if (!HostObject.IsVar("mSel1")) { HostObject.DefineVariable2("mSel1", "u,15,0"); };
            if (!HostObject.IsVar("mSel2")) { HostObject.DefineVariable2("mSel2", "u,15,0"); };
            if (!HostObject.IsVar("mKond")) { HostObject.DefineVariable2("mKond", "l,4,0"); };
            // Must run before any output, because STARTJOB reads RepTitel and the page logic reads
            // ZlMax.
            SUB_subPaperDefs();

            // A single equal KeyVon/KeyBis pair opens recMAIN at that key with 0, 15 and
            // $[KeyVon<15]; all other inputs open it with 2, 0 and no key, and SUB_loopMAIN then
            // filters by range.
            if (!HostObject.IsEmpty("KeyVon") && !HostObject.IsEmpty("KeyBis") && HostObject.CompareString("KeyVon", "=", HostObject.EvalString("$[KeyBis]")))
            {
                HostObject.DefineRecord("recMAIN", "ADRESSSTAMM", 0, 15, HostObject.EvalString("$[KeyVon<15]"));
            }
            else
            {
                HostObject.DefineRecord("recMAIN", "ADRESSSTAMM", 2, 0, HostObject.EvalString(""));
            };
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));

            // Zeile starts at 0 before the report header and column header of the first page.
            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");
            while (!HostObject.TestEof("recMAIN"))
            {
                SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            };
            // Zeile is set to ZlMax before FussBericht, as SUB_Fuss does for FussSeite; the final
            // ENDPAGE then closes the page opened by the last STARTPAGE.
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussBericht");

            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));

            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }


        /// <summary>
        /// Begins a page body by zeroing Zeile and emitting KopfSeite and then KopfDetail.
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
        /// Ends a page and starts the next: FussSeite at Zeile = ZlMax, ENDPAGE, page number plus
        /// one, Zeile reset, STARTPAGE. The reset to 0 is what makes SUB_CheckPage follow up with
        /// SUB_Kopf.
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
            // Breaks three lines before ZlMax; with ZlMax near 60 that is at Zeile 57. The zero
            // test runs afterwards, so a fresh page always receives its header in this same call.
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
            // The range filter only skips; out-of-range records are still read and rejected one by
            // one.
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
            // Skip only when mKond is non-zero and differs from KONDITION; a zero mKond lets all
            // conditions through.
            if (!HostObject.EvalBool("$[mKond] = 0") && HostObject.EvalBool("$[mKond] <> $[recMAIN.KONDITION]"))
            {
                return HostObject.VariablesPop();
            };

            HostObject.DefineVariable2("mAdr", "C,254,0");
            // mAdr is assembled as optional VORNAME, NAME1, NAME2, then " * " before STRASSE and
            // before $[recMAIN.PLZ<8], then ORT.
            HostObject.Set("mAdr", "$[recMAIN.NAME1]", true);
            if (!HostObject.IsEmpty("recMAIN.VORNAME"))
            {
                HostObject.Set("mAdr", "$[recMAIN.VORNAME] $[mAdr]", true);
            };
            HostObject.Set("mAdr", "$[mAdr] $[recMAIN.NAME2] ", true);
            HostObject.Set("mAdr", "$[mAdr] * $[recMAIN.STRASSE] ", true);
            HostObject.Set("mAdr", "$[mAdr] * $[recMAIN.PLZ<8] ", true);
            HostObject.Set("mAdr", "$[mAdr] $[recMAIN.ORT] ", true);
            SUB_CheckPage();
            HostObject.ProcessResource("outMAIN");
            HostObject.ProcessResource("outKopfMass");
            // Blank lines are added until Zeile reaches ZlMax-3, which leaves the next record at
            // the break threshold. outSpaceLine has to raise Zeile, or the loop never ends.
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
            HostObject.Set("RepTitel", "Aufmass", true);
            HostObject.Set("Heute", "H", true);
            HostObject.Set("RandX", "      1,80", true);
            HostObject.Set("RandY", "      0,80", true);
            HostObject.Set("SizeX", "      17,5", true);
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            // With mLPI 6, cyZeile ≈ 0.423 and ZlMax = 25.7/0.423 ≈ 60.
            HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
            HostObject.Set("ZlMax", "     25.7/$[cyZeile]", true);
            return HostObject.VariablesPop();
        }
    }

}
