using Resto.Front.Api.Data.Device.Tasks;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.Mappers.PaymentTypeMapper
{
    internal interface IPaymentTypeMapper
    {
        bool TryGetPaymentCode(ChequePayment payment, out int typeCode);
    }
}
