/*
 * Edits a device programming held in a PrgWlinkVision object and moves it to and from the device
 * through the shared ClsApplication.usbPod. Values flow one way into the controls in
 * SetDataFromProgramming and back the other way in DatiCorretti, which validates them and writes
 * them into the same object. Window_Loaded fills the combos and the icon catalogue before the
 * programming is copied in, because selecting indices and looking up icons both need that content,
 * and it subscribes to the pod's events, which Window_Closing removes. Read, write, disconnect and
 * counter-reset calls return at once, and their outcome is handled in
 * UsbPod_UsbPodCompletedDevice, which marshals UI work through the dispatcher and, after a read,
 * reloads the programming and refreshes the form. Synchronising writes this device's address and
 * type into the chosen entry of LstPeriferiche and raises SincronizzaDispositivo.
 */
using FendeLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static TorvaVo.Cls.ClsInfoPeriferica;
using System.Windows.Threading;
using UsbPod;
using TorvaVo.Cls;
using System.Windows.Controls;

namespace TorvaVo.FormPerifericheWlink
{
    /// <summary>
    /// Logica di interazione per FrmWlinkVision.xaml
    /// </summary>
    public partial class FrmWlinkVision : Window
    {
        /// <summary>
        /// Type shown at the top of the status list and stored into a peripheral on
        /// synchronisation, and replaced by byte 2 of the header of a read reply in SetInfoData.
        /// </summary>
        ClsApplication.enumPeriferiche Device = ClsApplication.enumPeriferiche.VISION_WLINK;
        /// <summary>
        /// The slider ValueChanged handlers return early while this is false. Both constructors set
        /// it only after InitializeComponent, so events raised while the XAML is built are ignored.
        /// </summary>
        bool FormLoaded = false; //evita eventi indesiderati all'avvio in esecuzione del programma

        /// <summary>
        /// Raised by BtSincronizza_Click with the updated ClsInfoPeriferica as sender rather than
        /// this window. It is invoked directly, so a handler must be attached before synchronising.
        /// </summary>
        public event EventHandler SincronizzaDispositivo;

        /// <summary>
        /// Firmware major and revision, taken from header bytes 3 and 4 and shown as major.revision
        /// with the revision padded to two digits, e.g. 1 and 5 give "1.05".
        /// </summary>
        int Fw = 1;
        int Rev;

        /// <summary>
        /// Every edit made in this window ends up in this object, and both constructors replace the
        /// initial instance with new PrgWlinkVision(null).
        /// </summary>
        public PrgWlinkVision vision = new PrgWlinkVision();

        /// <summary>
        /// Label prefixes paired by position with WlinkCodes. InitFormData walks WlinkCodes and
        /// indexes this array with the same i, so both arrays must keep the same length (26 each).
        /// </summary>
        string[] WlinkLetter = new string[] { "A - ", "B - ", "C - ", "D - ", "E - ", "F - ", "G - ", "H - ", "I - ", "J - ", "K - ", "L - ", "M - ", "N - ", "O - ", "P - ", "Q - ", "R - ", "S - ", "T - ", "U - ", "V - ", "W - ", "X - ", "T - ", "Z - " };
        /// <summary>
        /// Selectable system IDs. Combo position i means WlinkCodes[i] both when a value is shown
        /// (SetComboWlinkId) and when it is saved (DatiCorretti), so reordering this array changes
        /// what a saved selection means.
        /// </summary>
        ushort[] WlinkCodes = new ushort[] { 6795, 23706, 11342, 56089, 27879, 10174, 31901, 25644, 19427, 23969, 27469, 40097, 32207, 28332, 37582, 46056, 51690, 11706, 52827, 34287, 28138, 43190, 45763, 50391, 55473, 23976 };

        /// <summary>
        /// Only the list constructor sets this, and it keeps the caller's list by reference, so the
        /// entries changed in BtSincronizza_Click are the caller's objects. With the byte[]
        /// constructor it stays empty and the channel combo has no items.
        /// </summary>
        public List<ClsInfoPeriferica> LstPeriferiche = new List<ClsInfoPeriferica>();

        /// <summary>
        /// System ID that pod commands are sent to. It is reset to the configured ID before each
        /// read and after a disconnect, and it takes the reply's IdInUse after a successful read,
        /// so writes, disconnects and counter resets go to the ID that last answered.
        /// </summary>
        ushort IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;

        /// <summary>
        /// Current icon page. The page buttons keep it at 0 or 1, wrapping around, and
        /// VisualizzaIcone shows nothing new for any other value.
        /// </summary>
        int PaginaIcone = 0;
        /// <summary>
        /// Catalogue filled by LoadIcons and searched by enum value both when displaying and when
        /// storing a picked icon.
        /// </summary>
        List<visionIcon> lstIcone = new();

        /// <summary>
        /// Pairs an icon enum value with its image file name and tooltip text. ImgPath is appended
        /// to the icon folder path, so an empty ImgPath passes the bare folder path to the image
        /// loader.
        /// </summary>
        internal class visionIcon
        {
            public PrgVision.enumVisionIcone icona { get; set; }
            public string ImgPath { get; set; }
            public string Descrizione { get; set; }

            public visionIcon(PrgVision.enumVisionIcone icona, string imgPath, string descrizione)
            {
                this.icona = icona;
                ImgPath = imgPath;
                Descrizione = descrizione;
            }
        }

        /// <summary>
        /// Constructor used with a channel list. The programming starts from new
        /// PrgWlinkVision(null) and the controls are filled only when the window loads.
        /// </summary>
        public FrmWlinkVision(List<ClsInfoPeriferica> lstPeriferiche)
        {
            InitializeComponent();
            vision = new PrgWlinkVision(null);
            FormLoaded = true;
            LstPeriferiche = lstPeriferiche;
        }

        /// <summary>
        /// Constructor for programming bytes obtained over LAN. The bytes are loaded into the model
        /// right away, while the controls are filled later in Window_Loaded, and LstPeriferiche
        /// stays empty here.
        /// </summary>
        public FrmWlinkVision(byte[] programmingFromLan)
        {
            InitializeComponent();
            vision = new PrgWlinkVision(null);
            FormLoaded = true;

            vision.SetProgramming(programmingFromLan);
        }

