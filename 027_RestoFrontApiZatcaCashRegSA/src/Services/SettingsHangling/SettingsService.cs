/*
 * Exposes the Settings.Default values as read-only properties, each read live on access, plus a
 * few derived values such as the portal type, the EGS serial and the storage path. The constructor
 * runs Validate over this instance and stores the outcome in IsValid and ValidationError; invalid
 * settings are logged but do not stop construction. Attributes on the properties drive that
 * validation: [RequiredSetting] marks strings that must not be blank, [NumericLimits] sets an
 * inclusive range, and [Sensitive] masks the value in the logged snapshot.
 */
using System.Collections.Specialized;
using System.IO;
using Resto.Front.Api.ZatcaCashRegSA.Attributes;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Properties;
using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling
{
    /// <summary>
    /// Represents a service for managing plugin settings, implementing validation and configuration logic.
    /// </summary>
    public class SettingsService
    {
        /// <summary>
        /// Gets a value indicating whether the plugin settings are valid.
        /// </summary>
        public bool IsValid { get; }
        /// <summary>
        /// Gets the validation error message if the settings are invalid.
        /// </summary>
        public string ValidationError { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsService"/> class.
        /// </summary>
        public SettingsService()
        {
            // Validation reads this instance's properties by reflection while the constructor is
            // still running, so IsValid and ValidationError still hold false and null in the
            // snapshot it logs.
            var validator = new Validate(this);
            IsValid = validator.IsValidConfig(out var error);
            ValidationError = error;
            // Nothing is thrown here; the error text stays available through ValidationError.
            if (!IsValid)
            {
                PluginContext.Log.DebugError($"Plugin settings are invalid, the plugin keeps running in a degraded state:\n{error}");
            }
        }
        
        /// <summary>
        /// Used as the plugins-menu caption and as the chooser popup title.
        /// </summary>
        public const string FrontName = "Zatca CR";
        /// <summary>
        /// EnableDeveloper on gives Dev whatever EnableSandBox is; otherwise EnableSandBox picks
        /// Simulation, and its absence gives Prod. Example: sandbox on and developer off gives
        /// Simulation; both off gives Prod.
        /// </summary>
        public EnumZatcaPortalType PortalType => EnableSandBox ? EnableDeveloper ? EnumZatcaPortalType.Dev : EnumZatcaPortalType.Simulation : !EnableDeveloper ? EnumZatcaPortalType.Prod : EnumZatcaPortalType.Dev;
        /// <summary>
        /// Static, so the reflection passes in Validate, which cover instance properties only,
        /// neither check nor log it; the directory is asked of the host on each read.
        /// </summary>
        public static string StoragePath => Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "storage");

        #region Invoice header param
        /// <summary>
        /// Every [RequiredSetting] property here is a string. Validate reads values with an
        /// as-string cast, so a non-string property would always count as empty.
        /// </summary>
        [RequiredSetting]
        internal string Currency => Settings.Default.Currency;
        #endregion

        #region Seller params
        [RequiredSetting]
        public string TaxScheme => Settings.Default.TaxScheme;
        #endregion
        
        #region Addresses
        [RequiredSetting]
        public string Country => Settings.Default.Country;

        [OptionalSetting]
        public string CountrySubentity => Settings.Default.CountrySubentity;

        [RequiredSetting]
        public string PostalZone => Settings.Default.PostalZone;

        [RequiredSetting]
        public string CitySubdivision => Settings.Default.CitySubdivision;

        [RequiredSetting]
        public string CityName => Settings.Default.CityName;
        #endregion

        public bool DebugMode => Settings.Default.DebugMode;

        #region Mapping settings
        [RequiredSetting]
        public string TaxDefault => Settings.Default.TaxDefault;
        #endregion

        #region mainLogicParams

        /// <summary>
        /// Max time for connection
        /// </summary>
        public int ConnectionTimeout => Settings.Default.ConnectionTimeout;

        [RequiredSetting]
        public string CompanyID => Settings.Default.CompanyID;

        public bool EnableSandBox => Settings.Default.EnableSandBox;

        public bool EnablePhase2 => Settings.Default.EnablePhase2;
        
        /// <summary>
        /// Must hold at least one entry; this is checked by Validate.CheckMappingSettings, since no
        /// attribute covers it.
        /// </summary>
        public StringCollection TaxMapping => Settings.Default.TaxMapping;
        #endregion

        #region deviceProperties

        [RequiredSetting]
        public string Email => Settings.Default.Email;

        /// <summary>
        /// Device serial number
        /// </summary>
        [RequiredSetting]
        public string SerialNo => Settings.Default.SerialNo;

        /// <summary>
        /// Serial number, that will be used to build the unique EGS model is constructed by tree fields: 
        /// 1-TalrodexFront|2-Zatca|3-FrontAwareness\n
        /// TalrodexFront - Talrodex registration name\n
        /// Zatca - business name\n
        /// FrontAwareness - front awareness serial number
        /// </summary>
        public string EgsSerialNumber => "1-TalrodexFront|2-Zatca|3-" + SerialNo;
        public bool EnableDeveloper => Settings.Default.EnableDeveloper;

        [RequiredSetting]
        public string SellerName => Settings.Default.SellerName;

        [RequiredSetting]
        public string BuildingNumber => Settings.Default.BuildingNumber;
        #endregion

        public bool SaveXml => Settings.Default.SaveXml;

        #region Plugin settings
        public double TimerInterval => Settings.Default.TimerInterval;

        [RequiredSetting]
        public string StreetName => Settings.Default.StreetName;

        [RequiredSetting]
        public string PlotIdentification => Settings.Default.PlotIdentification;

        [RequiredSetting]
        public string SellerID => Settings.Default.SellerID;

        [RequiredSetting]
        public string BranchName => Settings.Default.BranchName;

        /// <summary>
        /// Shown as *** in the logged settings snapshot; the property itself returns the real
        /// value.
        /// </summary>
        [RequiredSetting]
        [Sensitive]
        public string TerminalGroupId => Settings.Default.TerminalGroupId;

        [RequiredSetting]
        [Sensitive]
        public string TerminalId => Settings.Default.TerminalId;

        [RequiredSetting]
        public string EInvoiceUrl => Settings.Default.EInvoiceUrl;

        /// <summary>
        /// Base address of the ZATCA gateway; the portal path (developer-portal, simulation, core) is added to it.
        /// </summary>
        [RequiredSetting]
        public string ZatcaGatewayUrl => Settings.Default.ZatcaGatewayUrl;

        [RequiredSetting]
        public string CRNNumber => Settings.Default.CRNNumber;

        /// <summary>
        /// Same non-empty rule as TaxMapping.
        /// </summary>
        public StringCollection PaymentTypes => Settings.Default.PaymentTypes;
        
        public bool MappingPaymentTypesByName => Settings.Default.MappingPaymentTypesByName;
        #endregion
        
        #region Health diagnostics
        public bool EnableWarningMessage => Settings.Default.EnableWarningMessage;
        /// <summary>
        /// These interval settings carry no limits attribute, so any value passes validation.
        /// </summary>
        public int WarningMessageIntervalMin => Settings.Default.WarningMessageIntervalMin;
        public int DBMaintananceIntervalSec => Settings.Default.DBMaintananceIntervalSec;
        public int ClearOrdersIntervalHr => Settings.Default.ClearOrdersIntervalHr;
        public int HelthCheckIntervalMin => Settings.Default.HelthCheckIntervalMin;

        /// <summary>
        /// The range is inclusive: 1 and 1000 pass, while 0 or 1001 make the settings invalid. A
        /// [NumericLimits] attribute on a non-numeric property makes validation throw instead.
        /// </summary>
        [NumericLimits(1, 1000)]
        public int FailedOrdersThreshold => Settings.Default.FailedOrdersThreshold;

        [NumericLimits(1, 1440)]
        public int FailedOrdersWindowMin => Settings.Default.FailedOrdersWindowMin;

        [NumericLimits(1, 1000)]
        public int QueueLengthThreshold => Settings.Default.QueueLengthThreshold;
        #endregion
    }
}
