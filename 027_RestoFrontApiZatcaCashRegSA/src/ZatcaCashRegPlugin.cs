/*
 * Acts as the plugin entry point. The constructor sets a synchronization context on the calling
 * thread, sets process-wide Json.NET defaults, calls subscribtions.Subscribe() and then starts the
 * UI dispatcher. Dispose releases those subscriptions before shutting the dispatcher down.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.PluginWindows;
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Threading;

namespace Resto.Front.Api.ZatcaCashRegSA
{
    [PluginLicenseModuleId(21069901)]
    public class ZatcaCashRegPlugin : IFrontPlugin, IDisposable
    {
        private readonly CompositeDisposable subscribtions = new CompositeDisposable();

        /// <summary>
        /// A plain SynchronizationContext posts callbacks to the thread pool rather than to one
        /// specific thread.
        /// </summary>
        internal static readonly SynchronizationContext MainSynchronizationContext = new SynchronizationContext();

        public ZatcaCashRegPlugin()
        {
            SynchronizationContext.SetSynchronizationContext(MainSynchronizationContext);

            // Applies to every JsonConvert call in the process that passes no settings of its own,
            // fixing the en-US culture and the date format.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Culture = new CultureInfo("en-US"),
                DateFormatString = "yyyy-MM-ddTHH:mm:ssZ"
            };

            PluginContext.Log.Info("Starting Zatca CashRegister plugin.");
            
            subscribtions.Subscribe();

            PluginContext.Log.Info("Zatca CashRegister plugin started.");
            UIDispatcher.InitializeUiDispatcher();
        }

        public void Dispose()
        {
            subscribtions?.Dispose();
            UIDispatcher.ShutdownUiDispatcher();
            PluginContext.Log.Info("Disposable completed. Plugin closed successful.");
        }
    }
}
