/*
 * Shows and edits the Wlink siren table held in the per-slot arrays of Centrale.prog (type,
 * address, path, flags) as rows of a WPF DataGrid. SetDataToList rebuilds listSirene from those
 * arrays and can skip unprogrammed slots when the menu filter is checked; SetGrid then binds the
 * list to GridSirene. Slots change in three ways: a FastSync auto-learn through Centrale.usbPod, a
 * reset of the selected row, and a TorvaVo device-choice dialog that reports its choice through
 * AggiornamentoDati. The usbPod handlers are attached on load and detached on unload, and each
 * change ends with ReloadData so the grid matches the arrays.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WlinkBridgeZENLELIX.Cls;
using UsbPod;
using System.Windows.Threading;
using static WlinkBridgeZENLELIX.Cls.ClsApplication;
using System.Windows.Media.Imaging;


namespace WlinkBridgeZENLELIX.CtlProgrammazione
{
  
    public partial class CtlPrgSireneWlink : UserControl
    {
        /// <summary>
        /// Holds the persisted "show only programmed" flag, which is read on load and reload and
        /// written by the Checked and Unchecked handlers.
        /// </summary>
        Properties.Settings set = new Properties.Settings();
        public CtlPrgSireneWlink()
        {
            InitializeComponent();
            listSirene = new List<ClsSireneWlinkGrid>();
        }
        /// <summary>
        /// The constructor replaces this list with a new one. After that the same instance is
        /// cleared and refilled in place, which is why SetGrid also calls Items.Refresh.
        /// </summary>
        List<ClsSireneWlinkGrid> listSirene = new List<ClsSireneWlinkGrid>();



        private void CtlPrgUscite_Loaded(object sender, RoutedEventArgs e)
        {
            // Changing IsChecked here can raise the Checked or Unchecked handler, which saves the
            // same value and rebuilds the list once more.
            MnVediSoloProgrammati.IsChecked = set.FrmSireneWlinkVisualizzaSoloProgrammati;

            // These subscriptions are removed in Grid_Unloaded, so a reloaded control does not
            // receive each event twice.
            Centrale.usbPod.UsbPodCompletedCp += UsbPod_UsbPodCompletedCp;
            Centrale.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            Centrale.usbPod.FastSyncError += UsbPod_FastSyncError;
            SetDataToList();
            SetGrid();
        }

    

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            Centrale.usbPod.UsbPodCompletedCp -= UsbPod_UsbPodCompletedCp;
            Centrale.usbPod.FastSyncCompleted -= UsbPod_FastSyncCompleted;
            Centrale.usbPod.FastSyncError -= UsbPod_FastSyncError;


        }
        public void ReloadData()
        {
            MnVediSoloProgrammati.IsChecked = set.FrmSireneWlinkVisualizzaSoloProgrammati;

            SetDataToList();
            SetGrid();
        }

        /// <summary>
        /// Runs the rebuild through the dispatcher because SetDataToList reads the menu item's
        /// state and the grid is a UI element.
        /// </summary>
        private void UsbPod_UsbPodCompletedCp(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetDataToList();
                SetGrid();
            });
        }

        private void BtFiltroTabella_Click(object sender, RoutedEventArgs e)
        {
            BtFiltroTabella.ContextMenu.IsOpen = true;
        }


        internal class ClsSireneWlinkGrid
        {
            public int Index { get; set; }
            public int Numero { get; set; }
            public byte Tipo { get; set; }
            public string StringTipo
            {
                get
                {
                    // Tipo 0 marks an empty slot. Any other value is shown as its enumPeriferiche
                    // name with underscores turned into spaces.
                    if (Tipo == 0)
                        return "Non programmato";
                    else return ((enumPeriferiche)Tipo).ToString().Replace("_"," ");
                }
            }
            public BitmapImage ImgDispositivo
            {
                get
                {
                    return ImmaginePeriferica(Tipo);
                }
            }

            public int Indirizzo { get; set; }
            public string IndirizzoStr
            {
                get
                {
                    // 512 is the address BtReset_Click writes into a cleared slot, and it is
                    // displayed as "-".
                    if (Indirizzo == 512) return "-";
                    else return Indirizzo.ToString();
                }
            }
            public byte Path { get; set; }
        }

        /// <summary>
        /// Walks every slot up to MaxSireneWlink. Index keeps the 0-based array position, and
        /// Numero is the 1-based label, so slot 0 shows as siren 1. An exception is swallowed and
        /// leaves the list holding whatever rows were added before it.
        /// </summary>
        private void SetDataToList()
        {
            try
            {
                listSirene.Clear();
                for (int n = 0; n < Centrale.MaxSireneWlink; n++)
                {
                    ClsSireneWlinkGrid c = new ClsSireneWlinkGrid();
                    c.Index = n;
                    c.Numero = n + 1;
                    c.Tipo = Centrale.prog.WlinkSireneTipo[n];
                    c.Indirizzo = Centrale.prog.WlinkSireneIndirizzo[n];
                    c.Path = Centrale.prog.WlinkSirenePaths[n];
                    bool addDispos = true;
                    // With the filter on, type-0 slots are left out, so row positions stop
                    // matching array positions. For this reason the handlers use c.Index rather
                    // than the row number.
                    if (MnVediSoloProgrammati.IsChecked)
                    {
                        addDispos = c.Tipo != 0;
                    }
                    if (addDispos)
                        listSirene.Add(c);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// ItemsSource is the same list every time, so Items.Refresh is what makes the grid re-read
        /// its refilled contents.
        /// </summary>
        void SetGrid()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                GridSirene.ItemsSource = listSirene;
                GridSirene.Items.Refresh();
            });
        }



        #region movimenti da grid
        private void GridCanali_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
               
            }
        }

        #endregion


        /// <summary>
        /// Starts a siren auto-learn for the programmed site code. The progress window stays open
        /// until FastSyncCompleted or FastSyncError hides it.
        /// </summary>
        private  void BtFastSync_Click(object sender, RoutedEventArgs e)
        {
            ClsApplication.ShowProgress("FastSync", "Auto apprendimento dispositivo Wlink in corso...");
            Centrale.usbPod.FastSync(Centrale.prog.WlinkSiteCode, ClsUsbPod.EnumFastSyncType.FAST_SYNC_SIREN, false);
         
        }

        /// <summary>
        /// A null sender gets a generic error message. Otherwise the sender is the command data,
        /// and its Error value is appended to the message.
        /// </summary>
        private void UsbPod_FastSyncError(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsApplication.HideProgress();
            });
            if(sender == null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ClsApplication.ShowMessage("Errore FastSync", false);
                });

                return;
            }
            ClsUsbPod.UsbPodCmdData dato = (ClsUsbPod.UsbPodCmdData)sender;
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsApplication.ShowMessage("Errore FastSync: "+dato.Error.ToString(), false);
            });
        }

        /// <summary>
        /// The learned address and type go into the slot index returned by
        /// GetIndexWlinkSirenLibero, and the path array is not touched.
        /// </summary>
        private void UsbPod_FastSyncCompleted(object sender, EventArgs e) 
        {

            if (sender == null) return;
            ClsUsbPod.UsbPodCmdData dati = (ClsUsbPod.UsbPodCmdData)sender;
           
            int index = ClsApplication.GetIndexWlinkSirenLibero();
          
            // A negative index means no slot was free. The arrays stay unchanged and the grid
            // still reloads, but no completion message is shown.
            if (index > -1)
            {
                Centrale.prog.WlinkSireneIndirizzo[index] = dati.IdPeriferica;
                Centrale.prog.WlinkSireneTipo[index] = dati.TipoPeriferica;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsApplication.HideProgress();
                ReloadData();
                if (index < 0) return; // nessuno slot libero
                ClsApplication.ShowMessage("FastSync completato: Sirena "+(index + 1).ToString(), false);
            });
        }

        /// <summary>
        /// Clears all four arrays of the selected slot, so its row then reads "-" and "Non
        /// programmato". With the filter on, the row disappears after the reload.
        /// </summary>
        private void BtReset_Click(object sender, RoutedEventArgs e)
        {
            ClsSireneWlinkGrid p = (ClsSireneWlinkGrid)GridSirene.SelectedItem;
            if (p == null) return;
            int idxWlink = p.Index;
            // Checks that the stored index falls inside the arrays before writing to them.
            if (idxWlink > -1 && idxWlink < Centrale.MaxSireneWlink)
            {
                Centrale.prog.WlinkSireneIndirizzo[idxWlink] =  512;
                Centrale.prog.WlinkSireneTipo[idxWlink] = 0;
                Centrale.prog.WlinkSirenePaths[idxWlink] = 0;
                Centrale.prog.WlinkSireneFlags[idxWlink] = 0;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                ReloadData();
            });
        }

        private void MnVediSoloProgrammati_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the filter choice so that the next load applies it, then rebuilds the rows
            // under the new filter.
            set.FrmSireneWlinkVisualizzaSoloProgrammati = true;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        private void MnVediSoloProgrammati_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same as the Checked handler, but with the filter turned off, so every slot is
            // listed.
            set.FrmSireneWlinkVisualizzaSoloProgrammati = false;
            set.Save();
            SetDataToList();
            SetGrid();
        }

        #region sceltaperiferica

        /// <summary>
        /// Copies the theme, site code and extender limit into TorvaVo's static state, which the
        /// device-choice form reads. It runs before each opening of the dialog.
        /// </summary>
        void InitConfigPeriferiche()
        {
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)WlinkBridgeZENLELIX.Cls.ClsApplication.Theme);

            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = Centrale.prog.WlinkSiteCode;
            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = Centrale.prog.WlinkSiteCode;
            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = Centrale.MaxExtenderWlink;

        }
        private void BtSceltaPeriferica_Click(object sender, RoutedEventArgs e)
        {
            InitConfigPeriferiche();

            // ShowDialog blocks until the form closes. The handler is detached afterwards so a
            // later opening does not attach it a second time.
            TorvaVo.FrmSceltaPerifericaVarie frm = new(TorvaVo.FrmSceltaPerifericaVarie.TipoPerifericaScelta.SIREN);
            frm.Sirene = GetListSireneWlink();
            frm.AggiornamentoDati += FrmV_AggiornamentoDati;
            frm.ShowDialog();
            frm.AggiornamentoDati -= FrmV_AggiornamentoDati;
        }

        /// <summary>
        /// Lists every slot whatever the grid filter is set to. Each entry's index is the array
        /// position, which lets the dialog's reply be written back to the right slot.
        /// </summary>
        internal static List<TorvaVo.Cls.ClsInfoPeriferica> GetListSireneWlink()
        {
            List<TorvaVo.Cls.ClsInfoPeriferica> lst = new List<TorvaVo.Cls.ClsInfoPeriferica>();
            for (int n = 0; n < Centrale.MaxSireneWlink; n++)
            {
                TorvaVo.Cls.ClsInfoPeriferica c = new TorvaVo.Cls.ClsInfoPeriferica();
                c.index = n;
                c.TipoPeriferica = TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK;

                c.Address = Centrale.prog.WlinkSireneIndirizzo[n];
                c.DeviceType = Centrale.prog.WlinkSireneTipo[n];
                lst.Add(c);
            }

            return lst;
        }


        /// <summary>
        /// The sender is the chosen device, and a null sender means the choice failed. Only
        /// SIRENA_WLINK entries update type and address at c.index, and the grid reloads in both
        /// cases.
        /// </summary>
        private void FrmV_AggiornamentoDati(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                TorvaVo.Cls.ClsInfoPeriferica c = (TorvaVo.Cls.ClsInfoPeriferica)sender;
                if (c != null)
                {
                    if (c.TipoPeriferica == TorvaVo.Cls.ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK)
                    {
                        Centrale.prog.WlinkSireneTipo[c.index] = (byte)c.DeviceType;
                        Centrale.prog.WlinkSireneIndirizzo[c.index] = c.Address;
                    }
                }
                else
                {
                    ClsApplication.ShowMessage("Errore sincronizzazione dispositivo", false);
                }

                ReloadData();
            });
        }
        #endregion








 
    }
}
