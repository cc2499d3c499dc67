/*
 * Error body that EvvoDorClient tries to read from any non-success HTTP response.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO
{
    internal class EInvoiceErrors
    {
        [JsonProperty("errors")]
        public List<EInvoiceError> Errors { get; set; }
    }
}
