/*
 * Encrypts and decrypts byte arrays with AES. The AES key and IV are created once and kept in
 * machine-level environment variables, each wrapped by a persisted 512-bit CNG RSA key. Encrypt
 * and Decrypt both call GetAesKey, which reads the two values through GetAesKeyData. A missing
 * value is generated, RSA-encrypted, base64-encoded and stored; an existing one is decoded and
 * RSA-decrypted. Every call therefore reuses the same key and IV, so Decrypt can read what Encrypt
 * wrote as long as the variables and the RSA key both remain.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using static System.Environment;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement
{
    public class CryptoKeyManager : ICryptoKeyManager
    {
        const string RsaKeyName = "ZatcaCashRegPlugin";
        /// <summary>
        /// With PKCS#1 v1.5 padding a 512-bit key encrypts at most 64 - 11 = 53 bytes, which is
        /// enough for the 32-byte AES key Aes.Create makes by default and the 16-byte IV.
        /// </summary>
        const int RsaKeyLength = 512;

        private readonly RSAEncryptionPadding encryptionPadding = RSAEncryptionPadding.Pkcs1;
        readonly CngProvider KSPProvider = CngProvider.MicrosoftSoftwareKeyStorageProvider;

        const string ZatcaAesKeyName = "ZatcaAesKey";
        const string ZatcaAesIVName = "ZatcaAesIV";

        bool IsRsaKeyExists => CngKey.Exists(RsaKeyName, KSPProvider);
        
        CngKey LocalCngKey => CngKey.Open(RsaKeyName, KSPProvider);

        /// <summary>
        /// Opens the persisted key by name on every access, creating it first only when none exists
        /// (the key store is touched when a key is needed, not when the manager is built). It is
        /// created without MachineKey, so it lives in the current user's store, and wrapped values
        /// cannot be unwrapped under another Windows account.
        /// </summary>
        RSACng RSAKey => new RSACng(IsRsaKeyExists ? LocalCngKey : GenerateNewKey());

        CngKey GenerateNewKey()
        {
            var keyParams = new CngKeyCreationParameters
            {
                KeyUsage = CngKeyUsages.AllUsages,
                ExportPolicy = CngExportPolicies.None
            };

            // The length is passed as the raw 4 bytes of the int, the form the CNG Length property
            // takes; with ExportPolicy None the private key cannot be exported.
            keyParams.Parameters.Add(new CngProperty("Length", BitConverter.GetBytes(RsaKeyLength), CngPropertyOptions.None));

            return CngKey.Create(CngAlgorithm.Rsa, RsaKeyName, keyParams);
        }

        private byte[] EncryptKey(byte[] data)
        {
           return RSAKey.Encrypt(data, encryptionPadding);
        }

        private byte[] DecryptKey(byte[] data)
        {
            return RSAKey.Decrypt(data, encryptionPadding);
        }

        Aes GetAesKey()
        {
            var aes = Aes.Create();
            // The key is read or created before the IV. Each generator lambda fills this Aes
            // instance and hands back the new value for storing.
            aes.Key = GetAesKeyData(ZatcaAesKeyName, () =>
            {
                aes.GenerateKey();
                return aes.Key;
            });
            aes.IV = GetAesKeyData(ZatcaAesIVName, () =>
            {
                aes.GenerateIV();
                return aes.IV;
            });

            return aes;
        }

        byte[] GetAesKeyData(string paramName, Func<byte[]> paramGenerator)
        {
            var aesKey = GetEnvironmentVariable(paramName, EnvironmentVariableTarget.Machine);
            byte[] aesKeyData;

            if (string.IsNullOrWhiteSpace(aesKey))
            {
                aesKeyData = paramGenerator.Invoke();
                var encryptedParam = EncryptKey(aesKeyData);
                // The stored text is the base64 of the RSA-wrapped bytes; the plain value is
                // returned directly, so first use needs no decrypt.
                SetEnvironmentVariable(paramName, Convert.ToBase64String(encryptedParam), EnvironmentVariableTarget.Machine);
                return aesKeyData;
            }

            aesKeyData = Convert.FromBase64String(aesKey);
            return DecryptKey(aesKeyData);
        }

        public byte[] Encrypt(byte[] data)
        {
            using (var aes = GetAesKey())
            {
                using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                {
                    using (var ms = new MemoryStream())
                    {
                        // The CryptoStream must close before ms.ToArray so its final padded block
                        // is flushed into ms; reading earlier would lose it.
                        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            cs.Write(data, 0, data.Length);
                        }

                        return ms.ToArray();
                    }
                }
            }            
        }

        public byte[] Decrypt(byte[] data)
        {
            using (var aes = GetAesKey())
            {
                using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                {
                    using (var ms = new MemoryStream(data))
                    {
                        using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        {
                            using (var originalMemory = new MemoryStream())
                            {
                                // CopyTo reads the decrypting stream to its end, which strips the
                                // padding, so originalMemory holds exactly the plaintext.
                                cs.CopyTo(originalMemory);
                                return originalMemory.ToArray();
                            }
                        }
                    }
                }
            }            
        }
    }
}
