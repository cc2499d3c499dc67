namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons
{
    internal interface IButtonAction
    {
        void Execute();
    }
}
