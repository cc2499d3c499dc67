/*
 * String values written into MenaServiceRequestOrder.Status.
 */
namespace Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO
{
    public class MenaServiceRequestOrderStatus
    {
        public const string Success = "success";

        public const string Failed = "failed";
    }
}
