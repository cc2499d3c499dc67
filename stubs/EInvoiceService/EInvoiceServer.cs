// Stand-in for the e-invoice service (setting EInvoiceUrl; not reachable here): an HttpListener on 127.0.0.1 that
// serves {base}/api/v1/bulk/orders, /qr_code (POST, GET ?order_id=), /terminals/{id} and /terminals/{id}/status.
// It checks the terminal headers and the required fields, keeps what it receives and answers as the service does.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace EInvoiceService
{
    public class EInvoiceServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string BaseUrl { get; }
        /// <summary>Orders received through bulk/orders, by external id.</summary>
        public Dictionary<string, JObject> Orders { get; } = new Dictionary<string, JObject>();
        /// <summary>QR codes received, by order id.</summary>
        public Dictionary<string, string> QrCodes { get; } = new Dictionary<string, string>();
        /// <summary>Terminal status bodies and status flags, in the order received.</summary>
        public List<string> TerminalStatus { get; } = new List<string>();
        public List<string> Requests { get; } = new List<string>();

        public EInvoiceServer(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                var request = context.Request;
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                int status;
                string answer;
                lock (this)
                {
                    try { (status, answer) = Handle(request, body); }
                    catch (Exception ex) { (status, answer) = (400, Errors("bad_request", ex.Message)); }
                    Requests.Add($"{request.HttpMethod} {request.Url.PathAndQuery} {status}");
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, string) Handle(HttpListenerRequest request, string body)
        {
            string path = request.Url.AbsolutePath.Substring(new Uri(BaseUrl).AbsolutePath.TrimEnd('/').Length);
            string terminal = request.Headers["Terminal-Id"];
            if (string.IsNullOrEmpty(terminal) || string.IsNullOrEmpty(request.Headers["Terminals-Group-Id"]) || !Guid.TryParse(request.Headers["Request-Id"], out _))
                return (401, Errors("unauthorized", "Request-Id, Terminals-Group-Id and Terminal-Id are required"));
            if (request.HttpMethod == "POST" && path == "/api/v1/bulk/orders")
            {
                var orders = (JArray)JObject.Parse(body)["orders"];
                var missing = orders.Cast<JObject>().SelectMany(o => new[] { "external_id", "number", "zatca_uuid", "gross_sales" }.Where(f => o[f] == null || o[f].Type == JTokenType.Null)).ToList();
                if (missing.Any()) return (422, Errors("validation", "missing " + string.Join(", ", missing)));
                foreach (JObject order in orders) Orders[(string)order["external_id"]] = order;
                return (200, JsonConvert.SerializeObject(new { accepted = orders.Count }));
            }
            if (request.HttpMethod == "POST" && path == "/api/v1/qr_code")
            {
                var qr = JObject.Parse(body);
                if (string.IsNullOrEmpty((string)qr["qr_code"]) || string.IsNullOrEmpty((string)qr["talrodex_order_id"])) return (422, Errors("validation", "talrodex_order_id and qr_code are required"));
                QrCodes[(string)qr["talrodex_order_id"]] = (string)qr["qr_code"];
                return (200, "{}");
            }
            if (request.HttpMethod == "GET" && path == "/api/v1/qr_code")
                return QrCodes.TryGetValue(request.QueryString["order_id"] ?? "", out var code) ? (200, code) : (404, Errors("not_found", "no QR code for this order"));
            if (request.HttpMethod == "PUT" && path == $"/api/v1/terminals/{terminal}")
            {
                TerminalStatus.Add(body);
                return (200, "{}");
            }
            if (request.HttpMethod == "PUT" && path == $"/api/v1/terminals/{terminal}/status")
            {
                TerminalStatus.Add("status=" + request.QueryString["value"]);
                return (200, "{}");
            }
            return (404, Errors("not_found", path));
        }

        private static string Errors(string name, string description) => JsonConvert.SerializeObject(new { errors = new[] { new { name, description } } });

        public void Dispose() => listener.Close();
    }
}
