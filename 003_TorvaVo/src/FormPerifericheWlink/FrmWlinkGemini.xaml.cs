/*
 * Edits the radio programming of a wireless detector reached through a shared USB pod, and can
 * assign the detector's address to a slot in a list of channels. Each constructor sets the form's
 * mode and state: a new detector, a detector already read with its programming and info header, or
 * a programming received over LAN that can only be saved. Window_Loaded copies the programming
 * held in Det onto the controls. DatiCorretti checks the controls and writes them back into Det
 * before a write or a save. The pod's read, write, disconnect and reset commands complete through
 * UsbPod_UsbPodCompletedDevice, which re-enables buttons and reloads the form after a read.
 */
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static FendeLia.PrgWlinkGemini;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;

namespace TorvaVo.FormPerifericheWlink
{
    public partial class FrmWlinkGemini : System.Windows.Window
    {
        #region Variabili

        /// <summary>
        /// Raised by BtSincronizza_Click once a channel has been given this detector's address; the
        /// sender is the updated channel entry, not the form.
        /// </summary>
        public event EventHandler? SincronizzaDispositivo;

        /// <summary>
        /// Set only by the constructor that takes a read device; when it is non-null the identity
        /// controls are locked and the Leggi/Disconnetti buttons are not re-enabled by
        /// EnableButtons.
        /// </summary>
        public Cls.ClsInfoCanale? DeviceRead;
        /// <summary>
        /// Channel slots shown in ComboCanale; the combo position is used as the list index, so the
        /// two must stay in the same order.
        /// </summary>
        public List<Cls.ClsInfoCanale> LstCanaliCaricati = new List<Cls.ClsInfoCanale>();
        /// <summary>
        /// Holds the programming being edited; every constructor creates it, and the controls are
        /// read from it and written back into it.
        /// </summary>
        public FendeLia.PrgWlinkGemini? Det;
        /// <summary>
        /// Starts as the Gemini type and is replaced by the type byte of the read device or of the
        /// info header; it is stored as DeviceType when a channel is synchronised.
        /// </summary>
        public Cls.ClsApplication.enumPeriferiche Device = Cls.ClsApplication.enumPeriferiche.GEMINI_WLINK;

