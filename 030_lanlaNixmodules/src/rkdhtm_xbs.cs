/*
 * Writes an HTML phone list of ADRESSSTAMM records as a bordered table. Execute defines its
 * variables and writes the document and table head. It then positions Dest at KeyVon with
 * FindRecord and steps through the records. SUB_DestLoop filters each record and emits two table
 * rows for it, and the closing tags follow the loop.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rkdhtm_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

        public rkdhtm_xbs()
        {
        }

        public bool Execute()
        {

            HostObject.DefineVariable2("Seite", "N,4,0");
            HostObject.DefineVariable2("Zeile", "N,2,0");
            HostObject.DefineVariable2("Charset", "C,10,0");
            HostObject.DefineVariable2("Heute", "D,10,0");

            HostObject.DefineRecord("Dest", "ADRESSSTAMM", 0, 0, HostObject.EvalString(""));
            HostObject.Set("Charset", "ANSI", true);
            HostObject.Set("Heute", "H", true);
            HostObject.Set("Seite", "1", true);
            HostObject.Set("Zeile", "1", true);
            // Only mKond and the selection variables get IsVar guards; KeyVon and KeyBis are read
            // without being defined here, so they must come from the caller.
            if (!HostObject.IsVar("mKond")) { HostObject.DefineVariable2("mKond", "l,4,0"); };
            if (!HostObject.IsVar("mSel1")) { HostObject.DefineVariable2("mSel1", "u,15,0"); };
            if (!HostObject.IsVar("mSel2")) { HostObject.DefineVariable2("mSel2", "u,15,0"); };
            HostObject.WriteLine(HostObject.EvalString("<HTML><TITLE>Kundentelefonliste</TITLE><BODY>"));
            HostObject.WriteLine(HostObject.EvalString("<TABLE WIDTH=100% BORDER>"));
            HostObject.WriteLine(HostObject.EvalString("<TH bgcolor=#ffff00 ALIGN=left>Nr</TH>"));
            HostObject.WriteLine(HostObject.EvalString("<TH bgcolor=#ffff00 ALIGN=left>Name</TH>"));
            HostObject.WriteLine(HostObject.EvalString("<TH bgcolor=#ffff00 ALIGN=left>Telefon</TH>"));
            // Starting at KeyVon takes the place of a lower-bound test; SUB_DestLoop checks only
            // the upper bound KeyBis.
            HostObject.FindRecord("Dest", HostObject.EvalString("$[KeyVon]"));
            while (!HostObject.TestEof("Dest"))
            {
                SUB_DestLoop();
                HostObject.SkipRecord("Dest");
            };
            HostObject.WriteLine(HostObject.EvalString("</TABLE>"));
            HostObject.WriteLine(HostObject.EvalString("</BODY></HTML>"));
            return true;
        }

        private bool SUB_DestLoop()
        {
            HostObject.VariablesPush();
            // mKond is tested first, so a record past KeyBis whose KONDITION differs from a
            // non-zero mKond is skipped before the BreakRecord below can be reached.
            if (!HostObject.EvalBool("$[mKond] = 0") && HostObject.EvalBool("$[mKond] <> $[Dest.KONDITION]"))
            {
                return HostObject.VariablesPop();
            };
            // The two negated comparisons together mean DESTDEBNR is above KeyBis; only this case
            // calls BreakRecord on Dest, while the other filters just return.
            if (!HostObject.IsEmpty("KeyBis") && !HostObject.CompareString("Dest.DESTDEBNR", "<", HostObject.EvalString("$[KeyBis]")) && !HostObject.CompareString("Dest.DESTDEBNR", "=", HostObject.EvalString("$[KeyBis]")))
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
            HostObject.DefineVariable2("TmpName", "C,80,0");
            HostObject.DefineVariable2("TmpAddr", "C,80,0");
            // TmpName joins Name1 and Name2; TmpAddr is built in two steps, street and
            // $[Dest.Plz<8] first, then the town appended.
            HostObject.Set("TmpName", "$[Dest.Name1] $[Dest.Name2]", true);
            HostObject.Set("TmpAddr", "$[Dest.Strasse] $[Dest.Plz<8]", true);
            HostObject.Set("TmpAddr", "$[TmpAddr] $[Dest.Ort]", true);

            // Each record yields two rows. The number cell spans both with ROWSPAN=2, the first
            // row holds name and phone, and the second holds address and fax.
            HostObject.WriteLine(HostObject.EvalString("<TR>"));
            HostObject.WriteLine(HostObject.EvalString("<TD ROWSPAN=2 VALIGN=top>$[Dest.DESTDEBNR]</TD>"));
            HostObject.WriteLine(HostObject.EvalString("<TD>$[TmpName]</TD>"));
            HostObject.WriteLine(HostObject.EvalString("<TD>$[Dest.Telefon1]</TD>"));
            HostObject.WriteLine(HostObject.EvalString("</TR>"));
            HostObject.WriteLine(HostObject.EvalString("<TR>"));
            HostObject.WriteLine(HostObject.EvalString("<TD>$[TmpAddr]</TD>"));
            HostObject.WriteLine(HostObject.EvalString("<TD>$[Dest.FaxNummer]</TD>"));
            HostObject.WriteLine(HostObject.EvalString("</TR>"));
            // Counts written records from the starting value 1; nothing in the output uses it.
            HostObject.Set("Zeile", "$[Zeile] + 1", true);

            return HostObject.VariablesPop();
        }
    }

}
