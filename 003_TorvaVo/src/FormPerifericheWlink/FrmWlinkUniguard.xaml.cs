/*
 * Edits the programming of one Wlink UNIGUARD peripheral through a WPF window and moves it between
 * the form, a FendeLia.PrgWlinkUniguard object (Det) and either a device or a LAN buffer. A
 * constructor picks the mode. It can start a new detector from a channel list, edit a device
 * already read together with its info header, or edit a programming buffer received over LAN,
 * which hides the USB read, write and disconnect buttons and shows Save. On load the combos are
 * filled, Det is copied into the controls, and the window subscribes to the shared
 * ClsApplication.usbPod events. DatiCorretti validates the controls and writes them back into Det
 * before a write or save. UsbPod completion events update the form, and synchronising a channel
 * raises SincronizzaDispositivo with the changed ClsInfoCanale as sender.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FendeLia;
using TorvaVo.Cls;
using UsbPod;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Interazione logica per FrmWlinkUniguard.xaml
    /// </summary>
    public partial class FrmWlinkUniguard : Window
    {
        #region variabili

        /// <summary>
        /// Raised by BtSincronizza_Click after a channel in LstCanaliCaricati has been given this
        /// device's type and address; the updated ClsInfoCanale is passed as the sender, not in the
        /// event args.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;
            
        /// <summary>
        /// Set right after InitializeComponent in every constructor, so slider ValueChanged events
        /// fired while the XAML is being built are ignored by SliderAccelerometro_ValueChanged.
        /// </summary>
        private bool FormLoaded = false;

        /// <summary>
        /// Shared with the caller through the constructor, so channels claimed in
        /// BtSincronizza_Click change the caller's own ClsInfoCanale objects; the LAN constructor
        /// replaces it with an empty list.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        /// <summary>
        /// Non-null only when the window was opened for a device already read; EnableButtons and
        /// RigeneraSincronizzaNuovo then lock the identity controls and leave only writing
        /// available.
        /// </summary>
        public ClsInfoCanale DeviceRead = null;
        public ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.UNIGUARD;

        /// <summary>
        /// Holds the programming bytes being edited: SetDataFromProgramming copies it into the
        /// controls, DatiCorretti copies the controls back, and GetProgramming supplies the bytes
        /// for a USB write.
        /// </summary>
        public FendeLia.PrgWlinkUniguard Det;
        private int Fw = 5;
        private bool FROM_LAN = false;
        public bool NEW_PROGRAMMING_FROM_PC = false;
        private int Rev = 0;

        /// <summary>
        /// Parallel to WlinkCodes: entry i of both arrays forms item i of ComboIdWlink, so the two
        /// arrays must keep the same length and order.
        /// </summary>
        private string[] WlinkLetter = new string[] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        /// <summary>
        /// Predefined system IDs offered in ComboIdWlink; the selected index is used directly to
        /// pick the code in DatiCorretti and is found again by value in SetComboWlinkId.
        /// </summary>
        private ushort[] WlinkCodes = new ushort[] { 0x1A8B, 0x5C9A, 0x2C4E, 0xDB19, 0x6CE7, 0x27BE, 0x7C9D, 0x642C, 0x4BE3, 0x5DA1, 0x6B4D, 0x9CA1, 0x7DCF, 0x6EAC, 0x92CE, 0xB3E8, 0xC9EA, 0x2DBA, 0xCE5B, 0x85EF, 0x6DEA, 0xA8B6, 0xB2C3, 0xC4D7, 0xD8B1, 0x5DA8 };

        /// <summary>
        /// Radio ID passed to every USB pod command; it starts from the connection settings, is
        /// replaced by the read device's ID in the device constructor or after a successful read,
        /// and goes back to the settings value after a disconnect.
        /// </summary>
        private ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;

        #endregion variabili

        #region Costruttore

        /// <summary>
        /// Nuovo
        /// </summary>
        public FrmWlinkUniguard(ref List<ClsInfoCanale> lstCanali)
        {
            // Mode for a new detector: Det keeps its default programming and DeviceRead stays
            // null, so InitFormData looks for a free channel.
            InitializeComponent();

            this.Det = new FendeLia.PrgWlinkUniguard();//L'oggetto periferica usato per trasferire i dati
            this.FormLoaded = true;
            // The list reference is stored as it is, so edits made here are visible to the caller
            // after the window closes.
            this.LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Mode for a device already read: its programming, radio ID, device type and info header
        /// are loaded before the window is shown.
        /// </summary>
        public FrmWlinkUniguard(ref List<ClsInfoCanale> lstCanali, ClsInfoCanale deviceRead)
        {
            InitializeComponent();

            this.Det = new FendeLia.PrgWlinkUniguard();//L'oggetto periferica usato per trasferire i dati
            this.FormLoaded = true;

            // Called here and again in Window_Loaded.
            ClsApplication.usbPod.InitUsbPodLibrary();
            this.LstCanaliCaricati = lstCanali;
            this.DeviceRead = deviceRead;
            // Later USB commands address the device by the ID it was read with, not by the pod's
            // configured system ID.
            this.IdInUse = this.DeviceRead.RadioIdInUse;
            this.Device = (ClsApplication.enumPeriferiche)deviceRead.DeviceType;
            //Dati body periferica
            Det.SetProgramming(deviceRead.Programming);
            // Fills the status list from the header bytes; a null header leaves Device as cast
            // from DeviceType just above.
            SetInfoData(deviceRead.DetectorInfo);
        }

        /// <summary>
        /// Mode for a LAN buffer: with FROM_LAN set, InitFormData disables the identity and router
        /// controls and shows only Save, and SetDataFromProgramming skips the protocol label.
        /// </summary>
        public FrmWlinkUniguard(byte[] programmingFromLan)
        {
            InitializeComponent();

            this.Det = new FendeLia.PrgWlinkUniguard();//L'oggetto periferica usato per trasferire i dati
            this.FormLoaded = true;

            this.LstCanaliCaricati = new List<ClsInfoCanale>();

            //Dati body periferica
            Det.SetProgramming(programmingFromLan, true);

            // Set after SetProgramming and before Window_Loaded, which reads it in InitFormData
            // and RigeneraSincronizzaNuovo.
            this.FROM_LAN = true;
        }

        /// <summary>
        /// The order matters: InitFormData must fill the combos before SetDataFromProgramming sets
        /// their SelectedIndex, and RigeneraSincronizzaNuovo may click Rigenera and Sincronizza for
        /// a new detector, which needs the channel combo already selected.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.InitUsbPodLibrary();
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            RigeneraSincronizzaNuovo();

            // Shows the pod's configured system ID, which can differ from IdInUse when a read
            // device was passed in.
            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();

            //Connect Usbpod Events
            ClsApplication.usbPod.UsbPodConnected += new EventHandler(UsbPod_UsbPodConnected);
            // The handlers are attached here and removed in Window_Closing; since usbPod is
            // application-wide, a handler left attached would keep receiving events for a closed
            // window.
            ClsApplication.usbPod.UsbPodDisconnected += new EventHandler(UsbPod_UsbPodDisconnected);
            ClsApplication.usbPod.UsbPodProgress += new EventHandler(UsbPod_UsbPodProgress);
            ClsApplication.usbPod.UsbPodCompletedDevice += new EventHandler(UsbPod_UsbPodCompletedDevice);
        }

        /// <summary>
        /// Removing a new delegate for the same method and instance detaches the one added in
        /// Window_Loaded, because delegate equality compares target and method.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //Disconnect Usbpod Events
            ClsApplication.usbPod.UsbPodConnected -= new EventHandler(UsbPod_UsbPodConnected);
            ClsApplication.usbPod.UsbPodDisconnected -= new EventHandler(UsbPod_UsbPodDisconnected);
            ClsApplication.usbPod.UsbPodProgress -= new EventHandler(UsbPod_UsbPodProgress);
            ClsApplication.usbPod.UsbPodCompletedDevice -= new EventHandler(UsbPod_UsbPodCompletedDevice);

            // Forces a full garbage collection after the handlers are removed.
            System.GC.Collect();
        }

        /// <summary>
        /// Fills the channel, ID and router combos and switches the controls between USB mode and
        /// LAN mode; the channel combo is left untouched in LAN mode.
        /// </summary>
        private void InitFormData()
        {
            if (!FROM_LAN)
            {
                ComboCanale.Items.Clear();
                foreach (ClsInfoCanale item in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(item.Name);
                }
                if (this.DeviceRead != null)
                {
                    // For a read device the channel is selected by its stored Index, which assumes
                    // the combo items follow the order of LstCanaliCaricati.
                    ComboCanale.SelectedIndex = this.DeviceRead.Index;
                }
                else
                {
                    ComboCanale.SelectedIndex = 0;

                    // Picks the first channel that is unregistered, has address 0 and lies past
                    // the NumIplus*10 channels kept for IPlus units; if none is found, index 0
                    // stays selected.
                    int i = LstCanaliCaricati.FindIndex(delegate (ClsInfoCanale x) { return x.DeviceType == (byte)ClsApplication.enumPeriferiche.NON_REGISTRATO && x.Address == 0 && x.Index >= ClsApplication.NumIplus * 10; });
                    if (i >= 0 && i <= ComboCanale.Items.Count)
                    {
                        ComboCanale.SelectedIndex = i;
                    }
                }
            }

            // Items are ComboBoxItem objects whose text is the letter plus the decimal code, so a
            // code outside the table can only appear as free text set by SetComboWlinkId.
            ComboIdWlink.Items.Clear();
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                // Convert.ToString on a ushort gives decimal digits, which is also the format
                // DatiCorretti parses when the user types an ID.
                string Name = WlinkLetter[i] + System.Convert.ToString(WlinkCodes[i]);
                item.Content = Name;
                ComboIdWlink.Items.Add(item);
            }

            ComboRouter1.Items.Clear();
            ComboRouter2.Items.Clear();
            ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear();
            ComboRouter5.Items.Clear();
            ComboRouter6.Items.Clear();
            // Item 0 ("-") means no extender, which is why every router index is offset by 15 and
            // not by 16.
            ComboRouter1.Items.Add("-");
            ComboRouter2.Items.Add("-");
            ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-");
            ComboRouter5.Items.Add("-");
            ComboRouter6.Items.Add("-");
            // With MaxExtenderWlink extenders, combo index k (1-based) is labelled address k+15,
            // e.g. index 1 is "Wlink Extender 1 | Ind. 16".
            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }
            
            //Controlli in base alla versione di funzionamento (Disabilito tutte le impostazioni relative a LAN/WAN)
            ComboIdWlink.IsEnabled = !FROM_LAN;
            // In LAN mode identity, channel, router and USB settings controls stay disabled;
            // RigeneraSincronizzaNuovo sets several of them again afterwards.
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

            //Mostro i controlli specifici per la comunicazione da LAN/WAN
            if (FROM_LAN)
            {
                // In LAN mode the only way to keep changes is Save, which sets
                // NEW_PROGRAMMING_FROM_PC for the caller; the USB buttons are hidden.
                BtSalva.Visibility = System.Windows.Visibility.Visible;
                BtLeggi.Visibility = System.Windows.Visibility.Hidden;
                BtScrivi.Visibility = System.Windows.Visibility.Hidden;
                BtDisconnetti.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                BtSalva.Visibility = System.Windows.Visibility.Hidden;
                BtLeggi.Visibility = System.Windows.Visibility.Visible;
                BtScrivi.Visibility = System.Windows.Visibility.Visible;
                BtDisconnetti.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void SetForm()
        {
        }

        /// <summary>
        /// Each router combo is enabled only when every combo before it has an extender chosen,
        /// e.g. Router3 is editable only if Router1 and Router2 are both non-zero; in LAN mode
        /// nothing changes.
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
        /// Looks the value up in WlinkCodes; for example, the table's third code selects index 2. A
        /// value not in the table clears the selection and puts the number as text, which
        /// DatiCorretti then checks against 1000 to 65535.
        /// </summary>
        private void SetComboWlinkId(ushort Value)
        {
            int Index = -1;
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                if (WlinkCodes[i] == Value)
                {
                    Index = i;
                    break;
                }
            }

            if (Index != -1)
            {
                ComboIdWlink.SelectedIndex = Index;
            }
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Decodes the detector info header: byte 2 is the device type, 3 and 4 are the firmware
        /// version, 5 holds the RF slot bits, and from byte 8 on come little-endian voltage,
        /// temperature, working hours and two communication counters.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null)
                return;
            // This replaces the Device field, which BtSincronizza_Click writes into the channel's
            // DeviceType.
            Device = (ClsApplication.enumPeriferiche)buf[2];
            Fw = buf[3];
            Rev = buf[4];
            // The revision is padded to two digits, so Fw 5 and Rev 3 show as "5.03".
            string strVer = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');
            byte slot = buf[5];
            // Low byte first: buf[8]=0x10 and buf[9]=0x0C give 0x0C10 = 3088, shown further down
            // as 3088/1000 = 3.088 V.
            UInt16 voltage = (ushort)((buf[9] << 8) | buf[8]);
            UInt16 temp = (ushort)((buf[11] << 8) | buf[10]);
            // Four bytes, least significant first, into one 32-bit hour count.
            UInt32 oreLavoro = (UInt32)((buf[15] << 24) | (buf[14] << 16) | (buf[13] << 8) | buf[12]);
            // Integer division, so 50 hours give 2 days and the remainder is dropped.
            UInt32 giorniLavoro = (UInt32)((UInt32)oreLavoro / 24);

            UInt32 comunicazioniInviate = (UInt32)((buf[19] << 24) | (buf[18] << 16) | (buf[17] << 8) | (buf[16]));
            UInt32 comunicazioniNonConfermate = (UInt32)((buf[23] << 24) | (buf[22] << 16) | (buf[21] << 8) | (buf[20]));

            // The list and text boxes are updated through the application dispatcher, so the
            // method also works when called from a USB pod event handler.
            System.Windows.Application.Current.Dispatcher.Invoke(delegate ()
                {
                    SetForm();
                    ListBoxStato.Items.Clear();
                    ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                    ListBoxStato.Items.Add("Versione: " + strVer);
                    // Convert.ToSingle(...).ToString() uses the current culture, so the decimal
                    // separator may be a comma.
                    ListBoxStato.Items.Add("Batteria: " + Convert.ToSingle(Convert.ToSingle(voltage) / 1000).ToString() + " V");
                    ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
                    ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro.ToString());
                    ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro.ToString());
                    string bandUsed = "-";
                    string bandUsed2 = "-";
                    // For each slot one bit says whether the slot is used and the next bit picks
                    // band 8 over band 4: slot=0x07 gives slot 1 banda 8 and slot 2 banda 4, and
                    // slot=0x00 shows "-" for both.
                    if ((slot & 0x01) != 0)
                    {
                        if ((slot & 0x02) != 0)
                            bandUsed = "banda 8";
                        else
                            bandUsed = "banda 4";
                    }
                    if ((slot & 0x04) != 0)
                    {
                        if ((slot & 0x08) != 0)
                            bandUsed2 = "banda 8";
                        else
                            bandUsed2 = "banda 4";
                    }

                    ListBoxStato.Items.Add("RFPort slot 1: " + bandUsed);
                    ListBoxStato.Items.Add("RFPort slot 2: " + bandUsed2);

                    TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
                    TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();
                });
        }

        /// <summary>
        /// Copies every field of Det into the controls; it runs at load and again after a
        /// successful read, through the dispatcher.
        /// </summary>
        private void SetDataFromProgramming()
        {
            SetComboWlinkId(Det.IdSistema);
            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();

            if ((LstCanaliCaricati != null) && (LstCanaliCaricati.Count > 0))
            {
                // The channel whose Address matches the programmed peripheral ID is selected, but
                // only when no read device was passed in, so that a read device keeps its own
                // channel.
                ClsInfoCanale FoundDetector = LstCanaliCaricati.Find(delegate (ClsInfoCanale x) { return x.Address == Det.IdPeriferica; });
                if (FoundDetector != null)
                    if (this.DeviceRead == null)
                        ComboCanale.SelectedIndex = FoundDetector.Index;
            }

            TxtSupervisione.Text = Det.Supervisione.ToString();
            TxtGruppi.Text = ClsApplication.GetGruppiString(Det.Gruppi);

            // Each check box shows one bit of the Inputs or VariFlags byte; DatiCorretti rebuilds
            // the same bytes from the same boxes.
            ChkTamper.IsChecked = (Det.Inputs & (byte)PrgWlinkUniguard.EnumFlags.TAMPER_ACTIVE) != 0;
            ChkC1Active.IsChecked = (Det.Inputs & (byte)PrgWlinkUniguard.EnumFlags.C1_ACTIVE) != 0;
            ChkC2Active.IsChecked = (Det.Inputs & (byte)PrgWlinkUniguard.EnumFlags.C2_ACTIVE) != 0;
            ChkAccelerometro.IsChecked = (Det.Inputs & (byte)PrgWlinkUniguard.EnumFlags.MEMS_ACTIVE) != 0;
            ChkSoloMode.IsChecked = (Det.VariFlags & (byte)PrgWlinkUniguard.EnumFlags.SOLO_STANDALONE_MODE) != 0;
            ChkNoCheckLowTemp.IsChecked = (Det.VariFlags & (byte)PrgWlinkUniguard.EnumFlags.NO_BATCHECK_LOW_TEMP) != 0;
            ChkBattery3V.IsChecked = (Det.VariFlags & (byte)PrgWlinkUniguard.EnumFlags.BATTERY_3V) != 0;
            ChkInputsNc.IsChecked = (Det.VariFlags & (byte)PrgWlinkUniguard.EnumFlags.NC_INPUTS) != 0;
            ChkControlloBarriere.IsChecked = ((Det.C1Flags & 0x01) != 0);
            ChkAntirimozione.IsChecked = ((Det.MemsFlags & 0x01) != 0);
            ChkAccelerometroSistemaAcceso.IsChecked = ((Det.MemsFlags & 0x02) != 0);
            SliderAccelerometro.Value = (double)Det.MemsSensibilita;
            TxtAccelerometro.Text = Convert.ToString(Det.MemsSensibilita);
            TxtImpulsi.Text = Convert.ToString(Det.MemsImpulsi);
            TxtIntegrazione.Text = Convert.ToString(Det.MemsIntegrazione);
            TxtRisparmioBatteriaAccelerometro.Text = Convert.ToString(Det.RisparmioBatteriaMems);
            TxtC1Impulsi.Text = Convert.ToString(Det.C1Impulsi);
            TxtC1Integrazione.Text = Convert.ToString(Det.C1Integrazione);
            TxtC1Batteria.Text = Convert.ToString(Det.RisparmioBatteriaC1);
            TxtC2Impulsi.Text = Convert.ToString(Det.C2Impulsi);
            TxtC2Integrazione.Text = Convert.ToString(Det.C2Integrazione);
            TxtC2Batteria.Text = Convert.ToString(Det.RisparmioBatteriaC2);

            // Reverse of the mapping in DatiCorretti: a stored address 16 becomes combo index 1
            // and 0 becomes "-". Setting SelectedIndex fires ComboBoxRouters_SelectionChanged,
            // which updates which combos are enabled.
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
            //mostro il protocollo di comunicazione se diverso da 0
            if (!FROM_LAN)
            {
                // The byte at offset 46 of the programming buffer is turned into a label and the
                // label is shown only when the byte is not zero.
                LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(Det.GetProgramming()[46]); 
                if (Det.GetProgramming()[46] != 0)
                {
                    LbWlinkProtocol.Visibility = Visibility.Visible;
                }
                else
                {
                    LbWlinkProtocol.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Validates the controls one by one and writes each accepted value into Det; at the first
        /// failure it shows a message and returns false, and the fields already written before that
        /// point stay changed in Det.
        /// </summary>
        public bool DatiCorretti()
        {
            // SelectedIndex -1 means the ID was typed or set by SetComboWlinkId outside the table;
            // such an ID must be between 1000 and 65535.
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

            // Peripheral IDs must be at least 0x200 (512), the same lower bound BtRigenera_Click
            // uses when it generates one.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 0x200, 0xFFFF))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            else
                Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);

            #region Byte 14 - Inputs

            // Each checked box adds its flag value to the byte, and an unchecked box leaves the
            // bit at zero.
            byte Inputs = 0;
            if (ChkC1Active.IsChecked == true)
                Inputs = (byte)(Inputs + (byte)PrgWlinkUniguard.EnumFlags.C1_ACTIVE);
            if (ChkC2Active.IsChecked == true)
                Inputs = (byte)(Inputs + (byte)PrgWlinkUniguard.EnumFlags.C2_ACTIVE);
            if (ChkTamper.IsChecked == true)
                Inputs = (byte)(Inputs + (byte)PrgWlinkUniguard.EnumFlags.TAMPER_ACTIVE);
            if (ChkAccelerometro.IsChecked == true)
                Inputs = (byte)(Inputs + (byte)PrgWlinkUniguard.EnumFlags.MEMS_ACTIVE);
            Det.Inputs = Inputs;

            #endregion

            #region Byte 15 - Supervisione
            if (!ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 0xFF))
            {
                ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            else
                Det.Supervisione = Convert.ToByte(TxtSupervisione.Text);
            #endregion

            #region Byte 16
            // The two MEMS option bits are fixed values: 0x01 for anti-removal and 0x02 for
            // accelerometer with the system on; SetDataFromProgramming reads the same masks.
            byte Byte16 = 0;
            if (ChkAntirimozione.IsChecked == true)
                Byte16 = (byte)(Byte16 + 0x01);
            if (ChkAccelerometroSistemaAcceso.IsChecked == true)
                Byte16 = (byte)(Byte16 + 0x02);
            Det.MemsFlags = Byte16;
            #endregion

            #region Byte 17

            //sensibilita accelerometro
            if (!ClsApplication.CheckValueLimits((int)(SliderAccelerometro.Value), 0, 100))
            {
                ClsApplication.ShowMessage("Sensibilità accelerometro non valida [0 - 100]", true);
                return false;
            }
            else
                Det.MemsSensibilita = (byte)SliderAccelerometro.Value;
            #endregion

            #region Byte 18
            if (!ClsApplication.CheckValueLimits(TxtImpulsi.Text, 0, 0xFF))
            {
                ClsApplication.ShowMessage("Numero impulsi Accelerometro non valido [0 - 255]", true);
                return false;
            }
            else
                Det.MemsImpulsi = Convert.ToByte(TxtImpulsi.Text);
            #endregion

            #region Byte 19
            if (!ClsApplication.CheckValueLimits(TxtIntegrazione.Text, 0, 0xFF))
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi accelerometro non valido [0 - 255]", true);
                return false;
            }
            else
                Det.MemsIntegrazione = Convert.ToByte(TxtIntegrazione.Text);
            #endregion

            #region Byte 20
            if (!ClsApplication.CheckValueLimits(TxtRisparmioBatteriaAccelerometro.Text, 0, 0xFF))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria accelerometro non valido [0 - 255]", true);
                return false;
            }
            else
                Det.RisparmioBatteriaMems = Convert.ToByte(TxtRisparmioBatteriaAccelerometro.Text);
            #endregion

            #region Byte 21
            byte Byte21 = 0;
            if (ChkControlloBarriere.IsChecked == true)
                Byte21 = (byte)(Byte21 + 0x01);
            Det.C1Flags = Byte21;
            #endregion

            #region Byte 22
            if (!ClsApplication.CheckValueLimits(TxtC1Impulsi.Text, 0, 0xFF))
            {
                ClsApplication.ShowMessage("Numero impulsi C1 non valido [0 - 255]", true);
                return false;
            }
            else
                Det.C1Impulsi = Convert.ToByte(TxtC1Impulsi.Text);
            #endregion

            #region Byte 23
            if (!ClsApplication.CheckValueLimits(TxtC1Integrazione.Text, 0, 0xFF))
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi C1 non valido [0 - 255]", true);
                return false;
            }
            else
                Det.C1Integrazione = Convert.ToByte(TxtC1Integrazione.Text);
            #endregion

            #region Byte 24
            if (!ClsApplication.CheckValueLimits(TxtC1Batteria.Text, 0, 0xFF))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria C1 non valido [0 - 255]", true);
                return false;
            }
            else
                Det.RisparmioBatteriaC1 = Convert.ToByte(TxtC1Batteria.Text);
            #endregion

            #region Byte 25
            if (!ClsApplication.CheckValueLimits(TxtC2Impulsi.Text, 0, 0xFF))
            {
                ClsApplication.ShowMessage("Numero impulsi C2 non valido [0 - 255]", true);
                return false;
            }
            else
                Det.C2Impulsi = Convert.ToByte(TxtC2Impulsi.Text);
            #endregion

            #region Byte 26
            if (!ClsApplication.CheckValueLimits(TxtC2Integrazione.Text, 0, 0xFF))
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi C2 non valido [0 - 255]", true);
                return false;
            }
            else
                Det.C2Integrazione = Convert.ToByte(TxtC2Integrazione.Text);
            #endregion

            #region Byte 27
            if (!ClsApplication.CheckValueLimits(TxtC2Batteria.Text, 0, 0xFF))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria C2 non valido [0 - 255]", true);
                return false;
            }
            else
                Det.RisparmioBatteriaC2 = Convert.ToByte(TxtC2Batteria.Text);
            #endregion

            #region Byte 28
            byte Byte28 = 0;
            if (ChkSoloMode.IsChecked == true)
                Byte28 = (byte)((byte)(Byte28) + (byte)PrgWlinkUniguard.EnumFlags.SOLO_STANDALONE_MODE);
            if (ChkBattery3V.IsChecked == true)
                Byte28 = (byte)((byte)(Byte28) + (byte)PrgWlinkUniguard.EnumFlags.BATTERY_3V);
            if (ChkInputsNc.IsChecked == true)
                Byte28 = (byte)((byte)(Byte28) + (byte)PrgWlinkUniguard.EnumFlags.NC_INPUTS);
            if (ChkNoCheckLowTemp.IsChecked == true)
                Byte28 = (byte)((byte)(Byte28) + (byte)PrgWlinkUniguard.EnumFlags.NO_BATCHECK_LOW_TEMP);
            Det.VariFlags = Byte28;
            #endregion

            // Router combo index i is the extender at address i+15; index 0 ("-") is stored as 0.
            Det.Routers[0] = (byte)(ComboRouter1.SelectedIndex > 0 ? ComboRouter1.SelectedIndex + 15 : 0);
            // The router path is kept contiguous: a router is saved only if the one before it is
            // non-zero, so "16, -, 18" is stored as 16, 0, 0.
            Det.Routers[1] = (byte)(ComboRouter2.SelectedIndex > 0 && Det.Routers[0] != 0 ? ComboRouter2.SelectedIndex + 15 : 0);
            Det.Routers[2] = (byte)(ComboRouter3.SelectedIndex > 0 && Det.Routers[1] != 0 ? ComboRouter3.SelectedIndex + 15 : 0);
            Det.Routers[3] = (byte)(ComboRouter4.SelectedIndex > 0 && Det.Routers[2] != 0 ? ComboRouter4.SelectedIndex + 15 : 0);
            Det.Routers[4] = (byte)(ComboRouter5.SelectedIndex > 0 && Det.Routers[3] != 0 ? ComboRouter5.SelectedIndex + 15 : 0);
            Det.Routers[5] = (byte)(ComboRouter6.SelectedIndex > 0 && Det.Routers[4] != 0 ? ComboRouter6.SelectedIndex + 15 : 0);

            // Reached only when every field passed, after which Det.GetProgramming() reflects the
            // whole form.
            return true;
        }

        /// <summary>
        /// With a read device Read and Disconnect stay as they are, and only Write is toggled.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(delegate ()
                {
                    BtScrivi.IsEnabled = enable;
                    if (this.DeviceRead == null)
                    {
                        BtLeggi.IsEnabled = enable;
                        BtDisconnetti.IsEnabled = enable;
                    }
                });
        }

        /// <summary>
        /// For a read device the identity controls are locked and only Write is visible; if the
        /// device is flagged new, a random ID is generated and the channel is synchronised at once,
        /// which can raise SincronizzaDispositivo while the window loads.
        /// </summary>
        public void RigeneraSincronizzaNuovo()
        {
            if (this.DeviceRead != null)
            {
                SetButtons(false, true, false);
                BtRigenera.IsEnabled = false;
                BtSincronizza.IsEnabled = false;
                ComboIdWlink.IsEnabled = false;
                ComboCanale.IsEnabled = false;
                TxtIdPeriferica.IsEnabled = false;
                // The handlers are called directly with null arguments; neither handler uses
                // sender or e.
                if (this.DeviceRead.IsNewDetector)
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
        /// Sets the visibility of Read, Write and Disconnect through the dispatcher, so the
        /// completion event handler can call it.
        /// </summary>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(delegate ()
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

        #endregion

        #region Bottoni

        /// <summary>
        /// After the settings dialog confirms, only the label is refreshed; IdInUse keeps its
        /// current value.
        /// </summary>
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod frmSet = new FrmImpostazioniUSBPod();

            frmSet.ShowDialog();

            if (frmSet.DialogResult == true)
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
        }

        #region Rigenera/Sincronizza

        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            Random rnd = new Random();

            // Random.Next excludes the upper bound, so the new ID is between 512 and 65534, inside
            // the range DatiCorretti accepts.
            TxtIdPeriferica.Text = Convert.ToString(rnd.Next(0x200, 0xFFFF));
        }
            
        /// <summary>
        /// Claims the selected channel for this device: channels below NumIplus*10 are refused, a
        /// free channel is taken at once, and an occupied one only after the user confirms with
        /// Yes.
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            // verifica data
            if (Det == null)
                return;
            // Checks the same range as DatiCorretti, so a value accepted here is also valid at
            // write time.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 0x200, 0xFFFF))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }
            UInt16 IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);

            // verifica indirizzo
            UInt16 WlinkSiteCode = ClsApplication.PrgWlinkSiteCode;

            // The first NumIplus*10 channels belong to IPlus units; with 2 IPlus, channels 0 to 19
            // are refused.
            int StartSlot = ClsApplication.NumIplus * 10;
            int slot = ComboCanale.SelectedIndex;

            // assegno il nuovo indirizzo del rivelatore
            if (slot < StartSlot)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }
            else if ((LstCanaliCaricati[slot].DeviceType == (byte)ClsApplication.enumPeriferiche.NON_REGISTRATO) && (LstCanaliCaricati[slot].Address == 0))
            {
                // il canale è libero lo occupo
                SetComboWlinkId(WlinkSiteCode);
                // The shared ClsInfoCanale is changed in place, so the caller's list already holds
                // the new type and address when the event fires.
                LstCanaliCaricati[slot].DeviceType = (byte)Device;
                LstCanaliCaricati[slot].Address = IdPeriferica;
                LstCanaliCaricati[slot].Index = slot;
                // The system ID combo is first set to PrgWlinkSiteCode, so the device is written
                // with the site code on the next write.
                SincronizzaDispositivo(LstCanaliCaricati[(int)slot], EventArgs.Empty);

            }
            else if (System.Windows.MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                SetComboWlinkId(WlinkSiteCode);
                LstCanaliCaricati[slot].DeviceType = (byte)Device;
                LstCanaliCaricati[slot].Address = IdPeriferica;
                LstCanaliCaricati[slot].Index = slot;
                SincronizzaDispositivo(LstCanaliCaricati[(int)slot], EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Only in LAN mode: a valid form sets NEW_PROGRAMMING_FROM_PC, and the caller reads the
        /// flag and Det after the window closes; an invalid form leaves the flag unchanged.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!FROM_LAN)
                return;

            if (DatiCorretti())
                NEW_PROGRAMMING_FROM_PC = true;
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);

            // Buttons stay disabled until UsbPod_UsbPodCompletedDevice enables them again; the
            // result comes back only through that event.
            ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
        }

        /// <summary>
        /// The form is validated into Det before any command is sent, so a rejected field never
        /// reaches the device.
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti())
                return;
            EnableButtons(false);

            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming());
        }

        /// <summary>
        /// On completion the handler resets IdInUse to the pod's configured ID.
        /// </summary>
        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        #endregion

        #region UsbPod Events

        /// <summary>
        /// Accepts only device type code 24 from the completion result; any other type disables the
        /// write and identity buttons.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == 24)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Handles the end of every USB pod command; the sender is the UsbPodCmdData result. The
        /// checks run in order: errors, then disconnect and counter reset, which skip the device
        /// type check, then device type, then read and write.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, System.EventArgs e)
        {
            ClsApplication.HideProgress();
            EnableButtons(true);

            // casto l'argomento sender nel formato corretto
            ClsUsbPod.UsbPodCmdData res = (ClsUsbPod.UsbPodCmdData)sender;

            // On any error the status list is cleared and the form is left as it is; EnableButtons
            // has already enabled the buttons again.
            if (res.Error != (byte)ClsUsbPod.EnumUsbPodError.NO_ERR)
            {
                string messageError = res.Error.ToString().Replace("_", " ");
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + res.Error.ToString() + ")");
                System.Windows.Application.Current.Dispatcher.Invoke(delegate ()
                    {
                        ListBoxStato.Items.Clear();
                    });
                return;
            }

            // operazione conclusa da periferica
            if (res.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
            {
                // After a disconnect, later commands address the pod's configured system ID again.
                this.IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                ClsApplication.ShowMessage("Disconnessione inviata");


                return;
            }

            // The counters shown in the form are set to zero locally, without reading them back
            // from the device.
            if (res.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_RESET_COUNTER)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(delegate ()
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    ClsApplication.ShowMessage("Reset contatori eseguito");
                });
                return;
            }


            // Write and identity buttons are disabled, so a device of the wrong type cannot be
            // written from this window.
            if (!PerifericaCorretta(res.TipoPeriferica))
            {
                ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto");
                System.Windows.Application.Current.Dispatcher.Invoke(delegate ()
                    {
                        BtScrivi.IsEnabled = false;
                        BtDisconnetti.IsEnabled = false;
                        BtRigenera.IsEnabled = false;
                        BtSincronizza.IsEnabled = false;
                    });
                return;
            }

            // A read with no received buffer stops here, so Det keeps its previous programming.
            if (res.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
            {
                if (res.BufferReceived == null)
                {
                    ClsApplication.ShowMessage("Connessione con dispositivo non riuscita");
                    return;
                }

                
                // ho letto da seriale una periferica corretta
                // visualizzo le informazioni
                if (res.CommunicationHeader != null)
                {
                    SetInfoData(res.CommunicationHeader);
                }

                // After a good read, writing, disconnecting and changing identity are allowed even
                // when a read device locked them at load.
                System.Windows.Application.Current.Dispatcher.Invoke(delegate ()
                    {
                        BtScrivi.IsEnabled = true;
                        BtDisconnetti.IsEnabled = true;
                        BtRigenera.IsEnabled = true;
                        BtSincronizza.IsEnabled = true;
                    });

                SetButtons(false, true, true);

                // Later write, disconnect and reset commands address the ID the device answered
                // with.
                IdInUse = res.IdInUse;
                // Det is replaced before SetDataFromProgramming, so the controls show exactly what
                // was read.
                Det.SetProgramming(res.BufferReceived);
                System.Windows.Application.Current.Dispatcher.Invoke(delegate ()
                    {
                        SetDataFromProgramming();
                    });

            }
            // After a write, Read becomes visible again and Write is hidden until the next read.
            if (res.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_WRITE_CONFIGURATION)
                SetButtons(true, false, true);
        }

        /// <summary>
        /// Every progress event shows the same progress window again; the completed, connected and
        /// disconnected events hide it.
        /// </summary>
        private void UsbPod_UsbPodProgress(object sender, System.EventArgs e)
        {
            // risultato operazione
            ClsApplication.ShowProgress("USBPod", "Trasferimento dati in corso...");
        }

        private void UsbPod_UsbPodDisconnected(object sender, System.EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        private void UsbPod_UsbPodConnected(object sender, System.EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        #endregion

        /// <summary>
        /// Keeps the text box in step with the slider as an integer; DatiCorretti reads the slider,
        /// not the text box.
        /// </summary>
        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Groups are edited only through the selection dialog; Det.Gruppi is written at once on
        /// OK, before DatiCorretti runs.
        /// </summary>
        private void TxtGruppi_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            if (Det == null)
                return;

            FrmSelezioneGruppi FrmGruppi = new FrmSelezioneGruppi(Det.Gruppi);
            FrmGruppi.ShowDialog();
            if (FrmGruppi.DialogResult == true)
            {
                Det.Gruppi = FrmGruppi.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(FrmGruppi.Gruppi);
            }

        }

        /// <summary>
        /// Shared by all six router combos, so any change updates which of the later combos are
        /// enabled.
        /// </summary>
        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetComboExtender();
        }

        /// <summary>
        /// The result comes back through the completion event, which zeroes the counters shown in
        /// the form.
        /// </summary>
        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
    }
}
