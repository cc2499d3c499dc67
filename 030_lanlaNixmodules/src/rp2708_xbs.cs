/*
 * Prints one maintenance order: Execute defines the shared layout and counter variables, looks up
 * the order record and the object, plant and address records keyed off it, picks fonts and the
 * header text, and then writes the job and page commands around the private helpers. The helpers
 * run in a fixed order: header, order long text, the line block from row 24, then the detail block
 * from row 43. They share state only through host variables such as Zeile, LfdNr, cntListe and
 * cntTexte. Every helper wraps its work in VariablesPush and VariablesPop and returns the pop
 * result.
 */
namespace lanlaNix.modules
{
    using lanlaNix.Interfaces;
    
    /// <summary>
    /// Report module that runs everything through HostObject, so HostObject must be assigned before
    /// Execute is called.
    /// </summary>
    public class rp2708_xbs : IReportModule
    {
        public IReportHost HostObject { get; set; }
        
        /// <summary>
        /// Returns true once ENDJOB is written. The variable definitions and record lookups come
        /// first because the resources and later expressions read them by name.
        /// </summary>
        public bool Execute()
        {
            #region EXECUTE / INIT
            // variables
            HostObject.DefineVariable2("Zeile", "s,2,0");
            HostObject.DefineVariable2("ZlMax", "s,2,0");
            HostObject.DefineVariable2("Seite", "s,2,0");
            HostObject.DefineVariable2("RandX", "d,8,2");
            HostObject.DefineVariable2("RandY", "d,8,2");
            HostObject.DefineVariable2("SizeX", "d,8,2");
            HostObject.DefineVariable2("Heute", "D,10,0");
            HostObject.DefineVariable2("cyZeile", "d,8,3");
            HostObject.DefineVariable2("mLPI", "s,2,0");
            HostObject.DefineVariable2("cntMessW", "s,2,0");
            HostObject.DefineVariable2("cntTeile", "s,2,0");
            HostObject.DefineVariable2("cntListe", "s,2,0");
            HostObject.DefineVariable2("maxDetails", "s,2,0");
            HostObject.DefineVariable2("LfdNr", "s,2,0");
            HostObject.DefineVariable2("mHeader", "C,80,0");
            HostObject.DefineVariable2("fntLITT", "C,40,0");
            HostObject.DefineVariable2("fntHDR", "C,40,0");
            HostObject.DefineVariable2("fntTXT", "C,40,0");
            HostObject.DefineVariable2("cntTexte", "s,2,0"); // counter texts displayed
            HostObject.DefineVariable2("maxMessW", "s,2,0");
            HostObject.DefineVariable2("maxTeile", "s,2,0");
            HostObject.DefineVariable2("maxListe", "s,2,0");
            HostObject.DefineVariable2("startMessW", "s,2,0");
            HostObject.DefineVariable2("startTeile", "s,2,0");
            HostObject.DefineVariable2("startListe", "s,2,0");
            HostObject.DefineVariable2("endLines", "s,2,0");

            HostObject.Set("endLines", "  36 ", true); 
            HostObject.Set("startListe", "43", true);
            HostObject.Set("maxListe", "   6", true);
            HostObject.Set("mLPI", "       6", true);
            
            // mNadel is defined only if the caller has not defined it already, so a preset value
            // is kept; true selects the Courier New font set, otherwise the Arial set is used.
            if (!HostObject.IsVar("mNadel"))
                HostObject.DefineVariable2("mNadel", "L,1,0");
            if (HostObject.EvalBool("$[mNadel]"))
                this.SUB_subNadel();
            else
                this.SUB_subLaser();
            
            // Same pattern as mNadel: a preset bDrkBez2 is kept, and it later decides whether Bez2
            // joins the plant description.
            if (!HostObject.IsVar("bDrkBez2"))
                HostObject.DefineVariable2("bDrkBez2", "L,1,0");

            HostObject.Set("RandX", "      1,80", true);
            HostObject.Set("RandY", "      0,80", true);
            HostObject.Set("SizeX", "      17,50", true);

            HostObject.Set("Seite", "      1", true);
            HostObject.Set("Zeile", "      0", true);
            // cyZeile is 2.54 divided by mLPI; with mLPI 6 that is about 0.423, so ZlMax becomes
            // 27.4 / 0.423 minus 5, about 59.7 before it is stored.
            HostObject.Set("cyZeile", "    2.54/$[mLPI]", true);
            HostObject.Set("ZlMax", "     (27.4/$[cyZeile]) - 5", true);
            HostObject.Set("Heute", "H", true);
            // maxDetails ends up as the larger of maxMessW and maxTeile + maxListe + 1; for
            // example, maxMessW 5 and maxTeile 4 give 4 + 6 + 1 = 11, so 11 is kept.
            HostObject.Set("maxDetails", "$[maxMessW]", true);
            if (HostObject.EvalBool("($[maxDetails]) < ($[maxTeile] + $[maxListe] + 1)"))
                HostObject.Set("maxDetails", "$[maxTeile] + $[maxListe] +  1", true);
            
            if (!HostObject.IsVar("pIdent"))
                HostObject.DefineVariable2("pIdent", "N,8,0");
            if (!HostObject.IsVar("mDevice"))
                HostObject.DefineVariable2("mDevice", "C,20,0");
            if (HostObject.IsEmpty("mDevice"))
                HostObject.Set("mDevice", "Service", true);
            // The lookups chain, so their order must stay: recAuftrag is keyed by pIdent,
            // recObject and recAnlage by fields of recAuftrag, and recKunde and recStando by
            // fields of recObject.
            HostObject.DefineRecord("recAuftrag", "WARTUNGSAUFTRAEGE", 0, 8, HostObject.EvalString("$[pIdent>8]"));
            HostObject.DefineRecord("recObject", "WARTUNGSOBJEKTE", 0, 8, HostObject.EvalString("$[recAuftrag.ObjektId>8]"));
            HostObject.DefineRecord("recAnlage", "WARTUNGSANLAGEN", 0, 8, HostObject.EvalString("$[recAuftrag.AnlagenId>8]"));
            HostObject.DefineRecord("recMonteur", "ADRESSSTAMM", 6, 6, HostObject.EvalString(" 4$[recAuftrag.Monteur<4]"));
            HostObject.DefineRecord("recKunde", "ADRESSSTAMM", 0, 15, HostObject.EvalString("$[recObject.KdNr<15]"));
            HostObject.DefineRecord("recStando", "ADRESSSTAMM", 0, 15, HostObject.EvalString("$[recObject.Standort<15]"));
            HostObject.DefineRecord("recEIGA", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("01"));
            
            // mHeader has to be set at this point, because the job header built below embeds it.
            if (HostObject.EvalBool("$[recAuftrag.Art] = 2")) { HostObject.Set("mHeader", "Auftrag", true); } 
            else { HostObject.Set("mHeader", "Wartungsauftrag", true); }
            
            // establish res of pfd / job-options
            HostObject.DefineRecord("recPDF", "OPTIONEN", 0, 5, HostObject.EvalString("20003"));
            HostObject.DefineVariable2("mJobHead", "C,250,0");
            // mJobHead is built in two passes: the next Set reads this value back through
            // $[mJobHead] and puts the d-part in front, so swapping the two lines would lose the
            // d-part.
            HostObject.Set("mJobHead", "@saPS2PDF-c$[recPDF.OptDataC]@ @saPS2PDF-p$[recAuftrag.PrjNr]@ @saPS2PDF-a$[recKunde.DESTDEBNR]@",true); // c-company, p-plantno, a-userid
            HostObject.Set("mJobHead", "@saPS2PDF-d$[mHeader] $[recAuftrag.Nr]@ $[mJobHead]",true);
            
            HostObject.DefineVariable2("cTermin" , "C,8,0");
            HostObject.DefineVariable2("cBezeich", "C,50,0");
            HostObject.Set("cTermin", "$[recAuftrag.Termin<6]$[recAuftrag.Termin>2]", true);
            if (HostObject.EvalBool("$[bDrkBez2]"))
                HostObject.Set("cBezeich", "$[recAnlage.Bez1] $[recAnlage.Bez2]"  , true);
            else              
                HostObject.Set("cBezeich", "$[recAnlage.Bez1]", true);
            // When the plant has no description, the literal label is used so the field is not
            // left blank.
            if (HostObject.IsEmpty("cBezeich"))
                HostObject.Set("cBezeich", "Anlagen-Nr", true);
            #endregion

            // The job opening commands are written in this order; DEVICE follows STARTPAGE and
            // uses mDevice, which was filled in above when empty.
            HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
            HostObject.WriteLine(HostObject.EvalString("STARTJOB $[mJobHead]"));
            HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
            HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
            HostObject.WriteLine(HostObject.EvalString("DEVICE $[mDevice]"));

            // Each block below gets a fixed start row of its own rather than continuing from the
            // previous block: 24 for the lines and 43 for the details.
            HostObject.Set("Zeile", "0", true);
            
            this.SUB_Kopf();
            this.SUB_subAufText();
            
            HostObject.Set("Zeile", "$[startListe] - 19", true);
            this.SUB_subLines();
            
            HostObject.Set("Zeile", "$[startListe]", true);
            this.SUB_subDetails();
            
            // The closing footer and ENDPAGE are written only when Zeile is nonzero, and the
            // footer runs with Zeile one past ZlMax.
            if (HostObject.EvalBool("($[Zeile]) <> (0)")) {
                HostObject.Set("Zeile", "$[ZlMax] + 1", true);
                HostObject.ProcessResource("FussSeite");
                HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
            }
            HostObject.WriteLine( HostObject.EvalString("ENDJOB") );
            return true;
        }
        
