namespace Resto.Front.Api.ZatcaCashRegSA.Services.Mappers.VatMapper
{
    internal interface IVatMapper
    {
        VatMapping GetDefaultTaxItem(decimal? value);
        decimal GetDefaultTax(decimal? value);
    }
}
