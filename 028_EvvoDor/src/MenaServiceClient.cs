/*
 * Posts a batch of orders as JSON to the service's bulk orders endpoint and reports progress and
 * failures only through EvvoDorHelper's events. The constructor fixes the base URL and one
 * HttpClient. SendMessage serializes the request, adds per-call headers, waits synchronously for
 * the reply and logs its body. Exceptions raised while sending or reading the reply are caught and
 * published as ErrorEvent messages, not rethrown.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EvvoDor
{
    public class MenaServiceClient
    {
        private string url;
        private readonly HttpClient _httpClient;
        private string ApiKey = null;
        private readonly string _login;
        private readonly string _password;
        private readonly string _host;

        public MenaServiceClient(string login, string password, string host)
        {
            EvvoDorHelper.DebugEventPublish($"Connect to {url}");
            EvvoDorHelper.DebugEventPublish($"login: {login} / password : *** / host : {host}");
            _login = login;
            _password = password;
            _host = host;
            // A host of "h" gives requests to "h/api/v1/bulk/orders".
            url = host + "/api/v1";
            // One HttpClient per instance is reused by every SendMessage call, and its default
            // headers apply to each request.
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "zatcaPlugin");
            // A reply slower than this cancels the send, which surfaces as the
            // TaskCanceledException handled in SendMessage.
            _httpClient.Timeout = TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// The terminal identifiers travel only as request headers, not in the JSON body.
        /// </summary>
        public void SendMessage(MenaServiceRequest request, string terminalGroupId, string terminalId)
        {
            EvvoDorHelper.InfoEventPublish("SendMessage started.");

            HttpContent content = null;
            HttpMethod method = HttpMethod.Post;

            var json = JsonConvert.SerializeObject(request);
            content = new StringContent(json, Encoding.UTF8, "application/json");
            var httpRequestMessage = new HttpRequestMessage
            {
                Content = content,
                Method = method,
                RequestUri = new Uri($"{url}/bulk/orders")
            };

            // A fresh GUID each call, so two sends of the same orders carry different Request-Id
            // values.
            httpRequestMessage.Headers.Add("Request-Id", Guid.NewGuid().ToString());
            httpRequestMessage.Headers.Add("Terminals-Group-Id", terminalGroupId);
            httpRequestMessage.Headers.Add("Terminal-Id", terminalId);

            try
            {
                EvvoDorHelper.DebugEventPublish($"=> {json}");
                // Blocks the calling thread until the reply arrives or the timeout fires.
                var response = _httpClient.SendAsync(httpRequestMessage).GetAwaiter().GetResult();
                // Only 200 and 202 count as success; any other status throws an ArgumentException
                // named after it, which matches none of the specific catches and is logged by the
                // last one, e.g. 404 gives "SendMessage (Exception) :: NotFound".
                if (response.StatusCode != HttpStatusCode.OK &&
                    response.StatusCode != HttpStatusCode.Accepted)
                {
                    throw new ArgumentException(response.StatusCode.ToString());
                }

                // Disposes the response content once its text has been read and logged.
                using (var bufferContent = response.Content)
                {
                    var responseJson = bufferContent.ReadAsStringAsync().GetAwaiter().GetResult();
                    EvvoDorHelper.DebugEventPublish($"<= {responseJson}");
                }
                EvvoDorHelper.InfoEventPublish("SendMessage finished.");
            }
            catch (ArgumentNullException argNullEx)
            {
                EvvoDorHelper.ErrorEventPublish($"SendMessage (ArgumentNullException) :: {argNullEx.Message}");
            }
            catch (InvalidOperationException invOpEx)
            {
                EvvoDorHelper.ErrorEventPublish($"SendMessage (InvalidOperationException) :: {invOpEx.Message}");
            }
            catch (HttpRequestException httpReqEx)
            {
                // Tagged with the HTTP method, "(POST)", instead of the method name.
                EvvoDorHelper.ErrorEventPublish($"({method}) (HttpRequestException) :: {httpReqEx.Message}");
            }
            catch (TaskCanceledException canceledEx)
            {
                EvvoDorHelper.ErrorEventPublish($"SendMessage (TaskCanceledException) :: {canceledEx.Message}");
            }
            catch (Exception ex)
            {
                EvvoDorHelper.ErrorEventPublish($"SendMessage (Exception) :: {ex.Message}");
            }
        }
    }
}
