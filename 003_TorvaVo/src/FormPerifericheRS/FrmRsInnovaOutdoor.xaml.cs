/*
 * Implements a WPF window that reads, edits and writes the 256-byte programming of an outdoor
 * detector reached over an RS bus by a numeric address from 1 to 80. The window never talks to the
 * bus itself: it raises events carrying a small byte payload, and the owner answers through the
 * IRsDeviceDataTransport methods, often from another thread, which is why those methods marshal
 * onto the UI dispatcher. A read runs in two steps: BtLeggi_Click asks for the device type,
 * SetDeviceInfo checks that the type is supported and then asks for the programming, and SetBuffer
 * loads the returned bytes into Det and refreshes the controls. A write goes the other way:
 * DatiCorretti validates the controls and copies them into Det, and BtScrivi_Click sends the
 * address byte followed by Det's 256 bytes. Det is the single model shared by both directions,
 * while LstCanaliCaricati is the caller's channel list, which the synchronisation button updates
 * in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Data;


using TorvaVo.Cls;
using FendeLia;
using Microsoft.VisualBasic;

namespace TorvaVo.FormPerifericheRs
{
    /// <summary>
    /// Interaction logic for FrmRsInnovaOutdoor.xaml
    /// </summary>
    public partial class FrmRsInnovaOutdoor : Window, IRsDeviceDataTransport
    {
        /// <summary>
        /// Raised by BtLeggi_Click with an RsInterfaceArgs whose auxData holds only the zero-based
        /// bus address; the reply is expected back through SetDeviceInfo.
        /// </summary>
        public event EventHandler RequestDeviceType;
        /// <summary>
        /// Raised from SetDeviceInfo once the reported device type is accepted, with the same
        /// one-byte zero-based address; the reply is expected through SetBuffer.
        /// </summary>
        public event EventHandler RequestDeviceProgramming;
        /// <summary>
        /// Raised by BtScrivi_Click with a 257-byte payload made of the zero-based address followed
        /// by the programming buffer; CompleteOperation or HandleError is expected to follow.
        /// </summary>
        public event EventHandler SetDeviceProgramming;
        /// <summary>
        /// Raised with the updated ClsInfoCanale as sender rather than the window, so handlers must
        /// read the channel from the sender argument.
        /// </summary>
        public event EventHandler SynchroDevice;

        /// <summary>
        /// Set only after InitializeComponent returns, so the ValueChanged handlers that XAML fires
        /// while it builds the controls return early instead of touching controls that may not
        /// exist yet.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// Programming model shared by reading (SetBuffer, SetDataFromProgramming) and writing
        /// (DatiCorretti, GetBuffer); several slider handlers also write into it directly.
        /// </summary>
        public PrgRsInnovaOutdoor Det = new PrgRsInnovaOutdoor((byte[])null);

        /// <summary>
        /// Replaced by the caller's own list in the ref constructors, so channel changes made by
        /// BtSincronizza_Click are seen by the caller.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();

        /// <summary>
        /// Starts as the ST variant until SetDeviceInfo overwrites it with the type reported by the
        /// device; SetForm, DatiCorretti and the channel lookups all branch on it.
        /// </summary>
        private ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_ST;
        /// <summary>
        /// One-based bus address captured at the last read or write click; SetDeviceInfo reuses it
        /// to address the programming request, so it must be set before a type reply arrives.
        /// </summary>
        private byte addr;
        private int Fw = 1;
        private int Rev;

        /// <summary>
        /// Unlike the other constructors, this one leaves the address box as the XAML defines it;
        /// the automatic read at load then validates whatever text is there.
        /// </summary>
        public FrmRsInnovaOutdoor(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
        }

        public FrmRsInnovaOutdoor(ref List<ClsInfoCanale> lstCanali, int indirizzoRs)
        {
            InitializeComponent();
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// Uses an empty channel list, so InitFormData adds no channels and the synchronisation
        /// button has no entries to update.
        /// </summary>
        public FrmRsInnovaOutdoor(int indirizzoRs)
        {
            InitializeComponent();
            FormLoaded = true;
            LstCanaliCaricati = new List<ClsInfoCanale>();
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// Order matters: the channel combo is filled before SetDataFromProgramming tries to select
        /// a channel, the tabs are enabled by device type, and the inhibition controls follow the
        /// rain checkbox; then a read of the device starts at once, just as if the read button had
        /// been pressed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            SetFormControlsByProgramming();
            BtLeggi_Click(BtLeggi, null);
        }

        private void Window_Closing(object sender, CancelEventArgs e) { }

        // ************* INTERFACCIA DI TRASPORTO DATI PER DISPOSITIVI RS ************
        public void SetDeviceInfo(ref byte[] buf)
        {
            // Expects at least three bytes: device type, firmware major and revision. For example,
            // bytes {type, 2, 5} display "2.05", because the revision is padded to two digits.
            // Shorter buffers are ignored and cause no UI update.
            if (buf.Length > 2)
            {
                Device = (ClsApplication.enumPeriferiche)buf[0];
                Fw = buf[1];
                Rev = buf[2];

                string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The enum name is shown with underscores turned into spaces, so the
                    // INNOVA_OUTDOOR_RS_OST value is shown as "INNOVA OUTDOOR RS OST".
                    TxtTipo.Text = Device.ToString().Replace('_', ' ');
                    TxtFirmware.Text = version;
                    // SetForm both rejects unsupported types with a message and enables the tabs
                    // for the detected variant, so it must run before the programming arrives.
                    if (SetForm())
                    {
                        byte[] bufRS = new byte[1];
                        // The bus index is zero-based while the user enters 1 to 80, so address 1
                        // goes out as 0 and address 80 as 79.
                        bufRS[0] = (byte)(addr - 1);
                        RsInterfaceArgs e = new RsInterfaceArgs();
                        e.auxData = bufRS;
                        RequestDeviceProgramming?.Invoke(this, e);
                    }
                    else
                    {
                        // For an unsupported device the read button is usable again, but writing
                        // stays disabled so a programming meant for this detector cannot be sent
                        // to it.
                        EnableButtons(true);
                        BtScrivi.IsEnabled = false;
                    }
                });
            }
        }

        public void SetBuffer(ref byte[] buf)
        {
            // A programming image is accepted only if it is exactly 256 bytes; null or any other
            // length shows a read error and leaves Det unchanged.
            bool error = false;
            if (buf == null) error = true;
            if (buf != null && buf.Length != 256) error = true;

            if (error)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    EnableButtons(true);
                    ClsApplication.ShowMessage("Errore lettura programmazione", true);
                });
                return;
            }

            // Det is loaded before the dispatcher call so that SetDataFromProgramming, running on
            // the UI thread, reads the new values.
            Det.SetProgramming(buf);
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetDataFromProgramming();
                EnableButtons(true);
            });
        }

        public byte[] GetBuffer()
        {
            // DatiCorretti copies the controls into Det as a side effect, so a non-null result
            // always reflects what the user sees now; null means a field failed validation and a
            // message has already been shown.
            if (DatiCorretti())
            {
                return Det.GetBuffer();
            }
            return null;
        }

        public void CompleteOperation()
        {
            // Called once a write has completed, to re-enable the buttons and confirm to the user.
            Application.Current.Dispatcher.Invoke(() =>
            {
                EnableButtons(true);
                ClsApplication.ShowMessage("Programmazione inviata!", false);
            });
        }

        public void HandleError()
        {
            // Only re-enables the buttons; any error message is left to the caller.
            Application.Current.Dispatcher.Invoke(() =>
            {
                EnableButtons(true);
            });
        }

        // ************* INIZIALIZZAZIONE ************
        private void InitFormData()
        {
            // With an empty list the combo is left as the XAML defines it. Otherwise the names are
            // added in list order, so a combo index is also an index into LstCanaliCaricati, which
            // BtSincronizza_Click relies on.
            if (LstCanaliCaricati.Count > 0)
            {
                ComboCanale.Items.Clear();
                foreach (ClsInfoCanale canale in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(canale.Name);
                }
                ComboCanale.SelectedIndex = 0;

                // Trova il primo canale libero (indirizzo 0)
                int firstFreeChannel = LstCanaliCaricati.FindIndex(x => x.DeviceType == 0 && x.Address == 0 && x.Index > ClsApplication.NumIplus * 10);
                if (firstFreeChannel >= 0 && firstFreeChannel <= ComboCanale.Items.Count)
                {
                    ComboCanale.SelectedIndex = firstFreeChannel;
                }
            }
        }

        private bool SetForm()
        {
            // The OWA and OST variants get the snapshot tab, and the ST and OST variants get the
            // static-target grid; any other type is rejected and leaves the controls as they were.
            if (Device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_OWA || Device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_OST)
            {
                TabSnapshot.IsEnabled = true;
            }
            else if (Device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_WA || Device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_ST)
            {
                TabSnapshot.IsEnabled = false;
            }
            else
            {
                ClsApplication.ShowMessage("Il dispositivo non è compatibile con questa programmazione", false);
                return false;
            }

            if (Device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_ST || Device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_OST)
            {
                GridStatic.IsEnabled = true;
            }
            else
            {
                GridStatic.IsEnabled = false;
            }

            return true;
        }

        // ************* SET INTERFACCIA GRAFICA DA DATI *************
        private void SetDataFromProgramming()
        {
            // Selects the channel already bound to this detector, if any. It uses the channel's
            // stored Index as the combo position, which matches only when Index equals its place
            // in the list.
            ClsInfoCanale? canale = LstCanaliCaricati.Find(x => x.Address == Det.RS_Address && x.DeviceType == (byte)Device);
            if (canale != null) ComboCanale.SelectedIndex = canale.Index;
            try
            {
                // A non-zero protocol value only reveals a label; nothing else in the form depends
                // on it.
                if (Det.RS_Protocol != 0) LbProtocolloCustom.Visibility = Visibility.Visible;
                else LbProtocolloCustom.Visibility = Visibility.Hidden;

                // The value is shown as 8 uppercase hex digits with every 'F' removed. For
                // example, 0x1234FFFF becomes "1234FFFF" and is shown as "1234". Only an all-zero
                // value still reads "00000000" and shows the not-programmed label.
                TxtCodice.Text = Conversion.Hex(Det.BleAccessValue).PadLeft(8, '0').Replace("F", "");
                if (TxtCodice.Text == "00000000") LbCodiceNonProgrammato.Visibility = Visibility.Visible;
                else LbCodiceNonProgrammato.Visibility = Visibility.Hidden;

                // The LED setting is used directly as the combo index, so the combo items must
                // stay in the same order as the device values.
                ComboLeds.SelectedIndex = (int)Det.Leds;

                // ** Disturbo ambientale
                if (Det.Ambient == 0) { RbDisturbo_No.IsChecked = true; }
                // The values 0 to 3 map to none, low, mid and high; any other value leaves the
                // radio buttons as they were.
                if (Det.Ambient == 1) { RbDisturbo_Low.IsChecked = true; }
                if (Det.Ambient == 2) { RbDisturbo_Mid.IsChecked = true; }
                if (Det.Ambient == 3) { RbDisturbo_High.IsChecked = true; }
                // Setting the slider may fire its handler, which echoes the value into the text
                // box and Det; the explicit text assignment covers the case where the value did
                // not change.
                SliderInhibitionSensivity.Value = Det.InhibitionSensivity;
                TxtInhibitionSensivity.Text = Convert.ToString(SliderInhibitionSensivity.Value);

                // ** Frequenza
                if (Det.Frequency == 0) { RbFrq_Low.IsChecked = true; }
                // The values 0, 1 and 2 select low, mid or high frequency; DatiCorretti writes
                // back the same codes.
                if (Det.Frequency == 1) { RbFrq_Mid.IsChecked = true; }
                if (Det.Frequency == 2) { RbFrq_High.IsChecked = true; }

                // ** Sensibilità spostamento
                SliderTracking.Value = Det.AlarmSpacing;
                TxtTrackingValue.Text = Convert.ToString(SliderTracking.Value);
                // Both movement settings use the codes 0, 1 and 2 for three radio buttons each;
                // DatiCorretti writes back the same codes.
                if (Det.NearFarMovements == 0) { RbNf_0.IsChecked = true; }
                if (Det.NearFarMovements == 1) { RbNf_1.IsChecked = true; }
                if (Det.NearFarMovements == 2) { RbNf_2.IsChecked = true; }
                if (Det.RightLeftMovements == 0) { RbRl_0.IsChecked = true; }
                if (Det.RightLeftMovements == 1) { RbRl_1.IsChecked = true; }
                if (Det.RightLeftMovements == 2) { RbRl_2.IsChecked = true; }
                // Flags is a bit field: 0x1 MW always on, 0x4 proportional, 0x8 static, 0x10
                // static system, 0x20 MEMS, 0x40 MEMS system, 0x80 high range, 0x100 high speed,
                // 0x200 rain disqualification. DatiCorretti rebuilds it from these same
                // checkboxes.
                Chk_AltaPortata.IsChecked = (Det.Flags & 128) != 0;
                Chk_AltaVelocità.IsChecked = (Det.Flags & 256) != 0;
                Chk_MwAlwaysOn.IsChecked = (Det.Flags & 0x1) != 0;
                Chk_DisqualificaPioggia.IsChecked = (Det.Flags & 512) != 0;

                // ** Sensibilita' proporzionale
                SliderProportional.Value = Det.Proportional;
                TxtProportional.Text = Convert.ToString(SliderProportional.Value);
                ChkProportional.IsChecked = (Det.Flags & 0x4) != 0;

                // ** Settori verticali
                ImpostaSegmenti();

                // ** Settori ACCELEROMETRO (MEMS)
                ChkMems_On.IsChecked = (Det.Flags & 0x20) != 0;
                ChkMems_systemOn.IsChecked = (Det.Flags & 0x40) != 0;
                SliderMems.Value = Det.MemsSensivity;
                // "F0" shows the slider value with no decimals, for example 12.6 is shown as "13".
                TxtMems.Text = SliderMems.Value.ToString("F0");
                SliderMems_pulse.Value = Det.MemsPulse;
                TxtMems_pulse.Text = SliderMems_pulse.Value.ToString("F0");
                TxtMems_integration.Text = Convert.ToString(Det.MemsIntegration);

                // ** Settori STATICI
                ChkStatic.IsChecked = (Det.Flags & 0x8) != 0;
                ChkStaticSystemOn.IsChecked = (Det.Flags & 0x10) != 0;
                SliderStaticPercentage.Value = Det.StationaryThreshold;
                TxtStaticValue.Text = Convert.ToString(Det.StationaryThreshold);
                // Stationary distances are whole numbers in Det, so the range slider reads them
                // back without fractions.
                SliderStaticRange.ValueStart = Det.MinStationaryDistance;
                SliderStaticRange.ValueEnd = Det.MaxStationaryDistance;

                // ** Snapshot
                txtSnap_Number.Text = Convert.ToString(Det.Snapshots);
                txtSnap_delay.Text = Convert.ToString(Det.SnapDelay);
                txtSnap_inhibit.Text = Convert.ToString(Det.SnapInhibit);
                txtSnap_shutter.Text = Convert.ToString(Det.SnapShutterTime);
            }
            catch (Exception ex)
            {
                // Any exception stops the refresh at that point and is only logged, so later
                // controls keep their previous values.
                ClsApplication.SaveLogsFile("FrmRsInnovaOutdoor", "SetDataFromProgramming", "-", ex.Message);
            }
        }

        private void ImpostaSegmenti()
        {
            // Checkbox n maps to array index 7 - n, so sector 1 is element 6 and sector 7 is
            // element 0. A sector whose min and max are both 0 counts as disabled: its checkbox is
            // cleared and Det gets 0.1 to 15.0, so the slider shows a usable range if the user
            // enables it. DatiCorretti zeroes it again while it stays unchecked.
            if (Det.MinRangeByAngle[6] == 0 && Det.MaxRangeByAngle[6] == 0)
            {
                ChkSettore1.IsChecked = false;
                Det.MinRangeByAngle[6] = 0.1F;
                Det.MaxRangeByAngle[6] = 15.0F;
            }
            else ChkSettore1.IsChecked = true;

            if (Det.MinRangeByAngle[5] == 0 && Det.MaxRangeByAngle[5] == 0)
            {
                ChkSettore2.IsChecked = false;
                Det.MinRangeByAngle[5] = 0.1F;
                Det.MaxRangeByAngle[5] = 15.0F;
            }
            else ChkSettore2.IsChecked = true;

            if (Det.MinRangeByAngle[4] == 0 && Det.MaxRangeByAngle[4] == 0)
            {
                ChkSettore3.IsChecked = false;
                Det.MinRangeByAngle[4] = 0.1F;
                Det.MaxRangeByAngle[4] = 15.0F;
            }
            else ChkSettore3.IsChecked = true;

            if (Det.MinRangeByAngle[3] == 0 && Det.MaxRangeByAngle[3] == 0)
            {
                ChkSettore4.IsChecked = false;
                Det.MinRangeByAngle[3] = 0.1F;
                Det.MaxRangeByAngle[3] = 15.0F;
            }
            else ChkSettore4.IsChecked = true;

            if (Det.MinRangeByAngle[2] == 0 && Det.MaxRangeByAngle[2] == 0)
            {
                ChkSettore5.IsChecked = false;
                Det.MinRangeByAngle[2] = 0.1F;
                Det.MaxRangeByAngle[2] = 15.0F;
            }
            else ChkSettore5.IsChecked = true;

            if (Det.MinRangeByAngle[1] == 0 && Det.MaxRangeByAngle[1] == 0)
            {
                ChkSettore6.IsChecked = false;
                Det.MinRangeByAngle[1] = 0.1F;
                Det.MaxRangeByAngle[1] = 15.0F;
            }
            else ChkSettore6.IsChecked = true;

            if (Det.MinRangeByAngle[0] == 0 && Det.MaxRangeByAngle[0] == 0)
            {
                ChkSettore7.IsChecked = false;
                Det.MinRangeByAngle[0] = 0.1F;
                Det.MaxRangeByAngle[0] = 15.0F;
            }
            else ChkSettore7.IsChecked = true;

            // These assignments run after the defaults above, so disabled sectors show 0.1 to 15.0
            // rather than 0 to 0.
            SliderSettore1.ValueStart = Det.MinRangeByAngle[6];
            SliderSettore1.ValueEnd = Det.MaxRangeByAngle[6];

            SliderSettore2.ValueStart = Det.MinRangeByAngle[5];
            SliderSettore2.ValueEnd = Det.MaxRangeByAngle[5];

            SliderSettore3.ValueStart = Det.MinRangeByAngle[4];
            SliderSettore3.ValueEnd = Det.MaxRangeByAngle[4];

            SliderSettore4.ValueStart = Det.MinRangeByAngle[3];
            SliderSettore4.ValueEnd = Det.MaxRangeByAngle[3];

            SliderSettore5.ValueStart = Det.MinRangeByAngle[2];
            SliderSettore5.ValueEnd = Det.MaxRangeByAngle[2];

            SliderSettore6.ValueStart = Det.MinRangeByAngle[1];
            SliderSettore6.ValueEnd = Det.MaxRangeByAngle[1];

            SliderSettore7.ValueStart = Det.MinRangeByAngle[0];
            SliderSettore7.ValueEnd = Det.MaxRangeByAngle[0];
        }

        // ************* SET DATI DA INTERFACCIA GRAFICA *************
        public bool DatiCorretti()
        {
            // Copies every control back into Det and checks the free-text fields, returning false
            // at the first bad value after showing a message. Fields assigned before the failing
            // check keep their new values in Det. The sliders and radio buttons need no checks
            // because their own ranges limit them.
            Det.BleAccessValue = ClsApplication.GetCodiceFromString(TxtCodice.Text);
            Det.Leds = (uint)ComboLeds.SelectedIndex;

            // If none of these radio buttons is checked, Det keeps its previous value; the same
            // holds for the other radio groups below.
            if (RbDisturbo_No.IsChecked == true) Det.Ambient = 0;
            if (RbDisturbo_Low.IsChecked == true) Det.Ambient = 1;
            if (RbDisturbo_Mid.IsChecked == true) Det.Ambient = 2;
            if (RbDisturbo_High.IsChecked == true) Det.Ambient = 3;
            Det.InhibitionSensivity = (uint)SliderInhibitionSensivity.Value;

            if (RbFrq_Low.IsChecked == true) Det.Frequency = 0;
            if (RbFrq_Mid.IsChecked == true) Det.Frequency = 1;
            if (RbFrq_High.IsChecked == true) Det.Frequency = 2;

            Det.AlarmSpacing = (float)SliderTracking.Value;
            if (RbNf_0.IsChecked == true) Det.NearFarMovements = 0;
            if (RbNf_1.IsChecked == true) Det.NearFarMovements = 1;
            if (RbNf_2.IsChecked == true) Det.NearFarMovements = 2;
            if (RbRl_0.IsChecked == true) Det.RightLeftMovements = 0;
            if (RbRl_1.IsChecked == true) Det.RightLeftMovements = 1;
            if (RbRl_2.IsChecked == true) Det.RightLeftMovements = 2;
            // Flags is rebuilt from zero, and each checkbox adds a distinct bit, so the additions
            // act like a bitwise OR. For example, MW always on plus rain disqualification gives
            // 0x1 + 0x200 = 0x201.
            Det.Flags = 0;
            if (Chk_AltaPortata.IsChecked == true) Det.Flags += 128;
            if (Chk_AltaVelocità.IsChecked == true) Det.Flags += 256;
            if (Chk_MwAlwaysOn.IsChecked == true) Det.Flags += 0x1;
            if (ChkProportional.IsChecked == true) Det.Flags += 0x4;
            if (Chk_DisqualificaPioggia.IsChecked == true) Det.Flags += 512;
            Det.Proportional = (uint)SliderProportional.Value;

            // The slider values are copied first and then overwritten with 0 to 0 for unchecked
            // sectors, which is how the device is told that a sector is off; ImpostaSegmenti reads
            // that same marker.
            Det.MinRangeByAngle[6] = (float)SliderSettore1.ValueStart;
            Det.MaxRangeByAngle[6] = (float)SliderSettore1.ValueEnd;
            Det.MinRangeByAngle[5] = (float)SliderSettore2.ValueStart;
            Det.MaxRangeByAngle[5] = (float)SliderSettore2.ValueEnd;
            Det.MinRangeByAngle[4] = (float)SliderSettore3.ValueStart;
            Det.MaxRangeByAngle[4] = (float)SliderSettore3.ValueEnd;
            Det.MinRangeByAngle[3] = (float)SliderSettore4.ValueStart;
            Det.MaxRangeByAngle[3] = (float)SliderSettore4.ValueEnd;
            Det.MinRangeByAngle[2] = (float)SliderSettore5.ValueStart;
            Det.MaxRangeByAngle[2] = (float)SliderSettore5.ValueEnd;
            Det.MinRangeByAngle[1] = (float)SliderSettore6.ValueStart;
            Det.MaxRangeByAngle[1] = (float)SliderSettore6.ValueEnd;
            Det.MinRangeByAngle[0] = (float)SliderSettore7.ValueStart;
            Det.MaxRangeByAngle[0] = (float)SliderSettore7.ValueEnd;
            if (ChkSettore1.IsChecked == false) { Det.MinRangeByAngle[6] = 0; Det.MaxRangeByAngle[6] = 0; }
            if (ChkSettore2.IsChecked == false) { Det.MinRangeByAngle[5] = 0; Det.MaxRangeByAngle[5] = 0; }
            if (ChkSettore3.IsChecked == false) { Det.MinRangeByAngle[4] = 0; Det.MaxRangeByAngle[4] = 0; }
            if (ChkSettore4.IsChecked == false) { Det.MinRangeByAngle[3] = 0; Det.MaxRangeByAngle[3] = 0; }
            if (ChkSettore5.IsChecked == false) { Det.MinRangeByAngle[2] = 0; Det.MaxRangeByAngle[2] = 0; }
            if (ChkSettore6.IsChecked == false) { Det.MinRangeByAngle[1] = 0; Det.MaxRangeByAngle[1] = 0; }
            if (ChkSettore7.IsChecked == false) { Det.MinRangeByAngle[0] = 0; Det.MaxRangeByAngle[0] = 0; }

            if (ChkMems_On.IsChecked == true) Det.Flags += 0x20;
            if (ChkMems_systemOn.IsChecked == true) Det.Flags += 0x40;
            Det.MemsSensivity = (uint)SliderMems.Value;
            Det.MemsPulse = (uint)SliderMems_pulse.Value;
            // The integration value must be a number from 0 to 3600; it is converted only after
            // this check passes.
            if (!ClsApplication.CheckValueLimits(TxtMems_integration.Text, 0, 3600))
            {
                ClsApplication.ShowMessage("Valore integrazione accelerometro non valido", true);
                return false;
            }
            Det.MemsIntegration = Convert.ToUInt32(TxtMems_integration.Text);

            if (ChkStatic.IsChecked == true) Det.Flags += 0x8;
            if (ChkStaticSystemOn.IsChecked == true) Det.Flags += 0x10;
            Det.StationaryThreshold = (uint)SliderStaticPercentage.Value;
            Det.MinStationaryDistance = (uint)SliderStaticRange.ValueStart;
            Det.MaxStationaryDistance = (uint)SliderStaticRange.ValueEnd;

            // se è ZENLELIX InnovaOutdoor con snapshot
            if (Device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_OWA || Device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_OST)
            {
                // The snapshot limits are 0 to 6 images, a delay of 10 to 50, an inhibition of 10
                // to 1200 and a shutter time of 100 to 2000.
                if (!ClsApplication.CheckValueLimits(txtSnap_Number.Text, 0, 6))
                {
                    ClsApplication.ShowMessage("Valore snapshot non valido", true);
                    return false;
                }
                Det.Snapshots = Convert.ToUInt32(txtSnap_Number.Text);

                if (!ClsApplication.CheckValueLimits(txtSnap_delay.Text, 10, 50))
                {
                    ClsApplication.ShowMessage("Valore ritardo snapshot non valido", true);
                    return false;
                }
                Det.SnapDelay = Convert.ToUInt32(txtSnap_delay.Text);

                if (!ClsApplication.CheckValueLimits(txtSnap_inhibit.Text, 10, 1200))
                {
                    ClsApplication.ShowMessage("Valore inibizione snapshot non valido", true);
                    return false;
                }
                Det.SnapInhibit = Convert.ToUInt32(txtSnap_inhibit.Text);

                if (!ClsApplication.CheckValueLimits(txtSnap_shutter.Text, 100, 2000))
                {
                    ClsApplication.ShowMessage("Valore shutter non valido", true);
                    return false;
                }
                Det.SnapShutterTime = Convert.ToUInt32(txtSnap_shutter.Text);
            }

            return true;
        }

        private void EnableButtons(bool enable)
        {
            // Dispatcher.Invoke runs the lambda at once when called on the UI thread, so this
            // works both from the click handlers and from the transport callbacks, which already
            // use the dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
            });
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // The 1 to 80 check comes before Convert.ToByte, so the conversion cannot fail or
            // overflow, and addr - 1 stays between 0 and 79.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }
            // The buttons stay disabled until SetDeviceInfo, SetBuffer, CompleteOperation or
            // HandleError re-enables them.
            EnableButtons(false);
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            byte[] bufRS = new byte[1];
            bufRS[0] = (byte)(addr - 1);
            RsInterfaceArgs ix = new RsInterfaceArgs();
            ix.auxData = bufRS;
            RequestDeviceType?.Invoke(this, ix);
        }

        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs before the address check, so a bad data field is reported even when
            // the address is also wrong.
            if (!DatiCorretti()) return;
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }

            EnableButtons(false);
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            // The frame is 257 bytes: byte 0 is the zero-based address and bytes 1 to 256 are the
            // programming, copied from Det.GetBuffer.
            byte[] bufRS = new byte[1 + 256];
            bufRS[0] = (byte)(addr - 1);
            byte[] bufProg = Det.GetBuffer();
            for (int i = 0; i < 256; i++)
            {
                bufRS[i + 1] = bufProg[i];
            }
            RsInterfaceArgs e2 = new RsInterfaceArgs();
            e2.auxData = bufRS;
            SetDeviceProgramming?.Invoke(this, e2);
        }

        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null) return;

            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido [1 - 80]", true);
                return;
            }
            // A local that hides the byte field: the channel stores the one-based address as
            // typed, not the zero-based bus index.
            ushort addr = Convert.ToUInt16(TxtIdPeriferica.Text);

            int numChIplus = ClsApplication.NumIplus * 10;
            int canale = ComboCanale.SelectedIndex;
            // The first NumIplus * 10 channels belong to IPlus units and cannot be assigned. For
            // example, with NumIplus = 1, channels 0 to 9 are refused.
            if (canale < numChIplus)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // A channel with type 0 and address 0 is free and is taken without asking; an occupied
            // one is replaced only after the user confirms with OK, and the default button is
            // Cancel.
            if (LstCanaliCaricati[canale].DeviceType == 0 && LstCanaliCaricati[canale].Address == 0)
            {
                LstCanaliCaricati[canale].DeviceType = (byte)Device;
                LstCanaliCaricati[canale].Address = addr;
                // Index is rewritten to the combo position so that SetDataFromProgramming can
                // select this channel again later.
                LstCanaliCaricati[canale].Index = canale;
                SynchroDevice?.Invoke(LstCanaliCaricati[canale], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) ==
                    MessageBoxResult.OK)
                {
                    LstCanaliCaricati[canale].DeviceType = (byte)Device;
                    LstCanaliCaricati[canale].Address = addr;
                    LstCanaliCaricati[canale].Index = canale;
                    SynchroDevice?.Invoke(LstCanaliCaricati[canale], EventArgs.Empty);
                }
            }
        }

        private void SliderTracking_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            // Unlike the other sliders, this one updates only the label; AlarmSpacing reaches Det
            // only through DatiCorretti.
            TxtTrackingValue.Text = Convert.ToString(e.NewValue);
        }

        private void SliderProportional_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtProportional.Text = e.NewValue.ToString("F0");
            // Writing Det here keeps it current while the user drags; DatiCorretti copies the same
            // slider value again before any write.
            Det.Proportional = (uint)e.NewValue;
        }

        private void SliderStaticPercentage_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtStaticValue.Text = e.NewValue.ToString("F0");
            Det.StationaryThreshold = (uint)e.NewValue;
        }

        private void SliderSettore1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            // A range whose start is not below its end is skipped: the labels are not updated and
            // the event is marked handled. The six handlers below do the same for their own
            // sliders.
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
                return;
            }
            // Shows the values in metres with one decimal, for example 3.14 is shown as "[3.1m]".
            LbMin.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
            LbMax.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
        }

        private void SliderSettore2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
                return;
            }
            // Sector 2 writes to the labels with suffix 1, and each later sector uses its number
            // minus one.
            LbMin1.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
            LbMax1.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
        }

        private void SliderSettore3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
                return;
            }
            LbMin2.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
            LbMax2.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
        }

        private void SliderSettore4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
                return;
            }
            LbMin3.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
            LbMax3.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
        }

        private void SliderSettore5_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
                return;
            }
            LbMin4.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
            LbMax4.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
        }

        private void SliderSettore6_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
                return;
            }
            LbMin5.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
            LbMax5.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
        }

        private void SliderSettore7_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
                return;
            }
            LbMin6.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
            LbMax6.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
        }

        /// <summary>
        /// Shared handler for the sector checkboxes; it reapplies every slider's enabled state
        /// rather than only the one that changed.
        /// </summary>
        private void ChkCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded) return;
            SetSliders();
        }

        private void SetSliders()
        {
            // A disabled slider keeps its range, which is later replaced by 0 to 0 in
            // DatiCorretti.
            SliderSettore1.IsEnabled = (ChkSettore1.IsChecked == true);
            SliderSettore2.IsEnabled = (ChkSettore2.IsChecked == true);
            SliderSettore3.IsEnabled = (ChkSettore3.IsChecked == true);
            SliderSettore4.IsEnabled = (ChkSettore4.IsChecked == true);
            SliderSettore5.IsEnabled = (ChkSettore5.IsChecked == true);
            SliderSettore6.IsEnabled = (ChkSettore6.IsChecked == true);
            SliderSettore7.IsEnabled = (ChkSettore7.IsChecked == true);
        }

        /// <summary>
        /// Uses the same start-below-end rule as the sector sliders, here for the static-target
        /// distance range.
        /// </summary>
        private void SliderStaticRange_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
                return;
            }
            LbMin_static.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
            LbMax_static.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
        }

        private void SliderMems_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtMems.Text = e.NewValue.ToString("F0");
            // Det is updated as the user drags; DatiCorretti copies the slider again before a
            // write.
            Det.MemsSensivity = (uint)e.NewValue;
        }

        private void SliderMems_pulse_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtMems_pulse.Text = e.NewValue.ToString("F0");
            Det.MemsPulse = (uint)e.NewValue;
        }

        /// <summary>
        /// Shown without decimals and truncated to an unsigned integer for Det.
        /// </summary>
        private void SliderInhibitionSensivity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtInhibitionSensivity.Text = e.NewValue.ToString("F0");
            Det.InhibitionSensivity = (uint)e.NewValue;
        }

        /// <summary>
        /// Unlike the slider handlers, these are not guarded by FormLoaded, so they also run
        /// whenever the checkbox is set from code, such as during SetDataFromProgramming.
        /// </summary>
        private void Chk_DisqualificaPioggia_Unchecked(object sender, RoutedEventArgs e)
        {
            SetFormControlsByProgramming();
        }

        private void Chk_DisqualificaPioggia_Checked(object sender, RoutedEventArgs e)
        {
            SetFormControlsByProgramming();
        }

        private void SetFormControlsByProgramming()
        {
            // The inhibition sensitivity matters only with rain disqualification on, so its slider
            // and text box are enabled only while that checkbox is checked; the value is still
            // saved when they are disabled.
            if (Chk_DisqualificaPioggia.IsChecked == true)
            {
                SliderInhibitionSensivity.IsEnabled = true;
                TxtInhibitionSensivity.IsEnabled = true;
                return;
            }
            SliderInhibitionSensivity.IsEnabled = false;
            TxtInhibitionSensivity.IsEnabled = false;
        }
    }
}
