using System;
using System.IO;
using lanlaNix;
using lanlaNix.Interfaces;
using Xunit;

namespace LanlaNix.Tests
{
    /// <summary>
    /// The expression rules of CReportHost and the loader's run-time compile.
    /// </summary>
    [Collection("reports")]
    public class EngineTests
    {
        readonly ReportDatabase m_Data;
        public EngineTests(ReportDatabase data) { m_Data = data; }

        class Probe : IReportModule
        {
            public IReportHost HostObject { get; set; }
            public Func<IReportHost, bool> Body;
            public bool Execute() { return Body(HostObject); }
        }

        /// <summary>
        /// Runs the body as a report module with the preset lines; returns the host's error or "".
        /// </summary>
        string Run(string preCode, Func<IReportHost, bool> body)
        {
            var host = new CReportHost(null, m_Data.Db, null);
            string outFile = Path.Combine(m_Data.Folder, "probe.prt");
            return host.Execute(new Probe { Body = body }, preCode, outFile, null) ? "" : host.ErrorMessage;
        }

        [Fact]
        public void Expansion_TakesLeftRightAndNumberFormats()
        {
            Assert.Equal("", Run("Datum(D,10,0)=24.12.2026\nName(C,10,0)=Becker\nBetrag(N,12,2)=-12,5", h =>
            {
                Assert.Equal("24.12", h.EvalString("$[Datum<5]"));
                Assert.Equal("2026", h.EvalString("$[Datum>4]"));
                Assert.Equal("[Becker]", h.EvalString("[$[Name]]"));
                Assert.Equal("Beck ", h.EvalString("$[Name<4] "));
                Assert.Equal("12,50S", h.EvalString("$[Betrag!S]"));
                Assert.Equal("-12,500", h.EvalString("$[Betrag#3]"));
                return true;
            }));
        }

        [Fact]
        public void Arithmetic_UsesTheDecimalCommaAndTheTargetType()
        {
            Assert.Equal("", Run("", h =>
            {
                h.DefineVariable2("cy", "d,8,3");
                h.DefineVariable2("ZlMax", "s,2,0");
                h.DefineVariable2("Titel", "C,20,0");
                h.Set("cy", "    2,54/8", true);
                Assert.Equal(0.318, h.GetVariable("cy").GetDouble(), 3);
                h.Set("ZlMax", "(29,7 / $[cy]) - 6", true);
                Assert.Equal(87, h.EvalInt("$[ZlMax]"));
                // A text target keeps the expanded text: no division.
                h.Set("Titel", "Kalender $[ZlMax]/2026", true);
                Assert.Equal("Kalender 87/2026", h.EvalString("$[Titel]"));
                Assert.Equal(1.5, h.EvalDouble("1.000,5 - 999"), 6);
                return true;
            }));
        }

        [Fact]
        public void Comparisons_AreNumericForTermsAndTextOtherwise()
        {
            Assert.Equal("", Run("Zeile(s,2,0)=80\nZlMax(s,2,0)=86\nKz(C,3,0)=ABC", h =>
            {
                Assert.True(h.EvalBool("$[Zeile] >= ($[ZlMax] + (1 - 7))"));
                Assert.False(h.EvalBool("$[Zeile] >= ($[ZlMax] + (1 - 6))"));
                Assert.True(h.EvalBool("(9) > (10 - 2)"));
                Assert.True(h.EvalBool("$[Zeile] <> 8"));
                Assert.True(h.EvalBool("($[Zeile]<1)|($[ZlMax]>4)"));
                Assert.False(h.EvalBool("($[Zeile]>1) & ($[ZlMax]<4)"));
                Assert.True(h.EvalBool("$[Kz] = ABC"));
                Assert.True(h.EvalBool("0,50 >= 0,5"));
                Assert.False(h.EvalBool("0"));
                Assert.True(h.CompareString("Kz", "<", "ABD"));
                Assert.True(h.CompareString("Kz", "=", "ABC  "));
                return true;
            }));
        }

        [Fact]
        public void Scopes_DropLocalVariablesOnPop()
        {
            Assert.Equal("", Run("", h =>
            {
                h.DefineVariable2("Seite", "s,2,0");
                h.VariablesPush();
                h.DefineVariable2("lokal", "C,5,0");
                h.Set("Seite", "$[Seite] + 1", true);
                h.VariablesPop();
                Assert.False(h.IsVar("lokal"));
                Assert.Equal(1, h.EvalInt("$[Seite]"));
                return true;
            }));
        }

        [Fact]
        public void UnknownVariableOrResource_StopsTheReportWithItsName()
        {
            Assert.Contains("nix", Run("", h => h.EvalString("$[nix]") != null));
            Assert.Contains("KopfSeite", Run("", h => { h.ProcessResource("KopfSeite"); return true; }));
        }

        [Fact]
        public void CsModule_IsCompiledAtRunTimeFromTheReportFolder()
        {
            // The loader finds <workDir>\..\report\rkdtel.cs before the report library.
            string reportDir = Path.Combine(m_Data.Folder, "report");
            Directory.CreateDirectory(reportDir);
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modules", "rkdtel_xbs.cs");
            File.WriteAllText(Path.Combine(reportDir, "rkdtel.cs"), File.ReadAllText(source).Replace("\"Telefonliste\"", "\"Telefonliste compiled\""));
            try
            {
                string[] lines = m_Data.Run("rkdtel");
                Assert.NotNull(lines);
                Assert.Contains("STARTJOB Telefonliste compiled", lines);
            }
            finally
            {
                Directory.Delete(reportDir, true);
            }
        }
    
        [Fact]
        public void XbsScript_IsConvertedAndCompiledAtRunTime()
        {
            // With the script format enabled the loader converts <workDir>\..\report\kdliste.xbs to C#.
            string reportDir = Path.Combine(m_Data.Folder, "report");
            Directory.CreateDirectory(reportDir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "kdliste.xbs"), Path.Combine(reportDir, "kdliste.xbs"), true);
            try
            {
                var exec = new CReportExec();
                exec.enableMessages(false);
                exec.enableXbsFormat(true);
                exec.openConfig(Path.Combine(m_Data.Folder, "crafts.cfg"), "", "");
                exec.attachDatabase(m_Data.Db);
                string outFile = Path.Combine(m_Data.Folder, "kdliste.txt");
                Assert.True(exec.execute("kdliste", "", outFile));
                Assert.Equal(new[] { "10001;Becker", "10002;Albers Bau KG" }, File.ReadAllLines(outFile));
            }
            finally
            {
                Directory.Delete(reportDir, true);
            }
        }
    }
}
