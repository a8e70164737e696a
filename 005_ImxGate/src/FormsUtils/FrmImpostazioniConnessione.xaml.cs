/*
 * Edits the connection settings held in ClsApplication.TipoConnessione: connection type, user
 * code, Wlink system ID, host, port, cloud UID and password, and the USB pod old-version flag.
 * Window_Loaded copies the stored values into the controls and subscribes to the USB pod proxy
 * events. Only then does it set FormLoaded, so the radio-button handlers ignore the Checked events
 * raised during loading. The read-proxy button starts a proxy read whose completion or error
 * event, handled here, fills the user-code box. Confirm validates the port and Wlink ID, writes
 * the settings back, copies part of them into Centrale.head, saves the last user code and closes
 * with DialogResult true.
 */
using ImxGate.Cls;
using System;
using System.Windows;
using System.Windows.Controls;
using ImxGate;

namespace ImxGate.FormsUtils
{
    /// <summary>
    ///     Interaction logic for FrmImpostazioniConnessione.xaml
    /// </summary>
    public partial class FrmImpostazioniConnessione : Window
    {
        /// <summary>
        /// Application settings instance; only LastCode is written, at confirm, and Save persists
        /// it.
        /// </summary>
        private Properties.Settings set = new Properties.Settings();
        private bool FormLoaded = false;

        /// <summary>
        /// ORed into the proxy value read from the pod, which sets its top three bits before the
        /// result is shown as the user code.
        /// </summary>
        private uint CODE_PROXY_MASK = 0xE0000000;

        /// <summary>
        /// Paired by index with WlinkCodes: combo item ii shows WlinkLetter[ii] plus
        /// WlinkCodes[ii], so both arrays must stay the same length and order.
        /// </summary>
        private string[] WlinkLetter = new string[26] {
            "A - ",
            "B - ",
            "C - ",
            "D - ",
            "E - ",
            "F - ",
            "G - ",
            "H - ",
            "I - ",
            "J - ",
            "K - ",
            "L - ",
            "M - ",
            "N - ",
            "O - ",
            "P - ",
            "Q - ",
            "R - ",
            "S - ",
            "T - ",
            "U - ",
            "V - ",
            "W - ",
            "X - ",
            "Y - ",
            "Z - " };
        private ushort[] WlinkCodes = new ushort[] {
            6795,
            23706,
            11342,
            56089,
            27879,
            10174,
            31901,
            25644,
            19427,
            23969,
            27469,
            40097,
            32207,
            28332,
            37582,
            46056,
            51690,
            11706,
            52827,
            34287,
            28138,
            43190,
            45763,
            50391,
            55473,
            23976 };

        /// <summary>
        /// Style LbProxy has before any result is shown, kept so a new read can undo the danger or
        /// success style left by the previous result.
        /// </summary>
        private Style LbProxyBaseStyle;
        public FrmImpostazioniConnessione()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked raises the Checked handlers, which return early because FormLoaded
            // is still false; SetForm is called explicitly below instead.
            RbWired.IsChecked = ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.WIRED;
            RbRadioWlink.IsChecked = ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.RADIO_WLINK;
            RbIP.IsChecked = ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.TCP_IP;
            RbZENLELIXCloud.IsChecked = ClsApplication.TipoConnessione.TipoConnessione == ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD;

            Loadcombo();
            SetForm();
            SetData();

            // Subscribed here and removed in Window_Closing, so the shared usbPod object stops
            // calling into this window once it closes.
            ClsApplication.Centrale.usbPod.UsbPodProxyCompleted += new EventHandler(UsbPod_UsbPodProxyCompleted);
            ClsApplication.Centrale.usbPod.UsbPodProxyError += new EventHandler(UsbPod_UsbPodProxyError);

            LbProxyBaseStyle = LbProxy.Style;
            ProgressProxy.Visibility = Visibility.Hidden;
            LbProxy.Visibility = Visibility.Hidden;

