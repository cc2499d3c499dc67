using System;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement
{
    public interface IKeyContainerManager
    {
        ZatcaCertificates Certificates { get; }
        void Save();
        void Reload();
        DateTime GetIssueDateCertificate(string certificate);
    }
}
