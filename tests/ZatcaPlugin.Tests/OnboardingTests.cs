using System.Linq;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Xunit;

namespace ZatcaPlugin.Tests
{
    [Collection("plugin")]
    public class OnboardingTests
    {
        private readonly PluginFixture f;
        public OnboardingTests(PluginFixture fixture) { f = fixture; }

        [Fact]
        public void MenuCreatesKeyCsrAndBothCertificates()
        {
            f.Onboard();

            Assert.Equal(new[] { "POST developer-portal/compliance 200", "POST developer-portal/compliance/invoices 200", "POST developer-portal/compliance/invoices 200",
                "POST developer-portal/compliance/invoices 200", "POST developer-portal/production/csids 200" }, f.OnboardingCalls);
            Assert.Contains($"OK Zatca CR: {Language.CSIDsCreateSuccess}", f.OnboardingPopups);
            var certificates = f.Get<IKeyContainerManager>().Certificates;
            Assert.NotEqual(certificates.ZatcaCsId, certificates.ZatcaProdId);
            Assert.False(string.IsNullOrEmpty(certificates.ZatcaPrivateKey));
        }

        [Fact]
        public void MenuOffersTheStepsThatAreLeftToAnAdministratorOnly()
        {
            f.Onboard();
            f.Host.ViewManager.ChooserItems.Clear();
            f.Host.ClickPluginsMenu("Zatca CR");
            Assert.Equal(new[] { Language.ShowExpirationDate, Language.RenewProductionCertificate, Language.ResetOrderRetry }, f.Host.ViewManager.ChooserItems);

            var admin = f.Host.CurrentUser;
            f.Host.CurrentUser = new Resto.Front.Api.StandIn.User("Cashier");
            f.Host.ClickPluginsMenu("Zatca CR");
            f.Host.CurrentUser = admin;
            Assert.Empty(f.Host.ViewManager.ChooserItems);
        }

        [Fact]
        public void ExpiryShowsBothCertificatesDates()
        {
            f.Onboard();
            var popup = f.Menu(Language.ShowExpirationDate).Single();
            Assert.Contains("Compliance CSID expires on", popup);
            Assert.Contains("Production CSID expires on", popup);
        }

        [Fact]
        public void RenewReplacesTheProductionCertificateOnlyWithTheRightOtp()
        {
            f.Onboard();
            var keys = f.Get<IKeyContainerManager>();
            string before = keys.Certificates.ZatcaProdId;

            Assert.Equal(new[] { "ERROR Invalid-OTP" }, f.Menu(Language.RenewProductionCertificate, "000000"));
            Assert.Equal(before, keys.Certificates.ZatcaProdId);

            Assert.Equal(new[] { $"OK Zatca CR: {Language.ProdCSIDRenewed}" }, f.Menu(Language.RenewProductionCertificate, f.Gateway.Otp));
            Assert.NotEqual(before, keys.Certificates.ZatcaProdId);
            Assert.Equal("PATCH", f.Gateway.Requests.Last().Method);
        }
    }
}
