/*
 * Prints ADRESSSTAMM records selected by key "10", one outMAIN per record, with simple paging.
 * Execute sets the layout values through SUB_subPaperDefs and opens the job. It starts the first
 * page with KopfBericht and KopfDetail, then calls SUB_loopMAIN for each record. SUB_CheckPage
 * compares the shared Zeile with ZlMax: it ends a page through SUB_Fuss and adds the next page's
 * header through SUB_Kopf. Execute closes the last page itself with FussBericht, outPost and
 * ENDPAGE.
 */
using lanlaNix.Interfaces;


namespace lanlaNix.modules

{
    public class rp0270_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

        public rp0270_xbs()
        {
        }

        public bool Execute ()
        {
            HostObject.DefineVariable2 ( "RepTitel", "C,50,0" );
            HostObject.DefineVariable2 ( "Zeile", "s,2,0" );
            HostObject.DefineVariable2 ( "ZlMax", "s,2,0" );
            HostObject.DefineVariable2 ( "Seite", "s,2,0" );
            HostObject.DefineVariable2 ( "RandX", "d,8,2" );
            HostObject.DefineVariable2 ( "RandY", "d,8,2" );
            HostObject.DefineVariable2 ( "SizeX", "d,8,2" );
            HostObject.DefineVariable2 ( "Heute", "D,10,0" );
            HostObject.DefineVariable2 ( "cyZeile", "d,8,3" );
            HostObject.DefineVariable2 ( "mLPI", "s,2,0" );
            HostObject.DefineRecord ( "recADR", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString ( "01" ) );
            // SUB_subPaperDefs only sets values, so the variables above have to be defined first.
            SUB_subPaperDefs ();
            HostObject.DefineRecord ( "recMAIN", "ADRESSSTAMM", 6, 2, HostObject.EvalString ( "10" ) );
            HostObject.WriteLine ( HostObject.EvalString ( "INITPAGESIZE" ) );
            HostObject.WriteLine ( HostObject.EvalString ( "STARTJOB $[RepTitel]" ) );
            HostObject.WriteLine ( HostObject.EvalString ( "TRANSPARENT" ) );
            HostObject.WriteLine ( HostObject.EvalString ( "STARTPAGE" ) );
            HostObject.Set ( "Zeile", "0", true );
            HostObject.ProcessResource ( "KopfBericht" );
            HostObject.ProcessResource ( "KopfDetail" );
            while ( !HostObject.TestEof ( "recMAIN" ) ) {
                SUB_loopMAIN ();
                HostObject.SkipRecord ( "recMAIN" );
            }
            // The last page gets FussBericht rather than the FussSeite written by SUB_Fuss, and no
            // new STARTPAGE follows it.
            HostObject.Set ( "Zeile", "$[ZlMax]", true );
            HostObject.ProcessResource ( "FussBericht" );
            HostObject.ProcessResource ( "outPost" );
            HostObject.WriteLine ( HostObject.EvalString ( "ENDPAGE" ) );
            HostObject.WriteLine ( HostObject.EvalString ( "ENDJOB" ) );
            return true;
        }

        bool SUB_Kopf ()
        {
            HostObject.VariablesPush ();
            HostObject.Set ( "Zeile", "0", true );
            HostObject.ProcessResource ( "KopfSeite" );
            HostObject.ProcessResource ( "KopfDetail" );
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// Besides ending the page, this writes STARTPAGE for the next one, so SUB_Kopf only resets
        /// Zeile and prints KopfSeite and KopfDetail.
        /// </summary>
        bool SUB_Fuss ()
        {
            HostObject.VariablesPush ();
            HostObject.Set ( "Zeile", "$[ZlMax]", true );
            HostObject.ProcessResource ( "FussSeite" );
            HostObject.ProcessResource ( "outPost" );
            HostObject.WriteLine ( HostObject.EvalString ( "ENDPAGE" ) );
            HostObject.Set ( "Seite", "$[Seite]+1", true );
            HostObject.Set ( "Zeile", "0", true );
            HostObject.WriteLine ( HostObject.EvalString ( "STARTPAGE" ) );
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// The break comes when Zeile reaches ZlMax, with no one-line margin. SUB_Fuss leaves Zeile
        /// at 0, so the second test then puts the header on the new page.
        /// </summary>
        bool SUB_CheckPage ()
        {
            HostObject.VariablesPush ();
            if ( HostObject.EvalBool ( "$[Zeile] >= $[ZlMax]" ) ) {
                SUB_Fuss ();
            }
            if ( HostObject.EvalBool ( "$[Zeile] = 0" ) ) {
                SUB_Kopf ();
            }
            return HostObject.VariablesPop ();
        }

        bool SUB_loopMAIN ()
        {
            HostObject.VariablesPush ();
            SUB_CheckPage ();
            HostObject.ProcessResource ( "outMAIN" );
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// Order matters because each expression uses values set before it. cyZeile = 2.54/8 =
        /// 0.3175, and ZlMax = 27.4/0.3175, about 86.3, stored in an s,2,0 variable.
        /// </summary>
        bool SUB_subPaperDefs ()
        {
            HostObject.VariablesPush ();
            HostObject.Set ( "mLPI", "8", true );
            HostObject.Set ( "RepTitel", "Maschinen und Werkzeuge", true );
            HostObject.Set ( "Heute", "H", true );
            HostObject.Set ( "RandX", "      1,80", true );
            HostObject.Set ( "RandY", "      0,80", true );
            HostObject.Set ( "SizeX", "      18,0", true );
            HostObject.Set ( "Seite", "      1", true );
            HostObject.Set ( "Zeile", "      0", true );
            HostObject.Set ( "cyZeile", "    2.54/$[mLPI]", true );
            HostObject.Set ( "ZlMax", "     27.4/$[cyZeile]", true );
            return HostObject.VariablesPop ();
        }
    }
}
