using System.Configuration;

namespace privoNix.Properties
{
    // The application's settings (App.config): DownloadUrl, when set, replaces the download server's address.
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string DownloadUrl
        {
            get { return (string)this["DownloadUrl"]; }
        }
    }
}
