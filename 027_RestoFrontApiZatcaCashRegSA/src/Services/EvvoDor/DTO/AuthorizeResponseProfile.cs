/*
 * Account profile nested in AuthorizeResponse, with name, login and role as plain strings and a
 * Disable flag that defaults to false when absent.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO
{
    public class AuthorizeResponseProfile
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("disable")]
        public bool Disable { get; set; }
    }
}
