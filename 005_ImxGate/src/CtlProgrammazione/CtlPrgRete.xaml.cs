/*
 * Shows and edits the panel's network programming held in Centrale.prog: host name and server
 * port, IP addressing, Ethernet and WiFi, cloud and push options, SMTP e-mail, NTP time zone,
 * LANCOM contact-ID receivers and the Micrologic server. On Loaded the time-zone combo is filled,
 * LoadDataFromProgramming decodes byte arrays and a packed flags word into the controls, and
 * SetForm enables or disables controls from the checkbox and radio state. The checkbox, radio,
 * text and combo change handlers return at once until FormLoaded is true; after that they rerun
 * SetForm, and most of them set DataChanged. DatiCorretti validates the controls in a fixed order
 * and writes each accepted value back into Centrale.prog, stopping with a message at the first
 * invalid field. The e-mail and LANCOM grids are edited through separate dialogs and are then
 * rebuilt from Centrale.prog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using ImxGate.Cls;

using static ImxGate.Cls.ClsApplication;
using static ImxGate.FormsUtils.FrmContattoEmail;

namespace ImxGate.CtlProgrammazione
{
    /// <summary>
    /// Logica di interazione per CtlPrgRete.xaml
    /// </summary>
    public partial class CtlPrgRete : UserControl
    {
        /// <summary>
        /// Stays false while the controls are being filled from the programming, so the Checked,
        /// Unchecked and TextChanged events raised by those assignments neither rerun SetForm nor
        /// set DataChanged. It becomes true only at the end of UserControl_Loaded.
        /// </summary>
        bool FormLoaded = false;
        /// <summary>
        /// Set by the change handlers once the form is loaded. DatiCorretti reads it and clears it,
        /// together with ClsApplication.SendProgrammingNoRestart.
        /// </summary>
        bool DataChanged = false;

        /// <summary>
        /// Holds 25 entries, one per whole-hour offset from -12 to +12. The combo index is the
        /// offset plus 12, so index 0 is GMT - 12, index 12 is GMT + 0 and index 24 is GMT + 12.
        /// </summary>
        string[] GmtTimes = new string[]
        {
            "GMT - 12 - International Date Line West (IDLW)",
            "GMT - 11 - Nome Time (NT)",
            "GMT - 10 - Hawaii Standard Time (HST)",
            "GMT - 9 - Alaska Standard Time (AKST)",
            "GMT - 8 - Pacific Standard Time (PST)",
            "GMT - 7 - Mountain Standard Time (MST)",
            "GMT - 6 - Central Standard Time (CST)",
            "GMT - 5 - Eastern Standard Time (EST)",
            "GMT - 4 - Atlantic Standard Time (AST)",
            "GMT - 3 - Argentina Time (ART)",
            "GMT - 2 - Azores Time (AT)",
            "GMT - 1 - West Africa Time (WAT)",
            "GMT + 0 - Greenwich Mean Time (GMT)",
            "GMT + 1 - Central European Time (CET)",
            "GMT + 2 - Eastern Europe Time (EET)",
            "GMT + 3 - Moscow Time (MSK)",
            "GMT + 4 - Armenia Time (AMT)",
            "GMT + 5 - Pakistan Standard Time (PKT)",
            "GMT + 6 - Omsk Time (OMSK)",
            "GMT + 7 - Kranoyask Time (KRAT)",
            "GMT + 8 - China Standard Time (CST)",
            "GMT + 9 - Japan Standard Time (JST)",
            "GMT + 10 - Eastern Australia Standard Time (AEST)",
            "GMT + 11 - Sakhalin Time (SAKT)",
            "GMT + 12 - New Zealand Standard Time (NZST)"
        };

        /// <summary>
        /// Rebuilt by CaricaIndirizziEmail on every load; it is the ItemsSource of GridEmail, with
        /// one entry per e-mail slot.
        /// </summary>
        List<ClsApplication.ClsEmailContacts> lstIndirizzi = new List<ClsEmailContacts>();
        /// <summary>
        /// Rebuilt by CaricaLancom on every load; it is the ItemsSource of GridContactId, with one
        /// entry per LANCOM receiver.
        /// </summary>
        List<ClsApplication.ClsContactId> lstLancom = new List<ClsContactId>();

        /// <summary>
        /// Only builds the XAML tree. Data is loaded in UserControl_Loaded, not here.
        /// </summary>
        public CtlPrgRete()
        {
            InitializeComponent();

        }

        #region GESTIONE FORM

        // Load form
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Aggiungo eventi di help
            ClsLiveHelp.AddHelpEventMouseUp(this);

            // Riempio la combo box con i valori
            FillCombobox();

            // Carico i dati
            LoadDataFromProgramming();

            // Apllico i controlli
            SetForm(true);

            // Abilito gli eventi sulla form
            FormLoaded = true;
        }

        // Quando lo user control viene scollegato
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Rimuovo gli eventi di help
            ClsLiveHelp.RemoveHelpEventMouseUp(this);
        }

        // Riempimento combobox
        void FillCombobox()
        {
            //pulisco la combo
            ComboGMT.Items.Clear();

            // Riempo la combo
            foreach (var value in GmtTimes)
            {
                // The combo index of each string equals its array position, and
                // LoadDataFromProgramming and DatiCorretti rely on that to convert to and from
                // PrgGmtTime.
                ComboGMT.Items.Add(value);
            }
        }

        // Reload dati
        public void ReloadData()
        {
            // Carico dati
            LoadDataFromProgramming();

            // Elaboro
            SetForm(false);
        }

        // Carico i dati da programmazione
        void LoadDataFromProgramming()
        {

            // Any exception inside the block stops the loading at that point and is only written
            // to the log, so the controls after the failing line keep their previous contents.
            try

            {
                // Carico Hostname
                TxtHostname.Text = System.Text.Encoding.ASCII.GetString(Centrale.prog.PrgTcpIpHostName).Trim().Replace("\0", "");
                // The numeric fields are shown as plain decimal text; DatiCorretti parses them
                // back after a range check.
                TxtPort.Text = Convert.ToString(Centrale.prog.PrgTcpIpServerPort);

                // Flags TCP/IP
                RbDhcp.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 0)) != 0;
                // The two radio buttons mirror bit 0 of PrgTcpIpFlags: bit set means DHCP, bit
                // clear means static IP.
                RbIpStatico.IsChecked = !RbDhcp.IsChecked;
                ChkZenleLixCloud.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 1)) != 0;
                ChkAbilitaEthernet.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 2)) != 0;
                ChkNotifichePush.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 6)) != 0;
                ChkNotificheAllarmi.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 7)) != 0;
                ChkNotificheStatoSistema.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 8)) != 0;
                ChkNotificheTecniche.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 9)) != 0;
                // WiFi is shown as enabled only when its bit 10 is set and Ethernet is not
                // checked. So a word with both bit 2 and bit 10 set loads as Ethernet only, which
                // keeps the two options mutually exclusive in the UI.
                ChkAbilitaWifi.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 10)) != 0 && ChkAbilitaEthernet.IsChecked == false;
                ChkRestartTcp.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 11)) != 0;
                // The four address bytes are read as a little-endian 32-bit value, and GetIpString
                // turns that value into the text shown. DatiCorretti uses the same byte order when
                // it writes the value back.
                TxtIP.Text = ClsApplication.GetIpString(iMX.Utils.BytesToUInt32(Centrale.prog.PrgTcpIpAddress, 0, iMX.TypeEndian.LITTLE_ENDIAN));
                TxtPort.Text = Convert.ToString(Centrale.prog.PrgTcpIpServerPort);

                TxtSubnet.Text = ClsApplication.GetIpString(iMX.Utils.BytesToUInt32(Centrale.prog.PrgTcpIpSubNetMask, 0, iMX.TypeEndian.LITTLE_ENDIAN));

                TxtGateway.Text = ClsApplication.GetIpString(iMX.Utils.BytesToUInt32(Centrale.prog.PrgTcpIpDefaultGateway, 0, iMX.TypeEndian.LITTLE_ENDIAN));

                TxtDns1.Text = ClsApplication.GetIpString(iMX.Utils.BytesToUInt32(Centrale.prog.PrgTcpIpPrimaryDns, 0, iMX.TypeEndian.LITTLE_ENDIAN));

                TxtDns2.Text = ClsApplication.GetIpString(iMX.Utils.BytesToUInt32(Centrale.prog.PrgTcpIpSecondaryDns, 0, iMX.TypeEndian.LITTLE_ENDIAN));

                // WiFi
                TxtWiFiSSID.Text = System.Text.Encoding.ASCII.GetString(Centrale.prog.PrgWiFiSsid).Trim().Replace("\0", "");

                // The password goes into a PasswordBox, so it is set through Password instead of
                // Text.
                TxtWiFiPassword.Password = System.Text.Encoding.ASCII.GetString(Centrale.prog.PrgWiFiPw).Trim().Replace("\0", "");

                TxtWifiPrivateSSID.Text = System.Text.Encoding.ASCII.GetString(Centrale.prog.PrgZenlelixWiFiSsid).Trim().Replace("\0", "");

                TxtWifiPrivatePassword.Text = System.Text.Encoding.ASCII.GetString(Centrale.prog.PrgZenlelixWiFiPw).Trim().Replace("\0", "");

                // The private access-point address is decoded like the other IP fields: four
                // little-endian bytes turned into text by GetIpString.
                TxtWifiPrivateIP.Text = ClsApplication.GetIpString(iMX.Utils.BytesToUInt32(Centrale.prog.PrgZenlelixApAddress, 0, iMX.TypeEndian.LITTLE_ENDIAN));

                // The stored channel byte is used directly as the combo index, and DatiCorretti
                // writes SelectedIndex back the same way, so the combo items must stay in channel
                // order.
                ComboWifiCh.SelectedIndex = Centrale.prog.PrgZenlelixApChannel;

                // Keep-alive ed ecc
                TxtKeepAlive.Text = Convert.ToString(Centrale.prog.LanCloudKeepAlive);

                // SMTP
                TxtSmtpServer.Text = System.Text.Encoding.ASCII.GetString(Centrale.prog.PrgSmtpServer).Trim().Replace("\0", "");

                // The SMTP settings share PrgTcpIpFlags with the network options. Bits 3, 4 and 5
                // hold authentication, GPRS and GPRS SSL.
                TxtSmtpPort.Text = Convert.ToString(Centrale.prog.PrgSmtpPort);

                TxtSmtpUsername.Text = System.Text.Encoding.ASCII.GetString(Centrale.prog.PrgSmtpUser).Trim().Replace("\0", "");

                TxtSmtpPassword.Password = System.Text.Encoding.ASCII.GetString(Centrale.prog.PrgSmtpPassword).Trim().Replace("\0", "");

                TxtSmtpSender.Text = System.Text.Encoding.ASCII.GetString(Centrale.prog.PrgSmtpSender).Trim().Replace("\0", "");

                // Bit 3 of the shared flags word controls whether SetForm enables the user name
                // and password fields.
                ChkSmtpAuth.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 3)) != 0;
                ChkSmtpGprs.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 4)) != 0;
                ChkSmtpGprsSSL.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 5)) != 0;

                // Carico la griglia degli indirizzi email
                CaricaIndirizziEmail();

                // NTP
                ChkNtp.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 12)) != 0;
                TxtNtpServer.Text = System.Text.Encoding.ASCII.GetString(Centrale.prog.PrgNtpServer).Trim().Replace("\0", "");
                // Stored as a signed offset from GMT. For example, PrgGmtTime = -5 gives index 7,
                // "GMT - 5 - Eastern Standard Time".
                ComboGMT.SelectedIndex = Centrale.prog.PrgGmtTime + 12;

                // LANCOM
                CaricaLancom();
                // The LANCOM settings use their own PrgLancom_flags word: bit 1 is the
                // communicator and bit 0 is the backup, the reverse of the order in which the
                // checkboxes appear.
                TxtLancomInterval.Text = Convert.ToString(Centrale.prog.PrgLancom_periodic_test);
                ChkLancomCommunicator.IsChecked = (Centrale.prog.PrgLancom_flags & (1 << 1)) != 0;
                ChkLancomCommunicatorBackup.IsChecked = (Centrale.prog.PrgLancom_flags & (1 << 0)) != 0;

                // MICROLOGIC
                ChkAbilitaMLogic.IsChecked = (Centrale.prog.PrgTcpIpFlags & (1 << 13)) != 0;
                // Unlike the other strings, NUL bytes are first replaced by spaces and then
                // trimmed away, so interior NULs become spaces.
                TxtMlServer.Text = iMX.Utils.BytesToString(Centrale.prog.PrgMlogicServer).Replace('\0', ' ').Trim();
                TxtMlPort.Text = Convert.ToString(Centrale.prog.PrgMlogicPort);


            }
            catch (Exception ex)
            {
                // The error is logged with the class and method name and the exception message.
                SaveLogsFile("CtlPrgRete", "LoadDataFromProgramming", "-", ex.Message, false);
            }
        }

        // Carico dati indirizzi email
        void CaricaIndirizziEmail()
        {
            // Elimino il contenuto
            lstIndirizzi = new List<ClsEmailContacts>();

            // Copio i dati
            for (int i = 0; i < 8; i++)
            {
                // Each slot gets its position 0 to 7 as Indice and a copy of row i of the 8 × 64
                // PrgSmtpEmails byte matrix.
                ClsEmailContacts c = new ClsEmailContacts();
                c.Indice = i;
                for (int j = 0; j < 64; j++)
                {
                    c.Indirizzo[j] = Centrale.prog.PrgSmtpEmails[i, j];
                }
                // PrgSmtpMotiviInvio holds one event mask per address, in the same slot order.
                c.Eventi = Centrale.prog.PrgSmtpMotiviInvio[i];
                lstIndirizzi.Add(c);
            }

            // A new list is assigned and Items.Refresh is called, so the grid redraws rows that a
            // dialog has changed in Centrale.prog.
            GridEmail.ItemsSource = lstIndirizzi;
            GridEmail.DataContext = lstIndirizzi;
            GridEmail.Items.Refresh();
        }

        // Carico Lancom
        void CaricaLancom()
        {
            // Elimino il contenuto
            lstLancom = new List<ClsContactId>();

            // Copio i dati
            for (int i = 0; i < 4; i++)
            {
                // Each of the 4 receivers is copied from row i of the per-receiver arrays: a
                // 64-byte server name, a port, a protocol, a 6-byte contact id, an event mask and
                // a flags value.
                ClsContactId c = new ClsContactId();
                c.Index = i;
                for (int j = 0; j < 64; j++)
                {
                    c.LancomServer[j] = Centrale.prog.PrgLancom_server[i, j];
                }
                c.Porta = Centrale.prog.PrgLancom_port[i];
                c.Protocol = Centrale.prog.PrgLancom_protocol[i];
                for (int j = 0; j < 6; j++)
                {
                    c.IdContact[j] = Centrale.prog.PrgLancom_id_contact[i, j];
                }
                c.Events = Centrale.prog.PrgLancom_events[i];
                c.Flags = Centrale.prog.PrgLancom_server_flags[i];
                lstLancom.Add(c);
            }

            // Rebinding to the new list and refreshing makes the grid show the values read back
            // from Centrale.prog.
            GridContactId.ItemsSource = lstLancom;
            GridContactId.Items.Refresh();
        }

        // Gestione controlli form
        void SetForm(bool SkipFormLoadedControl = false)
        {
            // Runs only once the form is loaded, or when the caller passes true.
            // UserControl_Loaded passes true because FormLoaded is still false at that point.
            // ReloadData passes false, so it only takes effect after the first load.
            if (!(FormLoaded || SkipFormLoadedControl))
            {
                return;
            }

            // Abilito in funzione del radio button dhcp
            TxtIP.IsEnabled = RbIpStatico.IsChecked == true && (ChkAbilitaEthernet.IsChecked == true || ChkAbilitaWifi.IsChecked == true);
            // The five addressing fields are editable only with static IP and an active interface.
            // With DHCP selected, or with neither Ethernet nor WiFi checked, they are greyed out
            // but keep their text, and DatiCorretti still writes them.
            TxtGateway.IsEnabled = RbIpStatico.IsChecked == true && (ChkAbilitaEthernet.IsChecked == true || ChkAbilitaWifi.IsChecked == true);
            TxtSubnet.IsEnabled = RbIpStatico.IsChecked == true && (ChkAbilitaEthernet.IsChecked == true || ChkAbilitaWifi.IsChecked == true);
            TxtDns1.IsEnabled = RbIpStatico.IsChecked == true && (ChkAbilitaEthernet.IsChecked == true || ChkAbilitaWifi.IsChecked == true);
            TxtDns2.IsEnabled = RbIpStatico.IsChecked == true && (ChkAbilitaEthernet.IsChecked == true || ChkAbilitaWifi.IsChecked == true);
            // Restart, keep-alive and push notifications depend on the cloud option. The three
            // notification types also need push enabled.
            ChkRestartTcp.IsEnabled = ChkZenleLixCloud.IsChecked == true;
            TxtKeepAlive.IsEnabled = ChkZenleLixCloud.IsChecked == true;
            ChkNotifichePush.IsEnabled = ChkZenleLixCloud.IsChecked == true;
            ChkNotificheAllarmi.IsEnabled = ChkNotifichePush.IsChecked == true && ChkZenleLixCloud.IsChecked == true;
            ChkNotificheStatoSistema.IsEnabled = ChkNotifichePush.IsChecked == true && ChkZenleLixCloud.IsChecked == true;
            ChkNotificheTecniche.IsEnabled = ChkNotifichePush.IsChecked == true && ChkZenleLixCloud.IsChecked == true;
            // Turning push off also unchecks the three notification types, so bits 7 to 9 are
            // written as zero on the next DatiCorretti. Turning push back on does not restore
            // them.
            if (ChkNotifichePush.IsChecked == false)
            {
                ChkNotificheAllarmi.IsChecked = false;
                ChkNotificheStatoSistema.IsChecked = false;
                ChkNotificheTecniche.IsChecked = false;
            }

            // Abilita o disabilita WiFi
            TxtWiFiSSID.IsEnabled = ChkAbilitaWifi.IsChecked == true;
            // Both the station and the private access-point fields follow the WiFi checkbox only;
            // the private access point has no separate enable.
            TxtWiFiPassword.IsEnabled = ChkAbilitaWifi.IsChecked == true;

            // Abilita o disabilita Lo SSID Privato
            TxtWifiPrivateSSID.IsEnabled = ChkAbilitaWifi.IsChecked == true;
            // The private password is a plain TextBox, unlike the station password, which is read
            // through Password.
            TxtWifiPrivatePassword.IsEnabled = ChkAbilitaWifi.IsChecked == true;
            TxtWifiPrivateIP.IsEnabled = ChkAbilitaWifi.IsChecked == true;
            ComboWifiCh.IsEnabled = ChkAbilitaWifi.IsChecked == true;

            // Abilito o disabilito le zone di pertinenza dell'autenticazione SMTP
            TxtSmtpUsername.IsEnabled = ChkSmtpAuth.IsChecked == true;
            // Without authentication the user name and password are greyed out but still validated
            // and saved.
            TxtSmtpPassword.IsEnabled = ChkSmtpAuth.IsChecked == true;

            // MICROLOGIC
            TxtMlServer.IsEnabled = ChkAbilitaMLogic.IsChecked == true;
            // Server and port are editable only while Micrologic is enabled (bit 13).
            TxtMlPort.IsEnabled = ChkAbilitaMLogic.IsChecked == true;

        }

        // Controllo se i dati sono corretti e li copio
        public bool DatiCorretti()
        {
            // Reset allarme se presente
            if (DataChanged)
            {
                // This runs before any validation, so the flag is cleared even when DatiCorretti
                // later returns false.
                ClsApplication.SendProgrammingNoRestart = false;
                DataChanged = false;
            }

            // Controllo e copio hostname
            if (ClsApplication.CheckStringLength(TxtHostname.Text, 16, 1))
            {
                // Each accepted field is written into Centrale.prog immediately. If a later check
                // fails, the fields before it are already updated and the rest keep their old
                // values.
                ClsApplication.Centrale.prog.PrgTcpIpHostName = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(
                    TxtHostname.Text, 16, true));
            }
            else
            {
                ClsApplication.ShowMessage("Hostname non valido", false);
                return false;
            }

            // Controllo e copio Porta server
            if (ClsApplication.CheckValueLimits(TxtPort.Text, 1000, 65535))
            {
                // The message shows the range that the check enforces. For example, "80" is
                // rejected and "8080" is stored as 8080.
                ClsApplication.Centrale.prog.PrgTcpIpServerPort = Convert.ToUInt16(TxtPort.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Porta server non valida [1000 - 65535]", false);
                return false;
            }

            // Controllo IP e lo copio
            uint value = ClsApplication.GetIpValue(TxtIP.Text);
            // The address fields have no failure path here: whatever GetIpValue returns for the
            // text is stored as four little-endian bytes, the reverse of the load.
            ClsApplication.Centrale.prog.PrgTcpIpAddress = iMX.Utils.UInt32ToBytesV2(value, iMX.TypeEndian.LITTLE_ENDIAN);

            value = ClsApplication.GetIpValue(TxtSubnet.Text);
            ClsApplication.Centrale.prog.PrgTcpIpSubNetMask = iMX.Utils.UInt32ToBytes(value, iMX.TypeEndian.LITTLE_ENDIAN);

            value = ClsApplication.GetIpValue(TxtGateway.Text);
            ClsApplication.Centrale.prog.PrgTcpIpDefaultGateway = iMX.Utils.UInt32ToBytes(value, iMX.TypeEndian.LITTLE_ENDIAN);

            value = ClsApplication.GetIpValue(TxtDns1.Text);
            ClsApplication.Centrale.prog.PrgTcpIpPrimaryDns = iMX.Utils.UInt32ToBytes(value, iMX.TypeEndian.LITTLE_ENDIAN);

            value = ClsApplication.GetIpValue(TxtDns2.Text);
            ClsApplication.Centrale.prog.PrgTcpIpSecondaryDns = iMX.Utils.UInt32ToBytes(value, iMX.TypeEndian.LITTLE_ENDIAN);

            // Controllo SSID e lo copio
            if (ClsApplication.CheckStringLength(TxtWiFiSSID.Text, 32, 0))
            {
                // The SSID is trimmed and then brought to the 32-byte field size before ASCII
                // encoding; the check passes 0 as its last argument, like the other optional
                // strings.
                ClsApplication.Centrale.prog.PrgWiFiSsid = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(
                    TxtWiFiSSID.Text.Trim(), 32, true));
            }
            else
            {
                ClsApplication.ShowMessage("SSID non valido", false);
                return false;
            }

            // Controllo la password dell'SSID e copio se lunghezza max pass
            if (ClsApplication.CheckStringLength(TxtWiFiPassword.Password, 64, 0))
            {
                // The WiFi password uses a 64-byte field and is read from the PasswordBox.
                ClsApplication.Centrale.prog.PrgWiFiPw = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(TxtWiFiPassword.Password.Trim(),
                    64, true));
            }
            else
            {
                ClsApplication.ShowMessage("Password non valida", false);
                return false;
            }

            // Controllo SSID e lo copio
            if (ClsApplication.CheckStringLength(TxtWifiPrivateSSID.Text, 16, 0))
            {
                // The private access-point SSID uses a smaller 16-byte field.
                ClsApplication.Centrale.prog.PrgZenlelixWiFiSsid = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(
                    TxtWifiPrivateSSID.Text.Trim(), 16, true));
            }
            else
            {
                ClsApplication.ShowMessage("SSID connessione privata non valido", false);
                return false;
            }

            // Controllo la password dell'SSID e copio se lunghezza max pass
            if (ClsApplication.CheckStringLength(TxtWifiPrivatePassword.Text, 32, 0))
            {
                // The private access-point password uses a 32-byte field and is read from a
                // TextBox.
                ClsApplication.Centrale.prog.PrgZenlelixWiFiPw = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(TxtWifiPrivatePassword.Text.Trim(),
                    32, true));
            }
            else
            {
                ClsApplication.ShowMessage("Password connessione privata non valida", false);
                return false;
            }

            // Controllo IP e lo copio
            value = ClsApplication.GetIpValue(TxtWifiPrivateIP.Text);
            // The private access-point address is written as four little-endian bytes, in the same
            // order the load reads them.
            ClsApplication.Centrale.prog.PrgZenlelixApAddress = iMX.Utils.UInt32ToBytes(value, iMX.TypeEndian.LITTLE_ENDIAN);

            // Canale
            ClsApplication.Centrale.prog.PrgZenlelixApChannel = (byte)ComboWifiCh.SelectedIndex;

            // Controllo se valori in range Keep alive
            if (ClsApplication.CheckValueLimits(TxtKeepAlive.Text, 0, 255) == false)
            {
                ClsApplication.ShowMessage("Valore Keep alive non valido", false);
                return false;
            }
            // The range check runs first, so Convert.ToByte only sees text already accepted for 0
            // to 255.
            ClsApplication.Centrale.prog.LanCloudKeepAlive = Convert.ToByte(TxtKeepAlive.Text);

            // MICROLOGIC
            if (ClsApplication.CheckStringLength(TxtMlServer.Text, 64, 0))
            { 
                // The Micrologic server is checked before the options word is built, so an invalid
                // server leaves PrgTcpIpFlags unchanged.
                ClsApplication.Centrale.prog.PrgMlogicServer = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(
                    TxtMlServer.Text.Trim(), 64, true));
            }
            else
            {
                ClsApplication.ShowMessage("Server Micrologic non valido", false);
                return false;
            }
            // The port is accepted anywhere from 0 to 65535, unlike the main server port.
            if (ClsApplication.CheckValueLimits(TxtMlPort.Text, 0, 65535))
            {
                ClsApplication.Centrale.prog.PrgMlogicPort = Convert.ToUInt16(TxtMlPort.Text);
            }
            else
            {
                ClsApplication.ShowMessage("Porta server Micrologic non valida", false);
                return false;
            }

            // Options
            uint options = 0;
            // The options word is rebuilt from scratch with the same bit layout the load reads.
            // For example, DHCP, Ethernet and NTP give 1 + 4 + 4096 = 4101 (0x1005).
            if (RbDhcp.IsChecked == true)
                options |= (1 << 0);
            if (ChkZenleLixCloud.IsChecked == true)
                options |= (1 << 1);
            if (ChkAbilitaEthernet.IsChecked == true)
                options |= (1 << 2);
            if (ChkSmtpAuth.IsChecked == true)
                options |= (1 << 3);
            if (ChkSmtpGprs.IsChecked == true)
                options |= (1 << 4);
            if (ChkSmtpGprsSSL.IsChecked == true)
                options |= (1 << 5);
            if (ChkNotifichePush.IsChecked == true)
                options |= (1 << 6);
            if (ChkNotificheAllarmi.IsChecked == true)
                options |= (1 << 7);
            if (ChkNotificheStatoSistema.IsChecked == true)
                options |= (1 << 8);
            if (ChkNotificheTecniche.IsChecked == true)
                options |= (1 << 9);
            if (ChkAbilitaWifi.IsChecked == true)
                options |= (1 << 10);
            if (ChkRestartTcp.IsChecked == true)
                options |= (1 << 11);
            if (ChkNtp.IsChecked == true)
                options |= (1 << 12);
            if (ChkAbilitaMLogic.IsChecked == true)
                options |= (1 << 13);

            // The highest bit used is 13, so masking to 16 bits loses nothing before the cast to
            // ushort.
            ClsApplication.Centrale.prog.PrgTcpIpFlags = (ushort)(options & 0xFFFF);

            // SMTP
            // Controllo indirizzo SMTP e lo copio
            if (ClsApplication.CheckStringLength(TxtSmtpServer.Text, 64, 0))
            {
                // The SMTP server, user and sender use 64-byte fields and are not trimmed before
                // padding, unlike the WiFi strings.
                ClsApplication.Centrale.prog.PrgSmtpServer = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(
                    TxtSmtpServer.Text, 64, true));
            }
            else
            {
                ClsApplication.ShowMessage("Server SMTP non valido", false);
                return false;
            }
            // The range check guarantees that Convert.ToUInt16 cannot overflow.
            if (ClsApplication.CheckValueLimits(TxtSmtpPort.Text, 0, 65535))
                ClsApplication.Centrale.prog.PrgSmtpPort = Convert.ToUInt16(TxtSmtpPort.Text);
            else
            {
                ClsApplication.ShowMessage("Porta SMTP non valida [0 - 65535]", false);
                return false;
            }

            // Controllo username e lo copio
            if (ClsApplication.CheckStringLength(TxtSmtpUsername.Text, 64, 0))
            {
                // The user name is validated even when authentication is off and the field is
                // disabled.
                ClsApplication.Centrale.prog.PrgSmtpUser = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(
                    TxtSmtpUsername.Text, 64, true));
            }
            else
            {
                ClsApplication.ShowMessage("Username email non valido", false);
                return false;
            }

            // Controllo la password e copio
            if (ClsApplication.CheckStringLength(TxtSmtpPassword.Password, 32, 0))
            {
                // The SMTP password field is 32 bytes and is read from the PasswordBox.
                ClsApplication.Centrale.prog.PrgSmtpPassword = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(
                    TxtSmtpPassword.Password, 32, true));
            }
            else
            {
                ClsApplication.ShowMessage("Password email non valida", false);
                return false;
            }

            // Controllo mittente e lo copio
            if (ClsApplication.CheckStringLength(TxtSmtpSender.Text, 64, 0))
            {
                // The sender address is brought to its 64-byte field size the same way as the
                // server and user name.
                ClsApplication.Centrale.prog.PrgSmtpSender = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(
                    TxtSmtpSender.Text, 64, true));
            }
            else
            {
                ClsApplication.ShowMessage("Mittente email non valida", false);
                return false;
            }

            // Copio l'NTP
            if (ClsApplication.CheckStringLength(TxtNtpServer.Text, 64, 0))
            {
                // The NTP server is saved whether or not NTP is enabled; bit 12 of the options
                // word controls its use.
                ClsApplication.Centrale.prog.PrgNtpServer = System.Text.Encoding.ASCII.GetBytes(ClsApplication.AdjustStringLength(
                    TxtNtpServer.Text, 64, true));
            }
            else
            {
                ClsApplication.ShowMessage("Server NTP non valido", false);
                return false;
            }
            // This is the reverse of the load mapping. For example, index 13 gives +1 (CET) and
            // index 0 gives -12.
            ClsApplication.Centrale.prog.PrgGmtTime = (sbyte)(ComboGMT.SelectedIndex - 12);

            // LANCOM
            // Controllo il valore dell'intervallo di comunicazione dei test TCP
            if (ClsApplication.CheckValueLimits(TxtLancomInterval.Text, 0, 65535) == false)
            {
                ClsApplication.ShowMessage("Valore intervallo comunicazioni di test TCP non valido", false);
                return false;
            }
            // The LANCOM periodic test interval is stored as a 16-bit value after the range check.
            Centrale.prog.PrgLancom_periodic_test = Convert.ToUInt16(TxtLancomInterval.Text);

            // Flags Lancom
            uint flags = 0;
            // Bit 1 is the communicator and bit 0 is the backup, matching the load.
            if (ChkLancomCommunicator.IsChecked == true)
                flags |= (1 << 1);
            if (ChkLancomCommunicatorBackup.IsChecked == true)
                flags |= (1 << 0);
            // The options word and this flags word are written only after all the earlier checks
            // pass, so a failed check leaves them unchanged.
            Centrale.prog.PrgLancom_flags = flags;

            // True means every field passed and Centrale.prog now holds the values from the
            // controls.
            return true;
        }
        #endregion

        #region EVENTI DI FORM

        /// <summary>
        /// Opens the network scan dialog modally and copies the chosen access point's SSID only
        /// when the dialog returns true. The change then raises the normal TextChanged handling.
        /// </summary>
        private void RicercaWifi_Click(object sender, RoutedEventArgs e)
        {
            // Richiamo la form di ricerca apparati
            ImxGate.FormsUtils.FrmScansioneWifi FrmWifi = new ImxGate.FormsUtils.FrmScansioneWifi();
            
            // Mostro le form
            FrmWifi.ShowDialog();

            // Valuto la selezione
            if (FrmWifi.DialogResult == true)
            {
                // Copio il valore selezionato nella form
                TxtWiFiSSID.Text = FrmWifi.ApSelezionato.SSID;
            }
        }

        // Eventi selezioni controlli form
        private void RbIpStatico_Checked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // rielaboro
            SetForm(false);

            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// Calls SetForm with its default argument, which behaves the same as the explicit false in
        /// the static-IP handler.
        /// </summary>
        private void RbDhcp_Checked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // rielaboro
            SetForm();

            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// Push and its Unchecked twin rerun SetForm, which enables or clears the three
        /// notification types.
        /// </summary>
        private void ChkNotifichePush_Checked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // rielaboro
            SetForm();

            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// SetForm unchecks the three notification types, and their checkbox changes happen while
        /// FormLoaded is true.
        /// </summary>
        private void ChkNotifichePush_Unchecked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;
            
            // rielaboro
            SetForm();
            
            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// This handler and ChkZenleLixCloud_Unchecked are also wired to ChkRestartTcp.
        /// </summary>
        private void ChkZenleLixCloud_Checked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // rielaboro
            SetForm();

            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// Unchecking the cloud option disables push and the notification types in SetForm, but
        /// leaves push checked.
        /// </summary>
        private void ChkZenleLixCloud_Unchecked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // rielaboro
            SetForm();

            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// Checking WiFi unchecks Ethernet, which raises ChkAbilitaEthernet_Unchecked. That handler
        /// sets WiFi to true, which it already is, so no further event fires and the sequence stops
        /// with WiFi alone checked.
        /// </summary>
        private void ChkAbilitaWifi_Checked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // Per forza altrimenti resta sull'ethernet
            ChkAbilitaEthernet.IsChecked = false;

            // rielaboro
            SetForm();

            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// Unchecking WiFi forces Ethernet on, so one interface always stays selected. This handler
        /// does not set DataChanged itself; the Ethernet Checked handler raised here does.
        /// </summary>
        private void ChkAbilitaWifi_Unchecked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // Per forza altrimenti nessuno dei due
            ChkAbilitaEthernet.IsChecked = true;

            // rielaboro
            SetForm();
        }

        /// <summary>
        /// This mirrors ChkAbilitaWifi_Checked: Ethernet on forces WiFi off, and the chain stops
        /// when the other handler sets Ethernet to a value it already has.
        /// </summary>
        private void ChkAbilitaEthernet_Checked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // Per forza altrimenti resta sull'ethernet
            ChkAbilitaWifi.IsChecked = false;

            // rielaboro
            SetForm();

            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// Unchecking Ethernet forces WiFi on, and the WiFi Checked handler it raises sets
        /// DataChanged.
        /// </summary>
        private void ChkAbilitaEthernet_Unchecked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // Per forza altrimenti nessuno dei due
            ChkAbilitaWifi.IsChecked = true;

            // rielaboro
            SetForm();
        }

        /// <summary>
        /// SMTP authentication only changes which fields are enabled; the bit itself is written in
        /// DatiCorretti.
        /// </summary>
        private void ChkSmtpAuth_Checked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // rielaboro
            SetForm();

            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// Disabling authentication greys out the user name and password but keeps their contents.
        /// </summary>
        private void ChkSmtpAuth_Unchecked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // rielaboro
            SetForm();

            // imposto modificato
            DataChanged = true;
        }

        // Doppio click su riga contatto email
        private void GridEmail_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Controllo se null quando fa il drag & drop
            if (GridEmail.SelectedItem == null)
                return;

            // Salvo indice selezione da griglia
            ClsEmailContacts selEmail = (ClsApplication.ClsEmailContacts)GridEmail.SelectedItem;
            // The cast above throws rather than yielding null if the selected item is of another
            // type, so this test only covers a null item.
            if (selEmail == null)
                return;

            // Invoco la form d'inserimento
            ImxGate.FormsUtils.FrmContattoEmail FrmEmail = new ImxGate.FormsUtils.FrmContattoEmail(selEmail);

            // Mostro le form
            FrmEmail.ShowDialog();

            // Valuto la selezione
            if (FrmEmail.DialogResult == true)
            {
                // Ricarico griglia
                CaricaIndirizziEmail();
            }
        }

        // Doppio click su riga contatto id lancom
        private void GridContactID_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Controllo se null quando fa il drag & drop
            if (GridContactId.SelectedItem == null)
                return;

            // Salvo indice selezione da griglia
            ClsContactId selLancom = (ClsApplication.ClsContactId)GridContactId.SelectedItem;
            // The same pattern as the e-mail grid: the selected ContactId entry is passed to the
            // dialog, and the grid is rebuilt from Centrale.prog only when the dialog returns
            // true.
            if (selLancom == null)
                return;

            // Invoco la form d'inserimento
            ImxGate.FormsUtils.FrmContactId FrmLancom = new ImxGate.FormsUtils.FrmContactId(selLancom);

            // Mostro le form
            FrmLancom.ShowDialog();

            // Valuto la selezione
            if (FrmLancom.DialogResult == true)
            {
                // Ricarico griglia
                CaricaLancom();
            }
        }

        #endregion

        #region MICROLOGIC

        /// <summary>
        /// Micrologic Checked and Unchecked both rerun SetForm to enable or disable the server and
        /// port fields.
        /// </summary>
        private void ChkAbilitaMLogic_Checked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // rielaboro
            SetForm();

            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// The handler has an empty body, so the tooltip opens with its default behaviour.
        /// </summary>
        private void LbNomeHost_ToolTipOpening(object sender, ToolTipEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// A single handler shared by text fields; it only marks the data as changed and does not
        /// rerun SetForm.
        /// </summary>
        private void TxtCommon_TextChanged(object sender, TextChangedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // imposto modificato
            DataChanged = true;

        }

        /// <summary>
        /// A channel change only marks the data as changed; SetForm does not depend on the selected
        /// channel.
        /// </summary>
        private void ComboWifiCh_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // imposto modificato
            DataChanged = true;
        }

        /// <summary>
        /// Unchecking Micrologic greys out the server and port, but DatiCorretti still validates
        /// and saves them.
        /// </summary>
        private void ChkAbilitaMLogic_Unchecked(object sender, RoutedEventArgs e)
        {
            // se la form non è caricata esco
            if (FormLoaded == false)
                return;

            // rielaboro
            SetForm();

            // imposto modificato
            DataChanged = true;
        }
    }
}
