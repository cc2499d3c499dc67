using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaQrGeneratorFactory
{
    internal interface IQrGenerator
    {
        string GetQR(ChequeTask chequeTask, InvoiceData invoiceData, ICashRegisterInfo device);
    }
}
