/*
 * Produces the phase 2 QR by building and signing the invoice XML. It then records the cheque with
 * its shift data in storage as a pending request, and optionally saves the signed XML to a file.
 * The QR is read from the signed document rather than computed separately.
 */
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using Resto.Front.Api.ZatcaCashRegSA.Services.XmlDataGenerator;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory;
using System.IO;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.ZatcaCashRegSA.Resources;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaQrGeneratorFactory.QrGenerators
{
    internal class Phase2Generator : IQrGenerator
    {
        private readonly IZatcaStorage _zatcaStorage;
        private readonly IXmlDataGenerator _xmlDataGenerator;
        private readonly IShiftDataManager _shiftDataManager;
        private readonly SettingsService _settingsService;
        public Phase2Generator(
            IZatcaStorage zatcaStorage,
            IXmlDataGenerator xmlDataGenerator,
            IShiftDataManager shiftDataManager,
            SettingsService settingsService)
        {
            _zatcaStorage = zatcaStorage;
            _xmlDataGenerator = xmlDataGenerator;
            _shiftDataManager = shiftDataManager;
            _settingsService = settingsService;
        }

        public string GetQR(ChequeTask chequeTask, InvoiceData invoiceData, ICashRegisterInfo device)
        {
            // Create raw XML without signatures
            var rawXml = _xmlDataGenerator.GetRawXml(invoiceData, chequeTask);
            var xmlData = _xmlDataGenerator.GenerateXmlData(rawXml, chequeTask.OrderNumber);
            var qr = xmlData.ZatcaQr;

            // Add metadata to queue of pending order API requests
            var shiftData = _shiftDataManager.GetShiftData(device);
            // Queuing happens only after signing has returned, so a signing exception leaves
            // nothing pending.
            _zatcaStorage.AddRequestBeforeSend(chequeTask, shiftData);

            if (_settingsService.SaveXml)
            {
                var filename = _zatcaStorage.QRFileName(chequeTask);
                // The path comes from storage, and WriteAllText replaces any existing file of that
                // name; the file is written after queuing.
                File.WriteAllText(filename, xmlData.SignedDocument);
            }

            return qr;
        }
    }
}
