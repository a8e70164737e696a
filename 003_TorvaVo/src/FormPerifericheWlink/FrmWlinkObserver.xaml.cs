/*
 * A WPF window that shows and edits the programming of a wireless detector. It opens in one of
 * three ways: on a channel list alone, on a device already read, or on raw programming bytes
 * received over LAN. Programming bytes are loaded into Det and copied to the controls by
 * SetDataFromProgramming. DatiCorretti validates the controls and writes them back into Det before
 * Det is written or saved. Read, write, disconnect and counter-reset requests go to the shared
 * Cls.ClsApplication.usbPod object, and their results come back asynchronously through
 * UsbPod_UsbPodCompletedDevice, which updates IdInUse, Det and the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UsbPod;
using FendeLia;

using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkObserver.xaml
    /// </summary>
    public partial class FrmWlinkObserver : Window
    {
        /// <summary>
        /// Channel list shared with the caller through the constructor reference, so
        /// BtSincronizza_Click's edits to its entries are visible outside the window.
        /// </summary>
        public List<Cls.ClsInfoCanale> LstCanaliCaricati = new List<Cls.ClsInfoCanale>();
        /// <summary>
        /// Non-null only when the window is opened for a device already read; that locks the
        /// identity controls and changes which buttons EnableButtons touches.
        /// </summary>
        public Cls.ClsInfoCanale DeviceRead;
        public PrgWlinkObserver Det;

        /// <summary>
        /// Detector variant; overwritten from the read device or from byte 2 of the info header in
        /// SetInfoData, and checked by SetForm.
        /// </summary>
        public Cls.ClsApplication.enumPeriferiche Device = Cls.ClsApplication.enumPeriferiche.OBSERVER_DUAL_WLINK;
        /// <summary>
        /// Rev is 0 and Fw is 5 until SetInfoData overwrites both from bytes 4 and 3 of the header.
        /// </summary>
        private int Rev, Fw = 5;
        /// <summary>
        /// Parallel to WlinkCodes: entry i of each array forms combo item i of ComboIdWlink, so
        /// both arrays must keep the same length and order.
        /// </summary>
        private string[] WlinkLetter = { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        /// <summary>
        /// Combo index i maps to WlinkCodes[i] in DatiCorretti and back in SetComboWlinkId.
        /// </summary>
        private UInt16[] WlinkCodes = { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

        /// <summary>
        /// FROM_LAN is set only by the LAN constructor and disables every identity and routing
        /// control.
        /// </summary>
        private bool FormLoaded = false, FROM_LAN;
        /// <summary>
        /// Radio ID addressed by USB pod commands. It starts as the connection ID, is replaced by
        /// the read device's ID or by the ID returned from a read, and returns to the connection ID
        /// after a disconnect.
        /// </summary>
        private UInt16 IdInUse = Cls.ClsApplication.TipoConnessione.IdSistemaWlink;

        /// <summary>
        /// Set by BtSalva_Click after a successful validation in LAN mode; this class never reads
        /// it.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC;
        /// <summary>
        /// Raised by BtSincronizza_Click with the updated channel entry as sender.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;

        public FrmWlinkObserver(ref List<Cls.ClsInfoCanale> lstCanali)
        {
            this.InitializeComponent();

            Det = new PrgWlinkObserver(null);
            // Set right after InitializeComponent, so slider ValueChanged events raised while the
            // XAML loads return early in their handlers.
            FormLoaded = true;

            LstCanaliCaricati = lstCanali;
        }

        public FrmWlinkObserver(ref List<Cls.ClsInfoCanale> lstCanali, Cls.ClsInfoCanale deviceRead)
        {
            this.InitializeComponent();
            Det = new PrgWlinkObserver(null);
            FormLoaded = true;
            
            Cls.ClsApplication.usbPod.InitUsbPodLibrary();

            LstCanaliCaricati = lstCanali;
            DeviceRead = deviceRead;
            // A device already read is addressed by its own radio ID instead of the connection ID.
            IdInUse = DeviceRead.RadioIdInUse;
            Device = (Cls.ClsApplication.enumPeriferiche)deviceRead.DeviceType;

            // Loads the stored programming before the window is shown; Window_Loaded later copies
            // it to the controls.
            Det.SetProgramming(deviceRead.Programming, false);
            // Fills the status list from the stored info header and may change Device, which
            // SetForm then uses.
            SetInfoData(deviceRead.DetectorInfo);
        }

        public FrmWlinkObserver(byte[] programmingFromLan)
        {
            this.InitializeComponent();
            Det = new PrgWlinkObserver(null);
            FormLoaded = true;

            // LAN mode has no channel list, so InitFormData leaves ComboCanale empty and disabled.
            LstCanaliCaricati = new List<Cls.ClsInfoCanale>();

            // The flag passed here is true only on this LAN path; the USB paths pass false.
            Det.SetProgramming(programmingFromLan, true);
            FROM_LAN = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Cls.ClsApplication.usbPod.InitUsbPodLibrary();

            // Order matters: the combos must be filled before SetDataFromProgramming selects items
            // in them. SetComboExtender needs the router selections that SetDataFromProgramming
            // makes. RigeneraSincronizzaNuovo runs last because it overrides the enabled states
            // set earlier.
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            SetComboExtender();

            RigeneraSincronizzaNuovo();

            LbPodId.Content = "ID: " + Cls.ClsApplication.TipoConnessione.IdSistemaWlink.ToString();

            // usbPod is shared, so these handlers are removed in Window_Closing to stop a closed
            // window from reacting to later transfers.
            Cls.ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            Cls.ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            Cls.ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            Cls.ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Cls.ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            Cls.ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            Cls.ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            Cls.ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        private void InitFormData()
        {
            // Channel selection is skipped in LAN mode, where the list is empty.
            if (FROM_LAN == false)
            {
                ComboCanale.Items.Clear();
                foreach (Cls.ClsInfoCanale tmp in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(tmp.Name);
                }

                if (DeviceRead != null)
                {
                    // A device already read keeps its own channel position.
                    ComboCanale.SelectedIndex = DeviceRead.Index;
                }
                else
                {
                    ComboCanale.SelectedIndex = 0;
                    // Searches for the first free channel (type 0, address 0) at or after
                    // NumIplus*10. With NumIplus = 2, channels 0 to 19 are skipped.
                    // BtSincronizza_Click rejects those channels as taken by IPlus units.
                    int Index = LstCanaliCaricati.FindIndex(x => (x.DeviceType == 0) && (x.Address == 0) && (x.Index >= (Cls.ClsApplication.NumIplus * 10)));
                    if ((Index >= 0) && (Index <= ComboCanale.Items.Count))
                    {
                        ComboCanale.SelectedIndex = Index;
                    }
                }
            }

            ComboIdWlink.Items.Clear();
            // Builds items as letter prefix plus code, so the item index equals the index in
            // WlinkCodes.
            for (int iCnt = 0; iCnt < WlinkCodes.Length; iCnt++)
            {
                ComboBoxItem cmdTmp = new ComboBoxItem();
                Label lblTmp = new Label();
                lblTmp.Content = WlinkLetter[iCnt] + Convert.ToString(WlinkCodes[iCnt]);
                cmdTmp.Content = WlinkLetter[iCnt] + Convert.ToString(WlinkCodes[iCnt]);

                ComboIdWlink.Items.Add(cmdTmp);
            }

            ComboRouter1.Items.Clear();
            ComboRouter2.Items.Clear();
            ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear();
            ComboRouter5.Items.Clear();
            ComboRouter6.Items.Clear();

            // Item 0 "-" means no extender; router values of 0 map to it in both directions.
            ComboRouter1.Items.Add("-");
            ComboRouter2.Items.Add("-");
            ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-");
            ComboRouter5.Items.Add("-");
            ComboRouter6.Items.Add("-");

            // Item k (k ≥ 1) is extender k at address k+15. With iCnt = 0 the label reads "Wlink
            // Extender 1 | Ind. 16", so SelectedIndex 1 maps to address 16. That offset is why the
            // loaders subtract 15 and DatiCorretti adds 15.
            for (int iCnt = 0; iCnt < Cls.ClsApplication.MaxExtenderWlink; iCnt++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (iCnt + 1).ToString() + " | Ind. " + (iCnt + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (iCnt + 1).ToString() + " | Ind. " + (iCnt + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (iCnt + 1).ToString() + " | Ind. " + (iCnt + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (iCnt + 1).ToString() + " | Ind. " + (iCnt + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (iCnt + 1).ToString() + " | Ind. " + (iCnt + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (iCnt + 1).ToString() + " | Ind. " + (iCnt + 16).ToString());
            }

            // In LAN mode identity, channel, routing and USB pod settings stay read-only; only the
            // detector parameters can be edited.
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

            // LAN mode offers only Save, which validates into Det without any USB transfer; the
            // other modes offer the USB pod buttons.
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
        /// Antimask and accelerometer controls are usable only on the AMK variant; on others their
        /// saved values still load but cannot be changed.
        /// </summary>
        private void SetForm()
        {
            if (Device == Cls.ClsApplication.enumPeriferiche.OBSERVER_DUAL_WLINK_AMK)
            {
                GridAccelerometro.IsEnabled = true;
                ChkAntimask.IsEnabled = true;
                ChkAntimaskSistemaAcceso.IsEnabled = true;
            }
            else
            {
                GridAccelerometro.IsEnabled = false;
                ChkAntimask.IsEnabled = false;
                ChkAntimaskSistemaAcceso.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enables router slots as a chain: slot n is usable only if every earlier slot has a
        /// non-zero selection. With Router1 = 2 and Router2 = 0, slots 3 to 6 are disabled.
        /// DatiCorretti applies the same rule to the saved values.
        /// </summary>
        private void SetComboExtender()
        {
            // Leaves the routers disabled as InitFormData set them in LAN mode.
            if (FROM_LAN) return;
            ComboRouter2.IsEnabled = (ComboRouter1.SelectedIndex > 0);
            ComboRouter3.IsEnabled = (ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0);
            ComboRouter4.IsEnabled = (ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0);
            ComboRouter5.IsEnabled = (ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0);
            ComboRouter6.IsEnabled = (ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0);
        }

        /// <summary>
        /// Selects the combo item whose code equals Value. If Value is not in the table, nothing is
        /// selected and the number is written as free text, which DatiCorretti reads back when
        /// SelectedIndex is -1.
        /// </summary>
        private void SetComboWlinkId(UInt16 Value)
        {
            int Index = -1;
            for (int iCnt = 0; iCnt < WlinkCodes.Length; iCnt++)
            {
                if (WlinkCodes[iCnt] == Value)
                {
                    Index = iCnt;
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
        /// Decodes the device info header into the status list and the counter text boxes.
        /// Multi-byte fields are little-endian, and the buffer must hold at least 31 bytes. Null
        /// returns without changes.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null) return;

            Device = (Cls.ClsApplication.enumPeriferiche)buf[2];
            Fw = (int)buf[3];
            Rev = (int)buf[4];
            // Revision is padded to two digits: Fw 5 and Rev 3 give "5.03".
            string Version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');

            byte Slot = buf[5];
            // Low byte first: buf[8] = 0x10 and buf[9] = 0x0E give 3600, shown below as "3.6 V".
            UInt16 Volt = (UInt16)((buf[9] << 8) | buf[8]);
            UInt16 Temp = (UInt16)((buf[11] << 8) | buf[10]);
            UInt32 OreLavoro = (UInt32)((buf[15] << 24) | (buf[14] << 16) | (buf[13] << 8) | buf[12]);
            // Integer division drops partial days: 50 hours give 2 days.
            UInt32 GiorniLavoro = (UInt32)(OreLavoro / 24);
            UInt32 ComunicazioniInviate = (UInt32)((buf[19] << 24) | (buf[18] << 16) | (buf[17] << 8) | buf[16]);
            UInt32 ComunicazioniNonConfermate = (UInt32)((buf[23] << 24) | (buf[22] << 16) | (buf[21] << 8) | buf[20]);

            byte BatteryCharge = 0;
            // Battery charge is read at offset 30, six bytes past the end of the counters; iPtr is
            // not used after this.
            int iPtr = 24;
            { iPtr += 6; BatteryCharge = buf[iPtr++]; }

            // Wrapped in Dispatcher.Invoke because this also runs from the USB pod completion
            // handler, so the controls are always touched on the UI thread.
            Application.Current.Dispatcher.Invoke(() => {
                SetForm();

                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + Version);
                ListBoxStato.Items.Add("Batteria: " + ((float)(((float)Volt) / 1000d)).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + Temp.ToString() + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + OreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + GiorniLavoro.ToString());
                // A charge of 0 is treated as unavailable and not listed.
                if (BatteryCharge > 0) ListBoxStato.Items.Add("Livello batteria: " + BatteryCharge.ToString() + " %");

                string RFPort1 = "-", RFPort2 = "-";
                // Bit 0 marks port 1 present and bit 1 picks band 8 over band 4; bits 2 and 3 do
                // the same for port 2. Slot 0x07 gives port 1 "banda 8" and port 2 "banda 4".
                if ((Slot & 0x01) != 0) { if ((Slot & 0x02) != 0) RFPort1 = "banda 8"; else RFPort1 = "banda 4"; }
                if ((Slot & 0x04) != 0) { if ((Slot & 0x08) != 0) RFPort2 = "banda 8"; else RFPort2 = "banda 4"; }
                ListBoxStato.Items.Add("RFPort slot 1: " + RFPort1);
                ListBoxStato.Items.Add("RFPort slot 2: " + RFPort2);

                TxtComunicazioniInviate.Text = ComunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = ComunicazioniNonConfermate.ToString();
            });
        }

        /// <summary>
        /// Copies every value from Det into the controls; DatiCorretti is its reverse, and flag bit
        /// positions must match in both.
        /// </summary>
        private void SetDataFromProgramming()
        {
            SetComboWlinkId(Det.IdSistema);

            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();
            // Moves the channel combo to the entry whose address matches the device ID, only when
            // not opened from a read device, whose channel comes from DeviceRead.Index.
            Cls.ClsInfoCanale tmpPer = LstCanaliCaricati.Find(x => x.Address == Det.IdPeriferica);
            if (tmpPer != null && DeviceRead == null)
            {
                ComboCanale.SelectedIndex = tmpPer.Index;
            }

            SliderInfrarosso.Value = (double)Det.Sensibilita;
            SliderMicroonda.Value = (double)Det.Sensibilita_mw;
            // Texts are set directly because the slider handlers may not fire when the value does
            // not change.
            TxtInfrarosso.Text = SliderInfrarosso.Value.ToString();
            TxtMicroonda.Text = SliderMicroonda.Value.ToString();
            TxtSupervisione.Text = Det.Supervisione.ToString();
            TxtRisparmioBatteria.Text = Det.RisparmioBatteria.ToString();
            TxtGruppi.Text = Cls.ClsApplication.GetGruppiString(Det.Gruppi);

            // Mems_Flags bit 0 enables the accelerometer and bit 1 enables it with the system on.
            ChkAccelerometro.IsChecked = (Det.Mems_Flags & 0x01) != 0;
            ChkAccelerometroSistemaAcceso.IsChecked = (Det.Mems_Flags & 0x02) != 0;

            SliderAccelerometro.Value = (double)Det.Mems_Sensibilita;
            TxtAccelerometro.Text = SliderAccelerometro.Value.ToString();
            TxtImpulsi.Text = Det.Mems_Impulsi.ToString();
            TxtIntegrazione.Text = Det.Mems_Integrazione.ToString();
            TxtRisparmioBatteriaAccelerometro.Text = Det.Mems_RisparmioBatteria.ToString();

            // Bits of the 16-bit Flags word, one per checkbox; bits not listed here are not shown
            // and are cleared on the next DatiCorretti.
            ChkInibizioneTotale.IsChecked = ((Det.Flags & 0x0010) != 0);
            ChkInibizioneMicroonda.IsChecked = ((Det.Flags & 0x0020) != 0);
            ChkDoppioImpulso.IsChecked = ((Det.Flags & 0x0040) != 0);

            ChkTamperEscluso.IsChecked = ((Det.Flags & 0x08) != 0);
            ChkLedAccesiAllarme.IsChecked = ((Det.Flags & 0x02) != 0);
            ChkLedBatteriaScarica.IsChecked = ((Det.Flags & 0x04) != 0);
            ChkLedTxRx.IsChecked = ((Det.Flags & 0x0100) != 0);
            ChkAutoripristino.IsChecked = ((Det.Flags & 0x80) != 0);

            ChkAntimask.IsChecked = ((Det.Flags & 0x0200) != 0);
            ChkAntimaskSistemaAcceso.IsChecked = ((Det.Flags & 0x0400) != 0);
            ChkEsclusioneIR.IsChecked = ((Det.Flags & 0x0800) != 0);
            ChkSoloMode.IsChecked = ((Det.Flags & 0x0001) != 0);

            ComboSnapshot.SelectedIndex = Det.Snapshot;
            TxtSnapDelay.Text = Det.SnapDelay.ToString();
            TxtShutterTime.Text = Det.SnapShutterTime.ToString();
            ComboExitGuardTime.SelectedIndex = Det.ExitSnapshotGuardTime;
            TxtEntryGuardTime.Text = Det.EntrySnapshotGuardTime.ToString();
            // Router value 0 selects "-"; otherwise the address minus 15 gives the item, so
            // address 18 selects item 3.
            if (Det.Routers[0] == 0) ComboRouter1.SelectedIndex = 0; else ComboRouter1.SelectedIndex = Det.Routers[0] - 15;
            if (Det.Routers[1] == 0) ComboRouter2.SelectedIndex = 0; else ComboRouter2.SelectedIndex = Det.Routers[1] - 15;
            if (Det.Routers[2] == 0) ComboRouter3.SelectedIndex = 0; else ComboRouter3.SelectedIndex = Det.Routers[2] - 15;
            if (Det.Routers[3] == 0) ComboRouter4.SelectedIndex = 0; else ComboRouter4.SelectedIndex = Det.Routers[3] - 15;
            if (Det.Routers[4] == 0) ComboRouter5.SelectedIndex = 0; else ComboRouter5.SelectedIndex = Det.Routers[4] - 15;
            if (Det.Routers[5] == 0) ComboRouter6.SelectedIndex = 0; else ComboRouter6.SelectedIndex = Det.Routers[5] - 15;

            // Byte 46 of the programming buffer selects the protocol label, which is hidden when
            // that byte is 0. This is skipped for LAN data.
            if (FROM_LAN == false)
            {
                LbWlinkProtocol.Content = Cls.ClsApplication.GetWlinkProtocol(Det.GetProgramming(false)[46]);
                if (Det.GetProgramming(false)[46] != 0x00)
                    LbWlinkProtocol.Visibility = Visibility.Visible;
                else
                    LbWlinkProtocol.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Validates the controls in order and writes each value into Det as it goes, stopping with
        /// a message and false at the first bad value. Fields before the failure stay updated in
        /// Det. BtScrivi_Click and BtSalva_Click depend on it running before Det is used.
        /// </summary>
        public bool DatiCorretti()
        {
            // SelectedIndex -1 means a typed ID, which must lie in 1000 to 65535; a selected item
            // takes its code from WlinkCodes.
            if (ComboIdWlink.SelectedIndex == -1)
            {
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

            if (!Cls.ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                Cls.ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            else
            {
                Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            }

            // Slider values are truncated to byte; no range check is needed beyond the slider's
            // own limits.
            Det.Sensibilita = (byte)SliderInfrarosso.Value;
            Det.Sensibilita_mw = (byte)SliderMicroonda.Value;

            if (!Cls.ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 255))
            {
                Cls.ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            else
            {
                Det.Supervisione = Convert.ToByte(TxtSupervisione.Text);
            }

            if (!Cls.ClsApplication.CheckValueLimits(TxtRisparmioBatteria.Text, 0, 255))
            {
                Cls.ClsApplication.ShowMessage("Valore risparmio batteria non valido [0 - 255]", true);
                return false;
            }
            else
            {
                Det.RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteria.Text);
            }

            Det.Mems_Sensibilita = (byte)SliderAccelerometro.Value;
            if (!Cls.ClsApplication.CheckValueLimits(TxtImpulsi.Text, 0, 255))
            {
                Cls.ClsApplication.ShowMessage("Valore impulsi non valido [0 - 255]", true);
                return false;
            }
            else
            {
                Det.Mems_Impulsi = Convert.ToByte(TxtImpulsi.Text);
            }

            if (!Cls.ClsApplication.CheckValueLimits(TxtIntegrazione.Text, 0, 255))
            {
                Cls.ClsApplication.ShowMessage("Valore integrazione non valido [0 - 255]", true);
                return false;
            }
            else
            {
                Det.Mems_Integrazione = Convert.ToByte(TxtIntegrazione.Text);
            }

            if (!Cls.ClsApplication.CheckValueLimits(TxtRisparmioBatteriaAccelerometro.Text, 0, 255))
            {
                Cls.ClsApplication.ShowMessage("Valore risparmio batteria accelerometro non valido [0 - 255]", true);
                return false;
            }
            else
            {
                Det.Mems_RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteriaAccelerometro.Text);
            }

            // Both flag words are rebuilt from zero, so only bits tied to a checkbox survive a
            // save.
            UInt16 Flags = 0;
            byte Flags2 = 0;

            if (ChkInibizioneTotale.IsChecked == true) Flags |= 0x0010;
            if (ChkInibizioneMicroonda.IsChecked == true) Flags |= 0x0020;
            if (ChkDoppioImpulso.IsChecked == true) Flags |= 0x0040;

            if (ChkTamperEscluso.IsChecked == true) Flags |= 0x08;
            if (ChkLedAccesiAllarme.IsChecked == true) Flags |= 0x02;
            if (ChkLedBatteriaScarica.IsChecked == true) Flags |= 0x04;

            if (ChkLedTxRx.IsChecked == true) Flags |= 0x0100;
            if (ChkAutoripristino.IsChecked == true) Flags |= 0x80;
            if (ChkAntimask.IsChecked == true) Flags |= 0x0200;
            if (ChkAntimaskSistemaAcceso.IsChecked == true) Flags |= 0x0400;
            if (ChkEsclusioneIR.IsChecked == true) Flags |= 0x0800;
            if (ChkSoloMode.IsChecked == true) Flags |= 0x0001;

            if (ChkAccelerometro.IsChecked == true) Flags2 |= 0x01;
            if (ChkAccelerometroSistemaAcceso.IsChecked == true) Flags2 |= 0x02;

            Det.Flags = Flags;
            Det.Mems_Flags = Flags2;

            // Snapshot and exit guard time are stored as the combo index itself.
            Det.Snapshot = (byte)ComboSnapshot.SelectedIndex;
            if (!Cls.ClsApplication.CheckValueLimits(TxtSnapDelay.Text, 10, 50))
            {
                Cls.ClsApplication.ShowMessage("Ritardo tra snapshot non valido [10 - 50 dSec]", true);
                return false;
            }
            else
            {
                Det.SnapDelay = Convert.ToByte(TxtSnapDelay.Text);
            }

            if (!Cls.ClsApplication.CheckValueLimits(TxtShutterTime.Text, 1, 20))
            {
                Cls.ClsApplication.ShowMessage("Tempo shutter non valido [1 - 20 dSec]", true);
                return false;
            }
            else
            {
                Det.SnapShutterTime = Convert.ToByte(TxtShutterTime.Text);
            }

            Det.ExitSnapshotGuardTime = (byte)ComboExitGuardTime.SelectedIndex;
            if (!Cls.ClsApplication.CheckValueLimits(TxtEntryGuardTime.Text, 0, 60))
            {
                Cls.ClsApplication.ShowMessage("Tempo ingresso guardia non valido [0 - 60 sec]", true);
                return false;
            }
            else
            {
                Det.EntrySnapshotGuardTime = Convert.ToByte(TxtEntryGuardTime.Text);
            }

            // Each router is forced to 0 when its combo shows "-" or the previous router is 0, so
            // a gap ends the chain. Combos 3, 0, 2 give Routers 18, 0, 0.
            if (ComboRouter1.SelectedIndex == 0) Det.Routers[0] = 0; else Det.Routers[0] = (byte)(ComboRouter1.SelectedIndex + 15);
            if (ComboRouter2.SelectedIndex == 0 || Det.Routers[0] == 0) Det.Routers[1] = 0; else Det.Routers[1] = (byte)(ComboRouter2.SelectedIndex + 15);
            if (ComboRouter3.SelectedIndex == 0 || Det.Routers[1] == 0) Det.Routers[2] = 0; else Det.Routers[2] = (byte)(ComboRouter3.SelectedIndex + 15);
            if (ComboRouter4.SelectedIndex == 0 || Det.Routers[2] == 0) Det.Routers[3] = 0; else Det.Routers[3] = (byte)(ComboRouter4.SelectedIndex + 15);
            if (ComboRouter5.SelectedIndex == 0 || Det.Routers[3] == 0) Det.Routers[4] = 0; else Det.Routers[4] = (byte)(ComboRouter5.SelectedIndex + 15);
            if (ComboRouter6.SelectedIndex == 0 || Det.Routers[4] == 0) Det.Routers[5] = 0; else Det.Routers[5] = (byte)(ComboRouter6.SelectedIndex + 15);

            return true;
        }

        /// <summary>
        /// Marshalled to the UI thread because it is also called from the USB pod completion
        /// handler. Read and Disconnect are left alone for a read device, where
        /// RigeneraSincronizzaNuovo hides them.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(() => {
                BtScrivi.IsEnabled = enable;
                if (DeviceRead == null)
                {
                    BtLeggi.IsEnabled = enable;
                    BtDisconnetti.IsEnabled = enable;
                }
            });
        }

        /// <summary>
        /// For a read device, identity and channel are locked and only Write is shown. A new
        /// detector also gets a random ID and is synchronized at once by calling the click handlers
        /// directly. Otherwise, outside LAN mode, those controls are enabled.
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
                if (DeviceRead.IsNewDetector)
                {
                    BtRigenera_Click(null, null);
                    BtSincronizza_Click(null, null);
                }
            }
            else if (!FROM_LAN)
            {
                BtRigenera.IsEnabled = true;
                BtSincronizza.IsEnabled = true;
                ComboIdWlink.IsEnabled = true;
                ComboCanale.IsEnabled = true;
                TxtIdPeriferica.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sets visibility only; enabling is done by EnableButtons and the completion handler.
        /// </summary>
        private void SetButtons(bool leggi, bool scrivi, bool disconnetti)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (leggi) { BtLeggi.Visibility = Visibility.Visible; } else { BtLeggi.Visibility = Visibility.Hidden; }
                if (scrivi) { BtScrivi.Visibility = Visibility.Visible; } else { BtScrivi.Visibility = Visibility.Hidden; }
                if (disconnetti) { BtDisconnetti.Visibility = Visibility.Visible; } else { BtDisconnetti.Visibility = Visibility.Hidden; }
            });
        }

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Save exists only in LAN mode; the result is left in Det and flagged through
            // NEW_PROGRAMMING_FROM_PC.
            if (FROM_LAN == false) return;

            if (DatiCorretti())
            {
                NEW_PROGRAMMING_FROM_PC = true;
            }
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Buttons stay disabled until UsbPod_UsbPodCompletedDevice reports the result.
            EnableButtons(false);
            Cls.ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, false);
        }

        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Det must be refreshed from the controls before its bytes are sent.
            if (!DatiCorretti()) return;

            EnableButtons(false);
            Cls.ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming(false));
        }

        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            Cls.ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod frm = new FrmImpostazioniUSBPod();
            frm.ShowDialog();
            // A confirmed dialog may have changed the connection ID, so the label is refreshed;
            // IdInUse keeps its current value.
            if (frm.DialogResult == true)
            {
                LbPodId.Content = "ID: " + Cls.ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }
        }

        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            Random rnd = new Random();
            // Random.Next excludes its upper bound, so the ID falls in 512 to 65534, inside the
            // range DatiCorretti accepts.
            TxtIdPeriferica.Text = Convert.ToString(rnd.Next(512, 65535));
        }

        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null) return;

            // The ID is checked here too because synchronizing records it in the channel list
            // before DatiCorretti runs.
            if (!Cls.ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                Cls.ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }

            UInt16 IdPer = Convert.ToUInt16(TxtIdPeriferica.Text);
            // The site code is shown in the ID combo only; Det.IdSistema takes it when
            // DatiCorretti next reads the combo.
            UInt16 IdSis = Cls.ClsApplication.PrgWlinkSiteCode;

            int startIndex = Cls.ClsApplication.NumIplus * 10;
            int Index = ComboCanale.SelectedIndex;
            // Channels below NumIplus*10 are reserved for IPlus units and rejected.
            if (Index < startIndex)
            {
                Cls.ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // A free channel is taken at once; an occupied one is replaced only after the user
            // confirms with OK, Cancel being the default.
            if (LstCanaliCaricati[Index].DeviceType == 0 && LstCanaliCaricati[Index].Address == 0)
            {
                    SetComboWlinkId(IdSis);
                    LstCanaliCaricati[Index].DeviceType = (byte)Device;
                    LstCanaliCaricati[Index].Address = IdPer;
                    LstCanaliCaricati[Index].Index = Index;
                    SincronizzaDispositivo(LstCanaliCaricati[Index], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    SetComboWlinkId(IdSis);
                    LstCanaliCaricati[Index].DeviceType = (byte)Device;
                    LstCanaliCaricati[Index].Address = IdPer;
                    LstCanaliCaricati[Index].Index = Index;
                    SincronizzaDispositivo(LstCanaliCaricati[Index], EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Accepts only device types 52, 53 and 100 reported after a read.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == 52) return true;
            else if (device == 53) return true;
            else if (device == 100) return true;

            return false;
        }

        /// <summary>
        /// Runs for every completed USB pod command, with the command result passed as sender.
        /// Errors are handled first, then disconnect and counter reset, which skip the device type
        /// check. A read loads the returned programming, and a write swaps the visible buttons.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            Cls.ClsApplication.HideProgress();
            // Buttons are re-enabled before any branch, so a failed command also unlocks them.
            EnableButtons(true);

            ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;

            if (data.Error != 0)
            {
                Cls.ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + data.Error.ToString() + ")", true);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ListBoxStato.Items.Clear();
                });
                return;
            }

            if (data.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
            {
                // After a disconnect, commands again address the connection's own ID.
                IdInUse = Cls.ClsApplication.TipoConnessione.IdSistemaWlink;
                Cls.ClsApplication.ShowMessage("Disconnessione inviata", false);
                return;
            }

            if (data.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_RESET_COUNTER)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    Cls.ClsApplication.ShowMessage("Reset contatori eseguito", false);
                });
                return;
            }

            // A wrong device type leaves the buttons that act on it disabled, so its data is not
            // written over.
            if (PerifericaCorretta(data.TipoPeriferica) == false)
            {
                Cls.ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                Application.Current.Dispatcher.Invoke(() => {
                    BtScrivi.IsEnabled = false;
                    BtDisconnetti.IsEnabled = false;
                    BtRigenera.IsEnabled = false;
                    BtSincronizza.IsEnabled = false;
                });
                return;
            }

            if (data.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
            {
                // A read without a programming buffer counts as failed; the header alone is not
                // enough.
                if (data.BufferReceived == null)
                {
                    Cls.ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }

                if (data.CommunicationHeader != null)
                {
                    SetInfoData(data.CommunicationHeader);
                }

                Application.Current.Dispatcher.Invoke(() => {
                    BtScrivi.IsEnabled = true;
                    BtDisconnetti.IsEnabled = true;
                    BtRigenera.IsEnabled = true;
                    BtSincronizza.IsEnabled = true;
                });

                SetButtons(false, true, true);
                // Later writes and disconnects address the ID the device answered with.
                IdInUse = data.IdInUse;
                // Det must be updated before SetDataFromProgramming copies it to the controls on
                // the UI thread.
                Det.SetProgramming(data.BufferReceived, false);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    SetDataFromProgramming();
                });
            }
            else if (data.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_WRITE_CONFIGURATION)
            {
                // After a write, Read and Disconnect are offered and Write is hidden until the
                // next read.
                SetButtons(true, false, true);
            }
        }

        private void UsbPod_UsbPodProgress(object sender, EventArgs e)
        {
            // Called on each progress report; the connect, disconnect and completion handlers hide
            // it again.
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

        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false) return;
            // Shows the value as an integer, matching the byte truncation in DatiCorretti.
            TxtInfrarosso.Text = ((int)(e.NewValue)).ToString();
        }

        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false) return;
            TxtMicroonda.Text = ((int)(e.NewValue)).ToString();
        }

        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded == false) return;
            TxtAccelerometro.Text = ((int)(e.NewValue)).ToString();
        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Det == null) return;

            // The chosen groups go straight into Det.Gruppi when the dialog is confirmed, without
            // waiting for DatiCorretti.
            FrmSelezioneGruppi frm = new FrmSelezioneGruppi(Det.Gruppi);
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                Det.Gruppi = frm.Gruppi;
                TxtGruppi.Text = Cls.ClsApplication.GetGruppiString(frm.Gruppi);
            }
        }

        private void ComboBoxRouters_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Shared by all six router combos so that any change re-evaluates the whole chain.
            SetComboExtender();
        }

        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            // The completion handler zeroes the counter text boxes when this command reports
            // success.
            Cls.ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }
    }
}
