/*
 * Prints one page per ADRESSSTAMM record whose Annr lies in the optional KeyVon..KeyBis range,
 * using a fixed keyed read. Execute sets up the page variables, writes the job start and report
 * header, loops over the records and closes the job. SUB_loopMAIN pads the current page with space
 * lines until Zeile reaches ZlMax-3, then prints the legend. The next record's SUB_CheckPage
 * therefore sees a full page and runs footer, new page and header. Every SUB_ method pairs
 * VariablesPush with VariablesPop, including on early returns.
 */
using lanlaNix.Interfaces;
namespace lanlaNix.modules
{
    public class rp0112_xbs : IReportModule
    {
        private IReportHost _hostObject;

        public IReportHost HostObject
        {
            get
            {
                return _hostObject;
            }
            set
            {
                _hostObject = value;
            }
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
            // KeyVon and KeyBis are defined only when absent, so values the host defined before
            // Execute are kept.
            if (!HostObject.IsVar("KeyVon"))
            {
                HostObject.DefineVariable2("KeyVon", "u,4,0");
            }
            if (!HostObject.IsVar("KeyBis"))
            {
                HostObject.DefineVariable2("KeyBis", "u,4,0");
            }
            SUB_subPaperDefs();
            
            HostObject.DefineRecord("recMAIN", "ADRESSSTAMM", 6, 2, HostObject.EvalString(" 4"));
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");
            // SkipRecord runs after every record, including those that SUB_loopMAIN rejects by
            // range.
            while (!HostObject.TestEof("recMAIN"))
            {
                SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            }
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussBericht");
            // The last page gets FussBericht and ENDPAGE directly, without the Seite increment
            // done in SUB_Fuss.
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
        /// Closes the page, increments Seite and resets Zeile to 0. Because of that reset, the
        /// header check in SUB_CheckPage fires straight after.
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
            // The threshold leaves three lines free below ZlMax. For example, with ZlMax near 60,
            // a new page starts once Zeile reaches 57.
            if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-3)"))
            {
                SUB_Fuss();
            }
            if (HostObject.EvalBool("$[Zeile] = 0"))
            {
                SUB_Kopf();
            }
            return HostObject.VariablesPop();
        }
        
        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();
            if ((!HostObject.IsEmpty("KeyBis") && HostObject.CompareString("recMAIN.Annr", ">", HostObject.EvalString("$[KeyBis]"))))
            {
                return HostObject.VariablesPop();
            }
            if ((!HostObject.IsEmpty("KeyVon") && HostObject.CompareString("recMAIN.Annr", "<", HostObject.EvalString("$[KeyVon]"))))
            {
                return HostObject.VariablesPop();
            }
            SUB_CheckPage();
            // The loop stops only when Zeile reaches ZlMax-3, so outSpaceLine must move Zeile
            // forward on each pass. Any record after the first starts on a fresh page, because
            // SUB_CheckPage has just paged.
            while (HostObject.EvalBool("$[Zeile] < ($[ZlMax]-3)"))
            {
                HostObject.ProcessResource("outSpaceLine");
            }
            HostObject.ProcessResource("outLegende");
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Six lines per inch gives a cyZeile of 2.54/6, about 0.423, so ZlMax is 25.7/0.423,
        /// roughly 60 lines.
        /// </summary>
        private bool SUB_subPaperDefs()
        {
            HostObject.VariablesPush();
            HostObject.Set("mLPI", "6", true);
            HostObject.Set("RepTitel", "Leistungsnachweis", true);
            HostObject.Set("Heute", "H", true);
            HostObject.Set("RandX", "      1,80", true);
            HostObject.Set("RandY", "      0,80", true);
            HostObject.Set("SizeX", "      17,5", true);
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
            HostObject.Set("ZlMax", "     25.7/$[cyZeile]", true);
            return HostObject.VariablesPop();
        }
    }
}
