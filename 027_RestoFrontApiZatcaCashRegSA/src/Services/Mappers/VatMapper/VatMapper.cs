/*
 * Loads VAT rates from the TaxMapping setting at construction and chooses a default rate among
 * them. GetDefaultTaxItem and GetDefaultTax look a rate up by its total percentage and fall back
 * to the default when the value is null or no mapping's total matches.
 */
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using System.Collections.Generic;
using System.Linq;
using ZatcaParser.Extensions;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.Mappers.VatMapper
{
    internal class VatMapper : IVatMapper
    {
        private readonly HashSet<VatMapping> _vatMappings = new HashSet<VatMapping>();
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Set once by SetDefaultVat and read by both lookups; it stays null if no mapping was
        /// parsed.
        /// </summary>
        private VatMapping _defaultVat;

        public VatMapper(SettingsService settingsService)
        {
            _settingsService = settingsService;
            InitializeMapping();
        }

        public VatMapping GetDefaultTaxItem(decimal? value)
        {
            var defaultValue = _defaultVat;

            if (!value.HasValue)
                return defaultValue;

            // Matching uses exact decimal equality on TotalVat: with a mapping of 15 + 0, a value
            // of 15 returns that mapping, while 14.99 returns the default.
            return _vatMappings.FirstOrDefault(x => x.TotalVat == value) ?? defaultValue;
        }

        public decimal GetDefaultTax(decimal? value)
        {
            var defaultValue = _defaultVat.TotalVat;

            if (!value.HasValue)
                return defaultValue;

            var taxMapping = _vatMappings.FirstOrDefault(x => x.TotalVat == value);
            if (taxMapping == null)
                return defaultValue;

            // Only a matched rate goes through Round2; the default total is returned as stored.
            return taxMapping.TotalVat.Round2();
        }

        void InitializeMapping()
        {
            PluginLog.StartMethod(PluginContext.Log);

            if (_settingsService.TaxMapping != null)
            {
                foreach (var vat in _settingsService.TaxMapping)
                {
                    // Lines that fail to parse are logged inside TryParse and skipped, so the
                    // remaining lines still load.
                    if (VatMapping.TryParse(vat, out var taxMapping))
                    {
                        if (!_vatMappings.Add(taxMapping))
                        {
                            PluginLog.DebugWarn(PluginContext.Log, $"VAT '{vat}' not added, beacuse key '{taxMapping.Key}' already exist.");
                            continue;
                        }

                        PluginLog.DebugInfo(PluginContext.Log, $"VAT '{vat}' successful added.");
                    }
                }
            }

            SetDefaultVat();

            PluginLog.FinishMethod(PluginContext.Log);
        }

        void SetDefaultVat()
        {
            if (_vatMappings.Count == 1)
            {
                _defaultVat = _vatMappings.FirstOrDefault();
            }

            // The default is the mapping whose one-letter Key equals TaxDefault; if none matches,
            // the first mapping the set yields is taken instead.
            var defaultVat = _vatMappings.FirstOrDefault(x => x.Key.Equals(_settingsService.TaxDefault));
            if (defaultVat == null)
            {
                PluginLog.DebugInfo(PluginContext.Log, "Default VAT not selected. Set as 15%");
                _defaultVat = _vatMappings.FirstOrDefault();
            }
            else
            {
                _defaultVat = defaultVat;
                PluginLog.DebugInfo(PluginContext.Log, $"Default VAT '{defaultVat.Key}' selected. Set as {_defaultVat.OriginalVat} %");
            }
        }
    }
}
