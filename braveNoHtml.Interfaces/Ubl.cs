using System;
using System.Runtime.InteropServices;

namespace braveNoHtml.Interfaces.Ubl
{
	/// <summary>An e-invoice (XRechnung/ZUGFeRD, UBL or CII): import, lists and totals.</summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IXmlInvoiceDocument
	{
		string DocumentDescription { get; }
		string DocumentProfile { get; }
		string Messages { get; }
		IXmlInvoiceProperties Properties { get; }
		IXmlInvoiceAddress Seller { get; }
		IXmlInvoiceAddress Buyer { get; }

		int GetItemCount();
		IXmlInvoiceItem GetItem(int nIndex);
		IXmlInvoiceItem AddItem();
		int GetChargeCount();
		IXmlInvoiceCharge GetCharge(int nIndex);
		IXmlInvoiceCharge AddCharge();
		int GetVatPartCount();
		IXmlInvoiceVatPart GetVatPart(int nIndex);
		IXmlInvoiceVatPart AddVatPart();

		string GetInfo();
		double CalcItemsTotalNet();
		double CalcChargesTotalNet();
		double CalcTotalVat();
		double CalcTotalNet();
		double CalcTotalGross();
		bool Import(string bsFileName);
	}

	/// <summary>The document fields, payment terms and stated totals of an invoice.</summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IXmlInvoiceProperties
	{
		string DocNumber { get; set; }
		string DocName { get; set; }
		string DocTypeCode { get; set; }
		DateTime DocDate { get; set; }
		string bsDocDate { get; set; }
		DateTime DueDate { get; set; }
		string bsDueDate { get; set; }
		int DueDays { get; }
		DateTime PmntDiscDate { get; set; }
		string bsPmntDiscDate { get; set; }
		int PmntDiscDays { get; }
		double PmntDiscBase { get; set; }
		double PmntDiscPercent { get; set; }
		string BuyerReference { get; set; }
		string BuyerOrderReference { get; set; }
		double LineTotalAmount { get; set; }
		double ChargeTotalAmount { get; set; }
		double AllowanceTotalAmount { get; set; }
		double TaxBasisTotalAmount { get; set; }
		double TaxTotalAmount { get; set; }
		double GrandTotalAmount { get; set; }
		double PrepaidAmount { get; set; }
		double PayableAmount { get; }
	}

	/// <summary>Seller or buyer.</summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IXmlInvoiceAddress
	{
		string Id { get; set; }
		string Name { get; set; }
		string Street { get; set; }
		string ZipCode { get; set; }
		string City { get; set; }
		string Contact { get; set; }
		string VatId { get; set; }
		string GetInfo();
	}

	/// <summary>An invoice line.</summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IXmlInvoiceItem
	{
		string LineNo { get; set; }
		string ProductNo { get; set; }
		string Description { get; set; }
		double Quantity { get; set; }
		string UnitCode { get; set; }
		double UnitPrice { get; set; }
		double UnitPricePerQuantity { get; set; }
		double DiscountPercent { get; set; }
		double DiscountAmount { get; set; }
		double NetAmount { get; set; }
		string VatCategory { get; set; }
		double VatPercent { get; set; }
		string VatCode { get; }
		double CalcNetAmount();
		double CalcUnitPrice();
		string GetInfo();
	}

	/// <summary>A charge (positive) or allowance (negative) on document level.</summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IXmlInvoiceCharge
	{
		string Description { get; set; }
		double NetAmount { get; set; }
		string VatCategory { get; set; }
		double VatPercent { get; set; }
		string VatCode { get; }
		string GetInfo();
	}

	/// <summary>The VAT breakdown of one category and rate.</summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IXmlInvoiceVatPart
	{
		string Description { get; set; }
		double BaseAmount { get; set; }
		double VatAmount { get; set; }
		string VatCategory { get; set; }
		double VatPercent { get; set; }
		string VatCode { get; }
		string GetInfo();
	}
}