            FormLoaded = true;
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A new delegate for the same method on the same instance compares equal to the one
            // added at load, so -= removes that handler.
            ClsApplication.Centrale.usbPod.UsbPodProxyCompleted -= new EventHandler(UsbPod_UsbPodProxyCompleted);
            ClsApplication.Centrale.usbPod.UsbPodProxyError -= new EventHandler(UsbPod_UsbPodProxyError);
        }
        private void Loadcombo()
        {
            ComboIdWlink.IsEnabled = RbRadioWlink.IsChecked == true;
            // Cleared so combo indexes match WlinkCodes indexes, which SetComboWlinkId and
            // BtConferma_Click rely on.
            ComboIdWlink.Items.Clear();

            for (int ii = 0; ii < WlinkCodes.Length; ii++)
            {
                ComboBoxItem comboitem = new ComboBoxItem();
                comboitem.Content = new Label() { Content = WlinkLetter[ii] + Convert.ToString(WlinkCodes[ii]) };

                ComboIdWlink.Items.Add(comboitem);
            }
        }
        private void SetForm()
        {
            // Enables each input only while its connection type is checked; the user code box and
            // the old-mode check box are not touched here.
            ComboIdWlink.IsEnabled = RbRadioWlink.IsChecked == true;
            TxtHostname.IsEnabled = RbIP.IsChecked == true;
            TxtPort.IsEnabled = RbIP.IsChecked == true;
            TxtUID.IsEnabled = RbZENLELIXCloud.IsChecked == true;
            TxtPassword.IsEnabled = RbZENLELIXCloud.IsChecked == true;
        }
        /// <summary>
        /// Selects the item whose code equals Value; for example the third code in the table gives
        /// index 2. A value outside the table, such as 5000, clears the selection and shows "5000"
        /// as combo text, which BtConferma_Click later reads back.
        /// </summary>
        private void SetComboWlinkId(ushort Value)
        {
            int idx = -1;
            for (int ii = 0; ii < WlinkCodes.Length; ii++)
            {
                if (WlinkCodes[ii] == Value)
                {
                    idx = ii;
                    break;
                }
            }

            if (idx != -1)
            {
                ComboIdWlink.SelectedIndex = idx;
            }
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }
        private void SetData()
        {
            TxtCodiceUtente.Password = ClsApplication.TipoConnessione.CodiceUtente;

            SetComboWlinkId(ClsApplication.TipoConnessione.IdSistemaWlink);

            TxtHostname.Text = ClsApplication.TipoConnessione.Hostname;
            TxtPort.Text = Convert.ToString(ClsApplication.TipoConnessione.Port);

            TxtUID.Text = ClsApplication.TipoConnessione.UID;
            // Every NUL character is removed from the stored password before it is shown.
            TxtPassword.Text = ClsApplication.TipoConnessione.UIDPassword.Replace("\0", "");

            ChkPodOldMode.IsChecked = ClsApplication.TipoConnessione.UsbPodOldVersionMode;
        }

        private void BtConferma_Click(object sender, RoutedEventArgs e)
        {
            ushort port;
            // TryParse fails on empty text, non-digits or values above 65535, so the message is
            // shown and the method returns with nothing stored.
            if (!ushort.TryParse(TxtPort.Text, out port))
            {
                ClsApplication.ShowMessage("Porta non valida [0 - 65535]", false);
                return;
            }

            // The four tests are independent. If no button is checked the stored type is left
            // unchanged, and if several were checked the last matching test would win.
            if(RbWired.IsChecked == true)
            {
                ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.WIRED;
            }
            if(RbRadioWlink.IsChecked == true)
            {
                ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.RADIO_WLINK;
            }
            if(RbIP.IsChecked == true)
            {
                ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.TCP_IP;
            }
            if (RbZENLELIXCloud.IsChecked == true)
            {
                ClsApplication.TipoConnessione.TipoConnessione = ClsApplication.EnumTipoConnessione.ZENLELIX_CLOUD;
            }

            ClsApplication.TipoConnessione.CodiceUtente = TxtCodiceUtente.Password;
            ClsApplication.TipoConnessione.Hostname = TxtHostname.Text;
            // The port text was parsed above as a number from 0 to 65535 before any value was
            // written.
            ClsApplication.TipoConnessione.Port = port;

            ClsApplication.TipoConnessione.UID = TxtUID.Text;
            // The password is stored trimmed, while the head's CheckPassword below is built from
            // the untrimmed text.
            ClsApplication.TipoConnessione.UIDPassword = TxtPassword.Text.Trim();

            ClsApplication.TipoConnessione.UsbPodOldVersionMode = ChkPodOldMode.IsChecked == true;

            // With no item selected the typed text is used; it must pass CheckValueLimits with
            // 0–65535 before Convert.ToUInt16 is called, and on failure the dialog stays open.
            if (ComboIdWlink.SelectedIndex == -1)
            {
                if(ClsApplication.CheckValueLimits(ComboIdWlink.Text , 0, 65535))
                {
                    ClsApplication.TipoConnessione.IdSistemaWlink = Convert.ToUInt16(ComboIdWlink.Text);
                }
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [0 - 65535]", false);
                    return;
                }
            }
            else
            {
                ClsApplication.TipoConnessione.IdSistemaWlink = WlinkCodes[ComboIdWlink.SelectedIndex];
            }

            

