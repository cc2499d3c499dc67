using Resto.Front.Api.Data.Device.Tasks;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory
{
    internal interface IZatcaInvoiceFactory
    {
        InvoiceData GenerateInvoiceData(ChequeTask chequeTask);
    }
}
