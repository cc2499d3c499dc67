/*
 * Prompts repeatedly with a numeric dialog until the user enters exactly six characters or
 * cancels. It returns the code, or an empty string on cancel, which callers use as the cancel
 * signal.
 */
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using static Resto.Front.Api.ZatcaCashRegSA.Resources.Language;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons.ButtonActions
{
    internal class OTPPasswordReceiver
    {
        /// <summary>
        /// An entry of any other length shows an error naming this length and reopens the dialog.
        /// </summary>
        private const int OTPLength = 6;

        private readonly IViewManager _viewManager;

        public OTPPasswordReceiver(IViewManager viewManager)
        {
            _viewManager = viewManager;
        }

        public string GetOTPPassword()
        {
            string otpPassword = string.Empty;
            while (string.IsNullOrEmpty(otpPassword))
            {
                ExtendedInputDialogSettings settings = new ExtendedInputDialogSettings
                {
                    EnableBarcode = false,
                    EnableCardSlider = false,
                    NumericInputMode = NumericInputMode.Numeric,
                    EnablePhone = false,
                    TabTitleNumericString = "OTP"
                };
                IInputDialogResult dialogResult = _viewManager.ShowExtendedInputDialog(OTPTItle, OTPHint, settings, null);
                // A null dialog result means the dialog was dismissed; the loop ends and the empty
                // string is returned.
                if (dialogResult == null)
                    break;

                // Result types other than string input leave the code empty, so the dialog is
                // shown again.
                if (dialogResult is StringInputDialogResult stringInputDialogResult)
                {
                    if (stringInputDialogResult.Result.Length == OTPLength)
                        otpPassword = stringInputDialogResult.Result;
                    else
                        _viewManager.ShowErrorPopup(string.Format(OTPLengthError, OTPLength));
                }
            }
            return otpPassword;
        }
    }
}
