/*
 * Mirrors a validation reply: overall, reporting and clearance statuses, seller and buyer QR
 * statuses, and lists of warnings and errors. It also holds a nested validationResult whose
 * infoMessages is one object with type, code, category, message and status. Because it is a single
 * object, a JSON array in that position would not bind.
 */
using System.Collections.Generic;

namespace TrustNewUpdater.Model
{
    public class ZatcaValidationResults
    {
        public validationResult validationResult { get; set; }
        public List<string> warningMessages { get; set; }
        public List<string> errorMessages { get; set; }
        public string status { get; set; }
        public string reportingStatus { get; set; }
        public string clearanceStatus { get; set; }
        public string qrSellertStatus { get; set; }
        public string qrBuyertStatus { get; set; }
    }

    public class validationResult
    {
        public infoMessages infoMessages { get; set; }
    }
    public class infoMessages
    {
        public string type { get; set; }
        public string code { get; set; }
        public string category { get; set; }
        public string message { get; set; }
        public string status { get; set; }
    }
}
