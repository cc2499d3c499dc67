/*
 * Prints a list of LAGERBEWEGUNGEN records chosen by a key built from mInvDatum and mLagerort,
 * with running totals of SollWert, of Wert and of their difference. Execute defines the report
 * variables and lookup records and builds the key through SUB_subCalcFilter. It then opens the
 * print job and walks recPosten, and SUB_loopPosten prints each row and adds it to the totals.
 * Paging runs through the shared variables Zeile and Seite: SUB_CheckPage ends a page with
 * SUB_Fuss when Zeile nears ZlMax, and starts the next one with SUB_Kopf when Zeile is 0. Each
 * SUB_ helper wraps its work in VariablesPush and VariablesPop and returns the pop's result, which
 * no caller checks.
 */
using lanlaNix.Interfaces;


namespace lanlaNix.modules

{
    public class rp0263_xbs : IReportModule
    {
        /// <summary>
        /// Every call goes through HostObject, so it has to be assigned before Execute runs.
        /// </summary>
        public IReportHost HostObject { get; set; }

        public rp0263_xbs()
        {
        }

        public bool Execute ()
        {
            // SUB_loopPosten only adds to these three totals. Because mSumme collects each row's
            // Wert minus SollWert, after the loop it equals mSummeI minus mSummeS.
            HostObject.DefineVariable2 ( "mSummeS", "N,14,2" );
            HostObject.DefineVariable2 ( "mSummeI", "N,14,2" );
            HostObject.DefineVariable2 ( "mSumme", "N,14,2" );
            // The caller may supply mInvDatum, as it may the layout variables guarded by IsVar
            // below. Execute defines it only when it is missing.
            if ( !HostObject.IsVar ( "mInvDatum" ) ) {
                HostObject.DefineVariable2 ( "mInvDatum", "D,10,0" );
            }
            // mKeyFilter has to exist before SUB_subCalcFilter runs. That helper assigns it inside
            // its own push/pop, and Execute reads it afterwards to open recPosten.
            HostObject.DefineVariable2 ( "mKeyFilter", "C,30,0" );
            SUB_subCalcFilter ();
            HostObject.DefineVariable2 ( "Seite", "s,2,0" );
            HostObject.DefineVariable2 ( "Zeile", "s,2,0" );
            HostObject.DefineVariable2 ( "Heute", "D,10,0" );
            // Seite starts at 1, so SUB_Kopf takes the first-page branch (mDevice1, SUB_subKopf1).
            // SUB_Fuss raises Seite by one for each finished page.
            HostObject.Set ( "Seite", "1", true );
            HostObject.Set ( "Zeile", "0", true );
            HostObject.Set ( "Heute", "H", true );
            // These layout defaults apply only where the caller has not defined the variable. With
            // ZlMax at 63, SUB_CheckPage ends a page once Zeile reaches 62.
            if ( !HostObject.IsVar ( "cyZeile" ) ) {
                HostObject.DefineVariable2 ( "cyZeile", "N,8,4" );
                HostObject.Set ( "cyZeile", " 2,54/6", true );
            }
            if ( !HostObject.IsVar ( "ZlMax" ) ) {
                HostObject.DefineVariable2 ( "ZlMax", "N,2,0" );
                HostObject.Set ( "ZlMax", " 63", true );
            }
            if ( !HostObject.IsVar ( "RandX" ) ) {
                HostObject.DefineVariable2 ( "RandX", "N,5,2" );
                HostObject.Set ( "RandX", " 1,80", true );
            }
            if ( !HostObject.IsVar ( "RandY" ) ) {
                HostObject.DefineVariable2 ( "RandY", "N,5,2" );
                HostObject.Set ( "RandY", " 0,80", true );
            }
            if ( !HostObject.IsVar ( "SizeX" ) ) {
                HostObject.DefineVariable2 ( "SizeX", "N,5,2" );
                HostObject.Set ( "SizeX", " 18,40", true );
            }
            // If mLagerort is empty, Execute opens recPosten with the 9-character key instead of
            // the 24-character one.
            if ( !HostObject.IsVar ( "mLagerort" ) ) {
                HostObject.DefineVariable2 ( "mLagerort", "C,15,0" );
            }
            // mDspLagerort is only a printable copy; selecting the records still uses mLagerort
            // itself.
            HostObject.DefineVariable2 ( "mDspLagerort", "C,15,0" );
            HostObject.Set ( "mDspLagerort", "$[mLagerort]", true );
            if ( HostObject.IsEmpty ( "mDspLagerort" ) ) {
                HostObject.Set ( "mDspLagerort", "(alle)", true );
            }
            // Apart from recWKZ, this class's own code does not read these lookup records after
            // opening them by their fixed keys.
            HostObject.DefineRecord ( "recEIG", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString ( "01" ) );
            HostObject.DefineRecord ( "recSTEURNR", "OPTIONEN", 0, 5, HostObject.EvalString ( " 6110" ) );
            HostObject.DefineRecord ( "recUSTIDNR", "OPTIONEN", 0, 5, HostObject.EvalString ( " 6112" ) );
            HostObject.DefineRecord ( "recWKZ", "WAEHRUNGEN", 0, 6, HostObject.EvalString ( "EUR " ) );
            HostObject.DefineRecord ( "recIBAN1", "OPTIONEN", 0, 5, HostObject.EvalString ( " 5221  " ) );
            HostObject.DefineRecord ( "recIBAN2", "OPTIONEN", 0, 5, HostObject.EvalString ( " 5223  " ) );
            HostObject.DefineVariable2 ( "cWKZ", "C,6,0" );
            // cWKZ uses recWKZ.Zeichen and falls back to recWKZ.Kuerzel only when Zeichen is
            // empty.
            if ( HostObject.IsEmpty ( "recWKZ.Zeichen" ) ) {
                HostObject.Set ( "cWKZ", "$[recWKZ.Kuerzel]", true );
            }
            else {
                HostObject.Set ( "cWKZ", "$[recWKZ.Zeichen]", true );
            }
            // The job preamble has to come before SUB_Kopf, which writes STARTPAGE for the first
            // page.
            HostObject.WriteLine ( HostObject.EvalString ( "INITPAGESIZE" ) );
            HostObject.WriteLine ( HostObject.EvalString ( "STARTJOB $[mDocName]" ) );
            HostObject.WriteLine ( HostObject.EvalString ( "TRANSPARENT" ) );
            SUB_Kopf ();
            // The key length matches the slice of mKeyFilter. 9 covers the leading 3 and the date
            // slices from SUB_subCalcFilter (1 + 4 + 2 + 2), and 24 adds the 15 characters of
            // mLagerort.
            if ( HostObject.IsEmpty ( "mLagerort" ) ) {
                HostObject.DefineRecord ( "recPosten", "LAGERBEWEGUNGEN", 5, 9, HostObject.EvalString ( "$[mKeyFilter<9]" ) );
            }
            else {
                HostObject.DefineRecord ( "recPosten", "LAGERBEWEGUNGEN", 5, 24, HostObject.EvalString ( "$[mKeyFilter<24]" ) );
            }
            // Each row is printed before SkipRecord moves on. With no matching records, only the
            // header, outEnde and the footer are printed.
            while ( !HostObject.TestEof ( "recPosten" ) ) {
                SUB_loopPosten ();
                HostObject.SkipRecord ( "recPosten" );
            }
            // This last check can still end the page before outEnde if the final row left Zeile at
            // ZlMax - 1 or higher.
            SUB_CheckPage ();
            HostObject.ProcessResource ( "outEnde" );
            // SUB_Fuss closes the last page with no condition, so ENDPAGE is always written before
            // ENDJOB.
            SUB_Fuss ();
            HostObject.WriteLine ( HostObject.EvalString ( "ENDJOB" ) );
            return true;
        }

