/*
 * Converts each cheque sale into an invoice line, splitting VAT-inclusive amounts into net and tax
 * parts at the rate the VAT mapper gives for that sale. Sales with a zero sum are skipped, kept
 * lines are numbered from 1, and each line carries the increase and discount entries built by
 * GetDiscounts.
 */
using System.Collections.Generic;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.ZatcaCashRegSA.Services.Mappers.VatMapper;
using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory
{
    internal class InvoiceLineFactory : IInvoiceLineFactory
    {
        private readonly IVatMapper _vatMapper;
        public InvoiceLineFactory(IVatMapper vatMapper) 
        {
            _vatMapper = vatMapper;
        }

        public IEnumerable<ZatcaInvoiceLine> GenerateInvoiceLines(ChequeTask chequeTask)
        {
            var invoiceLineId = 1;
            var invoiceLines = new List<ZatcaInvoiceLine>();

            foreach (var sale in chequeTask.Sales)
            {
                // A null Sum does not equal 0, so that sale is kept and treated as 0 below.
                if (sale.Sum == 0)
                    continue;

                var taxPercent = _vatMapper.GetDefaultTax(sale.Vat);
                var taxItem = _vatMapper.GetDefaultTaxItem(sale.Vat);
                var subtotal = sale.Sum ?? 0M;
                var unitPrice = sale.Price ?? 0M;
                // Gross to net: a sum of 115 at 15% gives 115 / 1.15 = 100 net and 15 tax; the
                // unit price is split the same way.
                var nettoSum = subtotal / (1M + (taxPercent / 100));
                var nettoUnitPrice = unitPrice / (1M + (taxPercent / 100));

                var productName = sale.Name;
                var productCode = sale.Code;
                var unitOfMeasurement = "EA";

                var discountLines = GetDiscounts(sale, taxPercent);

                invoiceLines.Add(new ZatcaInvoiceLine()
                {
                    Id = invoiceLineId,
                    Amount = sale.Amount ?? 0M,
                    ResultSum = subtotal,
                    NettoResultSum = nettoSum,
                    TaxResultSum = subtotal - nettoSum,
                    TaxPercent = taxPercent,
                    ProductName = productName,
                    ProductNumber = productCode,
                    Price = unitPrice,
                    NetPrice = nettoUnitPrice,
                    TaxPrice = unitPrice - nettoUnitPrice,
                    MeasuringName = unitOfMeasurement,
                    Discounts = discountLines,
                    TaxItemTotalVat = taxItem.TotalVat,
                    TaxItemKey = taxItem.Key
                });

                invoiceLineId += 1;
            }

            return invoiceLines;
        }

        private static List<DiscountInvoiceLine> GetDiscounts(ChequeSale sale, decimal taxPercent) 
        {
            var discountLines = new List<DiscountInvoiceLine>();

            // Increase amounts are stored negated; e.g. 23 at 15% gives Sum -23 and NettoSum -20.
            if (sale.IncreaseSum.GetValueOrDefault() > 0M)
            {
                var netTips = sale.IncreaseSum.GetValueOrDefault() / (1M + (taxPercent / 100M));

                discountLines.Add(new DiscountInvoiceLine()
                {
                    Name = "Increase",
                    Sum = -sale.IncreaseSum.GetValueOrDefault(),
                    NettoSum = -netTips,
                    TaxPercent = taxPercent
                });
            }

            if (sale.DiscountSum.GetValueOrDefault() > 0M) 
            {   
                // A discount stays positive; e.g. 11.5 at 15% gives NettoSum 10.
                var netDiscount = sale.DiscountSum.GetValueOrDefault() / (1M + (taxPercent / 100M));

                discountLines.Add(new DiscountInvoiceLine()
                {
                    Name = "Discount",
                    Sum = sale.DiscountSum.GetValueOrDefault(),
                    NettoSum = netDiscount,
                    TaxPercent = taxPercent
                });
            }
            
            // Empty when neither amount is positive.
            return discountLines;
        }
    }
}
