/*
 * A WPF dialog for editing the programming of a Wlink internal-sensor detector and moving it to
 * and from the device through the shared USB pod. A constructor picks one of three modes: a new
 * detector, a device already read (DeviceRead), or a programming buffer received over LAN
 * (FROM_LAN). Window_Loaded fills the combos, copies Det into the controls, sets which controls
 * are enabled and subscribes to the USB pod events. The Leggi, Scrivi and Disconnetti buttons
 * start asynchronous pod commands, and UsbPod_UsbPodCompletedDevice handles each reply.
 * DatiCorretti validates the controls and writes them back into Det; BtSincronizza_Click puts the
 * detector in a channel of the shared channel list and raises SincronizzaDispositivo.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using FendeLia;
using UsbPod;
using System.Windows.Controls;
using TorvaVo.Cls;
using System.ComponentModel;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkSensoreInterno.xaml
    /// </summary>
    public partial class FrmWlinkSensoreInterno : Window
    {
        /// <summary>
        /// Raised by BtSincronizza_Click with the updated ClsInfoCanale as sender, once a channel
        /// has been assigned to this detector.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;
        /// <summary>
        /// Set to true in each constructor after InitializeComponent, so the slider handlers ignore
        /// any value changes raised while the controls are being built.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// Non-null only when the window was opened on a device that has already been read; this
        /// locks the identity fields and keeps Leggi and Disconnetti out of EnableButtons.
        /// </summary>
        public ClsInfoCanale DeviceRead = null;
        /// <summary>
        /// Holds the programming being edited. It is loaded from DeviceRead, from the LAN buffer or
        /// from a read reply, and it is written by DatiCorretti.
        /// </summary>
        public FendeLia.PrgWlinkSensoreInterno Det = null;
        /// <summary>
        /// True in LAN mode: the channel, ID and router controls are disabled, and only Salva is
        /// shown.
        /// </summary>
        private bool FROM_LAN = false;
        //
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        //
        public bool NEW_PROGRAMMING_FROM_PC = false;
        //
        public ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.MISTRAL_WLINK_DT_AMK;
        /// <summary>
        /// Firmware version and revision used by SetForm to enable the temperature alarm. They are
        /// replaced when SetInfoData parses a device header.
        /// </summary>
        private int Fw = 5;
        private int Rev = 0;

        /// <summary>
        /// Letter prefixes for the ID combo. Entry i goes with WlinkCodes[i], so both arrays must
        /// keep the same length and order.
        /// </summary>
        private string[] WlinkLetter = new string[] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        private ushort[] WlinkCodes = new ushort[] { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };
        /// <summary>
        /// Radio ID passed to every pod command. It starts as the pod's system ID, is replaced by
        /// DeviceRead.RadioIdInUse or by the IdInUse of a read reply, and is reset to the pod ID
        /// after a disconnection.
        /// </summary>
        private ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;

        /// <summary>
        /// New-detector mode. The field keeps a reference to the caller's list, so the channel
        /// edits made by BtSincronizza_Click show up in that same list.
        /// </summary>
        public FrmWlinkSensoreInterno(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            Det = new PrgWlinkSensoreInterno(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Existing-device mode. Det, Device and the status list come from the device that has
        /// already been read, and DeviceRead.Index later picks the channel.
        /// </summary>
        public FrmWlinkSensoreInterno(ref List<ClsInfoCanale> lstCanali, ClsInfoCanale deviceRead)
        {
            InitializeComponent();
            Det = new PrgWlinkSensoreInterno(null);
            FormLoaded = true;
            //
            ClsApplication.usbPod.InitUsbPodLibrary();
            //
            LstCanaliCaricati = lstCanali;
            //
            DeviceRead = deviceRead;
            IdInUse = DeviceRead.RadioIdInUse;
            Device = (ClsApplication.enumPeriferiche)deviceRead.DeviceType;
            Det.SetProgramming(deviceRead.Programming);
            SetInfoData(deviceRead.DetectorInfo);
        }

        /// <summary>
        /// LAN mode. The channel list is empty, and a null buffer leaves Det with its defaults from
        /// PrgWlinkSensoreInterno(null).
        /// </summary>
        public FrmWlinkSensoreInterno(byte[] programmingFromLan)
        {
            InitializeComponent();
            Det = new PrgWlinkSensoreInterno(null);
            FormLoaded = true;
            LstCanaliCaricati = new List<ClsInfoCanale>();
            if (programmingFromLan != null)
            {
                Det.SetProgramming(programmingFromLan, true);
            }
            FROM_LAN = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.InitUsbPodLibrary();
            //
            InitFormData();
            // The order matters: InitFormData must fill the combos before SetDataFromProgramming
            // selects indexes in them, and SetComboExtender must run after the router selections
            // are set.
            SetDataFromProgramming();
            SetForm();
            SetComboExtender();
            RigeneraSincronizzaNuovo();
            //
            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            //
            ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            // The pod object is shared by the application, so these handlers are removed again in
            // Window_Closing.
            ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// Unsubscribes so the shared USB pod stops calling handlers on this closed window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// Fills the channel, ID and router combos and applies the mode-dependent enabling and
        /// button visibility. It does not select values from Det; SetDataFromProgramming does that.
        /// </summary>
        private void InitFormData()
        {
            // Lista dei canali
            if (!FROM_LAN)
            {
                ComboCanale.Items.Clear();
                foreach (ClsInfoCanale i in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(i.Name);
                }
                if (DeviceRead != null)
                {
                    ComboCanale.SelectedIndex = DeviceRead.Index;
                }
                else
                {
                    ComboCanale.SelectedIndex = 0;
                    // Without a device read, the default channel is the first free one: DeviceType
                    // and Address are both 0, and the index is past the IPlus range. For example,
                    // with NumIplus = 2 the search starts at index 20.
                    int EmptyIndex = LstCanaliCaricati.FindIndex(x => x.DeviceType == 0 && x.Address == 0 && x.Index >= ClsApplication.NumIplus * 10);
                    if (EmptyIndex >= 0)
                    {
                        if (EmptyIndex <= ComboCanale.Items.Count)
                        {
                            ComboCanale.SelectedIndex = EmptyIndex;
                        }
                    }
                }
            }
            // Codici Wlink
            ComboIdWlink.Items.Clear();
            // The combo shows one item per known code, such as "A - " followed by WlinkCodes[0].
            // Its selected index is the index into WlinkCodes that DatiCorretti uses.
            for (int i = 0; i <= (WlinkCodes.Length - 1); i++)
            {
                ComboBoxItem iCombo = new ComboBoxItem();
                iCombo.Content = new Label() { Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]) };
                iCombo.Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]);
                ComboIdWlink.Items.Add(iCombo);
            }
            // ROUTERS
            ComboRouter1.Items.Clear();
            ComboRouter2.Items.Clear();
            ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear();
            ComboRouter5.Items.Clear();
            ComboRouter6.Items.Clear();
            ComboRouter1.Items.Add("-");
            ComboRouter2.Items.Add("-");
            ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-");
            ComboRouter5.Items.Add("-");
            ComboRouter6.Items.Add("-");
            // Item 0 of each router combo is "-" (no router), and item k is extender k at address
            // k + 15. So SelectedIndex + 15 gives the router address, and address 16 maps back to
            // index 1.
            for (int i = 0; i <= (ClsApplication.MaxExtenderWlink - 1); i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }
            //
            ComboIdWlink.IsEnabled = !FROM_LAN;
            ComboCanale.IsEnabled = !FROM_LAN;
            BtSincronizza.IsEnabled = !FROM_LAN;
            //
            ComboRouter1.IsEnabled = !FROM_LAN;
            ComboRouter2.IsEnabled = !FROM_LAN;
            ComboRouter3.IsEnabled = !FROM_LAN;
            ComboRouter4.IsEnabled = !FROM_LAN;
            ComboRouter5.IsEnabled = !FROM_LAN;
            ComboRouter6.IsEnabled = !FROM_LAN;
            //
            TxtIdPeriferica.IsEnabled = !FROM_LAN;
            BtRigenera.IsEnabled = !FROM_LAN;
            BtUsbPodData.IsEnabled = !FROM_LAN;
            //
            if (FROM_LAN)
            {
                BtSalva.Visibility = Visibility.Visible;
                BtLeggi.Visibility = Visibility.Collapsed;
                BtScrivi.Visibility = Visibility.Collapsed;
                BtDisconnetti.Visibility = Visibility.Collapsed;
            }
            else
            {
                BtSalva.Visibility = Visibility.Collapsed;
                BtLeggi.Visibility = Visibility.Visible;
                BtScrivi.Visibility = Visibility.Visible;
                BtDisconnetti.Visibility = Visibility.Visible;
            }
        }

        private void SetForm()
        {
            // Enables control groups by model. Accelerometer and antimask are enabled only for the
            // four AMK models, and microwave is enabled for every model not in the PIR/non-DT
            // list. The temperature alarm needs a minimum firmware per model, 5.0 for the Mistral
            // models and 4.0 for Ghibli and Orion.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Accelerometro e antimask
                if (Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_DT_AMK || Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_PIR_AMK || Device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_DT_AMK || Device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
                {
                    GridAccelerometro.IsEnabled = true;
                    ChkAntimask.IsEnabled = true;
                    ChkAntimaskSistemaAcceso.IsEnabled = true;
                }
                else
                {
                    GridAccelerometro.IsEnabled = false;
                    ChkAntimask.IsEnabled = false;
                    ChkAntimaskSistemaAcceso.IsEnabled = false;
                }
                // Microonda
                if (Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK || Device == ClsApplication.enumPeriferiche.GHIBLI_WLINK || Device == ClsApplication.enumPeriferiche.ORION_WLINK || Device == ClsApplication.enumPeriferiche.BORA_WLINK || Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_PIR_AMK || Device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
                {
                    LbMicroonda.IsEnabled = false;
                    SliderMicroonda.IsEnabled = false;
                    TxtMicroonda.IsEnabled = false;
                    ChkInibizioneMicroonda.IsEnabled = false;
                }
                else
                {
                    LbMicroonda.IsEnabled = true;
                    SliderMicroonda.IsEnabled = true;
                    TxtMicroonda.IsEnabled = true;
                    ChkInibizioneMicroonda.IsEnabled = true;
                }
                // Allarme temperatura
                if (Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK && ClsApplication.IsFirmwareUpdated(Fw, Rev, 5, 0))
                {
                    ChkAllarmeTemperatura.IsEnabled = true;
                }
                else if (Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_PIR_AMK && ClsApplication.IsFirmwareUpdated(Fw, Rev, 5, 0))
                {
                    ChkAllarmeTemperatura.IsEnabled = true;
                }
                else if (Device == ClsApplication.enumPeriferiche.GHIBLI_WLINK && ClsApplication.IsFirmwareUpdated(Fw, Rev, 4, 0))
                {
                    ChkAllarmeTemperatura.IsEnabled = true;
                }
                else if (Device == ClsApplication.enumPeriferiche.ORION_WLINK && ClsApplication.IsFirmwareUpdated(Fw, Rev, 4, 0))
                {
                    ChkAllarmeTemperatura.IsEnabled = true;
                }
                else
                {
                    ChkAllarmeTemperatura.IsEnabled = false;
                }
            }));
        }

        /// <summary>
        /// Called after the routers are loaded and on every router selection change, so a route can
        /// only be extended one hop at a time.
        /// </summary>
        private void SetComboExtender()
        {
            if (FROM_LAN) return;
            // Each router combo is enabled only when every earlier combo has a router other than
            // "-", so the route is filled in order. A combo that gets disabled keeps its
            // selection, but DatiCorretti writes it as 0.
            ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;
            ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        }

        /// <summary>
        /// Selects the combo entry whose code equals Value. If the code is not in the table, it
        /// clears the selection and puts the number in the editable text, which DatiCorretti then
        /// checks against the range 1000 to 65535.
        /// </summary>
        private void SetComboWlinkId(UInt16 Value)
        {
            int IndexFind = -1;
            for (int i = 0; i <= (WlinkCodes.Length - 1); i++)
            {
                if (WlinkCodes[i] == Value)
                {
                    IndexFind = i;
                    break;
                }
            }
            if (IndexFind != -1)
            {
                ComboIdWlink.SelectedIndex = IndexFind;
            }
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Parses the device information header and shows it in the status list. Multi-byte fields
        /// are little-endian: voltage at 8-9, temperature at 10-11, working hours at 12-15, sent
        /// messages at 16-19 and unconfirmed messages at 20-23.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null) return;
            //
            Device = (ClsApplication.enumPeriferiche)buf[2];
            Fw = buf[3];
            Rev = buf[4];
            // The revision is padded to two digits, so Fw 5 and Rev 3 display as "5.03".
            string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');
            byte slot = buf[5];
            // The voltage is in thousandths of a volt and is shown divided by 1000, so 3600
            // becomes 3.6 V.
            UInt16 voltage = Convert.ToUInt16((buf[9] << 8) | (buf[8]));
            UInt16 temp = Convert.ToUInt16((buf[11] << 8) | (buf[10]));
            UInt32 oreLavoro = ((uint)buf[15] << 24) | ((uint)buf[14] << 16) | ((uint)buf[13] << 8) | buf[12];
            // Integer division gives whole days, so 50 hours shows as 2 days.
            UInt32 giorniLavoro = Convert.ToUInt32(oreLavoro / 24);
            UInt32 comunicazioniInviate = ((uint)buf[19] << 24) | ((uint)buf[18] << 16) | ((uint)buf[17] << 8) | buf[16];
            UInt32 comunicazioniNonConfermate = ((uint)buf[23] << 24) | ((uint)buf[22] << 16) | ((uint)buf[21] << 8) | buf[20];
            // Battery charge
            byte batteryCharge = 0;
            // The charge byte comes six bytes after the payload length: index 38 for the 32-byte
            // payload, or 30 for the 24-byte payload of the Orion models. A zero charge is not
            // listed.
            byte lenPayload = 32;
            if (Device == ClsApplication.enumPeriferiche.ORION_WLINK || Device == ClsApplication.enumPeriferiche.ORION_WLINK_DT) lenPayload = 24;
            if (lenPayload > 0)
            {
                byte IndexCursor = lenPayload;
                IndexCursor = Convert.ToByte(IndexCursor + 1);
                IndexCursor = Convert.ToByte(IndexCursor + 1);
                IndexCursor = Convert.ToByte(IndexCursor + 1);
                IndexCursor = Convert.ToByte(IndexCursor + 1);
                IndexCursor = Convert.ToByte(IndexCursor + 1);
                IndexCursor = Convert.ToByte(IndexCursor + 1);
                //
                batteryCharge = buf[IndexCursor];
                IndexCursor = Convert.ToByte(IndexCursor + 1);
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetForm();
                // Lista degli stati
                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + version);
                ListBoxStato.Items.Add("Batteria: " + Convert.ToSingle(voltage / 1000d).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
                //
                ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro.ToString());
                if (batteryCharge > 0)
                {
                    ListBoxStato.Items.Add("Livello batteria :" + (batteryCharge).ToString() + " %");
                }
                //
                string s1 = "-", s2 = "-";
                // Bits 0 and 2 mark slots 1 and 2 as present, and bits 1 and 3 choose "banda 8"
                // over "banda 4". For example, slot = 0x07 gives slot 1 as banda 8 and slot 2 as
                // banda 4.
                if ((slot & 0x01) != 0)
                {
                    if ((slot & 0x02) != 0)
                    {
                        s1 = "banda 8";
                    }
                    else
                    {
                        s1 = "banda 4";
                    }
                }
                if ((slot & 0x04) != 0)
                {
                    if ((slot & 0x08) != 0)
                    {
                        s2 = "banda 8";
                    }
                    else
                    {
                        s2 = "banda 4";
                    }
                }
                ListBoxStato.Items.Add("RFPort slot 1: " + s1);
                ListBoxStato.Items.Add("RFPort slot 2: " + s2);
                TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();
            }));
        }

        /// <summary>
        /// Copies Det into the controls. Flags and Mems_Flags are split into the check boxes with
        /// the same bit masks that DatiCorretti uses to rebuild them, so the two methods must be
        /// changed together.
        /// </summary>
        private void SetDataFromProgramming()
        {
            SetComboWlinkId(Det.IdSistema);
            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();
            // The channel is chosen by matching the peripheral address only when no device was
            // passed in; otherwise DeviceRead.Index has already chosen it.
            ClsInfoCanale NewIndexSelect = LstCanaliCaricati.Find(x => x.Address == Det.IdPeriferica);
            if (NewIndexSelect != null && DeviceRead == null) ComboCanale.SelectedIndex = NewIndexSelect.Index;
            SliderInfrarosso.Value = Det.Sensibilita;
            SliderMicroonda.Value = Det.Sensibilita_mw;
            TxtInfrarosso.Text = SliderInfrarosso.Value.ToString();
            TxtMicroonda.Text = SliderMicroonda.Value.ToString();
            TxtSupervisione.Text = Det.Supervisione.ToString();
            TxtRisparmioBatteria.Text = Det.RisparmioBatteria.ToString();
            TxtGruppi.Text = ClsApplication.GetGruppiString(Det.Gruppi);
            ChkAccelerometro.IsChecked = (Det.Mems_Flags & 0x01) != 0;
            ChkAntirimozione.IsChecked = (Det.Mems_Flags & 0x02) != 0;
            ChkAccelerometroSistemaAcceso.IsChecked = (Det.Mems_Flags & 0x04) != 0;
            SliderAccelerometro.Value = Det.Mems_Sensibilita;
            TxtAccelerometro.Text = SliderAccelerometro.Value.ToString();
            TxtImpulsi.Text = Det.Mems_Impulsi.ToString();
            TxtIntegrazione.Text = Det.Mems_Integrazione.ToString();
            TxtRisparmioBatteriaAccelerometro.Text = Det.Mems_RisparmioBatteria.ToString();
            ChkInibizioneTotale.IsChecked = (Det.Flags & 0x0010) != 0;
            ChkInibizioneMicroonda.IsChecked = (Det.Flags & 0x0020) != 0;
            ChkDoppioImpulso.IsChecked = (Det.Flags & 0x0040) != 0;
            ChkTamperEscluso.IsChecked = (Det.Flags & 0x0008) != 0;
            ChkLedAccesiAllarme.IsChecked = (Det.Flags & 0x0002) != 0;
            ChkLedBatteriaScarica.IsChecked = (Det.Flags & 0x0004) != 0;
            ChkLedTxRx.IsChecked = (Det.Flags & 0x0100) != 0;
            ChkAutoripristino.IsChecked = (Det.Flags & 0x0080) != 0;
            ChkAntimask.IsChecked = (Det.Flags & 0x0200) != 0;
            ChkAntimaskSistemaAcceso.IsChecked = (Det.Flags & 0x0400) != 0;
            ChkAllarmeTemperatura.IsChecked = (Det.Flags & 0x0800) != 0;
            ChkSoloMode.IsChecked = (Det.Flags & 0x0001) != 0;
            // Router address 0 means no hop and selects "-". Any other address a selects combo
            // index a - 15, so address 16 selects Extender 1.
            if (Det.Routers[0] == 0)
            {
                ComboRouter1.SelectedIndex = 0;
            }
            else
            {
                ComboRouter1.SelectedIndex = Det.Routers[0] - 15;
            }
            if (Det.Routers[1] == 0)
            {
                ComboRouter2.SelectedIndex = 0;
            }
            else
            {
                ComboRouter2.SelectedIndex = Det.Routers[1] - 15;
            }
            if (Det.Routers[2] == 0)
            {
                ComboRouter3.SelectedIndex = 0;
            }
            else
            {
                ComboRouter3.SelectedIndex = Det.Routers[2] - 15;
            }
            if (Det.Routers[3] == 0)
            {
                ComboRouter4.SelectedIndex = 0;
            }
            else
            {
                ComboRouter4.SelectedIndex = Det.Routers[3] - 15;
            }
            if (Det.Routers[4] == 0)
            {
                ComboRouter5.SelectedIndex = 0;
            }
            else
            {
                ComboRouter5.SelectedIndex = Det.Routers[4] - 15;
            }
            if (Det.Routers[5] == 0)
            {
                ComboRouter6.SelectedIndex = 0;
            }
            else
            {
                ComboRouter6.SelectedIndex = Det.Routers[5] - 15;
            }
            if (!FROM_LAN)
            {
                // Byte 46 of the programming buffer is passed to GetWlinkProtocol, and the label
                // is shown only when that byte is non-zero.
                LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(Det.GetProgramming()[46]);
                if (Det.GetProgramming()[46] != 0)
                {
                    LbWlinkProtocol.Visibility = Visibility.Visible;
                }
                else
                {
                    LbWlinkProtocol.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Validates the controls in order and writes each value into Det as it goes. It stops with
        /// a message at the first value out of range, so the fields checked before it are already
        /// written to Det when it returns false.
        /// </summary>
        public bool DatiCorretti()
        {
            // ID WLink
            if (ComboIdWlink.SelectedIndex == -1)
            {
                // A custom ID typed into the combo must be a number from 1000 to 65535. A listed
                // entry uses its table code directly.
                if (ClsApplication.CheckValueLimits(ComboIdWlink.Text, 1000, 65535))
                {
                    Det.IdSistema = Convert.ToUInt16(ComboIdWlink.Text);
                }
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
            {
                Det.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];
            }
            // ID periferica
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            Det.Sensibilita = (byte)SliderInfrarosso.Value;
            Det.Sensibilita_mw = (byte)SliderMicroonda.Value;
            // Supervisione
            if (!ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            Det.Supervisione = Convert.ToByte(TxtSupervisione.Text);
            // RisparmioBatteria
            if (!ClsApplication.CheckValueLimits(TxtRisparmioBatteria.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria non valido [0 - 255]", true);
                return false;
            }
            Det.RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteria.Text);
            Det.Mems_Sensibilita = (byte)SliderAccelerometro.Value;
            // Impulsi
            if (!ClsApplication.CheckValueLimits(TxtImpulsi.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore impulsi non valido [0 - 255]", true);
                return false;
            }
            Det.Mems_Impulsi = Convert.ToByte(TxtImpulsi.Text);
            // Integrazione
            if (!ClsApplication.CheckValueLimits(TxtIntegrazione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore integrazione non valido [0 - 255]", true);
                return false;
            }
            Det.Mems_Integrazione = Convert.ToByte(TxtIntegrazione.Text);
            // RisparmioBatteria
            if (!ClsApplication.CheckValueLimits(TxtRisparmioBatteriaAccelerometro.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria accelerometro non valido [0 - 255]", true);
                return false;
            }
            Det.Mems_RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteriaAccelerometro.Text);
            // Flags
            UInt16 Flags1 = 0x0000;
            // Each check box sets one bit, and the bits are the same masks that
            // SetDataFromProgramming reads. For example, Tamper escluso plus LED TxRx gives
            // 0x0108.
            if (ChkInibizioneTotale.IsChecked == true) Flags1 |= 0x0010;
            if (ChkInibizioneMicroonda.IsChecked == true) Flags1 |= 0x0020;
            if (ChkDoppioImpulso.IsChecked == true) Flags1 |= 0x0040;
            if (ChkTamperEscluso.IsChecked == true) Flags1 |= 0x0008;
            if (ChkLedAccesiAllarme.IsChecked == true) Flags1 |= 0x0002;
            if (ChkLedBatteriaScarica.IsChecked == true) Flags1 |= 0x0004;
            if (ChkLedTxRx.IsChecked == true) Flags1 |= 0x0100;
            if (ChkAutoripristino.IsChecked == true) Flags1 |= 0x0080;
            if (ChkAntimask.IsChecked == true) Flags1 |= 0x0200;
            if (ChkAntimaskSistemaAcceso.IsChecked == true) Flags1 |= 0x0400;
            if (ChkAllarmeTemperatura.IsChecked == true) Flags1 |= 0x0800;
            if (ChkSoloMode.IsChecked == true) Flags1 |= 0x0001;
            // Flags accelerometro
            byte Flags2 = 0x00;
            if (ChkAccelerometro.IsChecked == true) Flags2 |= 0x01;
            if (ChkAntirimozione.IsChecked == true) Flags2 |= 0x02;
            if (ChkAccelerometroSistemaAcceso.IsChecked == true) Flags2 |= 0x04;
            // Assegno
            Det.Flags = Flags1;
            Det.Mems_Flags = Flags2;
            // Extender
            if (ComboRouter1.SelectedIndex == 0)
            {
                // Each hop is stored as SelectedIndex + 15, or 0 for "-". A hop is also forced to
                // 0 when the previous hop is 0, so the stored route never has a gap, even when a
                // disabled combo still shows a selection.
                Det.Routers[0] = 0;
            }
            else
            {
                Det.Routers[0] = Convert.ToByte(ComboRouter1.SelectedIndex + 15);
            }
            if (ComboRouter2.SelectedIndex == 0 || Det.Routers[0] == 0)
            {
                Det.Routers[1] = 0;
            }
            else
            {
                Det.Routers[1] = Convert.ToByte(ComboRouter2.SelectedIndex + 15);
            }
            if (ComboRouter3.SelectedIndex == 0 || Det.Routers[1] == 0)
            {
                Det.Routers[2] = 0;
            }
            else
            {
                Det.Routers[2] = Convert.ToByte(ComboRouter3.SelectedIndex + 15);
            }
            if (ComboRouter4.SelectedIndex == 0 || Det.Routers[2] == 0)
            {
                Det.Routers[3] = 0;
            }
            else
            {
                Det.Routers[3] = Convert.ToByte(ComboRouter4.SelectedIndex + 15);
            }
            if (ComboRouter5.SelectedIndex == 0 || Det.Routers[3] == 0)
            {
                Det.Routers[4] = 0;
            }
            else
            {
                Det.Routers[4] = Convert.ToByte(ComboRouter5.SelectedIndex + 15);
            }
            if (ComboRouter6.SelectedIndex == 0 || Det.Routers[4] == 0)
            {
                Det.Routers[5] = 0;
            }
            else
            {
                Det.Routers[5] = Convert.ToByte(ComboRouter6.SelectedIndex + 15);
            }
            //
            return true;

        }

        /// <summary>
        /// Disables the action buttons while a pod command runs, and enables them again when it
        /// completes. Leggi and Disconnetti are left alone when the window was opened on a device
        /// that was already read.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtScrivi.IsEnabled = enable;
                if (DeviceRead == null)
                {
                    BtLeggi.IsEnabled = enable;
                    BtDisconnetti.IsEnabled = enable;
                }
            }));
        }

        /// <summary>
        /// For a device that was already read, this hides Leggi and locks the identity controls. A
        /// device marked as new also gets a random peripheral ID at once and is synchronised into
        /// its channel.
        /// </summary>
        public void RigeneraSincronizzaNuovo()
        {
            if (DeviceRead != null)
            {
                SetButtons(false, true, false);
                BtRigenera.IsEnabled = false;
                BtSincronizza.IsEnabled = false;
                ComboIdWlink.IsEnabled = false;
                ComboCanale.IsEnabled = false;
                TxtIdPeriferica.IsEnabled = false;
                if (DeviceRead.IsNewDetector)
                {
                    BtRigenera_Click(null, null);
                    BtSincronizza_Click(null, null);
                }
            }
            else
            {
                BtRigenera.IsEnabled = !FROM_LAN;
                BtSincronizza.IsEnabled = !FROM_LAN;
                ComboIdWlink.IsEnabled = !FROM_LAN;
                ComboCanale.IsEnabled = !FROM_LAN;
                TxtIdPeriferica.IsEnabled = !FROM_LAN;
            }
        }

        /// <summary>
        /// Sets the visibility of the three pod buttons; EnableButtons handles whether they can be
        /// clicked.
        /// </summary>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (leggi)
                {
                    BtLeggi.Visibility = Visibility.Visible;
                }
                else
                {
                    BtLeggi.Visibility = Visibility.Collapsed;
                }
                if (scrivi)
                {
                    BtScrivi.Visibility = Visibility.Visible;
                }
                else
                {
                    BtScrivi.Visibility = Visibility.Collapsed;
                }
                if (disconnetti)
                {
                    BtDisconnetti.Visibility = Visibility.Visible;
                }
                else
                {
                    BtDisconnetti.Visibility = Visibility.Collapsed;
                }
            }));
        }

        /// <summary>
        /// Works only in LAN mode. On valid data, Det holds the new programming and
        /// NEW_PROGRAMMING_FROM_PC records that it changed.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!FROM_LAN) return;
            //
            if (DatiCorretti())
            {
                NEW_PROGRAMMING_FROM_PC = true;
            }
        }

        /// <summary>
        /// Starts an asynchronous read. The result arrives as command 161 in
        /// UsbPod_UsbPodCompletedDevice.
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
        }

        /// <summary>
        /// Validation runs first, so only a programming that passes DatiCorretti is sent to the
        /// detector.
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti()) return;
            EnableButtons(false);
            //
            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming());
        }

        /// <summary>
        /// The reply, command 166, closes this window.
        /// </summary>
        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        /// <summary>
        /// If the pod settings dialog is confirmed, the label is refreshed to show the system ID
        /// that may have changed.
        /// </summary>
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod DlgSettings = new FrmImpostazioniUSBPod();
            DlgSettings.ShowDialog();
            if (DlgSettings.DialogResult == true)
            {
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so the ID falls between 512 and 65534.
        /// </summary>
        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            TxtIdPeriferica.Text = Convert.ToString(new Random().Next(512, 65535));
        }

        /// <summary>
        /// Assigns the detector to the selected channel of the shared list and raises
        /// SincronizzaDispositivo. The channels below NumIplus * 10 are rejected because they
        /// belong to IPlus units, and an occupied channel is replaced only after the user confirms
        /// with OK.
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null) return;
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }
            UInt16 newId = Convert.ToUInt16(TxtIdPeriferica.Text);
            //
            UInt16 programmingId = ClsApplication.PrgWlinkSiteCode;
            int ClsMinIndex = ClsApplication.NumIplus * 10;
            int index = ComboCanale.SelectedIndex;
            //
            if (index < ClsMinIndex)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }
            //
            if (LstCanaliCaricati[index].DeviceType == 0 && LstCanaliCaricati[index].Address == 0)
            {
                // The ID combo is switched to the application's site code, so a later write sends
                // the detector that system ID.
                SetComboWlinkId(programmingId);
                LstCanaliCaricati[index].DeviceType = (byte)Device;
                LstCanaliCaricati[index].Address = newId;
                LstCanaliCaricati[index].Index = index;
                SincronizzaDispositivo(LstCanaliCaricati[index], new EventArgs());
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    SetComboWlinkId(programmingId);
                    LstCanaliCaricati[index].DeviceType = (byte)Device;
                    LstCanaliCaricati[index].Address = newId;
                    LstCanaliCaricati[index].Index = index;
                    SincronizzaDispositivo(LstCanaliCaricati[index], new EventArgs());
                }
            }
        }

        /// <summary>
        /// The reply, command 167, sets both counter boxes to 0.
        /// </summary>
        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        /// <summary>
        /// Accepts one of ten detector types from ClsUsbPod.enumDevices; any other type blocks
        /// writing after a read.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == (byte)ClsUsbPod.enumDevices.MISTRAL_WLINK_DT_AMK) return true;
            if (device == (byte)ClsUsbPod.enumDevices.MISTRAL_WLINK_PIR_AMK) return true;
            if (device == (byte)ClsUsbPod.enumDevices.GHIBLI_WLINK_DT_AMK) return true;
            if (device == (byte)ClsUsbPod.enumDevices.GHIBLI_WLINK_PIR_AMK) return true;
            if (device == (byte)ClsUsbPod.enumDevices.MISTRAL_WLINK) return true;
            if (device == (byte)ClsUsbPod.enumDevices.GHIBLI_WLINK) return true;
            if (device == (byte)ClsUsbPod.enumDevices.BORA_WLINK_DT_AMK) return true;
            if (device == (byte)ClsUsbPod.enumDevices.ORION_WLINK_DT_AMK) return true;
            if (device == (byte)ClsUsbPod.enumDevices.BORA_WLINK) return true;
            if (device == (byte)ClsUsbPod.enumDevices.ORION_WLINK) return true;
            return false;
        }

        /// <summary>
        /// Handles every pod reply, with the command data passed as sender. A non-zero error clears
        /// the status list and stops. Otherwise disconnect and counter reset are handled before the
        /// device type is checked, then the reply is handled as a read or a write. The UI changes
        /// go through the dispatcher.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            EnableButtons(true);
            ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;
            if (data.Error != (byte)ClsUsbPod.EnumUsbPodError.NO_ERR)
            {
                string error = ((ClsUsbPod.EnumUsbPodError)data.Error).ToString().Replace("_", " ");
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + data.Error.ToString() + ")", true);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ListBoxStato.Items.Clear();
                }));
                return;
            }
            if (data.LastCommand == 166) // Disconnessione
            {
                IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                ClsApplication.ShowMessage("Disconnessione inviata", false);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Close();
                }));
                return;
            }
            if (data.LastCommand == 167) // Azzeramento contatori
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    ClsApplication.ShowMessage("Reset contatori eseguito", false);
                }));
                return;
            }
            // This check runs only after the disconnect and reset branches, so those two commands
            // finish whatever the device type.
            if (!PerifericaCorretta(data.TipoPeriferica))
            {
                ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BtScrivi.IsEnabled = false;
                    BtDisconnetti.IsEnabled = false;
                    BtRigenera.IsEnabled = false;
                    BtSincronizza.IsEnabled = false;
                }));
                return;
            }
            // After a read, the header refreshes the status list and the buttons switch to write
            // mode. The programming is loaded into Det before SetDataFromProgramming copies it
            // into the controls.
            if (data.LastCommand == 161) // Lettura
            {
                if (data.BufferReceived == null)
                {
                    ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }
                if (data.CommunicationHeader != null)
                {
                    SetInfoData(data.CommunicationHeader);
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BtScrivi.IsEnabled = true;
                    BtDisconnetti.IsEnabled = true;
                    BtRigenera.IsEnabled = true;
                    BtSincronizza.IsEnabled = true;
                }));
                SetButtons(false, true, true);
                IdInUse = data.IdInUse;
                Det.SetProgramming(data.BufferReceived);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SetDataFromProgramming();
                }));
                return;
            }
            // After a successful write, Leggi and Disconnetti are shown again and Scrivi is
            // hidden.
            if (data.LastCommand == 162) // Scrittura
            {
                SetButtons(true, false, true);
            }
        }

        /// <summary>
        /// The progress dialog is shown on each progress event and hidden on connect, disconnect or
        /// completion.
        /// </summary>
        private void UsbPod_UsbPodProgress(object sender, EventArgs e)
        {
            ClsApplication.ShowProgress("USBPod", "Trasferimento dati in corso...");
        }

        private void UsbPod_UsbPodDisconnected(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        private void UsbPod_UsbPodConnected(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        /// <summary>
        /// Mirrors the slider value into its text box, truncated to an integer.
        /// </summary>
        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtInfrarosso.Text = ((int)e.NewValue).ToString();
        }

        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtMicroonda.Text = ((int)e.NewValue).ToString();
        }

        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Opens the group selector on any mouse press in the text box. Det.Gruppi changes only if
        /// the dialog is confirmed.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Det == null) return;
            FrmSelezioneGruppi DlgGruppi = new FrmSelezioneGruppi(Det.Gruppi);
            DlgGruppi.ShowDialog();
            if (DlgGruppi.DialogResult == true)
            {
                Det.Gruppi = DlgGruppi.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(DlgGruppi.Gruppi);
            }
        }

        /// <summary>
        /// Every router combo shares this handler, so any change in the route re-evaluates which
        /// later hops can be edited.
        /// </summary>
        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetComboExtender();
        }
    }
}
