namespace Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaQrGeneratorFactory
{
    internal interface IZatcaQrGeneratorFactory
    {
        IQrGenerator GetQrGenerator();
    }
}
