/*
 * Reads and writes, over RS485, the setup of a peripheral with three input channels, and can bind
 * that peripheral to a channel slot in a shared channel list. A read starts in BtLeggi_Click,
 * which raises RequestDeviceType. The transport answers through SetDeviceInfo, which raises
 * RequestDeviceProgramming, and then through SetBuffer, which decodes the 256-byte image into Det
 * and shows it. A write goes through DatiCorretti, which copies the validated fields into Det;
 * BtScrivi_Click then sends the address byte plus Det's image through SetDeviceProgramming.
 * CompleteOperation and HandleError re-enable the buttons, and every UI update from these
 * callbacks goes through Dispatcher.Invoke.
 */
namespace TorvaVo.FormPerifericheRs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using TorvaVo.Cls;
    using FendeLia;

    /// <summary>
    /// Interaction logic for FrmRsBlock.xaml
    /// </summary>
    public partial class FrmRsBlock : Window, IRsDeviceDataTransport
    {
        /// <summary>
        /// Gates SetForm and the condition selection handler. Every constructor sets it to true
        /// only after InitializeComponent, so selection events fired while the XAML loads do
        /// nothing.
        /// </summary>
        private bool FormLoaded = false;
        /// <summary>
        /// The constructors that take a list keep the caller's list object, so the DeviceType,
        /// Address and Index changes made by BtSincronizza_Click are visible to whoever holds the
        /// same list.
        /// </summary>
        public List<ClsInfoCanale> LstCanaliCaricati = new List<ClsInfoCanale>();
        public PrgRsBlock Det;
        /// <summary>
        /// Starts as RSBLOCK and is replaced by the first byte of the device info reply in
        /// SetDeviceInfo. Its byte value is also the DeviceType used to match and claim channel
        /// entries.
        /// </summary>
        private ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.RSBLOCK;
        /// <summary>
        /// One-based address typed by the user (1-80). Every outgoing message carries addr - 1, so
        /// address 12 is sent as byte 11.
        /// </summary>
        private byte addr;
        /// <summary>
        /// Firmware major and revision from the device info reply. For example, Fw 2 and Rev 5
        /// display as "2.05".
        /// </summary>
        private int Fw = 1;
        private int Rev;
        /// <summary>
        /// Function names in combo order. The selected index is stored directly as Det.Function, so
        /// the order must match the device's numbering.
        /// </summary>
        private string[] f = { "-", "ALLARME", "TAMPER", "MASCHERAMENTO", "VIBRAZIONE", "RIMOZIONE", "SWITCH", "CONTATTO", "PULSANTE" };
        /// <summary>
        /// Condition names in combo order. SetForm relies on the indices 3 (VMIN), 4 (VMAX), 5
        /// (both) and 6 (pulse count).
        /// </summary>
        private string[] c = { "-", "NC", "NA", "VMIN", "VMAX", "VMIN - VMAX", "CONTA IMPULSI" };

        /// <summary>
        /// costruttore per lettura/programmazione da RS485
        /// </summary>
        public FrmRsBlock(ref List<ClsInfoCanale> lstCanali)
        {
            InitializeComponent();
            Det = new PrgRsBlock(null);
            FormLoaded = true;
            // Stores the reference, so the window and the caller share one list.
            LstCanaliCaricati = lstCanali;
        }

        /// <summary>
        /// costruttore per lettura/programmazione da RS485
        /// </summary>
        public FrmRsBlock(ref List<ClsInfoCanale> lstCanali, int indirizzoRs)
        {
            InitializeComponent();
            Det = new PrgRsBlock(null);
            FormLoaded = true;
            LstCanaliCaricati = lstCanali;
            // Prefills the address used by the automatic read in Window_Loaded.
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// costruttore per programmazione in standalone
        /// </summary>
        public FrmRsBlock(int indirizzoRs)
        {
            InitializeComponent();
            Det = new PrgRsBlock(null);
            FormLoaded = true;
            // Standalone use has no channel list, so InitFormData leaves ComboCanale unfilled.
            LstCanaliCaricati = new List<ClsInfoCanale>();
            TxtIdPeriferica.Text = indirizzoRs.ToString();
        }

        /// <summary>
        /// The transport is expected to handle these events. RequestDeviceType and
        /// RequestDeviceProgramming carry only the zero-based address in auxData,
        /// SetDeviceProgramming carries the address followed by 256 data bytes, and SynchroDevice
        /// is raised with the claimed channel entry as sender.
        /// </summary>
        public event EventHandler RequestDeviceType;
        public event EventHandler RequestDeviceProgramming;
        public event EventHandler SetDeviceProgramming;
        public event EventHandler SynchroDevice;

        #region "Form"

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The combos must be filled before SetDataFromProgramming sets their SelectedIndex
            // values, and field enabling is applied afterwards to match the loaded conditions.
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            // Starts a read as soon as the window opens. An invalid address only shows a message
            // and leaves the buttons enabled.
            BtLeggi_Click(BtLeggi, null);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        public void SetDeviceInfo(ref byte[] buf)
        {
            // The reply must hold at least type, firmware and revision. A shorter reply is ignored
            // without any UI change.
            if(buf.Length > 2)
            {
                Device = (ClsApplication.enumPeriferiche)buf[0];
                Fw = buf[1];
                Rev = buf[2];

                string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');

                // Dispatcher.Invoke runs the UI updates on the UI thread, so the transport may
                // call this method from any thread.
                Application.Current.Dispatcher.Invoke(() => 
                {
                    // Underscores in enum names are shown as spaces.
                    TxtTipo.Text = Device.ToString().Replace('_', ' ');
                    TxtFirmware.Text = version;
                    // SetForm returns true once FormLoaded is set, and in that case the second
                    // step of the read, fetching the programming image, is requested for the same
                    // zero-based address.
                    if (SetForm())
                    {
                        byte[] b = new byte[1];
                        b[0] = (byte)(addr - 1);
                        RsInterfaceArgs e = new RsInterfaceArgs();
                        e.auxData = b;
                        RequestDeviceProgramming?.Invoke(this, e);
                    }
                    else
                    {
                        EnableButtons(true);
                        BtScrivi.IsEnabled = false;
                    }
                });
            }
        }

        public void SetBuffer(ref byte[] buf)
        {
            bool error = false;

            // Only an image of exactly 256 bytes is accepted. A null image or any other length
            // shows a read error and re-enables the buttons, leaving Det unchanged.
            if (buf == null)
            {
                error = true;
            }
            else if (buf.Length != 256)
            {
                error = true;
            }

            if (error)
            {
                Application.Current.Dispatcher.Invoke(() => 
                {
                    EnableButtons(true);
                    ClsApplication.ShowMessage("Errore lettura programmazione", true);
                });
                return;
            }

            // Det is decoded before the dispatcher call, and the UI is then refreshed from it.
            Det.SetProgramming(buf);

            Application.Current.Dispatcher.Invoke(() => 
            {
                SetDataFromProgramming();
                EnableButtons(true);
            });
        }

        public byte[] GetBuffer()
        {
            // DatiCorretti copies the UI into Det first, so the returned image reflects the
            // current fields. The method returns null after showing a message when any field is
            // out of range.
            if (DatiCorretti())
            {
                return Det.GetBuffer();
            }

            return null;
        }

        public void CompleteOperation()
        {
            // Final callback of a write: it re-enables the buttons and confirms the send.
            Application.Current.Dispatcher.Invoke(() =>
            {
                EnableButtons(true);
                ClsApplication.ShowMessage("Programmazione inviata!", false);
            });
        }

        public void HandleError()
        {
            // Failure callback: it only re-enables the buttons that were disabled when the
            // operation started.
            Application.Current.Dispatcher.Invoke(() =>
            {
                EnableButtons(true);
            });
        }

        private void InitFormData()
        {
            // The channel combo is filled only when the list has entries, with one item per entry
            // in list order.
            if (LstCanaliCaricati.Count > 0)
            {
                ComboCanale.Items.Clear();
                foreach (ClsInfoCanale info in LstCanaliCaricati)
                {
                    ComboCanale.Items.Add(info.Name);
                }
                ComboCanale.SelectedIndex = 0;
                // Preselects the first free slot (no device type, address 0) whose Index lies past
                // the slots reserved for IPlus units. For example, with NumIplus 2 the first free
                // entry with Index above 20 is chosen; if none matches, selection stays at 0.
                int id = LstCanaliCaricati.FindIndex(x => (x.DeviceType == 0 && x.Address == 0 && x.Index > (ClsApplication.NumIplus * 10)));
                if(id >= 0 && id <= ComboCanale.Items.Count)
                {
                    ComboCanale.SelectedIndex = id;
                }
            }

            ComboC0_Funzione.Items.Clear();
            ComboC1_Funzione.Items.Clear();
            ComboC2_Funzione.Items.Clear();
            // All three channels get the same function options. The combo position is the value
            // written to Det.
            foreach (var item in f)
            {
                ComboC0_Funzione.Items.Add(item);
                ComboC1_Funzione.Items.Add(item);
                ComboC2_Funzione.Items.Add(item);
            }

            ComboC0_Condizione.Items.Clear();
            ComboC1_Condizione.Items.Clear();
            ComboC2_Condizione.Items.Clear();
            foreach (var item in c)
            {
                ComboC0_Condizione.Items.Add(item);
                ComboC1_Condizione.Items.Add(item);
                ComboC2_Condizione.Items.Add(item);
            }
        }

        private bool SetForm()
        {
            // Enables the value fields that match each channel's condition. Pulse count (6)
            // enables pulses and integration, VMIN (3) enables vmin, VMAX (4) enables vmax, and 5
            // enables both thresholds. Any other condition disables all four, while the inertial
            // field is never touched here.
            if (!FormLoaded) return false;

            int cond0 = ComboC0_Condizione.SelectedIndex;
            int cond1 = ComboC1_Condizione.SelectedIndex;
            int cond2 = ComboC2_Condizione.SelectedIndex;

            TxtC0_Impulsi.IsEnabled = (cond0 == 6);
            TxtC0_Integrazione.IsEnabled = (cond0 == 6);
            TxtC0_vmin.IsEnabled = (cond0 == 3 || cond0 == 5);
            TxtC0_vmax.IsEnabled = (cond0 == 4 || cond0 == 5);

            TxtC1_Impulsi.IsEnabled = (cond1 == 6);
            TxtC1_Integrazione.IsEnabled = (cond1 == 6);
            TxtC1_vmin.IsEnabled = (cond1 == 3 || cond1 == 5);
            TxtC1_vmax.IsEnabled = (cond1 == 4 || cond1 == 5);

            TxtC2_Impulsi.IsEnabled = (cond2 == 6);
            TxtC2_Integrazione.IsEnabled = (cond2 == 6);
            TxtC2_vmin.IsEnabled = (cond2 == 3 || cond2 == 5);
            TxtC2_vmax.IsEnabled = (cond2 == 4 || cond2 == 5);

            return true;
        }

        private void SetDataFromProgramming()
        {
            // Selects the channel already bound to this address and device type, using the entry's
            // Index as the combo position.
            ClsInfoCanale info = LstCanaliCaricati.Find(x => x.Address == Det.RS_Address && x.DeviceType == (byte)Device);
            if (info != null) 
            { 
                ComboCanale.SelectedIndex = info.Index; 
            }

            // Any exception, such as a stored value outside a combo's range, is only logged.
            // Fields set before the failing line keep their new values, and SetForm is skipped.
            try
            {
                if (Det == null) { return; }

                //canale 0
                ComboC0_Funzione.SelectedIndex = (int)Det.Function[0];
                ComboC0_Condizione.SelectedIndex = (int)Det.Condition[0];
                TxtC0_Inerziale.Text = Convert.ToString(Det.Inertial[0]);
                TxtC0_vmin.Text = Convert.ToString(Det.Vmin[0]);
                TxtC0_vmax.Text = Convert.ToString(Det.Vmax[0]);
                TxtC0_Impulsi.Text = Convert.ToString(Det.Pulse[0]);
                TxtC0_Integrazione.Text = Convert.ToString(Det.Integration[0]);

                //canale 1
                ComboC1_Funzione.SelectedIndex = (int)Det.Function[1];
                ComboC1_Condizione.SelectedIndex = (int)Det.Condition[1];
                TxtC1_Inerziale.Text = Convert.ToString(Det.Inertial[1]);
                TxtC1_vmin.Text = Convert.ToString(Det.Vmin[1]);
                TxtC1_vmax.Text = Convert.ToString(Det.Vmax[1]);
                TxtC1_Impulsi.Text = Convert.ToString(Det.Pulse[1]);
                TxtC1_Integrazione.Text = Convert.ToString(Det.Integration[1]);

                //canale 2
                ComboC2_Funzione.SelectedIndex = (int)Det.Function[2];
                ComboC2_Condizione.SelectedIndex = (int)Det.Condition[2];
                TxtC2_Inerziale.Text = Convert.ToString(Det.Inertial[2]);
                TxtC2_vmin.Text = Convert.ToString(Det.Vmin[2]);
                TxtC2_vmax.Text = Convert.ToString(Det.Vmax[2]);
                TxtC2_Impulsi.Text = Convert.ToString(Det.Pulse[2]);
                TxtC2_Integrazione.Text = Convert.ToString(Det.Integration[2]);

                // Re-applies field enabling for the conditions just loaded.
                SetForm();
            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile("FrmRsBlock", "SetDataFromProgramming", "-", ex.Message);
            }
        }

        public bool DatiCorretti()
        {
            // Writes into Det field by field and stops at the first invalid value, so Det can be
            // left partly updated when false is returned. Disabled fields are still validated and
            // stored.
            Det.Function[0] = (uint)ComboC0_Funzione.SelectedIndex;
            Det.Condition[0] = (uint)ComboC0_Condizione.SelectedIndex;
            // Inertial time accepts 0-60000 tenths of a second, while voltages, pulses and
            // integration accept 0-100.
            if(!ClsApplication.CheckValueLimits(TxtC0_Inerziale.Text, 0, 60000))
            {
                ClsApplication.ShowMessage("Valore inerziale non valido [0 - 60000] dSec", true);
                return false;
            }
            // Converted only after the limit check has passed for the same text.
            Det.Inertial[0] = Convert.ToUInt32(TxtC0_Inerziale.Text);
            if (!ClsApplication.CheckValueLimits(TxtC0_vmin.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore tensione minima non valido [0 - 100] dVolt", true);
                return false;
            }
            Det.Vmin[0] = Convert.ToUInt32(TxtC0_vmin.Text);
            if (!ClsApplication.CheckValueLimits(TxtC0_vmax.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore tensione massima non valido [0 - 100] dVolt", true);
                return false;
            }
            Det.Vmax[0] = Convert.ToUInt32(TxtC0_vmax.Text);
            if (!ClsApplication.CheckValueLimits(TxtC0_Impulsi.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore impulsi non valido [0 - 100]", true);
                return false;
            }
            Det.Pulse[0] = Convert.ToUInt32(TxtC0_Impulsi.Text);
            if (!ClsApplication.CheckValueLimits(TxtC0_Integrazione.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi non valido [0 - 100] sec", true);
                return false;
            }
            Det.Integration[0] = Convert.ToUInt32(TxtC0_Integrazione.Text);

            //canale 2
            Det.Function[1] = (uint)ComboC1_Funzione.SelectedIndex;
            Det.Condition[1] = (uint)ComboC1_Condizione.SelectedIndex;
            if (!ClsApplication.CheckValueLimits(TxtC1_Inerziale.Text, 0, 60000))
            {
                ClsApplication.ShowMessage("Valore inerziale non valido [0 - 60000] dSec", true);
                return false;
            }
            Det.Inertial[1] = Convert.ToUInt32(TxtC1_Inerziale.Text);
            if (!ClsApplication.CheckValueLimits(TxtC1_vmin.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore tensione minima non valido [0 - 100] dVolt", true);
                return false;
            }
            Det.Vmin[1] = Convert.ToUInt32(TxtC1_vmin.Text);
            if (!ClsApplication.CheckValueLimits(TxtC1_vmax.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore tensione massima non valido [0 - 100] dVolt", true);
                return false;
            }
            Det.Vmax[1] = Convert.ToUInt32(TxtC1_vmax.Text);
            if (!ClsApplication.CheckValueLimits(TxtC1_Impulsi.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore impulsi non valido [0 - 100]", true);
                return false;
            }
            Det.Pulse[1] = Convert.ToUInt32(TxtC1_Impulsi.Text);
            if (!ClsApplication.CheckValueLimits(TxtC1_Integrazione.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi non valido [0 - 100] sec", true);
                return false;
            }
            Det.Integration[1] = Convert.ToUInt32(TxtC1_Integrazione.Text);

            //canale 3
            Det.Function[2] = (uint)ComboC2_Funzione.SelectedIndex;
            Det.Condition[2] = (uint)ComboC2_Condizione.SelectedIndex;
            if (!ClsApplication.CheckValueLimits(TxtC2_Inerziale.Text, 0, 60000))
            {
                ClsApplication.ShowMessage("Valore inerziale non valido [0 - 60000] dSec", true);
                return false;
            }
            Det.Inertial[2] = Convert.ToUInt32(TxtC2_Inerziale.Text);
            if (!ClsApplication.CheckValueLimits(TxtC2_vmin.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore tensione minima non valido [0 - 100] dVolt", true);
                return false;
            }
            Det.Vmin[2] = Convert.ToUInt32(TxtC2_vmin.Text);
            if (!ClsApplication.CheckValueLimits(TxtC2_vmax.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore tensione massima non valido [0 - 100] dVolt", true);
                return false;
            }
            Det.Vmax[2] = Convert.ToUInt32(TxtC2_vmax.Text);
            if (!ClsApplication.CheckValueLimits(TxtC2_Impulsi.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore impulsi non valido [0 - 100]", true);
                return false;
            }
            Det.Pulse[2] = Convert.ToUInt32(TxtC2_Impulsi.Text);
            if (!ClsApplication.CheckValueLimits(TxtC2_Integrazione.Text, 0, 100))
            {
                ClsApplication.ShowMessage("Valore integrazione impulsi non valido [0 - 100] sec", true);
                return false;
            }
            Det.Integration[2] = Convert.ToUInt32(TxtC2_Integrazione.Text);

            // Reached only when all fifteen text fields of the three channels have passed
            // validation.
            return true;
        }

        private void EnableButtons(bool enable)
        {
            // Wrapped in Invoke so the transport callbacks can call it from off the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
            });
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Addresses are limited to 1-80.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido!", true);
                return;
            }
            // The buttons stay disabled until SetBuffer, CompleteOperation or HandleError
            // re-enables them.
            EnableButtons(false);
            // The validated text is kept in addr so SetDeviceInfo can reuse it for the second
            // request.
            addr = Convert.ToByte(TxtIdPeriferica.Text);
            byte[] b = new byte[1];
            b[0] = (byte)(addr - 1);
            RsInterfaceArgs e1 = new RsInterfaceArgs();
            e1.auxData = b;
            RequestDeviceType?.Invoke(this, e1);
        }

        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Channel fields are validated before the address, so a field error is reported first.
            // The validated values are now in Det.
            if(!DatiCorretti())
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
            // Payload layout is byte 0 for address - 1, followed by bytes 1-256 copied from Det's
            // image. For example, address 3 gives b[0] = 2 and b[1] = a[0].
            byte[] b = new byte[257];
            b[0] = (byte)(addr - 1);
            byte[] a = Det.GetBuffer();
            for (int i = 0; i < 256; i++)
            {
                b[i + 1] = a[i];
            }
            RsInterfaceArgs e1 = new RsInterfaceArgs();
            e1.auxData = b;
            SetDeviceProgramming?.Invoke(this, e1);
        }

        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if(Det == null)
            {
                return;
            }

            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 1, 80))
            {
                ClsApplication.ShowMessage("Indirizzo periferica non valido [1 - 80]", true);
                return;
            }
            // A local ushort is used here, so the addr field is not updated by a synchronisation.
            ushort addr = Convert.ToUInt16(TxtIdPeriferica.Text);

            // The first NumIplus * 10 channels belong to IPlus units. For example, with NumIplus
            // 3, indices 0-29 are refused.
            int id = (ClsApplication.NumIplus * 10);
            int canale = ComboCanale.SelectedIndex;
            if (canale < id) { ClsApplication.ShowMessage("Il canale selezionato è occupato da una IPlus", true); return; }

            // A free slot is claimed without asking. The entry is changed in place and passed as
            // the event sender.
            if (LstCanaliCaricati[canale].DeviceType == 0 && LstCanaliCaricati[canale].Address == 0)
            {
                LstCanaliCaricati[canale].DeviceType = (byte)Device;
                LstCanaliCaricati[canale].Address = addr;
                LstCanaliCaricati[canale].Index = canale;
                SynchroDevice?.Invoke(LstCanaliCaricati[canale], EventArgs.Empty);
                return;
            }
            // An occupied slot is overwritten only after explicit confirmation, and the dialog
            // defaults to No.
            if (MessageBox.Show("Il canale è occupato da un'altra periferica, sostituirla?", "Attenzione", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                LstCanaliCaricati[canale].DeviceType = (byte)Device;
                LstCanaliCaricati[canale].Address = addr;
                LstCanaliCaricati[canale].Index = canale;
                SynchroDevice?.Invoke(LstCanaliCaricati[canale], EventArgs.Empty);
            }
        }

        private void ComboC0_Condizione_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes raised before construction finishes, then re-applies field
            // enabling.
            if (!FormLoaded) return;
            SetForm();
        }

        #endregion
    }
}
