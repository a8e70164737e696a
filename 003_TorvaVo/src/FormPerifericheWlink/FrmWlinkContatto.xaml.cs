/*
 * Lets the user view and edit the programming of a Wlink radio detector, either talking to it
 * through the shared USB pod or editing a programming buffer received over LAN. Det holds the
 * programming. SetDataFromProgramming copies it into the controls, and DatiCorretti validates the
 * controls and writes them back into Det before Write or Save. Pod commands run asynchronously:
 * their results arrive in UsbPod_UsbPodCompletedDevice, which can load a received buffer into Det
 * and refresh the form. Synchronising writes the device into an entry of the caller's channel list
 * and raises SincronizzaDispositivo. The pod handlers are attached in Window_Loaded and detached
 * in Window_Closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TorvaVo.Cls;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkContatto.xaml
    /// </summary>
    public partial class FrmWlinkContatto : Window
    {
        /// <summary>
        /// Command codes compared with _Data.LastCommand in UsbPod_UsbPodCompletedDevice to tell
        /// which pod operation has just completed; 166 and 167 are handled there before the device
        /// type check, 161 and 162 after it.
        /// </summary>
        private const byte CMD_INIT_RADIO_DEVICE_WLINK = 161;
        private const byte CMD_INIT_NETWORK_UPDATED_DEVICE_WLINK = 162;
        private const byte CMD_DISCONNECT_RADIO_DEVICE_WLINK = 166;
        private const byte CMD_RESET_COUNTER_RADIO_DEVICE_WLINK = 167;

        /// <summary>
        /// Set only after InitializeComponent in every constructor, so slider value changes raised
        /// while the XAML builds the controls are ignored by SliderAccelerometro_ValueChanged.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// Decides which controls SetForm enables and what bit 0x40 of Inputs means in
        /// SetDataFromProgramming and DatiCorretti; replaced by the read channel's type and again
        /// by byte 2 of any status header passed to SetInfoData.
        /// </summary>
        public ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.FULLDOOR;
        /// <summary>
        /// Raised by BtSincronizza_Click with the updated channel entry as sender; it is invoked
        /// directly, so a handler has to be attached before synchronising.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;
        /// <summary>
        /// Firmware version and revision used by SetForm for the MINIDOOR temperature alarm check;
        /// the defaults hold until SetInfoData reads bytes 3 and 4 of a header.
        /// </summary>
        private int Fw = 5, Rev = 0;

        /// <summary>
        /// Parallel to WlinkCodes by index: combo item i shows WlinkLetter[i] followed by
        /// WlinkCodes[i], so the first item reads "A - 6795"; both arrays must keep the same length
        /// and order.
        /// </summary>
        private string[] WlinkLetter = { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        /// <summary>
        /// Preset system IDs: SetComboWlinkId maps a code to its combo index and DatiCorretti maps
        /// the selected index back to the code.
        /// </summary>
        private UInt16[] WlinkCodes = { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

        /// <summary>
        /// The constructors that take a list keep the caller's list object, so the entries changed
        /// in BtSincronizza_Click are the caller's; combo position i is list position i.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();

        /// <summary>
        /// Non-null when the form is opened for a channel already read: identity controls are then
        /// locked, its Index selects the channel, and EnableButtons leaves Read and Disconnect
        /// untouched.
        /// </summary>
        public ClsInfoCanale DeviceRead = null;
        public FendeLia.PrgWlinkContatti Det = null;
        /// <summary>
        /// Radio ID passed to every pod command; starts as the pod's system ID, becomes the read
        /// channel's ID or the ID returned by a successful read, and goes back to the pod ID after
        /// a disconnect.
        /// </summary>
        private UInt16 IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;

        /// <summary>
        /// True only when the byte-array constructor is used; it disables the radio controls and
        /// shows Save instead of Read, Write and Disconnect.
        /// </summary>
        private bool FROM_LAN = false;
        /// <summary>
        /// Set by BtSalva_Click once the form data validate, for the caller to read after the
        /// window closes; nothing here clears it.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC = false;

        /// <summary>
        /// Inizializza il form
        /// </summary>
        /// <param name="lstCanali">Elenco dei canali precedentemente caricati</param>
        public FrmWlinkContatto(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            // New channel with no device read yet: Det starts with its own defaults and Device
            // stays FULLDOOR.
            Det = new FendeLia.PrgWlinkContatti();
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Inizializza il form
        /// </summary>
        /// <param name="lstCanali">Elenco dei canali precedentemente caricati</param>
        /// <param name="deviceRead">Canale precedentemente letto</param>
        public FrmWlinkContatto(ref List<ClsInfoCanale> lstCanali, ClsInfoCanale deviceRead)
        {
            InitializeComponent();
            Det = new FendeLia.PrgWlinkContatti();
            FormLoaded = true;
            ClsApplication.usbPod.InitUsbPodLibrary();
            LstCanaliCaricati = lstCanali;
            DeviceRead = deviceRead;
            // Det and the status header are loaded here, before Window_Loaded fills the controls
            // from Det; a non-null header also replaces Device with its byte 2.
            IdInUse = DeviceRead.RadioIdInUse;
            Device = (ClsApplication.enumPeriferiche)deviceRead.DeviceType;
            Det.SetProgramming(deviceRead.Programming);
            SetInfoData(deviceRead.DetectorInfo);
        }

        /// <summary>
        /// LAN editing: the channel list stays empty because channel, ID and routing are not
        /// editable in this mode, and a null buffer leaves Det at its defaults.
        /// </summary>
        public FrmWlinkContatto(byte[] programmingFromLan)
        {
            InitializeComponent();
            Det = new FendeLia.PrgWlinkContatti();
            FormLoaded = true;

            LstCanaliCaricati = new List<ClsInfoCanale>();

            if (programmingFromLan != null)
            {
                Det.SetProgramming(programmingFromLan, true);
            }

            FROM_LAN = true;
        }

        /// <summary>
        /// Evento Load del container
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: the combos are filled before SetDataFromProgramming selects items in
            // them, SetForm runs once Device is final, and RigeneraSincronizzaNuovo comes last
            // since it may regenerate and synchronise using those selections.
            ClsApplication.usbPod.InitUsbPodLibrary();
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            RigeneraSincronizzaNuovo();
            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            // The pod is shared application state, so these handlers must be removed on closing or
            // the pod would keep calling into this window.
            ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected; ;
            ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// Evento Closing del container
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Detaches the same four handlers attached in Window_Loaded.
            ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected; ;
            ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;

            GC.Collect();
        }

        /// <summary>
        /// Inizializza il form
        /// </summary>
        private void InitFormData()
        {
            // Channel items are added in list order, so the combo index equals the list index that
            // BtSincronizza_Click uses.
            if (FROM_LAN == false)
            {
                ComboCanale.Items.Clear();
                foreach (ClsInfoCanale info in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(info.Name);
                }

                if (DeviceRead != null)
                {
                    ComboCanale.SelectedIndex = DeviceRead.Index;
                }
                else
                {
                    ComboCanale.SelectedIndex = 0;
                    // Without a read channel, picks the first free entry (type 0, address 0) at or
                    // after the reserved IPlus range; with NumIplus 2 the search starts at index
                    // 20, and if none is free selection stays on 0.
                    int index = LstCanaliCaricati.FindIndex(x => x.DeviceType == 0 && x.Address == 0 && x.Index >= (ClsApplication.NumIplus * 10));
                    if (index >= 0 && index <= ComboCanale.Items.Count)
                    {
                        ComboCanale.SelectedIndex = index;
                    }
                }
            }

            ComboIdWlink.Items.Clear();
            // Each item's content is the text "letter - code" built from the two parallel arrays.
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                Label label = new Label();
                string name = this.WlinkLetter[i] + System.Convert.ToString(WlinkCodes[i]);
                object context = name;
                label.Content = name;
                item.Content = context;
                this.ComboIdWlink.Items.Add(item);
            }

            ComboRouter1.Items.Clear(); ComboRouter2.Items.Clear(); ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear(); ComboRouter5.Items.Clear(); ComboRouter6.Items.Clear();

            // Item 0 "-" means no extender; item k shows extender k at address k + 15, e.g. item 1
            // is "Wlink Extender 1 | Ind. 16", matching the 0x0F offset used when loading and
            // saving Routers.
            ComboRouter1.Items.Add("-"); ComboRouter2.Items.Add("-"); ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-"); ComboRouter5.Items.Add("-"); ComboRouter6.Items.Add("-");
            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1) + " | Ind. " + (i + 16));
            }

            // In LAN mode identity, channel, routing and pod controls stay disabled for the life
            // of the form; SetComboExtender also returns early then.
            ComboIdWlink.IsEnabled = !FROM_LAN;
            ComboCanale.IsEnabled = !FROM_LAN;
            BtSincronizza.IsEnabled = !FROM_LAN; ;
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

        /// <summary>
        /// Imposta in base al detector selezionato le opzioni abilitate
        /// </summary>
        private void SetForm()
        {
            // Both MICRODOOR variants show the domotic checkboxes and cannot use magnetic
            // antimask, which the other devices can.
            if (Device == ClsApplication.enumPeriferiche.MICRODOOR || Device == ClsApplication.enumPeriferiche.MICRODOOR_SX)
            {
                ChkAntimaskMagnetico.IsEnabled = false;
                ChkContattoMagneticoDomotico.Visibility = Visibility.Visible;
                ChkC1Domotic.Visibility = Visibility.Visible;
                ChkC2Domotic.Visibility = Visibility.Visible;
                ChkC3Domotic.Visibility = Visibility.Visible;
                ChkC4Domotic.Visibility = Visibility.Visible;
            }
            else
            {
                ChkContattoMagneticoDomotico.Visibility = Visibility.Hidden;
                ChkC1Domotic.Visibility = Visibility.Hidden;
                ChkC2Domotic.Visibility = Visibility.Hidden;
                ChkC3Domotic.Visibility = Visibility.Hidden;
                ChkC4Domotic.Visibility = Visibility.Hidden;

                ChkAntimaskMagnetico.IsEnabled = true;
            }


            // MICRODOOR_SX has the accelerometer disabled here and DatiCorretti also skips its
            // fields for that device.
            if (Device == ClsApplication.enumPeriferiche.MICRODOOR_SX)
            {
                GridAccelerometro.IsEnabled = false;
            }
            else
            {
                GridAccelerometro.IsEnabled = true;
            }

            if (Device == ClsApplication.enumPeriferiche.FULLDOOR)
            {
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else if (Device == ClsApplication.enumPeriferiche.MINIDOOR && ClsApplication.IsFirmwareUpdated(this.Fw, this.Rev, 4, 0))
            {
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else
            {
                ChkAllarmeTemperatura.IsEnabled = false;
            }

            // Inputs C3 and C4 are shown only for MICRODOOR, not for MICRODOOR_SX.
            if (Device == ClsApplication.enumPeriferiche.MICRODOOR)
            {
                GridC3.Visibility = Visibility.Visible;
                GridC4.Visibility = Visibility.Visible;
            }
            else
            {
                GridC3.Visibility = Visibility.Hidden;
                GridC4.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Imposta le combos extender
        /// </summary>
        private void SetComboExtender()
        {
            // Each router combo is enabled only when all combos before it hold an extender, so the
            // route is built in order; with Router1 set and Router2 on "-", Router3 to Router6 are
            // disabled.
            if (FROM_LAN) return;
            ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;

            ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;

            ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;

            ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;

            ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        }

        private void SetComboWlinkId(UInt16 Value)
        {
            // An exact match selects the preset; any other value clears the selection and puts the
            // number in the editable text, e.g. 1234 becomes text "1234", which DatiCorretti then
            // parses because SelectedIndex is -1.
            int sel = -1;
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                if (WlinkCodes[i] == Value)
                {
                    sel = i;
                    break;
                }
            }

            if (sel != -1)
                ComboIdWlink.SelectedIndex = sel;
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = System.Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Decodes the status header: byte 2 device type, 3 and 4 version, 5 radio slots, 8-9
        /// voltage, 10-11 temperature, 12-15 hours, 16-19 sent and 20-23 unconfirmed messages, all
        /// little-endian; the buffer needs at least 35 bytes.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null) return;

            Device = (ClsApplication.enumPeriferiche)buf[2];

            Fw = buf[3];
            Rev = buf[4];
            // Revision is padded to two digits, so Fw 5 and Rev 3 display as "5.03".
            string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');

            byte Slot = buf[5];
            // Low byte first: byte 8 = 0xB8 and byte 9 = 0x0B give 3000, shown below as "3 V"
            // after dividing by 1000.
            UInt16 Voltaggio = System.Convert.ToUInt16(buf[9] << 8 | buf[8]);
            UInt16 Temperatura = System.Convert.ToUInt16(buf[11] << 8 | buf[10]);
            UInt32 OreLavoro = (UInt32)buf[15] << 24 | (UInt32)buf[14] << 16 | (UInt32)buf[13] << 8 | buf[12];
            UInt32 GiorniLavoro = OreLavoro / 24;

            UInt32 ComunicazioniInviate = (UInt32)buf[19] << 24 | (UInt32)buf[18] << 16 | (UInt32)buf[17] << 8 | buf[16];
            UInt32 ComunicazioniNonConfermate = (UInt32)buf[23] << 24 | (UInt32)buf[22] << 16 | (UInt32)buf[21] << 8 | buf[20];

            byte BatteryCharge = 0;
            // Bytes 24 to 33 are stepped over without being used, so the battery charge is read
            // from byte 34.
            byte index = 24;
            _ = buf[index++];
            _ = buf[index++];
            _ = buf[index++];
            _ = buf[index++];
            _ = buf[index++];
            _ = buf[index++];
            _ = buf[index++];
            _ = buf[index++];
            _ = buf[index++];
            _ = buf[index++];
            BatteryCharge = buf[index++];
            
            // Dispatcher.Invoke lets the same method run from the constructor and from the pod
            // completion handler; SetForm is repeated because Device may have changed.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetForm();
                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + version);
                ListBoxStato.Items.Add("Batteria: " + ((float)(Voltaggio / 1000.0)).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + Temperatura.ToString() + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + OreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + GiorniLavoro.ToString());
                // A charge of 0 is treated as not reported and the line is left out.
                if (BatteryCharge > 0)
                {
                    ListBoxStato.Items.Add("Livello batteria: " + BatteryCharge.ToString() + " %");
                }

                #region "Porte radio"
                string RFPort1, RFPort2;
                RFPort1 = "-";
                RFPort2 = "-";
                // Bit 0x01 marks slot 1 fitted and 0x02 chooses band 8 over band 4; bits 0x04 and
                // 0x08 do the same for slot 2, so Slot 0x07 gives slot 1 "banda 8" and slot 2
                // "banda 4".
                if ((Slot & 0x01) != 0)
                {
                    if ((Slot & 0x02) != 0)
                        RFPort1 = "banda 8";
                    else
                        RFPort1 = "banda 4";
                }
                if ((Slot & 0x04) != 0)
                {
                    if ((Slot & 0x08) != 0)
                        RFPort2 = "banda 8";
                    else
                        RFPort2 = "banda 4";
                }
                ListBoxStato.Items.Add("RFPort slot 1: " + RFPort1);
                ListBoxStato.Items.Add("RFPort slot 2: " + RFPort2);
                #endregion

                TxtComunicazioniInviate.Text = ComunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = ComunicazioniNonConfermate.ToString();
            }));
        }

        /// <summary>
        /// Imposta i dati provenienti dalla programmazione del periferica
        /// </summary>
        private void SetDataFromProgramming()
        {
            #region "Dati Wlink"
            // Inverse of DatiCorretti: every mask and offset used here must match the one used
            // there when writing Det back.
            SetComboWlinkId(Det.IdSistema);
            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();
            if (LstCanaliCaricati != null && LstCanaliCaricati.Count > 0)
            {
                // The channel is matched by address only when no read channel was given, since the
                // constructor already selected that one.
                ClsInfoCanale canale = LstCanaliCaricati.Find(x => x.Address == Det.IdPeriferica);
                if (canale != null && DeviceRead == null)
                {
                    //Se è passato un canale è già stato impostato il canale in base a quello in memoria
                    ComboCanale.SelectedIndex = canale.Index;
                }
            }
            #endregion

            TxtSupervisione.Text = Det.Supervisione.ToString();
            TxtRisparmioBatteria.Text = Det.Magnetico_RisparmioBatteria.ToString();
            TxtGruppi.Text = ClsApplication.GetGruppiString(Det.Gruppi);

            // Inputs bits: 0x01 magnetic contact, 0x02 C1, 0x04 C2, 0x10 accelerometer, 0x20
            // tamper; 0x40 and 0x80 are handled below.
            ChkContattoMagnetico.IsChecked = (Det.Inputs & 0x01) != 0;
            ChkTamper.IsChecked = (Det.Inputs & 0x20) != 0;

            // Bit 0x40 is magnetic antimask on FULLDOOR, MINIDOOR and TWINGUARD and input C3 on
            // the others, where 0x80 is C4, so Device must be known before this runs.
            if (Device == ClsApplication.enumPeriferiche.FULLDOOR || Device == ClsApplication.enumPeriferiche.MINIDOOR || Device == ClsApplication.enumPeriferiche.TWINGUARD)
            {
                ChkAntimaskMagnetico.IsChecked = (Det.Inputs & 0x40) != 0;
            }
            else
            {
                ChkC3Active.IsChecked = (Det.Inputs & 0x40) != 0;
                ChkC4Active.IsChecked = (Det.Inputs & 0x80) != 0;
            }

            ChkContattoMagneticoDomotico.IsChecked = (Det.MGFlags & 0x01) != 0;

            // Flags bits: 0x01 solo mode, 0x02 no low-temperature check, 0x04 temperature alarm,
            // rebuilt in the same order by DatiCorretti.
            ChkSoloMode.IsChecked = (Det.Flags & 0x01) != 0;
            ChkNoCheckLowTemp.IsChecked = (Det.Flags & 0x02) != 0;
            ChkAllarmeTemperatura.IsChecked = (Det.Flags & 0x04) != 0;

            ChkAccelerometro.IsChecked = (Det.Inputs & 0x10) != 0;
            ChkAntirimozione.IsChecked = (Det.Mems_Flag & 0x01) != 0;
            ChkAccelerometroSistemaAcceso.IsChecked = (Det.Mems_Flag & 0x02) != 0;

            SliderAccelerometro.Value = Det.Acc_Sensibilita;
            TxtAccelerometro.Text = System.Convert.ToString(Det.Acc_Sensibilita);
            TxtImpulsi.Text = System.Convert.ToString(Det.Acc_Impulsi);
            TxtIntegrazione.Text = System.Convert.ToString(Det.Acc_Integrazione);
            TxtRisparmioBatteriaAccelerometro.Text = System.Convert.ToString(Det.Mems_RisparmioBatteria);

            ChkC1Active.IsChecked = (Det.Inputs & 0x02) != 0;
            ChkC1Domotic.IsChecked = (Det.C1_Flags & 0x01) != 0;
            TxtC1Impulsi.Text = System.Convert.ToString(Det.C1_Impulsi);
            TxtC1Integrazione.Text = System.Convert.ToString(Det.C1_Integrazione);
            TxtC1Batteria.Text = System.Convert.ToString(Det.C1_Batteria);

            ChkC2Active.IsChecked = (Det.Inputs & 0x04) != 0;
            ChkC2Domotic.IsChecked = (Det.C2_Flags & 0x01) != 0;
            TxtC2Impulsi.Text = System.Convert.ToString(Det.C2_Impulsi);
            TxtC2Integrazione.Text = System.Convert.ToString(Det.C2_Integrazione);
            TxtC2Batteria.Text = System.Convert.ToString(Det.C2_Batteria);

            ChkC3Domotic.IsChecked = (Det.C3_Flags & 0x01) != 0;
            ChkC4Domotic.IsChecked = (Det.C4_Flags & 0x01) != 0;

            // A router value of 0 means no extender; any other value is an address and subtracting
            // 0x0F gives the combo index, so 0x10 selects item 1.
            if (Det.Routers[0] == 0)
                ComboRouter1.SelectedIndex = 0;
            else
                ComboRouter1.SelectedIndex = Det.Routers[0] - 0x0F;

            if (Det.Routers[1] == 0)
                ComboRouter2.SelectedIndex = 0;
            else
                ComboRouter2.SelectedIndex = Det.Routers[1] - 0x0F;

            if (Det.Routers[2] == 0)
                ComboRouter3.SelectedIndex = 0;
            else
                ComboRouter3.SelectedIndex = Det.Routers[2] - 0x0F;

            if (Det.Routers[3] == 0)
                ComboRouter4.SelectedIndex = 0;
            else
                ComboRouter4.SelectedIndex = Det.Routers[3] - 0x0F;

            if (Det.Routers[4] == 0)
                ComboRouter5.SelectedIndex = 0;
            else
                ComboRouter5.SelectedIndex = Det.Routers[4] - 0x0F;

            if (Det.Routers[5] == 0)
                ComboRouter6.SelectedIndex = 0;
            else
                ComboRouter6.SelectedIndex = Det.Routers[5] - 0x0F;

            if (FROM_LAN == false)
            {
                // Byte 46 of the programming buffer feeds the protocol label, which is hidden when
                // that byte is 0 and never shown in LAN mode.
                LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(Det.GetProgramming()[46]);
                if (Det.GetProgramming()[46] != 0)
                    LbWlinkProtocol.Visibility = Visibility.Visible;
                else
                    LbWlinkProtocol.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Controla la validità dei dati inseriti nel forms
        /// </summary>
        /// <returns></returns>
        public bool DatiCorretti()
        {
            // Fields are checked in order and written into Det as each passes; the first invalid
            // one shows a message and returns false, leaving the fields already written changed in
            // Det.
            if (ComboIdWlink.SelectedIndex == -1)
            {
                // With no preset selected, the typed ID must be 1000-65535; otherwise the preset
                // code at the selected index is used.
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

            // Same 512-65535 range used by BtSincronizza_Click and produced by BtRigenera_Click.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);

            // Inputs is built locally and stored at the end of the accelerometer checks, so a
            // failure there leaves Det.Inputs as it was.
            byte inputs = 0;
            if (ChkContattoMagnetico.IsChecked == true)
                inputs |= 0x01;
            if (ChkC1Active.IsChecked == true)
                inputs |= 0x02;
            if (ChkC2Active.IsChecked == true)
                inputs |= 0x04;
            if (ChkTamper.IsChecked == true)
                inputs |= 0x20;
            if (ChkAccelerometro.IsChecked == true)
                inputs |= 0x10;

            if (Device == ClsApplication.enumPeriferiche.FULLDOOR || Device == ClsApplication.enumPeriferiche.MINIDOOR || Device == ClsApplication.enumPeriferiche.TWINGUARD)
            {
                if (ChkAntimaskMagnetico.IsChecked == true)
                    inputs |= 0x40;
            }
            else
            {
                if (ChkC3Active.IsChecked == true)
                    inputs |= 0x40;
                if (ChkC4Active.IsChecked == true)
                    inputs |= 0x80;
            }

            if (!ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            Det.Supervisione = System.Convert.ToByte(TxtSupervisione.Text);

            if (!ClsApplication.CheckValueLimits(TxtRisparmioBatteria.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria non valido [0 - 255]", true);
                return false;
            }
            Det.Magnetico_RisparmioBatteria = System.Convert.ToByte(TxtRisparmioBatteria.Text);

            // For MICRODOOR_SX the accelerometer values in Det are neither checked nor overwritten
            // and keep what was read.
            if (Device != ClsApplication.enumPeriferiche.MICRODOOR_SX)
            {
                if (!ClsApplication.CheckValueLimits((int)SliderAccelerometro.Value, 0, 100))
                {
                    ClsApplication.ShowMessage("Sensibilità accelerometro non valida [0 - 100]", true);
                    return false;
                }
                Det.Acc_Sensibilita = (byte)SliderAccelerometro.Value;

                // Anti-removal and "only with the system on" are bits 0x01 and 0x02 of Mems_Flag,
                // where they are read; the other bits stay as read.
                Det.Mems_Flag = (byte)(Det.Mems_Flag & ~0x03);
                if (ChkAntirimozione.IsChecked == true)
                    Det.Mems_Flag |= 0x01;
                if (ChkAccelerometroSistemaAcceso.IsChecked == true)
                    Det.Mems_Flag |= 0x02;

                if (!ClsApplication.CheckValueLimits(TxtImpulsi.Text, 0, 255))
                {
                    ClsApplication.ShowMessage("Numero impulsi Accelerometro non valido [0 - 255]", true);
                    return false;
                }
                Det.Acc_Impulsi = System.Convert.ToByte(TxtImpulsi.Text);

                if (!ClsApplication.CheckValueLimits(TxtIntegrazione.Text, 0, 255))
                {
                    ClsApplication.ShowMessage("Valore integrazione impulsi accelerometro non valido [0 - 255]", true);
                    return false;
                }
                Det.Acc_Integrazione = System.Convert.ToByte(TxtIntegrazione.Text);

                if (!ClsApplication.CheckValueLimits(TxtRisparmioBatteriaAccelerometro.Text, 0, 255))
                {
                    ClsApplication.ShowMessage("Valore risparmio batteria accelerometro non valido [0 - 255]", true);
                    return false;
                }

                Det.Mems_RisparmioBatteria = System.Convert.ToByte(TxtRisparmioBatteriaAccelerometro.Text);
            }

            Det.Inputs = inputs;

            // MG and C1-C4 flags are rewritten whole from bit 0x01 of their checkbox, so any other
            // bit in them becomes 0, unlike Mems_Flag.
            byte confMG = 0;
            if (ChkContattoMagneticoDomotico.IsChecked == true)
                confMG |= 0x01;
            Det.MGFlags = confMG;

            byte C1_Flags = 0;
            if (ChkC1Domotic.IsChecked == true)
                C1_Flags |= 0x01;
            Det.C1_Flags = C1_Flags;
            if (!ClsApplication.CheckValueLimits(TxtC1Impulsi.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Numero impulsi C1 non valido [0 - 255]", true);
                return false;
            }
            Det.C1_Impulsi = Convert.ToByte(TxtC1Impulsi.Text);

            if (!ClsApplication.CheckValueLimits(TxtC1Integrazione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi C1 non valido [0 - 255]", true);
                return false;
            }
            Det.C1_Integrazione = System.Convert.ToByte(TxtC1Integrazione.Text);

            if (!ClsApplication.CheckValueLimits(TxtC1Batteria.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria C1 non valido [0 - 255]", true);
                return false;
            }
            Det.C1_Batteria = System.Convert.ToByte(TxtC1Batteria.Text);

            byte C2_Flags = 0;
            if (ChkC2Domotic.IsChecked == true)
                C2_Flags |= 0x01;

            Det.C2_Flags = C2_Flags;
            if (!ClsApplication.CheckValueLimits(TxtC2Impulsi.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Numero impulsi C2 non valido [0 - 255]", true);
                return false;
            }
            Det.C2_Impulsi = Convert.ToByte(TxtC2Impulsi.Text);

            if (!ClsApplication.CheckValueLimits(TxtC2Integrazione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi C2 non valido [0 - 255]", true);
                return false;
            }
            Det.C2_Integrazione = System.Convert.ToByte(TxtC2Integrazione.Text);

            if (!ClsApplication.CheckValueLimits(TxtC2Batteria.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria C2 non valido [0 - 255]", true);
                return false;
            }
            Det.C2_Batteria = System.Convert.ToByte(TxtC2Batteria.Text);

            byte C3_Flags = 0;
            byte C4_Flags = 0;

            if (ChkC3Domotic.IsChecked == true)
                C3_Flags |= 0x01;

            if (ChkC4Domotic.IsChecked == true)
                C4_Flags |= 0x01;

            Det.C3_Flags = C3_Flags;
            Det.C4_Flags = C4_Flags;

            byte flags = 0;
            if (ChkSoloMode.IsChecked == true)
                flags |= 0x01;
            if (ChkNoCheckLowTemp.IsChecked == true)
                flags |= 0x02;
            if (ChkAllarmeTemperatura.IsChecked == true)
                flags |= 0x04;

            Det.Flags = flags;

            // Item index plus 0x0F gives the address, so item 3 saves 18; each later entry is kept
            // only if the previous one is non-zero, so Routers holds no gap.
            if (ComboRouter1.SelectedIndex == 0)
                Det.Routers[0] = 0;
            else
                Det.Routers[0] = (byte)(ComboRouter1.SelectedIndex + 0x0F);

            // Example: Router1 on "-" and Router2 on item 3 save Routers[0] = 0 and Routers[1] =
            // 0.
            if (ComboRouter2.SelectedIndex == 0 || Det.Routers[0] == 0)
                Det.Routers[1] = 0;
            else
                Det.Routers[1] = (byte)(ComboRouter2.SelectedIndex + 0x0F);

            if (ComboRouter3.SelectedIndex == 0 || Det.Routers[1] == 0)
                Det.Routers[2] = 0;
            else
                Det.Routers[2] = (byte)(ComboRouter3.SelectedIndex + 0x0F);

            if (ComboRouter4.SelectedIndex == 0 || Det.Routers[2] == 0)
                Det.Routers[3] = 0;
            else
                Det.Routers[3] = (byte)(ComboRouter4.SelectedIndex + 0x0F);

            if (ComboRouter5.SelectedIndex == 0 || Det.Routers[3] == 0)
                Det.Routers[4] = 0;
            else
                Det.Routers[4] = (byte)(ComboRouter5.SelectedIndex + 0x0F);

            if (ComboRouter6.SelectedIndex == 0 || Det.Routers[4] == 0)
                Det.Routers[5] = 0;
            else
                Det.Routers[5] = (byte)(ComboRouter6.SelectedIndex + 0x0F);

            return true;
        }

        /// <summary>
        /// Imposta i bottoni in base allo stato
        /// </summary>
        /// <param name="enable"></param>
        private void EnableButtons(bool enable)
        {
            // Write is always toggled; Read and Disconnect only when no channel was passed in.
            // Runs through the dispatcher because the completion handler also calls it.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.BtScrivi.IsEnabled = enable;
                if (DeviceRead == null)
                {
                    this.BtLeggi.IsEnabled = enable;
                    this.BtDisconnetti.IsEnabled = enable;
                }
            }));
        }

        /// <summary>
        /// Rigenera e sincronizza un nuovo canale
        /// </summary>
        public void RigeneraSincronizzaNuovo()
        {
            // A read channel gets only the Write button and locked identity fields; if it is a new
            // detector, a fresh random ID is generated and synchronised at once, with null sender
            // and arguments.
            if (DeviceRead != null)
            {
                SetButtons(false, true, false);
                BtRigenera.IsEnabled = false;
                BtSincronizza.IsEnabled = false;
                ComboIdWlink.IsEnabled = false;
                ComboCanale.IsEnabled = false;
                TxtIdPeriferica.IsEnabled = false;

                if (DeviceRead.IsNewDetector == true)
                {
                    BtRigenera_Click(null, null);
                    BtSincronizza_Click(null, null);
                }
                return;
            }
            else
            {
                // Without a read channel, the same controls follow LAN mode instead.
                BtRigenera.IsEnabled = !FROM_LAN;
                BtSincronizza.IsEnabled = !FROM_LAN;
                ComboIdWlink.IsEnabled = !FROM_LAN;
                ComboCanale.IsEnabled = !FROM_LAN;
                TxtIdPeriferica.IsEnabled = !FROM_LAN;
            }
        }

        /// <summary>
        ///  Imposta i bottoni
        /// </summary>
        /// <param name="leggi">Leggi</param>
        /// <param name="scrivi">Scrivi</param>
        /// <param name="disconnetti">Disconetti</param>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            // Changes visibility only; enabled state is handled by EnableButtons.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (leggi == true)
                {
                    BtLeggi.Visibility = Visibility.Visible;
                }
                else
                {
                    BtLeggi.Visibility = Visibility.Hidden;
                }

                if (scrivi == true)
                {
                    BtScrivi.Visibility = Visibility.Visible;
                }
                else
                {
                    BtScrivi.Visibility = Visibility.Hidden;
                }

                if (disconnetti == true)
                {
                    BtDisconnetti.Visibility = Visibility.Visible;
                }
                else
                {
                    BtDisconnetti.Visibility = Visibility.Hidden;
                }
            }));
        }
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod frm = new FrmImpostazioniUSBPod();
            frm.ShowDialog();
            // Only the label is refreshed when the settings dialog is confirmed.
            if (frm.DialogResult == true)
            {
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }
        }
        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            // Random.Next excludes its upper bound, so the ID is 512-65534.
            Random r = new Random();
            TxtIdPeriferica.Text = System.Convert.ToString(r.Next(512, 65535));
        }

        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null) return;

            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }

            UInt16 IdPeriferica = System.Convert.ToUInt16(TxtIdPeriferica.Text);
            UInt16 IdWlink = ClsApplication.PrgWlinkSiteCode;

            // Channels below NumIplus * 10 belong to IPlus units; with NumIplus 1, channels 0-9
            // are refused. A selection of -1 is also refused here whenever NumIplus is not
            // negative.
            int FirstChannel = ClsApplication.NumIplus * 10;
            int CurrentChange = ComboCanale.SelectedIndex;

            if (CurrentChange < FirstChannel)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // A free channel (type 0 and address 0) is taken directly; an occupied one only after
            // the user confirms, with No as the default answer.
            if (LstCanaliCaricati[CurrentChange].DeviceType == 0x00 && LstCanaliCaricati[CurrentChange].Address == 0x00)
            {
                // The ID combo is set to the site code, and the entry's type, address and index
                // are written into the caller's list before the event hands it on.
                SetComboWlinkId(IdWlink);
                LstCanaliCaricati[CurrentChange].DeviceType = (byte)Device;
                LstCanaliCaricati[CurrentChange].Address = IdPeriferica;
                LstCanaliCaricati[CurrentChange].Index = CurrentChange;
                SincronizzaDispositivo(LstCanaliCaricati[CurrentChange], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    SetComboWlinkId(IdWlink);
                    LstCanaliCaricati[CurrentChange].DeviceType = (byte)Device;
                    LstCanaliCaricati[CurrentChange].Address = IdPeriferica;
                    LstCanaliCaricati[CurrentChange].Index = CurrentChange;
                    SincronizzaDispositivo(LstCanaliCaricati[CurrentChange], EventArgs.Empty);
                }
            }
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Save exists only in LAN mode and does not close the window; it only validates into
            // Det and raises the flag.
            if (FROM_LAN == false) return;

            if (DatiCorretti() == true)
            {
                NEW_PROGRAMMING_FROM_PC = true;
            }
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Buttons stay disabled until UsbPod_UsbPodCompletedDevice reports the outcome.
            EnableButtons(false);
            ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs first so the buffer from GetProgramming carries the form values.
            if (DatiCorretti() == false) return;

            EnableButtons(false);
            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming());
        }

        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }


        #region "Periferiche usbpod"
        /// <summary>
        /// Accepts only the five listed device type codes from the pod reply; any other code makes
        /// the completion handler stop before loading the programming.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == 0x1B)
                return true;
            if (device == 0x2B)
                return true;
            if (device == 0x03)
                return true;
            if (device == 0x65)
                return true;
            if (device == 0x7A)
                return true;
            return false;
        }

        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            // Progress is hidden and buttons re-enabled on every completion, including errors; the
            // sender carries the command's reply data.
            ClsApplication.HideProgress();
            EnableButtons(true);

            UsbPod.ClsUsbPod.UsbPodCmdData _Data = (UsbPod.ClsUsbPod.UsbPodCmdData)sender;

            if (_Data.Error != 0)
            {
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + _Data.Error.ToString() + ")", true);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ListBoxStato.Items.Clear();
                }));
                return;
            }

            switch (_Data.LastCommand)
            {
                // Disconnect and counter reset replies are handled before the device type check,
                // so they complete whatever device answered.
                case CMD_DISCONNECT_RADIO_DEVICE_WLINK:
                    IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                    ClsApplication.ShowMessage("Disconnessione inviata", false);
                    return;
                case CMD_RESET_COUNTER_RADIO_DEVICE_WLINK:
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        TxtComunicazioniInviate.Text = "0";
                        TxtComunicazioniNonConfermate.Text = "0";
                        ClsApplication.ShowMessage("Reset contatori eseguito", false);
                    }));
                    return;

            }

            if (PerifericaCorretta(_Data.TipoPeriferica) == false)
            {
                ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                return;
            }


            switch (_Data.LastCommand)
            {
                case CMD_INIT_RADIO_DEVICE_WLINK:
                    // A read reply without a programming buffer counts as a failed connection; the
                    // status header is optional.
                    if (_Data.BufferReceived == null)
                    {
                        ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                        return;
                    }

                    if (_Data.CommunicationHeader != null)
                    {
                        // The header is decoded before the programming is loaded so that Device,
                        // which decides the meaning of bit 0x40, is up to date.
                        SetInfoData(_Data.CommunicationHeader);
                    }

                    // After a read, Write and Disconnect are shown and Read is hidden; the reply's
                    // radio ID is kept for the commands that follow.
                    SetButtons(false, true, true);
                    IdInUse = _Data.IdInUse;
                    Det.SetProgramming(_Data.BufferReceived);

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        SetDataFromProgramming();
                    }));
                    break;
                case CMD_INIT_NETWORK_UPDATED_DEVICE_WLINK:
                    // Read and Disconnect are shown and Write is hidden after this command.
                    SetButtons(true, false, true);
                    break;
            }
        }

        private void UsbPod_UsbPodProgress(object sender, EventArgs e)
        {
            // Shows the progress window on each progress event; completion, connection and
            // disconnection hide it again.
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

        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false) return;

            // Only mirrors the slider as an integer; DatiCorretti saves the slider value, not this
            // text.
            TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Det == null) return;
            // Confirmed groups go straight into Det.Gruppi, outside DatiCorretti's validation.
            FrmSelezioneGruppi frm = new FrmSelezioneGruppi(Det.Gruppi);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                Det.Gruppi = frm.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi);
            }
        }

        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shared by all six router combos, so any change re-evaluates the whole chain.
            SetComboExtender();
        }

        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are not disabled here; on completion the sent and unconfirmed counters
            // are shown as 0.
            ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
    }

}
