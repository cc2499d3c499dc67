/*
 * Exports ADRESSSTAMM records as semicolon-separated lines numbered from 1, after one header line.
 * Reading starts at KeyVon via FindRecord, and SUB_DestLoop applies the mKond, KeyBis and
 * selection filters before writing each line.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rkdser_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

        public rkdser_xbs()
        {
        }

        int Zeile;
        public bool Execute()
        {

            HostObject.DefineVariable2("Charset", "C,10,0");

            HostObject.DefineRecord("Dest", "ADRESSSTAMM", 0, 0, HostObject.EvalString(""));
            HostObject.Set("Charset", "ANSI", true);
            if (!HostObject.IsVar("mKond")) { HostObject.DefineVariable2("mKond", "l,4,0"); };
            if (!HostObject.IsVar("mSel1")) { HostObject.DefineVariable2("mSel1", "u,15,0"); };
            if (!HostObject.IsVar("mSel2")) { HostObject.DefineVariable2("mSel2", "u,15,0"); };
            SUB_subKopfZeile();

            HostObject.FindRecord("Dest", HostObject.EvalString("$[KeyVon]"));
            while (!HostObject.TestEof("Dest"))
            {
                SUB_DestLoop();
                HostObject.SkipRecord("Dest");
            };
            return true;
        }

        private bool SUB_DestLoop()
        {
            HostObject.VariablesPush();
            if (!HostObject.EvalBool("$[mKond] = 0") && HostObject.EvalBool("$[mKond] <> $[Dest.KONDITION]"))
            {
                return HostObject.VariablesPop();
            };
            // Reached only after the mKond check; a DESTDEBNR above KeyBis calls BreakRecord on
            // Dest instead of the plain return used by the other filters.
            if (!HostObject.IsEmpty("KeyBis") && HostObject.CompareString("Dest.DESTDEBNR", ">", HostObject.EvalString("$[KeyBis]")))
            {
                HostObject.BreakRecord("Dest");
                return HostObject.VariablesPop();
            };
            if (!HostObject.IsEmpty("mSel1") && !HostObject.CompareString("Dest.SELECTION1", "=", HostObject.EvalString("$[mSel1]")))
            {
                return HostObject.VariablesPop();
            };
            if (!HostObject.IsEmpty("mSel2") && !HostObject.CompareString("Dest.SELECTION2", "=", HostObject.EvalString("$[mSel2]")))
            {
                return HostObject.VariablesPop();
            };
            SUB_subDestZeile();
            return HostObject.VariablesPop();
        }

        private bool SUB_subKopfZeile()
        {
            HostObject.VariablesPush();
            // The 15 column names match the 15 values written per record: the counter plus 14 Dest
            // fields, with every line ending in a semicolon.
            HostObject.WriteLine(HostObject.EvalString("Zeile;Nr;Anrede;Vorname;Name1;Name2;Branche;Strasse;Plz;Ort;Selection1;Selection2;ZuHaenden;BrAnrede;FaxNummer;"));
            return HostObject.VariablesPop();
        }

        private bool SUB_subDestZeile()
        {
            HostObject.VariablesPush();
            HostObject.WriteLine((++Zeile).ToString() + ";" + HostObject.EvalString("$[Dest.DESTDEBNR];$[Dest.ANREDE];$[Dest.VORNAME];$[Dest.Name1];$[Dest.Name2];$[Dest.Branche];$[Dest.Strasse];$[Dest.Plz<8];$[Dest.Ort];$[Dest.Selection1];$[Dest.Selection2];$[Dest.zuHaenden];$[Dest.BrAnrede];$[Dest.FaxNummer];"));
            return HostObject.VariablesPop();
        }
    }

}
