/*
 * Builds a report that compares the prices of up to four tenderers for each position of one
 * document. Execute defines the document, tender and four tenderer records from FltKey and prints
 * the page head. It then finds the first root position with SatzArt "1" and walks the position
 * tree under it. LVBereich recurses through area titles and hands positions to LVPosition, which
 * looks up each tenderer's price row, prints a row block and adds the amounts into the
 * report-level totals that the Summen resource prints at the end. OnAfterPageStart resets the
 * shading toggle that Tabulieren uses to shade alternate printed positions.
 */
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
	public class rp0457_xbs : IReportModule, IReportModuleEvents
	{
		/// <summary>
		/// Set by the host before Execute; every variable, record and output call in this class
		/// goes through it.
		/// </summary>
		public IReportHost HostObject { get; set; }

		private bool m_IsLastPage = false;
		IReportRecord m_recVorlauf = null;
		IReportRecord m_recVorlaufEx = null;
		IReportRecord m_recTender = null;
		/// <summary>
		/// Flipped once for each printed position and reset to false at page start, so the first
		/// position printed after a page start is shaded, the next is not, and so on.
		/// </summary>
		bool m_DoTabulieren = false;
		/// <summary>
		/// When true, a position is printed even if none of the four tenderers has a price row for
		/// it. It stays false unless the caller defined mAllePos.
		/// </summary>
		bool m_bAllePositionen = false;

		public rp0457_xbs()
		{
		}

		public bool Execute()
		{
			// Defines mRepTitle only if the caller has not already done so, and fills in the
			// default title only while it is still empty.
			if( !HostObject.IsVar( "mRepTitle" ) ){ HostObject.DefineVariable2( "mRepTitle", "c,250,0" ); }
			if( HostObject.IsEmpty( "mRepTitle" ) ){ HostObject.Set( "mRepTitle", "Bietervergleich", false ); }
			if( !HostObject.IsVar("FltKey") ){ HostObject.DefineVariable2( "FltKey", "u,18,0"); }

			// HEADER-parameter uebergeben
			m_recVorlauf = HostObject.DefineRecord( "recVorlauf", "BELEGVERZEICHNIS", 0, 18, HostObject.EvalString("$[FltKey<18]")); // Zugriff auf Parameter (aufrufender Prozeß)
			m_recVorlaufEx = HostObject.DefineRecord( "recVorlaufEx", "BELEGKOPF_ERWEITERUNG", 0, 18, HostObject.EvalString("$[FltKey<18]")); // Zugriff auf Parameter (aufrufender Prozeß)
			m_recTender = HostObject.DefineRecord( "recTender", "Tender", 1, 18, HostObject.EvalString("$[FltKey<18]")); // Zugriff auf Parameter (aufrufender Prozeß)
			// The key is recTender.No formatted to width 20 followed by a slot digit, so the four
			// records address tenderers 1 to 4 of this tender. recTender must therefore be defined
			// before these lines.
			HostObject.DefineRecord( "recTenderer1", "Tenderer", 0, 22, HostObject.EvalString("$[recTender.No<20] 1")); // Zugriff auf Parameter (aufrufender Prozeß)
			HostObject.DefineRecord( "recTenderer2", "Tenderer", 0, 22, HostObject.EvalString("$[recTender.No<20] 2")); // Zugriff auf Parameter (aufrufender Prozeß)
			HostObject.DefineRecord( "recTenderer3", "Tenderer", 0, 22, HostObject.EvalString("$[recTender.No<20] 3")); // Zugriff auf Parameter (aufrufender Prozeß)
			HostObject.DefineRecord( "recTenderer4", "Tenderer", 0, 22, HostObject.EvalString("$[recTender.No<20] 4")); // Zugriff auf Parameter (aufrufender Prozeß)

			// If mAllePos is undefined, the field keeps its initial false.
			if( HostObject.IsVar("mAllePos") ){ m_bAllePositionen = HostObject.EvalBool("$[mAllePos]"); }

			if( !HostObject.IsVar("mFilterText") ){ HostObject.DefineVariable2( "mFilterText", "c,250,0" ); }
			// Evaluated from recVorlauf, so this must follow that record's definition.
			HostObject.Set( "mFilterText", "$[recVorlauf.BELARTTEXT] $[recVorlauf.BELEGNR]", true );

			// These totals are defined here, outside any VariablesPush, so they survive the
			// push/pop in LVPosition and accumulate across all positions.
			HostObject.DefineVariable2( "AngebotsSumme1", "N,14,2" );
			HostObject.DefineVariable2( "AngebotsSumme2", "N,14,2" );
			HostObject.DefineVariable2( "AngebotsSumme3", "N,14,2" );
			HostObject.DefineVariable2( "AngebotsSumme4", "N,14,2" );
			
			HostObject.DefineVariable2( "ZuschlagsSumme1", "N,14,2" );
			HostObject.DefineVariable2( "ZuschlagsSumme2", "N,14,2" );
			HostObject.DefineVariable2( "ZuschlagsSumme3", "N,14,2" );
			HostObject.DefineVariable2( "ZuschlagsSumme4", "N,14,2" );
			
			HostObject.LoadAdditionalResources( "reportQuer" );
			HostObject.PaperDefinition( "PaperDefinition" );

			HostObject.DokumentStart();
			HostObject.SeitenKopf();

			// recRoot is a separate record from the recPos records that LVBereich defines for each
			// level.
			IReportRecord recRoot = HostObject.DefineRecord( "recRoot", "BelegPositionen", 0, 18, HostObject.EvalString("$[FltKey<18]"));

			// Skips forward to the first row whose SatzArt is "1". If there is none, only the
			// head, the Summen block and the foot are printed.
			while( !recRoot.Eof && recRoot.Get("SatzArt").ToString() != "1" )
			{
				recRoot.GoNext();
			}

			if( !recRoot.Eof )
			{
				// Only the first root row found is expanded; any later SatzArt "1" rows are not
				// visited.
				LVBereich( recRoot );
			}
			
			// Asks the host for three lines of room before printing the Summen block.
			HostObject.CheckPageSpace( 3 );
			HostObject.ProcessResource( "Summen" );

			m_IsLastPage = true;
			HostObject.SeitenFuss();

			HostObject.DokumentEnde();

			return true;
		}

		public void OnAfterPageStart()
		{
			m_DoTabulieren = false;

			// Titel*, Elemente sowie Preisblock ausgeben
			HostObject.ProcessResource( "KopfDetail" );
			
			int ipageProBeleg = HostObject.EvalInt( "$[Seite]" );
		}

		public void OnBeforePageClose()
		{
		}

		public void OnAfterExecute( string szOutFileName )
		{
		}
	
	
		/// <summary>
		/// Prints every child row of recParent, in key order, at one level of the tree. Area titles
		/// (SatzArt "4") recurse one level deeper. The push/pop pair scopes each level, so the
		/// recPos defined here belongs to that level.
		/// </summary>
		void LVBereich( IReportRecord recParent )
		{
			// Zugriffe auf BelegPositionen lokal halten
			HostObject.VariablesPush();

			// The child key is FltKey padded to 18 characters plus the parent's RefKey. The record
			// key length is 24, so 18 + 6 = 24 leaves six characters for RefKey; LVPosition also
			// formats RefKey as <6.
			string szWhere = HostObject.EvalString( "$[FltKey<18]" ) + recParent.Get("RefKey").ToString();
			IReportRecord recPos = HostObject.DefineRecord("recPos", "BelegPositionen", 5, 24, szWhere);
			
			while ( !recPos.Eof )
			{
				// Rows with any other SatzArt are skipped without output.
				switch( recPos.Get("SatzArt").ToString() )
				{
					case "4": // Bereichstitel
						LVBereich( recPos );
						break;
					
					case "6": // Positionen
					case "7":
						LVPosition( recPos );
						break;
				}
				recPos.GoNext();
			}
			HostObject.VariablesPop();
		}
		
		/// <summary>
		/// Prints one position with a column per tenderer and adds its amounts into the report
		/// totals. Everything defined here is dropped again by the closing VariablesPop.
		/// </summary>
		void LVPosition( IReportRecord recPos )
		{
			HostObject.VariablesPush();
			
			// Preis von Tenderer 1..4 zuordnen
			string szWhere = HostObject.EvalString("$[recTenderer1.TenderNo<20]$[recTenderer1.Tenderer>2]$[recPos.RefKey<6]");
			IReportRecord recPrice1 = HostObject.DefineRecord( "recPrice1", "TenderPrice", 0, 28, szWhere );

			szWhere = HostObject.EvalString("$[recTenderer2.TenderNo<20]$[recTenderer2.Tenderer>2]$[recPos.RefKey<6]");
			IReportRecord recPrice2 = HostObject.DefineRecord( "recPrice2", "TenderPrice", 0, 28, szWhere );
			
			szWhere = HostObject.EvalString("$[recTenderer3.TenderNo<20]$[recTenderer3.Tenderer>2]$[recPos.RefKey<6]");
			IReportRecord recPrice3 = HostObject.DefineRecord( "recPrice3", "TenderPrice", 0, 28, szWhere );
			
			szWhere = HostObject.EvalString("$[recTenderer4.TenderNo<20]$[recTenderer4.Tenderer>2]$[recPos.RefKey<6]");
			IReportRecord recPrice4 = HostObject.DefineRecord( "recPrice4", "TenderPrice", 0, 28, szWhere );
			
			
			// If no tenderer has priced this position and mAllePos is off, nothing is printed and
			// the totals are not touched.
			if( !m_bAllePositionen && recPrice1.Eof && recPrice2.Eof && recPrice3.Eof && recPrice4.Eof )
			{
			}
			else
			{
				// These amounts are redefined inside this position's push scope, so values from
				// the previous position do not carry over into this one.
				HostObject.DefineVariable2( "AngebotsMenge1", "N,12,3" );
				HostObject.DefineVariable2( "AngebotsMenge2", "N,12,3" );
				HostObject.DefineVariable2( "AngebotsMenge3", "N,12,3" );
				HostObject.DefineVariable2( "AngebotsMenge4", "N,12,3" );
				
				HostObject.DefineVariable2( "AngebotsBetrag1", "N,14,2" );
				HostObject.DefineVariable2( "AngebotsBetrag2", "N,14,2" );
				HostObject.DefineVariable2( "AngebotsBetrag3", "N,14,2" );
				HostObject.DefineVariable2( "AngebotsBetrag4", "N,14,2" );
				
				HostObject.DefineVariable2( "ZuschlagsBetrag1", "N,14,2" );
				HostObject.DefineVariable2( "ZuschlagsBetrag2", "N,14,2" );
				HostObject.DefineVariable2( "ZuschlagsBetrag3", "N,14,2" );
				HostObject.DefineVariable2( "ZuschlagsBetrag4", "N,14,2" );
				
				
				// The page-space check comes before the toggle, so that a page break here resets
				// m_DoTabulieren first and the new page starts with a shaded row.
				HostObject.CheckPageSpace( 2 );

				// The shading band in Tabulieren is two rows high, matching the two lines reserved
				// above.
				m_DoTabulieren = !m_DoTabulieren;
				if( m_DoTabulieren ) {  Tabulieren(); }
				HostObject.ProcessResource( "LVPos_Beginn" );
				
				
				if( !recPrice1.Eof )
				{
					// The price is compared as formatted text against "0,00". A zero price leaves
					// this tenderer's amounts unset, but its column is still printed.
					if( HostObject.EvalString("$[recPrice1.UP]") != "0,00" )
					{
						HostObject.Set( "AngebotsMenge1", "$[recPrice1.Qty]", true );
						// An offered quantity of zero falls back to the position's own Menge.
						if( HostObject.EvalString("$[AngebotsMenge1]") == "0,000" )
						{
							HostObject.Set( "AngebotsMenge1", "$[recPos.Menge]", true );
						}
						
						// For example, quantity 10, UP 5,00 and DscntPcnt 20 give (10 * 5,00) *
						// (1.00 - 0.20) = 40,00. ZuschlagsBetrag uses the same formula with
						// QtyPurch in place of the offered quantity.
						HostObject.Set( "AngebotsBetrag1", "($[AngebotsMenge1] * $[recPrice1.UP]) * (1.00 - ($[recPrice1.DscntPcnt] / 100.00))", true );
						HostObject.Set( "ZuschlagsBetrag1", "($[recPrice1.QtyPurch] * $[recPrice1.UP]) * (1.00 - ($[recPrice1.DscntPcnt] / 100.00))", true );
					}
					HostObject.ProcessResource( "LVPos_Tenderer_1" );
				}
				
				// Tenderers 2, 3 and 4 repeat the same steps using their own record and variables.
				if( !recPrice2.Eof )
				{
					if( HostObject.EvalString("$[recPrice2.UP]") != "0,00" )
					{
						HostObject.Set( "AngebotsMenge2", "$[recPrice2.Qty]", true );
						if( HostObject.EvalString("$[AngebotsMenge2]") == "0,000" )
						{
							HostObject.Set( "AngebotsMenge2", "$[recPos.Menge]", true );
						}
						
						HostObject.Set( "AngebotsBetrag2", "($[AngebotsMenge2] * $[recPrice2.UP]) * (1.00 - ($[recPrice2.DscntPcnt] / 100.00))", true );
						HostObject.Set( "ZuschlagsBetrag2", "($[recPrice2.QtyPurch] * $[recPrice2.UP]) * (1.00 - ($[recPrice2.DscntPcnt] / 100.00))", true );
					}
					HostObject.ProcessResource( "LVPos_Tenderer_2" );
				}
				
				if( !recPrice3.Eof )
				{
					if( HostObject.EvalString("$[recPrice3.UP]") != "0,00" )
					{
						HostObject.Set( "AngebotsMenge3", "$[recPrice3.Qty]", true );
						if( HostObject.EvalString("$[AngebotsMenge3]") == "0,000" )
						{
							HostObject.Set( "AngebotsMenge3", "$[recPos.Menge]", true );
						}
						
						HostObject.Set( "AngebotsBetrag3", "($[AngebotsMenge3] * $[recPrice3.UP]) * (1.00 - ($[recPrice3.DscntPcnt] / 100.00))", true );
						HostObject.Set( "ZuschlagsBetrag3", "($[recPrice3.QtyPurch] * $[recPrice3.UP]) * (1.00 - ($[recPrice3.DscntPcnt] / 100.00))", true );
					}
					HostObject.ProcessResource( "LVPos_Tenderer_3" );
				}
				
				if( !recPrice4.Eof )
				{
					if( HostObject.EvalString("$[recPrice4.UP]") != "0,00" )
					{
						HostObject.Set( "AngebotsMenge4", "$[recPrice4.Qty]", true );
						if( HostObject.EvalString("$[AngebotsMenge4]") == "0,000" )
						{
							HostObject.Set( "AngebotsMenge4", "$[recPos.Menge]", true );
						}
						
						HostObject.Set( "AngebotsBetrag4", "($[AngebotsMenge4] * $[recPrice4.UP]) * (1.00 - ($[recPrice4.DscntPcnt] / 100.00))", true );
						HostObject.Set( "ZuschlagsBetrag4", "($[recPrice4.QtyPurch] * $[recPrice4.UP]) * (1.00 - ($[recPrice4.DscntPcnt] / 100.00))", true );
					}
					HostObject.ProcessResource( "LVPos_Tenderer_4" );
				}
				
				HostObject.ProcessResource( "LVPos_Ende" );
				
				// These totals persist because they were defined in Execute, outside this method's
				// push scope.
				HostObject.Set( "AngebotsSumme1", "$[AngebotsSumme1] + $[AngebotsBetrag1]", true );
				HostObject.Set( "AngebotsSumme2", "$[AngebotsSumme2] + $[AngebotsBetrag2]", true );
				HostObject.Set( "AngebotsSumme3", "$[AngebotsSumme3] + $[AngebotsBetrag3]", true );
				HostObject.Set( "AngebotsSumme4", "$[AngebotsSumme4] + $[AngebotsBetrag4]", true );
			
				HostObject.Set( "ZuschlagsSumme1", "$[ZuschlagsSumme1] + $[ZuschlagsBetrag1]", true );
				HostObject.Set( "ZuschlagsSumme2", "$[ZuschlagsSumme2] + $[ZuschlagsBetrag2]", true );
				HostObject.Set( "ZuschlagsSumme3", "$[ZuschlagsSumme3] + $[ZuschlagsBetrag3]", true );
				HostObject.Set( "ZuschlagsSumme4", "$[ZuschlagsSumme4] + $[ZuschlagsBetrag4]", true );
			}

			HostObject.VariablesPop();
		}
		
		/// <summary>
		/// Draws a filled band behind the next two lines, starting at the current line and spanning
		/// SizeX from RandX. For example, RandY 20, cyZeile 4 and Zeile 10 give a start of 20 + 4 *
		/// 10 = 60 and a height of 8.
		/// </summary>
		void Tabulieren()
		{
			HostObject.VariablesPush();

			// FartZeichnen
			HostObject.DefineVariable2( "mFillStart", "d,8,2" );
			HostObject.Set( "mFillStart", "$[RandY] + ($[cyZeile] * $[Zeile])", true );
			HostObject.DefineVariable2( "mFillHeight", "d,8,2" );
			HostObject.Set( "mFillHeight", "$[cyZeile] * 2", true );
			// The fill is sent as a raw RGBFILL command line; its four numeric fields are
			// x;y;width;height.
			HostObject.WriteLine( HostObject.EvalString( "RGBFILL $[RandX];$[mFillStart];$[SizeX];$[mFillHeight];15263976" ) );

			HostObject.VariablesPop();
		}
	}
}
