// Strongly typed access to the plug-in's UI strings (Language.resx).
using System.Globalization;
using System.Resources;

namespace Resto.Front.Api.ZatcaCashRegSA.Resources
{
    internal static class Language
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("Resto.Front.Api.ZatcaCashRegSA.Resources.Language", typeof(Language).Assembly);

        internal static CultureInfo Culture { get; set; }

        private static string Get(string name) => resourceManager.GetString(name, Culture);

        internal static string CertificateExpirationMessage => Get(nameof(CertificateExpirationMessage));
        internal static string CertificateExpirationWarning => Get(nameof(CertificateExpirationWarning));
        internal static string CertificateExpired => Get(nameof(CertificateExpired));
        internal static string CertificatesMissingWarning => Get(nameof(CertificatesMissingWarning));
        internal static string CreateComplianceAndProductionCertificates => Get(nameof(CreateComplianceAndProductionCertificates));
        internal static string CreatePrivateKeyAndRequest => Get(nameof(CreatePrivateKeyAndRequest));
        internal static string DBSizeOverLimitMessage => Get(nameof(DBSizeOverLimitMessage));
        internal static string DBSizeWarningMessage => Get(nameof(DBSizeWarningMessage));
        internal static string EInvoiceQueueWarning => Get(nameof(EInvoiceQueueWarning));
        internal static string EInvoiceSendFailed => Get(nameof(EInvoiceSendFailed));
        internal static string EInvoicefailWarning => Get(nameof(EInvoicefailWarning));
        internal static string InvalidConfigWarning => Get(nameof(InvalidConfigWarning));
        internal static string NotePaymentPay => Get(nameof(NotePaymentPay));
        internal static string NotePaymentReturn => Get(nameof(NotePaymentReturn));
        internal static string PaymentTypeCodeNotFound => Get(nameof(PaymentTypeCodeNotFound));
        internal static string PaymentTypeSettingFail => Get(nameof(PaymentTypeSettingFail));
        internal static string PaymentTypesEmpty => Get(nameof(PaymentTypesEmpty));
        internal static string QRGenerateFailed => Get(nameof(QRGenerateFailed));
        internal static string QRNotFound => Get(nameof(QRNotFound));
        internal static string QRPrintFailed => Get(nameof(QRPrintFailed));
        internal static string RenewProductionCertificate => Get(nameof(RenewProductionCertificate));
        internal static string ResetOrderRetry => Get(nameof(ResetOrderRetry));
        internal static string ShowExpirationDate => Get(nameof(ShowExpirationDate));
        internal static string WarningWindowMessage => Get(nameof(WarningWindowMessage));
        internal static string WarningWindowTitle => Get(nameof(WarningWindowTitle));
        internal static string ZatcaFailWarning => Get(nameof(ZatcaFailWarning));
        internal static string ZatcaQueueWarning => Get(nameof(ZatcaQueueWarning));
        internal static string CSIDsCreateSuccess => Get(nameof(CSIDsCreateSuccess));
        internal static string ComplianceCSIDCreateSuccess => Get(nameof(ComplianceCSIDCreateSuccess));
        internal static string ComplianceCSIDNull => Get(nameof(ComplianceCSIDNull));
        internal static string ComplianceIDAlreadyExist => Get(nameof(ComplianceIDAlreadyExist));
        internal static string OTPHint => Get(nameof(OTPHint));
        internal static string OTPLengthError => Get(nameof(OTPLengthError));
        internal static string OTPNotEntered => Get(nameof(OTPNotEntered));
        internal static string OTPTItle => Get(nameof(OTPTItle));
        internal static string OrderRetryResetSuccess => Get(nameof(OrderRetryResetSuccess));
        internal static string PrivateKeyAndRequestSuccess => Get(nameof(PrivateKeyAndRequestSuccess));
        internal static string ProdCSIDNull => Get(nameof(ProdCSIDNull));
        internal static string ProdCSIDRenewed => Get(nameof(ProdCSIDRenewed));
        internal static string OrderRetryResetFail => Get(nameof(OrderRetryResetFail));
    }
}
