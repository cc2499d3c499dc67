/*
 * Writes a print job on the A4Quer device that lists the TMPKALKLIST rows selected by FltKey, one
 * output block per row chosen by its VKZ code. Execute defines the shared layout and font
 * variables, opens the document records, builds the job header and writes the first page head. It
 * then walks recPOS, calling SUB_loopMAIN for each row, and finishes with the last footer and
 * ENDJOB. Every SUB_ routine wraps its work in VariablesPush and VariablesPop and returns the
 * result of the pop. Page breaking rests on the shared Zeile and ZlMax variables: the check
 * routines compare them, SUB_Fuss closes a page and resets Zeile to 0, and a zero Zeile makes
 * SUB_Kopf print the page head.
 */
using lanlaNix;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp0450_xbs : IReportModule
    {
        /// <summary>
        /// Must be assigned before Execute runs, since every step in this class calls through it.
        /// </summary>
        public IReportHost HostObject { get; set; }

        public rp0450_xbs()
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
            HostObject.Set("ZlMax", "     60 - 2", true);
            // The values are expressions with comma decimals that the host evaluates, as the later
            // "$[Seite]+1" relies on: ZlMax becomes 58 and cyZeile 2,54/8, about 0,32 per row.
            HostObject.Set("cyZeile", " 2,54/8", true);
            HostObject.Set("RandX", "      0,80", true);
            HostObject.Set("RandY", "      0,60", true);
            HostObject.Set("SizeX", "      27,5", true);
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
            HostObject.DefineRecord("recPOS", "TMPKALKLIST", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recBVZ", "BELEGVERZEICHNIS", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recEXT", "BELEGKOPF_ERWEITERUNG", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recADR", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]0"));
            HostObject.DefineVariable2("mADRNR", "u,2,0");
            HostObject.Set("mADRNR", "$[recBVZ.EIGANSCH]", true);
            // Values below 10 get a leading 0 so that the two-character key used for recEIG fits,
            // e.g. 5 becomes 05.
            if (HostObject.EvalBool("$[mADRNR] < 10"))
            {
                HostObject.Set("mADRNR", "0$[mADRNR>1]", true);
            }
            HostObject.DefineRecord("recEIG", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("$[mADRNR>2]"));
            // -----------------------------------------
            HostObject.DefineRecord("recPDF", "OPTIONEN", 0, 5, HostObject.EvalString("20003"));
            HostObject.DefineVariable2("mJobHead", "C,250,0");
            // The header is built in two steps; the second Set puts the d part in front and reuses
            // the value from the first, so these two lines must stay in this order.
            HostObject.Set("mJobHead", "@saPS2PDF-c$[recPDF.OptDataC]@ @saPS2PDF-p$[recBVZ.PRJNR]@ @saPS2PDF-a$[recBVZ.KDNR]@", true);
            HostObject.Set("mJobHead", "@saPS2PDF-dKalkulation $[recBVZ.PRJNR]/$[recBVZ.BELEGART]/$[recBVZ.BELEGNR]@ $[mJobHead]", true);
            // -----------------------------------------
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mJobHead]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("QUERFORMAT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            HostObject.WriteLine(HostObject.EvalString("DEVICE A4Quer"));
            HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));

            HostObject.Set("Zeile", "0", true);
            HostObject.ProcessResource("outTitelZeile");
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");

            // Each row is handled before SkipRecord moves on; with no rows only the heads and the
            // final footer are written.
            while (!HostObject.TestEof("recPOS"))
            {
                SUB_loopMAIN();
                HostObject.SkipRecord("recPOS");
            }

            // The final footer is printed with Zeile at ZlMax, whereas a page break in SUB_Fuss
            // prints it with ZlMax+1.
            HostObject.Set("Zeile", "$[ZlMax]", true);
            HostObject.ProcessResource("FussBericht");
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }
        /// <summary>
        /// Prints a heading row, except that rows whose SATZART is 1 produce no output and return
        /// straight away; the page check used here breaks six rows before ZlMax rather than at it.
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
        /// Summary row: checks the page, writes the shaded band for the current row, then prints
        /// outsubTypS.
        /// </summary>
        private bool SUB_subTypS()
        {
            HostObject.VariablesPush();

            SUB_subChkPgSumm();
            SUB_subFill();
            HostObject.ProcessResource("outsubTypS");

            return HostObject.VariablesPop();
        }
        private bool SUB_subTypJ()
        {
            HostObject.VariablesPush();

            SUB_CheckPage();
            SUB_subFill();
            HostObject.ProcessResource("outsubTypJ");

            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Same steps as SUB_subTypJ, and it prints the same outsubTypJ resource.
        /// </summary>
        private bool SUB_subTypP()
        {
            HostObject.VariablesPush();

            SUB_CheckPage();
            SUB_subFill();
            HostObject.ProcessResource("outsubTypJ");

            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Unlike S, J and P rows, U, Z and X rows are printed without a shaded band.
        /// </summary>
        private bool SUB_subTypU()
        {
            HostObject.VariablesPush();

            SUB_CheckPage();
            HostObject.ProcessResource("outsubTypU");
            return HostObject.VariablesPop();
        }
        private bool SUB_subTypZ()
        {
            HostObject.VariablesPush();

            SUB_CheckPage();
            HostObject.ProcessResource("outsubTypZ");
            return HostObject.VariablesPop();
        }
        private bool SUB_subTypX()
        {
            HostObject.VariablesPush();

            SUB_CheckPage();
            HostObject.ProcessResource("outsubTypX");
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Per-row dispatcher. mPosNr collects flags, e.g. POSNR 12 with NEP and Fremd set becomes
        /// "12, NEP, Fremd"; mMenge is Menge*Aufwand*PARMENGE, e.g. 2 * 1,5 * 3 = 9.
        /// </summary>
        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();

            HostObject.DefineVariable2("mPosNr", "C,50,0");
            HostObject.DefineVariable2("mMenge", "N,14,3");
            HostObject.Set("mPosNr", "$[recPOS.POSNR]", true);
            HostObject.Set("mMenge", "$[recPOS.Menge] * $[recPOS.Aufwand] * $[recPOS.PARMENGE]", true);
            if (HostObject.EvalBool("$[recPOS.NEP]"))
            {
                HostObject.Set("mPosNr", "$[mPosNr], NEP", true);
            }
            if (HostObject.EvalBool("$[recPOS.Fremd]"))
            {
                HostObject.Set("mPosNr", "$[mPosNr], Fremd", true);
            }
            // Each test compares the same VKZ field with a different letter, so at most one branch
            // runs per row; any other code prints nothing.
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
            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("Z")))
            {
                SUB_subTypZ();
            }
            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("X")))
            {
                SUB_subTypX();
            }
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// The footer test comes first: SUB_Fuss leaves Zeile at 0, so the second test then prints
        /// the head of the new page in the same call.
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
        /// Zeile is ZlMax+1 while FussBericht prints and is reset to 0 once the next page is
        /// started; Seite grows by one per break.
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
            HostObject.WriteLine(HostObject.EvalString("DEVICE A4Quer"));
            HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));

            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Prints the head for a page started by SUB_Fuss; the mSumme test's result is not used.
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
        /// With ZlMax at 58, a heading forces a new page from Zeile 52 on.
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
        /// Breaks from Zeile 55 (ZlMax-3); if the page continues, outLINE is printed before the
        /// summary, while on a fresh page the head takes its place.
        /// </summary>
        private bool SUB_subChkPgSumm()
        {
            HostObject.VariablesPush();

            if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-3)"))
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
        /// <summary>
        /// Writes a filled band of one row height across the print width at the current row. With
        /// RandY 0,60, cyZeile about 0,32 and Zeile 10, the band starts near 0,60 + 3,2 = 3,8.
        /// </summary>
        private bool SUB_subFill()
        {
            HostObject.VariablesPush();

            HostObject.DefineVariable2("mFillStart", "d,8,2");
            HostObject.DefineVariable2("mFillCY", "d,8,2");
            HostObject.Set("mFillStart", " $[RandY] + ($[cyZeile] * $[Zeile])", true);
            HostObject.Set("mFillCY", "$[cyZeile]", true);
            // Arguments are x, y, width, height and a fixed colour number passed through
            // unchanged.
            HostObject.WriteLine(HostObject.EvalString("RGBFILL $[RandX];$[mFillStart];$[SizeX];$[mFillCY];14211288"));
            return HostObject.VariablesPop();
        }
    }
}
