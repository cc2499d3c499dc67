/*
 * Lazily builds and starts one generic host the first time Instance is read, and exposes its
 * service provider. RegisterServices registers shared singletons, a typed HTTP client and a set of
 * hosted services. Because the constructor calls ServiceHost.Start, every hosted service's
 * StartAsync runs during that first read. GetHostedService finds an already started hosted service
 * by type. CreateService builds a new object whose constructor arguments are resolved from the
 * container. Dispose disposes the host.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Processors;
using Resto.Front.Api.ZatcaCashRegSA.Services;
using Resto.Front.Api.ZatcaCashRegSA.Services.BackgroundSender;
using Resto.Front.Api.ZatcaCashRegSA.Services.ChequeCopyPrinting;
using Resto.Front.Api.ZatcaCashRegSA.Services.CommonConfig;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Resto.Front.Api.ZatcaCashRegSA.Services.Mappers.PaymentTypeMapper;
using Resto.Front.Api.ZatcaCashRegSA.Services.Mappers.VatMapper;
using Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons;
using Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager;
using Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor;
using Resto.Front.Api.ZatcaCashRegSA.Services.XmlDataGenerator;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaQrGeneratorFactory;
using System;
using System.Linq;

namespace Resto.Front.Api.ZatcaCashRegSA
{
    internal class DIContainer : IDisposable
    {
        private bool disposedValue;
        /// <summary>
        /// Set once by Instance and never cleared, not even by Dispose.
        /// </summary>
        private static DIContainer _instance;

        private DIContainer()
        {
            var hostBuilder = Host.CreateDefaultBuilder()
                .ConfigureServices(RegisterServices);
            // Start is synchronous and runs each hosted service's StartAsync in registration
            // order, so construction blocks until all of them have returned.
            ServiceHost = hostBuilder.Build();
            ServiceHost.Start();
        }

        /// <summary>
        /// The first read constructs the container, which builds and starts the host; later reads
        /// return the same object.
        /// </summary>
        internal static DIContainer Instance => _instance ?? (_instance = new DIContainer());

        internal IHost ServiceHost { get; private set; }

        private static void RegisterServices(HostBuilderContext context, IServiceCollection services)
        {
            services.AddSingleton<SettingsService>();
            services.AddSingleton<IZatcaCommonConfigFactory, ZatcaCommonConfigFactory>();
            services.AddSingleton<IZatcaPluginMenu, ZatcaPluginMenu>();
            services.AddSingleton<IZatcaStorage, ZatcaStorage>();
            services.AddSingleton<IShiftDataManager, ShiftDataManager>();
            services.AddSingleton<IVatMapper, VatMapper>();
            services.AddSingleton<IInvoiceLineFactory, InvoiceLineFactory>();
            services.AddSingleton<IXmlDataGenerator, XmlDataGenerator>();
            services.AddSingleton<IZatcaInvoiceFactory, ZatcaInvoiceFactory>();
            services.AddSingleton<IZatcaQrGeneratorFactory, ZatcaQrGeneratorFactory>();
            services.AddSingleton<IPluginMenuActionFactory, PluginMenuActionFactory>();
            services.AddSingleton<ICryptoKeyManager, CryptoKeyManager>();
            services.AddSingleton<IKeyContainerManager, KeyContainerManager>();
            services.AddSingleton<IPaymentTypeMapper, PaymentTypeMapper>();
            services.AddSingleton<IQRStorageManager, QRStorageManager>();
            services.AddSingleton<IDBSizeHandler, DBSizeHandler>();

            services.AddZatcaParser();

            // Registers IEvvoDorClient as a typed client whose HttpClient comes from the HTTP
            // client factory; typed clients are resolved as transient by default.
            services.AddHttpClient<IEvvoDorClient, EvvoDorClient>();

            services.AddHostedService<ZatcaChequeTaskProcessor>();
            services.AddHostedService<PluginMenuButtonsHandler>();
            services.AddHostedService<BackgroundSender>();
            services.AddHostedService<QueueMangerWindow>();
            services.AddHostedService<CafeSessionClosingManager>();
            services.AddHostedService<StorageMaintainer>();
            services.AddHostedService<WarnigMessageService>();
            services.AddSingleton<IStateInfoReporter, StateInfoReporter>();
            // StateInfoReporter is registered once as a singleton and then exposed as a hosted
            // service through a factory, so the instance injected as IStateInfoReporter is the
            // same one the host starts and stops.
            services.AddHostedService(sp => sp.GetRequiredService<IStateInfoReporter>());
            services.AddHostedService<ExternalDataUpdater>();
            services.AddHostedService<ChequeCopyPrintingHandler>();
        }

        public T GetHostedService<T>()
        {
            // Returns the first started hosted service assignable to T. If none matches,
            // FirstOrDefault yields null, which casts to null for a reference type but throws for
            // a non-nullable value type.
            return (T)ServiceHost.Services.GetServices<IHostedService>().FirstOrDefault(s => s is T);
        }

        public T CreateService<T>()
        {
            // Builds a new T on each call instead of fetching a registered instance, resolving its
            // constructor arguments from the singleton's provider.
            return ActivatorUtilities.CreateInstance<T>(Instance.ServiceHost.Services);
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls no-ops.
            if (!disposedValue)
            {
                if (disposing)
                {
                    ServiceHost.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
