/*
 * Holds the pk and csr strings that GenerateCSRAsync reads from the CSR service.
 */
namespace TrustNewUpdater.Model.ZatcaModels
{
    public class CSRGenerateResponse
    {
        public string pk { get; set; }
        public string csr { get; set; }
    }
}
