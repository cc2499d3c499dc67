using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Xunit;

namespace Cmarcedit.Tests
{
    /// <summary>
    /// Each switch group through the program's own start, cmarcedit.CommandRunner.Main, on the
    /// hand-made records in data/. One class: Main writes to the process-wide console.
    /// </summary>
    public class CommandRunnerTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly LocalWeb.Server Web;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cmtest" + Guid.NewGuid().ToString("N"));

        static CommandRunnerTests()
        {
            // The stand-in web server on a free port; the settings point the label services at it.
            Web = new LocalWeb.Server(0, Path.Combine(Bin, "data"), Path.Combine(Bin, "labels.txt"));
            string config = Path.Combine(Bin, "shadow", "configs", "config.xml");
            XmlDocument x = new XmlDocument();
            x.Load(config);
            x.SelectSingleNode("/appsettings/settings/linked_data_host").InnerText = Web.Address;
            x.Save(config);
            File.WriteAllText(Path.Combine(Bin, "data", "ok.html"), "<html>ok</html>");
        }

        public CommandRunnerTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(P("in.mrk"), File.ReadAllText(Path.Combine(Bin, "data", "records.mrk")).Replace("{host}", Web.Address));
            foreach (string f in new[] { "titles.xsl", "totitles.xsl", "fields.txt" })
                File.Copy(Path.Combine(Bin, "data", f), P(f));
        }

        private string P(string name)
        {
            return Path.Combine(dir, name);
        }

        private static string Run(params string[] args)
        {
            MethodInfo main = Assembly.Load("cmarcedit").GetType("cmarcedit.CommandRunner").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            TextWriter old = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try { main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        private string Mrc()
        {
            Run("-s", P("in.mrk"), "-d", P("in.mrc"), "-make");
            return P("in.mrc");
        }

        [Fact]
        public void ConvertsBetweenMnemonicMarcXmlAndJson()
        {
            Assert.Contains("3 records have been processed", Run("-s", P("in.mrk"), "-d", P("in.mrc"), "-make"));
            Run("-s", P("in.mrc"), "-d", P("back.mrk"), "-break");
            Assert.Contains("=245  00$aDogs “and” café.", File.ReadAllText(P("back.mrk")));

            Run("-s", P("in.mrk"), "-d", P("in.xml"), "-marcxml");
            Run("-s", P("in.xml"), "-d", P("fromxml.mrc"), "-xmlmarc");
            Assert.Equal(File.ReadAllBytes(P("in.mrc")), File.ReadAllBytes(P("fromxml.mrc")));

            Run("-s", P("in.mrc"), "-d", P("in.json"), "-marc2json");
            Run("-s", P("in.json"), "-d", P("fromjson.mrc"), "-json2marc");
            Assert.Equal(File.ReadAllBytes(P("in.mrc")), File.ReadAllBytes(P("fromjson.mrc")));

            Run("-s", P("in.mrc"), "-d", P("titles.xml"), "-marctoxml", "-xslt", P("titles.xsl"));
            Assert.Contains("<title id=\"rec0002\">Dogs “and” café.</title>", File.ReadAllText(P("titles.xml")));
            Run("-s", P("titles.xml"), "-d", P("titles.mrc"), "-xmltomarc", "-xslt", P("totitles.xsl"));
            Run("-s", P("titles.mrc"), "-d", P("titles.mrk"), "-break");
            Assert.Contains("=245  00$aCats again.", File.ReadAllText(P("titles.mrk")));

            Run("-s", P("in.mrc"), "-d", P("bf.rdf"), "-bibframe", "-baseuri", "http://example.org/bib");
            Assert.Contains("rdf:about=\"http://example.org/bib/rec0002#Work\"", File.ReadAllText(P("bf.rdf")));
        }

        [Fact]
        public void SplitsAndJoinsAFile()
        {
            string mrc = Mrc();
            Directory.CreateDirectory(P("parts"));
            Run("-s", mrc, "-d", P("parts") + Path.DirectorySeparatorChar, "-split", "-records", "2");
            string[] parts = Directory.GetFiles(P("parts")).OrderBy(f => f).ToArray();
            Assert.Equal(2, parts.Length);
            Run("-s", string.Join(";", parts), "-d", P("joined.mrc"), "-join");
            Assert.Equal(File.ReadAllBytes(mrc), File.ReadAllBytes(P("joined.mrc")));
        }

        [Fact]
        public void ReportsCountsFieldsAndLinks()
        {
            string mrc = Mrc();
            Assert.Contains("3" + Environment.NewLine, Run("-s", mrc, "-marccount"));
            Run("-s", mrc, "-d", P("fc.txt"), "-fieldcount", "tab");
            Assert.Contains("650\t\t2\t2", File.ReadAllText(P("fc.txt")));
            Run("-s", mrc, "-d", P("out.tsv"), "-export_delimited", "-rules", P("fields.txt"));
            Assert.Contains("rec0001\tCats :\tCats.", File.ReadAllText(P("out.tsv")));

            Run("-s", mrc, "-d", P("urls.xml"), "-verify-url", "-verify-url-report-type", "xml");
            string urls = File.ReadAllText(P("urls.xml"));
            Assert.Contains("status=\"200\" message=\"OK\" valid=\"true\">" + Web.Address + "/ok.html", urls);
            Assert.Contains("status=\"404\" message=\"Not Found\" valid=\"false\">" + Web.Address + "/missing.html", urls);
        }

        [Fact]
        public void BuildsLinksFromTheLabelService()
        {
            Assert.Contains("Collection Identifier: lcsh", Run("-collections"));
            Run("-s", Mrc(), "-d", P("linked.mrk"), "-buildlinks", "-options", "autodetect");
            string linked = File.ReadAllText(P("linked.mrk"));
            Assert.Contains("=650  \\0$aCats.$0" + Web.Address + "/authorities/subjects/sh85021262", linked);
            Assert.Contains("=650  \\0$aDogs.$0" + Web.Address + "/authorities/subjects/sh85038796", linked);
        }

        [Fact]
        public void LinksTheMainEntryNamesWithLcid()
        {
            Run("-s", P("in.mrk"), "-d", P("names.mrk"), "-buildlinks", "-options", "lcid");
            Assert.Contains("=100  1\\$aSmith, John,$d1900-1980.$0" + Web.Address + "/authorities/names/n79021164", File.ReadAllText(P("names.mrk")));
        }

        [Fact]
        public void ValidatesAgainstRulesStructureAndDuplicates()
        {
            string mrc = Mrc();
            Run("-s", mrc, "-d", P("val.txt"), "-validate", "-rules", Path.Combine(Bin, "shadow", "configs", "marcrules.txt"));
            string report = File.ReadAllText(P("val.txt"));
            Assert.Contains("Record #3 (rec0001)", report);
            Assert.Contains("Field 999 is not defined in the rules.", report);
            Assert.DoesNotContain("Record #1", report);

            byte[] b = File.ReadAllBytes(mrc);
            int second = Array.IndexOf(b, (byte)0x1d) + 1;
            Encoding.ASCII.GetBytes("00999").CopyTo(b, second);
            File.WriteAllBytes(P("bad.mrc"), b);
            Assert.Contains("Record #2: Record length in the leader (999)", Run("-s", P("bad.mrc"), "-validate"));

            Assert.Contains("likely has duplicate records", Run("-s", mrc, "-dups?"));
        }

        [Fact]
        public void RunsASavedTask()
        {
            string macros = Path.Combine(Bin, "shadow", "macros");
            Directory.CreateDirectory(macros);
            File.WriteAllText(Path.Combine(macros, "test_task.txt"), "replace\tCats\tFelines\t0\nadd\t500\t\\\\$aAdded by task.\t0\ndelete\t999\t\t0\n");
            Run("-s", Mrc(), "-d", P("task.mrc"), "-task", "test_task.txt");
            Run("-s", P("task.mrc"), "-d", P("task.mrk"), "-break");
            string text = File.ReadAllText(P("task.mrk"));
            Assert.Contains("=245  10$aFelines :$bthe whole story /$cJohn Smith.", text);
            Assert.Equal(3, text.Split(new[] { "=500  \\\\$aAdded by task." }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("=999", text);
            Assert.Contains("=856  40$u", text);
        }

        [Fact]
        public void ConvertsUtf8ToMarc8AndBack()
        {
            Run("-s", Mrc(), "-d", P("m8.mrc"), "-character", "-encoding", "utf8,marc8");
            byte[] m8 = File.ReadAllBytes(P("m8.mrc"));
            Assert.Equal((byte)' ', m8[9]);
            // MARC-8 writes the acute (0xE2) before its letter.
            Assert.Contains("caf\u00e2e", Encoding.GetEncoding(28591).GetString(m8));
            Run("-s", P("m8.mrc"), "-d", P("u8.mrc"), "-character", "-encoding", "marc8,utf8");
            Run("-s", P("u8.mrc"), "-d", P("u8.mrk"), "-break");
            Assert.Contains("caf\u00e9", File.ReadAllText(P("u8.mrk")).Normalize(NormalizationForm.FormC));
        }

        [Fact]
        public void AMissingSourceGivesTheProgramsMessage()
        {
            Assert.Contains("Source File does not exist...Stopping.", Run("-s", P("nosuch.mrc"), "-marccount"));
            Assert.Contains("Error Number: 1", Run("-s", P("nosuch.mrc"), "-d", P("x.mrk"), "-break"));
        }
    }
}
