using Resto.Front.Api.UI;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ChequeCopyPrinting
{
    internal partial class ChequeCopyPrintingHandler
    {
        /// <summary>
        /// Leaving the screen ends the copy printing of the chosen past order, so later documents get no QR.
        /// </summary>
        private void OnScreenChanged(IScreen screen)
        {
            CurrentOrderId = null;
        }
    }
}
