/*
 * Reports cheques and terminal state to an e-invoice HTTP service and reads QR codes back.
 * AddOrUpdateInvoice does not send anything: it builds a one-order MenaServiceRequest and hands
 * its JSON to IZatcaStorage, and SendInvoice posts such a request later. Every outgoing call goes
 * through Send, which serializes the body to JSON, adds per-request and terminal headers, and
 * blocks on the shared HttpClient in SendMessage. Send throws on any non-success status and can
 * show the server's error descriptions to the cashier; TrySend turns every exception into a null
 * result and never shows a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.DAL.Entities;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager;
using Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor.DTO;
using Resto.Front.Api.ZatcaCashRegSA.Services.ZatcaInvoiceFactory;
using ZatcaParser.Dtos;
using ZatcaParser;
using ZatcaParser.Extensions;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EvvoDor
{
    public class EvvoDorClient : IEvvoDorClient
    {
        private const string MT_URLEncoded = "application/x-www-form-urlencoded";

        private const string MT_JSON = "application/json";

        /// <summary>
        /// How long the cashier error banner from ShowErrorMessage stays on screen.
        /// </summary>
        private static readonly TimeSpan _errorMessageTimeout = TimeSpan.FromSeconds(30.0);

        private const string DefaultAPIPath = "/api/v1";

        private const string InvoiceRequestPath = "/bulk/orders";

        private const string QRRequestPath = "/qr_code";

        /// <summary>
        /// Built once in the constructor as "/terminals/" plus the terminal id and shared by the
        /// status and plugin-status calls.
        /// </summary>
        private readonly string TerminalStatusPath;

        /// <summary>
        /// EInvoiceUrl with "/api/v1" appended, so a setting of "X" gives "X/api/v1"; each request
        /// path is added after it.
        /// </summary>
        private readonly string _baseURL;

        private readonly IZatcaStorage _zatcaStorage;

        private readonly HttpClient _httpClient;

        private readonly string _terminalGroupId;

        private readonly string _terminalId;

        private readonly string _egsSerialNumber;

        private readonly IKeyContainerManager _keyContainerManager;

        /// <summary>
        /// Settings are read once here, so later changes in SettingsService do not reach this
        /// instance. The constructor changes the passed HttpClient itself: HttpClient rejects a
        /// Timeout change after it has sent its first request, so the client must be unused when it
        /// arrives. Each new instance built on the same client adds another User-Agent value.
        /// </summary>
        public EvvoDorClient(SettingsService settingsService, IZatcaStorage zatcaStorage, IKeyContainerManager keyContainerManager, HttpClient httpClient)
        {
            _terminalGroupId = settingsService.TerminalGroupId;
            _terminalId = settingsService.TerminalId;
            _egsSerialNumber = settingsService.EgsSerialNumber;
            TerminalStatusPath = "/terminals/" + _terminalId;
            _baseURL = settingsService.EInvoiceUrl + "/api/v1";
            _zatcaStorage = zatcaStorage;
            _keyContainerManager = keyContainerManager;
            _httpClient = httpClient;
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "zatcaPlugin");
            _httpClient.Timeout = TimeSpan.FromSeconds(30.0);
        }

        /// <summary>
        /// Records the outcome locally instead of sending it, keyed by the order, with the Zatca
        /// validation status and the serialized request.
        /// </summary>
        public void AddOrUpdateInvoice(Resto.Front.Api.Data.Device.Tasks.ChequeTask chequeTask, bool isSuccess, ZatcaInvoiceRequest request, ZatcaInvoiceResponse response, string fixedXml, ShiftData shiftData, Order order, InvoiceData zatcaInvoiceData, string lastPIH)
        {
            // A failed attempt on an order that already has an invoice is dropped, so it cannot
            // overwrite the stored record.
            if (order.Invoice != null && !isSuccess)
            {
                return;
            }
            MenaServiceRequest content = new MenaServiceRequest
            {
                Orders = new List<MenaServiceRequestOrder>
                {
                    GenerateRequest(chequeTask, isSuccess, request, response, fixedXml, shiftData, order, zatcaInvoiceData, lastPIH)
                }
            };
            // The status is null when there is no response or it carries no validation results.
            _zatcaStorage.AddOrUpdateEInvoice(order, response?.ValidationResults?.Status, content.ToJson());
        }

        /// <summary>
        /// Uses Send rather than TrySend, so a rejected upload throws to the caller and the cashier
        /// sees the server's error descriptions.
        /// </summary>
        public void SendInvoice(MenaServiceRequest request)
        {
            Send(HttpMethod.Post, new Uri(_baseURL + "/bulk/orders"), request, "application/json");
        }

        public void SendOrderStatus(OrderStatusData orderStatusData)
        {
            // Failures are swallowed by TrySend; the caller gets no signal that the status was
            // lost.
            TrySend(HttpMethod.Put, new Uri(_baseURL + TerminalStatusPath), orderStatusData, "application/x-www-form-urlencoded");
        }

        public void SendPluginStatus(bool status)
        {
            // The bool is formatted by C#, so true gives ".../terminals/{id}/status?value=True".
            // No body is sent, so the media type has no effect.
            TrySend(HttpMethod.Put, new Uri($"{_baseURL}{TerminalStatusPath}/status?value={status}"), null, "application/x-www-form-urlencoded");
        }

        /// <summary>
        /// orderId is sent in the default hyphenated Guid text form.
        /// </summary>
        public void SendQrCode(Guid orderId, string qrCode)
        {
            QRData content = new QRData
            {
                TalrodexOrderId = orderId.ToString(),
                QrCode = qrCode
            };
            Send(HttpMethod.Post, new Uri(_baseURL + "/qr_code"), content, "application/json");
        }

        /// <summary>
        /// Returns the raw response body, or null both on any failure and when the body could not
        /// be read; no message is shown to the cashier.
        /// </summary>
        public string GetQrCode(Guid orderId)
        {
            PluginLog.StartMethod(PluginContext.Log, "GetQrCode");
            string result = TrySend(HttpMethod.Get, new Uri($"{_baseURL}/qr_code?order_id={orderId}"), null, "application/json");
            PluginLog.FinishMethod(PluginContext.Log, "GetQrCode");
            return result;
        }

        /// <summary>
        /// With null content the request has no body and no Content-Type. The returned string is
        /// the raw response body and may be null if reading it failed.
        /// </summary>
        private string Send(HttpMethod httpMethod, Uri uri, object content = null, string mediaType = "application/json", bool notifyCashierOnError = true)
        {
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage
            {
                Method = httpMethod,
                RequestUri = uri
            };
            if (content != null)
            {
                string text = JsonConvert.SerializeObject(content);
                StringContent value = new StringContent(text, Encoding.UTF8, mediaType);
                httpRequestMessage.Content = value;
                PluginLog.DebugInfo(PluginContext.Log, "Content: " + text);
            }
            // A new id on every call, so two attempts for the same data never share a Request-Id.
            httpRequestMessage.Headers.Add("Request-Id", Guid.NewGuid().ToString());
            httpRequestMessage.Headers.Add("Terminals-Group-Id", _terminalGroupId);
            httpRequestMessage.Headers.Add("Terminal-Id", _terminalId);
            return SendMessage(httpRequestMessage, notifyCashierOnError);
        }

        /// <summary>
        /// Catches everything Send throws, including the ArgumentException for a bad status, and
        /// always disables the cashier message.
        /// </summary>
        private string TrySend(HttpMethod httpMethod, Uri uri, object content = null, string mediaType = "application/json")
        {
            try
            {
                return Send(httpMethod, uri, content, mediaType, notifyCashierOnError: false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the async send synchronously on the calling thread, which waits up to the 30-second
        /// client timeout. On a non-success status the body is read first, so it is both logged and
        /// available for the error banner before the throw. Every catch only logs and rethrows with
        /// its original stack. A timeout surfaces as TaskCanceledException. The ArgumentException
        /// raised here for a bad status is not an ArgumentNullException, so it reaches the last,
        /// general catch.
        /// </summary>
        private string SendMessage(HttpRequestMessage request, bool notifyCashierOnError)
        {
            PluginLog.StartMethod(PluginContext.Log, "SendMessage");
            try
            {
                using HttpResponseMessage httpResponseMessage = _httpClient.SendAsync(request).GetAwaiter().GetResult();
                string text = TryReadContent(httpResponseMessage);
                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    if (notifyCashierOnError)
                    {
                        // ShowErrorMessage does nothing when the body does not yield a non-empty
                        // error list.
                        ShowErrorMessage(text.TryDeserialize<EInvoiceErrors>());
                    }
                    // Carries the status name, for example "BadRequest" for 400.
                    throw new ArgumentException(httpResponseMessage.StatusCode.ToString());
                }
                PluginLog.FinishMethod(PluginContext.Log, "SendMessage");
                return text;
            }
            catch (ArgumentNullException ex)
            {
                PluginLog.DebugError(PluginContext.Log, "ArgumentNullException", ex);
                throw;
            }
            catch (InvalidOperationException ex2)
            {
                PluginLog.DebugError(PluginContext.Log, "InvalidOperationException", ex2);
                throw;
            }
            catch (HttpRequestException ex3)
            {
                PluginLog.DebugError(PluginContext.Log, $"HttpRequestException :: {request.Method}", ex3);
                throw;
            }
            catch (TaskCanceledException ex4)
            {
                PluginLog.DebugError(PluginContext.Log, "TaskCanceledException", ex4);
                throw;
            }
            catch (Exception ex5)
            {
                PluginLog.DebugError(PluginContext.Log, "Exception", ex5);
                throw;
            }
        }

        /// <summary>
        /// Builds a log prefix such as "404 &lt;request uri&gt;". A failed read is logged and gives
        /// null rather than an exception, so SendMessage still decides success only from the status
        /// code.
        /// </summary>
        private static string TryReadContent(HttpResponseMessage response)
        {
            string text = $"{(int)response.StatusCode} {response.RequestMessage?.RequestUri}";
            try
            {
                string result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                PluginLog.DebugInfo(PluginContext.Log, "<= " + text + ": " + result);
                return result;
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(PluginContext.Log, text, ex);
                return null;
            }
        }

        /// <summary>
        /// Joins all descriptions with "; ", so errors "A" and "B" give "A; B", which is placed
        /// into Language.EInvoiceSendFailed and shown under the title "Zatca CR". Null or empty
        /// input shows nothing.
        /// </summary>
        private static void ShowErrorMessage(EInvoiceErrors eInvoiceErrors)
        {
            if (eInvoiceErrors == null || eInvoiceErrors.Errors == null || eInvoiceErrors.Errors.Count == 0)
            {
                return;
            }
            string text = string.Join("; ", eInvoiceErrors.Errors.Select((EInvoiceError error) => error.Description));
            string text2 = string.Format(Language.EInvoiceSendFailed, text);
            PluginContext.Operations.AddErrorMessage(text2, "Zatca CR", _errorMessageTimeout);
        }

        /// <summary>
        /// Maps one cheque to a wire order. Net and VAT totals are summed over the invoice lines
        /// and then rounded with Round2, and both are zero when there is no invoice data.
        /// FiscalData and RenderedReceipt are filled only on success, OpenTime is converted to UTC,
        /// and ZatcaTime is the order's CompletedAt value as it stands.
        /// </summary>
        private MenaServiceRequestOrder GenerateRequest(Resto.Front.Api.Data.Device.Tasks.ChequeTask chequeTask, bool isSuccess, ZatcaInvoiceRequest request, ZatcaInvoiceResponse response, string fixedXml, ShiftData shiftData, Order order, InvoiceData zatcaInvoiceData, string lastPIH)
        {
            return new MenaServiceRequestOrder
            {
                ExternalId = chequeTask.OrderId.ToString(),
                Status = (isSuccess ? "success" : "failed"),
                GrossSales = chequeTask.ResultSum.Round2(),
                NetSales = (zatcaInvoiceData?.InvoiceLine.Sum((ZatcaInvoiceLine i) => i.NettoResultSum).Round2() ?? System.Decimal.Zero),
                VatAmount = (zatcaInvoiceData?.InvoiceLine.Sum((ZatcaInvoiceLine i) => i.TaxResultSum).Round2() ?? System.Decimal.Zero),
                ZatcaResponse = response?.ToJson(),
                InvoiceHash = request?.InvoiceHash,
                Pih = lastPIH,
                EgsSerialNumber = _egsSerialNumber,
                CsidId = _keyContainerManager.Certificates?.ZatcaCsId,
                ShiftNumber = shiftData?.ShiftNumber.ToString(),
                ZatcaUuid = request?.Uuid,
                Number = chequeTask.OrderNumber,
                CreatedAt = chequeTask.OpenTime.ToUniversalTime(),
                ZatcaTime = order.CompletedAt,
                Type = ((chequeTask.IsRefund || chequeTask.IsCancellation) ? "refund" : "sale"),
                FiscalData = (isSuccess ? fixedXml : null),
                RenderedReceipt = (isSuccess ? "fixXml" : null),
                AccountingDay = shiftData?.Date,
                Email = chequeTask.OfdEmail
            };
        }
    }
}
