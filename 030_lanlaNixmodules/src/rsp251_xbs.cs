/*
 * Builds a multi-page list of the STAMMPOSITIONEN records whose LAGBEST is below MINBEST. For each
 * such record it shows the missing quantity and its value, and it keeps running totals. Execute
 * picks one of four index and key combinations for recMAIN from mOrt and mLkz, prints the report
 * header and walks recMAIN through SUB_loopMAIN. SUB_loopMAIN adds surcharge amounts via
 * SUB_loop_recNE, calls SUB_CheckPage before each outMAIN line, and accumulates WertNetto, WertNe
 * and WertGes before FussBericht runs at the end. SUB_CheckPage, SUB_Fuss and SUB_Kopf share
 * Zeile, ZlMax and Seite to break pages.
 */
namespace lanlaNix.modules {
    using System.Runtime.CompilerServices;
    using lanlaNix.Interfaces;

    public class rsp251_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

        public rsp251_xbs()
        {
        }

        public bool Execute()
        {
            HostObject.DefineVariable2("Zeile", "s,2,0");
            HostObject.DefineVariable2("ZlMax", "s,2,0");
            HostObject.DefineVariable2("Seite", "s,2,0");
            HostObject.DefineVariable2("RandX", "d,8,2");
            HostObject.DefineVariable2("RandY", "d,8,2");
            HostObject.DefineVariable2("SizeX", "d,8,2");
            HostObject.DefineVariable2("Heute", "D,10,0");
            HostObject.DefineVariable2("cyZeile", "d,8,3");
            // WertNe, WertNetto and WertGes are defined once here, outside the record loop, so
            // SUB_loopMAIN adds to them across all records.
            HostObject.DefineVariable2("WertNe", "d,8,2");
            HostObject.DefineVariable2("WertNetto", "d,8,2");
            HostObject.DefineVariable2("WertGes", "d,8,2");

            HostObject.Set("RandX", @"      1,80");
            HostObject.Set("RandY", @"      0,80");
            HostObject.Set("SizeX", @"      18,0");
            HostObject.Set("Seite", @"      1");
            HostObject.Set("Zeile", @"      0");
            HostObject.Set("cyZeile", @"2.54/6");
            HostObject.Set("ZlMax", @"     61");
            HostObject.Set("Heute", @"H");

            // mLkz and mOrt are defined only when absent, keeping values a caller already set as
            // filters.
            if (!HostObject.IsVar("mLkz")) HostObject.DefineVariable2("mLkz", "u,2,0");
            if (!HostObject.IsVar("mOrt")) HostObject.DefineVariable2("mOrt", "u,15,0");
            // When mOrt is set, index 6 is used with key J+mOrt, extended by mLkz when that is
            // set; otherwise index 7 is used with J or J+mLkz. In each case the fourth argument
            // equals the key width, e.g. 1 + 15 + 2 = 18.
            if (!HostObject.IsEmpty("mOrt")) {
                if (HostObject.IsEmpty("mLkz")) {
                    HostObject.DefineRecord("recMAIN", "STAMMPOSITIONEN", 6, 16, HostObject.EvalString("J$[mOrt<15]"));
                } else {
                    HostObject.DefineRecord("recMAIN", "STAMMPOSITIONEN", 6, 18, HostObject.EvalString("J$[mOrt<15]$[mLkz<2]"));
                }
            } else if (HostObject.IsEmpty("mLkz")) {
                HostObject.DefineRecord("recMAIN", "STAMMPOSITIONEN", 7, 1, HostObject.EvalString("J"));
            } else {
                HostObject.DefineRecord("recMAIN", "STAMMPOSITIONEN", 7, 3, HostObject.EvalString("J$[mLkz<2]"));
            }
            HostObject.DefineRecord("recFSAD", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("01"));
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB Preisliste"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            HostObject.Set("Zeile", @"0");
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");

            // Each record goes through SUB_loopMAIN, then SkipRecord advances recMAIN until
            // TestEof reports the end.
            while (!HostObject.TestEof("recMAIN")) {
                SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            }
            // Zeile is set to ZlMax before FussBericht, just as SUB_Fuss does before FussSeite.
            HostObject.Set("Zeile", @"$[ZlMax]");
            HostObject.ProcessResource("FussBericht");
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }



