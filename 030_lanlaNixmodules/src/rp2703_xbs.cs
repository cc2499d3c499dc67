/*
 * Prints a maintenance or repair order by defining report variables on the host and loading a
 * chain of linked records from the order number in pIdent. It then writes job and page commands
 * and fills the page in a fixed order: header, order text, parts and checklist, measurement
 * columns, blank lines, and a footer. The shared row counter Zeile and the counters cntMessW,
 * cntTeile, cntListe and LfdNr carry state across the SUB_ methods. Every SUB_ method opens with
 * VariablesPush and calls VariablesPop on each of its exit paths.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp2703_xbs : IReportModule
		{
        public IReportHost HostObject { get; set; }
        public rp2703_xbs ()
            {
            }
        public bool Execute ()
            {

		HostObject.DefineVariable2("Zeile","s,2,0");
		HostObject.DefineVariable2("ZlMax","s,2,0");
		HostObject.DefineVariable2("Seite","s,2,0");
		HostObject.DefineVariable2("RandX","d,8,2");
		HostObject.DefineVariable2("RandY","d,8,2");
		HostObject.DefineVariable2("SizeX","d,8,2");
		HostObject.DefineVariable2("Heute","D,10,0");
		HostObject.DefineVariable2("cyZeile","d,8,3");
		HostObject.DefineVariable2("mLPI","s,2,0");
		HostObject.DefineVariable2("cntMessW","s,2,0");
		HostObject.DefineVariable2("cntTeile","s,2,0");
		HostObject.DefineVariable2("cntListe","s,2,0");
		HostObject.DefineVariable2("maxDetails","s,2,0");
		HostObject.DefineVariable2("LfdNr","s,2,0");
		HostObject.DefineVariable2("cDimName1","u,40,0");
		HostObject.DefineVariable2("cDimName2","u,40,0");
		HostObject.DefineVariable2("cDimName3","u,40,0");
		HostObject.DefineVariable2("cDimName4","u,40,0");
		HostObject.DefineVariable2("mHeader","C,80,0");
		HostObject.DefineVariable2("fntLITT","C,40,0");
		HostObject.DefineVariable2("fntHDR","C,40,0");
		HostObject.DefineVariable2("fntTXT","C,40,0");
		// Line height and page capacity below are derived from this lines-per-inch value, so it
		// must be set before cyZeile and ZlMax.
		HostObject.Set("mLPI","       7",true);
		// Each of the four dimension names comes from the caller when pDimNameN exists. Otherwise
		// it defaults to the same text, so with no parameters a dimension record named that way
		// fills all four value columns.
		if ( HostObject.IsVar("pDimName1")) {
		HostObject.Set("cDimName1","$[pDimName1]",true);
		} else {
		HostObject.Set("cDimName1","Hersteller",true);
		}
		if ( HostObject.IsVar("pDimName2")) {
		HostObject.Set("cDimName2","$[pDimName2]",true);
		} else {
		HostObject.Set("cDimName2","Hersteller",true);
		}
		if ( HostObject.IsVar("pDimName3")) {
		HostObject.Set("cDimName3","$[pDimName3]",true);
		} else {
		HostObject.Set("cDimName3","Hersteller",true);
		}
		if ( HostObject.IsVar("pDimName4")) {
		HostObject.Set("cDimName4","$[pDimName4]",true);
		} else {
		HostObject.Set("cDimName4","Hersteller",true);
		}
		// mNadel is created when missing so that EvalBool below always has a variable to read; it
		// picks between the Courier font set and the Arial font set.
		if ( ! HostObject.IsVar("mNadel")) {
		HostObject.DefineVariable2("mNadel","L,1,0");
		}
		if ( HostObject.EvalBool("$[mNadel]")) {
		SUB_subNadel();
		} else {
		SUB_subLaser();
		}
		if ( ! HostObject.IsVar("bDrkBez2")) {
		HostObject.DefineVariable2("bDrkBez2","L,1,0");
		}
		HostObject.Set("RandX","      1,80",true);
		HostObject.Set("RandY","      0,80",true);
		HostObject.Set("SizeX","      17,50",true);
		HostObject.Set("Seite","      1",true);
		HostObject.Set("Zeile","      0",true);
		// With mLPI 7 this gives 2.54/7, about 0.363 per row. ZlMax is then (26.5/0.363) - 1,
		// about 72 rows per page.
		HostObject.Set("cyZeile","    2.54/$[mLPI]",true);
		HostObject.Set("ZlMax","     (26.5/$[cyZeile]) - 1",true);
		HostObject.Set("Heute","H",true);
		// maxDetails becomes the larger of maxMessW and maxTeile + maxListe + 1. For example,
		// maxMessW 5, maxTeile 3 and maxListe 4 gives 5 < 8, so maxDetails is 8.
		HostObject.Set("maxDetails","$[maxMessW]",true);
		if ( HostObject.EvalBool("($[maxDetails]) < ($[maxTeile] + $[maxListe] + 1)")) {
		HostObject.Set("maxDetails","$[maxTeile] + $[maxListe] +  1",true);
		}
		if ( ! HostObject.IsVar("pIdent")) {
		HostObject.DefineVariable2("pIdent","N,8,0");
		}
		if ( ! HostObject.IsVar("mDevice")) {
		HostObject.DefineVariable2("mDevice","C,20,0");
		}
		if ( HostObject.IsEmpty("mDevice")) {
		HostObject.Set("mDevice","Service",true);
		}
		// The records form a chain, and each key is read from a record defined on an earlier line.
		// recObject and recAnlage depend on recAuftrag, and recKunde and recStando depend on
		// recObject, so this order must be kept.
		HostObject.DefineRecord("recAuftrag", "WARTUNGSAUFTRAEGE",0,8,HostObject.EvalString("$[pIdent>8]"));
		HostObject.DefineRecord("recObject", "WARTUNGSOBJEKTE",0,8,HostObject.EvalString("$[recAuftrag.ObjektId>8]"));
		HostObject.DefineRecord("recAnlage", "WARTUNGSANLAGEN",0,8,HostObject.EvalString("$[recAuftrag.AnlagenId>8]"));
		HostObject.DefineRecord("recMonteur", "ADRESSSTAMM",6,6,HostObject.EvalString(" 4$[recAuftrag.Monteur<4]"));
		HostObject.DefineRecord("recKunde", "ADRESSSTAMM",0,15,HostObject.EvalString("$[recObject.KdNr<15]"));
		HostObject.DefineRecord("recStando", "ADRESSSTAMM",0,15,HostObject.EvalString("$[recObject.Standort<15]"));
		HostObject.DefineRecord("recEIGA", "EIGENE_ANSCHRIFTEN",0,2,HostObject.EvalString("01"));
		// Art 2 selects the repair title and any other value selects the maintenance title. The
		// title also feeds mJobHead, which names the job and the target.
		if ( HostObject.EvalBool("$[recAuftrag.Art] = 2")) {
		HostObject.Set("mHeader","Reparaturauftrag",true);
		} else {
		HostObject.Set("mHeader","Wartungsauftrag",true);
		}
		HostObject.DefineVariable2("mDrkDatum","D,10,0");
		HostObject.DefineVariable2("mDrkDayMon","C,5,0");
		HostObject.Set("mDrkDatum","H",true);
		HostObject.Set("mDrkDayMon","$[mDrkDatum<5]",true);
		HostObject.DefineVariable2("mJobHead","C,250,0");
		HostObject.Set("mJobHead","$[mHeader]-$[recAuftrag.Nr]",true);
		HostObject.DefineVariable2("cTermin","C,8,0");
		HostObject.DefineVariable2("cBezeich","C,50,0");
		// cTermin joins two slices of recAuftrag.Termin into an 8-character field.
		HostObject.Set("cTermin","$[recAuftrag.Termin<6]$[recAuftrag.Termin>2]",true);
		// bDrkBez2 decides whether the second plant description is appended. If the result is
		// empty, a fixed label is used so the field is never blank.
		if ( HostObject.EvalBool("$[bDrkBez2]")) {
		HostObject.Set("cBezeich","$[recAnlage.Bez1] $[recAnlage.Bez2]",true);
		} else {
		HostObject.Set("cBezeich","$[recAnlage.Bez1]",true);
		}
		if ( HostObject.IsEmpty("cBezeich")) {
		HostObject.Set("cBezeich","Anlagen-Nr",true);
		}
		// The job is framed by STARTJOB … ENDJOB, and the page by STARTPAGE … ENDPAGE. TARGETNAME
		// is built from slices of the print date plus mJobHead.
		HostObject.WriteLine( HostObject.EvalString("INITPAGESIZE"));
		HostObject.WriteLine( HostObject.EvalString("STARTJOB $[mJobHead]"));
		HostObject.WriteLine( HostObject.EvalString("TARGETNAME $[mDrkDatum>4]-$[mDrkDayMon>2]-$[mDrkDayMon<2]_$[mJobHead]"));
		HostObject.WriteLine( HostObject.EvalString("TRANSPARENT"));
		HostObject.WriteLine( HostObject.EvalString("STARTPAGE"));
		HostObject.WriteLine( HostObject.EvalString("DEVICE $[mDevice]"));
		// Zeile is reset before the sections run because each section prints relative to it. The
		// order of the calls below sets the order of the sections on the page.
		HostObject.Set("Zeile","0",true);
		SUB_Kopf();
		SUB_subAufText();
		SUB_subDetails();
		SUB_subMessDat();
		SUB_subLines();
		// The footer and ENDPAGE are written only when something advanced Zeile. Zeile is first
		// pushed to ZlMax so the footer resource lands at the page bottom.
		if ( ! HostObject.EvalBool("($[Zeile]) = (0)")) {
		HostObject.Set("Zeile","$[ZlMax]",true);
		HostObject.ProcessResource("FussSeite");
		HostObject.WriteLine( HostObject.EvalString("ENDPAGE"));
		}
		HostObject.WriteLine( HostObject.EvalString("ENDJOB"));
		return true;
		}

        bool SUB_subNadel ()
		{
		HostObject.VariablesPush();
		HostObject.Set("fntLITT","!Courier New,10,1636,N",true);
		HostObject.Set("fntHDR","!Courier New,10,1200,F",true);
		HostObject.Set("fntTXT","!Courier New,10,1200,N",true);
		return HostObject.VariablesPop();
		}

        bool SUB_subLaser ()
		{
		HostObject.VariablesPush();
		HostObject.Set("fntLITT","Arial,9,N",true);
		HostObject.Set("fntHDR","Arial,10,F",true);
		HostObject.Set("fntTXT","Arial,10,N",true);
		return HostObject.VariablesPop();
		}

        bool SUB_Kopf ()
		{
		HostObject.VariablesPush();
		HostObject.ProcessResource("KopfSeite");
		HostObject.ProcessResource("KopfDetail");
		return HostObject.VariablesPop();
		}

        bool SUB_loopMessW ()
		{
		HostObject.VariablesPush();
		HostObject.DefineVariable2("cB1","u,40,0");
		HostObject.DefineVariable2("cB2","u,40,0");
		HostObject.Set("cB1","$[recMuster.Bez]",true);
		HostObject.Set("cB2","$[recMessW.Bez]",true);
		// When the template entry's name equals the measurement's name, cWert takes that measured
		// value. With several matches, the last record scanned wins.
		if ( HostObject.CompareString("cB1","=",HostObject.EvalString("$[cB2]"))) {
		HostObject.Set("cWert","$[recMessW.Messwert]",true);
		}
		return HostObject.VariablesPop();
		}

        bool SUB_loopMuster ()
		{
		HostObject.VariablesPush();
		// Stops once maxMessW measurement columns have been produced; cntMessW counts them.
		if ( ! HostObject.EvalBool("($[maxMessW]) > ($[cntMessW])")) {
		return HostObject.VariablesPop();
		}
		HostObject.DefineVariable2("fltMon","C,5,0");
		HostObject.DefineVariable2("fltDate","C,10,0");
		HostObject.DefineVariable2("cWert","C,30,0");
		HostObject.Set("fltMon","$[recMessD.Datum<5]",true);
		// fltDate is rebuilt from slices of recMessD.Datum. It is appended to the 8-character
		// plant key to form the 18-character key for recMessW.
		HostObject.Set("fltDate","$[recMessD.Datum>4]-$[fltMon>2]-$[recMessD.Datum<2]",true);
		HostObject.DefineRecord("recMessW", "WARTUNGSMESSDATEN",0,18,HostObject.EvalString("$[recAnlage.Ident>8]$[fltDate<10]"));
		HostObject.Set("cntMessW"," $[cntMessW] + 1",true);
		// Every measurement record for that key is scanned so loopMessW can pick the value
		// matching the current template entry before outMessW prints it.
		while ( ! HostObject.TestEof("recMessW")) {
		SUB_loopMessW();
		HostObject.SkipRecord("recMessW");
		}
		HostObject.ProcessResource("outMessW");
		return HostObject.VariablesPop();
		}

        bool SUB_loopZeilenM ()
		{
		HostObject.VariablesPush();
		// Pads the measurement column with empty rows. Only virtual rows with Tag above cntMessW
		// and up to maxDetails print, so with cntMessW 5 and maxDetails 8, Tag 6, 7 and 8 are
		// output.
		if ( HostObject.EvalBool("($[recZeilen.Tag]) <= ($[cntMessW])")) {
		return HostObject.VariablesPop();
		}
		if ( HostObject.EvalBool("($[recZeilen.Tag]) > ($[maxDetails])")) {
		return HostObject.VariablesPop();
		}
		HostObject.ProcessResource("outZeilenM");
		return HostObject.VariablesPop();
		}

        bool SUB_subMessDat ()
		{
		HostObject.VariablesPush();
		HostObject.DefineVariable2("SaveZeile","s,2,0");
		// recMuster lists the template entries for the plant type. Each one becomes a measurement
		// column through loopMuster.
		HostObject.DefineRecord("recMuster", "WARTUNGSTYPENDATEN",0,8,HostObject.EvalString("$[recAnlage.AnlTyp>8]"));
		HostObject.DefineRecord("recMessD", "WARTUNGSMESSDATEN",100,8,HostObject.EvalString("$[recAnlage.Ident>8]"));
		HostObject.Set("SaveZeile","$[Zeile]",true);
		HostObject.ProcessResource("outMessHead");
		while ( ! HostObject.TestEof("recMuster")) {
		SUB_loopMuster();
		HostObject.SkipRecord("recMuster");
		}
		// A second pass over virtual rows pads the block to maxDetails rows once the real
		// measurement columns are done.
		HostObject.DefineRecord("recZeilen", "VIRTUELLES_DATUM",1,6,HostObject.EvalString("200501"));
		while ( ! HostObject.TestEof("recZeilen")) {
		SUB_loopZeilenM();
		HostObject.SkipRecord("recZeilen");
		}
		return HostObject.VariablesPop();
		}

        bool SUB_loopZeilenT ()
		{
		HostObject.VariablesPush();
		// Fills the parts and checklist block up to maxDetails + 1 rows. For example, cntTeile 3,
		// cntListe 2 and maxDetails 8 prints only Tag 8 and 9, and each padded row also advances
		// LfdNr.
		if ( HostObject.EvalBool("($[recZeilen.Tag]) <= ($[cntTeile] + $[cntListe] + 2)")) {
		return HostObject.VariablesPop();
		}
		if ( HostObject.EvalBool("($[recZeilen.Tag]) > ($[maxDetails] + 1)")) {
		return HostObject.VariablesPop();
		}
		HostObject.Set("LfdNr","$[LfdNr] + 1",true);
		HostObject.ProcessResource("outZeilenT");
		return HostObject.VariablesPop();
		}

        bool SUB_loopDimWerte ()
		{
		HostObject.VariablesPush();
		HostObject.DefineVariable2("cBez","u,40,0");
		HostObject.Set("cBez","$[recDim.Bez]",true);
		// The four checks are independent, so one dimension record can fill several value columns
		// when names repeat.
		if ( HostObject.CompareString("cBez","=",HostObject.EvalString("$[cDimName1]"))) {
		HostObject.Set("cDimWert1","$[recDim.Wert]",true);
		}
		if ( HostObject.CompareString("cBez","=",HostObject.EvalString("$[cDimName2]"))) {
		HostObject.Set("cDimWert2","$[recDim.Wert]",true);
		}
		if ( HostObject.CompareString("cBez","=",HostObject.EvalString("$[cDimName3]"))) {
		HostObject.Set("cDimWert3","$[recDim.Wert]",true);
		}
		if ( HostObject.CompareString("cBez","=",HostObject.EvalString("$[cDimName4]"))) {
		HostObject.Set("cDimWert4","$[recDim.Wert]",true);
		}
		return HostObject.VariablesPop();
		}

        bool SUB_loopTeile ()
		{
		HostObject.VariablesPush();
		// Parts stop printing once cntTeile reaches maxTeile.
		if ( ! HostObject.EvalBool("($[maxTeile]) > ($[cntTeile])")) {
		return HostObject.VariablesPop();
		}
		// Dimension records are keyed by the part's plant id plus position number. The four value
		// fields are defined fresh for each part before the scan fills them.
		HostObject.DefineRecord("recDim", "WARTUNGSDIMENSIONEN",0,12,HostObject.EvalString("$[recTeile.AnlagenId>8]$[recTeile.PosNr>4]"));
		HostObject.DefineVariable2("cDimWert1","C,40,0");
		HostObject.DefineVariable2("cDimWert2","C,40,0");
		HostObject.DefineVariable2("cDimWert3","C,40,0");
		HostObject.DefineVariable2("cDimWert4","C,40,0");
		while ( ! HostObject.TestEof("recDim")) {
		SUB_loopDimWerte();
		HostObject.SkipRecord("recDim");
		}
		HostObject.Set("cntTeile"," $[cntTeile] + 1",true);
		HostObject.ProcessResource("outTeile");
		return HostObject.VariablesPop();
		}

        bool SUB_loopTodo ()
		{
		HostObject.VariablesPush();
		// A checklist item is printed only when its Check flag is set and fewer than maxListe
		// items have been printed. Printed items share the LfdNr running number with the padding
		// rows.
		if ( ! HostObject.EvalBool("$[recTodo.Check]")) {
		return HostObject.VariablesPop();
		}
		if ( ! HostObject.EvalBool("($[maxListe]) > ($[cntListe])")) {
		return HostObject.VariablesPop();
		}
		HostObject.Set("cntListe"," $[cntListe] + 1",true);
		HostObject.Set("LfdNr","$[LfdNr] + 1",true);
		HostObject.ProcessResource("outTodo");
		return HostObject.VariablesPop();
		}

        bool SUB_subDetails ()
		{
		HostObject.VariablesPush();
		HostObject.DefineVariable2("SaveZeile","s,2,0");
		HostObject.DefineRecord("recTeile", "WARTUNGSPOSITIONEN",0,8,HostObject.EvalString("$[recAnlage.Ident>8]"));
		HostObject.DefineRecord("recTodo", "WARTUNGSPOSTEN",0,8,HostObject.EvalString("$[recAuftrag.Ident>8]"));
		// Zeile is saved here and restored at the end, so the measurement block that Execute runs
		// next starts on the same row as this block.
		HostObject.Set("SaveZeile","$[Zeile]",true);
		HostObject.ProcessResource("outTeilHead");
		while ( ! HostObject.TestEof("recTeile")) {
		SUB_loopTeile();
		HostObject.SkipRecord("recTeile");
		}
		HostObject.ProcessResource("outChkHead");
		while ( ! HostObject.TestEof("recTodo")) {
		SUB_loopTodo();
		HostObject.SkipRecord("recTodo");
		}
		HostObject.DefineRecord("recZeilen", "VIRTUELLES_DATUM",1,6,HostObject.EvalString("200501"));
		while ( ! HostObject.TestEof("recZeilen")) {
		SUB_loopZeilenT();
		HostObject.SkipRecord("recZeilen");
		}
		HostObject.Set("Zeile","$[SaveZeile]",true);
		return HostObject.VariablesPop();
		}

        bool SUB_loopZeilenE ()
		{
		HostObject.VariablesPush();
		// Stops filling blank lines once Zeile is within 3 rows of ZlMax. If that break ends the
		// record set, the TestEof check below skips the row.
		if ( HostObject.EvalBool("($[Zeile]) > ($[ZlMax] - 3)")) {
		HostObject.BreakRecord("recZeilen");
		}
		if ( HostObject.TestEof("recZeilen")) {
		return HostObject.VariablesPop();
		}
		HostObject.Set("LfdNr","$[LfdNr] + 1",true);
		HostObject.ProcessResource("outZeilenE");
		return HostObject.VariablesPop();
		}

        bool SUB_subLines ()
		{
		HostObject.VariablesPush();
		HostObject.DefineRecord("recZeilen", "VIRTUELLES_DATUM",1,4,HostObject.EvalString("2005"));
		while ( ! HostObject.TestEof("recZeilen")) {
		SUB_loopZeilenE();
		HostObject.SkipRecord("recZeilen");
		}
		// One more running number is taken for the assembly-time block printed after the blank
		// lines.
		HostObject.Set("LfdNr","$[LfdNr] + 1",true);
		HostObject.ProcessResource("outMontZeit");
		return HostObject.VariablesPop();
		}

        bool SUB_loopText ()
		{
		HostObject.VariablesPush();
		// Text fragments are concatenated into mLine until a fragment carries SoftBreak or
		// LineFeeds. The line is then printed and cleared. Abschluss ends the scan after the
		// current fragment.
		HostObject.Set("mLine","$[mLine]$[recText.Daten]",true);
		if ( HostObject.EvalBool("$[recText.Abschluss]")) {
		HostObject.BreakRecord("recText");
		}
		if ( ! HostObject.EvalBool("$[recText.SoftBreak] | $[recText.LineFeeds]")) {
		return HostObject.VariablesPop();
		}
		HostObject.ProcessResource("outTextZeile");
		HostObject.Set("mLine","",true);
		return HostObject.VariablesPop();
		}

        bool SUB_subAufText ()
		{
		HostObject.VariablesPush();
		HostObject.DefineRecord("recText", "LANGTEXTZEILEN",0,22,HostObject.EvalString("25AUAUF$[recAuftrag.Ident>15]"));
		// If the order has no long text, neither the text lines nor the closing outTextLine are
		// printed.
		if ( HostObject.TestEof("recText")) {
		return HostObject.VariablesPop();
		}
		HostObject.DefineVariable2("mLine","C,250,0");
		while ( ! HostObject.TestEof("recText")) {
		SUB_loopText();
		HostObject.SkipRecord("recText");
		}
		// Flushes a last partial line that ended without a break flag.
		if ( ! HostObject.IsEmpty("mLine")) {
		HostObject.ProcessResource("outTextZeile");
		}
		HostObject.ProcessResource("outTextLine");
		return HostObject.VariablesPop();
		}
}
}
