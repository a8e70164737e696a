/*
 * Reads a Wlink siren over the USB pod and opens the siren programming form for it, following the
 * same steps as the detector window. Window_Loaded or BtNext_Click starts the read, and
 * UsbPod_UsbPodCompletedDevice handles the completion on the UI dispatcher. The handler fills
 * currentDevice and checks the radio id against lstPeriferiche. ApriFormWlink then shows
 * FrmWlinkSirena modally and forwards its SincronizzaDispositivo as AggiornamentoDati.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using TorvaVo.Cls;
using TorvaVo.FormPerifericheWlink;
using UsbPod;
using static UsbPod.ClsUsbPod;
using TorvaVo.Properties;

namespace TorvaVo
{
    /// <summary>
    /// Logica di interazione per FrmWlinkAutoSirene.xaml
    /// </summary>
    public partial class FrmWlinkAutoSirene : Window
    {
        /// <summary>
        /// Raised with the ClsInfoPeriferica that FrmWlinkSirena sends as the sender, and with
        /// empty event args.
        /// </summary>
        public event EventHandler AggiornamentoDati;
        private TorvaVo.Properties.Settings set = new TorvaVo.Properties.Settings();
        private ClsInfoPeriferica currentDevice;
        //informazioni del dispositivo attualmente collegato
        public List<ClsInfoPeriferica> lstPeriferiche = new List<ClsInfoPeriferica>();
        //lista dei canali del sistema
        private UsbPodDeviceAddressed DeviceAddressed;
        //indirizzo del dispositivo attualmente collegato
        private Boolean ReadDefaultNewDetector = true;

        #region cortucrtori
        public FrmWlinkAutoSirene()
        {
            InitializeComponent();
        }

        /// <summary>
        /// index must point into ListInfoPeriferiche when isNewDevice is false, because the
        /// completion handler reads that entry. The list is stored by reference.
        /// </summary>
        public FrmWlinkAutoSirene(List<ClsInfoPeriferica> ListInfoPeriferiche, int indexCh, Boolean isNewDevice = true, ushort DeviceAddress = 0, UsbPodDeviceAddressed DeviceFamily = ClsUsbPod.UsbPodDeviceAddressed.SIREN_ADDRESSED)
        {
            InitializeComponent();
            lstPeriferiche = ListInfoPeriferiche;
            currentDevice = new ClsInfoPeriferica();
            currentDevice.index = indexCh;
            currentDevice.IsNewDevice = isNewDevice;
            currentDevice.Address = DeviceAddress;
            DeviceAddressed = DeviceFamily;
            ReadDefaultNewDetector = isNewDevice;
        }
        #endregion

        #region events
        /// <summary>
        /// The read waits for BtNext_Click while the tips panel is visible. This shares the
        /// MostraHelperWlinkAuto setting with the detector window, so hiding the tips in one also
        /// hides them in the other.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ClsApplication.TipoConnessione.IdSistemaWlink == 0)
                ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.PrgWlinkSiteCode;
            ClsApplication.usbPod.InitUsbPodLibrary();
            ClsApplication.usbPod.UsbPodCompletedDevice += new EventHandler(UsbPod_UsbPodCompletedDevice);

            if (set.MustUpgrade)
            {
                set.Upgrade();
                set.MustUpgrade = false;
                set.Save();
            }

            if (set.MostraHelperWlinkAuto)
            {
                GridTips.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                GridTips.Visibility = Visibility.Hidden;
                ClsApplication.usbPod.numTxStream = 0;
                ClsApplication.usbPod.LetturaDispositivoWlink(ClsApplication.PrgWlinkSiteCode, DeviceAddressed, ReadDefaultNewDetector);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ClsApplication.usbPod.UsbPodCompletedDevice -= new EventHandler(UsbPod_UsbPodCompletedDevice);
        }

        private void Frm_SincronizzaDispositivo(object sender, EventArgs e)
        {
            if (sender == null)
                return;

            ClsInfoPeriferica c = (ClsInfoPeriferica)sender;
            AggiornamentoDati?.Invoke(c, EventArgs.Empty);
        }

        /// <summary>
        /// The handler runs synchronously on the dispatcher. Errors or missing buffers close the
        /// window. Only a 0xA1 completion unsubscribes, fills currentDevice and opens the form.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;
                ClsApplication.HideProgress();
                if (data.Error != 0 || data.CommunicationHeader == null || data.BufferReceived == null)
                {
                    ((ClsUsbPod.EnumUsbPodError)data.Error).ToString().Replace("_", " ");
                    ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    Close();
                    return;
                }

                if (data.LastCommand == 0xA1)
                {
                    ClsApplication.usbPod.UsbPodCompletedDevice -= new EventHandler(UsbPod_UsbPodCompletedDevice);

                    currentDevice.RadioIdInUse = data.IdInUse;
                    currentDevice.DeviceType = data.CommunicationHeader[0x02];
                    currentDevice.DeviceInfo = data.CommunicationHeader;
                    currentDevice.Programming = data.BufferReceived;
                    // Little-endian radio id from reply bytes 2 and 3. For example, 0xCD then 0xAB
                    // gives 0xABCD.
                    ushort RadioId = (ushort)(data.BufferReceived[0x02] | (data.BufferReceived[0x03] << 8));

                    // Only siren-addressed reads are checked. A new device whose id is already
                    // listed stops after showing the owner's Nome, without opening a form.
                    if (DeviceAddressed == ClsUsbPod.UsbPodDeviceAddressed.SIREN_ADDRESSED)
                    {
                        if (currentDevice.IsNewDevice)
                        {
                            for (int i = 0; i < lstPeriferiche.Count; i++)
                            {
                                if (lstPeriferiche[i].Address == RadioId)
                                {

                                    Hide();
                                    ClsApplication.ShowMessage("Il dispositivo connesso è già associato a " + lstPeriferiche[i].Nome, true);
                                    return;
                                }
                            }
                        }

                        // A different id on an existing device only warns, and the flow still
                        // continues to the form.
                        if (!currentDevice.IsNewDevice && RadioId != lstPeriferiche[currentDevice.index].Address)
                            ClsApplication.ShowMessage("Il dispositivo connesso non è quello sincronizzato", true);
                    }

                    Hide();
                    ApriFormWlink((ClsApplication.enumPeriferiche)currentDevice.DeviceType);

                }
            }));
        }


        /// <summary>
        /// Four siren types share FrmWlinkSirena. Any other type gets the unsupported-device
        /// message, and the window closes in both cases.
        /// </summary>
        private void ApriFormWlink(ClsApplication.enumPeriferiche device)
        {
            if (device == ClsApplication.enumPeriferiche.BEEP_WLINK
                || device == ClsApplication.enumPeriferiche.EVO_WLINK
                || device == ClsApplication.enumPeriferiche.VOX_WLINK
                || device == ClsApplication.enumPeriferiche.FLY_WLINK
                )
            {
                FrmWlinkSirena f = new FrmWlinkSirena(ref lstPeriferiche, currentDevice);
                f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                f.ShowDialog();
                f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
            }
            else ClsApplication.ShowMessage("Dispositivo non gestito da questa versione del software", false);

            Close();

        }


        /// <summary>
        /// Saves the tips choice if checked, then starts the same read as Window_Loaded.
        /// </summary>
        private void BtNext_Click(object sender, RoutedEventArgs e)
        {
            GridTips.Visibility = Visibility.Hidden;
            if (ChkInfoShown.IsChecked == true)
            {
                set.MostraHelperWlinkAuto = false;
                set.Save();
            }
            ClsApplication.usbPod.numTxStream = 0;
            ClsApplication.usbPod.LetturaDispositivoWlink(ClsApplication.PrgWlinkSiteCode, DeviceAddressed, ReadDefaultNewDetector);
        }
        #endregion
    }
}
