/*
 * Parses one "key;rate;extra" setting line into a VAT mapping whose total is the sum of the two
 * rates.
 */
using Resto.Front.Api.ZatcaCashRegSA.Extensions;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.Mappers.VatMapper
{
    public class VatMapping
    {
        public VatMapping(string _key, decimal _originalVat, decimal _additionalVat)
        {
            Key = _key;
            OriginalVat = _originalVat;
            AdditionalVat = _additionalVat;
            // TotalVat is fixed here as the sum; setting OriginalVat or AdditionalVat later does
            // not recompute it.
            TotalVat = _originalVat + _additionalVat;
        }

        public string Key { get; internal set; }

        public decimal OriginalVat { get; internal set; }

        public decimal AdditionalVat { get; internal set; }

        public decimal TotalVat { get; internal set; }

        public static bool TryParse(string str, out VatMapping mapping)
        {
            // Example: "A;15;0" gives key A and a total of 15 + 0 = 15. "A;15" or a two-letter key
            // such as "AB;15;0" is logged and rejected, leaving mapping null.
            var array = str.Split(new char[] { ';' });
            mapping = null;

            if (array.Length != 3)
            {
                PluginLog.DebugError(PluginContext.Log, $"VAT '{str}' incorrect and not loaded.");
                return false;
            }

            if (array[0].Length != 1)
            {
                PluginLog.DebugError(PluginContext.Log, $"VAT key '{array[0]}' should have just 1 letter.");
                return false;
            }
            
            // decimal.TryParse uses the current culture, so whether "2.5" or "2,5" parses depends
            // on the machine's decimal separator.
            if (!decimal.TryParse(array[1], out decimal val1))
            {
                PluginLog.DebugError(PluginContext.Log, $"VAT '{array[0]}' has incorrect value 1 {array[1]} try to use comma/dot to percent rate.");
                return false;
            }

            if (!decimal.TryParse(array[2], out decimal val2))
            {
                PluginLog.DebugError(PluginContext.Log, $"VAT '{array[0]}' has incorrect value 2 {array[2]} try to use comma/dot to percent rate.");
                return false;
            }

            mapping = new VatMapping(array[0], val1, val2);
            return true;
        }
    }
}
