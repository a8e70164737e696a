/*
 * Shows a WPF window for viewing and editing the programming of a Wlink SENSE peripheral. The
 * programming can come from a blank default, from a device already read over USB, or from a binary
 * buffer. The programming lives in `Det`: `SetDataFromProgramming` copies it into the controls,
 * and `DatiCorretti` validates the controls and writes them back. Reads, writes, disconnects and
 * counter resets go through the shared `ClsApplication.usbPod`, whose completion event updates
 * `Det`, `IdInUse` and the buttons. Binding a channel updates an entry of the caller's channel
 * list in place and raises `SincronizzaDispositivo`.
 */
using FendeLia;
using TorvaVo.Cls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UsbPod;
using static TorvaVo.Cls.ClsApplication;



namespace TorvaVo.FormPerifericheWlink;


/// <summary>
/// Logica di interazione per FrmWlinkSense.xaml
/// </summary>
public partial class FrmWlinkSense : Window
{
    //-------------------------------------------------------------------------
    public event EventHandler? SincronizzaDispositivo;

    //------------------------------------------------------------------------------
    private readonly bool FormLoaded = false;


    /// <summary>
    /// Channel table shared with the caller. `BtSincronizza_Click` changes its entries in place,
    /// and each entry's `Index` is used as a position in `ComboCanale`.
    /// </summary>
    public List<ClsInfoCanale> LstCanaliCaricati = new();
    /// <summary>
    /// Set only by the USB constructor. When it is non-null, the channel, ID and read/disconnect
    /// controls are locked to this device.
    /// </summary>
    public ClsInfoCanale? DeviceRead;


    /// <summary>
    /// Overwritten by the device type in the USB constructor and in `SetInfoData`. This value is
    /// written into the channel entry on synchronization.
    /// </summary>
    public enumPeriferiche Device = enumPeriferiche.SENSE;
    public PrgWlinkSense Det;
    /// <summary>
    /// Firmware version and revision shown in the status list. The defaults hold until
    /// `SetInfoData` parses a status header.
    /// </summary>
    private int Fw = 5;
    private int Rev = 0;
    /// <summary>
    /// True only after the binary-buffer constructor. It disables every USB and identity control
    /// and shows only the save button.
    /// </summary>
    private bool FROM_LAN;

    #region variabili Wlink

    /// <summary>
    /// Display prefixes, paired by index with `WlinkCodes`. Both arrays have 26 entries, so item i
    /// of `ComboIdWlink` shows letter i followed by code i.
    /// </summary>
    private readonly string[] WlinkLetter = new string[]
    {
            "A - ","B - ","C - ","D - ","E - ","F - ",
            "G - ", "H - ","I - ","J - ","K - ", "L - ",
            "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ",
            "S - ", "T - ", "U - ", "V - ", "W - ", "X - ",
            "Y - ", "Z - ",
    };

    /// <summary>
    /// Selectable Wlink system IDs. A combo selection index maps straight to the code at that
    /// position.
    /// </summary>
    private readonly ushort[] WlinkCodes = new ushort[]
    {
            6795, 23706, 11342, 56089, 27879, 10174,
            31901, 25644, 19427, 23969, 27469, 40097,
            32207, 28332, 37582, 46056, 51690, 11706,
            52827, 34287, 28138, 43190, 45763, 50391,
            55473, 23976,
    };

    /// <summary>
    /// Radio ID used to address USB commands. It starts as the application's Wlink system ID,
    /// becomes the device's own ID after a USB read, and goes back to the application ID after a
    /// disconnect.
    /// </summary>
    private ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
    #endregion



    /// <summary>
    ///  Form con dati da LAN
    /// </summary>
    /// <param name="lstCanali"></param>
    public FrmWlinkSense(ref List<ClsInfoCanale> lstCanali)
    {
        // Starts from a default programming with no channel preselected. `DeviceRead` stays null
        // and `FROM_LAN` stays false, so the read, write and disconnect buttons stay usable.
        InitializeComponent();

        Det = new PrgWlinkSense(null);

        FormLoaded = true;
        LstCanaliCaricati = lstCanali;
    }


