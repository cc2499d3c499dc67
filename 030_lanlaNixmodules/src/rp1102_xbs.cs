/*
 * Prints a tree-shaped report from the Bilanzsteuerung rows selected by pLstNr, walking them in
 * stored order with Tiefe as the depth. PosTyp 1 rows are sum nodes whose following deeper rows
 * are their children. PosTyp 2 rows are positions whose balances come from the Bilanz table by
 * LfdNr, and any other row is text. HandleSumme first walks its children silently to learn whether
 * any have data and to collect SummeAlt, SummeBil and SummeNeu. It then searches back to its own
 * row and walks them again to print. A nonzero pLfdNr limits the output to the subtree starting at
 * that row.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp1102_xbs : IReportModule, IReportModuleEvents
    {
        public IReportHost HostObject { get; set; }

        /// <summary>
        /// Records the type of the last direct child that is a sum or position. Text children leave
        /// it unchanged.
        /// </summary>
        private enum ChildType
        {
            empty,
            summnodes,
            positions
        }
        private bool m_IsLastPage = false;
        private int m_ZeileMax = 0;
        /// <summary>
        /// Taken from pLfdNr. A nonzero value selects a single starting row and marks the filter
        /// text as Teilauswertung.
        /// </summary>
        private int m_LfdNr = 0;
        private IReportRecord m_recMain = null;
        private IReportRecord m_recBila = null;
        private IReportRecord m_recAnfang = null;
        private IReportRecord m_recEnde = null;
        private bool m_AllePositionen = false;
        private bool m_NurSummen = false;
        private string m_HeaderResourceName = "KopfDetail";
        private string m_LstNr = "";

        public bool Execute()
        {
            if (!HostObject.IsVar("pLstNr"))
            {
                HostObject.DefineVariable2("pLstNr", "u,4,0");
                HostObject.Set("pLstNr", "0003", false);
            }

            m_LstNr = HostObject.EvalString("$[pLstNr]");
            // Both records are keyed by pLstNr. m_recBila is searched again for each position.
            m_recMain = HostObject.DefineRecord("recMAIN", "Bilanzsteuerung", 0, 4, HostObject.EvalString("$[pLstNr<4]"));
            m_recBila = HostObject.DefineRecord("recBILA", "Bilanz", 0, 4, HostObject.EvalString("$[pLstNr<4]"));

            if (!HostObject.IsVar("pLfdNr"))
            {
                HostObject.DefineVariable2("pLfdNr", "N,8,0");
                HostObject.Set("pLfdNr", "0", false);
            }

            m_LfdNr = HostObject.EvalInt("$[pLfdNr]");

            // Find looks for the LfdNr left-padded to 8 characters, so 42 becomes "      42".
            if (m_LfdNr != 0)
                m_recMain.Find(m_LfdNr.ToString().PadLeft(8));

            HostObject.DefineVariable2("mRepTitle", "c,250,0");
            HostObject.Set("mRepTitle", "$[recMAIN.Text]", true);
            // CalcFilterText reads these two option records, so they must be defined before
            // mFilterText is set.
            m_recAnfang = HostObject.DefineRecord("recAnfang", "OPTIONEN", 0, 5, HostObject.EvalString(" 6220"));
            m_recEnde = HostObject.DefineRecord("recEnde", "OPTIONEN", 0, 5, HostObject.EvalString(" 6221"));
            HostObject.DefineVariable2("mFilterText", "c,250,0");
            HostObject.Set("mFilterText", CalcFilterText(), false);

            // The flags change from false only when the caller has defined pAlle or pSummen.
            if (HostObject.IsVar("pAlle"))
                m_AllePositionen = HostObject.EvalBool("$[pAlle]");

            if (HostObject.IsVar("pSummen"))
                m_NurSummen = HostObject.EvalBool("$[pSummen]");

            HostObject.LoadAdditionalResources("/r");
            HostObject.PaperDefinition("PaperDefinition");
            HostObject.DefineVariable2("mFontDetail", "c,50,0");
            HostObject.Set("mFontDetail", "$[mFontDefault]", true);
            m_ZeileMax = HostObject.EvalInt("$[ZlMax]");
            HostObject.DokumentStart();
            HostObject.SeitenKopf();

            // With pLfdNr set, only the located row is handled, together with its subtree if it is
            // a sum. Otherwise each HandleRecMain call consumes one row or a whole subtree until
            // Eof.
            if (m_LfdNr != 0)
            {
                if (!m_recMain.Eof)
                    HandleRecMain(false, "");
            }
            else
            {
                while (!m_recMain.Eof)
                    HandleRecMain(false, "");
            }

            m_IsLastPage = true;
            HostObject.SeitenFuss();
            HostObject.DokumentEnde();
            return true;
        }

        public void OnAfterPageStart()
        {
            // After the header, Tabulieren shades every second line of the rest of the page.
            HostObject.ProcessResource(m_HeaderResourceName);
            Tabulieren();
        }

        public void OnBeforePageClose()
        {
            // Sterne fills leftover space only on the last page.
            if (m_IsLastPage && m_ZeileMax > HostObject.EvalInt("$[Zeile]"))
                HostObject.ProcessResource("Sterne");
        }

        public void OnAfterExecute(string szOutFileName)
        {
        }

        /// <summary>
        /// An int PosTyp of 1 means a sum and 2 means a position. Any other value, or a value that
        /// is not an int, is treated as text. Each handler moves m_recMain past everything it
        /// handled.
        /// </summary>
        private bool HandleRecMain(bool bSilent, string bsParentPosNr)
        {
            var postype = m_recMain.Get("PosTyp");

            if (postype is int)
            {
                switch ((int)postype)
                {
                    case 1:
                        return HandleSumme(bSilent, bsParentPosNr);
                    case 2:
                        return HandlePosition(bSilent, bsParentPosNr);
                    default:
                        return HandleText(bSilent, bsParentPosNr);
                }
            }

            return HandleText(bSilent, bsParentPosNr);
        }

        /// <summary>
        /// Returns true to the parent when any child has data or HideEmpty is off. The parent's
        /// output decision depends on this result.
        /// </summary>
        private bool HandleSumme(bool bSilent, string bsParentPosNr)
        {
            var bFirstChildExists = false;
            HostObject.VariablesPush();
            var nLfdNr = HostObject.EvalInt("$[recMAIN.LfdNr]");
            var nTiefe = HostObject.EvalInt("$[recMAIN.Tiefe]");
            var nSumUp = HostObject.EvalInt("$[recMAIN.SumUp]");
            var nHeader = HostObject.EvalInt("$[recMAIN.Header]");
            var nFooter = HostObject.EvalInt("$[recMAIN.Footer]");
            var bFormFeed = HostObject.EvalBool("$[recMAIN.FormFeed]");
            var bLineFeed = HostObject.EvalBool("$[recMAIN.LineFeed]");
            var bLineFeed2 = HostObject.EvalBool("$[recMAIN.LineFeed2]");
            var bFett = HostObject.EvalBool("$[recMAIN.Fett]");
            var bHideEmpty = HostObject.EvalBool("$[recMAIN.HideEmpty]");
            var bsChildType = ChildType.empty;
            // Children add into these by name. After VariablesPop, their values are read through
            // the references kept here and passed to AddSummen for the enclosing scope.
            var szSummeAlt = HostObject.DefineVariable2("SummeAlt", "N,14,2");
            var szSummeBil = HostObject.DefineVariable2("SummeBil", "N,14,2");
            var szSummeNeu = HostObject.DefineVariable2("SummeNeu", "N,14,2");
            var szPosNr = CalcPosNr(bsParentPosNr);
            // A node without its own number passes its parent's number down, so children keep
            // numbering under the nearest numbered ancestor.
            var szPosNr2 = string.IsNullOrEmpty(szPosNr) ? bsParentPosNr : szPosNr;

            HostObject.DefineVariable2("mText", "c,80,0");
            HostObject.Set("mText", "$[recMAIN.Text]", true);
            // The silent first pass ends at the first row whose Tiefe is not deeper than this
            // node's. That row is the next sibling or an ancestor's sibling.
            m_recMain.GoNext();

            while (!m_recMain.Eof)
            {
                if (HostObject.CastInt(m_recMain.Get("Tiefe")) <= nTiefe)
                    break;

                switch (HostObject.EvalInt("$[recMAIN.PosTyp]"))
                {
                    case 1:
                        bsChildType = ChildType.summnodes;
                        break;
                    case 2:
                        bsChildType = ChildType.positions;
                        break;
                }

                if (HandleRecMain(true, szPosNr2))
                    bFirstChildExists = true;
            }

            if (!bSilent)
            {
                // A full print happens when a child has data, or when pAlle is set and a sum or
                // position child exists. If the last such child was a position and pSummen is set,
                // only a flat line is printed. Otherwise the empty variant is printed unless
                // HideEmpty is set without pAlle.
                if ((bFirstChildExists) || (m_AllePositionen && !(bsChildType == ChildType.empty)))
                {
                    if (bsChildType != ChildType.positions || !m_NurSummen)
                    {
                        // Searching back to this node's row lets PrintSumme_NotEmpty walk the
                        // children again for output. That walk ends at the same row as the silent
                        // pass.
                        m_recMain.Find(nLfdNr.ToString().PadLeft(8));
                        PrintSumme_NotEmpty(nTiefe, szPosNr, szPosNr2, nHeader, nFooter, bFett, bFormFeed, bLineFeed, bLineFeed2);
                    }
                    else
                        PrintSumme_Flat(nTiefe, szPosNr, nHeader, nFooter, bFett, bFormFeed, bLineFeed, bLineFeed2);
                }
                else if (!bHideEmpty || m_AllePositionen)
                    PrintSumme_Empty(nTiefe, szPosNr, nHeader, nFooter, bFett, bFormFeed, bLineFeed, bLineFeed2);
            }

            HostObject.VariablesPop();

            // SumUp 0 adds the totals to the parent and 1 subtracts them. For example, a child
            // total of 100 with SumUp 1 gives the parent -100. Any other value does not propagate.
            switch (nSumUp)
            {
                case 0:
                    AddSummen(szSummeAlt.GetDouble(), szSummeBil.GetDouble(), szSummeNeu.GetDouble());
                    break;
                case 1:
                    AddSummen(0 - szSummeAlt.GetDouble(), 0 - szSummeBil.GetDouble(), 0 - szSummeNeu.GetDouble());
                    break;
            }

            return bFirstChildExists || !bHideEmpty;
        }

        /// <summary>
        /// FormFeed takes precedence over LineFeed. Header and footer types below 3 choose the
        /// resources Header0 to Header2 and Footer0 to Footer2, and higher types print nothing.
        /// </summary>
        private void PrintSumme_NotEmpty(int nTiefe, string bsPosNr, string bsPosNr2, int HeaderType, int FooterType, bool Fett, bool FormFeed, bool LineFeed, bool LineFeed2)
        {
            if (FormFeed)
                HostObject.FormFeed();
            else if (LineFeed)
                HostObject.LineFeed(1);

            if (HeaderType < 3)
            {
                SetupDetailFont(Fett);
                HostObject.CheckPageSpace(3);
                HostObject.ProcessResource("Header" + HeaderType.ToString());
            }

            // Fresh Summe variables catch the additions made during the printing walk, and the pop
            // discards them. This way the sums from the silent pass are not counted twice.
            HostObject.VariablesPush();
            HostObject.DefineVariable2("SummeAlt", "N,14,2");
            HostObject.DefineVariable2("SummeBil", "N,14,2");
            HostObject.DefineVariable2("SummeNeu", "N,14,2");
            m_recMain.GoNext();

            while (!m_recMain.Eof)
            {
                if (HostObject.CastInt(m_recMain.Get("Tiefe")) <= nTiefe)
                    break;
                HandleRecMain(false, bsPosNr2);
            }

            HostObject.VariablesPop();

            if (LineFeed2)
                HostObject.LineFeed(1);

            if (FooterType < 3)
            {
                SetupDetailFont(Fett);
                HostObject.CheckPageSpace(1);
                HostObject.ProcessResource("Footer" + FooterType.ToString());
            }
        }

        private void PrintSumme_Empty(int nTiefe, string bsPosNr, int HeaderType, int FooterType, bool Fett, bool FormFeed, bool LineFeed, bool LineFeed2)
        {
            // One HeaderOrFooterEmpty line is printed when the header type is 2 or the footer type
            // is below 3. Any of the three feed flags becomes a single line feed.
            if (HeaderType == 2 || FooterType < 3)
            {
                if (FormFeed | LineFeed | LineFeed2)
                    HostObject.LineFeed(1);

                SetupDetailFont(Fett);
                HostObject.CheckPageSpace(1);
                HostObject.ProcessResource("HeaderOrFooterEmpty");
            }
        }

        private void PrintSumme_Flat(int nTiefe, string bsPosNr, int HeaderType, int FooterType, bool Fett, bool FormFeed, bool LineFeed, bool LineFeed2)
        {
            // Same rule as PrintSumme_Empty, but it prints HeaderOrFooterFlat.
            if (HeaderType == 2 || FooterType < 3)
            {
                if (FormFeed | LineFeed | LineFeed2)
                    HostObject.LineFeed(1);

                SetupDetailFont(Fett);
                HostObject.CheckPageSpace(1);
                HostObject.ProcessResource("HeaderOrFooterFlat");
            }
        }

        private bool HandlePosition(bool bSilent, string bsParentPosNr)
        {
            HostObject.VariablesPush();
            // The position's balances come from the Bilanz row with its own LfdNr. It counts as
            // having data when any of the three balances is nonzero.
            m_recBila.Find(HostObject.CastInt(m_recMain.Get("LfdNr")).ToString().PadLeft(8));
            var szDataExists = HostObject.EvalBool("$[recBILA.SaldoAlt] <> 0") || HostObject.EvalBool("$[recBILA.SaldoBil] <> 0") || HostObject.EvalBool("$[recBILA.SaldoNeu] <> 0");

            if (!bSilent)
            {
                if (szDataExists || m_AllePositionen)
                {
                    if (!m_NurSummen)
                    {
                        CalcPosNr(bsParentPosNr);
                        SetupDetailFont();
                        HostObject.CheckPageSpace(1);
                        HostObject.ProcessResource("Account");
                    }
                }
            }

            // Sums are added even when the row is silent or not printed, so hidden positions still
            // count toward the parent totals.
            AddSummen(HostObject.EvalDouble("$[recBILA.SaldoAlt]"), HostObject.EvalDouble("$[recBILA.SaldoBil]"), HostObject.EvalDouble("$[recBILA.SaldoNeu]"));
            HostObject.VariablesPop();
            m_recMain.GoNext();
            return szDataExists;
        }

        /// <summary>
        /// Text rows print Remark unless silent and always return false. They never make a parent
        /// count as having data.
        /// </summary>
        private bool HandleText(bool bSilent, string bsParentPosNr)
        {
            HostObject.VariablesPush();

            if (!bSilent)
            {
                CalcPosNr(bsParentPosNr);
                SetupDetailFont();
                HostObject.CheckPageSpace(1);
                HostObject.ProcessResource("Remark");
            }

            HostObject.VariablesPop();
            m_recMain.GoNext();
            return false;
        }

        private void Tabulieren()
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mFillStart", "d,8,2");

            for (var nZeile = HostObject.EvalInt("$[Zeile]"); nZeile < m_ZeileMax; nZeile += 2)
            {
                HostObject.Set("mFillStart", " $[RandY] + ($[cyZeile] * " + nZeile.ToString() + ")", true);
                HostObject.WriteLine(HostObject.EvalString("RGBFILL $[RandX];$[mFillStart];$[SizeX];$[cyZeile];15263976"));
            }

            HostObject.VariablesPop();
        }

        private string CalcFilterText()
        {
            var szFilterText = m_LfdNr != 0 ? "Teilauswertung" : "Auswertung";
            szFilterText = szFilterText + " Nr. " + m_LstNr;
            var szZr1 = HostObject.EvalString("$[recAnfang.OptDataC<6]");
            var szZr2 = HostObject.EvalString("$[recEnde.OptDataC<6]");
            // The output is characters 4 and 5, a slash, then characters 0 to 3 of the first six
            // characters of OptDataC. For example, "ABCDEF" becomes "EF/ABCD". Substring needs at
            // least six characters.
            szFilterText = szFilterText + " Zeitraum " + szZr1.Substring(4, 2) + "/" + szZr1.Substring(0, 4);

            // The end period is added only when it differs from the start period.
            if (szZr1 != szZr2)
                szFilterText = szFilterText + " bis " + szZr2.Substring(4, 2) + "/" + szZr2.Substring(0, 4);

            return szFilterText;
        }

        private string CalcPosNr(string bsParentPosNr)
        {
            var szPosNr = m_recMain.Get("PosNr").ToString();

            // A position without its own PosNr falls back to KtoVon. For other rows, a single
            // lowercase letter is appended directly to the parent number and anything else is
            // joined with a dot. For example, parent "2" with "a" gives "2a", and with "3" gives
            // "2.3".
            if (m_recMain.Get("PosTyp").ToString() == "2")
            {
                if (string.IsNullOrEmpty(szPosNr))
                    szPosNr = m_recMain.Get("KtoVon").ToString();
            }
            else if (!string.IsNullOrEmpty(szPosNr) && !string.IsNullOrEmpty(bsParentPosNr))
            {
                if (szPosNr.Length == 1 && szPosNr[0] >= 97 && szPosNr[0] <= 122)
                    szPosNr = bsParentPosNr + szPosNr;
                else
                    szPosNr = bsParentPosNr + "." + szPosNr;
            }

            HostObject.DefineVariable2("mPosNr", "c,30,0");
            HostObject.Set("mPosNr", szPosNr, false);
            return szPosNr;
        }

        private void SetupDetailFont(bool bFett)
        {
            if (bFett)
                HostObject.Set("mFontDetail", "$[mFontBold]", true);
            else
                HostObject.Set("mFontDetail", "$[mFontDefault]", true);
        }

        private void SetupDetailFont()
        {
            SetupDetailFont(HostObject.EvalBool("$[recMAIN.Fett]"));
        }

        private void AddValueTo(string bsVarName, double dValue)
        {
            // Amounts that round to zero at two decimals are skipped, as are variable names not
            // defined at this point. The sum is stored as a two-decimal string.
            if (System.Math.Round(dValue, 2) != 0 && HostObject.IsVar(bsVarName))
            {
                var Summe = HostObject.GetVariable(bsVarName);
                Summe.Set((Summe.GetDouble() + dValue).ToString("F2"));
            }
        }

        private void AddSummen(double dAlt, double dBil, double dNeu)
        {
            AddValueTo("SummeAlt", dAlt);
            AddValueTo("SummeBil", dBil);
            AddValueTo("SummeNeu", dNeu);
        }
    }
}
