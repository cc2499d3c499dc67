/*
 * Renews the production ID by sending the stored CSR, a freshly entered one-time password, and the
 * current production ID and secret. The response is validated first. Only then are the new secret
 * and decoded token stored and saved, so a failed renewal leaves the old credentials in place.
 * Requires production credentials saved by the onboarding sequence.
 */
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using System.Linq;
using ZatcaParser;
using ZatcaParser.Dtos;
using ZatcaParser.Extensions;
using static Resto.Front.Api.ZatcaCashRegSA.Resources.Language;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons.ButtonActions
{
    internal class RenewProductionCertificate : IButtonAction
    {
        private readonly IUploader _uploader;
        private readonly IViewManager _viewManager;
        private readonly IKeyContainerManager _keyContainerManager;
        
        public RenewProductionCertificate(IUploader uploader, IViewManager viewManager, IKeyContainerManager keyContainerManager)
        {
            _uploader = uploader;
            _viewManager = viewManager;
            _keyContainerManager = keyContainerManager;
        }

        public void Execute()
        {
            OTPPasswordReceiver otpPasswordReceiver = new OTPPasswordReceiver(_viewManager);
            string otpPassword = otpPasswordReceiver.GetOTPPassword();

            // Fills both out values from the uploader's tuple; either one may be null.
            UpdatePassword(otpPassword, out CsrResponse Result, out ErrorResponse Error);
            if (!ValidateResult(Result, Error))
                return;

            SaveProdCreds(Result);
            _viewManager.ShowOkPopup("Zatca CR", ProdCSIDRenewed);
        }

       
        /// <summary>
        /// The token is decoded before storage, matching the onboarding flow.
        /// </summary>
        private void SaveProdCreds(CsrResponse Result)
        {
            _keyContainerManager.Certificates.ZatcaProdIdPwd = Result.Secret;
            _keyContainerManager.Certificates.ZatcaProdId = Result.BinarySecurityToken.Base64Decode();
            _keyContainerManager.Save();
        }

        private void UpdatePassword(string otpPassword, out CsrResponse Result, out ErrorResponse Error)
        {
            // The final argument is passed as the language value.
            ProdIdRenew prodIdRenew = new ProdIdRenew(_keyContainerManager.Certificates.ZatcaCsr, otpPassword, _keyContainerManager.Certificates.ZatcaProdId, _keyContainerManager.Certificates.ZatcaProdIdPwd, "en");
            (Result, Error) = _uploader.SendDirectRequest<ProdIdRenew, CsrResponse>(prodIdRenew);
        }
        /// <summary>
        /// A non-empty error list wins over a present result; a null result without errors shows
        /// the null-CSID popup.
        /// </summary>
        private bool ValidateResult(CsrResponse Result, ErrorResponse Error)
        {
            if (Error?.Errors?.Any() == true)
            {

                _viewManager.ShowErrorPopup(string.Join("\n", Error.Errors.ToList()));
                return false;
            }
            if (Result == null)
            {
                _viewManager.ShowErrorPopup(ProdCSIDNull);
                return false;
            }

            return true;
        }


    }
}
