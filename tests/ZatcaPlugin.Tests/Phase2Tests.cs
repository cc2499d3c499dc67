using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.StandIn;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.Properties;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Xunit;

namespace ZatcaPlugin.Tests
{
    /// <summary>Phase 2: signed invoices queued at the receipt, then reported by the background sender.</summary>
    [Collection("plugin")]
    public class Phase2Tests
    {
        private readonly PluginFixture f;
        public Phase2Tests(PluginFixture fixture)
        {
            f = fixture;
            f.Onboard();
            Settings.Default.EnablePhase2 = true;
            Settings.Default.Save();
        }

        private Order Cheque(bool refund = false)
        {
            var order = f.Host.AddOrder(new Random().Next(1000, 9999));
            var results = f.Host.DoCheque(ReceiptTests.Sale(order, refund), new CashRegister(1));
            Assert.NotNull(results.SelectMany(r => r.AfterCheque).Single(d => d.Markup != null).Markup);
            return order;
        }

        private void Send() => PluginFixture.Tick(f.Hosted<Resto.Front.Api.ZatcaCashRegSA.Services.BackgroundSender.BackgroundSender>(), "BackgroundRoutine");

        private ZatcaGateway.GatewayServer.Received Reported(Guid orderId) =>
            f.Gateway.Requests.LastOrDefault(r => r.Path.EndsWith("invoices/reporting/single") && (string)JObject.Parse(r.Body)["uuid"] == orderId.ToString());

        private static XmlDocument Invoice(ZatcaGateway.GatewayServer.Received request)
        {
            var doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String((string)JObject.Parse(request.Body)["invoice"])));
            return doc;
        }

        [Fact]
        public void ReceiptCarriesTheSignedQrAndQueuesTheInvoice()
        {
            var order = Cheque();

            string qr = f.Get<IZatcaStorage>().GetQrCode(order.Id);
            var values = ReceiptTests.Tlv(qr);
            Assert.Equal(9, values.Count);
            Assert.Equal(46m, decimal.Parse(values[3], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Contains(f.Get<IZatcaStorage>().GetNotFinishedOrders(), o => o.OrderId == order.Id);
        }

        [Fact]
        public void SenderReportsTheQueueAndForwardsTheEInvoice()
        {
            var order = Cheque();

            Send();

            Assert.Equal(200, Reported(order.Id).Status);
            Assert.DoesNotContain(f.Get<IZatcaStorage>().GetNotFinishedOrders(), o => o.OrderId == order.Id);
            var forwarded = f.Service.Orders.Values.Single(o => (string)o["zatca_uuid"] == order.Id.ToString());
            Assert.Equal("REPORTED", (string)JObject.Parse((string)forwarded["zatca_response"])["ReportingStatus"]);
            Assert.Contains(f.Service.TerminalStatus, s => s.Contains("\"last_fiscalization_status\":\"True\""));
        }

        [Fact]
        public void RefundIsReportedAsCreditNoteForTheSale()
        {
            var order = Cheque(refund: true);

            Send();

            var invoice = Invoice(Reported(order.Id));
            var ns = new XmlNamespaceManager(invoice.NameTable);
            ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            ns.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            Assert.Equal("381", invoice.SelectSingleNode("/*/cbc:InvoiceTypeCode", ns).InnerText);
            Assert.Equal(order.Id + "S", invoice.SelectSingleNode("//cac:BillingReference//cbc:ID", ns).InnerText);
        }

        [Fact]
        public void RejectedInvoiceStopsRetryingUntilTheMenuResetsIt()
        {
            Settings.Default.CompanyID = "311111111111113"; // not the VAT number the certificate was issued for
            Settings.Default.Save();
            var order = Cheque();
            try
            {
                Send();
                var rejected = Reported(order.Id);
                Assert.Equal(400, rejected.Status);
                Assert.DoesNotContain(f.Get<IZatcaStorage>().GetNotFinishedOrders(), o => o.OrderId == order.Id);
                Send();
                Assert.Same(rejected, Reported(order.Id));
            }
            finally
            {
                Settings.Default.CompanyID = "300000000000003";
                Settings.Default.Save();
            }

            Assert.Equal(new[] { $"OK Zatca CR: {Language.OrderRetryResetSuccess}" }, f.Menu(Language.ResetOrderRetry));
            Send();
            Assert.Equal(200, Reported(order.Id).Status);
        }

        [Fact]
        public void QrSyncSendsStoredCodesAndReceiptCopiesGetThem()
        {
            var order = Cheque();
            Send();
            string qr = f.Get<IZatcaStorage>().GetQrCode(order.Id);
            Assert.Equal(qr, f.Service.QrCodes[order.Id.ToString()]);

            f.Host.ClickPastOrderButton("Add QR to receipt", order.Id);
            var copy = f.Host.FormatDocument(order.Id, new Resto.Front.Api.Data.Print.Document { Markup = new System.Xml.Linq.XElement("doc") });
            Assert.Equal(qr, copy.Markup.Descendants("qrcode").Single().Value);

            f.Host.ChangeScreen("orders");
            var next = f.Host.FormatDocument(order.Id, new Resto.Front.Api.Data.Print.Document { Markup = new System.Xml.Linq.XElement("doc") });
            Assert.Empty(next.Markup.Descendants("qrcode"));
        }
    }
}
