/*
 * Holds a code, an id and a month count, all as strings.
 */
namespace TrustNewUpdater.Model
{
   public class VerrifyModel
    {
        public string code { get; set; }
        public string id { get; set; }
        public string numberOfMonths { get; set; }
    }
}
