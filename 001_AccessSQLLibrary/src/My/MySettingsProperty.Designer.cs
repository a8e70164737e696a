namespace AccessSQL_Library.My {
    [global::Microsoft.VisualBasic.HideModuleNameAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class MySettingsProperty {
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("My.Settings")]
        internal static global::AccessSQL_Library.My.MySettings Settings {
            get {
                return global::AccessSQL_Library.My.MySettings.Default;
            }
        }
    }
}
