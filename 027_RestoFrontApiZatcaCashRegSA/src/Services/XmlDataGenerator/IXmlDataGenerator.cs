using System.Xml;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.XmlDataGenerator
{
    internal interface IXmlDataGenerator
    {
        XmlDocument GetRawXml(InvoiceData invoiceData, ChequeTask chequeTask);
        XmlData GenerateXmlData(XmlDocument notSigned, int orderNum);
    }
}
