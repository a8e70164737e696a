/*
 * A test window drives one Core instance: it wires Core's protocol events and its usbPod events to
 * handlers, then runs a polling loop and a set of USB pod buttons. Start queues command 19 and
 * starts a timer that queues command 1 only while pollingEnable is set. The flag is cleared on
 * each timer send and set again when a system check or an error event arrives, so the timer sends
 * command 1 only after one of those events. The grid turns red when the timer sends and green when
 * a check or data event arrives. A device read stores its buffer in programming for a later write.
 */
using System;
using System.Windows;
using iMX.CustomArgs;
using System.Diagnostics;
using System.Timers;
using System.Windows.Media;
using System.Threading;
using UsbPod;

namespace iMX
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// A single instance serves both the protocol commands and the USB pod through its usbPod
        /// member.
        /// </summary>
        Core protocol = new Core();

        private int POLLING_INTERVAL = 300;
        /// <summary>
        /// This first timer is never started; BtStart_Click replaces it with a new one that has an
        /// Elapsed handler.
        /// </summary>
        System.Timers.Timer tmrPolling = new System.Timers.Timer();
        /// <summary>
        /// Gate for the timer: true means the last command 1 has been answered by a check or error
        /// event and another may be sent.
        /// </summary>
        bool pollingEnable = false;

        public Window1()
        {
            InitializeComponent();
            protocol.SystemCheckRequestEvent += Protocol_SystemCheckRequestEvent;
            protocol.SystemDataRequestEvent += Protocol_SystemDataRequestEvent;
            protocol.ErrorEvent += Protocol_ErrorEvent;
            protocol.FirmwareDownloadCommandEvent += Protocol_FirmwareDownloadCommandEvent;
            protocol.FirmwareDownloadProgress += Protocol_FirmwareDownloadProgress;
            protocol.SystemStateWarningEvent += Centrale_SystemStateWarningEvent;
            protocol.SystemStateCommandEvent += Centrale_SystemStateCommandEvent;
            protocol.SimStateRequestEvent += Protocol_SimStateRequestEvent;
            protocol.SimNewStateRequestEvent += Protocol_SimNewStateRequestEvent;
            protocol.MemoRequestEvent += Protocol_MemoRequestEvent;
            protocol.RsSirenTestCommandEvent += Protocol_RsSirenTestCommandEvent;
            protocol.ClockCommandEvent += Protocol_ClockCommandEvent;

            // The USB pod reports through its own events, separate from the protocol events above.
            protocol.usbPod.UsbPodConnected += UsbPod_UsbPodConnected;
            protocol.usbPod.UsbPodDisconnected += UsbPod_UsbPodDisconnected;
            protocol.usbPod.UsbPodProgress += UsbPod_UsbPodProgress;
            protocol.usbPod.UsbPodError += UsbPod_UsbPodError;
            protocol.usbPod.UsbPodHeaderCp += UsbPod_UsbPodHeaderCp;
            protocol.usbPod.UsbPodCompletedCp += UsbPod_UsbPodCompletedCp;
            protocol.usbPod.UsbPodHeaderDevice += UsbPod_UsbPodHeaderDevice;
            protocol.usbPod.UsbPodCompletedDevice += UsbPod_UsbPodCompletedDevice;
            protocol.usbPod.FastSyncCompleted += UsbPod_FastSyncCompleted;
            protocol.usbPod.FastSyncError += UsbPod_FastSyncError;

            // Both settings are applied in the constructor, before Start can queue any command.
            protocol.setCloudConnectionData("YOUR_DEVICE_ID", "YOUR_CLOUD_KEY");
            protocol.SetCode("11111111");
        }

        private void Protocol_ErrorEvent(object? sender, System.EventArgs e)
        {
            // The error kind is read from the ErrorArgs fields, so the cast throws if the event is
            // raised with another EventArgs type.
            ErrorArgs args = (ErrorArgs)e;

            Debug.Print(DateTime.Now.ToLongTimeString() + " - ERROR:  -  " + args.Err.ToString());
            // An error re-arms polling just like a successful check, so the loop keeps going after
            // a failure. When the timer is enabled, setting Interval restarts its countdown: an
            // error at time t allows the next command 1 no sooner than t + 300 ms.
            tmrPolling.Interval = POLLING_INTERVAL;
            pollingEnable = true;
        }

        private void Protocol_SystemDataRequestEvent(object? sender, System.EventArgs e)
        {

            SetColor(System.Windows.Media.Brushes.Green);
            Debug.Print("TCPIP_SYSTEM_DATA_REQUEST");
            // Blocks the thread that raised the event for POLLING_INTERVAL (300 ms), then queues
            // command 19 again. Data requests therefore repeat at about that pace without the
            // timer, and this path does not set pollingEnable.
            Thread.Sleep(POLLING_INTERVAL);
            protocol.AddCommand(19);
        }

        private void Protocol_MemoRequestEvent(object? sender, System.EventArgs e)
        {
            Debug.Print("memo_request");
            int ev = protocol.temp.Events.Length;
        }

        private void SetColor(SolidColorBrush col)
        {
            // GridColor may only be touched on the UI thread. Invoke runs the assignment there and
            // blocks the caller until it is done, which matters for the timer's Elapsed handler
            // because it runs on a thread-pool thread.
            Application.Current.Dispatcher.Invoke(() => GridColor.Background = col);
        }

        private void Protocol_SystemCheckRequestEvent(object? sender, System.EventArgs e)
        {

            SetColor(System.Windows.Media.Brushes.Green);
            Debug.Print("TCPIP_SYSTEM_CHECK_REQUEST");
            // As with errors, resetting Interval delays the next timer send by a full interval
            // after this check reply.
            tmrPolling.Interval = POLLING_INTERVAL;
            pollingEnable = true;
        }

        private void Centrale_SystemStateWarningEvent(object? sender, System.EventArgs e)
        {
            Debug.Print("WARNING EVENT");
            protocol.blockingData = 10;
        }

        private void Centrale_SystemStateCommandEvent(object? sender, System.EventArgs e)
        {


            Debug.Print("STATE CHANGED");
        }

        private void Protocol_RsSirenTestCommandEvent(object? sender, System.EventArgs e)
        {

            Debug.Print("TCPIP_RS_SIREN_TEST_COMMAND");
        }

        private void Protocol_ClockCommandEvent(object? sender, System.EventArgs e)
        {



            Debug.Print("clock_command");

        }

        private void TmrPolling_Elapsed(object? sender, ElapsedEventArgs e)
        {

            // The flag is cleared before queueing, so later ticks do nothing until a check or
            // error event sets it again.
            if (pollingEnable)
            {
                SetColor(System.Windows.Media.Brushes.Red);
                pollingEnable = false;
                protocol.AddCommand(1);
            }

        }

        private void BtStart_Click(object sender, RoutedEventArgs e)
        {
            // Each Start builds a new timer and attaches the handler to it. The handlers that set
            // Interval act on whichever timer this field holds at that moment.
            tmrPolling = new System.Timers.Timer(POLLING_INTERVAL);
            tmrPolling.Elapsed += TmrPolling_Elapsed;
            tmrPolling.Start();
            // Cleared so the timer waits for the first check or error event. It also drops any
            // flag a late reply set after Stop.
            pollingEnable = false;
            // Read once per session; the checkbox is disabled below so the value cannot change
            // while polling runs, and BtStop_Click uses it to decide whether to disconnect.
            protocol.KeepSocketOpen = (ChkSocketOpen.IsChecked == true);
            protocol.AddCommand(19);
            BtStart.IsEnabled = false;
            ChkSocketOpen.IsEnabled = false;
            BtStop.IsEnabled = true;
        }

        private void BtStop_Click(object sender, RoutedEventArgs e)
        {

            // The socket is closed here only when the session kept it open.
            if (protocol.KeepSocketOpen)
                protocol.DisconnectSocket();
            tmrPolling.Stop();
            pollingEnable = false;
            BtStart.IsEnabled = true;
            ChkSocketOpen.IsEnabled = true;
            BtStop.IsEnabled = false;
        }

        private void BtVariazione_Click(object sender, RoutedEventArgs e)
        {

            // Sends command 1 without checking or clearing pollingEnable, so it can be in flight
            // alongside a timer-driven one.
            protocol.AddCommand(1);
        }

        private void Protocol_FirmwareDownloadProgress(object? sender, System.EventArgs e)
        {
            // Progress is read from the shared protocol.temp data, not from the event arguments.
            int p = protocol.temp.FwData.Progress;

            Debug.Print("Progress: " + p.ToString());
        }

        private void Protocol_FirmwareDownloadCommandEvent(object? sender, System.EventArgs e)
        {

            Debug.Print("END");
        }

        private void Protocol_SimStateRequestEvent(object? sender, System.EventArgs e)
        {
            Debug.Print("SIM_STATE_REQUEST");
        }

        private void Protocol_SimNewStateRequestEvent(object? sender, System.EventArgs e)
        {

            Debug.Print("SIM_NEW_STATE_REQUEST");
        }

        private void UsbPod_UsbPodError(object? sender, System.EventArgs e)
        {

            Debug.Print("Error: " + protocol.usbPod.UsbPodData.Error.ToString());
        }
        private void BtStartUsbpod_Click(object sender, RoutedEventArgs e)
        {
            protocol.usbPod.StartUsbPodLibrary();

        }

        private void BtStopUsbPod_Click(object sender, RoutedEventArgs e)
        {
            protocol.usbPod.StopUsbPodLibrary();
        }

        private void BtLetturaProgrammazione_Click(object sender, RoutedEventArgs e)
        {

            // Empty, non-numeric or out-of-range text (valid range 0 to 65535) is ignored here,
            // as in every button that reads TxtIdRadio.
            if (!UInt16.TryParse(TxtIdRadio.Text, out UInt16 id))
                return;

            protocol.usbPod.LetturaProgrammazioneWlink(id, ClsUsbPod.UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED);

        }

        private void UsbPod_UsbPodCompletedCp(object? sender, System.EventArgs e)
        {

        }

        private void UsbPod_UsbPodHeaderCp(object? sender, System.EventArgs e)
        {
            byte[] _programming = protocol.usbPod.UsbPodData.BufferReceived;
            if (_programming != null)
            {


            }
        }

        private void UsbPod_UsbPodProgress(object? sender, System.EventArgs e)
        {

            // Prints the sender's ToString output, since this handler reads nothing from e.
            Debug.Print("Progress: " + sender);
        }

        private void UsbPod_UsbPodDisconnected(object? sender, System.EventArgs e)
        {

            Debug.Print("Disconnected");
            // USB pod events may arrive off the UI thread, so the label is set through the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() => LbStatus.Content = "Disconnesso");
        }

        private void UsbPod_UsbPodConnected(object? sender, System.EventArgs e)
        {

            Debug.Print("Connected");
            Application.Current.Dispatcher.Invoke(() => LbStatus.Content = "Connesso");
        }

        private void UsbPod_UsbPodHeaderDevice(object? sender, System.EventArgs e)
        {

            Debug.Print("Header received");
        }

        private void UsbPod_UsbPodCompletedDevice(object? sender, System.EventArgs e)
        {

            // The received command data arrives as sender, not in e.
            ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;

            if (data.BufferReceived == null)
            {
                Debug.Print("[PROGRAM RECEIVED: NULL]");

            }
            else
            {
                Debug.Print("[PROGRAM RECEIVED: " + data.BufferReceived.Length + "]");
            }

            // Stored even when null. BtScrittura_Click then refuses to write until a read has
            // produced a buffer of at least two bytes. The expected order is BtLetturaProg_Click,
            // then this event, then BtScrittura_Click.
            programming = data.BufferReceived;
        }
        byte[] programming;
        private void BtLetturaProg_Click(object sender, RoutedEventArgs e)
        {


            if (!UInt16.TryParse(TxtIdRadio.Text, out UInt16 id))
                return;

            protocol.usbPod.LetturaDispositivoWlink(id, ClsUsbPod.UsbPodDeviceAddressed.TERMINAL_ADDRESSED);
        }

        private void BtScrittura_Click(object sender, RoutedEventArgs e)
        {


            if (!UInt16.TryParse(TxtIdRadio.Text, out UInt16 id))
                return;

            // Guards the two index writes below: null when no read has completed or the read
            // returned nothing.
            if (programming == null || programming.Length < 2)
                return;

            // Patches the stored buffer in place, so repeating the write sends the same patched
            // bytes until a new read replaces the buffer.
            programming[0] = 0x8B;
            programming[1] = 0x1A;

            protocol.usbPod.ProgrammazioneDispositivoWlink(id, ClsUsbPod.UsbPodDeviceAddressed.TERMINAL_ADDRESSED, programming);
        }

        private void BtDisconnetti_Click(object sender, RoutedEventArgs e)
        {

            if (!UInt16.TryParse(TxtIdRadio.Text, out UInt16 id))
                return;

            protocol.usbPod.DisconnessioneDispositivoWlink(id, ClsUsbPod.UsbPodDeviceAddressed.TERMINAL_ADDRESSED);
        }

        private void BtSync_Click(object sender, RoutedEventArgs e)
        {

            if (!UInt16.TryParse(TxtIdRadio.Text, out UInt16 id))
                return;

            protocol.usbPod.FastSync(id, ClsUsbPod.EnumFastSyncType.FAST_SYNC_TERMINAL);
        }

        private void UsbPod_FastSyncError(object? sender, System.EventArgs e)
        {

            ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;
            ClsUsbPod.EnumUsbPodError err = (ClsUsbPod.EnumUsbPodError)data.Error;
        }

        private void UsbPod_FastSyncCompleted(object? sender, System.EventArgs e)
        {
            // A null sender is skipped before the cast.
            if (sender == null) return;
            ClsUsbPod.UsbPodCmdData data = (ClsUsbPod.UsbPodCmdData)sender;
        }

        private void BtOff_Click(object sender, RoutedEventArgs e)
        {
            byte[] buff = new byte[1];

            buff[0] = 0x00;
        }
    }
}
