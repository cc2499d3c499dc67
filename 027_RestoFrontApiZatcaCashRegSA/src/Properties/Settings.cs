// The plug-in's settings (Settings.settings). The host runs a plug-in with its own configuration file, so the
// values are read from and saved to <assembly>.dll.config beside the plug-in (userSettings section).
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Resto.Front.Api.ZatcaCashRegSA.Properties
{
    [SettingsProvider(typeof(PluginConfigSettingsProvider))]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("SAR")]
        public string Currency { get => (string)this[nameof(Currency)]; set => this[nameof(Currency)] = value; }

        [UserScopedSetting, DefaultSettingValue("VAT")]
        public string TaxScheme { get => (string)this[nameof(TaxScheme)]; set => this[nameof(TaxScheme)] = value; }

        [UserScopedSetting, DefaultSettingValue("SA")]
        public string Country { get => (string)this[nameof(Country)]; set => this[nameof(Country)] = value; }

        [UserScopedSetting, DefaultSettingValue("Riyadh Region")]
        public string CountrySubentity { get => (string)this[nameof(CountrySubentity)]; set => this[nameof(CountrySubentity)] = value; }

        [UserScopedSetting, DefaultSettingValue("12345")]
        public string PostalZone { get => (string)this[nameof(PostalZone)]; set => this[nameof(PostalZone)] = value; }

        [UserScopedSetting, DefaultSettingValue("Olaya")]
        public string CitySubdivision { get => (string)this[nameof(CitySubdivision)]; set => this[nameof(CitySubdivision)] = value; }

        [UserScopedSetting, DefaultSettingValue("Riyadh")]
        public string CityName { get => (string)this[nameof(CityName)]; set => this[nameof(CityName)] = value; }

        [UserScopedSetting, DefaultSettingValue("King Fahd Road")]
        public string StreetName { get => (string)this[nameof(StreetName)]; set => this[nameof(StreetName)] = value; }

        [UserScopedSetting, DefaultSettingValue("1234")]
        public string BuildingNumber { get => (string)this[nameof(BuildingNumber)]; set => this[nameof(BuildingNumber)] = value; }

        [UserScopedSetting, DefaultSettingValue("0000")]
        public string PlotIdentification { get => (string)this[nameof(PlotIdentification)]; set => this[nameof(PlotIdentification)] = value; }

        [UserScopedSetting, DefaultSettingValue("Cafe")]
        public string SellerName { get => (string)this[nameof(SellerName)]; set => this[nameof(SellerName)] = value; }

        [UserScopedSetting, DefaultSettingValue("CRN")]
        public string SellerID { get => (string)this[nameof(SellerID)]; set => this[nameof(SellerID)] = value; }

        [UserScopedSetting, DefaultSettingValue("300000000000003")]
        public string CompanyID { get => (string)this[nameof(CompanyID)]; set => this[nameof(CompanyID)] = value; }

        [UserScopedSetting, DefaultSettingValue("1010010000")]
        public string CRNNumber { get => (string)this[nameof(CRNNumber)]; set => this[nameof(CRNNumber)] = value; }

        [UserScopedSetting, DefaultSettingValue("Main")]
        public string BranchName { get => (string)this[nameof(BranchName)]; set => this[nameof(BranchName)] = value; }

        [UserScopedSetting, DefaultSettingValue("cafe@localhost")]
        public string Email { get => (string)this[nameof(Email)]; set => this[nameof(Email)] = value; }

        [UserScopedSetting, DefaultSettingValue("1")]
        public string SerialNo { get => (string)this[nameof(SerialNo)]; set => this[nameof(SerialNo)] = value; }

        [UserScopedSetting, DefaultSettingValue("S")]
        public string TaxDefault { get => (string)this[nameof(TaxDefault)]; set => this[nameof(TaxDefault)] = value; }

        [UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>S;15;0</string><string>Z;0;0</string></ArrayOfString>")]
        public StringCollection TaxMapping { get => (StringCollection)this[nameof(TaxMapping)]; set => this[nameof(TaxMapping)] = value; }

        [UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><string>Cash|10</string><string>Visa|48</string></ArrayOfString>")]
        public StringCollection PaymentTypes { get => (StringCollection)this[nameof(PaymentTypes)]; set => this[nameof(PaymentTypes)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool MappingPaymentTypesByName { get => (bool)this[nameof(MappingPaymentTypesByName)]; set => this[nameof(MappingPaymentTypesByName)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnablePhase2 { get => (bool)this[nameof(EnablePhase2)]; set => this[nameof(EnablePhase2)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableSandBox { get => (bool)this[nameof(EnableSandBox)]; set => this[nameof(EnableSandBox)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableDeveloper { get => (bool)this[nameof(EnableDeveloper)]; set => this[nameof(EnableDeveloper)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DebugMode { get => (bool)this[nameof(DebugMode)]; set => this[nameof(DebugMode)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SaveXml { get => (bool)this[nameof(SaveXml)]; set => this[nameof(SaveXml)] = value; }

        [UserScopedSetting, DefaultSettingValue("30")]
        public int ConnectionTimeout { get => (int)this[nameof(ConnectionTimeout)]; set => this[nameof(ConnectionTimeout)] = value; }

        [UserScopedSetting, DefaultSettingValue("30")]
        public double TimerInterval { get => (double)this[nameof(TimerInterval)]; set => this[nameof(TimerInterval)] = value; }

        [UserScopedSetting, DefaultSettingValue("terminal-group")]
        public string TerminalGroupId { get => (string)this[nameof(TerminalGroupId)]; set => this[nameof(TerminalGroupId)] = value; }

        [UserScopedSetting, DefaultSettingValue("terminal-1")]
        public string TerminalId { get => (string)this[nameof(TerminalId)]; set => this[nameof(TerminalId)] = value; }

        [UserScopedSetting, DefaultSettingValue("http://127.0.0.1:8092")]
        public string EInvoiceUrl { get => (string)this[nameof(EInvoiceUrl)]; set => this[nameof(EInvoiceUrl)] = value; }

        [UserScopedSetting, DefaultSettingValue("http://127.0.0.1:8091/e-invoicing")]
        public string ZatcaGatewayUrl { get => (string)this[nameof(ZatcaGatewayUrl)]; set => this[nameof(ZatcaGatewayUrl)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableWarningMessage { get => (bool)this[nameof(EnableWarningMessage)]; set => this[nameof(EnableWarningMessage)] = value; }

        [UserScopedSetting, DefaultSettingValue("30")]
        public int WarningMessageIntervalMin { get => (int)this[nameof(WarningMessageIntervalMin)]; set => this[nameof(WarningMessageIntervalMin)] = value; }

        [UserScopedSetting, DefaultSettingValue("3600")]
        public int DBMaintananceIntervalSec { get => (int)this[nameof(DBMaintananceIntervalSec)]; set => this[nameof(DBMaintananceIntervalSec)] = value; }

        [UserScopedSetting, DefaultSettingValue("720")]
        public int ClearOrdersIntervalHr { get => (int)this[nameof(ClearOrdersIntervalHr)]; set => this[nameof(ClearOrdersIntervalHr)] = value; }

        [UserScopedSetting, DefaultSettingValue("5")]
        public int HelthCheckIntervalMin { get => (int)this[nameof(HelthCheckIntervalMin)]; set => this[nameof(HelthCheckIntervalMin)] = value; }

        [UserScopedSetting, DefaultSettingValue("10")]
        public int FailedOrdersThreshold { get => (int)this[nameof(FailedOrdersThreshold)]; set => this[nameof(FailedOrdersThreshold)] = value; }

        [UserScopedSetting, DefaultSettingValue("60")]
        public int FailedOrdersWindowMin { get => (int)this[nameof(FailedOrdersWindowMin)]; set => this[nameof(FailedOrdersWindowMin)] = value; }

        [UserScopedSetting, DefaultSettingValue("50")]
        public int QueueLengthThreshold { get => (int)this[nameof(QueueLengthThreshold)]; set => this[nameof(QueueLengthThreshold)] = value; }
    }

    /// <summary>Keeps the settings in the userSettings section of the plug-in's own .dll.config.</summary>
    internal sealed class PluginConfigSettingsProvider : SettingsProvider
    {
        public override string ApplicationName { get; set; } = "Resto.Front.Api.ZatcaCashRegSA";

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config) => base.Initialize(ApplicationName, config);

        public static string ConfigPath => typeof(Settings).Assembly.Location + ".config";

        private static XElement Section(XDocument doc, bool create)
        {
            var root = doc.Root;
            var user = root.Element("userSettings") ?? (create ? Add(root, "userSettings") : null);
            return user?.Element(typeof(Settings).FullName) ?? (create ? Add(user, typeof(Settings).FullName) : null);
        }

        private static XElement Add(XElement parent, string name)
        {
            var element = new XElement(name);
            parent.Add(element);
            return element;
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var section = File.Exists(ConfigPath) ? Section(XDocument.Load(ConfigPath), false) : null;
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                var stored = section?.Elements("setting").FirstOrDefault(s => (string)s.Attribute("name") == property.Name)?.Element("value");
                if (stored != null)
                    value.SerializedValue = property.SerializeAs == SettingsSerializeAs.Xml ? stored.Elements().FirstOrDefault()?.ToString() : stored.Value;
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            var doc = File.Exists(ConfigPath) ? XDocument.Load(ConfigPath) : new XDocument(new XElement("configuration"));
            var section = Section(doc, true);
            foreach (SettingsPropertyValue value in collection)
            {
                section.Elements("setting").Where(s => (string)s.Attribute("name") == value.Name).Remove();
                object content = value.Property.SerializeAs == SettingsSerializeAs.Xml ? (object)XElement.Parse((string)value.SerializedValue) : value.SerializedValue;
                section.Add(new XElement("setting", new XAttribute("name", value.Name), new XAttribute("serializeAs", value.Property.SerializeAs), new XElement("value", content)));
            }
            doc.Save(ConfigPath);
        }
    }
}
