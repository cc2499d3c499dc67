using System;
using System.IO;
using System.Linq;
using craftsMgt.Database;
using lanlaNix;
using saRecordLib;
using Xunit;

namespace LanlaNix.Tests
{
    /// <summary>
    /// One small crafts database (SQLite stand-in) with a few rows per table, shared by all report tests.
    /// </summary>
    public class ReportDatabase : IDisposable
    {
        public ClassicDatabase Db { get; } = new ClassicDatabase();
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "lanlaNixTests_" + Guid.NewGuid().ToString("N"));

        public ReportDatabase()
        {
            Directory.CreateDirectory(Folder);
            Db.Connect("Data Source=" + Path.Combine(Folder, "crafts.db"));
            TestData.Fill(this);
        }

        public void Add(string table, params string[] values)
        {
            IsaRecord r = Db.CreateRecord(table);
            foreach (string nv in values)
            {
                int n = nv.IndexOf('=');
                object v = nv.Substring(n + 1);
                r.Set(nv.Substring(0, n), ref v);
            }
            r.Insert();
        }

        /// <summary>
        /// Runs the report as the COM caller does and returns the lines it wrote (null when it failed).
        /// </summary>
        public string[] Run(string report, string preCode = "")
        {
            var exec = new CReportExec();
            exec.enableMessages(false);
            exec.openConfig(Path.Combine(Folder, "crafts.cfg"), "", "");
            exec.attachDatabase(Db);
            string outFile = Path.Combine(Folder, report + ".prt");
            return exec.execute(report, preCode, outFile) ? File.ReadAllLines(outFile) : null;
        }

        public void Dispose()
        {
            Db.Close();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("reports")]
    public class ReportCollection : ICollectionFixture<ReportDatabase> { }

    static class Lines
    {
        /// <summary>
        /// The text (last field) of each LTEXT/RTEXT/CTEXT line.
        /// </summary>
        public static string[] Texts(string[] lines)
        {
            return lines.Where(l => l.StartsWith("LTEXT ") || l.StartsWith("RTEXT ") || l.StartsWith("CTEXT "))
                .Select(l => l.Split(new[] { ';' }, 7)[6]).ToArray();
        }
    }
}
