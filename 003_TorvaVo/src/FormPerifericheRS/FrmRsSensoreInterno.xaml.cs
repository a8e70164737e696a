/*
 * Drives a WPF window that reads, edits and writes the programming of one RS sensor at an address
 * from 1 to 80, and binds it to a channel of a shared list. A read starts with RequestDeviceType.
 * The device info then comes in through SetDeviceInfo, which raises RequestDeviceProgramming if
 * the model is supported. The 256-byte block then comes in through SetBuffer and is unpacked into
 * the controls. A write goes through DatiCorretti, which copies the controls into Det, then raises
 * SetDeviceProgramming. Every outgoing request carries the address minus one. Replies update the
 * UI through the dispatcher and re-enable the buttons.
 */
using FendeLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.ComponentModel;
using TorvaVo.Cls;
using static TorvaVo.Cls.ClsApplication;

namespace TorvaVo.FormPerifericheRs
{
    /// <summary>
    /// Logica di interazione per FrmRsSensoreInterno.xaml
    /// </summary>
    public partial class FrmRsSensoreInterno : Window, IRsDeviceDataTransport
    {
        /// <summary>
        /// Set to true in each constructor only after InitializeComponent. Slider ValueChanged
        /// events raised while the XAML tree is still being built are therefore ignored before the
        /// text boxes they write to are ready.
        /// </summary>
        private bool FormLoaded;
        /// <summary>
        /// Starts as MISTRAL_RS, so the first SetForm call in Window_Loaded passes. SetDeviceInfo
        /// overwrites it with the model the device reports.
        /// </summary>
        enumPeriferiche Device = enumPeriferiche.MISTRAL_RS;
        /// <summary>
        /// Holds the caller's own list object, so channel edits made by BtSincronizza_Click are
        /// visible to the caller.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        /// <summary>
        /// Holds the programming that is packed into, and unpacked from, the 256-byte block.
        /// </summary>
        public PrgRsGuardian Det;
        /// <summary>
        /// Last address typed by the user. It is stored by BtLeggi_Click and BtScrivi_Click and
        /// reused by SetDeviceInfo for the follow-up request.
        /// </summary>
        private byte addr;
        private int Fw = 1;
        private int Rev;
        /// <summary>
        /// Requests that carry RsInterfaceArgs, whose auxData starts with the zero-based address
        /// byte. SynchroDevice instead passes the edited channel as its sender.
        /// </summary>
        public event EventHandler RequestDeviceType;
        public event EventHandler RequestDeviceProgramming;
        public event EventHandler SetDeviceProgramming;
        public event EventHandler SynchroDevice;

