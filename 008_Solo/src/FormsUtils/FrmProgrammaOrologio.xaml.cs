/*
 * Reads and sets a control panel's real-time clock over a cloud connection, where commands are
 * queued on Centrale, or over a radio link, where the USB pod talks to the panel. Loading the
 * window attaches handlers for Centrale replies and USB pod completion, then starts a read at
 * once; unloading detaches the same handlers. Replies may come in on other threads, so they are
 * marshalled to the dispatcher, which hides the progress indicator and fills the date picker. With
 * any other connection type, progress is shown and then hidden again without sending anything.
 */
using Solo.Cls;
using System;
using System.Windows;
using UsbPod;
using static Solo.Cls.ClsApplication;

namespace Solo.FormsUtils
{
    /// <summary>
    /// Logica di interazione per FrmProgrammaOrologio.xaml
    /// </summary>
    public partial class FrmProgrammaOrologio : Window
    {
        public FrmProgrammaOrologio()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handlers are attached before LeggiOrologio sends the first request, so a reply
            // that comes back quickly still finds a listener.
            Centrale.ClockRequestEvent += Centrale_ClockRequestEvent;
            Centrale.ClockCommandEvent += Centrale_ClockCommandEvent;
            Centrale.ErrorEvent += Centrale_ErrorEvent;
            Centrale.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
            DtToday.SelectedDateTime = DateTime.Now;
            LeggiOrologio();
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the four handlers attached in Window_Loaded, so this window stops reacting
            // to clock replies once it is unloaded.
            Centrale.ClockRequestEvent -= Centrale_ClockRequestEvent;
            Centrale.ClockCommandEvent -= Centrale_ClockCommandEvent;
            Centrale.ErrorEvent -= Centrale_ErrorEvent;
            Centrale.usbPod.UsbPodCompletedDevice -= UsbPod_UsbPodCompletedDevice;

        }
        private void LeggiOrologio()
        {
            ShowProgress("Solo Lite", "Lettura orologio in corso...");
            // The cloud path queues command 4 with no payload, and ClockRequestEvent handles the
            // result; the radio path asks the USB pod for the panel's RTC, and
            // UsbPod_UsbPodCompletedDevice handles the result.
            if (TipoConnessione.TipoConnessione == EnumTipoConnessione.ZENLELIX_CLOUD)
            {
                Centrale.AddCommand(4, null);
            }
            else if (TipoConnessione.TipoConnessione == EnumTipoConnessione.RADIO_WLINK)
            {
                Centrale.usbPod.ReadRtcWlink(TipoConnessione.IdSistemaWlink, ClsUsbPod.UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED);
            }
            else
                HideProgress();
        }

        private void BtReadClock_Click(object sender, RoutedEventArgs e)
        {
            LeggiOrologio();
        }

        private void BtSendClock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Value throws when no date is selected. This happens before ShowProgress, so the
                // empty catch leaves no progress indicator open.
                DateTime t = DtToday.SelectedDateTime.Value;
                iMX.ClockRequest ClockReq = new iMX.ClockRequest();

                // The year is kept as a one-byte offset from 2000, for example 2024 becomes 24, so
                // only years 2000 to 2255 map directly; the other fields already fit in a byte.
                ClockReq.anno = (byte)(t.Year - 2000);
                ClockReq.mese = (byte)(t.Month);
                ClockReq.giorno_del_mese = (byte)(t.Day);
                ClockReq.ore = (byte)(t.Hour);
                ClockReq.minuti = (byte)(t.Minute);
                ClockReq.secondi = (byte)(t.Second);

                ShowProgress("Solo Lite", "Programmazione orologio in corso...");

