/*
 * Edits and transfers the programming of a wireless external detector: a
 * FendeLia.PrgWlinkSensoreEsterno object (Det) holds the parameters, SetDataFromProgramming copies
 * them into the controls, and DatiCorretti validates the controls and writes them back. Three
 * constructors choose the mode: a new device, a device already read (DeviceRead, which locks its
 * identity and shows its info header), or raw programming bytes received over LAN (most controls
 * locked, and only the Save button is shown). Window_Loaded fills the combos before selecting
 * values in them, then subscribes to the application-wide usbPod events. Read, write, disconnect
 * and counter-reset requests go out through usbPod, and every result returns through
 * UsbPod_UsbPodCompletedDevice, which updates Det, IdInUse and the form. Window_Closing removes
 * the subscriptions.
 */
using TorvaVo.Cls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static UsbPod.ClsUsbPod;
using static FendeLia.PrgWlinkSensoreEsterno;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkSensoreEsterno.xaml
    /// </summary>
    public partial class FrmWlinkSensoreEsterno : Window
    {
        #region variables

        /// <summary>
        /// Set to true in every constructor right after InitializeComponent. The slider handlers
        /// return while it is false, so values applied while the XAML loads do not write into the
        /// text boxes.
        /// </summary>
        private bool FormLoaded;
        /// <summary>
        /// Set to true only by BtSalva_Click, in LAN mode, after DatiCorretti succeeds. The caller
        /// reads it to learn that Det now holds programming edited on the PC.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC;
        /// <summary>
        /// Holds the caller's own list, and BtSincronizza_Click changes its entries in place. The
        /// combo shows the entries in list order, so a ComboCanale index is also a list index.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        /// <summary>
        /// Non-null only when editing a device that has already been read. It locks the identity
        /// controls, selects the channel through its Index, and limits which buttons EnableButtons
        /// touches.
        /// </summary>
        public ClsInfoCanale DeviceRead = null;
        /// <summary>
        /// Raised by BtSincronizza_Click, with the updated channel entry as sender and
        /// EventArgs.Empty.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;
        /// <summary>
        /// Loaded from bytes with SetProgramming and turned back into bytes with
        /// GetProgramming(false) when writing and when reading the protocol byte at offset 46.
        /// </summary>
        public FendeLia.PrgWlinkSensoreEsterno Det = null;
        /// <summary>
        /// Overwritten from deviceRead.DeviceType and from byte 2 of an info header. SetForm uses
        /// it to enable controls, and BtSincronizza_Click stores it into the channel.
        /// </summary>
        public ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.SIRIO_WLINK;
        /// <summary>
        /// Fw and Rev stay at 5 and 0 until SetInfoData reads header bytes 3 and 4. SetForm
        /// compares them with 2.0 for the temperature-alarm option.
        /// </summary>
        private int Fw = 5;
        private int Rev = 0;
        /// <summary>
        /// Set only by the LAN constructor. It disables identity, routing and pod controls and
        /// skips the protocol label.
        /// </summary>
        private bool FROM_LAN = false;

        /// <summary>
        /// Paired index by index with WlinkCodes, 26 entries each. Combo item i shows letter i
        /// followed by code i.
        /// </summary>
        private string[] WlinkLetter = new string[] {"A - ","B - ","C - ","D - ","E - ","F - ","G - ","H - ","I - ","J - ","K - ","L - ","M - ",
           "N - ","O - ","P - ","Q - ","R - ","S - ","T - ","U - ","V - ","W - ","X - ","Y - ","Z - "};
        /// <summary>
        /// Item i of ComboIdWlink stands for code i, so SetComboWlinkId and DatiCorretti both
        /// convert between the combo index and this table.
        /// </summary>
        private ushort[] WlinkCodes = new ushort[] {0x1A8B, 0x5C9A, 0x2C4E, 0xDB19, 0x6CE7, 0x27BE, 0x7C9D,
            0x642C, 0x4BE3, 0x5DA1, 0x6B4D, 0x9CA1, 0x7DCF, 0x6EAC, 0x92CE, 0xB3E8, 0xC9EA, 0x2DBA, 0xCE5B,
            0x85EF, 0x6DEA, 0xA8B6, 0xB2C3, 0xC4D7, 0xD8B1, 0x5DA8};
        /// <summary>
        /// The radio system id that usbPod commands are sent to. It starts from the connection
        /// settings, can be replaced by DeviceRead.RadioIdInUse or by the id returned after a
        /// successful 0xA1 result, and is reset to the settings value after a 0xA6 result.
        /// </summary>
        private ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;

        #endregion

        /// <summary>
        /// Opens the form for a new device. Det stays at the programming created by its constructor
        /// until a read replaces it, and the USB pod library is initialised later, in
        /// Window_Loaded.
        /// </summary>
        public FrmWlinkSensoreEsterno(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            Det = new FendeLia.PrgWlinkSensoreEsterno(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Opens the form for a device already read. The device type, programming and info header
        /// are copied into the form state before the window loads, so Window_Loaded shows them.
        /// </summary>
        public FrmWlinkSensoreEsterno(ref List<ClsInfoCanale> lstCanali, ClsInfoCanale deviceRead)
        {
            InitializeComponent();
            Det = new FendeLia.PrgWlinkSensoreEsterno(null);
            FormLoaded = true;
            ClsApplication.usbPod.InitUsbPodLibrary();
            LstCanaliCaricati = lstCanali;
            DeviceRead = deviceRead;
            IdInUse = DeviceRead.RadioIdInUse;

            Device = (ClsApplication.enumPeriferiche)deviceRead.DeviceType;
            Det.SetProgramming(deviceRead.Programming, false);
            // SetInfoData also overwrites Device, Fw and Rev from the header, replacing the type
            // taken from deviceRead.DeviceType one line above.
            SetInfoData(deviceRead.DetectorInfo);
        }

        //da LAN
        public FrmWlinkSensoreEsterno(byte[] programmingFromLan)
        {
            // Opens the form on programming bytes received over LAN. The channel list is a new
            // empty list, so the channel combo stays empty and disabled.
            InitializeComponent();
            Det = new FendeLia.PrgWlinkSensoreEsterno(null);
            FormLoaded = true;
            LstCanaliCaricati = new List<ClsInfoCanale>();
            //programmazione inserita direttamente
            Det.SetProgramming(programmingFromLan, true);
            FROM_LAN = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The steps run in this order because each one needs the one before: InitFormData
            // creates the combo items that SetDataFromProgramming selects, SetComboExtender reads
            // those selections, and RigeneraSincronizzaNuovo runs last so its enable states and
            // its possibly regenerated id win.
            ClsApplication.usbPod.InitUsbPodLibrary();

            InitFormData();
            SetDataFromProgramming();
            SetForm();
            SetComboExtender();
            RigeneraSincronizzaNuovo();
            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink;

            // usbPod belongs to the whole application, so these handlers are attached only while
            // this window is open and detached in Window_Closing.
            ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Without these removals, a closed window would still react to pod results started by
            // other forms.
            ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }


        /// <summary>
        /// Fills the channel, Wlink-id and extender combos and applies the LAN or local layout. In
        /// LAN mode the channel combo is left untouched.
        /// </summary>
        private void InitFormData()
        {
            //canali area X
            if (FROM_LAN == false)
            {
                ComboCanale.Items.Clear();
                foreach (var item in LstCanaliCaricati)
                {
                    // Items are added in list order, so ComboCanale.SelectedIndex equals the
                    // position in LstCanaliCaricati. BtSincronizza_Click and
                    // SetDataFromProgramming both depend on this.
                    ComboCanale.Items.Add(item.Name);
                }
                if (DeviceRead != null)
                {
                    ComboCanale.SelectedIndex = DeviceRead.Index;
                }
                else
                {
                    ComboCanale.SelectedIndex = 0;
                    //se non si sta modificando una periferica trovo il primo canale libero per aprire
                    //il form già visualizzando un canale libero di partenza
                    int index = LstCanaliCaricati.FindIndex(x => x.DeviceType == (byte)ClsApplication.enumPeriferiche.NON_REGISTRATO && x.Address == 0 && x.Index >= ClsApplication.NumIplus * 10);
                    if (index >= 0 && index <= ComboCanale.Items.Count)
                    {
                        ComboCanale.SelectedIndex = index;
                    }
                }
            }

            //combo wlink ids
            ComboIdWlink.Items.Clear();
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                // Convert.ToString of a ushort gives its decimal digits, so each item reads as a
                // letter prefix followed by the decimal code.
                item.Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]);
                ComboIdWlink.Items.Add(item);
            }

            //wlinkextenders
            ComboRouter1.Items.Clear();
            ComboRouter2.Items.Clear();
            ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear();
            ComboRouter5.Items.Clear();
            ComboRouter6.Items.Clear();

            // Index 0 ("-") means no hop. Item n for n ≥ 1 is extender n at address n + 15, for
            // example index 1 is "Wlink Extender 1 | Ind. 16". SetDataFromProgramming subtracts 15
            // and DatiCorretti adds 15 to match.
            ComboRouter1.Items.Add("-");
            ComboRouter2.Items.Add("-");
            ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-");
            ComboRouter5.Items.Add("-");
            ComboRouter6.Items.Add("-");
            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
            }

            // In LAN mode only the sensor parameters stay editable. Identity, routing, sync and
            // pod settings are locked.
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

            // LAN mode saves back to the caller through BtSalva, while local mode talks to the
            // device through the read, write and disconnect buttons.
            if (FROM_LAN == true)
            {
                BtSalva.Visibility = Visibility.Visible;
                BtLeggi.Visibility = Visibility.Hidden;
                BtScrivi.Visibility = Visibility.Hidden;
                BtDisconnetti.Visibility = Visibility.Hidden;
            }
            else
            {
                BtSalva.Visibility = Visibility.Hidden;
                BtLeggi.Visibility = Visibility.Visible;
                BtScrivi.Visibility = Visibility.Visible;
                BtDisconnetti.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Enables the options the current Device and firmware support. It resets the delay
        /// controls and the single-IR check first, so a later call with a different Device does not
        /// keep earlier enables.
        /// </summary>
        private void SetForm()
        {
            SliderRitardo.IsEnabled = false;
            Lbritardo.IsEnabled = false;
            TxtRitardo.IsEnabled = false;
            ChkAttivazioneSingoloInfrarosso.IsEnabled = true;

            // Sirio and Sentinel get the temperature alarm only when IsFirmwareUpdated accepts
            // Fw/Rev against 2.0. The Guardian types get it without any firmware check.
            if (Device == ClsApplication.enumPeriferiche.SIRIO_WLINK && ClsApplication.IsFirmwareUpdated(Fw,Rev, 2, 0))
            {
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else if (Device == ClsApplication.enumPeriferiche.SENTINEL_WLINK && ClsApplication.IsFirmwareUpdated(Fw,Rev, 2, 0))
            {
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else if (Device == ClsApplication.enumPeriferiche.GUARDIAN_OBS_WLINK_ID
                || Device == ClsApplication.enumPeriferiche.GUARDIAN_WLINK
                || Device == ClsApplication.enumPeriferiche.GUARDIAN_WLINK_WA)
            {
                ChkAllarmeTemperatura.IsEnabled = true;

                SliderRitardo.IsEnabled = true;
                Lbritardo.IsEnabled = true;
                TxtRitardo.IsEnabled = true;
                // On the WA variant the single-infrared activation check is disabled, but its
                // checked state is still saved into flag 0x0400.
                if (Device == ClsApplication.enumPeriferiche.GUARDIAN_WLINK_WA)
                {
                    ChkAttivazioneSingoloInfrarosso.IsEnabled = false;
                }
            }
            else
            {
                ChkAllarmeTemperatura.IsEnabled = false;
            }
        }

        private void SetComboExtender()
        {
            if (FROM_LAN) return;
            // Routing hops must be filled in order: a combo is enabled only while every earlier
            // hop is set. Disabling a combo keeps its selection, but DatiCorretti writes a hop as 0
            // when the hop before it is 0, so a disabled hop is not saved.
            ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;
            ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        }

        /// <summary>
        /// Selects the preset whose code equals Value by linear search. Otherwise it clears the
        /// selection and puts the decimal value into the combo text, which DatiCorretti then parses
        /// and checks against 1000–65535.
        /// </summary>
        private void SetComboWlinkId(ushort Value)
        {
            int Selected = -1;
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                if (WlinkCodes[i] == Value)
                {
                    Selected = i;
                    break;
                }
            }
            if (Selected != -1)
            {
                ComboIdWlink.SelectedIndex = Selected;
            }
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Decodes a device info header. A null buffer returns at once and leaves the previous
        /// status in place. Multi-byte fields are little-endian, and the buffer must reach at least
        /// index 38.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null)
            {
                return;
            }

            Device = (ClsApplication.enumPeriferiche)buf[2];
            // Example: Fw 2 and Rev 5 give the version text "2.05", because PadLeft pads the
            // revision to two digits.
            Fw = buf[3];
            Rev = buf[4];
            string Version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');

            // Slot bits: bit 0 means RF port 1 is present and bit 1 picks band 8 over band 4. Bits
            // 2 and 3 do the same for port 2.
            byte Slot = buf[5];
            // Bytes 8–9 hold millivolts, low byte first. For example, 0x10 at byte 8 and 0x0E at
            // byte 9 give 3600, shown as 3.6 V.
            ushort Voltage = (ushort)((buf[9] << 8) | buf[8]);
            ushort Temp = (ushort)((buf[11] << 8) | buf[10]);
            uint OreLavoro = (uint)((buf[15] << 24) | (buf[14] << 16) | (buf[13] << 8) | buf[12]);
            // Integer division truncates, so 50 working hours show as 2 days.
            uint GiorniLavoro = OreLavoro / 24;

            uint ComunicazioniInviate = (uint)((buf[19] << 24) | (buf[18] << 16) | (buf[17] << 8) | buf[16]);
            uint ComunicazioniNonConfermate = (uint)((buf[23] << 24) | (buf[22] << 16) | (buf[21] << 8) | buf[20]);

            uint AllarmiConfermati = (uint)((buf[27] << 24) | (buf[26] << 16) | (buf[25] << 8) | buf[24]);
            uint AllarmiSoloIr = (uint)((buf[31] << 24) | (buf[30] << 16) | (buf[29] << 8) | buf[28]);

            byte batteryCharge = 0;
            // The battery percentage is read from index 32 + 6 = 38. A value of 0 hides the
            // battery-level line.
            byte i = 32;
            if (i > 0)
            {
                i += 6;
                batteryCharge = buf[i++];
            }


            // Runs the control updates through the UI dispatcher because the usbPod completion
            // handler also calls this method. SetForm runs first so the enables follow the new
            // Device, Fw and Rev.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetForm();
                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + Version);
                ListBoxStato.Items.Add("Batteria: " + ((float)(Voltage / 1000.0)).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + Temp.ToString() + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + OreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + GiorniLavoro.ToString());
                ListBoxStato.Items.Add("Allarmi confermati: " + AllarmiConfermati.ToString());
                ListBoxStato.Items.Add("Allarmi solo IR: " + AllarmiSoloIr.ToString());
                if (batteryCharge > 0)
                {
                    ListBoxStato.Items.Add("Livello batteria: " + batteryCharge.ToString() + " %");
                }

                string Rfport1 = "-";
                string Rfport2 = "-";

                // Example: Slot 0x07 gives port 1 "banda 8" (bits 0 and 1 set) and port 2 "banda
                // 4" (bit 2 set, bit 3 clear).
                if ((Slot & 0x01) != 0)
                {
                    if ((Slot & 0x02) != 0)
                    {
                        Rfport1 = "banda 8";
                    }
                    else
                    {
                        Rfport1 = "banda 4";
                    }
                }
                if ((Slot & 0x04) != 0)
                {
                    if ((Slot & 0x08) != 0)
                    {
                        Rfport2 = "banda 8";
                    }
                    else
                    {
                        Rfport2 = "banda 4";
                    }
                }

                ListBoxStato.Items.Add("RFPort slot 1: " + Rfport1);
                ListBoxStato.Items.Add("RFPort slot 2: " + Rfport2);

                TxtComunicazioniInviate.Text = ComunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = ComunicazioniNonConfermate.ToString();
            });
        }

        /// <summary>
        /// Reverse of DatiCorretti: copies every field of Det into the controls, and the flag bit
        /// masks must match those used there. Any exception, such as a router value outside the
        /// combo range, jumps to the error message and leaves the remaining controls as they were.
        /// </summary>
        private void SetDataFromProgramming()
        {
            try
            {
                SetComboWlinkId(Det.IdSistema);
                TxtIdPeriferica.Text = Det.IdPeriferica.ToString();
                // Selects the channel whose address equals the peripheral id, but only when not
                // editing DeviceRead, whose channel InitFormData has already fixed.
                var Canale = LstCanaliCaricati.Find(x => x.Address == Det.IdPeriferica);
                if (Canale != null && DeviceRead == null)
                {
                    ComboCanale.SelectedIndex = Canale.Index;
                }

                SliderInfrarosso.Value = Det.Sensibilita_ir;
                SliderMicroonda.Value = Det.Sensibilita_mw;
                TxtInfrarosso.Text = SliderInfrarosso.Value.ToString();
                TxtMicroonda.Text = SliderMicroonda.Value.ToString();
                TxtSupervisione.Text = Det.Supervisione.ToString();
                TxtRisparmioBatteria.Text = Det.RisparmioBatteria.ToString();
                TxtContatoreImpulsiAllarme.Text = Det.AlarmPulseCounter.ToString();
                TxtIntegrazioneImpulsiAllarme.Text = Det.AlarmPulseIntegrator.ToString();
                SliderRitardo.Value = Det.Persistenza;
                TxtRitardo.Text = SliderRitardo.Value.ToString();
                TxtGruppi.Text = ClsApplication.GetGruppiString(Det.Gruppi);

                // acc
                ChkAccelerometro.IsChecked = (Det.Mems_Flags & 0x01) != 0;
                ChkAntirimozione.IsChecked = (Det.Mems_Flags & 0x02) != 0;
                ChkAccelerometroSistemaAcceso.IsChecked = (Det.Mems_Flags & 0x04) != 0;
                SliderAccelerometro.Value = Det.Mems_Sensibilita;
                TxtAccelerometro.Text = SliderAccelerometro.Value.ToString();
                TxtImpulsi.Text = Det.Mems_Impulsi.ToString();
                TxtIntegrazione.Text = Det.Mems_Integrazione.ToString();
                TxtRisparmioBatteriaAccelerometro.Text = Det.Mems_RisparmioBatteria.ToString();

                //opzioni
                ChkInibizioneTotale.IsChecked = (Det.Flags & 0x0010) != 0;
                ChkInibizioneMicroonda.IsChecked = (Det.Flags & 0x0020) != 0;
                ChkDoppioImpulso.IsChecked = (Det.Flags & 0x2000) != 0;
                ChkTamperEscluso.IsChecked = (Det.Flags & 0x0008) != 0;
                ChkLedAccesiAllarme.IsChecked = (Det.Flags & 0x0002) != 0;
                ChkLedBatteriaScarica.IsChecked = (Det.Flags & 0x0004) != 0;
                ChkLedTxRx.IsChecked = (Det.Flags & 0x0080) != 0;
                ChkAutoripristino.IsChecked = (Det.Flags & 0x0040) != 0;
                ChkAntimask.IsChecked = (Det.Flags & 0x0100) != 0;
                ChkAntimaskSistemaAcceso.IsChecked = (Det.Flags & 0x0200) != 0;
                ChkAttivazioneSingoloInfrarosso.IsChecked = (Det.Flags & 0x0400) != 0;
                ChkHotClimate.IsChecked = (Det.Flags & 0x0800) != 0;
                ChkAllarmeDiretto.IsChecked = (Det.Flags & 0x1000) != 0;
                ChkSaltaCheckBatteria.IsChecked = (Det.Flags & 0x4000) != 0;
                ChkAllarmeTemperatura.IsChecked = (Det.Flags & 0x8000) != 0;
                ChkSoloMode.IsChecked = (Det.Flags & 0x0001) != 0;

                //extenders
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
                if (FROM_LAN == false)
                {
                    // Byte 46 of the serialized programming selects the protocol text, and the
                    // label is hidden when that byte is 0.
                    LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(Det.GetProgramming(false)[46]);
                    if (Det.GetProgramming(false)[46] != 0)
                    {
                        LbWlinkProtocol.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        LbWlinkProtocol.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception)
            {
                ClsApplication.ShowMessage("Errore parametri sensore", true);
            }
        }

        private void SelezionaComboCanale(ushort idPeriferica)
        {
            var canale = LstCanaliCaricati.Find(x => x.Address == idPeriferica);
            if (canale != null)
            {
                ComboCanale.SelectedItem = canale;
            }
        }

        /// <summary>
        /// Validates the controls in order and writes each value into Det as it passes. At the
        /// first invalid value it shows a message and returns false, so fields already written stay
        /// changed in Det.
        /// </summary>
        public bool DatiCorretti()
        {
            #region id&area

            // With no preset selected, the typed text must be a number in 1000–65535.
            if (ComboIdWlink.SelectedIndex == -1)
            {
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

            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);

            #endregion

            #region parametri

            // The slider values are truncated to byte without a range check, unlike the text
            // fields below.
            Det.Sensibilita_ir = (byte)SliderInfrarosso.Value;
            Det.Sensibilita_mw = (byte)SliderMicroonda.Value;
            Det.Persistenza = (byte)SliderRitardo.Value;

            if (!ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            Det.Supervisione = Convert.ToByte(TxtSupervisione.Text);

            if (!ClsApplication.CheckValueLimits(TxtRisparmioBatteria.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria non valido [0 - 255]", true);
                return false;
            }
            Det.RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteria.Text);

            // The alarm pulse counter is limited to 0–10 and its integration time to 0–30 minutes.
            // The other byte fields accept 0–255.
            if (!ClsApplication.CheckValueLimits(TxtContatoreImpulsiAllarme.Text, 0, 10))
            {
                ClsApplication.ShowMessage("Contatore impulsi di allarme non valido [0 - 10]", true);
                return false;
            }
            Det.AlarmPulseCounter = Convert.ToByte(TxtContatoreImpulsiAllarme.Text);

            if (!ClsApplication.CheckValueLimits(TxtIntegrazioneImpulsiAllarme.Text, 0, 30))
            {
                ClsApplication.ShowMessage("Tempo di integrazione del contatore impulsi di allarme non valido [0 - 30 min]", true);
                return false;
            }
            Det.AlarmPulseIntegrator = Convert.ToByte(TxtIntegrazioneImpulsiAllarme.Text);

            Det.Mems_Sensibilita = (byte)SliderAccelerometro.Value;
            if (!ClsApplication.CheckValueLimits(TxtImpulsi.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore impulsi non valido [0 - 255]", true);
                return false;
            }
            Det.Mems_Impulsi = Convert.ToByte(TxtImpulsi.Text);

            if (!ClsApplication.CheckValueLimits(TxtIntegrazione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore integrazione non valido [0 - 255]", true);
                return false;
            }
            Det.Mems_Integrazione = Convert.ToByte(TxtIntegrazione.Text);

            if (!ClsApplication.CheckValueLimits(TxtRisparmioBatteriaAccelerometro.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria accelerometro non valido [0 - 255]", true);
                return false;
            }
            Det.Mems_RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteriaAccelerometro.Text);

            // Both flag words start from zero, so every unchecked option clears its bit. A null
            // IsChecked counts as unchecked because the tests compare with true.
            ushort flags = 0;
            byte MemsFlags = 0;
            if (ChkInibizioneTotale.IsChecked == true)
            {
                flags |= 0x0010;
            }
            if (ChkInibizioneMicroonda.IsChecked == true)
            {
                flags |= 0x0020;
            }
            if (ChkDoppioImpulso.IsChecked == true)
            {
                flags |= 0x2000;
            }
            if (ChkTamperEscluso.IsChecked == true)
            {
                flags |= 0x0008;
            }
            if (ChkLedAccesiAllarme.IsChecked == true)
            {
                flags |= 0x0002;
            }
            if (ChkLedBatteriaScarica.IsChecked == true)
            {
                flags |= 0x0004;
            }
            if (ChkLedTxRx.IsChecked == true)
            {
                flags |= 0x0080;
            }
            if (ChkAutoripristino.IsChecked == true)
            {
                flags |= 0x0040;
            }
            if (ChkAntimask.IsChecked == true)
            {
                flags |= 0x0100;
            }
            if (ChkAntimaskSistemaAcceso.IsChecked == true)
            {
                flags |= 0x0200;
            }
            if (ChkAttivazioneSingoloInfrarosso.IsChecked == true)
            {
                flags |= 0x0400;
            }
            if (ChkHotClimate.IsChecked == true)
            {
                flags |= 0x0800;
            }
            if (ChkAllarmeDiretto.IsChecked == true)
            {
                flags |= 0x1000;
            }
            if (ChkSaltaCheckBatteria.IsChecked == true)
            {
                flags |= 0x4000;
            }
            if (ChkAllarmeTemperatura.IsChecked == true)
            {
                flags |= 0x8000;
            }
            if (ChkSoloMode.IsChecked == true)
            {
                flags |= 0x0001;
            }

            if (ChkAccelerometro.IsChecked == true)
            {
                MemsFlags |= 0x01;
            }
            if (ChkAntirimozione.IsChecked == true)
            {
                MemsFlags |= 0x02;
            }
            if (ChkAccelerometroSistemaAcceso.IsChecked == true)
            {
                MemsFlags |= 0x04;
            }

            Det.Flags = flags;
            Det.Mems_Flags = MemsFlags;

            //extenders
            if (ComboRouter1.SelectedIndex == 0)
            {
                Det.Routers[0] = 0;
            }
            else
            {
                Det.Routers[0] = (byte)(ComboRouter1.SelectedIndex + 15);
            }
            if (ComboRouter2.SelectedIndex == 0 || Det.Routers[0] == 0)
            {
                Det.Routers[1] = 0;
            }
            else
            {
                Det.Routers[1] = (byte)(ComboRouter2.SelectedIndex + 15);
            }
            if (ComboRouter3.SelectedIndex == 0 || Det.Routers[1] == 0)
            {
                Det.Routers[2] = 0;
            }
            else
            {
                Det.Routers[2] = (byte)(ComboRouter3.SelectedIndex + 15);
            }
            if (ComboRouter4.SelectedIndex == 0 || Det.Routers[2] == 0)
            {
                Det.Routers[3] = 0;
            }
            else
            {
                Det.Routers[3] = (byte)(ComboRouter4.SelectedIndex + 15);
            }
            if (ComboRouter5.SelectedIndex == 0 || Det.Routers[3] == 0)
            {
                Det.Routers[4] = 0;
            }
            else
            {
                Det.Routers[4] = (byte)(ComboRouter5.SelectedIndex + 15);
            }
            if (ComboRouter6.SelectedIndex == 0 || Det.Routers[4] == 0)
            {
                Det.Routers[5] = 0;
            }
            else
            {
                Det.Routers[5] = (byte)(ComboRouter6.SelectedIndex + 15);
            }

            #endregion

            return true;
        }

        /// <summary>
        /// Enables or disables the action buttons through the UI dispatcher, because the pod
        /// completion handler calls it as well. With DeviceRead set, only Write is changed, since
        /// Read and Disconnect stay hidden in that mode.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(() =>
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
        /// With DeviceRead set, only Write is shown and the identity controls are locked. Otherwise
        /// their enables follow the LAN mode.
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

                // A new detector gets a random peripheral id and is synchronized at once.
                // Regenerating first means the sync validates and stores the new id, and because
                // Window_Loaded calls this after SetDataFromProgramming, the loaded id is
                // replaced.
                if (DeviceRead.IsNewDetector == true)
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
        /// Changes Visibility, not IsEnabled, through the UI dispatcher, so it works alongside
        /// EnableButtons, which only greys buttons out.
        /// </summary>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (leggi)
                {
                    BtLeggi.Visibility = Visibility.Visible;
                }
                else
                {
                    BtLeggi.Visibility = Visibility.Hidden;
                }
                if (scrivi)
                {
                    BtScrivi.Visibility = Visibility.Visible;
                }
                else
                {
                    BtScrivi.Visibility = Visibility.Hidden;
                }
                if (disconnetti)
                {
                    BtDisconnetti.Visibility = Visibility.Visible;
                }
                else
                {
                    BtDisconnetti.Visibility = Visibility.Hidden;
                }
            });
        }

        #region eventi

        /// <summary>
        /// Valid only in LAN mode. It only raises NEW_PROGRAMMING_FROM_PC, and Det already holds
        /// the validated values.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (FROM_LAN == false)
            {
                return;
            }

            if (DatiCorretti() == true)
            {
                NEW_PROGRAMMING_FROM_PC = true;
            }
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Buttons stay disabled until UsbPod_UsbPodCompletedDevice re-enables them. Its 0xA1
            // branch is the one that loads returned programming into Det.
            EnableButtons(false);

            ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
        }
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs first so that GetProgramming serializes the current control values,
            // and nothing is sent when a value is invalid.
            if (!DatiCorretti())
            {
                return;
            }

            EnableButtons(false);

            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming(false));
        }

        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);

            // A 0xA6 result from this request resets IdInUse to the configured system id.
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            // The pod id label is refreshed only when the settings dialog closes with OK.
            FrmImpostazioniUSBPod frmImpostazioniUSBPod = new FrmImpostazioniUSBPod();
            frmImpostazioniUSBPod.ShowDialog();
            if (frmImpostazioniUSBPod.DialogResult == true)
            {
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink;
            }
        }

        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            // Random.Next excludes its upper bound, so the id is 512–65534, inside the range
            // accepted by DatiCorretti.
            TxtIdPeriferica.Text = Convert.ToString(new Random().Next(512, 65535));
        }

        /// <summary>
        /// Binds the peripheral id to the selected channel in the shared list, then raises
        /// SincronizzaDispositivo. The site code is put into the Wlink-id combo so a later write
        /// sends it as the system id.
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null)
            {
                return;
            }

            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }

            ushort Pid = Convert.ToUInt16(TxtIdPeriferica.Text);
            ushort Gid = ClsApplication.PrgWlinkSiteCode;

            // Each IPlus holds 2 × 5 = 10 channels, the same limit InitFormData uses. With
            // NumIplus 2, indices 0–19 are rejected, and so is −1 when no channel is selected.
            int RowButtons = ClsApplication.NumIplus * 2 * 5;
            int Colonna = ComboCanale.SelectedIndex;
            if (Colonna < RowButtons)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // A free channel is taken directly. An occupied one is replaced only after the user
            // confirms with OK, and both paths write the same three fields.
            if (LstCanaliCaricati[Colonna].DeviceType == (byte)ClsApplication.enumPeriferiche.NON_REGISTRATO && LstCanaliCaricati[Colonna].Address == 0)
            {
                SetComboWlinkId(Gid);
                LstCanaliCaricati[Colonna].DeviceType = (byte)Device;
                LstCanaliCaricati[Colonna].Address = Pid;
                LstCanaliCaricati[Colonna].Index = Colonna;
                SincronizzaDispositivo(LstCanaliCaricati[Colonna], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    SetComboWlinkId(Gid);
                    LstCanaliCaricati[Colonna].DeviceType = (byte)Device;
                    LstCanaliCaricati[Colonna].Address = Pid;
                    LstCanaliCaricati[Colonna].Index = Colonna;
                    SincronizzaDispositivo(LstCanaliCaricati[Colonna], EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Accepts only the five Wlink detector types that SetForm handles. Any other type makes
        /// the completion handler lock the write and identity buttons.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == (byte)ClsApplication.enumPeriferiche.SENTINEL_WLINK)
            {
                return true;
            }
            else if (device == (byte)ClsApplication.enumPeriferiche.SIRIO_WLINK)
            {
                return true;
            }
            else if (device == (byte)ClsApplication.enumPeriferiche.GUARDIAN_OBS_WLINK_ID)
            {
                return true;
            }
            else if (device == (byte)ClsApplication.enumPeriferiche.GUARDIAN_WLINK)
            {
                return true;
            }
            else if (device == (byte)ClsApplication.enumPeriferiche.GUARDIAN_WLINK_WA)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles every pod result, with the command data as sender. The order of the checks
        /// matters: errors first, then the disconnect (0xA6) and counter-reset (0xA7) results
        /// whatever the device type, then the device-type check, and only then the 0xA1 and 0xA2
        /// results.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();

            EnableButtons(true);

            var DeviceCmd = (UsbPodCmdData)sender;

            if (DeviceCmd.Error != 0)
            {
                // The error is shown to the user by its numeric code, and the status list is
                // cleared.
                string Error = ((EnumUsbPodError)DeviceCmd.Error).ToString().Replace("_", " ");
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + DeviceCmd.Error.ToString() + ")", true);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ListBoxStato.Items.Clear();
                });
            }
            else if (DeviceCmd.LastCommand == 0xA6)
            {
                IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                ClsApplication.ShowMessage("Disconnessione inviata", false);
            }
            else if (DeviceCmd.LastCommand == 0xA7)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    ClsApplication.ShowMessage("Reset contatori eseguito", false);
                });
            }
            else if (PerifericaCorretta(DeviceCmd.TipoPeriferica) == false)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    BtScrivi.IsEnabled = false;
                    BtDisconnetti.IsEnabled = false;
                    BtRigenera.IsEnabled = false;
                    BtSincronizza.IsEnabled = false;
                });
            }
            else if (DeviceCmd.LastCommand == 0xA1)
            {
                // A missing buffer returns with only a message; EnableButtons(true) above has
                // already restored the buttons.
                if (DeviceCmd.BufferReceived == null)
                {
                    ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }

                // Decoding the header first updates Device, Fw and Rev before the form reloads.
                // IdInUse is then taken from the response so later writes and disconnects address
                // the same id.
                if (DeviceCmd.CommunicationHeader != null)
                {
                    SetInfoData(DeviceCmd.CommunicationHeader);
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    BtScrivi.IsEnabled = true;
                    BtDisconnetti.IsEnabled = true;
                    BtRigenera.IsEnabled = true;
                    BtSincronizza.IsEnabled = true;
                });
                SetButtons(false, true, true);
                IdInUse = DeviceCmd.IdInUse;
                Det.SetProgramming(DeviceCmd.BufferReceived, false);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SetDataFromProgramming();
                });
            }

            else if (DeviceCmd.LastCommand == 0xA2)
            {
                SetButtons(true, false, true);
            }
        }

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

        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false)
            {
                return;
            }
            // The cast truncates the slider's double value, the same way DatiCorretti truncates it
            // to byte.
            TxtInfrarosso.Text = ((int)e.NewValue).ToString();
        }

        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false)
            {
                return;
            }
            TxtMicroonda.Text = ((int)e.NewValue).ToString();
        }

        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false)
            {
                return;
            }

            TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Opens the group selector on the current Det.Gruppi. Det and the text change only when
        /// the dialog returns OK.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Det == null)
            {
                return;
            }
            //apre il form in modalità solo immissione e passa la variabile modificata solo in caso OK
            FrmSelezioneGruppi frm = new FrmSelezioneGruppi(Det.Gruppi);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                Det.Gruppi = frm.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi);
            }
        }

        /// <summary>
        /// Each routing combo change re-evaluates which later hops may be edited.
        /// </summary>
        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetComboExtender();
        }

        private void SliderRitardo_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false)
            {
                return;
            }

            TxtRitardo.Text = ((int)e.NewValue).ToString();
        }

        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Read, Write and Disconnect, this leaves the buttons enabled. A 0xA7 result
            // zeroes the two counter boxes.
            ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
    }
}
