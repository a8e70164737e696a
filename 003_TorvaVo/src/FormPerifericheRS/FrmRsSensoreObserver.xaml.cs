/*
 * Reads, edits and writes the 256-byte programming of an RS-bus sensor, and binds the sensor to an
 * entry of a channel list. A read starts in BtLeggi_Click, which raises RequestDeviceType. The
 * host answers through SetDeviceInfo, which checks the model with SetForm and raises
 * RequestDeviceProgramming. The buffer then comes back through SetBuffer into Det and is shown by
 * SetDataFromProgramming. A write goes the other way: DatiCorretti copies and checks the controls
 * into Det, and BtScrivi_Click sends the address plus Det's buffer through SetDeviceProgramming.
 * The host callbacks reach controls only through Application.Current.Dispatcher.Invoke, so they
 * can be called from a thread other than the UI thread.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using TorvaVo.Cls;
using FendeLia;

namespace TorvaVo.FormPerifericheRs
{
    /// <summary>
    /// Logica di interazione per FrmRsSensoreObserver.xaml
    /// </summary>
    public partial class FrmRsSensoreObserver : Window, IRsDeviceDataTransport
    {

        /// <summary>
        /// Every constructor sets this to true only after InitializeComponent, so slider
        /// ValueChanged events raised while the XAML is being built are ignored.
        /// </summary>
        private bool FormLoaded;
        /// <summary>
        /// The sender of these three events is the window, and their RsInterfaceArgs.auxData
        /// carries the zero-based bus address. SetDeviceProgramming also carries the programming
        /// after that byte. SynchroDevice instead uses the updated channel entry as its sender.
        /// </summary>
        public event System.EventHandler RequestDeviceType;
        public event System.EventHandler RequestDeviceProgramming;
        public event System.EventHandler SetDeviceProgramming;
        public event System.EventHandler SynchroDevice;

        /// <summary>
        /// The list-taking constructors assign the caller's list, and BtSincronizza_Click changes
        /// its entries in place, so the caller sees those changes.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        public PrgRsSensoreObserver Det;
        /// <summary>
        /// Stays OBSERVER until SetDeviceInfo stores the type byte reported by the device. It
        /// drives SetForm, the channel lookup and the type written on sync.
        /// </summary>
        private ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.OBSERVER;
        /// <summary>
        /// One-based address taken from TxtIdPeriferica (1 to 80). Frames always carry addr - 1, so
        /// address 5 is sent as 4.
        /// </summary>
        private byte addr = 0;
        private int Fw = 1;
        private int Rev = 0;

        /// <summary>
        /// Det starts from a PrgRsSensoreObserver built from a null buffer. It is refilled only
        /// through SetProgramming in SetBuffer.
        /// </summary>
        public FrmRsSensoreObserver(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            Det = new PrgRsSensoreObserver((byte[])null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Same as the list constructor, but the address box is prefilled, so the automatic read in
        /// Window_Loaded targets that address.
        /// </summary>
        public FrmRsSensoreObserver(ref List<ClsInfoCanale> lstCanali, int indirizzoRs)
        {
            InitializeComponent();
            Det = new PrgRsSensoreObserver((byte[])null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// With an empty channel list, InitFormData returns early and the channel combo keeps its
        /// XAML content.
        /// </summary>
        public FrmRsSensoreObserver(int indirizzoRs)
        {
            InitializeComponent();
            Det = new PrgRsSensoreObserver((byte[])null);
            FormLoaded = true;
            LstCanaliCaricati = new List<ClsInfoCanale>();
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// The channel combo is filled first so SetDataFromProgramming can select a channel.
        /// SetForm then runs with the default Device, and finally a read is started as if the read
        /// button had been pressed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            BtLeggi_Click(BtLeggi, null);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Needs at least three bytes: type, firmware and revision. Shorter buffers are ignored.
        /// For example, firmware 2 and revision 5 display as "2.05".
        /// </summary>
        public void SetDeviceInfo(ref byte[] buf)
        {
            if (buf.Length > 2)
            {
                this.Device = (ClsApplication.enumPeriferiche)buf[0];
                this.Fw = buf[1];
                this.Rev = buf[2];
                string version = this.Fw.ToString() + "." + this.Rev.ToString().PadLeft(2, '0');

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Underscores become spaces, so OBSERVER_AMK is shown as "OBSERVER AMK".
                    TxtTipo.Text = this.Device.ToString().Replace('_', ' '); 
                    TxtFirmware.Text = version;
                    // A compatible model goes straight on to request its programming with the same
                    // zero-based address. Otherwise reading is re-enabled but writing stays
                    // disabled.
                    if (SetForm())
                    {
                        byte[] aux = new byte[1] { (byte)(this.addr - 1) };
                        RsInterfaceArgs args = new RsInterfaceArgs();
                        args.auxData = aux;
                        RequestDeviceProgramming?.Invoke(this, args);
                    }
                    else
                    {
                        EnableButtons(true);
                        BtScrivi.IsEnabled = false;
                    }

                }));
            }
        }

        /// <summary>
        /// Accepts only a 256-byte buffer. A null buffer or any other length shows a read error and
        /// re-enables the buttons without touching Det. SetProgramming runs on the calling thread,
        /// and only the display update is dispatched.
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
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    EnableButtons(true);
                    ClsApplication.ShowMessage("Errore lettura programmazione", true);
                }));
                return;
            }
            Det.SetProgramming(buf);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetDataFromProgramming();
                EnableButtons(true);
            }));
        }

        /// <summary>
        /// Runs the same validation as the write button. It returns null when any field is
        /// rejected, after the error message has been shown.
        /// </summary>
        public byte[] GetBuffer()
        {
            if (DatiCorretti()) return Det.GetBuffer();
            return null;
        }

        /// <summary>
        /// Called by the host when a write has finished. It re-enables read and write and confirms
        /// the send.
        /// </summary>
        public void CompleteOperation()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                EnableButtons(true);
                ClsApplication.ShowMessage("Programmazione inviata!", false);
            }));
        }

        /// <summary>
        /// Called when a request fails. It only unblocks the buttons, with no message here.
        /// </summary>
        public void HandleError()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                EnableButtons(true);
            }));

        }

        /// <summary>
        /// Combo items follow list order, so a combo index equals a list index. The default
        /// selection is the first entry with type 0, address 0 and Index above NumIplus * 10. With
        /// NumIplus 2, that means Index 21 or more.
        /// </summary>
        private void InitFormData()
        {
            if (LstCanaliCaricati.Count <= 0) return;

            ComboCanale.Items.Clear();
            foreach (var canale in LstCanaliCaricati)
            {
                ComboCanale.Items.Add(canale.Name);
            }

            ComboCanale.SelectedIndex = 0;
            int freeIndex1 = LstCanaliCaricati.FindIndex(x => (x.DeviceType == 0) && (x.Address == 0) && (x.Index > ClsApplication.NumIplus * 10));
            if (freeIndex1 >= 0 && freeIndex1 <= ComboCanale.Items.Count)
            {
                ComboCanale.SelectedIndex = freeIndex1;
            }
        }

        /// <summary>
        /// Resets every option's enabled state, then enables options by model. OBSERVER gets
        /// microwave always on and the temperature alarm. OBSERVER_AMK also gets the antimask and
        /// accelerometer grids. Any other type disables the option, sensitivity and snapshot grids
        /// and returns false. InfraredOr and HotClimate stay disabled for every type.
        /// </summary>
        private bool SetForm()
        {
            GridOpzioni.IsEnabled = true;
            GridSensibilita.IsEnabled = true;
            GridSnapshot.IsEnabled = true;
            GridAntimask.IsEnabled = false;
            GridAccelerometro.IsEnabled = false;
            SliderRitardo.IsEnabled = true;
            TxtRitardo.IsEnabled = true;
            ChkMicrowaveAlwaysOn.IsEnabled = false;
            ChkInfraredOr.IsEnabled = false;
            ChkHotClimate.IsEnabled = false;
            ChkAllarmeTemperatura.IsEnabled = false;

            if (Device == ClsApplication.enumPeriferiche.OBSERVER)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else if (Device == ClsApplication.enumPeriferiche.OBSERVER_AMK)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
                GridAntimask.IsEnabled = true;
                GridAccelerometro.IsEnabled = true;
            }
            else
            {
                GridOpzioni.IsEnabled = false;
                GridSensibilita.IsEnabled = false;
                GridSnapshot.IsEnabled = false;
                GridAntimask.IsEnabled = false;
                GridAccelerometro.IsEnabled = false;
                ClsApplication.ShowMessage("Il dispositivo non è compatibile con questa programmazione", false);
                return false;
            }
            return true;
        }
        private void SetDataFromProgramming()
        {
            // Matches on the address stored in the programming and on the current Device. It then
            // selects by the entry's Index, which works because Index equals its list position, as
            // BtSincronizza_Click sets it.
            var canaleCorrente = LstCanaliCaricati.Find(x => (x.Address == Det.RS_Address) &&(x.DeviceType == (byte)Device));
            if (canaleCorrente != null)
            {
                ComboCanale.SelectedIndex = canaleCorrente.Index; 
            }

            // A non-zero RsProtocol makes the custom protocol label visible.
            if (Det.RsProtocol != 0)
            {
                LbProtocolloCustom.Visibility = Visibility.Visible;
            }
            else
            {
                LbProtocolloCustom.Visibility = Visibility.Collapsed;
            }
            SliderSensibilita.Value = Det.Sensibilita;
            SliderRitardo.Value = Det.Delay;

            TxtSensibilita.Text = SliderSensibilita.Value.ToString();
            TxtRitardo.Text = SliderRitardo.Value.ToString();
            ComboFunzionamento.SelectedIndex = (int)Det.Mode;
            ComboLed.SelectedIndex = (int)Det.Leds;

            SliderAntimask.Value = Det.IR_Sensibilita;
            TxtAntimask.Text = SliderAntimask.Value.ToString();
            ComboAntimask.SelectedIndex = (int)Det.IR;

            SliderAccelerometro.Value = Det.Mems_Sensibilita;
            TxtAccelerometro.Text = SliderAccelerometro.Value.ToString();
            TxtImpulsi.Text = Det.Mems_Pulse.ToString();
            TxtIntegrazione.Text = Det.Mems_Integration.ToString();

            // Flag bits are 1 for infrared OR, 2 for hot climate, 4 for microwave always on and 8
            // for the temperature alarm. DatiCorretti builds them with the same mapping. Flags 12
            // checks microwave and temperature alarm.
            ChkMicrowaveAlwaysOn.IsChecked = (Det.Flags & 4) != 0;
            ChkInfraredOr.IsChecked = (Det.Flags & 1) != 0;
            ChkHotClimate.IsChecked = (Det.Flags & 2) != 0;
            ChkAllarmeTemperatura.IsChecked = (Det.Flags & 8) != 0;

            SliderSnapshot.Value = Det.Snapshot;
            TxtSnapshot.Text = Det.Snapshot.ToString();
            TxtsnapDelay.Text = Det.Snap_Delay.ToString();
            TxtInibizione.Text = Det.Snap_Inhibit.ToString();
            TxtShutter.Text = Det.Snap_Shutter_Time.ToString();

        }

        /// <summary>
        /// Copies the controls into Det in order and stops at the first invalid text field. Values
        /// copied before that field stay changed in Det. The ranges are pulses and integration 0 to
        /// 255, snapshot delay 10 to 50, inhibition 10 to 1200 and shutter 100 to 2000.
        /// </summary>
        public bool DatiCorretti()
        {
            Det.Sensibilita = (uint)SliderSensibilita.Value;
            Det.Delay = (uint)SliderRitardo.Value;
            Det.Mode = (uint)ComboFunzionamento.SelectedIndex;
            Det.Leds = (uint)ComboLed.SelectedIndex;
            Det.IR_Sensibilita = (uint)SliderAntimask.Value;
            Det.IR = (uint)ComboAntimask.SelectedIndex;
            Det.Mems_Sensibilita = (uint)SliderAccelerometro.Value;
            if (!ClsApplication.CheckValueLimits(TxtImpulsi.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore impulsi non valido [0 - 255]", true);
                return false;
            }
            Det.Mems_Pulse = Convert.ToByte(TxtImpulsi.Text);
            if (!ClsApplication.CheckValueLimits(TxtIntegrazione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore integrazione non valido [0 - 255]", true);
                return false;
            }

            Det.Mems_Integration = Convert.ToByte(TxtIntegrazione.Text);
            // Flags are rebuilt from zero, so unchecked boxes clear their bits. Checking microwave
            // and infrared gives 5.
            uint flags = 0;
            if (ChkMicrowaveAlwaysOn.IsChecked == true)
            {
                flags |= 4;
            }
            if (ChkInfraredOr.IsChecked == true)
            {
                flags |= 1;
            }
            if (ChkHotClimate.IsChecked == true)
            {
                flags |= 2;
            }
            if (ChkAllarmeTemperatura.IsChecked == true)
            {
                flags |= 8; 
            }
            Det.Flags = flags;
            Det.Snapshot = (uint)SliderSnapshot.Value;

            if (!ClsApplication.CheckValueLimits(TxtsnapDelay.Text, 10, 50))
            {
                ClsApplication.ShowMessage("Valore ritardo snapshot non valido [10 - 50]", true);
                return false;
            }
            Det.Snap_Delay = Convert.ToUInt32(TxtsnapDelay.Text);
            if (!ClsApplication.CheckValueLimits(TxtInibizione.Text, 10, 1200))
            {
                ClsApplication.ShowMessage("Valore inibizione snapshot non valido [10 - 1200]", true);
                return false;
            }
            Det.Snap_Inhibit = Convert.ToUInt32(TxtInibizione.Text);
            if (!ClsApplication.CheckValueLimits(TxtShutter.Text, 100, 2000))
            {
                ClsApplication.ShowMessage("Valore tempo shutter valido [100 - 2000]", true);
                return false;
            }
            Det.Snap_Shutter_Time = Convert.ToUInt32(TxtShutter.Text);
            return true;
        }

        /// <summary>
        /// Each slider handler mirrors the integer part of the new value into a text box. This one
        /// writes TxtSensibilita and SliderMicroonda_ValueChanged writes TxtRitardo. DatiCorretti
        /// reads these values back from the sliders, not from the text boxes.
        /// </summary>
        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtSensibilita.Text = ((int)e.NewValue).ToString();
        }

        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtRitardo.Text = ((int)e.NewValue).ToString();
        }

        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        private void Sliderantimask_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtAntimask.Text = ((int)e.NewValue).ToString();
        }

        private void SliderSnapshot_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtSnapshot.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Dispatches itself, so it works from any thread. Read and write are disabled while a
        /// request is pending and re-enabled by the callbacks.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;

            }));
        }

        /// <summary>
        /// First step of the read chain: SetDeviceInfo continues it when the host reports the
        /// device type.
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }
            EnableButtons(false);
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            byte[] aux = new byte[1] { (byte)(this.addr - 1) };
            RsInterfaceArgs args = new RsInterfaceArgs();
            args.auxData = aux;
            RequestDeviceType?.Invoke(this, args);
        }

        /// <summary>
        /// Form data is checked before the address. The 257-byte frame holds the zero-based address
        /// in byte 0 and the 256 programming bytes in bytes 1 to 256. Address 12 gives buf[0] = 11.
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti()) return;
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }

            EnableButtons(false);
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            byte[] buf = new byte[257];
            buf[0] = (byte)(this.addr - 1);
            byte[] aux1 = Det.GetBuffer();
            for (int index = 0; index < 256; index++)
            {
                buf[index + 1] = aux1[index];
            }
            RsInterfaceArgs args = new RsInterfaceArgs();
            args.auxData = buf;
            SetDeviceProgramming?.Invoke(this, args);
        }

        /// <summary>
        /// Channels below NumIplus * 10 are refused. With NumIplus 3, indexes 0 to 29 are refused.
        /// A free entry (type 0, address 0) is taken at once. An occupied one is replaced only
        /// after confirmation, with Cancel as the default. The entry is updated in place and passed
        /// as the sender of SynchroDevice.
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null) return;
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido [1 - 80]", true);
                return;
            }
            var address = Convert.ToUInt16(TxtIdPeriferica.Text);
            int freeIndexStart = ClsApplication.NumIplus * 10;
            int freeIndex = ComboCanale.SelectedIndex;
            if (freeIndex < freeIndexStart)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }
            if ((LstCanaliCaricati[freeIndex].DeviceType == 0) && (LstCanaliCaricati[freeIndex].Address == 0))
            {
                LstCanaliCaricati[freeIndex].DeviceType = (byte)Device;
                LstCanaliCaricati[freeIndex].Address = address;
                LstCanaliCaricati[freeIndex].Index = freeIndex;
                SynchroDevice?.Invoke(LstCanaliCaricati[freeIndex], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    LstCanaliCaricati[freeIndex].DeviceType = (byte)Device;
                    LstCanaliCaricati[freeIndex].Address = address;
                    LstCanaliCaricati[freeIndex].Index = freeIndex;
                    SynchroDevice?.Invoke(LstCanaliCaricati[freeIndex], EventArgs.Empty);
                }
            }
        }
    }
}
