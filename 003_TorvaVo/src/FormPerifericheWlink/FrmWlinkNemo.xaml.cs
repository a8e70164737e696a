/*
 * Edits the programming of a NEMO_WLINK peripheral in a WPF window, in one of three modes chosen
 * by the constructor: a new device to place in the caller's channel list, a device already read
 * (DeviceRead), or a buffer received over LAN that can only be checked and saved. The PrgWlinkNemo
 * object Det holds the programming buffer: SetDataFromProgramming copies it into the controls, and
 * DatiCorretti validates the controls and writes them back into it. Read, write, disconnect and
 * counter reset go through the shared ClsApplication.usbPod, and its completion event reloads Det,
 * the status list and the buttons. Sync assigns the peripheral to a channel and raises
 * SincronizzaDispositivo.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using FendeLia;
using TorvaVo.Cls;
using UsbPod;
using System.Windows.Input;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkNemo.xaml
    /// </summary>
    public partial class FrmWlinkNemo : Window
    {
        /// <summary>
        /// Raised by BtSincronizza_Click with the updated ClsInfoCanale as sender, not with the
        /// window, so a handler must cast sender to the channel.
        /// </summary>
        public event EventHandler? SincronizzaDispositivo;
        /// <summary>
        /// Set only after InitializeComponent returns, so slider change events raised while XAML
        /// builds the controls are ignored by SliderPersistenza_ValueChanged.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// The same list object the caller passed in; BtSincronizza_Click edits its entries in
        /// place, so the caller sees the new DeviceType and Address.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        /// <summary>
        /// Non-null only in the read-device mode; its presence locks the identity fields and
        /// changes which buttons EnableButtons touches.
        /// </summary>
        public ClsInfoCanale? DeviceRead = null;

        /// <summary>
        /// Holds the programming buffer; every mode creates it in the constructor before any
        /// handler can run.
        /// </summary>
        public FendeLia.PrgWlinkNemo Det;
        /// <summary>
        /// Default type, replaced from the read device in the second constructor and from byte 2 of
        /// the status header in SetInfoData; BtSincronizza_Click stores it as the channel's
        /// DeviceType.
        /// </summary>
        public ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.NEMO_WLINK;
        /// <summary>
        /// Firmware version and revision shown in the status list; SetInfoData replaces these
        /// defaults with bytes 3 and 4 of the header.
        /// </summary>
        private int Fw = 5;
        private int Rev = 0;

        /// <summary>
        /// True only when built from a LAN buffer; it hides the USB pod buttons, disables editing
        /// of identity and routers, and allows BtSalva.
        /// </summary>
        private bool FROM_LAN;
        /// <summary>
        /// Set by BtSalva_Click once the LAN buffer has passed DatiCorretti, so the code that
        /// opened the window can tell that Det holds new programming to send.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC = false;

        /// <summary>
        /// Parallel to WlinkCodes: entry i of both arrays makes item i of ComboIdWlink, so the
        /// combo index is also the index into WlinkCodes.
        /// </summary>
        private string[] WlinkLetter = new string[26] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "T - ", "Z - " };
        /// <summary>
        /// System IDs offered in ComboIdWlink; SetComboWlinkId searches this array and DatiCorretti
        /// reads it by the selected index.
        /// </summary>
        private UInt16[] WlinkCodes = new UInt16[26] { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

        /// <summary>
        /// Radio ID used to address the device in every usbPod call; it starts as the pod's
        /// configured ID, takes the value returned by a read, and goes back to the configured ID
        /// after a disconnect.
        /// </summary>
        private UInt16 IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
        /// <summary>
        /// Costructor
        /// </summary>
        /// <param name="lstCanali">Canali in configurazione</param>
        public FrmWlinkNemo(ref List<ClsInfoCanale> lstCanali)
        {
            // New-device mode: no programming is loaded, so Det keeps whatever PrgWlinkNemo builds
            // by default and the form shows those values.
            this.InitializeComponent();
            this.Det = new PrgWlinkNemo(null);
            this.FormLoaded = true;
            this.LstCanaliCaricati = lstCanali;
        }

        public FrmWlinkNemo(ref List<ClsInfoCanale> lstCanali, ClsInfoCanale deviceRead)
        {
            this.InitializeComponent();
            this.Det = new PrgWlinkNemo(null);
            this.FormLoaded = true;
            /** Pod USB **/
            ClsApplication.usbPod.InitUsbPodLibrary();
            this.LstCanaliCaricati = lstCanali;
            this.DeviceRead = deviceRead;
            // The read device's radio ID replaces the pod's configured ID, so a later write or
            // disconnect reaches the same device.
            this.IdInUse = DeviceRead.RadioIdInUse;
            this.Device = (ClsApplication.enumPeriferiche)deviceRead.DeviceType;
            // Loads the device's programming into Det before Window_Loaded calls
            // SetDataFromProgramming, which then shows it.
            Det.SetProgramming(deviceRead.Programming, false);
            // Fills the status list from the header that came with the read; SetInfoData returns
            // at once if it is null.
            this.SetInfoData(deviceRead.DetectorInfo);
        }

        /// <summary>
        /// LAN mode: the channel list is a new empty one, so the channel combo stays empty and
        /// BtSincronizza is disabled.
        /// </summary>
        public FrmWlinkNemo(byte[] programmingFromLan)
        {
            this.InitializeComponent();
            this.Det = new PrgWlinkNemo(null);
            this.FormLoaded = true;
            this.LstCanaliCaricati = new List<ClsInfoCanale>();
            // Passes true here, while the USB paths pass false; the same flag difference is kept
            // in Det.GetProgramming(false) for USB writes.
            Det.SetProgramming(programmingFromLan, true);
            this.FROM_LAN = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            /** Pod USB **/
            ClsApplication.usbPod.InitUsbPodLibrary();
            // The combos must be filled before SetDataFromProgramming selects indices in them, and
            // the router selections must exist before SetComboExtender reads them.
            this.InitFormData();
            this.SetDataFromProgramming();
            this.SetForm();
            this.SetComboExtender();
            // Runs last because in read-device mode for a new detector it triggers regeneration
            // and sync, which need the channel combo already filled.
            this.RigeneraSincronizzaNuovo();

            this.LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink;

            /** Pod USB **/
            ClsApplication.usbPod.UsbPodConnected += this.UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected += this.UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress += this.UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice += this.UsbPod_UsbPodCompletedDevice;
        }

        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            /** Pod USB **/
            ClsApplication.usbPod.UsbPodConnected -= this.UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected -= this.UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress -= this.UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice -= this.UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// Inizializza il form caricando le informazioni basilari
        /// </summary>
        private void InitFormData()
        {
            // In LAN mode the channel combo is left empty, since the form is only used to edit and
            // save the received buffer.
            if (!this.FROM_LAN)
            {
                this.ComboCanale.Items.Clear();
                foreach (var canale in this.LstCanaliCaricati)
                {
                    this.ComboCanale.Items.Add(canale.Name);
                }
                /* DEVICE READ */
                if (DeviceRead != null)
                {
                    // Read-device mode selects the channel the device was read for, taken from
                    // DeviceRead.Index.
                    this.ComboCanale.SelectedIndex = DeviceRead.Index;
                }
                else
                {
                    this.ComboCanale.SelectedIndex = 0;
                    /** Verifico il primo canale libero **/
                    int freeIndex = this.LstCanaliCaricati.FindIndex(x => (x.DeviceType == 0 && x.Address == 0 && x.Index >= (ClsApplication.NumIplus * 10)));
                    if (freeIndex >= 0 && freeIndex <= this.ComboCanale.Items.Count)
                    {
                        this.ComboCanale.SelectedIndex = freeIndex;
                    }

                }
            }

            /** WLINK LIST ID **/
            this.ComboIdWlink.Items.Clear();
            // Each item shows the letter prefix and the numeric code, for example item 0 reads "A
            // - 6795".
            for (int i = 0; i < this.WlinkCodes.Length; i++)
            {
                ComboBoxItem comboBoxItem = new();
                comboBoxItem.Content = new Label() { Content = this.WlinkLetter[i] + Convert.ToString(this.WlinkCodes[i]) };
                this.ComboIdWlink.Items.Add(comboBoxItem);
            }

            this.ComboRouter1.Items.Clear();
            this.ComboRouter2.Items.Clear();
            this.ComboRouter3.Items.Clear();
            this.ComboRouter4.Items.Clear();
            this.ComboRouter5.Items.Clear();
            this.ComboRouter6.Items.Clear();

            // Index 0 of each router combo is "-" meaning no extender, which is why router bytes
            // and combo indexes are offset.
            this.ComboRouter1.Items.Add("-");
            this.ComboRouter2.Items.Add("-");
            this.ComboRouter3.Items.Add("-");
            this.ComboRouter4.Items.Add("-");
            this.ComboRouter5.Items.Add("-");
            this.ComboRouter6.Items.Add("-");

            // Item k (k from 1) is extender k at address k + 15, so with MaxExtenderWlink 3 the
            // combo holds "-", then addresses 16, 17 and 18.
            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                this.ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                this.ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                this.ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                this.ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                this.ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                this.ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }

            // LAN mode leaves only Save visible and disables every control that sets identity,
            // channel or routing, so only the remaining parameters can change.
            if (this.FROM_LAN)
            {
                this.ComboIdWlink.IsEnabled = false;
                this.ComboCanale.IsEnabled = false;
                this.BtSincronizza.IsEnabled = false;
                this.ComboRouter1.IsEnabled = false;
                this.ComboRouter2.IsEnabled = false;
                this.ComboRouter3.IsEnabled = false;
                this.ComboRouter4.IsEnabled = false;
                this.ComboRouter5.IsEnabled = false;
                this.ComboRouter6.IsEnabled = false;
                this.TxtIdPeriferica.IsEnabled = false;
                this.BtRigenera.IsEnabled = false;
                this.BtUsbPodData.IsEnabled = false;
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
        /// Preimposta il form con i parametri di default
        /// </summary>
        private void SetForm()
        {

        }

        /// <summary>
        /// Enables each router combo only when all the previous ones hold an extender, so routes
        /// are set without gaps; for example with Router1 at 2 and Router2 at "-", combos 3 to 6
        /// are disabled. In LAN mode the enabling done in InitFormData is kept.
        /// </summary>
        private void SetComboExtender()
        {
            if (this.FROM_LAN) return;
            this.ComboRouter2.IsEnabled = this.ComboRouter1.SelectedIndex > 0;
            this.ComboRouter3.IsEnabled = ((this.ComboRouter2.SelectedIndex > 0) && (this.ComboRouter1.SelectedIndex > 0));
            this.ComboRouter4.IsEnabled = ((this.ComboRouter3.SelectedIndex > 0) && (this.ComboRouter2.SelectedIndex > 0) && (this.ComboRouter1.SelectedIndex > 0));
            this.ComboRouter5.IsEnabled = ((this.ComboRouter4.SelectedIndex > 0) && (this.ComboRouter3.SelectedIndex > 0) && (this.ComboRouter2.SelectedIndex > 0) && (this.ComboRouter1.SelectedIndex > 0));
            this.ComboRouter6.IsEnabled = ((this.ComboRouter5.SelectedIndex > 0) && (this.ComboRouter4.SelectedIndex > 0) && (this.ComboRouter3.SelectedIndex > 0) && (this.ComboRouter2.SelectedIndex > 0) && (this.ComboRouter1.SelectedIndex > 0));
        }

        /// <summary>
        /// A code found in WlinkCodes is selected by its index; any other value clears the
        /// selection and is shown as typed text, which DatiCorretti later reads back when
        /// SelectedIndex is -1.
        /// </summary>
        private void SetComboWlinkId(UInt16 Value)
        {
            /* Verifica presenza della codice nel combo */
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

        // *************************************************************************
        // SetInfoData
        // *************************************************************************
        ///<summary>Funzione di set dei dati di stato della periferica collegata</summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null)
            {
                return;
            }

            this.Device = (ClsApplication.enumPeriferiche)buf[2];

            /* Set version */
            this.Fw = buf[3];
            this.Rev = buf[4];
            // The revision is padded to two digits, so Fw 5 and Rev 3 give "5.03".
            string version = this.Fw.ToString() + "." + this.Rev.ToString().PadLeft(2, '0');

            /* verifica RPort installati */
            byte slot = buf[5];

            /* verifica voltaggio batteria */
            ushort voltage = (ushort)((buf[9] << 8) | buf[8]);

            /* verifica temperatura interna */
            ushort temp = (ushort)((buf[11] << 8) | buf[10]);

            /* verifica ore di lavoro */
            uint oreLavoro = (((uint)buf[15]) << 24) | (((uint)buf[14]) << 16) | (((uint)buf[13]) << 8) | (uint)buf[12];
            // Integer division drops partial days, for example 50 hours give 2 days.
            uint giorniLavoro = oreLavoro / 24;

            /* verifica comunicazioni inviate */
            UInt32 comunicazioniInviate = (((uint)buf[19]) << 24) | (((uint)buf[18]) << 16) | (((uint)buf[17]) << 8) | (uint)buf[16];

            /* verifica comunicazioni NON confermate */
            UInt32 comunicazioniNonConfermate = (((uint)buf[23]) << 24) | (((uint)buf[22]) << 16) | (((uint)buf[21]) << 8) | (uint)buf[20];

            // The decoded values are applied through the dispatcher so the controls are changed on
            // the UI thread, whatever thread calls this method.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.SetForm();
                this.ListBoxStato.Items.Clear();
                this.ListBoxStato.Items.Add(this.Device.ToString().Replace("_", " "));
                this.ListBoxStato.Items.Add("Versione: " + version);
                // The voltage is shown divided by 1000, so a raw value of 3600 is displayed as 3.6
                // V.
                this.ListBoxStato.Items.Add("Batteria: " + ((float)((float)voltage / 1000d)).ToString() + " V");
                this.ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
                this.ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro.ToString());
                this.ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro.ToString());

                string slot1 = "-";
                string slot2 = "-";
                /* verifica RFPort slot 1 */
                if ((slot & 1) != 0)
                {
                    slot1 = ((slot & 2) != 0) ? "banda 8" : "banda 4";
                }
                /* verifica RFPort slot 2 */
                if ((slot & 4) != 0)
                {
                    slot2 = ((slot & 8) != 0) ? "banda 8" : "banda 4";
                }
                this.ListBoxStato.Items.Add("RFPort slot 1: " + slot1);
                this.ListBoxStato.Items.Add("RFPort slot 2: " + slot2);

                this.TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
                this.TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();
            }));
        }

        /// <summary>
        /// Imposta i dati del form in base alla programmazione recuperata
        /// </summary>
        private void SetDataFromProgramming()
        {
            // Shows the system ID either as a table entry or as free text when the code is not
            // among WlinkCodes.
            this.SetComboWlinkId(this.Det.IdSistema);

            this.TxtIdPeriferica.Text = this.Det.IdPeriferica.ToString();

            // If a channel already holds this address, it is selected, except in read-device mode
            // where the constructor's channel choice is kept.
            ClsInfoCanale? canale = this.LstCanaliCaricati.Find(x => x.Address == this.Det.IdPeriferica);
            if (canale != null)
            {
                if (this.DeviceRead == null)
                {
                    this.ComboCanale.SelectedIndex = canale.Index;
                }
            }

            // The slider shows the persistence byte and the text box repeats it, because
            // SliderPersistenza_ValueChanged does not update the text while this value is being
            // set.
            this.SliderPersistenza.Value = this.Det.persistenza;
            this.TxtPersistenza.Text = this.SliderPersistenza.Value.ToString();
            this.TxtSupervisione.Text = this.Det.Supervisione.ToString();
            this.TxtRisparmioBatteria.Text = this.Det.RisparmioBatteria.ToString();
            this.TxtGruppi.Text = ClsApplication.GetGruppiString(this.Det.Gruppi);

            // Bit 0 of Flags is solo mode and bit 1 is the TX/RX LED, the same layout DatiCorretti
            // writes back.
            this.ChkLedTxRx.IsChecked = (this.Det.Flags & (1 << 1)) != 0;
            this.ChkSoloMode.IsChecked = (this.Det.Flags & (1 << 0)) != 0;

            // A router byte of 0 means no extender; any other value is the extender address, and
            // subtracting 15 gives the combo index, for example 16 gives index 1, "Wlink Extender
            // 1 | Ind. 16".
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
                // Byte 46 of the programming buffer holds the protocol code; the label is shown
                // only when that byte is not zero.
                this.LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(this.Det.GetProgramming(false)[46]);
                if (this.Det.GetProgramming(false)[46] != 0)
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
        /// Verifica i dati inseriti nel form e carica il buffer di programmazione
        /// </summary>
        /// <returns></returns>
        public bool DatiCorretti()
        {
            // With no table entry selected, the typed text must be a number from 1000 to 65535;
            // otherwise the table code at the selected index is used.
            if (this.ComboIdWlink.SelectedIndex == -1)
            {
                if (ClsApplication.CheckValueLimits(this.ComboIdWlink.Text, 1000, 65535))
                {
                    this.Det.IdSistema = Convert.ToUInt16(this.ComboIdWlink.Text);
                }
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
            {
                this.Det.IdSistema = this.WlinkCodes[this.ComboIdWlink.SelectedIndex];
            }

            // Every check returns false at the first invalid field, so Det may already hold the
            // fields checked before it.
            if (!ClsApplication.CheckValueLimits(this.TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            this.Det.IdPeriferica = Convert.ToUInt16(this.TxtIdPeriferica.Text);

            // The slider value is cast to byte, which truncates any fractional part.
            this.Det.persistenza = (byte)this.SliderPersistenza.Value;

            /* verifica Supervisione */
            if (!ClsApplication.CheckValueLimits(this.TxtSupervisione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            this.Det.Supervisione = Convert.ToByte(this.TxtSupervisione.Text);

            /* verifica Risparmio Batteria */
            if (!ClsApplication.CheckValueLimits(this.TxtRisparmioBatteria.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria non valido [0 - 255]", true);
                return false;
            }
            this.Det.RisparmioBatteria = Convert.ToByte(this.TxtRisparmioBatteria.Text);

            /* Verifica flags */
            UInt32 flags = 0;

            if (this.ChkSoloMode.IsChecked == true)
            {
                flags |= (1 << 0);
            }
            if (this.ChkLedTxRx.IsChecked == true)
            {
                flags |= (1 << 1);
            }
            this.Det.Flags = flags;

            /* verifica routers */
            if (this.ComboRouter1.SelectedIndex == 0)
            {
                this.Det.Routers[0] = 0;
            }
            else
            {
                this.Det.Routers[0] = (byte)(this.ComboRouter1.SelectedIndex + 15);
            } 
            if (this.ComboRouter2.SelectedIndex == 0 || this.Det.Routers[0] == 0)
            {
                this.Det.Routers[1] = 0;
            }
            else
            {
                this.Det.Routers[1] = (byte)(this.ComboRouter2.SelectedIndex + 15);
            }
            if (this.ComboRouter3.SelectedIndex == 0 || this.Det.Routers[1] == 0)
            {
                this.Det.Routers[2] = 0;
            }
            else
            {
                this.Det.Routers[2] = (byte)(this.ComboRouter3.SelectedIndex + 15);
            }
            if (this.ComboRouter4.SelectedIndex == 0 || this.Det.Routers[2] == 0)
            {
                this.Det.Routers[3] = 0;
            }
            else
            {
                this.Det.Routers[3] = (byte)(this.ComboRouter4.SelectedIndex + 15);
            }
            if (this.ComboRouter5.SelectedIndex == 0 || this.Det.Routers[3] == 0)
            {
                this.Det.Routers[4] = 0;
            }
            else
            {
                this.Det.Routers[4] = (byte)(this.ComboRouter5.SelectedIndex + 15);
            }
            if (this.ComboRouter6.SelectedIndex == 0 || this.Det.Routers[4] == 0)
            {
                this.Det.Routers[5] = 0;
            }
            else
            {
                this.Det.Routers[5] = (byte)(this.ComboRouter6.SelectedIndex + 15);
            }

            return true;
        }

        private void EnableButtons(bool enable)
        {
            // Called with false before each pod command and with true from the completion handler;
            // in read-device mode only Write is toggled, because Read and Disconnect stay hidden
            // there.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.BtScrivi.IsEnabled = enable;
                if (this.DeviceRead == null)
                {
                    this.BtLeggi.IsEnabled = enable;
                    this.BtDisconnetti.IsEnabled = enable;
                }
            }));
        }

        /// <summary>
        /// In read-device mode only Write is shown and identity fields are locked; a new detector
        /// also gets a random address and is synced to its channel at once. In the other modes
        /// editing is allowed except over LAN.
        /// </summary>
        public void RigeneraSincronizzaNuovo()
        {
            if (this.DeviceRead != null)
            {
                SetButtons(false, true, false);
                this.BtRigenera.IsEnabled = false;
                this.BtSincronizza.IsEnabled = false;
                this.ComboIdWlink.IsEnabled = false;
                this.ComboCanale.IsEnabled = false;
                this.TxtIdPeriferica.IsEnabled = false;
                if (this.DeviceRead.IsNewDetector)
                {
                    // Passing null for sender and args is allowed because both handlers take
                    // nullable parameters and never read them.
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
        /// Changes only Visibility, unlike EnableButtons which changes IsEnabled; both are
        /// marshalled through the dispatcher because the completion handler calls them too.
        /// </summary>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (leggi)
                {
                    this.BtLeggi.Visibility = Visibility.Visible;
                }
                else
                {
                    this.BtLeggi.Visibility = Visibility.Collapsed;
                }

                if (scrivi)
                {
                    this.BtScrivi.Visibility = Visibility.Visible;
                }
                else
                {
                    this.BtScrivi.Visibility = Visibility.Collapsed;
                }

                if (disconnetti)
                {
                    this.BtDisconnetti.Visibility = Visibility.Visible;
                }
                else
                {
                    this.BtDisconnetti.Visibility = Visibility.Collapsed;
                }
            }));
        }

        /// <summary>
        /// Only valid in LAN mode; nothing is sent, the caller reads NEW_PROGRAMMING_FROM_PC and
        /// Det after the window closes.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!this.FROM_LAN)
            {
                return;
            }
            if (this.DatiCorretti())
            {
                this.NEW_PROGRAMMING_FROM_PC = true;
            }
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Buttons stay disabled until UsbPod_UsbPodCompletedDevice reports the result and
            // enables them again.
            this.EnableButtons(false);
            ClsApplication.usbPod.LetturaDispositivoWlink(this.IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
        }

        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // DatiCorretti copies the form into Det, so it must run before GetProgramming builds
            // the buffer to write; on invalid data nothing is sent and buttons stay enabled.
            if (!DatiCorretti())
            {
                return;
            }
            this.EnableButtons(false);
            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(this.IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming(false));
        }

        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            this.EnableButtons(false);
            // On success the completion handler sets IdInUse back to the pod's configured ID.
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(this.IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod dialog = new FrmImpostazioniUSBPod();
            dialog.ShowDialog();
            // After the settings dialog is confirmed only the ID label is refreshed; IdInUse keeps
            // its current value.
            if (dialog.DialogResult == true)
            {
                this.LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink;
            }
        }

        private void BtRigenera_Click(object? sender, RoutedEventArgs? e)
        {
            var rnd = new Random();
            // Random.Next excludes its upper bound, so the address ranges from 512 to 65534,
            // inside the limits checked by DatiCorretti and BtSincronizza_Click.
            this.TxtIdPeriferica.Text = Convert.ToString(rnd.Next(512, 65535));
        }

        private void BtSincronizza_Click(object? sender, RoutedEventArgs? e)
        {
            if (this.Det == null)
            {
                return;
            }

            /** Controllo address **/
            if (!ClsApplication.CheckValueLimits(this.TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }
            UInt16 address = Convert.ToUInt16(TxtIdPeriferica.Text);
            // The combo is set to the application's site code, which DatiCorretti then stores in
            // Det.IdSistema on the next write or save.
            UInt16 idWlink = ClsApplication.PrgWlinkSiteCode;

            /** Controllo canale **/
            int startIndex = ClsApplication.NumIplus * 10;
            int selectedIndex = this.ComboCanale.SelectedIndex;
            if (selectedIndex < startIndex)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // A channel with DeviceType 0 and Address 0 is free and is taken at once; an occupied
            // one is replaced only after the user confirms with OK.
            if (this.LstCanaliCaricati[selectedIndex].DeviceType == 0 && this.LstCanaliCaricati[selectedIndex].Address == 0)
            {
                SetComboWlinkId(idWlink);

                // The entry in the shared list is updated before the event is raised, so handlers
                // see the new type, address and index.
                this.LstCanaliCaricati[selectedIndex].DeviceType = (byte)this.Device;
                this.LstCanaliCaricati[selectedIndex].Address = address;
                this.LstCanaliCaricati[selectedIndex].Index = selectedIndex;
                this.SincronizzaDispositivo?.Invoke(this.LstCanaliCaricati[selectedIndex], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    SetComboWlinkId(idWlink);

                    this.LstCanaliCaricati[selectedIndex].DeviceType = (byte)this.Device;
                    this.LstCanaliCaricati[selectedIndex].Address = address;
                    this.LstCanaliCaricati[selectedIndex].Index = selectedIndex;
                    this.SincronizzaDispositivo?.Invoke(this.LstCanaliCaricati[selectedIndex], EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Only the single type code 61 is accepted as the right peripheral for this form.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == 61)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Completion of every pod command arrives here with the command data as sender. Progress
        /// is hidden and buttons re-enabled first, then errors, disconnect and counter reset are
        /// handled before the device type check, and only read and write results need the right
        /// peripheral.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object? sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            this.EnableButtons(true);
            var devData = (ClsUsbPod.UsbPodCmdData)sender;

            if (devData.Error != 0)
            {
                // An error ends the handling and clears the status list, so stale data from an
                // earlier read is not left on screen.
                string errore = ((ClsUsbPod.EnumUsbPodError)devData.Error).ToString().Replace("_", " ");
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + devData.Error + ")", true);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.ListBoxStato.Items.Clear();
                }));
                return;
            }

            if (devData.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
            {
                this.IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                ClsApplication.ShowMessage("Disconnessione inviata", false);
                return;
            }

            if (devData.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_RESET_COUNTER)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.TxtComunicazioniInviate.Text = "0";
                    this.TxtComunicazioniNonConfermate.Text = "0";

                    ClsApplication.ShowMessage("Reset contatori eseguito", false);
                }));
                return;
            }

            // A wrong peripheral disables write, disconnect, regenerate and sync even though
            // EnableButtons just enabled them, so nothing can be written to it.
            if (!PerifericaCorretta(devData.TipoPeriferica))
            {
                ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.BtScrivi.IsEnabled = false;
                    this.BtDisconnetti.IsEnabled = false;
                    this.BtRigenera.IsEnabled = false;
                    this.BtSincronizza.IsEnabled = false;
                }));
                return;
            }

            if (devData.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
            {
                // A read with no configuration buffer is treated as a failed connection and leaves
                // Det unchanged.
                if (devData.BufferReceived == null)
                {
                    ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }

                if (devData.CommunicationHeader != null)
                {
                    this.SetInfoData(devData.CommunicationHeader);
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.BtScrivi.IsEnabled = true;
                    this.BtDisconnetti.IsEnabled = true;
                    this.BtRigenera.IsEnabled = true;
                    this.BtSincronizza.IsEnabled = true;
                }));

                this.SetButtons(false, true, true);
                // The ID reported by the device is kept so later write, disconnect and reset
                // commands address the same device.
                this.IdInUse = devData.IdInUse;
                // Det is loaded before the form is refreshed, because SetDataFromProgramming reads
                // all values from Det.
                this.Det.SetProgramming(devData.BufferReceived, false);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.SetDataFromProgramming();
                }));

            }

            // After a write, Read and Disconnect are shown and Write is hidden.
            if (devData.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_WRITE_CONFIGURATION)
            {
                this.SetButtons(true, false, true);
            }
        }

        private void UsbPod_UsbPodProgress(object? sender, EventArgs e)
        {
            // Raised for each transfer step; the progress window is hidden again on completion,
            // connect or disconnect.
            ClsApplication.ShowProgress("USBPod", "Trasferimento dati in corso...");
        }

        private void UsbPod_UsbPodDisconnected(object? sender, EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        private void UsbPod_UsbPodConnected(object? sender, EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        private void SliderPersistenza_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!this.FormLoaded)
            {
                return;
            }
            // The new value is cast to int, so the text shows the whole part only.
            this.TxtPersistenza.Text = ((int)e.NewValue).ToString();
        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Det == null)
            {
                return;
            }
            // The dialog starts from the current groups, and Det and the text change only when it
            // is confirmed with OK.
            FrmSelezioneGruppi frmSelGruppi = new FrmSelezioneGruppi(this.Det.Gruppi);
            frmSelGruppi.ShowDialog();
            if (frmSelGruppi.DialogResult == true)
            {
                this.Det.Gruppi = frmSelGruppi.Gruppi;
                this.TxtGruppi.Text = ClsApplication.GetGruppiString(frmSelGruppi.Gruppi);
            }
        }

        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SetComboExtender();
        }

        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are not disabled here; the completion handler zeroes both counter boxes when
            // the reset succeeds.
            ClsApplication.usbPod.ResetCounterDispositivoWlink(this.IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
    }
}
