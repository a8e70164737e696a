/*
 * Edits the programming of a Wlink detector held in a FendeLia.PrgWlinkVega object (Det), and
 * moves it to and from the device through the shared ClsApplication.usbPod. Each constructor picks
 * a mode: a new device with only the channel list, a device already read together with its info
 * block, or a raw programming buffer from LAN, which locks most controls and offers only Save.
 * Window_Loaded fills the combos, copies Det into the controls and subscribes to the pod events.
 * DatiCorretti validates the controls back into Det before a write or save. The completion handler
 * reloads Det after a read, and the Sync button claims an entry in LstCanaliCaricati and raises
 * SincronizzaDispositivo.
 */
namespace TorvaVo.FormPerifericheWlink
{
    using TorvaVo.Cls;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ClsUsbPod = UsbPod.ClsUsbPod;

    public partial class FrmWlinkVega : Window
    {
        /// <summary>
        /// Set true in every constructor after InitializeComponent. The slider handlers ignore
        /// ValueChanged events raised before that point, such as while the XAML is being built.
        /// </summary>
        private bool FormLoaded;
        /// <summary>
        /// Non-null only when the second constructor was used. It then supplies the channel
        /// selection through its Index and the radio ID in use. RigeneraSincronizzaNuovo locks the
        /// ID and channel controls, and EnableButtons leaves Leggi and Disconnetti untouched.
        /// </summary>
        public ClsInfoCanale DeviceRead;
        /// <summary>
        /// Working copy of the programming. SetDataFromProgramming reads it into the controls,
        /// DatiCorretti writes the controls back into it, and GetProgramming(false) gives the bytes
        /// sent to the device.
        /// </summary>
        public FendeLia.PrgWlinkVega Det;
        /// <summary>
        /// Firmware revision taken from byte 4 of the info block; it is shown zero-padded after Fw,
        /// so 5 and 3 give "5.03".
        /// </summary>
        private int Rev;
        /// <summary>
        /// Set only by the byte-array constructor. It disables the ID, channel, router and sync
        /// controls and shows BtSalva instead of the USB buttons.
        /// </summary>
        private bool FROM_LAN;
        /// <summary>
        /// Set true only by BtSalva_Click in LAN mode once DatiCorretti succeeds; nothing in this
        /// class resets it.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC;
        /// <summary>
        /// Raised by BtSincronizza_Click with the updated ClsInfoCanale entry as sender and
        /// EventArgs.Empty.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;
        /// <summary>
        /// The list constructors replace this with the list object the caller passed, so the
        /// DeviceType, Address and Index changes made by BtSincronizza_Click are made on the
        /// caller's own entries.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        /// <summary>
        /// Overwritten from deviceRead.DeviceType and again from byte 2 of the info block. Its byte
        /// value is stored as DeviceType when a channel is claimed.
        /// </summary>
        public ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.VEGA_WLINK;
        /// <summary>
        /// Firmware major version; replaced by byte 3 of the info block when one is parsed.
        /// </summary>
        private int Fw = 5;
        /// <summary>
        /// Parallel to WlinkCodes: entry i of the ID combo shows WlinkLetter[i] followed by
        /// WlinkCodes[i], so index 0 reads "A - 6795". Both arrays hold 26 entries.
        /// </summary>
        private string[] WlinkLetter = new string[] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        /// <summary>
        /// The ID combo's SelectedIndex indexes this array directly in DatiCorretti. A value not
        /// found here is shown and accepted as free text instead.
        /// </summary>
        private ushort[] WlinkCodes = new ushort[] { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };
        /// <summary>
        /// Radio ID that every USB command is addressed to. It starts as the pod's system ID and is
        /// replaced by DeviceRead.RadioIdInUse or by data.IdInUse after a read. After a disconnect
        /// it returns to the pod's ID.
        /// </summary>
        private ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;

