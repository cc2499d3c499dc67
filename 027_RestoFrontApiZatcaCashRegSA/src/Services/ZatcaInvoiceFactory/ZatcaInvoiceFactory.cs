/*
 * Assembles the InvoiceData for one cheque. Refunds and cancellations become return invoices and
 * everything else becomes a sales invoice. The invoice is created with the common config and its
 * lines come from the line factory. Cash payments and then card payments are mapped to payment
 * means whose note text follows the invoice direction. The guest name comes from the first sale
 * and defaults to "Guest".
 */
using System.Collections.Generic;
using Resto.Front.Api.BindingAttributes;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Enums.SubSystemNm;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Resto.Front.Api.ZatcaCashRegSA.Services.CommonConfig;
using Resto.Front.Api.ZatcaCashRegSA.Services.Mappers.PaymentTypeMapper;
using ZatcaParser;
using ZatcaParser.Invoice;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory
{
    [BindingConfig(SubSystem.Bootstraper)]
    internal class ZatcaInvoiceFactory : IZatcaInvoiceFactory
    {
        private readonly IInvoiceLineFactory _invoiceLineFactory;
        private readonly IZatcaCommonConfigFactory _zatcaConfigFactory;
        private readonly IPaymentTypeMapper _paymentTypeMapper;

        public ZatcaInvoiceFactory(IZatcaCommonConfigFactory zatcaConfigFactory, IInvoiceLineFactory invoiceLineFactory, IPaymentTypeMapper paymentTypeMapper)
        {
            _zatcaConfigFactory = zatcaConfigFactory;
            _invoiceLineFactory = invoiceLineFactory;
            _paymentTypeMapper = paymentTypeMapper;
        }

        public InvoiceData GenerateInvoiceData(ChequeTask chequeTask)
        {
            PluginContext.Log.StartMethod();
            PluginContext.Log.DebugInfo($"Order {chequeTask.OrderNumber}.");

            var noteType = chequeTask.IsRefund || chequeTask.IsCancellation ? EnumNoteType.InvoiceReturn : EnumNoteType.InvoiceSales;

            var invoice = new ZatcaInvoice(noteType, _zatcaConfigFactory.GetConfig());
            var invoiceLine = _invoiceLineFactory.GenerateInvoiceLines(chequeTask);
            var notePayment =
                noteType == EnumNoteType.InvoiceReturn || noteType == EnumNoteType.InvoiceReturnPrepayment //обратный инвойс
                      ? Language.NotePaymentReturn
                      : Language.NotePaymentPay;
            // The same note text goes on every payment means of this invoice.
            var payments = GetPaymentMeans(chequeTask, notePayment);

            // The null-conditional chain falls back to "Guest" when the sales list, the first sale
            // or its guest name is null.
            var guestName = chequeTask?.Sales?[0]?.GuestName ?? "Guest";

            PluginContext.Log.FinishMethod();
            return new()
            {
                Invoice = invoice,
                InvoiceLine = invoiceLine,
                NoteType = noteType,
                Payments = payments,
                GuestName = guestName
            };
        }

        private List<ZatcaPaymentMean> GetPaymentMeans(ChequeTask chequeTask, string notePayment)
        {
            PluginContext.Log.StartMethod();
            // Cash payments are listed before card payments, and the returned list keeps that
            // order.
            var paymentMeans = GetPaymentMeans(chequeTask.CashPayments, notePayment);
            paymentMeans.AddRange(GetPaymentMeans(chequeTask.CardPayments, notePayment));
            PluginContext.Log.FinishMethod();

            return paymentMeans;
        }

        private List<ZatcaPaymentMean> GetPaymentMeans(IEnumerable<ChequePayment> payments, string notePayment)
        {
            PluginContext.Log.StartMethod();
            var paymentMeans = new List<ZatcaPaymentMean>();
            foreach (var payment in payments)
            {
                // One unmapped payment type aborts the whole invoice with an exception naming that
                // payment.
                if (!_paymentTypeMapper.TryGetPaymentCode(payment, out var codeType))
                    throw new PaymentActionFailedException(string.Format(Language.PaymentTypeCodeNotFound, payment.Name), false);

                // Only the code and note are recorded; payment amounts are not part of a payment
                // means here.
                paymentMeans.Add(new ZatcaPaymentMean()
                {
                    CodeType = codeType,
                    NotePayment = notePayment
                });
            }
            PluginContext.Log.FinishMethod();
            return paymentMeans;
        }
    }
}
