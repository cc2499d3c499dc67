namespace CraftsStammDatanorm
{
    using craftsMgt;
    using craftsMgt.Database;

    static class GlobalSettings
    {
        /// <summary>
        /// Get/set selected config. Do not change config during application running.
        /// </summary>
        public static craftsMgt.IcraftsMgtConfigData selectedConfig
        {
            get;
            private set;
        }

        /// <summary>
        /// Use to set selected config during application startup.
        /// </summary>
        public static bool setSelectedConfig(craftsMgt.IcraftsMgtConfigData config)
        {
            selectedConfig = config;
            if (selectedConfig == null)
            {
                return false;
            }
            return true;
        }

        public static ClassicDatabase Database
        {
            get;
            set;
        }
    }
}
