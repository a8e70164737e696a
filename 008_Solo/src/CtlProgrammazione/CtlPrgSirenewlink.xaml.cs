/*
 * Lists the wireless siren slots held in the central unit's programming and lets the user learn,
 * pick, edit or reset them. On load it restores the saved "show only programmed" filter,
 * subscribes to the USB pod's fast-sync events, then builds grid rows from the parallel per-slot
 * arrays in Centrale.prog (type, address, path) and rebinds the grid. Each action that writes
 * those arrays is followed by a rebuild and rebind of the list. Fast-sync results may arrive off
 * the UI thread, so UI work goes through the dispatcher, and the event subscriptions are removed
 * on unload.
 */
using Solo.Cls;
using Solo.FormsUtils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static TorvaVo.Cls.ClsInfoPeriferica;
using static UsbPod.ClsUsbPod;

namespace Solo.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgSirenewlink.xaml
    /// </summary>
    public partial class CtlPrgSireneWlink : UserControl
    {
        /// <summary>
        /// Persisted user settings; the filter flag is read on load and written with Save whenever
        /// the menu item is toggled.
        /// </summary>
        Properties.Settings set = new Properties.Settings();
        /// <summary>
        /// The same list instance is cleared and refilled on every rebuild, so assigning it again
        /// as ItemsSource changes nothing by itself and SetGrid must also call Items.Refresh.
        /// </summary>
        List<ClsSireneWlinkGrid> listSirene = new List<ClsSireneWlinkGrid>();
        public CtlPrgSireneWlink()
        {
            InitializeComponent();
            listSirene = new List<ClsSireneWlinkGrid>();
        }

        /// <summary>
        /// Setting IsChecked raises Checked or Unchecked only when the value actually changes, and
        /// those handlers rebuild the list themselves; the explicit rebuild below covers the case
        /// where the value is unchanged.
        /// </summary>
        private void CtlPrgUscite_Loaded(object sender, RoutedEventArgs e)
        {
            MnVediSoloProgrammati.IsChecked = set.FrmSireneWlinkVisualizzaSoloProgrammati;
            ClsApplication.Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;

            SetDataToList();
            SetGrid();
        }
        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the subscriptions made on load so a control that has left the tree no
            // longer reacts to fast-sync results.
            ClsApplication.Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            ClsApplication.Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;
        }
        /// <summary>
        /// Reads the menu item, so it must run on the UI thread; the event handlers below call it
        /// inside Dispatcher.Invoke.
        /// </summary>
        public void ReloadData()
        {
            MnVediSoloProgrammati.IsChecked = set.FrmSireneWlinkVisualizzaSoloProgrammati;
            SetDataToList();
            SetGrid();
        }
        private void Centrale_ProgrammingRequestEvent(object? sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                SetDataToList();
                SetGrid();

            }));
        }

        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Creates one row per slot from 0 to MaxSireneWlink - 1. Index is the zero-based position
        /// in the prog arrays, and Numero and Nome are one-based: for i = 2 the row has Index 2,
        /// Numero 3 and the name "Sirena Wlink 3".
        /// </summary>
        private void SetDataToList()
        {
            try
            {
                listSirene.Clear();
                int numSirWlink = ClsApplication.Centrale.MaxSireneWlink; 
                for (int i = 0; i < numSirWlink; i++)
                {
                    ClsSireneWlinkGrid riga = new ClsSireneWlinkGrid();
                    riga.Index = i;
                    riga.Numero = i + 1;
                    riga.Nome = "Sirena Wlink " + (i + 1).ToString();
                    riga.Tipo = ClsApplication.Centrale.prog.PrgWlinkSireneTipo[i];
                    riga.Indirizzo = ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[i];
                    riga.Path = ClsApplication.Centrale.prog.PrgWlinkSirenePaths[i];
                    bool add = true;
                    // With the filter on, slots whose type is 0 are left out, so row positions in
                    // the grid can differ from slot indexes; the code therefore uses riga.Index
                    // and never the row position.
                    if (MnVediSoloProgrammati.IsChecked)
                    {
                        add = riga.Tipo != 0;
                    }
                    if (add) listSirene.Add(riga);
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, which can leave the list partially filled; the grid
                // then shows whatever rows were added before the exception.
                ClsApplication.SaveLogsFile("CtlPrgSireneWlink", "SetDataToList", "-", ex.Message);
            }
        }

        private void SetGrid()
        {
            // Invoke through the dispatcher makes SetGrid callable from any thread.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                GridSirene.ItemsSource = listSirene;
                GridSirene.Items.Refresh();
            }));
        }

        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClsSireneWlinkGrid selectedSirena = (ClsSireneWlinkGrid)GridSirene.SelectedItem;
            if (selectedSirena == null) return;
            // The slot index is passed to the dialog, and the grid is reloaded only when the
            // dialog reports a positive result.
            FrmProgrammaSirenaWlink frmP = new FrmProgrammaSirenaWlink(selectedSirena.Index);
            frmP.ShowDialog();
            if (frmP.DialogResult.Value)
            {
                SetDataToList();
                SetGrid();
            }
        }

        private void GridCanali_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DataGridEditAction tmp = e.EditAction;
        }

        private void BtFastSync_Click(object sender, RoutedEventArgs e)
        {
            // The progress window opened here is closed by the completion or error handler, which
            // runs when the pod raises the events subscribed on load.
            ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
            ClsApplication.Centrale.usbPod.FastSync(ClsApplication.Centrale.prog.PrgWlinkSiteCode, EnumFastSyncType.FAST_SYNC_SIREN, true);
        }

        private void UsbPod_FastSyncError(object? sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ClsApplication.HideProgress();
            }));
            // A null sender carries no command data, so only a generic error message can be shown.
            if (sender == null)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    // errore generico
                    ClsApplication.ShowMessage("Errore FastSync", false);
                }));
                return;
            }
            // Otherwise the sender is the pod's command data, and its Error value is appended to
            // the message.
            UsbPodCmdData data = (UsbPodCmdData)sender;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ClsApplication.ShowMessage("Errore FastSync: " + data.Error.ToString(), false);
            }));
        }
        private void UsbPod_FastSyncCompleted(object? sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            UsbPodCmdData data = (UsbPodCmdData)sender;
            // The learned device goes into the first free slot returned here; -1 means no slot is
            // free, and nothing is written in that case.
            int index = ClsApplication.GetIndexWlinkSirenLibero();
            if (index > -1)
            {
                // These writes happen on the calling thread, before the dispatcher block reloads
                // the grid to show them.
                ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[index] = data.IdPeriferica;
                ClsApplication.Centrale.prog.PrgWlinkSireneTipo[index] = data.TipoPeriferica;
                
            }
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ClsApplication.HideProgress();
                ReloadData();
                if (index > -1)
                {
                    string numPeriferica = "Sirena Wlink " + (index + 1).ToString();
                    ClsApplication.ShowMessage("FastSync completato: " + numPeriferica, false);
                }
                else
                {
                    ClsApplication.ShowMessage("Errore FastSync: nessuna sirena Wlink libera", false);
                }
            }));
        }
        private void BtReset_Click(object sender, RoutedEventArgs e)
        {
            ClsSireneWlinkGrid selectedSirenaWlink = (ClsSireneWlinkGrid)GridSirene.SelectedItem;
            if (selectedSirenaWlink == null) return;
            int indexSW = selectedSirenaWlink.Index;
            // The bounds check keeps the four array writes inside the slot range.
            if (indexSW > -1 && indexSW <ClsApplication.Centrale.MaxSireneWlink)
            {
                // Resetting the slot writes the values that mark it as unprogrammed; with type 0
                // the row is hidden while the filter is on.
                ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[indexSW] = 512;
                ClsApplication.Centrale.prog.PrgWlinkSireneTipo[indexSW] = 0;
                ClsApplication.Centrale.prog.PrgWlinkSirenePaths[indexSW] = 0;
                ClsApplication.Centrale.prog.PrgWlinkSireneFlags[indexSW] = 0;
            }
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ReloadData();
            }));
        }
        #region menu filtro tabella

        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
        {
            // The choice is saved right away so the next load restores the same filter.
            set.FrmSireneWlinkVisualizzaSoloProgrammati = true;
            set.Save();
            SetDataToList();
            SetGrid();
        }
        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
        {
            set.FrmSireneWlinkVisualizzaSoloProgrammati = false;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        #endregion
        #region scelta Periferica
        /// <summary>
        /// Copies the theme, site code and extender limit into the static state of the TorvaVo
        /// library; this has to run before the picker form is built, because the form works from
        /// that state.
        /// </summary>
        private void InitConfigPeriferiche()
        {
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);
            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;
            TorvaVo.Cls.ClsApplication.NumIplus = 0;
            
        }

        private void BtSceltaPeriferica_Click(object sender, RoutedEventArgs e)
        {
            InitConfigPeriferiche();
            TorvaVo.FrmSceltaPerifericaVarie frmPeriferiche = new TorvaVo.FrmSceltaPerifericaVarie(TorvaVo.FrmSceltaPerifericaVarie.TipoPerifericaScelta.SIREN);
            // The picker receives every slot, unfiltered, so info.index in its updates always maps
            // back to the prog arrays.
            frmPeriferiche.Sirene=GetListSireneWlink();
            // The update handler stays attached only while the modal picker is open.
            frmPeriferiche.AggiornamentoDati += FrmV_AggiornamentoDati;
            frmPeriferiche.ShowDialog();
            frmPeriferiche.AggiornamentoDati -= FrmV_AggiornamentoDati;
        }

        private List<TorvaVo.Cls.ClsInfoPeriferica> GetListSireneWlink()
        {
            List<TorvaVo.Cls.ClsInfoPeriferica> listSir = new List<TorvaVo.Cls.ClsInfoPeriferica>();
            // Each entry records its slot in index and copies the slot's current address and type;
            // the names here are "Sirena n", not the grid's "Sirena Wlink n".
            for (int z = 0; z < ClsApplication.Centrale.MaxSireneWlink; z++)
            {
                TorvaVo.Cls.ClsInfoPeriferica SirenaWlink = new TorvaVo.Cls.ClsInfoPeriferica();
                SirenaWlink.index=z;
                SirenaWlink.TipoPeriferica = EnumTipoFunzioneRadio.SIRENA_WLINK;
                SirenaWlink.Nome ="Sirena " + (z + 1).ToString();
                SirenaWlink.Address = ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[z];
                SirenaWlink.DeviceType = ClsApplication.Centrale.prog.PrgWlinkSireneTipo[z];
                listSir.Add(SirenaWlink);
            }
            return listSir;
        }
        /// <summary>
        /// Riceve le variazioni apportate alla Periferica e aggiorna database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmV_AggiornamentoDati(object? sender, EventArgs e)
        {
            // The sender is the changed device info. Only siren entries write their type and
            // address back at info.index, and a null sender shows an error; the grid is reloaded
            // in every case.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                TorvaVo.Cls.ClsInfoPeriferica info = (TorvaVo.Cls.ClsInfoPeriferica)sender;
                if (info != null)
                {
                    if (info.TipoPeriferica == EnumTipoFunzioneRadio.SIRENA_WLINK)
                    {
                        ClsApplication.Centrale.prog.PrgWlinkSireneTipo[info.index] = (byte)info.DeviceType;
                        ClsApplication.Centrale.prog.PrgWlinkSireneIndirizzo[info.index] = info.Address;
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
        /// Row model for the grid; only StringTipo and ImgDispositivo are computed, and they are
        /// recalculated from Tipo on every read.
        /// </summary>
        internal class ClsSireneWlinkGrid
        {
            public int Index { get; set; }
            public int Numero { get; set; }
            public string Nome { get; set; }
            public byte Tipo { get; set; }
            /// <summary>
            /// The type byte is cast to the enumPeriferiche enum and its name is shown with
            /// underscores turned into spaces; a value with no named member shows as the plain
            /// number.
            /// </summary>
            public string StringTipo { get { return ((iMX.Utils.enumPeriferiche)Tipo).ToString().Replace("_", " "); } }
            public System.Windows.Media.Imaging.BitmapImage ImgDispositivo { get { return ClsApplication.ImmaginePeriferica(Tipo); } }
            public int Indirizzo { get; set; }
            public byte Path { get; set; }
        }
    }
}
