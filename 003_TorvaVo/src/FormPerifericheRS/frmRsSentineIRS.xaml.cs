/*
 * Edits the settings of one Sentinel IRS peripheral on the RS bus and binds it to a recall
 * channel. Reading runs as a chain. BtLeggi_Click raises RequestDeviceType. The transport answers
 * through SetDeviceInfo, which checks compatibility and raises RequestDeviceProgramming. The
 * 256-byte reply arrives in SetBuffer, which loads Det and refreshes the controls. Writing goes
 * the other way: DatiCorretti copies the controls into Det, and BtScrivi_Click sends the address
 * plus Det's buffer through SetDeviceProgramming, with CompleteOperation or HandleError
 * re-enabling the buttons afterwards. Det, addr and Device are the state shared between these
 * steps.
 */
using FendeLia;
using TorvaVo.Cls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static TorvaVo.Cls.ClsApplication;

namespace TorvaVo.FormPerifericheRs
{
    /// <summary>
    /// Logica di interazione per frmRsSentineIRS.xaml
    /// </summary>
    public partial class FrmRsSentineIRS : Window, IRsDeviceDataTransport
    {
        /// <summary>
        /// Carica la lista dei canali di recall correntemente caricati
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new();
        /// <summary>
        /// Set to true only after InitializeComponent has run, so the ValueChanged handlers ignore
        /// any events fired while the XAML sets the controls' initial values.
        /// </summary>
        bool FormLoaded;
        /// <summary>
        /// Programming model of the peripheral: SetBuffer fills it from the device,
        /// SetDataFromProgramming shows it, and DatiCorretti writes the controls back into it
        /// before GetBuffer serialises it.
        /// </summary>
        public PrgRsSentinelInnova Det;
        /// <summary>
        /// Last address read from TxtIdPeriferica (1–80) by BtLeggi_Click or BtScrivi_Click;
        /// SetDeviceInfo reuses it to request the programming from the same device.
        /// </summary>
        byte addr;
        /// <summary>
        /// Stays SENTINEL_IRS until SetDeviceInfo reports the real type, so SetForm enables the
        /// grids on first load, before any device has answered.
        /// </summary>
        ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.SENTINEL_IRS;
        /// <summary>
        /// Firmware major and revision reported by the device; they are shown only as text, e.g.
        /// "1.05".
        /// </summary>
        int Fw = 1, Rev;
        /// <summary>
        /// Cattura la richiesta dell'elemento di richiamare il tipo di dispositivo connesso
        /// </summary>
        public event EventHandler? RequestDeviceType;
        /// <summary>
        /// Cattura la richiesta dell'elemento di richiamare la programmazione
        /// </summary>
        public event EventHandler? RequestDeviceProgramming;
        /// <summary>
        /// Cattura la richiesta dell'elemento di salvare la programmazione
        /// </summary>
        public event EventHandler? SetDeviceProgramming;
        /// <summary>
        /// Cattura la richiesta di sincronizzazione tra form e periferica
        /// </summary>
        public event EventHandler? SynchroDevice;

