/*
 * Shared helpers: JSON parsing that returns null instead of throwing, EnumMember text lookup,
 * Base64 text conversion, decimal rounding, temp files and certificate date reading.
 * GenerateAndSendTestInvoice ties these together. ZatcaTestDataParser fills an invoice template,
 * LoadXml loads it with whitespace kept, ZatcaSignClass signs and hashes it, FixXml tidies the
 * signed XML, and the Uploader sends it as a compliance check using credentials from
 * ZatcaCertificates.Instance.
 */
using Newtonsoft.Json;
using System;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using ZatcaParser.Dtos;

namespace ZatcaParser
{
    public static class ZatcaHelpers
    {
        public static T TryDeserialize<T>(this string str) where T : class
        {
            T t = null;
            try
            {
                t = JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception e)
            {
                ZatcaNotifyHelpers.ErrorEventPublish(e.Message);
            }
            return t;
        }
        public static string GetEnumMemberValue(this Enum enumItem)
        {
            // Takes the first custom attribute on the enum member and casts it to
            // EnumMemberAttribute. A member whose first attribute is another type throws, and a
            // member with none gives null.
            var attributes = enumItem.GetType().GetMember(enumItem.ToString())[0].GetCustomAttributes(false);
            return attributes != null && attributes.Length > 0 ? ((EnumMemberAttribute)attributes[0]).Value : null;
        }

        public static DateTime GetIssueDateCertificate(string certificate)
        {
            try
            {
                // The string's UTF-8 bytes are handed to X509Certificate2 and its NotAfter date is
                // returned. Any parse failure is replaced by a fixed message without the inner
                // exception.
                var cert = new X509Certificate2(Encoding.UTF8.GetBytes(certificate));
                return cert.NotAfter;
            }
            catch (Exception)
            {
                throw new Exception("Invalid certificate format.");
            }
        }

