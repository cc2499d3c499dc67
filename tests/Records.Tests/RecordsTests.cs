using System;
using System.Collections.Generic;
using System.IO;
using saRecordLib;
using zennoTro.Hybrid;
using zennoTro.TableDef;
using zennoTro.Temp;
using Xunit;

namespace Records.Tests
{
    public class RecordsTests : IDisposable
    {
        // A small structure file: key 0 by Name, key 1 by Gruppe+Preis without dropped rows.
        const string Ods =
            "; Testtabelle\r\n" +
            "ALIAS=Artikel\r\n" +
            "FIELD=Name,C,10\r\n" +
            "PROMPT=Bezeichnung\r\n" +
            "FIELD=Gruppe,u,3\r\n" +
            "FIELD=Preis,N,8,2\r\n" +
            "FIELD=Dropped,L\r\n" +
            "KEY=Name,Name\r\n" +
            "SKEY=GruPreis,Gruppe,Preis;\\-Dropped\r\n";

        readonly string m_Dir;

        public RecordsTests()
        {
            m_Dir = Path.Combine(Path.GetTempPath(), "records_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(m_Dir, "data"));
            Directory.CreateDirectory(Path.Combine(m_Dir, "sql"));
            File.WriteAllText(Path.Combine(m_Dir, "sql", "Artikel.ods"), Ods);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_Dir, true); } catch (Exception) { }
        }

        string DataFile { get { return Path.Combine(m_Dir, "data", "Artikel.dbf"); } }

        static void Add(IsaRecord rec, string name, string gruppe, double preis, bool dropped)
        {
            object n = name, g = gruppe, p = preis, d = dropped;
            rec.Set("Name", ref n);
            rec.Set("Gruppe", ref g);
            rec.Set("Preis", ref p);
            rec.Set("Dropped", ref d);
            rec.Insert();
        }

        static List<string> Walk(IsaRecord rec)
        {
            var names = new List<string>();
            for (rec.GoTop(); rec.Recno != 0; rec.GoNext())
                names.Add((string)rec.Get("Name"));
            return names;
        }

        /// <summary>
        /// The same job on both environments: rows inserted, walked in key order, found by prefix,
        /// updated and deleted; the filtered key leaves out dropped rows.
        /// </summary>
        void TableJob(IsaDb22Env env)
        {
            Assert.True(env.OpenTable("Art", DataFile));
            IsaRecord rec = env.CreateRecord("art");
            Add(rec, "Schraube", "sch", 2.5, false);
            Add(rec, "Mutter", "sch", 1.5, false);
            Add(rec, "Dübel", "dub", 0.5, true);
            Add(rec, "Scheibe", "sch", 0.5, false);

            rec.CurrentKey = 0;
            Assert.Equal(new[] { "Dübel", "Mutter", "Scheibe", "Schraube" }, Walk(rec));
            Assert.Equal("Name", rec.GetKeyExpression(0));

            rec.CurrentKey = 1;
            Assert.Equal(new[] { "Scheibe", "Mutter", "Schraube" }, Walk(rec));

            rec.CurrentKey = 0;
            Assert.True(rec.FindFirst("Sch", 3));
            Assert.Equal("Scheibe", rec.Get("Name"));
            Assert.Equal("SCH", rec.Get("Gruppe"));
            Assert.True(rec.FindLast("Sch", 3));
            Assert.Equal("Schraube", rec.Get("Name"));
            Assert.False(rec.FindFirst("X", 1));
            Assert.Equal(0, rec.Recno);

            Assert.True(rec.FindFirst("Mutter", 10));
            object price = 1.25;
            rec.Set("Preis", ref price);
            rec.Update();
            IsaRecord other = env.CreateRecord("Art");
            other.CurrentKey = 0;
            Assert.True(other.FindFirst("Mutter", 6));
            Assert.Equal(1.25, Convert.ToDouble(other.Get("Preis")), 6);

            rec.Delete();
            Assert.Equal(new[] { "Dübel", "Scheibe", "Schraube" }, Walk(other));
        }

        [Fact]
        public void TempTable_InsertWalkFindUpdateDelete()
        {
            TableJob(new TempDbEnv());
        }

        [Fact]
        public void SqlTable_InsertWalkFindUpdateDelete()
        {
            var env = new saDb22EnvSQLClass();
            env.Connect("Data Source=" + Path.Combine(m_Dir, "crafts.db"));
            TableJob(env);
            env.Close();
        }

        [Fact]
        public void Hybrid_RealTableToSql_TempTableToMemory()
        {
            string db = Path.Combine(m_Dir, "crafts.db");
            var env = new HybridDbEnv();
            env.Connect("Data Source=" + db);
            Assert.True(env.OpenTable("Art", DataFile));
            string tmp = env.OpenTempTable(DataFile);
            Assert.NotEqual("", tmp);
            Assert.IsType<TempTableRecord>(env.CreateRecord(tmp));
            Add(env.CreateRecord("Art"), "Nagel", "nag", 0.01, false);
            Add(env.CreateRecord(tmp), "Haken", "hak", 1, false);
            int blob = env.Blob_InsertFromFile(Path.Combine(m_Dir, "sql", "Artikel.ods"));
            Assert.NotEqual(0, blob);
            env.Close();

            // A new connection sees the real table's row and the blob, the temp table is gone.
            var sql = new saDb22EnvSQLClass();
            sql.Connect("Data Source=" + db);
            sql.OpenTable("Art", DataFile);
            Assert.Equal(new[] { "Nagel" }, Walk(sql.CreateRecord("Art")));
            string copy = Path.Combine(m_Dir, "copy.ods");
            Assert.True(sql.Blob_SelectToFile(copy, blob));
            Assert.Equal(Ods, File.ReadAllText(copy));
            sql.Close();
        }

        [Fact]
        public void TableDefinition_GeneratesSqlAndCs()
        {
            var td = new TableDefinition(Path.Combine(m_Dir, "sql", "Artikel.ods"));
            Assert.Equal("Artikel", td.Alias);
            Assert.Equal(22, td.RecordLength);
            string sql = td.sqlCodeAll();
            Assert.Contains("CREATE TABLE [dbo].[ut_Artikel]", sql);
            Assert.Contains(" ,[Preis] float DEFAULT 0", sql);
            Assert.Contains("CREATE INDEX [Ik_GruPreis] ON [dbo].[ut_Artikel] (Gruppe,Preis,RecId)", sql);
            Assert.Contains("CREATE PROCEDURE [dbo].[up_Append_Artikel]", sql);
            string cs = td.csCode();
            Assert.Contains("namespace craftsMgt.Database", cs);
            Assert.Contains("public partial class CArtikel : IArtikel", cs);
            Assert.Contains("public double m_Preis { get { return (double)_GetI(3); } set { _SetI(3, value); } }", cs);
            Assert.Contains("public partial class CArtikel_Csv : SqlCsvResult", cs);
            Assert.Contains("Attach(\"RecId;Name;Gruppe;Preis;Dropped\")", cs);
        }

        [Fact]
        public void TableDefinition_BadFieldLine_Throws()
        {
            string bad = Path.Combine(m_Dir, "sql", "Bad.ods");
            File.WriteAllText(bad, "ALIAS=Bad\r\nFIELD=Preis,N,zehn\r\n");
            Assert.Throws<FormatException>(() => new TableDefinition(bad));
        }
    }
}