        /// <summary>
        /// Set only at the end of a constructor, after InitializeComponent, so slider events raised
        /// while the XAML sets initial values are ignored.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// Firmware major and revision from the info header; they keep 5 and 0 until SetInfoData
        /// parses a header.
        /// </summary>
        private int Fw = 5;
        private int Rev = 0;
        /// <summary>
        /// Paired by index with WlinkCodes: entry i of both arrays makes combo item i, so both must
        /// keep the same 26 entries in the same order.
        /// </summary>
        private readonly string[] WlinkLetter = { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - ", };
        private readonly ushort[] WlinkCodes = { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

        /// <summary>
        /// Radio system id that pod commands are addressed with; a read replaces it with the id the
        /// pod reports, and a disconnect restores the pod's own id.
        /// </summary>
        private ushort IdInUse = Cls.ClsApplication.TipoConnessione.IdSistemaWlink;

        /// <summary>
        /// Set only by the LAN constructor, before the window loads, so InitFormData and the other
        /// setup steps already see it.
        /// </summary>
        private bool FROM_LAN;
        /// <summary>
        /// Becomes true only when Salva is pressed in LAN mode and validation passes, so code
        /// holding the form can tell that Det has new data.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC;

        #endregion Variabili
        #region Pubbliche

        /// <summary>
        /// Mode for a detector not read yet: Det keeps the state PrgWlinkGemini gives it, no info
        /// header is shown, and the channel combo later picks the first free channel.
        /// </summary>
        public FrmWlinkGemini(ref List<Cls.ClsInfoCanale> lstCanali)
        {
            InitializeComponent();

            Det = new FendeLia.PrgWlinkGemini(null);
            FormLoaded = true;

            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Mode for a detector already read: Det is loaded from its programming and the status list
        /// is filled from its info header before the window is shown.
        /// </summary>
        public FrmWlinkGemini(ref List<Cls.ClsInfoCanale> lstCanali, Cls.ClsInfoCanale deviceRead)
        {
            InitializeComponent();

            Det = new FendeLia.PrgWlinkGemini(null);
            FormLoaded = true;

            Cls.ClsApplication.usbPod.InitUsbPodLibrary();

            LstCanaliCaricati = lstCanali;

            this.DeviceRead = deviceRead;
            // Commands from this form are sent to the radio id the device was read with, not to
            // the pod's default system id.
            IdInUse = this.DeviceRead.RadioIdInUse;
            Device = (Cls.ClsApplication.enumPeriferiche)deviceRead.DeviceType;

            Det.SetProgramming(deviceRead.Programming, false);
            SetInfoData(deviceRead.DetectorInfo);
        }

        /// <summary>
        /// LAN mode: no channel list is used and no pod device is addressed; only the programming
        /// fields can be edited and then saved.
        /// </summary>
        public FrmWlinkGemini(byte[] programmingFromLan)
        {
            InitializeComponent();

            Det = new FendeLia.PrgWlinkGemini(null);
            FormLoaded = true;

            LstCanaliCaricati = new List<Cls.ClsInfoCanale>();

            Det.SetProgramming(programmingFromLan, true);

            FROM_LAN = true;
        }

        #endregion Pubbliche
        #region Private

        /// <summary>
        /// The order matters: the combos are filled before SetDataFromProgramming selects items in
        /// them, the extender chain is evaluated after routers are selected, and
        /// RigeneraSincronizzaNuovo runs last so its enable states win.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Cls.ClsApplication.usbPod.InitUsbPodLibrary();

            InitFormData();
            SetDataFromProgramming();
            SetForm();
            SetComboExtender();
            RigeneraSincronizzaNuovo();

            LbPodId.Content = "ID: " + Cls.ClsApplication.TipoConnessione.IdSistemaWlink.ToString();

            // The pod object is shared application-wide, so these handlers are detached again in
            // Window_Closing; otherwise pod events would keep reaching the closed window.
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

        // Inizializzazione form
        private void InitFormData()
        {
            // Fills the channel combo only outside LAN mode. A read device selects its own
            // channel. Otherwise the first free slot (DeviceType 0 and Address 0) whose Index is
            // at or past NumIplus*10 is chosen, because lower channels belong to IPlus units. For
            // example, NumIplus = 2 skips channels 0 to 19.
            if (FROM_LAN == false)
            {
                ComboCanale.Items.Clear();

                foreach (Cls.ClsInfoCanale ch in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(ch.Name);
                }

                if (DeviceRead != null)
                {
                    // Uses the channel's Index as the combo position, which holds only while list
                    // order and Index agree.
                    ComboCanale.SelectedIndex = DeviceRead.Index;
                }
                else
                {
                    ComboCanale.SelectedIndex = 0;

                    int idx = LstCanaliCaricati.FindIndex(x =>
                    {
                        return x.DeviceType == 0 && x.Address == 0 && x.Index >= Cls.ClsApplication.NumIplus * 10;
                    });

                    if (idx >= 0 && idx <= ComboCanale.Items.Count)
                    {
                        ComboCanale.SelectedIndex = idx;
                    }
                }
            }

            ComboIdWlink.Items.Clear();
            // Builds items such as "A - " followed by the first code; SelectedIndex therefore maps
            // straight back into WlinkCodes.
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                var cmi = new System.Windows.Controls.ComboBoxItem();
                cmi.Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]);

                ComboIdWlink.Items.Add(cmi);
            }

            // Router
            ComboRouter1.Items.Clear();
            // Item 0 of each router combo is "-" (no extender). Item i+1 shows address i+16, so
            // index 1 reads "Ind. 16"; the +15 and -15 conversions elsewhere rely on this layout.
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
            for (int i = 0; i < Cls.ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }

            // Se il form è aperto from LAN disabilito alcuni controlli
            ComboIdWlink.IsEnabled = !FROM_LAN;
            // In LAN mode every control tied to identity, channel, routing or the pod is locked;
            // only the detector parameters stay editable.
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

            // Nascondo salva se non arrivo da LAN
            if (FROM_LAN)
            {
                // LAN mode saves into Det only, while the other modes talk to the device through
                // the pod, so the two button sets are shown exclusively.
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

        private void SetForm()
        {
        }

        // Imposto gli extender abilitati
        private void SetComboExtender()
        {
            // Enforces a contiguous extender chain: a router combo is enabled only if every
            // earlier combo has an extender chosen. For example, Router1 = extender 1 with Router2
            // = "-" leaves Router3 to Router6 disabled. In LAN mode all of them stay disabled.
            if (FROM_LAN) return;
            ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;
            ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        }

        // Imposto il combo id Wlink se il sito code è una delle wlink available, altrimenti scrivo nel combo
        private void SetComboWlinkId(ushort Value)
        {
            // Searches WlinkCodes linearly and selects the matching item. A value not in the table
            // deselects the combo and is shown as text instead; DatiCorretti then parses that text
            // because SelectedIndex is -1.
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

        // Estraggo le informazioni dalla risposta del dispositivo
        private void SetInfoData(byte[]? buf)
        {
            // Parses the device info header, in which multi-byte fields are little-endian, and
            // shows it in ListBoxStato. A null buffer leaves the form unchanged. The buffer must
            // hold at least 39 bytes, because reading continues up to the battery byte at offset
            // 38.
            if (buf == null)
            {
                return;
            }

            Device = (Cls.ClsApplication.enumPeriferiche)buf[2];
            Fw = buf[3];
            Rev = buf[4];
            // Revision is padded to two digits: Fw 6 and Rev 3 give "6.03".
            var version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');
            var slot = buf[5];
            // Low byte first: buf[8] = 0x10 and buf[9] = 0x0E give 0x0E10 = 3600, shown below as
            // 3.6 V.
            var voltage = (ushort)(((buf[9] << 8) | buf[8]));
            var temp = (ushort)(((buf[11] << 8) | buf[10]));
            // 32-bit counter from bytes 12 to 15; days use integer division, so 50 hours show as 2
            // days.
            uint oreLavoro = (uint)(((buf[15] << 24) | (buf[14] << 16) | (buf[13] << 8) | buf[12]));
            var giorniLavoro = oreLavoro / 24;
            uint comunicazioniInviate = (uint)(((buf[19] << 24) | (buf[18] << 16) | (buf[17] << 8) | buf[16]));
            uint comunicazioniNonConfermate = (uint)(((buf[23] << 24) | (buf[22] << 16) | (buf[21] << 8) | buf[20]));
            uint allarmiConfermati = (uint)(((buf[27] << 24) | (buf[26] << 16) | (buf[25] << 8) | buf[24]));
            uint allarmiSoloIr = (uint)(((buf[31] << 24) | (buf[30] << 16) | (buf[29] << 8) | buf[28]));

            // Check firmware a partire da fw=6
            byte batteryCharge = 0;
            // Bytes 32 to 37 are read past and discarded so that index lands on the battery
            // percentage at offset 38.
            byte index = 32;

            if (index > 0)
            {
                byte i1 = buf[index++];
                byte i2 = buf[index++];
                byte i3 = buf[index++];
                byte i4 = buf[index++];
                byte i5 = buf[index++];
                byte i6 = buf[index++];
                batteryCharge = buf[index++];
            }

            // Controls are changed through the application dispatcher, because this method is also
            // called from the pod completion handler.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetForm();

                ListBoxStato.Items.Clear();
                // Enum names are shown with underscores turned into spaces.
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + version);
                ListBoxStato.Items.Add("Batteria: " + (((float)((float)voltage / 1000d))).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro.ToString());
                ListBoxStato.Items.Add("Allarmi confermati: " + allarmiConfermati.ToString());
                ListBoxStato.Items.Add("Allarmi solo IR: " + allarmiSoloIr.ToString());

                // A battery level of 0 is treated as not reported, so no line is added.
                if (batteryCharge > 0)
                {
                    ListBoxStato.Items.Add("Livello batteria: " + batteryCharge.ToString() + " %");
                }

                // Bit 0 marks slot 1 present and bit 1 chooses band 8 over band 4; bits 2 and 3 do
                // the same for slot 2. For example, slot = 0x07 gives slot 1 band 8 and slot 2
                // band 4.
                string Slot1 = "-";
                string Slot2 = "-";
                if ((slot & 0x01) == 0x01)
                {
                    if ((slot & 0x02) == 0x02)
                        Slot1 = "banda 8";
                    else
                        Slot1 = "banda 4";
                }
                if ((slot & 0x04) == 0x04)
                {
                    if ((slot & 0x08) == 0x08)
                        Slot2 = "banda 8";
                    else
                        Slot2 = "banda 4";
                }
                ListBoxStato.Items.Add("RFPort slot 1: " + Slot1);
                ListBoxStato.Items.Add("RFPort slot 2: " + Slot2);

                TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();
            });
        }

