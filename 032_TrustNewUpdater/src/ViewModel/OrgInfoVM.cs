using System.ComponentModel;
using System.Windows.Input;
using TrustNewUpdater.Commands;
using TrustNewUpdater.Helpers;

namespace TrustNewUpdater.ViewModel
{
    /// <summary>
    /// Holds the registration form state. Validation runs in CanRegister, not through
    /// IDataErrorInfo, which never reports an error.
    /// </summary>
    public sealed class OrgInfoVM : IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Strings start empty rather than null, but a null set through a property is still treated
        /// as missing by the Has* checks.
        /// </summary>
        private string _OrgBranchName = "";
        private string _OrgName = "";
        private string _VatNumber = "";
        private bool _StandardTaxInvoice;
        private bool _SimplifyTaxInvoice;
        private string _Address = "";
        private string _BusinessCategory = "";
        private string _Email = "";
        private bool _SimulationMode;
        private bool _ProductionMode;
        private string _otp = "";
        private string _CommonName = "";
        private string _CRN = "";
        private string _CityName = "";
        private string _StreetName = "";
        private string _District = "";
        private string _BuildingNumber = "";
        private string _PostalCode = "";
        private bool _isCloudCustomer;
        private string _ClientURLTB = "";

        public OrgInfoVM()
        {
            RegisterCommand = new RegisterTaxPayerCommand(this);
        }

        #region Props

        public string OrgBranchName
        {
            get => _OrgBranchName;
            // The equality guard raises PropertyChanged only on a real change, so two-way bindings
            // do not echo the same value back in a loop.
            set { if (_OrgBranchName != value) { _OrgBranchName = value; OnPropertyChange("OrgBranchName"); } }
        }
        public string OrgName
        {
            get => _OrgName;
            set { if (_OrgName != value) { _OrgName = value; OnPropertyChange("OrgName"); } }
        }
        public string VatNumber
        {
            get => _VatNumber;
            set { if (_VatNumber != value) { _VatNumber = value; OnPropertyChange("VatNumber"); } }
        }
        public string Address
        {
            get => _Address;
            set { if (_Address != value) { _Address = value; OnPropertyChange("Address"); } }
        }
        public string BusinessCategory
        {
            get => _BusinessCategory;
            set { if (_BusinessCategory != value) { _BusinessCategory = value; OnPropertyChange("BusinessCategory"); } }
        }
        public string Email
        {
            get => _Email;
            set { if (_Email != value) { _Email = value; OnPropertyChange("Email"); } }
        }
        public bool StandardTaxInvoice
        {
            get => _StandardTaxInvoice;
            set { if (_StandardTaxInvoice != value) { _StandardTaxInvoice = value; OnPropertyChange("StandardTaxInvoice"); } }
        }
        public bool SimplifyTaxInvoice
        {
            get => _SimplifyTaxInvoice;
            set { if (_SimplifyTaxInvoice != value) { _SimplifyTaxInvoice = value; OnPropertyChange("SimplifyTaxInvoice"); } }
        }
        public bool SimulationMode
        {
            get => _SimulationMode;
            // The two radio buttons share one panel, so checking one unchecks the other and pushes
            // false into the other mode through its two-way binding.
            set { if (_SimulationMode != value) { _SimulationMode = value; OnPropertyChange("SimulationMode"); } }
        }
        public bool ProductionMode
        {
            get => _ProductionMode;
            set { if (_ProductionMode != value) { _ProductionMode = value; OnPropertyChange("ProductionMode"); } }
        }
        public string OTP
        {
            get => _otp;
            set { if (_otp != value) { _otp = value; OnPropertyChange("OTP"); } }
        }
        public string CommonName
        {
            get => _CommonName;
            set { if (_CommonName != value) { _CommonName = value; OnPropertyChange("CommonName"); } }
        }
        public string CRN
        {
            get => _CRN;
            set { if (_CRN != value) { _CRN = value; OnPropertyChange("CRN"); } }
        }
        public string CityName
        {
            get => _CityName;
            set { if (_CityName != value) { _CityName = value; OnPropertyChange("CityName"); } }
        }
        public string StreetName
        {
            get => _StreetName;
            set { if (_StreetName != value) { _StreetName = value; OnPropertyChange("StreetName"); } }
        }
        public string District
        {
            get => _District;
            set { if (_District != value) { _District = value; OnPropertyChange("District"); } }
        }
        public string BuildingNumber
        {
            get => _BuildingNumber;
            set { if (_BuildingNumber != value) { _BuildingNumber = value; OnPropertyChange("BuildingNumber"); } }
        }
        public string PostalCode
        {
            get => _PostalCode;
            set { if (_PostalCode != value) { _PostalCode = value; OnPropertyChange("PostalCode"); } }
        }
        public bool IscloudCustomer
        {
            get => _isCloudCustomer;
            set { if (_isCloudCustomer != value) { _isCloudCustomer = value; OnPropertyChange("IscloudCustomer"); } }
        }
        public string ClientURLTB
        {
            get => _ClientURLTB;
            set { if (_ClientURLTB != value) { _ClientURLTB = value; OnPropertyChange("ClientURLTB"); } }
        }

