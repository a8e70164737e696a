/*
 * Drives a test page for a control unit reached through ClsApplication.Centrale: on load it fills
 * the group and output names, then starts a chain of requests in which each reply event handler
 * queues the next command, until Centrale_BatteryDateEvent redraws every panel from Centrale.temp.
 * The buttons send commands that change group arming, outputs, the clock, test mode and counters.
 * Where a command is queued with no payload, the handler first writes the wanted value into
 * Centrale.temp. Buttons disabled while a command is pending are enabled again by the matching
 * reply handler or by Centrale_ErrorEvent. The systemState field holds the group mask last drawn
 * and is the base for every group toggle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Timers;
using ImxGate.Cls;
using System.Windows.Media;
using System.Threading;

using iMX;

namespace ImxGate.TestImpianto
{
    /// <summary>
    /// Logica di interazione per ctlTestPrincipale.xaml
    /// </summary>
    public partial class CtlTestPrincipale : UserControl
    {
        public CtlTestPrincipale()
        {
            InitializeComponent();
        }
        #region Variabili
        private bool FormLoaded = false;
        /// <summary>
        /// Set to false whenever this control queues a command and back to true in the reply and
        /// error handlers.
        /// </summary>
        public bool PollingEnable = false;
        /// <summary>
        /// Group arming bitmask as last shown by AggiornaDatiUI, one bit per group (bit 0 is group
        /// 1, 0x80 is group 8). CambiaStatoSistema computes each new target from it, so a toggle is
        /// relative to what is on screen.
        /// </summary>
        private byte systemState = 0;
        /// <summary>
        /// Set to true just before the peripheral search is queued; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool NeedRefresh { get; set; }


        //timer
        private System.Timers.Timer tmrPolling;
        #endregion Variabili

        #region Load and Unload
        /// <summary>
        /// Each handler subscribed here is removed in UserControl_Unloaded, and the two lists must
        /// stay paired. Otherwise Centrale keeps calling into a control that is no longer shown.
        /// The trailing codes name the reply each event belongs to.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ClsApplication.Centrale.SystemDataRequestEvent += Centrale_SystemDataRequestEvent;   //1900
            ClsApplication.Centrale.SystemCheckRequestEvent += Centrale_SystemCheckRequestEvent;  //1a04
            ClsApplication.Centrale.SystemStateWarningEvent += Centrale_SystemStateWarningEvent;  //0900
            ClsApplication.Centrale.SystemStateCommandEvent += Centrale_SystemStateCommandEvent;  //0b00
            ClsApplication.Centrale.OutputStateCommandEvent += Centrale_OutputStateCommandEvent;  //1101

            ClsApplication.Centrale.ClockRequestEvent += Centrale_ClockRequestEvent;             //0101
            ClsApplication.Centrale.ClockCommandEvent += Centrale_ClockCommandEvent;             //0501

            ClsApplication.Centrale.FullTestRequestEvent += Centrale_FullTestRequestEvent;       //2d00
            ClsApplication.Centrale.FullTestCommandEvent += Centrale_FullTestCommandEvent;       //2000

            ClsApplication.Centrale.ErrorEvent += Centrale_ErrorEvent;                            //ff00

            ClsApplication.Centrale.ServiceEvent += Centrale_ServiceEvent;                       //2e00
            ClsApplication.Centrale.BatteryDateEvent += Centrale_BatteryDateEvent;               //2f00

            // Labels and button visibility come from data already held by ClsApplication, so they
            // are set before the first request is sent.
            CaricaDatiCentrale();
            // A new timer is created on every load, and UserControl_Unloaded disposes it. The
            // reply handlers only change its Interval: 5 s after normal replies, 30 s after an
            // error.
            tmrPolling = new System.Timers.Timer(5000);
            tmrPolling.Elapsed += TmrPolling_Elapsed;
            FormLoaded = true;
            InviaComandi();
            FormLoaded=true;
        }
        private void Centrale_ErrorEvent(object? sender, EventArgs e)
        {
            // After an error the interval becomes 30 s and the progress window is closed. The
            // group and output buttons are enabled again.
            tmrPolling.Interval = 30000;
            PollingEnable = true;
            ClsApplication.HideProgress();
            GroupButtonsAttivi(true);
            OutputButtonsAttivi(true);
        }
        /// <summary>
        /// Mirrors UserControl_Loaded: the timer is stopped, unhooked and disposed first, then
        /// every Centrale event is detached.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            tmrPolling.Enabled = false;
            tmrPolling.Elapsed -= TmrPolling_Elapsed;
            tmrPolling.Dispose();

            ClsApplication.Centrale.SystemDataRequestEvent -= Centrale_SystemDataRequestEvent;   //1900
            ClsApplication.Centrale.SystemCheckRequestEvent -= Centrale_SystemCheckRequestEvent;  //1a04
            ClsApplication.Centrale.SystemStateWarningEvent -= Centrale_SystemStateWarningEvent;  //0900
            ClsApplication.Centrale.SystemStateCommandEvent -= Centrale_SystemStateCommandEvent;  //0b00
            ClsApplication.Centrale.OutputStateCommandEvent -= Centrale_OutputStateCommandEvent;  //1101

            ClsApplication.Centrale.ClockRequestEvent -= Centrale_ClockRequestEvent;             //0101
            ClsApplication.Centrale.ClockCommandEvent -= Centrale_ClockCommandEvent;             //0501

            ClsApplication.Centrale.FullTestRequestEvent -= Centrale_FullTestRequestEvent;       //2d00
            ClsApplication.Centrale.FullTestCommandEvent -= Centrale_FullTestCommandEvent;       //2000

            ClsApplication.Centrale.ErrorEvent -= Centrale_ErrorEvent;                            //ff00

            ClsApplication.Centrale.ServiceEvent -= Centrale_ServiceEvent;                       //2e00
            ClsApplication.Centrale.BatteryDateEvent -= Centrale_BatteryDateEvent;               //2f00
        }
        #endregion Load and Unload
        #region Timer
        private void TmrPolling_Elapsed(object? sender, ElapsedEventArgs e)
        {
        }
        #endregion Timer
        #region Metodi UI
        /// <summary>
        /// Group and output names are read by zero-based index, so LbGruppo1 shows group 0 and
        /// LbOut1 shows output 0.
        /// </summary>
        private void CaricaDatiCentrale()
        {
            LbGruppo1.Content = ClsApplication.GetGroupName(0);
            LbGruppo2.Content = ClsApplication.GetGroupName(1);
            LbGruppo3.Content = ClsApplication.GetGroupName(2);
            LbGruppo4.Content = ClsApplication.GetGroupName(3);
            LbGruppo5.Content = ClsApplication.GetGroupName(4);
            LbGruppo6.Content = ClsApplication.GetGroupName(5);
            LbGruppo7.Content = ClsApplication.GetGroupName(6);
            LbGruppo8.Content = ClsApplication.GetGroupName(7);

            LbOut1.Content = ClsApplication.GetOutputName(0);
            LbOut2.Content = ClsApplication.GetOutputName(1);
            LbOut3.Content = ClsApplication.GetOutputName(2);
            LbOut4.Content = ClsApplication.GetOutputName(3);
            LbOut5.Content = ClsApplication.GetOutputName(4);
            LbOut6.Content = ClsApplication.GetOutputName(5);

            // MaxUscite picks how many output buttons show: 3 shows BtOut1–3, 4 shows BtOut1–4,
            // any other value shows all six. Hidden buttons keep their layout space, and all six
            // labels are still filled.
            if (ClsApplication.Centrale.MaxUscite == 3)
            {
                BtOut1.Visibility = Visibility.Visible; BtOut2.Visibility = Visibility.Visible; BtOut3.Visibility = Visibility.Visible;
                BtOut4.Visibility = Visibility.Hidden; BtOut5.Visibility = Visibility.Hidden; BtOut6.Visibility = Visibility.Hidden;
            }
            else if (ClsApplication.Centrale.MaxUscite == 4)
            {
                BtOut1.Visibility = Visibility.Visible; BtOut2.Visibility = Visibility.Visible; BtOut3.Visibility = Visibility.Visible;
                BtOut4.Visibility = Visibility.Visible; BtOut5.Visibility = Visibility.Hidden; BtOut6.Visibility = Visibility.Hidden;
            }
            else
            {
                BtOut1.Visibility = Visibility.Visible; BtOut2.Visibility = Visibility.Visible; BtOut3.Visibility = Visibility.Visible;
                BtOut4.Visibility = Visibility.Visible; BtOut5.Visibility = Visibility.Visible; BtOut6.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Starts the load sequence. The progress window opened here is closed by AggiornaDatiUI at
        /// the end of the chain, or by Centrale_ErrorEvent.
        /// </summary>
        private void InviaComandi()
        {
            ClsApplication.ShowProgress("Test impianto", "Download informazioni in corso...");
            PollingEnable = false;
            ClsApplication.Centrale.KeepSocketOpen = false;
            // The user code from the current connection is set before the first command is queued,
            // so this request and the ones the reply handlers queue after it carry it.
            ClsApplication.Centrale.SetCode(ClsApplication.TipoConnessione.CodiceUtente);
            ClsApplication.Centrale.AddCommand(0x04, null);              //SystemDataRequest
        }

        #endregion Metodi UI
        #region Events DevicesManager
        /// <summary>
        /// Each reply handler below queues the next command in the load chain. Any exception from
        /// AddCommand is swallowed, so a failed queue stops the chain without a message.
        /// </summary>
        private void Centrale_ClockRequestEvent(object? sender, EventArgs e)
        {
            try { ClsApplication.Centrale.AddCommand(0x01, null); } catch (Exception) { }
        }
        private void Centrale_SystemDataRequestEvent(object? sender, EventArgs e)
        {
            try { ClsApplication.Centrale.AddCommand(0x13, null); } catch (Exception) { }
        }
        private void Centrale_SystemCheckRequestEvent(object? sender, EventArgs e)
        {
            // KeepSocketOpen is cleared again before 0x22 is queued.
            try { ClsApplication.Centrale.KeepSocketOpen = false; ClsApplication.Centrale.AddCommand(0x22, null); } catch (Exception) { }
        }
        private void Centrale_FullTestRequestEvent(object? sender, EventArgs e)
        {
            try
            {
                // Command 0x2D is queued with a single 0 byte here. BtResetService_Click sends the
                // same code with 0x01.
                byte[] bv1 = { 0 };
                PollingEnable = false;
                ClsApplication.Centrale.AddCommand(0x2D, bv1); //request data
            }
            catch (Exception) { }
            // Interval and PollingEnable are set after the try block, so they change even when
            // queuing the command throws.
            tmrPolling.Interval = 5000;
            PollingEnable = true;
        }
        /// <summary>
        /// Last step of the load chain: no further command is queued, and AggiornaDatiUI redraws
        /// every panel and closes the progress window.
        /// </summary>
        private void Centrale_BatteryDateEvent(object? sender, EventArgs e)
        {
            try
            {
                AggiornaDatiUI();
            }
            catch (Exception) { }
            tmrPolling.Interval = 5000;
            PollingEnable = true;
        }
        /// <summary>
        /// Reply to a test-mode change. After a 100 ms pause on the raising thread it queues 0x22,
        /// the same command Centrale_SystemCheckRequestEvent queues.
        /// </summary>
        private void Centrale_FullTestCommandEvent(object? sender, EventArgs e)
        {
            Thread.Sleep(100);
            ClsApplication.Centrale.AddCommand(0x22, null);
        }
        /// <summary>
        /// Pauses the raising thread for 200 ms, then writes 10 to Centrale.blockingData; no
        /// command is queued.
        /// </summary>
        private void Centrale_SystemStateWarningEvent(object? sender, EventArgs e)
        {
            Thread.Sleep(200);
            ClsApplication.Centrale.blockingData = 10;
            //dopo risposta centrale ad inserimento
        }
        /// <summary>
        /// Reply to command 0x0b. It enables the group buttons that the click handlers disabled.
        /// </summary>
        private void Centrale_SystemStateCommandEvent(object? sender, EventArgs e)
        {
            // The target mask CambiaStatoSistema wrote into temp.SystemState is copied into
            // SystemData.systemState. AggiornaDatiUI reads it from there, so the LEDs and the
            // systemState field take the requested state.
            ClsApplication.Centrale.temp.SystemData.systemState = ClsApplication.Centrale.temp.SystemState;
            AggiornaDatiUI();
            GroupButtonsAttivi(true);
            PollingEnable = true;
        }
        private void Centrale_ServiceEvent(object? sender, EventArgs e)
        {
            try
            {
                // Command 0x2e is queued with a single 0 byte. BtBatteryDate_Click sends the same
                // code with 0x01.
                byte[] bv1 = { 0 };
                PollingEnable = false;
                ClsApplication.Centrale.AddCommand(0x2e, bv1); //request data
            }
            catch (Exception) { }
            tmrPolling.Interval = 5000;
            PollingEnable = true;
        }

        private void Centrale_OutputStateCommandEvent(object? sender, EventArgs e)
        {
            // This blocks the raising thread for 200 ms before queuing 0x13. The output buttons
            // disabled by CambiaStatoUscite are enabled again here or by Centrale_ErrorEvent.
            Thread.Sleep(200);
            ClsApplication.Centrale.AddCommand(0x13, null);
            OutputButtonsAttivi(true);
        }
        /// <summary>
        /// ShowTimedCheck is marshalled onto the UI thread with Dispatcher.Invoke, which blocks the
        /// raising thread until it returns.
        /// </summary>
        private void Centrale_ClockCommandEvent(object? sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClsApplication.ShowTimedCheck(1.0F);
            });
        }
        #endregion Events DevicesManager

        /// <summary>
        /// Redraws the whole page from Centrale.temp, Centrale.head and Centrale.prog inside one
        /// synchronous Dispatcher.Invoke, so it can be called from any thread.
        /// </summary>
        private void AggiornaDatiUI()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                TxtNomeCentrale.Text = Utils.BytesToString(ClsApplication.Centrale.temp.SystemData.prgNomeSistema);
                // Main version plus the revision padded to two digits: 3 and 7 give "3.07".
                TxtVersione.Text = Convert.ToString(ClsApplication.Centrale.temp.SystemData.versione_principale)
                    + "." + Convert.ToString(ClsApplication.Centrale.temp.SystemData.versione_revisione).PadLeft(2, '0');
                // The device id is shown as the enumPeriferiche member name with underscores
                // turned into spaces. An id with no matching member prints as its number.
                TxtModello.Text = ((ClsApplication.enumPeriferiche)ClsApplication.Centrale.head.IdDispositivo).ToString().Replace("_", " ");

                byte[] ipaddr = ClsApplication.Centrale.temp.SystemCheck.IpAdr;
                TxtIndirizzoIp.Text = ipaddr[0].ToString() + "." + ipaddr[1].ToString() + "." + ipaddr[2].ToString() + "." + ipaddr[3].ToString();

                byte lastService = ClsApplication.Centrale.temp.SystemCheck.LastCloudConnection;
                // A value of 0 is shown as "-", any other value as its number.
                if (lastService == 0)
                    TxtCloud.Text = "-";
                else
                    TxtCloud.Text = Convert.ToString(lastService);

                //caricamento shield alim e batteria
                float alimV = ClsApplication.Centrale.temp.SystemData.powerSupplyVoltage;
                // Voltages are compared in thousandths of a volt. Below 1000 shows " Assente " in
                // the danger colour, below 11000 shows the warning colour, and anything higher
                // shows the primary colour. For example, 12345 gives "12.345 V".
                if (alimV < 1000) //24 assente
                {
                    ShieldAlimentatore.Status = " Assente ";
                    ShieldAlimentatore.Color = (Brush)FindResource("DangerBrush");
                }
                else if (alimV < 11000) //24V
                {
                    ShieldAlimentatore.Status = ((float)(alimV / 1000)).ToString(".000") + " V";
                    ShieldAlimentatore.Color = (Brush)FindResource("WarningBrush");
                }
                else //24V
                {
                    ShieldAlimentatore.Status = ((float)(alimV / 1000)).ToString(".000") + " V";
                    ShieldAlimentatore.Color = (Brush)FindResource("PrimaryBrush");
                }
                float battV = ClsApplication.Centrale.temp.SystemData.batteryVoltage;
                // The battery has only two bands: below 11000 it shows the warning colour,
                // otherwise the primary colour. The format ".000" uses the current culture's
                // decimal separator and drops a leading zero, so 850 gives ".850 V".
                if (battV < 11000)
                {
                    ShieldBatteria.Status = ((float)(battV / 1000)).ToString(".000") + " V";
                    ShieldBatteria.Color = (Brush)FindResource("WarningBrush");
                }
                else //24V
                {
                    ShieldBatteria.Status = ((float)(battV / 1000)).ToString(".000") + " V";
                    ShieldBatteria.Color = (Brush)FindResource("PrimaryBrush");
                }

                //caricamento led gruppo
                systemState = ClsApplication.Centrale.temp.SystemData.systemState;

                // The Totale LED lights only when all eight bits are set (0xFF). Each group LED
                // lights from its own bit.
                if (systemState == 0xff) ImgTotale.Source = ClsApplication.ImmagineLed(true);
                else ImgTotale.Source = ClsApplication.ImmagineLed(false);

                // Worked case: systemState 0x05 lights groups 1 and 3 and leaves Totale off.
                if ((systemState & 1) != 0) ImgGruppo1.Source = ClsApplication.ImmagineLed(true);
                else ImgGruppo1.Source = ClsApplication.ImmagineLed(false);

                if ((systemState & 2) != 0) ImgGruppo2.Source = ClsApplication.ImmagineLed(true);                       
                else ImgGruppo2.Source = ClsApplication.ImmagineLed(false);

                if ((systemState & 4) != 0) ImgGruppo3.Source = ClsApplication.ImmagineLed(true);
                else ImgGruppo3.Source = ClsApplication.ImmagineLed(false);

                if ((systemState & 8) != 0) ImgGruppo4.Source = ClsApplication.ImmagineLed(true);
                else ImgGruppo4.Source = ClsApplication.ImmagineLed(false);

                if ((systemState & 0x10) != 0) ImgGruppo5.Source = ClsApplication.ImmagineLed(true);
                else ImgGruppo5.Source = ClsApplication.ImmagineLed(false);

                if ((systemState & 0x20) != 0) ImgGruppo6.Source = ClsApplication.ImmagineLed(true);
                else ImgGruppo6.Source = ClsApplication.ImmagineLed(false);

                if ((systemState & 0x40) != 0) ImgGruppo7.Source = ClsApplication.ImmagineLed(true);
                else ImgGruppo7.Source = ClsApplication.ImmagineLed(false);

                if ((systemState & 0x80) != 0) ImgGruppo8.Source = ClsApplication.ImmagineLed(true);
                else ImgGruppo8.Source = ClsApplication.ImmagineLed(false);


                //carico lampadine uscite
                if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest1==0)
                    ImgOut1.Source = ClsApplication.ImmagineLampadina(false);
                else
                    ImgOut1.Source = ClsApplication.ImmagineLampadina(true);

                // Each output lamp shows lit for any nonzero OutStateRequest value and unlit for
                // 0. These are the same fields CambiaStatoUscite writes.
                if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest2 == 0)
                    ImgOut2.Source = ClsApplication.ImmagineLampadina(false);
                else
                    ImgOut2.Source = ClsApplication.ImmagineLampadina(true);

                if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest3 == 0)
                    ImgOut3.Source = ClsApplication.ImmagineLampadina(false);
                else
                    ImgOut3.Source = ClsApplication.ImmagineLampadina(true);

                if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest4 == 0)
                    ImgOut4.Source = ClsApplication.ImmagineLampadina(false);
                else
                    ImgOut4.Source = ClsApplication.ImmagineLampadina(true);

                if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest5 == 0)
                    ImgOut5.Source = ClsApplication.ImmagineLampadina(false);
                else
                    ImgOut5.Source = ClsApplication.ImmagineLampadina(true);

                if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest6 == 0)
                    ImgOut6.Source = ClsApplication.ImmagineLampadina(false);
                else
                    ImgOut6.Source = ClsApplication.ImmagineLampadina(true);

                //orologio
                ClockRequest cr = ClsApplication.Centrale.temp.ClockRequest;

                //fix mese in calendario
                DateTime dt = default(DateTime);
                // Starting from 0001-01-01, adding anno + 1999 years gives year anno + 2000. Month
                // and day are one-based, so 1 is subtracted before adding. For example, anno 24,
                // mese 3, giorno 15 gives 15 March 2024. BtSendClock_Click does the reverse
                // mapping.
                dt = dt.AddYears(cr.anno + 1999);
                dt = dt.AddMonths(cr.mese - 1);
                dt = dt.AddDays(cr.giorno_del_mese - 1);
                dt = dt.AddHours(cr.ore);
                dt = dt.AddMinutes(cr.minuti);
                dt = dt.AddSeconds(cr.secondi);
                //fine fix mese in calrendario
                DtToday.SelectedDateTime = dt;

                //carico stato test impianto
                if (ClsApplication.Centrale.temp.FullTestState == 0xA5)
                {
                    // 0xA5 is the value BtAttivaModoTest_Click sends with 0x20. Any other value
                    // shows "NON ATTIVO".
                    LbTestStato.Content = "ATTIVO";
                    LbTestStato.Style = (Style)FindResource("LabelDanger");
                }
                else
                {
                    LbTestStato.Content = "NON ATTIVO";
                    LbTestStato.Style = (Style)FindResource("LabelSuccess");
                }

                //aggiornamento tipologia di connessione con cloud
                if (ClsApplication.Centrale.temp.SystemData.vettore_comunicazione == 0x00)
                {
                    // Codes 0 to 4 map to a label and a style. Any other code leaves both as they
                    // were drawn last time.
                    LbConnectionType.Style = (Style)FindResource("LabelDanger");
                    LbConnectionType.Content = "-";
                }
                else if (ClsApplication.Centrale.temp.SystemData.vettore_comunicazione == 0x01)
                {
                    LbConnectionType.Style = (Style)FindResource("LabelPrimary");
                    LbConnectionType.Content = "LAN";
                }
                else if (ClsApplication.Centrale.temp.SystemData.vettore_comunicazione == 0x02)
                {
                    LbConnectionType.Style = (Style)FindResource("LabelSuccess");
                    LbConnectionType.Content = "2G/4G";
                }
                else if (ClsApplication.Centrale.temp.SystemData.vettore_comunicazione == 0x03)
                {
                    LbConnectionType.Style = (Style)FindResource("LabelPrimary");
                    LbConnectionType.Content = "PC";
                }
                else if (ClsApplication.Centrale.temp.SystemData.vettore_comunicazione == 0x04)
                {
                    LbConnectionType.Style = (Style)FindResource("LabelPrimary");
                    LbConnectionType.Content = "Wi-Fi";
                }

                //battery date
                TxtBatteryDate.Text = ClsApplication.Centrale.temp.BatteryDateMonth.ToString().PadLeft(2, '0') + " / " + ClsApplication.Centrale.temp.BatteryDateYear;
                // Shows the configured timeout minus the current counter: 100 and 30 give "70".
                TxtServiceCnt.Text = (ClsApplication.Centrale.prog.PrgServiceTimeout - ClsApplication.Centrale.temp.ServiceCounter).ToString();

                LbNumVision.Content = ClsApplication.GetNumTerminaliVision();
                LbNumStarlight.Content = ClsApplication.GetNumTerminaliStarlight();
                LbNumApeSmallreader.Content = ClsApplication.GetNumTerminaliProxy();
                LbNumSirene.Content = ClsApplication.Centrale.head.NumSirene;
                LbNumIplus.Content = ClsApplication.Centrale.head.NumIplus;

                // Closes the progress window opened by InviaComandi or BtRicercaPeriferiche. It
                // runs on every redraw, even when no window is open.
                ClsApplication.HideProgress();
            }
            );
        }

        /// <summary>
        /// The clicked group's bit (255 for Totale) is cleared from the current systemState when set,
        /// and added to it otherwise. The result is stored in temp.SystemState before command
        /// 0x0b is queued, because the command is queued with no payload.
        /// </summary>
        private void CambiaStatoSistema(byte bitwise)
        {
            // Worked cases: with systemState 0x05, group 3 (bit 4) gives 0x01 and group 2 gives
            // 0x07. With Totale (255), any set bit gives 0x00, and 0x00 gives 0xFF.
            byte TargetState = systemState;
            if ((systemState & bitwise) != 0) TargetState = (byte)(systemState & ~bitwise);
            else TargetState = (byte)(systemState | bitwise);

            ClsApplication.Centrale.temp.SystemState = TargetState;
            PollingEnable = false;
            ClsApplication.Centrale.AddCommand(0x0b, null);
        }

        private void BtTotale_Click(object sender, RoutedEventArgs e)
        {
            // The group buttons stay disabled until Centrale_SystemStateCommandEvent or
            // Centrale_ErrorEvent enables them again.
            GroupButtonsAttivi(false, false);
            CambiaStatoSistema(255);
        }

        /// <summary>
        /// Groups 1 to 8 pass the bits 1, 2, 4, 8, 16, 32, 64 and 128, which match the LED bits
        /// tested in AggiornaDatiUI.
        /// </summary>
        private void BtGruppo1_Click(object sender, RoutedEventArgs e)
        {
            GroupButtonsAttivi(false, false);
            CambiaStatoSistema(1);
        }
        private void BtGruppo2_Click(object sender, RoutedEventArgs e)
        {
            GroupButtonsAttivi(false, false);
            CambiaStatoSistema(2);
        }
        private void BtGruppo3_Click(object sender, RoutedEventArgs e)
        {
            GroupButtonsAttivi(false, false);
            CambiaStatoSistema(4);
        }
        private void BtGruppo4_Click(object sender, RoutedEventArgs e)
        {
            GroupButtonsAttivi(false, false);
            CambiaStatoSistema(8);
        }
        private void BtGruppo5_Click(object sender, RoutedEventArgs e)
        {
            GroupButtonsAttivi(false, false);
            CambiaStatoSistema(16);
        }
        private void BtGruppo6_Click(object sender, RoutedEventArgs e)
        {
            GroupButtonsAttivi(false, false);
            CambiaStatoSistema(32);
        }
        private void BtGruppo7_Click(object sender, RoutedEventArgs e)
        {
            GroupButtonsAttivi(false, false);
            CambiaStatoSistema(64);
        }
        private void BtGruppo8_Click(object sender, RoutedEventArgs e)
        {
            GroupButtonsAttivi(false, false);
            CambiaStatoSistema(128);
        }

        /// <summary>
        /// Click handlers pass Invoked = false because they already run on the UI thread. Event
        /// handlers use the default, which goes through Dispatcher.Invoke because Centrale may
        /// raise events on another thread.
        /// </summary>
        private void GroupButtonsAttivi(bool isEnabled, bool Invoked = true)
        {
            if (Invoked)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    BtGruppo1.IsEnabled = isEnabled;
                    BtGruppo2.IsEnabled = isEnabled;
                    BtGruppo3.IsEnabled = isEnabled;
                    BtGruppo4.IsEnabled = isEnabled;
                    BtGruppo5.IsEnabled = isEnabled;
                    BtGruppo6.IsEnabled = isEnabled;
                    BtGruppo7.IsEnabled = isEnabled;
                    BtGruppo8.IsEnabled = isEnabled;
                    BtTotale.IsEnabled = isEnabled;
                }
                );
            }
            else
            {
                BtGruppo1.IsEnabled = isEnabled;
                BtGruppo2.IsEnabled = isEnabled;
                BtGruppo3.IsEnabled = isEnabled;
                BtGruppo4.IsEnabled = isEnabled;
                BtGruppo5.IsEnabled = isEnabled;
                BtGruppo6.IsEnabled = isEnabled;
                BtGruppo7.IsEnabled = isEnabled;
                BtGruppo8.IsEnabled = isEnabled;
                BtTotale.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Always goes through Dispatcher.Invoke, so both the click path and the reply handlers can
        /// call it.
        /// </summary>
        private void OutputButtonsAttivi(bool isEnabled)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                BtOut1.IsEnabled = isEnabled;
                BtOut2.IsEnabled = isEnabled;
                BtOut3.IsEnabled = isEnabled;
                BtOut4.IsEnabled = isEnabled;
                BtOut5.IsEnabled = isEnabled;
                BtOut6.IsEnabled = isEnabled;
            }
            );
        }
        /// <summary>
        /// Writes the requested state of one output into temp.SystemCheck, then sends all six
        /// stored states as one 6-byte payload with 0x11. Outputs that are not clicked resend their
        /// current values.
        /// </summary>
        private void CambiaStatoUscite(byte outIndex,bool value)
        {
            OutputButtonsAttivi(false);

            byte stato = 0;

            if (value == true) stato = 1;

            // An outIndex above 5 matches no branch, so the six current states are sent unchanged.
            if (outIndex == 0) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest1 = stato;
            if (outIndex == 1) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest2 = stato;
            if (outIndex == 2) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest3 = stato;
            if (outIndex == 3) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest4 = stato;
            if (outIndex == 4) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest5 = stato;
            if (outIndex == 5) ClsApplication.Centrale.temp.SystemCheck.OutStateRequest6 = stato;

            byte[] bytes = new byte[6];
            bytes[0] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest1;
            bytes[1] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest2;
            bytes[2] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest3;
            bytes[3] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest4;
            bytes[4] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest5;
            bytes[5] = ClsApplication.Centrale.temp.SystemCheck.OutStateRequest6;

            PollingEnable = false;
            ClsApplication.Centrale.AddCommand(0x11, bytes);
        }

        /// <summary>
        /// Each output button flips its stored state: 0 requests on (1), and any nonzero value
        /// requests off (0).
        /// </summary>
        private void BtOut1_Click(object sender, RoutedEventArgs e)
        {
            bool newStato = false;
            if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest1 == 0) newStato = true;
            CambiaStatoUscite(0, newStato);
        }

        private void BtOut2_Click(object sender, RoutedEventArgs e)
        {
            bool newStato = false;
            if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest2 == 0) newStato = true;
            CambiaStatoUscite(1, newStato);
        }

        private void BtOut3_Click(object sender, RoutedEventArgs e)
        {
            bool newStato = false;
            if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest3 == 0) newStato = true;
            CambiaStatoUscite(2, newStato);
        }

        private void BtOut4_Click(object sender, RoutedEventArgs e)
        {
            bool newStato = false;
            if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest4 == 0) newStato = true;
            CambiaStatoUscite(3, newStato);
        }

        private void BtOut5_Click(object sender, RoutedEventArgs e)
        {
            bool newStato = false;
            if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest5 == 0) newStato = true;
            CambiaStatoUscite(4, newStato);
        }

        private void BtOut6_Click(object sender, RoutedEventArgs e)
        {
            bool newStato = false;
            if (ClsApplication.Centrale.temp.SystemCheck.OutStateRequest6 == 0) newStato = true;
            CambiaStatoUscite(5, newStato);
        }

        /// <summary>
        /// Only puts the PC time into the picker; BtSendClock_Click must be pressed to send it.
        /// </summary>
        private void BtCopyFromPc_Click(object sender, RoutedEventArgs e)
        {
            DtToday.SelectedDateTime = DateTime.Now;
        }

        private void BtSendClock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If reading or casting the picker value throws, the catch below swallows it and
                // no clock command is queued.
                DateTime dt = (DateTime)DtToday.SelectedDateTime;

                ClockRequest cr = default(ClockRequest);
                // Year is stored as an offset from 2000, so 2024 becomes 24, as AggiornaDatiUI
                // expects. The fields are converted to byte with no range check.
                cr.anno = (byte)(dt.Year - 2000); cr.mese = (byte)dt.Month; cr.giorno_del_mese = (byte)dt.Day;
                cr.ore = (byte)dt.Hour; cr.minuti = (byte)dt.Minute; cr.secondi = (byte)dt.Second;
                ClsApplication.Centrale.temp.ClockRequest = cr;
                // Command 0x05 carries no payload, so the clock values must be written to
                // temp.ClockRequest first. Centrale_ClockCommandEvent handles the reply.
                ClsApplication.Centrale.AddCommand(0x05, null);
            }
            catch (Exception) { }

        }

        /// <summary>
        /// 0xA5 is the value AggiornaDatiUI shows as "ATTIVO". The button below sends 0x00 with the
        /// same command.
        /// </summary>
        private void BtAttivaModoTest_Click(object sender, RoutedEventArgs e)
        {
            byte[] bv1 = { 0xA5 };
            PollingEnable = false;
            ClsApplication.Centrale.AddCommand(0x20, bv1);
        }

        private void BtDisattivaModoTest_Click(object sender, RoutedEventArgs e)
        {
            byte[] bv1 = { 0x00 };
            PollingEnable = false;
            ClsApplication.Centrale.AddCommand(0x20, bv1);
        }

        /// <summary>
        /// The counter text is set to "0" at once, without waiting for a reply. Command 0x2d is
        /// sent with 0x01, while the load chain sends it with 0.
        /// </summary>
        private void BtResetService_Click(object sender, RoutedEventArgs e)
        {
            TxtServiceCnt.Text = "0";
            byte[] bv1 = { 0x01 };
            PollingEnable = false;
            ClsApplication.Centrale.AddCommand(0x2d, bv1);

        }

        private void BtBatteryDate_Click(object sender, RoutedEventArgs e)
        {
            // The shown date uses the same "MM / YY" form as AggiornaDatiUI, taken from the PC
            // clock. For example, March 2024 gives "03 / 24".
            TxtBatteryDate.Text = DateTime.Now.Month.ToString().PadLeft(2, '0') + " / " + (DateTime.Now.Year - 2000);
            byte[] bv1 = { 0x01 };
            PollingEnable = false;
            ClsApplication.Centrale.AddCommand(0x2e, bv1);
        }

        /// <summary>
        /// A device whose type is GATE returns at once, before any progress window or command.
        /// Otherwise the progress window stays open until AggiornaDatiUI or Centrale_ErrorEvent
        /// closes it.
        /// </summary>
        private void BtRicercaPeriferiche_Click(object sender, RoutedEventArgs e)
        {
            if (ClsApplication.TipoCentrale(ClsApplication.Centrale.head.IdDispositivo) == ClsApplication.EnumTipoDevice.GATE) return;
            ClsApplication.ShowProgress("Ricerca periferiche in corso", "");
            NeedRefresh = true;
            ClsApplication.Centrale.AddCommand(0x2f, null);
        }
    }
}
