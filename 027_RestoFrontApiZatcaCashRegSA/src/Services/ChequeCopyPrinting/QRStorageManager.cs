/*
 * Keeps QR content per order id in local storage and falls back to the remote client when storage
 * has none. Synchronize pushes every code that storage lists as unsent to the remote client and
 * marks each one sent. BackgroundSender calls Synchronize once per cycle, and
 * ChequeCopyPrintingHandler reads codes through GetQr.
 */
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using System;
using Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Microsoft.Extensions.Hosting;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ChequeCopyPrinting
{
    
    internal class QRStorageManager : IQRStorageManager
    {
        private readonly IEvvoDorClient _evvoDorClient;
        private readonly IZatcaStorage _zatcaStorage;
        public QRStorageManager(IEvvoDorClient evvoDorClient, IZatcaStorage zatcaStorage)
        {
            _evvoDorClient = evvoDorClient;
            _zatcaStorage = zatcaStorage;
        }

        public void SaveQR(Guid orderId, string content)
        {
            PluginLog.StartMethod();
            _zatcaStorage.AddOrUpdateQr(orderId, content);
            PluginLog.FinishMethod();
        }
        public string GetQr(Guid orderId)
        {
            PluginLog.StartMethod();
            string content = GetFromStorage(orderId);
            // Only null triggers the remote lookup; an empty string from storage is returned as it
            // is. A value fetched remotely is not saved locally.
            if (content == null)
            {
                content = GetFromApi(orderId);
            }
            PluginLog.FinishMethod();
            return content;
        }

        public void Synchronize()
        {
            PluginLog.StartMethod();

            var notSendedCodes = _zatcaStorage.GetNotSendedQrCodes();

            foreach (var code in notSendedCodes)
            {
                try
                {
                    // One code's failure does not stop the rest of the loop.
                    _evvoDorClient.SendQrCode(code.OrderId, code.Content);

                    // Marked sent only after the send returns without an exception, so a failed
                    // code stays unsent and is tried again on the next call.
                    _zatcaStorage.SetQrSent(code.OrderId, true);
                }
                catch (Exception ex)
                {
                    PluginLog.DebugError($"Failed to send QR code for OrderId: {code.OrderId}. Error: {ex.Message}");
                }
            }
            PluginLog.FinishMethod();
        }
        private string GetFromStorage(Guid orderId)
        {
            PluginLog.StartMethod();
            string content = _zatcaStorage.GetQrCode(orderId);
            PluginLog.FinishMethod();
            return content;
        }

        private string GetFromApi(Guid orderId)
        {
            PluginLog.StartMethod();
            string content = _evvoDorClient.GetQrCode(orderId);
            PluginLog.FinishMethod();
            return content;
        }
    }
}
