/*
 * Builds a new ZatcaCommonConfig on each call by copying the seller, address, tax, currency and
 * debug values from SettingsService, so each caller gets its own snapshot of the settings at that
 * moment.
 */
using Resto.Front.Api.ZatcaCashRegSA.Properties;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.CommonConfig
{
    internal class ZatcaCommonConfigFactory : IZatcaCommonConfigFactory
    {
        private readonly SettingsService settingsService;
        public ZatcaCommonConfigFactory(SettingsService settingsService)
        {
            this.settingsService = settingsService;
        }

        public ZatcaCommonConfig GetConfig()
        {
            // Reload refreshes the application settings from persistent storage first, so values
            // saved since the previous call are used instead of stale in-memory ones.
            Settings.Default.Reload();

            return new ZatcaCommonConfig()
            {
                Currency = settingsService.Currency,
                SellerName = settingsService.SellerName,
                SellerID = settingsService.SellerID,
                CompanyID = settingsService.CompanyID,
                TaxScheme = settingsService.TaxScheme,
                Country = settingsService.Country,

                CountrySubentity = settingsService.CountrySubentity,
                PostalZone = settingsService.PostalZone,
                CitySubdivision = settingsService.CitySubdivision,
                CityName = settingsService.CityName,
                StreetName = settingsService.StreetName,
                BuildingNumber = settingsService.BuildingNumber,
                PlotIdentification = settingsService.PlotIdentification,
                DebugMode = settingsService.DebugMode,
                CRNNumber = settingsService.CRNNumber
            };
        }
    }
}
