using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TrustNewUpdater.Helpers
{
    /// <summary>
    /// AES (CBC, PKCS7) of the values kept in the Store table and sent by the CSR service: base64 of a fresh
    /// IV followed by the cipher text. The key is the aesKey setting, shared with those services.
    /// </summary>
    public static class EncriptionService
    {
        public static string AESKey => ConfigurationManager.AppSettings["aesKey"];

        public static string EncryptString(string key, string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(plainText ?? "");
                        crypto.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string DecryptString(string key, string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static byte[] DeriveKey(string key)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            }
        }
    }
}
