using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.CommonConfig
{
    internal interface IZatcaCommonConfigFactory
    {
        ZatcaCommonConfig GetConfig();
    }
}
