using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Marc.Tests
{
	public class EngineTests : IDisposable
	{
		// Two records: the first MARC-8 with an ANSEL acute, the second UTF-8 with a masked dollar.
		internal const string Mnemonic =
			"=LDR  00000nam\\\\2200000\\a\\4500\n=001  rec1\n=008  850101s1985\\\\\\\\nyu\\\\\\\\\\\\\\\\\\\\\\\\000\\0\\eng\\d\n=245  10$aCaf{acute}e$cby me.\n\n" +
			"=LDR  00000nam\\a2200000\\a\\4500\n=001  rec2\n=245  00$aPlain {dollar}5 title\n";

		private readonly string dir = Path.Combine(Path.GetTempPath(), "marctests" + Guid.NewGuid().ToString("N"));

		public EngineTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		private string PathOf(string name) { return Path.Combine(dir, name); }

		private string MakeMarc(mengine60.mengine60 engine)
		{
			string mrk = PathOf("in.mrk"), mrc = PathOf("in.mrc");
			File.WriteAllText(mrk, Mnemonic);
			int err;
			Assert.Equal(2, engine.ReadMnemonic(ref mrk, ref mrc, out err));
			Assert.Equal(0, err);
			return mrc;
		}

		[Fact]
		public void BreakAndMakeRoundTrip()
		{
			var engine = new mengine60.mengine60();
			string mrc = MakeMarc(engine);
			byte[] binary = File.ReadAllBytes(mrc);
			// ISO 2709: the leader's length is the record's length, the acute stays one MARC-8 byte before its letter.
			int first = Array.IndexOf(binary, (byte)0x1D) + 1;
			Assert.Equal(first, int.Parse(Encoding.ASCII.GetString(binary, 0, 5)));
			Assert.Contains("Caf\u00E2e", Encoding.GetEncoding(1252).GetString(binary));

			string mrk = PathOf("out.mrk"), again = PathOf("again.mrc");
			int err;
			Assert.Equal(2, engine.ReadMarc(ref mrc, ref mrk, out err));
			string text = File.ReadAllText(mrk);
			Assert.Contains("=245  10$aCaf{acute}e$cby me.", text);
			Assert.Contains("=245  00$aPlain {dollar}5 title", text);
			Assert.Contains("=008  850101s1985\\\\\\\\nyu", text);
			Assert.Equal(2, engine.ReadMnemonic(ref mrk, ref again, out err));
			Assert.Equal(binary, File.ReadAllBytes(again));
		}

		[Fact]
		public void BreakToUtf8AndMakeMarc8()
		{
			var engine = new mengine60.mengine60 { UTFNormalization = NormalizationForm.FormC };
			string mrc = MakeMarc(engine);
			string mrk = PathOf("utf8.mrk"), marc8 = PathOf("marc8.mrc");
			int err;
			engine.ReadMarc(ref mrc, ref mrk, out err, 4);
			string text = File.ReadAllText(mrk, Encoding.UTF8);
			Assert.Contains("nam\\a22", text);
			Assert.Contains("$aCaf\u00E9$c", text);

			engine.ReadMnemonic(ref mrk, ref marc8, out err, 3);
			string bytes = Encoding.GetEncoding(1252).GetString(File.ReadAllBytes(marc8));
			Assert.Contains("Caf\u00E2e", bytes);
			Assert.Equal(' ', bytes[9]);
		}

		[Fact]
		public void MarcToMarcXmlAndBack()
		{
			var engine = new mengine60.mengine60();
			string mrc = MakeMarc(engine);
			string xml = PathOf("out.xml"), back = PathOf("back.mrc"), mrk = PathOf("back.mrk");
			int err;
			Assert.Equal(2, engine.ReadMARCXML(ref mrc, ref xml, true, out err));
			XNamespace marc = "http://www.loc.gov/MARC21/slim";
			var titles = XDocument.Load(xml).Descendants(marc + "datafield").Where(d => (string)d.Attribute("tag") == "245")
				.Select(d => d.Elements(marc + "subfield").First().Value.Normalize(NormalizationForm.FormC)).ToList();
			Assert.Equal(new[] { "Caf\u00E9", "Plain $5 title" }, titles);

			Assert.Equal(2, engine.ReadMARCXMLtoMARC(ref xml, ref back, out err));
			engine.ReadMarc(ref back, ref mrk, out err);
			string text = File.ReadAllText(mrk, Encoding.UTF8).Normalize(NormalizationForm.FormC);
			Assert.Contains("=001  rec1", text);
			Assert.Contains("=245  10$aCaf\u00E9$cby me.", text);
		}

		[Fact]
		public void FileThatIsNotMarcGivesErrorCode()
		{
			string src = PathOf("notmarc.mrc"), dest = PathOf("notmarc.mrk");
			File.WriteAllText(src, "This is a plain text file, not a MARC record.");
			int err;
			Assert.Equal(0, new mengine60.mengine60().ReadMarc(ref src, ref dest, out err));
			Assert.Equal(mengine60.mengine60.ERR_NOTMARC, err);
		}

		[Fact]
		public void MissingSourceGivesFileError()
		{
			string src = PathOf("missing.mrc"), dest = PathOf("missing.mrk");
			int err;
			Assert.Equal(-1, new mengine60.mengine60().ReadMarc(ref src, ref dest, out err));
			Assert.Equal(mengine60.mengine60.ERR_NOFILE, err);
		}

		[Theory]
		[InlineData(mengine60.mengine60.XSLT_ENGINE.MSXML, "1.0", "concat(count(//m:record), ':', //m:datafield[@tag='245']/m:subfield[@code='c'])")]
		[InlineData(mengine60.mengine60.XSLT_ENGINE.SAXON, "2.0", "string-join((string(count(//m:record)), //m:datafield[@tag='245']/m:subfield[@code='c']), ':')")]
		public void MarcThroughXslt(mengine60.mengine60.XSLT_ENGINE xsltEngine, string version, string select)
		{
			var engine = new mengine60.mengine60 { Set_XSLT_Engine = xsltEngine };
			string mrc = MakeMarc(engine);
			string xslt = PathOf("t.xsl"), dest = PathOf("t.txt");
			File.WriteAllText(xslt, "<xsl:stylesheet version='" + version + "' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:m='http://www.loc.gov/MARC21/slim'>" +
				"<xsl:output method='text'/><xsl:template match='/'><xsl:value-of select=\"" + select + "\"/></xsl:template></xsl:stylesheet>");
			int err;
			Assert.Equal(2, engine.ReadMARCtoXML(ref mrc, ref dest, ref xslt, out err));
			Assert.Equal(0, err);
			Assert.Equal("2:by me.", File.ReadAllText(dest).Trim());
		}

		[Fact]
		public void BrokenXsltGivesXsltError()
		{
			var engine = new mengine60.mengine60();
			string src = PathOf("a.xml"), dest = PathOf("b.xml"), xslt = PathOf("bad.xsl");
			File.WriteAllText(src, "<a/>");
			File.WriteAllText(xslt, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><xsl:value-of select='(('/></xsl:template></xsl:stylesheet>");
			int err;
			Assert.Equal(-1, engine.ReadXMLtoXML(ref src, ref dest, ref xslt, out err));
			Assert.Equal(mengine60.mengine60.ERR_XSLT, err);
			Assert.NotEqual("", engine.XSLTError);
		}

		[Fact]
		public void SplitAndJoin()
		{
			var engine = new mengine60.mengine60();
			string mrc = MakeMarc(engine);
			string parts = PathOf("parts"), joined = PathOf("joined.mrc");
			Assert.Equal(1, engine.Split_MARCFile(ref mrc, ref parts, 1));
			string list = string.Join("|", Directory.GetFiles(parts).OrderBy(f => f));
			engine.Join_MARCFile(ref list, ref joined);
			Assert.Equal(File.ReadAllBytes(mrc), File.ReadAllBytes(joined));
		}

		[Fact]
		public void MarcToJsonAndBack()
		{
			var engine = new mengine60.mengine60 { UTFNormalization = NormalizationForm.FormC };
			string mrc = MakeMarc(engine);
			string json = PathOf("r.json"), back = PathOf("r.mrc"), mrk = PathOf("r.mrk");
			int err;
			Assert.Equal(2, engine.ReadMARCtoJSON(ref mrc, ref json, out err));
			Assert.Contains("\"a\": \"Caf\u00E9\"", File.ReadAllText(json, Encoding.UTF8));
			Assert.Equal(2, engine.ReadJSONtoMARC(ref json, ref back, out err));
			engine.ReadMarc(ref back, ref mrk, out err);
			Assert.Contains("=245  10$aCaf\u00E9$cby me.", File.ReadAllText(mrk, Encoding.UTF8));
		}

		[Fact]
		public void DelimitedOutputOfMnemonicFile()
		{
			string mrk = PathOf("d.mrk"), dest = PathOf("d.txt"), fields = "001,245$ac";
			File.WriteAllText(mrk, Mnemonic);
			string[] options = { ",", "true", "|", ";" };
			Assert.Equal(0, new mengine60.mengine60().Delimited_Output(ref mrk, ref dest, ref fields, false, ref options, true));
			Assert.Equal(new[] { "001,245$ac", "rec1,Caf\u00E9|by me.", "rec2,Plain $5 title" }, File.ReadAllLines(dest));
		}
	}
}