        // Imposto i dati sul form in base alla programmazione
        private void SetDataFromProgramming()
        {
            // Copies Det onto the controls; it is the inverse of DatiCorretti and uses the same
            // flag bits and router offsets.
            SetComboWlinkId(Det.IdSistema);
            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();

            // A channel whose address equals the detector's address is selected only when there is
            // no read device, because a read device has already set its own channel.
            Cls.ClsInfoCanale? ip = LstCanaliCaricati.Find(x => x.Address == Det.IdPeriferica);
            if (ip != null && DeviceRead == null)
            {
                ComboCanale.SelectedIndex = ip.Index;
            }

            SliderInfrarosso.Value = Det.Sensibilita;
            SliderPersistenza.Value = Det.Persistenza;
            TxtInfrarosso.Text = SliderInfrarosso.Value.ToString();
            TxtPersistenza.Text = SliderPersistenza.Value.ToString();
            TxtSupervisione.Text = Det.Supervisione.ToString();
            TxtRisparmioBatteria.Text = Det.RisparmioBatteria.ToString();
            TxtGruppi.Text = Cls.ClsApplication.GetGruppiString(Det.Gruppi);

            // Each checkbox reads one bit of Flags, for example 16u is bit 4 and 2048u is bit 11;
            // DatiCorretti sets the same positions.
            ChkInibizioneTotale.IsChecked = (Det.Flags & 16u) != 0;
            ChkInibizioneMicroonda.IsChecked = (Det.Flags & 32u) != 0;
            ChkTamperEscluso.IsChecked = (Det.Flags & 8u) != 0;
            ChkLedAccesiAllarme.IsChecked = (Det.Flags & 2u) != 0;
            ChkLedBatteriaScarica.IsChecked = (Det.Flags & 4u) != 0;
            ChkLedTxRx.IsChecked = (Det.Flags & 128u) != 0;
            ChkAutoripristino.IsChecked = (Det.Flags & 64u) != 0;
            ChkAntimask.IsChecked = (Det.Flags & 256u) != 0;
            ChkAntimaskSistemaAcceso.IsChecked = (Det.Flags & 512u) != 0;
            ChkNoBatcheck.IsChecked = (Det.Flags & 1024u) != 0;
            ChkHotClimate.IsChecked = (Det.Flags & 2048u) != 0;
            ChkSoloMode.IsChecked = (Det.Flags & 1u) != 0;

            // Routers
            if (Det.Routers[0] == 0)
            {
                // A stored router address of 0 means no extender. Any other value maps back to a
                // combo item by subtracting 15, so address 16 selects index 1.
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

            // Byte 46 of the programming image holds the protocol value; the label is hidden when
            // it is 0. This is skipped in LAN mode.
            if (FROM_LAN == false)
            {
                LbWlinkProtocol.Content = Cls.ClsApplication.GetWlinkProtocol(Det.GetProgramming(false)[46]);
                LbWlinkProtocol.Visibility = Det.GetProgramming(false)[46] != 0 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        // Controllo se i dati caricati in memoria sono corretti
        public bool DatiCorretti()
        {
            // Validates the controls in order and writes each valid value into Det as it goes. The
            // first invalid field shows a message and returns false, so fields already processed
            // keep their new values in Det. Returns true only after flags and routers are written
            // too.
            if (ComboIdWlink.SelectedIndex == -1)
            {
                // A typed id outside the table must be within 1000 to 65535, while a selected
                // entry takes its code directly.
                if (Cls.ClsApplication.CheckValueLimits(ComboIdWlink.Text, 1000, 65535))
                {
                    Det.IdSistema = Convert.ToUInt16(ComboIdWlink.Text);
                }
                else
                {
                    Cls.ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
            {
                Det.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];
            }

            // Device addresses below 512 are rejected; the same range is used by
            // BtSincronizza_Click and by the random value from BtRigenera_Click.
            if (Cls.ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535) == false)
            {
                Cls.ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }

            Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            Det.Sensibilita = (byte)SliderInfrarosso.Value;
            Det.Persistenza = (byte)SliderPersistenza.Value;

            if (Cls.ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 255) == false)
            {
                Cls.ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            Det.Supervisione = Convert.ToByte(TxtSupervisione.Text);

            if (Cls.ClsApplication.CheckValueLimits(TxtRisparmioBatteria.Text, 0, 255) == false)
            {
                Cls.ClsApplication.ShowMessage("Valore risparmio batteria non valido [0 - 255]", true);
                return false;
            }
            Det.RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteria.Text);

            // Flags
            ushort Flags = 0;
            // Bit positions match the masks read in SetDataFromProgramming. For example,
            // TamperEscluso and SoloMode checked give 8 | 1 = 9.
            if (ChkInibizioneTotale.IsChecked == true)
                Flags |= 1 << 4; //Inibizione Totale
            if (ChkInibizioneMicroonda.IsChecked == true)
                Flags |= 1 << 5; //Inibizione Mw
            if (ChkTamperEscluso.IsChecked == true)
                Flags |= 1 << 3; //TamperEscluso
            if (ChkLedAccesiAllarme.IsChecked == true)
                Flags |= 1 << 1; //Led accesi allarme
            if (ChkLedBatteriaScarica.IsChecked == true)
                Flags |= 1 << 2; //Led batteria scarica
            if (ChkLedTxRx.IsChecked == true)
                Flags |= 1 << 7; //Led TxRx
            if (ChkAutoripristino.IsChecked == true)
                Flags |= 1 << 6; //Autoripristino allarmi
            if (ChkAntimask.IsChecked == true)
                Flags |= 1 << 8; //Antimask
            if (ChkAntimaskSistemaAcceso.IsChecked == true)
                Flags |= 1 << 9; //Antimask sistema acceso
            if (ChkNoBatcheck.IsChecked == true)
                Flags |= 1 << 10; //NoBatCheck
            if (ChkHotClimate.IsChecked == true)
                Flags |= 1 << 11; //Hot Climate
            if (ChkSoloMode.IsChecked == true)
                Flags |= 1 << 0; //Solo Mode

            Det.Flags = Flags;

            // Router addresses are combo index + 15. Each later router is also forced to 0 when
            // the previous one is 0, so the stored chain has no gaps even if a disabled combo
            // still shows an extender.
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

            return true;
        }

        // Abilita/disabilita i bottoni della finestra, mi serve per evitare che durante una trasmissione possano essere premuti altri bottoni
        private void EnableButtons(bool enable)
        {
            // Locks or unlocks the command buttons while a pod command runs; it is called with
            // false before a command and with true when the command completes. Leggi and
            // Disconnetti are touched only when no device was passed in.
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

        // Se si arriva dalla rigenerazione controllo se è nuovo il detector
        public void RigeneraSincronizzaNuovo()
        {
            // With a read device, only Scrivi is shown and the address, channel and system id are
            // locked. A device flagged as new first gets a random address and then is synchronised
            // to the selected channel; regenerating first lets the sync use the new address.
            // Without a read device, the controls follow LAN mode.
            if (DeviceRead != null)
            {
                SetButtons(false, true, false);

                BtRigenera.IsEnabled = false;
                BtSincronizza.IsEnabled = false;

                ComboIdWlink.IsEnabled = false;
                ComboCanale.IsEnabled = false;
                TxtIdPeriferica.IsEnabled = false;

                // Se è nuovo eseguo rigenera e sincronizza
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
        /// Shows or hides each of the three pod buttons independently, through the dispatcher so
        /// that it can be called from the completion handler.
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

        // Button salva
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Active only in LAN mode; success just sets NEW_PROGRAMMING_FROM_PC, leaving Det
            // holding the validated values.
            if (FROM_LAN == false)
            {
                return;
            }

            if (DatiCorretti())
            {
                NEW_PROGRAMMING_FROM_PC = true;
            }
        }

        // Button leggi
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Buttons stay disabled until UsbPod_UsbPodCompletedDevice re-enables them; the
            // received programming is loaded there, not here.
            EnableButtons(false);
            Cls.ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
        }

        // Button scrivi
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent unless validation succeeds, because the image sent is built from Det
            // after DatiCorretti has updated it.
            if (DatiCorretti() == false)
            {
                return;
            }

            EnableButtons(false);

            Cls.ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming(false));
        }

        // Bottone Disconnetti
        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            // The completion handler resets IdInUse to the pod's system id once the disconnect
            // succeeds.
            EnableButtons(false);

            Cls.ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        // Mostro i dati dell'usbpod
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            // The pod's system id may change in the settings dialog, so the label is refreshed
            // only when the dialog returns true.
            FrmImpostazioniUSBPod frm = new FrmImpostazioniUSBPod();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                LbPodId.Content = "ID: " + Cls.ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }
        }

