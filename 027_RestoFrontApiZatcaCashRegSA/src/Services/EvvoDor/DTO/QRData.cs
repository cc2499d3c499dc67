/*
 * POST body that stores a QR code string against an order id.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO
{
    internal class QRData
    {
        [JsonProperty("talrodex_order_id")]
        public string TalrodexOrderId { get; set; }

        [JsonProperty("qr_code")]
        public string QrCode { get; set; }
    }
}
