/*
 * Shows the remote-control (Crypto) slots of the central unit's programming in a grid and edits
 * the output each remote key drives. SetDataToList builds the rows from prog.CodiceNumero and
 * SetGrid pushes them to the control. LoadDataFromProgramming fills the key combos and
 * DatiCorretti writes them back. A new remote enters a free slot either through a FastSync learn
 * over the USB pod, whose completion and error events are handled here, or through the TorvaVo
 * peripheral-choice dialog. Pod events are hooked on Loaded and removed on Unloaded, and the
 * handlers run their UI work through the dispatcher.
 */
using TorvaVo.Cls;
using TorvaVo;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WlinkBridgeZENLELIX.Cls;
using UsbPod;
using System;
using System.Windows.Threading;
using ClsApplication = WlinkBridgeZENLELIX.Cls.ClsApplication;

namespace WlinkBridgeZENLELIX.CtlProgrammazione {
    /// <summary>
    /// Logica di interazione per CtlPrgCrypto.xaml
    /// </summary>
    public partial class CtlPrgCrypto : UserControl {
        /// <summary>
        /// Settings instance that holds the "only programmed" filter; each toggle of the menu item
        /// saves it at once.
        /// </summary>
        readonly Properties.Settings set = new Properties.Settings();

        #region GRID CRYPTO

        /// <summary>
        /// Rows backing GridCrypto. The same instance is cleared and refilled on every rebuild, so
        /// SetGrid must refresh the grid's items to show the new contents.
        /// </summary>
        List<ClsCryptoGrid> ListCrypto = new List<ClsCryptoGrid>();

        /// <summary>
        /// One grid row per remote slot: Index is the zero-based slot in prog.CodiceNumero and
        /// NumeroSequenziale the one-based number shown.
        /// </summary>
        internal class ClsCryptoGrid {
            public int Index { get; set; }
            public int NumeroSequenziale { get { return Index + 1; } }
            /// <summary>
            /// Holds only the low 16 bits of the slot code. An empty slot (uint.MaxValue) masks to
            /// 0xFFFF, which the two properties below treat as not programmed.
            /// </summary>
            public uint IdWlink { get; set; }
            public string IdWlinkStr {
                get {
                    if (this.IdWlink == 0xFFFF)
                        return "Non programmato";
                    else
                        return this.IdWlink.ToString();
                }
            }

            /// <summary>
            /// Icon column: null for an unprogrammed slot, otherwise a new BitmapImage of the
            /// Crypto icon built on each read.
            /// </summary>
            public System.Windows.Media.Imaging.BitmapImage PresenzaCrypto {
                get {
                    if (this.IdWlink == 0xFFFF)
                        return null;

                    System.Windows.Media.Imaging.BitmapImage imgSab = new System.Windows.Media.Imaging.BitmapImage();
                    imgSab.BeginInit();
                    imgSab.UriSource = new Uri("/Img/Crypto_toon.png", UriKind.RelativeOrAbsolute);
                    imgSab.EndInit();
                    return imgSab;
                }
            }
        }

        #endregion

        public CtlPrgCrypto() {
            InitializeComponent();
        }

        /// <summary>
        /// Restores the saved filter before SetDataToList reads it, then hooks the pod events and
        /// loads the grid and the combos.
        /// </summary>
        private void CtlPrgCrypto_Loaded(object sender, RoutedEventArgs e) {
            // Impostazione filtri tabella
            this.MnVediSoloProgrammati.IsChecked = this.set.FrmCryptoVisualizzaSoloProgrammati;

            ClsApplication.Centrale.usbPod.UsbPodCompletedCp += UsbPod_UsbPodCompletedCp;

            ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;

            SetDataToList();

            SetGrid();

            LoadDataFromProgramming();
        }

        /// <summary>
        /// Detaches the same three handlers added on Loaded, so the shared pod stops calling into
        /// this control once it is removed.
        /// </summary>
        private void Grid_Unloaded(object sender, RoutedEventArgs e) {
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp -= UsbPod_UsbPodCompletedCp;

            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
        }

