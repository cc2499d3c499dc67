/*
 * Builds one print job through an IReportHost for the address record selected by mNo. Execute
 * defines counters, layout defaults and lookup records, formats the address block, writes the job
 * start and first page head, then runs up to five optional sections before the closing footer and
 * ENDJOB. State is shared only through host variables: Zeile is the current line, Seite the page
 * number, and HeaderType and LastHeader track the active section header. Every item row passes
 * through SUB_CheckPage, which ends a page with SUB_Fuss and opens the next with SUB_Kopf. Each
 * routine brackets its work with VariablesPush and returns the result of VariablesPop, on early
 * returns too.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
	/// <summary>
	/// Report module whose only entry point is Execute; the private SUB_ routines share state only
	/// through host variables, not C# fields.
	/// </summary>
	public class rp0120_xbs : IReportModule
	{
		/// <summary>
		/// Must be set by the caller before Execute runs, since every method reads and writes
		/// report state only through it.
		/// </summary>
		public IReportHost HostObject { get; set; }

		public rp0120_xbs()
		{
		}

		/// <summary>
		/// Runs the report in a fixed order: state and records, the address, job start, first-page
		/// head, intro resources, the five sections and the closing footer. Returns true whatever
		/// the host calls report.
		/// </summary>
		public bool Execute()
		{
		
			// Seite counts pages from 1 and Zeile is the line within the current page; SUB_Kopf
			// and SUB_Fuss reset and advance both.
			HostObject.DefineVariable2("Seite", "s,2,0");
			HostObject.DefineVariable2("Zeile", "s,2,0");
			HostObject.DefineVariable2("Heute", "D,10,0");
			HostObject.DefineVariable2("mSumme", "d,8,2");
			HostObject.Set("Seite", "1", true);
			HostObject.Set("Zeile", "0", true);
			HostObject.Set("Heute", "H", true);
			// SpaceToChk is how many lines the next SUB_CheckPage call must fit; 1 means one
			// ordinary row, and SUB_CheckPage puts it back to 1 after every check.
			HostObject.DefineVariable2("SpaceToChk", "N,2,0");
			HostObject.Set("SpaceToChk", "1", true);
			// HeaderType 0 means no section header, and each section sets its own number.
			// LastHeader -1 matches no type, so the first header on a page is not skipped.
			HostObject.DefineVariable2("HeaderType", "N,2,0");
			HostObject.Set("HeaderType", "0", true);
			HostObject.DefineVariable2("LastHeader", "N,2,0");
			HostObject.Set("LastHeader", "-1", true);
			// Layout values are defined only when missing, so a caller that already defined
			// cyZeile, ZlMax, RandX, RandY or SizeX keeps its own values.
			if (!HostObject.IsVar("cyZeile"))
			{
			HostObject.DefineVariable2("cyZeile", "N,8,4");
			HostObject.Set("cyZeile", " 2,54/6", true);
			}
			// ZlMax is the page's line limit; with the default 63 and SpaceToChk 1, SUB_CheckPage
			// breaks the page once Zeile reaches 63.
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
			// Lookup records are loaded once up front for the output resources to read; each key
			// string goes through EvalString before the lookup.
			HostObject.DefineRecord("recEIG", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("01"));
			HostObject.DefineRecord("recSTEURNR", "OPTIONEN", 0, 5, HostObject.EvalString(" 6110"));
			HostObject.DefineRecord("recUSTIDNR", "OPTIONEN", 0, 5, HostObject.EvalString(" 6112"));
			HostObject.DefineRecord("recWKZ", "WAEHRUNGEN", 0, 6, HostObject.EvalString("EUR "));
			HostObject.DefineRecord("recIBAN1", "OPTIONEN", 0, 5, HostObject.EvalString(" 5221  "));
			HostObject.DefineRecord("recIBAN2", "OPTIONEN", 0, 5, HostObject.EvalString(" 5223  "));
			HostObject.DefineRecord("recGF5215", "OPTIONEN", 0, 5, HostObject.EvalString(" 5215  "));
			HostObject.DefineRecord("recAG5217", "OPTIONEN", 0, 5, HostObject.EvalString(" 5217  "));
			HostObject.DefineRecord("recHR5216", "OPTIONEN", 0, 5, HostObject.EvalString(" 5216  "));
			HostObject.DefineVariable2("cWKZ", "C,6,0");
			// Uses the currency's Zeichen field and falls back to Kuerzel when Zeichen is empty.
			if (HostObject.IsEmpty("recWKZ.Zeichen"))
			{
			HostObject.Set("cWKZ", "$[recWKZ.Kuerzel]", true);
			}
			else
			{
			HostObject.Set("cWKZ", "$[recWKZ.Zeichen]", true);
			}
			// mNo is not defined in this class; its value selects the recipient, and every section
			// query later keys on recDest.DESTDEBNR.
			HostObject.DefineRecord("recDest", "ADRESSSTAMM", 0, 15, HostObject.EvalString("$[mNo<15]"));
			// The seven address slots are defined here because SUB_subAdressFmt only sets them.
			HostObject.DefineVariable2("mAdrZeile1", "C,50,0");
			HostObject.DefineVariable2("mAdrZeile2", "C,50,0");
			HostObject.DefineVariable2("mAdrZeile3", "C,50,0");
			HostObject.DefineVariable2("mAdrZeile4", "C,50,0");
			HostObject.DefineVariable2("mAdrZeile5", "C,50,0");
			HostObject.DefineVariable2("mAdrZeile6", "C,50,0");
			HostObject.DefineVariable2("mAdrZeile7", "C,50,0");
			SUB_subAdressFmt();
			// Job lines go out before the first SUB_Kopf, which writes STARTPAGE; mDocName is read
			// here but not defined in this class.
			HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
			HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mDocName]"));
			HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
			SUB_Kopf();
			HostObject.ProcessResource("outBetreff");
			// The salutation resource is skipped when the recipient has no BrAnrede.
			if (!HostObject.IsEmpty("recDest.BrAnrede"))
			{
			HostObject.ProcessResource("outBrAnrede");
			}
			HostObject.ProcessResource("outVortext");
			// Sections print in this order, and each returns early when its b flag is false or its
			// query finds no rows.
			SUB_subPartner();
			SUB_subAnlagen();
			SUB_subBelege();
			SUB_subWartung();
			SUB_subMBerichte();
			// Closes the last page; without this call the final footer and ENDPAGE would be
			// missing before ENDJOB.
			SUB_Fuss();
			HostObject.WriteLine(HostObject.EvalString("ENDJOB"));

			return true;
		}

		/// <summary>
		/// Page-break guard called before each item row. It breaks when Zeile &gt;= ZlMax + 1 -
		/// SpaceToChk: with ZlMax 63 the limit is 63 for SpaceToChk 1, and 57 for the 7 that
		/// SUB_subHeader asks for, so a header needs seven free lines.
		/// </summary>
		private bool SUB_CheckPage()
		{
			HostObject.VariablesPush();
			if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax] + (1 - $[SpaceToChk]))"))
			{
			SUB_Fuss();
			}
			// SUB_Fuss always leaves Zeile at 0, so a break runs footer and new page head in the
			// same call.
			if (HostObject.EvalBool("$[Zeile] = 0"))
			{
			SUB_Kopf();
			}
			// Resets the lookahead so a header's larger request applies to this one check only.
			HostObject.Set("SpaceToChk", "1", true);
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Finishes the current page: prints FussBericht at line mDrkFuss, writes ENDPAGE, then
		/// advances Seite and resets Zeile and LastHeader for the next SUB_Kopf.
		/// </summary>
		private bool SUB_Fuss()
		{
			HostObject.VariablesPush();
			// mDrkFuss defaults to ZlMax on first use; a value of 0 or less still writes ENDPAGE
			// and updates the counters, but drops the footer resource.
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
			HostObject.Set("Seite", "$[Seite]+1", true);
			HostObject.Set("Zeile", "0", true);
			// With LastHeader back at -1, SUB_subHeader prints the active section header again on
			// the next page.
			HostObject.Set("LastHeader", "-1", true);
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// First-page head. Each element has a row variable defaulted on first use (page number -1,
		/// header 0, sender 10, marker and address 11, body start 20); a negative row suppresses
		/// that element, and Zeile moves to the row before its resource prints. It ends with Zeile
		/// at mZlStart1, where body rows begin.
		/// </summary>
		private bool SUB_subKopf1()
		{
			HostObject.VariablesPush();
			HostObject.Set("Zeile", "0", true);
			if (HostObject.IsVar("bLogo1")
				&& HostObject.EvalBool("$[bLogo1]"))
			{
			SUB_subOutLogo();
			}
			// The -1 default hides the page number on page one unless a caller defines mDrkPgNo1
			// itself.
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
			// mDrkMrk1 only moves Zeile and prints nothing; the address step right after moves
			// Zeile again unless mDrkAdr1 is negative.
			if (!HostObject.EvalBool("$[mDrkMrk1] < 0"))
			{
			HostObject.Set("Zeile", "$[mDrkMrk1]", true);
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
			HostObject.Set("Zeile", "$[mZlStart1]", true);
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Head for later pages, built like SUB_subKopf1 from its own ...2 variables. Differences:
		/// the page number defaults to row 0 and so prints, KopfSeite replaces KopfBericht, the
		/// address row only positions Zeile without outAdresse1, and outBetreff prints at
		/// mZlStart2.
		/// </summary>
		private bool SUB_subKopf2()
		{
			HostObject.VariablesPush();
			HostObject.Set("Zeile", "0", true);
			if (HostObject.IsVar("bLogo2")
				&& HostObject.EvalBool("$[bLogo2]"))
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
			}
			if (!HostObject.IsVar("mDrkAdr2"))
			{
			HostObject.DefineVariable2("mDrkAdr2", "N,2,0");
			HostObject.Set("mDrkAdr2", "11", true);
			}
			if (!HostObject.EvalBool("$[mDrkAdr2] < 0"))
			{
			HostObject.Set("Zeile", "$[mDrkAdr2]", true);
			}
			if (!HostObject.IsVar("mZlStart2"))
			{
			HostObject.DefineVariable2("mZlStart2", "N,2,0");
			HostObject.Set("mZlStart2", "20", true);
			}
			HostObject.Set("Zeile", "$[mZlStart2]", true);
			HostObject.ProcessResource("outBetreff");
			HostObject.EvalBool("$[mSumme]=0");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Draws the logo from option records: a text value from 7023 and numeric values from 7024
		/// to 7027. Returns without drawing when the text is empty or either size value is 0.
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
			// BITMAP takes two corners, so the far corner is origin plus size; for example X 2
			// with width 5 gives mX2 7.
			HostObject.Set("mX2", "$[recLogoX.OptDataD] + $[recLogoCX.OptDataD]", true);
			HostObject.Set("mY2", "$[recLogoY.OptDataD] + $[recLogoCY.OptDataD]", true);
			HostObject.WriteLine(HostObject.EvalString("BITMAP $[recLogoX.OptDataD];$[recLogoY.OptDataD];$[mX2];$[mY2];$[recLogo.OptDataC]"));
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints the current section's header after asking SUB_CheckPage for seven free lines. If
		/// that check breaks the page, the new page's SUB_Kopf already calls this routine and sets
		/// LastHeader, so the equality test below then skips a second copy.
		/// </summary>
		private bool SUB_subHeader()
		{
			HostObject.VariablesPush();
			if (HostObject.EvalBool("($[HeaderType]) = (0)"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.Set("SpaceToChk", "7", true);
			SUB_CheckPage();
			if (HostObject.EvalBool("($[HeaderType]) = ($[LastHeader])"))
			{
			return HostObject.VariablesPop();
			}
			// Types 1 to 5 map to outHeader1 to outHeader5; any other nonzero type prints nothing
			// but is still stored in LastHeader.
			if (HostObject.EvalBool("($[HeaderType]) = (1)"))
			{
			HostObject.ProcessResource("outHeader1");
			}
			if (HostObject.EvalBool("($[HeaderType]) = (2)"))
			{
			HostObject.ProcessResource("outHeader2");
			}
			if (HostObject.EvalBool("($[HeaderType]) = (3)"))
			{
			HostObject.ProcessResource("outHeader3");
			}
			if (HostObject.EvalBool("($[HeaderType]) = (4)"))
			{
			HostObject.ProcessResource("outHeader4");
			}
			if (HostObject.EvalBool("($[HeaderType]) = (5)"))
			{
			HostObject.ProcessResource("outHeader5");
			}
			HostObject.Set("LastHeader", "$[HeaderType]", true);
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Starts a page: STARTPAGE, the device line (mDevice1 on page one, mDevice2 after),
		/// CALCBORDER, the page-specific head, then the active section header. The head routine
		/// leaves Zeile at the body start, where SUB_subHeader continues.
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
			SUB_subHeader();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Computes a band one line high at the current row: top = RandY + cyZeile * Zeile, left
		/// RandX, width SizeX. For example RandY 0.8, cyZeile 0.5 and Zeile 10 put the top at 5.8.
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

		private bool SUB_subAdrVerdich()
		{
			HostObject.VariablesPush();
			if (HostObject.IsEmpty("mAdrZeile1"))
			{
			HostObject.Set("mAdrZeile1", "$[mAdrZeile2]", true);
			HostObject.Set("mAdrZeile2", "$[mAdrZeile3]", true);
			HostObject.Set("mAdrZeile3", "$[mAdrZeile4]", true);
			HostObject.Set("mAdrZeile4", "$[mAdrZeile5]", true);
			HostObject.Set("mAdrZeile5", "$[mAdrZeile6]", true);
			HostObject.Set("mAdrZeile6", "$[mAdrZeile7]", true);
			HostObject.Set("mAdrZeile7", "", true);
			}
			if (HostObject.IsEmpty("mAdrZeile2"))
			{
			HostObject.Set("mAdrZeile2", "$[mAdrZeile3]", true);
			HostObject.Set("mAdrZeile3", "$[mAdrZeile4]", true);
			HostObject.Set("mAdrZeile4", "$[mAdrZeile5]", true);
			HostObject.Set("mAdrZeile5", "$[mAdrZeile6]", true);
			HostObject.Set("mAdrZeile6", "$[mAdrZeile7]", true);
			HostObject.Set("mAdrZeile7", "", true);
			}
			if (HostObject.IsEmpty("mAdrZeile3"))
			{
			HostObject.Set("mAdrZeile3", "$[mAdrZeile4]", true);
			HostObject.Set("mAdrZeile4", "$[mAdrZeile5]", true);
			HostObject.Set("mAdrZeile5", "$[mAdrZeile6]", true);
			HostObject.Set("mAdrZeile6", "$[mAdrZeile7]", true);
			HostObject.Set("mAdrZeile7", "", true);
			}
			if (HostObject.IsEmpty("mAdrZeile4"))
			{
			HostObject.Set("mAdrZeile4", "$[mAdrZeile5]", true);
			HostObject.Set("mAdrZeile5", "$[mAdrZeile6]", true);
			HostObject.Set("mAdrZeile6", "$[mAdrZeile7]", true);
			HostObject.Set("mAdrZeile7", "", true);
			}
			if (HostObject.IsEmpty("mAdrZeile5"))
			{
			HostObject.Set("mAdrZeile5", "$[mAdrZeile6]", true);
			HostObject.Set("mAdrZeile6", "$[mAdrZeile7]", true);
			HostObject.Set("mAdrZeile7", "", true);
			}
			if (HostObject.IsEmpty("mAdrZeile6"))
			{
			HostObject.Set("mAdrZeile6", "$[mAdrZeile7]", true);
			HostObject.Set("mAdrZeile7", "", true);
			}
			return HostObject.VariablesPop();
		}

		private bool SUB_subAdressFmt()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("mPlz", "C,8,0");
			HostObject.Set("mPlz", "$[recDest.Plz]", true);
			HostObject.DefineVariable2("mVorname", "C,50,0");
			HostObject.Set("mVorname", "$[recDest.VorName]", true);
			HostObject.Set("mAdrZeile1", "$[recDest.Name1]", true);
			HostObject.Set("mAdrZeile2", "$[recDest.Name2]", true);
			HostObject.Set("mAdrZeile3", "$[recDest.Branche]", true);
			HostObject.Set("mAdrZeile4", "$[recDest.zuHaenden]", true);
			HostObject.Set("mAdrZeile5", "$[recDest.Strasse]", true);
			HostObject.Set("mAdrZeile6", "$[mPlz] $[recDest.Ort]", true);
			HostObject.Set("mAdrZeile7", "$[recDest.LandName]", true);
			if (!HostObject.IsEmpty("recDest.VorName"))
			{
			HostObject.Set("mAdrZeile1", "$[recDest.VorName] $[mAdrZeile1]", true);
			}
			// Repeated because a single SUB_subAdrVerdich pass can leave a gap where empty lines
			// follow one another.
			SUB_subAdrVerdich();
			SUB_subAdrVerdich();
			SUB_subAdrVerdich();
			SUB_subAdrVerdich();
			if (HostObject.IsEmpty("mAdrZeile7") && !HostObject.IsEmpty("recDest.Anrede"))
			{
			HostObject.Set("mAdrZeile7", "$[mAdrZeile6]", true);
			HostObject.Set("mAdrZeile6", "$[mAdrZeile5]", true);
			HostObject.Set("mAdrZeile5", "$[mAdrZeile4]", true);
			HostObject.Set("mAdrZeile4", "$[mAdrZeile3]", true);
			HostObject.Set("mAdrZeile3", "$[mAdrZeile2]", true);
			HostObject.Set("mAdrZeile2", "$[mAdrZeile1]", true);
			HostObject.Set("mAdrZeile1", "$[recDest.Anrede]", true);
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints one row from recBelege, or nothing when the row fails a filter: BELEGART below 0,
		/// above 40 or equal to 20, or an empty BELEGNR, TAG, MONAT or JAHR.
		/// </summary>
		private bool SUB_loopBelege()
		{
			HostObject.VariablesPush();
			if (HostObject.EvalBool("($[recBelege.BELEGART]) < (0)"))
			{
			return HostObject.VariablesPop();
			}
			if (HostObject.EvalBool("($[recBelege.BELEGART]) > (40)"))
			{
			return HostObject.VariablesPop();
			}
			if (HostObject.EvalBool("($[recBelege.BELEGART]) = (20)"))
			{
			return HostObject.VariablesPop();
			}
			if (HostObject.IsEmpty("recBelege.BELEGNR"))
			{
			return HostObject.VariablesPop();
			}
			if (HostObject.IsEmpty("recBelege.TAG"))
			{
			return HostObject.VariablesPop();
			}
			if (HostObject.IsEmpty("recBelege.MONAT"))
			{
			return HostObject.VariablesPop();
			}
			if (HostObject.IsEmpty("recBelege.JAHR"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.DefineRecord("recBelArt", "BELEGARTEN", 0, 2, HostObject.EvalString("$[recBelege.BELEGART>2]"));
			// With bHideOld, rows whose JAHR is more than 10 below $[Heute>4] are dropped, and
			// rows whose type record lacks the Rechnung flag are dropped when more than 6 below.
			// If $[Heute>4] gives 2024, a 2017 row is hidden without Rechnung and kept with it.
			if (HostObject.EvalBool("$[bHideOld]"))
			{
			if (HostObject.EvalBool("($[recBelege.JAHR]) < ($[Heute>4] - 10)"))
			{
			return HostObject.VariablesPop();
			}
			// When no BELEGARTEN row is found for the type, only the 10-year rule applies.
			if (!HostObject.TestEof("recBelArt")
				&& !HostObject.EvalBool("$[recBelArt.Rechnung]")
				&& HostObject.EvalBool("($[recBelege.JAHR]) < ($[Heute>4] - 6)"))
			{
			return HostObject.VariablesPop();
			}
			}
			SUB_CheckPage();
			HostObject.ProcessResource("outBelegKopf");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Document section with HeaderType 1: queries BELEGVERZEICHNIS by the recipient's
		/// DESTDEBNR and hands each record to SUB_loopBelege.
		/// </summary>
		private bool SUB_subBelege()
		{
			HostObject.VariablesPush();
			if (!HostObject.EvalBool("$[bBelege]"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.DefineRecord("recBelege", "BELEGVERZEICHNIS", 5, 15, HostObject.EvalString("$[recDest.DESTDEBNR<15]"));
			if (HostObject.TestEof("recBelege"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.Set("HeaderType", "1", true);
			// On a page that already has lines the header prints now; at Zeile 0 the first
			// SUB_CheckPage opens a page whose SUB_Kopf prints the header for the type just set.
			if (HostObject.EvalBool("$[Zeile] > 0"))
			{
			SUB_subHeader();
			}
			// SkipRecord follows every item, including filtered ones, so the cursor advances even
			// when SUB_loopBelege prints nothing.
			while (!HostObject.TestEof("recBelege"))
			{
			SUB_loopBelege();
			HostObject.SkipRecord("recBelege");
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints one order with a label from Art (0 and 1 have their own, any other value keeps
		/// Reparaturauftrag) and mExtern set from MfrStatus &gt; 0. With bHideOld, orders whose
		/// Datum value is more than 6 below $[Heute&gt;4] are skipped.
		/// </summary>
		private bool SUB_loopWartung()
		{
			HostObject.VariablesPush();
			if (HostObject.EvalBool("$[bHideOld]") && HostObject.EvalBool("($[recWartung.Datum>4]) < ($[Heute>4] - 6)"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.DefineVariable2("mAuftrArt", "C,40,0");
			HostObject.Set("mAuftrArt", "Reparaturauftrag", true);
			if (HostObject.EvalBool("($[recWartung.Art]) = (0)"))
			{
			HostObject.Set("mAuftrArt", "Wartung (klein)", true);
			}
			if (HostObject.EvalBool("($[recWartung.Art]) = (1)"))
			{
			HostObject.Set("mAuftrArt", "Wartung (groß)", true);
			}
			HostObject.DefineVariable2("mExtern", "C,40,0");
			HostObject.Set("mExtern", "nein", true);
			if (HostObject.EvalBool("($[recWartung.MfrStatus]) > (0)"))
			{
			HostObject.Set("mExtern", "MFR-Portal", true);
			}
			SUB_CheckPage();
			HostObject.ProcessResource("outWartung");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Section with HeaderType 2 over WARTUNGSAUFTRAEGE for the recipient, with the same header
		/// and loop pattern as SUB_subBelege.
		/// </summary>
		private bool SUB_subWartung()
		{
			HostObject.VariablesPush();
			if (!HostObject.EvalBool("$[bWartung]"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.DefineRecord("recWartung", "WARTUNGSAUFTRAEGE", 12, 15, HostObject.EvalString("$[recDest.DESTDEBNR<15]"));
			if (HostObject.TestEof("recWartung"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.Set("HeaderType", "2", true);
			if (HostObject.EvalBool("$[Zeile] > 0"))
			{
			SUB_subHeader();
			}
			while (!HostObject.TestEof("recWartung"))
			{
			SUB_loopWartung();
			HostObject.SkipRecord("recWartung");
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints one row from recAnlage unless its Nr is empty.
		/// </summary>
		private bool SUB_loopAnlagen()
		{
			HostObject.VariablesPush();
			if (HostObject.IsEmpty("recAnlage.Nr"))
			{
			return HostObject.VariablesPop();
			}
			SUB_CheckPage();
			HostObject.ProcessResource("outAnlage");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Loads the object's recStandort and walks its recAnlage rows by Ident; the object prints
		/// no row of its own, so an object without rows adds nothing to the output.
		/// </summary>
		private bool SUB_loopObjekte()
		{
			HostObject.VariablesPush();
			if (HostObject.IsEmpty("recObjekt.Nr"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.DefineRecord("recStandort", "ADRESSSTAMM", 0, 15, HostObject.EvalString("$[recObjekt.Standort<15]"));
			HostObject.DefineRecord("recAnlage", "WARTUNGSANLAGEN", 2, 8, HostObject.EvalString("$[recObjekt.Ident>8]"));
			while (!HostObject.TestEof("recAnlage"))
			{
			SUB_loopAnlagen();
			HostObject.SkipRecord("recAnlage");
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Section with HeaderType 3: an outer loop over WARTUNGSOBJEKTE for the recipient, each
		/// object expanding through SUB_loopObjekte into SUB_loopAnlagen rows.
		/// </summary>
		private bool SUB_subAnlagen()
		{
			HostObject.VariablesPush();
			if (!HostObject.EvalBool("$[bAnlagen]"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.DefineRecord("recObjekt", "WARTUNGSOBJEKTE", 2, 15, HostObject.EvalString("$[recDest.DESTDEBNR<15]"));
			if (HostObject.TestEof("recObjekt"))
			{
			return HostObject.VariablesPop();
			}
            HostObject.Set("HeaderType", "3", true);
			if (HostObject.EvalBool("$[Zeile] > 0"))
			{
			SUB_subHeader();
			}
			while (!HostObject.TestEof("recObjekt"))
			{
			SUB_loopObjekte();
			HostObject.SkipRecord("recObjekt");
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints one report from recMTB. DATATEXT is looked up in VIRTUELLES_DATUM to get the year
		/// for the bHideOld cutoff of 6, and two MONTEURBERICHTE records keyed by prefix 11 or 30
		/// plus BERINR are loaded for outMTB.
		/// </summary>
		private bool SUB_loopMTB()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("mTagzahl", "C,20,0");
			HostObject.Set("mTagzahl", "$[recMTB.DATATEXT<20]", true);
			HostObject.DefineRecord("recTagzahl", "VIRTUELLES_DATUM", 0, 5, HostObject.EvalString("$[mTagzahl>5]"));
			if (HostObject.EvalBool("$[bHideOld]") && HostObject.EvalBool("($[recTagzahl.Jahr]) < ($[Heute>4] - 6)"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.DefineRecord("recStatus", "MONTEURBERICHTE", 1, 10, HostObject.EvalString("11$[recMTB.BERINR<8]"));
			HostObject.DefineRecord("recBetreff", "MONTEURBERICHTE", 1, 10, HostObject.EvalString("30$[recMTB.BERINR<8]"));
			SUB_CheckPage();
			HostObject.ProcessResource("outMTB");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Section with HeaderType 4; the list query keys on prefix 10 plus DESTDEBNR in the same
		/// table that SUB_loopMTB reads with other prefixes.
		/// </summary>
		private bool SUB_subMBerichte()
		{
			HostObject.VariablesPush();
			if (!HostObject.EvalBool("$[bMTBs]"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.DefineRecord("recMTB", "MONTEURBERICHTE", 3, 17, HostObject.EvalString("10$[recDest.DESTDEBNR<15]"));
			if (HostObject.TestEof("recMTB"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.Set("HeaderType", "4", true);
			if (HostObject.EvalBool("$[Zeile] > 0"))
			{
			SUB_subHeader();
			}
			while (!HostObject.TestEof("recMTB"))
			{
			SUB_loopMTB();
			HostObject.SkipRecord("recMTB");
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Partner rows have no filter: every record gets a page check and outPartner.
		/// </summary>
		private bool SUB_loopPartner()
		{
			HostObject.VariablesPush();
			SUB_CheckPage();
			HostObject.ProcessResource("outPartner");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Section with HeaderType 5, run first among the sections; its query key is DESTDEBNR
		/// followed by 21.
		/// </summary>
		private bool SUB_subPartner()
		{
			HostObject.VariablesPush();
			if (!HostObject.EvalBool("$[bPartner]"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.DefineRecord("recPartner", "ADRESSSTAMM", 12, 17, HostObject.EvalString("$[recDest.DESTDEBNR<15]21"));
			if (HostObject.TestEof("recPartner"))
			{
			return HostObject.VariablesPop();
			}
			HostObject.Set("HeaderType", "5", true);
			if (HostObject.EvalBool("$[Zeile] > 0"))
			{
			SUB_subHeader();
			}
			while (!HostObject.TestEof("recPartner"))
			{
			SUB_loopPartner();
			HostObject.SkipRecord("recPartner");
			}
			return HostObject.VariablesPop();
		}

	}
}
