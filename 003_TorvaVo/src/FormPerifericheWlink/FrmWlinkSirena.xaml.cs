/*
 * Shows and edits the programming of one Wlink siren-type peripheral, and drives the shared USB
 * pod to read, write, disconnect or reset counters on it. The programming lives in Det.
 * SetDataFromProgramming copies it into the controls, and DatiCorretti validates the controls and
 * writes them back before a write or save. Pod commands go through ClsApplication.usbPod, and
 * their results arrive in UsbPod_UsbPodCompletedDevice, which reloads the form after a read. The
 * handlers are attached in Window_Loaded and removed in Window_Closing. Three constructors choose
 * the start state: a new device, a device already read, or programming bytes received over LAN,
 * which locks the identity and routing fields and only allows saving.
 */
using FendeLia;
using TorvaVo.Cls;
using System;
using System.Collections.Generic;
using System.Windows;
using static TorvaVo.Cls.ClsApplication;
using UsbPod;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkSirena.xaml
    /// </summary>
    public partial class FrmWlinkSirena : Window
    {
        /// <summary>
        /// Raised by BtSincronizza_Click with the updated list entry as sender; it is called
        /// directly, so a handler must be attached before synchronisation is used.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;
        /// <summary>
        /// Set true in every constructor after InitializeComponent, so the slider handlers ignore
        /// value changes raised while the XAML is being built.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// Programming being edited: filled by SetProgramming, shown by SetDataFromProgramming,
        /// written back by DatiCorretti and serialized with GetProgramming(false) for a USB write.
        /// </summary>
        public PrgWlinkSirena Det;
        /// <summary>
        /// Set only by the read-device constructor; when present, InitFormData selects its channel
        /// and RigeneraSincronizzaNuovo locks the identity fields.
        /// </summary>
        public ClsInfoPeriferica DeviceRead;
        /// <summary>
        /// Starts as EVO_WLINK and is replaced by the read device's type or by byte 2 of an info
        /// header; SetForm picks controls and tones from it, and synchronisation stores it in the
        /// channel entry.
        /// </summary>
        private ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.EVO_WLINK;
        /// <summary>
        /// Firmware major and minor numbers taken from info header bytes 3 and 4 and shown as
        /// "Fw.Rev" with two-digit Rev.
        /// </summary>
        private int Fw = 1;
        private int Rev = 0;

        /// <summary>
        /// Prefixes paired by position with WlinkCodes; InitFormData indexes this array with the
        /// WlinkCodes index, so it must be at least as long.
        /// </summary>
        private string[] WlinkLetter = new string[] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ",
       "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - "
        };

        /// <summary>
        /// Fixed choices for ComboIdWlink; combo index equals array index, which SetComboWlinkId
        /// and DatiCorretti both rely on. A value not in this list is shown and read back as free
        /// text.
        /// </summary>
        ushort[] WlinkCodes = new ushort[] { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056,
       51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };
       
        /// <summary>
        /// One entry per ComboCanale item, in the same order; the constructors keep the caller's
        /// list reference, so entries changed by synchronisation are changed for the caller too.
        /// The LAN constructor leaves it empty.
        /// </summary>
        public List<ClsInfoPeriferica> LstPeriferiche = new List<ClsInfoPeriferica>();
        /// <summary>
        /// Radio id every pod command is sent to: the pod's own system id at start, the read
        /// device's RadioIdInUse, or the id returned by the last read; reset to the pod id before a
        /// read and after a disconnect.
        /// </summary>
        private ushort IdInUse = TipoConnessione.IdSistemaWlink;
        /// <summary>
        /// True only for the byte-array constructor; it disables identity, channel and routing
        /// controls, swaps read/write/disconnect for Save, and skips the extender chain and
        /// protocol label.
        /// </summary>
        private bool FROM_LAN = false;

        /// <summary>
        /// Set by BtSalva_Click once DatiCorretti succeeds; public so the opener can check it and
        /// then take the values from Det.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC = false;

        #region New

        /// <summary>
        /// Used for a device not yet read: Det keeps whatever PrgWlinkSirena(null) provides until
        /// the user reads the device or edits the fields.
        /// </summary>
        public FrmWlinkSirena(List<ClsInfoPeriferica> lstPeriferiche)
        {
            InitializeComponent();
            Det = new PrgWlinkSirena(null);
            FormLoaded = true;
            LstPeriferiche = lstPeriferiche;
        }

        #endregion

        #region ReadDevice
        /// <summary>
        /// Used after a device has been read: copies its radio id and type, loads its programming
        /// into Det and fills the status list from its info header before the window is shown.
        /// </summary>
        public FrmWlinkSirena(ref List<ClsInfoPeriferica> lstPeriferiche, ClsInfoPeriferica deviceRead)
        {
            InitializeComponent();
            Det = new PrgWlinkSirena(null);
            FormLoaded = true;
            LstPeriferiche = lstPeriferiche;
            DeviceRead = deviceRead;
            IdInUse = deviceRead.RadioIdInUse;
            Device = (ClsApplication.enumPeriferiche)deviceRead.DeviceType;
            // Same second argument as after a USB read; only the LAN constructor passes true.
            Det.SetProgramming(deviceRead.Programming, false);
            SetInfoData(deviceRead.DeviceInfo);
        }
        #endregion

        #region FromLan

        /// <summary>
        /// Receives programming bytes over LAN; no channel list is given, so ComboCanale gets no
        /// items and synchronisation controls are disabled in InitFormData.
        /// </summary>
        public FrmWlinkSirena(byte[] programmingFromLan)
        {
            InitializeComponent();
            Det = new PrgWlinkSirena(null);
            FormLoaded = true;
            Det.SetProgramming(programmingFromLan, true);
            FROM_LAN = true;
        }

        #endregion

        #region FormMethods

        /// <summary>
        /// Order matters: InitFormData fills the combos that SetDataFromProgramming selects into,
        /// and SetComboExtender reads the router selections made by SetDataFromProgramming. The pod
        /// events are attached last, after the form is filled.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.InitUsbPodLibrary();

            InitFormData();
            // SetForm rebuilds the tone list, so it runs before the stored tone is selected.
            SetForm();
            SetDataFromProgramming();
            SetComboExtender();

            // Shows the pod's system id; BtUsbPodData_Click refreshes it if the pod settings
            // change.
            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();

            ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }


        /// <summary>
        /// usbPod is application-wide, so without these removals the closed window would keep
        /// receiving pod events and stay referenced.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        #endregion

        #region Init
        /// <summary>
        /// Fills channel, Wlink id and router combos and sets control states for LAN or USB mode;
        /// must run before any selection is applied to these combos.
        /// </summary>
        private void InitFormData()
        {
            ComboCanale.Items.Clear();
            foreach (ClsInfoPeriferica dev in LstPeriferiche)
            {
                ComboCanale.Items.Add(dev.Nome);
            }
            // Channel choice, in order of preference: the read device's index, else the first
            // SIRENA_WLINK entry, else item 0. FindIndex gives -1 when none matches, which keeps
            // 0.
            ComboCanale.SelectedIndex = 0;
            if (DeviceRead != null)
            {
                ComboCanale.SelectedIndex = DeviceRead.index;
            }
            else
            {
                int index = LstPeriferiche.FindIndex(x => x.TipoPeriferica == ClsInfoPeriferica.EnumTipoFunzioneRadio.SIRENA_WLINK);
                if (index >= 0 && index <= ComboCanale.Items.Count)
                {
                    ComboCanale.SelectedIndex = index;
                }
            }

            ComboIdWlink.Items.Clear();
            // Each entry reads as letter plus code, e.g. "A - " followed by the first code in
            // WlinkCodes.
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = new Label() { Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]) };

                ComboIdWlink.Items.Add(item);
            }


            ComboRouter1.Items.Clear();
            ComboRouter2.Items.Clear();
            ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear();
            ComboRouter5.Items.Clear();
            ComboRouter6.Items.Clear();

            // Index 0 "-" means no extender, so combo index n (n ≥ 1) is extender n at address n +
            // 15.
            ComboRouter1.Items.Add("-");
            ComboRouter2.Items.Add("-");
            ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-");
            ComboRouter5.Items.Add("-");
            ComboRouter6.Items.Add("-");

            // Item i+1 is extender i+1 at address i+16, e.g. combo index 1 shows "Wlink Extender 1
            // | Ind. 16"; DatiCorretti and SetDataFromProgramming convert with the same offset of
            // 15.
            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }

            // LAN programming only allows editing settings and saving them; identity, channel,
            // routing and pod controls are locked.
            if (FROM_LAN)
            {
                ComboIdWlink.IsEnabled = false;
                ComboCanale.IsEnabled = false;
                BtSincronizza.IsEnabled = false;
                ComboRouter1.IsEnabled = false;
                ComboRouter2.IsEnabled = false;
                ComboRouter3.IsEnabled = false;
                ComboRouter4.IsEnabled = false;
                ComboRouter5.IsEnabled = false;
                ComboRouter6.IsEnabled = false;
                TxtIdPeriferica.IsEnabled = false;
                BtRigenera.IsEnabled = false;
                BtUsbPodData.IsEnabled = false;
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
        /// Adapts controls and tone choices to Device: BEEP_WLINK disables volumes and LED/memory
        /// options and lists five tones; VOX_WLINK disables tamper and LED/memory options but
        /// leaves volume controls as they were; any other type enables everything. Errors are only
        /// logged.
        /// </summary>
        private void SetForm()
        {
            try
            {
                if (Device == enumPeriferiche.BEEP_WLINK)
                {
                    SliderAllarme.IsEnabled = false;
                    SliderSegnalazioni.IsEnabled = false;
                    TxtAllarme.IsEnabled = false;
                    TxtSegnalazioni.IsEnabled = false;
                    ChkTamperEscluso.IsEnabled = false;
                    ChkLampeggioMemoriaAllarme.IsEnabled = false;
                    ChkLampeggioLedStato.IsEnabled = false;
                    ChkLampeggioVariazioneStato.IsEnabled = false;
                    ChkSuonoMemoria.IsEnabled = false;

                    // Clearing the items drops the tone selection, so after SetInfoData calls this
                    // the tone must be reselected by SetDataFromProgramming, as the read path
                    // does.
                    ComboTonoSirena.Items.Clear();
                    ComboTonoSirena.Items.Add("TONO 1");
                    ComboTonoSirena.Items.Add("TONO 2");
                    ComboTonoSirena.Items.Add("TONO 3");
                    ComboTonoSirena.Items.Add("BITONALE");
                    ComboTonoSirena.Items.Add("BUTONALE INVERSO");
                }
                else if (Device == enumPeriferiche.VOX_WLINK)
                {                    
                    ChkTamperEscluso.IsEnabled = false;
                    ChkLampeggioMemoriaAllarme.IsEnabled = false;
                    ChkLampeggioLedStato.IsEnabled = false;
                    ChkLampeggioVariazioneStato.IsEnabled = false;
                    ChkSuonoMemoria.IsEnabled = false;

                    ComboTonoSirena.Items.Clear();
                    ComboTonoSirena.Items.Add("House alarm");
                    ComboTonoSirena.Items.Add("Cops");
                    ComboTonoSirena.Items.Add("Police");
                }
                else
                {
                    SliderAllarme.IsEnabled = true;
                    SliderSegnalazioni.IsEnabled = true;
                    TxtAllarme.IsEnabled = true;
                    TxtSegnalazioni.IsEnabled = true;
                    ChkTamperEscluso.IsEnabled = true;
                    ChkLampeggioMemoriaAllarme.IsEnabled = true;
                    ChkLampeggioLedStato.IsEnabled = true;
                    ChkLampeggioVariazioneStato.IsEnabled = true;
                    ChkSuonoMemoria.IsEnabled = true;

                    ComboTonoSirena.Items.Clear();
                    ComboTonoSirena.Items.Add("House alarm");
                    ComboTonoSirena.Items.Add("Cops");
                    ComboTonoSirena.Items.Add("Police");
                }
               
            }
            catch (Exception ex) { ClsApplication.SaveLogsFile("FrmWlinkSirena", "SetForm()", "-", ex.Message + " - " + ex.StackTrace); }
        }
        /// <summary>
        /// Enables each router combo only when every earlier one has an extender chosen, e.g.
        /// Router1 = 2 and Router2 = "-" leaves Router3 to Router6 disabled.
        /// </summary>
        private void SetComboExtender()
        {
            // In LAN mode the router combos stay disabled as InitFormData left them.
            if (FROM_LAN) return;
            ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;
            ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        }

        /// <summary>
        /// Selects the list entry whose code equals Value; with no match it clears the selection
        /// and writes the number as text, which DatiCorretti reads back because SelectedIndex is
        /// then -1.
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
            {
                ComboIdWlink.SelectedIndex = index;
            }
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Parses a device info header: byte 2 type, 3–4 version, 5 RF slot bits, 8–9 voltage,
        /// 10–11 temperature, 12–15 working hours, 16–19 sent and 20–23 unconfirmed messages, all
        /// multi-byte values little-endian; 30–33 activity seconds and 34 battery charge only when
        /// the buffer is longer than 34 bytes.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            // Without a header the status list and counters keep their current contents.
            if (buf == null)
            {
                return;
            }

            // Overwrites Device so the SetForm call below adapts the form to the device actually
            // connected.
            Device = (ClsApplication.enumPeriferiche)buf[2];
            Fw = buf[3];
            Rev = buf[4];
            // E.g. Fw 1 and Rev 5 give "1.05".
            string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');
            byte slot = buf[5];
            // Low byte first: buf[8] = 0xE4 and buf[9] = 0x0C give 3300, shown as "3.3 V" after
            // dividing by 1000.
            ushort voltage = (ushort)((buf[9] << 8) | buf[8]);
            ushort temp = (ushort)((buf[11] << 8) | (buf[10]));
            uint oreLavoro = (uint)((buf[15] << 24) | (buf[14] << 16) | (buf[13] << 8) | (buf[12]));
            // Integer division drops partial days, e.g. 50 hours give 2.
            uint giorniLavoro = (uint)(oreLavoro / 24);
            uint comunicazioniInviate = (uint)((buf[19] << 24) | (buf[18] << 16) | (buf[17] << 8) | (buf[16]));
            uint comunicazioniNonConfermate = (uint)((buf[23] << 24) | (buf[22] << 16) | (buf[21] << 8) | (buf[20]));
            byte batteryCharge = 0;
            uint ActivitySecondsCounter = 0;
            // Shorter headers leave both values at 0, and a charge of 0 is not listed.
            if (buf.Length > 34)
            {
                ActivitySecondsCounter = (uint)((buf[33] << 24) | (buf[32] << 16) | (buf[31] << 8) | (buf[30]));
                batteryCharge = buf[34];
            }

            // Marshalled to the UI thread because this is also reached from the pod completion
            // handler.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                SetForm();
                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + version);
                ListBoxStato.Items.Add("Batteria: " + (voltage / 1000.0).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro.ToString());
                ListBoxStato.Items.Add("Secondi attività da reset batteria: " + ActivitySecondsCounter.ToString());
                if (batteryCharge > 0)
                {
                    ListBoxStato.Items.Add("Carica batteria : " + batteryCharge.ToString() + "%");
                }

                string banda1 = "-";
                string banda2 = "-";
                // Bit 0 marks slot 1 as fitted and bit 1 picks band 8 over band 4; bits 2 and 3 do
                // the same for slot 2. E.g. slot = 7 gives slot 1 "banda 8" and slot 2 "banda 4".
                if ((slot & 1) != 0)
                {
                    if ((slot & 2) != 0)
                    {
                        banda1 = "banda 8";
                    }
                    else
                    {
                        banda1 = "banda 4";
                    }
                }
                if ((slot & 4) != 0)
                {
                    if ((slot & 8) != 0)
                    {
                        banda2 = "banda 8";
                    }
                    else
                    {
                        banda2 = "banda 4";
                    }
                }

                ListBoxStato.Items.Add("RFPort slot 1: " + banda1);
                ListBoxStato.Items.Add("RFPort slot 2: " + banda2);

                TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();
            }));
        }

        /// <summary>
        /// Copies every field of Det into the controls; it relies on InitFormData and SetForm
        /// having filled the combos it selects into.
        /// </summary>
        private void SetDataFromProgramming()
        {
            SetComboWlinkId(Det.IdSistema);
            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();
            // A channel whose address matches the programmed device id overrides the selection
            // made in InitFormData.
            ClsInfoPeriferica foundPeriferica = LstPeriferiche.Find(x => x.Address == Det.IdPeriferica);
            if (foundPeriferica != null)
                ComboCanale.SelectedIndex = foundPeriferica.index;
            SliderAllarme.Value = Det.VolumeAllarme;
            SliderSegnalazioni.Value = Det.VolumeSegnalazioni;
            TxtAllarme.Text = SliderAllarme.Value.ToString();
            TxtSegnalazioni.Text = SliderSegnalazioni.Value.ToString();
            TxtSupervisione.Text = Det.Supervisione.ToString();
            TxtTempoAllarme.Text = Det.AlarmTimeLimit.ToString();
            TxtNumAllarmi.Text = Det.AlarmNumberLimit.ToString();
            TxtGruppi.Text = ClsApplication.GetGruppiString(Det.Gruppi);
            ComboTonoSirena.SelectedIndex = Det.TonoSirena;
            // Flag bits: 1 solo mode, 2 memory blink, 4 state-change blink, 8 memory sound, 16
            // state-change sound, 32 tamper excluded, 64 LED blink, 128 no battery check;
            // DatiCorretti builds the same mapping.
            ChkTamperEscluso.IsChecked = (Det.Flags & 32) != 0;
            ChkLampeggioMemoriaAllarme.IsChecked = (Det.Flags & 2) != 0;
            ChkLampeggioVariazioneStato.IsChecked = (Det.Flags & 4) != 0;
            ChkLampeggioLedStato.IsChecked = (Det.Flags & 64) != 0;
            ChkSuonoMemoria.IsChecked = (Det.Flags & 8) != 0;
            ChkSuonoVariazioneStato.IsChecked = (Det.Flags & 16) != 0;
            ChkSoloMode.IsChecked = (Det.Flags & 1) != 0;
            ChkNoBatcheck.IsChecked = (Det.Flags & 128) != 0;
            // Router bytes hold 0 for none or an extender address; address minus 15 is the combo
            // index, e.g. 18 selects index 3, "Wlink Extender 3".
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

            // Byte 46 of the serialized programming is passed to GetWlinkProtocol; the label is
            // hidden when it is 0 and not updated at all in LAN mode.
            if (!FROM_LAN)
            {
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
        #endregion

        #region Checks

        /// <summary>
        /// Validates the fields in order and stores each into Det as it passes; on the first
        /// invalid one it shows a message and returns false, leaving the earlier fields already
        /// stored.
        /// </summary>
        public bool DatiCorretti()
        {
            // A typed id must lie in 1000–65535; a list choice is translated through WlinkCodes.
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
            // Slider values are truncated to whole bytes.
            Det.VolumeAllarme = (byte)SliderAllarme.Value;
            Det.VolumeSegnalazioni = (byte)SliderSegnalazioni.Value;
            Det.TonoSirena = (byte)ComboTonoSirena.SelectedIndex;
            if (!ClsApplication.CheckValueLimits(TxtTempoAllarme.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Tempo allarme non valido [0 - 255]", true);
                return false;
            }
            Det.AlarmTimeLimit = Convert.ToByte(TxtTempoAllarme.Text);
            if (!ClsApplication.CheckValueLimits(TxtNumAllarmi.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Numero allarmi non valido [0 - 10]", true);
                return false;
            }
            Det.AlarmNumberLimit = Convert.ToByte(TxtNumAllarmi.Text);
            if (!ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            Det.Supervisione = Convert.ToByte(TxtSupervisione.Text);
            // Each bit is added at most once, so the sum equals the bitwise OR, e.g. tamper
            // excluded plus solo mode gives 33.
            ushort flags = 0;
            if (ChkTamperEscluso.IsChecked == true)
            {
                flags += 32;
            }

            if (ChkLampeggioMemoriaAllarme.IsChecked == true)
            {
                flags += 2;
            }

            if (ChkLampeggioVariazioneStato.IsChecked == true)
            {
                flags += 4;
            }

            if (ChkLampeggioLedStato.IsChecked == true)
            {
                flags += 64;
            }

            if (ChkSuonoMemoria.IsChecked == true)
            {
                flags += 8;
            }

            if (ChkSuonoVariazioneStato.IsChecked == true)
            {
                flags += 16;
            }

            if (ChkSoloMode.IsChecked == true)
            {
                flags += 1;
            }

            if (ChkNoBatcheck.IsChecked == true)
            {
                flags += 128;
            }

            Det.Flags = flags;

            // Combo index n is stored as address n + 15, e.g. index 1 gives 16.
            if (ComboRouter1.SelectedIndex == 0)
            {
                Det.Routers[0] = 0;
            }
            else
            {
                Det.Routers[0] = (byte)(ComboRouter1.SelectedIndex + 15);
            }

            // A router is stored only when the previous one is set, so the saved chain never has
            // gaps even if a later combo still shows a choice.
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

        #endregion

        #region Software
        /// <summary>
        /// Disables the read, write and disconnect buttons while a pod command runs; the completion
        /// handler enables them again.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
                BtDisconnetti.IsEnabled = enable;
            }));
        }

        /// <summary>
        /// With a read device, shows only write and locks identity and channel fields; a device
        /// flagged as new also gets a random id and is synchronised at once. Without one, these
        /// fields are unlocked.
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
                if (DeviceRead.IsNewDevice)
                {
                    // Null sender and arguments are accepted because neither handler uses them.
                    BtRigenera_Click(null, null);
                    BtSincronizza_Click(null, null);
                }
            }
            else
            {
                BtRigenera.IsEnabled = true;
                BtSincronizza.IsEnabled = true;
                ComboIdWlink.IsEnabled = true;
                ComboCanale.IsEnabled = true;
                TxtIdPeriferica.IsEnabled = true;
            }
        }

        /// <summary>
        /// Controls visibility only; enabling is handled by EnableButtons and the completion
        /// handler.
        /// </summary>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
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
            }));
        }
        #endregion

        #region ButtonClick
            
        /// <summary>
        /// Only meaningful in LAN mode; the validated values stay in Det and the window is not
        /// closed here.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!FROM_LAN)
                return;

            if (DatiCorretti())
            {
                NEW_PROGRAMMING_FROM_PC = true;
            }
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            // Each read starts from the pod's own system id; the completion handler then switches
            // to the id the device reports.
            IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
            ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.SIREN_ADDRESSED, false);
        }

        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent unless every field passes validation and Det is up to date.
            if (!DatiCorretti())
                return;

            EnableButtons(false);
            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.SIREN_ADDRESSED, Det.GetProgramming(false));
        }

        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.SIREN_ADDRESSED);
        }

        /// <summary>
        /// The settings dialog may change the pod's system id, so the label is refreshed on OK.
        /// </summary>
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod frm = new FrmImpostazioniUSBPod();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so the id is 512–65534, inside the range
        /// DatiCorretti accepts.
        /// </summary>
        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            Random rnd = new Random();
            TxtIdPeriferica.Text = Convert.ToString(rnd.Next(512, 65535));
        }

        /// <summary>
        /// Registers the device on the selected channel with the entered device id and the
        /// application's site code, which is also shown as the Wlink id; an already registered
        /// channel is replaced only after confirmation. Subscribers receive the updated entry.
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
            ushort IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            ushort IdSistema = ClsApplication.PrgWlinkSiteCode;
            int canale = ComboCanale.SelectedIndex;
            if (LstPeriferiche[canale].DeviceType == (byte)ClsApplication.enumPeriferiche.NON_REGISTRATO)
            {
                SetComboWlinkId(IdSistema);
                LstPeriferiche[canale].DeviceType = (byte)Device;
                LstPeriferiche[canale].Address = IdPeriferica;
                LstPeriferiche[canale].index = canale;
                SincronizzaDispositivo(LstPeriferiche[canale], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Una periferica è già presente, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    SetComboWlinkId(IdSistema);
                    LstPeriferiche[canale].DeviceType = (byte)Device;
                    LstPeriferiche[canale].Address = IdPeriferica;
                    LstPeriferiche[canale].index = canale;
                    SincronizzaDispositivo(LstPeriferiche[canale], EventArgs.Empty);
                }
            }

        }

        #endregion

        #region UsbPod

        /// <summary>
        /// Runs when any pod command ends; the sender carries the result. Progress is hidden and
        /// buttons re-enabled first. Errors clear the status list; otherwise the last command
        /// decides: disconnect and counter reset are handled before the device-type check, while
        /// read and write results are accepted only from a supported siren type.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            EnableButtons(true);
            ClsUsbPod.UsbPodCmdData result = (ClsUsbPod.UsbPodCmdData)sender;
            if (result.Error != 0)
            {
                string errString = ((ClsUsbPod.EnumUsbPodError)result.Error).ToString().Replace("_", " ");
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + result.Error + ")", true);
                Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        ListBoxStato.Items.Clear();
                    }));
            }
            else
            {
                if (result.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
                {
                    IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                    ClsApplication.ShowMessage("Disconnessione inviata", false);
                }
                else if (result.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_RESET_COUNTER)
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        TxtComunicazioniInviate.Text = "0";
                        TxtComunicazioniNonConfermate.Text = "0";
                        ClsApplication.ShowMessage("Reset contatori eseguito", false);
                    }));
                }
                else if (!PerifericaCorretta(result.TipoPeriferica))
                {
                    // After a wrong device is detected, write, disconnect and synchronisation stay
                    // disabled until a correct device is read.
                    ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            BtScrivi.IsEnabled = false;
                            BtDisconnetti.IsEnabled = false;
                            BtRigenera.IsEnabled = false;
                            BtSincronizza.IsEnabled = false;
                        }));
                }
                else if (result.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
                {
                    // A read without configuration data leaves the form unchanged.
                    if (result.BufferReceived == null)
                    {
                        ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                        return;
                    }
                    if (result.CommunicationHeader != null)
                    {
                        SetInfoData(result.CommunicationHeader);
                    }
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        BtScrivi.IsEnabled = true;
                        BtDisconnetti.IsEnabled = true;
                        BtRigenera.IsEnabled = true;
                        BtSincronizza.IsEnabled = true;
                    }));
                    SetButtons(false, true, true);
                    // Later write, disconnect and reset commands go to the id the device reported.
                    IdInUse = result.IdInUse;
                    // Det is updated before SetDataFromProgramming so the controls show the
                    // device's programming.
                    Det.SetProgramming(result.BufferReceived, false);
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        SetDataFromProgramming();
                    }));

                }
                else if (result.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_WRITE_CONFIGURATION)
                {
                    // After a write, read is offered again and write hidden until the next read.
                    SetButtons(true, false, true);
                }
            }
        }

        /// <summary>
        /// The progress window opens on each progress event and is closed by the completion,
        /// connect and disconnect handlers.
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
        /// Accepts the four Wlink siren types this form can program: BEEP, VOX, FLY and EVO.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == (byte)ClsApplication.enumPeriferiche.BEEP_WLINK)
            {
                return true;
            }
            if (device == (byte)ClsApplication.enumPeriferiche.VOX_WLINK)
            {
                return true;
            }
            if (device == (byte)ClsApplication.enumPeriferiche.FLY_WLINK)
            {
                return true;
            }
            if (device == (byte)ClsApplication.enumPeriferiche.EVO_WLINK)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region valueChanged
        /// <summary>
        /// Mirrors the alarm volume slider into its text box as a whole number; the text is only
        /// for display, since DatiCorretti reads the slider.
        /// </summary>
        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            
            TxtAllarme.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Same mirroring for the signalling volume slider.
        /// </summary>
        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            TxtSegnalazioni.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Clicking the groups box opens the group selection dialog; on OK Det.Gruppi is updated
        /// directly, since DatiCorretti does not read the groups text.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Det == null)
            {
                return;
            }

            FrmSelezioneGruppi frm = new FrmSelezioneGruppi(Det.Gruppi);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                Det.Gruppi = frm.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi);
            }
        }

        #endregion

        /// <summary>
        /// Shared by all router combos so each change re-evaluates which later combos may be used.
        /// </summary>
        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetComboExtender();
        }

        /// <summary>
        /// Sent to IdInUse without disabling buttons; on success the completion handler sets both
        /// counters to 0.
        /// </summary>
        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.SIREN_ADDRESSED);
        }
    }
}
