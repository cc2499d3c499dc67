/*
 * Persists cheque, e-invoice and QR records, and each method opens its own PluginDbContext, so
 * entities it returns are detached once it returns. A cheque first goes in through
 * AddRequestBeforeSend as an open Order holding the serialized task and shift data. CompleteOrder
 * later closes that row, stores its invoice hash as PIH and hands back the previous hash, which
 * GetLastOrderHash reads from the latest completed order to chain hashes. AddOrUpdateEInvoice and
 * CompleteEInvoice track the invoice upload. The StopRetry flag and the cutoff-based delete
 * methods manage retries and cleanup. The class also builds XML file paths in the storage folder.
 */
using System.Data.Entity;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.ZatcaCashRegSA.DAL.Entities;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager;
using ZatcaParser;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using Resto.Front.Api.ZatcaCashRegSA.Services;
using System.IO;

namespace Resto.Front.Api.ZatcaCashRegSA.DAL
{
    // Где то подразумевается, что мы в равной мере работаем и с единичными чеками и с сменными за раз
    // В зависимости от этого работает сохранение 
    internal class ZatcaStorage : IZatcaStorage
    {
        /// <summary>
        /// Invoice is included eagerly because the context is disposed on return. Both completed
        /// orders and orders flagged StopRetry are excluded.
        /// </summary>
        public IEnumerable<DAL.Entities.Order> GetNotFinishedOrders()
        {
            PluginLog.StartMethod(PluginContext.Log);
            using (var db = new PluginDbContext())
            {
                var result = db.Orders.Include(o => o.Invoice)
                    .Where(o => !o.Completed && !o.StopRetry).ToList();

                return result ?? new List<DAL.Entities.Order>();
            }
        }

        public int CountNotFinishedOrders()
        {
            using (var db = new PluginDbContext())
            {
                // Unlike GetNotFinishedOrders, this count also includes orders flagged StopRetry.
                return db.Orders.Count(o => !o.Completed);
            }
        }

        public int CountStaleNotFinishedOrders(DateTime cutoff)
        {
            using (var db = new PluginDbContext())
            {
                // CreatedAt is set from local DateTime.Now in AddRequestBeforeSend, so cutoff is
                // compared as local time. StopRetry orders are counted here too.
                return db.Orders.Count(o => !o.Completed && o.CreatedAt < cutoff);
            }
        }

        public string GetLastOrderHash()
        {
            PluginLog.StartMethod(PluginContext.Log);
            using (var db = new PluginDbContext())
            {
                // Takes the PIH of the completed order with the latest CompletedAt. It falls back
                // to ZatcaSignClass.NullPIH when no completed order exists yet.
                var result = db.Orders?.Where(x => x.CompletedAt != null && x.Completed)?.OrderByDescending(x => x.CompletedAt)?.FirstOrDefault()?.PIH;

                return result ?? ZatcaSignClass.NullPIH;
            }
        }

        public (DAL.Entities.Order Order, string PreviousHash) CompleteOrder(ChequeTask chequeTask, string invoiceHash)
        {
            PluginLog.StartMethod(PluginContext.Log);

            // Read before this order is marked completed, so PreviousHash is the hash that came
            // before invoiceHash and not invoiceHash itself.
            string previousHash = GetLastOrderHash();

            using (var db = new PluginDbContext())
            {
                // Refunds and cancellations both match IsRefund true, so the sale row and the
                // refund row for one OrderId stay separate. Only rows still open can match.
                var order = db.Orders.FirstOrDefault(x =>
                    x.IsRefund == (chequeTask.IsRefund || chequeTask.IsCancellation)
                    && x.OrderId == chequeTask.OrderId
                    && x.Completed == false);

                // When no open row matches, nothing is saved: the tuple holds a null Order but
                // still carries PreviousHash.
                if (order != null)
                {
                    order.PIH = invoiceHash;
                    order.CompletedAt = DateTime.Now;
                    order.Completed = true;
                    // Payloads are dropped once the cheque is done, so only the hash and the
                    // timestamps remain.
                    order.Data = null;
                    order.ChequeTask = null;

                    db.SaveChanges();
                }
                return (order, previousHash);
            }
        }

