/*
 * Shows the Wlink siren slots, from 0 to Centrale.MaxSireneWlink minus one, in a grid, with an
 * optional filter for programmed slots whose state is saved in settings. Rows are rebuilt from the
 * prog arrays on load, on reload, on the panel's programming request, after a dialog, after
 * FastSync and after a reset. FastSync asks usbPod to learn a device, and the completion handler
 * writes the result into the first free slot. The device picker receives all slots after
 * InitConfigPeriferiche copies the configuration into TorvaVo's static state, and it writes
 * changes back through AggiornamentoDati. All handlers change the prog arrays by slot Index,
 * because filtered rows do not line up with slots.
 */
using TorvaVo.Cls;
using ImxGate.Cls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using UsbPod;
using ClsApplication = ImxGate.Cls.ClsApplication;

namespace ImxGate.CtlProgrammazione
{
    public partial class CtlPrgSireneWlink : UserControl
    {
        Properties.Settings set = new Properties.Settings();
        /// <summary>
        /// The grid's ItemsSource, refilled in place by SetDataToList. SetGrid refreshes the items
        /// because the reference stays the same.
        /// </summary>
        List<ClsSireneWlinkGrid> listSirene = new List<ClsSireneWlinkGrid>();

        public CtlPrgSireneWlink()
        {
            InitializeComponent();

            listSirene = new List<ClsSireneWlinkGrid>();
        }

