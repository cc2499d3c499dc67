using System;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ChequeCopyPrinting
{
    internal interface IQRStorageManager
    {
        void SaveQR(Guid orderId, string content);
        string GetQr(Guid orderId);
        void Synchronize();
    }
}
