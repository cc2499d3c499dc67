using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.StandIn;
using Resto.Front.Api.ZatcaCashRegSA;
using Resto.Front.Api.ZatcaCashRegSA.Properties;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Xunit;

namespace ZatcaPlugin.Tests
{
    /// <summary>
    /// The plug-in's container as DIContainer registers it, started in the stand-in host against the local gateway
    /// and e-invoice stand-ins. The CNG key store cannot run under Mono, so the one key manager is an in-memory AES key.
    /// </summary>
    public sealed class PluginFixture : IDisposable
    {
        public FrontHost Host { get; }
        public ZatcaGateway.GatewayServer Gateway { get; }
        public EInvoiceService.EInvoiceServer Service { get; }
        public IHost Container { get; }

        public PluginFixture()
        {
            string data = Path.Combine(Path.GetTempPath(), "zatca-plugin-tests-" + Guid.NewGuid().ToString("N"));
            Host = new FrontHost(data);
            Gateway = new ZatcaGateway.GatewayServer($"http://127.0.0.1:{FreePort()}/e-invoicing");
            Service = new EInvoiceService.EInvoiceServer($"http://127.0.0.1:{FreePort()}");
            Settings.Default.Reset();
            Settings.Default.ZatcaGatewayUrl = Gateway.BaseUrl;
            Settings.Default.EInvoiceUrl = Service.BaseUrl;
            Settings.Default.Save();

            var register = typeof(ZatcaCashRegPlugin).Assembly.GetType("Resto.Front.Api.ZatcaCashRegSA.DIContainer").GetMethod("RegisterServices", BindingFlags.NonPublic | BindingFlags.Static);
            Container = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
                .ConfigureServices((context, services) =>
                {
                    register.Invoke(null, new object[] { context, services });
                    services.AddSingleton<ICryptoKeyManager, MemoryKeyManager>();
                })
                .Build();
            // The size guard opens the first context, which applies the migrations before the services use the database.
            Get<Resto.Front.Api.ZatcaCashRegSA.DAL.IDBSizeHandler>().CheckDBSizeState(out _);
            Container.Start();
        }

        public T Get<T>() => Container.Services.GetService<T>();

        /// <summary>Popups and gateway calls of the onboarding run through the plug-ins menu (done once).</summary>
        public List<string> OnboardingPopups { get; private set; }
        public List<string> OnboardingCalls { get; private set; }

        /// <summary>Key + CSR, then compliance and production certificates with the portal's OTP, as the staff do.</summary>
        public void Onboard()
        {
            lock (this)
            {
                if (OnboardingPopups != null) return;
                int calls = Gateway.Requests.Count;
                Host.ViewManager.Popups.Clear();
                Host.ViewManager.ChooserAnswers.Enqueue(Language.CreatePrivateKeyAndRequest);
                Host.ViewManager.ChooserAnswers.Enqueue(Language.CreateComplianceAndProductionCertificates);
                Host.ViewManager.InputAnswers.Enqueue(Gateway.Otp);
                Host.ClickPluginsMenu("Zatca CR");
                OnboardingPopups = Host.ViewManager.Popups.ToList();
                OnboardingCalls = Gateway.Requests.Skip(calls).Select(r => $"{r.Method} {r.Path} {r.Status}").ToList();
            }
        }

        /// <summary>Opens the plug-ins menu and picks one item; the OTP, if given, answers the dialog.</summary>
        public List<string> Menu(string item, string otp = null)
        {
            Host.ViewManager.Popups.Clear();
            Host.ViewManager.ChooserAnswers.Enqueue(item);
            if (otp != null) Host.ViewManager.InputAnswers.Enqueue(otp);
            Host.ClickPluginsMenu("Zatca CR");
            return Host.ViewManager.Popups.ToList();
        }

        public T Hosted<T>() => (T)Container.Services.GetServices<IHostedService>().First(s => s is T);

        /// <summary>Runs a private method of a plug-in service, as its timer does.</summary>
        public static object Tick(object service, string method) => service.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Container.StopAsync().Wait();
            Gateway.Dispose();
            Service.Dispose();
            try { Directory.Delete(Host.DataDirectory, true); } catch (IOException) { }
        }

        private sealed class MemoryKeyManager : ICryptoKeyManager
        {
            private readonly Aes aes = Aes.Create();
            public byte[] Encrypt(byte[] data) => aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
            public byte[] Decrypt(byte[] data) => aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
        }
    }

    [CollectionDefinition("plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture> { }
}