        /// <summary>
        /// The order matters. InitFormData must add the combo items before SetDataFromProgramming
        /// selects indices in them, LoadIcons must fill the catalogue before VisualizzaIcone
        /// searches it, and SetComboExtender runs last because the enabled states depend on the
        /// loaded router selections.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The pod library is initialised each time the window loads, before any pod command
            // can be issued from the buttons.
            ClsApplication.usbPod.InitUsbPodLibrary();
            LoadIcons();
            InitFormData();
            SetDataFromProgramming();
            SetForm();
            SetComboExtender();
            LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            // These subscriptions are on a shared application object, so they must be removed in
            // Window_Closing. Otherwise handlers of a closed window would keep running, and the
            // pod would keep a reference to the window.
            ClsApplication.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// Removes exactly the four handlers added in Window_Loaded, so later pod events no longer
        /// reach this window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ClsApplication.usbPod.UsbPodConnected -= UsbPod_UsbPodConnected;
            ClsApplication.usbPod.UsbPodDisconnected -= UsbPod_UsbPodDisconnected;
            ClsApplication.usbPod.UsbPodProgress -= UsbPod_UsbPodProgress;
            ClsApplication.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;
        }

        /// <summary>
        /// Fills the channel combo, the system ID combo and the four router chains. It must run
        /// before any code that sets SelectedIndex on them.
        /// </summary>
        void InitFormData()
        {
            ComboCanale.Items.Clear();
            foreach (ClsInfoPeriferica item in LstPeriferiche)
            {
                ComboCanale.Items.Add(item.Nome);
            }
            // Starts from the first channel and then prefers the first entry of type SIRENA_WLINK.
            // FindIndex returns -1 when there is none, so the selection stays at 0.
            ComboCanale.SelectedIndex = 0;
            int index = LstPeriferiche.FindIndex(x => x.TipoPeriferica == EnumTipoFunzioneRadio.SIRENA_WLINK);
            if (index >= 0 && index <= ComboCanale.Items.Count)
            {
                ComboCanale.SelectedIndex = index;
            }

            // Each system ID item is a ComboBoxItem whose text joins the letter and the code, e.g.
            // position 0 gives "A - 6795". The combo's SelectedIndex is therefore the position in
            // WlinkCodes.
            ComboIdWlink.Items.Clear();
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = WlinkLetter[i] + Convert.ToString(WlinkCodes[i]);
                ComboIdWlink.Items.Add(cbi);
            }

            #region Router1            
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
            // Each router combo holds "-" at index 0, followed by MaxExtenderWlink extenders. Item
            // k (k ≥ 1) is extender k at address k + 15, e.g. item 1 reads "Wlink Extender 1 |
            // Ind. 16". The load (−15) and save (+15) conversions depend on this layout.
            for (int i = 0; i < ClsApplication.MaxExtenderWlink; i++)
            {
                ComboRouter1.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter2.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter3.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter4.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter5.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
                ComboRouter6.Items.Add("Wlink Extender " + (i + 1).ToString() + " | Ind. " + (i + 16).ToString());
            }
            #endregion

            #region Router2            
            // Chains 2, 3 and 4 get exactly the same item layout as chain 1, so the same
            // index/address arithmetic applies to all four.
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
            #endregion

            #region Router3            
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
            #endregion

