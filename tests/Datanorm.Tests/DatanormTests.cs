using System;
using System.IO;
using System.Threading;
using craftsMgt;
using craftsMgt.Database;
using CraftsStammDatanorm;
using Xunit;

namespace Datanorm.Tests
{
    /// <summary>
    /// The Datanorm jobs as Program runs them: check the unit codes, then import, on hand-made files
    /// (data/) into a fresh database of the SQLite stand-in.
    /// </summary>
    public class DatanormTests : IDisposable
    {
        readonly string m_Db;

        public DatanormTests()
        {
            m_Db = Path.Combine(Path.GetTempPath(), "datanorm_" + Guid.NewGuid().ToString("N") + ".db");
            GlobalSettings.setSelectedConfig(new craftsMgtConfigData { sqlConnectString = "Data Source=" + m_Db });
        }

        public void Dispose()
        {
            try { File.Delete(m_Db); } catch (Exception) { }
        }

        static string Data(string bsName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", bsName);
        }

        static void Wait(DatanormThread thread)
        {
            for (int i = 0; i < 600 && (thread.State == DatanormThreadState.check_unitcodes_running || thread.State == DatanormThreadState.import_running); i++)
                Thread.Sleep(50);
        }

        ClassicDatabase Open()
        {
            var db = new ClassicDatabase();
            db.Connect("Data Source=" + m_Db);
            return db;
        }

        static CStammpositionen Article(ClassicDatabase db, string bsArtnr)
        {
            var art = db.Stammpositionen();
            art.CurrentKey = 0;
            Assert.True(art.FindFirst("TL" + bsArtnr.PadRight(18), 20), bsArtnr);
            return art;
        }

        [Fact]
        public void Check_ListsUnknownUnits()
        {
            var thread = new DatanormThread { Lkz = "TL" };
            Assert.True(thread.StartCheck(Data("dn40.dat")));
            Wait(thread);
            Assert.Equal(DatanormThreadState.check_unitcodes_completed, thread.State);
            Assert.Equal(new[] { "DOSE" }, thread.UndefinedUnitCodes.Keys);
            Assert.Equal("Dose", thread.UndefinedUnitCodes["DOSE"]);
        }

        [Fact]
        public void Import40_ArticlesPricesTextsGroups()
        {
            var thread = new DatanormThread { Lkz = "TL" };
            Assert.True(thread.StartImport(Data("dn40.dat"), true));
            Assert.Equal(DatanormThreadState.import_completed, thread.State);

            var db = Open();
            var art = Article(db, "ART001");
            Assert.Equal("Schraube M6x20", art.m_BEZ1);
            Assert.Equal(1, art.m_EINHEIT);
            Assert.Equal(100, art.m_PE);
            Assert.Equal(15.0, art.m_BRUTTOEK, 6);      // A: 12,50, then P: 15,00
            Assert.Equal(10.0, art.m_RABATT1, 6);
            Assert.Equal("SCHRAUBE", art.m_SUCHEN);
            Assert.Equal(25.0, art.m_ZEIT, 6);
            art = Article(db, "ART002");
            Assert.Equal(1, art.m_EINHEIT);             // unknown unit "Dose": default unit
            Assert.Equal(4.5, art.m_NETTOEK, 6);
            Assert.Equal(20.0, art.m_RABATT1, 6);       // factor 0,800

            var lines = db.Langtextzeilen();
            lines.CurrentKey = 0;
            Assert.True(lines.FindFirst("11TLART001".PadRight(22) + "   2", 26));
            Assert.Equal("aus Stahl, verzinkt", lines.m_DATEN);

            var dim = db.Dimensionstexte();
            dim.CurrentKey = 0;
            Assert.True(dim.FindFirst("TLART001", 8));
            Assert.Equal("Gewinde M6", dim.m_TEXTZEILE);

            var grp = db.RabWaGruppen();
            grp.CurrentKey = 0;
            Assert.True(grp.FindFirst("RTLRG1", 6));
            Assert.Equal(12.5, grp.m_WERT1, 6);
            Assert.Equal("Rabattgruppe Schrauben", grp.m_TEXT);
            Assert.True(grp.FindFirst("WTLWG1", 6));
            Assert.Equal("Befestigung", grp.m_TEXT);
            db.Close();
        }

        [Fact]
        public void Import50_ArticlesPricesTextsGroups()
        {
            var thread = new DatanormThread { Lkz = "TL" };
            Assert.True(thread.StartImport(Data("dn50.dat")));
            Wait(thread);
            Assert.Equal(DatanormThreadState.import_completed, thread.State);

            var db = Open();
            var art = Article(db, "ART501");
            Assert.Equal("Dübel 8mm", art.m_BEZ1);
            Assert.Equal("DUEBEL", art.m_SUCHEN);
            Assert.Equal(18.0, art.m_BRUTTOEK, 6);
            Assert.Equal(5.0, art.m_RABATT1, 6);
            Assert.Equal(49.9, Article(db, "ART502").m_BRUTTOEK, 6);

            var lines = db.Langtextzeilen();
            lines.CurrentKey = 0;
            Assert.True(lines.FindFirst("11TLART501", 10));
            Assert.Equal("Dübel für Beton und Mauerwerk", lines.m_DATEN);

            var grp = db.RabWaGruppen();
            grp.CurrentKey = 0;
            Assert.True(grp.FindFirst("RTLRG5", 6));
            Assert.Equal(15.0, grp.m_WERT1, 6);
            db.Close();
        }

        /// <summary>
        /// The supplier's record (Adressen, Vkz 3 and the code) decides: second sales price from the
        /// gross price, and a protected search word stays.
        /// </summary>
        [Fact]
        public void Import_FollowsSupplierSettings()
        {
            var db = Open();
            var supplier = db.Adressen();
            supplier.Init();
            supplier.m_NUMMER = "70001";
            supplier.m_VKZ = 3;
            supplier.m_LKZ = "TL";
            supplier.m_Vk2AusBrut = true;
            supplier.m_ProtSuchen = true;
            supplier.Insert();
            var art = db.Stammpositionen();
            art.Init();
            art.m_LKZ = "TL";
            art.m_ARTNR = "ART001";
            art.m_SUCHEN = "EIGENES";
            art.Insert();

            var thread = new DatanormThread { Lkz = "TL" };
            Assert.True(thread.StartImport(Data("dn40.dat"), true));
            art = Article(db, "ART001");
            Assert.Equal("EIGENES", art.m_SUCHEN);
            Assert.Equal(15.0, art.m_VK2, 6);
            db.Close();
        }

        [Fact]
        public void Datanorm30_IsRefused()
        {
            var output = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(2, Program.Main(new[] { Data("dn30.dat"), "TL" }));
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("Diese Datei kann nicht verarbeitet werden.", output.ToString());
            Assert.Equal(30, DatanormFileHelper.GetVersionFromVSatz(DatanormFileHelper.ReadVSatz(Data("dn30.dat"))));
        }
    }
}
