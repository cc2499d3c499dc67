using System.Collections.Generic;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons
{
    internal interface IZatcaPluginMenu
    {
        IList<PluginMenuItem> GetButtonsByCurrentUserRole();
    }
}
