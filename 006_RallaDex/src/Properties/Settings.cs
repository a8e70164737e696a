/*
 * Typed per-user settings, each stored in the base class's value store through the indexer under
 * the property's own name. The attributes give each value its default until one is stored. One
 * shared instance, Default, serves the whole program, and assigned values stay in memory until
 * Save is called on it.
 */
using System.Configuration;

namespace RallaDex.Properties
{
    /// <summary>
    /// Impostazioni utente di RallaDex.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so that the base class serialises access from
        /// several threads, and Default hands out this one wrapper.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool NeedsUpgrade { get { return (bool)this["NeedsUpgrade"]; } set { this["NeedsUpgrade"] = value; } }

        /// <summary>
        /// The default text is converted to the property's type by that type's converter: "100,
        /// 100" becomes Point(100, 100), and the AppSize default "1000, 600" becomes Size(1000,
        /// 600).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100, 100")]
        public System.Drawing.Point AppLocation { get { return (System.Drawing.Point)this["AppLocation"]; } set { this["AppLocation"] = value; } }

        [UserScopedSetting]
        [DefaultSettingValue("1000, 600")]
        public System.Drawing.Size AppSize { get { return (System.Drawing.Size)this["AppSize"]; } set { this["AppSize"] = value; } }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FileRootDirectory { get { return (string)this["FileRootDirectory"]; } set { this["FileRootDirectory"] = value; } }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Lingua { get { return (int)this["Lingua"]; } set { this["Lingua"] = value; } }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Tema { get { return (int)this["Tema"]; } set { this["Tema"] = value; } }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CloudUsername { get { return (string)this["CloudUsername"]; } set { this["CloudUsername"] = value; } }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CloudPassword { get { return (string)this["CloudPassword"]; } set { this["CloudPassword"] = value; } }

        [UserScopedSetting]
        [DefaultSettingValue("https://cloud.example/update/")]
        public string UrlAggiornamenti { get { return (string)this["UrlAggiornamenti"]; } set { this["UrlAggiornamenti"] = value; } }
    }
}
