/*
 * Shows and edits the programming of a BORA_RS peripheral on the RS485 bus, and swaps data with a
 * host through its events and the IRsDeviceDataTransport callbacks. A read raises
 * RequestDeviceType with the zero-based address. SetDeviceInfo then checks the device type and, if
 * it matches, raises RequestDeviceProgramming; SetBuffer loads the 256-byte programming into Det
 * and refreshes the controls. A write copies the controls into Det and raises
 * SetDeviceProgramming; CompleteOperation or HandleError re-enable the buttons. Synchronising
 * records the device in the shared channel list and raises SynchroDevice. Callbacks marshal UI
 * work through Dispatcher.Invoke.
 */
using TorvaVo.Cls;
using FendeLia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TorvaVo.FormPerifericheRs
{
    /// <summary>
    /// Logica di interazione per FrmRsBora.xaml
    /// </summary>
    public partial class FrmRsBora : Window, IRsDeviceDataTransport
    {
        /// <summary>
        /// Indica che il form è stato caricato e l'interfaccia utente è attiva
        /// Da usare per bloccare eventuali segnali dall'interfaccia utente
        /// prima che completi il processo di caricamento.
        /// </summary>
        private bool FormLoaded = false;

        /// <summary>
        /// Programming model that moves data between the controls and the 256-byte device buffer.
        /// </summary>
        public PrgRsBora Det;
        /// <summary>
        /// Last address entered, 1-based; SetDeviceInfo reuses it to ask for the programming of the
        /// same device.
        /// </summary>
        private byte addr;
        /// <summary>
        /// lista dei dispositivi e dei relativi indici
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();


        /// <summary>
        /// Tipo dispositivo corrente
        /// </summary>
        private ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.BORA_RS;

        /// <summary>
        /// Firmware major and minor reported by the device; SetDeviceInfo overwrites them.
        /// </summary>
        private int Fw = 1;
        private int Rev;

        /// <summary>
        /// Every event carries RsInterfaceArgs whose auxData starts with the zero-based bus
        /// address, except SynchroDevice, whose sender is the channel entry.
        /// </summary>
        public event System.EventHandler RequestDeviceType;
        public event System.EventHandler RequestDeviceProgramming;
        public event System.EventHandler SetDeviceProgramming;
        public event System.EventHandler SynchroDevice;

        /// <summary>
        /// The field keeps the caller's list object, so channel changes made by synchronisation are
        /// visible to the caller.
        /// </summary>
        public FrmRsBora(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();

            Det = new PrgRsBora(null);

            // Set only after InitializeComponent, so slider events raised while the XAML loads are
            // ignored.
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
        }

        /// <param name="lstCanali"></param>
        /// <param name="indirizzoRs">indirizzo del dispositivo rs485</param>
        public FrmRsBora(ref List<ClsInfoCanale> lstCanali, int indirizzoRs)
        {
            InitializeComponent();

            Det = new PrgRsBora(null);

            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
            // Pre-fills the address so the automatic read in Window_Loaded targets this device.
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <param name="indirizzoRs">indirizzo del dispositivo rs485</param>
        public FrmRsBora(int indirizzoRs)
        {
            InitializeComponent();

            Det = new PrgRsBora(null);

            FormLoaded = true;
            // With an empty list InitFormData leaves the channel combo unfilled.
            LstCanaliCaricati = new List<ClsInfoCanale>();
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: fill the channels, show Det's values, check the device type, then
            // start a read automatically.
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            BtLeggi_Click(BtLeggi, null);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        public void SetDeviceInfo(ref byte[] buf)
        {
            // At least three bytes are needed: type, firmware major, firmware minor.
            if (buf.Length > 2)
            {
                Device = (ClsApplication.enumPeriferiche)buf[0];
                Fw = buf[1];
                Rev = buf[2];
                // Minor is padded to two digits, so Fw 1 and Rev 3 give "1.03".
                string version = $"{Fw}.{Rev.ToString().PadLeft(2, '0')}";
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Enum name with underscores shown as spaces, so BORA_RS appears as "BORA RS".
                    TxtTipo.Text = Device.ToString().Replace('_', ' ');
                    TxtFirmware.Text = version;
                    // A compatible device chains straight into reading its programming; the
                    // buttons stay disabled until SetBuffer or HandleError.
                    if (SetForm())
                    {
                        byte[] data = new byte[1];
                        data[0] = (byte)(addr - 1);
                        RsInterfaceArgs e = new RsInterfaceArgs();
                        e.auxData = data;
                        RequestDeviceProgramming?.Invoke(this, e);
                    }
                    else
                    {
                        EnableButtons(true);
                        // Reading stays possible, but writing is blocked for an incompatible
                        // device.
                        BtScrivi.IsEnabled = false;
                    }
                }));
            }
        }

        /// <summary>
        /// Only a buffer of exactly 256 bytes is accepted; anything else shows a read error and
        /// unlocks the buttons.
        /// </summary>
        public void SetBuffer(ref byte[] buf)
        {
            bool err = false;
            if (buf == null) err = true;
            else
                if (buf.Length != 256) err = true;
            if (err)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    EnableButtons(true);
                    ClsApplication.ShowMessage("Errore lettura programmazione", true);
                }));
                return;
            }
            // Det is updated on the calling thread; only the control refresh runs on the UI
            // thread.
            Det.SetProgramming(buf);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetDataFromProgramming();
                EnableButtons(true);
            }));
        }

        public byte[] GetBuffer()
        {
            byte[] data = null;
            // DatiCorretti first copies the current control values into Det, so the buffer
            // reflects what the user sees.
            if (DatiCorretti())
            {
                data = Det.GetBuffer();
            }
            return data;
        }

        public void CompleteOperation()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                EnableButtons(true);
                ClsApplication.ShowMessage("Programmazione inviata!", false);
            }));
        }

        public void HandleError()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                EnableButtons(true);
            }));
        }

        /// <summary>
        /// Carica canali
        /// </summary>
        private void InitFormData()
        {
            // Without channels the combo keeps its XAML contents.
            if (LstCanaliCaricati.Count > 0)
            {
                //carica lista periferiche nelle combo
                ComboCanale.Items.Clear();
                foreach (ClsInfoCanale item in LstCanaliCaricati)
                    ComboCanale.Items.Add(item.Name);
                ComboCanale.SelectedIndex = 0;
                int index;
                // Looks for the first free entry (type 0, address 0) past the IPlus block; if none
                // is found FindIndex gives -1 and the first item stays selected.
                index = LstCanaliCaricati.FindIndex(x => x.DeviceType == 0 && x.Address == 0 && x.Index > ClsApplication.NumIplus * 10);
                if (index >= 0 && index <= ComboCanale.Items.Count)
                    ComboCanale.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Controlla se la programmazione corrente è compatibile con il dispositivo
        /// collegato
        /// </summary>
        private bool SetForm()
        {
            // Re-enabled first, so a compatible device read after an incompatible one restores the
            // panels.
            GridOpzioni.IsEnabled = true;
            GridSensibilita.IsEnabled = true;

            //prima controlla il tipo di dispositivo
            if (Device != ClsApplication.enumPeriferiche.BORA_RS)
            {
                GridOpzioni.IsEnabled = false;
                GridSensibilita.IsEnabled = false;
                ClsApplication.ShowMessage("Il dispositivo non è compatibile con questa programmazione", false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Non agisce sul tipo dispositivo che 
        /// va scelto prima di caricare la programmazione
        /// </summary>
        private void SetDataFromProgramming()
        {
            // Selects the channel already bound to this address and type, using the entry's Index
            // as the combo position.
            ClsInfoCanale item = LstCanaliCaricati.Find(x => x.Address == Det.RS_Address && (byte)Device == x.DeviceType);
            if (item != null)
            {
                ComboCanale.SelectedIndex = item.Index;
            }
            try
            {
                // Protocol 0 hides the custom-protocol label; any other value shows it.
                if (Det.RsProtocol == 0x00)
                    LbProtocolloCustom.Visibility = Visibility.Collapsed;
                else
                    LbProtocolloCustom.Visibility = Visibility.Visible;


                SliderSensibilita.Value = Det.Sensibilita;
                TxtSensibilita.Text = SliderSensibilita.Value.ToString();

                ComboFunzionamento.SelectedIndex = (int)Det.Mode;
                ComboLed.SelectedIndex = (int)Det.Leds;
                // Bit 0 of Flags drives the always-on checkbox.
                ChkMdualwaysOn.IsChecked = (Det.Flags & 0x01) != 0;
            }
            catch (Exception e)
            {
                // Bad values in the programming are logged rather than shown.
                ClsApplication.SaveLogsFile("FrmRsBora", "SetDataFromProgramming", "-", e.Message);
            }
        }

        public bool DatiCorretti()
        {
            // The slider's double is truncated to uint.
            Det.Sensibilita = (uint)SliderSensibilita.Value;

            Det.Mode = (uint)ComboFunzionamento.SelectedIndex;
            Det.Leds = (uint)ComboLed.SelectedIndex;
            uint f = 0;
            if (ChkMdualwaysOn.IsChecked == true)
                f |= (1 << 0);
            Det.Flags = f;
            return true;
        }

        private void EnableButtons(bool enable)
        {
            // Dispatcher.Invoke lets this be called from the UI thread or from transport
            // callbacks.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
            }));
        }
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // The address must lie between 1 and 80; otherwise no request is sent and the buttons
            // stay enabled.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }
            EnableButtons(false);
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            byte[] data = new byte[1];
            // The bus uses zero-based addresses, so address 1 is sent as 0.
            data[0] = (byte)(addr - 1);
            RsInterfaceArgs args = new RsInterfaceArgs();
            args.auxData = data;
            RequestDeviceType?.Invoke(this, args);
        }
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Controls are copied into Det before anything else.
            if (!DatiCorretti())
                return;
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }
            EnableButtons(false);
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            // One address byte followed by the 256-byte programming; for address 5 byte 0 is 4.
            byte[] data = new byte[257];
            data[0] = (byte)(addr - 1);
            byte[] buf = Det.GetBuffer();
            for (int i = 0; i < 256; i++)
                data[i + 1] = buf[i];
            RsInterfaceArgs args = new RsInterfaceArgs();
            args.auxData = data;
            SetDeviceProgramming?.Invoke(this, args);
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
            // Local 1-based address, stored in the channel as typed and not reduced by one.
            ushort addr = Convert.ToUInt16(TxtIdPeriferica.Text);

            // Combo positions below NumIplus*10 belong to IPlus units; with NumIplus 3, positions
            // 0 to 29 are refused.
            int indexIplusStart = (ClsApplication.NumIplus * 10);
            int index = ComboCanale.SelectedIndex;
            if (index < indexIplusStart)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // An entry with type and address both 0 is taken as free and is claimed without
            // asking.
            if (LstCanaliCaricati[index].DeviceType == 0 && LstCanaliCaricati[index].Address == 0)
            {
                LstCanaliCaricati[index].DeviceType = (byte)Device;
                LstCanaliCaricati[index].Address = addr;
                LstCanaliCaricati[index].Index = index;
                // The updated channel entry itself is passed as the sender.
                SynchroDevice?.Invoke(LstCanaliCaricati[index], EventArgs.Empty);
            }
            else
            {
                // An occupied channel is overwritten only after confirmation; Cancel is the
                // default button.
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    LstCanaliCaricati[index].DeviceType = (byte)Device;
                    LstCanaliCaricati[index].Address = addr;
                    LstCanaliCaricati[index].Index = index;
                    SynchroDevice?.Invoke(LstCanaliCaricati[index], EventArgs.Empty);
                }
            }
        }

        private void SliderInfrarosso_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
                return;

            // The text shows the integer part of the slider value.
            TxtSensibilita.Text = ((int)e.NewValue).ToString();
        }
    }
}
