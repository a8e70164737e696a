/*
 * Drives a USB interface through the native AHid HID library to read and write the programming of
 * control panels and their peripherals, to learn new detectors, sirens, remotes, domotic modules
 * and terminals onto a system, and to read a proxy value. Each public operation fills the shared
 * UsbPodData record, starts a background thread, and reports its end through events; most events
 * pass a boxed copy of that record as sender, and the proxy events pass the instance. Every
 * exchange writes one 64-byte output report through SendData. The 50 ms read timer then polls the
 * input handle into outputBuffer while the 5 s timeout timer bounds the wait, and the caller spins
 * until DataReceived is set or the timeout stops. Larger transfers are split into packets of up to
 * 48 data bytes, each with a sequence number, and a 1 s presence timer tracks plugging and
 * unplugging. StartUsbPodLibrary must run before any operation, since it creates UsbPodData and
 * registers the handles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Timers;
using System.Threading;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.VisualBasic;
using Timer = System.Timers.Timer;
using iMX;

namespace UsbPod
{


    /// <summary>
    /// All operations share outputBuffer, DataReceived, the timers and UsbPodData, with no lock
    /// between them. Start the next operation only after the previous one has raised its completion
    /// or error event, or the replies of the two would mix.
    /// </summary>
    public class ClsUsbPod
    {

        #region COSTANTI
        //TIMER
        private Timer tmrDataRead;
        /// <summary>
        /// tmrTimeout bounds each wait for a reply, tmrCheckPresence polls for the device, and
        /// tmrReadProxy bounds the whole proxy polling loop. These are System.Timers.Timer with
        /// AutoReset left on, so each handler that must act once stops its own timer.
        /// </summary>
        private Timer tmrTimeout;
        private Timer tmrCheckPresence;
        private Timer tmrReadProxy;
        /// <summary>
        /// Intervals in milliseconds: 50 ms between read polls, 5 s to wait for a reply, a 10 s
        /// proxy window and a 1 s presence check. TMP_BUFFER_SIZE sizes the buffers that receive
        /// the library's info and identify strings.
        /// </summary>
        private const int TIMER_INTERVAL = 50;
        private const int TIMER_TIMOUT = 5000;
        private const int TIMER_PROXY = 10000;
        private const int TIMER_PRESENCE = 1000;
        private const int TMP_BUFFER_SIZE = 1000;

        // report et al.
        private const int MAX_REPORT_SIZE = 64;
        // report types
        private const int AHID_REPORT_TYPE_INPUT = 0;
        /// <summary>
        /// Passed to AHid_register: the output handle carries requests and the input handle
        /// receives replies.
        /// </summary>
        private const int AHID_REPORT_TYPE_OUTPUT = 1;
        // error codes
        private const int AHID_OK = 0;
        /// <summary>
        /// Return codes of the AHid calls. SendUsbMessage and Read act on AHID_OK, AHID_NOT_LISTED,
        /// AHID_NOT_INITIALIZED and AHID_IO_ERROR, and treat any other code as a plain failure.
        /// </summary>
        private const int AHID_DEVICE_ATTACHED = 1;
        private const int AHID_DEVICE_REMOVED = 2;
        private const int AHID_NOT_LISTED = 3;
        private const int AHID_IO_ERROR = 4;
        private const int AHID_NOT_INITIALIZED = 5;
        private const int AHID_LICENCE_ERROR = 6;
        private const int AHID_OTHER_ERROR = 7;
        private const int AHID_WRONG_PARAM = 8;

        // stream types
        private const int ENDPOINT_1_WRITE = 1;
        /// <summary>
        /// Byte 0 of every request is a stream code in the high nibble ORed with a command in the
        /// low nibble. RFPORT_STREAM | RF_SEND_AND_ANSWER gives 0x21, USART_STREAM |
        /// US_SEND_AND_ANSWER gives 0x61, and PROXY_STREAM | UP_ENTER_PROXY_READING gives 0x72.
        /// </summary>
        private const int BOOTLOADER_STREAM = 0x10;
        private const int RFPORT_STREAM = 0x20;
        /// <summary>
        /// Besides being a stream code, RFPORT1_STREAM (0x30 = 48) serves as the size of one data
        /// packet and of a single-packet block. RFPORT_STREAM (0x20 = 32) also sizes a model-0
        /// siren block.
        /// </summary>
        private const int RFPORT1_STREAM = 0x30;
        private const int RFPORT2_STREAM = 0x40;
        private const int USBPOD_STREAM = 0x50;
        private const int USART_STREAM = 0x60;
        private const int US_SEND_AND_ANSWER = 1;
        private const int US_SEND_AND_STOP = 2;
        private const int US_STOP_COMMAND = 3;
        private const int PROXY_STREAM = 0x70;
        private const int UP_READ_PROXY = 1;
        private const int UP_ENTER_PROXY_READING = 2;
        private const int UP_READ_VERSION = 1;
        /// <summary>
        /// A proxy reply counts as accepted only when its byte 0 equals UP_SUPPORTED_REQUEST; any
        /// other value counts as refused.
        /// </summary>
        private const int UP_SUPPORTED_REQUEST = 1;
        private const int UP_NOT_SUPPORTED_REQUEST = 0;
        // radio commands
        private const int RF_SEND_AND_ANSWER = 1;
        private const int RF_SEND_AND_STOP = 2;
        private const int RF_STOP_COMMAND = 3;
        private const int RF_SETUP_CONNECTION = 4;
        private const int RF_WAIT_FOR_PACKET = 5;
        /// <summary>
        /// USE_RFPORT4 is the port byte that every connection setup in this class sends.
        /// </summary>
        public const int USE_RFPORT4 = 1;
        public const int USE_RFPORT8 = 2;
        // device commands
        public const int PC_PROG_READ = 0xA1;
        public const int PC_PROG_WRITE = 0xA2;
        public const int PC_DISCONNECT = 0xA6;
        // 0xA3 is the one free code of the series; the crypto synchro reset is given it.
        private const int PC_RESET_CRYPTO_SYNCHRO = 0xA3;
        private const int PC_RTC_READ = 0xA4;
        private const int PC_RTC_WRITE = 0xA5;
        private const int PC_RESET_COUNTER = 0xA7;
        /// <summary>
        /// Sent alone to fetch each following data packet of a multi-packet read.
        /// </summary>
        private const int PC_CONTINUE_TRANSMISSION = 0xBB;
        /// <summary>
        /// PC_ALLOWED_REQUEST opens a wired access request and is also the reply byte that grants
        /// it. PC_READ_PERIPHERALS and PC_WRITE_PERIPHERALS move a panel exchange on to its
        /// terminal and siren blocks.
        /// </summary>
        private const int PC_ALLOWED_REQUEST = 1;
        private const int PC_READ_PERIPHERALS = 2;
        private const int PC_WRITE_PERIPHERALS = 3;
        private const int PC_NOT_READ_PERIPHERALS = 4;
        private const int PC_NOT_WRITE_PERIPHERALS = 5;
        #endregion

        #region VARIABILI USBPOD

        // the VID, PID and MI to use when registering
        private string vid = "483";
        /// <summary>
        /// vid and pid are hexadecimal strings, parsed base 16 in RegisterHandles: "483" becomes
        /// 0x483 = 1155.
        /// </summary>
        private string pid = "A02A";
        // report ids and report sizes to use when registering
        private int outputReportSize = MAX_REPORT_SIZE;
        private int inputReportSize = MAX_REPORT_SIZE;
        // now set when registering
        private int outputHandle;
        /// <summary>
        /// Holds the last input report read. Read replaces it with a new 64-byte array on every
        /// poll, so any reference kept elsewhere, such as CommunicationHeader, still holds the
        /// earlier reply.
        /// </summary>
        private byte[] outputBuffer;
        private int inputHandle;
        /// <summary>
        /// Cleared before each request and set by Read when a non-empty reply arrives. The waiting
        /// loops spin on it together with tmrTimeout.Enabled.
        /// </summary>
        private bool DataReceived = false;
        /// <summary>
        /// Attached is the presence state last seen by the presence timer. isConnected is set by
        /// find and cleared after failures, and Connect does nothing while it is true.
        /// </summary>
        private bool Attached = false;
        private bool isConnected = false;
        // True while a wired (USART) exchange runs: the same requests then go on the USART stream.
        private bool wiredLink = false;
        // False when the caller reads a device only at the id it gives (LetturaDispositivoWlink).
        private bool readDefault = true;

        /// <summary>
        /// The shared request and result record. It is a struct held in a field, so its members are
        /// changed in place. Passing it to an event or to Thread.Start boxes a copy, so the
        /// receiver sees the values of that moment.
        /// </summary>
        public UsbPodCmdData UsbPodData;
        #endregion

        #region IMPORT LIBRARIE USBPOD
        /// <summary>
        /// Used to load the ahid.dll that matches the process bitness before any AHid import is
        /// called.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern IntPtr LoadLibrary(string path);

        /// <summary>
        /// AHid entry points. Each returns one of the AHID_ codes above. AHid_register fills the
        /// handle passed by ref, and the other calls take that handle.
        /// </summary>
        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_init(byte[] parm);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_register(
        ref int handle,
        int vid,
        int pid,
        int mi,
        int reportId,
        int reportSize,
        int reportType);
        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_deregister(
        ref int handle);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_write(
        int handle,
        byte[] buffer,
        int bytesToWrite,
        ref int bytesWritten
        );
        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_read(
        int handle,
        byte[] buffer,
        int bytesToRead,
        ref int bytesRead);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_find(int handle);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_identify(
        int handle,
        byte[] buffer,
        int bufferSize,
        ref int bytesProcessed);

        [DllImport("AHid.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHid_info(
        byte[] buffer1,
        int bufferSize1,
        byte[] buffer2,
        int bufferSize2);
        #endregion

        #region EVENTI
        /// <summary>
        /// These events are raised on timer threads or background worker threads, never on the
        /// thread that started the operation. All except UsbPodHeaderDevice are raised with Invoke
        /// directly, so a handler must be attached before the operation that raises them.
        /// </summary>
        public event EventHandler UsbPodConnected;
        public event EventHandler UsbPodDisconnected;

        /// <summary>
        /// The sender argument carries the completed percentage as a boxed float.
        /// </summary>
        public event EventHandler UsbPodProgress;
        public event EventHandler UsbPodError;
        public event EventHandler UsbPodHeaderCp;
        public event EventHandler UsbPodCompletedCp;
        public event EventHandler UsbPodHeaderDevice;
        public event EventHandler UsbPodCompletedDevice;
        public event EventHandler FastSyncCompleted;
        public event EventHandler FastSyncError;
        public event EventHandler UsbPodProxyError;
        public event EventHandler UsbPodProxyCompleted;
        public event EventHandler UsbPodWiredCodice;
        public event EventHandler UsbPodWiredProgrammingRead;
        public event EventHandler UsbPodCompletedResetCryptoSynchro;
        #endregion

        #region EXPOSED PROPERTIES
        public bool Connected
        {
            get { return isConnected; }
        }

        /// <summary>
        /// The sequence number placed in byte 2 of each radio or wired packet. SendGetRadioPacket
        /// increments it and keeps it within 1..255.
        /// </summary>
        public int numTxStream { get; set; } = 0;

        // Set by the programs from their connection settings; no code shows what the old wired
        // mode changes, so it is only kept.
        public bool OldWiredCompatible { get; set; }
        #endregion

        #region COSTRUTTORE CLASSE
        // CLASS CONSTRUCT
        public ClsUsbPod()
        {
            // make sure we have the right dll version loaded
            LoadUnmanagedDll();

            // The timers are created stopped. StartUsbPodLibrary and SendData enable them; the
            // constructor only wires their handlers.
            tmrDataRead = new Timer(TIMER_INTERVAL);
            tmrDataRead.Elapsed += TmrDataRead_Elapsed;

            tmrTimeout = new Timer(TIMER_TIMOUT);
            tmrTimeout.Elapsed += TmrTimeout_Elapsed;

            tmrCheckPresence = new Timer(TIMER_PRESENCE);
            tmrCheckPresence.Elapsed += TmrCheckPresence_Elapsed;

            tmrReadProxy = new Timer(TIMER_PROXY);
            tmrReadProxy.Elapsed += TmrReadProxy_Elapsed;
        }
        #endregion

        #region AVVIO E ARRESTO LIBRERIA
        //INIZIALIZZAZIONE USBPOD
        public void StartUsbPodLibrary()
        {
            // A fresh record drops every request and result of the previous session.
            UsbPodData = new UsbPodCmdData();
            isConnected = false;
            // Stop unsubscribes the timers' handlers: they are attached again here (once).
            tmrCheckPresence.Elapsed -= TmrCheckPresence_Elapsed;
            tmrCheckPresence.Elapsed += TmrCheckPresence_Elapsed;
            tmrDataRead.Elapsed -= TmrDataRead_Elapsed;
            tmrDataRead.Elapsed += TmrDataRead_Elapsed;
            tmrTimeout.Elapsed -= TmrTimeout_Elapsed;
            tmrTimeout.Elapsed += TmrTimeout_Elapsed;
            // InitAhid runs here and again inside Connect, because isConnected was just cleared.
            // Connect then registers both handles and probes them.
            InitAhid();
            Connect();
            // While Attached is still false, the first presence tick that finds the device raises
            // UsbPodConnected.
            tmrCheckPresence.Enabled = true;
        }

        // The peripheral windows call it on every opening: it starts the library only when it is
        // not running yet.
        public void InitUsbPodLibrary()
        {
            // tmrCheckPresence.Enabled serves as the running flag: StartUsbPodLibrary sets it and
            // StopUsbPodLibrary clears it.
            if (!tmrCheckPresence.Enabled)
                StartUsbPodLibrary();
        }

        //ARRESTO USBPOD
        public void StopUsbPodLibrary()
        {
            // The handles are released before the timers stop. tmrReadProxy and its handler are
            // left as they are.
            DeregisterHandles();
            tmrCheckPresence.Enabled = false;
            tmrDataRead.Enabled = false;
            tmrTimeout.Enabled = false;
            tmrCheckPresence.Elapsed -= TmrCheckPresence_Elapsed;
            tmrDataRead.Elapsed -= TmrDataRead_Elapsed;
            tmrTimeout.Elapsed -= TmrTimeout_Elapsed;
        }
        #endregion

        #region TIMER PER AVVIO LIBRERIA E COMUNICAZIONE
        private void TmrCheckPresence_Elapsed(object sender, ElapsedEventArgs e)
        {
            // find(false) probes both handles and skips the identify step. It sets isConnected
            // when the device answers but never clears it, so the absent case is handled below.
            bool isPresent = find(false);
            // Events fire only when the state changes, so a device that stays plugged in raises
            // nothing after the first report.
            if (isPresent != Attached)
            {
                Attached = isPresent;
                Debug.Print("Attached: " + Attached.ToString());
                if (Attached)
                {
                    Connect();
                    isConnected = true;
                    UsbPodConnected.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    isConnected = false;
                    UsbPodDisconnected.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void TmrDataRead_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The read timer fires once per enable: it stops itself, and Read enables it again
            // when another poll is needed. A reply is read only while the timeout is still
            // running, so nothing is read after a timeout.
            tmrDataRead.Enabled = false;
            if (tmrTimeout.Enabled)
                Read();
        }
        private void TmrTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping both timers ends the caller's wait loop, which tests tmrTimeout.Enabled.
            // DATA_TIMEOUT then tells the caller that no reply came.
            tmrTimeout.Enabled = false;
            tmrDataRead.Enabled = false;
            UsbPodData.Error = (byte)EnumUsbPodError.DATA_TIMEOUT;
            Debug.Print("Timeout dati");
        }
        private void TmrReadProxy_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Ends the proxy window. Besides setting the error, stopping tmrReadProxy makes
            // LetturaProxyThread leave its polling loop.
            tmrTimeout.Enabled = false;
            tmrDataRead.Enabled = false;
            tmrReadProxy.Enabled = false;
            UsbPodData.Error = (byte)EnumUsbPodError.DATA_TIMEOUT;
            Debug.Print("Timeout lettura proxy");
        }
        #endregion

        #region CARICAMENTO LIBRERIA


        /// <summary>
        /// Loads x64\ahid.dll or Win32\ahid.dll from the current directory to match
        /// Environment.Is64BitProcess; once that module is loaded, the AHid.dll imports bind to it.
        /// A failed load throws a Win32Exception built from the last Win32 error, which
        /// SetLastError on LoadLibrary preserves.
        /// </summary>
        private static void LoadUnmanagedDll()
        {
            string dllPath;

            // pick the right dll depending on the platform
            if (Environment.Is64BitProcess)
                dllPath = System.IO.Path.Combine(Environment.CurrentDirectory, "x64\\", "ahid.dll");
            else
                dllPath = System.IO.Path.Combine(Environment.CurrentDirectory, "Win32\\", "ahid.dll");

            IntPtr ptr = LoadLibrary(dllPath);
            if (ptr == IntPtr.Zero)
                throw new Win32Exception();
        }
        #endregion

        #region GESTIONE USBPOD

        private void InitAhid()
        {
            // Initialises the library and prints its info string. outputBuffer gets a 64-byte
            // array here so that it is never null before the first read.
            isConnected = false;
            // licence key is mandatory
            var parm = Encoding.ASCII.GetBytes("AHID_LICENCE_KEY_PLACEHOLDER");

            outputBuffer = new byte[MAX_REPORT_SIZE];
            //verify is the usbpod is correctly initializated
            if (AHid_init(parm) == AHID_OK)
            {
                var buffer3 = new byte[TMP_BUFFER_SIZE];
                // The info string is written into buffer3; the second buffer is not requested
                // (null, size 0).
                var ret = AHid_info(buffer3, TMP_BUFFER_SIZE, null, 0);
                if (ret == AHID_OK)
                {
                    Debug.Print(Encoding.Default.GetString(buffer3));
                }
                else
                {
                    Debug.Print("not available");
                }
            }
        }
        //CONNESSIONE USBPOD
        private void Connect()
        {
            // Acts only while isConnected is false. Workers can therefore call it before every
            // operation without registering handles that are already found.
            if (isConnected == false)
            {
                InitAhid();
                RegisterHandles();
                // With the default flag, find also calls setGUID, which prints the identity of the
                // device.
                find();
            }
        }
        //RICERCA USBPOD
        protected bool find(bool ActionSetGUID = true)
        {
            // Both the output and the input handle must find the device; if only one does, the
            // device counts as absent.
            var b = (AHid_find(outputHandle) == AHID_OK) && (AHid_find(inputHandle) == AHID_OK);
            if (b)
            {
                if (ActionSetGUID) setGUID();
                isConnected = true;
                return true;
            }
            else
            {
                return false;
            }
        }
        //REGISTRAZIONE PERIFERICHE USBPOD    
        protected bool RegisterHandles()
        {
            // Both handles use interface -1 and 64-byte reports: report id 1 for output requests
            // and report id 2 for input replies.
            var b1 = AHid_register(ref outputHandle, Convert.ToInt32(vid, 16), Convert.ToInt32(pid, 16), -1, 1, outputReportSize, AHID_REPORT_TYPE_OUTPUT);
            var b2 = AHid_register(ref inputHandle, Convert.ToInt32(vid, 16), Convert.ToInt32(pid, 16), -1, 2, inputReportSize, AHID_REPORT_TYPE_INPUT);
           
            return (b1 & b2) != 0;
        }

        private void DeregisterHandles()
        {
            AHid_deregister(ref outputHandle);
            AHid_deregister(ref inputHandle);
        }

        //VERIFICA/IMPOSTAZIONE CONDIZIONI PER ACCESSO ALL'USBPOD    
        private void setGUID()
        {
            // Reads the identity string of the device behind the output handle into a 1000-byte
            // buffer and prints it; a failure only skips the print.
            var bp = 0;
            var b1 = new byte[TMP_BUFFER_SIZE];
            if (AHid_identify(outputHandle, b1, TMP_BUFFER_SIZE, ref bp) == AHID_OK)
            {
                Debug.Print(Encoding.Default.GetString(b1));
            }
        }
        #endregion


        #region COMUNICAZIONE USBPOD

        //INVIO DATO USBPOD
        private bool SendUsbMessage(byte[] Data)
        {
            // Always writes a full 64-byte report, whatever the request length, so Data must hold
            // at least 64 bytes; every caller passes a MAX_REPORT_SIZE buffer.
            var bp = 0;
            var b1 = AHid_write(outputHandle, Data, MAX_REPORT_SIZE, ref bp);
            switch (b1)
            {
                case AHID_OK:
                    return true;
                // The library is reloaded and reconnected, but this request is still reported as
                // failed and is not resent.
                case AHID_NOT_INITIALIZED:
                    Debug.Print("NOT INITIALIZED");
                    LoadUnmanagedDll();
                    Connect();
                    return false;
                case AHID_NOT_LISTED:
                    Debug.Print("USBPOD NOT LISTED");
                    return false;
                // After an I/O error both handles are released and isConnected is cleared, so
                // Connect registers them again.
                case AHID_IO_ERROR:
                    Debug.Print("IO ERROR");
                    AHid_deregister(ref outputHandle);
                    AHid_deregister(ref inputHandle);
                    isConnected = false;
                    Connect();
                    return false;
                default:
                    return false;
            }
        }
        //INVIO DATO USBPOD
        private void SendData(byte[] buf)
        {
            // On success the first poll comes 50 ms later and the 5 s limit starts. On failure the
            // timeout is stopped at once, so the caller's wait loop ends without waiting 5 s.
            var ret = SendUsbMessage(buf);
            if (ret)
            {
                tmrDataRead.Enabled = true;
                tmrTimeout.Enabled = true;
            }
            else
            {
                DataReceived = false;
                tmrTimeout.Enabled = false;
            }
        }

        //ARRESTO TIMEOUT RISPOSTA USBPOD
        private void StopTimeout()
        {
            // Called once a reply has arrived, so that the 5 s timer does not fire later and
            // overwrite Error with DATA_TIMEOUT during a following step.
            tmrTimeout.Enabled = false;
        }

        //LETTURA RISPOSTA USBPOD
        private void Read()
        {
            // Polls the input handle once; br receives the count read. A non-empty read marks the
            // reply and clears Error. An empty read, an I/O error or any other code schedules the
            // next poll 50 ms later, until the timeout stops the cycle. Only the other codes leave
            // USBPOD_ERROR behind, and a later good read clears it.
            var br = 0;
            outputBuffer = new byte[MAX_REPORT_SIZE];
            var reply = AHid_read(inputHandle, outputBuffer, MAX_REPORT_SIZE, ref br);

            switch (reply)
            {
                case AHID_OK:
                    if (br > 0)
                    {
                        UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
                        DataReceived = true;
                    }
                    else
                    {
                        tmrDataRead.Enabled = true;
                    }
                    break;
                case AHID_IO_ERROR:
                    tmrDataRead.Enabled = true;
                    break;
                default:
                    UsbPodData.Error = (byte)EnumUsbPodError.USBPOD_ERROR;
                    tmrDataRead.Enabled = true;
                    break;
            }
        }

        #endregion

        #region GESTIONE PROXY USBPOD
        //INVIO COMANDO SET UP CONNESSIONE PER LETTURA PROXY
        private bool SendProxyConnectionSetup()
        {
            // Asks the device to enter proxy reading (byte 0 = 0x72) and waits for its answer.
            // Returns true only when byte 0 of the reply is UP_SUPPORTED_REQUEST.
            var buff = new byte[MAX_REPORT_SIZE];
            buff[0] = PROXY_STREAM | UP_ENTER_PROXY_READING;
            DataReceived = false;
            SendData(buff);
            // Busy wait. It ends when Read sets DataReceived, or when tmrTimeout stops because of
            // a timeout or a failed send.
            while ((!DataReceived) && (tmrTimeout.Enabled)) { }
            if (DataReceived)
            {
                StopTimeout();
                if (outputBuffer[0] == UP_SUPPORTED_REQUEST)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        //LETTURA PROXY USBPOD (DA CHIAMARE CICLICAMENTE)
        private bool GetUsbPodProxy()
        {
            // One proxy poll (byte 0 = 0x71). The value itself stays in outputBuffer bytes 6..9
            // for LetturaProxyThread.
            var buff = new byte[MAX_REPORT_SIZE];
            buff[0] = PROXY_STREAM | UP_READ_PROXY;
            DataReceived = false;
            SendData(buff);
            while ((!DataReceived) && (tmrTimeout.Enabled)) { }
            if (DataReceived)
            {
                StopTimeout();
                if (outputBuffer[0] == UP_SUPPORTED_REQUEST)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
        #endregion

        #region COMUNICAZIONE RF
        //INVIO COMANDO SET UP CONNESSIONE RADIO USBPOD
        //NOTA: il parametro RfPortInUse va cosiderato solo se la numerazione della porta RF nelle periferiche è diversa da quella dell'USBPOD
        // es. usbpod con antenna RF 4 e periferiche su RF 8, stabilisco che la comunicazione avverrà in RF 8 e invoco la funzione così
        // SendRadioConnectionSetup(USE_RFPORT8, 12345, 0, UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED)
        // se viceversa le due periferiche coincidono nella numerazione della porta RF è sufficiente:
        // SendRadioConnectionSetup(0, 12345, 0, UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED)
        private bool SendRadioConnectionSetup(byte RfPortInUse, ushort IdImpianto, ushort DeviceCode, UsbPodDeviceAddressed DeviceType)
        {
            // Byte 1 holds the count 7, and bytes 2..6 hold the port, the system id and the device
            // code, each 16-bit value low byte first. Example: id 0x1234 with DEVICE_CODE 512
            // gives bytes 3..6 = 0x34, 0x12, 0x00, 0x02.
            var buff = new byte[MAX_REPORT_SIZE];
            buff[0] = RFPORT_STREAM | RF_SETUP_CONNECTION;
            buff[1] = (byte)7;  // Numero di byte inviati
            buff[2] = RfPortInUse;  // Byte 0: Codice porta RF da usare, solo se la numerazione usbpod è diversa da quella delle periferiche
            buff[3] = (byte)(IdImpianto & 0xFF);// Byte 3 (l): Id impianto (basso)
            buff[4] = (byte)(IdImpianto >> 8);  // Byte 4 (h): Id impianto (alto)
            buff[5] = (byte)(DeviceCode & 0xFF);                // Byte 5 (l): Device code
            buff[6] = (byte)(DeviceCode >> 8);                      // Byte 6 (h): 0 = Control panel - 512 = Sensor
            buff[13] = (byte)DeviceType;   // Periferica indirizzata

            DataReceived = false;
            Thread.Sleep(100);
            SendData(buff);
            while ((!DataReceived) && (tmrTimeout.Enabled)) { }

            if (DataReceived)
            {
                StopTimeout();

                // Reply bytes 0 and 1 form the printed version, and bytes 2..3 a little-endian
                // value. Example: 3, 1, 0x34, 0x12 prints as Vers. 3.1 and O: 4660. A byte 0 above
                // 4 rejects the setup.
                var strVersion = ((byte)outputBuffer[0]).ToString() + "." + ((byte)outputBuffer[1]).ToString();
                var Version = (outputBuffer[3] << 8);
                Version |= outputBuffer[2];
                if (outputBuffer[0] > 4)
                {
                    Debug.Print("\n");
                    return false;
                }
                else
                {
                    Debug.Print("Usbpod: [Vers. " + strVersion.ToString() + "] - [O: " + Version.ToString() + "]");
                    return true;
                }
            }
            else
            {
                // With no reply the library is initialised again and CONNECTION_TIMEOUT is
                // recorded before the setup fails.
                InitAhid();
                UsbPodData.Error = (byte)EnumUsbPodError.CONNECTION_TIMEOUT;
                return false;
            }
        }
        //LETTURA PACCHETTO DATI TRAMITE RF
        private bool SendGetRadioPacket(byte[] data, byte numData, int numRxData = -1, int offset = -1)
        {
            // Puts a three-byte header (stream and command, length, sequence number) before the
            // payload, so numData may be at most 61. With an offset the payload starts at
            // data[offset], which lets SendRadioMultiplePackets walk one buffer.
            var retVal = false;
            var buff = new byte[MAX_REPORT_SIZE];
            numTxStream++;
            // Keeps the sequence within 1..255: after 255 the value 256 is reset to 1, so 0 is
            // never sent.
            if (numTxStream == 0 || numTxStream > 0xff) numTxStream = 1;
            // wiredLink sends the same request on the USART stream (0x61) instead of the radio
            // stream (0x21).
            buff[0] = (byte)(wiredLink ? USART_STREAM | US_SEND_AND_ANSWER : RFPORT_STREAM | RF_SEND_AND_ANSWER);
            buff[1] = numData;
            buff[2] = (byte)numTxStream;
            for (var i = 0; i < numData; i++)
            {
                if (offset != -1)
                {
                    buff[i + 3] = data[i + offset];
                }
                else
                {
                    buff[i + 3] = data[i];
                }
            }

            DataReceived = false;
            SendData(buff);
            while ((!DataReceived) && (tmrTimeout.Enabled)) { }

            if (DataReceived)
            {
                StopTimeout();
                var comStatus = false;
                // numRxData = -1 accepts any reply; otherwise byte 0 of the reply is checked
                // against it. A multiple of 16 from 16 up must match exactly (48 needs 48).
                // Another value from 16 up must be exceeded (40 needs more than 40). A value of
                // 1..15 needs 16, and 0 needs any nonzero byte.
                if (numRxData > -1)
                {
                    if (numRxData >= 0x10 && numRxData % 0x10 == 0 && outputBuffer[0] == numRxData)
                    {
                        comStatus = true;
                    }
                    else if (numRxData >= 0x10 && numRxData % 0x10 != 0 && outputBuffer[0] > numRxData)
                    {
                        comStatus = true;
                    }
                    else if (numRxData > 0 && numRxData < 0x10 && outputBuffer[0] == 0x10)
                    {
                        comStatus = true;
                    }
                    else if (numRxData == 0 && outputBuffer[0] != 0)
                    {
                        comStatus = true;
                    }
                    return comStatus;
                }
                else
                {
                    return true;
                }
            }
            else
                return retVal;
        }
        //COMANDO DI CONTINUAZIONE TRASMISSIONE PER RICEZIONE DATI TRAMITE RF
        private byte[] GetRadioSinglePacket()
        {
            var comStatus = false;
            // Only the first byte of this 48-byte array is sent, because numData is 1.
            var buff = new byte[RFPORT1_STREAM];
            buff[0] = PC_CONTINUE_TRANSMISSION;
            // No reply length is given, so any reply counts as success here.
            comStatus = SendGetRadioPacket(buff, 1);
            if (comStatus == false)
                return null;
            else
            {
                var dataBuffer = new byte[RFPORT1_STREAM];
                // Copies reply bytes 1..48 into positions 0..47, as the multi-packet read does
                // (the device is written 48 bytes).
                for (var i = 1; i <= RFPORT1_STREAM; i++)
                {
                    dataBuffer[i - 1] = outputBuffer[i];
                }
                return dataBuffer;
            }
        }
        //COMANDO DI CONTINUAZIONE TRASMISSIONE PER RICEZIONE MULTI DATI TRAMITE RF
        private byte[] GetRadioMultiplePacket(int BytesToRead)
        {
            // Reads BytesToRead bytes as a series of continue-transmission requests. Each reply
            // yields up to 48 data bytes from its byte 1 onward, copied in order. Example: 320
            // bytes take six packets of 48 and a last one of 32, which must report exactly 32. A
            // single failed packet discards everything and returns null.
            var iDest = 0;
            var retBuffer = new byte[BytesToRead];
            var buff = new byte[] { PC_CONTINUE_TRANSMISSION };
            var i = 0;
            var currentBytesToRead = 0;
            while (i < BytesToRead)
            {
                if (BytesToRead - i >= RFPORT1_STREAM)
                {
                    currentBytesToRead = RFPORT1_STREAM;
                }
                else
                {
                    currentBytesToRead = BytesToRead - i;
                }
                var ComStatus = SendGetRadioPacket(buff, 1, currentBytesToRead, -1);
                if (ComStatus == false)
                {
                    Debug.Print("******* Err GetRadioPacket");
                    return null;
                }

                for (var z = 1; z <= currentBytesToRead; z++)
                {
                    retBuffer[iDest] = outputBuffer[z];
                    iDest += 1;
                }
                i += currentBytesToRead;
                //aggiornamento progress bar...
                var progress = (float)i / (float)BytesToRead * 100f;
                // The percentage read so far. For 80 bytes it is 60 after the first packet and 100
                // after the second.
                UsbPodProgress.Invoke(progress, EventArgs.Empty);
            }
            return retBuffer;
        }

        // returns true/false depending on the outcome
        // of sent data, this way we provide more info to the source calling us
        //INVIO PACCHETTO MULTIDATI TRAMITE RF
        private bool SendRadioMultiplePackets(ref byte[] buf, int TotalBufferSize)
        {
            // Sends TotalBufferSize bytes of buf in packets of up to 48, each taken at the running
            // offset. TotalBufferSize may be shorter than buf, but buf must hold at least that
            // many bytes. Example: 1024 bytes go as 21 packets of 48 and one of 16. The first
            // packet without a reply stops the loop and returns false.
            var retVal = true;
            var index = 0;
            byte currentBufferLen;
            while (index < TotalBufferSize)
            {
                if (TotalBufferSize - index >= RFPORT1_STREAM)   //CHECK TO AVOID FINALIZING TO FLASH MEMORY TO GO OUT OF ARRAY
                    currentBufferLen = RFPORT1_STREAM;
                else
                    currentBufferLen = (byte)(TotalBufferSize - index);

                var comStatus = SendGetRadioPacket(buf, currentBufferLen, -1, index);

                if (comStatus == false)
                {
                    retVal = false;
                    break;
                }

                index += currentBufferLen;
                //aggiornamento progress bar...
                var progress = (float)index / (float)TotalBufferSize * 100f;
                UsbPodProgress.Invoke(progress, EventArgs.Empty);
            }
            return retVal;
        }
        #endregion

        #region OPERAZIONI USBPOD E RF
        //STAMPA BUFFER (Debug)
        private void PrintBuffer(byte[] buf, string title = "")
        {
            // Prints the bytes as uppercase hex, two digits each: 0x0A, 0xFF prints as 0AFF.
            var bufString = "";
            for (var i = 0; i < buf.Length; i++)
            {
                var s = Conversion.Hex(buf[i]).ToUpper();
                if (s.Length < 2) s = "0" + s;
                bufString = bufString + s;
            }
            if (title != "")
                Debug.Print(title);
            Debug.Print(bufString);
        }
        //FUNZIONE LETTURA PROGRAMMAZIONE/PERIFERICA
        private byte[] ReadDevice(ushort IdImpianto, UsbPodDeviceCode DeviceCode, UsbPodDeviceAddressed DeviceType, bool connect = true)
        {
            // Reads a peripheral's block. With connect true it first sets up the radio link at
            // IdImpianto; with false it reuses the link left by the previous call. Byte 2 of the
            // command's reply is the device type; zero means no device answered, which clears
            // isConnected and returns null.
            var retVal = false;
            Debug.Print("[READ DEVICE]");
            if (connect == true)
            {
                retVal = SendRadioConnectionSetup(USE_RFPORT4, IdImpianto, (ushort)DeviceCode, DeviceType);
                if (retVal == false) return null;
            }
            var lastCmd = new byte[RFPORT1_STREAM];
            lastCmd[0] = PC_PROG_READ;
            UsbPodData.LastCommand = PC_PROG_READ;
            retVal = SendGetRadioPacket(lastCmd, 1);
            if (retVal == false) return null;
            if (outputBuffer[2] != 0)
            {
                //ALLOCARE MEMORIA CON IL BUFFER COMMUNICATION (dalla posizione 7 alla 26, per leggere la grandezza effettiva della programmazione)
                UsbPodData.TipoPeriferica = (byte)outputBuffer[2];
                // Keeps this header array itself. Later reads put their replies in new arrays, so
                // it is not overwritten.
                UsbPodData.CommunicationHeader = outputBuffer;
                // The peripheral windows (003) and WlinkBridge read and write devices without
                // subscribing the header event.
                UsbPodHeaderDevice?.Invoke(this, EventArgs.Empty);
                byte[] devPr;
                // Type 0x11 returns 1024 bytes over 22 packets; every other type returns the 48
                // bytes of one packet.
                if (UsbPodData.TipoPeriferica == 0x11)
                {
                    //tastiere usiamo 1Kbyte perche' la periferica e' agiornata!!!!
                    //Patch hardware per periferiche 1Kb
                    devPr = GetRadioMultiplePacket(1 * 1024);
                }
                else if (UsbPodData.TipoPeriferica == 0x0b)
                {
                    // For type 0x0b, header bytes 15..16 (16-bit) and 17..20 (32-bit), both
                    // little-endian, go into ReturnValue before the data is read.
                    var Cont_RF_Port = Utils.BytesToUInt16(UsbPodData.CommunicationHeader, 15, TypeEndian.LITTLE_ENDIAN);
                    var Key_OP_RF_F_Port = Utils.BytesToUInt32(UsbPodData.CommunicationHeader, 17, TypeEndian.LITTLE_ENDIAN);
                    UsbPodData.ReturnValue = new uint[] { Cont_RF_Port, Key_OP_RF_F_Port };
                    devPr = GetRadioSinglePacket();
                }
                else
                {
                    devPr = GetRadioSinglePacket();
                }
                return devPr;

            }
            else
            {
                isConnected = false;
                return null;
            }
        }
        //FUNZIONE SCRITTURA PROGRAMMAZIONE/PERIFERICA
        private bool WriteDevice(ushort IdImpianto, UsbPodDeviceCode DeviceCode, UsbPodDeviceAddressed DeviceType, byte[] DeviceProgram, bool connect = true)
        {
            // Writes a peripheral's block after a write command. Type 0x11 takes the first 1024
            // bytes of DeviceProgram in packets. Any other type takes the first 48 bytes as one
            // packet, so DeviceProgram must be at least that long.
            var retVal = false;
            Debug.Print("[WRITE DEVICE]");
            if (connect == true)
            {
                retVal = SendRadioConnectionSetup(USE_RFPORT4, IdImpianto, (ushort)DeviceCode, DeviceType);
                if (retVal == false)
                    return false;
            }
            var lastCmd = new byte[RFPORT1_STREAM];
            lastCmd[0] = PC_PROG_WRITE;
            UsbPodData.LastCommand = PC_PROG_WRITE;
            retVal = SendGetRadioPacket(lastCmd, 1);
            if (retVal == false)
                return false;
            if (outputBuffer[2] != 0)
            {//ALLOCARE MEMORIA CON IL BUFFER COMMUNICATION (dalla posizione 7 alla 26, per leggere la grandezza effettiva della programmazione)
                UsbPodData.TipoPeriferica = (byte)outputBuffer[2];
                UsbPodData.CommunicationHeader = outputBuffer;
                UsbPodHeaderDevice?.Invoke(this, EventArgs.Empty);

                Debug.Print("Device: " + outputBuffer[2]);

                if (UsbPodData.TipoPeriferica == 0x11)
                {// TASTIERE USIAMO 1KB PERCHE' LA PERIFERICA E' AGIORNATA!!!!
                 //Patch hardware per periferiche 1Kb
                    retVal = SendRadioMultiplePackets(ref DeviceProgram, 1 * 1024);
                    if (retVal == false)
                        return false;
                }
                else
                {
                    retVal = SendGetRadioPacket(DeviceProgram, RFPORT1_STREAM);
                    if (retVal == false)
                        return false;
                }
            }
            else
            {
                // No device answered (byte 2 is zero). isConnected is cleared so the next Connect
                // registers the handles again.
                isConnected = false;
                return false;
            }
            Debug.Print("Device write: TRUE");
            return true;
        }
        //FUNZIONE DISCONNESSIONE DA PERIFERICA
        private bool DisconnectDevice(ushort IdImpianto, UsbPodDeviceCode DeviceCode, UsbPodDeviceAddressed DeviceType, bool connect = true)
        {
            // Sends the disconnect command and keeps the reply as the header; a send with no reply
            // clears isConnected.
            var retVal = false;
            Debug.Print("[DISCONNECT]");
            if (connect == true)
            {
                retVal = SendRadioConnectionSetup(USE_RFPORT4, IdImpianto, (ushort)DeviceCode, DeviceType);
                if (retVal == false) return false;
            }

            var lastCmd = new byte[RFPORT1_STREAM];
            lastCmd[0] = PC_DISCONNECT;
            UsbPodData.LastCommand = PC_DISCONNECT;
            retVal = SendGetRadioPacket(lastCmd, 1);
            if (retVal == false)
            {
                isConnected = false;
                return false;
            }
            else
            {
                UsbPodData.CommunicationHeader = outputBuffer;
                return true;
            }
        }

        //FUNZIONE LETTURA PROGRAMMAZIONE
        private byte[] ReadProgramming(ushort IdImpianto, UsbPodDeviceCode DeviceCode, UsbPodDeviceAddressed DeviceType, bool connect = true)
        {
            // Reads a panel's whole programming in a fixed order: the header, the 16384-byte
            // image, then (for units other than RxTx) detector tables of 2560, 80, 320 and 10
            // bytes, then the terminal and wired-siren blocks. Only the image is returned; the
            // other parts go into UsbPodData. Any failure returns null, and the parts read so far
            // stay in UsbPodData.
            var retVal = false;
            Debug.Print("***");

            if (connect == true)
            {
                retVal = SendRadioConnectionSetup(USE_RFPORT4, IdImpianto, (ushort)DeviceCode, DeviceType);
                if (retVal == false) return null;
            }

            var lastCmd = new byte[RFPORT1_STREAM];
            lastCmd[0] = PC_PROG_READ;
            retVal = SendGetRadioPacket(lastCmd, 1);
            if (retVal == false) return null;

            if (outputBuffer[1] != 1)        //ERRORE :PIU PACCHETTI PER LETTURA PROGRAMMAZIONE, SOLO 1 E' BEN VENGA
                return null;
            if (outputBuffer[2] != 0)   //periferica trovata
            {  //ALLOCARE MEMORIA CON IL BUFFER COMMUNICATION (dalla posizione 7 alla 26, per leggere la grandezza effettiva della programmazione)
                UsbPodData.TipoPeriferica = (byte)outputBuffer[2];
                UsbPodData.CommunicationHeader = outputBuffer;
                UsbPodHeaderCp.Invoke(this, EventArgs.Empty);
                //leggo il numero di terminali presenti
                var nTerm = outputBuffer[7];
                // Bytes 8..11 form a big-endian mask with bit i set when terminal i is present;
                // bytes 13..16 form the same mask for wired sirens. Example: 0, 0, 0, 5 gives 5,
                // which means terminals 0 and 2.
                var uTerm = (uint)((((((outputBuffer[8] << 8) | outputBuffer[9]) << 8) | outputBuffer[10]) << 8) | outputBuffer[11]);
                //leggo il numero di sirene cablate
                var nWireSir = outputBuffer[12];
                var uWireSir = (uint)((((((outputBuffer[13] << 8) | outputBuffer[14]) << 8) | outputBuffer[15]) << 8) | outputBuffer[16]);

                // Byte 36 + i holds the model of wired siren i; eight models are read.
                var modSir = new byte[8];
                for (var i = 0; i < 8; i++)
                    modSir[i] = outputBuffer[36 + i];

                //leggo la programmazione
                var progrBuff = GetRadioMultiplePacket(16 * 1024);
                if (progrBuff == null) return null;
                // A receiver/transmitter unit (Solo Lite, Wlink Bridge) has only the image.
                else if (UsbPodData.UnitType == UsbPodDeviceType.RxTx) return progrBuff;
                else
                {
                    UsbPodData.WlinkDetectorProg = GetRadioMultiplePacket((5 * 512));
                    if (UsbPodData.WlinkDetectorProg == null) return null;
                    else
                    {
                        UsbPodData.WlinkDetectorState = GetRadioMultiplePacket(1 * 80);
                        if (UsbPodData.WlinkDetectorState == null) return null;
                        else
                        {
                            UsbPodData.WlinkDetectorWorkingHours = GetRadioMultiplePacket(5 * 64);
                            if (UsbPodData.WlinkDetectorWorkingHours == null) return null;
                            else
                            {
                                UsbPodData.WlinkDetectorLowBatteries = GetRadioMultiplePacket(1 * 10);
                                if (UsbPodData.WlinkDetectorLowBatteries == null) return null;
                                else
                                {
                                    UsbPodData.TerminalProgr = new List<object>();
                                    if (nTerm != 0)
                                    {

                                        lastCmd[0] = PC_READ_PERIPHERALS;
                                        retVal = SendGetRadioPacket(lastCmd, 1);
                                        if (retVal == false) return null;
                                        // Terminal i is read only when its bit is set: 128 bytes
                                        // when the bit is set in the terminal mask, otherwise 1024
                                        // bytes when it is set in the siren mask, and nothing when
                                        // it is clear. TerminalProgr therefore gets one entry per
                                        // set bit, in bit order.
                                        for (var i = 0; i < nTerm; i++)
                                        {
                                            // Math.Pow(2, i) gives the mask bit of terminal i: i =
                                            // 3 gives 8.
                                            var currentByte = (uint)Math.Pow(2, i);
                                            //Leggo i dati dal terminale
                                            if ((uTerm & currentByte) != 0)
                                            {
                                                var rx4097 = GetRadioMultiplePacket(4 * 0x20);
                                                if (rx4097 == null) return null;
                                                UsbPodData.TerminalProgr.Add(rx4097);
                                            }
                                            else if (((uWireSir & currentByte)) != 0)
                                            {
                                                var rx4098 = GetRadioMultiplePacket(4 * 0x100);
                                                if (rx4098 == null) return null;
                                                UsbPodData.TerminalProgr.Add(rx4098);
                                            }
                                        }
                                    }//FINE LETTURA PROGRAMMAZIONE TERMINALI

                                    UsbPodData.SirenProgr = new List<object>();
                                    if (nWireSir != 0)
                                    {

                                        lastCmd[0] = PC_READ_PERIPHERALS;
                                        retVal = SendGetRadioPacket(lastCmd, 1);
                                        if (retVal == false) return null;

                                        for (var i = 0; i < nWireSir; i++)
                                        {
                                            var sirProgr = new byte[RFPORT_STREAM];
                                            // Model 0 takes a 32-byte block; any other model takes
                                            // a 256-byte block.
                                            if (modSir[i] == 0)
                                            {
                                                sirProgr = GetRadioMultiplePacket(RFPORT_STREAM);
                                            }
                                            else
                                            {
                                                sirProgr = GetRadioMultiplePacket(8 * 0x20);
                                            }
                                            //leggere una sirena alla volta
                                            if (sirProgr == null) return null;
                                            UsbPodData.SirenProgr.Add(sirProgr);
                                        }
                                    }
                                    return progrBuff;
                                }//fine wls40
                            }//fine wls30
                        }//fine wls20
                    }//fine wls10
                }//fine cp
            }
            else
            {
                isConnected = false;
                return null;
            }
        }

        /// <summary>
        /// Writes a panel's programming in the same order that ReadProgramming reads it, taking the
        /// tables from a previous read held in UsbPodData. The connection setup always runs here.
        /// RxTx units take DeviceProgram whole. Other units take 16384 image bytes, the 2560-byte
        /// detector program and the 80-byte state table, so those must be at least that long.
        /// </summary>
        private bool WriteProgramming(ushort IdImpianto, UsbPodDeviceCode DeviceCode, UsbPodDeviceAddressed DeviceType, byte[] DeviceProgram)
        {
            var retVal = false;
            Debug.Print("***");

            retVal = SendRadioConnectionSetup(USE_RFPORT4, IdImpianto, (ushort)DeviceCode, DeviceType);
            if (retVal == false) return false;

            var lastCmd = new byte[RFPORT1_STREAM];
            lastCmd[0] = PC_PROG_WRITE;
            retVal = SendGetRadioPacket(lastCmd, 1);
            if (retVal == false) return false;

            if (outputBuffer[2] != 0)
            {//ALLOCARE MEMORIA CON IL BUFFER COMMUNICATION (dalla posizione 7 alla 26, per leggere la grandezza effettiva della programmazione)
                UsbPodData.TipoPeriferica = (byte)outputBuffer[2];
                UsbPodData.CommunicationHeader = outputBuffer;
                UsbPodHeaderCp.Invoke(this, EventArgs.Empty);
                //leggo il numero di terminali presenti
                var nTerm = outputBuffer[7];
                var uTerm = (uint)((((((outputBuffer[8] << 8) | outputBuffer[9]) << 8) | outputBuffer[10]) << 8) | outputBuffer[11]);
                //leggo il numero di sirene cablate
                var nWireSir = outputBuffer[12];
                var uWireSir = (uint)((((((outputBuffer[13] << 8) | outputBuffer[14]) << 8) | outputBuffer[15]) << 8) | outputBuffer[16]);

                //  Read model
                var modSir = new byte[8];
                for (var i = 0; i < 8; i++)
                    modSir[i] = outputBuffer[36 + i];

                // A receiver/transmitter unit (Solo Lite, Wlink Bridge) takes only its image.
                if (UsbPodData.UnitType == UsbPodDeviceType.RxTx)
                    return SendRadioMultiplePackets(ref DeviceProgram, DeviceProgram.Length);

                //Write CP programming
                retVal = SendRadioMultiplePackets(ref DeviceProgram, 16 * 1024);
                if (retVal == false) return false;

                //Write Wlink programming
                retVal = SendRadioMultiplePackets(ref UsbPodData.WlinkDetectorProg, (5 * 512));
                if (retVal == false) return false;
                retVal = SendRadioMultiplePackets(ref UsbPodData.WlinkDetectorState, 1 * 80);
                if (retVal == false) return false;

                // This phase runs only when there are terminals and at least one bit is set in
                // either mask. For each set bit i, TerminalProgr[i] is sent in full.
                if (nTerm != 0 && ((uTerm | uWireSir) != 0))
                {

                    lastCmd[0] = PC_WRITE_PERIPHERALS;
                    retVal = SendGetRadioPacket(lastCmd, 1);
                    if (retVal == false) return false;

                    for (var i = 0; i < nTerm; i++)
                    {
                        var currentByte = (uint)Math.Pow(2, i);

                        if ((uTerm & currentByte) != 0 || (uWireSir & currentByte) != 0)
                        {
                            var pc = (byte[])UsbPodData.TerminalProgr[i];
                            retVal = SendRadioMultiplePackets(ref pc, pc.Length);
                            if (retVal == false) return false;
                        }
                    }
                }//FINE SCRITTURA PROGRAMMAZIONE TERMINALI E SIRENE CABLATE
                // Wired sirens follow after a second PC_WRITE_PERIPHERALS, each SirenProgr entry
                // sent in full.
                if (nWireSir != 0)
                {
                    lastCmd[0] = PC_WRITE_PERIPHERALS;
                    retVal = SendGetRadioPacket(lastCmd, 1);
                    if (retVal == false) return false;

                    for (var i = 0; i < nWireSir; i++)
                    {
                        var pc = (byte[])UsbPodData.SirenProgr[i];
                        retVal = SendRadioMultiplePackets(ref pc, pc.Length);
                        if (retVal == false) return false;
                    }
                }
                // retVal is true here, because every failed step has already returned.
                return retVal;
            }
            else
            {
                isConnected = false;
                return false;
            }
        }

        //FUNZIONE CHIAMATA DALL'ESTERNO
        // LA FUNZIONE RICHIAMATA E' ASINCRONA, LA FINE-OPERAZIONI E' IN RITORNO SULL'EVENTO UsbPodCompletedCp
        public void LetturaProgrammazioneWlink(ushort IdImpianto, UsbPodDeviceAddressed DeviceType, UsbPodDeviceType UnitType = UsbPodDeviceType.CENTRAL_UNIT)
        {
            // UnitType decides, in ReadProgramming, whether only the image or the whole set is
            // read.
            UsbPodData.UnitType = UnitType;
            UsbPodData.IdSistema = IdImpianto;
            UsbPodData.DeviceCode = UsbPodDeviceCode.CP_DEVICE_CODE;
            UsbPodData.DeviceType = DeviceType;
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            UsbPodData.LastCommand = PC_PROG_READ;
            // A background thread, so it does not keep the process alive when the program closes.
            var CheckThread = new Thread(ReadProgrammingThread);
            CheckThread.TrySetApartmentState(ApartmentState.STA);
            CheckThread.IsBackground = true;
            CheckThread.Start();
        }
        //funzione richiamata internamente su thread asincrono
        private void ReadProgrammingThread()
        {
            // Connect registers the handles again only if an earlier failure cleared isConnected.
            Connect();
            // The result, or null, is stored before the event. The event carries a copy of
            // UsbPodData with the image in BufferReceived.
            UsbPodData.BufferReceived = ReadProgramming(UsbPodData.IdSistema, UsbPodData.DeviceCode, UsbPodData.DeviceType);
            if (UsbPodData.BufferReceived == null)
            {
                UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_READ;
                UsbPodError.Invoke(UsbPodData, EventArgs.Empty);
            }
            else
            {
                UsbPodCompletedCp.Invoke(UsbPodData, EventArgs.Empty);
            }
        }
        //FUNZIONE CHIAMATA DA ESTERNO
        public void ScritturaProgrammazioneWlink(ushort IdImpianto, UsbPodDeviceAddressed DeviceType, byte[] programming, UsbPodDeviceType UnitType = UsbPodDeviceType.CENTRAL_UNIT)
        {
            UsbPodData.UnitType = UnitType;
            UsbPodData.IdSistema = IdImpianto;
            UsbPodData.DeviceCode = UsbPodDeviceCode.CP_DEVICE_CODE;
            UsbPodData.DeviceType = DeviceType;
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            // The worker takes the image from BufferToSend. The detector, terminal and siren
            // tables must already be in UsbPodData.
            UsbPodData.BufferToSend = programming;
            UsbPodData.LastCommand = PC_PROG_WRITE;
            var CheckThread = new Thread(WriteProgrammingThread);
            CheckThread.TrySetApartmentState(ApartmentState.STA);
            CheckThread.IsBackground = true;
            CheckThread.Start();
        }

        //funzione richiamata internamente su thread asincrono
        private void WriteProgrammingThread()
        {
            Connect();
            var retVal = WriteProgramming(UsbPodData.IdSistema, UsbPodData.DeviceCode, UsbPodData.DeviceType, UsbPodData.BufferToSend);
            if (retVal == false)
            {
                UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_READ;
                UsbPodError.Invoke(UsbPodData, EventArgs.Empty);
            }
            else
            {
                UsbPodCompletedCp.Invoke(UsbPodData, EventArgs.Empty);
            }
        }

        //FUNZIONE CHIAMATA DA ESTERNO
        public void DisconnessioneCentraleWlink(ushort IdImpianto, UsbPodDeviceAddressed DeviceType)
        {
            UsbPodData.IdSistema = IdImpianto;
            UsbPodData.DeviceCode = UsbPodDeviceCode.CP_DEVICE_CODE;
            UsbPodData.DeviceType = DeviceType;
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            UsbPodData.LastCommand = PC_DISCONNECT;
            var CheckThread = new Thread(DisconnectCpThread);
            CheckThread.TrySetApartmentState(ApartmentState.STA);
            CheckThread.IsBackground = true;
            CheckThread.Start();
        }
        //funzione richiamata internamente su thread asincrono
        private void DisconnectCpThread()
        {
            Connect();
            // A failed disconnect is retried once at the default id 0x1AAB. The completion event
            // fires whatever the outcome, and no error code is set here.
            var retVal = DisconnectDevice(UsbPodData.IdSistema, UsbPodData.DeviceCode, UsbPodData.DeviceType);
            if (retVal == false)
            {
                Thread.Sleep(100);
                retVal = DisconnectDevice(0x1AAB, UsbPodData.DeviceCode, UsbPodData.DeviceType);
            }
            UsbPodCompletedCp.Invoke(UsbPodData, EventArgs.Empty);
        }

        //FUNZIONE CHIAMATA DA ESTERNO
        // readDefault: a new device still answers at the default ids (0x1AAB, 0xCCCC), which are
        // tried after IdImpianto; false reads only at IdImpianto.
        public void LetturaDispositivoWlink(ushort IdImpianto, UsbPodDeviceAddressed DeviceType, bool readDefault = true)
        {
            // Kept in the field because the worker reads it after this method has returned.
            this.readDefault = readDefault;
            UsbPodData.IdSistema = IdImpianto;
            UsbPodData.DeviceCode = UsbPodDeviceCode.DEVICE_CODE;
            UsbPodData.DeviceType = DeviceType;
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            UsbPodData.LastCommand = PC_PROG_READ;
            var CheckThread = new Thread(ReadDeviceThread);
            CheckThread.TrySetApartmentState(ApartmentState.STA);
            CheckThread.IsBackground = true;
            CheckThread.Start();
        }
        //funzione richiamata internamente su thread asincrono
        private void ReadDeviceThread()
        {
            // IdInUse records the id last tried, so after a success it tells the caller which id
            // answered: the system id, then 0x1AAB, then 0xCCCC.
            UsbPodData.IdInUse = UsbPodData.IdSistema;
            UsbPodData.BufferReceived = ReadDevice(UsbPodData.IdSistema, UsbPodData.DeviceCode, UsbPodData.DeviceType);
            if (UsbPodData.BufferReceived == null && !readDefault)
            {
                UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_READ;
            }
            else if (UsbPodData.BufferReceived == null)
            {
                Thread.Sleep(100);
                UsbPodData.IdInUse = 0x1AAB;
                UsbPodData.BufferReceived = ReadDevice(0x1AAB, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                if (UsbPodData.BufferReceived == null)
                {
                    Thread.Sleep(100);
                    UsbPodData.IdInUse = 0xCCCC;
                    UsbPodData.BufferReceived = ReadDevice(0xCCCC, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                    if (UsbPodData.BufferReceived == null)
                    {
                        UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_READ;
                    }
                }
            }
            // Fires on success and on failure alike; Error and BufferReceived tell the two apart.
            UsbPodCompletedDevice.Invoke(UsbPodData, EventArgs.Empty);
        }
        //FUNZIONE CHIAMATA DA ESTERNO
        public void ProgrammazioneDispositivoWlink(ushort IdImpianto, UsbPodDeviceAddressed DeviceType, byte[] DeviceProgram)
        {
            UsbPodData.IdSistema = IdImpianto;
            UsbPodData.DeviceCode = UsbPodDeviceCode.DEVICE_CODE;
            UsbPodData.DeviceType = DeviceType;
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            UsbPodData.LastCommand = PC_PROG_WRITE;
            UsbPodData.BufferToSend = DeviceProgram;
            var CheckThread = new Thread(WriteDeviceThread);
            CheckThread.TrySetApartmentState(ApartmentState.STA);
            CheckThread.IsBackground = true;
            CheckThread.Start();
        }
        //funzione richiamata internamente su thread asincrono
        private void WriteDeviceThread()
        {
            // Uses the same id order as the read: system id, 0x1AAB, 0xCCCC. A failure on all
            // three sets DATA_EXCHANGE_ERROR.
            UsbPodData.IdInUse = UsbPodData.IdSistema;
            var retVal = WriteDevice(UsbPodData.IdSistema, UsbPodData.DeviceCode, UsbPodData.DeviceType, UsbPodData.BufferToSend);
            if (retVal == false)
            {
                Thread.Sleep(100);
                UsbPodData.IdInUse = 0x1AAB;
                retVal = WriteDevice(0x1AAB, UsbPodData.DeviceCode, UsbPodData.DeviceType, UsbPodData.BufferToSend);
                if (retVal == false)
                {
                    Thread.Sleep(100);
                    UsbPodData.IdInUse = 0xCCCC;
                    retVal = WriteDevice(0xCCCC, UsbPodData.DeviceCode, UsbPodData.DeviceType, UsbPodData.BufferToSend);
                    if (retVal == false)
                    {
                        UsbPodData.Error = (byte)EnumUsbPodError.DATA_EXCHANGE_ERROR;
                    }
                }
            }
            UsbPodCompletedDevice.Invoke(UsbPodData, EventArgs.Empty);
        }
        //FUNZIONE CHIAMATA DA ESTERNO
        public void DisconnessioneDispositivoWlink(ushort IdImpianto, UsbPodDeviceAddressed DeviceType)
        {
            UsbPodData.IdSistema = IdImpianto;
            UsbPodData.DeviceCode = UsbPodDeviceCode.DEVICE_CODE;
            UsbPodData.DeviceType = DeviceType;
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            UsbPodData.LastCommand = PC_DISCONNECT;
            var CheckThread = new Thread(DisconnectDeviceThread);
            CheckThread.TrySetApartmentState(ApartmentState.STA);
            CheckThread.IsBackground = true;
            CheckThread.Start();
        }
        //funzione richiamata internamente su thread asincrono
        private void DisconnectDeviceThread()
        {
            // Tries the three ids in turn and stops at the first that answers. No error code is
            // recorded when all three fail.
            var retVal = DisconnectDevice(UsbPodData.IdSistema, UsbPodData.DeviceCode, UsbPodData.DeviceType);
            if (retVal == false)
            {
                Thread.Sleep(100);
                retVal = DisconnectDevice(0x1AAB, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                if (retVal == false)
                {
                    Thread.Sleep(100);
                    retVal = DisconnectDevice(0xCCCC, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                }
            }
            UsbPodCompletedDevice.Invoke(UsbPodData, EventArgs.Empty);
        }

        //FUNZIONI CHIAMATE DA ESTERNO: comandi di un solo pacchetto, risposta su UsbPodCompletedDevice
        public void ResetCounterDispositivoWlink(ushort IdImpianto, UsbPodDeviceAddressed DeviceType)
        {
            // Sends only the command byte; the empty payload keeps BufferToSend non-null for
            // DeviceCommandThread.
            StartDeviceCommand(IdImpianto, UsbPodDeviceCode.DEVICE_CODE, DeviceType, PC_RESET_COUNTER, new byte[0]);
        }
        // The reply carries the clock at bytes 5..11 (hours, minutes, seconds, weekday, day, month, year).
        public void ReadRtcWlink(ushort IdImpianto, UsbPodDeviceAddressed DeviceType)
        {
            StartDeviceCommand(IdImpianto, UsbPodDeviceCode.CP_DEVICE_CODE, DeviceType, PC_RTC_READ, new byte[0]);
        }
        // clock: hours, minutes, seconds, day, month, year.
        public void WriteRtcWlink(ushort IdImpianto, UsbPodDeviceAddressed DeviceType, byte[] clock)
        {
            // The clock bytes follow the command byte in one packet, so 6 clock bytes make a
            // 7-byte payload.
            StartDeviceCommand(IdImpianto, UsbPodDeviceCode.CP_DEVICE_CODE, DeviceType, PC_RTC_WRITE, clock);
        }
        /// <summary>
        /// Shared start for the single-packet commands: it records the request in UsbPodData, then
        /// runs DeviceCommandThread on a background thread.
        /// </summary>
        private void StartDeviceCommand(ushort IdImpianto, UsbPodDeviceCode DeviceCode, UsbPodDeviceAddressed DeviceType, byte command, byte[] payload)
        {
            UsbPodData.IdSistema = IdImpianto;
            UsbPodData.DeviceCode = DeviceCode;
            UsbPodData.DeviceType = DeviceType;
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            UsbPodData.LastCommand = command;
            UsbPodData.BufferToSend = payload;
            StartWorker(DeviceCommandThread);
        }
        //funzione richiamata internamente su thread asincrono
        private void DeviceCommandThread()
        {
            Connect();
            UsbPodData.IdInUse = UsbPodData.IdSistema;
            UsbPodData.BufferReceived = null;
            var retVal = SendRadioConnectionSetup(USE_RFPORT4, UsbPodData.IdSistema, (ushort)UsbPodData.DeviceCode, UsbPodData.DeviceType);
            if (retVal)
            {
                // The command byte plus the payload must fit one packet, so the payload may be at
                // most 60 bytes.
                var cmd = new byte[1 + UsbPodData.BufferToSend.Length];
                cmd[0] = UsbPodData.LastCommand;
                UsbPodData.BufferToSend.CopyTo(cmd, 1);
                retVal = SendGetRadioPacket(cmd, (byte)cmd.Length);
            }
            if (retVal)
            {
                // The reply is kept both as the header and as the result (the same array); callers
                // read the bytes they need from it.
                UsbPodData.CommunicationHeader = outputBuffer;
                UsbPodData.BufferReceived = outputBuffer;
            }
            else
            {
                isConnected = false;
                // A failed clock read reports DEVICE_NOT_READ; any other failed command reports
                // DATA_EXCHANGE_ERROR.
                UsbPodData.Error = (byte)(UsbPodData.LastCommand == PC_RTC_READ ? EnumUsbPodError.DEVICE_NOT_READ : EnumUsbPodError.DATA_EXCHANGE_ERROR);
            }
            UsbPodCompletedDevice.Invoke(UsbPodData, EventArgs.Empty);
        }

        //FUNZIONE CHIAMATA DA ESTERNO: azzera le sincronizzazioni CryptoTwin dell'unita' (risposta su UsbPodCompletedResetCryptoSynchro)
        public void ResetCryptoSynchroWlink(ushort IdImpianto, UsbPodDeviceAddressed DeviceType, UsbPodDeviceType UnitType, byte[] synchro)
        {
            UsbPodData.UnitType = UnitType;
            UsbPodData.IdSistema = IdImpianto;
            UsbPodData.DeviceCode = UsbPodDeviceCode.CP_DEVICE_CODE;
            UsbPodData.DeviceType = DeviceType;
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            UsbPodData.LastCommand = PC_RESET_CRYPTO_SYNCHRO;
            UsbPodData.BufferToSend = synchro;
            StartWorker(ResetCryptoSynchroThread);
        }
        //funzione richiamata internamente su thread asincrono
        private void ResetCryptoSynchroThread()
        {
            Connect();
            // BufferToSend must hold the synchro bytes (non-null), because their length sizes the
            // transfer.
            var synchro = UsbPodData.BufferToSend;
            var lastCmd = new byte[] { PC_RESET_CRYPTO_SYNCHRO };
            // The && chain stops at the first failing step: the setup, the command, a nonzero
            // device type in reply byte 2, then the synchro bytes in packets of up to 48.
            var retVal = SendRadioConnectionSetup(USE_RFPORT4, UsbPodData.IdSistema, (ushort)UsbPodData.DeviceCode, UsbPodData.DeviceType)
                && SendGetRadioPacket(lastCmd, 1) && outputBuffer[2] != 0
                && SendRadioMultiplePackets(ref synchro, synchro.Length);
            if (retVal == false)
            {
                UsbPodData.Error = (byte)EnumUsbPodError.PROGRAM_NOT_WRITE;
                UsbPodError.Invoke(UsbPodData, EventArgs.Empty);
            }
            else
            {
                UsbPodCompletedResetCryptoSynchro.Invoke(UsbPodData, EventArgs.Empty);
            }
        }

        //FUNZIONE CHIAMATA DA ESTERNO: collegamento via cavo (USART dell'UsbPod), richiesta di accesso con il codice utente
        // La risposta e' su UsbPodWiredCodice, con UsbPodData.CodeRequestSuccess.
        public void InviaCodice(string code)
        {
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            UsbPodData.CodeRequestSuccess = false;
            // The code travels as ASCII bytes. With the command byte it must fit one packet, so it
            // may have at most 60 characters.
            UsbPodData.BufferToSend = Encoding.ASCII.GetBytes(code);
            StartWorker(InviaCodiceThread);
        }
        //funzione richiamata internamente su thread asincrono
        private void InviaCodiceThread()
        {
            Connect();
            var request = new byte[1 + UsbPodData.BufferToSend.Length];
            request[0] = PC_ALLOWED_REQUEST;
            UsbPodData.BufferToSend.CopyTo(request, 1);
            // wiredLink is raised only around this exchange, so later radio operations use the
            // radio stream again.
            wiredLink = true;
            var retVal = SendGetRadioPacket(request, (byte)request.Length);
            wiredLink = false;
            // The panel answers PC_ALLOWED_REQUEST when the code opens the programming.
            UsbPodData.CodeRequestSuccess = retVal && outputBuffer[0] == PC_ALLOWED_REQUEST;
            // Error is set only when no reply came. A refused code leaves NO_ERR, with
            // CodeRequestSuccess false.
            if (retVal == false) UsbPodData.Error = (byte)EnumUsbPodError.DATA_EXCHANGE_ERROR;
            UsbPodWiredCodice.Invoke(UsbPodData, EventArgs.Empty);
        }
        //FUNZIONE CHIAMATA DA ESTERNO: lettura della programmazione via cavo, dopo InviaCodice (risposta su UsbPodWiredProgrammingRead)
        public void LetturaProgrammazioneWired()
        {
            // Fixes the request to a control panel's full set. The addressing values matter only
            // to the radio setup, which the wired read skips.
            UsbPodData.UnitType = UsbPodDeviceType.CENTRAL_UNIT;
            UsbPodData.DeviceCode = UsbPodDeviceCode.CP_DEVICE_CODE;
            UsbPodData.DeviceType = UsbPodDeviceAddressed.CONTROL_PANEL_ADDRESSED;
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            UsbPodData.LastCommand = PC_PROG_READ;
            StartWorker(ReadProgrammingWiredThread);
        }
        //funzione richiamata internamente su thread asincrono
        private void ReadProgrammingWiredThread()
        {
            Connect();
            // Stays set for the whole read, so the command and every continue-transmission packet
            // go on the USART stream.
            wiredLink = true;
            // Same sequence as the radio read, without the radio connection setup.
            UsbPodData.Prog = ReadProgramming(0, UsbPodData.DeviceCode, UsbPodData.DeviceType, false);
            wiredLink = false;
            // Prog and BufferReceived refer to the same array.
            UsbPodData.BufferReceived = UsbPodData.Prog;
            if (UsbPodData.Prog == null)
            {
                UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_READ;
                UsbPodError.Invoke(UsbPodData, EventArgs.Empty);
            }
            else
            {
                UsbPodWiredProgrammingRead.Invoke(UsbPodData, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs the work on a background STA thread, as the public starts above do inline.
        /// </summary>
        private static void StartWorker(ThreadStart work)
        {
            var CheckThread = new Thread(work);
            CheckThread.TrySetApartmentState(ApartmentState.STA);
            CheckThread.IsBackground = true;
            CheckThread.Start();
        }

        /// <summary>
        /// The kind of device to learn. FastSync maps each kind to an addressed type and a worker;
        /// any other value falls back to the detector.
        /// </summary>
        public enum EnumFastSyncType
        {
            FAST_SYNC_DETECTOR = 0x01,
            FAST_SYNC_SIREN = 0x02,
            FAST_SYNC_REMOTE = 0x03,
            FAST_SYNC_REM = 0x04,
            FAST_SYNC_TERMINAL = 0x05
        }
        //FUNZIONE CHIAMATA DA ESTERNO
        // The programs pass a third flag (005 and 010 false, 008 true); no code shows what it
        // selects, so every learn runs the same sequence.
        public void FastSync(ushort IdImpianto, EnumFastSyncType TipoFastSync, bool readDefault = false)
        {
            // Learns a new device onto system IdImpianto. The worker finds the device at a default
            // id or at the given id, writes the system id and a new random device id into its
            // block, and disconnects it. The result comes on FastSyncCompleted or FastSyncError.
            UsbPodData.IdSistema = IdImpianto;
            UsbPodData.DeviceCode = UsbPodDeviceCode.DEVICE_CODE;
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            Thread CheckThread;

            switch (TipoFastSync)
            {
                case EnumFastSyncType.FAST_SYNC_DETECTOR:
                    UsbPodData.DeviceType = UsbPodDeviceAddressed.DETECTOR_ADDRESSED;
                    CheckThread = new Thread(FastSyncDetectorThread);
                    break;
                case EnumFastSyncType.FAST_SYNC_SIREN:
                    UsbPodData.DeviceType = UsbPodDeviceAddressed.SIREN_ADDRESSED;
                    CheckThread = new Thread(FastSyncSirenThread);
                    break;
                case EnumFastSyncType.FAST_SYNC_REMOTE:
                    UsbPodData.DeviceType = UsbPodDeviceAddressed.REMOTE_CONTROL_ADDRESSED;
                    CheckThread = new Thread(FastSyncRemoteThread);
                    break;
                case EnumFastSyncType.FAST_SYNC_REM:
                    UsbPodData.DeviceType = UsbPodDeviceAddressed.DOMOTIC_ADDRESSED;
                    CheckThread = new Thread(FastSyncDomoticThread);
                    break;
                case EnumFastSyncType.FAST_SYNC_TERMINAL:
                    UsbPodData.DeviceType = UsbPodDeviceAddressed.TERMINAL_ADDRESSED;
                    CheckThread = new Thread(FastSyncTerminalThread);
                    break;
                default:
                    UsbPodData.DeviceType = UsbPodDeviceAddressed.DETECTOR_ADDRESSED;
                    CheckThread = new Thread(FastSyncDetectorThread);
                    break;
            }
            CheckThread.TrySetApartmentState(ApartmentState.STA);
            CheckThread.IsBackground = true;
            // The workers take the request's data (the domotic one needs it).
            CheckThread.Start(UsbPodData);
        }
        //funzione richiamata internamente su thread asincrono
        private void FastSyncDetectorThread(object data)
        {
            // Tries 0x1AAB first, then the system id, then 0xCCCC, and IdInUse keeps the id that
            // answered. The write and the disconnect reuse that radio link (connect false) instead
            // of setting it up again.
            Connect();
            Thread.Sleep(100);
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            ushort IdInUse = 0x1AAB;
            //STEP 1) SE IL RILEVATORE SUPPORTA FASTSYNC LEGGE IL RELATIVO STRETTO PER L'ID IMPIANTO CENTRALE 6795
            UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
            if (UsbPodData.BufferReceived == null)
            {
                Thread.Sleep(100);
                IdInUse = UsbPodData.IdSistema;
                UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                if (UsbPodData.BufferReceived == null)
                {
                    Thread.Sleep(100);
                    IdInUse = 0xCCCC;
                    UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                }
            }
            //STEP 2) SCRIVERE IL NUOVO ID IMPIANTO CENTRALE E NUOVO ID PERIFERICA
            if (UsbPodData.BufferReceived != null)
            {
                UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
                // Utils.DeviceIsDetector checks the type taken from reply byte 2 by ReadDevice.
                if (Utils.DeviceIsDetector(UsbPodData.TipoPeriferica))
                {
                    ushort newIdImpianto;
                    ushort newIdPeriferica;
                    var OldIdImpianto = Utils.BytesToUInt16(UsbPodData.BufferReceived, 0, TypeEndian.LITTLE_ENDIAN);
                    var OldIdPeriferica = Utils.BytesToUInt16(UsbPodData.BufferReceived, 2, TypeEndian.LITTLE_ENDIAN);
                    newIdImpianto = UsbPodData.IdSistema;
                    // Random.Next excludes its upper bound, so the new id lies in 1000..65534.
                    newIdPeriferica = (ushort)new Random().Next(1000, 65535);
                    // Bytes 0..3 of the block take the system id and the device id, each low byte
                    // first. Example: system id 0x1234 with device id 0x4000 gives 0x34, 0x12,
                    // 0x00, 0x40.
                    UsbPodData.BufferReceived[0] = (byte)(newIdImpianto & 0xFF); // LO SCRIVO
                    UsbPodData.BufferReceived[1] = (byte)((newIdImpianto & 0xFF00) >> 8); // LO SCRIVO
                    UsbPodData.BufferReceived[2] = (byte)(newIdPeriferica & 0xFF); // LO SCRIVO
                    UsbPodData.BufferReceived[3] = (byte)((newIdPeriferica & 0xFF00) >> 8); // LO SCRIVO                
                    UsbPodData.IdPeriferica = newIdPeriferica;
                    UsbPodData.IdSistema = newIdImpianto;
                    Thread.Sleep(100);
                    var Retval = WriteDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType, UsbPodData.BufferReceived, false);
                    if (Retval == false)
                    {
                        UsbPodData.Error = (byte)EnumUsbPodError.PROGRAM_NOT_WRITE;
                    }
                    Thread.Sleep(100);
                    // The disconnect runs even after a failed write, and its result does not
                    // change Error.
                    DisconnectDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType, false);
                }
                else
                {
                    UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_COMPATIBLE;
                }
            }
            else
            {
                UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_READ;
            }
            // Error selects the event; both carry a copy of UsbPodData holding the new ids.
            if (UsbPodData.Error == (byte)EnumUsbPodError.NO_ERR)
            {
                FastSyncCompleted.Invoke(UsbPodData, EventArgs.Empty);
            }
            else
            {
                FastSyncError.Invoke(UsbPodData, EventArgs.Empty);
            }
        }
        //funzione richiamata internamente su thread asincrono
        private void FastSyncSirenThread(object data)
        {
            // Follows the same sequence as the detector learn, with IsSirenRadio as the type test.
            // It does not call Connect first, and its write and disconnect each run a new radio
            // setup at IdInUse.
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            ushort IdInUse = 0x1AAB;
            //STEP 1) SE LA SIRENA SUPPORTA FASTSYNC LEGGE IL RELATIVO STRETTO PER L'ID IMPIANTO CENTRALE 6795
            UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
            if (UsbPodData.BufferReceived == null)
            {
                Thread.Sleep(100);
                IdInUse = UsbPodData.IdSistema;
                UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                if (UsbPodData.BufferReceived == null)
                {
                    Thread.Sleep(100);
                    IdInUse = 0xCCCC;
                    UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                }
            }
            //STEP 2) SCRIVERE IL NUOVO ID IMPIANTO CENTRALE E NUOVO ID PERIFERICA
            if (UsbPodData.BufferReceived != null)
            {
                UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
                if (IsSirenRadio())
                {
                    ushort newIdImpianto;
                    ushort newIdPeriferica;
                    var OldIdImpianto = Utils.BytesToUInt16(UsbPodData.BufferReceived, 0, TypeEndian.LITTLE_ENDIAN);
                    var OldIdPeriferica = Utils.BytesToUInt16(UsbPodData.BufferReceived, 2, TypeEndian.LITTLE_ENDIAN);
                    newIdImpianto = UsbPodData.IdSistema;
                    newIdPeriferica = (ushort)new Random().Next(1000, 65535);
                    UsbPodData.BufferReceived[0] = (byte)(newIdImpianto & 0xFF); // LO SCRIVO
                    UsbPodData.BufferReceived[1] = (byte)((newIdImpianto & 0xFF00) >> 8); // LO SCRIVO
                    UsbPodData.BufferReceived[2] = (byte)(newIdPeriferica & 0xFF); // LO SCRIVO
                    UsbPodData.BufferReceived[3] = (byte)((newIdPeriferica & 0xFF00) >> 8); // LO SCRIVO                
                    UsbPodData.IdPeriferica = newIdPeriferica;
                    UsbPodData.IdSistema = newIdImpianto;
                    Thread.Sleep(100);
                    var Retval = WriteDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType, UsbPodData.BufferReceived);
                    if (Retval == false)
                    {
                        UsbPodData.Error = (byte)EnumUsbPodError.PROGRAM_NOT_WRITE;
                    }
                    Thread.Sleep(100);
                    DisconnectDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                }
                else
                {
                    UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_COMPATIBLE;
                }
            }
            else
            {
                UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_READ;
            }
            if (UsbPodData.Error == (byte)EnumUsbPodError.NO_ERR)
            {
                FastSyncCompleted.Invoke(UsbPodData, EventArgs.Empty);
            }
            else
            {
                FastSyncError.Invoke(UsbPodData, EventArgs.Empty);
            }
        }
        //funzione richiamata internamente su thread asincrono
        private void FastSyncRemoteThread(object data)
        {
            Connect();
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            ushort IdInUse = 0x1AAB;
            //STEP 1) SE IL TELECOMANDO SUPPORTA FASTSYNC LEGGE IL RELATIVO STRETTO PER L'ID IMPIANTO CENTRALE 6795
            UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
            if (UsbPodData.BufferReceived == null)
            {
                Thread.Sleep(100);
                IdInUse = UsbPodData.IdSistema;
                UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                if (UsbPodData.BufferReceived == null)
                {
                    Thread.Sleep(100);
                    IdInUse = 0xCCCC;
                    UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                }
            }
            //STEP 2) SCRIVERE IL NUOVO ID IMPIANTO CENTRALE E NUOVO ID PERIFERICA
            if (UsbPodData.BufferReceived != null)
            {
                UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
                // Only type 0x0B is accepted.
                if (UsbPodData.TipoPeriferica == 0x0B)
                {
                    ushort newIdImpianto;
                    ushort newIdPeriferica;
                    ushort Cont_RF_Port;
                    uint Key_OP_RF_F_Port;
                    var OldIdImpianto = Utils.BytesToUInt16(UsbPodData.BufferReceived, 0, TypeEndian.LITTLE_ENDIAN);
                    var OldIdPeriferica = Utils.BytesToUInt16(UsbPodData.BufferReceived, 2, TypeEndian.LITTLE_ENDIAN);
                    // The header values are read before WriteDevice replaces CommunicationHeader
                    // with the write command's reply.
                    Cont_RF_Port = Utils.BytesToUInt16(UsbPodData.CommunicationHeader, 15, TypeEndian.LITTLE_ENDIAN);
                    Key_OP_RF_F_Port = Utils.BytesToUInt32(UsbPodData.CommunicationHeader, 17, TypeEndian.LITTLE_ENDIAN);
                    newIdImpianto = UsbPodData.IdSistema;
                    newIdPeriferica = (ushort)new Random().Next(1000, 65535);
                    UsbPodData.BufferReceived[0] = (byte)(newIdImpianto & 0xFF); // LO SCRIVO
                    UsbPodData.BufferReceived[1] = (byte)((newIdImpianto & 0xFF00) >> 8); // LO SCRIVO
                    UsbPodData.BufferReceived[2] = (byte)(newIdPeriferica & 0xFF); // LO SCRIVO
                    UsbPodData.BufferReceived[3] = (byte)((newIdPeriferica & 0xFF00) >> 8); // LO SCRIVO                
                    UsbPodData.IdPeriferica = newIdPeriferica;
                    UsbPodData.IdSistema = newIdImpianto;
                    Thread.Sleep(100);
                    var Retval = WriteDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType, UsbPodData.BufferReceived);
                    if (Retval == false)
                    {
                        UsbPodData.Error = (byte)EnumUsbPodError.PROGRAM_NOT_WRITE;
                    }
                    // Packs the new device id into the low 16 bits and the header's 16-bit value
                    // into the high 16 bits; the 32-bit value follows unchanged. Example: id
                    // 0x1234 with 0x0005 gives 0x00051234.
                    UsbPodData.ReturnValue = new uint[] { newIdPeriferica | ((uint)Cont_RF_Port << 16), Key_OP_RF_F_Port };
                    Thread.Sleep(100);
                    DisconnectDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                }
                else
                {
                    UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_COMPATIBLE;
                }
            }
            else
            {
                UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_READ;
            }
            if (UsbPodData.Error == (byte)EnumUsbPodError.NO_ERR)
            {
                FastSyncCompleted.Invoke(UsbPodData, EventArgs.Empty);
            }
            else
            {
                FastSyncError.Invoke(UsbPodData, EventArgs.Empty);
            }
        }
        //funzione richiamata internamente su thread asincrono
        private void FastSyncDomoticThread(object data)
        {
            if (data == null)
            {
                FastSyncError.Invoke(null, EventArgs.Empty);
                return;
            }
            // Works from uData, the copy boxed when the thread started, so the ids used here stay
            // fixed while UsbPodData is written. The write and the disconnect reuse the link of
            // the read (connect false).
            var uData = (UsbPodCmdData)data;
            Connect();
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            ushort IdInUse = 0x1AAB;
            // Same steps as the other learns: read at the default id, the system id, then 0xCCCC.
            UsbPodData.BufferReceived = ReadDevice(IdInUse, uData.DeviceCode, uData.DeviceType);
            if (UsbPodData.BufferReceived == null)
            {
                Thread.Sleep(100);
                IdInUse = uData.IdSistema;
                UsbPodData.BufferReceived = ReadDevice(IdInUse, uData.DeviceCode, uData.DeviceType);
                if (UsbPodData.BufferReceived == null)
                {
                    Thread.Sleep(100);
                    IdInUse = 0xCCCC;
                    UsbPodData.BufferReceived = ReadDevice(IdInUse, uData.DeviceCode, uData.DeviceType);
                }
            }
            if (UsbPodData.BufferReceived == null)
                UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_READ;
            // Only the Wlink REM modules are domotic devices.
            else if (UsbPodData.TipoPeriferica != (byte)Utils.enumPeriferiche.REM_2M_WLINK && UsbPodData.TipoPeriferica != (byte)Utils.enumPeriferiche.REM_6R_WLINK)
                UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_COMPATIBLE;
            else
            {
                var newIdPeriferica = (ushort)new Random().Next(1000, 65535);
                UsbPodData.BufferReceived[0] = (byte)(uData.IdSistema & 0xFF);
                UsbPodData.BufferReceived[1] = (byte)((uData.IdSistema & 0xFF00) >> 8);
                UsbPodData.BufferReceived[2] = (byte)(newIdPeriferica & 0xFF);
                UsbPodData.BufferReceived[3] = (byte)((newIdPeriferica & 0xFF00) >> 8);
                UsbPodData.IdPeriferica = newIdPeriferica;
                UsbPodData.IdSistema = uData.IdSistema;
                Thread.Sleep(100);
                if (WriteDevice(IdInUse, uData.DeviceCode, uData.DeviceType, UsbPodData.BufferReceived, false) == false)
                    UsbPodData.Error = (byte)EnumUsbPodError.PROGRAM_NOT_WRITE;
                Thread.Sleep(100);
                DisconnectDevice(IdInUse, uData.DeviceCode, uData.DeviceType, false);
            }
            if (UsbPodData.Error == (byte)EnumUsbPodError.NO_ERR)
                FastSyncCompleted.Invoke(UsbPodData, EventArgs.Empty);
            else
                FastSyncError.Invoke(UsbPodData, EventArgs.Empty);
        }
        //funzione richiamata internamente su thread asincrono
        private void FastSyncTerminalThread(object data)
        {
            // Follows the same sequence, with IsTerminalRadio as the type test and a new radio
            // setup for the write and for the disconnect.
            Connect();
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            ushort IdInUse = 0x1AAB;
            //STEP 1) SE IL TERMINALE SUPPORTA FASTSYNC LEGGE IL RELATIVO STRETTO PER L'ID IMPIANTO CENTRALE 6795
            UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
            if (UsbPodData.BufferReceived == null)
            {
                Thread.Sleep(100);
                IdInUse = UsbPodData.IdSistema;
                UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                if (UsbPodData.BufferReceived == null)
                {
                    Thread.Sleep(100);
                    IdInUse = 0xCCCC;
                    UsbPodData.BufferReceived = ReadDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                }
            }
            //STEP 2) SCRIVERE IL NUOVO ID IMPIANTO CENTRALE E NUOVO ID PERIFERICA
            if (UsbPodData.BufferReceived != null)
            {
                UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
                if (IsTerminalRadio())
                {
                    ushort newIdImpianto;
                    ushort newIdPeriferica;
                    var OldIdImpianto = Utils.BytesToUInt16(UsbPodData.BufferReceived, 0, TypeEndian.LITTLE_ENDIAN);
                    var OldIdPeriferica = Utils.BytesToUInt16(UsbPodData.BufferReceived, 2, TypeEndian.LITTLE_ENDIAN);
                    newIdImpianto = UsbPodData.IdSistema;
                    newIdPeriferica = (ushort)new Random().Next(1000, 65535);
                    UsbPodData.BufferReceived[0] = (byte)(newIdImpianto & 0xFF); // LO SCRIVO
                    UsbPodData.BufferReceived[1] = (byte)((newIdImpianto & 0xFF00) >> 8); // LO SCRIVO
                    UsbPodData.BufferReceived[2] = (byte)(newIdPeriferica & 0xFF); // LO SCRIVO
                    UsbPodData.BufferReceived[3] = (byte)((newIdPeriferica & 0xFF00) >> 8); // LO SCRIVO                
                    UsbPodData.IdPeriferica = newIdPeriferica;
                    UsbPodData.IdSistema = newIdImpianto;

                    Thread.Sleep(100);
                    var Retval = WriteDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType, UsbPodData.BufferReceived);
                    if (Retval == false)
                    {
                        UsbPodData.Error = (byte)EnumUsbPodError.PROGRAM_NOT_WRITE;
                    }
                    Thread.Sleep(100);
                    DisconnectDevice(IdInUse, UsbPodData.DeviceCode, UsbPodData.DeviceType);
                }
                else
                {
                    UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_COMPATIBLE;
                }
            }
            else
            {
                UsbPodData.Error = (byte)EnumUsbPodError.DEVICE_NOT_READ;
            }
            if (UsbPodData.Error == (byte)EnumUsbPodError.NO_ERR)
            {
                FastSyncCompleted.Invoke(UsbPodData, EventArgs.Empty);
            }
            else
            {
                FastSyncError.Invoke(UsbPodData, EventArgs.Empty);
            }
        }

        #region funzioni di verifica dispositivo radio
        //FUNZIONI DI CONTROLLO IMPIANTO
        private bool IsSirenRadio()
        {
            // Tests the device type that ReadDevice last stored in UsbPodData.TipoPeriferica; only
            // 0x0D, 0x24, 0x7C and 0x7D give true.
            if (UsbPodData.TipoPeriferica == 0x0D)
                return true;
            else if (UsbPodData.TipoPeriferica == 0x24)
                return true;
            else if (UsbPodData.TipoPeriferica == 0x7C)
                return true;
            else if (UsbPodData.TipoPeriferica == 0x7D)
                return true;
            else
                return false;
        }

        private bool IsTerminalRadio()
        {
            // Only types 0x11, 0x27 and 0x2A give true. Type 0x11 is also the one read and written
            // as a 1024-byte block.
            if (UsbPodData.TipoPeriferica == 0x11)
                return true;
            else if (UsbPodData.TipoPeriferica == 0x27)
                return true;
            else if (UsbPodData.TipoPeriferica == 0x2A)
                return true;
            else
                return false;

        }
        #endregion
        #endregion
        #region Proxy
        //FUNZIONE CHIAMATA DA ESTERNO
        // LA FUNZIONE RICHIAMATA E' ASINCRONA, LA FINE-OPERAZIONI E' IN RITORNO SULL'EVENTO UsbPodProxyCompleted
        public void LetturaProxy()
        {
            // Only the error is reset; the worker fills ProxyRead.
            UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
            var CheckThread = new Thread(LetturaProxyThread);
            CheckThread.TrySetApartmentState(ApartmentState.STA);
            CheckThread.IsBackground = true;
            CheckThread.Start();
        }
        //funzione richiamata internamente su thread asincrono
        private void LetturaProxyThread()
        {
            // Enters proxy reading, then polls every 100 ms inside the 10 s window of tmrReadProxy
            // until a nonzero value arrives. Reply bytes 6..9 form the value big-endian: 0x00,
            // 0x12, 0x34, 0x56 gives 0x123456. A refused poll, a poll with no reply, or a window
            // that ends with only zeros reports PROXY_ERROR.
            Connect();
            uint proxy = 0;
            if (!SendProxyConnectionSetup())
            {
                UsbPodData.Error = (byte)EnumUsbPodError.PROXY_ERROR; //Collegamento Proxy fallito.
                UsbPodProxyError.Invoke(this, EventArgs.Empty);
            }
            else
            {
                tmrReadProxy.Enabled = true;
                while (proxy == 0 && tmrReadProxy.Enabled)
                {
                    Thread.Sleep(100);
                    if (!GetUsbPodProxy())
                    {
                        proxy = 0;
                        // Stopping the window here keeps tmrReadProxy from firing later.
                        tmrReadProxy.Enabled = false;
                        break;
                    }
                    proxy = (uint)outputBuffer[6];
                    proxy <<= 8;
                    proxy |= outputBuffer[7];
                    proxy <<= 8;
                    proxy |= outputBuffer[8];
                    proxy <<= 8;
                    proxy |= outputBuffer[9];
                }
                if (proxy == 0)
                {
                    UsbPodData.Error = (byte)EnumUsbPodError.PROXY_ERROR; //Collegamento Proxy fallito.
                    UsbPodProxyError.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    UsbPodData.Error = (byte)EnumUsbPodError.NO_ERR;
                    UsbPodData.ProxyRead = proxy;
                    // The proxy events pass this instance as sender; handlers read ProxyRead from
                    // UsbPodData.
                    UsbPodProxyCompleted.Invoke(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region TIPI DATI USBPOD
        /// <summary>
        /// Stored as a byte in UsbPodCmdData.Error. Every public start sets NO_ERR before its
        /// worker runs.
        /// </summary>
        public enum EnumUsbPodError : byte
        {
            NO_ERR = 0,
            CONNECTION_TIMEOUT = 1,
            DATA_TIMEOUT = 2,
            USBPOD_ERROR = 3,
            DEVICE_NOT_READ = 4,
            GENERIC_ERROR = 5,
            DEVICE_NOT_COMPATIBLE = 6,
            PROGRAM_NOT_WRITE = 7,
            PROXY_ERROR = 8,
            DATA_EXCHANGE_ERROR = 9
        }

        /// <summary>
        /// Request fields (ids, codes, UnitType, BufferToSend, LastCommand) are set by the public
        /// starts. The workers fill the result fields and the parts of a panel's programming.
        /// </summary>
        public struct UsbPodCmdData
        {
            public byte LastCommand;
            public byte TipoPeriferica;
            /// <summary>
            /// The header reply of the last read or write command. Byte 2 holds the device type;
            /// for panels, bytes 7..16 and 36..43 describe the terminals and sirens.
            /// </summary>
            public byte[] CommunicationHeader;
            public ushort IdSistema;
            public ushort IdPeriferica;
            public UsbPodDeviceCode DeviceCode;
            public UsbPodDeviceAddressed DeviceType;
            public byte[] BufferReceived;
            public byte[] BufferToSend;
            public byte Error;
            public bool ProxySuccess;
            public uint ProxyRead;
            /// <summary>
            /// Holds a two-element uint array after a read of type 0x0b or a remote learn;
            /// otherwise it keeps its earlier value.
            /// </summary>
            public object ReturnValue;
            public ushort IdInUse;
            public byte[] Prog;
            public byte[] WlinkDetectorProg;
            public byte[] WlinkDetectorState;
            public byte[] WlinkDetectorWorkingHours;
            public byte[] WlinkDetectorLowBatteries;
            /// <summary>
            /// The entries are byte arrays. TerminalProgr gets one per set mask bit and SirenProgr
            /// one per wired siren.
            /// </summary>
            public List<object> TerminalProgr;
            public List<object> SirenProgr;
            public bool CodeRequestSuccess;
            public UsbPodDeviceType UnitType;
        }

        /// <summary>
        /// What the programming read or written holds: a control panel's whole set (image, Wlink
        /// detector tables, terminals, sirens) or a receiver/transmitter unit's image alone.
        /// </summary>
        public enum UsbPodDeviceType
        {
            CENTRAL_UNIT = 0,
            RxTx = 1
        }

        /// <summary>
        /// The device commands that UsbPodCmdData.LastCommand holds.
        /// </summary>
        public enum UsbPodCommands : byte
        {
            /// <summary>
            /// Each member equals the constant of the same command, so a LastCommand byte casts
            /// straight to this enum.
            /// </summary>
            CMD_WLINK_READ_CONFIGURATION = PC_PROG_READ,
            CMD_WLINK_WRITE_CONFIGURATION = PC_PROG_WRITE,
            CMD_WLINK_RESET_CRYPTO_SYNCHRO = PC_RESET_CRYPTO_SYNCHRO,
            CMD_WLINK_READ_RTC = PC_RTC_READ,
            CMD_WLINK_WRITE_RTC = PC_RTC_WRITE,
            CMD_WLINK_DISCONNECT = PC_DISCONNECT,
            CMD_WLINK_RESET_COUNTER = PC_RESET_COUNTER
        }

        /// <summary>
        /// Radio detector models as the header's byte 2 gives them (the codes of Utils.enumPeriferiche;
        /// the two dual-technology AMK names take the codes of ORION_WLINK_DT and BORA_DUAL_WLINK).
        /// </summary>
        public enum enumDevices : byte
        {
            MISTRAL_WLINK = 5,
            GHIBLI_WLINK = 7,
            ORION_WLINK = 9,
            ORION_WLINK_DT_AMK = 10,
            MISTRAL_WLINK_PIR_AMK = 20,
            MISTRAL_WLINK_DT_AMK = 21,
            GHIBLI_WLINK_PIR_AMK = 22,
            GHIBLI_WLINK_DT_AMK = 23,
            BORA_WLINK = 116,
            BORA_WLINK_DT_AMK = 126
        }

        public enum UsbPodDeviceAddressed
        {
            /// <summary>
            /// Sent as byte 13 of the connection setup.
            /// </summary>
            CONTROL_PANEL_ADDRESSED = 1,
            DETECTOR_ADDRESSED = 2,
            SIREN_ADDRESSED = 3,
            ROUTER_ADDRESSED = 4,
            REMOTE_CONTROL_ADDRESSED = 5,
            USBPOD_ADDRESSED = 6,
            TERMINAL_ADDRESSED = 7,
            DOMOTIC_ADDRESSED = 8
        }

        public enum UsbPodDeviceCode
        {
            /// <summary>
            /// Cast to ushort and sent low byte first in bytes 5..6 of the setup: 512 gives 0x00,
            /// 0x02.
            /// </summary>
            CP_DEVICE_CODE = 0,
            DEVICE_CODE = 512
        }
        #endregion
    }

}