        public void AddRequestBeforeSend(ChequeTask chequeTask, ShiftData shiftData)
        {
            PluginLog.StartMethod(PluginContext.Log);

            using (var db = new PluginDbContext())
            {
                // A new open row is added on every call without looking for an existing one, so
                // calling twice for one cheque leaves two open rows. A null shiftData stores null
                // Data.
                var completeChequeSent = new DAL.Entities.Order
                {
                    OrderId = chequeTask.OrderId,
                    CreatedAt = DateTime.Now,
                    IsRefund = (chequeTask.IsRefund || chequeTask.IsCancellation),
                    Data = shiftData == null ? null : shiftData.ToJsonBinary(),
                    ChequeTask = chequeTask.ToJsonBinary(),
                    Completed = false,
                };

                db.Orders.Add(completeChequeSent);
                db.SaveChanges();
            }
        }

        public IEnumerable<DAL.Entities.EInvoice> GetNotSendedEInvoices()
        {
            using (var db = new PluginDbContext())
            {
                // Order is included because EInvoice.RequestData builds its key from Order.Id, and
                // that still has to work after the context is gone.
                return db.Invoices.Include(i => i.Order).Where(i => i.IsSent == false).ToList() ?? new List<DAL.Entities.EInvoice>();
            }
        }

        public int CountNotSendedEInvoices()
        {
            using (var db = new PluginDbContext())
            {
                return db.Invoices.Count(i => !i.IsSent);
            }
        }

        public int CountStaleNotSendedEInvoices(DateTime cutoff)
        {
            using (var db = new PluginDbContext())
            {
                // Filters through the related Order, since the invoice has no timestamp of its
                // own.
                return db.Invoices.Count(i => !i.IsSent && i.Order.CreatedAt < cutoff);
            }
        }

        public void CompleteEInvoice(int invoiceId)
        {
            using (var db = new PluginDbContext())
            {
                // Expects an invoice with this Id to exist.
                var invoice = db.Invoices.Where(i => i.Id == invoiceId).FirstOrDefault();
                invoice.IsSent = true;

                db.SaveChanges();
            }
        }

        public void AddOrUpdateEInvoice(DAL.Entities.Order order, string validationStatus, string invoiceData)
        {
            PluginLog.StartMethod(PluginContext.Log);

            using (var db = new PluginDbContext())
            {
                // Reloads the order by Id in this context, because the passed order is detached. A
                // row with that Id must exist.
                var storedOrder = db.Orders.Include(o => o.Invoice).Where(o => o.Id == order.Id).FirstOrDefault();

                if (storedOrder.Invoice == null)
                {
                    // The object initializer assigns Order before RequestData, and that order
                    // matters: the RequestData setter writes custom data at once using Order.Id.
                    // This write happens outside SaveChanges.
                    storedOrder.Invoice = new DAL.Entities.EInvoice
                    {
                        Order = storedOrder,
                        IsSent = false,
                        ValidationStatus = validationStatus,
                        RequestData = invoiceData
                    };
                }
                else
                {
                    storedOrder.Invoice.ValidationStatus = validationStatus;
                    // The setter stores the data in custom data immediately, whether or not the
                    // SaveChanges that follows succeeds.
                    storedOrder.Invoice.RequestData = invoiceData;
                }

                db.SaveChanges();
                PluginLog.FinishMethod(PluginContext.Log);
            }
        }

        public int DeleteCompletedAndSentOrders(DateTime cutoff)
        {
            PluginLog.StartMethod(PluginContext.Log);

            using var db = new PluginDbContext();
            // Selects completed orders older than cutoff whose invoice is missing or already sent.
            // Skip(1) then keeps the one with the newest CompletedAt, so GetLastOrderHash still
            // finds a PIH. For example, three such orders completed at t1<t2<t3 leave t3 and
            // return 2.
            var toClean = db.Orders
                .Include(o => o.Invoice)
                .Where(o => o.CreatedAt < cutoff && o.Completed && (o.Invoice == null || o.Invoice.IsSent))
                .OrderByDescending(o => o.CompletedAt)
                .Skip(1)
                .ToList();

            if (toClean.Count == 0)
            {
                PluginLog.FinishMethod(PluginContext.Log);
                return 0;
            }

            // Linked invoices are removed explicitly together with their orders.
            var invoicesToRemove = toClean
                .Where(o => o.Invoice != null)
                .Select(o => o.Invoice!)
                .ToList();

            db.Invoices.RemoveRange(invoicesToRemove);
            db.Orders.RemoveRange(toClean);
            db.SaveChanges();

            PluginLog.FinishMethod(PluginContext.Log);
            // The count covers orders only, not the invoices removed with them.
            return toClean.Count;
        }

        public string InvoiceFileName(ChequeTask chequeTask)
        {
            // Gives OrderNumber_OrderId_Type.xml, for example 15_<guid>_SALE.xml.
            return GetXmlFileName(chequeTask, transactionType => string.Join("_", chequeTask.OrderNumber, chequeTask.OrderId, transactionType));
        }

