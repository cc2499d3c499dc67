using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager;

namespace Resto.Front.Api.ZatcaCashRegSA.DAL
{
    public interface IZatcaStorage
    {
        IEnumerable<Entities.Order> GetNotFinishedOrders();
        int CountNotFinishedOrders();
        int CountStaleNotFinishedOrders(DateTime cutoff);
        string GetLastOrderHash();
        (Entities.Order Order, string PreviousHash) CompleteOrder(ChequeTask chequeTask, string invoiceHash);
        void AddRequestBeforeSend(ChequeTask chequeTask, ShiftData shiftData);
        IEnumerable<Entities.EInvoice> GetNotSendedEInvoices();
        int CountNotSendedEInvoices();
        int CountStaleNotSendedEInvoices(DateTime cutoff);
        void CompleteEInvoice(int invoiceId);
        void AddOrUpdateEInvoice(Entities.Order order, string validationStatus, string invoiceData);
        IEnumerable<Entities.QRRecord> GetNotSendedQrCodes();
        int DeleteCompletedAndSentOrders(DateTime cutoff);
        string QRFileName(ChequeTask chequeTask);
        string InvoiceFileName(ChequeTask chequeTask);
        void AddOrUpdateQr(Guid orderId, string qrContent);
        string GetQrCode(Guid orderId);
        void SetQrSent(Guid orderId, bool isSent = true);
        void DeleteSentAndOldQr(DateTime cutoff);
        int ResetStopRetry();
        void MarkOrderStopRetry(Entities.Order order);
    }
}
