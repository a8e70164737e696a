/*
 * A dialog that collects a uint code, either typed as a decimal number or read as a proxy through
 * the shared USB pod. Window_Loaded subscribes to the pod's proxy completed and error events, and
 * Window_Closing unsubscribes from both. Choosing the proxy radio button starts a read. On
 * completion the code goes into Codice and is shown in hex in the text box, while an error resets
 * Codice to the sentinel. Saving validates the input or falls back to the text, then closes with
 * DialogResult true so the caller can read Codice and IsProxy.
 */
using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ImxGate.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmImpostaCodice.xaml
    /// </summary>
    public partial class FrmImpostaCodice : System.Windows.Window
    {
        bool formLoaded = false;
        public bool IsProxy { get => RbProxy.IsChecked == true; }
        /// <summary>
        /// Starts at the all-ones sentinel that equals NO_CODE, meaning no code has been set yet.
        /// </summary>
        public uint Codice = 0xFFFF_FFFF;
        private uint NO_CODE = 0xFFFF_FFFF;
        private Style LbProxyBaseStyle;

        public FrmImpostaCodice()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.usbPod.UsbPodProxyCompleted += UsbPod_UsbPodProxyCompleted;
            ClsApplication.Centrale.usbPod.UsbPodProxyError += UsbPod_UsbPodProxyError;
            // The label's original style is kept so each new read can restore it after a success
            // or danger style was applied.
            LbProxyBaseStyle = LbProxy.Style;
            ProgressProxy.Visibility = Visibility.Hidden;
            LbProxy.Visibility = Visibility.Hidden;
            formLoaded = true;
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ClsApplication.Centrale.usbPod.UsbPodProxyCompleted -= UsbPod_UsbPodProxyCompleted;
            ClsApplication.Centrale.usbPod.UsbPodProxyError -= UsbPod_UsbPodProxyError;
        }

        private void RbNumerico_Checked(object sender, RoutedEventArgs e)
        {
            // A Checked event raised before Window_Loaded, for example from IsChecked set in the
            // XAML, is ignored so it neither touches the controls nor starts a read.
            if (!formLoaded) return;
            BtReadProxy.IsEnabled = false;
            TxtCodiceNumerico.IsEnabled = true;
            ProgressProxy.Visibility = Visibility.Hidden;
            LbProxy.Visibility = Visibility.Hidden;
        }
        private void RbProxy_Checked(object sender, RoutedEventArgs e)
        {
            if (!formLoaded) return;
            BtReadProxy.IsEnabled = true;
            // Selecting proxy mode starts a read at once, and the handler ignores its null
            // arguments.
            BtReadProxy_Click(null, null);
        }
        private void BtReadProxy_Click(object sender, RoutedEventArgs e)
        {
            ProgressProxy.Visibility = Visibility.Visible;
            LbProxy.Visibility = Visibility.Visible;
            LbProxy.Content = "Lettura proxy...";
            LbProxy.Style = LbProxyBaseStyle;
            // Stays disabled until the completed or error handler re-enables it, so reads cannot
            // overlap.
            BtReadProxy.IsEnabled = false;
            ClsApplication.Centrale.usbPod.LetturaProxy();
        }
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (RbNumerico.IsChecked == true)
            {
                // Accepts 0 to 99999999 and otherwise returns, leaving the dialog open.
                if (!ClsApplication.CheckValueLimits(TxtCodiceNumerico.Text, 0, 99999999)) return;
                else Codice = ClsApplication.GetCodiceFromString(TxtCodiceNumerico.Text);
            }
            else
            {
                // With no proxy read stored, the text is parsed as hex, so "0000ABCD" gives four
                // bytes converted from offset 0.
                if (Codice == NO_CODE) Codice = iMX.Utils.BytesToUInt32(Convert.FromHexString(TxtCodiceNumerico.Text), 0);
            }
            this.DialogResult = true;
            this.Close();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void UsbPod_UsbPodProxyError(object sender, EventArgs e)
        {
            Codice = NO_CODE;
            // The pod events may arrive off the UI thread, so control updates go through the
            // dispatcher.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                BtReadProxy.IsEnabled = true;
                ProgressProxy.Visibility = Visibility.Hidden;
                LbProxy.Visibility = Visibility.Visible;
                LbProxy.Content = "Errore proxy";
                LbProxy.Style = (Style)FindResource(HandyControl.Tools.ResourceToken.LabelDanger);
            });
        }

        private void UsbPod_UsbPodProxyCompleted(object sender, EventArgs e)
        {
            Codice = ClsApplication.Centrale.usbPod.UsbPodData.ProxyRead;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Shown as hex from the same byte conversion, so saving can parse this text back
                // with FromHexString.
                TxtCodiceNumerico.Text = Convert.ToHexString(iMX.Utils.UInt32ToBytes(Codice));
                BtReadProxy.IsEnabled = true;
                ProgressProxy.Visibility = Visibility.Hidden;
                LbProxy.Visibility = Visibility.Visible;
                LbProxy.Content = "Lettura proxy completata";
                LbProxy.Style = (Style)FindResource(HandyControl.Tools.ResourceToken.LabelSuccess);
            });
        }


    }
}
