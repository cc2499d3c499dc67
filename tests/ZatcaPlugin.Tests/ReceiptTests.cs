using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.StandIn;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.Properties;
using Xunit;

namespace ZatcaPlugin.Tests
{
    [Collection("plugin")]
    public class ReceiptTests
    {
        private readonly PluginFixture f;
        public ReceiptTests(PluginFixture fixture) { f = fixture; }

        internal static ChequeTask Sale(Order order, bool refund = false) => new ChequeTask
        {
            OrderId = order.Id, OrderNumber = order.Number, ResultSum = 46m, IsRefund = refund, OperationTime = DateTime.Now, OpenTime = DateTime.Now,
            Sales = { new ChequeSale { Name = "Coffee", Code = "C1", Amount = 2, Price = 11.5m, Sum = 23m, Vat = 15 },
                      new ChequeSale { Name = "Cake", Code = "K1", Amount = 1, Price = 23m, Sum = 23m, Vat = 15 } },
            CashPayments = { new ChequePayment { Name = "Cash", Sum = 46m } }
        };

        internal static List<string> Tlv(string qr)
        {
            var data = Convert.FromBase64String(qr);
            var values = new List<string>();
            for (int i = 0; i < data.Length; i += 2 + data[i + 1]) values.Add(Encoding.UTF8.GetString(data, i + 2, data[i + 1]));
            return values;
        }

        [Fact]
        public void PhaseOneReceiptGetsTheQrAndTheOrderItsZatcaId()
        {
            Settings.Default.EnablePhase2 = false;
            Settings.Default.Save();
            var order = f.Host.AddOrder(501);

            var results = f.Host.DoCheque(Sale(order), new CashRegister(1));

            var qr = results.SelectMany(r => r.AfterCheque).Single(d => d.Markup != null).Markup.Descendants("qrcode").Single().Value;
            var values = Tlv(qr);
            Assert.Equal(new[] { "Cafe", "300000000000003" }, values.Take(2));
            Assert.Equal(new[] { "46.00", "6.00" }, values.Skip(3));
            Assert.Equal(order.Id.ToString(), order.ExternalData["zatca_uuid"].Value);
            Assert.Equal(qr, f.Get<IZatcaStorage>().GetQrCode(order.Id));
        }
    }
}