        /// <summary>
        /// Sets the three font variables to Courier New specs; only the font strings differ from
        /// SUB_subLaser.
        /// </summary>
        private bool SUB_subNadel()
        {
            HostObject.VariablesPush(); //locals
            HostObject.Set("fntLITT", "!Courier New,10,1636,N", true);
            HostObject.Set("fntHDR",  "!Courier New,10,1200,F", true);
            HostObject.Set("fntTXT",  "!Courier New,10,1200,N", true);
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Arial counterpart of SUB_subNadel, chosen when mNadel is false.
        /// </summary>
        private bool SUB_subLaser()
        {
            HostObject.VariablesPush(); //locals
            HostObject.Set("fntLITT", "Arial,9,N", true);
            HostObject.Set("fntHDR",  "Arial,10,F", true);
            HostObject.Set("fntTXT",  "Arial,10,N", true);
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Prints the page header and the header details with Zeile set to 7.
        /// </summary>
        private bool SUB_Kopf()
        {
            HostObject.VariablesPush(); //locals
            HostObject.Set("Zeile", "7", true);
            
            HostObject.ProcessResource("KopfSeite");
            HostObject.ProcessResource("KopfDetail");
            
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Called once per recZeilen record from SUB_subDetails. It prints outZeilenT only for Tag
        /// values above cntTeile + cntListe + 2 and not above maxDetails + 1; with cntTeile 0,
        /// cntListe 3 and maxDetails 11, that is Tag 6 to 12.
        /// </summary>
        private bool SUB_loopZeilenT()
        {
            HostObject.VariablesPush();
            
            if (HostObject.EvalBool("($[recZeilen.Tag]) <= ($[cntTeile] + $[cntListe] + 2)"))
                return HostObject.VariablesPop();
            
            if (HostObject.EvalBool("($[recZeilen.Tag]) > ($[maxDetails] + 1)"))
                return HostObject.VariablesPop();
            
            HostObject.Set("LfdNr", "$[LfdNr] + 1", true);
            HostObject.ProcessResource("outZeilenT");
            
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Compares recDim.Bez with the names in cDimName1 to cDimName4 and copies recDim.Wert into
        /// the cDimWert slot of every match. If two names are equal, both slots get the value; a
        /// record that matches none changes nothing.
        /// </summary>
        private bool SUB_loopDimWerte()
        {
            HostObject.VariablesPush();
            // The description is copied into the local cBez because CompareString is given a
            // variable name as its first argument, not a value.
            HostObject.DefineVariable2("cBez", "u,40,0");
            HostObject.Set("cBez", "$[recDim.Bez]", true);
            
            if (HostObject.CompareString("cBez", "=", HostObject.EvalString("$[cDimName1]")))
                HostObject.Set("cDimWert1", "$[recDim.Wert]", true);
            if (HostObject.CompareString("cBez", "=", HostObject.EvalString("$[cDimName2]")))
                HostObject.Set("cDimWert2", "$[recDim.Wert]", true);
            if (HostObject.CompareString("cBez", "=", HostObject.EvalString("$[cDimName3]")))
                HostObject.Set("cDimWert3", "$[recDim.Wert]", true);
            if (HostObject.CompareString("cBez", "=", HostObject.EvalString("$[cDimName4]")))
                HostObject.Set("cDimWert4", "$[recDim.Wert]", true);
            
            return HostObject.VariablesPop();
        }
        
        private bool SUB_loopTodo()
        {
            HostObject.VariablesPush();
            
            if (!HostObject.EvalBool("($[maxListe]) > ($[cntListe])"))
                return HostObject.VariablesPop();
            
            HostObject.Set("cntListe", " $[cntListe] + 1", true);
            HostObject.Set("LfdNr", "$[LfdNr] + 1", true);
            HostObject.ProcessResource("outTodo");
            
            return HostObject.VariablesPop();
        }
        
        private bool SUB_subDetails()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("SaveZeile", "s,2,0");
            HostObject.DefineRecord("recTeile", "WARTUNGSPOSITIONEN", 0, 8, HostObject.EvalString("$[recAnlage.Ident>8]"));
            HostObject.DefineRecord("recTodo", "WARTUNGSPOSTEN", 0, 8, HostObject.EvalString("$[recAuftrag.Ident>8]"));
            
            // The start row of the detail block (43 when called from Execute) is kept under its
            // own name in SaveZeile before outChkHead runs.
            HostObject.Set("SaveZeile", "$[Zeile]", true);
            HostObject.ProcessResource("outChkHead");

            while (!HostObject.TestEof("recTodo"))
            {
                this.SUB_loopTodo();
                HostObject.SkipRecord("recTodo");
            }
            
            // recZeilen is defined anew here with a different key than SUB_subLines uses, and is
            // walked record by record through SUB_loopZeilenT.
            HostObject.DefineRecord("recZeilen", "VIRTUELLES_DATUM", 1, 6, HostObject.EvalString("200501"));
            while (!HostObject.TestEof("recZeilen"))
            {
                this.SUB_loopZeilenT();
                HostObject.SkipRecord("recZeilen");
            }
            
            HostObject.ProcessResource("outVOB");
            
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Per-record step for SUB_subLines. Once Zeile exceeds endLines - 2 (34 with endLines 36),
        /// BreakRecord is called on recZeilen, and the eof test after it decides whether outZeilenE
        /// is still printed for the current record.
        /// </summary>
        private bool SUB_loopZeilenE()
        {
            HostObject.VariablesPush();

            if (HostObject.EvalBool("($[Zeile]) > ($[endLines] - 2)"))
                HostObject.BreakRecord("recZeilen");
            
            if (HostObject.TestEof("recZeilen"))
                return HostObject.VariablesPop();

            HostObject.Set("LfdNr", "$[LfdNr] + 1", true);
            HostObject.ProcessResource("outZeilenE");
            
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Prints the line block: its header, one outZeilenE row per recZeilen record up to the row
        /// limit, then outPunkte. LfdNr is raised once more before outPunkte, so outPunkte sees the
        /// next number.
        /// </summary>
        private bool SUB_subLines()
        {
            HostObject.VariablesPush();
            
            HostObject.ProcessResource("outHdLines");
            
            HostObject.DefineRecord("recZeilen", "VIRTUELLES_DATUM", 1, 4, HostObject.EvalString("2005"));
            while (!HostObject.TestEof("recZeilen"))
            {
                this.SUB_loopZeilenE();
                HostObject.SkipRecord("recZeilen");
            }
            HostObject.Set("LfdNr", "$[LfdNr] + 1", true);
            
            HostObject.ProcessResource("outPunkte");
            
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Joins consecutive recText records into mLine and prints a line only when the current
        /// record has SoftBreak or LineFeeds set; otherwise the text stays in mLine and the next
        /// record is appended to it. When Abschluss is set, BreakRecord is called after this
        /// record's text has been appended.
        /// </summary>
        private bool SUB_loopText()
        {
            HostObject.VariablesPush();
            
            HostObject.Set("mLine", "$[mLine]$[recText.Daten]",true);
            
            if (HostObject.EvalBool("$[recText.Abschluss]"))
                HostObject.BreakRecord("recText");
            
            if (!HostObject.EvalBool("$[recText.SoftBreak] | $[recText.LineFeeds]"))
                return HostObject.VariablesPop();
            
            // cntTexte counts the printed lines so that SUB_subCalcTPmpt can label the first and
            // third, and mLine is cleared after printing so the next line starts empty.
            HostObject.Set("cntTexte", "$[cntTexte] + 1", true);
            this.SUB_subCalcTPmpt();
            HostObject.ProcessResource("outTextZeile");
            HostObject.Set("mLine", "", true);
            
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Sets mTxtPmpt from cntTexte: 1 gives the object label, 3 the service label, and any
        /// other count an empty prompt. The double-negated tests are equality checks, so cntTexte 2
        /// falls through to the empty value.
        /// </summary>
        private bool SUB_subCalcTPmpt()
        {
            HostObject.VariablesPush();
            HostObject.Set("mTxtPmpt", "", true);
            
            if (!HostObject.EvalBool("($[cntTexte]) <> (1)"))
            {
                HostObject.Set("mTxtPmpt", "BvH/Objekt:", true);
                return HostObject.VariablesPop();
            }
            
            if (!HostObject.EvalBool("($[cntTexte]) <> (3)"))
            {
                HostObject.Set("mTxtPmpt", "Leistung  :", true);
                return HostObject.VariablesPop();
            }
            
            HostObject.Set("mTxtPmpt", "", true);
            
            return HostObject.VariablesPop();
        }
        
        /// <summary>
        /// Prints the order's long text. It returns before defining mTxtPmpt and mLine when no
        /// recText record exists, so nothing is printed in that case.
        /// </summary>
        private bool SUB_subAufText()
        {
            HostObject.VariablesPush();
            
            HostObject.DefineRecord("recText", "LANGTEXTZEILEN", 0, 22, HostObject.EvalString("25AUAUF$[recAuftrag.Ident>15]"));
            
            if (HostObject.TestEof("recText"))
                return HostObject.VariablesPop();
            
            HostObject.DefineVariable2("mTxtPmpt", "C,20,0");
            HostObject.DefineVariable2("mLine", "C,250,0");
            
            while (!HostObject.TestEof("recText"))
            {
                this.SUB_loopText();
                HostObject.SkipRecord("recText");
            }
            
            // A last record without SoftBreak or LineFeeds leaves text in mLine, and this step
            // prints it as one more counted line.
            if (!HostObject.IsEmpty("mLine"))
            {
                HostObject.Set("cntTexte", "$[cntTexte] + 1", true);
                this.SUB_subCalcTPmpt();
                HostObject.ProcessResource("outTextZeile");
            }
            
            return HostObject.VariablesPop();
        }
    }    
}
