/*
 * Hosted background service that periodically purges old data and compacts the plugin database.
 * StartAsync launches a loop on the thread pool and returns at once. StopAsync cancels the loop
 * through a token linked to the host's start token. Each pass deletes completed, sent orders and
 * sent or old QR records older than the retention window, then shrinks the file. An exception is
 * logged, and the loop then waits the maintenance interval before the next pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;

namespace Resto.Front.Api.ZatcaCashRegSA.DAL;

internal class StorageMaintainer : IHostedService
{
    private CancellationTokenSource _cts = null!;

    private readonly SettingsService _settingsService;
    private readonly IZatcaStorage _zatcaStorage;
    private readonly TimeSpan ClearOrdersInterval;

    public StorageMaintainer(SettingsService settingsService, IZatcaStorage zatcaStorage)
    {
        _settingsService = settingsService;
        _zatcaStorage = zatcaStorage;
        // Retention is read once here, so later changes are not seen by this instance; the delay
        // setting is re-read on each pass.
        ClearOrdersInterval = TimeSpan.FromHours(_settingsService.ClearOrdersIntervalHr);
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        Task.Run(() => RunLoop(_cts.Token), _cts.Token);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _cts?.Cancel();
        return Task.CompletedTask;
    }

    private async Task RunLoop(CancellationToken ct)
    {
        while (ct.IsCancellationRequested is false)
        {
            try
            {
                BackgroundRoutine();
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError(ex.Message);
            }

            // Cancellation during the delay throws TaskCanceledException outside the try block,
            // which ends the loop.
            await Task.Delay(TimeSpan.FromSeconds(_settingsService.DBMaintananceIntervalSec), ct)
                .ConfigureAwait(false);
        }
    }

    private void BackgroundRoutine()
    {
        PluginContext.Log.StartMethod();

        // Uses local time; with a 24-hour interval at 10:00, the cutoff is 10:00 the previous day.
        var removeBeforeDate = DateTime.Now - ClearOrdersInterval;
        _zatcaStorage.DeleteCompletedAndSentOrders(removeBeforeDate);
        _zatcaStorage.DeleteSentAndOldQr(removeBeforeDate);

        PluginContext.Log.DebugInfo("Periodic DB shrink.");
        // Shrinking after the deletions lets the pages they freed be reclaimed.
        PluginDbContext.Shrink();

        PluginContext.Log.FinishMethod();
    }
}
