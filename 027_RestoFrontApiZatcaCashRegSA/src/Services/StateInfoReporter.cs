/*
 * Counts network errors and failed order sends, and a background loop periodically reports one
 * overall health flag. After each report both counters are reset, so each report covers only the
 * last interval. Other services call AddNetworkError and SendOrderStatus, and SendOrderStatus also
 * sends a per-order record at once. Health is good only when neither counter was raised since the
 * previous report and both certificate dates lie in the future. StartAsync starts the loop, and a
 * token source linked to the host's token cancels it.
 */
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor;
using Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.ZatcaCashRegSA.Services
{
    internal class StateInfoReporter : IStateInfoReporter, IHostedService
    {
        /// <summary>
        /// Changed only through Interlocked; volatile lets the reporting thread read current values
        /// without a lock.
        /// </summary>
        private volatile int _networkErrorCounter;
        private volatile int _senderErrorCounter;
        private readonly TimeSpan _statusCheckDelay;
        private readonly SettingsService _settingsService;
        private readonly IEvvoDorClient _evvoDorClient;
        private readonly IKeyContainerManager _keyContainerManager;
        private CancellationTokenSource _cancellationTokenSource;

        public StateInfoReporter(SettingsService settingsService,
                                 IEvvoDorClient evvoDorClient,
                                 IKeyContainerManager keyContainerManager)
        {
            _settingsService = settingsService;
            _evvoDorClient = evvoDorClient;
            _keyContainerManager = keyContainerManager;
            // Read once at construction, so a new interval setting takes effect only when the
            // service is created again. A value of 0 makes Task.Delay complete at once, so reports
            // are sent back to back.
            _statusCheckDelay = TimeSpan.FromMinutes(_settingsService.HelthCheckIntervalMin);
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The loop runs on a thread-pool task that is not awaited, so StartAsync returns at
            // once.
            Task.Run(() => BackgroundRoutine(_cancellationTokenSource.Token), _cancellationTokenSource.Token);
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            return Task.CompletedTask;
        }

        private async Task BackgroundRoutine(CancellationToken cToken)
        {
            while (!cToken.IsCancellationRequested)
            {
                try
                {
                    ReportPluginStatus();
                }
                catch (Exception ex)
                {
                    PluginLog.DebugError(PluginContext.Log, "Plugin status report failed", ex);
                }
                // The first report goes out immediately on start, and the delay follows each
                // report. Cancelling during the wait makes Task.Delay throw TaskCanceledException,
                // which ends the task.
                await Task.Delay(_statusCheckDelay, cToken);
            }
        }

        private void ReportPluginStatus()
        {
            var orderStatusOk = _networkErrorCounter <= 0;
            var senderStatusOk = _senderErrorCounter <= 0;
            // A missing or unreadable certificate yields DateTime.MinValue, which fails this
            // comparison.
            var certStatusOk = SertificateStates().All(e => e.Value > DateTime.Now);

            var pluginStatus = orderStatusOk && senderStatusOk && certStatusOk;

            _evvoDorClient.SendPluginStatus(pluginStatus);
            // Reset after sending so the next report starts from zero; increments made after the
            // reads above are cleared with them.
            Interlocked.Exchange(ref _networkErrorCounter, 0);
            Interlocked.Exchange(ref _senderErrorCounter, 0);
        }

        public void AddNetworkError()
        {
            Interlocked.Increment(ref _networkErrorCounter);
        }

        /// <summary>
        /// A failed send raises the sender counter, so the next periodic health flag is false. A
        /// status record is sent on every call, whether the send succeeded or not.
        /// </summary>
        public void SendOrderStatus(bool success)
        {
            if (!success)
            {
                Interlocked.Increment(ref _senderErrorCounter);
            }

            // With no compliance certificate, the expiry field is DateTime.MinValue formatted,
            // giving 0001-01-01T00:00:00Z.
            var orderStatusData = new OrderStatusData
            {
                Name = PluginContext.Operations.GetHostTerminalsGroup().Name,
                FrontVersion = PluginContext.Integration.GetApplicationVersion(),
                PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                LastFiscalizationStatus = success.ToString(),
                FiscalizationTokenExpires = GetExpirationDate(_keyContainerManager.Certificates?.ZatcaCsId)
                    .ToString("yyyy-MM-ddTHH:mm:ssZ")
            };
            _evvoDorClient.SendOrderStatus(orderStatusData);
        }

        private Dictionary<string, DateTime> SertificateStates()
        {
            return new Dictionary<string, DateTime>
            {
                { "Compliance CSID", GetExpirationDate(_keyContainerManager.Certificates?.ZatcaCsId) },
                { "Production CSID", GetExpirationDate(_keyContainerManager.Certificates?.ZatcaProdId) }
            };
        }

        /// <summary>
        /// Returns DateTime.MinValue for a blank certificate or when reading fails; otherwise takes
        /// the date from GetIssueDateCertificate.
        /// </summary>
        private DateTime GetExpirationDate(string certificate)
        {
            if (string.IsNullOrWhiteSpace(certificate))
            {
                return DateTime.MinValue;
            }

            try
            {
                return _keyContainerManager.GetIssueDateCertificate(certificate);
            }
            catch (Exception ex)
            {
                PluginLog.DebugWarn(PluginContext.Log, $"Certificate expiration date could not be read: {ex.Message}");
                return DateTime.MinValue;
            }
        }
    }
}
