/*
 * Shows general information about the connected panel and lets the user pick its Wlink site code,
 * either from 26 lettered presets or as a typed 16-bit value. On Loaded it subscribes to the USB
 * completion event, fills the preset combo, then runs CaricaDatiUI and CaricaDatiProgrammazione.
 * ReloadData and the USB event run those same two loaders in that order. DatiCorretti writes the
 * chosen code back to ClsApplication.Centrale.prog.WlinkSiteCode, which is the shared value the
 * loaders also read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WlinkBridgeZENLELIX.Cls;
using WlinkBridgeZENLELIX.CtlProgrammazione;
using TorvaVo;

namespace WlinkBridgeZENLELIX.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgGenerale.xaml
    /// </summary>
    public partial class CtlPrgGenerale : System.Windows.Controls.UserControl
    {
        bool formLoaded = false;


        /// <summary>
        /// Parallel to WlinkCodes: LoadCombo builds item i from WlinkLetter[i] and WlinkCodes[i],
        /// looping over WlinkCodes.Length, so this array must be at least as long.
        /// </summary>
        string[] WlinkLetter = new string[26]
        {
            "A - ", "B - ", "C - ", "D - ", "E - ",
            "F - ", "G - ", "H - ", "I - ", "J - ",
            "K - ", "L - ", "M - ", "N - ", "O - ",
            "P - ", "Q - ", "R - ", "S - ", "T - ",
            "U - ", "V - ", "W - ", "X - ", "Y - ",
            "Z - "
        };
        /// <summary>
        /// Combo index i stands for WlinkCodes[i] in both directions, in SetComboWlinkId and in
        /// DatiCorretti, so reordering this array changes which code every preset item saves.
        /// </summary>
        ushort[] WlinkCodes = new ushort[26]
        {
            6795, 23706, 11342, 56089, 27879,
            10174, 31901, 25644, 19427, 23969,
            27469, 40097, 32207, 28332, 37582,
            46056, 51690, 11706, 52827, 34287,
            28138, 43190, 45763, 50391, 55473,
            23976
        };

        public CtlPrgGenerale()
        {
            InitializeComponent();
        }
        private void CtlProgGenerale_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloaded removes the handler with a new delegate of the same target and method,
            // which matches this one, so each Loaded/Unloaded pair leaves no extra subscription.
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp += new EventHandler(UsbPod_UsbPodCompletedCp);

            ClsLiveHelp.AddHelpEventMouseUp(this);
            // Must run before CaricaDatiProgrammazione, because SetComboWlinkId selects by index
            // into the items built here.
            LoadCombo();
            CaricaDatiUI();
            CaricaDatiProgrammazione();
            formLoaded = true;
        }

        private void CtlProgGenerale_Unloaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp -= new EventHandler(UsbPod_UsbPodCompletedCp);
            ClsLiveHelp.RemoveHelpEventMouseUp(this);
        }

        private void LoadCombo()
        {
            ComboIdWlink.IsEnabled = true;
            ComboIdWlink.Items.Clear();
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                // For example, i = 0 gives the item text "A - 6795".
                item.Content = new Label() { Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]) };
                item.Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]);
                ComboIdWlink.Items.Add(item);
            }
        }

        /// <summary>
        /// Linear search where the first match wins. When nothing matches, the selection is cleared
        /// and the raw number is shown as text, which DatiCorretti parses because SelectedIndex is
        /// then -1.
        /// </summary>
        void SetComboWlinkId(UInt16 Value)
        {
            int index = -1;
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                if (WlinkCodes[i] == Value)
                {
                    index = i;
                    break;
                }
            }
            if (index != -1)
            {
                ComboIdWlink.SelectedIndex = index;
            }
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        #region ricarica
        public void ReloadData()
        {
            CaricaDatiUI();
            CaricaDatiProgrammazione();
        }
        public void ReloadVistaCentrale()
        {
            CaricaDatiUI();
        }
        #endregion

        #region SALVA DATI
        public bool DatiCorretti()
        {
            if (ComboIdWlink.SelectedIndex == -1)
            {
                // Example: typing "1234", which is not a preset, leaves SelectedIndex at -1. It
                // passes the 0-65535 check and is stored. Out-of-range text shows the message and
                // returns false, and the stored code is left unchanged.
                if (Cls.ClsApplication.CheckValueLimits(ComboIdWlink.Text, 0x0000, 0xFFFF))
                {
                    ClsApplication.Centrale.prog.WlinkSiteCode = Convert.ToUInt16(ComboIdWlink.Text);
                }
                else
                {
                    Cls.ClsApplication.ShowMessage("ID Wlink non valido [0 - 65535]", false);
                    return false;
                }
            }
            else
            {
                ClsApplication.Centrale.prog.WlinkSiteCode = WlinkCodes[ComboIdWlink.SelectedIndex];
            }

            return true;
        }
        #endregion

        #region CARICA INFO

        private void CaricaDatiProgrammazione()
        {
            // Marshals onto the UI thread, because this also runs from the USB completion event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetComboWlinkId(ClsApplication.Centrale.prog.WlinkSiteCode);
            }
            );
        }
        private void CaricaDatiUI()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    int myType = ClsApplication.Centrale.head.IdDispositivo;
                    // An IdDispositivo of 0 is treated as not yet known: type 33 is preselected
                    // and the user may change it. Any other value is shown and the combo is
                    // locked.
                    if (myType == 0)
                    {
                        myType = 33;
                        ComboTipoCentrale.IsEnabled = true;
                    }
                    else
                    {
                        ComboTipoCentrale.IsEnabled = false;
                    }

                    // If no item's Tag matches, the current selection stays as it is.
                    SelectComboItemByTag(myType);

                    LbCanali.Content = ClsApplication.GetNumCanaliOccupati();
                    LbSireneWlink.Content = ClsApplication.GetNumSireneWlink();
                    LbCrypto.Content = ClsApplication.GetNumCrypto();

                    TxtVersioneFirmware.Text = ClsApplication.GetFwVersion();
                    // Only plain text. CaricaDatiProgrammazione, which runs afterwards, replaces
                    // it with the matching preset selection when there is one.
                    ComboIdWlink.Text = ClsApplication.Centrale.prog.WlinkSiteCode.ToString();
                    //VERIFICA DISPONIBILITà MENU /////////////////////////
                    if (ClsApplication.Centrale.MaxSireneWlink > 0)
                    {
                        GridSireneWlink.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        GridSireneWlink.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception)
                {
                }
            });
        }
        private void SelectComboItemByTag(int tag)
        {
            foreach (ComboBoxItem item in ComboTipoCentrale.Items)
            {
                // Tags are compared after conversion to int, so a Tag set as the string "33"
                // matches 33.
                if (Convert.ToInt32(item.Tag) == tag)
                {
                    item.IsSelected = true;
                    break;
                }
            }
        }
        #endregion

        #region banner and events
        private void UsbPod_UsbPodCompletedCp(object sender, EventArgs e)
        {
            // Same order as Loaded, so the preset selection applied last wins over the text set in
            // CaricaDatiUI.
            CaricaDatiUI();
            CaricaDatiProgrammazione();
        }
        #endregion
    }
}
