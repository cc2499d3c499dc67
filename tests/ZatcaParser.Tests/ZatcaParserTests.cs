using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Xunit;
using ZatcaParser;
using ZatcaParser.Dtos;
using ZatcaParser.Extensions;
using ZatcaParser.Invoice;
using ZatcaParser.Properties;

namespace ZatcaParser.Tests
{
    public class ZatcaParserTests
    {
        internal static ZatcaCommonConfig Config => new ZatcaCommonConfig
        {
            Currency = "SAR", SellerName = "Cafe Test", SellerID = "CRN", CompanyID = "300000000000003", CRNNumber = "1010010000",
            TaxScheme = "VAT", Country = "SA", CountrySubentity = "Riyadh", PostalZone = "12345", CitySubdivision = "Olaya",
            CityName = "Riyadh", StreetName = "King Fahd", BuildingNumber = "1234", PlotIdentification = "0000"
        };

        // 2 x 57.50 with 15 % VAT, and one 23.00 item with a 2.30 discount.
        internal static List<ZatcaInvoiceLine> Lines => new List<ZatcaInvoiceLine>
        {
            Line(1, "Coffee", 2, 115m, 57.5m, null),
            Line(2, "Cake", 1, 20.7m, 23m, new DiscountInvoiceLine { Name = "Discount", Sum = 2.3m, NettoSum = 2m, TaxPercent = 15 })
        };

        static ZatcaInvoiceLine Line(int id, string name, decimal amount, decimal sum, decimal price, DiscountInvoiceLine discount) => new ZatcaInvoiceLine
        {
            Id = id, ProductName = name, ProductNumber = "P" + id, Amount = amount, ResultSum = sum, NettoResultSum = sum / 1.15m,
            TaxResultSum = sum - sum / 1.15m, TaxPercent = 15, Price = price, NetPrice = price / 1.15m, TaxPrice = price - price / 1.15m,
            TaxItemKey = "S", TaxItemTotalVat = 15, Discounts = discount == null ? new List<DiscountInvoiceLine>() : new List<DiscountInvoiceLine> { discount }
        };

        static List<ZatcaPaymentMean> Payments => new List<ZatcaPaymentMean> { new ZatcaPaymentMean { CodeType = 10, NotePayment = "Cash" } };

        static XmlNamespaceManager Ns(XmlDocument doc)
        {
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            ns.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            return ns;
        }

        static string Read(XmlDocument doc, string xpath) => doc.SelectSingleNode(xpath, Ns(doc))?.InnerText;
        static decimal Amount(XmlDocument doc, string xpath) => decimal.Parse(Read(doc, xpath), System.Globalization.CultureInfo.InvariantCulture);

        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void SimplifiedInvoiceHoldsLinesTotalsAndVat()
        {
            var doc = new ZatcaInvoice(EnumNoteType.InvoiceSales, Config).GenerateInvoice("ord-1", "Guest", "17", Lines, Payments, false, null, 135.7m);

            Assert.Equal("388", Read(doc, "/*/cbc:InvoiceTypeCode"));
            Assert.Equal("0200000", doc.SelectSingleNode("/*/cbc:InvoiceTypeCode/@name", Ns(doc)).Value);
            Assert.Equal(2, doc.SelectNodes("//cac:InvoiceLine", Ns(doc)).Count);
            Assert.Equal(118.00m, Amount(doc, "//cac:LegalMonetaryTotal/cbc:TaxExclusiveAmount"));
            Assert.Equal(135.70m, Amount(doc, "//cac:LegalMonetaryTotal/cbc:PayableAmount"));
            Assert.Equal(2.00m, Amount(doc, "//cac:LegalMonetaryTotal/cbc:AllowanceTotalAmount"));
            Assert.Equal(17.70m, Amount(doc, "/*/cac:TaxTotal[1]/cbc:TaxAmount"));
            Assert.Equal(118.00m, Amount(doc, "/*/cac:TaxTotal[2]/cac:TaxSubtotal/cbc:TaxableAmount"));
            Assert.Equal("Guest", Read(doc, "//cac:AccountingCustomerParty//cbc:RegistrationName"));
            Assert.Equal("1010010000", Read(doc, "//cac:AccountingSupplierParty//cac:PartyIdentification/cbc:ID"));
            Assert.Null(doc.SelectSingleNode("//cac:BillingReference", Ns(doc)));
        }

        [Theory]
        [InlineData(EnumNoteType.SimplifiedDebitNote, "383")]
        [InlineData(EnumNoteType.InvoiceReturn, "381")]
        public void NotesReferToTheSaleTheyCorrect(EnumNoteType type, string code)
        {
            var doc = new ZatcaInvoice(type, Config).GenerateInvoice("ord-2", null, "18", Lines, Payments, true, null, 135.7m);

            Assert.Equal(code, Read(doc, "/*/cbc:InvoiceTypeCode"));
            Assert.Equal("ord-2S", Read(doc, "//cac:BillingReference/cac:InvoiceDocumentReference/cbc:ID"));
            Assert.Equal("ord-2R", Read(doc, "/*/cac:OrderReference/cbc:ID"));
        }

        [Fact]
        public void PhaseOneQrDecodesToSellerVatTimeTotalAndVat()
        {
            var qr = new ZatcaInvoice(EnumNoteType.InvoiceSales, Config).GenerateQrCodePhase1(Lines, new DateTime(2026, 12, 14, 10, 5, 0));

            var data = Convert.FromBase64String(qr);
            var values = new List<string>();
            for (int i = 0; i < data.Length; i += 2 + data[i + 1])
            {
                Assert.Equal(values.Count + 1, data[i]);
                values.Add(Encoding.UTF8.GetString(data, i + 2, data[i + 1]));
            }
            Assert.Equal(new[] { "Cafe Test", "300000000000003", "2026-12-14T10:05:00Z", "135.70", "17.70" }, values);
        }

