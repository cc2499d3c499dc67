// Stand-in for the UblSharp package (not served by the registry): the UBL 2.1 invoice types and members
// that ZatcaParser calls, serialized by XmlSerializer into real UBL 2.1 XML (cac/cbc namespaces, UBL order).
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using System.Xml.Serialization;
using UblSharp.CommonAggregateComponents;
using UblSharp.CommonBasicComponents;
using UblSharp.UnqualifiedDataTypes;

namespace UblSharp
{
    internal static class Ns
    {
        public const string Inv = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    }

    [XmlRoot("Invoice", Namespace = Ns.Inv)]
    public class InvoiceType
    {
        [XmlNamespaceDeclarations] public XmlSerializerNamespaces Xmlns { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ProfileID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public IdentifierType UUID { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public DateType IssueDate { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public TimeType IssueTime { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public CodeType InvoiceTypeCode { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public CodeType DocumentCurrencyCode { get; set; }
        [XmlElement(Namespace = Ns.Cbc)] public CodeType TaxCurrencyCode { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public OrderReferenceType OrderReference { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<BillingReferenceType> BillingReference { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<DocumentReferenceType> AdditionalDocumentReference { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public SupplierPartyType AccountingSupplierParty { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public CustomerPartyType AccountingCustomerParty { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<PaymentMeansType> PaymentMeans { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<AllowanceChargeType> AllowanceCharge { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<TaxTotalType> TaxTotal { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public MonetaryTotalType LegalMonetaryTotal { get; set; }
        [XmlElement(Namespace = Ns.Cac)] public List<InvoiceLineType> InvoiceLine { get; set; }

        /// <summary>The invoice as a UBL 2.1 XML document, with the prefixes from Xmlns.</summary>
        public XDocument ToXDocument()
        {
            var text = new System.IO.StringWriter();
            new XmlSerializer(typeof(InvoiceType)).Serialize(text, this, Xmlns);
            return XDocument.Parse(text.ToString());
        }
    }
}

namespace UblSharp.CommonBasicComponents
{
    using System.Xml.Serialization;

    public class IdentifierType
    {
        [XmlAttribute] public string schemeID { get; set; }
        [XmlText] public string Value { get; set; }
        public static implicit operator IdentifierType(string value) => value == null ? null : new IdentifierType { Value = value };
    }

    public class CodeType
    {
        [XmlAttribute] public string name { get; set; }
        [XmlText] public string Value { get; set; }
        public static implicit operator CodeType(string value) => value == null ? null : new CodeType { Value = value };
    }

    public class TextType
    {
        [XmlText] public string Value { get; set; }
        public static implicit operator TextType(string value) => value == null ? null : new TextType { Value = value };
    }

    public class NameType
    {
        [XmlText] public string Value { get; set; }
        public static implicit operator NameType(string value) => value == null ? null : new NameType { Value = value };
    }
}

namespace UblSharp.UnqualifiedDataTypes
{
    public class AmountType { [XmlAttribute] public string currencyID { get; set; } [XmlIgnore] public decimal Value { get; set; } [XmlText] public string Text { get => Value.ToString(CultureInfo.InvariantCulture); set => Value = decimal.Parse(value, CultureInfo.InvariantCulture); } }
    public class QuantityType { [XmlAttribute] public string unitCode { get; set; } [XmlIgnore] public decimal Value { get; set; } [XmlText] public string Text { get => Value.ToString(CultureInfo.InvariantCulture); set => Value = decimal.Parse(value, CultureInfo.InvariantCulture); } }
    public class MeasureType { [XmlAttribute] public string unitCode { get; set; } [XmlIgnore] public decimal Value { get; set; } [XmlText] public string Text { get => Value.ToString(CultureInfo.InvariantCulture); set => Value = decimal.Parse(value, CultureInfo.InvariantCulture); } }
    public class PercentType { [XmlIgnore] public decimal Value { get; set; } [XmlText] public string Text { get => Value.ToString(CultureInfo.InvariantCulture); set => Value = decimal.Parse(value, CultureInfo.InvariantCulture); } }
    public class NumericType { [XmlIgnore] public decimal Value { get; set; } [XmlText] public string Text { get => Value.ToString(CultureInfo.InvariantCulture); set => Value = decimal.Parse(value, CultureInfo.InvariantCulture); } }
    public class IndicatorType { [XmlText] public bool Value { get; set; } }
    public class DateType { [XmlText] public string ValueString { get; set; } }
    public class TimeType { [XmlText] public string ValueString { get; set; } }
    public class BinaryObjectType { [XmlAttribute] public string mimeCode { get; set; } [XmlText] public byte[] Value { get; set; } }
}

namespace UblSharp.CommonAggregateComponents
{
    using C = UblSharp.Ns;

    public class OrderReferenceType { [XmlElement(Namespace = C.Cbc)] public IdentifierType ID { get; set; } }
    public class BillingReferenceType { [XmlElement(Namespace = C.Cac)] public DocumentReferenceType InvoiceDocumentReference { get; set; } }

    public class DocumentReferenceType
    {
        [XmlElement(Namespace = C.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = C.Cbc)] public IdentifierType UUID { get; set; }
        [XmlElement(Namespace = C.Cac)] public AttachmentType Attachment { get; set; }
    }

    public class AttachmentType { [XmlElement(Namespace = C.Cbc)] public BinaryObjectType EmbeddedDocumentBinaryObject { get; set; } }
    public class SupplierPartyType { [XmlElement(Namespace = C.Cac)] public PartyType Party { get; set; } }
    public class CustomerPartyType { [XmlElement(Namespace = C.Cac)] public PartyType Party { get; set; } }

    public class PartyType
    {
        [XmlElement(Namespace = C.Cac)] public List<PartyIdentificationType> PartyIdentification { get; set; }
        [XmlElement(Namespace = C.Cac)] public AddressType PostalAddress { get; set; }
        [XmlElement(Namespace = C.Cac)] public List<PartyTaxSchemeType> PartyTaxScheme { get; set; }
        [XmlElement(Namespace = C.Cac)] public List<PartyLegalEntityType> PartyLegalEntity { get; set; }
    }

    public class PartyIdentificationType { [XmlElement(Namespace = C.Cbc)] public IdentifierType ID { get; set; } }

    public class AddressType
    {
        [XmlElement(Namespace = C.Cbc)] public NameType StreetName { get; set; }
        [XmlElement(Namespace = C.Cbc)] public TextType BuildingNumber { get; set; }
        [XmlElement(Namespace = C.Cbc)] public TextType PlotIdentification { get; set; }
        [XmlElement(Namespace = C.Cbc)] public NameType CitySubdivisionName { get; set; }
        [XmlElement(Namespace = C.Cbc)] public NameType CityName { get; set; }
        [XmlElement(Namespace = C.Cbc)] public TextType PostalZone { get; set; }
        [XmlElement(Namespace = C.Cbc)] public TextType CountrySubentity { get; set; }
        [XmlElement(Namespace = C.Cac)] public CountryType Country { get; set; }
    }

    public class CountryType { [XmlElement(Namespace = C.Cbc)] public CodeType IdentificationCode { get; set; } }

    public class PartyTaxSchemeType
    {
        [XmlElement(Namespace = C.Cbc)] public IdentifierType CompanyID { get; set; }
        [XmlElement(Namespace = C.Cac)] public TaxSchemeType TaxScheme { get; set; }
    }

    public class TaxSchemeType { [XmlElement(Namespace = C.Cbc)] public IdentifierType ID { get; set; } }
    public class PartyLegalEntityType { [XmlElement(Namespace = C.Cbc)] public NameType RegistrationName { get; set; } }

    public class PaymentMeansType
    {
        [XmlElement(Namespace = C.Cbc)] public CodeType PaymentMeansCode { get; set; }
        [XmlElement(Namespace = C.Cbc)] public List<TextType> InstructionNote { get; set; }
    }

    public class AllowanceChargeType
    {
        [XmlElement(Namespace = C.Cbc)] public IndicatorType ChargeIndicator { get; set; }
        [XmlElement(Namespace = C.Cbc)] public CodeType AllowanceChargeReasonCode { get; set; }
        [XmlElement(Namespace = C.Cbc)] public List<TextType> AllowanceChargeReason { get; set; }
        [XmlElement(Namespace = C.Cbc)] public NumericType MultiplierFactorNumeric { get; set; }
        [XmlElement(Namespace = C.Cbc)] public IndicatorType PrepaidIndicator { get; set; }
        [XmlElement(Namespace = C.Cbc)] public NumericType SequenceNumeric { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType Amount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType BaseAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public CodeType AccountingCostCode { get; set; }
        [XmlElement(Namespace = C.Cbc)] public TextType AccountingCost { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType PerUnitAmount { get; set; }
        [XmlElement(Namespace = C.Cac)] public List<TaxCategoryType> TaxCategory { get; set; }
        [XmlElement(Namespace = C.Cac)] public TaxTotalType TaxTotal { get; set; }
    }

    public class TaxTotalType
    {
        [XmlElement(Namespace = C.Cbc)] public AmountType TaxAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType RoundingAmount { get; set; }
        [XmlElement(Namespace = C.Cac)] public List<TaxSubtotalType> TaxSubtotal { get; set; }
    }

    public class TaxSubtotalType
    {
        [XmlElement(Namespace = C.Cbc)] public AmountType TaxableAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType TaxAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public NumericType CalculationSequenceNumeric { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType TransactionCurrencyTaxAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public PercentType Percent { get; set; }
        [XmlElement(Namespace = C.Cbc)] public MeasureType BaseUnitMeasure { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType PerUnitAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public TextType TierRange { get; set; }
        [XmlElement(Namespace = C.Cbc)] public PercentType TierRatePercent { get; set; }
        [XmlElement(Namespace = C.Cac)] public TaxCategoryType TaxCategory { get; set; }
    }

    public class TaxCategoryType
    {
        [XmlElement(Namespace = C.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = C.Cbc)] public NameType Name { get; set; }
        [XmlElement(Namespace = C.Cbc)] public PercentType Percent { get; set; }
        [XmlElement(Namespace = C.Cbc)] public MeasureType BaseUnitMeasure { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType PerUnitAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public CodeType TaxExemptionReasonCode { get; set; }
        [XmlElement(Namespace = C.Cbc)] public List<TextType> TaxExemptionReason { get; set; }
        [XmlElement(Namespace = C.Cbc)] public TextType TierRange { get; set; }
        [XmlElement(Namespace = C.Cbc)] public PercentType TierRatePercent { get; set; }
        [XmlElement(Namespace = C.Cac)] public TaxSchemeType TaxScheme { get; set; }
    }

    public class MonetaryTotalType
    {
        [XmlElement(Namespace = C.Cbc)] public AmountType LineExtensionAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType TaxExclusiveAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType TaxInclusiveAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType AllowanceTotalAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType ChargeTotalAmount { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType PayableAmount { get; set; }
    }

    public class InvoiceLineType
    {
        [XmlElement(Namespace = C.Cbc)] public IdentifierType ID { get; set; }
        [XmlElement(Namespace = C.Cbc)] public QuantityType InvoicedQuantity { get; set; }
        [XmlElement(Namespace = C.Cbc)] public AmountType LineExtensionAmount { get; set; }
        [XmlElement(Namespace = C.Cac)] public List<TaxTotalType> TaxTotal { get; set; }
        [XmlElement(Namespace = C.Cac)] public ItemType Item { get; set; }
        [XmlElement(Namespace = C.Cac)] public PriceType Price { get; set; }
    }

    public class ItemType
    {
        [XmlElement(Namespace = C.Cbc)] public NameType Name { get; set; }
        [XmlElement(Namespace = C.Cac)] public ItemIdentificationType SellersItemIdentification { get; set; }
        [XmlElement(Namespace = C.Cac)] public List<TaxCategoryType> ClassifiedTaxCategory { get; set; }
    }

    public class ItemIdentificationType { [XmlElement(Namespace = C.Cbc)] public IdentifierType ID { get; set; } }
    public class PriceType { [XmlElement(Namespace = C.Cbc)] public AmountType PriceAmount { get; set; } }
}