            private bool SUB_loopMAIN()
            {
                HostObject.VariablesPush();
                // A false yield result calls BreakRecord on recMAIN and returns without output.
                if (!HostObject.GetYieldResult(HostObject.EvalString("$[recMAIN.Lkz]/$[recMAIN.Artnr]"))){
                    HostObject.BreakRecord("recMAIN");
                    return HostObject.VariablesPop();
                }
                // Records with LAGBEST at or above MINBEST are skipped, so every record reaching
                // the lines below has a positive FehlMenge.
                if (HostObject.EvalBool("$[recMAIN.LAGBEST] >= $[recMAIN.MINBEST]")) return HostObject.VariablesPop();

                HostObject.DefineRecord("recPE", "PREISEINHEITEN", 0, 2, HostObject.EvalString("$[recMAIN.PE>2]"));
                HostObject.DefineRecord("recME", "MENGENEINHEITEN", 0, 4, HostObject.EvalString("$[recMAIN.EINHEIT>4]"));
                HostObject.DefineVariable2("PrsFak", "d,8,3");
                HostObject.DefineVariable2("EkNe100", "d,8,2");
                HostObject.DefineVariable2("FehlMenge", "d,8,2");
                HostObject.DefineVariable2("BestWert", "d,8,2");
                HostObject.Set("PrsFak", @"$[recPE.FAKTOR]*$[recMAIN.GEBINDE]");
                // A zero PrsFak is replaced by 1 because BestWert and WertNetto divide EKMAT by
                // it.
                if (HostObject.EvalBool("0=$[PrsFak]")) HostObject.Set("PrsFak", @"1");
                HostObject.DefineRecord("recNE", "NEZUSCHLAEGE", 0, 20, HostObject.EvalString("$[recMAIN.LKZ<2]$[recMAIN.ARTNR<18]"));
                // Surcharge rows are summed into EkNe100 only when NEANTEIL evaluates true.
                if (HostObject.EvalBool("$[recMAIN.NEANTEIL]")) {
                    while (!HostObject.TestEof("recNE")) {
                        SUB_loop_recNE();
                        HostObject.SkipRecord("recNE");
                    }
                }
                HostObject.Set("FehlMenge", @" $[recMAIN.MINBEST] - $[recMAIN.LAGBEST] ");
                // Example: MINBEST 50 and LAGBEST 20 give FehlMenge 30; with EKMAT 120, PrsFak 100
                // and EkNe100 250, BestWert = 30 * (1.2 + 2.5) = 111.
                HostObject.Set("BestWert", @"  $[FehlMenge] * (($[recMAIN.EKMAT] / $[PrsFak]) + ($[EkNe100] / 100))");
                // The page check runs before outMAIN, so any page break and new header come before
                // this record's line.
                SUB_CheckPage();
                HostObject.ProcessResource("outMAIN");
                // WertNetto and WertNe collect the two parts of BestWert separately; WertGes is
                // recomputed as their sum after every record.
                HostObject.Set("WertNetto", @" $[WertNetto] + ($[FehlMenge] * ($[recMAIN.EKMAT] / $[PrsFak]))");
                HostObject.Set("WertNe", @"    $[WertNe]    + ($[FehlMenge] * ($[EkNe100] / 100))");
                HostObject.Set("WertGes", @"   $[WertNe] + $[WertNetto]");
                return HostObject.VariablesPop();
            }



            private bool SUB_CheckPage()
            {
                HostObject.VariablesPush();
                // With ZlMax 61, a page is closed once Zeile reaches 60. SUB_Fuss resets Zeile to
                // 0, so the next test prints the header on the new page in the same call. With the
                // two tests swapped, the header would not follow the break here.
                if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-1)")) {
                    SUB_Fuss();
                }
                // This also matches whenever Zeile is still 0 when a record arrives.
                if (HostObject.EvalBool("$[Zeile] = 0")) {
                    SUB_Kopf();
                }
                return HostObject.VariablesPop();
            }



            private bool SUB_Fuss()
            {
                HostObject.VariablesPush();
                HostObject.Set("Zeile", @"$[ZlMax]");
                HostObject.ProcessResource("FussSeite");
                HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
                // Seite is incremented only after FussSeite and ENDPAGE have run for the closing
                // page.
                HostObject.Set("Seite", @"$[Seite]+1");
                HostObject.Set("Zeile", @"0");
                HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
                return HostObject.VariablesPop();
            }



            private bool SUB_Kopf()
            {
                HostObject.VariablesPush();
                HostObject.Set("Zeile", @"0");
                HostObject.ProcessResource("KopfSeite");
                HostObject.ProcessResource("KopfDetail");
                HostObject.ProcessResource("Uebertrag");
                return HostObject.VariablesPop();
            }



            private bool SUB_loop_recNE()
            {
                HostObject.VariablesPush();
                HostObject.DefineRecord("recFSNE", "NICHTEISENDATEN", 0, 2, HostObject.EvalString("$[recNE.NEKZ<2]"));
                if (HostObject.TestEof("recFSNE")) return HostObject.VariablesPop();
                HostObject.DefineVariable2("NePrs", "d,8,6");
                // First the difference of TAGESPREIS/KGJEPREIS and BASISPREIS/KGJEBASIS, then
                // scaled by 100 * GEWICHT / GEBINDE; e.g. 8 - 1.5 = 6.5 with GEWICHT 2 and GEBINDE
                // 1 yields 1300.
                HostObject.Set("NePrs", @"($[recFSNE.TAGESPREIS]/$[recFSNE.KGJEPREIS])-($[recNE.BASISPREIS]/$[recNE.KGJEBASIS])");
                HostObject.Set("NePrs", @"(100 * ($[NePrs] * $[recNE.GEWICHT])) / $[recNE.GEBINDE]");
                // EkNe100 is defined in SUB_loopMAIN, which divides it by 100 again when computing
                // BestWert and WertNe.
                HostObject.Set("EkNe100", @"$[EkNe100]+$[NePrs]");
                return HostObject.VariablesPop();
            }
        }

}
