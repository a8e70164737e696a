/*
 * Shows and edits a group of settings held in the shared record ClsApplication.Centrale.prog: the
 * outputs assigned to supervision, low battery, masking and tamper, two supervision flags with a
 * timeout, twelve per-output monostable flags and an output time. LoadDataFromProgramming copies
 * the record into the combo boxes, check boxes and text boxes. DatiCorretti validates the two text
 * fields and then writes every control back into the same record. While the control is loaded, it
 * reloads itself from the record each time the USB pod's completion event fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WlinkBridgeZENLELIX.Cls;

namespace WlinkBridgeZENLELIX.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgVarie.xaml
    /// </summary>
    public partial class CtlPrgVarie : UserControl
    {

        public CtlPrgVarie()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subscribing here and unsubscribing in CtlPrgVarie_Unloaded limits the handler to the
        /// time the control is on screen. Because usbPod is reached through the static
        /// ClsApplication, a handler left attached would keep reloading this control after it is
        /// gone.
        /// </summary>
        private void CtlPrgVarie_Loaded(object sender, RoutedEventArgs e)
        {
            // Attivo la gestione eventi legata a comunicazioni con periferica
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp += UsbPod_UsbPodCompletedCp;

            // Attivo la form con i dati della programmazione
            LoadDataFromProgramming();

            // Sistemo la form
            SetForm();
        }
        private void CtlPrgVarie_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disattivo la gestione eventi legata a comunicazioni con periferica
            ClsApplication.Centrale.usbPod.UsbPodCompletedCp -= UsbPod_UsbPodCompletedCp;
        }

        private void SetForm()
        {
        }

        private void LoadDataFromProgramming()
        {
            // Each combo box index is the output number stored in the record, so the item order in
            // the XAML must match that numbering.
            ComboOutSupervisione.SelectedIndex = ClsApplication.Centrale.prog.UscitaSupervisione;
            ComboOutBatteriaBassa.SelectedIndex = ClsApplication.Centrale.prog.UscitaBatterie;
            ComboOutMascheramento.SelectedIndex = ClsApplication.Centrale.prog.UscitaMascheramento;
            ComboOutTamper.SelectedIndex = ClsApplication.Centrale.prog.UscitaTamper;

            // Bit 0 drives ChkSupervisioneRilevatori and bit 1 drives ChkSupervisioneSirene. Any
            // other bit set in the record is not shown here and is dropped when DatiCorretti
            // rebuilds the value from zero.
            ChkSupervisioneRilevatori.IsChecked = (ClsApplication.Centrale.prog.FlagsSupervisione & 0x01) != 0;
            ChkSupervisioneSirene.IsChecked = (ClsApplication.Centrale.prog.FlagsSupervisione & 0x02) != 0;
            TxtTimeoutSupervisioni.Text = ClsApplication.Centrale.prog.TimeoutSupervisione.ToString() ;

            // Output n uses bit n-1: output 1 is 0x0001, output 9 is 0x0100 and output 12 is
            // 0x0800. A stored value of 0x0105 therefore checks outputs 1, 3 and 9.
            ChkOut1Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0001) != 0;
            ChkOut2Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0002) != 0;
            ChkOut3Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0004) != 0;
            ChkOut4Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0008) != 0;
            ChkOut5Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0010) != 0;
            ChkOut6Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0020) != 0;
            ChkOut7Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0040) != 0;
            ChkOut8Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0080) != 0;
            ChkOut9Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0100) != 0;
            ChkOut10Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0200) != 0;
            ChkOut11Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0400) != 0;
            ChkOut12Mono.IsChecked = (ClsApplication.Centrale.prog.FlagsMonostableOutputs & 0x0800) != 0;

            TxtTempoUscite.Text = Convert.ToString(ClsApplication.Centrale.prog.TempoUscite);

        }

        /// <summary>
        /// Lets code outside the control refresh it from the record; the device event handler also
        /// goes through here.
        /// </summary>
        public void ReloadData()
        {
            LoadDataFromProgramming();
            SetForm();
        }

        /// <summary>
        /// Verifica della correttezza dei dati inseriti
        /// </summary>
        /// <returns></returns>
        public bool DatiCorretti()
        {
            // Both texts are parsed before anything is written. If either is invalid, the method
            // returns false and the record is left exactly as it was.
            if (!byte.TryParse(TxtTimeoutSupervisioni.Text, out byte timeoutSupervisione) ||
                !byte.TryParse(TxtTempoUscite.Text, out byte tempoUscite))
            {
                ClsApplication.ShowMessage("Timeout supervisioni o tempo uscite non valido [0 - 255]", false);
                return false;
            }

            // From here on, the record is overwritten field by field from the controls. For
            // example, selecting the third item of a combo box stores 2.
            ClsApplication.Centrale.prog.UscitaSupervisione = Convert.ToByte(ComboOutSupervisione.SelectedIndex);
            ClsApplication.Centrale.prog.UscitaBatterie = Convert.ToByte(ComboOutBatteriaBassa.SelectedIndex);
            ClsApplication.Centrale.prog.UscitaMascheramento = Convert.ToByte(ComboOutMascheramento.SelectedIndex);
            ClsApplication.Centrale.prog.UscitaTamper = Convert.ToByte(ComboOutTamper.SelectedIndex);

            // Starting from zero before OR-ing in the checked bits lets an unchecked box clear a
            // bit that was set earlier. With both boxes checked, the value becomes 0x03.
            ClsApplication.Centrale.prog.FlagsSupervisione = 0;
            if (ChkSupervisioneRilevatori.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsSupervisione |= 0x01;
            }
            if (ChkSupervisioneSirene.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsSupervisione |= 0x02;
            }
            // byte.TryParse above accepts only a whole number from 0 to 255 written in the current
            // culture.
            ClsApplication.Centrale.prog.TimeoutSupervisione = timeoutSupervisione;

            // The same rebuild is applied to the twelve outputs. Checking only outputs 2 and 4
            // gives 0x0002 | 0x0008 = 0x000A.
            ClsApplication.Centrale.prog.FlagsMonostableOutputs = 0;
            if (ChkOut1Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0001;
            }
            if (ChkOut2Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0002;
            }
            if (ChkOut3Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0004;
            }
            if (ChkOut4Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0008;
            }
            if (ChkOut5Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0010;
            }
            if (ChkOut6Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0020;
            }
            if (ChkOut7Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0040;
            }
            if (ChkOut8Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0080;
            }
            if (ChkOut9Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0100;
            }
            if (ChkOut10Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0200;
            }
            if (ChkOut11Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0400;
            }
            if (ChkOut12Mono.IsChecked.Value == true)
            {
                ClsApplication.Centrale.prog.FlagsMonostableOutputs |= 0x0800;
            }

            ClsApplication.Centrale.prog.TempoUscite = tempoUscite;


            // True tells the caller that the record now holds the values on screen.
            return true;
        }




        #region Gestione eventi periferica

        /// <summary>
        /// The event may be raised off the UI thread, so the reload is marshalled through the
        /// application Dispatcher. Invoke waits until the controls have been refilled before the
        /// handler returns.
        /// </summary>
        private void UsbPod_UsbPodCompletedCp(object? sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ReloadData();
            });
        }

        #endregion
    }
}
