/*
 * Response body of an authorize call, mapped by Newtonsoft.Json: an API key, its expiry kept as
 * unparsed text, and the profile of the account.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO
{
    internal class AuthorizeResponse
    {
        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("apiKeyExpiresAt")]
        public string ApiKeyExpiresAt { get; set; }

        [JsonProperty("profile")]
        public AuthorizeResponseProfile Profile { get; set; }
    }
}
