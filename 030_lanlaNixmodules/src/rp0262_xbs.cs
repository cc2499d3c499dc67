/*
 * Prints the LAGERBEWEGUNGEN records for the date in mInvDatum, comparing MENGE and Wert with
 * SollBest and SollWert and keeping running sums. Execute defines the totals and the key filter,
 * supplies layout defaults only where the caller has not set them, and resolves the currency sign.
 * It then opens the job and the first page through SUB_Kopf and loops over recPosten. SUB_Kopf
 * opens every page and picks the first-page or follow-up header layout by Seite. SUB_Fuss only
 * closes a page, so SUB_CheckPage calls it before SUB_Kopf.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp0262_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }

		public rp0262_xbs()
		{
		}

		public bool Execute()
		{
            HostObject.DefineVariable2("mSummeS", "N,14,2");
            HostObject.DefineVariable2("mSummeI", "N,14,2");
            HostObject.DefineVariable2("mSumme", "N,14,2");
            // mInvDatum is kept if the caller already set it. SUB_subCalcFilter reads it right
            // after mKeyFilter is declared, so these three steps must stay in this order.
            if (!(HostObject.IsVar("mInvDatum"))) {
                HostObject.DefineVariable2("mInvDatum", "D,10,0");
            }
            HostObject.DefineVariable2("mKeyFilter", "C,30,0");
            this.SUB_subCalcFilter();
            HostObject.DefineVariable2("Seite", "s,2,0");
            HostObject.DefineVariable2("Zeile", "s,2,0");
            HostObject.DefineVariable2("Heute", "D,10,0");
            HostObject.Set("Seite", "1", true);
            HostObject.Set("Zeile", "0", true);
            HostObject.Set("Heute", "H", true);
            // Each layout value gets a default only when it is undefined, so a caller can override
            // it. With the defaults, cyZeile is 2,54/6, about 0.4233, and 63 rows take about 26.67
            // of the page height.
            if (!(HostObject.IsVar("cyZeile"))) {
                HostObject.DefineVariable2("cyZeile", "N,8,4");
                HostObject.Set("cyZeile", " 2,54/6", true);
            }
            if (!(HostObject.IsVar("ZlMax"))) {
                HostObject.DefineVariable2("ZlMax", "N,2,0");
                HostObject.Set("ZlMax", " 63", true);
            }
            if (!(HostObject.IsVar("RandX"))) {
                HostObject.DefineVariable2("RandX", "N,5,2");
                HostObject.Set("RandX", " 1,80", true);
            }
            if (!(HostObject.IsVar("RandY"))) {
                HostObject.DefineVariable2("RandY", "N,5,2");
                HostObject.Set("RandY", " 0,80", true);
            }
            if (!(HostObject.IsVar("SizeX"))) {
                HostObject.DefineVariable2("SizeX", "N,5,2");
                HostObject.Set("SizeX", " 18,40", true);
            }
            HostObject.DefineRecord("recEIG", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("01"));
            HostObject.DefineRecord("recSTEURNR", "OPTIONEN", 0, 5, HostObject.EvalString(" 6110"));
            HostObject.DefineRecord("recUSTIDNR", "OPTIONEN", 0, 5, HostObject.EvalString(" 6112"));
            HostObject.DefineRecord("recWKZ", "WAEHRUNGEN", 0, 6, HostObject.EvalString("EUR "));
            HostObject.DefineRecord("recIBAN1", "OPTIONEN", 0, 5, HostObject.EvalString(" 5221  "));
            HostObject.DefineRecord("recIBAN2", "OPTIONEN", 0, 5, HostObject.EvalString(" 5223  "));
            HostObject.DefineVariable2("cWKZ", "C,6,0");
            // cWKZ uses the currency's Zeichen and falls back to its Kuerzel when Zeichen is
            // empty.
            if (HostObject.IsEmpty("recWKZ.Zeichen")) {
                HostObject.Set("cWKZ", "$[recWKZ.Kuerzel]", true);
            } else {
                HostObject.Set("cWKZ", "$[recWKZ.Zeichen]", true);
            }
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            // mDocName here, and mDevice1 and mDevice2 in SUB_Kopf, are not defined anywhere in
            // this class, so their values come from outside it.
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mDocName]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            // The first page is opened directly, before recPosten is defined; SUB_Kopf writes
            // STARTPAGE itself.
            this.SUB_Kopf();
            HostObject.DefineRecord("recPosten", "LAGERBEWEGUNGEN", 3, 9, HostObject.EvalString("$[mKeyFilter<9]"));
            while (!HostObject.TestEof("recPosten")) {
                this.SUB_loopPosten();
                HostObject.SkipRecord("recPosten");
            }
            // This page check starts a new page when Zeile has reached ZlMax - 1, so outEnde does
            // not land on the last row. SUB_Fuss then closes the final page.
            this.SUB_CheckPage();
            HostObject.ProcessResource("outEnde");
            this.SUB_Fuss();
            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }

        /// <summary>
        /// Builds mKeyFilter from a literal 3 and pieces of mInvDatum, using the temporary mTemp.
        /// recPosten is read with this key, so this must run before recPosten is defined.
        /// </summary>
        private bool SUB_subCalcFilter()
		{
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mTemp", "C,5,0");
            HostObject.Set("mTemp", "$[mInvDatum<5]", true);
            HostObject.Set("mKeyFilter", "3$[mInvDatum>4]$[mTemp>2]$[mTemp<2]", true);
            return HostObject.VariablesPop();
        }

        private bool SUB_CheckPage()
		{
            HostObject.VariablesPush();
            // The break comes one row early: with ZlMax at 63, Zeile 62 already triggers SUB_Fuss.
            // SUB_Fuss resets Zeile to 0, so the next check calls SUB_Kopf to open the following
            // page.
            if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax] - 1)")) {
                this.SUB_Fuss();
            }
            if (HostObject.EvalBool("$[Zeile] = 0")) {
                this.SUB_Kopf();
            }
            return HostObject.VariablesPop();
        }

        private bool SUB_Fuss()
		{
            HostObject.VariablesPush();
            // mDrkFuss defaults to ZlMax on the first call and is kept from then on. A value of 0
            // or less skips FussBericht, but the page is still ended and Seite still counted.
            if (!(HostObject.IsVar("mDrkFuss"))) {
                HostObject.DefineVariable2("mDrkFuss", "N,2,0");
                HostObject.Set("mDrkFuss", "$[ZlMax]", true);
            }
            HostObject.Set("Zeile", "$[mDrkFuss]", true);
            if (HostObject.EvalBool("$[mDrkFuss] > 0")) {
                HostObject.ProcessResource("FussBericht");
            }
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            // Seite must be incremented here, because SUB_Kopf chooses the first-page layout only
            // while Seite is 1.
            HostObject.Set("Seite", "$[Seite]+1", true);
            HostObject.Set("Zeile", "0", true);
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Lays out the first-page header. Each mDrk value is a row that is defaulted once if
        /// undefined, and a negative value skips its step. By default the page number is skipped
        /// (-1), KopfBericht goes at row 0 and outAbsender at row 10.
        /// </summary>
        private bool SUB_subKopf1()
		{
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0", true);
            if (HostObject.IsVar("bLogo1")) {
                if (HostObject.EvalBool("$[bLogo1]")) {
                    this.SUB_subOutLogo();
                }
            }
            if (!(HostObject.IsVar("mDrkPgNo1"))) {
                HostObject.DefineVariable2("mDrkPgNo1", "N,2,0");
                HostObject.Set("mDrkPgNo1", "-1", true);
            }
            if (!HostObject.EvalBool("$[mDrkPgNo1] < 0")) {
                HostObject.Set("Zeile", "$[mDrkPgNo1]", true);
                HostObject.ProcessResource("outPgNo");
            }
            if (!(HostObject.IsVar("mDrkHdr1"))) {
                HostObject.DefineVariable2("mDrkHdr1", "N,2,0");
                HostObject.Set("mDrkHdr1", "0", true);
            }
            if (!HostObject.EvalBool("$[mDrkHdr1] < 0")) {
                HostObject.Set("Zeile", "$[mDrkHdr1]", true);
                HostObject.ProcessResource("KopfBericht");
            }
            if (!(HostObject.IsVar("mDrkAbs1"))) {
                HostObject.DefineVariable2("mDrkAbs1", "N,2,0");
                HostObject.Set("mDrkAbs1", "10", true);
            }
            if (!HostObject.EvalBool("$[mDrkAbs1] < 0")) {
                HostObject.Set("Zeile", "$[mDrkAbs1]", true);
                HostObject.ProcessResource("outAbsender");
            }
            if (!(HostObject.IsVar("mDrkMrk1"))) {
                HostObject.DefineVariable2("mDrkMrk1", "N,2,0");
                HostObject.Set("mDrkMrk1", "11", true);
            }
            if (!HostObject.EvalBool("$[mDrkMrk1] < 0")) {
                HostObject.Set("Zeile", "$[mDrkMrk1]", true);
            }
            if (!(HostObject.IsVar("mDrkAdr1"))) {
                HostObject.DefineVariable2("mDrkAdr1", "N,2,0");
                HostObject.Set("mDrkAdr1", "11", true);
            }
            if (!HostObject.EvalBool("$[mDrkAdr1] < 0")) {
                HostObject.Set("Zeile", "$[mDrkAdr1]", true);
            }
            // The body always starts at mZlStart1, row 20 by default, regardless of which blocks
            // ran above, and KopfDetail is printed there.
            if (!(HostObject.IsVar("mZlStart1"))) {
                HostObject.DefineVariable2("mZlStart1", "N,2,0");
                HostObject.Set("mZlStart1", "20", true);
            }
            HostObject.Set("Zeile", "$[mZlStart1]", true);
            HostObject.ProcessResource("KopfDetail");
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Builds the follow-up page header from the variables ending in 2. By default it prints
        /// the page number at row 0, and it uses KopfSeite where the first page uses KopfBericht.
        /// </summary>
        private bool SUB_subKopf2()
		{
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0", true);
            if (HostObject.IsVar("bLogo2")) {
                if (HostObject.EvalBool("$[bLogo2]")) {
                    this.SUB_subOutLogo();
                }
            }
            if (!(HostObject.IsVar("mDrkPgNo2"))) {
                HostObject.DefineVariable2("mDrkPgNo2", "N,2,0");
                HostObject.Set("mDrkPgNo2", "0", true);
            }
            if (!HostObject.EvalBool("$[mDrkPgNo2] < 0")) {
                HostObject.Set("Zeile", "$[mDrkPgNo2]", true);
                HostObject.ProcessResource("outPgNo");
            }
            if (!(HostObject.IsVar("mDrkHdr2"))) {
                HostObject.DefineVariable2("mDrkHdr2", "N,2,0");
                HostObject.Set("mDrkHdr2", "0", true);
            }
            if (!HostObject.EvalBool("$[mDrkHdr2] < 0")) {
                HostObject.Set("Zeile", "$[mDrkHdr2]", true);
                HostObject.ProcessResource("KopfSeite");
            }
            if (!(HostObject.IsVar("mDrkAbs2"))) {
                HostObject.DefineVariable2("mDrkAbs2", "N,2,0");
                HostObject.Set("mDrkAbs2", "10", true);
            }
            if (!HostObject.EvalBool("$[mDrkAbs2] < 0")) {
                HostObject.Set("Zeile", "$[mDrkAbs2]", true);
                HostObject.ProcessResource("outAbsender");
            }
            if (!(HostObject.IsVar("mDrkMrk2"))) {
                HostObject.DefineVariable2("mDrkMrk2", "N,2,0");
                HostObject.Set("mDrkMrk2", "11", true);
            }
            if (!HostObject.EvalBool("$[mDrkMrk2] < 0")) {
                HostObject.Set("Zeile", "$[mDrkMrk2]", true);
            }
            if (!(HostObject.IsVar("mDrkAdr2"))) {
                HostObject.DefineVariable2("mDrkAdr2", "N,2,0");
                HostObject.Set("mDrkAdr2", "11", true);
            }
            if (!HostObject.EvalBool("$[mDrkAdr2] < 0")) {
                HostObject.Set("Zeile", "$[mDrkAdr2]", true);
            }
            if (!(HostObject.IsVar("mZlStart2"))) {
                HostObject.DefineVariable2("mZlStart2", "N,2,0");
                HostObject.Set("mZlStart2", "20", true);
            }
            HostObject.Set("Zeile", "$[mZlStart2]", true);
            HostObject.ProcessResource("KopfDetail");
            // outUebertrag follows the detail header on every page except the first.
            HostObject.ProcessResource("outUebertrag");
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Draws the logo only if recLogo's text is set and both the width and height options are
        /// non-zero; each early exit still pops the variables. The far corner is origin plus size,
        /// so X 2 with width 3 gives mX2 5.
        /// </summary>
        private bool SUB_subOutLogo()
		{
            HostObject.VariablesPush();
            HostObject.DefineRecord("recLogo", "OPTIONEN", 0, 5, HostObject.EvalString(" 7023"));
            if (HostObject.IsEmpty("recLogo.OptDataC")) {
                return HostObject.VariablesPop();
            }
            HostObject.DefineRecord("recLogoCX", "OPTIONEN", 0, 5, HostObject.EvalString(" 7026"));
            if (HostObject.EvalBool("($[recLogoCX.OptDataD]) = (0)")) {
                return HostObject.VariablesPop();
            }
            HostObject.DefineRecord("recLogoCY", "OPTIONEN", 0, 5, HostObject.EvalString(" 7027"));
            if (HostObject.EvalBool("($[recLogoCY.OptDataD]) = (0)")) {
                return HostObject.VariablesPop();
            }
            HostObject.DefineVariable2("mX2", "N,8,2");
            HostObject.DefineVariable2("mY2", "N,8,2");
            HostObject.DefineRecord("recLogoX", "OPTIONEN", 0, 5, HostObject.EvalString(" 7024"));
            HostObject.DefineRecord("recLogoY", "OPTIONEN", 0, 5, HostObject.EvalString(" 7025"));
            HostObject.Set("mX2", "$[recLogoX.OptDataD] + $[recLogoCX.OptDataD]", true);
            HostObject.Set("mY2", "$[recLogoY.OptDataD] + $[recLogoCY.OptDataD]", true);
            // BITMAP receives the origin x and y, the far corner mX2 and mY2, and then the recLogo
            // text.
            HostObject.WriteLine(HostObject.EvalString("BITMAP $[recLogoX.OptDataD];$[recLogoY.OptDataD];$[mX2];$[mY2];$[recLogo.OptDataC]"));
            return HostObject.VariablesPop();
        }

        private bool SUB_Kopf()
		{
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0", true);
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            // Seite 1 selects mDevice1 and the first-page header, and every later page uses
            // mDevice2 and SUB_subKopf2. CALCBORDER is written between the device line and the
            // header output.
            if (HostObject.EvalBool("$[Seite] = 1")) {
                HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice1]"));
            } else {
                HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice2]"));
            }
            HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));
            if (HostObject.EvalBool("$[Seite] = 1")) {
                this.SUB_subKopf1();
            } else {
                this.SUB_subKopf2();
            }
            return HostObject.VariablesPop();
        }

        private bool SUB_subFill()
		{
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mFillStart", "d,8,2");
            HostObject.DefineVariable2("mFillCY", "d,8,2");
            // Shades the current row. Its top is RandY + cyZeile * Zeile, so with the defaults at
            // Zeile 20 it is 0.80 + 0.4233*20, about 9.27, and its height is one row.
            HostObject.Set("mFillStart", " $[RandY] + ($[cyZeile] * $[Zeile])", true);
            HostObject.Set("mFillCY", "$[cyZeile]", true);
            HostObject.WriteLine(HostObject.EvalString("RGBFILL $[RandX];$[mFillStart];$[SizeX];$[mFillCY];14211288"));
            return HostObject.VariablesPop();
        }

        private bool SUB_loopPosten()
		{
            HostObject.VariablesPush();
            // recTeil is defined again for each record from recPosten.ARTNR.
            HostObject.DefineRecord("recTeil", "STAMMPOSITIONEN", 0, 20, HostObject.EvalString("$[recPosten.ARTNR<20]"));
            HostObject.DefineVariable2("mDiffMenge", "N,12,3");
            HostObject.DefineVariable2("mDiffWert", "N,12,2");
            // Each difference is actual minus target: a Wert of 95 against a SollWert of 100 gives
            // mDiffWert -5.
            HostObject.Set("mDiffMenge", "$[recPosten.MENGE]-$[recPosten.SollBest]", true);
            HostObject.Set("mDiffWert", "$[recPosten.Wert]-$[recPosten.SollWert]", true);
            HostObject.DefineVariable2("mGebinde", "C,12,0");
            // mGebinde is set only when GEBINDE differs from 1,000.
            if (HostObject.EvalBool("($[recPosten.GEBINDE]) <> (1,000)")) {
                HostObject.Set("mGebinde", "$[recPosten.GEBINDE]", true);
            }
            // The page check runs before outPosten, so any break happens before the row is
            // printed. The sums are added after output, and mSumme collects the differences, -5 in
            // the example above.
            this.SUB_CheckPage();
            HostObject.ProcessResource("outPosten");
            HostObject.Set("mSummeS", "$[mSummeS]+$[recPosten.SollWert]", true);
            HostObject.Set("mSummeI", "$[mSummeI]+$[recPosten.Wert]", true);
            HostObject.Set("mSumme", "$[mSumme]+$[mDiffWert]", true);
            return HostObject.VariablesPop();
        }

    }
}
