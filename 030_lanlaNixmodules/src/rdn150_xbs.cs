/*
 * Exports article master records ("Teil") as semicolon-delimited lines through the host's
 * WriteLine. A V header line comes first, then the lines for each article that DoCase selects, and
 * SUB_OutE runs after the loop. Execute defines the shared host variables, positions Teil at the
 * lower group bound, and calls SUB_TeilLoop for each Teil record. SUB_TeilLoop filters by group
 * range and derives price, price unit and unit name, then calls the output subroutines, which read
 * those derived variables by name from the host. Every SUB_ method opens with VariablesPush and
 * returns VariablesPop on each of its return paths.
 */
using lanlaNix;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rdn150_xbs : IReportModule
	{
		public IReportHost HostObject { get; set; }

		public rdn150_xbs()
		{
		}

		public bool Execute()
		{
			HostObject.DefineVariable2("ReportTitel", "C,40,0");
			HostObject.Set("ReportTitel", "$[mp_Titel]", true);
			// Teil drives the export and is keyed by the KeyLkz parameter; FsPe and FsMe are
			// lookup tables defined with empty keys and positioned per article later with
			// FindRecord.
			HostObject.DefineRecord("Teil", "STAMMPOSITIONEN", 3, 2, HostObject.EvalString("$[KeyLkz<2]"));
			HostObject.DefineRecord("FsPe", "PREISEINHEITEN", 0, 0, HostObject.EvalString(""));
			HostObject.DefineRecord("FsMe", "MENGENEINHEITEN", 0, 0, HostObject.EvalString(""));
			HostObject.DefineVariable2("Charset", "C,10,0");
			HostObject.DefineVariable2("Zeile", "N,8,0");
			HostObject.DefineVariable2("DoCase", "u,3,0");
			HostObject.DefineVariable2("mWgVon", "C,8,0");
			HostObject.DefineVariable2("mWgBis", "C,8,0");
			HostObject.DefineVariable2("mWgTmp", "C,8,0");
			// Both bounds are wrapped in "N...N" the same way mWgTmp is in SUB_TeilLoop, so the
			// string comparisons there compare values of the same shape.
			HostObject.Set("mWgVon", "N$[KeyVonWrg<6]N", true);
			HostObject.Set("mWgBis", "N$[KeyBisWrg<6]N", true);
			HostObject.Set("Charset", "OEM", true);
			HostObject.Set("Zeile", "0", true);
			// Teil is repositioned only when a lower bound is given; otherwise the scan starts
			// where DefineRecord leaves it.
			if (!HostObject.IsEmpty("KeyVonWrg"))
			{
				HostObject.FindRecord("Teil", HostObject.EvalString("$[KeyVonWrg<6]"));
			}
			this.SUB_OutV();
			while (!HostObject.TestEof("Teil"))
			{
				this.SUB_TeilLoop();
				HostObject.SkipRecord("Teil");
			}
			this.SUB_OutE();
			return true;
		}

		private bool SUB_TeilLoop()
		{
			HostObject.VariablesPush();
			// A record that fails GetYieldResult calls BreakRecord on Teil, not a plain return as
			// for the lower-bound check below.
			if (!HostObject.GetYieldResult(HostObject.EvalString("$[Teil.Lkz]/$[Teil.Artnr]")))
			{
				HostObject.BreakRecord("Teil");
				return HostObject.VariablesPop();
			}
			HostObject.Set("mWgTmp", "N$[Teil.Wargru<6]N", true);
			if (!HostObject.IsEmpty("KeyVonWrg"))
			{
				// A record below the lower bound is only skipped, and the loop continues; a record
				// above the upper bound also calls BreakRecord on Teil.
				if (HostObject.CompareString("mWgTmp", "<", HostObject.EvalString("$[mWgVon<8]")))
				{
					return HostObject.VariablesPop();
				}
			}
			HostObject.Set("mWgTmp", "N$[Teil.Wargru<6]N", true);
			if (!HostObject.IsEmpty("KeyBisWrg"))
			{
				if (HostObject.CompareString("mWgTmp", ">", HostObject.EvalString("$[mWgBis<8]")))
				{
					HostObject.BreakRecord("Teil");
					return HostObject.VariablesPop();
				}
			}
			// These per-article variables are defined inside this push/pop bracket and are read by
			// the SUB_Out* and SUB_NeLoop calls made further down, before the final pop.
			HostObject.DefineVariable2("mPe", "N,12,0");
			HostObject.DefineVariable2("mPrsFakt", "N,14,3");
			HostObject.DefineVariable2("mPreis", "N,12,0");
			HostObject.DefineVariable2("mRab1", "N,6,0");
			HostObject.DefineVariable2("mRab2", "N,6,0");
			HostObject.DefineVariable2("mMe", "C,6,0");
			HostObject.DefineVariable2("mRABGRU", "C,4,0");
			HostObject.DefineVariable2("mWARGRU", "C,3,0");
			HostObject.DefineVariable2("mTXTNR", "C,18,0");
			HostObject.Set("mPrsFakt", "$[Teil.Gebinde]", true);
			// Price and discounts are scaled by 100, e.g. BRUTTOEK 12.50 gives mPreis 1250 in a
			// field with no decimals.
			HostObject.Set("mPreis", "$[Teil.BRUTTOEK] * 100", true);
			HostObject.Set("mRab1", "$[Teil.RABATT1] * 100", true);
			HostObject.Set("mRab2", "$[Teil.RABATT1] * 100", true);
			HostObject.Set("mPe", "0", true);
			HostObject.Set("mRABGRU", "$[Teil.RABGRU]", true);
			HostObject.Set("mWARGRU", "$[Teil.WARGRU]", true);
			HostObject.Set("mTXTNR", "$[Teil.TEXTNR]", true);
			// The lookups use the article's Pe and Einheit codes; with no FsMe match mMe is not
			// set, and with no FsPe match the Faktor step below is skipped.
			HostObject.FindRecord("FsPe", HostObject.EvalString("$[Teil.Pe>2]"));
			HostObject.FindRecord("FsMe", HostObject.EvalString("$[Teil.Einheit>4]"));
			if (!HostObject.TestEof("FsMe"))
			{
				HostObject.Set("mMe", "$[FsMe.NAME] ", true);
			}
			// A Gebinde of zero or less counts as 1, e.g. Gebinde 0 with FsPe.Faktor 100 gives
			// mPrsFakt 100.
			if (HostObject.EvalBool("$[mPrsFakt]<=0"))
			{
				HostObject.Set("mPrsFakt", "1", true);
			}
			if (!HostObject.TestEof("FsPe"))
			{
				HostObject.Set("mPrsFakt", " $[mPrsFakt] * $[FsPe.Faktor]", true);
			}
			// Only the factors 1, 10, 100 and 1000 are kept as an exponent in mPe (1 leaves 0, 10
			// gives 1, 100 gives 2, 1000 gives 3) with mPreis unchanged; any other factor is
			// divided into the price, e.g. Gebinde 5 with no FsPe match turns mPreis 1250 into 250
			// and leaves mPe 0.
			if (!HostObject.EvalBool(" ($[mPrsFakt]<>1) & ($[mPrsFakt]<>10) & ($[mPrsFakt]<>100)  & ($[mPrsFakt]<>1000) "))
			{
				if (HostObject.EvalBool(" $[mPrsFakt]=10 "))
				{
					HostObject.Set("mPe", "1", true);
				}
				if (HostObject.EvalBool(" $[mPrsFakt]=100 "))
				{
					HostObject.Set("mPe", "2", true);
				}
				if (HostObject.EvalBool(" $[mPrsFakt]=1000 "))
				{
					HostObject.Set("mPe", "3", true);
				}
			}
			else
			{
				HostObject.Set("mPreis", "$[mPreis] / $[mPrsFakt]  ", true);
			}
			// DoCase 101 writes A and B lines, 102 a P line, 104 a C line only when KZPOS is not A
			// and ZEIT is positive, 190 one C line per KLEINTEILE row; any other value writes
			// nothing for this article.
			if (HostObject.CompareString("DoCase", "=", HostObject.EvalString("101")))
			{
				this.SUB_OutA();
				this.SUB_OutB();
			}
			else if (HostObject.CompareString("DoCase", "=", HostObject.EvalString("102")))
			{
				this.SUB_OutP();
			}
			else if (HostObject.CompareString("DoCase", "=", HostObject.EvalString("104")))
			{
				if (!HostObject.CompareString("Teil.KZPOS", "=", HostObject.EvalString("A")))
				{
					if (HostObject.EvalBool(" $[Teil.ZEIT] > 0 "))
					{
						this.SUB_OutC();
					}
				}
			}
			else if (HostObject.CompareString("DoCase", "=", HostObject.EvalString("190")))
			{
				// Zube is redefined for each article, keyed by its LKZ and ARTNR.
				HostObject.DefineRecord("Zube", "KLEINTEILE", 0, 20, HostObject.EvalString("$[Teil.LKZ<2]$[Teil.ARTNR<18]"));
				while (!HostObject.TestEof("Zube"))
				{
					this.SUB_ZubeLoop();
					HostObject.SkipRecord("Zube");
				}
			}
			return HostObject.VariablesPop();
		}

		private bool SUB_OutA()
		{
			HostObject.VariablesPush();
			// When TEXTKZ is 2 the A line gets an empty text number, and SUB_OutB writes the long
			// text as D lines instead.
			if (HostObject.EvalBool("$[Teil.TEXTKZ]=2"))
			{
				HostObject.Set("mTXTNR", "", true);
			}
			HostObject.WriteLine(HostObject.EvalString("A;N;$[Teil.ARTNR];$[Teil.KZDRK1]0;$[Teil.BEZ1];$[Teil.MERKMAL];1;$[mPe];$[mMe];$[mPreis];$[mRABGRU];$[mWARGRU];$[mTXTNR];"));
			return HostObject.VariablesPop();
		}

		private bool SUB_OutB()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("mXWG", "C,7,0");
			HostObject.DefineVariable2("mFLT", "C,20,0");
			HostObject.Set("mXWG", "$[Teil.WARGRU<6]!", true);
			HostObject.Set("mXWG", "$[mXWG>4]", true);
			HostObject.Set("mXWG", "$[mXWG<3]", true);
			HostObject.WriteLine(HostObject.EvalString("B;N;$[Teil.ARTNR];$[Teil.SUCHEN];$[Teil.BSTNR];$[Teil.KATALOGSEI];;;;$[Teil.EANCODE];;$[mXWG];;;;;"));
			// DimZeile numbers one article's D lines and is shared by the long-text and
			// dimension-text loops, so dimension texts continue the numbering after the long text.
			HostObject.DefineVariable2("DimZeile", "N,3,0");
			HostObject.Set("DimZeile", "1", true);
			// The double negation means the long-text loop runs only when TEXTKZ equals 2.
			if (!HostObject.EvalBool("$[Teil.TEXTKZ]<>2"))
			{
				HostObject.Set("mFLT", "$[Teil.LKZ<2]$[Teil.ARTNR<18]", true);
				HostObject.DefineRecord("TextP", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("13$[mFLT<20]"));
				while (!HostObject.TestEof("TextP"))
				{
					this.SUB_DimT02Loop();
					HostObject.SkipRecord("TextP");
				}
			}
			HostObject.Set("mFLT", "$[Teil.LKZ<2]$[Teil.ARTNR<18]", true);
			HostObject.DefineRecord("DimT", "DIMENSIONSTEXTE", 0, 20, HostObject.EvalString("$[mFLT<20]"));
			while (!HostObject.TestEof("DimT"))
			{
				this.SUB_DimT01Loop();
				HostObject.SkipRecord("DimT");
			}
			// Z surcharge lines are written only when NEANTEIL evaluates true; mLfdNrNe numbers
			// them from 1 for each article.
			if (!HostObject.EvalBool("$[Teil.NEANTEIL]"))
			{
				return HostObject.VariablesPop();
			}
			HostObject.DefineVariable2("mLfdNrNe", "N,2,0");
			HostObject.Set("mLfdNrNe", "1", true);
			HostObject.Set("mFLT", "$[Teil.LKZ<2]$[Teil.ARTNR<18]", true);
			HostObject.DefineRecord("NeZu", "NEZUSCHLAEGE", 0, 20, HostObject.EvalString("$[mFLT<20]"));
			while (!HostObject.TestEof("NeZu"))
			{
				this.SUB_NeLoop();
				HostObject.SkipRecord("NeZu");
			}
			return HostObject.VariablesPop();
		}

		private bool SUB_DimT01Loop()
		{
			HostObject.VariablesPush();
			// Once DimZeile passes 99 further lines are dropped, so an article gets at most 99 D
			// lines across both loops.
			if (HostObject.EvalBool("$[DimZeile]>99"))
			{
				return HostObject.VariablesPop();
			}
			// Only KENNUNG F, T or E rows are written and counted; other rows use no line number.
			if (HostObject.CompareString("DimT.KENNUNG", "=", HostObject.EvalString("F")) || HostObject.CompareString("DimT.KENNUNG", "=", HostObject.EvalString("T")) || HostObject.CompareString("DimT.KENNUNG", "=", HostObject.EvalString("E")))
			{
				HostObject.WriteLine(HostObject.EvalString("D;N;$[DimT.ARTNR];$[DimZeile];$[DimT.KENNUNG];$[DimT.TEXTNR];$[DimT.TEXTZEILE];;;;;"));
				HostObject.Set("DimZeile", "$[DimZeile]+1", true);
			}
			return HostObject.VariablesPop();
		}

		private bool SUB_DimT02Loop()
		{
			HostObject.VariablesPush();
			if (HostObject.EvalBool("$[DimZeile]>99"))
			{
				return HostObject.VariablesPop();
			}
			HostObject.WriteLine(HostObject.EvalString("D;N;$[Teil.ARTNR];$[DimZeile];F;;$[TextP.DATEN];;;;;"));
			HostObject.Set("DimZeile", "$[DimZeile]+1", true);
			return HostObject.VariablesPop();
		}

		private bool SUB_ZubeLoop()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("ZbMenge", "N,10,0");
			// The reference quantity is scaled by 1000, e.g. REFMENGE 2.5 gives 2500.
			HostObject.Set("ZbMenge", "1000 * $[Zube.REFMENGE]", true);
			HostObject.WriteLine(HostObject.EvalString("C;N;ZUBEHOER;$[Teil.ARTNR];$[Zube.LFDNR];$[ZbMenge];$[Zube.REFARTNR];$[Zube.REFLKZ];"));
			return HostObject.VariablesPop();
		}

		private bool SUB_OutC()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("mZeit", "N,8,0");
			// The time is scaled by 10, e.g. ZEIT 1.5 gives 15.
			HostObject.Set("mZeit", "10 * $[Teil.ZEIT]", true);
			HostObject.Set("Zeile", "$[Zeile]+1", true);
			HostObject.WriteLine(HostObject.EvalString("C;N;ARBEIT-1;$[Teil.ARTNR];2;2;$[mZeit];"));
			return HostObject.VariablesPop();
		}

		private bool SUB_OutP()
		{
			HostObject.VariablesPush();
			// mPreis here already has the price-unit step of SUB_TeilLoop applied.
			HostObject.WriteLine(HostObject.EvalString("P;A;$[Teil.ARTNR];1;$[mPreis];1;$[mRab1];1;$[mRab2];;;;;;;;;;;;"));
			return HostObject.VariablesPop();
		}

		private bool SUB_NeLoop()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("BasPrs", "N,10,0");
			HostObject.DefineVariable2("BasFak", "N,10,0");
			HostObject.DefineVariable2("Gewicht", "N,10,0");
			HostObject.DefineVariable2("GewFak", "N,10,0");
			// BASISPREIS and Gewicht are scaled by 100, BasFak is 1000 / KGJEBASIS (100 gives 10),
			// and GewFak uses mPrsFakt from SUB_TeilLoop, e.g. factor 100 with Gebinde 1 gives
			// 100000.
			HostObject.Set("BasPrs", "100  * $[NeZu.BASISPREIS]", true);
			HostObject.Set("BasFak", "1000 / $[NeZu.KGJEBASIS]", true);
			HostObject.Set("Gewicht", "100 *$[NeZu.Gewicht]", true);
			HostObject.Set("GewFak", "(1000 * $[mPrsFakt]) / $[NeZu.Gebinde]", true);
			HostObject.WriteLine(HostObject.EvalString("Z;N;$[Teil.ARTNR];$[mLfdNrNe];4;$[NeZu.NEKZ];$[BasPrs];$[BasFak];$[Gewicht];$[GewFak]"));
			HostObject.Set("mLfdNrNe", "$[mLfdNrNe] + 1", true);
			return HostObject.VariablesPop();
		}

		private bool SUB_OutV()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("Heute", "D,10,0");
			HostObject.DefineVariable2("Monat", "C,5,0");
			HostObject.Set("Heute", "H", true);
			HostObject.Set("Monat", "$[Heute]", true);
			HostObject.Set("Monat", "$[Monat>2]", true);
			HostObject.DefineVariable2("Waehrung", "u,3,0");
			HostObject.DefineRecord("Opts", "OPTIONEN", 0, 0, HostObject.EvalString(""));
			// Option 7008 replaces the default currency DEM unless its text is empty or equals
			// "DM".
			HostObject.FindRecord("Opts", HostObject.EvalString(" 7008"));
			HostObject.Set("Waehrung", "DEM", true);
			if (!HostObject.TestEof("Opts"))
			{
				if (!HostObject.IsEmpty("Opts.OPTDATAC"))
				{
					if (!HostObject.CompareString("Opts.OPTDATAC", "=", HostObject.EvalString("DM")))
					{
						HostObject.Set("Waehrung", "$[Opts.OPTDATAC]", true);
					}
				}
			}
			HostObject.DefineVariable2("myName", "C,30,0");
			HostObject.DefineVariable2("myKurz", "u,13,0");
			// Anschr is not positioned with FindRecord; name and short name come from its current
			// record when not at EOF.
			HostObject.DefineRecord("Anschr", "EIGENE_ANSCHRIFTEN", 0, 0, HostObject.EvalString(""));
			if (!HostObject.TestEof("Anschr"))
			{
				HostObject.Set("myName", "$[Anschr.NAME1]", true);
				HostObject.Set("myKurz", "$[Anschr.KURZNAME]", true);
			}
			HostObject.DefineVariable2("Info2", "C,40,0");
			HostObject.Set("Info2", "Stand $[Heute], War.Grp.: $[KeyVonWrg]..$[KeyBisWrg]", true);
			HostObject.Set("Zeile", "$[Zeile]+1", true);
			// Unlike the article lines, the V line joins formatted fields without semicolons.
			HostObject.WriteLine(HostObject.EvalString("V $[Heute>2]$[Monat]$[Heute<2]$[ReportTitel<40]$[Info2<40](C) $[myName<31]04$[Waehrung<3]"));
			return HostObject.VariablesPop();
		}

		private bool SUB_OutE()
		{
			HostObject.VariablesPush();
			// SUB_OutE writes no line; it only advances Zeile.
			HostObject.Set("Zeile", "$[Zeile]+1", true);
			return HostObject.VariablesPop();
		}
    }
}
