/*
 * Prints one page per article record of STAMMPOSITIONEN, starting at the key in VonArtNr and
 * stopping past BisArtNr. It sends page commands through WriteLine and fills the named layout
 * resources through ProcessResource. Execute sets the shared layout variables and reads mLohn
 * once, then calls SUB_loopMAIN for each recART record. SUB_loopMAIN derives purchase and sale
 * figures, then prints the small-parts block, the text blocks and the footer. Every SUB_ method
 * pairs a VariablesPush with a returned VariablesPop on each exit path. The text helpers share
 * Zeile and mCntZb: printing stops once Zeile reaches mCntZb.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules {
  public class rsp221_xbs : IReportModule {

    public IReportHost HostObject { get; set; }

    public rsp221_xbs() {}

    /// <summary>
    /// Sets up the job-wide variables and records, writes the job header, runs one page per article
    /// and closes the job. It always returns true, whatever the per-record calls return.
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
      // VonArtNr and BisArtNr are defined only if the caller has not already done so, so values
      // the caller preset are kept as the range bounds.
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
       // Positions recART at the first key matching VonArtNr. The loop below then walks forward
       // from there.
       HostObject.FindRecord("recART", HostObject.EvalString("$[VonArtNr<20]"));
       HostObject.DefineRecord("recOPT", "OPTIONEN", 0, 0, HostObject.EvalString(""));
       HostObject.DefineVariable2("mLohn", "N,6,2");
       // mLohn is read once from the OPTIONEN record found with this key. SUB_loopMAIN multiplies
       // it by each article's ZEIT to get mEkLohn.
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
    /// Builds one article page: it checks the range, computes costs and prices, then prints
    /// sections in a fixed order. Zeile is reset per page. Zeile is also saved and restored around
    /// the blocks that use the smaller row height.
    /// </summary>
    private bool SUB_loopMAIN() {
      HostObject.VariablesPush();
      // When GetYieldResult rejects the article key, recART is broken off and no page is written
      // for it.
      if (!HostObject.GetYieldResult(HostObject.EvalString("$[recART.Lkz]/$[recART.Artnr]"))) {
         HostObject.BreakRecord("recART");
        return HostObject.VariablesPop();
      };
      // An empty BisArtNr means there is no upper bound. Otherwise the run breaks once BisArtNr
      // sorts below the current LKZ+ARTNR key, because the host compares the two as strings.
      if ((!HostObject.IsEmpty("BisArtNr") && HostObject.CompareString("BisArtNr", "<", HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR]")))) {
         HostObject.BreakRecord("recART");
        return HostObject.VariablesPop();
      };
       // These working variables are defined inside the pushed scope, so each page starts them
       // anew.
       HostObject.DefineVariable2("mSaveZl", "s,2,0");
       HostObject.DefineVariable2("mCntZb", "s,2,0");
       HostObject.DefineVariable2("mPrsFak", "d,8,3");
       HostObject.DefineVariable2("mEkLohn", "d,8,2");
       HostObject.DefineVariable2("mEkZube", "d,8,2");
       HostObject.DefineVariable2("mEkNe100", "d,8,2");
       HostObject.DefineVariable2("mEkMat1", "d,8,2");
       HostObject.DefineVariable2("mCuZahl", "d,8,2");
       HostObject.DefineVariable2("mVk1L", "d,8,2");
       HostObject.DefineVariable2("mVk1M", "d,8,2");
       HostObject.DefineVariable2("mVkm21", "d,8,2");
       HostObject.DefineVariable2("mDb1", "d,8,2");
       HostObject.Set("Zeile", "0", true);
       HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
       HostObject.ProcessResource("KopfSeite");
       // The lookup records are keyed by fields of the current article. recKGL and recKGM read the
       // same table through different keys, one for labour and one for material.
       HostObject.DefineRecord("recME", "MENGENEINHEITEN", 0, 4, HostObject.EvalString("$[recART.EINHEIT>4]"));
       HostObject.DefineRecord("recPE", "PREISEINHEITEN", 0, 2, HostObject.EvalString("$[recART.PE>2]"));
       HostObject.DefineRecord("recKGM", "KALKULATIONSGRUPPEN", 0, 2, HostObject.EvalString("$[recART.KGMAT>2]"));
       HostObject.DefineRecord("recKGL", "KALKULATIONSGRUPPEN", 0, 2, HostObject.EvalString("$[recART.KGLOHN>2]"));
       // mPrsFak converts the per-unit prices. For example, GEBINDE 10 with FAKTOR 100 gives 1000,
       // and VKM2 2500 then gives mVkm21 2,5.
       HostObject.Set("mPrsFak", " $[recART.GEBINDE] * $[recPE.FAKTOR]", true);
       HostObject.Set("mEkLohn", " $[mLohn] * $[recART.ZEIT]", true);
       HostObject.Set("mEkZube", " $[recART.ZUBEHOERDM]", true);
       HostObject.Set("mEkNe100", "0", true);
       HostObject.Set("mCuZahl", " 0", true);
       HostObject.Set("mVk1L", "   0", true);
       HostObject.Set("mVk1M", "   0", true);
       HostObject.Set("mEkMat1", " 0", true);
       HostObject.Set("mVkm21", "  $[recART.VKM2] / $[mPrsFak]", true);
       // The recNEZ loop adds each matching row into mEkNe100 and mCuZahl. For that reason both
       // are zeroed just above, before the loop starts.
       HostObject.DefineRecord("recNEZ", "NEZUSCHLAEGE", 0, 20, HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR<18]"));
      while (!HostObject.TestEof("recNEZ")) { SUB_loop_recNEZ();
       HostObject.SkipRecord("recNEZ");
      }
       HostObject.ProcessResource("BasisDaten");
       HostObject.ProcessResource("LagerDaten");
       // Saves the current row so the data after the small-parts block starts at the same row as
       // ZBHeader did.
       HostObject.Set("mSaveZl", "$[Zeile]", true);
       HostObject.ProcessResource("ZBHeader");
       // Switches to the row height 2,54/8. Zeile is multiplied by 8/6 so the same distance is
       // covered: 22 rows of 2,54/6 equal about 29,3 rows of 2,54/8.
       HostObject.Set("Zeile", "($[Zeile] * 8) / 6", true);
       HostObject.Set("cyZeile", " 2,54/8", true);
       // While these records are listed, mCntZb serves as a count of printed rows. It is
       // reassigned as a row limit further down.
       HostObject.DefineRecord("recZB", "KLEINTEILE", 0, 20, HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR<18]"));
      while (!HostObject.TestEof("recZB")) { SUB_loop_recZB();
       HostObject.SkipRecord("recZB");
      }
       // Restores the row height and the saved row. EKDaten therefore prints beside the
       // small-parts list, not below it.
       HostObject.Set("cyZeile", " 2,54/6", true);
       HostObject.Set("Zeile", "$[mSaveZl]", true);
       // mEkNe100 holds 100 times the summed surcharge, so it is divided back here. For example,
       // EKMAT 500 / mPrsFak 10 + 13/100 + ZUBEHOERDM 2 gives 52,13.
       HostObject.Set("mEkMat1", " ($[recART.EKMAT] / $[mPrsFak]) + ($[mEkNe100] / 100) + $[mEkZube]", true);
       // Adds a percentage to the costs. For example, mEkLohn 20 with VHLOHN 50 gives mVk1L 30.
       // mVk1M works the same way with VHMAT.
       HostObject.Set("mVk1L", "$[mEkLohn]  * (1 + ($[recKGL.VHLOHN]/100))", true);
       HostObject.Set("mVk1M", "$[mEkMat1]  * (1 + ($[recKGM.VHMAT] /100))", true);
      // The ZEIT guard avoids dividing by zero. For example, sales 30+50 minus costs 40+20 gives
      // 20; with ZEIT 10 that is 60*2 = 120.
      if (HostObject.EvalBool("$[recART.ZEIT] > 0")) {
       HostObject.Set("mDb1", "60 * (  (($[mVk1L]+$[mVk1M])-($[mEkMat1]+$[mEkLohn]))/$[recART.ZEIT] )", true);
      } else {
       HostObject.Set("mDb1", "0", true);
      }
       HostObject.ProcessResource("EKDaten");
       HostObject.ProcessResource("VKDaten");
       // mCntZb becomes the bottom row on the 2,54/8 scale. It is (8*(ZlMax-Zeile))/6 + Zeile*8/6,
       // about 8*ZlMax/6. With ZlMax 61 that is about 81,3, whatever Zeile was.
       HostObject.Set("mCntZb", " (8 * ($[ZlMax] - $[Zeile])) / 6", true);
       HostObject.Set("Zeile", "($[Zeile] * 8) / 6", true);
       HostObject.Set("cyZeile", " 2,54/8", true);
       HostObject.Set("mSaveZl", "$[Zeile]", true);
       HostObject.Set("mCntZb", " $[Zeile] + $[mCntZb]", true);
       HostObject.DefineVariable2("tArt", "C,10,0");
       HostObject.DefineVariable2("tNr", "C,20,0");
       HostObject.DefineVariable2("tTxt", "C,100,0");
       HostObject.ProcessResource("HeadText");
       // tArt labels the text lines that follow. Only one of the two branches below can run for a
       // given TEXTKZ: either the Ang./Rng. pair or Priv.
       HostObject.Set("tArt", "Ang.", true);
      if ((HostObject.EvalBool("$[recART.TEXTKZ] <> 2"))) { SUB_Text11();
      }
       HostObject.Set("tArt", "Rng.", true);
      if ((HostObject.EvalBool("$[recART.TEXTKZ] <> 2"))) { SUB_Text12();
      }
       HostObject.Set("tArt", "Priv", true);
      if ((HostObject.EvalBool("$[recART.TEXTKZ] = 2"))) { SUB_Text13();
      }
       // Dimension texts are listed after the other texts. They share the same mCntZb bottom
       // limit.
       HostObject.DefineRecord("recDIM", "DIMENSIONSTEXTE", 0, 20, HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR<18]"));
      while (!HostObject.TestEof("recDIM")) { SUB_loopDIM();
       HostObject.SkipRecord("recDIM");
      }
       // Moves back to two rows below the start of the text column. The KZDRK1 text then prints in
       // its own column.
       HostObject.Set("Zeile", "$[mSaveZl] + 2", true);
      // Chooses which article texts TextExt receives. A KZDRK1 value outside "0" to "9" prints
      // none.
      switch (HostObject.EvalString("$[recART.KZDRK1]")) {
      case "0":
         SUB_TextSub0();
        break;
      case "1":
         SUB_TextSub1();
        break;
      case "2":
         SUB_TextSub2();
        break;
      case "3":
         SUB_TextSub3();
        break;
      case "4":
         SUB_TextSub4();
        break;
      case "5":
         SUB_TextSub5();
        break;
      case "6":
         SUB_TextSub6();
        break;
      case "7":
         SUB_TextSub7();
        break;
      case "8":
         SUB_TextSub8();
        break;
      case "9":
         SUB_TextSub9();
        break;
      }
       // Restores the normal row height and jumps to ZlMax, so FussSeite always prints at the same
       // row.
       HostObject.Set("cyZeile", " 2,54/6", true);
       HostObject.Set("Zeile", "$[ZlMax]", true);
       HostObject.ProcessResource("FussSeite");
       HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Prints one small-parts line, together with the article it refers to. After 16 lines it
    /// returns without printing, but the calling loop still steps through the remaining records.
    /// </summary>
    private bool SUB_loop_recZB() {
      HostObject.VariablesPush();
      if (HostObject.EvalBool("$[mCntZb] >= 16")) {
        return HostObject.VariablesPop();
      };
       HostObject.DefineRecord("recZBA", "STAMMPOSITIONEN", 0, 20, HostObject.EvalString("$[recZB.REFLKZ<2]$[recZB.REFARTNR<18]"));
       HostObject.ProcessResource("out_recZB");
       HostObject.Set("mCntZb", "$[mCntZb] + 1", true);
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Adds the surcharge for one recNEZ row. Rows with no matching NICHTEISENDATEN record are
    /// skipped.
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
       // For example, TAGESPREIS 800 per KGJEPREIS 100 gives 8, and basis 150 per 100 gives 1,5.
       // With GEWICHT 2 / GEBINDE 100 that makes NePrs 0,02*6,5 = 0,13, so mEkNe100 grows by 13.
       HostObject.Set("TagesPrs", "$[recNEF.TAGESPREIS] / $[recNEF.KGJEPREIS]", true);
       HostObject.Set("BasisPrs", "$[recNEZ.BASISPREIS] / $[recNEZ.KGJEBASIS]", true);
       HostObject.Set("NePrs", "   ($[recNEZ.GEWICHT] / $[recNEZ.GEBINDE]) * ($[TagesPrs]-$[BasisPrs])", true);
       HostObject.Set("mEkNe100", "$[mEkNe100] + (100 * $[NePrs])", true);
      // mCuZahl is overwritten, not summed. When several rows match, the last one wins.
      if ((HostObject.CompareString("recNEZ.NEKZ", "=", HostObject.EvalString("CU")))) {
       HostObject.Set("mCuZahl", " $[recNEZ.GEWICHT]", true);
      }
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Lists the long text whose key starts with 11. An empty TEXTNR prints nothing. LKZTEXTNR,
    /// when present, replaces the article's LKZ in the key.
    /// </summary>
    private bool SUB_Text11() {
      HostObject.VariablesPush();
      if (HostObject.IsEmpty("recART.TEXTNR")) {
        return HostObject.VariablesPop();
      };
      if (HostObject.IsEmpty("recART.LKZTEXTNR")) {
         HostObject.DefineRecord("recTXT", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("11$[recART.LKZ<2]$[recART.TEXTNR<18]"));
      } else {
         HostObject.DefineRecord("recTXT", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("11$[recART.LKZTEXTNR<2]$[recART.TEXTNR<18]"));
      }
      while (!HostObject.TestEof("recTXT")) { SUB_loopTXT();
       HostObject.SkipRecord("recTXT");
      }
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Same as SUB_Text11 except that the key prefix is 12.
    /// </summary>
    private bool SUB_Text12() {
      HostObject.VariablesPush();
      if (HostObject.IsEmpty("recART.TEXTNR")) {
        return HostObject.VariablesPop();
      };
      if (HostObject.IsEmpty("recART.LKZTEXTNR")) {
         HostObject.DefineRecord("recTXT", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("12$[recART.LKZ<2]$[recART.TEXTNR<18]"));
      } else {
         HostObject.DefineRecord("recTXT", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("12$[recART.LKZTEXTNR<2]$[recART.TEXTNR<18]"));
      }
      while (!HostObject.TestEof("recTXT")) { SUB_loopTXT();
       HostObject.SkipRecord("recTXT");
      }
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// This helper does not change Zeile. The limit therefore takes effect only if outText advances
    /// it. Records past the limit are still stepped through.
    /// </summary>
    private bool SUB_loopTXT() {
      HostObject.VariablesPush();
      if (HostObject.EvalBool("$[Zeile] >= $[mCntZb]")) {
        return HostObject.VariablesPop();
      };
       HostObject.Set("tTxt", "$[recTXT.DATEN]", true);
       HostObject.ProcessResource("outText");
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Keyed by ARTNR, not TEXTNR. It runs only when TEXTKZ is 2.
    /// </summary>
    private bool SUB_Text13() {
      HostObject.VariablesPush();
       HostObject.DefineRecord("recTXT", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("13$[recART.LKZ<2]$[recART.ARTNR<18]"));
      while (!HostObject.TestEof("recTXT")) { SUB_loopTXT();
       HostObject.SkipRecord("recTXT");
      }
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Prints one dimension line. Its label and number come from the record itself, not from tArt
    /// and tNr set earlier.
    /// </summary>
    private bool SUB_loopDIM() {
      HostObject.VariablesPush();
      if (HostObject.EvalBool("$[Zeile] >= $[mCntZb]")) {
        return HostObject.VariablesPop();
      };
       HostObject.Set("tArt", "D($[recDIM.KENNUNG])", true);
       HostObject.Set("tNr", "$[recDIM.LKZTEXTNR]/$[recDIM.TEXTNR]", true);
       HostObject.Set("tTxt", "$[recDIM.TEXTZEILE]", true);
       HostObject.ProcessResource("outText");
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Sets tTxt before each ProcessResource call, so TextExt prints each field in turn.
    /// </summary>
    private bool SUB_TextSub0() {
      HostObject.VariablesPush();
       HostObject.Set("tTxt", "$[recART.BEZ1]", true);
       HostObject.ProcessResource("TextExt");
       HostObject.Set("tTxt", "$[recART.BEZ2]", true);
       HostObject.ProcessResource("TextExt");
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Each of these variants combines the same pieces: the BEZ1, BEZ2 and MERKMAL lines,
    /// SUB_Langtext and SUB_DimText.
    /// </summary>
    private bool SUB_TextSub1() {
      HostObject.VariablesPush();
       SUB_Langtext();
      return HostObject.VariablesPop();
    }

    private bool SUB_TextSub2() {
      HostObject.VariablesPush();
       HostObject.Set("tTxt", "$[recART.BEZ1]", true);
       HostObject.ProcessResource("TextExt");
       SUB_DimText();
      return HostObject.VariablesPop();
    }

    private bool SUB_TextSub3() {
      HostObject.VariablesPush();
       SUB_Langtext();
       SUB_DimText();
      return HostObject.VariablesPop();
    }

    private bool SUB_TextSub4() {
      HostObject.VariablesPush();
       HostObject.Set("tTxt", "$[recART.BEZ1]", true);
       HostObject.ProcessResource("TextExt");
       HostObject.Set("tTxt", "$[recART.MERKMAL]", true);
       HostObject.ProcessResource("TextExt");
       SUB_Langtext();
      return HostObject.VariablesPop();
    }

    private bool SUB_TextSub5() {
      HostObject.VariablesPush();
       HostObject.Set("tTxt", "$[recART.BEZ1]", true);
       HostObject.ProcessResource("TextExt");
       HostObject.Set("tTxt", "$[recART.MERKMAL]", true);
       HostObject.ProcessResource("TextExt");
       SUB_DimText();
      return HostObject.VariablesPop();
    }

    private bool SUB_TextSub6() {
      HostObject.VariablesPush();
       HostObject.Set("tTxt", "$[recART.BEZ1]", true);
       HostObject.ProcessResource("TextExt");
       HostObject.Set("tTxt", "$[recART.MERKMAL]", true);
       HostObject.ProcessResource("TextExt");
       SUB_Langtext();
       SUB_DimText();
      return HostObject.VariablesPop();
    }

    private bool SUB_TextSub7() {
      HostObject.VariablesPush();
       HostObject.Set("tTxt", "$[recART.BEZ1]", true);
       HostObject.ProcessResource("TextExt");
       HostObject.Set("tTxt", "$[recART.BEZ2]", true);
       HostObject.ProcessResource("TextExt");
       HostObject.Set("tTxt", "$[recART.MERKMAL]", true);
       HostObject.ProcessResource("TextExt");
      return HostObject.VariablesPop();
    }

    private bool SUB_TextSub8() {
      HostObject.VariablesPush();
       HostObject.Set("tTxt", "$[recART.BEZ1]", true);
       HostObject.ProcessResource("TextExt");
       HostObject.Set("tTxt", "$[recART.BEZ2]", true);
       HostObject.ProcessResource("TextExt");
       SUB_Langtext();
      // The single MERKMAL line has no loop guard of its own, so the limit is checked again after
      // the long text.
      if (HostObject.EvalBool("$[Zeile] >= $[mCntZb]")) {
        return HostObject.VariablesPop();
      };
       HostObject.Set("tTxt", "$[recART.MERKMAL]", true);
       HostObject.ProcessResource("TextExt");
      return HostObject.VariablesPop();
    }

    private bool SUB_TextSub9() {
      HostObject.VariablesPush();
       SUB_Langtext();
      if (HostObject.EvalBool("$[Zeile] >= $[mCntZb]")) {
        return HostObject.VariablesPop();
      };
       HostObject.Set("tTxt", "$[recART.MERKMAL]", true);
       HostObject.ProcessResource("TextExt");
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Chooses the same key as SUB_Text11 or SUB_Text13, depending on TEXTKZ, and lists the lines
    /// through TextExt.
    /// </summary>
    private bool SUB_Langtext() {
      HostObject.VariablesPush();
      if (!(HostObject.EvalBool("$[recART.TEXTKZ] = 2"))) {
        if (HostObject.IsEmpty("recART.LKZTEXTNR")) {
           HostObject.DefineRecord("recLTXT", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("11$[recART.LKZ<2]$[recART.TEXTNR<18]"));
        } else {
           HostObject.DefineRecord("recLTXT", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("11$[recART.LKZTEXTNR<2]$[recART.TEXTNR<18]"));
        }
      } else {
         HostObject.DefineRecord("recLTXT", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("13$[recART.LKZ<2]$[recART.ARTNR<18]"));
      }
      while (!HostObject.TestEof("recLTXT")) { SUB_loopLTXT();
       HostObject.SkipRecord("recLTXT");
      }
      return HostObject.VariablesPop();
    }

    private bool SUB_loopLTXT() {
      HostObject.VariablesPush();
      if (HostObject.EvalBool("$[Zeile] >= $[mCntZb]")) {
        return HostObject.VariablesPop();
      };
       HostObject.Set("tTxt", "$[recLTXT.DATEN]", true);
       HostObject.ProcessResource("TextExt");
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Walks the article's dimension texts and hands each one to SUB_loopDTXT.
    /// </summary>
    private bool SUB_DimText() {
      HostObject.VariablesPush();
       HostObject.DefineRecord("recDTXT", "DIMENSIONSTEXTE", 0, 20, HostObject.EvalString("$[recART.LKZ<2]$[recART.ARTNR<18]"));
      while (!HostObject.TestEof("recDTXT")) { SUB_loopDTXT();
       HostObject.SkipRecord("recDTXT");
      }
      return HostObject.VariablesPop();
    }

    /// <summary>
    /// Dispatches on KENNUNG. F prints the line itself. T prints the linked text under prefix 11. E
    /// prints the values line and then the linked text under prefix 14. Any other KENNUNG prints
    /// nothing. This helper redefines recLTXT, so it must not run inside a recLTXT loop.
    /// </summary>
    private bool SUB_loopDTXT() {
      HostObject.VariablesPush();
      if (HostObject.EvalBool("$[Zeile] >= $[mCntZb]")) {
        return HostObject.VariablesPop();
      };
      if ((HostObject.CompareString("recDTXT.KENNUNG", "=", HostObject.EvalString("F")))) {
         HostObject.Set("tTxt", "$[recDTXT.TEXTZEILE]", true);
         HostObject.ProcessResource("TextExt");
        return HostObject.VariablesPop();
      };
      if ((HostObject.CompareString("recDTXT.KENNUNG", "=", HostObject.EvalString("T")))) {
         HostObject.DefineRecord("recLTXT", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("11$[recDTXT.LKZTEXTNR<2]$[recDTXT.TEXTNR<18]"));
        while (!HostObject.TestEof("recLTXT")) { SUB_loopLTXT();
         HostObject.SkipRecord("recLTXT");
        }
        return HostObject.VariablesPop();
      };
      if ((HostObject.CompareString("recDTXT.KENNUNG", "=", HostObject.EvalString("E")))) {
         HostObject.Set("tTxt", "(Werte: $[recDTXT.TEXTZEILE])", true);
         HostObject.ProcessResource("TextExt");
         HostObject.DefineRecord("recLTXT", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("14$[recDTXT.LKZTEXTNR<2]$[recDTXT.TEXTNR<18]"));
        while (!HostObject.TestEof("recLTXT")) { SUB_loopLTXT();
         HostObject.SkipRecord("recLTXT");
        }
        return HostObject.VariablesPop();
      }
      return HostObject.VariablesPop();
    }

  }
}
