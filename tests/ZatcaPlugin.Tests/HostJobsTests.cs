using System;
using System.IO;
using System.Linq;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.StandIn;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.Properties;
using Resto.Front.Api.ZatcaCashRegSA.Services;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using Xunit;

namespace ZatcaPlugin.Tests
{
    /// <summary>The plug-in's jobs around the receipts: storage upkeep, size guard, shifts, session close, health.</summary>
    [Collection("plugin")]
    public class HostJobsTests
    {
        private readonly PluginFixture f;
        public HostJobsTests(PluginFixture fixture) { f = fixture; }

        private string DatabaseFile => Directory.GetFiles(f.Host.DataDirectory, "*.sdf", SearchOption.AllDirectories).Single();

        [Fact]
        public void SizeGuardBlocksChequesAndShiftsUntilMaintenanceShrinksTheDatabase()
        {
            Settings.Default.EnablePhase2 = false;
            Settings.Default.Save();
            long size = new FileInfo(DatabaseFile).Length;
            using (var file = File.OpenWrite(DatabaseFile)) file.SetLength(3950L * 1024 * 1024); // 96.5 % of 4091 MB, sparse

            var order = f.Host.AddOrder(777);
            var blocked = Assert.Throws<DeviceException>(() => f.Host.DoCheque(ReceiptTests.Sale(order), new CashRegister(1)));
            Assert.Contains("3950.0", blocked.Message);
            Assert.Throws<DeviceException>(() => f.Host.OpenSession(new CashRegister(1)));

            PluginFixture.Tick(f.Hosted<StorageMaintainer>(), "BackgroundRoutine");

            Assert.True(new FileInfo(DatabaseFile).Length <= Math.Max(size, 1024 * 1024));
            Assert.Single(f.Host.DoCheque(ReceiptTests.Sale(order), new CashRegister(1)));
        }

        [Fact]
        public void ShiftDataLivesFromSessionOpenToZReport()
        {
            var register = new CashRegister(3);
            string shiftFile = Path.Combine(f.Host.DataDirectory, $"{register.Id}_shift.json");

            f.Host.OpenSession(register);
            Assert.True(File.Exists(shiftFile));
            f.Host.ZReport(register);
            Assert.False(File.Exists(shiftFile));
        }

        [Fact]
        public void ClosingTheCafeSessionEmptiesTheStorageFolder()
        {
            Directory.CreateDirectory(SettingsService.StoragePath);
            string file = Path.Combine(SettingsService.StoragePath, "invoice.xml");
            File.WriteAllText(file, "<Invoice/>");

            f.Host.CloseCafeSession();

            Assert.False(File.Exists(file));
        }

        [Fact]
        public void HealthReportSendsThePluginStatus()
        {
            f.Onboard();
            PluginFixture.Tick(f.Get<IStateInfoReporter>(), "ReportPluginStatus"); // ends the error window of the earlier tests
            f.Service.TerminalStatus.Clear();
            PluginFixture.Tick(f.Get<IStateInfoReporter>(), "ReportPluginStatus");
            Assert.Equal("status=True", f.Service.TerminalStatus.Single());

            f.Get<IStateInfoReporter>().AddNetworkError();
            PluginFixture.Tick(f.Get<IStateInfoReporter>(), "ReportPluginStatus");
            Assert.Equal("status=False", f.Service.TerminalStatus.Last());
        }
    }
}
