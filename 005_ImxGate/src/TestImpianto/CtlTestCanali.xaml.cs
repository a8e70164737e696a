/*
 * Shows a live test grid of the panel's programmed channels and polls the panel for their alarm
 * state while the control is loaded. On load it builds one ClsAllarmeRilevatore per programmed
 * channel from ClsApplication.Centrale.prog and sends a system-check command. Each
 * SystemCheckRequestEvent unpacks the returned per-channel bit fields into the rows, appends newly
 * raised alarms to TestChannelRecords.csv and re-arms the polling timer; ErrorEvent re-arms it
 * with a longer wait. TIMER_BUSY and PollingEnable are shared by the timer thread and the event
 * handlers: they stop the timer from sending while a check is pending, and they pause polling
 * while a detector test command awaits its reply. Buttons send test on, off and antimask commands
 * to the selected detector, and a double-click opens the matching Rs or Wlink programming window.
 * While an Rs window is open, its RsDeviceController requests are bridged to panel commands.
 */
using TorvaVo;
using TorvaVo.Cls;
using TorvaVo.FormPerifericheRs;
using TorvaVo.FormPerifericheWlink;
using ImxGate.Cls;
using iMX;
using iMX.CustomArgs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ClsApplication = ImxGate.Cls.ClsApplication;

namespace ImxGate.TestImpianto
{
    /// <summary>
    /// Logica di interazione per ctlTestCanali.xaml
    /// </summary>
    public partial class CtlTestCanali : UserControl
    {
        // Classe per la configurazione dei rilevatori
        public class ClsAllarmeRilevatore
        {
            /// <summary>
            /// Set by GridCanali_SelectionChanged on the highlighted row and cleared on the
            /// previous one. ImgSelezionato turns it into the red or plain ball image.
            /// </summary>
            public bool Selezionato { get; set; }
            
            /// <summary>
            /// Zero-based channel position in the panel programming arrays. It is also the position
            /// in the 80-entry bit tables that AggiornaDatiUI builds, and StringNumero shows it
            /// one-based.
            /// </summary>
            public int Index{ get; set; }
            public string Nome { get; set; }
            /// <summary>
            /// CaricaDatiCentrale sets this to true for every row it builds. Most image getters
            /// return null when it is false.
            /// </summary>
            public bool IsCanale { get; set; }
            /// <summary>
            /// True for the first NumIplus*10 channels. Those rows show "Iplus" as their device,
            /// get no detector images and are refused by the test and programming commands.
            /// </summary>
            public bool IsIplus { get; set; }
            /// <summary>
            /// Holds the masked bit from the system check, so an active alarm is that bit's value
            /// (1, 2, 4 … 128) rather than 1. Only zero versus nonzero matters to the getters and
            /// to CheckMemorieDiAllarme. The same holds for AperturaC1, AperturaC2, Tamper,
            /// Inerziale, Vibrazione, Mascheramento, Rimozione and Stazionamento.
            /// </summary>
            public int Apertura { get; set; }
            /// <summary>
            /// Overwritten from UltimoStatoCanali on every poll.
            /// </summary>
            public int LastState { get; set; }
            /// <summary>
            /// Read from PrgCanaleStato when the list is built. ImgStatoLineaCanale draws it.
            /// </summary>
            public int Stato { get; set; }
            public UInt16 InputVoltage { get; set; }
            /// <summary>
            /// Detector address, on which getters and commands branch with different thresholds.
            /// Battery, RSSI and day getters return null up to 80. The test buttons send Wlink
            /// frames from 80 up. Programming opens an Rs window up to 80 and sends a Wlink command
            /// from 512 up.
            /// </summary>
            public int Indirizzo { get; set; }
            /// <summary>
            /// Device type code, cast to ClsApplication.enumPeriferiche for the name, the
            /// capability checks and the choice of programming window.
            /// </summary>
            public int Dispositivo { get; set; }
            public int AperturaC1 { get; set; }
            public int AperturaC2 { get; set; }
            public int Tamper { get; set; }
            public int Inerziale { get; set; }
            public int Vibrazione { get; set; }
            public int Mascheramento { get; set; }
            public int Rimozione { get; set; }
            /// <summary>
            /// SupervisioneFallita and BatteriaScarica are copied on every poll without a memo
            /// flag, so CheckMemorieDiAllarme never writes them to the records file.
            /// BatteriaScarica drives ImgBatterie.
            /// </summary>
            public int SupervisioneFallita { get; set; }
            public int BatteriaScarica { get; set; }
            public int Stazionamento { get; set; }
            /// <summary>
            /// Bar level 0 to 5 from GetReadableRadioLevel for the receive path, drawn by ImgRssi.
            /// TxRssi is derived the same way from the transmit channel data.
            /// </summary>
            public int RxRssi { get; set; }
            public int TxRssi { get; set; }
            public int AllarmeTemperatura { get; set; }

            /// <summary>
            /// The memo flags record that the current alarm of that kind has already been logged.
            /// AggiornaDatiUI clears a flag whenever its value changes, and CheckMemorieDiAllarme
            /// sets it when it writes, so each rise from zero to nonzero writes one record. They
            /// are plain fields rather than properties, so WPF bindings cannot see them; they only
            /// steer logging.
            /// </summary>
            public bool MemoApertura;
            public bool MemoC1;
            public bool MemoC2;
            public bool MemoTamper;
            public bool MemoInerziale;
            public bool MemoVibrazione;
            public bool MemoMascheramento;
            public bool MemoRimozione;
            public bool MemoStazionamento;
            /// <summary>
            /// Loaded once from GetWlinkDetectorWorkingHours. The getters below read its low 24
            /// bits as hours and its top byte as a battery percentage.
            /// </summary>
            public UInt32 OreLavoroU32 { get; set; }


