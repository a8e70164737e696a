/*
 * Holds the cloud script base and the two relay hosts as user-scoped settings. The attribute
 * defaults apply until user.config holds a value, and Default is the single synchronized instance
 * shared by all readers.
 */
using System.Configuration;

namespace RallaDex.Cls
{
    /// <summary>
    /// Indirizzi del cloud: la base degli script HTTP e i due relay della verifica di connessione.
    /// </summary>
    public sealed class ClsCloudSettings : ApplicationSettingsBase
    {
        private static ClsCloudSettings defaultInstance = (ClsCloudSettings)Synchronized(new ClsCloudSettings());

        public static ClsCloudSettings Default { get { return defaultInstance; } }

        /// <summary>
        /// Changing one of these keeps its value for later runs only after Save.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("https://cloud.example/cloud/")]
        public string UrlCloud { get { return (string)this["UrlCloud"]; } set { this["UrlCloud"] = value; } }

        [UserScopedSetting]
        [DefaultSettingValue("relay1.example")]
        public string Relay1Host { get { return (string)this["Relay1Host"]; } set { this["Relay1Host"] = value; } }

        [UserScopedSetting]
        [DefaultSettingValue("relay2.example")]
        public string Relay2Host { get { return (string)this["Relay2Host"]; } set { this["Relay2Host"] = value; } }
    }
}
