/*
 * Produces a paginated report for one document by driving the IReportHost. Execute declares layout
 * and option variables, opens records keyed from FltKey, formats two address blocks and writes the
 * device commands for the first page. It then walks every recPOS row and hands it to
 * SUB_loopBELEG, which picks a SUB_ routine by the row's VKZ letter; that routine fills display
 * variables and calls ProcessResource. All routines share host-held state rather than C# fields:
 * the line counter Zeile against ZlMax, the page number Seite, the header flags bNeedHdr and
 * bNeedTHdr, and the running total nEndSumme. Before printing, the routines call a page check that
 * may close the page through SUB_Fuss and open the next through SUB_Kopf, then SUB_subChkHdr for a
 * pending column header.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
	/// <summary>
	/// Report module whose only state is the host reference; HostObject must be assigned before
	/// Execute runs, because every method reaches the host through it.
	/// </summary>
	public class rp0452_xbs: IReportModule
	{
		public IReportHost HostObject { get; set; }

		public rp0452_xbs() {}

		/// <summary>
		/// Runs the whole report in one pass and returns true once ENDJOB has been written; no path
		/// in it returns false. Order matters: variables are declared before they are set, recBVZ
		/// is defined before recWKZ and mADRNR read its fields, and the address variables are
		/// filled and formatted before outAdresse1 prints them.
		/// </summary>
		public bool Execute()
		{
			// Layout state shared by all routines: Seite is advanced by SUB_Fuss, Zeile is
			// compared against ZlMax by every page check, and cyZeile, RandX, RandY and SizeX give
			// the geometry that SUB_subFill uses.
			HostObject.DefineVariable2("Seite","s,2,0");
			HostObject.DefineVariable2("Zeile","s,2,0");
			HostObject.DefineVariable2("cyZeile","d,8,4");
			HostObject.DefineVariable2("ZlMax","s,2,0");
			HostObject.DefineVariable2("RandX","d,8,2");
			HostObject.DefineVariable2("RandY","d,8,2");
			HostObject.DefineVariable2("SizeX","d,8,2");
			HostObject.DefineVariable2("Heute","D,10,0");
			HostObject.DefineVariable2("mSumme","d,8,2");
			HostObject.DefineVariable2("bNeedHdr","L,1,0");
			HostObject.DefineVariable2("bNeedTHdr","L,1,0");
			HostObject.DefineVariable2("bTitZus","L,1,0");

			// ZlMax of 63 sets every break point: the plain check breaks at 63, the header check
			// at 53, and the other checks at 58, 59 or 61. cyZeile uses a decimal comma and, held
			// as a d,8,4 value, comes to about 0.4233 per line if the host evaluates 2,54/6.
			HostObject.Set("ZlMax","     63",true);
			HostObject.Set("cyZeile"," 2,54/6",true);
			HostObject.Set("RandX","      1,80",true);
			HostObject.Set("RandY","      0,80",true);
			HostObject.Set("SizeX","      18,40",true);
			HostObject.Set("Seite","      1",true);
			HostObject.Set("Zeile","      0",true);
			HostObject.Set("Heute","H",true);
			// Both header flags start set, so the first detail output prints the column header and
			// the first SUB_subB15 call prints its extra heading; bTitZus starts clear, so that
			// header is KopfDetail until a title summary begins.
			HostObject.Set("bNeedHdr","1",true);
			HostObject.Set("bNeedTHdr","1",true);
			HostObject.Set("bTitZus","0",true);

			// The option flags are defined only when the host does not already have them, so
			// settings made before Execute runs are not redefined; all of them are read as
			// booleans except mBisEbene, which holds a level number.
			if ( ! HostObject.IsVar("bAufmass") ) 
				HostObject.DefineVariable2("bAufmass","L,1,0");

			if ( ! HostObject.IsVar("bVerdeckt") ) 
				HostObject.DefineVariable2("bVerdeckt","L,1,0");

			if ( ! HostObject.IsVar("mBA") ) 
				HostObject.DefineVariable2("mBA","L,1,0");

			if ( ! HostObject.IsVar("mKurz") ) 
				HostObject.DefineVariable2("mKurz","L,1,0");

			if ( ! HostObject.IsVar("mNurZus") ) 
				HostObject.DefineVariable2("mNurZus","L,1,0");

			if ( ! HostObject.IsVar("mMitZus") ) 
				HostObject.DefineVariable2("mMitZus","L,1,0");

			if ( ! HostObject.IsVar("mBisEbene") ) 
				HostObject.DefineVariable2("mBisEbene","N,2,0");

			if ( ! HostObject.IsVar("mMengen") ) 
				HostObject.DefineVariable2("mMengen","L,1,0");

			if ( ! HostObject.IsVar("mArtnr") ) 
				HostObject.DefineVariable2("mArtnr","L,1,0");

			if ( ! HostObject.IsVar("mGP") ) 
				HostObject.DefineVariable2("mGP","L,1,0");

			if ( ! HostObject.IsVar("mEP") ) 
				HostObject.DefineVariable2("mEP","L,1,0");

			if ( ! HostObject.IsVar("mTSum") ) 
				HostObject.DefineVariable2("mTSum","L,1,0");

			if ( ! HostObject.IsVar("mVerd") ) 
				HostObject.DefineVariable2("mVerd","L,1,0");

			// mBisEbene is raised to at least 2, so mTmp in SUB_sub4H and SUB_sub4S, which is
			// mBisEbene minus 1, is never below 1.
			if ( HostObject.EvalBool("$[mBisEbene] < 2") ) 
				HostObject.Set("mBisEbene","2",true);


			// recPOS and recTIT open the same table with the same 18-character key prefix, which
			// gives two separate cursors: recPOS drives the main loop, and recTIT is walked for
			// title summaries inside SUB_subS.
			HostObject.DefineRecord("recPOS","TMPKALKLIST",0,18,HostObject.EvalString("$[FltKey<18]"));
			HostObject.DefineRecord("recTIT","TMPKALKLIST",0,18,HostObject.EvalString("$[FltKey<18]"));
			HostObject.DefineRecord("recBVZ","BELEGVERZEICHNIS",0,18,HostObject.EvalString("$[FltKey<18]"));
			HostObject.DefineRecord("recEXT","BELEGKOPF_ERWEITERUNG",0,18,HostObject.EvalString("$[FltKey<18]"));
			// recWKZ is keyed by the currency field of recBVZ, so this definition has to stay
			// after recBVZ's.
			HostObject.DefineRecord("recWKZ","WAEHRUNGEN",1,6,HostObject.EvalString("$[recBVZ.WAEHRUNG<6]"));
			HostObject.DefineRecord("recSTEURNR","OPTIONEN",0,5,HostObject.EvalString(" 6110"));
			HostObject.DefineRecord("recUSTIDNR","OPTIONEN",0,5,HostObject.EvalString(" 6112"));

			// mADRNR takes recBVZ.EIGANSCH; a value below 10 gets a leading 0 so the key handed to
			// recEIG fits that record's two-character key length.
			HostObject.DefineVariable2("mADRNR","u,2,0");
			HostObject.Set("mADRNR","$[recBVZ.EIGANSCH]",true);
			if ( HostObject.EvalBool("$[mADRNR] < 10") ) 
				HostObject.Set("mADRNR","0$[mADRNR>1]",true);
			HostObject.DefineRecord("recEIG","EIGENE_ANSCHRIFTEN",0,2,HostObject.EvalString("$[mADRNR>2]"));
			// With mBauleiter set, recADR1 reads the address whose key ends in 1 and recADR2 the
			// one ending in 0. Without it, both records use the same key ending in 0, and
			// outAdresse2 is skipped further down.
			if ( HostObject.EvalBool("$[mBauleiter]") ) 
				HostObject.DefineRecord("recADR1","BELEGADRESSEN",0,19,HostObject.EvalString("$[FltKey<18]1"));
			else
				HostObject.DefineRecord("recADR1","BELEGADRESSEN",0,19,HostObject.EvalString("$[FltKey<18]0"));
			HostObject.DefineRecord("recADR2","BELEGADRESSEN",0,19,HostObject.EvalString("$[FltKey<18]0"));
			HostObject.DefineVariable2("adrZeile1","C,81,0");
			HostObject.DefineVariable2("adrZeile2","C,81,0");
			HostObject.DefineVariable2("adrZeile3","C,81,0");
			HostObject.DefineVariable2("adrZeile4","C,81,0");
			HostObject.DefineVariable2("adrZeile5","C,81,0");
			HostObject.DefineVariable2("adrStrasse","C,40,0");
			HostObject.DefineVariable2("adrPlzOrt","C,50,0");

			// The five address lines are filled from recADR1 fields in a fixed order, then
			// SUB_subFmtAdr1 moves the empty ones to the top.
			HostObject.Set("adrZeile1","$[recADR1.Anrede]",true);
			HostObject.Set("adrZeile2","$[recADR1.Name1]",true);
			HostObject.Set("adrZeile3","$[recADR1.Name2]",true);
			HostObject.Set("adrZeile4","$[recADR1.Branche]",true);
			HostObject.Set("adrZeile5","$[recADR1.zuHaenden]",true);
			HostObject.Set("adrStrasse","$[recADR1.Strasse]",true);
			HostObject.Set("adrPlzOrt","$[recADR1.Plz] $[recADR1.Ort]",true);
			// A non-empty Vorname is placed in front of the first name line, separated by one
			// space.
			if ( ! HostObject.IsEmpty("recADR1.Vorname") ) 
				HostObject.Set("adrZeile2","$[recADR1.Vorname] $[adrZeile2]",true);
			// Must run after all the address variables are set, because it reorders the five lines
			// in place.
			SUB_subFmtAdr1();

			HostObject.DefineVariable2("cWKZ","C,6,0");
			// Falls back to the raw currency code from recBVZ when recWKZ.Zeichen is empty, for
			// example when no WAEHRUNGEN row matches the key.
			if ( HostObject.IsEmpty("recWKZ.Zeichen") ) 
				HostObject.Set("cWKZ","$[recBVZ.WAEHRUNG]",true);
			else
				HostObject.Set("cWKZ","$[recWKZ.Zeichen]",true);
			// nEndSumme is built up across SUB_subB12, SUB_subB13 and SUB_subB15 and printed by
			// SUB_subB51. nTitelEbene records the deepest title level seen by SUB_subS4.
			// bTextPrint gates SUB_subT and keeps the value 1 throughout this module.
			HostObject.DefineVariable2("bTextPrint","L,1,0");
			HostObject.DefineVariable2("nEndSumme","N,14,2");
			HostObject.DefineVariable2("bEndShow","L,1,0");
			HostObject.DefineVariable2("nTitelEbene","N,12,0");
			HostObject.Set("nTitelEbene","0",true);
			HostObject.Set("nEndSumme","0",true);
			HostObject.Set("bEndShow","0",true);
			HostObject.Set("bTextPrint","1",true);
			HostObject.DefineRecord("recPDF","OPTIONEN",0,5,HostObject.EvalString("20003"));
			HostObject.DefineVariable2("mJobHead","C,250,0");
			// The job header is built in two steps; the second Set puts a further token in front
			// of the value from the first, so swapping the two would lose the first part.
			HostObject.Set("mJobHead","@saPS2PDF-c$[recPDF.OptDataC]@ @saPS2PDF-p$[recBVZ.PRJNR]@ @saPS2PDF-a$[recBVZ.KDNR]@",true);
			HostObject.Set("mJobHead","@saPS2PDF-dKurfassung $[recBVZ.PRJNR]/$[recBVZ.BELEGART]/$[recBVZ.BELEGNR]@ $[mJobHead]",true);

			// prepare the device
			HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));

			// set device stream name
		HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mJobHead]"));
			
			// one ps page over unprintable border
			HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));

			// now start first real page
			HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));

			// notify print format
            HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice1]"));

			// notify printable area according to printer format
			HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));

			// Zeile is set to 0 again right before the first page head, after the device commands.
			HostObject.Set("Zeile","0",true);

			// The first page uses KopfBericht rather than the KopfSeite that SUB_Kopf prints on
			// later pages, followed by the first address block.
			HostObject.ProcessResource("KopfBericht");
			HostObject.ProcessResource("outAdresse1");

			// The same address variables are reused for the second block: they are refilled from
			// recADR2 and formatted the same way, but printed only when mBauleiter is set.
			HostObject.Set("adrZeile1","$[recADR2.Anrede]",true);
			HostObject.Set("adrZeile2","$[recADR2.Name1]",true);
			HostObject.Set("adrZeile3","$[recADR2.Name2]",true);
			HostObject.Set("adrZeile4","$[recADR2.Branche]",true);
			HostObject.Set("adrZeile5","$[recADR2.zuHaenden]",true);
			HostObject.Set("adrStrasse","$[recADR2.Strasse]",true);
			HostObject.Set("adrPlzOrt","$[recADR2.Plz] $[recADR2.Ort]",true);
			if ( ! HostObject.IsEmpty("recADR2.Vorname") ) 
				HostObject.Set("adrZeile2","$[recADR2.Vorname] $[adrZeile2]",true);
			SUB_subFmtAdr1();
			if ( HostObject.EvalBool("$[mBauleiter]") ) HostObject.ProcessResource("outAdresse2");

			// Main loop: each recPOS row is handled by SUB_loopBELEG before the cursor moves on;
			// an empty recPOS set goes straight to the footer.
			while ( ! HostObject.TestEof("recPOS") ) 
			{
				SUB_loopBELEG();
				HostObject.SkipRecord("recPOS");
			}

			// Zeile is set to ZlMax before FussBericht, as SUB_Fuss does, so the last footer is
			// processed with the same counter value as earlier ones; unlike SUB_Fuss, no new page
			// follows and the job is ended.
			HostObject.Set("Zeile","$[ZlMax]",true);
			HostObject.ProcessResource("FussBericht");
			HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
			HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
			return true;
		}

		/// <summary>
		/// Page check with no reserve: once Zeile reaches ZlMax the page is closed, and whenever
		/// Zeile is 0 the page head is printed. Because SUB_Fuss leaves Zeile at 0, a break is
		/// always followed by SUB_Kopf. With ZlMax 63, Zeile 62 passes and Zeile 63 breaks.
		/// </summary>
		private bool SUB_CheckPage()
		{
			HostObject.VariablesPush();
			if ( HostObject.EvalBool("$[Zeile] >= $[ZlMax]") ) 
				SUB_Fuss();
			if ( HostObject.EvalBool("$[Zeile] = 0") ) 
				SUB_Kopf();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Closes the current page and opens the next one. It prints FussBericht with Zeile at
		/// ZlMax, writes ENDPAGE, advances Seite by one and resets Zeile to 0, then repeats the
		/// page-start commands with mDevice2 in place of mDevice1. It prints no page head; that
		/// comes from the next page check, which finds Zeile at 0 and calls SUB_Kopf.
		/// </summary>
		private bool SUB_Fuss()
		{
			HostObject.VariablesPush();
			HostObject.Set("Zeile","$[ZlMax]",true);

			// finalize devicepage
			HostObject.ProcessResource("FussBericht");
			HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));

			HostObject.Set("Seite","$[Seite]+1",true);
			HostObject.Set("Zeile","0",true);

			// start a new devicepage
			HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));

			// notify print format
			HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice2]"));

			// notify printable area according to printer format
			HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints the page head and the first address block on a new page, and sets bNeedHdr so
		/// that the next SUB_subChkHdr repeats the column header under them.
		/// </summary>
		private bool SUB_Kopf()
		{
			HostObject.VariablesPush();
			HostObject.Set("Zeile","0",true);
			HostObject.ProcessResource("KopfSeite");
			HostObject.ProcessResource("outAdresse1");
			HostObject.Set("bNeedHdr","1",true);
			HostObject.EvalBool("$[mSumme]=0");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Writes an RGBFILL command that shades one line band across the print width at the
		/// current line. The top edge is RandY plus cyZeile times Zeile: with RandY 0,80, cyZeile
		/// about 0.4233 and Zeile 10 that is about 5.03. The band is cyZeile high, starts at RandX
		/// and is SizeX wide.
		/// </summary>
		private bool SUB_subFill()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("mFillStart","d,8,2");
			HostObject.DefineVariable2("mFillCY","d,8,2");

			HostObject.Set("mFillStart"," $[RandY] + ($[cyZeile] * $[Zeile])",true);
			HostObject.Set("mFillCY","$[cyZeile]",true);
			HostObject.WriteLine(HostObject.EvalString("RGBFILL $[RandX];$[mFillStart];$[SizeX];$[mFillCY];14211288"));
			return HostObject.VariablesPop();
		}

		private bool SUB_subFmtAdr1()
		{
			HostObject.VariablesPush();
			if ( HostObject.IsEmpty("adrZeile5") ) 
			{
				HostObject.Set("adrZeile5","$[adrZeile4]",true);
				HostObject.Set("adrZeile4","$[adrZeile3]",true);
				HostObject.Set("adrZeile3","$[adrZeile2]",true);
				HostObject.Set("adrZeile2","$[adrZeile1]",true);
				HostObject.Set("adrZeile1","",true);
				if ( HostObject.IsEmpty("adrZeile5") ) 
				{
					HostObject.Set("adrZeile5","$[adrZeile4]",true);
					HostObject.Set("adrZeile4","$[adrZeile3]",true);
					HostObject.Set("adrZeile3","$[adrZeile2]",true);
					HostObject.Set("adrZeile2","$[adrZeile1]",true);
					HostObject.Set("adrZeile1","",true);
					if ( HostObject.IsEmpty("adrZeile5") ) 
					{
						HostObject.Set("adrZeile5","$[adrZeile4]",true);
						HostObject.Set("adrZeile4","$[adrZeile3]",true);
						HostObject.Set("adrZeile3","$[adrZeile2]",true);
						HostObject.Set("adrZeile2","$[adrZeile1]",true);
						HostObject.Set("adrZeile1","",true);
						if ( HostObject.IsEmpty("adrZeile5") ) 
						{
							HostObject.Set("adrZeile5","$[adrZeile4]",true);
							HostObject.Set("adrZeile4","$[adrZeile3]",true);
							HostObject.Set("adrZeile3","$[adrZeile2]",true);
							HostObject.Set("adrZeile2","$[adrZeile1]",true);
							HostObject.Set("adrZeile1","",true);
						}
					}
				}
			}
			if ( HostObject.IsEmpty("adrZeile4") ) 
			{
				HostObject.Set("adrZeile4","$[adrZeile3]",true);
				HostObject.Set("adrZeile3","$[adrZeile2]",true);
				HostObject.Set("adrZeile2","$[adrZeile1]",true);
				HostObject.Set("adrZeile1","",true);
				if ( HostObject.IsEmpty("adrZeile4") ) 
				{
					HostObject.Set("adrZeile4","$[adrZeile3]",true);
					HostObject.Set("adrZeile3","$[adrZeile2]",true);
					HostObject.Set("adrZeile2","$[adrZeile1]",true);
					HostObject.Set("adrZeile1","",true);
					if ( HostObject.IsEmpty("adrZeile4") ) 
					{
						HostObject.Set("adrZeile4","$[adrZeile3]",true);
						HostObject.Set("adrZeile3","$[adrZeile2]",true);
						HostObject.Set("adrZeile2","$[adrZeile1]",true);
						HostObject.Set("adrZeile1","",true);
					}
				}
			}
			if ( HostObject.IsEmpty("adrZeile3") ) 
			{
				HostObject.Set("adrZeile3","$[adrZeile2]",true);
				HostObject.Set("adrZeile2","$[adrZeile1]",true);
				HostObject.Set("adrZeile1","",true);
				if ( HostObject.IsEmpty("adrZeile3") ) 
				{
					HostObject.Set("adrZeile3","$[adrZeile2]",true);
					HostObject.Set("adrZeile2","$[adrZeile1]",true);
					HostObject.Set("adrZeile1","",true);
				}
			}
			if ( HostObject.IsEmpty("adrZeile2") ) 
			{
				HostObject.Set("adrZeile2","$[adrZeile1]",true);
				HostObject.Set("adrZeile1","",true);
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints a text row only while bTextPrint is set. Unlike the other printing routines it
		/// calls no header check, so a pending column header is not printed before it.
		/// </summary>
		private bool SUB_subT()
		{
			HostObject.VariablesPush();
			if ( HostObject.EvalBool("$[bTextPrint]") ) 
			{
				SUB_CheckPage();
				HostObject.ProcessResource("outsubT");
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Page check for heading rows: it breaks once Zeile reaches ZlMax minus 5 (58 with the
		/// default), so no heading starts in the last five lines before ZlMax.
		/// </summary>
		private bool SUB_subChkPgH()
		{
			HostObject.VariablesPush();
			if ( HostObject.EvalBool("$[Zeile] >= ($[ZlMax] - 5)") ) 
				SUB_Fuss();
			if ( HostObject.EvalBool("$[Zeile] = 0") ) 
				SUB_Kopf();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// The page and header checks run first, even for SATZART 1 rows, which then return without
		/// output; all other rows get a shaded band from SUB_subFill behind outsubH.
		/// </summary>
		private bool SUB_subH()
		{
			HostObject.VariablesPush();
			SUB_subChkPgH();
			SUB_subChkHdr();
			if ( HostObject.EvalBool("($[recPOS.SATZART]) = (1)") ) 
			{
				return HostObject.VariablesPop();
			}
			SUB_subFill();
			HostObject.ProcessResource("outsubH");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Breaks two lines early (at 61 with ZlMax 63), which reserves room before the discount
		/// line in SUB_subS1 is printed.
		/// </summary>
		private bool SUB_subChkPgRab()
		{
			HostObject.VariablesPush();
			if ( HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-2)") ) 
				SUB_Fuss();
			if ( HostObject.EvalBool("$[Zeile] = 0") ) 
				SUB_Kopf();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Formats a title total row. The discount is negated for display, so RABATTDM 12,50 shows
		/// as -12,50. The price text is replaced in turn by the NEP, Entfällt and Bedarf texts, and
		/// the last true flag wins; mVerd then masks price, discount and total with dots. A
		/// discount line comes before outsubSN only when RABATTDM is non-zero.
		/// </summary>
		private bool SUB_subS1()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("cPreis","C,15,0");
			HostObject.DefineVariable2("nRabattDM","N,14,2");
			HostObject.DefineVariable2("cRabattDM","C,15,0");
			HostObject.DefineVariable2("cGP","C,15,0");
			HostObject.Set("nRabattDM","0 - $[recPOS.RABATTDM]",true);
			HostObject.Set("cRabattDM","$[nRabattDM!0]",true);
			HostObject.Set("cGP","$[recPOS.GP!0]",true);
			HostObject.Set("cPreis","$[recPOS.PREIS!0]",true);
			if ( HostObject.EvalBool("$[recPOS.NEP]") ) 
				HostObject.Set("cPreis","- N E P -",true);
			if ( HostObject.EvalBool("$[recPOS.Entfaellt]") ) 
				HostObject.Set("cPreis","Entfällt",true);
			if ( HostObject.EvalBool("$[recPOS.Bedarf]") ) 
				HostObject.Set("cPreis","Bedarf",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cPreis","..........",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cRabattDM","..........",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cGP","..........",true);
			// Tests the raw RABATTDM rather than the negated nRabattDM; the two are zero together.
			if ( ! HostObject.EvalBool("$[recPOS.RABATTDM] = 0") ) 
			{
				SUB_subChkPgRab();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubSRab");
			}
			SUB_CheckPage();
			SUB_subChkHdr();
			HostObject.ProcessResource("outsubSN");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Handles SATZART 4 sum rows. nTitelEbene is raised to this row's Ebene before the early
		/// returns, so the deepest level is tracked even when mNurZus or mTSum suppress the line.
		/// Each flag wraps the price in a letter prefix around any earlier one: with NEP and Bedarf
		/// both set, 123 becomes B (A (123)). mVerd replaces the whole text with dots.
		/// </summary>
		private bool SUB_subS4()
		{
			HostObject.VariablesPush();
			if ( HostObject.EvalBool("$[nTitelEbene] < $[recPOS.Ebene]") ) 
				HostObject.Set("nTitelEbene"," $[recPOS.Ebene]",true);
			if ( HostObject.EvalBool("$[mNurZus]") ) 
			{
				return HostObject.VariablesPop();
			}
			if ( HostObject.EvalBool("$[mTSum]") ) 
			{
				return HostObject.VariablesPop();
			}
			HostObject.DefineVariable2("cPreis","C,15,0");
			HostObject.Set("cPreis","$[recPOS.PREIS!0]",true);
			if ( HostObject.EvalBool("$[recPOS.NEP]") ) 
				HostObject.Set("cPreis","A ($[cPreis])",true);
			if ( HostObject.EvalBool("$[recPOS.Entfaellt]") ) 
				HostObject.Set("cPreis","E ($[cPreis])",true);
			if ( HostObject.EvalBool("$[recPOS.Bedarf]") ) 
				HostObject.Set("cPreis","B ($[cPreis])",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cPreis","..........",true);
			SUB_CheckPage();
			SUB_subChkHdr();
			HostObject.ProcessResource("outsubST");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Only SATZART 1 rows reach the title summary; SATZART 4 rows go to SUB_subS4, and other S
		/// rows print nothing.
		/// </summary>
		private bool SUB_subS()
		{
			HostObject.VariablesPush();
			if ( ! HostObject.EvalBool("($[recPOS.SATZART]) = (1)") ) 
			{
				if ( HostObject.EvalBool("($[recPOS.SATZART]) = (4)") ) 
				{
					SUB_subS4();
				}
				return HostObject.VariablesPop();
			}
			// With mNurZus or mMitZus, the whole recTIT set is walked before the total line.
			// mMitZus first forces a page break whatever Zeile is. bTitZus is set to 1 and is not
			// cleared anywhere in this module, so from here on SUB_subChkHdr prints outKopfZus
			// instead of KopfDetail.
			if ( HostObject.EvalBool("$[mNurZus]") || HostObject.EvalBool("$[mMitZus]") ) 
			{
				if ( HostObject.EvalBool("$[mMitZus]") ) 
					SUB_Fuss();
				HostObject.Set("bTitZus","1",true);
				while ( ! HostObject.TestEof("recTIT") ) 
				{
					SUB_loopTITEL();
					HostObject.SkipRecord("recTIT");
				}
			}
			SUB_subS1();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Formats a normal position line (VKZ J or P). The display values are built first and then
		/// masked in a fixed order. The A, E and B prefixes wrap cGP as in SUB_subS4, mMengen
		/// blanks quantity and unit, and mVerd dots out prices and discount. mGP and mEP blank
		/// their columns last, so a blank wins over dots. cText is the article number when mArtnr
		/// is set, otherwise Ktxt1.
		/// </summary>
		private bool SUB_subJ()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("cMenge","C,15,0");
			HostObject.DefineVariable2("cEinheit","C,15,0");
			HostObject.DefineVariable2("cEP","C,15,0");
			HostObject.DefineVariable2("cGP","C,15,0");
			HostObject.DefineVariable2("nRabattDM","N,14,2");
			HostObject.DefineVariable2("cRabattDM","C,15,0");
			HostObject.DefineVariable2("cText","C,50,0");
			HostObject.Set("nRabattDM","0 - $[recPOS.RABATTDM]",true);
			HostObject.Set("cRabattDM","$[nRabattDM!0]",true);
			HostObject.Set("cMenge","$[recPOS.MENGE]",true);
			HostObject.Set("cEinheit","$[recPOS.EINHEIT]",true);
			HostObject.Set("cEP","$[recPOS.EP!0]",true);
			HostObject.Set("cGP","$[recPOS.GP!0]",true);
			if ( HostObject.EvalBool("$[recPOS.NEP]") ) 
				HostObject.Set("cGP","A ($[cGP])",true);
			if ( HostObject.EvalBool("$[recPOS.Entfaellt]") ) 
				HostObject.Set("cGP","E ($[cGP])",true);
			if ( HostObject.EvalBool("$[recPOS.Bedarf]") ) 
				HostObject.Set("cGP","B ($[cGP])",true);
			if ( HostObject.EvalBool("$[mMengen]") ) 
				HostObject.Set("cMenge","",true);
			if ( HostObject.EvalBool("$[mMengen]") ) 
				HostObject.Set("cEinheit","",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cEP","..........",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cGP","..........",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cRabattDM","..........",true);
			if ( HostObject.EvalBool("$[mGP]") ) 
				HostObject.Set("cGP","",true);
			if ( HostObject.EvalBool("$[mEP]") ) 
				HostObject.Set("cEP","",true);
			if ( HostObject.EvalBool("$[mArtnr]") ) 
				HostObject.Set("cText","$[recPOS.ArtNr]",true);
			else
				HostObject.Set("cText","$[recPOS.Ktxt1]",true);
			SUB_CheckPage();
			SUB_subChkHdr();
			// outsubJ1 follows without a page check of its own and relies on the check made for
			// outsubJ.
			HostObject.ProcessResource("outsubJ");
			if ( HostObject.EvalBool("$[mArtnr]") ) 
				HostObject.ProcessResource("outsubJ1");
			if ( ! HostObject.IsEmpty("recPOS.KTXT2") ) 
			{
				SUB_CheckPage();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubJ2");
			}
			if ( ! HostObject.IsEmpty("recPOS.KTXT3") ) 
			{
				SUB_CheckPage();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubJ3");
			}
			// The discount line needs a non-zero RABATTDM, no NEP flag and mGP clear; the later
			// EvalBool calls are skipped once an earlier test fails.
			if ( ! HostObject.EvalBool("$[recPOS.RABATTDM] = 0") && ! HostObject.EvalBool("$[recPOS.NEP]") && ! HostObject.EvalBool("$[mGP]") ) 
			{
				SUB_CheckPage();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubJRab");
			}
			// When bAufmass is set, the measurement details follow the position's own lines.
			if ( HostObject.EvalBool("$[bAufmass]") ) 
				SUB_subAufmass();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Sub-positions print only when bUnterpos is true; otherwise the routine pops and returns
		/// at once. The quantity text carries a je prefix, for example je 4, and unlike SUB_subJ
		/// there is no total or discount column.
		/// </summary>
		private bool SUB_subU()
		{
			HostObject.VariablesPush();
			if ( ! HostObject.EvalBool("$[bUnterpos]") ) 
				return HostObject.VariablesPop();
			HostObject.DefineVariable2("cMenge","C,15,0");
			HostObject.DefineVariable2("cEinheit","C,15,0");
			HostObject.DefineVariable2("cEP","C,15,0");
			HostObject.DefineVariable2("cText","C,50,0");
			HostObject.Set("cMenge","je $[recPOS.MENGE]",true);
			HostObject.Set("cEinheit","$[recPOS.EINHEIT]",true);
			HostObject.Set("cEP","$[recPOS.EP!0]",true);
			if ( HostObject.EvalBool("$[mMengen]") ) 
				HostObject.Set("cMenge","",true);
			if ( HostObject.EvalBool("$[mMengen]") ) 
				HostObject.Set("cEinheit","",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cEP","..........",true);
			if ( HostObject.EvalBool("$[mEP]") ) 
				HostObject.Set("cEP","",true);
			if ( HostObject.EvalBool("$[mArtnr]") ) 
				HostObject.Set("cText","$[recPOS.ArtNr]",true);
			else
				HostObject.Set("cText","$[recPOS.Ktxt1]",true);
			SUB_CheckPage();
			SUB_subChkHdr();
			HostObject.ProcessResource("outsubU");
			if ( HostObject.EvalBool("$[mArtnr]") ) 
				HostObject.ProcessResource("outsubU1");
			if ( ! HostObject.IsEmpty("recPOS.KTXT2") ) 
			{
				SUB_CheckPage();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubU2");
			}
			if ( ! HostObject.IsEmpty("recPOS.KTXT3") ) 
			{
				SUB_CheckPage();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubU3");
			}
			if ( HostObject.EvalBool("$[bAufmass]") ) 
				SUB_subAufmass();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Accessory rows need both bUnterpos and bZubehoer to be true; they show quantity, unit
		/// and text only, with no price column.
		/// </summary>
		private bool SUB_subZ()
		{
			HostObject.VariablesPush();
			if ( ! HostObject.EvalBool("$[bUnterpos]") ) 
				return HostObject.VariablesPop();
			if ( ! HostObject.EvalBool("$[bZubehoer]") ) 
				return HostObject.VariablesPop();
			HostObject.DefineVariable2("cMenge","C,15,0");
			HostObject.DefineVariable2("cEinheit","C,15,0");
			HostObject.DefineVariable2("cText","C,50,0");
			HostObject.Set("cMenge","je $[recPOS.MENGE]",true);
			HostObject.Set("cEinheit","$[recPOS.EINHEIT]",true);
			if ( HostObject.EvalBool("$[mMengen]") ) 
				HostObject.Set("cMenge","",true);
			if ( HostObject.EvalBool("$[mMengen]") ) 
				HostObject.Set("cEinheit","",true);
			if ( HostObject.EvalBool("$[mArtnr]") ) 
				HostObject.Set("cText","$[recPOS.ArtNr]",true);
			else
				HostObject.Set("cText","$[recPOS.Ktxt1]",true);
			SUB_CheckPage();
			SUB_subChkHdr();
			HostObject.ProcessResource("outsubZ");
			if ( HostObject.EvalBool("$[mArtnr]") ) 
				HostObject.ProcessResource("outsubZ1");
			if ( ! HostObject.IsEmpty("recPOS.KTXT2") ) 
			{
				SUB_CheckPage();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubZ2");
			}
			if ( ! HostObject.IsEmpty("recPOS.KTXT3") ) 
			{
				SUB_CheckPage();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubZ3");
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Uses replacement texts rather than prefixes for NEP, Entfällt and Bedarf, as SUB_subS1
		/// does, then applies mVerd dots and finally mGP blanking, so mGP wins.
		/// </summary>
		private bool SUB_subX()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("cGP","C,15,0");
			HostObject.Set("cGP","$[recPOS.Preis!0]",true);
			if ( HostObject.EvalBool("$[recPOS.NEP]") ) 
				HostObject.Set("cGP","- N E P -",true);
			if ( HostObject.EvalBool("$[recPOS.Entfaellt]") ) 
				HostObject.Set("cGP","Entfällt",true);
			if ( HostObject.EvalBool("$[recPOS.Bedarf]") ) 
				HostObject.Set("cGP","Bedarf",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cGP","..........",true);
			if ( HostObject.EvalBool("$[mGP]") ) 
				HostObject.Set("cGP","",true);
			SUB_CheckPage();
			SUB_subChkHdr();
			HostObject.ProcessResource("outsubX");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints one measurement text line and counts it in mZeilen. SUB_loopMASS defines and
		/// zeroes mZeilen, so this routine works only when called from that loop.
		/// </summary>
		private bool SUB_loopTXT()
		{
			HostObject.VariablesPush();
			HostObject.Set("mZeilen","$[mZeilen] + 1",true);
			SUB_CheckPage();
			SUB_subChkHdr();
			HostObject.ProcessResource("outMassText");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Handles one recMASS entry and opens three records for it. recREF and recTXT are keyed by
		/// FltKey plus AMREFKEY, then recAUF by recREF.AmNr, so recAUF must be defined after
		/// recREF. It updates mMassAnzahl and mMassSumme, which SUB_subAufmass defines, so it must
		/// be called from there.
		/// </summary>
		private bool SUB_loopMASS()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("mDetails","C,50,0");
			HostObject.DefineVariable2("mZeilen","N,10,0");
			HostObject.Set("mZeilen","0",true);
			HostObject.Set("mDetails","",true);
			HostObject.DefineRecord("recREF","BELEGMASSKETTENREFERENZ",0,24,HostObject.EvalString("$[FltKey<18]$[recMASS.AMREFKEY>6]"));
			HostObject.DefineRecord("recTXT","BELEGPOSITIONSTEXTE",0,25,HostObject.EvalString("$[FltKey<18]9$[recMASS.AMREFKEY>6]"));
			HostObject.DefineRecord("recAUF","BELAUFMASSE",0,22,HostObject.EvalString("$[FltKey<18]$[recREF.AmNr>4]"));
			// With mBA, a details line is built as Aufm: and the number, a slash, the date, then
			// BA: and the reference, with -/- for a missing number or reference; for example
			// Aufm:12 / followed by the date and  BA:-/-. mDetails is non-empty after the first
			// step, so the later IsEmpty tests take their else branch.
			if ( HostObject.EvalBool("$[mBA]") ) 
			{
				if ( HostObject.IsEmpty("mDetails") ) 
					HostObject.Set("mDetails","Aufm:",true);
				else
					HostObject.Set("mDetails","$[mDetails]  Aufm:",true);
				if ( HostObject.IsEmpty("recREF.AmNr") ) 
					HostObject.Set("mDetails","$[mDetails]-/-",true);
				else
					HostObject.Set("mDetails","$[mDetails]$[recREF.AmNr]",true);
				if ( HostObject.IsEmpty("mDetails") ) 
					HostObject.Set("mDetails","Dat:",true);
				else
					HostObject.Set("mDetails","$[mDetails] /",true);
				// When the date in recMASS equals 00.00.0000, the date from recAUF is used
				// instead.
				if ( HostObject.CompareString("recMASS.Datum","=",HostObject.EvalString("00.00.0000")) ) 
					HostObject.Set("mDetails","$[mDetails] $[recAUF.Datum]",true);
				else
					HostObject.Set("mDetails","$[mDetails] $[recMASS.Datum]",true);
				if ( HostObject.IsEmpty("mDetails") ) 
					HostObject.Set("mDetails","BA:",true);
				else
					HostObject.Set("mDetails","$[mDetails]  BA:",true);
				if ( HostObject.IsEmpty("recMASS.BaRef") ) 
					HostObject.Set("mDetails","$[mDetails]-/-",true);
				else
					HostObject.Set("mDetails","$[mDetails]$[recMASS.BaRef]",true);
				SUB_CheckPage();
				SUB_subChkHdr();
				HostObject.ProcessResource("outMassBA");
			}
			// With mKurz, the quantity prints only together with the BA line; without mBA nothing
			// prints per measurement, and SUB_subAufmass prints one summary instead. Without
			// mKurz, every text line is printed first.
			if ( HostObject.EvalBool("$[mKurz]") ) 
			{
				if ( HostObject.EvalBool("$[mBA]") ) 
				{
					// Zeile is lowered by one before outMassMenge, with no page check in between.
					HostObject.Set("Zeile","$[Zeile] - 1",true);
					HostObject.ProcessResource("outMassMenge");
				}
			}
			else
			{
				while ( ! HostObject.TestEof("recTXT") ) 
				{
					SUB_loopTXT();
					HostObject.SkipRecord("recTXT");
				}
				HostObject.Set("Zeile","$[Zeile] - 1",true);
				HostObject.ProcessResource("outMassMenge");
			}
			// Counting and summing happen for every measurement, printed or not; mMassSumme keeps
			// three decimals, as SUB_subAufmass declares it.
			HostObject.Set("mMassAnzahl","$[mMassAnzahl] + 1",true);
			HostObject.Set("mMassSumme","$[mMassSumme] + $[recREF.WERT]",true);
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints the measurements attached to the current position. The counters are zeroed,
		/// recMASS is opened for FltKey plus the position's REFKEY, and each entry goes through
		/// SUB_loopMASS. In short mode without mBA, outMassSumme2 is printed after Zeile is stepped
		/// back one. Otherwise a total prints only for more than one measurement, so a single entry
		/// gets no sum line.
		/// </summary>
		private bool SUB_subAufmass()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("mMassAnzahl","N,10,0");
			HostObject.DefineVariable2("mMassSumme","N,10,3");
			HostObject.Set("mMassAnzahl","0",true);
			HostObject.Set("mMassSumme","0",true);
			HostObject.DefineRecord("recMASS","AUFMASSREFERENZ",2,24,HostObject.EvalString("$[FltKey<18]$[recPOS.REFKEY>6]"));
			while ( ! HostObject.TestEof("recMASS") ) 
			{
				SUB_loopMASS();
				HostObject.SkipRecord("recMASS");
			}
			if ( HostObject.EvalBool("$[mKurz]") && ! HostObject.EvalBool("$[mBA]") ) 
			{
				HostObject.Set("Zeile","$[Zeile] - 1",true);
				HostObject.ProcessResource("outMassSumme2");
			}
			else
			{
				if ( HostObject.EvalBool("$[mMassAnzahl] > 1") ) 
				{
					SUB_CheckPage();
					SUB_subChkHdr();
					HostObject.ProcessResource("outMassSumme");
				}
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Same two-line reserve as SUB_subChkPgRab, used before each of the two SUB_subB12 lines.
		/// </summary>
		private bool SUB_subChkPgB12()
		{
			HostObject.VariablesPush();
			if ( HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-2)") ) 
				SUB_Fuss();
			if ( HostObject.EvalBool("$[Zeile] = 0") ) 
				SUB_Kopf();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Starts the B-row totals. subMSumme is EkMat plus VkMat, for example 1000,00 + 150,00 =
		/// 1150,00, and nEndSumme is set to that value, replacing any earlier total, before
		/// SUB_subB13 and SUB_subB15 adjust it.
		/// </summary>
		private bool SUB_subB12()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("subMSumme","N,14,2");
			HostObject.DefineVariable2("cEkMat","C,15,0");
			HostObject.DefineVariable2("cVkMat","C,15,0");
			HostObject.DefineVariable2("cMSumme","C,15,0");
			HostObject.Set("cEkMat","$[recPOS.EkMat!0]",true);
			HostObject.Set("cVkMat","$[recPOS.VkMat!0]",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cEkMat","..........",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cVkMat","..........",true);
			HostObject.Set("subMSumme","$[recPOS.EkMat] + $[recPOS.VkMat]",true);
			HostObject.Set("nEndSumme","$[subMSumme]",true);
			HostObject.Set("cMSumme","$[subMSumme!0]",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cMSumme","..........",true);
			SUB_subChkPgB12();
			SUB_subChkHdr();
			HostObject.ProcessResource("outsubM1");
			SUB_subChkPgB12();
			SUB_subChkHdr();
			HostObject.ProcessResource("outsubM2");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Adds the surcharge lines after the block's text lines. bNetto marks a non-zero VkLohn
		/// and bAlles a non-zero VkMat. With both set, two outsubB1 lines print and both values are
		/// added to nEndSumme. With only one, Zeile is stepped back one and a single line prints
		/// for that value; with neither, nothing is added. Example: nEndSumme 1150,00 with VkLohn
		/// 200,00 and VkMat 50,00 gives 1400,00.
		/// </summary>
		private bool SUB_subB13()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("subBProz","N,14,2");
			HostObject.DefineVariable2("subBText","C,38,0");
			HostObject.DefineVariable2("subBEP","N,14,2");
			HostObject.DefineVariable2("subBGP","N,14,2");
			HostObject.DefineVariable2("bNetto","L,1,0");
			HostObject.DefineVariable2("bAlles","L,1,0");
			HostObject.DefineVariable2("cEP","C,15,0");
			HostObject.DefineVariable2("cGP","C,15,0");
			HostObject.Set("bNetto","0",true);
			HostObject.Set("bAlles","0",true);
			SUB_CheckPage();
			SUB_subChkHdr();
			HostObject.ProcessResource("outsubB2");
			if ( ! HostObject.IsEmpty("recPOS.KTXT2") ) 
			{
				SUB_CheckPage();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubB3");
			}
			if ( ! HostObject.IsEmpty("recPOS.KTXT3") ) 
			{
				SUB_CheckPage();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubB4");
			}
			if ( ! HostObject.EvalBool("$[recPOS.VkLohn]=0") ) 
				HostObject.Set("bNetto","1",true);
			if ( ! HostObject.EvalBool("$[recPOS.VkMat]=0") ) 
				HostObject.Set("bAlles","1",true);
			if ( HostObject.EvalBool("$[bNetto]") ) 
			{
				if ( HostObject.EvalBool("$[bAlles]") ) 
				{
					HostObject.Set("subBText","Basis Netto LV-Summe",true);
					HostObject.Set("subBProz","$[recPOS.AufLohn]",true);
					HostObject.Set("subBEP","$[recPOS.EkLohn]",true);
					HostObject.Set("subBGP","$[recPOS.VkLohn]",true);
					HostObject.Set("nEndSumme","$[nEndSumme] + $[subBGP]",true);
					SUB_CheckPage();
					SUB_subChkHdr();
					HostObject.ProcessResource("outsubB1");
					HostObject.Set("subBText","Basis Gesamt-Summe",true);
					HostObject.Set("subBProz","$[recPOS.AufMat]",true);
					HostObject.Set("subBEP","$[recPOS.EkMat]",true);
					HostObject.Set("subBGP","$[recPOS.VkMat]",true);
					HostObject.Set("nEndSumme","$[nEndSumme] + $[subBGP]",true);
					HostObject.Set("cEP","$[subBEP!0]",true);
					HostObject.Set("cGP","$[subBGP!0]",true);
					if ( HostObject.EvalBool("$[mVerd]") ) 
						HostObject.Set("cEP","..........",true);
					if ( HostObject.EvalBool("$[mVerd]") ) 
						HostObject.Set("cGP","..........",true);
					SUB_CheckPage();
					SUB_subChkHdr();
					HostObject.ProcessResource("outsubB1");
				}
				else
				{
					HostObject.Set("Zeile","$[Zeile] - 1",true);
					HostObject.Set("subBProz","$[recPOS.AufLohn]",true);
					HostObject.Set("subBEP","$[recPOS.EkLohn]",true);
					HostObject.Set("subBGP","$[recPOS.VkLohn]",true);
					HostObject.Set("nEndSumme","$[nEndSumme] + $[subBGP]",true);
					HostObject.Set("cEP","$[subBEP!0]",true);
					HostObject.Set("cGP","$[subBGP!0]",true);
					if ( HostObject.EvalBool("$[mVerd]") ) 
						HostObject.Set("cEP","..........",true);
					if ( HostObject.EvalBool("$[mVerd]") ) 
						HostObject.Set("cGP","..........",true);
					SUB_CheckPage();
					SUB_subChkHdr();
					HostObject.ProcessResource("outsubB1");
				}
			}
			else if ( HostObject.EvalBool("$[bAlles]") ) 
			{
				// This branch prints outsubB1 without a page or header check.
				HostObject.Set("Zeile","$[Zeile] - 1",true);
				HostObject.Set("subBText","",true);
				HostObject.Set("subBProz","$[recPOS.AufMat]",true);
				HostObject.Set("subBEP","$[recPOS.EkMat]",true);
				HostObject.Set("subBGP","$[recPOS.VkMat]",true);
				HostObject.Set("nEndSumme","$[nEndSumme] + $[subBGP]",true);
				HostObject.Set("cEP","$[subBEP!0]",true);
				HostObject.Set("cGP","$[subBGP!0]",true);
				if ( HostObject.EvalBool("$[mVerd]") ) 
					HostObject.Set("cEP","..........",true);
				if ( HostObject.EvalBool("$[mVerd]") ) 
					HostObject.Set("cGP","..........",true);
				HostObject.ProcessResource("outsubB1");
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Two-line reserve for the later SUB_subB15 rows, which carry no extra heading.
		/// </summary>
		private bool SUB_subChkPgB151()
		{
			HostObject.VariablesPush();
			if ( HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-2)") ) 
				SUB_Fuss();
			if ( HostObject.EvalBool("$[Zeile] = 0") ) 
				SUB_Kopf();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Four-line reserve (59 with ZlMax 63) for the first SUB_subB15 row, which prints outsubR1
		/// in addition to outsubR2.
		/// </summary>
		private bool SUB_subChkPgB152()
		{
			HostObject.VariablesPush();
			if ( HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-4)") ) 
				SUB_Fuss();
			if ( HostObject.EvalBool("$[Zeile] = 0") ) 
				SUB_Kopf();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// subRMwst1 and subRMwst2 are the Vk minus Ek differences for Lohn and Mat. Only the first
		/// B15 row of the run prints outsubR1, because bNeedTHdr is cleared here and never set
		/// again in this module. VkMat is subtracted from nEndSumme, for example 1400,00 - 50,00 =
		/// 1350,00.
		/// </summary>
		private bool SUB_subB15()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("subRMwst1","N,14,2");
			HostObject.DefineVariable2("subRMwst2","N,14,2");
			HostObject.Set("subRMwst1","$[recPOS.VkLohn] - $[recPOS.EkLohn]",true);
			HostObject.Set("subRMwst2","$[recPOS.VkMat] - $[recPOS.EkMat]",true);
			if ( HostObject.EvalBool("$[bNeedTHdr]") ) 
			{
				SUB_subChkPgB152();
				SUB_subChkHdr();
				HostObject.ProcessResource("outsubR1");
			}
			if ( ! HostObject.EvalBool("$[bNeedTHdr]") ) 
			{
				SUB_subChkPgB151();
				SUB_subChkHdr();
			}
			HostObject.Set("bNeedTHdr","0",true);
			HostObject.Set("nEndSumme","$[nEndSumme] - $[recPOS.VkMat]",true);
			HostObject.ProcessResource("outsubR2");
			return HostObject.VariablesPop();
		}

		private bool SUB_subChkPgB51()
		{
			HostObject.VariablesPush();
			if ( HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-2)") ) 
				SUB_Fuss();
			if ( HostObject.EvalBool("$[Zeile] = 0") ) 
				SUB_Kopf();
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints the accumulated nEndSumme, or dots under mVerd, after a two-line page check.
		/// </summary>
		private bool SUB_subB51()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("cEndSumme","C,15,0");
			HostObject.Set("cEndSumme","$[nEndSumme!0]",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cEndSumme","..........",true);
			SUB_subChkPgB51();
			SUB_subChkHdr();
			HostObject.ProcessResource("outsubB51");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Dispatches B rows by SATZART 12, 13, 15 or 51; other values print nothing. The total is
		/// correct only if the rows come in that order, since 12 sets nEndSumme and 51 prints it.
		/// </summary>
		private bool SUB_subB()
		{
			HostObject.VariablesPush();
			if ( HostObject.EvalBool("$[recPOS.SATZART] = 12") ) 
			{
				SUB_subB12();
			}
			if ( HostObject.EvalBool("$[recPOS.SATZART] = 13") ) 
			{
				SUB_subB13();
			}
			if ( HostObject.EvalBool("$[recPOS.SATZART] = 15") ) 
			{
				SUB_subB15();
			}
			if ( HostObject.EvalBool("$[recPOS.SATZART] = 51") ) 
			{
				SUB_subB51();
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Dispatches one recPOS row by its VKZ letter. H goes to SUB_subH, J and P both go to
		/// SUB_subJ, and U, Z and X go to their own routines. B, T and S are handled whatever the
		/// flags say. With mNurZus set, only B, T and S rows produce output.
		/// </summary>
		private bool SUB_loopBELEG()
		{
			HostObject.VariablesPush();
			if ( ! HostObject.EvalBool("$[mNurZus]") ) 
			{
				if ( HostObject.CompareString("recPOS.VKZ","=",HostObject.EvalString("H")) ) 
				{
					SUB_subH();
				}
				if ( HostObject.CompareString("recPOS.VKZ","=",HostObject.EvalString("J")) ) 
				{
					SUB_subJ();
				}
				if ( HostObject.CompareString("recPOS.VKZ","=",HostObject.EvalString("P")) ) 
				{
					SUB_subJ();
				}
				if ( HostObject.CompareString("recPOS.VKZ","=",HostObject.EvalString("U")) ) 
				{
					SUB_subU();
				}
				if ( HostObject.CompareString("recPOS.VKZ","=",HostObject.EvalString("Z")) ) 
				{
					SUB_subZ();
				}
				if ( HostObject.CompareString("recPOS.VKZ","=",HostObject.EvalString("X")) ) 
				{
					SUB_subX();
				}
			}
			if ( HostObject.CompareString("recPOS.VKZ","=",HostObject.EvalString("B")) ) 
			{
				SUB_subB();
			}
			if ( HostObject.CompareString("recPOS.VKZ","=",HostObject.EvalString("T")) ) 
			{
				SUB_subT();
			}
			if ( HostObject.CompareString("recPOS.VKZ","=",HostObject.EvalString("S")) ) 
			{
				SUB_subS();
			}
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Prints the column header when bNeedHdr is set and then clears it. It reserves ten lines
		/// (53 with ZlMax 63). A break here also calls SUB_Kopf, which sets bNeedHdr again, so the
		/// header then prints right under the new page head. The header is outKopfZus once bTitZus
		/// is set, otherwise KopfDetail.
		/// </summary>
		private bool SUB_subChkHdr()
		{
			HostObject.VariablesPush();
			if ( ! HostObject.EvalBool("$[bNeedHdr]") ) 
			{
				return HostObject.VariablesPop();
			}
			if ( HostObject.EvalBool("$[Zeile] >= ($[ZlMax] - 10)") ) 
				SUB_Fuss();
			if ( HostObject.EvalBool("$[Zeile] = 0") ) 
				SUB_Kopf();
			if ( HostObject.EvalBool("$[bTitZus]") ) 
				HostObject.ProcessResource("outKopfZus");
			else
				HostObject.ProcessResource("KopfDetail");
			HostObject.Set("bNeedHdr"," 0",true);
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Title heading in the summary. It is suppressed entirely when nTitelEbene is 1; otherwise
		/// it prints only for titles at level mBisEbene minus 1. The page and header checks run
		/// even when the level does not match.
		/// </summary>
		private bool SUB_sub4H()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("mTmp","N,2,0");
			HostObject.Set("mTmp"," $[mBisEbene] - 1",true);
			if ( HostObject.EvalBool("$[nTitelEbene] = 1") ) 
			{
				return HostObject.VariablesPop();
			}
			SUB_CheckPage();
			SUB_subChkHdr();
			if ( HostObject.EvalBool("$[recTIT.Ebene] = $[mTmp]") ) 
				HostObject.ProcessResource("outZusH");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Title sum in the summary, with the same price prefixes as SUB_subS4. When nTitelEbene is
		/// 1, every such row prints as outZus. Otherwise level mBisEbene minus 1 prints outZusS and
		/// level mBisEbene prints outZusU; with mBisEbene 3, for example, levels 2 and 3 print and
		/// all others do not.
		/// </summary>
		private bool SUB_sub4S()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("cPreis","C,15,0");
			HostObject.DefineVariable2("mTmp","N,2,0");
			HostObject.Set("mTmp"," $[mBisEbene] - 1",true);
			HostObject.Set("cPreis","$[recTIT.PREIS!0]",true);
			if ( HostObject.EvalBool("$[recTIT.NEP]") ) 
				HostObject.Set("cPreis","A ($[cPreis])",true);
			if ( HostObject.EvalBool("$[recTIT.Entfaellt]") ) 
				HostObject.Set("cPreis","E ($[cPreis])",true);
			if ( HostObject.EvalBool("$[recTIT.Bedarf]") ) 
				HostObject.Set("cPreis","B ($[cPreis])",true);
			if ( HostObject.EvalBool("$[mVerd]") ) 
				HostObject.Set("cPreis","..........",true);
			SUB_CheckPage();
			SUB_subChkHdr();
			if ( HostObject.EvalBool("$[nTitelEbene] = 1") ) 
			{
				HostObject.ProcessResource("outZus");
				return HostObject.VariablesPop();
			}
			if ( HostObject.EvalBool("$[recTIT.Ebene] = $[mTmp]") ) 
				HostObject.ProcessResource("outZusS");
			if ( HostObject.EvalBool("$[recTIT.Ebene] = $[mBisEbene]") ) 
				HostObject.ProcessResource("outZusU");
			return HostObject.VariablesPop();
		}

		/// <summary>
		/// Only SATZART 4 rows in recTIT are used, split by VKZ into headings (H) and sums (S); all
		/// other rows are skipped.
		/// </summary>
		private bool SUB_loopTITEL()
		{
			HostObject.VariablesPush();
			if ( ! HostObject.EvalBool("$[recTIT.SATZART]= 4") ) 
				return HostObject.VariablesPop();
			if ( HostObject.CompareString("recTIT.VKZ","=",HostObject.EvalString("H")) ) 
			{
				SUB_sub4H();
			}
			if ( HostObject.CompareString("recTIT.VKZ","=",HostObject.EvalString("S")) ) 
			{
				SUB_sub4S();
			}
			return HostObject.VariablesPop();
		}
	}
}
