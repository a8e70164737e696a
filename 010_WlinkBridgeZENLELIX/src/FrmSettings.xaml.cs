/*
 * Code-behind for the settings window, which currently handles only the appearance theme. On load
 * the theme combo shows ClsApplication.Theme; on save the selected index is written to
 * ClsApplication.Theme and the Theme setting, the settings are saved and the window closes.
 */
using System;
using System.Windows;
using WlinkBridgeZENLELIX.Cls;
using WlinkBridgeZENLELIX.Properties;

namespace WlinkBridgeZENLELIX
{
    public partial class FrmSettings
    {
        bool FormLoaded = false;
        Settings set = new Settings();

        public event EventHandler? ImpostazioniModificate;

        public FrmSettings()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The theme value is used directly as a combo index, so theme numbers must match the
            // item order.
            ComboAspetto.SelectedIndex = ClsApplication.Theme;
            ImpostaMessaggi();
            FormLoaded = true;
        }
        private void Lang_LinguaModificata(object? sender, EventArgs e)
        {
        }

        private void ImpostaMessaggi()
        {
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // The theme is updated in memory first and then persisted through Settings.Save.
            ClsApplication.Theme=ComboAspetto.SelectedIndex;
            set.Theme = ClsApplication.Theme;
            set.Save();
            Close();
        }
    }
}
