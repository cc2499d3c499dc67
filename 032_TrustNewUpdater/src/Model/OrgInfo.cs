/*
 * Holds the organization details that onboarding reads. GetComplianceCSID builds the CSR from the
 * VAT number, names, title, address and category, and SimulationMode picks the gateway path.
 * RegisterInvoiceInfo and cloud registration use the address fields, while IscloudCustomer with
 * ClientURLTB sends storage to the trust service.
 */
namespace TrustNewUpdater.Model
{
    public class OrgInfo
    {
        public string OrgBranchName { get; set; }
        public string OrgName { get; set; }
        public string CommonName { get; set; }
        public string SerialNumber { get; set; }
        public string VatNumber { get; set; }
        public string Title { get; set; }
        public string Address { get; set; }
        public string BusinessCategory { get; set; }
        public string Email { get; set; }
        public string CRN { get; set; }
        public string District { get; set; }
        public string BuildingNumber { get; set; }
        public string StreetName { get; set; }
        public string PostalCode { get; set; }
        public string CityName { get; set; }
        public bool SimulationMode { get; set; }
        public bool ProductionMode { get; set; }
        public bool IscloudCustomer { get; set; }
        public string ClientURLTB { get; set; }
    }
}
