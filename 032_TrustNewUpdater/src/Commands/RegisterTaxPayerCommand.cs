using System;
using System.Configuration;
using System.Windows;
using System.Windows.Input;
using AutoMapper;
using TrustNewUpdater.Model;
using TrustNewUpdater.ViewModel;

namespace TrustNewUpdater.Commands
{
    /// <summary>
    /// The onboarding run behind the Register button: checks the form, then token, compliance CSID,
    /// the compliance invoices, the production CSID and the invoice settings, through OnboardingLogic.
    /// </summary>
    public class RegisterTaxPayerCommand : ICommand
    {
        private readonly OrgInfoVM m_ViewModel;

        public RegisterTaxPayerCommand(OrgInfoVM viewModel)
        {
            m_ViewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter)
        {
            try
            {
                await Onboarding.Run(m_ViewModel);
                MessageBox.Show("تم التسجيل بنجاح");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }

    public static class Onboarding
    {
        public static async System.Threading.Tasks.Task Run(OrgInfoVM vm)
        {
            var error = vm.CanRegister();
            if (error != ErrorCode.NoError)
                throw new InvalidOperationException(error.ToString());
            var orgInfo = new Mapper(new MapperConfiguration(c => c.AddProfile<AutoMapperProfile>())).Map<OrgInfo>(vm);
            await OnboardingLogic.GenerateTrustTokenAsync(vm.IscloudCustomer ? vm.ClientURLTB : ConfigurationManager.AppSettings["trustLocalServerUrl"]);
            await OnboardingLogic.GetComplianceCSID(vm.OTP, orgInfo);
            bool simplifiedOnly = vm.Title == "0100";
            await OnboardingLogic.PostComplianceInvoices(1, simplifiedOnly ? "..\\..\\InvoicesSamples\\Simplified\\" : "..\\..\\InvoicesSamples\\Standard\\",
                vm.VatNumber, vm.OrgName, vm.SimulationMode, vm.Title, simplifiedOnly, vm.IscloudCustomer);
            await OnboardingLogic.GetProductionCSID(vm.IscloudCustomer);
            if (!vm.IscloudCustomer)
                OnboardingLogic.RegisterInvoiceInfo(orgInfo);
        }
    }
}