            // ConnectionType and IpConnection are copied to head only when the hostname is an IP
            // address, otherwise those head fields keep their previous values; port, radio ID and
            // password are copied in every case.
            if (ClsApplication.IsIPAddress(ClsApplication.TipoConnessione.Hostname))
            {
                ClsApplication.Centrale.head.ConnectionType = (byte)ClsApplication.TipoConnessione.TipoConnessione;
                ClsApplication.Centrale.head.IpConnection = ClsApplication.GetIpValue(ClsApplication.TipoConnessione.Hostname);
            }
            ClsApplication.Centrale.head.PortConnection = ClsApplication.TipoConnessione.Port;
            ClsApplication.Centrale.head.RadioId = ClsApplication.TipoConnessione.IdSistemaWlink;
            // The password text is passed to AdjustStringLength with length 26 and the result is
            // encoded as ASCII bytes.
            ClsApplication.Centrale.head.CheckPassword = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(TxtPassword.Text, 26, true));

            // Only the user code is persisted through application settings; the other values live
            // in ClsApplication.TipoConnessione.
            set.LastCode = TxtCodiceUtente.Password;
            set.Save();

            this.DialogResult = true;
            this.Close();
        }

        private void RbWired_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores the Checked events raised while Window_Loaded sets the radio buttons.
            if (!FormLoaded)
            {
                return;
            }
            SetForm();
        }
        private void RbRadioWlink_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded)
            {
                return;
            }
            SetForm();
        }

        private void RbIP_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded)
            {
                return;
            }
            SetForm();
        }

        private void RbZENLELIXCloud_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormLoaded)
            {
                return;
            }
            SetForm();
        }

        private void BtAnnulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void BtReadProxy_Click(object sender, RoutedEventArgs e)
        {
            // Shows progress and disables the button until one of the two proxy event handlers
            // below re-enables it, so a new read cannot be started while one is pending.
            ProgressProxy.Visibility = Visibility.Visible;
            LbProxy.Visibility = Visibility.Visible;
            LbProxy.Content = "Lettura proxy...";
            LbProxy.Style = LbProxyBaseStyle;
            BtReadProxy.IsEnabled = false;

            ClsApplication.Centrale.usbPod.LetturaProxy();
        }

        private void UsbPod_UsbPodProxyError(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs the control updates on the UI thread, whichever thread raises
            // the pod event; on error the user code box is cleared.
            Application.Current.Dispatcher.Invoke(
            new Action(() =>
            {
                TxtCodiceUtente.Password = "";
                BtReadProxy.IsEnabled = true;

                ProgressProxy.Visibility = Visibility.Hidden;
                LbProxy.Visibility = Visibility.Visible;
                LbProxy.Content = "Errore proxy";
                LbProxy.Style = (Style)FindResource("LabelDanger");
            }));
        }

        private void UsbPod_UsbPodProxyCompleted(object sender, EventArgs e)
        {
            // Computed before marshalling to the UI thread. For example, a read value of 5 becomes
            // 0xE0000005, shown as 3758096389.
            uint Codice = ClsApplication.Centrale.usbPod.UsbPodData.ProxyRead | CODE_PROXY_MASK;

            Application.Current.Dispatcher.Invoke(
            new Action(() =>
            {
                TxtCodiceUtente.Password = Convert.ToString(Codice);
                BtReadProxy.IsEnabled = true;
                ProgressProxy.Visibility = Visibility.Hidden;
                LbProxy.Visibility = Visibility.Visible;
                LbProxy.Content = "Proxy OK";
                LbProxy.Style = (Style)FindResource("LabelSuccess");
            }));
        }
    }
}
