/*
 * A WPF window that reads, edits and writes the programming of an INNOVA RS device over an RS
 * link, acting as an IRsDeviceDataTransport. Pressing Read raises RequestDeviceType with the
 * address, and SetDeviceInfo receives the type and firmware reply. For a compatible device it then
 * raises RequestDeviceProgramming, and SetBuffer decodes the 256-byte reply into Det and shows it
 * on the controls. Pressing Write copies the controls back into Det through DatiCorretti and
 * raises SetDeviceProgramming with the address byte followed by the 256 programming bytes.
 * CompleteOperation and HandleError re-enable the buttons. Sync stores this device's type and
 * address in a slot of the shared channel list and raises SynchroDevice.
 */
using TorvaVo.Cls;
using HandyControl.Data;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TorvaVo.FormPerifericheRs
{
    /// <summary>
    /// Logica di interazione per FrmRsInnova.xaml
    /// </summary>
    /// 
    public partial class FrmRsInnova : Window, IRsDeviceDataTransport
    {
        /// <summary>
        /// Requests are raised towards the transport layer; for the three device requests the
        /// RsInterfaceArgs.auxData carries the zero-based address first.
        /// </summary>
        public event EventHandler? RequestDeviceType;
        public event EventHandler? RequestDeviceProgramming;
        public event EventHandler? SetDeviceProgramming;
        public event EventHandler? SynchroDevice;

        /// <summary>
        /// FormLoaded is set in each constructor right after InitializeComponent, so slider and
        /// checkbox handlers fired while the XAML is built return early. SkipFirstRead is set only
        /// by the first constructor; the other two leave it false, so their windows start a read on
        /// load.
        /// </summary>
        bool FormLoaded;
        bool SkipFirstRead;

        /// <summary>
        /// Oggetto Programma della periferica
        /// </summary>
        public FendeLia.PrgRsInnova Det;

        /// <summary>
        /// The list shown in ComboCanale; Sync edits its entries in place.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();

        /// <summary>
        /// Starts as INNOVA_RS and is replaced by the type the device reports in SetDeviceInfo, so
        /// SetForm can reject other devices.
        /// </summary>
        ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.INNOVA_RS;

        /// <summary>
        /// addr keeps the address typed at the last Read or Write, so SetDeviceInfo can reuse it
        /// for the follow-up programming request. Fw and Rev hold the reported firmware version.
        /// </summary>
        byte addr;
        int Fw = 1;
        int Rev;

        /// <summary>
        /// Costruttore con parametri
        /// </summary>
        public FrmRsInnova(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();

            // Starts as an empty programming object, which SetBuffer later fills.
            Det = new FendeLia.PrgRsInnova(null);

            FormLoaded = true;
            SkipFirstRead = true;

            // Keeps the caller's list object, so channel changes made by Sync are visible to the
            // caller.
            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// Costruttore con parametri
        /// </summary>
        public FrmRsInnova(ref List<ClsInfoCanale> lstCanali, int indirizzoRs)
        {
            InitializeComponent();

            Det = new FendeLia.PrgRsInnova(null);

            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
            // Prefills the address box, so the automatic read on load targets this device.
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// Costruttore con parametri
        /// </summary>
        public FrmRsInnova(int indirizzoRs)
        {
            InitializeComponent();

            Det = new FendeLia.PrgRsInnova(null);

            FormLoaded = true;
            // With no channel list, InitFormData leaves the channel combo as XAML defines it, and
            // Sync cannot find a slot to assign.
            LstCanaliCaricati = new List<ClsInfoCanale>();
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// Caricamento della form 
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the channel combo before SetDataFromProgramming, which selects a channel in
            // it. At this point Device is still INNOVA_RS, so SetForm passes and its result is not
            // used.
            InitFormData();

            SetDataFromProgramming();
            SetForm();

            // Runs the same steps as pressing Read, with null arguments that the handler does not
            // use.
            if (SkipFirstRead == false) { BtLeggi_Click(BtLeggi, null!); }
        }

        /// <summary>
        /// Chiusura della Form
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) { }
        #region Communication

        /// <summary>
        /// Recupero informazioni della periferica
        /// </summary>
        public void SetDeviceInfo(ref byte[] buf)
        {
            // Expects at least three bytes: type, firmware major, revision. Shorter replies are
            // ignored, and the buttons stay as the read left them.
            if (buf.Length > 2)
            {
                Device = (ClsApplication.enumPeriferiche)buf[0];
                Fw = buf[1];
                Rev = buf[2];
                // The revision is padded to two digits, e.g. Fw 1 and Rev 5 give "1.05".
                string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');

                //Gestione visualizzazione delle info
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TxtTipo.Text = Device.ToString().Replace('_', ' ');
                    TxtFirmware.Text = version;

                    if (SetForm())
                    {
                        // Requests the programming with the same zero-based address used for the
                        // type request, e.g. address 12 is sent as byte 11.
                        byte[] buffer = { (byte)(addr - 1) };
                        RsInterfaceArgs args = new RsInterfaceArgs() { auxData = buffer };
                        RequestDeviceProgramming?.Invoke(this, args);
                    }
                    else
                    {
                        // For an incompatible device, Read is enabled again and Write stays
                        // disabled, so its programming cannot be overwritten.
                        EnableButtons(true);
                        BtScrivi.IsEnabled = false;
                    }
                }));
            }
        }

        /// <summary>
        /// Gestioni delle informazioni ricevute dalla porta RS
        /// </summary>
        public void SetBuffer(ref byte[] buf)
        {
            // Only a buffer of exactly 256 bytes is accepted. A null or different-sized reply
            // re-enables the buttons, shows an error and leaves Det unchanged.
            bool error = false;
            if (buf == null) error = true;
            if (buf != null && buf.Length != 256) error = true;
            if (error)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    EnableButtons(true);
                    ClsApplication.ShowMessage("Errore lettura programmazione", true);
                }));
                return;
            }
            // Decodes the bytes into Det before the UI thread reads Det back into the controls.
            Det.SetProgramming(buf);

            //Gestione visualizzazione delle info
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetDataFromProgramming();
                EnableButtons(true);
            }));
        }

        /// <summary>
        /// Ritorna il buffer con la programmazione al dispositivo
        /// </summary>
        public byte[]? GetBuffer()
        {
            // DatiCorretti returns true as written, so this copies the current control values into
            // Det and returns Det's buffer.
            if (DatiCorretti())
            {
                return Det.GetBuffer();
            }

            return null;
        }

        /// <summary>
        /// Operazione completata con successo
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
        /// Errore nella comunicazione
        /// </summary>
        public void HandleError()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                EnableButtons(true);
            }));
        }

        #endregion

        #region Form

        /// <summary>
        /// Lists the channels by name and preselects the first one with no device type and address
        /// whose Index lies beyond the NumIplus * 10 area; otherwise the first channel stays
        /// selected.
        /// </summary>
        private void InitFormData()
        {
            if (LstCanaliCaricati.Count > 0)
            {
                ComboCanale.Items.Clear();
                foreach (var canale in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(canale.Name);
                }
                ComboCanale.SelectedIndex = 0;
                int index = LstCanaliCaricati.FindIndex(x => x.DeviceType == 0 && x.Address == 0 && x.Index > ClsApplication.NumIplus * 10);
                if ((index >= 0) && (index <= ComboCanale.Items.Count))
                {
                    ComboCanale.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Gestione coerenza tra dispositivo comunicante e form attivata
        /// </summary>
        private bool SetForm()
        {
            // Only INNOVA_RS and INNOVA_RS_HID pass. Any other device shows a warning and returns
            // false, which stops the programming request in SetDeviceInfo.
            if ((Device != ClsApplication.enumPeriferiche.INNOVA_RS) && (Device != ClsApplication.enumPeriferiche.INNOVA_RS_HID))
            {
                ClsApplication.ShowMessage("Il dispositivo non è compatibile con questa programmazione", false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Setta i campi dell'interfaccia di programmazione
        /// </summary>
        private void SetDataFromProgramming()
        {
            // Selects the channel already bound to this device's address and type. Its Index is
            // used directly as the combo position.
            ClsInfoCanale? ch = LstCanaliCaricati.Find(x => (x.Address == Det.RS_Address) && (x.DeviceType == (byte)Device));
            if (ch != null)
            {
                ComboCanale.SelectedIndex = ch.Index;
            }

            // Any exception while filling the controls is logged with its message, and the fields
            // set before it keep their new values.
            try
            {
                //Protocollo personalizzato
                if (Det.RS_Protocol != 0)
                {

                    LbProtocolloCustom.Visibility = Visibility.Visible;
                }
                else
                {
                    LbProtocolloCustom.Visibility = Visibility.Collapsed;
                }


                // The access value is shown as eight hex digits with every F removed, e.g.
                // 0x12FFFFFF becomes "12". The "not programmed" label appears only when the result
                // is exactly eight zeros.
                TxtCodice.Text = Conversion.Hex(Det.BleAccessValue).PadLeft(8, '0').Replace("F", "");
                if (TxtCodice.Text == "00000000")
                {
                    LbCodiceNonProgrammato.Visibility = Visibility.Visible;
                }
                else
                {
                    LbCodiceNonProgrammato.Visibility = Visibility.Collapsed;
                }
                ComboLeds.SelectedIndex = (int)Det.Leds;
                // Each option is selected by its stored value: 0..3 for disturbance and 0..2 for
                // frequency and movement settings. A value outside these ranges leaves the
                // previous radio selection.
                if (Det.Ambient == 0) RbDisturbo_No.IsChecked = true;
                if (Det.Ambient == 1) RbDisturbo_Low.IsChecked = true;
                if (Det.Ambient == 2) RbDisturbo_Mid.IsChecked = true;
                if (Det.Ambient == 3) RbDisturbo_High.IsChecked = true;
                if (Det.Frequency == 0) RbFrq_Low.IsChecked = true;
                if (Det.Frequency == 1) RbFrq_Mid.IsChecked = true;
                if (Det.Frequency == 2) RbFrq_High.IsChecked = true;
                SliderTracking.Value = Det.AlarmSpacing;
                TxtTrackingValue.Text = Convert.ToString(SliderTracking.Value);
                if (Det.NearFarMovements == 0) RbNf_0.IsChecked = true;
                if (Det.NearFarMovements == 1) RbNf_1.IsChecked = true;
                if (Det.NearFarMovements == 2) RbNf_2.IsChecked = true;
                if (Det.RightLeftMovements == 0) RbRl_0.IsChecked = true;
                if (Det.RightLeftMovements == 1) RbRl_1.IsChecked = true;
                if (Det.RightLeftMovements == 2) RbRl_2.IsChecked = true;
                // Flags bits: 1 microwave always on, 2 high range, 4 high speed, 8 proportional;
                // DatiCorretti builds the same bits.
                Chk_AltaPortata.IsChecked = ((Det.Flags & 2) > 0);
                Chk_AltaVelocità.IsChecked = ((Det.Flags & 4) > 0);
                Chk_MwAlwaysOn.IsChecked = ((Det.Flags & 1) > 0);
                // Proportional is stored at ten times the slider value; DatiCorretti multiplies by
                // 10 again on write.
                SliderProportional.Value = (float)(Det.Proportional / 10);
                TxtProportional.Text = Convert.ToString(SliderProportional.Value);
                ChkProportional.IsChecked = ((Det.Flags & 8) > 0);
                ImpostaSegmenti();
            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile("FrmRsInnova", "SetDataFromProgramming", "-", ex.Message);
            }
        }

        /// <summary>
        /// Checkbox Settore1 maps to array index 6 and Settore7 to index 0. A sector stored as min
        /// 0 and max 0 counts as disabled: its box is unchecked and Det gets 0.1 to 15 so the range
        /// slider has a usable span.
        /// </summary>
        private void ImpostaSegmenti()
        {
            if (Det.MinRangeByAngle[6] == 0 && Det.MaxRangeByAngle[6] == 0)
            {
                ChkSettore1.IsChecked = false;
                Det.MinRangeByAngle[6] = 0.1F;
                Det.MaxRangeByAngle[6] = 15;
            }
            else
            {
                ChkSettore1.IsChecked = true;
            }
            if (Det.MinRangeByAngle[5] == 0 && Det.MaxRangeByAngle[5] == 0)
            {
                ChkSettore2.IsChecked = false;
                Det.MinRangeByAngle[5] = 0.1F;
                Det.MaxRangeByAngle[5] = 15;
            }
            else
            {
                ChkSettore2.IsChecked = true;
            }
            if (Det.MinRangeByAngle[4] == 0 && Det.MaxRangeByAngle[4] == 0)
            {
                ChkSettore3.IsChecked = false;
                Det.MinRangeByAngle[4] = 0.1F;
                Det.MaxRangeByAngle[4] = 15;
            }
            else
            {
                ChkSettore3.IsChecked = true;
            }
            if (Det.MinRangeByAngle[3] == 0 && Det.MaxRangeByAngle[3] == 0)
            {
                ChkSettore4.IsChecked = false;
                Det.MinRangeByAngle[3] = 0.1F;
                Det.MaxRangeByAngle[3] = 15;
            }
            else
            {
                ChkSettore4.IsChecked = true;
            }
            if (Det.MinRangeByAngle[2] == 0 && Det.MaxRangeByAngle[2] == 0)
            {
                ChkSettore5.IsChecked = false;
                Det.MinRangeByAngle[2] = 0.1F;
                Det.MaxRangeByAngle[2] = 15;
            }
            else
            {
                ChkSettore5.IsChecked = true;
            }
            if (Det.MinRangeByAngle[1] == 0 && Det.MaxRangeByAngle[1] == 0)
            {
                ChkSettore6.IsChecked = false;
                Det.MinRangeByAngle[1] = 0.1F;
                Det.MaxRangeByAngle[1] = 15;
            }
            else
            {
                ChkSettore6.IsChecked = true;
            }
            if (Det.MinRangeByAngle[0] == 0 && Det.MaxRangeByAngle[0] == 0)
            {
                ChkSettore7.IsChecked = false;
                Det.MinRangeByAngle[0] = 0.1F;
                Det.MaxRangeByAngle[0] = 15;
            }
            else
            {
                ChkSettore7.IsChecked = true;
            }
            // Sliders are loaded only after the defaults above, so disabled sectors show 0.1 to 15
            // instead of 0 to 0.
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

        /// <summary>
        /// Controlla i dati prima di inviare la programmazione
        /// </summary>
        public bool DatiCorretti()
        {
            // Copies every control into Det in the same encoding that SetDataFromProgramming
            // reads, and returns true without rejecting any value.
            Det.BleAccessValue = ClsApplication.GetCodiceFromString(TxtCodice.Text);
            Det.Leds = (uint)ComboLeds.SelectedIndex;
            // If no radio in a group is checked, the previous Det value is kept.
            if (RbDisturbo_No.IsChecked == true) Det.Ambient = 0;
            if (RbDisturbo_Low.IsChecked == true) Det.Ambient = 1;
            if (RbDisturbo_Mid.IsChecked == true) Det.Ambient = 2;
            if (RbDisturbo_High.IsChecked == true) Det.Ambient = 3;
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
            // Cleared first so unchecked boxes drop their bits, e.g. high range plus proportional
            // gives 2 | 8 = 10.
            Det.Flags = 0;
            if (Chk_AltaPortata.IsChecked == true) Det.Flags |= 2;
            if (Chk_AltaVelocità.IsChecked == true) Det.Flags |= 4;
            if (Chk_MwAlwaysOn.IsChecked == true) Det.Flags |= 1;
            if (ChkProportional.IsChecked == true) Det.Flags |= 8;
            // The cast applies before the multiply, e.g. a slider value of 3.7 becomes 3 and is
            // stored as 30.
            Det.Proportional = (uint)SliderProportional.Value * 10;

            // Slider ranges are copied first, then unchecked sectors are reset to 0/0, the form
            // SetDataFromProgramming reads back as disabled.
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
            if (ChkSettore1.IsChecked == false)
            {
                Det.MinRangeByAngle[6] = 0;
                Det.MaxRangeByAngle[6] = 0;
            }
            if (ChkSettore2.IsChecked == false)
            {
                Det.MinRangeByAngle[5] = 0;
                Det.MaxRangeByAngle[5] = 0;
            }
            if (ChkSettore3.IsChecked == false)
            {
                Det.MinRangeByAngle[4] = 0;
                Det.MaxRangeByAngle[4] = 0;
            }
            if (ChkSettore4.IsChecked == false)
            {
                Det.MinRangeByAngle[3] = 0;
                Det.MaxRangeByAngle[3] = 0;
            }
            if (ChkSettore5.IsChecked == false)
            {
                Det.MinRangeByAngle[2] = 0;
                Det.MaxRangeByAngle[2] = 0;
            }
            if (ChkSettore6.IsChecked == false)
            {
                Det.MinRangeByAngle[1] = 0;
                Det.MaxRangeByAngle[1] = 0;
            }
            if (ChkSettore7.IsChecked == false)
            {
                Det.MinRangeByAngle[0] = 0;
                Det.MaxRangeByAngle[0] = 0;
            }
            return true;
        }

        /// <summary>
        /// Goes through the dispatcher so it can be called from the transport callbacks as well as
        /// from UI handlers.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
            }));
        }

        #endregion

        #region Actions

        /// <summary>
        /// Avvia la comunicazione con il device per ottenere il buffer della programmazione
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // The address must lie between 1 and 80. The buttons are disabled until a callback
            // re-enables them.
            if (ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80) == false)
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }
            EnableButtons(false);
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            // The device protocol uses zero-based addresses, so 1..80 becomes byte 0..79.
            byte[] buffer = { (byte)(addr - 1) };
            RsInterfaceArgs args = new RsInterfaceArgs() { auxData = buffer };
            RequestDeviceType?.Invoke(this, args);
        }

        /// <summary>
        /// Avvia la comunicazione con il device per impostare la programmazione
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Copies the controls into Det before the address is checked.
            if (DatiCorretti() == false) return;
            if (ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80) == false)
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }
            EnableButtons(false);
            addr = Convert.ToByte(TxtIdPeriferica.Text);

            //Creazione buffer dati
            byte[] buffer = new byte[257];
            // Frame layout: byte 0 is the zero-based address, bytes 1..256 are the programming,
            // giving 257 bytes. At least 256 bytes are expected from Det.GetBuffer.
            buffer[0] = (byte)(addr - 1);
            byte[] prg = Det.GetBuffer();
            for (int i = 0; i < 256; i++)
            {
                buffer[i + 1] = prg[i];
            }
            RsInterfaceArgs args = new RsInterfaceArgs() { auxData = buffer };
            SetDeviceProgramming?.Invoke(this, args);
        }

        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null) return;
            if (ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80) == false)
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido [1 - 80]", true);
                return;
            }

            // A local ushort address, kept apart from the byte field used by Read and Write.
            ushort addr = Convert.ToUInt16(TxtIdPeriferica.Text);
            // Channels below NumIplus * 10 belong to IPlus units, e.g. with NumIplus 2 the
            // positions 0..19 are refused.
            int offsetUnisci = ClsApplication.NumIplus * 10;
            int nCanale = ComboCanale.SelectedIndex;

            if (nCanale < offsetUnisci)
            {
                ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true);
                return;
            }

            // A slot with device type and address both 0 is free and is taken at once. An occupied
            // slot is replaced only after OK; the dialog defaults to Cancel.
            if (LstCanaliCaricati[nCanale].DeviceType == 0 && LstCanaliCaricati[nCanale].Address == 0)
            {
                LstCanaliCaricati[nCanale].DeviceType = (byte)Device;
                LstCanaliCaricati[nCanale].Address = addr;
                LstCanaliCaricati[nCanale].Index = nCanale;
                // The updated channel entry is passed as the sender, with empty event arguments.
                SynchroDevice?.Invoke(LstCanaliCaricati[nCanale], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    LstCanaliCaricati[nCanale].DeviceType = (byte)Device;
                    LstCanaliCaricati[nCanale].Address = addr;
                    LstCanaliCaricati[nCanale].Index = nCanale;

                    SynchroDevice?.Invoke(LstCanaliCaricati[nCanale], EventArgs.Empty);
                }
            }
        }
        #endregion

        #region Gestione slider
        private void SliderTracking_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Updates only the text readout; the tracking value reaches Det through DatiCorretti.
            if (!FormLoaded) return;
            TxtTrackingValue.Text = Convert.ToString(e.NewValue);
        }
        private void SliderProportional_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtProportional.Text = Convert.ToString(e.NewValue);
            // Keeps Det in step while dragging, using the same truncate-then-times-10 rule as
            // DatiCorretti.
            Det.Proportional = (uint)(e.NewValue) * 10;
        }
        private void SliderSettore1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            // A range whose start is not below its end is marked handled and its labels are not
            // updated. Otherwise both ends are shown to one decimal, e.g. 3 becomes "[3.0m]".
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
            }
            else
            {
                LbMin.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
                LbMax.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
            }
        }
        private void SliderSettore2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
            }
            else
            {
                LbMin1.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
                LbMax1.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
            }
        }
        private void SliderSettore3_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
            }
            else
            {
                LbMin2.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
                LbMax2.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
            }
        }
        private void SliderSettore4_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
            }
            else
            {
                LbMin3.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
                LbMax3.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
            }
        }
        private void SliderSettore5_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
            }
            else
            {
                LbMin4.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
                LbMax4.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
            }
        }
        private void SliderSettore6_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
            }
            else
            {
                LbMin5.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
                LbMax5.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
            }
        }
        private void SliderSettore7_ValueChanged(object sender, RoutedPropertyChangedEventArgs<DoubleRange> e)
        {
            if (!FormLoaded) return;
            if (e.NewValue.Start >= e.NewValue.End)
            {
                e.Handled = true;
            }
            else
            {
                LbMin6.Content = "[" + e.NewValue.Start.ToString("F1") + "m]";
                LbMax6.Content = "[" + e.NewValue.End.ToString("F1") + "m]";
            }
        }
        /// <summary>
        /// Handles a change to any sector checkbox by refreshing all seven sliders at once.
        /// </summary>
        private void ChkCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded) return;
            SetSliders();
        }
        private void SetSliders()
        {
            // A slider is enabled only when its box is checked; an indeterminate box counts as
            // unchecked.
            SliderSettore1.IsEnabled = (ChkSettore1.IsChecked == true);
            SliderSettore2.IsEnabled = (ChkSettore2.IsChecked == true);
            SliderSettore3.IsEnabled = (ChkSettore3.IsChecked == true);
            SliderSettore4.IsEnabled = (ChkSettore4.IsChecked == true);
            SliderSettore5.IsEnabled = (ChkSettore5.IsChecked == true);
            SliderSettore6.IsEnabled = (ChkSettore6.IsChecked == true);
            SliderSettore7.IsEnabled = (ChkSettore7.IsChecked == true);
        }
        #endregion
    }
}
