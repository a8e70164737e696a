/*
 * Bug-report window that sends the text of TxtError to the cloud through the application's shared
 * cloud manager. On load it creates that manager if there is none, subscribes to its beta-report
 * and error events, and prefills the text with the device type and connection type. On unload it
 * unsubscribes. The send button shows a progress indicator, which either event handler hides
 * before showing the result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TorvaVo;

namespace ImxGate
{
    /// <summary>
    /// Logica di interazione per frmbug.xaml
    /// </summary>
    public partial class FrmBug : System.Windows.Window
    {
        private Properties.Settings set = new Properties.Settings();
        public event EventHandler ImpostazioniModificate;

        public FrmBug()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Cls.ClsApplication.CloudManager == null)
                Cls.ClsApplication.CloudManager = new RallaDex.Cls.ClsZENLELIXCloudManager();
            // Unsubscribed in Window_Unloaded, so the shared manager does not keep calling into a
            // closed window.
            Cls.ClsApplication.CloudManager.BetaProgramInfo += CloudManager_BetaProgramInfo;
            Cls.ClsApplication.CloudManager.RequestError += CloudManager_RequestError;

            // The trailing line break leaves the user's description to follow on its own line in
            // the same text that gets sent.
            TxtError.Text = "CENTRALE: " + Cls.ClsApplication.TipoCentrale(Cls.ClsApplication.Centrale.head.IdDispositivo).ToString() + 
                " - CONNESSIONE: " + Cls.ClsApplication.TipoConnessione.TipoConnessione.ToString() + " - \n";
        }


        private void CloudManager_RequestError(object sender, EventArgs e)
        {
            Cls.ClsApplication.HideProgress();
            Cls.ClsApplication.ShowMessage("Impossibile inviare la segnalazione! Verifica la connessione ad internet e riprova.", true);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Cls.ClsApplication.CloudManager.BetaProgramInfo -= CloudManager_BetaProgramInfo;
            Cls.ClsApplication.CloudManager.RequestError -= CloudManager_RequestError;
        }

        private void CloudManager_BetaProgramInfo(object sender, EventArgs e)
        {
            Cls.ClsApplication.HideProgress();
            Cls.ClsApplication.ShowMessage("Segnalazione inviata", false);
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            Cls.ClsApplication.ShowProgress("Invio segnalazione in corso...","");
            // Only the TxtError text changes between reports; the name and function are sent as
            // "-".
            Cls.ClsApplication.CloudManager.SendBetaProgramData("-", "ImxGate", "-", TxtError.Text);
        }
    }
}
