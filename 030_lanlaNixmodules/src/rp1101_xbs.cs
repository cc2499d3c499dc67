/*
 * Lists the rows of dbo.ut_KladdenZeile chosen by a SQL filter built from mCode and the optional
 * Jahr, Monat and Tag values, then ends with a section of totals per account. For each selected
 * RecId, Execute seeks recBK and calls SUB_loopMAIN. A row whose Joined flag is false starts a new
 * transaction block with a header, and every row with a nonzero Betrag gets Soll/Haben detail
 * lines for its GK side and its account side. BilSoll and BilHaben add up the current transaction,
 * and SUB_subBilanzOut prints them before the next block starts. m_Summen collects Soll and Haben
 * per mKonto over the whole run. After a form feed, SUB_SummenAusgeben prints those totals in two
 * sections by looking them up in Kontenplan.
 */
using System.Collections.Generic;
using System.Text;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp1101_xbs : IReportModule, IReportModuleEvents
    {
        public IReportHost HostObject { get; set; }

        /// <summary>
        /// Holds the running Soll and Haben totals for one mKonto value. Instances live in
        /// m_Summen.
        /// </summary>
        private class Summen
        {
            public decimal Soll { get; set; }
            public decimal Haben { get; set; }
        }
        private bool m_IsLastPage = false;
        /// <summary>
        /// Holds the ZlMax value read after the paper definition. It is compared with Zeile to
        /// decide whether room is left for the Sterne and BilanzSumme blocks.
        /// </summary>
        private int m_ZeileMax = 0;
        /// <summary>
        /// OnAfterPageStart prints this resource. It is switched to KopfKontoSumme before the form
        /// feed so that the totals pages get their own header.
        /// </summary>
        private string m_HeaderResourceName = "KopfDetail";
        /// <summary>
        /// Keyed by the text of mKonto. SUB_subDetailOut adds an entry only for a nonempty mKonto.
        /// </summary>
        private Dictionary<string, Summen> m_Summen = new Dictionary<string, Summen>();

        public bool Execute()
        {
            if (!HostObject.IsVar("mCode"))
                HostObject.DefineVariable2("mCode", "u,20,0");

            if (HostObject.IsEmpty("mCode"))
                HostObject.Set("mCode", "BELEGSTAPEL ", true);

            if (!HostObject.IsVar("mRepTitle"))
                HostObject.DefineVariable2("mRepTitle", "c,250,0");

            if (HostObject.IsEmpty("mRepTitle"))
                HostObject.Set("mRepTitle", "Erfassungsstapel", false);

            // The first condition is always present, and each optional filter is appended with
            // AND.
            var sb = new StringBuilder();
            sb.Append("WHERE ((VkzExport = 1) OR (TransNo = ''))");

            var szFilterText = "";

            // szFilterText collects the filter values shown in the report, joined by "|". For
            // example, code A with Jahr and Monat set gives "A|<Jahr>|<Monat>".
            if (!HostObject.IsEmpty("mCode"))
            {
                // The code value goes through FormatSqlString. The date parts go through EvalInt,
                // so they are inserted as integers.
                sb.Append(" AND (Code = " + HostObject.FormatSqlString("$[mCode]", true) + ")");
                szFilterText = HostObject.EvalString("$[mCode]");
            }

            // The filters nest: Monat counts only when Jahr is set, and Tag counts only when Monat
            // is set.
            if (HostObject.IsVar("Jahr") && (!HostObject.IsEmpty("Jahr")))
            {
                sb.Append(" AND (YEAR(BuchDatum) = " + HostObject.EvalInt("$[Jahr]").ToString() + ")");
                szFilterText = szFilterText + "|" + HostObject.EvalString("$[Jahr]");

                if (HostObject.IsVar("Monat") && (!HostObject.IsEmpty("Monat")))
                {
                    sb.Append(" AND (MONTH(BuchDatum) = " + HostObject.EvalInt("$[Monat]").ToString() + ")");
                    szFilterText = szFilterText + "|" + HostObject.EvalString("$[Monat]");


                    if (HostObject.IsVar("Tag") && (!HostObject.IsEmpty("Tag")))
                    {
                        sb.Append(" AND (DAY(BuchDatum) = " + HostObject.EvalInt("$[Tag]").ToString() + ")");
                        szFilterText = szFilterText + "|" + HostObject.EvalString("$[Tag]");
                    }
                }
            }

            // The query returns only RecId, sorted by Code and then LfdNr, so rows within one code
            // come out in LfdNr order.
            var qry = "SELECT RecId FROM dbo.ut_KladdenZeile " + sb.ToString() + " " + "ORDER BY Code, LfdNr";
            var recSQLMain = HostObject.DefineSqlRecord("recSQLMain", qry);
            // When the query fails, the query text is shown in Confirm and Execute returns false
            // before any document is started.
            if (recSQLMain == null)
            {
                HostObject.Confirm("Die SQL-Abfrage ist fehlgeschlagen\r\n\r\n" + qry);
                return false;
            }

            HostObject.DefineVariable2("mFilterText", "c,250,0");
            HostObject.Set("mFilterText", szFilterText, false);
            HostObject.LoadAdditionalResources("/r");
            HostObject.PaperDefinition("PaperDefinition");
            m_ZeileMax = HostObject.EvalInt("$[ZlMax]");
            HostObject.DefineRecord("recBK", "KLADDENZEILE", 0, 0, "");
            // BilExists stays false until the first transaction header. Because of that, the first
            // SUB_subBilanzOut call prints nothing.
            HostObject.DefineVariable2("BilExists", "L,1,0");
            HostObject.DefineVariable2("BilSoll", "N,12,2");
            HostObject.DefineVariable2("BilHaben", "N,12,2");
            HostObject.DokumentStart();
            HostObject.SeitenKopf();

            while (!recSQLMain.Eof)
            {
                // Positions recBK on the row named by the current result's RecId, so SUB_loopMAIN
                // reads that row's fields.
                HostObject.SeekRecord("recBK", HostObject.CastInt(recSQLMain.GetI(1)));
                SUB_loopMAIN();
                recSQLMain.GoNext();
            }

            // Prints the balance of the last transaction. Otherwise this happens only when the
            // next non-joined row arrives.
            SUB_subBilanzOut();

            // Sterne is printed only while lines remain on the page.
            if (m_ZeileMax > HostObject.EvalInt("$[Zeile]"))
                HostObject.ProcessResource("Sterne");

            // This must be set before FormFeed, because the new page's header is taken from
            // m_HeaderResourceName.
            m_HeaderResourceName = "KopfKontoSumme";

            HostObject.FormFeed();
            SUB_SummenAusgeben();

            // After SUB_SummenAusgeben, BilSoll and BilHaben hold the grand totals of the listed
            // accounts. BilanzSumme needs room beyond the current line.
            if (m_ZeileMax > HostObject.EvalInt("$[Zeile] + 1"))
                HostObject.ProcessResource("BilanzSumme");

            if (m_ZeileMax > HostObject.EvalInt("$[Zeile]"))
                HostObject.ProcessResource("Sterne");

            m_IsLastPage = true;
            HostObject.SeitenFuss();
            HostObject.DokumentEnde();
            return true;
        }

        public void OnAfterPageStart()
        {
            HostObject.ProcessResource(m_HeaderResourceName);
            HostObject.EvalInt("$[Seite]");
        }

        public void OnBeforePageClose()
        {
        }

        public void OnAfterExecute(string szOutFileName)
        {
        }

        private bool SUB_loopMAIN()
        {
            HostObject.VariablesPush();

            // A non-joined row closes the previous transaction, resets the balance and draws the
            // new header. CheckPageSpace runs before SUB_subFillLine because the fill position is
            // computed from the current Zeile.
            if (!HostObject.EvalBool("$[recBK.Joined]"))
            {
                SUB_subBilanzOut();
                HostObject.Set("BilSoll", "0", true);
                HostObject.Set("BilHaben", "0", true);
                HostObject.Set("BilExists", "1", true);
                HostObject.CheckPageSpace(4);
                SUB_subFillLine();
                HostObject.ProcessResource("KopfTransaction");
            }

            // A zero Betrag still gets its header when it starts a transaction, but it produces no
            // detail lines.
            if (HostObject.EvalBool("($[recBK.Betrag]) = (0)"))
                return HostObject.VariablesPop();

            HostObject.DefineVariable2("mTyp", "C,1,0");
            HostObject.DefineVariable2("mKonto", "C,8,0");
            HostObject.DefineVariable2("mSoll", "N,12,2");
            HostObject.DefineVariable2("mHaben", "N,12,2");
            HostObject.DefineVariable2("cSoll", "C,12,0");
            HostObject.DefineVariable2("cHaben", "C,12,0");
            HostObject.DefineVariable2("mCurrBetra", "N,12,2");

            // The GK side is printed first and the account side second, which sets the order of
            // detail lines within a transaction.
            if (!HostObject.IsEmpty("recBK.GK_Typ"))
                SUB_subGKonto();

            if (!HostObject.IsEmpty("recBK.Typ"))
                SUB_subKonto();

            return HostObject.VariablesPop();
        }

        private void SUB_subGKonto()
        {
            // A single line is printed when there is no GK tax account, MWSt is zero or GK_Typ is
            // "P". Otherwise a net line is printed plus a tax line of type "U" on GK_KtoUSt. The
            // sign of Betrag picks Soll or Haben for every line. Example: Betrag 119, Netto 100,
            // MWSt 19 gives Haben 100 and Haben 19.
            if (HostObject.IsEmpty("recBK.GK_KtoUSt") || (HostObject.EvalBool("($[recBK.MWSt]) = (0)")) || HostObject.EvalString("$[recBK.GK_Typ]") == "P")
            {
                HostObject.Set("mTyp", "$[recBK.GK_Typ]", true);
                HostObject.Set("mKonto", "$[recBK.GK_Kto]", true);
                HostObject.Set("mCurrBetra", "$[recBK.Betrag]", true);

                if (HostObject.EvalBool("($[recBK.Betrag]) < (0)"))
                    SUB_subGKontoSoll();
                else
                    SUB_subGKontoHabe();

                SUB_subDetailOut();
            }
            else
            {
                HostObject.Set("mTyp", "$[recBK.GK_Typ]", true);
                HostObject.Set("mKonto", "$[recBK.GK_Kto]", true);
                HostObject.Set("mCurrBetra", "$[recBK.Netto]", true);

                if (HostObject.EvalBool("($[recBK.Betrag]) < (0)"))
                    SUB_subGKontoSoll();
                else
                    SUB_subGKontoHabe();

                SUB_subDetailOut();
                HostObject.Set("mTyp", "U", true);
                HostObject.Set("mKonto", "$[recBK.GK_KtoUSt]", true);
                HostObject.Set("mCurrBetra", "$[recBK.MWSt]", true);

                if (HostObject.EvalBool("($[recBK.Betrag]) < (0)"))
                    SUB_subGKontoSoll();
                else
                    SUB_subGKontoHabe();

                SUB_subDetailOut();
            }
        }

        /// <summary>
        /// The account side mirrors the GK side. It negates the amount and swaps the side. Example:
        /// Betrag 119 gives mCurrBetra -119, and SUB_subKontoSoll then sets mSoll = 0 - (-119) =
        /// 119, matching the GK side's Haben 119. Betrag -50 gives mCurrBetra 50 and Haben 50,
        /// while the GK side gets Soll 50.
        /// </summary>
        private void SUB_subKonto()
        {
            if (HostObject.IsEmpty("recBK.KtoUSt") || (HostObject.EvalBool("($[recBK.MWSt]) = (0)")) || HostObject.EvalString("$[recBK.Typ]") == "P")
            {
                HostObject.Set("mTyp", "$[recBK.Typ]", true);
                HostObject.Set("mKonto", "$[recBK.Kto]", true);
                HostObject.Set("mCurrBetra", "0.00 - $[recBK.Betrag]", true);

                if (HostObject.EvalBool("($[recBK.Betrag]) < (0)"))
                    SUB_subKontoHabe();
                else
                    SUB_subKontoSoll();

                SUB_subDetailOut();
            }
            else
            {
                HostObject.Set("mTyp", "$[recBK.Typ]", true);
                HostObject.Set("mKonto", "$[recBK.Kto]", true);
                HostObject.Set("mCurrBetra", "0.00 - $[recBK.Netto]", true);

                if (HostObject.EvalBool("($[recBK.Betrag]) < (0)"))
                    SUB_subKontoHabe();
                else
                    SUB_subKontoSoll();

                SUB_subDetailOut();
                HostObject.Set("mTyp", "U", true);
                HostObject.Set("mKonto", "$[recBK.KtoUSt]", true);
                HostObject.Set("mCurrBetra", "0.00 - $[recBK.MWSt]", true);

                if (HostObject.EvalBool("($[recBK.Betrag]) < (0)"))
                    SUB_subKontoHabe();
                else
                    SUB_subKontoSoll();

                SUB_subDetailOut();
            }
        }

        /// <summary>
        /// Page space is checked before the fill so that the fill and the Detail line land on the
        /// same line.
        /// </summary>
        private void SUB_subDetailOut()
        {
            HostObject.CheckPageSpace(1);

            if (HostObject.IsEmpty("mKonto"))
                SUB_subFillRed();

            HostObject.ProcessResource("Detail");

            // A line with an empty mKonto gets the alternate fill. It is left out of both the
            // transaction balance and m_Summen.
            if (!HostObject.IsEmpty("mKonto"))
            {
                HostObject.Set("BilSoll", "$[BilSoll] + $[mSoll]", true);
                HostObject.Set("BilHaben", "$[BilHaben] + $[mHaben]", true);
            }

            var varname = HostObject.GetVariable("mKonto").Get();
            if (!string.IsNullOrEmpty(varname))
            {
                if (!m_Summen.ContainsKey(varname))
                    m_Summen.Add(varname, new Summen());

                // The values are read as double and cast to decimal before they are added.
                m_Summen[varname].Soll += (decimal)HostObject.GetVariable("mSoll").GetDouble();
                m_Summen[varname].Haben += (decimal)HostObject.GetVariable("mHaben").GetDouble();
            }
        }

        /// <summary>
        /// Puts the negated current amount into mSoll and zero into mHaben. The text fields show
        /// only the used side. SUB_subKontoSoll does the same.
        /// </summary>
        private void SUB_subGKontoSoll()
        {
            HostObject.Set("mSoll", "0,00 - $[mCurrBetra]", true);
            HostObject.Set("mHaben", "0,00", true);
            HostObject.Set("cSoll", "$[mSoll]", true);
            HostObject.Set("cHaben", "", true);
        }

        /// <summary>
        /// Puts the current amount into mHaben and zero into mSoll. Only cHaben carries text.
        /// SUB_subKontoHabe does the same.
        /// </summary>
        private void SUB_subGKontoHabe()
        {
            HostObject.Set("mSoll", "0,00 ", true);
            HostObject.Set("mHaben", "$[mCurrBetra]", true);
            HostObject.Set("cSoll", "", true);
            HostObject.Set("cHaben", "$[mHaben]", true);
        }

        private void SUB_subKontoSoll()
        {
            HostObject.Set("mSoll", "0,00 - $[mCurrBetra]", true);
            HostObject.Set("mHaben", "0,00", true);
            HostObject.Set("cSoll", "$[mSoll]", true);
            HostObject.Set("cHaben", "", true);
        }

        private void SUB_subKontoHabe()
        {
            HostObject.Set("mSoll", "0,00 ", true);
            HostObject.Set("mHaben", "$[mCurrBetra]", true);
            HostObject.Set("cSoll", "", true);
            HostObject.Set("cHaben", "$[mHaben]", true);
        }

        /// <summary>
        /// Prints only after a header has set BilExists. Unequal totals are drawn over the
        /// alternate fill color.
        /// </summary>
        private void SUB_subBilanzOut()
        {
            if (HostObject.EvalBool("$[BilExists]"))
            {
                HostObject.CheckPageSpace(1);

                if (HostObject.EvalBool("($[BilSoll]) <> ($[BilHaben])"))
                    SUB_subFillRed();

                HostObject.ProcessResource("Bilanz");
            }
        }

        private bool SUB_subFillRed()
        {
            return FillLine(15263999);
        }

        private bool SUB_subFillLine()
        {
            return FillLine(15263976);
        }

        /// <summary>
        /// The fill covers one line at y = RandY + cyZeile * Zeile. For example, RandY 10, cyZeile
        /// 4 and Zeile 5 give 30. The variable scope is pushed and popped around it, so mFillStart
        /// does not outlive the call.
        /// </summary>
        private bool FillLine(int nColor)
        {
            HostObject.VariablesPush();
            HostObject.DefineVariable2("mFillStart", "d,8,2");
            HostObject.Set("mFillStart", " $[RandY] + ($[cyZeile] * $[Zeile])", true);
            // The RGBFILL command takes x, y, width, height and then the color number.
            HostObject.WriteLine(HostObject.EvalString("RGBFILL $[RandX];$[mFillStart];$[SizeX];$[cyZeile];" + nColor.ToString()));
            return HostObject.VariablesPop();
        }

        /// <summary>
        /// Clears BilSoll and BilHaben so the final BilanzSumme covers only the accounts printed
        /// here.
        /// </summary>
        private void SUB_SummenAusgeben()
        {
            HostObject.Set("BilSoll", "0", true);
            HostObject.Set("BilHaben", "0", true);

            HostObject.VariablesPush();
            var konto = HostObject.DefineRecord("recKonto", "Kontenplan", 0, 0, "");
            var soll = HostObject.DefineVariable2("mSoll", "N,12,2");
            var haben = HostObject.DefineVariable2("mHaben", "N,12,2");

            HostObject.CheckPageSpace(4);
            HostObject.ProcessResource("KopfPersonenKonten");
            // The first pass prints keys found in Kontenplan under prefix "P". The second pass
            // does the same with "S". Each key is right-padded to 8 characters, so "123" becomes
            // "P123     ". A key matching neither prefix is not printed or summed, and a key
            // matching both appears twice.
            foreach (var query in m_Summen)
            {
                // The same soll and haben variable objects are refilled for each entry before
                // KontoSumme reads them.
                soll.Set(query.Value.Soll.ToString());
                haben.Set(query.Value.Haben.ToString());
                konto.Find("P" + query.Key.PadRight(8));

                if (!konto.Eof)
                {
                    HostObject.CheckPageSpace(1);
                    HostObject.ProcessResource("KontoSumme");
                    HostObject.Set("BilSoll", "$[BilSoll] + $[mSoll]", true);
                    HostObject.Set("BilHaben", "$[BilHaben] + $[mHaben]", true);
                }
            }

            HostObject.CheckPageSpace(4);
            HostObject.ProcessResource("KopfSachKonten");
            foreach (var query in m_Summen)
            {
                soll.Set(query.Value.Soll.ToString());
                haben.Set(query.Value.Haben.ToString());
                konto.Find("S" + query.Key.PadRight(8));

                if (!konto.Eof)
                {
                    HostObject.CheckPageSpace(1);
                    HostObject.ProcessResource("KontoSumme");
                    HostObject.Set("BilSoll", "$[BilSoll] + $[mSoll]", true);
                    HostObject.Set("BilHaben", "$[BilHaben] + $[mHaben]", true);
                }
            }

            HostObject.VariablesPop();
        }
    }
}
