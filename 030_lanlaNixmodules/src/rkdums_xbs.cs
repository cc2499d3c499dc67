/*
 * Builds a customer-sales listing. Execute defines the page and filter variables, chooses how
 * ADRESSSTAMM is read, and writes the job start and the first page header. For each address in the
 * KeyVon..KeyBis range, it scans the address's BELEGVERZEICHNIS records twice. The first pass,
 * over recBVZ1, only sets bUms. The second pass, over recBVZ, prints each document, sums it into
 * mSumAdr and adds that into mSumme. SUB_CheckPage starts a new page before each printed block
 * once Zeile reaches ZlMax. Every SUB_ method brackets its work with VariablesPush and
 * VariablesPop, and every early return also goes through the pop.
 */
using lanlaNix.Interfaces;
namespace lanlaNix.modules
{
    public class rkdums_xbs : IReportModule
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
            HostObject.DefineVariable2("mSumme", "N,12,2");
            HostObject.DefineVariable2("mNextSeite", "s,2,0");
            
            HostObject.DefineRecord("recADR", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("01"));
            // The filter variables are defined only when absent, so a value the host defined
            // before Execute keeps its value.
            if (!HostObject.IsVar("KeyVon"))
            {
                HostObject.DefineVariable2("KeyVon", "u,15,0");
            }
            if (!HostObject.IsVar("KeyBis"))
            {
                HostObject.DefineVariable2("KeyBis", "u,15,0");
            }
            if (!HostObject.IsVar("mSel1"))
            {
                HostObject.DefineVariable2("mSel1", "u,15,0");
            }
            if (!HostObject.IsVar("mSel2"))
            {
                HostObject.DefineVariable2("mSel2", "u,15,0");
            }
            if (!HostObject.IsVar("mKond"))
            {
                HostObject.DefineVariable2("mKond", "l,4,0");
            }
            if (!HostObject.IsVar("FltMon"))
            {
                HostObject.DefineVariable2("FltMon", "s,2,0");
            }
            if (!HostObject.IsVar("FltJahr"))
            {
                HostObject.DefineVariable2("FltJahr", "s,2,0");
            }
            // The paper setup must run first, because Seite, Zeile and ZlMax are read by the page
            // checks and mNextSeite is derived from Seite.
            SUB_subPaperDefs();
            // A keyed read is used only when KeyVon is set and equals KeyBis. Any other case falls
            // back to a full read, and SUB_loopMAIN then skips the records that are out of range.
            if ((!HostObject.IsEmpty("KeyVon") && HostObject.CompareString("KeyVon", "=", HostObject.EvalString("$[KeyBis]"))))
            {
                HostObject.DefineRecord("recMAIN", "ADRESSSTAMM", 0, 15, HostObject.EvalString("$[KeyVon<15]"));
            }
            else
            {
                HostObject.DefineRecord("recMAIN", "ADRESSSTAMM", 2, 0, HostObject.EvalString(""));
            }
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");
            // Each record is advanced with SkipRecord even when SUB_loopMAIN returns early, so a
            // rejected address does not stall the loop.
            while (!HostObject.TestEof("recMAIN"))
            {
                SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            }
            // Setting Zeile to ZlMax before the report footer mirrors SUB_Fuss. This last page is
            // closed without incrementing Seite.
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
        /// Closes the current page and opens the next one. Zeile is reset to 0, so SUB_CheckPage
        /// then also prints a header. For example, Seite 1 becomes 2, and mNextSeite is then
        /// computed from the new value as 3.
        /// </summary>
        private bool SUB_Fuss()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussSeite");
            HostObject.ProcessResource("outPost");
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            HostObject.Set("Seite", "$[Seite]+1", true);
            HostObject.Set("mNextSeite", "$[Seite]+1", true);
            HostObject.Set("Zeile", "0", true);
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// The footer check runs before the header check, so one call on a full page writes footer,
        /// new page and header in that order.
        /// </summary>
        private bool SUB_CheckPage()
        {
            HostObject.VariablesPush();
            if (HostObject.EvalBool("$[Zeile] >= $[ZlMax]"))
            {
                SUB_Fuss();
            }
            if (HostObject.EvalBool("$[Zeile] = 0"))
            {
                SUB_Kopf();
            }
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// This filter pass gives the same answer as SUB_loopBVZ. Document types outside 1..4 are
        /// rejected. A year filter of 0 disables both the year and month filters, and the month is
        /// tested only under a set year. After the first qualifying record sets bUms, BreakRecord
        /// is called on recBVZ1, the record the loop in SUB_loopMAIN tests for its end.
        /// </summary>
        private bool SUB_loopBVZ1()
        {
            HostObject.VariablesPush();
            if ((HostObject.EvalBool("($[recBVZ1.BELEGART]<1)|($[recBVZ1.BELEGART]>4)") == true))
            {
                return HostObject.VariablesPop();
            }
            if (!HostObject.EvalBool("$[FltJahr]=0"))
            {
                if (HostObject.EvalBool("$[FltJahr]<>$[recBVZ1.JAHR]"))
                {
                    return HostObject.VariablesPop();
                }
                if ((!HostObject.EvalBool("$[FltMon]=0") && HostObject.EvalBool("$[FltMon]<>$[recBVZ1.MONAT]")))
                {
                    return HostObject.VariablesPop();
                }
            }
            HostObject.Set("bUms", "1", true);
            HostObject.BreakRecord("recBVZ1");
            return HostObject.VariablesPop();
        }
        
        private bool SUB_loopBVZ()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mNetto", "N,12,2");
            // The currency record is looked up by the document's WAEHRUNG before the filters run,
            // so EUROKURS is ready for the conversion.
            HostObject.DefineRecord("recWAEHR", "WAEHRUNGEN", 1, 6, HostObject.EvalString("$[recBVZ.WAEHRUNG<6]"));
            if ((HostObject.EvalBool("($[recBVZ.BELEGART]<1)|($[recBVZ.BELEGART]>4)") == true))
            {
                return HostObject.VariablesPop();
            }
            if (!HostObject.EvalBool("$[FltJahr]=0"))
            {
                if (HostObject.EvalBool("$[FltJahr]<>$[recBVZ.JAHR]"))
                {
                    return HostObject.VariablesPop();
                }
                if ((!HostObject.EvalBool("$[FltMon]=0") && HostObject.EvalBool("$[FltMon]<>$[recBVZ.MONAT]")))
                {
                    return HostObject.VariablesPop();
                }
            }
            // Document type 2 counts as negative. For example, NETTO 100 at EUROKURS 2 gives
            // mNetto 50 for type 1, but -50 for type 2.
            if ((HostObject.EvalBool("($[recBVZ.BELEGART]) <> (2)") == true))
            {
                HostObject.Set("mNetto", " $[recBVZ.NETTO]/$[recWAEHR.EUROKURS]", true);
            }
            else
            {
                HostObject.Set("mNetto", " (0 - $[recBVZ.NETTO])/$[recWAEHR.EUROKURS]", true);
            }
            // The page check comes before the line is output, so a document line never lands past
            // ZlMax.
            SUB_CheckPage();
            HostObject.ProcessResource("outloopBVZ");
            HostObject.Set("mSumAdr", "$[mSumAdr] + $[mNetto]", true);
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Handles one address. The range, SELECTION1, SELECTION2 and KONDITION filters reject it
        /// early. An empty key or a mKond of 0 disables that particular filter.
        /// </summary>
        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mAdr", "C,254,0");
            HostObject.DefineVariable2("mSumAdr", "N,12,2");
            HostObject.DefineVariable2("bUms", "L,1,0");
            if ((!HostObject.IsEmpty("KeyBis") && HostObject.CompareString("recMAIN.DESTDEBNR", ">", HostObject.EvalString("$[KeyBis]"))))
            {
                return HostObject.VariablesPop();
            }
            if ((!HostObject.IsEmpty("KeyVon") && HostObject.CompareString("recMAIN.DESTDEBNR", "<", HostObject.EvalString("$[KeyVon]"))))
            {
                return HostObject.VariablesPop();
            }
            if ((!HostObject.IsEmpty("mSel1") && !HostObject.CompareString("recMAIN.SELECTION1", "=", HostObject.EvalString("$[mSel1]"))))
            {
                return HostObject.VariablesPop();
            }
            if ((!HostObject.IsEmpty("mSel2") && !HostObject.CompareString("recMAIN.SELECTION2", "=", HostObject.EvalString("$[mSel2]"))))
            {
                return HostObject.VariablesPop();
            }
            if ((!HostObject.EvalBool("$[mKond] = 0") && HostObject.EvalBool("$[mKond] <> $[recMAIN.KONDITION]")))
            {
                return HostObject.VariablesPop();
            }
            // Both records are opened on the same DESTDEBNR key. recBVZ1 is used only to decide
            // whether the address qualifies, and recBVZ is used for printing.
            HostObject.DefineRecord("recBVZ", "BELEGVERZEICHNIS", 5, 15, HostObject.EvalString("$[recMAIN.DESTDEBNR<15]"));
            HostObject.DefineRecord("recBVZ1", "BELEGVERZEICHNIS", 5, 15, HostObject.EvalString("$[recMAIN.DESTDEBNR<15]"));
            if ((!HostObject.TestEof("recBVZ") == true))
            {
                while ((!HostObject.TestEof("recBVZ1") == true))
                {
                    SUB_loopBVZ1();
                    HostObject.SkipRecord("recBVZ1");
                }
                // Only addresses with at least one document passing the type, year and month
                // filters get a header line.
                if ((HostObject.EvalBool("$[bUms]") == true))
                {
                    // The steps assemble a one-line address. With VORNAME set, the result starts
                    // with VORNAME, then NAME1 and NAME2. Street and PLZ each follow a " * "
                    // separator, and ORT comes last.
                    HostObject.Set("mAdr", "$[recMAIN.NAME1]", true);
                    if ((!HostObject.IsEmpty("recMAIN.VORNAME") == true))
                    {
                        HostObject.Set("mAdr", "$[recMAIN.VORNAME] $[mAdr]", true);
                    }
                    HostObject.Set("mAdr", "$[mAdr] $[recMAIN.NAME2] ", true);
                    HostObject.Set("mAdr", "$[mAdr] * $[recMAIN.STRASSE] ", true);
                    HostObject.Set("mAdr", "$[mAdr] * $[recMAIN.PLZ<8] ", true);
                    HostObject.Set("mAdr", "$[mAdr] $[recMAIN.ORT] ", true);
                    SUB_CheckPage();
                    HostObject.ProcessResource("outMAIN");
                    while ((!HostObject.TestEof("recBVZ") == true))
                    {
                        SUB_loopBVZ();
                        HostObject.SkipRecord("recBVZ");
                    }
                    // The sum footer is skipped when the address's documents net to zero, for
                    // example when a type 2 document cancels an equal type 1 document. mSumme then
                    // receives nothing for this address.
                    if ((!HostObject.EvalBool("$[mSumAdr]=0") == true))
                    {
                        SUB_CheckPage();
                        HostObject.ProcessResource("outfussBVZ");
                        HostObject.Set("mSumme", "$[mSumme]+$[mSumAdr]", true);
                    }
                }
            }
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Page geometry is derived from lines per inch. cyZeile is 2.54/8, about 0.318, and ZlMax
        /// is 26.5 divided by that, roughly 83 lines. mNextSeite starts at 2.
        /// </summary>
        private bool SUB_subPaperDefs()
        {
            HostObject.VariablesPush();
            HostObject.Set("mLPI", "8", true);
            HostObject.Set("RepTitel", "Kundenumsatz", true);
            HostObject.Set("Heute", "H", true);
            HostObject.Set("RandX", "      1,80", true);
            HostObject.Set("RandY", "      0,80", true);
            HostObject.Set("SizeX", "      18,0", true);
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
            HostObject.Set("ZlMax", "     26.5/$[cyZeile]", true);
            HostObject.Set("mNextSeite", " $[Seite] + 1", true);
            return HostObject.VariablesPop();
        }
    }
}
