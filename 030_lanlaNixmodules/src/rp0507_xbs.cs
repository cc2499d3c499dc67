/*
 * Prints a purchase order identified by mNRHW. Execute defines the order head, positions,
 * addresses, currency, project, clerk-contact and call-off records, then prints every position
 * through Handle_recPOS, followed by the end total and the closing text. The page events print the
 * address and header block on page 1 and carry-over lines between pages while mNoPrs is off. When
 * a call-off row is found, each position's quantity and net amount come from its call-off quantity
 * row, and positions without such a row are left out. mSumme totals the priced, non-alternative
 * positions; EndSumme prints it once and then sets mNoPrs, so page breaks caused by the closing
 * text print no carry-over lines.
 */
using System;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
	public class rp0507_xbs : IReportModule, IReportModuleEvents
	{
		public IReportHost HostObject { get; set; }

		/// <summary>
		/// Set just before SeitenFuss so that OnBeforePageClose prints no carry-over line on the
		/// final page.
		/// </summary>
		bool m_IsLastPage	= false;

		public rp0507_xbs()
		{
		}

		public bool Execute()
		{
			if( !HostObject.IsVar( "mRepTitle" ) ){ HostObject.DefineVariable2( "mRepTitle", "c,250,0" ); }
			// A caller-supplied mHeader overrides the title; the default "Bestellung" is used only
			// if the title is still empty afterwards.
			if( HostObject.IsVar( "mHeader" ) ){ HostObject.Set( "mRepTitle", "$[mHeader]", true ); }
			if( HostObject.IsEmpty( "mRepTitle" ) ){ HostObject.Set( "mRepTitle", "Bestellung", true ); }

			HostObject.DefineRecord( "recKOP", "BESTELLKOPF",            0, 15, HostObject.EvalString("$[mNRHW<15]") );
			HostObject.DefineRecord( "recPOS", "BESTELLPOSITIONEN",      0, 15, HostObject.EvalString("$[mNRHW<15]") );

			// The key is " 3" followed by the country code padded to 2 characters, which matches
			// the key length of 4.
			HostObject.DefineRecord( "recADR1", "ADRESSSTAMM",           5,  4, HostObject.EvalString( " 3$[recKOP.LKZ<2]") );
			HostObject.DefineRecord( "recADR2", "ADRESSSTAMM",           0, 15, HostObject.EvalString( "$[recKOP.LADRNR<15]") );

			HostObject.DefineRecord( "recWKZ",  "WAEHRUNGEN",            1,  6, HostObject.EvalString( "$[recKOP.WAEHR<6]") );
			HostObject.DefineRecord( "recPRJ",  "BELEGVERZEICHNIS",      0,  8, HostObject.EvalString("$[recKOP.PRJNR<8] 0") );


			if( !HostObject.IsVar( "bLaddr" ) ){ HostObject.DefineVariable2( "bLaddr", "L,1,0" ); } // Unterdrückung Lieferadresse
			// Printing of the delivery address is switched off whenever the order has no delivery
			// address number.
			if( HostObject.IsEmpty( "recKOP.LADRNR" )) { HostObject.Set( "bLaddr", "0", true ); }

			if( !HostObject.IsVar( "mBelegNr" ) ){ HostObject.DefineVariable2( "mBelegNr", "c,20,0" ); }
			// When the caller supplies no document number, it is built as project number/order
			// number.
			if( HostObject.IsEmpty( "mBelegNr" )) { HostObject.Set( "mBelegNr", "$[recKOP.PRJNR]/$[mNRHW]", true ); }

			HostObject.DefineVariable2 ( "mUpperUZ", "u,4,0");
			HostObject.Set( "mUpperUZ", "$[recKOP.BEARB]", true );
			// Each of these keys is a fixed prefix followed by the clerk number padded to 4
			// characters.
			HostObject.DefineRecord( "recUZName", "ZUSATZTEXTE", 0, 12, HostObject.EvalString("SYSNAME4$[mUpperUZ<4]"));
			HostObject.DefineRecord( "recUZMail", "ZUSATZTEXTE", 0, 12, HostObject.EvalString("SYSMAIL4$[mUpperUZ<4]"));
			HostObject.DefineRecord( "recUZFon",  "ZUSATZTEXTE", 0, 12, HostObject.EvalString("SYSFON4$[mUpperUZ<4]"));

			// Abrufe
			HostObject.DefineRecord( "recABRUF",      "BESTELLABRUF",      0, 23, HostObject.EvalString("$[mNRHW<15]$[mAbruf>8]") );
			HostObject.TestEof( "recABRUF" );

			// Defined outside any push scope, so it keeps accumulating across the Handle_recPOS
			// calls.
			HostObject.DefineVariable2( "mSumme", "N,14,2" );
			HostObject.DefineVariable2( "mTextZeile", "c,250,0" );

			HostObject.LoadAdditionalResources( "/d" );
			HostObject.PaperDefinition( "PaperDefinition" );

			HostObject.DokumentStart();
			HostObject.SeitenKopf();

			// Positionen ausgeben
			while( !HostObject.TestEof("recPOS") )
			{
				// Handle_recPOS reads the current recPOS row, so the skip must come after it.
				Handle_recPOS();
				HostObject.SkipRecord("recPOS");
			}
			// The total is printed before the closing text. Because EndSumme sets mNoPrs, page
			// breaks inside Nachtext print no carry-over lines.
			EndSumme();
			Nachtext();

			m_IsLastPage = true;
			HostObject.SeitenFuss();

			HostObject.DokumentEnde();

			return true;
		}

		public void OnAfterPageStart()
		{
			if( HostObject.EvalInt("$[Seite]") == 1 ) // erste Seite
			{
				// These label/value pairs feed the Vorlauf resource processed below.
				HostObject.Set( "VorlaufLabel1", "Kundennummer", true );
				HostObject.Set( "VorlaufValue1", "$[recKOP.KDNRHW]", true );
				HostObject.Set( "VorlaufLabel2", "Datum", true );
				HostObject.Set( "VorlaufValue2", "$[recKOP.Datum]", true );
				HostObject.Set( "VorlaufLabel3", "Termin", true );
				HostObject.Set( "VorlaufValue3", "$[recKOP.TERMIN]", true );
				HostObject.Set( "VorlaufLabel4", "Bearbeiter", true );
				HostObject.Set( "VorlaufValue4", "$[recUZName.Text42]", true );
				HostObject.Set( "VorlaufLabel5", "Durchwahl", true );
				HostObject.Set( "VorlaufValue5", "$[recUZFon.Text42]", true );
				HostObject.Set( "VorlaufValue6", "$[recUZMail.Text42]", true );

				// Selects recADR1 as the address that the Adresse resource prints.
				HostObject.ProcessDestAddress( "recADR1" );

				HostObject.ProcessResource( "Adresse" );
				HostObject.ProcessResource( "Vorlauf" );
				HostObject.ProcessResource( "Betreff" );

				LieferAdresse();
				Vortext();
				if( HostObject.EvalInt("$[Seite]") == 1 )
				{
					HostObject.ProcessResource( "KopfDetail" );
				}
			}
			else // Folgeseiten
			{
				HostObject.ProcessResource( "KopfDetail" );

				// Placeholder UebertragVon auf jeder Seite (ausgenommen es ist die erste Seite)
				if( !HostObject.EvalBool( "$[mNoPrs]" ))
				{
					HostObject.ProcessResource( "UebertragVon" );
				}
			}
		}

		/**
		 * - ausgabe placeholder 'Uebertrag auf...'
		 */
		public void OnBeforePageClose()
		{
			if( !m_IsLastPage && !HostObject.EvalBool("$[mNoPrs]")) // wenn es eine Folgeseite gibt, Seite vom Folgeblatt weiterleiten
			{
				// For example, closing page 2 gives NextPageNo 3.
				int ipageProBeleg = HostObject.EvalInt("$[Seite]") + 1; // der Seitenzähler der nächsten Seite

				HostObject.VariablesPush();
				HostObject.DefineVariable2( "NextPageNo", "N,3,0" );
				HostObject.Set( "NextPageNo", ipageProBeleg.ToString(), false );

				// Moves the output to the line just above ZlMax, so the carry-over lands at the
				// bottom of the page.
				HostObject.Set( "Zeile", "$[ZlMax] - 1", true );
				HostObject.ProcessResource( "UebertragAuf" );
				HostObject.VariablesPop();
			}
		}

		public void OnAfterExecute( string szOutFileName )
		{
		}

		void LieferAdresse()
		{
			// Prints the delivery address only when bLaddr is set; Execute clears it when the
			// order has none.
			if( HostObject.EvalBool("$[bLaddr]") )
			{
				HostObject.ProcessDestAddress("recADR2");
				HostObject.ProcessResource( "LieferAdresse" );
			}
		}
	
		void Vortext()
		{
			if( HostObject.EvalBool("$[mDrkVT]") )
			{
				string szNRHW = HostObject.EvalString("$[recKOP.NRHW]");
				// Carriage returns are removed and trailing newlines trimmed, so "A\r\nB\r\n\r\n"
				// becomes "A\nB" and prints two lines with no trailing blank ones.
				string szMemo = HostObject.ReadMasterDataTextBlob( 26, "VT", szNRHW ).Replace("\r", "").TrimEnd( new char[] { '\n' } );

				if( szMemo != null && szMemo != "" )
				{
					foreach ( string szLine in szMemo.Split( '\n' ) )
					{
						HostObject.CheckPageSpace( 3 );
						HostObject.ProcessLTextLine( szLine, false );
					}
					// One blank line separates the opening text from what follows; Nachtext
					// instead puts its blank line before the text.
					HostObject.LineFeed( 1 );
				}
			}
		}
		
		void Nachtext()
		{
			if( HostObject.EvalBool("$[mDrkNT]") )
			{
				string szNRHW = HostObject.EvalString("$[recKOP.NRHW]");
				string szMemo = HostObject.ReadMasterDataTextBlob( 26, "NT", szNRHW ).Replace("\r", "").TrimEnd( new char[] { '\n' } );

				if( szMemo != null && szMemo != "" )
				{
					HostObject.LineFeed( 1 );
					foreach ( string szLine in szMemo.Split( '\n' ) )
					{
						HostObject.CheckPageSpace( 3 );
						HostObject.ProcessLTextLine( szLine, false );
					}
				}
			}
		}

		// Ausgabe Positionen, Abruf
		// Positionsnummer
		// Menge
		// ZS Bezeichnungen

		void Handle_recPOS()
		{
			// Prints one order position with its texts and adds its net amount to mSumme. Every
			// exit goes through VariablesPop, keeping the push/pop pairs balanced.
			HostObject.VariablesPush();

			HostObject.DefineVariable2( "mMenge", "N,12,3" );
			HostObject.DefineVariable2( "cMenge", "C,12,0" );
			HostObject.DefineVariable2( "mNetto", "N,14,2" );

			HostObject.Set( "mMenge", "$[recPOS.MENGE]", true );
			HostObject.Set( "mNetto", "$[recPOS.NETTO]", true );

			HostObject.DefineVariable2( "mPosNr", "C,20,0" );

			// Preiseinheit
			HostObject.DefineVariable2( "mPrsEH", "N,5,0" );
			HostObject.Set( "mPrsEH", "1", true );
			// PE codes 1 to 4 map to price units 10, 100, 1000 and 10000; any other value keeps a
			// unit of 1.
			if( HostObject.EvalBool("$[recPOS.PE]=1") ) { HostObject.Set( "mPrsEH", "10", true ); }
			if( HostObject.EvalBool("$[recPOS.PE]=2") ) { HostObject.Set( "mPrsEH", "100", true ); }
			if( HostObject.EvalBool("$[recPOS.PE]=3") ) { HostObject.Set( "mPrsEH", "1000", true ); }
			if( HostObject.EvalBool("$[recPOS.PE]=4") ) { HostObject.Set( "mPrsEH", "10000", true ); }

			// The unit key is ME as an integer right-aligned in 4 characters, so 7 becomes "   7".
			HostObject.DefineRecord( "recEinheit", "MENGENEINHEITEN", 0, 4, HostObject.EvalInt( "$[recPOS.ME]" ).ToString().PadLeft( 4 ));

			// The key is order (15) + position (10) + call-off sequence (8), which equals the key
			// length of 33.
			HostObject.DefineRecord( "recMENGE", "BESTELLABRUFMENGEN", 1, 33, HostObject.EvalString("$[recKOP.NRHW<15]$[recPOS.POSNRHW<10]$[recABRUF.LfdNr>8]" ) );
			if( !HostObject.TestEof("recABRUF") )
			{
				// With a call-off active, a position without a call-off quantity is neither
				// printed nor summed.
				if( HostObject.TestEof("recMENGE") )
				{
					HostObject.VariablesPop();
					return;
				}

				// Abrufpositionsmenge summieren
				HostObject.Set( "mMenge", "$[recMENGE.MENGE]", true );
				// The amount is recomputed for the call-off quantity. For example, 4 * 25,00 =
				// 100,00; 10 % RAB1 gives 90,00; 5 % RAB2 gives 85,50; dividing by a price unit of
				// 1 leaves 85,50.
				HostObject.Set( "mNetto", "($[mMenge] * $[recPOS.BRUTTO]) * (1.00 - ($[recPOS.RAB1]/100.00))", true );
				HostObject.Set( "mNetto", "($[mNetto]) * (1.00 - ($[recPOS.RAB2]/100.00))", true );
				HostObject.Set( "mNetto", "$[mNetto] / $[mPrsEH]", true );
			}

			// LV-Position in der Position anzeigen oder ncht
			if( HostObject.EvalBool("$[mLVPOSNR]") ) { HostObject.Set( "mPosNr", "$[recPOS.LVNR]", true ); }
			else { HostObject.Set( "mPosNr", "$[recPOS.POSNRHW]", true ); }

			// Trailing zeros and then the comma are stripped from the formatted quantity, so
			// "12,500" becomes "12,5" and "3,000" becomes "3".
			string szMenge = ((string) HostObject.EvalString("$[mMenge]")).TrimEnd( new char[] { '0' } ).TrimEnd( new char[] { ',' } );
			HostObject.Set( "cMenge", szMenge, false );

			// Positions of type T skip the detail line and the total, but their texts below are
			// still printed.
			if( !HostObject.CompareString( "recPOS.PosTyp", "=", HostObject.EvalString( "T" ) ) )
			{
				HostObject.CheckPageSpace( 4 );
				if( HostObject.EvalBool ("$[mNoPrs]") ) { HostObject.ProcessResource( "DetailOhnePreis" ); }
				else { HostObject.ProcessResource( "DetailMitPreis" ); }

				// Alternative positions are printed but left out of mSumme.
				if( !HostObject.EvalBool("$[recPOS.Alternativ]") ){ HostObject.Set( "mSumme", "$[mSumme] + $[mNetto]", true ); }
			}

			// Texte
			if( !HostObject.IsEmpty( "recPOS.TEXT1" ) )
			{
				HostObject.Set( "mTextZeile", "$[recPOS.TEXT1]", true );
				HostObject.CheckPageSpace( 3 );

				HostObject.ProcessResource( "DetailTextZeile" );
			}
			if( !HostObject.IsEmpty( "recPOS.TEXT2" ) )
			{
				HostObject.Set( "mTextZeile", "$[recPOS.TEXT2]", true );
				HostObject.CheckPageSpace( 3 );

				HostObject.ProcessResource( "DetailTextZeile" );
			}

			// ergänzende Texte
			HostObject.DefineRecord( "recPST",  "BESTELLTEXTERGÄNZUNG",      0, 25, HostObject.EvalString("$[mNRHW<15]$[recPOS.POSNRHW<10]") );
			while( !HostObject.TestEof("recPST") )
			{
				HostObject.Set( "mTextZeile", "$[recPST.TEXT]", true );
				HostObject.CheckPageSpace( 3 );

				HostObject.ProcessResource( "DetailTextZeile" );
				HostObject.SkipRecord( "recPST" );
			}

			HostObject.VariablesPop();
		}

		void EndSumme()
		{
			// Once mNoPrs is set, whether by the caller or by an earlier call, no total is
			// printed.
			if( !HostObject.EvalBool("$[mNoPrs]") )
			{
				HostObject.CheckPageSpace( 5 );
				HostObject.ProcessResource("EndSumme");
				HostObject.Set( "mNoPrs", "1", false );  // Summenausgabe wurde bereits vorgenommen.
			}
		}
	}
}
