using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using ZatcaParser.Logging;

namespace ZatcaParser
{
    /// <summary>
    /// Phase-2 signing of a UBL invoice: the invoice hash (SHA-256 over the C14N form without the signature
    /// parts), the enveloped XAdES signature with ECDSA on secp256k1, the TLV QR with hash, signature, public key
    /// and certificate signature, and the key + CSR for onboarding.
    /// </summary>
    public static class ZatcaSignClass
    {
        const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        const string Ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
        const string Ds = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>Previous invoice hash of the first invoice: base64 of the hex SHA-256 of "0".</summary>
        public static string NullPIH => Convert.ToBase64String(Encoding.UTF8.GetBytes(Hex(Sha256(Encoding.UTF8.GetBytes("0")))));

        /// <summary>Base64 SHA-256 of the canonical invoice without UBLExtensions, cac:Signature and the QR reference.</summary>
        public static string ValidateHash(XmlDocument document) => Convert.ToBase64String(InvoiceHash(document));

        public static XmlDocument SignXml(XmlDocument document, string certificate, string privateKey)
        {
            ZatcaLogger.Debug("ZatcaSignClass.SignXml :: started");
            var cert = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(StripPem(certificate)));
            var key = PrivateKeyFactory.CreateKey(Convert.FromBase64String(StripPem(privateKey)));

            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(document.OuterXml);
            RemoveSignatureParts(doc);
            byte[] hash = InvoiceHash(doc);
            string hashText = Convert.ToBase64String(hash);
            var signer = SignerUtilities.GetSigner("SHA-256withECDSA");
            signer.Init(true, key);
            signer.BlockUpdate(hash, 0, hash.Length);
            string signature = Convert.ToBase64String(signer.GenerateSignature());
            string certText = Convert.ToBase64String(cert.GetEncoded());

            var ns = Namespaces(doc);
            var root = doc.DocumentElement;
            string signedProperties = $"<xades:SignedProperties xmlns:xades=\"http://uri.etsi.org/01903/v1.3.2#\" xmlns:ds=\"{Ds}\" Id=\"xadesSignedProperties\"><xades:SignedSignatureProperties>"
                + $"<xades:SigningTime>{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss}</xades:SigningTime><xades:SigningCertificate><xades:Cert><xades:CertDigest>"
                + $"<ds:DigestMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#sha256\"/><ds:DigestValue>{HexBase64(Encoding.UTF8.GetBytes(certText))}</ds:DigestValue></xades:CertDigest>"
                + $"<xades:IssuerSerial><ds:X509IssuerName>{SecurityElement(cert.IssuerDN.ToString())}</ds:X509IssuerName><ds:X509SerialNumber>{cert.SerialNumber}</ds:X509SerialNumber></xades:IssuerSerial>"
                + "</xades:Cert></xades:SigningCertificate></xades:SignedSignatureProperties></xades:SignedProperties>";
            string extensions = $"<ext:UBLExtensions xmlns:ext=\"{Ext}\"><ext:UBLExtension><ext:ExtensionURI>urn:oasis:names:specification:ubl:dsig:enveloped:xades</ext:ExtensionURI><ext:ExtensionContent>"
                + "<sig:UBLDocumentSignatures xmlns:sig=\"urn:oasis:names:specification:ubl:schema:xsd:CommonSignatureComponents-2\" xmlns:sac=\"urn:oasis:names:specification:ubl:schema:xsd:SignatureAggregateComponents-2\" xmlns:sbc=\"urn:oasis:names:specification:ubl:schema:xsd:SignatureBasicComponents-2\">"
                + $"<sac:SignatureInformation><cbc:ID xmlns:cbc=\"{Cbc}\">urn:oasis:names:specification:ubl:signature:1</cbc:ID><sbc:ReferencedSignatureID>urn:oasis:names:specification:ubl:signature:Invoice</sbc:ReferencedSignatureID>"
                + $"<ds:Signature xmlns:ds=\"{Ds}\" Id=\"signature\"><ds:SignedInfo><ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2006/12/xml-c14n11\"/><ds:SignatureMethod Algorithm=\"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256\"/>"
                + "<ds:Reference Id=\"invoiceSignedData\" URI=\"\"><ds:Transforms>"
                + "<ds:Transform Algorithm=\"http://www.w3.org/TR/1999/REC-xpath-19991116\"><ds:XPath>not(//ancestor-or-self::ext:UBLExtensions)</ds:XPath></ds:Transform>"
                + "<ds:Transform Algorithm=\"http://www.w3.org/TR/1999/REC-xpath-19991116\"><ds:XPath>not(//ancestor-or-self::cac:Signature)</ds:XPath></ds:Transform>"
                + "<ds:Transform Algorithm=\"http://www.w3.org/TR/1999/REC-xpath-19991116\"><ds:XPath>not(//ancestor-or-self::cac:AdditionalDocumentReference[cbc:ID='QR'])</ds:XPath></ds:Transform>"
                + "<ds:Transform Algorithm=\"http://www.w3.org/2006/12/xml-c14n11\"/></ds:Transforms>"
                + $"<ds:DigestMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#sha256\"/><ds:DigestValue>{hashText}</ds:DigestValue></ds:Reference>"
                + "<ds:Reference Type=\"http://www.w3.org/2000/09/xmldsig#SignatureProperties\" URI=\"#xadesSignedProperties\">"
                + $"<ds:DigestMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#sha256\"/><ds:DigestValue>{HexBase64(Canonical(signedProperties))}</ds:DigestValue></ds:Reference></ds:SignedInfo>"
                + $"<ds:SignatureValue>{signature}</ds:SignatureValue><ds:KeyInfo><ds:X509Data><ds:X509Certificate>{certText}</ds:X509Certificate></ds:X509Data></ds:KeyInfo>"
                + $"<ds:Object><xades:QualifyingProperties xmlns:xades=\"http://uri.etsi.org/01903/v1.3.2#\" Target=\"signature\">{signedProperties}</xades:QualifyingProperties></ds:Object>"
                + "</ds:Signature></sac:SignatureInformation></sig:UBLDocumentSignatures></ext:ExtensionContent></ext:UBLExtension></ext:UBLExtensions>";
            root.PrependChild(Import(doc, extensions));

