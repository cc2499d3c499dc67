/*
 * Sends ZATCA e-invoicing API calls through RestSharp and turns each HTTP outcome into a result
 * plus an ErrorResponse. The constructor fixes the base address and portal. SendDirectRequest
 * passes a request object to CreateRequest, which reads its method, command, URL segments, query
 * parameters and headers by reflection and puts the object itself in the JSON body. Responses are
 * then parsed by status code and command, and failures, including thrown exceptions, end up in the
 * returned error list rather than being thrown.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Cache;
using System.Text;
using ZatcaParser.Dtos;
using ZatcaParser.Extensions;

namespace ZatcaParser
{
    public class Uploader : IUploader, IDisposable
    {
        private RestClient restClient;
        /// <summary>
        /// timeout is in seconds, so 30 gives 30000 ms. Unrecognised portal types use
        /// developer-portal. gatewayUrl is the setting that holds the gateway's base address.
        /// </summary>
        public Uploader(string serverName, int timeoutSeconds, EnumZatcaPortalType portalType, string gatewayUrl = null)
        {
            string selectedPortal = "developer-portal";
            switch (portalType)
            {
                case EnumZatcaPortalType.Prod:
                    selectedPortal = "core";
                    break;
                case EnumZatcaPortalType.Simulation:
                    selectedPortal = "simulation";
                    break;
                default:
                    break;
            }
            ZatcaNotifyHelpers.InfoEventPublish($"ZatcaUploader.ctor started in {selectedPortal} mode.");
            // Trailing slashes are trimmed from the base so the address reads base/portal/{path}.
            // {path} is a URL segment that CreateRequest fills per call with the command's
            // EnumMember text. With ThrowOnAnyError off, HTTP and transport failures come back in
            // the response for SendDirectRequest to inspect.
            restClient = new RestClient($"{(gatewayUrl ?? "https://gw-fatoora.zatca.gov.sa/e-invoicing").TrimEnd('/')}/{selectedPortal}/{{path}}")
            {
                ThrowOnAnyError = false,
                ThrowOnDeserializationError = false,
                Encoding = Encoding.UTF8,
                Timeout = timeoutSeconds * 1000,
                UserAgent = serverName,
                CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore)
            };
            restClient.UseJson(); // => Used to serialize and deserialize as any object type

            ZatcaNotifyHelpers.DebugEventPublish("ZatcaUploader.ctor finished.");
        }

        /// <summary>
        /// requestBody must expose public properties named Method, EnumCommand, Segments, Params
        /// and Headers. Each is read by reflection, so a missing one fails here; null dictionaries
        /// are simply skipped.
        /// </summary>
        private IRestRequest CreateRequest(object requestBody)
        {
            var method = (Method)requestBody.GetType().GetProperty("Method").GetValue(requestBody);
            var uri = (EnumCommand)requestBody.GetType().GetProperty("EnumCommand").GetValue(requestBody);
            //Default set for all commands content-type => application/json;charset=UTF-8
            IRestRequest request = new RestRequest(method) { RequestFormat = DataFormat.Json }
                .AddUrlSegment("path", uri.GetEnumMemberValue());

            Dictionary<string, string> httpSegments = (Dictionary<string, string>)requestBody.GetType().GetProperty("Segments").GetValue(requestBody);
            Dictionary<string, string> httpQueryParams = (Dictionary<string, string>)requestBody.GetType().GetProperty("Params").GetValue(requestBody);
            Dictionary<string, string> httpHeaders = (Dictionary<string, string>)requestBody.GetType().GetProperty("Headers").GetValue(requestBody);

            ZatcaNotifyHelpers.DebugEventPublish($"{nameof(CreateRequest)} :: Command {uri} ({uri.GetEnumMemberValue()}).");
            ZatcaNotifyHelpers.DebugEventPublish($"{nameof(CreateRequest)} :: Request method: {method}");

            if (httpSegments != null)
                foreach (KeyValuePair<string, string> httpSegment in httpSegments)
                {
                    request.AddUrlSegment(httpSegment.Key, httpSegment.Value);
                    ZatcaNotifyHelpers.DebugEventPublish($"{nameof(CreateRequest)} :: AddParameter (UrlSegment) {httpSegment.Key}: {httpSegment.Value}");
                }

            if (httpHeaders != null)
                foreach (KeyValuePair<string, string> httpHeader in httpHeaders)
                {
                    request.AddHeader(httpHeader.Key, httpHeader.Value);
                    // The Authorization value is logged as *** so credentials do not reach debug
                    // listeners; other headers are logged as they are.
                    ZatcaNotifyHelpers.DebugEventPublish($"{nameof(CreateRequest)} :: AddParameter (Header) {httpHeader.Key}: {(string.Equals(httpHeader.Key, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : httpHeader.Value)}");
                }

            if (httpQueryParams != null)
                foreach (KeyValuePair<string, string> httpParam in httpQueryParams)
                {
                    // Query values are added without URL encoding, so callers must pass them
                    // already encoded where needed.
                    request.AddParameter(httpParam.Key, httpParam.Value, ParameterType.QueryStringWithoutEncode);
                    ZatcaNotifyHelpers.DebugEventPublish($"{nameof(CreateRequest)} :: AddParameter (QueryString) {httpParam.Key}: {httpParam.Value}");
                }

            // The whole request object is serialized, and no body is attached only when that
            // yields exactly {}.
            var body = JsonConvert.SerializeObject(requestBody, Formatting.Indented);
            if (!body.Equals("{}"))
            {
                request.AddParameter("application/json", body, ParameterType.RequestBody);
                ZatcaNotifyHelpers.DebugEventPublish($"{nameof(CreateRequest)} :: AddParameter (RequestBody)\n{body}");
            }

            ZatcaNotifyHelpers.DebugEventPublish($"{nameof(CreateRequest)} :: Operation completed.");

            return request;
        }

        public (TResponse Result, ErrorResponse Error) SendDirectRequest<TRequest, TResponse>(TRequest request, int? timeOut = null) where TRequest : class where TResponse : class
        {
            TResponse retModel = null;
            string jsonResult = string.Empty;
            var theErrors = new ErrorResponse();
            try
            {
                var command = (EnumCommand)request.GetType().GetProperty("EnumCommand").GetValue(request);
                IRestRequest req = CreateRequest(request);
                // This per-call value overrides the client-wide timeout and is taken as given, in
                // milliseconds, unlike the constructor's seconds.
                if (timeOut.HasValue) req.Timeout = timeOut.Value;

                ZatcaNotifyHelpers.DebugEventPublish($"{nameof(SendDirectRequest)} :: request send.");
                IRestResponse response = restClient.Execute(req);
                ZatcaNotifyHelpers.DebugEventPublish($"{nameof(SendDirectRequest)} :: response received.");
                ZatcaNotifyHelpers.DebugEventPublish($"{nameof(SendDirectRequest)}.Response :: ResponseStatus: {response.ResponseStatus} / StatusCode {response?.StatusCode}\n{response?.Content ?? "No-Content. Probably error."}");

                // A transport-level failure such as a timeout returns at once, with a null result
                // and only the ResponseStatus text in the errors.
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    theErrors.Errors.Add($"ResponseStatus : {response.ResponseStatus}");
                    return (null, theErrors);
                }

                jsonResult = response?.Content ?? "No-Content. Probably error.";
                // StatusCode is recorded only for answers other than 200 and 202. This lets a
                // caller detect an HTTP error even when the switch below adds no message, as
                // happens for unlisted codes.
                if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Accepted)
                    theErrors.StatusCode = response.StatusCode;

                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.Accepted:
                        // On success every command's answer is parsed as TResponse.
                        retModel = jsonResult.TryDeserialize<TResponse>();
                        // A body that does not parse leaves the result null and adds a generic
                        // message; the parse error itself goes to the error event.
                        if (retModel == null) theErrors.Errors.Add($"Unknown OK : See log file.");
                        break;
                    case HttpStatusCode.BadRequest:
                        // For a 400, the certificate commands parse a BadRequestResponseId and
                        // fall back to the raw body text; commands not listed add no message.
                        switch (command)
                        {
                            case EnumCommand.CsrCompliance:
                            case EnumCommand.ProductionCsId:
                                var result = jsonResult.TryDeserialize<BadRequestResponseId>();
                                if (result == null) theErrors.Errors.Add(jsonResult);
                                else theErrors.Errors.AddRange(result.Errors);
                                break;
                            // For invoices, a 400 body is parsed as TResponse, the same as a
                            // success.
                            case EnumCommand.Compliance:
                            case EnumCommand.Invoice:
                                retModel = jsonResult.TryDeserialize<TResponse>();
                                // A 400 on these commands can therefore return both a parsed
                                // result and a set StatusCode, so callers should inspect both.
                                if (retModel == null) theErrors.Errors.Add($"Unknown OK : See log file.");
                                break;
                            default:
                                break;
                        }
                        break;
                    case HttpStatusCode.Unauthorized:
                        var unauth = jsonResult.TryDeserialize<BadRequestResponseId>();
                        if (unauth == null) theErrors.Errors.Add("Unauthorized request");
                        else theErrors.Errors.AddRange(unauth.Errors);
                        break;
                    case HttpStatusCode.InternalServerError:
                        var internalError = jsonResult.TryDeserialize<InternalServerErrorId>();
                        // Either half of the message falls back to fixed text when the body does
                        // not parse; for example, no body gives "InternalServerError : See log
                        // file.".
                        theErrors.Errors.Add($"{internalError?.Code ?? "InternalServerError"} : {internalError?.Message ?? "See log file."}");
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including reflection failures in CreateRequest, becomes an error
                // entry instead of propagating.
                theErrors.Errors.Add($"Exception : {ex.Message}");
            }

            return (retModel, theErrors);
        }

        /// <summary>
        /// Only publishes a warning event.
        /// </summary>
        public void Dispose()
        {
            ZatcaNotifyHelpers.WarnEventPublish("ZatcaUploader.Disposed.");
        }

    }
}