        /// <summary>
        /// New-device mode: only the channel list is taken, and Det starts from whatever
        /// PrgWlinkVega(null) holds.
        /// </summary>
        public FrmWlinkVega(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            Det = new FendeLia.PrgWlinkVega(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Device-read mode; deviceRead must be non-null, since its radio ID, type, programming and
        /// info block are all read here. SetInfoData can fill the status list now because
        /// InitializeComponent has already created the controls.
        /// </summary>
        public FrmWlinkVega(ref List<ClsInfoCanale> lstCanali, ClsInfoCanale deviceRead)
        {
            InitializeComponent();
            Det = new FendeLia.PrgWlinkVega(null);
            FormLoaded = true;
            ClsApplication.usbPod.InitUsbPodLibrary();
            LstCanaliCaricati = lstCanali;
            DeviceRead = deviceRead;
            IdInUse = DeviceRead.RadioIdInUse;
            Device = (ClsApplication.enumPeriferiche)deviceRead.DeviceType;
            // The LAN constructor passes true as the second argument here, while every other call
            // in this class passes false.
            Det.SetProgramming(deviceRead.Programming, false);
            SetInfoData(deviceRead.DetectorInfo);
        }

        /// <summary>
        /// LAN mode: the channel list is left empty, so the channel lookups in InitFormData and
        /// SetDataFromProgramming find nothing to do.
        /// </summary>
        public FrmWlinkVega(byte[] programmingFromLan)
        {
            InitializeComponent();
            Det = new FendeLia.PrgWlinkVega(null);
            FormLoaded = true;
            LstCanaliCaricati = new List<ClsInfoCanale>();
            Det.SetProgramming(programmingFromLan, true);
            // Only needs to be set before Window_Loaded, which is the first place that reads it.
            FROM_LAN = true;
        }

        /// <summary>
        /// The order matters. InitFormData must fill the combos before SetDataFromProgramming
        /// selects indices in them. SetComboExtender must follow the router selections, and
        /// RigeneraSincronizzaNuovo runs last because it overrides the enabled states set by
        /// InitFormData.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.InitUsbPodLibrary();
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            SetComboExtender();
            RigeneraSincronizzaNuovo();
            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            // These subscriptions are on the shared usbPod object and are removed in
            // Window_Closing. If they stayed, the shared object would keep this window reachable
            // and its handlers would keep running after it closes.
            ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// Removes the four handlers added in Window_Loaded, then forces a garbage collection.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
            GC.Collect();
        }

        #region FORM
        /// <summary>
        /// Fills the channel, system-ID and six router combos, then enables controls and shows
        /// buttons according to FROM_LAN.
        /// </summary>
        private void InitFormData()
        {
            if (!FROM_LAN)
            {
                ComboCanale.Items.Clear();
                foreach (var item in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(item.Name);
                }
                if (DeviceRead != null)
                {
                    // A device that was read keeps the channel stored in its Index.
                    ComboCanale.SelectedIndex = DeviceRead.Index;
                }
                else
                {
                    ComboCanale.SelectedIndex = 0;
                    // Picks the first free entry, meaning DeviceType and Address are both 0, whose
                    // Index is past the IPlus range. For example, with NumIplus 2 the search
                    // accepts only entries with Index 20 or more. If none matches, FindIndex gives
                    // -1 and the selection stays at 0.
                    int index = LstCanaliCaricati.FindIndex(x => x.DeviceType == 0 && x.Address == 0 && x.Index >= (ClsApplication.NumIplus * 10));
                    if (index >= 0 && index <= ComboCanale.Items.Count)
                    {
                        ComboCanale.SelectedIndex = index;
                    }
                }
            }
            ComboIdWlink.Items.Clear();
            // Builds the 26 system-ID entries; the position of each entry must match WlinkCodes,
            // because DatiCorretti maps SelectedIndex straight back into that array.
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                var item = new ComboBoxItem();
                item.Content = new Label() { Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]) };
                ComboIdWlink.Items.Add(item);
            }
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
            // Item 0 "-" means no router. Extender i+1 is shown with address i+16, so combo index
            // n corresponds to address n+15, which SetDataFromProgramming relies on: index 1 is
            // address 16.
            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }
            // In LAN mode the programming can be changed but not resent through the pod or
            // re-synced, so every ID, channel, router and USB control is disabled.
            ComboIdWlink.IsEnabled = !FROM_LAN;
            ComboCanale.IsEnabled = !FROM_LAN;
            BtSincronizza.IsEnabled = !FROM_LAN;
            ComboRouter1.IsEnabled = !FROM_LAN;
            ComboRouter2.IsEnabled = !FROM_LAN;
            ComboRouter3.IsEnabled = !FROM_LAN;
            ComboRouter4.IsEnabled = !FROM_LAN;
            ComboRouter5.IsEnabled = !FROM_LAN;
            ComboRouter6.IsEnabled = !FROM_LAN;
            TxtIdPeriferica.IsEnabled = !FROM_LAN;
            BtRigenera.IsEnabled = !FROM_LAN;
            BtUsbPodData.IsEnabled = !FROM_LAN;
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

        /// <summary>
        /// Empty, so its calls from Window_Loaded and SetInfoData have no effect.
        /// </summary>
        private void SetForm()
        {

        }

        /// <summary>
        /// Enables each router combo only when every earlier one has a router selected. For
        /// example, Router1 set and Router2 on "-" leaves Router3 to Router6 disabled, but their
        /// current selections are not cleared. In LAN mode it returns early, so all six stay
        /// disabled.
        /// </summary>
        private void SetComboExtender()
        {
            if (FROM_LAN) return;
            ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;
            ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        }

        /// <summary>
        /// Linear search of WlinkCodes. A match selects that entry; otherwise the selection is
        /// cleared and the number is put in the combo text, which DatiCorretti then checks against
        /// 1000–65535.
        /// </summary>
        private void SetComboWlinkId(ushort Value)
        {
            int idxFound = -1;
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                if (WlinkCodes[i] == Value)
                {
                    idxFound = i;
                    break;
                }
            }
            if (idxFound != -1)
            {
                ComboIdWlink.SelectedIndex = idxFound;
            }
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Parses the info block: byte 2 device type, 3 and 4 version, 5 RF slot bits, 8–9 voltage,
        /// 10–11 temperature, then four 32-bit counters in bytes 12–31. All multi-byte values are
        /// little-endian, so the buffer needs at least 32 bytes. A null buffer leaves the status
        /// list unchanged.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null)
            {
                return;
            }
            this.Device = (ClsApplication.enumPeriferiche)buf[2];
            this.Fw = buf[3];
            this.Rev = buf[4];
            string Version = this.Fw.ToString() + "." + this.Rev.ToString().PadLeft(2, '0');
            byte Slot = buf[5];
            // Low byte first. For example, buf[8]=0xB8 and buf[9]=0x0B give 3000, shown below as
            // 3000/1000 = "3 V".
            ushort Voltage = (ushort)((buf[9] << 8) | buf[8]);
            ushort Temp = (ushort)((buf[11] << 8) | buf[10]);
            uint OreLavoro = ((uint)buf[15] << 24) | ((uint)buf[14] << 16) | ((uint)buf[13] << 8) | buf[12];
            // Integer division, so 50 hours gives 2 days.
            uint GiorniLavoro = OreLavoro / 24;
            uint ComunicazioniInviate = ((uint)buf[19] << 24) | ((uint)buf[18] << 16) | ((uint)buf[17] << 8) | buf[16];
            uint ComunicazioniNonConfermate = ((uint)buf[23] << 24) | ((uint)buf[22] << 16) | ((uint)buf[21] << 8) | buf[20];
            uint AllarmiConfermati = ((uint)buf[27] << 24) | ((uint)buf[26] << 16) | ((uint)buf[25] << 8) | buf[24];
            uint AllarmiSoloIr = ((uint)buf[31] << 24) | ((uint)buf[30] << 16) | ((uint)buf[29] << 8) | buf[28];
            // The UI work runs through the dispatcher because this method is also called from
            // UsbPod_UsbPodCompletedDevice, not only from the constructor.
            Application.Current.Dispatcher.Invoke(delegate
            {
                SetForm();
                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(this.Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + Version);
                ListBoxStato.Items.Add("Batteria: " + (Convert.ToSingle(Voltage / 1000d)).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + Temp.ToString() + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + OreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + GiorniLavoro.ToString());
                ListBoxStato.Items.Add("Allarmi confermati: " + AllarmiConfermati.ToString());
                ListBoxStato.Items.Add("Allarmi solo IR: " + AllarmiSoloIr.ToString());
                string s1 = "-";
                string s2 = "-";
                // For each slot, the lower bit decides whether a band is shown at all, and the
                // upper bit picks "banda 8" over "banda 4". For example, Slot 0x07 gives slot 1
                // "banda 8" and slot 2 "banda 4", while a clear bit 0 leaves slot 1 as "-".
                if ((Slot & 1) != 0)
                {
                    if ((Slot & 2) != 0)
                    {
                        s1 = "banda 8";
                    }
                    else
                    {
                        s1 = "banda 4";
                    }
                }
                if ((Slot & 4) != 0)
                {
                    if ((Slot & 8) != 0)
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
                // The two counters go to text boxes rather than the list, so the reset-counter
                // completion can set them to "0" without rebuilding the list.
                TxtComunicazioniInviate.Text = ComunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = ComunicazioniNonConfermate.ToString();
            });
        }


        /// <summary>
        /// Copies every field of Det into the controls. It runs on load and, through the
        /// dispatcher, after each successful read.
        /// </summary>
        private void SetDataFromProgramming()
        {
            SetComboWlinkId(Det.IdSistema);
            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();
            if (LstCanaliCaricati != null && LstCanaliCaricati.Count > 0)
            {
                // Matches the entry whose Address equals the device ID and selects that entry's
                // Index. It is skipped when DeviceRead is set, because the channel then comes from
                // DeviceRead.Index.
                var dev = LstCanaliCaricati.Find(x => x.Address == Det.IdPeriferica);
                if (dev != null && DeviceRead == null)
                {
                    ComboCanale.SelectedIndex = dev.Index;
                }
            }
            SliderInfrarosso.Value = Det.SensibilitaIr;
            TxtInfrarosso.Text = Det.SensibilitaIr.ToString();
            SliderMicroonda.Value = Det.SensibilitaMw;
            TxtMicroonda.Text = Det.SensibilitaMw.ToString();
            TxtSupervisione.Text = Det.Supervisione.ToString();
            TxtRisparmioBatteria.Text = Det.RisparmioBatteria.ToString();
            TxtGruppi.Text = ClsApplication.GetGruppiString(Det.Gruppi);
            // These bit values must stay the same as those DatiCorretti uses when it rebuilds
            // Flags, or a read followed by a write would move settings to other bits.
            ChkInhibitSystemOff.IsChecked = (Det.Flags & 0x10) != 0;
            ChkInhibitMwSystemOff.IsChecked = (Det.Flags & 0x20) != 0;
            ChkPirDoublePulse.IsChecked = (Det.Flags & 0x40) != 0;
            ChkTamper.IsChecked = (Det.Flags & 0x08) != 0;
            ChkLedsInalarm.IsChecked = (Det.Flags & 0x02) != 0;
            ChkBatteryLed.IsChecked = (Det.Flags & 0x04) != 0;
            ChkLedsTxRx.IsChecked = (Det.Flags & 0x100) != 0;
            ChkAutoripristino.IsChecked = (Det.Flags & 0x80) != 0;
            ChkAntimaskAttivo.IsChecked = (Det.Flags & 0x200) != 0;
            ChkAntimaskSystemOn.IsChecked = (Det.Flags & 0x400) != 0;
            ChkInfraredAlarm.IsChecked = (Det.Flags & 0x4000) != 0;
            ChkPassaggiVeloci.IsChecked = (Det.Flags & 0x800) != 0;
            ChkPassaggiVelociIr.IsChecked = (Det.Flags & 0x8000) != 0;
            ChkPassaggiVelociC1.IsChecked = (Det.Flags & 0x1000) != 0;
            ChkPassaggiVelociC1C2.IsChecked = (Det.Flags & 0x2000) != 0;
            ChkSoloMode.IsChecked = (Det.Flags & 0x01) != 0;
            ChkNoCheckLowTemp.IsChecked = (Det.Flags & 0x01) != 0;
            // FlagsVari bits: 0x01 C1 active, 0x02 C2 active, 0x04 accelerometer.
            ChkAccelerometro.IsChecked = (Det.FlagsVari & 0x04) != 0;
            ChkC1Active.IsChecked = (Det.FlagsVari & 0x01) != 0;
            ChkC2Active.IsChecked = (Det.FlagsVari & 0x02) != 0;
            TxtC1Impulsi.Text = Convert.ToString(Det.C1Impusli);
            TxtC1Integrazione.Text = Convert.ToString(Det.C1Integrazione);
            TxtC1Batteria.Text = Convert.ToString(Det.C1Batteria);
            TxtC2Impulsi.Text = Convert.ToString(Det.C2Impulsi);
            TxtC2Integrazione.Text = Convert.ToString(Det.C2Integrazione);
            TxtC2Batteria.Text = Convert.ToString(Det.C2Batteria);
            ChkAntirimozione.IsChecked = (Det.MemsFlags & 0x01) != 0;
            ChkAccelerometroSistemaAcceso.IsChecked = (Det.MemsFlags & 0x02) != 0;
            SliderAccelerometro.Value = Det.MemsSensibilita;
            TxtAccelerometro.Text = Convert.ToString(Det.MemsSensibilita);
            TxtImpulsi.Text = Convert.ToString(Det.MemsImpulsi);
            TxtIntegrazione.Text = Convert.ToString(Det.MemsIntegrazione);
            TxtRisparmioBatteriaAccelerometro.Text = Convert.ToString(Det.MemsBatteria);
            // A router address of 0 selects "-". Any other address n selects combo index n-15, so
            // address 16 shows as "Wlink Extender 1".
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
            // Byte 46 of the programming buffer feeds the protocol label, and the label is shown
            // only when that byte is non-zero. The whole step is skipped in LAN mode.
            if (!FROM_LAN)
            {
                LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(Det.GetProgramming(false)[46]);
                if (Det.GetProgramming(false)[46] != 0)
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
        /// Validates the fields in a fixed order and writes each one into Det as soon as it passes.
        /// On the first invalid field it shows a message and returns false, so Det may already hold
        /// the earlier fields. The three flag words are rebuilt only when every check passes.
        /// </summary>
        public bool DatiCorretti()
        {
            if (ComboIdWlink.SelectedIndex == -1)
            {
                // With no list item selected, the ID typed in the combo text is accepted if it is
                // in 1000–65535.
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
                // A list selection maps straight back through WlinkCodes.
                Det.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];
            }
            if (ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535) == false)
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);

            // The two sliders are cast to byte without a range check here; their limits come from
            // the controls themselves.
            Det.SensibilitaIr = (byte)SliderInfrarosso.Value;
            Det.SensibilitaMw = (byte)SliderMicroonda.Value;

            if (ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            Det.Supervisione = Convert.ToByte(TxtSupervisione.Text);

            if (ClsApplication.CheckValueLimits(TxtRisparmioBatteria.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Valore risparmio batteria non valido [0 - 255]", true);
                return false;
            }
            Det.RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteria.Text);

            // The accelerometer slider is checked against 0–100 before it is cast.
            if (ClsApplication.CheckValueLimits((int)SliderAccelerometro.Value, 0, 100) == false)
            {
                ClsApplication.ShowMessage("Sensibilità accelerometro non valida [0 - 100]", true);
                return false;
            }
            Det.MemsSensibilita = (byte)SliderAccelerometro.Value;

            if (ClsApplication.CheckValueLimits(TxtIntegrazione.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi accelerometro non valido [0 - 255]", true);
                return false;
            }
            Det.MemsIntegrazione = Convert.ToByte(TxtIntegrazione.Text);

            if (ClsApplication.CheckValueLimits(TxtImpulsi.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Valore impulsi accelerometro non valido [0 - 255]", true);
                return false;
            }
            Det.MemsImpulsi = Convert.ToByte(TxtImpulsi.Text);

            if (ClsApplication.CheckValueLimits(TxtRisparmioBatteriaAccelerometro.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Valore risparmio batteria accelerometro non valido [0 - 255]", true);
                return false;
            }
            Det.MemsBatteria = Convert.ToByte(TxtRisparmioBatteriaAccelerometro.Text);

            if (ClsApplication.CheckValueLimits(TxtC1Impulsi.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Numero impulsi C1 non valido [0 - 255]", true);
                return false;
            }
            Det.C1Impusli = Convert.ToByte(TxtC1Impulsi.Text);

            if (ClsApplication.CheckValueLimits(TxtC1Integrazione.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi C1 non valido [0 - 255]", true);
                return false;
            }
            Det.C1Integrazione = Convert.ToByte(TxtC1Integrazione.Text);

            if (ClsApplication.CheckValueLimits(TxtC1Batteria.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Valore risparmio batteria C1 non valido [0 - 255]", true);
                return false;
            }
            Det.C1Batteria = Convert.ToByte(TxtC1Batteria.Text);

            if (ClsApplication.CheckValueLimits(TxtC2Impulsi.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Numero impulsi C2 non valido [0 - 255]", true);
                return false;
            }
            Det.C2Impulsi = Convert.ToByte(TxtC2Impulsi.Text);

            if (ClsApplication.CheckValueLimits(TxtC2Integrazione.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi C2 non valido [0 - 255]", true);
                return false;
            }
            Det.C2Integrazione = Convert.ToByte(TxtC2Integrazione.Text);

            if (ClsApplication.CheckValueLimits(TxtC2Batteria.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Valore risparmio batteria C2 non valido [0 - 255]", true);
                return false;
            }
            Det.C2Batteria = Convert.ToByte(TxtC2Batteria.Text);
            // Flags starts from zero, so an unchecked box clears its bit instead of keeping what
            // was read from the device.
            ushort Flags = 0;
            if (ChkInhibitSystemOff.IsChecked == true)
            {
                Flags |= 0x10;
            }
            if (ChkInhibitMwSystemOff.IsChecked == true)
            {
                Flags |= 0x20;
            }
            if (ChkPirDoublePulse.IsChecked == true)
            {
                Flags |= 0x40;
            }
            if (ChkTamper.IsChecked == true)
            {
                Flags |= 0x08;
            }
            if (ChkLedsInalarm.IsChecked == true)
            {
                Flags |= 0x02;
            }
            if (ChkBatteryLed.IsChecked == true)
            {
                Flags |= 0x04;
            }
            if (ChkLedsTxRx.IsChecked == true)
            {
                Flags |= 0x100;
            }
            if (ChkAutoripristino.IsChecked == true)
            {
                Flags |= 0x80;
            }
            if (ChkAntimaskAttivo.IsChecked == true)
            {
                Flags |= 0x200;
            }
            if (ChkAntimaskSystemOn.IsChecked == true)
            {
                Flags |= 0x400;
            }
            if (ChkInfraredAlarm.IsChecked == true)
            {
                Flags |= 0x4000;
            }
            if (ChkPassaggiVeloci.IsChecked == true)
            {
                Flags |= 0x800;
            }
            if (ChkPassaggiVelociIr.IsChecked == true)
            {
                Flags |= 0x8000;
            }
            if (ChkPassaggiVelociC1.IsChecked == true)
            {
                Flags |= 0x1000;
            }
            if (ChkPassaggiVelociC1C2.IsChecked == true)
            {
                Flags |= 0x2000;
            }
            if (ChkNoCheckLowTemp.IsChecked == true)
            {
                Flags |= 0x01;
            }
            if (ChkSoloMode.IsChecked == true)
            {
                Flags |= 0x01;
            }
            Det.Flags = Flags;
            // Rebuilt from zero in the same way, using the bit values read in
            // SetDataFromProgramming.
            byte Flagsvari = 0;
            if (ChkAccelerometro.IsChecked == true)
            {
                Flagsvari |= 0x04;
            }
            if (ChkC1Active.IsChecked == true)
            {
                Flagsvari |= 0x01;
            }
            if (ChkC2Active.IsChecked == true)
            {
                Flagsvari |= 0x02;
            }
            Det.FlagsVari = Flagsvari;
            byte Memsflags = 0;
            if (ChkAntirimozione.IsChecked == true)
            {
                Memsflags |= 0x01;
            }
            if (ChkAccelerometroSistemaAcceso.IsChecked == true)
            {
                Memsflags |= 0x02;
            }
            Det.MemsFlags = Memsflags;
            return true;
        }

        /// <summary>
        /// Called with false before each USB command and with true when one completes. It always
        /// toggles Scrivi, but toggles Leggi and Disconnetti only in new-device mode.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                BtScrivi.IsEnabled = enable;
                if (DeviceRead == null)
                {
                    BtLeggi.IsEnabled = enable;
                    BtDisconnetti.IsEnabled = enable;
                }
            });
        }

        /// <summary>
        /// For a device that was read, it locks the ID and channel controls and shows only Scrivi.
        /// If that device is new, it also generates an ID and syncs the channel at once. Otherwise,
        /// enabling follows FROM_LAN.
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
                    // Regenerate must run first so that Sync reads the new ID from
                    // TxtIdPeriferica. Both handlers ignore their sender and args, so passing null
                    // is enough.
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
        /// Sets only visibility; enabling is handled separately by EnableButtons and the completion
        /// handler.
        /// </summary>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            Application.Current.Dispatcher.Invoke(delegate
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
            });
        }
        #endregion

        #region BUTTONS CLICK
        /// <summary>
        /// Only the pod ID label is refreshed after OK. IdInUse keeps its value until the next
        /// disconnect completes.
        /// </summary>
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod frmimpostazioniusbpod = new FrmImpostazioniUSBPod();
            frmimpostazioniusbpod.ShowDialog();
            if (frmimpostazioniusbpod.DialogResult == true)
            {
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so the ID falls in 512–65534, inside the 512–65535
        /// range that DatiCorretti accepts.
        /// </summary>
        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            Random rnd = new Random();
            TxtIdPeriferica.Text = Convert.ToString(rnd.Next(512, 65535));
        }

        /// <summary>
        /// Validates the device ID, refuses channels in the IPlus range, then writes type, address
        /// and index into the chosen entry and raises SincronizzaDispositivo. Det.IdSistema is not
        /// set here. SetComboWlinkId only selects the site code in the combo, and DatiCorretti
        /// copies it into Det on the next write or save.
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null)
            {
                return;
            }
            if (ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535) == false)
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }
            ushort IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            ushort IdSistema = ClsApplication.PrgWlinkSiteCode;
            // Each IPlus takes ten channels, so with NumIplus 2, combo indices 0–19 are refused.
            int NumIplus = ClsApplication.NumIplus * 10;
            int idx = ComboCanale.SelectedIndex;
            if (idx < NumIplus)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }
            // An entry with DeviceType 0 and Address 0 is free and is claimed at once. An occupied
            // entry is replaced only after OK, with Cancel as the default button.
            if (LstCanaliCaricati[idx].DeviceType == 0 && LstCanaliCaricati[idx].Address == 0)
            {
                SetComboWlinkId(IdSistema);
                {
                    LstCanaliCaricati[idx].DeviceType = (byte)Device;
                    LstCanaliCaricati[idx].Address = IdPeriferica;
                    LstCanaliCaricati[idx].Index = idx;
                }
                SincronizzaDispositivo(LstCanaliCaricati[idx], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", 
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    SetComboWlinkId(IdSistema);
                    {
                        LstCanaliCaricati[idx].DeviceType = (byte)Device;
                        LstCanaliCaricati[idx].Address = IdPeriferica;
                        LstCanaliCaricati[idx].Index = idx;
                    }
                    SincronizzaDispositivo(LstCanaliCaricati[idx], EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Has effect only in LAN mode. It validates the controls into Det and raises the flag, but
        /// does not close the window.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!FROM_LAN)
            {
                return;
            }
            if (DatiCorretti())
            {
                NEW_PROGRAMMING_FROM_PC = true;
            }
        }

        /// <summary>
        /// The result arrives asynchronously in UsbPod_UsbPodCompletedDevice, which re-enables the
        /// buttons and loads the programming.
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
        }

        /// <summary>
        /// Validation must come first so that Det holds the form values before
        /// GetProgramming(false) serialises them.
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti())
            {
                return;
            }
            EnableButtons(false);
            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming(false));
        }

        /// <summary>
        /// On completion, IdInUse returns to the pod's own system ID.
        /// </summary>
        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
        #endregion

        #region USBPOD EVENTS
        /// <summary>
        /// Accepts exactly two device type codes; every other value makes the completion handler
        /// refuse the device.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {

            if (device == 0x5C)
            {
                return true;
            }
            if (device == 0x13)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The sender is the pod's command data. The checks run in order: error, disconnect,
        /// counter reset, device type, read configuration, then write configuration. Each of the
        /// first four returns early, so only a correct device reaches the read and write branches.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            EnableButtons(true);
            ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;
            // A failed command clears the status list and reports the numeric error code.
            if (data.Error != 0)
            {
                string desc = ((ClsUsbPod.EnumUsbPodError)data.Error).ToString().Replace("_", " ");
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + data.Error.ToString() + ")", true);
                Application.Current.Dispatcher.Invoke(delegate ()
                {
                    ListBoxStato.Items.Clear();
                });
                return;
            }
            if (data.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
            {
                IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                ClsApplication.ShowMessage("Disconnessione inviata", false);
                return;
            }
            if (data.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_RESET_COUNTER)
            {
                Application.Current.Dispatcher.Invoke(delegate ()
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    ClsApplication.ShowMessage("Reset contatori eseguito", false);
                });
                return;
            }

            // A wrong device disables write, disconnect, regenerate and sync, so this programming
            // is not sent to it.
            if (PerifericaCorretta(data.TipoPeriferica) == false)
            {
                ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                Application.Current.Dispatcher.Invoke(delegate ()
                {
                    BtScrivi.IsEnabled = false;
                    BtDisconnetti.IsEnabled = false;
                    BtRigenera.IsEnabled = false;
                    BtSincronizza.IsEnabled = false;
                });
                return;
            }
            else
            {
                // A read needs BufferReceived, but the info header is optional. On success the
                // read stores the device's radio ID for later commands and loads its programming
                // into Det. It then refreshes the controls on the UI thread.
                if (data.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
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
                    {
                        Application.Current.Dispatcher.Invoke(delegate ()
                        {
                            BtScrivi.IsEnabled = true;
                            BtDisconnetti.IsEnabled = true;
                            BtRigenera.IsEnabled = true;
                            BtSincronizza.IsEnabled = true;
                        });
                        SetButtons(false, true, true);
                        IdInUse = data.IdInUse;
                        Det.SetProgramming(data.BufferReceived, false);
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            SetDataFromProgramming();
                        });
                    }
                }
            }
            // After a write, Scrivi is hidden and Leggi shown, so writing again first needs a new
            // read.
            if (data.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_WRITE_CONFIGURATION)
            {
                SetButtons(true, false, true);
            }
        }

        /// <summary>
        /// Shown on every progress event. It is hidden again by the completion, connection and
        /// disconnection events.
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
        #endregion

        /// <summary>
        /// The three slider handlers mirror the slider value, truncated to an integer, into the
        /// matching text box.
        /// </summary>
        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Det.Gruppi and its text change only when the dialog returns OK.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Det == null)
            {
                return;
            }
            FrmSelezioneGruppi frmselezionegruppi = new FrmSelezioneGruppi(Det.Gruppi);
            frmselezionegruppi.ShowDialog();
            if (frmselezionegruppi.DialogResult == true)
            {
                Det.Gruppi = frmselezionegruppi.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(frmselezionegruppi.Gruppi);
            }
        }

        /// <summary>
        /// Recomputes the router enabling chain after any selection change this handler receives.
        /// </summary>
        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetComboExtender();
        }

        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            TxtInfrarosso.Text = ((int)e.NewValue).ToString();
        }

        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            TxtMicroonda.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Buttons are not disabled here. The completion handler sets both counter boxes to "0" and
        /// reports the reset.
        /// </summary>
        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
    }
}
