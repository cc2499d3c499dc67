/*
 * Produces a room-by-room print job of measurement chains for one document. Execute defines the
 * report variables and data cursors, writes the job start, walks every room record and ends with a
 * footer and ENDJOB. The private SUB_ methods share state only through host variables such as
 * Seite, Zeile, bNeedHdr and the address lines, and each one brackets its work in VariablesPush
 * and VariablesPop. Pages start only when needed: before each resource is printed, SUB_CheckPage
 * and SUB_subChkHdr end a full page through SUB_Fuss and open the next one through SUB_Kopf. A
 * room is printed only if one of its chain numbers falls between nVonMass and nBisMass.
 */
using System;
using lanlaNix.Interfaces;		// This defines the methods available in the Host Object

namespace lanlaNix.modules
{
	/// <summary>
	/// Works entirely through HostObject, so the host must set that property before it calls
	/// Execute, or every call fails with a null reference.
	/// </summary>
	public class rp0456_xbs : IReportModule
    {
        // This property is set by the host and will be accessable through
        // out this module.
        public IReportHost HostObject { get; set; }

		// This function must be public and is the entry point into the module
		public bool Execute()
        {
            // These working variables are defined every time the report runs. The values that
            // Execute sets below reset the page counters and flags for each run.
            HostObject.DefineVariable2("Seite", "s,2,0");
            HostObject.DefineVariable2("Zeile", "s,2,0");
            HostObject.DefineVariable2("Heute", "D,10,0");
            HostObject.DefineVariable2("mSumme", "d,8,2");
            HostObject.DefineVariable2("bNeedHdr", "L,1,0");
            HostObject.DefineVariable2("bNeedTHdr", "L,1,0");
            HostObject.DefineVariable2("cTmp", "s,1,0");
            HostObject.DefineVariable2("nCnt", "d,8,0");
            HostObject.DefineVariable2("bDrkZube", "L,1,0");
            // Layout values are defined and given defaults only when the caller has not already
            // defined them, so a preset row height, line limit, margin or width survives. The
            // defaults are written with a decimal comma, and the row height is given as the
            // expression 2,54/6.
            if (!HostObject.IsVar("cyZeile"))
            {
                HostObject.DefineVariable2("cyZeile", "N,8,4");
                HostObject.Set("cyZeile", " 2,54/6", true);
            }
            if (!HostObject.IsVar("ZlMax"))
            {
                HostObject.DefineVariable2("ZlMax", "N,2,0");
                HostObject.Set("ZlMax", " 63", true);
            }
            if (!HostObject.IsVar("RandX"))
            {
                HostObject.DefineVariable2("RandX", "N,5,2");
                HostObject.Set("RandX", " 1,80", true);
            }
            if (!HostObject.IsVar("RandY"))
            {
                HostObject.DefineVariable2("RandY", "N,5,2");
                HostObject.Set("RandY", " 0,80", true);
            }
            if (!HostObject.IsVar("SizeX"))
            {
                HostObject.DefineVariable2("SizeX", "N,5,2");
                HostObject.Set("SizeX", " 18,40", true);
            }
            // Starting at Seite 1 and Zeile 0 means the first SUB_CheckPage call opens page 1 and
            // prints the first-page header through SUB_Kopf.
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            HostObject.Set("Heute", "H", true);
            // bNeedHdr starts at 1, so the first detail output prints the KopfDetail column header
            // once.
            HostObject.Set("bNeedHdr", "1", true);
            HostObject.Set("bNeedTHdr", "1", true);
            HostObject.Set("bDrkZube", "1", true);
            // Option flags are only defined here, never overwritten, so values the caller has
            // already set are kept. A flag the caller never defined is left at whatever the host
            // gives a new variable.
            if (!HostObject.IsVar("bZubehoer"))
            {
                HostObject.DefineVariable2("bZubehoer", "L,1,0");
            }
            if (!HostObject.IsVar("bUnterpos"))
            {
                HostObject.DefineVariable2("bUnterpos", "L,1,0");
            }
            if (!HostObject.IsVar("mBauleiter"))
            {
                HostObject.DefineVariable2("mBauleiter", "L,1,0");
            }
            if (!HostObject.IsVar("mBauleiter"))
            {
                HostObject.DefineVariable2("mBauleiter", "L,1,0");
            }
            if (!HostObject.IsVar("bAufmass"))
            {
                HostObject.DefineVariable2("bAufmass", "L,1,0");
            }
            if (!HostObject.IsVar("mBA"))
            {
                HostObject.DefineVariable2("mBA", "L,1,0");
            }
            if (!HostObject.IsVar("mKurz"))
            {
                HostObject.DefineVariable2("mKurz", "L,1,0");
            }
            if (!HostObject.IsVar("mDatum"))
            {
                HostObject.DefineVariable2("mDatum", "L,1,0");
            }
            if (!HostObject.IsVar("mSpalte"))
            {
                HostObject.DefineVariable2("mSpalte", "L,1,0");
            }
            if (!HostObject.IsVar("mMassDet"))
            {
                HostObject.DefineVariable2("mMassDet", "L,1,0");
            }
            if (!HostObject.IsVar("mNummer"))
            {
                HostObject.DefineVariable2("mNummer", "L,1,0");
            }
            if (!HostObject.IsVar("mMengen"))
            {
                HostObject.DefineVariable2("mMengen", "L,1,0");
            }
            if (!HostObject.IsVar("mRaum"))
            {
                HostObject.DefineVariable2("mRaum", "L,1,0");
            }
            if (!HostObject.IsVar("bBAweise"))
            {
                HostObject.DefineVariable2("bBAweise", "L,1,0");
            }
            if (!HostObject.IsVar("mAufmass"))
            {
                HostObject.DefineVariable2("mAufmass", "d,4,0");
            }
            if (!HostObject.IsVar("bAlle"))
            {
                HostObject.DefineVariable2("bAlle", "L,1,0");
            }
            // These three flags are forced on every run, whatever the caller passed in. mMassDet
            // is cleared first so the checks below can only switch it on.
            HostObject.Set("mBauleiter", "0", true);
            HostObject.Set("bAufmass", "1", true);
            HostObject.Set("mMassDet", "0", true);
            // mMassDet ends up as the OR of mBA, mDatum, mSpalte, mNummer and mRaum. For example,
            // if only mDatum is true, the first check leaves it at 0 and the second sets it to 1.
            if (HostObject.EvalBool("$[mBA]"))
            {
                HostObject.Set("mMassDet", "1", true);
            }
            if (HostObject.EvalBool("$[mDatum]"))
            {
                HostObject.Set("mMassDet", "1", true);
            }
            if (HostObject.EvalBool("$[mSpalte]"))
            {
                HostObject.Set("mMassDet", "1", true);
            }
            if (HostObject.EvalBool("$[mNummer]"))
            {
                HostObject.Set("mMassDet", "1", true);
            }
            if (HostObject.EvalBool("$[mRaum]"))
            {
                HostObject.Set("mMassDet", "1", true);
            }
            // Filter inputs. FltKey is the 18-character document key that every cursor below
            // starts with. cFltRaum narrows the run to one room, and nVonMass and nBisMass give
            // the inclusive range of chain numbers to print.
            if (!HostObject.IsVar("FltKey"))
            {
                HostObject.DefineVariable2("FltKey", "u,18,0");
            }
            if (!HostObject.IsVar("cFltRaum"))
            {
                HostObject.DefineVariable2("cFltRaum", "u,6,0");
            }
            if (!HostObject.IsVar("nVonMass"))
            {
                HostObject.DefineVariable2("nVonMass", "N,4,0");
            }
            if (!HostObject.IsVar("nBisMass"))
            {
                HostObject.DefineVariable2("nBisMass", "N,4,0");
            }
            if (!HostObject.IsVar("bMitPos"))
            {
                HostObject.DefineVariable2("bMitPos", "L,1,0");
            }
            if (!HostObject.IsVar("bFormFeed"))
            {
                HostObject.DefineVariable2("bFormFeed", "L,1,0");
            }
            // cNoRaum is defined fresh on each run and fills the six-character slot between FltKey
            // and the room filter in the room key.
            HostObject.DefineVariable2("cNoRaum", "u,6,0");
            // The key widths add up to the declared length: 18 for FltKey plus 6 for cNoRaum gives
            // 24 when no room filter is set. Adding 6 more for cFltRaum gives 30 when one room is
            // selected.
            if (HostObject.IsEmpty("cFltRaum"))
            {
                HostObject.DefineRecord("recRaum", "BELRAUM", 1, 24, HostObject.EvalString("$[FltKey<18]$[cNoRaum<6]"));
            }
            else
            {
                HostObject.DefineRecord("recRaum", "BELRAUM", 1, 30, HostObject.EvalString("$[FltKey<18]$[cNoRaum<6]$[cFltRaum<6]"));
            }
            // These cursors are keyed by the document key alone. recWKZ depends on recBVZ, so
            // recBVZ must be defined before it.
            HostObject.DefineRecord("recMWST", "BELEGPOSITIONEN", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recBVZ", "BELEGVERZEICHNIS", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recEXT", "BELEGKOPF_ERWEITERUNG", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recWKZ", "WAEHRUNGEN", 1, 6, HostObject.EvalString("$[recBVZ.WAEHRUNG<6]"));
            HostObject.DefineRecord("recSTEURNR", "OPTIONEN", 0, 5, HostObject.EvalString(" 6110"));
            HostObject.DefineRecord("recUSTIDNR", "OPTIONEN", 0, 5, HostObject.EvalString(" 6112"));
            // The own-address number from the document directory is turned into a two-character
            // key. A value below 10 gets a leading zero, so 5 becomes 05, which matches the key
            // length 2 of recEIG.
            HostObject.DefineVariable2("mADRNR", "u,2,0");
            HostObject.Set("mADRNR", "$[recBVZ.EIGANSCH]", true);
            if (HostObject.EvalBool("$[mADRNR] < 10"))
            {
                HostObject.Set("mADRNR", "0$[mADRNR>1]", true);
            }
            HostObject.DefineRecord("recEIG", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("$[mADRNR>2]"));
            // recADR1 uses a 19-character key: the 18-character document key plus a one-character
            // suffix of 1 or 0, chosen by mBauleiter. recADR2 always uses suffix 0.
            if (HostObject.EvalBool("$[mBauleiter]"))
            {
                HostObject.DefineRecord("recADR1", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]1"));
            }
            else
            {
                HostObject.DefineRecord("recADR1", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]0"));
            }
            HostObject.DefineRecord("recADR2", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]0"));
            HostObject.DefineVariable2("adrZeile1", "C,81,0");
            HostObject.DefineVariable2("adrZeile2", "C,81,0");
            HostObject.DefineVariable2("adrZeile3", "C,81,0");
            HostObject.DefineVariable2("adrZeile4", "C,81,0");
            HostObject.DefineVariable2("adrZeile5", "C,81,0");
            HostObject.DefineVariable2("adrStrasse", "C,40,0");
            HostObject.DefineVariable2("adrPlzOrt", "C,50,0");
            HostObject.Set("adrZeile1", "$[recADR1.Anrede]", true);
            HostObject.Set("adrZeile2", "$[recADR1.Name1]", true);
            HostObject.Set("adrZeile3", "$[recADR1.Name2]", true);
            HostObject.Set("adrZeile4", "$[recADR1.Branche]", true);
            HostObject.Set("adrZeile5", "$[recADR1.zuHaenden]", true);
            HostObject.Set("adrStrasse", "$[recADR1.Strasse]", true);
            HostObject.Set("adrPlzOrt", "$[recADR1.Plz] $[recADR1.Ort]", true);
            if (!HostObject.IsEmpty("recADR1.Vorname"))
            {
                HostObject.Set("adrZeile2", "$[recADR1.Vorname] $[adrZeile2]", true);
            }
            // Moves the filled address lines to the bottom of the five slots before any header
            // prints them.
            SUB_subFmtAdr1();
            HostObject.DefineVariable2("cWKZ", "C,6,0");
            // Uses the currency symbol when the currency table has one, and otherwise falls back
            // to the raw currency code from the document directory.
            if (HostObject.IsEmpty("recWKZ.Zeichen"))
            {
                HostObject.Set("cWKZ", "$[recBVZ.WAEHRUNG]", true);
            }
            else
            {
                HostObject.Set("cWKZ", "$[recWKZ.Zeichen]", true);
            }
            HostObject.DefineRecord("recPDF", "OPTIONEN", 0, 5, HostObject.EvalString("20003"));
            HostObject.DefineVariable2("mJobHead", "C,250,0");
            // The job head is built in two steps. The second Set puts a title part built from
            // project, document type and document number in front of the value the first Set
            // stored.
            HostObject.Set("mJobHead", "@saPS2PDF-c$[recPDF.OptDataC]@ @saPS2PDF-p$[recBVZ.PRJNR]@ @saPS2PDF-a$[recBVZ.KDNR]@", true);
            HostObject.Set("mJobHead", "@saPS2PDF-dRaumbuch $[recBVZ.PRJNR]/$[recBVZ.BELEGART]/$[recBVZ.BELEGNR]@ $[mJobHead]", true);
            // These job-level commands must come before any page. STARTPAGE is written later by
            // SUB_Kopf, only when the first output needs a page.
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mJobHead]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            // Every room record is visited, and each one decides inside SUB_loopRaum whether it
            // has anything to print. SkipRecord after each call moves the cursor on, so TestEof
            // eventually ends the loop.
            while (!HostObject.TestEof("recRaum"))
            {
                SUB_loopRaum();
                HostObject.SkipRecord("recRaum");
            }
            // Closes the last open page with its footer before the job ends.
            SUB_Fuss();
            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
			return true;
		}
        /// <summary>
        /// Called before each printed detail line. When Zeile has reached ZlMax (for example 63
        /// with the default), SUB_Fuss ends the page and resets Zeile to 0. The second test then
        /// sees 0 and starts a new page, so a single call can do both.
        /// </summary>
        private bool SUB_CheckPage()
        {
            HostObject.VariablesPush();
            if (HostObject.EvalBool("$[Zeile] >= $[ZlMax]"))
            {
                SUB_Fuss();
            }
            // Zeile is also 0 at the very start of the job, which is how the first page is opened.
            if (HostObject.EvalBool("$[Zeile] = 0"))
            {
                SUB_Kopf();
            }
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Ends the current page. mDrkFuss defaults to ZlMax on first use, so the footer resource
        /// is placed on the last line. A value of 0 or below suppresses the footer resource, but
        /// ENDPAGE is still written and the page counter still advances.
        /// </summary>
        private bool SUB_Fuss()
        {
            HostObject.VariablesPush();
            if (!HostObject.IsVar("mDrkFuss"))
            {
                HostObject.DefineVariable2("mDrkFuss", "N,2,0");
                HostObject.Set("mDrkFuss", "$[ZlMax]", true);
            }
            HostObject.Set("Zeile", "$[mDrkFuss]", true);
            if (HostObject.EvalBool("$[mDrkFuss] > 0"))
            {
                HostObject.ProcessResource("FussBericht");
            }
            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            // Seite is incremented and Zeile cleared, so the next SUB_CheckPage starts a new page
            // and SUB_Kopf picks the follow-page header.
            HostObject.Set("Seite", "$[Seite]+1", true);
            HostObject.Set("Zeile", "0", true);
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// First-page header. Each element is printed at the row taken from its mDrk variable, and
        /// a negative row suppresses it. The defaults are page number -1 (suppressed), report
        /// header 0, sender 10, features 11, address 11 and body start 20. A caller can override
        /// each one by defining the variable beforehand.
        /// </summary>
        private bool SUB_subKopf1()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0", true);
            if (HostObject.IsVar("mDrkLogo1") && HostObject.EvalBool("$[mDrkLogo1]"))
            {
                SUB_subOutLogo();
            }
            if (!HostObject.IsVar("mDrkPgNo1"))
            {
                HostObject.DefineVariable2("mDrkPgNo1", "N,2,0");
                HostObject.Set("mDrkPgNo1", "-1", true);
            }
            if (!HostObject.EvalBool("$[mDrkPgNo1] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkPgNo1]", true);
                HostObject.ProcessResource("outPgNo");
            }
            if (!HostObject.IsVar("mDrkHdr1"))
            {
                HostObject.DefineVariable2("mDrkHdr1", "N,2,0");
                HostObject.Set("mDrkHdr1", "0", true);
            }
            if (!HostObject.EvalBool("$[mDrkHdr1] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkHdr1]", true);
                HostObject.ProcessResource("KopfBericht");
            }
            if (!HostObject.IsVar("mDrkAbs1"))
            {
                HostObject.DefineVariable2("mDrkAbs1", "N,2,0");
                HostObject.Set("mDrkAbs1", "10", true);
            }
            if (!HostObject.EvalBool("$[mDrkAbs1] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkAbs1]", true);
                HostObject.ProcessResource("outAbsender");
            }
            if (!HostObject.IsVar("mDrkMrk1"))
            {
                HostObject.DefineVariable2("mDrkMrk1", "N,2,0");
                HostObject.Set("mDrkMrk1", "11", true);
            }
            if (!HostObject.EvalBool("$[mDrkMrk1] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkMrk1]", true);
                HostObject.ProcessResource("outMerkmale1");
            }
            if (!HostObject.IsVar("mDrkAdr1"))
            {
                HostObject.DefineVariable2("mDrkAdr1", "N,2,0");
                HostObject.Set("mDrkAdr1", "11", true);
            }
            if (!HostObject.EvalBool("$[mDrkAdr1] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkAdr1]", true);
                HostObject.ProcessResource("outAdresse1");
            }
            if (!HostObject.IsVar("mZlStart1"))
            {
                HostObject.DefineVariable2("mZlStart1", "N,2,0");
                HostObject.Set("mZlStart1", "20", true);
            }
            // Body output continues from mZlStart1. After this, the address lines are reloaded
            // from recADR2, so whatever recADR1 put into them is replaced.
            HostObject.Set("Zeile", "$[mZlStart1]", true);
            HostObject.Set("adrZeile1", "$[recADR2.Anrede]", true);
            HostObject.Set("adrZeile2", "$[recADR2.Name1]", true);
            HostObject.Set("adrZeile3", "$[recADR2.Name2]", true);
            HostObject.Set("adrZeile4", "$[recADR2.Branche]", true);
            HostObject.Set("adrZeile5", "$[recADR2.zuHaenden]", true);
            HostObject.Set("adrStrasse", "$[recADR2.Strasse]", true);
            HostObject.Set("adrPlzOrt", "$[recADR2.Plz] $[recADR2.Ort]", true);
            if (!HostObject.IsEmpty("recADR2.Vorname"))
            {
                HostObject.Set("adrZeile2", "$[recADR2.Vorname] $[adrZeile2]", true);
            }
            SUB_subFmtAdr1();
            // The second address is only printed when mBauleiter is true, but it is always loaded
            // and formatted above.
            if (HostObject.EvalBool("$[mBauleiter]"))
            {
                HostObject.ProcessResource("outAdresse2");
            }
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Follow-page header with the same row-variable scheme as SUB_subKopf1. Here the page
        /// number defaults to row 0, so it is shown on every follow page, and the header and
        /// features resources are KopfSeite and outMerkmale2.
        /// </summary>
        private bool SUB_subKopf2()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0", true);
            if (HostObject.IsVar("mDrkLogo2") && HostObject.EvalBool("$[mDrkLogo2]"))
            {
                SUB_subOutLogo();
            }
            if (!HostObject.IsVar("mDrkPgNo2"))
            {
                HostObject.DefineVariable2("mDrkPgNo2", "N,2,0");
                HostObject.Set("mDrkPgNo2", "0", true);
            }
            if (!HostObject.EvalBool("$[mDrkPgNo2] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkPgNo2]", true);
                HostObject.ProcessResource("outPgNo");
            }
            if (!HostObject.IsVar("mDrkHdr2"))
            {
                HostObject.DefineVariable2("mDrkHdr2", "N,2,0");
                HostObject.Set("mDrkHdr2", "0", true);
            }
            if (!HostObject.EvalBool("$[mDrkHdr2] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkHdr2]", true);
                HostObject.ProcessResource("KopfSeite");
            }
            if (!HostObject.IsVar("mDrkAbs2"))
            {
                HostObject.DefineVariable2("mDrkAbs2", "N,2,0");
                HostObject.Set("mDrkAbs2", "10", true);
            }
            if (!HostObject.EvalBool("$[mDrkAbs2] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkAbs2]", true);
                HostObject.ProcessResource("outAbsender");
            }
            if (!HostObject.IsVar("mDrkMrk2"))
            {
                HostObject.DefineVariable2("mDrkMrk2", "N,2,0");
                HostObject.Set("mDrkMrk2", "11", true);
            }
            if (!HostObject.EvalBool("$[mDrkMrk2] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkMrk2]", true);
                HostObject.ProcessResource("outMerkmale2");
            }
            if (!HostObject.IsVar("mDrkAdr2"))
            {
                HostObject.DefineVariable2("mDrkAdr2", "N,2,0");
                HostObject.Set("mDrkAdr2", "11", true);
            }
            if (!HostObject.EvalBool("$[mDrkAdr2] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkAdr2]", true);
                HostObject.ProcessResource("outAdresse1");
            }
            if (!HostObject.IsVar("mZlStart2"))
            {
                HostObject.DefineVariable2("mZlStart2", "N,2,0");
                HostObject.Set("mZlStart2", "20", true);
            }
            HostObject.Set("Zeile", "$[mZlStart2]", true);
            // Setting bNeedHdr makes the next SUB_subChkHdr repeat the KopfDetail column header on
            // the new page.
            HostObject.Set("bNeedHdr", "1", true);
            HostObject.EvalBool("$[mSumme]=0");
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Prints the logo only when option 7023 holds a non-empty value and both options 7026 and
        /// 7027 are non-zero. Otherwise it returns early, still popping the variable stack. The
        /// BITMAP command gets the left/top corner and the right/bottom corner, computed as
        /// position plus size. For example, x 1,5 and width 4 give x2 5,5.
        /// </summary>
        private bool SUB_subOutLogo()
        {
            HostObject.VariablesPush();
            HostObject.DefineRecord("recLogo", "OPTIONEN", 0, 5, HostObject.EvalString(" 7023"));
            if (HostObject.IsEmpty("recLogo.OptDataC"))
            {
                return HostObject.VariablesPop();
            }
            HostObject.DefineRecord("recLogoCX", "OPTIONEN", 0, 5, HostObject.EvalString(" 7026"));
            if (HostObject.EvalBool("($[recLogoCX.OptDataD]) = (0)"))
            {
                return HostObject.VariablesPop();
            }
            HostObject.DefineRecord("recLogoCY", "OPTIONEN", 0, 5, HostObject.EvalString(" 7027"));
            if (HostObject.EvalBool("($[recLogoCY.OptDataD]) = (0)"))
            {
                return HostObject.VariablesPop();
            }
            HostObject.DefineVariable2("mX2", "N,8,2");
            HostObject.DefineVariable2("mY2", "N,8,2");
            HostObject.DefineRecord("recLogoX", "OPTIONEN", 0, 5, HostObject.EvalString(" 7024"));
            HostObject.DefineRecord("recLogoY", "OPTIONEN", 0, 5, HostObject.EvalString(" 7025"));
            HostObject.Set("mX2", "$[recLogoX.OptDataD] + $[recLogoCX.OptDataD]", true);
            HostObject.Set("mY2", "$[recLogoY.OptDataD] + $[recLogoCY.OptDataD]", true);
            HostObject.WriteLine(HostObject.EvalString("BITMAP $[recLogoX.OptDataD];$[recLogoY.OptDataD];$[mX2];$[mY2];$[recLogo.OptDataC]"));
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Starts a physical page: STARTPAGE, then the device for the first page or for follow
        /// pages chosen by Seite, then CALCBORDER, then the matching header routine. It must only
        /// run when Zeile is 0, which is what its callers test.
        /// </summary>
        private bool SUB_Kopf()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0", true);
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            if (HostObject.EvalBool("$[Seite] = 1"))
            {
                HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice1]"));
            }
            else
            {
                HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice2]"));
            }
            HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));
            if (HostObject.EvalBool("$[Seite] = 1"))
            {
                SUB_subKopf1();
            }
            else
            {
                SUB_subKopf2();
            }
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Draws a filled band one row high behind row Zeile. Its top is RandY plus cyZeile times
        /// Zeile. With the defaults and Zeile 10, that is 0,80 plus 10 times 2,54/6, about 5,03.
        /// RandX and SizeX give its left edge and width.
        /// </summary>
        private bool SUB_subFill()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mFillStart", "d,8,2");
            HostObject.DefineVariable2("mFillCY", "d,8,2");
            HostObject.Set("mFillStart", " $[RandY] + ($[cyZeile] * $[Zeile])", true);
            HostObject.Set("mFillCY", "$[cyZeile]", true);
            HostObject.WriteLine(HostObject.EvalString("RGBFILL $[RandX];$[mFillStart];$[SizeX];$[mFillCY];14211288"));
            return HostObject.VariablesPop();
        }
        private bool SUB_subFmtAdr1()
        {
            HostObject.VariablesPush();
            // Four passes are the most needed to move a line from slot 1 to slot 5. Each pass
            // shifts only while slot 5 is still empty.
            for (int b = 0; b < 4; b++)
            {
                if (HostObject.IsEmpty("adrZeile5"))
                {
                    HostObject.Set("adrZeile5", "$[adrZeile4]", true);
                    HostObject.Set("adrZeile4", "$[adrZeile3]", true);
                    HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                    HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                    HostObject.Set("adrZeile1", "", true);
                }
            }
            // The later loops repeat the same shift for slots 4, 3 and 2 with one pass fewer each
            // time. This closes gaps that remain above the lowest filled line.
            for (int c = 0; c < 3; c++)
            {
                if (HostObject.IsEmpty("adrZeile4"))
                {
                    HostObject.Set("adrZeile4", "$[adrZeile3]", true);
                    HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                    HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                    HostObject.Set("adrZeile1", "", true);
                }
            }
            for (int d = 0; d < 2; d++)
            {
                if (HostObject.IsEmpty("adrZeile3"))
                {
                    HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                    HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                    HostObject.Set("adrZeile1", "", true);
                }
            }
            if (HostObject.IsEmpty("adrZeile2"))
            {
                HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                HostObject.Set("adrZeile1", "", true);
            }
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Prints the KopfDetail column header once per page, before the first detail output. If
        /// fewer than ten rows remain (Zeile at least 53 with ZlMax 63), the page is ended first so
        /// the header is not left alone at the bottom of a page.
        /// </summary>
        private bool SUB_subChkHdr()
        {
            HostObject.VariablesPush();
            if (!HostObject.EvalBool("$[bNeedHdr]"))
            {
                return HostObject.VariablesPop();
            }
            if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax] - 10)"))
            {
                SUB_Fuss();
            }
            if (HostObject.EvalBool("$[Zeile] = 0"))
            {
                SUB_Kopf();
            }
            HostObject.ProcessResource("KopfDetail");
            // Clearing bNeedHdr stops the header from repeating until SUB_subKopf2 sets the flag
            // again on a follow page.
            HostObject.Set("bNeedHdr", " 0", true);
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Range test for a chain number, inclusive at both ends. The first match sets mHasData for
        /// SUB_loopRaum and calls BreakRecord, because one hit is enough.
        /// </summary>
        private bool SUB_loopTestMass()
        {
            HostObject.VariablesPush();
            if (HostObject.EvalBool("($[recTestMass.AmNr]) < ($[nVonMass])"))
            {
                return HostObject.VariablesPop();
            }
            if (HostObject.EvalBool("($[recTestMass.AmNr]) > ($[nBisMass])"))
            {
                return HostObject.VariablesPop();
            }
            HostObject.Set("mHasData", "1", true);
            HostObject.BreakRecord("recTestMass");
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Prints one further text line of a measurement chain. cMassGehalt is cleared when the
        /// record has no value, so text from the previous line is not shown again.
        /// </summary>
        private bool SUB_loopMassText()
        {
            HostObject.VariablesPush();
            if (HostObject.EvalBool("$[recMassText.HASVALUE]"))
            {
                HostObject.Set("cMassGehalt", "$[recMassText.VALUE]", true);
            }
            else
            {
                HostObject.Set("cMassGehalt", "", true);
            }
            SUB_CheckPage();
            SUB_subChkHdr();
            HostObject.ProcessResource("outloopMassTex");
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Prints one position linked to the current chain. It looks up the position record through
        /// the reference key and the construction section through the first 20 characters of BaRef,
        /// both behind the document key.
        /// </summary>
        private bool SUB_loopPosRef()
        {
            HostObject.VariablesPush();
            HostObject.DefineRecord("recBelPos", "TMPBELTREE", 3, 24, HostObject.EvalString("$[FltKey<18]$[recPosRef.PosRefKey]"));
            HostObject.DefineRecord("recBauAb", "BELBAUABSCHNITTE", 0, 38, HostObject.EvalString("$[FltKey<18]$[recPosRef.BaRef<20]"));
            SUB_CheckPage();
            SUB_subChkHdr();
            HostObject.ProcessResource("outloopPosRef");
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Prints one chain in the inclusive range nVonMass to nBisMass. The first text record is
        /// printed together with the chain line, the remaining text records follow through
        /// SUB_loopMassText, and linked positions are printed only when bMitPos is true.
        /// </summary>
        private bool SUB_loopMasskette()
        {
            HostObject.VariablesPush();
            if (HostObject.EvalBool("($[recMass.AmNr]) < ($[nVonMass])"))
            {
                return HostObject.VariablesPop();
            }
            if (HostObject.EvalBool("($[recMass.AmNr]) > ($[nBisMass])"))
            {
                return HostObject.VariablesPop();
            }
            HostObject.DefineRecord("recBauteil", "BELRAUM", 0, 30, HostObject.EvalString("$[FltKey<18]$[recMass.RaumNr<6]$[recMass.Bauteil<6]"));
            // The text key is the 18-character document key, the literal 9 and the 6-character
            // chain reference key, 25 characters in all.
            HostObject.DefineRecord("recMassText", "TMPBELTXTLNS", 0, 25, HostObject.EvalString("$[FltKey<18]9$[recMass.AmRefKey<6]"));
            HostObject.DefineVariable2("cMassGehalt", "C,12,0");
            if (HostObject.EvalBool("$[recMassText.HASVALUE]"))
            {
                HostObject.Set("cMassGehalt", "$[recMassText.VALUE]", true);
            }
            SUB_CheckPage();
            SUB_subChkHdr();
            HostObject.ProcessResource("outloopMassket");
            // Skips the text record already printed by outloopMassket, so the loop below starts
            // with the second text line.
            HostObject.SkipRecord("recMassText");
            while (!HostObject.TestEof("recMassText"))
            {
                SUB_loopMassText();
                HostObject.SkipRecord("recMassText");
            }
            if (!HostObject.EvalBool("$[bMitPos]"))
            {
                return HostObject.VariablesPop();
            }
            HostObject.DefineRecord("recPosRef", "AUFMASSREFERENZ", 1, 24, HostObject.EvalString("$[FltKey<18]$[recMass.AmRefKey<6]"));
            while (!HostObject.TestEof("recPosRef"))
            {
                SUB_loopPosRef();
                HostObject.SkipRecord("recPosRef");
            }
            return HostObject.VariablesPop();
        }
        /// <summary>
        /// Handles one room in two passes over the same chain key. The first pass only tests
        /// whether any chain is in range, and an empty room returns before anything is printed. The
        /// second pass prints the chains.
        /// </summary>
        private bool SUB_loopRaum()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mHasData", "L,1,0");
            HostObject.DefineRecord("recTestMass", "BELEGMASSKETTENREFERENZ", 3, 24, HostObject.EvalString("$[FltKey<18]$[recRaum.RaumNr<6]"));
            while (!HostObject.TestEof("recTestMass"))
            {
                SUB_loopTestMass();
                HostObject.SkipRecord("recTestMass");
            }
            if (!HostObject.EvalBool("$[mHasData]"))
            {
                return HostObject.VariablesPop();
            }
            // The room label falls back to (keine Bezeichnung) when Bez1 is empty, and the room
            // number is put in front when present. For example, 101 and Kitchen give 101 Kitchen.
            HostObject.DefineVariable2("cRaumBez", "C,200,0");
            if (HostObject.IsEmpty("recRaum.Bez1"))
            {
                HostObject.Set("cRaumBez", "(keine Bezeichnung)", true);
            }
            else
            {
                HostObject.Set("cRaumBez", "$[recRaum.Bez1]", true);
            }
            if (!HostObject.IsEmpty("recRaum.RaumNr"))
            {
                HostObject.Set("cRaumBez", "$[recRaum.RaumNr] $[cRaumBez]", true);
            }
            // With bFormFeed set, a room starts on a new page when bNeedHdr is 0, meaning a detail
            // header has already been printed on the current page. A fresh page, where bNeedHdr is
            // 1, is kept.
            if (HostObject.EvalBool("$[bFormFeed] & ($[bNeedHdr] = 0)"))
            {
                SUB_Fuss();
            }
            SUB_CheckPage();
            SUB_subChkHdr();
            HostObject.ProcessResource("outloopRaum");
            // recMass reuses the key of recTestMass, so the printing pass sees the same chains
            // that the test pass checked.
            HostObject.DefineRecord("recMass", "BELEGMASSKETTENREFERENZ", 3, 24, HostObject.EvalString("$[FltKey<18]$[recRaum.RaumNr<6]"));
            while (!HostObject.TestEof("recMass"))
            {
                SUB_loopMasskette();
                HostObject.SkipRecord("recMass");
            }
            return HostObject.VariablesPop();
        }
    }
}
