/*
 * Menu action that reads the compliance and production certificates, gets each one's expiry date
 * and shows both in one OK popup, adding a warning when a certificate has expired or expires soon.
 */
using Resto.Front.Api.UI;
using System;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Resources;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons.ButtonActions
{
    internal class ShowExpirationDate : IButtonAction
    {
        private const int ExpirationDaysWarning = 20;
        private readonly IViewManager _viewManager;
        private readonly IKeyContainerManager _keyContainerManager;

        public ShowExpirationDate(IViewManager viewManager, IKeyContainerManager keyContainerManager)
        {
            _viewManager = viewManager;
            _keyContainerManager = keyContainerManager;
        }

        public void Execute()
        {
            // Both certificates must be present and valid base64; otherwise
            // GetIssueDateCertificate throws and no popup is shown.
            var complianceCertificationMsg = GetMessage("Compliance CSID", _keyContainerManager.Certificates.ZatcaCsId);
            var prodCertificationMsg = GetMessage("Production CSID", _keyContainerManager.Certificates.ZatcaProdId);

            _viewManager.ShowOkPopup("Zatca CR", complianceCertificationMsg + "\n\n" + prodCertificationMsg);
        }

        string GetMessage(string sertificateCaption, string certificateName)
        {
            var expirationDate = _keyContainerManager.GetIssueDateCertificate(certificateName);
            var warningMessage = GetWarningMessage(expirationDate);
            return string.Format(Language.CertificateExpirationMessage, sertificateCaption, expirationDate.ToString("dd MMM yyyy"), warningMessage);
        }

        private static string GetWarningMessage(DateTime dateOfExpire)
        {
            // The check uses the current time, so a certificate that expires later today does not
            // count as expired yet.
            if (dateOfExpire < DateTime.Now)
            {
                return Language.CertificateExpired;
            }

            // Example: an expiry 10 days ahead, minus 20 days, falls 10 days ago, before today, so
            // the warning shows; an expiry 30 days ahead gives a date 10 days ahead and an empty
            // string.
            return dateOfExpire.AddDays(-ExpirationDaysWarning) < DateTime.Now.Date
                ? string.Format(Language.CertificateExpirationWarning, ExpirationDaysWarning)
                : string.Empty;
        }
    }
}
