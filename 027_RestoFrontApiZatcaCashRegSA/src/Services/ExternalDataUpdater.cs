/*
 * Before each cheque is printed, tags the order with an external data item keyed "zatca_uuid"
 * whose value is the order's id. The write is retried every three seconds while another edit holds
 * the order. Any other failure is logged and dropped so the cheque flow continues. StopAsync
 * releases the subscription.
 */
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.ZatcaCashRegSA.Services
{
    internal class ExternalDataUpdater : IHostedService
    {
        private readonly TimeSpan RetryTimeout = TimeSpan.FromSeconds(3);
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Item1 of the notification tuple supplies the order and Item3 supplies the operation
            // service used to edit it.
            _subscriptions.Add(PluginContext.Notifications.BeforeDoCheque.Subscribe( hParams => SetExternalData(hParams.Item3, hParams.Item1.Id)));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Dispose();
            return Task.CompletedTask;
        }

        private void SetExternalData(IOperationService operationService, Guid orderId)
        {
            try
            {
                var order = operationService.TryGetOrderById(orderId);

                if (order == null)
                {
                    // An order that cannot be found is skipped silently.
                    return;
                }

                var success = false;

                // There is no attempt limit. The loop ends only on a successful submit or on an
                // exception other than EntityAlreadyInUseException, and Thread.Sleep blocks the
                // notifying thread between attempts.
                while (!success)
                {
                    try
                    {
                        // Each attempt opens a new edit session.
                        var editSession = operationService.CreateEditSession();
                        var ext = new Resto.Front.Api.Data.Common.ExternalDataItem(orderId.ToString(), true);
                        editSession.AddOrderExternalData("zatca_uuid", ext, order);
                        operationService.SubmitChanges(editSession, PluginContext.Operations.GetDefaultCredentials());
                        success = true;
                    }
                    catch (Resto.Front.Api.Exceptions.EntityAlreadyInUseException ex)
                    {
                        PluginLog.DebugError(PluginContext.Log, "Operation failed", ex);
                        Thread.Sleep(RetryTimeout);
                    }
                }
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(PluginContext.Log, "SetExternalData failed", ex);
            }
        }
    }
}