        /// <summary>
        /// Encodes the invoice types as a flag string: Standard puts 1 in the first place and
        /// Simplified in the second. Both gives "1100" and Standard alone gives "1000". Every other
        /// case, including neither, falls through to "0100".
        /// </summary>
        public string Title
        {
            get
            {
                if (StandardTaxInvoice && SimplifyTaxInvoice)
                    return "1100";
                if (StandardTaxInvoice)
                    return "1000";
                return "0100";
            }
        }

        public ICommand RegisterCommand { get; }

        /// <summary>
        /// Required fields come first, so a missing value is reported as IncompleteInfo and not as
        /// a bad tax number. At least one invoice type must be ticked.
        /// </summary>
        public ErrorCode CanRegister()
        {
            var canRegister =
            HasOrgName &&
            HasBranchName &&
            HasVat &&
            HasAddress &&
            HasBusinessCategory &&
            HasEmail &&
            HasCRN &&
            HasCityName &&
            HasDistrict &&
            HasBuildingNumber &&
            HasPostalCode &&
            HasStreetName &&
            HasOTP &&
            (HasStandardTaxInvoice || HasSimplifiedInvoice);

            if (!canRegister)
                return ErrorCode.IncompleteInfo;

            if (canRegister)
            {
                // This length check must come before the indexing below, because VatNumber[12]
                // needs at least 13 characters. The XAML MaxLength of 15 limits typing only, not
                // values set in code.
                if (VatNumber.Length != 15)
                    return ErrorCode.InvalidVatNumber;

                if (VatNumber[0] != '3' && VatNumber[12] != '3')
                    return ErrorCode.InvalidVatNumber;
            }

            return ErrorCode.NoError;
        }

        /// <summary>
        /// IsNullOrEmpty treats null and "" as missing, but a value of only spaces counts as
        /// present.
        /// </summary>
        private bool HasOrgName => !string.IsNullOrEmpty(OrgName);
        private bool HasBranchName => !string.IsNullOrEmpty(OrgBranchName);
        private bool HasVat => !string.IsNullOrEmpty(VatNumber);
        private bool HasAddress => !string.IsNullOrEmpty(Address);
        private bool HasBusinessCategory => !string.IsNullOrEmpty(BusinessCategory);
        private bool HasEmail => !string.IsNullOrEmpty(Email);
        private bool HasOTP => !string.IsNullOrEmpty(OTP);
        private bool HasCommonName => !string.IsNullOrEmpty(CommonName);
        private bool HasCRN => !string.IsNullOrEmpty(CRN);
        private bool HasCityName => !string.IsNullOrEmpty(CityName);
        private bool HasStreetName => !string.IsNullOrEmpty(StreetName);
        private bool HasDistrict => !string.IsNullOrEmpty(District);
        private bool HasBuildingNumber => !string.IsNullOrEmpty(BuildingNumber);
        private bool HasPostalCode => !string.IsNullOrEmpty(PostalCode);
        private bool HasStandardTaxInvoice => StandardTaxInvoice;
        private bool HasSimplifiedInvoice => SimplifyTaxInvoice;

        #endregion

        #region IDataErrorInfo

        /// <summary>
        /// Always empty, so bound fields never show a validation error; blocked registration is
        /// reported only through CanRegister's ErrorCode.
        /// </summary>
        public string this[string columnName] => string.Empty;
        public string Error => string.Empty;

        #endregion

        #region INotify

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed must match the property name exactly, or bound controls will not
        /// refresh. With no subscribers the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
