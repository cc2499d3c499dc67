/*
 * Prints the LIEFERANTENWARENGRUPPEN records selected by a key built from R and mLkz as a paged
 * list titled Rabattgruppen, sent to the host as a job with saPS2PDF options. Execute defines
 * variables and lookup records, lets SUB_subPaperDefs set the geometry, and then loops over
 * recMAIN. Before each row, SUB_CheckPage may end the page through SUB_Fuss and print fresh
 * headers through SUB_Kopf, driven by the shared Zeile and ZlMax.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp0225_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

		public rp0225_xbs()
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
            HostObject.DefineRecord("recMLOHN", "OPTIONEN", 0, 5, HostObject.EvalString(" 7006"));
            HostObject.DefineRecord("recUST1", "OPTIONEN", 0, 5, HostObject.EvalString(" 7003"));
            // mLkz is declared only when it is missing, so a value already set by the caller
            // survives. That value then shapes the recMAIN and recDEST keys and the title.
            if (!(HostObject.IsVar("mLkz"))) {
                HostObject.DefineVariable2("mLkz", "u,2,0");
            }
            HostObject.DefineRecord("recMAIN", "LIEFERANTENWARENGRUPPEN", 0, 3, HostObject.EvalString("R$[mLkz<2]"));
            HostObject.DefineRecord("recDEST", "ADRESSSTAMM", 5, 4, HostObject.EvalString(" 3$[mLkz<2]"));
            HostObject.DefineRecord("recPDF", "OPTIONEN", 0, 5, HostObject.EvalString("20003"));
            // This must run before STARTJOB, because the job line reads RepTitel, which is
            // assigned in SUB_subPaperDefs.
            this.SUB_subPaperDefs();
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB @saPS2PDF-c$[recPDF.OptDataC]@ @saPS2PDF-d$[RepTitel]@ @saPS2PDF-a$[recDEST.DESTDEBNR]@ @saPS2PDF-p.@"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");
            // If recMAIN is empty from the start, the loop body never runs, and only the report
            // header and footer appear.
            while (!HostObject.TestEof("recMAIN")) {
                this.SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            }
            // Moving Zeile to ZlMax places the closing footer on the last row. The final page ends
            // here instead of through SUB_Fuss, which would start another page.
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussBericht");
            HostObject.ProcessResource("outPost");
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
        /// Ends the page at the bottom row, increments Seite and starts the next page with Zeile at
        /// 0, which SUB_CheckPage treats as the signal to print headers.
        /// </summary>
        private bool SUB_Fuss()
		{
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussSeite");
            HostObject.ProcessResource("outPost");
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            HostObject.Set("Seite", "$[Seite]+1", true);
            HostObject.Set("Zeile", "0", true);
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            return HostObject.VariablesPop();
        }

        private bool SUB_CheckPage()
		{
            HostObject.VariablesPush();
            // The footer check comes first because it sets Zeile back to 0, which lets the second
            // check print headers during the same call.
            if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-0)")) {
                this.SUB_Fuss();
            }
            if (HostObject.EvalBool("$[Zeile] = 0")) {
                this.SUB_Kopf();
            }
            return HostObject.VariablesPop();
        }

        private bool SUB_loopMAIN()
		{
            HostObject.VariablesPush();
            this.SUB_CheckPage();
            HostObject.ProcessResource("outMAIN");
            return HostObject.VariablesPop();
        }

        private bool SUB_subPaperDefs()
		{
            HostObject.VariablesPush();
            HostObject.Set("mLPI", "8", true);
            HostObject.Set("RepTitel", "$[mLkz] Rabattgruppen", true);
            HostObject.Set("Heute", "H", true);
            HostObject.Set("RandX", "      1,80", true);
            HostObject.Set("RandY", "      0,80", true);
            HostObject.Set("SizeX", "      17,5", true);
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            // With mLPI at 8, cyZeile is 2.54/8 = 0.3175, and ZlMax is 27.4/0.3175, about 86.3, so
            // roughly 86 rows fit on a page. The order mLPI, then cyZeile, then ZlMax is required.
            HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
            HostObject.Set("ZlMax", "     27.4/$[cyZeile]", true);
            return HostObject.VariablesPop();
        }

    }
}
