/*
 * Chooses the QR generator from the settings on every call. With phase 2 disabled it returns a
 * SimpleGenerator. Otherwise it returns a Phase2Generator built from the storage, XML generator,
 * shift manager and settings this factory holds. Because the flag is read each time, a settings
 * change applies to the next generator requested.
 */
using Resto.Front.Api.BindingAttributes;
using Resto.Front.Api.Data.Enums.SubSystemNm;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using Resto.Front.Api.ZatcaCashRegSA.Services.XmlDataGenerator;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaQrGeneratorFactory.QrGenerators;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaQrGeneratorFactory
{
    [BindingConfig(SubSystem.Bootstraper)]
    internal class ZatcaQrGeneratorFactory : IZatcaQrGeneratorFactory
    {
        private readonly SettingsService _settingsService;
        private readonly IZatcaStorage _zatcaStorage;
        private readonly IXmlDataGenerator _xmlDataGenerator;
        private readonly IShiftDataManager _shiftDataManager;

        public ZatcaQrGeneratorFactory(
            SettingsService settingsService,
            IZatcaStorage zatcaStorage,
            IXmlDataGenerator xmlDataGenerator,
            IShiftDataManager shiftDataManager)
        {
            _settingsService = settingsService;
            _zatcaStorage = zatcaStorage;
            _xmlDataGenerator = xmlDataGenerator;
            _shiftDataManager = shiftDataManager;
        }

        public IQrGenerator GetQrGenerator()
        {
            if(!_settingsService.EnablePhase2)
                return new SimpleGenerator();

            // Each call creates a new generator, while the injected services it receives are
            // shared between them.
            return new Phase2Generator(_zatcaStorage, _xmlDataGenerator, _shiftDataManager, _settingsService);
        }
    }
}
