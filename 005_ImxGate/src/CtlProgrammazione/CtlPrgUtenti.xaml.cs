/*
 * Shows the control unit's user-code slots in a data grid and lets the operator edit, reset, add
 * or radio-learn them. SetDataToList copies slot values from the shared
 * ClsApplication.Centrale.prog arrays into ClsUtenteGrid rows, and SetGrid binds those rows to the
 * grid; every change path ends by calling the two in that order. Writes go straight into the
 * shared arrays, from edit dialogs, ResetDefault, a USB pod FastSync result or the peripheral
 * chooser. External events are subscribed on Loaded, removed on Unloaded, and marshalled to the UI
 * thread because SetDataToList reads a menu check state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ImxGate.Cls;
using ImxGate.Properties;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgUtenti.xaml
    /// </summary>
    public partial class CtlPrgUtenti : UserControl
    {

        /// <summary>
        /// Persisted user settings; only the "show programmed only" flag is read here, and it is
        /// saved each time the menu toggles it.
        /// </summary>
        private Settings set = new Settings();

        /// <summary>
        /// Row list reused as the grid's ItemsSource; SetDataToList clears and refills this same
        /// instance rather than replacing it.
        /// </summary>
        private List<ClsUtenteGrid> ListUtenti = new List<ClsUtenteGrid>();
        public CtlPrgUtenti()
        {
            InitializeComponent();

            ListUtenti = new List<ClsUtenteGrid>();
        }

        private void CtlPrgUtenti_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the last filter choice before the first list build, so SetDataToList
            // filters from the start.
            MnVediSoloProgrammati.IsChecked = set.FrmUtentiVisualizzaSoloProgrammati;

            // Handlers added here are removed in Grid_Unloaded; keep the two lists matched so a
            // reloaded control does not react twice to one event.
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;

            ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;

            SetDataToList();
            SetGrid();

            // In easy mode the allowed-days column is hidden.
            if (ClsApplication.EASY_MODE)
            {
                ColGiorniPermesso.Visibility = Visibility.Collapsed;
            }
            else
            {
                ColGiorniPermesso.Visibility = Visibility.Visible;
            }
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;

            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
        }

        /// <summary>
        /// Rebuilds the rows and rebinds the grid; callers must be on the UI thread, because
        /// SetDataToList reads the menu state.
        /// </summary>
        public void ReloadData()
        {
            SetDataToList();
            SetGrid();
        }

        #region Eventi Programmazione

        private void Centrale_ProgrammingRequestEvent(object? sender, EventArgs e)
        {
            // The event can be raised off the UI thread, and SetDataToList reads
            // MnVediSoloProgrammati, so the whole rebuild runs through the dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetDataToList();
                SetGrid();
            }));
        }

        #endregion

        #region Gestione Finestre

        /// <summary>
        /// Builds one row per slot from 0 to MaxUtenti - 1, reading name, code, access levels,
        /// groups and allowed days at that index. A code of uint.MaxValue marks an unprogrammed
        /// slot; with the filter on, those slots are skipped, so row order stays by slot but Index
        /// can jump (e.g. slots 0 and 3 only).
        /// </summary>
        private void SetDataToList()
        {
            ListUtenti.Clear();

            for (int i = 0; i < ClsApplication.Centrale.MaxUtenti; i++)
            {
                bool add = true;
                if (MnVediSoloProgrammati.IsChecked)
                {
                    add = ClsApplication.Centrale.prog.PrgCodiceNumero[i] != uint.MaxValue;
                }

                if (add)
                {
                    ClsUtenteGrid u = new ClsUtenteGrid();

                    u.Index = i;

                    u.Numero = ClsApplication.Centrale.prog.PrgCodiceNumero[i];
                    u.Nome = ClsApplication.GetCodiceName(i);
                    u.LivelliAccesso = ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[i];
                    u.Gruppi = ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[i];
                    u.GiorniPermesso = ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[i];

                    ListUtenti.Add(u);
                }
            }
        }

        /// <summary>
        /// Assigning the same list instance to ItemsSource does not make the grid re-read it, and
        /// List&lt;T&gt; sends no change notices, so Items.Refresh is what shows the rebuilt rows.
        /// </summary>
        private void SetGrid()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                GridCanali.DataContext = ListUtenti;
                GridCanali.ItemsSource = ListUtenti;
                GridCanali.Items.Refresh();
            }));

        }

        private void GridUtenti_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Rows carry their slot Index, which stays correct even when the filter hides other
            // slots.
            ClsUtenteGrid? u = (ClsUtenteGrid?)GridCanali.SelectedItem;

            if (u == null)
                return;

            AperturaFinestraUtente(u.Index);
        }

        /// <summary>
        /// Opens the simple or the full edit dialog depending on easy mode, and rebuilds the grid
        /// only when the dialog returns true.
        /// </summary>
        private void AperturaFinestraUtente(int indexUtente)
        {
            if (ClsApplication.EASY_MODE)
            {
                FormProgrammazioni.FrmUtente f = new FormProgrammazioni.FrmUtente(indexUtente);

                if (f.ShowDialog() == true)
                {
                    SetDataToList();
                    SetGrid();
                }
            }
            else
            {
                FormProgrammazioni.FrmUtenteFull f = new FormProgrammazioni.FrmUtenteFull(indexUtente);

                if (f.ShowDialog() == true)
                {
                    SetDataToList();
                    SetGrid();
                }
            }
        }

        #endregion

        #region Azioni Utente
        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            // The filter button has no action of its own; it only opens its context menu.
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Saves the flag at once so the choice survives a restart, then rebuilds with the filter
        /// on.
        /// </summary>
        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
        {
            set.FrmUtentiVisualizzaSoloProgrammati = true;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
        {
            set.FrmUtentiVisualizzaSoloProgrammati = false;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// Resets the selected slot to defaults and refreshes; with no selection it does nothing.
        /// </summary>
        private void BtReset_Click(object sender, RoutedEventArgs e)
        {
            ClsUtenteGrid? u = (ClsUtenteGrid?)GridCanali.SelectedItem;

            if (u == null)
                return;

            ResetDefault(u.Index);

            SetDataToList();
            SetGrid();
        }

        private void BtAdd_Click(object sender, RoutedEventArgs e)
        {
            // GetIndexCodiceLibero returns -1 when no slot is free, and then no dialog opens.
            int Index = ClsApplication.GetIndexCodiceLibero();

            if (Index == -1)
                return;

            AperturaFinestraUtente(Index);
        }

        /// <summary>
        /// Writes a fixed set of default values into every per-slot array at the given index,
        /// including a code of uint.MaxValue so the slot counts as unprogrammed. The default name
        /// is built from the 1-based number and passed through AdjustStringLength with 16: index 4
        /// gives "Utente 5". Any exception is logged and not rethrown, so arrays written before the
        /// failing step keep their new values.
        /// </summary>
        private void ResetDefault(int indexUtente)
        {
            try
            {
                int UsrFree = indexUtente;

                ClsApplication.SetCodiceName(UsrFree, ClsApplication.AdjustStringLength("Utente " + (UsrFree + 1).ToString(), 16, true));
                ClsApplication.Centrale.prog.PrgCodiceNumero[UsrFree] = uint.MaxValue;
                ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[UsrFree] = 3;
                ClsApplication.Centrale.prog.PrgCodiceAbbinamentoGruppi[UsrFree] = 3;
                ClsApplication.Centrale.prog.PrgCodiceUscite[UsrFree] = 0;
                ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[UsrFree] = 0b11111111;
                ClsApplication.Centrale.prog.PrgCodiceGiorniBlocco[UsrFree] = 0;
                ClsApplication.Centrale.prog.PrgCodiceAttivoDa[UsrFree] = 65535;
                ClsApplication.Centrale.prog.PrgCodiceAttivoA[UsrFree] = 65535;
                ClsApplication.Centrale.prog.PrgCodiceGruppiParziale1[UsrFree] = 1;
                ClsApplication.Centrale.prog.PrgCodiceGruppiParziale2[UsrFree] = 0;
                ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale1[UsrFree] = 0;
                ClsApplication.Centrale.prog.PrgCodiceUscitaTastoParziale2[UsrFree] = 0;
                ClsApplication.Centrale.prog.PrgCodiceFlags[UsrFree] = 0;
            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile("Codici Utente", "ResetDefault", Convert.ToString(indexUtente), ex.Message, false);
            }
        }

        private void BtFastSync_Click(object sender, RoutedEventArgs e)
        {
            // Only starts the learning run; the progress window stays open until FastSyncCompleted
            // or FastSyncError hides it.
            ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
            ClsApplication.Centrale.usbPod.FastSync(ClsApplication.Centrale.prog.PrgWlinkSiteCode, UsbPod.ClsUsbPod.EnumFastSyncType.FAST_SYNC_REMOTE, false);
        }

        /// <summary>
        /// Hides progress, then reports the error; when the sender is a UsbPodCmdData its Error
        /// value is added to the message, otherwise a generic text is shown.
        /// </summary>
        private void UsbPod_FastSyncError(object? sender, EventArgs e)
        {

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClsApplication.HideProgress();
            }));

            if (sender == null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ClsApplication.ShowMessage("Errore FastSync", false);
                }));
                return;
            }


            UsbPod.ClsUsbPod.UsbPodCmdData data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClsApplication.ShowMessage("Errore FastSync: " + data.Error.ToString(), false);
            }));
        }

        /// <summary>
        /// Codice sincronizzato, assegnare ad un codice libero
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UsbPod_FastSyncCompleted(object? sender, EventArgs e)
        {
            // A null sender returns without hiding the progress window.
            if (sender == null)
                return;

            UsbPod.ClsUsbPod.UsbPodCmdData data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;

            // The result is expected as a uint array with the device code at [0] and its synchro
            // word at [1].
            uint[] ar = (uint[])data.ReturnValue;

            uint Codice = ar[0];
            uint Synchro = ar[1];


            // A device code already stored in some slot is refused, so the same remote is never
            // written to two slots.
            if (ClsApplication.RadiocomandoPresente(Codice))
            {
                //Codice già programmato in centrale
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ClsApplication.HideProgress();
                    ClsApplication.ShowMessage("Dispositivo già utilizzato", false);
                }));
                return;
            }

            // If no slot is free, nothing is written; the dispatcher block below still hides
            // progress and reloads but shows no message.
            int UsrFree = ClsApplication.GetIndexCodiceLibero();

            if (UsrFree > -1)
            {

                ClsApplication.Centrale.prog.PrgCodiceNumero[UsrFree] = Codice;

                // Keeps only the low 24 bits of the access level, then sets 0x80000 << 10, which
                // is 0x20000000 (bit 29); e.g. 0xFF000003 becomes 0x20000003.
                ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[UsrFree] &= 0x0FFFFFF;
                ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[UsrFree] |= 0x80000 << 10;

                // The synchro word is stored for the same slot and flagged as new.
                ClsApplication.Centrale.cryptoSynchro[UsrFree].SynchroWord = Synchro;
                ClsApplication.Centrale.cryptoSynchro[UsrFree].newSynchro = true;
            }

            // Runs on the UI thread because ReloadData reads the menu state and the name is shown
            // in a message box.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClsApplication.HideProgress();

                ReloadData();

                if (UsrFree < 0) return; // nessuno slot libero
                string UsrName = ClsApplication.GetCodiceName(UsrFree);

                ClsApplication.ShowMessage("FastSync completato: " + UsrName, false);
            }));
            }
        #endregion

        #region Programmazione Complessiva

        /// <summary>
        /// Copies theme, Wlink site code, extender count and NumIplus into TorvaVo's static
        /// ClsApplication; BtSceltaPeriferica calls this before creating its dialog so the dialog
        /// sees current values.
        /// </summary>
        private void InitConfigPeriferiche()
        {
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);

            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.PrgWlinkSiteCode;

            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.PrgWlinkSiteCode;

            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;

            TorvaVo.Cls.ClsApplication.NumIplus = ClsApplication.Centrale.head.NumIplus;
        }

        private void BtSceltaPeriferica(object sender, RoutedEventArgs e)
        {
            InitConfigPeriferiche();

            // Opens the peripheral chooser in REMOTE mode with the list of all user slots.
            TorvaVo.FrmSceltaPerifericaVarie f = new TorvaVo.FrmSceltaPerifericaVarie(TorvaVo.FrmSceltaPerifericaVarie.TipoPerifericaScelta.REMOTE);

            f.Codici = GetListCodiciUtente();

            // The handler is attached only while the modal dialog is open and detached once
            // ShowDialog returns.
            f.AggiornamentoDati += FrmP_AggiornamentoDati;

            f.ShowDialog();

            f.AggiornamentoDati -= FrmP_AggiornamentoDati;
        }

        /// <summary>
        /// Returns one entry for every slot, programmed or not; unprogrammed slots carry a code of
        /// uint.MaxValue.
        /// </summary>
        private List<TorvaVo.Cls.ClsInfoPeriferica> GetListCodiciUtente()
        {
            List<TorvaVo.Cls.ClsInfoPeriferica> list = new List<TorvaVo.Cls.ClsInfoPeriferica>();

            for (int i = 0; i < ClsApplication.Centrale.MaxUtenti; i++)
            {
                TorvaVo.Cls.ClsInfoPeriferica p = new TorvaVo.Cls.ClsInfoPeriferica();

                p.index = i;
                p.TipoPeriferica = TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.UTENTE_WLINK;
                p.Nome = ClsApplication.GetCodiceName(i);
                p.Codice = ClsApplication.Centrale.prog.PrgCodiceNumero[i];

                list.Add(p);
            }

            return list;
        }

        /// <summary>
        /// The sender is the chosen peripheral; null means the device sync failed. Only
        /// UTENTE_WLINK entries are written, using the same code, access-level bit and synchro
        /// steps as FastSyncCompleted; other types change nothing, but the grid is reloaded in
        /// every case.
        /// </summary>
        private void FrmP_AggiornamentoDati(object? sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TorvaVo.Cls.ClsInfoPeriferica? p = (TorvaVo.Cls.ClsInfoPeriferica?)sender;

                if (p != null)
                {
                    if (p.TipoPeriferica == TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.UTENTE_WLINK)
                    {
                        ClsApplication.Centrale.prog.PrgCodiceNumero[p.index] = p.Codice;
                        ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[p.index] &= 0x0FFFFFF;
                        ClsApplication.Centrale.prog.PrgCodiceLivelloAccesso[p.index] |= 0x80000 << 10;

                        ClsApplication.Centrale.cryptoSynchro[p.index].SynchroWord = p.SynchroValue;
                        ClsApplication.Centrale.cryptoSynchro[p.index].newSynchro = true;
                    }
                }
                else
                {
                    ClsApplication.ShowMessage("Errore sincronizzazione dispositivo", false);
                }

                ReloadData();
            }));
        }
        #endregion

        /// <summary>
        /// Grid row: a snapshot of one slot's values taken in SetDataToList, plus computed text and
        /// image properties the grid binds to.
        /// </summary>
        internal class ClsUtenteGrid
        {
            public int Index { get; set; }
            /// <summary>
            /// 1-based slot number shown to the user: Index 4 shows as 5.
            /// </summary>
            public int NumeroSequenziale
            {
                get
                {
                    return Index + 1;
                }
            }

            public uint Numero { get; set; }
            public string? Nome { get; set; }
            public uint LivelliAccesso { get; set; }
            public byte Gruppi { get; set; }
            public uint Abilitazioni { get; set; }
            public byte GiorniPermesso { get; set; }

            public string StringGruppi
            {
                get
                {
                    return ClsApplication.GetGruppiString(Gruppi, false);
                }
            }

            /// <summary>
            /// In easy mode, names a preset when all of its bits are set, tested from the largest
            /// mask down: 0x2FFF also contains 0xBB and 0x3, so the order picks the widest match.
            /// E.g. 0xBB fails the 0x2FFF test and gives STANDARD; 0x2 matches none and falls back
            /// to the detailed text.
            /// </summary>
            public string StringAbilitazioni
            {
                get
                {
                    if (ClsApplication.EASY_MODE)
                    {
                        if ((LivelliAccesso & 0x2FFFu) == 0x2FFFu)
                        {
                            return "MASTER";
                        }
                        else if ((LivelliAccesso & 0xBBu) == 0xBBu)
                        {
                            return "STANDARD";
                        }
                        else if ((LivelliAccesso & 0x3u) == 0x3u)
                        {
                            return "BASIC";
                        }
                        else
                        {
                            return ClsApplication.GetCodiceAbilitazioniString(LivelliAccesso);
                        }
                    }
                    else
                    {
                        return ClsApplication.GetCodiceAbilitazioniString(LivelliAccesso);
                    }
                }
            }

            /// <summary>
            /// Reads the live allowed-days array at Index each time it is read, not the
            /// GiorniPermesso value copied into the row.
            /// </summary>
            public string StringPermesso
            {
                get
                {
                    return ClsApplication.GetGiorniString(ClsApplication.Centrale.prog.PrgCodiceGiorniPermesso[Index]);
                }
            }

            /// <summary>
            /// No image for unprogrammed slots (code uint.MaxValue); otherwise the image is chosen
            /// from the access levels.
            /// </summary>
            public BitmapImage? ImgTipoCodice
            {
                get
                {
                    if (Numero == uint.MaxValue)
                        return null;
                    else
                        return ClsApplication.ImmagineTipoCodice(LivelliAccesso);
                }
            }
        }

        
    }

}
