/*
 * Lists the user's cloud-registered panels as cards, shows the details and a QR image of the
 * selected one, and lets the user add, remove or refresh panels. On load it logs in with the
 * stored credentials. A successful login requests the panel list, and the list result builds the
 * cards and then starts the connection checks, whose events update each card's state. The panel
 * list in cloudManager.mCentrali and the cards in FlexPanel are the shared state: cards carry only
 * a UID, and details are looked up again in the list. Manager handlers do their UI work through
 * the application Dispatcher, which works from any thread.
 */
using RallaDex.Cls;
using RallaDex.Ctl;
using RallaDex.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RallaDex
{
    /// <summary>
    /// Logica di interazione per FrmCentraliCloud.xaml
    /// </summary>
    public partial class FrmCentraliCloud : Window
    {
        private ICollection<object> myCollection = null;
        // Settings ZENLELIX
        Settings set = new Settings();

        // Oggetto gestione ZENLELIX Cloud
        private ClsZENLELIXCloudManager cloudManager = null;

        /// <summary>
        /// One manager per window; its handlers are attached here, before Window_Loaded starts the
        /// login, so no result event can arrive unhandled.
        /// </summary>
        public FrmCentraliCloud()
        {
            InitializeComponent();
            // Inizializzazione Oggetti e Eventi specifici del Form
            cloudManager = new ClsZENLELIXCloudManager();
            cloudManager.LoginError += new EventHandler(CloudManager_LoginError);
            cloudManager.LoginResult += new EventHandler(CloudManager_LoginResult);
            cloudManager.CentraliResult += new EventHandler(CloudManager_CentraliResult);
            cloudManager.StatoConnessione += new EventHandler(CloudManager_StatoConnessione);
            cloudManager.RequestError += new EventHandler(CloudManager_RequestError);
            cloudManager.CentraleCancellata += new EventHandler(CloudManager_CentraleCancellata);
        }

        // Evento di quando il Form viene caricato (prima di tutto il resto della procedura)!
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The indicator stays on until CloudManager_LoginResult or CloudManager_LoginError
            // switches it off.
            ShowActivityIndicator(true);
            cloudManager.LoginToCloud(set.CloudUsername, set.CloudPassword);
            // Collego gli eventi statici al metodo
            Lang.LinguaModificata += new EventHandler(Lang_LinguaModificata);
            // Imposto il valore dei controlli
            ImpostaMessaggi();
        }

        /// <summary>
        /// Effettua un refresh dei testi utilizzati in Form con la collection aggiornata
        /// </summary>
        private void Lang_LinguaModificata(object sender, EventArgs e)
        {
            Console.WriteLine(Lang.LinguaCorrente);
            ImpostaMessaggi();
        }

        /// <summary>
        /// Imposta tutti i messaggi correnti
        /// </summary>
        private void ImpostaMessaggi()
        {
        }

        /// <summary>
        /// Mostra o nasconde il Loading Indicator
        /// </summary>
        /// <param name="visible">true per mostrare l'indicatore</param>
        private void ShowActivityIndicator(bool visible)
        {
            App.Current.Dispatcher.Invoke((Action)(() =>
            {
                LoadingIndicator.IsActive = visible;
            }));
        }

        /// <summary>
        /// Every keystroke re-filters the cards, so the list is rebuilt as the user types.
        /// </summary>
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            VisualizzaControlli();
        }

        private void BtAggiorna_Click(object sender, RoutedEventArgs e)
        {
            // A positive UserID is taken as a completed login; before that, the refresh does
            // nothing.
            if (cloudManager.UserID > 0)
            {
                ShowActivityIndicator(true);
                cloudManager.ListaCentrali();
            }
        }

        private void VisualizzaControlli()
        {
            // Upper-casing both the filter and the names makes the match case-insensitive, and an
            // empty filter matches every name because Contains("") is true.
            string FilterTXT = TxtSearch.Text.ToUpper();
            //se ho dei controlli già presenti ed il filtro è vuoto, allora non visualizzo nuovamente i controlli
            if (FlexPanel.Children.Count != cloudManager.mCentrali.Count || FilterTXT != "")
            {
                // Rebuilding drops every old card, so any selection is lost. For example, with 5
                // panels, 5 cards and an empty filter nothing is redone; typing "AB" rebuilds and
                // keeps only the names containing "AB".
                FlexPanel.Children.Clear();
                foreach (ClsZENLELIXCloudManager.structCentrale strutt in cloudManager.mCentrali)
                {
                    if (strutt.Nome.ToUpper().Contains(FilterTXT))
                    {
                        // Controllo campi da ricercare
                        CtlCentraleCloud MyCtl = new CtlCentraleCloud(strutt.Nome, strutt.UID);
                        // The card shows the state the list reported; later changes come through
                        // CloudManager_StatoConnessione.
                        MyCtl.ImpostaStato((byte)strutt.ConnectionStatus);
                        // Each card reports clicks to Ctl_CtlSelezione, which keeps the selection
                        // to a single card.
                        MyCtl.CtlSelezione += new EventHandler(Ctl_CtlSelezione);
                        FlexPanel.Children.Add(MyCtl);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search of the panel list by UID. An unknown UID yields a default-constructed
        /// structCentrale, so the detail fields get its default values.
        /// </summary>
        private ClsZENLELIXCloudManager.structCentrale getCentrale(string UID)
        {
            foreach (ClsZENLELIXCloudManager.structCentrale s in cloudManager.mCentrali)
            {
                if (s.UID == UID)
                {
                    return s;
                }
            }
            return new ClsZENLELIXCloudManager.structCentrale();
        }

        #region [ Eventi gestione ZENLELIX Cloud Manager ]

        private void CloudManager_LoginError(object? sender, EventArgs e)
        {
            ShowActivityIndicator(false);
            // The text comes from the Lang message table, so it follows the current language.
            string ErrMsg = Lang.Messaggio(509);
            _ = MessageBox.Show(ErrMsg, "ZENLELIX Cloud", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void CloudManager_RequestError(object? sender, EventArgs e)
        {
            ShowActivityIndicator(false);
            App.Current.Dispatcher.Invoke((Action)(() => MessageBox.Show("ZENLELIX Cloud non raggiungibile", "ZENLELIX Cloud", MessageBoxButton.OK, MessageBoxImage.Warning)));
        }

        private void CloudManager_CentraleCancellata(object? sender, EventArgs e)
        {
            ShowActivityIndicator(false);
            // The list is reloaded only when the manager reports that the deletion succeeded; the
            // reload runs on the UI thread because it reads and rebuilds controls.
            if (cloudManager.CentraleCancellataOk)
                App.Current.Dispatcher.Invoke((Action)(() => BtAggiorna_Click(this, null)));
        }

        private void CloudManager_LoginResult(object? sender, EventArgs e)
        {
            ShowActivityIndicator(false);
            // The indicator goes off and back on here: the login step is over and the list request
            // now starts, and CloudManager_CentraliResult switches it off again.
            if (cloudManager.UserID > 0)
            {
                ShowActivityIndicator(true);
                cloudManager.ListaCentrali();
            }
        }

        private void CloudManager_CentraliResult(object? sender, EventArgs e)
        {
            ShowActivityIndicator(false);
            App.Current.Dispatcher.Invoke((Action)(() =>
            {
                // Invoke is synchronous, so the cards exist before the connection check below
                // starts and sends state events.
                VisualizzaControlli();
            }));
            cloudManager.AvviaCheckConnessione();
        }

        private void CloudManager_StatoConnessione(object? sender, EventArgs e)
        {
            // Only MyArgs carries a UID and a state; events with other arguments are ignored.
            if (e is ClsZENLELIXCloudManager.MyArgs ea)
            {
                App.Current.Dispatcher.Invoke((Action)(() =>
                {
                    for (int i = 0; i < FlexPanel.Children.Count; i++)
                    {
                        // The cast holds because VisualizzaControlli only adds CtlCentraleCloud
                        // cards to the panel.
                        CtlCentraleCloud ctlCentrale = (CtlCentraleCloud)FlexPanel.Children[i];
                        // The first card with the matching UID gets the new state; a UID that has
                        // no card, for example one hidden by the search filter, changes nothing.
                        if (ctlCentrale.UID == ea.UID)
                        {
                            ctlCentrale.ImpostaStato((byte)ea.Stato);
                            break;
                        }
                    }
                }));
            }
        }

        #endregion

        // Clicco il Flexpanel
        private void FlexPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Controllo l'esatta posizione del Click dell'utente
            if (!ReferenceEquals(e.OriginalSource, sender))
            {
                // Clicks inside a card bubble up with a card element as source, so only a click on
                // the bare panel background clears the selection.
                return;
            }
            // Cliccato su Background del Panel
            foreach (CtlCentraleCloud MyCtlCentrale in FlexPanel.Children)
            {
                if (MyCtlCentrale.Selezionato)
                {
                    MyCtlCentrale.Deseleziona();
                }
            }
            // With no card selected, the detail fields and the QR image are emptied as well.
            TxtNome.Text = "";
            TxtUID.Text = "";
            TxtCheckPassword.Text = "";
            TxtPushSuffix.Text = "";
            ImgQr.Source = null;
        }

        // Click su controllo
        void Ctl_CtlSelezione(object? sender, EventArgs e)
        {
            foreach (CtlCentraleCloud MyCtlCentrale in FlexPanel.Children)
            {
                ClsZENLELIXCloudManager.structCentrale Strutt;
                // Any other card that is still selected is deselected, so at most one card stays
                // selected.
                if (MyCtlCentrale.Selezionato && !ReferenceEquals(MyCtlCentrale, sender))
                {
                    MyCtlCentrale.Deseleziona();
                }
                // The details are filled only if the clicked card ended up selected; a card that
                // was just toggled off leaves the previous fields as they are.
                if (MyCtlCentrale.Selezionato && ReferenceEquals(MyCtlCentrale, sender))
                {
                    Strutt = getCentrale(MyCtlCentrale.UID);
                    TxtNome.Text = Strutt.Nome;
                    TxtUID.Text = Strutt.UID;
                    TxtCheckPassword.Text = Strutt.CheckPassword;
                    TxtPushSuffix.Text = Strutt.PushSuffix;

                    // The payload joins tagged fields with no separator: UID "A1", name "Casa",
                    // password "x" and suffix "k" give "UID:A1NAM:CasaPSW:xKEY:k".
                    string QrCode = "UID:" + Strutt.UID + "NAM:" + Strutt.Nome + "PSW:" + Strutt.CheckPassword + "KEY:" + Strutt.PushSuffix;
                    ImgQr.Source = ClsApplication.GeneraQRCode(QrCode);
                }
            }
        }

        private void BtNuovaCentrale_Click(object sender, RoutedEventArgs e)
        {
            // Blocks until the registration window closes. The cards are reloaded when a panel
            // was added.
            Window MyFrm = new FrmRegistraCentrale(ref cloudManager);
            if (MyFrm.ShowDialog() == true)
                BtAggiorna_Click(sender, e);
        }

        /// <summary>
        /// Removes the selected panel from the user's cloud, after confirmation.
        /// </summary>
        private void BtCancella_Click(object sender, RoutedEventArgs e)
        {
            // Because of the short-circuit, the confirmation appears only for a selected card. The
            // first confirmed card is deleted and the loop ends, and the indicator stays on until
            // CloudManager_CentraleCancellata.
            foreach (CtlCentraleCloud MyCtlCentrale in FlexPanel.Children)
            {
                if (MyCtlCentrale.Selezionato && MessageBox.Show("Togliere la centrale " + MyCtlCentrale.UID + " dal cloud?", "ZENLELIX Cloud", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ShowActivityIndicator(true);
                    cloudManager.CancellaCentrale(MyCtlCentrale.UID);
                    return;
                }
            }
        }
    }
}
