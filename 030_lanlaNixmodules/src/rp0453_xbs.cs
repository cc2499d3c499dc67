/*
 * Writes a paged print job through the report host. It sets up report variables and record cursors
 * keyed by FltKey, prints a page header, then walks either the section records or the position
 * records, and closes with a footer. Every helper wraps its work in VariablesPush/VariablesPop and
 * returns the pop result. The shared host variables Zeile and Seite track the current row and
 * page, and the page checks compare Zeile with ZlMax minus 0, 5 or 10 before calling SUB_Fuss and
 * then SUB_Kopf. Flags set in one helper steer later ones: bDrkZube from SUB_subJ/SUB_subU decides
 * whether SUB_subZ prints, and bNeedHdr makes SUB_subChkHdr print the column header once per page.
 */
using lanlaNix;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    /// <summary>
    /// Report module that the host runs through Execute. HostObject must be assigned before Execute
    /// is called, because every step goes through it.
    /// </summary>
    public class rp0453_xbs : IReportModule
    {
        /// <summary>
        /// Host that owns the report variables, record cursors and output stream. All report state
        /// lives there; this class keeps no other fields.
        /// </summary>
        public IReportHost HostObject { get; set; }

        public rp0453_xbs()
        {
        }

        /// <summary>
        /// Runs the whole job in this order: define variables and defaults, open the records,
        /// prepare the address and currency, write the job start and first page header, walk the
        /// records, then close the last page and the job. It returns true once ENDJOB has been
        /// written.
        /// </summary>
        public bool Execute()
        {
            // Working variables are defined every time Execute runs. Their type strings are passed
            // to the host exactly as written.
            HostObject.DefineVariable2("Seite", "s,2,0");
            HostObject.DefineVariable2("Zeile", "s,2,0");
            HostObject.DefineVariable2("Heute", "D,10,0");
            HostObject.DefineVariable2("mSumme", "d,8,2");
            HostObject.DefineVariable2("bNeedHdr", "L,1,0");
            HostObject.DefineVariable2("bNeedTHdr", "L,1,0");
            HostObject.DefineVariable2("cTmp", "s,1,0");
            HostObject.DefineVariable2("nCnt", "d,8,0");
            HostObject.DefineVariable2("bDrkZube", "L,1,0");

            // Each layout default is set only when the caller has not already defined that
            // variable. A preset cyZeile, ZlMax, RandX, RandY or SizeX therefore takes priority
            // over these values.
            if (!HostObject.IsVar("cyZeile"))
            {
                HostObject.DefineVariable2("cyZeile", "N,8,4");
                HostObject.Set("cyZeile", " 2,54/6", true);
            }

            if (!HostObject.IsVar("ZlMax"))
            {
                HostObject.DefineVariable2("ZlMax", "N,2,0");
                HostObject.Set("ZlMax", " 63", true);
            }

            if (!HostObject.IsVar("RandX"))
            {
                HostObject.DefineVariable2("RandX", "N,5,2");
                HostObject.Set("RandX", " 1,80", true);
            }

            if (!HostObject.IsVar("RandY"))
            {
                HostObject.DefineVariable2("RandY", "N,5,2");
                HostObject.Set("RandY", " 0,80", true);
            }

            if (!HostObject.IsVar("SizeX"))
            {
                HostObject.DefineVariable2("SizeX", "N,5,2");
                HostObject.Set("SizeX", " 18,40", true);
            }

            // The page counter starts at 1 and the row at 0. SUB_Kopf tests Seite = 1 to choose
            // the first-page device and header.
            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            HostObject.Set("Heute", "H", true);
            // bNeedHdr = 1 makes the first SUB_subChkHdr print KopfDetail. bDrkZube starts at 1,
            // so Z positions are allowed until a J, P or U position decides otherwise.
            HostObject.Set("bNeedHdr", "1", true);
            HostObject.Set("bNeedTHdr", "1", true);
            HostObject.Set("bDrkZube", "1", true);

            // Each option flag is declared only when it is missing, so any value set by the caller
            // is kept. Flags created here get no value from this method.
            if (!HostObject.IsVar("bZubehoer"))
                HostObject.DefineVariable2("bZubehoer", "L,1,0");

            if (!HostObject.IsVar("bUnterpos"))
                HostObject.DefineVariable2("bUnterpos", "L,1,0");

            if (!HostObject.IsVar("mBauleiter"))
                HostObject.DefineVariable2("mBauleiter", "L,1,0");

            if (!HostObject.IsVar("mBauleiter"))
                HostObject.DefineVariable2("mBauleiter", "L,1,0");

            if (!HostObject.IsVar("bAufmass"))
                HostObject.DefineVariable2("bAufmass", "L,1,0");

            if (!HostObject.IsVar("mBA"))
                HostObject.DefineVariable2("mBA", "L,1,0");

            if (!HostObject.IsVar("mKurz"))
                HostObject.DefineVariable2("mKurz", "L,1,0");

            if (!HostObject.IsVar("mDatum"))
                HostObject.DefineVariable2("mDatum", "L,1,0");

            if (!HostObject.IsVar("mSpalte"))
                HostObject.DefineVariable2("mSpalte", "L,1,0");

            if (!HostObject.IsVar("mMassDet"))
                HostObject.DefineVariable2("mMassDet", "L,1,0");

            if (!HostObject.IsVar("mNummer"))
                HostObject.DefineVariable2("mNummer", "L,1,0");

            if (!HostObject.IsVar("mMengen"))
                HostObject.DefineVariable2("mMengen", "L,1,0");

            if (!HostObject.IsVar("mRaum"))
                HostObject.DefineVariable2("mRaum", "L,1,0");

            if (!HostObject.IsVar("bBAweise"))
                HostObject.DefineVariable2("bBAweise", "L,1,0");

            if (!HostObject.IsVar("mAufmass"))
                HostObject.DefineVariable2("mAufmass", "d,4,0");

            if (!HostObject.IsVar("bAlle"))
                HostObject.DefineVariable2("bAlle", "L,1,0");

            // These three are overwritten whatever the caller set: mBauleiter off, bAufmass on,
            // and mMassDet cleared before it is recomputed below.
            HostObject.Set("mBauleiter", "0", true);
            HostObject.Set("bAufmass", "1", true);
            HostObject.Set("mMassDet", "0", true);

            // mMassDet becomes 1 when any of mBA, mDatum, mSpalte, mNummer or mRaum is set.
            // SUB_loopMASS and SUB_loopAMREF then build and print the detail line mTextDetails for
            // each reference.
            if (HostObject.EvalBool("$[mBA]"))
                HostObject.Set("mMassDet", "1", true);

            if (HostObject.EvalBool("$[mDatum]"))
                HostObject.Set("mMassDet", "1", true);

            if (HostObject.EvalBool("$[mSpalte]"))
                HostObject.Set("mMassDet", "1", true);

            if (HostObject.EvalBool("$[mNummer]"))
                HostObject.Set("mMassDet", "1", true);

            if (HostObject.EvalBool("$[mRaum]"))
                HostObject.Set("mMassDet", "1", true);

            // Most cursors are keyed by the first 18 characters of FltKey. recWKZ is keyed by the
            // currency code read from recBVZ, so recBVZ has to be defined before recWKZ.
            HostObject.DefineRecord("recPOS", "TMPKALKLIST", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recMWST", "BELEGPOSITIONEN", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recBVZ", "BELEGVERZEICHNIS", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recEXT", "BELEGKOPF_ERWEITERUNG", 0, 18, HostObject.EvalString("$[FltKey<18]"));
            HostObject.DefineRecord("recWKZ", "WAEHRUNGEN", 1, 6, HostObject.EvalString("$[recBVZ.WAEHRUNG<6]"));
            HostObject.DefineRecord("recSTEURNR", "OPTIONEN", 0, 5, HostObject.EvalString(" 6110"));
            HostObject.DefineRecord("recUSTIDNR", "OPTIONEN", 0, 5, HostObject.EvalString(" 6112"));
            HostObject.DefineRecord("recBA", "BELBAUABSCHNITTE", 0, 18, HostObject.EvalString("$[FltKey<18]"));

            // mADRNR takes the address number stored on the document in recBVZ.EIGANSCH and then
            // serves as the key for recEIG.
            HostObject.DefineVariable2("mADRNR", "u,2,0");
            HostObject.Set("mADRNR", "$[recBVZ.EIGANSCH]", true);

            // Values below 10 get a leading 0 so the key for recEIG always has two characters; for
            // example, 7 is written as 07.
            if (HostObject.EvalBool("$[mADRNR] < 10"))
                HostObject.Set("mADRNR", "0$[mADRNR>1]", true);

            HostObject.DefineRecord("recEIG", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("$[mADRNR>2]"));

            // The recADR1 key is FltKey plus a one-digit suffix chosen by mBauleiter. recADR2
            // always uses suffix 0.
            if (HostObject.EvalBool("$[mBauleiter]"))
                HostObject.DefineRecord("recADR1", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]1"));
            else
                HostObject.DefineRecord("recADR1", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]0"));

            HostObject.DefineRecord("recADR2", "BELEGADRESSEN", 0, 19, HostObject.EvalString("$[FltKey<18]0"));
            HostObject.DefineVariable2("adrZeile1", "C,81,0");
            HostObject.DefineVariable2("adrZeile2", "C,81,0");
            HostObject.DefineVariable2("adrZeile3", "C,81,0");
            HostObject.DefineVariable2("adrZeile4", "C,81,0");
            HostObject.DefineVariable2("adrZeile5", "C,81,0");
            HostObject.DefineVariable2("adrStrasse", "C,40,0");
            HostObject.DefineVariable2("adrPlzOrt", "C,50,0");
            // The address is loaded into five lines plus street and postcode/town, then compacted
            // by SUB_subFmtAdr1.
            HostObject.Set("adrZeile1", "$[recADR1.Anrede]", true);
            HostObject.Set("adrZeile2", "$[recADR1.Name1]", true);
            HostObject.Set("adrZeile3", "$[recADR1.Name2]", true);
            HostObject.Set("adrZeile4", "$[recADR1.Branche]", true);
            HostObject.Set("adrZeile5", "$[recADR1.zuHaenden]", true);
            HostObject.Set("adrStrasse", "$[recADR1.Strasse]", true);
            HostObject.Set("adrPlzOrt", "$[recADR1.Plz] $[recADR1.Ort]", true);

            if (!HostObject.IsEmpty("recADR1.Vorname"))
                HostObject.Set("adrZeile2", "$[recADR1.Vorname] $[adrZeile2]", true);

            // Compacting must follow the Vorname step, because it moves lines according to which
            // ones are empty.
            SUB_subFmtAdr1();

            HostObject.DefineVariable2("cWKZ", "C,6,0");

            // cWKZ shows the currency symbol from recWKZ. When that lookup has no symbol, it falls
            // back to the raw currency code from recBVZ.
            if (HostObject.IsEmpty("recWKZ.Zeichen"))
                HostObject.Set("cWKZ", "$[recBVZ.WAEHRUNG]", true);
            else
                HostObject.Set("cWKZ", "$[recWKZ.Zeichen]", true);

            HostObject.DefineRecord("recPDF", "OPTIONEN", 0, 5, HostObject.EvalString("20003"));
            HostObject.DefineVariable2("mJobHead", "C,250,0");
            // The job title combines the project number, document type and document number from
            // recBVZ.
            HostObject.Set("mJobHead", "Ausfmass $[recBVZ.PRJNR]-$[recBVZ.BELEGART]-$[recBVZ.BELEGNR]", true);
            // The job is opened before the first page. SUB_Kopf then writes STARTPAGE and the
            // header for page 1.
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mJobHead]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            SUB_Kopf();

            // bBAweise selects how records are walked. Either the section records in recBA are
            // walked, reaching positions through their references, or every position in recPOS is
            // walked directly.
            if (HostObject.EvalBool("$[bBAweise]"))
            {
                // Each loop calls its handler before advancing the cursor, so the handler always
                // sees the current record.
                while (!HostObject.TestEof("recBA"))
                {
                    SUB_loopBA();
                    HostObject.SkipRecord("recBA");
                }
            }
            else
            {
                while (!HostObject.TestEof("recPOS"))
                {
                    SUB_loopBELEG();
                    HostObject.SkipRecord("recPOS");
                }
            }

            // SUB_Fuss closes the last page before ENDJOB, even when that page holds no body
            // lines.
            SUB_Fuss();
            HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
            return true;
        }

        /// <summary>
        /// Checks for a page break before a normal body line. When Zeile has reached ZlMax (63 by
        /// default), SUB_Fuss ends the page and resets Zeile to 0, and the second test then opens
        /// the next page through SUB_Kopf.
        /// </summary>
        private bool SUB_CheckPage()
        {
            // Every helper brackets its work between VariablesPush and VariablesPop and returns
            // the pop result. No caller in this class uses that return value.
            HostObject.VariablesPush();

            if (HostObject.EvalBool("$[Zeile] >= $[ZlMax]"))
                SUB_Fuss();

            // This test also catches Zeile = 0 without a footer just before it, so a block that
            // starts a fresh page always gets a header first.
            if (HostObject.EvalBool("$[Zeile] = 0"))
                SUB_Kopf();

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Ends the current page. It prints the footer at row mDrkFuss, writes ENDPAGE, raises
        /// Seite by one and sets Zeile to 0; the caller's following Zeile = 0 test turns that into
        /// a new header.
        /// </summary>
        private bool SUB_Fuss()
        {
            HostObject.VariablesPush();

            // mDrkFuss defaults to the current ZlMax when the caller has not defined it.
            if (!HostObject.IsVar("mDrkFuss"))
            {
                HostObject.DefineVariable2("mDrkFuss", "N,2,0");
                HostObject.Set("mDrkFuss", "$[ZlMax]", true);
            }

            HostObject.Set("Zeile", "$[mDrkFuss]", true);

            // A footer row of 0 suppresses the FussBericht resource, but ENDPAGE and the page
            // counter still run.
            if (HostObject.EvalBool("$[mDrkFuss] > 0"))
                HostObject.ProcessResource("FussBericht");

            HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            HostObject.Set("Seite", "$[Seite]+1", true);
            HostObject.Set("Zeile", "0", true);
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Header for page 1. Each block (logo, page number, report header, sender, features,
        /// address) is placed at the row held in its mDrk*1 variable, and a negative row skips that
        /// block. Defaults: page number -1 (off), header 0, sender 10, features and address 11,
        /// body start 20.
        /// </summary>
        private bool SUB_subKopf1()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0", true);

            // The logo prints only when mDrkLogo1 is defined and true. IsVar is checked first
            // because this method gives the flag no default.
            if (HostObject.IsVar("mDrkLogo1") && HostObject.EvalBool("$[mDrkLogo1]"))
                SUB_subOutLogo();

            if (!HostObject.IsVar("mDrkPgNo1"))
            {
                HostObject.DefineVariable2("mDrkPgNo1", "N,2,0");
                HostObject.Set("mDrkPgNo1", "-1", true);
            }

            // Zeile is set to each block's row just before its resource runs, so each resource
            // sees its own row in Zeile.
            if (!HostObject.EvalBool("$[mDrkPgNo1] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkPgNo1]", true);
                HostObject.ProcessResource("outPgNo");
            }

            if (!HostObject.IsVar("mDrkHdr1"))
            {
                HostObject.DefineVariable2("mDrkHdr1", "N,2,0");
                HostObject.Set("mDrkHdr1", "0", true);
            }

            if (!HostObject.EvalBool("$[mDrkHdr1] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkHdr1]", true);
                HostObject.ProcessResource("KopfBericht");
            }

            if (!HostObject.IsVar("mDrkAbs1"))
            {
                HostObject.DefineVariable2("mDrkAbs1", "N,2,0");
                HostObject.Set("mDrkAbs1", "10", true);
            }

            if (!HostObject.EvalBool("$[mDrkAbs1] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkAbs1]", true);
                HostObject.ProcessResource("outAbsender");
            }

            if (!HostObject.IsVar("mDrkMrk1"))
            {
                HostObject.DefineVariable2("mDrkMrk1", "N,2,0");
                HostObject.Set("mDrkMrk1", "11", true);
            }

            if (!HostObject.EvalBool("$[mDrkMrk1] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkMrk1]", true);
                HostObject.ProcessResource("outMerkmale1");
            }

            if (!HostObject.IsVar("mDrkAdr1"))
            {
                HostObject.DefineVariable2("mDrkAdr1", "N,2,0");
                HostObject.Set("mDrkAdr1", "11", true);
            }

            if (!HostObject.EvalBool("$[mDrkAdr1] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkAdr1]", true);
                HostObject.ProcessResource("outAdresse1");
            }

            if (!HostObject.IsVar("mZlStart1"))
            {
                HostObject.DefineVariable2("mZlStart1", "N,2,0");
                HostObject.Set("mZlStart1", "20", true);
            }

            // Zeile is left at mZlStart1, the first body row for the position blocks that follow.
            HostObject.Set("Zeile", "$[mZlStart1]", true);
            // The address lines are reloaded from recADR2 and compacted again. They are printed as
            // a second address only when mBauleiter is set.
            HostObject.Set("adrZeile1", "$[recADR2.Anrede]", true);
            HostObject.Set("adrZeile2", "$[recADR2.Name1]", true);
            HostObject.Set("adrZeile3", "$[recADR2.Name2]", true);
            HostObject.Set("adrZeile4", "$[recADR2.Branche]", true);
            HostObject.Set("adrZeile5", "$[recADR2.zuHaenden]", true);
            HostObject.Set("adrStrasse", "$[recADR2.Strasse]", true);
            HostObject.Set("adrPlzOrt", "$[recADR2.Plz] $[recADR2.Ort]", true);

            if (!HostObject.IsEmpty("recADR2.Vorname"))
                HostObject.Set("adrZeile2", "$[recADR2.Vorname] $[adrZeile2]", true);

            SUB_subFmtAdr1();

            if (HostObject.EvalBool("$[mBauleiter]"))
                HostObject.ProcessResource("outAdresse2");

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Header for every page after the first. It uses the same row scheme as SUB_subKopf1 with
        /// the mDrk*2 variables, but the page number is on by default at row 0, KopfSeite replaces
        /// KopfBericht, and no second address is printed.
        /// </summary>
        private bool SUB_subKopf2()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0", true);

            if (HostObject.IsVar("mDrkLogo2") && HostObject.EvalBool("$[mDrkLogo2]"))
                SUB_subOutLogo();

            if (!HostObject.IsVar("mDrkPgNo2"))
            {
                HostObject.DefineVariable2("mDrkPgNo2", "N,2,0");
                HostObject.Set("mDrkPgNo2", "0", true);
            }

            if (!HostObject.EvalBool("$[mDrkPgNo2] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkPgNo2]", true);
                HostObject.ProcessResource("outPgNo");
            }

            if (!HostObject.IsVar("mDrkHdr2"))
            {
                HostObject.DefineVariable2("mDrkHdr2", "N,2,0");
                HostObject.Set("mDrkHdr2", "0", true);
            }

            if (!HostObject.EvalBool("$[mDrkHdr2] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkHdr2]", true);
                HostObject.ProcessResource("KopfSeite");
            }

            if (!HostObject.IsVar("mDrkAbs2"))
            {
                HostObject.DefineVariable2("mDrkAbs2", "N,2,0");
                HostObject.Set("mDrkAbs2", "10", true);
            }

            if (!HostObject.EvalBool("$[mDrkAbs2] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkAbs2]", true);
                HostObject.ProcessResource("outAbsender");
            }

            if (!HostObject.IsVar("mDrkMrk2"))
            {
                HostObject.DefineVariable2("mDrkMrk2", "N,2,0");
                HostObject.Set("mDrkMrk2", "11", true);
            }

            if (!HostObject.EvalBool("$[mDrkMrk2] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkMrk2]", true);
                HostObject.ProcessResource("outMerkmale2");
            }

            if (!HostObject.IsVar("mDrkAdr2"))
            {
                HostObject.DefineVariable2("mDrkAdr2", "N,2,0");
                HostObject.Set("mDrkAdr2", "11", true);
            }

            if (!HostObject.EvalBool("$[mDrkAdr2] < 0"))
            {
                HostObject.Set("Zeile", "$[mDrkAdr2]", true);
                // Uses the same address resource as page 1, reading the adrZeile variables as they
                // stand when this runs.
                HostObject.ProcessResource("outAdresse1");
            }

            if (!HostObject.IsVar("mZlStart2"))
            {
                HostObject.DefineVariable2("mZlStart2", "N,2,0");
                HostObject.Set("mZlStart2", "20", true);
            }

            HostObject.Set("Zeile", "$[mZlStart2]", true);
            // Setting bNeedHdr = 1 makes the next SUB_subChkHdr print the column header again on
            // this continuation page.
            HostObject.Set("bNeedHdr", "1", true);
            HostObject.EvalBool("$[mSumme]=0");
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Draws the logo from option records: the file comes from recLogo.OptDataC, the position
        /// from recLogoX/recLogoY and the width and height from recLogoCX/recLogoCY. An empty file
        /// entry or a zero width or height returns before BITMAP is written.
        /// </summary>
        private bool SUB_subOutLogo()
        {
            HostObject.VariablesPush();
            HostObject.DefineRecord("recLogo", "OPTIONEN", 0, 5, HostObject.EvalString(" 7023"));

            if (HostObject.IsEmpty("recLogo.OptDataC"))
                return HostObject.VariablesPop();

            HostObject.DefineRecord("recLogoCX", "OPTIONEN", 0, 5, HostObject.EvalString(" 7026"));

            if (HostObject.EvalBool("($[recLogoCX.OptDataD]) = (0)"))
                return HostObject.VariablesPop();

            HostObject.DefineRecord("recLogoCY", "OPTIONEN", 0, 5, HostObject.EvalString(" 7027"));

            if (HostObject.EvalBool("($[recLogoCY.OptDataD]) = (0)"))
                return HostObject.VariablesPop();

            HostObject.DefineVariable2("mX2", "N,8,2");
            HostObject.DefineVariable2("mY2", "N,8,2");
            HostObject.DefineRecord("recLogoX", "OPTIONEN", 0, 5, HostObject.EvalString(" 7024"));
            HostObject.DefineRecord("recLogoY", "OPTIONEN", 0, 5, HostObject.EvalString(" 7025"));
            // BITMAP gets left;top;right;bottom;file, so the far corner is position plus size. For
            // example, X 2 with width 5 gives mX2 = 7.
            HostObject.Set("mX2", "$[recLogoX.OptDataD] + $[recLogoCX.OptDataD]", true);
            HostObject.Set("mY2", "$[recLogoY.OptDataD] + $[recLogoCY.OptDataD]", true);
            HostObject.WriteLine(HostObject.EvalString("BITMAP $[recLogoX.OptDataD];$[recLogoY.OptDataD];$[mX2];$[mY2];$[recLogo.OptDataC]"));
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Starts a page. It resets Zeile, writes STARTPAGE, the DEVICE for page 1 or for later
        /// pages, and CALCBORDER, then draws the matching header. It follows SUB_Fuss or the job
        /// start, so each STARTPAGE comes after the previous ENDPAGE.
        /// </summary>
        private bool SUB_Kopf()
        {
            HostObject.VariablesPush();
            HostObject.Set("Zeile", "0", true);
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));

            if (HostObject.EvalBool("$[Seite] = 1"))
                HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice1]"));
            else
                HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice2]"));

            HostObject.WriteLine(HostObject.EvalString("CALCBORDER"));

            if (HostObject.EvalBool("$[Seite] = 1"))
                SUB_subKopf1();
            else
                SUB_subKopf2();

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Draws a shaded band one row high behind the current row: top = RandY + cyZeile × Zeile,
        /// left = RandX, width = SizeX. With RandY 0,80, cyZeile 0,4233 and Zeile 10, the band
        /// starts at 5,033 and is 0,4233 high.
        /// </summary>
        private bool SUB_subFill()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mFillStart", "d,8,2");
            HostObject.DefineVariable2("mFillCY", "d,8,2");
            HostObject.Set("mFillStart", " $[RandY] + ($[cyZeile] * $[Zeile])", true);
            HostObject.Set("mFillCY", "$[cyZeile]", true);
            HostObject.WriteLine(HostObject.EvalString("RGBFILL $[RandX];$[mFillStart];$[SizeX];$[mFillCY];14211288"));
            return HostObject.VariablesPop();
        }

        private bool SUB_subFmtAdr1()
        {
            HostObject.VariablesPush();

            if (HostObject.IsEmpty("adrZeile5"))
            {
                HostObject.Set("adrZeile5", "$[adrZeile4]", true);
                HostObject.Set("adrZeile4", "$[adrZeile3]", true);
                HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                HostObject.Set("adrZeile1", "", true);

                if (HostObject.IsEmpty("adrZeile5"))
                {
                    HostObject.Set("adrZeile5", "$[adrZeile4]", true);
                    HostObject.Set("adrZeile4", "$[adrZeile3]", true);
                    HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                    HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                    HostObject.Set("adrZeile1", "", true);

                    if (HostObject.IsEmpty("adrZeile5"))
                    {
                        HostObject.Set("adrZeile5", "$[adrZeile4]", true);
                        HostObject.Set("adrZeile4", "$[adrZeile3]", true);
                        HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                        HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                        HostObject.Set("adrZeile1", "", true);

                        if (HostObject.IsEmpty("adrZeile5"))
                        {
                            HostObject.Set("adrZeile5", "$[adrZeile4]", true);
                            HostObject.Set("adrZeile4", "$[adrZeile3]", true);
                            HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                            HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                            HostObject.Set("adrZeile1", "", true);
                        }
                    }
                }
            }

            if (HostObject.IsEmpty("adrZeile4"))
            {
                HostObject.Set("adrZeile4", "$[adrZeile3]", true);
                HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                HostObject.Set("adrZeile1", "", true);

                if (HostObject.IsEmpty("adrZeile4"))
                {
                    HostObject.Set("adrZeile4", "$[adrZeile3]", true);
                    HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                    HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                    HostObject.Set("adrZeile1", "", true);

                    if (HostObject.IsEmpty("adrZeile4"))
                    {
                        HostObject.Set("adrZeile4", "$[adrZeile3]", true);
                        HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                        HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                        HostObject.Set("adrZeile1", "", true);
                    }
                }
            }

            // Gaps in the middle are closed here. For example, A, B, empty, D, E becomes empty, A,
            // B, D, E after one shift of this block.
            if (HostObject.IsEmpty("adrZeile3"))
            {
                HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                HostObject.Set("adrZeile1", "", true);

                if (HostObject.IsEmpty("adrZeile3"))
                {
                    HostObject.Set("adrZeile3", "$[adrZeile2]", true);
                    HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                    HostObject.Set("adrZeile1", "", true);
                }
            }

            if (HostObject.IsEmpty("adrZeile2"))
            {
                HostObject.Set("adrZeile2", "$[adrZeile1]", true);
                HostObject.Set("adrZeile1", "", true);
            }

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Prints one outsubT line after the normal page check.
        /// </summary>
        private bool SUB_subT()
        {
            HostObject.VariablesPush();
            SUB_CheckPage();
            HostObject.ProcessResource("outsubT");
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Page check for section headings. It breaks as soon as Zeile &gt;= ZlMax - 5 (58 by
        /// default), so a heading is not left at the foot of a page without room for the lines that
        /// follow it.
        /// </summary>
        private bool SUB_subChkPgH()
        {
            HostObject.VariablesPush();

            if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax] - 5)"))
                SUB_Fuss();

            if (HostObject.EvalBool("$[Zeile] = 0"))
                SUB_Kopf();

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Handles heading positions (VKZ H). It first checks the room and the column header, then
        /// draws the shaded band and outsubH. Records with SATZART 1 stop after the checks and
        /// print nothing of their own.
        /// </summary>
        private bool SUB_subH()
        {
            HostObject.VariablesPush();
            SUB_subChkPgH();
            SUB_subChkHdr();

            if (HostObject.EvalBool("($[recPOS.SATZART]) = (1)"))
                return HostObject.VariablesPop();

            SUB_subFill();
            HostObject.ProcessResource("outsubH");
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Handles VKZ J and P positions. bDrkZube is cleared first and set again only when the
        /// position is actually printed; SUB_subZ reads it to decide whether the Z positions that
        /// follow are printed.
        /// </summary>
        private bool SUB_subJ()
        {
            HostObject.VariablesPush();
            HostObject.Set("bDrkZube", "0", true);

            // Unless bAlle is set, a position prints only when AUFMASSREFERENZ holds a record for
            // FltKey plus its REFKEY. An empty AmRefKey means there is none, and the position
            // together with its Z positions is skipped.
            if (!HostObject.EvalBool("$[bAlle]"))
            {
                HostObject.DefineRecord("recJMASS", "AUFMASSREFERENZ", 2, 24, HostObject.EvalString("$[FltKey<18]$[recPOS.REFKEY<6]"));

                if (HostObject.IsEmpty("recJMASS.AmRefKey"))
                    return HostObject.VariablesPop();
            }

            HostObject.Set("bDrkZube", "1", true);
            SUB_CheckPage();
            SUB_subChkHdr();

            // mMengen selects outsubJEx instead of outsubJ. SUB_subU and SUB_subZ use the same
            // switch for their Ex resources.
            if (HostObject.EvalBool("$[mMengen]"))
                HostObject.ProcessResource("outsubJEx");
            else
                HostObject.ProcessResource("outsubJ");

            if (!HostObject.IsEmpty("recPOS.KTXT2"))
            {
                SUB_CheckPage();
                SUB_subChkHdr();
                HostObject.ProcessResource("outsubJ2");
            }

            if (!HostObject.IsEmpty("recPOS.KTXT3"))
            {
                SUB_CheckPage();
                SUB_subChkHdr();
                HostObject.ProcessResource("outsubJ3");
            }

            // References are listed under the position only in the direct walk. With bBAweise the
            // section walk reaches positions from the references instead.
            if (!HostObject.EvalBool("$[bBAweise]") && HostObject.EvalBool("$[bAufmass]"))
                SUB_subAufmass();

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Handles VKZ U positions like SUB_subJ, but only when bUnterpos is set. An early return
        /// leaves bDrkZube at 0, which also hides the Z positions that follow. Unlike SUB_subJ, it
        /// lists references whenever bAufmass is set, in either walk.
        /// </summary>
        private bool SUB_subU()
        {
            HostObject.VariablesPush();
            HostObject.Set("bDrkZube", "0", true);

            if (!HostObject.EvalBool("$[bUnterpos]"))
                return HostObject.VariablesPop();

            if (!HostObject.EvalBool("$[bAlle]"))
            {
                HostObject.DefineRecord("recUMASS", "AUFMASSREFERENZ", 2, 24, HostObject.EvalString("$[FltKey<18]$[recPOS.REFKEY<6]"));

                if (HostObject.IsEmpty("recUMASS.AmRefKey"))
                    return HostObject.VariablesPop();
            }

            HostObject.Set("bDrkZube", "1", true);
            SUB_CheckPage();
            SUB_subChkHdr();

            if (HostObject.EvalBool("$[mMengen]"))
                HostObject.ProcessResource("outsubUEx");
            else
                HostObject.ProcessResource("outsubU");

            if (!HostObject.IsEmpty("recPOS.KTXT2"))
            {
                SUB_CheckPage();
                SUB_subChkHdr();
                HostObject.ProcessResource("outsubU2");
            }

            if (!HostObject.IsEmpty("recPOS.KTXT3"))
            {
                SUB_CheckPage();
                SUB_subChkHdr();
                HostObject.ProcessResource("outsubU3");
            }

            if (HostObject.EvalBool("$[bAufmass]"))
                SUB_subAufmass();

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Prints Z positions only when bUnterpos and bZubehoer are set and the last J, P or U
        /// position set bDrkZube. Execute's starting bDrkZube = 1 covers Z records that appear
        /// before any such position.
        /// </summary>
        private bool SUB_subZ()
        {
            HostObject.VariablesPush();

            if (!HostObject.EvalBool("$[bUnterpos]"))
                return HostObject.VariablesPop();

            if (!HostObject.EvalBool("$[bZubehoer]"))
                return HostObject.VariablesPop();

            if (!HostObject.EvalBool("$[bDrkZube]"))
                return HostObject.VariablesPop();

            SUB_CheckPage();
            SUB_subChkHdr();

            if (HostObject.EvalBool("$[mMengen]"))
                HostObject.ProcessResource("outsubZEx");
            else
                HostObject.ProcessResource("outsubZ");

            if (!HostObject.IsEmpty("recPOS.KTXT2"))
            {
                SUB_CheckPage();
                SUB_subChkHdr();
                HostObject.ProcessResource("outsubZ2");
            }

            if (!HostObject.IsEmpty("recPOS.KTXT3"))
            {
                SUB_CheckPage();
                SUB_subChkHdr();
                HostObject.ProcessResource("outsubZ3");
            }

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Prints one text line from recTXT. When DATEN read with the &gt;1 modifier equals =, the
        /// line counts into nCnt and its WERT goes into cWert. mZeilen counts every line.
        /// </summary>
        private bool SUB_loopTXT()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("cWert", "C,12,0");

            if (HostObject.EvalString("$[recTXT.DATEN>1]") == "=")
            {
                HostObject.Set("cWert", "$[recTXT.WERT]", true);
                HostObject.Set("nCnt", "$[nCnt] + 1", true);
            }

            HostObject.Set("mZeilen", "$[mZeilen] + 1", true);
            SUB_CheckPage();
            SUB_subChkHdr();
            HostObject.ProcessResource("outMassText");
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Prints one reference (recMASS) of a position. It looks up its chain reference recREF and
        /// the matching recAUF, optionally prints a detail line, then the text lines and quantity.
        /// Finally it adds recREF.WERT to mMassSumme and 1 to mMassAnzahl for SUB_subAufmass.
        /// </summary>
        private bool SUB_loopMASS()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mZeilen", "N,10,0");
            HostObject.DefineVariable2("mTextDetails", "C,100,0");
            HostObject.Set("mZeilen", "0", true);
            HostObject.Set("mTextDetails", "", true);
            // recAUF is keyed by a recREF field and recREF and recTXT by recMASS fields, so these
            // definitions must stay in this order.
            HostObject.DefineRecord("recREF", "BELEGMASSKETTENREFERENZ", 0, 24, HostObject.EvalString("$[FltKey<18]$[recMASS.AMREFKEY<6]"));
            HostObject.DefineRecord("recAUF", "BELAUFMASSE", 0, 22, HostObject.EvalString("$[FltKey<18]$[recREF.AmNr>4]"));
            HostObject.DefineRecord("recTXT", "TMPMASSTEXT", 0, 24, HostObject.EvalString("$[FltKey<18]$[recMASS.AMREFKEY<6]"));

            // mAufmass = 0 means all entries are kept. Any other value keeps only the entry whose
            // recAUF.AmNr equals it; the others print nothing and add nothing to the totals.
            if (!HostObject.EvalBool("($[mAufmass]) = (0)") && !HostObject.EvalBool("($[mAufmass]) = ($[recAUF.AmNr])"))
                return HostObject.VariablesPop();

            // Details are joined into mTextDetails, with each part after the first preceded by
            // spaces. Example with mNummer and mRaum set, AmNr 3, Bez1 X and an empty RaumNr:
            // Aufm:3-X  R:-/-.
            if (HostObject.EvalBool("$[mMassDet]"))
            {
                if (HostObject.EvalBool("$[mNummer]"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "Aufm:", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]  Aufm:", true);

                    if (HostObject.IsEmpty("recREF.AmNr"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-/-", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]$[recREF.AmNr]", true);

                    if (!HostObject.IsEmpty("recAUF.Bez1"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-$[recAUF.Bez1]", true);
                }

                if (HostObject.EvalBool("$[mDatum]"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "Dat:", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails] /", true);

                    // When recMASS.Datum is the zero date 00.00.0000, the date of recAUF is shown
                    // instead.
                    if (HostObject.CompareString("recMASS.Datum", "=", HostObject.EvalString("00.00.0000")))
                        HostObject.Set("mTextDetails", "$[mTextDetails] $[recAUF.Datum]", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails] $[recMASS.Datum]", true);
                }

                if (HostObject.EvalBool("$[mBA]"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "BA:", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]  BA:", true);

                    if (HostObject.IsEmpty("recMASS.BaRef"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-/-", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]$[recMASS.BaRef]", true);
                }

                if (HostObject.EvalBool("$[mRaum]"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "R:", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]  R:", true);

                    if (HostObject.IsEmpty("recREF.RaumNr"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-/-", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]$[recREF.RaumNr]", true);
                }

                if (HostObject.EvalBool("$[mSpalte]"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "B/S:", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]  B/S:", true);

                    if (HostObject.IsEmpty("recREF.Blatt"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]$[recREF.Blatt]", true);

                    HostObject.Set("mTextDetails", "$[mTextDetails]/", true);

                    if (HostObject.IsEmpty("recREF.Spalte"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]$[recREF.Spalte]", true);
                }

                // The REB range appears only when mREBAddr is true and recREF.REBStart is filled,
                // in the form REB start..sum.
                if (HostObject.EvalBool("$[mREBAddr]") && !HostObject.IsEmpty("recREF.REBStart"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "REB", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]  REB", true);

                    HostObject.Set("mTextDetails", "$[mTextDetails] $[recREF.REBStart]..$[recREF.REBSumme]", true);
                }

                SUB_CheckPage();
                SUB_subChkHdr();
                HostObject.ProcessResource("outMassBA");
            }

            // nCnt is reset for each reference, so it counts only this reference's = lines.
            HostObject.Set("nCnt", "0", true);

            if (!HostObject.EvalBool("$[mKurz]"))
            {
                while (!HostObject.TestEof("recTXT"))
                {
                    SUB_loopTXT();
                    HostObject.SkipRecord("recTXT");
                }

                // With more than one = line, the quantity goes through outMassMenge1 after a page
                // check. Otherwise Zeile is stepped back by one before outMassMenge.
                if (HostObject.EvalBool("$[nCnt] > 1"))
                {
                    SUB_CheckPage();
                    SUB_subChkHdr();
                    HostObject.ProcessResource("outMassMenge1");
                }
                else
                {
                    HostObject.Set("Zeile", "$[Zeile] - 1", true);
                    HostObject.ProcessResource("outMassMenge");
                }
            }
            else
            {
                // In short mode (mKurz) the text lines are skipped, and the quantity prints only
                // when detail lines are on, again with Zeile stepped back by one.
                if (HostObject.EvalBool("$[mMassDet]"))
                {
                    HostObject.Set("Zeile", "$[Zeile] - 1", true);
                    HostObject.ProcessResource("outMassMenge");
                }
            }

            // mMassAnzahl and mMassSumme are defined and zeroed by SUB_subAufmass before this loop
            // runs.
            HostObject.Set("mMassAnzahl", "$[mMassAnzahl] + 1", true);
            HostObject.Set("mMassSumme", "$[mMassSumme] + $[recREF.WERT]", true);
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Lists every reference of the current position (recMASS keyed by FltKey plus REFKEY)
        /// through SUB_loopMASS, then prints a total.
        /// </summary>
        private bool SUB_subAufmass()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mMassAnzahl", "N,10,0");
            HostObject.DefineVariable2("mMassSumme", "N,10,3");
            HostObject.Set("mMassAnzahl", "0", true);
            HostObject.Set("mMassSumme", "0", true);
            HostObject.DefineRecord("recMASS", "AUFMASSREFERENZ", 2, 24, HostObject.EvalString("$[FltKey<18]$[recPOS.REFKEY<6]"));

            while (!HostObject.TestEof("recMASS"))
            {
                SUB_loopMASS();
                HostObject.SkipRecord("recMASS");
            }

            // Short mode without details prints outMassSumme2 with Zeile stepped back by one.
            // Otherwise outMassSumme prints only for more than one entry: two entries of 1,5 and 2
            // give 3,5, while a single entry prints no total.
            if (HostObject.EvalBool("$[mKurz]") && !HostObject.EvalBool("$[mMassDet]"))
            {
                HostObject.Set("Zeile", "$[Zeile] - 1", true);
                HostObject.ProcessResource("outMassSumme2");
            }
            else if (HostObject.EvalBool("$[mMassAnzahl] > 1"))
            {
                SUB_CheckPage();
                SUB_subChkHdr();
                HostObject.ProcessResource("outMassSumme");
            }

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Dispatches the current recPOS record by its VKZ: H goes to SUB_subH, J and P to
        /// SUB_subJ, U to SUB_subU and Z to SUB_subZ. Any other code prints nothing. Both walks use
        /// this.
        /// </summary>
        private bool SUB_loopBELEG()
        {
            HostObject.VariablesPush();

            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("H")))
                SUB_subH();

            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("J")))
                SUB_subJ();

            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("P")))
                SUB_subJ();

            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("U")))
                SUB_subU();

            if (HostObject.CompareString("recPOS.VKZ", "=", HostObject.EvalString("Z")))
                SUB_subZ();

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Prints the column header KopfDetail once after bNeedHdr has been set. If fewer than 10
        /// rows remain (Zeile &gt;= 53 with ZlMax 63), it first breaks the page. Clearing bNeedHdr
        /// stops later lines on the page from repeating it.
        /// </summary>
        private bool SUB_subChkHdr()
        {
            HostObject.VariablesPush();

            if (!HostObject.EvalBool("$[bNeedHdr]"))
                return HostObject.VariablesPop();

            if (HostObject.EvalBool("$[Zeile] >= ($[ZlMax] - 10)"))
                SUB_Fuss();

            if (HostObject.EvalBool("$[Zeile] = 0"))
                SUB_Kopf();

            HostObject.ProcessResource("KopfDetail");
            HostObject.Set("bNeedHdr", " 0", true);
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Text line printer for the section walk. Like SUB_loopTXT, but cWert takes WERT from
        /// every line except a 0.000 value (it is blank otherwise), and the = test goes through
        /// cTmp.
        /// </summary>
        private bool SUB_loopTXT1()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("cWert", "C,10,0");
            HostObject.Set("cWert", "", true);

            if (!HostObject.CompareString("recTXT.WERT", "=", HostObject.EvalString("0.000")))
                HostObject.Set("cWert", "$[recTXT.WERT]", true);

            HostObject.Set("cTmp", "$[recTXT.DATEN>1]", true);

            if (HostObject.CompareString("cTmp", "=", HostObject.EvalString("=")))
                HostObject.Set("nCnt", "$[nCnt] + 1", true);

            HostObject.Set("mZeilen", "$[mZeilen] + 1", true);
            SUB_CheckPage();
            SUB_subChkHdr();
            HostObject.ProcessResource("outMassText");
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Handles one chain reference of the section walk. References whose AmNr differs from the
        /// current recAUF are skipped. The matching positions are printed through SUB_loopBELEG,
        /// then the detail line, text and quantity follow as in SUB_loopMASS.
        /// </summary>
        private bool SUB_loopAMREF()
        {
            HostObject.VariablesPush();

            if (!HostObject.EvalBool("($[recREF.AmNr]) = ($[recAUF.AmNr])"))
                return HostObject.VariablesPop();

            // recPOS is redefined on index 3 with the reference's PosRefKey, so SUB_loopBELEG and
            // the J, U and Z handlers see only the positions tied to this reference.
            HostObject.DefineRecord("recPOS", "TMPKALKLIST", 3, 24, HostObject.EvalString("$[FltKey<18]$[recMASS.PosRefKey<6]"));

            while (!HostObject.TestEof("recPOS"))
            {
                SUB_loopBELEG();
                HostObject.SkipRecord("recPOS");
            }

            HostObject.DefineVariable2("mZeilen", "N,10,0");
            HostObject.DefineVariable2("mTextDetails", "C,100,0");
            HostObject.Set("mZeilen", "0", true);
            HostObject.Set("mTextDetails", "", true);
            // Here the text lines are keyed by recREF.AMREFKEY, whereas SUB_loopMASS keys them by
            // recMASS.
            HostObject.DefineRecord("recTXT", "TMPMASSTEXT", 0, 24, HostObject.EvalString("$[FltKey<18]$[recREF.AMREFKEY<6]"));

            if (HostObject.EvalBool("$[mMassDet]"))
            {
                if (HostObject.EvalBool("$[mNummer]"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "Aufm:", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]  Aufm:", true);

                    if (HostObject.IsEmpty("recREF.AmNr"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-/-", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]$[recREF.AmNr]", true);

                    if (!HostObject.IsEmpty("recAUF.Bez1"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-$[recAUF.Bez1]", true);
                }

                if (HostObject.EvalBool("$[mDatum]"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "Dat:", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails] /", true);

                    if (HostObject.CompareString("recMASS.Datum", "=", HostObject.EvalString("00.00.0000")))
                        HostObject.Set("mTextDetails", "$[mTextDetails] $[recAUF.Datum]", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails] $[recMASS.Datum]", true);
                }

                if (HostObject.EvalBool("$[mBA]"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "BA:", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]  BA:", true);

                    if (HostObject.IsEmpty("recMASS.BaRef"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-/-", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]$[recMASS.BaRef]", true);
                }

                if (HostObject.EvalBool("$[mRaum]"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "R:", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]  R:", true);

                    if (HostObject.IsEmpty("recREF.RaumNr"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-/-", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]$[recREF.RaumNr]", true);
                }

                if (HostObject.EvalBool("$[mSpalte]"))
                {
                    if (HostObject.IsEmpty("mTextDetails"))
                        HostObject.Set("mTextDetails", "B/S:", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]  B/S:", true);

                    if (HostObject.IsEmpty("recREF.Blatt"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]$[recREF.Blatt]", true);

                    HostObject.Set("mTextDetails", "$[mTextDetails]/", true);

                    if (HostObject.IsEmpty("recREF.Spalte"))
                        HostObject.Set("mTextDetails", "$[mTextDetails]-", true);
                    else
                        HostObject.Set("mTextDetails", "$[mTextDetails]$[recREF.Spalte]", true);
                }

                SUB_CheckPage();
                SUB_subChkHdr();
                HostObject.ProcessResource("outMassBA");
            }

            HostObject.Set("nCnt", "0", true);

            if (!HostObject.EvalBool("$[mKurz]"))
            {
                while (!HostObject.TestEof("recTXT"))
                {
                    SUB_loopTXT1();
                    HostObject.SkipRecord("recTXT");
                }

                // This outMassMenge1 branch prints without a page check of its own.
                if (HostObject.EvalBool("$[nCnt] > 1"))
                    HostObject.ProcessResource("outMassMenge1");
                else
                {
                    HostObject.Set("Zeile", "$[Zeile] - 1", true);
                    HostObject.ProcessResource("outMassMenge");
                }
            }
            else
            {
                if (HostObject.EvalBool("$[mMassDet]"))
                {
                    HostObject.Set("Zeile", "$[Zeile] - 1", true);
                    HostObject.ProcessResource("outMassMenge");
                }
            }

            // Adds to the count and sum that SUB_loopMASS1 reset for the current recAUF entry.
            HostObject.Set("mMassAnzahl", "$[mMassAnzahl] + 1", true);
            HostObject.Set("mMassSumme", "$[mMassSumme] + $[recREF.WERT]", true);
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Walks every chain reference (recREF) of the current recMASS record and passes each one
        /// to SUB_loopAMREF.
        /// </summary>
        private bool SUB_loopREF1()
        {
            HostObject.VariablesPush();
            HostObject.DefineRecord("recREF", "BELEGMASSKETTENREFERENZ", 0, 24, HostObject.EvalString("$[FltKey<18]$[recMASS.AmRefKey<6]"));

            while (!HostObject.TestEof("recREF"))
            {
                SUB_loopAMREF();
                HostObject.SkipRecord("recREF");
            }

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Handles one recAUF entry in the section walk. It applies the mAufmass filter, resets the
        /// count and sum, then walks AUFMASSREFERENZ on index 3 using FltKey plus the section's
        /// BaRef as a 38-character key.
        /// </summary>
        private bool SUB_loopMASS1()
        {
            HostObject.VariablesPush();

            if (!HostObject.EvalBool("($[mAufmass]) = (0)") && !HostObject.EvalBool("($[mAufmass]) = ($[recAUF.AmNr])"))
                return HostObject.VariablesPop();

            HostObject.DefineVariable2("mMassAnzahl", "N,10,0");
            HostObject.DefineVariable2("mMassSumme", "N,10,3");
            HostObject.Set("mMassAnzahl", "0", true);
            HostObject.Set("mMassSumme", "0", true);
            HostObject.DefineRecord("recMASS", "AUFMASSREFERENZ", 3, 38, HostObject.EvalString("$[FltKey<18]$[recBA.BaRef<20]"));

            while (!HostObject.TestEof("recMASS"))
            {
                SUB_loopREF1();
                HostObject.SkipRecord("recMASS");
            }

            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Prints one section: heading checks, the shaded band and outBA. It then walks every
        /// recAUF entry of the document (keyed by FltKey only); SUB_loopMASS1 narrows each one to
        /// this section through BaRef.
        /// </summary>
        private bool SUB_loopBA()
        {
            HostObject.VariablesPush();
            SUB_subChkPgH();
            SUB_subChkHdr();
            SUB_subFill();
            HostObject.ProcessResource("outBA");
            HostObject.DefineRecord("recAUF", "BELAUFMASSE", 0, 18, HostObject.EvalString("$[FltKey<18]"));

            while (!HostObject.TestEof("recAUF"))
            {
                SUB_loopMASS1();
                HostObject.SkipRecord("recAUF");
            }

            return HostObject.VariablesPop();
        }
    }
}
