/*
 * Writes a report of every KALKULATIONSGRUPPEN record as a stream of text commands through
 * HostObject. Execute declares the layout variables and lets subPaperDefs fill them. It then emits
 * the job and first-page headers, walks recMAIN until TestEof and hands each record to loopMAIN.
 * loopMAIN calls CheckPage before the outMAIN resource. CheckPage compares Zeile with ZlMax to
 * decide when Fuss closes a page and opens the next, and when Kopf prints the page header. Each
 * helper is wrapped in VariablesPush and returns VariablesPop, while Zeile and Seite are shared by
 * all of them.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules {
    public class rp0310_xbs : IReportModule {

        // ReportModule Interface implementation
        public IReportHost HostObject {get;set;}

        public rp0310_xbs() {
        }

        /// <summary>
        /// MAIN
        /// </summary>
        public bool Execute() {
            HostObject.DefineVariable2("RepTitel" , "C,50,0");
            HostObject.DefineVariable2("Zeile"    , "s,2,0");
            HostObject.DefineVariable2("ZlMax"    , "s,2,0");
            HostObject.DefineVariable2("Seite"    , "s,2,0");
            HostObject.DefineVariable2("RandX"    , "d,8,2");
            HostObject.DefineVariable2("RandY"    , "d,8,2");
            HostObject.DefineVariable2("SizeX"    , "d,8,2");
            HostObject.DefineVariable2("Heute"    , "D,10,0");
            HostObject.DefineVariable2("cyZeile"  , "d,8,3");
            HostObject.DefineVariable2("mLPI"     , "s,2,0");

            HostObject.DefineRecord("recADR" , "EIGENE_ANSCHRIFTEN" , 0 , 2 , HostObject.EvalString("01"));
            SUB_subPaperDefs();

            HostObject.DefineRecord("recMAIN" , "KALKULATIONSGRUPPEN" , 0 , 0 , HostObject.EvalString(""));
            // Emitted only after subPaperDefs, so RandX, RandY, SizeX, cyZeile and ZlMax already
            // hold their values when output starts.
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));

            SUB_subJobHeader();
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));

            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            SUB_subPageOffset();

            HostObject.Set("Zeile" , "0" , true);
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");
            // An empty table skips the loop, and the report still gets its headers, its footer and
            // a single page.
            while (HostObject.TestEof("recMAIN") == false) {
                SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            }

            // Zeile is forced to ZlMax so the report footer lands at the page bottom. The last
            // page is then closed here rather than through Fuss, so Seite is not increased.
            HostObject.Set("Zeile" , "$[ZlMax]" , true);
            HostObject.ProcessResource("FussBericht");

            HostObject.ProcessResource("outPost");
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));

            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }

        #region subroutines
        #endregion subroutines
        #region functions
        /// <summary>
        /// Function Kopf
        /// </summary>
        private bool SUB_Kopf() {
            HostObject.VariablesPush();
            HostObject.Set("Zeile" , "0" , true);
            HostObject.ProcessResource("KopfSeite");
            HostObject.ProcessResource("KopfDetail");
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function Fuss
        /// </summary>
        private bool SUB_Fuss() {
            HostObject.VariablesPush();
            HostObject.Set("Zeile" , "$[ZlMax]" , true);
            // The page is finished before Seite is increased, so FussSeite still prints the old
            // page number and the next header prints the new one.
            HostObject.ProcessResource("FussSeite");
            HostObject.ProcessResource("outPost");
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));

            HostObject.Set("Seite" , "$[Seite]+1" , true);
            HostObject.Set("Zeile" , "0" , true);
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            SUB_subPageOffset();
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function CheckPage
        /// </summary>
        private bool SUB_CheckPage() {
            HostObject.VariablesPush();
            // Both tests run in order. After Fuss has reset Zeile to 0, the second test is true as
            // well, so a page break is always followed by Kopf. With ZlMax 86, a record arriving
            // at Zeile 86 gets a footer, a new page and a header before outMAIN.
            if (HostObject.EvalBool("$[Zeile] >= $[ZlMax]") == true) { // IF
                SUB_Fuss();
            } // IF 
            if (HostObject.EvalBool("$[Zeile] = 0") == true) { // IF
                SUB_Kopf();
            } // IF 
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function loopMAIN
        /// </summary>
        private bool SUB_loopMAIN() {
            HostObject.VariablesPush();
            SUB_CheckPage();
            HostObject.ProcessResource("outMAIN");
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function subPaperDefs
        /// </summary>
        private bool SUB_subPaperDefs() {
            HostObject.VariablesPush();
            // cyZeile is 2.54 divided by mLPI, 2.54/8 = 0.3175. ZlMax is 27.4/0.3175, about 86.3,
            // which ZlMax, declared with zero decimals, keeps as about 86 lines.
            HostObject.Set("mLPI" , "8" , true);
            HostObject.Set("RepTitel" , "Kalkulationsgruppen" , true);
            HostObject.Set("Heute" , "H" , true);
            HostObject.Set("RandX" , "      1,80" , true);
            HostObject.Set("RandY" , "      0,80" , true);
            HostObject.Set("SizeX" , "      17,5" , true);
            HostObject.Set("Seite" , "      1" , true);
            HostObject.Set("Zeile" , "      0" , true);
            HostObject.Set("cyZeile" , "    2.54/$[mLPI]" , true);
            HostObject.Set("ZlMax" , "     27.4/$[cyZeile]" , true);
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function subJobHeader
        /// </summary>
        private bool SUB_subJobHeader() {
            HostObject.VariablesPush();
            HostObject.DefineRecord("recPDF" , "OPTIONEN" , 0 , 5 , HostObject.EvalString("20003"));

            HostObject.DefineVariable2("mJobHead" , "C,250,0");
            // mPRJNR and mDESTDEBNR are declared only when missing, so values a caller has already
            // set survive into the header.
            if (HostObject.IsVar("mPRJNR") == false) {
                HostObject.DefineVariable2("mPRJNR" , "u,8,0");
            }
            if (HostObject.IsVar("mDESTDEBNR") == false) {
                HostObject.DefineVariable2("mDESTDEBNR" , "u,15,0");
            }
            HostObject.Set("mJobHead" , "$[RepTitel]" , true);
            // A non-empty OptDataC in the OPTIONEN record switches the header from the plain title
            // to the tagged string. When both mPRJNR and mDESTDEBNR are empty, both become
            // LOSTDOCS. If only one is empty, neither is changed.
            if (HostObject.IsEmpty("recPDF.OptDataC") == false) {
                if (HostObject.IsEmpty("mPRJNR") == true && HostObject.IsEmpty("mDESTDEBNR") == true) {
                    HostObject.Set("mPRJNR" , "LOSTDOCS" , true);
                    HostObject.Set("mDESTDEBNR" , "LOSTDOCS" , true);
                }
                HostObject.Set("mJobHead" , "@saPS2PDF-d$[RepTitel]@ @saPS2PDF-c$[recPDF.OptDataC]@ @saPS2PDF-p$[mPRJNR]@ @saPS2PDF-a$[mDESTDEBNR]@" , true);
            }
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mJobHead]"));

            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function subPageOffset
        /// </summary>
        private bool SUB_subPageOffset() {
            HostObject.VariablesPush();
            // Called right after each STARTPAGE: from Execute for the first page and from Fuss for
            // every later one.
            HostObject.WriteLine(HostObject.EvalString("DEVICE A4Hoch"));
            HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));
            HostObject.WriteLine(HostObject.EvalString("XOFFSET 0,00"));
            HostObject.WriteLine(HostObject.EvalString("YOFFSET 0,00"));
            return HostObject.VariablesPop();
        }
        #endregion functions

    }
}
