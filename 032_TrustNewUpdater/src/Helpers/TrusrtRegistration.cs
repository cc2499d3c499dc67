using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;

namespace TrustNewUpdater.Helpers
{
    /// <summary>Registers a serial key with the serials server; true when the server accepts it.</summary>
    public static class TrusrtRegistration
    {
        public static async Task<bool> Register(string serial)
        {
            using (var client = new HttpClient())
            {
                var response = await client.PostAsJsonAsync(ConfigurationManager.AppSettings["serialsServerUrl"] + "api/customer/register", new { serial = serial });
                return response.IsSuccessStatusCode && await response.Content.ReadAsAsync<bool>();
            }
        }
    }
}