        /// <summary>
        /// Uses the caller's channel list and leaves the address box at its XAML default.
        /// </summary>
        public FrmRsSensoreInterno(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            Det = new PrgRsGuardian(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;

        }
        /// <summary>
        /// Same as the list-only constructor, and also pre-fills the address box with indirizzoRs.
        /// </summary>
        public FrmRsSensoreInterno(ref List<ClsInfoCanale> lstCanali, int indirizzoRs)
        {
            InitializeComponent();
            Det = new PrgRsGuardian(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }
        /// <summary>
        /// Starts with an empty channel list, so InitFormData leaves the channel combo as defined
        /// in XAML.
        /// </summary>
        public FrmRsSensoreInterno(int indirizzoRs)
        {
            InitializeComponent();
            Det = new PrgRsGuardian(null);
            FormLoaded = true;
            LstCanaliCaricati = new List<ClsInfoCanale>();
            TxtIdPeriferica.Text = indirizzoRs.ToString();

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //inizializzo dati form
            InitFormData();
            //campi il form con dati dal dispositivo
            SetDataFromProgramming();
            //mi adatto al tipo di periferica
            SetForm();
            // Starts a read right away, as if the user had pressed Leggi with the address already
            // in the box.
            BtLeggi_Click(BtLeggi, null);
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
        /// <summary>
        /// Expects at least three bytes: the model code, the firmware major number and the
        /// revision. Shorter buffers are ignored without touching the UI.
        /// </summary>
        public void SetDeviceInfo(ref byte[] buf)
        {
            if (buf.Length > 2)
            {
                Device = (enumPeriferiche)buf[0];
                Fw = buf[1];
                Rev = buf[2];
                // The revision is padded to two digits. For example, Fw 2 and Rev 5 give "2.05".
                string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');

                Application.Current.Dispatcher.Invoke(() =>
                {
                    TxtTipo.Text = Device.ToString().Replace('_', ' ');
                    TxtFirmware.Text = version;
                    // SetForm both adapts the controls to the reported model and decides whether
                    // the programming read goes on.
                    if (SetForm())
                    {
                        //richiedo programmazione
                        byte[] txData = new byte[1];
                        // The same zero-based address encoding as BtLeggi_Click. For example,
                        // address 1 is sent as 0 and address 80 as 79.
                        txData[0] = (byte)(addr - 1);
                        RsInterfaceArgs args = new RsInterfaceArgs();
                        args.auxData = txData;
                        RequestDeviceProgramming?.Invoke(this, args);
                    }
                    else
                    {
                        //velocizzo l'uscita dalla routine sbloccando subito i pulsanti e disabilitando scrivi
                        EnableButtons(true);
                        BtScrivi.IsEnabled = false;
                    }
                });

            }
        }
        /// <summary>
        /// Only a 256-byte programming block is accepted. On null or any other length, an error is
        /// shown and the buttons are enabled again.
        /// </summary>
        public void SetBuffer(ref byte[] buf)
        {
            bool Errore = false;
            if (buf == null)
            {
                Errore = true;
            }
            if (buf != null && buf.Length != 256)
            {
                Errore = true;
            }
            if (Errore)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    EnableButtons(true);
                    //avviso con messagebox
                    ClsApplication.ShowMessage("Errore lettura programmazione", true);

                });

                return;
            }

            // The block is stored in Det before the controls are refreshed, because
            // SetDataFromProgramming reads every value back from Det.
            Det.SetProgramming(buf);

            Application.Current.Dispatcher.Invoke(() =>
            {
                SetDataFromProgramming();
                EnableButtons(true);
            });
        }
        /// <summary>
        /// Returns null when the form values fail validation. Otherwise it returns Det's block
        /// after DatiCorretti has copied the controls into it.
        /// </summary>
        public byte[] GetBuffer()
        {
            if ((DatiCorretti()))
            {
                return Det.GetBuffer();
            }
            return null;
        }
        public void CompleteOperation()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                EnableButtons(true);
                ClsApplication.ShowMessage("Programmazione inviata!");
            });
        }

        /// <summary>
        /// Only restores the buttons and shows no message.
        /// </summary>
        public void HandleError()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                EnableButtons(true);
            });
        }
        /// <summary>
        /// Fills the channel combo in list order, so a combo index is also an index into
        /// LstCanaliCaricati.
        /// </summary>
        private void InitFormData()
        {
            //carico i canali S1CL NON I+
            if (LstCanaliCaricati.Count > 0)
            {
                ComboCanale.Items.Clear();
                foreach (var item in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(item.Name);
                }
                ComboCanale.SelectedIndex = 0;
                //cerco il primo canale S1cl libero
                int canaleLibero = LstCanaliCaricati.FindIndex(x => x.DeviceType == 0 && x.Address == 0 && x.Index > ClsApplication.NumIplus * 10);//a questo punto gli I plus vengono messi prima
                if (canaleLibero >= 0 && canaleLibero <= ComboCanale.Items.Count)
                {
                    ComboCanale.SelectedIndex = canaleLibero;
                }
            }
        }
        /// <summary>
        /// Resets every control to a baseline, then enables the options the current model supports.
        /// It returns false, disables all setting groups and shows a message when the model is not
        /// listed.
        /// </summary>
        private bool SetForm()
        {
            //imposto visibilità
            GridOpzioni.IsEnabled = true;
            GridSensibilita.IsEnabled = true;

            GridAntimask.IsEnabled = false;
            GridAccelerometro.IsEnabled = false;

            //cambio grid a seconda del sensore  da abilitare
            SliderRitardo.IsEnabled = true;
            TxtRitardo.IsEnabled = true;

            ChkMicrowaveAlwaysOn.IsEnabled = false;
            ChkInfraredOr.IsEnabled = false;
            ChkHotClimate.IsEnabled = false;
            ChkAllarmeTemperatura.IsEnabled = false;

            // The DRS and BORA models disable the delay controls, and BORA is the only listed
            // model that keeps the temperature alarm off. Antimask and accelerometer are enabled
            // only for the AMK, SIRIO, SENTINEL and GUARDIAN models, and WA keeps the infrared OR
            // option off.
            if (Device == enumPeriferiche.MISTRAL_RS)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else if (Device == enumPeriferiche.MISTRAL_DRS)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
                SliderRitardo.IsEnabled = false;
                TxtRitardo.IsEnabled = false;
            }
            else if (Device == enumPeriferiche.MISTRAL_RS_AMK)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
                GridAntimask.IsEnabled = true;
                GridAccelerometro.IsEnabled = true;
            }
            else if (Device == enumPeriferiche.SIRIO_RS)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
                ChkInfraredOr.IsEnabled = true;
                ChkHotClimate.IsEnabled = true;
                GridAntimask.IsEnabled = true;
                GridAccelerometro.IsEnabled = true;
            }
            else if (Device == enumPeriferiche.SENTINEL_RS)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
                ChkInfraredOr.IsEnabled = true;
                ChkHotClimate.IsEnabled = true;
                GridAntimask.IsEnabled = true;
                GridAccelerometro.IsEnabled = true;
            }
            else if (Device == enumPeriferiche.VEGA_RS)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else if (Device == enumPeriferiche.GHIBLI_RS)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else if (Device == enumPeriferiche.BORA_RS)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                SliderRitardo.IsEnabled = false;
                TxtRitardo.IsEnabled = false;
            }
            else if (Device == enumPeriferiche.GUARDIAN_RS)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
                ChkInfraredOr.IsEnabled = true;
                ChkHotClimate.IsEnabled = true;
                GridAntimask.IsEnabled = true;
                GridAccelerometro.IsEnabled = true;
            }
            else if (Device == enumPeriferiche.GUARDIAN_RS_WA)
            {
                ChkMicrowaveAlwaysOn.IsEnabled = true;
                ChkAllarmeTemperatura.IsEnabled = true;
                ChkInfraredOr.IsEnabled = false;
                ChkHotClimate.IsEnabled = true;
                GridAntimask.IsEnabled = true;
                GridAccelerometro.IsEnabled = true;
            }
            else
            {
                GridOpzioni.IsEnabled = false;
                GridSensibilita.IsEnabled = false;
                GridAntimask.IsEnabled = false;
                GridAccelerometro.IsEnabled = false;
                ShowMessage("Il dispositivo non è compatibile con questa programmazione");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies Det into the controls. It is called once with Det's initial state at load and
        /// again after each accepted block.
        /// </summary>
        private void SetDataFromProgramming()
        {
            // Looks for a channel already bound to this address and model. Its Index property, not
            // its list position, is used as the combo index.
            ClsInfoCanale chFind = LstCanaliCaricati.Find(x =>
            {
                return x.Address == Det.RS_Address && x.DeviceType == (byte)Device;
            });
            if (chFind != null)
            {
                ComboCanale.SelectedIndex = chFind.Index;
            }
            // Any exception while filling the controls is caught and dropped, so the fields after
            // the one that failed keep their previous values.
            try
            {
                if (Det.RsProtocol != 0)
                {
                    LbProtocolloCustom.Visibility = Visibility.Visible;
                }
                else
                {
                    LbProtocolloCustom.Visibility = Visibility.Hidden;
                }
                SliderSensibilita.Value = Det.Sensibilita;
                SliderRitardo.Value = Det.Delay;
                TxtSensibilita.Text = SliderSensibilita.Value.ToString();
                TxtRitardo.Text = SliderRitardo.Value.ToString();

                ComboFunzionamento.SelectedIndex = ((int)Det.Mode);
                ComboLed.SelectedIndex = (int)Det.Leds;

                SliderAntimask.Value = Det.IR_Sensibilita;
                TxtAntimask.Text = SliderAntimask.Value.ToString();
                ComboAntimask.SelectedIndex = (int)Det.IR;

                SliderAccelerometro.Value = Det.Mems_Sensibilita;
                TxtAccelerometro.Text = SliderAccelerometro.Value.ToString();
                TxtImpulsi.Text = Det.Mems_Pulse.ToString();
                TxtIntegrazione.Text = Det.Mems_Integration.ToString();

                // Unpacks the flag bits: 0x01 infrared OR, 0x02 hot climate, 0x04 microwave always
                // on, 0x08 temperature alarm.
                ChkMicrowaveAlwaysOn.IsChecked = (Det.Flags & 4) != 0;
                ChkInfraredOr.IsChecked = (Det.Flags & 1) != 0;
                ChkHotClimate.IsChecked = (Det.Flags & 2) != 0;
                ChkAllarmeTemperatura.IsChecked = (Det.Flags & 8) != 0;



            }
            catch (Exception ex)
            {

            }


        }
        /// <summary>
        /// Writes the slider and combo values into Det before checking the text fields. A failed
        /// check therefore leaves Det partly updated, and the method returns false after showing a
        /// message.
        /// </summary>
        public bool DatiCorretti()
        {
            // The slider doubles are truncated by the uint cast. For example, 12.9 becomes 12.
            Det.Sensibilita = (uint)SliderSensibilita.Value;
            Det.Delay = (uint)SliderRitardo.Value;
            Det.Mode = ((uint)ComboFunzionamento.SelectedIndex);
            Det.Leds = (uint)ComboLed.SelectedIndex;

            Det.IR_Sensibilita = (uint)SliderAntimask.Value;
            Det.IR = (uint)ComboAntimask.SelectedIndex;

            Det.Mems_Sensibilita = (uint)SliderAccelerometro.Value;
            // Checked against 0 to 255 first, so the Convert.ToByte call below gets a value that
            // fits a byte.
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


            // Rebuilds the flags from scratch, so unchecked boxes clear their bits. For example,
            // microwave always on plus temperature alarm gives 0x04 | 0x08 = 12.
            uint Flags = 0;
            if (ChkMicrowaveAlwaysOn.IsChecked == true)
            {
                Flags |= 0x04;//Microwave_AlwaysOn
            }
            if (ChkInfraredOr.IsChecked == true)
            {
                Flags |= 0x01;//Inframix_Or_Mode
            }
            if (ChkHotClimate.IsChecked == true)
            {
                Flags |= 0x02;//HotClimate
            }
            if (ChkAllarmeTemperatura.IsChecked == true)
            {
                Flags |= 0x08;//Allarme Temperatura
            }
            Det.Flags = Flags;
            return true;
        }

        /// <summary>
        /// Marshals to the UI thread itself, so it can also be called from replies that arrive on
        /// other threads.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
            });
        }
        #region Gestione eventi
        /// <summary>
        /// The buttons stay disabled until a reply, an error or an unsupported model re-enables
        /// them.
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }
            EnableButtons(false);
            // Safe to convert because CheckValueLimits has just limited the text to 1 to 80.
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            byte[] txData = new byte[1];
            txData[0] = (byte)(addr - 1);
            RsInterfaceArgs args = new RsInterfaceArgs();
            args.auxData = txData;
            RequestDeviceType?.Invoke(this, args);
        }

        /// <summary>
        /// Validates the form data before the address, so Det already holds the edited values when
        /// the block is copied.
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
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
            // Layout is 257 bytes: byte 0 holds the zero-based address and bytes 1 to 256 hold the
            // programming block.
            byte[] txData = new byte[257];
            //la prima posizione è per l'indirizzo, seguono i 256 byte di programmazione
            txData[0] = (byte)(addr - 1);
            byte[] buf = Det.GetBuffer();
            for (int i = 0; i < 256; i++)
            {
                txData[i + 1] = buf[i];
            }
            RsInterfaceArgs args = new RsInterfaceArgs();
            args.auxData = txData;
            SetDeviceProgramming?.Invoke(this, args);
        }

        /// <summary>
        /// Binds the typed address and the current model to the selected channel, then raises
        /// SynchroDevice with that channel as the sender.
        /// </summary>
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
            ushort canaleIndirizzo = Convert.ToUInt16(TxtIdPeriferica.Text);
            // Channels below NumIplus*10 are reserved. For example, with NumIplus 3, combo indexes
            // 0 to 29 are refused.
            int FirstChidx = ClsApplication.NumIplus * 10;
            int chidx = ComboCanale.SelectedIndex;
            if (chidx < FirstChidx)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }
            // A channel with DeviceType 0 and Address 0 counts as free and is overwritten without
            // asking.
            if (LstCanaliCaricati[chidx].DeviceType == 0 && LstCanaliCaricati[chidx].Address == 0)
            {
                //canale libero
                LstCanaliCaricati[chidx].DeviceType = (byte)Device;
                LstCanaliCaricati[chidx].Address = canaleIndirizzo;
                LstCanaliCaricati[chidx].Index = chidx;
                SynchroDevice?.Invoke(LstCanaliCaricati[chidx], EventArgs.Empty);
            }
            else
            {
                //canale occupato
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Reached only when the user answers Yes; the dialog defaults to No. It then
                    // overwrites the occupied channel exactly as the free-channel branch does.
                    LstCanaliCaricati[chidx].DeviceType = (byte)Device;
                    LstCanaliCaricati[chidx].Address = canaleIndirizzo;
                    LstCanaliCaricati[chidx].Index = chidx;
                    SynchroDevice?.Invoke(LstCanaliCaricati[chidx], EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// Shows the integer part of the new slider value. For example, 12.7 is shown as "12".
        /// </summary>
        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) { return; }
            TxtSensibilita.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Mirrors the slider into TxtRitardo with the same truncation as the other slider
        /// handlers.
        /// </summary>
        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) { return; }
            TxtRitardo.Text = ((int)e.NewValue).ToString();
        }

        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) { return; }
            TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        private void Sliderantimask_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) { return; }
            TxtAntimask.Text = ((int)e.NewValue).ToString();
        }
        #endregion
    }
}
