/*
 * Runs a periodic background check and shows a warning window when settings are invalid,
 * certificates are missing or backlogs grow. StartAsync starts RunLoop on the thread pool with a
 * token linked to the host's. Each pass calls BackgroundRoutine, logs and swallows any exception,
 * then waits the configured interval. The routine does nothing while warnings are disabled.
 * Otherwise it checks critical conditions first, and only when none hold does it compare storage
 * counts against the thresholds. Each check gathers its lines in a StringBuilder, so a pass shows
 * at most one window.
 */
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.BindingAttributes;
using Resto.Front.Api.Data.Enums.SubSystemNm;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.PluginWindows;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.ZatcaCashRegSA.Services
{
    [BindingConfig(SubSystem.Bootstraper)]
    internal class WarnigMessageService : IHostedService
    {
        private readonly SettingsService _settingsService;
        private readonly IZatcaStorage _zatcaStorage;
        private readonly IKeyContainerManager _keyContainerManager;

        // Constructor
        public WarnigMessageService(SettingsService settingsService, IZatcaStorage zatcaStorage, IKeyContainerManager keyContainerManager)
        {
            _settingsService = settingsService;
            _zatcaStorage = zatcaStorage;
            _keyContainerManager = keyContainerManager;
        }

        // Service management
        CancellationTokenSource _cts = null;

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // The linked source is cancelled either by the host token or by StopAsync, and its
            // token is what RunLoop and the delay observe.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The loop task is not awaited, so StartAsync returns at once; if the token is already
            // cancelled, the loop never starts.
            Task.Run(() => RunLoop(_cts.Token), _cts.Token);
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Only signals cancellation and does not wait for the loop; the null check covers
            // StopAsync being called before StartAsync.
            _cts?.Cancel();
            return Task.CompletedTask;
        }

        async Task RunLoop(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    BackgroundRoutine();
                }
                catch (Exception ex)
                {
                    // Only the message is logged, and the loop carries on to the next pass.
                    PluginContext.Log.DebugError(ex.Message);
                }

                // The interval is read on every pass, so a changed setting applies from the next
                // wait; cancellation throws out of the delay and ends the loop.
                await Task.Delay(TimeSpan.FromMinutes(_settingsService.WarningMessageIntervalMin), ct)
                    .ConfigureAwait(false);
            }
        }

        // Main service routine
        private void BackgroundRoutine()
        {
            PluginContext.Log.StartMethod();

            // While disabled the loop keeps ticking, so re-enabling takes effect on a later pass.
            if (!_settingsService.EnableWarningMessage)
                return;

            // A critical warning suppresses the backlog check for that pass, so the two never show
            // together.
            if (TryShowCriticalWarning())
                return;

            TryShowBacklogWarning();
        }

        /// <summary>
        /// Shows a warning if plugin settings are invalid or certificates are missing.
        /// **Returns** true if a warning was shown.
        /// </summary>
        private bool TryShowCriticalWarning()
        {
            var messageBuilder = new StringBuilder();

            if (!_settingsService.IsValid)
                messageBuilder.AppendLine(Language.InvalidConfigWarning);

            if (!CertificatesRegistered())
                messageBuilder.AppendLine(Language.CertificatesMissingWarning);

            if (messageBuilder.Length <= 0)
                return false;

            // The common closing text is added only after at least one specific line.
            messageBuilder.AppendLine(Language.WarningWindowMessage);
            ShowWarningWindow(messageBuilder.ToString());
            return true;
        }

        private bool CertificatesRegistered()
        {
            var certificates = _keyContainerManager.Certificates;
            // A null certificate container counts as missing, as does a blank id; both ids must be
            // present.
            return !string.IsNullOrWhiteSpace(certificates?.ZatcaCsId)
                && !string.IsNullOrWhiteSpace(certificates?.ZatcaProdId);
        }

        /// <summary>
        /// Shows a warning if the failed-send count or queue size exceeds thresholds.
        /// **Returns** true if a warning was shown.
        /// </summary>
        private bool TryShowBacklogWarning()
        {
            var messageBuilder = new StringBuilder();

            AppendFailedSendsWarning(messageBuilder);
            AppendQueueLengthWarning(messageBuilder);

            if (messageBuilder.Length <= 0)
                return false;

            messageBuilder.AppendLine(Language.WarningWindowMessage);
            ShowWarningWindow(messageBuilder.ToString());
            return true;
        }

        private void AppendFailedSendsWarning(StringBuilder messageBuilder)
        {
            // Example: a 30-minute window at 12:00 gives a cutoff of 11:30, and that cutoff and
            // threshold serve both the order and the e-invoice counts.
            var windowMinutes = _settingsService.FailedOrdersWindowMin;
            var cutoffDate = DateTime.Now - TimeSpan.FromMinutes(windowMinutes);
            var threshold = _settingsService.FailedOrdersThreshold;

            var failedOrdersCount = _zatcaStorage.CountStaleNotFinishedOrders(cutoffDate);
            // These counts warn at the threshold itself, e.g. threshold 5 warns at 5, while the
            // queue check below needs strictly more than its limit.
            if (failedOrdersCount >= threshold)
                messageBuilder.AppendLine(string.Format(Language.ZatcaFailWarning, failedOrdersCount, windowMinutes));

            var failedEInvoiceCount = _zatcaStorage.CountStaleNotSendedEInvoices(cutoffDate);
            if (failedEInvoiceCount >= threshold)
                messageBuilder.AppendLine(string.Format(Language.EInvoicefailWarning, failedEInvoiceCount, windowMinutes));
        }

        private void AppendQueueLengthWarning(StringBuilder messageBuilder)
        {
            var maxQueueLength = _settingsService.QueueLengthThreshold;

            var unfinishedOrdersCount = _zatcaStorage.CountNotFinishedOrders();
            if (unfinishedOrdersCount > maxQueueLength)
                messageBuilder.AppendLine(string.Format(Language.ZatcaQueueWarning, unfinishedOrdersCount));

            var unsentInvoiceCount = _zatcaStorage.CountNotSendedEInvoices();
            if (unsentInvoiceCount > maxQueueLength)
                messageBuilder.AppendLine(string.Format(Language.EInvoiceQueueWarning, unsentInvoiceCount));
        }

        private static void ShowWarningWindow(string message)
        {
            UIDispatcher.ShowWindow<WarningMessageView, WarningMessageArgs, object>(new WarningMessageArgs
            {
                Title = Language.WarningWindowTitle,
                Message = message
            });
        }
    }
}