            // Proprietà
            public string StringGiorniLavoro
            {
                // Null for addresses up to 80. Otherwise it gives whole days from the low 24 bits.
                // Example: 0x32000031 keeps 0x31 = 49 hours, and integer division 49 / 24 gives
                // "2".
                get
                {
                    if (Indirizzo <= 80)
                        return null;
                    return Convert.ToString(((OreLavoroU32 & 0xffffff) / 24));
                }
            }
            public string StringPercentualeBatteria
            {
                // Null for addresses up to 80. The top byte is the percentage, and 0 is shown as
                // "-". Example: 0x32000031 gives 0x32 = 50, so "50%".
                get
                {
                    if (Indirizzo <= 80)
                        return null;
                    byte Perc = (byte)(OreLavoroU32 >> 24);
                    if (Perc == 0)
                        return "-";
                    else
                        return Convert.ToString(Perc) + "%";
                }
            }
            /// <summary>
            /// One-based for display: Index 0 shows as "1".
            /// </summary>
            public string StringNumero { get { return Convert.ToString(Index + 1); } }
            public BitmapImage ImgStatoLineaCanale { get { return ClsApplication.ImmagineStatoLineaCanale(Stato); } }
            /// <summary>
            /// Only channel rows get a device picture; others bind to null and show nothing.
            /// </summary>
            public BitmapImage ImgDispositivo { get { if (IsCanale) return ClsApplication.ImmaginePeriferica(Dispositivo); else return null; } }
            public string StringDispositivo
            {
                // Iplus rows read "Iplus" whatever their device code. Otherwise this is the enum
                // member name with underscores turned into spaces; a code with no matching member
                // prints as its number, as Enum.ToString does.
                get
                {
                    if (IsIplus)
                        return "Iplus";
                    return ((ClsApplication.enumPeriferiche)Dispositivo).ToString().Replace("_", " ");
                }
            }
            public BitmapImage ImgApertura
            {
                // A new image is built on every read, and Items.Refresh re-reads it on each poll.
                // Unlike the other detector images it does not check IsCanale. Any nonzero
                // Apertura selects the red alarm image.
                get
                {
                    BitmapImage myBitmapImage = new BitmapImage();

                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    myBitmapImage.BeginInit();
                    if (Apertura != 0)
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_alarm_red_96.png", System.UriKind.RelativeOrAbsolute);
                    else
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_rest_96.png", System.UriKind.RelativeOrAbsolute);
                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }
            public BitmapImage ImgC1
            {
                get
                {
                    // Null for non-channel rows, Iplus rows and device types for which
                    // DetectorHasC1C2 returns false, so the column stays blank for them. The byte
                    // cast keeps only the low 8 bits of Dispositivo.
                    if (!IsCanale)
                        return null;
                    if (IsIplus)
                        return null;
                    if (!ClsApplication.DetectorHasC1C2((byte)Dispositivo))
                        return null;
                    BitmapImage myBitmapImage = new BitmapImage();

                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    myBitmapImage.BeginInit();
                    if (AperturaC1 != 0)
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_alarm_red_96.png", System.UriKind.RelativeOrAbsolute);
                    else
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_rest_96.png", System.UriKind.RelativeOrAbsolute);
                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }
            public BitmapImage ImgC2
            {
                get
                {
                    // Same guards as ImgC1, applied to AperturaC2.
                    if (!IsCanale)
                        return null;
                    if (IsIplus)
                        return null;
                    if (!ClsApplication.DetectorHasC1C2((byte)Dispositivo))
                        return null;
                    BitmapImage myBitmapImage = new BitmapImage();

                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    myBitmapImage.BeginInit();
                    if (AperturaC2 != 0)
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_alarm_red_96.png", System.UriKind.RelativeOrAbsolute);
                    else
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_rest_96.png", System.UriKind.RelativeOrAbsolute);
                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }
            public BitmapImage ImgTamper
            {
                get
                {
                    // Only the channel and Iplus guards apply here, with no device-type check, so
                    // every non-Iplus channel row shows a tamper image.
                    if (!IsCanale)
                        return null;
                    if (IsIplus)
                        return null;
                    BitmapImage myBitmapImage = new BitmapImage();

                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    myBitmapImage.BeginInit();
                    if (Tamper != 0)
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_alarm_red_96.png", System.UriKind.RelativeOrAbsolute);
                    else
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_rest_96.png", System.UriKind.RelativeOrAbsolute);
                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }
            public BitmapImage ImgAntimask
            {
                get
                {
                    // Shown only where DetectorHasAntimask accepts the device type, and driven by
                    // Mascheramento.
                    if (!IsCanale)
                        return null;
                    if (IsIplus)
                        return null;
                    if (!ClsApplication.DetectorHasAntimask((byte)Dispositivo))
                        return null;
                    BitmapImage myBitmapImage = new BitmapImage();

                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    myBitmapImage.BeginInit();
                    if (Mascheramento != 0)
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_alarm_red_96.png", System.UriKind.RelativeOrAbsolute);
                    else
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_rest_96.png", System.UriKind.RelativeOrAbsolute);
                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }
            public BitmapImage ImgVibrazione
            {
                get
                {
                    // Vibration and inertial images share the DetectorHasMems gate but read
                    // separate fields.
                    if (!IsCanale)
                        return null;
                    if (IsIplus)
                        return null;
                    if (!ClsApplication.DetectorHasMems((byte)Dispositivo))
                        return null;
                    BitmapImage myBitmapImage = new BitmapImage();

                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    myBitmapImage.BeginInit();
                    if (Vibrazione != 0)
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_alarm_red_96.png", System.UriKind.RelativeOrAbsolute);
                    else
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_rest_96.png", System.UriKind.RelativeOrAbsolute);
                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }
            public BitmapImage ImgInerziale
            {
                get
                {
                    // Same DetectorHasMems gate as ImgVibrazione, driven by Inerziale.
                    if (!IsCanale)
                        return null;
                    if (IsIplus)
                        return null;
                    if (!ClsApplication.DetectorHasMems((byte)Dispositivo))
                        return null;
                    BitmapImage myBitmapImage = new BitmapImage();

                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    myBitmapImage.BeginInit();
                    if (Inerziale != 0)
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_alarm_red_96.png", System.UriKind.RelativeOrAbsolute);
                    else
                        myBitmapImage.UriSource = new System.Uri("/Img/sensor_rest_96.png", System.UriKind.RelativeOrAbsolute);
                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }
            public BitmapImage ImgBatterie
            {
                // Null for non-channel rows, Iplus rows and addresses up to 80. A nonzero
                // BatteriaScarica overrides the percentage and shows the empty icon.
                get
                {
                    if (!IsCanale)
                        return null;
                    if (IsIplus)
                        return null;
                    if (Indirizzo <= 80)
                        return null;
                    BitmapImage myBitmapImage = new BitmapImage();

                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    myBitmapImage.BeginInit();
                    if (BatteriaScarica != 0)
                    {
                        myBitmapImage.UriSource = new System.Uri("/Img/battery_0.png", System.UriKind.RelativeOrAbsolute);
                    }
                    else
                    {
                        // The top byte of OreLavoroU32 selects the icon by band: 1-5, 6-20, 21-40,
                        // 41-60, 61-85 and above 85. Example: 50 falls in 41-60 and gives
                        // battery_60, and 85 still gives battery_80.
                        byte Perc = (byte)(OreLavoroU32 >> 24);
                        if (Perc > 0)
                        {
                            if(Perc <= 5)
                                myBitmapImage.UriSource = new System.Uri("/Img/battery_0.png", System.UriKind.RelativeOrAbsolute);
                            else if(Perc <= 20)
                                myBitmapImage.UriSource = new System.Uri("/Img/battery_20.png", System.UriKind.RelativeOrAbsolute);
                            else if (Perc <= 40)
                                myBitmapImage.UriSource = new System.Uri("/Img/battery_40.png", System.UriKind.RelativeOrAbsolute);
                            else if (Perc <= 60)
                                myBitmapImage.UriSource = new System.Uri("/Img/battery_60.png", System.UriKind.RelativeOrAbsolute);
                            else if (Perc <= 85)
                                myBitmapImage.UriSource = new System.Uri("/Img/battery_80.png", System.UriKind.RelativeOrAbsolute);
                            else
                                myBitmapImage.UriSource = new System.Uri("/Img/battery_100.png", System.UriKind.RelativeOrAbsolute);
                        }
                        else
                        {
                            // A zero percentage, which StringPercentualeBatteria shows as "-", is
                            // drawn as a full battery.
                            myBitmapImage.UriSource = new System.Uri("/Img/battery_100.png", System.UriKind.RelativeOrAbsolute);
                        }

                    }

                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }
            public BitmapImage ImgRssi
            {
                // Null for addresses up to 80 and for Iplus rows. Each level from 0 to 5, the
                // range GetReadableRadioLevel returns, selects one w_power image.
                get
                {
                    if (Indirizzo <= 80)
                        return null;
                    if (IsIplus)
                        return null;
                    BitmapImage myBitmapImage = new BitmapImage();

                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    myBitmapImage.BeginInit();
                    if (RxRssi == 0)
                        myBitmapImage.UriSource = new System.Uri("/Img/w_power_0.png", System.UriKind.RelativeOrAbsolute);
                    if(RxRssi == 1)
                        myBitmapImage.UriSource = new System.Uri("/Img/w_power_1.png", System.UriKind.RelativeOrAbsolute);
                    if(RxRssi == 2)
                        myBitmapImage.UriSource = new System.Uri("/Img/w_power_2.png", System.UriKind.RelativeOrAbsolute);
                    if (RxRssi == 3)
                        myBitmapImage.UriSource = new System.Uri("/Img/w_power_3.png", System.UriKind.RelativeOrAbsolute);
                    if(RxRssi == 4)
                        myBitmapImage.UriSource = new System.Uri("/Img/w_power_4.png", System.UriKind.RelativeOrAbsolute);
                    if(RxRssi == 5)
                        myBitmapImage.UriSource = new System.Uri("/Img/w_power_5.png", System.UriKind.RelativeOrAbsolute);
                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }
            public BitmapImage ImgSelezionato
            {
                // Red ball for the highlighted row and plain ball for the others, following
                // Selezionato.
                get
                {
                    BitmapImage myBitmapImage = new BitmapImage();

                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    myBitmapImage.BeginInit();
                    if (Selezionato)
                        myBitmapImage.UriSource = new System.Uri("/Img/ball_device_red.png", System.UriKind.RelativeOrAbsolute);
                    else
                        myBitmapImage.UriSource = new System.Uri("/Img/ball_device.png", System.UriKind.RelativeOrAbsolute);
                    myBitmapImage.EndInit();
                    return myBitmapImage;
                }
            }

            /// <summary>
            /// Clears every memo flag, so any alarm still active is logged again on the next
            /// CheckMemorieDiAllarme. It is called for each row when the list is built and for all
            /// rows by the logs reset button.
            /// </summary>
            public void ResetMemo()
            {
                MemoApertura = false;
                MemoC1 = false;
                MemoC2 = false;
                MemoTamper = false;
                MemoInerziale = false;
                MemoVibrazione = false;
                MemoMascheramento = false;
                MemoRimozione = false;
                MemoStazionamento = false;
            }
        }

        /// <summary>
        /// Command codes passed to ClsApplication.Centrale.AddCommand with a parameter buffer,
        /// which is null for the system check. The control hears back through the Centrale events
        /// subscribed in Loaded and in InitRsDeviceInterface.
        /// </summary>
        private const byte CMD_READ_SYSTEM_CHECK = 19;
        private const byte CMD_READ_WLINK_DETECTOR_PROG_START = 29;
        private const byte CMD_WLINK_DETECTOR_TEST = 30;
        private const byte CMD_READ_RS_DETECTOR_PROG = 35;
        private const byte CMD_WRITE_RS_DETECTOR_PROG = 36;
        private const byte CMD_RS_DETECTOR_TEST = 37;
        private const byte CMD_READ_RS_DETECTOR_TYPE = 52;

        /// <summary>
        /// Row currently highlighted, kept so its Selezionato can be cleared when the grid
        /// selection moves.
        /// </summary>
        private ClsAllarmeRilevatore SelectedElement;
        /// <summary>
        /// Grid source, rebuilt by CaricaDatiCentrale. The rows raise no change notifications, so
        /// every update is followed by GridCanali.Items.Refresh to re-read their getters.
        /// </summary>
        public ObservableCollection<ClsAllarmeRilevatore> ListRilevatori = new ObservableCollection<ClsAllarmeRilevatore>();

        public CtlTestCanali()
        {
            InitializeComponent();
        }

        bool FormLoaded = false;
        /// <summary>
        /// Cleared by Stop and by the test buttons while a test command awaits its reply. Timer
        /// ticks send nothing while it is false.
        /// </summary>
        public bool PollingEnable = false;
        /// <summary>
        /// Set when a system check is sent and cleared by the reply, error and test handlers. Timer
        /// callbacks and event handlers share it so a tick does not send a new check while one is
        /// pending.
        /// </summary>
        public bool TIMER_BUSY = false;
        /// <summary>
        /// Milliseconds between checks: 800 after a successful reply, 20000 after ErrorEvent.
        /// </summary>
        private int POLLING_TIME = 800;
        private int POLLING_TIME_WAIT = 20000;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread rather than the UI thread.
        /// Loaded creates it and Unloaded disposes it, so each load gets a fresh timer.
        /// </summary>
        private System.Timers.Timer tmrPolling;
        /// <summary>
        /// Handlers are attached before the first check is sent so its reply reaches them. The
        /// timer is created disabled and the first check goes out directly through InviaComandi.
        /// The reply handler then enables the timer, so polling starts on the first response rather
        /// than after a tick.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            ClsApplication.Centrale.SystemCheckRequestEvent += Centrale_SystemCheckRequestEvent;
            ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;
            ClsApplication.Centrale.RsDetectorTestCommandEvent += Centrale_RsDetectorTestCommandEvent;
            ClsApplication.Centrale.WlinkTestCommandEvent += Centrale_WlinkTestCommandEvent;
            ClsApplication.Centrale.WlinkProgrammingCommandEvent += Centrale_WlinkProgrammingCommandEvent;

            // Rows must exist before the first reply arrives, because AggiornaDatiUI only updates
            // rows already in the list.
            CaricaDatiCentrale();
            ClsApplication.Centrale.KeepSocketOpen = false;
            tmrPolling = new System.Timers.Timer(POLLING_TIME);
            tmrPolling.Elapsed += TmrPolling_Elapsed;
            FormLoaded = true;
            PollingEnable = true;
            // Start stays disabled because polling begins at once. The test reply handlers later
            // read BtStart.IsEnabled to decide whether to resume polling.
            BtStart.IsEnabled = false;
            tmrPolling.Enabled = false;
            LbTestStato.Content = "ON";
            LbTestStato.Style = (Style)FindResource("LabelSuccess");
            InviaComandi();
        }


        /// <summary>
        /// After any Centrale error, this hides the progress, lets RsDeviceController handle the
        /// error and re-arms the timer with the 20-second wait. Clearing TIMER_BUSY lets the next
        /// tick send a check again.
        /// </summary>
        private void Centrale_ErrorEvent(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            RsDeviceController.HandleError();
            tmrPolling.Interval = POLLING_TIME_WAIT;
            tmrPolling.Enabled = true;
            TIMER_BUSY = false;
        }

        /// <summary>
        /// Mirrors Loaded: it stops and disposes the timer and removes every Centrale handler, so a
        /// reloaded control does not receive each event twice.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            tmrPolling.Enabled = false;
            tmrPolling.Elapsed -= TmrPolling_Elapsed;
            tmrPolling.Dispose();
            ClsApplication.Centrale.SystemCheckRequestEvent -= Centrale_SystemCheckRequestEvent;
            ClsApplication.Centrale.ErrorEvent -= Centrale_ErrorEvent;
            ClsApplication.Centrale.RsDetectorTestCommandEvent -= Centrale_RsDetectorTestCommandEvent;
            ClsApplication.Centrale.WlinkTestCommandEvent -= Centrale_WlinkTestCommandEvent;
            ClsApplication.Centrale.WlinkProgrammingCommandEvent -= Centrale_WlinkProgrammingCommandEvent;
            GC.Collect();
        }

        /// <summary>
        /// Runs on a timer thread at each interval, with AutoReset left at its default of true. It
        /// sends only when polling is on and no check is pending.
        /// </summary>
        private void TmrPolling_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (PollingEnable && !TIMER_BUSY)
            {
                InviaComandi();
            }
        }

        /// <summary>
        /// Marks a check as pending before handing it to Centrale, so later ticks skip until a
        /// reply or error handler clears the flag.
        /// </summary>
        private void InviaComandi()
        {
            TIMER_BUSY = true;
            ClsApplication.Centrale.AddCommand(CMD_READ_SYSTEM_CHECK, null);
        }

        /// <summary>
        /// Adds one row per channel that has a device code, or per Iplus channel whose group mask
        /// is nonzero. Example with NumIplus = 2: channels 0-19 are Iplus, so channel 5 with no
        /// device but groups set is listed, while channel 25 with no device is not.
        /// </summary>
        private void CaricaDatiCentrale()
        {
            ListRilevatori.Clear();
            for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
            {
                if (ClsApplication.Centrale.prog.PrgCanaleDispositivo[i] != 0 || ( i < ClsApplication.Centrale.head.NumIplus * 10 && ClsApplication.Centrale.prog.PrgCanaleGruppi[i] != 0))
                {
                    ClsAllarmeRilevatore clsAllarmeRilevatore = new ClsAllarmeRilevatore();
                    clsAllarmeRilevatore.Index = i;
                    clsAllarmeRilevatore.IsCanale = true;
                    // The same NumIplus*10 bound as the inclusion test decides which rows are
                    // Iplus.
                    if (i < ClsApplication.Centrale.head.NumIplus * 10)
                    {
                        clsAllarmeRilevatore.IsIplus = true;
                    }
                    else
                    {
                        clsAllarmeRilevatore.IsIplus = false;
                    }
                    clsAllarmeRilevatore.Nome = ClsApplication.GetChannelName(i);
                    clsAllarmeRilevatore.Stato = ClsApplication.Centrale.prog.PrgCanaleStato[i];
                    clsAllarmeRilevatore.Dispositivo = ClsApplication.Centrale.prog.PrgCanaleDispositivo[i];
                    clsAllarmeRilevatore.Indirizzo = ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i];
                    // The working-hours word is read only here, since polling does not refresh it.
                    // Battery icon, percentage and days therefore reflect the programming data
                    // held when the list was built.
                    clsAllarmeRilevatore.OreLavoroU32 = ClsApplication.Centrale.prog.GetWlinkDetectorWorkingHours(i);
                    // Starting with clear memos means any alarm active on the first poll is
                    // logged.
                    clsAllarmeRilevatore.ResetMemo();
                    this.ListRilevatori.Add(clsAllarmeRilevatore);
                }
            }
            // Reassigning the source and refreshing makes the grid pick up the rebuilt list.
            this.GridCanali.ItemsSource = this.ListRilevatori;
            this.GridCanali.Items.Refresh();
        }

        /// <summary>
        /// Reply to the system check: it updates the rows from Centrale.temp.SystemCheck and
        /// re-arms the timer at 800 ms. The catch re-arms it the same way, so a failed update does
        /// not stop polling.
        /// </summary>
        private void Centrale_SystemCheckRequestEvent(object sender, EventArgs e)
        {
            try
            {
                ClsApplication.HideProgress();
                AggiornaDatiUI();
                tmrPolling.Interval = POLLING_TIME;
                tmrPolling.Enabled = true;
                TIMER_BUSY = false;
            }
            catch (Exception )
            {
                tmrPolling.Interval = POLLING_TIME;
                tmrPolling.Enabled = true;
                TIMER_BUSY = false;
            }
        }

        /// <summary>
        /// Runs after a Wlink test command. On the UI thread, because BtStart is a WPF control, it
        /// resumes polling only while the test is ON (Start disabled), clears TIMER_BUSY and
        /// briefly shows a check mark.
        /// </summary>
        private void Centrale_WlinkTestCommandEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ClsApplication.HideProgress();
                PollingEnable = !BtStart.IsEnabled;
                tmrPolling.Enabled = true;
                TIMER_BUSY = false;
                ClsApplication.ShowTimedCheck(1f);
            }));

        }


