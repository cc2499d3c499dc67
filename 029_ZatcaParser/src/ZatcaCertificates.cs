/*
 * Keeps the certificate material in one shared object persisted as indented JSON in
 * zatca_certificates.json: private key, CSR, compliance and production identifiers with their
 * passwords, and request id. CreateZatcaFileCertificatesPath must run first to set the folder.
 * Instance then loads the file lazily on first use, Reload rereads it, and Save writes the
 * properties back. Property setters raise PropertyChanged only when the value actually changes.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Collections.Generic;
using System;
using System.IO;

namespace ZatcaParser
{
    public class ZatcaCertificates : INotifyPropertyChanged
    {
        private static string configFile = "zatca_certificates.json";
        private static ZatcaCertificates instance = null;
        private static string configPath;
        private string zatcaPrivateKey;
        private string zatcaCsr;
        private string zatcaCsId;
        private string zatcaCsIdPwd;
        private long? zatcaCsIdReqId;
        private string zatcaProdId;
        private string zatcaProdIdPwd;

        public static ZatcaCertificates Instance
        {
            get
            {
                // Without a configured folder, GetConfigFullFileName throws here. A missing file
                // yields an empty instance, and a file that fails to parse leaves that empty
                // instance in place because the error is swallowed.
                if (instance == null)
                {
                    var configFileName = GetConfigFullFileName();
                    instance = new ZatcaCertificates();
                    if (!File.Exists(configFileName)) return instance;

                    try
                    {
                        instance = JsonConvert.DeserializeObject<ZatcaCertificates>(File.ReadAllText(configFileName));
                    }
                    catch
                    {
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Replaces the shared instance rather than refreshing the object it is called on, so
        /// callers must read Instance again. A missing or unreadable file leaves an empty instance.
        /// </summary>
        public void Reload()
        {
            var configFileName = GetConfigFullFileName();
            instance = new ZatcaCertificates();
            try
            {
                instance = JsonConvert.DeserializeObject<ZatcaCertificates>(File.ReadAllText(configFileName));
            }
            catch
            {
            }
        }

        private static string GetConfigFullFileName()
        {
            if (String.IsNullOrEmpty(configPath))
                throw new Exception("Directory to file " + configFile + " should be created before request.");

            return Path.Combine(configPath, configFile);
        }

        /// <summary>
        /// The folder is created if needed and remembered only when that succeeds. On failure the
        /// error is published and configPath keeps its earlier value; if that is still empty, later
        /// file access throws.
        /// </summary>
        public static void CreateZatcaFileCertificatesPath(string _configPath)
        {
            try
            {
                if (!Directory.Exists(_configPath))
                {
                    Directory.CreateDirectory(_configPath);
                    ZatcaNotifyHelpers.DebugEventPublish("Zatca storage created : " + _configPath);
                }

                configPath = _configPath;
            }
            catch (Exception e)
            {
                ZatcaNotifyHelpers.ErrorEventPublish("Zatca storage not created. " + e.Message);
            }
        }

        public void Save()
        {
            File.WriteAllText(GetConfigFullFileName(), JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// Private, so instances come only from Instance or Reload; the attribute lets Json.NET use
        /// it when loading the file.
        /// </summary>
        [JsonConstructor]
        private ZatcaCertificates()
        {
            ZatcaCsr = ZatcaPrivateKey = ZatcaCsId = ZatcaCsIdPwd = ZatcaProdId = ZatcaProdIdPwd = null;
            ZatcaCsIdReqId = null;
        }

        public string ZatcaPrivateKey { get => zatcaPrivateKey; set => SetField(ref zatcaPrivateKey, value); }
        public string ZatcaCsr { get => zatcaCsr; set => SetField(ref zatcaCsr, value); }
        public string ZatcaCsId { get => zatcaCsId; set => SetField(ref zatcaCsId, value); }
        public string ZatcaCsIdPwd { get => zatcaCsIdPwd; set => SetField(ref zatcaCsIdPwd, value); }
        public long? ZatcaCsIdReqId { get => zatcaCsIdReqId; set => SetField(ref zatcaCsIdReqId, value); }
        public string ZatcaProdId { get => zatcaProdId; set => SetField(ref zatcaProdId, value); }
        public string ZatcaProdIdPwd { get => zatcaProdIdPwd; set => SetField(ref zatcaProdIdPwd, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the old one by the default
        /// comparer. propertyName is filled by the compiler with the calling property's name.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

    }
}
