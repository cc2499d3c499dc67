/*
 * Prints one stock-movement page per article record of STAMMPOSITIONEN, in the range VonArtNr to
 * BisArtNr, through WriteLine page commands and ProcessResource layout resources. Execute prepares
 * the shared variables and mLohn, then SUB_loopMAIN runs for each recART record. SUB_loopMAIN
 * computes the surcharge figures and prints two lists from LAGERBEWEGUNGEN, one for KZ_ZA 1 and
 * one for KZ_ZA 2, starting at the same row. Both lists stop at mMaxBew, a bottom row on the
 * 2,54/8 scale. Every SUB_ method pairs VariablesPush with a returned VariablesPop.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules {
  public class rsp222_xbs : IReportModule {

    public IReportHost HostObject { get; set; }

    public rsp222_xbs() {}

    /// <summary>
    /// Same setup and record walk as the article sheet. It always returns true.
    /// </summary>
    public bool Execute() {
      HostObject.DefineVariable2("Zeile", "s,2,0");
       HostObject.DefineVariable2("ZlMax", "s,2,0");
       HostObject.DefineVariable2("Seite", "s,2,0");
       HostObject.DefineVariable2("RandX", "d,8,2");
       HostObject.DefineVariable2("RandY", "d,8,2");
       HostObject.DefineVariable2("SizeX", "d,8,2");
       HostObject.DefineVariable2("Heute", "D,10,0");
       HostObject.DefineVariable2("cyZeile", "d,8,6");
      // These are defined only when missing, so bounds set beforehand by the caller are kept.
      if (!HostObject.IsVar("VonArtNr")) {HostObject.DefineVariable2("VonArtNr", "u,20,0");}
      if (!HostObject.IsVar("BisArtNr")) {HostObject.DefineVariable2("BisArtNr", "u,20,0");}
       HostObject.Set("ZlMax", "     61", true);
       HostObject.Set("RandX", "      1,80", true);
       HostObject.Set("RandY", "      0,80", true);
       HostObject.Set("SizeX", "      18,0", true);
       HostObject.Set("Seite", "      1", true);
       HostObject.Set("Zeile", "      0", true);
       HostObject.Set("cyZeile", " 2,54/6", true);
       HostObject.Set("Heute", "H", true);
       HostObject.DefineRecord("recART", "STAMMPOSITIONEN", 0, 0, HostObject.EvalString(""));
       HostObject.FindRecord("recART", HostObject.EvalString("$[VonArtNr<20]"));
       HostObject.DefineRecord("recOPT", "OPTIONEN", 0, 0, HostObject.EvalString(""));
       HostObject.DefineVariable2("mLohn", "N,6,2");
       HostObject.FindRecord("recOPT", HostObject.EvalString(" 7006"));
       HostObject.Set("mLohn", "$[recOPT.OPTDATAD]", true);
       HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
       HostObject.WriteLine(HostObject.EvalString("STARTJOB Artikelstammblatt"));
       HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
      while (!HostObject.TestEof("recART")) { SUB_loopMAIN();
       HostObject.SkipRecord("recART");
      }
      HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
      return true;
    }

    /// <summary>
    /// Skips articles rejected by GetYieldResult or past BisArtNr. Otherwise it writes a page:
    /// header, base and stock data, two movement lists, footer.
    /// </summary>
    private bool SUB_loopMAIN() {
      HostObject.VariablesPush();
      if (!HostObject.GetYieldResult(HostObject.EvalString("$[recART.Lkz]/$[recART.Artnr]"))) {
         HostObject.BreakRecord("recART");
        return HostObject.VariablesPop();
      };
      if ((!HostObject.IsEmpty("BisArtNr") && HostObject.CompareString("BisArtNr", "<", HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR]")))) {
         HostObject.BreakRecord("recART");
        return HostObject.VariablesPop();
      };
       HostObject.DefineVariable2("mSaveZl", "s,2,0");
       HostObject.DefineVariable2("mPrsFak", "d,8,3");
       HostObject.DefineVariable2("mEkNe100", "d,8,2");
       HostObject.DefineVariable2("mCuZahl", "d,8,2");
       HostObject.DefineVariable2("mMaxBew", "s,2,0");
       HostObject.DefineVariable2("mBewGP", "d,8,2");
       HostObject.Set("Zeile", "0", true);
       HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
       HostObject.ProcessResource("KopfSeite");
       HostObject.DefineRecord("recME", "MENGENEINHEITEN", 0, 4, HostObject.EvalString("$[recART.EINHEIT>4]"));
       HostObject.DefineRecord("recPE", "PREISEINHEITEN", 0, 2, HostObject.EvalString("$[recART.PE>2]"));
       HostObject.Set("mPrsFak", " $[recART.GEBINDE] * $[recPE.FAKTOR]", true);
       HostObject.Set("mEkNe100", "0", true);
       HostObject.Set("mCuZahl", " 0", true);
       HostObject.DefineRecord("recNEZ", "NEZUSCHLAEGE", 0, 20, HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR<18]"));
      while (!HostObject.TestEof("recNEZ")) { SUB_loop_recNEZ();
       HostObject.SkipRecord("recNEZ");
      }
       HostObject.ProcessResource("BasisDaten");
       HostObject.ProcessResource("LagerDaten");
       // As in the article sheet, mMaxBew is about 8*ZlMax/6, which is about 81,3 for ZlMax 61.
       // Zeile is rescaled by 8/6 to match the 2,54/8 row height.
       HostObject.Set("mMaxBew", "(8 * ($[ZlMax] - $[Zeile])) / 6", true);
       HostObject.Set("Zeile", "($[Zeile] * 8) / 6", true);
       HostObject.Set("cyZeile", " 2,54/8", true);
       HostObject.Set("mSaveZl", "$[Zeile]", true);
       HostObject.Set("mMaxBew", "$[mMaxBew] + $[Zeile]", true);
       // mSaveZl holds the rescaled row, so both lists below start from the same Zeile.
       HostObject.Set("Zeile", "$[mSaveZl]", true);
       // Both lists read LAGERBEWEGUNGEN with the same key. Only the KZ_ZA filter in the loop
       // tells them apart.
       HostObject.DefineRecord("recZU", "LAGERBEWEGUNGEN", 100, 20, HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR<18]"));
       HostObject.ProcessResource("Kopf_recZU");
      while (!HostObject.TestEof("recZU")) { SUB_loop_recZU();
       HostObject.SkipRecord("recZU");
      }
       // Resets to the starting row so the KZ_ZA 2 list does not continue below the first one.
       HostObject.Set("Zeile", "$[mSaveZl]", true);
       HostObject.DefineRecord("recAB", "LAGERBEWEGUNGEN", 100, 20, HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR<18]"));
       HostObject.ProcessResource("Kopf_recAB");
      while (!HostObject.TestEof("recAB")) { SUB_loop_recAB();
       HostObject.SkipRecord("recAB");
      }
       HostObject.Set("cyZeile", " 2,54/6", true);
       HostObject.Set("Zeile", "$[ZlMax]", true);
       HostObject.ProcessResource("FussSeite");
       HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Same surcharge sum as in the article sheet. mEkNe100 holds 100 times the total, and mCuZahl
    /// keeps the GEWICHT of the last CU row.
    /// </summary>
    private bool SUB_loop_recNEZ() {
      HostObject.VariablesPush();
       HostObject.DefineRecord("recNEF", "NICHTEISENDATEN", 0, 2, HostObject.EvalString("$[recNEZ.NEKZ<2]"));
      if (HostObject.TestEof("recNEF")) {
        return HostObject.VariablesPop();
      };
       HostObject.DefineVariable2("TagesPrs", "d,8,6");
       HostObject.DefineVariable2("BasisPrs", "d,8,6");
       HostObject.DefineVariable2("NePrs", "d,8,6");
       HostObject.Set("TagesPrs", "$[recNEF.TAGESPREIS] / $[recNEF.KGJEPREIS]", true);
       HostObject.Set("BasisPrs", "$[recNEZ.BASISPREIS] / $[recNEZ.KGJEBASIS]", true);
       HostObject.Set("NePrs", "   ($[recNEZ.GEWICHT] / $[recNEZ.GEBINDE]) * ($[TagesPrs]-$[BasisPrs])", true);
       HostObject.Set("mEkNe100", "$[mEkNe100] + (100 * $[NePrs])", true);
      if ((HostObject.CompareString("recNEZ.NEKZ", "=", HostObject.EvalString("CU")))) {
       HostObject.Set("mCuZahl", " $[recNEZ.GEWICHT]", true);
      }
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Prints one KZ_ZA 1 movement. Reaching mMaxBew breaks the record walk entirely, unlike the
    /// text limits in the article sheet.
    /// </summary>
    private bool SUB_loop_recZU() {
      HostObject.VariablesPush();
      if (!HostObject.EvalBool("$[Zeile] < $[mMaxBew]")) {
         HostObject.BreakRecord("recZU");
        return HostObject.VariablesPop();
      };
      if (!HostObject.EvalBool("$[recZU.KZ_ZA] = 1")) {
        return HostObject.VariablesPop();
      };
      // A zero or negative GEBINDE is skipped, which avoids the division below.
      if (!HostObject.EvalBool("$[recZU.GEBINDE] > 0")) {
        return HostObject.VariablesPop();
      };
       // For example, MENGE 5 at EKPREIS 200 per GEBINDE 100 gives mBewGP 10.
       HostObject.Set("mBewGP", " $[recZU.MENGE] * ($[recZU.EKPREIS] / $[recZU.GEBINDE])", true);
       HostObject.ProcessResource("out_recZU");
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Mirrors SUB_loop_recZU for KZ_ZA 2 rows, and prints them through out_recAB.
    /// </summary>
    private bool SUB_loop_recAB() {
      HostObject.VariablesPush();
      if (!HostObject.EvalBool("$[Zeile] < $[mMaxBew]")) {
         HostObject.BreakRecord("recAB");
        return HostObject.VariablesPop();
      };
      if (!HostObject.EvalBool("$[recAB.KZ_ZA] = 2")) {
        return HostObject.VariablesPop();
      };
      if (!HostObject.EvalBool("$[recAB.GEBINDE] > 0")) {
        return HostObject.VariablesPop();
      };
       HostObject.Set("mBewGP", " $[recAB.MENGE] * ($[recAB.EKPREIS] / $[recAB.GEBINDE])", true);
       HostObject.ProcessResource("out_recAB");
      return HostObject.VariablesPop();
    }

  }
}
