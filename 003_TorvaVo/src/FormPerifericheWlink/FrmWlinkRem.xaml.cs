/*
 * Edits the programming of a wireless output module and exchanges it with the device through the
 * shared USB pod object. The programming held in Det is copied into the controls by
 * SetDataFromProgramming and copied back, after validation, by DatiCorretti. Read, write,
 * disconnect and counter-reset are asynchronous requests whose result arrives in
 * UsbPod_UsbPodCompletedDevice, which reaches the controls through the dispatcher. Output times
 * are stored as counts of tenths of a second and shown split into tenths, seconds, minutes and
 * hours. Extender routes form a chain of six slots, where a slot counts only when every earlier
 * slot is set. Window_Loaded subscribes to the pod events and Window_Closing removes those
 * subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FendeLia;
using TorvaVo.Cls;
using System.Windows.Threading;
using iMX;
using UsbPod;
using System.Security.Cryptography.X509Certificates;
using System.CodeDom;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkRem.xaml
    /// </summary>
    public partial class FrmWlinkRem : System.Windows.Window
    {
        public event EventHandler SincronizzaDispositivo;
        private bool FormLoaded;
        /// <summary>
        /// Programming being edited. The controls are filled from it and written back into it, and
        /// BtScrivi sends its serialized form to the device.
        /// </summary>
        public PrgWlinkRem Det;

        /// <summary>
        /// Model of the connected module. It starts as the six-output type and is replaced by the
        /// type byte of the header read from the device; SetForm checks it to disable outputs 3 to
        /// 6.
        /// </summary>
        private Cls.ClsApplication.enumPeriferiche Device = Cls.ClsApplication.enumPeriferiche.REM_6R_WLINK;

        /// <summary>
        /// Firmware version and revision shown in the status list. Both are overwritten from header
        /// bytes 3 and 4 after a read.
        /// </summary>
        private int Fw = 5;
        private int Rev = 0;

        /// <summary>
        /// Letters paired index by index with WlinkCodes, so entry i of the ID combo reads letter i
        /// followed by code i. Both arrays must keep the same length and order, because a combo
        /// index is turned straight back into WlinkCodes[index].
        /// </summary>
        private string[] WlinkLetter = { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        private ushort[] WlinkCodes = { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

        /// <summary>
        /// System ID that read, write, disconnect and reset requests are addressed to. It starts
        /// from the connection settings and is refreshed from them before every read and after a
        /// disconnect. After a successful read it takes the ID reported by the device.
        /// </summary>
        private ushort IdInUse = Cls.ClsApplication.TipoConnessione.IdSistemaWlink;
        /// <summary>
        /// When true, the form edits offline: the controls that identify or address the device are
        /// disabled and only the save button is shown. The constructor sets it to false.
        /// </summary>
        bool FROM_LAN;
        /// <summary>
        /// Public flag that BtSalva raises once the edited values pass DatiCorretti.
        /// </summary>
        public bool NEW_PROGRAMMING_FROM_PC = false;

        /// <summary>
        /// The controls are filled from Det later, in Window_Loaded, after the combo lists exist.
        /// </summary>
        public FrmWlinkRem(byte[] programming = null)
        {
            InitializeComponent();

            Det = new PrgWlinkRem(null);
            FormLoaded = true;
            Det = new PrgWlinkRem(programming);

            FROM_LAN = false;
        }

        #region FORM EVENTS

        /// <summary>
        /// These steps run in a fixed order. Combo items must exist before SetDataFromProgramming
        /// selects indexes in them. SetComboExtender must run after the router selections are set,
        /// so that it enables the right chain.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Cls.ClsApplication.usbPod.InitUsbPodLibrary();

            InitFormData();
            SetDataFromProgramming();
            SetForm();
            SetComboExtender();

            // Shows the pod system ID from the connection settings, the same value BtLeggi
            // addresses.
            LbPodId.Content = "ID: " + Cls.ClsApplication.TipoConnessione.IdSistemaWlink.ToString();

            // The pod is a shared application object, so Window_Closing removes these handlers.
            // Otherwise the closed window would stay referenced and keep reacting to pod events.
            Cls.ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            Cls.ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            Cls.ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            Cls.ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Cls.ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            Cls.ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            Cls.ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            Cls.ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        #endregion

        /// <summary>
        /// Rebuilds every list from scratch. Calling it again clears and refills the lists, so any
        /// existing selections are lost.
        /// </summary>
        private void InitFormData()
        {
            ComboIdWlink.Items.Clear();
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem cmbItem = new ComboBoxItem();
                // Entry 0, for example, reads "A - " followed by the first code of WlinkCodes.
                string cmbText = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]);
                cmbItem.Content = new Label() { Content = cmbText };
                cmbItem.Content = cmbText;
                ComboIdWlink.Items.Add(cmbItem);
            }

            ComboRouter1.Items.Clear();
            ComboRouter2.Items.Clear();
            ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear();
            ComboRouter5.Items.Clear();
            ComboRouter6.Items.Clear();
            // Index 0 of each router combo is the "-" entry, meaning no extender. Extender k
            // therefore sits at index k, and its address shown as Ind. is k + 15. For example,
            // index 1 is extender 1 at address 16; reading and saving Det.Routers use this same
            // mapping.
            ComboRouter1.Items.Add("-");
            ComboRouter2.Items.Add("-");
            ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-");
            ComboRouter5.Items.Add("-");
            ComboRouter6.Items.Add("-");
            for (int i = 0; i < Cls.ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }

            // In LAN mode every control that identifies or addresses the device is locked, and the
            // device buttons are replaced by the save button.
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

            if (FROM_LAN)
            {
                BtSalva.Visibility = Visibility.Visible;
                BtLeggi.Visibility = Visibility.Hidden;
                BtScrivi.Visibility = Visibility.Hidden;
                BtDisconnetti.Visibility = Visibility.Hidden;
            }
            else
            {
                BtSalva.Visibility = Visibility.Hidden;
                BtLeggi.Visibility = Visibility.Visible;
                BtScrivi.Visibility = Visibility.Visible;
                BtDisconnetti.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only the two-output model changes the layout, by disabling outputs 3 to 6. For any other
        /// model nothing is re-enabled, so a grid disabled by an earlier call stays disabled.
        /// </summary>
        private void SetForm()
        {
            if (Device == Cls.ClsApplication.enumPeriferiche.REM_2M_WLINK)
            {
                GridOut3.IsEnabled = false;
                GridOut4.IsEnabled = false;
                GridOut5.IsEnabled = false;
                GridOut6.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each extender combo is enabled only while every combo before it holds a real extender.
        /// For example, with combo 1 set and combo 2 on "-", combos 3 to 6 are disabled. It runs
        /// again on every selection change so the chain stays consistent.
        /// </summary>
        private void SetComboExtender()
        {
            ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0 ? true : false;
            ComboRouter3.IsEnabled = (ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0) ? true : false;
            ComboRouter4.IsEnabled = (ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0) ? true : false;
            ComboRouter5.IsEnabled = (ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0) ? true : false;
            ComboRouter6.IsEnabled = (ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0) ? true : false;
        }

        /// <summary>
        /// Selects the combo entry whose code equals Value. A code absent from WlinkCodes leaves no
        /// entry selected and shows the number as text. DatiCorretti later reads that text back
        /// because SelectedIndex is -1.
        /// </summary>
        private void SetComboWlinkId(ushort Value)
        {
            int s1 = -1;
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                if (WlinkCodes[i] == Value)
                {
                    s1 = i;
                    break;
                }
            }
            if (s1 != -1)
            {
                ComboIdWlink.SelectedIndex = s1;
            }
            else
            {
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Decodes the header returned by a read. Byte 2 is the module type and bytes 3 and 4 are
        /// firmware and revision. Bytes 16 to 19 and 20 to 23 are two 32-bit counters stored low
        /// byte first. A null header changes nothing.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null)
                return;

            Device = (Cls.ClsApplication.enumPeriferiche)buf[2];
            Fw = buf[3];
            Rev = buf[4];

            // The revision is padded to two digits, so firmware 5 revision 3 shows as 5.03.
            string Ver = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');
            // Little-endian assembly: bytes 16..19 = 0x10, 0x27, 0, 0 give 0x2710 = 10000 messages
            // sent.
            uint CounterInviate = (uint)(((uint)buf[19] << 24) + ((uint)buf[18] << 16) + ((uint)buf[17] << 8) + buf[16]);
            uint CounterNonConfermate = (uint)(((uint)buf[23] << 24) + ((uint)buf[22] << 16) + ((uint)buf[21] << 8) + buf[20]);

            // Parsing happens on the caller's thread; only the control updates are marshalled to
            // the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                SetForm();

                ListBoxStato.Items.Clear();
                // The enum name is shown with its underscores turned into spaces.
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + Ver);

                TxtComunicazioniInviate.Text = CounterInviate.ToString();
                TxtComunicazioniNonConfermate.Text = CounterNonConfermate.ToString();
            });
        }

        /// <summary>
        /// Copies Det into the controls. It reads six output times and six router slots, so
        /// Det.OutputTime and Det.Routers must each hold at least six entries.
        /// </summary>
        private void SetDataFromProgramming()
        {
            SetComboWlinkId(Det.IdSistema);

            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();

            #region TEMPI

            // Each stored time is split by RemTimeFromU32. For example, a stored 12345 tenths
            // shows as 0 h 20 m 34 s 5 tenths.
            structTempoRem Out1 = RemTimeFromU32(Det.OutputTime[0]);
            TxtOut1_d.Text = Convert.ToString(Out1.decimi);
            TxtOut1_s.Text = Convert.ToString(Out1.secondi);
            TxtOut1_m.Text = Convert.ToString(Out1.minuti);
            TxtOut1_h.Text = Convert.ToString(Out1.ore);

            structTempoRem Out2 = RemTimeFromU32(Det.OutputTime[1]);
            TxtOut2_d.Text = Convert.ToString(Out2.decimi);
            TxtOut2_s.Text = Convert.ToString(Out2.secondi);
            TxtOut2_m.Text = Convert.ToString(Out2.minuti);
            TxtOut2_h.Text = Convert.ToString(Out2.ore);

            structTempoRem Out3 = RemTimeFromU32(Det.OutputTime[2]);
            TxtOut3_d.Text = Convert.ToString(Out3.decimi);
            TxtOut3_s.Text = Convert.ToString(Out3.secondi);
            TxtOut3_m.Text = Convert.ToString(Out3.minuti);
            TxtOut3_h.Text = Convert.ToString(Out3.ore);

            structTempoRem Out4 = RemTimeFromU32(Det.OutputTime[3]);
            TxtOut4_d.Text = Convert.ToString(Out4.decimi);
            TxtOut4_s.Text = Convert.ToString(Out4.secondi);
            TxtOut4_m.Text = Convert.ToString(Out4.minuti);
            TxtOut4_h.Text = Convert.ToString(Out4.ore);

            structTempoRem Out5 = RemTimeFromU32(Det.OutputTime[4]);
            TxtOut5_d.Text = Convert.ToString(Out5.decimi);
            TxtOut5_s.Text = Convert.ToString(Out5.secondi);
            TxtOut5_m.Text = Convert.ToString(Out5.minuti);
            TxtOut5_h.Text = Convert.ToString(Out5.ore);

            structTempoRem Out6 = RemTimeFromU32(Det.OutputTime[5]);
            TxtOut6_d.Text = Convert.ToString(Out6.decimi);
            TxtOut6_s.Text = Convert.ToString(Out6.secondi);
            TxtOut6_m.Text = Convert.ToString(Out6.minuti);
            TxtOut6_h.Text = Convert.ToString(Out6.ore);

            #endregion

            #region FLAGS

            // Flag bits: 0x0001 lighting, 0x0002 output 1 lock, 0x0004 output 2 lock, 0x0010 solo
            // mode, 0x0020 input 1 step mode. DatiCorretti writes the same bits back.
            ChkSoloMode.IsChecked = (Det.Flags & 0x0010) != 0;
            ChkLighting.IsChecked = (Det.Flags & 0x0001) != 0;
            ChkInput1PassoPasso.IsChecked = (Det.Flags & 0x0020) != 0;
            ChkOut1Lock.IsChecked = (Det.Flags & 0x0002) != 0;
            ChkOut2Lock.IsChecked = (Det.Flags & 0x0004) != 0;

            #endregion

            #region ROUTERS

            // A router address of 0 marks an empty slot and selects "-". Any other address a maps
            // to combo index a - 15, the inverse of the save path, so address 16 selects extender
            // 1.
            if (Det.Routers[0] == 0)
            {
                ComboRouter1.SelectedIndex = 0;
            }
            else
            {
                ComboRouter1.SelectedIndex = Det.Routers[0] - 15;
            }
            if (Det.Routers[1] == 0)
            {
                ComboRouter2.SelectedIndex = 0;
            }
            else
            {
                ComboRouter2.SelectedIndex = Det.Routers[1] - 15;
            }
            if (Det.Routers[2] == 0)
            {
                ComboRouter3.SelectedIndex = 0;
            }
            else
            {
                ComboRouter3.SelectedIndex = Det.Routers[2] - 15;
            }
            if (Det.Routers[3] == 0)
            {
                ComboRouter4.SelectedIndex = 0;
            }
            else
            {
                ComboRouter4.SelectedIndex = Det.Routers[3] - 15;
            }
            if (Det.Routers[4] == 0)
            {
                ComboRouter5.SelectedIndex = 0;
            }
            else
            {
                ComboRouter5.SelectedIndex = Det.Routers[4] - 15;
            }
            if (Det.Routers[5] == 0)
            {
                ComboRouter6.SelectedIndex = 0;

            }
            else
            {

                ComboRouter6.SelectedIndex = Det.Routers[5] - 15;
            }

            #endregion
        }

        /// <summary>
        /// Validates the controls and writes them into Det field by field. At the first bad value
        /// it shows a message and returns false. Fields checked before the failing one are already
        /// stored in Det, so a false result can leave Det partly updated.
        /// </summary>
        public bool DatiCorretti()
        {
            // With no list entry selected the ID was typed in, and it is accepted only within 1000
            // to 65535.
            if (ComboIdWlink.SelectedIndex == -1)
            {
                if (Cls.ClsApplication.CheckValueLimits(ComboIdWlink.Text, 1000, 65535) == true)
                    Det.IdSistema = Convert.ToUInt16(ComboIdWlink.Text);
                else
                {
                    Cls.ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
            {
                // A chosen list entry maps straight to WlinkCodes through its index. This relies
                // on InitFormData having filled the combo in array order.
                Det.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];
            }

            // The peripheral ID must lie in 512 to 65535, the same range BtSincronizza checks and
            // BtRigenera draws from.
            if (Cls.ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535) != true)
            {
                Cls.ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);

            #region TEMPI USCITA
            // The parse step converts the text with Convert.ToUInt32 and casts each total to 16
            // bits. It must therefore run only after every field has passed both the range checks
            // and the total checks.
            if (DatiCorrettiTempiUscita() != true)
                return false;
            ParseTempiUscitaToRem();
            #endregion

            #region FLAGS
            // Flags are rebuilt from zero, so any bit of Det.Flags outside these five is cleared
            // on save.
            UInt16 Flags = 0;
            if (ChkSoloMode.IsChecked == true)
                Flags |= 0x0010;
            if (ChkLighting.IsChecked == true)
                Flags |= 0x0001;
            if (ChkInput1PassoPasso.IsChecked == true)
                Flags |= 0x0020;
            if (ChkOut1Lock.IsChecked == true)
                Flags |= 0x0002;
            if (ChkOut2Lock.IsChecked == true)
                Flags |= 0x0004;
            Det.Flags = Flags;
            #endregion

            #region ROUTERS
            // Slots are saved as a chain: a slot keeps its extender only if the previous saved
            // slot is non-zero. Once a "-" appears, every later slot becomes 0 even if its combo
            // still shows an extender. For example, combos 1 to 3 set to indexes 1, -, 2 give
            // routers 16, 0, 0.
            if (ComboRouter1.SelectedIndex == 0)
            {
                Det.Routers[0] = 0;
            }
            else
            {
                // Index k becomes address k + 15, matching the Ind. text of the combo entry.
                Det.Routers[0] = (byte)(ComboRouter1.SelectedIndex + 15);
            }
            if (ComboRouter2.SelectedIndex == 0 || Det.Routers[0] == 0)
            {
                Det.Routers[1] = 0;
            }
            else
            {

                Det.Routers[1] = (byte)(ComboRouter2.SelectedIndex + 15);
            }
            if (ComboRouter3.SelectedIndex == 0 || Det.Routers[1] == 0)
            {
                Det.Routers[2] = 0;
            }
            else
            {
                Det.Routers[2] = (byte)(ComboRouter3.SelectedIndex + 15);
            }
            if (ComboRouter4.SelectedIndex == 0 || Det.Routers[2] == 0)
            {
                Det.Routers[3] = 0;
            }
            else
            {
                Det.Routers[3] = (byte)(ComboRouter4.SelectedIndex + 15);
            }
            if (ComboRouter5.SelectedIndex == 0 || Det.Routers[3] == 0)
            {
                Det.Routers[4] = 0;
            }
            else
            {
                Det.Routers[4] = (byte)(ComboRouter5.SelectedIndex + 15);
            }
            if (ComboRouter6.SelectedIndex == 0 || Det.Routers[4] == 0)
            {
                Det.Routers[5] = 0;
            }
            else
            {
                Det.Routers[5] = (byte)(ComboRouter6.SelectedIndex + 15);
            }
            #endregion
            return true;
        }

        /// <summary>
        /// Checks every output time: tenths 0-9, seconds and minutes 0-59, hours 0-23, and then
        /// that each whole time fits the module. It stops at the first bad field.
        /// </summary>
        private bool DatiCorrettiTempiUscita()
        {
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut1_d.Text, 0, 9))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut1_s.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut1_m.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut1_h.Text, 0, 23))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }

            if (!Cls.ClsApplication.CheckValueLimits(TxtOut2_d.Text, 0, 9))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut2_s.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut2_m.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut2_h.Text, 0, 23))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }

            if (!Cls.ClsApplication.CheckValueLimits(TxtOut3_d.Text, 0, 9))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut3_s.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut3_m.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut3_h.Text, 0, 23))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }

            if (!Cls.ClsApplication.CheckValueLimits(TxtOut4_d.Text, 0, 9))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut4_s.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut4_m.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut4_h.Text, 0, 23))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }

            if (!Cls.ClsApplication.CheckValueLimits(TxtOut5_d.Text, 0, 9))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut5_s.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut5_m.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut5_h.Text, 0, 23))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }

            if (!Cls.ClsApplication.CheckValueLimits(TxtOut6_d.Text, 0, 9))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut6_s.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut6_m.Text, 0, 59))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }
            if (!Cls.ClsApplication.CheckValueLimits(TxtOut6_h.Text, 0, 23))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido", true);
                return false;
            }

            // The per-field ranges alone still allow up to 23 h, so the total of each output is
            // checked as well. For example, 2 h 0 m 0 s 0 d is 72000 tenths and fails.
            if (!TempoUscitaInLimiti(TxtOut1_h, TxtOut1_m, TxtOut1_s, TxtOut1_d) || !TempoUscitaInLimiti(TxtOut2_h, TxtOut2_m, TxtOut2_s, TxtOut2_d) ||
                !TempoUscitaInLimiti(TxtOut3_h, TxtOut3_m, TxtOut3_s, TxtOut3_d) || !TempoUscitaInLimiti(TxtOut4_h, TxtOut4_m, TxtOut4_s, TxtOut4_d) ||
                !TempoUscitaInLimiti(TxtOut5_h, TxtOut5_m, TxtOut5_s, TxtOut5_d) || !TempoUscitaInLimiti(TxtOut6_h, TxtOut6_m, TxtOut6_s, TxtOut6_d))
            {
                Cls.ClsApplication.ShowMessage("Tempo uscita non valido [max 1h 49m 13s 5d]", true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The module keeps each output time as a 16-bit count of tenths, so 65535 tenths
        /// (1 h 49 m 13.5 s) is the longest time it can hold.
        /// </summary>
        private bool TempoUscitaInLimiti(TextBox h, TextBox m, TextBox s, TextBox d)
        {
            // Days stay 0 here, so the total is (h*3600 + m*60 + s)*10 + d. For example, 1 h 49 m
            // 13 s 5 d gives 65535, the largest value accepted.
            return RemTimeFromStruct(new structTempoRem() { ore = Convert.ToUInt32(h.Text), minuti = Convert.ToUInt32(m.Text), secondi = Convert.ToUInt32(s.Text), decimi = Convert.ToUInt32(d.Text) }) <= ushort.MaxValue;
        }

        /// <summary>
        /// Turns the six sets of fields into tenths and stores them in Det.OutputTime, for example
        /// 1 m 30 s 5 d becomes 905. One struct is reused for all six, and its days field is left
        /// at 0. It relies on DatiCorrettiTempiUscita having passed, since the cast to ushort keeps
        /// only the low 16 bits.
        /// </summary>
        private void ParseTempiUscitaToRem()
        {
            structTempoRem timeout;
            timeout = new structTempoRem();
            timeout.decimi = Convert.ToUInt32(TxtOut1_d.Text);
            timeout.secondi = Convert.ToUInt32(TxtOut1_s.Text);
            timeout.minuti = Convert.ToUInt32(TxtOut1_m.Text);
            timeout.ore = Convert.ToUInt32(TxtOut1_h.Text);
            Det.OutputTime[0] = (ushort)RemTimeFromStruct(timeout);

            timeout.decimi = Convert.ToUInt32(TxtOut2_d.Text);
            timeout.secondi = Convert.ToUInt32(TxtOut2_s.Text);
            timeout.minuti = Convert.ToUInt32(TxtOut2_m.Text);
            timeout.ore = Convert.ToUInt32(TxtOut2_h.Text);
            Det.OutputTime[1] = (ushort)RemTimeFromStruct(timeout);

            timeout.decimi = Convert.ToUInt32(TxtOut3_d.Text);
            timeout.secondi = Convert.ToUInt32(TxtOut3_s.Text);
            timeout.minuti = Convert.ToUInt32(TxtOut3_m.Text);
            timeout.ore = Convert.ToUInt32(TxtOut3_h.Text);
            Det.OutputTime[2] = (ushort)RemTimeFromStruct(timeout);

            timeout.decimi = Convert.ToUInt32(TxtOut4_d.Text);
            timeout.secondi = Convert.ToUInt32(TxtOut4_s.Text);
            timeout.minuti = Convert.ToUInt32(TxtOut4_m.Text);
            timeout.ore = Convert.ToUInt32(TxtOut4_h.Text);
            Det.OutputTime[3] = (ushort)RemTimeFromStruct(timeout);

            timeout.decimi = Convert.ToUInt32(TxtOut5_d.Text);
            timeout.secondi = Convert.ToUInt32(TxtOut5_s.Text);
            timeout.minuti = Convert.ToUInt32(TxtOut5_m.Text);
            timeout.ore = Convert.ToUInt32(TxtOut5_h.Text);
            Det.OutputTime[4] = (ushort)RemTimeFromStruct(timeout);

            timeout.decimi = Convert.ToUInt32(TxtOut6_d.Text);
            timeout.secondi = Convert.ToUInt32(TxtOut6_s.Text);
            timeout.minuti = Convert.ToUInt32(TxtOut6_m.Text);
            timeout.ore = Convert.ToUInt32(TxtOut6_h.Text);
            Det.OutputTime[5] = (ushort)RemTimeFromStruct(timeout);
        }

        /// <summary>
        /// Marshalled to the UI thread because it is called both from button handlers and from the
        /// pod completion event. The buttons are disabled when a request starts and re-enabled when
        /// its completion arrives, so a second click cannot start another request while one is
        /// running.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
                BtDisconnetti.IsEnabled = enable;
            });
        }

        /// <summary>
        /// One output time split into its parts. Days are carried by the conversions, but no
        /// control shows or sets them.
        /// </summary>
        struct structTempoRem
        {
            public UInt32 decimi;       /* 0...9 */
            public UInt32 secondi;      /* 0...59 */
            public UInt32 minuti;       /* 0...59 */
            public UInt32 ore;          /* 0...23 */
            public UInt32 giorni;
        }

        /// <summary>
        /// Splits a count of tenths of a second. The remainder by 10 gives the tenths and the
        /// quotient gives whole seconds; the float divisions are truncated when cast back. Example:
        /// 12345 gives 5 tenths and 1234 s, that is 34 s, 20 m, 0 h and 0 days.
        /// </summary>
        private structTempoRem RemTimeFromU32(UInt32 timeValue)
        {
            structTempoRem val;
            val = new structTempoRem();

            try
            {
                float dummy = timeValue / 10;
                val.decimi = timeValue % 10;
                val.secondi = (UInt32)((dummy) % 60);
                val.minuti = (UInt32)(((dummy) / 60) % 60);
                val.ore = (UInt32)((((dummy) / 60) / 60) % 24);
                val.giorni = (UInt32)(((((dummy) / 60) / 60) / 24));
            }
            catch (Exception)
            {
                val.decimi = 0;
                val.secondi = 0;
                val.minuti = 0;
                val.ore = 0;
                val.giorni = 0;
            }

            return val;
        }

        /// <summary>
        /// Inverse of RemTimeFromU32: ((days*86400 + hours*3600 + minutes*60 + seconds) * 10) +
        /// tenths. For example, 20 m 34 s 5 tenths gives 12345.
        /// </summary>
        private uint RemTimeFromStruct(structTempoRem val)    /* Trasforma un tempo in formato struttura in un valore per memorizzazione */
        {
            uint retVal = 0;

            try
            {
                retVal = (((val.giorni * 86400) + (val.ore * 3600) + (val.minuti * 60) + val.secondi) * 10) + val.decimi;
            }
            catch (Exception)
            {
                retVal = 0;
            }

            return retVal;
        }

        #region EVENT CLICK BUTTONS

        /// <summary>
        /// Save path for LAN mode only. It validates the controls into Det and raises
        /// NEW_PROGRAMMING_FROM_PC; nothing is sent to a device.
        /// </summary>
        private void BtSalva_Click(object sender, RoutedEventArgs e)
        {
            if (!FROM_LAN)
            {
                return;
            }

            if (DatiCorretti() == true)
            {
                NEW_PROGRAMMING_FROM_PC = true;
            }
        }

        /// <summary>
        /// Starts an asynchronous read. The result, or an error, arrives in
        /// UsbPod_UsbPodCompletedDevice, which also re-enables the buttons.
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);

            // Each read addresses the system ID currently set in the connection settings, not an
            // ID learned from a previous read.
            IdInUse = Cls.ClsApplication.TipoConnessione.IdSistemaWlink;
            Cls.ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DOMOTIC_ADDRESSED, false);
        }

        /// <summary>
        /// Validation runs first, so Det.GetProgramming serializes the values just taken from the
        /// controls. The write goes to IdInUse, which after a read is the ID the device reported.
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            if (DatiCorretti() != true)
                return;

            EnableButtons(false);

            Cls.ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DOMOTIC_ADDRESSED, Det.GetProgramming(false));
        }

        /// <summary>
        /// Sends a disconnect to the addressed module. On completion, IdInUse is reset to the
        /// configured system ID.
        /// </summary>
        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);

            Cls.ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DOMOTIC_ADDRESSED);
        }

        /// <summary>
        /// The settings dialog can change the pod's system ID, so the label is refreshed only when
        /// the dialog is confirmed.
        /// </summary>
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod frm = new FrmImpostazioniUSBPod();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                LbPodId.Content = "ID: " + Cls.ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so the new ID lies in 512 to 65534, inside the
        /// range DatiCorretti accepts.
        /// </summary>
        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            TxtIdPeriferica.Text = Convert.ToString(new Random().Next(512, 65535));
        }

        /// <summary>
        /// Puts the application site code and the typed peripheral ID straight into Det, without
        /// going through DatiCorretti. It then shows the site code in the ID combo, as a list entry
        /// if it matches a code or as text otherwise.
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null)
                return;

            if (Cls.ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535) != true)
            {
                Cls.ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }
            ushort Id = Convert.ToUInt16(TxtIdPeriferica.Text);

            ushort IdSistema = (ushort)Cls.ClsApplication.PrgWlinkSiteCode;
            Det.IdSistema = IdSistema;
            Det.IdPeriferica = Id;
            SetComboWlinkId(IdSistema);
        }

        /// <summary>
        /// Accepts only the module type codes 'K' and 'V'; any other type reported by the device is
        /// rejected.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == 'K')
                return true;
            if (device == 'V')
                return true;

            return false;
        }
        #endregion

        #region EVENT USBPOD
        /// <summary>
        /// Handles the end of every pod request. The sender is the command record, carrying the
        /// error code, the last command sent, the device type and any received data. Progress is
        /// hidden and the request buttons are re-enabled first, on every path including errors.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            Cls.ClsApplication.HideProgress();

            EnableButtons(true);

            ClsUsbPod.UsbPodCmdData cmd = (ClsUsbPod.UsbPodCmdData)sender;

            // A non-zero error ends handling with the code shown and the status list cleared. Det
            // and the other controls keep their values.
            if (cmd.Error != 0)
            {
                string error = ((ClsUsbPod.EnumUsbPodError)cmd.Error).ToString().Replace("_", " ");

                Cls.ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + cmd.Error.ToString() + ")", true);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ListBoxStato.Items.Clear();
                });
                return;
            }

            // Disconnect and counter reset are handled before the device type check, so they
            // complete even when the module type would be rejected.
            if (cmd.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
            {
                IdInUse = Cls.ClsApplication.TipoConnessione.IdSistemaWlink;

                Cls.ClsApplication.ShowMessage("Disconnessione inviata", false);
            }
            else if (cmd.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_RESET_COUNTER)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    Cls.ClsApplication.ShowMessage("Reset contatori eseguito", false);
                });
            }
            else
            {
                // For any other command, the module type must be accepted before its data is used.
                // A rejected module leaves writing, disconnecting, ID regeneration and sync
                // disabled until a later read succeeds.
                if (!PerifericaCorretta((byte)cmd.TipoPeriferica))
                {
                    Cls.ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        BtScrivi.IsEnabled = false;
                        BtDisconnetti.IsEnabled = false;
                        BtRigenera.IsEnabled = false;
                        BtSincronizza.IsEnabled = false;
                    });

                    return;
                }

                // On a read, the header first updates the model and the counters. The reported ID
                // then becomes IdInUse, so a following write reaches the same module. Finally the
                // received image replaces Det, and only then are the controls refilled from it on
                // the UI thread.
                if (cmd.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
                {
                    if (cmd.BufferReceived == null)
                    {
                        Cls.ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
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

                    IdInUse = cmd.IdInUse;
                    Det.SetProgramming(cmd.BufferReceived, false);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SetDataFromProgramming();
                    });
                }
            }
        }

        /// <summary>
        /// Each progress notification only shows the shared progress box. The completion, connect
        /// and disconnect events hide it.
        /// </summary>
        private void UsbPod_UsbPodProgress(object sender, EventArgs e)
        {
            Cls.ClsApplication.ShowProgress("USBPod", "Trasferimento dati in corso...");
        }

        private void UsbPod_UsbPodDisconnected(object sender, EventArgs e)
        {
            Cls.ClsApplication.HideProgress();
        }

        private void UsbPod_UsbPodConnected(object sender, EventArgs e)
        {
            Cls.ClsApplication.HideProgress();
        }
        #endregion

        /// <summary>
        /// Shared by all router combos; it re-evaluates which later slots may be chosen.
        /// </summary>
        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetComboExtender();
        }

        /// <summary>
        /// Sends a counter reset to IdInUse; on success the completion event sets both counters to
        /// 0. Unlike the other requests, this one does not disable the buttons.
        /// </summary>
        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            Cls.ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.DOMOTIC_ADDRESSED);
        }
    }
}
