/*
 * Code-behind for a bug-report window: the two handlers close out a send attempt by hiding the
 * progress indicator through ClsApplication and then showing either a connection-failure message
 * or a sent confirmation.
 */
using System;
using System.Windows;
using WlinkBridgeZENLELIX.Cls;
using WlinkBridgeZENLELIX.Properties;

namespace WlinkBridgeZENLELIX
{
    public partial class FrmBug
    {
        Settings set = new Settings();

        public event EventHandler? ImpostazioniModificate;

        public FrmBug()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Hides the progress indicator before showing the message so it does not stay up behind
        /// the failure notice.
        /// </summary>
        private void CloudManager_RequestError(object? sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            ClsApplication.ShowMessage("Impossibile inviare la segnalazione! Verifica la connessione ad internet e riprova.", true);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Same order as the error path: progress is hidden first, then the confirmation is shown.
        /// </summary>
        private void CloudManager_BetaProgramInfo(object? sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            ClsApplication.ShowMessage("Segnalazione inviata", false);
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