    /// <summary>
    /// Form con dati da USB
    /// </summary>
    /// <param name="det"></param>
    public FrmWlinkSense(ref List<ClsInfoCanale> lstCanali, ClsInfoCanale deviceRead)
    {
        InitializeComponent();

        // `Det` is filled from the device's programming and status header here, before
        // `Window_Loaded` copies it into the controls.
        Det = new PrgWlinkSense(null);

        FormLoaded = true;
        ClsApplication.usbPod.InitUsbPodLibrary();
        LstCanaliCaricati = lstCanali;
        DeviceRead = deviceRead;
        // Later commands must address the device by the ID it was read with, not by the
        // application ID.
        IdInUse = DeviceRead.RadioIdInUse;
        Device = (enumPeriferiche)deviceRead.DeviceType;
        Det.SetProgramming(deviceRead.Programming, false);
        SetInfoData(deviceRead.DetectorInfo);
    }

    /// <summary>
    /// Form DA FILE BINARIO
    /// </summary>
    /// <param name="det"></param>
    public FrmWlinkSense(byte[] programmingFromLan)
    {
        // Used to edit a stored programming without a device attached. With an empty channel list,
        // `InitFormData` leaves `ComboCanale` empty.
        InitializeComponent();

        Det = new PrgWlinkSense(null);

        FormLoaded = true;
        LstCanaliCaricati = new List<ClsInfoCanale>();
        Det.SetProgramming(programmingFromLan, IsLan: true);
        FROM_LAN = true;
    }

    //------------------------ EVENTI WINDOW -----------------------------------
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // `InitFormData` must fill the combos before `SetDataFromProgramming` selects items in
        // them. `SetComboExtender` runs after the router selections so each router's enabled state
        // matches them. `RigeneraSincronizzaNuovo` runs last because it relies on the channel
        // already being selected.
        ClsApplication.usbPod.InitUsbPodLibrary();
        InitFormData();
        SetDataFromProgramming();
        SetForm();
        SetComboExtender();
        RigeneraSincronizzaNuovo();

        LbPodId.Content = "ID: " + TipoConnessione.IdSistemaWlink.ToString();

