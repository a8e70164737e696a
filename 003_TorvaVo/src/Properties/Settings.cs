/*
 * Keeps two user-scoped yes/no options that start as true and are read and written by name through
 * the ApplicationSettingsBase indexer.
 */
using System.Configuration;

namespace TorvaVo.Properties
{
    /// <summary>
    /// User settings of the peripheral windows (user.config), in the generated style.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool MustUpgrade
        {
            // The key string must match the property name, because the indexer finds the setting
            // by that name.
            get { return (bool)this["MustUpgrade"]; }
            set { this["MustUpgrade"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool MostraHelperWlinkAuto
        {
            get { return (bool)this["MostraHelperWlinkAuto"]; }
            set { this["MostraHelperWlinkAuto"] = value; }
        }
    }
}
