using System;
using System.IO;
using System.Linq;
using System.Xml;
using dordeRio;
using lorriNo;
using zallaFenGUI;
using Xunit;

namespace X86toXR.Tests
{
	// The jobs of X86toXR from its start, the COM class X86toXR_Dialog, as the COM caller and the
	// user of the window drive it. The user folder (settings) is a new temporary folder per test.
	public class X86toXRTests : IDisposable
	{
		readonly string m_Dir = Path.Combine(Path.GetTempPath(), "x86toxr-" + Guid.NewGuid().ToString("N"));
		const string Ram = "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100";

		public X86toXRTests()
		{
			Directory.CreateDirectory(m_Dir);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_Dir, "config"));
			// Mono's file dialog remembers its last folder here and stalls when that folder is gone.
			File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "mwf_config"));
		}

		public void Dispose()
		{
			Directory.Delete(m_Dir, true);
		}

		static string Data(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		}

		string Out(string name)
		{
			return Path.Combine(m_Dir, name);
		}

		IX86toXR_Dialog Execute(string gaeb, string invoice, Action<X86toXR_MainForm> user, out bool done, params string[] files)
		{
			IX86toXR_Dialog dialog = new X86toXR_Dialog();
			using (new WindowDriver(user, files))
				done = dialog.Execute(Data(gaeb), invoice);
			return dialog;
		}

		static XmlNamespaceManager Ns(XmlDocument doc)
		{
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("ram", Ram);
			ns.AddNamespace("rsm", "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100");
			ns.AddNamespace("b", "BrideTia:GAEB:custom:elements");
			ns.AddNamespace("g", "http://www.gaeb.de/GAEB_DA_XML/DA89B/3.3");
			return ns;
		}

		static double Sum(XmlDocument doc, string xpath)
		{
			return doc.SelectNodes(xpath, Ns(doc)).Cast<XmlNode>().Sum(n => double.Parse(n.InnerText, System.Globalization.CultureInfo.InvariantCulture));
		}

		static double Value(XmlDocument doc, string xpath)
		{
			return Sum(doc, xpath);
		}

		static XmlDocument Load(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc;
		}

		[Fact]
		public void InvoiceImportMakesTheXRechnung()
		{
			string invoice = Out("re.xml");
			IX86toXR_Dialog dialog = Execute("invoice.x89", invoice, f => WindowDriver.Button(f, "btnExport").PerformClick(), out bool done, invoice);
			Assert.True(done);
			Assert.Equal(invoice, dialog.GetFileName_Invoice());
			Assert.Equal("", dialog.GetFileName_Html());

			XmlDocument doc = Load(invoice);
			Assert.Equal("CrossIndustryInvoice", doc.DocumentElement.LocalName);
			const string sum = "//ram:SpecifiedTradeSettlementHeaderMonetarySummation/ram:";
			Assert.Equal("RE-2024-001", doc.SelectSingleNode("//rsm:ExchangedDocument/ram:ID", Ns(doc)).InnerText);
			Assert.Equal("04011000-1234512345-06", doc.SelectSingleNode("//ram:BuyerReference", Ns(doc)).InnerText);
			Assert.Equal(3, doc.SelectNodes("//ram:IncludedSupplyChainTradeLineItem", Ns(doc)).Count);
			Assert.Equal("HUR", doc.SelectSingleNode("//ram:BilledQuantity[../../ram:AssociatedDocumentLineDocument/ram:LineID='01.0020']/@unitCode", Ns(doc)).Value);
			Assert.Equal(990, Value(doc, sum + "LineTotalAmount"), 2);
			Assert.Equal(Sum(doc, "//ram:SpecifiedTradeSettlementLineMonetarySummation/ram:LineTotalAmount"), Value(doc, sum + "LineTotalAmount"), 2);
			// the negative position became an allowance
			Assert.Equal(90, Value(doc, sum + "AllowanceTotalAmount"), 2);
			Assert.Equal(900, Value(doc, sum + "TaxBasisTotalAmount"), 2);
			Assert.Equal(Sum(doc, "//ram:ApplicableHeaderTradeSettlement/ram:ApplicableTradeTax/ram:BasisAmount"), Value(doc, sum + "TaxBasisTotalAmount"), 2);
			Assert.Equal(171, Value(doc, sum + "TaxTotalAmount"), 2);
			Assert.Equal(1071, Value(doc, sum + "GrandTotalAmount"), 2);
			Assert.Equal("DE02120300000000202051", doc.SelectSingleNode("//ram:IBANID", Ns(doc)).InnerText);
		}

		[Fact]
		public void VatKeyListGivesOneVatRowPerCategory()
		{
			string invoice = Out("re13b.xml");
			Execute("invoice-13b.x89", invoice, f => WindowDriver.Button(f, "btnExport").PerformClick(), out bool done, invoice);
			Assert.True(done);
			XmlDocument doc = Load(invoice);
			const string row = "//ram:ApplicableHeaderTradeSettlement/ram:ApplicableTradeTax[ram:CategoryCode='{0}']/ram:{1}";
			Assert.Equal(490, Value(doc, string.Format(row, "S", "BasisAmount")), 2);
			Assert.Equal(93.1, Value(doc, string.Format(row, "S", "CalculatedAmount")), 2);
			Assert.Equal(410, Value(doc, string.Format(row, "AE", "BasisAmount")), 2);
			Assert.Equal(0, Value(doc, string.Format(row, "AE", "CalculatedAmount")), 2);
			Assert.Contains("13b", doc.SelectSingleNode(string.Format(row, "AE", "ExemptionReason"), Ns(doc)).InnerText);
			Assert.Equal(993.1, Value(doc, "//ram:GrandTotalAmount"), 2);
		}

		[Fact]
		public void HtmlViewIsWrittenBesideTheInvoice()
		{
			string invoice = Out("re-html.xml");
			IX86toXR_Dialog dialog = Execute("invoice.x89", invoice, f =>
			{
				X86toXR_Settings settings = WindowDriver.Data(f).Settings;
				settings.CreateHtmlVersion = true;
				settings.ShowHtmlResultWithShell = false;
				WindowDriver.Button(f, "btnExport").PerformClick();
			}, out bool done, invoice);
			Assert.True(done);
			Assert.Equal(invoice + ".html", dialog.GetFileName_Html());
			string html = File.ReadAllText(invoice + ".html");
			Assert.Contains("Rechnung RE-2024-001", html);
			Assert.Contains("1.071,00", html);
		}

		[Fact]
		public void OrderImportAsksForTheMissingInvoiceData()
		{
			string invoice = Out("re86.xml");
			string messages = null;
			Execute("order.x86", invoice, f =>
			{
				X86toXR_MainForm_Data data = WindowDriver.Data(f);
				messages = data.Messages;
				// what the user enters on the settings page
				data.Settings.InvoiceNo = "R-86";
				data.Settings.Recipient.LeitwegID = "04011000-99999-01";
				WindowDriver.Button(f, "btnExport").PerformClick();
			}, out bool done, invoice);
			Assert.Contains("Ursprungsformat ist GAEB", messages);
			Assert.Contains("Es konnte keine Rechnungsnummer ermittelt werden.", messages);
			Assert.Contains("Überprüfen Sie die Leitweg-ID.", messages);
			Assert.True(done);
			XmlDocument doc = Load(invoice);
			Assert.Equal("R-86", doc.SelectSingleNode("//rsm:ExchangedDocument/ram:ID", Ns(doc)).InnerText);
			Assert.Equal("Gemeinde Suedheim", doc.SelectSingleNode("//ram:BuyerTradeParty/ram:Name", Ns(doc)).InnerText);
			Assert.Equal(1011.5, Value(doc, "//ram:GrandTotalAmount"), 2);
		}

		[Fact]
		public void WrongDataPhaseIsRefused()
		{
			bool exportEnabled = true;
			string messages = null;
			IX86toXR_Dialog dialog = Execute("tender.x83", Out("re83.xml"), f =>
			{
				messages = WindowDriver.Data(f).Messages;
				exportEnabled = WindowDriver.Button(f, "btnExport").Enabled || WindowDriver.Button(f, "btnX89B").Enabled;
			}, out bool done);
			Assert.False(done);
			Assert.Equal("Die Datenphase 83 wird nicht unterstützt", messages);
			Assert.False(exportEnabled);
			Assert.False(File.Exists(Out("re83.xml")));
		}

		[Fact]
		public void X89BExportWritesTheGaebInvoice()
		{
			string file = Out("re.x89b");
			string messages = null;
			Execute("invoice.x89", Out("unused.xml"), f =>
			{
				WindowDriver.Button(f, "btnX89B").PerformClick();
				messages = WindowDriver.Data(f).Messages;
			}, out bool done, file);
			Assert.False(done);
			Assert.Equal(file, messages);
			XmlDocument doc = Load(file);
			Assert.Equal("http://www.gaeb.de/GAEB_DA_XML/DA89B/3.3", doc.DocumentElement.NamespaceURI);
			Assert.Equal("89B", doc.SelectSingleNode("/g:GAEB/g:Invoice/g:DP", Ns(doc)).InnerText);
			Assert.Equal(4, doc.SelectNodes("//g:Item", Ns(doc)).Count);
			Assert.Equal(900, Value(doc, "/g:GAEB/g:Invoice/g:BoQ/g:BoQInfo/g:Totals/g:TotalNet"), 2);
			Assert.Equal("RE-2024-001", doc.SelectSingleNode("//g:InvoiceHeader/g:RefInvoiceNo", Ns(doc)).InnerText);
		}

		[Fact]
		public void PositionListExportAddsUp()
		{
			string file = Out("positions.xml");
			Execute("invoice.x89", Out("unused.xml"), f => WindowDriver.Button(f, "btnPosList").PerformClick(), out bool done, file);
			XmlDocument doc = Load(file);
			Assert.Equal("PositionList", doc.DocumentElement.LocalName);
			Assert.Equal(4, doc.SelectNodes("/b:PositionList/b:Position", Ns(doc)).Count);
			Assert.Equal(900, Sum(doc, "/b:PositionList/b:Position/b:LineTotal"), 2);
			Assert.Equal(900, Value(doc, "/b:PositionList/b:Group[b:ID='LV']/b:LineTotal"), 2);
			Assert.Equal("Gutschrift Restmaterial", doc.SelectSingleNode("//b:Position[b:ID='02.0020']/b:Description", Ns(doc)).InnerText);
		}

		[Fact]
		public void SettingsAreSavedAndLoadedAgain()
		{
			WindowDriver driver = null;
			X86toXR_Dialog dialog = new X86toXR_Dialog();
			using (driver = new WindowDriver(f =>
			{
				X86toXR_Settings settings = WindowDriver.Data(f).Settings;
				settings.PaymentTerms = "14 Tage netto";
				settings.str_VAT = "7";
				settings.Issuer.VATID = "DE555555555";
				// the settings page is open after a complete import, so it can be saved
				WindowDriver.Button(f, "btnSaveSettings").PerformClick();
			}))
				dialog.Execute(Data("invoice.x89"), Out("unused.xml"));

			Assert.Equal(new[] { "Einstellungen speichern?" }, driver.MessageBoxes);
			string folder = Path.Combine(m_Dir, "config", "telvovia", "X86toXR");
			Assert.True(File.Exists(Path.Combine(folder, "X86toXR_Settings.xml")));
			// an unchanged unit table is not copied into the user folder
			Assert.False(File.Exists(Path.Combine(folder, "X86toXR_UnitCodes.xml")));
			X86toXR_Settings loaded = new X86toXR_Settings();
			Assert.True(loaded.Load());
			Assert.Equal("14 Tage netto", loaded.PaymentTerms);
			Assert.Equal(7, loaded.VAT, 2);
			Assert.Equal("DE555555555", loaded.Issuer.VATID);
			Assert.Equal("04011000-1234512345-06", loaded.Recipient.LeitwegID);
			Assert.Equal("H87", loaded.Unitcodes.GetPublicCode("Stk."));
		}
	}
}
