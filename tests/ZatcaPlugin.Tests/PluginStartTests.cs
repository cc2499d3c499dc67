using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api;
using Resto.Front.Api.StandIn;
using Resto.Front.Api.ZatcaCashRegSA;
using Resto.Front.Api.ZatcaCashRegSA.Properties;
using Xunit;

namespace ZatcaPlugin.Tests
{
    /// <summary>The plug-in's own start: the host creates ZatcaCashRegPlugin, whose constructor builds and starts DIContainer.</summary>
    [Collection("plugin")]
    public class PluginStartTests
    {
        private readonly PluginFixture f;
        public PluginStartTests(PluginFixture fixture) { f = fixture; }

        [Fact]
        public void ThePluginsOwnStartRegistersWithTheHostAndPutsTheQrOnASale()
        {
            Settings.Default.EnablePhase2 = false;
            Settings.Default.Save();
            var host = new FrontHost(Path.Combine(Path.GetTempPath(), "zatca-plugin-start-" + Guid.NewGuid().ToString("N")));
            try
            {
                // Under Mono the constructor's last step, UIDispatcher.InitializeUiDispatcher, cannot load WPF
                // (PresentationFramework) and throws; DIContainer has started and registered everything with the host by then.
                try { host.Load(typeof(ZatcaCashRegPlugin).Assembly.Location); }
                catch (TargetInvocationException ex) when (ex.InnerException is FileNotFoundException) { }

                Assert.Equal(1, host.ChequeProcessorCount);
                Assert.Single(host.PluginsMenu);
                Assert.Single(host.PastOrderButtons);
                var order = host.AddOrder(901);
                var results = host.DoCheque(ReceiptTests.Sale(order), new CashRegister(1));
                var qr = results.SelectMany(r => r.AfterCheque).Single(d => d.Markup != null).Markup.Descendants("qrcode").Single().Value;
                Assert.Equal("46.00", ReceiptTests.Tlv(qr)[3]);
                Assert.Equal(order.Id.ToString(), order.ExternalData["zatca_uuid"].Value);
            }
            finally
            {
                try
                {
                    DIContainer.Instance.ServiceHost.StopAsync().Wait();
                    DIContainer.Instance.Dispose();
                }
                finally
                {
                    // The stand-in host fills PluginContext when it is made: hand it back to the fixture's host.
                    foreach (var property in typeof(PluginContext).GetProperties()) property.SetValue(null, f.Host);
                    try { Directory.Delete(host.DataDirectory, true); } catch (IOException) { }
                }
            }
        }
    }
}
