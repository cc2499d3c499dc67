// Stand-in for the ZATCA e-invoicing gateway (not reachable here): an HttpListener on 127.0.0.1 that serves
// {base}/{portal}/compliance, compliance/invoices, production/csids (POST, PATCH) and invoices/reporting/single.
// It checks the OTP, the CSR's signature, Basic credentials against the certificates it issued, and each invoice
// (UUID, signature present, signing certificate, seller VAT number = the certificate's UID), and answers as the
// gateway's JSON does.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace ZatcaGateway
{
    public class GatewayServer : IDisposable
    {
        public class Received { public string Method; public string Path; public Dictionary<string, string> Headers; public string Body; public int Status; public string Answer; }

        private readonly HttpListener listener = new HttpListener();
        private readonly AsymmetricCipherKeyPair ca;
        private readonly Dictionary<string, X509Certificate> issued = new Dictionary<string, X509Certificate>(); // secret -> certificate
        private readonly Dictionary<long, string> requests = new Dictionary<long, string>(); // compliance request id -> secret
        private long nextRequest = 1234567890123;

        /// <summary>Requests in the order they came, with the status answered.</summary>
        public List<Received> Requests { get; } = new List<Received>();
        /// <summary>The one-time password the portal shows the taxpayer.</summary>
        public string Otp { get; set; } = "123456";
        /// <summary>Base address, e.g. http://127.0.0.1:8091/e-invoicing (the setting the clients read).</summary>
        public string BaseUrl { get; }

        public GatewayServer(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256k1, new SecureRandom()));
            ca = generator.GenerateKeyPair();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                var request = context.Request;
                var item = new Received
                {
                    Method = request.HttpMethod,
                    Path = request.Url.AbsolutePath.Substring(new Uri(BaseUrl).AbsolutePath.Length).Trim('/'),
                    Headers = request.Headers.AllKeys.ToDictionary(k => k, k => request.Headers[k], StringComparer.OrdinalIgnoreCase),
                    Body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()
                };
                int status;
                object answer;
                try { (status, answer) = Handle(item); }
                catch (Exception ex) { (status, answer) = (500, new { code = "Exception", message = ex.Message }); }
                item.Status = status;
                item.Answer = JsonConvert.SerializeObject(answer);
                lock (Requests) Requests.Add(item);
                var bytes = Encoding.UTF8.GetBytes(item.Answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, object) Handle(Received r)
        {
            string[] parts = r.Path.Split(new[] { '/' }, 2);
            if (parts.Length < 2 || !new[] { "developer-portal", "simulation", "core" }.Contains(parts[0])) return (404, new { code = "NotFound", message = r.Path });
            if (r.Headers.TryGetValue("Accept-Version", out var version) && version != "V2") return (400, Errors("Invalid-Version"));
            JObject body = string.IsNullOrEmpty(r.Body) ? new JObject() : JObject.Parse(r.Body);
            string key = r.Method + " " + parts[1];
            switch (key)
            {
                case "POST compliance":
                    if (Header(r, "OTP") != Otp) return (400, Errors("Invalid-OTP"));
                    return Issue((string)body["csr"], null);
                case "PATCH production/csids":
                    if (Header(r, "OTP") != Otp) return (400, Errors("Invalid-OTP"));
                    if (Credentials(r) == null) return (401, Errors("Unauthorized"));
                    return Issue((string)body["csr"], null);
                case "POST production/csids":
                    var compliance = Credentials(r);
                    if (compliance == null) return (401, Errors("Unauthorized"));
                    long id = (long?)body["compliance_request_id"] ?? 0;
                    if (!requests.TryGetValue(id, out var secret) || issued[secret] != compliance) return (400, Errors("Invalid-Request-ID"));
                    return Issue(null, compliance);
                case "POST compliance/invoices":
                case "POST invoices/reporting/single":
                    var signer = Credentials(r);
                    if (signer == null) return (401, Errors("Unauthorized"));
                    var problems = CheckInvoice(body, signer);
                    var result = new
                    {
                        reportingStatus = problems.Any() ? "NOT_REPORTED" : "REPORTED",
                        validationResults = new { status = problems.Any() ? "ERROR" : "PASS", warningMessages = new object[0], errorMessages = problems.Select(p => new { code = p.Item1, message = p.Item2 }) }
                    };
                    return (problems.Any() ? 400 : 200, result);
            }
            return (404, new { code = "NotFound", message = key });
        }

        private static string Header(Received r, string name) => r.Headers.TryGetValue(name, out var v) ? v : null;

        private static object Errors(string error) => new { errors = new[] { error } };

        /// <summary>The certificate whose Basic credentials (base64 certificate : secret) the request carries.</summary>
        private X509Certificate Credentials(Received r)
        {
            string auth = Header(r, "Authorization");
            if (auth == null || !auth.StartsWith("Basic ")) return null;
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(new[] { ':' }, 2);
            if (pair.Length != 2 || !issued.TryGetValue(pair[1], out var cert)) return null;
            return Encoding.UTF8.GetString(Convert.FromBase64String(pair[0])) == Convert.ToBase64String(cert.GetEncoded()) ? cert : null;
        }

        /// <summary>A certificate for a CSR, or (production) for the key and names of a compliance certificate.</summary>
        private (int, object) Issue(string csrText, X509Certificate compliance)
        {
            X509Name subject = compliance?.SubjectDN;
            AsymmetricKeyParameter publicKey = compliance?.GetPublicKey();
            X509Extension alternative = compliance?.CertificateStructure.TbsCertificate.Extensions?.GetExtension(X509Extensions.SubjectAlternativeName);
            if (csrText != null)
            {
                Pkcs10CertificationRequest csr;
                try { csr = (Pkcs10CertificationRequest)new PemReader(new StringReader(Encoding.UTF8.GetString(Convert.FromBase64String(csrText)))).ReadObject(); }
                catch { return (400, Errors("Invalid-CSR")); }
                if (csr == null || !csr.Verify()) return (400, Errors("Invalid-CSR"));
                subject = csr.GetCertificationRequestInfo().Subject;
                publicKey = csr.GetPublicKey();
                alternative = csr.GetRequestedExtensions()?.GetExtension(X509Extensions.SubjectAlternativeName);
            }
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            generator.SetIssuerDN(new X509Name("CN=Local Gateway CA, O=Stand-in"));
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(publicKey);
            if (alternative != null) generator.AddExtension(X509Extensions.SubjectAlternativeName, false, alternative.GetParsedValue());
            var cert = generator.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", ca.Private));
            string secret = Guid.NewGuid().ToString("N");
            issued[secret] = cert;
            long id = nextRequest++;
            requests[id] = secret;
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToBase64String(cert.GetEncoded())));
            return (200, new { requestID = id, dispositionMessage = "ISSUED", binarySecurityToken = token, secret });
        }

        private static List<Tuple<string, string>> CheckInvoice(JObject body, X509Certificate signer)
        {
            var problems = new List<Tuple<string, string>>();
            void Fail(string code, string message) => problems.Add(Tuple.Create(code, message));
            var doc = new XmlDocument();
            try { doc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String((string)body["invoice"] ?? ""))); }
            catch (Exception ex) { Fail("XSD_SCHEMA_ERROR", ex.Message); return problems; }
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            ns.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            ns.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            string Read(string xpath) => doc.SelectSingleNode(xpath, ns)?.InnerText?.Trim();
            if (Read("/*/cbc:UUID") != (string)body["uuid"]) Fail("invalid-uuid", "UUID of the request and the invoice differ");
            string hash = (string)body["invoiceHash"];
            if (hash == null || hash.Length != 44 || Read("//ds:Reference[@Id='invoiceSignedData']/ds:DigestValue") != hash) Fail("invalid-invoice-hash", "The invoice hash does not match the signed digest");
            if (string.IsNullOrEmpty(Read("//ds:SignatureValue"))) Fail("signature", "The invoice is not signed");
            if (Read("//ds:X509Certificate") != Convert.ToBase64String(signer.GetEncoded())) Fail("certificate", "The invoice is not signed with the authenticated certificate");
            if (string.IsNullOrEmpty(Read("//cac:AdditionalDocumentReference[cbc:ID='QR']//cbc:EmbeddedDocumentBinaryObject"))) Fail("qr", "QR code missing");
            var alternative = signer.GetSubjectAlternativeNames();
            string uid = alternative?.Cast<IList<object>>().Select(n => n[1]?.ToString()).FirstOrDefault(n => n != null && n.Contains("UID="));
            string vat = Read("//cac:AccountingSupplierParty//cac:PartyTaxScheme/cbc:CompanyID");
            if (uid != null && !uid.Contains("UID=" + vat)) Fail("BR-KSA-39", "The seller VAT number does not match the certificate");
            return problems;
        }

        public void Dispose() => listener.Close();
    }
}
