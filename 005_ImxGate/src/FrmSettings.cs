/*
 * Settings window that shows the application-wide values held in Cls.ClsApplication and writes
 * them back. Window_Loaded copies the current values into the controls and only then sets
 * FormLoaded, so the Easy Mode prompt does not appear while the radio buttons are first set.
 * BtSalva_Click copies the control values into ClsApplication, persists them through
 * Properties.Settings, then closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate
{
    /// <summary>
    /// Logica di interazione per FrmSettings.xaml
    /// </summary>
    public partial class FrmSettings : Window
    {
        /// <summary>
        /// Stays false until Window_Loaded has filled the controls; RbEasy_Checked returns early
        /// while it is false.
        /// </summary>
        private bool FormLoaded;
        private Properties.Settings set = new Properties.Settings();
        public event EventHandler ImpostazioniModificate;
        public FrmSettings()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ComboAspetto.SelectedIndex = Cls.ClsApplication.Theme;
            if (Cls.ClsApplication.EASY_MODE)
                RbEasy.IsChecked = true;
            else
                RbFull.IsChecked = true;

            ChkLiveCheck.IsChecked = Cls.ClsApplication.LIVE_CHECK;
            ChkCodeRequest.IsChecked = Cls.ClsApplication.CODE_REQUEST;

            ImpostaMessaggi();

            FormLoaded = true;
        }
        private void Lang_LinguaModificata(object sender, EventArgs e)
        {
        }
        private void ImpostaMessaggi()
        {
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true turns null into false.
            Cls.ClsApplication.EASY_MODE = RbEasy.IsChecked == true;
            Cls.ClsApplication.Theme = ComboAspetto.SelectedIndex;
            Cls.ClsApplication.LIVE_CHECK = ChkLiveCheck.IsChecked == true;
            Cls.ClsApplication.CODE_REQUEST = ChkCodeRequest.IsChecked == true;

            // The values go from ClsApplication into the settings object, and Save persists them.
            set.EasyMode = Cls.ClsApplication.EASY_MODE;
            set.Theme = Cls.ClsApplication.Theme;
            set.LiveCheck = Cls.ClsApplication.LIVE_CHECK;
            set.StartupCodeRequest = Cls.ClsApplication.CODE_REQUEST;
            set.Save();

            
            this.Close();
        }

        private void RbEasy_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded)
                return;

            if (RbEasy.IsChecked == true)
            {
                var msg = MessageBox.Show("Il passaggio a Easy Mode resetterà alcune programmazioni, continuare?", "Attenzione", MessageBoxButton.YesNo);
                // On No only the reset is skipped; RbEasy stays checked.
                if (msg==MessageBoxResult.Yes)
                {
                    Cls.ClsApplication.ResetProgrammingToEasyMode();
                }
            }
        }
    }
}
