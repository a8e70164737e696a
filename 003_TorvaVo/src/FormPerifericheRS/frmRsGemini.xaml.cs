/*
 * Drives a WPF window that reads and writes the 256-byte programming of a GEMINI_RS device on an
 * RS bus and binds that device to a channel. The window never touches the bus itself: its button
 * handlers raise events carrying the zero-based bus address (plus the data for a write), and the
 * transport answers through the IRsDeviceDataTransport callbacks SetDeviceInfo, SetBuffer,
 * CompleteOperation and HandleError, which marshal their work onto the UI thread. A read takes two
 * round trips: the device type comes first, and only a compatible device leads to the request for
 * its programming. Det holds the decoded settings that the controls and the byte buffers share.
 */
using FendeLia;
using TorvaVo.Cls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TorvaVo.FormPerifericheRs
{
    public partial class FrmRsGemini : Window, IRsDeviceDataTransport
    {
        /// <summary>
        /// When a list is passed in, this is the caller's own list object, so the channel bindings
        /// made by BtSincronizza_Click are visible to the caller.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        /// <summary>
        /// Still false while InitializeComponent runs, so slider ValueChanged events raised by the
        /// XAML initial values skip the text boxes.
        /// </summary>
        private bool FormLoaded = false;
        public PrgRsGemini Det;
        /// <summary>
        /// Bus address (1–80) captured by the last read or write. SetDeviceInfo reuses it for the
        /// follow-up programming request, so BtLeggi_Click must have set it first.
        /// </summary>
        private byte addr;
        /// <summary>
        /// Starts as GEMINI_RS so SetForm accepts the form before any device has answered. It is
        /// replaced by the type byte reported in SetDeviceInfo.
        /// </summary>
        private ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.GEMINI_RS;
        private int Fw = 1;
        private int Rev;

        /// <summary>
        /// Each request event carries RsInterfaceArgs whose auxData starts with the zero-based
        /// device address.
        /// </summary>
        public event EventHandler RequestDeviceType;

        public event EventHandler RequestDeviceProgramming;

        public event EventHandler SetDeviceProgramming;

        public event EventHandler SynchroDevice;

        /// <summary>
        /// lstCanali is stored as the same list object, not a copy.
        /// </summary>
        public FrmRsGemini(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            Det = new PrgRsGemini(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
        }

        public FrmRsGemini(ref List<ClsInfoCanale> lstCanali, int indirizzoRs)
        {
            InitializeComponent();
            Det = new PrgRsGemini(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// With no channel list, InitFormData returns early and the channel combo is not filled.
        /// </summary>
        public FrmRsGemini(int indirizzoRs)
        {
            InitializeComponent();
            Det = new PrgRsGemini(null);
            FormLoaded = true;
            LstCanaliCaricati = new List<ClsInfoCanale>();
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// Fills the combo, shows the defaults of the fresh Det and checks the default Device, then
        /// starts a read for the address already in TxtIdPeriferica.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            BtLeggi_Click(BtLeggi, null);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Byte 0 is the device type, byte 1 the firmware and byte 2 the revision. A shorter buffer
        /// is ignored, and the buttons disabled by the read stay disabled.
        /// </summary>
        public void SetDeviceInfo(ref byte[] buf)
        {
            if (buf.Length > 2)
            {
                Device = (ClsApplication.enumPeriferiche)buf[0];
                Fw = buf[1];
                Rev = buf[2];
                // For example, Fw 1 and Rev 5 give "1.05".
                var VersionNumber = (Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0'));
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    TxtTipo.Text = Device.ToString().Replace('_', ' ');
                    TxtFirmware.Text = VersionNumber;
                    if (SetForm())
                    {
                        // Uses the same zero-based address as the type request, so address 5 is
                        // sent as 4.
                        var buffer = new byte[1] { (byte)(addr - 1) };
                        var e = new RsInterfaceArgs();
                        e.auxData = buffer;
                        RequestDeviceProgramming?.Invoke(this, e);
                    }
                    else
                    {
                        // For an incompatible device, reading can be retried but writing stays
                        // blocked.
                        EnableButtons(true);
                        BtScrivi.IsEnabled = false;
                    }
                });
            }
        }

        /// <summary>
        /// Accepts exactly 256 bytes only. A null or different-length buffer reports a read error
        /// and re-enables the buttons without touching Det.
        /// </summary>
        public void SetBuffer(ref byte[] buf)
        {
            bool error = false;
            if (buf == null)
            {
                error = true;
            }

            if (buf != null && buf.Length != 256)
            {
                error = true;
            }

            if (error)
            {
                Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    EnableButtons(true);
                    ClsApplication.ShowMessage("Errore lettura programmazione", true);
                });
                return;
            }

            // Decoded before the UI update so that SetDataFromProgramming shows the new values.
            Det.SetProgramming(buf);
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                SetDataFromProgramming();
                EnableButtons(true);
            });
        }

        /// <summary>
        /// Pulls the current control values into Det through DatiCorretti before serializing. The
        /// null result is reached only when DatiCorretti returns false.
        /// </summary>
        public byte[] GetBuffer()
        {
            if (DatiCorretti())
            {
                return Det.GetBuffer();
            }

            return null;
        }

        public void CompleteOperation()
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                EnableButtons(true);
                ClsApplication.ShowMessage("Programmazione inviata!", false);
            });
        }

        public void HandleError()
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                EnableButtons(true);
            });
        }

        /// <summary>
        /// Adds channel names in list order, so a combo position equals a list position. It
        /// preselects the first entry whose DeviceType and Address are both 0 and whose Index
        /// exceeds NumIplus*10; if there is none, the first entry stays selected.
        /// </summary>
        private void InitFormData()
        {
            if (LstCanaliCaricati.Count <= 0)
            {
                return;
            }

            ComboCanale.Items.Clear();
            foreach (var canale in LstCanaliCaricati)
            {
                ComboCanale.Items.Add(canale.Name);
            }

            ComboCanale.SelectedIndex = 0;
            var indice = LstCanaliCaricati.FindIndex((ClsInfoCanale x) => x.DeviceType == 0 && x.Address == 0 && x.Index > ClsApplication.NumIplus * 10);
            if (indice >= 0 && indice <= ComboCanale.Items.Count)
            {
                ComboCanale.SelectedIndex = indice;
            }
        }

        /// <summary>
        /// Returns whether Device is GEMINI_RS. Everything is re-enabled first, so a compatible
        /// reply undoes an earlier lockout. The delay controls stay enabled in both cases.
        /// </summary>
        private bool SetForm()
        {
            GridOpzioni.IsEnabled = true;
            GridSensibilita.IsEnabled = true;
            SliderRitardo.IsEnabled = true;
            TxtRitardo.IsEnabled = true;
            if (Device != ClsApplication.enumPeriferiche.GEMINI_RS)
            {
                GridOpzioni.IsEnabled = false;
                GridSensibilita.IsEnabled = false;
                ClsApplication.ShowMessage("Il dispositivo non è compatibile con questa programmazione", false);
                return false;
            }

            return true;
        }

        private void SetDataFromProgramming()
        {
            // Finds the channel already bound to the programmed address and the current device
            // type, and selects it using its stored Index as the combo position.
            var chan = LstCanaliCaricati.Find((ClsInfoCanale x) => x.Address == Det.RS_Address && x.DeviceType == (byte)Device);
            if (chan != null)
            {
                ComboCanale.SelectedIndex = chan.Index;
            }

            try
            {
                if (Det.RsProtocol != 0)
                {
                    LbProtocolloCustom.Visibility = Visibility.Visible;
                }
                else
                {
                    LbProtocolloCustom.Visibility = Visibility.Collapsed;
                }

                SliderSensibilita.Value = Det.Sensibilita;
                // The stored delay uses the 3–30 range and the slider the 0–100 range.
                // DatiCorretti applies the opposite mapping, and the int cast truncates the slider
                // position.
                SliderRitardo.Value = (int)ClsApplication.MapValue(Det.Delay, 3.0, 30.0, 0.0, 100.0);
                TxtSensibilita.Text = SliderSensibilita.Value.ToString();
                TxtRitardo.Text = SliderRitardo.Value.ToString();
                ComboLed.SelectedIndex = (int)Det.Leds;
                // Flag bits: 1 is antimask, 2 is antimask with the system on, and 4 is hot
                // climate.
                ChkAntimask.IsChecked = (Det.Flags & 1u) != 0;
                ChkAntimaskSystemOn.IsChecked = (Det.Flags & 2u) != 0;
                ChkHotClimate.IsChecked = (Det.Flags & 4u) != 0;
            }
            catch (Exception ex)
            {
                // If a control throws, only a log entry is written; controls set before the
                // failure keep their new values and later ones keep their old ones.
                ClsApplication.SaveLogsFile("FrmRsGemini", "SetDataFromProgramming", "-", ex.Message);
            }
        }

        /// <summary>
        /// Copies the controls into Det without any range checks and always returns true.
        /// </summary>
        public bool DatiCorretti()
        {
            Det.Sensibilita = (uint)SliderSensibilita.Value;
            Det.Delay = (uint)ClsApplication.MapValue(SliderRitardo.Value, 0.0, 100.0, 3.0, 30.0);
            Det.Leds = (uint)ComboLed.SelectedIndex;
            // Rebuilds Flags from zero. For example, antimask plus hot climate checked gives 1|4 =
            // 5. An unchecked or indeterminate (null) box leaves its bit clear.
            uint num = 0u;
            bool? isChecked = ChkAntimask.IsChecked;
            var valueOrDefault = isChecked == true;
            if (valueOrDefault & isChecked == true)
            {
                num |= 1;
            }

            isChecked = ChkAntimaskSystemOn.IsChecked;
            valueOrDefault = isChecked == true;
            if (valueOrDefault & isChecked == true)
            {
                num |= 2;
            }

            isChecked = ChkHotClimate.IsChecked;
            valueOrDefault = isChecked == true;
            if (valueOrDefault & isChecked == true)
            {
                num |= 4;
            }

            Det.Flags = num;
            return true;
        }

        private void EnableButtons(bool enable)
        {
            // Wrapped in a Dispatcher.Invoke so it can be called from transport callbacks as well
            // as from UI handlers.
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
            });
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Checks the address against the 1–80 range before the read starts with a device-type
            // request. The rest of the read continues in SetDeviceInfo and SetBuffer.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }

            EnableButtons(false);
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            // Addresses 1–80 go on the bus as 0–79.
            var array = new byte[1] { (byte)(addr - 1) };
            var e2 = new RsInterfaceArgs();
            e2.auxData = array;
            RequestDeviceType?.Invoke(this, e2);
        }

        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Runs first so that the buffer taken from Det reflects the current controls.
            if (!DatiCorretti())
            {
                return;
            }

            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }

            EnableButtons(false);
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            // The write frame is 257 bytes: byte 0 is the zero-based address and bytes 1–256 are
            // the programming.
            var buf = new byte[257];
            buf[0] = (byte)(addr - 1);
            var buffer = Det.GetBuffer();
            // Requires Det.GetBuffer to return at least 256 bytes.
            for (int i = 0; i < 256; i++)
            {
                buf[i + 1] = buffer[i];
            }

            var e2 = new RsInterfaceArgs();
            e2.auxData = buf;
            SetDeviceProgramming?.Invoke(this, e2);
        }

        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null)
            {
                return;
            }

            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido [1 - 80]", true);
                return;
            }

            var idPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            // The first NumIplus*10 channels are reserved; for example, NumIplus 2 reserves
            // positions 0–19.
            var iPlusCount = ClsApplication.NumIplus * 10;
            var i = ComboCanale.SelectedIndex;
            if (i < iPlusCount)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // A free channel (type and address both 0) is taken directly. An occupied one is
            // replaced only after the user confirms. Either way the entry is changed in the shared
            // list.
            if (LstCanaliCaricati[i].DeviceType == 0 && LstCanaliCaricati[i].Address == 0)
            {
                LstCanaliCaricati[i].DeviceType = (byte)Device;
                LstCanaliCaricati[i].Address = idPeriferica;
                LstCanaliCaricati[i].Index = i;
                // The channel entry itself is the event sender, not the window.
                SynchroDevice?.Invoke(LstCanaliCaricati[i], EventArgs.Empty);
            }
            else if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel) == MessageBoxResult.OK)
            {
                LstCanaliCaricati[i].DeviceType = (byte)Device;
                LstCanaliCaricati[i].Address = idPeriferica;
                LstCanaliCaricati[i].Index = i;
                SynchroDevice?.Invoke(LstCanaliCaricati[i], EventArgs.Empty);
            }
        }

        /// <summary>
        /// Mirrors the slider into TxtSensibilita as a whole number.
        /// </summary>
        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (FormLoaded)
            {
                TxtSensibilita.Text = ((int)e.NewValue).ToString();
            }
        }

        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Shows the raw 0–100 slider position, not the mapped 3–30 delay.
            if (FormLoaded)
            {
                TxtRitardo.Text = ((int)e.NewValue).ToString();
            }
        }
    }
}
