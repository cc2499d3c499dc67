/*
 * Builds a project report from the PROJEKTAUFTRAEGE table through recMAIN, giving each record one
 * detail block. Execute first gives mVersion2 and mRepTitle defaults when they are missing or
 * empty. It then walks the records and calls SUB_loopMAIN for each one. SUB_loopMAIN opens child
 * records keyed on the current project and works out the cost, net, gross and profit figures.
 * mVersion2 chooses between two resource variants, for both the page header and the detail block.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp0762_xbs : IReportModule, IReportModuleEvents
    {
        public IReportHost HostObject { get; set; }

        public bool Execute()
        {
            // A caller can define mVersion2 beforehand. Its value then picks the layout variant
            // read in OnAfterPageStart and SUB_loopMAIN.
            if (!HostObject.IsVar("mVersion2"))
                HostObject.DefineVariable2("mVersion2", "L,1,0");

            if (!HostObject.IsVar("mRepTitle"))
                HostObject.DefineVariable2("mRepTitle", "c,250,0");

            if (HostObject.IsEmpty("mRepTitle"))
                HostObject.Set("mRepTitle", "Baustellenspiegel", false);

            HostObject.DefineRecord("recMAIN", "PROJEKTAUFTRAEGE", 0, 0, "");
            HostObject.LoadAdditionalResources("/r");
            HostObject.PaperDefinition("PaperDefinition");

            HostObject.DokumentStart();
            HostObject.SeitenKopf();

            // SUB_loopMAIN reads the current recMAIN row, so it must run before SkipRecord moves
            // the cursor on.
            while (!HostObject.TestEof("recMAIN"))
            {
                SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            }

            HostObject.SeitenFuss();
            HostObject.DokumentEnde();
            return true;
        }

        public void OnAfterPageStart()
        {
            // The header variant follows the same mVersion2 test as the detail variant, so headers
            // and rows always match.
            if (HostObject.EvalBool("$[mVersion2]"))
                HostObject.ProcessResource("KopfDetail2");
            else
                HostObject.ProcessResource("KopfDetail");
        }

        public void OnBeforePageClose()
        {
        }

        public void OnAfterExecute(string szOutFileName)
        {
        }

        private bool SUB_loopMAIN()
        {
            // This is paired with the VariablesPop on return, which brackets the variables defined
            // for this record.
            HostObject.VariablesPush();
            HostObject.DefineRecord("recBUCH", "PROJEKTGEBUCHT", 0, 8, HostObject.EvalString("$[recMAIN.PrjNr<8]"));
            // recAUFTR uses the same recMAIN.PrjNr expression as recBUCH, followed by " 7".
            HostObject.DefineRecord("recAUFTR", "BELEGVERZEICHNIS", 0, 10, HostObject.EvalString("$[recMAIN.PrjNr<8] 7"));
            HostObject.DefineVariable2("mEkMatS", "N,12,2");
            HostObject.DefineVariable2("mEkSonS", "N,12,2");
            HostObject.DefineVariable2("mEkSonI", "N,12,2");
            HostObject.DefineVariable2("mBrutto", "N,12,2");
            HostObject.DefineVariable2("mNettoI", "N,12,2");
            HostObject.DefineVariable2("mGewinnI", "N,12,2");
            HostObject.DefineVariable2("mGewinnS", "N,12,2");
            HostObject.DefineVariable2("mEkS", "N,12,2");
            HostObject.DefineVariable2("mEkI", "N,12,2");
            // The order of these assignments matters. mEkMatS and mEkSonS feed mEkS, mEkSonI feeds
            // mEkI, and mNettoI feeds mBrutto and mGewinnI.
            HostObject.Set("mEkMatS", "$[recMAIN.EkMat]   - $[recMAIN.EkFremd]", true);
            HostObject.Set("mEkSonS", "$[recMAIN.EkFremd] + $[recMAIN.EkGemein]", true);
            HostObject.Set("mEkSonI", "$[recBUCH.EkFremd] + $[recBUCH.EkSonst]", true);
            HostObject.Set("mNettoI", "$[recBUCH.VkLohn] + $[recBUCH.VkMat] + $[recBUCH.VkSonst]", true);
            HostObject.Set("mBrutto", "$[mNettoI] + $[recBUCH.VkUst]", true);
            HostObject.Set("mEkS", "$[recMAIN.EkLohn] + $[mEkMatS]       + $[mEkSonS]", true);
            HostObject.Set("mEkI", "$[recBUCH.EkLohn] + $[recBUCH.EkMat] + $[mEkSonI]", true);
            // Example: Netto 1000, EkLohn 300, EkMat 200, EkFremd 50, EkGemein 20. This gives
            // mEkMatS 150, mEkSonS 70, mEkS 520 and mGewinnS 480.
            HostObject.Set("mGewinnS", "$[recMAIN.Netto] - $[mEkS]", true);
            HostObject.Set("mGewinnI", "$[mNettoI] - $[mEkI]", true);
            // Asks for three lines of room before the detail block is written.
            HostObject.CheckPageSpace(3);

            if (HostObject.EvalBool("$[mVersion2]"))
                HostObject.ProcessResource("Detail2");
            else
                HostObject.ProcessResource("Detail");

            return HostObject.VariablesPop();
        }
    }
}
