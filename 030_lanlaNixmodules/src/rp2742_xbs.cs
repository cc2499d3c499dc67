/*
 * Prints every TEMPWARTUNGSABRECHNUNG record with page breaks and keeps two running totals across
 * the whole list. Execute sets the page metrics, prints the report header and calls SUB_loopMAIN
 * per record. SUB_CheckPage ends the page at ZlMax and starts the next one with a header that also
 * prints outUbertrag.
 */
namespace lanlaNix.modules
{
  using lanlaNix.Interfaces;

  public class rp2742_xbs : IReportModule
  {
    public IReportHost HostObject { get; set; }

    public bool Execute()
    {
      // variables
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
      if (!HostObject.IsVar("mDatum"))
        HostObject.DefineVariable2("mDatum", "D,10,0");

      if (!HostObject.IsVar("mRechnAn"))
        HostObject.DefineVariable2("mRechnAn", "u,15,0");

      // Running sums of GESAMTGP and GESAMTBETR; nothing resets them, so they cover all records
      // from the first one on.
      HostObject.DefineVariable2("mSumLiz", "N,10,2");
      HostObject.DefineVariable2("mSumGes", "N,10,2");

      // init
      this.SUB_subPaperDefs();

      HostObject.DefineRecord("recMAIN", "TEMPWARTUNGSABRECHNUNG", 1, 0, HostObject.EvalString(""));

      HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
      HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
      HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
      HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));

      HostObject.Set("Zeile", "0", true);
      HostObject.ProcessResource("KopfBericht");
      HostObject.ProcessResource("KopfDetail");

      while (!HostObject.TestEof("recMAIN"))
      {
        this.SUB_loopMAIN();
        HostObject.SkipRecord("recMAIN");
      }

      // The report footer runs at Zeile ZlMax after the last record, when both sums are complete.
      HostObject.Set("Zeile", "$[ZlMax]", true);
      HostObject.ProcessResource("FussBericht");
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
      // outUbertrag runs on each new page after the column header. At that point the sums hold
      // every record printed before the current one, because SUB_loopMAIN adds after outMAIN.
      HostObject.ProcessResource("outUbertrag");

      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Page break: footer at ZlMax, ENDPAGE, Seite plus one, Zeile 0, then STARTPAGE, which lets
    /// SUB_CheckPage print the header with outUbertrag.
    /// </summary>
    private bool SUB_Fuss()
    {
      HostObject.VariablesPush();

      HostObject.Set("Zeile", "$[ZlMax]", true);

      HostObject.ProcessResource("FussSeite");

      HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));

      HostObject.Set("Seite", "$[Seite]+1", true);
      HostObject.Set("Zeile", "0", true);

      HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));

      return HostObject.VariablesPop();
    }

    private bool SUB_CheckPage()
    {
      HostObject.VariablesPush();

      if (HostObject.EvalBool("$[Zeile] >= $[ZlMax]"))
        this.SUB_Fuss();

      if (HostObject.EvalBool("$[Zeile] = 0"))
        this.SUB_Kopf();

      return HostObject.VariablesPop();
    }

    /// <summary>
    /// No record is filtered out here: each one gets a page check, a row and its amounts added.
    /// </summary>
    private bool SUB_loopMAIN()
    {
      HostObject.VariablesPush();

      HostObject.DefineRecord("recDest", "ADRESSSTAMM", 0, 15, HostObject.EvalString("$[recMAIN.KDNR<15]"));

      this.SUB_CheckPage();

      HostObject.ProcessResource("outMAIN");

      // Because the amounts are added after outMAIN, a row's own amounts are not yet in the sums
      // when it prints. For rows of 10 and 20, the sums rise by 10 and then 20, reaching 30 only
      // after the second row.
      HostObject.Set("mSumLiz", "$[mSumLiz] + $[recMAIN.GESAMTGP]", true);
      HostObject.Set("mSumGes", "$[mSumGes] + $[recMAIN.GESAMTBETR]", true);

      return HostObject.VariablesPop();
    }

    //////// METHODS //////
    private bool SUB_subPaperDefs()
    {
      HostObject.VariablesPush();

      HostObject.Set("mLPI", "8", true);

      HostObject.Set("RepTitel", "Vertragsposten", true);

      HostObject.Set("Heute", "H", true);
      HostObject.Set("RandX", "      1,80", true);
      HostObject.Set("RandY", "      0,80", true);
      HostObject.Set("SizeX", "      18,0", true);

      HostObject.Set("Seite", "      1", true);
      HostObject.Set("Zeile", "      0", true);
      // With mLPI 8, cyZeile is 0.3175 and ZlMax is about 86.6 before it is stored.
      HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
      HostObject.Set("ZlMax", "     27.5/$[cyZeile]", true);

      return HostObject.VariablesPop();
    }
  }
}
