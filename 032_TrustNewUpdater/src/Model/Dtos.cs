namespace TrustNewUpdater
{
    public enum ErrorCode
    {
        NoError,
        IncompleteInfo,
        InvalidVatNumber
    }

    public enum EnvironmentType
    {
        Simulation,
        Sandbox
    }

    /// <summary>The customer and version posted to the serials and CRM servers.</summary>
    public class k<T1, T2>
    {
        public k(T1 customerId, T2 version)
        {
            CustomerId = customerId;
            Version = version;
        }

        public T1 CustomerId { get; set; }
        public T2 Version { get; set; }
    }

    /// <summary>The subject of the CSR that the CSR service generates.</summary>
    public class CsrGenerationDto
    {
        public CsrGenerationDto(string commonName, string serialNumber, string organizationIdentifier, string organizationUnitName,
            string organizationName, string countryName, string invoiceType, string location, string industryBusinessCategory)
        {
            CommonName = commonName;
            SerialNumber = serialNumber;
            OrganizationIdentifier = organizationIdentifier;
            OrganizationUnitName = organizationUnitName;
            OrganizationName = organizationName;
            CountryName = countryName;
            InvoiceType = invoiceType;
            Location = location;
            IndustryBusinessCategory = industryBusinessCategory;
        }

        public string CommonName { get; set; }
        public string SerialNumber { get; set; }
        public string OrganizationIdentifier { get; set; }
        public string OrganizationUnitName { get; set; }
        public string OrganizationName { get; set; }
        public string CountryName { get; set; }
        public string InvoiceType { get; set; }
        public string Location { get; set; }
        public string IndustryBusinessCategory { get; set; }
    }
}
