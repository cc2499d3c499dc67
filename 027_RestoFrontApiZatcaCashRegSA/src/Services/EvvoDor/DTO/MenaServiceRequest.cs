/*
 * Bulk upload body; EvvoDorClient builds it with exactly one order per invoice.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO
{
    public class MenaServiceRequest
    {
        [JsonProperty("orders")]
        public List<MenaServiceRequestOrder> Orders { get; set; }
    }
}
