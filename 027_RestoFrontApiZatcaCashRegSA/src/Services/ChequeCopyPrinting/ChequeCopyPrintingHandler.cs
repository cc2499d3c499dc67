/*
 * Hosted service that adds a stored QR code to receipts formatted after the cashier picks an order
 * on the past-order screen. StartAsync registers three things: a document-format handler, a button
 * that remembers the chosen order id, and a screen-change subscription; StopAsync disposes all
 * three together. When a document is formatted and an order id is remembered, the handler fetches
 * that order's QR content, turns it into a markup element and appends it to the document. Failures
 * are shown to the cashier as error messages lasting five seconds.
 */
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using System;
using System.Xml.Linq;
using Microsoft.Extensions.Hosting;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ChequeCopyPrinting
{
    
    internal partial class ChequeCopyPrintingHandler : IHostedService
    {
        private readonly IQRStorageManager _QRStorage;
        /// <summary>
        /// Set by the past-order button and read by the format handler; it stays set until it is
        /// reassigned.
        /// </summary>
        private Guid? CurrentOrderId;
        private readonly TimeSpan ErrorMessageTimeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Holds every registration from StartAsync so that StopAsync can release them with one
        /// Dispose.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        public ChequeCopyPrintingHandler(IQRStorageManager qRStorage)
        {
            _QRStorage = qRStorage;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Add(PluginContext.Operations.RegisterAfterFormatDocumentHandler(OnAfterFormatDocument));
            _subscriptions.Add(PluginContext.Operations.AddButtonToPastOrderScreen("Add QR to receipt",
                propa =>
                {
                    // The order id comes from Item2 of the button callback's tuple.
                    CurrentOrderId = propa.Item2.OrderId;
                }));
            _subscriptions.Add(PluginContext.Notifications.ScreenChanged.Subscribe(OnScreenChanged));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Dispose();
            return Task.CompletedTask;
        }

        private Document OnAfterFormatDocument((Guid, Document) callbackParams)
        {
            // With no order chosen, the handler returns null instead of a document.
            if (!CurrentOrderId.HasValue)
            {
                return null;
            }

            XElement qr = GetQR(CurrentOrderId.Value);

            if (qr == null)
            {
                return null;
            }
            // The QR element goes at the end of the existing markup, and the same document object
            // is returned.
            callbackParams.Item2.Markup.Add(qr);

            return callbackParams.Item2;
        }

        private XElement GetQR(Guid orderId)
        {
            XElement qrGenerated = null;
            try
            {
                string qrCode = _QRStorage.GetQr(orderId);

                // Null and empty content are both treated as not found; an error is shown and no
                // QR is added.
                if (string.IsNullOrEmpty(qrCode))
                {
                    ShowError(Language.QRNotFound);
                    return null;
                }

                qrGenerated = qrCode.GenerateCheque();

                if (qrGenerated == null)
                {
                    // If generation yields null, the error is shown and null is returned.
                    ShowError(Language.QRGenerateFailed);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and shown with its message, and null is returned.
                PluginContext.Log.Error("QR printing failed", ex);
                ShowError(string.Format(Language.QRPrintFailed, ex.Message));
                
            }

            return qrGenerated;
        }

        private void ShowError(String message)
        {
            PluginContext.Operations.AddErrorMessage(message, "Zatca CR", ErrorMessageTimeout);
        }
    }
}
