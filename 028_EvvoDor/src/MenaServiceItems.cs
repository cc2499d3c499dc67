/*
 * Defines the JSON shapes exchanged with the service, with Newtonsoft.Json attributes mapping each
 * property to its snake_case or camelCase field. MenaServiceRequest wraps the order list that
 * SendMessage serializes; AuthorizeResponse and its profile describe an authorization reply.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EvvoDor
{
    class AuthorizeResponse
    {
        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }

        [JsonProperty("apiKeyExpiresAt")]
        public string ApiKeyExpiresAt { get; set; }

        [JsonProperty("profile")]
        public AuthorizeResponseProfile Profile { get; set; }
    }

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

    public class MenaServiceRequest
    {
        /// <summary>
        /// A null list is serialized as "orders": null under default settings.
        /// </summary>
        [JsonProperty("orders")]
        public List<MenaServiceRequestOrder> Orders { get; set; }
    }

    public class MenaServiceRequestOrder
    {
        [JsonProperty("external_id")]
        public string ExternalId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("zatca_uuid")]
        public string ZatcaUuid { get; set; }

        /// <summary>
        /// Nullable so an unset day is written as null, unlike CreatedAt, which is written as
        /// DateTime.MinValue when left unset.
        /// </summary>
        [JsonProperty("accounting_day")]
        public DateTime? AccountingDay { get; set; }

        /// <summary>
        /// Left unset, this is written as 0.
        /// </summary>
        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("fiscal_data")]
        public string FiscalData { get; set; }

        [JsonProperty("rendered_receipt")]
        public string RenderedReceipt { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
