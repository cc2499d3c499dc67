/*
 * Hooks the plugin into the cash register's cheque pipeline so each cheque can carry a QR code.
 * Before a cheque action it checks the local database size, builds invoice data from the cheque
 * task, and asks the QR generator for a code. It then stores that code against the order and turns
 * it into printable markup. Opening a session saves shift data and a Z report deletes it, both
 * through the shift data manager. StartAsync registers the processor with the plugin operations
 * and StopAsync disposes that registration. The other callbacks are empty or return null, except
 * BeforeOpenSession, which repeats the size check.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Services.ChequeCopyPrinting;
using Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaQrGeneratorFactory;
using Resources = Resto.Front.Api.ZatcaCashRegSA.Resources;

namespace Resto.Front.Api.ZatcaCashRegSA.Processors
{
    internal sealed class ZatcaChequeTaskProcessor : IChequeTaskProcessor, IHostedService
    {
        private readonly IShiftDataManager _shiftDataManager;
        private readonly IZatcaInvoiceFactory _zatcaInvoiceFactory;
        private readonly IZatcaQrGeneratorFactory _zatcaQrGeneratorFactory;
        private readonly IQRStorageManager _QRStorage;
        private readonly IDBSizeHandler _dBSizeHandler;

        /// <summary>
        /// Holds the registration returned by RegisterChequeTaskProcessor so StopAsync can undo it.
        /// </summary>
        private readonly CompositeDisposable _subscriptions 
            = new CompositeDisposable();

        public bool IsPrimary
            => false;
        
        
        /// <summary>
        /// Dependencies are only stored; no callbacks arrive until StartAsync registers the
        /// processor.
        /// </summary>
        public ZatcaChequeTaskProcessor(
            IShiftDataManager shiftDataManager,
            IZatcaInvoiceFactory zatcaInvoiceFactory,
            IZatcaQrGeneratorFactory zatcaQrGeneratorFactory,
            IQRStorageManager qRStorage,
            IDBSizeHandler dBSizeHandler)
        {
            PluginLog.StartMethod(PluginContext.Log);
            _shiftDataManager = shiftDataManager;
            _zatcaInvoiceFactory = zatcaInvoiceFactory;
            _zatcaQrGeneratorFactory = zatcaQrGeneratorFactory;
            _QRStorage = qRStorage;
            _dBSizeHandler = dBSizeHandler;
            PluginLog.FinishMethod(PluginContext.Log);
        }

        public BeforeDoChequeActionResult BeforeDoChequeAction(
            ChequeTask chequeTask, 
            ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions,
            IViewManager viewManager)
        {
            PluginLog.StartMethod(PluginContext.Log);

            // Throws DeviceException when the database is over its limit, stopping this cheque
            // before any invoice data or QR is produced.
            CheckDbSize(viewManager);

            var qrCode = string.Empty;
            var beforeDoChequeActionResult = new BeforeDoChequeActionResult
            {
                BeforeCheque = new List<Document>(),
                AfterCheque = new List<Document>()
            };
           
            // If invoice data or QR generation fails, qrCode stays empty and the cheque goes ahead
            // without a QR. If only SaveQR fails, the generated code is kept and still printed.
            try
            {
                var invoiceData = _zatcaInvoiceFactory.GenerateInvoiceData(chequeTask);
                qrCode = _zatcaQrGeneratorFactory.GetQrGenerator()
                    .GetQR(chequeTask, invoiceData, device);

                _QRStorage.SaveQR(chequeTask.OrderId, qrCode);
            }
            catch (Exception exception)
            {
                PluginLog.DebugError(PluginContext.Log, "Operation failed", exception);
            }
            // With an empty qrCode both markups come back null. chequeForKitchen is always null,
            // because GenerateCheque only sets its first item.
            var (chequeForClients, chequeForKitchen) = GenerateCheque( qrCode);
            
            // Client markup goes into AfterCheque and the second item into BeforeCheque. A
            // Document is added to each list even when its markup is null.
            beforeDoChequeActionResult.AfterCheque.Add(new Document {Markup = chequeForClients});
            beforeDoChequeActionResult.BeforeCheque.Add(new Document {Markup = chequeForKitchen});

            PluginLog.FinishMethod(PluginContext.Log);

            return beforeDoChequeActionResult;
        }

        /// <summary>
        /// Maps the handler's state to an action: Ok only logs, Warning also shows an OK popup with
        /// the limit percentage, OverLimit throws, and any other value logs and continues.
        /// </summary>
        private void CheckDbSize(IViewManager viewManager)
        {
            var dBSizeState = _dBSizeHandler.CheckDBSizeState(out var dBFileState);

            switch (dBSizeState)
            {
                case DbSizeState.Ok:
                    PluginLog.DebugInfo(PluginContext.Log, $"DB size ({dBFileState.SizeInMB:F1} MB) is OK.");
                    break;

                case DbSizeState.Warning:
                    PluginLog.DebugInfo(PluginContext.Log, $"DB size ({dBFileState.SizeInMB:F1}/{dBFileState.MaxSizeInMB:F1} MB) is in warning state.");
                    // The percentage is formatted with one decimal, so 85 shows as 85.0 in
                    // cultures using a dot separator.
                    viewManager.ShowOkPopup("Zatca CR", string.Format(Resources.Language.DBSizeWarningMessage, dBFileState.LimitInPercent.ToString("F1")));
                    break;

                case DbSizeState.OverLimit:
                    PluginLog.DebugInfo(PluginContext.Log, $"DB size ({dBFileState.SizeInMB:F1}/{dBFileState.MaxSizeInMB:F1} MB) is over limit.");
                    // The exception propagates out of BeforeDoChequeAction or BeforeOpenSession.
                    // Sizes are rounded to one decimal, for example 512.345 MB shows as 512.3.
                    throw new DeviceException(string.Format(Resources.Language.DBSizeOverLimitMessage, dBFileState.SizeInMB.ToString("F1"), dBFileState.MaxSizeInMB.ToString("F1")));

                default:
                    PluginLog.DebugInfo(PluginContext.Log, $"DB size state is unknown.");
                    break;
            }
        }

        /// <summary>
        /// Returns (null, null) for a null or empty QR. If the string extension throws, the error
        /// is logged and Item1 stays null; Item2 is never assigned.
        /// </summary>
        private static (XElement chequeForClients, XElement chequeForKitchen) GenerateCheque(string qr)
        {
            PluginLog.StartMethod(PluginContext.Log);
            var result = ((XElement)null, (XElement)null);

            if(string.IsNullOrEmpty(qr))
            {
                PluginLog.DebugInfo(PluginContext.Log, "QR code not exist.");
                PluginLog.FinishMethod(PluginContext.Log);
                return result;
            }

            try
            {
                result.Item1 = qr.GenerateCheque();
                PluginLog.DebugInfo(PluginContext.Log, "QRCode added to cheque.");
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(PluginContext.Log, "QRCode can't be decoded", ex);
            }
            
            PluginLog.FinishMethod(PluginContext.Log);

            return result;
        }
        
        /// <summary>
        /// Deletes the shift data saved in AfterOpenSession. The result is not checked, so the
        /// deletion happens whatever the report's outcome.
        /// </summary>
        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
           _shiftDataManager.DeleteShiftData(device);
        }

        /// <summary>
        /// Saves shift data for the device after a session opens, for AfterZReport to delete later;
        /// the result is not checked.
        /// </summary>
        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
            _shiftDataManager.SaveShiftData(device);
        }

        /// <summary>
        /// Registration happens here rather than in the constructor, so callbacks arrive only while
        /// the host has the service started.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            _subscriptions.Add(
                PluginContext.Operations
                    .RegisterChequeTaskProcessor(this));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Disposing the composite unregisters the processor. A disposed CompositeDisposable
        /// disposes anything added later at once, so a restart via StartAsync would unregister
        /// immediately.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscriptions?.Dispose();
            return Task.CompletedTask;
        }
        #region Unused methods

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        /// <summary>
        /// Runs the same database size check before a session opens: an over-limit database throws
        /// out of this callback, and a warning state shows a popup.
        /// </summary>
        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
            PluginLog.StartMethod(PluginContext.Log);

            CheckDbSize(viewManager);

            PluginLog.FinishMethod(PluginContext.Log);
        }

        public void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager)
        {
        }

        /// <summary>
        /// Returns null, so no invoice data, QR or markup is built for correction tasks.
        /// </summary>
        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager)
        {
            return null;
        }

        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager)
        {
        }
    
        #endregion
    }
}
