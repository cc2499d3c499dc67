using Newtonsoft.Json;
using RestSharp;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using ZatcaParser.Extensions;

namespace ZatcaParser.Dtos
{
    /// <summary>Gateway commands; the EnumMember value is the path under the portal's base address.</summary>
    public enum EnumCommand
    {
        [EnumMember(Value = "compliance")] CsrCompliance,
        [EnumMember(Value = "compliance/invoices")] Compliance,
        [EnumMember(Value = "production/csids")] ProductionCsId,
        [EnumMember(Value = "invoices/reporting/single")] Invoice
    }

    /// <summary>What Uploader reads by reflection; none of it goes into the JSON body.</summary>
    public abstract class ZatcaRequest
    {
        protected ZatcaRequest(EnumCommand command, Method method, Dictionary<string, string> headers)
        {
            EnumCommand = command;
            Method = method;
            Headers = headers ?? new Dictionary<string, string>();
            Headers["Accept-Version"] = "V2";
        }

        [JsonIgnore] public EnumCommand EnumCommand { get; }
        [JsonIgnore] public Method Method { get; }
        [JsonIgnore] public Dictionary<string, string> Segments { get; set; }
        [JsonIgnore] public Dictionary<string, string> Params { get; set; }
        [JsonIgnore] public Dictionary<string, string> Headers { get; }

        protected static string BasicAuth(string token, string secret) => "Basic " + $"{token.Base64Encode()}:{secret}".Base64Encode();
    }

    /// <summary>CSR plus the portal's one-time password, answered with the compliance certificate.</summary>
    public class CsrRequest : ZatcaRequest
    {
        public CsrRequest(string csr, string otp) : base(EnumCommand.CsrCompliance, Method.POST, new Dictionary<string, string> { { "OTP", otp } })
        {
            Csr = csr;
        }

        [JsonProperty("csr")] public string Csr { get; set; }
    }

    /// <summary>Production certificate for a compliance request that passed its test invoices.</summary>
    public class ProdIdOnboarding : ZatcaRequest
    {
        public ProdIdOnboarding(string complianceCsId, string complianceSecret, long complianceRequestId)
            : base(EnumCommand.ProductionCsId, Method.POST, new Dictionary<string, string> { { "Authorization", BasicAuth(complianceCsId, complianceSecret) } })
        {
            ComplianceRequestId = complianceRequestId;
        }

        [JsonProperty("compliance_request_id")] public long ComplianceRequestId { get; set; }
    }

    /// <summary>Renews the production certificate with the CSR, an OTP and the current production credentials.</summary>
    public class ProdIdRenew : ZatcaRequest
    {
        public ProdIdRenew(string csr, string otp, string prodCsId, string prodSecret, string language)
            : base(EnumCommand.ProductionCsId, Method.PATCH, new Dictionary<string, string>
            {
                { "OTP", otp }, { "Authorization", BasicAuth(prodCsId, prodSecret) }, { "Accept-Language", language }
            })
        {
            Csr = csr;
        }

        [JsonProperty("csr")] public string Csr { get; set; }
    }

    public class CsrResponse
    {
        public long RequestId { get; set; }
        public string DispositionMessage { get; set; }
        public string BinarySecurityToken { get; set; }
        public string Secret { get; set; }
    }

    /// <summary>A signed invoice for the compliance check or for reporting.</summary>
    public class ZatcaInvoiceRequest : ZatcaRequest
    {
        public ZatcaInvoiceRequest(EnumCommand command, Dictionary<string, string> headers) : base(command, Method.POST, headers) { }

        [JsonProperty("invoiceHash")] public string InvoiceHash { get; set; }
        [JsonProperty("uuid")] public string Uuid { get; set; }
        [JsonProperty("invoice")] public string Invoice { get; set; }
    }

    public class ZatcaInvoiceResponse
    {
        public string ReportingStatus { get; set; }
        public ValidationResults ValidationResults { get; set; }
    }

    public class ValidationResults
    {
        public string Status { get; set; }
        public List<ValidationMessage> WarningMessages { get; set; } = new List<ValidationMessage>();
        public List<ValidationMessage> ErrorMessages { get; set; } = new List<ValidationMessage>();
    }

    public class ValidationMessage
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>Transport and gateway errors of one request; StatusCode is set for any answer other than 200/202.</summary>
    public class ErrorResponse
    {
        public List<string> Errors { get; set; } = new List<string>();
        public HttpStatusCode? StatusCode { get; set; }
    }

    public class BadRequestResponseId
    {
        public List<string> Errors { get; set; } = new List<string>();
    }

    public class InternalServerErrorId
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
