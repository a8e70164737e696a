/*
 * Registers a panel in the user's cloud in two steps on the shared cloud manager. Verifica asks
 * for the UID's state, and StatoUidInfo enables Registra only if the cloud knows that UID.
 * Registra builds a structCentrale from the reply and the typed name and type, then calls
 * AddCentrale with the stored credentials. CentraleAggiunta closes the window with DialogResult
 * true on success. The handlers are attached in the constructor and detached on Closed, so the
 * manager stops calling this window once it is gone.
 */
using RallaDex.Cls;
using System.Windows;

namespace RallaDex
{
    /// <summary>
    /// Registra una nuova centrale nel cloud dell'utente: chiede al cloud lo stato dell'UID
    /// (StatoRegistrazioneUID), poi la aggiunge (AddCentrale) con il nome e il tipo indicati.
    /// DialogResult è true quando il cloud l'ha aggiunta.
    /// </summary>
    public partial class FrmRegistraCentrale : Window
    {
        private ClsZENLELIXCloudManager cloudManager;

        public FrmRegistraCentrale(ref ClsZENLELIXCloudManager CloudManager)
        {
            InitializeComponent();
            cloudManager = CloudManager;
            cloudManager.StatoUidInfo += CloudManager_StatoUidInfo;
            cloudManager.CentraleAggiunta += CloudManager_CentraleAggiunta;
            cloudManager.RequestError += CloudManager_RequestError;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            cloudManager.StatoUidInfo -= CloudManager_StatoUidInfo;
            cloudManager.CentraleAggiunta -= CloudManager_CentraleAggiunta;
            cloudManager.RequestError -= CloudManager_RequestError;
        }

        private void BtVerifica_Click(object sender, RoutedEventArgs e)
        {
            // Registration stays disabled until a fresh reply confirms the UID.
            BtRegistra.IsEnabled = false;
            LbStato.Content = "";
            cloudManager.StatoRegistrazioneUID(TxtUID.Text.Trim());
        }

        private void CloudManager_StatoUidInfo(object? sender, EventArgs e)
        {
            // Invoke runs the update on this window's UI thread.
            Dispatcher.Invoke(() =>
            {
                // The cloud knows the UID when it gives back a plant id for it.
                bool nota = cloudManager.UidInfo.IdImpianto > 0 && cloudManager.UidInfo.UID == TxtUID.Text.Trim();
                LbStato.Content = nota ? "Stato registrazione: " + cloudManager.UidInfo.StatoRegistrazione : "UID non trovato";
                BtRegistra.IsEnabled = nota;
            });
        }

        private void BtRegistra_Click(object sender, RoutedEventArgs e)
        {
            // The type must parse as an unsigned integer and the name must be non-blank; otherwise
            // nothing is sent.
            if (!uint.TryParse(TxtTipo.Text, out uint tipo) || TxtNome.Text.Trim() == "")
                return;
            ClsZENLELIXCloudManager.structCentrale centrale = new ClsZENLELIXCloudManager.structCentrale();
            // The UID and plant id come from the cloud's reply, not from the text box.
            centrale.UID = cloudManager.UidInfo.UID;
            centrale.Nome = TxtNome.Text.Trim();
            centrale.Type = tipo;
            centrale.Id = (uint)cloudManager.UidInfo.IdImpianto;
            BtRegistra.IsEnabled = false;
            // A new Settings instance reads the credentials currently saved.
            Properties.Settings set = new Properties.Settings();
            cloudManager.AddCentrale(set.CloudUsername, set.CloudPassword, centrale);
        }

        private void CloudManager_CentraleAggiunta(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (cloudManager.CentraleAggiuntaOk)
                {
                    // Setting DialogResult requires the window to have been opened with
                    // ShowDialog.
                    DialogResult = true;
                    Close();
                }
                else
                {
                    LbStato.Content = "Registrazione non riuscita";
                }
            });
        }

        private void CloudManager_RequestError(object? sender, EventArgs e)
        {
            // A failed request also disables registration until a new check succeeds.
            Dispatcher.Invoke(() => { LbStato.Content = "Cloud non raggiungibile"; BtRegistra.IsEnabled = false; });
        }
    }
}