        /// <summary>
        /// Same steps as the Wlink handler, but only the BtStart read goes through the dispatcher.
        /// The timer and flags are set on the calling thread.
        /// </summary>
        private void Centrale_RsDetectorTestCommandEvent(object sender, EventArgs e)
        {
            ClsApplication.HideProgress();
            PollingEnable = Application.Current.Dispatcher.Invoke(() => !BtStart.IsEnabled);
            tmrPolling.Enabled = true;
            TIMER_BUSY = false;
            ClsApplication.ShowTimedCheck(1f);
        }

        /// <summary>
        /// Each SystemCheck field is 10 bytes holding one bit per channel, lowest bit first. The
        /// loop unpacks them into 80-entry tables, so table[i*8 + j] holds byte i masked with bit
        /// j. Example: channel 13 is byte 1, bit 5, flag 32, so an active alarm there stores 32.
        /// </summary>
        private void AggiornaDatiUI()
        {
            byte[] aperturaT = new byte[80];
            byte[] aperturaC1T = new byte[80];
            byte[] aperturaC2T = new byte[80];
            byte[] tamperT = new byte[80];
            byte[] inerzialeT = new byte[80];
            byte[] supervisioneT = new byte[80];
            byte[] mascheramentoT = new byte[80];
            byte[] vibroT = new byte[80];
            byte[] rimozioneT = new byte[80];
            byte[] scaricheT = new byte[80];
            byte[] stazionamentoT = new byte[80];
            int Index = 0;
            for (int i = 0; i < 10; i++)
            {
                byte A = ClsApplication.Centrale.temp.SystemCheck.AperturaCanali[i];
                byte AC1 = ClsApplication.Centrale.temp.SystemCheck.AperturaCanaliC1[i];
                byte AC2 = ClsApplication.Centrale.temp.SystemCheck.AperturaCanaliC2[i];
                byte TA = ClsApplication.Centrale.temp.SystemCheck.StatoTamperCanali[i];
                byte IN = ClsApplication.Centrale.temp.SystemCheck.AperturaCanaliInerziali[i];
                byte SP = ClsApplication.Centrale.temp.SystemCheck.SupervisioniFallite[i];
                byte MS = ClsApplication.Centrale.temp.SystemCheck.AllarmeMaskCanali[i];
                byte VB = ClsApplication.Centrale.temp.SystemCheck.AllarmeVibroCanali[i];
                byte RM = ClsApplication.Centrale.temp.SystemCheck.AllarmeRimozioneCanali[i];
                byte SC = ClsApplication.Centrale.temp.SystemCheck.BatterieScaricheCanali[i];
                byte ST = ClsApplication.Centrale.temp.SystemCheck.StazionamentoCanali[i];
                for (int j = 0; j < 8; j++)
                {
                    // Math.Pow(2, j) yields the single-bit masks 1, 2, 4 … 128 for j = 0 to 7.
                    byte flag = (byte)Math.Pow(2, j);
                    aperturaT[Index] = (byte)(A & flag);
                    aperturaC1T[Index] = (byte)(AC1 & flag);
                    aperturaC2T[Index] = (byte)(AC2 & flag);
                    tamperT[Index] = (byte)(TA & flag);
                    inerzialeT[Index] = (byte)(IN & flag);
                    supervisioneT[Index] = (byte)(SP & flag);
                    mascheramentoT[Index] = (byte)(MS & flag);
                    vibroT[Index] = (byte)(VB & flag);
                    rimozioneT[Index] = (byte)(RM & flag);
                    scaricheT[Index] = (byte)(SC & flag);
                    stazionamentoT[Index] = (byte)(ST & flag);
                    ++Index;
                }
            }
            // Each row reads table[Index], so these lookups require every listed channel index to
            // be below 80.
            foreach (ClsAllarmeRilevatore clsAllarmeRilevatore in this.ListRilevatori)
            {
                if (clsAllarmeRilevatore.IsCanale)
                {
                    // A changed value clears the memo so CheckMemorieDiAllarme can log the new
                    // state. An unchanged value keeps the memo, which stops the same alarm from
                    // being logged on every poll.
                    if (clsAllarmeRilevatore.Apertura != aperturaT[clsAllarmeRilevatore.Index])
                    {
                        clsAllarmeRilevatore.MemoApertura = false;
                        clsAllarmeRilevatore.Apertura = aperturaT[clsAllarmeRilevatore.Index];
                    }
                    if (clsAllarmeRilevatore.AperturaC1 != aperturaC1T[clsAllarmeRilevatore.Index])
                    {
                        clsAllarmeRilevatore.MemoC1 = false;
                        clsAllarmeRilevatore.AperturaC1 = aperturaC1T[clsAllarmeRilevatore.Index];
                    }
                    if (clsAllarmeRilevatore.AperturaC2 != aperturaC2T[clsAllarmeRilevatore.Index])
                    {
                        clsAllarmeRilevatore.MemoC2 = false;
                        clsAllarmeRilevatore.AperturaC2 = aperturaC2T[clsAllarmeRilevatore.Index];
                    }
                    if (clsAllarmeRilevatore.Tamper != tamperT[clsAllarmeRilevatore.Index])
                    {
                        clsAllarmeRilevatore.MemoTamper = false;
                        clsAllarmeRilevatore.Tamper = tamperT[clsAllarmeRilevatore.Index];
                    }
                    if (clsAllarmeRilevatore.Inerziale != inerzialeT[clsAllarmeRilevatore.Index])
                    {
                        clsAllarmeRilevatore.MemoInerziale = false;
                        clsAllarmeRilevatore.Inerziale = inerzialeT[clsAllarmeRilevatore.Index];
                    }
                    if (clsAllarmeRilevatore.Mascheramento != mascheramentoT[clsAllarmeRilevatore.Index])
                    {
                        clsAllarmeRilevatore.MemoMascheramento = false;
                        clsAllarmeRilevatore.Mascheramento = mascheramentoT[clsAllarmeRilevatore.Index];
                    }
                    if (clsAllarmeRilevatore.Vibrazione != vibroT[clsAllarmeRilevatore.Index])
                    {
                        clsAllarmeRilevatore.MemoVibrazione = false;
                        clsAllarmeRilevatore.Vibrazione = vibroT[clsAllarmeRilevatore.Index];
                    }
                    if (clsAllarmeRilevatore.Rimozione != rimozioneT[clsAllarmeRilevatore.Index])
                    {
                        clsAllarmeRilevatore.MemoRimozione = false;
                        clsAllarmeRilevatore.Rimozione = rimozioneT[clsAllarmeRilevatore.Index];
                    }
                    if (clsAllarmeRilevatore.Stazionamento != stazionamentoT[clsAllarmeRilevatore.Index])
                    {
                        clsAllarmeRilevatore.MemoStazionamento = false;
                        clsAllarmeRilevatore.Stazionamento = stazionamentoT[clsAllarmeRilevatore.Index];
                    }
                    // Battery and supervision carry no memo and are simply overwritten each poll.
                    clsAllarmeRilevatore.BatteriaScarica = scaricheT[clsAllarmeRilevatore.Index];
                    clsAllarmeRilevatore.SupervisioneFallita = supervisioneT[clsAllarmeRilevatore.Index];
                    // Each radio level is computed from a per-channel RSSI byte and link byte,
                    // separately for receive and transmit.
                    clsAllarmeRilevatore.RxRssi = GetReadableRadioLevel(ClsApplication.Centrale.temp.SystemCheck.RssiRxChannel[clsAllarmeRilevatore.Index],
                                                                    ClsApplication.Centrale.temp.SystemCheck.LinkRxChannel[clsAllarmeRilevatore.Index]);
                    clsAllarmeRilevatore.TxRssi = GetReadableRadioLevel(ClsApplication.Centrale.temp.SystemCheck.RssiTxChannel[clsAllarmeRilevatore.Index],
                                                            ClsApplication.Centrale.temp.SystemCheck.LinkTxChannel[clsAllarmeRilevatore.Index]);
                    clsAllarmeRilevatore.LastState = ClsApplication.Centrale.temp.SystemCheck.UltimoStatoCanali[clsAllarmeRilevatore.Index];
                    // Runs after all values are updated, so the memo checks see this poll's state.
                    CheckMemorieDiAllarme(clsAllarmeRilevatore);
                }
                else
                {
                    UInt16 Temp = ClsApplication.Centrale.temp.SystemCheck.AperturaLinee;
                    clsAllarmeRilevatore.Apertura = Temp & (UInt16)Math.Pow(2, clsAllarmeRilevatore.Index);
                    clsAllarmeRilevatore.LastState = ClsApplication.Centrale.temp.SystemCheck.RecordedAnomalyState[clsAllarmeRilevatore.Index];
                    clsAllarmeRilevatore.Stato = ClsApplication.Centrale.temp.SystemCheck.PrgLineaStato[clsAllarmeRilevatore.Index];
                    clsAllarmeRilevatore.InputVoltage = ClsApplication.Centrale.temp.SystemCheck.InputVoltage[clsAllarmeRilevatore.Index];
                }
            }
            // The grid is refreshed on the UI thread through the dispatcher so the getters are
            // re-read. The selected index is saved first and set back afterwards, unless nothing
            // was selected.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                int n = this.GridCanali.SelectedIndex;
                this.GridCanali.Items.Refresh();
                if (n >= 0)
                    this.GridCanali.SelectedIndex = n;
            }));
        }

        /// <summary>
        /// For each alarm kind, logs once when the value is nonzero and its memo is clear, then
        /// sets the memo. Trace: Tamper goes from 0 to 4, and AggiornaDatiUI has cleared
        /// MemoTamper, so one "Allarme tamper" line is written. A next poll still at 4 with the
        /// memo set writes nothing. Returning to 0 and then rising to 4 again writes a new line.
        /// </summary>
        private void CheckMemorieDiAllarme(ClsAllarmeRilevatore det)
        {
            if (det.Apertura != 0)
            {
                if (!det.MemoApertura)
                {
                    det.MemoApertura = true;
                    RegistraLogsMemoriaAllarme(det.Index, det.Nome, "Allarme apertura", det.Dispositivo);
                }
            }
            if (det.AperturaC1 != 0)
            {
                if (!det.MemoC1)
                {
                    det.MemoC1 = true;
                    RegistraLogsMemoriaAllarme(det.Index, det.Nome, "Allarme C1", det.Dispositivo);
                }
            }
            if (det.AperturaC2 != 0)
            {
                if (!det.MemoC2)
                {
                    det.MemoC2 = true;
                    RegistraLogsMemoriaAllarme(det.Index, det.Nome, "Allarme C2", det.Dispositivo);
                }
            }
            if (det.Tamper != 0)
            {
                if (!det.MemoTamper)
                {
                    det.MemoTamper = true;
                    RegistraLogsMemoriaAllarme(det.Index, det.Nome, "Allarme tamper", det.Dispositivo);
                }
            }
            if (det.Inerziale != 0)
            {
                if (!det.MemoInerziale)
                {
                    det.MemoInerziale = true;
                    RegistraLogsMemoriaAllarme(det.Index, det.Nome, "Allarme inerziale", det.Dispositivo);
                }
            }
            if (det.Mascheramento != 0)
            {
                if (!det.MemoMascheramento)
                {
                    det.MemoMascheramento = true;
                    RegistraLogsMemoriaAllarme(det.Index, det.Nome, "Allarme mascheramento", det.Dispositivo);
                }
            }
            if (det.Vibrazione != 0)
            {
                if (!det.MemoVibrazione)
                {
                    det.MemoVibrazione = true;
                    RegistraLogsMemoriaAllarme(det.Index, det.Nome, "Allarme vibrazione", det.Dispositivo);
                }
            }
            if (det.Rimozione != 0)
            {
                if (!det.MemoRimozione)
                {
                    det.MemoRimozione = true;
                    RegistraLogsMemoriaAllarme(det.Index, det.Nome, "Allarme rimozione", det.Dispositivo);
                }
            }
            if (det.Stazionamento != 0)
            {
                if (!det.MemoStazionamento)
                {
                    det.MemoStazionamento = true;
                    RegistraLogsMemoriaAllarme(det.Index, det.Nome, "Allarme stazionamento", det.Dispositivo);
                }
            }
        }

        /// <summary>
        /// Appends one line per alarm to TestChannelRecords.csv under ApplicationDocFilePath, and
        /// File.AppendAllText creates the file if it is absent. Example: channel Index 4 gives
        /// "&lt;time&gt;, CH 5, &lt;name&gt;, Allarme tamper, &lt;device name&gt;;". A write
        /// failure goes to SaveLogsFile instead of breaking the poll.
        /// </summary>
        private void RegistraLogsMemoriaAllarme(int IndexCanale, string Nome, string Descrizione, int TipoDispositivo)
        {
            try
            {
                // The device name is built the same way as StringDispositivo but without the Iplus
                // override.
                string type = ((ClsApplication.enumPeriferiche)TipoDispositivo).ToString().Replace("_", " ");
                // DateTime.Now.ToString() uses the current culture's format, so timestamp layout
                // depends on machine settings.
                string cRiga = DateTime.Now.ToString() + ", CH " + Convert.ToString(IndexCanale + 1) + ", " + Nome + ", " + Descrizione + ", " + type + ";\n";
                System.IO.File.AppendAllText(System.IO.Path.Combine(ClsApplication.ApplicationDocFilePath, "TestChannelRecords.csv"), cRiga);

            }
            catch (Exception ex)
            {
                ClsApplication.SaveLogsFile("Test canali", "RegistraLogsMemoriaAllarme", "", ex.Message, false);
            }
        }

        /// <summary>
        /// Converts a raw RSSI byte into a 0-5 bar level. Bit 0x80 of the link byte chooses between
        /// the two formulas.
        /// </summary>
        private byte GetReadableRadioLevel(byte rssi, byte link)
        {
            short RSSI1;
            const byte RADIO_OFFSET_DBM = 74;
            const byte RESPONSE_STATUS_RADIO_DRS = 0x80;
            if ((link & RESPONSE_STATUS_RADIO_DRS) != 0)
            {
                // This formula takes the signed byte minus 102 and bands it in 10 dB steps, never
                // returning 0. Example: rssi 40 gives 40 - 102 = -62, which falls in [-70, -60)
                // and so gives level 4.
                sbyte RSSI = (sbyte)((sbyte)rssi - 102);
                if (RSSI < -90)
                    return 1;
                if (RSSI >= -90 && RSSI < -80)
                    return 2;
                if (RSSI >= -80 && RSSI < -70)
                    return 3;
                if (RSSI >= -70 && RSSI < -60)
                    return 4;
                return 5;
            }
            // Otherwise the byte is read as two's complement, halved and reduced by
            // RADIO_OFFSET_DBM. Examples: 0x20 = 32 gives 16 - 74 = -58, level 5; 0xE0 = 224 gives
            // (224 - 256) / 2 - 74 = -90, level 1; 0xA0 = 160 gives -48 - 74 = -122, level 0.
            if (rssi >= (byte)0x80)
                RSSI1 = (short)((short)(rssi - 256) / 2 - RADIO_OFFSET_DBM);
            else
                RSSI1 = (short)(rssi / 2 - RADIO_OFFSET_DBM);

            // The bands here are 5 dB wide, from below -90 for level 0 up to -70 or higher for
            // level 5.
            if (RSSI1 < -90)
                return 0;
            if(RSSI1 >= -90 && RSSI1 < -85)
                return 1;
            if (RSSI1 >= -85 && RSSI1 < -80)
                return 2;
            if (RSSI1 >= -80 && RSSI1 < -75)
                return 3;
            if (RSSI1 >= -75 && RSSI1 < -70)
                return 4;
            return 5;
        }

        /// <summary>
        /// Turns polling back on, keeping whatever interval was last set. The next tick sends a
        /// check only if TIMER_BUSY is clear.
        /// </summary>
        private void BtStart_Click(object sender, RoutedEventArgs e)
        {
            tmrPolling.Enabled = true;
            BtStart.IsEnabled = false;
            BtStop.IsEnabled = true;
            PollingEnable = true;
            LbTestStato.Content = "ON";
            LbTestStato.Style = (Style)FindResource("LabelSuccess");
        }

        /// <summary>
        /// Stops the timer and pauses polling. A check already sent still gets its reply, whose
        /// handler re-enables the timer, but PollingEnable false keeps those ticks from sending.
        /// </summary>
        private void BtStop_Click(object sender, RoutedEventArgs e)
        {
            tmrPolling.Enabled = false;
            BtStart.IsEnabled = true;
            BtStop.IsEnabled = false;
            PollingEnable = false;
            LbTestStato.Content = "OFF";
            LbTestStato.Style = (Style)FindResource("LabelDanger");
        }

        /// <summary>
        /// Clears every memo, so alarms still active are written again on the next poll, then
        /// deletes the records file. A failed delete is ignored.
        /// </summary>
        private void BtResetLogs_Click(object sender, RoutedEventArgs e)
        {

            foreach (ClsAllarmeRilevatore det in this.ListRilevatori)
            {
                det.ResetMemo();
            }
            try
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(ClsApplication.ApplicationDocFilePath, "TestChannelRecords.csv")))
                {
                    System.IO.File.Delete(System.IO.Path.Combine(ClsApplication.ApplicationDocFilePath, "TestChannelRecords.csv"));
                }
            }
            catch (Exception)
            {
            }
            ClsApplication.ShowTimedCheck(1f);
        }

        /// <summary>
        /// Opens the records file in Notepad only if it exists. A failure to start the process is
        /// ignored.
        /// </summary>
        private void BtLogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(ClsApplication.ApplicationDocFilePath, "TestChannelRecords.csv")))
                {
                    Process.Start("Notepad.exe", System.IO.Path.Combine(ClsApplication.ApplicationDocFilePath, "TestChannelRecords.csv"));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends TEST ON to the selected detector, with polling paused until a test reply handler
        /// resumes it. Addresses from 80 up go as a Wlink test: a leading code byte, then the
        /// address little-endian, so 600 = 0x0258 gives 0x58, 0x02. Lower addresses go as an Rs
        /// test made of the address byte and mask 1.
        /// </summary>
        private void BtOnTest_Click(object sender, RoutedEventArgs e)
        {
            ClsAllarmeRilevatore det = (ClsAllarmeRilevatore)GridCanali.SelectedItem;
            if (det == null)
                return;
            if (det.IsIplus)
            {
                ClsApplication.ShowMessage("Comando non funzionante con Iplus HID", false);
                return;
            }
            this.PollingEnable = false;
            byte[] tBufTest = new byte[16];
            ClsApplication.ShowProgress("Invio comando: TEST ON", "");
            // The remaining bytes of the 16-byte buffer stay zero.
            if (det.Indirizzo >= 80)
            {
                tBufTest[0] = 0x1B;
                tBufTest[1] = (byte)((det.Indirizzo) & 0xff);
                tBufTest[2] = (byte)((det.Indirizzo) >> 8);
                ClsApplication.Centrale.AddCommand(CMD_WLINK_DETECTOR_TEST, tBufTest);
                return;
            }
            tBufTest[0] = (byte)((det.Indirizzo) & 0xff);
            tBufTest[1] = 1; // MASCHERA TEST ON
            ClsApplication.Centrale.AddCommand(CMD_RS_DETECTOR_TEST, tBufTest);        //TEST ON
        }

        /// <summary>
        /// Same as TEST ON, with the other leading code for Wlink addresses and mask 3 for Rs
        /// detectors.
        /// </summary>
        private void BtOffTest_Click(object sender, RoutedEventArgs e)
        {
            ClsAllarmeRilevatore det = (ClsAllarmeRilevatore)GridCanali.SelectedItem;
            if (det == null)
                return;
            if (det.IsIplus)
            {
                ClsApplication.ShowMessage("Comando non funzionante con Iplus HID", false);
                return;
            }
            ClsApplication.ShowProgress("Invio comando: TEST OFF", "");
            this.PollingEnable = false;
            byte[] tBufTest = new byte[16];
            if (det.Indirizzo >= 80)
            {
                tBufTest[0] = 0x2C;
                tBufTest[1] = (byte)((det.Indirizzo) & 0xff);
                tBufTest[2] = (byte)((det.Indirizzo) >> 8);
                ClsApplication.Centrale.AddCommand(CMD_WLINK_DETECTOR_TEST, tBufTest);
                return;
            }
            tBufTest[0] = (byte)((det.Indirizzo)&0xff);
            tBufTest[1] = 3; //MASCHERA TEST OFF
            ClsApplication.Centrale.AddCommand(CMD_RS_DETECTOR_TEST, tBufTest);	//TEST OFF
        }

        /// <summary>
        /// Rs only: Iplus rows and addresses from 80 up are refused before polling is paused, so a
        /// refused request leaves polling running. Rs detectors get mask 2.
        /// </summary>
        private void BtOnTestMask_Click(object sender, RoutedEventArgs e)
        {
            ClsAllarmeRilevatore det = (ClsAllarmeRilevatore)GridCanali.SelectedItem;
            if (det == null)
                return;
            if (det.IsIplus)
            {
                ClsApplication.ShowMessage("Comando non funzionante con Iplus HID", false);
                return;
            }
            byte[] tBufTest = new byte[16];
            if (det.Indirizzo >= 80)
            {
                ClsApplication.ShowMessage("Comando non funzionante con rilevatori Wlink", false);
                return;
            }
            this.PollingEnable = false;
            ClsApplication.ShowProgress("Invio comando: TEST ANTIMASK", "");
            tBufTest[0] = (byte)((det.Indirizzo)&0xff);
            tBufTest[1] = 2; //MASCHERA TEST ANTI-MASK
            ClsApplication.Centrale.AddCommand(CMD_RS_DETECTOR_TEST, tBufTest);
        }

        /// <summary>
        /// A double-click opens remote programming for the selected row.
        /// </summary>
        private void GridCanali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ProgrammaDaRemoto();
        }

        /// <summary>
        /// Moves the highlight flag to the newly selected row and refreshes so ImgSelezionato is
        /// redrawn. A null selection keeps the previous highlight.
        /// </summary>
        private void GridCanali_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClsAllarmeRilevatore det = (ClsAllarmeRilevatore)GridCanali.SelectedItem;
            if (det == null)
                return;
            det.Selezionato = true;
            if(SelectedElement!= null)
                SelectedElement.Selezionato = false;
            SelectedElement = det;
            GridCanali.Items.Refresh();
        }

        #region Funzioni programmazione

        /// <summary>
        /// Copies the panel's device id, theme, Wlink site code, extender count and Iplus count
        /// into TorvaVo's static ClsApplication before an Rs window is opened. The unqualified
        /// ClsApplication here is the ImxGate one because of the using alias.
        /// </summary>
        private void InitConfigPeriferiche()
        {
            TorvaVo.Cls.ClsApplication.IdDispositivo = ClsApplication.Centrale.head.IdDispositivo;
            TorvaVo.Cls.ClsApplication.ImpostaTema((TorvaVo.Cls.ClsApplication.EnumThemeMode)ClsApplication.Theme);
            TorvaVo.Cls.ClsApplication.PrgWlinkSiteCode = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.TipoConnessione.IdSistemaWlink = ClsApplication.Centrale.prog.PrgWlinkSiteCode;
            TorvaVo.Cls.ClsApplication.MaxExtenderWlink = ClsApplication.Centrale.MaxExtenderWlink;
            TorvaVo.Cls.ClsApplication.NumIplus = ClsApplication.Centrale.head.NumIplus;

        }

        /// <summary>
        /// Builds one entry for every channel up to MaxCanali, programmed or not, fresh from prog
        /// on each call, so a Wlink window gets the whole channel table.
        /// </summary>
        private List<ClsInfoCanale> GetListInfoCanale()
        {
            List<ClsInfoCanale> ListAux = new List<ClsInfoCanale>();

            for (int i = 0; i < ClsApplication.Centrale.MaxCanali; i++)
            {
                ClsInfoCanale infoCan = new ClsInfoCanale();
                
                infoCan.Index = i;
                infoCan.DeviceType = ClsApplication.Centrale.prog.PrgCanaleDispositivo[i];
                infoCan.Address = ClsApplication.Centrale.prog.PrgCanaleIndirizzo[i];
                infoCan.Name = ClsApplication.GetChannelName(i);
                infoCan.ProgrammingState = ClsApplication.Centrale.prog.StateWlinkDetectors[i];
                ListAux.Add(infoCan);
            }

            return ListAux;
            
        }

        /// <summary>
        /// Asks the panel to start Wlink programming for the selected detector, with the same
        /// guards as ProgrammaDaRemoto. Only addresses from 512 up send the command and set C; the
        /// progress message is shown for any row that passes the guards.
        /// </summary>
        private void BtAttesaRadio_Click (object sender, RoutedEventArgs e)
        {
            ClsAllarmeRilevatore det = (ClsAllarmeRilevatore)GridCanali.SelectedItem;
            if (det == null)
                return;

            if (det.Indirizzo == 0)
                return;

            if (det.Dispositivo == (int)ClsApplication.enumPeriferiche.NON_REGISTRATO)
                return;

            if (det.Index < ClsApplication.Centrale.head.NumIplus * 10)
                return;

            if (det.Indirizzo >= 512)
            {
                C = det.Index;
                byte[] buf = new byte[16];
                buf[0] = 0x00;
                buf[1] = (byte)((det.Indirizzo) & 0xff);
                buf[2] = (byte)((det.Indirizzo) >> 8);
                ClsApplication.Centrale.AddCommand(CMD_READ_WLINK_DETECTOR_PROG_START, buf);
            }
            ClsApplication.ShowProgress("Invio comando attesa radio", "");
        }

        /// <summary>
        /// Reply to the programming-start command. On the UI thread it hides the progress,
        /// re-applies the guards to the row now selected and opens that row's Wlink window.
        /// ApriFormWlink loads the programming of channel C, stored when the command was sent.
        /// </summary>
        private void Centrale_WlinkProgrammingCommandEvent (object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ClsApplication.HideProgress();
                ClsApplication.ShowTimedCheck(2);
                ClsAllarmeRilevatore det = (ClsAllarmeRilevatore)GridCanali.SelectedItem;
                if (det == null)
                    return;

                if (det.Indirizzo == 0)
                    return;

                if (det.Dispositivo == (int)ClsApplication.enumPeriferiche.NON_REGISTRATO)
                    return;

                if (det.Index < ClsApplication.Centrale.head.NumIplus * 10)
                    return;

                ApriFormWlink((ClsApplication.enumPeriferiche)det.Dispositivo);
            }));
        }

        /// <summary>
        /// Index of the last channel sent for programming. ApriFormWlink reads it after the reply
        /// arrives, so it links the request and the window opened later.
        /// </summary>
        int C = 0;
        /// <summary>
        /// Rejects no selection, address 0, unregistered devices and Iplus channels. Addresses up
        /// to 80 open an Rs window at once. From 512 up it sends the programming-start command, and
        /// Centrale_WlinkProgrammingCommandEvent opens the window. Addresses 81 to 511 do nothing.
        /// </summary>
        private void ProgrammaDaRemoto ()
        {
            ClsAllarmeRilevatore det = (ClsAllarmeRilevatore)GridCanali.SelectedItem;
            if (det == null)
                return;

            if (det.Indirizzo == 0)
                return;

            if (det.Dispositivo == (int)ClsApplication.enumPeriferiche.NON_REGISTRATO)
                return;

            if (det.Index < ClsApplication.Centrale.head.NumIplus * 10)
                return;

            C = det.Index;
            
            try
            {
                // The address decides the path; the device code for an Rs window is read from prog
                // at index C.
                int i = det.Indirizzo;
                if (i <= 80)
                {
                    if (C >= ClsApplication.Centrale.head.NumIplus * 10)
                        ApriFormRs((ClsApplication.enumPeriferiche)ClsApplication.Centrale.prog.PrgCanaleDispositivo[C], i);
                }
                else if (i >= 512)
                {
                    byte[] buf = new byte[16];
                    buf[0] = 0x00;
                    buf[1] = (byte)((det.Indirizzo) & 0xff);
                    buf[2] = (byte)((det.Indirizzo) >> 8);
                    ClsApplication.Centrale.AddCommand(CMD_READ_WLINK_DETECTOR_PROG_START, buf);
                }
            }
            catch (Exception ex)
            {
                ClsApplication.ShowMessage("Errore lettura programmazione", false);
                ClsApplication.SaveLogsFile("Canale", "ProgrammaRemoto_Click", C.ToString(), ex.Message, false);
            }
        }

        /// <summary>
        /// Wires RsDeviceController to the panel only while the modal window is open: ShowDialog
        /// blocks until it closes, and then the handlers are removed. A device type that matches no
        /// branch opens nothing but still subscribes and unsubscribes.
        /// </summary>
        private void ApriFormRs (ClsApplication.enumPeriferiche device, int address)
        {
            InitConfigPeriferiche();
            InitRsDeviceInterface();

            if (device == ClsApplication.enumPeriferiche.MISTRAL_RS ||
                    device == ClsApplication.enumPeriferiche.MISTRAL_RS_AMK ||
                    device == ClsApplication.enumPeriferiche.GHIBLI_RS ||
                    device == ClsApplication.enumPeriferiche.VEGA_RS ||
                    device == ClsApplication.enumPeriferiche.SIRIO_RS ||
                    device == ClsApplication.enumPeriferiche.SENTINEL_RS ||
                    device == ClsApplication.enumPeriferiche.BORA_RS ||
                    device == ClsApplication.enumPeriferiche.MISTRAL_DRS)
            {
                FrmRsSensoreInterno frmRs = new FrmRsSensoreInterno(address);
                // The controller is given the window before ShowDialog, so requests the window
                // raises while open are routed through the handlers attached above.
                RsDeviceController.SetInterface(frmRs);
                frmRs.ShowDialog();
            }
            else if (device == ClsApplication.enumPeriferiche.OBSERVER ||
                device == ClsApplication.enumPeriferiche.OBSERVER_AMK)
            {
                FrmRsSensoreObserver frmRs = new FrmRsSensoreObserver(address);
                RsDeviceController.SetInterface(frmRs);
                frmRs.ShowDialog();
            }
            else if (device == ClsApplication.enumPeriferiche.GEMINI_RS)
            {
                FrmRsGemini frmRs = new FrmRsGemini(address);
                RsDeviceController.SetInterface(frmRs);
                frmRs.ShowDialog();
            }
            else if (device == ClsApplication.enumPeriferiche.RSBLOCK)
            {
                FrmRsBlock frmRs = new FrmRsBlock(address);
                RsDeviceController.SetInterface(frmRs);
                frmRs.ShowDialog();
            }
            else if (device == ClsApplication.enumPeriferiche.INNOVA_RS ||
                    device == ClsApplication.enumPeriferiche.INNOVA_RS_HID)
            {
                FrmRsInnova frmRs = new FrmRsInnova(address);
                RsDeviceController.SetInterface(frmRs);
                frmRs.ShowDialog();
            }
            else if (device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_OST ||
                    device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_OWA ||
                    device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_WA ||
                    device == ClsApplication.enumPeriferiche.INNOVA_OUTDOOR_RS_ST)
            {
                FrmRsInnovaOutdoor frmRs = new FrmRsInnovaOutdoor(address);
                RsDeviceController.SetInterface(frmRs);
                frmRs.ShowDialog();
            }
            FreeRsDeviceInterface();
        }

        /// <summary>
        /// Loads channel C's Wlink programming, builds the channel list and opens the window for
        /// the device family; a type with no case opens nothing. The cast to TorvaVo's enum goes by
        /// numeric value, so both enumerations must give these members the same numbers.
        /// </summary>
        private void ApriFormWlink(ClsApplication.enumPeriferiche device)
        {
            ClsApplication.Centrale.prog.GetWlinkDetectorProgramming(C);
            List<ClsInfoCanale> ListInfoCanale = GetListInfoCanale();

            switch (device)
            {
                case ClsApplication.enumPeriferiche.MISTRAL_WLINK:
                case ClsApplication.enumPeriferiche.MISTRAL_WLINK_DT:
                case ClsApplication.enumPeriferiche.MISTRAL_WLINK_DT_AMK:
                case ClsApplication.enumPeriferiche.MISTRAL_WLINK_PIR_AMK:
                case ClsApplication.enumPeriferiche.GHIBLI_WLINK:
                case ClsApplication.enumPeriferiche.GHIBLI_WLINK_DT:
                case ClsApplication.enumPeriferiche.GHIBLI_WLINK_DT_AMK:
                case ClsApplication.enumPeriferiche.GHIBLI_WLINK_PIR_AMK:
                case ClsApplication.enumPeriferiche.ORION_WLINK:
                case ClsApplication.enumPeriferiche.ORION_WLINK_DT:
                    // Each window gets the channel list by reference and reports back through
                    // SincronizzaDispositivo before ShowDialog blocks.
                    FrmWlinkSensoreInterno form00 = new FrmWlinkSensoreInterno(ref ListInfoCanale);
                    form00.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form00.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form00.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.FULLDOOR:
                case ClsApplication.enumPeriferiche.MINIDOOR:
                case ClsApplication.enumPeriferiche.MICRODOOR:
                case ClsApplication.enumPeriferiche.MICRODOOR_SX:
                case ClsApplication.enumPeriferiche.TWINGUARD:
                    FrmWlinkContatto form01 = new FrmWlinkContatto(ref ListInfoCanale);
                    form01.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form01.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form01.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.UNIGUARD:
                    FrmWlinkUniguard form02 = new FrmWlinkUniguard(ref ListInfoCanale);
                    form02.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form02.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form02.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.VEGA_WLINK:
                case ClsApplication.enumPeriferiche.VEGA_DUAL_WLINK:
                    FrmWlinkVega form03 = new FrmWlinkVega(ref ListInfoCanale);
                    form03.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form03.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form03.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.SENTINEL_WLINK:
                case ClsApplication.enumPeriferiche.SIRIO_WLINK:
                case ClsApplication.enumPeriferiche.GUARDIAN_WLINK:
                    FrmWlinkSensoreEsterno form04 = new FrmWlinkSensoreEsterno(ref ListInfoCanale);
                    form04.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form04.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form04.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.SENSE:
                    FrmWlinkSense form05 = new FrmWlinkSense(ref ListInfoCanale);
                    form05.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form05.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form05.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.NEMO_WLINK:
                    FrmWlinkNemo form06 = new FrmWlinkNemo(ref ListInfoCanale);
                    form06.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form06.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form06.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.BORA_WLINK:
                case ClsApplication.enumPeriferiche.BORA_DUAL_WLINK:
                    FrmWlinkBora form07 = new FrmWlinkBora(ref ListInfoCanale);
                    form07.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form07.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form07.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.SENTINEL_I_WLINK:
                    FrmWlinkSentinelInnova form08 = new FrmWlinkSentinelInnova(ref ListInfoCanale);
                    form08.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form08.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form08.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.OBSERVER_WLINK:
                case ClsApplication.enumPeriferiche.OBSERVER_DUAL_WLINK:
                case ClsApplication.enumPeriferiche.OBSERVER_DUAL_WLINK_AMK:
                    FrmWlinkObserver form10 = new FrmWlinkObserver(ref ListInfoCanale);
                    form10.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form10.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form10.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.GEMINI_WLINK:
                    FrmWlinkGemini form11 = new FrmWlinkGemini(ref ListInfoCanale);
                    form11.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form11.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form11.ShowDialog();
                    break;
                case ClsApplication.enumPeriferiche.GUARDIAN_OBS_WLINK_ID:
                    FrmWlinkGuardianObs form12 = new FrmWlinkGuardianObs(ref ListInfoCanale);
                    form12.Device = (TorvaVo.Cls.ClsApplication.enumPeriferiche)device;
                    form12.SincronizzaDispositivo += Frm_SincronizzaDispositivo;
                    form12.ShowDialog();
                    break;
            }
        }

        /// <summary>
        /// "Sincronizza" in a Wlink window hands back the channel's ClsInfoCanale: its device and
        /// address go into the programming, as MainWindow and CtlPrgCanali do with theirs.
        /// </summary>
        private void Frm_SincronizzaDispositivo(object sender, EventArgs e)
        {
            // The direct cast expects a ClsInfoCanale sender, and a null sender returns without
            // change.
            ClsInfoCanale inf = (ClsInfoCanale)sender;
            if (inf == null)
                return;
            // Only Centrale.prog in memory is updated. The grid keeps its old device until
            // CaricaDatiCentrale rebuilds it.
            ClsApplication.Centrale.prog.PrgCanaleDispositivo[inf.Index] = inf.DeviceType;
            ClsApplication.Centrale.prog.PrgCanaleIndirizzo[inf.Index] = inf.Address;
        }

        /// <summary>
        /// Window requests become panel commands, and panel replies are passed back to
        /// RsDeviceController. Every subscription here has a matching removal in
        /// FreeRsDeviceInterface, which ApriFormRs calls after the window closes.
        /// </summary>
        private void InitRsDeviceInterface()
        {
            RsDeviceController.AskForDeviceType += RsDeviceController_AskForDeviceType;
            RsDeviceController.ReadDeviceProgramming += RsDeviceController_ReadDeviceProgramming;
            RsDeviceController.WriteDeviceProgramming += RsDeviceController_WriteDeviceProgramming;

            ClsApplication.Centrale.RsDetectorProgrammingRequestEvent += Centrale_RsDetectorProgrammingRequestEvent;
            ClsApplication.Centrale.RsDetectorTypeRequestEvent += Centrale_RsDetectorTypeRequestEvent;
            ClsApplication.Centrale.RsDetectorProgrammingCommandEvent += Centrale_RsDetectorProgrammingCommandEvent;
        }

        private void FreeRsDeviceInterface()
        {
            RsDeviceController.AskForDeviceType -= RsDeviceController_AskForDeviceType;
            RsDeviceController.ReadDeviceProgramming -= RsDeviceController_ReadDeviceProgramming;
            RsDeviceController.WriteDeviceProgramming -= RsDeviceController_WriteDeviceProgramming;

            ClsApplication.Centrale.RsDetectorProgrammingRequestEvent -= Centrale_RsDetectorProgrammingRequestEvent;
            ClsApplication.Centrale.RsDetectorTypeRequestEvent -= Centrale_RsDetectorTypeRequestEvent;
            ClsApplication.Centrale.RsDetectorProgrammingCommandEvent -= Centrale_RsDetectorProgrammingCommandEvent;
        }

        private void RsDeviceController_AskForDeviceType(object sender, EventArgs e)
        {
            RsInterfaceArgs args = (RsInterfaceArgs)e;
            // The controller's auxData buffer is forwarded unchanged as the command parameters, as
            // are those of the read and write requests below.
            ClsApplication.Centrale.AddCommand(CMD_READ_RS_DETECTOR_TYPE, args.auxData);
        }

        private void RsDeviceController_ReadDeviceProgramming(object sender, EventArgs e)
        {
            RsInterfaceArgs args = (RsInterfaceArgs)e;
            ClsApplication.Centrale.AddCommand(CMD_READ_RS_DETECTOR_PROG, args.auxData);
        }

        private void RsDeviceController_WriteDeviceProgramming(object sender, EventArgs e)
        {
            RsInterfaceArgs args = (RsInterfaceArgs)e;
            ClsApplication.Centrale.AddCommand(CMD_WRITE_RS_DETECTOR_PROG, args.auxData);
        }

        private void Centrale_RsDetectorTypeRequestEvent(object sender, EventArgs e)
        {
            BufferArgs args = (BufferArgs)e;
            // A reply without a buffer is ignored and nothing is passed on.
            if (args.Buff == null)
            {
                return;
            }
            RsDeviceController.SetDeviceInfo(args.Buff);
        }

        private void Centrale_RsDetectorProgrammingCommandEvent(object sender, EventArgs e)
        {
            // Any programming-command reply is reported to the controller as completion of its
            // pending operation.
            RsDeviceController.CompleteOperation();
        }

        private void Centrale_RsDetectorProgrammingRequestEvent(object sender, EventArgs e)
        {
            BufferArgs args = (BufferArgs)e;
            // A reply without a buffer is ignored; otherwise the programming bytes go to the open
            // window through the controller.
            if (args.Buff == null)
            {
                return;
            }
            RsDeviceController.SetProgrammingBufferToDevice(args.Buff);
        }

        #endregion
    }
}
