using Microsoft.Extensions.Hosting;

namespace Resto.Front.Api.ZatcaCashRegSA.Services
{
    internal interface IStateInfoReporter : IHostedService
    {
        void AddNetworkError();
        void SendOrderStatus(bool success);
    }
}
