using System.IO;

namespace ZatcaParser.Properties
{
    /// <summary>
    /// The three simplified test documents sent in the compliance step. Placeholders: {Guid}, {Id}, {Date},
    /// {Time}, {SellerID} and each string property of ZatcaCommonConfig as {Name}.
    /// </summary>
    public static class ZatcaResources
    {
        public static string Simplified_Invoice => Read(nameof(Simplified_Invoice));
        public static string Simplified_Debit_Note => Read(nameof(Simplified_Debit_Note));
        public static string Simplified_Credit_Note => Read(nameof(Simplified_Credit_Note));

        private static string Read(string name)
        {
            using (var stream = typeof(ZatcaResources).Assembly.GetManifestResourceStream($"ZatcaParser.Properties.{name}.xml"))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
