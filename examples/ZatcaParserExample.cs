using System;
using System.Collections.Generic;
using System.IO;
using ZatcaParser;
using ZatcaParser.Dtos;
using ZatcaParser.Extensions;
using ZatcaParser.Invoice;

namespace Examples
{
    /// <summary>
    /// The invoice library (029) as the plug-in calls it: "Examples.exe zatcaparser [gatewayUrl] [out.xml]" builds a
    /// simplified invoice from two lines and a cash payment, prints its phase-1 QR, gets a certificate for a new key
    /// and CSR from the gateway (the local stand-in started at gatewayUrl, default http://127.0.0.1:8091/e-invoicing),
    /// signs the invoice, checks its hash and QR, reports it and writes the signed XML.
    /// </summary>
    public static class ZatcaParserExample
    {
        public static int Run(string[] args)
        {
            string gatewayUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:8091/e-invoicing";
            string output = args.Length > 1 ? args[1] : "invoice.xml";
            var config = new ZatcaCommonConfig
            {
                Currency = "SAR", SellerName = "Cafe", SellerID = "CRN", CompanyID = "300000000000003", CRNNumber = "1010010000", TaxScheme = "VAT",
                Country = "SA", CountrySubentity = "Riyadh Region", PostalZone = "12345", CitySubdivision = "Olaya", CityName = "Riyadh",
                StreetName = "King Fahd Road", BuildingNumber = "1234", PlotIdentification = "0000"
            };
            var lines = new List<ZatcaInvoiceLine>
            {
                new ZatcaInvoiceLine { Id = 1, ProductName = "Coffee", ProductNumber = "C1", Amount = 2, Price = 11.5m, NetPrice = 10m, TaxPrice = 1.5m, ResultSum = 23m, NettoResultSum = 20m, TaxResultSum = 3m, TaxPercent = 15, TaxItemKey = "S", TaxItemTotalVat = 15, Discounts = new List<DiscountInvoiceLine>() },
                new ZatcaInvoiceLine { Id = 2, ProductName = "Cake", ProductNumber = "K1", Amount = 1, Price = 23m, NetPrice = 20m, TaxPrice = 3m, ResultSum = 23m, NettoResultSum = 20m, TaxResultSum = 3m, TaxPercent = 15, TaxItemKey = "S", TaxItemTotalVat = 15, Discounts = new List<DiscountInvoiceLine>() }
            };
            var invoice = new ZatcaInvoice(EnumNoteType.InvoiceSales, config);
            Console.WriteLine("phase-1 QR: " + invoice.GenerateQrCodePhase1(lines, DateTime.Now));
            string uuid = Guid.NewGuid().ToString();
            var unsigned = invoice.GenerateInvoice(uuid, null, "1", lines, new List<ZatcaPaymentMean> { new ZatcaPaymentMean { CodeType = 10, NotePayment = "Payment" } }, false, null, 46m);

            using (new ZatcaGateway.GatewayServer(gatewayUrl))
            {
                var uploader = new Uploader("example", 30, EnumZatcaPortalType.Dev, gatewayUrl);
                var (_, privateKey, csr) = ZatcaSignClass.CsrGenerator(EnumZatcaPortalType.Dev, config.CompanyID, "1-Example|2-Zatca|3-1", config.CompanyID, "3000000000", config.SellerName, "SA", "0100", "Riyadh", "Restaurant");
                var (certificate, error) = uploader.SendDirectRequest<CsrRequest, CsrResponse>(new CsrRequest(csr, "123456"));
                if (certificate == null)
                {
                    Console.WriteLine("gateway: " + string.Join("; ", error.Errors));
                    return 1;
                }
                string cert = certificate.BinarySecurityToken.Base64Decode();
                var signed = ZatcaSignClass.SignXml(unsigned, cert, privateKey);
                string hash = ZatcaSignClass.ValidateHash(unsigned);
                Console.WriteLine($"hash {hash} kept after signing: {hash == ZatcaSignClass.ValidateHash(signed)}, QR valid: {ZatcaSignClass.ValidateQr(signed)}");
                var headers = new Dictionary<string, string> { { "Authorization", "Basic " + $"{cert.Base64Encode()}:{certificate.Secret}".Base64Encode() } };
                var (answer, reportError) = uploader.SendDirectRequest<ZatcaInvoiceRequest, ZatcaInvoiceResponse>(
                    new ZatcaInvoiceRequest(EnumCommand.Compliance, headers) { InvoiceHash = hash, Uuid = uuid, Invoice = signed.OuterXml.Base64Encode() });
                Console.WriteLine("compliance check: " + (answer?.ReportingStatus ?? string.Join("; ", reportError.Errors)));
                File.WriteAllText(output, signed.OuterXml);
                Console.WriteLine("signed invoice: " + Path.GetFullPath(output));
                return answer?.ReportingStatus == "REPORTED" ? 0 : 1;
            }
        }
    }
}
