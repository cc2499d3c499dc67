/*
 * Builds the unsigned invoice XML for a cheque and signs it into the data needed for submission.
 * GetRawXml passes invoice data and cheque fields to the invoice library's generator, together
 * with the last stored order hash. GenerateXmlData signs that document with the current production
 * certificate and key, runs the QR and hash checks, and bundles signed text, QR, hash and HTTP
 * headers. Callers pass GetRawXml's result into GenerateXmlData, as Phase2Generator does.
 */
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.BindingAttributes;
using Resto.Front.Api.Data.Enums.SubSystemNm;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using ZatcaParser.Extensions;
using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.XmlDataGenerator
{
    [BindingConfig(SubSystem.Bootstraper)]
    internal class XmlDataGenerator : IXmlDataGenerator
    {
        // Read on each use: onboarding and renewal replace the container's instance.
        private ZatcaCertificates _certtificates => _keyContainerManager.Certificates;
        private IZatcaStorage _zatcaStorage;
        private IKeyContainerManager _keyContainerManager;

        public XmlDataGenerator(IZatcaStorage zatcaStorage, IKeyContainerManager keyContainerManager)
        {
            _zatcaStorage = zatcaStorage;
            _keyContainerManager = keyContainerManager;
        }

        public XmlDocument GetRawXml(InvoiceData invoiceData, ChequeTask chequeTask) 
        {
            var invoice = invoiceData.Invoice;
            var orderId = chequeTask.OrderId.ToString();
            var guestName = invoiceData.GuestName;
            var invoiceNumber = chequeTask.OrderNumber.ToString();
            var invoiceLines = invoiceData.InvoiceLine.ToList();
            var payments = invoiceData.Payments;
            var cashPayment = chequeTask.ResultSum;

            // Refunds and cancellations both yield a return document, no customer is attached, and
            // the last order hash from storage goes into each new invoice.
            return invoice.GenerateInvoice(
                orderId,
                guestName,
                invoiceNumber,
                invoiceLines,
                payments,
                chequeTask.IsCancellation || chequeTask.IsRefund,
                /*customer*/null,
                cashPayment,
                _zatcaStorage.GetLastOrderHash());
        }

        public XmlData GenerateXmlData(XmlDocument notSigned, int orderNum)
        {
            PluginContext.Log.StartMethod();
            PluginContext.Log.DebugInfo($"Order number: {orderNum}");

            PluginContext.Log.DebugInfo("SignXml");
            var signed = ZatcaSignClass.SignXml(notSigned, _certtificates.ZatcaProdId, _certtificates.ZatcaPrivateKey);

            PluginContext.Log.DebugInfo("QrValidate");
            ZatcaSignClass.ValidateQr(signed);

            PluginContext.Log.DebugInfo("ValidateHash");
            // The hash is taken from the unsigned document, while the QR below is read from the
            // signed one.
            var hash = ZatcaSignClass.ValidateHash(notSigned);

            PluginContext.Log.FinishMethod();
            return new()
            {
                SignedDocument = signed.FixXml(),
                ZatcaQr = GetQrFromSignedDocument(signed),
                ZatcaHash = hash,
                Headers = GetHeaders()
            };
        }

        private Dictionary<string, string> GetHeaders() 
        {
            // The production id is Base64-encoded first, joined to its secret with a colon, and
            // the pair is encoded again for Basic authentication.
            var authorization = $"{_certtificates.ZatcaProdId.Base64Encode()}:{_certtificates.ZatcaProdIdPwd}".Base64Encode();

            return new() {
                { "Authorization", $"Basic {authorization}" },
                { "Accept-Version", "V2" },
                { "accept-language", "en" }
            };
        }

        private static string GetQrFromSignedDocument(XmlDocument signedDocument)
        {
            var nsmgr = new XmlNamespaceManager(signedDocument.NameTable);
            // The cbc and cac prefixes must be registered for the XPath below to resolve.
            nsmgr.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            nsmgr.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");

            // Takes the first AdditionalDocumentReference whose ID contains "QR" and returns its
            // embedded binary text; if none exists, SelectSingleNode returns null and reading
            // InnerText throws.
            return signedDocument
                .SelectSingleNode("//cac:AdditionalDocumentReference[cbc:ID[contains(.,\"QR\")]]/cac:Attachment/cbc:EmbeddedDocumentBinaryObject", nsmgr)
                .InnerText;
        }
    }
}
