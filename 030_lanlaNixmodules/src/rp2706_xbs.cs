/*
 * Prints a list of maintenance plants with their objects, customers, locations and technicians. It
 * builds one SQL query whose WHERE and ORDER BY clauses come from optional host parameters. For
 * each result row it seeks the plant and object records and prints a Detail resource. The
 * page-start event resets the shading toggle, and the page-close event adds a filler resource on
 * the last page.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rp2706_xbs : IReportModule, IReportModuleEvents
		{
        public IReportHost HostObject { get; set; }
        private string m_HeaderResourceName = "KopfDetail";
        private string m_ReportTitle = "Anlagenliste";
        private bool m_IsLastPage = false;
        private int m_ZeileMax;
        /// <summary>
        /// Toggled on each detail row and set true at page start, so shading begins on the first
        /// row of a page and then falls on every other row.
        /// </summary>
        private bool m_bDoTabulieren = false;
        private IReportRecord recAnlage;
        private IReportRecord recObjekt;
        private IReportRecord recKunde;
        private IReportRecord recStandort;
        private IReportRecord recMonteur;

        public rp2706_xbs ()
            {
            }
        public bool Execute ()
            {

			if(!HostObject.IsVar("mRepTitle"))
			{
				HostObject.DefineVariable2("mRepTitle","c,250,0");
			}
			if(HostObject.IsEmpty("mRepTitle"))
			{
				HostObject.Set("mRepTitle",m_ReportTitle,false);
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine("SELECT WA.RecId AS WA_RecId, WO.RecId AS WO_RecId FROM dbo.ut_WartungsAnlagen WA");
			sb.AppendLine("INNER JOIN ut_WartungsObjekte WO ON WO.Ident = WA.ObjektId");
			sb.AppendLine("WHERE WO.Nr <> ''");

			// sFilterText is a readable summary for mFilterText. Only the SQL text gets values
			// through FormatSqlString. For example, pKdNr 100 with pMark set adds " KdNr = 100
			// markierte".
			string sFilterText = "";

			if(HostObject.IsVar ("pFilter"))
			{
			sFilterText = HostObject.EvalString ("$[pFilter]");
			}

			if(HostObject.IsVar ("pKdNr"))
			{
				string sKdNr = HostObject.EvalString ("$[pKdNr]");
				if(!string.IsNullOrEmpty(sKdNr))
				{
					sFilterText += " KdNr = "+sKdNr;
					sb.AppendFormat("AND KdNr = {0}\r\n",HostObject.FormatSqlString (sKdNr, false));
				}
			}

			if (HostObject.IsVar("pMark") && HostObject.EvalBool("$[pMark]"))
			{
				sFilterText += " markierte";
				sb.AppendLine ("AND KzMark = 1");
			}

			// Each set flag adds a leading sort column ahead of the fixed WO.Nr,WA.Nr. SortKnd
			// plus SortFall gives ORDER BY KdNr,Naechste,WO.Nr,WA.Nr.
			string szSorting = "";
			if (HostObject.IsVar("SortKnd") && HostObject.EvalBool("$[SortKnd]"))
			{
				szSorting += "KdNr,";
			}
			if (HostObject.IsVar("SortMont") && HostObject.EvalBool("$[SortMont]"))
			{
				szSorting += "Monteur,";
			}
			if (HostObject.IsVar("SortFall") && HostObject.EvalBool("$[SortFall]"))
			{
				szSorting += "Naechste,";
			}
			if (HostObject.IsVar("SortRech") && HostObject.EvalBool("$[SortRech]"))
			{
				szSorting += "RechDatum,";
			}

			sb.AppendLine (@"ORDER BY "+szSorting+@"WO.Nr,WA.Nr");

			var recMain = HostObject.DefineSqlRecord ("recSQLMain", sb.ToString ());

			// When the query fails, the full SQL text is shown to the user and Execute returns
			// false before any output.
			if (recMain == null) 
				{
				HostObject.Confirm("Die SQL-Abfrage ist fehlgeschlagen\r\n\r\n"+sb);
				return false;
				}
			HostObject.DefineVariable2("mFilterText","c,250,0");
			HostObject.Set("mFilterText",sFilterText,false);
			HostObject.LoadAdditionalResources("/r");
			HostObject.PaperDefinition("PaperDefinition");
			m_ZeileMax = HostObject.EvalInt("$[ZlMax]");

			recAnlage = HostObject.DefineRecord("recAnlage", "Wartungsanlagen", 0,0, "");
			recObjekt = HostObject.DefineRecord("recObjekt", "Wartungsobjekte", 0,0, "");
			recKunde = HostObject.DefineRecord("recKunde", "Adressstamm", 0,0, "");
			recStandort = HostObject.DefineRecord("recStandort", "Adressstamm", 0,0, "");
			recMonteur = HostObject.DefineRecord("recMonteur", "Adressstamm", 6,2, @" 4");

			HostObject.DokumentStart();
			HostObject.SeitenKopf();

			while (!recMain.Eof)
				{
				// The two columns hold the WA and WO record ids in SELECT order. They position
				// recAnlage and recObjekt before the detail uses them.
				recAnlage.Seek(HostObject.CastInt(recMain.GetI(1)));
				recObjekt.Seek(HostObject.CastInt(recMain.GetI(2)));
				SUB_loopMAIN();
				recMain.GoNext();
				}

			// Set before SeitenFuss so any OnBeforePageClose call from then on treats the page as
			// the last one.
			m_IsLastPage = true;
			HostObject.SeitenFuss();

			HostObject.DokumentEnde();

			return true;
            }
		public void OnAfterPageStart()
		{
		HostObject.ProcessResource(m_HeaderResourceName);
		m_bDoTabulieren = true;
		HostObject.EvalInt("$[Seite]");
		}
		public void OnBeforePageClose()
		{
		// Sterne is printed only on the last page and only while Zeile is still below the ZlMax
		// value cached in Execute.
		if(m_IsLastPage && m_ZeileMax > HostObject.EvalInt("$[Zeile]"))
		{
			HostObject.ProcessResource("Sterne");
		}
		}
		public void OnAfterExecute(string szOutFileName)
		{
		}

        void SUB_loopMAIN ()
		{
		HostObject.VariablesPush();
		HostObject.CheckPageSpace(2);

		// Lookup keys are padded to the fixed key widths: 15 for customer and location, 4 for
		// technician.
		recKunde.Find(((object) recObjekt.Get("KdNr")).ToString().PadRight (15));
		recStandort.Find(((object) recObjekt.Get("Standort")).ToString().PadRight (15));
		recMonteur.Find(((object) recAnlage.Get("Monteur")).ToString().PadRight(4));

		if (m_bDoTabulieren)
			{
			Tabulieren();
			}
		m_bDoTabulieren = !m_bDoTabulieren;

		HostObject.ProcessResource("Detail");
		HostObject.VariablesPop();
		}

		private void Tabulieren()
		{
		HostObject.VariablesPush();
		HostObject.DefineVariable2("mFillStart","d,8,2");
		// The band starts at the current row and spans two rows. With RandY 0.80, cyZeile 0.36 and
		// Zeile 10, it starts at 4.40 with height 0.72.
		HostObject.Set("mFillStart","$[RandY] + ($[cyZeile] * $[Zeile])",true);
		HostObject.DefineVariable2("mFillHeight","d,8,2");
		HostObject.Set("mFillHeight","$[cyZeile] * 2",true);

		HostObject.WriteLine( HostObject.EvalString ("RGBFILL $[RandX];$[mFillStart];$[SizeX];$[mFillHeight];15263976"));
		HostObject.VariablesPop();
		}

}
}