        [Fact]
        public void KeyAndCsrCarryTheTaxpayerData()
        {
            var (publicKey, privateKey, csr) = ZatcaSignClass.CsrGenerator(EnumZatcaPortalType.Simulation, "300000000000003", "1-Front|2-Zatca|3-77",
                "300000000000003", "3000000000", "Cafe Test", "SA", "0100", "Riyadh", "Restaurant");

            var request = (Pkcs10CertificationRequest)new PemReader(new System.IO.StringReader(csr.Base64Decode())).ReadObject();
            Assert.True(request.Verify());
            Assert.Contains("CN=300000000000003", request.GetCertificationRequestInfo().Subject.ToString());
            Assert.Equal(publicKey, Convert.ToBase64String(request.GetCertificationRequestInfo().SubjectPublicKeyInfo.GetEncoded()));
            Assert.Contains("PREZATCA-Code-Signing", Encoding.ASCII.GetString(request.GetEncoded()));
            Assert.Contains("1-Front|2-Zatca|3-77", Encoding.UTF8.GetString(request.GetEncoded()));
            Assert.NotEmpty(Convert.FromBase64String(privateKey));
        }

        /// <summary>Onboards against the gateway stand-in and returns (certificate, private key, secret).</summary>
        internal static (string, string, string) Onboard(IUploader uploader, string otp = "123456")
        {
            var (_, key, csr) = ZatcaSignClass.CsrGenerator(EnumZatcaPortalType.Dev, "300000000000003", "1-a|2-b|3-c", "300000000000003", "3000000000", "Cafe Test", "SA", "0100", "Riyadh", "Restaurant");
            var (result, error) = uploader.SendDirectRequest<CsrRequest, CsrResponse>(new CsrRequest(csr, otp));
            Assert.Empty(error.Errors);
            return (result.BinarySecurityToken.Base64Decode(), key, result.Secret);
        }

        [Fact]
        public void UploaderReadsTheGatewaysAnswerAndItsError()
        {
            int port = FreePort();
            using (var gateway = new ZatcaGateway.GatewayServer($"http://127.0.0.1:{port}/e-invoicing"))
            {
                IUploader uploader = new Uploader(serverName: "tests", timeoutSeconds: 10, portalType: EnumZatcaPortalType.Dev, gatewayUrl: gateway.BaseUrl);
                var (cert, _, secret) = Onboard(uploader);
                Assert.False(string.IsNullOrEmpty(secret));
                Assert.Equal("POST", gateway.Requests[0].Method);
                Assert.Equal("developer-portal/compliance", gateway.Requests[0].Path);
                Assert.Equal("V2", gateway.Requests[0].Headers["Accept-Version"]);

                var (result, error) = uploader.SendDirectRequest<CsrRequest, CsrResponse>(new CsrRequest("x", "999999"));
                Assert.Null(result);
                Assert.Equal(HttpStatusCode.BadRequest, error.StatusCode);
                Assert.Equal(new[] { "Invalid-OTP" }, error.Errors);
            }
        }

        [Fact]
        public void SignedInvoiceKeepsItsHashAndQrAndIsReported()
        {
            int port = FreePort();
            using (var gateway = new ZatcaGateway.GatewayServer($"http://127.0.0.1:{port}/e-invoicing"))
            {
                var uploader = new Uploader("tests", 10, EnumZatcaPortalType.Dev, gateway.BaseUrl);
                var (cert, key, secret) = Onboard(uploader);
                var unsigned = new ZatcaInvoice(EnumNoteType.InvoiceSales, Config).GenerateInvoice("9f0c3e2a-1111-2222-3333-444455556666", null, "19", Lines, Payments, false, null, 135.7m);

                var signed = ZatcaSignClass.SignXml(unsigned, cert, key);

                string hash = ZatcaSignClass.ValidateHash(unsigned);
                Assert.Equal(hash, ZatcaSignClass.ValidateHash(signed));
                Assert.True(ZatcaSignClass.ValidateQr(signed));
                var headers = new Dictionary<string, string> { { "Authorization", "Basic " + $"{cert.Base64Encode()}:{secret}".Base64Encode() } };
                var (answer, error) = uploader.SendDirectRequest<ZatcaInvoiceRequest, ZatcaInvoiceResponse>(
                    new ZatcaInvoiceRequest(EnumCommand.Invoice, headers) { InvoiceHash = hash, Uuid = "9f0c3e2a-1111-2222-3333-444455556666", Invoice = signed.OuterXml.Base64Encode() });
                Assert.Empty(error.Errors);
                Assert.Equal("REPORTED", answer.ReportingStatus);

                var tampered = (XmlDocument)signed.Clone();
                tampered.SelectSingleNode("//cac:LegalMonetaryTotal/cbc:PayableAmount", Ns(tampered)).InnerText = "1.00";
                Assert.NotEqual(hash, ZatcaSignClass.ValidateHash(tampered));
                Assert.False(ZatcaSignClass.ValidateQr(tampered));
            }
        }

        [Fact]
        public void TestInvoiceTemplatesAreSimplifiedDocuments()
        {
            foreach (var (template, code) in new[] { (ZatcaResources.Simplified_Invoice, "388"), (ZatcaResources.Simplified_Debit_Note, "383"), (ZatcaResources.Simplified_Credit_Note, "381") })
            {
                var doc = new XmlDocument();
                doc.LoadXml(template.Replace("{SellerID}", ""));
                Assert.Equal(code, Read(doc, "/*/cbc:InvoiceTypeCode"));
                Assert.Contains("{Guid}", template);
            }
        }
    }
}