        // Rigenero l'id wlink del dispositivo
        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            // Random.Next excludes the upper bound, so the address falls in 512 to 65534, inside
            // the range the validation accepts.
            TxtIdPeriferica.Text = Convert.ToString((new Random()).Next(512, 65535));
        }

        // Salvo l'id Wlink sul canale selezionato
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            // Assigns the typed address to the selected channel. Channels below NumIplus*10 are
            // refused. A free slot (type and address 0) is taken directly, while an occupied one
            // needs OK in a warning box. In both cases the combo is set to the application's site
            // code and the channel entry gets this device type, the address and its own index
            // before SincronizzaDispositivo is raised.
            if (Det == null)
            {
                return;
            }

            if (Cls.ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535) == false)
            {
                Cls.ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }

            ushort addr = Convert.ToUInt16(TxtIdPeriferica.Text);
            ushort sitecode = Cls.ClsApplication.PrgWlinkSiteCode;
            int maxindex = Cls.ClsApplication.NumIplus * 10;
            int chindex = ComboCanale.SelectedIndex;

            // With NumIplus = 3, maxindex is 30, so channel 29 is refused and channel 30 is
            // allowed.
            if (chindex < maxindex)
            {
                Cls.ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            if (LstCanaliCaricati[chindex].DeviceType == 0 && LstCanaliCaricati[chindex].Address == 0)
            {
                SetComboWlinkId(sitecode);

                LstCanaliCaricati[chindex].DeviceType = (byte)Device;
                LstCanaliCaricati[chindex].Address = addr;
                LstCanaliCaricati[chindex].Index = chindex;

                SincronizzaDispositivo.Invoke(LstCanaliCaricati[chindex], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    SetComboWlinkId(sitecode);

                    LstCanaliCaricati[chindex].DeviceType = (byte)Device;
                    LstCanaliCaricati[chindex].Address = addr;
                    LstCanaliCaricati[chindex].Index = chindex;

                    SincronizzaDispositivo.Invoke(LstCanaliCaricati[chindex], EventArgs.Empty);
                }
            }
        }

        // Controllo se il dispositivo collegato è quello corretto
        private bool PerifericaCorretta(byte device)
        {
            // Only device type 129 is accepted as the expected peripheral.
            if (device == 129) // Wlink
                return true;

            return false;
        }

        #region Eventi usbpod

        // Quando un comando viene completato
        private void UsbPod_UsbPodCompletedDevice(object? sender, EventArgs e)
        {
            // Handles every pod command completion; the sender carries the command data. Checks
            // run in order: an error clears the status list, then disconnect and counter reset are
            // handled, then a wrong device type locks the buttons, and only then are read or write
            // results processed. Each earlier case returns.
            Cls.ClsApplication.HideProgress();
            EnableButtons(true);
            UsbPod.ClsUsbPod.UsbPodCmdData cmd = (UsbPod.ClsUsbPod.UsbPodCmdData)sender!;

            // Se c'è stato un errore
            if (cmd.Error != 0)
            {
                // A failed command still re-enables the buttons above, so the user can retry.
                Cls.ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + cmd.Error.ToString() + ")", true);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ListBoxStato.Items.Clear();
                });
                return;
            }

            // Disconnessione eseguita
            if (cmd.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
            {
                // After a disconnect the form goes back to addressing devices through the pod's
                // own system id.
                IdInUse = Cls.ClsApplication.TipoConnessione.IdSistemaWlink;
                Cls.ClsApplication.ShowMessage("Disconnessione inviata", false);
                return;
            }

            // Se è stato eseguito il reset contatori
            if (cmd.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_RESET_COUNTER)
            {
                // The counters are reset on the device, so the displayed values are set to zero
                // without reading them again.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    Cls.ClsApplication.ShowMessage("Reset contatori eseguito", false);
                });
                return;
            }

            // Se il dispositivo collegato non è quello corretto disabilito i pulsanti
            if (PerifericaCorretta(cmd.TipoPeriferica) == false && cmd.LastCommand != (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT && cmd.TipoPeriferica > 0)
            {
                // A type of 0 skips this check, so only a non-zero type other than 129 locks the
                // buttons.
                Cls.ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    BtScrivi.IsEnabled = false;
                    BtDisconnetti.IsEnabled = false;
                    BtRigenera.IsEnabled = false;
                    BtSincronizza.IsEnabled = false;
                });
                return;
            }

            // Bottone leggi eseguito
            if (cmd.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
            {
                // Se non ho ricevuto nulla
                if (cmd.BufferReceived == null)
                {
                    // A read with no programming buffer is treated as failed, even when the
                    // command reported no error.
                    Cls.ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }

                // Estraggo le informazioni del dispositivo
                if (cmd.CommunicationHeader != null)
                {
                    // The status list is refreshed only when a header came back; otherwise the
                    // previous contents stay.
                    SetInfoData(cmd.CommunicationHeader);
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    BtScrivi.IsEnabled = true;
                    BtDisconnetti.IsEnabled = true;
                    BtRigenera.IsEnabled = true;
                    BtSincronizza.IsEnabled = true;
                });

                SetButtons(false, true, true);

                // Later commands go to the id the pod reported for this device. The received
                // programming is then loaded into Det and shown on the form.
                IdInUse = cmd.IdInUse;

                // Estraggo la programmazione
                Det.SetProgramming(cmd.BufferReceived, false);

                // Imposto i dati sul form
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SetDataFromProgramming();
                });
            }
            // Bottone scrivi eseguito
            else if (cmd.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_WRITE_CONFIGURATION)
            {
                // After a write only Leggi and Disconnetti are shown, so the device has to be read
                // again before the next write.
                SetButtons(true, false, true);
            }
        }

        // Progresso
        private void UsbPod_UsbPodProgress(object? sender, EventArgs e)
        {
            // Every progress event shows the same progress box, and the completion handler hides
            // it.
            Cls.ClsApplication.ShowProgress("USBPod", "Trasferimento dati in corso...");
        }

        // Quando viene disconnesso l'usbpod
        private void UsbPod_UsbPodDisconnected(object? sender, EventArgs e)
        {
            // Pod disconnection only hides the progress box; the buttons keep their current
            // enabled state.
            Cls.ClsApplication.HideProgress();
        }

        /// <summary>
        /// Connection only hides any progress box left open.
        /// </summary>
        private void UsbPod_UsbPodConnected(object? sender, EventArgs e)
        {
            Cls.ClsApplication.HideProgress();
        }

        #endregion Eventi usbpod

        // Estraggo il valore di infrarosso
        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Mirrors the slider as a whole number; DatiCorretti reads the slider, not this text.
            if (FormLoaded == false)
            {
                return;
            }

            TxtInfrarosso.Text = ((int)e.NewValue).ToString();
        }

        // Estraggo il valore della persistenza
        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Updates TxtPersistenza, paired with SliderPersistenza as in SetDataFromProgramming.
            if (FormLoaded == false)
            {
                return;
            }

            TxtPersistenza.Text = ((int)e.NewValue).ToString();
        }

        // Scelgo il gruppo
        private void TxtGruppi_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the group selector with the current groups. Det and the text change only on
            // OK, so cancelling leaves both unchanged.
            if (Det == null)
            {
                return;
            }

            FrmSelezioneGruppi frm = new FrmSelezioneGruppi(Det.Gruppi);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                Det.Gruppi = frm.Gruppi;
                TxtGruppi.Text = Cls.ClsApplication.GetGruppiString(frm.Gruppi);
            }
        }

        // Click su una combo box extender
        private void ComboBoxRouters_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Any router selection change re-evaluates the whole chain, so clearing an early
            // router disables all later ones.
            SetComboExtender();
        }

        // Inviato reset counter wlink
        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            // The counters are zeroed on screen only when the completion handler sees this command
            // succeed.
            Cls.ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
        #endregion Private
    }
}
