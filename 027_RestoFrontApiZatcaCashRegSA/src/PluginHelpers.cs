/*
 * Provides the shared helpers the plugin's other code calls: JSON conversion to strings and UTF-8
 * bytes, debug logging gated by a setting, credential and edit-session submission, a settings
 * snapshot, VAT rate mapping, conversion of a cheque task into invoice lines, and a per-device
 * shift file in the plugin's data directory. InitializeMapping fills the static VatMappings set
 * and the default mapping from settings. GetDefaultTax and GetDefaultTaxItem read that state, so
 * InitializeMapping must run before GenerateListInvoiceLine. The string and object JSON helpers
 * log and swallow errors, returning null or an empty string instead of throwing. ShiftData and
 * VatMapping are the small data types these helpers produce and read.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Newtonsoft.Json;

using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.Properties;
using Resto.Front.Api.ZatcaCashRegSA.Sql;

using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA
{
    internal static class PluginHelpers
    {
        /// <summary>
		/// Gets the front human readable name
		/// </summary>
		public static string FrontName => "Zatca CR";

        /// <summary>
		/// QR code tag
		/// </summary>
		public static string QrCode => "Zatca_QR";

        /// <summary>
		/// Hash tag
		/// </summary>
		public static string Hash => "Zatca_Hash";

        /// <summary>
        /// Custom debug methow for log
        /// </summary>
        /// <param name="log"></param>
        /// <param name="data"></param>
        /// <param name="ClassName"></param>
        /// <param name="LineNumber"></param>
        /// <param name="filename"></param>
        public static void Debug(this ILog log, object data, [CallerMemberName] string ClassName = "", [CallerLineNumber] long LineNumber = 0, [CallerFilePath] string filename = "")
        {
            // The object is turned into JSON with the shared loop-ignoring settings; unlike
            // ToJson, an error here is not caught and reaches the caller.
            var sendStr = JsonConvert.SerializeObject(data, jsonSerializerSettings);
            Debug(log, $"{ClassName} (file:{Path.GetFileName(filename)} , line {LineNumber}) ::\n{sendStr}");
        }

        /// <summary>
        /// Custom debug methow for log
        /// </summary>
        /// <param name="log"></param>
        /// <param name="text"></param>
        public static void Debug(this ILog log, string text)
        {
            // When DebugMode is off nothing is written; when it is on, the text goes out at Info
            // level with a "(DEBUG)" prefix.
            if (Settings.Default.DebugMode)
            {
                log.Info($"(DEBUG) {text}");
            }
        }

        /// <summary>
        /// Gets the Front user credentials for plugin
        /// </summary>
        /// <returns></returns>
        public static ICredentials GetCredentials(this IOperationService operationService)
        {
            if (operationService == null)
                throw new ArgumentNullException(nameof(operationService));

            try
            {
                // On AuthenticationException a warning is logged and the same exception is
                // rethrown, so the caller still sees the failure.
                return operationService.AuthenticateByPin("PLUGIN_USER_PIN");
            }
            catch (AuthenticationException)
            {
                PluginContext.Log.Warn("Cannot authenticate. Check pin for plugin user.");
                throw;
            }
        }

        /// <summary>
        /// Submits changes at edit session via plugin user
        /// </summary>
        /// <param name="os"></param>
        /// <param name="session"></param>
        /// <exception cref="OperationCanceledException"></exception>
        public static ISubmittedEntities SubmitChanges(this IOperationService os, IEditSession session)
        {
            if (os == null)
                throw new ArgumentNullException(nameof(os));
            if (session == null)
                throw new ArgumentNullException(nameof(session));

            // Both arguments must be non-null; the session is submitted with
            // os.GetDefaultCredentials(), not with GetCredentials above.
            return os.SubmitChanges(session, os.GetDefaultCredentials());
        }

        /// <summary>
        /// Initial load data from settings to zatca common config (kind of long term cache)
        /// </summary>
        /// <returns></returns>
        public static ZatcaCommonConfig InitializeZatcaCommonConfig()
        {
            // Reload re-reads the stored settings and drops unsaved in-memory changes, so the
            // returned object is a snapshot of what is persisted now. Later settings changes are
            // not seen until this method is called again.
            Settings.Default.Reload();
            return new ZatcaCommonConfig
            {
                Currency = Settings.Default.Currency,
                SellerName = Settings.Default.SellerName,
                SellerID = Settings.Default.SellerID,
                CompanyID = Settings.Default.CompanyID,
                TaxScheme = Settings.Default.TaxScheme,

                Country = Settings.Default.Country,
                CountrySubentity = Settings.Default.CountrySubentity,

                PostalZone = Settings.Default.PostalZone,
                CitySubdivision = Settings.Default.CitySubdivision,
                CityName = Settings.Default.CityName,
                StreetName = Settings.Default.StreetName,

                BuildingNumber = Settings.Default.BuildingNumber,
                PlotIdentification = Settings.Default.PlotIdentification,

                DebugMode = Settings.Default.DebugMode,
                CRNNumber = Settings.Default.CRNNumber
            };
        }

        /// <summary>
        /// Расширение для десериализации
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        internal static T FromJsonBinary<T>(this Binary data) where T : class
        {
            // Returns null for null data, and also when decoding or parsing fails, after logging
            // the error; the bytes are read as UTF-8 JSON, the inverse of ToJsonBinary.
            var t = (T)null;

            try
            {
                if (data != null)
                {
                    t = Encoding.UTF8.GetString(data.ToArray()).FromJson<T>();
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"FromJsonBinary :: {ex.Message}", ex);
            }

            return t;
        }

        /// <summary>
        /// Расширение для сериализации
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        internal static byte[] ToJsonBinary(this object obj)
        {
            // Encodes the ToJson result as UTF-8. Because ToJson returns an empty string on
            // failure, a failed serialization yields an empty array rather than an exception.
            return Encoding.UTF8.GetBytes(obj.ToJson());
        }

        /// <summary>
        /// Shared by Debug and ToJson. With ReferenceLoopHandling.Ignore, a property that points
        /// back to an object already being serialized is skipped instead of raising a
        /// self-referencing loop error.
        /// </summary>
        private static JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        /// <summary>
        /// Расширение для сериализации
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        internal static string ToJson(this object obj)
        {
            // On failure the error is logged and the empty string is returned, so callers get an
            // empty string rather than an exception.
            var result = string.Empty;

            try
            {
                result = JsonConvert.SerializeObject(obj, jsonSerializerSettings);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"ToJson :: {ex.Message}", ex);
            }

            return result;
        }

        /// <summary>
        /// Расширение для десериализации
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str"></param>
        /// <returns></returns>
        internal static T FromJson<T>(this string str) where T : class
        {
            // Any deserialization error, including malformed text, is logged, and null, the
            // default under the class constraint, is returned.
            var result = default(T);

            try
            {
                result = JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"ToJson :: {ex.Message}", ex);
            }

            return result;
        }

        /// <summary>
        /// Кол-во знаков после запятой для копеек
        /// </summary>
        private static int numberDigits => PluginContext.Operations.GetHostTerminalSettings().Culture.NumberFormat.CurrencyDecimalDigits;

        /// <summary>
		/// Цена деления копейки
		/// </summary>
		private static decimal module => (decimal)Math.Pow(10, PluginContext.Operations.GetHostTerminalSettings().Culture.NumberFormat.CurrencyDecimalDigits);

        /// <summary>
        /// Поиск VAT налога по оригинальному TAX из РМС
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static VatMapping GetDefaultTaxItem(this decimal? value)
        {
            var defValue = defaultVat;
            // A null rate falls back to the default mapping chosen by InitializeMapping; that
            // default is null until InitializeMapping has run, and also when it loaded no mapping.
            if (!(value is decimal key)) return defValue;

            // Matching is on TotalVat, the sum of both configured rates. With a setting "A;10;5",
            // TotalVat is 15, so an incoming rate of 15 finds key A, while an unmatched rate such
            // as 5 returns the default mapping.
            var item = VatMappings.FirstOrDefault(x => x.TotalVat == key);

            return (item ?? defValue);
        }

        /// <summary>
        /// Поиск VAT налога по оригинальному TAX из РМС
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal GetDefaultTax(this decimal? value)
        {
            // Same lookup as GetDefaultTaxItem but returns the rate; reading defaultVat.TotalVat
            // requires InitializeMapping to have set a default.
            var defValue = defaultVat.TotalVat;
            if (!(value is decimal key)) return defValue;

            var item = VatMappings.FirstOrDefault(x => x.TotalVat == key);

            // A matched rate is passed through Round2, while the fallback default rate is returned
            // as stored.
            return (item == null) ? defValue : item.TotalVat.Round2();
        }

        /// <summary>
        /// Соответствия ставок НДС из настроек
        /// </summary>
        public static HashSet<VatMapping> VatMappings;
        private static VatMapping defaultVat;

        /// <summary>
        /// Rebuilds VatMappings from scratch on each call, so earlier entries are dropped. Each
        /// TaxMapping entry must have the form "key;rate1;rate2" with a single-letter key. An entry
        /// that fails a check is logged and skipped without stopping the loop.
        /// </summary>
        public static void InitializeMapping()
        {
            VatMappings = new HashSet<VatMapping>();
            PluginContext.Log.Info("Loading VATs");
            if (Settings.Default.TaxMapping != null)
            {
                foreach (var vatString in Settings.Default.TaxMapping)
                {
                    // For example, "F;15;0" splits into "F", "15" and "0" and becomes key F with
                    // TotalVat 15, while "F;15" has only two parts and is rejected.
                    var vatParams = vatString.Split(';');
                    if (vatParams.Length != 3)
                    {
                        PluginContext.Log.Error("VAT '" + vatString + "' incorrect and not loaded.");
                        continue;
                    }
                    if (vatParams[0].Length != 1)
                    {
                        PluginContext.Log.Error($"VAT key '{vatParams[0]}' should have just 1 letter.");
                        continue;
                    }
                    // decimal.TryParse here uses the current culture, so whether "15.5" or "15,5"
                    // parses depends on the machine's decimal separator, which is what the error
                    // text points to.
                    if (!decimal.TryParse(vatParams[1], out decimal vat))
                    {
                        PluginContext.Log.Error($"VAT '{vatParams[0]}' has incorrect value 1 {vatParams[1]} try to use comma/dot to percent rate.");
                        continue;
                    }
                    if (!decimal.TryParse(vatParams[2], out decimal vat2))
                    {
                        PluginContext.Log.Error($"VAT '{vatParams[0]}' has incorrect value 2 {vatParams[2]} try to use comma/dot to percent rate.");
                        continue;
                    }
                    // The first entry for a key wins; a later entry with the same key is logged as
                    // a warning and ignored.
                    if (VatMappings.Any(x => x.Key == vatParams[0]) || !VatMappings.Add(new VatMapping(vatParams[0], vat, vat2)) )
                    {
                        PluginContext.Log.Warn("VAT '" + vatString + "' not added, beacuse key '"+ vatParams[0] + "' already exist.");
                        continue;
                    }
                    PluginContext.Log.Info("VAT '" + vatString + "' successful added.");
                }
            }

            if (VatMappings.Count == 1)
            {
                // одна ставка налога применяем её
                defaultVat= VatMappings.FirstOrDefault();
            }

            // The TaxDefault setting names a key. When it matches a loaded mapping, that mapping
            // becomes the default; otherwise the first mapping the set yields is used. With no
            // mappings loaded, the default is null.
            var tax = VatMappings.FirstOrDefault(x => x.Key.Equals(Settings.Default.TaxDefault));
            if (tax == null)
            {
                // если ставка не выбрана, то берём первую из списка
                PluginContext.Log.Info("Default VAT not selected. Set as 15%");
                defaultVat = VatMappings.FirstOrDefault();
            }
            else
            {
                // иначе из выбранных
                defaultVat = tax;
                PluginContext.Log.Info($"Default VAT '{tax.Key}' selected. Set as {defaultVat.OriginalVat} %");
            }
            PluginContext.Log.Info("VATs loaded.");
        }

        /// <summary>
        /// Заполняем список строк позиций из чека
        /// </summary>
        /// <param name="invoiceLine"></param>
        /// <param name="chequeTask"></param>
        internal static void GenerateListInvoiceLine(ref List<ZatcaInvoiceLine> invoiceLine, Front.Api.Data.Device.Tasks.ChequeTask chequeTask)
        {
            // Line ids start at 1 and advance only for lines that are added, so skipped zero-sum
            // sales leave no gaps; new lines are appended after whatever the caller's list already
            // holds.
            var id = 1;

            foreach (var item in chequeTask.Sales)
            {
                // Only an exact zero is skipped; a null Sum does not equal 0 here, so such a sale
                // is kept and treated as a sum of 0 below.
                if (item.Sum == 0) continue;

                var vat = item.Vat;
                var sum = item.Sum ?? 0;
                var price = item.Price ?? 0;
                // Sums and prices are treated as VAT-inclusive, and net is gross / (1 + rate /
                // 100). A sum of 115 at rate 15 gives 115 / 1.15 = 100 net and 15 tax in
                // TaxResultSum.
                var netSum = sum / (1 + (vat.GetDefaultTax() / 100));
                var netPrice = price / (1 + (vat.GetDefaultTax() / 100));
                var name = item.Name;
                var code = item.Code;
                // Every line gets the same measuring name.
                var msrName = "EA";

                var discounts = new List<DiscountInvoiceLine>();
                // A surcharge is recorded as a discount entry with negative Sum and NettoSum,
                // while a discount keeps positive values. Both are split into net like the line
                // sum, so a discount of 23 at 15 percent gives 20 net.
                if (item.IncreaseSum > 0)
                {
                    decimal incSum = (item.IncreaseSum ?? 0) / (1 + (vat.GetDefaultTax() / 100));
                    discounts.Add(new DiscountInvoiceLine { Name = "Increase", Sum = (-(item.IncreaseSum ?? 0)), NettoSum = -incSum, TaxPercent = vat.GetDefaultTax() });
                }
                if (item.DiscountSum > 0)
                {
                    var disSum = (item.DiscountSum ?? 0) / (1 + (vat.GetDefaultTax() / 100));
                    discounts.Add(new DiscountInvoiceLine { Name = "Discount", Sum = item.DiscountSum ?? 0, NettoSum = disSum, TaxPercent = vat.GetDefaultTax() });
                }

                // The tax fields are gross minus net, so net and tax always add back to the
                // cheque's sum and price. TaxPercent, TaxItemTotalVat and TaxItemKey come from the
                // same mapping lookup and fall back to the default mapping for an unmatched rate.
                var ext = new ZatcaInvoiceLine
                {
                    Id = id,
                    Amount = item.Amount ?? 0,
                    ResultSum = sum,
                    NettoResultSum = netSum,
                    TaxResultSum = sum - netSum,
                    TaxPercent = vat.GetDefaultTax(),
                    ProductName = name,
                    ProductNumber = code,
                    Price = price,
                    NetPrice = netPrice,
                    TaxPrice = price - netPrice,
                    MeasuringName = msrName,
                    Discounts = discounts,
                    TaxItemTotalVat = GetDefaultTaxItem(vat).TotalVat,
                    TaxItemKey = GetDefaultTaxItem(vat).Key
                };

                invoiceLine.Add(ext);

                id++;
            }
        }

        /// <summary>
        /// Информация по текущей смене
        /// </summary>
        /// <param name="device"></param>
        public static void SaveShiftData(ICashRegisterInfo device)
        {
            // Writes a JSON record to "<device id>_shift.json" in the plugin data directory,
            // replacing any earlier file. The record holds device.Number as ShiftNumber and the
            // current UTC time; GetShiftData and DeleteShiftData use the same file name.
            var dev = device.Id;
            var snmb = device.Number;

            File.WriteAllText(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{dev}_shift.json"),
                JsonConvert.SerializeObject(new ShiftData { ShiftNumber = snmb, Date = DateTime.UtcNow }));
        }

        /// <summary>
        /// Информация по текущей смене
        /// </summary>
        /// <param name="device"></param>
        public static void DeleteShiftData(ICashRegisterInfo device)
        {
            var dev = device.Id;
            var path = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{dev}_shift.json");
            // Deletion is skipped when the file is absent, so calling this with no saved shift
            // does nothing.
            if (File.Exists(path)) File.Delete(path);
        }

        /// <summary>
        /// Информация по текущей смене
        /// </summary>
        /// <param name="device"></param>
        public static ShiftData GetShiftData(ICashRegisterInfo device)
        {
            // Returns null when the file is missing, and also when reading or parsing it throws,
            // since every exception is swallowed; callers must treat null as no saved shift.
            ShiftData result = null;
            var dev = device.Id;
            var path = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{dev}_shift.json");

            if (File.Exists(path))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<ShiftData>(File.ReadAllText(path));
                }
                catch { }
            }

            return result;
        }

        /// <summary>
        /// Версия БД
        /// </summary>
        public static string VersionDB = "001";
    }
    /// <summary>
    /// Saved per device by SaveShiftData and also stored as JSON bytes in an order row by
    /// ZatcaContext.AddRequestBeforeSend.
    /// </summary>
    public class ShiftData
    {
        public int ShiftNumber { get; set; }
        /// <summary>
        /// Set from DateTime.UtcNow by SaveShiftData, so it holds UTC, not local time.
        /// </summary>
        public DateTime Date { get; set; }
    }
    /// <summary>
    /// Сопоставление ставок НДС по ключу из настроек
    /// </summary>
    public class VatMapping
    {
        /// <summary>
        /// Ключ среди настроек ["F", "G", ...]
        /// </summary>
        public string Key { get; internal set; }
        /// <summary>
        /// Ставка НДС 1
        /// </summary>
        public decimal OriginalVat { get; internal set; }
        /// <summary>
        /// Ставка НДС 2
        /// </summary>
        public decimal AdditionalVat { get; internal set; }
        /// <summary>
        /// Ставка НДС сумма 1 + 2
        /// </summary>
        public decimal TotalVat { get; internal set; }

        /// <summary>
        /// TotalVat is fixed here as the sum of both rates, so 10 and 5 give 15; this total is what
        /// GetDefaultTax matches against a cheque's rate. Changing OriginalVat or AdditionalVat
        /// later through their internal setters does not update it.
        /// </summary>
        public VatMapping(string _key, decimal _originalVat, decimal _additionalVat)
        {
            Key = _key;
            OriginalVat = _originalVat;
            AdditionalVat = _additionalVat;
            TotalVat = (_originalVat + _additionalVat);
        }
    }

    /// <summary>
    /// StringWriter reports UTF-16 as its Encoding. Returning UTF8Encoding(false) makes writers
    /// that consult it, such as an XmlWriter writing its declaration, announce UTF-8 with no
    /// byte-order mark.
    /// </summary>
    internal class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get { return new UTF8Encoding(false); }
        }
    }
}
