using System;
using System.IO;

namespace Examples
{
    // Does what the COM caller of 019's CReportExec does: opens a configuration, attaches a crafts
    // database (the SQLite stand-in) holding a few rows, executes a report into an output file and
    // prints where it went. "Examples.exe lanlaNix [report [outputFile [name=value ...]]]".
    public static class LanlaNixExample
    {
        public static int Run(string[] args)
        {
            string report = args.Length > 0 ? args[0] : "rkdtel";
            string folder = Path.Combine(Path.GetTempPath(), "lanlaNixExample");
            string outFile = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(folder, report + ".prt"));
            string preCode = args.Length > 2 ? string.Join("\n", args, 2, args.Length - 2) : "";
            Directory.CreateDirectory(folder);
            string dbFile = Path.Combine(folder, "crafts.db");
            if (File.Exists(dbFile)) File.Delete(dbFile);
            string cfgFile = Path.Combine(folder, "example.cfg");
            File.WriteAllText(cfgFile, "workDir=data\nsqlConnectString=Data Source=" + dbFile + "\n");

            var exec = new lanlaNix.CReportExec();
            exec.enableMessages(false);
            exec.openConfig(cfgFile, "example", "");

            var db = new craftsMgt.Database.ClassicDatabase();
            db.Connect(exec.Config.sqlConnectString);
            Add(db, "EIGENE_ANSCHRIFTEN", "ADRNR=01", "NAME1=Muster Haustechnik GmbH");
            Add(db, "ADRESSSTAMM", "DESTTYP=1", "DESTDEBNR=10001", "VORNAME=Anna", "NAME1=Becker", "STRASSE=Hauptstr. 1", "PLZ=12345", "ORT=Musterstadt", "TELEFON1=0123-4567");
            Add(db, "ADRESSSTAMM", "DESTTYP=1", "DESTDEBNR=10002", "NAME1=Albers Bau KG", "STRASSE=Ring 5", "PLZ=54321", "ORT=Beispielhausen", "TELEFON1=0987-654");
            Add(db, "BELEGVERZEICHNIS", "PRJNR=P0001", "BELEGART=RA", "BELEGNR=R1001", "JAHR=2026", "MONAT=03", "TAG=05", "KDNR=10001", "NETTO=1000", "MWST=190", "BRUTTO=1190");
            Add(db, "RP0411_BELEGMWSTSUMMEN", "PRJNR=P0001", "BELEGART=RA", "BELEGNR=R1001", "BEREICH=G", "MWSTKATEG=S", "SATZ=19", "NETTO=1000", "MWST=190", "BRUTTO=1190");
            exec.attachDatabase(db);

            bool ok = exec.execute(report, preCode, outFile);
            Console.WriteLine(ok ? "Report " + report + " written to " + outFile : "Report " + report + " failed.");
            db.Close();
            return ok ? 0 : 1;
        }

        static void Add(saRecordLib.IsaDb22Env db, string table, params string[] values)
        {
            saRecordLib.IsaRecord rec = db.CreateRecord(table);
            foreach (string nv in values)
            {
                int n = nv.IndexOf('=');
                object v = nv.Substring(n + 1);
                rec.Set(nv.Substring(0, n), ref v);
            }
            rec.Insert();
        }
    }
}
