/*
 * Terminal state sent by EvvoDorClient.SendOrderStatus in a PUT to the terminal's path, with
 * version numbers, the last fiscalization result and the token expiry all held as plain strings.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO
{
    public class OrderStatusData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("braratro_front_version ")]
        public string FrontVersion { get; set; }

        [JsonProperty("braratro_plugin_version")]
        public string PluginVersion { get; set; }

        [JsonProperty("last_fiscalization_status")]
        public string LastFiscalizationStatus { get; set; }

        [JsonProperty("fiscalization_token_expires")]
        public string FiscalizationTokenExpires { get; set; }
    }
}
