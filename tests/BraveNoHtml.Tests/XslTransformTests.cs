using System.IO;
using alvoBex.Xsl;
using braveNoHtml.Interfaces.Xsl;
using Xunit;

namespace BraveNoHtml.Tests
{
	// XslTransformerFactory: 1.0 in process, 2.0 through braveNoHtml.Transform.dll in Saxon-HE/.
	public class XslTransformTests
	{
		static string Run(string version, string stylesheet, out bool ok, out IXslTransformer transformer)
		{
			transformer = new XslTransformerFactory().CreateTransformer(version);
			Assert.NotNull(transformer);
			string output = Path.GetTempFileName();
			ok = transformer.Transform(InvoiceImportTests.Data("list.xml"), InvoiceImportTests.Data(stylesheet), output);
			string text = File.ReadAllText(output);
			File.Delete(output);
			return text;
		}

		[Fact]
		public void Xslt10SortsTheNames()
		{
			string text = Run("1.0", "to-list-1.xsl", out bool ok, out IXslTransformer t);
			Assert.True(ok, t.GetErrorMessage());
			Assert.Contains("<names><name>Apfel</name><name>Birne</name><name>Lauch</name></names>", text);
		}

		[Fact]
		public void Xslt20GroupsTheItems()
		{
			string text = Run("2.0", "to-list-2.xsl", out bool ok, out IXslTransformer t);
			Assert.True(ok, t.GetErrorMessage());
			Assert.Equal("Gemuese: Lauch\nObst: Birne,Apfel\n", text.Replace("\r", ""));
		}

		[Theory]
		[InlineData("1.0")]
		[InlineData("2.0")]
		public void MissingStylesheetFailsWithAMessage(string version)
		{
			Run(version, "missing.xsl", out bool ok, out IXslTransformer t);
			Assert.False(ok);
			Assert.Contains("missing.xsl", t.GetErrorMessage());
		}

		[Fact]
		public void UnknownVersionGivesNoTransformer()
		{
			Assert.Null(new XslTransformerFactory().CreateTransformer("3.1"));
		}
	}
}
