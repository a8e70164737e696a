/*
 * Presents a menu of wireless device buttons and opens the matching modal dialog for whichever
 * button is clicked. On load it hides a set of buttons chosen by TipoVisualizzazione and sizes the
 * scroll area to the window. Each dialog gets one of the shared lists (Sirene, Terminali or
 * Codici). While the dialog is open, its SincronizzaDispositivo event is forwarded through
 * Frm_SincronizzaDispositivo to this form's AggiornamentoDati, with the device as sender. The
 * handler is attached before ShowDialog and detached after it returns.
 */
using TorvaVo.Cls;
using TorvaVo.FormPerifericheWlink;
using HandyControl.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TorvaVo
{
    /// <summary>
    /// Logica di interazione per FrmSceltaPerifericaVarie.xaml
    /// </summary>
    public partial class FrmSceltaPerifericaVarie : Window
    {
        #region Proprieta e variabili

        /// <summary>
        /// Set by the constructor and read only in Window_Loaded. ALL matches none of the branches
        /// there, so every button stays visible.
        /// </summary>
        public TipoPerifericaScelta TipoVisualizzazione { get; set; }

        /// <summary>
        /// Handed to FrmWlinkSirena by all four siren buttons (Evo, Vox, Fly, Beep), so they all
        /// work on the same list instance.
        /// </summary>
        public List<ClsInfoPeriferica> Sirene { get; set; } = new List<ClsInfoPeriferica>();

        /// <summary>
        /// Handed to both FrmWlinkVision and FrmWlinkApe.
        /// </summary>
        public List<ClsInfoPeriferica> Terminali { get; set; } = new List<ClsInfoPeriferica>();

        /// <summary>
        /// Handed to FrmWlinkCryptoTwin.
        /// </summary>
        public List<ClsInfoPeriferica> Codici { get; set; } = new List<ClsInfoPeriferica>();

        #endregion Proprieta e variabili


        #region Eventi

        /// <summary>
        /// Raised by Frm_SincronizzaDispositivo with the synchronized ClsInfoPeriferica as sender
        /// and EventArgs.Empty.
        /// </summary>
        public event EventHandler AggiornamentoDati;

        #endregion Eventi


        #region enum

        /// <summary>
        /// Each value except ALL selects the group of buttons that Window_Loaded hides.
        /// </summary>
        public enum TipoPerifericaScelta 
        { 
            ALL = 0,
            SIREN = 1,
            TERMINALS = 2,
            REMOTE = 3,
            DOMOTIC = 4,
            ROUTERS = 5,
            BRIDGE_ADAPTER = 6,

        }

        #endregion




        #region Form Load e chiusura

        /// <summary>
        /// Costruttore del form FrmSceltaPerifericaVarie
        /// </summary>
        public FrmSceltaPerifericaVarie(TipoPerifericaScelta tipoVisualizzazione)
        {
            InitializeComponent();

            this.TipoVisualizzazione = tipoVisualizzazione;
        }



        /// <summary>
        /// Load Form
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A site id of 0 or 6795 is replaced by PrgWlinkSiteCode, and any other value is kept.
            // 6795 is also the number passed to FrmWlinkApe.
            if (ClsApplication.TipoConnessione.IdSistemaWlink == 0 || ClsApplication.TipoConnessione.IdSistemaWlink == 6795)
            {
                ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.PrgWlinkSiteCode;
            }

            // The RS panel and its label are hidden for every TipoVisualizzazione.
            PnlRs.Visibility = Visibility.Hidden;
            LbRsDetector.Visibility = Visibility.Hidden;

            // The scroll area fills the window below its top margin, less 20. For example, Height
            // 600 and Margin.Top 80 give 500, and the row and PnlWlink take the same height.
            ScrollViewWlink.Height = this.Height - ScrollViewWlink.Margin.Top - 20;
            RowDivider.Height = new GridLength(ScrollViewWlink.Height);

            PnlWlink.Height = ScrollViewWlink.Height;

            foreach (var item in PnlWlink.Children)
            {
                var b = item.GetType();
            }

           

            // Visibility.Hidden keeps each button's layout space, so the remaining buttons do not
            // move. SIREN leaves Evo, Fly, Vox and Beep visible.
            if (this.TipoVisualizzazione == TipoPerifericaScelta.SIREN)
            {

                BtnWlink_Ape.Visibility = Visibility.Hidden;
                BtnWlink_Vision.Visibility = Visibility.Hidden;
                BtWlink_Crypto.Visibility = Visibility.Hidden;
                BtnWlink_Extender.Visibility = Visibility.Hidden;
                BtnWlink_Rem.Visibility = Visibility.Hidden;

            }
            else if (this.TipoVisualizzazione == TipoPerifericaScelta.TERMINALS)
            {
                // TERMINALS leaves Ape and Vision visible.
                BtnWlink_Evo.Visibility = Visibility.Hidden;
                BtnWlink_Fly.Visibility = Visibility.Hidden;
                BtnWlink_Vox.Visibility = Visibility.Hidden;
                BtWlink_Crypto.Visibility = Visibility.Hidden;
                BtnWlink_Beep.Visibility = Visibility.Hidden;
                BtnWlink_Extender.Visibility = Visibility.Hidden;
                BtnWlink_Rem.Visibility = Visibility.Hidden;

            }
            else if (this.TipoVisualizzazione == TipoPerifericaScelta.REMOTE)
            {
                // REMOTE hides every named button except BtWlink_Crypto.
                BtnWlink_Evo.Visibility = Visibility.Hidden;
                BtnWlink_Fly.Visibility = Visibility.Hidden;
                BtnWlink_Vox.Visibility = Visibility.Hidden;
                BtnWlink_Ape.Visibility = Visibility.Hidden;
                BtnWlink_Vision.Visibility = Visibility.Hidden;
                BtnWlink_Beep.Visibility = Visibility.Hidden;
                BtnWlink_Extender.Visibility = Visibility.Hidden;
                BtnWlink_Rem.Visibility = Visibility.Hidden;

            }
            else if (this.TipoVisualizzazione == TipoPerifericaScelta.DOMOTIC)
            {
                // DOMOTIC leaves only BtnWlink_Rem visible.
                BtnWlink_Evo.Visibility = Visibility.Hidden;
                BtnWlink_Fly.Visibility = Visibility.Hidden;
                BtnWlink_Vox.Visibility = Visibility.Hidden;
                BtnWlink_Ape.Visibility = Visibility.Hidden;
                BtnWlink_Vision.Visibility = Visibility.Hidden;
                BtWlink_Crypto.Visibility = Visibility.Hidden;
                BtnWlink_Beep.Visibility = Visibility.Hidden;
                BtnWlink_Extender.Visibility = Visibility.Hidden;

            }
            else if (this.TipoVisualizzazione == TipoPerifericaScelta.ROUTERS)
            {
                // ROUTERS leaves only BtnWlink_Extender visible.
                BtnWlink_Evo.Visibility = Visibility.Hidden;
                BtnWlink_Fly.Visibility = Visibility.Hidden;
                BtnWlink_Vox.Visibility = Visibility.Hidden;
                BtnWlink_Ape.Visibility = Visibility.Hidden;
                BtnWlink_Vision.Visibility = Visibility.Hidden;
                BtWlink_Crypto.Visibility = Visibility.Hidden;
                BtnWlink_Beep.Visibility = Visibility.Hidden;
                BtnWlink_Rem.Visibility = Visibility.Hidden;

            }
            else if(this.TipoVisualizzazione == TipoPerifericaScelta.BRIDGE_ADAPTER)
            {
                // BRIDGE_ADAPTER leaves Evo, Fly, Crypto, Beep and Extender visible.
                BtnWlink_Vox.Visibility = Visibility.Hidden;
                BtnWlink_Ape.Visibility = Visibility.Hidden;
                BtnWlink_Vision.Visibility = Visibility.Hidden;
                BtnWlink_Rem.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Form Closed
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
        }


        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // On every resize, both panels are set to their ItemHeight, which replaces the height
            // computed in Window_Loaded.
            PnlWlink.Height = PnlWlink.ItemHeight;

            PnlRs.Height = PnlRs.ItemHeight;
        }
        #endregion Form Load e chiusura


        #region Metodi


        private void Frm_SincronizzaDispositivo(object sender, EventArgs e)
        {
            // A null sender raises nothing.
            if (sender == null)
            {
                return;
            }
            // The cast requires dialogs to pass a ClsInfoPeriferica as sender. Any other type
            // throws InvalidCastException.
            ClsInfoPeriferica Device = (ClsInfoPeriferica)sender;

            AggiornamentoDati.Invoke(Device, EventArgs.Empty);

        }


        #endregion



        #region Click Buttons

        private void BtRs_Mistral_Click(object sender, RoutedEventArgs e)
        {
        }



        private void BtnWlink_Evo_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, so syncs are forwarded only while it is
            // open. The detach afterwards means the closed dialog's event no longer calls this
            // form.
            FrmWlinkSirena Frm = new FrmWlinkSirena(this.Sirene);
            Frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
            Frm.ShowDialog();
            Frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
        }

        private void BtnWlink_Vox_Click(object sender, RoutedEventArgs e)
        {
            FrmWlinkSirena Frm = new FrmWlinkSirena(this.Sirene);
            Frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
            Frm.ShowDialog();
            Frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
        }

        private void BtnWlink_Fly_Click(object sender, RoutedEventArgs e)
        {
            FrmWlinkSirena Frm = new FrmWlinkSirena(this.Sirene);
            Frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
            Frm.ShowDialog();
            Frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
        }

        private void BtnWlink_Beep_Click(object sender, RoutedEventArgs e)
        {
            FrmWlinkSirena Frm = new FrmWlinkSirena(this.Sirene);
            Frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
            Frm.ShowDialog();
            Frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
        }


        private void BtWlink_Crypto_Click(object sender, RoutedEventArgs e)
        {
            // Crypto is the only dialog that gets the Codici list.
            FrmWlinkCryptoTwin Frm = new FrmWlinkCryptoTwin(this.Codici);
            Frm.SincronizzaDispositivo += this.Frm_SincronizzaDispositivo;
            Frm.ShowDialog();
            Frm.SincronizzaDispositivo -= this.Frm_SincronizzaDispositivo;
        }

        private void BtnWlink_Vision_Click(object sender, RoutedEventArgs e)
        {
            // Vision and Ape share the Terminali list.
            FrmWlinkVision Frm = new FrmWlinkVision(this.Terminali);
            Frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
            Frm.ShowDialog();
            Frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
        }

        private void BtnWlink_Ape_Click(object sender, RoutedEventArgs e)
        {
            // The extra argument 6795 is the same number that Window_Loaded treats like an unset
            // site id.
            FrmWlinkApe Frm = new FrmWlinkApe(this.Terminali, 6795);
            Frm.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
            Frm.ShowDialog();
            Frm.SincronizzaDispositivo -= Frm_SincronizzaDispositivo;
        }

        private void BtnWlink_Extender_Click(object sender, RoutedEventArgs e)
        {
            // No list and no SincronizzaDispositivo subscription are given, so this dialog cannot
            // raise AggiornamentoDati through this form.
            FrmWlinkExtender Frm = new FrmWlinkExtender(null);
            
            Frm.ShowDialog();
        }

        private void BtnWlink_Rem_Click(object sender, RoutedEventArgs e)
        {
            // Opened the same way as the Extender dialog: null argument and no event forwarding.
            FrmWlinkRem Frm = new FrmWlinkRem(null);

            Frm.ShowDialog();
        }

        #endregion
    }
}
