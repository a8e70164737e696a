/*
 * Runs a live wired-line test against the panel reached through ClsApplication.Centrale and shows
 * the results in the GridCanali grid. On load it builds one row per programmed line, subscribes to
 * the panel's system-check and error events, and queues command 19 at once. Each system-check
 * reply is decoded on the UI thread into the rows, and state changes are appended to
 * TestIoRecords.csv. The timer is then re-armed so the next request goes out 800 ms later; an
 * error re-arms it for 20000 ms instead. The timer sends only while PollingEnable is set and
 * switches itself off after each send, so requests follow replies rather than a fixed clock.
 */
using ImxGate.Cls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ImxGate.TestImpianto
{
    /// <summary>
    /// Interaction logic for CtlTestLinee.xaml
    /// </summary>
    public partial class CtlTestLinee : UserControl
    {
        /// <summary>
        /// Row model for GridCanali, one per wired line or radio channel. It holds the latest
        /// values decoded from the panel's system-check data, plus latched memo flags that decide
        /// what gets written to the test log. It raises no change notifications, so the grid shows
        /// new values only after GridCanali.Items.Refresh() is called.
        /// </summary>
        private class ClsAllarmeRilevatore
        {
            /// <summary>
            /// Latched flags cleared by ResetMemo; MemoApertura is set the first time an opening is
            /// seen, so that opening is logged once until the next reset.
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
            /// Last LastState value written to the log. It is 0 after ResetMemo, so a state of 0
            /// (Riposo) at the first update is not logged, while any other code is.
            /// </summary>
            public int MemoLastState;

            public bool Selezionato { get; set; }
            /// <summary>
            /// Zero-based position of the line or channel in the panel. It is used directly as an
            /// index into the SystemCheck arrays and as a bit position, so it must keep the panel
            /// numbering rather than the row's position in the list.
            /// </summary>
            public int Index { get; set; }
            public string Nome { get; set; }
            public bool IsCanale { get; set; }

            /// <summary>
            /// Masked bit taken from the system check: zero means rest, any other value means open.
            /// The value can be larger than 1, for example 8 for a line with Index 3.
            /// </summary>
            public int Apertura { get; set; }
            public int LastState { get; set; }
            public int Stato { get; set; }
            public ushort InputVoltage { get; set; }
            /// <summary>
            /// For example, an InputVoltage of 12000 gives "12000 mV".
            /// </summary>
            public string StringVoltage { get { return Convert.ToString(InputVoltage) + " mV"; } }
            public int Dispositivo { get; set; }
            public int AperturaC1 { get; set; }
            public int AperturaC2 { get; set; }
            public int Tamper { get; set; }
            public int Inerziale { get; set; }
            public int Vibrazione { get; set; }
            public int Mascheramento { get; set; }
            public int Rimozione { get; set; }
            public int SupervisioneFallita { get; set; }
            public int BatteriaScarica { get; set; }
            public int Stazionamento { get; set; }
            public int RxRssi { get; set; }
            public int TxRssi { get; set; }
            public int AllarmeTemperatura { get; set; }


            // SELETTORE

            public string StringNumero { get { return Convert.ToString(Index + 1); } }
            /// <summary>
            /// Picture for the programmed line state, chosen by ClsApplication from Stato.
            /// </summary>
            public BitmapImage ImgStatoLineaCanale { get { return ClsApplication.ImmagineStatoLineaCanale(Stato); } }
            public BitmapImage ImgDispositivo 
            { 
                get 
                { 
                    // Only radio channels get a device picture; wired lines return null, so the
                    // cell stays empty.
                    if (IsCanale) 
                        return ClsApplication.ImmaginePeriferica(Dispositivo); 
                    else 
                        return null; 
                } 
            }
            
            // PERIFERICA

            public BitmapImage ImgApertura 
            { 
                get 
                {
                    // A new BitmapImage is built on every read; UriSource has to be set between
                    // BeginInit and EndInit, because BitmapImage takes its source only during
                    // initialization.
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // Any nonzero Apertura selects the red alarm icon and zero selects the rest
                    // icon. Unlike the radio icons below there is no IsCanale check, so wired
                    // lines show this one too.
                    if (Apertura != 0) 
                        image.UriSource = new Uri("/Img/sensor_alarm_red_96.png", UriKind.RelativeOrAbsolute);
                    else
                        image.UriSource = new Uri("/Img/sensor_rest_96.png", UriKind.RelativeOrAbsolute);
                    image.EndInit(); 
                    return image; 
                } 
            }
            public string StringApertura 
            { 
                get 
                { 
                    // Maps the panel's last-state code 0 to 15 to a short label used in the grid
                    // and in the log. Several codes share a label: 1 and 7 give "Allarme"; 5, 13
                    // and 14 give "Apertura"; 4 and 12 give "Tamper". Any other code gives "-".
                    switch(LastState)
                    {
                        case 0: return "Riposo";
                        case 1: return "Allarme";
                        case 2: return "Bil. Alto";
                        case 3: return "Bil. Basso";
                        case 4: return "Tamper";
                        case 5: return "Apertura";
                        case 6: return "Cortocircuito";
                        case 7: return "Allarme";
                        case 8: return "Microonda";
                        case 9: return "Mascheramento";
                        case 10: return "Vibrazione";
                        case 11: return "Rimozione";
                        case 12: return "Tamper";
                        case 13: return "Apertura";
                        case 14: return "Apertura";
                        case 15: return "Taglio";
                        default: return "-";
                    }
                }
            }

            // RADIO
            public BitmapImage ImgC1 
            { 
                get 
                {
                    // Per-channel indicators return null for wired lines so their cells stay
                    // blank; for channels they follow the same red/rest rule as ImgApertura.
                    if (!IsCanale)
                        return null;
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    if (AperturaC1 != 0)
                        image.UriSource = new Uri("/Img/sensor_alarm_red_96.png", UriKind.RelativeOrAbsolute);
                    else
                        image.UriSource = new Uri("/Img/sensor_rest_96.png", UriKind.RelativeOrAbsolute);
                    image.EndInit();
                    return image;
                } 
            }
            public BitmapImage ImgC2 
            { 
                get
                {
                    if (!IsCanale)
                        return null;
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    if (AperturaC2 != 0)
                        image.UriSource = new Uri("/Img/sensor_alarm_red_96.png", UriKind.RelativeOrAbsolute);
                    else
                        image.UriSource = new Uri("/Img/sensor_rest_96.png", UriKind.RelativeOrAbsolute);
                    image.EndInit();
                    return image; 
                } 
            }

            // TRANSPONDER

            public BitmapImage ImgTamper
            {
                get
                {
                    if (!IsCanale)
                        return null;
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    if (Tamper != 0)
                        image.UriSource = new Uri("/Img/sensor_alarm_red_96.png", UriKind.RelativeOrAbsolute);
                    else
                        image.UriSource = new Uri("/Img/sensor_rest_96.png", UriKind.RelativeOrAbsolute);
                    image.EndInit();
                    return image;
                }
            }

            public BitmapImage ImgAntimask
            {
                get
                {
                    if (!IsCanale)
                        return null;
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // The antimask picture is driven by Mascheramento, which AggiornaDatiUI fills
                    // from AllarmeMaskCanali.
                    if (Mascheramento != 0)
                        image.UriSource = new Uri("/Img/sensor_alarm_red_96.png", UriKind.RelativeOrAbsolute);
                    else
                        image.UriSource = new Uri("/Img/sensor_rest_96.png", UriKind.RelativeOrAbsolute);
                    image.EndInit();
                    return image;
                }
            }

            public BitmapImage ImgVibrazione
            {
                get
                {
                    if (!IsCanale)
                        return null;
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    if (Vibrazione != 0)
                        image.UriSource = new Uri("/Img/sensor_alarm_red_96.png", UriKind.RelativeOrAbsolute);
                    else
                        image.UriSource = new Uri("/Img/sensor_rest_96.png", UriKind.RelativeOrAbsolute);
                    image.EndInit();
                    return image;
                }
            }

            public BitmapImage ImgInerziale
            {
                get
                {
                    if (!IsCanale)
                        return null;
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    if (Inerziale != 0)
                        image.UriSource = new Uri("/Img/sensor_alarm_red_96.png", UriKind.RelativeOrAbsolute);
                    else
                        image.UriSource = new Uri("/Img/sensor_rest_96.png", UriKind.RelativeOrAbsolute);
                    image.EndInit();
                    return image;
                }
            }

            public BitmapImage ImgBatterie
            {
                get
                {
                    if (!IsCanale)
                        return null;
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // Driven by BatteriaScarica, which AggiornaDatiUI fills from
                    // BatterieScaricheCanali.
                    if (BatteriaScarica != 0)
                        image.UriSource = new Uri("/Img/sensor_alarm_red_96.png", UriKind.RelativeOrAbsolute);
                    else
                        image.UriSource = new Uri("/Img/sensor_rest_96.png", UriKind.RelativeOrAbsolute);
                    image.EndInit();
                    return image;
                }
            }

            public BitmapImage ImgSelezionato
            {
                get
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // Selection dot: red for the row that GridCanali_SelectionChanged last marked.
                    if (Selezionato)
                        image.UriSource = new Uri("/Img/ball_device_red.png", UriKind.RelativeOrAbsolute);
                    else
                        image.UriSource = new Uri("/Img/ball_device.png", UriKind.RelativeOrAbsolute);
                    image.EndInit();
                    return image;
                }
            }

            /// <summary>
            /// Clears every latched flag and MemoLastState, so CheckMemorieDiAllarme logs the
            /// current opening and any non-zero state again on the next update.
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
                MemoLastState = 0;
            }
        }

        /// <summary>
        /// Rows bound to GridCanali. The same list instance serves as ItemsSource, so it is cleared
        /// and refilled in place, and the grid needs Items.Refresh to show changes.
        /// </summary>
        private List<ClsAllarmeRilevatore> ListRilevatori = new List<ClsAllarmeRilevatore>();
        /// <summary>
        /// Row whose Selezionato is currently true, kept so that it can be cleared when another row
        /// is chosen.
        /// </summary>
        private ClsAllarmeRilevatore SelectedElement;

        private bool FormLoaded;
        /// <summary>
        /// Delay in ms between a system-check reply and the next request while the test runs.
        /// </summary>
        private int POLLING_TIME = 800;
        /// <summary>
        /// Longer delay in ms used after the panel reports an error, before the request is sent
        /// again.
        /// </summary>
        private int POLLING_TIME_WAIT = 20000;
        /// <summary>
        /// Gate checked by TmrPolling_Elapsed. It is cleared when a command is queued and set again
        /// whenever the timer is re-armed, so a tick sends nothing while a request is pending.
        /// </summary>
        public bool PollingEnable;
        /// <summary>
        /// Set by the Stop button. It is volatile because it is read in panel event handlers and
        /// timer ticks that may run off the UI thread. While it is true, replies and errors no
        /// longer re-arm the timer.
        /// </summary>
        private volatile bool TestFermato;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
        /// </summary>
        private System.Timers.Timer tmrPolling;

        public CtlTestLinee()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached before the first command is sent, so the first reply or error
            // cannot be missed.
            ClsApplication.Centrale.SystemCheckRequestEvent += Centrale_SystemCheckRequestEvent;
            ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;

            // Rows must exist before the first reply arrives, since AggiornaDatiUI updates only
            // rows already in ListRilevatori.
            CaricaDatiCentrale();

            ClsApplication.Centrale.KeepSocketOpen = false;
            // A new timer starts disabled; only the reply, error and Start handlers turn it on.
            tmrPolling = new System.Timers.Timer(POLLING_TIME);
            tmrPolling.Elapsed += TmrPolling_Elapsed;

            FormLoaded = true;

            TestFermato = false;
            // The test runs immediately: Start is greyed out, and the first request is sent
            // directly instead of waiting for a timer tick.
            BtStart.IsEnabled = false;
            tmrPolling.Enabled = false;
            LbTestStato.Content = "ON";
            LbTestStato.Style = (Style)FindResource("LabelSuccess");
            InviaComandi();
        }

        private void Centrale_ErrorEvent(object? sender, EventArgs e)
        {
            // After Stop an error is ignored, so polling stays halted.
            if (TestFermato)
                return;
            // Retries after POLLING_TIME_WAIT (20000 ms) instead of the usual 800 ms; the next
            // tick sends the request again.
            tmrPolling.Interval = POLLING_TIME_WAIT;
            tmrPolling.Enabled = true;
            PollingEnable = true;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The timer is stopped and unhooked before disposal, and the panel handlers are
            // removed, so later ticks or panel events do not reach this unloaded control.
            tmrPolling.Enabled = false;
            tmrPolling.Elapsed -= TmrPolling_Elapsed;
            tmrPolling.Dispose();
            
            ClsApplication.Centrale.SystemCheckRequestEvent -= Centrale_SystemCheckRequestEvent;
            ClsApplication.Centrale.ErrorEvent -= Centrale_ErrorEvent;
            GC.Collect();
        }

        private void TmrPolling_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // Ticks that arrive after a request was sent, and before the timer is re-armed, do
            // nothing.
            if (!PollingEnable)
                return;
            
            // Turning the timer off before sending makes it act as a one-shot; the reply or error
            // handler turns it back on.
            tmrPolling.Enabled = false;
            InviaComandi();
        }

        private void InviaComandi()
        {
            // The gate is cleared first, so another tick cannot queue a second request while this
            // one is pending.
            PollingEnable = false;
            // Queues command 19 with no payload. Its reply is expected through
            // SystemCheckRequestEvent and a failure through ErrorEvent.
            ClsApplication.Centrale.AddCommand(19, null);
        }

        private void CaricaDatiCentrale()
        {
            ListRilevatori.Clear();
            for (int i = 0; i < ClsApplication.Centrale.MaxLineeFilari; i++)
            {
                // Creo elemento seleziona linea
                if (ClsApplication.Centrale.prog.PrgLineaGruppi[i] != 0)
                {
                    ClsAllarmeRilevatore rilevatore = new ClsAllarmeRilevatore();
                    rilevatore.Index = i;
                    // Rows made here are wired lines, so AggiornaDatiUI takes its line branch for
                    // them and runs the alarm-memory check.
                    rilevatore.IsCanale = false;
                    rilevatore.Nome = ClsApplication.GetLineaName(i);
                    rilevatore.Stato = ClsApplication.Centrale.prog.PrgLineaStato[i];
                    rilevatore.ResetMemo();
                    ListRilevatori.Add(rilevatore);
                }
            }

            // Assigning the same list again and refreshing makes the grid re-read the rows after
            // Clear and Add.
            GridCanali.ItemsSource = ListRilevatori;
            GridCanali.Items.Refresh();
        }

        private void Centrale_SystemCheckRequestEvent(object? sender, EventArgs e)
        {
            // Any exception while applying the reply is swallowed, and the timer is not re-armed
            // in that case, so polling then waits for an error event or the Start button.
            try
            {
                // The update runs synchronously on the UI thread before the timer is re-armed, so
                // the next request goes out only after this reply has been applied.
                AggiornaDatiUI();

                // Riparto coi comandi
                if (!TestFermato)
                {
                    // Returns to the short interval, replacing the 20000 ms wait set after an
                    // error.
                    tmrPolling.Interval = POLLING_TIME;
                    tmrPolling.Enabled = true;
                    PollingEnable = true;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void AggiornaDatiUI()
        {
            // The event may arrive off the UI thread. Invoke runs the update on the dispatcher and
            // waits for it to finish, since the rows and GridCanali belong to the UI.
            Application.Current.Dispatcher.Invoke(() =>
            {

                // Each flat array holds one entry per channel: 10 status bytes of 8 bits each
                // cover 80 channels.
                byte[] ListAperturaCanali = new byte[80];
                byte[] ListAperturaCanaliC1 = new byte[80];
                byte[] ListAperturaCanaliC2 = new byte[80];
                byte[] ListTamperCanali = new byte[80];
                byte[] ListInerzialeCanali = new byte[80];
                byte[] ListSupervisFalliteCanali = new byte[80];
                byte[] ListAllarmeMascheramento = new byte[80];
                byte[] ListAllarmeVibrazione = new byte[80];
                byte[] ListAllarmeRimozione = new byte[80];
                byte[] ListBatterieScariche = new byte[80];

                int indexListCanali = 0;
                // Channel n comes from byte n / 8, bit n % 8. For example, channel 13 is byte 1,
                // bit 5, so its entry holds value & 32; entries keep the masked bit value, not 0
                // or 1.
                for (int j = 0; j < 10; j++)
                {
                    byte value00 = ClsApplication.Centrale.temp.SystemCheck.AperturaCanali[j];
                    byte value01 = ClsApplication.Centrale.temp.SystemCheck.AperturaCanaliC1[j];
                    byte value02 = ClsApplication.Centrale.temp.SystemCheck.AperturaCanaliC2[j];
                    byte value03 = ClsApplication.Centrale.temp.SystemCheck.StatoTamperCanali[j];
                    byte value04 = ClsApplication.Centrale.temp.SystemCheck.AperturaCanaliInerziali[j];
                    byte value05 = ClsApplication.Centrale.temp.SystemCheck.SupervisioniFallite[j];
                    byte value06 = ClsApplication.Centrale.temp.SystemCheck.AllarmeMaskCanali[j];
                    byte value07 = ClsApplication.Centrale.temp.SystemCheck.AllarmeVibroCanali[j];
                    byte value08 = ClsApplication.Centrale.temp.SystemCheck.AllarmeRimozioneCanali[j];
                    byte value09 = ClsApplication.Centrale.temp.SystemCheck.BatterieScaricheCanali[j];
                    for (int i = 0; i < 8; i++)
                    {
                        // Math.Pow(2, i) gives 1, 2, 4 … 128 for i from 0 to 7.
                        byte maskValue = (byte)Math.Pow(2, i);
                        ListAperturaCanali[indexListCanali] = (byte)(value00 & maskValue);
                        ListAperturaCanaliC1[indexListCanali] = (byte)(value01 & maskValue);
                        ListAperturaCanaliC2[indexListCanali] = (byte)(value02 & maskValue);
                        ListTamperCanali[indexListCanali] = (byte)(value03 & maskValue);
                        ListInerzialeCanali[indexListCanali] = (byte)(value04 & maskValue);
                        ListSupervisFalliteCanali[indexListCanali] = (byte)(value05 & maskValue);
                        ListAllarmeMascheramento[indexListCanali] = (byte)(value06 & maskValue);
                        ListAllarmeVibrazione[indexListCanali] = (byte)(value07 & maskValue);
                        ListAllarmeRimozione[indexListCanali] = (byte)(value08 & maskValue);
                        ListBatterieScariche[indexListCanali] = (byte)(value09 & maskValue);
                        indexListCanali++;
                    }
                }

                foreach (ClsAllarmeRilevatore rivelatore in ListRilevatori)
                {
                    // Channels read their flags from the unpacked arrays and their radio levels
                    // from the raw RSSI and link bytes at the same Index.
                    if (rivelatore.IsCanale)
                    {
                        rivelatore.Apertura = ListAperturaCanali[rivelatore.Index];
                        rivelatore.AperturaC1 = ListAperturaCanaliC1[rivelatore.Index];
                        rivelatore.AperturaC2 = ListAperturaCanaliC2[rivelatore.Index];
                        rivelatore.Tamper = ListTamperCanali[rivelatore.Index];
                        rivelatore.Inerziale = ListInerzialeCanali[rivelatore.Index];
                        rivelatore.Mascheramento = ListAllarmeMascheramento[rivelatore.Index];
                        rivelatore.Vibrazione = ListAllarmeVibrazione[rivelatore.Index];
                        rivelatore.Rimozione = ListAllarmeRimozione[rivelatore.Index];
                        rivelatore.BatteriaScarica = ListBatterieScariche[rivelatore.Index];
                        rivelatore.SupervisioneFallita = ListSupervisFalliteCanali[rivelatore.Index];
                        // Receive and transmit levels are reduced to 0–5 bars by
                        // GetReadableRadioLevel before they are stored.
                        rivelatore.RxRssi = GetReadableRadioLevel(ClsApplication.Centrale.temp.SystemCheck.RssiRxChannel[rivelatore.Index], ClsApplication.Centrale.temp.SystemCheck.LinkRxChannel[rivelatore.Index]);
                        rivelatore.TxRssi = GetReadableRadioLevel(ClsApplication.Centrale.temp.SystemCheck.RssiTxChannel[rivelatore.Index], ClsApplication.Centrale.temp.SystemCheck.LinkTxChannel[rivelatore.Index]);
                        rivelatore.LastState = ClsApplication.Centrale.temp.SystemCheck.UltimoStatoCanali[rivelatore.Index];
                    }
                    else
                    {
                        // Wired lines take their opening from bit Index of the 16-bit
                        // AperturaLinee word; for example, Index 2 masks with 4 and stores 4 or 0.
                        ushort value00 = ClsApplication.Centrale.temp.SystemCheck.AperturaLinee;
                        rivelatore.Apertura = value00 & (ushort)Math.Pow(2, rivelatore.Index);
                        rivelatore.LastState = ClsApplication.Centrale.temp.SystemCheck.RecordedAnomalyState[rivelatore.Index];
                        rivelatore.Stato = ClsApplication.Centrale.temp.SystemCheck.PrgLineaStato[rivelatore.Index];
                        rivelatore.InputVoltage = ClsApplication.Centrale.temp.SystemCheck.InputVoltage[rivelatore.Index];

                        // Runs after the new values are stored, so the check compares fresh values
                        // with the memo.
                        CheckMemorieDiAllarme(rivelatore);
                    }
                }

                // Needed because the rows raise no change notifications; without it the grid would
                // keep showing old values.
                GridCanali.Items.Refresh();

            });
        }

        private void CheckMemorieDiAllarme(ClsAllarmeRilevatore det)
        {
            // The first opening since the last reset is logged once; later openings are not logged
            // until ResetMemo clears MemoApertura.
            if (det.Apertura != 0 && !det.MemoApertura)
            {
                det.MemoApertura = true;
                RegistraLogsMemoriaAllarme(det.Index, det.Nome, "Allarme apertura", 0);
            }

            // Any change of the last-state code is logged with its label. For example, going from
            // 0 to 4 logs "Tamper", and returning to 0 logs "Riposo".
            if (det.LastState != det.MemoLastState)
            {
                det.MemoLastState = det.LastState;
                RegistraLogsMemoriaAllarme(det.Index, det.Nome, det.StringApertura, 0);
            }
        }

        private void RegistraLogsMemoriaAllarme(int IndexCanale, string Nome, string Descrizione, int TipoDispositivo)
        {
            try
            {
                string Gruppo = "-";

                // Record format: local date and time, "IO" with the 1-based number, name,
                // description and the group "-", ending with ";" and a newline.
                string Tag = DateTime.Now.ToString() + ", IO " + Convert.ToString(IndexCanale + 1) + ", " + Nome + ", " + Descrizione + ", " + Gruppo + ";\n";

                // AppendAllText creates TestIoRecords.csv if it does not exist, and otherwise adds
                // to its end.
                System.IO.File.AppendAllText(System.IO.Path.Combine(ClsApplication.ApplicationDocFilePath, "TestIoRecords.csv"), Tag);
            }
            catch (Exception Ex)
            {
                // Write failures are recorded through SaveLogsFile instead of interrupting the
                // update.
                ClsApplication.SaveLogsFile("Test linee", "RegistraLogsMemoriaAllarme", "", Ex.Message, false);
            }
        }

        /// <summary>
        /// Converts a raw RSSI byte into a 0–5 bar count; bit 7 of link chooses which scale is
        /// used.
        /// </summary>
        private byte GetReadableRadioLevel(byte rssi, byte link)
        {
            const int rfOffset = 74;
            short rxLevelDbm;

            if ((link & 0x80) != 0)
            {
                // For example, rssi 20 gives 20 - 102 = -82, which falls in -90 to -81 and returns
                // 2. This branch uses 10 dB bands and never returns 0.
                sbyte arubaLevel = (sbyte)((sbyte)rssi - 102);

                if (arubaLevel < -90)
                {
                    return 1;
                }
                else if ((arubaLevel >= -90) && (arubaLevel < -80))
                {
                    return 2;
                }
                else if ((arubaLevel >= -80) && (arubaLevel < -70))
                {
                    return 3;
                }
                else if ((arubaLevel >= -70) && (arubaLevel < -60))
                {
                    return 4;
                }
                else
                {
                    return 5;
                }
            }
            else
            {
                // rssi is a two's-complement value in half-dB steps. For example, 232 becomes -24,
                // halved to -12, minus 74 gives -86 and returns 1; 100 gives 50 - 74 = -24 and
                // returns 5.
                if (rssi >= 128)
                    rxLevelDbm = (short)((short)(rssi - 256) / 2 - rfOffset);
                else
                    rxLevelDbm = (short)(rssi / 2 - rfOffset);

                // Uses 5 dB bands, from below -90 (0 bars) up to -70 and above (5 bars).
                if (rxLevelDbm < -90)
                {
                    return 0;
                }
                else if ((rxLevelDbm >= -90) && (rxLevelDbm < -85))
                {
                    return 1;
                }
                else if ((rxLevelDbm >= -85) && (rxLevelDbm < -80))
                {
                    return 2;
                }
                else if ((rxLevelDbm >= -80) && (rxLevelDbm < -75))
                {
                    return 3;
                }
                else if ((rxLevelDbm >= -75) && (rxLevelDbm < -70))
                {
                    return 4;
                }
                else
                {
                    return 5;
                }
            }
        }

        private void BtStart_Click(object sender, RoutedEventArgs e)
        {
            // Resumes polling. The first request goes out on the next tick, after whichever
            // interval was last set (800 or 20000 ms).
            TestFermato = false;
            PollingEnable = true;
            tmrPolling.Enabled = true;
            BtStart.IsEnabled = false;
            BtStop.IsEnabled = true;
            LbTestStato.Content = "ON";
            LbTestStato.Style = (Style)FindResource("LabelSuccess");
        }

        private async void BtStop_Click(object sender, RoutedEventArgs e)
        {
            // Setting TestFermato stops the reply and error handlers from re-arming the timer; a
            // reply already on its way still updates the grid.
            TestFermato = true;
            PollingEnable = false;
            tmrPolling.Enabled = false;
            BtStart.IsEnabled = true;
            BtStop.IsEnabled = false;
            LbTestStato.Content = "OFF";
            LbTestStato.Style = (Style)FindResource("LabelDanger");
        }

        private void BtResetLogs_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the memos makes the next update log each line's current opening and
            // non-zero state again.
            foreach (ClsAllarmeRilevatore rivelatore in ListRilevatori)
            {
                rivelatore.ResetMemo();
            }
            
            try
            {
                // Errors while deleting the log file are ignored.
                if (System.IO.File.Exists(System.IO.Path.Combine(ClsApplication.ApplicationDocFilePath, "TestIoRecords.csv")))
                {
                    System.IO.File.Delete(System.IO.Path.Combine(ClsApplication.ApplicationDocFilePath, "TestIoRecords.csv"));
                }
            }
            catch (Exception Ex)
            {

            }

            ClsApplication.ShowTimedCheck(1);

        }

        private void BtLogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The log opens in Notepad only when the file exists; a failure to start Notepad
                // is ignored.
                if (System.IO.File.Exists(System.IO.Path.Combine(ClsApplication.ApplicationDocFilePath, "TestIoRecords.csv")))
                {
                    System.Diagnostics.Process.Start("Notepad.exe", System.IO.Path.Combine(ClsApplication.ApplicationDocFilePath, "TestIoRecords.csv"));
                }
            }
            catch (Exception Ex)
            {

            }
        }

        private void GridCanali_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as when the grid is cleared, leaves the current marking
            // untouched.
            ClsAllarmeRilevatore item = (ClsAllarmeRilevatore)GridCanali.SelectedItem;
            if (item == null)
                return;
            // The new row is marked first and then the previous one is cleared; Refresh redraws
            // the dots, since rows raise no change events.
            item.Selezionato = true;
            if (SelectedElement != null)
                SelectedElement.Selezionato = false;
            SelectedElement = item;
            GridCanali.Items.Refresh();
        }
    }
}
