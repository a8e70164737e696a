/*
 * Lets the user read a Wlink detector over the USB pod and then opens the programming form that
 * matches the device type it reports. Window_Loaded or BtNext_Click starts the read, and
 * UsbPod_UsbPodCompletedDevice handles the library's completion event on the UI dispatcher. That
 * handler copies the reply into currentDevice and checks the radio id against LstCanaliCaricati.
 * It then hands off to ApriFormWlink, which shows one child form modally and closes this window.
 * While a child form is open, its SincronizzaDispositivo event is re-raised as AggiornamentoDati,
 * so the caller receives each synchronised channel.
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

namespace TorvaVo
{
    /// <summary>
    /// Logica di interazione per FrmWlinkAuto.xaml
    /// </summary>
    public partial class FrmWlinkAuto : Window
    {
        /// <summary>
        /// Raised with the ClsInfoCanale that a child form sent through SincronizzaDispositivo as
        /// the sender, and with empty event args.
        /// </summary>
        public event EventHandler AggiornamentoDati;
        /// <summary>
        /// Only MustUpgrade and MostraHelperWlinkAuto are read or written here, and every change is
        /// saved at once.
        /// </summary>
        private TorvaVo.Properties.Settings set = new TorvaVo.Properties.Settings();
        /// <summary>
        /// Only the parameterized constructor creates this object, so the completion handler needs
        /// an instance built that way. The handler fills it from the device reply and passes it to
        /// the child form.
        /// </summary>
        private ClsInfoCanale currentDevice;
        //informazioni del dispositivo attualmente collegato
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        //lista dei canali del sistema
        private UsbPodDeviceAddressed DeviceAddressed;
        //indirizzo del dispositivo attualmente collegato
        private Boolean ReadDefaultNewDetector = true;

        #region costruttori
        /// <summary>
        /// Leaves currentDevice null and DeviceAddressed at its default, so it fits only
        /// design-time use.
        /// </summary>
        public FrmWlinkAuto()
        {
            InitializeComponent();
        }

        /// <summary>
        /// indexCh must be a valid index into ListInfoCanale when IsNewDetector is false, because
        /// the completion handler reads that entry to compare addresses.
        /// </summary>
        public FrmWlinkAuto(List<ClsInfoCanale> ListInfoCanale, int indexCh, Boolean IsNewDetector = true, ushort DeviceAddress = 0, UsbPodDeviceAddressed DeviceFamily = UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED)
        {
            InitializeComponent();
            // Keeps a reference to the caller's list object, not a copy, so child forms and the
            // caller work on the same list.
            LstCanaliCaricati = ListInfoCanale;
            currentDevice = new ClsInfoCanale();
            currentDevice.Index = indexCh;
            currentDevice.IsNewDetector = IsNewDetector;
            currentDevice.Address = DeviceAddress;
            DeviceAddressed = DeviceFamily;
            ReadDefaultNewDetector = IsNewDetector;
        }

        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A zero system id is replaced with the programmer's site code before any read starts.
            if (ClsApplication.TipoConnessione.IdSistemaWlink == 0)
                ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.PrgWlinkSiteCode;

            // The library is initialised and the handler subscribed before any read is issued, so
            // the completion event of the first read reaches this window.
            ClsApplication.usbPod.InitUsbPodLibrary();
            ClsApplication.usbPod.UsbPodCompletedDevice += new EventHandler(UsbPod_UsbPodCompletedDevice);

            // ApplicationSettingsBase.Upgrade brings saved values into the current settings.
            // Clearing and saving the flag makes this happen only once.
            if (set.MustUpgrade)
            {
                set.Upgrade();
                set.MustUpgrade = false;
                set.Save();
            }

            // When the tips panel is shown, the read waits for BtNext_Click; otherwise it starts
            // right away with the same arguments.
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

            /// <summary>
            /// A new delegate for the same method and target compares equal, so this removes the
            /// subscription made in Window_Loaded.
            /// </summary>
            private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
                ClsApplication.usbPod.UsbPodCompletedDevice -= new EventHandler(UsbPod_UsbPodCompletedDevice);
            }

            /// <summary>
            /// A null sender is ignored. Any other sender must be a ClsInfoCanale, or the cast
            /// throws.
            /// </summary>
            private void Frm_SincronizzaDispositivo(object sender, EventArgs e)
            {
                if (sender == null)
                    return;

                ClsInfoCanale c = (ClsInfoCanale)sender;
                AggiornamentoDati?.Invoke(c, EventArgs.Empty);
            }

            /// <summary>
            /// The work is marshalled synchronously onto the application dispatcher because it
            /// touches this window and opens dialogs. The progress indicator is hidden for every
            /// completion, whatever its result.
            /// </summary>
            private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;
                    ClsApplication.HideProgress();
                    // Any error code or any missing reply buffer ends the session: a message is
                    // shown and the window is closed without opening a form.
                    if (data.Error != 0 || data.CommunicationHeader == null || data.BufferReceived == null)
                    {
                        ((ClsUsbPod.EnumUsbPodError)data.Error).ToString().Replace("_", " ");
                        ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                        Close();
                        return;
                    }

                    // Only a completion whose last command is 0xA1 fills the device and leads to a
                    // form; other completions stop after hiding the progress indicator.
                    if (data.LastCommand == 0xA1)
                    {
                        // Unsubscribing first means that later completions from the library cannot
                        // start a second form while this one is handled.
                        ClsApplication.usbPod.UsbPodCompletedDevice -= new EventHandler(UsbPod_UsbPodCompletedDevice);

                        currentDevice.RadioIdInUse = data.IdInUse;
                        // Byte 0x02 of the header is later cast to enumPeriferiche to pick the
                        // form.
                        currentDevice.DeviceType = data.CommunicationHeader[0x02];
                        currentDevice.DetectorInfo = data.CommunicationHeader;
                        currentDevice.Programming = data.BufferReceived;
                        // The radio id is read little-endian from bytes 2 and 3 of the reply. For
                        // example, 0x34 then 0x12 gives 0x1234.
                        ushort RadioId = (ushort)(data.BufferReceived[0x02] | (data.BufferReceived[0x03] << 8));

                        // The address checks run only for detector-addressed reads; other families
                        // go straight to the form.
                        if (DeviceAddressed == ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED)
                        {
                            if (currentDevice.IsNewDetector)
                            {
                                // For a new detector, an id that already belongs to a listed
                                // channel stops the flow: the window is hidden, the channel name
                                // is shown, and no form opens.
                                for (int i = 0; i < LstCanaliCaricati.Count; i++)
                                {
                                    if (LstCanaliCaricati[i].Address == RadioId)
                                    {
                                        Hide();
                                        ClsApplication.ShowMessage("Il rilevatore connesso è già associato al canale " + LstCanaliCaricati[i].Name, true);
                                        return;
                                    }
                                }
                            }

                            // For an existing channel, a different id only triggers a warning; the
                            // form still opens below.
                            if (!currentDevice.IsNewDetector && RadioId != LstCanaliCaricati[currentDevice.Index].Address)
                                ClsApplication.ShowMessage("Il rilevatore connesso non è quello sincronizzato con il canale selezionato", true);
                        }

                        // The window is hidden before the modal child form opens, and
                        // ApriFormWlink closes it afterwards.
                        Hide();
                        ApriFormWlink((ClsApplication.enumPeriferiche)currentDevice.DeviceType);

                    }
                }));
            }


            /// <summary>
            /// Maps the device type to its form, and each branch follows the same pattern. The form
            /// gets the channel list by ref and currentDevice, and its SincronizzaDispositivo is
            /// forwarded while ShowDialog blocks. The handler is removed once the dialog returns.
            /// </summary>
            private void ApriFormWlink(ClsApplication.enumPeriferiche device)
            {
                if (device == ClsApplication.enumPeriferiche.MISTRAL_WLINK ||
                    device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_DT ||
                    device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_DT_AMK ||
                    device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_PIR_AMK ||
                    device == ClsApplication.enumPeriferiche.GHIBLI_WLINK ||
                    device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_DT ||
                    device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_DT_AMK ||
                    device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_PIR_AMK ||
                    device == ClsApplication.enumPeriferiche.ORION_WLINK ||
                    device == ClsApplication.enumPeriferiche.ORION_WLINK_DT)
                {
                    // Several detector models share one form, and the concrete type stays in
                    // currentDevice.DeviceType for that form to read.
                    FrmWlinkSensoreInterno f = new FrmWlinkSensoreInterno(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.FULLDOOR
                    || device == ClsApplication.enumPeriferiche.MINIDOOR
                    || device == ClsApplication.enumPeriferiche.MICRODOOR
                    || device == ClsApplication.enumPeriferiche.MICRODOOR_SX
                    || device == ClsApplication.enumPeriferiche.TWINGUARD
                    )
                {
                    FrmWlinkContatto f = new FrmWlinkContatto(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.UNIGUARD)
                {
                    FrmWlinkUniguard f = new FrmWlinkUniguard(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.VEGA_WLINK ||
                    device == ClsApplication.enumPeriferiche.VEGA_DUAL_WLINK)
                {
                    FrmWlinkVega f = new FrmWlinkVega(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.SENTINEL_WLINK ||
                    device == ClsApplication.enumPeriferiche.SIRIO_WLINK ||
                    device == ClsApplication.enumPeriferiche.GUARDIAN_WLINK ||
                    device == ClsApplication.enumPeriferiche.GUARDIAN_WLINK_WA
                    )
                {
                    FrmWlinkSensoreEsterno f = new FrmWlinkSensoreEsterno(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.SENSE)
                {
                    FrmWlinkSense f = new FrmWlinkSense(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.NEMO_WLINK)
                {
                    FrmWlinkNemo f = new FrmWlinkNemo(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.BORA_WLINK ||
                    device == ClsApplication.enumPeriferiche.BORA_DUAL_WLINK)
                {
                    FrmWlinkBora f = new FrmWlinkBora(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.SENTINEL_I_WLINK)
                {
                    FrmWlinkSentinelInnova f = new FrmWlinkSentinelInnova(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.OBSERVER_WLINK ||
                    device == ClsApplication.enumPeriferiche.OBSERVER_DUAL_WLINK ||
                    device == ClsApplication.enumPeriferiche.OBSERVER_DUAL_WLINK_AMK )
                {
                    FrmWlinkObserver f = new FrmWlinkObserver(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.GEMINI_WLINK)
                {
                    FrmWlinkGemini f = new FrmWlinkGemini(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device == ClsApplication.enumPeriferiche.GUARDIAN_OBS_WLINK_ID)
                {
                    FrmWlinkGuardianObs f = new FrmWlinkGuardianObs(ref LstCanaliCaricati, currentDevice);
                    f.SincronizzaDispositivo += new EventHandler(Frm_SincronizzaDispositivo);
                    f.ShowDialog();
                    f.SincronizzaDispositivo -= new EventHandler(Frm_SincronizzaDispositivo);
                }

                else if (device != ClsApplication.enumPeriferiche.BEEP_WLINK)
                    ClsApplication.ShowMessage("Dispositivo non gestito da questa versione del software", false);

                // Reached after every branch, so this window closes whether or not a form was
                // shown.
                Close();

            }


            /// <summary>
            /// Hides the tips and, if the box is checked, saves the choice so later openings start
            /// the read at once. It then starts the same read as Window_Loaded.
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
