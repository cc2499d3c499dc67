/*
 * Runs a hosted background loop that, every 30 seconds until cancelled, does three things in turn:
 * it uploads unfinished orders as signed invoice XML, resends stored e-invoice requests, and
 * pushes unsent QR codes. For each order it deserializes the cheque task and shift data, builds
 * invoice data, then raw XML, then signed XML with its hash, and sends that request through the
 * uploader. A rejected or NOT_REPORTED reply becomes an exception. A reply of 400 or 413 also
 * marks the order so it is not retried. On success the order is completed in storage and the XML
 * can be saved to a file. Whatever the outcome, the finally block hands everything built so far to
 * the e-invoice client when Phase 2 is enabled, and then reports the order status. StartAsync
 * creates the token source that StopAsync cancels.
 */
using System;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Services.XmlDataGenerator;
using ZatcaParser;
using ZatcaParser.Extensions;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.DAL.Entities;
using System.Diagnostics.CodeAnalysis;
using Resto.Front.Api.Data.Device.Tasks;
using ZatcaParser.Dtos;
using System.Threading;
using System.Threading.Tasks;
using Resto.Front.Api.Serialization;
using Resto.Front.Api.ZatcaCashRegSA.Services.ChequeCopyPrinting;
using System.Xml;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory;
using Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager;
using Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor;
using Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO;
using Microsoft.Extensions.Hosting;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.BackgroundSender
{
    class BackgroundSender : IHostedService
    {
        /// <summary>
        /// Delay in seconds between cycles; the same wait follows a failed cycle, so a failure is
        /// never retried sooner.
        /// </summary>
        const int RetryTimeoutSec = 30;

        /// <summary>
        /// Created by StartAsync and cancelled by StopAsync; null means the service was never
        /// started.
        /// </summary>
        CancellationTokenSource _cts;
        

        private readonly IUploader _uploader;

        private readonly IZatcaStorage _zatcaStorage;
        private readonly IXmlDataGenerator _xmlDataGenerator;
        private readonly IZatcaInvoiceFactory _zatcaInvoiceFactory;
        private readonly IEvvoDorClient _eInvoiceClient;
        private readonly IStateInfoReporter _stateInfoReporter;

        private readonly IQRStorageManager _qrStorageManager;

        private readonly SettingsService _settingsService;

        /// <summary>
		/// Initializes a new instance of the <see cref="BackgroundSender"/> class.
		/// </summary>
        public BackgroundSender(IXmlDataGenerator xmlDataGenerator,
            IZatcaStorage zatcaStorage,
            IUploader uploader,
            IZatcaInvoiceFactory zatcaInvoiceFactory,
            IEvvoDorClient eInvoiceClient,
            SettingsService settingsService,
            IStateInfoReporter stateInfoReporter,
            IQRStorageManager qrStorageManager)
        {
            _xmlDataGenerator = xmlDataGenerator;
            _zatcaStorage = zatcaStorage;
            _uploader = uploader;
            _zatcaInvoiceFactory = zatcaInvoiceFactory;

            _settingsService = settingsService;
            _eInvoiceClient = eInvoiceClient;
            _stateInfoReporter = stateInfoReporter;

            _qrStorageManager = qrStorageManager;
        }

        /// <summary>
		/// Triggered when the application host is ready to start the service.
		/// </summary>
		/// <param name="cancellationToken">Indicates that the start process has been aborted.</param>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Create a linked token so we can trigger cancellation outside of this token's cancellation
            _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // The loop's task is discarded so StartAsync returns at once. When cancellation lands
            // during the delay, Task.Delay throws OperationCanceledException, which ends that
            // discarded task.
            _ = Task.Run(() => RunLoop(_cts.Token), _cts.Token);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Triggered when the application host is performing a graceful shutdown.
        /// </summary>
        /// <param name="cancellationToken">Indicates that the shutdown process should no longer be graceful.</param>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Stop called without start
            if (_cts == null)
            {
                return Task.CompletedTask;
            }
            // Stops the loop at its next check or delay; a BackgroundRoutine already running is
            // not interrupted, because it takes no token.
            _cts.Cancel();

            return Task.CompletedTask;
        }

        private async Task RunLoop(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // Runs synchronously. An exception escaping any of the three steps skips the
                    // remaining steps of this cycle.
                    BackgroundRoutine();

                }
                catch (Exception ex)
                {
                    PluginLog.DebugError(ex.Message);
                    // Every failure that reaches this catch is counted as a network error,
                    // whatever its cause.
                    _stateInfoReporter.AddNetworkError();
                }
                await Task.Delay(TimeSpan.FromSeconds(RetryTimeoutSec), ct).ConfigureAwait(false);
            }
        }

        private void BackgroundRoutine()
        {
            PluginLog.StartMethod();

            var notFinishedOrders = _zatcaStorage.GetNotFinishedOrders();
            // Orders are sent in ascending Id order.
            SendOrders(notFinishedOrders.OrderBy(x => x.Id));

            var notSendedEInvoices = _zatcaStorage.GetNotSendedEInvoices();
            SendInvoices(notSendedEInvoices);

            _qrStorageManager.Synchronize();

            PluginLog.FinishMethod();
        }

        private void SendOrders(IEnumerable<Order> orders)
        {
            PluginLog.StartMethod();

            // Count() enumerates the sorted sequence once, and the foreach below enumerates it
            // again.
            PluginLog.DebugInfo($"Orders to send: {orders.Count()}");

            foreach (var order in orders)
            {
                // These locals are set before the try so the finally block sees defaults when a
                // step fails: empty XML, success false, and null for the rest.
                string invoiceXml = string.Empty;
                var success = false;

                // This deserialization sits outside the try. If it fails, the exception leaves
                // SendOrders, the remaining orders are skipped, and RunLoop's catch handles it.
                var parsedTask = order.ChequeTask.FromJsonBinary<ChequeTask>();

                ZatcaInvoiceRequest invoice = null;
                var shiftData = order.Data.FromJsonBinary<ShiftData>();

                

                ZatcaInvoiceResponse zatcaInvoiceResponse = null;
                ErrorResponse responseError = null;
                InvoiceData info = null;

                Order updatedOrder = null;

                string newZatcaHash = null;

                try
                {
                    
                    info = _zatcaInvoiceFactory.GenerateInvoiceData(parsedTask);

                    XmlDocument rawXml = _xmlDataGenerator.GetRawXml(info, parsedTask);

                    XmlData xmlData = _xmlDataGenerator.GenerateXmlData(rawXml, parsedTask.OrderNumber);

                    invoiceXml = xmlData.SignedDocument;

                    // The request carries the signed XML as base64, the hash from signing, and the
                    // order id as its Uuid.
                    invoice = new ZatcaInvoiceRequest(EnumCommand.Invoice, xmlData.Headers)
                    {
                        InvoiceHash = xmlData.ZatcaHash,
                        Uuid = parsedTask.OrderId.ToString(),
                        Invoice = invoiceXml.Base64Encode()
                    };

                    (zatcaInvoiceResponse, responseError) = (_uploader ?? throw new Exception("Response not received."))
                        .SendDirectRequest<ZatcaInvoiceRequest, ZatcaInvoiceResponse>(invoice);

                    

                    if (responseError != null)
                    {

                        // Only HTTP 400 and 413 stop retries. Any other status leaves the order
                        // unfinished, so the next cycle picks it up again.
                        if(responseError.StatusCode.HasValue) //Do not resend order if response is Bad Request or Payload too large
                        {
                            if(responseError.StatusCode.Value == HttpStatusCode.BadRequest || responseError.StatusCode.Value == HttpStatusCode.RequestEntityTooLarge)
                            {
                                _zatcaStorage.MarkOrderStopRetry(order);
                                PluginLog.DebugWarn(PluginContext.Log,
                                    $"Zatca order {order.Id} (OrderId {order.OrderId}) marked as StopRetry: ZATCA returned {(int)responseError.StatusCode.Value} {responseError.StatusCode}. It will not be resent until retry is reset from the admin menu.");
                            }
                        }

                        // Non-empty errors become one exception with one line per error, which the
                        // catch below logs.
                        if (responseError != null && responseError.Errors.Any())
                            throw new Exception(string.Join("\n", responseError?.Errors));
                    }

                    // A NOT_REPORTED status counts as failure even without an error response; its
                    // validation messages become the exception text.
                    if (zatcaInvoiceResponse.ReportingStatus.Equals("NOT_REPORTED", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var messages = zatcaInvoiceResponse.ValidationResults.ErrorMessages.Select(x => x.Message).ToList();

                        throw new Exception(string.Join("\n", messages));
                    }


                    (updatedOrder, newZatcaHash) = _zatcaStorage.CompleteOrder(parsedTask, invoice.InvoiceHash);

                    // Logged once storage has returned the updated order and its new hash.
                    PluginLog.DebugInfo($"Zatca order {order.Id} completed");

                    if (_settingsService.SaveXml)
                    {
                        // Writes the decoded XML to a file name chosen by storage. This runs after
                        // the order is completed, so a write failure leaves success false even
                        // though the order is already completed.
                        File.WriteAllText(_zatcaStorage.InvoiceFileName(parsedTask), invoice.Invoice.FromBase64());
                    }

                    // Set last, so any earlier exception leaves it false.
                    success = true;

                }
                catch (Exception ex)
                {
                    // A per-order failure is only logged and the loop moves to the next order; the
                    // order stays unfinished unless it was marked StopRetry above.
                    PluginLog.DebugError(ex.Message);
                }
                finally
                {
                    // Runs after both success and failure. updatedOrder ?? order passes the
                    // original stored order whenever completion did not happen.
                    if (_settingsService.EnablePhase2)
                    {
                        _eInvoiceClient.AddOrUpdateInvoice(
                            parsedTask,
                            success,
                            invoice,
                            zatcaInvoiceResponse,
                            invoiceXml,
                            shiftData,
                            updatedOrder ?? order,
                            info,
                            newZatcaHash);
                    }

                    // Status is reported for each order that reaches the try, whether or not Phase
                    // 2 is enabled.
                    _stateInfoReporter.SendOrderStatus(success);
                }
            }

            PluginLog.FinishMethod();
        }

        private void SendInvoices(IEnumerable<EInvoice> invoices)
        {
            PluginLog.StartMethod();
            foreach (var invoice in invoices)
            {
                PluginLog.DebugInfo($"Try to send invoice: {invoice.Id}, for order: {invoice.Order.OrderId}");

                try
                {
                    // The stored JSON request is deserialized and sent again as it is.
                    var request = invoice.RequestData.FromJson<MenaServiceRequest>();
                    _eInvoiceClient.SendInvoice(request);

                    // The validation status comes from the entity as loaded before this send. An
                    // ERROR status skips completion, so the e-invoice stays uncompleted.
                    if (!string.IsNullOrEmpty(invoice.ValidationStatus) && invoice.ValidationStatus.Equals("ERROR", StringComparison.InvariantCultureIgnoreCase))
                    {
                        PluginLog.DebugInfo($"Invoice {invoice.Id} validation status is {invoice.ValidationStatus}. Completion delayed");
                        continue;
                    }

                    _zatcaStorage.CompleteEInvoice(invoice.Id);

                    PluginLog.DebugInfo($"EInvoice {invoice.Id} completed");
                }
                catch (Exception ex)
                {
                    // A failed send is logged and the loop goes on to the next invoice.
                    PluginLog.DebugError("Sending message failed", ex);
                }
            }
            PluginLog.FinishMethod();
        }
    }
}
