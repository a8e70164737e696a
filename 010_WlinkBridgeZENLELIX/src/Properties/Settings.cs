/*
 * Typed access to the user-scoped settings: each property reads and writes the value stored under
 * its own name in ApplicationSettingsBase, and falls back to the default in its attribute when
 * none is stored.
 */
namespace WlinkBridgeZENLELIX.Properties
{
    /// <summary>
    /// User settings: the release notes shown once after an install, the theme (0 light) and
    /// each grid's "only programmed" filter.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// True by default, so a user without stored settings sees the notes.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowUpdateNotes
        {
            get { return ((bool)(this["ShowUpdateNotes"])); }
            // A set changes the value in memory only; it is kept for the next run once Save is
            // called on the settings object.
            set { this["ShowUpdateNotes"] = value; }
        }

        /// <summary>
        /// The default 0 is the light theme; this class puts no range on other values, so any int
        /// set here is stored as it is.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Theme
        {
            get { return ((int)(this["Theme"])); }
            set { this["Theme"] = value; }
        }

        /// <summary>
        /// The grid filters default to false, so each grid starts showing every slot; each filter
        /// has its own key, so changing one leaves the others as they are.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FrmCanaliVisualizzaSoloProgrammati
        {
            get { return ((bool)(this["FrmCanaliVisualizzaSoloProgrammati"])); }
            set { this["FrmCanaliVisualizzaSoloProgrammati"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FrmCryptoVisualizzaSoloProgrammati
        {
            get { return ((bool)(this["FrmCryptoVisualizzaSoloProgrammati"])); }
            set { this["FrmCryptoVisualizzaSoloProgrammati"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FrmSireneWlinkVisualizzaSoloProgrammati
        {
            get { return ((bool)(this["FrmSireneWlinkVisualizzaSoloProgrammati"])); }
            set { this["FrmSireneWlinkVisualizzaSoloProgrammati"] = value; }
        }
    }
}
