/*
 * Builds the phase 1 QR directly from the invoice and its lines, stamped with the cheque's
 * operation time, with no XML signing, storage or queuing; start and finish are logged around the
 * call.
 */
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory;
using System.Linq;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaQrGeneratorFactory.QrGenerators
{
    internal class SimpleGenerator : IQrGenerator
    {
        public string GetQR(ChequeTask chequeTask, InvoiceData invoiceData, ICashRegisterInfo device)
        {
            PluginContext.Log.Info("BeforeDoCheckAction :: Phase 1 started.");
            var qr = invoiceData.Invoice.GenerateQrCodePhase1(invoiceData.InvoiceLine.ToList(), chequeTask.OperationTime);
            PluginContext.Log.Info("BeforeDoCheckAction :: Phase 1 finished.");

            return qr;
        }
    }
}
