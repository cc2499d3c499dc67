/*
 * Writes a semicolon-separated export of ADRESSSTAMM records whose FIBUKONTO lies from 10000 to
 * 59999. A header line comes first, then one line per record, with no paging or other filters.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rkddat_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

        public rkddat_xbs()
        {
        }

        public bool Execute()
        {

            HostObject.DefineRecord("Dest", "ADRESSSTAMM", 0, 0, HostObject.EvalString(""));
            SUB_subKopfZeile();

            while (!HostObject.TestEof("Dest"))
            {
                SUB_DestLoop();
                HostObject.SkipRecord("Dest");
            };

            return true;
        }

        private bool SUB_DestLoop()
        {
            // Bounds are compared as 15-character strings; both ends are inclusive, since only
            // strictly smaller or larger accounts return early.
            if (HostObject.CompareString("Dest.FIBUKONTO", "<", HostObject.EvalString("10000          "))){ return true; };
            if (HostObject.CompareString("Dest.FIBUKONTO", ">", HostObject.EvalString("59999          "))){ return true; };
            SUB_subDestZeile();
            return true;
        }

        private bool SUB_subKopfZeile()
        {
            HostObject.WriteLine("Konto;Name1;Name2;;UStId;Strasse;;Plz;Ort;;;;;Telefon1;Fax;;;;;;;;;;;;;;;;;");
            return true;
        }

        private bool SUB_subDestZeile()
        {
            // The empty fields mirror the header's blank columns, so each value stays under its
            // heading; for example, Plz is column 8 and Telefon1 column 14 in both lines.
            HostObject.WriteLine(HostObject.EvalString("$[Dest.FIBUKONTO];$[Dest.NAME1];$[Dest.NAME2];;$[Dest.UstId1];$[Dest.STRASSE];;$[Dest.PLZ<5];$[Dest.ORT];;;;;$[Dest.TELEFON1];$[Dest.FaxNummer];;;;;;;;;;;;;;;;;"));
            return true;
        }
    }

}
