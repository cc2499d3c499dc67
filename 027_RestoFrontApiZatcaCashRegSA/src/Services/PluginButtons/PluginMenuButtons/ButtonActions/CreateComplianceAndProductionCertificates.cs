/*
 * Runs the certificate onboarding sequence in a fixed order: obtain a compliance ID, send three
 * signed test invoices with it, then exchange it for a production ID. It first obtains the
 * compliance ID from the stored CSR and a one-time password, unless one is already stored. It then
 * signs and sends simplified invoice, debit note and credit note templates under that compliance
 * ID. Last, it requests the production ID with the compliance ID, its secret and its request id.
 * Each stage saves its results to the shared key container, and later stages read them from there.
 * A failed ID stage shows a popup and stops the sequence. A failed test invoice shows a popup and
 * rethrows.
 */
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZatcaParser;
using ZatcaParser.Dtos;
using ZatcaParser.Extensions; 
using ZatcaParser.Properties;
using static Resto.Front.Api.ZatcaCashRegSA.Resources.Language;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons.ButtonActions
{
    internal class CreateComplianceAndProductionCertificates : IButtonAction
    {
        /// <summary>
        /// Sixty seconds, passed only to the production request; the other requests use the
        /// uploader's default timeout.
        /// </summary>
        private const int TimeOut = 60000;//Time in ms, o second = 1000 ms

        private readonly IViewManager _viewManager;
        private readonly ZatcaCommonConfig _zatcaConfig;
        private readonly IUploader _uploader;
        private readonly IKeyContainerManager _keyContainerManager;
       
        public CreateComplianceAndProductionCertificates(IViewManager viewManager, ZatcaCommonConfig zatcaConfig, 
            IUploader uploader,IKeyContainerManager keyContainerManager)
        {
            _viewManager = viewManager;
            _zatcaConfig = zatcaConfig;
            _uploader = uploader;
            _keyContainerManager = keyContainerManager;
        }

        public void Execute()
        {
            PluginLog.StartMethod(PluginContext.Log);

            // Returns true when a compliance ID is already stored, so the flow goes on with the
            // stored credentials.
            if (!CreateComplianceId())
                return;

            // Returns nothing; a failure escapes as an exception, so the production step is never
            // reached.
            SendTestInvoices();

            if (!CreateProductionCSID())
                return;


            _viewManager.ShowOkPopup("Zatca CR", CSIDsCreateSuccess);

            PluginLog.FinishMethod(PluginContext.Log);
        }

        private bool CreateProductionCSID()
        {
            PluginLog.StartMethod(PluginContext.Log);
            // The request id is nullable and read with .Value, so it throws
            // InvalidOperationException unless ComplianceIdRoutine has stored one.
            ProdIdOnboarding prodIdOnboarding = new ProdIdOnboarding(_keyContainerManager.Certificates.ZatcaCsId, _keyContainerManager.Certificates.ZatcaCsIdPwd, _keyContainerManager.Certificates.ZatcaCsIdReqId.Value);
            var requestresult = _uploader.SendDirectRequest<ProdIdOnboarding, CsrResponse>(prodIdOnboarding, TimeOut);

            // A non-empty error list is shown as a newline-joined popup; a missing result shows
            // the null-CSID popup.
            if (!ValidateResult(requestresult.Result, requestresult.Error, e => ShowErrorList(e?.Errors), () => _viewManager.ShowErrorPopup(ProdCSIDNull)))
                return false;
 
            _keyContainerManager.Certificates.ZatcaProdIdPwd = requestresult.Result.Secret;
            // The token is decoded before storage, matching how the compliance ID is stored.
            _keyContainerManager.Certificates.ZatcaProdId = requestresult.Result.BinarySecurityToken.Base64Decode();
            _keyContainerManager.Save();
            PluginLog.FinishMethod(PluginContext.Log);

            return true;
        }

        /// <summary>
        /// Sends the three test documents in order; the first failure skips the rest.
        /// </summary>
        private void SendTestInvoices()
        {
            PluginLog.StartMethod(PluginContext.Log);
            try
            {
                PluginLog.DebugInfo(PluginContext.Log, "Try Simplified Invoice");
                GenerateAndSendTestInvoice("Simplified Invoice", ZatcaResources.Simplified_Invoice, _zatcaConfig, _uploader);
                PluginLog.DebugInfo(PluginContext.Log, "Try Simplified Debit");
                GenerateAndSendTestInvoice("Simplified Debit", ZatcaResources.Simplified_Debit_Note, _zatcaConfig, _uploader);
                PluginLog.DebugInfo(PluginContext.Log, "Try Simplified Credit");
                GenerateAndSendTestInvoice("Simplified Credit", ZatcaResources.Simplified_Credit_Note, _zatcaConfig, _uploader);
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(PluginContext.Log, "Generation invoice failed", ex);
                _viewManager.ShowErrorPopup(ex.Message);
                // Rethrown after the popup, and Execute does not catch it, so the exception leaves
                // the button action.
                throw;
            }
            PluginLog.FinishMethod(PluginContext.Log);
        }
        #region CreateCSID

        private bool CreateComplianceId()
        {
            PluginLog.StartMethod(PluginContext.Log);

            bool result = true;

            // The compliance request is only made when no compliance ID is stored, whether it is
            // null or empty.
            if (string.IsNullOrEmpty(_keyContainerManager.Certificates.ZatcaCsId))
                result = ComplianceIdRoutine();
            else
            {
                PluginLog.DebugInfo(PluginContext.Log, "Compliance ID already exist.");
                _viewManager.ShowOkPopup("Zatca CR", ComplianceIDAlreadyExist);
            }

            PluginLog.FinishMethod(PluginContext.Log);
            return result;
        }
       
        private bool ComplianceIdRoutine()
        {
            PluginLog.StartMethod(PluginContext.Log);

            // Blocks until a six-digit code is entered or the dialog is cancelled; cancelling
            // yields an empty string.
            OTPPasswordReceiver otpPasswordReceiver = new OTPPasswordReceiver(_viewManager);
            string otpPassword = otpPasswordReceiver.GetOTPPassword();

            if (string.IsNullOrEmpty(otpPassword))
            {
                _viewManager.ShowErrorPopup(OTPNotEntered);
                return false;
            }
                
            // Uses the CSR saved by CreatePrivateKeyAndRequest.
            CsrRequest csrRequest = new CsrRequest(_keyContainerManager.Certificates.ZatcaCsr, otpPassword);
            var requestresult = _uploader.SendDirectRequest<CsrRequest, CsrResponse>(csrRequest);

            if (!ValidateResult(requestresult.Result, requestresult.Error, e => ShowErrorList(e?.Errors), () => _viewManager.ShowErrorPopup(ComplianceCSIDNull)))
                return false;
          
            _keyContainerManager.Certificates.ZatcaCsIdPwd = requestresult.Result.Secret;
            // The request id is kept because CreateProductionCSID needs it for the production
            // request.
            _keyContainerManager.Certificates.ZatcaCsIdReqId = requestresult.Result.RequestId;
            _keyContainerManager.Certificates.ZatcaCsId = requestresult.Result.BinarySecurityToken.Base64Decode();
            _keyContainerManager.Save();

            // Credentials are saved before this popup, so they persist even if later stages fail.
            _viewManager.ShowOkPopup("Zatca CR", ComplianceCSIDCreateSuccess);
            PluginLog.FinishMethod(PluginContext.Log);

            return true;

        }

        /// <summary>
        /// Errors take precedence: a non-empty Errors list fails even when a result is present. An
        /// empty or null list counts as no error, and then a null result fails. The matching
        /// callback is invoked and false is returned.
        /// </summary>
        private bool ValidateResult(CsrResponse Result, ErrorResponse Error, Action<ErrorResponse> onError, Action onNullResult)
        {
            PluginLog.StartMethod(PluginContext.Log);

            if (Error?.Errors?.Any() == true)
            {
                PluginLog.DebugError(PluginContext.Log, "Error check failed", Error);
                onError?.Invoke(Error);
                return false;
            }
            if (Result == null)
            {
                PluginLog.DebugError(PluginContext.Log, "Result check failed");
                onNullResult?.Invoke();
                return false;
            }

            return true;
        }

        private void ShowErrorList(IEnumerable<string> errors)
        {
            // Only reached after the caller's Any() check, so errors is non-empty here.
            _viewManager.ShowErrorPopup(string.Join("\n", errors.ToList()));
        }
        #endregion CreateCSID


        #region TestInvoices
        /// <summary>
        /// Generate and send invoice, and check result
        /// </summary>
        private (ZatcaInvoiceResponse, ErrorResponse) GenerateAndSendTestInvoice(string invoiceName, string invoice, ZatcaCommonConfig zatcaConfig, IUploader uploader)
        {
            // The same uuid is written into the template and into the request's Uuid field, so the
            // two match.
            Guid uuid = Guid.NewGuid();
            var zatcaTestDataParserString = ZatcaTestDataParser(uuid, invoice, zatcaConfig);
            // Signs with the compliance ID and the private key, both read from the key container.
            var zatcaDocumentXml = ZatcaSignClass.SignXml(LoadXml(zatcaTestDataParserString), _keyContainerManager.Certificates.ZatcaCsId, _keyContainerManager.Certificates.ZatcaPrivateKey);

            // The hash is computed from a second, separate parse of the same filled-in text, not
            // from the document that was signed.
            var generatedHash = ZatcaSignClass.ValidateHash(LoadXml(zatcaTestDataParserString));

            // The credentials are Base64("<Base64(compliance ID)>:<secret>"). The compliance ID
            // was stored decoded, so encoding it again restores the token form the service issued.
            var headers = new Dictionary<string, string>
            {
                { "Authorization", $"Basic {$"{_keyContainerManager.Certificates.ZatcaCsId.Base64Encode()}:{_keyContainerManager.Certificates.ZatcaCsIdPwd}".Base64Encode()}" },
                { "Accept-Version", "V2" },
                { "accept-language", "en" }
            };

            // Sent as a compliance command carrying the compliance credentials in the headers.
            ZatcaInvoiceRequest zatcaInvoiceRequest = new ZatcaInvoiceRequest(EnumCommand.Compliance, headers: headers)
            {
                InvoiceHash = generatedHash,
                Uuid = $"{uuid}",
                Invoice = XmlDocumentExtension.FixXml(zatcaDocumentXml).Base64Encode()
            };

            var result = uploader.SendDirectRequest<ZatcaInvoiceRequest, ZatcaInvoiceResponse>(zatcaInvoiceRequest);

            // Any reported error aborts with the invoice name on the first line and each error on
            // its own line.
            if (result.Error != null && result.Error?.Errors?.Any() == true)
            {

                throw new Exception($"{invoiceName}\n{string.Join("\n", result.Error?.Errors)}");
            }
            // Only the NOT_REPORTED status is treated as a failure, and its validation messages
            // become the exception text; any other status passes.
            if (result.Result.ReportingStatus.Equals("NOT_REPORTED"))
            {
                var ErrorString = result.Result.ValidationResults.ErrorMessages.Select(x => x.Message).ToList();
                throw new Exception($"{invoiceName}\n{string.Join("\n", ErrorString)}");
            }

            // Callers ignore the returned tuple; success is signalled by the absence of an
            // exception.
            return result;
        }


        /// <summary>
        /// Parsing data from ZatcaConfig to xml text 
        /// </summary>
        public static string ZatcaTestDataParser(Guid guid, string invoice, ZatcaCommonConfig zatcaConfig)
        {
            // {Id} becomes the current UTC time as fourteen digits (yyyyMMddHHmmss).
            string settedText = invoice.Replace("{Guid}", guid.ToString());
            settedText = settedText.Replace("{Id}", DateTime.UtcNow.ToString("yyyyMMddHHmmss"));

            // Every public string property of the config fills the placeholder of the same name in
            // braces, so adding a property adds a placeholder.
            var properti = zatcaConfig.GetType().GetProperties();
            // Read once up front so each SellerID entry can embed it; falls back to "" if the
            // config has no CompanyID property.
            var companyId = zatcaConfig.GetType().GetProperty("CompanyID")?.GetValue(zatcaConfig) ?? "";

            foreach (var item in properti)
            {
                // Non-string properties are skipped, so their placeholders stay unreplaced.
                if (item.PropertyType != typeof(string))
                    continue;

                string tempStr = item.GetValue(zatcaConfig).ToString();
                if (item.Name.Equals("SellerID"))
                {
                    if (string.IsNullOrEmpty(tempStr))
                        settedText = settedText.Replace("{SellerID}", "");
                    else
                    {
                        // Each comma-separated scheme becomes one element. For example, "CRN,MOM"
                        // with CompanyID 300 gives <cbc:ID schemeID="CRN">300</cbc:ID> and <cbc:ID
                        // schemeID="MOM">300</cbc:ID>, separated by a newline.
                        var tempStr2 = tempStr.Split(',');
                        if (tempStr2.Length > 0)
                            settedText = settedText.Replace("{SellerID}", string.Join("\n", tempStr2.Select(x => $"<cbc:ID schemeID=\"{x}\">{companyId}</cbc:ID>")));
                        else
                            settedText = settedText.Replace("{SellerID}", "");
                    }
                        
                }
                else
                    settedText = settedText.Replace("{" + item.Name + "}", tempStr);
            }

            // Read separately from the {Id} timestamp, so the two values can differ by a tick.
            DateTime currentDate = DateTime.UtcNow;

            // The time is written as HH:mm:ss followed by a literal Z, marking it as UTC.
            settedText = settedText.Replace("{Date}", currentDate.ToString("yyyy-MM-dd"))
                .Replace("{Time}", currentDate.ToString("HH:mm:ss'Z'"));
            return settedText;
        }
        public static System.Xml.XmlDocument LoadXml(string encodeString)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // Keeps the template's whitespace as part of the document; dropping it would change
            // the content that is signed and hashed.
            doc.PreserveWhitespace = true;
            doc.LoadXml(encodeString);
            return doc;
        }

        #endregion TestInvoices
   
    }
}
