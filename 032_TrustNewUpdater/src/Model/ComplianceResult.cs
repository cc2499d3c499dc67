/*
 * Holds a success flag and a message describing one operation's outcome.
 */
namespace TrustNewUpdater.Model
{
    public class ComplianceResult
    {
        public bool isSuccesful { get; set; }
        public string message { get; set; }
    }
}
