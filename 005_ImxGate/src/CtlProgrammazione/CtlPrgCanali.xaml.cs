/*
 * Shows the channels of ClsApplication.Centrale in a grid and edits them: add, edit, reset, move
 * (cut and paste), copy single fields, learn Wlink devices by FastSync, and program RS or Wlink
 * detectors. The grid never holds live data. SetDataToList copies the per-channel prog arrays into
 * ListCanali rows, and SetGrid rebinds them, so every handler writes into prog first and then
 * rebuilds. Loaded subscribes to Centrale and usbPod events and Grid_Unloaded removes the same
 * handlers. RS detector forms reach Centrale through RsDeviceController, whose events are wired
 * only while such a form is open. The field C carries the selected channel from
 * BtProgrammaRemoto_Click into ApriFormWlink.
 */
using TorvaVo;
using TorvaVo.FormPerifericheRs;
using TorvaVo.FormPerifericheWlink;
using ImxGate.Cls;
using ImxGate.FormProgrammazioni;
using ImxGate.FormsUtils;
using iMX;
using iMX.CustomArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgCanali.xaml
    /// </summary>
    public partial class CtlPrgCanali : UserControl
    {
        #region Proprietà

        /// <summary>
        /// Application settings instance; only FrmCanaliVisualizzaSoloProgrammati is used here,
        /// read on Loaded and written and saved by the filter menu handlers.
        /// </summary>
        Properties.Settings set = new Properties.Settings();  
        /// <summary>
        /// Index of the channel chosen in BtProgrammaRemoto_Click; ApriFormWlink reads it instead
        /// of taking a parameter, so it must be assigned before that method runs.
        /// </summary>
        private int C;
        /// <summary>
        /// Rows bound to GridCanali; the same instance is cleared and refilled by SetDataToList,
        /// which is why SetGrid has to force Items.Refresh.
        /// </summary>
        List<ClsCanaleGrid> ListCanali = new List<ClsCanaleGrid>();

        /// <summary>
        /// Index of the cut channel; 65535 means nothing is cut, and CmsIncollaCanale_Click refuses
        /// to paste while it holds that value.
        /// </summary>
        ushort CanaleCopiato = 65535;
        #endregion
        #region Costruttore e Load

        public CtlPrgCanali()
        {
            InitializeComponent();
            ListCanali = new List<ClsCanaleGrid>();
        }
        /// <summary>
        /// The filter check is restored from settings before SetDataToList runs, because that
        /// method reads MnVediSoloProgrammati.IsChecked to decide which channels to list.
        /// </summary>
        private void CtlPrgCanali1_Loaded(object sender, RoutedEventArgs e)
        {
            MnVediSoloProgrammati.IsChecked = set.FrmCanaliVisualizzaSoloProgrammati;
            // These four subscriptions are removed in Grid_Unloaded; AperturaFinestraCanale and
            // ReloadUsbPodData also detach and reattach the two usbPod ones.
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            ClsApplication.Centrale.WlinkProgrammingCommandEvent += Centrale_WlinkProgrammingCommandEvent;
            ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;
            SetForm();
            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// The Wlink programming command event is handled through Dispatcher.Invoke so the timed
        /// confirmation is shown on the UI thread whatever thread raises it.
        /// </summary>
        private void Centrale_WlinkProgrammingCommandEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => {
                ClsApplication.ShowTimedCheck(2f);
            });
        }


        /// <summary>
        /// Detaches exactly the handlers attached in CtlPrgCanali1_Loaded, so Centrale and usbPod
        /// stop calling into this control once it leaves the visual tree.
        /// </summary>
        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;
            ClsApplication.Centrale.WlinkProgrammingCommandEvent -= Centrale_WlinkProgrammingCommandEvent;
            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
        }

        /// <summary>
        /// Removing before adding leaves exactly one subscription per event, because removing a
        /// handler that is not attached does nothing; called after a FastSync error.
        /// </summary>
        private void ReloadUsbPodData()
        {
            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
            ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;
        }

        /// <summary>
        /// Public entry point for a full refresh: rebuilds the rows from the prog arrays and
        /// rebinds the grid; the child form callbacks and the copy handlers use it too.
        /// </summary>
        public void ReloadData()
        {
            SetDataToList();
            SetGrid();
        }
        /// <summary>
        /// Centrale reports new programming, possibly from a non-UI thread; the rebuild runs inside
        /// Dispatcher.Invoke because SetDataToList reads a menu item's IsChecked.
        /// </summary>
        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => {
                SetDataToList();
                SetGrid();
            });
        }

        #endregion
        #region metodi iniziali

        /// <summary>
        /// The RS scan button is hidden when Centrale's device id maps to the GATE type and shown
        /// for every other type.
        /// </summary>
        private void SetForm()
        {
            if (ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) == ClsApplication.EnumTipoDevice.GATE)
            {
                BtRsScan.Visibility = Visibility.Collapsed;
            }
            else
            {
                BtRsScan.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// One grid row: a copy of one channel's prog values taken in SetDataToList, plus read-only
        /// text and image properties for binding; later changes to prog appear only after the list
        /// is rebuilt.
        /// </summary>
        internal class ClsCanaleGrid
        {
            /// <summary>
            /// Zero-based position in the prog arrays; Numero is Index + 1 and is the number shown
            /// to the user.
            /// </summary>
            public int Index { get; set; }
            public int Numero { get; set; }
            public string Nome { get; set; }
            public byte Dispositivo { get; set; }
            public ushort Indirizzo { get; set; }
            public byte Attivazione { get; set; }
            public byte Stato { get; set; }
            public byte Gruppi { get; set; }
            public byte UsciteAllarme { get; set; }
            /// <summary>
            /// True for the first NumIplus * 10 channels; it switches the device text to "Iplus",
            /// removes the device image and shows the Iplus name instead of the address.
            /// </summary>
            public bool IsIplus { get; set; }

            /// <summary>
            /// The byte is cast to enumPeriferiche and underscores become spaces, so a device value
            /// named MISTRAL_RS is shown as "MISTRAL RS"; a byte with no enum member prints as its
            /// number.
            /// </summary>
            public string StringDispositivo
            {
                get
                {
                    if (IsIplus)
                    {
                        return "Iplus";
                    }
                    else
                    {
                        var Value = (ClsApplication.enumPeriferiche)Dispositivo;
                        var Data = Value.ToString().Replace("_", " ");
                        return Data;
                    }
                }
            }

            /// <summary>
            /// Maps activation codes 0 to 4 to their labels; any other code is shown as "-".
            /// </summary>
            public string StringAttivazione
            {
                get
                {
                    switch (Attivazione)
                    {
                        case 0: return "DIRETTA";
                        case 1: return "RITARDATA";
                        case 2: return "RITARDATA_A_SEGUIRE";
                        case 3: return "24 ORE";
                        case 4: return "RITARDATA CON RIARMO";
                        default: return "-";
                    }

                }
            }

            /// <summary>
            /// Maps state codes 0 to 2 to their labels; any other code is shown as "-".
            /// </summary>
            public string StringStato
            {
                get
                {
                    switch (Stato)
                    {
                        case 0: return "ATTIVO";
                        case 1: return "ESCLUSO";
                        case 2: return "IN PROVA";
                        default: return "-";
                    }
                }
            }

            public string StringGruppi
            {
                get { return ClsApplication.GetGruppiString(Gruppi, false); }
            }

            public string StringUsciteAllarme
            {  get { return ClsApplication.GetUsciteString(UsciteAllarme); }}
            
            /// <summary>
            /// Iplus rows get no device image, so the bound image cell stays empty.
            /// </summary>
            public BitmapImage ImgDispositivo
            {
                get
                {
                    if (IsIplus)
                    {
                        return null;
                    }
                    else
                    {
                        return ClsApplication.ImmaginePeriferica(Dispositivo);
                    }
                }
            }

            public BitmapImage ImgStatoLineaCanale
            {
                get
                {
                    return ClsApplication.ImmagineStatoLineaCanale(Stato);
                }
            }
            /// <summary>
            /// For Iplus rows, integer division of Index by 10 gives the Iplus unit: indexes 0 to 9
            /// give 0, 10 to 19 give 1, so index 23 shows the name of unit 2.
            /// </summary>
            public string StringIndirizzo
            {
                get
                {
                    if (IsIplus)
                    {
                        return ClsApplication.GetIplusName(Index / 10);
                    }
                    else
                    {
                        return Convert.ToString(Indirizzo);
                    }
                }
            }


        }

        /// <summary>
        /// Rebuilds ListCanali by walking every index from 0 to MaxCanali - 1. With the "only
        /// programmed" filter on, a channel is hidden when both its device and its groups are 0.
        /// Iplus channels are always listed. Any exception is logged and the list keeps the rows
        /// added before it.
        /// </summary>
        private void SetDataToList()
        {
            try
            {
                ListCanali.Clear();
                // NumIplus is read once for the whole loop; with NumIplus = 2, indexes 0 to 19 are
                // Iplus channels.
                var NumIplus = ClsApplication.Centrale.head.NumIplus;               
                for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
                {
                    Boolean isIplus = false;
                    bool Show = true;
                    // Both values must be zero for the filter to hide the channel; a channel with
                    // groups but no device still shows.
                    if (MnVediSoloProgrammati.IsChecked && ClsApplication.Centrale.prog.PrgCanaleDispositivo[i] == 0 && ClsApplication.Centrale.prog.PrgCanaleGruppi[i] == 0)
                    {
                        Show = false;
                    }

                    // Placed after the filter test so an Iplus channel is forced visible even when
                    // the filter would hide it.
                    if(i < NumIplus*10)
                    {
                        Show = true;
                        isIplus = true;
                    }


                    if (Show)
                    {
                        ClsCanaleGrid newElement = new ClsCanaleGrid();
                        newElement.Index = i;
                        newElement.Numero = i + 1;
                        newElement.IsIplus = isIplus;
                        newElement.Dispositivo = ClsApplication.Centrale.prog.PrgCanaleDispositivo[i];
                        newElement.Nome = ClsApplication.GetChannelName(i);
                        if (isIplus)
                        {
                            // Iplus rows get address 0, which makes the selection and button
                            // handlers treat them as not programmable.
                            newElement.Indirizzo = 0;
                        }
                        else
                        {
                            newElement.Indirizzo = ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i];
                        }

                        newElement.Attivazione = ClsApplication.Centrale.prog.PrgCanaleAttivazione[i];
                        newElement.Stato = ClsApplication.Centrale.prog.PrgCanaleStato[i];
                        newElement.Gruppi = ClsApplication.Centrale.prog.PrgCanaleGruppi[i];
                        newElement.UsciteAllarme = ClsApplication.Centrale.prog.PrgCanaleUscita[i];

                        ListCanali.Add(newElement);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the grid then shows whatever part of
                // the list was built.
                ClsApplication.SaveLogsFile("CtlPrgCanali", "SetDataToList", "-", ex.Message, false);

            }
        }
        /// <summary>
        /// Runs through Dispatcher.Invoke so any thread can call it. ItemsSource is the same List
        /// object each time, which raises no change notifications, so Items.Refresh is what makes
        /// the grid re-read the refilled rows.
        /// </summary>
        private void SetGrid()
        {
            Application.Current.Dispatcher.Invoke(() => {
                GridCanali.DataContext = ListCanali;
                GridCanali.ItemsSource = ListCanali;
                GridCanali.Items.Refresh();
            });
        }

        #endregion       
        #region eventi grid 
        /// <summary>
        /// Both buttons start disabled and are enabled only for a selected row with a non-zero
        /// address and device that is not an Iplus channel. Remote programming is enabled for every
        /// such row, the radio wait button only for addresses of 512 or more. The same tests are
        /// repeated in the two click handlers.
        /// </summary>
        private void GridCanali_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BtProgrammaRemoto.IsEnabled = false;
            BtWlinkAttesa.IsEnabled = false;
            var Row = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (Row == null)
            {
                return;
            }
            if (Row.Indirizzo == 0)
            {
                return;
            }

            if (Row.Dispositivo == 0)
            {
                return;
            }

            if(Row.Index < (ClsApplication.Centrale.head.NumIplus * 10))
            {
                return;
            }

            BtProgrammaRemoto.IsEnabled = true;

            if (Row.Indirizzo >= 512)
            {
                BtWlinkAttesa.IsEnabled = true;
            }
        }
        /// <summary>
        /// Double-click opens the channel editor for the selected row; nothing happens when no row
        /// is selected.
        /// </summary>
        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var Row = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (Row == null)
            {
                return;
            }

            AperturaFinestraCanale(Row.Index);
        }
        /// <summary>
        /// GetIndexCanaleLibero returns -1 when no channel is free, and in that case the click does
        /// nothing and shows no message.
        /// </summary>
        private void BtAggiungiCanale_Click(object sender, RoutedEventArgs e)
        {
            var ChFree = ClsApplication.GetIndexCanaleLibero();
            if (ChFree == -1)
            {
                //lascia passare
                return;
            }

            AperturaFinestraCanale(ChFree);
        }
        /// <summary>
        /// The FastSync handlers are detached while the modal editor is open, so a FastSync result
        /// in that time is not written into prog by this control. They are reattached after the
        /// dialog closes and the grid is rebuilt. EASY_MODE chooses the simple editor or the full
        /// one.
        /// </summary>
        private void AperturaFinestraCanale(int indexCanale)
        {
            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
            if (ClsApplication.EASY_MODE)
            {
                //apro forms versione easy
                new FrmCanale(indexCanale).ShowDialog();
            }
            else
            {
                //apro forms versione full
                new FrmCanaleFull(indexCanale).ShowDialog();
            }
            ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;
            SetDataToList();
            SetGrid();
        }
        #endregion
        #region Bottoni menu superiore
        /// <summary>
        /// Opens the filter button's context menu on a normal click, where the "only programmed"
        /// item lives.
        /// </summary>
        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// Persists the filter choice right away and rebuilds so the hidden channels disappear.
        /// </summary>
        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
        {
            set.FrmCanaliVisualizzaSoloProgrammati = true;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// Persists the cleared filter and rebuilds so every channel is listed again.
        /// </summary>
        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
        {
            set.FrmCanaliVisualizzaSoloProgrammati = false;
            set.Save();
            SetDataToList();
            SetGrid();
        }


        /// <summary>
        /// Starts a detector FastSync with the Wlink site code and shows a progress window. The
        /// call returns at once. The result arrives later through UsbPod_FastSyncCompleted or
        /// UsbPod_FastSyncError, and those hide the progress. numTxStream is reset to 0 before the
        /// request.
        /// </summary>
        private void BtFastSync_Click(object sender, RoutedEventArgs e)
        {
            ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
            ClsApplication.Centrale.usbPod.numTxStream = 0;
            ClsApplication.Centrale.usbPod.FastSync(ClsApplication.Centrale.prog.PrgWlinkSiteCode, UsbPod.ClsUsbPod.EnumFastSyncType.FAST_SYNC_DETECTOR, false);

        }

        /// <summary>
        /// A null sender means a usbPod failure with no command data and only shows a generic
        /// message. Otherwise the sender is the UsbPodCmdData whose Error code is cast to
        /// EnumUsbPodError for the message text. The FastSync subscriptions are then renewed.
        /// </summary>
        private void UsbPod_FastSyncError(object sender, EventArgs e)
        {
            if(sender == null)
            {
                //errore 
                Application.Current.Dispatcher.Invoke(() => {
                    ClsApplication.HideProgress();
                    ClsApplication.ShowMessage("Errore UsbPod", false);
                });

                return;
            }
            var data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;
            Application.Current.Dispatcher.Invoke(() => {
                UsbPod.ClsUsbPod.EnumUsbPodError err = (UsbPod.ClsUsbPod.EnumUsbPodError)data.Error;
                ClsApplication.HideProgress();
                ClsApplication.ShowMessage("Errore FastSync: " + err.ToString(), true);
                ReloadUsbPodData();
            });

        }
        /// <summary>
        /// Writes the learned device into the first free channel and then refreshes on the UI
        /// thread. The prog writes happen on the raising thread, before the dispatch. A null sender
        /// is ignored.
        /// </summary>
        private void UsbPod_FastSyncCompleted(object sender, EventArgs e)
        {
            if(sender == null)
            {
                return;
            }
            // The sender carries the learned device: TipoPeriferica becomes the channel's device
            // type and IdPeriferica its address.
            var data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;
            // With no free channel (-1) nothing is written; the progress is still hidden and the
            // grid reloaded, but no completion message is shown.
            var ChFree = ClsApplication.GetIndexCanaleLibero();
            if (ChFree > -1)
            {
                ClsApplication.Centrale.prog.PrgCanaleDispositivo[ChFree] = data.TipoPeriferica;
                ClsApplication.Centrale.prog.PrgCanaleIndirizzo[ChFree] = data.IdPeriferica;

                // The detector type sets the default groups: INTERNO gets 1, ESTERNO gets 2 and
                // every other type gets 4.
                var TipoSensore = iMX.Utils.TipoDetector(data.TipoPeriferica);
                if (TipoSensore == iMX.Utils.EnumTipologiaSensore.INTERNO)
                {
                    ClsApplication.Centrale.prog.PrgCanaleGruppi[ChFree] = 1;
                }else if (TipoSensore == iMX.Utils.EnumTipologiaSensore.ESTERNO)
                {
                    ClsApplication.Centrale.prog.PrgCanaleGruppi[ChFree] = 2;
                }
                else
                {
                    ClsApplication.Centrale.prog.PrgCanaleGruppi[ChFree] = 4; 
                }
            }
            Application.Current.Dispatcher.Invoke(() => {
                ClsApplication.HideProgress();
                ReloadData();
                if (ChFree < 0) return; // nessuno slot libero
                var name = ClsApplication.GetChannelName(ChFree);
                ClsApplication.ShowMessage("FastSync completato: " + name, false);
            });
        }

        /// <summary>
        /// Resets the selected channel to defaults and rebuilds. It is also called with null
        /// arguments from GridCanali_KeyUp, so it must not use sender or e.
        /// </summary>
        private void BtResetCanale_Click(object sender, RoutedEventArgs e)
        {
            var Row = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (Row == null)
            {
                return;
            }
            ResetDefault(Row.Index);           
            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// Delete on the grid asks for confirmation and then reuses the reset button's handler.
        /// </summary>
        private void GridCanali_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Delete)
            {
                if(MessageBox.Show("Cancellare il canale?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    BtResetCanale_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Writes a default into each per-channel array at the given index and renames the channel
        /// "Canale N" with N = index + 1, so index 4 becomes "Canale 5". The name is padded to 32
        /// characters and the contact names to 16. Paste also calls this to clear the source
        /// channel. Exceptions are logged with the index.
        /// </summary>
        private void ResetDefault(int indexCanale)
        {
            try
            {
                //index canale
                var i = indexCanale;
                ClsApplication.SetChannelName(i, ClsApplication.AdjustStringLength("Canale " + (i + 1).ToString(), 32, true));
                ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleStato[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleDispositivo[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleGruppi[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleAttivazione[i] = 0;
                // Not every default is zero: output 6, auto-exclusion 6, inhibition 120 and
                // extended attributes with bit 2 set; resetting must keep these values.
                ClsApplication.Centrale.prog.PrgCanaleUscita[i] = 6;
                ClsApplication.Centrale.prog.PrgCanaleTempoIngresso[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleTempoUscita[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleSupervisione[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleAutoesclusione[i] = 6;
                ClsApplication.Centrale.prog.PrgCanaleInibizione[i] = 120;
                ClsApplication.Centrale.prog.PrgCanaleNumeroImpulsi[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleIntegrazioneImpulsi[i] = 0;
                ClsApplication.Centrale.prog.PrgChannelPortType[i] = 0;
                ClsApplication.SetChannelNameC1(i, ClsApplication.AdjustStringLength("Contatto C1", 16, true));
                ClsApplication.Centrale.prog.PrgCanaleGruppiC1[i] = 0;
                ClsApplication.SetChannelNameC2(i, ClsApplication.AdjustStringLength("Contatto C2", 16, true));
                ClsApplication.Centrale.prog.PrgCanaleGruppiC2[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleAttributi[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleAttributiExt[i] = 0b00000100;

                ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[i] = 0;
                ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[i] = 0;
            }
            catch (Exception ex)
            {

                ClsApplication.SaveLogsFile("Canali", "ResetDefault", Convert.ToString(indexCanale), ex.Message, false);
            }

        }

        #endregion

        /// <summary>
        /// The RS scan form is modeless, so this returns at once; the form asks for a grid refresh
        /// through RequestUpdate whenever it changes channels.
        /// </summary>
        private void BtRsScan_Click(object sender, RoutedEventArgs e)
        {
            FrmRicercaSensoriRs f = new FrmRicercaSensoriRs();
            f.RequestUpdate += Frm_RequestUpdate; 
            f.Show();
        }

        private void Frm_RequestUpdate(object sender, EventArgs e)
        {
            ReloadData();
        }





        #region Periferiche RS e wlink 
        /// <summary>
        /// Copies Centrale's device id, theme, Wlink site code, extender limit and Iplus count into
        /// the static TorvaVo ClsApplication, which the TorvaVo detector forms read. Call it before
        /// opening any of them.
        /// </summary>
        private void InitConfigPeriferiche()
        {
            TorvaVo.Cls.ClsApplication.IdDispositivo = ClsApplication.Centrale.head.IdDispositivo;
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);
            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;
            TorvaVo.Cls.ClsApplication.NumIplus = ClsApplication.Centrale.head.NumIplus;
        }


        /// <summary>
        /// Builds one ClsInfoCanale per channel index with no filtering, carrying the device type,
        /// address, name and Wlink programming state for the device picker.
        /// </summary>
        private List<TorvaVo.Cls.ClsInfoCanale> GetListInfoCanale()
        {
            List<TorvaVo.Cls.ClsInfoCanale> ret = new List<TorvaVo.Cls.ClsInfoCanale>();
            for(int i = 0; i< ClsApplication.Centrale.MaxCanali; i++)
            {
                TorvaVo.Cls.ClsInfoCanale newElem = new TorvaVo.Cls.ClsInfoCanale();
                newElem.Index = i;
                newElem.DeviceType = ClsApplication.Centrale.prog.PrgCanaleDispositivo[i];
                newElem.Address = ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i];
                newElem.Name = ClsApplication.GetChannelName(i);
                newElem.ProgrammingState = ClsApplication.Centrale.prog.StateWlinkDetectors[i];

                ret.Add(newElem);
            }
            return ret;  
        }

        /// <summary>
        /// The order matters: configuration and RS event wiring come before the modal picker, and
        /// the update handler and RS wiring are removed only after it closes, so RS traffic is
        /// routed only while the picker is open.
        /// </summary>
        private void BtSceltaPeriferica(object sender, RoutedEventArgs e)
        {
            InitConfigPeriferiche();
            InitRsDeviceInterface();
            var f = new TorvaVo.FrmSceltaPeriferica(GetListInfoCanale());
            f.AggiornamentoDati += FrmP_AggiornamentoDati;
            f.ShowDialog();
            f.AggiornamentoDati -= FrmP_AggiornamentoDati;
            FreeRsDeviceInterface();
            
            
        }

        /// <summary>
        /// The sender is the picked ClsInfoCanale; its device type and address are written at its
        /// Index. A null sender skips the write but the grid is still reloaded.
        /// </summary>
        private void FrmP_AggiornamentoDati(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => {
                var inf = (TorvaVo.Cls.ClsInfoCanale)sender;
                if (inf != null)
                {
                    ClsApplication.Centrale.prog.PrgCanaleDispositivo[inf.Index] = inf.DeviceType;
                    ClsApplication.Centrale.prog.PrgCanaleIndirizzo[inf.Index] = inf.Address;
                }


                ReloadData();
            });


        }

        /// <summary>
        /// After the same checks as the selection handler, a radio-wait request goes only to
        /// addresses of 512 or more. The address is packed little-endian into a 16-byte payload:
        /// address 564 (2 × 256 + 52) gives aux[1] = 52 and aux[2] = 2. The command is then queued
        /// as code 29.
        /// </summary>
        private void BtAttesaRadio_Click(object sender, RoutedEventArgs e)
        {

            var Row = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (Row == null)
            {
                return;
            }
            if (Row.Indirizzo == 0)
            {
                return;
            }

            if (Row.Dispositivo == 0)
            {
                return;
            }
            if (Row.Index < (ClsApplication.Centrale.head.NumIplus * 10))
            {
                return;
            }


            if (Row.Indirizzo >= 512)
            {
                byte[] aux = new byte[16];
                aux[0] = 0;
                aux[1] = (byte)(Row.Indirizzo & 0xff);
                aux[2] = (byte)(Row.Indirizzo >> 8);


                ClsApplication.Centrale.AddCommand(29, aux);
            }
        }

        /// <summary>
        /// After the usual row checks the index is stored in C. Addresses up to 80 open the RS
        /// form. Larger addresses use the Wlink path, which branches on StateWlinkDetectors[C]: 1
        /// opens the form, 172 warns and opens it, 0 only warns, and any other value reports a
        /// memory error.
        /// </summary>
        private void BtProgrammaRemoto_Click(object sender, RoutedEventArgs e)
        {
            var Row = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (Row == null)
            {
                return;
            }
            if (Row.Indirizzo == 0)
            {
                return;
            }

            if (Row.Dispositivo == 0)
            {
                return;
            }
            if (Row.Index < (ClsApplication.Centrale.head.NumIplus * 10))
            {
                return;
            }
            C = Row.Index;

            try
            {
                var DetAddress = Row.Indirizzo;
                // Addresses 1 to 80 take the RS path; 0 never gets here because of the check
                // above.
                if (DetAddress <= 80)
                {
                    if (C >= (ClsApplication.Centrale.head.NumIplus * 10))
                    {
                        ApriFormRs((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C], DetAddress);
                    }
                }

                else
                {
                    if(ClsApplication.Centrale.prog.StateWlinkDetectors[C] == 1)
                    {
                        ApriFormWlink((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]);
                    }else if (ClsApplication.Centrale.prog.StateWlinkDetectors[C] == 172)
                    {
                        ClsApplication.ShowMessage("La centrale non ha ancora inviato la programmazione al rilevatore", false);
                        ApriFormWlink((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C]);
                    }else if(ClsApplication.Centrale.prog.StateWlinkDetectors[C] == 0)
                    {
                        ClsApplication.ShowMessage("La programmazione del rilevatore non è ancora stata ricevuta dalla centrale", false);
                    }else
                    {
                        ClsApplication.ShowMessage("Errore nella memoria di programmazione", false);
                    }

                }


            }
            catch (Exception err)
            {
                ClsApplication.ShowMessage("Errore lettura programmazione", false);
                ClsApplication.SaveLogsFile("Canale", "ProgrammaRemoto_Click", C.ToString(), err.Message, false);
                return;
            }

        }

        /// <summary>
        /// Wires the RS event bridge, opens the form for the device family and passes it the
        /// address. Each form is registered with RsDeviceController.SetInterface before ShowDialog,
        /// so the controller can deliver Centrale's replies to it. The bridge is removed after
        /// every branch, including the unsupported-device message.
        /// </summary>
        private void ApriFormRs(ClsApplication.enumPeriferiche device, int address)
        {
            InitConfigPeriferiche();
            InitRsDeviceInterface();
            if (device == ClsApplication.enumPeriferiche.MISTRAL_RS || device == ClsApplication.enumPeriferiche.MISTRAL_RS_AMK ||
                device == ClsApplication.enumPeriferiche.GHIBLI_RS || device == ClsApplication.enumPeriferiche.VEGA_RS ||
                device == ClsApplication.enumPeriferiche.SIRIO_RS || device == ClsApplication.enumPeriferiche.SENTINEL_RS ||
                device == ClsApplication.enumPeriferiche.MISTRAL_DRS)
            {
                var frm = new FrmRsSensoreInterno(address);
                RsDeviceController.SetInterface(frm);
                frm.ShowDialog();
            }
            else if (device == ClsApplication.enumPeriferiche.OBSERVER || device == ClsApplication.enumPeriferiche.OBSERVER_AMK)
            {
                var frm = new FrmRsSensoreObserver(address);
                RsDeviceController.SetInterface(frm);
                frm.ShowDialog();
            }else if(device == ClsApplication.enumPeriferiche.GEMINI_RS)
            {
                var frm = new FrmRsGemini(address);
                RsDeviceController.SetInterface(frm);
                frm.ShowDialog();
            }else if (device == ClsApplication.enumPeriferiche.BORA_RS)
            {
                var frm = new FrmRsBora(address);
                RsDeviceController.SetInterface(frm);
                frm.ShowDialog();
            }
            else if (device == ClsApplication.enumPeriferiche.RSBLOCK)
            {
                var frm = new FrmRsBlock(address);
                RsDeviceController.SetInterface(frm);
                frm.ShowDialog();
            }
            else if (device == ClsApplication.enumPeriferiche.INNOVA_RS || device == ClsApplication.enumPeriferiche.INNOVA_RS_HID)
            {
                var frm = new FrmRsInnova(address);
                RsDeviceController.SetInterface(frm);
                frm.ShowDialog();
            }
            else if (device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_OST || device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_OWA ||
                device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_WA || device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_ST)
            {
                var frm = new FrmRsInnovaOutdoor(address);
                RsDeviceController.SetInterface(frm);
                frm.ShowDialog();
            }
            else if (device == ClsApplication.enumPeriferiche.SENTINEL_IRS)
            {
                var frm = new FrmRsSentineIRS(address);
                RsDeviceController.SetInterface(frm);
                frm.ShowDialog();
            }
            else
            {
                ClsApplication.ShowMessage("Rilevatore non gestito da questa versione del software", false);
            }
            FreeRsDeviceInterface();
        }

        /// <summary>
        /// Loads the stored Wlink programming bytes of channel C and opens the form for the device
        /// family. When the form reports NEW_PROGRAMMING_FROM_PC, its detector programming is
        /// written back for C and the state is set to 172. A closed form with no new programming
        /// leaves prog untouched.
        /// </summary>
        private void ApriFormWlink(ClsApplication.enumPeriferiche device)
        {
            byte[] PrgData;
            PrgData = ClsApplication.Centrale.prog.GetWlinkDetectorProgramming(C);
            if (device == ClsApplication.enumPeriferiche.MISTRAL_WLINK || device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_DT ||
                device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_DT_AMK || device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_PIR_AMK ||
                device == ClsApplication.enumPeriferiche.GHIBLI_WLINK || device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_DT ||
                device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_DT_AMK || device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_PIR_AMK ||
                device == ClsApplication.enumPeriferiche.ORION_WLINK || device == ClsApplication.enumPeriferiche.ORION_WLINK_DT)
            {
                var frm = new FrmWlinkSensoreInterno(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }
            else if (device == ClsApplication.enumPeriferiche.FULLDOOR || device == ClsApplication.enumPeriferiche.MINIDOOR ||
                device == ClsApplication.enumPeriferiche.MICRODOOR ||device == ClsApplication.enumPeriferiche.MICRODOOR_SX ||
                device == ClsApplication.enumPeriferiche.TWINGUARD)
            {
                var frm = new FrmWlinkContatto(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }
            else if (device == ClsApplication.enumPeriferiche.UNIGUARD)
            {
                var frm = new FrmWlinkUniguard(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }
            else if (device == ClsApplication.enumPeriferiche.VEGA_WLINK || device == ClsApplication.enumPeriferiche.VEGA_DUAL_WLINK)
            {
                var frm = new FrmWlinkVega(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }
            else if (device == ClsApplication.enumPeriferiche.SENTINEL_WLINK || device == ClsApplication.enumPeriferiche.SIRIO_WLINK 
                || device == ClsApplication.enumPeriferiche.GUARDIAN_WLINK || device == ClsApplication.enumPeriferiche.GUARDIAN_WLINK_WA)
            {
                var frm = new FrmWlinkSensoreEsterno(PrgData);
                // This form also needs the device type; the value is cast by number from this
                // application's enumPeriferiche to TorvaVo's.
                frm.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }
            else if (device == ClsApplication.enumPeriferiche.SENSE)
            {
                var frm = new FrmWlinkSense(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }

            }else if (device == ClsApplication.enumPeriferiche.NEMO_WLINK)
            {
                var frm = new FrmWlinkNemo(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }else if (device == ClsApplication.enumPeriferiche.BORA_WLINK || device == ClsApplication.enumPeriferiche.BORA_DUAL_WLINK)
            {
                var frm = new FrmWlinkBora(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }
            else if (device == ClsApplication.enumPeriferiche.SENTINEL_I_WLINK)
            {
                var frm = new FrmWlinkSentinelInnova(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }
            else if (device == ClsApplication.enumPeriferiche.OBSERVER_WLINK || device == ClsApplication.enumPeriferiche.OBSERVER_DUAL_WLINK ||
                device == ClsApplication.enumPeriferiche.OBSERVER_DUAL_WLINK_AMK)
            {
                var frm = new FrmWlinkObserver(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }
            else if (device == ClsApplication.enumPeriferiche.GEMINI_WLINK)
            {
                var frm = new FrmWlinkGemini(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }else if (device == ClsApplication.enumPeriferiche.GUARDIAN_OBS_WLINK_ID)
            {
                var frm = new FrmWlinkGuardianObs(PrgData);
                frm.ShowDialog();
                if (frm.NEW_PROGRAMMING_FROM_PC)
                {
                    ClsApplication.Centrale.prog.SetWlinkDetectorProgramming(C, frm.Det.GetProgramming(true));
                    ClsApplication.Centrale.prog.StateWlinkDetectors[C] = 172;
                }
            }
            else
            {
                ClsApplication.ShowMessage("Rilevatore non gestito da questa versione del software", false);
            }
        }
        #endregion
        #region  clipboard canale
        /// <summary>
        /// Cut only records the selected index; the data moves when CmsIncollaCanale_Click runs.
        /// </summary>
        private void CmsTagliaCanale_Click(object sender, RoutedEventArgs e)
        {
            var Row = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (Row == null)
            {
                return;
            }
            CanaleCopiato = (ushort)Row.Index;
        }

        /// <summary>
        /// Moves the cut channel onto the selected one: every field is copied from source to
        /// target, the source is reset to defaults and the cut marker is cleared. Pasting onto the
        /// cut channel itself does nothing and keeps the marker.
        /// </summary>
        private void CmsIncollaCanale_Click(object sender, RoutedEventArgs e)
        {
            if (CanaleCopiato == 65535)
            {
                ClsApplication.ShowMessage("E' necessario copiare prima il canale.", true);
                return;
            }
            var Row = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (Row == null)
            {
                return;
            }


            if (CanaleCopiato != Row.Index)
            {
                var from = CanaleCopiato;
                var to = Row.Index;

                // Copies each array that ResetDefault resets, including the names, so the target
                // becomes a full copy of the source.
                ClsApplication.SetChannelName(to, ClsApplication.GetChannelName(from));
                ClsApplication.Centrale.prog.PrgCanaleIndirizzo[to] = ClsApplication.Centrale.prog.PrgCanaleIndirizzo[from];
                ClsApplication.Centrale.prog.PrgCanaleStato[to] = ClsApplication.Centrale.prog.PrgCanaleStato[from];
                ClsApplication.Centrale.prog.PrgCanaleDispositivo[to] = ClsApplication.Centrale.prog.PrgCanaleDispositivo[from];
                ClsApplication.Centrale.prog.PrgCanaleGruppi[to] = ClsApplication.Centrale.prog.PrgCanaleGruppi[from];
                ClsApplication.Centrale.prog.PrgCanaleAttivazione[to] = ClsApplication.Centrale.prog.PrgCanaleAttivazione[from];
                ClsApplication.Centrale.prog.PrgCanaleUscita[to] = ClsApplication.Centrale.prog.PrgCanaleUscita[from];
                ClsApplication.Centrale.prog.PrgCanaleTempoIngresso[to] = ClsApplication.Centrale.prog.PrgCanaleTempoIngresso[from];
                ClsApplication.Centrale.prog.PrgCanaleTempoUscita[to] = ClsApplication.Centrale.prog.PrgCanaleTempoUscita[from];
                ClsApplication.Centrale.prog.PrgCanaleSupervisione[to] = ClsApplication.Centrale.prog.PrgCanaleSupervisione[from];
                ClsApplication.Centrale.prog.PrgCanaleAutoesclusione[to] = ClsApplication.Centrale.prog.PrgCanaleAutoesclusione[from];
                ClsApplication.Centrale.prog.PrgCanaleInibizione[to] = ClsApplication.Centrale.prog.PrgCanaleInibizione[from];
                ClsApplication.Centrale.prog.PrgCanaleNumeroImpulsi[to] = ClsApplication.Centrale.prog.PrgCanaleNumeroImpulsi[from];
                ClsApplication.Centrale.prog.PrgCanaleIntegrazioneImpulsi[to] = ClsApplication.Centrale.prog.PrgCanaleIntegrazioneImpulsi[from];

                ClsApplication.Centrale.prog.PrgChannelPortType[to] = ClsApplication.Centrale.prog.PrgChannelPortType[from];
                ClsApplication.SetChannelNameC1(to, ClsApplication.GetChannelNameC1(from));
                ClsApplication.Centrale.prog.PrgCanaleGruppiC1[to] = ClsApplication.Centrale.prog.PrgCanaleGruppiC1[from];
                ClsApplication.SetChannelNameC2(to, ClsApplication.GetChannelNameC2(from));
                ClsApplication.Centrale.prog.PrgCanaleGruppiC2[to] = ClsApplication.Centrale.prog.PrgCanaleGruppiC2[from];
                ClsApplication.Centrale.prog.PrgCanaleAttributi[to] = ClsApplication.Centrale.prog.PrgCanaleAttributi[from];
                ClsApplication.Centrale.prog.PrgCanaleAttributiExt[to] = ClsApplication.Centrale.prog.PrgCanaleAttributiExt[from];

                ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[to] = ClsApplication.Centrale.prog.PrgCanaleUscitaCortesia[from];
                ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[to] = ClsApplication.Centrale.prog.PrgCanaleUscitaParziale[from];
                ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[to] = ClsApplication.Centrale.prog.PrgCanaleUscitaPreallarme[from];
                ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[to] = ClsApplication.Centrale.prog.PrgCanaleUscitaTamper[from];


                // The reset must come after the copy loop; done earlier it would copy defaults
                // into the target.
                ResetDefault(CanaleCopiato);
                CanaleCopiato = 65535;
                ReloadData();



                
            }
        }

        /// <summary>
        /// The menu item's Tag, upper-cased, selects the field (GRUPPI, USCITE, FLAGS or
        /// ATTIVAZIONE). That value from the selected row is written to every channel, Iplus ones
        /// included. An unknown tag returns without changes or reload.
        /// </summary>
        private void CmsCopiaSuTutti_Click(object sender, RoutedEventArgs e)
        {
            var campo = ((MenuItem)sender).Tag.ToString().ToUpper();
            if (campo == null) { return; }
            var Row = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (Row == null)
            {
                return;
            }


            if (campo == "GRUPPI")
            {
                for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
                {
                    ClsApplication.Centrale.prog.PrgCanaleGruppi[i] = ClsApplication.Centrale.prog.PrgCanaleGruppi[Row.Index];
                }
            }else if (campo == "USCITE")
            {
                for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
                {
                    ClsApplication.Centrale.prog.PrgCanaleUscita[i] = ClsApplication.Centrale.prog.PrgCanaleUscita[Row.Index];
                }
            }else if (campo == "FLAGS")
            {
                for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
                {
                    ClsApplication.Centrale.prog.PrgCanaleAttributi[i] = ClsApplication.Centrale.prog.PrgCanaleAttributi[Row.Index];
                }
            }
            else if (campo == "ATTIVAZIONE")
            {
                for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
                {
                    ClsApplication.Centrale.prog.PrgCanaleAttivazione[i] = ClsApplication.Centrale.prog.PrgCanaleAttivazione[Row.Index];
                }
            }
            else
            {
                return;
            }
            ReloadData();
        }

        /// <summary>
        /// Copies one field of the selected row to a single channel chosen in a dialog; the Tag
        /// values are the same as in CmsCopiaSuTutti_Click.
        /// </summary>
        private void CmsCopiaSuUno_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;

            // The destination dialog opens before the selection check, so with no row selected the
            // user can still pick a channel and nothing is copied.
            var destIndex = ScegliLineaCanale(false);
            if (destIndex < 0) return; // scelta annullata

            var campo = menuItem.Tag.ToString().ToUpper();
            if (campo == null) { return; }
            var Row = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (Row == null)
            {
                return;
            }


            if (campo == "GRUPPI")
            {
                ClsApplication.Centrale.prog.PrgCanaleGruppi[destIndex] = ClsApplication.Centrale.prog.PrgCanaleGruppi[Row.Index];
                
            }
            else if (campo == "USCITE")
            {
                ClsApplication.Centrale.prog.PrgCanaleUscita[destIndex] = ClsApplication.Centrale.prog.PrgCanaleUscita[Row.Index];
                
            }
            else if (campo == "FLAGS")
            {
                ClsApplication.Centrale.prog.PrgCanaleAttributi[destIndex] = ClsApplication.Centrale.prog.PrgCanaleAttributi[Row.Index];
                
            }
            else if (campo == "ATTIVAZIONE")
            {
                ClsApplication.Centrale.prog.PrgCanaleAttivazione[destIndex] = ClsApplication.Centrale.prog.PrgCanaleAttivazione[Row.Index];
                
            }
            else
            {
                return;
            }
            ReloadData();



        }

        /// <summary>
        /// Modal channel or line picker; returns its Value only when DialogResult is true, and -1
        /// when it is cancelled or closed.
        /// </summary>
        private int ScegliLineaCanale(bool isLinea)
        {
            FrmSelezionaLineaCanale FrmSl = new FrmSelezionaLineaCanale(isLinea);
            FrmSl.ShowDialog();
            return FrmSl.DialogResult == true ? FrmSl.Value : -1;
        }
        #endregion
        #region RsDeviceController this is RsDevice Interface



        /// <summary>
        /// Bridges RsDeviceController and Centrale both ways. Controller requests for device type,
        /// reading and writing become Centrale commands 52, 35 and 36. Centrale's type reply,
        /// programming buffer, command acknowledgement and errors go back to the controller. Each
        /// call must be paired with FreeRsDeviceInterface, because a second subscription would send
        /// each command twice.
        /// </summary>
        private void InitRsDeviceInterface()
        {
            RsDeviceController.AskForDeviceType += RsDeviceController_AskForDeviceType;
            RsDeviceController.ReadDeviceProgramming += RsDeviceController_ReadDeviceProgramming;
            RsDeviceController.WriteDeviceProgramming += RsDeviceController_WriteDeviceProgramming;

            // Centrale's ErrorEvent is routed to the controller only while an RS form is open,
            // because it is subscribed here and nowhere else in this control.
            ClsApplication.Centrale.RsDetectorProgrammingRequestEvent += Centrale_RsDetectorProgrammingRequestEvent;
            ClsApplication.Centrale.RsDetectorTypeRequestEvent += Centrale_RsDetectorTypeRequestEvent;
            ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;
            ClsApplication.Centrale.RsDetectorProgrammingCommandEvent += Centrale_RsDetectorProgrammingCommandEvent;
        }

        /// <summary>
        /// Removes exactly the handlers added by InitRsDeviceInterface, so RS requests stop
        /// reaching Centrale once the form has closed.
        /// </summary>
        private void FreeRsDeviceInterface()
        {
            RsDeviceController.AskForDeviceType -= RsDeviceController_AskForDeviceType;
            RsDeviceController.ReadDeviceProgramming -= RsDeviceController_ReadDeviceProgramming;
            RsDeviceController.WriteDeviceProgramming -= RsDeviceController_WriteDeviceProgramming;

            ClsApplication.Centrale.RsDetectorProgrammingRequestEvent -= Centrale_RsDetectorProgrammingRequestEvent;
            ClsApplication.Centrale.RsDetectorTypeRequestEvent -= Centrale_RsDetectorTypeRequestEvent;
            ClsApplication.Centrale.ErrorEvent -= Centrale_ErrorEvent;
            ClsApplication.Centrale.RsDetectorProgrammingCommandEvent -= Centrale_RsDetectorProgrammingCommandEvent;
        }

        /// <summary>
        /// Passes the controller's auxData to Centrale unchanged as command 52; the payload is
        /// built by the controller or its form.
        /// </summary>
        private void RsDeviceController_AskForDeviceType(object sender, EventArgs e)
        {
            var args = (RsInterfaceArgs)e;
            ClsApplication.Centrale.AddCommand(52, args.auxData);
        }

        /// <summary>
        /// Passes the controller's auxData unchanged as command 35.
        /// </summary>
        private void RsDeviceController_ReadDeviceProgramming(object sender, EventArgs e)
        {
            var args = (RsInterfaceArgs)e;
            ClsApplication.Centrale.AddCommand(35, args.auxData);
        }

        /// <summary>
        /// Passes the controller's auxData unchanged as command 36.
        /// </summary>
        private void RsDeviceController_WriteDeviceProgramming(object sender, EventArgs e)
        {
            var args = (RsInterfaceArgs)e;
            ClsApplication.Centrale.AddCommand(36, args.auxData);
        }

        /// <summary>
        /// Centrale's device type reply goes to the controller as a raw buffer; a null buffer is
        /// ignored.
        /// </summary>
        private void Centrale_RsDetectorTypeRequestEvent(object sender, EventArgs e)
        {
            BufferArgs ee = (BufferArgs)e;
            if (ee.Buff == null) { return; }

            RsDeviceController.SetDeviceInfo(ee.Buff);


        }
        /// <summary>
        /// Any Centrale error raised while the bridge is wired lets the controller abort or report
        /// its pending RS operation.
        /// </summary>
        private void Centrale_ErrorEvent(object sender, EventArgs e)
        {
            RsDeviceController.HandleError();

        }
        /// <summary>
        /// Centrale acknowledges an RS programming command; the controller marks the pending
        /// operation complete.
        /// </summary>
        private void Centrale_RsDetectorProgrammingCommandEvent(object sender, EventArgs e)
        {
            RsDeviceController.CompleteOperation();
        }
        /// <summary>
        /// The programming bytes read from the RS detector go to the controller, which passes them
        /// to the open form; a null buffer is ignored.
        /// </summary>
        private void Centrale_RsDetectorProgrammingRequestEvent(object sender, EventArgs e)
        {
            BufferArgs ee = (BufferArgs)e;
            if (ee.Buff == null) { return; }
            RsDeviceController.SetProgrammingBufferToDevice(ee.Buff);
        }
        #endregion  








    }
}
