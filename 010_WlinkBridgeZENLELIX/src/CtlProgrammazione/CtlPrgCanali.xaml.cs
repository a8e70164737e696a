/*
 * Shows the central unit's channel programming in a grid and lets the user edit it. SetDataToList
 * builds one row per channel from the parallel arrays CanaleDispositivo and CanaleIndirizzo and
 * from the nibble-packed UsciteCanali, and the "only programmed" filter can hide rows. SetGrid
 * then binds those rows. Dialogs, resets, filter changes and USB pod events change the programming
 * data, and each one is followed by the same pair of calls to rebuild the grid. The USB pod
 * handlers are subscribed on Loaded and removed on Unloaded. A FastSync writes the learned device
 * into the first free channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WlinkBridgeZENLELIX.Cls;
using TorvaVo;
using TorvaVo.Cls;

using WlinkBridgeZENLELIX.FormProgrammazioni;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

using UsbPod;

using ClsApplication = WlinkBridgeZENLELIX.Cls.ClsApplication;

namespace WlinkBridgeZENLELIX.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgCanali.xaml
    /// </summary>
    public partial class CtlPrgCanali : UserControl
    {
        /// <summary>
        /// Keeps the "show only programmed" flag saved between sessions; the two menu handlers save
        /// it.
        /// </summary>
        Properties.Settings set = new Properties.Settings();
        /// <summary>
        /// Cleared and refilled in place, so the grid stays bound to the same list instance.
        /// </summary>
        List<ClsCanaleGrid> ListCanali = new List<ClsCanaleGrid>();

        int C;

        #region INITIALIZE

        public CtlPrgCanali()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the saved flag is true, setting IsChecked raises the Checked handler, which saves and
        /// rebuilds once before the rebuild at the end of this method.
        /// </summary>
        private void CtlPrgCanali_Loaded(object sender, RoutedEventArgs e)
        {
            // Aggiorna Menu/Buttons
            MnVediSoloProgrammati.IsChecked = set.FrmCanaliVisualizzaSoloProgrammati;

            // Subscribe 
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp += new EventHandler(UsbPod_UsbPodCompletedCp);
            // Subscribed here and removed in Grid_Unloaded, so a control that is unloaded and
            // loaded again keeps one subscription per event.
            ClsApplication.Centrale.usbPod.FastSyncCompleted += new EventHandler(UsbPod_FastSyncCompleted);
            ClsApplication.Centrale.usbPod.FastSyncError += new EventHandler(UsbPod_FastSyncError);

            // Aggiorna Dati
            SetDataToList();
            SetGrid();
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribe 
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp -= UsbPod_UsbPodCompletedCp;
            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
        }

        /// <summary>
        /// Public way to rebuild the rows and the grid; the FastSync and peripheral-dialog handlers
        /// use it after changing the data.
        /// </summary>
        public void ReloadData()
        {
            SetDataToList();
            SetGrid();
        }

        #endregion

        #region DATA

        /// <summary>
        /// Walks channels 0 to MaxCanali-1. With the filter on, a channel is skipped when its
        /// device type is 0. Any exception ends the loop silently, so the grid then shows only the
        /// rows built so far.
        /// </summary>
        private void SetDataToList()
        {
            try
            {
                ListCanali.Clear();

                for (int C = 0; C < ClsApplication.Centrale.MaxCanali; C++)
                {
                    bool Add = true;

                    if (MnVediSoloProgrammati.IsChecked)
                    {
                        if (ClsApplication.Centrale.prog.CanaleDispositivo[C] == 0)
                            Add = false;
                    }

                    // aggiunta alla griglia
                    if (Add)
                    {
                        var c = new ClsCanaleGrid();

                        // Index is zero-based and addresses the programming arrays; Numero is the
                        // one-based number shown to the user.
                        c.Index = C;
                        c.Numero = C + 1;
                        c.Dispositivo = ClsApplication.Centrale.prog.CanaleDispositivo[C];
                        c.Indirizzo = ClsApplication.Centrale.prog.CanaleIndirizzo[C];

                        // Two channels share one byte of UsciteCanali: even channels use the low
                        // nibble and odd channels the high one. For example, with byte 2 equal to
                        // 0x3A, channel 4 gets 10 and channel 5 gets 3.
                        if (C % 2 == 0)
                            c.Uscita = (byte)(ClsApplication.Centrale.prog.UsciteCanali[C / 2] & 0x0F);
                        else
                            c.Uscita = (byte)((ClsApplication.Centrale.prog.UsciteCanali[C / 2] & 0xF0) >> 4);

                        ListCanali.Add(c);
                    }
                }
            }
            catch (Exception)
            {
            }
        }



        private void SetGrid()
        {
            // Goes through the dispatcher because it is also reached from USB pod callbacks; on
            // the UI thread Invoke runs the lambda at once.
            Application.Current.Dispatcher.Invoke(() =>
            {
                GridCanali.DataContext = ListCanali;
                // Assigning the same list again does not make the grid notice new contents, so
                // Items.Refresh rebuilds the view.
                GridCanali.ItemsSource = ListCanali;

                //Refresh
                GridCanali.Items.Refresh();
            });
        }

        #endregion

        #region BUTTONS

        private void BtAggiungiCanale_Click(object sender, RoutedEventArgs e)
        {
            //Get First Free
            int IndexChannel = ClsApplication.GetIndexCanaleLibero();

            // -1 means every channel is in use, so no dialog opens.
            if (IndexChannel == -1)
                return;

            AperturaFinestraCanale(IndexChannel);
        }

        /// <summary>
        /// The dialog is modal; the grid is rebuilt after it closes, whatever the user did in it.
        /// </summary>
        private void AperturaFinestraCanale(int indexCanale)
        {
            FrmCanale f = new FrmCanale(indexCanale);
            f.ShowDialog();

            //Reload
            SetDataToList();
            SetGrid();
        }

        private void GridCanali_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClsCanaleGrid rgc = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (rgc == null)
                return;

            if (rgc.Indirizzo == 0)
                return;

            int Periferica = rgc.Dispositivo;
        }

        /// <summary>
        /// Opens the editor for the selected row, using its zero-based Index.
        /// </summary>
        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsCanaleGrid rgc = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (rgc == null)
                return;

            AperturaFinestraCanale(rgc.Index);
        }

        /// <summary>
        /// The static TorvaVo settings are filled in before the dialog is built. The data-update
        /// handler stays attached only while the modal dialog is open.
        /// </summary>
        private void BtSceltaPeriferica(object sender, RoutedEventArgs e)
        {
            //Config FormPeriferiche
            InitConfigPeriferiche();

            FrmSceltaPeriferica f = new FrmSceltaPeriferica(GetListInfoCanale());
            //Init Method per connessione Eventi da FormPeriferiche a Wlink
            f.AggiornamentoDati += FrmP_AggiornamentoDati;
            f.ShowDialog();
            f.AggiornamentoDati -= FrmP_AggiornamentoDati;
        }

        private void InitConfigPeriferiche()
        {
            //Impostiamo i dati di connessione con la centrale
            TorvaVo.Cls.ClsApplication.IdDispositivo = ClsApplication.Centrale.head.IdDispositivo;
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);
            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.WlinkSiteCode;
            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.WlinkSiteCode;
            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;
        }

        /// <summary>
        /// Builds the list passed to the peripheral dialog. It always covers all channels, whatever
        /// the grid filter says.
        /// </summary>
        private List<ClsInfoCanale> GetListInfoCanale()
        {
            List<ClsInfoCanale> l = new List<ClsInfoCanale>();

            for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
            {
                var ci = new ClsInfoCanale();
                ci.Index = i;
                ci.DeviceType = ClsApplication.Centrale.prog.CanaleDispositivo[i];
                ci.Address = ClsApplication.Centrale.prog.CanaleIndirizzo[i];
                ci.Name = ClsApplication.GetChannelName(i);
                l.Add(ci);
            }

            return l;
        }

        /// <summary>
        /// Resets the selected channel through ClsApplication and then rebuilds the grid so the
        /// change shows.
        /// </summary>
        private void BtResetCanale_Click(object sender, RoutedEventArgs e)
        {
            ClsCanaleGrid rgc = (ClsCanaleGrid)GridCanali.SelectedItem;
            if (rgc == null)
                return;

            ClsApplication.ResetCanale(rgc.Index);

            SetDataToList();
            SetGrid();
        }


        #endregion

        #region WLINK BRIDGE EVENTS

        /// <summary>
        /// Removing before adding works because delegates on the same target and method compare
        /// equal. One existing subscription stays one, and none becomes one.
        /// </summary>
        private void ReloadUsbPodData()
        {
            //Unsubscribe
            ClsApplication.Centrale.usbPod.FastSyncCompleted -= new EventHandler(UsbPod_FastSyncCompleted);
            ClsApplication.Centrale.usbPod.FastSyncError -= new EventHandler(UsbPod_FastSyncError);
            //Subscribe
            ClsApplication.Centrale.usbPod.FastSyncCompleted += new EventHandler(UsbPod_FastSyncCompleted);
            ClsApplication.Centrale.usbPod.FastSyncError += new EventHandler(UsbPod_FastSyncError);
        }


        /// <summary>
        /// Rebuilds on the UI thread; the dispatcher call inside SetGrid then runs inline.
        /// </summary>
        private void UsbPod_UsbPodCompletedCp(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => { SetDataToList(); SetGrid(); });
        }


        /// <summary>
        /// The sender carries the pod's UsbPodCmdData rather than the event args. The channel is
        /// written on the calling thread, before the UI work is dispatched.
        /// </summary>
        private void UsbPod_FastSyncCompleted(object sender, EventArgs e)
        {
            if (sender == null)
                return;

            //Parse Args
            ClsUsbPod.UsbPodCmdData Data = (ClsUsbPod.UsbPodCmdData)sender;

            //Assegnazione periferica a primo canale libero
            int ChFree = ClsApplication.GetIndexCanaleLibero();
            //Periferica senza canale assegnato
            if (ChFree > -1)
            {
                //Salvataggio programmazione
                ClsApplication.Centrale.prog.CanaleDispositivo[ChFree] = Data.TipoPeriferica;
                // Only the device type and the address are stored; the output nibble of the
                // channel is left as it was.
                ClsApplication.Centrale.prog.CanaleIndirizzo[ChFree] = Data.IdPeriferica;

                //CHECK UNIVERSAL ON NEW DEVICE
                iMX.Utils.TipoDetector(Data.TipoPeriferica);
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                //End FastSync
                ClsApplication.HideProgress();

                //Rebuild
                ReloadData();

                // With no free channel the device is not stored: the progress still closes and the
                // grid reloads, but no message appears.
                if (ChFree < 0) return; // nessuno slot libero
                //...msg
                string ChFreeName = ClsApplication.GetChannelName(ChFree);
                ClsApplication.ShowMessage("FastSync completato: " + ChFreeName, false);
            });
        }

        /// <summary>
        /// A null sender gives a generic message. Otherwise the numeric error code is shown as its
        /// EnumUsbPodError name, and the FastSync handlers are re-subscribed.
        /// </summary>
        private void UsbPod_FastSyncError(object sender, EventArgs e)
        {
            if (sender == null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //End FastSync
                    ClsApplication.HideProgress();

                    ClsApplication.ShowMessage("Errore UsbPod", false);
                });

                return;
            }

            ClsUsbPod.UsbPodCmdData d = (ClsUsbPod.UsbPodCmdData)sender;

            Application.Current.Dispatcher.Invoke(() =>
            {
                //Conversione errore
                ClsUsbPod.EnumUsbPodError ErrorEnum = (ClsUsbPod.EnumUsbPodError)d.Error;
                //End FastSync
                ClsApplication.HideProgress();
                ClsApplication.ShowMessage("Errore FastSync: " + ErrorEnum.ToString(), true);

                //Reload
                ReloadUsbPodData();
            });
        }

        #endregion

        #region EVENTS FORM PERIFERICHE

        /// <summary>
        /// Raised by the peripheral dialog with a ClsInfoCanale as sender, and writes it at that
        /// channel's Index. A null sender skips the write and only reloads.
        /// </summary>
        private void FrmP_AggiornamentoDati(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                //Aggiornamento dei dati all'interno della memoria di WLink
                ClsInfoCanale ci = (ClsInfoCanale)sender;
                if (ci != null)
                {
                    ClsApplication.Centrale.prog.CanaleDispositivo[ci.Index] = ci.DeviceType;
                    ClsApplication.Centrale.prog.CanaleIndirizzo[ci.Index] = ci.Address;
                }

                //Rebuild
                ReloadData();
            });
        }

        #endregion

        /// <summary>
        /// Row model for the grid. The Str properties and the image are read-only views over the
        /// raw fields.
        /// </summary>
        internal class ClsCanaleGrid
        {
            public int Index { get; set; } //index
            public int Numero { get; set; }
            public byte Dispositivo { get; set; }
            public UInt16 Indirizzo { get; set; }
            public byte Uscita { get; set; }

            public string DispositivoStr
            {
                get
                {
                    // An address of 0 marks the channel as not programmed for display, even when
                    // its device type is not 0.
                    if (Indirizzo == 0)
                        return "Non programmato";

                    // Shows the enum member's name with underscores turned into spaces.
                    return ((ClsApplication.enumPeriferiche)Dispositivo).ToString().Replace("_", " ");
                }
            }

            public string IndirizzoStr
            {
                get
                {
                    if (Indirizzo == 0)
                        return "-";

                    return Indirizzo.ToString();
                }
            }

            public string UscitaStr
            {
                get
                {
                    // An output of 0 is shown as "-".
                    if (Uscita == 0)
                        return "-";

                    return Uscita.ToString();
                }
            }

            public BitmapImage ImgDispositivo
            {
                get
                {
                    return ClsApplication.ImmaginePeriferica(Dispositivo);
                }
            }
        }

        /// <summary>
        /// Only starts the learning. The progress shown here is closed by FastSyncCompleted or
        /// FastSyncError when the pod reports back.
        /// </summary>
        private void BtFastSync_Click(object sender, RoutedEventArgs e)
        {
            ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");

            //Start FastSync
            ClsApplication.Centrale.usbPod.numTxStream = 0;
            ClsApplication.Centrale.usbPod.FastSync(ClsApplication.Centrale.prog.WlinkSiteCode, ClsUsbPod.EnumFastSyncType.FAST_SYNC_DETECTOR, false);
        }

        /// <summary>
        /// Opens the filter context menu on a normal click instead of a right click.
        /// </summary>
        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Both check handlers save the new state first and then rebuild, because SetDataToList
        /// reads the menu's IsChecked.
        /// </summary>
        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
        {
            set.FrmCanaliVisualizzaSoloProgrammati = true;
            set.Save();

            SetDataToList();
            SetGrid();
        }

        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
        {
            set.FrmCanaliVisualizzaSoloProgrammati = false;
            set.Save();

            SetDataToList();
            SetGrid();
        }
    }
}
