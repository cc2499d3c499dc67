/*
 * One cheque as reported to the e-invoice service, filled by EvvoDorClient.GenerateRequest from
 * the cheque task, Zatca request and response, shift data and invoice lines. Money fields are
 * decimals that are rounded before they are set, and Newtonsoft.Json writes null for the nullable
 * dates and the reference fields left unset.
 */
using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO
{
    public class MenaServiceRequestOrder
    {
        [JsonProperty("external_id")]
        public string ExternalId { get; set; }

        /// <summary>
        /// Holds MenaServiceRequestOrderStatus.Success or Failed, chosen from the fiscalization
        /// outcome.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("net_sales")]
        public decimal NetSales { get; set; }

        [JsonProperty("gross_sales")]
        public decimal GrossSales { get; set; }

        [JsonProperty("vat_amount")]
        public decimal VatAmount { get; set; }

        [JsonProperty("zatca_response")]
        public string ZatcaResponse { get; set; }

        [JsonProperty("invoice_hash")]
        public string InvoiceHash { get; set; }

        [JsonProperty("pih")]
        public string Pih { get; set; }

        [JsonProperty("egs_serial_number")]
        public string EgsSerialNumber { get; set; }

        [JsonProperty("csid_id")]
        public string CsidId { get; set; }

        [JsonProperty("shift_number")]
        public string ShiftNumber { get; set; }

        [JsonProperty("zatca_uuid")]
        public string ZatcaUuid { get; set; }

        /// <summary>
        /// Stays null when no shift data was found for the device.
        /// </summary>
        [JsonProperty("accounting_day")]
        public DateTime? AccountingDay { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("zatca_time")]
        public DateTime? ZatcaTime { get; set; }

        /// <summary>
        /// "refund" for both refunds and cancellations, "sale" for everything else.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("fiscal_data")]
        public string FiscalData { get; set; }

        /// <summary>
        /// Set to the literal "fixXml" on success and null on failure, never to rendered receipt
        /// text.
        /// </summary>
        [JsonProperty("rendered_receipt")]
        public string RenderedReceipt { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
