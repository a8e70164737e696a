/*
 * A wizard page that collects the Wi-Fi network name and password, and lets the user pick the SSID
 * from a scan dialog. On Next it writes both into the central programming data and then pushes the
 * end page onto the shared parent Grid. Prev pops the top page without saving.
 */
using ImxGate.Cls;
using iMX;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate.CtlWizard
{
    /// <summary>
    /// Interaction logic for CtlWizardWifi.xaml
    /// </summary>
    public partial class CtlWizardWifi : UserControl
    {
        Grid Parent = new Grid();
        
        public CtlWizardWifi(ref Grid parent)
        {
            Parent = parent;

            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // abilito il pulsante next
            BtNext.IsEnabled = true;
        }

        private void BtPrev_Click(object sender, RoutedEventArgs e)
        {
            Parent.Children.RemoveAt(Parent.Children.Count - 1);
        }

        private void BtNext_Click(object sender, RoutedEventArgs e)
        {
            // Qui prendo i dati della scheda e li scrivo in memoria virtuale

            SetValuesInProgramming();
            Parent.Children.Add(new CtlWizardEnd(ref Parent));
        }

        private void BtFastSync_Click(object sender, RoutedEventArgs e)
        {
            FormsUtils.FrmScansioneWifi frmScansioneWifi = new FormsUtils.FrmScansioneWifi();
            frmScansioneWifi.ShowDialog();

            // Only a confirmed dialog replaces the SSID text; the password is left as typed.
            if (frmScansioneWifi.DialogResult == true)
            {
                TxtSSID.Text = frmScansioneWifi.ApSelezionato.SSID;
            }
        }

        /// <summary>
        /// Both values are padded with spaces or truncated to fixed lengths before conversion to
        /// bytes: 32 characters for the SSID and 64 for the password. For example, a 5-character
        /// SSID gets 27 spaces.
        /// </summary>
        private void SetValuesInProgramming()
        {
            // salvo i dati wifi in memoria virtuale
            ClsApplication.Centrale.prog.PrgWiFiSsid = Utils.StringToBytes(ClsApplication.AdjustStringLength(TxtSSID.Text, 32, true));
            ClsApplication.Centrale.prog.PrgWiFiPw = Utils.StringToBytes(ClsApplication.AdjustStringLength(TxtPassword.Text, 64, true));
        }
    }
}