            #region Router4            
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
            #endregion
        }

        void SetForm()
        {

        }

        /// <summary>
        /// Treats each chain of six combos as a sequence. Slot n is enabled only when every earlier
        /// slot in the same chain has something other than "-". For example, if slot 1 is set and
        /// slot 2 is "-", slots 3 to 6 are disabled even if they still hold selections. Slot 1 of a
        /// chain is never touched here. The method runs on load and on every router selection
        /// change.
        /// </summary>
        void SetComboExtender()
        {
            #region Router1
            ComboRouter2.IsEnabled = ComboRouter1.SelectedIndex > 0;
            ComboRouter3.IsEnabled = ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter4.IsEnabled = ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter5.IsEnabled = ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            ComboRouter6.IsEnabled = ComboRouter5.SelectedIndex > 0 && ComboRouter4.SelectedIndex > 0 && ComboRouter3.SelectedIndex > 0 && ComboRouter2.SelectedIndex > 0 && ComboRouter1.SelectedIndex > 0;
            #endregion

            #region Router2
            // Chain 2 follows the same rule as chain 1 on its own combos.
            ComboRouter2_2.IsEnabled = ComboRouter1_2.SelectedIndex > 0;
            ComboRouter3_2.IsEnabled = ComboRouter2_2.SelectedIndex > 0 && ComboRouter1_2.SelectedIndex > 0;
            ComboRouter4_2.IsEnabled = ComboRouter3_2.SelectedIndex > 0 && ComboRouter2_2.SelectedIndex > 0 && ComboRouter1_2.SelectedIndex > 0;
            ComboRouter5_2.IsEnabled = ComboRouter4_2.SelectedIndex > 0 && ComboRouter3_2.SelectedIndex > 0 && ComboRouter2_2.SelectedIndex > 0 && ComboRouter1_2.SelectedIndex > 0;
            ComboRouter6_2.IsEnabled = ComboRouter5_2.SelectedIndex > 0 && ComboRouter4_2.SelectedIndex > 0 && ComboRouter3_2.SelectedIndex > 0 && ComboRouter2_2.SelectedIndex > 0 && ComboRouter1_2.SelectedIndex > 0;
            #endregion

            #region Router3
            // Chain 3 follows the same rule on its own combos.
            ComboRouter2_3.IsEnabled = ComboRouter1_3.SelectedIndex > 0;
            ComboRouter3_3.IsEnabled = ComboRouter2_3.SelectedIndex > 0 && ComboRouter1_3.SelectedIndex > 0;
            ComboRouter4_3.IsEnabled = ComboRouter3_3.SelectedIndex > 0 && ComboRouter2_3.SelectedIndex > 0 && ComboRouter1_3.SelectedIndex > 0;
            ComboRouter5_3.IsEnabled = ComboRouter4_3.SelectedIndex > 0 && ComboRouter3_3.SelectedIndex > 0 && ComboRouter2_3.SelectedIndex > 0 && ComboRouter1_3.SelectedIndex > 0;
            ComboRouter6_3.IsEnabled = ComboRouter5_3.SelectedIndex > 0 && ComboRouter4_3.SelectedIndex > 0 && ComboRouter3_3.SelectedIndex > 0 && ComboRouter2_3.SelectedIndex > 0 && ComboRouter1_3.SelectedIndex > 0;
            #endregion

            #region Router4
            // Chain 4 follows the same rule on its own combos.
            ComboRouter2_4.IsEnabled = ComboRouter1_4.SelectedIndex > 0;
            ComboRouter3_4.IsEnabled = ComboRouter2_4.SelectedIndex > 0 && ComboRouter1_4.SelectedIndex > 0;
            ComboRouter4_4.IsEnabled = ComboRouter3_4.SelectedIndex > 0 && ComboRouter2_4.SelectedIndex > 0 && ComboRouter1_4.SelectedIndex > 0;
            ComboRouter5_4.IsEnabled = ComboRouter4_4.SelectedIndex > 0 && ComboRouter3_4.SelectedIndex > 0 && ComboRouter2_4.SelectedIndex > 0 && ComboRouter1_4.SelectedIndex > 0;
            ComboRouter6_4.IsEnabled = ComboRouter5_4.SelectedIndex > 0 && ComboRouter4_4.SelectedIndex > 0 && ComboRouter3_4.SelectedIndex > 0 && ComboRouter2_4.SelectedIndex > 0 && ComboRouter1_4.SelectedIndex > 0;
            #endregion
        }

        /// <summary>
        /// Shows a system ID either as a list choice or as free text. A linear search picks the
        /// first matching position. When there is no match, the selection is cleared and the number
        /// is written into Text, which DatiCorretti reads back whenever SelectedIndex is -1.
        /// </summary>
        void SetComboWlinkId(ushort Value)
        {
            int index = -1;
            for (int i = 0; i < WlinkCodes.Length; i++)
            {
                if (WlinkCodes[i] == Value)
                {
                    index = i;
                    break;
                }
            }

            if (index != -1)
            {
                ComboIdWlink.SelectedIndex = index;
            }
            else
            {
                // Clearing the selection first keeps any previously chosen item from overriding
                // the free text that follows.
                ComboIdWlink.SelectedIndex = -1;
                ComboIdWlink.Text = Convert.ToString(Value);
            }
        }

        /// <summary>
        /// Decodes the header of a read reply into the status list and the counter boxes.
        /// Multi-byte fields are little-endian, low byte first: voltage at 8–9, temperature at
        /// 10–11, working hours at 12–15, sent messages at 16–19 and unconfirmed messages at 20–23.
        /// The buffer must therefore be at least 24 bytes long.
        /// </summary>
        void SetInfoData(byte[] buf)
        {
            // Without a header the status list and counters keep their previous content.
            if (buf == null) return;

            // Overwrites Device with the type the device reports, so a later synchronisation
            // stores the type that was read rather than the initial value.
            Device = (ClsApplication.enumPeriferiche)buf[2];

            Fw = buf[3];
            Rev = buf[4];
            string version = Fw.ToString() + "." + Rev.ToString().PadLeft(2, '0');

            byte slot = buf[5];
            // Low byte first: bytes 0x10, 0x0E give 0x0E10 = 3600, which is shown as 3.6 V because
            // the value is divided by 1000.
            UInt16 voltage = (UInt16)((buf[9] << 8) | buf[8]);
            UInt16 temp = (UInt16)((buf[11] << 8) | buf[10]);
            UInt32 oreLavoro = (UInt32)(((buf[15] << 24) | (buf[14] << 16) | (buf[13] << 8) | (buf[12])));
            // Whole days by integer division, so 50 hours gives 2 days.
            UInt32 giorniLavoro = oreLavoro / 24;
            UInt32 comunicazioniInviate = (UInt32)(((buf[19] << 24) | (buf[18] << 16) | (buf[17] << 8) | (buf[16])));
            UInt32 comunicazioniNonConfermate = (UInt32)(((buf[23] << 24) | (buf[22] << 16) | (buf[21] << 8) | (buf[20])));

            // Called from the pod completion handler, so all control updates go through the UI
            // dispatcher. Invoke waits until they have run.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetForm();

                ListBoxStato.Items.Clear();
                ListBoxStato.Items.Add(Device.ToString().Replace("_", " "));
                ListBoxStato.Items.Add("Versione: " + version);
                ListBoxStato.Items.Add("Batteria: " + ((float)voltage / 1000).ToString() + " V");
                ListBoxStato.Items.Add("Temperatura interna: " + temp.ToString() + " °C");
                ListBoxStato.Items.Add("Ore di erogazione: " + oreLavoro.ToString());
                ListBoxStato.Items.Add("Giorni di erogazione: " + giorniLavoro.ToString());
                // Slot bits describe two RF ports. Bit 0 marks port 1 as present and bit 1 chooses
                // "banda 8" over "banda 4", and bits 2 and 3 do the same for port 2. For example,
                // slot 0x07 gives port 1 "banda 8" and port 2 "banda 4", while an absent port
                // stays "-" whatever its band bit says.
                string Port1 = "-";
                string Port2 = "-";
                if ((slot & 1) != 0)
                {
                    if ((slot & 2) != 0)
                    {
                        Port1 = "banda 8";
                    }
                    else
                    {
                        Port1 = "banda 4";
                    }
                }
                if ((slot & 4) != 0)
                {
                    if ((slot & 8) != 0)
                    {
                        Port2 = "banda 8";
                    }
                    else
                    {
                        Port2 = "banda 4";
                    }
                }
                ListBoxStato.Items.Add("RFPort slot 1: " + Port1);
                ListBoxStato.Items.Add("RFPort slot 2: " + Port2);

                TxtComunicazioniInviate.Text = comunicazioniInviate.ToString();
                TxtComunicazioniNonConfermate.Text = comunicazioniNonConfermate.ToString();

            }));
        }

        /// <summary>
        /// Copies every field of vision into the controls. It runs on load and again after each
        /// successful read, on the UI thread in both cases.
        /// </summary>
        private void SetDataFromProgramming()
        {
            SetComboWlinkId(vision.IdSistema);
            TxtIdPeriferica.Text = vision.IdPeriferica.ToString();
            // The channel is found by matching Address to the peripheral ID, and the combo is set
            // to that entry's stored index rather than its position in the list. With no match the
            // current channel selection is left as it is.
            ClsInfoPeriferica periferica = LstPeriferiche.Find(x => x.Address == vision.IdPeriferica);
            if (periferica != null)
            {
                ComboCanale.SelectedIndex = periferica.index;
            }
            // Volume drives the alarm slider and Contrasto the signalling slider.
            SliderAllarme.Value = (double)vision.Volume;
            SliderSegnalazioni.Value = vision.Contrasto;

            // The text boxes are set explicitly because assigning a slider the value it already
            // has raises no ValueChanged, so the handlers would not refresh them.
            TxtAllarme.Text = SliderAllarme.Value.ToString();
            TxtSegnalazioni.Text = SliderSegnalazioni.Value.ToString();

            // Flag bits are 0x01 solo mode, 0x02 proxy reader, 0x04 tamper excluded and 0x08
            // direct connection. DatiCorretti rebuilds Flags from these four bits only.
            ChkTamperEscluso.IsChecked = (vision.Flags & 0x04) != 0;
            ChkProxyReader.IsChecked = (vision.Flags & 0x02) != 0;
            ChkConnessioneDiretta.IsChecked = (vision.Flags & 0x08) != 0;
            ChkSoloMode.IsChecked = (vision.Flags & 0x01) != 0;

            // An exception inside this block skips every router assignment after the one that
            // raised it, and loading then continues with the icons.
            try
            {
                // Stored value 0 selects "-", and address a selects item a − 15, e.g. 18 selects
                // item 3, "Wlink Extender 3 | Ind. 18".
                if (vision.Routers1[0] == 0)
                {
                    ComboRouter1.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter1.SelectedIndex = vision.Routers1[0] - 15;
                }
                if (vision.Routers1[1] == 0)
                {
                    ComboRouter2.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter2.SelectedIndex = vision.Routers1[1] - 15;
                }
                if (vision.Routers1[2] == 0)
                {
                    ComboRouter3.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter3.SelectedIndex = vision.Routers1[2] - 15;
                }
                if (vision.Routers1[3] == 0)
                {
                    ComboRouter4.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter4.SelectedIndex = vision.Routers1[3] - 15;
                }
                if (vision.Routers1[4] == 0)
                {
                    ComboRouter5.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter5.SelectedIndex = vision.Routers1[4] - 15;
                }
                if (vision.Routers1[5] == 0)
                {
                    ComboRouter6.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter6.SelectedIndex = vision.Routers1[5] - 15;
                }

                // Chain 2 is read from Routers2 with the same mapping.
                if (vision.Routers2[0] == 0)
                {
                    ComboRouter1_2.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter1_2.SelectedIndex = vision.Routers2[0] - 15;
                }
                if (vision.Routers2[1] == 0)
                {
                    ComboRouter2_2.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter2_2.SelectedIndex = vision.Routers2[1] - 15;
                }
                if (vision.Routers2[2] == 0)
                {
                    ComboRouter3_2.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter3_2.SelectedIndex = vision.Routers2[2] - 15;
                }
                if (vision.Routers2[3] == 0)
                {
                    ComboRouter4_2.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter4_2.SelectedIndex = vision.Routers2[3] - 15;
                }
                if (vision.Routers2[4] == 0)
                {
                    ComboRouter5_2.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter5_2.SelectedIndex = vision.Routers2[4] - 15;
                }
                if (vision.Routers2[5] == 0)
                {
                    ComboRouter6_2.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter6_2.SelectedIndex = vision.Routers2[5] - 15;
                }

                // Chain 3 is read from Routers3 with the same mapping.
                if (vision.Routers3[0] == 0)
                {
                    ComboRouter1_3.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter1_3.SelectedIndex = vision.Routers3[0] - 15;
                }
                if (vision.Routers3[1] == 0)
                {
                    ComboRouter2_3.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter2_3.SelectedIndex = vision.Routers3[1] - 15;
                }
                if (vision.Routers3[2] == 0)
                {
                    ComboRouter3_3.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter3_3.SelectedIndex = vision.Routers3[2] - 15;
                }
                if (vision.Routers3[3] == 0)
                {
                    ComboRouter4_3.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter4_3.SelectedIndex = vision.Routers3[3] - 15;
                }
                if (vision.Routers3[4] == 0)
                {
                    ComboRouter5_3.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter5_3.SelectedIndex = vision.Routers3[4] - 15;
                }
                if (vision.Routers3[5] == 0)
                {
                    ComboRouter6_3.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter6_3.SelectedIndex = vision.Routers3[5] - 15;
                }

                // Chain 4 is read from Routers4 with the same mapping.
                if (vision.Routers4[0] == 0)
                {
                    ComboRouter1_4.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter1_4.SelectedIndex = vision.Routers4[0] - 15;
                }
                if (vision.Routers4[1] == 0)
                {
                    ComboRouter2_4.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter2_4.SelectedIndex = vision.Routers4[1] - 15;
                }
                if (vision.Routers4[2] == 0)
                {
                    ComboRouter3_4.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter3_4.SelectedIndex = vision.Routers4[2] - 15;
                }
                if (vision.Routers4[3] == 0)
                {
                    ComboRouter4_4.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter4_4.SelectedIndex = vision.Routers4[3] - 15;
                }
                if (vision.Routers4[4] == 0)
                {
                    ComboRouter5_4.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter5_4.SelectedIndex = vision.Routers4[4] - 15;
                }
                if (vision.Routers4[5] == 0)
                {
                    ComboRouter6_4.SelectedIndex = 0;
                }
                else
                {
                    ComboRouter6_4.SelectedIndex = vision.Routers4[5] - 15;
                }
            }
            catch (Exception)
            {
            }

            // Refreshes the five icon buttons for whichever page is currently shown.
            VisualizzaIcone();

            // Byte 42 of the serialized programming is turned into the label text, and the label
            // is collapsed when that byte is 0. GetProgramming(false) builds the buffer again for
            // each of these two reads.
            LbWlinkProtocol.Content = ClsApplication.GetWlinkProtocol(vision.GetProgramming(false)[42]);
            if (vision.GetProgramming(false)[42] != 0) LbWlinkProtocol.Visibility = System.Windows.Visibility.Visible;
            else LbWlinkProtocol.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Validates the controls and writes them into vision, returning false after showing a
        /// message at the first invalid ID. The system ID is stored before the peripheral ID is
        /// checked, so a failure on the second check leaves the first already written. Volume,
        /// flags and routers are written only when both IDs pass.
        /// </summary>
        public bool DatiCorretti()
        {
            #region ID Sirena
            // Index -1 means a typed value, which must lie within 1000–65535. A list choice is
            // taken from WlinkCodes at the same position.
            if (ComboIdWlink.SelectedIndex == -1)
            {
                if (ClsApplication.CheckValueLimits(ComboIdWlink.Text, 1000, 65535))
                {
                    vision.IdSistema = Convert.ToUInt16(ComboIdWlink.Text);
                }
                else
                {
                    ClsApplication.ShowMessage("ID Wlink non valido [1000 - 65535]", false);
                    return false;
                }
            }
            else
            {
                vision.IdSistema = WlinkCodes[ComboIdWlink.SelectedIndex];
            }
            #endregion

            #region Id Periferica
            // The peripheral ID must lie within 512–65535, the same range that BtRigenera_Click
            // generates and BtSincronizza_Click checks.
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return false;
            }
            else
            {
                vision.IdPeriferica = Convert.ToUInt16(TxtIdPeriferica.Text);
            }
            #endregion

            // The casts drop any fractional part of the slider values.
            vision.Volume = (byte)SliderAllarme.Value;
            vision.Contrasto = (byte)SliderSegnalazioni.Value;
            // Built from zero, so only the four bits handled here can be set in the saved Flags.
            UInt16 flags = 0;
            if (ChkTamperEscluso.IsChecked == true)
            {
                flags |= 0x04;
            }
            if (ChkProxyReader.IsChecked == true)
            {
                flags |= 0x02;
            }
            if (ChkConnessioneDiretta.IsChecked == true)
            {
                flags |= 0x08;
            }
            if (ChkSoloMode.IsChecked == true)
            {
                flags |= 0x01;
            }
            vision.Flags = flags;

            #region Routers1            
            // This is the reverse of the load mapping: item k is saved as address k + 15, and "-"
            // is saved as 0, and so is a slot whose previous slot is 0, so no gap is written.
            if (ComboRouter1.SelectedIndex == 0) { vision.Routers1[0] = 0; } else { vision.Routers1[0] = (byte)(ComboRouter1.SelectedIndex + 15); }
            if (ComboRouter2.SelectedIndex == 0 || vision.Routers1[0] == 0) { vision.Routers1[1] = 0; } else { vision.Routers1[1] = (byte)(ComboRouter2.SelectedIndex + 15); }
            if (ComboRouter3.SelectedIndex == 0 || vision.Routers1[1] == 0) { vision.Routers1[2] = 0; } else { vision.Routers1[2] = (byte)(ComboRouter3.SelectedIndex + 15); }
            if (ComboRouter4.SelectedIndex == 0 || vision.Routers1[2] == 0) { vision.Routers1[3] = 0; } else { vision.Routers1[3] = (byte)(ComboRouter4.SelectedIndex + 15); }
            if (ComboRouter5.SelectedIndex == 0 || vision.Routers1[3] == 0) { vision.Routers1[4] = 0; } else { vision.Routers1[4] = (byte)(ComboRouter5.SelectedIndex + 15); }
            if (ComboRouter6.SelectedIndex == 0 || vision.Routers1[4] == 0) { vision.Routers1[5] = 0; } else { vision.Routers1[5] = (byte)(ComboRouter6.SelectedIndex + 15); }
            #endregion

            #region Routers2
            // Chains 2 to 4 apply the same save rule as chain 1, each to its own array and combos.
            if (ComboRouter1_2.SelectedIndex == 0) { vision.Routers2[0] = 0; } else { vision.Routers2[0] = (byte)(ComboRouter1_2.SelectedIndex + 15); }
            if (ComboRouter2_2.SelectedIndex == 0 || vision.Routers2[0] == 0) { vision.Routers2[1] = 0; } else { vision.Routers2[1] = (byte)(ComboRouter2_2.SelectedIndex + 15); }
            if (ComboRouter3_2.SelectedIndex == 0 || vision.Routers2[1] == 0) { vision.Routers2[2] = 0; } else { vision.Routers2[2] = (byte)(ComboRouter3_2.SelectedIndex + 15); }
            if (ComboRouter4_2.SelectedIndex == 0 || vision.Routers2[2] == 0) { vision.Routers2[3] = 0; } else { vision.Routers2[3] = (byte)(ComboRouter4_2.SelectedIndex + 15); }
            if (ComboRouter5_2.SelectedIndex == 0 || vision.Routers2[3] == 0) { vision.Routers2[4] = 0; } else { vision.Routers2[4] = (byte)(ComboRouter5_2.SelectedIndex + 15); }
            if (ComboRouter6_2.SelectedIndex == 0 || vision.Routers2[4] == 0) { vision.Routers2[5] = 0; } else { vision.Routers2[5] = (byte)(ComboRouter6_2.SelectedIndex + 15); }
            #endregion

            #region Routers3
            if (ComboRouter1_3.SelectedIndex == 0) { vision.Routers3[0] = 0; } else { vision.Routers3[0] = (byte)(ComboRouter1_3.SelectedIndex + 15); }
            if (ComboRouter2_3.SelectedIndex == 0 || vision.Routers3[0] == 0) { vision.Routers3[1] = 0; } else { vision.Routers3[1] = (byte)(ComboRouter2_3.SelectedIndex + 15); }
            if (ComboRouter3_3.SelectedIndex == 0 || vision.Routers3[1] == 0) { vision.Routers3[2] = 0; } else { vision.Routers3[2] = (byte)(ComboRouter3_3.SelectedIndex + 15); }
            if (ComboRouter4_3.SelectedIndex == 0 || vision.Routers3[2] == 0) { vision.Routers3[3] = 0; } else { vision.Routers3[3] = (byte)(ComboRouter4_3.SelectedIndex + 15); }
            if (ComboRouter5_3.SelectedIndex == 0 || vision.Routers3[3] == 0) { vision.Routers3[4] = 0; } else { vision.Routers3[4] = (byte)(ComboRouter5_3.SelectedIndex + 15); }
            if (ComboRouter6_3.SelectedIndex == 0 || vision.Routers3[4] == 0) { vision.Routers3[5] = 0; } else { vision.Routers3[5] = (byte)(ComboRouter6_3.SelectedIndex + 15); }
            #endregion

            #region Routers4
            if (ComboRouter1_4.SelectedIndex == 0) { vision.Routers4[0] = 0; } else { vision.Routers4[0] = (byte)(ComboRouter1_4.SelectedIndex + 15); }
            if (ComboRouter2_4.SelectedIndex == 0 || vision.Routers4[0] == 0) { vision.Routers4[1] = 0; } else { vision.Routers4[1] = (byte)(ComboRouter2_4.SelectedIndex + 15); }
            if (ComboRouter3_4.SelectedIndex == 0 || vision.Routers4[1] == 0) { vision.Routers4[2] = 0; } else { vision.Routers4[2] = (byte)(ComboRouter3_4.SelectedIndex + 15); }
            if (ComboRouter4_4.SelectedIndex == 0 || vision.Routers4[2] == 0) { vision.Routers4[3] = 0; } else { vision.Routers4[3] = (byte)(ComboRouter4_4.SelectedIndex + 15); }
            if (ComboRouter5_4.SelectedIndex == 0 || vision.Routers4[3] == 0) { vision.Routers4[4] = 0; } else { vision.Routers4[4] = (byte)(ComboRouter5_4.SelectedIndex + 15); }
            if (ComboRouter6_4.SelectedIndex == 0 || vision.Routers4[4] == 0) { vision.Routers4[5] = 0; } else { vision.Routers4[5] = (byte)(ComboRouter6_4.SelectedIndex + 15); }
            #endregion

            return true;
        }

        /// <summary>
        /// Marshals to the UI thread because it is also called from the pod completion handler.
        /// Only the read, write and disconnect buttons are affected.
        /// </summary>
        void EnableButtons(bool enable)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BtLeggi.IsEnabled = enable;
                BtScrivi.IsEnabled = enable;
                BtDisconnetti.IsEnabled = enable;
            }));
        }

        /// <summary>
        /// The read goes to the configured system ID, not to the last one that answered. The
        /// buttons stay disabled until the completion handler re-enables them.
        /// </summary>
        private void BtLeggi_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
            ClsApplication.usbPod.LetturaDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.TERMINAL_ADDRESSED, false);
        }

        /// <summary>
        /// Nothing is sent and the buttons stay enabled when validation fails. Otherwise the
        /// freshly serialized programming goes to IdInUse.
        /// </summary>
        private void BtScrivi_Click(object sender, RoutedEventArgs e)
        {
            if (!DatiCorretti()) return;
            EnableButtons(false);
            ClsApplication.usbPod.ProgrammazioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.TERMINAL_ADDRESSED, vision.GetProgramming(false));
        }

        /// <summary>
        /// Its completion resets IdInUse to the configured ID and shows a message.
        /// </summary>
        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {
            EnableButtons(false);
            ClsApplication.usbPod.DisconnessioneDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.TERMINAL_ADDRESSED);
        }

        /// <summary>
        /// The label shows the configured ID only after the dialog returns OK. IdInUse is not
        /// changed here, and the next read picks up the new ID.
        /// </summary>
        private void BtUsbPodData_Click(object sender, RoutedEventArgs e)
        {
            FrmImpostazioniUSBPod frm = new FrmImpostazioniUSBPod();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                LbPodId.Content = "ID: " + ClsApplication.TipoConnessione.IdSistemaWlink.ToString();
            }
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so the result lies in 512–65534, inside the
        /// accepted range. Only the text box changes, and vision gets the value when DatiCorretti
        /// runs.
        /// </summary>
        private void BtRigenera_Click(object sender, RoutedEventArgs e)
        {
            int RandomIdPeriferica;
            Random rnd = new Random();

            RandomIdPeriferica = rnd.Next(512, 65535);
            TxtIdPeriferica.Text = Convert.ToString(RandomIdPeriferica);
        }

        /// <summary>
        /// Writes this device's address and type into the selected channel entry and tells the
        /// subscriber about it.
        /// </summary>
        private void BtSincronizza_Click(object sender, RoutedEventArgs e)
        {
            if (vision == null) return;
            if (!ClsApplication.CheckValueLimits(TxtIdPeriferica.Text, 512, 65535))
            {
                ClsApplication.ShowMessage("Id periferica non valido [512 - 65535]", true);
                return;
            }

            ushort id = Convert.ToUInt16(TxtIdPeriferica.Text);
            // The site code is only shown in the system ID combo here, and vision.IdSistema takes
            // it only when DatiCorretti next runs.
            ushort WlinkId = ClsApplication.PrgWlinkSiteCode;
            int index = ComboCanale.SelectedIndex;
            if (index < 0) return;

            // DeviceType 0 counts as a free channel and is filled without asking. An occupied one
            // is replaced only after OK, and the dialog defaults to Cancel.
            if (LstPeriferiche[index].DeviceType == 0)
            {
                SetComboWlinkId(WlinkId);

                LstPeriferiche[index].DeviceType = (byte)Device;
                LstPeriferiche[index].Address = id;
                // The stored index is what SetDataFromProgramming later uses to reselect this
                // channel.
                LstPeriferiche[index].index = index;
                SincronizzaDispositivo(LstPeriferiche[index], EventArgs.Empty);
            }
            else
            {
                if (MessageBox.Show("Una periferica è già presente, sostituirla?", "Attenzione", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    SetComboWlinkId(WlinkId);

                    LstPeriferiche[index].DeviceType = (byte)Device;
                    LstPeriferiche[index].Address = id;
                    LstPeriferiche[index].index = index;
                    SincronizzaDispositivo(LstPeriferiche[index], EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Accepts only reported type byte 17, and every other value counts as a wrong device.
        /// </summary>
        private bool PerifericaCorretta(byte device)
        {
            if (device == 17)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region UsbPod

        /// <summary>
        /// Handles the end of every pod command. The reply is the UsbPodCmdData passed as sender,
        /// and the branch taken depends on its Error and LastCommand.
        /// </summary>
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            // Progress is hidden and the buttons are re-enabled before the outcome is checked, so
            // a failure still leaves the form usable.
            ClsApplication.HideProgress();
            EnableButtons(true);
            // A sender of any other type makes this cast throw InvalidCastException.
            ClsUsbPod.UsbPodCmdData RecData = (ClsUsbPod.UsbPodCmdData)sender;
            // Any nonzero error code is reported, and the stale status list is cleared before
            // returning.
            if (RecData.Error != 0)
            {
                ClsApplication.ShowMessage("Connessione con dispositivo non riuscita (codice errore " + RecData.Error + ")", true);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ListBoxStato.Items.Clear();
                }));
                return;
            }

            // After a disconnect, commands go back to the configured ID.
            if (RecData.LastCommand == 0xA6)
            {
                IdInUse = ClsApplication.TipoConnessione.IdSistemaWlink;
                ClsApplication.ShowMessage("Disconnessione inviata", false);
            }
            else if (RecData.LastCommand == 0xA7)
            {
                // This branch zeroes the displayed counters, which SetInfoData fills from header
                // bytes 16–23.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TxtComunicazioniInviate.Text = "0";
                    TxtComunicazioniNonConfermate.Text = "0";
                    ClsApplication.ShowMessage("Reset contatori eseguito", false);
                }));
            }
            else
            {
                // For all other commands the reported type must match. On a mismatch, writing,
                // disconnecting, regenerating and synchronising are disabled, while the read
                // button stays enabled so another device can be read.
                if (!PerifericaCorretta(RecData.TipoPeriferica))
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
            }
            // Only this command carries a programming to load, and for it both the payload and the
            // header are used.
            if (RecData.LastCommand == 0xA1)
            {
                if (RecData.BufferReceived == null)
                {
                    ClsApplication.ShowMessage("Connessione con dispositivo non riuscita", true);
                    return;
                }

                // The header is optional here, and without it the status list is left unchanged.
                if (RecData.CommunicationHeader != null)
                {
                    SetInfoData(RecData.CommunicationHeader);
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BtScrivi.IsEnabled = true;
                    BtDisconnetti.IsEnabled = true;
                    BtRigenera.IsEnabled = true;
                    BtSincronizza.IsEnabled = true;
                }));

                // Follow-up commands are addressed to the ID that answered this read.
                IdInUse = RecData.IdInUse;
                // The model must be loaded before the controls are refreshed from it, so this
                // comes before the dispatcher call.
                vision.SetProgramming(RecData.BufferReceived);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SetDataFromProgramming();
                }));
            }
        }


        /// <summary>
        /// Each progress event shows the same progress message again.
        /// </summary>
        private void UsbPod_UsbPodProgress(object sender, EventArgs e)
        {
            ClsApplication.ShowProgress("USBPod", "Trasferimento dati in corso...");
        }

        /// <summary>
        /// Both connect and disconnect only hide the progress display.
        /// </summary>
        private void UsbPod_UsbPodDisconnected(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        private void UsbPod_UsbPodConnected(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
        }

        #endregion

        #region Eventi controlli

        /// <summary>
        /// Mirrors the alarm slider into its text box, truncating the value, e.g. 7.6 shows as 7.
        /// </summary>
        private void SliderInfrarosso_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtAllarme.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Mirrors the signalling slider into its text box the same way.
        /// </summary>
        private void SliderMicroonda_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!FormLoaded) return;
            TxtSegnalazioni.Text = ((int)e.NewValue).ToString();
        }

        /// <summary>
        /// Any router combo change re-evaluates the enabled state of all four chains.
        /// </summary>
        private void ComboBoxRouters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetComboExtender();
        }

        #endregion

        /// <summary>
        /// Rebuilds the icon catalogue, clearing it first so that repeated loads do not add
        /// duplicates. Lookups use List.Find, so with duplicate enum values the first entry would
        /// win.
        /// </summary>
        private void LoadIcons()
        {
            lstIcone.Clear();

            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.NESSUNA_ICONA, "", "Nessuna"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_AIUTO, "", "Aiuto"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_ILLUMINAZIONE, "", "Illuminazione"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_IRRIGAZIONE, "", "Irrigazione"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_MEMO, "memo.png", "Memoria eventi"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_OROLOGIO, "orologio.png", "Orologio"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_RISCALDAMENTO, "", "Riscaldamento"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_SETUP, "pc.png", "Setup"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_TIMER, "timer.png", "Timer"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_TACITAZIONE, "tacitazione.png", "Tacitazione"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_SBLOCCO, "", "Sblocco"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_RETURN, "", "Return"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_ACQUA, "allagamento.png", "Allagamento"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_ALLARME, "allarme.png", "Allarme"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_FUOCO, "incendio.png", "Incendio"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_GAS, "gas.png", "Gas"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_MEDICO, "medico.png", "Medico"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_PISTOLA, "rapina.png", "Rapina"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_DIURNO_1, "giorno1.png", "Giorno 1"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_DIURNO_2, "giorno2.png", "Giorno 2"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_DIURNO_3, "giorno3.png", "Giorno 3"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_NOTTURNO_1, "notte1.png", "Notte 1"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_NOTTURNO_2, "notte2.png", "Notte 2"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_NOTTURNO_3, "notte3.png", "Notte 3"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_ESCLUSIONE, "statolinee.png", "Esclusione"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_BLOCCO, "", "Blocco"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_GSM, "gsm.png", "Gsm"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_ONOFF, "", "On - Off"));
            lstIcone.Add(new visionIcon(PrgVision.enumVisionIcone.ICONA_CAMPANELLO, "cortesia.png", "Cortesia"));
        }


        #region Icone

        /// <summary>
        /// Steps back one page, wrapping from page 0 to page 1.
        /// </summary>
        private void BtPageBack_Click(object sender, RoutedEventArgs e)
        {
            if (PaginaIcone > 0)
            {
                PaginaIcone--;
            }
            else
            {
                PaginaIcone = 1;
            }
            VisualizzaIcone();
        }

        /// <summary>
        /// Steps forward one page, wrapping from page 1 to page 0.
        /// </summary>
        private void BtPageNext_Click(object sender, RoutedEventArgs e)
        {
            if (PaginaIcone < 1)
            {
                PaginaIcone++;
            }
            else
            {
                PaginaIcone = 0;
            }
            VisualizzaIcone();
        }

        /// <summary>
        /// Page 0 shows Icone1 and page 1 shows Icone2, five slots each, on the same five buttons.
        /// Each button's Content must be an Image. A stored byte with no entry in the catalogue
        /// leaves its button showing whatever it showed before, possibly an icon from the other
        /// page.
        /// </summary>
        private void VisualizzaIcone()
        {
            if (PaginaIcone == 0)
            {
                LbPaginaIcone.Content = "Pagina 1";
                visionIcon vi;

                vi = lstIcone.Find(x => (byte)x.icona == vision.Icone1[0]);
                if (vi != null)
                {
                    BtIcon1.ToolTip = vi.Descrizione;
                    ((Image)BtIcon1.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + vi.ImgPath);
                }

                vi = lstIcone.Find(x => (byte)x.icona == vision.Icone1[1]);
                if (vi != null)
                {
                    BtIcon2.ToolTip = vi.Descrizione;
                    ((Image)BtIcon2.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + vi.ImgPath);
                }

                vi = lstIcone.Find(x => (byte)x.icona == vision.Icone1[2]);
                if (vi != null)
                {
                    BtIcon3.ToolTip = vi.Descrizione;
                    ((Image)BtIcon3.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + vi.ImgPath);
                }

                vi = lstIcone.Find(x => (byte)x.icona == vision.Icone1[3]);
                if (vi != null)
                {
                    BtIcon4.ToolTip = vi.Descrizione;
                    ((Image)BtIcon4.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + vi.ImgPath);
                }

                vi = lstIcone.Find(x => (byte)x.icona == vision.Icone1[4]);
                if (vi != null)
                {
                    BtIcon5.ToolTip = vi.Descrizione;
                    ((Image)BtIcon5.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + vi.ImgPath);
                }
            }
            else if (PaginaIcone == 1)
            {
                LbPaginaIcone.Content = "Pagina 2";
                visionIcon vi;

                vi = lstIcone.Find(x => (byte)x.icona == vision.Icone2[0]);
                if (vi != null)
                {
                    BtIcon1.ToolTip = vi.Descrizione;
                    ((Image)BtIcon1.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + vi.ImgPath);
                }

                vi = lstIcone.Find(x => (byte)x.icona == vision.Icone2[1]);
                if (vi != null)
                {
                    BtIcon2.ToolTip = vi.Descrizione;
                    ((Image)BtIcon2.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + vi.ImgPath);
                }

                vi = lstIcone.Find(x => (byte)x.icona == vision.Icone2[2]);
                if (vi != null)
                {
                    BtIcon3.ToolTip = vi.Descrizione;
                    ((Image)BtIcon3.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + vi.ImgPath);
                }

                vi = lstIcone.Find(x => (byte)x.icona == vision.Icone2[3]);
                if (vi != null)
                {
                    BtIcon4.ToolTip = vi.Descrizione;
                    ((Image)BtIcon4.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + vi.ImgPath);
                }

                vi = lstIcone.Find(x => (byte)x.icona == vision.Icone2[4]);
                if (vi != null)
                {
                    BtIcon5.ToolTip = vi.Descrizione;
                    ((Image)BtIcon5.Content).Source = ClsApplication.LoadImageFromPath("/Img/IconeVision/" + vi.ImgPath);
                }
            }
        }

        /// <summary>
        /// Opens the picker and stores the chosen icon in slot 0 of the current page's array. A
        /// choice that is not in the catalogue, or a cancelled dialog, changes nothing.
        /// </summary>
        private void BtIcon1_Click(object sender, RoutedEventArgs e)
        {
            FrmIconeVision frm = new FrmIconeVision();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                visionIcon vi = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
                if (vi != null)
                {
                    if (PaginaIcone == 0)
                    {
                        vision.Icone1[0] = (byte)vi.icona;
                    }
                    if (PaginaIcone == 1)
                    {
                        vision.Icone2[0] = (byte)vi.icona;
                    }
                    VisualizzaIcone();
                }
            }
        }

        /// <summary>
        /// Works like BtIcon1_Click but for slot 1.
        /// </summary>
        private void BtIcon2_Click(object sender, RoutedEventArgs e)
        {
            FrmIconeVision frm = new FrmIconeVision();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                visionIcon vi = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
                if (vi != null)
                {
                    if (PaginaIcone == 0)
                    {
                        vision.Icone1[1] = (byte)vi.icona;
                    }
                    if (PaginaIcone == 1)
                    {
                        vision.Icone2[1] = (byte)vi.icona;
                    }
                    VisualizzaIcone();
                }
            }
        }

        /// <summary>
        /// Works like BtIcon1_Click but for slot 2.
        /// </summary>
        private void BtIcon3_Click(object sender, RoutedEventArgs e)
        {
            FrmIconeVision frm = new FrmIconeVision();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                visionIcon vi = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
                if (vi != null)
                {
                    if (PaginaIcone == 0)
                    {
                        vision.Icone1[2] = (byte)vi.icona;
                    }
                    if (PaginaIcone == 1)
                    {
                        vision.Icone2[2] = (byte)vi.icona;
                    }
                    VisualizzaIcone();
                }
            }
        }

        /// <summary>
        /// Works like BtIcon1_Click but for slot 3.
        /// </summary>
        private void BtIcon4_Click(object sender, RoutedEventArgs e)
        {
            FrmIconeVision frm = new FrmIconeVision();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                visionIcon vi = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
                if (vi != null)
                {
                    if (PaginaIcone == 0)
                    {
                        vision.Icone1[3] = (byte)vi.icona;
                    }
                    if (PaginaIcone == 1)
                    {
                        vision.Icone2[3] = (byte)vi.icona;
                    }
                    VisualizzaIcone();
                }
            }
        }

        /// <summary>
        /// Works like BtIcon1_Click but for slot 4.
        /// </summary>
        private void BtIcon5_Click(object sender, RoutedEventArgs e)
        {
            FrmIconeVision frm = new FrmIconeVision();
            frm.ShowDialog();
            if (frm.DialogResult == true)
            {
                visionIcon vi = lstIcone.Find(x => x.icona == frm.IconaSelezionata);
                if (vi != null)
                {
                    if (PaginaIcone == 0)
                    {
                        vision.Icone1[4] = (byte)vi.icona;
                    }
                    if (PaginaIcone == 1)
                    {
                        vision.Icone2[4] = (byte)vi.icona;
                    }
                    VisualizzaIcone();
                }
            }
        }

        #endregion

        /// <summary>
        /// Unlike the other commands, this one does not disable the buttons. Its outcome arrives in
        /// UsbPod_UsbPodCompletedDevice, whose LastCommand 0xA7 branch is the one that zeroes the
        /// counter boxes.
        /// </summary>
        private void BtResetCounter_Click(object sender, RoutedEventArgs e)
        {
            ClsApplication.usbPod.ResetCounterDispositivoWlink(IdInUse, ClsUsbPod.UsbPodDeviceAddressed.TERMINAL_ADDRESSED);
        }
    }
}
