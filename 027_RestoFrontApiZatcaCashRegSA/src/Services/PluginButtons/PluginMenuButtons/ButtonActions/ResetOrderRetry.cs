/*
 * Returns orders whose retries were stopped to the send queue through the storage layer. It logs
 * the count returned and shows a success popup. Any exception is logged and its message is
 * formatted into a failure popup instead of propagating.
 */
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using System;
using static Resto.Front.Api.ZatcaCashRegSA.Resources.Language;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons.ButtonActions
{
    internal class ResetOrderRetry : IButtonAction
    {
        private readonly IZatcaStorage _zatcaStorage;
        private readonly IViewManager _viewManager;
        public ResetOrderRetry(IZatcaStorage zatcaStorage, IViewManager viewManager)
        {
            _zatcaStorage = zatcaStorage;
            _viewManager = viewManager;
        }

        public void Execute()
        {
            try
            {
                // The returned value is logged as the number of orders put back into the send
                // queue.
                var result = _zatcaStorage.ResetStopRetry();

                PluginLog.DebugInfo(PluginContext.Log, string.Format("Order retry reset successfully, orders returned to the send queue: {0}.", result));
                _viewManager.ShowOkPopup("Zatca CR", OrderRetryResetSuccess);
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(PluginContext.Log, "Error resetting order retry: " + ex.Message);
                _viewManager.ShowErrorPopup("Zatca CR", string.Format(OrderRetryResetFail, ex.Message));
            }
        }

       

        
    }
}
