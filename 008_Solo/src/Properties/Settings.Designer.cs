namespace Solo.Properties
{
    /// <summary>
    /// User settings of Solo, in the form the settings designer generates: the members the
    /// program reads and writes, with their defaults.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowUpdateNotes
        {
            get { return ((bool)(this["ShowUpdateNotes"])); }
            set { this["ShowUpdateNotes"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Theme
        {
            get { return ((int)(this["Theme"])); }
            set { this["Theme"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EasyMode
        {
            get { return ((bool)(this["EasyMode"])); }
            set { this["EasyMode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastCode
        {
            get { return ((string)(this["LastCode"])); }
            set { this["LastCode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LiveCheck
        {
            get { return ((bool)(this["LiveCheck"])); }
            set { this["LiveCheck"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FrmLineeVisualizzaSoloProgrammati
        {
            get { return ((bool)(this["FrmLineeVisualizzaSoloProgrammati"])); }
            set { this["FrmLineeVisualizzaSoloProgrammati"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FrmCanaliVisualizzaSoloProgrammati
        {
            get { return ((bool)(this["FrmCanaliVisualizzaSoloProgrammati"])); }
            set { this["FrmCanaliVisualizzaSoloProgrammati"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FrmSireneWlinkVisualizzaSoloProgrammati
        {
            get { return ((bool)(this["FrmSireneWlinkVisualizzaSoloProgrammati"])); }
            set { this["FrmSireneWlinkVisualizzaSoloProgrammati"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FrmComunicatoreVisualizzaSoloProgrammati
        {
            get { return ((bool)(this["FrmComunicatoreVisualizzaSoloProgrammati"])); }
            set { this["FrmComunicatoreVisualizzaSoloProgrammati"] = value; }
        }
    }
}
