using System;
using System.IO;
using alvoBex.Ubl;
using braveNoHtml.Interfaces.Ubl;
using Xunit;

namespace BraveNoHtml.Tests
{
	// InvoiceDocument.Import through the import definitions shipped beside alvoBex.dll.
	public class InvoiceImportTests
	{
		internal static string Data(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		}

		static IXmlInvoiceDocument Import(string name)
		{
			IXmlInvoiceDocument doc = new InvoiceDocument();
			Assert.True(doc.Import(Data(name)), doc.Messages);
			return doc;
		}

		[Fact]
		public void UblInvoiceTotalsMatchTheLines()
		{
			IXmlInvoiceDocument doc = Import("ubl-invoice.xml");
			Assert.Equal("XRechnung (UBL Invoice)", doc.DocumentDescription);
			Assert.Equal("UBL-1001", doc.Properties.DocNumber);
			Assert.Equal(new DateTime(2024, 3, 15), doc.Properties.DocDate);
			Assert.Equal(30, doc.Properties.DueDays);
			Assert.Equal("Lieferant GmbH", doc.Seller.Name);
			Assert.Equal("DE111111111", doc.Seller.VatId);
			Assert.Equal(2, doc.GetItemCount());
			Assert.Equal(120, doc.Properties.LineTotalAmount, 2);
			Assert.Equal(doc.Properties.LineTotalAmount, doc.CalcItemsTotalNet(), 2);
			Assert.Equal(doc.Properties.TaxBasisTotalAmount, doc.CalcTotalNet(), 2);
			Assert.Equal(doc.Properties.TaxTotalAmount, doc.CalcTotalVat(), 2);
			Assert.Equal(130.90, doc.CalcTotalGross(), 2);
			Assert.Equal(doc.Properties.GrandTotalAmount, doc.CalcTotalGross(), 2);
		}

		[Fact]
		public void CiiInvoiceTotalsMatchTheLinesChargesAndVat()
		{
			IXmlInvoiceDocument doc = Import("cii-invoice.xml");
			Assert.Equal("XRechnung (UN/CEFACT CII)", doc.DocumentDescription);
			Assert.Equal("380", doc.Properties.DocTypeCode);
			Assert.Equal("BST-8", doc.Properties.BuyerOrderReference);
			Assert.Equal("DE222222222", doc.Seller.VatId);
			Assert.Equal("Schule am See", doc.Buyer.Name);
			Assert.Equal(2, doc.GetVatPartCount());
			// the allowance and the logistics charge
			Assert.Equal(2, doc.GetChargeCount());
			Assert.Equal(-2, doc.CalcChargesTotalNet(), 2);
			Assert.Equal(4.5, doc.GetItem(0).UnitPrice, 4);
			Assert.Equal(doc.Properties.TaxBasisTotalAmount, doc.CalcTotalNet(), 2);
			Assert.Equal(doc.Properties.TaxTotalAmount, doc.CalcTotalVat(), 2);
			Assert.Equal(doc.Properties.GrandTotalAmount, doc.CalcTotalGross(), 2);
			Assert.Equal(new DateTime(2024, 3, 30), doc.Properties.PmntDiscDate);
			Assert.Equal(2, doc.Properties.PmntDiscPercent, 2);
			Assert.Contains("Brutto:\t83,27", doc.GetInfo());
		}

		[Fact]
		public void CreditNoteFlipsTheSigns()
		{
			IXmlInvoiceDocument doc = Import("cii-creditnote.xml");
			Assert.Equal("ZUGFeRD / Factur-X (UN/CEFACT CII)", doc.DocumentDescription);
			Assert.Equal(-83.27, doc.Properties.GrandTotalAmount, 2);
			Assert.Equal(-83.27, doc.CalcTotalGross(), 2);
			Assert.Equal(-10, doc.GetItem(0).Quantity, 2);
			Assert.Equal(-45, doc.GetItem(0).NetAmount, 2);
			// the unit price keeps its sign, the allowance becomes positive
			Assert.Equal(4.5, doc.GetItem(0).UnitPrice, 4);
			Assert.Equal(5, doc.GetCharge(0).NetAmount, 2);
			Assert.Equal(19, doc.GetVatPart(0).VatPercent, 2);
		}

		[Fact]
		public void UnsupportedTypeCodeIsRefusedWithTheReason()
		{
			IXmlInvoiceDocument doc = new InvoiceDocument();
			Assert.False(doc.Import(Data("cii-prepayment.xml")));
			Assert.Contains("Nicht unterstützter TypeCode: 386", doc.Messages);
			Assert.Equal(0, doc.GetItemCount());
		}

		[Fact]
		public void FileWithoutDefinitionOrUnreadableIsRefused()
		{
			IXmlInvoiceDocument doc = new InvoiceDocument();
			Assert.False(doc.Import(Data("list.xml")));
			Assert.Contains("Es wurde keine Importdefinition für diese Datei gefunden.", doc.Messages);
			Assert.False(doc.Import(Data("page.html")));
			Assert.NotEqual("", doc.Messages);
		}

		[Fact]
		public void InvoiceBuiltByHandSumsItsParts()
		{
			IXmlInvoiceDocument doc = new InvoiceDocument();
			IXmlInvoiceItem item = doc.AddItem();
			item.Quantity = 3;
			item.UnitPrice = 1.335;
			item.DiscountPercent = 10;
			Assert.Equal(3.61, item.CalcNetAmount(), 2);
			IXmlInvoiceCharge charge = doc.AddCharge();
			charge.NetAmount = 1.39;
			IXmlInvoiceVatPart vat = doc.AddVatPart();
			vat.BaseAmount = 5;
			vat.VatAmount = 0.95;
			Assert.Equal(5, doc.CalcTotalNet(), 2);
			Assert.Equal(5.95, doc.CalcTotalGross(), 2);
			Assert.Null(doc.GetItem(1));
			Assert.Contains("S19\t\t3\t\t\t1,335\t1\t3,61\tn.a.", doc.GetInfo());
		}
	}
}
