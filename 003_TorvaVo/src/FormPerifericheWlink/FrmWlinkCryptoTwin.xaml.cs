/*
 * Edits, reads and writes the configuration of a wireless remote of type CRYPTO_TWIN_WLINK through
 * the application-wide USB pod, and binds that remote to a channel of the caller's peripheral
 * list. Det holds the programming image. SetDataFromProgramming copies it into the controls, and
 * DatiCorretti validates the controls and copies them back, so DatiCorretti must run before the
 * image is sent. Read, write and disconnect requests go out through ClsApplication.usbPod, and
 * their replies arrive in UsbPod_UsbPodCompletedDevice, which checks the error, the command and
 * the device type, then loads a read image into Det and refreshes the form. Router choices form
 * four chains of six extender combos, and each hop is enabled and kept only while every earlier
 * hop in its chain is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using FendeLia;
using UsbPod;
using TorvaVo.Cls;
using iMX;


namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Interaction logic for frmWlinkCryptoTwin.xaml
    /// </summary>
    public partial class FrmWlinkCryptoTwin : Window
    {
        /// <summary>
        /// Set to true in the constructor right after InitializeComponent, so slider_ValueChanged
        /// ignores value changes raised while the XAML is still being built and TxtPower does not
        /// yet exist.
        /// </summary>
        bool FormLoaded = false;

        /// <summary>
        /// Programming image edited by this form. It starts from a PrgWlinkCryptoTwin built with
        /// null, and UsbPod_UsbPodCompletedDevice replaces its contents through SetProgramming
        /// after a successful read.
        /// </summary>
        public PrgWlinkCryptoTwin Det;

        /// <summary>
        /// Device type last reported by the remote. SetInfoData overwrites it from the read header,
        /// and BtSincronizza_Click stores it as DeviceType in the channel entry.
        /// </summary>
        private ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.CRYPTO_TWIN_WLINK;
        /// <summary>
        /// Firmware major and revision numbers from the header. SetInfoData joins them into the
        /// version text shown in ListBoxStato.
        /// </summary>
        private int Fw = 1;
        private int Rev = 0;

        /// <summary>
        /// Parallel tables: entry l of WlinkLetter prefixes entry l of WlinkCodes in ComboIdWlink,
        /// so an index into the combo is also an index into WlinkCodes. Both tables must keep the
        /// same length and order.
        /// </summary>
        private string[] WlinkLetter = new string[26] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "Y - ", "Z - " };
        private ushort[] WlinkCodes = new ushort[26] { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

        /// <summary>
        /// Raised with the updated ClsInfoPeriferica as sender when a channel is bound to this
        /// remote, so the owner can persist or refresh the list.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;
        /// <summary>
        /// Holds the caller's own list reference, not a copy, so the channel entries edited in
        /// BtSincronizza_Click are visible to the caller. Combo index equals list index because
        /// InitFormData adds names in list order.
        /// </summary>
        public List<ClsInfoPeriferica> LstPeriferiche = new List<ClsInfoPeriferica>();

        /// <summary>
        /// System ID used to address the remote on the pod. It starts as the pod's configured ID,
        /// is replaced by the ID reported in a read reply, and is reset to the pod ID on a read
        /// request and after a disconnect. Writes and disconnects use whatever value it holds at
        /// that moment.
        /// </summary>
        private ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;


        /// <summary>
        /// Starts from a default programming image, which Window_Loaded shows until the first
        /// successful read replaces it.
        /// </summary>
        public FrmWlinkCryptoTwin(List<ClsInfoPeriferica> lstPeriferiche)
        {
            InitializeComponent();

            Det = new PrgWlinkCryptoTwin(null);
            FormLoaded = true;

            LstPeriferiche = lstPeriferiche;
        }

        /// <summary>
        /// Order matters here. The combos are filled before SetDataFromProgramming selects items in
        /// them, and SetComboExtender runs after the router selections exist, so each chain's
        /// enabled state matches the loaded values. Pod events are subscribed last, after the form
        /// is consistent.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.InitUsbPodLibrary();
            InitFormData();
            SetDataFromProgramming();
            SetForm();

            SetComboExtender();

            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();

            ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
            FormLoaded = true;
        }

        /// <summary>
        /// The pod object is application-wide and outlives this window, so the handlers are
        /// detached here. Otherwise later pod replies would still reach this closed form.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// Fills every combo from scratch. It clears items first, so calling it again does not
        /// duplicate entries.
        /// </summary>
        private void InitFormData()
        {
            ComboCanale.Items.Clear();
            foreach (ClsInfoPeriferica p in LstPeriferiche)
            {
                ComboCanale.Items.Add(p.Nome);
            }
            ComboCanale.SelectedIndex = 0;

            // Preselects the first channel that is free, meaning its Codice is 0 or all ones. If
            // none is free, the first channel stays selected.
            int index = LstPeriferiche.FindIndex(x => x.Codice == 0 || x.Codice == UInt32.MaxValue);
            if ((index >= 0) && (index <= ComboCanale.Items.Count))
            {
                ComboCanale.SelectedIndex = index;
            }


            ComboIdWlink.Items.Clear();
            for (int l = 0; l < WlinkCodes.Length; l++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = WlinkLetter[l] + Convert.ToString(WlinkCodes[l]);
                ComboIdWlink.Items.Add(item);
            }


            ComboRouter1.Items.Clear();
            ComboRouter2.Items.Clear();
            ComboRouter3.Items.Clear();
            ComboRouter4.Items.Clear();
            ComboRouter5.Items.Clear();
            ComboRouter6.Items.Clear();

            ComboRouter1.Items.Add("-");
            ComboRouter2.Items.Add("-");
            ComboRouter3.Items.Add("-");
            ComboRouter4.Items.Add("-");
            ComboRouter5.Items.Add("-");
            ComboRouter6.Items.Add("-");

            // Each router combo holds "-" at index 0, then one entry per extender. The entry at
            // combo index i+1 is labelled with address i+16, which is why stored router bytes are
            // the combo index plus 15. For example, index 1 maps to 16 and index 3 maps to 18.
            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }

            ComboRouter1_2.Items.Clear();
            ComboRouter2_2.Items.Clear();
            ComboRouter3_2.Items.Clear();
            ComboRouter4_2.Items.Clear();
            ComboRouter5_2.Items.Clear();
            ComboRouter6_2.Items.Clear();

            ComboRouter1_2.Items.Add("-");
            ComboRouter2_2.Items.Add("-");
            ComboRouter3_2.Items.Add("-");
            ComboRouter4_2.Items.Add("-");
            ComboRouter5_2.Items.Add("-");
            ComboRouter6_2.Items.Add("-");

            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1_2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2_2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3_2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4_2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5_2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6_2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }


            ComboRouter1_3.Items.Clear();
            ComboRouter2_3.Items.Clear();
            ComboRouter3_3.Items.Clear();
            ComboRouter4_3.Items.Clear();
            ComboRouter5_3.Items.Clear();
            ComboRouter6_3.Items.Clear();

            ComboRouter1_3.Items.Add("-");
            ComboRouter2_3.Items.Add("-");
            ComboRouter3_3.Items.Add("-");
            ComboRouter4_3.Items.Add("-");
            ComboRouter5_3.Items.Add("-");
            ComboRouter6_3.Items.Add("-");

            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1_3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2_3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3_3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4_3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5_3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6_3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }


            ComboRouter1_4.Items.Clear();
            ComboRouter2_4.Items.Clear();
            ComboRouter3_4.Items.Clear();
            ComboRouter4_4.Items.Clear();
            ComboRouter5_4.Items.Clear();
            ComboRouter6_4.Items.Clear();

            ComboRouter1_4.Items.Add("-");
            ComboRouter2_4.Items.Add("-");
            ComboRouter3_4.Items.Add("-");
            ComboRouter4_4.Items.Add("-");
            ComboRouter5_4.Items.Add("-");
            ComboRouter6_4.Items.Add("-");

            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1_4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2_4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3_4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4_4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5_4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6_4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }
        }

        private void SetForm()
        {
        }

        /// <summary>
        /// A hop combo is enabled only if every earlier combo in the same chain has a real extender
        /// selected (index above 0). Clearing hop 1 therefore disables hops 2 to 6 of that chain at
        /// once. An index of -1 also counts as unset.
        /// </summary>
        private void SetComboExtender()
        {
            ComboRouter2.IsEnabled = (ComboRouter1.SelectedIndex > 0);
            ComboRouter3.IsEnabled = ((ComboRouter2.SelectedIndex > 0) && (ComboRouter1.SelectedIndex > 0));
            ComboRouter4.IsEnabled = ((ComboRouter3.SelectedIndex > 0) && (ComboRouter2.SelectedIndex > 0) && (ComboRouter1.SelectedIndex > 0));
            ComboRouter5.IsEnabled = ((ComboRouter4.SelectedIndex > 0) && (ComboRouter3.SelectedIndex > 0) && (ComboRouter2.SelectedIndex > 0) && (ComboRouter1.SelectedIndex > 0));
            ComboRouter6.IsEnabled = ((ComboRouter5.SelectedIndex > 0) && (ComboRouter4.SelectedIndex > 0) && (ComboRouter3.SelectedIndex > 0) && (ComboRouter2.SelectedIndex > 0) && (ComboRouter1.SelectedIndex > 0));

            ComboRouter2_2.IsEnabled = (ComboRouter1_2.SelectedIndex > 0);
            ComboRouter3_2.IsEnabled = ((ComboRouter2_2.SelectedIndex > 0) && (ComboRouter1_2.SelectedIndex > 0));
            ComboRouter4_2.IsEnabled = ((ComboRouter3_2.SelectedIndex > 0) && (ComboRouter2_2.SelectedIndex > 0) && (ComboRouter1_2.SelectedIndex > 0));
            ComboRouter5_2.IsEnabled = ((ComboRouter4_2.SelectedIndex > 0) && (ComboRouter3_2.SelectedIndex > 0) && (ComboRouter2_2.SelectedIndex > 0) && (ComboRouter1_2.SelectedIndex > 0));
            ComboRouter6_2.IsEnabled = ((ComboRouter5_2.SelectedIndex > 0) && (ComboRouter4_2.SelectedIndex > 0) && (ComboRouter3_2.SelectedIndex > 0) && (ComboRouter2_2.SelectedIndex > 0) && (ComboRouter1_2.SelectedIndex > 0));

            ComboRouter2_3.IsEnabled = (ComboRouter1_3.SelectedIndex > 0);
            ComboRouter3_3.IsEnabled = ((ComboRouter2_3.SelectedIndex > 0) && (ComboRouter1_3.SelectedIndex > 0));
            ComboRouter4_3.IsEnabled = ((ComboRouter3_3.SelectedIndex > 0) && (ComboRouter2_3.SelectedIndex > 0) && (ComboRouter1_3.SelectedIndex > 0));
            ComboRouter5_3.IsEnabled = ((ComboRouter4_3.SelectedIndex > 0) && (ComboRouter3_3.SelectedIndex > 0) && (ComboRouter2_3.SelectedIndex > 0) && (ComboRouter1_3.SelectedIndex > 0));
            ComboRouter6_3.IsEnabled = ((ComboRouter5_3.SelectedIndex > 0) && (ComboRouter4_3.SelectedIndex > 0) && (ComboRouter3_3.SelectedIndex > 0) && (ComboRouter2_3.SelectedIndex > 0) && (ComboRouter1_3.SelectedIndex > 0));

            ComboRouter2_4.IsEnabled = (ComboRouter1_4.SelectedIndex > 0);
            ComboRouter3_4.IsEnabled = ((ComboRouter2_4.SelectedIndex > 0) && (ComboRouter1_4.SelectedIndex > 0));
            ComboRouter4_4.IsEnabled = ((ComboRouter3_4.SelectedIndex > 0) && (ComboRouter2_4.SelectedIndex > 0) && (ComboRouter1_4.SelectedIndex > 0));
            ComboRouter5_4.IsEnabled = ((ComboRouter4_4.SelectedIndex > 0) && (ComboRouter3_4.SelectedIndex > 0) && (ComboRouter2_4.SelectedIndex > 0) && (ComboRouter1_4.SelectedIndex > 0));
            ComboRouter6_4.IsEnabled = ((ComboRouter5_4.SelectedIndex > 0) && (ComboRouter4_4.SelectedIndex > 0) && (ComboRouter3_4.SelectedIndex > 0) && (ComboRouter2_4.SelectedIndex > 0) && (ComboRouter1_4.SelectedIndex > 0));
        }

        /// <summary>
        /// Selects the predefined entry whose code equals Value. For example, 6795 selects the
        /// first entry, "A - 6795".
        /// </summary>
        private void SetComboWlinkId(UInt16 Value)
        {
            int index = -1;

            for (int l = 0; l < WlinkCodes.Length; l++)
            {
                if (WlinkCodes[l] == Value)
                {
                    index = l;
                    break;
                }
            }

            if (index != -1)
            {
                ComboIdWlink.SelectedIndex = index;
            }
            else
            {
                // A code outside the table clears the selection and puts the raw number in the
                // combo text instead. DatiCorretti later treats selection -1 as a typed ID and
                // validates that text.
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Decodes the status header of a read reply and shows it in ListBoxStato. Fields are read
        /// by fixed position: byte 2 is the device type, bytes 3 and 4 are the version, byte 5
        /// holds the slot bits, bytes 7 and 8 the voltage, and bytes 9 and 10 the temperature.
        /// </summary>
        private void SetInfoData(byte[] buf)
        {
            if (buf == null) return;

            Device = (ClsApplication.enumPeriferiche)buf[2];
            Fw = buf[3];
            Rev = buf[4];
            // Revision is zero-padded to two digits. Fw 1 with Rev 5 gives "1.05".
            string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');

            byte slot = buf[5];
            // Low byte first. buf[7]=0xB8 and buf[8]=0x0B give 3000, which is shown as "3 V" after
            // dividing by 1000.
            UInt16 voltage = (UInt16)((((UInt16)buf[8]) << 8) | buf[7]);
            UInt16 temp = (UInt16)((((UInt16)buf[10]) << 8) | buf[9]);

            // The list updates go through the dispatcher because this method is called from the
            // pod completion handler.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetForm();

                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add((Device.ToString().Replace("_", " ")));
                ListBoxStato.Items.Add("Versione: " + version);
                ListBoxStato.Items.Add("Batteria: " + ((float)(voltage / 1000d)).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");

                string strslot1 = "-";
                string strslot2 = "-";

                // Bit 0 marks slot 1 as fitted, and bit 1 then picks "banda 8" over "banda 4".
                // Bits 2 and 3 do the same for slot 2. For example, slot 0x07 gives slot 1 "banda
                // 8" and slot 2 "banda 4".
                if ((slot & 0x01) != 0)
                {
                    if ((slot & 0x02) != 0) strslot1 = "banda 8"; else strslot1 = "banda 4";
                }
                if ((slot & 0x04) != 0)
                {
                    if ((slot & 0x08) != 0) strslot2 = "banda 8"; else strslot2 = "banda 4";
                }
                ListBoxStato.Items.Add("RFPort slot 1: " + strslot1);
                ListBoxStato.Items.Add("RFPort slot 2: " + strslot2);

            }));
        }

        /// <summary>
        /// Copies Det into the controls. It is the inverse of DatiCorretti, so any flag bit or
        /// router encoding changed here must change there too.
        /// </summary>
        private void SetDataFromProgramming()
        {
            SetComboWlinkId(Det.IdSistema);
            TxtIdPeriferica.Text = Det.IdPeriferica.ToString();

            // Finds the channel whose low 16 bits of Codice equal the peripheral ID. This matches
            // the way BtSincronizza_Click packs Codice. The match selects the channel by the
            // entry's stored index field.
            ClsInfoPeriferica t = LstPeriferiche.Find(x => (x.Codice & 0xffff) == Det.IdPeriferica);
            if (t != null) ComboCanale.SelectedIndex = t.index;
            else
            {
                // With no matching channel, the first channel whose Codice is all ones is
                // selected. Unlike InitFormData, a Codice of 0 is not accepted here.
                int index = LstPeriferiche.FindIndex(x => x.Codice == UInt32.MaxValue);
                if ((index >= 0) && (index <= ComboCanale.Items.Count))
                {
                    ComboCanale.SelectedIndex = index;
                }
            }

            // Flag bit layout shared with DatiCorretti: 0x01 solo mode, 0x02 direct connection,
            // 0x04 no panic, 0x08 panic on any key, 0x10 function key, 0x20 command key.
            ChkConnessioneDiretta.IsChecked = ((Det.Flags & 0x02) != 0);
            ChkNoPanic.IsChecked = ((Det.Flags & 0x04) != 0);
            ChkPanicAnyKey.IsChecked = ((Det.Flags & 0x08) != 0);
            ChkFunctionKey.IsChecked = ((Det.Flags & 0x10) != 0);
            ChkCmdKey.IsChecked = ((Det.Flags & 0x20) != 0);
            ChkSoloMode.IsChecked = ((Det.Flags & 0x01) != 0);

            // The slider range is 1 to 5. Any other value, such as 0 in a blank image, is replaced
            // by 3, and that value is also written back into Det.
            if (((Det.TxPower >= 1) && (Det.TxPower <= 5)))
            {
                slider.Value = Det.TxPower;
                TxtPower.Text = Det.TxPower.ToString() + "/5";
            }
            else
            {
                Det.TxPower = (UInt16)3;
                slider.Value = Det.TxPower;
                TxtPower.Text = Det.TxPower.ToString() + "/5";
            }

            // Stored router byte 0 maps to "-", and a value v maps to combo index v-15. If any
            // assignment throws, the exception is swallowed, so the remaining combos keep their
            // previous selection while earlier ones stay updated.
            try
            {
                // Array index k of Routers1..Routers6 is chain k+1. Routers1 to Routers6 are hops
                // 1 to 6, shown in ComboRouter1.._k+1.
                if (Det.Routers1[0] == 0) ComboRouter1.SelectedIndex = 0;
                else ComboRouter1.SelectedIndex = (int)Det.Routers1[0] - 15;

                if (Det.Routers2[0] == 0) ComboRouter2.SelectedIndex = 0;
                else ComboRouter2.SelectedIndex = (int)Det.Routers2[0] - 15;

                if (Det.Routers3[0] == 0) ComboRouter3.SelectedIndex = 0;
                else ComboRouter3.SelectedIndex = (int)Det.Routers3[0] - 15;

                if (Det.Routers4[0] == 0) ComboRouter4.SelectedIndex = 0;
                else ComboRouter4.SelectedIndex = (int)Det.Routers4[0] - 15;

                if (Det.Routers5[0] == 0) ComboRouter5.SelectedIndex = 0;
                else ComboRouter5.SelectedIndex = (int)Det.Routers5[0] - 15;

                if (Det.Routers6[0] == 0) ComboRouter6.SelectedIndex = 0;
                else ComboRouter6.SelectedIndex = (int)Det.Routers6[0] - 15;

                if (Det.Routers1[1] == 0) ComboRouter1_2.SelectedIndex = 0;
                else ComboRouter1_2.SelectedIndex = (int)Det.Routers1[1] - 15;

                if (Det.Routers2[1] == 0) ComboRouter2_2.SelectedIndex = 0;
                else ComboRouter2_2.SelectedIndex = (int)Det.Routers2[1] - 15;

                if (Det.Routers3[1] == 0) ComboRouter3_2.SelectedIndex = 0;
                else ComboRouter3_2.SelectedIndex = (int)Det.Routers3[1] - 15;

                if (Det.Routers4[1] == 0) ComboRouter4_2.SelectedIndex = 0;
                else ComboRouter4_2.SelectedIndex = (int)Det.Routers4[1] - 15;

                if (Det.Routers5[1] == 0) ComboRouter5_2.SelectedIndex = 0;
                else ComboRouter5_2.SelectedIndex = (int)Det.Routers5[1] - 15;

                if (Det.Routers6[1] == 0) ComboRouter6_2.SelectedIndex = 0;
                else ComboRouter6_2.SelectedIndex = (int)Det.Routers6[1] - 15;

                if (Det.Routers1[2] == 0) ComboRouter1_3.SelectedIndex = 0;
                else ComboRouter1_3.SelectedIndex = (int)Det.Routers1[2] - 15;

                if (Det.Routers2[2] == 0) ComboRouter2_3.SelectedIndex = 0;
                else ComboRouter2_3.SelectedIndex = (int)Det.Routers2[2] - 15;

                if (Det.Routers3[2] == 0) ComboRouter3_3.SelectedIndex = 0;
                else ComboRouter3_3.SelectedIndex = (int)Det.Routers3[2] - 15;

                if (Det.Routers4[2] == 0) ComboRouter4_3.SelectedIndex = 0;
                else ComboRouter4_3.SelectedIndex = (int)Det.Routers4[2] - 15;

                if (Det.Routers5[2] == 0) ComboRouter5_3.SelectedIndex = 0;
                else ComboRouter5_3.SelectedIndex = (int)Det.Routers5[2] - 15;

                if (Det.Routers6[2] == 0) ComboRouter6_3.SelectedIndex = 0;
                else ComboRouter6_3.SelectedIndex = (int)Det.Routers6[2] - 15;

                if (Det.Routers1[3] == 0) ComboRouter1_4.SelectedIndex = 0;
                else ComboRouter1_4.SelectedIndex = (int)Det.Routers1[3] - 15;

                if (Det.Routers2[3] == 0) ComboRouter2_4.SelectedIndex = 0;
                else ComboRouter2_4.SelectedIndex = (int)Det.Routers2[3] - 15;

                if (Det.Routers3[3] == 0) ComboRouter3_4.SelectedIndex = 0;
                else ComboRouter3_4.SelectedIndex = (int)Det.Routers3[3] - 15;

                if (Det.Routers4[3] == 0) ComboRouter4_4.SelectedIndex = 0;
                else ComboRouter4_4.SelectedIndex = (int)Det.Routers4[3] - 15;

                if (Det.Routers5[3] == 0) ComboRouter5_4.SelectedIndex = 0;
                else ComboRouter5_4.SelectedIndex = (int)Det.Routers5[3] - 15;

                if (Det.Routers6[3] == 0) ComboRouter6_4.SelectedIndex = 0;
                else ComboRouter6_4.SelectedIndex = (int)Det.Routers6[3] - 15;
            }
            catch (Exception)
            {
            }


            // Byte 46 of the programming image selects the protocol label. The label is hidden
            // when that byte is 0.
            LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(Det.GetProgramming(false)[46]);
            if (Det.GetProgramming(false)[46] != 0)
            {
                LbWlinkProtocol.Visibility = Visibility.Visible;
            }
            else
            {
                LbWlinkProtocol.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Validates the controls and writes them into Det. It returns false at the first invalid
        /// field, and fields stored before that point remain changed in Det.
        /// </summary>
        public bool DatiCorretti()
        {

            // Selection -1 means the ID was typed or came from an unknown code, and it must lie in
            // 1000..65535. A chosen entry stores its table code directly.
            if (ComboIdWlink.SelectedIndex == -1)
            {
                if (ClsApplication.CheckValueLimits(ComboIdWlink.Text, 1000, 65535))
                {
                    Det.IdSistema = Convert.ToUInt16(ComboIdWlink.Text);
                }
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
            {
                Det.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];
            }


            // The peripheral ID must lie in 512..65535, the same range BtSincronizza_Click checks.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535)) 
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            Det.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);



            // Rebuilt from zero, so any bit outside the six checkboxes is cleared in Det.Flags.
            UInt16 flags = 0;
            if (ChkConnessioneDiretta.IsChecked == true) flags |= 0x0002;
            if (ChkNoPanic.IsChecked == true) flags |= 0x0004;
            if (ChkPanicAnyKey.IsChecked == true) flags |= 0x0008;
            if (ChkFunctionKey.IsChecked == true) flags |= 0x0010;
            if (ChkCmdKey.IsChecked == true) flags |= 0x0020;
            if (ChkSoloMode.IsChecked == true) flags |= 0x0001;
            Det.Flags = flags;
            // The slider value is truncated to an integer step from 1 to 5.
            Det.TxPower = (ushort)slider.Value;


            // Combo index i becomes byte i+15 (index 2 becomes 17), and "-" becomes 0. Each later
            // hop is forced to 0 when the hop stored just before it is 0. This check is chained,
            // so a gap anywhere clears every hop after it, even if that hop's combo still shows an
            // extender.
            if (ComboRouter1.SelectedIndex == 0) Det.Routers1[0] = 0;
            else Det.Routers1[0] = (byte)((int)ComboRouter1.SelectedIndex + 15);

            // This check reads the value just stored for the previous hop, so the statements in
            // each chain must stay in hop order.
            if (ComboRouter2.SelectedIndex == 0 || Det.Routers1[0] == 0) Det.Routers2[0] = 0;
            else Det.Routers2[0] = (byte)((int)ComboRouter2.SelectedIndex + 15);

            if (ComboRouter3.SelectedIndex == 0 || Det.Routers2[0] == 0) Det.Routers3[0] = 0;
            else Det.Routers3[0] = (byte)((int)ComboRouter3.SelectedIndex + 15);

            if (ComboRouter4.SelectedIndex == 0 || Det.Routers3[0] == 0) Det.Routers4[0] = 0;
            else Det.Routers4[0] = (byte)((int)ComboRouter4.SelectedIndex + 15);

            if (ComboRouter5.SelectedIndex == 0 || Det.Routers4[0] == 0) Det.Routers5[0] = 0;
            else Det.Routers5[0] = (byte)((int)ComboRouter5.SelectedIndex + 15);

            if (ComboRouter6.SelectedIndex == 0 || Det.Routers5[0] == 0) Det.Routers6[0] = 0;
            else Det.Routers6[0] = (byte)((int)ComboRouter6.SelectedIndex + 15);



            if (ComboRouter1_2.SelectedIndex == 0) Det.Routers1[1] = 0;
            else Det.Routers1[1] = (byte)((int)ComboRouter1_2.SelectedIndex + 15);

            if (ComboRouter2_2.SelectedIndex == 0 || Det.Routers1[1] == 0) Det.Routers2[1] = 0;
            else Det.Routers2[1] = (byte)((int)ComboRouter2_2.SelectedIndex + 15);

            if (ComboRouter3_2.SelectedIndex == 0 || Det.Routers2[1] == 0) Det.Routers3[1] = 0;
            else Det.Routers3[1] = (byte)((int)ComboRouter3_2.SelectedIndex + 15);

            if (ComboRouter4_2.SelectedIndex == 0 || Det.Routers3[1] == 0) Det.Routers4[1] = 0;
            else Det.Routers4[1] = (byte)((int)ComboRouter4_2.SelectedIndex + 15);

            if (ComboRouter5_2.SelectedIndex == 0 || Det.Routers4[1] == 0) Det.Routers5[1] = 0;
            else Det.Routers5[1] = (byte)((int)ComboRouter5_2.SelectedIndex + 15);

            if (ComboRouter6_2.SelectedIndex == 0 || Det.Routers5[1] == 0) Det.Routers6[1] = 0;
            else Det.Routers6[1] = (byte)((int)ComboRouter6_2.SelectedIndex + 15);



            if (ComboRouter1_3.SelectedIndex == 0) Det.Routers1[2] = 0;
            else Det.Routers1[2] = (byte)((int)ComboRouter1_3.SelectedIndex + 15);

            if (ComboRouter2_3.SelectedIndex == 0 || Det.Routers1[2] == 0) Det.Routers2[2] = 0;
            else Det.Routers2[2] = (byte)((int)ComboRouter2_3.SelectedIndex + 15);

            if (ComboRouter3_3.SelectedIndex == 0 || Det.Routers2[2] == 0) Det.Routers3[2] = 0;
            else Det.Routers3[2] = (byte)((int)ComboRouter3_3.SelectedIndex + 15);

            if (ComboRouter4_3.SelectedIndex == 0 || Det.Routers3[2] == 0) Det.Routers4[2] = 0;
            else Det.Routers4[2] = (byte)((int)ComboRouter4_3.SelectedIndex + 15);

            if (ComboRouter5_3.SelectedIndex == 0 || Det.Routers4[2] == 0) Det.Routers5[2] = 0;
            else Det.Routers5[2] = (byte)((int)ComboRouter5_3.SelectedIndex + 15);

            if (ComboRouter6_3.SelectedIndex == 0 || Det.Routers5[2] == 0) Det.Routers6[2] = 0;
            else Det.Routers6[2] = (byte)((int)ComboRouter6_3.SelectedIndex + 15);


            if (ComboRouter1_4.SelectedIndex == 0) Det.Routers1[3] = 0;
            else Det.Routers1[3] = (byte)((int)ComboRouter1_4.SelectedIndex + 15);

            if (ComboRouter2_4.SelectedIndex == 0 || Det.Routers1[3] == 0) Det.Routers2[3] = 0;
            else Det.Routers2[3] = (byte)((int)ComboRouter2_4.SelectedIndex + 15);

            if (ComboRouter3_4.SelectedIndex == 0 || Det.Routers2[3] == 0) Det.Routers3[3] = 0;
            else Det.Routers3[3] = (byte)((int)ComboRouter3_4.SelectedIndex + 15);

            if (ComboRouter4_4.SelectedIndex == 0 || Det.Routers3[3] == 0) Det.Routers4[3] = 0;
            else Det.Routers4[3] = (byte)((int)ComboRouter4_4.SelectedIndex + 15);

            if (ComboRouter5_4.SelectedIndex == 0 || Det.Routers4[3] == 0) Det.Routers5[3] = 0;
            else Det.Routers5[3] = (byte)((int)ComboRouter5_4.SelectedIndex + 15);

            if (ComboRouter6_4.SelectedIndex == 0 || Det.Routers5[3] == 0) Det.Routers6[3] = 0;
            else Det.Routers6[3] = (byte)((int)ComboRouter6_4.SelectedIndex + 15);

            return true;
        }

        /// <summary>
        /// Runs on the dispatcher so that the pod completion handler can call it from its own
        /// context.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
                BtDisconnetti.IsEnabled = enable;
            }));
        }


        /// <summary>
        /// Buttons stay disabled until UsbPod_UsbPodCompletedDevice re-enables them. The request is
        /// addressed with the pod's own system ID, not the one from an earlier read.
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
            ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.REMOTE_CONTROL_ADDRESSED, false);
        }

        /// <summary>
        /// Det is refreshed from the controls before sending. An invalid field aborts before any
        /// buttons are disabled.
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti()) return;
            EnableButtons(false);
            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.REMOTE_CONTROL_ADDRESSED, Det.GetProgramming(false));
        }

        /// <summary>
        /// The disconnect reply is handled in UsbPod_UsbPodCompletedDevice, which resets IdInUse.
        /// </summary>
        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.REMOTE_CONTROL_ADDRESSED);
        }

        /// <summary>
        /// The pod ID label is refreshed only when the settings dialog returns true.
        /// </summary>
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod i = new FrmImpostazioniUSBPod();
            i.ShowDialog();
            if (i.DialogResult == true) LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so the result lies in 512..65534 and always passes
        /// the 512..65535 check.
        /// </summary>
        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            Random r = new Random();
            TxtIdPeriferica.Text = Convert.ToString(r.Next(512, 65535));
        }

        /// <summary>
        /// Binds the selected channel to this remote. It writes device type, address, index, Codice
        /// and synchro value into the caller's list entry, then raises SincronizzaDispositivo with
        /// that entry.
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (Det == null) return;

            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }

            UInt16 IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            // The ID combo is reset to the application's site code, not to the value held in Det.
            UInt16 IdSistema = ClsApplication.PrgWlinkSiteCode;
            int canale = ComboCanale.SelectedIndex;
            // A channel with Codice 0 or all ones counts as empty and is overwritten directly. Any
            // other value needs confirmation first, and Cancel is the default button.
            if ((LstPeriferiche[canale].Codice == 0) || (LstPeriferiche[canale].Codice == 0xffffffff))
            {
                SetComboWlinkId(IdSistema);

                LstPeriferiche[canale].DeviceType = (byte)Device;
                LstPeriferiche[canale].Address = IdPeriferica;
                LstPeriferiche[canale].index = canale;

                // Codice packs the peripheral ID into the low 16 bits and the crypto code into the
                // high 16 bits. IdPeriferica 1000 (0x03E8) with CryptoCode 0x1234 gives
                // 0x123403E8.
                LstPeriferiche[canale].Codice = (UInt32)((IdPeriferica | (((UInt32)Det.CryptoCode << 16) & 0xffff0000)));
                LstPeriferiche[canale].SynchroValue = Det.SynchroValue;

                SincronizzaDispositivo(LstPeriferiche[canale], EventArgs.Empty);
            }
            else
            {
                // Same update as the empty-channel branch, applied only after the user confirms
                // the overwrite.
                if (MessageBox.Show("Un utente è già presente, sostituire?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning,
                    MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    SetComboWlinkId(IdSistema);

                    LstPeriferiche[canale].DeviceType = (byte)Device;
                    LstPeriferiche[canale].Address = IdPeriferica;
                    LstPeriferiche[canale].index = canale;
                    LstPeriferiche[canale].Codice = (UInt32)(IdPeriferica | (((UInt32)Det.CryptoCode << 16) & 0xffff0000));
                    LstPeriferiche[canale].SynchroValue = Det.SynchroValue;

                    SincronizzaDispositivo(LstPeriferiche[canale], EventArgs.Empty);
                }
            }
        }




        /// <summary>
        /// Only CRYPTO_TWIN_WLINK is accepted. Any other type makes the completion handler refuse
        /// the reply.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device != (byte)ClsApplication.enumPeriferiche.CRYPTO_TWIN_WLINK) 
                return false;
            else 
                return true;
        }

        /// <summary>
        /// Handles every finished pod command. Progress is hidden and the three main buttons are
        /// re-enabled first, whatever the outcome. A non-zero error then stops processing, a
        /// disconnect resets IdInUse, a wrong device type disables editing, and only a
        /// configuration read loads data into Det.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            EnableButtons(true);

            // The pod passes the command result as the sender object rather than in the event
            // args.
            ClsUsbPod.UsbPodCmdData dTemp = (ClsUsbPod.UsbPodCmdData)sender;

            //potrebbe essere un errore comunicazione via usbpod
            if (dTemp.Error != 0)
            {
                string error = ((ClsUsbPod.EnumUsbPodError)dTemp.Error).ToString().Replace("_", " ");
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + dTemp.Error.ToString() + ")", true);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ListBoxStato.Items.Clear();
                }));
                return;
            }

            // The disconnect reply is handled before the device type check, so it succeeds
            // whatever type the reply carries.
            if (dTemp.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_DISCONNECT)
            {
                IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                ClsApplication.ShowMessage("Disconnessione inviata", false);
                return;
            }

            // A wrong device also disables regenerate and synchronise, so nothing read from it can
            // be written or bound. Only a later successful read enables them again.
            if (!PerifericaCorretta(dTemp.TipoPeriferica))
            {
                ClsApplication.ShowMessage("Il dispositivo collegato non è quello corretto", true);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BtScrivi.IsEnabled = false;
                    BtDisconnetti.IsEnabled = false;
                    BtRigenera.IsEnabled = false;
                    BtSincronizza.IsEnabled = false;
                }));
                return;
            }

            //comando jigliet
            if (dTemp.LastCommand == (byte)ClsUsbPod.UsbPodCommands.CMD_WLINK_READ_CONFIGURATION)
            {
                // A read reply without a data buffer is reported as a failure, and Det keeps its
                // previous image.
                if (dTemp.BufferReceived == null)
                {
                    ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }

                if (dTemp.CommunicationHeader != null)
                {
                    SetInfoData(dTemp.CommunicationHeader);
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BtScrivi.IsEnabled = true;
                    BtDisconnetti.IsEnabled = true;
                    BtRigenera.IsEnabled = true;
                    BtSincronizza.IsEnabled = true;
                }));

                // Later writes and disconnects address the remote with the system ID it reported
                // here.
                IdInUse = dTemp.IdInUse;
                Det.SetProgramming(dTemp.BufferReceived);
                // These header fields are read big-endian at positions from EnumJigPosition,
                // unlike the little-endian voltage and temperature that SetInfoData decodes.
                Det.CryptoCode = Utils.BytesToUInt16(dTemp.CommunicationHeader, (int)EnumJigPosition.Crypto_code, TypeEndian.BIG_ENDIAN);
                Det.SynchroValue = Utils.BytesToUInt32(dTemp.CommunicationHeader, (int)EnumJigPosition.Ram_crypto, TypeEndian.BIG_ENDIAN);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SetDataFromProgramming();
                }));
            }
        }

        /// <summary>
        /// Called for each progress notification. The connected, disconnected and completed events
        /// hide the progress display again.
        /// </summary>
        private void UsbPod_UsbPodProgress(object sender, EventArgs e)
        {
            ClsApplication.ShowProgress("USBPod", "Trasferimento dati in corso...");
        }

        /// <summary>
        /// Only the progress display is cleared. Button state is left to the completion handler.
        /// </summary>
        private void UsbPod_UsbPodDisconnected(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        private void UsbPod_UsbPodConnected(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        /// <summary>
        /// Shared by all router combos, so any selection change recomputes the enabled state of all
        /// four chains.
        /// </summary>
        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetComboExtender();
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignores changes raised before the constructor set FormLoaded. The cast to byte
            // truncates the slider value, and TxtPower shows it, for example "4/5".
            if (FormLoaded == false) return;
            byte Value = (byte)e.NewValue;
            TxtPower.Text = Value.ToString() + "/5";
        }
    }
}
