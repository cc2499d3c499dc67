/*
 * Maps a cheque payment to a numeric type code using "name|code" lines from settings, parsed once
 * at construction into a dictionary with lower-cased keys. TryGetPaymentCode looks up either the
 * payment's own name or, when MappingPaymentTypesByName is off, the Kind of the front's payment
 * type that has that name.
 */
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.Mappers.PaymentTypeMapper
{
    internal class PaymentTypeMapper : IPaymentTypeMapper
    {
        readonly SettingsService _settingsService;
        readonly Dictionary<string, int> _paymentTypesMapping = new Dictionary<string, int>();

        public PaymentTypeMapper(SettingsService settingsService)
        {
            _settingsService = settingsService;
            LoadPaymentTypes();
        }

        public bool TryGetPaymentCode(ChequePayment payment, out int typeCode)
        {
            var findValue = payment.Name;

            if (!_settingsService.MappingPaymentTypesByName)
            {
                // In by-kind mode the key is the Kind enum's name, so settings lines must name
                // kinds rather than payment names; a payment name with no matching payment type
                // returns false with code -1.
                var paymentType = PluginContext.Operations.GetPaymentTypes().FirstOrDefault(p => p.Name == payment.Name);
                if (paymentType == null)
                {
                    typeCode = -1;
                    return false;
                }

                findValue = paymentType.Kind.ToString();
            }
            // Both sides are lower-cased, so "Cash|1" matches a payment named "CASH"; an unknown
            // key returns false with typeCode 0.
            return _paymentTypesMapping.TryGetValue(findValue.ToLower(), out typeCode);
        }

        void LoadPaymentTypes()
        {
            PluginLog.StartMethod(PluginContext.Log);

            foreach (var item in _settingsService.PaymentTypes)
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                // Only the first two parts count, so "Cash|1|x" maps cash to 1. An entry without
                // '|' or with a non-integer code is logged and skipped.
                var arr = item.Split('|');
                if (arr.Length < 2)
                {
                    PluginLog.DebugWarn(PluginContext.Log, Language.PaymentTypeSettingFail, item.ToString());
                    continue;
                }

                if (!int.TryParse(arr[1], out int typeCode))
                {
                    PluginLog.DebugWarn(PluginContext.Log, Language.PaymentTypeSettingFail, item.ToString());
                    continue;
                }

                // Indexer assignment lets a later line for the same name replace an earlier one
                // instead of throwing.
                _paymentTypesMapping[arr[0].ToLower()] = typeCode;
            }

            if (_paymentTypesMapping.Count <= 0)
            {
                PluginLog.DebugError(PluginContext.Log, Language.PaymentTypesEmpty);
            }

            PluginLog.DebugInfo(PluginContext.Log, "Payment mapping", _paymentTypesMapping);
            PluginLog.FinishMethod(PluginContext.Log);
        }
    }
}
