/*
 * Prints a list of TEMPWARTUNGSABRECHNUNG records, limited to customers whose address Selection1
 * equals mSel1 when mSel1 is set. Execute sets the page metrics, opens the job with the report
 * header and calls SUB_loopMAIN for each record. Before each printed row, SUB_CheckPage closes the
 * page when Zeile has reached ZlMax and prints a page header whenever Zeile is 0. Zeile, Seite and
 * ZlMax are host variables shared by all the methods, and the report footer and ENDPAGE close the
 * last page.
 */
namespace lanlaNix.modules
{
    using lanlaNix.Interfaces;
    
    public class rp2741_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }
        
        public bool Execute()
        {
            // variables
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
            // mDatum, mRechnAn and mSel1 are defined only if absent, so values the caller has
            // preset are kept.
            if (!HostObject.IsVar("mDatum"))
                HostObject.DefineVariable2("mDatum", "D,10,0");
            
            if (!HostObject.IsVar("mRechnAn"))
                HostObject.DefineVariable2("mRechnAn", "u,15,0");
            
            if (!HostObject.IsVar("mSel1"))
                HostObject.DefineVariable2("mSel1", "C,15,0");
            
            // init
            this.SUB_subPaperDefs();
            
            HostObject.DefineRecord("recMAIN", "TEMPWARTUNGSABRECHNUNG", 1, 0, HostObject.EvalString(""));
            
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            
            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");
            
            while (!HostObject.TestEof("recMAIN"))
            {
                this.SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            }
            
            // The report footer runs with Zeile at ZlMax, the same way SUB_Fuss handles page
            // footers.
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussBericht");
            
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            
            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }
        
        private bool SUB_Kopf()
        {
            HostObject.VariablesPush();
            
            HostObject.Set("Zeile", "0", true);
            
            HostObject.ProcessResource("KopfSeite");
            HostObject.ProcessResource("KopfDetail");
            
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Closes the current page and opens the next one: footer at Zeile ZlMax, ENDPAGE, Seite up
        /// by one, Zeile back to 0, then STARTPAGE. The reset to 0 is what makes SUB_CheckPage
        /// print the header next.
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
        
        /// <summary>
        /// The page break test runs first, and because the break leaves Zeile at 0, the header test
        /// right after it fires on the new page.
        /// </summary>
        private bool SUB_CheckPage()
        {
            HostObject.VariablesPush();
            
            if (HostObject.EvalBool("$[Zeile] >= $[ZlMax]"))
                this.SUB_Fuss();
            
            if (HostObject.EvalBool("$[Zeile] = 0"))
                this.SUB_Kopf();
            
            return HostObject.VariablesPop();
        }
        
        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();
            
            // recDest is looked up per record from the customer number, so the filter and outMAIN
            // see that record's address.
            HostObject.DefineRecord("recDest", "ADRESSSTAMM", 0, 15, HostObject.EvalString("$[recMAIN.KDNR<15]"));
            
            // A nonempty mSel1 skips records whose Selection1 differs; when mSel1 is empty, every
            // record prints. Skipped records trigger no page check.
            if (!HostObject.IsEmpty("mSel1") && !HostObject.CompareString("recDest.Selection1","=", HostObject.EvalString("$[mSel1]")))
                return HostObject.VariablesPop();
            
            this.SUB_CheckPage();
            
            HostObject.ProcessResource("outMAIN");
            
            return HostObject.VariablesPop();
        }
        
        //////// METHODS //////
        private bool SUB_subPaperDefs()
        {
            HostObject.VariablesPush();
            
            HostObject.Set("mLPI", "8", true);
            
            HostObject.Set("RepTitel", "Vertragsverlängerungen", true);
            
            HostObject.Set("Heute", "H", true);
            HostObject.Set("RandX", "      1,80", true);
            HostObject.Set("RandY", "      0,80", true);
            HostObject.Set("SizeX", "      18,0", true);
            
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            // With mLPI 8, cyZeile is 2.54 / 8 = 0.3175, so ZlMax is 27.5 / 0.3175, about 86.6
            // before it is stored.
            HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
            HostObject.Set("ZlMax", "     27.5/$[cyZeile]", true);
            
            return HostObject.VariablesPop();
        }
    }
}
