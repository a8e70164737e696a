/*
 * Edits the programming of a Wlink wireless detector in a WPF window and exchanges it with the
 * device through the shared USB pod. Each constructor creates a fresh PrgWlinkSentinelInnova in
 * Det and picks a mode: a new detector with the caller's channel list, an already read detector
 * (DeviceRead), or programming bytes received over LAN, which leaves only Salva usable.
 * Window_Loaded fills the combos, copies Det into the controls, then subscribes to the pod events,
 * and Window_Closing removes those subscriptions. Read, write, disconnect and counter reset only
 * send a request, and UsbPod_UsbPodCompletedDevice handles each reply and updates the form through
 * the Dispatcher. DatiCorretti copies the controls back into Det and must succeed before writing
 * or saving, while Sincronizza writes into the caller's channel list and raises
 * SincronizzaDispositivo.
 */
using FendeLia;
using TorvaVo.Cls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkSentinelInnova.xaml
    /// </summary>
    public partial class FrmWlinkSentinelInnova : Window
    {
        /// <summary>
        /// Set to true in every constructor only after InitializeComponent, so the slider handlers
        /// ignore value changes raised while the XAML is still being built.
        /// </summary>
        private bool FormLoaded = false;

        /// <summary>
        /// The constructors taking a list store the caller's list object, so the DeviceType,
        /// Address and Index written in BtSincronizza_Click change the caller's entries directly.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new();
        /// <summary>
        /// When not null the form edits a detector that is already known: its channel is
        /// preselected, RigeneraSincronizzaNuovo locks the identity fields, and EnableButtons
        /// leaves the read and disconnect buttons alone.
        /// </summary>
        public ClsInfoCanale DeviceRead = null;

        /// <summary>
        /// Default type, replaced by deviceRead.DeviceType, by byte 2 of the info header in
        /// SetInfoData, and written as the DeviceType of the channel on synchronisation.
        /// </summary>
        public ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.SENTINEL_I_WLINK;
        public PrgWlinkSentinelInnova Det = null;
        /// <summary>
        /// Firmware major and revision, replaced by bytes 3 and 4 of the info header; with Fw 5 and
        /// Rev 3 the status list shows "Versione: 5.03" because the revision is padded to two
        /// digits.
        /// </summary>
        private int Fw = 5;
        private int Rev = 0;

        /// <summary>
        /// Parallel to WlinkCodes, with 26 entries each: the combo item at index i shows
        /// WlinkLetter[i] followed by WlinkCodes[i], so SetComboWlinkId and DatiCorretti convert
        /// between combo index and code by position alone.
        /// </summary>
        readonly string[] WlinkLetter = { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        readonly ushort[] WlinkCodes = { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

        /// <summary>
        /// Set only by the byte[] constructor; it disables the identity, channel, router and pod
        /// controls and shows Salva instead of Leggi, Scrivi and Disconnetti.
        /// </summary>
        private bool FROM_LAN = false;
        /// <summary>
        /// Set to true by BtSalva_Click only after DatiCorretti succeeds, so a caller can tell
        /// whether Det holds edited values.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC = false;
        /// <summary>
        /// Radio ID passed to every pod command. It starts as the pod's own system ID, is replaced
        /// by DeviceRead.RadioIdInUse or by the ID reported after a read, and returns to the pod ID
        /// after a disconnect reply.
        /// </summary>
        ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;


        /// <summary>
        /// Mode for a new detector: DeviceRead stays null, so InitFormData preselects the first
        /// free channel and the identity fields stay editable.
        /// </summary>
        public FrmWlinkSentinelInnova(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            Det = new PrgWlinkSentinelInnova(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Mode for a detector that has already been read: it takes the radio ID, device type and
        /// programming from deviceRead and fills the status list from its DetectorInfo header
        /// before the window loads.
        /// </summary>
        public FrmWlinkSentinelInnova(ref List<ClsInfoCanale> lstCanali, ClsInfoCanale deviceRead)
        {
            InitializeComponent();

            Det = new PrgWlinkSentinelInnova(null);
            FormLoaded = true;

            ClsApplication.usbPod.InitUsbPodLibrary();

            LstCanaliCaricati = lstCanali;
            DeviceRead = deviceRead;
            IdInUse = DeviceRead.RadioIdInUse;
            Device = (ClsApplication.enumPeriferiche)deviceRead.DeviceType;
            Det.SetProgramming(deviceRead.Programming, false);
            SetInfoData(deviceRead.DetectorInfo);
        }

        /// <summary>
        /// LAN mode: the channel list is empty and DeviceRead stays null, so InitFormData skips the
        /// channel combo and the form is filled only from the received bytes.
        /// </summary>
        public FrmWlinkSentinelInnova(byte[] programmingFromLan)
        {
            InitializeComponent();

            Det = new PrgWlinkSentinelInnova(null);
            FormLoaded = true;
            LstCanaliCaricati = new List<ClsInfoCanale>();
            Det.SetProgramming(programmingFromLan, true);
            FROM_LAN = true;
        }

        /// <summary>
        /// The order matters: the combos must be filled before SetDataFromProgramming selects
        /// indexes in them, SetComboExtender must follow so the router chain reflects the loaded
        /// routers, and RigeneraSincronizzaNuovo runs last because it can trigger Rigenera and
        /// Sincronizza, which read the filled controls.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.InitUsbPodLibrary();
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            SetComboExtender();

            RigeneraSincronizzaNuovo();

            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink;

            ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// usbPod is reached through ClsApplication and outlives this window, so without these
        /// removals a closed form would keep handling pod replies.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        private void InitFormData()
        {
            if (FROM_LAN == false)
            {
                //Carica la lista dei canali occupati
                ComboCanale.Items.Clear();
                foreach (ClsInfoCanale item in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(item.Name);
                }

                if (DeviceRead != null)
                    ComboCanale.SelectedIndex = DeviceRead.Index;
                else
                {
                    //seleziona il primo canale libero, il primo indirizzo dispnibile lasciato libero per la PTUBG
                    ComboCanale.SelectedIndex = 0;
                    // A channel is free when DeviceType and Address are both 0, and the first
                    // NumIplus * 10 indexes are skipped because they belong to IPlus units; with
                    // NumIplus 2 the search starts at Index 20, and if nothing matches Pos is -1
                    // and index 0 stays selected.
                    int Pos = LstCanaliCaricati.FindIndex(x => x.DeviceType == 0 && x.Address == 0 && x.Index >= ClsApplication.NumIplus * 10);
                    if (Pos >= 0 && Pos <= ComboCanale.Items.Count)
                        ComboCanale.SelectedIndex = Pos;
                }
            }

            ComboIdWlink.Items.Clear();
            // Item i of the combo is built from letter i and code i, so the combo index and the
            // array index are the same number.
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem cbi = new()
                {
                    Content = new Label() { Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]) },
                    FontFamily = new System.Windows.Media.FontFamily("Calibri"),
                    FontSize = 20,
                    FontWeight = FontWeights.Bold
                };

                ComboIdWlink.Items.Add(cbi);
            }

            ComboRouter1.Items.Clear();
            ComboRouter2.Items.Clear();
            ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear();
            ComboRouter5.Items.Clear();
            ComboRouter6.Items.Clear();

            // Index 0 of each router combo means no extender; index i then stands for extender i
            // at address i + 15, for example index 1 is "Wlink Extender 1 | Ind. 16".
            ComboRouter1.Items.Add("-");
            ComboRouter2.Items.Add("-");
            ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-");
            ComboRouter5.Items.Add("-");
            ComboRouter6.Items.Add("-");

            // The displayed address i + 16 for extender i + 1 matches the -15 in
            // SetDataFromProgramming and the +15 in DatiCorretti; all three must change together.
            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }

            // In LAN mode these controls stay disabled because SetComboExtender returns early in
            // that mode and does not re-enable the routers.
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


        /// <summary>
        /// Each router combo is enabled only while every combo before it holds an extender, so the
        /// chain has to be filled in order; with Router1 set and Router2 on "-", Router3 to Router6
        /// are disabled even if they still show a selection.
        /// </summary>
        private void SetComboExtender()
        {
            if (FROM_LAN)
                return;
            ComboRouter2.IsEnabled = (ComboRouter1.SelectedIndex > 0);
            ComboRouter3.IsEnabled = ((ComboRouter2.SelectedIndex > 0) && (ComboRouter1.SelectedIndex > 0));
            ComboRouter4.IsEnabled = ((ComboRouter3.SelectedIndex > 0) && (ComboRouter2.SelectedIndex > 0) && (ComboRouter1.SelectedIndex > 0));
            ComboRouter5.IsEnabled = ((ComboRouter4.SelectedIndex > 0) && (ComboRouter3.SelectedIndex > 0) && (ComboRouter2.SelectedIndex > 0) && (ComboRouter1.SelectedIndex > 0));
            ComboRouter6.IsEnabled = ((ComboRouter5.SelectedIndex > 0) && (ComboRouter4.SelectedIndex > 0) && (ComboRouter3.SelectedIndex > 0) && (ComboRouter2.SelectedIndex > 0) && (ComboRouter1.SelectedIndex > 0));
        }

        /// <summary>
        /// A linear search over WlinkCodes: a known code selects its index, while an unknown value
        /// such as 1234 clears the selection and shows "1234" as text, which DatiCorretti later
        /// reads back when SelectedIndex is -1.
        /// </summary>
        private void SetComboWlinkId(ushort Value)
        {
            int Pos = -1;
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                if (WlinkCodes[i] == Value)
                {
                    Pos = i;
                    break;
                }
            }

            if (Pos != -1)
                ComboIdWlink.SelectedIndex = Pos;
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Decodes the info header in little-endian order: byte 2 type, 3 and 4 version, 5 slot
        /// bits, 8-9 voltage in mV, 10-11 temperature, then four 32-bit counters at 12, 16, 20, 24
        /// and 28, and battery percentage at byte 38. A null buffer changes nothing, and a shorter
        /// buffer than 39 bytes throws.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null)
                return;

            Device = (ClsApplication.enumPeriferiche)buf[2];
            Fw = buf[3];
            Rev = buf[4];

            string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');
            byte Slot = buf[5];
            // Low byte first: buf[8] 0xB8 and buf[9] 0x0B give 0x0BB8 = 3000, shown as "3 V" after
            // the division by 1000.
            ushort Voltage = (ushort)((buf[9] << 8) | buf[8]);
            ushort Temp = (ushort)((buf[11] << 8) | buf[10]);
            // Days are whole days from integer division, so 50 hours shows as 2 days.
            uint OreLavoro = (uint)(buf[15] << 24 | buf[14] << 16 | buf[13] << 8 | buf[12]);
            uint GiorniLavoro = OreLavoro / 24;
            uint ComunicazioniInviate = (uint)(buf[19] << 24 | buf[18] << 16 | buf[17] << 8 | buf[16]);
            uint ComunicazioniNonConfermate = (uint)(buf[23] << 24 | buf[22] << 16 | buf[21] << 8 | buf[20]);
            uint AllarmiConfermati = (uint)(buf[27] << 24 | buf[26] << 16 | buf[25] << 8 | buf[24]);
            uint AllarmiSoloIr = (uint)(buf[31] << 24 | buf[30] << 16 | buf[29] << 8 | buf[28]);
            byte BatteryCharge = 0;
            // Bytes 32 to 37 are read and discarded; byte 38 is the battery charge, and a value of
            // 0 leaves the percentage line out.
            byte Pos = 32;
            if (Pos > 0)
            {
                _ = buf[Pos++];
                _ = buf[Pos++];
                _ = buf[Pos++];
                _ = buf[Pos++];
                _ = buf[Pos++];
                _ = buf[Pos++];
                BatteryCharge = buf[Pos++];
            }

            // Invoke runs the update on the UI thread and waits for it, so the same method works
            // from the constructor and from the pod completion handler.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetForm();
                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + version);
                ListBoxStato.Items.Add("Batteria: " + ((float)((float)Voltage / (float)1000)).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + Temp + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + OreLavoro);
                ListBoxStato.Items.Add("Giorni di erogazione: " + GiorniLavoro);
                if (BatteryCharge > 0)
                    ListBoxStato.Items.Add("Livello batteria: " + BatteryCharge + " %");

                string Slot1 = "-";
                string Slot2 = "-";
                // Bit 0 marks an RF port in slot 1 and bit 1 picks band 8 over band 4; bits 2 and
                // 3 do the same for slot 2. For example Slot 0x07 gives slot 1 "banda 8" and slot
                // 2 "banda 4".
                if ((Slot & 0x01) != 0)
                {
                    if ((Slot & 0x02) != 0)
                        Slot1 = "banda 8";
                    else
                        Slot1 = "banda 4";
                }
                if ((Slot & 0x04) != 0)
                {
                    if ((Slot & 0x08) != 0)
                        Slot2 = "banda 8";
                    else
                        Slot2 = "banda 4";
                }
                ListBoxStato.Items.Add("RFPort slot 1: " + Slot1);
                ListBoxStato.Items.Add("RFPort slot 2: " + Slot2);

                TxtComunicazioniInviate.Text = ComunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = ComunicazioniNonConfermate.ToString();
                TxtRilevazioniConfermate.Text = AllarmiConfermati.ToString();
                TxtRilevazioniInfrarosso.Text = AllarmiSoloIr.ToString();

            });
        }

        /// <summary>
        /// Copies Det into the controls and is the inverse of DatiCorretti, so every bit and offset
        /// used here must match the one used there.
        /// </summary>
        private void SetDataFromProgramming()
        {
            SetComboWlinkId(Det.IdSistema);
            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();

            //Se arriva da codice QR o cerca nella lista il dispositivo letto ed imposta i dati
            ClsInfoCanale _tmp = LstCanaliCaricati.Find(x => x.Address == Det.IdPeriferica);
            // Only for a form without DeviceRead, the channel whose Address equals the peripheral
            // ID replaces the free channel chosen in InitFormData; _tmp.Index is used as a combo
            // index, so list position and Index must agree.
            if (_tmp != null && DeviceRead == null)
                ComboCanale.SelectedIndex = _tmp.Index;

            SliderInfrarosso.Value = Det.Sensibilita_ir;
            SliderMicroonda.Value = Det.Sensibilita_mw;
            TxtInfrarosso.Text = SliderInfrarosso.Value.ToString();
            TxtMicroonda.Text = SliderMicroonda.Value.ToString();
            TxtSupervisione.Text = Det.Supervisione.ToString();
            TxtRisparmioBatteria.Text = Det.RisparmioBatteria.ToString();
            TxtContatoreImpulsiAllarme.Text = Det.AlarmPulseCounter.ToString();
            TxtIntegrazioneImpulsiAllarme.Text = Det.AlarmPulseIntegrator.ToString();
            TxtGruppi.Text = ClsApplication.GetGruppiString(Det.Gruppi);

            // Accelerometer flags: bit 0 enable, bit 1 anti-removal, bit 2 active with the system
            // armed, the same bits DatiCorretti builds in _mems_flag.
            ChkAccelerometro.IsChecked = (Det.Mems_Flags & 0x01) != 0;
            ChkAntirimozione.IsChecked = (Det.Mems_Flags & 0x02) != 0;
            ChkAccelerometroSistemaAcceso.IsChecked = (Det.Mems_Flags & 0x04) != 0;

            SliderAccelerometro.Value = Det.Mems_Sensibilita;
            TxtAccelerometro.Text = SliderAccelerometro.Value.ToString();

            TxtImpulsi.Text = Det.Mems_Impulsi.ToString();
            TxtIntegrazione.Text = Det.Mems_Integrazione.ToString();
            TxtRisparmioBatteriaAccelerometro.Text = Det.Mems_RisparmioBatteria.ToString();

            // Each checkbox mirrors one bit of Det.Flags, and DatiCorretti sets the same bits, so
            // adding or moving a flag means changing both places.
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
            ChkMduLowGain.IsChecked = (Det.Flags & 0x4000) != 0;
            ChkSoloMode.IsChecked = (Det.Flags & 0x0001) != 0;

            // FormLoaded is already true here, so setting Min fires SliderMin_ValueChanged, which
            // moves Max by one if the two values coincide, before Max is then set from Det.
            SliderMin.Value = Det.MinDistance;
            LbMin.Content = "Min: " + Det.MinDistance;
            SliderMax.Value = Det.MaxDistance;
            LbMax.Content = "Max: " + Det.MaxDistance;

            //Menu Router (posizione del dispositivo nella catena)
            if (Det.Routers[0] == 0)
                ComboRouter1.SelectedIndex = 0;
            else
                ComboRouter1.SelectedIndex = Det.Routers[0] - 15;

            // A router byte of 0 selects "-" at index 0; an address such as 17 selects index 2 (17
            // - 15), the "Wlink Extender 2 | Ind. 17" item.
            if (Det.Routers[1] == 0)
                ComboRouter2.SelectedIndex = 0;
            else
                ComboRouter2.SelectedIndex = Det.Routers[1] - 15;

            if (Det.Routers[2] == 0)
                ComboRouter3.SelectedIndex = 0;
            else
                ComboRouter3.SelectedIndex = Det.Routers[2] - 15;

            if (Det.Routers[3] == 0)
                ComboRouter4.SelectedIndex = 0;
            else
                ComboRouter4.SelectedIndex = Det.Routers[3] - 15;

            if (Det.Routers[4] == 0)
                ComboRouter5.SelectedIndex = 0;
            else
                ComboRouter5.SelectedIndex = Det.Routers[4] - 15;

            if (Det.Routers[5] == 0)
                ComboRouter6.SelectedIndex = 0;
            else
                ComboRouter6.SelectedIndex = Det.Routers[5] - 15;

            //Leggi direttamente dalla programmazione
            if (!FROM_LAN)
            {
                // The protocol name comes from byte 46 of the serialised programming, and the
                // label is shown only when WlinkProtocol is not 0; in LAN mode the label is left
                // untouched.
                LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(Det.GetProgramming(false)[46]);
                if (Det.WlinkProtocol != 0)
                    LbWlinkProtocol.Visibility = Visibility.Visible;
                else
                    LbWlinkProtocol.Visibility = Visibility.Hidden;
            }
        }

        private void SelezionaComboCanale(ushort idPeriferica)
        {
            ClsInfoCanale _tmp = LstCanaliCaricati.Find(x => x.Address == idPeriferica);
            if (_tmp != null)
                ComboCanale.SelectedItem = _tmp;
        }

        /// <summary>
        /// Validates the fields in order and returns false with a message at the first bad one;
        /// fields checked before that have already been written into Det, so Det can be partly
        /// updated after a failure.
        /// </summary>
        public bool DatiCorretti()
        {
            // Index -1 means the user typed an ID that is not in the table, and it is accepted
            // only in 1000-65535; otherwise the code is taken from WlinkCodes by position.
            if (ComboIdWlink.SelectedIndex == -1)
            {
                if (ClsApplication.CheckValueLimits(ComboIdWlink.Text, 1000, 65535))
                    Det.IdSistema = Convert.ToUInt16(ComboIdWlink.Text);
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]");
                    return false;
                }
            }
            else
                Det.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];

            // The range 512-65535 is the same one BtRigenera_Click draws from and
            // BtSincronizza_Click checks.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);

            // The casts drop any fraction of the slider values.
            Det.Sensibilita_ir = (byte)SliderInfrarosso.Value;
            Det.Sensibilita_mw = (byte)SliderMicroonda.Value;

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

            // The counter accepts 0-10 and the integration time 0-30 (minutes, as the message
            // says), unlike the 0-255 byte ranges of the other fields.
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

            // Both flag words start from zero, so an unchecked box clears its bit and any bit of
            // Det.Flags that has no checkbox, such as 0x8000, is cleared on save.
            ushort _flag = 0;
            byte _mems_flag = 0;
            if (ChkInibizioneTotale.IsChecked == true)
                _flag |= 0x0010;
            if (ChkInibizioneMicroonda.IsChecked == true)
                _flag |= 0x0020;
            if (ChkDoppioImpulso.IsChecked == true)
                _flag |= 0x2000;
            if (ChkTamperEscluso.IsChecked == true)
                _flag |= 0x0008;
            if (ChkLedAccesiAllarme.IsChecked == true)
                _flag |= 0x0002;
            if (ChkLedBatteriaScarica.IsChecked == true)
                _flag |= 0x0004;
            if (ChkLedTxRx.IsChecked == true)
                _flag |= 0x0080;
            if (ChkAutoripristino.IsChecked == true)
                _flag |= 0x0040;
            if (ChkAntimask.IsChecked == true)
                _flag |= 0x0100;
            if (ChkAntimaskSistemaAcceso.IsChecked == true)
                _flag |= 0x0200;
            if (ChkAttivazioneSingoloInfrarosso.IsChecked == true)
                _flag |= 0x0400;
            if (ChkHotClimate.IsChecked == true)
                _flag |= 0x0800;
            if (ChkAllarmeDiretto.IsChecked == true)
                _flag |= 0x1000;
            if (ChkMduLowGain.IsChecked == true)
                _flag |= 0x4000;
            if (ChkSoloMode.IsChecked == true)
                _flag |= 0x0001;   

            if (ChkAccelerometro.IsChecked == true)
                _mems_flag |= 0x01;
            if (ChkAntirimozione.IsChecked == true)
                _mems_flag |= 0x02;
            if (ChkAccelerometroSistemaAcceso.IsChecked == true)
                _mems_flag |= 0x04;

            Det.Flags = _flag;
            Det.Mems_Flags = _mems_flag;

            Det.MinDistance = (byte)SliderMin.Value;
            Det.MaxDistance = (byte)SliderMax.Value;

            // The combo index plus 15 gives the extender address, and any router after an empty
            // slot is stored as 0 even if it shows a selection: Router1 extender 1, Router2 "-"
            // and Router3 extender 3 give 16, 0, 0, 0, 0, 0.
            if (ComboRouter1.SelectedIndex == 0)
                Det.Routers[0] = 0;
            else
                Det.Routers[0] = (byte)(ComboRouter1.SelectedIndex + 15);

            if (ComboRouter2.SelectedIndex == 0 || Det.Routers[0] == 0)
                Det.Routers[1] = 0;
            else
                Det.Routers[1] = (byte)(ComboRouter2.SelectedIndex + 15);

            if (ComboRouter3.SelectedIndex == 0 || Det.Routers[1] == 0)
                Det.Routers[2] = 0;
            else
                Det.Routers[2] = (byte)(ComboRouter3.SelectedIndex + 15);

            if (ComboRouter4.SelectedIndex == 0 || Det.Routers[2] == 0)
                Det.Routers[3] = 0;
            else
                Det.Routers[3] = (byte)(ComboRouter4.SelectedIndex + 15);

            if (ComboRouter5.SelectedIndex == 0 || Det.Routers[3] == 0)
                Det.Routers[4] = 0;
            else
                Det.Routers[4] = (byte)(ComboRouter5.SelectedIndex + 15);

            if (ComboRouter6.SelectedIndex == 0 || Det.Routers[4] == 0)
                Det.Routers[5] = 0;
            else
                Det.Routers[5] = (byte)(ComboRouter6.SelectedIndex + 15);

            return true;
        }

        /// <summary>
        /// Scrivi is always toggled, while Leggi and Disconnetti are touched only for a form
        /// without DeviceRead, since a known detector keeps them hidden through SetButtons.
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
        /// Controlla se siamo in modalità nuovo dispositivo e quindi rigenera e sincronizza il dispositivo
        /// </summary>
        public void RigeneraSincronizzaNuovo()
        {
            // For a known detector only Scrivi is shown and the identity and channel fields are
            // locked so the stored channel data stays consistent with the device.
            if (DeviceRead != null)
            {
                SetButtons(false, true, false);

                //Blocca tutti i dati modificabili per evitare incoerenze nel database
                BtRigenera.IsEnabled = false;
                BtSincronizza.IsEnabled = false;
                ComboIdWlink.IsEnabled = false;
                ComboCanale.IsEnabled = false;
                TxtIdPeriferica.IsEnabled = false;

                // Rigenera must come before Sincronizza because synchronisation reads the new
                // peripheral ID from TxtIdPeriferica.
                if (DeviceRead.IsNewDetector)
                {
                    //Genera nuovi dati e sincronizza la periferica
                    BtRigenera_Click(null, null);
                    BtSincronizza_Click(null, null);
                }
            }
            else if (!FROM_LAN)
            {
                // Manual mode re-enables the identity controls; in LAN mode they stay disabled as
                // InitFormData left them.
                BtRigenera.IsEnabled = true;
                BtSincronizza.IsEnabled = true;
                ComboIdWlink.IsEnabled = true;
                ComboCanale.IsEnabled = true;
                TxtIdPeriferica.IsEnabled = true;
            }
        }

        /// <summary>
        /// Hidden rather than collapsed, so the layout keeps its place; Invoke lets this run from
        /// the pod completion handler.
        /// </summary>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (leggi)
                    BtLeggi.Visibility = Visibility.Visible;
                else
                    BtLeggi.Visibility = Visibility.Hidden;
                if (scrivi)
                    BtScrivi.Visibility = Visibility.Visible;
                else
                    BtScrivi.Visibility = Visibility.Hidden;
                if (disconnetti)
                    BtDisconnetti.Visibility = Visibility.Visible;
                else
                    BtDisconnetti.Visibility = Visibility.Hidden;
            });
        }

        #region "Control Box"
        /// <summary>
        /// Works only in LAN mode and does not close the window: it validates and sets
        /// NEW_PROGRAMMING_FROM_PC for the caller to check.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!FROM_LAN)
                return;

            if (DatiCorretti())
                NEW_PROGRAMMING_FROM_PC = true;
        }

        /// <summary>
        /// Only sends the read request; the buttons stay disabled until
        /// UsbPod_UsbPodCompletedDevice re-enables them on the reply.
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
        }

        /// <summary>
        /// Validation runs first so Det holds the form values before GetProgramming serialises them
        /// for the write.
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            if (DatiCorretti() == false)
                return;

            EnableButtons(false);
            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming(false));
        }

        /// <summary>
        /// The reply to this command makes the completion handler reset IdInUse to the pod's own
        /// system ID.
        /// </summary>
        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        /// <summary>
        /// On OK only the label is refreshed; IdInUse keeps its current value until a read or a
        /// disconnect changes it.
        /// </summary>
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod frm = new();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink;
            }
        }

        #endregion

        #region "Eventi bottoni form"
        /// <summary>
        /// Next has an exclusive upper bound, so the new ID falls in 512-65534.
        /// </summary>
        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            TxtIdPeriferica.Text = Convert.ToString(new Random().Next(512, 65535));
        }

        /// <summary>
        /// Evento che richiede la sincronizzazione dei dati di periferica.
        /// Nel progetto principale verrà aperta la maschera main che contiene il dettaglio del controllo centrale
        /// </summary>
        public event EventHandler SincronizzaDispositivo;
        /// <summary>
        /// Assigns the detector to the selected channel of the caller's list and raises
        /// SincronizzaDispositivo with that channel entry as sender.
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null)
                return;

            //La periferica deve utilizzare lo stesso ID sistema del pod di programmazione
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }
            ushort idPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            // The system ID comes from the application site code and is only shown in the combo
            // here; DatiCorretti copies it into Det.IdSistema later.
            ushort idSistema = ClsApplication.PrgWlinkSiteCode;
            int MaxInd = ClsApplication.NumIplus * 10;
            int IndexSel = ComboCanale.SelectedIndex;

            // Indexes below NumIplus * 10 are reserved for IPlus units; with NumIplus 3, channels
            // 0-29 are rejected.
            if (IndexSel < MaxInd)
            {
                //Il canale sarà occupato da una periferica IPLUS impossibile associare
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // A free channel is overwritten at once, while an occupied one needs confirmation in a
            // dialog whose default is Cancel; both paths write the same three fields into the
            // shared list entry.
            if (LstCanaliCaricati[IndexSel].DeviceType == 0x00 && LstCanaliCaricati[IndexSel].Address == 0)
            {
                //Canale libero
                SetComboWlinkId(idSistema);
                LstCanaliCaricati[IndexSel].DeviceType = (byte)Device;
                LstCanaliCaricati[IndexSel].Address = idPeriferica;
                LstCanaliCaricati[IndexSel].Index = IndexSel;
                
                //Invia evento sincronizza periferica
                SincronizzaDispositivo.Invoke(LstCanaliCaricati[IndexSel], EventArgs.Empty);
            }
            else if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
            {
                //Sovrascrive con il nuovo dato
                SetComboWlinkId(idSistema);
                LstCanaliCaricati[IndexSel].DeviceType = (byte)Device;
                LstCanaliCaricati[IndexSel].Address = idPeriferica;
                LstCanaliCaricati[IndexSel].Index = IndexSel;
                
                //Invia evento sincronizza periferica
                SincronizzaDispositivo.Invoke(LstCanaliCaricati[IndexSel], EventArgs.Empty);
            }
        }
        #endregion

        #region "USB pod events"
        /// <summary>
        /// Accepts only device type code 90; every other type is reported as the wrong device.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == 90)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Runs for every pod reply. It always hides the progress and re-enables the buttons, then
        /// checks, in this order, the error code, disconnect, counter reset, device type, read and
        /// write; so disconnect and reset replies are never checked for the device type.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            EnableButtons(true);
            UsbPod.ClsUsbPod.UsbPodCmdData data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;

            if (data.Error != (byte)UsbPod.ClsUsbPod.EnumUsbPodError.NO_ERR)
            {
                //Arriviamo dalla aperture delle connessioni
                _ = ((UsbPod.ClsUsbPod.EnumUsbPodError)data.Error).ToString().Replace("_", " ");
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + data.Error + ")", true);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ListBoxStato.Items.Clear();
                });
            }
            else if (data.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
            {
                IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                ClsApplication.ShowMessage("Disconnessione inviata");
            }
            else if (data.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_RESET_COUNTER)
            {
                //Reset dei contatori
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    TxtRilevazioniConfermate.Text = "0";
                    TxtRilevazioniInfrarosso.Text = "0";
                    ClsApplication.ShowMessage("Reset contatori eseguito");
                });
            }
            else if (PerifericaCorretta(data.TipoPeriferica) == false)
            {
                ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    BtScrivi.IsEnabled = false;
                    BtDisconnetti.IsEnabled = false;
                    BtRigenera.IsEnabled = false;
                    BtSincronizza.IsEnabled = false;
                });
            }
            else if (data.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
            {
                // A read without data shows a message and stops here, after the buttons have
                // already been re-enabled above.
                if (data.BufferReceived == null)
                {
                    ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }

                if (data.CommunicationHeader != null)
                {
                    SetInfoData(data.CommunicationHeader);
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    BtScrivi.IsEnabled = true;
                    BtDisconnetti.IsEnabled = true;
                    BtRigenera.IsEnabled = true;
                    BtSincronizza.IsEnabled = true;
                });

                // After a read only Scrivi and Disconnetti are shown, and later commands use the
                // radio ID reported by the device before its programming is loaded into Det and
                // the form.
                SetButtons(false, true, true);
                IdInUse = data.IdInUse;
                Det.SetProgramming(data.BufferReceived, false);
                //Carica la schermata
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SetDataFromProgramming();
                });
            }
            else if (data.LastCommand == (byte)UsbPod.ClsUsbPod.UsbPodCommands.CMD_WLINK_WRITE_CONFIGURATION)
            {
                // After a write Leggi comes back and Scrivi is hidden, so the device has to be
                // read again before another write.
                SetButtons(true, false, true);
            }
        }

        /// <summary>
        /// Shows the progress for each progress event; it is hidden again on connect, disconnect
        /// and completion.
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

        #region "Eventi sui contrlli di form"
        /// <summary>
        /// The three slider handlers copy the value, truncated to int, into their text boxes.
        /// </summary>
        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false)
                return;
            TxtInfrarosso.Text = ((int)e.NewValue).ToString();
        }

        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false)
                return;
            TxtMicroonda.Text = ((int)e.NewValue).ToString();
        }

        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false)
                return;
            TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// On OK the groups go straight into Det.Gruppi; DatiCorretti does not read TxtGruppi.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Det == null)
                return;

            FrmSelezioneGruppi frm = new(Det.Gruppi);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                Det.Gruppi = frm.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi);
            }
        }


        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetComboExtender();
        }


        /// <summary>
        /// Keeps the two distances different: moving Min to 40 while Max is 40 pushes Max to 41,
        /// and the Max handler then sees 40 and 41 and changes nothing more.
        /// </summary>
        private void SliderMin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false)
                return;
            LbMin.Content = "Min: " + ((byte)SliderMin.Value).ToString();

            //se le distanze sono uguali forzale una diversa
            if ((byte)SliderMin.Value == (byte)SliderMax.Value)
                SliderMax.Value++;
        }

        /// <summary>
        /// The mirror rule of SliderMin_ValueChanged: when Max reaches Min, Min is moved down by
        /// one.
        /// </summary>
        private void SliderMax_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false)
                return;
            LbMax.Content = "Max: " + ((byte)SliderMax.Value).ToString();

            //se le distanze sono uguali forzale una diversa
            if ((byte)SliderMin.Value == (byte)SliderMax.Value)
                SliderMin.Value--;
        }

        /// <summary>
        /// The completion handler zeroes the four counter text boxes when the reset reply arrives.
        /// </summary>
        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
        #endregion        
    }
}
