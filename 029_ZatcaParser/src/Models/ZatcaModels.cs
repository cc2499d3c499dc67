using System.Collections.Generic;

namespace ZatcaParser
{
    /// <summary>Seller data written into every invoice (supplier party, currency, tax scheme).</summary>
    public class ZatcaCommonConfig
    {
        public string Currency { get; set; }
        public string SellerName { get; set; }
        /// <summary>Comma list of party id schemes, e.g. "CRN"; each gets CRNNumber.</summary>
        public string SellerID { get; set; }
        public string CompanyID { get; set; }
        public string CRNNumber { get; set; }
        public string TaxScheme { get; set; }
        public string Country { get; set; }
        public string CountrySubentity { get; set; }
        public string PostalZone { get; set; }
        public string CitySubdivision { get; set; }
        public string CityName { get; set; }
        public string StreetName { get; set; }
        public string BuildingNumber { get; set; }
        public string PlotIdentification { get; set; }
        public bool DebugMode { get; set; }
    }

    /// <summary>Buyer data of a standard (non simplified) note.</summary>
    public class ZatcaCustomerConfig
    {
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string CompanyID { get; set; }
        public string TaxScheme { get; set; }
        public string Country { get; set; }
        public string CountrySubentity { get; set; }
        public string PostalZone { get; set; }
        public string CitySubdivision { get; set; }
        public string CityName { get; set; }
        public string StreetName { get; set; }
        public string BuildingNumber { get; set; }
        public string PlotIdentification { get; set; }
    }

    /// <summary>One sold item; sums include VAT, the Netto/Net values exclude it.</summary>
    public class ZatcaInvoiceLine
    {
        public int Id { get; set; }
        public decimal Amount { get; set; }
        public decimal ResultSum { get; set; }
        public decimal NettoResultSum { get; set; }
        public decimal TaxResultSum { get; set; }
        public decimal TaxPercent { get; set; }
        public string ProductName { get; set; }
        public string ProductNumber { get; set; }
        public decimal Price { get; set; }
        public decimal NetPrice { get; set; }
        public decimal TaxPrice { get; set; }
        public string MeasuringName { get; set; }
        public List<DiscountInvoiceLine> Discounts { get; set; }
        public decimal TaxItemTotalVat { get; set; }
        public string TaxItemKey { get; set; }
    }

    /// <summary>A discount (positive) or increase (negative) on a line.</summary>
    public class DiscountInvoiceLine
    {
        public string Name { get; set; }
        public decimal Sum { get; set; }
        public decimal NettoSum { get; set; }
        public decimal TaxPercent { get; set; }
    }

    public class ZatcaPaymentMean
    {
        /// <summary>UN/ECE 4461 payment means code, e.g. 10 cash, 48 card.</summary>
        public int CodeType { get; set; }
        public string NotePayment { get; set; }
    }

    /// <summary>The cash register's sale and return are simplified (B2C) documents.</summary>
    public enum EnumNoteType
    {
        TaxInvoice,
        SimplifiedTaxInvoice,
        InvoiceDebitNote,
        SimplifiedDebitNote,
        InvoiceCreditNote,
        SimplifiedCreditNote,
        InvoiceSales = SimplifiedTaxInvoice,
        InvoiceReturn = SimplifiedCreditNote,
        InvoiceReturnPrepayment = SimplifiedCreditNote
    }

    public enum EnumZatcaPortalType
    {
        Dev,
        Simulation,
        Prod
    }
}