        // `usbPod` is an application-wide object. `Window_Closing` detaches these handlers,
        // otherwise later USB events would still reach this closed window.
        ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
        ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
        ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
        ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
    }

    private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
        ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
        ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
        ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
    }

    //------------------------ info da form ------------------------------------
    /// <summary>
    /// Inizializza i dati del form relativi alle programmazioni della periferica
    /// </summary> 
    private void InitFormData()
    {
        // The channel combo is filled in the same order as `LstCanaliCaricati`, so a combo index
        // equals a list index.
        if (!FROM_LAN)
        {
            ComboCanale.Items.Clear();

            foreach (ClsInfoCanale c in LstCanaliCaricati)
            {
                ComboCanale.Items.Add(c.Name);
            }


            if (DeviceRead != null)
            {
                // For a device read over USB, its own channel is selected, even if that channel is
                // already occupied.
                ComboCanale.SelectedIndex = DeviceRead.Index;
            }
            else
            {
                ComboCanale.SelectedIndex = 0;

                // Picks the first free channel (unregistered, address 0) at or beyond the IPlus
                // area, which is the first `NumIplus * 10` channels. For example, with `NumIplus`
                // = 2, channels 0–19 are skipped. If nothing matches, `FindIndex` returns -1 and
                // channel 0 stays selected.
                var fn = LstCanaliCaricati.FindIndex(x =>
                x.DeviceType == (byte)enumPeriferiche.NON_REGISTRATO
                && x.Address == 0
                && !(x.Index < NumIplus * 10));

                if (fn >= 0 && fn <= ComboCanale.Items.Count)
                {
                    ComboCanale.SelectedIndex = fn;
                }
            }
        }

        ComboIdWlink.Items.Clear();

        for (int i = 0; i < WlinkCodes.Length; i++)
        {
            ComboBoxItem c = new();

            c.Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]);
            ComboIdWlink.Items.Add(c);
        }

        ComboRouter1.Items.Clear();
        ComboRouter2.Items.Clear();
        ComboRouter3.Items.Clear();
        ComboRouter4.Items.Clear();
        ComboRouter5.Items.Clear();
        ComboRouter6.Items.Clear();

        // Item 0 of each router combo means "no extender". Item i+1 is extender i+1 at address
        // i+16, so a selection index s > 0 corresponds to address s + 15.
        ComboRouter1.Items.Add("-");
        ComboRouter2.Items.Add("-");
        ComboRouter3.Items.Add("-");
        ComboRouter4.Items.Add("-");
        ComboRouter5.Items.Add("-");
        ComboRouter6.Items.Add("-");

        for (int i = 0; i < MaxExtenderWlink; i++)
        {
            ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
        }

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

        // The binary-buffer mode has no device to talk to, so only saving back to the caller is
        // offered.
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

    private void SetComboExtender()
    {
        if (FROM_LAN) return;
        // Enforces a contiguous chain: a router combo is enabled only when every combo before it
        // has an extender selected. For example, if router 1 is set and router 2 is "-", routers
        // 3–6 are disabled. Binary-buffer mode keeps them all disabled.
        ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;
        ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
    }

    /// <summary>
    /// Imposta la combo che lista gli ID Wlink seconfo il loro codice reale
    /// </summary>
    /// <param name="Value"></param>
    private void SetComboWlinkId(ushort Value)
    {
        // Linear search for the code in `WlinkCodes`. If the value is not a table code, the
        // selection is cleared and the raw number is put in the combo text. `DatiCorretti` then
        // parses that text, because `SelectedIndex` is -1.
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
    /// Elabora i dati letti dallo sense e li visualizza nei box informativi a destra
    /// </summary>
    /// <param name="buf">Buffer letto dallo sense tramite il comando di stato</param>
    private void SetInfoData(byte[] buf)
    {
        if (buf == null)
        {
            return;
        }

        // Status header layout: byte 2 is the device type, bytes 3–4 are the version, and byte 5
        // holds the RF slot bits. The multi-byte fields below are little-endian.
        Device = (enumPeriferiche)buf[2];
        Fw = buf[3];
        Rev = buf[4];
        // The revision is padded to two digits. For example, Fw 5 and Rev 3 give "5.03".
        var version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');
        var slot = buf[5];
        // Millivolts in bytes 8–9. For example, buf[8]=0x8C and buf[9]=0x0C give 3212, displayed
        // as 3.212 V.
        var voltage = (ushort)((buf[9] << 8) | buf[8]);
        var temp = (ushort)((buf[11] << 8) | buf[10]);
        uint OreLavoro = ((uint)(buf[15]) << 24) | ((uint)(buf[14]) << 16) | ((uint)(buf[13]) << 8) | buf[12];
        // Integer division, so 50 hours shows as 2 days.
        var GiorniLavoro = OreLavoro / 24;

        var MyComunicazioniInviate = (((uint)(buf[19])) << 24) | ((uint)(buf[18]) << 16) | ((uint)(buf[17]) << 8) | buf[16];
        var MyComunicazioniNonConfermate = (((uint)(buf[23])) << 24) | ((uint)(buf[22]) << 16) | ((uint)(buf[21]) << 8) | buf[20];

        byte batteryCharge = 0;
        byte k = 24;

        // k starts at 24 and is incremented six times, so the battery percentage is read from byte
        // 30. The buffer must therefore hold at least 31 bytes. A value of 0 hides the
        // battery-level line.
        if (k != 0) { k++; k++; k++; k++; k++; k++; batteryCharge = buf[k++]; }


        // Runs on the UI thread because this method is also called from USB completion events.
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            SetForm();

            ListBoxStato.Items.Clear();
            ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
            ListBoxStato.Items.Add("Versione: " + version);
            ListBoxStato.Items.Add("Batteria: " + ((float)(voltage / 1000.0)).ToString() + " V");
            ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
            ListBoxStato.Items.Add("Ore di erogazione: " + OreLavoro.ToString());
            ListBoxStato.Items.Add("Giorni di erogazione: " + GiorniLavoro.ToString());

            if (batteryCharge > 0)
            {
                ListBoxStato.Items.Add("Livello batteria: " + batteryCharge.ToString() + " %");
            }

            string slot1 = "-";
            string slot2 = "-";

            // For each RF slot, the lower bit means a module is present and the higher bit chooses
            // band 8 over band 4. For example, slot = 0x07 gives slot 1 "banda 8" and slot 2
            // "banda 4".
            if ((slot & 0x01) != 0)
            {
                if ((slot & 0x02) != 0)
                {
                    slot1 = "banda 8"; ;
                }
                else
                {
                    slot1 = "banda 4";
                }
            }

            if ((slot & 0x04) != 0)
            {
                if ((slot & 0x08) != 0)
                {
                    slot2 = "banda 8"; ;
                }
                else
                {
                    slot2 = "banda 4";
                }


            }

            ListBoxStato.Items.Add("RFPort slot 1: " + slot1);
            ListBoxStato.Items.Add("RFPort slot 2: " + slot2);

            TxtComunicazioniInviate.Text = MyComunicazioniInviate.ToString();
            TxtComunicazioniNonConfermate.Text = MyComunicazioniNonConfermate.ToString();

        }));
    }

    /// <summary>
    /// Elabora i dati ricevuti dallo sense e li visualizza nei controlli della schermata
    /// </summary>
    private void SetDataFromProgramming()
    {
        SetComboWlinkId(Det.IdSistema);
        TxtIdPeriferica.Text = Convert.ToString(Det.IdPeriferica);

        // Selects the channel whose address equals the programmed peripheral ID. With a USB-read
        // device, the channel chosen in `InitFormData` is kept.
        var fn = LstCanaliCaricati.Find(x => x.Address == Det.IdPeriferica);

        if (fn != null && DeviceRead == null)
        {
            ComboCanale.SelectedIndex = fn.Index;
        }

        SliderSensibilita.Value = Det.Sensibilita;
        SliderPersistenza.Value = Det.persistenza;

        TxtSensibilita.Text = SliderSensibilita.Value.ToString();
        TxtPersistenza.Text = SliderPersistenza.Value.ToString();

        TxtSupervisione.Text = Det.Supervisione.ToString();
        TxtRisparmioBatteria.Text = Det.RisparmioBatteria.ToString();
        TxtGruppi.Text = GetGruppiString(Det.Gruppi);

        // Only one axis radio button is checked: the lowest set bit wins in the order X, Y, Z. For
        // example, Axes = 6 checks Y, and 0 checks "none".
        if ((Det.Axes & 1) != 0)
        {
            RbX.IsChecked = true;
        }
        else if ((Det.Axes & 2) != 0)
        {
            RbY.IsChecked = true;
        }
        else if ((Det.Axes & 4) != 0)
        {
            RbZ.IsChecked = true;
        }
        else
        {
            RbNone.IsChecked = true;
        }

        // Flag bit mapping, kept in step with `DatiCorretti`: bit 0 is solo mode, bit 1 tamper,
        // bit 2 inhibit system off, bit 3 low-battery LED, bit 4 TX/RX LED, bit 5 magnetic
        // contact, bit 6 antimask, bit 7 no battery check at low temperature.
        ChkTamper.IsChecked = (Det.Flags & 2) != 0;
        ChkInhibitSystemOff.IsChecked = (Det.Flags & 4) != 0;
        ChkLedBatteriaScarica.IsChecked = (Det.Flags & 8) != 0;
        ChkLedTxRx.IsChecked = (Det.Flags & 16) != 0;
        ChkContattoMagnetico.IsChecked = (Det.Flags & 32) != 0;
        ChkAntimask.IsChecked = (Det.Flags & 64) != 0;
        ChkNoBatcheckLowTemp.IsChecked = (Det.Flags & 128) != 0;

        ChkSoloMode.IsChecked = (Det.Flags & 0x0001) != 0;

        // Router addresses are turned back into combo indices: 0 selects "-", and address 16
        // selects index 1.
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

        if (!FROM_LAN)
        {
            // Byte 46 of the programming buffer holds the Wlink protocol. The label is shown only
            // when that byte is non-zero.
            LbWlinkProtocol.Content = GetWlinkProtocol(Det.GetProgramming(false)[46]);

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

    /// <summary>
    /// Elabora i valori dei campi dati in Det e controlla che siano corretti
    /// </summary>
    public bool DatiCorretti()
    {
        // Fields are written into `Det` one by one as they pass validation. If a check fails,
        // `false` is returned, but the fields already assigned keep their new values.
        if (ComboIdWlink.SelectedIndex == -1)
        {
            // A system ID outside the table is accepted only as typed text within 1000–65535.
            if (CheckValueLimits(ComboIdWlink.Text, 1000, 65535))
            {
                Det.IdSistema = Convert.ToUInt16(ComboIdWlink.Text);
            }
            else
            {
                ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                return false;
            }
        }
        else
        {
            Det.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];
        }

        if (!CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
        {
            ShowMessage("Id periferica non valido [512 - 65535]", true);
            return false;
        }

        Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);

        Det.Sensibilita = (byte)SliderSensibilita.Value;
        Det.persistenza = (byte)SliderPersistenza.Value;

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

        ushort MyAxis = 0;
        // Only one radio button is checked, so at most one of these assignments applies. The
        // resulting values are the same bit values read back in `SetDataFromProgramming`.
        if (RbX.IsChecked == true) MyAxis = 1;
        if (RbY.IsChecked == true) MyAxis = 2;
        if (RbZ.IsChecked == true) MyAxis = 4;
        if (RbNone.IsChecked == true) MyAxis = 0;
        Det.Axes = MyAxis;

        uint MyFlags = 0;
        if (ChkTamper.IsChecked == true) MyFlags |= 2;
        if (ChkInhibitSystemOff.IsChecked == true) MyFlags |= 4;
        if (ChkLedBatteriaScarica.IsChecked == true) MyFlags |= 8;
        if (ChkLedTxRx.IsChecked == true) MyFlags |= 16;
        if (ChkContattoMagnetico.IsChecked == true) MyFlags |= 32;
        if (ChkAntimask.IsChecked == true) MyFlags |= 64;
        if (ChkNoBatcheckLowTemp.IsChecked == true) MyFlags |= 128;
        if (ChkSoloMode.IsChecked == true) MyFlags |= 0x0001;

        Det.Flags = MyFlags;

        // Each router slot is stored as selection index + 15, or 0 for "-". A slot is forced to 0
        // when the previous slot is 0. For example, selections 1, "-", 3 store 16, 0, 0.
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



    #region Interaction
    /// <summary>
    /// Marshals to the UI thread because it is called from USB event handlers. With a USB-read
    /// device, the read and disconnect buttons are left as `RigeneraSincronizzaNuovo` set them.
    /// </summary>
    private void EnableButtons(bool enable)
    {
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {


            BtScrivi.IsEnabled = enable;

            if (DeviceRead == null)
            {
                BtLeggi.IsEnabled = enable;
                BtDisconnetti.IsEnabled = enable;
            }
        }));
    }

    public void RigeneraSincronizzaNuovo()
    {
        if (DeviceRead != null)
        {
            // For a device already read over USB, only writing is offered, and its identity fields
            // are locked.
            SetButtons(false, true, false);

            BtRigenera.IsEnabled = false;
            BtSincronizza.IsEnabled = false;
            ComboIdWlink.IsEnabled = false;
            ComboCanale.IsEnabled = false;
            TxtIdPeriferica.IsEnabled = false;

            // PERIFERICA NUOVA
            if (DeviceRead.IsNewDetector)
            {
                // A new detector gets a random peripheral ID and is bound at once to the channel
                // preselected in `InitFormData`.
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

    private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
    {
        Application.Current.Dispatcher.Invoke(new Action(() =>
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


    public bool NEW_PROGRAMMING_FROM_PC;

    /// <summary>
    /// Used only in binary-buffer mode. It updates `Det` from the controls and sets
    /// `NEW_PROGRAMMING_FROM_PC`, which the caller can check after the window closes.
    /// </summary>
    private void BtSalva_Click(object sender, RoutedEventArgs e)
    {
        if (!FROM_LAN) return;

        if (DatiCorretti())
        {
            NEW_PROGRAMMING_FROM_PC = true;
        }
    }

    private void BtLeggi_Click(object sender, RoutedEventArgs e)
    {
        EnableButtons(false);
        // Runs asynchronously. The result arrives in `UsbPod_UsbPodCompletedDevice`, which turns
        // the buttons back on.
        ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
    }

    private void BtScrivi_Click(object sender, RoutedEventArgs e)
    {
        // The controls must be copied into `Det` before its programming buffer is built for
        // sending.
        if (!DatiCorretti())
        {
            return;
        }

        EnableButtons(false);
        ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming(false));
    }

    private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
    {
        EnableButtons(false);
        ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
    }

    /// <summary>
    /// After the settings dialog is confirmed, the label is refreshed because the application's
    /// Wlink system ID may have changed.
    /// </summary>
    private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
    {
        FrmImpostazioniUSBPod f = new();
        f.ShowDialog();

        if (f.DialogResult == true)
        {
            LbPodId.Content = "ID: " + TipoConnessione.IdSistemaWlink.ToString();
        }
    }

    private void BtRigenera_Click(object? sender, RoutedEventArgs? e)
    {
        // `Random.Next` excludes its upper bound, so the result falls in 512–65534, inside the
        // range that the validation checks accept.
        TxtIdPeriferica.Text = Convert.ToString((new Random()).Next(512, 65535));
    }

    private void BtSincronizza_Click(object? sender, RoutedEventArgs? e)
    {
        if (Det == null)
        {
            return;
        }

        if (!CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
        {
            ShowMessage("Id periferica non valido [512 - 65535]", true);
            return;
        }

        // The system ID is taken from `PrgWlinkSiteCode` and shown in the ID combo.
        // `Det.IdSistema` changes only when `DatiCorretti` later reads that combo.
        ushort MyIdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
        ushort MyIdSistema = PrgWlinkSiteCode;
        int numIplus = NumIplus * 10;
        int index = ComboCanale.SelectedIndex;
        //----------------------------------------------------------------------
        if (index < numIplus)
        {
            ShowMessage("Il canale selezionato è occupato da una IPlus", true);
            return;
        }

        // controlla se canale libero
        if (LstCanaliCaricati[index].DeviceType == (byte)enumPeriferiche.NON_REGISTRATO &&
            LstCanaliCaricati[index].Address == 0)
        {
            SetComboWlinkId(MyIdSistema);

            LstCanaliCaricati[index].DeviceType = (byte)Device;
            LstCanaliCaricati[index].Address = MyIdPeriferica;
            LstCanaliCaricati[index].Index = index;
            SincronizzaDispositivo!.Invoke(LstCanaliCaricati[index], new EventArgs());
        }
        else
        {
            if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione",
                 MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
            {
                SetComboWlinkId(MyIdSistema);

                LstCanaliCaricati[index].DeviceType = (byte)Device;
                LstCanaliCaricati[index].Address = MyIdPeriferica;
                LstCanaliCaricati[index].Index = index;
                SincronizzaDispositivo!.Invoke(LstCanaliCaricati[index], new EventArgs());
            }
        }
    }

    /// <summary>
    /// Accepts only a SENSE device type, so configurations from other peripherals are rejected.
    /// </summary>
    private bool PerifericaCorretta(byte device)
    {
        // SENSE 
        if (device != (byte)enumPeriferiche.SENSE)
        {
            return false;
        }

        return true;
    }


    #endregion

    #region Eventi USB
    void UsbPod_UsbPodCompletedDevice(object? sender, EventArgs e)
    {
        HideProgress();
        EnableButtons(true);

        // The USB library passes the command data as the sender. The checks that follow run in
        // this order: error, disconnect, counter reset, device type, read, write.
        var args = (UsbPod.ClsUsbPod.UsbPodCmdData)sender!;

        // ERRORE
        if (args.Error != (byte)UsbPod.ClsUsbPod.EnumUsbPodError.NO_ERR)
        {
            string err = ((UsbPod.ClsUsbPod.EnumUsbPodError)args.Error).ToString().Replace("_", " ");
            ShowMessage("Connessione con dispositivo non riuscita (codice errore " + args.Error.ToString() + ")", true);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ListBoxStato.Items.Clear();
            }));
            return;
        }

        // DIS CONNESSIONE
        if (args.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
        {
            // After a disconnect, later commands are addressed with the application ID again.
            IdInUse = TipoConnessione.IdSistemaWlink;
            ShowMessage("Disconnessione inviata", false);
            return;
        }

        // RESETTA CONTATORI
        if (args.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_RESET_COUNTER)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TxtComunicazioniInviate.Text = "0";
                TxtComunicazioniNonConfermate.Text = "0";
                ShowMessage("Reset contatori eseguito", false);
            }));
            return;
        }




        // A wrong device type blocks writing, disconnecting and ID changes until a correct device
        // is read.
        if (!PerifericaCorretta(args.TipoPeriferica))
        {
            ShowMessage("Il dispositivo collegato non è quello corretto", true);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtScrivi.IsEnabled = false;
                BtDisconnetti.IsEnabled = false;

                BtRigenera.IsEnabled = false;
                BtSincronizza.IsEnabled = false;

            }));

            return;
        }

        // LETTURA
        if (args.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
        {
            if (args.BufferReceived == null)
            {
                ShowMessage("Connessione con dispositivo non riuscita", true);
                return;
            }


            if (args.CommunicationHeader != null)
            {
                SetInfoData(args.CommunicationHeader);
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtScrivi.IsEnabled = true;
                BtDisconnetti.IsEnabled = true;
                BtRigenera.IsEnabled = true;
                BtSincronizza.IsEnabled = true;
            }));

            SetButtons(false, true, true);
            // Later write, disconnect and reset commands must target the ID the device answered
            // with.
            IdInUse = args.IdInUse;
            // `Det` must be loaded before `SetDataFromProgramming` copies it into the controls on
            // the UI thread.
            Det.SetProgramming(args.BufferReceived, false);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetDataFromProgramming();
            }));
        }

        // SCRITTURA
        if (args.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_WRITE_CONFIGURATION)
        {
            // After a successful write, the button set changes to read and disconnect, with write
            // hidden.
            SetButtons(true, false, true);
        }
    }

    /// <summary>
    /// Raised during a transfer. The progress indicator is hidden again on completion, connection
    /// or disconnection.
    /// </summary>
    void UsbPod_UsbPodProgress(object? sender, EventArgs e)
    {
        ShowProgress("USBPod", "Trasferimento dati in corso...");
    }

    void UsbPod_UsbPodDisconnected(object? sender, EventArgs e)
    {
        HideProgress();
    }

    void UsbPod_UsbPodConnected(object? sender, EventArgs e)
    {
        HideProgress();
    }
    #endregion



    private void SliderSensibilita_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Ignores events raised while `InitializeComponent` runs, before `FormLoaded` is set in
        // the constructor.
        if (!FormLoaded) return;

        TxtSensibilita.Text = ((int)e.NewValue).ToString();
    }

    private void SliderPersistenza_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (!FormLoaded) return;

        TxtPersistenza.Text = ((int)e.NewValue).ToString();
    }

    /// <summary>
    /// The group selection is written straight into `Det` when the dialog is confirmed, without
    /// going through `DatiCorretti`.
    /// </summary>
    private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (Det == null)
        {
            return;
        }

        FrmSelezioneGruppi f = new(Det.Gruppi);
        f.ShowDialog();

        if (f.DialogResult == true)
        {
            Det.Gruppi = f.Gruppi;
            TxtGruppi.Text = GetGruppiString(f.Gruppi);
        }
    }

    /// <summary>
    /// Re-evaluates the router chain each time any router selection changes.
    /// </summary>
    private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SetComboExtender();
    }

    private void BtResetCounter_Click(object sender, RoutedEventArgs e)
    {
        // The completion handler zeroes the displayed counters once the device confirms the reset.
        ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, UsbPod.ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
    }
}