        public string QRFileName(ChequeTask chequeTask)
        {
            // Uses the same parts as InvoiceFileName in a different order,
            // OrderNumber_Type_OrderId, for example 15_REFUND_<guid>.xml.
            return GetXmlFileName(chequeTask, transactionType => string.Join("_", chequeTask.OrderNumber, transactionType, chequeTask.OrderId));
        }

        private string GetXmlFileName(ChequeTask chequeTask, Func<string, string> nameConstructor)
        {
            // Папка для сохранения
            string saveFolder = SettingsService.StoragePath;
            // The folder is created on demand, so building a name has this side effect even if no
            // file is ever written.
            if (!Directory.Exists(saveFolder))
                Directory.CreateDirectory(saveFolder);

            string transactionType = TransactionType(chequeTask);

            string resultPath = Path.Combine(saveFolder, nameConstructor(transactionType)) + ".xml";
            
            return resultPath;

            static string TransactionType(ChequeTask chequeTask)
            {
                // Cancellations get the REFUND label, which matches how IsRefund is set on stored
                // orders.
                if (chequeTask.IsCancellation || chequeTask.IsRefund)
                {
                    return "REFUND";
                }
                return "SALE";
            }
        }
        public void AddOrUpdateQr(System.Guid orderId, string qrContent)
        {
            PluginLog.StartMethod(PluginContext.Log);

            using (var db = new PluginDbContext())
            {
                // The match uses only OrderId, with no refund flag, so a sale and a refund of the
                // same order share one QR record.
                var qrRecord = db.QRRecords.FirstOrDefault(q => q.OrderId == orderId);
                if (qrRecord != null)
                {
                    qrRecord.Content = qrContent;
                    // Не сбрасываем isSent чтобы избежать повторной отправки
                }
                else
                {
                    var newQr = new QRRecord
                    {
                        OrderId = orderId,
                        Content = qrContent
                    };
                    db.QRRecords.Add(newQr);
                }

                db.SaveChanges();
                PluginLog.FinishMethod(PluginContext.Log);
            }
        }

        public string GetQrCode(System.Guid orderId)
        {
            PluginLog.StartMethod(PluginContext.Log);

            using (var db = new PluginDbContext())
            {
                var qr = db.QRRecords.FirstOrDefault(q => q.OrderId == orderId);
                PluginLog.FinishMethod(PluginContext.Log);
                // Returns null when no QR is stored for the order.
                return qr?.Content;
            }
        }
        public IEnumerable<DAL.Entities.QRRecord> GetNotSendedQrCodes()
        {
            using (var db = new PluginDbContext())
            {
                return db.QRRecords.Where(q => !q.IsSent).ToList() ?? new List<DAL.Entities.QRRecord>();
            }
        }
        /// <summary>
        /// Does nothing for an unknown orderId. Passing false puts the record back into
        /// GetNotSendedQrCodes.
        /// </summary>
        public void SetQrSent(System.Guid orderId, bool isSent = true)
        {
            using (var db = new PluginDbContext())
            {
                var qrRecord = db.QRRecords.FirstOrDefault(q => q.OrderId == orderId);
                if (qrRecord == null)
                    return;

                qrRecord.IsSent = isSent;
                db.SaveChanges();
            }
        }

        public void DeleteSentAndOldQr(DateTime cutoff)
        {
            using (var db = new PluginDbContext())
            {
                // Unsent records are kept no matter how old they are.
                var toRemove = db.QRRecords.Where(q => q.IsSent && q.CreatedAt < cutoff).ToList();
                db.QRRecords.RemoveRange(toRemove);
                db.SaveChanges();
            }
        }
        /// <summary>
        /// Clears every StopRetry flag so that GetNotFinishedOrders returns those orders again, and
        /// returns how many were cleared.
        /// </summary>
        public int ResetStopRetry()
        {
            using (var db = new PluginDbContext())
            {
                var stopped = db.Orders.Where(o => o.StopRetry).ToList();
                foreach (var order in stopped)
                {
                    order.StopRetry = false;
                }
                db.SaveChanges();
                return stopped.Count;
            }
        }

        public void MarkOrderStopRetry(DAL.Entities.Order order)
        {
            using (var db = new PluginDbContext())
            {
                // Find looks the order up by key in a fresh context because the given order is
                // detached. If the row is gone, nothing happens.
                var dbOrder = db.Orders.Find(order.Id);
                if (dbOrder != null)
                {
                    dbOrder.StopRetry = true;
                    db.SaveChanges();
                }
            }
        }
    }
}
