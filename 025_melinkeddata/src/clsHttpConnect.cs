/*
 * Fetches web resources over HTTP: GetUrlString returns a response body as text, GetHeaders sends
 * a HEAD request, and DownloadFile streams a response into a file. Each call builds its own
 * HttpClientHandler and HttpClient, applies PublicProxy when set, enables redirects and accepts a
 * server certificate only when TLS validation reports no errors. GetUrlString catches every
 * exception, stores its text in connection_error and returns an empty string, while the other two
 * methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.IO;

namespace melinked_data
{
    class clsHttpConnect
    {
        /// <summary>
        /// Written only by GetUrlString's catch block; a later successful call leaves the old
        /// message in place.
        /// </summary>
        internal string connection_error = "";
        public const string HTTPUSERAGENT = "MarcEdit 7.5";

        /// <summary>
        /// Optional proxy; when null, each handler keeps its default proxy setting.
        /// </summary>
        internal IWebProxy PublicProxy;

        void SetUp()
        {
            // These are static ServicePointManager settings, so they apply to the whole process,
            // not just this instance.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
        }

        internal async Task<string> GetUrlString(string sURL, string str_useragent="MarcEdit 7.5", Dictionary<string, string> customHeaders = null)
        {
            string s_html = "";

            try
            {
                this.SetUp();
                HttpClientHandler httphandler = new HttpClientHandler();
                if (this.PublicProxy != null)
                    httphandler.Proxy = this.PublicProxy;

                httphandler.AllowAutoRedirect = true;
                httphandler.CheckCertificateRevocationList = false;
                // Returns true only for SslPolicyErrors.None, so any certificate error fails the
                // request.
                httphandler.ServerCertificateCustomValidationCallback += (msg, cert, chain, errors) => {
                    return errors == System.Net.Security.SslPolicyErrors.None;
                };

                HttpClient httpclient = new HttpClient(httphandler);
                httpclient.DefaultRequestHeaders.UserAgent.TryParseAdd(str_useragent);

                if (customHeaders != null)
                {
                    foreach ( var header in customHeaders )
                    {
                        // Accept is parsed as a media type such as "application/json"; an
                        // unparseable value throws and ends in the catch below, while other
                        // headers skip validation.
                        if ( header.Key == "Accept")
                        {
                            httpclient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(header.Value));
                        } else {
                            httpclient.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }

                // GetStringAsync throws on a non-success status, so a 404 also yields "" and sets
                // connection_error.
                s_html = await httpclient.GetStringAsync(sURL).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this.connection_error = ex.ToString();
                return "";
            }
            return s_html;
        }

        internal async Task<HttpResponseMessage> GetHeaders(Uri sURL, string str_useragent = "MarcEdit 7.5")
        {
            HttpClientHandler httphandler = new HttpClientHandler();
            CookieContainer cookie_jar = new CookieContainer();
            if (this.PublicProxy != null)
                httphandler.Proxy = this.PublicProxy;

            httphandler.CookieContainer = cookie_jar;
            // Clears the process-wide default proxy for WebRequest, not just for this handler.
            WebRequest.DefaultWebProxy = null;
                
            if (this.PublicProxy != null)
                httphandler.Proxy = this.PublicProxy;

            httphandler.AllowAutoRedirect = true;
            httphandler.CheckCertificateRevocationList = false;
            httphandler.ServerCertificateCustomValidationCallback += (msg, cert, chain, errors) => {
                return errors == System.Net.Security.SslPolicyErrors.None;
            };

            HttpClient httpclient = new HttpClient(httphandler);
            // The HEAD request gives up after three seconds.
            httpclient.Timeout = new TimeSpan(0, 0, 3);
            httpclient.DefaultRequestHeaders.UserAgent.TryParseAdd(str_useragent);

            HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Head, sURL);
            HttpResponseMessage response = httpclient.SendAsync(msg).Result;
            // If the response is still 302 Found, the method calls itself on the Location header
            // and returns that response instead.
            if (response.StatusCode == System.Net.HttpStatusCode.Found)
            {
                response = this.GetHeaders(response.Headers.Location, str_useragent).Result;
            }
            return response;
        }

        internal async Task<string> DownloadFile(string sURL, string str_useragent= "MarcEdit 7.5", string sDest = "", Dictionary<string, string> customHeaders = null)
        {
            this.SetUp();
            HttpClientHandler httphandler = new HttpClientHandler();
            if (this.PublicProxy != null)
                httphandler.Proxy = this.PublicProxy;

            httphandler.AllowAutoRedirect = true;
            httphandler.CheckCertificateRevocationList = false;
            httphandler.ServerCertificateCustomValidationCallback += (msg, cert, chain, errors) => {
                return errors == System.Net.Security.SslPolicyErrors.None;
            };

            // An empty or whitespace destination becomes a new temp file, which GetTempFileName
            // creates empty before the download starts.
            if (sDest.Trim().Length == 0)
                sDest = Path.GetTempFileName();
   
            HttpClient httpclient = new HttpClient(httphandler);
            httpclient.DefaultRequestHeaders.UserAgent.TryParseAdd(str_useragent);

            if ( customHeaders != null)
            {
                foreach(var header in customHeaders)
                {
                    // Unlike GetUrlString, Add validates each header and treats Accept like any
                    // other, so an invalid header throws to the caller.
                    httpclient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }

            // A non-success status throws here, before the destination is opened, so an existing
            // file at sDest is not touched.
            var content = await httpclient.GetStreamAsync(sURL).ConfigureAwait(false);
            // FileMode.Create overwrites any existing file at sDest.
            var writer = new FileStream(sDest, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            await content.CopyToAsync(writer);
            writer.Close();

            return sDest;            
        }
    }
}
