/*
 * Prints a position list for one document. It defines the page-layout variables, opens the
 * document's header, address and option records by FltKey, writes the job-control lines and the
 * first header, and then walks recPOS. For each position of SatzArt 7 or 8, SUB_loopMAIN scans the
 * recBP rows for the same article. SUB_loopARTNR adds each row's quantity, scaled by up to two
 * parent rows, into mMenge, and that total is divided by the package size to get a package count.
 * Seite, Zeile and ZlMax are the page state that SUB_CheckPage, SUB_Fuss and SUB_Kopf share before
 * each printed row.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
public class rp0454_xbs : IReportModule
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
    // ZlMax is the row limit that SUB_CheckPage compares Zeile against; it is given as the
    // expression 86 - 2 rather than a plain number.
    HostObject.Set("ZlMax", "     86 - 2", true);
    HostObject.Set("cyZeile", " 2,54/8", true);
    HostObject.Set("RandX", "      1,80", true);
    HostObject.Set("RandY", "      0,80", true);
    HostObject.Set("SizeX", "      17,50", true);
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
    HostObject.DefineRecord("recPOS", "BELEGPOSITIONEN", 0, 18, HostObject.EvalString("$[FltKey<18]"));
        HostObject.DefineRecord("recBVZ", "BELEGVERZEICHNIS", 0, 18, HostObject.EvalString("$[FltKey<18]"));
    HostObject.DefineRecord("recEXT", "BELEGKOPF_ERWEITERUNG", 0, 18, HostObject.EvalString("$[FltKey<18]"));
        HostObject.DefineRecord("recADR", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]0"));
    HostObject.DefineVariable2("mADRNR", "u,2,0");
    // EIGANSCH is copied into a two-digit variable, and values below 10 get a leading 0 so the
    // recEIG key, defined with length 2, has two characters; e.g. 5 becomes 05.
    HostObject.Set("mADRNR", "$[recBVZ.EIGANSCH]", true);
    if (HostObject.EvalBool("$[mADRNR] < 10"))
    {
        HostObject.Set("mADRNR", "0$[mADRNR>1]", true);
    }
    HostObject.DefineRecord("recEIG", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("$[mADRNR>2]"));
    HostObject.DefineRecord("recPDF", "OPTIONEN", 0, 5, HostObject.EvalString("20003"));
    HostObject.DefineVariable2("mJobHead", "C,250,0");
    // The job header is built in two passes: the first holds the -c, -p and -a tokens, and the
    // second puts a -d token in front of that text, so swapping the two lines changes the token
    // order.
    HostObject.Set("mJobHead", "@saPS2PDF-c$[recPDF.OptDataC]@ @saPS2PDF-p$[recBVZ.PRJNR]@ @saPS2PDF-a$[recBVZ.KDNR]@", true);
    HostObject.Set("mJobHead", "@saPS2PDF-dZeitvorgabe $[recBVZ.PRJNR]/$[recBVZ.BELEGART]/$[recBVZ.BELEGNR]@ $[mJobHead]", true);
    // Job-control lines go out in a fixed order: page size, STARTJOB with the finished mJobHead,
    // then the first page; STARTJOB must follow both mJobHead assignments.
    HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
    HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mJobHead]"));
    HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
        HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
    HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice1]"));
    HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));
    HostObject.Set("Zeile", "0", true);
    // The first page header is printed here directly with KopfBericht, while later pages get
    // KopfSeite through SUB_Kopf.
    HostObject.ProcessResource("outTitelZeile");
        HostObject.ProcessResource("KopfBericht");
        HostObject.ProcessResource("KopfDetail");
    // Each recPOS row is handled by SUB_loopMAIN and only then skipped, so the loop ends when
    // TestEof reports the end of recPOS.
    while (! HostObject.TestEof("recPOS"))
    {
    
        SUB_loopMAIN();
        HostObject.SkipRecord("recPOS");
    
    }
    // Before the closing footer Zeile is set to ZlMax, whereas a page break in SUB_Fuss uses
    // ZlMax+1.
    HostObject.Set("Zeile", "$[ZlMax]", true);
    HostObject.ProcessResource("FussBericht");
    HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
    HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
    
return true;
}

/// <summary>
/// Adds one recBP row's quantity to the running total; mMenge is defined in SUB_loopMAIN, not here,
/// so this method relies on being called from that loop.
/// </summary>
bool SUB_loopARTNR()
{
HostObject.VariablesPush();

    HostObject.DefineVariable2("mGesamtMenge", "N,14,3");
    // The row's base amount is Menge times Aufwand; e.g. Menge 2 and Aufwand 3 give 6.
    HostObject.Set("mGesamtMenge", " $[recBP.Menge] * $[recBP.Aufwand]", true);
    // The parent row is looked up by FltKey plus the row's ParentRef; with SatzArt 6 or 7 it
    // multiplies the amount by its own Menge times Aufwand, so 6 with a parent of 4 and 1 becomes
    // 24.
    HostObject.DefineRecord("recParent", "BELEGPOSITIONEN", 3, 24, HostObject.EvalString("$[FltKey<18]$[recBP.ParentRef<6]"));
    if (HostObject.EvalBool("$[recParent.SatzArt] = 6"))
    {
        HostObject.Set("mGesamtMenge", " $[mGesamtMenge] * ($[recParent.Menge] * $[recParent.Aufwand])", true);
    }
    
    if (HostObject.EvalBool("$[recParent.SatzArt] = 7"))
    {
        HostObject.Set("mGesamtMenge", " $[mGesamtMenge] * ($[recParent.Menge] * $[recParent.Aufwand])", true);
    }
    
    // A second level is read through recParent's ParentRef, and only SatzArt 6 at that level
    // scales the amount again.
    HostObject.DefineRecord("recParent2", "BELEGPOSITIONEN", 3, 24, HostObject.EvalString("$[FltKey>18]$[recParent.ParentRef<6]"));
    if (HostObject.EvalBool("$[recParent2.SatzArt] = 6"))
    {
        HostObject.Set("mGesamtMenge", " $[mGesamtMenge] * ($[recParent2.Menge] * $[recParent2.Aufwand])", true);
    }
    
    // The scaled amount accumulates in mMenge across all recBP rows of the current article.
    HostObject.Set("mMenge", " $[mMenge] + $[mGesamtMenge]", true);
    return HostObject.VariablesPop();
}

/// <summary>
/// Handles one recPOS row, returning early with its pushed variables popped unless the first
/// matching recBP row has the same RefKey and recPOS has SatzArt 7 or 8.
/// </summary>
bool SUB_loopMAIN()
{
HostObject.VariablesPush();

    HostObject.DefineVariable2("mArtNr", "C,20,0");
    HostObject.DefineVariable2("mMenge", "N,14,3");
    HostObject.DefineVariable2("mEinheit", "C,6,0");
    HostObject.DefineVariable2("mText", "C,50,0");
    HostObject.DefineVariable2("mAnzahl", "N,10,0");
    HostObject.DefineVariable2("mGebinde", "N,10,0");
    HostObject.DefineVariable2("mRest", "N,10,2");
    // recBP is keyed by FltKey plus the 20-character article number, matching the 38 passed with
    // it; recPE supplies the Faktor for the position's Pe.
    HostObject.DefineRecord("recBP", "BELEGPOSITIONEN", 2, 38, HostObject.EvalString("$[FltKey<18]$[recPOS.ArtNr<20]"));
    HostObject.DefineRecord("recPE", "PREISEINHEITEN", 0, 2, HostObject.EvalString("$[recPOS.Pe<2]"));
    if (!HostObject.CompareString("recPOS.RefKey", "=", HostObject.EvalString("$[recBP.RefKey]")))
    {
    return HostObject.VariablesPop();
    }
    
    if(!(HostObject.EvalBool("($[recPOS.SatzArt]) = (7)")) && (!(HostObject.EvalBool("($[recPOS.SatzArt]) = (8)")))) 
    {
    return HostObject.VariablesPop();
    }
    
    HostObject.Set("mArtNr", " $[recPOS.ArtNr]", true);
    HostObject.Set("mEinheit", " $[recPOS.Me]", true);
    HostObject.Set("mText", " $[recPOS.Ktxt1]", true);
    // mGebinde is Gebinde times the price-unit Faktor.
    HostObject.Set("mGebinde", " $[recPOS.Gebinde] * $[recPE.Faktor]", true);
    HostObject.Set("mAnzahl", " 0", true);
    HostObject.Set("mMenge", " 0", true);
    // mMenge starts at 0, and every remaining recBP row passes through SUB_loopARTNR before the
    // count is derived.
    while (! HostObject.TestEof("recBP"))
    {
        SUB_loopARTNR();
        HostObject.SkipRecord("recBP");
    }
    // With mGebinde 0 the division is skipped and mAnzahl stays 0. Otherwise mRest is the fraction
    // of the quotient, and only a remainder strictly between 0 and 0.5 adds one package; e.g.
    // mMenge 9 and mGebinde 4 give 2,25, mAnzahl 2 and mRest 0,25, so mAnzahl becomes 3.
    if (!HostObject.EvalBool("$[mGebinde] = 0"))
    {
        HostObject.Set("mAnzahl", " $[mMenge] / $[mGebinde]", true);
        HostObject.Set("mRest", " $[mMenge] / $[mGebinde]", true);
        HostObject.Set("mRest", " $[mRest] - $[mAnzahl]", true);
        if (!HostObject.EvalBool("$[mRest] <= 0") && !HostObject.EvalBool("$[mRest] >= 0,5"))
        {
            HostObject.Set("mAnzahl", " $[mAnzahl] + 1", true);
        }
        
    }
    
    // The page check runs before outMAIN so that a row past ZlMax is printed after the footer and
    // the new header.
    SUB_CheckPage();
    HostObject.ProcessResource("outMAIN");
return HostObject.VariablesPop();
}

/// <summary>
/// A page with Zeile at or above ZlMax is closed first; the following Zeile = 0 test then prints
/// the header on that fresh page.
/// </summary>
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
/// Zeile is raised to ZlMax+1 for the footer resource, then Seite advances and Zeile returns to 0,
/// which makes SUB_CheckPage call SUB_Kopf next; follow-on pages use mDevice2 where the first page
/// used mDevice1.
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
    HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice2]"));
    HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));
return HostObject.VariablesPop();
}

/// <summary>
/// Prints the header of a follow-on page, starting again from Zeile 0.
/// </summary>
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


}
}
