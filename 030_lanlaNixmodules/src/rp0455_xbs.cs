/*
 * Prints a listing of TMPKALKLIST rows for one document, with the same record setup, job header
 * and page-break scheme as a position list but with ZlMax 60 - 2, SizeX 27,5, QUERFORMAT and
 * device A4Quer. SUB_loopMAIN computes per-row totals and dispatches on the one-letter VKZ to a
 * SUB_subTyp method, which checks the page and emits that letter's resource. Headings (H) and sums
 * (S) use their own page checks with earlier limits, and S, J and P rows also write a fill band
 * through SUB_subFill. Zeile, Seite and ZlMax are the page state shared by all methods.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
public class rp0455_xbs : IReportModule
{
    public IReportHost HostObject { get; set; }

public bool Execute()
{
    HostObject.DefineVariable2("Seite", "s,2,0");
    HostObject.DefineVariable2("Zeile", "s,2,0");
    HostObject.DefineVariable2("cyZeile", "d,8,2");
    HostObject.DefineVariable2("ZlMax", "s,2,0");
    HostObject.DefineVariable2("RandX", "d,8,2");
    HostObject.DefineVariable2("RandY", "d,8,2");
    HostObject.DefineVariable2("SizeX", "d,8,2");
    HostObject.DefineVariable2("Heute", "D,10,0");
    HostObject.DefineVariable2("mSumme", "d,8,2");
    // With ZlMax at 60 - 2, SUB_CheckPageTitel breaks at ZlMax-6 and SUB_subChkPgSumm at ZlMax-2,
    // both before SUB_CheckPage would.
    HostObject.Set("ZlMax", "     60 - 2", true);
    HostObject.Set("cyZeile", " 2,54/8", true);
    HostObject.Set("RandX", "      0,80", true);
    HostObject.Set("RandY", "      0,60", true);
    HostObject.Set("SizeX", "      27,5", true);
    HostObject.Set("Seite", "      1", true);
    HostObject.Set("Zeile", "      0", true);
    HostObject.Set("Heute", "H", true);
    HostObject.DefineVariable2("LfdNrRoot", "u,6,0");
    HostObject.DefineVariable2("HDR08N", "C,30,0");
    HostObject.Set("HDR08N", "Times New Roman,8,N", true);
    HostObject.DefineVariable2("HDR08F", "C,30,0");
    HostObject.Set("HDR08F", "Times New Roman,8,F", true);
    HostObject.DefineVariable2("DET08N", "C,30,0");
    HostObject.Set("DET08N", "Arial,8,N", true);
    HostObject.DefineVariable2("DET08F", "C,30,0");
    HostObject.Set("DET08F", "Arial,8,F", true);
    HostObject.DefineRecord("recPOS", "TMPKALKLIST", 0, 18, HostObject.EvalString("$[FltKey<18]"));
        HostObject.DefineRecord("recBVZ", "BELEGVERZEICHNIS", 0, 18, HostObject.EvalString("$[FltKey<18]"));
    HostObject.DefineRecord("recEXT", "BELEGKOPF_ERWEITERUNG", 0, 18, HostObject.EvalString("$[FltKey<18]"));
        HostObject.DefineRecord("recADR", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]0"));
    HostObject.DefineVariable2("mADRNR", "u,2,0");
    HostObject.Set("mADRNR", "$[recBVZ.EIGANSCH]", true);
    if (HostObject.EvalBool("$[mADRNR] < 10"))
    {
        HostObject.Set("mADRNR", "0$[mADRNR>1]", true);
    }
    HostObject.DefineRecord("recEIG", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("$[mADRNR>2]"));
    HostObject.DefineRecord("recPDF", "OPTIONEN", 0, 5, HostObject.EvalString("20003"));
    HostObject.DefineVariable2("mJobHead", "C,250,0");
    HostObject.Set("mJobHead", "@saPS2PDF-c$[recPDF.OptDataC]@ @saPS2PDF-p$[recBVZ.PRJNR]@ @saPS2PDF-a$[recBVZ.KDNR]@", true);
    // The -d token here carries Kalkulation and is placed in front of the -c, -p and -a tokens
    // built on the previous line.
    HostObject.Set("mJobHead", "@saPS2PDF-dKalkulation $[recBVZ.PRJNR]/$[recBVZ.BELEGART]/$[recBVZ.BELEGNR]@ $[mJobHead]", true);
    HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
    HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mJobHead]"));
    HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
    // QUERFORMAT is written once before the first STARTPAGE, while DEVICE A4Quer is written again
    // for each new page in SUB_Fuss.
    HostObject.WriteLine(HostObject.EvalString("QUERFORMAT"));
    HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
    HostObject.WriteLine(HostObject.EvalString("DEVICE A4Quer"));
    HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));
    HostObject.Set("Zeile", "0", true);
    HostObject.ProcessResource("outTitelZeile");
        HostObject.ProcessResource("KopfBericht");
        HostObject.ProcessResource("KopfDetail");
    // Each TMPKALKLIST row goes through SUB_loopMAIN before SkipRecord, until TestEof reports the
    // end of recPOS.
    while (! HostObject.TestEof("recPOS"))
    {
    
        SUB_loopMAIN();
        HostObject.SkipRecord("recPOS");
    
    }
    HostObject.Set("Zeile", "$[ZlMax]", true);
    HostObject.ProcessResource("FussBericht");
    HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
    HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
    
return true;
}

/// <summary>
/// Prints a heading row, except that SATZART 1 returns at once and prints nothing.
/// </summary>
bool SUB_subTypH()
{
HostObject.VariablesPush();

    if (HostObject.EvalBool("($[recPOS.SATZART]) = (1)"))
    {
    return HostObject.VariablesPop();
    }
    
    // SUB_CheckPageTitel breaks earlier than SUB_CheckPage, so no heading starts in the last six
    // rows before ZlMax.
    SUB_CheckPageTitel();
    HostObject.ProcessResource("outsubTypH");
return HostObject.VariablesPop();
}

/// <summary>
/// A sum row gets its own page check, which emits outLINE when not at a page top, then a fill band
/// and the outsubTypS resource.
/// </summary>
bool SUB_subTypS()
{
HostObject.VariablesPush();

    SUB_subChkPgSumm();
    SUB_subFill();
    HostObject.ProcessResource("outsubTypS");
return HostObject.VariablesPop();
}

bool SUB_subTypJ()
{
HostObject.VariablesPush();

    SUB_CheckPage();
    SUB_subFill();
    HostObject.ProcessResource("outsubTypJ");
return HostObject.VariablesPop();
}

/// <summary>
/// P rows are handled exactly like J rows, including output through outsubTypJ.
/// </summary>
bool SUB_subTypP()
{
HostObject.VariablesPush();

    SUB_CheckPage();
    SUB_subFill();
    HostObject.ProcessResource("outsubTypJ");
return HostObject.VariablesPop();
}

/// <summary>
/// U, Z and X rows only check the page and emit their own resource, with no fill band.
/// </summary>
bool SUB_subTypU()
{
HostObject.VariablesPush();

    SUB_CheckPage();
    HostObject.ProcessResource("outsubTypU");
return HostObject.VariablesPop();
}

bool SUB_subTypZ()
{
HostObject.VariablesPush();

    SUB_CheckPage();
    HostObject.ProcessResource("outsubTypZ");
return HostObject.VariablesPop();
}

bool SUB_subTypX()
{
HostObject.VariablesPush();

    SUB_CheckPage();
    HostObject.ProcessResource("outsubTypX");
return HostObject.VariablesPop();
}

/// <summary>
/// Computes values for the current recPOS row and hands it to one SUB_subTyp method by VKZ; a VKZ
/// other than H, S, J, P, U, Z or X prints nothing.
/// </summary>
bool SUB_loopMAIN()
{
HostObject.VariablesPush();

    HostObject.DefineVariable2("mPosNr", "C,50,0");
    HostObject.DefineVariable2("mMenge", "N,14,3");
    HostObject.Set("mPosNr", "$[recPOS.POSNR]", true);
    // mMenge multiplies Menge, Aufwand and PARMENGE, while the group totals below leave Aufwand
    // out.
    HostObject.Set("mMenge", "$[recPOS.Menge] * $[recPOS.Aufwand] * $[recPOS.PARMENGE]", true);
    // NEP, Entfaellt and Bedarf are summed and the total is passed to EvalBool, so one test covers
    // all three; Fremd is tested separately, so mPosNr can carry both suffixes.
    if (HostObject.EvalBool("$[recPOS.NEP] + $[recPOS.Entfaellt] + $[recPOS.Bedarf]"))
    {
        HostObject.Set("mPosNr", "$[mPosNr], NEP", true);
    }
    
    if (HostObject.EvalBool("$[recPOS.Fremd]"))
    {
        HostObject.Set("mPosNr", "$[mPosNr], Fremd", true);
    }
    
    // For each of Fremd, Lohn and Mat, the Ek and Vk unit values are scaled by Menge times
    // ParMenge and DB is Vk minus Ek; e.g. EkLohn 10, VkLohn 15, Menge 2 and ParMenge 3 give 60,
    // 90 and 30.
    HostObject.DefineVariable2("gesEkFremd", "N,14,2");
    HostObject.DefineVariable2("gesVkFremd", "N,14,2");
    HostObject.DefineVariable2("gesDBFremd", "N,14,2");
    HostObject.Set("gesEkFremd", "$[recPOS.EkFremd] * $[recPOS.Menge] * $[recPOS.ParMenge]", true);
    HostObject.Set("gesVkFremd", "$[recPOS.VkFremd] * $[recPOS.Menge] * $[recPOS.ParMenge]", true);
    HostObject.Set("gesDBFremd", "$[gesVkFremd] - $[gesEkFremd]", true);
    HostObject.DefineVariable2("gesEkLohn", "N,14,2");
    HostObject.DefineVariable2("gesVkLohn", "N,14,2");
    HostObject.DefineVariable2("gesDBLohn", "N,14,2");
    HostObject.Set("gesEkLohn", "$[recPOS.EkLohn] * $[recPOS.Menge] * $[recPOS.ParMenge]", true);
    HostObject.Set("gesVkLohn", "$[recPOS.VkLohn] * $[recPOS.Menge] * $[recPOS.ParMenge]", true);
    HostObject.Set("gesDBLohn", "$[gesVkLohn] - $[gesEkLohn]", true);
    HostObject.DefineVariable2("gesEkMat", "N,14,2");
    HostObject.DefineVariable2("gesVkMat", "N,14,2");
    HostObject.DefineVariable2("gesDBMat", "N,14,2");
    HostObject.Set("gesEkMat", "$[recPOS.EkMat] * $[recPos.Menge] * $[recPos.ParMenge]", true);
    HostObject.Set("gesVkMat", "$[recPOS.VkMat] * $[recPos.Menge] * $[recPos.ParMenge]", true);
    HostObject.Set("gesDBMat", "$[gesVkMat] - $[gesEkMat]", true);
    HostObject.DefineVariable2("gesEK", "N,14,2");
    HostObject.DefineVariable2("gesDB", "N,14,2");
    HostObject.Set("gesEK", "$[recPOS.Ek] * $[recPos.Menge] * $[recPos.ParMenge]", true);
    // gesDB subtracts the scaled gesEK from recPOS.Preis as stored, without scaling Preis.
    HostObject.Set("gesDB", "$[recPOS.Preis] - $[gesEK]", true);
    // The letter tests are separate if statements, but since VKZ holds one value, only one of them
    // can match.
    if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("H")))
    {
        SUB_subTypH();
    }
    
    if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("S")))
    {
        SUB_subTypS();
    }
    
    if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("J")))
    {
        SUB_subTypJ();
    }
    
    if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("P")))
    {
        SUB_subTypP();
    }
    
    if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("U")))
    {
        SUB_subTypU();
    }
    
    if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("Z")))
    {
        SUB_subTypZ();
    }
    
    if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("X")))
    {
        SUB_subTypX();
    }
    
return HostObject.VariablesPop();
}

bool SUB_CheckPage()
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
/// Closes the page with Zeile at ZlMax+1 for the footer, advances Seite, resets Zeile to 0 so the
/// caller prints the header, and sets DEVICE A4Quer again for the new page.
/// </summary>
bool SUB_Fuss()
{
HostObject.VariablesPush();

    HostObject.Set("Zeile", "$[ZlMax]+1", true);
    HostObject.ProcessResource("FussBericht");
    HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
    HostObject.Set("Seite", "$[Seite]+1", true);
    HostObject.Set("Zeile", "0", true);
    HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
    HostObject.WriteLine(HostObject.EvalString("DEVICE A4Quer"));
    HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));
return HostObject.VariablesPop();
}

bool SUB_Kopf()
{
HostObject.VariablesPush();

    HostObject.Set("Zeile", "0", true);
    HostObject.ProcessResource("outTitelZeile");
    HostObject.ProcessResource("KopfSeite");
    HostObject.ProcessResource("KopfDetail");
    HostObject.EvalBool("$[mSumme]=0");
return HostObject.VariablesPop();
}

/// <summary>
/// Heading page check: the page closes once Zeile reaches ZlMax-6, e.g. 52 when ZlMax is 58; on a
/// fresh page the header is printed, otherwise Zeile advances by one before the heading.
/// </summary>
bool SUB_CheckPageTitel()
{
HostObject.VariablesPush();

    if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-6)"))
    {
        SUB_Fuss();
    }
    
    if (HostObject.EvalBool("$[Zeile] = 0"))
    {
        SUB_Kopf();
    }
    else
    {
        HostObject.Set("Zeile", " $[Zeile] + 1", true);
    }
    
return HostObject.VariablesPop();
}

/// <summary>
/// Sum page check with the limit at ZlMax-2: a new page gets the header, while a sum row in
/// mid-page is preceded by the outLINE resource.
/// </summary>
bool SUB_subChkPgSumm()
{
HostObject.VariablesPush();

    if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax]-2)"))
    {
        SUB_Fuss();
    }
    
    if (HostObject.EvalBool("$[Zeile] = 0"))
    {
        SUB_Kopf();
    }
    else
    {
        HostObject.ProcessResource("outLINE");
    }
    
return HostObject.VariablesPop();
}

/// <summary>
/// Writes an RGBFILL line for the current row, starting at RandY plus Zeile rows of cyZeile (e.g.
/// 0,60 + 10 × 2,54/8, roughly 3,8 for Zeile 10) with a height of one cyZeile; callers run it after
/// the page check because that check may reset Zeile to 0.
/// </summary>
bool SUB_subFill()
{
HostObject.VariablesPush();

    HostObject.DefineVariable2("mFillStart", "d,8,2");
    HostObject.DefineVariable2("mFillCY", "d,8,2");
    HostObject.Set("mFillStart", " $[RandY] + ($[cyZeile] * $[Zeile])", true);
    HostObject.Set("mFillCY", "$[cyZeile]", true);
    HostObject.WriteLine(HostObject.EvalString("RGBFILL $[RandX];$[mFillStart];$[SizeX];$[mFillCY];14211288"));
return HostObject.VariablesPop();
}
}
}
