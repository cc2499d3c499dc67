/*
 * Keeps the ZATCA certificate set in memory and persists it as indented JSON, encrypted through
 * ICryptoKeyManager, in a file in the plugin's configs directory. Certificates loads lazily
 * through Reload on first read and returns the same instance until Reload runs again; Save writes
 * that instance back. On construction, a plain-text file under the older name is encrypted into
 * the new file and then deleted.
 */
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement
{
    internal class KeyContainerManager : IKeyContainerManager
    {
        const string configFile = "zatca_certificates_enc.json";
        const string configFileOld = "zatca_certificates.json";
        private ZatcaCertificates _zatcaCertificatesInstance;
        private readonly ICryptoKeyManager _cryptoKeyManager;

        public ZatcaCertificates Certificates
        {
            get
            {
                // The cached object is shared, so edits callers make to it are what Save later
                // writes.
                if (_zatcaCertificatesInstance != null)
                {
                    return _zatcaCertificatesInstance;
                }
                Reload();
                return _zatcaCertificatesInstance;
            }
        }

        string ConfigPath
        {
            get
            {
                // Each access asks the integration for the directory and creates it if absent; a
                // creation failure is logged and rethrown.
                var configPath = PluginContext.Integration.GetConfigsDirectoryPath();
                try
                {
                    if (!Directory.Exists(configPath))
                    {
                        Directory.CreateDirectory(configPath);
                        PluginLog.DebugInfo(PluginContext.Log, $"Zatca storage created : {configPath}");
                    }
                }
                catch (Exception e)
                {
                    PluginLog.DebugError(PluginContext.Log, $"Zatca storage not created. {e.Message}");
                    throw;
                }

                return configPath;
            }
        }

        string FileName
        {
            get
            {
                var path = ConfigPath;
                if (string.IsNullOrEmpty(path))
                {
                    throw new Exception("Directory to file zatca_certificates_enc.json should be created before request.");
                }
                return Path.Combine(path, configFile);
            }
        }

        string FileContent
        {
            get
            {
                // The whole file is decrypted at once and decoded as UTF-8, matching the setter,
                // which encodes the JSON as UTF-8 before encrypting it.
                var data = File.ReadAllBytes(FileName);
                var decryptedData = _cryptoKeyManager.Decrypt(data);
                return Encoding.UTF8.GetString(decryptedData);
            }
            set
            {
                var data = Encoding.UTF8.GetBytes(value);
                var encryptedData = _cryptoKeyManager.Encrypt(data);
                File.WriteAllBytes(FileName, encryptedData);
            }
        }

        public KeyContainerManager(ICryptoKeyManager cryptoKeyManager)
        {
            _cryptoKeyManager = cryptoKeyManager;
            CheckOldFileAndEncrypt();
        }

        public void Save()
        {
            // Serializes whatever is loaded now; if neither Certificates nor Reload has run yet,
            // the field is null and the JSON written is null.
            FileContent = Newtonsoft.Json.JsonConvert.SerializeObject(_zatcaCertificatesInstance, Newtonsoft.Json.Formatting.Indented);
        }

        public void Reload()
        {
            // A missing file only produces a log entry: callers get an empty certificate set with
            // every value null.
            if (!File.Exists(FileName))
            {
                PluginLog.DebugError(PluginContext.Log, "Sertificate keys not found!");
                _zatcaCertificatesInstance = new ZatcaCertificates();
                return;
            }

            _zatcaCertificatesInstance = FileContent.FromJson<ZatcaCertificates>();
        }

        /// <summary>
        /// Takes the certificate's base64 text and parses its bytes (DER, which Mono reads too). Any
        /// failure, including null, becomes one generic exception and the original error is dropped.
        /// </summary>
        public DateTime GetIssueDateCertificate(string certificate)
        {
            // Returns NotAfter, the date the certificate stops being valid, not the date it was
            // issued.
            try
            {
                var name = Convert.FromBase64String(certificate);
                var cer = new X509Certificate2(name);
                return cer.NotAfter;
            }
            catch (Exception)
            {
                throw new Exception("Invalid certificate format.");
            }
        }

        void CheckOldFileAndEncrypt()
        {
            // Runs on every construction but acts only when the old file exists. It overwrites any
            // encrypted file with the old contents and deletes the old file only after that write
            // succeeds.
            var oldFile = Path.Combine(ConfigPath, configFileOld);
            if (File.Exists(oldFile))
            {
                var data = File.ReadAllBytes(oldFile);
                var encryptedData = _cryptoKeyManager.Encrypt(data);
                File.WriteAllBytes(FileName, encryptedData);
                File.Delete(oldFile);
            }
        }
    }
}
