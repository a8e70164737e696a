/*
 * Lists the Wlink terminal slots in the GridSirene grid, building one row per slot up to
 * MaxTerminaliWlink from the programming arrays for type, address and groups. A context-menu
 * check, persisted in the settings, can limit the grid to programmed slots. The rows are rebuilt
 * on load, on a central programming request, after a dialog returns OK, and when the filter
 * changes. Slots can be changed in four ways: a programming form opened by double-click, Reset, a
 * FastSync that asks the USB pod to learn a device and stores it in the first free slot, and the
 * peripheral chooser form, whose AggiornamentoDati events write back type and address. Event
 * subscriptions to the central and the pod are added on Loaded and removed on Unloaded.
 */
using TorvaVo.Cls;
using TorvaVo;
using UsbPod;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ClsApplication = ImxGate.Cls.ClsApplication;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgTerminaliWlink.xaml
    /// </summary>
    public partial class CtlPrgTerminaliWlink : UserControl
    {
        Properties.Settings set = new Properties.Settings();

        public CtlPrgTerminaliWlink()
        {
            InitializeComponent();
            listSirene = new List<ClsTerminaliWlinkGrid>();
        }

        private void CtlPrgUscite_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;

            // The pod's FastSync result arrives only through these two events, so they must be
            // subscribed before BtFastSync_Click can be useful.
            ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;

            // The saved filter is applied before the list is built, so the first display already
            // respects it. Setting IsChecked to true also raises MnVediSoloProgrammati_Checked,
            // which saves and rebuilds as well.
            MnVediSoloProgrammati.IsChecked = set.FrmTerminaliWlinkVisualizzaSoloProgrammati;
            SetDataToList();
            SetGrid();
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.ProgrammingRequestEvent -= Centrale_ProgrammingRequestEvent;

            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
        }

        public void ReloadData()
        {
            MnVediSoloProgrammati.IsChecked = set.FrmTerminaliWlinkVisualizzaSoloProgrammati;
            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// The central may raise this event off the UI thread, so the rebuild is marshalled through
        /// the dispatcher.
        /// </summary>
        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetDataToList();
                SetGrid();
            }));
        }

        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            // The filter menu is the button's context menu, and it is opened on a left click.
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// This single list is cleared and refilled on every rebuild and remains the grid's
        /// ItemsSource.
        /// </summary>
        System.Collections.Generic.List<ClsTerminaliWlinkGrid> listSirene = new System.Collections.Generic.List<ClsTerminaliWlinkGrid>();

        /// <summary>
        /// Walks every slot up to MaxTerminaliWlink. With the filter on, slots whose Tipo is 0 are
        /// skipped. Index and Numero still keep the slot number, so filtered rows map to the right
        /// array entries.
        /// </summary>
        private void SetDataToList()
        {
            listSirene.Clear();
            int num = ClsApplication.Centrale.MaxTerminaliWlink;
            for (int index = 0; index < num; index++)
            {
                ClsTerminaliWlinkGrid termGrid = new ClsTerminaliWlinkGrid();
                termGrid.Index = index;
                termGrid.Numero = index + 1;
                termGrid.Nome = ClsApplication.GetWlinkTerminalName(index);
                termGrid.Tipo = ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[index];
                termGrid.Indirizzo = ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[index];
                termGrid.Gruppi = ClsApplication.Centrale.prog.PrgGruppiTerminaliWlink[index];

                bool aggiungi = true;
                // IsChecked is a nullable bool, so an indeterminate state counts as off and every
                // slot is listed.
                if (MnVediSoloProgrammati.IsChecked == true)
                {
                    aggiungi = termGrid.Tipo != 0;
                }

                if (aggiungi == true)
                {
                    listSirene.Add(termGrid);
                }
            }
        }

        private void SetGrid()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Reassigning the same list does not make the grid notice new contents, so
                // Items.Refresh forces it to re-read them.
                GridSirene.ItemsSource = listSirene;
                GridSirene.Items.Refresh();
            }));
        }

        internal class ClsTerminaliWlinkGrid
        {
            public int Index { get; set; }
            public int Numero { get; set; }
            public string Nome { get; set; }

            public byte Tipo { get; set; }
            /// <summary>
            /// The type byte is cast to enumPeriferiche and its name is shown with spaces in place
            /// of underscores. A byte with no matching enum member shows as its number.
            /// </summary>
            public string StringTipo { get { return ((ClsApplication.enumPeriferiche)Tipo).ToString().Replace("_", " "); } }
            public System.Windows.Media.Imaging.BitmapImage ImgDispositivo { get { return ClsApplication.ImmaginePeriferica(Tipo); } }
            public int Indirizzo { get; set; }
            public byte Path { get; set; }
    
            public byte Gruppi { get; set; }
            public string StringGruppi
            {
                get { return ClsApplication.GetGruppiString(Gruppi); }
            }
        }

        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsTerminaliWlinkGrid termGrid = (ClsTerminaliWlinkGrid)GridSirene.SelectedItem;
            if (termGrid == null)
            {
                return;
            }

            // The form receives the slot index rather than the row position, so it edits the right
            // slot even when the filter hides some rows.
            FormsUtils.FrmProgrammaTerminaleWlink frm = new FormsUtils.FrmProgrammaTerminaleWlink(termGrid.Index);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                SetDataToList();
                SetGrid();
            }
        }

        private void GridCanali_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
        }

        private void BtFastSync_Click(object sender, RoutedEventArgs e)
        {
            // The progress window opened here is closed by whichever of UsbPod_FastSyncCompleted
            // or UsbPod_FastSyncError the pod raises.
            ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
            ClsApplication.Centrale.usbPod.FastSync(ClsApplication.Centrale.prog.PrgWlinkSiteCode, ClsUsbPod.EnumFastSyncType.FAST_SYNC_TERMINAL, false);
        }

        private void UsbPod_FastSyncError(object sender, EventArgs e)
        {
            // nascondo finestra di attesa
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClsApplication.HideProgress();
            }));
            // The pod passes the command data as sender. When sender is null, only a generic
            // message can be shown; otherwise its Error value is appended to the message.
            if (sender == null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ClsApplication.ShowMessage("Errore FastSync");
                }));
            }
            else
            {
                ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ClsApplication.ShowMessage("Errore FastSync: " + data.Error.ToString());
                }));
            }
        }

        private void UsbPod_FastSyncCompleted(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // The learned device's address and type are carried in the command data passed as
            // sender.
            ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;

            // GetIndexWlinkTerminalLibero returns −1 when no slot is free. In that case nothing is
            // written, but the progress window is still hidden and the grid reloaded.
            int index = ClsApplication.GetIndexWlinkTerminalLibero();
            if (index > -1)
            {
                ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[index] = data.IdPeriferica;
                ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[index] = data.TipoPeriferica;
            }

            // nascondo finestra di attesa
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClsApplication.HideProgress();
                ReloadData();
                if (index < 0) return; // nessuno slot libero
                // The name is read after ReloadData so that the message shows the slot the device
                // was stored in.
                string nomeTerm = ClsApplication.GetWlinkTerminalName(index);
                ClsApplication.ShowMessage("FastSync completato: " + nomeTerm);
            }));
        }

        /// <summary>
        /// Resets the selected slot to its unprogrammed defaults: default 1-based name, address
        /// 512, type 0 and terminal flags 0. Type 0 makes the slot count as unprogrammed for the
        /// filter. The range check uses MaxTerminaliWlink.
        /// </summary>
        private void BtReset_Click(object sender, RoutedEventArgs e)
        {
            ClsTerminaliWlinkGrid termGrid = (ClsTerminaliWlinkGrid)GridSirene.SelectedItem;
            if (termGrid == null)
            {
                return;
            }

            int index = termGrid.Index;
            if (index > -1 && index < ClsApplication.Centrale.MaxTerminaliWlink)
            {
                ClsApplication.SetWlinkTerminalName(index, "Terminale Wlink " + (index + 1).ToString());
                ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[index] = 512;
                ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[index] = 0;
                ClsApplication.Centrale.prog.PrgWlinkTerminaliFlags[index] = 0;
            }

            // ReloadData re-reads the filter setting, so with the filter on, the reset slot drops
            // out of the grid.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ReloadData();
            }));
        }

        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
        {
            // The choice is saved immediately, so ReloadData and the next load restore it.
            set.FrmTerminaliWlinkVisualizzaSoloProgrammati = true;
            set.Save();

            SetDataToList();
            SetGrid();
        }
 
        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
        {
            set.FrmTerminaliWlinkVisualizzaSoloProgrammati = false;
            set.Save();

            SetDataToList();
            SetGrid();
        }

        private void InitConfigPeriferiche()
        {
            // Copies the theme, the site code (used both as PrgWlinkSiteCode and as the
            // connection's IdSistemaWlink), the extender limit and NumIplus into the TorvaVo
            // library's static state. It runs before the chooser form is created so the form sees
            // the current values.
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ImxGate.Cls.ClsApplication.Theme);
            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ImxGate.Cls.ClsApplication.Centrale.MaxExtenderWlink;
            TorvaVo.Cls.ClsApplication.NumIplus = ImxGate.Cls.ClsApplication.Centrale.head.NumIplus;
        }

        private void BtSceltaPeriferica(object sender, RoutedEventArgs e)
        {
            InitConfigPeriferiche();
            TorvaVo.FrmSceltaPerifericaVarie frm = new TorvaVo.FrmSceltaPerifericaVarie(TorvaVo.FrmSceltaPerifericaVarie.TipoPerifericaScelta.TERMINALS);
            // The form gets a snapshot of every slot, including unprogrammed ones, independent of
            // the grid filter.
            frm.Terminali = GetListTerminaliWlink();
            // The handler is attached only while the modal dialog is open. ShowDialog blocks, so
            // the removal runs after the form closes.
            frm.AggiornamentoDati += Frm_AggiornamentoDati;
            frm.ShowDialog();
            frm.AggiornamentoDati -= Frm_AggiornamentoDati;
        }

        private List<ClsInfoPeriferica> GetListTerminaliWlink()
        {
            List<ClsInfoPeriferica> list = new List<ClsInfoPeriferica>();
            // Each entry carries its slot number in index, which Frm_AggiornamentoDati later uses
            // to write back into the programming arrays.
            for (int index = 0; index < ImxGate.Cls.ClsApplication.Centrale.MaxTerminaliWlink; index++)
            {
                ClsInfoPeriferica det = new ClsInfoPeriferica();
                det.index = index;
                det.TipoPeriferica = ClsInfoPeriferica.EnumTipoFunzioneRadio.TERMINALE_WLINK;
                det.Nome = ImxGate.Cls.ClsApplication.GetWlinkTerminalName(index);
                det.Address = ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[index];
                det.DeviceType = ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[index];
                list.Add(det);
            }
            return list;
        }

        private void Frm_AggiornamentoDati(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The form passes the updated ClsInfoPeriferica as sender, and a null sender is
                // reported as a synchronisation error.
                ClsInfoPeriferica det = (ClsInfoPeriferica)sender;
                if (det != null)
                {
                    if (det.TipoPeriferica == ClsInfoPeriferica.EnumTipoFunzioneRadio.TERMINALE_WLINK)
                    {
                        // Only entries of the TERMINALE_WLINK kind are written back, at the slot
                        // given by det.index, with DeviceType narrowed to a byte for the type
                        // array.
                        ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkTerminaliTipo[det.index] = (byte)det.DeviceType;
                        ImxGate.Cls.ClsApplication.Centrale.prog.PrgWlinkTerminaliIndirizzo[det.index] = det.Address;
                    }
                }
                else
                {
                    ImxGate.Cls.ClsApplication.ShowMessage("Errore sincronizzazione dispositivo");
                }
                // The grid reloads in every case, including errors and entries of other kinds.
                ReloadData();
            }));
        }
    }
}
