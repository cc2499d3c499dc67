/*
 * Maps the credential replies of the compliance and production endpoints. requestID is a
 * BigInteger, so large numeric ids parse without overflow.
 */
using Newtonsoft.Json;
using System.Numerics;

namespace TrustNewUpdater.Model
{
    public class ZatcaResponse
    {
        public BigInteger requestID { get; set; }
        public string dispositionMessage { get; set; }
        public string binarySecurityToken { get; set; }
        public string secret { get; set; }
        public string errors { get; set;}
    }
}