        private void CtlPrgUscite_Loaded(object sender, RoutedEventArgs e)
        {
            // The menu state is restored before SetDataToList runs, because the filter reads
            // IsChecked.
            MnVediSoloProgrammati.IsChecked = set.FrmSireneWlinkVisualizzaSoloProgrammati;

            ClsApplication.Centrale.ProgrammingRequestEvent += Centrale_ProgrammingRequestEvent;
            // The two FastSync handlers are attached here and detached in Grid_Unloaded, as is the
            // programming-request handler.
            ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;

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
            MnVediSoloProgrammati.IsChecked = set.FrmSireneWlinkVisualizzaSoloProgrammati;

            SetDataToList();
            SetGrid();
        }
        private void Centrale_ProgrammingRequestEvent(object sender, EventArgs e)
        {
            // Invoke moves the rebuild onto the UI thread and blocks the caller until it finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetDataToList();
                SetGrid();
            });
        }
        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            // A left click opens the button's context menu, which holds the programmed-only filter
            // item.
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// With the filter on, slots of type NON_REGISTRATO are skipped. A row's position then no
        /// longer matches its slot, so handlers must use Index.
        /// </summary>
        void SetDataToList()
        {
            try
            {

                listSirene.Clear();


                // Every slot is visited so that Index keeps the true slot number. If an array
                // index fails, the catch logs the error and the grid keeps the rows added so far.
                int maxItems = ClsApplication.Centrale.MaxSireneWlink;
                for (int i = 0; i < maxItems; i++)
                {
                    ClsSireneWlinkGrid cgi = new ClsSireneWlinkGrid();
                    cgi.Index = i;
                    cgi.Numero = i + 1;
                    cgi.Nome = ClsApplication.GetWlinkSirenName(i);
                    cgi.Tipo = ClsApplication.Centrale.prog.PrgWlinkSireneTipo[i];
                    cgi.Indirizzo = ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[i];
                    cgi.Path = ClsApplication.Centrale.prog.PrgWlinkSirenePaths[i];

                    bool showElement = true;
                    // With the filter off, showElement stays true and every slot gets a row.
                    if (this.MnVediSoloProgrammati.IsChecked) showElement = cgi.Tipo != (byte)ClsApplication.enumPeriferiche.NON_REGISTRATO;

                    if (showElement)
                        listSirene.Add(cgi);
                }

            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile("CtlPrgSireneWlink", "SetDataToList", "-", ex.Message, false);
            }
        }
        void SetGrid()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                GridSirene.ItemsSource = listSirene;
                GridSirene.Items.Refresh();
            });
        }

        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsSireneWlinkGrid selectedItem = (ClsSireneWlinkGrid)GridSirene.SelectedItem;
            if (selectedItem == null) return;

            // The dialog receives the slot Index. The grid is rebuilt only when the dialog returns
            // true.
            FormsUtils.FrmProgrammaSirenaWlink frm = new FormsUtils.FrmProgrammaSirenaWlink(selectedItem.Index);
            frm.ShowDialog();
            if ((bool)frm.DialogResult)
            {
                SetDataToList();
                SetGrid();
            }
        }
        private void GridCanali_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var editAction = e.EditAction;
         
        }
        private void BtFastSync_Click(object sender, RoutedEventArgs e)
        {
            // The progress box shown here is hidden by the FastSync error or completion handler
            // attached on Loaded. The request uses the program's site code and the siren sync
            // type.
            ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
            ClsApplication.Centrale.usbPod.FastSync(ClsApplication.Centrale.prog.PrgWlinkSiteCode, ClsUsbPod.EnumFastSyncType.FAST_SYNC_SIREN, false);
        }

        private void UsbPod_FastSyncError(object sender, EventArgs e)
        {
            // Progress is hidden first in every case. A null sender gets a generic message;
            // otherwise the sender is read as UsbPodCmdData and its Error is appended to the
            // message.
            Application.Current.Dispatcher.Invoke(() => { ClsApplication.HideProgress(); });

            if (sender == null)
            {
                Application.Current.Dispatcher.Invoke(() => { ClsApplication.ShowMessage("Errore FastSync", false); });
            }
            else
            {

                ClsUsbPod.UsbPodCmdData receivedData = (ClsUsbPod.UsbPodCmdData)sender;
                Application.Current.Dispatcher.Invoke(() => { ClsApplication.ShowMessage("Errore FastSync: " + receivedData.Error.ToString(), false); });
            }
        }
        private void UsbPod_FastSyncCompleted(object sender, EventArgs e)
        {
            // With a null sender nothing changes in the program or on screen.
            if (sender == null)
            {
                return;
            }

            ClsUsbPod.UsbPodCmdData receivedData = (ClsUsbPod.UsbPodCmdData)sender;


            // A negative result means no free slot, so nothing is written. With a free slot 3,
            // IdPeriferica goes into PrgWlinkSireneIndirizzo[3] and TipoPeriferica into
            // PrgWlinkSireneTipo[3]. These writes run on the thread that raised the event, before
            // the dispatcher call.
            int i = ClsApplication.GetIndexWlinkSirenLibero();
            if (i > -1)
            {
                ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[i] = receivedData.IdPeriferica;
                ClsApplication.Centrale.prog.PrgWlinkSireneTipo[i] = receivedData.TipoPeriferica;
            }

            // The grid reloads even when no slot was free. The success message names the slot only
            // when one was filled.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsApplication.HideProgress();
                ReloadData();
                if (i < 0) return; // nessuno slot libero
                string nomeperiferica = ClsApplication.GetWlinkSirenName(i);
                ClsApplication.ShowMessage("FastSync completato: " + nomeperiferica, false);
            });
        }

        /// <summary>
        /// Returns the slot to its default state. The name uses the one-based number, so index 2
        /// becomes "Sirena Wlink 3". The type becomes NON_REGISTRATO, path and flags are zeroed, and
        /// the address is set to 512. The range check keeps idx inside the arrays.
        /// </summary>
        private void BtReset_Click(object sender, RoutedEventArgs e)
        {
            ClsSireneWlinkGrid selectedItem = (ClsSireneWlinkGrid)GridSirene.SelectedItem;
            if (selectedItem == null) return;

            int idx = selectedItem.Index;
            if (idx > -1 && idx < ClsApplication.Centrale.MaxSireneWlink)
            {
                ClsApplication.SetWlinkSirenName(idx, "Sirena Wlink " + (idx + 1).ToString());
                ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[idx] = 512;
                ClsApplication.Centrale.prog.PrgWlinkSireneTipo[idx] = (byte)ClsApplication.enumPeriferiche.NON_REGISTRATO;
                ClsApplication.Centrale.prog.PrgWlinkSirenePaths[idx] = 0x00;
                ClsApplication.Centrale.prog.PrgWlinkSireneFlags[idx] = 0x00;
            }

            // The reload runs after the range check whatever its outcome, so the grid always
            // reflects the arrays.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ReloadData();
            });
        }

        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
        {
            // Save persists the choice, so Loaded and ReloadData restore it next time. The list is
            // then rebuilt under the new filter.
            set.FrmSireneWlinkVisualizzaSoloProgrammati = true;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same as the Checked handler, but clears the setting so every slot is listed again.
            set.FrmSireneWlinkVisualizzaSoloProgrammati = false;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// Copies theme, site code, the extender limit and NumIplus into the static state of
        /// TorvaVo. It runs before each dialog so that state reflects the current
        /// program.
        /// </summary>
        void InitConfigPeriferiche()
        {
            // The cast maps the theme by numeric value, so both theme enums must share their
            // numbering.
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);

            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            // The site code is written to two TorvaVo fields, PrgWlinkSiteCode and
            // TipoConnessione.IdSistemaWlink.
            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.PrgWlinkSiteCode;

            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;
            TorvaVo.Cls.ClsApplication.NumIplus = ClsApplication.Centrale.head.NumIplus;


        }

        private void BtSceltaPeriferica_Click(object sender, RoutedEventArgs e)
        {
            InitConfigPeriferiche();

            TorvaVo.FrmSceltaPerifericaVarie frmV = new TorvaVo.FrmSceltaPerifericaVarie(TorvaVo.FrmSceltaPerifericaVarie.TipoPerifericaScelta.SIREN);
            frmV.Sirene = GetListSireneWlink();

            // The dialog is modal, so the handler is attached for its whole lifetime and detached
            // once it closes. Updates raised while it is open go to FrmV_AggiornamentoDati.
            frmV.AggiornamentoDati += FrmV_AggiornamentoDati;

            frmV.ShowDialog();
            frmV.AggiornamentoDati -= FrmV_AggiornamentoDati;
        }


        /// <summary>
        /// Lists every slot, NON_REGISTRATO ones included, whatever the grid filter is. The index
        /// field carries the slot number back.
        /// </summary>
        List<ClsInfoPeriferica> GetListSireneWlink()
        {
            List<ClsInfoPeriferica> ret = new List<ClsInfoPeriferica>();

            for (int i = 0; i < ClsApplication.Centrale.MaxSireneWlink; i++)
            {
                ClsInfoPeriferica cip = new ClsInfoPeriferica();
                cip.index = i;
                cip.TipoPeriferica = ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK;
                cip.Nome = ClsApplication.GetWlinkSirenName(i);
                cip.Address = ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[i];
                // The raw type byte is passed as it stands, and FrmV_AggiornamentoDati casts
                // DeviceType back to a byte when storing it.
                cip.DeviceType = ClsApplication.Centrale.prog.PrgWlinkSireneTipo[i];
                ret.Add(cip);
            }

            return ret;
        }
        private void FrmV_AggiornamentoDati(object sender, EventArgs e)
        {
            // The sender carries the updated ClsInfoPeriferica, and a null sender shows the sync
            // error message. Only SIRENA_WLINK entries are written. The reload runs in every case.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsInfoPeriferica cip = (ClsInfoPeriferica)sender;
                if (cip != null)
                {
                    if (cip.TipoPeriferica == ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK)
                    {
                        // cip.index is the slot number set in GetListSireneWlink, so the write
                        // lands in the slot the picker was given.
                        ClsApplication.Centrale.prog.PrgWlinkSireneTipo[cip.index] = (byte)cip.DeviceType;
                        ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[cip.index] = cip.Address;
                    }
                }
                else
                {
                    ClsApplication.ShowMessage("Errore sincronizzazione dispositivo", false);
                }


                ReloadData();

            });
        }

        internal class ClsSireneWlinkGrid
        {
            public int Index { get; set; }
            public int Numero { get; set; }
            public string Nome { get; set; }
            /// <summary>
            /// Holds the raw byte from PrgWlinkSireneTipo; StringTipo and ImgDispositivo are both
            /// derived from it.
            /// </summary>
            public byte Tipo { get; set; }
            /// <summary>
            /// The enum name with underscores turned into spaces, e.g. NON_REGISTRATO shows as "NON
            /// REGISTRATO".
            /// </summary>
            public string StringTipo { get { return ((ClsApplication.enumPeriferiche)this.Tipo).ToString().Replace("_", " "); } }
            /// <summary>
            /// Computed on each read from the raw type through ImmaginePeriferica.
            /// </summary>
            public System.Windows.Media.Imaging.BitmapImage ImgDispositivo { get { return ClsApplication.ImmaginePeriferica(this.Tipo); } }
            public int Indirizzo { get; set; }
            /// <summary>
            /// Copied from PrgWlinkSirenePaths for the slot.
            /// </summary>
            public byte Path { get; set; }
        }
    }
}