        /// <summary>
        /// Full refresh from the programming, covering the grid rows and the key combos; the dialog
        /// and FastSync handlers call it after they change a slot.
        /// </summary>
        public void ReloadData() {
            SetDataToList();
            SetGrid();
            LoadDataFromProgramming();
        }

        /// <summary>
        /// Raised by the pod when a programming transfer completes, so the work is marshalled to
        /// the UI thread. Only the grid is rebuilt; the combos keep their current selection.
        /// </summary>
        private void UsbPod_UsbPodCompletedCp(object sender, EventArgs e) {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate () {
                // Ricarico dati griglia
                SetDataToList();
                SetGrid();
            });
        }

        /// <summary>
        /// Walks every slot from 0 to MaxTelecomandi-1. With the filter on, a slot equal to
        /// uint.MaxValue is skipped, so row positions stop matching slot numbers; Index still keeps
        /// the real slot.
        /// </summary>
        private void SetDataToList() {
            ListCrypto.Clear();

            for (int nIdx = 0; nIdx < ClsApplication.Centrale.MaxTelecomandi; nIdx++) {
                bool Visualizza = true;
                if (this.MnVediSoloProgrammati.IsChecked) {
                    Visualizza = ClsApplication.Centrale.prog.CodiceNumero[nIdx] != uint.MaxValue;
                }

                if (Visualizza) {
                    ClsCryptoGrid cryptoGrid = new ClsCryptoGrid();
                    cryptoGrid.Index = nIdx;
                    cryptoGrid.IdWlink = ClsApplication.Centrale.prog.CodiceNumero[nIdx] & 0xffff;
                    ListCrypto.Add(cryptoGrid);
                }
            }
        }

