/*
 * Writes an hours report. For each address record whose Annr lies in VonNum..BisNum, it prints one
 * row per calendar target day in VonDatum..BisDatum, with target hours, booked hours and their
 * difference. Execute calls SUB_loopMAIN per address, which walks KALENDERSOLL rows through
 * SUB_loopZEIT, which sums ZEITERFASSUNG rows through SUB_loopTAG. Paging is manual: page and job
 * commands go out through WriteLine, and Zeile and ZlMax track the position.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rpusia_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }
	
	    public bool Execute()
        {
		    HostObject.DefineVariable2("RepTitel","C,50,0");
		    HostObject.DefineVariable2("Zeile","s,2,0");
		    HostObject.DefineVariable2("ZlMax","s,2,0");
		    HostObject.DefineVariable2("Seite","s,2,0");
		    HostObject.DefineVariable2("RandX","d,8,2");
		    HostObject.DefineVariable2("RandY","d,8,2");
		    HostObject.DefineVariable2("SizeX","d,8,2");
		    HostObject.DefineVariable2("Heute","D,10,0");
		    HostObject.DefineVariable2("cyZeile","d,8,3");
		    HostObject.DefineVariable2("mLPI","s,2,0");
		    HostObject.DefineVariable2("mNeueSeite","N,1,0");
		    HostObject.DefineVariable2("mTagMon","C,5,0");
		    HostObject.DefineVariable2("mVonZeit","C,8,0");
		    HostObject.DefineVariable2("mBisZeit","C,8,0");
		    HostObject.DefineVariable2("mSollSumme","N,12,2");
		    HostObject.DefineVariable2("mStundenSumme","N,12,2");
		    HostObject.DefineVariable2("mDiffSumme","N,12,2");
		
		    HostObject.DefineRecord("recADR","EIGENE_ANSCHRIFTEN",0,2,HostObject.EvalString("01"));

		    if (!HostObject.IsVar("VonNum"))
		    {
			    HostObject.DefineVariable2("VonNum","u,15,0");
		    }

		    if (!HostObject.IsVar("BisNum"))
		    {
			    HostObject.DefineVariable2("BisNum","u,15,0");
		    }

		    if (!HostObject.IsVar("VonDatum"))
		    {
			    HostObject.DefineVariable2("VonDatum","u,10,0");
		    }

		    if (!HostObject.IsVar("BisDatum"))
		    {
			    HostObject.DefineVariable2("BisDatum","u,10,0");
		    }

		    // Reorders the dates into year, month, day text so they compare as strings against
		    // mZeit, built from jahr, monat and tag; e.g. VonDatum 05.03.2024 gives mTagMon 05.03
		    // and mVonZeit 20240305.
		    HostObject.Set("mTagMon","$[VonDatum<5]");
		    HostObject.Set("mVonZeit","$[VonDatum>4]$[mTagMon>2]$[mTagMon<2]");
		    HostObject.Set("mTagMon","$[BisDatum<5]");
		    HostObject.Set("mBisZeit","$[BisDatum>4]$[mTagMon>2]$[mTagMon<2]");
		    // Paper values, including ZlMax and Seite, must exist before the first page command
		    // and the row loop use them.
		    SUB_subPaperDefs();

		    HostObject.DefineRecord("recKND","ADRESSSTAMM",6,2,HostObject.EvalString(" 4"));
		
		    HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
		    HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
		    HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
		    HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
		
		    // Totals and the page flag start at zero; mNeueSeite 0 lets the first printed address
		    // skip the page break in SUB_NeueSeite.
		    HostObject.Set("Zeile","0");
		    HostObject.Set("mNeueSeite","0");
		    HostObject.Set("mSollSumme","0");
		    HostObject.Set("mDiffSumme","0");
		    HostObject.Set("mStundenSumme","0");

		    while (!HostObject.TestEof("recKND"))
		    {
			    SUB_loopMAIN();
			    HostObject.SkipRecord("recKND");
		    }
		
		    // After the last address, the report footer goes at the last line, and the open page
		    // and job are closed, pairing with STARTPAGE and STARTJOB above.
		    HostObject.Set("Zeile","$[ZlMax]");
		    HostObject.ProcessResource("FussBericht");
		
		    HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
		    HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
	
		    return true;
        }

	    /// <summary>
	    /// Resets Zeile to 0 and prints the three header resources; SUB_CheckPage calls it once a
	    /// page starts.
	    /// </summary>
	    private bool SUB_Kopf()
        {
		    HostObject.VariablesPush();
		
		    HostObject.Set("Zeile","0");
		
		    HostObject.ProcessResource("KopfSeite");
		    HostObject.ProcessResource("outKopfInfo");
		    HostObject.ProcessResource("KopfDetail");

		    return HostObject.VariablesPop();
	    }

	    /// <summary>
	    /// Prints the page footer at ZlMax, closes the page, increments Seite and opens the next
	    /// page with Zeile back at 0.
	    /// </summary>
	    private bool SUB_Fuss()
        {
		    HostObject.VariablesPush();

		    HostObject.Set("Zeile","$[ZlMax]");

		    HostObject.ProcessResource("FussSeite");
		
		    HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
		    HostObject.Set("Seite","$[Seite]+1");
		    HostObject.Set("Zeile","0");
		    HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
		
		    return HostObject.VariablesPop();
	    }

	    /// <summary>
	    /// A full page, with Zeile at or past ZlMax, is closed first; because SUB_Fuss leaves Zeile
	    /// at 0, the header check then fires on the new page.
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
	    /// Breaks the page for an address only once mNeueSeite is 1, which SUB_loopZEIT sets for
	    /// any target row of an earlier address.
	    /// </summary>
	    private bool SUB_NeueSeite()
        {
		    HostObject.VariablesPush();
		
		    if (HostObject.EvalBool("$[mNeueSeite]=0"))
		    {
			    return HostObject.VariablesPop();
		    }

		    HostObject.Set("Zeile","$[ZlMax]");

		    HostObject.ProcessResource("FussSeite");
		
		    HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
		    HostObject.Set("Seite","$[Seite]+1");
		    HostObject.Set("Zeile","0");
		    HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));

		    return HostObject.VariablesPop();
	    }

	    /// <summary>
	    /// Adds the current time row's hours to mStunden only when its wage type exists and has
	    /// bsoll 1; other rows are ignored.
	    /// </summary>
	    private bool SUB_loopTAG()
        {
		    HostObject.VariablesPush();
		
		    HostObject.DefineRecord("recLOHN","LOHNARTEN",0,3,HostObject.EvalString("$[recZEIT.lohnart<3]"));
		
		    if (HostObject.TestEof("recLOHN"))
		    {
			    return HostObject.VariablesPop();
		    }

		    if (HostObject.EvalBool("1 = $[recLOHN.bsoll]"))
		    {
			    HostObject.Set("mStunden","$[mStunden] + $[recZEIT.stunden]");
		    }
		
		    return HostObject.VariablesPop();
	    }

	    /// <summary>
	    /// Handles one target calendar row. Rows missing day, month or year, or dated outside
	    /// VonDatum..BisDatum, print nothing, and an empty bound sets no limit.
	    /// </summary>
	    private bool SUB_loopZEIT()
        {
		    HostObject.VariablesPush();
		    HostObject.DefineVariable2("mZeit","u,8,0");

		    // Set before any filter, so even a skipped day makes the next address start a new
		    // page.
		    HostObject.Set("mNeueSeite","1");

		    HostObject.Set("mZeit","$[recSOLL.jahr]$[recSOLL.monat]$[recSOLL.tag]");

		    if (HostObject.IsEmpty("recSOLL.tag"))
		    {
			    return HostObject.VariablesPop();
		    }

		    if (HostObject.IsEmpty("recSOLL.monat"))
		    {
			    return HostObject.VariablesPop();
		    }

		    if (HostObject.IsEmpty("recSOLL.jahr"))
		    {
			    return HostObject.VariablesPop();
		    }

		    if (!HostObject.IsEmpty("VonDatum") && HostObject.CompareString("mVonZeit",">",HostObject.EvalString("$[mZeit<8]")))
		    {
			    return HostObject.VariablesPop();
		    }

		    if (!HostObject.IsEmpty("BisDatum") && HostObject.CompareString("mBisZeit","<",HostObject.EvalString("$[mZeit<8]")))
		    {
			    return HostObject.VariablesPop();
		    }

		    // Time rows are keyed by the address Annr and the day, so only that address's bookings
		    // for that date are summed.
		    HostObject.DefineRecord("recZEIT","ZEITERFASSUNG",3,12,HostObject.EvalString("$[recKND.Annr<4]$[mZeit<8]"));

		    HostObject.Set("mStunden","0");

		    while (!HostObject.TestEof("recZEIT"))
		    {
			    SUB_loopTAG();
			    HostObject.SkipRecord("recZEIT");
		    }

		    HostObject.Set("mDatum","$[recSOLL.tag].$[recSOLL.monat].$[recSOLL.jahr]");

		    HostObject.Set("mSoll","$[recSOLL.sstunden]");
		    // The difference is booked minus target, e.g. 6.5 booked against 8 target gives -1.5,
		    // which is then added to mDiffSumme.
		    HostObject.Set("mDiff","$[mStunden] - $[mSoll]");
		
		    HostObject.Set("mDiffSumme","$[mDiffSumme] + $[mDiff]");
		    HostObject.Set("mSollSumme","$[mSollSumme] + $[mSoll]");
		    HostObject.Set("mStundenSumme","$[mStundenSumme] + $[mStunden]");
		
		    // The page check comes before outMAIN, so a full page is closed and a header printed
		    // before the row.
		    SUB_CheckPage();
		
		    HostObject.ProcessResource("outMAIN");
		
		    return HostObject.VariablesPop();
	    }

	    private bool SUB_loopMAIN()
        {
		    HostObject.VariablesPush();

		    HostObject.DefineVariable2("mDatum","C,10,0");
		    HostObject.DefineVariable2("mStunden","N,12,2");
		    HostObject.DefineVariable2("mSoll","N,12,2");
		    HostObject.DefineVariable2("mDiff","N,12,2");
		    HostObject.DefineVariable2("mTmp","C,8,0");

		    // Addresses outside VonNum..BisNum return early; an empty bound is not applied.
		    if (!HostObject.IsEmpty("BisNum") && HostObject.CompareString("recKND.Annr",">", HostObject.EvalString("$[BisNum<4]")))
		    {
			    return HostObject.VariablesPop();
		    }

		    if (!HostObject.IsEmpty("VonNum") && HostObject.CompareString("recKND.Annr","<", HostObject.EvalString("$[VonNum<4]")))
		    {
			    return HostObject.VariablesPop();
		    }
		
		    SUB_NeueSeite();
		    HostObject.ProcessResource("KopfSeite");
		    HostObject.ProcessResource("outKopfInfo");
		    HostObject.ProcessResource("KopfDetail");

		    // Totals restart for every address that passes the range filter.
		    HostObject.Set("mStundenSumme","0");
		    HostObject.Set("mSollSumme","0");
		    HostObject.Set("mDiffSumme","0");

		    HostObject.Set("mTmp","$[mVonZeit<4]");
		
		    // When the from and to dates share their year, target rows are read for the address's
		    // BaGruppe and that year only; the fallback reads every row of the group.
		    if (HostObject.CompareString("mTmp","=",HostObject.EvalString("$[mBisZeit<4]")))
            {
			    HostObject.DefineRecord("recSOLL","KALENDERSOLL",0,6,HostObject.EvalString("$[recKND.BaGruppe<2]$[mVonZeit<4]"));
            }
		    else
		    {
			    HostObject.Set("mTmp","$[mVonZeit<6]");
			    if (HostObject.CompareString("mTmp","=",HostObject.EvalString("$[mBisZeit<6]")))
				    HostObject.DefineRecord("recSOLL","KALENDERSOLL",0,8,HostObject.EvalString("$[recKND.BaGruppe<2]$[mVonZeit<6]"));
			    else
				    HostObject.DefineRecord("recSOLL","KALENDERSOLL",0,2,HostObject.EvalString("$[recKND.BaGruppe<2]"));
            }

		    while (!HostObject.TestEof("recSOLL"))
		    {
			    SUB_loopZEIT();
			    HostObject.SkipRecord("recSOLL");
		    }
		
		    return HostObject.VariablesPop();
	    }

	    /// <summary>
	    /// cyZeile is 2.54/8 = 0.3175, and ZlMax is 27.4 divided by that, minus 2, about 84 lines
	    /// per page.
	    /// </summary>
	    private bool SUB_subPaperDefs()
        {
		    HostObject.VariablesPush();
		
		    HostObject.Set("mLPI","8");
		    HostObject.Set("RepTitel","Produktive Stunden");
		    HostObject.Set("Heute","H");
		    HostObject.Set("RandX","      1,80");
		    HostObject.Set("RandY","      0,80");
		    HostObject.Set("SizeX","      17,5");
		    HostObject.Set("Seite","      1");
		    HostObject.Set("Zeile","      0");
		    HostObject.Set("cyZeile","    2.54/$[mLPI]");
		    HostObject.Set("ZlMax","     (27.4/$[cyZeile]) - 2");

		    return HostObject.VariablesPop();
	    }
    }
}
