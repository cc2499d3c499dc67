/*
 * Produces a yearly calendar as a print job of page commands and rendered resources. Execute opens
 * the job and first page, renders the report and detail headers, then walks VIRTUELLES_DATUM
 * records keyed by the same $[Heute>4] value used in the title, calling SUB_loopMAIN for each day.
 * It closes with the report footer, ENDPAGE and ENDJOB. SUB_loopMAIN picks resources per day: a
 * month heading on day 1, a week marker while bKW is set, and a day resource named by weekday.
 * SUB_Kopf, SUB_Fuss, SUB_CheckPage and SUB_NeueSeite handle page breaks through the shared Zeile,
 * ZlMax and Seite variables.
 */
using lanlaNix;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rkalja_xbs : IReportModule
	{
		public IReportHost HostObject { get; set; }

		public rkalja_xbs()
		{
		}

		public bool Execute()
		{
			// Heute is defined and set only when the caller has not already provided it, so a
			// preset date takes priority.
			if (!HostObject.IsVar("Heute"))
			{
				HostObject.DefineVariable2("Heute", "D,10,0");
				HostObject.Set("Heute", "H", true);
			}
			HostObject.DefineVariable2("RepTitel", "C,50,0");
			HostObject.DefineVariable2("Zeile", "s,2,0");
			HostObject.DefineVariable2("ZlMax", "s,2,0");
			HostObject.DefineVariable2("Seite", "s,2,0");
			HostObject.DefineVariable2("RandX", "d,8,2");
			HostObject.DefineVariable2("RandY", "d,8,2");
			HostObject.DefineVariable2("SizeX", "d,8,2");
			HostObject.DefineVariable2("cyZeile", "d,8,3");
			HostObject.Set("RepTitel", "Kalender $[Heute>4]", true);
			HostObject.Set("RandX", "      1,80", true);
			HostObject.Set("RandY", "      0,80", true);
			HostObject.Set("SizeX", "      18,0", true);
			HostObject.Set("Seite", "      1", true);
			HostObject.Set("Zeile", "      0", true);
			HostObject.Set("cyZeile", "    2.54/8", true);
			HostObject.Set("ZlMax", "     83", true);
			HostObject.DefineRecord("recADR", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("01"));
			// Output opens with page setup, job start and page start before the header resources;
			// the end of Execute closes them with ENDPAGE and ENDJOB.
			HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
			HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
			HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
			HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
			HostObject.Set("Zeile", "0", true);
			HostObject.ProcessResource("KopfBericht");
			HostObject.ProcessResource("KopfDetail");
			HostObject.DefineRecord("recMAIN", "VIRTUELLES_DATUM", 1, 4, HostObject.EvalString("$[Heute>4]"));
			HostObject.DefineVariable2("bKW", "L,1,0");
			HostObject.Set("bKW", "1", true);
			while (!HostObject.TestEof("recMAIN"))
			{
				this.SUB_loopMAIN();
				HostObject.SkipRecord("recMAIN");
			}
			// Zeile is set to ZlMax before the final footer, as SUB_Fuss does for page footers.
			HostObject.Set("Zeile", "$[ZlMax]", true);
			HostObject.ProcessResource("FussBericht");
			HostObject.ProcessResource("outPost");
			HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
			HostObject.WriteLine(HostObject.EvalString("ENDJOB"));
			return true;
		}

		private bool SUB_Kopf()
		{
			HostObject.VariablesPush();
			HostObject.Set("Zeile", "0", true);
			HostObject.ProcessResource("KopfSeite");
			HostObject.ProcessResource("KopfDetail");
			return HostObject.VariablesPop();
		}

		private bool SUB_Fuss()
		{
			HostObject.VariablesPush();
			HostObject.Set("Zeile", "$[ZlMax]", true);
			HostObject.ProcessResource("FussSeite");
			HostObject.ProcessResource("outPost");
			HostObject.WriteLine(HostObject.EvalString("ENDPAGE"));
			HostObject.Set("Seite", "$[Seite]+1", true);
			HostObject.Set("Zeile", "0", true);
			HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
			return HostObject.VariablesPop();
		}

		private bool SUB_CheckPage()
		{
			HostObject.VariablesPush();
			// A full page (Zeile at or above ZlMax) gets a footer, and because SUB_Fuss resets
			// Zeile to 0 the second test then adds a header; at Zeile 0 only the header is
			// written.
			if (HostObject.EvalBool("$[Zeile] >= $[ZlMax]"))
			{
				this.SUB_Fuss();
			}
			if (HostObject.EvalBool("$[Zeile] = 0"))
			{
				this.SUB_Kopf();
			}
			return HostObject.VariablesPop();
		}

		private bool SUB_NeueSeite()
		{
			HostObject.VariablesPush();
			this.SUB_Fuss();
			this.SUB_Kopf();
			return HostObject.VariablesPop();
		}

		private bool SUB_loopMAIN()
		{
			HostObject.VariablesPush();
			HostObject.DefineVariable2("mMonat", "C,20,0");
			// The month name is set only on day 1; a Monat outside 1 to 12 matches no branch.
			if (HostObject.EvalBool("1 = $[recMAIN.Tag]"))
			{
				if (HostObject.EvalBool("1 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "Januar", true);
				}
				if (HostObject.EvalBool("2 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "Februar", true);
				}
				if (HostObject.EvalBool("3 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "März", true);
				}
				if (HostObject.EvalBool("4 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "April", true);
				}
				if (HostObject.EvalBool("5 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "Mai", true);
				}
				if (HostObject.EvalBool("6 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "Juni", true);
				}
				if (HostObject.EvalBool("7 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "Juli", true);
				}
				if (HostObject.EvalBool("8 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "August", true);
				}
				if (HostObject.EvalBool("9 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "September", true);
				}
				if (HostObject.EvalBool("10 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "Oktober", true);
				}
				if (HostObject.EvalBool("11 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "November", true);
				}
				if (HostObject.EvalBool("12 = $[recMAIN.Monat]"))
				{
					HostObject.Set("mMonat", "Dezember", true);
				}
				HostObject.Set("bKW", "1", true);
				// Each month after January gets a blank line before its heading when its first
				// day's NWochentag is nonzero.
				if (HostObject.EvalBool("($[recMAIN.NWochentag]) & (1 < $[recMAIN.Monat])"))
				{
					HostObject.ProcessResource("outLineFeed");
				}
				HostObject.ProcessResource("outMonat");
			}
			// bKW is raised at each month start and whenever NWochentag evaluates false; outKW is
			// then written once and bKW cleared, so later days print no week marker until it is
			// raised again.
			if (!HostObject.EvalBool("$[recMAIN.NWochentag]"))
			{
				HostObject.Set("bKW", "1", true);
			}
			if (HostObject.EvalBool("$[bKW]"))
			{
				HostObject.ProcessResource("outKW");
			}
			HostObject.Set("bKW", "0", true);
			// The day resource name includes the weekday number, e.g. NWochentag 3 selects
			// "outTAG3".
			HostObject.ProcessResource(HostObject.EvalString("outTAG$[recMAIN.NWochentag]"));
			return HostObject.VariablesPop();
		}
	}
}