        /// <summary>
        /// Costruttore della maschera per le periferiche Sentinel IRS
        /// </summary>
        /// <param name="lstCanali">Lista della programmazione dei canali di recall</param>
        public FrmRsSentineIRS(ref List<ClsInfoCanale>? lstCanali)
        {
            InitializeComponent();
            Det = new PrgRsSentinelInnova(null);
            FormLoaded = true;
            // The list object is shared with the caller, not copied, so the channel changes made
            // by BtSincronizza_Click are visible to the code that opened the form.
            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Costruttore della maschera per leggere imwedia indirizzo, senza programmazione
        /// </summary>
        /// <param name="indirizzoRs">Indirizzo da comandare</param>
        public FrmRsSentineIRS(ref List<ClsInfoCanale>? lstCanali, int indirizzoRs)
        {
            InitializeComponent();
            Det = new PrgRsSentinelInnova(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// Costruttore della maschera per leggere imwedia indirizzo, senza programmazione e senza canali di recall
        /// </summary>
        /// <param name="indirizzoRs">Indirizzo da comandare</param>
        public FrmRsSentineIRS(int indirizzoRs)
        {
            InitializeComponent();
            Det = new PrgRsSentinelInnova(null);
            FormLoaded = true;
            // With no recall list passed in, the list starts empty; InitFormData then leaves the
            // combo untouched and SetDataFromProgramming finds no matching channel.
            LstCanaliCaricati = new();
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        #region FORM EVENTS

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The combo must be filled before SetDataFromProgramming, which may select a channel
            // by index in it.
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            // Reads from the device straight away, using the address placed in TxtIdPeriferica by
            // the constructor.
            BtLeggi_Click(BtLeggi, null);
        }

        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        #endregion

        #region INTERFACCE COMUNICAZIONE

        public void SetDeviceInfo(ref byte[] buf)
        {
            // Expects at least three bytes: device type, firmware major, firmware revision;
            // shorter buffers are ignored.
            if (buf.Length > 2)
            {
                Device = (ClsApplication.enumPeriferiche)buf[0];
                Fw = buf[1];
                Rev = buf[2];

                // The revision is padded to two digits, so Fw=1 and Rev=5 give "1.05" and Rev=12
                // gives "1.12".
                string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');

                // Called by the transport, possibly off the UI thread, so all control updates are
                // marshalled to the dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TxtTipo.Text = Device.ToString().Replace('_', ' ');
                    TxtFirmware.Text = version;

                    // Only a device of type SENTINEL_IRS moves on to reading the programming; any
                    // other type ends the read here with the option grids disabled.
                    if (SetForm())
                    {
                        byte[] auxData = new byte[1];
                        // The bus address is zero-based, so panel address 1 is sent as 0 and
                        // address 80 as 79.
                        auxData[0] = (byte)(addr - 1);
                        RsInterfaceArgs args = new()
                        {
                            auxData = auxData
                        };
                        //richiamo la programmazione
                        RequestDeviceProgramming?.Invoke(this, args);
                    }
                    else
                    {
                        // Reading is re-enabled, but writing stays off because this form's
                        // programming does not fit the connected device.
                        EnableButtons(true);
                        BtScrivi.IsEnabled = false;
                    }
                }
                );
            }
        }

        public void SetBuffer(ref byte[] buf)
        {
            bool error = false;

            if (buf == null)
            {
                error = true;
            }

            // A reply is accepted only if it is exactly 256 bytes long; null or any other length
            // is reported as a read error and leaves Det unchanged.
            if (buf != null && buf.Length != 256)
            {
                error = true;
            }

            if (error)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    EnableButtons(true);
                    ClsApplication.ShowMessage("Errore lettura programmazione", true);
                }
            );

                return;
            }

            // Det is loaded here, on the caller's thread; only the display refresh is dispatched
            // to the UI thread.
            Det.SetProgramming(buf);

