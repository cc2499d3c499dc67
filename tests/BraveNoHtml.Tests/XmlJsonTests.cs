using System.IO;
using System.Xml;
using alvoBex.Json;
using alvoBex.Xml;
using Xunit;

namespace BraveNoHtml.Tests
{
	// CsaXmlItem trees (XML, GAEB, HTML, JSON), JsonParser and XmlHtmlParser.
	public class XmlJsonTests
	{
		[Fact]
		public void XmlTreeSavesAndLoadsBack()
		{
			CsaXmlItem item = new CsaXmlItem();
			Assert.True(item.Load("<order no=\"7\"><line qty=\"2\">Apfel</line><line qty=\"3\">Birne</line></order>", XmlStorageType.TextDirect));
			string file = Path.GetTempFileName();
			Assert.True(item.Save(file, XmlStorageType.XmlFile));
			CsaXmlItem copy = new CsaXmlItem();
			Assert.True(copy.Load(file, XmlStorageType.XmlFile));
			File.Delete(file);
			Assert.Equal("order", copy.Name);
			Assert.Equal("7", copy.Get("no"));
			Assert.Equal("Apfel", copy.Get("line"));
			Assert.False(copy.Load(file, XmlStorageType.XmlFile));
		}

		[Fact]
		public void GaebFileLoadsIntoTheTree()
		{
			CsaXmlItem item = new CsaXmlItem();
			Assert.True(item.Load(InvoiceImportTests.Data("tender.p83"), XmlStorageType.Gaeb2000File));
			Assert.Equal("GAEB", item.Name);
			Assert.Equal("Sporthalle Dach", item.Get("/Vergabe/LV/LVInfo/Bez"));
			Assert.Equal(120, item.GetDouble("/Vergabe/LV/Position/Menge"), 2);
		}

		[Fact]
		public void HtmlFileLoadsTolerantly()
		{
			CsaXmlItem item = new CsaXmlItem();
			Assert.True(item.Load(InvoiceImportTests.Data("page.html"), XmlStorageType.HtmlFile));
			Assert.Equal("Testseite", item.Get("head/title/#TEXT"));
		}

		[Fact]
		public void TreeBecomesJson()
		{
			CsaXmlItem item = new CsaXmlItem();
			Assert.True(item.Load("<r:order xmlns:r=\"urn:x\" no=\"7\"><r:line>Apfel</r:line></r:order>", XmlStorageType.TextDirect));
			JsonStructure json = new JsonParser().Parse(item.GetJson(false));
			Assert.NotNull(json);
			string full = item.GetJson(true);
			Assert.Contains("\"r_line\"", full);
			Assert.DoesNotContain("r_line", item.GetJson(false));
			Assert.Contains("Apfel", json.AsJson(0));
		}

		[Fact]
		public void JsonParsesAndWritesBack()
		{
			string source = "{ \"name\": \"Apfel\", \"price\": 1.5, \"tags\": [\"rot\", \"suess\"], \"stock\": { \"count\": 3, \"ok\": true } }";
			JsonStructure json = new JsonParser().Parse(source);
			Assert.NotNull(json);
			Assert.Equal("Apfel", json.GetString("name"));
			JsonStructure again = new JsonParser().Parse(json.AsJson(0));
			Assert.NotNull(again);
			Assert.Equal(json.AsJson(0), again.AsJson(0));
		}

		[Theory]
		[InlineData("{ \"name\": \"Apfel\", ")]
		[InlineData("[1, 2]")]
		[InlineData("{ \"a\" 1 }")]
		public void MalformedJsonGivesNull(string source)
		{
			Assert.Null(new JsonParser().Parse(source));
		}

		[Fact]
		public void HtmlParserClosesOpenTags()
		{
			XmlHtmlParser parser = new XmlHtmlParser();
			parser.SourceText = File.ReadAllText(InvoiceImportTests.Data("page.html"));
			Assert.True(parser.Success);
			XmlDocument doc = parser.Document;
			Assert.Equal(2, doc.SelectNodes("//li").Count);
			Assert.NotNull(doc.SelectSingleNode("//img"));
			Assert.Equal("fetter", doc.SelectSingleNode("//b").InnerText);
		}
	}
}
