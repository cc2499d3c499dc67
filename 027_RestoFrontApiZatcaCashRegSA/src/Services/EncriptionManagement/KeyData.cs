/*
 * Holds a key's raw private bytes, its size and the CNG blob format those bytes use.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement
{
    public class KeyData
    {
        public byte[] PrivateBytes { get; set; }

        public int KeySize { get; set; }
        public System.Security.Cryptography.CngKeyBlobFormat BlobFormat { get; set; }
    }
}