        /// <summary>
        /// Builds mKeyFilter from these parts in order: the literal 3, the $[mInvDatum&gt;4] slice,
        /// the $[mTemp&gt;2] and $[mTemp&lt;2] slices of mTemp, and mLagerort cut to 15 characters.
        /// mTemp itself holds a five-character slice of mInvDatum. mTemp lives only inside this
        /// push/pop, but Execute reads mKeyFilter after the pop.
        /// </summary>
        bool SUB_subCalcFilter ()
        {
            HostObject.VariablesPush ();
            HostObject.DefineVariable2 ( "mTemp", "C,5,0" );
            HostObject.Set ( "mTemp", "$[mInvDatum<5]", true );
            HostObject.Set ( "mKeyFilter", "3$[mInvDatum>4]$[mTemp>2]$[mTemp<2]$[mLagerort<15]", true );
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// Runs before each row and once after the loop. The break comes one line early, at Zeile
        /// &gt;= ZlMax - 1, for example at 62 with ZlMax 63. SUB_Fuss resets Zeile to 0, so the
        /// second test then starts the next page at once. After SUB_Kopf, Zeile holds mZlStart1 or
        /// mZlStart2 and is no longer 0, unless that start value is itself 0.
        /// </summary>
        bool SUB_CheckPage ()
        {
            HostObject.VariablesPush ();
            if ( HostObject.EvalBool ( "$[Zeile] >= ($[ZlMax] - 1)" ) ) {
                SUB_Fuss ();
            }
            if ( HostObject.EvalBool ( "$[Zeile] = 0" ) ) {
                SUB_Kopf ();
            }
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// mDrkFuss defaults to ZlMax, and Zeile is set to it before FussBericht. A value of 0 or
        /// less skips FussBericht, but the page is still ended. The reset of Zeile to 0 afterwards
        /// is what SUB_CheckPage tests to start the next page. No STARTPAGE is written here;
        /// SUB_Kopf writes it.
        /// </summary>
        bool SUB_Fuss ()
        {
            HostObject.VariablesPush ();
            if ( !HostObject.IsVar ( "mDrkFuss" ) ) {
                HostObject.DefineVariable2 ( "mDrkFuss", "N,2,0" );
                HostObject.Set ( "mDrkFuss", "$[ZlMax]", true );
            }
            HostObject.Set ( "Zeile", "$[mDrkFuss]", true );
            if ( HostObject.EvalBool ( "$[mDrkFuss] > 0" ) ) {
                HostObject.ProcessResource ( "FussBericht" );
            }
            HostObject.WriteLine ( HostObject.EvalString ( "ENDPAGE" ) );
            HostObject.Set ( "Seite", "$[Seite]+1", true );
            HostObject.Set ( "Zeile", "0", true );
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// Lays out the first page's header. Each mDrk...1 variable gives the Zeile value used
        /// before its part, and a negative value skips that part. Defaults apply only where the
        /// caller has not defined the variable. mDrkPgNo1 defaults to -1, so page 1 prints no
        /// outPgNo unless the caller sets it. mDrkMrk1 and mDrkAdr1 only move Zeile. Every path
        /// ends with Zeile at mZlStart1 (default 20) for KopfDetail.
        /// </summary>
        bool SUB_subKopf1 ()
        {
            HostObject.VariablesPush ();
            HostObject.Set ( "Zeile", "0", true );
            if ( HostObject.IsVar ( "bLogo1" ) && HostObject.EvalBool ( "$[bLogo1]" ) ) {
                SUB_subOutLogo ();
            }
            if ( !HostObject.IsVar ( "mDrkPgNo1" ) ) {
                HostObject.DefineVariable2 ( "mDrkPgNo1", "N,2,0" );
                HostObject.Set ( "mDrkPgNo1", "-1", true );
            }
            if ( !HostObject.EvalBool ( "$[mDrkPgNo1] < 0" ) ) {
                HostObject.Set ( "Zeile", "$[mDrkPgNo1]", true );
                HostObject.ProcessResource ( "outPgNo" );
            }
            if ( !HostObject.IsVar ( "mDrkHdr1" ) ) {
                HostObject.DefineVariable2 ( "mDrkHdr1", "N,2,0" );
                HostObject.Set ( "mDrkHdr1", "0", true );
            }
            if ( !HostObject.EvalBool ( "$[mDrkHdr1] < 0" ) ) {
                HostObject.Set ( "Zeile", "$[mDrkHdr1]", true );
                HostObject.ProcessResource ( "KopfBericht" );
            }
            if ( !HostObject.IsVar ( "mDrkAbs1" ) ) {
                HostObject.DefineVariable2 ( "mDrkAbs1", "N,2,0" );
                HostObject.Set ( "mDrkAbs1", "10", true );
            }
            if ( !HostObject.EvalBool ( "$[mDrkAbs1] < 0" ) ) {
                HostObject.Set ( "Zeile", "$[mDrkAbs1]", true );
                HostObject.ProcessResource ( "outAbsender" );
            }
            if ( !HostObject.IsVar ( "mDrkMrk1" ) ) {
                HostObject.DefineVariable2 ( "mDrkMrk1", "N,2,0" );
                HostObject.Set ( "mDrkMrk1", "11", true );
            }
            if ( !HostObject.EvalBool ( "$[mDrkMrk1] < 0" ) ) {
                HostObject.Set ( "Zeile", "$[mDrkMrk1]", true );
            }
            if ( !HostObject.IsVar ( "mDrkAdr1" ) ) {
                HostObject.DefineVariable2 ( "mDrkAdr1", "N,2,0" );
                HostObject.Set ( "mDrkAdr1", "11", true );
            }
            if ( !HostObject.EvalBool ( "$[mDrkAdr1] < 0" ) ) {
                HostObject.Set ( "Zeile", "$[mDrkAdr1]", true );
            }
            if ( !HostObject.IsVar ( "mZlStart1" ) ) {
                HostObject.DefineVariable2 ( "mZlStart1", "N,2,0" );
                HostObject.Set ( "mZlStart1", "20", true );
            }
            HostObject.Set ( "Zeile", "$[mZlStart1]", true );
            HostObject.ProcessResource ( "KopfDetail" );
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// Does the same work as SUB_subKopf1 for every page after the first, using its own ...2
        /// variables. It differs in two ways: it processes KopfSeite instead of KopfBericht, and
        /// mDrkPgNo2 defaults to 0, so later pages print outPgNo with Zeile 0.
        /// </summary>
        bool SUB_subKopf2 ()
        {
            HostObject.VariablesPush ();
            HostObject.Set ( "Zeile", "0", true );
            if ( HostObject.IsVar ( "bLogo2" ) && HostObject.EvalBool ( "$[bLogo2]" ) ) {
                SUB_subOutLogo ();
            }
            if ( !HostObject.IsVar ( "mDrkPgNo2" ) ) {
                HostObject.DefineVariable2 ( "mDrkPgNo2", "N,2,0" );
                HostObject.Set ( "mDrkPgNo2", "0", true );
            }
            if ( !HostObject.EvalBool ( "$[mDrkPgNo2] < 0" ) ) {
                HostObject.Set ( "Zeile", "$[mDrkPgNo2]", true );
                HostObject.ProcessResource ( "outPgNo" );
            }
            if ( !HostObject.IsVar ( "mDrkHdr2" ) ) {
                HostObject.DefineVariable2 ( "mDrkHdr2", "N,2,0" );
                HostObject.Set ( "mDrkHdr2", "0", true );
            }
            if ( !HostObject.EvalBool ( "$[mDrkHdr2] < 0" ) ) {
                HostObject.Set ( "Zeile", "$[mDrkHdr2]", true );
                HostObject.ProcessResource ( "KopfSeite" );
            }
            if ( !HostObject.IsVar ( "mDrkAbs2" ) ) {
                HostObject.DefineVariable2 ( "mDrkAbs2", "N,2,0" );
                HostObject.Set ( "mDrkAbs2", "10", true );
            }
            if ( !HostObject.EvalBool ( "$[mDrkAbs2] < 0" ) ) {
                HostObject.Set ( "Zeile", "$[mDrkAbs2]", true );
                HostObject.ProcessResource ( "outAbsender" );
            }
            if ( !HostObject.IsVar ( "mDrkMrk2" ) ) {
                HostObject.DefineVariable2 ( "mDrkMrk2", "N,2,0" );
                HostObject.Set ( "mDrkMrk2", "11", true );
            }
            if ( !HostObject.EvalBool ( "$[mDrkMrk2] < 0" ) ) {
                HostObject.Set ( "Zeile", "$[mDrkMrk2]", true );
            }
            if ( !HostObject.IsVar ( "mDrkAdr2" ) ) {
                HostObject.DefineVariable2 ( "mDrkAdr2", "N,2,0" );
                HostObject.Set ( "mDrkAdr2", "11", true );
            }
            if ( !HostObject.EvalBool ( "$[mDrkAdr2] < 0" ) ) {
                HostObject.Set ( "Zeile", "$[mDrkAdr2]", true );
            }
            if ( !HostObject.IsVar ( "mZlStart2" ) ) {
                HostObject.DefineVariable2 ( "mZlStart2", "N,2,0" );
                HostObject.Set ( "mZlStart2", "20", true );
            }
            HostObject.Set ( "Zeile", "$[mZlStart2]", true );
            HostObject.ProcessResource ( "KopfDetail" );
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// Draws a logo from option records. Nothing is written if recLogo.OptDataC is empty or if
        /// either recLogoCX or recLogoCY is 0. Each early exit still calls VariablesPop, so the
        /// push/pop pairs stay balanced.
        /// </summary>
        bool SUB_subOutLogo ()
        {
            HostObject.VariablesPush ();
            HostObject.DefineRecord ( "recLogo", "OPTIONEN", 0, 5, HostObject.EvalString ( " 7023" ) );
            if ( HostObject.IsEmpty ( "recLogo.OptDataC" ) ) {
                return HostObject.VariablesPop ();
            }
            HostObject.DefineRecord ( "recLogoCX", "OPTIONEN", 0, 5, HostObject.EvalString ( " 7026" ) );
            if ( HostObject.EvalBool ( "($[recLogoCX.OptDataD]) = (0)" ) ) {
                return HostObject.VariablesPop ();
            }
            HostObject.DefineRecord ( "recLogoCY", "OPTIONEN", 0, 5, HostObject.EvalString ( " 7027" ) );
            if ( HostObject.EvalBool ( "($[recLogoCY.OptDataD]) = (0)" ) ) {
                return HostObject.VariablesPop ();
            }
            HostObject.DefineVariable2 ( "mX2", "N,8,2" );
            HostObject.DefineVariable2 ( "mY2", "N,8,2" );
            HostObject.DefineRecord ( "recLogoX", "OPTIONEN", 0, 5, HostObject.EvalString ( " 7024" ) );
            HostObject.DefineRecord ( "recLogoY", "OPTIONEN", 0, 5, HostObject.EvalString ( " 7025" ) );
            // mX2 and mY2 are position plus size; for example, recLogoX 2 with recLogoCX 5 gives
            // mX2 7. The BITMAP line carries both positions, then these two sums, then the
            // OptDataC text.
            HostObject.Set ( "mX2", "$[recLogoX.OptDataD] + $[recLogoCX.OptDataD]", true );
            HostObject.Set ( "mY2", "$[recLogoY.OptDataD] + $[recLogoCY.OptDataD]", true );
            HostObject.WriteLine ( HostObject.EvalString ( "BITMAP $[recLogoX.OptDataD];$[recLogoY.OptDataD];$[mX2];$[mY2];$[recLogo.OptDataC]" ) );
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// Starts a page: Zeile 0, STARTPAGE, then the DEVICE line and header chosen by Seite. Page
        /// 1 uses mDevice1 and SUB_subKopf1, and every later page uses mDevice2 and SUB_subKopf2.
        /// CALCBORDER comes between DEVICE and the header content.
        /// </summary>
        bool SUB_Kopf ()
        {
            HostObject.VariablesPush ();
            HostObject.Set ( "Zeile", "0", true );
            HostObject.WriteLine ( HostObject.EvalString ( "STARTPAGE" ) );
            if ( HostObject.EvalBool ( "$[Seite] = 1" ) ) {
                HostObject.WriteLine ( HostObject.EvalString ( "DEVICE $[mDevice1]" ) );
            }
            else {
                HostObject.WriteLine ( HostObject.EvalString ( "DEVICE $[mDevice2]" ) );
            }
            HostObject.WriteLine ( HostObject.EvalString ( "CALCBORDER" ) );
            if ( HostObject.EvalBool ( "$[Seite] = 1" ) ) {
                SUB_subKopf1 ();
            }
            else {
                SUB_subKopf2 ();
            }
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// Writes an RGBFILL band one cyZeile high at the current Zeile, SizeX wide, starting at
        /// RandX. Its top is RandY + cyZeile × Zeile. With the defaults 0,80 and 2,54/6 and Zeile
        /// 10, that is about 0.80 + 4.23 = 5.03.
        /// </summary>
        bool SUB_subFill ()
        {
            HostObject.VariablesPush ();
            HostObject.DefineVariable2 ( "mFillStart", "d,8,2" );
            HostObject.DefineVariable2 ( "mFillCY", "d,8,2" );
            HostObject.Set ( "mFillStart", " $[RandY] + ($[cyZeile] * $[Zeile])", true );
            HostObject.Set ( "mFillCY", "$[cyZeile]", true );
            HostObject.WriteLine ( HostObject.EvalString ( "RGBFILL $[RandX];$[mFillStart];$[SizeX];$[mFillCY];14211288" ) );
            return HostObject.VariablesPop ();
        }

        /// <summary>
        /// Handles one recPosten row. It looks up recTeil by the row's ARTNR and computes
        /// mDiffMenge = MENGE − SollBest and mDiffWert = Wert − SollWert (for example 120 − 100 =
        /// 20). Then it checks the page, prints outPosten and adds to the totals.
        /// </summary>
        bool SUB_loopPosten ()
        {
            HostObject.VariablesPush ();
            HostObject.DefineRecord ( "recTeil", "STAMMPOSITIONEN", 0, 20, HostObject.EvalString ( "$[recPosten.ARTNR<20]" ) );
            HostObject.DefineVariable2 ( "mDiffMenge", "N,12,3" );
            HostObject.DefineVariable2 ( "mDiffWert", "N,12,2" );
            HostObject.Set ( "mDiffMenge", "$[recPosten.MENGE]-$[recPosten.SollBest]", true );
            HostObject.Set ( "mDiffWert", "$[recPosten.Wert]-$[recPosten.SollWert]", true );
            HostObject.DefineVariable2 ( "mGebinde", "C,12,0" );
            // mGebinde is filled only when GEBINDE differs from 1,000; otherwise it keeps the
            // value it was just defined with.
            if ( HostObject.EvalBool ( "($[recPosten.GEBINDE]) <> (1,000)" ) ) {
                HostObject.Set ( "mGebinde", "$[recPosten.GEBINDE]", true );
            }
            SUB_CheckPage ();
            HostObject.ProcessResource ( "outPosten" );
            // The totals are updated after outPosten, so that resource still sees the sums of the
            // rows before this one.
            HostObject.Set ( "mSummeS", "$[mSummeS]+$[recPosten.SollWert]", true );
            HostObject.Set ( "mSummeI", "$[mSummeI]+$[recPosten.Wert]", true );
            HostObject.Set ( "mSumme", "$[mSumme]+$[mDiffWert]", true );
            return HostObject.VariablesPop ();
        }
    }
}
