/*
 * Sends one HTTP GET and hands back the raw response. It sets process-wide ServicePointManager
 * options, then builds a fresh handler and client for each call with an optional proxy, timeout,
 * user agent and extra headers. Whatever status the server returns comes back unchecked.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace sru {
    class clsHTTPConnection {
        public const string HTTPUSERAGENT = "MarcEdit 7.2";
        /// <summary>
        /// Applied to the handler only when non-null; left null, the handler keeps its own default
        /// proxy behaviour.
        /// </summary>
        internal IWebProxy PublicProxy;

        /// <summary>
        /// Changes process-wide ServicePointManager settings on every call; any exception while
        /// setting them is swallowed so the request still goes ahead.
        /// </summary>
        private void SetUp() {
            try {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.CheckCertificateRevocationList = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
            } catch {

            }
        }

        internal async Task<HttpResponseMessage> GetUrlString(string sURL, string str_useragent = HTTPUSERAGENT, Dictionary<string, string> customHeaders = null) {
            SetUp();

            var handler = new HttpClientHandler();
            if (PublicProxy != null) {
                handler.Proxy = PublicProxy;
            }
            handler.AllowAutoRedirect = true;
            handler.CheckCertificateRevocationList = false;

            var client = new HttpClient(handler);
            // TryParseAdd skips a user agent string it cannot parse instead of throwing, so the
            // request then goes out without that value.
            client.DefaultRequestHeaders.UserAgent.TryParseAdd(str_useragent);

            // Only positive values replace HttpClient's default timeout, so the initial -1 or a
            // zero keeps the default.
            if (Timeout_In_Seconds > 0) {
                client.Timeout = new System.TimeSpan(0, 0, Timeout_In_Seconds);
            }

            if (customHeaders != null) {
                foreach (var kvp in customHeaders) {
                    client.DefaultRequestHeaders.Add(kvp.Key, kvp.Value);
                }
            }

            // Non-success statuses come back as an ordinary response; callers read StatusCode and
            // Content themselves.
            return await client.GetAsync(sURL).ConfigureAwait(false);
        }

        /// <summary>
        /// Seconds for the client timeout; -1 means the HttpClient default is kept.
        /// </summary>
        internal int Timeout_In_Seconds = -1;
    }
}
