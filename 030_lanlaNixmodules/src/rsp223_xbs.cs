/*
 * Prints one page per STAMMPOSITIONEN record, starting at the key in VonArtNr and stopping once a
 * record key passes BisArtNr. Execute defines the shared page variables, loads mLohn from an
 * OPTIONEN record, opens the job and walks recART. For each record it calls SUB_loopMAIN and then
 * SkipRecord. SUB_loopMAIN filters the record and opens the unit lookups. It then sums
 * NEZUSCHLAEGE rows through SUB_loop_recNEZ into mEkNe100 and mCuZahl, and renders BasisDaten
 * between STARTPAGE and ENDPAGE. Every subroutine pairs VariablesPush with a VariablesPop on each
 * return path.
 */
namespace lanlaNix.modules {
    using lanlaNix.Interfaces;

    public class rsp223_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

        public rsp223_xbs()
        {
        }

        public bool Execute()
        {
            // VonArtNr and BisArtNr are defined only when absent, so values a caller already
            // defined are kept and serve as the range bounds.
            if (!HostObject.IsVar("VonArtNr")) HostObject.DefineVariable2("VonArtNr", "u,20,0");
            if (!HostObject.IsVar("BisArtNr")) HostObject.DefineVariable2("BisArtNr", "u,20,0");

            HostObject.DefineVariable2("Zeile", "s,2,0");
            HostObject.DefineVariable2("ZlMax", "s,2,0");
            HostObject.DefineVariable2("Seite", "s,2,0");
            HostObject.DefineVariable2("RandX", "d,8,2");
            HostObject.DefineVariable2("RandY", "d,8,2");
            HostObject.DefineVariable2("SizeX", "d,8,2");
            HostObject.DefineVariable2("Heute", "D,10,0");
            HostObject.DefineVariable2("cyZeile", "d,8,6");

            HostObject.Set("ZlMax", @"      8");
            HostObject.Set("RandX", @"      1,0");
            HostObject.Set("RandY", @"      0,2");
            HostObject.Set("SizeX", @"      8,0");
            HostObject.Set("Seite", @"      1");
            HostObject.Set("Zeile", @"      0");
            HostObject.Set("cyZeile", @" 2,54/6");
            HostObject.Set("Heute", @"H");
            HostObject.DefineRecord("recOPT", "OPTIONEN", 0, 0, HostObject.EvalString(""));
            HostObject.DefineVariable2("mLohn", "N,6,2");
            HostObject.FindRecord("recOPT", HostObject.EvalString(" 7006"));
            HostObject.Set("mLohn", @"$[recOPT.OPTDATAD]");

            HostObject.DefineRecord("recART", "STAMMPOSITIONEN", 0, 0, HostObject.EvalString(""));
            // Positions recART by a key built from VonArtNr; the upper bound is not applied here
            // but by the BisArtNr test in SUB_loopMAIN.
            HostObject.FindRecord("recART", HostObject.EvalString("$[VonArtNr<20]"));

            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB Artikelstammblatt"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));

            // SUB_loopMAIN handles the current record, then SkipRecord advances; even after
            // SUB_loopMAIN has called BreakRecord, SkipRecord still runs before the next TestEof.
            while (!HostObject.TestEof("recART")) {
                SUB_loopMAIN();
                HostObject.SkipRecord("recART");
            }
            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }



            private bool SUB_loopMAIN()
            {
                HostObject.VariablesPush();
                // A false yield result for the Lkz/Artnr text calls BreakRecord on recART and
                // leaves before anything is printed for this record.
                if (!HostObject.GetYieldResult(HostObject.EvalString("$[recART.Lkz]/$[recART.Artnr]"))){
                    HostObject.BreakRecord("recART");
                    return HostObject.VariablesPop();
                }
                // When BisArtNr is set and compares lower than this record's LKZ+ARTNR key,
                // BreakRecord is called on recART; an empty BisArtNr sets no upper bound.
                if (!HostObject.IsEmpty("BisArtNr")
                 && HostObject.CompareString("BisArtNr", "<", HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR]" ))){
                    HostObject.BreakRecord("recART");
                    return HostObject.VariablesPop();
                }

                HostObject.DefineVariable2("mPrsFak", "d,8,3");
                HostObject.DefineVariable2("mEkNe100", "d,8,2");
                HostObject.DefineVariable2("mCuZahl", "d,8,2");
                HostObject.DefineRecord("recME", "MENGENEINHEITEN", 0, 4, HostObject.EvalString("$[recART.EINHEIT>4]"));
                HostObject.DefineRecord("recPE", "PREISEINHEITEN", 0, 2, HostObject.EvalString("$[recART.PE>2]"));
                HostObject.Set("mPrsFak", @" $[recART.GEBINDE] * $[recPE.FAKTOR]");
                HostObject.Set("mEkNe100", @"0");
                HostObject.Set("mCuZahl", @" 0");
                // mEkNe100 and mCuZahl were reset just above, so the NEZUSCHLAEGE sums start from
                // zero for each article; the key width 20 matches 2 for LKZ plus 18 for ARTNR.
                HostObject.DefineRecord("recNEZ", "NEZUSCHLAEGE", 0, 20, HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR<18]"));
                while (!HostObject.TestEof("recNEZ")) {
                    SUB_loop_recNEZ();
                    HostObject.SkipRecord("recNEZ");
                }

                // Zeile is reset to 0 for every article page before BasisDaten is processed.
                HostObject.Set("Zeile", @"0");
                HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
                HostObject.WriteLine(HostObject.EvalString("DEVICE Etiketten"));
                HostObject.ProcessResource("BasisDaten");
                HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
                return HostObject.VariablesPop();
            }



            private bool SUB_loop_recNEZ()
            {
                HostObject.VariablesPush();
                // A NEZUSCHLAEGE row whose NEKZ has no NICHTEISENDATEN match (TestEof true) adds
                // nothing.
                HostObject.DefineRecord("recNEF", "NICHTEISENDATEN", 0, 2, HostObject.EvalString("$[recNEZ.NEKZ<2]"));
                if (HostObject.TestEof("recNEF")) return HostObject.VariablesPop();
                HostObject.DefineVariable2("TagesPrs", "d,8,6");
                HostObject.DefineVariable2("BasisPrs", "d,8,6");
                HostObject.DefineVariable2("NePrs", "d,8,6");
                HostObject.Set("TagesPrs", @"$[recNEF.TAGESPREIS] / $[recNEF.KGJEPREIS]");
                HostObject.Set("BasisPrs", @"$[recNEZ.BASISPREIS] / $[recNEZ.KGJEBASIS]");
                // Example: GEWICHT 2, GEBINDE 1, TAGESPREIS 800 per KGJEPREIS 100 gives TagesPrs
                // 8; BASISPREIS 150 per KGJEBASIS 100 gives BasisPrs 1.5; NePrs = 2 * 6.5 = 13,
                // and mEkNe100 grows by 1300.
                HostObject.Set("NePrs", @"   ($[recNEZ.GEWICHT] / $[recNEZ.GEBINDE]) * ($[TagesPrs]-$[BasisPrs])");
                HostObject.Set("mEkNe100", @"$[mEkNe100] + (100 * $[NePrs])");
                // Only a row whose NEKZ equals CU sets mCuZahl, and it overwrites rather than
                // adds, so the last such row wins.
                if (HostObject.CompareString("recNEZ.NEKZ", "=", HostObject.EvalString("CU"))) HostObject.Set("mCuZahl", @" $[recNEZ.GEWICHT]");
                return HostObject.VariablesPop();
            }

        }
}
