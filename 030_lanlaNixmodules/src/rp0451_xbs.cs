/*
 * Writes a print job that lists the TMPKALKLIST rows selected by FltKey, one block per row chosen
 * by its VKZ code, with each row's ZEIT shown as hours and minutes. Execute sets up the layout,
 * fonts and records, builds the job header and writes the first page head. It then calls
 * SUB_loopMAIN for each recPOS row, and ends with the last footer and ENDJOB. The S, J, P and U
 * handlers first define cZeit, mZeit and mMinuten, then call SUB_subFmtZeit to fill them, then run
 * a page check and print their resource. Paging uses the shared Zeile and ZlMax values: SUB_Fuss
 * ends a page and resets Zeile to 0, and a zero Zeile makes SUB_Kopf print the next head. The page
 * device name is read from mDevice1 for the first page and from mDevice2 for later ones.
 */
using lanlaNix;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp0451_xbs : IReportModule
    {
        /// <summary>
        /// Must be assigned before Execute runs, since every step in this class calls through it.
        /// </summary>
        public IReportHost HostObject { get; set; }

        public rp0451_xbs()
        {

        }
        public bool Execute()
        {

            HostObject.DefineVariable2("Seite", "s,2,0");
            HostObject.DefineVariable2("Zeile", "s,2,0");
            HostObject.DefineVariable2("cyZeile", "d,8,2");
            HostObject.DefineVariable2("ZlMax", "s,2,0");
            HostObject.DefineVariable2("RandX", "d,8,2");
            HostObject.DefineVariable2("RandY", "d,8,2");
            HostObject.DefineVariable2("SizeX", "d,8,2");
            HostObject.DefineVariable2("Heute", "D,10,0");
            HostObject.DefineVariable2("mSumme", "d,8,2");

            //------------------------------------------
            HostObject.Set("ZlMax", "     86 - 2", true);
            // The host evaluates these expressions: ZlMax becomes 84, and the margins and width
            // differ from the landscape variant of this report.
            HostObject.Set("cyZeile", " 2,54/8", true);
            HostObject.Set("RandX", "      1,80", true);
            HostObject.Set("RandY", "      0,80", true);
            HostObject.Set("SizeX", "      17,50", true);
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            HostObject.Set("Heute", "H", true);
            // Fonts --------------------------------
            HostObject.DefineVariable2("LfdNrRoot", "u,6,0");
            HostObject.DefineVariable2("HDR08N", "C,30,0");
            HostObject.Set("HDR08N", "Times New Roman,8,N", true);
            HostObject.DefineVariable2("HDR08F", "C,30,0");
            HostObject.Set("HDR08F", "Times New Roman,8,F", true);
            HostObject.DefineVariable2("DET08N", "C,30,0");
            HostObject.Set("DET08N", "Arial,8,N", true);
            HostObject.DefineVariable2("DET08F", "C,30,0");
            HostObject.Set("DET08F", "Arial,8,F", true);
            // -----------------------------------------
            if (!HostObject.IsVar("mFaktor"))
            {
                HostObject.DefineVariable2("mFaktor", "N,10,2");
                HostObject.Set("mFaktor", "1", true);
            }
            // The first three records share the first 18 characters of FltKey as key; recADR uses
            // 19, the same prefix followed by a literal 0.
            HostObject.DefineRecord("recPOS", "TMPKALKLIST", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recBVZ", "BELEGVERZEICHNIS", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recEXT", "BELEGKOPF_ERWEITERUNG", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recADR", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]0"));
            HostObject.DefineVariable2("mADRNR", "u,2,0");
            HostObject.Set("mADRNR", "$[recBVZ.EIGANSCH]", true);
            // Pads numbers below 10 with a leading 0 so the two-character recEIG key fits, e.g. 7
            // becomes 07.
            if (HostObject.EvalBool("$[mADRNR] < 10"))
            {
                HostObject.Set("mADRNR", "0$[mADRNR>1]", true);
            }
            HostObject.DefineRecord("recEIG", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("$[mADRNR>2]"));
            // -----------------------------------------
            HostObject.DefineRecord("recPDF", "OPTIONEN", 0, 5, HostObject.EvalString("20003"));
            HostObject.DefineVariable2("mJobHead", "C,250,0");
            // The second Set puts the d part in front of the value built here, so these two lines
            // must keep their order.
            HostObject.Set("mJobHead", "@saPS2PDF-c$[recPDF.OptDataC]@ @saPS2PDF-p$[recBVZ.PRJNR]@ @saPS2PDF-a$[recBVZ.KDNR]@", true);
            HostObject.Set("mJobHead", "@saPS2PDF-dZeitvorgabe $[recBVZ.PRJNR]/$[recBVZ.BELEGART]/$[recBVZ.BELEGNR]@ $[mJobHead]", true);
            // -----------------------------------------
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mJobHead]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            // The first page takes its device name from mDevice1, while pages started in SUB_Fuss
            // take it from mDevice2.
            HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice1]"));
            HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));

            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("outTitelZeile");
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");

            // The loop is skipped when recPOS has no rows, leaving only the head and the final
            // footer.
            while (!HostObject.TestEof("recPOS"))
            {
                SUB_loopMAIN();
                HostObject.SkipRecord("recPOS");
            }

            // The final footer is printed with Zeile at ZlMax, whereas SUB_Fuss prints it with
            // ZlMax+1.
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussBericht");
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }
        /// <summary>
        /// Heading row; rows with SATZART 1 produce no output, and otherwise a new page starts six
        /// rows before ZlMax.
        /// </summary>
        private bool SUB_subTypH()
        {
            HostObject.VariablesPush();
            if (HostObject.EvalBool("($[recPOS.SATZART]) = (1)"))
            {
                return HostObject.VariablesPop();
            }
            SUB_CheckPageTitel();
            HostObject.ProcessResource("outsubTypH");

            return HostObject.VariablesPop();
        }
        /// <summary>
        /// The time text is formatted before the page check and printed with outsubTypS; no shaded
        /// band is drawn in this report.
        /// </summary>
        private bool SUB_subTypS()
        {
            HostObject.VariablesPush();

            // These names are defined in the handler so that they exist when SUB_subFmtZeit sets
            // them.
            HostObject.DefineVariable2("cZeit", "C,12,0");
            HostObject.DefineVariable2("mZeit", "N,14,2");
            HostObject.DefineVariable2("mMinuten", "N,14,2");

            SUB_subFmtZeit();

            SUB_subChkPgSumm();
            HostObject.ProcessResource("outsubTypS");

            return HostObject.VariablesPop();
        }
        private bool SUB_subTypJ()
        {
            HostObject.VariablesPush();

            HostObject.DefineVariable2("cZeit", "C,12,0");
            HostObject.DefineVariable2("mZeit", "N,14,2");
            HostObject.DefineVariable2("mMinuten", "N,14,2");

            SUB_subFmtZeit();

            SUB_CheckPage();
            HostObject.ProcessResource("outsubTypJ");

            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Formats the time and pages like SUB_subTypJ, and prints the same outsubTypJ resource.
        /// </summary>
        private bool SUB_subTypP()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("cZeit", "C,12,0");
            HostObject.DefineVariable2("mZeit", "N,14,2");
            HostObject.DefineVariable2("mMinuten", "N,14,2");

            SUB_subFmtZeit();
            SUB_CheckPage();
            HostObject.ProcessResource("outsubTypJ");

            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Turns the row's ZEIT minutes, scaled by mFaktor, into the text "h:mm " in cZeit, with a
        /// minus sign for negative values and parentheses around it when any of NEP, Entfaellt or
        /// Bedarf is set.
        /// </summary>
        private bool SUB_subFmtZeit()
        {
            HostObject.VariablesPush();

            // mMinuten is the row's MINUTEN times AUFWAND times mFaktor, e.g. 10 * 3 * 1 = 30.
            HostObject.Set("mMinuten", "$[recPOS.MINUTEN] * $[recPOS.AUFWAND] * $[mFaktor]", true);
            HostObject.Set("mZeit", "$[recPOS.ZEIT]", true);

            // A zero ZEIT returns here and leaves cZeit as the caller defined it.
            if (HostObject.EvalBool("$[mZeit] = 0"))
            {
                return HostObject.VariablesPop();
            }

            HostObject.DefineVariable2("nTmp1", "N,8,0");
            HostObject.DefineVariable2("nTmp2", "N,8,0");
            HostObject.DefineVariable2("cStd", "C,8,0");
            HostObject.DefineVariable2("cMin", "C,2,0");
            HostObject.DefineVariable2("bNeg", "L,1,0");


            HostObject.Set("bNeg", "0", true);
            // Scaling happens before splitting, e.g. ZEIT 90 with mFaktor 1,5 gives 135.
            HostObject.Set("mZeit", "$[mZeit] * $[mFaktor]", true);

            // Negative times are split as positive values; bNeg restores the sign at the end, e.g.
            // -90 is formatted as "-1:30 ".
            if (!HostObject.EvalBool("$[mZeit] >= 0"))
            {
                HostObject.Set("bNeg", "1", true);
                HostObject.Set("mZeit", "0-$[mZeit]", true);
            }
            // nTmp1 holds whole numbers only; the check lowers it by one whenever the stored
            // quotient times 60 exceeds mZeit, so it ends up as whole hours whichever way the
            // quotient was rounded. Example: 150/60 = 2,5; if stored as 3, then 180 > 150 and
            // nTmp1 becomes 2.
            HostObject.Set("nTmp1", "$[mZeit] / 60", true);
            HostObject.Set("nTmp2", "$[nTmp1] * 60", true);
            if (HostObject.EvalBool("$[nTmp2] > $[mZeit]"))
            {
                HostObject.Set("nTmp1", "$[nTmp1] - 1", true);
            }
            // The remaining minutes are mZeit minus the whole hours, e.g. 150 - 120 = 30.
            HostObject.Set("nTmp2", "$[nTmp1] * 60", true);
            HostObject.Set("nTmp2", "$[mZeit] - $[nTmp2]", true);
            HostObject.Set("cStd", "$[nTmp1]", true);
            HostObject.Set("cMin", "$[nTmp2]", true);
            // Minutes below 10 get a leading zero, e.g. 125 minutes gives "2:05 ".
            if (!HostObject.EvalBool("$[nTmp2] >= 10"))
            {
                HostObject.Set("cMin", "0$[cMin]", true);
            }
            HostObject.Set("cZeit", "$[cStd]:$[cMin] ", true);
            if (HostObject.EvalBool("$[bNeg]"))
            {
                HostObject.Set("cZeit", "-$[cZeit]", true);
            }
            // The three flags are added, so a nonzero sum from any one of them puts the text in
            // brackets, e.g. "(2:05 )".
            if (HostObject.EvalBool("$[recPOS.NEP] + $[recPOS.Entfaellt] + $[recPOS.Bedarf]"))
            {
                HostObject.Set("cZeit", "($[cZeit])", true);
            }
            return HostObject.VariablesPop();
        }

        private bool SUB_subTypU()
        {
            HostObject.VariablesPush();

            HostObject.DefineVariable2("cZeit", "C,12,0");
            HostObject.DefineVariable2("mZeit", "N,14,2");
            HostObject.DefineVariable2("mMinuten", "N,14,2");
            SUB_subFmtZeit();

            SUB_CheckPage();
            HostObject.ProcessResource("outsubTypU");
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Per-row dispatcher. mMenge here is Menge*PARMENGE without Aufwand, e.g. 2 * 3 = 6;
        /// mPosNr gets ", NEP" and ", Fremd" appended when those flags are set.
        /// </summary>
        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();

            HostObject.DefineVariable2("mPosNr", "C,50,0");
            HostObject.DefineVariable2("mMenge", "N,14,3");

            HostObject.Set("mPosNr", "$[recPOS.POSNR]", true);
            HostObject.Set("mMenge", "$[recPOS.Menge] * $[recPOS.PARMENGE]", true);

            if (HostObject.EvalBool("$[recPOS.NEP]"))
            {
                HostObject.Set("mPosNr", "$[mPosNr], NEP", true);
            }

            if (HostObject.EvalBool("$[recPOS.Fremd]"))
            {
                HostObject.Set("mPosNr", "$[mPosNr], Fremd", true);
            }

            // Only H, S, J, P and U are handled; at most one matches, since all the tests compare
            // the same VKZ field with different letters.
            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("H")))
            {
                SUB_subTypH();
            }

            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("S")))
            {
                SUB_subTypS();
            }

            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("J")))
            {
                SUB_subTypJ();
            }

            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("P")))
            {
                SUB_subTypP();
            }
            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("U")))
            {
                SUB_subTypU();
            }
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// The footer is tested first so that the Zeile of 0 left by SUB_Fuss lets the head print
        /// in the same call.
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
        /// Closes the page with FussBericht at Zeile ZlMax+1, raises Seite by one, resets Zeile to
        /// 0 and opens a page on mDevice2.
        /// </summary>
        private bool SUB_Fuss()
        {
            HostObject.VariablesPush();

            HostObject.Set("Zeile", "$[ZlMax]+1", true);
            HostObject.ProcessResource("FussBericht");
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            HostObject.Set("Seite", "$[Seite]+1", true);
            HostObject.Set("Zeile", "0", true);
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice2]"));
            HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));

            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Prints the head of a continued page; the result of the mSumme test is discarded.
        /// </summary>
        private bool SUB_Kopf()
        {
            HostObject.VariablesPush();

            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("outTitelZeile");
            HostObject.ProcessResource("KopfSeite");
            HostObject.ProcessResource("KopfDetail");
            HostObject.EvalBool("$[mSumme]=0");

            return HostObject.VariablesPop();
        }
        /// <summary>
        /// With ZlMax at 84, a heading starts a new page from Zeile 78 on.
        /// </summary>
        private bool SUB_CheckPageTitel()
        {
            HostObject.VariablesPush();

            if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-6)"))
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
        /// Breaks from Zeile 83 (ZlMax-1); on a continued page outLINE is printed before the
        /// summary, and on a fresh page the head replaces it.
        /// </summary>
        private bool SUB_subChkPgSumm()
        {
            HostObject.VariablesPush();

            if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-1)"))
            {
                SUB_Fuss();
            }
            if (HostObject.EvalBool("$[Zeile] = 0"))
            {
                SUB_Kopf();
            }
            else
            {
                HostObject.ProcessResource("outLINE");
            }

            return HostObject.VariablesPop();
        }
    }
}
