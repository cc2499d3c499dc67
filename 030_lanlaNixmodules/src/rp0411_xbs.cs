/*
 * Writes a listing of BELEGVERZEICHNIS documents whose JAHR, MONAT and TAG fall between VonDatum
 * and BisDatum, followed by area summaries. Execute normalises both dates, turns them into
 * YYYYMMDD keys via subFiltDatum and walks recMAIN. For each document, loopMAIN prints one line
 * whose amounts are added up from its RP0411_BELEGMWSTSUMMEN rows, and prints those rows beneath
 * it when there are several. Three later passes over the same table count, then print, the rows
 * subBerName flags and those it does not. All printing goes through CheckPage, which compares
 * Zeile plus LinesNeed with ZlMax and, on overflow, chains Fuss, Kopf and outUebertr.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules {
    public class rp0411_xbs : IReportModule {

        // ReportModule Interface implementation
        public IReportHost HostObject {get;set;}

        public rp0411_xbs() {
        }

        /// <summary>
        /// MAIN
        /// </summary>
        public bool Execute() {
            HostObject.DefineVariable2("RepTitel" , "C,50,0");
            HostObject.DefineVariable2("Zeile"    , "s,2,0");
            HostObject.DefineVariable2("ZlMax"    , "s,2,0");
            HostObject.DefineVariable2("Seite"    , "s,2,0");
            HostObject.DefineVariable2("mSeiteZuvo" , "s,2,0");
            HostObject.DefineVariable2("RandX"    , "d,8,2");
            HostObject.DefineVariable2("RandY"    , "d,8,2");
            HostObject.DefineVariable2("SizeX"    , "d,8,2");
            HostObject.DefineVariable2("Heute"    , "D,10,0");
            HostObject.DefineVariable2("cyZeile"  , "d,8,3");
            HostObject.DefineVariable2("mLPI"     , "s,2,0");
            // LinesNeed is the room the next output asks CheckPage for. It starts at 1, and
            // CheckPage sets it back to 1 after every check.
            HostObject.DefineVariable2("LinesNeed" , "s,2,0");
            HostObject.Set("LinesNeed" , "1" , true);
            HostObject.DefineRecord("recADR" , "EIGENE_ANSCHRIFTEN" , 0 , 2 , HostObject.EvalString("01"));

            HostObject.DefineVariable2("mWaehr" , "u,3,0");
            HostObject.Set("mWaehr" , "EUR" , true);
            // VonDatum and BisDatum are declared only if a caller has not supplied them. An empty
            // value or 00.00.0000 falls back to H, the same value Heute receives.
            if (HostObject.IsVar("VonDatum") == false) {
                HostObject.DefineVariable2("VonDatum" , "D,10,0");
            }
            if (HostObject.IsVar("BisDatum") == false) {
                HostObject.DefineVariable2("BisDatum" , "D,10,0");
            }
            if (HostObject.IsEmpty("VonDatum") == true) {
                HostObject.Set("VonDatum" , "H" , true);
            }
            if (HostObject.CompareString("VonDatum" , "=" , HostObject.EvalString("00.00.0000")) == true) { // IF
                HostObject.Set("VonDatum" , "H" , true);
            } // IF 
            if (HostObject.IsEmpty("BisDatum") == true) {
                HostObject.Set("BisDatum" , "H" , true);
            }
            if (HostObject.CompareString("BisDatum" , "=" , HostObject.EvalString("00.00.0000")) == true) { // IF
                HostObject.Set("BisDatum" , "H" , true);
            } // IF 
            // subFiltDatum converts FilterTmp in place, so each date is copied in, converted and
            // copied out before the next one reuses FilterTmp.
            HostObject.DefineVariable2("FilterTmp" , "C,10,0");
            HostObject.DefineVariable2("FilterVon" , "C,8,0");
            HostObject.Set("FilterTmp" , "$[VonDatum]" , true);
            SUB_subFiltDatum();
            HostObject.Set("FilterVon" , "$[FilterTmp]" , true);
            HostObject.DefineVariable2("FilterBis" , "C,8,0");
            HostObject.Set("FilterTmp" , "$[BisDatum]" , true);
            SUB_subFiltDatum();
            HostObject.Set("FilterBis" , "$[FilterTmp]" , true);
            HostObject.DefineVariable2("mFltText" , "C,50,0");
            HostObject.Set("mFltText" , "vom $[VonDatum] bis $[BisDatum]" , true);
            HostObject.DefineVariable2("sumNett" , "N,12,2");
            HostObject.DefineVariable2("sumMwst" , "N,12,2");
            HostObject.DefineVariable2("sumBrut" , "N,12,2");
            SUB_subPaperDefs();
            HostObject.DefineVariable2("mBereich" , "C,1,0");
            HostObject.DefineVariable2("mBerName" , "C,80,0");
            HostObject.DefineVariable2("mBerWert" , "L,1,0");
            HostObject.DefineVariable2("DoBgColor" , "L,1,0");
            HostObject.Set("DoBgColor" , "1" , true);

            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));

            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            HostObject.Set("Zeile" , "0" , true);
            HostObject.ProcessResource("KopfBericht");
            HostObject.ProcessResource("KopfDetail");
            // recMAIN is opened with the first four characters of FilterVon as its key. Documents
            // outside the exact range are skipped one by one in loopMAIN.
            HostObject.DefineRecord("recMAIN" , "BELEGVERZEICHNIS" , 10 , 4 , HostObject.EvalString("$[FilterVon<4]"));
            while (HostObject.TestEof("recMAIN") == false) {
                SUB_loopMAIN();
                HostObject.SkipRecord("recMAIN");
            }
            HostObject.DefineVariable2("mCntSumm2" , "N,8,0");
            HostObject.DefineVariable2("mCntSumm3" , "N,8,0");
            // This first pass only counts. loopSummen1 adds each row to mCntSumm2 when subBerName
            // flags its area and to mCntSumm3 otherwise. This way, the room both summary blocks
            // need is known before either is printed.
            HostObject.DefineRecord("recSummen1" , "RP0411_BELEGMWSTSUMMEN" , 0 , 18 , HostObject.EvalString("REPORT####RA#BUCH#"));
            while (HostObject.TestEof("recSummen1") == false) {
                SUB_loopSummen1();
                HostObject.SkipRecord("recSummen1");
            }
            // A non-zero count gets extra lines on top of one per row: 3 for the flagged block and
            // 2 for the other. A zero count stays zero, so that block takes no room.
            if (HostObject.EvalBool("$[mCntSumm2]") == true) { // IF
                HostObject.Set("mCntSumm2" , "$[mCntSumm2] + 3" , true);
            } // IF 
            if (HostObject.EvalBool("$[mCntSumm3]") == true) { // IF
                HostObject.Set("mCntSumm3" , "$[mCntSumm3] + 2" , true);
            } // IF 
            // Zeile is moved down so both summary blocks end at the page bottom. With ZlMax 75,
            // four flagged rows (4+3=7) and no others, a report ending at Zeile 30 jumps to 68. If
            // it ends at Zeile 70, the test 68 > 70 fails and Zeile becomes 75, so the next
            // CheckPage opens a new page for the summaries.
            if (HostObject.EvalBool("($[ZlMax] - ($[mCntSumm2] + $[mCntSumm3])) > ($[Zeile])") == true) { // IF
                HostObject.Set("Zeile" , "$[ZlMax] - ($[mCntSumm2] + $[mCntSumm3])" , true);
            } else { // ELSE IF
                HostObject.Set("Zeile" , "$[ZlMax]" , true);
            } // IF 
            // Each block is printed only if it has rows. LinesNeed 2 asks for room for the block
            // header plus a first row.
            if (HostObject.EvalBool("$[mCntSumm2]") == true) { // IF
                HostObject.Set("LinesNeed" , "2" , true);
                SUB_CheckPage();
                HostObject.ProcessResource("outSummHdr");
                // recSummen2 and recSummen3 use the same table and key as recSummen1. Each is read
                // in full and filtered by area flag in its own loop.
                HostObject.DefineRecord("recSummen2" , "RP0411_BELEGMWSTSUMMEN" , 0 , 18 , HostObject.EvalString("REPORT####RA#BUCH#"));
                while (HostObject.TestEof("recSummen2") == false) {
                    SUB_loopSummen2();
                    HostObject.SkipRecord("recSummen2");
                }
            } // IF 
            if (HostObject.EvalBool("$[mCntSumm3]") == true) { // IF
                HostObject.Set("LinesNeed" , "2" , true);
                SUB_CheckPage();
                HostObject.ProcessResource("outInfoHdr");
                HostObject.DefineRecord("recSummen3" , "RP0411_BELEGMWSTSUMMEN" , 0 , 18 , HostObject.EvalString("REPORT####RA#BUCH#"));
                while (HostObject.TestEof("recSummen3") == false) {
                    SUB_loopSummen3();
                    HostObject.SkipRecord("recSummen3");
                }
            } // IF 
            // The report footer is forced to the page bottom, and the last page is closed here
            // rather than in Fuss, so Seite is not increased.
            HostObject.Set("Zeile" , "$[ZlMax]" , true);
            HostObject.ProcessResource("FussBericht");

            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));

            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }

        #region subroutines
        #endregion subroutines
        #region functions
        /// <summary>
        /// Function subFiltDatum
        /// </summary>
        private bool SUB_subFiltDatum() {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("tmpTagMon" , "C,5,0");
            // Expects FilterTmp as DD.MM.YYYY. tmpTagMon takes DD.MM, then FilterTmp is rebuilt
            // from its last four characters and the last two and first two of tmpTagMon. The
            // result is YYYYMMDD, which compares correctly as a string.
            HostObject.Set("tmpTagMon" , "$[FilterTmp<5]" , true);
            HostObject.Set("FilterTmp" , "$[FilterTmp>4]$[tmpTagMon>2]$[tmpTagMon<2]" , true);
        
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function Kopf
        /// </summary>
        private bool SUB_Kopf() {
            HostObject.VariablesPush();
            HostObject.Set("Zeile" , "0" , true);
            HostObject.ProcessResource("KopfSeite");
            HostObject.ProcessResource("KopfDetail");
            // Shading starts from 1 on each new page, whatever the alternation on the page before.
            HostObject.Set("DoBgColor" , "1" , true);
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function Fuss
        /// </summary>
        private bool SUB_Fuss() {
            HostObject.VariablesPush();
            HostObject.Set("Zeile" , "$[ZlMax]" , true);
            HostObject.ProcessResource("FussSeite");
            // Seite is increased between ENDPAGE and STARTPAGE, so FussSeite shows the old number
            // and the following KopfSeite the new one.
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));

            HostObject.Set("Seite" , "$[Seite]+1" , true);
            HostObject.Set("Zeile" , "0" , true);
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function CheckPage
        /// </summary>
        private bool SUB_CheckPage() {
            HostObject.VariablesPush();
            // Breaks only when the requested lines do not fit. With ZlMax 75, Zeile 74 and
            // LinesNeed 2, 76 > 75 starts a new page, while LinesNeed 1 would still fit. After
            // Fuss has increased Seite, mSeiteZuvo holds the number of the page just closed, for
            // outUebertr.
            if (HostObject.EvalBool("($[Zeile] + $[LinesNeed]) > $[ZlMax]") == true) { // IF
                SUB_Fuss();
                SUB_Kopf();
                HostObject.Set("mSeiteZuvo" , " $[Seite] - 1" , true);
                HostObject.ProcessResource("outUebertr");
            } // IF 
            // Reset on every call, whether the break was taken or not, so a caller needing more
            // than one line must set LinesNeed right before each CheckPage.
            HostObject.Set("LinesNeed" , "1" , true);
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function loopDetail1
        /// </summary>
        private bool SUB_loopDetail1() {
            HostObject.VariablesPush();
            // belCnt counts every row of the document, including rows whose area is not flagged.
            // Only flagged rows add to the amounts.
            HostObject.Set("belCnt" , "$[belCnt] + 1" , true);
            HostObject.Set("mBereich" , "$[recDetail1.BEREICH]" , true);
            SUB_subBerName();
            if (HostObject.EvalBool("$[mBerWert]") == false) {
                return HostObject.VariablesPop();
            }
            HostObject.Set("belNett" , "$[belNett] + $[recDetail1.NETTO]" , true);
            HostObject.Set("belMwst" , "$[belMwst] + $[recDetail1.MWST]" , true);
            HostObject.Set("belBrut" , "$[belBrut] + $[recDetail1.BRUTTO]" , true);
            // Rate, area and category are overwritten by each flagged row. With one row they
            // describe that row; loopMAIN clears them when there were more.
            HostObject.Set("belSatz" , "$[recDetail1.SATZ]" , true);
            HostObject.Set("belBer" , "$[recDetail1.BEREICH]" , true);
            HostObject.Set("belKat" , "$[recDetail1.MWSTKATEG]" , true);
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function loopDetail2
        /// </summary>
        private bool SUB_loopDetail2() {
            HostObject.VariablesPush();
            HostObject.Set("mBereich" , "$[recDetail2.BEREICH]" , true);
            SUB_subBerName();
            // recDetail2 prints the flagged rows and recDetail3 the unflagged ones, so each row of
            // a multi-row document appears once under its document line.
            if (HostObject.EvalBool("$[mBerWert]") == false) {
                return HostObject.VariablesPop();
            }
            SUB_CheckPage();
            HostObject.ProcessResource("outDetail");
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function loopDetail3
        /// </summary>
        private bool SUB_loopDetail3() {
            HostObject.VariablesPush();
            HostObject.Set("mBereich" , "$[recDetail3.BEREICH]" , true);
            SUB_subBerName();
            if (HostObject.EvalBool("$[mBerWert]") == true) {
                return HostObject.VariablesPop();
            }
            SUB_CheckPage();
            HostObject.ProcessResource("outDetail3");
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function loopMAIN
        /// </summary>
        private bool SUB_loopMAIN() {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mYYYMMDD" , "C,8,0");
            // Builds a YYYYMMDD string for comparison with FilterVon and FilterBis. Both bounds
            // are inclusive.
            HostObject.Set("mYYYMMDD" , "$[recMAIN.JAHR]$[recMAIN.MONAT]$[recMAIN.TAG]" , true);
            if (HostObject.CompareString("mYYYMMDD" , "<" , HostObject.EvalString("$[FilterVon]")) == true) { // IF
                return HostObject.VariablesPop();
            } // IF 
            if (HostObject.CompareString("mYYYMMDD" , ">" , HostObject.EvalString("$[FilterBis]")) == true) { // IF
                return HostObject.VariablesPop();
            } // IF 
            // Per-document accumulators, declared on each call. loopDetail1 fills them, and the
            // totals below add them into sumNett, sumMwst and sumBrut.
            HostObject.DefineVariable2("belNett" , "N,12,2");
            HostObject.DefineVariable2("belMwst" , "N,12,2");
            HostObject.DefineVariable2("belBrut" , "N,12,2");
            HostObject.DefineVariable2("belSatz" , "N,12,2");
            HostObject.DefineVariable2("belBer" , "C,1,0");
            HostObject.DefineVariable2("belKat" , "C,3,0");
            HostObject.DefineVariable2("belCnt" , "s,2,0");
            // The key joins the first 8 characters of PRJNR, 2 of BELEGART and 8 of BELEGNR,
            // selecting this document's rows.
            HostObject.DefineRecord("recDetail1" , "RP0411_BELEGMWSTSUMMEN" , 0 , 18 , HostObject.EvalString("$[recMAIN.PRJNR<8]$[recMAIN.BELEGART<2]$[recMAIN.BELEGNR<8]"));
            while (HostObject.TestEof("recDetail1") == false) {
                SUB_loopDetail1();
                HostObject.SkipRecord("recDetail1");
            }
            // With more than one row there is no single rate, area or category, so these are
            // cleared before the document line prints. A single row keeps its own values.
            if (HostObject.EvalBool("$[belCnt] <= 1") == false) { // IF
                HostObject.Set("belSatz" , "0" , true);
                HostObject.Set("belBer" , "" , true);
                HostObject.Set("belKat" , "" , true);
            } // IF 
            HostObject.Set("LinesNeed" , "2" , true);
            SUB_CheckPage();
            HostObject.ProcessResource("outMAIN");
            HostObject.Set("sumNett" , "$[sumNett] + $[belNett]" , true);
            HostObject.Set("sumMwst" , "$[sumMwst] + $[belMwst]" , true);
            HostObject.Set("sumBrut" , "$[sumBrut] + $[belBrut]" , true);
            // Alternates shading from one document line to the next. After a multi-row document it
            // is forced back to 1.
            if (HostObject.EvalBool("$[DoBgColor]") == true) { // IF
                HostObject.Set("DoBgColor" , "0" , true);
            } else { // ELSE IF
                HostObject.Set("DoBgColor" , "1" , true);
            } // IF 

            if (HostObject.EvalBool("$[belCnt] <= 1") == false) { // IF
                HostObject.DefineRecord("recDetail2" , "RP0411_BELEGMWSTSUMMEN" , 0 , 18 , HostObject.EvalString("$[recMAIN.PRJNR<8]$[recMAIN.BELEGART<2]$[recMAIN.BELEGNR<8]"));
                while (HostObject.TestEof("recDetail2") == false) {
                    SUB_loopDetail2();
                    HostObject.SkipRecord("recDetail2");
                }
                HostObject.DefineRecord("recDetail3" , "RP0411_BELEGMWSTSUMMEN" , 0 , 18 , HostObject.EvalString("$[recMAIN.PRJNR<8]$[recMAIN.BELEGART<2]$[recMAIN.BELEGNR<8]"));
                while (HostObject.TestEof("recDetail3") == false) {
                    SUB_loopDetail3();
                    HostObject.SkipRecord("recDetail3");
                }
                HostObject.Set("DoBgColor" , "1" , true);
            } // IF 
            // The separating outLine is printed only when one more line fits. At the page end it
            // is dropped rather than starting a new page.
            if (HostObject.EvalBool("($[Zeile] + 1) > $[ZlMax]") == false) { // IF
                HostObject.ProcessResource("outLine");
            } // IF 
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function subPaperDefs
        /// </summary>
        private bool SUB_subPaperDefs() {
            HostObject.VariablesPush();
            HostObject.Set("mLPI" , "7" , true);
            HostObject.Set("RepTitel" , "Rechnungsausgang" , true);
            HostObject.Set("Heute" , "H" , true);
            HostObject.Set("RandX" , "      1,80" , true);
            HostObject.Set("RandY" , "      0,80" , true);
            HostObject.Set("SizeX" , "      18,0" , true);
            HostObject.Set("Seite" , "      1" , true);
            HostObject.Set("Zeile" , "      0" , true);
            HostObject.Set("cyZeile" , "    2.54/$[mLPI]" , true);
            // cyZeile is 2.54/7, about 0.363. ZlMax is 29,7/0.363 - 6, about 81.8 - 6 = 75.8, so
            // about 75 lines are usable per page.
            HostObject.Set("ZlMax" , "     (29,7 / $[cyZeile]) - 6" , true);
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function loopSummen1
        /// </summary>
        private bool SUB_loopSummen1() {
            HostObject.VariablesPush();
            HostObject.Set("mBereich" , "$[recSummen1.BEREICH]" , true);
            SUB_subBerName();
            if (HostObject.EvalBool("$[mBerWert]") == true) { // IF
                HostObject.Set("mCntSumm2" , "$[mCntSumm2] + 1" , true);
            } else { // ELSE IF
                HostObject.Set("mCntSumm3" , "$[mCntSumm3] + 1" , true);
            } // IF 
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function loopSummen2
        /// </summary>
        private bool SUB_loopSummen2() {
            HostObject.VariablesPush();
            HostObject.Set("mBereich" , "$[recSummen2.BEREICH]" , true);
            SUB_subBerName();
            if (HostObject.EvalBool("$[mBerWert]") == false) {
                return HostObject.VariablesPop();
            }
            SUB_CheckPage();
            HostObject.ProcessResource("outSummen2");
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function subBerName
        /// </summary>
        private bool SUB_subBerName() {
            HostObject.VariablesPush();
            // Defaults are ?? and 0, so an unknown area code keeps them. G, O and P get a name and
            // flag 1 and return early. J, K, L, Q, R and U get only a name and keep flag 0.
            HostObject.Set("mBerName" , "??" , true);
            HostObject.Set("mBerWert" , "0" , true);
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("G")) == true) { // IF
                HostObject.Set("mBerName" , "Leistungsanteile" , true);
            } // IF 
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("G")) == true) { // IF
                HostObject.Set("mBerWert" , "1" , true);
            } // IF 
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("O")) == true) { // IF
                HostObject.Set("mBerName" , "Bruttoabzüge nach MWSt." , true);
            } // IF 
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("O")) == true) { // IF
                HostObject.Set("mBerWert" , "1" , true);
            } // IF 
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("P")) == true) { // IF
                HostObject.Set("mBerName" , "angerechnete Abschlagsforderungen" , true);
            } // IF 
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("P")) == true) { // IF
                HostObject.Set("mBerWert" , "1" , true);
            } // IF 
            if (HostObject.EvalBool("$[mBerWert]") == true) {
                return HostObject.VariablesPop();
            }
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("J")) == true) { // IF
                HostObject.Set("mBerName" , "Netto angerechnete Abschlagsforderungen" , true);
            } // IF 
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("K")) == true) { // IF
                HostObject.Set("mBerName" , "Anzahlungen auf Netto angerechnete Abschlagsford." , true);
            } // IF 
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("L")) == true) { // IF
                HostObject.Set("mBerName" , "Skonti auf Netto angerechnete Abschlagsford." , true);
            } // IF 
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("Q")) == true) { // IF
                HostObject.Set("mBerName" , "ausgeglichene Abschlagsforderungen" , true);
            } // IF 
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("R")) == true) { // IF
                HostObject.Set("mBerName" , "Skonti auf Abschlagsforderungen" , true);
            } // IF 
            if (HostObject.CompareString("mBereich" , "=" , HostObject.EvalString("U")) == true) { // IF
                HostObject.Set("mBerName" , "Offen aus angerechneten Abschlagsforderungen" , true);
            } // IF 
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Function loopSummen3
        /// </summary>
        private bool SUB_loopSummen3() {
            HostObject.VariablesPush();
            HostObject.Set("mBereich" , "$[recSummen3.BEREICH]" , true);
            SUB_subBerName();
            // The inverse of loopSummen2: only rows whose area is not flagged print here, under
            // outInfoHdr.
            if (HostObject.EvalBool("$[mBerWert]") == true) {
                return HostObject.VariablesPop();
            }
            SUB_CheckPage();
            HostObject.ProcessResource("outSummen3");
            return HostObject.VariablesPop();
        }
        #endregion functions

    }
}
