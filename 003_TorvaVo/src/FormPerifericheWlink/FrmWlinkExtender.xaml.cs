/*
 * A WPF window for reading, editing and writing the programming of a wireless extender through a
 * shared USB pod. The constructor wraps the supplied programming bytes in Det, and on load the
 * window fills its combos from Det and subscribes to the pod's events. The read, write, disconnect
 * and counter-reset buttons send commands addressed to IdInUse and disable the buttons.
 * UsbPod_UsbPodCompletedDevice then handles each reply by its command code: it re-enables the
 * buttons, shows the device status and, after a read, reloads Det and the controls. DatiCorretti
 * is the single path that copies the controls back into Det before writing or saving.
 */
using Microsoft.VisualBasic;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TorvaVo.Cls;
using UsbPod;
using static TorvaVo.Cls.ClsApplication;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkExtender.xaml
    /// </summary>
    public partial class FrmWlinkExtender : Window
    {
        /// <summary>
        /// Default device type and firmware major number, both overwritten by SetInfoData from the
        /// header of a read reply.
        /// </summary>
        private enumPeriferiche Device = ClsApplication.enumPeriferiche.WLINK_EXTENDER;
        private int Fw = 5;
        private string[] WlinkLetter =
        {
            "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ",
            "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - "
        };

        /// <summary>
        /// The 26 known system IDs offered in ComboIdWlink. A combo index maps straight back to one
        /// of these codes in DatiCorretti and SetComboWlinkId.
        /// </summary>
        private ushort[] WlinkCodes =
        {
            6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207,
            28332,
            37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976
        };

        /// <summary>
        /// Programming model edited by this window. The controls are loaded from it and written
        /// back into it by DatiCorretti.
        /// </summary>
        public FendeLia.PrgWlinkExtender Det;
        private bool FormLoaded;

        private int Rev = 0;
        /// <summary>
        /// System ID that write, disconnect and counter-reset commands are addressed to. It starts
        /// as the pod's configured ID and after a successful read becomes the ID reported by the
        /// device.
        /// </summary>
        private ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;

        //LAN
        private bool FROM_LAN;
        /// <summary>
        /// Set to true by BtSalva_Click once the controls have passed validation and been stored in
        /// Det. It can be read from outside the class.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC = false;

        public event EventHandler? SincronizzaDispositivo;


        public FrmWlinkExtender(byte[]? programming = null)
        {
            InitializeComponent();
            Det = new FendeLia.PrgWlinkExtender(null);
            FormLoaded = true;
            // The final Det is built from the bytes passed to the window, which may be null.
            Det = new FendeLia.PrgWlinkExtender(programming);
            FROM_LAN = false;
        }


        #region "WINDOWS EVENTS"

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The pod library is initialised before any command can be sent from the buttons.
            ClsApplication.usbPod.InitUsbPodLibrary();
            InitFormData();

            // Controls are filled from Det before SetComboExtender runs, so the router chain's
            // enabled state reflects the loaded routers.
            SetDataFromProgramming();
            SetForm();
            SetComboExtender();

            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            // These handlers are attached to the application-wide pod object and removed in
            // Window_Closing.
            ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Detaching here stops the shared pod from calling back into a closed window.
            ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        #endregion

        #region "ROUTINES"

        private void InitFormData()
        {
            //Popola la combo che indica l'ID primario del sistema wireless
            ComboIdWlink.Items.Clear();
            for (int I = 0; I < WlinkCodes.Length; I++)
                ComboIdWlink.Items.Add(new ComboBoxItem { Content = new Label { Content = WlinkLetter[I] + Convert.ToString(WlinkCodes[I]) } });

            //usato per popolare le combo dei router
            ComboRouter1.Items.Clear();
            ComboRouter2.Items.Clear();
            ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear();
            ComboRouter5.Items.Clear();
            ComboRouter6.Items.Clear();
            // Index 0 of every router combo means no router. Index k selects extender k at address
            // k + 15.
            ComboRouter1.Items.Add("-");
            ComboRouter2.Items.Add("-");
            ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-");
            ComboRouter5.Items.Add("-");
            ComboRouter6.Items.Add("-");
            for (int I = 0; I < ClsApplication.MaxExtenderWlink; I++)
            {
                // For I = 0 the entry at index 1 is "Wlink Extender 1 | Ind. 16". Its address 16
                // is 15 plus the combo index, the mapping used by SetDataFromProgramming and
                // DatiCorretti.
                ComboRouter1.Items.Add("Wlink Extender " + Convert.ToString(I + 1) + " | Ind. " + Convert.ToString(I + 16));
                ComboRouter2.Items.Add("Wlink Extender " + Convert.ToString(I + 1) + " | Ind. " + Convert.ToString(I + 16));
                ComboRouter3.Items.Add("Wlink Extender " + Convert.ToString(I + 1) + " | Ind. " + Convert.ToString(I + 16));
                ComboRouter4.Items.Add("Wlink Extender " + Convert.ToString(I + 1) + " | Ind. " + Convert.ToString(I + 16));
                ComboRouter5.Items.Add("Wlink Extender " + Convert.ToString(I + 1) + " | Ind. " + Convert.ToString(I + 16));
                ComboRouter6.Items.Add("Wlink Extender " + Convert.ToString(I + 1) + " | Ind. " + Convert.ToString(I + 16));
            }
            // In LAN mode the wireless identity and routing fields are read-only and only the save
            // button is shown. Otherwise the USB read, write and disconnect buttons are shown.
            ComboIdWlink.IsEnabled = !FROM_LAN;
            ComboCanale.IsEnabled = !FROM_LAN;
            BtSincronizza.IsEnabled = !FROM_LAN;
            ComboRouter1.IsEnabled = !FROM_LAN;
            ComboRouter2.IsEnabled = !FROM_LAN;
            ComboRouter3.IsEnabled = !FROM_LAN;
            ComboRouter4.IsEnabled = !FROM_LAN;
            ComboRouter5.IsEnabled = !FROM_LAN;
            ComboRouter6.IsEnabled = !FROM_LAN;
            TxtIdPeriferica.IsEnabled = !FROM_LAN;
            BtRigenera.IsEnabled = !FROM_LAN;
            BtUsbPodData.IsEnabled = !FROM_LAN;

            if (FROM_LAN == true)
            {
                BtSalva.Visibility = Visibility.Visible;
                BtLeggi.Visibility = Visibility.Collapsed;
                BtScrivi.Visibility = Visibility.Collapsed;
                BtDisconnetti.Visibility = Visibility.Collapsed;
            }
            else
            {
                BtSalva.Visibility = Visibility.Collapsed;
                BtLeggi.Visibility = Visibility.Visible;
                BtScrivi.Visibility = Visibility.Visible;
                BtDisconnetti.Visibility = Visibility.Visible;
            }
        }

        private void SetForm()
        {
        }

        private void SetComboExtender()
        {
            // The router combos form a chain: each one is enabled only when every combo before it
            // has a router selected. For example, if Router1 is chosen and Router2 is "-", Routers
            // 3 to 6 stay disabled.
            ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;
            ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
        }

        private void SetComboWlinkId(ushort Value)
        {
            //cerco se il valore è nella lista dei codici wlink noti
            int Index = -1;
            // This is a linear search over the known codes. The first match sets the combo index,
            // which lets DatiCorretti turn the selection back into the same code.
            for (int I = 0; I < WlinkCodes.Length; I++)
            {
                if (WlinkCodes[I] == Value)
                {
                    Index = I;
                    break;
                }
            }

            if (Index != -1)
            {
                //se lo trovo lo seleziono
                ComboIdWlink.SelectedIndex = Index;
            }
            else
            {
                //se non lo trovo setto l'indice a -1
                //in modo che come text si trovi il valore dell'id integrale
                ComboIdWlink.SelectedIndex = -1;
                //mostro il valore
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Decodes the status header of a read reply and shows it. The header must hold at least 24
        /// bytes, because indexes up to 23 are read. Multi-byte fields are little-endian.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null)
                return;

            Device = (enumPeriferiche)buf[2];
            Fw = buf[3];
            Rev = buf[4];
            // Revision is padded to two digits, so Fw 5 and Rev 3 give "5.03".
            string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');
            var slot = buf[5];
            // Low byte first: bytes 0x10, 0x0E give 0x0E10 = 3600, which is shown as 3.6 V after
            // the division by 1000.
            ushort voltage = (ushort)((buf[9] << 8) | buf[8]);
            ushort temp = (ushort)((buf[11] << 8) | buf[10]);
            uint oreLavoro = ((uint)buf[15] << 24) | ((uint)buf[14] << 16) | ((uint)buf[13] << 8) | (uint)buf[12];
            // Integer division truncates, so 50 hours shows as 2 days.
            uint giorniLavoro = oreLavoro / 24;
            uint comunicazioniInviate = ((uint)buf[19] << 24) | ((uint)buf[18] << 16) | ((uint)buf[17] << 8) | (uint)buf[16];
            uint comunicazioniNonConfermate = ((uint)buf[23] << 24) | ((uint)buf[22] << 16) | ((uint)buf[21] << 8) | (uint)buf[20];

            // All control updates run through the UI dispatcher, because this is reached from the
            // pod's completion event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetForm();

                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + version);
                ListBoxStato.Items.Add("Batteria: " + ((float)(voltage / 1000.0)).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro.ToString());

                string band1 = "-";
                string band2 = "-";
                // In the slot byte, bit 0x01 marks slot 1 as fitted and 0x02 picks band 8 over
                // band 4. Bits 0x04 and 0x08 do the same for slot 2. For example, 0x07 gives slot
                // 1 band 8 and slot 2 band 4.
                if ((slot & 0x01) != 0)
                {
                    if ((slot & 0x02) != 0)
                        band1 = "banda 8";
                    else
                        band1 = "banda 4";
                }
                if ((slot & 0x04) != 0)
                {
                    if ((slot & 0x08) != 0)
                        band2 = "banda 8";
                    else
                        band2 = "banda 4";
                }
                ListBoxStato.Items.Add("RFPort slot 1: " + band1);
                ListBoxStato.Items.Add("RFPort slot 2: " + band2);


                TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();
            });
        }

        private void SetDataFromProgramming()
        {
            SetComboWlinkId(Det.IdSistema);
            TxtIdPeriferica.Text = Convert.ToString(Det.IdPeriferica);
            TxtOut1.Text = Convert.ToString(Det.Out1Time);
            TxtOut2.Text = Convert.ToString(Det.Out2Time);

            // Each checkbox mirrors one bit of Det.Flags. DatiCorretti rebuilds the byte with the
            // same bit assignments.
            ChkSoloMode.IsChecked = ((Det.Flags & 0x01) != 0);
            ChkTamper.IsChecked = ((Det.Flags & 0x02) != 0);
            ChkWlinkCheck.IsChecked = ((Det.Flags & 0x04) != 0);
            ChkRfport4.IsChecked = ((Det.Flags & 0x08) != 0);
            ChkRfport8.IsChecked = ((Det.Flags & 0x10) != 0);
            ChkInput1.IsChecked = ((Det.Flags & 0x20) != 0);
            ChkInput2.IsChecked = ((Det.Flags & 0x40) != 0);

            // A stored router address of 0 selects "-". Any other address a selects combo index a
            // - 15, so address 17 selects index 2.
            if (Det.Routers[0] == 0)
                ComboRouter1.SelectedIndex = 0;
            else
                ComboRouter1.SelectedIndex = Det.Routers[0] - 15;

            if (Det.Routers[1] == 0)
                ComboRouter2.SelectedIndex = 0;
            else
                ComboRouter2.SelectedIndex = Det.Routers[1] - 15;

            if (Det.Routers[2] == 0)
                ComboRouter3.SelectedIndex = 0;
            else
                ComboRouter3.SelectedIndex = Det.Routers[2] - 15;

            if (Det.Routers[3] == 0)
                ComboRouter4.SelectedIndex = 0;
            else
                ComboRouter4.SelectedIndex = Det.Routers[3] - 15;

            if (Det.Routers[4] == 0)
                ComboRouter5.SelectedIndex = 0;
            else
                ComboRouter5.SelectedIndex = Det.Routers[4] - 15;

            if (Det.Routers[5] == 0)
                ComboRouter6.SelectedIndex = 0;
            else
                ComboRouter6.SelectedIndex = Det.Routers[5] - 15;

            // Protocollo utilizzato
            LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(Det.GetProgramming(false)[46]);
            // The protocol label is hidden when byte 46 of the programming is 0.
            if (Det.GetProgramming(false)[46] == 0)
            {
                LbWlinkProtocol.Visibility = Visibility.Collapsed;
            }
            else
            {
                LbWlinkProtocol.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Validates the controls and copies them into Det, returning false at the first invalid
        /// field after showing a message. Fields checked before the failing one have already been
        /// written into Det.
        /// </summary>
        public bool DatiCorretti()
        {
            //se nella combo viene scritto il valore intero lo si usa, altrimenti si prende il codice selezionato
            if (ComboIdWlink.SelectedIndex == -1)
            {
                // A typed ID must lie between 1000 and 65535. A selected entry uses its code from
                // WlinkCodes.
                if (ClsApplication.CheckValueLimits(ComboIdWlink.Text, 1000, 65535) == true)
                    Det.IdSistema = Convert.ToUInt16(ComboIdWlink.Text);
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
                Det.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];

            if (ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 16, 80) == true)
                Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            else
            {
                ClsApplication.ShowMessage("Id periferica non valido [16 - 80]", true);
                return false;
            }

            if (ClsApplication.CheckValueLimits(TxtOut1.Text, 0, 65535) == true)
                Det.Out1Time = Convert.ToUInt16(TxtOut1.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo attivazione Out1 non valido [0 - 65535]", true);
                return false;
            }

            if (ClsApplication.CheckValueLimits(TxtOut2.Text, 0, 65535) == true)
                Det.Out2Time = Convert.ToUInt16(TxtOut2.Text);
            else
            {
                ClsApplication.ShowMessage("Tempo attivazione Out2 non valido [0 - 65535]", true);
                return false;
            }

            // Rebuilds the flags byte from the checkboxes. For example, Solo mode and Input1
            // checked give 0x01 | 0x20 = 0x21.
            Byte fl = 0;
            if (ChkSoloMode.IsChecked == true)
                fl |= 0x01;
            if (ChkTamper.IsChecked == true)
                fl |= 0x02;
            if (ChkWlinkCheck.IsChecked == true)
                fl |= 0x04;
            if (ChkRfport4.IsChecked == true)
                fl |= 0x08;
            if (ChkRfport8.IsChecked == true)
                fl |= 0x10;
            if (ChkInput1.IsChecked == true)
                fl |= 0x20;
            if (ChkInput2.IsChecked == true)
                fl |= 0x40;
            Det.Flags = fl;


            // A router is saved as 15 plus its combo index. Index 3, for example, is stored as 18.
            if (ComboRouter1.SelectedIndex == 0)
                Det.Routers[0] = 0;
            else
                Det.Routers[0] = (byte)(15 + ComboRouter1.SelectedIndex);

            // A router is kept only when the previous one is non-zero, so the stored chain ends at
            // its first gap. With Router1 = 2, Router2 = "-" and Router3 = 5, the result is 17, 0,
            // 0, 0, 0, 0.
            if (ComboRouter2.SelectedIndex == 0 || Det.Routers[0] == 0)
                Det.Routers[1] = 0;
            else
                Det.Routers[1] = (byte)(15 + ComboRouter2.SelectedIndex);

            if (ComboRouter3.SelectedIndex == 0 || Det.Routers[1] == 0)
                Det.Routers[2] = 0;
            else
                Det.Routers[2] = (byte)(15 + ComboRouter3.SelectedIndex);

            if (ComboRouter4.SelectedIndex == 0 || Det.Routers[2] == 0)
                Det.Routers[3] = 0;
            else
                Det.Routers[3] = (byte)(15 + ComboRouter4.SelectedIndex);

            if (ComboRouter5.SelectedIndex == 0 || Det.Routers[3] == 0)
                Det.Routers[4] = 0;
            else
                Det.Routers[4] = (byte)(15 + ComboRouter5.SelectedIndex);

            if (ComboRouter6.SelectedIndex == 0 || Det.Routers[4] == 0)
                Det.Routers[5] = 0;
            else
                Det.Routers[5] = (byte)(15 + ComboRouter6.SelectedIndex);



            return true;
        }

        private void EnableButtons(bool enable)
        {
            // Dispatched because this is also called from the pod's completion event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
                BtDisconnetti.IsEnabled = enable;
            });
        }

        #endregion

        #region "CLICK ACTIONS"

        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            // Saving only applies in LAN mode. Over USB the window writes through BtScrivi_Click
            // instead.
            if (FROM_LAN == false)
                return;

            if (DatiCorretti() == true)
                NEW_PROGRAMMING_FROM_PC = true;
        }

        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            // Buttons stay disabled until UsbPod_UsbPodCompletedDevice re-enables them.
            EnableButtons(false);
            // Every read is addressed with the pod's own system ID. The reply then supplies the
            // device's ID for later commands.
            IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
            ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.ROUTER_ADDRESSED, false);
        }

        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            // Det is refreshed from the controls before its bytes are sent. An invalid field
            // aborts the write with the buttons still enabled.
            if (DatiCorretti() == false)
                return;

            EnableButtons(false);
            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.ROUTER_ADDRESSED, Det.GetProgramming(false));
        }

        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.ROUTER_ADDRESSED);
        }

        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod frm = new FrmImpostazioniUSBPod();
            frm.ShowDialog();
            // After the pod settings dialog is confirmed, the label shows the pod's possibly
            // changed system ID.
            if (frm.DialogResult == true)
            {
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }

        }

        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            Random rnd = new Random();
            // Random.Next excludes its upper bound, so this yields 16 to 79.
            TxtIdPeriferica.Text = Convert.ToString(rnd.Next(16, 80));
        }

        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null)
                return;

            // The peripheral ID is checked with the same 16–80 limits as DatiCorretti.
            if (ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 16, 80) == false)
            {
                ClsApplication.ShowMessage("Id periferica non valido [16 - 80]", true);
                return;
            }

            // The text box value becomes Det.IdPeriferica. The application's site code becomes
            // Det.IdSistema and is reflected in the ID combo.
            ushort IdSistema = Convert.ToUInt16(TxtIdPeriferica.Text);
            ushort IdSito = ClsApplication.PrgWlinkSiteCode;
            Det.IdSistema = IdSito;
            Det.IdPeriferica = IdSistema;
            SetComboWlinkId(IdSito);
        }
        #endregion

        #region "USBPOD EVENTS"

        /// <summary>
        /// Only device type 4 is accepted as the device this window edits.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == 4)
                return true;
            return false;
        }

        private void UsbPod_UsbPodCompletedDevice(object? sender, EventArgs e)
        {
            // The progress display is closed and the buttons are re-enabled for every reply,
            // including failures.
            ClsApplication.HideProgress();
            EnableButtons(true);
            // The pod passes its command result as the event sender.
            ClsUsbPod.UsbPodCmdData cmd = (ClsUsbPod.UsbPodCmdData)sender!;

            // A non-zero error code ends the handling: the code is reported and the status list is
            // emptied.
            if (cmd.Error != 0)
            {
                string msg = ((ClsUsbPod.EnumUsbPodError)cmd.Error).ToString().Replace("_", " ");
                ShowMessage("Connessione con dispositivo non riuscita (codice errore " + cmd.Error.ToString() + ")", true);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ListBoxStato.Items.Clear();
                });
                return;
            }

            //conferma di disconnessione
            if (cmd.LastCommand == 166)
            {
                IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                ShowMessage("Disconnessione inviata", false);
                return;
            }

            //conferma di reset contatori
            if (cmd.LastCommand == 167)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    ShowMessage("Reset contatori eseguito", false);
                });
                return;
            }

            // The device type is checked only after the disconnect and reset confirmations. A
            // mismatch disables every action except reading again.
            if (PerifericaCorretta(cmd.TipoPeriferica) == false)
            {
                ShowMessage("Il dispositivo collegato non è quello corretto", true);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    BtScrivi.IsEnabled = false;
                    BtDisconnetti.IsEnabled = false;
                    BtRigenera.IsEnabled = false;
                    BtSincronizza.IsEnabled = false;
                });
                return;
            }

            //lettura programmazione
            if (cmd.LastCommand == 161)
            {
                if (cmd.BufferReceived == null)
                {
                    ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }

                if (cmd.CommunicationHeader != null)
                    SetInfoData(cmd.CommunicationHeader);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    BtScrivi.IsEnabled = true;
                    BtDisconnetti.IsEnabled = true;
                    BtRigenera.IsEnabled = true;
                    BtSincronizza.IsEnabled = true;
                });
                // Later write, disconnect and reset commands go to the ID of the device just read.
                IdInUse = cmd.IdInUse;
                Det.SetProgramming(cmd.BufferReceived, false);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SetDataFromProgramming();
                });
            }
        }

        /// <summary>
        /// Each progress notification shows the transfer progress. The connected, disconnected and
        /// completed events hide it.
        /// </summary>
        private void UsbPod_UsbPodProgress(object? sender, EventArgs e)
        {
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

        /// <summary>
        /// Any change in a router combo re-evaluates which later combos in the chain are enabled.
        /// </summary>
        private void ComboBoxRouters_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetComboExtender();
        }
        #endregion

        #region "RESET CONTATORI"

        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            // The reset goes to IdInUse. Command 167 in UsbPod_UsbPodCompletedDevice then zeroes
            // the displayed counters.
            ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.ROUTER_ADDRESSED);
        }
        #endregion

    }



}
