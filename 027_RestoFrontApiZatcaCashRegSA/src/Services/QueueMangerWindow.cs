/*
 * When phase 2 is enabled at start, adds a "Zatca CR queue" entry to the plugins menu. The entry
 * opens the queue window on the UI dispatcher and hands it the storage and the uploader. The
 * setting is read only in StartAsync, so changing it later neither adds nor removes the button.
 * Dispose removes the button through the composite disposable that holds it.
 */
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.PluginWindows;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.Services
{
    internal class QueueMangerWindow : IHostedService, IDisposable
    {
        private readonly CompositeDisposable subscribtions = new CompositeDisposable();
        private readonly IUploader _uploader;
        private readonly IZatcaStorage _zatcaStorage;
        private readonly SettingsService _settingsService;

        public QueueMangerWindow(IUploader uploader, IZatcaStorage zatcaStorage, SettingsService settingsService)
        {
            _uploader = uploader;
            _zatcaStorage = zatcaStorage;
            _settingsService = settingsService;
        }
        
        public Task StartAsync(CancellationToken cancellationToken)
        {
            if (_settingsService.EnablePhase2)
            {
                subscribtions.Add(PluginContext.Operations.AddButtonToPluginsMenu("Zatca CR queue", QueueWindowSceen));
            }
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        private void QueueWindowSceen((IViewManager ViewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            // The window receives its data through properties; the view manager and printer passed
            // with the menu click are not used.
            UIDispatcher.ShowWindow<QueueView, QueueMvcProperties, object>(new QueueMvcProperties
            {
                Context = _zatcaStorage,
                Uploader = _uploader
            });
        }

        public void Dispose()
        {
            subscribtions.Dispose();
        }
    }
}
