/*
 * Runs e-invoicing onboarding for one organization against the ZATCA gateway and a separate trust
 * service. It first gets a bearer token from the trust service. GetComplianceCSID then has a CSR
 * generated by the configured CSR service and trades it, with an OTP, for compliance credentials.
 * PostComplianceInvoices has the trust service sign the sample invoices, and GetProductionCSID
 * trades the compliance credentials for production ones, which RenewProductionCSID can later
 * replace. The static fields BaseUrl, TrustUrl and token carry state between these calls, so they
 * must run in that order within one process. Credentials are encrypted with EncriptionService.
 * They are kept in the local Store table through ConnectToDB, or on the trust service's settings
 * API for cloud customers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Numerics;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using TrustNewUpdater.Model.ZatcaModels;
using TrustNewUpdater.Helpers;

namespace TrustNewUpdater.Model
{
    public static class OnboardingLogic
    {
        /// <summary>
        /// Read once from app settings when the class is first used; GenerateCSRAsync appends its
        /// endpoint path to this base.
        /// </summary>
        private static readonly string ZatcaServiceBaseURL = ConfigurationManager.AppSettings["zatcaServiceBaseUrl"];
        /// <summary>
        /// Set only by GetComplianceCSID. GetProductionCSID and RenewProductionCSID build their
        /// URIs from it, so they need GetComplianceCSID to have run first in the same process.
        /// </summary>
        static string BaseUrl = "";
        /// <summary>
        /// Base address of the trust service, set by GenerateTrustTokenAsync and replaced by
        /// GetComplianceCSID for cloud customers; every trust-service call appends its path to it.
        /// </summary>
        static string TrustUrl = "";
        /// <summary>
        /// Bearer token for trust-service calls. It keeps its previous value, empty at start, when
        /// a token request fails.
        /// </summary>
        static string token = "";
        /// <summary>
        /// Requests a token with an OAuth2 password grant, posting form-encoded fields to url plus
        /// /connect/token. The url is recorded in TrustUrl before the request, so it sticks even if
        /// the request fails.
        /// </summary>
        public static async Task GenerateTrustTokenAsync(string url)
        {
            TrustUrl = url;
            using (var client = new HttpClient())
            {
                var param = new Dictionary<string, string>
                {
                    { "grant_type", "password" },
                    { "username", "<USERNAME>" },
                    {"password","<PASSWORD>" },
                    {"scope","openid email phone profile offline_access roles" }
                };

                var req = new HttpRequestMessage(HttpMethod.Post,TrustUrl+"/connect/token")
                {
                    Content = new FormUrlEncodedContent(param)
                };
                var response = client.SendAsync(req).Result;
               
                // A non-success status neither throws nor changes token; later calls then send
                // whatever token already held.
                if (response.IsSuccessStatusCode)
                {
                    // The body is read into an ExpandoObject, serialized back to JSON and parsed
                    // as a JToken so access_token can be indexed. If that key is absent the
                    // indexer yields null and ToString throws.
                    var data = await response.Content.ReadAsAsync<System.Dynamic.ExpandoObject>();
                    string jsonContent = JsonConvert.SerializeObject(data);
                    var v = JToken.Parse(jsonContent);
                    token = v["access_token"].ToString();
                }
            }
        }
        /// <summary>
        /// Picks the gateway path, generates a CSR, and posts it with the OTP to the compliance
        /// endpoint. It then stores the returned token, secret and request id encrypted, locally or
        /// on the trust service.
        /// </summary>
        public static async Task GetComplianceCSID(string otp, OrgInfo orgInfo)
        {
            // SimulationMode true selects the simulation gateway path; anything else is treated as
            // Sandbox, which maps to the core path below.
            var type = orgInfo.SimulationMode == true ? EnvironmentType.Simulation : EnvironmentType.Sandbox;
            if (type == EnvironmentType.Simulation)
            {
                BaseUrl = "https://gw-fatoora.zatca.gov.sa/e-invoicing/simulation";
            }
            else
            {
                BaseUrl = "https://gw-fatoora.zatca.gov.sa/e-invoicing/core";
            }
            // Cloud customers talk to their own trust-service address instead of the one passed to
            // GenerateTrustTokenAsync.
            if(orgInfo.IscloudCustomer)
            {
                TrustUrl = orgInfo.ClientURLTB;
            }
            string csr = "";
            // Two random capital letters and nine random digits; for "QK" and "123456789" the
            // first CSR argument is "QK123456789" and SN is "1-QK|2-QK|3-" followed by a new GUID.
            var textGenerated = GenerateRandomString(2);
            var numberGenerated = GenerateRandomNumber();
            var SN = $"1-{textGenerated}|2-{textGenerated}|3-{Guid.NewGuid()}";
            var csrGenerationResult = await GenerateCSRAsync(new CsrGenerationDto(textGenerated + numberGenerated, SN, orgInfo.VatNumber, orgInfo.OrgBranchName, orgInfo.OrgName, "SA", orgInfo.Title, orgInfo.Address, orgInfo.BusinessCategory), type);

            // Only local installs keep the private key in the Store table; cloud customers send it
            // to the trust service at the end.
            if (!orgInfo.IscloudCustomer)
                ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('PK','" + EscapeSql(csrGenerationResult.pk) + "')");

            ZatcaResponse responseObj = new ZatcaResponse();
            using (HttpClient client = new HttpClient())
            {
                csr = csrGenerationResult.csr;
                // The CSR service returns the CSR encrypted, so it is decrypted before sending.
                // The encrypted form is what gets stored under CSR and passed to cloud
                // registration.
                var encodedCSR = EncriptionService.DecryptString(EncriptionService.AESKey, csr);
                if (!orgInfo.IscloudCustomer)
                    ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('CSR','" + EscapeSql(csr) + "')");

                var reqObj = new { csr = encodedCSR };
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                client.DefaultRequestHeaders.Add("OTP", otp);
                client.DefaultRequestHeaders.Add("Accept-Version", "V2");
               

                var response = await client.PostAsJsonAsync(BaseUrl + "/compliance", reqObj);
                // Only a 400 reply throws here, carrying the response body as the message; other
                // error statuses fall through to parsing.
                if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }
                // JObject.Parse throws when the body is not a JSON object, so a non-JSON reply
                // stops the method before anything is stored.
                responseObj = JsonConvert.DeserializeObject<ZatcaResponse>(JObject.Parse(await response.Content.ReadAsStringAsync()).ToString());
                client.Dispose();


            }
            // Convert.FromBase64String throws on a null or malformed token. A reply without
            // credentials therefore aborts here, before any credential is stored.
            var certificateBytes = Convert.FromBase64String(responseObj.binarySecurityToken);
            var DecodedCertificate = Encoding.UTF8.GetString(certificateBytes, 0, certificateBytes.Length);

            // The compliance CCSID is stored as the encrypted base64 token itself, unlike
            // GetProductionCSID, which stores the decoded certificate text under C.
            var encCCSID = EncriptionService.EncryptString(EncriptionService.AESKey, responseObj.binarySecurityToken);
            var encSecret = EncriptionService.EncryptString(EncriptionService.AESKey, responseObj.secret);
            // requestID is a BigInteger, so ToString gives its full decimal digits.
            var encRequestID = EncriptionService.EncryptString(EncriptionService.AESKey, responseObj.requestID.ToString());
            if (!orgInfo.IscloudCustomer)
            {
                ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('CCSID','" + EscapeSql(encCCSID) + "')");
                ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('SECRET','" + EscapeSql(encSecret) + "')");
                ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('RequestId','" + EscapeSql(encRequestID) + "')");
                // Stored unencrypted as bool.ToString, giving "True" or "False".
                ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('IsSimulation','" + orgInfo.SimulationMode.ToString() + "')");


            }

            else
            {
                await RegisterInvoiceInfoForCloudClients(orgInfo, csrGenerationResult.pk, csr, encCCSID, encSecret, encRequestID);

            }

        }
        /// <summary>
        /// Recursively has the trust service sign sample invoices numbered invoiceType up to 3.
        /// With title "1100" it then repeats 1 to 3 for the Simplified samples. Example: starting
        /// at 1 with the Standard folder and title "1100" signs Standard 1, 2 and 3, then
        /// Simplified 1, 2 and 3, and stops at the second type 4. Any other title stops after
        /// Standard 3.
        /// </summary>
        public static async Task PostComplianceInvoices(int invoiceType, string invoicesDirectory,string vatNumber,string companyName,bool isSimulation,string title,bool isSimplified,bool isCloudClient)
        {
            try
            {

                if (invoiceType < 4)
                {
                    var filePath = $"{invoicesDirectory}{invoiceType}.xml";

                    SigningResult signingResult = null;
                    using (HttpClient client = new HttpClient())
                    {
                        try
                        {
                            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token ?? "");
                            string encodedCert = "";
                            // The CCSID stored by GetComplianceCSID, read from the local Store or,
                            // for cloud customers, fetched and decrypted from the trust service.
                            if (!isCloudClient)
                                encodedCert = ConnectToDB.getValuesFromStore("CCSID");
                            else
                                encodedCert = await   GetValueFromStoreForCloudClient("CCSID");
                            // The folder name comes from an exact string comparison with the
                            // Standard literal; any other directory string counts as Simplified.
                            var path = invoicesDirectory == "..\\..\\InvoicesSamples\\Standard\\" ? "Standard" : "Simplified";
                            // The request carries a relative path such as
                            // InvoicesSamples\Standard\2.xml for type 2, not the invoicesDirectory
                            // prefix.
                            var reqObj = new { FullFilePath =$@"InvoicesSamples\{path}\{invoiceType}.xml", createdCertificate = encodedCert, vatNumber = vatNumber, companyName = companyName };

                            //try to sign invoice
                            var response = await client.PostAsJsonAsync(TrustUrl + "/api/Bill/signXmlFile", reqObj);

                            // JObject.Parse throws on a body that is not a JSON object; the
                            // exception is rethrown and ends the whole chain.
                            signingResult = JsonConvert.DeserializeObject<SigningResult>(JObject.Parse(await response.Content.ReadAsStringAsync()).ToString());


                            // A failed signing only shows the message box; the recursion still
                            // moves on to the next invoice number.
                            if (!signingResult.isSuccess)
                            {
                                MessageBox.Show(signingResult.message);

                            }
                            client.Dispose();

                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }

                    await PostComplianceInvoices(invoiceType + 1, invoicesDirectory, vatNumber, companyName, isSimulation, title,isSimplified,isCloudClient);
                }
                else if (title == "1100" && invoicesDirectory == "..\\..\\InvoicesSamples\\Standard\\")
                {
                    // Restarts numbering at 1 for the Simplified samples with isSimplified set to
                    // true.
                    await PostComplianceInvoices(1, "..\\..\\InvoicesSamples\\Simplified\\", vatNumber, companyName, isSimulation, title,true,isCloudClient);
                    return;
                }
               
            


            }
            catch (Exception ex)
            {
                throw ex;
            }



        }

        /// <summary>
        /// Posts the CSR data with the environment type to the configured CSR service and returns
        /// its pk and csr. EnsureSuccessStatusCode throws on any non-success status.
        /// </summary>
        private static async Task<(string pk, string csr)> GenerateCSRAsync(CsrGenerationDto csrGeneration, EnvironmentType environmentType)
        {
            var httpClient = new HttpClient();
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, ZatcaServiceBaseURL + "/api/ZatcaOnBoarding/generate-csr");
            var content = new StringContent(JsonConvert.SerializeObject(new { data = csrGeneration, environmentType = environmentType, method = "" }), Encoding.UTF8, "application/json");
            httpRequest.Content = content;
            var httpResponse = await httpClient.SendAsync(httpRequest);
            httpResponse.EnsureSuccessStatusCode();
            var result = JsonConvert.DeserializeObject<CSRGenerateResponse>(await httpResponse.Content.ReadAsStringAsync());
            return (result.pk, result.csr);
        }
        /// <summary>
        /// Looks up a node with the UBL prefixes cac, cbc and ext registered, so prefixed XPaths
        /// resolve; returns "" when nothing matches.
        /// </summary>
        public static string GetNodeInnerText(XmlDocument doc, string xPath)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            nsmgr.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            nsmgr.AddNamespace("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");
            XmlNode node = doc.SelectSingleNode(xPath, nsmgr);
            if (node != null)
                return node.InnerText;
            return "";
        }

        /// <summary>
        /// Uses no namespace manager, so xPath cannot use prefixes such as cbc. A path that matches
        /// nothing leaves the document unchanged without error.
        /// </summary>
        public static void SetNodeValue(XmlDocument doc, string xPath, string value)
        {
            XmlNode node = doc.SelectSingleNode(xPath);
            if (node != null)
            {
                node.InnerText = value;
            }    
        }
        /// <summary>
        /// UTF-8 bytes to base64; "abc" becomes "YWJj".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// Inverse of Base64Encode; malformed input makes Convert.FromBase64String throw a
        /// FormatException.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
        /// <summary>
        /// Trades the compliance credentials and request id for production credentials,
        /// authenticating with Basic auth. It stores the result locally under C, S and T, or hands
        /// it to the trust service for cloud clients.
        /// </summary>
        public static async Task GetProductionCSID(bool isCloudClient)
        {
            var requestId = "";
            var CCSID = "";
            var secret = "";
            if (!isCloudClient)
            {
                requestId = ConnectToDB.getValuesFromStore("RequestId");
                CCSID = ConnectToDB.getValuesFromStore("CCSID");
                secret = ConnectToDB.getValuesFromStore("SECRET");


            }
            else
            {
                requestId = await GetValueFromStoreForCloudClient("RequestId");
                CCSID = await GetValueFromStoreForCloudClient("CCSID");
                secret = await GetValueFromStoreForCloudClient("SECRET");

            }
            ZatcaResponse responseObj = new ZatcaResponse();
            using (HttpClient client = new HttpClient())
            {
                // Basic credentials are base64 of "CCSID:secret"; a CCSID "abc" with secret "xyz"
                // encodes "abc:xyz".
                var basicToken = CCSID + ":" + secret;
                var encodedBasicToken1 = Convert.ToBase64String(Encoding.ASCII.GetBytes(basicToken));
                var reqObj = new { compliance_request_id = requestId };

                client.DefaultRequestHeaders.Add("Accept", "application/json");
                client.DefaultRequestHeaders.Add("Accept-Version", "V2");
                client.DefaultRequestHeaders.Add("Authorization", "Basic " + encodedBasicToken1);

                var uri = new Uri(BaseUrl + "/production/csids");
                var response = await client.PostAsJsonAsync(uri, reqObj);
                // Any non-success status throws here, so nothing is stored on failure.
                response.EnsureSuccessStatusCode();
                responseObj = JsonConvert.DeserializeObject<ZatcaResponse>(JObject.Parse(await response.Content.ReadAsStringAsync()).ToString());
                client.Dispose();


            }
            var certificateBytes = Convert.FromBase64String(responseObj.binarySecurityToken);
            var DecodedCertificate = Encoding.UTF8.GetString(certificateBytes, 0, certificateBytes.Length);

            // C holds the decoded certificate text and T the raw base64 token, both encrypted; S
            // holds the encrypted secret.
            var encCCSID = EncriptionService.EncryptString(EncriptionService.AESKey, DecodedCertificate);
            var encSecret = EncriptionService.EncryptString(EncriptionService.AESKey, responseObj.secret);
            var encTokenPCSID = EncriptionService.EncryptString(EncriptionService.AESKey, responseObj.binarySecurityToken);
            if (!isCloudClient)
            {
                ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('C','" + EscapeSql(encCCSID) + "')");
                ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('S','" + EscapeSql(encSecret) + "')");
                ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('T','" + EscapeSql(encTokenPCSID) + "')");

                // Local installs stop here; only cloud clients reach the registration call below.
                return;
            }
            await RegisterPCSIDForCloudClients(encCCSID, encSecret, encTokenPCSID);

        }
        /// <summary>
        /// Replaces the seller address and registration settings with values from orgInfo, then
        /// deletes every onboarding credential key from Store so a new onboarding starts from
        /// empty.
        /// </summary>
        public static void RegisterInvoiceInfo(OrgInfo orgInfo)
        {
            try
            {
                // Each key is deleted first so that only one row per key remains after the inserts
                // below.
                ConnectToDB.DeleteFromDB("Delete settings where [Key]='Street'");
                ConnectToDB.DeleteFromDB("Delete settings where [Key]='BuildingNumber'");
                ConnectToDB.DeleteFromDB("Delete settings where [Key]='City'");
                ConnectToDB.DeleteFromDB("Delete settings where [Key]='PostalCode'");
                
                ConnectToDB.DeleteFromDB("Delete settings where [Key]='District'");
                 ConnectToDB.DeleteFromDB("Delete settings where [Key]='CRN'");
                ConnectToDB.DeleteFromDB("Delete settings where [Key]='RegistrationName'");


                // The INSERT uses positional VALUES, so the settings table's column order must
                // match this list. Most values get a leading space inside the quotes, while
                // PostalCode and District get a trailing one.
                ConnectToDB.InsertToDB("INSERT INTO settings  VALUES (null,'2022-12-01 17:56:06.6103531','Street','5a7c144f-4a0b-4c67-978d-ae7fb0b9687e','2022-12-01 17:56:06.6103531',' " + EscapeSql(orgInfo.StreetName) + "');");
                ConnectToDB.InsertToDB("INSERT INTO settings  VALUES (null,'2022-12-01 17:56:06.6103531','BuildingNumber','5a7c144f-4a0b-4c67-978d-ae7fb0b9687e','2022-12-01 17:56:06.6103531',' " + EscapeSql(orgInfo.BuildingNumber) + "');");
                ConnectToDB.InsertToDB("INSERT INTO settings  VALUES (null,'2022-12-01 17:56:06.6103531','City','5a7c144f-4a0b-4c67-978d-ae7fb0b9687e','2022-12-01 17:56:06.6103531',' " + EscapeSql(orgInfo.CityName) + "');");
                ConnectToDB.InsertToDB("INSERT INTO settings  VALUES (null,'2022-12-01 17:56:06.6103531','PostalCode','5a7c144f-4a0b-4c67-978d-ae7fb0b9687e','2022-12-01 17:56:06.6103531','" + EscapeSql(orgInfo.PostalCode) + " ');");
    
                ConnectToDB.InsertToDB("INSERT INTO settings  VALUES (null,'2022-12-01 17:56:06.6103531','District','5a7c144f-4a0b-4c67-978d-ae7fb0b9687e','2022-12-01 17:56:06.6103531','" + EscapeSql(orgInfo.District) + " ');");
                ConnectToDB.InsertToDB("INSERT INTO settings  VALUES (null,'2022-12-01 17:56:06.6103531','CRN','5a7c144f-4a0b-4c67-978d-ae7fb0b9687e','2022-12-01 17:56:06.6103531',' " + EscapeSql(orgInfo.CRN) + "');");
              

                ConnectToDB.InsertToDB("INSERT INTO settings  VALUES (null,'2022-12-01 17:56:06.6103531','RegistrationName','5a7c144f-4a0b-4c67-978d-ae7fb0b9687e','2022-12-01 17:56:06.6103531',' " + EscapeSql(orgInfo.OrgName) + "');");
              

                // Clears both the compliance keys (PK, CCSID, CSR, RequestId, SECRET) and the
                // production keys (S, T, C).
                ConnectToDB.DeleteFromDB("Delete Store where [Key]='PK'");
                ConnectToDB.DeleteFromDB("Delete Store where [Key]='CCSID'");
                ConnectToDB.DeleteFromDB("Delete Store where [Key]='CSR'");
                ConnectToDB.DeleteFromDB("Delete Store where [Key]='RequestId'");
                ConnectToDB.DeleteFromDB("Delete Store where [Key]='SECRET'");
                ConnectToDB.DeleteFromDB("Delete Store where [Key]='S'");
                ConnectToDB.DeleteFromDB("Delete Store where [Key]='T'");
                ConnectToDB.DeleteFromDB("Delete Store where [Key]='C'");

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return;

          

        }
        /// <summary>
        /// Doubles single quotes so a value like ab'c becomes ab''c inside a quoted SQL literal. A
        /// null stays null and adds nothing when concatenated, giving ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Renews the production credentials with an OTP through a PATCH to the production
        /// endpoint, then replaces C, S and T in the local store. It has no cloud-client path and
        /// relies on BaseUrl set earlier.
        /// </summary>
        public static async Task RenewProductionCSID(string otp)
        {
            var _secret = ConnectToDB.getValuesFromStore("S");
            var _token = ConnectToDB.getValuesFromStore("T");
            ZatcaResponse  responseObj = new ZatcaResponse();

            using (HttpClient client = new HttpClient())
            {
                // Here Basic credentials are "T:S", the stored production token and secret, rather
                // than the compliance pair.
                var basicToken = _token + ":" + _secret;
                var encodedBasicToken1 = Convert.ToBase64String(Encoding.ASCII.GetBytes(basicToken));
                var reqObj = new {  csr = ConnectToDB.getValuesFromStore("csr") };

                client.DefaultRequestHeaders.Add("Accept", "application/json");
                client.DefaultRequestHeaders.Add("Accept-Version", "V2");
                client.DefaultRequestHeaders.Add("OTP", otp);
                client.DefaultRequestHeaders.Add("Authorization", "Basic " + encodedBasicToken1);

                var uri = new Uri(BaseUrl + "/production/csids");
                HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod("PATCH"), uri.ToString())
                {
                    Content = new StringContent(JsonConvert.SerializeObject(reqObj), Encoding.UTF8, "application/json")
                };
                
                // The status code is not checked. A non-object body makes JObject.Parse throw, and
                // a reply without a token makes FromBase64String throw, both before the old rows
                // are deleted.
                var response = await (await client.SendAsync(msg)).Content.ReadAsStringAsync();
                responseObj = JsonConvert.DeserializeObject<ZatcaResponse>(JObject.Parse(response).ToString());
                client.Dispose();


            }
            var certificateBytes = Convert.FromBase64String(responseObj.binarySecurityToken);
            var DecodedCertificate = Encoding.UTF8.GetString(certificateBytes, 0, certificateBytes.Length);

            var _encCCSID = EncriptionService.EncryptString(EncriptionService.AESKey, DecodedCertificate);
            var _encSecret = EncriptionService.EncryptString(EncriptionService.AESKey, responseObj.secret);
            var _encTokenPCSID = EncriptionService.EncryptString(EncriptionService.AESKey, responseObj.binarySecurityToken);
            // The old C, T and S rows are deleted only after the new values exist and are
            // encrypted, so a failed renewal leaves the previous credentials in place.
            ConnectToDB.DeleteFromDB("Delete [dbo].[Store] where [Key]='C' or [Key]='T'  or [Key]='S' ");
            ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('C','" + EscapeSql(_encCCSID) + "')");
            ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('S','" + EscapeSql(_encSecret) + "')");
            ConnectToDB.InsertToDB("Insert into [dbo].[Store] ([Key],[Value])   values('T','" + EscapeSql(_encTokenPCSID) + "')");
        }
        /// <summary>
        /// Builds a string of random capital letters; GetComplianceCSID asks for two.
        /// </summary>
        public static string GenerateRandomString(int length = 3)
        {
            Random random = new Random();
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            StringBuilder sb = new StringBuilder(length);

            for (int i = 0; i < length; i++)
            {
                int randomIndex = random.Next(chars.Length); // Generate a random index within the character set
                sb.Append(chars[randomIndex]); // Append the corresponding character
            }

            return sb.ToString();
        }
        /// <summary>
        /// Returns digits as a string, so leading zeros survive; the default gives nine digits.
        /// </summary>
        public static string GenerateRandomNumber(int length = 9)
        {
            Random random = new Random();
            const string chars = "0123456789";
            StringBuilder sb = new StringBuilder(length);

            for (int i = 0; i < length; i++)
            {
                int randomIndex = random.Next(chars.Length); // Generate a random index within the character set
                sb.Append(chars[randomIndex]); // Append the corresponding character
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sends the address fields, the key material and the encrypted compliance credentials to
        /// the trust service for a cloud customer. Any non-success reply throws with its body as
        /// the message.
        /// </summary>
        public static async Task RegisterInvoiceInfoForCloudClients(OrgInfo orgInfo, string pk,string csr,string ccsid,string secret,string requestId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {

                   
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token ?? "");

                    var reqObj = new { CRN=orgInfo.CRN,District = orgInfo.District, Building = orgInfo.BuildingNumber,StreetName = orgInfo.StreetName,
                        PostalCode = orgInfo.PostalCode,City = orgInfo.CityName,RegistrationName = orgInfo.OrgName,pk=pk,csr=csr,ccsid=ccsid,secret=secret,requestId=requestId,simulationMode=orgInfo.SimulationMode };
                    var response = await client.PostAsJsonAsync(TrustUrl + "/api/Setting/register-invoice-info", reqObj);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(await response.Content.ReadAsStringAsync());
                    }
                    client.Dispose();

                }
                catch (Exception ex)
                {
                    throw ex;
                }


            }
         
        }
        /// <summary>
        /// Sends production credentials to the trust service. The bearer header uses the static
        /// token field, while the _token argument travels in the body as token.
        /// </summary>
        public static async Task RegisterPCSIDForCloudClients(string certificate,string secret, string _token)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token ?? "");

                    var reqObj = new { secret = secret, binarySecurityToken = certificate, token = _token };
                    var response = await client.PostAsJsonAsync(TrustUrl + "/api/Setting/register-certificate", reqObj);
                    client.Dispose();

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Fetches a stored value by key from the trust service, decrypts it, and strips all
        /// newlines, carriage returns and spaces before returning it.
        /// </summary>
        public static async Task<string> GetValueFromStoreForCloudClient(string key)
        {
            string result = "";
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token ?? "");
                    var response=await client.GetAsync(TrustUrl + "/api/Setting/get-store-value?key="+key);
                    if(response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        // On failure a message box is shown and the empty result still goes
                        // through decryption below.
                        MessageBox.Show($"{response.Content}");
                    }
                    client.Dispose();
                    result = EncriptionService.DecryptString(EncriptionService.AESKey, result);
                    // Removes every space too, not just line breaks, so values that should contain
                    // spaces lose them.
                    result = result.Replace("\n", "").Replace("\r", "").Replace(" ", "");
                    return result;

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
