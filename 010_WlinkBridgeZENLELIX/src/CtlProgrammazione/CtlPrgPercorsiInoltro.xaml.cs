/*
 * Lists the 16 Wlink repeater forwarding paths held in
 * ClsApplication.Centrale.prog.WlinkRepeaterPaths, each as six byte IDs, in a grid.
 * LoadDataFromProgramming rebuilds the rows from that shared array on load, on reload, on the USB
 * completion event, after the edit dialog is confirmed, and after a reset. The grid never writes
 * rows back itself. Changes reach the array only through FrmPercorsoInoltro or the reset button,
 * so DatiCorretti has nothing to check and returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WlinkBridgeZENLELIX.Cls;
using WlinkBridgeZENLELIX.CtlProgrammazione;
using WlinkBridgeZENLELIX.Properties;
using TorvaVo;

namespace WlinkBridgeZENLELIX.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgPercorsiInoltro.xaml
    /// </summary>
    public partial class CtlPrgPercorsiInoltro : System.Windows.Controls.UserControl
    {
        Settings set = new Settings();
        /// <summary>
        /// Replaced with a new list on every load rather than cleared, so any caller holding the
        /// earlier reference keeps stale rows.
        /// </summary>
        public List<ClsSingleWlinkPath> ListPercorsi = new List<ClsSingleWlinkPath>();

        public CtlPrgPercorsiInoltro()
        {
            InitializeComponent();
        }

        private void CtlPrgAlimentazioni_Loaded(object sender, RoutedEventArgs e)
        {
            // Paired with the removal in Unloaded, so a control that is loaded again subscribes
            // only once.
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp += new EventHandler(UsbPod_UsbPodCompletedCp);
            LoadDataFromProgramming();
            SetForm();
        }

        private void CtlPrgAlimentazioni_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp -= new EventHandler(UsbPod_UsbPodCompletedCp);
        }
        private void SetForm()
        {
        }


        private void LoadDataFromProgramming()
        {
            ListPercorsi = new List<ClsSingleWlinkPath>();
            // Reads rows 0-15 and columns 0-5, so the shared array must be at least 16 by 6. Each
            // element is cast to byte.
            for (int i = 0; i < 16; i++)
            {
                ClsSingleWlinkPath item = new ClsSingleWlinkPath();
                item.Index = i;
                item.Id1 = (byte)ClsApplication.Centrale.prog.WlinkRepeaterPaths[i,0];
                item.Id2 = (byte)ClsApplication.Centrale.prog.WlinkRepeaterPaths[i,1];
                item.Id3 = (byte)ClsApplication.Centrale.prog.WlinkRepeaterPaths[i,2];
                item.Id4 = (byte)ClsApplication.Centrale.prog.WlinkRepeaterPaths[i,3];
                item.Id5 = (byte)ClsApplication.Centrale.prog.WlinkRepeaterPaths[i,4];
                item.Id6 = (byte)ClsApplication.Centrale.prog.WlinkRepeaterPaths[i, 5];
                ListPercorsi.Add(item);
            }
            // Reassigning ItemsSource to the new list rebinds the grid. Refresh then re-reads the
            // computed Str properties.
            GridWlinkPath.ItemsSource = ListPercorsi;
            GridWlinkPath.Items.Refresh();
        }

        #region COMANDI ESTERNI
        public void ReloadData()
        {
            LoadDataFromProgramming();
            SetForm();
        }

        #endregion

        #region SALVA
        public bool DatiCorretti()
        {
            return true;
        }
        #endregion

        #region internal events
        private void UsbPod_UsbPodCompletedCp(object sender, EventArgs e)
        {
            // The event may arrive off the UI thread. Invoke runs the reload synchronously on the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ReloadData();
            });
        }
        #endregion

        #region gridView
        private void GridWlinkPath_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // SelectedItem is null when a double click lands outside any row.
            ClsSingleWlinkPath item = (ClsSingleWlinkPath)GridWlinkPath.SelectedItem;
            if(item == null) return;
            AperturaFinestraPercorsoInoltro(item.Index);
        }

        private void AperturaFinestraPercorsoInoltro(int index)
        {
            if (index < 0) return;
            FrmPercorsoInoltro formPercorsoInoltro = new FrmPercorsoInoltro(index);
            formPercorsoInoltro.ShowDialog();
            // Rows are rebuilt only when the dialog reports confirmation. Cancelling leaves the
            // grid unchanged.
            if (formPercorsoInoltro.DialogResult == true)
            {
                LoadDataFromProgramming();
            }
        }

        private void BtReset_Click(object sender, RoutedEventArgs e)
        {
            ClsSingleWlinkPath item = (ClsSingleWlinkPath)GridWlinkPath.SelectedItem;
            if (item == null) return;
            // Example: with "Percorso 3" selected (Index 2), WlinkRepeaterPaths[2,0] through [2,5]
            // become 0 before the grid is rebuilt.
            for (int i = 0; i < 6; i++)
            {
                ClsApplication.Centrale.prog.WlinkRepeaterPaths[item.Index, i] = 0x00;
            }
            LoadDataFromProgramming();
        }

        #endregion

        #region class
        /// <summary>
        /// Row model bound by the grid. Index is the row of WlinkRepeaterPaths, and Id1-Id6 are
        /// copies of its six columns, so editing them does not change the array.
        /// </summary>
        public class ClsSingleWlinkPath
        {
            public ClsSingleWlinkPath() { }
            public int Index { get; set; } //da 0 a 15
            public byte Id1 { get; set;}
            public byte Id2 { get; set;}
            public byte Id3 { get; set;}
            public byte Id4 { get; set;}
            public byte Id5 { get; set;}
            public byte Id6 { get; set;}
            public String StrNumero { 
                get
                {
                    // Numbering for display starts at 1, so Index 0 shows "Percorso 1".
                    string strResult = "Percorso " + (this.Index + 1).ToString();
                    return strResult;

                }
            }
            public string StrPath1
            {
                get
                {
                    // The ID is shown as a plain decimal string, for example 12 becomes "12".
                    return Convert.ToString(this.Id1);
                }
            }
            public string StrPath2
            {
                get
                {
                    return Convert.ToString(this.Id2);
                }
            }
            public string StrPath3
            {
                get
                {
                    return Convert.ToString(this.Id3);
                }
            }
            public string StrPath4
            {
                get
                {
                    return Convert.ToString(this.Id4);
                }
            }
            public string StrPath5
            {
                get
                {
                    return Convert.ToString(this.Id5);
                }
            }
            public string StrPath6
            {
                get
                {
                    return Convert.ToString(this.Id6);
                }
            }

        }
        #endregion

        private void BtProgrammaExtender_Click(object sender, RoutedEventArgs e)
        {
            // Opens the peripheral chooser restricted to ROUTERS. The grid is not reloaded when it
            // closes.
            FrmSceltaPerifericaVarie frmVarieHW = new FrmSceltaPerifericaVarie(FrmSceltaPerifericaVarie.TipoPerifericaScelta.ROUTERS);
            frmVarieHW.ShowDialog();
        }
    }
}
