/*
 * Runs a WPF window that shows and edits the programming of a wireless detector, reached through
 * the shared usbPod object or given as a raw buffer that came over the LAN. One of three
 * constructors picks the mode: a blank form, a device found by a channel search (DeviceRead), or a
 * LAN buffer (FROM_LAN). The programming lives in Det, and SetDataFromProgramming and DatiCorretti
 * copy it into the controls and back again. The Leggi, Scrivi, Disconnetti and reset buttons send
 * commands through usbPod, and the answers come back in UsbPod_UsbPodCompletedDevice, which
 * branches on the last command code. Sync records the peripheral in the caller's channel list and
 * raises SincronizzaDispositivo.
 */
using FendeLia;
using TorvaVo.Cls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static TorvaVo.Cls.ClsApplication;
using static UsbPod.ClsUsbPod;
using System.Runtime.CompilerServices;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkBora.xaml
    /// </summary>
    public partial class FrmWlinkBora : Window
    {
        /// <summary>
        /// Stays false until InitializeComponent has returned in every constructor, so slider
        /// ValueChanged events raised while the XAML is being built do not touch the text boxes.
        /// </summary>
        private bool FormLoaded;
        /// <summary>
        /// Lista dei canali caricati precedentemente.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        /// <summary>
        /// Identifica il canale da dove è stata letta la periferica.
        /// </summary>
        public ClsInfoCanale DeviceRead;
        /// <summary>
        /// Periferica Presente.
        /// </summary>
        public PrgWlinkBora Det;
        /// <summary>
        /// Default type until it is replaced by deviceRead.DeviceType or by byte 2 of an info
        /// header; SetForm reads it to enable or disable the microwave controls.
        /// </summary>
        public enumPeriferiche Device = enumPeriferiche.BORA_DUAL_WLINK;
        /// <summary>
        /// Fw starts at 5 and Rev at 0 until SetInfoData overwrites them; both are used only to
        /// build the version text in the status list.
        /// </summary>
        private int Fw = 5, Rev;
        /// <summary>
        /// Set only by the byte[] constructor; it locks the identity, channel and extender controls
        /// and shows BtSalva instead of the read, write and disconnect buttons.
        /// </summary>
        private bool FROM_LAN;
        /// <summary>
        /// Id sistema utilizzato per l'ultima connessione con il dispositivo
        /// </summary>
        private ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
        /// <summary>
        /// Nuova Programmazione
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC;

        /// <summary>
        /// BtSincronizza_Click invokes this with the channel entry it just updated as sender, not
        /// this window, and with EventArgs.Empty.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;

        /// <summary>
        /// Constructor for a detector with no device yet: Det is built with a null argument and the
        /// caller's list reference is kept, so channel entries changed by sync are the caller's own
        /// objects.
        /// </summary>
        public FrmWlinkBora(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            Det = new PrgWlinkBora(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Constructor for a device found by a channel search: radio id, type, programming and info
        /// header all come from deviceRead. A non-null DeviceRead later fixes the channel
        /// selection, locks the identity controls and keeps EnableButtons from touching Leggi and
        /// Disconnetti.
        /// </summary>
        public FrmWlinkBora(ref List<ClsInfoCanale> lstCanali, ClsInfoCanale deviceRead)
        {
            InitializeComponent();
            Det = new PrgWlinkBora(null);
            FormLoaded = true;
            usbPod.InitUsbPodLibrary();
            LstCanaliCaricati = lstCanali;
            DeviceRead = deviceRead;
            IdInUse = DeviceRead.RadioIdInUse;
            Device = (enumPeriferiche)deviceRead.DeviceType;
            Det.SetProgramming(deviceRead.Programming, false);
            // Runs before the window is loaded; it sets Device and fills the status list through
            // the dispatcher, and Window_Loaded calls SetForm again afterwards.
            SetInfoData(deviceRead.DetectorInfo);
        }

        /// <summary>
        /// Visualizza solo programmazione e effettua l'uscita tramite pulsante
        /// </summary>
        /// <param name="programmingFromLan"></param>
        public FrmWlinkBora(byte[] programmingFromLan)
        {
            InitializeComponent();
            Det = new PrgWlinkBora(null);
            FormLoaded = true;
            // An empty list, because InitFormData does not fill the channel combo in LAN mode.
            LstCanaliCaricati = new List<ClsInfoCanale>();
            Det.SetProgramming(programmingFromLan, true);
            // Must be set before Loaded fires, because InitFormData, SetComboExtender and
            // RigeneraSincronizzaNuovo all read it.
            FROM_LAN = true;
        }


        /// <summary>
        /// The order matters: InitFormData fills the combos before SetDataFromProgramming selects
        /// items in them by index, SetComboExtender needs those router selections, and
        /// RigeneraSincronizzaNuovo runs last so its locking overrides the enabling done by
        /// InitFormData. The event subscriptions are undone in Window_Closing.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            usbPod.InitUsbPodLibrary();
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            SetComboExtender();
            RigeneraSincronizzaNuovo();
            // Shows the pod's global system id, not IdInUse.
            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// usbPod comes from a static import and outlives this window, so the handlers, which touch
        /// this window's controls, are detached here.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        private void InitFormData()
        {
            if (!FROM_LAN)
            {
                // Names are added in list order, so a combo index equals a position in
                // LstCanaliCaricati; BtSincronizza_Click relies on this when it indexes the list
                // with SelectedIndex.
                ComboCanale.Items.Clear();
                foreach (ClsInfoCanale canale in LstCanaliCaricati)
                    ComboCanale.Items.Add(canale.Name);
                // A searched device preselects its own channel through DeviceRead.Index.
                if (DeviceRead != null)
                    ComboCanale.SelectedIndex = DeviceRead.Index;
                else
                {
                    ComboCanale.SelectedIndex = 0;
                    // Otherwise picks the first free entry (DeviceType 0 and Address 0) whose
                    // Index is not below NumIplus * 10; with NumIplus = 2, entries with Index 0–19
                    // are skipped. If none is found, FindIndex gives -1 and the selection stays at
                    // 0.
                    var canaleIndex = LstCanaliCaricati.FindIndex(x => x.DeviceType == 0 && x.Address == 0 && !(x.Index < ClsApplication.NumIplus * 10));
                    if (canaleIndex >= 0 && canaleIndex <= ComboCanale.Items.Count)
                        ComboCanale.SelectedIndex = canaleIndex;
                }
            }
            ComboIdWlink.Items.Clear();
            // Item i shows WlinkLetter[i] followed by WlinkCodes[i], so the combo position maps
            // straight to WlinkCodes in SetComboWlinkId and DatiCorretti.
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                Label label = new Label();
                label.Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]);
                comboBoxItem.Content = label.Content;
                ComboIdWlink.Items.Add(comboBoxItem);
            }
            ComboRouter1.Items.Clear();
            ComboRouter2.Items.Clear();
            ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear();
            ComboRouter5.Items.Clear();
            ComboRouter6.Items.Clear();
            // Index 0 ("-") means no extender, and index n is extender n at address n + 15; for
            // example index 1 is "Wlink Extender 1 | Ind. 16".
            ComboRouter1.Items.Add("-");
            ComboRouter2.Items.Add("-");
            ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-");
            ComboRouter5.Items.Add("-");
            ComboRouter6.Items.Add("-");
            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }

            // In LAN mode the identity, channel and extender fields become read-only, while
            // sliders, times, groups and flags stay editable so that BtSalva can store them.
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
        }  // Selection combo list
        /// <summary>
        /// Disables the microwave sensitivity and inhibition controls only for BORA_WLINK and
        /// enables them for every other type; SetInfoData calls it again once the real type has
        /// been read.
        /// </summary>
        private void SetForm()
        {
            if (Device == enumPeriferiche.BORA_WLINK)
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
        }  // View and Edit Controls
        /// <summary>
        /// The extenders form a chain: a combo is enabled only when every combo before it has an
        /// extender selected. With Router1 = 2 and Router2 = "-", combos 3–6 are disabled whatever
        /// they hold; DatiCorretti applies the same chain when saving.
        /// </summary>
        private void SetComboExtender()
        {
            // In LAN mode every router combo stays disabled, as InitFormData left them.
            if (FROM_LAN) return;
            ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;
            ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        }
        /// <summary>
        /// Linear search of WlinkCodes. If the value is not in the list, the selection is cleared
        /// and the raw number is written as combo text; DatiCorretti then reads that text because
        /// SelectedIndex is -1.
        /// </summary>
        private void SetComboWlinkId(ushort Value)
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
                ComboIdWlink.SelectedIndex = index;
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }  // Find Idc in list
        /// <summary>
        /// Decodes the detector info header. Multi-byte values are little-endian, and byte 30 is
        /// read, so the buffer must hold at least 31 bytes. A null buffer leaves the status view
        /// unchanged.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null) return;

            Device = (enumPeriferiche)buf[2];
            Fw = buf[3];
            Rev = buf[4];
            // Rev is zero-padded to two digits, so Fw 5 and Rev 3 give "5.03".
            string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');
            byte slot = buf[5];
            // Millivolts shown in volts: buf[9] = 0x0C and buf[8] = 0x1C give 0x0C1C = 3100, shown
            // as "3.1 V".
            ushort voltage = (ushort)((buf[9] << 8) | buf[8]);
            ushort temp = (ushort)((buf[11] << 8) | buf[10]);
            uint oreLavoro = (uint)((buf[15] << 24) | (buf[14] << 16) | (buf[13] << 8) | buf[12]);
            // Integer division, so 50 hours shows 2 days.
            uint giorniLavoro = oreLavoro / 24;
            uint comunicazioniInviate = (uint)((buf[19] << 24) | (buf[18] << 16) | (buf[17] << 8) | buf[16]);
            uint comunicazioniNonConfermate = (uint)((buf[23] << 24) | (buf[22] << 16) | (buf[21] << 8) | buf[20]);
            byte batteryCharge = 0;
            int i = 24;
            // Bytes 24–29 are read and discarded, and byte 30 is the battery charge, which is
            // listed only when it is above 0.
            if (i > 0) { _ = buf[i++]; _ = buf[i++]; _ = buf[i++]; _ = buf[i++]; _ = buf[i++]; _ = buf[i++]; batteryCharge = buf[i++]; }
            // Can be called from the usbPod completion handler, so the control updates are
            // marshaled to the UI thread with a synchronous Invoke.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                SetForm();
                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + version);
                ListBoxStato.Items.Add("Batteria: " + ((float)voltage / 1000).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro.ToString());
                if (batteryCharge > 0)
                    ListBoxStato.Items.Add("Livello batteria : " + batteryCharge.ToString() + " %");

                string v = "-";  // Slot 1 Canale
                // Bit 0x01 marks slot 1 as fitted and 0x02 selects band 8 over band 4; 0x04 and
                // 0x08 do the same for slot 2. For example, slot = 0x07 gives slot 1 "banda 8" and
                // slot 2 "banda 4".
                if ((slot & 0x01) != 0)
                {
                    if ((slot & 0x02) != 0)
                        v = "banda 8";
                    else
                        v = "banda 4";
                }

                string v3 = "-"; // Slot 2 Canale
                if ((slot & 0x04) != 0)
                {
                    if ((slot & 0x08) != 0)
                        v3 = "banda 8";
                    else
                        v3 = "banda 4";
                }
                ListBoxStato.Items.Add("RFPort slot 1: " + v);
                ListBoxStato.Items.Add("RFPort slot 2: " + v3);
                TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();
            });
        }
        /// <summary>
        /// The reverse of DatiCorretti: it copies Det into the controls and needs the combos
        /// already filled by InitFormData, because it selects items by index.
        /// </summary>
        private void SetDataFromProgramming()
        {
            SetComboWlinkId(Det.IdSistema);
            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();
            // The matching channel is selected only when no DeviceRead fixed it; canale.Index is
            // used as the combo index, which relies on Index matching the entry's position in the
            // list.
            var canale = LstCanaliCaricati.Find(x => x.Address == Det.IdPeriferica);  // Se c'è la periferica nel canale radio selezinato lo seleziona 
            if (canale != null && DeviceRead == null)
                ComboCanale.SelectedIndex = canale.Index;

            SliderInfrarosso.Value = Det.Sensibilita;
            SliderMicroonda.Value = Det.Sensibilita_mw;
            // Text is taken from the slider after the assignment, so it shows the value the slider
            // accepted within its range.
            TxtInfrarosso.Text = SliderInfrarosso.Value.ToString();
            TxtMicroonda.Text = SliderMicroonda.Value.ToString();
            TxtSupervisione.Text = Det.Supervisione.ToString();
            TxtRisparmioBatteria.Text = Det.RisparmioBatteria.ToString();
            TxtGruppi.Text = GetGruppiString(Det.Gruppi);

            // Flag bits map to checkboxes exactly as in DatiCorretti: 0x01 solo mode, 0x02 LED in
            // alarm, 0x04 low-battery LED, 0x08 tamper excluded, 0x10 total inhibition, 0x20
            // microwave inhibition, 0x40 double pulse, 0x80 auto-restore, 0x100 Tx/Rx LED.
            ChkModalitaSolo.IsChecked = ((Det.Flags & 0x01) != 0);
            ChkInibizioneTotale.IsChecked = ((Det.Flags & 0x10) != 0);
            ChkInibizioneMicroonda.IsChecked = ((Det.Flags & 0x20) != 0);
            ChkDoppioImpulso.IsChecked = ((Det.Flags & 0x40) != 0);
            ChkTamperEscluso.IsChecked = ((Det.Flags & 0x08) != 0);
            ChkLedAccesiAllarme.IsChecked = ((Det.Flags & 0x02) != 0);
            ChkLedBatteriaScarica.IsChecked = ((Det.Flags & 0x04) != 0);
            ChkLedTxRx.IsChecked = ((Det.Flags & 0x100) != 0);
            ChkAutoripristino.IsChecked = ((Det.Flags & 0x80) != 0);

            // Turns a stored extender address back into a combo index: 0 selects "-", and any
            // other address minus 15 gives the index, so address 18 selects "Wlink Extender 3 |
            // Ind. 18".
            if (Det.Routers[0] == 0)
                ComboRouter1.SelectedIndex = 0;
            else
                ComboRouter1.SelectedIndex = Det.Routers[0] - 15;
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

            if (!FROM_LAN)
            {
                // Byte 46 of the programming buffer is passed to GetWlinkProtocol, and the label
                // is shown only when that byte is nonzero.
                LbWlinkProtocol.Content = GetWlinkProtocol(Det.GetProgramming(false)[46]);
                if (Det.GetProgramming(false)[46] != 0)
                    LbWlinkProtocol.Visibility = Visibility.Visible;
                else
                    LbWlinkProtocol.Visibility = Visibility.Hidden;
            }
        } // Programming to View layout
        /// <summary>
        /// Checks the controls in order and writes each valid value into Det as it goes. At the
        /// first invalid field it shows a message and returns false, so fields checked before it
        /// are already stored in Det. BtScrivi_Click and BtSalva_Click call it before using Det.
        /// </summary>
        public bool DatiCorretti()
        {
            // SelectedIndex -1 means the code was typed instead of picked; a typed code is
            // accepted only between 1000 and 65535.
            if (ComboIdWlink.SelectedIndex == -1)  // Se il testo è stato cambaito viene cercato
            {
                if (CheckValueLimits(ComboIdWlink.Text, 1000, 65535))
                    Det.IdSistema = Convert.ToUInt16(ComboIdWlink.Text);
                else
                {
                    ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
                Det.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];

            // Same 512–65535 range as BtSincronizza_Click; BtRigenera_Click also generates ids in
            // this range.
            if (!CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            // Slider doubles are truncated to bytes.
            Det.Sensibilita = (byte)SliderInfrarosso.Value;
            Det.Sensibilita_mw = (byte)SliderMicroonda.Value;
            if (!CheckValueLimits(TxtSupervisione.Text, 0, 255))
            {
                ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            Det.Supervisione = Convert.ToByte(TxtSupervisione.Text);
            if (!CheckValueLimits(TxtRisparmioBatteria.Text, 0, 255))
            {
                ShowMessage("Valore risparmio batteria non valido [0 - 255]", true);
                return false;
            }
            Det.RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteria.Text);

            // Flags are rebuilt from zero, so unchecked boxes clear their bits and any bits in
            // Det.Flags other than the nine mapped here are not kept.
            UInt16 flags = 0x0000;  // Set Flags
            if (ChkInibizioneTotale.IsChecked == true) flags |= 0x10;
            if (ChkInibizioneMicroonda.IsChecked == true) flags |= 0x20;
            if (ChkDoppioImpulso.IsChecked == true) flags |= 0x40;
            if (ChkTamperEscluso.IsChecked == true) flags |= 0x08;
            if (ChkLedAccesiAllarme.IsChecked == true) flags |= 0x02;
            if (ChkLedBatteriaScarica.IsChecked == true) flags |= 0x04;
            if (ChkLedTxRx.IsChecked == true) flags |= 0x100;
            if (ChkAutoripristino.IsChecked == true) flags |= 0x80;
            if (ChkModalitaSolo.IsChecked == true) flags |= 0x01;
            Det.Flags = flags;

            // Set Routers
            if (ComboRouter1.SelectedIndex == 0) Det.Routers[0] = 0;
            else Det.Routers[0] = (byte)(ComboRouter1.SelectedIndex + 15);
            // Each extender is stored only if the one before it is nonzero, with address = index +
            // 15. For example, Router1 index 2 → 17, Router2 index 0 → 0, and Router3 index 4 → 0
            // because Routers[1] is 0.
            if (ComboRouter2.SelectedIndex == 0 || Det.Routers[0] == 0) Det.Routers[1] = 0;
            else Det.Routers[1] = (byte)(ComboRouter2.SelectedIndex + 15);
            if (ComboRouter3.SelectedIndex == 0 || Det.Routers[1] == 0) Det.Routers[2] = 0;
            else Det.Routers[2] = (byte)(ComboRouter3.SelectedIndex + 15);
            if (ComboRouter4.SelectedIndex == 0 || Det.Routers[2] == 0) Det.Routers[3] = 0;
            else Det.Routers[3] = (byte)(ComboRouter4.SelectedIndex + 15);
            if (ComboRouter5.SelectedIndex == 0 || Det.Routers[3] == 0) Det.Routers[4] = 0;
            else Det.Routers[4] = (byte)(ComboRouter5.SelectedIndex + 15);
            if (ComboRouter6.SelectedIndex == 0 || Det.Routers[4] == 0) Det.Routers[5] = 0;
            else Det.Routers[5] = (byte)(ComboRouter6.SelectedIndex + 15);
            return true;
        }
        /// <summary>
        /// Only BtScrivi is always toggled; Leggi and Disconnetti are toggled only when the window
        /// was not opened from a searched device.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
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
        /// Se il dispositivo arriva da una ricerca attiva il rigenera e sincronizza
        /// </summary>
        public void RigeneraSincronizzaNuovo()
        {
            // For a searched device only Scrivi is visible and identity and channel are locked. If
            // the detector is new, a random peripheral id is generated and synced at once, which
            // raises SincronizzaDispositivo during Window_Loaded.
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
                    // Null sender and args are passed; neither handler reads them.
                    BtRigenera_Click(null, null);
                    BtSincronizza_Click(null, null);
                }
            }
            else
            {
                // With no searched device these controls are editable except in LAN mode.
                BtRigenera.IsEnabled = !FROM_LAN;
                BtSincronizza.IsEnabled = !FROM_LAN;
                ComboIdWlink.IsEnabled = !FROM_LAN;
                ComboCanale.IsEnabled = !FROM_LAN;
                TxtIdPeriferica.IsEnabled = !FROM_LAN;
            }
        }
        /// <summary>
        /// Changes visibility only; EnableButtons handles the enabled state separately.
        /// </summary>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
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
        /// <summary>
        /// Salva programmazione (view from netlink)
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!FROM_LAN) return;
            // Only sets the public flag after validation; Det then holds the edited programming,
            // and the window is not closed here.
            if (DatiCorretti())
                NEW_PROGRAMMING_FROM_PC = true;
        }  // Only FROM_LAN
        /// <summary>
        /// Legge programmazione
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Buttons stay disabled until UsbPod_UsbPodCompletedDevice re-enables them; the read
            // targets IdInUse.
            EnableButtons(false);
            usbPod.LetturaDispositivoWlink(IdInUse, UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
        }
        /// <summary>
        /// Scrive la nuova programmazione
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // DatiCorretti must succeed first so that GetProgramming(false) reflects the controls
            // and not the last read.
            if (!DatiCorretti()) return;
            EnableButtons(false);
            usbPod.ProgrammazioneDispositivoWlink(IdInUse, UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming(false));
        }
        /// <summary>
        /// Disconnette periferica
        /// </summary>
        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            // On completion, command 0xA6 resets IdInUse to the pod's global id.
            usbPod.DisconnessioneDispositivoWlink(IdInUse, UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
        /// <summary>
        /// Mostra form delle impostazioni della USBpod
        /// </summary>
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod FrmImpostazioniUSBPod = new FrmImpostazioniUSBPod();
            FrmImpostazioniUSBPod.ShowDialog();
            // Only the label is refreshed; IdInUse keeps the id of the last connection.
            if (FrmImpostazioniUSBPod.DialogResult == true)
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
        }
        /// <summary>
        /// Rigenera indice periferica
        /// </summary>
        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            // Random.Next has an exclusive upper bound, so ids run from 512 to 65534.
            TxtIdPeriferica.Text = Convert.ToString(new Random().Next(512, 65535));
        }
        /// <summary>
        /// Sincronizza periferica
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null) return;
            if (!CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }

            ushort IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            // The combo is switched to PrgWlinkSiteCode. Det.IdSistema is not written here;
            // DatiCorretti takes it from the combo at the next write or save.
            ushort ScanCode = PrgWlinkSiteCode;
            int radioChannelStart = 0;
            int num = ComboCanale.SelectedIndex;
            // radioChannelStart is 0, so this stops only a missing selection (index -1).
            if (num < radioChannelStart) // Control per radio Integra
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }
            // An entry with DeviceType 0 and Address 0 counts as free and is taken without asking.
            if (LstCanaliCaricati[num].DeviceType == 0 && LstCanaliCaricati[num].Address == 0)
            {
                SetComboWlinkId(ScanCode);
                LstCanaliCaricati[num].DeviceType = (byte)Device;
                LstCanaliCaricati[num].Address = IdPeriferica;
                LstCanaliCaricati[num].Index = num;
                SincronizzaDispositivo.Invoke(LstCanaliCaricati[num], EventArgs.Empty);
            }
            else
            {
                // Defaults to No, so an occupied channel is replaced only after explicit
                // confirmation.
                MessageBoxResult messageBoxResult = MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    SetComboWlinkId(ScanCode);
                    LstCanaliCaricati[num].DeviceType = (byte)Device;
                    LstCanaliCaricati[num].Address = IdPeriferica;
                    LstCanaliCaricati[num].Index = num;
                    // The entry is changed in place, so the caller's list shows the new device
                    // even before the event is handled.
                    SincronizzaDispositivo.Invoke(LstCanaliCaricati[num], EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Reset contatori
        /// </summary>
        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            // Completion command 0xA7 zeroes the counter text boxes.
            usbPod.ResetCounterDispositivoWlink(IdInUse, UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
        /// <summary>
        /// Only the two detector variants handled by this window are accepted.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == (byte)enumPeriferiche.BORA_WLINK) return true;
            if (device == (byte)enumPeriferiche.BORA_DUAL_WLINK) return true;
            return false;
        }
        /// <summary>
        /// May be raised off the UI thread, so control updates go through the dispatcher. The
        /// branch order matters: errors come first, then disconnect and reset, then the device type
        /// check, which blocks read and write handling. EnableButtons(true) runs before any branch,
        /// so the wrong-device branch disables buttons again.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            EnableButtons(true);
            UsbPodCmdData container = (UsbPodCmdData)sender;
            if (container.Error != 0)
            {
                string error = ((EnumUsbPodError)container.Error).ToString().Replace("_", " ");
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + container.Error.ToString() + ")", true);
                System.Windows.Application.Current.Dispatcher.Invoke(() => ListBoxStato.Items.Clear());
            }
            else if (container.LastCommand == 0xA6)  // Disconnetti
            {
                // After a disconnect, later commands address the pod's global id again.
                IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                ClsApplication.ShowMessage("Disconnessione inviata", false);
            }
            else if (container.LastCommand == 0xA7)  // reset counter
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    ClsApplication.ShowMessage("Reset contatori eseguito", false);
                });
            }
            else if (PerifericaCorretta(container.TipoPeriferica) == false)
            {
                ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    BtScrivi.IsEnabled = false;
                    BtDisconnetti.IsEnabled = false;
                    BtRigenera.IsEnabled = false;
                    BtSincronizza.IsEnabled = false;
                });
            }
            else if (container.LastCommand == 0xA1)  // Read
            {
                // A read needs the programming buffer; the info header is optional.
                if (container.BufferReceived == null)
                {
                    ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }
                if (container.CommunicationHeader != null)
                    SetInfoData(container.CommunicationHeader);
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    BtScrivi.IsEnabled = true;
                    BtDisconnetti.IsEnabled = true;
                    BtRigenera.IsEnabled = true;
                    BtSincronizza.IsEnabled = true;
                });
                SetButtons(false, true, true);
                // Later write, reset and disconnect commands use the id from this response.
                IdInUse = container.IdInUse;
                // Det is updated before SetDataFromProgramming copies it into the controls.
                Det.SetProgramming(container.BufferReceived, false);
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    SetDataFromProgramming();
                });
            }
            else if (container.LastCommand == 0xA2)  // Write
            {
                // After a write, Leggi and Disconnetti are shown and Scrivi is hidden.
                SetButtons(true, false, true);
            }
        }  // Accepted command
        private void UsbPod_UsbPodProgress(object sender, EventArgs e)
        {
            // Shown on every progress event and hidden by the completion, connect and disconnect
            // handlers.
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
        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skips updates raised during InitializeComponent, before the text boxes are ready.
            if (!FormLoaded) return;
            TxtInfrarosso.Text = ((int)e.NewValue).ToString();
        }
        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtMicroonda.Text = ((int)e.NewValue).ToString();
        }
        /// <summary>
        /// Mostra form gruppi
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Det == null) return;
            // Edits the groups on a separate dialog; on OK, Det.Gruppi is updated at once rather
            // than in DatiCorretti.
            FrmSelezioneGruppi f = new FrmSelezioneGruppi(Det.Gruppi);
            f.ShowDialog();
            if (f.DialogResult == true)
            {
                Det.Gruppi = f.Gruppi;
                TxtGruppi.Text = GetGruppiString(f.Gruppi);
            }
        }
        /// <summary>
        /// Distinzione di estensori tra primario e secondari
        /// </summary>
        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any router change re-checks the extender chain, so clearing one combo disables every
            // combo after it.
            SetComboExtender();
        }
    }

}
