/*
 * At start, checks four stored ZATCA credentials when phase 2 is enabled and shows a single error
 * message naming each one that is empty. It then subscribes to the cafe-session-closing
 * notification. When a session closes, it deletes each file directly inside the storage directory
 * one at a time, logging and skipping any file that cannot be removed. Subdirectories are left
 * untouched. The subscription is held in a composite disposable that Dispose releases; StopAsync
 * does not release it.
 */
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.ZatcaCashRegSA.Services
{
    internal class CafeSessionClosingManager : IHostedService, IDisposable
    {
        private readonly SettingsService _settingsService;
        private readonly IKeyContainerManager _keyContainerManager;
        private CompositeDisposable _subscribtions = new CompositeDisposable();

        public CafeSessionClosingManager(SettingsService settingsService, IKeyContainerManager keyContainerManager)
        {
            _settingsService = settingsService;
            _keyContainerManager = keyContainerManager;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Runs before the subscription is added; its return value is ignored.
            CheckCertificate();
            _subscribtions.Add(PluginContext.Notifications.CafeSessionClosing.Subscribe(CafeSessionClosingSubscribe));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        private bool CheckCertificate()
        {
            // With phase 2 off, no credential is checked and nothing is shown.
            if (!_settingsService.EnablePhase2)
            {
                return false;
            }
            // Messages are collected so that all missing items appear in one error popup, joined
            // by spaces. For example, a missing private key and a missing production certificate
            // give two sentences in one message.
            var messages = new List<string>();
            if (string.IsNullOrEmpty(_keyContainerManager.Certificates.ZatcaPrivateKey))
            {
                messages.Add("ZATCA Private key not found.");
            }
            if (string.IsNullOrEmpty(_keyContainerManager.Certificates.ZatcaCsr))
            {
                messages.Add("ZATCA certificate request not found.");
            }
            if (string.IsNullOrEmpty(_keyContainerManager.Certificates.ZatcaCsId))
            {
                messages.Add("ZATCA Compliance certificate not found.");
            }
            if (string.IsNullOrEmpty(_keyContainerManager.Certificates.ZatcaProdId))
            {
                messages.Add("ZATCA Production certificate not found.");
            }
            if (messages.Any())
            {
                PluginContext.Operations.AddErrorMessage(string.Join(" ", messages), "Zatca CR");
            }
            // Returns true whenever phase 2 is enabled, whether or not anything was missing.
            return true;
        }

        private void CafeSessionClosingSubscribe((IReceiptPrinter ReceiptPrinter, IViewManager 
            viewManager) obj)
        {
            PluginContext.Log.Info($"{nameof(CafeSessionClosingSubscribe)} :: stated.");
            // GetFiles lists only top-level files. It throws if the directory does not exist, and
            // because that call is outside the try, the handler then ends without deleting
            // anything.
            var directory = new DirectoryInfo(SettingsService.StoragePath);
            foreach (var file in directory.GetFiles())
            {
                try
                {
                    // The per-file try keeps one locked or protected file from stopping deletion
                    // of the rest.
                    file.Delete();
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"File {file.Name} not deleted", ex);
                }
            }
            // Logged even when some deletions failed.
            PluginContext.Log.Info($"All temporary files deleted.");
            PluginContext.Log.Info($"{nameof(CafeSessionClosingSubscribe)} :: finished.");
        }

        public void Dispose()
        {
            _subscribtions.Dispose();
        }
    }
}
