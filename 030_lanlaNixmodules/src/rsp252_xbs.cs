/*
 * Lists STAMMPOSITIONEN records over several pages, optionally limited to keys between VonArtNr
 * and BisArtNr, and sums LAGERWERT of the listed records into WertGes. Execute selects recMAIN
 * from mOrt and mLkz in the same four ways as rsp251_xbs, prints the report header and runs
 * SUB_loopMAIN for each record. SUB_loopMAIN filters by range, opens the price and quantity unit
 * records, calls SUB_CheckPage before writing outMAIN and adds to the total. SUB_CheckPage uses
 * SUB_Fuss and SUB_Kopf to close a full page and open the next with its headers, sharing Zeile,
 * ZlMax and Seite.
 */
namespace lanlaNix.modules {
    using lanlaNix.Interfaces;

    public class rsp252_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

        public rsp252_xbs()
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
            // WertGes has width 12 and is defined outside the loop so it sums all listed records.
            HostObject.DefineVariable2("WertGes", "d,12,2");
            
            HostObject.Set("RandX", @"      1,80");
            HostObject.Set("RandY", @"      0,80");
            HostObject.Set("SizeX", @"      18,0");
            HostObject.Set("Seite", @"      1");
            HostObject.Set("Zeile", @"      0");
            HostObject.Set("cyZeile", @"2.54/6");
            HostObject.Set("ZlMax", @"     61");
            HostObject.Set("Heute", @"H");

            // These four are defined only when absent, so filters a caller set are kept; an empty
            // mOrt or mLkz drops that part of the key, and an empty VonArtNr or BisArtNr removes
            // that bound.
            if (!HostObject.IsVar("mLkz")) HostObject.DefineVariable2("mLkz", "u,2,0");
            if (!HostObject.IsVar("mOrt")) HostObject.DefineVariable2("mOrt", "u,15,0");
            if (!HostObject.IsVar("VonArtNr")) HostObject.DefineVariable2("VonArtNr", "u,20,0");
            if (!HostObject.IsVar("BisArtNr")) HostObject.DefineVariable2("BisArtNr", "u,20,0");
            // The fourth argument matches the key width in each case: J alone is 1, J+mOrt 16,
            // J+mOrt+mLkz 18, J+mLkz 3.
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

            // SUB_loopMAIN calls BreakRecord only for a false yield result, not for the range
            // tests, so range filtering never ends the loop early.
            while (!HostObject.TestEof("recMAIN")) {
                SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            }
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
                // A record is skipped when VonArtNr compares greater than its LKZ+ARTNR key; e.g.
                // VonArtNr 01200 skips key 01100 and keeps 01200.
                if (!HostObject.IsEmpty("VonArtNr") 
                 && HostObject.CompareString("VonArtNr", ">", HostObject.EvalString("$[recMAIN.LKZ<2]$[recMAIN.ARTNR]" ))) {
                    return HostObject.VariablesPop();
                }
                // Records above a set BisArtNr are skipped too rather than ending the scan, so
                // later records are still tested.
                if (!HostObject.IsEmpty("BisArtNr")
                 && HostObject.CompareString("BisArtNr", "<", HostObject.EvalString("$[recMAIN.LKZ<2]$[recMAIN.ARTNR]" ))) {
                    return HostObject.VariablesPop();
                }

                HostObject.DefineRecord("recPE", "PREISEINHEITEN", 0, 2, HostObject.EvalString("$[recMAIN.PE>2]"));
                HostObject.DefineRecord("recME", "MENGENEINHEITEN", 0, 4, HostObject.EvalString("$[recMAIN.EINHEIT>4]"));
                HostObject.DefineVariable2("PrsFak", "d,8,3");

                HostObject.Set("PrsFak", @"$[recPE.FAKTOR]*$[recMAIN.GEBINDE]");
                // A zero product of FAKTOR and GEBINDE is replaced by 1, keeping PrsFak nonzero.
                if (HostObject.EvalBool("0=$[PrsFak]")) HostObject.Set("PrsFak", @"1");
                // The page check precedes outMAIN, so any break and headers come before this
                // record's line.
                SUB_CheckPage();
                HostObject.ProcessResource("outMAIN");
                // Only records that passed the yield test and both range tests reach this sum.
                HostObject.Set("WertGes", @"   $[WertGes] + $[recMAIN.LAGERWERT]");
                return HostObject.VariablesPop();
            }



            private bool SUB_CheckPage()
            {
                HostObject.VariablesPush();
                // With ZlMax 61, Zeile 60 triggers SUB_Fuss, and its reset of Zeile to 0 makes the
                // next test print the header on the new page in the same call.
                if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-1)")) {
                    SUB_Fuss();
                }
                if (HostObject.EvalBool("$[Zeile] = 0")) {
                    SUB_Kopf();
                }
                return HostObject.VariablesPop();
            }



            private bool SUB_Fuss()
            {
                HostObject.VariablesPush();
                // FussSeite runs with Zeile at ZlMax; Seite is incremented only after ENDPAGE,
                // then Zeile returns to 0 for the new page.
                HostObject.Set("Zeile", @"$[ZlMax]");
                HostObject.ProcessResource("FussSeite");
                HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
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
        }

}
