using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TrustNewUpdater;
using TrustNewUpdater.Helpers;
using TrustNewUpdater.Model;
using TrustNewUpdater.ViewModel;
using Xunit;

namespace TrustNewUpdater.Tests
{
    // The parts of the updater that run without WPF.
    public class OnboardingTests
    {
        [Fact]
        public void StoreValuesEncryptAndDecrypt()
        {
            string secret = EncriptionService.EncryptString("key", "CCSID-value");
            Assert.NotEqual("CCSID-value", secret);
            Assert.Equal("CCSID-value", EncriptionService.DecryptString("key", secret));
            Assert.ThrowsAny<Exception>(() => EncriptionService.DecryptString("other", secret));
        }

        [Fact]
        public void TheVersionDtoPostsCustomerIdAndVersion()
        {
            Assert.Equal("{\"CustomerId\":\"17\",\"Version\":\"1.2.3\"}", JsonConvert.SerializeObject(new k<string, string>("17", "1.2.3")));
        }

        [Fact]
        public async Task OnboardingStopsOnAnIncompleteOrBadForm()
        {
            var vm = new OrgInfoVM { OrgName = "Org" };
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => Commands.Onboarding.Run(vm));
            Assert.Equal("IncompleteInfo", ex.Message);
            vm = new OrgInfoVM { OrgName = "Org", OrgBranchName = "B", VatNumber = "123", Address = "A", BusinessCategory = "C", Email = "e@x",
                CRN = "1", CityName = "R", District = "D", BuildingNumber = "1", PostalCode = "1", StreetName = "S", OTP = "123456", StandardTaxInvoice = true };
            ex = await Assert.ThrowsAsync<InvalidOperationException>(() => Commands.Onboarding.Run(vm));
            Assert.Equal("InvalidVatNumber", ex.Message);
        }

        [Fact]
        public async Task CloudClientTalksToTheTrustServer()
        {
            string url = "http://127.0.0.1:" + new Random().Next(20000, 40000);
            var posted = new List<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            var server = Task.Run(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    var context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    posted.Add(context.Request.Url.PathAndQuery + " " + context.Request.Headers["Authorization"] + " " + body);
                    string answer = context.Request.Url.AbsolutePath == "/connect/token" ? "{\"access_token\":\"tok\"}" : "{}";
                    byte[] data = Encoding.UTF8.GetBytes(answer);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
            });
            try
            {
                await OnboardingLogic.GenerateTrustTokenAsync(url);
                await OnboardingLogic.RegisterInvoiceInfoForCloudClients(new OrgInfo { CRN = "55", OrgName = "Org" }, "pk", "csr", "c", "s", "r");
                await OnboardingLogic.RegisterPCSIDForCloudClients("cert", "sec", "t");
                await server;
            }
            finally
            {
                listener.Stop();
            }
            Assert.StartsWith("/connect/token", posted[0]);
            Assert.StartsWith("/api/Setting/register-invoice-info Bearer tok", posted[1]);
            Assert.Contains("\"CRN\":\"55\"", posted[1]);
            Assert.Contains("\"binarySecurityToken\":\"cert\"", posted[2]);
        }
    }
}
