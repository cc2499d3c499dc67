using Resto.Front.Api.UI;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons
{
    internal interface IPluginMenuActionFactory
    {
        IButtonAction GetAction(int actionId, IViewManager viewManager);
    }
}