            Application.Current.Dispatcher.Invoke(() =>
            {
                SetDataFromProgramming();
                EnableButtons(true);
            }
            );
        }

        public byte[]? GetBuffer()
        {
            // Returns null when any field fails validation, so the caller receives no buffer
            // instead of a partly validated one.
            if (DatiCorretti())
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
            }
            );
        }

        public void HandleError()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                EnableButtons(true);
            }
            );
        }

        #endregion

        #region METODI

        /// <summary>
        /// Carica la lista dei canali già programmati e visualizza tra quali canali è possibile fare delle impostazioni
        /// </summary>
        private void InitFormData()
        {
            // With an empty list the combo keeps whatever the XAML put in it and nothing is
            // selected.
            if (LstCanaliCaricati.Count > 0)
            {
                //inizialmente pulisco i valori del combo
                ComboCanale.Items.Clear();

                foreach (var item in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(item.Name);
                }

                //di default faccio visualizzare il primo canale
                ComboCanale.SelectedIndex = 0;

                //provo a selezionare un canale libero, a partire dalla 11°IR
                int posDefault = LstCanaliCaricati.FindIndex(
                    x => x.DeviceType == (byte)ClsApplication.enumPeriferiche.NON_REGISTRATO
                    && x.Address == 0
                    && x.Index > ClsApplication.NumIplus * 10
                    );

                if (
                    posDefault >= 0
                    &&
                    posDefault <= ComboCanale.Items.Count
                    )
                {
                    // When no free channel exists, the selection stays on the first item.
                    ComboCanale.SelectedIndex = posDefault;
                }
            }
        }

        /// <summary>
        /// Funzione che setta il form in base alla programmazione ricevuta
        /// </summary>
        /// <returns></returns>
        private bool SetForm()
        {
            //controlliamo che la programmazione letta per il punto di misura 
            //sia quello corretto
            if (Device != ClsApplication.enumPeriferiche.SENTINEL_IRS)
            {
                // Disabling the grids stops the user from editing settings whose layout belongs to
                // a different device type.
                GridOpzioni.IsEnabled = false;
                GridSensibilita.IsEnabled = false;
                GridAntimask.IsEnabled = false;
                GridAccelerometro.IsEnabled = false;
                ClsApplication.ShowMessage("Il dispositivo non è compatibile con questa programmazione");
                return false;
            }

            GridOpzioni.IsEnabled = true;
            GridSensibilita.IsEnabled = true;
            GridAntimask.IsEnabled = true;
            GridAccelerometro.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Funzione che riempie il form con  i dati provenienti dalla periferica
        /// </summary>
        private void SetDataFromProgramming()
        {
            //trovo nella lista il recall corrispondente
            var sel = LstCanaliCaricati.Find(
                x => x.Address == Det.RS_Address
                && x.DeviceType == (byte)Device
                );

            // The channel is matched on both address and device type, and the combo is positioned
            // by the channel's Index field.
            if (sel != null)
            {
                //seleziono in combo il canale corrispondente
                ComboCanale.SelectedIndex = sel.Index;
            }

            // A non-zero protocol value only shows a notice label; it does not change which
            // settings are editable.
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
            SliderMovimento.ValueStart = Det.Min_Distance;
            SliderMovimento.ValueEnd = Det.Max_Distance;

            // Flags bit map, which DatiCorretti rebuilds in the same way: 0x01 infrared OR, 0x02
            // hot climate, 0x04 microwave always on, 0x08 MDU low gain, 0x10 proportional, 0x20
            // static on, 0x40 static on with system on, 0x80 temperature alarm. For example, Flags
            // 0x25 checks static on, microwave always on and infrared OR.
            ChkStaticOn.IsChecked = (Det.Flags & 0x20) != 0;
            ChkStaticOnSystemOn.IsChecked = (Det.Flags & 0x40) != 0;
            SliderSensibilita_Static.Value = Det.Stationary_Threshold;
            SliderStatic.ValueStart = Det.Min_Stationary_Distance;
            SliderStatic.ValueEnd = Det.Max_Stationary_Distance;


            // Mode, Leds, IR and Mems are stored as the zero-based item index of their combo
            // boxes, so the combo item order must match the device's encoding.
            ComboFunzionamento.SelectedIndex = (int)Det.Mode;
            ComboLed.SelectedIndex = (int)Det.Leds;

            SliderAntimask.Value = Det.IR_Sensibilita;
            TxtAntimask.Text = SliderAntimask.Value.ToString();
            ComboAntimask.SelectedIndex = (int)Det.IR;

            ComboAccelerometro.SelectedIndex = (int)Det.Mems;
            SliderAccelerometro.Value = Det.Mems_Sensibilita;
            TxtAccelerometro.Text = SliderAccelerometro.Value.ToString();
            TxtImpulsi.Text = Det.Mems_Pulse.ToString();
            TxtIntegrazione.Text = Det.Mems_Integration.ToString();

            ChkMicrowaveAlwaysOn.IsChecked = (Det.Flags & 0x04) != 0;
            ChkInfraredOr.IsChecked = (Det.Flags & 0x01) != 0;
            ChkHotClimate.IsChecked = (Det.Flags & 0x02) != 0;
            ChkAllarmeTemperatura.IsChecked = (Det.Flags & 0x80) != 0;

            ChkMduLowGain.IsChecked = (Det.Flags & 0x08) != 0;
            ChkProportional.IsChecked = (Det.Flags & 0x10) != 0;
        }

        /// <summary>
        /// Funzione di check dei dati impostati nella maschera
        /// </summary>
        /// <returns></returns>
        public bool DatiCorretti()
        {
            // Slider and combo values are written into Det before the text fields are checked, so
            // Det already holds them even when the method then returns false.
            Det.Sensibilita = (uint)SliderSensibilita.Value;
            Det.Delay = (uint)SliderRitardo.Value;
            Det.Min_Distance = (uint)SliderMovimento.ValueStart;
            Det.Max_Distance = (uint)SliderMovimento.ValueEnd;

            Det.Stationary_Threshold = (uint)SliderSensibilita_Static.Value;
            Det.Min_Stationary_Distance = (uint)SliderStatic.ValueStart;
            Det.Max_Stationary_Distance = (uint)SliderStatic.ValueEnd;

            Det.Mode = (uint)ComboFunzionamento.SelectedIndex;
            Det.Leds = (uint)ComboLed.SelectedIndex;
            Det.IR_Sensibilita = (uint)SliderAntimask.Value;
            Det.IR = (uint)ComboAntimask.SelectedIndex;
            Det.Mems = (uint)ComboAccelerometro.SelectedIndex;
            Det.Mems_Sensibilita = (uint)SliderAccelerometro.Value;

            // Pulse count and integration must both fit in one byte (0–255); the first invalid
            // field stops the method with a message.
            if (!ClsApplication.CheckValueLimits(TxtImpulsi.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore impulsi non valido [0 - 255]", true);
                return false;
            }
            else
            {
                Det.Mems_Pulse = Convert.ToByte(TxtImpulsi.Text);
            }

            if (!ClsApplication.CheckValueLimits(TxtIntegrazione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore integrazione non valido [0 - 255]", true);
                return false;
            }
            else
            {
                Det.Mems_Integration = Convert.ToByte(TxtIntegrazione.Text);
            }

            //flags (compreso i led)
            byte f = 0;
            // Flags are rebuilt from scratch, so bits not driven by a checkbox are always sent as
            // zero. A checkbox whose IsChecked is null counts as unchecked.
            if (ChkMicrowaveAlwaysOn.IsChecked == true)
            {
                f |= 0x04;
            }
            if (ChkInfraredOr.IsChecked == true)
            {
                f |= 0x01;
            }
            if (ChkHotClimate.IsChecked == true)
            {
                f |= 0x02;
            }
            if (ChkMduLowGain.IsChecked == true)
            {
                f |= 0x08;
            }
            if (ChkProportional.IsChecked == true)
            {
                f |= 0x10;
            }
            if (ChkAllarmeTemperatura.IsChecked == true)
            {
                f |= 0x80;
            }

            if (ChkStaticOn.IsChecked == true)
            {
                f |= 0x20;
            }
            if (ChkStaticOnSystemOn.IsChecked == true)
            {
                f |= 0x40;
            }
            Det.Flags = f;

            return true;
        }

        /// <summary>
        /// Funzione di comodo per abilitare/disabilitare i pulsanti del form
        /// </summary>
        /// <param name="enable">True per abilitare, false per disabilitare</param>
        private void EnableButtons(bool enable)
        {
            // Dispatches itself, so it can be called both from UI handlers and from transport
            // callbacks.
            Application.Current.Dispatcher.Invoke(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
            }
            );
        }

        /// <summary>
        /// Funzione di richiesta lettura programmazione dalla periferica
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Rejects addresses outside 1–80 before the buttons are disabled, so a bad entry
            // leaves the form usable.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }

            // The buttons stay disabled until SetDeviceInfo, SetBuffer or HandleError re-enables
            // them.
            EnableButtons(false);

            //calcolo di indirizzo in comunicazione
            addr = Convert.ToByte(TxtIdPeriferica.Text);

            byte[] auxData = new byte[1];
            auxData[0] = (byte)(addr - 1); //indirizzo modbus
            RsInterfaceArgs args = new()
            {
                auxData = auxData
            };
            //richiedo il tipo di dispositivo
            RequestDeviceType?.Invoke(this, args);
        }

        /// <summary>
        /// Funzione di click sul pulsante scrivi: funzione che viene richiamata per scrivere la programmazione
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs before the address check, so field errors are reported first.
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

            //calcolo di indirizzo in comunicazione
            addr = Convert.ToByte(TxtIdPeriferica.Text);

            //preparo il messaggio
            byte[] auxData = new byte[257];
            // Payload layout: byte 0 is the zero-based bus address, bytes 1–256 are the
            // programming. With address 5, byte 0 is 4.
            auxData[0] = (byte)(addr - 1);
            byte[] arrayBytes = Det.GetBuffer();
            // Copies exactly the first 256 bytes of Det's buffer after the address byte.
            for (int i = 0; i < 256; i++)
            {
                auxData[i + 1] = arrayBytes[i];
            }

            RsInterfaceArgs args = new()
            {
                auxData = auxData
            };

            //invio la programmazione
            SetDeviceProgramming?.Invoke(this, args);
        }

        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null)
            {
                return;
            }

            if (!CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ShowMessage("Indirizzo periferica non valido [1 - 80]", true);
                return;
            }

            // This local address shadows the addr field, so a sync does not change the address
            // used by reading and writing.
            UInt16 addr = Convert.ToUInt16(TxtIdPeriferica.Text);

            //mi assicuro che stia  in una posizione successiva all'ultimo IPLUS
            int minPos = ClsApplication.NumIplus * 10;
            int pos = ComboCanale.SelectedIndex;

            if (
                pos < minPos
                )
            {
                ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // A channel is free when it is unregistered and has address 0; it is then taken
            // without asking.
            if (LstCanaliCaricati[pos].DeviceType == (byte)ClsApplication.enumPeriferiche.NON_REGISTRATO
                && LstCanaliCaricati[pos].Address == 0
                )
            {
                LstCanaliCaricati[pos].DeviceType = (byte)Device;
                LstCanaliCaricati[pos].Address = addr;
                LstCanaliCaricati[pos].Index = pos;

                // The changed channel entry is passed as the sender, with empty event arguments.
                SynchroDevice?.Invoke(LstCanaliCaricati[pos], EventArgs.Empty);
            }
            else
            {
                // An occupied channel is overwritten only after the user confirms; Cancel is the
                // default button and leaves the list untouched.
                var v = MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);
                if (v == MessageBoxResult.OK)
                {
                    LstCanaliCaricati[pos].DeviceType = (byte)Device;
                    LstCanaliCaricati[pos].Address = addr;
                    LstCanaliCaricati[pos].Index = pos;

                    SynchroDevice?.Invoke(LstCanaliCaricati[pos], EventArgs.Empty);
                }
            }
        }

        #endregion

        #region EVENTI CONTROLLI

        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skips events raised before construction has finished.
            if (!FormLoaded)
            {
                return;
            }
            TxtSensibilita.Text = ((int)e.NewValue).ToString();
        }

        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            TxtRitardo.Text = ((int)e.NewValue).ToString();
        }

        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        private void Sliderantimask_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            TxtAntimask.Text = ((int)e.NewValue).ToString();
        }

        private void SliderStatic_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            TxtSensibilita_static.Text = ((int)e.NewValue).ToString();
        }

        private void SliderMovimento_ValueChanged(object sender, RoutedPropertyChangedEventArgs<HandyControl.Data.DoubleRange> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            // A range whose start is not below its end is marked handled and the distance labels
            // are left unchanged.
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
                return;
            }

            // Labels show the range in metres with one decimal, e.g. a start of 1.5 gives
            // "[1.5m]".
            LbMin.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
            LbMax.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
        }

        private void SliderStatic_ValueChanged(object sender, RoutedPropertyChangedEventArgs<HandyControl.Data.DoubleRange> e)
        {
            if (!FormLoaded)
            {
                return;
            }
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
                return;
            }

            LbMin1.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
            LbMax1.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
        }

        #endregion
    }
}
