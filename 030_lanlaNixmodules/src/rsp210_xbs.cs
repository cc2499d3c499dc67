/*
 * Builds a report through the host object by defining variables and lookup records, asking for
 * confirmation when no range filter is set, and then scanning recMAIN in the order that mOrder
 * picks. For each record, SUB_loopMAIN applies the range filters, opens related lookup records and
 * sums surcharges with SUB_looprecNE. It then computes derived prices and emits outMAIN after
 * SUB_CheckPage handles page breaks. SUB_subPaperDefs must run before the scan because Zeile and
 * ZlMax drive pagination. Each helper wraps its work in VariablesPush/VariablesPop and returns the
 * result of the pop.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
	/// <summary>
	/// Keeps no state of its own; every value lives in host variables and records that are reached
	/// by name.
	/// </summary>
	public class rsp210_xbs : IReportModule
	{

		/// <summary>
		/// Must be set before Execute is called, since every member dereferences it.
		/// </summary>
		public IReportHost HostObject { set; get; }

		public rsp210_xbs()
		{
			// parameterless constructor needed for dynamic creation
		}

		/// <summary>
		/// Returns true on every path, including when the user declines to continue and no output
		/// is written.
		/// </summary>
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
HostObject.DefineRecord("recADR", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("01"));
HostObject.DefineRecord("recMLOHN", "OPTIONEN", 0, 5, HostObject.EvalString(" 7006"));
HostObject.DefineRecord("recUST1", "OPTIONEN", 0, 5, HostObject.EvalString(" 7003"));
// Filter variables are defined only if absent, so values the caller set beforehand are kept;
// otherwise they start empty and that filter is off.
if (!HostObject.IsVar("mOrder")) {
    HostObject.DefineVariable2("mOrder", "L,1,0");
}
if (!HostObject.IsVar("VonArtNr")) {
    HostObject.DefineVariable2("VonArtNr", "u,20,0");
}
if (!HostObject.IsVar("BisArtNr")) {
    HostObject.DefineVariable2("BisArtNr", "u,20,0");
}
if (!HostObject.IsVar("VonSuch")) {
    HostObject.DefineVariable2("VonSuch", "u,15,0");
}
if (!HostObject.IsVar("BisSuch")) {
    HostObject.DefineVariable2("BisSuch", "u,15,0");
}
if (!HostObject.IsVar("VonWg")) {
    HostObject.DefineVariable2("VonWg", "u,6,0");
}
if (!HostObject.IsVar("BisWg")) {
    HostObject.DefineVariable2("BisWg", "u,6,0");
}
// With mOrder false, confirmation is requested only when both article-number bounds are empty;
// with mOrder true, only when both match-code bounds are empty.
if (!HostObject.EvalBool("$[mOrder]")) {
    if (HostObject.IsEmpty("VonArtNr") && HostObject.IsEmpty("BisArtNr") && !HostObject.YesNo(HostObject.EvalString("Sie haben kein Atikelnummern-Filter angegeben. Wollen Sie trotzdem fortsetzen ?"))) {
        return true;
    }
} else if (HostObject.IsEmpty("VonSuch") && HostObject.IsEmpty("BisSuch") && !HostObject.YesNo(HostObject.EvalString("Sie haben kein Matchcode-Filter angegeben. Wollen Sie trotzdem fortsetzen ?"))) {
    return true;
}
{SUB_subPaperDefs();}
// Passes 1 or 0 as the third argument depending on mOrder, and positions at the lower bound when
// one is given so the scan starts there instead of at the first record.
if (HostObject.EvalBool("($[mOrder]) = (1)")) {
    HostObject.DefineRecord("recMAIN", "STAMMPOSITIONEN", 1, 0, HostObject.EvalString(""));
    if (!HostObject.IsEmpty("VonSuch")) {
        HostObject.FindRecord("recMain", HostObject.EvalString("$[VonSuch]"));
    }
} else {
    HostObject.DefineRecord("recMAIN", "STAMMPOSITIONEN", 0, 0, HostObject.EvalString(""));
    if (!HostObject.IsEmpty("VonArtNr")) {
        HostObject.FindRecord("recMain", HostObject.EvalString("$[VonArtNr]"));
    }
}
// These control lines open the job and first page; ENDPAGE and ENDJOB at the end close them in
// reverse order.
HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
HostObject.Set("Zeile", "0", true);
HostObject.ProcessResource("KopfBericht");
HostObject.ProcessResource("KopfDetail");
// SUB_loopMAIN may call BreakRecord to end this scan early once the upper bound is passed.
while (!HostObject.TestEof("recMAIN")) {
  {SUB_loopMAIN();}
  HostObject.SkipRecord("recMAIN");
}
// Sets Zeile to ZlMax before the final footer, matching what SUB_Fuss does for page footers.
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
		/// Ends the current page and starts the next, raising Seite by one and resetting Zeile so
		/// the next SUB_CheckPage prints a header.
		/// </summary>
		private bool SUB_Fuss()
		{
			HostObject.VariablesPush();
HostObject.Set("Zeile", "$[ZlMax]", true);
HostObject.ProcessResource("FussSeite");
HostObject.ProcessResource("outPost");
HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
HostObject.Set("Seite", "$[Seite]+1", true);
HostObject.Set("Zeile", "0", true);
HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
return HostObject.VariablesPop();

		}
		private bool SUB_CheckPage()
		{
			HostObject.VariablesPush();
// A break happens one line before ZlMax; for example, with ZlMax 83 a footer is written once Zeile
// reaches 82.
if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-1)")) {
    {SUB_Fuss();}
}
// Runs after a break, because SUB_Fuss leaves Zeile at 0.
if (HostObject.EvalBool("$[Zeile] = 0")) {
    {SUB_Kopf();}
}
return HostObject.VariablesPop();

		}
		private bool SUB_looprecNE()
		{
			HostObject.VariablesPush();
HostObject.DefineVariable2("NePrs", "d,8,6");
// If no matching recFSNE exists, the method returns early and adds nothing to EkNe100.
HostObject.DefineRecord("recFSNE", "NICHTEISENDATEN", 0, 2, HostObject.EvalString("$[recNE.NEKZ<2]"));
if (HostObject.TestEof("recFSNE")) {
    return HostObject.VariablesPop();
}
HostObject.Set("NePrs", "($[recFSNE.TAGESPREIS]/$[recFSNE.KGJEPREIS])-($[recNE.BASISPREIS]/$[recNE.KGJEBASIS])", true);
// Example: TAGESPREIS 800/KGJEPREIS 100 = 8 minus BASISPREIS 600/KGJEBASIS 100 = 6 gives 2; with
// GEWICHT 5 and GEBINDE 10, NePrs = 100*(2*5)/10 = 100.
HostObject.Set("NePrs", "(100 * ($[NePrs] * $[recNE.GEWICHT])) / $[recNE.GEBINDE]", true);
HostObject.Set("EkNe100", "$[EkNe100]+$[NePrs]", true);
return HostObject.VariablesPop();

		}
		private bool SUB_loopMAIN()
		{
			HostObject.VariablesPush();
// A false yield result ends the whole scan, not just this record.
if (!HostObject.GetYieldResult(HostObject.EvalString("$[recMAIN.Lkz]/$[recMAIN.Artnr]"))) {
    HostObject.BreakRecord("recMAIN");
    return HostObject.VariablesPop();
}
// The key is the first 2 characters of LKZ followed by the first 18 of ARTNR, compared as strings;
// records below the lower bound are skipped.
if (!HostObject.IsEmpty("VonArtNr") && HostObject.CompareString("VonArtNr", ">", HostObject.EvalString("$[recMAIN.LKZ<2]$[recMAIN.ARTNR<18]"))) {
    return HostObject.VariablesPop();
}
// Past the upper bound, only article-number order breaks the scan, because later records there
// sort higher too; in match-code order the record is just skipped.
if (!HostObject.IsEmpty("BisArtNr") && HostObject.CompareString("BisArtNr", "<", HostObject.EvalString("$[recMAIN.LKZ<2]$[recMAIN.ARTNR<18]"))) {
    if (!HostObject.EvalBool("$[mOrder]")) {
        HostObject.BreakRecord("recMAIN");
    }
    return HostObject.VariablesPop();
}
if (!HostObject.IsEmpty("VonSuch") && HostObject.CompareString("VonSuch", ">", HostObject.EvalString("$[recMAIN.SUCHEN<15]"))) {
    return HostObject.VariablesPop();
}
// Mirror of the article-number check: a break happens only in match-code order.
if (!HostObject.IsEmpty("BisSuch") && HostObject.CompareString("BisSuch", "<", HostObject.EvalString("$[recMAIN.SUCHEN<15]"))) {
    if (HostObject.EvalBool("$[mOrder]")) {
        HostObject.BreakRecord("recMAIN");
    }
    return HostObject.VariablesPop();
}
// The product-group bounds only skip records and never break, since neither scan order follows
// WARGRU.
if (!HostObject.IsEmpty("VonWg") && HostObject.CompareString("VonWg", ">", HostObject.EvalString("$[recMAIN.WARGRU<6]"))) {
    return HostObject.VariablesPop();
}
if (!HostObject.IsEmpty("BisWg") && HostObject.CompareString("BisWg", "<", HostObject.EvalString("$[recMAIN.WARGRU<6]"))) {
    return HostObject.VariablesPop();
}
HostObject.DefineRecord("recPE", "PREISEINHEITEN", 0, 2, HostObject.EvalString("$[recMAIN.PE>2]"));
HostObject.TestEof("recPE");
HostObject.DefineRecord("recME", "MENGENEINHEITEN", 0, 4, HostObject.EvalString("$[recMAIN.EINHEIT>4]"));
HostObject.TestEof("recME");
HostObject.DefineRecord("recKGL", "KALKULATIONSGRUPPEN", 0, 2, HostObject.EvalString("$[recMAIN.KGLOHN>2]"));
HostObject.TestEof("recKGL");
HostObject.DefineRecord("recKGM", "KALKULATIONSGRUPPEN", 0, 2, HostObject.EvalString("$[recMAIN.KGMAT>2]"));
HostObject.TestEof("recKGM");
HostObject.DefineVariable2("PrsFak", "d,8,3");
HostObject.DefineVariable2("VkMat1", "d,8,2");
HostObject.DefineVariable2("VkLohn1", "d,8,2");
HostObject.DefineVariable2("VkGes1", "d,8,2");
HostObject.DefineVariable2("EkJe1", "d,8,2");
HostObject.DefineVariable2("EkNe100", "d,8,2");
HostObject.DefineVariable2("Vk2MincMwst", "d,8,2");
// A zero product is replaced by 1 so the division by PrsFak below cannot divide by zero.
HostObject.Set("PrsFak", "$[recPE.FAKTOR]*$[recMAIN.GEBINDE]", true);
if (HostObject.EvalBool("0=$[PrsFak]")) {
    HostObject.Set("PrsFak", "1", true);
}
HostObject.DefineRecord("recNE", "NEZUSCHLAEGE", 0, 20, HostObject.EvalString("$[recMAIN.LKZ<2]$[recMAIN.ARTNR<18]"));
// Surcharges are summed only when NEANTEIL is true.
if (HostObject.EvalBool("$[recMAIN.NEANTEIL]")) {
    while (!HostObject.TestEof("recNE")) {
      {SUB_looprecNE();}
      HostObject.SkipRecord("recNE");
    }
}
HostObject.Set("EkJe1", "   ($[recMAIN.EKMAT]/$[PrsFak])+$[recMAIN.ZUBEHOERDM]+($[EkNe100]/100)+0.005", true);
HostObject.Set("VkMat1", "  $[EkJe1] * (1 + ($[recKGM.VHMAT]/100))", true);
HostObject.Set("VkLohn1", " ($[recMAIN.ZEIT] * $[recMLOHN.OPTDATAD]) * (1 + ($[recKGL.VHLOHN]/100))", true);
HostObject.Set("VkGes1", "  $[VkLohn1]+$[VkMat1]", true);
// Example: a rate of 19 gives the multiplier (100+19)/100 = 1.19.
HostObject.Set("Vk2MincMwst", " $[recMAIN.VKM2] * ((100 + $[recUST1.OPTDATAD]) / 100)", true);
{SUB_CheckPage();}
// Calling SUB_CheckPage first makes any page break and header come before this record's output.
HostObject.ProcessResource("outMAIN");
return HostObject.VariablesPop();

		}
		private bool SUB_subPaperDefs()
		{
			HostObject.VariablesPush();
HostObject.Set("mLPI", "8", true);
HostObject.Set("RepTitel", "Preisliste", true);
HostObject.Set("Heute", "H", true);
HostObject.Set("RandX", "      1,80", true);
HostObject.Set("RandY", "      0,80", true);
HostObject.Set("SizeX", "      18,0", true);
HostObject.Set("Seite", "      1", true);
HostObject.Set("Zeile", "      0", true);
// With mLPI 8, cyZeile is 2.54/8 = 0.3175, so ZlMax becomes about 26.5/0.3175 ≈ 83.5, stored in
// its declared format.
HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
HostObject.Set("ZlMax", "     26.5/$[cyZeile]", true);
return HostObject.VariablesPop();

		}
	}
}