            string qr = Qr(doc, ns, hashText, signature, SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(cert.GetPublicKey()).GetEncoded(), cert.GetSignature());
            var qrReference = Import(doc, $"<cac:AdditionalDocumentReference xmlns:cac=\"{Cac}\" xmlns:cbc=\"{Cbc}\"><cbc:ID>QR</cbc:ID><cac:Attachment>"
                + $"<cbc:EmbeddedDocumentBinaryObject mimeCode=\"text/plain\">{qr}</cbc:EmbeddedDocumentBinaryObject></cac:Attachment></cac:AdditionalDocumentReference>");
            var signatureRef = Import(doc, $"<cac:Signature xmlns:cac=\"{Cac}\" xmlns:cbc=\"{Cbc}\"><cbc:ID>urn:oasis:names:specification:ubl:signature:Invoice</cbc:ID>"
                + "<cbc:SignatureMethod>urn:oasis:names:specification:ubl:dsig:enveloped:xades</cbc:SignatureMethod></cac:Signature>");
            var lastReference = root.SelectNodes("cac:AdditionalDocumentReference", ns).Cast<XmlNode>().LastOrDefault()
                ?? throw new XmlException("The invoice has no cac:AdditionalDocumentReference (ICV, PIH).");
            root.InsertAfter(qrReference, lastReference);
            root.InsertAfter(signatureRef, qrReference);
            ZatcaLogger.Debug("ZatcaSignClass.SignXml :: finished");
            return doc;
        }

        /// <summary>
        /// True when the QR of a signed invoice holds the document's own hash, total and VAT, and its signature
        /// verifies with its public key.
        /// </summary>
        public static bool ValidateQr(XmlDocument signedDocument)
        {
            var ns = Namespaces(signedDocument);
            var qrNode = signedDocument.SelectSingleNode("//cac:AdditionalDocumentReference[cbc:ID='QR']/cac:Attachment/cbc:EmbeddedDocumentBinaryObject", ns);
            if (qrNode == null) { ZatcaLogger.Error("ValidateQr :: no QR"); return false; }
            var tags = ReadTlv(Convert.FromBase64String(qrNode.InnerText.Trim()));
            string Text(int tag) => tags.TryGetValue(tag, out var v) ? Encoding.UTF8.GetString(v) : null;
            byte[] hash = InvoiceHash(signedDocument);
            bool ok = Text(6) == Convert.ToBase64String(hash)
                && Text(4) == signedDocument.SelectSingleNode("//cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount", ns)?.InnerText
                && Text(5) == signedDocument.SelectSingleNode("/*/cac:TaxTotal/cbc:TaxAmount", ns)?.InnerText;
            if (ok)
            {
                var verifier = SignerUtilities.GetSigner("SHA-256withECDSA");
                verifier.Init(false, PublicKeyFactory.CreateKey(tags[8]));
                verifier.BlockUpdate(hash, 0, hash.Length);
                ok = verifier.VerifySignature(Convert.FromBase64String(Text(7)));
            }
            ZatcaLogger.Debug($"ZatcaSignClass.ValidateQr :: {(ok ? "valid" : "invalid")}");
            return ok;
        }

