/*
 * A WPF window that edits the programming of one wireless sensor, held in Det, and exchanges it
 * with the device through the shared usbPod object. On load it fills the controls from Det,
 * enables controls to suit Device and its firmware, and subscribes to the pod's events. Closing
 * the window unsubscribes them. The read, write and disconnect buttons disable all three buttons
 * and start a pod operation. The completion handler re-enables them, reports errors, parses the
 * info header and, after command 161, loads the received buffer into Det. Before a write,
 * DatiCorretti validates the fields and copies them back into Det.
 */
using FrmSelezioneGruppi = ImxGate.FormsUtils.FrmSelezioneGruppi;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FendeLia;
using ImxGate.Cls;
using ImxGate.FormsUtils;
using TorvaVo;
using HandyControl.Tools;
using iMX;
using UsbPod;

namespace ImxGate.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkContatto.xaml
    /// </summary>
    public partial class FrmWlinkContatto : Window
    {
        /// <summary>
        /// Becomes true only after InitializeComponent, so slider ValueChanged events raised while
        /// the XAML is built are ignored.
        /// </summary>
        bool FormLoaded = false;
        public PrgWlinkSensoreInterno Det;

        /// <summary>
        /// Device, Fw and Rev start at these defaults until SetInfoData overwrites them from a
        /// device header. SetForm reads them, so with MISTRAL_WLINK 5.0 the temperature alarm is
        /// enabled and the accelerometer grid is disabled.
        /// </summary>
        ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.MISTRAL_WLINK;
        int Fw = 5;
        int Rev = 0;

        public FrmWlinkContatto()
        {
            InitializeComponent();
            Det = new PrgWlinkSensoreInterno(null);

            FormLoaded = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Check states come from Det here. SetForm then changes only which controls are
            // enabled.
            SetDataFromProgramming();
            SetForm();

            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            // The pod object is shared by the application, so these handlers must be removed in
            // Window_Closing. Otherwise later pod events would still run against this closed
            // window.
            ClsApplication.Centrale.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.Centrale.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.Centrale.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.Centrale.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
            ClsApplication.Centrale.usbPod.StartUsbPodLibrary();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removes exactly the four handlers added in Window_Loaded.
            ClsApplication.Centrale.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            ClsApplication.Centrale.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            ClsApplication.Centrale.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            ClsApplication.Centrale.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// Changes only IsEnabled, never IsChecked. A disabled checkbox therefore keeps the state
        /// loaded from Det, and DatiCorretti still writes its bit. The accelerometer grid is
        /// enabled only for the four AMK models. Microwave inhibition is disabled for the six
        /// listed models and enabled for any other.
        /// </summary>
        private void SetForm()
        {
            // Solo sensori domotici con Accelerometro
            if(Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_DT_AMK || Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_PIR_AMK ||
                Device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_DT_AMK || Device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
            {
                GridAccelerometro.IsEnabled = true;
            }
            else
            {
                GridAccelerometro.IsEnabled = false;
            }

            if(Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK || Device == ClsApplication.enumPeriferiche.GHIBLI_WLINK || Device == ClsApplication.enumPeriferiche.ORION_WLINK || Device == ClsApplication.enumPeriferiche.BORA_WLINK ||
                Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_PIR_AMK || Device == ClsApplication.enumPeriferiche.GHIBLI_WLINK_PIR_AMK)
            {
                ChkInibizioneMicroonda.IsEnabled = false;
            }
            else
            {
                ChkInibizioneMicroonda.IsEnabled = true;
            }


            // The MISTRAL and MISTRAL PIR AMK models are checked with IsFirmwareUpdated against
            // 5,0, and GHIBLI and ORION against 4,0. Every other model leaves the temperature
            // alarm disabled.
            if (Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK && ClsApplication.IsFirmwareUpdated(Fw, Rev, 5, 0))
            {
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else if (Device == ClsApplication.enumPeriferiche.MISTRAL_WLINK_PIR_AMK && ClsApplication.IsFirmwareUpdated(Fw, Rev, 5, 0))
            {
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else if (Device == ClsApplication.enumPeriferiche.GHIBLI_WLINK && ClsApplication.IsFirmwareUpdated(Fw, Rev, 4, 0))
            {
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else if (Device == ClsApplication.enumPeriferiche.ORION_WLINK && ClsApplication.IsFirmwareUpdated(Fw, Rev, 4, 0))
            {
                ChkAllarmeTemperatura.IsEnabled = true;
            }
            else
            {
                ChkAllarmeTemperatura.IsEnabled = false;
            }
        }

        /// <summary>
        /// Multi-byte fields in the header are little-endian. The buffer needs at least 24 bytes,
        /// otherwise indexing throws. A null buffer changes nothing.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null)
                return;

            // Any byte value casts to the enum. An undefined value shows as its number in the
            // status list.
            Device = (ClsApplication.enumPeriferiche)buf[2];
            Fw = buf[3];
            Rev = buf[4];
            // Rev is right-padded with zeros, so Fw 5 with Rev 3 gives "5.30" and Rev 12 gives
            // "5.12".
            string version = Fw.ToString() + "." + Rev.ToString().PadRight(2, '0');
            byte conf = buf[5];
            // Bytes 8-9 hold the voltage in millivolts. For example, buf[8]=0xB8 and buf[9]=0x0B
            // give 3000, which is shown as 3 V.
            ushort voltage = (ushort)((buf[9] << 8) | (buf[8]));
            ushort temp = (ushort)((buf[11] << 8) | (buf[10]));
            uint oreLavoro = ((uint)buf[15] << 24) | ((uint)buf[14] << 16) | ((uint)buf[13] << 8) | ((uint)buf[12]);
            // Integer division truncates, so 50 hours shows as 2 days.
            uint giorniLavoro = (uint)(oreLavoro / 24);
            uint comunicazioniInviate = ((uint)buf[19] << 24) | ((uint)buf[18] << 16) | ((uint)buf[17] << 8) | ((uint)buf[16]);
            uint comunicazioniNonConfermate = ((uint)buf[23] << 24) | ((uint)buf[22] << 16) | ((uint)buf[21] << 8) | ((uint)buf[20]);

            // Controls must be touched on the dispatcher thread, and this method runs from the pod
            // completion handler. SetForm is repeated so that enablement follows the Device just
            // parsed.
            Application.Current.Dispatcher.Invoke(delegate
            {
                // Mostro il dato solo se porto un accelerometro
                SetForm();

                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + version);
                ListBoxStato.Items.Add("Batteria: " + ((float)((float)voltage / 1000d)).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro.ToString());

                TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();
            });
        }

        #region VISUAL PROGRAMMAZIONE

        /// <summary>
        /// The bit masks here must match those that DatiCorretti sets. Flags uses 0x0010, 0x0020,
        /// 0x0040 and 0x0800, and Mems_Flags uses 0x01, 0x02 and 0x04.
        /// </summary>
        private void SetDataFromProgramming()
        {
            // Generali
            ComboIdWlink.SelectedIndex = -1;
            ComboIdWlink.Text = Det.IdSistema.ToString();
            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();
            TxtSupervisione.Text = Det.Supervisione.ToString();
            TxtRisparmioBatteria.Text = Det.RisparmioBatteria.ToString();
            TxtGruppi.Text = ClsApplication.GetGruppiString(Det.Gruppi);
            ChkAccelerometro.IsChecked = (Det.Mems_Flags & 0x01) != 0;
            ChkAntirimozione.IsChecked = (Det.Mems_Flags & 0x02) != 0;
            ChkAccelerometroSistemaAcceso.IsChecked = (Det.Mems_Flags & 0x04) != 0;
            // Setting Value may raise ValueChanged, but the text is also set directly below, so it
            // is right even before FormLoaded.
            SliderAccelerometro.Value = Det.Mems_Sensibilita;
            TxtAccelerometro.Text = SliderAccelerometro.Value.ToString();
            TxtImpulsi.Text = Det.Mems_Impulsi.ToString();
            TxtIntegrazione.Text = Det.Mems_Integrazione.ToString();
            TxtRisparmioBatteriaAccelerometro.Text = Det.Mems_RisparmioBatteria.ToString();
            ChkInibizioneTotale.IsChecked = (Det.Flags & 0x0010) != 0;
            ChkInibizioneMicroonda.IsChecked = (Det.Flags & 0x0020) != 0;
            ChkDoppioImpulso.IsChecked = (Det.Flags & 0x0040) != 0;
            ChkAllarmeTemperatura.IsChecked = (Det.Flags & 0x800) != 0;
        }

        /// <summary>
        /// Fields are checked in order and the first invalid one stops with a message. Fields
        /// before it have already been written into Det by then, so a failed call can leave Det
        /// partly updated.
        /// </summary>
        public bool DatiCorretti()
        {
            // Modifiche e controlli generali
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            // The conversion runs only after the range check passes, and 512-65535 fits a ushort.
            Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);

            if (!ClsApplication.CheckValueLimits(TxtSupervisione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore di supervisione non valido [0 - 255]", true);
                return false;
            }
            Det.Supervisione = Convert.ToByte(TxtSupervisione.Text);

            if (!ClsApplication.CheckValueLimits(TxtRisparmioBatteria.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria non valido [0 - 255]", true);
                return false;
            }
            Det.RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteria.Text);

            // The slider value is not range-checked. The byte cast drops any fractional part.
            Det.Mems_Sensibilita = (byte)SliderAccelerometro.Value;

            if (!ClsApplication.CheckValueLimits(TxtImpulsi.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore impulsi non valido [0 - 255]", true);
                return false;
            }
            Det.Mems_Impulsi = Convert.ToByte(TxtImpulsi.Text);

            if (!ClsApplication.CheckValueLimits(TxtIntegrazione.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore integrazione non valido [0 - 255]", true);
                return false;
            }
            Det.Mems_Integrazione = Convert.ToByte(TxtIntegrazione.Text);

            if (!ClsApplication.CheckValueLimits(TxtRisparmioBatteriaAccelerometro.Text, 0, 255))
            {
                ClsApplication.ShowMessage("Valore risparmio batteria accelerometro non valido [0 - 255]", true);
                return false;
            }
            Det.Mems_RisparmioBatteria = Convert.ToByte(TxtRisparmioBatteriaAccelerometro.Text);

            // Both flag words are rebuilt from zero, so bits of Det.Flags not tied to a checkbox
            // are cleared. For example, 0x0031 read from the device, with the two inhibition boxes
            // checked, is written back as 0x0030.
            ushort flags = 0;
            byte memsflags = 0;

            // Casting a null IsChecked to bool throws, so the checkboxes must not be left in the
            // indeterminate state.
            if((bool)ChkInibizioneTotale.IsChecked)
                flags |= 0x0010;
            if ((bool)ChkInibizioneMicroonda.IsChecked)
                flags |= 0x0020;
            if ((bool)ChkDoppioImpulso.IsChecked)
                flags |= 0x0040;
            if ((bool)ChkAllarmeTemperatura.IsChecked)
                flags |= 0x0800;

            if ((bool)ChkAccelerometro.IsChecked)
                memsflags |= 0x01;
            if ((bool)ChkAntirimozione.IsChecked)
                memsflags |= 0x02;
            if ((bool)ChkAccelerometroSistemaAcceso.IsChecked)
                memsflags |= 0x04;

            Det.Flags = flags;
            Det.Mems_Flags = memsflags;

            return true;
        }

        #endregion

        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod frmUsbPodData = new FrmImpostazioniUSBPod();
            frmUsbPodData.ShowDialog();

            // After the dialog is confirmed, the shown pod ID is refreshed from the connection
            // settings.
            if ((bool)frmUsbPodData.DialogResult)
            {
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }
        }

        /// <summary>
        /// Button handlers and pod events both call this, so the update goes through the
        /// dispatcher.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
                BtDisconnetti.IsEnabled = enable;
            });
        }

        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            // The upper bound of Random.Next is exclusive, so the result is 512-65534, which
            // passes the later range check.
            TxtIdPeriferica.Text = Convert.ToString(new Random().Next(512, 65535));
        }

        /// <summary>
        /// The buttons stay disabled until UsbPodCompletedDevice re-enables them with the reply.
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.Centrale.usbPod.LetturaDispositivoWlink(ClsApplication.TipoConnessione.IdSistemaWlink, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }

        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti())
                return;

            EnableButtons(false);
            // DatiCorretti has just copied the controls into Det, so GetProgramming serialises the
            // edited values.
            ClsApplication.Centrale.usbPod.ProgrammazioneDispositivoWlink(ClsApplication.TipoConnessione.IdSistemaWlink, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED, Det.GetProgramming(false));
        }

        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.Centrale.usbPod.DisconnessioneDispositivoWlink(ClsApplication.TipoConnessione.IdSistemaWlink, ClsUsbPod.UsbPodDeviceAddressed.DETECTOR_ADDRESSED);
        }


        #region USBPOD

        /// <summary>
        /// The sender is cast to UsbPodCmdData, so any other sender type throws. The buttons are
        /// re-enabled first, so they come back even when an error is reported.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object? sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            EnableButtons(true);

            var received = (ClsUsbPod.UsbPodCmdData)sender;

            if (received.Error != 0)
            {
                // The numeric error is shown as its EnumUsbPodError name, with underscores
                // replaced by spaces.
                var errore = ((ClsUsbPod.EnumUsbPodError)received.Error).ToString().Replace("_", " ");
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita [" + errore + "]", true);
                return;
            }

            // The header is processed for every successful command, not only reads.
            if (received.CommunicationHeader != null)
                SetInfoData(received.CommunicationHeader);

            // BufferReceived is loaded into Det only when the last command was 161. A missing
            // buffer is reported as a failed connection.
            if (received.LastCommand == 161)
            {
                if (received.BufferReceived == null)
                {
                    ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }

                Det.SetProgramming(received.BufferReceived);

                // Det.SetProgramming runs on the event's thread, and only the control refresh is
                // marshalled to the UI.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    SetDataFromProgramming();
                });
            }
        }

        private void UsbPod_UsbPodProgress(object? sender, EventArgs e)
        {
            // Every progress event shows the same progress title and text again.
            ClsApplication.ShowProgress("USBPod", "Trasferimento dati in corso...");
        }

        private void UsbPod_UsbPodDisconnected(object? sender, EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        private void UsbPod_UsbPodConnected(object? sender, EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        #endregion

        /// <summary>
        /// Shows only the integer part of the new value, for example 7.6 is shown as 7.
        /// </summary>
        private void SliderAccelerometro_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded)
                return;

            TxtAccelerometro.Text = ((int)e.NewValue).ToString();
        }

        private void TxtGruppi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Det == null)
                return;

            // Only the low byte of Gruppi is passed in, so 0x0103 opens the dialog with 0x03. The
            // dialog's result then replaces the whole value.
            FrmSelezioneGruppi frm = new FrmSelezioneGruppi(Convert.ToByte(Det.Gruppi & 0xff));
            frm.ShowDialog();
            if ((bool)frm.DialogResult)
            {
                Det.Gruppi = frm.Gruppi;
                TxtGruppi.Text = ClsApplication.GetGruppiString(frm.Gruppi);
            }
        }
    }
}
