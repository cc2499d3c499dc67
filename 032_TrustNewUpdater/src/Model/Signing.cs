/*
 * Models signing outcomes. PostComplianceInvoices reads SigningResult from the trust service.
 * SigningResponse wraps an invoice hash, QR text and a SignResult whose StepResult entries record
 * each step's validity, messages, exception and produced value.
 */
using System;
using System.Collections.Generic;

namespace TrustNewUpdater.Model
{
    public class SigningResult
    {
        public bool isSuccess { get; set; }
        /// <summary>
        /// Defaults to empty when the JSON omits the message.
        /// </summary>
        public string message { get; set; } = "";
    }
    public class SigningResponse
    {
        public string InvoiceHash { get; set; }
        public string qr { get; set; }
        public SignResult SignedInvoice { get; set; }
    }

    public class SignResult
    {
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        public List<StepResult> Steps { get; set; } = new List<StepResult>();
        public string SignedEInvoice { get; set; }
    }

    public class StepResult
    {
        public string StepName { get; set; }
        public bool IsValid { get; set; }
        public List<string> ErrorMessages { get; set; }
        public List<string> WarningMessages { get; set; }
        public Exception Exception { get; set; }
        public string ResultedValue { get; set; }

        /// <summary>
        /// A step starts invalid with empty message lists, so it counts as valid only once IsValid
        /// is set.
        /// </summary>
        public StepResult(string stepName)
        {
            StepName = stepName;
            IsValid = false;
            ErrorMessages = new List<string>();
            WarningMessages = new List<string>();
        }
    }
}