                if (TipoConnessione.TipoConnessione == EnumTipoConnessione.ZENLELIX_CLOUD)
                {
                    // Command 5 is queued without an argument, so the request must be stored in
                    // the shared Centrale.temp before the command is added.
                    Centrale.temp.ClockRequest = ClockReq;
                    Centrale.AddCommand(5, null);
                }
                else if (TipoConnessione.TipoConnessione == EnumTipoConnessione.RADIO_WLINK)
                {
                    // The radio frame lists hours, minutes and seconds, then day, month and year,
                    // which is not the order in which the fields are assigned above.
                    byte[] SendBuffer = new[] { ClockReq.ore, ClockReq.minuti, ClockReq.secondi, ClockReq.giorno_del_mese, ClockReq.mese, ClockReq.anno };
                    Centrale.usbPod.WriteRtcWlink(TipoConnessione.IdSistemaWlink, ClsUsbPod.UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED, SendBuffer);
                }
                else
                    HideProgress();
            }
            catch (Exception ex)
            {

            }
        }

        private void BtCopyFromPc_Click(object sender, RoutedEventArgs e)
        {
            // This only fills the picker; nothing reaches the panel until BtSendClock is pressed.
            DtToday.SelectedDateTime = DateTime.Now;
        }

        #region Event Section con Centrale

        private void Centrale_ErrorEvent(object? sender, EventArgs e)
        {
            HideProgress();
        }

        private void Centrale_ClockRequestEvent(object sender, EventArgs e)
        {
            try
            {
                // Invoke runs the lambda on the UI thread and waits for it, because it touches
                // window controls.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    HideProgress();
                    iMX.ClockRequest ClockReq = Centrale.temp.ClockRequest;
                    DateTime t = new DateTime();
                    // The date is built up from DateTime's default value, 1 January of year 1. For
                    // anno 24, mese 3 and giorno 15: adding 2023 years gives 2024, adding 2 months
                    // gives March, and adding 14 days gives the 15th. Out-of-range values roll
                    // over into neighbouring periods instead of being rejected.
                    t = t.AddYears(ClockReq.anno + 1999);
                    t = t.AddMonths(ClockReq.mese - 1);
                    t = t.AddDays(ClockReq.giorno_del_mese - 1);
                    t = t.AddHours(ClockReq.ore);
                    t = t.AddMinutes(ClockReq.minuti);
                    t = t.AddSeconds(ClockReq.secondi);
                    DtToday.SelectedDateTime = t;
                }));
            }
            catch (Exception ex)
            {

            }
        }
        private void Centrale_ClockCommandEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                HideProgress();
                ShowTimedCheck(1);
            }));
        }
        private void UsbPod_UsbPodCompletedDevice(object sender, EventArgs e)
        {
            try
            {
                // Commessa lanciata
                ClsUsbPod.UsbPodCmdData Params = new ClsUsbPod.UsbPodCmdData();
                // Without a sender, an empty UsbPodCmdData is used, so BufferReceived is null and
                // the read branch skips decoding.
                if (sender != null)
                    Params = (ClsUsbPod.UsbPodCmdData)sender;

                // Any non-zero error code reports an error and returns before LastCommand is
                // looked at.
                if (Centrale.usbPod.UsbPodData.Error != 0)
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        HideProgress();
                        ShowTimedError("Errore comando orologio", 4);
                    }));
                    return;
                }

                // ok comando emesso
                if (Centrale.usbPod.UsbPodData.LastCommand == 165)
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        HideProgress();
                        ShowTimedCheck(2);
                    }));
                }

                // ok comando emesso
                if (Centrale.usbPod.UsbPodData.LastCommand == 164)
                {
                    // Of the two command codes, only 164 decodes a received buffer into the
                    // picker; 165 only confirms.
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        HideProgress();
                        ShowTimedCheck(2);

                        if (Params.BufferReceived != null)
                        {
                            iMX.ClockRequest ClockReq = new iMX.ClockRequest();
                            byte[] BufferRead = Params.BufferReceived;

                            // Hours, minutes and seconds are read from offsets 5 to 7, and day,
                            // month and year from offsets 9 to 11. A buffer shorter than 12 bytes
                            // throws, Dispatcher.Invoke rethrows the exception to the caller, and
                            // the outer catch handles it.
                            ClockReq.anno = BufferRead[11];
                            ClockReq.mese = BufferRead[10];
                            ClockReq.giorno_del_mese = BufferRead[9];
                            ClockReq.ore = BufferRead[5];
                            ClockReq.minuti = BufferRead[6];
                            ClockReq.secondi = BufferRead[7];

                            DateTime t = new DateTime();
                            // This is the same rebuild from year 1 as in
                            // Centrale_ClockRequestEvent, with the year stored as an offset from
                            // 2000.
                            t = t.AddYears(ClockReq.anno + 1999);
                            t = t.AddMonths(ClockReq.mese - 1);
                            t = t.AddDays(ClockReq.giorno_del_mese - 1);
                            t = t.AddHours(ClockReq.ore);
                            t = t.AddMinutes(ClockReq.minuti);
                            t = t.AddSeconds(ClockReq.secondi);

                            DtToday.SelectedDateTime = t;
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // This catch covers a failed cast of sender as well as exceptions rethrown from
                // the dispatched lambdas, and reports them with the same message as a device
                // error.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    HideProgress();
                    ShowTimedError("Errore comando orologio", 4);
                }));
            }
        }
        #endregion
    }
}
