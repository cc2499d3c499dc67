using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.StandIn;

namespace Examples
{
    /// <summary>
    /// Plays the cash-register host for the ZATCA plug-in (027): starts the local gateway and e-invoice stand-ins at
    /// the addresses in the plug-in's settings file, loads the plug-in through the stand-in host API and sends it a
    /// sale. "Examples.exe zatcahost [dataDir] [-log]" prints the receipt's QR document and what the stand-ins received.
    /// </summary>
    public static class ZatcaHostExample
    {
        public static int Run(string[] args)
        {
            string dataDirectory = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "zatca-host");
            string pluginFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resto.Front.Api.ZatcaCashRegSA.dll");
            var settings = XDocument.Load(pluginFile + ".config").Descendants("setting").ToDictionary(s => (string)s.Attribute("name"), s => s.Element("value").Value);

            using (var gateway = new ZatcaGateway.GatewayServer(settings["ZatcaGatewayUrl"]))
            using (var service = new EInvoiceService.EInvoiceServer(settings["EInvoiceUrl"]))
            {
                var host = new FrontHost(dataDirectory) { EchoLog = args.Contains("-log") };
                IFrontPlugin plugin = null;
                try
                {
                    plugin = host.Load(pluginFile);
                }
                catch (Exception ex)
                {
                    // Under Mono the constructor's last step, UIDispatcher.InitializeUiDispatcher, cannot load WPF
                    // (PresentationFramework) and throws; by then the container has started its services and registered
                    // the cheque processor, menus and handlers, which stay with the host.
                    var cause = ex.InnerException ?? ex;
                    Console.WriteLine($"plug-in constructor: {cause.GetType().Name}: {cause.Message} {cause.StackTrace?.Split('\n')[0].Trim()}");
                }
                Console.WriteLine($"registered: {host.ChequeProcessorCount} cheque processor(s), plug-ins menu [{string.Join(", ", host.PluginsMenu)}], past-order buttons [{string.Join(", ", host.PastOrderButtons)}]");

                var order = host.AddOrder(101);
                var cheque = new ChequeTask
                {
                    OrderId = order.Id, OrderNumber = order.Number, ResultSum = 46m, OperationTime = DateTime.Now, OpenTime = DateTime.Now,
                    Sales = { new ChequeSale { Name = "Coffee", Code = "C1", Amount = 2, Price = 11.5m, Sum = 23m, Vat = 15 },
                              new ChequeSale { Name = "Cake", Code = "K1", Amount = 1, Price = 23m, Sum = 23m, Vat = 15 } },
                    CashPayments = { new ChequePayment { Name = "Cash", Sum = 46m } }
                };
                var device = new CashRegister(1);
                host.OpenSession(device);
                var results = host.DoCheque(cheque, device);
                foreach (var document in results.SelectMany(r => r.AfterCheque).Where(d => d.Markup != null))
                    Console.WriteLine("receipt: " + document.Markup);
                Console.WriteLine("order external data: " + string.Join(", ", order.ExternalData.Select(e => $"{e.Key}={e.Value.Value}")));
                foreach (var message in host.ErrorMessages.Concat(host.ViewManager.Popups)) Console.WriteLine("message: " + message);
                foreach (var request in gateway.Requests) Console.WriteLine($"gateway: {request.Method} {request.Path} {request.Status}");
                foreach (var request in service.Requests) Console.WriteLine($"e-invoice service: {request}");
                plugin?.Dispose();
                return results.Count > 0 ? 0 : 1;
            }
        }
    }
}