        /// <summary>
        /// Reassigning the same list does not make the grid read it again, so Items.Refresh
        /// regenerates the rows.
        /// </summary>
        private void SetGrid() {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate () {
                GridCrypto.DataContext = ListCrypto;
                GridCrypto.ItemsSource = ListCrypto;

                GridCrypto.Items.Refresh();
            });
        }

        /// <summary>
        /// Each combo index is the output number stored for that key. If an assignment throws, the
        /// exception is swallowed and the combos after it are left unchanged.
        /// </summary>
        private void LoadDataFromProgramming() {
            try {
                // Funzione tasti
                ComboUscitaON.SelectedIndex = (int)ClsApplication.Centrale.prog.UscitaOn;
                ComboUscitaOFF.SelectedIndex = (int)ClsApplication.Centrale.prog.UscitaOff;
                ComboUscitaP1.SelectedIndex = (int)ClsApplication.Centrale.prog.UscitaP1;
                ComboUscitaP2.SelectedIndex = (int)ClsApplication.Centrale.prog.UscitaP2;
                ComboUscitaQuestion.SelectedIndex = (int)ClsApplication.Centrale.prog.UscitaQuestion;
                ComboUscitaPanico.SelectedIndex = (int)ClsApplication.Centrale.prog.UscitaPanico;
            } catch (Exception) {
                //Ignore Exception
            }
        }

        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e) {
            this.BtFiltroTabella.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Saves the filter and rebuilds the grid; the Unchecked handler below does the same with
        /// false.
        /// </summary>
        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e) {
            this.set.FrmCryptoVisualizzaSoloProgrammati = true;
            this.set.Save();

            SetDataToList();
            SetGrid();
        }

        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e) {
            this.set.FrmCryptoVisualizzaSoloProgrammati = false;
            this.set.Save();

            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// Acts only on the selected row; with nothing selected nothing changes.
        /// </summary>
        private void BtReset_Click(object sender, RoutedEventArgs e) {
            ClsCryptoGrid selCrypto = this.GridCrypto.SelectedItem as ClsCryptoGrid;
            if (selCrypto == null)
                return;
            ResetDefault(selCrypto.Index);

            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// Marks the slot empty by writing uint.MaxValue, the value SetDataToList filters out and
        /// the grid shows as "Non programmato". Exceptions, such as an index out of range, are
        /// ignored.
        /// </summary>
        private void ResetDefault(int indexCrypto) {
            try {
                int ndxCodice = indexCrypto;
                ClsApplication.Centrale.prog.CodiceNumero[ndxCodice] = uint.MaxValue;
            } catch (Exception) {
                //Ignore Exception
            }
        }

        //Test che i dati inseriti siano corretti
        public bool DatiCorretti() {

            // Copies each combo's selected index back into prog as the output of that key, then
            // returns true.
            ClsApplication.Centrale.prog.UscitaOn = (byte)ComboUscitaON.SelectedIndex;
            ClsApplication.Centrale.prog.UscitaOff = (byte)ComboUscitaOFF.SelectedIndex;
            ClsApplication.Centrale.prog.UscitaP1 = (byte)ComboUscitaP1.SelectedIndex;
            ClsApplication.Centrale.prog.UscitaP2 = (byte)ComboUscitaP2.SelectedIndex;
            ClsApplication.Centrale.prog.UscitaQuestion = (byte)ComboUscitaQuestion.SelectedIndex;
            ClsApplication.Centrale.prog.UscitaPanico = (byte)ComboUscitaPanico.SelectedIndex;

            return true;
        }

        #region Eventi bottoni

        /// <summary>
        /// Starts a remote learn for the programmed site code. FastSyncCompleted or FastSyncError
        /// hides the progress shown here when the pod reports back.
        /// </summary>
        private void BtFastSync_Click(object sender, RoutedEventArgs e) {
            ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
            ClsApplication.Centrale.usbPod.FastSync(ClsApplication.Centrale.prog.WlinkSiteCode, ClsUsbPod.EnumFastSyncType.FAST_SYNC_REMOTE, false);
        }

        /// <summary>
        /// Hides the progress first. A null sender gets a generic message; otherwise sender is the
        /// pod command data and its Error text is appended.
        /// </summary>
        private void UsbPod_FastSyncError(object sender, EventArgs e) {
            App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate () {
                ClsApplication.HideProgress();
            });

            if (sender == null)
                App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate () {
                    ClsApplication.ShowMessage("Errore FastSync", false);
                });
            else {
                ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;
                App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate () {
                    ClsApplication.ShowMessage("Errore FastSync: " + data.Error, false);
                });
            }
        }

        /// <summary>
        /// A null sender is ignored.
        /// </summary>
        private void UsbPod_FastSyncCompleted(object sender, EventArgs e) {
            if (sender == null)
                return;

            //Info radiocomando sequenza 0
            uint[] data = (uint[])((ClsUsbPod.UsbPodCmdData)sender).ReturnValue;
            // ReturnValue holds the learned remote: element 0 is its code and element 1 its
            // synchro word.
            uint codice = (uint)data[0];
            uint synchroValue = (uint)data[1];


            // Controllo se il dispositivo non è già stato memorizzato
            bool Found = ClsApplication.RadiocomandoPresente(codice);
            // A code already stored in a slot is rejected before any slot is taken.
            if (Found) {
                //Dispositivo già memorizzato
                App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate () {
                    ClsApplication.HideProgress();
                    ClsApplication.ShowMessage("Dispositivo già utilizzato", false);
                });
                return;
            }

            //Cerco liscia libera
            int UsrFree = ClsApplication.GetIndexCodiceLibero();
            // GetIndexCodiceLibero returns -1 when no slot is free; then nothing is stored, but
            // the grid is still reloaded below. newSynchro marks that this slot's synchro word was
            // set here.
            if (UsrFree > -1) //Se lista libera
            {
                ClsApplication.Centrale.prog.CodiceNumero[UsrFree] = codice;
                ClsApplication.Centrale.cryptoSynchro[UsrFree].SynchroWord = synchroValue;
                ClsApplication.Centrale.cryptoSynchro[UsrFree].newSynchro = true;
            }


            App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate () {
                ClsApplication.HideProgress();

                ReloadData();
            });

            // Slot number shown is one-based; with no free slot UsrFree is -1 and no message is
            // shown.
            if (UsrFree < 0) return; // nessuno slot libero
            // For example, a free slot at index 3 produces the message "Crypto 4".
            string Deposito = (UsrFree + 1).ToString();

            App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate () {
                ClsApplication.ShowMessage("FastSync completato: Crypto " + Deposito, false);
            });
        }

        /// <summary>
        /// Copies the theme, the Wlink site code and the extender count into the TorvaVo library's
        /// static settings, so the dialog opened next works on this central's values.
        /// </summary>
        private void InitConfigPeriferiche() {
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);

            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.WlinkSiteCode;
            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.WlinkSiteCode;

            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;
        }

        /// <summary>
        /// The dialog is modal and gets one entry per slot. Its update event is hooked only while
        /// it is open, and each event applies one choice through FrmP_AggiornamentoDati.
        /// </summary>
        private void BtSceltaPeriferica(object sender, RoutedEventArgs e) {
            InitConfigPeriferiche();
            FrmSceltaPerifericaVarie frmP = new FrmSceltaPerifericaVarie(TorvaVo.FrmSceltaPerifericaVarie.TipoPerifericaScelta.REMOTE) {
                Codici = GetListCodiciUtente()
            };
            frmP.AggiornamentoDati += FrmP_AggiornamentoDati;
            frmP.ShowDialog();
            frmP.AggiornamentoDati -= FrmP_AggiornamentoDati;
        }

        /// <summary>
        /// Unlike the grid, this lists every slot, ignores the filter and keeps the full unmasked
        /// code. Names are one-based, so index 0 is "Crypto 1".
        /// </summary>
        private List<ClsInfoPeriferica> GetListCodiciUtente() {
            List<ClsInfoPeriferica> listCodiciCrypto = new List<ClsInfoPeriferica>();
            for (int nIdx = 0; nIdx < ClsApplication.Centrale.MaxTelecomandi; nIdx++) {
                ClsInfoPeriferica infoPeriferica = new ClsInfoPeriferica();
                infoPeriferica.index = nIdx;
                infoPeriferica.TipoPeriferica = ClsInfoPeriferica.EnumTipoFunzioneRadio.UTENTE_WLINK;
                infoPeriferica.Nome = "Crypto " + (nIdx + 1).ToString();
                // The window tells a free slot (0 or uint.MaxValue) from a taken one by its code.
                infoPeriferica.Codice = ClsApplication.Centrale.prog.CodiceNumero[nIdx];
                listCodiciCrypto.Add(infoPeriferica);
            }
            return listCodiciCrypto;
        }

        /// <summary>
        /// Sender is the chosen entry. Only a UTENTE_WLINK entry writes its code and synchro word
        /// into the slot at its index, and a null sender shows an error. The page is reloaded in
        /// every case.
        /// </summary>
        private void FrmP_AggiornamentoDati(object sender, EventArgs e) {
            App.Current.Dispatcher.Invoke((Action)delegate () {
                ClsInfoPeriferica itemSel = sender as ClsInfoPeriferica;
                if (itemSel != null) {
                    if (itemSel.TipoPeriferica == ClsInfoPeriferica.EnumTipoFunzioneRadio.UTENTE_WLINK) {
                        ClsApplication.Centrale.prog.CodiceNumero[itemSel.index] = itemSel.Codice;
                        ClsApplication.Centrale.cryptoSynchro[itemSel.index].SynchroWord = itemSel.SynchroValue;
                        ClsApplication.Centrale.cryptoSynchro[itemSel.index].newSynchro = true;
                    }
                } else
                    ClsApplication.ShowMessage("Errore sincronizzazione dispositivo", false);

                ReloadData();
            });
        }
        #endregion

    }
}
