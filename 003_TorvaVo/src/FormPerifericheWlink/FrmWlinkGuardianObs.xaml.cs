/*
 * A WPF window that edits the programming of a Wlink detector and exchanges it with the device
 * through the shared Cls.ClsApplication.usbPod object. The programming lives in Det. Controls are
 * filled from Det by SetDataFromProgramming, and DatiCorretti validates them and writes them back.
 * The constructor picks the source: a bare channel list, a channel list plus a stored device
 * record, or a raw buffer received over LAN. The LAN source sets FROM_LAN and leaves only a save
 * button active. Read, write and disconnect requests go to usbPod, whose completion event returns
 * here and drives UI updates through the dispatcher. Window_Closing removes the event
 * subscriptions that Window_Loaded adds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkGuardianObs.xaml
    /// </summary>
    public partial class FrmWlinkGuardianObs : Window
    {
        /// <summary>
        /// Raised by BtSincronizza_Click with the updated ClsInfoCanale as the sender argument, not
        /// this window. It is invoked directly, so a subscriber must be attached before the sync
        /// button can run.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;

        /// <summary>
        /// The constructors that receive a list store the caller's list here. Channel records
        /// edited by BtSincronizza_Click are therefore the caller's own objects. List position is
        /// used as the ComboCanale item index, so both must stay in the same order.
        /// </summary>
        public List<Cls.ClsInfoCanale> LstCanaliCaricati = new List<Cls.ClsInfoCanale>();
        /// <summary>
        /// Set only by the second constructor. When present, identity controls are locked, and
        /// EnableButtons leaves the read and disconnect buttons alone.
        /// </summary>
        public Cls.ClsInfoCanale DeviceRead;

        /// <summary>
        /// Overwritten from DeviceRead.DeviceType and from byte 2 of the info header. SetForm
        /// compares it with GUARDIAN_OBS_WLINK_ID, and BtSincronizza_Click stores it as the
        /// channel's device type.
        /// </summary>
        public Cls.ClsApplication.enumPeriferiche Device = Cls.ClsApplication.enumPeriferiche.GUARDIAN_OBS_WLINK_ID;

        /// <summary>
        /// Created with a null argument in every constructor, then loaded with SetProgramming when
        /// a buffer is available. It is both the source and the target of every control value.
        /// </summary>
        public FendeLia.PrgWlinkGuardianObs Det;
        /// <summary>
        /// Taken from bytes 3 and 4 of the info header. For example, Fw 5 and Rev 3 give the
        /// version text "5.03", because Rev is left-padded to two digits.
        /// </summary>
        private int Fw = 5, Rev = 0;

        /// <summary>
        /// Parallel to WlinkCodes. InitFormData reads both arrays with the same index, so the two
        /// must keep the same length and order.
        /// </summary>
        private string[] WlinkLetter = {
            "A - ","B - ","C - ","D - ","E - ",
            "F - ","G - ","H - ","I - ","J - ",
            "K - ","L - ","M - ","N - ","O - ",
            "P - ","Q - ","R - ","S - ","T - ",
            "U - ","V - ","W - ","X - ","Y - ",
            "Z - "
        };

        /// <summary>
        /// Preset system IDs. ComboIdWlink item i stands for WlinkCodes[i]: SetComboWlinkId maps a
        /// value to its index, and DatiCorretti maps the selected index back to a value.
        /// </summary>
        private ushort[] WlinkCodes = {
            6795,23706,11342,56089,27879,
            10174,31901,25644,19427,23969,
            27469,40097,32207,28332,37582,
            46056,51690,11706,52827,34287,
            28138,43190,45763,50391,55473,
            23976
        };

        /// <summary>
        /// ID passed to every usbPod request. It starts from the global IdSistemaWlink. It is
        /// replaced by DeviceRead.RadioIdInUse, then by the ID reported after a read, and it is
        /// reset to the global value after a disconnect.
        /// </summary>
        private ushort IdInUse = Cls.ClsApplication.TipoConnessione.IdSistemaWlink;

        /// <summary>
        /// True only when the LAN constructor was used. It disables editing and swaps the USB
        /// buttons for the save button.
        /// </summary>
        private bool FROM_LAN;
        /// <summary>
        /// Public so the code holding the window can check it. Only BtSalva_Click sets it, after
        /// DatiCorretti succeeds, and nothing here clears it.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC = false;

        /// <summary>
        /// Guards the slider handlers. Value changes raised while InitializeComponent builds the
        /// XAML are ignored, because the text boxes they write may not exist yet.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// Used for a new channel with no prior read. Det keeps the default programming created
        /// with a null argument.
        /// </summary>
        public FrmWlinkGuardianObs(ref List<Cls.ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            this.Det = new FendeLia.PrgWlinkGuardianObs(null);
            this.FormLoaded = true;
            this.LstCanaliCaricati = lstCanali;
        }
        /// <summary>
        /// Opens a stored device record. IdInUse is taken from the record before any USB request.
        /// The stored programming is loaded into Det, and the status list is built from
        /// DetectorInfo, which SetInfoData skips when it is null.
        /// </summary>
        public FrmWlinkGuardianObs(ref List<Cls.ClsInfoCanale> lstCanali, Cls.ClsInfoCanale deviceRead)
        {
            InitializeComponent();
            this.Det = new FendeLia.PrgWlinkGuardianObs(null);
            this.FormLoaded = true;
            //apro la picca quando carico il form della periferica
            Cls.ClsApplication.usbPod.InitUsbPodLibrary();
            this.LstCanaliCaricati = lstCanali;
            this.DeviceRead = deviceRead;
            this.IdInUse = this.DeviceRead.RadioIdInUse;
            this.Device = (Cls.ClsApplication.enumPeriferiche)deviceRead.DeviceType;
            this.Det.SetProgramming(deviceRead.Programming, false);
            this.SetInfoData(deviceRead.DetectorInfo);
        }

        /// <summary>
        /// Costruttore per le letture da LAN
        /// </summary>
        public FrmWlinkGuardianObs(byte[] programmingFromLan)
        {
            // Builds the window around a programming buffer received over LAN. The true flag
            // passed to SetProgramming marks that source.
            InitializeComponent();
            this.Det = new FendeLia.PrgWlinkGuardianObs(null);
            this.FormLoaded = true;
            // An empty list leaves ComboCanale unfilled, and the channel lookup in
            // SetDataFromProgramming finds nothing.
            this.LstCanaliCaricati = new List<Cls.ClsInfoCanale>();
            this.Det.SetProgramming(programmingFromLan, true);
            this.FROM_LAN = true;
        }

        /// <summary>
        /// Order matters here. InitFormData fills the combos that SetDataFromProgramming then
        /// selects from. SetComboExtender needs the router selections already made.
        /// RigeneraSincronizzaNuovo runs last because it can override enabled states, and for a new
        /// detector it regenerates the ID and synchronizes at once.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Cls.ClsApplication.usbPod.InitUsbPodLibrary();
            this.InitFormData();

            this.SetDataFromProgramming();
            this.SetForm();
            this.SetComboExtender();
            this.RigeneraSincronizzaNuovo();

            // Shows the global USB pod ID, not IdInUse.
            this.LbPodId.Content = "ID: " + Cls.ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            // usbPod is shared by the whole application. These handlers stay attached until
            // Window_Closing removes them, so a closed window stops reacting to pod events only
            // after that point.
            Cls.ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            Cls.ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            Cls.ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            Cls.ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Cls.ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            Cls.ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            Cls.ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            Cls.ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// Riempimento del form con le informazioni ricevute
        /// </summary>
        private void InitFormData()
        {
            if (!this.FROM_LAN)
            {
                // Channel names are added in list order, so the combo index equals the list
                // position.
                this.ComboCanale.Items.Clear();
                foreach (Cls.ClsInfoCanale devInfo in this.LstCanaliCaricati)
                {
                    this.ComboCanale.Items.Add(devInfo.Name);
                }
                if (this.DeviceRead != null)
                {
                    // Selects by the record's Index field, which is assumed to match its list
                    // position.
                    this.ComboCanale.SelectedIndex = this.DeviceRead.Index;
                }
                else
                {
                    this.ComboCanale.SelectedIndex = 0;
                    // With no record, the first free channel is preselected: unregistered, address
                    // 0, and at or past the IPlus area. For example, NumIplus 2 skips channels
                    // 0–19. If none is found, pos is -1 and the selection stays at 0.
                    int pos = this.LstCanaliCaricati.FindIndex(x => x.DeviceType == (byte)Cls.ClsApplication.enumPeriferiche.NON_REGISTRATO && x.Address == 0 && x.Index >= Cls.ClsApplication.NumIplus * 10);
                    if (pos >= 0 && pos <= this.ComboCanale.Items.Count)
                    {
                        this.ComboCanale.SelectedIndex = pos;
                    }
                }
            }
            this.ComboIdWlink.Items.Clear();
            for (int i = 0; i < this.WlinkCodes.Length; i++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                // Each label joins a letter with its code, for example "A - " plus the first code
                // in WlinkCodes.
                cbi.Content = new Label() { Content = this.WlinkLetter[i] + Convert.ToString(this.WlinkCodes[i]) };
                this.ComboIdWlink.Items.Add(cbi);
            }


            this.ComboRouter1.Items.Clear();
            this.ComboRouter2.Items.Clear();
            this.ComboRouter3.Items.Clear();
            this.ComboRouter4.Items.Clear();
            this.ComboRouter5.Items.Clear();
            this.ComboRouter6.Items.Clear();


            // Item 0, "-", means no extender. Item i stands for extender i at address i + 15, so
            // item 1 reads "Wlink Extender 1 | Ind. 16". SetDataFromProgramming subtracts 15 and
            // DatiCorretti adds 15 to move between the two.
            this.ComboRouter1.Items.Add("-");
            this.ComboRouter2.Items.Add("-");
            this.ComboRouter3.Items.Add("-");
            this.ComboRouter4.Items.Add("-");
            this.ComboRouter5.Items.Add("-");
            this.ComboRouter6.Items.Add("-");

            for (int i = 0; i < Cls.ClsApplication.MaxExtenderWlink; i++)
            {
                this.ComboRouter1.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                this.ComboRouter2.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                this.ComboRouter3.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                this.ComboRouter4.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                this.ComboRouter5.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                this.ComboRouter6.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
            }

            // In LAN mode every identity, routing and USB control is disabled, so only detection
            // settings can be edited before saving.
            this.ComboIdWlink.IsEnabled = !this.FROM_LAN;
            this.ComboCanale.IsEnabled = !this.FROM_LAN;
            this.BtSincronizza.IsEnabled = !this.FROM_LAN;
            this.ComboRouter1.IsEnabled = !this.FROM_LAN;
            this.ComboRouter2.IsEnabled = !this.FROM_LAN;
            this.ComboRouter3.IsEnabled = !this.FROM_LAN;
            this.ComboRouter4.IsEnabled = !this.FROM_LAN;
            this.ComboRouter5.IsEnabled = !this.FROM_LAN;
            this.ComboRouter6.IsEnabled = !this.FROM_LAN;
            this.TxtIdPeriferica.IsEnabled = !this.FROM_LAN;
            this.BtRigenera.IsEnabled = !this.FROM_LAN;
            this.BtUsbPodData.IsEnabled = !this.FROM_LAN;

            // The LAN source offers only the save button. The USB source offers read, write and
            // disconnect.
            if (this.FROM_LAN)
            {
                this.BtSalva.Visibility = Visibility.Visible;
                this.BtLeggi.Visibility = Visibility.Collapsed;
                this.BtScrivi.Visibility = Visibility.Collapsed;
                this.BtDisconnetti.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.BtSalva.Visibility = Visibility.Collapsed;
                this.BtLeggi.Visibility = Visibility.Visible;
                this.BtScrivi.Visibility = Visibility.Visible;
                this.BtDisconnetti.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Enables the accelerometer grid and the antimask options only for GUARDIAN_OBS_WLINK_ID.
        /// SetInfoData calls it again after the header has changed Device.
        /// </summary>
        private void SetForm()
        {
            if (this.Device == Cls.ClsApplication.enumPeriferiche.GUARDIAN_OBS_WLINK_ID)
            {
                this.GridAccelerometro.IsEnabled = true;
                this.ChkAntimask.IsEnabled = true;
                this.ChkAntimaskSistemaAcceso.IsEnabled = true;
            }
            else
            {
                this.GridAccelerometro.IsEnabled = false;
                this.ChkAntimask.IsEnabled = false;
                this.ChkAntimaskSistemaAcceso.IsEnabled = false;
            }
        }

        /// <summary>
        /// Extenders form a chain: a router combo is enabled only if every combo before it holds an
        /// extender. For example, setting Router1 to "-" disables Router2 to Router6 even if they
        /// keep a selection. DatiCorretti zeroes those entries as well.
        /// </summary>
        private void SetComboExtender()
        {
            if (this.FROM_LAN) return;
            this.ComboRouter2.IsEnabled = this.ComboRouter1.SelectedIndex > 0;
            this.ComboRouter3.IsEnabled = this.ComboRouter2.SelectedIndex > 0 && this.ComboRouter1.SelectedIndex > 0;
            this.ComboRouter4.IsEnabled = this.ComboRouter3.SelectedIndex > 0 && this.ComboRouter2.SelectedIndex > 0 && this.ComboRouter1.SelectedIndex > 0;
            this.ComboRouter5.IsEnabled = this.ComboRouter4.SelectedIndex > 0 && this.ComboRouter3.SelectedIndex > 0 && this.ComboRouter2.SelectedIndex > 0 && this.ComboRouter1.SelectedIndex > 0;
            this.ComboRouter6.IsEnabled = this.ComboRouter5.SelectedIndex > 0 && this.ComboRouter4.SelectedIndex > 0 && this.ComboRouter3.SelectedIndex > 0 && this.ComboRouter2.SelectedIndex > 0 && this.ComboRouter1.SelectedIndex > 0;
        }

        /// <summary>
        /// Linear search over the presets. A value that is not a preset clears the selection and is
        /// written as the combo's text, which DatiCorretti parses when SelectedIndex is -1.
        /// </summary>
        private void SetComboWlinkId(ushort Value)
        {
            int index = -1;
            for (int i = 0; i < this.WlinkCodes.Length; i++)
            {
                if (this.WlinkCodes[i] == Value)
                {
                    index = i;
                    break;
                }
            }
            if (index != -1)
            {
                this.ComboIdWlink.SelectedIndex = index;
            }
            else
            {
                this.ComboIdWlink.SelectedIndex = -1;
                this.ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Decodes the info header, whose multi-byte fields are little-endian. The buffer must
        /// reach index 39. Example: buf[8] = 0x34 and buf[9] = 0x12 give 0x1234 = 4660, shown as
        /// 4.66 V.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null) { return; }
            this.Device = (Cls.ClsApplication.enumPeriferiche)buf[2];
            this.Fw = buf[3];
            this.Rev = buf[4];
            string version = this.Fw.ToString() + "." + this.Rev.ToString().PadLeft(2, '0');
            byte slot = buf[5];
            ushort voltage = (ushort)(((uint)buf[9] << 8) | (uint)buf[8]);
            ushort temp = (ushort)(((uint)buf[11] << 8) | (uint)buf[10]);
            // Bytes 12–15 hold the working hours, least significant byte first.
            uint oreLavoro = ((uint)buf[15] << 24) | ((uint)buf[14] << 16) | ((uint)buf[13] << 8) | (uint)buf[12];
            // Integer division, so 50 hours become 2 days.
            uint giorniLavoro = oreLavoro / 24;
            uint comunicazioniInviate = ((uint)buf[19] << 24) | ((uint)buf[18] << 16) | ((uint)buf[17] << 8) | (uint)buf[16];
            uint comunicazioniNonConfermate = ((uint)buf[23] << 24) | ((uint)buf[22] << 16) | ((uint)buf[21] << 8) | (uint)buf[20];

            uint contatoreAllarmi = ((uint)buf[27] << 24) | ((uint)buf[26] << 16) | ((uint)buf[25] << 8) | (uint)buf[24];
            uint contatoreAllarmiIR = ((uint)buf[31] << 24) | ((uint)buf[30] << 16) | ((uint)buf[29] << 8) | (uint)buf[28];
            byte batteryCharge = 0;
            // pos steps over bytes 32–38, leaving byte 39 as the battery charge percentage.
            byte pos = 32;
            if (pos > 0)
            {
                byte bdp1 = buf[pos++];
                byte bdp2 = buf[pos++];
                byte bdp3 = buf[pos++];
                byte bdp4 = buf[pos++];
                byte bdp5 = buf[pos++];
                byte bdp6 = buf[pos++];
                byte bdp7 = buf[pos++];
                batteryCharge = buf[pos++];
            }

            // Marshalled through the dispatcher because the USB completion handler also calls this
            // method.
            Application.Current.Dispatcher.Invoke(delegate {
                this.SetForm();
                // Clearing the list drops earlier status lines, including the protocol line added
                // by SetDataFromProgramming.
                this.ListBoxStato.Items.Clear();
                this.ListBoxStato.Items.Add(this.Device.ToString().Replace("_", " "));
                this.ListBoxStato.Items.Add("Versione: " + version);
                this.ListBoxStato.Items.Add("Batteria: " + ((float)(((float)voltage) / 1000d)).ToString() + " V");
                this.ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
                this.ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro.ToString());
                this.ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro.ToString());
                this.ListBoxStato.Items.Add("Contatore allarmi: " + contatoreAllarmi.ToString());
                this.ListBoxStato.Items.Add("Allarmi solo Infrarosso: " + contatoreAllarmiIR.ToString());
                // A charge of 0 is not shown, so a device that reports none adds no line.
                if (batteryCharge > 0)
                {
                    this.ListBoxStato.Items.Add("Livello batteria: " + batteryCharge.ToString() + " %");
                }
                string band1 = "-";
                string band2 = "-";
                // Bit 0 marks slot 1 as fitted and bit 1 picks band 8 over band 4; bits 2 and 3 do
                // the same for slot 2. Example: slot 0x07 gives slot 1 band 8 and slot 2 band 4.
                if ((slot & 0x01) != 0)
                {
                    if ((slot & 0x02) != 0)
                    {
                        band1 = "banda 8";
                    }
                    else
                    {
                        band1 = "banda 4";
                    }
                }
                if ((slot & 0x04) != 0)
                {
                    if ((slot & 0x08) != 0)
                    {
                        band2 = "banda 8";
                    }
                    else
                    {
                        band2 = "banda 4";
                    }
                }

                this.ListBoxStato.Items.Add("RFPort slot 1: " + band1);
                this.ListBoxStato.Items.Add("RFPort slot 2: " + band2);

                this.TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
                this.TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();
            });
        }

        /// <summary>
        /// Copies Det into the controls. It runs on load and, on the dispatcher, after each
        /// successful read. It appends to ListBoxStato without clearing it.
        /// </summary>
        private void SetDataFromProgramming()
        {
            this.SetComboWlinkId(this.Det.IdSistema);
            this.TxtIdPeriferica.Text = this.Det.IdPeriferica.ToString();
            if(this.Det.Protocol != 0)
            {
                this.ListBoxStato.Items.Add("Protocollo: " + this.Det.Protocol.ToString());
            }

            // When no stored record was given, the channel whose address equals the detector ID is
            // selected, using that record's Index as the combo index.
            Cls.ClsInfoCanale item = this.LstCanaliCaricati.Find(x => x.Address == this.Det.IdPeriferica);
            if (item != null && this.DeviceRead == null)
            {
                this.ComboCanale.SelectedIndex = item.Index;
            }

            this.SliderInfrarosso.Value = this.Det.Sensibilita;
            this.SliderMicroonda.Value = this.Det.Sensibilita_mw;
            this.SliderPersistenza.Value = this.Det.Persistenza;
            // TxtPersistenza is not set here; it follows SliderPersistenza only through
            // SliderPersistenza_ValueChanged.
            this.TxtInfrarosso.Text = this.SliderInfrarosso.Value.ToString();
            this.TxtMicroonda.Text = this.SliderMicroonda.Value.ToString();
            this.TxtSupervisione.Text = this.Det.Supervisione.ToString();
            this.TxtRisparmioBatteria.Text = this.Det.RisparmioBatteria.ToString();
            this.TxtGruppi.Text = Cls.ClsApplication.GetGruppiString(this.Det.Gruppi);

            // Shift binds tighter than &, so each test masks one bit. Bit 0 enables the
            // accelerometer and bit 1 is the system-on option, the same mapping DatiCorretti
            // writes back.
            this.ChkAccelerometro.IsChecked = (this.Det.Mems_Flags & 1 << 0) != 0;
            this.ChkAccelerometroSistemaAcceso.IsChecked = (this.Det.Mems_Flags & 1 << 1) != 0;
            this.SliderAccelerometro.Value = this.Det.Mems_Sensibilita;
            this.TxtAccelerometro.Text = this.SliderAccelerometro.Value.ToString();
            this.TxtImpulsi.Text = this.Det.Mems_Impulsi.ToString();
            this.TxtIntegrazione.Text = this.Det.Mems_Integrazione.ToString();
            this.TxtRisparmioBatteriaAccelerometro.Text = this.Det.Mems_RisparmioBatteria.ToString();

            // The bit numbers here must match those rebuilt in DatiCorretti. Together they cover
            // bits 0–12 of Flags.
            this.ChkInibizioneTotale.IsChecked = (this.Det.Flags & 1 << 4) != 0;
            this.ChkInibizioneMicroonda.IsChecked = (this.Det.Flags & 1 << 5) != 0;
            this.ChkSinglePir.IsChecked = (this.Det.Flags & 1 << 6) != 0;
            this.ChkTamperEscluso.IsChecked = (this.Det.Flags & 1 << 3) != 0;
            this.ChkLedAccesiAllarme.IsChecked = (this.Det.Flags & 1 << 1) != 0;
            this.ChkLedBatteriaScarica.IsChecked = (this.Det.Flags & 1 << 2) != 0;
            this.ChkLedTxRx.IsChecked = (this.Det.Flags & 1 << 8) != 0;
            this.ChkAutoripristino.IsChecked = (this.Det.Flags & 1 << 7) != 0;
            this.ChkAntimask.IsChecked = (this.Det.Flags & 1 << 9) != 0;
            this.ChkAntimaskSistemaAcceso.IsChecked = (this.Det.Flags & 1 << 10) != 0;
            this.ChkEsclusioneIR.IsChecked = (this.Det.Flags & 1 << 11) != 0;
            this.ChkSoloMode.IsChecked = (this.Det.Flags & 1 << 0) != 0;
            this.ChkNoBatcheckLowTemp.IsChecked = (this.Det.Flags & 1 << 12) != 0;

            // Stored values are used directly as combo indices, so the XAML item order must follow
            // the value order.
            this.ComboSnapshot.SelectedIndex = (int)this.Det.Snapshot;
            this.TxtSnapDelay.Text = this.Det.SnapDelay.ToString();
            this.TxtShutterTime.Text = this.Det.SnapShutterTime.ToString();
            this.ComboExitGuardTime.SelectedIndex = (int)this.Det.ExitSnapshotGuardTime;
            this.TxtEntryGuardTime.Text = this.Det.EntrySnapshotGuardTime.ToString();

            this.TxtAlarmPulseCounter.Text = Convert.ToString(this.Det.AlarmPulseCounter);
            this.TxtalarmPulseIntegration.Text = Convert.ToString(this.Det.AlarmPulseIntegrator);

            // Address 0 maps to "-". Any other address maps to item address − 15; for example,
            // address 18 selects item 3, "Wlink Extender 3 | Ind. 18".
            if (this.Det.Routers[0] == 0)
            {
                this.ComboRouter1.SelectedIndex = 0;
            }
            else
            {
                this.ComboRouter1.SelectedIndex = this.Det.Routers[0] - 15;
            }
            if (this.Det.Routers[1] == 0)
            {
                this.ComboRouter2.SelectedIndex = 0;
            }
            else
            {
                this.ComboRouter2.SelectedIndex = this.Det.Routers[1] - 15;
            }
            if (this.Det.Routers[2] == 0)
            {
                this.ComboRouter3.SelectedIndex = 0;
            }
            else
            {
                this.ComboRouter3.SelectedIndex = this.Det.Routers[2] - 15;
            }
            if (this.Det.Routers[3] == 0)
            {
                this.ComboRouter4.SelectedIndex = 0;
            }
            else
            {
                this.ComboRouter4.SelectedIndex = this.Det.Routers[3] - 15;
            }
            if (this.Det.Routers[4] == 0)
            {
                this.ComboRouter5.SelectedIndex = 0;
            }
            else
            {
                this.ComboRouter5.SelectedIndex = this.Det.Routers[4] - 15;
            }
            if (this.Det.Routers[5] == 0)
            {
                this.ComboRouter6.SelectedIndex = 0;
            }
            else
            {
                this.ComboRouter6.SelectedIndex = this.Det.Routers[5] - 15;
            }

            if (!this.FROM_LAN)
            {
                // Byte 46 of the serialized programming selects the protocol label, which is shown
                // only when the byte is non-zero.
                this.LbWlinkProtocol.Content = Cls.ClsApplication.GetWlinkProtocol(this.Det.GetProgramming(false)[46]);
                if(this.Det.GetProgramming(false)[46] != 0)
                {
                    this.LbWlinkProtocol.Visibility = Visibility.Visible;
                }
                else
                {
                    this.LbWlinkProtocol.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Valida i dati inseriti dall'utente
        /// </summary>
        public bool DatiCorretti()
        {
            // Fields are checked in order and written into Det as they pass. The first failure
            // shows a message and returns false, so fields already processed stay written to Det.
            if (this.ComboIdWlink.SelectedIndex == -1)
            {
                // A typed ID must lie between 1000 and 65535.
                if (Cls.ClsApplication.CheckValueLimits(this.ComboIdWlink.Text, 1000, 65535))
                {
                    this.Det.IdSistema = Convert.ToUInt16(this.ComboIdWlink.Text);
                }
                else
                {
                    Cls.ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
            {
                // A preset selection writes the matching code, not the typed text.
                this.Det.IdSistema = this.WlinkCodes[this.ComboIdWlink.SelectedIndex];
            }
            if (!Cls.ClsApplication.CheckValueLimits(this.TxtIdPeriferica.Text, 512, 65535))
            {
                Cls.ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            else
            {
                this.Det.IdPeriferica = Convert.ToUInt16(this.TxtIdPeriferica.Text);
            }

            // Slider values are truncated to byte.
            this.Det.Sensibilita = (byte)this.SliderInfrarosso.Value;
            this.Det.Sensibilita_mw = (byte)this.SliderMicroonda.Value;
            this.Det.Persistenza = (byte)this.SliderPersistenza.Value;

            if (!Cls.ClsApplication.CheckValueLimits(this.TxtSupervisione.Text, 0, 255))
            {
                Cls.ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            else
            {
                this.Det.Supervisione = Convert.ToByte(this.TxtSupervisione.Text);
            }
            if (!Cls.ClsApplication.CheckValueLimits(this.TxtRisparmioBatteria.Text, 0, 255))
            {
                Cls.ClsApplication.ShowMessage("Valore risparmio batteria non valido [0 - 255]", true);
                return false;
            }
            else
            {
                this.Det.RisparmioBatteria = Convert.ToByte(this.TxtRisparmioBatteria.Text);
            }

            if (!Cls.ClsApplication.CheckValueLimits(this.TxtAlarmPulseCounter.Text, 0, 10))
            {
                Cls.ClsApplication.ShowMessage("Valore impulsi di allarme non valido [0 - 10]", true);
                return false;
            }
            else
            {
                this.Det.AlarmPulseCounter = Convert.ToByte(this.TxtAlarmPulseCounter.Text);
            }
            if (!Cls.ClsApplication.CheckValueLimits(this.TxtalarmPulseIntegration.Text, 0, 30))
            {
                Cls.ClsApplication.ShowMessage("Valore integrazione impulsi di allarme non valido [0 - 30]", true);
                return false;
            }
            else
            {
                this.Det.AlarmPulseIntegrator = Convert.ToByte(this.TxtalarmPulseIntegration.Text);
            }

            this.Det.Mems_Sensibilita = (byte)this.SliderAccelerometro.Value;
            if (!Cls.ClsApplication.CheckValueLimits(this.TxtImpulsi.Text, 0, 255))
            {
                Cls.ClsApplication.ShowMessage("Valore impulsi non valido [0 - 255]", true);
                return false;
            }
            else
            {
                this.Det.Mems_Impulsi = Convert.ToByte(this.TxtImpulsi.Text);
            }
            if (!Cls.ClsApplication.CheckValueLimits(this.TxtIntegrazione.Text, 0, 255))
            {
                Cls.ClsApplication.ShowMessage("Valore integrazione non valido [0 - 255]", true);
                return false;
            }
            else
            {
                this.Det.Mems_Integrazione = Convert.ToByte(this.TxtIntegrazione.Text);
            }
            if (!Cls.ClsApplication.CheckValueLimits(this.TxtRisparmioBatteriaAccelerometro.Text, 0, 255))
            {
                Cls.ClsApplication.ShowMessage("Valore risparmio batteria accelerometro non valido [0 - 255]", true);
                return false;
            }
            else
            {
                this.Det.Mems_RisparmioBatteria = Convert.ToByte(this.TxtRisparmioBatteriaAccelerometro.Text);
            }

            // Flags are rebuilt from zero, so any bit of Det.Flags outside the 13 mapped here is
            // cleared on write.
            UInt16 tmpflags = 0;
            byte tmpmemsflags = 0;
            if (this.ChkInibizioneTotale.IsChecked == true) { tmpflags |= 1 << 4; }
            if (this.ChkInibizioneMicroonda.IsChecked == true) { tmpflags |= 1 << 5; }
            if (this.ChkSinglePir.IsChecked == true) { tmpflags |= 1 << 6; }
            if (this.ChkTamperEscluso.IsChecked == true) { tmpflags |= 1 << 3; }
            if (this.ChkLedAccesiAllarme.IsChecked == true) { tmpflags |= 1 << 1; }
            if (this.ChkLedBatteriaScarica.IsChecked == true) { tmpflags |= 1 << 2; }
            if (this.ChkLedTxRx.IsChecked == true) { tmpflags |= 1 << 8; }
            if (this.ChkAutoripristino.IsChecked == true) { tmpflags |= 1 << 7; }
            if (this.ChkAntimask.IsChecked == true) { tmpflags |= 1 << 9; }
            if (this.ChkAntimaskSistemaAcceso.IsChecked == true) { tmpflags |= 1 << 10; }
            if (this.ChkEsclusioneIR.IsChecked == true) { tmpflags |= 1 << 11; }
            if (this.ChkSoloMode.IsChecked == true) { tmpflags |= 1 << 0; }
            if (this.ChkNoBatcheckLowTemp.IsChecked == true) { tmpflags |= 1 << 12; }

            if (this.ChkAccelerometro.IsChecked == true) { tmpmemsflags |= 1 << 0; }
            if (this.ChkAccelerometroSistemaAcceso.IsChecked == true) { tmpmemsflags |= 1 << 1; }

            this.Det.Flags = tmpflags;
            this.Det.Mems_Flags = tmpmemsflags;

            this.Det.Snapshot = (byte)this.ComboSnapshot.SelectedIndex;
            // Delay and shutter values are in tenths of a second, as the messages state.
            if (!Cls.ClsApplication.CheckValueLimits(this.TxtSnapDelay.Text, 10, 50))
            {
                Cls.ClsApplication.ShowMessage("Ritardo tra snapshot non valido [10 - 50 dSec]", true);
                return false;
            }
            else
            {
                this.Det.SnapDelay = Convert.ToByte(this.TxtSnapDelay.Text);
            }

            if (!Cls.ClsApplication.CheckValueLimits(this.TxtShutterTime.Text, 1, 20))
            {
                Cls.ClsApplication.ShowMessage("Tempo shutter non valido [1 - 20 dSec]", true);
                return false;
            }
            else
            {
                this.Det.SnapShutterTime = Convert.ToByte(this.TxtShutterTime.Text);
            }
            // The exit guard time is stored as the combo index, mirroring how
            // SetDataFromProgramming selects it.
            this.Det.ExitSnapshotGuardTime = (byte)this.ComboExitGuardTime.SelectedIndex;

            if (!Cls.ClsApplication.CheckValueLimits(this.TxtEntryGuardTime.Text, 0, 60))
            {
                Cls.ClsApplication.ShowMessage("Tempo ingresso guardia non valido [0 - 60 sec]", true);
                return false;
            }
            else
            {
                this.Det.EntrySnapshotGuardTime = Convert.ToByte(this.TxtEntryGuardTime.Text);
            }

            // Addresses are item index + 15, and each entry after the first is kept only if the
            // previous entry is non-zero. Example: Router1 "-" with Router2 on item 3 gives
            // Routers[0] = 0 and Routers[1] = 0, not 18.
            if (this.ComboRouter1.SelectedIndex == 0)
            {
                this.Det.Routers[0] = 0x00;
            }
            else
            {
                this.Det.Routers[0] = (byte)(this.ComboRouter1.SelectedIndex + 15);
            }
            if (this.ComboRouter2.SelectedIndex == 0 || this.Det.Routers[0] == 0)
            {
                this.Det.Routers[1] = 0x00;
            }
            else
            {
                this.Det.Routers[1] = (byte)(this.ComboRouter2.SelectedIndex + 15);
            }
            if (this.ComboRouter3.SelectedIndex == 0 || this.Det.Routers[1] == 0)
            {
                this.Det.Routers[2] = 0x00;
            }
            else
            {
                this.Det.Routers[2] = (byte)(this.ComboRouter3.SelectedIndex + 15);
            }
            if (this.ComboRouter4.SelectedIndex == 0 || this.Det.Routers[2] == 0)
            {
                this.Det.Routers[3] = 0x00;
            }
            else
            {
                this.Det.Routers[3] = (byte)(this.ComboRouter4.SelectedIndex + 15);
            }
            if (this.ComboRouter5.SelectedIndex == 0 || this.Det.Routers[3] == 0)
            {
                this.Det.Routers[4] = 0x00;
            }
            else
            {
                this.Det.Routers[4] = (byte)(this.ComboRouter5.SelectedIndex + 15);
            }
            if (this.ComboRouter6.SelectedIndex == 0 || this.Det.Routers[4] == 0)
            {
                this.Det.Routers[5] = 0x00;
            }
            else
            {
                this.Det.Routers[5] = (byte)(this.ComboRouter6.SelectedIndex + 15);
            }

            return true;
        }

        /// <summary>
        /// Marshalled through the dispatcher because the USB completion handler calls it too. The
        /// write button always follows enable; read and disconnect follow it only when no stored
        /// record was given.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(delegate {
                this.BtScrivi.IsEnabled = enable;
                if (this.DeviceRead == null)
                {
                    this.BtLeggi.IsEnabled = enable;
                    this.BtDisconnetti.IsEnabled = enable;
                }
            });
        }

        /// <summary>
        /// With a stored record, only the write button is shown and the channel and ID controls are
        /// locked. A record flagged as a new detector gets a fresh random ID and is synchronized at
        /// once. Without a record, the enabled state follows FROM_LAN.
        /// </summary>
        public void RigeneraSincronizzaNuovo()
        {
            if (this.DeviceRead != null)
            {
                this.SetButtons(false, true, false);
                this.BtRigenera.IsEnabled = false;
                this.BtSincronizza.IsEnabled = false;
                this.ComboIdWlink.IsEnabled = false;
                this.ComboCanale.IsEnabled = false;
                this.TxtIdPeriferica.IsEnabled = false;
                if (this.DeviceRead.IsNewDetector == true)
                {
                    // Regeneration must come first so the sync handler validates and stores the
                    // new ID. Both handlers ignore their arguments, so null is accepted.
                    this.BtRigenera_Click(null, null);
                    this.BtSincronizza_Click(null, null);
                }
            }
            else
            {
                this.BtRigenera.IsEnabled = !this.FROM_LAN;
                this.BtSincronizza.IsEnabled = !this.FROM_LAN;
                this.ComboIdWlink.IsEnabled = !this.FROM_LAN;
                this.ComboCanale.IsEnabled = !this.FROM_LAN;
                this.TxtIdPeriferica.IsEnabled = !this.FROM_LAN;
            }
        }

        /// <summary>
        /// Each flag shows or collapses one button. The update goes through the dispatcher because
        /// it is called from the USB completion handler.
        /// </summary>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            Application.Current.Dispatcher.Invoke(delegate {
                if (leggi == true)
                {
                    this.BtLeggi.Visibility = Visibility.Visible;
                }
                else
                {
                    this.BtLeggi.Visibility = Visibility.Collapsed;
                }
                if (scrivi == true)
                {
                    this.BtScrivi.Visibility = Visibility.Visible;
                }
                else
                {
                    this.BtScrivi.Visibility = Visibility.Collapsed;
                }
                if (disconnetti == true)
                {
                    this.BtDisconnetti.Visibility = Visibility.Visible;
                }
                else
                {
                    this.BtDisconnetti.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Available only in LAN mode. Validation copies the controls into Det, and the public flag
        /// tells the holder that new programming is ready.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!this.FROM_LAN) { return; }
            if (this.DatiCorretti() == true)
            {
                this.NEW_PROGRAMMING_FROM_PC = true;
            }
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Buttons stay disabled until UsbPod_UsbPodCompletedDevice re-enables them.
            this.EnableButtons(false);
            Cls.ClsApplication.usbPod.LetturaDispositivoWlink(this.IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
        }

        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Validation must run first so Det holds the control values before GetProgramming
            // serializes it for the pod.
            if (!this.DatiCorretti()) { return; }
            this.EnableButtons(false);
            Cls.ClsApplication.usbPod.ProgrammazioneDispositivoWlink(this.IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, this.Det.GetProgramming(false));
        }

        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            this.EnableButtons(false);
            Cls.ClsApplication.usbPod.DisconnessioneDispositivoWlink(this.IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            // Only the label is refreshed after the dialog; IdInUse keeps its current value.
            FrmImpostazioniUSBPod frmUsbSetting = new FrmImpostazioniUSBPod();
            frmUsbSetting.ShowDialog();
            if (frmUsbSetting.DialogResult == true)
            {
                this.LbPodId.Content = "ID: " + Cls.ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }
        }

        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            Random rnd = new Random();
            // Random.Next excludes its upper bound, so IDs fall in 512–65534, inside the range
            // that validation accepts.
            this.TxtIdPeriferica.Text = Convert.ToString(rnd.Next(512, 65535));
        }

        /// <summary>
        /// Registers the detector on the selected channel. The typed ID must lie in 512–65535, and
        /// channels below NumIplus * 10 are refused; for example, NumIplus 3 reserves indices 0–29.
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (this.Det == null) { return; }

            if (!Cls.ClsApplication.CheckValueLimits(this.TxtIdPeriferica.Text, 512, 65535))
            {
                Cls.ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }

            ushort adrPeriferica = Convert.ToUInt16(this.TxtIdPeriferica.Text);

            // The site code is placed in the ID combo, but Det.IdSistema takes it only when
            // DatiCorretti later reads the combo.
            ushort adrSistema = Cls.ClsApplication.PrgWlinkSiteCode;
            int limit = Cls.ClsApplication.NumIplus * 10;
            int index = this.ComboCanale.SelectedIndex;

            if (index < limit)
            {
                Cls.ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // A free channel (unregistered with address 0) is taken at once. An occupied one is
            // replaced only after the user confirms, and the dialog defaults to Cancel.
            if (this.LstCanaliCaricati[index].DeviceType == (byte)Cls.ClsApplication.enumPeriferiche.NON_REGISTRATO
                && this.LstCanaliCaricati[index].Address == 0)
            {
                this.SetComboWlinkId(adrSistema);
                this.LstCanaliCaricati[index].DeviceType = (byte)this.Device;
                this.LstCanaliCaricati[index].Address = adrPeriferica;
                this.LstCanaliCaricati[index].Index = index;
                SincronizzaDispositivo(this.LstCanaliCaricati[index], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    this.SetComboWlinkId(adrSistema);
                    this.LstCanaliCaricati[index].DeviceType = (byte)this.Device;
                    this.LstCanaliCaricati[index].Address = adrPeriferica;
                    this.LstCanaliCaricati[index].Index = index;
                    SincronizzaDispositivo(this.LstCanaliCaricati[index], EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Accepts exactly one device type code from the pod response and rejects every other
        /// value.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == 0x92)
            {
                return true;
            }
            return false;
        }

        #region Eventi UsbPod

        /// <summary>
        /// Handles the end of every pod command. Progress is hidden and buttons are re-enabled
        /// first. Errors stop the flow. Disconnect and counter reset return before the device type
        /// check, which only read and write completions reach.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            Cls.ClsApplication.HideProgress();
            this.EnableButtons(true);
            UsbPod.ClsUsbPod.UsbPodCmdData data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;

            if (data.Error != (byte)UsbPod.ClsUsbPod.EnumUsbPodError.NO_ERR)
            {
                string codeStr = ((UsbPod.ClsUsbPod.EnumUsbPodError)data.Error).ToString().Replace("_", " ");
                // The message shows the numeric error code.
                Cls.ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + data.Error.ToString() + ")", true);
                Application.Current.Dispatcher.Invoke(delegate {
                    this.ListBoxStato.Items.Clear();
                });
                return;
            }

            if (data.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
            {
                // After a disconnect, later requests use the global pod ID again.
                this.IdInUse = Cls.ClsApplication.TipoConnessione.IdSistemaWlink;
                Cls.ClsApplication.ShowMessage("Disconnessione inviata", false);
                return;
            }
            else if (data.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_RESET_COUNTER)
            {
                Application.Current.Dispatcher.Invoke(delegate {
                    this.TxtComunicazioniInviate.Text = "0";
                    this.TxtComunicazioniNonConfermate.Text = "0";
                    Cls.ClsApplication.ShowMessage("Reset contatori eseguito", false);
                });
                return;
            }

            // A device of the wrong type cannot be written, disconnected or synchronized from this
            // window.
            if (!this.PerifericaCorretta(data.TipoPeriferica))
            {
                Cls.ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                Application.Current.Dispatcher.Invoke(delegate {
                    this.BtScrivi.IsEnabled = false;
                    this.BtDisconnetti.IsEnabled = false;
                    this.BtRigenera.IsEnabled = false;
                    this.BtSincronizza.IsEnabled = false;
                });
                return;
            }

            if (data.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
            {
                if (data.BufferReceived == null)
                {
                    Cls.ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }

                // A missing header only skips the status refresh; the programming is still loaded.
                if (data.CommunicationHeader != null)
                {
                    this.SetInfoData(data.CommunicationHeader);
                }

                Application.Current.Dispatcher.Invoke(delegate {
                    this.BtScrivi.IsEnabled = true;
                    this.BtDisconnetti.IsEnabled = true;
                    this.BtRigenera.IsEnabled = true;
                    this.BtSincronizza.IsEnabled = true;
                });
                // After a read, write and disconnect are offered and read is hidden.
                this.SetButtons(false, true, true);
                // Later writes target the ID that answered this read.
                this.IdInUse = data.IdInUse;

                for (int i = 0; i < data.BufferReceived.Length; i++)
                {
                }
                // Det must be loaded before SetDataFromProgramming copies it into the controls.
                this.Det.SetProgramming(data.BufferReceived, false);
                Application.Current.Dispatcher.Invoke(delegate {
                    this.SetDataFromProgramming();
                });

            }
            else if (data.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_WRITE_CONFIGURATION)
            {
                // After a write, read and disconnect are offered and write is hidden.
                this.SetButtons(true, false, true);
            }
        }

        private void UsbPod_UsbPodProgress(object sender, EventArgs e)
        {
            // Called for each progress event; the connect, disconnect and completion handlers hide
            // it.
            Cls.ClsApplication.ShowProgress("USBPod", "Trasferimento dati in corso...");
        }

        private void UsbPod_UsbPodDisconnected(object sender, EventArgs e)
        {
            Cls.ClsApplication.HideProgress();
        }

        private void UsbPod_UsbPodConnected(object sender, EventArgs e)
        {
            Cls.ClsApplication.HideProgress();
        }
        #endregion

        #region Eventi Interfaccia
        /// <summary>
        /// Each slider mirrors its value, truncated to an integer, into its text box once the form
        /// is loaded.
        /// </summary>
        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!this.FormLoaded) { return; }
            this.TxtInfrarosso.Text = ((int)e.NewValue).ToString();
        }

        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!this.FormLoaded) { return; }
            this.TxtMicroonda.Text = ((int)e.NewValue).ToString();
        }

        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!this.FormLoaded) { return; }
            this.TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        private void SliderPersistenza_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!this.FormLoaded) { return; }
            this.TxtPersistenza.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// The groups picker updates Det.Gruppi directly on confirmation, outside DatiCorretti, so
        /// the change holds even if validation later fails.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.Det == null) { return; }

            FrmSelezioneGruppi frmSelGruppi = new FrmSelezioneGruppi(this.Det.Gruppi);
            frmSelGruppi.ShowDialog();
            if (frmSelGruppi.DialogResult == true)
            {
                this.Det.Gruppi = frmSelGruppi.Gruppi;
                this.TxtGruppi.Text = Cls.ClsApplication.GetGruppiString(frmSelGruppi.Gruppi);
            }
        }

        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-evaluates the extender chain so later router combos follow the new selection.
            this.SetComboExtender();
        }

        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            // On completion, the handler zeroes the two communication counters shown in the form.
            Cls.ClsApplication.usbPod.ResetCounterDispositivoWlink(this.IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
        #endregion
    }
}