        /// <summary>
        /// A new secp256k1 key pair and the CSR ZATCA onboarding asks for. Returns base64 public key (DER), base64
        /// private key (PKCS#8 DER) and the CSR as base64 of its PEM text.
        /// </summary>
        public static (string publicKey, string privateKey, string csr) CsrGenerator(EnumZatcaPortalType portalType, string commonName, string serialNumber,
            string organizationIdentifier, string organizationUnitName, string organizationName, string countryName, string invoiceType, string location, string industry)
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256k1, new SecureRandom()));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();

            var subject = new X509Name(new List<DerObjectIdentifier> { X509Name.C, X509Name.OU, X509Name.O, X509Name.CN },
                new List<string> { countryName, organizationUnitName, organizationName, commonName });
            var alternative = new X509Name(new List<DerObjectIdentifier> { X509Name.Surname, X509Name.UID, X509Name.T, new DerObjectIdentifier("2.5.4.26"), X509Name.BusinessCategory },
                new List<string> { serialNumber, organizationIdentifier, invoiceType, location, industry });
            string template = portalType == EnumZatcaPortalType.Prod ? "ZATCA-Code-Signing" : portalType == EnumZatcaPortalType.Simulation ? "PREZATCA-Code-Signing" : "TSTZATCA-Code-Signing";
            var extensions = new X509ExtensionsGenerator();
            extensions.AddExtension(new DerObjectIdentifier("1.3.6.1.4.1.311.20.2"), false, new DerPrintableString(template));
            extensions.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(alternative)));
            var attributes = new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions.Generate())));
            var request = new Pkcs10CertificationRequest(new Asn1SignatureFactory("SHA256WITHECDSA", pair.Private), subject, pair.Public, attributes);

            var pem = new StringWriter();
            var writer = new PemWriter(pem);
            writer.WriteObject(request);
            writer.Writer.Flush();
            return (Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetEncoded()),
                Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(pair.Private).GetEncoded()),
                Convert.ToBase64String(Encoding.UTF8.GetBytes(pem.ToString())));
        }

        private static byte[] InvoiceHash(XmlDocument document)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(document.OuterXml);
            RemoveSignatureParts(doc);
            return Sha256(Canonical(doc));
        }

        private static void RemoveSignatureParts(XmlDocument doc)
        {
            var ns = Namespaces(doc);
            foreach (XmlNode node in doc.SelectNodes("//ext:UBLExtensions | //cac:Signature | //cac:AdditionalDocumentReference[cbc:ID='QR']", ns))
                node.ParentNode.RemoveChild(node);
        }

        private static string Qr(XmlDocument doc, XmlNamespaceManager ns, string hash, string signature, byte[] publicKey, byte[] certificateSignature)
        {
            string Read(string xpath) => doc.SelectSingleNode(xpath, ns)?.InnerText ?? "";
            var memory = new MemoryStream();
            void Add(int tag, byte[] value)
            {
                memory.Append((byte)tag);
                memory.Append((byte)value.Length);
                memory.Append(value);
            }
            Add(1, Encoding.UTF8.GetBytes(Read("//cac:AccountingSupplierParty//cbc:RegistrationName")));
            Add(2, Encoding.UTF8.GetBytes(Read("//cac:AccountingSupplierParty//cac:PartyTaxScheme/cbc:CompanyID")));
            Add(3, Encoding.UTF8.GetBytes($"{Read("/*/cbc:IssueDate")}T{Read("/*/cbc:IssueTime")}"));
            Add(4, Encoding.UTF8.GetBytes(Read("//cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount")));
            Add(5, Encoding.UTF8.GetBytes(Read("/*/cac:TaxTotal/cbc:TaxAmount")));
            Add(6, Encoding.UTF8.GetBytes(hash));
            Add(7, Encoding.UTF8.GetBytes(signature));
            Add(8, publicKey);
            Add(9, certificateSignature);
            return Convert.ToBase64String(memory.ToArray());
        }

        private static Dictionary<int, byte[]> ReadTlv(byte[] data)
        {
            var tags = new Dictionary<int, byte[]>();
            for (int i = 0; i + 1 < data.Length; i += 2 + data[i + 1])
                tags[data[i]] = data.Skip(i + 2).Take(data[i + 1]).ToArray();
            return tags;
        }

        private static XmlNamespaceManager Namespaces(XmlDocument doc)
        {
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("cac", Cac);
            ns.AddNamespace("cbc", Cbc);
            ns.AddNamespace("ext", Ext);
            return ns;
        }

        private static XmlNode Import(XmlDocument doc, string xml)
        {
            var part = new XmlDocument { PreserveWhitespace = true };
            part.LoadXml(xml);
            return doc.ImportNode(part.DocumentElement, true);
        }

        private static byte[] Canonical(string xml)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            return Canonical(doc);
        }

        private static byte[] Canonical(XmlDocument doc)
        {
            var transform = new XmlDsigC14NTransform(false);
            transform.LoadInput(doc);
            using (var output = (Stream)transform.GetOutput(typeof(Stream)))
            using (var copy = new MemoryStream())
            {
                output.CopyTo(copy);
                return copy.ToArray();
            }
        }

        private static string StripPem(string text) => string.Concat(text.Split('\n').Where(l => !l.StartsWith("-----")).Select(l => l.Trim()));
        private static string SecurityElement(string text) => System.Security.SecurityElement.Escape(text);
        private static byte[] Sha256(byte[] data) { using (var sha = SHA256.Create()) return sha.ComputeHash(data); }
        private static string Hex(byte[] data) => string.Concat(data.Select(b => b.ToString("x2")));
        private static string HexBase64(byte[] data) => Convert.ToBase64String(Encoding.UTF8.GetBytes(Hex(Sha256(data))));
    }
}