        public static string Base64Decode(this string emptyString)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(emptyString));
        }

        public static string Base64Encode(this string emptyString)
        {
            // Null or empty input gives an empty string, whereas Base64Decode passes its input
            // straight to Convert.FromBase64String.
            if (string.IsNullOrEmpty(emptyString))
                return string.Empty;

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(emptyString));
        }

        private static int numberDigits
        {
            get
            {
                // Follows the current culture, for example 2 under en-US, so non-ZATCA rounding
                // depends on the thread's culture.
                return System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits;
            }
        }

        /// <summary>
        /// For example, 1.2345 gives 1.234 and 1.2355 gives 1.236.
        /// </summary>
        public static decimal Round3(this decimal value)
        {
            //3- Round to three decimal places, midpoint rounding to the nearest even number
            return decimal.Round(value, 3, MidpointRounding.ToEven);
        }

        /// <summary>
        ///  If zatca is True round to two decimal places, midpoint rounding up (school rules),
        ///  if not, round to CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits, midpoint rounding to the nearest even number
        /// </summary>
        /// <param name="zatca">If false MidpointRounding, If ZATCA then round all Invoice Values to 2</param>
        public static decimal Round2(this decimal? value, bool zatca = false)
        {
            if (zatca)
            {
                // Keeps the value scaled by 1000 with the third decimal cleared, then adds 10 when
                // the dropped digit is 5 or more. For 1.235: floor gives 1230, 1235 - 1230 = 5, so
                // 1240 / 1000 = 1.24; 1.234 gives 1.23. A null value counts as 0.
                decimal floor100 = decimal.Floor(value.GetValueOrDefault() * 100) * 10;
                if (decimal.Floor(value.GetValueOrDefault() * 1000) - floor100 >= 5) floor100 += 10;
                return (floor100) / 1000;
            }
            return decimal.Round(value.GetValueOrDefault(), numberDigits, MidpointRounding.ToEven);
        }

        /// <summary>
        ///  If zatca is True round to two decimal places, midpoint rounding up (school rules),
        ///  if not, round to CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits, midpoint rounding to the nearest even number
        /// </summary>
        /// <param name="zatca">If false MidpointRounding, If ZATCA then round all Invoice Values to 2</param>
        public static decimal Round2(this decimal value, bool zatca = false)
        {
            if (zatca)
            {
                // Same rule as the nullable overload. For -1.235, floor gives -1240 and the
                // difference is 5, so the result is -1.23; a midpoint moves toward positive
                // infinity.
                decimal floor100 = decimal.Floor(value * 100) * 10;
                if (decimal.Floor(value * 1000) - floor100 >= 5) floor100 += 10;
                return decimal.Round((floor100) / 1000, 2);
            }
            return decimal.Round(value, numberDigits);
        }

        public static decimal Module => (decimal)Math.Pow(10, System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits);

        private static string GetTempFilePath(string filename)
        {
            return Path.Combine(Path.GetTempPath(), filename);
        }
        /// <summary>
        /// Writes into the system temp folder, overwriting any file of that name, and returns the
        /// full path; DeleteTempFile takes the same bare file name.
        /// </summary>
        public static string SaveTempFile(string data, string filename)
        {
            string path = GetTempFilePath(filename);
            File.WriteAllText(path, data);
            return path;
        }

        public static void DeleteTempFile(string filename)
        {
            File.Delete(GetTempFilePath(filename));
        }

        private static string zatcaStorage;

        public static string ZatcaTestDataParser(Guid guid, string invoice, ZatcaCommonConfig zatcaConfig)
        {
            // Placeholders are plain text replacements: {Guid} gets the invoice UUID, and {Id}
            // gets a 14-digit UTC timestamp in yyyyMMddHHmmss form.
            string modifiedInvoice = invoice.Replace("{Guid}", guid.ToString());
            modifiedInvoice = modifiedInvoice.Replace("{Id}", DateTime.UtcNow.ToString("yyyyMMddHHmmss"));

            PropertyInfo[] properties = zatcaConfig.GetType().GetProperties();
            //all property of zatcaConfig assign to this invoice.
            var companyId = zatcaConfig.GetType().GetProperty("CompanyID")?.GetValue(zatcaConfig) ?? "";
            foreach (PropertyInfo property in properties)
            {
                // Only string-valued properties fill placeholders named {PropertyName}; others are
                // skipped.
                if (property.PropertyType != typeof(string)) continue;

                var val = property.GetValue(zatcaConfig).ToString();
                if (property.Name.Equals("SellerID"))
                {
                    // SellerID holds comma-separated scheme ids, and each becomes a cbc:ID element
                    // carrying CompanyID. For example, "A,B" gives two lines with schemeID A and
                    // B, while an empty value removes the placeholder.
                    var sellersId = string.IsNullOrEmpty(val) ? null : val.Split(',');
                    if (sellersId == null || sellersId.Length == 0) modifiedInvoice = modifiedInvoice.Replace("{SellerID}", "");
                    else modifiedInvoice = modifiedInvoice.Replace("{SellerID}", string.Join("\n", sellersId.Select(x => $"<cbc:ID schemeID=\"{x}\">{companyId}</cbc:ID>")));
                }
                else
                {
                    modifiedInvoice = modifiedInvoice.Replace("{" + property.Name + "}", val);
                }
            }
            var dt = DateTime.UtcNow;
            // {Date} and {Time} are filled last from a separate UTC reading, with Time in HH:mm:ss
            // followed by Z.
            modifiedInvoice = modifiedInvoice.Replace("{Date}", dt.ToString("yyyy-MM-dd")).Replace("{Time}", dt.ToString("HH:mm:ss'Z'"));

            return modifiedInvoice;
        }
        public static XmlDocument LoadXml(string encodeString)
        {
            // Whitespace is preserved so signing and hashing see the text exactly as produced.
            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(encodeString);
            return document;
        }

        public static (ZatcaInvoiceResponse, ErrorResponse) GenerateAndSendTestInvoice(string invoiceName, string invoice, ZatcaCommonConfig zatcaConfig, Uploader uploader, bool simplifiedInvoice = true)
        {
            var uuid = Guid.NewGuid();
            var encodedData = ZatcaTestDataParser(uuid, invoice, zatcaConfig);

            (bool signResult, XmlDocument signedXml) = ZatcaSignClass.SignXml(LoadXml(encodedData), ZatcaCertificates.Instance.ZatcaCsId, ZatcaCertificates.Instance.ZatcaPrivateKey);
            // Signing uses the CSID and private key from ZatcaCertificates.Instance, so the
            // certificate folder must be set first. A failed signature stops here with an
            // exception.
            if (!signResult)
                throw new Exception(invoiceName + " not signed.");

            (bool hashResult, string signHash) = ZatcaSignClass.HashValidating(LoadXml(encodedData));

            // The hash comes from a fresh load of the unsigned text, not from signedXml. The
            // Authorization value is Basic followed by the Base64 of three parts joined: the
            // Base64 of the CSID, a colon, and the password.
            var httpHeader = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Authorization", "Basic " + (ZatcaCertificates.Instance.ZatcaCsId.Base64Encode() + ":" + ZatcaCertificates.Instance.ZatcaCsIdPwd).Base64Encode() },
                    { "Accept-Version", "V2" },
                    { "accept-language", "en" }
                };

            var zatcaInvoiceRequest = new ZatcaInvoiceRequest(EnumCommand.ComplianceInvoices, httpHeader)
            {
                InvoiceHash = signHash,
                Uuid = $"{uuid}",
                Invoice = FixXml(signedXml).Base64Encode()
            };

            var requestResults = uploader.SendDirectRequest<ZatcaInvoiceRequest, ZatcaInvoiceResponse>(zatcaInvoiceRequest);

            // Any error entry aborts with the invoice name and all messages; a NOT_REPORTED status
            // then aborts with the validation messages.
            if (requestResults.Item2?.Errors.Any() == true)
                throw new Exception(invoiceName + "\n" + string.Join("\n", requestResults.Item2?.Errors));

            if (requestResults.Item1.ReportingStatus.Equals("NOT_REPORTED"))
            {
                var r = requestResults.Item1.ValidationResults.ErrorMessages.Select(x => x.Message).ToList();
                throw new Exception(invoiceName + "\n" + string.Join("\n", r));
            }
            
            return requestResults;
        }
        /// <summary>
        ///  If &lt;ext:UBLExtensions&gt; is indented, removes the whitespace before it
        /// </summary>
        public static string FixXml(this XmlDocument document)
        {
            string xml = document.ToXml();
            char[] cUblExtentions = { '\r', '\n', '\t', ' ' };
            while (true)
            {
                var ublExtIdx = xml.IndexOf("<ext:UBLExtensions>");
                // Removes one whitespace character per pass until the character before the first
                // <ext:UBLExtensions> is not whitespace, undoing the tab indentation that ToXml
                // adds.
                if (ublExtIdx == -1 || !cUblExtentions.Contains(xml[ublExtIdx - 1])) break;
                xml = xml.Remove(ublExtIdx - 1, 1);
            }

            return xml;
        }
    }
}
