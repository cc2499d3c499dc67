/*
 * Produces a one-month calendar print job with job, page, header and footer handling like the
 * yearly calendar. Execute derives mTagMon from Heute, positions VIRTUELLES_DATUM at a key built
 * from both, and calls SUB_loopMAIN for each record. The loop ends when SUB_loopMAIN breaks at the
 * first record of another month. Zeile, ZlMax and Seite are shared with SUB_Kopf, SUB_Fuss,
 * SUB_CheckPage and SUB_NeueSeite.
 */
using lanlaNix;
using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
    public class rkalmo_xbs : IReportModule
	{
		public IReportHost HostObject { get; set; }

		public rkalmo_xbs()
		{
		}

		public bool Execute()
		{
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
			HostObject.DefineVariable2("mTagMon", "C,5,0");
			// The $[mTagMon>2] form is used in the title, the start key and the month test in
			// SUB_loopMAIN, so all three refer to the same month value.
			HostObject.Set("mTagMon", "$[Heute<5]", true);
			HostObject.Set("RepTitel", "Kalender $[mTagMon>2]/$[Heute>4]", true);
			HostObject.Set("RandX", "      1,80", true);
			HostObject.Set("RandY", "      0,80", true);
			HostObject.Set("SizeX", "      18,0", true);
			HostObject.Set("Seite", "      1", true);
			HostObject.Set("Zeile", "      0", true);
			HostObject.Set("cyZeile", "    2.54/5.7", true);
			HostObject.Set("ZlMax", "     60", true);
			HostObject.DefineRecord("recADR", "EIGENE_ANSCHRIFTEN", 0, 2, HostObject.EvalString("01"));
			// With an empty key, the following FindRecord alone decides where the scan starts.
			HostObject.DefineRecord("recMAIN", "VIRTUELLES_DATUM", 1, 0, HostObject.EvalString(""));
			HostObject.FindRecord("recMAIN", HostObject.EvalString("$[Heute>4]$[mTagMon>2]"));
			HostObject.WriteLine(HostObject.EvalString("INITPAGESIZE"));
			HostObject.WriteLine(HostObject.EvalString("STARTJOB $[RepTitel]"));
			HostObject.WriteLine(HostObject.EvalString("TRANSPARENT"));
			HostObject.WriteLine(HostObject.EvalString("STARTPAGE"));
			HostObject.Set("Zeile", "0", true);
			HostObject.ProcessResource("KopfBericht");
			HostObject.ProcessResource("KopfDetail");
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
			// By NWochentag: below 5 writes outMAIN and outLine; 5 writes nothing; 6 writes
			// outLineFeed and outLine; 7 or more falls through to outMAIN and outLine like a value
			// below 5.
			if (!HostObject.EvalBool(" $[mTagMon>2] <> $[recMAIN.Monat] "))
			{
				if (!HostObject.EvalBool(" 5 > $[recMAIN.NWochentag] "))
				{
					if (HostObject.EvalBool(" 5 = $[recMAIN.NWochentag] "))
					{
						return HostObject.VariablesPop();
					}
					if (HostObject.EvalBool(" 6 = $[recMAIN.NWochentag] "))
					{
						HostObject.ProcessResource("outLineFeed");
						HostObject.ProcessResource("outLine");
						return HostObject.VariablesPop();
					}
				}
				HostObject.ProcessResource("outMAIN");
				HostObject.ProcessResource("outLine");
				return HostObject.VariablesPop();
			}
			// The first record whose Monat differs from mTagMon calls BreakRecord on recMAIN.
			HostObject.BreakRecord("recMAIN");
			return HostObject.VariablesPop();
		}
	}
}
